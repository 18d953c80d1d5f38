/*
 * Runs a campfire trap that lures enemy troops rather than damaging them. While charged it picks
 * the first eligible troop in range, records the pick with the replay manager and arms itself.
 * After the attack interval passes, AttractTargetsInRange starts a timed attraction that shows a
 * DURATION progress bar and registers a timer keyed by the campfire id. When the timer fires,
 * EndAttractTargets disarms the trap, hiding its GameObject, and removes the bar. Fire and food
 * effects show the charge state.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Hero;
using Player.Replay;
using Player.Troop;

namespace Player.Bg
{
public sealed class CompBgCampfire : CompBgTrap
{
	private BgCampfire _bgCampfire;

	private RenriVo.AssistantSystem.J.JSpritePlane _fireEffect;

	private RenriVo.AssistantSystem.J.JSpritePlane _foodEffect;

	/// <summary>
	/// Length of the attraction passed to the timer, taken from the table's attackDamage times
	/// 1000; a value of 5 gives 5000.
	/// </summary>
	private long _attackDuration;

	private float _attackInterval;

	private float _attackAccTime;

	private UIProgressInfo progressInfo;

	private float _lastAttractedTime;

	public override void Init(BgObject bgObject)
	{
		this._bgCampfire = (bgObject as BgCampfire);
		base.Init(bgObject);
		this._lastAttractedTime = 0f;
		this._attackInterval = this._bgProductTable.attackInterval;
		this._attackDuration = this._bgProductTable.attackDamage * 1000L;
		this._attackAccTime = 0f;
		RenriVo.AssistantSystem.J.JSpritePlane[] componentsInChildren = base.GetComponentsInChildren<RenriVo.AssistantSystem.J.JSpritePlane>(true);
		// Each effect is set only if enough sprite planes exist: the first is fire and the second
		// is food, and a missing one stays null.
		if (componentsInChildren.Length > 0)
		{
			this._fireEffect = base.GetComponentsInChildren<RenriVo.AssistantSystem.J.JSpritePlane>(true)[0];
			this._fireEffect.gameObject.SetActive(this._bgCampfire.isCharged);
		}
		if (componentsInChildren.Length > 1)
		{
			this._foodEffect = base.GetComponentsInChildren<RenriVo.AssistantSystem.J.JSpritePlane>(true)[1];
			this._foodEffect.gameObject.SetActive(this._bgCampfire.isCharged);
		}
	}

	protected override void FindTarget()
	{
		PlayerData enemyPlayerData = this._playerData.enemyPlayerData;
		if (enemyPlayerData.troopData.deployedTroopObjectCount <= enemyPlayerData.troopData.deadTroopObjectCount)
		{
			this._targetObject = null;
		}
		else
		{
			bool isAttackGround = this._bgObject.bgProductTable.isAttackGround;
			bool isAttackAir = this._bgObject.bgProductTable.isAttackAir;
			Vector3 attackStartPosition = this.GetAttackStartPosition();
			TroopObject troopObject = null;
			List<TroopObject> aliveDeployedTroopObject = enemyPlayerData.troopData.GetAliveDeployedTroopObject();
			// The first troop in list order that passes every filter and lies within attackRange
			// is chosen, not the nearest one.
			for (int i = 0, count = aliveDeployedTroopObject.Count; i < count; i++)
			{
				if (isAttackGround && !aliveDeployedTroopObject[i].compTroopObject.isGroundType)
				{
					continue;
				}
				if (isAttackAir && aliveDeployedTroopObject[i].compTroopObject.isGroundType)
				{
					continue;
				}
				// Troops whose housing space exceeds the campfire's capacity are skipped. With a
				// capacity of 5, a troop of space 6 is ignored and one of space 5 is allowed.
				if (aliveDeployedTroopObject[i].troopProductTable.housingSpace > _bgProductTable.capacity)
				{
					continue;
				}
				// Golems and Trojan horses are never lured.
				if (aliveDeployedTroopObject[i].troopType == TroopType.GOLEM)
				{
					continue;
				}
				if (aliveDeployedTroopObject[i].troopType == TroopType.TROJANHORSE)
				{
					continue;
				}
			
				if (Vector3.Distance(aliveDeployedTroopObject[i].position, attackStartPosition) < this._bgObject.attackRange)
				{
					troopObject = aliveDeployedTroopObject[i];
					break;
				}
			}
			if (troopObject != null)
			{
				this._targetObject = troopObject.compTroopObject;
				ReplayManager.instance.Record (ReplayCommand.MOVE, this, this._targetObject);
			}
		}
	}

	protected override void AttackTargetsInRange()
	{
		base.AttackTargetsInRange();
		// Stores the current server time as the trap's activation time before the blast and the
		// disarm.
		this._bgCampfire.trapActivatedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		if (Settings.instance.sound)
		{
			AudioController.Play("BgExplosion");
		}
		float effectScale = this._bgObject.bgResourceTable.innerTileSize * 2f;
		RenriVo.AssistantSystem.J.JEffect.instance.Play(this._bgObject.bgProductTable.explosionEffect, this.centerPoint, Quaternion.identity, new Vector3(effectScale, effectScale, effectScale));
		this.DisarmTrap();
	}

	protected override void AttractTargetsInRange()
	{
		base.AttractTargetsInRange();
		// isTrapExploded makes this setup run once per activation, even though UpdateAttack keeps
		// calling the method every frame once the interval has passed.
		if (!this.isTrapExploded)
		{
			this.isTrapExploded = true;
			this._bgCampfire.trapActivatedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			// The progress bar and the timer are each created only if they do not already exist,
			// so repeated calls do not add more.
			if (progressInfo == null)
			{
				progressInfo = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.DURATION, this._bgCampfire);
			}
			if (!TimerManager.instance.IsTimerExist(this._bgCampfire.id))
			{
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, this._bgCampfire.id, new TimerManager.InvokeDelegate(this.EndAttractTargets), null, this._attackDuration);
			}
		}
	}

	/// <summary>
	/// Timer callback. Disarming hides the GameObject, which also stops UpdateAttack from ticking,
	/// and the bar is removed by the same id it was created under.
	/// </summary>
	private void EndAttractTargets(object arg)
	{
		this.DisarmTrap();
		NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.DURATION, this._bgCampfire.id);
	}

	protected override void UpdateAttack()
	{
		if (this._targetObject == null && this._bgCampfire.isCharged)
		{
			this.FindTarget();
			if (this._targetObject == null)
			{
				return;
			}
			this.ActivateTrap();
		}
		// Unlike in the bombs, ticking depends on the GameObject being active, not on
		// isTrapExploded.
		if (this.isTrapTriggered && base.gameObject.activeSelf)
		{
			this._attackAccTime += Time.deltaTime;
			if (this._attackAccTime > this._attackInterval)
			{
				this.AttractTargetsInRange();
			}
		}
	}

	protected override void DisarmTrap()
	{
		base.DisarmTrap();
		base.gameObject.SetActive(false);
	}

	public override void Recharge()
	{
		base.Recharge();
		// Each effect is shown again only if Init found it.
		if (_fireEffect != null && _fireEffect.gameObject != null)
		{
		this._fireEffect.gameObject.SetActive(true);
		}
		if (_foodEffect != null && _foodEffect.gameObject != null)
		{
		this._foodEffect.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Attack goes straight to attraction without waiting for the interval, and CancelAttack has no
	/// effect.
	/// </summary>
	public override void Attack()
	{
		this.AttractTargetsInRange();
	}

	public override void CancelAttack()
	{
	}

	protected override void OnDestroy()
	{
		_bgCampfire = null;
		_fireEffect = null;
		_foodEffect = null;
		base.OnDestroy();
	}
}
}
