/*
 * A hero-shop button for one equipment resource, or for a hero resource entry, that shows a name
 * and switches between its original normal and pressed sprites. Clicks pass this button to the
 * shop window's CheckParent. Init must run before ChangeState, because it records the sprite names
 * that ChangeState swaps between.
 */
using UnityEngine;
using Player.Hero;


public class HeroShopEquipmentButton : MonoBehaviour {

    public UILabel equipmantName;
    public HeroEquipSlotType equipSlotType;
    public HeroEquipmentResourceTable heroEquipmentResourceTable;
    public bool isAlreadyPressed;

    private string _normalSpriteName;
    private string _pressedSpriteName;

    void OnDestroy()
    {
        _normalSpriteName = null;
        _pressedSpriteName = null;
    }

    public void Init(HeroEquipmentResourceTable equipmentResourceTable)
    {
        equipSlotType = equipmentResourceTable.slotType;
        heroEquipmentResourceTable = equipmentResourceTable;
        base.gameObject.name = heroEquipmentResourceTable.resourceName;
        
        // The resource name is split on underscores, and the third part is colored red; at least
        // three parts are required, or the index throws. Example: "a_b_c_d" becomes
        // "a_b_[ff0000]c[-]_d"; parts beyond the fourth are dropped.
        string[] tmpString = heroEquipmentResourceTable.resourceName.Split('_');

        tmpString[2] = string.Format("{0}{1}{2}","[ff0000]", tmpString[2], "[-]");

        if(tmpString.Length <= 3)
        {
            equipmantName.text = tmpString[0]+"_"+tmpString[1]+"_"+tmpString[2];
        }
        else
        {
            equipmantName.text = tmpString[0]+"_"+tmpString[1]+"_"+tmpString[2]+"_"+tmpString[3];
        }
        // Captured at Init, before ChangeState rewrites normalSprite.
        _normalSpriteName = this.GetComponent<UIImageButton>().normalSprite;
        _pressedSpriteName = this.GetComponent<UIImageButton>().pressedSprite;
    }

    void OnClick()
    {
        HeroShopWindow heroManageShopWindow = WindowManager.instance.GetWindow<HeroShopWindow>();
        heroManageShopWindow.CheckParent(this);
    }

    /// <summary>
    /// If forceNormal is set or the button is already pressed, it returns to the normal sprite;
    /// otherwise it shows the pressed sprite. The flag flips each time, and the hover and target
    /// sprites follow.
    /// </summary>
    public void ChangeState(bool forceNormal = false)
    {
        if (forceNormal || isAlreadyPressed == true)
        {
            this.GetComponent<UIImageButton>().normalSprite = _normalSpriteName;
            this.GetComponent<UIImageButton>().hoverSprite = _normalSpriteName;
            this.GetComponent<UIImageButton>().target.spriteName = _normalSpriteName;
            isAlreadyPressed = false;
        }
        else
        {
            this.GetComponent<UIImageButton>().normalSprite = _pressedSpriteName;
            this.GetComponent<UIImageButton>().hoverSprite = _pressedSpriteName;
            this.GetComponent<UIImageButton>().target.spriteName = _pressedSpriteName;
            isAlreadyPressed = true;
        }
    }

    /// <summary>
    /// Sets only the label and object name to the resource id; the sprite names used by ChangeState
    /// are not recorded here.
    /// </summary>
    public void InitAsHeroList(HeroResourceTable resourceTable)
    {
        equipmantName.text = resourceTable.id;
        this.gameObject.name = resourceTable.id;
    }
}
