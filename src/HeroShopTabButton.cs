/*
 * A category tab in the hero shop; a click clears the equipped view and shows that category's
 * products.
 */
using UnityEngine;
using Player.Hero;


public class HeroShopTabButton : MonoBehaviour {

    public HeroEquipPartsType category;
    
    void OnClick()
    {
        HeroShopWindow window = WindowManager.instance.GetWindow<HeroShopWindow>();        
        window.SetEquipped(false);
        window.SetShopProduct(category, true);        
    }
}
