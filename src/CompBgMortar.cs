/*
 * Lets a mortar defense pick and shell enemy troops. Init records a launch point from the
 * "effectposition/00" child once. AttackTarget spawns a pooled shot there, sends it at the current
 * target, and plays a muzzle effect. FindTroopTarget returns null when no troops are alive, and
 * otherwise prefers an attackable trojan horse for ground attackers. Failing that, it takes the
 * nearest troop in range that lies beyond the mortar's near range.
 */
using NGUI;
using Player;
using Player.Bg;
using Player.Common.Interface;
using Player.Quality;
using Player.Troop;
using UnityEngine;

/// <summary>
/// 박격포 인터페이스를 구현한 컴포넌트이다.
/// </summary>
public sealed class CompBgMortar : CompBgDefense
{

	/// <summary>
	/// 박격포 객체
	/// </summary>
    private BgMortar _bgMortar = null;
    
    private Vector3 _effectStartPoint  = new Vector3();

	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 박격포 객체<see cref="Player.Bg.Bg"/>
	/// </param>
    public override void Init(BgObject bgObject)
    {
        _bgMortar = bgObject as BgMortar;
        base.Init(bgObject);

        // If there is no "effectposition" child, the launch point stays at the origin. The world
        // position is read only here, so later moves of the object do not update it.
        if(resourceGo.transform.Find("effectposition") != null)
        {
	        _effectStartPoint = resourceGo.transform.Find("effectposition/00").position;
        }
    }

	/// <summary>
	/// 타겟을 공격한다.
	/// </summary>
	protected override void AttackTarget()
	{
		// Shots spawn at 0.2 scale. A null spawn skips the attack.
		GameObject shot = JPool.instance.Spawn(_bgProductTable.shotName, _effectStartPoint, Quaternion.identity, Vector3.one * 0.2f);		

		if(shot == null)
		{
			return;
		}
		
		CompShot compShot = shot.GetComponent<CompShot>();

		if(compShot != null)
		{
			compShot.Shoot(_bgObject, _targetObject.attackablePosition);

			// The fire effect plays only when a CompShot was found and a name is set.
			if(string.IsNullOrEmpty(_bgProductTable.shotFireJEffectName) == false)
			{
				JEffect.instance.Play(_bgProductTable.shotFireJEffectName, _effectStartPoint, Quaternion.identity, Vector3.one);
			}
		}
	}

	/// <summary>
	/// 타겟을 찾는다.
	/// </summary>
	/// <returns>
	/// 타겟<see cref="IDestructible"/>
	/// </returns>
	protected override IDestructible FindTroopTarget()
	{
		PlayerData playerData = _playerData.enemyPlayerData;
		IDestructible target = null;
		// Compares counts: 5 deployed and 5 dead means no live troops, so the method returns null
		// at once.
		bool existAliveTroop = (playerData.troopData.deployedTroopObjectCount > playerData.troopData.deadTroopObjectCount);
		
		if(existAliveTroop == false)
		{
			return null;
		}
		
		bool isGround = _bgObject.bgProductTable.isAttackGround;
		bool isAir = _bgObject.bgProductTable.isAttackAir;
		Vector3 attackStartPosition = GetAttackStartPosition();
		
		if(isGround == true)
		{
			IDestructible trojan = FindAttackableTrojanHorse();
			
			if(trojan != null)
			{
				target = trojan;
				return target;
			}
		}
		
		System.Collections.Generic.List<TroopObject> troopObjectList = null;
		
		// When the mortar hits both ground and air, the two range-filtered lists are merged and
		// re-sorted by distance from the attack start. For example, ground at 4 and air at 3 puts
		// the air troop first.
		if(isGround == true && isAir == true)
		{
			System.Collections.Generic.List<TroopObject> groundList = playerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
			System.Collections.Generic.List<TroopObject> airList = playerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
			troopObjectList = new System.Collections.Generic.List<TroopObject>();
			if(groundList != null)
			{
				troopObjectList.AddRange(groundList);
			}
			if(airList != null)
			{
				troopObjectList.AddRange(airList);
			}
			troopObjectList.Sort((a, b) => Vector3.Distance(a.transformTroop.position, attackStartPosition).CompareTo(Vector3.Distance(b.transformTroop.position, attackStartPosition)));
		}
		else if(isGround == true && isAir == false)
		{
			troopObjectList = playerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
		}
		else if(isGround == false && isAir == true)
		{
			troopObjectList = playerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(attackStartPosition, _bgProductTable.attackRange);
		}
		
		if(troopObjectList != null)
		{
			// 가장 가까이에 있는 타겟중 근접 유닛이 아니면 target으로 채택한다.
			foreach(TroopObject to in troopObjectList)
			{
				// Distance is measured from centerPoint, not from the attack start. Troops at
				// exactly nearRange are skipped. With nearRange 3, troops at 2 and 5 yield the one
				// at 5; if every troop is within 3, the method returns null.
				float distance = Vector3.Distance(to.transformTroop.position, centerPoint);
				if(distance > (_bgMortar.bgProductTable.nearRange))
				{
					target = to.compTroopObject;
					break;
				}
			}
		}
		
		return target;
	}
	
    /// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
    protected override void OnDestroy()
    {
        // Clears the typed reference before base cleanup.
        _bgMortar = null;

        base.OnDestroy();
    }
}
