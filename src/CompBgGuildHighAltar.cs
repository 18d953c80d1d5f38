namespace Player.Bg;

/// <summary>
/// Altar that adds info and repair handling through helpers created in Init.
/// </summary>
public class CompBgGuildHighAltar : CompBgExternalObject, Player.Bg.Interface.ICompBgInformable, Player.Bg.Interface.ICompBgRepairable
{
	#region Variables
	
	/// <summary>
	/// 룬 돌 객체
	/// </summary>
	private Player.Bg.BgGuildHighAltar _bgGuildHighAltar = default(Player.Bg.BgGuildHighAltar);

    /// <summary>
    /// 정보 보여주기 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgInformableObject _compBgInformableObject;

    /// <summary>
    /// 수리 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgRepairableObject _compBgRepairableObject;

	#endregion
	
	#region Override Methods
	
	/// <summary>
	/// Init() 오버라이드
	/// </summary>
	/// <param name="bgObject">룬 돌 객체</param>
	public override void Init(Player.Bg.BgObject bgObject)
	{
		//룬 돌 객체 설정
		this._bgGuildHighAltar = bgObject as Player.Bg.BgGuildHighAltar;
		
		//부모의 Init() 호출
		base.Init(bgObject);

        //정보 보여주기 가능한 오브젝트, 수리 가능한 오브젝트 컴포넌트 생성
        this._compBgInformableObject = new Player.Bg.CompBgInformableObject(bgObject);
        // Both helpers are created after base.Init.
        this._compBgRepairableObject = new Player.Bg.CompBgRepairableObject(bgObject);
	}
	/// <summary>
	/// OnDestroy() 오버라이드
	/// </summary>
	protected override void OnDestroy()
	{
		//객체 null 처리
		this._bgGuildHighAltar = null;
        // Interface calls made after destroy throw, because these helpers are null.
        this._compBgInformableObject = null;
        this._compBgRepairableObject = null;
		
		//부모의 OnDestroy() 호출
		base.OnDestroy();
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

    #region ICompBgRepairable Methods

    /// <summary>
    /// 수리하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void Repair()
    {
        // Valid only after Init.
        this._compBgRepairableObject.Repair();
    }
    /// <summary>
    /// 수리 취소하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void CancelRepair()
    {
        this._compBgRepairableObject.CancelRepair();
    }
    /// <summary>
    /// 수리 완료하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void FinishRepairNow()
    {
        this._compBgRepairableObject.FinishRepairNow();
    }

    #endregion
}
