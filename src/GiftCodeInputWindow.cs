using UnityEngine;
using Player.Inbox;

/// <summary>
/// Only one of the input, confirm and error popups is meant to be active at a time; each Open
/// method closes the other two.
/// </summary>
public class GiftCodeInputWindow : BaseWindow
{

  //! 선물보내기 입력 컨트롤러
  public UIInput    giftcodeInput;      
  //! 선물보내기 입력 팝업
  public GameObject giftcodeInputPopup;  
  //! 선물보내기 완료확인 팝업 
  public GameObject giftcodeConfirmPopup;  
  //! 선물보내기 에러 팝업
  public GameObject giftcodeErrorPopup;   
  //! 에러 텍스트
  public UILabel    giftcodeErrorDesc;
  //! 선물보내기 완료 텍스트
  public UILabel    giftcodeConfirmDesc;   

  public override void Init(object windowInitArg)
  {
    base.Init(windowInitArg);
    OpenGiftCodeInputPopup();
  }

  public override void Close()
  {
    base.Close();
    // 텍스트 인풋지워주고
    giftcodeInput.text = null;
  }
  /// <summary>
  /// 선물보내기 입력 창 오픈
  /// </summary>
  public void OpenGiftCodeInputPopup()
  {
    giftcodeInput.defaultText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GiftCodeInputwindow_DefaultInputText); ;
    // 텍스트 인풋 초기화해주고 
    giftcodeInput.text = string.Empty;

    // 선물코드 입력 팝업 오픈
    if (giftcodeInputPopup != null && !giftcodeInputPopup.activeSelf)
    {
      giftcodeInputPopup.SetActive(true);
    }
    CloseGiftCodeConfirmPopup();
    CloseGiftCodeErrorPopup();
    GetComponent<UIPanel>().Refresh();
  }
  /// <summary>
  /// 선물보내기 완료에 대한 확인창 오픈
  /// 확인창 오픈 후, 우편함 정보를 다시 받아오고 빌드허드의 선물함 알림을 다시 체크하게 한다.
  /// (화면 밖에서 우편함 정보가 바뀔 수 있기 때문)
  /// </summary>
  public void OpenGiftCodeConfirmPopup()
  {
    CloseGiftCodeInputPopup();
    CloseGiftCodeErrorPopup();
    if (giftcodeConfirmPopup != null && !giftcodeConfirmPopup.activeSelf)
    {
      // The text is set only when the popup was inactive, so a popup that is already open keeps
      // its current text.
      giftcodeConfirmDesc.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GiftCodeInputwindow_ConfirmMessage);
      giftcodeConfirmPopup.SetActive(true);
    }

    // 완료후에는 우편함 재정보를 받아온다.
    Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData, true);
    GetComponent<UIPanel>().Refresh();
  }
  /// <summary>
  /// 선물보내기 에러에 대한 확인창 오픈
  /// </summary>
  public void OpenGiftCodeErrorPopup(string errorText)
  {
    CloseGiftCodeInputPopup();
    CloseGiftCodeConfirmPopup();
    if (giftcodeErrorPopup != null && !giftcodeErrorPopup.activeSelf)
    {
      // While the error popup is already open, a new error does not replace the text shown.
      giftcodeErrorDesc.text = errorText;
      giftcodeErrorPopup.SetActive(true);
    }
    GetComponent<UIPanel>().Refresh();
  }

  void OnRefreshServerInboxData()
  {
    NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
  }

  void CloseGiftCodeInputPopup()
  {
    if (giftcodeInputPopup != null)
    {
      giftcodeInputPopup.SetActive(false);
    }
  }

  void CloseGiftCodeErrorPopup()
  {
    if (giftcodeErrorPopup != null)
    {
      giftcodeErrorPopup.SetActive(false);
    }
  }

  void CloseGiftCodeConfirmPopup()
  {
    if (giftcodeConfirmPopup != null)
    {
      giftcodeConfirmPopup.SetActive(false);
    }    
  }
  /// <summary>
  /// 선물보내기 입력창에서 전송버튼 누름
  /// </summary>
  void OnClickSubmitButton()
  {
    // 코드 입력부분이 없다면 에러 입니다.
    // 입력된 값이 12자보다 작다면 에러 입니다.
    string code = giftcodeInput.text;
    // Null or empty input and anything under 12 characters is rejected locally without a server
    // call; a 12-character code passes.
    if (string.IsNullOrEmpty(code) || code.Length < 12)
    {
      OpenGiftCodeErrorPopup(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GiftCodeInputwindow_LengthError));
      return;
    }
    // The code is sent lower-cased, so codes typed in upper or mixed case are treated the same as
    // lower case.
    NetworkManager.instance.RequestGiftCodeUse(code.ToLower(), DidOnClickSubmitButton);
  }

  void DidOnClickSubmitButton(ServerErrorType errorType, object param)
  {
    if (errorType != ServerErrorType.NONE)
    {
      // Any result other than NONE counts as a failure, and the server's message for that error
      // type is shown instead of the local length message.
      OpenGiftCodeErrorPopup(NetworkManager.instance.GetErrorMessage(errorType));
      return;
    }

    OpenGiftCodeConfirmPopup();
  }
  /// <summary>
  /// 완료팝업함에서 확인버튼 누름
  /// </summary>
  void OnClickGiftCodeConfirmButton()
  {
    // Confirming returns to a cleared input popup so another code can be entered.
    OpenGiftCodeInputPopup();
  }
  /// <summary>
  /// 에러팝업창에서 확인버튼 누름
  /// </summary>
  void OnClickGiftCodeErrorButton()
  {
    OpenGiftCodeInputPopup();
  }
  /// <summary>
  /// 선물보내기 입력창에서 닫기 버튼 누름(윈도우 닫힘)
  /// </summary>
  void OnClickCloseButton()
  {
    WindowManager.instance.PopWindow(null);
  }
}
