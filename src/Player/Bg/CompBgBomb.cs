/*
 * Runs a single-shot bomb trap with the same flow as the big bomb. While charged it finds a target
 * and arms itself, then adds up frame time until it passes the table's attack interval. It then
 * explodes with sound and a scaled effect and hides its GameObject. One fire effect, the first
 * sprite plane child, shows the charge state. The elapsed-time counter is set to zero in Init and
 * Recharge, not when the bomb fires.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.Controller;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;

namespace Player.Bg
{
public sealed class CompBgBomb : CompBgTrap
{
	private BgBomb _bgBomb;

	/// <summary>
	/// Taken as the first JSpritePlane under this object, so Init needs at least one such child or
	/// the index access throws.
	/// </summary>
	private RenriVo.AssistantSystem.J.JSpritePlane _fireEffect;

	private float _attackInterval;

	private float _attackAccTime;

	public override void Init(BgObject bgObject)
	{
		this._bgBomb = (bgObject as BgBomb);
		base.Init(bgObject);
		this._attackInterval = this._bgProductTable.attackInterval;
		this._attackAccTime = 0f;
		// Inactive children are included, so a hidden effect is still found.
		this._fireEffect = base.GetComponentsInChildren<RenriVo.AssistantSystem.J.JSpritePlane>(true)[0];
		this._fireEffect.gameObject.SetActive(this._bgBomb.isCharged);
	}

	private IDestructible FindTroopTarget()
	{
		PlayerData enemyPlayerData = this._playerData.enemyPlayerData;
		IDestructible result = null;
		IDestructible target;
		// If the deployed count does not exceed the dead count, no living troop can exist, and the
		// result is null.
		if (enemyPlayerData.troopData.deployedTroopObjectCount <= enemyPlayerData.troopData.deadTroopObjectCount)
		{
			target = null;
		}
		else
		{
			bool isAttackGround = this._bgObject.bgProductTable.isAttackGround;
			bool isAttackAir = this._bgObject.bgProductTable.isAttackAir;
			Vector3 attackStartPosition = this.GetAttackStartPosition();
			if (isAttackGround)
			{
				// A Trojan horse in range takes priority for ground attackers and is returned at
				// once.
				IDestructible destructible = this.FindAttackableTrojanHorse();
				if (destructible != null)
				{
					result = destructible;
					target = result;
					return target;
				}
			}
			TroopObject troopObject = null;
			// With both flags set it searches all troops, with one it narrows to ground or air
			// troops, and with neither the result stays null.
			if (isAttackGround && isAttackAir)
			{
				troopObject = enemyPlayerData.troopData.GetAliveDeployedTroopObjectOrderByDistance(attackStartPosition, this._bgObject.attackRange);
			}
			else
			{
				if (isAttackGround && !isAttackAir)
				{
					troopObject = enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectOrderByDistance(attackStartPosition, this._bgObject.attackRange);
				}
				else
				{
					if (!isAttackGround && isAttackAir)
					{
						troopObject = enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectOrderByDistance(attackStartPosition, this._bgObject.attackRange);
					}
				}
			}
			if (troopObject != null)
			{
				result = troopObject.compTroopObject;
			}
			target = result;
		}
		return target;
	}

	private IDestructible FindHeroTarget()
	{
		IDestructible result = null;
		IDestructible target;
		if (this._playerData.enemyPlayerData.heroData.deployedHeroObjectCount <= this._playerData.enemyPlayerData.heroData.deadHeroObjectCount)
		{
			target = null;
		}
		else
		{
			bool isAttackGround = this._bgObject.bgProductTable.isAttackGround;
			Vector3 attackStartPosition = this.GetAttackStartPosition();
			if (isAttackGround)
			{
				// The nearest hero is found within a wide fixed radius and kept only if it is
				// closer to centerPoint than attackRange. The check is strict, so a hero 2 away
				// with a range of 2 is rejected.
				BaseHeroObject aliveDeployedBaseHeroObjectOrderByDistance = this._playerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectOrderByDistance(attackStartPosition, 1000f);
				if (aliveDeployedBaseHeroObjectOrderByDistance != null)
				{
					float distance = Vector3.Distance(aliveDeployedBaseHeroObjectOrderByDistance.position, this.centerPoint);
					if (distance < this._bgObject.attackRange)
					{
						result = aliveDeployedBaseHeroObjectOrderByDistance.compHeroObject;
					}
				}
			}
			target = result;
		}
		return target;
	}

	private IDestructible FindAttackableTrojanHorse()
	{
		IDestructible result = null;
		TroopObject aliveDeployedTroopObjectByCategoryTypeOrderByDistance = this._playerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectByCategoryTypeOrderByDistance(TroopType.TROJANHORSE, this.GetAttackStartPosition(), this._bgObject.attackRange);
		if (aliveDeployedTroopObjectByCategoryTypeOrderByDistance != null)
		{
			result = aliveDeployedTroopObjectByCategoryTypeOrderByDistance.compTroopObject;
		}
		return result;
	}

	protected override void AttackTargetsInRange()
	{
		base.AttackTargetsInRange();
		if (Settings.instance.sound)
		{
			AudioController.Play("BgExplosion");
		}
		// The effect scale is twice the inner tile size on every axis; for example, a size of 2
		// gives 4.
		float effectScale = this._bgObject.bgResourceTable.innerTileSize * 2f;
		RenriVo.AssistantSystem.J.JEffect.instance.Play(this._bgObject.bgProductTable.explosionEffect, this.centerPoint, Quaternion.identity, new Vector3(effectScale, effectScale, effectScale));
		this.DisarmTrap();
	}

	protected override void UpdateAttack()
	{
		// A search runs only while the bomb has no target and is charged; finding a target arms
		// the trap through ActivateTrap.
		if (this._targetObject == null && this._bgBomb.isCharged)
		{
			this.FindTarget();
			if (this._targetObject == null)
			{
				return;
			}
			this.ActivateTrap();
		}
		if (this.isTrapTriggered && !this.isTrapExploded)
		{
			this._attackAccTime += Time.deltaTime;
			// Once the sum exceeds the interval, the explosion disarms the trap and hides the
			// GameObject. The counter is not cleared here; Recharge sets it back to zero.
			if (this._attackAccTime > this._attackInterval)
			{
				this.AttackTargetsInRange();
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
		// Clearing the timer stops a recharged bomb from exploding on its first triggered frame
		// with time left over from the last blast.
		this._attackAccTime = 0f;
		this._fireEffect.gameObject.SetActive(true);
	}

	protected override void OnDestroy()
	{
		_bgBomb = null;
		_fireEffect = null;
		base.OnDestroy();
	}
}
}
