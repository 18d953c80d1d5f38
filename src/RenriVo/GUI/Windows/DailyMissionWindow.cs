/*
 * Shows the player's daily missions, a progress bar of rewarded against total missions, a
 * countdown to the next reset and a reset button whose look depends on VIP state. Init caches the
 * refresh time, sets the reset button and starts a coroutine that builds one component per
 * mission. Update refreshes the countdown at most once per second of server time. When the
 * countdown runs out it pushes the refresh time forward one day and rebuilds through
 * ResetDailyMissionWindow, the same path a server-confirmed manual reset takes. Reward claims go
 * through OnClickReceiveRewardButton, which admits one request at a time and remembers the
 * component. ResponseDailyMissionReward then updates that component, adds inbox items and may
 * grant an all-clear gem bonus.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player.DailyMission;
using Player.Inbox;
using System;
using System.Collections;
using System.Collections.Generic;
using Player.Vip;

namespace RenriVo.GUI.Windows
{
    public class DailyMissionWindow : BaseWindow
    {
        /// <summary>
        /// Reset button states chosen by _GetResetButtonMode and drawn by _SetResetButtonMode.
        /// </summary>
        [Beebyte.Obfuscator.SkipAttribute]
        public enum E_ResetButtonMode
        {
            VIP3_Working = 0,
            VIP3_NotWorking = 1,
            Not_VIP3 = 2,
        }

        public UIDraggablePanel draggablePanel;

        public UIGrid componentGrid;

        public UnityEngine.GameObject dailyMissionComponentPrefab;

        public UnityEngine.GameObject resetButtonGo;

        public UISlider progressSlider;

        public UILabel processLabel;

        public UILabel timeLeftLabel;

        public UISprite resetButton_LockImage;

        /// <summary>
        /// Next reset time, compared against the server timestamp; one day is added as 86400000, so
        /// the values are in milliseconds.
        /// </summary>
        private long _refreshTime;

        /// <summary>
        /// Component whose reward request is in flight, read back by ResponseDailyMissionReward.
        /// </summary>
        private DailyMissionComponent _currDailyMissionComponent;

        /// <summary>
        /// Gate that stops a second reward request until the response to the first one arrives.
        /// </summary>
        private bool _isReceiveRewardAllowed;

        /// <summary>
        /// Server time of the last countdown update; it starts at zero, so the first Update always
        /// refreshes the label.
        /// </summary>
        private long _svrTime_RemainResetTime_Old;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            // Cached copy; after Init only UpdateRemainResetTime changes it.
            this._refreshTime = dailyMissionData.localRefreshTime;
            this.ApplyResetButtonMode();
            this._isReceiveRewardAllowed = true;
            this._currDailyMissionComponent = null;
            NetworkManager.instance.SyncActionLogData(null, true, false, true);
            // Components are built in a coroutine so grid layout can wait a frame.
            base.StartCoroutine(this.CreateDailyMissionComponent());
        }

        public override void Close()
        {
            base.Close();
            // Destroys the mission components after the base close.
            RenriVoUtility.DeleteChildObject(this.componentGrid.gameObject, false);
        }

        /// <summary>
        /// Creates one component per mission item under the grid and sets the progress bar, then
        /// calls Reposition on the next frame instead of the frame the children were made.
        /// </summary>
        public IEnumerator CreateDailyMissionComponent()
        {
            var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            foreach (DailyMissionItem dailyMissionItem in dailyMissionData.dailyMissionItemList.Values)
            {
                DailyMissionComponent.CreateDailyMissionComponent(dailyMissionItem, this.dailyMissionComponentPrefab, this.componentGrid.transform);
            }
            this.ApplyDoneProgress();
            yield return null;
            this.componentGrid.Reposition();
            yield break;
        }

        public void UpdateDoneCount()
        {
            var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            // Updates progress only when missions exist; with an empty list the bar keeps whatever
            // it last showed.
            if (dailyMissionData.dailyMissionItemList.Count > 0)
            {
                this.ApplyDoneProgress();
            }
        }

        /// <summary>
        /// Order matters: old components are removed and the data refreshed before the button,
        /// progress and rebuilt list are read, so each of them shows the refreshed data.
        /// </summary>
        public void ResetDailyMissionWindow()
        {
            var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            RenriVoUtility.DeleteChildObject(this.componentGrid.gameObject, false);
            dailyMissionData.RefreshDailyMissionData();
            this.ApplyResetButtonMode();
            // Scrolls the panel back to its start so the rebuilt list is shown from the top.
            this.draggablePanel.SetDragAmount(0f, 0f, false);
            this.UpdateDoneCount();
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DailyMissionWindow_ResetSystemMessage), 5f);
            base.StartCoroutine(this.CreateDailyMissionComponent());
        }

        private void UpdateRemainResetTime()
        {
            long currentServerTimestamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            // Throttle: with a last update at 5000 ms, a timestamp of 5600 returns here and 6000
            // proceeds.
            if (currentServerTimestamp - this._svrTime_RemainResetTime_Old < 1000L)
            {
                return;
            }
            this._svrTime_RemainResetTime_Old = currentServerTimestamp;
            // With 3600000 ms left the label shows the remaining time; at zero or below the window
            // resets.
            long remainTime = this._refreshTime - currentServerTimestamp;
            if (remainTime > 0L)
            {
                string str = string.Format("{0} {1}", LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_RemainTime), JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime, false));
                this.timeLeftLabel.text = str;
            }
            else
            {
                var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
                // Takes the new refresh time from the data so the cached value and the data stay
                // in step; if it is still in the past, the next second's check resets again.
                this._refreshTime = dailyMissionData.AddRefreshTime(86400000L);
                this.ResetDailyMissionWindow();
            }
        }

        protected override void Update()
        {
            this.UpdateRemainResetTime();
        }

        /// <summary>
        /// VIP effect on with grade 3 or above gives VIP3_Working when resetCount is 0 and
        /// VIP3_NotWorking otherwise; any other case gives Not_VIP3. For example, grade 5 with one
        /// reset used gives VIP3_NotWorking.
        /// </summary>
        private DailyMissionWindow.E_ResetButtonMode _GetResetButtonMode()
        {
            var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            int resetCount = dailyMissionData.resetCount;

            var vipData = Main.instance.myPlayerDataManager.playerData.vipData;
            var isVipEffectOn = vipData.isVipEffectOn;
            var vipGrade = vipData.grade;

            var result = E_ResetButtonMode.Not_VIP3;
            if (isVipEffectOn == true)
            {
                if (vipGrade >= 3)
                {
                    if (resetCount == 0)
                    {
                        result = E_ResetButtonMode.VIP3_Working;
                    }
                    else
                    {
                        result = E_ResetButtonMode.VIP3_NotWorking;
                    }
                }
                else
                {
                    result = E_ResetButtonMode.Not_VIP3;
                }
            }
            else
            {
                result = E_ResetButtonMode.Not_VIP3;
            }

            return result;
        }

        private void _SetResetButtonMode(DailyMissionWindow.E_ResetButtonMode eResetButton)
        {
            // Shared setter: enables or disables the button, picks red or white sprites, shows or
            // hides the lock image, and makes the button object active in every mode.
            System.Action<bool, bool, bool> foo = (bool bEnableButton, bool bOrgSprite, bool bLockImage) =>
            {
                UIImageButton btn = this.resetButtonGo.GetComponent<UIImageButton>();
                btn.isEnabled = bEnableButton;
                if (bOrgSprite == true)
                {
                    btn.normalSprite = "CommonButton_CapsuleRed_normal";
                    btn.hoverSprite = "CommonButton_CapsuleRed_normal";
                    btn.pressedSprite = "CommonButton_CapsuleRed_pressed";
                    btn.disabledSprite = "CommonButton_CapsuleWhite_normal";
                }
                else
                {
                    btn.normalSprite = "CommonButton_CapsuleWhite_normal";
                    btn.hoverSprite = "CommonButton_CapsuleWhite_normal";
                    btn.pressedSprite = "CommonButton_CapsuleWhite_pressed";
                    btn.disabledSprite = "CommonButton_CapsuleWhite_normal";
                }
                btn.UpdateImage();
                this.resetButton_LockImage.gameObject.SetActive(bLockImage);
                this.resetButtonGo.SetActive(true);
            };

            switch (eResetButton)
            {
                case E_ResetButtonMode.VIP3_Working:
                    // Enabled with red sprites and no lock image: a reset can be requested.
                    foo(true, true, false);
                    break;

                case E_ResetButtonMode.VIP3_NotWorking:
                    // Disabled with white sprites: the reset is already used.
                    foo(false, false, false);
                    break;

                case E_ResetButtonMode.Not_VIP3:
                    // Kept enabled but white with a lock image, so a tap reaches
                    // OnClickResetButton and shows the VIP explanation popup.
                    foo(true, false, true);
                    break;
            }
        }

        private void ApplyResetButtonMode()
        {
            var eResetButton = this._GetResetButtonMode();
            this._SetResetButtonMode(eResetButton);
        }

        private void ApplyDoneProgress()
        {
            var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            int missionTotalCount = dailyMissionData.dailyMissionItemList.Count;
            int missionRewardedCount = dailyMissionData.CalcRewardedDailyMissionCount();
            // Zero missions shows an empty bar and "0/0" instead of dividing by zero.
            if (missionTotalCount == 0)
            {
                this.progressSlider.sliderValue = 0f;
                this.processLabel.text = "0/0";
            }
            else
            {
                // Float division: 3 rewarded of 8 gives 0.375 and "3/8", where integer division
                // would give 0.
                this.progressSlider.sliderValue = (float)missionRewardedCount / (float)missionTotalCount;
                this.processLabel.text = string.Format("{0}/{1}", missionRewardedCount, missionTotalCount);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow(null);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickResetButton()
        {
            var eResetButton = this._GetResetButtonMode();
            // The mode is recomputed at click time from current data rather than taken from the
            // button's drawn state.
            if (eResetButton == E_ResetButtonMode.Not_VIP3)
            {
                SystemOneButtonPopup.InitArguments initArguments;
                initArguments = new SystemOneButtonPopup.InitArguments();
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.VipInfo_DailyMission_Reset_Box_Title);
                initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.VipInfo_DailyMission_Reset_Box_Desc);
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                initArguments.buttonClickHandler = delegate (object arg)
                {
                    PopupManager.instance.Dequeue();
                };
                PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
            }
            else
            {
                var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
                // On success the data calls ResponseResetDailyMission, which rebuilds the whole
                // window.
                dailyMissionData.RequestResetDailyMission(new DailyMissionData.ResetDailyMissionCountDelegate(this.ResponseResetDailyMission));
            }
        }

        private void ResponseResetDailyMission()
        {
            this.ResetDailyMissionWindow();
        }

        public void OnClickReceiveRewardButton(DailyMissionComponent dailyMissionComponent)
        {
            var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            // When this returns true, only an information popup is queued and no reward request is
            // sent.
            if (dailyMissionData.IsRenewDailyMissionToday())
            {
                SystemOneButtonPopup.InitArguments initArguments;
                initArguments = new SystemOneButtonPopup.InitArguments();
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.DailyMission_Renew_Box_Title);
                initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.DailyMission_Renew_Box_Desc);
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                initArguments.buttonClickHandler = delegate (object arg)
                {
                    PopupManager.instance.Dequeue();
                };
                PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
            }
            else
            {
                // Requests are sent only for a completed mission while no other request is
                // pending; any other tap is ignored without a message.
                if (this._isReceiveRewardAllowed == true && dailyMissionComponent.dailyMissionItem.isComplete == true)
                {
                    this._isReceiveRewardAllowed = false;
                    DailyMissionType dailyMissionType = dailyMissionComponent.dailyMissionItem.dailyMissionType;
                    dailyMissionData.RequestDailyMissionReward(dailyMissionType, new DailyMissionData.ReceiveRewardResultDelegate(this.ResponseDailyMissionReward));
                    this._currDailyMissionComponent = dailyMissionComponent;
                }
            }
        }

        private void ResponseDailyMissionReward(DailyMissionType dailyMissionType)
        {
            if (this._currDailyMissionComponent == null)
            {
                return;
            }
            this._currDailyMissionComponent.SetComponentState();
            this.UpdateDoneCount();
            var dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            // Each reward type is mapped to an inbox type by name, so Enum.Parse throws
            // ArgumentException for a reward type with no InboxItemType of the same name.
            foreach (DailyMissionReward dailyMissionReward in this._currDailyMissionComponent.dailyMissionItem.dailyMissionRewardList)
            {
                InboxItemType inboxItemType = InboxItemType.NONE;
                string rewardTypeString = dailyMissionReward.rewardType.ToString();
                inboxItemType = (InboxItemType)Enum.Parse(typeof(InboxItemType), rewardTypeString);
                InboxItem inboxItem = Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(inboxItemType, false, true, 0);
                if (inboxItem != null)
                {
                    // Title and message hold the localization key names, not translated text.
                    inboxItem.title = LocalizationType.DailyMission_RewardTitle.ToString();
                    inboxItem.message = LocalizationType.DailyMission_RewardDesc.ToString();
                    // The item expires the configured default time after the current server time.
                    inboxItem.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;
                    int originId = 0;
                    // The inbox item is cast to the subclass for its type: currency rewards set a
                    // count, voucher and gift rewards set tid, and an exp stone turns its
                    // productId into a number stored back as the grade string.
                    switch (dailyMissionReward.rewardType)
                    {
                        case DailyMissionRewardType.EXP_STONE:
                            {
                                originId = Convert.ToInt32(dailyMissionReward.productId);
                                ((InboxItemExpStone)((object)inboxItem)).grade = originId.ToString();
                                ((InboxItemExpStone)((object)inboxItem)).count = dailyMissionReward.rewardCount;
                            }
                            break;
                        case DailyMissionRewardType.GOLD:
                            ((InboxItemGold)((object)inboxItem)).count = dailyMissionReward.rewardCount;
                            break;
                        case DailyMissionRewardType.NECTAR:
                            ((InboxItemNectar)((object)inboxItem)).count = dailyMissionReward.rewardCount;
                            break;
                        case DailyMissionRewardType.AETHER:
                            ((InboxItemAether)((object)inboxItem)).count = dailyMissionReward.rewardCount;
                            break;
                        case DailyMissionRewardType.GEM:
                            ((InboxItemGem)((object)inboxItem)).count = dailyMissionReward.rewardCount;
                            break;
                        case DailyMissionRewardType.HERO_GIFT:
                            ((InboxItemHeroGift)((object)inboxItem)).tid = dailyMissionReward.productId;
                            break;
                        case DailyMissionRewardType.HERO_VOUCHER:
                            ((InboxItemHeroVoucher)((object)inboxItem)).tid = dailyMissionReward.productId;
                            break;
                        case DailyMissionRewardType.WEAPON_VOUCHER:
                            ((InboxItemWeaponVoucher)((object)inboxItem)).tid = dailyMissionReward.productId;
                            break;
                        case DailyMissionRewardType.ARMOR_VOUCHER:
                            ((InboxItemArmorVoucher)((object)inboxItem)).tid = dailyMissionReward.productId;
                            break;
                    }
                }
            }
            // When every mission is rewarded, a gem inbox item for the configured bonus is added,
            // the townhall level and gem amount are reported to the tracking manager, and a result
            // popup showing the gems is queued.
            if (dailyMissionData.isRewardedAll == true)
            {
                int dailyMissionCompleteRewardGem = ConfigDataTable.instance.dailyMissionCompleteRewardGem;
                InboxItem inboxItem2 = Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(InboxItemType.GEM, false, true, dailyMissionCompleteRewardGem);
                if (inboxItem2 != null)
                {
                    inboxItem2.title = LocalizationType.DailyMission_CompleteRewardTitle.ToString();
                    inboxItem2.message = LocalizationType.DailyMission_CompleteRewardDesc.ToString();
                    inboxItem2.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;
                }

                int townhallLevel = Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel();
                FiveRocksManager.instance.TrackClearAllDailyMissionId(townhallLevel, dailyMissionCompleteRewardGem);

                CloudAltarResultPopup.InitArguments initArguments2;
                initArguments2 = new CloudAltarResultPopup.InitArguments();
                initArguments2.itemInfo = new ProductItemInfo();
                initArguments2.itemInfo.inboxItemType = InboxItemType.GEM;
                initArguments2.itemInfo.itemCount = dailyMissionCompleteRewardGem;
                initArguments2.titleText = LocalizationTable.instance.GetString(LocalizationType.DailyMissionReward_ResultWindow);
                PopupManager.instance.Enqueue<CloudAltarResultPopup>(initArguments2, BasePopup.PopupType.NORMAL);
            }
            // The gate reopens only at the end of a successful response, after inbox items and any
            // bonus are added.
            this._isReceiveRewardAllowed = true;
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DailyMissionWindow_ReceiveReward), 5f);
        }
    }
}
