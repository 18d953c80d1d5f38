/*
 * Air bomb trap with the same cycle as the big bomb: while charged it picks a target, after being
 * triggered for longer than attackInterval seconds it chases it, and it explodes within nearRange
 * or at once if the target is lost. Here the chase flag is this class's own field, and the timer
 * is reset in Recharge.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Manager;
using Player.Component;
using UnityEngine;

namespace Player.Bg
{
	public sealed class CompBgAirBomb : CompBgTrap
	{
		BgAirBomb _bgAirBomb;

		private float _attackInterval;
		private float _attackAccTime;
		private bool _isFollowTarget;

		JSprite _bombStateSprite;

		public override void Init(BgObject bgObject)
		{
			_bgAirBomb = bgObject as BgAirBomb;
			base.Init(bgObject);

			_attackInterval = _bgProductTable.attackInterval;
			_attackAccTime = 0;

			// The state sprite is the first child sprite, inactive ones included, whose name
			// contains "bigairbomb"; with no match it stays null and sprite swaps are skipped.
			JSprite[] sprites = resourceGo.transform.GetComponentsInChildren<JSprite>(true);
			foreach (JSprite sprite in sprites)
			{
				if (sprite.name.Contains("bigairbomb"))
				{
					_bombStateSprite = sprite;
					break;
				}
			}

			UpdateBombState();
		}

		/// <summary>
		/// Charged shows the child planes and "on" with the animator running; uncharged hides them
		/// and shows "off" with the animator stopped.
		/// </summary>
		private void UpdateBombState()
		{
			var planes = this.GetComponentsInChildren<JSpritePlane>(true);
			foreach ( var plane in planes )
			{
				plane.gameObject.SetActive(_bgAirBomb.isCharged);
			}

			if(_bombStateSprite != null )
			{
				if (_bgAirBomb.isCharged)
				{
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
		
		protected override void FindTarget()
		{
			base.FindTarget();

			if (_targetObject != null)
			{
				// A found target is recorded as a MOVE replay command.
				RenriVo.Manager.ReplayManager.instance.Record(Replay.ReplayCommand.MOVE, this, _targetObject);
			}
		}

		private Player.Troop.TroopObject FindAttackableTrojanHorse()
		{
			return _playerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectByCategoryTypeOrderByDistance(Troop.TroopType.TROJANHORSE, GetAttackStartPosition(), _bgObject.attackRange);
		}

		protected override void AttackTargetsInRange()
		{
			base.AttackTargetsInRange();

			if (Settings.instance.sound == true)
			{
				AudioController.Play("BgExplosion");
			}

			// Effect scale is twice the inner tile size on every axis, e.g. 1.5 gives 3.
			float tileSize = _bgObject.bgResourceTable.innerTileSize * 2f;
			JEffect.instance.Play(_bgObject.bgProductTable.explosionEffect, transform.localPosition, Quaternion.identity, new Vector3(tileSize, tileSize, tileSize) );

			DisarmTrap();
		}

		protected override void UpdateAttack()
		{
			// Searches only while charged and without a target; with none found the frame ends
			// before the timer. Unlike the big bomb, finding a target does not reset the timer.
			if (_targetObject == null && _bgAirBomb.isCharged == true)
			{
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

			if (isTrapTriggered && !isTrapExploded)
			{
				// Timer grows only between trigger and explosion; chasing starts on the first
				// frame it strictly exceeds attackInterval.
				_attackAccTime += Time.deltaTime;
				if (_attackAccTime > _attackInterval)
				{
					_isFollowTarget = true;
				}
			}

			if (_isFollowTarget)
			{
				FollowTarget();
			}
		}

		protected override void FollowTarget()
		{
			// A missing, dead or untargetable target ends the chase with an explosion where the
			// bomb stands.
			if (_targetObject == null)
			{
				_isFollowTarget = false;
				AttackTargetsInRange();
				return;
			}

			if (_targetObject.isAlive == false)
			{
				_isFollowTarget = false;
				_targetObject = null;
				AttackTargetsInRange();
				return;
			}

			if (_targetObject.isTargetable == false)
			{
				_isFollowTarget = false;
				_targetObject = null;
				AttackTargetsInRange();
				return;
			}

			// Target types other than troop or hero leave this at the zero vector.
			var targetPos = Vector3.zero;

			if (_targetObject is CompTroopObject )
			{
				targetPos = ( _targetObject as CompTroopObject ).cachedTransform.localPosition;
			}
			else if( _targetObject is CompHeroObject )
			{
				targetPos = ( _targetObject as CompHeroObject ).transform.localPosition;
			}

			var distance = Mathf.Abs(Vector3.Distance(transform.localPosition, targetPos));

			if (distance < _bgProductTable.nearRange)
			{
				AttackTargetsInRange();
				_isFollowTarget = false;
				return;
			}

			Vector3 v = (targetPos - transform.localPosition);
			// Each frame moves moveSpeed times deltaTime along the unit direction, e.g. speed 5 at
			// 0.02 seconds is 0.1 units.
			transform.localPosition += v.normalized * _bgProductTable.moveSpeed*Time.deltaTime;
		}

		protected override void DisarmTrap()
		{
			base.DisarmTrap();

			// The spent bomb is hidden once the base disarm has run.
			gameObject.SetActive(false);
		}

		public override void Recharge()
		{
			base.Recharge();
			// Restarts the trigger timer so the next chase waits a full interval.
			_attackAccTime = 0;

			var planes = GetComponentsInChildren<JSpritePlane>(true);
			foreach (var plane in planes)
			{
				plane.gameObject.SetActive(true);
			}
			if( _bombStateSprite != null )
			{
				resourceGo.transform.GetComponentInChildren<Animator>().enabled = true;
				_bombStateSprite.mainSpriteId = "on";
				_bombStateSprite.SetSprite("on");
			}
		}

		protected override void OnDestroy()
		{
			_bgAirBomb = null;
			_bombStateSprite = null;

			base.OnDestroy();
		}
	}
}
