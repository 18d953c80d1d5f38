namespace Player.Bg;

/// <summary>
/// Builder's hut that sends its damage, destruction and info calls to helper objects built in Init.
/// </summary>
public sealed class CompBgGuildBuildersHut : CompBgTileObject, Player.Bg.Interface.ICompBgDestructible, Player.Bg.Interface.ICompBgInformable
{
	#region Variables
	
	/// <summary>
	/// 빌더스 헛 객체
	/// </summary>
	private Player.Bg.BgGuildBuildersHut _bgGuildBuildersHut = default(Player.Bg.BgGuildBuildersHut);

    /// <summary>
    /// 파괴 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgDestructibleObject _compBgDestructibleObject;

    /// <summary>
    /// 정보 보여주기 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgInformableObject _compBgInformableObject;

	#endregion
	
	#region Override Methods
	
	/// <summary>
	/// Init() 오버라이드
	/// </summary>
	/// <param name="bgObject">빌더스 헛 객체</param>
	public override void Init(Player.Bg.BgObject bgObject)
	{
		//빌더스 헛 객체 설정
		this._bgGuildBuildersHut = bgObject as Player.Bg.BgGuildBuildersHut;
		
		//부모의 Init() 호출
		base.Init(bgObject);

        //파괴 가능한 오브젝트, 정보 보여주기 가능한 오브젝트 컴포넌트 생성
        this._compBgDestructibleObject = new Player.Bg.CompBgDestructibleObject(bgObject);
        // Both helpers are built after base.Init so they receive an object that the base class has
        // already set up.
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
		this._bgGuildBuildersHut = null;
        // Any interface call after this point throws, because the helpers are gone.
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
        // Damage handling, wreckage and visuals all live in the destructible helper; this class
        // keeps no state of its own.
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
