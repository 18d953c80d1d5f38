/*
 * Drives one hero entry in an auto-place list. Init binds a hero and the HeroListComponent found
 * on a given GameObject, fills in the entry's face, level and grade, and turns its button into a
 * checkbox whose clicks are messaged back to this object. When the hero is already sleeping at
 * Init, Update polls every frame: it refreshes the remaining time and gem cost labels, and it
 * hides the sleep UI once the hero's state leaves SLEEPING. OnClickFinishSleepButton spends gems
 * to end the sleep at once, and it prices that from the last time Update polled.
 */
using UnityEngine;
using Player.Hero;
using RenriVo.Base; using RenriVo.Manager; using RenriVo.GUI; using RenriVo.GUI.BaseSystem; using RenriVo.Controller; using RenriVo.GUI.Components.ListComponent; using RenriVo.AssistantSystem.J; using RenriVo.GUI.Popup; using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components
{
    public class HeroAutoPlaceWindowHeroComponent : MonoBehaviour
    {
        public GameObject finishSleepGo;
        public UILabel remainedCoolTimeLabel;
        public UILabel finishCostLabel;

        private Vector3 _heroGradeGridLocalPositionBackup = Vector3.zero;
        private Vector3 _heroGradeGridLocalScaleBackup = Vector3.one;

        private HeroObject _buttonHeroObject;
        public HeroObject buttonHeroObject
        {
            get { return _buttonHeroObject; }
        }
        private HeroListComponent _heroListComponent;
        public HeroListComponent heroListComponent
        {
            get { return _heroListComponent; }
        }

        private bool _checkHeroSleepStateRequired = false;
        private long _lastRemainingTime = 0L;

        /// <summary>
        /// The early returns leave the component unbound when there is no hero, or when there is no
        /// earlier list component and none is passed in. A later call with a null heroComponent
        /// reuses the list component found before.
        /// </summary>
        public void Init(HeroObject buttonHeroObject, GameObject heroComponent)
        {
            if (buttonHeroObject == null)
            {
                return;
            }
            if (_heroListComponent == null && heroComponent == null)
            {
                return;
            }

            _buttonHeroObject = buttonHeroObject;

            if (heroComponent != null)
            {
                _heroListComponent = heroComponent.GetComponent<HeroListComponent>();
            }
            if (_heroListComponent == null)
            {
                return;
            }

            // Only a hero that is sleeping when Init runs turns on the polling in Update. The flag
            // is raised after the list component check, so a first call without a
            // HeroListComponent never enables the Update path that uses it.
            if (_buttonHeroObject.state == HeroState.SLEEPING)
            {
                _checkHeroSleepStateRequired = true;
            }

            // Both steps write into _heroListComponent, so they must run after it is resolved.
            CreateButtonLayout();

            CreateRadiobutton();
        }

        private void CreateButtonLayout()
        {
            _heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
            // MakePixelPerfect resizes the widget to the size of the face texture that was just
            // assigned.
            _heroListComponent.mainTexture.MakePixelPerfect();

            // The name label shows the level rather than a name; for example, level 12 renders as
            // "Lv12".
            _heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);

            _heroListComponent.heroGradeComponent.Init(_buttonHeroObject.heroProductTable, true);

            _heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);

            if (finishSleepGo != null)
            {
                // The finish-now control shows only while the hero sleeps, and Update hides it
                // again when the sleep ends.
                finishSleepGo.SetActive(_buttonHeroObject.state == HeroState.SLEEPING);
            }
        }

#region ChangeToCheckboxStateByHeroObject
        public void CreateRadiobutton()
        {
            // The entry works as a selectable checkbox here, so the image button is hidden and the
            // checkbox is shown.
            _heroListComponent.imageButtonGo.SetActive(false);
            _heroListComponent.checkboxGo.SetActive(true);

            if (_buttonHeroObject.state == HeroState.SLEEPING)
            {
                _heroListComponent.sleepingGo.SetActive(true);
            }
            else
            {
                _heroListComponent.sleepingGo.SetActive(false);
            }

            // The checkbox must keep its checked sprite as child 0 and its unchecked sprite as
            // child 1, because ChangeHeroButton styles the pair from the hero's product table.
            var spriteChecked = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
            var spriteUnchecked = _heroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();
            NguiController.instance.ChangeHeroButton(spriteChecked, spriteUnchecked, _buttonHeroObject.heroProductTable);

            // Clicks are routed by message: the checkbox's UIButtonMessage sends
            // OnClickPlaceListButton to this GameObject on click, so that method name must stay as
            // written.
            var buttonMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
            buttonMessage.target = gameObject;
            buttonMessage.functionName = "OnClickPlaceListButton";
            buttonMessage.trigger = UIButtonMessage.Trigger.OnClick;
        }
#endregion

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickFinishSleepButton()
        {
            // The cost is computed from _lastRemainingTime, the value Update last displayed, so
            // the gems spent match the cost shown on screen rather than a fresh timer read.
            int useGem = Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_lastRemainingTime);
            bool possible = Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem >= useGem;
            // Gems are deducted, tracked and the sleep ended only when the balance covers the
            // cost. Otherwise nothing changes and the need-gem popup opens.
            if (possible)
            {
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(useGem);
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_COOLTIME_FINISH_NOW, useGem, null);
                _buttonHeroObject.FinishSleepNow();
                NetworkManager.instance.RequestActionLogHero(_buttonHeroObject, ActionLogType.HERO_COOLTIME_IMMEDIATE);
                // Only the finish control is hidden here. sleepingGo is cleared by Update once the
                // hero's state is no longer SLEEPING.
                finishSleepGo.SetActive(false);
            }
            else
            {
                PopupHelper.instance.NeedGemPopup();
            }
        }

        void OnDestroy()
        {
            if (_buttonHeroObject == null)
            {
                return;
            }

            _heroListComponent = null;
        }

        void Update()
        {
            if (_buttonHeroObject == null)
            {
                return;
            }

            // While the flag is set, each frame either ends tracking because the hero has woken or
            // refreshes the countdown.
            if (_checkHeroSleepStateRequired)
            {
                if (_buttonHeroObject.state != HeroState.SLEEPING)
                {
                    // Clearing the flag makes this cleanup run once, and later frames skip the
                    // whole block.
                    _checkHeroSleepStateRequired = false;
                    _heroListComponent.sleepingGo.SetActive(false);
                    if (finishSleepGo != null)
                    {
                        finishSleepGo.SetActive(false);
                    }
                }
                else
                {
                    // The timer is read only while the finish control is showing.
                    if (finishSleepGo != null &&
                        finishSleepGo.activeSelf)
                    {
                        long remainSec = TimerManager.instance.GetRemainingTime(_buttonHeroObject.GetSleepTimerID());
                        // The labels are rebuilt only when the remaining seconds change, so a
                        // timer still at 90 on the next frame costs no string formatting. The
                        // stored value also sets the price in OnClickFinishSleepButton.
                        if (remainSec != _lastRemainingTime)
                        {
                            _lastRemainingTime = remainSec;
                            remainedCoolTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainSec, false);
                            finishCostLabel.text = Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainSec).ToString();
                        }
                    }
                }
            }
        }
    }
}
