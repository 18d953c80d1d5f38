/*
 * One guild member row in a selection list, with level, shortened name, guild role and a checkbox
 * whose state is the visibility of the check image. Toggling is gated by an optional handler. The
 * info button opens a user popup whose visit action starts a visit to that user.
 */
using Player.Guild;
using UnityEngine;

public class GuildWarSelectedUserComponent : MonoBehaviour {
  public delegate bool OnClickCheckboxHandler(bool isChecked);
    
  public UILabel rankLabel;
  public UILabel levelLabel;
  public UILabel nameLabel;
  public UILabel positionLabel;
  public UIImageButton imageButton;
  public GameObject checkingObjectImage;
  public OnClickCheckboxHandler onClickCheckboxHandler = null;

  private GuildUserInfo _guildUserInfo;

  public bool isChecked {
    get { return checkingObjectImage.activeSelf; }
    set { checkingObjectImage.SetActive(value); }
  }

  #region Public
  public void Init(GuildUserInfo info) {
    _guildUserInfo = info;
    // For the player's own row, the level comes from live player data rather than from the passed
    // info.
    if (info.uid == Main.instance.myPlayerDataManager.playerData.userId) {
      levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();
    }
    else {
      levelLabel.text = info.level.ToString();
    }

    rankLabel.text = string.Empty;
    // Names of 8 or more characters are shown cut to 8 plus "..."; the shared info object
    // keeps the full nickname.
    string displayName = _guildUserInfo.nickName;
    if (displayName.Length >= 8) {      
      displayName = displayName.Substring(0, 8) + "...";
    }
    nameLabel.text = displayName;
    positionLabel.text = _guildUserInfo.guildStatus;
  }

  public void OnClickCheckBox() {
    // The handler receives the proposed new state, and the box flips only if it returns true; with
    // no handler set, the box never changes.
    if (onClickCheckboxHandler != null && onClickCheckboxHandler(!isChecked)) {
      isChecked = !isChecked;
    }
  }

  /// <summary>
  /// The popup passes back the uid boxed as an object. The handler cancels any pending "CheckTime"
  /// invoke, starts the visit coroutine and dequeues the popup.
  /// </summary>
  private void OnClickVisitButtonInPopup(object arg) {
    CancelInvoke("CheckTime");
    StartCoroutine(Main.instance.currentController.OnClickFriendVisit((long)arg));
    PopupManager.instance.Dequeue();
  }

  private void OnClickInfoButton() {
    UserInfoPopup.InitArguments arg = new UserInfoPopup.InitArguments();
    arg.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
    arg.visitButtonArg = _guildUserInfo.uid;
    PopupManager.instance.Enqueue<UserInfoPopup>(arg);
  }

  public GuildUserInfo GetGuildUserInfo() {
    return _guildUserInfo;
  }
  #endregion
}
