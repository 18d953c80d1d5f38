/*
 * Fills one inventory grid cell from an item and runs its equip and sell flows. Init branches on
 * the item type: equipment reads its product table for name, grade icons, thumbnail and a damage
 * or HP line, and shows the Equip button; other items read the voucher table and hide that button.
 * Equip and sell both pass through a two-button popup whose confirm handler removes the item from
 * the player's inventory data and has HeroInventoryWindow use the cell at currentIndex. That makes
 * currentIndex the link to the window, and SetIndex keeps it and the object name in step.
 */
using UnityEngine;
using Player.Inventory;
using Player.Hero;
using Player;

public class InventoryGridContent : MonoBehaviour {

	public UILabel itemNameLabel;
	public UILabel itemBonusStat;
	public UILabel itemSkill;

	public UITexture itemImage;

	/// <summary>
	/// Set by Init only when the item is non-null. The click handlers read its productTableId and
	/// uid, so they rely on Init having run first.
	/// </summary>
	public InventoryItem itemData;

	public GameObject button_Equip;

	public UIGrid gradeGrid;
	public GameObject gradePrefab;

	string _itemName;
	/// <summary>
	/// Filled by SellPopup from the product or voucher table and read by SellConfirm, which sets it
	/// back to 0 after storing the gold.
	/// </summary>
	int _sellPrice = 0;

	/// <summary>
	/// Cell position handed to HeroInventoryWindow.UseInventoryItem on confirm; the GameObject name
	/// mirrors it.
	/// </summary>
	public int currentIndex;

	/// <summary>
	/// Result of the grade comparison in OnClickEquip. LOWER means the equipped item's grade is
	/// below the new one; HIGHER covers equal or above. NONE gives EquipPopup a null description.
	/// </summary>
	public enum EquippedItemGrade
	{
		NONE = 0,
		LOWER,
		HIGHER
	}

	/// <summary>
	/// Hero picked by OnClickEquip or EquipPopup and read by EquipConfirm. Init clears it so a
	/// reused cell starts with no target.
	/// </summary>
	HeroObject _heroObjectToEquip = null;


	public void Init(InventoryItem item, int index)
	{
		_heroObjectToEquip = null;

		currentIndex = index;

		// A null item leaves labels, image and name untouched.
		if(item != null)
		{
			itemData = item;
			if(item.type == InventoryItemTpye.EQUIPMENT)
			{
				HeroEquipmentProductTable equipTable = HeroTable.instance.GetEquipmentProductTable(itemData.productTableId);
				button_Equip.SetActive(true);
				if(equipTable != null)
				{
					_itemName = equipTable.name;
					SetItemGrade(equipTable.grade);

					SetItemImage(true);

					// Prefixes the hero type's enum name up to its first underscore. For example,
					// a type printed as A_B with item name Sword reads "A, Sword".
					itemNameLabel.text = HeroTable.instance.GetHeroType(equipTable.id).ToString().Split('_')[0]+", "+_itemName;

					// HANDITEM slots show attack damage, and every other slot type shows HP, each
					// through its localized format string.
					if(equipTable.heroEquipmentResourceTable.slotType == HeroEquipSlotType.HANDITEM)
					{
						itemBonusStat.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Damage), equipTable.attackDamage);
					}else{
						itemBonusStat.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), equipTable.hp);
					}

					itemSkill.text = string.Empty;
				}
			}else{

				button_Equip.SetActive(false);

				HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(item.productTableId);
				_itemName = heroEquipmentVoucherTable != null ? heroEquipmentVoucherTable.name : string.Empty;
				if(heroEquipmentVoucherTable != null)
				{
					itemNameLabel.text = heroEquipmentVoucherTable.name;
				}else{
					itemNameLabel.text = string.Empty;
				}


				SetItemImage(false);

				itemBonusStat.text = string.Empty;
				itemSkill.text = string.Empty;
			}

			this.name = index.ToString();
		}
	}

	void SetItemGrade(int grade)
	{
		// Adds one prefab per grade point under gradeGrid at scale 24x22, then asks the grid to
		// lay them out. Grade 3 gives three icons and grade 0 gives none.
		for(int i=0; i<grade; i++)
		{
			GameObject obj = Instantiate(gradePrefab) as GameObject;
			obj.transform.parent = gradeGrid.transform;
			obj.transform.localScale = new Vector3(24, 22, 0);
			obj.transform.localPosition = Vector3.zero;
		}
		gradeGrid.repositionNow = true;
	}

	void SetItemImage(bool isEquipments)
	{
		if(isEquipments)
		{
			// Looks the table up again by productTableId rather than reusing the one found in
			// Init.
			itemImage.mainTexture = HeroTable.instance.GetEquipmentProductTable(itemData.productTableId).thumbnail;
		}else{
			itemImage.mainTexture = HeroTable.instance.GetHeroEquipmentVoucherTable(itemData.productTableId).thumbnail;
		}
	}
	public void SetIndex(int index)
	{
		this.currentIndex = index;
		this.name = index.ToString();
	}

	void OnClickEquip()
	{
		HeroEquipmentProductTable equipTable = HeroTable.instance.GetEquipmentProductTable(itemData.productTableId);
		// Finds the owning hero by mapping the equipment's heroType to its hero product id, then
		// asking the player's hero data for that hero.
		HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(HeroTable.instance.GetHeroProductTable(equipTable.heroType).id);
		if(heroObject != null)
		{
			// An empty slot skips the popup and goes straight to EquipConfirm with this hero.
			if(heroObject.slotEquipmentList[equipTable.heroEquipmentResourceTable.slotType] == null)
			{
				_heroObjectToEquip = heroObject;
				EquipConfirm(null);
			}else{
				// For example, equipped grade 2 against new grade 4 gives LOWER, while equipped
				// grade 4 against new grade 4 gives HIGHER.
				if(heroObject.slotEquipmentList[equipTable.heroEquipmentResourceTable.slotType].grade < equipTable.grade)
				{
					EquipPopup(heroObject, EquippedItemGrade.LOWER);
				}else{
					EquipPopup(heroObject, EquippedItemGrade.HIGHER);
				}
			}
		}else{
			// With no matching hero, a 5-second message names the hero product the equipment
			// belongs to.
			NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NoHero), 
			                                                    HeroTable.instance.GetHeroProductTable(HeroTable.instance.GetEquipmentProductTable(itemData.productTableId).heroType).name), 5f);
		}
	}
	void OnClickSell()
	{
		SellPopup();
	}

	/// <summary>
	/// Stores the target hero and queues a confirm/cancel popup whose text depends on
	/// equippedGrade. Confirm runs EquipConfirm and cancel only dequeues.
	/// </summary>
	public void EquipPopup(HeroObject heroObjectToEquip, EquippedItemGrade equippedGrade)
	{
		_heroObjectToEquip = heroObjectToEquip;
		string desc = null;
		if(equippedGrade == EquippedItemGrade.LOWER)
		{
			desc = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_LowerEquippedDesc);
		}else if(equippedGrade == EquippedItemGrade.HIGHER){
			desc = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_HigherEquippedDesc);
		}

		TwoButtonPopup.InitArguments arguments = new TwoButtonPopup.InitArguments();
		arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipPopup_Title);
		arguments.descText = desc;
		arguments.resourceType = BasePopup.ResourceType.NONE;
		arguments.firstButtonText = "Confirm";
		arguments.firstButtonClickHandler = EquipConfirm;
		arguments.secondButtonText = "Cancel";
		arguments.secondButtonClickHandler = EquipCancel;
		PopupManager.instance.Enqueue<TwoButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
	}

	void EquipConfirm(object arg)
	{
		//invetory에서 제거.
		PopupManager.instance.Dequeue();
		// The item leaves inventory data and its grid cell is consumed before any equipping, so
		// currentIndex must still match the cell here.
		Main.instance.myPlayerDataManager.playerData.inventoryData.RemoveItem(itemData.uid);
		
		HeroInventoryWindow window = WindowManager.instance.GetWindow<HeroInventoryWindow>();
		window.UseInventoryItem(currentIndex);
		
		//영웅에게 착용.
		HeroObject heroObject = _heroObjectToEquip;
		// The slot type comes from the equipment's resource table and serves both the data-side
		// equip and the visible part swap.
		HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(itemData.productTableId).heroEquipmentResourceTable.slotType;

		//action log
		NetworkManager.instance.RequestActionLogHeroEquipmentEquip(heroObject, itemData.uid);
		
		// Hero slot data is updated first. The next block swaps the displayed part only when the
		// hero has a scene object.
		if(heroObject != null)
		{
			heroObject.EquipmentSlot(slotType, HeroTable.instance.GetEquipmentProductTable(itemData.productTableId));
		}
		
		//프랍 교체.
		if(heroObject != null && heroObject.compHeroObject != null)
		{
			HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(itemData.productTableId);
			if(equipmentProductTable != null)
			{
				// The part is resolved from the equipment's resourceId so the hero's scene object
				// shows the new item.
				HeroEquipmentResourceTable heroEquipmentResourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(equipmentProductTable.resourceId);
				if(heroEquipmentResourceTable != null)
				{
					heroObject.compHeroObject.ChangeParts(slotType, heroEquipmentResourceTable);
				}
			}
		}
		
		// Only the item name up to its first backslash appears in the message.
		NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_EquipComplete), 
		                                                    HeroTable.instance.GetEquipmentProductTable(itemData.productTableId).name.Split('\\')[0]), 5f);
		
		// The refresh runs last so the window reflects both the removal and the equip.
		WindowManager.instance.GetWindow<HeroInventoryWindow>().RefreshInventory();
	}
	void EquipCancel(object arg)
	{
		//No Action
		PopupManager.instance.Dequeue();
	}

	public void SellPopup()
	{
		// Equipment reads its own product table, and any other item type reads the voucher table.
		if(itemData.type == InventoryItemTpye.EQUIPMENT)
		{
			_sellPrice = HeroTable.instance.GetEquipmentProductTable(itemData.productTableId).sellPriceGold;
		}else{
			_sellPrice = HeroTable.instance.GetHeroEquipmentVoucherTable(itemData.productTableId).sellPriceGold;
		}

		//sell popup 출력.
		TwoButtonPopup.InitArguments arguments = new TwoButtonPopup.InitArguments();
		arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SellPopup_Title);
		// _itemName comes from Init, so it is empty when no voucher table was found there.
		arguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SellPopup_Desc), _itemName, _sellPrice.ToString());
		arguments.resourceType = BasePopup.ResourceType.NONE;
		arguments.firstButtonText = "Confirm";
		arguments.firstButtonClickHandler = SellConfirm;
		arguments.secondButtonText = "Cancel";
		arguments.secondButtonClickHandler = SellCancel;
		PopupManager.instance.Enqueue<TwoButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
	}

	void SellConfirm(object arg)
	{
		PopupManager.instance.Dequeue();

		//Inventory에서 제거.
		Main.instance.myPlayerDataManager.playerData.inventoryData.RemoveItem(itemData.uid);

		//판매한 금액만큼 골드 추가.
		int overflowGold = 0;
		// The sale price is added to the player's gold through bgData.StoreGold before _sellPrice
		// is cleared.
		Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(_sellPrice, out overflowGold);
		_sellPrice = 0;

		//action log
		NetworkManager.instance.RequestActionLogHeroEquipmentSell(itemData.uid);

		//Inventory 새로고침.
		HeroInventoryWindow window = WindowManager.instance.GetWindow<HeroInventoryWindow>();
		// Removes the sold item's cell at currentIndex from the inventory window.
		window.UseInventoryItem(currentIndex);
	}
	void SellCancel(object arg)
	{
		//No Action
		PopupManager.instance.Dequeue();
	}
	
}
