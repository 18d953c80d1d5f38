using Player.Component;
using RenriVo.AssistantSystem.J;

namespace Player.Bg;

/// <summary>
/// Mortar that always fires from effect point 00 at the target's position and skips troops inside
/// nearRange.
/// </summary>
public sealed class CompBgGuildMortar : CompBgDefense
{
	#region Variables
	
	/// <summary>
	/// 방어구조물 보드진 객체
	/// </summary>
	private Player.Bg.BgGuildMortar _bgGuildMortar = default(Player.Bg.BgGuildMortar);

    /// <summary>
    /// 공격하는 위치
    /// </summary>
    private UnityEngine.Vector3 _effectStartPoint;

	#endregion
	
	#region Override Methods
	
	/// <summary>
	/// Init() 오버라이드
	/// </summary>
	/// <param name="bgObject">방어구조물 꾸르지아 객체</param>
	public override void Init(Player.Bg.BgObject bgObject)
	{
		//방어구조물 꾸르지아 객체 설정
		this._bgGuildMortar = bgObject as Player.Bg.BgGuildMortar;
		
		//부모의 Init() 호출
		base.Init(bgObject);

        //'effectposition'라는 결과 이름이 존재한다면
        if (this.resourceGo.transform.Find("effectposition") != null)
        {
            //effect 값 0번 사용하기
            this._effectStartPoint = this.resourceGo.transform.Find("effectposition/00").position;
        }
	}
	/// <summary>
	/// AttackTarget() 오버라이드
	/// </summary>
	protected override void AttackTarget()
	{
		//fortress 궁수 빨강 마법수 프리팹 객체 생성
		UnityEngine.GameObject goShot = JPool.instance.Spawn(this._bgProductTable.shotName, this._effectStartPoint, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one * 0.2f);
		// When the pool gives no shot, the attack is skipped for this call.
		if(goShot == null)
		{
			return;
		}

		//총알 컴포넌트 획득
		CompShot compRangedShot = goShot.GetComponent<CompShot>();
		// The shot is aimed at a position rather than an object, so it lands where the target
		// stood when it was fired.
		if(compRangedShot != null)
		{
			//로테이션 값이 0번쨰인 게임 오브젝트로부터 총알 발사

			//총알 샷 Shoot() 호출
			compRangedShot.Shoot(this._bgObject, this._targetObject.attackablePosition);

			//발사 이펙트 컴포넌트 이름이 설정되어 있다면,
			if(string.IsNullOrEmpty(this._bgProductTable.shotFireJEffectName) == false)
			{
				//발사 이펙트 재생
				JEffect.instance.Play(this._bgProductTable.shotFireJEffectName, this._effectStartPoint, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one);
			}
		}
	}
	/// <summary>
	/// FindTroopTarget() 오버라이드
	/// </summary>
	protected override Player.Common.Interface.IDestructible FindTroopTarget()
	{
		//적 플레이어 데이터 획득
		Player.PlayerData enemyPlayerData = this._playerData.enemyPlayerData;
		
		//리턴할 객체 선언
		Player.Common.Interface.IDestructible retTarget = null;
		
		//만약 배치되어 있는 부대가 없거나 모두 사망했다면,
		bool isDeadAllTroops = enemyPlayerData.troopData.deployedTroopObjectCount <= enemyPlayerData.troopData.deadTroopObjectCount;
		// Returns null when the deployed count is no greater than the dead count, including when
		// nothing is deployed at all.
		if(isDeadAllTroops == true)
		{
			return null;
		}


		//공격 가능 타입 가져오기
		bool isAttackGround = this._bgObject.bgProductTable.isAttackGround;
		// When both flags are false, list stays null and no troop target is returned.
		bool isAttackAir = this._bgObject.bgProductTable.isAttackAir;
		
		//공격 시작 위치
		UnityEngine.Vector3 attackStartPos = this.GetAttackStartPosition();
		
		//트로이 목마 타겟이 레이더에 잡혔다면, 트로이 목마 타겟 먼저 잡기
		if(isAttackGround == true) 
		{
			//트로이 목마 탐색
			Player.Common.Interface.IDestructible findTarget = this.FindAttackableTrojanHorse();
			if(findTarget != null)
			{
				// A trojan horse in range is picked before any troop, and only when the mortar can
				// hit ground targets.
				retTarget = findTarget;
				return retTarget;
			}
		}

		//메모리 할당을 줄이기 위해, 가능하면, 바로 리턴한다.
		System.Collections.Generic.List<Player.Troop.TroopObject> list = null;
		if(isAttackGround == true && isAttackAir == true)
		{
			// When both ground and air are allowed, ground and air troops are queried together.
			list = enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(attackStartPos, this._bgProductTable.attackRange);
		}
		else if(isAttackGround == true && isAttackAir == false)
		{
			// Lists are ordered by distance from attackStartPos, but nearRange is measured from
			// centerPoint.
			list = enemyPlayerData.troopData.GetAliveDeployedGroundTroopObjectsOrderByDistance(attackStartPos, this._bgProductTable.attackRange);
		}
		else if(isAttackGround == false && isAttackAir == true)
		{
			list =  enemyPlayerData.troopData.GetAliveDeployedAirTroopObjectsOrderByDistance(attackStartPos, this._bgProductTable.attackRange);
		}
		
		//검색할 리스트가 존재한다면,
		if(list != null)
		{
			//리스트에서 검색
			foreach(Player.Troop.TroopObject trat in list)
			{
				//부대와 지형지물 간의 거리를 측정
				float distance = UnityEngine.Vector3.Distance(trat.transformTroop.position, this.centerPoint);
				
				//최근접 거리를 초과한 가장 가까운 부대를 대상으로 타겟 선정
				if(distance > this._bgGuildMortar.bgProductTable.nearRange)
				{
					// This is the first troop in list order whose distance is greater than
					// nearRange; troops closer than that are skipped.
					retTarget = trat.compTroopObject;
					break;
				}
			}
		}

		// Null when every listed troop is within nearRange.
		return retTarget;
	}
    /// <summary>
    /// OnDestroy() 오버라이드
    /// </summary>
    protected override void OnDestroy()
    {
        //부모의 OnDestroy() 호출
        base.OnDestroy();

        //null 처리
        this._bgGuildMortar = null;
    }

	#endregion
}
