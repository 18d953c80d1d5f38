/*
 * Shows one troop type's count, level stars and icon on a button, and on activation passes the
 * troop type to a registered callback before refreshing the donation window. Init(int, int, bool)
 * hides the button when the count is zero or less. It caches count and level so their labels are
 * rewritten only when the values change. Init(OnClickDelegate) replaces whatever handlers were
 * attached. Process does nothing unless a DonationWindow is found and its donation button is not
 * pressed.
 */
using Player;
using UnityEngine;

public class ShipToDonateButton : MonoBehaviour
{
    /// <summary>
    /// Set per button; NONE leaves the icon sprite as it is.
    /// </summary>
    public Player.Troop.TroopType            troopType = Player.Troop.TroopType.NONE;
    public delegate bool OnClickDelegate(Player.Troop.TroopType troopType);
    public event OnClickDelegate             OnClickHandler;

    public UILabel                           troopCountLabelUi;
    public UILabel                           troopLevelLabelUi;
    public UISprite                          troopSpriteImage;

    private int                              _troopCount = 0;
    private int                              _troopLevel = 0;

    private bool                             _isActive = true;

    public void Init(int troopCount, int troopLevel = 0, bool isActive = true)
    {
        // Stored before the count check so the icon uses the inactive variant whenever isActive is
        // false.
        _isActive = isActive;

        if(troopCount > 0)
        {
            gameObject.SetActive(true);

            if(troopCount != _troopCount)
            {
                troopCountLabelUi.text = string.Format("x{0}", troopCount);
            }

			if (troopSpriteImage != null && troopType != Player.Troop.TroopType.NONE)
            troopSpriteImage.spriteName = GetSpriteNameByTroopType(troopType, _isActive);
        }
        else
        {
            gameObject.SetActive(false);
        }

        // The cache is updated even when the button is hidden, so showing it again with the same
        // count keeps the previous label text.
        _troopCount = troopCount;

        if (troopLevel != _troopLevel)
        { 
            _troopLevel = troopLevel;

            string levelString = string.Empty;

            // One star per level, e.g. level 3 gives "***"; a level of 0 or below gives an empty
            // label.
            for (int i = 0; i < _troopLevel; ++i)
            {
                levelString += "*";
            }

            troopLevelLabelUi.text = levelString;
        }
    }

    public void Init(OnClickDelegate clickDelegate)
    {
        if(OnClickHandler != null)
        {
            // Every attached handler is removed before the new one is added, so only clickDelegate
            // remains.
            foreach(OnClickDelegate handler in OnClickHandler.GetInvocationList())
            {
                OnClickHandler -= handler;
            }

            OnClickHandler += clickDelegate;
        }
        else
        {
            OnClickHandler += clickDelegate;
        }
    }

    private void Process()
    {
        DonationWindow window = WindowManager.instance.GetWindow<DonationWindow>();
        
        if(window != null)
        {
            if (window.IsDonationButtonPressed()) return;
        
            if(OnClickHandler != null)
            {
                // The callback's bool result is not used; the window is refreshed afterwards
                // either way.
                OnClickHandler(troopType);
            }

            window.ArmyShipTroopUpdate();
            window.TroopStationUpdate();    
        }

    }
    
    /// <summary>
    /// Each listed type maps to its base sprite name, with a "B" suffix when inactive, e.g. GOLEM
    /// inactive gives "TroopCircleButton_golemB". An unlisted type returns the active barbarian
    /// name whatever isActive is.
    /// </summary>
    private string GetSpriteNameByTroopType(Player.Troop.TroopType type, bool isActive = true)
    {
        string spriteName = "TroopCircleButton_barbarian";

        switch (type)
        {
            case Player.Troop.TroopType.BARBARIAN:
                spriteName = "TroopCircleButton_barbarian";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Player.Troop.TroopType.ARCHER:
                spriteName = "TroopCircleButton_archer";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Player.Troop.TroopType.BALLOON:
                spriteName = "TroopCircleButton_balloon";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Player.Troop.TroopType.GIANT:
                spriteName = "TroopCircleButton_giant";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Player.Troop.TroopType.GOBLIN:
                spriteName = "TroopCircleButton_goblin";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
            case Player.Troop.TroopType.WALLBREAKER:
                spriteName = "TroopCircleButton_wallbreaker";

                if (isActive == false)
                {
                    spriteName += "B";
                }
                break;
			case Player.Troop.TroopType.FAIRY:
				spriteName = "TroopCircleButton_fairy";
			
				if(isActive == false)
				{
					spriteName += "B";
				}
				break;
			case Player.Troop.TroopType.BOMBER:
				spriteName = "TroopCircleButton_bomber";
			
				if(isActive == false)
				{
					spriteName += "B";
				}
				break;
			case Player.Troop.TroopType.GOLEM:
				spriteName = "TroopCircleButton_golem";
			
				if(isActive == false)
				{
					spriteName += "B";
				}
				break;
			case Player.Troop.TroopType.GRIFFIN:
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
