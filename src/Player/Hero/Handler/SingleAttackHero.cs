/*
 * Attacks one target per DoAttack, after the base invisibility check. Ranged heroes spawn a pooled
 * shot aimed at the target, and melee heroes deal attackDamage to it directly. A ranged hero with
 * no targetable target, or a melee hero whose target is untargetable, takes the LOST_TARGET
 * transition; melee hits are skipped in REPLAY mode.
 */
using UnityEngine;
using Player.Common.Interface;
using Player.Component;
using Player.Component.Interface;
using Player.Component.Utilities;
using Player.Replay;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player.Hero.FSM;
using Player.Bg;

namespace Player.Hero.Handler
{
	public class SingleAttackHero : AttackHandler 
	{

		public SingleAttackHero(){}

		public override void Attack()
		{
			base.Attack();
		}

		public override void CancelAttack()
		{
			base.CancelAttack();
		}

		protected override void DoAttack()
		{
			base.DoAttack();

			if(compHeroObject.baseHeroObject.heroProductTable.isRangeAttack)
			{
				if(compHeroObject.targetObject != null && compHeroObject.targetObject.isTargetable)
				{
					Vector3 startPosition = Vector3.zero;
					// Ground heroes fire from the right hand and air heroes from the head.
					if(compHeroObject.baseHeroObject.heroProductTable.isGroundHero)
					{
						startPosition = compHeroObject.transformRHand.position;
					}
					else
					{
						startPosition = compHeroObject.transformHead.position;
					}

					// The shot spawns only when the hero has a right-hand transform, air heroes
					// included.
					if(compHeroObject.transformRHand != null)
					{
						var shotObject = JPool.instance.Spawn(_baseHeroObject.heroProductTable.shotName,startPosition,Quaternion.identity,Vector3.zero);
						if(shotObject != null)
						{
							var shot = shotObject.GetComponent<CompShot>();
							if(shot != null)
							{
								shot.Shoot(_baseHeroObject,compHeroObject.targetObject);	
							}
						}
					}
				}
				else
				{
					compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET);
				}
			}
			else
			{
				// A null target or REPLAY mode makes the melee attack do nothing, with no
				// lost-target transition.
				if(compHeroObject.targetObject != null && Main.instance.gameMode != Main.GameModeType.REPLAY)
				{
					if(compHeroObject.targetObject.isTargetable)
					{
						// If target is defense building, has buff ability to decrease damage
						if(compHeroObject.targetObject is BgDefense)
						{
							// Set right before the hit so that this Damage call can adjust the
							// damage through the hook.
							compHeroObject.targetObject.onTargetDamaged = new OnTargetDamaged(OnTargetDamaged);
						}
	
						compHeroObject.targetObject.Damage(compHeroObject.baseHeroObject.attackDamage,compHeroObject.transform.forward,compHeroObject);
						
						if( RenriVo.Base.Settings.instance.sound ) AudioController.Play("BgHit");

					}
					else
					{
						compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET);
					}
				}
			}

		}
	}


}
