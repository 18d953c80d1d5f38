/*
 * Shows the price of resuming a hades mission after a loss and charges it when the player accepts.
 * The result window fills InitArguments, and Init copies it into labels. For each of gem, nectar
 * and aether it shows a full price ("before") with a line sprite sized to that label's width, next
 * to the discounted price ("after"), plus an extra continue fee in gem. Init also fills a grid
 * with the deployed heroes and one entry per stack of dead troops, and derives the two gem totals
 * that the buttons charge. The continue button spends gem, nectar and aether and sends an action
 * log; the mission only resumes in that request's callback. The other button charges only the
 * discounted gem and then exits. If gem is short, either button shows a one-button popup whose
 * confirm also exits the mission.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Hero;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class HadesMissionContinueWindow : BaseWindow
    {
        /// <summary>
        /// Prices the continue screen shows and charges. gem, nectar and aether are full prices,
        /// shown for comparison only. The discount fields are what the buttons actually charge.
        /// continueGem is an extra fee that only the continue button adds. Continuing is refused
        /// when isEnableContinue is false or isDestroyMyTownhall is true.
        /// </summary>
        public class InitArguments
        {
            public int gem;
            public int discountGem;
            public int nectar;
            public int discountNectar;
            public int aether;
            public int discountAether;
            public int continueGem;

            public bool isEnableContinue;
            public bool isDestroyMyTownhall;
        }

        public UIGrid draggableGrid;
        public GameObject heroComponentPrefab;
        public GameObject troopComponentPrefab;

        public UILabel beforeGemLabel;
        public UILabel beforeNectarLabel;
        public UILabel beforeAetherLabel;

        public UISprite beforeGemLine;
        public UISprite beforeNectarLine;
        public UISprite beforeAetherLine;

        public UILabel afterGemLabel;
        public UILabel afterNectarLabel;
        public UILabel afterAetherLabel;

        public UILabel continueGemLabel;
        public UIImageButton continueButton;
        
        public UILabel defaultDiscountLabel;

        /// <summary>
        /// Gem total charged by the continue button (discounted gem plus continue fee), and gem
        /// total charged by the revive-and-return button (discounted gem only).
        /// </summary>
        private int _continueGem;
        private int _returnTownGem;

        private InitArguments _initArgs;

        public override void Init(object arg)
        {
            base.Init(arg);

            // The caller must pass an InitArguments, since the field reads below use the result of
            // this cast without a null check.
            _initArgs = arg as InitArguments;
            
            // The button starts green and turns white when continuing is refused. UpdateImage runs
            // only after both branches, so it applies whichever sprite set is final.
            continueButton.normalSprite = "CommonButton_CapsuleGreen_normal";
            continueButton.hoverSprite = "CommonButton_CapsuleGreen_normal";
            continueButton.pressedSprite = "CommonButton_CapsuleGreen_normal";

            if (!_initArgs.isEnableContinue || _initArgs.isDestroyMyTownhall)
            {
                continueButton.normalSprite = "CommonButton_CapsuleWhite_normal";
                continueButton.hoverSprite = "CommonButton_CapsuleWhite_normal";
                continueButton.pressedSprite = "CommonButton_CapsuleWhite_normal";
            }

            continueButton.UpdateImage();

            if (afterGemLabel != null)
                afterGemLabel.text = _initArgs.discountGem.ToString();

            // Example: discountGem 40 and continueGem 50 make continuing cost 90 gem, while
            // reviving and returning costs 40.
            _continueGem = _initArgs.discountGem+ _initArgs.continueGem;
            _returnTownGem = _initArgs.discountGem;

            if (continueGemLabel != null)
                continueGemLabel.text = _initArgs.continueGem.ToString("#,0");

            if (beforeGemLabel != null)
            {
                beforeGemLabel.text = _initArgs.gem.ToString();
                if (beforeGemLine != null)
                {
                    // Line width is the label's text width times the label's x scale, plus 15, so
                    // the line runs past the text. The line's y and z scale are kept as they are.
                    beforeGemLine.transform.localScale = new Vector3(beforeGemLabel.relativeSize.x * beforeGemLabel.transform.localScale.x + 15.0f, beforeGemLine.transform.localScale.y, beforeGemLine.transform.localScale.z);
                }
            }

            if (afterNectarLabel != null)
                afterNectarLabel.text = _initArgs.discountNectar.ToString();

            if (beforeNectarLabel != null)
            {
                beforeNectarLabel.text = _initArgs.nectar.ToString();
                if (beforeNectarLine != null)
                {
                    beforeNectarLine.transform.localScale = new Vector3(beforeNectarLabel.relativeSize.x * beforeNectarLabel.transform.localScale.x + 15.0f, beforeNectarLine.transform.localScale.y, beforeNectarLine.transform.localScale.z);
                }
            }

            if (afterAetherLabel != null)
                afterAetherLabel.text = _initArgs.discountAether.ToString();

            if (beforeAetherLabel != null)
            {
                beforeAetherLabel.text = _initArgs.aether.ToString();
                if (beforeAetherLine != null)
                {
                    beforeAetherLine.transform.localScale = new Vector3(beforeAetherLabel.relativeSize.x * beforeAetherLabel.transform.localScale.x + 15.0f, beforeAetherLine.transform.localScale.y, beforeAetherLine.transform.localScale.z);
                }
            }

            // Clears earlier entries so that a second Init does not add a second copy of every
            // hero and troop.
            RenriVoUtility.DeleteChildObject(draggableGrid.gameObject);

            IEnumerable<BaseHeroObject> heroObjects = Main.instance.myPlayerDataManager.playerData.heroData.deployedHeroObjects;
            // Dead troops come grouped by type, and each group becomes at most one grid entry.
            Dictionary<TroopType, List<TroopObject>> troopObjects = Main.instance.hadesMissionController.GetDeadTroopObjectAllList();

            CreateHeroComponent(heroObjects);

            foreach (KeyValuePair<TroopType, List<TroopObject>> kvp in troopObjects)
            {
                CreateTroopComponent(kvp.Value);
            }

            // Puts the configured gem discount rate into the localized title's format string.
            defaultDiscountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_DCTitle), ConfigDataTable.instance.nextBattleGemDiscountRate);
        }

        public override void Close()
        {
            base.Close();
        }

        public override void BackButton()
        {
            // Back acts like the close button and pops only this window, which leaves the result
            // window beneath it.
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickContinueHadesMissionButton()
        {
            // The townhall check comes first, so its 5-second message appears even when
            // isEnableContinue is also false.
            if (_initArgs.isDestroyMyTownhall)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HadesPortalResult_Continue), 5.0f);
                return;
            }

            if (!_initArgs.isEnableContinue)
                return;

            // The full continue total must fit in the current gem balance. Every window is popped
            // before anything is spent.
            if (_continueGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
            {
                WindowManager.instance.PopAllWindow();

                Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_continueGem);
                Main.instance.hadesMissionController.SpendNectar(_initArgs.discountNectar);
                Main.instance.hadesMissionController.SpendAether(_initArgs.discountAether);

                // The count goes up before it is sent, so the first continue reports 1. The result
                // window also uses this count to price the next continue fee.
                Main.instance.hadesMissionController.continueCount++;

                NetworkManager.instance.RequestActionLogHadesMissionContinueBattle(Main.instance.hadesMissionController.continueCount, ResponseSendActionLog);
            }
            else
            {
                OneButtonPopup.InitArguments arg = new OneButtonPopup.InitArguments();
                arg.titleText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemTitle);
                arg.descText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemDesc);
                arg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                arg.buttonClickHandler = OnClickOk;
                arg.buttonArg = null;
                arg.resourceType = BasePopup.ResourceType.NONE;
                arg.disableClose = true;
                PopupManager.instance.Enqueue<OneButtonPopup>(arg);
            }
        }

        /// <summary>
        /// Runs as the callback of the continue action log. It records the gem spent and only then
        /// resumes the mission through ContinueMission.
        /// </summary>
        void ResponseSendActionLog(WWWItem p_item)
        {
            FiveRocksManager.instance.TrackHadesMissionContinue(Main.instance.hadesMissionController.hadesMissionId, _continueGem);
            FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HADES_MISSION_CONTINUE, _continueGem);
            Main.instance.hadesMissionController.ContinueMission();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickReviveHeroTroopAndReturnButton()
        {
            // This path spends only the discounted gem; nectar and aether are left untouched. It
            // reports a continue count of 0, and its callback pops all windows and exits the
            // mission.
            if (_returnTownGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_returnTownGem);
                NetworkManager.instance.RequestActionLogHadesMissionContinueBattle(0, OnClickOk);
            }
            else
            {
                OneButtonPopup.InitArguments arg = new OneButtonPopup.InitArguments();
                arg.titleText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemTitle);
                arg.descText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemDesc);
                arg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                arg.buttonClickHandler = OnClickOk;
                arg.buttonArg = null;
                arg.resourceType = BasePopup.ResourceType.NONE;
                arg.disableClose = true;
                PopupManager.instance.Enqueue<OneButtonPopup>(arg);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickOk(object arg)
        {
            WindowManager.instance.PopAllWindow();
            Main.instance.hadesMissionController.Exit();
        }

        void CreateHeroComponent(IEnumerable<BaseHeroObject> heroObjects)
        {
            // Each deployed hero gets a face texture, a level label and a grade. Its entry is
            // scaled to 0.7, parented under the grid and placed at the local origin. The grid lays
            // out all entries once, after the loop.
            foreach (BaseHeroObject heroObject in heroObjects)
            {
                GameObject go = GameObject.Instantiate(heroComponentPrefab) as GameObject;
                HeroListComponent component = go.GetComponent<HeroListComponent>();
                component.emptyButtonGo.SetActive(true);
                component.mainTexture.mainTexture = heroObject.heroResourceTable.heroFaceTexture;
                component.nameLabel.text = string.Format("Lv {0}", heroObject.level);
                component.heroGradeComponent.Init(heroObject.heroProductTable, true);

                component.transform.parent = draggableGrid.transform;
                component.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
                component.transform.localPosition = Vector3.zero;
            }
            draggableGrid.repositionNow = true;
        }

        void CreateTroopComponent(List<TroopObject> troopObjects)
        {
            // An empty list creates nothing. The troop type is judged only from the first element,
            // and donation stacks are skipped entirely.
            if (troopObjects.Count > 0)
            {
                if (troopObjects[0].troopType == TroopType.DONATION)
                {
                    return;
                }
                GameObject go = GameObject.Instantiate(troopComponentPrefab) as GameObject;
                TroopListComponent component = go.GetComponent<TroopListComponent>();
                component.troopLevelLabel.text = string.Empty;
                // Builds one star per troop level, so a level 3 troop shows "***".
                for (int i = 0; i < troopObjects[0].troopProductTable.level; i++)
                {
                    component.troopLevelLabel.text += "*";
                }
                component.troopThumnailSprite.spriteName = troopObjects[0].troopResourceTable.thumnailName;
                // The count label shows the stack size, for example "x 5".
                component.troopCountLabel.text = string.Format("x {0}", troopObjects.Count.ToString());

                component.transform.parent = draggableGrid.transform;
                component.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
                component.transform.localPosition = Vector3.zero;
                draggableGrid.repositionNow = true;
            }
        }
    }
}
