/*
 * Draws one slot in the hero management list, where a slot holds either a HeroObject or a
 * GuardianHeroObject. Init stores the hero and the caller's delegate, finds the HeroListComponent
 * and draws the slot according to the hero's concrete type. It then sets up the checkbox as a
 * radio button rooted at the grid, with its click routed by name to OnClickManageListButton. This
 * class makes no decisions on click: it passes itself to the delegate, which reads
 * buttonHeroObject and heroListComponent.
 */
using UnityEngine;

using Player;
using Player.Hero;


using RenriVo.AssistantSystem;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components;
using RenriVo.Manager;

namespace RenriVo.GUI.Components.ListComponentUtility
{
    public class ManageListButtonMsgHandler : MonoBehaviour
    {
        /// <summary>
        /// The handler is passed in so the caller can read the slot's hero and visuals from it.
        /// </summary>
        public delegate void ManageListButtonDelegate(ManageListButtonMsgHandler handler);

        private BaseHeroObject						_buttonHeroObject = null;		// 리스트버튼이 가지고 있는 영웅
        private HeroListComponent					_heroListComponent = null;
        /// <summary>
        /// May be null, and then a click does nothing.
        /// </summary>
        private ManageListButtonDelegate			_manageListButtonClick = null;

        public BaseHeroObject buttonHeroObject
        {
            get { return _buttonHeroObject; }
        }

        public HeroListComponent heroListComponent
        {
            get { return _heroListComponent; }
        }

        /// <summary>
        /// Returns false when the hero is null or no HeroListComponent is found, and then no layout
        /// or click wiring is done. The hero and delegate are stored before the component check.
        /// </summary>
        public bool Init(BaseHeroObject buttonHeroObject,
            UICircularGrid draggableGrid, BaseHeroObject selectedHero,
            ManageListButtonDelegate buttonClickHandler)
        {
            if (buttonHeroObject == null)
                return false;

            _buttonHeroObject = buttonHeroObject;
            _manageListButtonClick = buttonClickHandler;
            _heroListComponent = gameObject.GetComponent<HeroListComponent>();
            if (_heroListComponent == null)
                return false;

            CreateButtonLayout(selectedHero);
            CreateRadiobutton(draggableGrid);

            return true;
        }

        /// <summary>
        /// Face, level label and sleeping icon are drawn for any hero. Badge, grade and queue index
        /// are set only for HeroObject and GuardianHeroObject. For any other type they keep their
        /// previous state.
        /// </summary>
        private void CreateButtonLayout(BaseHeroObject selectedHeroObejct)
        {
            _heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
            _heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);
            if (_buttonHeroObject.isMaxLevel)
            {
                _heroListComponent.nameLabel.text += "[MAX]";
            }
            _heroListComponent.checkboxGo.SetActive(true);
            _heroListComponent.imageButtonGo.SetActive(false);

            if (_buttonHeroObject.state == HeroState.SLEEPING)
            {
                _heroListComponent.sleepingGo.SetActive(true);
            }
            else
            {
                _heroListComponent.sleepingGo.SetActive(false);
            }

            if (_buttonHeroObject is HeroObject)
            {
                HeroObject heroObject = _buttonHeroObject as HeroObject;
                // The badge priority here is temple, then new, then ship, which differs from the
                // hero ship list. A hero that is new and on the ship shows the new badge.
                if (heroObject.currentBgHeroTemple != null && heroObject.currentBgHeroTempleId != string.Empty)
                {
                    _heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                    _heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
                }
                else if (heroObject.isNewHero)
                {
                    _heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                    _heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
                }
                else if (heroObject.state == HeroState.HERO_SHIP)
                {
                    _heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                    _heroListComponent.newOrPlacedSprite.spriteName = "CommonIcon_HeroShip";
                }
                else
                {
                    _heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
                }

                _heroListComponent.mainTexture.MakePixelPerfect();

                _heroListComponent.heroGradeComponent.gameObject.SetActive(true);
                _heroListComponent.heroGradeComponent.Init(_buttonHeroObject.heroProductTable, true);
                _heroListComponent.queueIndexGo.SetActive(false);
            }
            else if (_buttonHeroObject is GuardianHeroObject)
            {
                GuardianHeroObject guardianHeroObject = _buttonHeroObject as GuardianHeroObject;
                // Temple index "1" to "3" picks the matching guild symbol. Any other non-empty
                // value shows the badge with its previous sprite name.
                if (string.IsNullOrEmpty(guardianHeroObject.currentBgGuardinHeroTempleIndex) == false)
                {
                    _heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);

                    switch (guardianHeroObject.currentBgGuardinHeroTempleIndex)
                    {
                        case"1":
                            _heroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol1";
                            break;
                        case "2":
                            _heroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol2";
                            break;
                        case "3":
                            _heroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol3";
                            break;
                    }

                }
                else if (guardianHeroObject.isNewHero)
                {
                    _heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                    _heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
                }
                else
                {
                    _heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
                }

                // Queue index "1" to "3" picks a number icon. Any other non-empty value shows the
                // queue object with its previous sprite.
                if (string.IsNullOrEmpty(guardianHeroObject.currentGuardianHeroQueueIndex) == false)
                {
                    _heroListComponent.queueIndexGo.SetActive(true);

                    switch (guardianHeroObject.currentGuardianHeroQueueIndex)
                    {
                        case "1":
                            _heroListComponent.queueIndexSprite.spriteName = "CommonIcon_num1";
                            break;
                        case "2":
                            _heroListComponent.queueIndexSprite.spriteName = "CommonIcon_num2";
                            break;
                        case "3":
                            _heroListComponent.queueIndexSprite.spriteName = "CommonIcon_num3";
                            break;
                    }
                }
                else
                {
                    _heroListComponent.queueIndexGo.SetActive(false);
                }

                // Guardians show no grade widget.
                _heroListComponent.heroGradeComponent.gameObject.SetActive(false);
            }

            // A null selected hero leaves the selected effect untouched. Otherwise the effect
            // turns on only when the ids match.
            if (selectedHeroObejct != null)
            {
                if (_buttonHeroObject.id == selectedHeroObejct.id)
                {
                    _heroListComponent.selectedEffectGo.SetActive(true);
                }
                else
                {
                    _heroListComponent.selectedEffectGo.SetActive(false);
                }
            }
        }

        private void CreateRadiobutton(UICircularGrid draggableGrid)
        {
            UISprite radioButtonSprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
            // Depends on child order: child 0 is the normal sprite and child 1 is the selected
            // sprite.
            UISprite radioButtonSelectedSprite = _heroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();

            NguiController.instance.ChangeHeroButton(radioButtonSprite, radioButtonSelectedSprite, _buttonHeroObject.heroProductTable);

            UICheckbox checkbox = _heroListComponent.checkboxGo.GetComponent<UICheckbox>();
            // Rooting the radio group at the grid makes every checkbox under that grid one group,
            // so checking one unchecks the others.
            checkbox.radioButtonRoot = draggableGrid.transform;

            UIButtonMessage message = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
            message.target = gameObject;
            // Must match the handler's method name exactly, since UIButtonMessage calls it by
            // name.
            message.functionName = "OnClickManageListButton";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }

        private void OnDestroy()
        {
            _heroListComponent = null;
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickManageListButton()
        {
            if (_manageListButtonClick != null)
                _manageListButtonClick(this);
        }
    }
}
