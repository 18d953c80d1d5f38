/*
 * Runs a large bomb trap. While charged it looks for a target and arms itself on finding one;
 * after the table's attack interval it explodes with sound and a scaled effect, then disarms by
 * hiding its GameObject. The charge state is shown by toggling the child sprite planes and
 * switching a state sprite found by name between the "on" and "off" frames, and Recharge restores
 * both. FindTroopTarget and FindHeroTarget rank enemies by distance, and for ground attacks a
 * Trojan horse comes before any other troop.
 */
using UnityEngine;
using System;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.Controller;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;

namespace Player.Bg
{
public sealed class CompBgBigBomb : CompBgTrap
{
	private BgBigBomb _bgBigBomb;

	/// <summary>
	/// Found in Init by name. It stays null if no child sprite matches, and every use checks for
	/// that.
	/// </summary>
	private RenriVo.AssistantSystem.J.JSprite _bombStateSprite;

	private float _attackInterval;

	/// <summary>
	/// Seconds accumulated since the trap was triggered, compared against _attackInterval.
	/// </summary>
	private float _attackAccTime;

	public override void Init(BgObject bgObject)
	{
		this._bgBigBomb = (bgObject as BgBigBomb);
		base.Init(bgObject);
		this._attackInterval = this._bgProductTable.attackInterval;
		this._attackAccTime = 0f;
		// Inactive children are included, so the sprite is found even while hidden; the first name
		// match wins.
		RenriVo.AssistantSystem.J.JSprite[] componentsInChildren = this.resourceGo.transform.GetComponentsInChildren<RenriVo.AssistantSystem.J.JSprite>(true);
		for (int i = 0, count = componentsInChildren.Length; i < count; i++)
		{
			if (componentsInChildren[i].name.Contains("bg_trap_bomb_bigbomb"))
			{
				this._bombStateSprite = componentsInChildren[i];
				break;
			}
		}
		// Applies the current charge state at once, so a bomb loaded uncharged starts with its
		// planes hidden and the off frame set.
		this.UpdateBombState();
	}

	private void UpdateBombState()
	{
		RenriVo.AssistantSystem.J.JSpritePlane[] componentsInChildren = base.GetComponentsInChildren<RenriVo.AssistantSystem.J.JSpritePlane>(true);
		for (int i = 0, count = componentsInChildren.Length; i < count; i++)
		{
			// Every sprite plane under this object, inactive ones included, is shown exactly when
			// the bomb is charged.
			componentsInChildren[i].gameObject.SetActive(this._bgBigBomb.isCharged);
		}
		if (this._bombStateSprite != null)
		{
			if (this._bgBigBomb.isCharged)
			{
				this._bombStateSprite.mainSpriteId = "on";
				this._bombStateSprite.SetSprite("on");
			}
			else
			{
				this._bombStateSprite.mainSpriteId = "off";
				this._bombStateSprite.SetSprite("off");
			}
		}
	}

	private IDestructible FindTroopTarget()
	{
		PlayerData enemyPlayerData = this._playerData.enemyPlayerData;
		IDestructible result = null;
		IDestructible target;
		// If the deployed count is not above the dead count, no enemy troop can be alive, so the
		// search is skipped and the result is null.
		if (enemyPlayerData.troopData.deployedTroopObjectCount <= enemyPlayerData.troopData.deadTroopObjectCount)
		{
			target = null;
		}
		else
		{
			bool isAttackGround = this._bgObject.bgProductTable.isAttackGround;
			bool isAttackAir = this._bgObject.bgProductTable.isAttackAir;
			Vector3 attackStartPosition = this.GetAttackStartPosition();
			// Ground attackers first look for a Trojan horse in range and return it ahead of any
			// nearer troop.
			if (isAttackGround)
			{
				IDestructible destructible = this.FindAttackableTrojanHorse();
				if (destructible != null)
				{
					result = destructible;
					target = result;
					return target;
				}
			}
			TroopObject troopObject = null;
			// The flags select the query: with both set it searches all troops, with one it
			// narrows to ground or air troops, and with neither troopObject stays null, so the
			// result is null.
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
				// The nearest hero is looked up within a wide fixed radius from the attack start,
				// then kept only if its distance from centerPoint is below attackRange. With an
				// attackRange of 3, a hero 2.5 away is chosen and one 4 away gives null.
				BaseHeroObject aliveDeployedBaseHeroObjectOrderByDistance = this._playerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectOrderByDistance(attackStartPosition, 1000f);
				if (aliveDeployedBaseHeroObjectOrderByDistance != null)
				{
					float distance = Vector3.Distance(aliveDeployedBaseHeroObjectOrderByDistance.position, this.centerPoint);
					if (distance < (this._bgObject as BgDefense).attackRange)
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
		// The explosion effect is scaled evenly to twice the inner tile size, so a size of 1.5
		// gives a scale of 3 on each axis.
		float effectScale = this._bgObject.bgResourceTable.innerTileSize * 2f;
		RenriVo.AssistantSystem.J.JEffect.instance.Play(this._bgObject.bgProductTable.explosionEffect, this.centerPoint, Quaternion.identity, new Vector3(effectScale, effectScale, effectScale));
		// Disarming right after the blast deactivates the GameObject, and Unity then stops running
		// this component's updates.
		this.DisarmTrap();
	}

	protected override void UpdateAttack()
	{
		// A target is searched only when none is held and the bomb is charged. If none is found,
		// the method returns before any timing runs.
		if (this._targetObject == null && this._bgBigBomb.isCharged)
		{
			this.FindTarget();
			if (this._targetObject == null)
			{
				return;
			}
			this.ActivateTrap();
		}
		// Timing runs only between triggering and the explosion. With an interval of 0.5 and
		// frames of 0.016 seconds, the sum first passes the interval on the 32nd frame, at 0.512.
		if (this.isTrapTriggered && !this.isTrapExploded)
		{
			this._attackAccTime += Time.deltaTime;
			// Fires once accumulated time passes the interval; the timer is reset on firing.
			if (this._attackAccTime > this._attackInterval)
			{
				this._attackAccTime = 0f;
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
		// Unlike UpdateBombState, this re-shows every sprite plane and the on frame without
		// reading isCharged.
		RenriVo.AssistantSystem.J.JSpritePlane[] componentsInChildren = base.GetComponentsInChildren<RenriVo.AssistantSystem.J.JSpritePlane>(true);
		for (int i = 0, count = componentsInChildren.Length; i < count; i++)
		{
			componentsInChildren[i].gameObject.SetActive(true);
		}
		if (this._bombStateSprite != null)
		{
			this._bombStateSprite.mainSpriteId = "on";
			this._bombStateSprite.SetSprite("on");
		}
	}

	protected override void OnDestroy()
	{
		_bgBigBomb = null;
		_bombStateSprite = null;
		base.OnDestroy();
	}
}
}
