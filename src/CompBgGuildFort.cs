namespace Player.Bg;

/// <summary>
/// Fort that exposes a door position and sends its damage and info calls to helper objects.
/// </summary>
public sealed class CompBgGuildFort : CompBgTileObject, Player.Bg.Interface.ICompBgDestructible, Player.Bg.Interface.ICompBgInformable
{
	#region Variables
	
	/// <summary>
	/// fortress 객체
	/// </summary>
	private Player.Bg.BgGuildFort _bgGuildFort = default(Player.Bg.BgGuildFort);

    /// <summary>
    /// 문 위치를 나타내는 트랜스폼
    /// </summary>
    private UnityEngine.Transform _transDoorPos = default(UnityEngine.Transform);

	/// <summary>
	/// 이펙트 발사 위치를 나타내는 트랜스폼
	/// </summary>
	private UnityEngine.Transform _transEffectPos = default(UnityEngine.Transform);

    /// <summary>
    /// 파괴 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgDestructibleObject _compBgDestructibleObject;

    /// <summary>
    /// 정보 보여주기 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgInformableObject _compBgInformableObject;

	#endregion
	
	#region Properties

	/// <summary>
	/// 문 위치를 나타내는 트랜스폼
	/// </summary>
	public override UnityEngine.Vector3 doorPos
	{
		// Returns Vector3.zero when no doorposition child exists, so callers cannot tell a missing
		// door from one placed at the origin.
		get
		{
			//만약 존재한다면,
			if(this._transDoorPos != null)
			{
				//문 위치 반환
				return this._transDoorPos.position;
			}

			//기본 반환
			return UnityEngine.Vector3.zero;
		}
	}

	#endregion
	
	#region Override Methods
	
	/// <summary>
	/// Init() 오버라이드
	/// </summary>
	/// <param name="bgObject">fortress 객체</param>
	public override void Init(Player.Bg.BgObject bgObject)
	{
		//fortress 객체 설정
		this._bgGuildFort = bgObject as Player.Bg.BgGuildFort;
		
		//부모의 Init() 호출
		base.Init(bgObject);

        //이펙트 발사 위치를 나타내는 트랜스폼 설정
        this._transEffectPos = this.resourceGo.transform.FindChild("effectposition");

        //문 위치를 나타내는 트랜스폼 설정
        this._transDoorPos = this.resourceGo.transform.FindChild("doorposition");

        //파괴 가능한 오브젝트, 정보 보여주기 가능한 오브젝트 컴포넌트 생성
        this._compBgDestructibleObject = new Player.Bg.CompBgDestructibleObject(bgObject);
        // The helpers are built after base.Init, so the building is already set up when they
        // receive it.
        this._compBgInformableObject = new Player.Bg.CompBgInformableObject(bgObject);
	}
    /// <summary>
    /// Arrange() 오버라이드
    /// </summary>
    public override void Arrange()
    {
        //부모의 Arrange() 호출
        base.Arrange();

        //파괴 가능한 오브젝트의 Arrange() 호출
        this._compBgDestructibleObject.Arrange();
    }
	/// <summary>
	/// OnDestroy() 오버라이드
	/// </summary>
	protected override void OnDestroy()
	{
		//객체 null 처리
		this._bgGuildFort = null;
        // Once these are null, doorPos returns zero and the interface calls throw.
        this._transDoorPos = null;
		this._transEffectPos = null;
        this._compBgDestructibleObject = null;
        this._compBgInformableObject = null;
		
		//부모의 OnDestroy() 호출
		base.OnDestroy();
	}

	#endregion
	
	#region ICompBgDestructible Methods
	
	/// <summary>
	/// 일정량의 데미지를 줬을 때 호출되는 함수
	/// </summary>
	/// <param name="damage">데미지값</param>
	/// <param name="attackDirection">공격 방향</param>
	public void Damage(int damage, UnityEngine.Vector3 attackDirection)
	{
        // Valid only after Init.
        this._compBgDestructibleObject.Damage(damage, attackDirection);
	}
	/// <summary>
	/// 즉시 파괴될 때 호출되는 함수
	/// </summary>
	public void Destruct()
	{
        this._compBgDestructibleObject.Destruct();
	}
    /// <summary>
    /// 타겟으로 설정됐을 때 호출되는 함수
    /// </summary>
    public void OnSetTarget()
    {
        this._compBgDestructibleObject.OnSetTarget();
    }
    /// <summary>
    /// 약탈 가능한 리소스의 컴포넌트 활성화 시키는 함수
    /// </summary>
    public void ShowResource()
    {
        this._compBgDestructibleObject.ShowResource();
    }
    /// <summary>
    /// 잔해를 제거시켜주는 함수
    /// </summary>
    public void RemoveWreckage()
    {
        this._compBgDestructibleObject.RemoveWreckage();
    }
    /// <summary>
    /// 파괴되는 과정을 보여주는 함수
    /// </summary>
    public void ShowDamagedBgObject()
    {
        this._compBgDestructibleObject.ShowDamagedBgObject();
    }
	
	#endregion
	
	#region ICompBgInformable Methods
	
	/// <summary>
	/// 정보를 클릭했을 때 호출되는 함수
	/// </summary>
	public void Inform()
	{
        // Valid only after Init.
        this._compBgInformableObject.Inform();
	}

	#endregion
}
