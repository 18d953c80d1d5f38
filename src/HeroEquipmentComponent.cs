/*
 * Drives one row of the hero equipment list, which shows either an equipment product or a voucher
 * and offers preview, buy, equip and sell actions. Init must run first: it resolves the row's
 * product table, mapping a voucher to the matching equipment for a hero type and equipment grade,
 * works out any discount, then fills the row through SetEquipProperty and SetEquipmentState. Each
 * action opens a chain of two-button popups, and the chain's last handler changes player data,
 * sends a log request and refreshes the shared HeroEquipmentManageWindow. The row reads and edits
 * that window's tempHeroObject, and equipping or selling destroys the row afterwards.
 */
using System.Linq;
using UnityEngine;
using Player.Hero;

public class HeroEquipmentComponent : MonoBehaviour
{
	private	HeroEquipmentProductTable	_heroEquipmentProductTable;
	private	HeroEquipmentVoucherTable	_heroEquipmentVoucherTable;
	/// <summary>
	/// True when Init's id is a key of the equipment product tables and false when it names a
	/// voucher; it decides which table supplies the name, thumbnail and sell price.
	/// </summary>
	private	bool						_isEquipment = true;
	private HeroObject					_heroObject;

	/// <summary>
	/// Set by SellPopup from the chosen table, read by SellConfirm, which resets it to 0 after
	/// storing the gold.
	/// </summary>
	private int							_sellPrice;
	private string						_uniqueIdTicket;		
	/// <summary>
	/// Inventory uid of this row's item; equip and sell remove it from the inventory and send it
	/// with their log requests.
	/// </summary>
	private	string						_itemId;

	/// <summary>
	/// Gem price after discount, computed only on the equipment path of Init; it is shown in the
	/// shop price label, compared with the player's gems and charged by Buy.
	/// </summary>
	private	int							_discountedPrice;
	private string						_eventId; 				// 이벤트 아이디
	/// <summary>
	/// Init sets at most one of these two rates, chosen by the equipment's slot type; the other
	/// stays 0.
	/// </summary>
	private int							_weaponDiscountRate;
	private int							_armorDiscountRate;

	public	GameObject					discountEventGo;
	public	UILabel						discountEventLabel;
	public	UISprite					equipmentBackground;
	public	GameObject					inventoryButtons;
	public	GameObject					sellButton;
	public	GameObject					equipButton;
	public	GameObject					shopButtons;
	public	GameObject					buyButton;
	public	GameObject					previewButton;
	public	GameObject					equippedLabel;
	public	GameObject					newSpriteGo;

	public	UILabel						equipmentName;
	public	UILabel						equipmentStat;
	public	UILabel						gemPriceLabel;
	public	UISprite					equipButtonBackground;
	public	UISprite					equipButtonIcon;
	public	UITexture					equipmentImage;

	/// <summary>
	/// canEquip decides both how a voucher picks its hero type and whether the row is greyed out
	/// and rewired to the cannot-equip message. The id is looked up first among equipment products,
	/// and any other id is treated as a voucher id.
	/// </summary>
	public void Init(string productTableId, bool canEquip, string itemUid, bool isNew)
	{
		HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
		_heroObject = window.tempHeroObject;

		newSpriteGo.SetActive(isNew);

		// Discount state is cleared first so a reused row keeps no event or rate from a previous
		// item.
		_eventId = null;
		_weaponDiscountRate = 0;
		_armorDiscountRate = 0;
		_itemId = itemUid;
		if (HeroTable.instance.heroEquipmentProductTables.ContainsKey(productTableId))
		{
			_isEquipment = true;
		}
		else
		{
			_isEquipment = false;
		}

		if (_isEquipment)
		{
			_heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(productTableId);
			_heroEquipmentVoucherTable = null;

			//050_HeroUpgrade Discount 이벤트: 영웅 장비 구매 할인
			_eventId = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT).eventId;

			// Hand items read the weapon discount rate and every other slot reads the armor rate,
			// both from the same event type.
			if (_heroEquipmentProductTable.heroEquipmentResourceTable.slotType == HeroEquipSlotType.HANDITEM)
			{
				_weaponDiscountRate = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, "hero_weapon").rate;
			}
			else
			{
				_armorDiscountRate = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, "hero_armor").rate;
			}

			// Only one rate can be nonzero, so the maximum is simply that rate; for example,
			// weapon 20 and armor 0 pass 20 to the discount calculation.
			_discountedPrice = EventManager.instance.CalcDiscountedValue(_heroEquipmentProductTable.priceGem, Mathf.Max(_weaponDiscountRate, _armorDiscountRate));
		}
		else
		{
			_heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(productTableId);
			_heroEquipmentProductTable = null;
			HeroTypeInfoTable heroTypeInfoTable;
			// A hero that can equip supplies its own type; otherwise the first hero product table
			// whose grade equals the voucher's hero grade is used, and ElementAt(0) throws when no
			// such table exists.
			if (canEquip)
			{
				heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(_heroObject.heroProductTable.heroType);
				
			}
			else
			{
				var heroProductTableList = HeroTable.instance.heroProductTables
					.Where(heroProductTable => heroProductTable.Value.grade == _heroEquipmentVoucherTable.heroGrade)
						.Select(heroProductTable => heroProductTable.Value);			
				heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroProductTableList.ElementAt(0).heroType);
			}
			// equipmentGrade counts from 1: grade 1 picks index 0 of the hero type's list, the
			// first list for weapon vouchers and the second for armor vouchers.
			if (_heroEquipmentVoucherTable.type == EquipmentVoucherType.VOUCHER_WEAPON)
			{
				_heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1.ElementAt(_heroEquipmentVoucherTable.equipmentGrade - 1));

			}
			else if (_heroEquipmentVoucherTable.type == EquipmentVoucherType.VOUCHER_ARMOR)
			{
				_heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2.ElementAt(_heroEquipmentVoucherTable.equipmentGrade - 1));
			}
		}

		// A voucher of neither weapon nor armor type leaves the product table null, so this check
		// stops it before the later steps read the product table.
		if (_heroEquipmentProductTable == null)
		{
			return;
		}

		SetEquipProperty();
		SetEquipmentState();
		// SetColor must run before the lines below: it dims every sprite, and those lines then set
		// the new-item sprite back to full white so it stays bright on a greyed row.
		if (!canEquip)
		{
			SetColor();
			// Clicking the row now calls CannotEquipMessage by name, and the equip button's
			// collider is turned off so the button takes no clicks.
			gameObject.GetComponent<UIButtonMessage>().functionName = "CannotEquipMessage";
			equipButton.GetComponent<BoxCollider>().enabled = false;
			equipButton.GetComponentInChildren<UILabel>().text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipmentManageWindow_CannotEquip);
			equipButtonBackground.color = new Color(0.5f, 0.5f, 0.5f);
			equipButtonIcon.color = new Color(0.5f, 0.5f, 0.5f);
			newSpriteGo.GetComponent<UISprite>().color = new Color(1f, 1f, 1f);
		}
		else
		{
			equipButtonBackground.color = new Color(1f, 1f, 1f);
			equipButtonIcon.color = new Color(1f, 1f, 1f);
			newSpriteGo.GetComponent<UISprite>().color = new Color(1f, 1f, 1f);
		}
	}

	/// <summary>
	/// Needs a non-null product table; Init returns before calling this otherwise, so only the
	/// non-null stat branch is reached from Init. A voucher row shows the voucher's own name and
	/// thumbnail but the stat and background of the equipment it maps to.
	/// </summary>
	private void SetEquipProperty()
	{
		if (!_isEquipment)
		{
			gameObject.name = _heroEquipmentVoucherTable.id.ToString();
			equipmentName.text = _heroEquipmentVoucherTable.name;
			equipmentImage.mainTexture = _heroEquipmentVoucherTable.thumbnail;
		}
		else
		{
			gameObject.name = _heroEquipmentProductTable.id.ToString();
			equipmentName.text = _heroEquipmentProductTable.name;
			equipmentImage.mainTexture = _heroEquipmentProductTable.thumbnail;
		}

		if (_heroEquipmentProductTable != null)
		{
			// Hand items show attack damage and every other slot shows hp, each through its
			// localized format string.
			if (_heroEquipmentProductTable.heroEquipmentResourceTable.slotType == HeroEquipSlotType.HANDITEM)
			{
				equipmentStat.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipmentManageWindow_DamageData), _heroEquipmentProductTable.attackDamage);
			}
			else
			{
				equipmentStat.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipmentManageWindow_HPData), _heroEquipmentProductTable.hp);
			}
		}
		else
		{
			equipmentStat.text = string.Empty;
		}

		// Grades 1 to 3 pick the three ticket backgrounds in order; any other grade matches no
		// branch and leaves the sprite name empty.
		string ticketBackgroundSpriteName = string.Empty;
		if (_heroEquipmentProductTable.grade == 1)
		{
			ticketBackgroundSpriteName = "TicketBaseBig_Bad";
		}
		else if (_heroEquipmentProductTable.grade == 2)
		{
			ticketBackgroundSpriteName = "TicketBaseBig_Good";
		}
		else if (_heroEquipmentProductTable.grade == 3)
		{
			ticketBackgroundSpriteName = "TicketBaseBig_Best";
		}

		equipmentBackground.spriteName = ticketBackgroundSpriteName;
	}

	/// <summary>
	/// Shows the inventory or the shop buttons according to the window's mode, then marks the row
	/// as equipped when the hero's slot of this item's type holds an item of the same grade.
	/// </summary>
	private void SetEquipmentState()
	{
		HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
		inventoryButtons.SetActive(window.showInventory);
		shopButtons.SetActive(!window.showInventory);

		equippedLabel.SetActive(false);
		// Every pass makes the same check against tempHeroObject: a matching grade hides the buy
		// button and checks the row, while a different grade shows it again. If the hero has no
		// filled slots, the body never runs and the checkbox and buy button keep their earlier
		// state.
		for (int i = 0; i < _heroObject.slotEquipmentList.Count; i++)
		{
			if (window.tempHeroObject.slotEquipmentList.ContainsKey(_heroEquipmentProductTable.heroEquipmentResourceTable.slotType))
			{
				if(_heroEquipmentProductTable.grade == window.tempHeroObject.slotEquipmentList[_heroEquipmentProductTable.heroEquipmentResourceTable.slotType].grade)
				{
					buyButton.SetActive(false);
					equippedLabel.SetActive(true);
					this.GetComponent<UICheckbox>().isChecked = true;
				}
				else
				{
					buyButton.SetActive(true);
					equippedLabel.SetActive(false);
					this.GetComponent<UICheckbox>().isChecked = false;
				}
			}
			else
			{
				equippedLabel.SetActive(false);
				this.GetComponent<UICheckbox>().isChecked = false;
			}
		}

		// The discount badge and price apply only in shop mode. The weapon rate takes the badge
		// when it is set, and the price turns red when it exceeds the player's gems, for example a
		// price of 90 with 80 gems.
		if (shopButtons.activeSelf)
		{
			discountEventGo.SetActive(false);

			if (_weaponDiscountRate > 0)
			{
				discountEventGo.SetActive(true);
				discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), _weaponDiscountRate);
			}
			else if (_armorDiscountRate > 0)
			{
				discountEventGo.SetActive(true);
				discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), _armorDiscountRate);
			}

			gemPriceLabel.text = _discountedPrice.ToString();
			if (_discountedPrice <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
			{
				gemPriceLabel.color = Color.white;
			}
			else
			{
				gemPriceLabel.color = Color.red;
			}
		}
	}

	private void SetColor()
	{
		// The true argument includes inactive children, so parts shown later are already at half
		// brightness.
		UISprite[]	sprites = GetComponentsInChildren<UISprite>(true);
		foreach (UISprite sprite in sprites)
		{
			sprite.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		UILabel[]	labels = GetComponentsInChildren<UILabel>(true);
		foreach (UILabel label in labels)
		{
			label.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		UITexture[]	textures = GetComponentsInChildren<UITexture>(true);
		foreach (UITexture texture in textures)
		{
			texture.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}

// 판매버튼은어둡게처리하지않음
		sprites	= sellButton.GetComponentsInChildren<UISprite>(true);
		foreach (UISprite sprite in sprites)
		{
			sprite.color = new Color(1f, 1f, 1f, 1f);
		}
		labels = sellButton.GetComponentsInChildren<UILabel>(true);
		foreach (UILabel label in labels)
		{
			label.color = new Color(1f, 1f, 1f, 1f);
		}
	}

	/// <summary>
	/// An equipment row always previews; a voucher row previews only when its hero grade equals the
	/// hero's grade, and the row is checked only when a preview happens. The slot sound plays in
	/// either case when sound is on and the audio id exists.
	/// </summary>
	void PreviewEquipment()
	{
		HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();

		if (_isEquipment)
		{
			window.PriviewHeroEquipment(_heroEquipmentProductTable.heroEquipmentResourceTable.slotType, _heroEquipmentProductTable);
			this.GetComponent<UICheckbox>().isChecked = true;
		}
		else
		{
			if (_heroEquipmentVoucherTable.heroGrade == _heroObject.heroProductTable.grade)
			{
				window.PriviewHeroEquipment(_heroEquipmentProductTable.heroEquipmentResourceTable.slotType, _heroEquipmentProductTable);
				this.GetComponent<UICheckbox>().isChecked = true;
			}
		}

		if (_heroEquipmentProductTable.heroEquipmentResourceTable.slotType == HeroEquipSlotType.HANDITEM)
		{
			if (Settings.instance.sound == true && AudioController.IsValidAudioID("Equipment_Weapon"))
			    AudioController.Play("Equipment_Weapon");
		}
		else
		{
			if (Settings.instance.sound == true && AudioController.IsValidAudioID("Equipment_Armor"))
			    AudioController.Play("Equipment_Armor");
		}
	}

	void SellItem()
	{
		SellPopup();
	}

	/// <summary>
	/// An empty slot equips at once, and a filled slot goes through EquipPopup first. The sound
	/// plays right away, even when only a popup has opened.
	/// </summary>
	void EquipItem()
	{
		if (_heroObject.slotEquipmentList.ContainsKey(_heroEquipmentProductTable.heroEquipmentResourceTable.slotType))
		{
			EquipPopup();
		}
		else
		{
			Equip(null);
		}

		if (Settings.instance.sound == true && AudioController.IsValidAudioID("EquipItems"))
			AudioController.Play("EquipItems");
	}

	/// <summary>
	/// Init sets this as the row's click handler name for heroes that cannot equip; the message
	/// stays for five seconds.
	/// </summary>
	void CannotEquipMessage()
	{
		NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_CannotEquip), 5f);
	}

	#region BUY
	/// <summary>
	/// Uses the same gem comparison as the price colour, so a white price opens the buy popup and a
	/// red one opens the need-gem popup.
	/// </summary>
	void BuyWithGem()
	{
		if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= _discountedPrice)
		{
			BuyPopup(BasePopup.ResourceType.GEM);
		}
		else
		{
			PopupHelper.instance.NeedGemPopup();
		}
	}

	/// <summary>
	/// First popup of the buy chain. The item name is cut to the text before its first backslash,
	/// and a name without one is shown whole. The confirm button shows the discounted price and
	/// leads to ConfirmBuy.
	/// </summary>
	public void BuyPopup(BasePopup.ResourceType resourceType)
	{
		TwoButtonPopup.InitArguments window = new TwoButtonPopup.InitArguments();
		window.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_BuywithGemTitle);
		window.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_BuywithGemequipedNone), _heroEquipmentProductTable.name.Split('\\')[0], _discountedPrice);
		window.resourceType = BasePopup.ResourceType.GEM;
		window.firstButtonText = _discountedPrice.ToString();
		window.firstButtonClickHandler = ConfirmBuy;
		window.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuCancel);
		window.secondButtonClickHandler = CancelBuy;
		PopupManager.instance.Enqueue<TwoButtonPopup>(window);		
	}

	/// <summary>
	/// Each step dequeues its own popup before it may enqueue the next. A filled slot adds a second
	/// popup that leads to Confirm, and an empty slot buys at once.
	/// </summary>
	private void ConfirmBuy(object arg)
	{
		PopupManager.instance.Dequeue();

		HeroEquipSlotType heroEquipSlotType = _heroEquipmentProductTable.heroEquipmentResourceTable.slotType;
		if (_heroObject.slotEquipmentList.ContainsKey(heroEquipSlotType))
		{
			TwoButtonPopup.InitArguments window = new TwoButtonPopup.InitArguments();
			window.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_BuywithGemTitle);
			window.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_BuywithGemequipedLow);
			window.resourceType = BasePopup.ResourceType.GEM;
			window.firstButtonText = _discountedPrice.ToString();
			window.firstButtonClickHandler = Confirm;
			window.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuCancel);
			window.secondButtonClickHandler = CancelBuy;
			PopupManager.instance.Enqueue<TwoButtonPopup>(window);		
		}
		else
		{
			Buy(null);
		}
	}
	
	/// <summary>
	/// Reached only when the slot is filled, so the indexer finds the key. A higher equipped grade
	/// adds a third popup before Buy, and an equal or lower grade buys at once.
	/// </summary>
	private void Confirm(object arg)
	{
		PopupManager.instance.Dequeue();
		
		HeroEquipSlotType heroEquipSlotType = _heroEquipmentProductTable.heroEquipmentResourceTable.slotType;
		if (_heroObject.slotEquipmentList[heroEquipSlotType].grade > _heroEquipmentProductTable.grade)
		{
			TwoButtonPopup.InitArguments window = new TwoButtonPopup.InitArguments();
			window.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_BuywithGemTitle);
			window.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_BuywithGemequipedHigh);
			window.resourceType = BasePopup.ResourceType.GEM;
			window.firstButtonText = _discountedPrice.ToString();
			window.firstButtonClickHandler = Buy;
			window.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuCancel);
			window.secondButtonClickHandler = CancelBuy;
			PopupManager.instance.Enqueue<TwoButtonPopup>(window);		
		}
		else
		{
			Buy(null);
		}		
	}

	/// <summary>
	/// Final buy step, reached by a direct call or a popup button. It clears the whole popup queue,
	/// logs the purchase with the event id, spends the discounted gems, records tracking, equips
	/// the item in the window and refreshes its lists.
	/// </summary>
	private void Buy(object arg)
	{
		PopupManager.instance.Clear();

		NetworkManager.instance.RequestActionLogHeroEquipmentBuy(_heroObject, _heroEquipmentProductTable.id, _eventId);
		Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_discountedPrice);
		FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_HERO_ITEM, _discountedPrice);
		// An equipment value of 1 is tracked as a weapon purchase, and any other value as an armor
		// purchase.
		if (_heroEquipmentProductTable.equipment == 1)
		{
			FiveRocksManager.instance.TrackBuyHeroWeapon(_heroObject.heroProductTable.heroType, _heroEquipmentProductTable.grade, _heroEquipmentProductTable.equipment);
		}
		else
		{
			FiveRocksManager.instance.TrackBuyHeroArmor(_heroObject.heroProductTable.heroType, _heroEquipmentProductTable.grade, _heroEquipmentProductTable.equipment);
		}
		Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
		HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
		window.EquipHeroEquipment(_heroEquipmentProductTable.heroEquipmentResourceTable.slotType, _heroEquipmentProductTable);
		window.SetEquippedList();
		window.SetItemList();

		Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroEquip", 1); //업적갱신:영웅 장비 구매
		// IsAchieve runs after the count is raised, so the new count is the one checked.
		Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();
	}

	private void CancelBuy(object arg)
	{
		PopupManager.instance.Clear();
	}
	#endregion

	#region EQUIP
	/// <summary>
	/// First popup of the equip chain, opened only when the slot already holds an item; confirming
	/// leads to EquipConfirm.
	/// </summary>
	public void EquipPopup()
	{
		TwoButtonPopup.InitArguments window = new TwoButtonPopup.InitArguments();
		window.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_Title);
		window.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_LowerEquippedDesc);
		window.resourceType = BasePopup.ResourceType.NONE;
		window.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_EquipOk);
		window.firstButtonClickHandler = EquipConfirm;
		window.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuCancel);
		window.secondButtonClickHandler = EquipCancel;
		PopupManager.instance.Enqueue<TwoButtonPopup>(window);		
	}
	
	private void EquipConfirm(object arg)
	{
		PopupManager.instance.Dequeue();

		HeroEquipSlotType heroEquipSlotType = _heroEquipmentProductTable.heroEquipmentResourceTable.slotType;
		
		// ContainsKey is checked before the indexer so that an empty slot does not throw; a higher
		// equipped grade adds a second warning popup before Equip.
		if (_heroObject.slotEquipmentList.ContainsKey(heroEquipSlotType) && _heroObject.slotEquipmentList[heroEquipSlotType].grade > _heroEquipmentProductTable.grade)
		{
			TwoButtonPopup.InitArguments window = new TwoButtonPopup.InitArguments();
			window.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_Title);
			window.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_HigherEquippedDesc);
			window.resourceType = BasePopup.ResourceType.NONE;
			window.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_EquipOk);
			window.firstButtonClickHandler = Equip;
			window.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuCancel);
			window.secondButtonClickHandler = EquipCancel;
			PopupManager.instance.Enqueue<TwoButtonPopup>(window);		
		}
		else
		{
			Equip(null);
		}		
	}

	/// <summary>
	/// Final equip step: it clears the popup queue, removes the item from the inventory, logs the
	/// equip and equips the temp hero, fetching the product table again by id for the slot.
	/// </summary>
	private void Equip(object arg)
	{
		PopupManager.instance.Clear();

		HeroEquipSlotType heroEquipSlotType = _heroEquipmentProductTable.heroEquipmentResourceTable.slotType;
		Main.instance.myPlayerDataManager.playerData.inventoryData.RemoveItem(_itemId);
		HeroObject heroObject = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>().tempHeroObject;
		NetworkManager.instance.RequestActionLogHeroEquipmentEquip(heroObject, _itemId);
		if (heroObject != null)
		{
			heroObject.EquipmentSlot(heroEquipSlotType, HeroTable.instance.GetEquipmentProductTable(_heroEquipmentProductTable.id));
		}

		// 게임중이고, 담당자가 정해진 상태
		if (heroObject.compHeroObject != null && _heroEquipmentProductTable != null)
		{
			// The hero's visible parts change only when a resource table exists for the item's
			// resource id.
			HeroEquipmentResourceTable heroEquipmentResourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(_heroEquipmentProductTable.resourceId);
			if (heroEquipmentResourceTable != null)
			{
				heroObject.compHeroObject.ChangeParts(heroEquipSlotType, heroEquipmentResourceTable);
			}
		}

		NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_EquipComplete), _heroEquipmentProductTable.name.Split('\\')[0]), 5f);
		HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
		window.EquipHeroEquipment(_heroEquipmentProductTable.heroEquipmentResourceTable.slotType, _heroEquipmentProductTable);
		window.SetEquippedList();
		window.ArrangeItemList();
		window.UpdateItemCount();

		// Destroy is deferred to the end of the frame, so detaching first removes the row from its
		// parent's children at once.
		this.transform.parent = null;
		Destroy(gameObject);

		Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroEquip", 1);
		Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();
		Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
	}

	private void EquipCancel(object arg)
	{
		PopupManager.instance.Clear();
	}
	#endregion
	
	#region SELL	
	/// <summary>
	/// Price and name come from the voucher table for vouchers and from the product table
	/// otherwise. When the price fits the free gold storage, the normal description shows;
	/// otherwise the message carries the price and the overflow. For example, capacity 1000, stored
	/// 900 and price 150 give free space 100 and overflow 50. Confirm is offered in both cases.
	/// </summary>
	public	void SellPopup()
	{
		string	equipmentName = string.Empty;
		if (_isEquipment)
		{
			_sellPrice = _heroEquipmentProductTable.sellPriceGold;
			equipmentName = _heroEquipmentProductTable.name;
		}
		else
		{
			_sellPrice = _heroEquipmentVoucherTable.sellPriceGold;
			equipmentName = _heroEquipmentVoucherTable.name;
		}
		TwoButtonPopup.InitArguments window = new TwoButtonPopup.InitArguments();
		window.titleText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SellPopup_Title), equipmentName.Split('\\')[0]);
		window.resourceType = BasePopup.ResourceType.NONE;
		window.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
		window.firstButtonClickHandler = SellConfirm;
		window.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuCancel);
		window.secondButtonClickHandler = SellCancel;
		int bgGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
		int bgGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
		if (_sellPrice <= bgGoldCapacity - bgGold)
		{
			window.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipSellPopup_Desc), equipmentName.Split('\\')[0], string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_GoldCount), _sellPrice));
		}
		else
		{
			window.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InboxPopup_NoGoldStorage), _sellPrice, _sellPrice - (bgGoldCapacity - bgGold));
		}
		PopupManager.instance.Enqueue<TwoButtonPopup>(window);		
	}	
	
	/// <summary>
	/// Removes the item and stores the price as gold, then resets the price and refreshes the
	/// window before detaching and destroying the row, as Equip does. StoreGold returns the amount
	/// it actually stored in outStoredValue.
	/// </summary>
	private	void	SellConfirm(object arg)
	{
		PopupManager.instance.Dequeue();
		
		Main.instance.myPlayerDataManager.playerData.inventoryData.RemoveItem(_itemId);
		int outStoredValue = 0;
		Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(_sellPrice, out outStoredValue);
		
		_sellPrice = 0;
		NetworkManager.instance.RequestActionLogHeroEquipmentSell( _itemId);
		WindowManager.instance.GetWindow<HeroEquipmentManageWindow>().ArrangeItemList();
		WindowManager.instance.GetWindow<HeroEquipmentManageWindow>().UpdateItemCount();

		this.transform.parent = null;
		UnityEngine.Object.Destroy(this.gameObject);
	}

	/// <summary>
	/// Only this popup is dequeued, unlike the buy and equip cancels, which clear the whole queue.
	/// </summary>
	private	void	SellCancel(object arg)
	{
		PopupManager.instance.Dequeue();
	}
	#endregion
}
