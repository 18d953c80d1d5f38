/*
 * A hero-shop button for one hero product that stores the product table, body type and polygon
 * flag. A click asks the shop window to show that hero with a skin quality that matches the flag.
 */
using UnityEngine;
using Player.Hero;

public class HeroShopHeroButton : MonoBehaviour {

    public UILabel equipmentName;
    public HeroProductTable heroProductTable;
    public HeroBodyType heroBodyType;

    private bool _isHighPolygon;
    
    public void Init(HeroProductTable productTable, HeroBodyType bodyType, bool isHighPolygon)
    {     
        heroProductTable = productTable;
        equipmentName.text = heroProductTable.heroResourceTable.id;
        
        // Low-polygon entries get a "_Low" suffix, so both variants of a hero are told apart in
        // the list.
        if (isHighPolygon == false)
        {
            equipmentName.text += "_Low";
        }
        
        base.gameObject.name = heroProductTable.heroResourceTable.id;
        heroBodyType = bodyType;
        
        _isHighPolygon = isHighPolygon;
    }
   
    void OnClick()
    {
        HeroShopWindow window = WindowManager.instance.GetWindow<HeroShopWindow>();

        // High-polygon heroes use automatic skin quality, and low-polygon heroes are forced to one
        // bone per vertex.
        if (_isHighPolygon)
        {
            window.SetHeroObject(heroProductTable, _isHighPolygon, UnityEngine.SkinQuality.Auto);
        }
        else
        {
            window.SetHeroObject(heroProductTable, _isHighPolygon, UnityEngine.SkinQuality.Bone1);
        }        
    }
}
