/*
 * Shows one troop type's count and level on a button and forwards clicks to a single registered
 * handler. Init(count, level) hides the button when the count is 0 or less and rewrites a label
 * only when its value changed. Init(delegate) replaces any earlier handlers. Process calls the
 * handler with this button's troopType, then refreshes two troop views in DonationWindow.
 */
using UnityEngine;


public class ShipButton : MonoBehaviour
{
    ///////////////////////////////////////////////////////////////////////
    //// Public Delegates                                                //
    ///////////////////////////////////////////////////////////////////////
    public delegate bool OnClickDelegate(Player.Troop.TroopType troopType);
    ///////////////////////////////////////////////////////////////////////
    //// Objects                                                         //
    ///////////////////////////////////////////////////////////////////////
    public UILabel troopCountLabelUi;
    public UILabel troopLevelLabelUi;
    public Player.Troop.TroopType troopType = Player.Troop.TroopType.NONE;

    ///////////////////////////////////////////////////////////////////////
    //// Variables                                                       //
    ///////////////////////////////////////////////////////////////////////
    private int _troopCount = 0;

    private int _troopLevel = 0;

    ///////////////////////////////////////////////////////////////////////
    //// Events                                                          //
    ///////////////////////////////////////////////////////////////////////
    public event OnClickDelegate OnClickHandler;

    ///////////////////////////////////////////////////////////////////////
    //// Methods                                                         //
    ///////////////////////////////////////////////////////////////////////
    public void Init(int troopCount, int troopLevel = 0)
    {
        if (0 < troopCount)
        {
            gameObject.SetActive(true);
            // Comparing with the cached count leaves the label alone when unchanged; the cache is
            // updated even when the button is hidden.
            if (troopCount != _troopCount)
                troopCountLabelUi.text = string.Format("x{0}", troopCount);
        }
        else
            gameObject.SetActive(false);

        _troopCount = troopCount;

        // Rebuilt only on change as one asterisk per level, e.g. 3 gives ***. Because the cache
        // starts at 0, a first call with level 0 leaves the label as it was.
        if (troopLevel != _troopLevel)
        {
            _troopLevel = troopLevel;
            
			string starStr = string.Empty;
            for (int i=0;i<_troopLevel;i++)
                starStr += "*";
            
            troopLevelLabelUi.text = starStr;
        }
    }

    public void Init(ShipButton.OnClickDelegate clickDelegate)
    {
        if (null != this.OnClickHandler)
        {
            // Every handler in the invocation list is removed, so afterwards only clickDelegate is
            // subscribed, or none if it is null.
            foreach (ShipButton.OnClickDelegate handler in this.OnClickHandler.GetInvocationList())
            {
                this.OnClickHandler -= handler;
            }

            this.OnClickHandler += clickDelegate;
        }
        else
        {
            this.OnClickHandler += clickDelegate;
        }
    }

    private void Process()
    {

        if (this.OnClickHandler != null)
        {

            this.OnClickHandler.Invoke(troopType);

        }

        // DonationWindow is refreshed after the handler, whether or not a handler is set.
        DonationWindow donationComponent = WindowManager.instance.GetWindow<DonationWindow>();
        
        donationComponent.ArmyShipTroopUpdateInShipping();

		donationComponent.TrojanTroopUpdate();
    }
}
