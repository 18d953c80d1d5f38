using NGUI;
using Player;
using Player.Bg;
using UnityEngine;


/// <summary>
/// 사자 동상 인터페이스를 구현한 컴포넌트이다.
/// </summary>
public sealed class CompBgStatue : CompBgDecoration
{	
	/// <summary>
	/// 사자 동상 객체
	/// </summary>
	private BgStatue _bgStatue = null;
	
	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 사자 동상 객체<see cref="Player.Bg.Bg"/>
	/// </param>
	public override void Init (BgObject bgObject)
	{
		// The cast yields null for other types. The field is set before base.Init.
		_bgStatue = bgObject as BgStatue;
		base.Init (bgObject);
	}
	
	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy()
	{
		// The reference is cleared before base cleanup.
		_bgStatue = null;
		base.OnDestroy();
	}
}
