/*
 * Base IDestructible implementation for troops. Its properties read through to the wrapped
 * TroopObject and its CompTroopObject, and fall back to empty or zero values when these are
 * absent. Init must run first: it binds both objects, adds a shake component and, for the player's
 * own troops outside build mode, a hidden HP bar. Damage applies the one-shot damage hook, damage
 * reduction and replay recording, then either calls Destruct or plays hit feedback. Air troops
 * struck while targeting a building turn on their attacker. Destruct tears the troop down and
 * records the event for replay.
 */
using System;
using UnityEngine;
using Player.Common.Interface;
using Player.Replay;

using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI;

using Player.Bg;
using Player.Component;
using Player.Troop.FSM;
using RenriVo.Base;

namespace Player.Troop.Handler
{
	/// <summary>
	/// Default behavior of IDestructible
	/// </summary>
	public abstract class DestructionHandler : IDestructible, IRecordable
	{
		#region properties

		public string id
		{
			get { return _compTroopObject != null ? _compTroopObject.id : string.Empty; }
		}

		public string typeName
		{
			get { return _compTroopObject != null ? _compTroopObject.typeName : string.Empty; }
		}
		
		public int hp
		{
			get { return _troopObject != null ? _troopObject.hp : 0; }
			set { if (_troopObject != null) _troopObject.hp = value; }
		}

		public float hpBuffRate
		{
			get { return _troopObject != null ? _troopObject.hpBuffRate : 0f; }
			set { if (_troopObject != null) _troopObject.hpBuffRate = value; }
		}
		
		public int maxHp
		{
			get { return _troopObject != null ? _troopObject.maxHp : 0; }
		}
		
		public float progressHP
		{
			// Ratio of current to max hp: hp 30 of maxHp 120 gives 0.25. It reads _troopObject
			// directly, so Init must have run.
			get { return (float)_troopObject.hp / (float)_troopObject.maxHp; }
		}
		
		public Vector3 attackablePosition
		{
			get {
				if (_compTroopObject != null)
					return _compTroopObject.transform.localPosition;
				else
					return new Vector3(0, 0, 0);
			}
		}
		
		public bool isGroundType
		{
			get { return _troopObject != null ? _troopObject.troopProductTable.isGroundTroop : false; }
		}
		
		/// <summary>
		/// The setter discards writes, so aliveness has to be changed on the TroopObject itself.
		/// </summary>
		public bool isAlive
		{
			get {
				return _troopObject != null ? _troopObject.isAlive : false;
			}
			set {
				// do nothing
			}
		}
		
		/// <summary>
		/// As with isAlive, writes through this property are discarded.
		/// </summary>
		public bool isTargetable
		{
			get {
				return _troopObject != null ? _troopObject.isTargetable : false;
			}
			set {
				// do nothing
			}
		}

		/// <summary>
		/// One-shot hook called by Damage before hp is reduced. It can change the damage by ref and
		/// is cleared after each call, so attackers set it again before each hit.
		/// </summary>
		public OnTargetDamaged onTargetDamaged { get; set; }

		public Action<int, object> onTargetDamagedReflectSkill { get; set; }

		public Action onTargetDestructed { get; set; }
		
		#endregion
		#region private properties
		
		private RenriVo.AssistantSystem.JTransform.JTransform_LocalPositionCurve _compJTransform_LocalPositionCurve;
		private UIProgressInfo _hpBar;

		#endregion
		
		#region public / protected member variables
		
		protected CompTroopObject _compTroopObject;
		protected TroopObject _troopObject;

		#endregion

		#region public methods
		
		/// <summary>
		/// IDestructible의 Attack 구현체를 생성하는 factory method로, DestructionHandlerType으로 해당되는 Attack 구현체를 생성 리턴. 
		/// </summary>
		public static IDestructible Create(DestructionHandlerType type, TroopObject troopObject)
		{
			IDestructible destructionHandler = null;
			
			// Only GHOST is mapped; any other type returns null.
			switch (type) {
			case DestructionHandlerType.GHOST: destructionHandler = new DestructAsGhost(troopObject); break;
			}
			
			return destructionHandler;
		}


		/// <summary>
		/// Returns true only when this call destroyed the troop. A dead or immortal troop returns
		/// false with no change to hp.
		/// </summary>
		public virtual bool Damage(int damage, Vector3 attackDirection, object attacker)
		{
			if (!_troopObject.isAlive) {
				return false;
			}

			if(onTargetDamaged != null) {
				// Cleared right after the call, so a hook set for one hit does not run on later
				// hits from other attackers.
				onTargetDamaged(ref damage, attacker, _compTroopObject);
				onTargetDamaged = null;
			}
			
			// Checked after the hook, so the hook still fires; an immortal troop then takes no
			// damage and nothing is recorded.
			if (_troopObject.isAffectedBySkillImmortal) {
				return false;
			}
			
			// Reduction is applied and the result truncated to int: damage 10 with rate 0.25
			// removes 7, not 7.5.
			_troopObject.hp -= (int)(damage * (1f-_troopObject.damageReductionRate));

			var dicParams = new System.Collections.Generic.Dictionary<string, object>();
			dicParams.Add("dmg", (int)(damage * (1f-_troopObject.damageReductionRate)));
			dicParams.Add("dir", attackDirection);
			// The replay stores the reduced damage and the attack direction.
			ReplayManager.instance.Record(ReplayCommand.DAMAGE, _compTroopObject, attacker as IDestructible, dicParams);
			
			bool isDestructed = false;
			// In replay mode, hp can drop to zero or below without Destruct running here; the
			// hit-feedback branch runs instead.
			if (_troopObject.hp <= 0 && Main.instance.gameMode != Main.GameModeType.REPLAY) {
				Destruct();
				
				isDestructed = true;
			} else {

				if(Settings.instance.sound){
					AudioController.Play("TroopHit");
				}

				// The shake and the HP bar exist only if Init created them.
				if(_compJTransform_LocalPositionCurve != null) {
					_compJTransform_LocalPositionCurve.Play();
				}
				
				if(_hpBar != null) {
					_hpBar.Show();
				}

				isDestructed = false;
			}
			
			// 조작 유닛 처리(공중유닛을 맞았을 때)
			if(!_troopObject.troopProductTable.isGroundTroop) {
				
				// Only an air troop that is targeting a building reacts, and only to heroes or
				// troops; hits from other sources leave its target alone.
				if(_compTroopObject.targetObject is BgObject) {
					if(attacker is CompHeroObject || attacker is CompTroopObject) {
						// A destroyed troop is not retargeted; the troops around it still counter.
						if(!isDestructed) {
							_compTroopObject.SetTargetAndFindPath(attacker as IDestructible);
							
							_compTroopObject.fsm.PerformTransition(TroopTransitionType.LOST_TARGET);
						}
						
						_compTroopObject.troopObject.troopData.CounterAttackAllTroopObjectsWithinDistance(_compTroopObject.attackablePosition,
						                                                                                  ConfigDataTable.instance.airTroopObjectCounterAttackRange,
						                                                                                  attacker);
					}
				}
			}
			
			return isDestructed;
		}

		public virtual void Destruct()
		{
			// hp and isAlive are set before the component check, so the troop counts as dead even
			// when it has no component.
			_troopObject.hp = 0;
			_troopObject.isAlive = false;
			
			if (_troopObject.compTroopObject == null) {
				return;
			}
			

			_troopObject.compTroopObject.isTargetable = false;
			
			// The last position is saved before Stop and deactivation.
			_troopObject.position = _compTroopObject.transform.localPosition;
			_compTroopObject.Stop();
			
			// The current FSM state exits before the object is deactivated and cleaned up.
			_troopObject.compTroopObject.fsm.currentState.Exit();
			
			_compTroopObject.gameObject.SetActive(false);

			_compTroopObject.CleanUp();
			
			// Hades missions only hide the HP bar; other modes remove it through NguiController,
			// which takes the field by ref.
			if(Main.instance.gameMode == Main.GameModeType.HADES_MISSION) {
				
				if (_hpBar != null) {
					_hpBar.Hide(true);
				}
			} else {
				if(NguiController.instance != null) {
					NguiController.instance.RemoveProgressBar(ref _hpBar);
				}
			}

			string deathSound = _troopObject.troopProductTable.deathSoundId;
			if(Settings.instance.sound){
				AudioController.Play(deathSound);
			}
			if(JEffect.instance != null) {
				JEffect.instance.Play("Troop_Die", _compTroopObject.transform.localPosition, Quaternion.identity, Vector3.one);
			}
	
			
			// Recorded last, after the sound and visual effects.
			ReplayManager.instance.Record(ReplayCommand.DESTRUCT, _compTroopObject, null, null);




		}
		
		public virtual void OnTargeted()
		{
			// do nothing
		}

		public virtual void Init(TroopObject troopObject)
		{
			_troopObject = troopObject;
			_troopObject.isDeploy = false;
			_compTroopObject = troopObject.compTroopObject;
			
			// target damage effect
			_compJTransform_LocalPositionCurve = troopObject.resourceGo.AddComponent<RenriVo.AssistantSystem.JTransform.JTransform_LocalPositionCurve>();
			_compJTransform_LocalPositionCurve.x = true;
			_compJTransform_LocalPositionCurve.y = false;
			_compJTransform_LocalPositionCurve.z = true;
			_compJTransform_LocalPositionCurve.zInvese = true;
			_compJTransform_LocalPositionCurve.multiply = 0.3f;
			
			AnimationCurve curve = JCurve.GetCurve("Shake");
			_compJTransform_LocalPositionCurve.SetCurve(curve, null, curve);
			
			// Hp bar
			if(Main.instance.gameMode != Main.GameModeType.BUILD && troopObject.isMine) {
				_hpBar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.HP, _troopObject);
				
				if(_hpBar != null) {
					_hpBar.Hide(true);
				}
			}
		}
		#endregion
	}
}
