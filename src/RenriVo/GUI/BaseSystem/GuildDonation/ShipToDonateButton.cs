/*
 * Drives one troop-type button in the donation window. Init with counts shows or hides the button
 * and refreshes its count, level stars and sprite. Init with a delegate makes that delegate the
 * only click handler. Process runs the handler with the button's troop type and then refreshes the
 * window's ship and station displays, but only while a DonationWindow exists and its donation
 * button is not pressed. Count and level are remembered, so their labels are rewritten only when
 * the values change.
 */
using UnityEngine;

using RenriVo.GUI.Windows;
using TroopType = Player.Troop.TroopType;

namespace RenriVo.GUI.BaseSystem.GuildDonation
{
    public class ShipToDonateButton : MonoBehaviour
    {
        #region inspector variables
        public TroopType troopType = TroopType.NONE;
        #endregion

        #region private variables
        /// <summary>
        /// Chooses between the plain sprite and the variant with a trailing "B"; every call to the
        /// count Init sets it.
        /// </summary>
        private bool _isActive = true;

        private int _troopCount = 0;
        /// <summary>
        /// Starts at 0, so the level label keeps its scene text until a level other than 0 is
        /// passed.
        /// </summary>
        private int _troopLevel = 0;
        #endregion

        #region public variables
        /// <summary>
        /// Returns bool, but Process ignores the result.
        /// </summary>
        public delegate bool OnClickDelegate(TroopType troopType);
        public event OnClickDelegate OnClickHandler;
        #endregion

        #region inspector variables
        public UILabel troopCountLabelUi = null;
        public UILabel troopLevelLabelUi = null;
        public UISprite troopSpriteImage = null;
        #endregion

        /// <summary>
        /// A count of 0 or less hides the button but still stores the count, so a sequence of 3, 0,
        /// 3 rewrites the label on the way back.
        /// </summary>
        public void Init(int troopCount, int troopLevel = 0, bool isActive = true)
        {
            _isActive = isActive;

            if (troopCount > 0)
            {
                gameObject.SetActive(true);

                if (troopCount != _troopCount)
                {
                    troopCountLabelUi.text = string.Format("x{0}", troopCount);
                }

                if (troopSpriteImage != null && troopType != TroopType.NONE)
                {
                    // The sprite is re-applied on each visible call, because the active flag may
                    // change while the count stays the same. It is skipped when no sprite is
                    // assigned or the type is NONE.
                    troopSpriteImage.spriteName = GetSpriteNameByTroopType(troopType, _isActive);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }

            _troopCount = troopCount;

            if (troopLevel != _troopLevel)
            {
                _troopLevel = troopLevel;

                string levelText = string.Empty;

                // One star per level: level 3 gives "***", and a level of 0 or below gives an
                // empty label.
                for (int i = 0; i < _troopLevel; i++)
                {
                    levelText += "*";
                }

                troopLevelLabelUi.text = levelText;
            }
        }

        /// <summary>
        /// Removes every existing subscriber before adding the new one, so repeated calls leave
        /// exactly one handler. A null delegate leaves none.
        /// </summary>
        public void Init(OnClickDelegate clickDelegate)
        {
            if (OnClickHandler != null)
            {
                foreach (OnClickDelegate invocation in OnClickHandler.GetInvocationList())
                {
                    OnClickHandler -= invocation;
                }

                OnClickHandler += clickDelegate;
            }
            else
            {
                OnClickHandler += clickDelegate;
            }
        }

        /// <summary>
        /// Does nothing without a DonationWindow or while its donation button is pressed. Otherwise
        /// it fires the handler, if there is one, and refreshes both views even when there is no
        /// handler.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        void Process()
        {
            DonationWindow donationWindow = WindowManager.instance.GetWindow<DonationWindow>();

            if (donationWindow != null)
            {
                if (donationWindow.IsDonationButtonPressed() == true)
                {
                    return;
                }

                if (OnClickHandler != null)
                {
                    OnClickHandler(troopType);
                }

                // Both refreshes run after the handler, so they show the state the handler left.
                donationWindow.ArmyShipTroopUpdate();
                donationWindow.TroopStationUpdate();
            }
        }

        /// <summary>
        /// Builds "TroopCircleButton_" plus the type name, adding "B" when inactive. A type with no
        /// case, such as NONE, falls back to the active barbarian sprite even when inactive.
        /// </summary>
        private string GetSpriteNameByTroopType(TroopType type, bool isActive = true)
        {
            string spriteName = "TroopCircleButton_barbarian";

            switch (type)
            {
                case TroopType.BARBARIAN:
                {
                    spriteName = "TroopCircleButton_barbarian";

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
