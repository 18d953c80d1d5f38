/*
 * Shows one troop in the barrack window's training list and forwards taps to that window. Init
 * caches the product table and the BarrackWindow, then draws the state, the level stars and an
 * empty count. AddTroopCount and DownTroopCount keep a local count in step with the label. Whether
 * a tap trains or only shows a message depends on the state stored by Init.
 */
using Beebyte.Obfuscator;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class TroopTrainComponent : MonoBehaviour
    {
        /// <summary>
        /// NORMAL and GRAY both show a cost and train when tapped, and differ only in the
        /// thumbnail. DOT shows the barrack level needed instead of a cost.
        /// </summary>
        [Skip]
        public enum ButtonState
        {
            NORMAL,
            GRAY,
            DOT
        }

        public GameObject normalParentGo;
        public GameObject dotParentGo;

        public UISprite troopThumbnail;
        public UISprite troopBackground;

        public UILabel troopLevelLabel;
        public UILabel troopCountLabel;
        public UILabel trainCostLabel;
        public UISprite trainCostTypeIcon;

        public UILabel requiredLevelLabel;

        int _trainCost;
        BarrackWindow _barrackWindow;

        public TroopProductTable cachedProductTable;

        int _troopCount = 0;

        public TroopType troopType { get; set; }
        public ButtonState buttonState { get; set; }
        public NguiController.CostType trainCostType { get; set; }

        public void Init(TroopProductTable productTable, ButtonState state)
        {
            troopType = productTable.troopResourceTable.troopType;

            buttonState = state;
            cachedProductTable = productTable;
            _barrackWindow = WindowManager.instance.GetWindow<BarrackWindow>();

            SetButtonState( state );

            SetTroopLevel();
            SetTroopCount(0);
        }

        /// <summary>
        /// Changes only the look. What a tap does follows buttonState, which is set only by Init.
        /// </summary>
        public void SetButtonState(ButtonState state)
        {
            switch (state)
            {
                case ButtonState.NORMAL:
                    normalParentGo.SetActive(true);
                    dotParentGo.SetActive(false);
                    troopThumbnail.spriteName = cachedProductTable.troopResourceTable.thumnailName;
                    trainCostType = cachedProductTable.trainNectar > 0 ? NguiController.CostType.NECTAR : NguiController.CostType.AETHER;
                    // The cost shown is nectar plus aether, with the icon chosen by whether nectar
                    // is nonzero. For example, 0 nectar and 50 aether shows 50 with the aether
                    // icon.
                    trainCostLabel.text = (cachedProductTable.trainNectar + cachedProductTable.trainAether).ToString();
                    break;

                case ButtonState.GRAY:
                    normalParentGo.SetActive(true);
                    dotParentGo.SetActive(false);
                    troopThumbnail.spriteName = cachedProductTable.troopResourceTable.thumnailName + "B";
                    trainCostType = cachedProductTable.trainNectar > 0 ? NguiController.CostType.NECTAR : NguiController.CostType.AETHER;
                    trainCostLabel.text = (cachedProductTable.trainNectar + cachedProductTable.trainAether).ToString();
                    break;

                case ButtonState.DOT:
                    // The DOT case leaves trainCostType at its previous value, and the icon line
                    // below uses that value.
                    normalParentGo.SetActive(false);
                    dotParentGo.SetActive(true);
                    troopThumbnail.spriteName = cachedProductTable.troopResourceTable.thumnailName + "B";
                    requiredLevelLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UpgradeBarrack), cachedProductTable.requiredBarrackLevel);
                    break;
            }

            troopThumbnail.MakePixelPerfect();

            trainCostTypeIcon.spriteName = trainCostType == NguiController.CostType.NECTAR ? "CommonIcon_Resource_Nectar" : "CommonIcon_Resource_Aether";
        }

        void SetTroopLevel()
        {
            string troopLevelString = string.Empty;
            for (int i = 0; i < cachedProductTable.level; ++i)
            {
                troopLevelString += "*";
            }

            troopLevelLabel.text = troopLevelString;
        }

        public void SetTroopCount(int troopCount = 0)
        {
            _troopCount = troopCount;
            // A count of 3 shows "3x". Zero or less clears the label.
            if (troopCount > 0)
            {
                troopCountLabel.text = string.Format("{0}x", troopCount);
            }
            else
            {
                troopCountLabel.text = string.Empty;
            }
        }

        public void AddTroopCount()
        {
            _troopCount++;
            SetTroopCount(_troopCount);
        }

        public void DownTroopCount()
        {
            // There is no lower bound, and any count of zero or less shows as empty.
            _troopCount--;
            SetTroopCount(_troopCount);
        }

        public void OnClickTrainButton()
        {
            switch (buttonState)
            {
                case ButtonState.NORMAL:
                case ButtonState.GRAY:
                    _barrackWindow.TrainTroop(troopType);
                    break;

                case ButtonState.DOT:
                    // The required level here comes from the player's current-level table for this
                    // troop type, not from cachedProductTable.
                    NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UpgradeBarrack), RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(troopType).requiredBarrackLevel), 5f);
                    break;
            }
        }

        [SkipRename]
        public void ShowTroopInfo()
        {
            _barrackWindow.ShowTroopInfo(cachedProductTable);
        }
    }
}
