using NGUI;
using Player;
using Player.Bg;
using Player.Common.Interface;
using Player.Quality;
using UnityEngine;


/// <summary>
/// 돌 오브젝트를 구현한 컴포넌트이다.
/// </summary>
public sealed class CompBgRock : CompBgObstacle
{
	/// <summary>
	/// 돌 오브젝트
	/// </summary>
	private BgRock _bgRock = null;
	
	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 돌 오브젝트<see cref="Player.Bg.Bg"/>
	/// </param>
	public override void Init (BgObject bgObject)
	{
		// The cast yields null for other types. The field is set before base.Init.
		_bgRock = bgObject as BgRock;
		
		base.Init (bgObject);
	}
	
	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy ()
	{		
		// The reference is cleared before base.OnDestroy, which also clears the removal helper.
		_bgRock = null;
		
		base.OnDestroy ();
	}
}
