/*
 * Result popup for a cloud altar item. Init plays a sound, refreshes the inbox, then looks up the
 * item id passed as arg and sets the icon, background sprite and label from the item's inbox type.
 * Gold and gem use a fixed resource icon and a formatted amount. Equipment vouchers go through
 * SetEquipmentVoucherThumbnail for a grade-based background, and hero vouchers use the voucher's
 * own thumbnail. OK, close and back all just dequeue the popup.
 */
using UnityEngine;
using LocalizationSystem;
using Player.Bg;
using Player.Hero;
using Player.Inbox;

public class CloudAltarResultPopup : BasePopup
{
	#region Public member variables
	
	public UITexture itemTexture;
	public UISprite itemBackgroundSprite;
	public UILabel itemLabel;
	#endregion

	#region Public methods

	public override void Init(object arg)
	{
		base.Init(arg);

		AudioController.Play("LevelUp");

		RefreshInbox();
		
		// arg must be the item id string. An id missing from bgCloudAltarItemListTables leaves the
		// widgets as they were, although the sound and inbox refresh have already run.
		string itemId = (string)arg;
		if(BgTable.instance.bgCloudAltarItemListTables.ContainsKey(itemId))
		{
			BgCloudAltarItemListTable cloudAltarItem = BgTable.instance.bgCloudAltarItemListTables[itemId];
			switch(cloudAltarItem.itemType)
			{
				case InboxItemType.GOLD:
					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					// "#,0" inserts the current culture's group separator, so 12500 gold becomes
					// "12,500" under an English culture.
					itemLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_Gold), cloudAltarItem.gold.ToString("#,0"));
				break;

				case InboxItemType.GEM:
					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					itemLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_Gem), cloudAltarItem.gem.ToString("#,0"));
				break;

				case InboxItemType.WEAPON_VOUCHER:
					HeroEquipmentVoucherTable weaponTable = HeroTable.instance.GetHeroEquipmentVoucherTable(cloudAltarItem.equipVoucher);
					SetEquipmentVoucherThumbnail(weaponTable.id);
					itemLabel.text = weaponTable.inboxName;
				break;

				case InboxItemType.ARMOR_VOUCHER:
					HeroEquipmentVoucherTable armorTable = HeroTable.instance.GetHeroEquipmentVoucherTable(cloudAltarItem.equipVoucher);
					SetEquipmentVoucherThumbnail(armorTable.id);
					itemLabel.text = armorTable.inboxName;
				break;

				case InboxItemType.HERO_VOUCHER:
					HeroSummonVoucherTable heroTable = HeroTable.instance.GetHeroSummonVoucherTable(cloudAltarItem.heroVoucher);
					// A missing hero voucher table skips all three widget updates.
					if(heroTable == null)
					{
						break;
					}
					itemTexture.mainTexture = heroTable.thumbnail;
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					itemLabel.text = heroTable.inboxName;
				break;
			}
		}
	}

	void SetEquipmentVoucherThumbnail(string id)
	{
		// An unknown id returns before the texture is touched, so the previous thumbnail stays.
		if(!HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(id))
			return;
		
		var item = HeroTable.instance.heroEquipmentVoucherTables[id];
		
		itemTexture.mainTexture = item.thumbnail;
		// Grades 1 to 3 each pick a background; any other grade leaves the sprite from earlier use
		// unchanged.
		switch(item.equipmentGrade)
		{
			case 1:
			itemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
			break;

			case 2:
			itemBackgroundSprite.spriteName = "TicketBaseBig_Good";
			break;

			case 3:
			itemBackgroundSprite.spriteName = "TicketBaseBig_Best";
			break;
		}
	}

	void RefreshInbox()
	{
		Main.instance.myPlayerDataManager.playerData.inboxData.OnServerInboxRefreshTimer();
		NguiController.instance.buildHud.GetComponent<BuildHud>().UpdateInboxCount(1);
	}

	public override void BackButton()
	{		
		OnClickCloseButton();
	}	

	#endregion

	#region Private methods	

	void OnClickOkButton()
	{
		OnClickCloseButton();
	}

	void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
	}

	#endregion
}
