using System;
using System.Text;

using UnityEngine;
using RenriVo.Base;
using RenriVo.GUI.Hud;
using Player.Social;
using RenriVo.Controller;
using LocalizationSystem;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager.GameService;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using System.Globalization;

namespace RenriVo.GUI.Components
{
    /// <summary>
    /// 친구 정보 UI 객체
    /// </summary>
    public class KakaoFriendListComponent : MonoBehaviour
    {
        /// <summary>
        /// 친구 정보를 담고 있는 Object
        /// </summary>
        private FriendInfo _friendInfo;

        /// <summary>
        /// 우측에 포인팅 객체에 대한 상자
        /// </summary>
        public GameObject infoButton;

        /// <summary>
        /// 플레이어 이미지
        /// </summary>
        public UITexture profileImage;

        /// <summary>
        /// 플레이어 레벨
        /// </summary>
        public UILabel levelLabel;

        /// <summary>
        /// 친구 추가 버튼
        /// </summary>
        public GameObject friendAddBtn;

        /// <summary>
        /// 자원 생산 버튼
        /// </summary>
        public GameObject boostingGoldBtn;

        /// <summary>
        /// 넥타르 생산 버튼
        /// </summary>
        public GameObject boostingNectarBtn;

        /// <summary>
        /// 자원 생산 정보 박스
        /// </summary>
        public GameObject boostingInfo;

        /// <summary>
        /// 남은 시간 레이블
        /// </summary>
        public UILabel remainedTimeLabel;

        /// <summary>
        /// 플레이어 닉네임
        /// </summary>
        public UILabel nicknameLabel;

        /// <summary>
        /// 플레이어 길드 이름
        /// </summary>
        public UILabel guildnameLabel;

        /// <summary>
        /// 플레이어 길드 문장
        /// </summary>
        public UITexture guildSymbol;

        /// <summary>
        /// 플레이어 보유 트로피 개수
        /// </summary>
        public UILabel trophyLabel;

        /// <summary>
        /// 플레이어 생산 골드 량
        /// </summary>
        public UILabel goldLabel;

        /// <summary>
        /// 플레이어 생산 넥타르 량
        /// </summary>
        public UILabel nectarLabel;

        /// <summary>
        /// 생산 시작 시간
        /// </summary>
        private long _boostingTime = 0;

        /// <summary>
        /// Resource path of the placeholder icon shown while the profile picture downloads.
        /// </summary>
        private static readonly string _defaultProfileImagePath = "GUIImages/FriendIcon";

        /// <summary>
        /// 친구 인디케이터 객체가 사라질 경우 호출
        /// </summary>
        void OnDestroy()
        {
            // Both destroy and disable stop the one-second timer, so CheckTime never runs on a
            // hidden or dead entry.
            CancelInvoke("CheckTime");
        }

        /// <summary>
        /// 친구 인디케이터 객체가 비활성화될 경우 호출
        /// </summary>
        void OnDisable()
        {
            CancelInvoke("CheckTime");
        }

        /// <summary>
        /// 초기화 함수
        /// </summary>
        /// <param name="info">친구 정보</param>
        public void Init(FriendInfo info)
        {
            _friendInfo = info;
            // Boost buttons start hidden; only CheckTime shows them once the boost window has run
            // out.
            boostingGoldBtn.SetActive(false);
            boostingNectarBtn.SetActive(false);

            bool isRequestedAlready = Main.instance.myPlayerDataManager.isAlreadyRequestFriend(_friendInfo.uid);
            bool isFriend = Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(_friendInfo.uid);

            // The add button is hidden both for existing friends and for requests already sent, so
            // a second request cannot be made from this entry.
            friendAddBtn.SetActive(!isRequestedAlready && !isFriend);

            profileImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(_defaultProfileImagePath);
            DownloadUtility.DownloadProfileImageToUITexture(profileImage, _friendInfo.socialUserInfo.profileImageUrl);

            string fixedName = _friendInfo.nick;
            // The game nickname is cut by chars, not text elements, at 6: "Dragonlord" becomes
            // "Dragon...".
            if (fixedName.Length > 6) {
                fixedName = fixedName.Substring(0, 6);
                fixedName += "...";
            }

            string socialName = _friendInfo.socialUserInfo.nickName;
            if (socialName == null) {
                socialName = string.Empty;
            }
            socialName = RenriVoUtility.regEx.Replace(socialName, "□");

            StringInfo stringInfo = new StringInfo(socialName);
            // The social name allows 8 text elements, fewer than the invite list's 12, since it
            // shares a label with the game nickname.
            if (stringInfo.LengthInTextElements > 8) {
                socialName = stringInfo.SubstringByTextElements(0, 8);
                socialName += "...";
            }
            nicknameLabel.text = string.Format("{0}({1})", fixedName, socialName);
            levelLabel.text = info.level.ToString();

            goldLabel.text = _friendInfo.resourceGold.ToString();
            nectarLabel.text = _friendInfo.resourceNectar.ToString();
            trophyLabel.text = _friendInfo.trophy.ToString();
            _boostingTime = _friendInfo.boostingTime;

            // A guild uid of zero or less means no guild, and the helper fills in the no-guild
            // symbol and label.
            if (info.guildUid > 0) {
                guildnameLabel.text = info.guildName;
                Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, info.guildTextureId);
            } else {
                Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
            }

            // The info button is moved to sit right after the nickname text, so its x depends on
            // the label's scale and drawn width; it must run after the text is set.
            float itemWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
            float posX = nicknameLabel.transform.localPosition.x + itemWidth + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;

            infoButton.transform.localPosition = new Vector3(posX, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
        }

        /// <summary>
        /// 주기적으로 자원 생산 완료 시간을 체크하고 이에 따른 버튼 활성 여부를 UI 갱신
        /// </summary>
        private void CheckTime()
        {
            // Remaining seconds equal the limit minus the time since the boost started; with a
            // limit of 3600 and 600 seconds passed, 3000 remain. Zero still counts as running.
            long remainSecondsBoosting = ConfigDataTable.instance.boostingLimitTime - JWWW.instance.serverTimestamp.GetDuration(_boostingTime);
            if (remainSecondsBoosting >= 0) {
                // Each active flag is checked before SetActive so unchanged objects are not
                // toggled every second.
                if (boostingGoldBtn.activeSelf) {
                    boostingGoldBtn.SetActive(false);
                }

                if (boostingNectarBtn.activeSelf) {
                    boostingNectarBtn.SetActive(false);
                }

                if (boostingInfo.activeSelf == false) {
                    boostingInfo.SetActive(true);
                }

                remainedTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainSecondsBoosting, false);

            } else {
                if (boostingGoldBtn.activeSelf == false) {
                    boostingGoldBtn.SetActive(true);
                }
                if (boostingNectarBtn.activeSelf == false) {
                    boostingNectarBtn.SetActive(true);
                }
                if (boostingInfo.activeSelf) {
                    boostingInfo.SetActive(false);
                }

                // Once the boost expires the buttons show and the timer stops; it starts again
                // only through SetBoostingTime.
                CancelInvoke("CheckTime");
            }
        }

        /// <summary>
        /// 생산 시작 시간에 대한 정보 설정
        /// </summary>
        private void SetBoostingTime()
        {
            // Both the shared friend record and the local copy are stamped, so a rebuilt entry
            // shows the same countdown.
            _friendInfo.boostingTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            _boostingTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            Main.instance.myPlayerDataManager.playerData.socialData.isSocialConnecting = true;
            // A zero delay makes the first tick run at once, so the countdown shows without
            // waiting a second.
            InvokeRepeating("CheckTime", 0, 1);
        }

        /// <summary>
        /// 친구 추가 버튼을 누를 경우 호출
        /// </summary>
        [SkipRename]
        private void OnClickFriendAdd()
        {
            TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
            args.titleText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSendTitle);
            args.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSendDesc), _friendInfo.nick);
            args.resourceType = BasePopup.ResourceType.NONE;
            args.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            // The confirm popup is closed before the request is sent, so the result popup queued
            // by DidFriendRequest is not the one dequeued here.
            args.firstButtonClickHandler = (arg) => {
                DequeuePopup(null);
                NetworkManager.instance.RequestFriendRequest(_friendInfo.uid, DidFriendRequest);
            };
            args.firstButtonArg = null;
            args.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            args.secondButtonClickHandler = DequeuePopup;
            args.secondButtonArg = null;
            PopupManager.instance.Enqueue<TwoButtonPopup>(args);
        }

        /// <summary>
        /// 서버로 친구 요청을 한 경우 호출
        /// </summary>
        /// <param name="errorType">오류 종류</param>
        /// <param name="data">오브젝트 데이터</param>
        public void DidFriendRequest(ServerErrorType errorType, object data)
        {
            // On failure only a system message is shown and the uid is not added to the requested
            // list.
            if (errorType != ServerErrorType.NO_ERROR) {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }

            // Recording the uid here makes the add button hide when the list is rebuilt.
            Main.instance.myPlayerDataManager.AddRequestFriendList(_friendInfo.uid);

            OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
            args.titleText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSentTitle);
            args.descText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSentDesc);
            args.resourceType = BasePopup.ResourceType.NONE;
            args.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            args.buttonClickHandler = ClosePopupAndRefreshList;
            // Both the button and the close box refresh, so the list updates however the popup is
            // dismissed.
            args.closeButtonClilckHandler = ClosePopupAndRefreshList;

            PopupManager.instance.Enqueue<OneButtonPopup>(args);
        }

        /// <summary>
        /// 요청 성공에 대한 팝업을 닫고 갱신할 경우 호출
        /// </summary>
        /// <param name="arg">옵션 파라미터</param>
        private void ClosePopupAndRefreshList(object arg)
        {
            // The list is only refreshed when the friends window is the current one; the popup is
            // dequeued either way.
            bool isFriendsWindow = (WindowManager.instance.curWindow is FriendsWindow);
            if (isFriendsWindow) {
                FriendsWindow window = WindowManager.instance.GetWindow<FriendsWindow>();
                window.needRefresh = true;
                window.RefreshLastOpenedTab();
            }
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// 팝업을 닫을 경우 호출
        /// </summary>
        /// <param name="arg">옵션 파라미터</param>
        private void DequeuePopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// 자원 생산 요청이 완료된 경우 호출
        /// </summary>
        /// <param name="errorType">오류 종류</param>
        /// <param name="data">데이터</param>
        private void DidOnClickProduceGoldNectar(ServerErrorType errorType, System.Object data)
        {
            // Assumes the payload is a boxed bool; the error type is not checked first.
            bool success = (bool)data;
            if (success) {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_BoostingMessage), 5f);

                SetBoostingTime();
                Main.instance.myPlayerDataManager.playerData.socialData.ResetsocialResourceReceivedTime();
                Main.instance.myPlayerDataManager.playerData.socialData.CreateSocialFreindEffect(Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.compBgObject.transform, false);

                Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("boost_socialResource", 1);

                // Both the player's own count and the total count go up by one per successful
                // boost.
                ++Main.instance.myPlayerDataManager.playerData.socialData.mySocialBoostingCount;
                ++Main.instance.myPlayerDataManager.playerData.socialData.totalSocialBoostingCount;
            }
        }

        /// <summary>
        /// 친선전 버튼을 누를 경우 호출
        /// </summary>
        [SkipRename]
        private void OnClickFriendlyMatch()
        {
        }

        /// <summary>
        /// 왕국 탐색 버튼을 누를 경우 호출
        /// </summary>
        /// <param name="arg">파라미터</param>
        [SkipRename]
        private void OnClickVisitButtonInPopup(object arg)
        {
            // The uid is boxed as a long in OnClickInfoButton, and the cast here must match it.
            StartCoroutine(Main.instance.buildController.OnClickFriendVisit((long)arg));
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// 유저 정보 보기를 누를 경우 호출
        /// </summary>
        [SkipRename]
        private void OnClickInfoButton()
        {
            UserInfoPopup.InitArguments args = new UserInfoPopup.InitArguments();
            args.visitUserButtonClickHandler = this.OnClickVisitButtonInPopup;
            // Stored as object and unboxed as long in the visit handler.
            args.visitButtonArg = _friendInfo.uid;
            PopupManager.instance.Enqueue<UserInfoPopup>(args);
        }

        /// <summary>
        /// 팝업 화면을 닫고 이전 객체에 따라서 필요하면 데이터를 갱신
        /// </summary>
        /// <param name="needRefreshWindow">이전 정보를 다시 질의할 때 호출</param>
        private void CloseCurrentPopup(object needRefreshWindow)
        {
            PopupManager.instance.Dequeue();

            // The argument must be a boxed bool; true makes the friends window query its data
            // again.
            if ((bool)needRefreshWindow) {
                FriendsWindow window = WindowManager.instance.GetWindow<FriendsWindow>();
                window.needRefresh = true;
                window.RefreshLastOpenedTab();
            }
        }
    }
}
