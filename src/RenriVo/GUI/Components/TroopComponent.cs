/*
 * Displays a troop count as "x{n}" and the troop level as a row of stars, keeping the count in a
 * SecureInt.
 */
using Beebyte.Obfuscator;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class TroopComponent : MonoBehaviour
    {
        public UILabel troopCountLabel;
        public UILabel troopLevelLabel;
        public UISprite troopImage;
        public UISprite troopCountBackgroundImg;

        Base.SecureInt _count = new Base.SecureInt(false);

        public int count
        {
            get { return _count.value; }
            set { _count.value = value; }
        }

        public void Init(int troopNum, int troopLevel)
        {
            count = troopNum;
            troopCountLabel.text = string.Format("x{0}", troopNum);

            string str = string.Empty;
            // Level 3 gives "***". Zero or less gives an empty label.
            for (int i = 0; i < troopLevel; ++i)
            {
                str += "*";
            }

            troopLevelLabel.text = str;
        }
    }
}
