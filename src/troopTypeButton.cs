/*
 * Shows a troop count and icon on a button, and hides it when the count is zero or less. The count
 * label is rewritten only when the count differs from the cached _troopCount. The icon changes
 * only when a type other than NONE is passed, and uses the inactive sprite variant when isActive
 * is false.
 */
using UnityEngine;
using Player;

public class TroopTypeButton : MonoBehaviour 
{
    int _troopCount = 0;

    public UILabel troopCountLabelUi;
    public UISprite troopSpriteImage;



    public void Init(int troopCount, Troop.TroopType type = Troop.TroopType.NONE, bool isActive = true 
	                 )
    {
        if (troopCount > 0)
        {
            // Activated before the label update so a previously hidden button reappears with the
            // new count.
            gameObject.SetActive(true);

			if(troopCount != _troopCount)
            {
                troopCountLabelUi.text = string.Format("x{0}", troopCount);
            }
			
			if(type != Troop.TroopType.NONE)
			{
                troopSpriteImage.spriteName = GetSpriteNameByTroopType(type, isActive);
			}
		}
		else
        {
            gameObject.SetActive(false);
        }

		// Cached even while hidden, so showing the button again with the same count keeps the old
		// label text.
		_troopCount = troopCount;
	}

    /// <summary>
    /// Maps each listed type to "TroopCircleButton_" plus its name, adding "B" for the inactive
    /// variant, e.g. ARCHER inactive gives "TroopCircleButton_archerB". An unlisted type falls
    /// through to the default and returns the active barbarian sprite regardless of isActive.
    /// </summary>
    private string GetSpriteNameByTroopType(Troop.TroopType type, bool isActive = true)
    {
        string spriteName = "TroopCircleButton_barbarian";

        switch (type)
        {
            case Troop.TroopType.BARBARIAN:
                spriteName = "TroopCircleButton_barbarian";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Troop.TroopType.ARCHER:
                spriteName = "TroopCircleButton_archer";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Troop.TroopType.BALLOON:
                spriteName = "TroopCircleButton_balloon";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Troop.TroopType.GIANT:
                spriteName = "TroopCircleButton_giant";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Troop.TroopType.GOBLIN:
                spriteName = "TroopCircleButton_goblin";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Troop.TroopType.WALLBREAKER:
                spriteName = "TroopCircleButton_wallbreaker";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
			case Troop.TroopType.FAIRY:
				spriteName = "TroopCircleButton_fairy";

				if(isActive == false)
				{
					spriteName += "B";
				}
				break;
			case Troop.TroopType.BOMBER:
				spriteName = "TroopCircleButton_bomber";

				if(isActive == false)
				{
					spriteName += "B";
				}
				break;
			case Troop.TroopType.GOLEM:
				spriteName = "TroopCircleButton_golem";

				if(isActive == false)
				{
					spriteName += "B";
				}
				break;
			case Troop.TroopType.GRIFFIN:
				spriteName = "TroopCircleButton_griffin";

				if(isActive == false)
				{
					spriteName += "B";
				}
				break;

            default:
                break;
        }

        return spriteName;
    }
}
