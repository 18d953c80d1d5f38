using NGUI;
using Player;
using Player.Bg;
using Player.Troop;
using UnityEngine;

/// <summary>
/// 요정 소환부 인터페이스를 구현한 컴포넌트이다.
/// </summary>
public sealed class CompBgHeroTemple : CompBgBuilding
{
	/// <summary>
	/// 요정 소환부 객체
	/// </summary>
    private BgHeroTemple _bgHeroTemple = null;

	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 요정 소환부 객체<see cref="Player.Bg.Bg"/>
	/// </param>
    public override void Init(BgObject bgObject)
    {
        // The cast yields null if the object is not a BgHeroTemple. The field is set before
        // base.Init so overrides can use it.
        _bgHeroTemple = bgObject as BgHeroTemple;
        base.Init(bgObject);
    }

    /// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
    protected override void OnDestroy()
    {
        // The reference is cleared before base.OnDestroy, which releases the shared references.
        _bgHeroTemple = null;
        base.OnDestroy();
    }
}
