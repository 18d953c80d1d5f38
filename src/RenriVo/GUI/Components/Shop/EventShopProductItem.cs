/*
 * Shows one limited-count event shop product as a card and runs its purchase. Init looks up the
 * event by the item's shop id, fills in the image and name for the product type, then works out
 * the remaining count, the price colour and the limit labels. Update then keeps the countdown and
 * the disabled overlay current each frame. A click runs OnClickProduct, which checks expiry,
 * remaining count, local caps and resources, then opens a need-resource path, a quantity popup for
 * exp stones or a two-button confirm popup. Confirming sends the buy request, and
 * DidBuyEventShopProduct applies the reply to local player data and the labels.
 */
namespace RenriVo.GUI.Components.Shop
{
	using System.Collections.Generic;

	using RenriVo.Base;
	using RenriVo.Base.Event;
	using static RenriVo.Base.ShopTable;
	using RenriVo.Controller;
	using RenriVo.GUI.BaseSystem;
	using RenriVo.GUI.Hud;
	using RenriVo.GUI.Popup;
	using RenriVo.Manager;

	using LocalizationSystem;

	using Player;
	using Player.Boosting.Tables;
	using Player.Bg;
	using Player.Hero;

	using UnityEngine;

	public class EventShopProductItem : MonoBehaviour
	{
		private const long DAY = 86400000;

		#region Delegate declarations
		public delegate void needResourceCallback();
		#endregion

		#region Event receiver
		/// <summary>
		/// Set only by CheckRemainingResources, which first clears it and then assigns a single
		/// handler for the current cost type. It stays null when the player has enough of the
		/// resource, and OnClickProduct then moves on to a confirm popup.
		/// </summary>
		public event needResourceCallback needResourceHandler = null;
		#endregion

		#region Field variables
		public UILabel[] productFrontLabels; //id 0:구매품이름 1:비용라벨 2:구매무제한,제한횟수 label 3:판매기한 label 4:대신우편

		public GameObject serverLimitedCountGo = null;
		public UILabel serverLimitedCountLabel = null;

		public GameObject heroGo;
		public UITexture heroImage;
		public UISprite heroBackgroundSprite;
		public HeroGradeComponent heroGradeComponent;
		public UITexture productImage;
		public UITexture equipProductImage;

		public UISprite costTypeImage;

		public UILabel limitedCountProductLabel;
		public UISprite disableImage;
		public UISprite productImageBackground;
		public LimitedCountEventShop eventShop;

		private bool _isFront = true;
		private bool _isClicked = false;

		private long _endTime;
		/// <summary>
		/// A negative value means there is no limit. ShowEventShopItemPurchasePopup swaps in a
		/// configured cap when it sees this.
		/// </summary>
		private int _remainingCount;

		private string _productPricePopupStr = string.Empty;
		/// <summary>
		/// These fields are filled by CheckRemainingResources and read later by OnClickProduct,
		/// NeedResourcePopup and the popups. They are only valid after a recheck.
		/// </summary>
		private bool _needResource = false;
		private bool _isEnoughStorage = true;
		private int _needResourceCount = 0;
		private int _purchaseCount = 0;

		private BasePopup.ResourceType _popupResourceType;

		private ShopItem _shopItem;

		private string _trapAutoRefillProductID = string.Empty;
		private bool _isPurchaseProgress = false;
		/// <summary>
		/// Shared by OnClickConfirmButton, ClosePopup and DidBuyEventShopProduct, each of which
		/// sets or clears _isPurchaseProgress.
		/// </summary>
		private System.Action _callbackPurchaseEventShopItem = null;

		#endregion

		#region Unity Methods
		private void OnEnable()
		{
			// Resets the card's rotation each time the object is enabled.
			this.transform.localEulerAngles = Vector3.zero;
			this._isClicked = false;
			this._isFront = true;
		}

		private void Update() 
		{
			// Runs every frame against the server clock. While the sale is live, label 3 shows the
			// time left. Once it has ended, the label shows zero time and the disabled overlay is
			// turned on. Only Init hides the overlay again.
			if (this._endTime > RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
				long remainEndTime = this._endTime-RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				productFrontLabels[3].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainEndTime, false));
			} else {
				productFrontLabels[3].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(0, false));
				if (!this.disableImage.gameObject.activeSelf) {
					this.disableImage.gameObject.SetActive(true);
				}
			}

			// A remaining count of exactly zero disables the card. A negative count means no
			// limit, so it leaves the card enabled.
			if (this._remainingCount == 0) {
				this.disableImage.gameObject.SetActive(true);
			}
		}
		#endregion

		#region Initilize Methods
		// initialize limited count event shop product
		public bool Init(ShopItem shopItem)
		{

			// Init returns false for a null item, a shop id with no event, a product type it does
			// not handle, or a product whose table entry is missing. On true, every label and
			// image has been filled in.
			if (shopItem == null) {
				return false;
			}
			
			this._shopItem = shopItem;

			if (EventManager.instance.shopEvent.ContainsKey(shopItem.shopId)) {
				this.eventShop = EventManager.instance.shopEvent[shopItem.shopId] as LimitedCountEventShop;
			} else {
				return false;
			}

			// Resets the purchase flag, the popup text and the optional images first. Each
			// product-type case below then turns on only the pieces it uses.
			this._isPurchaseProgress = false;
			this._productPricePopupStr = string.Empty;
			this.disableImage.gameObject.SetActive(false);
			this.productImageBackground.gameObject.SetActive(false);
			this.equipProductImage.gameObject.SetActive(false);
			switch (this.eventShop.productType)
			{
			case BaseEvent.EventShopProductType.EXPSTONE:
				HeroExpStoneTable heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(this.eventShop.productId);
				if (heroExpStoneTable == null) return false;

				this.heroGo.SetActive(false);
				this.productImage.gameObject.SetActive(true);
				this.productImage.mainTexture = heroExpStoneTable.thumbnail;
				this.productFrontLabels[0].text = heroExpStoneTable.name;
				break;
			case BaseEvent.EventShopProductType.HEROGIFT:
				HeroProductTable heroProductTable = HeroTable.instance.GetHeroProductTableFromId(this.eventShop.productId);
				if (heroProductTable == null) return false;

				this.heroGo.SetActive(true);
				this.productImage.gameObject.SetActive(false);
				this.heroImage.mainTexture = heroProductTable.heroResourceTable.heroFaceTexture;
				NguiController.instance.ChangeHeroButton(this.heroBackgroundSprite, heroProductTable, true);
				this.heroGradeComponent.Init(heroProductTable, true);

				// Builds the name from the transcend name and level, for example "Name(Lv.30)",
				// and slots it into the localized gift text with the grade.
				string heroName = string.Format("{0}(Lv.{1})", heroProductTable.GetTranscendName(this.eventShop.transcend), heroProductTable.level);
				this.productFrontLabels[0].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Inbox_AdditionHeroPopupDesc2), heroProductTable.grade, heroName);
				break;
            case BaseEvent.EventShopProductType.BOOSTINGCOUPON:
				BoostingCouponTable boostingCouponTable = BoostingTable.instance.GetBoostingTable(this.eventShop.productId);
				if (boostingCouponTable == null) return false;
                
				this.heroGo.SetActive(false);
				this.productImage.gameObject.SetActive(true);
				this.productImage.mainTexture = BoostingTable.instance.GetThumbnail(boostingCouponTable.type);
				this.productFrontLabels[0].text = boostingCouponTable.inboxName;
				break;
			case BaseEvent.EventShopProductType.REVIVEITEM:
				this.heroGo.SetActive(false);
				this.productImage.gameObject.SetActive(true);
				this.productImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_revival");
				this.productFrontLabels[0].text = LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_reviveItem);
				break;
			case BaseEvent.EventShopProductType.HEROLIMIT:
				this.heroGo.SetActive(false);
				this.productImage.gameObject.SetActive(true);
				this.productImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_HeroSlotCoupon");
				this.productFrontLabels[0].text = LocalizationTable.instance.GetString(LocalizationType.HeroSlotCoupon_ProductName);
				break;
			case BaseEvent.EventShopProductType.HEROWEAPON:
			case BaseEvent.EventShopProductType.HEROARMOR:
				if (!HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(this.eventShop.productId)) 
					return false;

				this.heroGo.SetActive(false);
				this.productImage.gameObject.SetActive(false);
				this.equipProductImage.gameObject.SetActive(true);
				this.productImageBackground.gameObject.SetActive(true);
				HeroEquipmentVoucherTable equipmentVoucherTable = HeroTable.instance.heroEquipmentVoucherTables[this.eventShop.productId];

				this.equipProductImage.mainTexture = equipmentVoucherTable.thumbnail;
				this.productFrontLabels[0].text = HeroTable.instance.heroEquipmentVoucherTables[this.eventShop.productId].inboxName;
				switch (equipmentVoucherTable.equipmentGrade)
				{
				case HeroEquipmentData.EquipmentGrade.BAD:
					this.productImageBackground.spriteName = "TicketBaseBig_Bad";
					break;
				case HeroEquipmentData.EquipmentGrade.GOOD:
					this.productImageBackground.spriteName = "TicketBaseBig_Good";
					break;
				case HeroEquipmentData.EquipmentGrade.BEST:
					this.productImageBackground.spriteName = "TicketBaseBig_Best";
					break;
				}
				break;
			case BaseEvent.EventShopProductType.TRAPREFILL:
				if (!BgTable.instance.bgTrapAutoRefillProductTable.ContainsKey(this.eventShop.productId))
					return false;

				BgTrapAutoRefillProductTable trapAutoRefillProductTable = BgTable.instance.bgTrapAutoRefillProductTable[this.eventShop.productId];
				this.heroGo.SetActive(false);
				this.productImage.gameObject.SetActive(true);
				this.productImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Ticket_TrapRefill");
				// The table's inboxName is used as a format string, and the product's term is
				// inserted into it.
				this.productFrontLabels[0].text = string.Format(trapAutoRefillProductTable.inboxName, trapAutoRefillProductTable.term);
				break;
			case BaseEvent.EventShopProductType.GEM:
				this.heroGo.SetActive(false);
				this.equipProductImage.gameObject.SetActive(false);
				this.productImageBackground.gameObject.SetActive(false);
				this.productImage.gameObject.SetActive(true);
				this.productImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/ShopThumb/BgShopTreasure_GemF");
				this.productImage.MakePixelPerfect();
				this.productImage.transform.localPosition = this.productImage.transform.localPosition + Vector3.back * 0.5f;
				this.productFrontLabels[0].text = LocalizationTable.instance.GetString(LocalizationType.Resource_Gem);
				break;
			case BaseEvent.EventShopProductType.EMBLEM:
				this.heroGo.SetActive(false);
				this.equipProductImage.gameObject.SetActive(false);
				this.productImageBackground.spriteName = "TicketBaseBig_Resource";
				EmblemTable emblemTable = HeroTable.instance.GetEmblemTable(this.eventShop.productId);
				if(emblemTable != null)
				{
					this.productImage.mainTexture = emblemTable.thumbnailTexture;
					this.productFrontLabels[0].text = emblemTable.name;
				}
				break;
			case BaseEvent.EventShopProductType.WINGVOUCHER:
				this.heroGo.SetActive(false);
				this.equipProductImage.gameObject.SetActive(false);
				HeroEquipmentVoucherTable voucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(this.eventShop.productId);
				if(voucherTable != null)
				{
					this.productImage.mainTexture = voucherTable.thumbnail;
					this.productImage.MakePixelPerfect();
					this.productFrontLabels[0].text = voucherTable.inboxName;
					switch (voucherTable.equipmentGrade)
					{
					case HeroEquipmentData.EquipmentGrade.BAD:
						this.productImageBackground.spriteName = "TicketBaseBig_Bad";
						break;
					case HeroEquipmentData.EquipmentGrade.GOOD:
						this.productImageBackground.spriteName = "TicketBaseBig_Good";
						break;
					case HeroEquipmentData.EquipmentGrade.BEST:
						this.productImageBackground.spriteName = "TicketBaseBig_Best";
						break;
					default:
						this.productImageBackground.spriteName = "TicketBaseBig_Bad";
						break;
					}
					this.productImageBackground.gameObject.SetActive(true);
				}
				break;
			default:
				return false;
			}

			// Runs before the remaining count is worked out. It sets the cost icon and the popup
			// price text, so the price label below must not depend on the count.
			CheckRemainingResources();

			this._endTime = this.eventShop.endTime;
			// Per-player remaining count is the event limit minus this player's recorded
			// purchases. For example, limit 5 with 2 bought gives 3. With no history the full
			// limit is left, and a limit of -1 stays -1, meaning no limit.
			if (EventManager.instance.eventHistory.ContainsKey(this.eventShop.id)) {
				this._remainingCount = this.eventShop.limit - EventManager.instance.eventHistory[this.eventShop.id].count;
			} else {
				this._remainingCount = this.eventShop.limit;
			}

			// A non-negative event count is a server-wide stock, and it caps the player's count.
			// For example, player 3 with stock 1 gives 1. With no per-player limit (-1) and stock
			// 10, the stock of 10 is used. A negative stock hides the server label.
			if (this.eventShop.count >= 0) {
				this.serverLimitedCountGo.SetActive(true);
				this.serverLimitedCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), this.eventShop.count);
				if(this._remainingCount >= 0) {
					this._remainingCount = Mathf.Min(this._remainingCount, this.eventShop.count);
				} else {
					this._remainingCount = this.eventShop.count;
				}
			} else {
				this.serverLimitedCountGo.SetActive(false);
			}

			if(this.eventShop.productCount > 1) {
				// For example, "Gem" with productCount 3 becomes "Gem x3". A count of 1 leaves the
				// name unchanged.
				this.productFrontLabels[0].text = string.Format("{0} x{1}", this.productFrontLabels[0].text, this.eventShop.productCount);
			}

			BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			bool enoughToBuy = false;
			// Compares the price with what the player holds of the matching resource. A cost type
			// outside these four leaves enoughToBuy false, so the price shows in red.
			switch (this.eventShop.costType)
			{
			case NguiController.CostType.GOLD:
				enoughToBuy = this.eventShop.price <= bgData.totalGold;
				break;
			case NguiController.CostType.NECTAR:
				enoughToBuy = this.eventShop.price <= bgData.totalNectar;
				break;
			case NguiController.CostType.AETHER:
				enoughToBuy = this.eventShop.price <= bgData.totalAether;
				break;
			case NguiController.CostType.GEM:
				enoughToBuy = this.eventShop.price <= Main.instance.myPlayerDataManager.playerData.basicData.gem;
				break;
			}
			this.productFrontLabels[1].text = this.eventShop.price.ToString();
			this.productFrontLabels[1].color = enoughToBuy ? Color.white : Color.red;

			if (this.eventShop.limit >= 0) {
				this.limitedCountProductLabel.gameObject.SetActive(true);
				// When the server stock is gone, the label shows "0 / 0" instead of the player's
				// remaining count over the limit.
				if(this.eventShop.count == 0) {
					this.productFrontLabels[2].text = string.Format("{0} / {1}", 0, 0);
				} else {
					this.productFrontLabels[2].text = string.Format("{0} / {1}", this._remainingCount, this.eventShop.limit);
				}

			} else {
				this.limitedCountProductLabel.gameObject.SetActive(false);
				this.productFrontLabels[2].text = string.Empty;
			}

			// Label 4 is shown only for products delivered straight away rather than to the inbox.
			this.productFrontLabels[4].gameObject.SetActive(!this.eventShop.inbox);

			if (this.eventShop.limit == 0 || this.eventShop.count == 0) {
				this.disableImage.gameObject.SetActive(true);
			}
            return true;
		}

		/// <summary>
		/// Recomputes the shortfall from live player data, so it is called both in Init and again
		/// on each click. For example, a gold price of 500 with 300 held gives a need of 200. If
		/// gold capacity is 400, the price exceeds the storage and _isEnoughStorage becomes false.
		/// Any other cost type leaves the handler null and the popup text empty.
		/// </summary>
		private void CheckRemainingResources()
		{
			this._isEnoughStorage = true;
			this._needResource = false;
			this._needResourceCount = 0;
			// Dropping earlier subscribers makes sure only the handler for the current resource
			// state runs.
			this.needResourceHandler = null;

			switch (this.eventShop.costType)
			{
			case NguiController.CostType.GEM:
				this.costTypeImage.spriteName = "CommonIcon_Resource_Gem";
				// Gem is the only cost that opens the helper's gem popup directly. It has no
				// storage capacity check.
				this._needResourceCount = this.eventShop.price - Main.instance.myPlayerDataManager.playerData.GetGem();
				this._needResource = this._needResourceCount > 0;
				if (this._needResource) {
					this.needResourceHandler = PopupHelper.instance.NeedGemPopup;
				}
				this._productPricePopupStr = string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_Gem), this.eventShop.price);
				this._popupResourceType = BasePopup.ResourceType.GEM;
				break;
			case NguiController.CostType.GOLD:
				this.costTypeImage.spriteName = "CommonIcon_Resource_Gold";
				this._needResourceCount = eventShop.price - Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
				this._needResource = this._needResourceCount > 0;
				if (this._needResource) {
					if(this.eventShop.price > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
					{
						this._isEnoughStorage = false;
					}
					this.needResourceHandler = NeedResourcePopup;
				}
				this._productPricePopupStr = string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_Gold), this.eventShop.price);
				this._popupResourceType = BasePopup.ResourceType.GOLD;
				break;
			case NguiController.CostType.NECTAR:
				this.costTypeImage.spriteName = "CommonIcon_Resource_Nectar";
				this._needResourceCount = this.eventShop.price - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
				this._needResource = this._needResourceCount > 0;
				if (this._needResource) {
					if(this.eventShop.price > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
					{
						this._isEnoughStorage = false;
					}
					this.needResourceHandler = NeedResourcePopup;
				}
				this._productPricePopupStr = string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_Nectar), this.eventShop.price);
				this._popupResourceType = BasePopup.ResourceType.NECTAR;
				break;
			case NguiController.CostType.AETHER:
				this.costTypeImage.spriteName = "CommonIcon_Resource_Aether";
				this._needResourceCount = this.eventShop.price - Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
				this._needResource = this._needResourceCount > 0;
				if (this._needResource) {
					if(this.eventShop.price > Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity)
					{
						this._isEnoughStorage = false;
					}
					this.needResourceHandler = NeedResourcePopup;
				}
				this._productPricePopupStr = string.Format(LocalizationTable.instance.GetString(LocalizationType.Resource_Aether), this.eventShop.price);
				this._popupResourceType = BasePopup.ResourceType.AETHER;
				break;
			default:
				break;
			}
		}
		#endregion

		#region UI Input Delegates
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickProduct()
		{
			// The order matters. Expiry and sold-out are rejected before shop touch is turned off,
			// so those early returns leave the window usable.
			if (this.eventShop.endTime < RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SellingExpired), 5f);
				return;
			}

			if (this._remainingCount == 0) {
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_PurchaseImpossible), 5f);
				return;
			}

			WindowManager.instance.GetWindow<RenriVo.GUI.Windows.ShopWindow>().SetResources();
			WindowManager.instance.GetWindow<RenriVo.GUI.Windows.ShopWindow>().SetTouchEnable(false);
			
			// Resources may have changed since Init, so the shortfall and handler are recomputed
			// before deciding which popup to show.
			CheckRemainingResources();

			// The local cap checks apply only to products granted immediately. Inbox products skip
			// them.
			if (!this.eventShop.inbox && !IsValidItem()) {
				return;
			}

			if (this.needResourceHandler != null) {
				this.needResourceHandler();
			} else if (this.eventShop.productType == BaseEvent.EventShopProductType.EXPSTONE) {
				ShowEventShopItemPurchasePopup();
			} else {
				TwoButtonPopup.InitArguments arguments = new TwoButtonPopup.InitArguments();
				arguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EventShop_BuyConfirmTitle);

				if (!this.eventShop.inbox) {
					arguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.EventShop_InstantItemBuy), this.productFrontLabels[0].text, this._productPricePopupStr);
				} else {
					arguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.EventShop_EventItemBuy), this.productFrontLabels[0].text, this._productPricePopupStr);
				}
				if (this.eventShop.productType == BaseEvent.EventShopProductType.REVIVEITEM) {
					// For revive items the description shows the current total and the total after
					// purchase. For example, 3 held plus 1 purchased with productCount 2 shows 4
					// and then 6.
					int currentReviveItemCount = Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount+Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem;
					arguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.EventShop_RevivalScrollBuy), productFrontLabels[0].text, _productPricePopupStr, currentReviveItemCount, currentReviveItemCount+this.eventShop.productCount);
				}

				arguments.closeButtonArg = null;
				arguments.closeButtonClilckHandler = this.ClosePopup;
				arguments.resourceType = this._popupResourceType;
				arguments.firstButtonArg = null;
				arguments.firstButtonClickHandler = this.OnClickConfirmButton;
				arguments.firstButtonText = this.eventShop.price.ToString();
				arguments.secondButtonArg = null;
				arguments.secondButtonClickHandler = this.ClosePopup;
				arguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				
				PopupManager.instance.Enqueue<TwoButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
			}
		}

		/// <summary>
		/// Returns false, after showing a message, when an instant product would go over a local
		/// cap. For example, 8 revive items plus 1 purchased plus 2 bought is 11, which is over a
		/// maximum of 10. A hero-slot product needing 2 slots fails when only 1 slot can be
		/// expanded. Every other product type passes.
		/// </summary>
		private bool IsValidItem()
		{
			switch (this.eventShop.productType)
			{
			case BaseEvent.EventShopProductType.REVIVEITEM:
				if (Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount+Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem+this.eventShop.productCount > ConfigDataTable.instance.reviveItemMaxCount) {
					string reviveItemLimitMessage = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_RevivalCouponLimit), ConfigDataTable.instance.reviveItemMaxCount);
					NguiController.instance.SystemMessage(reviveItemLimitMessage, 5f);
					return false;
				}
				break;
			case BaseEvent.EventShopProductType.HEROLIMIT:
				if (Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount < this.eventShop.productCount) {
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SlotLack), 5f);
					return false;
				}
				break;
			default:
				break;
			}

			return true;
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickConfirmButton(object arg)
		{
			if (this._isPurchaseProgress) {
				return;
			}

			this._isPurchaseProgress = true;
			this._purchaseCount = 1;
			// A non-null argument is taken as the chosen quantity. A null argument means one item.
			if (arg != null) this._purchaseCount = (int)arg;

			this.ClosePopup();
			// The event id, not the product id, identifies the purchase on the server.
			// DidBuyEventShopProduct receives the reply.
			NetworkManager.instance.RequestBuyEventShopProduct(this.eventShop.id, DidBuyEventShopProduct, this._purchaseCount);
		}
		
		private void DidBuyEventShopProduct(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			// On any server error only a message is shown, and local data is not changed.
			if (errorType != ServerErrorType.SERVER_ERROR_SUCCESS) {
				string errorMessage = NetworkManager.instance.GetErrorMessage(errorType);
				NguiController.instance.SystemMessage(errorMessage, 5f);
				return;
			}

			FiveRocksManager.instance.TrackPurchaseEventItem(this.eventShop.productId, this.eventShop.costType.ToString(), this.eventShop.price, System.Convert.ToInt32(Main.instance.myPlayerDataManager.playerData.vipData.vipPointAdded), Main.instance.myPlayerDataManager.playerData.basicData.trophy, this._purchaseCount);

			if (this.eventShop.inbox) {
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_Mailbox), this.productFrontLabels[0].text), 5f);
			} else {
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_PurchaseSlot), this.productFrontLabels[0].text), 5f);
			}

			// Deducts the cost locally after the server confirms, using price times the quantity
			// bought.
			this.UseResources();

			// Instant hero-slot and revive products are added to local player data here. Inbox
			// products are not, because they arrive through the mailbox refresh below.
			if (!this.eventShop.inbox) {
				if (this.eventShop.productType == BaseEvent.EventShopProductType.HEROLIMIT) {
					Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount += this.eventShop.productCount;
				} else if (this.eventShop.productType == BaseEvent.EventShopProductType.REVIVEITEM) {
					Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem += this.eventShop.productCount;
				}
			}
			// Server counts default to -1 when the reply omits them, and -1 is read as no limit.
			// For example, remaining_count 4 with available_count 2 gives 2. A missing
			// remaining_count with available_count 3 gives 3. Both missing gives -1, which hides
			// the limit label.
			int serverRemainingCount = -1;
			int availableCount = -1;
			if (dicData.ContainsKey("remaining_count")) {
				serverRemainingCount = dicData.GetInt("remaining_count");
			}
			if (dicData.ContainsKey("available_count")) {
				availableCount = dicData.GetInt("available_count");
			}

			if (serverRemainingCount >= 0) {
				this.serverLimitedCountGo.SetActive(true);
				this.serverLimitedCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), this.eventShop.count);
				if(availableCount >= 0) {
					this._remainingCount = Mathf.Min(serverRemainingCount, availableCount);
				} else {
					this._remainingCount = serverRemainingCount;
				}
			} else {
				this.serverLimitedCountGo.SetActive(false);
				this._remainingCount = availableCount;
			}

			if (this.eventShop.limit >= 0 && this._remainingCount >= 0) {
				this.limitedCountProductLabel.gameObject.SetActive(true);
				if(serverRemainingCount == 0) {
					this.productFrontLabels[2].text = string.Format("{0} / {1}", 0, 0);
				} else {
					this.productFrontLabels[2].text = string.Format("{0} / {1}", this._remainingCount, this.eventShop.limit);
				}
			} else {
				this.limitedCountProductLabel.gameObject.SetActive(false);
				this.productFrontLabels[2].text = string.Empty;
			}

			if (this.eventShop.inbox) {
				// The inbox is only re-fetched for inbox products, with the build HUD's inbox
				// count check passed as the refresh callback.
				Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount, true);
			}

			// Turns shop touch back on and refreshes the resource display once the reply has been
			// handled.
			WindowManager.instance.GetWindow<RenriVo.GUI.Windows.ShopWindow>().SetTouchEnable(true);
			WindowManager.instance.GetWindow<RenriVo.GUI.Windows.ShopWindow>().SetResources();
			this._isPurchaseProgress = false;
		}

		/// <summary>
		/// Spends price times _purchaseCount of the cost resource, for example 200 × 3 = 600 gold.
		/// A cost type outside these four spends nothing.
		/// </summary>
		private void UseResources()
		{
			switch (this.eventShop.costType)
			{
			case NguiController.CostType.GOLD:
				Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(eventShop.price * this._purchaseCount);
				break;
			case NguiController.CostType.NECTAR:
				Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(eventShop.price * this._purchaseCount);
				break;
			case NguiController.CostType.AETHER:
				Main.instance.myPlayerDataManager.playerData.bgData.SpendAether(eventShop.price * this._purchaseCount);
				break;
			case NguiController.CostType.GEM:
				Main.instance.myPlayerDataManager.playerData.basicData.UseGem(eventShop.price * this._purchaseCount);
				break;
			}
		}

		/// <summary>
		/// Used both as a popup button handler and directly. It removes the current popup, turns
		/// shop touch back on and clears the purchase flag.
		/// </summary>
		private void ClosePopup(object arg = null)
		{
			PopupManager.instance.Dequeue();
			WindowManager.instance.GetWindow<RenriVo.GUI.Windows.ShopWindow>().SetTouchEnable(true);
			this._isPurchaseProgress = false;
		}

		private void NeedResourcePopup()
		{
			// When the player simply lacks the resource, the helper gets the shortfall and hands
			// OnClickProduct back as its callback. When the price is larger than the storage
			// capacity, only a message is shown. A dedicated message covers aether costs when
			// aether capacity is zero.
			if (this._isEnoughStorage) {
				PopupHelper.instance.NeedResourcePopup(this._needResourceCount, this.eventShop.costType, this.OnClickProduct);
			} else {
				bool isAetherStorageZero = Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity == 0;
				bool isAetherCost = this.eventShop.costType == NguiController.CostType.AETHER;
				if(isAetherStorageZero && isAetherCost)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_NotEnoughAetherStorage), 5f);
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_NotEnoughStorage), 5f);
				}
			}
		}

		public void ShowEventShopItemPurchasePopup()
		{
			EventShopPurchasePopup.InitArguments arguments = new EventShopPurchasePopup.InitArguments();
			arguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EventShop_BuyConfirmTitle);
			arguments.descText1 = this.productFrontLabels[0].text;
			// A negative remaining count means no limit. The configured maximum is then used both
			// as the displayed count and as the popup's quantity cap.
			int displayRemainingCount = this._remainingCount < 0 ?  ConfigDataTable.instance.maxEventShopProductRemainCountForNoLimit : this._remainingCount;
			arguments.descText2 = string.Format(LocalizationTable.instance.GetString(LocalizationType.EventShop_RemainingBuyCount), displayRemainingCount.ToString());
			arguments.pricePerItem = this.eventShop.price;
			arguments.remainingCount = displayRemainingCount;
			arguments.firstButtonArg = null;
			arguments.firstButtonClickHandler = this.OnClickConfirmButton;
			arguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			arguments.secondButtonClickHandler = this.ClosePopup;
			arguments.resourceType = this._popupResourceType;

			PopupManager.instance.Enqueue<EventShopPurchasePopup>(arguments, BasePopup.PopupType.NORMAL);
		}
		#endregion
	}
}
