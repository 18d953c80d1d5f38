using Player.Bg;
using Player.Bg.Interface;
using Player.Common.Interface;
using UnityEngine;

/// <summary>
/// Forwards the destructible, informable, plunderable and upgradable behaviours to helper objects
/// created in Init.
/// </summary>
public abstract class CompBgResource : CompBgTileObject , ICompBgDestructible, ICompBgInformable, ICompBgPlunderable, ICompBgUpgradable
{
	/// <summary>
	/// 리소스 객체
	/// </summary>
	private BgResource _bgResource = null;
	
	/// <summary>
	/// 파괴 가능한 배경 오브젝트
	/// </summary>
	private CompBgDestructibleObject _compBgDestructibleObject = null;

	/// <summary>
	/// 정보를 표시하는 배경 오브젝트
	/// </summary>
	private CompBgInformableObject _compBgInformableObject = null;

	/// <summary>
	/// 약탈을 할수있는 배경 오브젝트
	/// </summary>
	private CompBgPlunderableObject _compBgPlunderableObject = null;
	
	/// <summary>
	/// 레벨 업 할 수 있는 배경 오브젝트
	/// </summary>
	private CompBgUpgradableObject _compBgUpgradableObject = null;
	
	/// <summary>
	/// 보유량에 따라 자원이 어떤식으로 보여질지 제어한다.
	/// </summary>
	public abstract void UpdateResourceState();
	
	/// <summary>
	/// 약탈시 리소스의 비율로 상태를 업데이트한다.
	/// </summary>
	/// <param name='currentStoreRate'>
	/// Current store rate.
	/// </param>
	public abstract void UpdatePlunderedResourceState(float currentStoreRate);
	
	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 리소스 객체<see cref="Player.Bg.Bg"/>
	/// </param>
	public override void Init (BgObject bgObject)
	{
		_bgResource = bgObject as BgResource;
		
		base.Init (bgObject);
		
		// The helpers are built after base.Init so they can use the state it prepared.
		_compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
		_compBgInformableObject = new CompBgInformableObject(bgObject);
		_compBgPlunderableObject = new CompBgPlunderableObject(bgObject);
		_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
	}
	
	public override void Arrange ()
	{
		base.Arrange ();
		
		// Runs after base.Arrange, so the points are already calculated.
		_compBgDestructibleObject.Arrange();
	}
	
	/// <summary>
	/// 데미지를 계산한다.
	/// </summary>
	/// <param name='damage'>
	/// 데미지 양<see cref="System.Int32"/>
	/// </param>
	/// <param name='attackDirection'>
	/// 공격 방향<see cref="UnityEngine.Vector3"/>
	/// </param>
	public void Damage(int damage, Vector3 attackDirection)
	{
		_compBgDestructibleObject.Damage(damage , attackDirection);
	}
	
	/// <summary>
	/// 파괴한다.
	/// </summary>
	public void Destruct()
	{
		_compBgDestructibleObject.Destruct();
	}
	
	/// <summary>
	/// 타겟팅 됐을때 호출되는 함수
	/// </summary>
	public void OnSetTarget()
	{
		_compBgDestructibleObject.OnSetTarget();
	}
	
	/// <summary>
	/// 리소스를 표시한다.
	/// </summary>
	public void ShowResource()
	{
		_compBgDestructibleObject.ShowResource();
	}
	
	/// <summary>
	/// 파괴된 리소스를 제거한다.
	/// </summary>
	public void RemoveWreckage()
	{
		_compBgDestructibleObject.RemoveWreckage();
	}

	/// <summary>
	/// 파괴된 건물을 표시한다.
	/// </summary>
	public void ShowDamagedBgObject()
	{
		_compBgDestructibleObject.ShowDamagedBgObject();
	}

	/// <summary>
	/// 정보를 표시한다.
	/// </summary>
	public void Inform()
	{
		_compBgInformableObject.Inform();
	}
	
	/// <summary>
	/// 자원을 약탈한다.
	/// </summary>
	public void Plunder(float plunderedRatio)
	{
		_compBgPlunderableObject.Plunder(plunderedRatio);
	}

	/// <summary>
	/// 약탈 표시 객체를 파괴한다.
	/// </summary>
	public void DestroyBgPlunderable()
	{
		_compBgPlunderableObject.DestroyBgPlunderable();
	}

	/// <summary>
	/// 업그레이드를 시작 또는 다시 시작한다.
	/// </summary>
	public void Upgrade()
	{
		_compBgUpgradableObject.Upgrade();
		// The animation stops during an upgrade and restarts when the upgrade is cancelled or
		// finished.
		AnimationStop();
	}
	
	/// <summary>
	/// 업그레이드를 취소한다.
	/// </summary>
	public void CancelUpgrade()
	{
		_compBgUpgradableObject.CancelUpgrade();
		AnimationStart();
	}
	
	/// <summary>
	/// 업그레이드를 즉시 완료한다.
	/// </summary>
	public void FinishUpgradeNow()
	{
		_compBgUpgradableObject.FinishUpgradeNow();
		AnimationStart();
	}
	
	/// <summary>
	/// 레벨업 가능 사인을 숨김
	/// </summary>
	public void HideBgUpgradableSign()
	{
		_compBgUpgradableObject.HideBgUpgradableSign();
	}

	/// <summary>
	/// 업그레이드 가 가능할때 애니메이션을 켜준다.
	/// </summary>
	public void CheckBgUpgradableSign()
	{
		_compBgUpgradableObject.CheckBgUpgradableSign();
	}

	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy ()
	{
		// Plunder UI is torn down before the helper references are dropped. Destroying the object
		// before Init would throw here.
		_compBgPlunderableObject.DestroyBgPlunderable();
		
		_bgResource = null;
		_compBgDestructibleObject = null;
		_compBgInformableObject = null;
		_compBgPlunderableObject = null;
		_compBgUpgradableObject = null;
		base.OnDestroy ();
	}
}
