using UnityEngine;
using System.Collections.Generic;

using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;

using Player.Component;
using Player.Component.Interface;
using Player.Component.Utilities;
using Player.Replay;


namespace Player.Troop.Handler
{
	/// <summary>
	/// Troop mover, written from its callers (CompTroopObject.InitMoveHandler, the troop FSMs and
	/// the replay). It walks the waypoint path set by SetPath/ForcePath once Move is called, faces
	/// the way it walks and, in battle, tells the tracking map of tile changes. A NONE mover stays
	/// where it is.
	/// </summary>
	public class TroopMoveHandler : MonoBehaviour, ICompMovable
	{
		private MoveHandlerType _type;
		private CompTroopObject _compTroopObject;
		private TrackingMap _trackMap;
		private List<Vector3> _path;
		private int _waypointIndex;
		private bool _canMove;
		private bool _targetReached;
		private float _speed;
		private IntVector2 _currentTilePos;

		public Vector3 targetDirection { get; set; }

		public void Init(MoveHandlerType type, TroopObject troopObject)
		{
			_type = type;
			_compTroopObject = troopObject.compTroopObject;
			_speed = troopObject.movementSpeed;
			if(_compTroopObject.mode == CompTroopObject.ModeType.ATTACK) {
				_trackMap = (Main.instance.gameMode == Main.GameModeType.REPLAY) ? Main.instance.currentReplayController.trackMap : Main.instance.currentBattleController.trackMap;
			}
		}

		public void InitMove(IntVector2 tilePos)
		{
			_currentTilePos = tilePos;
		}

		public void Move()
		{
			ReplayManager.instance.Record(ReplayCommand.MOVE, _compTroopObject, _compTroopObject.targetObject, _path);
			_waypointIndex = 0;
			_targetReached = false;
			_canMove = true;
		}

		public void Stop()
		{
			_canMove = false;
			_targetReached = false;
			_waypointIndex = 0;
		}

		public bool IsReachedDestination()
		{
			return _targetReached;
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

		/// <summary>
		/// Replaces the path and stops; Move must be called again to walk it.
		/// </summary>
		public void ForcePath(List<Vector3> path)
		{
			Stop();
			_path = path;
		}

		public Vector3 GetDestinationNode()
		{
			return (_path != null && _path.Count > 0) ? _path[_path.Count - 1] : Vector3.zero;
		}

		public void SetPath(List<Vector3> path)
		{
			_path = path;
		}

		public void CleanUp()
		{
			_path = null;
			_canMove = false;
			if(_trackMap != null) {
				_trackMap.UnRegisterUnit(_compTroopObject, _compTroopObject.isAttacker);
			}
		}

		void Update()
		{
			if(!_canMove || _type == MoveHandlerType.NONE) {
				return;
			}
			if(_path == null || _waypointIndex >= _path.Count) {
				_canMove = false;
				_targetReached = true;
				return;
			}

			// Distance left over at a waypoint carries on toward the next one.
			Vector3 position = transform.localPosition;
			float dist = _speed * Time.deltaTime;
			while(_waypointIndex < _path.Count) {
				Vector3 to = _path[_waypointIndex] - position;
				to.y = 0f;
				if(to != Vector3.zero) {
					targetDirection = to;
				}
				if(dist < to.magnitude) {
					position += to.normalized * dist;
					break;
				}
				dist -= to.magnitude;
				position = new Vector3(_path[_waypointIndex].x, position.y, _path[_waypointIndex].z);
				_waypointIndex++;
			}
			transform.localPosition = position;

			if(targetDirection != Vector3.zero) {
				transform.rotation = Quaternion.Euler(0f, Quaternion.LookRotation(targetDirection).eulerAngles.y, 0f);
			}

			if(_trackMap != null) {
				IntVector2 tilePos = new IntVector2((int)_compTroopObject.attackablePosition.x, (int)-_compTroopObject.attackablePosition.z);
				if(!_currentTilePos.Equals(tilePos)) {
					_trackMap.MoveUnit(_compTroopObject, _compTroopObject.isAttacker, _currentTilePos, tilePos);
					_currentTilePos = tilePos;
				}
			}

			if(_waypointIndex >= _path.Count) {
				_canMove = false;
				_targetReached = true;
			}
		}
	}
}
