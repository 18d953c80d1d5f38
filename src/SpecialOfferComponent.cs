/*
 * Fills the special offer product slots from a dictionary of reward types. It reads keys in the
 * dictionary's enumeration order and fills slots from index 1. Currency keys each take one slot
 * with a formatted amount. Equipment, hero and coupon keys hold nested dictionaries and take one
 * slot per inner entry, and a running offset keeps later keys moving along.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Player.Hero;
using Player.Boosting.Tables;
using UnityEngine;

public class SpecialOfferComponent : MonoBehaviour
{
	public UITexture[] productTextures;
    public UISprite[]  productBackground;
	public UILabel[] productLabel;

    /// <summary>
    /// The reward dictionary passed to Init. Values are numbers for currencies and string-to-int
    /// dictionaries for the other keys.
    /// </summary>
    private Dictionary<string, object> products;

    public void Init(Dictionary<string, object> dicData, int count)
    {
        this.products = dicData;

        // count is limited to 4, but nested loops below push the slot offset further, so slots can
        // go past index 4.
        int extra = 0;
        // The bound compares slots used so far, i + extra, against at most four. Example: count 4
        // with GOLD, HERO (two entries) and GEM fills slot 1, then slots 2 and 3 with extra at 1,
        // then slot 4 at i=2. At i=3 the sum 4 stops the loop.
        for (int i = 0; i + extra < Mathf.Min(count, 4); i++)
        {
            // Index 0 of the arrays is never written here. A key matching none of the branches
            // leaves its slot as it was.
            if (this.products.ElementAt(i).Key == "GOLD")
            {
                productTextures[i + extra + 1].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
                // "#,0" groups thousands, so 12500 becomes "12,500" in cultures that use a comma.
                productLabel[i + extra + 1].text = Convert.ToInt32(this.products.ElementAt(i).Value).ToString("#,0");
            }
            else if (this.products.ElementAt(i).Key == "NECTAR")
            {
                productTextures[i + extra + 1].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/NectarNoTrim");
                productLabel[i + extra + 1].text = Convert.ToInt32(this.products.ElementAt(i).Value).ToString("#,0");
            }
            else if (this.products.ElementAt(i).Key == "GEM")
            {				
				productTextures[i + extra + 1].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
                productLabel[i + extra + 1].text = Convert.ToInt32(this.products.ElementAt(i).Value).ToString("#,0");
            }
            else if (this.products.ElementAt(i).Key == "HEROEQUIP")
            {                
                HeroEquipmentProductTable equipmentTable = new HeroEquipmentProductTable();
                int productCount = 0;

                Dictionary<string, int> products2 = this.products.ElementAt(i).Value as Dictionary<string, int>;

                for (int j = 0; j < products2.Count; j++)
                {
                    // Equipment product ids are looked up in lowercase, voucher ids below in
                    // uppercase, and hero and coupon ids as given.
                    equipmentTable = HeroTable.instance.GetEquipmentProductTable(products2.ElementAt(j).Key.ToLower());
                    productCount = products2.ElementAt(j).Value;

					productTextures[i + extra + 1].mainTexture = equipmentTable.thumbnail;
                    productLabel[i + extra + 1].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.OfferHero_Equip), equipmentTable.name, productCount);

                    // Each sub-entry takes the next slot. Example: two equipment entries at i=0
                    // fill slots 1 and 2, and extra ends at 1, so the next outer key read is
                    // index 1 of products and it goes to slot 3.
                    extra += 1;
                }

                // Takes back one step because the outer i++ also moves to the next slot. A key
                // with one inner entry therefore uses exactly one slot.
                extra -= 1;
            }
            else if (this.products.ElementAt(i).Key == "HEROWEAPON" || this.products.ElementAt(i).Key == "HEROARMOR")
            {
                HeroEquipmentVoucherTable equipmentVoucherTable = new HeroEquipmentVoucherTable();
                int productCount = 0;

                Dictionary<string, int> products2 = this.products.ElementAt(i).Value as Dictionary<string, int>;

                for (int j = 0; j < products2.Count; j++)
                {
                    equipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(products2.ElementAt(j).Key.ToUpper());
                    productCount = products2.ElementAt(j).Value;
                    
                    productTextures[i + extra + 1].mainTexture = equipmentVoucherTable.thumbnail;
                    productLabel[i + extra + 1].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.OfferHero_Equip), equipmentVoucherTable.name, productCount);

                    extra += 1;
                }

                extra -= 1;
            }
            else if (this.products.ElementAt(i).Key == "HERO")
            {
                HeroSummonVoucherTable heroSummonVoucherTable = new HeroSummonVoucherTable();

                Dictionary<string, int> products2 = this.products.ElementAt(i).Value as Dictionary<string, int>;

                for (int j = 0; j < products2.Count; j++)
                {
                    heroSummonVoucherTable = HeroTable.instance.GetHeroSummonVoucherTable(products2.ElementAt(j).Key);
                    
                    productTextures[i + extra + 1].mainTexture = heroSummonVoucherTable.thumbnail;
                    // The hero voucher table provides its own format text, filled with the count.
                    productLabel[i + extra + 1].text = string.Format(heroSummonVoucherTable.specialOfferName, products2.ElementAt(j).Value);

                    extra += 1;
                }
                extra -= 1;
            }
            else if (this.products.ElementAt(i).Key == "BOOSTINGCOUPON")
            {
                BoostingCouponTable boostingCouponTable = new BoostingCouponTable();
                
                Dictionary<string, int> products3 = this.products.ElementAt(i).Value as Dictionary<string, int>;

                for (int j = 0; j < products3.Count; j++)
                {
                    boostingCouponTable = Player.Boosting.Tables.BoostingTable.instance.GetBoostingTable(products3.ElementAt(j).Key);

                    productTextures[i + extra + 1].mainTexture = boostingCouponTable.thumbnail;
                    productLabel[i + extra + 1].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialOfferWindow_CouponTypeCount), boostingCouponTable.specialOfferName, products3.ElementAt(j).Value);

                    extra += 1;
                }
                extra -= 1;
            }
			
        }
	}
}
