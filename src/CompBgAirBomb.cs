/*
 * Runs an air bomb trap. When charged, it looks for an enemy troop in range, triggers, waits
 * attackInterval seconds and then homes in on that troop. It explodes once within nearRange, or at
 * once if the target is lost, and then hides itself. UpdateAttack drives the sequence each frame
 * using Time.deltaTime, sharing _targetObject, _attackAccTime and _isFollowTarget with FindTarget
 * and FollowTarget. The wait timer starts at zero and is reset only by Recharge, not when a target
 * is found.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;
using Player.Bg.States;
using Player.Troop;

public sealed class CompBgAirBomb : CompBgTrap
{
	private BgAirBomb _bgAirBomb;
	
	private JSprite _bombStateSprite;

	/// <summary>
	/// Delay in seconds between triggering and starting the chase, taken from the product table.
	/// </summary>
	private float _attackInterval;	// per second
	/// <summary>
	/// Time accumulated while triggered; reset to zero only in Recharge.
	/// </summary>
	private float _attackAccTime;
	/// <summary>
	/// True while the bomb is chasing its target.
	/// </summary>
	private bool _isFollowTarget;
	
	//! Init
	public override void Init(Player.Bg.BgObject bgObject)
	{
		_bgAirBomb = bgObject as BgAirBomb;
		base.Init(bgObject);
		
		_attackInterval = _bgProductTable.attackInterval;
		
		// Keeps the first child sprite, inactive ones included, whose name contains "bigairbomb";
		// without one, only the sprite planes reflect the charge.
		JSprite[] resourceSprites = resourceGo.transform.GetComponentsInChildren <JSprite>(true);
		foreach(JSprite sprite in resourceSprites)
		{
			if( sprite.name.Contains("bigairbomb") )
			{
				_bombStateSprite = sprite;
				break;
			}
		}

		//Update Bomb State
		UpdateBombState();
	}

	//! UpdateBombState
	private void UpdateBombState()
	{
		// All sprite planes under this object follow isCharged, active only while charged.
		JSpritePlane[] spritePlanes = GetComponentsInChildren<JSpritePlane>(true);
		foreach(JSpritePlane spritePlane in spritePlanes)
		{
			spritePlane.gameObject.SetActive(_bgAirBomb.isCharged);
		}
		if(_bombStateSprite != null)
		{
			if(_bgAirBomb.isCharged)
			{
				// The animator is enabled with the "on" sprite and disabled with the "off" sprite.
				resourceGo.transform.GetComponentInChildren<Animator>().enabled = true;
				_bombStateSprite.mainSpriteId = "on";
				_bombStateSprite.SetSprite("on");
			}
			else
			{
				resourceGo.transform.GetComponentInChildren<Animator>().enabled = false;
				_bombStateSprite.mainSpriteId = "off";
				_bombStateSprite.SetSprite("off");
			}
		}
	}
	
	//! FindTarget
	protected override void FindTarget()
	{
		Player.PlayerData enemyPlayerData = _playerData.enemyPlayerData;
		// If deaths have caught up with deployments, no living troop exists; the target is cleared
		// and nothing is searched.
		if (enemyPlayerData.troopData.deployedTroopObjectCount <= enemyPlayerData.troopData.deadTroopObjectCount)
		{
			_targetObject = null;
			return;
		}
		
		// ~> Check target attack range
		bool isAttackGround = _bgObject.bgProductTable.isAttackGround;
		bool isAttackAir = _bgObject.bgProductTable.isAttackAir;
		Vector3 attackStartPosition = GetAttackStartPosition();
		
		// A Trojan horse in range takes priority for ground-capable bombs and is taken without a
		// replay record.
		if (isAttackGround)
		{
			// ~> FirstTargetFilter : TROJANHORSE
			TroopObject targetFirstRush = FindAttackableTrojanHorse();
			if (targetFirstRush != null)
			{
				_targetObject = targetFirstRush.compTroopObject;

				return;
			}
		}
		
		
		// ~> Second target Filter
		TroopObject targetNormal = null;
		// The two flags choose which troops qualify, nearest first within attackRange; with both
		// false, targetNormal stays null.
		if (isAttackGround && isAttackAir)
		{
			targetNormal = enemyPlayerData.troopData.GetAliveDeployedTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
		}
		else if (isAttackGround && !isAttackAir)
		{
			targetNormal = enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
		}
		else if (!isAttackGround && isAttackAir)
		{
			targetNormal = enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
		}
		
		if (targetNormal != null)
		{
			_targetObject = targetNormal.compTroopObject;
			// Only targets from the normal filter are recorded for replay.
			ReplayManager.instance.Record(Player.Replay.ReplayCommand.MOVE, this, _targetObject, null);
		}
	}
	
	//! FindAttackableTrojanHorse
	private TroopObject FindAttackableTrojanHorse()
	{
		return _playerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectByCategoryTypeOrderByDistance(TroopType.TROJANHORSE, GetAttackStartPosition(), _bgProductTable.attackRange);
	}
	
	//! AttackTargetsInRange
	protected override void AttackTargetsInRange ()
	{
		base.AttackTargetsInRange ();
		
		if(Settings.instance.sound && AudioController.IsValidAudioID("BgExplosion"))
		{
			AudioController.Play("BgExplosion");
		}
		// For example, an inner tile size of 2 scales the explosion by 4 on each axis.
		float scaleSize = _bgObject.bgResourceTable.innerTileSize * 2;
		JEffect.instance.Play(_bgObject.bgProductTable.explosionEffect, transform.localPosition, Quaternion.identity, new Vector3(scaleSize,scaleSize,scaleSize));
		DisarmTrap();
	}
	
	//!---------------------------------------------------------------------------
	//! CompBgAirBomb
	//!---------------------------------------------------------------------------
	protected override void UpdateAttack()
	{
		// The search runs only when charged and targetless; if nothing is found, the rest of this
		// frame is skipped.
		if ( _targetObject == null && _bgAirBomb.isCharged)
		{
			// ~> 타겟을 찾지 못했으면 FindTarget() 통해 target 찾기 시도
			FindTarget();
			if (_targetObject != null)
			{
				ActivateTrap();
			}
			else
			{
				return;
			}
		}

		// The timer is not cleared on acquisition, so time already accumulated before this target
		// still counts.
		if( isTrapTriggered && !isTrapExploded )
		{
			_attackAccTime += Time.deltaTime;
			
			// The chase begins on the first frame where the accumulated time exceeds the interval,
			// not when it equals it.
			if( _attackAccTime > _attackInterval )
			{
				_isFollowTarget = true;
			}
		}
		
		if( _isFollowTarget )
		{
			FollowTarget();
		}
	} // UpdateAttack
	
	//! FollowTarget
	private void FollowTarget()
	{
		// A null or dead target makes the bomb blow up in place and stop chasing.
		if( _targetObject == null )
		{
			_isFollowTarget = false;
			AttackTargetsInRange();
			
			return;
		}
		
		if( _targetObject.isAlive == false )
		{
			_isFollowTarget = false;
			_targetObject = null;
			AttackTargetsInRange();
			
			return;
		}
		
		float distance = Mathf.Abs( Vector3.Distance(this.transform.localPosition, (_targetObject as CompTroopObject).cachedTransform.localPosition ) );
		// Inside nearRange it detonates. Otherwise it steps toward the target by moveSpeed times
		// the frame time, so 3 units per second at 30 fps moves 0.1 per frame.
		if( distance < _bgProductTable.nearRange )
		{
			AttackTargetsInRange();
			_isFollowTarget = false;
		}
		else
		{
			Vector3 dir = (_targetObject as CompTroopObject).cachedTransform.localPosition - this.transform.localPosition;
			this.transform.localPosition += dir.normalized * _bgProductTable.moveSpeed * Time.deltaTime;
		}
	} // FollowTarget

	protected override void DisarmTrap()
	{
		base.DisarmTrap ();
		
		// The bomb object is hidden once disarmed.
		gameObject.SetActive(false);
	}
	
	public override void Recharge()
	{
		base.Recharge();
		// Clears the wait timer so the next trigger waits the full interval again.
		_attackAccTime = 0f;
		
		JSpritePlane[] spritePlanes = GetComponentsInChildren<JSpritePlane>(true);
		foreach(JSpritePlane spritePlane in spritePlanes)
		{
			spritePlane.gameObject.SetActive(true);
		}
		if(_bombStateSprite != null)
		{
			resourceGo.transform.GetComponentInChildren<Animator>().enabled = true;
			_bombStateSprite.mainSpriteId = "on";
			_bombStateSprite.SetSprite("on");
		}
	}

	protected override void OnDestroy()
	{
		// Drops cached references before the base cleanup.
		_bgAirBomb = null;
		_bombStateSprite = null;
		base.OnDestroy();
	}

}
