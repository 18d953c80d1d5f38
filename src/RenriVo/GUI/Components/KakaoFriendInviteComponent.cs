/*
 * Shows one invite candidate in the friends list and sends the invite. Init fills the name label
 * and profile image and marks the user as invited if the FriendsWindow's already-invited list
 * holds their id. Clicking the button sends an app request when the current integrated service is
 * Facebook. The reply either shows a failure message or leads to CompleteInviteFriend, which asks
 * the server to record the invite; the server's answer then updates the invite total, refreshes
 * the window and, on a bonus, the inbox. Init must run first, because _friendsWindow is assigned
 * only there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using Beebyte.Obfuscator;
using RenriVo.Manager.GameService;
using RenriVo.GUI.Windows;
using LocalizationSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.Hud;
using RenriVo.Base;

namespace RenriVo.GUI.Components
{
    /// <summary>
    /// 초대대상 친구 정보 클래스
    /// </summary>
    public class KakaoFriendInviteComponent : MonoBehaviour
    {
        /// <summary>
        /// 초대대상 친구 프로필 이미지
        /// </summary>
        public UITexture profileImage;

        /// <summary>
        /// 초대대상 친구 이름
        /// </summary>
        public UILabel nameLabel;

        /// <summary>
        /// 초대 시 보상 수치
        /// </summary>
        public UILabel inviteRewardLabel;

        /// <summary>
        /// 초대 시 보상 종류
        /// </summary>
        public GameObject inviteRewardObject;

        /// <summary>
        /// Assigned only in Init and used later in DidInviteFriend to refresh the invited ids, so
        /// callbacks depend on Init having run.
        /// </summary>
        private FriendsWindow _friendsWindow;
        private bool _invited;

        /// <summary>
        /// Starts as an empty object, so a null passed to Init still leaves InviteFriend with a
        /// non-null argument.
        /// </summary>
        private SocialUserInfo _userInfo = new SocialUserInfo();
        private IUserProfile _iUserProfile;
        /// <summary>
        /// Write-only; whatever is set here is passed straight to AppRequest, so it should be
        /// assigned before the invite button is clicked.
        /// </summary>
        public IUserProfile IUserProfile { set { _iUserProfile = value; } }

        private static readonly string _defaultProfileImagePath = "GUIImages/FriendIcon";

        /// <summary>
        /// 초대대상 친구 인디케이터를 초기화
        /// </summary>
        /// <param name="userInfo">초대대상 친구 데이터 정보</param>
        public void Init(SocialUserInfo userInfo)
        {
            _friendsWindow = WindowManager.instance.GetWindow<FriendsWindow>();

            // With a null userInfo, the labels and image are left as they were and only
            // SetInviteButton runs.
            if (userInfo != null) {
                _userInfo = userInfo;

                string name = userInfo.nickName;
                if (name == null) {
                    name = string.Empty;
                }
                // Characters matched by the shared regex become □ before the length check, so each
                // replaced character counts as one element.
                name = RenriVoUtility.regEx.Replace(name, "□");

                // Counts text elements rather than chars so a surrogate pair or combining sequence
                // is never cut in half. For example, a 15-element name becomes its first 12
                // elements plus "...", while a 12-element name is left unchanged.
                StringInfo stringInfo = new StringInfo(name);
                if (stringInfo.LengthInTextElements > 12) {
                    name = stringInfo.SubstringByTextElements(0, 12);
                    name += "...";
                }

                nameLabel.text = name;
                inviteRewardObject.SetActive(false);
                // The default icon is set first and stays unless the download below replaces it.
                profileImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(_defaultProfileImagePath);
                DownloadUtility.DownloadProfileImageToUITexture(profileImage, userInfo.profileImageUrl);

                if (_friendsWindow.alreadyInvitedUserIdList.ContainsKey(userInfo.userId)) {
                    _invited = true;
                }
            }
            SetInviteButton();
        }

        /// <summary>
        /// 초대하기 버튼을 누를경우 호출
        /// </summary>
        [SkipRename]
        private void OnClickInviteButton()
        {
            InviteFriend(_userInfo);
        }

        /// <summary>
        /// 친구 초대 요청
        /// </summary>
        /// <param name="arg">옵션 파라미터</param>
        private void InviteFriend(object arg)
        {
            // Closes the front popup, if any, before the platform request starts.
            if (PopupManager.instance.IsPopupActive()) {
                PopupManager.instance.Dequeue();
            }

            GameServiceManager.GameServiceType currentServiceType = GameServiceManager.instance.currentIntegratedServiceType;

            // Only the Facebook type has a case, so for any other integrated service the click
            // does nothing.
            switch (currentServiceType) {
                case GameServiceManager.GameServiceType.Facebook: {
                        GameServiceManager.instance.AppRequest(GameServiceManager.GameServiceType.Facebook, OnCompleteInviteFriend,
                            LocalizationTable.instance.GetString(LocalizationType.FacebookInvite_Desc), _iUserProfile, LocalizationTable.instance.GetString(LocalizationType.FacebookInvite_Title), string.Empty);
                    }
                    break;
            }
        }

        /// <summary>
        /// 친구 초대 완료 UI를 갱신할 때 호출
        /// </summary>
        /// <param name="success">성공 실패</param>
        /// <param name="type">게임 서비스 타입</param>
        private void OnCompleteInviteFriend(bool success, GameServiceManager.GameServiceType type)
        {
            if (success) {
                CompleteInviteFriend(type, success, string.Empty);
            } else {
                // The failure text is the localized message, a newline, then the service's last
                // error in brackets.
                string title = LocalizationTable.instance.GetString(LocalizationType.KakaoInvitePopup_FailTitle);
                string desc = LocalizationTable.instance.GetString(LocalizationType.SystemMessage_FacebookInviteFail) + "\n[" + GameServiceManager.instance.lastErrorMessage + "]";
                PopupManager.instance.ShowMessageOK(title, desc, null, BasePopup.PopupType.NORMAL);
            }
        }

        /// <summary>
        /// 친구 초대 프로세스를 유니티로 복귀 확인한 후 서버로 초대 요청할 때 호출
        /// </summary>
        /// <param name="type">게임 서비스 타입</param>
        /// <param name="result">성공/실패</param>
        /// <param name="error">에러 텍스트</param>
        public void CompleteInviteFriend(GameServiceManager.GameServiceType type, bool result, string error)
        {
            // On success the server call is chosen by type; a type that is neither Facebook nor
            // Line sends no server request but is still tracked below.
            if (result) {
                if (type == GameServiceManager.GameServiceType.Facebook) {
                    NetworkManager.instance.RequestFriendInviteFacebook(DidInviteFriend);
                } else if (type == GameServiceManager.GameServiceType.Line) {
                    NetworkManager.instance.RequestFriendInviteLine(DidInviteFriend);
                }

                // Tracking runs right away, before the server has answered.
                FiveRocksManager.instance.TrackInviteFriend(Main.instance.myPlayerDataManager.playerData.basicData.level, type);
            } else {
                OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
                args.titleText = LocalizationTable.instance.GetString(LocalizationType.KakaoInvitePopup_FailTitle);
                args.descText = error;
                args.buttonText = LocalizationTable.instance.GetString(LocalizationType.KakaoInvitePopup_Ok);
                // The popup's only button just dequeues the front popup through InviteFail.
                args.buttonClickHandler = this.InviteFail;
                args.buttonArg = null;
                PopupManager.instance.Enqueue<OneButtonPopup>(args);
            }
        }

        /// <summary>
        /// 서버로 친구 초대를 요청하고 초대 완료가 된 경우 호출
        /// </summary>
        /// <param name="errorType">오류 종류</param>
        /// <param name="dic">데이터</param>
        private void DidInviteFriend(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            // A server error or a null dictionary is dropped silently, with no message, refresh or
            // tracking.
            if (errorType == ServerErrorType.NO_ERROR && dic != null) {
                bool increaseInboxCount = false;
                string systemMessage = LocalizationTable.instance.GetString(LocalizationType.SystemMessage_FacebookInviteSuccess);

                // The local total is replaced by the server's "total_invite" value rather than
                // incremented.
                Main.instance.myPlayerDataManager.playerData.socialData.totalInviteCount = dic.GetInt("total_invite");

                // Only the presence of the "bonus" key matters; its value is never read.
                if (dic.ContainsKey("bonus")) {
                    systemMessage += " " + LocalizationTable.instance.GetString(LocalizationType.Facebook_InviteSuccessReward);
                    increaseInboxCount = true;
                }

                NguiController.instance.SystemMessage(systemMessage, 5f);
                _friendsWindow.RefreshInvitedUserId();

                InviteComplete(increaseInboxCount);

                // Runs after the total is overwritten, so it reports the server's updated count.
                FiveRocksManager.instance.TrackInviteFriendReward(Main.instance.myPlayerDataManager.playerData.basicData.level,
                    Main.instance.myPlayerDataManager.playerData.socialData.totalInviteCount);
            }
        }

        private void InviteComplete(bool increaseInboxCount)
        {
            if (increaseInboxCount) {
                // Adds one to the HUD inbox badge locally, then calls the inbox refresh handler
                // with a null argument.
                NguiController.instance.buildHud.GetComponent<BuildHud>().UpdateInboxCount(1);
                Main.instance.myPlayerDataManager.playerData.inboxData.OnServerInboxRefreshTimer(null);
            }
        }

        /// <summary>
        /// 초대 시 오류가 난 경우 호출
        /// </summary>
        /// <param name="arg">선택적 파라미터</param>
        private void InviteFail(object arg)
        {
            if (PopupManager.instance.IsPopupActive()) {
                PopupManager.instance.Dequeue();
            }
        }

        private void CheckInvitedList()
        {
        }

        private void SetInviteButton()
        {
        }

        /// <summary>
        /// 현재 화면을 닫음
        /// </summary>
        /// <param name="arg">선택적 파라미터</param>
        private void ClosePopup(object arg)
        {
            if (PopupManager.instance.IsPopupActive()) {
                PopupManager.instance.Dequeue();
            }
        }
    }
}
