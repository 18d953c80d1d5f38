/*
 * Chain-lightning attack for a troop. Each attack builds an ordered list of targets, starting from
 * the current target and hopping from each chosen target to a new one nearby, then hands the list
 * to a pooled CompShotChainLightning shot. Attack runs DoAttack only when the target is
 * targetable. DoAttack fires the shot and applies life steal and the self-destruct check.
 * GetChainAttackTargets picks each hop using the hero and troop queries below, plus enemy
 * buildings when this troop is the attacker. Only the ranged branch of DoAttack deals damage, and
 * it does so through the shot.
 */
using UnityEngine;
using System.Collections;

using RenriVo.Controller;
using RenriVo.AssistantSystem.J;

using Player.Component;
using Player.Bg;
using Player.Hero;
using Player.Common.Interface;
using System.Collections.Generic;

using RenriVo.Base;

namespace Player.Troop.Handler
{
	public class ChainAttack : AttackHandler
	{
	

		#region implemented abstract members of AttackHandler

		/// <summary>
		/// Dereferences targetObject without a null check, so a target must be set. An untargetable
		/// target moves the FSM to LOST_TARGET instead of attacking.
		/// </summary>
		public override void Attack ()
		{
			if(_compTroopObject.targetObject.isTargetable)
			{
				DoAttack();
			}
			else
			{
				_compTroopObject.fsm.PerformTransition(Troop.FSM.TroopTransitionType.LOST_TARGET);
			}
		}

		/// <summary>
		/// Drops a pending Unity Invoke of DoAttack that was scheduled by name; nothing happens if
		/// none is pending.
		/// </summary>
		public override void CancelAttack ()
		{
			if(IsInvoking("DoAttack")){
				CancelInvoke("DoAttack");
			}
		}

		/// <summary>
		/// Has no yield, so it is an ordinary method: calling it puts the troop back into its idle
		/// animation at once and returns null.
		/// </summary>
		IEnumerator OnAttackAnimFinished()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle();

			return null;
		}

		#endregion

		#region implemented abstract members AttackHandler

		protected override void DoAttack ()
		{
			// Melee chain troops fall to the else branch, which deals no damage and only runs the
			// self-destruct check.
			if(_troopObject.troopProductTable.isRangeAttack) {
				if(_compTroopObject.targetObject != null) {
					Vector3 rangedAttackYOffset = Vector3.zero;
					
					TroopResourceTable resTable = _compTroopObject.troopObject.troopResourceTable;
					// Raises the shot's spawn point by the resource table's rangeAttackYOffset, so
					// the shot leaves from above the troop's origin.
					rangedAttackYOffset = new Vector3(0.0f, resTable.rangeAttackYOffset, 0.0f);

					List<IDestructible> chainTargetList = new List<IDestructible>();


					// Built from the current target outward. It can hold fewer than chainCount
					// entries and may end with a null entry when no further target was found.
					chainTargetList = GetChainAttackTargets();

					GameObject shotObj = 
						JPool.instance.Spawn(_troopObject.troopProductTable.shotName, _compTroopObject.transform.localPosition + rangedAttackYOffset, Quaternion.identity, Vector3.zero);
					if(shotObj != null) {
						CompShotChainLightning compShot = shotObj.GetComponent<CompShotChainLightning>();
						compShot.Shoot(_troopObject,chainTargetList);
						// 野蛮人王血球功能监听
						if (_troopObject.canSuckBlood) {
							// Heals by finalDamage times bloodSuckRate, truncated to int:
							// finalDamage 100 with rate 0.15 adds 15 hp. This happens once per
							// shot, however many links the chain has.
							_troopObject.hp += (int)(_troopObject.compTroopObject.finalDamage * _troopObject.bloodSuckRate);
						}
						// 判断是否 自爆型野蛮人
						CheckForSelfDestruction();
					}
				}
			}
			else
			{
				// In replay mode nothing happens, not even the self-destruct check.
				if (Main.instance.gameMode == Main.GameModeType.REPLAY)return;

				CheckForSelfDestruction();
			}
		}

		
		/// <summary>
		/// Entry 0 is the current target, and each later entry i is searched around the
		/// attackablePosition of entry i - 1. With chainCount 3 the chain hops from the target to a
		/// second and then a third. With chainCount 1 or less only the current target is returned,
		/// and with no current target the list is empty.
		/// </summary>
		public List<IDestructible> GetChainAttackTargets(){
			List<IDestructible> chainTargetList = new List<IDestructible>();

			if(_compTroopObject.targetObject != null){
				chainTargetList.Add(_compTroopObject.targetObject);
			}else{
				return chainTargetList;
			}

			for(int i = chainTargetList.Count; i < _compTroopObject.troopProductTable.chainCount; i++){
				if(chainTargetList.Count > i){
					continue;
				} 
				// The previous hop found nothing and added null, so the chain stops here.
				if(chainTargetList [i - 1] == null){
					return chainTargetList;
				}
				// Starts one unit above chainRange so that any candidate no farther than
				// chainRange wins the first comparison; chainRange 4 gives 5.
				float bestTargetRange = _compTroopObject.troopProductTable.chainRange + 1;
				float distanceToBestTarget = 0.0f;
				IDestructible bestTarget = null;
				List<BgObject> defenseList = new List<BgObject>();
				// Only attacking troops consider enemy buildings; other troops chain through
				// heroes and troops only.
				if(_troopObject.compTroopObject.isAttacker){
					defenseList = _troopObject.troopData.playerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(chainTargetList[i-1].attackablePosition, _troopObject.troopProductTable.chainRange, true);
				}	
				// Which hero and troop queries run depends on the table's isAttackGround and
				// isAttackAir flags.
				List<BaseHeroObject> possibleHerosToAttack = GetPossibleHerosToAttack(chainTargetList[i-1].attackablePosition, _compTroopObject.troopProductTable.chainRange);
				List<TroopObject> possibleTroopsToAttack = GetPossibleTroopsToAttack(chainTargetList[i-1].attackablePosition, _compTroopObject.troopProductTable.chainRange);

				// Priority is heroes, then troops, then non-wall buildings, then walls, and each
				// later group is tried only while bestTarget is still null. Within a group the
				// first entry that is not already in the chain and is closer than bestTargetRange
				// is taken, so the query's order decides the pick.
				if (bestTarget == null && possibleHerosToAttack.Count > 0) {
					for (int j = 0; j < possibleHerosToAttack.Count; j++) {		
						// Skips anything already in the list, so the chain does not return to an
						// earlier link.
						if(chainTargetList.Contains (possibleHerosToAttack[j].compHeroObject )){
							continue;
						}
						distanceToBestTarget = Vector3.Distance (possibleHerosToAttack [j].compHeroObject.attackablePosition, chainTargetList[i-1].attackablePosition);
						
						if (distanceToBestTarget < bestTargetRange) {
							bestTarget = possibleHerosToAttack [j].compHeroObject;
							bestTargetRange = distanceToBestTarget;
							break;
						}
					}
				}
				if (bestTarget == null && possibleTroopsToAttack.Count > 0) {
					for (int j = 0; j < possibleTroopsToAttack.Count; j++) {
						if(chainTargetList.Contains (possibleTroopsToAttack[j].compTroopObject )){
							continue;
						}
						distanceToBestTarget = Vector3.Distance (possibleTroopsToAttack [j].compTroopObject.attackablePosition, chainTargetList[i-1].attackablePosition);
						
						if (distanceToBestTarget < bestTargetRange) {
							bestTarget = possibleTroopsToAttack [j].compTroopObject;
							bestTargetRange = distanceToBestTarget;
							break;
						}
					}
				} 
				// 最后对普通建筑或者城墙进行判断
				if (bestTarget == null && defenseList.Count > 0) {
					for (int j = 0; j < defenseList.Count; j++) {						
						if(chainTargetList.Contains( defenseList[j] as IDestructible)){
							continue;
						}
						// Buildings get no distance comparison: the first non-wall entry in the
						// list fetched with chainRange is taken, and its distance is only stored.
						if( defenseList[j].bgType != BgType.WALL && 
						   defenseList[j].bgType != BgType.GUILDWALL  && 
						   defenseList[j].bgType != BgType.MISSIONWALL){
							
							bestTarget = defenseList[j] as IDestructible;
							bestTargetRange = Vector3.Distance (bestTarget.attackablePosition,  chainTargetList[i-1].attackablePosition);
							distanceToBestTarget = bestTargetRange;
							break;
						}
					}
					// Walls are the last resort, used only when no other building in the list is
					// free.
					if (bestTarget == null) {
						for (int j = 0; j < defenseList.Count; j++) {
							if(chainTargetList.Contains ((defenseList [j] as IDestructible))){
								continue;
							}	
							if (defenseList[j].bgType == BgType.WALL || 
							    defenseList[j].bgType == BgType.GUILDWALL   || 
							    defenseList[j].bgType == BgType.MISSIONWALL ){
								bestTarget = (defenseList [j] as IDestructible);
								bestTargetRange = Vector3.Distance (bestTarget.attackablePosition,  chainTargetList[i-1].attackablePosition);
								distanceToBestTarget = bestTargetRange;
								break;
							}
						}
					}
				}
				// Added even when null, which ends the chain on the next pass.
				chainTargetList.Add(bestTarget);
			}
			return chainTargetList;
		}

		/// <summary>
		/// Picks the enemy hero query that matches the troop's ground and air flags; returns null
		/// when neither flag is set.
		/// </summary>
		public List<BaseHeroObject> GetPossibleHerosToAttack(Vector3 searchPosition, float searchRange)
		{
			List<BaseHeroObject> possibleHerosToAttack = null;
			if(_troopObject.troopProductTable.isAttackGround && _troopObject.troopProductTable.isAttackAir) {
				possibleHerosToAttack = _troopObject.troopData.playerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(searchPosition , searchRange);
			} else if(_troopObject.troopProductTable.isAttackGround && !_troopObject.troopProductTable.isAttackAir) {
				possibleHerosToAttack = _troopObject.troopData.playerData.enemyPlayerData.heroData.GetAliveDeployedGroundBaseHeroObjectsOrderByDistance(searchPosition, searchRange);
			} else if(!_troopObject.troopProductTable.isAttackGround && _troopObject.troopProductTable.isAttackAir) {
				possibleHerosToAttack = _troopObject.troopData.playerData.enemyPlayerData.heroData.GetAliveDeployedAirHeroObjectsOrderByDistance(searchPosition, searchRange);
			}
			return possibleHerosToAttack;
		}


		/// <summary>
		/// Same selection as the hero query, over enemy troops; null when neither flag is set.
		/// </summary>
		public List<TroopObject> GetPossibleTroopsToAttack(Vector3 searchPosition, float searchRange)
		{
			List<TroopObject> possibleTroopsToAttack = null;
			if(_troopObject.troopProductTable.isAttackGround && _troopObject.troopProductTable.isAttackAir) {
				possibleTroopsToAttack = _troopObject.troopData.playerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(searchPosition, searchRange);
			} else if(_troopObject.troopProductTable.isAttackGround && !_troopObject.troopProductTable.isAttackAir) {
				possibleTroopsToAttack = _troopObject.troopData.playerData.enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(searchPosition, searchRange);
			} else if(!_troopObject.troopProductTable.isAttackGround && _troopObject.troopProductTable.isAttackAir) {
				possibleTroopsToAttack = _troopObject.troopData.playerData.enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(searchPosition, searchRange);
			}
			return possibleTroopsToAttack;
		}
		#endregion
	}
}
