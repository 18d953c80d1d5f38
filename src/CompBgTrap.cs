/*
 * Drives a defensive trap on the base grid. It shows or hides the trap according to game mode and
 * charge state. In battle modes it hands each frame to a subclass's UpdateAttack, which can call
 * AttackTargetsInRange to damage enemy heroes and troops, or AttractTargetsInRange to lure troops
 * toward the trap. ActivateTrap marks the trap spent and visible, and DisarmTrap releases lured
 * troops; these steps and the attract step all share the attractedTargets list. Attack, inform,
 * recharge and upgrade calls forward to helper objects that Init creates, so Init must run before
 * any of them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player.Bg;
using Player.Bg.Component;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Hero;
using Player.Replay;
using Player.Troop;

/// <summary>
/// Component of the BgTrap object.
/// </summary>
public abstract class CompBgTrap : CompBgTileObject, IRecordable, ICompBgAttackable, ICompBgInformable, ICompBgRechargeable, ICompBgUpgradable
{
	// Constants ------------------------------------
	const string SMOKE_EFFECT_NAME = "Trap_SmokeEffect";
	
	// Attributes -----------------------------------
	Player.Bg.BgTrap _bgTrap;
	/// <summary>
	/// In this class only SetTarget assigns it and OnDestroy clears it; it is passed to the replay
	/// recorder with every attack.
	/// </summary>
	protected IDestructible _targetObject;
	/// <summary>
	/// Child found under resourceGo in Init; it stays null when that child is absent, so each use
	/// is null-checked. It is active while the trap is uncharged.
	/// </summary>
	protected GameObject _smokeEffect;
	
	// Implemented component objects
	CompBgAttackableObject _compBgAttackableObject;
	CompBgInformableObject _compBgInformableObject;
	CompBgRechargeableObject _compBgRechargeableObject;
	CompBgUpgradableObject _compBgUpgradableObject;
	
	// Units attracted by the trap
	public List<TroopObject> attractedTargets = new List<TroopObject>();
		
	// Properties -----------------------------------
	public string id
	{
		get { return _bgObject.id; }
	}
	
	public string typeName
	{
		get { return _bgObject.typeName; }
	}
	
	/// <summary>
	/// In the editing modes this mirrors !isCharged: Init sets it, and Update clears it once the
	/// trap is recharged. ActivateTrap sets it in battle.
	/// </summary>
	public bool isTrapTriggered { get; set; }
	/// <summary>
	/// Init resets it to false and DisarmTrap sets it; nothing in this class clears it afterwards.
	/// </summary>
	public bool isTrapExploded { get; set; }
	
	public IDestructible targetObject
	{
		get { return _targetObject; }
	}
		
	// Methods --------------------------------------
	protected abstract void FindTarget();
	protected abstract void UpdateAttack();
	
	public override void Init (BgObject bgObject)
	{
		// Later code reads _bgTrap without a null check, so Init expects a BgTrap here.
		_bgTrap = bgObject as BgTrap;
		base.Init (bgObject);
		
		// Attack, Inform, Recharge and the upgrade calls forward to these helpers without null
		// checks.
		_compBgAttackableObject = new CompBgAttackableObject(bgObject);
		_compBgInformableObject = new CompBgInformableObject(bgObject);
		_compBgRechargeableObject = new CompBgRechargeableObject(bgObject);
		_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
		
		// In the editing modes an uncharged trap counts as already triggered; for example,
		// isCharged false gives isTrapTriggered true.
		if(Main.instance.gameMode == Main.GameModeType.BUILD || Main.instance.gameMode == Main.GameModeType.EDIT || Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
		{
			if(_bgTrap.isCharged == true)
			{
				isTrapTriggered = false;
			}
			else
			{
				isTrapTriggered = true;
			}
		}
		else if(Main.instance.gameMode == Main.GameModeType.VISIT)
		{
			// Guild neighbours can see the traps
			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			// When visiting a friend, every trap is shown. Otherwise only traps being upgraded or
			// not charged are shown, and charged idle traps stay hidden.
			if(playerData.socialData.IsFriend(playerData.enemyPlayerData.userId))
			{
				SetVisible(true);
			}
			else if(_bgTrap.isBeingUpgraded == true || _bgTrap.isCharged == false)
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
			// The remaining modes, battles included, hide armed traps and show only those being
			// upgraded or uncharged.
			if(_bgTrap.isBeingUpgraded == true || _bgTrap.isCharged == false)
			{
				SetVisible(true);
			}
			else
			{
				SetVisible(false);
			}
		}
		
		// FindChild looks among the direct children of resourceGo.
		Transform smokeEffect = resourceGo.transform.FindChild(SMOKE_EFFECT_NAME);
		if(smokeEffect != null)
		{
			_smokeEffect = smokeEffect.gameObject;
		}
		
		if(_smokeEffect != null)
		{
			// Smoke marks an uncharged trap; Recharge turns it off.
			_smokeEffect.SetActive(!_bgTrap.isCharged);
		}
		
		isTrapExploded = false;
	}
	
	/// <summary>
	/// Build and edit modes only resync the triggered flag. Attack logic runs in the other modes, and only
	/// while the trap allows attacks.
	/// </summary>
	protected override void Update ()
	{
		base.Update ();
		
		if(Main.instance.gameMode == Main.GameModeType.BUILD || Main.instance.gameMode == Main.GameModeType.EDIT || Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
		{
			if(_bgTrap.isCharged == true && isTrapTriggered == true)
			{
				// There seem to be a visualisation lag when a trap is recharged
				isTrapTriggered = false;
			}
		}
		else if(_bgTrap.isAttackAllowed == true)
		{
			UpdateAttack();
		}
	}
	
	protected override void OnDestroy ()
	{
		_bgTrap = null;
		_targetObject = null;
		
		_smokeEffect = null;
		
		_compBgAttackableObject = null;
		_compBgInformableObject = null;
		_compBgRechargeableObject = null;
		_compBgUpgradableObject = null;
		
		base.OnDestroy ();
	}
	
	// Used for replay
	public void SetTarget(IDestructible target)
	{
		_targetObject = target;
	}
	
	protected virtual Vector3 GetAttackStartPosition()
	{
		return centerPoint;
	}
	
	protected virtual void AttackTargetsInRange()
	{
		// The attack is recorded in every mode, replay included, before any damage is dealt.
		// Damage itself is only computed outside replay mode.
		ReplayManager.instance.Record(ReplayCommand.ATTACK, this, _targetObject);
		
		if(Main.instance.gameMode != Main.GameModeType.REPLAY)
		{
			// These flags decide which heroes and troops qualify. With both false, the list stays
			// empty and nothing is damaged.
			bool isAttackGround = _bgObject.bgProductTable.isAttackGround;
			bool isAttackAir = _bgObject.bgProductTable.isAttackAir;
			
			PlayerData targetPlayerData = _bgObject.bgData.playerData.enemyPlayerData;
			
			List<IDestructible> targets = new List<IDestructible>();
			
			// Heroes within attackRange of centerPoint are added first, nearest first. A ground
			// hero needs isAttackGround, and any other hero needs isAttackAir.
			IEnumerable<HeroObject> targetHeroes = targetPlayerData.heroData.GetAliveDeployedHeroObjectsOrderByDistance(centerPoint, _bgProductTable.attackRange);
			
			foreach(HeroObject hero in targetHeroes)
			{
				if(hero.heroProductTable.isGroundHero == true)
				{
					if(isAttackGround == true)
					{
						targets.Add(hero.compHeroObject);
					}
				}
				else if(isAttackAir == true)
				{
					targets.Add(hero.compHeroObject);
				}
			}
			
			// Both flags use the unfiltered troop query, and a single flag uses the ground-only or
			// air-only query.
			if(isAttackGround == true && isAttackAir == true)
			{
				IEnumerable<TroopObject> targetTroops = targetPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(centerPoint, _bgProductTable.attackRange);
				
				foreach(TroopObject troop in targetTroops)
				{
					targets.Add(troop.compTroopObject);
				}
			}
			else if(isAttackGround == true && isAttackAir == false)
			{
				IEnumerable<TroopObject> targetTroops = targetPlayerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(centerPoint, _bgProductTable.attackRange);
				
				foreach(TroopObject troop in targetTroops)
				{
					targets.Add(troop.compTroopObject);
				}
			}
			else if(isAttackGround == false && isAttackAir == true)
			{
				IEnumerable<TroopObject> targetTroops = targetPlayerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(centerPoint, _bgProductTable.attackRange);
				
				foreach(TroopObject troop in targetTroops)
				{
					targets.Add(troop.compTroopObject);
				}
			}
			
			// Damage all targets in the target list
			foreach(IDestructible target in targets)
			{
				// Each target takes the full attackDamage, whatever its distance, with
				// transform.forward as the direction and this trap's BgObject as the source.
				target.Damage(_bgProductTable.attackDamage,transform.forward, _bgObject);
			}
		}
	}
	
	protected virtual void AttractTargetsInRange()
	{
		// Records ATTACK just as AttackTargetsInRange does; the luring itself only happens outside
		// replay mode.
		ReplayManager.instance.Record(ReplayCommand.ATTACK, this, _targetObject);
		
		List<TroopObject> targetsInRange = new List<TroopObject>();
		
		if(Main.instance.gameMode != Main.GameModeType.REPLAY)
		{
			bool isAttackGround = _bgObject.bgProductTable.isAttackGround;
			bool isAttackAir = _bgObject.bgProductTable.isAttackAir;
			
			PlayerData targetPlayerData = _bgObject.bgData.playerData.enemyPlayerData;
			
			if(isAttackGround == true && isAttackAir == true)
			{
				IEnumerable<TroopObject> targetTroops = targetPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(centerPoint, _bgProductTable.attackRange);
				
				foreach(TroopObject troop in targetTroops)
				{
					// Already lured troops and troops with movementSpeed 0 are skipped. Lured
					// troops are already counted against capacity below.
					if(attractedTargets.Contains(troop) || troop.compTroopObject.troopProductTable.movementSpeed == 0){
						continue;
					}
					
					targetsInRange.Add(troop);
				}
			}
			else if(isAttackGround == true && isAttackAir == false)
			{
				IEnumerable<TroopObject> targetTroops = targetPlayerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(centerPoint, _bgProductTable.attackRange);
				
				foreach(TroopObject troop in targetTroops)
				{
					if(attractedTargets.Contains(troop) || troop.compTroopObject.troopProductTable.movementSpeed == 0){
						continue;
					}
					
					targetsInRange.Add(troop);
				}
			}
			else if(isAttackGround == false && isAttackAir == true)
			{
				IEnumerable<TroopObject> targetTroops = targetPlayerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(centerPoint, _bgProductTable.attackRange);
				
				foreach(TroopObject troop in targetTroops)
				{
					if(attractedTargets.Contains(troop) || troop.compTroopObject.troopProductTable.movementSpeed == 0){
						continue;
					}
					
					targetsInRange.Add(troop);
				}
			}

			// Set Capacity cap
			int capacity = _bgObject.bgProductTable.capacity;
			// capacityLeft is the capacity minus the housingSpace of troops already lured.
			// Example: capacity 10 with one lured troop of space 2 leaves 8.
			int capacityLeft = capacity;

			// we remove the already attracted targets from the list
			foreach(TroopObject troop	in attractedTargets){
				capacityLeft -= troop.troopProductTable.housingSpace;
			}

			// check Capacity first
			foreach(TroopObject targetTroop in targetsInRange){
				// Troops are taken greedily in distance order; one that does not fit is skipped
				// without ending the loop. With 8 left and candidates of space 5, 5 and 3, the
				// first (3 left) and third (0 left) are lured.
				if(targetTroop.troopProductTable.housingSpace <= capacityLeft){
					// A troop already moving to a position is left alone and uses no capacity.
					if(targetTroop.compTroopObject.fsm.currentState.stateId != Player.Troop.FSM.TroopStateType.MOVE_TO_POSITION && targetTroop.compTroopObject.fsm.currentState.stateId != Player.Troop.FSM.TroopStateType.MOVE_TO_POSITION_ATTACK){
						targetTroop.compTroopObject.MoveToTrap(centerPoint, OnTargetReachedHandler);
						capacityLeft -= targetTroop.troopProductTable.housingSpace;
						attractedTargets.Add(targetTroop);

						// A new attraction effect is loaded and instantiated for each lured troop,
						// parented to its HP position at zero offset. DisarmTrap destroys it along
						// with the other children of that transform.
						GameObject attractPrefab = ResourceManager.instance.LoadResource<GameObject>("Effect/Trap_temptation/Trap_temptation_Of_meat");
						GameObject attractEffect = Instantiate(attractPrefab) as GameObject;

						attractEffect.transform.parent = targetTroop.compTroopObject.transHpPos;
						attractEffect.transform.localPosition = Vector3.zero;
					}
				}
			}
		}
	}

	/// <summary>
	/// Passed to MoveToTrap as the arrival callback; it takes no action.
	/// </summary>
	private void OnTargetReachedHandler(CompTroopObject compTroopObject){
	}
	
	protected virtual void ActivateTrap()
	{
		isTrapTriggered = true;
		
		_bgTrap.isCharged = false;

		// A new empty list replaces the old one, so DisarmTrap only releases troops lured after
		// this point.
		attractedTargets = new List<TroopObject>();
		
		SetVisible(true);
	}
	
	protected virtual void DisarmTrap()
	{
		isTrapExploded = true;

		if(attractedTargets.Count > 0){
         	// End still pending MoveToTrap attacks
			foreach(TroopObject troop in attractedTargets){
				troop.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.ENDED_TRAP_TIME);

				// remove attraction effect
				for(int i = 0; i < troop.compTroopObject.transHpPos.childCount; i++){
					Destroy(troop.compTroopObject.transHpPos.GetChild(i).gameObject);
				}
			}

			attractedTargets = new List<TroopObject>();
		}
	}
	
	public void SetVisible(bool isVisible)
	{
		// Without includeInactive, renderers on inactive objects are not returned and keep their
		// current state.
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer renderer in renderers)
		{
			renderer.enabled = isVisible;
		}
	}
	
	// ICompBgAttackable implementation
	public void Attack()
	{
		// Dot't remove since the UpdateAttack( ) function in children classes
		// require this to be called
		AttackTargetsInRange();
		
		// The helper's Attack runs only after the targets have been damaged.
		_compBgAttackableObject.Attack();
	}
	
	// ICompBgInformable implementation
	public void Inform()
	{
		_compBgInformableObject.Inform();
	}
	
	// ICompBgRechargeable implementation
	public virtual void Recharge()
	{
		_compBgRechargeableObject.Recharge();
		
		// In the editing modes, Update clears isTrapTriggered once isCharged reads true.
		if(_smokeEffect != null)
		{
			_smokeEffect.SetActive(false);
		}
	}
	
	// ICompBgUpgradable implementation
	public void Upgrade()
	{
		_compBgUpgradableObject.Upgrade();
	}
	
	public void CancelUpgrade()
	{
		_compBgUpgradableObject.CancelUpgrade();
	}
	
	public void FinishUpgradeNow()
	{
		_compBgUpgradableObject.FinishUpgradeNow();
	}
	
	public void HideBgUpgradableSign()
	{
		_compBgUpgradableObject.HideBgUpgradableSign();
	}
	
	public void CheckBgUpgradableSign()
	{
		_compBgUpgradableObject.CheckBgUpgradableSign();
	}
}
