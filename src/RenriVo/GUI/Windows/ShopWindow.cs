/*
 * Runs the in-game shop window: a main category menu and a product sub-list that are switched by
 * ChangeWindowTo, which also decides what the close button does. Each category handler sets
 * curCategory first and then switches to the sub-list, where SetSubWindow filters the ShopTable
 * items for that category against the player's buildings and storage levels. SetProductItems then
 * builds one grid cell per remaining item from the matching prefab. The close button's
 * UIButtonMessage.functionName serves as the window's back-navigation state: BackButton replays
 * it, and the VIP info toggle saves it in _cachedFunctionName and restores it later.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using Player;
using Player.Bg;
using Player.Hero;
using Player.Vip;
using RenriVo.AssistantSystem.J;

using RenriVo.GUI.Components;
using RenriVo.GUI.Components.Shop;
using RenriVo.GUI.Hud;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;

using ShopCategory = RenriVo.Base.ShopTable.ShopCategory;
using ShopItem = RenriVo.Base.ShopTable.ShopItem;

namespace RenriVo.GUI.Windows
{
	public class ShopWindow : BaseWindow 
	{
		#region enums
		[Skip]
		private enum WindowType
		{
			MAIN,
			SUBLIST}
		#endregion

		#region variables
		public BgData _bgData; 
		
		public GameObject treasureEventIcon;
		public GameObject heroEventIcon;
		public GameObject limitedCountHeroSubwindow;
		public GameObject monthlyCardSubwindow;

		public GameObject tapjoyButton;		
		public GameObject closeButton;	
		public GameObject emptyListGo;
		
		public GameObject shopBgGridContentPrefab;
		public GameObject shopGemGridContentPrefab;
		public GameObject shopEmblemComponentPrefab;		
		public GameObject shopMonthlyGridContentPrefab;
		public GameObject shopResourceExhangeGridContentPrefab;
		public GameObject shopShieldGridContentPrefab;
		public GameObject shopChangeNicknameGridContentPrefab;
		public GameObject eventShopItemContentPrefab;
		public GameObject shopHeroGridContentPrefab;
		
		public GameObject mainWindow;
		public UILabel titleLabel;
		public UILabel emptyLabel;
		
		public GameObject subWindow;
		public GameObject resourcesPanel;
		public UILabel goldCount;
		public UILabel nectarCount;
		public UILabel aetherCount;
		public UILabel gemCount;
		
		public GameObject vipFrame;
		public UILabel vipGradeLabel;
		public UILabel vipPointLabel;
		public UILabel remainingVipTimeLabel;
		public UISlider vipPointSlider;
		public GameObject vipInfoGo;
		
		public UIGrid productGrid;
		
		public UILabel attackNewBgCount;
		public UILabel defenseNewBgCount;
		public UILabel resourceNewBgCount;
		
		public GameObject helpButton;
		
		public GameObject policyButtonGo;
		
		/// <summary>
		/// Holds the filtered and ordered items for curCategory; SetSubWindow rebuilds it on each
		/// visit and SetProductItems reads it.
		/// </summary>
		private List<ShopItem> _shopProductList = new List<ShopItem>();
		private BuildHud _buildHud;
		/// <summary>
		/// NONE makes SetSubWindow show an empty list. Every Open/OnClick handler must set this
		/// before calling ChangeWindowTo(SUBLIST), because the sub-list reads it rather than taking
		/// an argument.
		/// </summary>
		public ShopCategory curCategory;

		/// <summary>
		/// Close-button handler name saved while the VIP info panel is open, so it can be put back
		/// when the panel closes.
		/// </summary>
		private string _cachedFunctionName = string.Empty;
		
		/// <summary>
		/// Blocks repeat clicks on the button while its popup is pending; the popup's button and
		/// close handlers clear it.
		/// </summary>
		private bool _isTapjoyButtonClicked;
		
		private int _currentVipGrade;
		#endregion
		
		#region initialization & finalization
		/// <summary>
		/// Hides optional panels, starts with no category, and caches the build HUD and building
		/// data. These caches must be set before ChangeWindowTo(MAIN), because SetNewBgCount reads
		/// _buildHud and the list filters read _bgData.
		/// </summary>
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			treasureEventIcon.SetActive(false);
			heroEventIcon.SetActive(false);
			emptyListGo.SetActive(false);
			policyButtonGo.SetActive(false);
			tapjoyButton.SetActive(false);
			vipInfoGo.SetActive(false);
			
			curCategory = ShopCategory.NONE;

			_buildHud = (NguiController.instance.buildHud).GetComponent<BuildHud>();
			
			_bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			
			_currentVipGrade = Main.instance.myPlayerDataManager.playerData.vipData.grade;
			
			ChangeWindowTo(WindowType.MAIN);
			
			SetResources();
			SetVipFrame();
			ResetShopList();

			SetTouchEnable(true);
			_isTapjoyButtonClicked = false;
		}
		
		/// <summary>
		/// Clears the click guard so the button works again the next time the window opens.
		/// </summary>
		public override void Close()
		{
			base.Close();
			_isTapjoyButtonClicked = false;
		}	
		#endregion
		
		#region control scene
		/// <summary>
		/// Copies the current gold, nectar, aether and gem totals from player data into the
		/// resource labels.
		/// </summary>
		public void SetResources()
		{			
			goldCount.text = Main.instance.myPlayerDataManager.playerData.bgData.totalGold.ToString();
			nectarCount.text = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar.ToString();
			aetherCount.text = Main.instance.myPlayerDataManager.playerData.bgData.totalAether.ToString();
			gemCount.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString();
		}
		
		/// <summary>
		/// Fills the VIP grade, point, remaining-days and progress-slider widgets from the player's
		/// grade and the point tables for that grade and the next one.
		/// </summary>
		public void SetVipFrame()
		{
			VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
			VipPointTable vipPointTable = VipTable.instance.GetVipPointTableByGrade(vipData.grade);
			VipPointTable nextVipPointTable = VipTable.instance.GetVipPointTableByGrade(vipData.grade +1);
			// At the edges of the table one lookup can be null, and the other table stands in for
			// it. For example, a grade with no table of its own uses the next grade's table, and
			// the top grade reuses its own table as "next".
			if(vipPointTable == null)
			{
				vipPointTable = nextVipPointTable;
			}
			if(nextVipPointTable == null)
			{
				nextVipPointTable = vipPointTable;
			}
			vipGradeLabel.text = string.Format("{0} {1}", LocalizationTable.instance.GetString(LocalizationType.VipInfo_Level), vipData.grade);
			// Point counts above 9999 are shown as the text "9999+" rather than the number.
			if(vipData.vipPoint <= 9999)
			{
				vipPointLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_Point), vipData.vipPoint, nextVipPointTable.upgradePoint);
			}else{
				vipPointLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_Point), "9999+", nextVipPointTable.upgradePoint);
			}

			if(vipData.grade >= 1)
			{
				// The point difference is divided in integer arithmetic before the float cast, and
				// 1 is added. Example: vipPoint 250, downgradePoint 100, deductPoint 50 gives 150
				// / 50 = 3, so remainDay is 4.
				int remainDay = Mathf.FloorToInt((float)((vipData.vipPoint - vipPointTable.downgradePoint) / vipPointTable.deductPoint))+1;
				// At or below the configured warning day the warning text is used; otherwise the
				// day count is capped at "999+".
				if(remainDay <= ConfigDataTable.instance.vipWarningDay)
				{
					remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_WarningDayRemain), remainDay);	
				}else if(remainDay <= 999){
					remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_DayRemain), remainDay);
				}else{
					remainingVipTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.VipInfo_DayRemain), "999+");
				}
			}else{
				remainingVipTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_NoBenefit);
			}
			
			// Example: vipPoint 300, downgradePoint 100, next upgradePoint 500 gives 300 / 400 =
			// 0.75.
			vipPointSlider.sliderValue = (float)vipData.vipPoint / (float)(nextVipPointTable.upgradePoint - vipPointTable.downgradePoint);
		}
		
		private void SetEquipmentVoucherThumbnail(UISprite backgroundSprite, UITexture itemTexture, string rewardItemProductTableId)
		{
			if(HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(rewardItemProductTableId) == false)
			{
				return;
			}
		}
		
		/// <summary>
		/// Sets the attack, resource and defense badges from the build HUD's count of buyable
		/// buildings. A badge's parent is hidden when the category has no entry or a count of zero,
		/// and counts above 99 show "!".
		/// </summary>
		public void SetNewBgCount()
		{
			int bgCount;
			
			//set attack bg count;
			if(_buildHud.buyableBgTypes.ContainsKey(ShopCategory.ATTACK))
			{
				bgCount = _buildHud.buyableBgTypes[ShopCategory.ATTACK];
				
				attackNewBgCount.transform.parent.gameObject.SetActive(bgCount > 0);
				attackNewBgCount.text = (bgCount > 99) ? "!" :  bgCount.ToString();		
			}else{
				attackNewBgCount.transform.parent.gameObject.SetActive(false);
			}			
			
			
			//set resource bg count
			if(_buildHud.buyableBgTypes.ContainsKey (ShopCategory.RESOURCE))
			{
				bgCount = _buildHud.buyableBgTypes[ShopCategory.RESOURCE];
				
				resourceNewBgCount.transform.parent.gameObject.SetActive(bgCount > 0);
				resourceNewBgCount.text = (bgCount > 99) ? "!" :  bgCount.ToString();
					
			}else{
				resourceNewBgCount.transform.parent.gameObject.SetActive(false);
			}
			
			//set defense bg count
			if(_buildHud.buyableBgTypes.ContainsKey(ShopCategory.DEFENSE))
			{
				bgCount = _buildHud.buyableBgTypes[ShopCategory.DEFENSE];
				
				defenseNewBgCount.transform.parent.gameObject.SetActive(bgCount > 0);
				defenseNewBgCount.text = (bgCount > 99) ? "!" :  bgCount.ToString();
			}else{
				defenseNewBgCount.transform.parent.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// The category argument is replaced by curCategory, so the list always follows
		/// curCategory. Filtering happens in stages: building-count gating by shopCode, then
		/// dropping shopCode below 1, then ordering building categories, then hiding resource
		/// exchanges by storage fill. The result is handed to SetProductItems.
		/// </summary>
		public void SetSubWindow(ShopCategory category)
		{
			if(_shopProductList != null)
			{
				_shopProductList.Clear();
			}
			
			// With no category chosen, the list has just been cleared and nothing is built, so the
			// grid stays empty.
			if(curCategory == ShopCategory.NONE)
			{
				return;
			}
			
			category = curCategory;
			
			_shopProductList = ShopTable.instance.GetShopItemsByCategory(category);
			
			// Both removal loops walk backwards so that RemoveAt does not shift entries that are
			// still unchecked.
			for(int i=_shopProductList.Count-1; i>=0; i--)
			{
				// A shopCode of 2 or more is shown only when the player owns exactly shopCode - 2
				// buildings of that product's type. Example: shopCode 4 is visible only while
				// exactly 2 such buildings exist, so the next tier replaces it as buildings are
				// added.
				int delta = _shopProductList[i].shopCode - 2;
				if(delta >= 0)
				{
					if(delta != _bgData.GetBgObjectsByBgType(BgTable.instance.bgProductTables[_shopProductList[i].productId].bgType).Count())
					{
						_shopProductList.RemoveAt(i);	
					}	
				}
			}
			
			for(int i=_shopProductList.Count-1; i>=0; i--)
			{
				// After the gating pass, shopCode 1 is always kept, and 0 or negative codes are
				// always dropped.
				if(_shopProductList[i].shopCode < 1)
				{
					_shopProductList.RemoveAt(i);
				}
			}

			// Building categories are reordered so that products the player can still place (max
			// count minus current count above 0) come first. All others follow, and both groups
			// keep their table order.
			if(category == ShopCategory.DEFENSE ||
				category == ShopCategory.RESOURCE ||
				category == ShopCategory.ATTACK ||
				category == ShopCategory.DECORATION)
			{
				List<ShopItem> sortedShopProductList = new List<ShopItem>();			
				
				for(int i = 0; i < _shopProductList.Count; ++i)
				{
					int delta = _bgData.GetBgObjectMaxCount(BgTable.instance.bgProductTables[_shopProductList[i].productId].bgType)
								- _bgData.GetBgTypeCount(BgTable.instance.bgProductTables[_shopProductList[i].productId].bgType);
					
					if(delta > 0)
					{
						sortedShopProductList.Add(_shopProductList[i]);
					}
				}
				
				for(int i = 0; i < _shopProductList.Count; ++i)
				{
					if(sortedShopProductList.Contains(_shopProductList[i]))
					{
						continue;
					}
					
					sortedShopProductList.Add(_shopProductList[i]);
				}
				
				_shopProductList = sortedShopProductList;
			}
			
			if(category == ShopCategory.TREASURE ||
				category == ShopCategory.GOLD ||
				category == ShopCategory.NECTAR ||
				category == ShopCategory.AETHER)
			{
				// Storage fill as a percentage of capacity. Example: 8000 gold in 10000 capacity
				// is 80.0.
				float currentGoldCapacity = (float)_bgData.totalGold * 100.0f / (float)_bgData.totalGoldCapacity;
				float currentNectarCapacity = (float)_bgData.totalNectar * 100.0f / (float)_bgData.totalNectarCapacity;
				
				for(int i = 0; i < _shopProductList.Count; ++i)
				{
					// Items with no resource-exchange entry are left in the list unfiltered.
					if(ShopTable.instance.resourceExchangeTables.ContainsKey(_shopProductList[i].productId) == false)
					{
						continue;
					}
					
					ResourceExchangeTable resourceExchangeTable = ShopTable.instance.GetResourceExchangeTable(_shopProductList[i].productId);
					
					if(resourceExchangeTable == null)
					{
						// A missing exchange table stops filtering for all remaining items, which
						// are then kept as they are.
						break;
					}
					
					if(resourceExchangeTable.productType == NguiController.CostType.GOLD)
					{
						// The item is hidden when its showLimit is below the current fill or
						// storage is full. Example: at 80% fill, an item with showLimit 70 is
						// removed and one with showLimit 90 stays. Decrementing i makes the loop
						// recheck the item that slid into this index.
						if(resourceExchangeTable.showLimit < currentGoldCapacity || currentGoldCapacity == 100.0f)
						{
							_shopProductList.RemoveAt(i);
							i = i - 1;
							
							// Only in the matching resource's own category does a full storage
							// also show the "no storage" message in emptyLabel.
							if(category == ShopCategory.GOLD && currentGoldCapacity == 100.0f)
							{
								emptyLabel.gameObject.SetActive (true);
								emptyLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_NoGoldStorageDesc);
							}
						}
					}
					else if(resourceExchangeTable.productType == NguiController.CostType.NECTAR)
					{
						if(resourceExchangeTable.showLimit < currentNectarCapacity || currentNectarCapacity == 100.0f)
						{
							_shopProductList.RemoveAt(i);
							i = i - 1;
							
							if(category == ShopCategory.NECTAR && currentNectarCapacity == 100.0f)
							{
								emptyLabel.gameObject.SetActive (true);
								emptyLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_NoNectarStorageDesc);
							}
						}
					}
					else if(resourceExchangeTable.productType == NguiController.CostType.AETHER)
					{
						if(_bgData.IsExistAetherStorage())
						{
							float currentAetherCapacity = (float)_bgData.totalAether * 100.0f / (float)_bgData.totalAetherCapacity;
							
							if(resourceExchangeTable.showLimit < currentAetherCapacity || currentAetherCapacity == 100.0f)
							{
								_shopProductList.RemoveAt(i);
								i = i - 1;
								
								if(category == ShopCategory.AETHER && currentAetherCapacity == 100.0f)
								{
									emptyLabel.gameObject.SetActive (true);
									emptyLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_NoAetherStorageDesc);
								}
							}
						}
						else
						{
							// Without an aether storage building, every aether exchange item is
							// removed.
							_shopProductList.RemoveAt(i);
							i = i - 1;
						}
					}
				}
			}			
			
			SetProductItems();
		}
		
		/// <summary>
		/// Instantiates one grid cell per item in _shopProductList according to its product type,
		/// parents it to productGrid, and counts it. It then scrolls the panel toward the last
		/// purchased product, or resets the scroll.
		/// </summary>
		private void SetProductItems()
		{
			bool isContainsScrollTargetObject = false;
			int childrenCount = 0;
			int scrollTargetPosition = 0;
			
			string lastPurchasedPid = Main.instance.myPlayerDataManager.playerData.basicData.lastPurchasedPid;
			
			if(_shopProductList.Count > 0)
			{
				emptyListGo.SetActive(false);

				// Starts unsorted; the hero, nickname-change and event-shop cases switch sorting
				// on, and their object names carry the sort keys.
				productGrid.sorted = false;
							
				for(int i=0; i < _shopProductList.Count; i++)
				{
					GameObject prefab = null;
					switch(_shopProductList[i].productType)
					{
					case ShopTable.ProductType.BG:
						prefab = (GameObject)GameObject.Instantiate(shopBgGridContentPrefab);
						
						ShopBgProductItem bgItem = prefab.GetComponent<ShopBgProductItem>();
						
						// The second argument is false only for decorations.
						bgItem.Init(_shopProductList[i], curCategory != ShopCategory.DECORATION);
						prefab.name = BgTable.instance.bgProductTables[_shopProductList[i].productId].bgType.ToString().ToUpper();
						
						break;
					case ShopTable.ProductType.GEM:
						prefab = (GameObject)GameObject.Instantiate(shopGemGridContentPrefab);
						
						ShopGemProductItem gemItem = prefab.GetComponent<ShopGemProductItem>();
						gemItem.Init(_shopProductList[i]);
						prefab.name = _shopProductList[i].productId.ToString();
						
						// Only gem items allow the scroll-to-last-purchase step below.
						isContainsScrollTargetObject = true;
						break;
					case ShopTable.ProductType.EMBLEM:
						prefab = (GameObject)GameObject.Instantiate(shopEmblemComponentPrefab);
						
						ShopEmblemProductItem emblemItem = prefab.GetComponent<ShopEmblemProductItem>();
						emblemItem.Init(_shopProductList[i]);

						prefab.name = _shopProductList[i].productId.ToString();
						break;
					case ShopTable.ProductType.RESOURCEEXCHANGE:
						prefab = (GameObject)GameObject.Instantiate(shopResourceExhangeGridContentPrefab);
						ShopResourceProductItem resourceExchangeItem = prefab.GetComponent<ShopResourceProductItem>();
						
						resourceExchangeItem.Init(_shopProductList[i]);
						
						prefab.name = _shopProductList[i].productId.ToString();
						
						break;
					case ShopTable.ProductType.SHIELD:
						prefab = (GameObject)GameObject.Instantiate(shopShieldGridContentPrefab);
				
						ShopShieldProductItem shieldProductItem = prefab.GetComponent<ShopShieldProductItem>();
						
						shieldProductItem.Init(_shopProductList[i]);
						
						prefab.name = _shopProductList[i].productId.ToString();
						
						break;
					case ShopTable.ProductType.HERO:
						// && binds tighter than ||, so a cell is made when the item is in a
						// non-null eventShopProducts or is in eventHistory. Otherwise no cell is
						// added, but sorting is still switched on.
						if(EventManager.instance.eventShopProducts != null && EventManager.instance.eventShopProducts.ContainsKey(_shopProductList[i].shopId) || EventManager.instance.eventHistory.ContainsKey(_shopProductList[i].shopId))
						{
							prefab = (GameObject)GameObject.Instantiate(shopHeroGridContentPrefab);
							ShopHeroProductItem heroItem = prefab.GetComponent<ShopHeroProductItem>();
							heroItem.Init(_shopProductList[i].shopId,0);
							// The "002_" prefix fixes this cell's place among the other
							// name-sorted cells.
							prefab.name = "002_" + _shopProductList[i].shopId.ToString();
						}
						
						productGrid.sorted = true;
						break;
						
					case ShopTable.ProductType.CHANGE_NICKNAME:
						prefab = (GameObject)GameObject.Instantiate(shopChangeNicknameGridContentPrefab);
						// "000_" makes the nickname item sort ahead of the other prefixed names.
						prefab.name = "000_" + _shopProductList[i].productId.ToString();
						
						ShopChangeNicknameProductItem changeNicknameItem = prefab.GetComponent<ShopChangeNicknameProductItem>();
						changeNicknameItem.Init(_shopProductList[i]);
						
						productGrid.sorted = true;
						break;
					
					case ShopTable.ProductType.EVENTSHOP_PRODUCT:
						
						if(EventManager.instance.shopEvent.ContainsKey(_shopProductList[i].shopId) == false)
						{
							// Inside the switch, continue moves the for loop on to the next item,
							// so no cell is added for an event that is not registered.
							continue;
						}
						
						var shopEvent = EventManager.instance.shopEvent[_shopProductList[i].shopId] as Base.Event.LimitedCountEventShop;
						
						// The item is skipped unless it is a LimitedCountEventShop whose start/end
						// window contains the current server time, with both ends inclusive.
						if(shopEvent == null || 
							shopEvent.startTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() || 
							shopEvent.endTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
						{
							continue;
						}
						
						prefab = (GameObject)GameObject.Instantiate(eventShopItemContentPrefab);						
						// A two-digit priority ("D2", e.g. 3 gives "03") becomes the name prefix,
						// so event items sort by priority.
						prefab.name = shopEvent.priority.ToString("D2") + "_" + _shopProductList[i].shopId.ToString();
						
						// If the item's own Init reports failure, the new object is destroyed and
						// nothing is parented or counted.
						if(prefab.GetComponent<EventShopProductItem>().Init(_shopProductList[i]) == false)
						{
							Destroy(prefab);
							prefab = null;
						}		
						
						productGrid.sorted = true;
						break;
						
					default:
						break;
					}
					
					if(prefab != null)
					{
						prefab.transform.parent = productGrid.transform;
						prefab.transform.localScale = Vector3.one;
						prefab.transform.localPosition = Vector3.zero;
						
						childrenCount++;
						
						// scrollTargetPosition becomes the 1-based position among the added cells
						// of the product matching lastPurchasedPid. Skipped items are not counted.
						if(!string.IsNullOrEmpty(lastPurchasedPid) &&
							_shopProductList[i].productId.ToString() == lastPurchasedPid)
						{
							scrollTargetPosition = childrenCount;
						}
					}
				}				
			}
			else if(curCategory == ShopCategory.EVENT)
			{
				emptyListGo.SetActive(true);
			}
			
			productGrid.repositionNow = true;
			
			if(gameObject.activeSelf)
			{
				// The panel scrolls only when a gem cell exists and the target is beyond the
				// second cell. Example: target at position 5 drags 3 × cellWidth; otherwise the
				// drag is reset to zero.
				if(!string.IsNullOrEmpty(lastPurchasedPid) &&
					isContainsScrollTargetObject && 
					(scrollTargetPosition > 2))
				{
					scrollTargetPosition -= 2;
					float dragScale = productGrid.cellWidth * scrollTargetPosition;
					
					subWindow.GetComponent<UIDraggablePanel>().SetDragAmount(dragScale,20.0f);
				}
				else
				{
					subWindow.GetComponent<UIDraggablePanel>().SetDragAmount(0f, 0f, false);
				}
			}
		}
		
		/// <summary>
		/// Removes every product cell under the grid; used before the window switches view and when
		/// it closes.
		/// </summary>
		public void ResetShopList()
		{
			RenriVoUtility.DeleteChildObject(productGrid.gameObject, false);
		}
		
		/// <summary>
		/// Clears the grid and hides every panel, then turns on only what the chosen view needs.
		/// The order matters: SUBLIST rebuilds the list last, so it can show emptyLabel after it
		/// has been hidden here.
		/// </summary>
		void ChangeWindowTo(WindowType window)
		{
			ResetShopList();
			
			mainWindow.SetActive(false);
			subWindow.SetActive(false);
			vipFrame.SetActive(false);
			resourcesPanel.SetActive(false);
			emptyLabel.gameObject.SetActive(false);
			
			limitedCountHeroSubwindow.SetActive(false);
			monthlyCardSubwindow.SetActive(false);
			policyButtonGo.SetActive(false);
			
			switch(window)
			{
			case WindowType.MAIN:
				mainWindow.SetActive(true);
				titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_Title);
													
				// On the main menu the close button closes the whole window.
				closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
				emptyListGo.SetActive(false);
				
				SetNewBgCount();
				SetEventMark();
				
				helpButton.SetActive(false);
				
				if( JWWW.instance.serverMessage != null )
				{
					// The button appears only for the editor and the two global store markets, and
					// only when the server flag and the player's target flag are both set.
					switch( JWWW.instance.myIni.marketType )
					{
						case JWWW.MyIni.MarketType.EDITOR:
						case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					    case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
							tapjoyButton.SetActive(JWWW.instance.serverMessage.tapjoyFlag && RenriVo.Controller.Main.instance.isTapjoyTarget);
							break;
						
						case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
						case JWWW.MyIni.MarketType.WINDOWS_STORE:
						default:
							break;
					}
				}
				
				break;
			case WindowType.SUBLIST:
				resourcesPanel.SetActive(true);
				subWindow.SetActive(true);
				
				tapjoyButton.SetActive(false);
				
				// In the sub-list the close button (and BackButton) returns to the category menu
				// instead of closing.
				closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickBackButton";
				
				SetSubWindow(curCategory);				
				break;
				
			default:
				break;
			}
		}
		
		/// <summary>
		/// Sets the event marks from shop events whose window strictly contains the current server
		/// time. Limited-count hero or event-shop events, or a monthly-card event while the player
		/// has no monthly card (end time at or below 0), light the hero icon. Bonus or discount
		/// events light the treasure icon.
		/// </summary>
		private void SetEventMark()
		{
			heroEventIcon.SetActive(false);
			treasureEventIcon.SetActive(false);
			
			bool hasHeroEvent = false;
			bool hasMonthlyEvent = false;
			
			if(EventManager.instance.shopEvent.Count > 0)
			{
				foreach(var eventObject in EventManager.instance.shopEvent)
				{
					if(eventObject.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
						eventObject.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						if(eventObject.Value.eventType == Base.Event.BaseEvent.EventType.LIMITEDCOUNT_HERO ||
							eventObject.Value.eventType == Base.Event.BaseEvent.EventType.LIMITEDCOUNT_EVENTSHOP)
						{
							hasHeroEvent = true;
						}
						else if(eventObject.Value.eventType == Base.Event.BaseEvent.EventType.MONTHLYCARD_MONTHLYCARDFIRST)
						{
							hasMonthlyEvent = true;
						}
						
						if(eventObject.Value.eventType == Base.Event.BaseEvent.EventType.FIRSTBONUS_TREASURE ||
							eventObject.Value.eventType == Base.Event.BaseEvent.EventType.BONUS_TREASURE ||
							eventObject.Value.eventType == Base.Event.BaseEvent.EventType.DISCOUNT_SHOP)
						{
							treasureEventIcon.SetActive(true);
						}
					}
				}
			}
			
			//for monthly
			if(hasHeroEvent ||
				(hasMonthlyEvent && Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime <= 0))
			{
				heroEventIcon.SetActive(true);	
			}
		}
		
		/// <summary>
		/// The true argument also reaches buttons on inactive children, so hidden panels are
		/// switched as well.
		/// </summary>
		public void SetTouchEnable(bool isEnable)
		{
			UIImageButton[] buttons = GetComponentsInChildren<UIImageButton>(true);
			
			foreach(UIImageButton button in buttons)
			{
				button.enabled = isEnable;
			}
		}
		#endregion
		
		#region events
		[SkipRename]
		private void OnClickVipInfoButton()
		{
			if(!Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn)
			{
				return;
			}
			
			if(vipInfoGo.activeSelf == false)
			{
				_cachedFunctionName = closeButton.GetComponent<UIButtonMessage>().functionName;
				closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickVipInfoButton";
				vipInfoGo.SetActive(true);
				vipInfoGo.GetComponent<VipInfo>().Init();
			}
			else
			{
				closeButton.GetComponent<UIButtonMessage>().functionName = _cachedFunctionName;
				_cachedFunctionName = string.Empty;
				vipInfoGo.SetActive(false);
			}
			
			subWindow.SetActive(!subWindow.activeSelf);
			policyButtonGo.SetActive(false);
		}
		
		/// <summary>
		/// Each Open*Shop entry sets the category before switching so that the sub-list reads it.
		/// Afterwards it puts back OnClickCloseButton, so close exits the whole window instead of
		/// returning to the menu.
		/// </summary>
		public void OpenGoldShop()
		{
			curCategory = ShopCategory.GOLD;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryGold);
			
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
		}
		
		public void OpenNectarShop()
		{
			curCategory = ShopCategory.NECTAR;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryNectar);
			
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
		}
		
		public void OpenAetherShop()
		{
			curCategory = ShopCategory.AETHER;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryAether);
			
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
		}

		public void OpenEmblemShop()
		{
			curCategory = ShopCategory.EMBLEM;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.Emblem_Purchase);
			
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
		}
		
		public void OpenGemShop()
		{
			curCategory = ShopCategory.GEM;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryGem);
			
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
			
			// With the VIP effect on, the VIP frame takes the place of the resource panel.
			if(Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn)
			{
				resourcesPanel.SetActive(false);
				vipFrame.SetActive(true);
				SetVipFrame();
			}
			else
			{
				resourcesPanel.SetActive(true);
			}
			
			policyButtonGo.SetActive(false);
		}
		
		/// <summary>
		/// Uses the GEM list but opens straight onto the VIP info panel with the product list
		/// hidden. Seeding _cachedFunctionName means toggling the panel off restores the
		/// close-window handler.
		/// </summary>
		public void OpenVIPShop()
		{
			curCategory = ShopCategory.GEM;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_PopupTitle);
			
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
			_cachedFunctionName = "OnClickCloseButton";
			
			if(Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn)
			{
				resourcesPanel.SetActive(false);
				
				vipFrame.SetActive(true);
				SetVipFrame();
				
				vipInfoGo.SetActive(true);
				vipInfoGo.GetComponent<VipInfo>().Init();
			}
			else
			{
				resourcesPanel.SetActive(true);
			}
			
			policyButtonGo.SetActive(false);
			subWindow.SetActive(false);
		}
		
		public void OpenBuilderShop()
		{
			curCategory = ShopCategory.BUILDER;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.BgName_Buildershut);
						
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
		}
		
		public void OpenShieldShop()
		{
			curCategory = ShopCategory.SHIELD;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryShield);
			
			closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
		}
		
		[SkipRename]
		private void OnClickArmy()
		{
			curCategory = ShopCategory.ATTACK;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryArmy);
		}
		
		[SkipRename]
		private void OnClickDecoration()
		{
			curCategory = ShopCategory.DECORATION;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryDecoretions);
		}
		
		[SkipRename]
		private void OnClickDefense()
		{
			curCategory = ShopCategory.DEFENSE;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryDefenses);
		}
		
		[SkipRename]
		public void OnClickResource()
		{
			curCategory = ShopCategory.RESOURCE;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryResources);
		}

		[SkipRename]
		public void OnClickHero()
		{
			if(Base.Settings.instance.renriVoSettings.showMissionShop)
			{
				curCategory = ShopCategory.MISSION;
				ChangeWindowTo(WindowType.SUBLIST);
			}
			else
			{
				EventManager.instance.FetchLimitedEventList(RequestPurchaseInfo);

				helpButton.SetActive(false);
			}
		}
		
		[SkipRename]
		public void OnClickTreasure()
		{
			curCategory = ShopCategory.TREASURE;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryTresure);	
			
			if(Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn)
			{
				resourcesPanel.SetActive(false);
				vipFrame.SetActive(true);
				SetVipFrame();
			}
			else
			{
				resourcesPanel.SetActive(true);
			}
			
			policyButtonGo.SetActive(false);
		}
		
		[SkipRename]
		public void OnClickShield()
		{
			// In the mission case no title is set, so the menu title stays.
			if(Base.Settings.instance.renriVoSettings.showMissionShop)
			{
				curCategory = ShopCategory.MISSION;
			}
			else
			{
				curCategory = ShopCategory.SHIELD;
				titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryShield);
			}
			
			ChangeWindowTo(WindowType.SUBLIST);
		}

		[SkipRename]
		private void OnClickBackButton()
		{
			ChangeWindowTo(WindowType.MAIN);

			ResetShopList();
			
			if(_isWindowHelpOn == true)
			{
				DeactivateWindowHelp();
			}
		}

		[SkipRename]
		private void OnClickCloseButton()
		{
			ResetShopList();
			
			if( Main.instance.currentController is RenriVo.Controller.MainController.BuildController &&
				Main.instance.buildController.selectedMoveBgObject != null &&
				NguiController.instance.bgMenuUi.gameObject.activeSelf == true)
			{
				NguiController.instance.bgMenuUi.CloseBgMenu();
				NguiController.instance.bgMenuUi.OpenBgMenu(Main.instance.buildController.selectedMoveBgObject,false);
			}
			
			WindowManager.instance.PopWindow(null);
		}
		
		/// <summary>
		/// Sends the close button's current functionName to its target, so the hardware back key
		/// matches whatever close does in the current view.
		/// </summary>
		public override void BackButton()
		{
			closeButton.GetComponent<UIButtonMessage>().target.SendMessage(closeButton.GetComponent<UIButtonMessage>().functionName,SendMessageOptions.DontRequireReceiver);
		}
		
		[SkipRename]
		private void OnClickPolicyButton()
		{
			UnityPluginManager.instance.ShowWebview("https://static.example/Terms_of_Service.html", LocalizationTable.instance.GetString(LocalizationType.GlobalSettingWindow_AgreementTitle),base.name, "CloseWebview");
		}
		
		[SkipRename]
		private void OnClickTapjoyButton()
		{
			if(_isTapjoyButtonClicked)
			{
				return;
			}
			
			switch( JWWW.instance.myIni.marketType )
			{
				case JWWW.MyIni.MarketType.EDITOR:
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
			    case JWWW.MyIni.MarketType.WINDOWS_STORE:
					return;
					
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					break;
				default:
					return;
			}
			
			if(Application.platform == RuntimePlatform.Android ||
				Application.platform == RuntimePlatform.IPhonePlayer)
			{
				_isTapjoyButtonClicked = true;
				
				OneButtonPopup.InitArguments arg = new OneButtonPopup.InitArguments()
				{
					titleText = LocalizationTable.instance.GetString(LocalizationType.TabJoyPopup_TabJoyTitle),
					descText = LocalizationTable.instance.GetString(LocalizationType.TabJoyPopup_TabJoyDesc),
					resourceType = BasePopup.ResourceType.NONE,
					buttonText = LocalizationTable.instance.GetString(LocalizationType.TabJoyPopup_MoveButton),
					buttonArg = false,
					buttonClickHandler = ShowTapjoyUI,
					disableClose = false,
					closeButtonArg = null,
					closeButtonClilckHandler = CloseTapjoyPopup
				};
				
				PopupManager.instance.Enqueue<OneButtonPopup>(arg, BasePopup.PopupType.NORMAL);
			}
		}
		#endregion
		
		
		
		/// <summary>
		/// Final step of the OnClickHero chain: shows the EVENT product list.
		/// </summary>
		private void SetLimitedEventSubwindow()
		{
			curCategory = ShopCategory.EVENT;
			
			ChangeWindowTo(WindowType.SUBLIST);
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_CategoryEvent);
		}
		
		public void ShowLimitedCountHeroSubwindow(Base.Event.LimitedCountHero limitedCountHeroEvent)
		{
			if(limitedCountHeroEvent == null)
			{
				return;
			}
			
			limitedCountHeroSubwindow.SetActive(true);
			
			limitedCountHeroSubwindow.GetComponent<LimitedCountHeroSubwindow>().Init(limitedCountHeroEvent);
		}
		
		[SkipRename]
		private void CloseHeroSubWindow()
		{
			limitedCountHeroSubwindow.SetActive(false);
		}
		
		public void ShowMonthlyCardSubwindow(string shopProductId, InAppPurchaseTable table)
		{
			monthlyCardSubwindow.SetActive(true);
			
			monthlyCardSubwindow.GetComponent<MonthlyCardSubwindow>().Init(shopProductId, table);
		}
		
		[SkipRename]
		public void CloseMonthlySubWindow()
		{
			monthlyCardSubwindow.SetActive(false);
		}
		
		private void RequestPurchaseInfo()
		{
			NetworkManager.instance.RequestPurchaseInfo(ResponsePurchaseInfo);
		}
		
		/// <summary>
		/// On a server error this shows the message for 5 seconds and stops, so the event list does
		/// not open. On success it stores the monthly card end time, refreshes the build HUD marks
		/// in build mode, and opens the event list.
		/// </summary>
		private void ResponsePurchaseInfo(ServerErrorType errorType, object p_dic)
		{
			if(errorType != ServerErrorType.None)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);	
				
				return;
			}
			Dictionary<string, object> dic = p_dic as Dictionary<string, object>;
			
			long monthlyCardRemainTime = dic.GetLong("MONTHLYCARD_END_TIME");
			Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime = monthlyCardRemainTime;
			
			if(Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				NguiController.instance.buildHud.GetComponent<BuildHud>().CheckEventMark();
			}
			
			SetLimitedEventSubwindow();
		}
		
		/// <summary>
		/// Rebuilds the sub-list for the unchanged curCategory and refreshes the resource totals.
		/// </summary>
		public void RefreshCurrentTab()
		{
			ChangeWindowTo(WindowType.SUBLIST);
			SetResources();
		}
		
		/// <summary>
		/// Removes the active popup, then shows the placement content if it is ready. If it is not,
		/// it requests the content and shows a progress dialog until ReadyToShowTapjoyPlacement
		/// runs. The click guard is cleared either way.
		/// </summary>
		private void ShowTapjoyUI(object arg = null)
		{
			if(PopupManager.instance.IsPopupActive())
			{
				PopupManager.instance.Dequeue();
			}
			
			if (FiveRocksManager.instance.HasPlacementContent ("Store Tapjoy Button Click")) {
				FiveRocksManager.instance.ShowPlacementContent ("Store Tapjoy Button Click");
			} else {
				FiveRocksManager.instance.RequestFiveRocksEvent ("Store Tapjoy Button Click", ReadyToShowTapjoyPlacement);
				NguiController.instance.ShowProgressDialog();
			}
			_isTapjoyButtonClicked = false;
		}
		
		private void CloseTapjoyPopup(object arg = null)
		{
			_isTapjoyButtonClicked = false;
		}
		
		/// <summary>
		/// Callback from the placement request: hides the progress dialog and shows the content
		/// only if it has arrived.
		/// </summary>
		public void ReadyToShowTapjoyPlacement()
		{
			NguiController.instance.HideProgressDialog(false);

				if (FiveRocksManager.instance.HasPlacementContent ("Store Tapjoy Button Click")) {
					FiveRocksManager.instance.ShowPlacementContent ("Store Tapjoy Button Click");
			}
		}
		
		/// <summary>
		/// Auto-centers the first building cell of the given type. Nothing happens if there is no
		/// such cell, if that cell's disable image is showing, or if fewer than 3 cells are
		/// enabled.
		/// </summary>
		public void CenterBgShopProductItem(BgType bgType)
		{
			List<ShopBgProductItem> items = productGrid.GetComponentsInChildren<ShopBgProductItem>().ToList();
			
			if(items.Count == 0)
			{
				return;
			}
			
			ShopBgProductItem target = null;
			
			for(int i = 0; i < items.Count; ++i)
			{
				if(items[i].bgProductTable.bgType == bgType)
				{
					target = items[i];
					break;
				}
			}
			
			if(target == null)
			{
				return;
			}
			
			if(target.disableImage.gameObject.activeSelf == true)
			{
				return;
			}
			
			int enabledItemCount = 0;
			
			for(int i = 0; i < items.Count; ++i)
			{
				if(items[i].disableImage.gameObject.activeSelf == false)
				{
					++enabledItemCount;
				}
			}
			
			if(enabledItemCount < 3)
			{
				return;
			}
			
			AutoCenter autoCenter = target.gameObject.AddComponent<AutoCenter>();
			
			StartCoroutine(DoAutoCenter(autoCenter));
		}
		
		/// <summary>
		/// Sets centerNow on the next frame rather than at once. The null check covers a component
		/// destroyed in between, because Unity objects compare equal to null after destruction.
		/// </summary>
		public IEnumerator DoAutoCenter(AutoCenter autoCenter)
		{
			yield return null;
			
			if(autoCenter != null)
			{
				autoCenter.centerNow = true;
			}
		}
	}
}
