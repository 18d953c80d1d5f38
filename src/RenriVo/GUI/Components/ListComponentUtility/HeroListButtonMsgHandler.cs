/*
 * Drives one hero entry on the battle-ready screen. Init reads a BattleHeroInfo and player hero
 * data to set the face texture, checkbox, revive cost, dispatched badge and term cooldown.
 * Checkbox clicks reach OnClickCheckButton by name; it rejects dead, dispatched or expired heroes,
 * otherwise asks BattleReadyWindow to apply the choice and writes the result back into the info. A
 * dead hero can be revived for gems through a two-button popup, whose confirm spends the gems,
 * logs the revive and clears the dead flag. Each frame Update refills the cooldown of term-limited
 * heroes from server timestamps and marks them expired when it fills.
 */
using UnityEngine;
using RenriVo.Controller;
using Player.Hero;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Windows;
using RenriVo.GUI;
using LocalizationSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Components.ListComponentUtility
{
    public class HeroListButtonMsgHandler : MonoBehaviour
    {
        /// <summary>
        /// Both properties are set in Init and stay null if Init stops early.
        /// </summary>
        public HeroObject buttonHeroObject { get; private set; }
        public HeroListComponent buttonHeroListComponent { get; private set; }

        private HeroObject _heroObject;
        private BattleReadyWindow _battleWindow;
        private UICheckbox _checkBox;

        /// <summary>
        /// Both flags are read from the player's stored hero with the same id, not from the state
        /// of the passed object.
        /// </summary>
        private bool _isDispatchedHero;
        private bool _isExpiredHero;

        /// <summary>
        /// Computed in Init only for dead heroes; the revival button and the confirm step both
        /// compare it with the current gem balance.
        /// </summary>
        private int _reviveHeroGem;

        private BattleHeroInfo _battleHeroInfo;

        private long _usedTime;
        private long _remainingTime;

        public void Init(BattleReadyWindow battleReadyWindow, BattleHeroInfo battleHeroInfo)
        {
            _battleWindow = battleReadyWindow;
            _battleHeroInfo = battleHeroInfo;
            _heroObject = battleHeroInfo.heroObject;

            // With no hero, nothing is set up and _checkBox stays null.
            if (_heroObject == null)
                return;

            _isDispatchedHero = (Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id).state == HeroState.HERO_SHIP);
            _isExpiredHero = (Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObject.id).state == HeroState.EXPIRED_HERO);

            //■ Create HeroComponent

            buttonHeroListComponent = GetComponent<HeroListComponent>();

            if (buttonHeroListComponent == null)
                return;

            buttonHeroListComponent.nameLabel.text = string.Format("Lv{0}", _heroObject.heroProductTable.level);
            buttonHeroListComponent.heroGradeComponent.Init(_heroObject.heroProductTable, true);

            buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            buttonHeroListComponent.cooltimeImage.gameObject.SetActive(false);
            buttonHeroListComponent.sleepingGo.SetActive(false);
            buttonHeroListComponent.imageButtonGo.SetActive(false);
            buttonHeroListComponent.queueIndexGo.SetActive(false);
            buttonHeroListComponent.checkboxGo.SetActive(true);

            _checkBox = buttonHeroListComponent.checkboxGo.GetComponent<UICheckbox>();

            if (buttonHeroListComponent.ReviveButtonGo != null)
                buttonHeroListComponent.ReviveButtonGo.SetActive(false);

            // A dead hero shows a gray face and the revive cost. The cost is prefixed with the
            // NGUI color tag "[FF0000]" when gems are short: a cost of 50 with 30 gems shows a red
            // "50".
            if (_battleHeroInfo.isDead)
            {
                //사망한 영웅

                _checkBox.isChecked = false;

                buttonHeroListComponent.mainTexture.mainTexture = _heroObject.heroResourceTable.heroFaceGrayTexture;

                _reviveHeroGem = _heroObject.GetReviveGem();

                if (buttonHeroListComponent.ReviveButtonGo != null)
                {
                    buttonHeroListComponent.ReviveButtonGo.SetActive(true);
                    if (Main.instance.myPlayerDataManager.playerData.basicData.gem < _reviveHeroGem)
                    {
                        if (buttonHeroListComponent.reviveLabelCost != null)
                            buttonHeroListComponent.reviveLabelCost.text = "[FF0000]" + _reviveHeroGem.ToString();
                    }
                    else
                    {
                        if (buttonHeroListComponent.reviveLabelCost != null)
                            buttonHeroListComponent.reviveLabelCost.text = _reviveHeroGem.ToString();
                    }
                }
            }
            else
            {
                _checkBox.isChecked = _battleHeroInfo.isChecked;


                buttonHeroListComponent.mainTexture.mainTexture = _heroObject.heroResourceTable.heroFaceTexture;
            }

            // Only term-limited heroes show the cooldown image, and Update fills it.
            buttonHeroListComponent.cooltimeImage.gameObject.SetActive(_heroObject.isTermHeroType);

            // This final pass decides the checkbox: expired heroes are unchecked, other heroes
            // take the stored choice, and the dispatched branch below forces it off again.
            if (_isExpiredHero)
                _checkBox.isChecked = false;
            else
                _checkBox.isChecked = _battleHeroInfo.isChecked;

            if (_isDispatchedHero)
            {
                _checkBox.isChecked = false;
                buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                buttonHeroListComponent.newOrPlacedSprite.spriteName = "CommonIcon_HeroShip";
                buttonHeroListComponent.cooltimeImage.gameObject.SetActive(true);
                buttonHeroListComponent.cooltimeImage.fillAmount = 1;
            }

            // Without a message component, clicks on the checkbox do nothing.
            UIButtonMessage message = buttonHeroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
            if (message != null)
            {
                message.target = gameObject;
                message.functionName = "OnClickCheckButton";
                message.trigger = UIButtonMessage.Trigger.OnClick;
            }
        }


        private void Update()
        {
            if (_heroObject != null && _heroObject.isTermHeroType)
            {
                if (buttonHeroListComponent != null)
                {
                    // The fill is 1 minus the remaining share. With 30 time units used and 70
                    // remaining, the share is 0.7 and the fill is 0.3. Once no time remains the
                    // share is 0, the fill reaches 1 and the hero is marked expired.
                    buttonHeroListComponent.cooltimeImage.fillAmount = 1 - GetRemainingTimeRate();

                    if (buttonHeroListComponent.cooltimeImage.fillAmount == 1)
                    {
                        _isExpiredHero = true;
                    }
                }
            }
        }

        [SkipRename]
        private void OnClickCheckButton()
        {
            // Dead heroes are checked first, and each rejection shows a system message for 5
            // seconds.
            if (_battleHeroInfo.isDead)
            {
                _checkBox.isChecked = false;
                _battleHeroInfo.isChecked = false;
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarBattleWindow_DeadHeroDesc), 5f);
                return;
            }
            // An expired hero is blocked only while the checkbox reads checked, so unchecking it
            // still reaches the window.
            if (_isDispatchedHero || (_isExpiredHero && _checkBox.isChecked))
            {
                _checkBox.isChecked = false;
                _battleHeroInfo.isChecked = false;
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantSelectHero), 5f);
                return;
            }

            if (_battleWindow != null)
            {
                // The window can refuse the change; in that case the box is unchecked, and either
                // way the info mirrors the checkbox.
                bool change = _battleWindow.ChangeBattleHero(_heroObject, _checkBox.isChecked);
                if (!change)
                    _checkBox.isChecked = false;

                _battleHeroInfo.isChecked = _checkBox.isChecked;
            }
        }

        [SkipRename]
        private void OnClickHeroRevivalButton()
        {
            if (_battleHeroInfo.isDead)
            {
                // The balance is checked here to decide whether to open the popup, and checked
                // again at confirm.
                if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= _reviveHeroGem)
                {
                    TwoButtonPopup.InitArguments popupArgs = new TwoButtonPopup.InitArguments();

                    popupArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.HellPortalHud_HeroRevive);
                    popupArgs.descText = LocalizationTable.instance.GetString(LocalizationType.HeroRevivePopup_Desc);

                    popupArgs.resourceType = BasePopup.ResourceType.GEM;
                    popupArgs.firstButtonText = _reviveHeroGem.ToString();
                    popupArgs.firstButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(ConfirmReviveHeroPopup);
                    popupArgs.firstButtonArg = null;

                    popupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                    popupArgs.secondButtonClickHandler = new TwoButtonPopup.ButtonClickDelegate(CancelReviveHeroPopup);
                    popupArgs.secondButtonArg = null;

                    popupArgs.dontApplyTargetFrame = true;

                    PopupManager.instance.Enqueue<TwoButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
                }
                else
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
                }
            }
        }
        private void ConfirmReviveHeroPopup(object arg)
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= _reviveHeroGem)
            {
                // Spends the gems, logs the revive to the server and removes the hero from the
                // win-streak dead list before updating the entry.
                Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_reviveHeroGem);
                NetworkManager.instance.RequestActionLogWinningStreakRevivedHero(_heroObject.id);
                Main.instance.myPlayerDataManager.playerData.battleData.RemoveWinningStreakDeadHero(_heroObject.id);

                if (buttonHeroListComponent.ReviveButtonGo != null)
                    buttonHeroListComponent.ReviveButtonGo.SetActive(false);

                _battleHeroInfo.isDead = false;
                // A revived hero starts unchecked and must be selected again.
                _checkBox.isChecked = false;
                buttonHeroListComponent.mainTexture.mainTexture = _heroObject.heroResourceTable.heroFaceTexture;

                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.WIN_STREAK_REVIVE, _reviveHeroGem, null);
                FiveRocksManager.instance.TrackWinStreakReviveHero(Main.instance.myPlayerDataManager.playerData.basicData.trophy, Main.instance.myPlayerDataManager.playerData.basicData.level, _reviveHeroGem);
            }

            // The popup is removed whether or not the revive happened.
            PopupManager.instance.Dequeue();
        }
        private void CancelReviveHeroPopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }


        private float GetRemainingTimeRate()
        {
            // Both durations come from the server timestamp, measured from the term start and up
            // to the term end.
            _usedTime = JWWW.instance.serverTimestamp.GetDuration(_heroObject.term_start_ts);
            _remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_heroObject.term_end_ts);

            if (_remainingTime > 0)
            {
                // The share is remaining / (remaining + used); for example, 70 / (70 + 30) = 0.7.
                return (float)(_remainingTime / (float)(_remainingTime + _usedTime));
            }
            else if (_remainingTime <= 0)
            {
                // When time has run out the badge is hidden and the share is 0.
                buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            }

            return 0;
        }

    }
}
