using UnityEngine;
using System.Collections.Generic;

using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;

using Player.Component;
using Player.Component.Interface;
using Player.Component.Utilities;


namespace Player.Troop.Handler
{
	/// <summary>
	/// Troop side of the Hades mission steering mover (the hero side is
	/// Player.Hero.Handler.HadesMoveHandler, which it follows step for step). It walks forward at a
	/// fixed speed, turns toward its target or along the pathfinder potentials whenever it enters a
	/// new half tile, and keeps the track map and the pathfinder penalties in step with its tile.
	/// </summary>
	public class HadesMoveHandler : MonoController, ICompMovable
	{
		private Vector3 _targetDirection;
		private TrackingMap _currentTrackMap;
		private CompTroopObject _compTroopObject;
		private IntVector2 _currentTilePos;
		private float _speed;
		private Vector3 _straightDirection;
		private bool _canMove;
		private Vector3 _potentialDirection;
		private PathFinder _pathFinder;
		private int penelty = 1;

		public void Init(MoveHandlerType type, TroopObject troopObject)
		{
			_compTroopObject = troopObject.compTroopObject;
			_speed = troopObject.movementSpeed;
			// With no target, own troops head +Z and enemy troops head -Z.
			_straightDirection = troopObject.isMine ? Vector3.forward : -Vector3.forward;
			_targetDirection = _straightDirection;
			_currentTrackMap = Main.instance.currentBattleController.trackMap;
			_canMove = false;
			RotateTowards(_straightDirection);
			_potentialDirection = _straightDirection;
			_pathFinder = Main.instance.quarterMapSubController.pathFinder;
		}

		protected override void UpdateMono()
		{
			if(!_canMove) {
				_targetDirection = _compTroopObject.transform.forward;
				return;
			}
			Transform t = _compTroopObject.transform;
			t.localPosition += t.forward * _speed * Time.deltaTime;

			IntVector2 tilePos = new IntVector2((int)(t.localPosition.x * 2), -(int)(t.localPosition.z * 2));
			if(!_currentTilePos.Equals(tilePos)) {
				_currentTrackMap.MoveUnit(_compTroopObject, _compTroopObject.isAttacker, _currentTilePos, tilePos);
				_pathFinder.RemovePanelty(_currentTilePos.x, _currentTilePos.y);
				_currentTilePos = tilePos;
				_pathFinder.AddPanelty(_currentTilePos.x, _currentTilePos.y);

				_potentialDirection = t.forward;
				if(_compTroopObject.troopObject.isMine) {
					// Position target first, then object target, else the node potential or the
					// straight direction.
					if(_compTroopObject.targetPosition != Vector3.zero) {
						_potentialDirection = (_compTroopObject.targetPosition - _compTroopObject.attackablePosition).normalized;
					} else if(_compTroopObject.targetObject != null) {
						_potentialDirection = (_compTroopObject.targetObject.attackablePosition - t.position).normalized;
					} else {
						PathNode currentNode = _pathFinder.GetNode(_currentTilePos.x, _currentTilePos.y);
						Vector3 panelty = new Vector3(currentNode.potentialX, 0, currentNode.potentialY);
						_potentialDirection += (panelty != Vector3.zero) ? panelty : _straightDirection;
					}
				} else if(_compTroopObject.targetObject != null) {
					_potentialDirection = (_compTroopObject.targetObject.attackablePosition - t.position).normalized;
				} else {
					_potentialDirection += (new Vector3(22, 0, -10) - t.position).normalized;
				}

				// Only ground units steer around blocked neighbours.
				if(_compTroopObject.isGroundType) {
					CalculateBlockedVector(tilePos);
				}
				RotateTowards(_potentialDirection);
			}
			_targetDirection = Vector3.Slerp(_targetDirection, t.forward, Time.deltaTime);
		}

		private void RotateTowards(Vector3 dir)
		{
			if(dir != Vector3.zero) {
				_compTroopObject.transform.rotation = Quaternion.Euler(0f, Quaternion.LookRotation(dir).eulerAngles.y, 0f);
			}
		}

		/// <summary>
		/// Pushes the heading away from blocked or off-map neighbours (a null node counts as
		/// blocked); open side cells add random sideways jitter.
		/// </summary>
		private void CalculateBlockedVector(IntVector2 p)
		{
			if(IsBlocked(p.x - 1, p.y - 1)) _potentialDirection.x += penelty;
			if(IsBlocked(p.x, p.y - 1)) _potentialDirection.z = 0;
			if(IsBlocked(p.x + 1, p.y - 1)) _potentialDirection.x -= penelty;
			if(IsBlocked(p.x - 1, p.y)) _potentialDirection.x += penelty; else _potentialDirection.x -= penelty * Random.value;
			if(IsBlocked(p.x + 1, p.y)) _potentialDirection.x -= penelty; else _potentialDirection.x += penelty * Random.value;
			if(IsBlocked(p.x - 1, p.y + 1)) _potentialDirection.x += penelty;
			if(IsBlocked(p.x, p.y + 1)) _potentialDirection.z = 0;
			if(IsBlocked(p.x + 1, p.y + 1)) _potentialDirection.x -= penelty;
		}

		private bool IsBlocked(int x, int y)
		{
			PathNode node = _pathFinder.GetNode(x, y);
			return node == null || !node.walkable;
		}

		public Vector3 targetDirection
		{
			get { return _targetDirection; }
			set { _targetDirection = value; }
		}

		public void InitMove(IntVector2 tilePos)
		{
			_currentTilePos = tilePos;
		}

		public void Move()
		{
			_canMove = true;
		}

		public void Stop()
		{
			_canMove = false;
		}

		/// <summary>
		/// Always true: this mover has no fixed destination.
		/// </summary>
		public bool IsReachedDestination()
		{
			return true;
		}

		public bool IsMoving()
		{
			return _canMove;
		}

		public void SetSpeed(float speed)
		{
			_speed = speed;
		}

		public float GetSpeed()
		{
			return _speed;
		}

		public void ForcePath(List<Vector3> path)
		{
		}

		public Vector3 GetDestinationNode()
		{
			return Vector3.zero;
		}

		public void SetPath(List<Vector3> path)
		{
		}

		/// <summary>
		/// Only the track map entry is removed; the pathfinder penalty on the current tile stays.
		/// </summary>
		public void CleanUp()
		{
			if(_currentTrackMap != null) {
				_currentTrackMap.UnRegisterUnit(_compTroopObject, _compTroopObject.isAttacker);
			}
		}
	}
}
