namespace Player.Bg;

/// <summary>
/// Statue that only adds repair handling; every repair call goes to the helper that Init creates.
/// </summary>
public sealed class CompBgGuildBuffStatue : CompBgBuilding, Player.Bg.Interface.ICompBgRepairable
{
    #region Variables

    /// <summary>
    /// 버프 석상 객체
    /// </summary>
    private Player.Bg.BgGuildBuffStatue _bgGuildBuffStatue = default(Player.Bg.BgGuildBuffStatue);

    /// <summary>
    /// 수리 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgRepairableObject _compBgRepairableObject;

    #endregion

    #region Override Methods

    /// <summary>
    /// Init() 오버라이드
    /// </summary>
    /// <param name="bgObject">버프 석상 객체</param>
    public override void Init(Player.Bg.BgObject bgObject)
    {
        //버프 석상 객체 설정
        this._bgGuildBuffStatue = bgObject as Player.Bg.BgGuildBuffStatue;

        //부모의 Init() 호출
        base.Init(bgObject);

        //수리 가능한 오브젝트 컴포넌트 생성
        this._compBgRepairableObject = new Player.Bg.CompBgRepairableObject(bgObject);
    }
    /// <summary>
    /// OnDestroy() 오버라이드
    /// </summary>
    protected override void OnDestroy()
    {
        //객체 null 처리
        this._bgGuildBuffStatue = null;
        // The helper is dropped here, so any repair call after destroy throws a null reference.
        this._compBgRepairableObject = null;

        //부모의 OnDestroy() 호출
        base.OnDestroy();
    }

    #endregion

    #region ICompBgRepairable Methods

    /// <summary>
    /// 수리하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void Repair()
    {
        // Valid only after Init; before that the helper is null.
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
