using UnityEngine;
using RenriVo.Base;
using LocalizationSystem;

/// <summary>
/// Nickname entry window that switches between input, confirm and error popups; only one is meant
/// to be visible at a time.
/// </summary>
public class NicknameAskWindow : BaseWindow
{
    // Event Handler
	public delegate void SubmitButtonClickedDelegate(object arg);
	public event SubmitButtonClickedDelegate buttonClickedHandler;

    public delegate void ConfirmButtonClickedDelegate(object arg);
    public event ConfirmButtonClickedDelegate confirmButtonHandler;
    
    // Components
    public UIInput nicknameInput;
    public GameObject nicknameInputPopup;
    
    public GameObject nicknameConfirmPopup;
    
    public GameObject nicknameErrorPopup;
    public UILabel nicknameErrorDescLabel;
    
    public GameObject imageForBeforeNameRegistration;
    public GameObject imageForNameRegistrationSuccess;

    // Called in WindowManager.cs 
    public override void Init(object windowInitArg)
    {
        // Parent Init
        base.Init(windowInitArg);
        
        // MEMO: NicknameAskWindow prefab 설정이 중앙이 아닌 쪽을 표시하는 이슈 있었다.
        // 중간으로 본시 시켜주는 조취.
        transform.localPosition = new Vector3(0, 0, -1000);
        
        // The init argument must be the submit delegate; any other non-null type throws here. When
        // it is null, setup stops and the popups keep their previous state.
        buttonClickedHandler = (SubmitButtonClickedDelegate)windowInitArg;
        
        if (buttonClickedHandler == null) 
        {    
            return;
        }
        
        //초기 로딩시 입력칸 Popup을 항상 보여야 함.
        if (nicknameInputPopup != null && !nicknameInputPopup.activeSelf)
        {
            nicknameInputPopup.SetActive(true);   
        }
        // 초기 로딩시 입력칸을 지워준다. (이전 윈도우에서 입력칸 정보를 유지함)
        nicknameInput.label.text = LocalizationTable.instance.GetString(LocalizationType.NicknameAskWindow_InputMsg);
        
        //ConfirmPopup을 숨겨야 함.
        CloseNicknameConfirmPopup();
        
        //ErrorPopup을 숨겨야 함
        CloseNicknameErrorPopup();

        //초기보여줘야 하는 - 닉네임을 컨펌하기 전의 이미지
        SetImageForBeforeNicknameRegistration(true);
        
        //보여주지 말아야 하는 - 닉네임 등록과 보상 이미지?
        SetImageForNicknameRegistrationSuccess(false);
    }

    // Called in WindowManager.cs
    public override void Close()
    {
        // Parent Close
        base.Close();
        
        // Clears the text so the next Init starts from the placeholder message.
        this.nicknameInput.text = null;
    }
    
    public void OpenNicknameConfirmPopup(ConfirmButtonClickedDelegate callback)
    {
        //닉네임을 컨펌하기 전의 이미지를 숨겨야 함.
        SetImageForBeforeNicknameRegistration(false);
        
        //닉네임 등록과 보상 이미지 보여줘야 함
        SetImageForNicknameRegistrationSuccess(true);
        
        //입력칸 Popup을 숨겨야 함
        CloseNicknameInputPopup();
        
        //ErrorPopup을 숨겨야 함
        CloseNicknameErrorPopup();
        
        //ConfirmPopup을 보여줘야 함
        if (nicknameConfirmPopup != null && !nicknameConfirmPopup.activeSelf)
        {
            nicknameConfirmPopup.SetActive(true);
            // The callback is stored only when the popup was hidden; while it is already open, a
            // second call keeps the first callback.
            this.confirmButtonHandler = callback;
        }
        
        // Refreshes the panel so NGUI redraws right away after several children were toggled.
        GetComponent<UIPanel>().Refresh();
    }
    
    public void OpenNicknameErrorPopup(ServerErrorType type, string banwords = null)
    {
        //ErrorPopup 설명을 설정
        if (banwords != null && banwords.Length > 0)
        {
            SetErrorDescriptionWithBanWord(banwords);
        }
        else
        {
            SetErrorDescriptionLabel(type);
        }
        
        //입력칸 Popup을 숨겨야 함
        CloseNicknameInputPopup();
        
        //ConfirmPopup을 숨겨야 함.
        CloseNicknameConfirmPopup();
        
        //ErrorPopup을 보여줘야 함
        if (nicknameErrorPopup != null && !nicknameErrorPopup.activeSelf)
        {
            nicknameErrorPopup.SetActive(true);
        }
        
        GetComponent<UIPanel>().Refresh();
    }
    
    private void SetErrorDescriptionLabel(ServerErrorType type)
    {
        this.nicknameErrorDescLabel.text = NetworkManager.instance.GetErrorMessage(type);
    }

    private void SetErrorDescriptionWithBanWord(string banWord)
    {
        this.nicknameErrorDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.NicknameAskWindow_BanWordError), banWord);
    }

    private void CloseNicknameInputPopup()
    {
        if (nicknameInputPopup != null)
        {
            nicknameInputPopup.SetActive(false);   
        }
    }
    
    private void CloseNicknameErrorPopup()
    {
        if (nicknameErrorPopup != null)
        {
            nicknameErrorPopup.SetActive(false);
        }
    }
    
    private void CloseNicknameConfirmPopup()
    {
        if (nicknameConfirmPopup != null)
        {
            nicknameConfirmPopup.SetActive(false);
        }
    }

    private void OnClickSubmitButton()
    {
        if (buttonClickedHandler != null)
        {
            // The nickname is passed through RenriVoUtility.regEx with every match removed before
            // it reaches the handler; an empty result is still passed on.
            string removeBlankString = RenriVoUtility.regEx.Replace(this.nicknameInput.text, string.Empty);
            buttonClickedHandler(removeBlankString);
        }
    }
    
    private void OnClickNicknameConfirmButton()
    {
        if (confirmButtonHandler != null)
        {
            // The confirm handler always receives null; the nickname was already passed at submit.
            confirmButtonHandler(null);
        }
    }
    
    /// <summary>
    /// Returns from the error popup to input; the confirm popup is hidden as well in case it was
    /// open.
    /// </summary>
    private void OnClickNicknameErrorButton()
    {
        // ErrorPopup을 숨겨야 함
        CloseNicknameErrorPopup();
        
        //ConfirmPopup을 숨겨야 함.
        CloseNicknameConfirmPopup();
        
        // 입력칸 Popup을 보여줘야 함.
        if (nicknameInputPopup != null && !nicknameInputPopup.activeSelf)
        {
            nicknameInputPopup.SetActive(true);
        }
        
        GetComponent<UIPanel>().Refresh();
    }
    
    private void SetImageForBeforeNicknameRegistration(bool isActive)
    {
        if (imageForBeforeNameRegistration != null)
        {
            imageForBeforeNameRegistration.SetActive(isActive);
        }
    }
    
    private void SetImageForNicknameRegistrationSuccess(bool isActive)
    {
        if (imageForNameRegistrationSuccess != null)
        {
            imageForNameRegistrationSuccess.SetActive(isActive);
        }
    }
}
