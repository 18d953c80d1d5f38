/*
 * Drives one row of the laboratory's multi-search research list. Init stores the research type,
 * the laboratory and the owning info panel. It also caches that type's current-level table, its
 * next-upgrade table and the laboratory's researchable object, so it must run before
 * SetButtonState reads them. SetButtonState picks a state, calls SetLevel and SetResearchCost to
 * fill the labels, then restyles the sprites for that state. A click only hands the row's type
 * back to the info panel.
 */
using UnityEngine;
using System;
using Player;
using Player.Bg;
using LocalizationSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components {
	public class MultiSearchResearchListComponent : ResearchListComponent {
        MultiSearchResearchType _multiSearchResearchType;
        MultiSearchResearchInfo _multiSearchResearchInfo;

        BgMultiSearchTable _currentLevelProductTable;
        /// <summary>
        /// Null when no further upgrade exists; SetButtonState treats that as the maximum level,
        /// and SetResearchCost returns without touching its labels.
        /// </summary>
        BgMultiSearchTable _nextLevelProductTable;

        BgResearchableMultiSearchObject _bgResearchableMultiSearchObject;

		public void Init(MultiSearchResearchType multiSearchResearchType, BgLaboratory bgLaboratory, MultiSearchResearchInfo multiSearchResearchInfo) {
            _multiSearchResearchType = multiSearchResearchType;
			_bgLaboratory = bgLaboratory;
            _multiSearchResearchInfo = multiSearchResearchInfo;

            _currentLevelProductTable = _bgLaboratory.researchData.GetCurrentLevelMultiSearchTable(_multiSearchResearchType);
            _nextLevelProductTable = _bgLaboratory.researchData.GetNextUpgradeMultiSearchTable(_multiSearchResearchType);

            _bgResearchableMultiSearchObject = _bgLaboratory.bgResearchableMultiSearchObject;
		}

		public override void SetButtonState() {
			ButtonState state = ButtonState.NORMAL;

            // The checks run in order, so a row whose type is the main or sub item of the running
            // research shows as normal even when it is maxed or the laboratory is too low.
            if (_bgResearchableMultiSearchObject.isResearching &&
                (_bgResearchableMultiSearchObject.mainResearchingItemType == _multiSearchResearchType || _bgResearchableMultiSearchObject.subResearchingItemType == _multiSearchResearchType)) {
                state = ButtonState.NORMAL;
                SetLevel();
                SetResearchCost();
				requiredLevelLabel.text = string.Empty;
            } else if (_nextLevelProductTable == null) {
				state = ButtonState.MAX_LEVEL;
                requiredLevelLabel.text = LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DevelopedToTheMaximum);
			} else if (_bgLaboratory.bgProductTable.level < _nextLevelProductTable.upgradeRequiredLaboratoryLevel) {
				state = ButtonState.UPGRADE_LABORATORY;
                SetLevel();
				SetResearchCost();
				requiredLevelLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_RequiredLevel), _nextLevelProductTable.upgradeRequiredLaboratoryLevel);
			} else {
				state = ButtonState.NORMAL;
                SetLevel();
				SetResearchCost();
                requiredLevelLabel.text = string.Empty;
			}

			switch (state) {
				case ButtonState.NORMAL:
					normalParentGo.SetActive(true);
					dotParentGo.SetActive(false);

					// Normal rows use the thumbnail name with an M suffix; every other state uses
					// the B variant.
					thumbnail.spriteName = _currentLevelProductTable.thumbnailName + "M";
					background.spriteName = "CommonButton_BigBase_normal";
					GetComponent<UIImageButton>().normalSprite = "CommonButton_BigBase_normal";
					GetComponent<UIImageButton>().hoverSprite = "CommonButton_BigBase_normal";
					break;
				case ButtonState.UPGRADE_BARRACK:
					normalParentGo.SetActive(false);
					dotParentGo.SetActive(true);

					thumbnail.spriteName = _currentLevelProductTable.thumbnailName + "B";
					background.spriteName = "CommonButton_BigBase_BigStroke";
					GetComponent<UIImageButton>().normalSprite = "CommonButton_BigBase_BigStroke";
					GetComponent<UIImageButton>().hoverSprite = "CommonButton_BigBase_BigStroke";
					break;
				case ButtonState.UPGRADE_LABORATORY:
					normalParentGo.SetActive(false);
					dotParentGo.SetActive(true);

					thumbnail.spriteName = _currentLevelProductTable.thumbnailName + "B";
					background.spriteName = "CommonButton_BigBase_BigStroke";
					GetComponent<UIImageButton>().normalSprite = "CommonButton_BigBase_BigStroke";
					GetComponent<UIImageButton>().hoverSprite = "CommonButton_BigBase_BigStroke";
					break;
				case ButtonState.MAX_LEVEL:
					normalParentGo.SetActive(false);
					dotParentGo.SetActive(true);

					thumbnail.spriteName = _currentLevelProductTable.thumbnailName + "B";
					background.spriteName = "CommonButton_BigBase_normal";
					GetComponent<UIImageButton>().normalSprite = "CommonButton_BigBase_normal";
					GetComponent<UIImageButton>().hoverSprite = "CommonButton_BigBase_normal";
					break;
			}

			// Resizes both widgets to the native size of their newly assigned sprites.
			thumbnail.MakePixelPerfect();
			background.MakePixelPerfect();
		}

		protected override void SetLevel() {
            String maxLevelStr = "";

			// One star per level of the current table, e.g. level 3 gives "***"; level 0 or below
			// gives an empty label.
			for (int i = 0; i < _currentLevelProductTable.level; i++) {
				maxLevelStr += "*";
			}
			levelLabel.text = maxLevelStr;
		}

		protected override void SetResearchCost() {
            RenriVo.Manager.EventManager.appliedEventInfo appliedEventInfo = Manager.EventManager.instance.GetAppliedEvent(Base.Event.BaseEvent.EventType.DISCOUNT_MULTISEARCHUPGRADE);

            if (_nextLevelProductTable == null) {
                return;
            }
            // The nectar and aether prices are summed into one figure before the applied event's
            // rate is passed with it to the discount calculation.
            int calculatedCost = Manager.EventManager.instance.CalcDiscountedValue(_nextLevelProductTable.upgradeNectar + _nextLevelProductTable.upgradeAether, appliedEventInfo.rate);

            researchCostLabel.text = calculatedCost.ToString();

            // The single total is checked against a stock only when that resource is part of the
            // price. For example, with nectar 500 and aether 0 only totalNectar is compared, and
            // the label turns red when the total exceeds it.
            if ((calculatedCost > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar && _nextLevelProductTable.upgradeNectar > 0) ||
                 (calculatedCost > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether && _nextLevelProductTable.upgradeAether > 0)) {
                researchCostLabel.color = Color.red;
            } else {
                researchCostLabel.color = Color.white;
            }

			// Nectar gets the icon whenever its price is above zero; otherwise aether is shown.
			NguiController.CostType costType = _nextLevelProductTable.upgradeNectar > 0 ? NguiController.CostType.NECTAR : NguiController.CostType.AETHER;
			researchCostTypeIcon.spriteName = costType == NguiController.CostType.NECTAR ? "CommonIcon_Resource_Nectar" : "CommonIcon_Resource_Aether";
		}

        [Beebyte.Obfuscator.SkipRename]
		override public void OnClickResearchButton() {
            // The row only forwards its type; the info panel decides what the click does.
            _multiSearchResearchInfo.OnClickResearchButton(_multiSearchResearchType);
		}
	}
}
