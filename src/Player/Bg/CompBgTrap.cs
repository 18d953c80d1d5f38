/*
 * Runs a trap on the base map that stays hidden from opponents until it fires. Init caches the
 * trap data and builds four helper objects that Attack, Inform, Recharge and the upgrade calls
 * forward to. It also sets visibility, smoke and attacker side from the game mode. Outside build,
 * edit and replay modes, UpdateMono calls the subclass's UpdateAttack while the trap may attack
 * and has candidates from AddTarget, or once it is triggered. ActivateTrap reveals and discharges
 * the trap, AttackTargetsInRange damages or AttractTargetsInRange lures enemies within
 * attackRange, and DisarmTrap releases the lured troops.
 */
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Common.Interface;
using Player.Component;
using Player.Component.Interface;
using Player.Replay;
using Player.Troop;
using Player.Troop.FSM;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Bg
{
	public abstract class CompBgTrap : CompBgTileObject
											, ICompAttackable, IRecordable, ITargetable, Player.Bg.Interface.ICompBgInformable, Player.Bg.Interface.ICompBgRechargeable, Player.Bg.Interface.ICompBgUpgradable
	{
		#region definition
		/// <summary>
		/// Name of the child under resourceGo that holds the smoke shown while the trap is not
		/// charged.
		/// </summary>
		private const string SMOKE_EFFECT_NAME = "Trap_SmokeEffect";
		#endregion

		#region properties
		/// <summary>
		/// Troops lured by AttractTargetsInRange; their housing space counts against the trap's
		/// capacity until DisarmTrap releases them or ActivateTrap starts a new list.
		/// </summary>
		public List<TroopObject> attractedTargets = new List<TroopObject>();

		private BgTrap _bgTrap;
		/// <summary>
		/// May be assigned in the inspector, but FindTarget, SetTarget and InitTarget overwrite it.
		/// </summary>
		[SerializeField]
		protected IDestructible _targetObject;
		/// <summary>
		/// Candidate targets kept free of duplicates by AddTarget; FindAttackableTarget scans them
		/// in insertion order.
		/// </summary>
		protected List<IDestructible> _targetList = new List<IDestructible>();
		[SerializeField]
		protected GameObject _smokeEffect;
		#endregion

		#region variables
		/// <summary>
		/// Helpers built in Init; calling the interface methods before Init has run dereferences
		/// null.
		/// </summary>
		protected CompBgAttackableObject _compBgAttackableObject;
		private CompBgInformableObject _compBgInformableObject;
		private CompBgRechargeableObject _compBgRechargeableObject;
		private CompBgUpgradableObject _compBgUpgradableObject;
		#endregion

		#region public methods

		public string id
		{
			get { return _bgObject.id; }
		}

		public string typeName
		{
			get { return _bgObject.typeName; }
		}

		/// <summary>
		/// Set by ActivateTrap and also in Init for uncharged traps in build modes; outside build,
		/// edit and replay modes it keeps UpdateAttack running even with no targets.
		/// </summary>
		public bool isTrapTriggered { get; set; }
		public bool isTrapExploded { get; set; }
		public IDestructible targetObject
		{
			get { return _targetObject; }
		}
		/// <summary>
		/// Only read in replay mode, where it makes UpdateMono call FollowTarget.
		/// </summary>
		public bool isFollowTarget { get; set; }

		/// <summary>
		/// _bgTrap is cast before base.Init so the typed reference exists for everything below; a
		/// BgObject that is not a BgTrap leaves it null and the charge checks fail.
		/// </summary>
		public override void Init(BgObject bgObject)
		{
			this._bgTrap = bgObject as BgTrap;
			base.Init(bgObject);

			// Clears targets left from an earlier Init, since the component may be initialised
			// again.
			InitTarget();

			this._compBgAttackableObject = new CompBgAttackableObject(bgObject);
			this._compBgInformableObject = new CompBgInformableObject(bgObject);
			this._compBgRechargeableObject = new CompBgRechargeableObject(bgObject);
			this._compBgUpgradableObject = new CompBgUpgradableObject(bgObject);

			this.isTrapTriggered = false;
			this.isFollowTarget = false;



			// set invisible

			if (Main.instance.gameMode == Main.GameModeType.BUILD || Main.instance.gameMode == Main.GameModeType.EDIT || Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
			{
				// In build and edit modes the trap is always shown; an uncharged one is marked
				// triggered, and UpdateMono clears that flag once it is charged again.
				if (!this._bgTrap.isCharged)
				{
					this.isTrapTriggered = true;
				}

				SetVisible(true);
			}
			else if (Main.instance.gameMode == Main.GameModeType.VISIT)
			{
				PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
				// When visiting, a friend's traps are all shown; otherwise only traps that are
				// upgrading or uncharged are shown, the same rule used for other modes below.
				if (playerData.socialData.IsFriend(playerData.enemyPlayerData.userId))
				{
					SetVisible(true);
				}
				else if (this._bgTrap.isBeingUpgraded || !this._bgTrap.isCharged)
				{
					SetVisible(true);
				}
				else
				{
					SetVisible(false);
				}
			}
			else
			{
				if (this._bgTrap.isBeingUpgraded || !this._bgTrap.isCharged)
				{
					SetVisible(true);
				}
				else
				{
					SetVisible(false);
				}
			}

			// A child named SMOKE_EFFECT_NAME replaces any inspector value; if there is none, the
			// serialized reference, if set, is kept.
			Transform smokeEffectTr = this.resourceGo.transform.FindChild(SMOKE_EFFECT_NAME);
			if (smokeEffectTr != null)
			{
				this._smokeEffect = smokeEffectTr.gameObject;
			}
			if (this._smokeEffect != null)
			{
				// Smoke is on exactly while the trap is uncharged; Recharge turns it off.
				this._smokeEffect.SetActive(!this._bgTrap.isCharged);
			}

			this.isTrapExploded = false;

			// Battle modes make the side that owns the trap the attacker, replay keeps the
			// existing value, and every other mode uses the opposite.
			switch (Main.instance.gameMode)
			{
				case Main.GameModeType.ATTACK:
				case Main.GameModeType.ATTACK_MISSION:
				case Main.GameModeType.TRAINING:
				case Main.GameModeType.GUILD_ATTACK:
				case Main.GameModeType.HADES_MISSION:
					this.isAttacker = bgObject.isMine;
					break;
				case Main.GameModeType.REPLAY:
					break;
				default:
					this.isAttacker = !bgObject.isMine;
					break;
			}
		}

		public override void Arrange()
		{
			base.Arrange();

			// Outside a battle there is no controller, so the trap is registered with the track
			// map only during battles.
			if (Main.instance.currentBattleController != null)
			{
				Main.instance.currentBattleController.trackMap.RegisterDefenseBuilding(this);
			}
		}

		protected override void UpdateMono()
		{
			base.UpdateMono();

			if (Main.instance.gameMode == Main.GameModeType.BUILD || Main.instance.gameMode == Main.GameModeType.EDIT || Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
			{
				// Re-arms the display state: a trap marked triggered because it was uncharged
				// stops being triggered once it has been recharged.
				if (this._bgTrap.isCharged && this.isTrapTriggered)
				{
					this.isTrapTriggered = false;
				}
			}
			else if (Main.instance.gameMode == Main.GameModeType.REPLAY)
			{
				if (this.isFollowTarget)
				{
					FollowTarget();
				}
			}
			else
			{
				// Reads as (attack allowed and targets present) or triggered, since && binds
				// tighter than ||.
				if (this._bgTrap.isAttackAllowed && this._targetList.Count > 0 || this.isTrapTriggered)
				{
					UpdateAttack();
				}
			}
		}

		/// <summary>
		/// Drops references before base cleanup so nothing held here outlives the component.
		/// </summary>
		protected override void OnDestroy()
		{
			this._bgTrap = null;
			this._targetObject = null;
			this._smokeEffect = null;
			this._compBgAttackableObject = null;
			this._compBgInformableObject = null;
			this._compBgRechargeableObject = null;
			this._compBgUpgradableObject = null;

			base.OnDestroy();
		}
		#endregion

		#region private methods

		/// <summary>
		/// Subclasses can move the origin used for the nearRange check; by default it is the centre
		/// point.
		/// </summary>
		protected virtual Vector3 GetAttackStartPosition()
		{
			return this.centerPoint;
		}

		protected virtual void FindTarget()
		{
			this._targetObject = FindAttackableTarget();
		}

		/// <summary>
		/// Returns the first living, targetable candidate that is not hidden by the invisibility
		/// skill, is at least nearRange away and matches the trap's ground or air setting; null if
		/// none qualifies.
		/// </summary>
		protected virtual IDestructible FindAttackableTarget()
		{
			IDestructible destructible = null;
			bool isAttackGround = this._bgObject.bgProductTable.isAttackGround;
			bool isAttackAir = this._bgObject.bgProductTable.isAttackAir;
			Vector3 attackStartPos = GetAttackStartPosition();

			for (int i = 0; i < this._targetList.Count; i++)
			{
				if (this._targetList[i].isAlive == false)
				{
					continue;
				}

				if (this._targetList[i].isTargetable == false)
				{
					continue;
				}

				if (this._targetList[i] is CompTroopObject)
				{
					if ((this._targetList[i] as CompTroopObject).troopObject.isAffectedBySkillInvisible)
					{
						continue;
					}
				}

				// distance check
				float distance = Vector3.Distance(attackStartPos, this._targetList[i].attackablePosition);
				// Targets closer than nearRange are skipped: with nearRange 2, a troop 1.5 units
				// away is ignored and one 2.0 units away can be chosen.
				if (distance < this._bgTrap.bgProductTable.nearRange)
				{
					continue;
				}

				// A ground-only trap passes over air targets and an air-only trap passes over
				// ground ones; the first match ends the scan.
				if (isAttackGround && this._targetList[i].isGroundType)
				{
					destructible = this._targetList[i];
					break;
				}
				else if (isAttackAir == true && this._targetList[i].isGroundType == false)
				{
					destructible = this._targetList[i];
					break;
				}

			}

			return destructible;
		}

		/// <summary>
		/// Overrides FindTarget's choice; in replay mode AttackTargetsInRange records and
		/// AttractTargetsInRange acts on this value.
		/// </summary>
		public void SetTarget(IDestructible target)
		{
			this._targetObject = target;
		}

		protected virtual void FollowTarget()
		{
		}

		/// <summary>
		/// Records the attack, then outside replay damages every enemy hero and troop within
		/// attackRange that matches the ground or air setting; in replay only the record is
		/// written.
		/// </summary>
		protected virtual void AttackTargetsInRange()
		{
			ReplayManager.instance.Record(ReplayCommand.ATTACK, this, this._targetObject);

			if (this._bgObject == null)
			{
				return;
			}

			if (Main.instance.gameMode != Main.GameModeType.REPLAY)
			{
				bool isAttackGround = this._bgObject.bgProductTable.isAttackGround;
				bool isAttackAir = this._bgObject.bgProductTable.isAttackAir;

				PlayerData enemyPlayerData = this._bgObject.bgData.playerData.enemyPlayerData;

				// With no enemy player data there is nothing to damage, so the method returns
				// after recording.
				if (enemyPlayerData == null)
				{
					return;
				}

				List<IDestructible> destructibles = new List<IDestructible>();

				// Heroes are collected first, in the order the hero data returns them, and are
				// filtered by isGroundHero against the trap's ground and air flags.
				IEnumerable<Hero.BaseHeroObject> orderedHeroes = enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(this.centerPoint, this._bgObject.attackRange);
				foreach (Hero.BaseHeroObject heroObject in orderedHeroes)
				{
					if (heroObject == null || heroObject.heroProductTable == null)
					{
						continue;
					}

					if (heroObject.heroProductTable.isGroundHero)
					{
						if (isAttackGround)
						{
							destructibles.Add(heroObject.compHeroObject);
						}
					}
					else // air
					{
						if (isAttackAir)
						{
							destructibles.Add(heroObject.compHeroObject);
						}
					}
				}

				// The troop query is chosen by the flags: both gives all troops, one gives only
				// ground or only air, and neither adds no troops.
				if (isAttackGround && isAttackAir)
				{
					IEnumerable<TroopObject> orderedTroops = enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(this.centerPoint, this._bgObject.attackRange);
					foreach (TroopObject troopObject in orderedTroops)
					{
						if (troopObject == null)
						{
							continue;
						}

						destructibles.Add(troopObject.compTroopObject);
					}
				}
				else if (isAttackGround && isAttackAir == false)
				{
					IEnumerable<TroopObject> orderedTroops = enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(this.centerPoint, this._bgObject.attackRange);

					foreach (TroopObject troopObject in orderedTroops)
					{
						if (troopObject == null)
						{
							continue;
						}

						destructibles.Add(troopObject.compTroopObject);
					}
				}
				else if (isAttackGround == false && isAttackAir == true)
				{
					IEnumerable<TroopObject> orderedTroops = enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(this.centerPoint, this._bgObject.attackRange);
					foreach (TroopObject troopObject in orderedTroops)
					{
						if (troopObject == null)
						{
							continue;
						}

						destructibles.Add(troopObject.compTroopObject);
					}
				}

				foreach (IDestructible destructible in destructibles)
				{
					if (destructible == null)
					{
						continue;
					}

					// Damage uses attackDamage from _bgProductTable with the trap's forward
					// direction; if that table is null the collected targets take no damage.
					if (this._bgProductTable != null)
					{
						destructible.Damage(this._bgProductTable.attackDamage, this.transform.forward, this._bgObject);
					}
				}
			}
		}

		/// <summary>
		/// Outside replay, lures enemy troops within attackRange to the trap's centre until
		/// capacity is full; in replay it only restores the lure on the recorded target.
		/// </summary>
		protected virtual void AttractTargetsInRange()
		{
			if (Main.instance.gameMode != Main.GameModeType.REPLAY)
			{
				List<TroopObject> targets = new List<TroopObject>();

				bool isAttackGround = this._bgObject.bgProductTable.isAttackGround;
				bool isAttackAir = this._bgObject.bgProductTable.isAttackAir;

				PlayerData enemyPlayerData = this._bgObject.bgData.playerData.enemyPlayerData;

				if (isAttackGround && isAttackAir)
				{
					IEnumerable<TroopObject> orderedTroops = enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(this.centerPoint, this._bgObject.attackRange);
					foreach (TroopObject troopObject in orderedTroops)
					{
						// Troops already lured and troops whose movement speed is zero are left
						// out, because they are counted already or cannot walk to the trap.
						if (this.attractedTargets.Contains(troopObject) || (troopObject.compTroopObject != null && troopObject.compTroopObject.troopProductTable.movementSpeed == 0f))
						{
							continue;
						}

						targets.Add(troopObject);
					}
				}
				else if (isAttackGround && isAttackAir == false)
				{
					IEnumerable<TroopObject> orderedTroops = enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(this.centerPoint, this._bgObject.attackRange);

					foreach (TroopObject troopObject in orderedTroops)
					{
						if (this.attractedTargets.Contains(troopObject) || (troopObject.compTroopObject != null && troopObject.compTroopObject.troopProductTable.movementSpeed == 0f))
						{
							continue;
						}

						targets.Add(troopObject);
					}
				}
				else if (isAttackGround == false && isAttackAir == true)
				{
					IEnumerable<TroopObject> orderedTroops = enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(this.centerPoint, this._bgObject.attackRange);
					foreach (TroopObject troopObject in orderedTroops)
					{
						if (this.attractedTargets.Contains(troopObject) || (troopObject.compTroopObject != null && troopObject.compTroopObject.troopProductTable.movementSpeed == 0f))
						{
							continue;
						}

						targets.Add(troopObject);
					}
				}

				// Remaining space is capacity minus the housing space of troops already lured:
				// capacity 10 with one lured troop of space 3 leaves 7, so a new troop of 5 fits
				// and leaves 2, and a following troop of 3 is skipped.
				int capacity = this._bgObject.bgProductTable.capacity;
				int remainSpace = capacity;

				foreach (TroopObject attackedTarget in this.attractedTargets)
				{
					remainSpace -= attackedTarget.troopProductTable.housingSpace;
				}

				foreach (TroopObject target in targets)
				{
					if (target == null)
					{
						continue;
					}

					if (target.compTroopObject == null)
					{
						continue;
					}

					if (target.troopProductTable.housingSpace > remainSpace)
					{
						continue;
					}

					// Troops already in either move-to-position state are left alone and are not
					// lured.
					if (target.compTroopObject.fsm.currentState.stateId == TroopStateType.MOVE_TO_POSITION ||
						target.compTroopObject.fsm.currentState.stateId == TroopStateType.MOVE_TO_POSITION_ATTACK)
					{
						continue;
					}

					// Starts the move before the space and the list are updated, so each lured
					// troop is counted once.
					target.compTroopObject.MoveToTrap(this.centerPoint, OnTargetReachedHandler);

					remainSpace -= target.troopProductTable.housingSpace;

					this.attractedTargets.Add(target);

					target.compTroopObject.CreateTrapTemptation();

					// One ATTACK record per lured troop lets replay mode rebuild the lure from the
					// recorded target.
					ReplayManager.instance.Record(ReplayCommand.ATTACK, this, target.compTroopObject);
				}
			}
			else
			{
				// In replay no range search runs; only a target that is a CompTroopObject gets the
				// lure and is added to attractedTargets.
				if (this._targetObject != null)
				{
					CompTroopObject troopComponent = this._targetObject as CompTroopObject;
					if (troopComponent != null)
					{
						troopComponent.CreateTrapTemptation();

						this.attractedTargets.Add(troopComponent.troopObject);
					}
				}
			}
		}

		/// <summary>
		/// Callback passed to MoveToTrap; reaching the trap has no effect here.
		/// </summary>
		void OnTargetReachedHandler(CompTroopObject compTroopObject)
		{
		}

		/// <summary>
		/// Marks the trap triggered and uncharged, forgets earlier lured troops, shows the trap and
		/// records a FOUND entry with the current target.
		/// </summary>
		protected virtual void ActivateTrap()
		{
			this.isTrapTriggered = true;
			this._bgTrap.isCharged = false; // no charge time

			this.attractedTargets = new List<TroopObject>();

			// set visible
			SetVisible(true);

			ReplayManager.instance.Record(ReplayCommand.FOUND, this, this._targetObject);
		}

		protected virtual void DisarmTrap()
		{
			this.isTrapExploded = true;

			// Each lured troop gets the ENDED_TRAP_TIME transition and loses its lure before the
			// list is cleared, so none is left waiting on an exploded trap.
			if (this.attractedTargets.Count > 0)
			{
				foreach (TroopObject troopObject in this.attractedTargets)
				{
					if (troopObject != null)
					{
						if (troopObject.compTroopObject != null)
						{
							troopObject.compTroopObject.fsm.PerformTransition(TroopTransitionType.ENDED_TRAP_TIME);

							troopObject.compTroopObject.DestroyTrapTemptation();
						}
					}
				}

				this.attractedTargets.Clear();
			}
		}

		public void SetVisible(bool isVisible)
		{
			// Inactive children are included, so renderers on disabled parts also follow the
			// visibility setting.
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			foreach (Renderer renderer in renderers)
			{
				renderer.enabled = isVisible;
			}
		}
		#endregion

		#region protected methods
		/// <summary>
		/// Logically attack.
		/// </summary>
		protected abstract void UpdateAttack();
		#endregion

		#region ICompAttackable

		public bool isAttacker { get; set; }

		/// <summary>
		/// Applies this trap's own damage or lure first, then lets the attackable helper do its
		/// part.
		/// </summary>
		public virtual void Attack()
		{
			AttackTargetsInRange();

			this._compBgAttackableObject.Attack();
		}

		public virtual void CancelAttack()
		{
		}

		#endregion

		#region Player.Bg.Interface.ICompBgInformable

		public void Inform()
		{
			this._compBgInformableObject.Inform();
		}

		#endregion

		#region Player.Bg.Interface.ICompBgRechargeable

		/// <summary>
		/// Besides the helper's recharge, hides the smoke that marks an uncharged trap.
		/// </summary>
		public virtual void Recharge()
		{
			this._compBgRechargeableObject.Recharge();

			if (this._smokeEffect != null)
			{
				this._smokeEffect.SetActive(false);
			}
		}

		#endregion

		#region Player.Bg.Interface.ICompBgUpgradable

		public void Upgrade()
		{
			this._compBgUpgradableObject.Upgrade();
		}

		public void CancelUpgrade()
		{
			this._compBgUpgradableObject.CancelUpgrade();
		}

		public void FinishUpgradeNow()
		{
			this._compBgUpgradableObject.FinishUpgradeNow();
		}

		public void HideBgUpgradableSign()
		{
			this._compBgUpgradableObject.HideBgUpgradableSign();
		}

		public void CheckBgUpgradableSign()
		{
			this._compBgUpgradableObject.CheckBgUpgradableSign();
		}

		#endregion

		/// <summary>
		/// Called from Init as well, so each Init starts with no target and an empty candidate
		/// list.
		/// </summary>
		public void InitTarget()
		{
			this._targetObject = null;
			this._targetList.Clear();
		}

		/// <summary>
		/// Adding the same target twice leaves one entry, which keeps FindAttackableTarget from
		/// seeing duplicates.
		/// </summary>
		public void AddTarget(IDestructible target)
		{
			if (this._targetList.Contains(target) == false)
			{
				this._targetList.Add(target);
			}
		}

		public void RemoveTarget(IDestructible target)
		{
			if (this._targetList.Contains(target) == true)
			{
				this._targetList.Remove(target);
			}
		}
	}
}
