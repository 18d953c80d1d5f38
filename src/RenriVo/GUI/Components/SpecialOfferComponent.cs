/*
 * Fills the product slots of a special-offer display from a dictionary keyed by product category.
 * Init walks at most the first four entries, in the dictionary's enumeration order, and writes
 * icons, labels and backgrounds into parallel slot arrays starting at slot 1. Each simple currency
 * takes one slot. A category holding a nested dictionary takes one slot per inner entry, with the
 * item looked up in the hero, boosting or background tables. A category key that is not recognised
 * is skipped and uses no slot.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using RenriVo.Controller;
using RenriVo.GUI.Windows;
using LocalizationSystem;
using Player.Hero;
using Player.Boosting.Tables;
using Player.Bg;

namespace RenriVo.GUI.Components
{
	public class SpecialOfferComponent : MonoBehaviour
	{
		public UITexture[] productTextures;
		public UISprite[] productBackground;
		public UILabel[] productLabel;

		private Dictionary<string, object> products; 

		public HeroGradeComponent[] heroGradeComponent;
		
		public void Init(Dictionary<string, object> dicData, int count)
		{
			products = dicData;

			// Slot 0 is never written. The running index starts at 1 and rises by one per shown
			// item, so GOLD plus a HEROEQUIP entry with two items uses slots 1 to 3, and every
			// slot array then needs at least four elements.
			int num = 1;
			// count must not exceed the dictionary size or ElementAt throws. Values above 4 are
			// capped at 4.
			for(int i = 0; i < Mathf.Min(count, 4); i++)
			{
				// Keys are compared exactly, so they are case-sensitive. GOLD, NECTAR, AETHER and
				// GEM differ only in their icon path.
				if(products.ElementAt(i).Key == "GOLD")
				{
					productTextures[num].mainTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
					// The value is converted to int and grouped with commas, so 1234567 becomes
					// "1,234,567".
					productLabel[num].text = Convert.ToInt32(products.ElementAt(i).Value).ToString("#,0");
					productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";
					num++;
				}
				else if(products.ElementAt(i).Key == "NECTAR")
				{								
					productTextures[num].mainTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/NectarNoTrim");
					productLabel[num].text = Convert.ToInt32(products.ElementAt(i).Value).ToString("#,0");
					productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";
					num++;
				}
				else if(products.ElementAt(i).Key == "AETHER")
				{
					productTextures[num].mainTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/AetherNoTrim");
					productLabel[num].text = Convert.ToInt32(products.ElementAt(i).Value).ToString("#,0");
					productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";
					num++;
				}
				else if(products.ElementAt(i).Key == "GEM")
				{
					productTextures[num].mainTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
					productLabel[num].text = Convert.ToInt32(products.ElementAt(i).Value).ToString("#,0");
					productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";
				 	num++;
				}
				else if(products.ElementAt(i).Key == "HEROEQUIP")
				{
					HeroEquipmentProductTable heroEquipmentProductTable = new HeroEquipmentProductTable ();
					int count_ = 0;
					// The value must be a nested dictionary that maps item id to count. Each inner
					// key is lowercased for the equipment lookup.
					Dictionary<string, object> value = products.ElementAt(i).Value as Dictionary<string, object>;
					for (int idx = 0; idx < value.Count; ++idx)
					{
						heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(value.ElementAt(idx).Key.ToLower());
						count_ = value.GetInt(value.ElementAt(idx).Key);						
						productTextures[num].mainTexture = heroEquipmentProductTable.thumbnail;
											
						productLabel [num].text = string.Format (LocalizationTable.instance.GetString (LocalizationType.OfferHero_Equip), heroEquipmentProductTable.name, count_);
						productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";
						
						num ++;
					}
				}
				else if(products.ElementAt(i).Key == "HEROWEAPON" || products.ElementAt(i).Key == "HEROARMOR")
				{
					HeroEquipmentVoucherTable heroEquipmentVoucherTable = new HeroEquipmentVoucherTable ();
					int count_ = 0;
					Dictionary<string, object> value = products.ElementAt(i).Value as Dictionary<string, object>;
					for (int idx = 0; idx < value.Count; ++idx) 
					{
						// Voucher ids are uppercased for this lookup, unlike HEROEQUIP ids.
						heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(value.ElementAt(idx).Key.ToUpper());
						count_ = value.GetInt(value.ElementAt(idx).Key);						
						productTextures[num].mainTexture = heroEquipmentVoucherTable.thumbnail;
						
						productLabel[num].text = string.Format (LocalizationTable.instance.GetString (LocalizationType.OfferHero_Equip), heroEquipmentVoucherTable.name, count_);
						productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";
						
						num ++;
					}
				}
				else if(products.ElementAt(i).Key == "HERO")
				{
					HeroSummonVoucherTable voucher = new HeroSummonVoucherTable();

					var heroDatas = products.ElementAt(i).Value as Dictionary<string, object>;
					for (int idx = 0; idx < heroDatas.Count; ++idx)
					{
						voucher = HeroTable.instance.GetHeroSummonVoucherTable(heroDatas.ElementAt(idx).Key);
						productTextures[num].mainTexture = voucher.thumbnail;

						// A term voucher listed under HERO still gets a thumbnail and a slot, but
						// its label keeps its previous text.
						if (voucher.isTermHeroVoucher)
						{
							// 기간제 영웅은 별도로 처리한다.
						}
						else
						{
							// The voucher's specialOfferName is itself a format string, and it
							// receives the count.
							productLabel[num].text = string.Format(voucher.specialOfferName, heroDatas.GetInt(heroDatas.ElementAt(idx).Key));
						}

						productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";
						
						num ++;
					}
				}
				else if (products.ElementAt(i).Key == "TERM_HERO_VOUCHER")
				{
					HeroSummonVoucherTable voucher = new HeroSummonVoucherTable();

					var heroDatas = products.ElementAt(i).Value as Dictionary<string, object>;
					for (int idx = 0; idx < heroDatas.Count; ++idx)
					{
						// Each inner entry is itself a dictionary holding COUNT and PERIOD.
						var count_datas = heroDatas.ElementAt(idx).Value as Dictionary<string, object>;
						voucher = HeroTable.instance.GetHeroSummonVoucherTable(heroDatas.ElementAt(idx).Key);
						productTextures[num].mainTexture = voucher.thumbnail;

						// A voucher that is not a term voucher keeps its previous label but still
						// uses a slot.
						if (voucher.isTermHeroVoucher)
						{
							int count_ = count_datas.GetInt("COUNT");
							// PERIOD is multiplied by 1000 before formatting, so 3600 becomes
							// 3600000.
							long period_ = count_datas.GetLong("PERIOD") * 1000;
							productLabel[num].text = string.Format(voucher.specialOfferName, JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(period_, true), count_);
						}

						productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";

						num++;
					}
				}
				else if(products.ElementAt(i).Key == "BOOSTINGCOUPON")
				{
					BoostingCouponTable boosting = new BoostingCouponTable();

					Dictionary<string, object> value = products.ElementAt(i).Value as Dictionary<string, object>;

					for (int idx = 0; idx < value.Count; ++idx)
					{
						// Each coupon id's table supplies the display name, and its type picks the
						// thumbnail. A localized format combines that name with the count.
						boosting = BoostingTable.instance.GetBoostingTable(value.ElementAt(idx).Key);

						productTextures[num].mainTexture = BoostingTable.instance.GetThumbnail(boosting.type);

						productLabel[num].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.SpecialOfferWindow_CouponTypeCount), boosting.specialOfferName, value.GetInt(value.ElementAt(idx).Key));
						productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";

						num++;
					}
				}
				else if(products.ElementAt(i).Key == "TRAPAUTOREFILL"){
					Dictionary<string, object> value = products.ElementAt(i).Value as Dictionary<string, object>;
					for(int idx = 0; idx < value.Count; ++idx){
						var key = value.ElementAt(idx).Key;
						// An id missing from the refill table still advances the slot index, which
						// leaves that slot's previous content in place.
						if(BgTable.instance.bgTrapAutoRefillProductTable.ContainsKey(key)){
							var bgTrapProductTable = BgTable.instance.bgTrapAutoRefillProductTable[key];
							productTextures[num].mainTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Ticket_TrapRefill");
							productLabel[num].text = string.Format(bgTrapProductTable.specialOfferName, bgTrapProductTable.term);
							productBackground[num].spriteName = "CommonButton_BigBase_NoShadow";

						}
						num++;
					}
				}
				else if (products.ElementAt(i).Key == "HEROEXPSTONES")
                {
                    Dictionary<string, object> value = products.ElementAt(i).Value as Dictionary<string, object>;
                    for (int idx = 0; idx < value.Count; ++idx)
                    {
                        var Id = value.ElementAt(idx).Key;
                        // A null exp-stone result still uses a slot and leaves it unchanged. This
                        // category never sets the background sprite.
                        var bgTrapProductTable = HeroTable.instance.GetHeroExpStoneTable(Id);
                        if (bgTrapProductTable != null)
                        {
                            productTextures[num].mainTexture = bgTrapProductTable.thumbnail;
                            productLabel[num].text = string.Format("{0} {1}", bgTrapProductTable.name, value.GetInt(value.ElementAt(idx).Key));
                        }
                        num++;
                    }
                }
                else if (products.ElementAt(i).Key == "HEROGIFT")
                {
                    Dictionary<string, object> value = products.ElementAt(i).Value as Dictionary<string, object>;
                    foreach (var pair in value)
                    {
                        // Each gift maps a key to a dictionary holding GT, COUNT and, optionally,
                        // TRANSCEND.
                        var cnt = pair.Value as Dictionary<string, object>;

                        HeroProductTable heroProductData = null;
                        // A GT of 0 treats the key as a hero product id. Any other GT treats it as
                        // a special hero type id, whose heroType then selects the product table.
                        if (cnt.GetInt("GT") == 0)
                        {
                            heroProductData = HeroTable.instance.GetHeroProductTableFromId(pair.Key);
                        }
                        else
                        {
                            var stable = HeroTable.instance.GetSpecialHeroTypeInfoTable(pair.Key);
                            heroProductData = HeroTable.instance.GetHeroProductTable(stable.heroType);
                        }

                        if (heroProductData != null)
                        {
                            productTextures[num].mainTexture = heroProductData.heroResourceTable.heroFaceTexture;
                            string name = heroProductData.name;
                            // When TRANSCEND is present, the transcend name replaces the base
                            // name. The label then reads like "Name(Lv.30) x2" for level 30 and
                            // COUNT 2.
                            if (cnt.ContainsKey("TRANSCEND"))
                            {
                                int tcount = cnt.GetInt("TRANSCEND");
                                name = heroProductData.GetTranscendName(tcount);
                            }

                            name = string.Format("{0}(Lv.{1})", name, heroProductData.level);
                            productLabel[num].text = string.Format("{0} x{1}", name, cnt.GetInt("COUNT"));
                            // A hero gift restyles the background as a hero button scaled to 200
                            // by 200 and initialises the slot's grade component.
                            // heroGradeComponent therefore needs as many elements as the other
                            // slot arrays.
                            NguiController.instance.ChangeHeroButton(productBackground[num], heroProductData, true);
                            productBackground[num].transform.localScale = new Vector3(200, 200, 1);

                            heroGradeComponent[num].Init(heroProductData, true);
                        }

                        num++;
                    }


                }
			}
		}
	}
}
