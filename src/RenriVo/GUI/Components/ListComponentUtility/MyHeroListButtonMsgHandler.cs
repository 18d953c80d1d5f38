/*
 * Draws one slot of the player's hero list, which can be empty, hold a HeroObject, or hold a
 * GuardianHeroObject. Init first resets the shared parts, showing the empty look for a null hero
 * and using `active` to show the icon parts and enable the checkbox. For a hero it runs the
 * type-specific setup, then draws the face and level and wires the click by name to forward this
 * slot to the callback. For term heroes, Update refills the cooltime image every frame from the
 * server's elapsed and remaining times.
 */
using UnityEngine;

using Player;
using Player.Hero;


using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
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
    public class MyHeroListButtonMsgHandler : MonoBehaviour
    {
        public delegate void MyHeroListButtonDelegate(MyHeroListButtonMsgHandler handler);

        /// <summary>
        /// Assigned only when Init receives a non-null hero, so an empty slot does not overwrite
        /// it.
        /// </summary>
        public BaseHeroObject										buttonHeroObject { get; private set; }		// 리스트버튼이 가지고 있는 영웅
        public HeroListComponent									buttonHeroListComponent { get; private set; }

        private bool												_active = false;
        /// <summary>
        /// Set from isTermHeroType for a HeroObject and false for a guardian. It gates both the
        /// cooltime image and its per-frame update.
        /// </summary>
        private bool isTermHero = false;

        private MyHeroListButtonDelegate							_myHeroListButtonClick = null;

        /// <summary>
        /// Scratch values written on each call to GetRemainingTimeRate.
        /// </summary>
        private long _usedTime;
        private long _remainingTime;

        public void Init(BaseHeroObject heroObject, 
            UICircularGrid draggableGrid, BaseHeroObject seletedHero,
            MyHeroListButtonDelegate callback, bool active = false)
        {
            // With no HeroListComponent, Init returns silently before changing anything.
            buttonHeroListComponent = gameObject.GetComponent<HeroListComponent>();
            if (buttonHeroListComponent == null)
                return;

            if (heroObject == null)
            {
                buttonHeroListComponent.emptyButtonGo.SetActive(true);
                buttonHeroListComponent.checkboxGo.SetActive(false);
                buttonHeroListComponent.imageButtonGo.SetActive(false);
                buttonHeroListComponent.heroGradeComponent.gameObject.SetActive(false);
            }
            else
            {
                buttonHeroListComponent.checkboxGo.SetActive(true);
                buttonHeroListComponent.imageButtonGo.SetActive(false);
                buttonHeroListComponent.emptyButtonGo.SetActive(false);
                buttonHeroListComponent.heroGradeComponent.gameObject.SetActive(true);
            }

            // Resets shared parts before the type setup. The type setup and the badge checks below
            // may show the badge and queue index again even when active is false.
            buttonHeroListComponent.sleepingGo.gameObject.SetActive(false);
            buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(active);
            buttonHeroListComponent.mainTexture.gameObject.SetActive(active);
            buttonHeroListComponent.nameLabel.gameObject.SetActive(active);
            buttonHeroListComponent.queueIndexGo.SetActive(active);

            buttonHeroListComponent.selectedEffectGo.SetActive(false);

            buttonHeroListComponent.cooltimeImage.gameObject.SetActive(false);

            _myHeroListButtonClick = callback;

            if (seletedHero != null && heroObject != null)
            {
                if (seletedHero.id == heroObject.id)
                {
                    buttonHeroListComponent.selectedEffectGo.SetActive(true);
                }
            }

            UICheckbox checkbox = buttonHeroListComponent.checkboxGo.GetComponent<UICheckbox>();
            // This runs before the null-hero return, so empty slots also get the checkbox state
            // and radio root.
            checkbox.enabled = active;
            checkbox.radioButtonRoot = draggableGrid.transform;

            // An empty slot returns here without click wiring, so it never calls the callback.
            if (heroObject == null)
            {
                return;
            }

            buttonHeroObject = heroObject;
            if (buttonHeroObject is HeroObject)
            {
                InitAsHeroObject(buttonHeroObject as HeroObject);
            }
            else if (buttonHeroObject is GuardianHeroObject)
            {
                InitAsGuardianHeroObject(buttonHeroObject as GuardianHeroObject);
            }
            else
            {
                // Any other hero type is stored but gets no face, label, cooltime or click wiring.
                return;
            }

            buttonHeroListComponent.mainTexture.mainTexture = buttonHeroObject.heroResourceTable.heroFaceTexture;
            buttonHeroListComponent.mainTexture.MakePixelPerfect();
            buttonHeroListComponent.nameLabel.text = string.Format("Lv{0}", buttonHeroObject.heroProductTable.level);
            if (buttonHeroObject.isMaxLevel)
            {
                buttonHeroListComponent.nameLabel.text += "[MAX]";
            }
            // These checks replace the badge the type setup chose. For example, a placed
            // HeroObject that is also new ends up with the new badge, and being on the ship beats
            // both.
            if (buttonHeroObject.state == HeroState.HERO_SHIP)
            {

                buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                buttonHeroListComponent.newOrPlacedSprite.spriteName = "CommonIcon_HeroShip";
            }
            else if (buttonHeroObject.isNewHero)
            {
                buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                buttonHeroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
            }

            // isTermHero was set by the type setup just above, so it must run after it.
            buttonHeroListComponent.cooltimeImage.gameObject.SetActive(isTermHero);

            // Depends on child order: child 0 is the normal sprite and child 1 is the selected
            // sprite.
            UISprite radioButtonSprite = buttonHeroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
            UISprite radioButtonSelectedSprite = buttonHeroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();

            NguiController.instance.ChangeHeroButton(radioButtonSprite, radioButtonSelectedSprite, buttonHeroObject.heroProductTable);

            UIButtonMessage message = buttonHeroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
            message.target = gameObject;
            // Must match the handler's method name exactly, since UIButtonMessage calls it by
            // name.
            message.functionName = "OnClickMyHeroListButton";
            message.trigger = UIButtonMessage.Trigger.OnClick;
        }

        private void InitAsHeroObject(HeroObject heroObject)
        {
            if (heroObject.currentBgHeroTemple != null && heroObject.currentBgHeroTempleId != string.Empty)
            {
                buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                buttonHeroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
            }
            else
            {
                buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            }

            buttonHeroListComponent.heroGradeComponent.Init(heroObject.heroProductTable, true);
            buttonHeroListComponent.queueIndexGo.SetActive(false);

            isTermHero = heroObject.isTermHeroType;
        }

        // 길드 보스용 영웅
        private void InitAsGuardianHeroObject(GuardianHeroObject guardianHeroObject)
        {
            if (string.IsNullOrEmpty(guardianHeroObject.currentBgGuardinHeroTempleIndex) == false)
            {
                buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(true);

                switch (guardianHeroObject.currentBgGuardinHeroTempleIndex)
                {
                    case "1":
                        buttonHeroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol1";
                        break;
                    case "2":
                        buttonHeroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol2";
                        break;
                    case "3":
                        buttonHeroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol3";
                        break;
                }

            }
            else if (guardianHeroObject.isNewHero)
            {
                buttonHeroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
            }
            else
            {
                buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            }

            if (string.IsNullOrEmpty(guardianHeroObject.currentGuardianHeroQueueIndex) == false)
            {
                buttonHeroListComponent.queueIndexGo.SetActive(true);
                
                switch(guardianHeroObject.currentGuardianHeroQueueIndex)
                {
                    case "1":
                        buttonHeroListComponent.queueIndexSprite.spriteName = "CommonIcon_num1";
                        break;
                    case "2":
                        buttonHeroListComponent.queueIndexSprite.spriteName = "CommonIcon_num2";
                        break;
                    case "3":
                        buttonHeroListComponent.queueIndexSprite.spriteName = "CommonIcon_num3";
                        break;
                }
            }
            else
            {
                buttonHeroListComponent.queueIndexGo.SetActive(false);
            }

            buttonHeroListComponent.heroGradeComponent.gameObject.SetActive(false);

            isTermHero = false;
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickMyHeroListButton()
        {
            if (_myHeroListButtonClick != null)
                _myHeroListButtonClick(this);
        }

        private void Update()
        {
            // Refreshes only while the cooltime image is shown for a term HeroObject, which makes
            // it inactive for empty or guardian slots.
            if (isTermHero &&
                buttonHeroListComponent.cooltimeImage.gameObject.activeSelf &&
                buttonHeroObject is HeroObject)
            {
                // The fill grows from 0 toward 1 as the term runs out.
                buttonHeroListComponent.cooltimeImage.fillAmount = 1.0f - GetRemainingTimeRate(buttonHeroObject as HeroObject);
            }
        }

        /// <summary>
        /// Returns remaining / (remaining + used), with the float cast avoiding integer division.
        /// For example, used 30 and remaining 90 give 0.75, so the fill is 0.25. When remaining is
        /// zero or below it returns 0, which makes the fill full.
        /// </summary>
        private float GetRemainingTimeRate(HeroObject heroObject)
        {
            _usedTime = JWWW.instance.serverTimestamp.GetDuration(heroObject.term_start_ts);
            _remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(heroObject.term_end_ts);
            if(_remainingTime > 0L)
            {
                return _remainingTime / (float)(_remainingTime + _usedTime);
            }

            return 0.0f;
        }
    }
}
