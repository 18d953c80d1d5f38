/*
 * Deals a melee hero's attackDamage to enemy troops and heroes around the target's attackable
 * position, and to buildings when the hero is attacking, within splashDamageRange. DoAttack
 * replaces the base version without calling it, so no invisibility check runs. The ranged branch
 * does nothing, and nothing happens in REPLAY mode or when there is no target.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Common.Interface;
using Player.Component;
using Player.Component.Interface;
using Player.Component.Utilities;
using Player.Replay;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player.Hero.FSM;
using Player.Bg;
using System.Collections;

namespace Player.Hero.Handler
{
	public class SplashAttackHero : AttackHandler 
	{
		private const float MIN_RANGE = 0.1f;

		public SplashAttackHero(){}

		public override void Attack()
		{
			base.Attack();
		}

		public override void CancelAttack()
		{
			base.CancelAttack();
		}

		IEnumerator OnAttackAnimFinished()
		{
			return null;
		}

		protected override void DoAttack()
		{
			if(_baseHeroObject.heroProductTable.isRangeAttack)
			{
			}
			else
			{
				if(compHeroObject.targetObject != null && Main.instance.gameMode != Main.GameModeType.REPLAY)
				{
					// A range exactly equal to MIN_RANGE disables the splash.
					if(_baseHeroObject.splashDamageRange != MIN_RANGE)
					{
						Vector3 targetPosition = compHeroObject.targetObject.attackablePosition;
						
						DoSplashAttackOnTroops(targetPosition,_baseHeroObject.splashDamageRange);
						DoSplashAttackOnHeroes(targetPosition,_baseHeroObject.splashDamageRange);
						DoSplashAttackOnBgObjects(targetPosition,_baseHeroObject.splashDamageRange);						
					}
				}
			}
		}
		
		// Affects targets responding all the 0.5x0.5 grids using RoundToInt 
		private void DoSplashAttackOnTroops(Vector3 targetPosition,float splashRange)
		{
			// Cells are half a unit wide: x and negated z are doubled and truncated, so (10.3, 0,
			// -4.6) maps to cell (20, 9).
			var xzCell = new IntVector2((int)(targetPosition.x*2),-(int)(targetPosition.z*2));
			// Cell count covers the circle area in cells, whose radius is twice the range, e.g.
			// range 2 gives round(4*4*PI) = 50 offsets from the cache.
			var maxLen = Mathf.RoundToInt(splashRange*2 * splashRange*2 * Mathf.PI);			
			
			// Offsets that fall outside the map, scaled by two, are skipped.
			for(int idx = 0; idx < maxLen ; ++idx)
			{
				int x = xzCell.x + DeltaCache.CacheX[idx];
				if(x<0 || x >= BgData.MAP_WIDTH*2) continue;
				int z = xzCell.y + DeltaCache.CacheY[idx];
				if(z<0 || z >= BgData.MAP_HEIGHT*2) continue;
				
				var trackingData = Main.instance.currentBattleController.trackMap.GetTrankingDataOnTile(x,z);					
				// An attacking hero hits the defenders on the tile, and a defending hero hits the
				// attackers.
				var targets = (compHeroObject.isAttacker)? trackingData.compDefenderObjectList: trackingData.compAttackerObjectList;
				// Walked backwards so the indices stay valid if Damage removes a destroyed target
				// from the list.
				for(var i=targets.Count-1; i>=0; i--)
				{
					var target = targets[i];
					(target as IDestructible).Damage(_baseHeroObject.attackDamage,compHeroObject.transform.forward,_baseHeroObject.compHeroObject);
				}
			}
		}

		private void DoSplashAttackOnHeroes(Vector3 targetPosition,float splashRange)
		{
			// The query follows the attack flags; a hero that attacks neither ground nor air
			// leaves the list null and damages no heroes.
			List<BaseHeroObject> heroList = null;

			if(_baseHeroObject.heroProductTable.isAttackGround && _baseHeroObject.heroProductTable.isAttackAir) {
				// Attack all
				heroList = _baseHeroObject.heroData.playerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(targetPosition,splashRange);
			} else if( _baseHeroObject.heroProductTable.isAttackGround && !_baseHeroObject.heroProductTable.isAttackAir) {
				// Attack ground only
				heroList = _baseHeroObject.heroData.playerData.enemyPlayerData.heroData.GetAliveDeployedGroundBaseHeroObjectsOrderByDistance(targetPosition, splashRange);
			} else if( !_baseHeroObject.heroProductTable.isAttackGround && _baseHeroObject.heroProductTable.isAttackAir) {
				// Attack air only
				heroList = _baseHeroObject.heroData.playerData.enemyPlayerData.heroData.GetAliveDeployedAirHeroObjectsOrderByDistance(targetPosition, splashRange);
			}

			if (heroList != null) {
				// transform is the hero's own, since Create adds this component to the hero's
				// GameObject.
				foreach (BaseHeroObject hero in heroList) {
					(hero.compHeroObject as IDestructible).Damage(_baseHeroObject.attackDamage, transform.forward, _baseHeroObject.compHeroObject);
				}
			}
		}
		
		private void DoSplashAttackOnBgObjects(Vector3 targetPosition,float splashRange)
		{			
			// Only attacking heroes damage buildings.
			if(compHeroObject.isAttacker)
			{
				List<BgObject> bgList = _baseHeroObject.heroData.playerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(targetPosition,splashRange,true);

				foreach(BgObject bgObject in bgList)
				{
					// Each defense building gets the hook just before its own hit.
					if(bgObject is BgDefense)
					{
						(bgObject as IDestructible).onTargetDamaged = new OnTargetDamaged(OnTargetDamaged); 
					}
					
					(bgObject as IDestructible).Damage(_baseHeroObject.attackDamage,compHeroObject.transform.forward,_baseHeroObject.compHeroObject);
				}
			}
		}		
	}	

}
