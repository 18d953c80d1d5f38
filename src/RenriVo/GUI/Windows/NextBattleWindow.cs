/*
 * Shows a popup between battles that lists the player's fallen heroes and troops and offers
 * continuing for a cost in gem, nectar and aether, shown both before and after the discount. Init
 * fills every label from an InitArguments, rebuilds the unit grid, and sets the revive checkbox
 * and the transfer controls. UseReviveItem switches the after-discount labels between zero and the
 * stored discounted values, and writes the checkbox state back into the shared _initArgs. The
 * first button passes the checkbox state to the caller's handler once per Init. The second button
 * and the back button pop the window and then call the caller's handler with the stored argument.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using Player;
using Player.Boosting;
using Player.Hero;
using Player.Troop;

namespace RenriVo.GUI.Windows
{
    public class NextBattleWindow : BaseWindow
    {
        /// <summary>
        /// OnClickFirstButton passes its isChecked value to the first handler, and UseReviveItem
        /// copies that value into _initArgs.
        /// </summary>
        public UICheckbox reviveItemCheckBox;
        public UILabel reviveItemLabel;

        public UILabel titleLabel;
        public UILabel descLabel;
        public UILabel unitInfoLabel;

        /// <summary>
        /// The before labels show the undiscounted cost. Init stretches each line sprite to its
        /// label's rendered width plus 15 units, so the line spans the number.
        /// </summary>
        public UILabel   beforeGemLabel;
        public UILabel   beforeNectarLabel;
        public UILabel   beforeAetherLabel;
        public UISprite  beforeGemLine;
        public UISprite  beforeNectarLine;
        public UISprite  beforeAetherLine;
        /// <summary>
        /// The after labels show the discounted cost, or "0" while the revive checkbox is checked.
        /// </summary>
        public UILabel   afterGemLabel;
        public UILabel   afterNectarLabel;
        public UILabel   afterAetherLabel;
        public UIImageButton firstButton;
        public UIImageButton secondButton;
        public UILabel   firstButtonLabel;
        public UILabel   secondButtonLabel;


        public GameObject feverDescLabelObj;

        /// <summary>
        /// These show the player's current gem and total nectar, not the cost of continuing.
        /// </summary>
        public UILabel   obtainingNectarLabel;
        public UILabel obtainingGemLabel;
        /// <summary>
        /// Parent of the hero and troop entries. Init empties it first, so opening the window again
        /// does not stack old entries.
        /// </summary>
        public UIGrid draggableGrid;

        public GameObject     heroComponentPrefab;
        public GameObject     troopComponentPrefab;

        public GameObject feverModeEffectGo;

        /// <summary>
        /// The transfer button is shown only to guild members whose donation housing is empty. When
        /// donated troops are present, transferDimButton is shown in its place.
        /// </summary>
        public UIImageButton  transferButton;
        public GameObject     transferDimButton;
        public GameObject     transferBackgroundGo;
        public UILabel        defaultDiscountLabel;

        public GameObject discountGo;
        public UILabel discountLabel;


        /// <summary>
        /// Taken from secondButtonArg only when secondButton exists, and passed to the second
        /// handler.
        /// </summary>
        private object              _secondDelegateParam;
        private int _totalDiscountRate;
        /// <summary>
        /// The discounted gem cost, kept so that UseReviveItem can restore the label when the
        /// checkbox is cleared. It is captured only when afterGemLabel exists.
        /// </summary>
        private int _afterGem;

        /// <summary>
        /// Holds the caller's object itself, so the isReviveItemChecked value that UseReviveItem
        /// writes here is visible to any caller that keeps a reference.
        /// </summary>
        private InitArguments            _initArgs;
        /// <summary>
        /// Reset in each Init and set when the first handler fires, so repeated taps reach the
        /// handler only once per opening.
        /// </summary>
        private bool _isNextBattleButtonClicked;

        /// <summary>
        /// The first-button label color chosen in Init (red when the player cannot afford the
        /// cost). UseReviveItem restores it when the checkbox is cleared.
        /// </summary>
        private Color _firstButtonColor;

        [Beebyte.Obfuscator.SkipAttribute]
        public enum WindowType
        {
            ATTACK_BATTLE_RESULT,
            SPECIAL_MISSION_RESULT,
            ATTACK_MISSION_RESULT,
            DEFENSE_MISSION_RESULT,
        }

        /// <summary>
        /// gem, nectar and aether are the costs before the discount, and the discount fields are
        /// the costs after it. The handlers and their arguments are wired to the two buttons in
        /// Init.
        /// </summary>
        public class InitArguments
        {
            public string titleText;
            public string descText;
            public int    gem;
            public int    discountGem;
            public int    nectar;
            public int    discountNectar;
            public int aether;
            public int discountAether;
            public string firstButtonText;
            public string secondButtonText;
            public FirstButtonClickDelegate firstButtonClickHandler;
            public object                   firstButtonArg;
            public SecondButtonClickDelegate secondButtonClickHandler;
            public object                    secondButtonArg;
            public bool isReviveItemChecked;
            public WindowType windowType;
        }

        /// <summary>
        /// If arg is not an InitArguments, Init returns right after base.Init and leaves every
        /// label and handler as it was before.
        /// </summary>
        public override void Init(object arg)
        {
            base.Init(arg);

            if (!(arg is InitArguments))
                return;

            _initArgs = (InitArguments)arg;


            if (titleLabel != null)
            {
                titleLabel.text = _initArgs.titleText;
            }

            if (descLabel != null)
                descLabel.text = _initArgs.descText;

            if (afterGemLabel != null)
            {
                afterGemLabel.text = _initArgs.discountGem.ToString();
                _afterGem          = _initArgs.discountGem;
            }

            if (beforeGemLabel != null)
            {
                beforeGemLabel.text = _initArgs.gem.ToString();

                if (beforeGemLine != null)
                {
                    // Example: a label with relativeSize.x 1.8 and localScale.x 24 gives an x
                    // scale of 1.8 × 24 + 15 = 58.2. The y and z scales are kept.
                    beforeGemLine.transform.localScale = new Vector3((beforeGemLabel.relativeSize.x * beforeGemLabel.transform.localScale.x) + 15, beforeGemLine.transform.localScale.y, beforeGemLine.transform.localScale.z);
                }
            }

            if (afterNectarLabel != null)
                afterNectarLabel.text = _initArgs.discountNectar.ToString();

            if (beforeNectarLabel != null)
            {
                beforeNectarLabel.text = _initArgs.nectar.ToString();

                if (beforeNectarLine != null)
                {
                    beforeNectarLine.transform.localScale = new Vector3((beforeNectarLabel.relativeSize.x * beforeNectarLabel.transform.localScale.x) + 15, beforeNectarLine.transform.localScale.y, beforeNectarLine.transform.localScale.z);
                }
            }

            if (afterAetherLabel != null)
                afterAetherLabel.text = _initArgs.discountAether.ToString();

            if (beforeAetherLabel != null)
            {
                beforeAetherLabel.text = _initArgs.aether.ToString();

                if (beforeAetherLine != null)
                {
                    beforeAetherLine.transform.localScale = new Vector3((beforeAetherLabel.relativeSize.x * beforeAetherLabel.transform.localScale.x) + 15, beforeAetherLine.transform.localScale.y, beforeAetherLine.transform.localScale.z);
                }
            }

            // Assigning an event inside its class replaces every earlier subscriber, so reopening
            // the window never stacks handlers.
            if (firstButton != null)
            {
                firstButtonLabel.text   = _initArgs.firstButtonText;
                firstButtonClickHandler = _initArgs.firstButtonClickHandler;
            }

            if (secondButton != null)
            {
                secondButtonLabel.text   = _initArgs.secondButtonText;
                _secondDelegateParam     = _initArgs.secondButtonArg;
                secondButtonClickHandler = _initArgs.secondButtonClickHandler;

            }

            // The checkbox and the labels below are used without null checks, so they must be
            // assigned in the prefab. The earlier choice is kept only while a revive item is
            // still usable, as for enabling the checkbox below.
            reviveItemCheckBox.isChecked = _initArgs.isReviveItemChecked &&
                (Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem > 0 ||
                 Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount      > 0 &&
                 Main.instance.myPlayerDataManager.playerData.basicData.guildUid             > 0) &&
                _initArgs.gem > 0;

            // Only the gem label is zeroed here. Nectar and aether keep their discounted values
            // until UseReviveItem runs.
            if (reviveItemCheckBox.isChecked)
                afterGemLabel.text = "0".ToString();




            // The discount panel starts hidden each time the window opens.
            discountGo.SetActive(false);
            obtainingGemLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString();
            obtainingNectarLabel.text = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar.ToString();

            RenriVoUtility.DeleteChildObject(draggableGrid.gameObject, false);

            IEnumerable<BaseHeroObject> myDeployedHeroObjects = Main.instance.myPlayerDataManager.playerData.heroData.deployedHeroObjects;
            // The troop entries come only from deployed troops that are dead.
            var totalTroopObjects     = Main.instance.myPlayerDataManager.playerData.troopData.GetDeadDeployedTroopObjects();

            // Multi-search attacks, defense and both mission modes list the deployed heroes. Other
            // modes list the heroes in the attack controller's hero temple. The overload is picked
            // by the argument's static type, and the unit-info text is chosen to match the list.
            if (Main.instance.myPlayerDataManager.isMultiSearchAttack ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE     ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION          ||
                Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                CreateHeroComponent(myDeployedHeroObjects);
                unitInfoLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_UnitInfo);
            }
            else
            {
                CreateHeroComponent(Main.instance.attackController.heroObjectsInHeroTemple);
                unitInfoLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattleWindow_InstantUnitInfo);
            }

            CreateTroopListByTroopType(totalTroopObjects);

            //부활석이 있을때 체크박스는 활성화 시킨다.
            if ((Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem > 0 ||
                 Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount      > 0 &&
                 Main.instance.myPlayerDataManager.playerData.basicData.guildUid             > 0) &&
                _initArgs.gem > 0)
            {
                // && binds tighter than ||. With purchased 0, count 2 and guild 0, the test fails.
                // With purchased 1, it passes with or without a guild. In every case the gem cost
                // must be above 0.
                reviveItemCheckBox.enabled = true;

                // Passing true also collects inactive child sprites, so hidden parts such as the
                // check mark get the same tint.
                UISprite[] uiSprites = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);

                foreach (var uiSprite in uiSprites)
                {
                    uiSprite.color = Color.white;
                }
            }
            else
            {
                reviveItemCheckBox.enabled = false;

                UISprite[] uiSprites = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);

                foreach (var uiSprite in uiSprites)
                {
                    uiSprite.color = Color.gray;
                }
            }

            // A guild member or a holder of purchased items sees the sum of both counts; for
            // example, 2 + 3 shows 5. Anyone else sees the no-guild message.
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 ||
                Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem > 0)
            {
                reviveItemLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_ReviveRemain),
                    Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount + Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem);
            }
            else
            {
                reviveItemLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_ReviveNoGuild);
            }

            // Lets the first button fire again on this new opening.
            _isNextBattleButtonClicked = false;

            if (_initArgs.windowType == WindowType.ATTACK_BATTLE_RESULT)
            {
                var isFeverMode = Main.instance.myPlayerDataManager.playerData.basicData.feverMode ||
                            Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(
                                BoostingCouponType.BATTLE_FEVER);
                feverModeEffectGo.SetActive(isFeverMode);

                // Guild members get a usable transfer button only while their donation housing is
                // empty. Otherwise they get the dimmed one, and players without a guild get
                // neither.
                if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
                {
                    if (Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0)
                    {
                        if (transferButton != null)
                            transferButton.gameObject.SetActive(false);

                        if (transferDimButton != null)
                            transferDimButton.SetActive(true);
                    }
                    else
                    {
                        if (transferButton != null)
                            transferButton.gameObject.SetActive(true);

                        if (transferDimButton != null)
                            transferDimButton.SetActive(false);
                    }
                }
                else
                {
                    if (transferButton != null)
                        transferButton.gameObject.SetActive(false);

                    if (transferDimButton != null)
                        transferDimButton.SetActive(false);
                }


                // The background is tied to guild membership alone, so it stays visible even
                // behind the dimmed button.
                transferBackgroundGo.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0);
            }
            else if (_initArgs.windowType == WindowType.ATTACK_MISSION_RESULT ||
                _initArgs.windowType == WindowType.DEFENSE_MISSION_RESULT||
                _initArgs.windowType == WindowType.SPECIAL_MISSION_RESULT)
            {
                feverModeEffectGo.SetActive(false);
                transferBackgroundGo.SetActive(false);

                transferButton.gameObject.SetActive(false);
                transferDimButton.SetActive(false);
            }

            // Example: with gem 40 and discountGem 50, the label turns red when the box is
            // unchecked. It stays white when the box is checked, because the cost then shows as 0.
            if (Main.instance.myPlayerDataManager.playerData.basicData.gem < _initArgs.discountGem &&
                reviveItemCheckBox != null
                && !reviveItemCheckBox.isChecked)
            {
                firstButtonLabel.color = Color.red;
            }
            else
            {
                firstButtonLabel.color = Color.white;
            }

            // Saved after the color is decided, so UseReviveItem can return to it.
            _firstButtonColor = firstButtonLabel.color;
            // The config discount rate is formatted into the localized discount title.
            defaultDiscountLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattlePopup_DCTitle), ConfigDataTable.instance.nextBattleGemDiscountRate);

        }

        /// <summary>
        /// Clears the texts that Init sets, so the next opening does not briefly show stale text.
        /// </summary>
        public override void Close()
        {
            base.Close();

            titleLabel.text   = null;
            descLabel.text    = null;
            firstButtonLabel.text = null;
            secondButtonLabel.text = null;

        }

        /// <summary>
        /// Back acts like the second button: it pops the window and then runs the second handler.
        /// </summary>
        public override void BackButton()
        {
            OnClickSecondButton();
        }

        public delegate void FirstButtonClickDelegate(object arg);

        /// <summary>
        /// Invoked with the checkbox state, boxed as an object.
        /// </summary>
        public event FirstButtonClickDelegate firstButtonClickHandler;

        public delegate void SecondButtonClickDelegate(object arg);

        public event SecondButtonClickDelegate secondButtonClickHandler;

        /// <summary>
        /// Makes entries only for heroes whose isAlive is false. Living heroes are skipped.
        /// </summary>
        private void CreateHeroComponent(List<HeroObject> heroObjectList)
        {

            foreach (var heroObject in heroObjectList)
            {
                if (heroObject.isAlive)
                    continue;

                var go = Instantiate(heroComponentPrefab) as GameObject;
                var hlc = go.GetComponent<HeroListComponent>();

                hlc.emptyButtonGo.SetActive(true);

                hlc.mainTexture.mainTexture = heroObject.heroResourceTable.heroFaceTexture;
                hlc.nameLabel.text          = string.Format("Lv {0}", heroObject.level);
                hlc.heroGradeComponent.Init(heroObject.heroProductTable, true);

                // Reparenting keeps the world transform, so the local scale and position are set
                // afterwards to fit the grid.
                hlc.transform.parent     = draggableGrid.transform;
                hlc.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
                hlc.transform.localPosition = Vector3.zero;

            }

            // Asks the grid to lay out its new children.
            draggableGrid.repositionNow = true;
        }

        /// <summary>
        /// Unlike the List overload, this adds an entry for every hero, with no isAlive filter.
        /// </summary>
        private void CreateHeroComponent(IEnumerable<BaseHeroObject> heroObjects)
        {
            foreach (var heroObject in heroObjects)
            {
                var go  = Instantiate(heroComponentPrefab) as GameObject;
                var hlc = go.GetComponent<HeroListComponent>();


                hlc.emptyButtonGo.SetActive(true);

                hlc.mainTexture.mainTexture = heroObject.heroResourceTable.heroFaceTexture;
                hlc.nameLabel.text          = string.Format("Lv {0}", heroObject.level);
                hlc.heroGradeComponent.Init(heroObject.heroProductTable, true);

                hlc.transform.parent     = draggableGrid.transform;
                hlc.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
                hlc.transform.localPosition = Vector3.zero;
            }

            draggableGrid.repositionNow = true;
        }

        /// <summary>
        /// Groups troops by troopType and skips external and donation troops. For example, three
        /// troops of one type and one of another give two entries, "x 3" and "x 1".
        /// </summary>
        private void CreateTroopListByTroopType(List<TroopObject> totalTroopObjects)
        {
            var troopObjectContainer = new Dictionary<TroopType, List<TroopObject>>();

            for (int i = 0; i < totalTroopObjects.Count; i++)
            {
                var type     = totalTroopObjects[i].troopType;
                var troopObj = totalTroopObjects[i];

                if (troopObj.isExternal)
                    continue;

                if (troopObj.troopType == TroopType.DONATION)
                    continue;

                if (troopObjectContainer.ContainsKey(type))
                {
                    troopObjectContainer[type].Add(troopObj);
                }
                else
                {
                    var newList = new List<TroopObject>();
                    newList.Add(troopObj);

                    troopObjectContainer.Add(type, newList);
                }
            }

            foreach (var kvp in troopObjectContainer)
            {
                CreateTroopComponent(kvp.Value);
            }
        }

        /// <summary>
        /// Builds one entry per group, using the first troop's tables for the thumbnail and the
        /// level stars. An empty list creates nothing.
        /// </summary>
        private void CreateTroopComponent(List<TroopObject> troopObjects)
        {
            if (troopObjects.Count > 0)
            {
                if (troopObjects[0].troopType == TroopType.DONATION)
                    return;

                var go  = Instantiate(troopComponentPrefab) as GameObject;
                var tlc = go.GetComponent<TroopListComponent>();

                tlc.troopLevelLabel.text = string.Empty;

                // One "*" per level, so level 3 shows "***".
                for (int i = 0; i < troopObjects[0].troopProductTable.level; i++)
                {
                    tlc.troopLevelLabel.text += "*";
                }

                tlc.troopThumnailSprite.spriteName = troopObjects[0].troopResourceTable.thumnailName;
                // The count is the number of troops of this type in the group.
                tlc.troopCountLabel.text           = string.Format("x {0}", troopObjects.Count.ToString());

                tlc.transform.parent     = draggableGrid.transform;
                tlc.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
                tlc.transform.localPosition = Vector3.zero;

                draggableGrid.repositionNow = true;
            }
        }


        /// <summary>
        /// A player with no guild and no purchased items gets a message, and the checkbox state is
        /// not copied. If either revive count is above 0, the checkbox state is stored and the
        /// three after labels switch to "0" or back to the saved discounted values. With no items
        /// left, the flag is cleared.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void UseReviveItem()
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid             <= 0 &&
                Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem <= 0)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
                        LocalizationSystem.LocalizationType.NextBattleButton_ClickDesc),
                    5f);
                return;
            }

            if (Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0 ||
                Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem > 0)
            {
                _initArgs.isReviveItemChecked = reviveItemCheckBox.isChecked;

                if (reviveItemCheckBox.isChecked)
                {
                    afterGemLabel.text = "0";
                    afterNectarLabel.text = "0";
                    afterAetherLabel.text = "0";
                    // A free continuation can't be unaffordable, so the warning color is dropped
                    // while the box is checked.
                    firstButtonLabel.color = Color.white;
                }
                else
                {
                    afterGemLabel.text = _afterGem.ToString();
                    afterNectarLabel.text = _initArgs.discountNectar.ToString();
                    afterAetherLabel.text = _initArgs.discountAether.ToString();
                    firstButtonLabel.color = _firstButtonColor;
                }
            }
            else //보유 도배 수치가 0일 경우
            {
                _initArgs.isReviveItemChecked = false;
            }
        }

        /// <summary>
        /// Returns early after one successful call. The guard is set only when a handler exists, so
        /// a tap with no handler can be repeated. An active fever mode is recorded in prevFeverMode
        /// before the handler runs.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickFirstButton()
        {
            if (_isNextBattleButtonClicked)
                return;

            if (firstButtonClickHandler != null)
            {
                _isNextBattleButtonClicked = true;

                if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
                {
                    Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode = true;
                }

                firstButtonClickHandler(reviveItemCheckBox.isChecked);
            }
        }

        /// <summary>
        /// Pops the top window first and then calls the handler with the argument stored in Init.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickSecondButton()
        {
            WindowManager.instance.PopWindow(null);

            if (secondButtonClickHandler != null)
            {
                secondButtonClickHandler(_secondDelegateParam);
            }
        }

        /// <summary>
        /// When donated troops are already present, shows a message and stops. Otherwise it
        /// dequeues from the popup manager and opens the donation window with only its receive tab
        /// enabled.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickTransferButton()
        {
            if (Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
                        LocalizationSystem.LocalizationType.DontaionSystemMessage_AlreadyPrepared),
                    5f);
                return;
            }

            if (transferButton != null)
            {
                PopupManager.instance.Dequeue();
                DonationWindow.InitArguments donateArgs = new DonationWindow.InitArguments();
                donateArgs.enableReceiveTabOnly = true;
                WindowManager.instance.PushWindow<DonationWindow>(donateArgs, true);
            }
        }
    }
}
