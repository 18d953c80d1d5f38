/*
 * Gives a hero its IDestructible side: null-guarded stat properties that forward to the bound
 * BaseHeroObject, plus damage handling and death. The constructor runs Init, which binds the hero,
 * spawns a hidden target marker for enemy heroes and creates a hidden HP bar outside BUILD mode.
 * Damage runs one-shot hooks, subtracts HP, may fire the hero's active skill once as a defense and
 * records the hit for replay. It then either calls the hero component's Destruct, or shows the HP
 * bar and retargets onto a hero attacker. Destruct marks the hero dead, updates the HUD for the
 * current game mode, tears down UI and skills, and records the destruction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Component;
using Player.Component.Interface;
using Player.Component.Utilities;
using Player.Hero;
using Player.Hero.FSM;
using Player.Bg;
using Player.Common.Interface;
using Player.Replay;
using Player.Troop;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI;
using System;
using RenriVo.GUI.Hud;

namespace Player.Hero.Handler
{

	public abstract class DestructionHandler : IRecordable, IDestructible
	{
		protected CompHeroObject compHeroObject;
		protected BaseHeroObject _baseHeroObject;
		protected PlayerData myPlayerData;

		/// <summary>
		/// Pulsing marker shown when the hero is targeted; it exists only for heroes counted as
		/// enemies in Init.
		/// </summary>
		private GameObject _targetIndicator;
		/// <summary>
		/// HP bar from NguiController; it is null in BUILD mode and stays hidden until a surviving
		/// hit shows it.
		/// </summary>
		private UIProgressInfo _hpBar;

		public DestructionHandler(BaseHeroObject _baseHeroObject)
		{
			Init (_baseHeroObject);
		}

		/// <summary>
		/// Only GHOST maps to a handler; any other type yields null.
		/// </summary>
		public static IDestructible Create(DestructionHandlerType type,BaseHeroObject baseHeroObject)
		{
			IDestructible destructionHandler = null;

			switch (type) 
			{
			case DestructionHandlerType.GHOST:
				destructionHandler = new DestructAsGhostHero (baseHeroObject);
				break;
			default:
					break;
			}

			return destructionHandler;
		}
		
		#region IDestructible's members
		public string id{get{return (compHeroObject != null)? compHeroObject.id : System.String.Empty;	}}
		public string typeName{get{return (compHeroObject != null)? compHeroObject.typeName: System.String.Empty;}}
		public int hp{get{if(_baseHeroObject != null) return _baseHeroObject.hp; else return 0 ;}set{_baseHeroObject.hp = value;}}
		public float hpBuffRate{get{if(_baseHeroObject != null) return _baseHeroObject.hpBuffRate; else return 0;}set{_baseHeroObject.hpBuffRate = value;}}
		public int maxHp{get{if(_baseHeroObject != null) return _baseHeroObject.maxHp; else return 0;}}
		/// <summary>
		/// Ground heroes are aimed at through their logical position and air heroes through their
		/// model's transform; the result is zero when nothing is bound.
		/// </summary>
		public Vector3 attackablePosition{
			get{
				if (_baseHeroObject != null) {
					if(isGroundType)
						return _baseHeroObject.position;
					if(_baseHeroObject.compHeroObject != null)
						return _baseHeroObject.compHeroObject.heroModelTransform.position;
					return Vector3.zero;
				}
				else
					return Vector3.zero;
			}
		}

		public bool isGroundType { get { if(_baseHeroObject != null) return _baseHeroObject.heroProductTable.isGroundHero; else return false;}}
		/// <summary>
		/// Cast to float before dividing, so hp 30 of maxHp 120 gives 0.25 rather than integer 0.
		/// </summary>
		public float progressHP { get { return (float)_baseHeroObject.hp / _baseHeroObject.maxHp; } }
		/// <summary>
		/// The setter discards the value; Destruct writes the hero's isAlive directly.
		/// </summary>
		public bool isAlive{ get{if(_baseHeroObject != null) return _baseHeroObject.isAlive; else return false;}set{}}
		public bool isTargetable{ get{if(_baseHeroObject != null) return _baseHeroObject.isTargetable; else return false;}set{_baseHeroObject.isTargetable = value;}}
		public OnTargetDamaged onTargetDamaged { get; set;}
		public Action<int,object> onTargetDamagedReflectSkill{ get; set; }
		public Action onTargetDestructed{get;set;}
		
		/// <summary>
		/// Returns true only when this hit destructed the hero; a hero that is already dead takes
		/// nothing and returns false.
		/// </summary>
		public virtual bool Damage(int damage , Vector3 attackDirection, object attacker)
		{
			if(!_baseHeroObject.isAlive)
				return false;
				
			// The hook may change damage through ref and is dropped after one call, so whoever
			// sets it covers a single hit. It is consumed even when the immortal check below
			// cancels the hit.
			if(onTargetDamaged != null)
			{
				onTargetDamaged(ref damage,attacker,compHeroObject);
				onTargetDamaged = null;
			}

			if(_baseHeroObject is HeroObject)
			{
				// An immortal hero skips the HP loss, the reflection, the replay record and the
				// retargeting entirely.
				if((_baseHeroObject as HeroObject).isAffectedBySkillImmortal)
				{
					return false;
				}
			}

			_baseHeroObject.hp -= damage;
			
			// Receives the damage after the hook has adjusted it.
			if(onTargetDamagedReflectSkill != null)
			{
				onTargetDamagedReflectSkill(damage,attacker);
			}
			
			#region defense skill activation
			// The active skill fires only for heroes not owned by the local player, in
			// ATTACK_MISSION with the mission's useDefenseSkill set. It fires once per hero, on
			// the first hit that leaves HpRate under 50.
			if(!_baseHeroObject.isMine)
			{
				bool isActiveDefenseSkillTable = false;
				if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION)
				{
					isActiveDefenseSkillTable = RenriVo.Controller.Main.instance.currentBattleController.currentMissionTable.useDefenseSkill;
				}

				if(isActiveDefenseSkillTable)
				{
					if(_baseHeroObject.missionDefenseSkillUsedCount < 1 && _baseHeroObject.HpRate < 50)
					{
						Vector3 targetPosition = Vector3.zero;
						
						IDestructible attackerTarget = attacker as IDestructible;

						// A troop attacker is aimed at through its component and any other
						// IDestructible attacker directly; otherwise the skill lands on the hero's
						// own position.
						if(attacker is TroopObject)
						{
							attackerTarget = (attacker as TroopObject).compTroopObject;
						}

						if(attackerTarget != null)
						{
							targetPosition = attackerTarget.attackablePosition;
						}
						else
						{
							targetPosition = _baseHeroObject.position;
						}
						
						compHeroObject.UseActiveSkill(targetPosition,-1);
						
						_baseHeroObject.missionDefenseSkillUsedCount ++;
					}
				}
			}
			#endregion
			// Recorded before the death check, so killing hits are in the replay too.
			RenriVo.Manager.ReplayManager.instance.Record(ReplayCommand.DAMAGE,compHeroObject,attacker as IDestructible,
				new Dictionary<string, object>(){
					{"dmg",damage},
					{"dir",attackDirection}
				}
			);
			
			// In REPLAY mode HP can fall to zero or below here without destruction; the hit then
			// plays the sound and continues like a surviving hit.
			if(_baseHeroObject.hp <= 0 && RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.REPLAY)
			{
				_baseHeroObject.compHeroObject.Destruct();
				return true;
			}
			else
			{
				if(RenriVo.Base.Settings.instance.sound)
					AudioController.Play("TroopHit");
			}
			
			if(_hpBar!=null)
			{
				_hpBar.Show();
			}			
			
			// Avengement on attacker
			if(attacker is CompHeroObject)
			{
				IDestructible targetObject = attacker as IDestructible;
				
				// Retargets only when the current target is not already a hero and the attacker is
				// neither the current target nor the saved original target; the old target is kept
				// in originalTarget.
				if(targetObject != compHeroObject.targetObject && !(compHeroObject.targetObject is CompHeroObject) && compHeroObject.originalTarget != targetObject)
				{
					compHeroObject.originalTarget = compHeroObject.targetObject;
					compHeroObject.targetObject = targetObject;
					compHeroObject.fsm.PerformTransition(HeroTransitionType.AVENGE_ON_ATTACKER);
				}
			}

			return false;
		}
		
		public virtual void Destruct()
		{
			_baseHeroObject.hp = 0;
			_baseHeroObject.isAlive = false;
			
			// Position is copied from the transform before the GameObject is deactivated below.
			_baseHeroObject.position = compHeroObject.transform.localPosition;
			
			// One-shot: the callback is cleared after the call, so a second Destruct does not
			// repeat it.
			if( onTargetDestructed != null ) {
				onTargetDestructed();
				onTargetDestructed = null;
			}

			HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(_baseHeroObject.heroProductTable.heroType);
			if(RenriVo.Base.Settings.instance.sound && heroTypeInfoTable != null) AudioController.Play(heroTypeInfoTable.deathAudioId);

			JEffect.instance.Play("Hero_Die",compHeroObject.transform.localPosition,Quaternion.identity,Vector3.one);

			// HUD updates apply only to the local player's heroes, and each game mode has its own
			// HUD.
			if( Main.instance.gameMode == Main.GameModeType.ATTACK || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION ) {
				if( _baseHeroObject.isMine ) {
					NguiController.instance.attackHud.GetComponent<AttackHud>().DeactiveSkillButton(_baseHeroObject.id);
					NguiController.instance.attackHud.GetComponent<AttackHud>().SetHeroDeadImage(_baseHeroObject.id);
				}
			}
			else if( Main.instance.gameMode == Main.GameModeType.TRAINING ) {
				if( _baseHeroObject.isMine ) {
					NguiController.instance.trainingHud.GetComponent<TrainingHud>().DeactiveSkillButton(_baseHeroObject.id);
					NguiController.instance.trainingHud.GetComponent<TrainingHud>().SetHeroDeadImage(_baseHeroObject.id);
				}
			}
			else if( Main.instance.gameMode == Main.GameModeType.DEFENSE || Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION) {
				if( _baseHeroObject.isMine ) {
					Main.instance.defenseMissionController.defenseHud.DeactiveSkillButton(_baseHeroObject.id);
					Main.instance.defenseMissionController.defenseHud.SetHeroDeadImage(_baseHeroObject.id);
				}
			} else if( Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK) {
				if( _baseHeroObject.isMine ) {
					NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>().DeactiveSkillButton(_baseHeroObject.id);
					NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>().SetHeroDeadImage(_baseHeroObject.id);
				}

			} else if( Main.instance.gameMode == Main.GameModeType.HADES_MISSION ) {
				if( _baseHeroObject.isMine ) {
					NguiController.instance.hadesMissionHud.GetComponent<HadesMissionHud>().ShowSkillButton(_baseHeroObject.id,false);
					NguiController.instance.hadesMissionHud.GetComponent<HadesMissionHud>().ActiveHeroDeadImage(_baseHeroObject.id,true);
				}
			}

			// HADES_MISSION keeps the HP bar and passive skills, only hiding and deactivating
			// them; other modes remove the bar and destroy the passive skills.
			if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION) {
				if (_hpBar != null) {
					_hpBar.Hide (true);
				}
			} else
				NguiController.instance.RemoveProgressBar (ref _hpBar);

			compHeroObject.HideSkillInfo();

			if(Main.instance.gameMode != Main.GameModeType.HADES_MISSION)
				compHeroObject.DestroyPassiveSkill();
			else
				compHeroObject.DeActivatePassiveSkill();
			compHeroObject.gameObject.SetActive(false);
			
			compHeroObject.CleanUp();
			
			RenriVo.Manager.ReplayManager.instance.Record(ReplayCommand.DESTRUCT,compHeroObject,null,null);

		}
		

		/// <summary>
		/// Does nothing for inactive heroes or for heroes without a marker, which after Init means
		/// non-enemies.
		/// </summary>
		public virtual void OnTargeted()
		{
			if(compHeroObject != null && compHeroObject.gameObject.activeInHierarchy)
			{
				if(_targetIndicator != null)
				{
					// Stop then Play restarts the animation from the beginning when the hero is
					// targeted again mid-pulse.
					_targetIndicator.GetComponent<Animation>().Stop();
					_targetIndicator.GetComponent<Animation>().Play();
					_targetIndicator.SetActive(true);
					compHeroObject.StartCoroutine(fixedRotation());
				}
			}
		}

		/// <summary>
		/// The marker is parented to the hero's transform, so while its animation plays it is reset
		/// to world identity each frame to stop it turning with the hero.
		/// </summary>
		IEnumerator fixedRotation()
		{
			while(_targetIndicator.GetComponent<Animation>().isPlaying) {
				_targetIndicator.transform.rotation = Quaternion.identity;
				yield return null;
			}

		}

		public virtual void Init(BaseHeroObject baseHeroObject)
		{
			_baseHeroObject = baseHeroObject;
			compHeroObject = baseHeroObject.compHeroObject;
			_baseHeroObject.isDeployed = false;

			myPlayerData = baseHeroObject.playerData;

			bool isEnemy = false;
			// Enemy means a hero not owned by the local player in the attacking modes, and the
			// local player's own heroes in DEFENSE and DEFENSE_MISSION; other modes mark no
			// enemies.
			switch(RenriVo.Controller.Main.instance.gameMode)
			{
			case RenriVo.Controller.Main.GameModeType.ATTACK:
			case RenriVo.Controller.Main.GameModeType.ATTACK_MISSION:
			case RenriVo.Controller.Main.GameModeType.TRAINING:
			case RenriVo.Controller.Main.GameModeType.REPLAY:
			case RenriVo.Controller.Main.GameModeType.GUILD_ATTACK:
			case RenriVo.Controller.Main.GameModeType.HADES_MISSION:
				if(!myPlayerData.isMine)
				{
					isEnemy = true;
				}
				break;
			case RenriVo.Controller.Main.GameModeType.DEFENSE:
			case RenriVo.Controller.Main.GameModeType.DEFENSE_MISSION:
				if(myPlayerData.isMine)
				{
					isEnemy = true;
				}
				break;
					
			}

			if(isEnemy)
			{
				// The marker is spawned at the hero's position, attached to it and hidden until
				// OnTargeted.
				_targetIndicator = JEffect.instance.Play("Hit_Target",_baseHeroObject.position,Quaternion.identity,Vector3.one);
				_targetIndicator.transform.parent = 	compHeroObject.transform;
				_targetIndicator.SetActive(false);
			}

			// Every mode except BUILD gets a hidden HP bar, which Damage reveals.
			if(RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD)
			{
				_hpBar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.HP, _baseHeroObject);
				
				if(_hpBar!=null)
				{
					_hpBar.Hide(true);
				}
			}
		}
		#endregion

	}
}
