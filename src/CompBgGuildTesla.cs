using Player.Component;
using RenriVo.AssistantSystem.J;

namespace Player.Bg;

/// <summary>
/// Tower that fires from its nearest effect point; only point 00 is loaded, so every shot starts
/// there or at zero.
/// </summary>
public sealed class CompBgGuildTesla : CompBgDefense
{
	#region Variables
	
	/// <summary>
	/// 방어 구조물 닌자의 몸 객체
	/// </summary>
	private Player.Bg.BgGuildTesla _bgGuildTesla = default(Player.Bg.BgGuildTesla);

	/// <summary>
	/// 마지막으로 공격한 위치
	/// </summary>
	private UnityEngine.Vector3 _lastAttackPos = default(UnityEngine.Vector3);
	
	/// <summary>
	/// 이펙트 출발 위치
	/// </summary>
	private UnityEngine.Vector3 _lastEffectStartPoint = default(UnityEngine.Vector3);
	
	/// <summary>
	/// 이펙트 시작 위치 리스트
	/// </summary>
	private System.Collections.Generic.List<UnityEngine.Vector3> _effectStartPoints = new System.Collections.Generic.List<UnityEngine.Vector3>();

	#endregion
	
	#region Override Methods
	
	/// <summary>
	/// Init() 오버라이드
	/// </summary>
	/// <param name="bgObject">방어 구조물 닌자의 몸 객체</param>
	public override void Init(Player.Bg.BgObject bgObject)
	{
		//방어 구조물 닌자의 몸 객체 설정
		this._bgGuildTesla = bgObject as Player.Bg.BgGuildTesla;
		
		//부모의 Init() 호출
		base.Init(bgObject);

		//마지막으로 공격한 위치 초기화
		this._lastAttackPos = UnityEngine.Vector3.zero;

		//만약 'effectposition'라는 결과 이름이 존재한다면,
		if(this.resourceGo.transform.Find("effectposition") != null)
		{
			//첫번째 effect position 찾기
			string goName = "effectposition/00";

			// When child 00 is missing, the list stays empty and shots start at Vector3.zero.
			UnityEngine.Transform tempTrans = this.resourceGo.transform.Find(goName);
			if(tempTrans != null)
			{
				// The world position is read once here, at Init.
				this._effectStartPoints.Add(tempTrans.position);
			}
		}
	}
	/// <summary>
	/// AttackTarget() 오버라이드
	/// </summary>
	protected override void AttackTarget()
	{

		//주공격 위치
		//만약 타겟이 가지고 있는 공격 가능한 위치가 마지막 공격한 위치와 다르다면,
		if(this._lastAttackPos != this._targetObject.attackablePosition)
		{
			//마지막 공격한 위치 업데이트
			this._lastAttackPos = this._targetObject.attackablePosition;
			
			//가장 가까운 시작 위치와 그 거리를 저장할 변수 초기화
			UnityEngine.Vector3 curPoint = UnityEngine.Vector3.zero;
			// Holds a plain distance, not a squared one.
			float distanceSq = float.MaxValue;
			
			//모든 effect position을 확인하면서
			for( int i = 0 ; i < this._effectStartPoints.Count; ++i )
			{
                // Uses <=, so on a tie the later point wins; with a single point, that point is
                // always chosen.
                float curDistance = UnityEngine.Vector3.Distance(this._effectStartPoints[i], this._targetObject.attackablePosition);
                //만약 그 거리가 distanceSQ의 변수보다 작다면,
                if (curDistance <= distanceSq)
                {
                    distanceSq = curDistance;
                    curPoint = this._effectStartPoints[i];
                }
            }
			
			//가장 가까운 이펙트 시작 위치를 저장
			this._lastEffectStartPoint = curPoint;
		}

		//총알 객체 생성
		UnityEngine.GameObject goRangedShot = JPool.instance.Spawn(this._bgProductTable.shotName, this._lastEffectStartPoint, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one * 0.2f);
		// When the pool returns null, nothing is fired this time.
		if(goRangedShot != null)
		{
			//총알 컴포넌트 획득
			CompShot compRangedShot = goRangedShot.GetComponent<CompShot>();

			//총알 샷 Shoot() 호출
			compRangedShot.Shoot(this._bgObject, this._targetObject);
		}
	}
	/// <summary>
	/// OnDestroy() 오버라이드
	/// </summary>
	protected override void OnDestroy()
	{
        //객체 null 처리
        this._bgGuildTesla = null;
        // Clearing the list means a re-run of Init does not keep earlier points.
        this._effectStartPoints.Clear();

		//부모의 OnDestroy() 호출
		base.OnDestroy();
	}

	#endregion
}
