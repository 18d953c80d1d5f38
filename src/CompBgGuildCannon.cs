using RenriVo.AssistantSystem.J;
using Player.Component;

namespace Player.Bg;

/// <summary>
/// Cannon that picks one of 30 facing sprites toward its target, fires from the matching effect
/// point, and shakes the sprite after each shot.
/// </summary>
public sealed class CompBgGuildCannon : CompBgDefense
{
	#region Variables
	
	/// <summary>
	/// 이펙트 시작 위치 게임 오브젝트 이름
	/// </summary>
	private const string EFFECT_START_POSITIONS_GO_NAME = "effectposition/";

	/// <summary>
	/// 캐논 셀러스 객체
	/// </summary>
	private Player.Bg.BgGuildCannon _bgGuildCannon = default(Player.Bg.BgGuildCannon);

	/// <summary>
	/// 진짜로 회전하는 캐논 타워를 시뮬레이팅 할 더미 객체
	/// </summary>
	private UnityEngine.GameObject _rotationDummyGo = default(UnityEngine.GameObject);

	/// <summary>
	/// 캐논 이펙트 시작 위치 배열
	/// </summary>
    private UnityEngine.Vector3[] _effectStartPositions = new UnityEngine.Vector3[30];

	/// <summary>
	/// 회전 더미 게임 오브젝트의 트랜스폼
	/// </summary>
	private UnityEngine.Transform _rotationDummyGoTransform = default(UnityEngine.Transform);

	/// <summary>
	/// JSprite 컴포넌트
	/// </summary>
	private JSpritePlane _compJSprite = default(JSpritePlane);

	/// <summary>
	/// 타워 원본 로컬 좌표
	/// </summary>
	private UnityEngine.Vector3 _towerOriginalLocalPosition = default(UnityEngine.Vector3);

	/// <summary>
	/// 현재 스프라이트
	/// </summary>
	private int _currentSprite = default(int);

	/// <summary>
	/// 타워가 흔들리기 시작한 시간
	/// </summary>
	private float _shakeTowerStartTime = default(float);

	/// <summary>
	/// 타워가 흔들리고 있는지의 여부
	/// </summary>
	private bool _isShakeTower = default(bool);
	
	#endregion
	
	#region Unity Methods
	
	/// <summary>
	/// Awake() 유니티 콜백
	/// </summary>
	private void Awake()
	{
		//회전 더미 게임 오브젝트 생성
		this._rotationDummyGo = new UnityEngine.GameObject("RotationDummy");
		// The dummy is parented to this building, so it is cleaned up along with it; its transform
		// is cached for the per-frame LookAt call.
		this._rotationDummyGo.transform.parent = this.gameObject.transform;
		this._rotationDummyGoTransform = this._rotationDummyGo.transform;
	}
	
	#endregion
	
	#region Override Methods
	
	/// <summary>
	/// OnDestory() 오버라이드
	/// </summary>
	protected override void OnDestroy()
	{
		//null 처리
		this._bgGuildCannon = null;
		
		//회전 더미 게임 오브젝트의 경우, null 처리
		if(this._rotationDummyGo != null)
		{
			// The dummy was created in Awake, so it must be destroyed by hand.
			UnityEngine.Object.Destroy(this._rotationDummyGo);
			this._rotationDummyGo = null;
		}
		
		this._rotationDummyGoTransform = null;
		this._compJSprite = null;
		
		//부모의 OnDestory() 호출
		base.OnDestroy();
	}
	/// <summary>
	/// Init() 오버라이드
	/// </summary>
	/// <param name="bgObject">캐논 셀러스 객체</param>
	public override void Init(Player.Bg.BgObject bgObject)
	{
		//캐논 셀러스 객체 설정
		this._bgGuildCannon = bgObject as Player.Bg.BgGuildCannon;

		//부모의 init() 호출
		base.Init(bgObject);
		
		//만약 캐논 셀러스의 레벨이 0보다 크다면,
		if(this._bgGuildCannon.bgProductTable.level > 0)
		{
            //      (캐논 셀러스에 붙어있으나 이펙트 시작 위치 30개가 존재하는 게임 오브젝트 획득)
            UnityEngine.GameObject goEffectStart = null;
            // The same child is searched for twice; the second Find below reuses this name.
            UnityEngine.Transform tempTrans = this.resourceGo.transform.Find("effectposition");
            if (tempTrans != null)
            {
                // The effect children are read only when the level is above 0, so a level-0 cannon
                // keeps all 30 positions at zero.
                goEffectStart = this.resourceGo.transform.Find("effectposition").gameObject;
            }
			
			//만약 게임 오브젝트가 존재한다면, [_effectStartPositions 배열에 대해서 초기화]
			if(goEffectStart != null)
			{
				//총 30단계로 이펙트 시작 위치 설정
				for(int i = 0;i < 30;++i)
				{
					// Expects children effectposition/00 through effectposition/29; a missing one
					// throws a NullReferenceException when .position is read.
					this._effectStartPositions[i] = this.resourceGo.transform.Find(CompBgGuildCannon.EFFECT_START_POSITIONS_GO_NAME + i.ToString("00")).position;
				}
				
				//effect position 게임 오브젝트 삭제
				UnityEngine.Object.Destroy(goEffectStart);
			}

            //캐논 캐논 셀러스의 JSprite 컴포넌트 획득
            this._compJSprite = base.GetComponentsInChildren<JSpritePlane>(true)[0];

            //만약 존재한다면,
            if (this._compJSprite != null)
            {
                //타워 원본 로컬 좌표 설정
                this._towerOriginalLocalPosition = this._compJSprite.transform.localPosition;
            }
		}

		//업그레이드 중이라면,
		if(this._bgGuildCannon.isBeingUpgraded == true)
		{
			//애니메이션 중단
			this.AnimationStop();
		}
	}
	/// <summary>
	/// Arrange() 오버라이드
	/// </summary>
	public override void Arrange()
	{
		//부모의 Arrange() 호출
		base.Arrange();
		
		//회전 더미 객체의 위치 설정
		this._rotationDummyGo.transform.position = this.centerPoint;
	}
	/// <summary>
	/// AttackTarget() 오버라이드
	/// </summary>
	protected override void AttackTarget()
	{
		//캐논 빨강 마법수 프리팹 객체 생성
		UnityEngine.GameObject goRangedShot = JPool.instance.Spawn(this._bgProductTable.shotName, this._effectStartPositions[this._currentSprite], UnityEngine.Quaternion.identity, UnityEngine.Vector3.one * 0.2f);
		// A null spawn skips both the shot and the fire effect, but the shake below still runs.
		if(goRangedShot != null)
		{
			//총알 컴포넌트 획득
			CompShot compRangedShot = goRangedShot.GetComponent<CompShot>();
			
			//총알 샷 Shoot() 호출
			compRangedShot.Shoot(this._bgObject, this._targetObject);
			
			//발사 이펙트 컴포넌트 이름이 설정되어 있다면,
			if(string.IsNullOrEmpty(this._bgProductTable.shotFireJEffectName) == false)
			{
				//발사 이펙트 재생
				JEffect.instance.Play(this._bgProductTable.shotFireJEffectName, this._effectStartPositions[this._currentSprite], UnityEngine.Quaternion.identity, UnityEngine.Vector3.one);
			}
		}

		//타워 흔들림
		this._isShakeTower = true;
		// The shake starts even when no shot was spawned.
		this._shakeTowerStartTime = UnityEngine.Time.time;
	}
	/// <summary>
	/// 타워 회전 업데이트하는 함수
	/// </summary>
	private void UpdateRotateTower()
	{
		//타겟이 null이 아니라면,
		if(this._targetObject != null)
		{
			//타겟을 바라보는 벡터 갱신
			this._rotationDummyGoTransform.LookAt(this._targetObject.attackablePosition);
			
			//y축 오일러값을 0~1 범위로 normalize 시킨다.
			//캐논의 경우, 30개의 버전을 가지고 있기 때문에, normalize 시킨 값에 30을 곱해준다.
			float normalizeAngle = this._rotationDummyGoTransform.eulerAngles.y / 360.0f;
			
			//음수이면 1을 더하고, 1보다 크면 1을 빼서 0~1 범위로 맞춘다.
			if(normalizeAngle < 0.0f)
			{
				// eulerAngles.y is normally already in the range 0 to 360, so these corrections
				// rarely apply.
				++normalizeAngle;
			}
			else if(normalizeAngle > 1.0f)
			{
				--normalizeAngle;
			}
			
			//0.0083을 더해줘서 반올림하기 때문에 정확히 떨어지는 값은 다음번 인덱스를 사용함을 의미한다. 즉 5.0를 곱해졌다면, 5번이 아닌 6번을 바라본다.
			int sprite = UnityEngine.Mathf.RoundToInt((normalizeAngle + 0.0083f) * 30.0f);
			
			//최대치는 30이므로, 30이 되면 0으로 설정
			if(sprite == 30)
			{
				// The index wraps so that it stays between 0 and 29. Example: y=355 gives 0.986,
				// plus 0.0083 is 0.995, times 30 rounds to 30, which becomes 0.
				sprite = 0;
			}

			//현재 스프라이트 설정
			this._currentSprite = sprite;
			
			//만약 존재한다면,
			if(this._compJSprite != null)
			{
                // Stop is called before SetSprite so that an animation still playing cannot
                // overwrite the chosen facing frame.
                this._compJSprite.Stop();
				//캐논 캐논 셀러스의 JSprite 컴포넌트에 스프라이트 변경
				this._compJSprite.SetSprite(sprite.ToString("00"));
			}
		}
	}
	/// <summary>
	/// 타워 흔들림 업데이트하는 함수
	/// </summary>
	private void UpdateShakeTower()
	{
		//만약 현재 꾸준히 타워가 흔들리고 있는 중엔 아니라면,
		if(this._isShakeTower == false)
		{
			//아무 처리 하지 않음
			return;
		}

		//흔들림을 나타내는 커브
		UnityEngine.AnimationCurve curveShakeScale = JCurve.GetCurve("ShakeScale");

		//만약 흔들림이 멈춰야 하는 시간이 됐다면,
		if(UnityEngine.Time.time - this._shakeTowerStartTime > curveShakeScale.keys[curveShakeScale.keys.Length - 1].time)
		{
			//흔들림 종료
			this._isShakeTower = false;

			//만약 존재한다면,
			if(this._compJSprite != null)
			{
				//원본 로컬 좌표로 설정
				this._compJSprite.transform.localPosition = this._towerOriginalLocalPosition;
			}

			//아무 처리 하지 않음
			return;
		}

		//흔들림 시간에 따른 좌표 보정치 획득
		float shakeScale = JCurve.GetCurve("ShakeScale").Evaluate(UnityEngine.Time.time - this._shakeTowerStartTime);

		//만약 존재한다면,
		if(this._compJSprite != null)
		{
			//타워의 로컬 좌표 설정
			this._compJSprite.transform.localPosition = this._towerOriginalLocalPosition + (this.centerPoint - new UnityEngine.Vector3(this._effectStartPositions[this._currentSprite].x, 0.0f, this._effectStartPositions[this._currentSprite].z)).normalized * shakeScale;
		}
	}
	/// <summary>
	/// UpdateOffense() 오버라이드
	/// </summary>
	protected override void UpdateOffense()
	{
		//부모의 UpdateOffense() 호출
		base.UpdateOffense();
		
		//타워 회전 업데이트하는 함수
		this.UpdateRotateTower();

		//타워 흔들림 업데이트하는 함수
		this.UpdateShakeTower();
	}
	/// <summary>
	/// AnimationStart() 오버라이드
	/// </summary>
	protected override void AnimationStart()
	{
		//부모의 AnimationStart() 호출
		base.AnimationStart();

		//만약 존재한다면,
		if(this._compJSprite != null)
		{
			//재생시킴
			this._compJSprite.paused = false;
		}
	}
	/// <summary>
	/// AnimationStop() 오버라이드
	/// </summary>
	protected override void AnimationStop()
	{
		//부모의 AnimationStop() 호출
		base.AnimationStop();

		//만약 존재한다면,
		if(this._compJSprite != null)
		{
			//중지시킴
			this._compJSprite.paused = true;
		}
	}
	#endregion
}
