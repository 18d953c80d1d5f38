using Player.Bg;
using UnityEngine;
using LocalizationSystem;

/// <summary>
/// 공지 게시판 인터페이스를 구현하는 식별 컴포넌트
/// </summary>
public sealed class CompBgNoticeBoard : CompBgExternalObject
{
	/// <summary>
	/// 공지 게시판 객체
	/// </summary>
	private BgNoticeBoard _bgNoticeBoard = null;
	
    /// <summary>
    /// Unlike the other components, the field is set after base.Init, so base.Init must not call
    /// overrides that need _bgNoticeBoard.
    /// </summary>
    public override void Init (BgObject bgObject)
    {
        base.Init (bgObject);

		_bgNoticeBoard = bgObject as BgNoticeBoard;
    }
	
	/// <summary>
	/// 터치 이벤트를 실행한다.
	/// </summary>
	public override void RunTouchAction()
	{
		base.RunTouchAction();
		// The touch puts the board into move mode in the build controller, after the base action.
		Main.instance.buildController.EnterMoveMode(_bgNoticeBoard);
	}

	/// <summary>
	/// 정보 UI를 갱신한다.
	/// </summary>
	/// <returns>
	/// 인포메이션 아이콘이 활성화 되면 true를 리턴한다.
	/// </returns>
	protected override bool UpdateInformationUi ()
	{
		if(base.UpdateInformationUi () == false)
		{
			return false;
		}
		

		// The icon is requested only when some daily mission is complete.
		if(Main.instance.myPlayerDataManager.playerData.dailyMissionData.isCompleteAny == true)
		{
			infoUiType = InfoUiType.INFORMATION_ICON;
		}
		
		return true;
	}
	
	/// <summary>
	/// 정보 UI를 활성화 한다.
	/// </summary>
	/// <returns>
	/// 특정 정보UI가 활성화 상태이면 true를 리턴한다.
	/// </returns>
	public override bool ActivateInformationUi ()
	{
		if(base.ActivateInformationUi () == false)
		{
			return false;
		}

		if(infoUiType == InfoUiType.INFORMATION_ICON)
		{
			if(_informationIcon == null)
			{
				_informationIcon = NguiController.instance.GetInfomationIcon(_bgNoticeBoard.id); 
				_informationIcon.Activate(true);
			}
			// The text is set on every call, not only when the icon is created.
			_informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.DailyMissionWindow_MissionComplete));
            NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);
            return false;
        } 

		return true;
	}
	
    
	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
	protected override void OnDestroy()
	{
		_bgNoticeBoard = null;

		base.OnDestroy();
	}
}
