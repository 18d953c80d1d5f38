/*
 * Runs a package shop window with three screens: a main category screen, a subcategory list of
 * package offers filtered by server time and purchase state, and a detail panel where a purchase
 * is started. One close button serves every screen. Its NGUI message target is rewritten on each
 * switch, so it acts as close, back or panel toggle, and the detail and VIP panels save the
 * previous target in a shared field and restore it when they close. ShowItemInfo stores the event
 * being shown, and the purchase handlers read it. After a successful purchase the window pops
 * itself, refreshes the inbox, marks one-time offers as bought and reports the sale for tracking.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LocalizationSystem;
using Player;
using Player.Inbox;
using Player.Vip;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.Shop;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Manager;

namespace RenriVo.GUI.Windows
{
	public class PackageShopWindow : BaseWindow
	{
		/// <summary>
		/// Top-level pack groups. The booster, hero and term values each have their own click
		/// handler that opens a subcategory; BONUS_PACK's handler has no body, so it builds no
		/// list.
		/// </summary>
		public enum MainCategoryType
		{
			NONE = 0,
			BOOSTER_PACK,
			HERO_PACK,
			TERM_PACK,
			BONUS_PACK,
		}
		
		[Beebyte.Obfuscator.SkipAttribute]
		private enum WindowType
		{
			MAIN = 0,
			SUBLIST,
		}
		
		/// <summary>
		/// Root of the main category screen; the three Move/Set methods switch this, the
		/// subcategory root, the VIP bar and the detail panel on and off together.
		/// </summary>
		public GameObject		MainCategoryGo;
		public GameObject		subCategoryGo;
		public GameObject		detailInfoGo;
		public GameObject		vipBarGo;
		public GameObject		vipInfoGo;
		/// <summary>
		/// Button whose UIButtonMessage.functionName is repointed by the navigation methods, so the
		/// handler it calls depends on the screen currently shown.
		/// </summary>
		public GameObject		closeButton;
		
		public UIGrid 			productGrid;
		public GameObject		packageShopComponentPrefab;
		
		public UILabel			vipGradeLabel;
		public UILabel			vipPointLabel;
		public UILabel			remainingVipTimeLabel;
		public UISlider			vipPointSlider;
		
		//detail info
		public GameObject					productListGo;
		public UILabel						orgCostLabel;
		public UILabel						SaleCostLabel;
		/// <summary>
		/// Preplaced slots for booster and hero pack contents; ShowItemInfo fills as many as the
		/// pack has and hides the rest, so a pack with more items than slots shows only the first
		/// ones.
		/// </summary>
		public List<PackageItemComponent>	ImmediateBoosterHeroProuctList;
		/// <summary>
		/// Preplaced slots for a term pack's immediate rewards, filled the same way as the
		/// booster/hero slots.
		/// </summary>
		public List<PackageItemComponent>	ImmediateProuctList;
		/// <summary>
		/// Preplaced slots for a term pack's daily rewards; their active count also sets the
		/// vertical offset of monthlyProductListGo.
		/// </summary>
		public List<PackageItemComponent>	dailyProductList;
		public GameObject	boosterHeroProductGo;
		public GameObject	monthlyProductGo;
		public GameObject	monthlyProductListGo;
		
		public GameObject		boosterPackImageGo;
		public GameObject		heroPackImageGo;
		public GameObject		monthlyImageGo;
		public UILabel			descLabel;
		public UILabel			remainTimeLabel;			
		public UIImageButton		purchaseImageButton;
		
		//window title
		public UILabel				titleLabel;
		
		
		private MainCategoryType _mainCategoryType = MainCategoryType.NONE;
		/// <summary>
		/// Event last passed to ShowItemInfo; OnClickPurchaseButton and DidPurchasePackageProduct
		/// both act on it, so it must stay unchanged between showing a pack and the purchase
		/// callback.
		/// </summary>
		private BaseEvent _currentBaseEvent;
		/// <summary>
		/// Set only for a term pack the player already owns; it disables the purchase button and
		/// makes OnClickPurchaseButton return early.
		/// </summary>
		private bool _alreadyPurchased = false;
		
		/// <summary>
		/// The close button's target saved when the VIP info or detail panel opens, restored when
		/// that panel closes, then cleared.
		/// </summary>
		private string _cachedFunctionName = string.Empty;
		
		/// <summary>
		/// Builds the VIP bar before showing the main screen, which hides the bar; it becomes
		/// visible only once a subcategory is opened.
		/// </summary>
		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
			
			SetVipFrame();
			
			MoveToMainCategory();
		}
		
		public override void Close()
		{
			base.Close();

		}
		
		//==================== Vip Frame ===================
		public void SetVipFrame()
		{
			// A null grade row means the grade is at an end of the table, so each missing row
			// borrows the other one; this keeps the upgrade and downgrade lookups below from
			// reading a missing row at the lowest or highest grade.
			VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
			VipPointTable vipPointByCurrentGrade = VipTable.instance.GetVipPointTableByGrade(vipData.grade);
			VipPointTable vipPointByNextGrade = VipTable.instance.GetVipPointTableByGrade(vipData.grade + 1);
			
			if(vipPointByCurrentGrade == null)
			{
				vipPointByCurrentGrade = vipPointByNextGrade;
			}
			
			if(vipPointByNextGrade == null)
			{
				vipPointByNextGrade = vipPointByCurrentGrade;
			}
			
			vipGradeLabel.text = string.Format("{0} {1}", LocalizationTable.instance.GetString(LocalizationType.VipInfo_Level), vipData.grade);
			
		    // Points above 9999 are shown as the text "9999+" so the label keeps a fixed width;
		    // the target is always the next grade's upgrade point.
		    if(vipData.vipPoint <= 9999)
			{
			    vipPointLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_Point),
			    vipData.vipPoint, 
					vipPointByNextGrade.upgradePoint);
			}
			else
			{
			    vipPointLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_Point),
			    "9999+", 
					vipPointByNextGrade.upgradePoint);
			}
				
			if(vipData.grade >= 1)
			{
				// Days left before losing the grade: points above the downgrade threshold divided
				// by the daily deduction, plus one. For example 500 points, downgrade 200 and
				// deduction 100 give 300/100 = 3, so 4 days.
				int remainingDay = Mathf.FloorToInt((vipData.vipPoint - vipPointByCurrentGrade.downgradePoint) / vipPointByCurrentGrade.deductPoint) + 1;
				
				// The configured warning threshold takes precedence and picks the warning text;
				// otherwise counts above 999 are capped as "999+".
				if(remainingDay <= ConfigDataTable.instance.vipWarningDay)
				{
					remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_WarningDayRemain), remainingDay);
				}
				else if(remainingDay <= 999)
				{
					remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_DayRemain), remainingDay);				
				}
				else
				{
					remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_DayRemain), "999+");
				}
				
			}
			else
			{
				// Grade 0 has no deduction period to show, so the label states there is no
				// benefit.
				remainingVipTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_NoBenefit);
			}
			
			// Fill ratio is current points over the width of the grade band; for example 300
			// points with a next upgrade of 1000 and a current downgrade of 200 gives 300/800 =
			// 0.375.
			vipPointSlider.sliderValue = (float)vipData.vipPoint / (float)(vipPointByNextGrade.upgradePoint - vipPointByCurrentGrade.downgradePoint); 		
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickVipInfoButton()
		{
			if(!Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn)
				return;
			
			if(!vipInfoGo.activeSelf)
			{
				_cachedFunctionName = closeButton.GetComponent<UIButtonMessage>().functionName;
				
				closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickVipInfoButton";
				vipInfoGo.SetActive(true);
				vipInfoGo.GetComponent<VipInfo>().Init();
				
				// Hides the main, subcategory and VIP bar roots beneath the overlay;
				// SetDetailInfo(false) brings the subcategory view back.
				SetDetailInfo(true);
			}
			else
			{
				closeButton.GetComponent<UIButtonMessage>().functionName = _cachedFunctionName;
				_cachedFunctionName = string.Empty;
				
				vipInfoGo.SetActive(false);
				SetDetailInfo(false);
			}
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickCloseButton()
		{

			WindowManager.instance.PopWindow();

		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickBackButton()
		{
			MoveToMainCategory();
			
			if(_isWindowHelpOn)
				DeactivateWindowHelp();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickBoosterPackageButton()
		{
			MoveToSubCategory(MainCategoryType.BOOSTER_PACK);
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickHeroPackageButton()
		{
			MoveToSubCategory(MainCategoryType.HERO_PACK);
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickTermPackage()
		{
			MoveToSubCategory(MainCategoryType.TERM_PACK);
		}
		
		/// <summary>
		/// Wired as a click target but has no body, so the bonus category never opens.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickBonusPackageButton()
		{
			
		}
		
		
		/// <summary>
		/// Shows only the main screen and makes the close button close the whole window. The spring
		/// on the product list's draggable panel is disabled so a leftover scroll animation does
		/// not run while the list is hidden.
		/// </summary>
		private void MoveToMainCategory()
		{
			MainCategoryGo.SetActive(true);
			subCategoryGo.SetActive(false);			
			vipBarGo.SetActive(false);
			detailInfoGo.SetActive(false);
			
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.PkgShop_Title);
			productGrid.transform.parent.GetComponent<UIDraggablePanel>().DisableSpring();
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
		}
		
		/// <summary>
		/// Rebuilds the product list for one category. Old entries are deleted first, then an entry
		/// is added for each offer that passes the filters, and the grid is repositioned and
		/// scrolled back to the start.
		/// </summary>
		private void MoveToSubCategory(MainCategoryType type)
		{
			_mainCategoryType = type;
			
			MainCategoryGo.SetActive(false);
			subCategoryGo.SetActive(true);
			vipBarGo.SetActive(true);
			detailInfoGo.SetActive(false);
			
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickBackButton";

			productGrid.gameObject.DeleteChildObject(true);
			
			switch(type)
			{
				case MainCategoryType.BOOSTER_PACK:
					titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.PkgShop_Booster);
					
					List<OneTimeOfferStarterPack> starterPackList = EventManager.instance.GetOnetimeOfferStartPackList();
					for(int i = 0; i < starterPackList.Count; ++i)
					{
						// Offers whose end time is earlier than the current server timestamp are
						// no longer for sale and are skipped.
						if(starterPackList[i].endTime < RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
							continue;	
						
						// One-time offers disappear from the list after the player buys them,
						// because the purchase callback records their id.
						if(Main.instance.myPlayerDataManager.playerData.eventProgressData.CheckOneTimeOfferBoosterItem(starterPackList[i].id))
						{
							continue;
						}
						
						CreatePackageComponent(starterPackList[i]);
					}
				break;
				
				case MainCategoryType.HERO_PACK:
					titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.PkgShop_Hero);
					
					List<OneTimeOfferHeroPack> heroPackList = EventManager.instance.GetOnetimeOfferHeroPackList();
					for(int i = 0; i < heroPackList.Count; ++i)
					{
						if(heroPackList[i].endTime < RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
							continue;	
						
						if(Main.instance.myPlayerDataManager.playerData.eventProgressData.CheckOneTimeOfferHeroItem(heroPackList[i].id))
						{
							continue;
						}
								
						CreatePackageComponent(heroPackList[i]);
					}
				break;
				
				case MainCategoryType.TERM_PACK:
					titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.PkgShop_Term);

					List<TermOfferMonthlyPack> termOffList = EventManager.instance.GetTermOfferMonthlyPackList();
					for(int i = 0; i < termOffList.Count; ++i)
					{
						if(termOffList[i].endTime < RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
							continue;	
						
						// Term packs differ: a sold-out pack (nonzero sellOutTime already in the
						// past) is hidden only if the player has not bought it, so an owned pack
						// stays listed and its detail can show the remaining period.
						if(!Main.instance.myPlayerDataManager.playerData.eventProgressData.CheckTermOfferItem(termOffList[i].id)
							&& termOffList[i].sellOutTime != 0
							&& termOffList[i].sellOutTime < RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
						{
							continue;
						}
								
						CreatePackageComponent(termOffList[i]);
					}
				break;
			}
			
			// Asks the NGUI grid to lay out the new children, and SetDragAmount(0, 0) moves the
			// scroll position back to the start of the list.
			productGrid.repositionNow = true;
			productGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f);
		}

		/// <summary>
		/// Switches between detail mode and subcategory mode. The main screen root stays hidden in
		/// both cases, since these panels only open from a subcategory. Each panel turns its own
		/// root on or off itself.
		/// </summary>
		private void SetDetailInfo(bool isActive)
		{
			if(isActive)
			{
				MainCategoryGo.SetActive(false);
				subCategoryGo.SetActive(false);
				vipBarGo.SetActive(false);
			}
			else
			{
				MainCategoryGo.SetActive(false);
				subCategoryGo.SetActive(true);
				vipBarGo.SetActive(true);
			}
		}
		
		/// <summary>
		/// After parenting under the grid, the local transform is reset so the prefab keeps no
		/// offset, rotation or scale of its own and the grid alone decides where it sits.
		/// </summary>
		private void CreatePackageComponent(BaseEvent baseEvent)
		{
			GameObject obj = (GameObject)Instantiate(packageShopComponentPrefab);
			obj.transform.parent = productGrid.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;
			
			PackageShopComponent comp = obj.GetComponent<PackageShopComponent>();
			comp.Init(this, baseEvent);			
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickPackageButton()
		{
			if(!detailInfoGo.activeSelf)
			{
				_cachedFunctionName = closeButton.GetComponent<UIButtonMessage>().functionName;
				
				closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickPackageButton";
				detailInfoGo.SetActive(true);
				SetDetailInfo(true);
			}
			else
			{
				closeButton.GetComponent<UIButtonMessage>().functionName = _cachedFunctionName;
				_cachedFunctionName = string.Empty;
				
				detailInfoGo.SetActive(false);
				SetDetailInfo(false);
			}
				
		}
		
		/// <summary>
		/// Fills the detail panel for one offer. OnClickPackageButton is a toggle, so it opens the
		/// panel only if the panel is closed at this point. All images and product groups are
		/// hidden first, then the one type that matches the event is shown.
		/// </summary>
		public void ShowItemInfo(BaseEvent baseEvent)
		{
			_currentBaseEvent = baseEvent;
			
			OnClickPackageButton();
			
			boosterPackImageGo.SetActive(false);
			heroPackImageGo.SetActive(false);
			monthlyImageGo.SetActive(false);
			boosterHeroProductGo.SetActive(false);
			monthlyProductGo.SetActive(false);
			
			OneTimeOfferStarterPack starterPack = null;
			OneTimeOfferHeroPack heroPack = null;
			TermOfferMonthlyPack monthlyPack = null;
			
			_alreadyPurchased = false;
			List<ProductItemInfo> productItemInfoList = null;
			
			if(baseEvent is OneTimeOfferStarterPack || baseEvent is OneTimeOfferHeroPack)
			{
				if(baseEvent is OneTimeOfferStarterPack)
				{
					starterPack = baseEvent as OneTimeOfferStarterPack;
					if(starterPack != null)
					{
						productItemInfoList = starterPack.productList;
						
						boosterPackImageGo.SetActive(true);
						boosterHeroProductGo.SetActive(true);
						
						// The store row is looked up by productId converted to an int. Both price
						// labels are set only when that row exists, so otherwise they keep their
						// earlier text.
						InAppPurchaseTable gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(starterPack.productId));
						if(gemTable != null)
						{
							// Prints the original price after a literal dollar sign, while the
							// sale price uses the store row's own formatted price.
							orgCostLabel.text = string.Format("${0}", starterPack.originalPrice);
							SaleCostLabel.text = gemTable.formattedPrice;
						}
						
						descLabel.text = starterPack.desc;
					}
				}				
				else if(baseEvent is OneTimeOfferHeroPack)
				{
					heroPack = baseEvent as OneTimeOfferHeroPack;
					if(heroPack != null)
					{
						productItemInfoList = heroPack.productList;
						
						heroPackImageGo.SetActive(true);
						boosterHeroProductGo.SetActive(true);
						
						InAppPurchaseTable gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(heroPack.productId));
						if(gemTable != null)
						{
							orgCostLabel.text = string.Format("${0}", heroPack.originalPrice);
							SaleCostLabel.text = gemTable.formattedPrice;
						}
						
						string desc = heroPack.desc;
						// Hero packs add the time left until the offer's end time to the
						// description; booster packs show only their description.
						long remainingTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(heroPack.endTime);
						desc += "\n" + string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false));
						
						descLabel.text = desc;
					}
				}
					
				// Loops to the larger of the slot count and the item count. Items without a slot
				// are not shown, and slots without an item are hidden.
				int boosterLoopCount = Mathf.Max(ImmediateBoosterHeroProuctList.Count, productItemInfoList.Count);
				for(int i = 0; i < boosterLoopCount; ++i)
				{
					if(i < productItemInfoList.Count && i < ImmediateBoosterHeroProuctList.Count)
					{
						ImmediateBoosterHeroProuctList[i].gameObject.SetActive(true);
						ImmediateBoosterHeroProuctList[i].Init(productItemInfoList[i]);
					}
					else if(i < ImmediateBoosterHeroProuctList.Count)
					{
						ImmediateBoosterHeroProuctList[i].gameObject.SetActive(false);
					}
				}
				
				int boosterListCount = Mathf.Min(ImmediateBoosterHeroProuctList.Count, productItemInfoList.Count);
				Vector3 v1 = productListGo.transform.localPosition;
				// Moves the list up by half of 60 for each visible slot, using integer arithmetic;
				// for example 3 items give 60*3/2 = 90.
				productListGo.transform.localPosition = new Vector3(v1.x, 60 * boosterListCount / 2, v1.z);
			}
			else if(baseEvent is TermOfferMonthlyPack)
			{
				monthlyPack = baseEvent as TermOfferMonthlyPack;
				if(monthlyPack != null)
				{
					monthlyImageGo.SetActive(true);
					monthlyProductGo.SetActive(true);
					
					InAppPurchaseTable gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(monthlyPack.productId));
					if(gemTable != null)
					{
						orgCostLabel.text = string.Format("${0}", monthlyPack.originalPrice);
						SaleCostLabel.text = gemTable.formattedPrice;
					}
					
					string remainTime = string.Format(LocalizationTable.instance.GetString(LocalizationType.PkgShop_TermPeriod), monthlyPack.periodDay);
					// An owned term pack locks the purchase button and adds the remaining time of
					// the player's purchase, in days, after the pack's period text.
					if(Main.instance.myPlayerDataManager.playerData.eventProgressData.CheckTermOfferItem(monthlyPack.id))
					{
						_alreadyPurchased = true;
						long purchaseTime = Main.instance.myPlayerDataManager.playerData.eventProgressData.GetPurchasedTermOffItemRemainTime(monthlyPack.id); 
						long rTimestamp = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(purchaseTime);
						
						remainTime += string.Format("({0})", string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToDayString(rTimestamp, false)));
					}
					
					remainTimeLabel.text = remainTime;
					descLabel.text = monthlyPack.desc;
					
					int loopCount = Mathf.Max(ImmediateProuctList.Count, monthlyPack.immediateProductList.Count);
					for(int j = 0; j < loopCount; ++j)
					{
						if(j < monthlyPack.immediateProductList.Count && j < ImmediateProuctList.Count)
						{
							ImmediateProuctList[j].gameObject.SetActive(true);
							ImmediateProuctList[j].Init(monthlyPack.immediateProductList[j]);
						}
						else if(j < ImmediateProuctList.Count)
						{
							ImmediateProuctList[j].gameObject.SetActive(false);
						}
					}
					
					loopCount = Mathf.Max(dailyProductList.Count, monthlyPack.dailyProductList.Count);
					for(int z = 0; z < loopCount; ++z)
					{
						if(z < monthlyPack.dailyProductList.Count && z < dailyProductList.Count)
						{
						    dailyProductList[z].gameObject.SetActive(true);
						    dailyProductList[z].Init(monthlyPack.dailyProductList[z]);
						}
						else if(z < dailyProductList.Count)
						{
						    dailyProductList[z].gameObject.SetActive(false);
						}
					}
					
					int dailyListCount = Mathf.Min(dailyProductList.Count, monthlyPack.dailyProductList.Count);
					Vector3 v2 = monthlyProductListGo.transform.localPosition;
					// Same centering as the booster list, with a 35-unit step; for example 3 daily
					// items give 35*3/2 = 52 after integer division.
					monthlyProductListGo.transform.localPosition = new Vector3(v2.x, 35 * dailyListCount / 2, v2.z);
				}
			}
			
			if(_alreadyPurchased)
			{
				purchaseImageButton.isEnabled = false;
			}
			else
			{
				purchaseImageButton.isEnabled = true;
			}
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickPurchaseButton()
		{
			if(_alreadyPurchased)
				return;
			
			InAppPurchaseTable gemTable = null;
			
			if(_currentBaseEvent is OneTimeOfferStarterPack)
			{
				OneTimeOfferStarterPack starterPack = _currentBaseEvent as OneTimeOfferStarterPack;
				gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(starterPack.productId));
			}
			else if(_currentBaseEvent is OneTimeOfferHeroPack)
			{
				OneTimeOfferHeroPack heroPack = _currentBaseEvent as OneTimeOfferHeroPack;
				gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(heroPack.productId));
			}
			else if(_currentBaseEvent is TermOfferMonthlyPack)
			{
				TermOfferMonthlyPack monthlyPack = _currentBaseEvent as TermOfferMonthlyPack;
				gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(monthlyPack.productId));
			}
			
			if(gemTable != null)
			{
				IAPManager.instance.OnClickGemProductButton(gemTable, _currentBaseEvent.id, DidPurchasePackageProduct, false);
			}
		}
		
		/// <summary>
		/// Runs after a successful purchase. It closes this window, refreshes the inbox and passes
		/// the HUD's inbox count check as the refresh callback, so delivered rewards show up.
		/// </summary>
		private void DidPurchasePackageProduct()
		{
			WindowManager.instance.PopWindow ();

			
			Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(NguiController.instance.buildHud.GetComponent<Hud.BuildHud>().CheckInboxCount, true);
			
			if(_currentBaseEvent is OneTimeOfferStarterPack)
			{
				// Recording the booster id makes MoveToSubCategory hide this offer the next time
				// the list is built; hero packs are recorded the same way below.
				Main.instance.myPlayerDataManager.playerData.eventProgressData.SetPurchasedOneTimeOfferBoosterItem(_currentBaseEvent.id);
				
				var starterPack = _currentBaseEvent as OneTimeOfferStarterPack;
				if(starterPack != null)
				{
					var gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(starterPack.productId));
					if(gemTable != null)
					{
						// Reports the pack's event title, the player's level and the store row's
						// cost to the tracking manager.
						FiveRocksManager.instance.TrackBuyPackageShopItem(starterPack.titleForCustomEvent, Main.instance.myPlayerDataManager.playerData.basicData.level, gemTable.cost);	
					}
				}
			}
						
			if(_currentBaseEvent is OneTimeOfferHeroPack)
			{
				Main.instance.myPlayerDataManager.playerData.eventProgressData.SetPurchasedOneTimeOfferHeroItem(_currentBaseEvent.id);
				
				var heroPack = _currentBaseEvent as OneTimeOfferHeroPack;
				if(heroPack != null)
				{
					var gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(heroPack.productId));
					if(gemTable != null)
					{
						FiveRocksManager.instance.TrackBuyPackageShopItem(heroPack.titleForCustomEvent, Main.instance.myPlayerDataManager.playerData.basicData.level, gemTable.cost);	
					}
				}
			}
			
			// Term packs are not recorded here; only the tracking report is sent for them.
			if(_currentBaseEvent is TermOfferMonthlyPack)
			{
				var monthlyPack = _currentBaseEvent as TermOfferMonthlyPack;
				if(monthlyPack != null)
				{
					var gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(monthlyPack.productId));
					if(gemTable != null)
					{
						FiveRocksManager.instance.TrackBuyPackageShopItem(monthlyPack.titleForCustomEvent, Main.instance.myPlayerDataManager.playerData.basicData.level, gemTable.cost);	
					}
				}
			}
		}
	}
}
