using Player.Bg;


/// <summary>
/// 과즙 창고 인터페이스를 구현하는 식별 컴포넌트
/// </summary>
public sealed class CompBgNectarStorage : CompBgStorage {

	/// <summary>
	/// 과즙 창고 객체
	/// </summary>
	private BgNectarStorage _bgNectarStorage = null;
	
	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name="bgObject">과즙 창고 객체</param>
	public override void Init(BgObject bgObject)
	{
		// The cast yields null for other types. The field is set before base.Init.
		_bgNectarStorage = bgObject as BgNectarStorage;
		base.Init(bgObject);
	}
	
	
	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy()
	{
		_bgNectarStorage = null;
		base.OnDestroy();
	}
}
