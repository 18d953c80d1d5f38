using NGUI;
using Player;
using Player.Bg;
using Player.Bg.Interface;

/// <summary>
/// 장애물 오브젝트를 구현한 컴포넌트이다.
/// </summary>
public abstract class CompBgObstacle : CompBgTileObject , ICompBgRemovable
{
	/// <summary>
	/// 장애물 오브젝트
	/// </summary>
	private BgObstacle _bgObstacle = null;
	
	/// <summary>
	/// 제거 가능한 배경 오브젝트
	/// </summary>
	private CompBgRemovableObject _compBgRemovableObject = null;
	
	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 장애물 오브젝트<see cref="Player.Bg.Bg"/>
	/// </param>
	public override void Init (BgObject bgObject)
	{
		_bgObstacle = bgObject as BgObstacle;
		
		base.Init (bgObject);
		
		// Removal is delegated to a helper built after base.Init from the same object.
		_compBgRemovableObject = new CompBgRemovableObject(bgObject);
	}

	/// <summary>
	/// 제거를 시작한다.
	/// </summary>
	public void Remove()
	{
		_compBgRemovableObject.Remove();
	}
	
	/// <summary>
	/// 제거를 취소한다.
	/// </summary>
	public void CancelRemove()
	{
		_compBgRemovableObject.CancelRemove();
	}
			
	/// <summary>
	/// 돌 제거를 완료한다.
	/// </summary>
	public void FinishRemoveNow(int reward)
	{
		_compBgRemovableObject.FinishRemoveNow(reward);
	}

	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy ()
	{		
		_bgObstacle = null;
		_compBgRemovableObject = null;
		
		base.OnDestroy ();
	}
}
