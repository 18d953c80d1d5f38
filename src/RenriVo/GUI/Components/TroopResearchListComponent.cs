/*
 * Drives one troop row in the laboratory's research list. Init caches the troop's current and next
 * product tables, the highest barrack level and the laboratory's research state. SetButtonState
 * then chooses one of four button states from these cached values, and calls the SetLevel and
 * SetResearchCost overrides for the states that show level and cost. A click is handed to
 * TroopResearchInfo with the troop type. Init must run before SetButtonState, because every branch
 * reads the cached tables.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Bg;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class TroopResearchListComponent : ResearchListComponent
    {
        TroopType _troopType;

        /// <summary>
        /// Set only when a current-level table exists; otherwise it keeps its earlier value.
        /// </summary>
        int troopLevel;

        int _researchCost;

        TroopResearchInfo _troopResearchInfo;
        TroopProductTable _currentLevelProductTable;
        TroopProductTable _nextLevelProductTable;

        TroopData _troopData;
        int _highestBarrackLevel;
        BgResearchableTroopObject _bgResearchableTroopObject;

        public ButtonState buttonState { get; set; }
        public NguiController.CostType researchCostType { get; set; }

        public void Init(TroopType troopTypeArg, BgLaboratory bgLaboratory, TroopResearchInfo troopResearchInfo)
        {
            _troopType = troopTypeArg;
            _bgLaboratory = bgLaboratory;
            _troopResearchInfo = troopResearchInfo;

            _troopData = Main.instance.myPlayerDataManager.playerData.troopData;
            _currentLevelProductTable = _troopData.GetCurrentLevelTroopProductTable(_troopType);
            _nextLevelProductTable = _troopData.GetNextUpgradeTroopProductTable(_troopType);

            List<BgBarrack> barracks = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks;
            // Sorts the player's cached barrack list in place, lowest level first, so the last
            // entry holds the highest level. Example: levels 3, 5, 4 sort to 3, 4, 5, giving 5. At
            // least one barrack must exist for the last index to be valid.
            barracks.Sort((cmp1, cmp2) => cmp1.bgProductTable.level.CompareTo(cmp2.bgProductTable.level));
            _highestBarrackLevel = barracks[barracks.Count - 1].bgProductTable.level;

            if (_currentLevelProductTable != null)
            {
                troopLevel = _currentLevelProductTable.level;
            }

            _bgResearchableTroopObject = _bgLaboratory.bgResearchableTroopObject;
        }

        public override void SetButtonState()
        {
            ButtonState state = ButtonState.NORMAL;

            // A troop in either research slot counts as NORMAL before any other check, so its
            // level and cost stay visible while the research runs.
            if (_bgResearchableTroopObject.isResearching == true
                && (_bgResearchableTroopObject.mainResearchingItemType == _troopType
                    || _bgResearchableTroopObject.subResearchingItemType == _troopType))
            {
                state = ButtonState.NORMAL;
                SetLevel();
                SetResearchCost();
                requiredLevelLabel.text = string.Empty;
            }
            else
            {
                // Checks run in this order: maximum level or no next table first, then the barrack
                // requirement, then the laboratory requirement.
                if (Main.instance.myPlayerDataManager.playerData.troopData.isTroopMaxLevel(_troopType) == true || _nextLevelProductTable == null)
                {
                    state = ButtonState.MAX_LEVEL;
                    requiredLevelLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DevelopedToTheMaximum);
                }
                else
                {
                    // A barrack shortfall shows only the required barrack level; the level and
                    // cost labels are not refreshed in this branch.
                    if (_highestBarrackLevel < _nextLevelProductTable.requiredBarrackLevel)
                    {
                        state = ButtonState.UPGRADE_BARRACK;
                        requiredLevelLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UpgradeBarrack), _nextLevelProductTable.requiredBarrackLevel);
                    }
                    else if (_bgLaboratory.bgProductTable.level < _nextLevelProductTable.upgradeRequiredLaboratoryLevel)
                    {
                        state = ButtonState.UPGRADE_LABORATORY;
                        SetLevel();
                        SetResearchCost();
                        requiredLevelLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LaboratoryWindow_RequiredLevel), _nextLevelProductTable.upgradeRequiredLaboratoryLevel);
                    }
                    else
                    {
                        state = ButtonState.NORMAL;
                        SetLevel();
                        SetResearchCost();
                        requiredLevelLabel.text = string.Empty;
                    }
                }
            }

            // Only NORMAL uses the normal parent and the plain thumbnail. The other states show
            // the dot parent and the "B" thumbnail, and the stroke background marks the two
            // upgrade requirements. Every case reads _currentLevelProductTable.
            switch (state)
            {
                case ButtonState.NORMAL:
                    normalParentGo.SetActive(true);
                    dotParentGo.SetActive(false);

                    thumbnail.spriteName = _currentLevelProductTable.troopResourceTable.thumnailName;
                    background.spriteName = "CommonButton_BigBase_normal";

                    GetComponent<UIImageButton>().normalSprite = "CommonButton_BigBase_normal";
                    GetComponent<UIImageButton>().hoverSprite = "CommonButton_BigBase_normal";
                    break;

                case ButtonState.UPGRADE_BARRACK:
                    normalParentGo.SetActive(false);
                    dotParentGo.SetActive(true);

                    thumbnail.spriteName = _currentLevelProductTable.troopResourceTable.thumnailName + "B";
                    background.spriteName = "CommonButton_BigBase_BigStroke";

                    GetComponent<UIImageButton>().normalSprite = "CommonButton_BigBase_BigStroke";
                    GetComponent<UIImageButton>().hoverSprite = "CommonButton_BigBase_BigStroke";
                    break;

                case ButtonState.UPGRADE_LABORATORY:
                    normalParentGo.SetActive(false);
                    dotParentGo.SetActive(true);

                    thumbnail.spriteName = _currentLevelProductTable.troopResourceTable.thumnailName + "B";
                    background.spriteName = "CommonButton_BigBase_BigStroke";

                    GetComponent<UIImageButton>().normalSprite = "CommonButton_BigBase_BigStroke";
                    GetComponent<UIImageButton>().hoverSprite = "CommonButton_BigBase_BigStroke";
                    break;

                case ButtonState.MAX_LEVEL:
                    normalParentGo.SetActive(false);
                    dotParentGo.SetActive(true);

                    thumbnail.spriteName = _currentLevelProductTable.troopResourceTable.thumnailName + "B";
                    background.spriteName = "CommonButton_BigBase_normal";

                    GetComponent<UIImageButton>().normalSprite = "CommonButton_BigBase_normal";
                    GetComponent<UIImageButton>().hoverSprite = "CommonButton_BigBase_normal";
                    break;
            }

            // MakePixelPerfect resizes each sprite to its native size once the sprite names have
            // changed.
            thumbnail.MakePixelPerfect();
            background.MakePixelPerfect();
        }

        protected override void SetLevel()
        {
            string levelString = string.Empty;
            for (int i = 0; i < _currentLevelProductTable.level; ++i)
            {
                levelString += "*";
            }
            levelLabel.text = levelString;
        }

        protected override void SetResearchCost()
        {
            EventManager.appliedEventInfo info = new EventManager.appliedEventInfo();
            info = EventManager.instance.GetAppliedEvent(Base.Event.BaseEvent.EventType.DISCOUNT_TROOPUPGRADE, false, null, 1);

            // Nectar and aether are added before the discount, so the result is one price in
            // whichever resource is nonzero. For example, 1000 nectar and 0 aether gives the
            // discounted value of 1000, charged in nectar.
            int rate = EventManager.instance.CalcDiscountedValue(_nextLevelProductTable.upgradeNectar + _nextLevelProductTable.upgradeAether, info.rate);

            researchCostType = _nextLevelProductTable.upgradeNectar > 0 ? NguiController.CostType.NECTAR : NguiController.CostType.AETHER;
            researchCostLabel.text = rate.ToString();
            // The price turns red when the player's total of the resource being charged is below
            // it.
            if ((rate > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar && _nextLevelProductTable.upgradeNectar > 0) || (rate > Main.instance.myPlayerDataManager.playerData.bgData.totalAether && _nextLevelProductTable.upgradeAether > 0))
            {
                researchCostLabel.color = Color.red;
            }
            else
            {
                researchCostLabel.color = Color.white;
            }

            researchCostTypeIcon.spriteName = researchCostType == NguiController.CostType.NECTAR ? "CommonIcon_Resource_Nectar" : "CommonIcon_Resource_Aether";
        }

        [SkipRename]
        public override void OnClickResearchButton()
        {
            // The button holds no research logic; it passes only its troop type on.
            _troopResearchInfo.OnClickTroopButton(_troopType);
        }
    }
}
