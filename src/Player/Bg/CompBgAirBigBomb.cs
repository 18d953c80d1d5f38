/*
 * Air bomb trap that, while charged, picks a target, then once triggered for longer than
 * attackInterval seconds moves toward it each frame. It explodes within nearRange, or at once if
 * the target is gone, dead or untargetable. The explosion plays sound and effect, disarms the trap
 * and hides the object; Recharge shows the charged look again.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Manager;
using Player.Component;
using UnityEngine;

namespace Player.Bg
{
	public sealed class CompBgAirBigBomb : CompBgTrap
	{
		BgAirBigBomb _bgAirBigBomb;

		private float _attackInterval;
		private float _attackAccTime;

		JSprite _bombStateSprite;

		public override void Init(BgObject bgObject)
		{
			_bgAirBigBomb = bgObject as BgAirBigBomb;
			base.Init(bgObject);

			_attackInterval = _bgProductTable.attackInterval;
			_attackAccTime = 0;

			// Only the first child sprite whose name contains "bigairbomb", inactive ones
			// included, becomes the state sprite; if none matches it stays null and sprite swaps
			// are skipped.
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
		/// Charged shows the child planes and the "on" sprite with its animator running; uncharged
		/// hides the planes and shows "off" with the animator stopped.
		/// </summary>
		private void UpdateBombState()
		{
			var planes = GetComponentsInChildren<JSpritePlane>(true);
			foreach (var plane in planes)
			{
				plane.gameObject.SetActive(_bgAirBigBomb.isCharged);
			}

			if (_bombStateSprite != null)
			{
				if (_bgAirBigBomb.isCharged)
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

			// The effect is scaled to twice the inner tile size, e.g. innerTileSize 1.5 gives 3 on
			// each axis.
			float tileSize = _bgObject.bgResourceTable.innerTileSize * 2f;
			JEffect.instance.Play(_bgObject.bgProductTable.explosionEffect, transform.localPosition, Quaternion.identity, new Vector3(tileSize, tileSize, tileSize));

			DisarmTrap();
		}

		protected override void UpdateAttack()
		{
			// The search runs only while charged and without a target; finding none returns before
			// the timer. A new target resets the timer and activates the trap.
			if (_targetObject == null && _bgAirBigBomb.isCharged == true)
			{
				FindTarget();

				if (_targetObject != null)
				{
					_attackAccTime = 0;
					ActivateTrap();
				}
				else
				{
					return;
				}
			}

			// The timer runs only between trigger and explosion; with attackInterval 1 at 60
			// frames a second, chasing starts around the 61st frame, since the check is strictly
			// greater.
			if (isTrapTriggered && !isTrapExploded)
			{
				_attackAccTime += Time.deltaTime;
				if (_attackAccTime > _attackInterval)
				{
					isFollowTarget = true;
				}
			}

			if (isFollowTarget)
			{
				FollowTarget();
			}
		}

		protected override void FollowTarget()
		{
			// Each of the three lost-target cases ends the chase with an explosion at the bomb's
			// current spot.
			if (_targetObject == null)
			{
				isFollowTarget = false;
				AttackTargetsInRange();
				return;
			}

			if (_targetObject.isAlive == false)
			{
				isFollowTarget = false;
				_targetObject = null;
				AttackTargetsInRange();
				return;
			}

			if (_targetObject.isTargetable == false)
			{
				isFollowTarget = false;
				_targetObject = null;
				AttackTargetsInRange();
				return;
			}

			Vector3 targetPos = Vector3.zero;

			if (_targetObject is CompTroopObject)
			{
				targetPos = (_targetObject as CompTroopObject).cachedTransform.localPosition;
			}
			else if (_targetObject is CompHeroObject)
			{
				targetPos = (_targetObject as CompHeroObject).transform.localPosition;
			}

			float distance = Mathf.Abs(Vector3.Distance(transform.localPosition, targetPos));

			// Explodes once closer than nearRange; otherwise steps moveSpeed times deltaTime
			// toward the target, e.g. speed 4 at 0.02 seconds moves 0.08 units.
			if (distance < _bgProductTable.nearRange)
			{
				AttackTargetsInRange();
				isFollowTarget = false;
				return;
			}

			Vector3 v = (targetPos - transform.localPosition);
			transform.localPosition += v.normalized * _bgProductTable.moveSpeed * Time.deltaTime;
		}

		protected override void DisarmTrap()
		{
			base.DisarmTrap();

			// Hiding the object after the base disarm removes the spent bomb from view.
			gameObject.SetActive(false);
		}

		public override void Recharge()
		{
			base.Recharge();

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
			_bgAirBigBomb = null;
			_bombStateSprite = null;

			base.OnDestroy();
		}
	}
}
