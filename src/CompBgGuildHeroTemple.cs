namespace Player.Bg;

/// <summary>
/// Keeps only a typed reference to its object; all behaviour comes from CompBgBuilding.
/// </summary>
public sealed class CompBgGuildHeroTemple : CompBgBuilding
{
	#region Variables

	/// <summary>
	/// 길드 수호 배치물 객체
	/// </summary>
	private Player.Bg.BgGuildHeroTemple _bgGuildHeroTemple = default(Player.Bg.BgGuildHeroTemple);

    #endregion

    #region Override Methods

    /// <summary>
    /// Init() 오버라이드
    /// </summary>
    /// <param name="bgObject">길드 수호 배치물 객체</param>
    public override void Init(Player.Bg.BgObject bgObject)
    {
        //길드 수호 배치물 객체 설정
        this._bgGuildHeroTemple = bgObject as Player.Bg.BgGuildHeroTemple;

        //부모의 Init() 호출
        base.Init(bgObject);
    }
	/// <summary>
	/// OnDestroy() 오버라이드
	/// </summary>
	protected override void OnDestroy()
	{
        //객체 null 처리
        this._bgGuildHeroTemple = null;

		//부모의 OnDestroy() 호출
		base.OnDestroy();
	}

    #endregion
}
