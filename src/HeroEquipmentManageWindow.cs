/*
 * Drives a hero equipment window: it shows one hero's card, grade, a preview model and up to four
 * equipment slots, and lists either the player's equipment inventory or the equipment on sale for
 * that hero type. Init sets the tabs, the discount banner and the preview model, then fills the
 * slot panel (SetHeroInfo, SetEquippedList) and the item grid (SetItemList). The four slot
 * product-table fields are set while the slots are filled and are read later by the tooltip
 * handlers. PriviewHeroEquipment changes only the preview model, while EquipHeroEquipment changes
 * the player's hero and then updates both models. Update counts the discount banner down each
 * frame until the event's end time passes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LocalizationSystem;
using RenriVo.Base;
using Player.Hero;
using Player.Inventory;

public class HeroEquipmentManageWindow : BaseWindow
{
	#region prefab
	/// <summary>
	/// The hero passed to Init; every slot, grade and list lookup reads its product table.
	/// </summary>
	public HeroObject tempHeroObject;
	/// <summary>
	/// The separate display model built under heroModel by CreateUIHero; it is the one that preview
	/// and equip calls swap parts on.
	/// </summary>
	private HeroObject _heroObjectTemp;
	#endregion

	#region inspector
	public GameObject discountEventGo;
	public UILabel discountEventLabel;
	public UILabel remainingTimeLabel;
	public UICheckbox inventoryTab;
	public UICheckbox equipShopTab;
	public GameObject heroEquipmentPrefab;
	public Transform heroModel;
	public UITexture heroCardImage;
	public UILabel heroName;
	public HeroGradeComponent heroGradeComponent;
	public GameObject[] equippedList;
	//bonus
	public UILabel weaponBonusType;
	public UILabel weaponBonus;
	public UISprite weaponDefault;
	public UILabel armorFirstBonusType;
	public UILabel armorFirstBonus;
	public UISprite armorFirstDefault;
	public UILabel armorSecondBonusType;
	public UILabel armorSecondBonus;
	public UISprite armorSecondDefault;
	public UILabel armorThirdBonusType;
	public UILabel armorThirdBonus;
	public UISprite armorThirdDefault;
	public UIGrid itemListGrid;
	public UILabel listDesc;
	#endregion

	#region private members
	/// <summary>
	/// Set only while the discount banner is active; Update reads its endTime to drive the
	/// countdown.
	/// </summary>
	private DiscountHeroEquipment _discountHeroEquipmentEvent = null;
	/// <summary>
	/// Last remaining time written to the label, so the label is only reformatted when the value
	/// changes.
	/// </summary>
	private long _oldDiscountRemainingTime = 0;
	/// <summary>
	/// Selects which list SetItemList builds: true for inventory, false for shop.
	/// </summary>
	public bool showInventory = true;
	private List<InventoryItem> _itemList = new List<InventoryItem>();
	/// <summary>
	/// Last table passed to PriviewHeroEquipment, so a repeated preview of the same table is
	/// ignored.
	/// </summary>
	private HeroEquipmentProductTable _curEquipmentProductTable;

	/// <summary>
	/// The four slot tables hold the matched equipped item for each slot, or null when nothing
	/// matched; the Show*Info tooltip handlers do nothing while theirs is null.
	/// </summary>
	private HeroEquipmentProductTable _weaponProductTable;
	private HeroEquipmentProductTable _firstArmorProductTable;
	private HeroEquipmentProductTable _secondArmorProductTable;
	private HeroEquipmentProductTable _thirdArmorProductTable;
	#endregion

    public override void Init(object windowInitArg)
    {
		base.Init(windowInitArg);
		
		// Any argument that is not a HeroObject stops here, after the base init, so no widget is
		// refreshed.
		if((windowInitArg as HeroObject) == null)
			return;
		
		showInventory = true;
		inventoryTab.isChecked = true;
		equipShopTab.isChecked = false;
		
		HeroObject heroObject = windowInitArg as HeroObject;
		tempHeroObject = heroObject;

		// 할인이벤트 라벨
		EventManager.appliedEventInfo eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, null);
		// The banner shows only when an applied event id exists and also has an entry in
		// heroEvent, which the lookup on the next branch depends on.
		discountEventGo.SetActive(eventInfo.eventId != null && EventManager.instance.heroEvent.ContainsKey(eventInfo.eventId));

		if(discountEventGo.activeSelf == true)
		{
			_discountHeroEquipmentEvent = EventManager.instance.heroEvent[eventInfo.eventId] as DiscountHeroEquipment;

			string upperText = string.Empty;
			// Picks the banner's subject: weapon>0 and armor>0 gives the equipment text, weapon>0
			// and armor<=0 gives the weapon text, and weapon<=0 gives the armor text, even when
			// armor is 0 as well.
			if(_discountHeroEquipmentEvent.hero_weapon > 0)
			{
				if(_discountHeroEquipmentEvent.hero_armor > 0)
				{
					upperText = LocalizationTable.instance.GetString(LocalizationType.HeroInfoWindow_EquipmentText);
				}
				else
				{
					upperText = LocalizationTable.instance.GetString(LocalizationType.PlaceHeroWindow_WeaponText);
				}
			}
			else
			{
				upperText = LocalizationTable.instance.GetString(LocalizationType.PlaceHeroWindow_ArmorText);
			}

			discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroEquipmentManageWindow_DiscountEvent), upperText);
		}
		else
		{
			_discountHeroEquipmentEvent = null;
		}

		if(tempHeroObject != null)
		{
			// The preview model must exist before SetItemList runs, because the shop branch reads
			// its product table name for the description label.
			_heroObjectTemp = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, tempHeroObject.heroProductTable, tempHeroObject.id, true);
		}

        InitPreviewPanel(tempHeroObject);
        SetItemList();
    }

    public override void Close()
    {
        base.Close();
        // The preview model is destroyed after the base close, so it does not outlive the window.
        DestroyUIHero();
    }

    public void DestroyUIHero() 
    {
        _heroObjectTemp.DestroyHeroGo();
        _heroObjectTemp = null;
    }

    private void Update()
    {
		// Once the banner has been hidden, this check fails and the countdown stops for good.
		if(_discountHeroEquipmentEvent != null && discountEventGo.activeSelf == true)
		{
			long time = JWWW.instance.serverTimestamp.GetRemainingTime(_discountHeroEquipmentEvent.endTime);
			
			if(time > 0)
			{
				// Time values compare equal for several frames in a row, so this skips rebuilding
				// the same string each frame.
				if(_oldDiscountRemainingTime != time)
				{
					_oldDiscountRemainingTime = time;
					remainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
				}
			} 
			else
			{
				// A remaining time of 0 or less hides the banner and leaves the label at its last
				// value.
				discountEventGo.SetActive(false);
			}
		}
    }

    private void InitPreviewPanel(HeroObject heroObject)
    {
        SetHeroInfo();
        SetEquippedList();
    }
	
	private void SetHeroInfo()
	{
		heroName.text = tempHeroObject.heroProductTable.name;
		heroGradeComponent.Init(tempHeroObject.heroProductTable, true);
		
	    // Grades 6, 5 and 4 get their own card frame; grades 1 to 3 and any other value fall
	    // through to the normal frame.
	    switch(tempHeroObject.heroProductTable.grade)
		{
		case 6:
			heroCardImage.mainTexture = (Texture)ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
			break;
		case 5:
			heroCardImage.mainTexture = (Texture)ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
			break;
		case 4:
			heroCardImage.mainTexture = (Texture)ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
			break;
		case 1:
		case 2:
		case 3:
		default:
			heroCardImage.mainTexture = (Texture)ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
			break;
		}
	}

    public void SetEquippedList()
    {
		// Bonus labels are cleared first so that a slot without a matched item shows no stale
		// bonus.
		weaponBonus.text = armorFirstBonus.text = armorSecondBonus.text = armorThirdBonus.text = string.Empty;

		HeroTypeInfoTable typeInfoTable = HeroTable.instance.heroTypeInfoTables[tempHeroObject.heroProductTable.heroType];


		#region equippedList[0] weapon
		// Slots unlock by hero grade: weapon at 2, first armor at 3, second armor at 5, third
		// armor at 6. For example, a grade 4 hero shows the weapon and first armor slots, and the
		// other two show their default sprites.
		equippedList[0].SetActive(tempHeroObject.heroProductTable.grade >= 2);
		weaponBonusType.gameObject.SetActive(false);
		weaponDefault.gameObject.SetActive(!equippedList[0].activeSelf);
		
		if (equippedList[0].activeSelf)
		{
			// The first entry of the list supplies the slot's placeholder icon. If it has no
			// product or resource table, the whole method returns here, so the later slots keep
			// their previous state.
			var listTable = typeInfoTable.heroEquipmentList1[0] != null ? HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList1[0]) : null;
			if(listTable == null || listTable.heroEquipmentResourceTable == null)
				return;

			HeroEquipSlotType eType = HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType;
			// The icon path is built from the slot type name in lowercase and appended to the
			// fixed prefix.
			equippedList[0].GetComponentInChildren<UITexture>().mainTexture = (Texture)ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + eType.ToString().ToLower());
			equippedList[0].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";

			// Checks the first three candidates of this hero type's weapon list. A candidate
			// matches when the hero has an item in that candidate's slot type with the same id;
			// the first match fills the slot, and if none matches the field ends as null.
			for(int i = 0; i < 3; ++i)
			{
				_weaponProductTable = HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList1[i]);
				if(_weaponProductTable != null && tempHeroObject.slotEquipmentList.ContainsKey(_weaponProductTable.heroEquipmentResourceTable.slotType) && _weaponProductTable.id == tempHeroObject.slotEquipmentList[_weaponProductTable.heroEquipmentResourceTable.slotType].id)
				{
					SetEquipmentBackground(_weaponProductTable, equippedList[0].GetComponentInChildren<UITexture>(), equippedList[0].GetComponentInChildren<UISprite>());
					weaponBonusType.gameObject.SetActive(true);
					// A weapon's bonus shows its attack damage, while the armor slots below show
					// hp.
					weaponBonus.text = string.Format("+{0}", _weaponProductTable.attackDamage);
					break;
				}
				else
				{
					_weaponProductTable = null;
				}
			}
		}
		#endregion

		
		#region equippedList[1] first armor
		// Same placeholder-then-match sequence as the weapon slot, using the second list and hp
		// for the bonus.
		equippedList[1].SetActive(tempHeroObject.heroProductTable.grade >= 3);
		armorFirstBonusType.gameObject.SetActive(false);
		armorFirstDefault.gameObject.SetActive(!equippedList[1].activeSelf);
		
		if (equippedList[1].activeSelf)
		{
			var listTable = typeInfoTable.heroEquipmentList2[0] != null ? HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList2[0]) : null;
			if(listTable == null || listTable.heroEquipmentResourceTable == null)
				return;

			HeroEquipSlotType eType = HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType;
			equippedList[1].GetComponentInChildren<UITexture>().mainTexture = (Texture)ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + eType.ToString().ToLower());
			equippedList[1].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";
			
			for(int i = 0; i < 3; ++i)
			{
				_firstArmorProductTable = HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList2[i]);
				if(_firstArmorProductTable != null && tempHeroObject.slotEquipmentList.ContainsKey(_firstArmorProductTable.heroEquipmentResourceTable.slotType) && _firstArmorProductTable.id == tempHeroObject.slotEquipmentList[_firstArmorProductTable.heroEquipmentResourceTable.slotType].id)
				{
					SetEquipmentBackground(_firstArmorProductTable, equippedList[1].GetComponentInChildren<UITexture>(), equippedList[1].GetComponentInChildren<UISprite>());
					armorFirstBonusType.gameObject.SetActive(true);
					armorFirstBonus.text = string.Format("+{0}", _firstArmorProductTable.hp.ToString());
					break;
				}
				else
				{
					_firstArmorProductTable = null;
				}
			}
		}
		#endregion
		
		#region equippedList[2] second armor
		// Same sequence again for the third list; this slot opens at grade 5.
		equippedList[2].SetActive(tempHeroObject.heroProductTable.grade >= 5);
		armorSecondBonusType.gameObject.SetActive(false);
		armorSecondDefault.gameObject.SetActive(!equippedList[2].activeSelf);
		
		if (equippedList[2].activeSelf)
		{
			var listTable = typeInfoTable.heroEquipmentList3[0] != null ? HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList3[0]) : null;
			if(listTable == null || listTable.heroEquipmentResourceTable == null)
				return;
			
			HeroEquipSlotType eType = HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType;
			equippedList[2].GetComponentInChildren<UITexture>().mainTexture = (Texture)ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + eType.ToString().ToLower());
			equippedList[2].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";
			
			for(int i = 0; i < 3; ++i)
			{
				_secondArmorProductTable = HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList3[i]);
				if(_secondArmorProductTable != null && tempHeroObject.slotEquipmentList.ContainsKey(_secondArmorProductTable.heroEquipmentResourceTable.slotType) && _secondArmorProductTable.id == tempHeroObject.slotEquipmentList[_secondArmorProductTable.heroEquipmentResourceTable.slotType].id)
				{
					SetEquipmentBackground(_secondArmorProductTable, equippedList[2].GetComponentInChildren<UITexture>(), equippedList[2].GetComponentInChildren<UISprite>());
					armorSecondBonusType.gameObject.SetActive(true);
					armorSecondBonus.text = string.Format("+{0}", _secondArmorProductTable.hp);
					break;
				}
				else
				{
					_secondArmorProductTable = null;
				}
			}
		}
		#endregion
		
		#region equippedList[3] third Armor
		// Same sequence for the fourth list; this slot opens only at grade 6.
		equippedList[3].SetActive(tempHeroObject.heroProductTable.grade >= 6);
		armorThirdBonusType.gameObject.SetActive(false);
		armorThirdDefault.gameObject.SetActive(!equippedList[3].activeSelf);
		
		if (equippedList[3].activeSelf)
		{
			var listTable = typeInfoTable.heroEquipmentList4[0] != null ? HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList4[0]) : null;
			if(listTable == null || listTable.heroEquipmentResourceTable == null)
				return;
			
			HeroEquipSlotType eType = HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType;
			equippedList[3].GetComponentInChildren<UITexture>().mainTexture = (Texture)ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + eType.ToString().ToLower());
			equippedList[3].GetComponentInChildren<UISprite>().spriteName = "CommonButton_BigBase_BigStroke2";
			
			for(int i = 0; i < 3; ++i)
			{
				_thirdArmorProductTable = HeroTable.instance.GetEquipmentProductTable(typeInfoTable.heroEquipmentList4[i]);
				if(_thirdArmorProductTable != null && tempHeroObject.slotEquipmentList.ContainsKey(_thirdArmorProductTable.heroEquipmentResourceTable.slotType) && _thirdArmorProductTable.id == tempHeroObject.slotEquipmentList[_thirdArmorProductTable.heroEquipmentResourceTable.slotType].id)
				{
					SetEquipmentBackground(_thirdArmorProductTable, equippedList[3].GetComponentInChildren<UITexture>(), equippedList[3].GetComponentInChildren<UISprite>());
					armorThirdBonusType.gameObject.SetActive(true);
					armorThirdBonus.text = string.Format("+{0}", _thirdArmorProductTable.hp);
					break;
				}
				else
				{
					_thirdArmorProductTable = null;
				}
			}
		}
		#endregion
    }

    /// <summary>
    /// Only changes the display model, so the player's data stays as it is; equipping goes through
    /// EquipHeroEquipment.
    /// </summary>
    public void PriviewHeroEquipment(HeroEquipSlotType slotType, HeroEquipmentProductTable equipmentProductTable)
    {
        if (_heroObjectTemp != null)
        {
            //중복
            if (_curEquipmentProductTable == equipmentProductTable) return;
            _curEquipmentProductTable = equipmentProductTable;
            _heroObjectTemp.compHeroObject.ChangeParts(slotType, equipmentProductTable.heroEquipmentResourceTable);
            // Reapplies the layer to the whole model tree, so the swapped-in part renders on the
            // same layer as the rest of the preview.
            RenriVoUtility.SetLayerRecursively(_heroObjectTemp.compHeroObject.gameObject, "2DGUI");


            // The new part's color animator pulses from 0.5 to 1 with a time of 0.7, looping 3
            // times, to mark the previewed slot.
            MaterialColorAnimator animator = _heroObjectTemp.compHeroObject.goEquipList[slotType].colorAnimator;
            if (animator != null)
            {
                animator.from = 0.5f;
                animator.to = 1f;
                animator.time = 0.7f;
                animator.loopCount = 3;
                animator.enabled = true;
            }
        }
    }

    public void EquipHeroEquipment(HeroEquipSlotType slotType, HeroEquipmentProductTable equipmentProductTable)
    {
        if (_heroObjectTemp != null)
        {
            // The player's hero is found through the preview copy's id; if it is missing, the
            // equip step is skipped but the models are still updated.
            HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObjectTemp.id);
            if (heroObject != null)
            {
                heroObject.EquipmentSlot(slotType, equipmentProductTable);
            }
            // This looks the hero up again by the preview copy's id.
            HeroObject realHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObjectTemp.id);
            // The resource table comes from the product's resourceId, and the same resource is
            // applied to the hero's own model, if it has one, and to the preview model.
            HeroEquipmentResourceTable heroEquipmentResourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(equipmentProductTable.resourceId);

            if (realHeroObject != null && realHeroObject.compHeroObject != null)
            {
                realHeroObject.compHeroObject.ChangeParts(slotType, heroEquipmentResourceTable);
            }
            _heroObjectTemp.compHeroObject.ChangeParts(slotType, heroEquipmentResourceTable);
            RenriVoUtility.SetLayerRecursively(_heroObjectTemp.compHeroObject.gameObject, "2DGUI");
        }
    }

    private void SetEquipmentBackground(HeroEquipmentProductTable equipmentProductTable, UITexture equipmentIcon, UISprite background)
    {
        equipmentIcon.mainTexture = equipmentProductTable.thumbnail;
        string spriteName = string.Empty;
        // Only item grades 1, 2 and 3 have a background; any other grade sets an empty sprite
        // name.
        if (equipmentProductTable.grade == 1)
        {
            spriteName = "TicketBaseBig_Bad";
        }
        else if (equipmentProductTable.grade == 2)
        {
            spriteName = "TicketBaseBig_Good";
        }
        else if (equipmentProductTable.grade == 3)
        {
            spriteName = "TicketBaseBig_Best";
        }
        background.spriteName = spriteName;
    }
	
	public void SetItemList()
	{
		string heroTypeId = tempHeroObject.heroProductTable.heroType;
		
		// Holds the product ids stored under NewEquipment. The key is deleted once read, so new
		// marks appear only on the first build after they were saved, and the shop tab clears them
		// too.
		string[] newEquipmentList = new string[0];
		if (PlayerPrefs.HasKey("NewEquipment"))
		{
			newEquipmentList = PlayerPrefs.GetString("NewEquipment").Split(',');
			PlayerPrefs.DeleteKey("NewEquipment");
		}
		
		if(HeroTable.instance.heroTypeInfoTables.ContainsKey(heroTypeId))
		{
			// Removes the previous list entries before either branch builds new ones.
			RenriVoUtility.DeleteChildObject(itemListGrid.gameObject, false);
			if (showInventory)
			{
				_itemList = Main.instance.myPlayerDataManager.playerData.inventoryData.equipments;
				// Orders items in descending order by heroGrade, then heroType, then itemGrade,
				// then type, because each comparison runs cmp2 against cmp1. For example, an item
				// with heroGrade 5 comes before one with 3.
				_itemList.Sort((InventoryItem cmp1, InventoryItem cmp2) =>
				               {
					if(cmp2.heroGrade == cmp1.heroGrade)
						if(cmp2.heroType == cmp1.heroType)
						if(cmp2.itemGrade == cmp1.itemGrade)
						return cmp2.type.CompareTo(cmp1.type);
					else
						return cmp2.itemGrade.CompareTo(cmp1.itemGrade);
					else
						return cmp2.heroType.CompareTo(cmp1.heroType);
					else
						return cmp2.heroGrade.CompareTo(cmp1.heroGrade);
				});
			
				List<InventoryItem> equipableItems = new List<InventoryItem>();
				// An HEQ item counts as equipable when its product's heroType matches this hero's
				// type. Any other item type counts when its voucher's heroGrade equals this hero's
				// grade.
				equipableItems =  _itemList.Where(item => (item.type == InventoryItem.ItemType.HEQ && HeroTable.instance.GetEquipmentProductTable(item.productTableId).heroType == tempHeroObject.heroProductTable.heroType) 
				                                  || (item.type != InventoryItem.ItemType.HEQ && HeroTable.instance.GetHeroEquipmentVoucherTable(item.productTableId).heroGrade == tempHeroObject.heroProductTable.grade)).ToList();
				for (int i = 0; i < equipableItems.Count; i++)
				{
					bool isNew = false;
					// Each stored id marks at most one item: a match is overwritten with "NULL",
					// so two items sharing an id that appears once get only one new mark.
					for (int j = 0; j < newEquipmentList.Length; j++) 
					{
						if(newEquipmentList[j] == equipableItems[i].productTableId)
						{
							newEquipmentList[j] = "NULL";
							isNew = true;
							break;
						}
					}
					InstantiateEquipComponent(equipableItems[i].productTableId, true, equipableItems[i].uid, isNew);
				}
			
				List<InventoryItem> notEquipableItems = new List<InventoryItem>();
				// The rest of the inventory is added after the equipable items, flagged as not
				// equipable, so the equipable items stay at the top of the grid.
				notEquipableItems = _itemList.Where(item => !equipableItems.Contains(item)).ToList();
				for (int i = 0; i < notEquipableItems.Count; i++)
				{
					bool isNew = false;
					for (int j = 0; j < newEquipmentList.Length; j++)
					{
						if(newEquipmentList[j] == notEquipableItems[i].productTableId)
						{
							newEquipmentList[j] = "NULL";
							isNew = true;
							break;
						}
					}
					InstantiateEquipComponent(notEquipableItems[i].productTableId, false, notEquipableItems[i].uid, isNew);
				}

				// The count shown is the full inventory size against the configured limit, not
				// only this hero's items.
				listDesc.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_InventoryCount), _itemList.Count, ConfigDataTable.instance.equipmentLimitCount);
			}
			else
			{
				// The shop shows the entries of all four slot lists in list order, all equipable,
				// with no uid and no new mark.
				HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[heroTypeId];
				for (int i = 0; i < heroTypeInfoTable.heroEquipmentList1.Count; i++)
				{
					InstantiateEquipComponent(heroTypeInfoTable.heroEquipmentList1[i], true, null, false);
				}
				for (int i = 0; i < heroTypeInfoTable.heroEquipmentList2.Count; i++)
				{
					InstantiateEquipComponent(heroTypeInfoTable.heroEquipmentList2[i], true, null, false);
				}
				for (int i = 0; i < heroTypeInfoTable.heroEquipmentList3.Count; i++)
				{
					InstantiateEquipComponent(heroTypeInfoTable.heroEquipmentList3[i], true, null, false);
				}
				for (int i = 0; i < heroTypeInfoTable.heroEquipmentList4.Count; i++)
				{
					InstantiateEquipComponent(heroTypeInfoTable.heroEquipmentList4[i], true, null, false);
				}

				listDesc.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_ShopDesc), _heroObjectTemp.heroProductTable.name);
			}
			itemListGrid.repositionNow = true;

			// The drag reset runs in a coroutine so that it comes after the grid has been
			// repositioned.
			StartCoroutine(SetDragAmount());
		}
	}

    IEnumerator SetDragAmount()
    {
        // Waiting one frame lets the grid lay out its new children before the panel is scrolled
        // back to the start.
        yield return null;
        itemListGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
    }

    private void InstantiateEquipComponent(string id, bool canEquip, string uid = null, bool isNew = false)
    {
        GameObject equipHeroGo = Instantiate(heroEquipmentPrefab) as GameObject;
        HeroEquipmentComponent equipComponent = equipHeroGo.GetComponent<HeroEquipmentComponent>();
        equipComponent.transform.parent = itemListGrid.transform;
        // Every entry shares the grid as its radio root, so checking one entry unchecks the
        // others.
        equipComponent.GetComponent<UICheckbox>().radioButtonRoot = itemListGrid.transform;
        // Scale and position are reset after reparenting so that the grid, not the prefab's
        // transform, places the entry.
        equipComponent.transform.localScale = Vector3.one;
        equipComponent.transform.localPosition = Vector3.zero;
        equipComponent.Init(id, canEquip, uid, isNew);
    }

    public void UpdateItemCount()
    {
        if (listDesc != null)
        {
            // Reads the inventory count fresh instead of using _itemList, so it can be called
            // after the inventory has changed without rebuilding the list.
            int itemCount = Main.instance.myPlayerDataManager.playerData.inventoryData.count;
            listDesc.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_InventoryCount), itemCount, ConfigDataTable.instance.equipmentLimitCount);
        }
    }

    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow();
    }

    private void OnClickInventoryTab()
    {
        showInventory = true;
        // Switching tabs rebuilds the grid from scratch through SetItemList.
        SetItemList();
    }

    private void OnClickShopTab()
    {
        showInventory = false;
        SetItemList();
    }

    private void ShowWeaponInfo()
    {
        if (_weaponProductTable != null)
        {
            // The tooltip keeps the part of the name before the first backslash and looks up the
            // level text as "Equip_Lv" plus the grade, e.g. grade 2 gives "Equip_Lv2".
            string weaponInfo = string.Format("{0} ({1})\n{2}", _weaponProductTable.name.Split('\\')[0], LocalizationTable.instance.GetString("Equip_Lv" + _weaponProductTable.grade), string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Damage), _weaponProductTable.attackDamage));
            Tooltip.ShowTooltip(weaponInfo, Tooltip.TooltipPivot.TOP_LEFT);
        }
    }

    private void ShowFirstArmorInfo()
    {
        if (_firstArmorProductTable != null)
        {
            // Same layout as the weapon tooltip, but the last line shows hp instead of damage.
            string weaponInfo = string.Format("{0} ({1})\n{2}", _firstArmorProductTable.name.Split('\\')[0], LocalizationTable.instance.GetString("Equip_Lv" + _firstArmorProductTable.grade), string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _firstArmorProductTable.hp));
            Tooltip.ShowTooltip(weaponInfo, Tooltip.TooltipPivot.TOP_LEFT);
        }
    }

    private void ShowSecondArmorInfo()
    {
        if (_secondArmorProductTable != null)
        {
            string weaponInfo = string.Format("{0} ({1})\n{2}", _secondArmorProductTable.name.Split('\\')[0], LocalizationTable.instance.GetString("Equip_Lv" + _secondArmorProductTable.grade), string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _secondArmorProductTable.hp));
            Tooltip.ShowTooltip(weaponInfo, Tooltip.TooltipPivot.TOP_LEFT);
        }
    }

    private void ShowThirdArmorInfo()
    {
        if (_thirdArmorProductTable != null)
        {
            string weaponInfo = string.Format("{0} ({1})\n{2}", _thirdArmorProductTable.name.Split('\\')[0], LocalizationTable.instance.GetString("Equip_Lv" + _thirdArmorProductTable.grade), string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _thirdArmorProductTable.hp));
            Tooltip.ShowTooltip(weaponInfo, Tooltip.TooltipPivot.TOP_LEFT);
        }
    }

    public void ArrangeItemList()
    {
        // Only asks the grid to lay out its children again; the entries themselves are unchanged.
        itemListGrid.repositionNow = true;
    }
}
