using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player;
using Player.Bg;
using Player.Common.Interface;
using Player.Troop;
using Player.Hero;
using Player.Troop.Handler;

/// <summary>
/// Area attacker: ranged troops fire a pooled shot, melee troops damage every building, troop and
/// hero within splashDamageRange.
/// </summary>
public class SplashAttack : AttackHandler {
	public SplashAttack()
	{
	}

	/// <summary>
	/// 지정된 정보 대로 공격.
	/// </summary>
	public override void Attack()
	{
		DoAttack ();
	}
	
	/// <summary>
	/// 공격 취소.
	/// </summary>
	public override void CancelAttack()
	{
		// Cancel this attack if there's an attack invoke in progress.
		if (IsInvoking ("DoAttack")) {
			CancelInvoke ("DoAttack");
		}
	}
	
	private IEnumerator OnAttackAnimFinished() {
		_compTroopObject.compTroopAnimatorInterface.PlayIdle();
		return null;
	}
	
	/// <summary>
	/// 범위 공격.
	/// 1. Shot이 있으면 pool에서 Spawn후에 Shoot.
	/// 2. Shot이 없으면 일반 공격 처럼 객체 찾아갈때마다 Finding하여 체크.
	/// </summary>
	protected override void DoAttack()
	{
		// Shot이 있으면 Shot에서 처리.
		if (_troopObject.troopProductTable.isRangeAttack) {
			if (_compTroopObject.targetObject != null) {
				Vector3 yOffsetAdder = Vector3.zero;
				TroopResourceTable rt = _compTroopObject.troopObject.troopResourceTable;				
				yOffsetAdder = new Vector3(0, rt.rangeAttackYOffset, 0);
				GameObject shotObject = JPool.instance.Spawn(_troopObject.troopProductTable.shotName, _compTroopObject.transform.localPosition + yOffsetAdder, Quaternion.identity, Vector3.zero);
				if (shotObject != null) {
					CompShot compShot = shotObject.GetComponent<CompShot>();
					compShot.Shoot(_troopObject, _compTroopObject.targetObject);
					if (_troopObject.canSuckBlood) {
						// This branch heals through _troopObject.hp, while SingleAttack heals
						// through _compTroopObject.hp.
						_troopObject.hp += (int)((float)_troopObject.compTroopObject.finalDamage * _troopObject.bloodSuckRate);
					}
                    CheckForSelfDestruction();
                }
			}
		}
		// Shot이 없으면 일반 공격 처럼 객체 찾아갈때마다 Finding하여 체크.
		else {
			// 현재 CHECK_BUILD는 Corout으로 돌기 때문에 REPLAY빌딩 몬스터가 있을때는 Attack이 일어나지 않는다.
			if (Main.instance.gameMode == Main.GameModeType.REPLAY) {
				// In REPLAY mode melee splash deals no damage and skips the self-destruction
				// check.
				return;
			}
			//Attacker들만 Bg에 대한 데미지를 입힌다.
			if ( _troopObject.compTroopObject.isAttacker ){
				//Find the closest bg objects based on attack range.
			    List<BgObject> closestBgObjects = _troopObject.troopData.playerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance (_compTroopObject.transform.localPosition, _troopObject.troopProductTable.splashDamageRange, true);
				//Damage all closest bg objects.
				foreach (BgObject bgObject in closestBgObjects) {
					// Base attackDamage is used here, not finalDamage as in the ranged path.
					float damage = _troopObject.attackDamage;
					//If we found a favorite target we multiple the base damage by a value.
					if (bgObject.bgTargetCategory == _troopObject.troopProductTable.favoriteTargetBgCategory) {
						// Favourite-category buildings take multiplied damage. Example:
						// attackDamage 20, damageMultiplier 3 gives 60.
						damage *= _troopObject.troopProductTable.damageMultiplier;
					}
					(bgObject as IDestructible).Damage ((int)damage, transform.forward, _troopObject);
					if (_troopObject.canSuckBlood) {
						// Heals from the multiplied damage, truncated after multiplying by the
						// rate, once per building hit.
						_troopObject.hp += (int)((float)damage * _troopObject.bloodSuckRate);
					}					
				}
			}
			//Dmg TroopObjects
			List<TroopObject> closestTroops = GetPossibleTroopsToAttack (_compTroopObject.transform.localPosition, _troopObject.troopProductTable.splashDamageRange);
			// Life-steal is added once per troop hit, so healing grows with the number of units in
			// range.
			if (closestTroops != null)
			foreach (TroopObject troopObject in closestTroops) {
				(troopObject.compTroopObject as IDestructible).Damage (_troopObject.attackDamage, transform.forward, _troopObject);
				if (_troopObject.canSuckBlood) {
					_troopObject.hp += (int)((float)_troopObject.attackDamage * _troopObject.bloodSuckRate);
				}
			}
			
			//Dmg HeroObjects
			List<HeroObject> closestHeros = GetPossibleHerosToAttack (_compTroopObject.transform.localPosition, _troopObject.troopProductTable.splashDamageRange);
			if (closestHeros != null)
			foreach (HeroObject heroObject in closestHeros) {
				(heroObject.compHeroObject as IDestructible).Damage (_troopObject.attackDamage, transform.forward, _troopObject);
				if (_troopObject.canSuckBlood) {
					_troopObject.hp += (int)((float)_troopObject.attackDamage * _troopObject.bloodSuckRate);
				}
			}
			// 자폭을 체크.
            CheckForSelfDestruction();
        }
	}

    /// <summary>
    /// Picks the hero query by which layers this troop can attack. Returns null when it can attack
    /// neither ground nor air, so callers iterating the result must handle null.
    /// </summary>
    public List<HeroObject> GetPossibleHerosToAttack(Vector3 searchPosition, float searchRange)
    {
        List<HeroObject> closestHeroObjects = null;
        // Check if we can attack both air and ground.
        if (_troopObject.troopProductTable.isAttackGround && _troopObject.troopProductTable.isAttackAir)
        {
            closestHeroObjects = _troopObject.troopData.playerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectsOrderByDistance(searchPosition, searchRange);
        }
        // Check only for ground troops.
        else if (_troopObject.troopProductTable.isAttackGround && !_troopObject.troopProductTable.isAttackAir)
        {
            closestHeroObjects = _troopObject.troopData.playerData.enemyPlayerData.heroData.GetAliveDeployedGroundHeroObjectsOrderByDistance(searchPosition, searchRange);
        }
        // Check only for air troops.
        else if (!_troopObject.troopProductTable.isAttackGround && _troopObject.troopProductTable.isAttackAir)
        {
            closestHeroObjects = _troopObject.troopData.playerData.enemyPlayerData.heroData.GetAliveDeployedAirHeroObjectsOrderByDistance(searchPosition, searchRange);
        }
        return closestHeroObjects;
    }

    /// <summary>
    /// Same layer selection as for heroes; null when neither isAttackGround nor isAttackAir is set.
    /// </summary>
    public List<TroopObject> GetPossibleTroopsToAttack(Vector3 searchPosition, float searchRange)
    {
        List<TroopObject> closestTroopObjects = null;
        // Check if we can attack both air and ground.
        if (_troopObject.troopProductTable.isAttackGround && _troopObject.troopProductTable.isAttackAir)
        {
            closestTroopObjects = _troopObject.troopData.playerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(searchPosition, searchRange);
        }
        // Check only for ground troops.
        else if (_troopObject.troopProductTable.isAttackGround && !_troopObject.troopProductTable.isAttackAir)
        {
            closestTroopObjects = _troopObject.troopData.playerData.enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(searchPosition, searchRange);
        }
        // Check only for air troops.
        else if (!_troopObject.troopProductTable.isAttackGround && _troopObject.troopProductTable.isAttackAir)
        {
            closestTroopObjects = _troopObject.troopData.playerData.enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(searchPosition, searchRange);
        }
        return closestTroopObjects;
    }
}
