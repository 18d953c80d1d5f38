/*
 * Draws one hero slot in the hero ship selection list and decides what a click on it does. Init
 * caches the hero, the player data from Main and the HeroListComponent on the same GameObject. It
 * then draws the slot and routes the checkbox click by method name to OnClickHeroShipListButton. A
 * click re-reads the hero from player data and may stop there. A hero on the ship gets a message,
 * and a temple-placed or sleeping hero gets a confirmation popup whose confirm handler clears that
 * condition and then re-runs the click. Only a hero that passes every check is handed to
 * HeroShipWindow to toggle, and the selected effect mirrors the answer. Init must run before any
 * click, because the handlers read _playerData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Player;
using Player.Bg;
using Player.Hero;


using RenriVo.AssistantSystem;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using LocalizationSystem;
using RenriVo.Manager;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components.ListComponentUtility
{
    public class HeroShipListButtonMsgHandler : MonoBehaviour
    {
        [Beebyte.Obfuscator.SkipAttribute]
        public enum ButtonType
        {
            CombiningListButton, // 합성 용사 선택창
            NormalListButton // 일반 용사 선택창
        }

        /// <summary>
        /// Set only by Init. The click handlers use just its id to look up the current hero object
        /// in player data.
        /// </summary>
        private HeroObject						_buttonHeroObject		= null;		// 리스트버튼이 가지고 있는 영웅
        private RenriVo.GUI.Components.HeroListComponent			_heroListComponent		= null;
        /// <summary>
        /// Cached from Main in Init and read by every click and popup handler.
        /// </summary>
        private PlayerData						_playerData				= null;

        public HeroObject buttonHeroObject
        {
            get { return _buttonHeroObject; }
        }

        public HeroListComponent heroListComponent
        {
            get{return _heroListComponent;}
        }

        /// <summary>
        /// Returns false when the hero is null or the GameObject has no HeroListComponent, and then
        /// nothing is drawn or wired. When the component is missing, the hero and player data are
        /// already stored.
        /// </summary>
        public bool Init(HeroObject buttonHeroObject,
            UICircularGrid draggableGrid, List<string> selectHeroIdList)
        {
            if (buttonHeroObject == null)
                return false;

            _buttonHeroObject = buttonHeroObject;
            _playerData = Main.instance.myPlayerDataManager.playerData;
            _heroListComponent = gameObject.GetComponent<HeroListComponent>();
            if (_heroListComponent == null)
                return false;

            CreateButtonLayout(selectHeroIdList);
            CreateButton(draggableGrid);

            return true;
        }

        private void CreateButtonLayout(List<string> selectedHeroObejctIdList)
        {
            _heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
            // The label is built from the product table level. For example, a level 12 hero at max
            // level reads "Lv12[MAX]".
            _heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);
            if (_buttonHeroObject.isMaxLevel)
            {
                _heroListComponent.nameLabel.text += "[MAX]";
            }

            _heroListComponent.checkboxGo.SetActive(true);
            _heroListComponent.imageButtonGo.SetActive(false);
            _heroListComponent.queueIndexGo.SetActive(false);

            if (_buttonHeroObject.state == HeroState.SLEEPING)
            {
                _heroListComponent.sleepingGo.SetActive(true);
            }
            else
            {
                _heroListComponent.sleepingGo.SetActive(false);
            }

            // Only one badge is shown, chosen in priority order: ship (with a dispatch end time
            // above zero), then temple placement, then new. A hero that is both placed and new
            // shows the place badge.
            if (_buttonHeroObject.state == HeroState.HERO_SHIP &&
                _buttonHeroObject.heroDispatchEndTime > 0L)
            {
                _heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                _heroListComponent.newOrPlacedSprite.spriteName = "CommonIcon_HeroShip";
            }
            else if (_buttonHeroObject.currentBgHeroTemple != null &&
                !string.IsNullOrEmpty(_buttonHeroObject.currentBgHeroTempleId))
            {
                _heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                _heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
            }
            else if (_buttonHeroObject.isNewHero)
            {
                _heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                _heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
            }
            else
            {
                _heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            }

            // Resizes the widget to the face texture just assigned, so it must come after the
            // texture change.
            _heroListComponent.mainTexture.MakePixelPerfect();
            _heroListComponent.heroGradeComponent.Init(_buttonHeroObject.heroProductTable, true);

            // When the selected id list is empty, the selected effect is left in whatever state it
            // already had.
            if(selectedHeroObejctIdList.Count > 0)
            if (selectedHeroObejctIdList.Contains(_buttonHeroObject.id))
            {
                _heroListComponent.selectedEffectGo.SetActive(true);
            }
            else
            {
                _heroListComponent.selectedEffectGo.SetActive(false);
            }
        }

        private void CreateButton(UICircularGrid draggableGrid)
        {
            // Depends on the checkbox's first child being the sprite that ChangeHeroButton
            // restyles from the product table.
            UISprite radioButtonSprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();

            UISprite tempSprite = _heroListComponent.checkboxGo.GetComponent<UICheckbox>().checkSprite;
            // The checkbox's own check mark is hidden. In this list, selection is shown only
            // through selectedEffectGo.
            tempSprite.gameObject.SetActive(false);

            NguiController.instance.ChangeHeroButton(radioButtonSprite, _buttonHeroObject.heroProductTable, true);

            UIButtonMessage buttonMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
            buttonMessage.target = gameObject;
            // UIButtonMessage finds the handler by this string on the target GameObject, so it
            // must match the method name exactly.
            buttonMessage.functionName = "OnClickHeroShipListButton";
            buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
        }

        private void OnDestroy()
        {
            _heroListComponent = null;
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickHeroShipListButton()
        {
            // The hero is looked up again by id so that the checks see the current state. The
            // order matters: ship, then temple, then sleep, then selection.
            HeroObject tempHeroObject = _playerData.heroData.GetHeroObjectByHeroID(buttonHeroObject.id);

            // Any hero in HERO_SHIP state is blocked here, even though the badge above also
            // requires a dispatch end time.
            if (tempHeroObject.state == HeroState.HERO_SHIP)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantSelectHero), 5.0f);
                return;
            }

            if (tempHeroObject.currentBgHeroTemple != null &&
                !string.IsNullOrEmpty(tempHeroObject.currentBgHeroTempleId))
            {
                TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroQuestAlreadyDeployWindow_Title);
                initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.HeroQuestAlreadyDeployWindow_Desc);
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                // Confirming runs ConfirmHeroShipListButton, which takes the hero out of its
                // temple and then re-enters this method.
                initArguments.firstButtonClickHandler = ConfirmHeroShipListButton;
                initArguments.firstButtonArg = null;
                initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                initArguments.secondButtonClickHandler = CancelHeroShipListButton;
                initArguments.secondButtonArg = null;
                initArguments.dontApplyTargetFrame = true;
                PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
                return;
            }

            // The hero counts as cooling down if either its state is SLEEPING or a sleep start
            // time is recorded.
            if (tempHeroObject.state == HeroState.SLEEPING || 0L != tempHeroObject.sleepStartTime)
            {
                TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroQuestCooltimeWindow_Title);
                initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.HeroQuestCooltimeWindow_Desc);
                initArguments.resourceType = BasePopup.ResourceType.GEM;
                // The confirm button shows the gem cost for the remaining sleep time.
                // ConfirmFinishSleep computes the cost again when pressed, so the charge uses the
                // time at that moment.
                initArguments.firstButtonText = _playerData.basicData.CalculateGemByTime(tempHeroObject.remainingSleepTime).ToString();
                initArguments.firstButtonClickHandler = ConfirmFinishSleep;
                initArguments.firstButtonArg = null;
                initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                initArguments.secondButtonClickHandler = CancelHeroShipListButton;
                initArguments.secondButtonArg = null;
                initArguments.dontApplyTargetFrame = true;
                PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
                return;
            }

            HeroShipWindow window = WindowManager.instance.GetWindow<HeroShipWindow>();
            // The window decides whether the hero joins or leaves the selection, and returns true
            // when it is now selected.
            bool addToSelect = window.OnClickHeroShipListButton(this);

            if (addToSelect)
            {
                _heroListComponent.selectedEffectGo.SetActive(true);
            }
            else
            {
                _heroListComponent.selectedEffectGo.SetActive(false);
            }
        }

        /// <summary>
        /// Closes the popup, then empties the hero's temple in bgData and clears the hero's temple
        /// fields and badge. It destroys the hero's GameObject when compHeroObject exists and logs
        /// the cached temple list. Finally it re-runs the click, which now moves on to the sleep
        /// check or to selection.
        /// </summary>
        private void ConfirmHeroShipListButton(object arg)
        {
            PopupManager.instance.Dequeue();
            HeroObject tempHeroObject = _playerData.heroData.GetHeroObjectByHeroID(buttonHeroObject.id);
            _playerData.bgData.ChangeHeroInTemple(tempHeroObject.currentBgHeroTemple, null);
            tempHeroObject.currentBgHeroTemple = null;
            tempHeroObject.currentBgHeroTempleId = string.Empty;
            _heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);

            if(tempHeroObject.compHeroObject != null)
            {
                tempHeroObject.DestroyHeroGo();
            }
            List<BgHeroTemple> unDeployBgHeroTempleData = _playerData.bgData.cachedBgHeroTemple;
            NetworkManager.instance.RequestActionLogHeroTemplePlaced(unDeployBgHeroTempleData);

            OnClickHeroShipListButton();
        }

        private void ConfirmFinishSleep(object arg)
        {
            PopupManager.instance.Dequeue();

            HeroObject tempHeroObject = _playerData.heroData.GetHeroObjectByHeroID(buttonHeroObject.id);

            // If UseGem returns false, nothing is logged or tracked and the sleeping icon stays.
            // The click is re-run in both cases.
            int needGem = _playerData.basicData.CalculateGemByTime(tempHeroObject.remainingSleepTime);
            if (_playerData.basicData.UseGem(needGem))
            {
                NetworkManager.instance.RequestActionLogHero(tempHeroObject, ActionLogType.HERO_COOLTIME_IMMEDIATE);
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_COOLTIME_FINISH_NOW, needGem, null);

                _heroListComponent.sleepingGo.SetActive(false);
            }

            OnClickHeroShipListButton();
        }

        private void CancelHeroShipListButton(object arg)
        {
            // Cancel only closes the popup. The hero is not selected.
            PopupManager.instance.Dequeue();
        }
    }
}
