using Player;
using Player.Bg;
using UnityEngine;

/// <summary>
/// 포토고양이 인터페이스를 구현한 컴포넌트이다.
/// </summary>
public sealed class CompBgPhotoStudio : CompBgExternalObject 
{
	/// <summary>
	/// 포토고양이 객체
	/// </summary>
	private BgPhotoStudio _bgPhotoStudio = null;
	
	/// <summary>
	/// 초기화한다.
	/// </summary>
	/// <param name='bgObject'>
	/// 포토고양이 객체<see cref="Player.Bg.Bg"/>
	/// </param>
	public override void Init (BgObject bgObject)
	{
		_bgPhotoStudio = bgObject as BgPhotoStudio;
		base.Init (bgObject);
		// The touch is routed through ScreenShot, which acts only in build mode.
		OnTouchAction = ScreenShot;
	}
	
	public void ScreenShot()
	{	
		if(Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			if (Settings.instance.sound && AudioController.IsValidAudioID("BgUpgrade")) 
			{
				AudioController.Play("BgUpgrade");
			}
			Main.instance.buildController.EnterMoveMode(_bgPhotoStudio);
		}
	}

	/// <summary>
	/// 정보 UI를 갱신한다.
	/// </summary>
	/// <returns>
	/// 인포메이션 아이콘이 활성화 되면 true를 리턴한다.
	/// </returns>
	protected override bool UpdateInformationUi ()
	{
		// Skips the base checks entirely, so the button is shown regardless of HP or upgrade
		// state. Update calls this only in build mode.
		infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;
		return true;
	}
	    
	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy()
	{
		_bgPhotoStudio = null;
		base.OnDestroy();
	}
}
