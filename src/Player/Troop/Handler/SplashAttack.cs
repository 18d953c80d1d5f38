/*
 * Area attack handler. Ranged troops fire one pooled CompShot at the current target, while melee
 * troops damage every enemy within splashDamageRange of their own position. Buildings are hit only
 * when this troop is on the attacking side, and they can take a favorite-category multiplier.
 * Enemy troops and heroes are found by the ground and air queries below and take plain
 * attackDamage. Life steal applies once per victim, and the self-destruct check runs once after
 * the whole splash.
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
	public class SplashAttack : AttackHandler
	{
	

		#region implemented abstract members of AttackHandler

		/// <summary>
		/// No targetable check: the melee splash does not use the current target at all.
		/// </summary>
		public override void Attack ()
		{
			DoAttack();
		}

		public override void CancelAttack ()
		{
			if(IsInvoking("DoAttack")){
				CancelInvoke("DoAttack");
			}
		}

		IEnumerator OnAttackAnimFinished()
		{
			_compTroopObject.compTroopAnimatorInterface.PlayIdle();

			return null;
		}

		#endregion

		#region implemented abstract members AttackHandler

		protected override void DoAttack ()
		{

			if(_troopObject.troopProductTable.isRangeAttack) {
				if(_compTroopObject.targetObject != null) {
					Vector3 rangedAttackYOffset = Vector3.zero;
					
					TroopResourceTable resTable = _compTroopObject.troopObject.troopResourceTable;
					rangedAttackYOffset = new Vector3(0.0f, resTable.rangeAttackYOffset, 0.0f);
					
					GameObject shotObj = 
						JPool.instance.Spawn(_troopObject.troopProductTable.shotName, _compTroopObject.transform.localPosition + rangedAttackYOffset, Quaternion.identity, Vector3.zero);
					if(shotObj != null) {
						CompShot compShot = shotObj.GetComponent<CompShot>();
						compShot.Shoot(_troopObject, _compTroopObject.targetObject);
						// 野蛮人王血球功能监听
						if (_troopObject.canSuckBlood) {
							_troopObject.hp += (int)(_troopObject.compTroopObject.finalDamage * _troopObject.bloodSuckRate);
						}
						// 判断是否 自爆型野蛮人
						CheckForSelfDestruction();
					}
				}
			}
			else
			{
				// Replays skip the whole splash, including the self-destruct check.
				if(Main.instance.gameMode == Main.GameModeType.REPLAY) return;

				if(_troopObject.compTroopObject.isAttacker) {
					// The area is centred on this troop, not on its target.
					List<BgObject> defenseList = _troopObject.troopData.playerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(_compTroopObject.transform.localPosition, _troopObject.troopProductTable.splashDamageRange,true);
					foreach (BgObject bgObject in defenseList) {
						float damage = _troopObject.attackDamage;
						// Favorite-category buildings take damageMultiplier: attackDamage 40 with
						// multiplier 2 deals 80. The float is truncated to int when it is passed
						// to Damage.
						if(bgObject.bgTargetCategory == _troopObject.troopProductTable.favoriteTargetBgCategory) {
							damage *= _troopObject.troopProductTable.damageMultiplier;
						}

						// Only defense buildings get this handler's hook set before the hit.
						if(bgObject is BgDefense) {
							(bgObject as IDestructible).onTargetDamaged = this.OnTargetDamaged;
						}
						(bgObject as IDestructible).Damage((int)damage, transform.forward, _compTroopObject);
						
						// The heal uses the multiplied damage, once per building hit.
						if(_troopObject.canSuckBlood) {
							_troopObject.hp += (int)(damage * _troopObject.bloodSuckRate);
						}
					}
				} 
				
				// These lists are null when the troop attacks neither ground nor air, so an empty
				// list is iterated instead.
				List<TroopObject> possibleTroopsToAttack = GetPossibleTroopsToAttack(_compTroopObject.transform.localPosition, _troopObject.troopProductTable.splashDamageRange);
				foreach(TroopObject troopObject in possibleTroopsToAttack ?? new List<TroopObject>()) {
					// Troops and heroes take attackDamage with no multiplier.
					troopObject.compTroopObject.Damage(_troopObject.attackDamage, transform.forward, _compTroopObject);
					
					if(_troopObject.canSuckBlood) {
						_troopObject.hp += (int)(_troopObject.attackDamage * _troopObject.bloodSuckRate);
					}
				}
				
				List<BaseHeroObject> possibleHerosToAttack = GetPossibleHerosToAttack(_compTroopObject.transform.localPosition, _troopObject.troopProductTable.splashDamageRange);
				foreach(BaseHeroObject heroObject in possibleHerosToAttack ?? new List<BaseHeroObject>()) {
					heroObject.compHeroObject.Damage(_troopObject.attackDamage, transform.forward, _compTroopObject);
					
					if(_troopObject.canSuckBlood) {
						_troopObject.hp += (int)(_troopObject.attackDamage * _troopObject.bloodSuckRate);
					}
				}

				// 判断是否 自爆型野蛮人
				CheckForSelfDestruction();
			}
		}
		

		/// <summary>
		/// Selects the enemy hero query by the ground and air flags; returns null when neither flag
		/// is set.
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
		/// Same selection for enemy troops, with the same null result when neither flag is set.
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
