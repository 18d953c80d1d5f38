/*
 * Shows a transferred troop's count, level stars and icon, and hides the button when the count is
 * zero or less. Count and level are cached so their labels are rewritten only when they change.
 */
using UnityEngine;
using Player;

public class TransferredTroopButton : MonoBehaviour 
{	
	int _troopCount = 0;
	int _troopLevel = 0;

	public UILabel troopCountLabelUi;
	public UILabel troopLevelLabelUi;
	public UISprite troopImageIcon;

	public void Init(int troopCount, int troopLevel, Troop.TroopType troopType = Troop.TroopType.NONE)
	{
		if(troopCount > 0)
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

        if (troopLevel != _troopLevel)
        {
            _troopLevel = troopLevel;

            string levelString = string.Empty;

            for (int i = 0; i < _troopLevel; ++i)
            {
                levelString += "*";
            }

            troopLevelLabelUi.text = levelString;
        }
		
		if(troopType != Troop.TroopType.NONE)
		{
			// The sprite name comes from the enum name in lower case, e.g. GOLEM gives
			// "TroopCircleButton_golem"; there is no inactive variant here.
			troopImageIcon.spriteName = "TroopCircleButton_" + troopType.ToString().ToLower();
		}
	}
}
