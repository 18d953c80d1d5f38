/*
 * Shows the terms agreement step and reports the player's choice through a callback passed in
 * InitArguments. Init moves the window to z -1900 and remembers its original local position. It
 * also unchecks the agreement checkbox and enables the next button. Close puts the window back at
 * the remembered position. The next button calls back with true only when the box is checked;
 * otherwise it queues a system popup. OnAgree and OnDisagree call back directly with true or
 * false.
 */
namespace RenriVo.GUI.Windows {
  using BaseSystem;
  using LocalizationSystem;
  using Popup;
  using Controller;
  using UnityEngine;

  public class TermOfServiceAgreeWindow : BaseWindow {
    public delegate void NextButtonCallbackFunction(bool agree);

    public UIImageButton showDetailButton;
    public UILabel agreeLabel;
    public UICheckbox agreeCheckbox;
    public UIImageButton nextButton;
    public GameObject frame;
    NextButtonCallbackFunction _nextButtonCallback;
    /// <summary>
    /// Saved in Init and restored then zeroed in Close. A Close with no Init before it therefore
    /// moves the window to the local origin.
    /// </summary>
    Vector3 _originalLocalPosition = Vector3.zero;

    public class InitArguments {
      public NextButtonCallbackFunction nextButtonCallback;
    }

    public override void Init(object windowInitArg) {
      base.Init(windowInitArg);

      _originalLocalPosition = this.gameObject.transform.localPosition;
      // Only z is replaced; x and y stay as they were.
      var newLocalPosition = new Vector3(_originalLocalPosition.x, _originalLocalPosition.y, -1900);
      this.gameObject.transform.localPosition = newLocalPosition;

      nextButton.isEnabled = true;
      // With a null argument the callback from an earlier Init is kept, because the field is never
      // cleared.
      if (windowInitArg != null) {
        var args = windowInitArg as InitArguments;
        _nextButtonCallback = args.nextButtonCallback;
      }
      agreeCheckbox.isChecked = false;
      frame.SetActive(true);
    }

    public override void Close() {
      base.Close();

      this.gameObject.transform.localPosition = _originalLocalPosition;
      _originalLocalPosition = Vector3.zero;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void OnClickShowDetail() {
      var url = "https://talvotor.helpshift.com/a/renrivo/?s=term-of-service-and-privacy-policy&f=terms-of-service-and-privacy-policy";
      var title = "Term of Service and Privacy Policy";
      UnityPluginManager.instance.ShowWebview(url, title, string.Empty, string.Empty);
    }

    [Beebyte.Obfuscator.SkipRename]
    public void OnClickAgree(bool isCheck) {

    }

    [Beebyte.Obfuscator.SkipRename]
    public void OnClickNext() {
      if (agreeCheckbox.isChecked) {
        if (_nextButtonCallback != null) {
          _nextButtonCallback(true);
        }
      } else {
        var initArguments = new SystemOneButtonPopup.InitArguments();
        initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Title);
        initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
        initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.Terms_ServiceDescPopup);
        // The popup's only button just dequeues it, leaving the player on this window with the box
        // still unchecked.
        initArguments.buttonClickHandler = (object args) => {
          PopupManager.instance.Dequeue();
        };
        PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
      }
    }

    public void ShowAgreementWebViewForLine() {
    }

    [Beebyte.Obfuscator.SkipRename]
    public void OnAgree() {
      if (_nextButtonCallback != null) {
        _nextButtonCallback(true);
      }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void OnDisagree() {
      if (_nextButtonCallback != null) {
        _nextButtonCallback(false);
      }
    }
  }
}
