/*
 * Shows one troop type's count and level on a button and passes clicks to a single registered
 * handler. Init with counts hides the button when the count is zero or less and rewrites labels
 * only when values change. Init with a delegate replaces any earlier subscriber. Process calls the
 * handler with troopType, then refreshes two troop views in the donation window.
 */
using Beebyte.Obfuscator;
using RenriVo.GUI.Windows;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem.Ship
{
    public class ShipButton : MonoBehaviour
    {
        public UILabel troopCountLabelUi;

        public UILabel troopLevelLabelUi;

        public TroopType troopType = TroopType.NONE;

        private int _troopCount;

        private int _troopLevel;

        public delegate bool OnClickDelegate(TroopType troopType);

        public event OnClickDelegate OnClickHandler;

        public void Init(int troopCount, int troopLevel = 0)
        {
            if (troopCount > 0)
            {
                gameObject.SetActive(true);

                // The label is rewritten only when the count differs from the cached one.
                if (troopCount != _troopCount)
                {
                    troopCountLabelUi.text = string.Format("x{0}", troopCount);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }

            // Cached even when hidden, so Init(3), Init(0), Init(3) rewrites the label the third
            // time.
            _troopCount = troopCount;

            if (troopLevel != _troopLevel)
            {
                _troopLevel = troopLevel;
                string level = string.Empty;
                // One asterisk per level: level 3 gives "***", zero or negative gives an empty
                // label.
                for (int i = 0; i < _troopLevel; i++)
                {
                    level += "*";
                }
                troopLevelLabelUi.text = level;
            }
        }

        public void Init(OnClickDelegate clickDelegate)
        {
            if (OnClickHandler != null)
            {
                OnClickDelegate tempDelegate;
                // GetInvocationList returns a separate array, so removing each subscriber while
                // looping over it leaves the event empty before the new delegate is added.
                foreach(var delg in OnClickHandler.GetInvocationList())
                {
                    tempDelegate = (OnClickDelegate)delg;
                    OnClickHandler = OnClickHandler - tempDelegate;
                }

                OnClickHandler = OnClickHandler + clickDelegate;
            }
            else
            {
                OnClickHandler = OnClickHandler + clickDelegate;
            }
        }

        [SkipRename]
        void Process()
        {
            if (OnClickHandler != null)
            {
                OnClickHandler(troopType);
            }
            DonationWindow donationWindow = WindowManager.instance.GetWindow<DonationWindow>();
            donationWindow.ArmyShipTroopUpdateInShipping();
            donationWindow.TrojanTroopUpdate();
        }
    }

}
