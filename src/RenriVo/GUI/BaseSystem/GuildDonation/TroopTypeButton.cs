/*
 * Shows a troop count and a troop sprite, and hides itself when the count is 0 or less. Init
 * rewrites the count label only when the count changes. It re-applies the sprite on each visible
 * call that names a type, so a change of the active flag alone still updates it. The sprite name
 * comes from GetSpriteNameByTroopType, with a "B" suffix for the inactive look.
 */
using UnityEngine;

using TroopType = Player.Troop.TroopType;

namespace RenriVo.GUI.BaseSystem.GuildDonation
{
    public class TroopTypeButton : MonoBehaviour
    {
        /// <summary>
        /// Last count shown; it starts at 0, so the first positive count always writes the label.
        /// </summary>
        private int _troopCount = 0;

        #region inspector variables
        public UILabel troopCountLabelUi = null;
        public UISprite troopSpriteImage = null;
        #endregion

        /// <summary>
        /// isActive matters only when a type other than NONE is passed and the count is positive.
        /// </summary>
        public void Init(int troopCount, TroopType type = TroopType.NONE, bool isActive = true)
        {
            if (troopCount > 0)
            {
                gameObject.SetActive(true);

                if (troopCount != _troopCount)
                {
                    troopCountLabelUi.text = string.Format("x{0}", troopCount);
                }

                // Passing NONE keeps whatever sprite is already set.
                if (type != TroopType.NONE)
                {
                    troopSpriteImage.spriteName = GetSpriteNameByTroopType(type, isActive);
                }
            }
            else
            {
                // The stored count becomes 0 or less, so the next positive count is written even
                // if it equals the one shown before hiding.
                gameObject.SetActive(false);
            }

            _troopCount = troopCount;
        }

        /// <summary>
        /// Maps each listed troop type to "TroopCircleButton_" plus its lower-case name; for
        /// example, an inactive GIANT gives "TroopCircleButton_giantB". Any type without a case
        /// gets the initial barbarian value, and that fallback never takes the "B" suffix.
        /// </summary>
        private string GetSpriteNameByTroopType(TroopType type, bool isActive = true)
        {
            string spriteName = "TroopCircleButton_barbarian";

            switch (type)
            {
                case TroopType.BARBARIAN:
                {
                    spriteName = "TroopCircleButton_barbarian";

                    // The "B" name is the inactive look of the same sprite, and every case below
                    // follows this pattern.
                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.ARCHER:
                {
                    spriteName = "TroopCircleButton_archer";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.BALLOON:
                {
                    spriteName = "TroopCircleButton_balloon";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.GIANT:
                {
                    spriteName = "TroopCircleButton_giant";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.GOBLIN:
                {
                    spriteName = "TroopCircleButton_goblin";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.WALLBREAKER:
                {
                    spriteName = "TroopCircleButton_wallbreaker";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.FAIRY:
                {
                    spriteName = "TroopCircleButton_fairy";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.BOMBER:
                {
                    spriteName = "TroopCircleButton_bomber";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.GOLEM:
                {
                    spriteName = "TroopCircleButton_golem";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.GRIFFIN:
                {
                    spriteName = "TroopCircleButton_griffin";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.CRAZYWITCH:
                {
                    spriteName = "TroopCircleButton_crazywitch";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;

                case TroopType.SLIME:
                {
                    spriteName = "TroopCircleButton_slime";

                    if (isActive == false)
                    {
                        spriteName += "B";
                    }
                }
                break;
            }

            return spriteName;
        }
    }
}
