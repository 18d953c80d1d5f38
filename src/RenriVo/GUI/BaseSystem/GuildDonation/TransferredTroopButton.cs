/*
 * Shows a transferred troop as a count label, a row of level stars and an icon. The button is
 * hidden when the count is 0 or less, and the count and level labels are rewritten only when their
 * values change.
 */
using UnityEngine;

using TroopType = Player.Troop.TroopType;

namespace RenriVo.GUI.BaseSystem.GuildDonation
{
    public class TransferredTroopButton : MonoBehaviour
    {
        private int _troopCount = 0;
        private int _troopLevel = 0;

        #region inspector variables
        public UILabel troopCountLabelUi = null;
        public UILabel troopLevelLabelUi = null;
        public UISprite troopImageIcon = null;
        #endregion

        public void Init(int troopCount, int troopLevel, TroopType troopType = TroopType.NONE)
        {
            if (troopCount > 0)
            {
                gameObject.SetActive(true);

                if (troopCount != _troopCount)
                {
                    troopCountLabelUi.text = string.Format("x{0}", troopCount);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }

            _troopCount = troopCount;

            // Level 2 gives "**". The label keeps its scene text until a level other than 0 is
            // passed.
            if (troopLevel != _troopLevel)
            {
                _troopLevel = troopLevel;

                string levelText = string.Empty;

                for (int i = 0; i < _troopLevel; i++)
                {
                levelText += "*";
                }

                troopLevelLabelUi.text = levelText;
            }


            if (troopType != TroopType.NONE)
            {
                // Built from the lower-cased enum name, so GOLEM gives "TroopCircleButton_golem".
                // There is no inactive variant, and the icon is set even while the button is
                // hidden.
                troopImageIcon.spriteName = "TroopCircleButton_" + troopType.ToString().ToLower();
            }
        }
    }
}
