/*
 * Fills one inbox row from an inbox item. Init picks an icon, a background sprite and a
 * description for each item type, sets the title and expiry text, and returns false when the
 * item's concrete class or its table entry does not match. A null item instead turns the row into
 * an invisible trailing placeholder. Update refreshes the expiry text every frame. The receive
 * button passes the row to InboxWindow, stays disabled until the completion callback runs, and may
 * queue the monthly card purchase popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Player.Inbox;
using LocalizationSystem;

public class InboxListComponent : MonoBehaviour
{
	public GameObject frameGo;
    public UILabel timeLabel;
    public UILabel descLabel;
	public UILabel nameLabel;
	public UISprite backgroundSprite;
    public UISprite inboxItemBackgroundSprite;
	public UITexture inboxItemTexture;
    public UIImageButton inboxReceiveButton;
    /// <summary>
    /// Assigned before any check, so after a false return Update still runs on this item while
    /// cachedInboxItem keeps its earlier value.
    /// </summary>
    private Player.Inbox.InboxItem _inboxItem;
    /// <summary>
    /// Copy of the item's expiration time that Update uses for the countdown; zero or less means no
    /// limit.
    /// </summary>
    private long _expirationTime = 0;
	
	public Player.Inbox.InboxItem cachedInboxItem
	{
		get;
		set;
	}

	public bool Init(Player.Inbox.InboxItem inboxItem)
	{
		string message = null;

        _inboxItem = inboxItem;
        // A null item marks the dummy row: the frame is hidden, the background is fully
        // transparent, and Init reports success without touching the labels.
        if (inboxItem == null)
		{
			gameObject.name = "LastDummyInboxComponent";
			frameGo.SetActive(false);
			backgroundSprite.alpha = 0;
			return true;
		}

        switch(inboxItem.type)
        {
            case InboxItemType.GOLD:
                {
                    Player.Inbox.InboxItemGold gold = inboxItem as Player.Inbox.InboxItemGold;
                    // Each case casts to the concrete item class and returns false on a mismatch
                    // before any texture or label is written, so the row keeps its previous
                    // content.
                    if (gold == null)
                        return false;
                    inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
                    inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    // With a custom message, the localized resource string is formatted with the
                    // count and the custom text is appended; the #,0 format turns 12345 into
                    // 12,345 under a culture that groups with commas.
                    if (inboxItem.hasCustomMessage)
                    {
                        message = string.Format(
                                       LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Gold),
                                       gold.count.ToString("#,0"));
                        // The custom message is appended as is, so any braces in it are shown
                        // literally.
                        message += inboxItem.message;
                    }
                    else
                    {
                        // Two passes: the template's {0} gets the resource name, then the result
                        // is formatted again with the count, so the template needs an escaped
                        // count slot; "Got {{0}} {0}" becomes "Got {0} Gold" and then "Got 1,000
                        // Gold".
                        message = string.Format(
                                       inboxItem.message,
                                       LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Gold));
                        message = string.Format(message, gold.count.ToString("#,0"));
                    }
                    break;
                }
            case InboxItemType.NECTAR:
                {
                    Player.Inbox.InboxItemNectar nectar = inboxItem as Player.Inbox.InboxItemNectar;
                    if (nectar == null)
                        return false;
                    inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/NectarNoTrim");
                    inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    // Same scheme as the gold case, with the nectar string and count.
                    if (inboxItem.hasCustomMessage)
                    {
                        message = string.Format(
                                       LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Nectar),
                                       nectar.count.ToString("#,0"));
                        message += inboxItem.message;
                    }
                    else
                    {
                        message = string.Format(
                                       inboxItem.message,
                                       LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Nectar));
                        message = string.Format(message, nectar.count.ToString("#,0"));
                    }
                    break;
                }
            case InboxItemType.EXP_STONE:
                {
                    Player.Inbox.InboxItemExpStone expStone = inboxItem as Player.Inbox.InboxItemExpStone;
                    if (expStone == null)
                        return false;
                    string imagePath = "GUIImages/HeroExpStone/heroexpstone_lv" + expStone.grade;
                    inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(imagePath);
                    inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    string grade = null;

                    // Grades 1 to 6 map to localized names; any other grade leaves grade null,
                    // which string.Format writes as empty text.
                    switch (Convert.ToInt32(expStone.grade))
                    {
                        case 1:
                            grade = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade1);
                            break;
                        case 2:
                            grade = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade2);
                            break;
                        case 3:
                            grade = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade3);
                            break;
                        case 4:
                            grade = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade4);
                            break;
                        case 5:
                            grade = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade5);
                            break;
                        case 6:
                            grade = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade6);
                            break;
                    }
                    if (inboxItem.hasCustomMessage)
                    {
                        // The grade name fills the template's {0}, then the plain count, without
                        // thousands separators, fills the next pass.
                        message = string.Format(inboxItem.message, grade);
                        message = string.Format(message, expStone.count);
                    }
                    else
                    {
                        message = string.Format(inboxItem.message, grade);
                        message = string.Format(message, expStone.count);
                    }
                    break;
                }

            case InboxItemType.GEM:
                {
                    Player.Inbox.InboxItemGem gem = inboxItem as Player.Inbox.InboxItemGem;
                    if (gem == null)
                        return false;

                    inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
                    inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    // Same scheme as gold and nectar, with the gem string and count.
                    if (inboxItem.hasCustomMessage)
                    {
                        message = string.Format(
                                       LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Gem),
                                       gem.count.ToString("#,0"));
                        message += inboxItem.message;
                    }
                    else
                    {
                        message = string.Format(
                                       inboxItem.message,
                                       LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Gem));

                        message = string.Format(message, gem.count.ToString("#,0"));
                    }
                    break;
                }
            case InboxItemType.EQUIPMENT:
                {
                    Player.Inbox.InboxItemEquipment equipment = inboxItem as Player.Inbox.InboxItemEquipment;
                    if (equipment == null)
                        return false;
                    // An unknown equipment id makes Init return false before the thumbnail helper,
                    // which on its own would return without any signal.
                    if (!Player.Hero.HeroTable.instance.heroEquipmentProductTables.ContainsKey(equipment.tid))
                        return false;
                    // The helper sets both the icon and the grade-colored background for
                    // equipment.
                    SetEquipmentThumbnail(equipment.tid);

                    Player.Hero.HeroEquipmentProductTable heroEquipmentTable = Player.Hero.HeroTable.instance.GetHeroEquipmentProductTable(equipment.tid);
                    // A custom message replaces the template outright, here and in the voucher,
                    // boosting and hero gift cases below; otherwise the table's inboxName fills
                    // {0}.
                    if (inboxItem.hasCustomMessage)
                    {
                        message = inboxItem.message;
                    }
                    else
                    {
                        message = string.Format(inboxItem.message, heroEquipmentTable.inboxName);
                    }
                    break;
                }

            case InboxItemType.WEAPON_VOUCHER:
                {
                    Player.Inbox.InboxItemWeaponVoucher weaponVocher = inboxItem as Player.Inbox.InboxItemWeaponVoucher;
                    if (weaponVocher == null)
                        return false;
                    // Weapon and armor vouchers share the voucher table and the voucher thumbnail
                    // helper; only the item class differs.
                    if (!Player.Hero.HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(weaponVocher.tid))
                        return false;
                    SetEquipmentVoucherThumbnail(weaponVocher.tid);
                    Player.Hero.HeroEquipmentVoucherTable heroEquipmentVoucherTable = Player.Hero.HeroTable.instance.GetHeroEquipmentVoucherTable(weaponVocher.tid);
                    if (inboxItem.hasCustomMessage)
                    {
                        message = inboxItem.message;
                    }
                    else
                    {
                        message = string.Format(inboxItem.message, heroEquipmentVoucherTable.inboxName);
                    }
                    break;
                }
            case InboxItemType.ARMOR_VOUCHER:
                {
                    Player.Inbox.InboxItemArmorVoucher armorVoucher = inboxItem as Player.Inbox.InboxItemArmorVoucher;
                    if (armorVoucher == null)
                        return false;

                    if (!Player.Hero.HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(armorVoucher.tid))
                        return false;
                    SetEquipmentVoucherThumbnail(armorVoucher.tid);
                    Player.Hero.HeroEquipmentVoucherTable heroEquipmentVoucherTable = Player.Hero.HeroTable.instance.GetHeroEquipmentVoucherTable(armorVoucher.tid);
                    if (inboxItem.hasCustomMessage)
                    {
                        message = inboxItem.message;
                    }
                    else
                    {
                        message = string.Format(inboxItem.message, heroEquipmentVoucherTable.inboxName);
                    }
                    break;
                }
            case InboxItemType.TROOP_PACKAGE:
                {
                    Player.Inbox.InboxItemTroopPackage troopPackage = inboxItem as Player.Inbox.InboxItemTroopPackage;
                    if (troopPackage == null)
                        return false;
                    // Troop packages set no icon and leave message null, so the row keeps whatever
                    // icon it already had.
                    break;
                }
            case InboxItemType.HERO_VOUCHER:
                {
                    Player.Inbox.InboxItemHeroVoucher heroVoucher = inboxItem as Player.Inbox.InboxItemHeroVoucher;
                    if (heroVoucher == null)
                        return false;

                    Player.Hero.HeroSummonVoucherTable heroSummonVoucherTable = Player.Hero.HeroTable.instance.GetHeroSummonVoucherTable(heroVoucher.tid);
                    if (heroSummonVoucherTable == null)
                        return false;
                    // The summon voucher table supplies both the thumbnail and the inboxName used
                    // in the message.
                    inboxItemTexture.mainTexture = heroSummonVoucherTable.thumbnail;
                    inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    if (inboxItem.hasCustomMessage)
                    {
                        message = inboxItem.message;
                    }
                    else
                    {
                        message = string.Format(inboxItem.message, heroSummonVoucherTable.inboxName);
                    }
                    break;
                }
            case InboxItemType.BOOSTING:
                {
                    Player.Inbox.InboxItemBoosting boosting = inboxItem as Player.Inbox.InboxItemBoosting;
                    if (boosting == null)
                        return false;

                    // Boosting items take both the thumbnail and the inboxName from the item's own
                    // boostingTable rather than from a HeroTable lookup.
                    inboxItemTexture.mainTexture = boosting.boostingTable.thumbnail;
                    inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    if (inboxItem.hasCustomMessage)
                    {
                        message = inboxItem.message;
                    }
                    else
                    {
                        message = string.Format(inboxItem.message, boosting.boostingTable.inboxName);
                    }
                    break;
                }
            case InboxItemType.HERO_GIFT:
                {
                    Player.Inbox.InboxItemHeroGift heroGift = inboxItem as Player.Inbox.InboxItemHeroGift;
                    if (heroGift == null)
                        return false;

                    Player.Hero.HeroProductTable heroProductTable = null;
                    
                    // HERO gifts look up a product table by id; SPECIAL_HERO gifts resolve the
                    // special hero's type and take its level 1 product table.
                    if (heroGift.giftType == InboxItemHeroGift.GiftType.HERO)
                    {
                        heroProductTable = Player.Hero.HeroTable.instance.GetHeroProductTableFromId(heroGift.tid);
                        if (heroProductTable == null)
                        {
                            return false;
                        }
                    }
                    else if (heroGift.giftType == InboxItemHeroGift.GiftType.SPECIAL_HERO)
                    {
                        Player.Hero.SpecialHeroTypeInfoTable specialHeroInfo = Player.Hero.HeroTable.instance.GetSpecialHeroTypeInfoTable(heroGift.tid);
                        if (specialHeroInfo == null)
                        {
                            return false;
                        }

                        heroProductTable = Player.Hero.HeroTable.instance.GetHeroProductTableFromTypeAndLevel(specialHeroInfo.heroType, 1);
                        if (heroProductTable == null)
                        {
                            return false;
                        }
                    }

                    // The face texture is set only when it exists; otherwise the previous icon
                    // stays.
                    if (heroProductTable.heroResourceTable != null && heroProductTable.heroResourceTable.heroFaceTexture != null)
                    {
                        inboxItemTexture.mainTexture = heroProductTable.heroResourceTable.heroFaceTexture;
                    }

                    // The localized voucher string gets the grade as {0} and the hero name as {1}.
                    var heroName = string.Format(LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.SpecialHero_Voucher), heroProductTable.grade, heroProductTable.name );
                    
                    if (inboxItem.hasCustomMessage)
                    {
                        message = inboxItem.message;
                    }
                    else
                    {
                        message = string.Format(inboxItem.message, heroName);
                    }
                    break;
                }

            case InboxItemType.SPMISSION_TICKET:
                {
                    Player.Inbox.InboxItemSpMissionTicket spMissionTicket = inboxItem as Player.Inbox.InboxItemSpMissionTicket;
                    if (spMissionTicket == null)
                        return false;
                    inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_Key");
                    inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    {
                        // A custom message follows the localized key string; otherwise the key
                        // string fills {0} of the template, with no count.
                        if (inboxItem.hasCustomMessage)
                        {
                            message = LocalizationTable.instance.GetString(LocalizationType.Hellgate_Key);
                            message += inboxItem.message;
                        }
                        else
                        {
                            message = string.Format(
                                       inboxItem.message,
                                       LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Hellgate_Key));
                        }
                    }
                    break;
                }
            // NONE leaves message null; the title and expiry are still set below.
            case InboxItemType.NONE:
                break;
        }

        // The title always comes from the item itself, whatever its type.
        nameLabel.text = inboxItem.title;
        descLabel.text = message;
		cachedInboxItem = inboxItem;
        _expirationTime = inboxItem.expirationTime;
        // The two expiry checks run in order, so an item whose expiration time is zero or less
        // ends with the unlimited label and an enabled button even if IsExpired reported true.
        if (inboxItem.IsExpired())
        {
            inboxReceiveButton.isEnabled = false;
            // This expired label is written again every frame by Update.
            timeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InboxWindow_ExpiredItem);
        }
        // 무제한
        if(inboxItem.expirationTime <= 0)
        {
            timeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InboxWindow_InfiniteItem);
            inboxReceiveButton.isEnabled = true;
        }
        // A true result only means the row rendered; whether the item can be received is shown by
        // the button state set above.
        return true;
    }

	private void SetEquipmentThumbnail(string rewardItemProductTableId)
	{
		// Tables are read by id; grades 1, 2 and 3 pick the Bad, Good and Best backgrounds, and
		// any other grade keeps the background sprite already set.
		if (!Player.Hero.HeroTable.instance.heroEquipmentProductTables.ContainsKey(rewardItemProductTableId))
			return;
		Player.Hero.HeroEquipmentProductTable heroEquipmentProductTable = Player.Hero.HeroTable.instance.heroEquipmentProductTables[rewardItemProductTableId];
		inboxItemTexture.mainTexture = heroEquipmentProductTable.thumbnail;
		switch (heroEquipmentProductTable.grade)
		{
			case 1:
                inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
				break;
			case 2:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Good";
				break;
			case 3:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Best";
				break;
		}
	}

	private void SetEquipmentVoucherThumbnail(string rewardItemProductTableId)
	{
		// Same as the equipment helper, but reads the voucher tables and uses equipmentGrade.
		if (!Player.Hero.HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(rewardItemProductTableId))
			return;
		Player.Hero.HeroEquipmentVoucherTable heroEquipmentVoucherTable = Player.Hero.HeroTable.instance.heroEquipmentVoucherTables[rewardItemProductTableId];
		inboxItemTexture.mainTexture = heroEquipmentVoucherTable.thumbnail;
		switch (heroEquipmentVoucherTable.equipmentGrade)
		{
			case 1:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
				break;
			case 2:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Good";
				break;
			case 3:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Best";
				break;
		}
	}
	
	/// <summary>
	/// Finds a MonthlyCardRepurchase among the limited hero events, then requires all of these: the
	/// row title contains the localized monthly card title, the event exists and purchase is not
	/// stopped, time is left on the player's monthly card, and the current server time is at or
	/// after prePeriodLong.
	/// </summary>
	private bool ShowMonthlyCardPopup()
	{
		MonthlyCardRepurchase monthlyCardRepurchaseEvent = null;

		foreach (KeyValuePair<string, BaseEvent> kvp in EventManager.instance.limitedHeroEvent)
		{
            // Later matches overwrite earlier ones, so the event kept depends on the enumeration
            // order of limitedHeroEvent.
            if ((BaseEvent) kvp.Value is MonthlyCardRepurchase)
            {
                monthlyCardRepurchaseEvent = kvp.Value as MonthlyCardRepurchase;
            }
		}

	    var timeDiff = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime);
        // Contains is a substring match, so any title that includes the localized monthly card
        // title qualifies.
        if (_inboxItem.title.Contains(LocalizationTable.instance.GetString(LocalizationType.InboxWindow_MonthlyCardTitle)) == true &&
            monthlyCardRepurchaseEvent != null &&
            monthlyCardRepurchaseEvent.stopPurchase == false &&
            timeDiff > 0 &&
            JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() >= monthlyCardRepurchaseEvent.prePeriodLong)
        {
            return true;
        }
		
		return false;
	}

	private void OnClickReceiveButton()
	{
        // Disabling before the window call blocks repeat clicks; OnClickReceiveButtonComplete is
        // passed along to enable the button again.
        if(inboxReceiveButton.isEnabled)
        {
            inboxReceiveButton.isEnabled = false;
            InboxWindow inboxWindow = WindowManager.instance.GetWindow<InboxWindow>();
            inboxWindow.OnClickReceiveButton(this, OnClickReceiveButtonComplete);
            // The popup check runs right after the row goes to InboxWindow and does not wait for
            // the completion callback.
            if (ShowMonthlyCardPopup())
            {
                PopupManager.instance.Enqueue<MonthlyCardPurchasePopup>(null, BasePopup.PopupType.NORMAL);
            }
        }
	}

    /// <summary>
    /// Passed to InboxWindow as the completion callback; it enables the button even if the item has
    /// since expired, and the next Update then disables it again.
    /// </summary>
    private void OnClickReceiveButtonComplete()
    {
        inboxReceiveButton.isEnabled = true;
    }

    /// <summary>
    /// Runs every frame: an expired item is disabled and relabeled every frame, and an unexpired
    /// item with a positive expiration time shows its remaining time.
    /// </summary>
    void Update()
    {
        if (_inboxItem == null)
        {
            return;
        }

        if (_inboxItem.IsExpired())
        {
            timeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InboxWindow_ExpiredItem);
            inboxReceiveButton.isEnabled = false;
        }
        else
        {
            // Items with no limit keep the unlimited label that Init wrote, because this branch
            // skips them.
            if(_inboxItem.expirationTime > 0)
            {
                // For example, an expiration 90000 after the current server timestamp gives
                // remainTime 90000, which GetRemainingTimeToShortString turns into text for the
                // TimeLeft string.
                long remainTime = _expirationTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                timeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.InboxWindow_TimeLeft),
                            JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime));
            }
        }
    }
}
