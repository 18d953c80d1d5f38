/*
 * Fills one inbox list row from an InboxItem and keeps its expiry text up to date. Init chooses an
 * icon texture, a background sprite and a description for each item type by looking up hero,
 * background and shop tables and localized strings. It then writes the title, the description and
 * the expiry state. A null item turns the row into a hidden placeholder instead. After Init,
 * Update refreshes the remaining-time label every frame through _inboxItem and _expirationTime.
 * Receiving goes through InboxWindow: the click disables the button, and the window's completion
 * callback enables it again.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Bg;
using Player.Hero;
using Player.Inbox;
using UnityEngine;

namespace RenriVo.GUI.Components.ListComponent
{
	/// <summary>
	/// One row of the inbox list. Init must run before Update shows anything, because Update
	/// returns early while _inboxItem is null.
	/// </summary>
	public class InboxListComponent : MonoBehaviour
	{
		/// <summary>
		/// Holds the row's visible content. It is hidden for the null placeholder row and shown for
		/// a real item.
		/// </summary>
		public GameObject frameGo;
		public UILabel timeLabel;
		public UILabel descLabel;
		public UILabel nameLabel;
		/// <summary>
		/// Row background. Its alpha is 0 for the placeholder and 1 for a real item, so the
		/// placeholder takes up space without being seen.
		/// </summary>
		public UISprite backgroundSprite;
		public UISprite inboxItemBackgroundSprite;
		public UITexture inboxItemTexture;
		public UIImageButton inboxReceiveButton;
		/// <summary>
		/// Set at the start of Init, even to null and even when Init later returns false. Update
		/// and ShowMonthlyCardPopup read it.
		/// </summary>
		private InboxItem _inboxItem;
		/// <summary>
		/// Copy of the item's expirationTime taken at the end of a successful Init. Update
		/// subtracts the current server timestamp from it.
		/// </summary>
		private long _expirationTime;

		/// <summary>
		/// Assigned only when Init reaches the label step with a non-null item. A null or failed
		/// Init leaves the previous value in place.
		/// </summary>
		public InboxItem cachedInboxItem { get; set; }

		/// <summary>
		/// Returns false when the item's runtime class does not match its type, or when its table
		/// entry is missing. The labels and cachedInboxItem are not written in that case. Returns
		/// true for the placeholder and for every completed type branch.
		/// </summary>
		public bool Init(InboxItem inboxItem)
		{
			_inboxItem = inboxItem;
			// A null item marks the trailing placeholder row. It is only hidden and renamed, and
			// the method returns true.
			if (inboxItem == null)
			{
				base.gameObject.name = "LastDummyInboxComponent";
				frameGo.SetActive(false);
				backgroundSprite.alpha = 0f;
			}
			else
			{
				// The button is re-enabled first, so a reused row does not keep the disabled state
				// from an earlier expired item. The expiry checks after the switch may disable it
				// again.
				inboxReceiveButton.isEnabled = true;
				base.gameObject.name = "InboxListComponent";
				frameGo.SetActive(true);
				backgroundSprite.alpha = 1f;
				// Stays null for TROOP_PACKAGE, for NONE and for a failed TERM_HERO_VOUCHER
				// lookup, so descLabel receives null in those cases.
				string text = null;
				HeroExpStoneTable heroExpStoneTable;
				switch (inboxItem.type)
				{
				case InboxItemType.GOLD:
				{
					InboxItemGold inboxItemGold = inboxItem as InboxItemGold;
					// A failed cast means the item's type value and its class disagree. The row
					// then reports failure instead of showing wrong data.
					if (inboxItemGold == null)
					{
						return false;
					}
					inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					// With a custom message, the amount comes from the localized resource string
					// and the message is appended as is, so any braces in it are shown literally.
					if (inboxItem.hasCustomMessage)
					{
						text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HudResource_Gold), inboxItemGold.count.ToString("#,0"));
						text += inboxItem.message;
					}
					else
					{
						// The message is formatted twice. The first pass can only fill {0}, so the
						// count placeholder must be escaped in the message. Example: "Got {0}
						// x{{0}}" becomes "Got Gold x{0}" and then "Got Gold x1,500" for a count
						// of 1500. "#,0" adds group separators according to the current culture.
						text = string.Format(inboxItem.message, LocalizationTable.instance.GetString(LocalizationType.HudResource_Gold));
						text = string.Format(text, inboxItemGold.count.ToString("#,0"));
					}
					break;
				}
				case InboxItemType.NECTAR:
				{
					InboxItemNectar inboxItemNectar = inboxItem as InboxItemNectar;
					if (inboxItemNectar == null)
					{
						return false;
					}
					inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/NectarNoTrim");
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HudResource_Nectar), inboxItemNectar.count.ToString("#,0"));
						text += inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, LocalizationTable.instance.GetString(LocalizationType.HudResource_Nectar));
						text = string.Format(text, inboxItemNectar.count.ToString("#,0"));
					}
					break;
				}
				case InboxItemType.AETHER:
				{
					InboxItemAether inboxItemAether = inboxItem as InboxItemAether;
					if (inboxItemAether == null)
					{
						return false;
					}
					inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/AetherNoTrim");
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HudResource_Aether), inboxItemAether.count.ToString("#,0"));
						text += inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, LocalizationTable.instance.GetString(LocalizationType.HudResource_Aether));
						text = string.Format(text, inboxItemAether.count.ToString("#,0"));
					}
					break;
				}
				case InboxItemType.EXP_STONE:
				{
					InboxItemExpStone inboxItemExpStone = inboxItem as InboxItemExpStone;
					if (inboxItemExpStone == null)
					{
						return false;
					}
					// The grade's ToString value is the lookup key. A missing table leaves the
					// texture unset but does not stop the branch.
					heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(inboxItemExpStone.grade.ToString());
					if (heroExpStoneTable != null)
					{
						inboxItemTexture.mainTexture = heroExpStoneTable.thumbnail;
					}
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					string expStoneGradeName = null;
					// Only grades 1 to 6 have a name. Any other grade leaves expStoneGradeName null, and
					// string.Format then inserts an empty string.
					switch (Convert.ToInt32(inboxItemExpStone.grade))
					{
					case 1:
						expStoneGradeName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade1);
						break;
					case 2:
						expStoneGradeName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade2);
						break;
					case 3:
						expStoneGradeName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade3);
						break;
					case 4:
						expStoneGradeName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade4);
						break;
					case 5:
						expStoneGradeName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade5);
						break;
					case 6:
						expStoneGradeName = LocalizationTable.instance.GetString(LocalizationType.HudResource_ExpStoneGrade6);
						break;
					}
					// Both branches format the same way: the grade name goes into {0} first, then
					// the count goes into the result's remaining {0}.
					if (inboxItem.hasCustomMessage)
					{
						text = string.Format(inboxItem.message, expStoneGradeName);
						text = string.Format(text, inboxItemExpStone.count);
					}
					else
					{
						text = string.Format(inboxItem.message, expStoneGradeName);
						text = string.Format(text, inboxItemExpStone.count);
					}
					break;
				}
				case InboxItemType.GEM:
				{
					InboxItemGem inboxItemGem = inboxItem as InboxItemGem;
					if (inboxItemGem == null)
					{
						return false;
					}
					inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HudResource_Gem), inboxItemGem.count.ToString("#,0"));
						text += inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, LocalizationTable.instance.GetString(LocalizationType.HudResource_Gem));
						text = string.Format(text, inboxItemGem.count.ToString("#,0"));
					}
					break;
				}
				case InboxItemType.EQUIPMENT:
				{
					InboxItemEquipment inboxItemEquipment = inboxItem as InboxItemEquipment;
					if (inboxItemEquipment == null)
					{
						return false;
					}
					// The product table must exist here because its inboxName is read below
					// without a null check. SetEquipmentThumbnail repeats the same lookup.
					if (!HeroTable.instance.heroEquipmentProductTables.ContainsKey(inboxItemEquipment.tid))
					{
						return false;
					}
					// Sets both the icon and a grade-based background sprite, so this branch
					// assigns no spriteName of its own.
					SetEquipmentThumbnail(inboxItemEquipment.tid);
					HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.GetHeroEquipmentProductTable(inboxItemEquipment.tid);
					// For equipment and voucher types, a custom message is shown verbatim, with no
					// table name inserted.
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, heroEquipmentProductTable.inboxName);
					}
					break;
				}
				case InboxItemType.WEAPON_VOUCHER:
				{
					InboxItemWeaponVoucher inboxItemWeaponVoucher = inboxItem as InboxItemWeaponVoucher;
					if (inboxItemWeaponVoucher == null)
					{
						return false;
					}
					if (!HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(inboxItemWeaponVoucher.tid))
					{
						return false;
					}
					SetEquipmentVoucherThumbnail(inboxItemWeaponVoucher.tid);
					HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(inboxItemWeaponVoucher.tid);
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, heroEquipmentVoucherTable.inboxName);
					}
					break;
				}
				case InboxItemType.ARMOR_VOUCHER:
				{
					InboxItemArmorVoucher inboxItemArmorVoucher = inboxItem as InboxItemArmorVoucher;
					if (inboxItemArmorVoucher == null)
					{
						return false;
					}
					if (!HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(inboxItemArmorVoucher.tid))
					{
						return false;
					}
					SetEquipmentVoucherThumbnail(inboxItemArmorVoucher.tid);
					HeroEquipmentVoucherTable armorVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(inboxItemArmorVoucher.tid);
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, armorVoucherTable.inboxName);
					}
					break;
				}
				case InboxItemType.TROOP_PACKAGE:
				{
					InboxItemTroopPackage inboxItemTroopPackage = inboxItem as InboxItemTroopPackage;
					if (inboxItemTroopPackage == null)
					{
						return false;
					}
					// Only the cast is checked. No texture, sprite or text is set, so the row
					// shows the title with a null description.
					break;
				}
				case InboxItemType.HERO_VOUCHER:
				{
					InboxItemHeroVoucher inboxItemHeroVoucher = inboxItem as InboxItemHeroVoucher;
					if (inboxItemHeroVoucher == null)
					{
						return false;
					}
					HeroSummonVoucherTable heroSummonVoucherTable = HeroTable.instance.GetHeroSummonVoucherTable(inboxItemHeroVoucher.tid);
					if (heroSummonVoucherTable == null)
					{
						return false;
					}
					inboxItemTexture.mainTexture = heroSummonVoucherTable.thumbnail;
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, heroSummonVoucherTable.inboxName);
					}
					break;
				}
				case InboxItemType.TERM_HERO_VOUCHER:
				{
					InboxItemTermHeroVoucher inboxItemTermHeroVoucher = inboxItem as InboxItemTermHeroVoucher;
					if (inboxItemTermHeroVoucher == null)
					{
						// Unlike the other branches, a failed cast or lookup breaks out of the
						// switch. Init then continues with null text and returns true.
						break;
					}
					HeroSummonVoucherTable termHeroVoucherTable = HeroTable.instance.GetHeroSummonVoucherTable(inboxItemTermHeroVoucher.tid);
					if (termHeroVoucherTable == null)
					{
						break;
					}
					inboxItemTexture.mainTexture = termHeroVoucherTable.thumbnail;
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						// The table's inboxName serves as the format string here, not the item
						// message. The remaining-time string for the period goes into {0}.
						text = string.Format(termHeroVoucherTable.inboxName, JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(inboxItemTermHeroVoucher.period, true));
					}
					break;
				}
				case InboxItemType.BOOSTING:
				{
					InboxItemBoosting inboxItemBoosting = inboxItem as InboxItemBoosting;
					if (inboxItemBoosting == null)
					{
						return false;
					}
					inboxItemTexture.mainTexture = Player.Boosting.Tables.BoostingTable.instance.GetThumbnail(inboxItemBoosting.boostingTable.type);
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, inboxItemBoosting.boostingTable.inboxName);
					}
					break;
				}
				case InboxItemType.HERO_GIFT:
				{
					InboxItemHeroGift inboxItemHeroGift = inboxItem as InboxItemHeroGift;
					if (inboxItemHeroGift == null)
					{
						return false;
					}
					HeroProductTable heroProductTable = null;
					// Only NORMAL_HERO and SPECIAL_HERO assign heroProductTable. NORMAL_HERO looks
					// the tid up directly as a product id.
					if (inboxItemHeroGift.giftType == InboxItemHeroGift.GiftType.NORMAL_HERO)
					{
						heroProductTable = HeroTable.instance.GetHeroProductTableFromId(inboxItemHeroGift.tid);
						if (heroProductTable == null)
						{
							return false;
						}
					}
					else if (inboxItemHeroGift.giftType == InboxItemHeroGift.GiftType.SPECIAL_HERO)
					{
						SpecialHeroTypeInfoTable specialHeroTypeInfoTable = HeroTable.instance.GetSpecialHeroTypeInfoTable(inboxItemHeroGift.tid);
						if (specialHeroTypeInfoTable == null)
						{
							return false;
						}
						// A special hero's tid names type info. The product shown is that hero
						// type at level 1.
						heroProductTable = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(specialHeroTypeInfoTable.heroType, 1);
						if (heroProductTable == null)
						{
							return false;
						}
					}
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (heroProductTable.heroResourceTable != null && heroProductTable.heroResourceTable.heroFaceTexture != null)
					{
						inboxItemTexture.mainTexture = heroProductTable.heroResourceTable.heroFaceTexture;
					}
					// Builds the hero name, with transcend applied, plus its level. Example: name
					// "Aria" at level 5 gives "Aria(Lv.5)". This is then placed with the grade
					// into the localized voucher text.
					string heroNameWithLevel = string.Format("{0}(Lv.{1})", heroProductTable.GetTranscendName(inboxItemHeroGift.transcend), heroProductTable.level);
					string voucherDesc = string.Format(LocalizationTable.instance.GetString(LocalizationType.SpecialHero_Voucher), heroProductTable.grade, heroNameWithLevel);
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, voucherDesc);
					}
					break;
				}
				case InboxItemType.SPMISSION_TICKET:
				{
					InboxItemSpMissionTicket inboxItemSpMissionTicket = inboxItem as InboxItemSpMissionTicket;
					if (inboxItemSpMissionTicket == null)
					{
						return false;
					}
					inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_Key");
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						text = LocalizationTable.instance.GetString(LocalizationType.Hellgate_Key);
						text += inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, LocalizationTable.instance.GetString(LocalizationType.Hellgate_Key));
					}
					break;
				}
				case InboxItemType.TERM_HERO:
				{
					InboxItemTermHero inboxItemTermHero = inboxItem as InboxItemTermHero;
					if (inboxItemTermHero == null)
					{
						return false;
					}
					HeroTypeInfoTable heroTypeInfoTable = null;
					heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(inboxItemTermHero.tid);
					if (heroTypeInfoTable == null)
					{
						return false;
					}
					// The type info's grade is passed as the level argument when choosing which
					// product entry supplies the face, grade and name.
					HeroProductTable heroProductTableFromTypeAndLevel = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(heroTypeInfoTable.heroType, heroTypeInfoTable.grade);
					if (heroProductTableFromTypeAndLevel == null)
					{
						return false;
					}
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (heroProductTableFromTypeAndLevel.heroResourceTable != null && heroProductTableFromTypeAndLevel.heroResourceTable.heroFaceTexture != null)
					{
						inboxItemTexture.mainTexture = heroProductTableFromTypeAndLevel.heroResourceTable.heroFaceTexture;
					}
					string termHeroDesc = string.Format(LocalizationTable.instance.GetString(LocalizationType.TimeLimitHero_InboxDesc), heroProductTableFromTypeAndLevel.grade, heroProductTableFromTypeAndLevel.GetTranscendName(inboxItemTermHero.transcend), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(inboxItemTermHero.period, false));
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, termHeroDesc);
					}
					break;
				}
				case InboxItemType.TERM_GROWTH_HERO:
				{
					InboxItemTermGrowthHero inboxItemTermGrowthHero = inboxItem as InboxItemTermGrowthHero;
					if (inboxItemTermGrowthHero == null)
					{
						return false;
					}
					HeroTypeInfoTable termGrowthHeroTypeInfoTable = null;
					termGrowthHeroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(inboxItemTermGrowthHero.tid);
					if (termGrowthHeroTypeInfoTable == null)
					{
						return false;
					}
					HeroProductTable termGrowthHeroProductTable = HeroTable.instance.GetHeroProductTableFromTypeAndLevel(termGrowthHeroTypeInfoTable.heroType, termGrowthHeroTypeInfoTable.grade);
					if (termGrowthHeroProductTable == null)
					{
						return false;
					}
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (termGrowthHeroProductTable.heroResourceTable != null && termGrowthHeroProductTable.heroResourceTable.heroFaceTexture != null)
					{
						inboxItemTexture.mainTexture = termGrowthHeroProductTable.heroResourceTable.heroFaceTexture;
					}
					// Fills the localized template with four values in order: grade, transcend
					// name, remaining period text and getLevel.
					string termGrowthHeroDesc = string.Format(LocalizationTable.instance.GetString(LocalizationType.TermGrowthHero_InboxDesc), termGrowthHeroProductTable.grade, termGrowthHeroProductTable.GetTranscendName(inboxItemTermGrowthHero.transcend), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(inboxItemTermGrowthHero.period, false), inboxItemTermGrowthHero.getLevel);
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, termGrowthHeroDesc);
					}
					break;
				}
				case InboxItemType.TRAP_REFILL:
				{
					InboxItemTrapAutoRefill inboxItemTrapAutoRefill = inboxItem as InboxItemTrapAutoRefill;
					if (inboxItemTrapAutoRefill == null)
					{
						return false;
					}
					if (!BgTable.instance.bgTrapAutoRefillProductTable.ContainsKey(inboxItemTrapAutoRefill.tid))
					{
						return false;
					}
					inboxItemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Ticket_TrapRefill");
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					BgTrapAutoRefillProductTable bgTrapAutoRefillProductTable = BgTable.instance.bgTrapAutoRefillProductTable[inboxItemTrapAutoRefill.tid];
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						// Two nested formats: the product's inboxName receives its term, and that
						// result becomes {0} of the item message.
						text = string.Format(inboxItem.message, string.Format(bgTrapAutoRefillProductTable.inboxName, bgTrapAutoRefillProductTable.term));
					}
					break;
				}
				case InboxItemType.CHANGE_NICK:
				{
					InboxItemChangeNickname inboxItemChangeNickname = inboxItem as InboxItemChangeNickname;
					if (inboxItemChangeNickname == null)
					{
						return false;
					}
					if (!ShopTable.instance.changeNicknameTables.ContainsKey(inboxItemChangeNickname.tid))
					{
						return false;
					}
					RenriVo.Base.ChangeNicknameTable changeNicknameTable = ShopTable.instance.changeNicknameTables[inboxItemChangeNickname.tid];
					inboxItemTexture.mainTexture = changeNicknameTable.thumbnail;
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, changeNicknameTable.name);
					}
					break;
				}
				case InboxItemType.WING:
				{
					InboxItemWing inboxItemWing = inboxItem as InboxItemWing;
					// No null check follows the cast. A mismatched class throws here instead of
					// returning false.
					if (!HeroTable.instance.heroEquipmentProductTables.ContainsKey(inboxItemWing.tid))
					{
						return false;
					}
					SetEquipmentThumbnail(inboxItemWing.tid);
					HeroEquipmentProductTable wingProductTable = HeroTable.instance.GetHeroEquipmentProductTable(inboxItemWing.tid);
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, wingProductTable.inboxName);
					}
					break;
				}
				case InboxItemType.WING_VOUCHER:
				{
					InboxItemWingVoucher inboxItemWingVoucher = inboxItem as InboxItemWingVoucher;
					if (inboxItemWingVoucher == null)
					{
						return false;
					}
					if (!HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(inboxItemWingVoucher.tid))
					{
						return false;
					}
					SetEquipmentVoucherThumbnail(inboxItemWingVoucher.tid);
					HeroEquipmentVoucherTable wingVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(inboxItemWingVoucher.tid);
					if (inboxItem.hasCustomMessage)
					{
						text = inboxItem.message;
					}
					else
					{
						text = string.Format(inboxItem.message, wingVoucherTable.inboxName);
					}
					break;
				}
				case InboxItemType.EMBLEM:
				{
					InboxItemEmblem inboxItemEmblem = inboxItem as InboxItemEmblem;
					if (inboxItemEmblem == null)
					{
						return false;
					}
					EmblemTable emblemTable = HeroTable.instance.GetEmblemTable(inboxItemEmblem.tid);
					if (emblemTable != null)
					{
						inboxItemTexture.mainTexture = emblemTable.thumbnailTexture;
					}
					// The texture is assigned before this check, so a missing table returns false
					// without touching the icon. A found table sets it first.
					if (emblemTable == null)
					{
						return false;
					}
					inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if (inboxItem.hasCustomMessage)
					{
						// Both branches format the same way: the emblem's inboxName first, then
						// the count into the result's remaining {0}.
						text = string.Format(inboxItem.message, emblemTable.inboxName);
						text = string.Format(text, inboxItemEmblem.count);
					}
					else
					{
						text = string.Format(inboxItem.message, emblemTable.inboxName);
						text = string.Format(text, inboxItemEmblem.count);
					}
					break;
				}
				case InboxItemType.NONE:
					break;
				}
				// Shared tail for every type branch that did not return false.
				nameLabel.text = inboxItem.title;
				descLabel.text = text;
				cachedInboxItem = inboxItem;
				_expirationTime = inboxItem.expirationTime;
				// An expired item gets the expired label and a disabled button. A future expiry
				// leaves timeLabel for Update to fill on its next frame.
				if (inboxItem.IsExpired())
				{
					inboxReceiveButton.isEnabled = false;
					timeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InboxWindow_ExpiredItem);
				}
				// A non-positive expirationTime means no expiry. This check runs after the expired
				// check, so it overrides that label and re-enables the button if both conditions
				// hold.
				if (inboxItem.expirationTime <= 0L)
				{
					timeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InboxWindow_InfiniteItem);
					inboxReceiveButton.isEnabled = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Sets the icon and picks a background sprite from the equipment grade. BAD, unknown and
		/// other grades all use the Bad sprite. An unknown id returns without changing either.
		/// </summary>
		private void SetEquipmentThumbnail(string rewardItemProductTableId)
		{
			if (!HeroTable.instance.heroEquipmentProductTables.ContainsKey(rewardItemProductTableId))
			{
				return;
			}
			HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.heroEquipmentProductTables[rewardItemProductTableId];
			inboxItemTexture.mainTexture = heroEquipmentProductTable.thumbnail;
			switch (heroEquipmentProductTable.grade)
			{
			case HeroEquipmentData.EquipmentGrade.BAD:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
				break;
			case HeroEquipmentData.EquipmentGrade.GOOD:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Good";
				break;
			case HeroEquipmentData.EquipmentGrade.BEST:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Best";
				break;
			default:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
				break;
			}
		}

		/// <summary>
		/// Same mapping as SetEquipmentThumbnail, but it reads the voucher table and its
		/// equipmentGrade.
		/// </summary>
		private void SetEquipmentVoucherThumbnail(string rewardItemProductTableId)
		{
			if (!HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(rewardItemProductTableId))
			{
				return;
			}
			HeroEquipmentVoucherTable heroEquipmentVoucherTable = HeroTable.instance.heroEquipmentVoucherTables[rewardItemProductTableId];
			inboxItemTexture.mainTexture = heroEquipmentVoucherTable.thumbnail;
			switch (heroEquipmentVoucherTable.equipmentGrade)
			{
			case HeroEquipmentData.EquipmentGrade.BAD:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
				break;
			case HeroEquipmentData.EquipmentGrade.GOOD:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Good";
				break;
			case HeroEquipmentData.EquipmentGrade.BEST:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Best";
				break;
			default:
				inboxItemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
				break;
			}
		}

		/// <summary>
		/// Decides whether this row warrants the monthly card repurchase prompt. The result is true
		/// only if every check passes: the title contains the localized monthly card title, and a
		/// repurchase event exists and is not stopped. The player's monthly card must also still
		/// have time left, and the server time must have reached the event's prePeriodLong.
		/// </summary>
		private bool ShowMonthlyCardPopup()
		{
			MonthlyCardRepurchase monthlyCardRepurchase = null;
			// Scans every event shop product. If more than one MonthlyCardRepurchase is present,
			// the last one enumerated wins.
			using (Dictionary<string, BaseEvent>.Enumerator enumerator = EventManager.instance.eventShopProducts.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, BaseEvent> current = enumerator.Current;
					if (current.Value is MonthlyCardRepurchase)
					{
						monthlyCardRepurchase = (current.Value as MonthlyCardRepurchase);
					}
				}
			}
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime);
			return _inboxItem.title.Contains(LocalizationTable.instance.GetString(LocalizationType.InboxWindow_MonthlyCardTitle)) && monthlyCardRepurchase != null && !monthlyCardRepurchase.stopPurchase && remainingTime > 0L && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() >= monthlyCardRepurchase.prePeriodLong;
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickReceiveButton()
		{
			// Guards against clicks arriving while the button is disabled, for an expired item or
			// during a pending receive.
			if (!inboxReceiveButton.isEnabled)
			{
				return;
			}
			// Disabled before handing off to the window, so repeated taps cannot start a second
			// receive while the first is pending.
			inboxReceiveButton.isEnabled = false;
			InboxWindow window = WindowManager.instance.GetWindow<InboxWindow>();
			// Passes this row, which gives access to cachedInboxItem, together with the callback
			// that re-enables the button when the window reports completion.
			window.OnClickReceiveButton(this, OnClickReceiveButtonComplete);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickReceiveButtonComplete()
		{
			// Enables the button regardless of the item's state. If the item has expired by then,
			// the next Update disables it again.
			inboxReceiveButton.isEnabled = true;
		}

		/// <summary>
		/// Runs every frame. An expired item is relabeled and disabled on each frame. A non-expired
		/// item with a positive expiry gets a fresh countdown. A non-positive expiry leaves the
		/// "infinite" text that Init wrote.
		/// </summary>
		private void Update()
		{
			if (_inboxItem == null)
			{
				return;
			}
			// Checked first, so the countdown branch never runs for an item that reports expired.
			if (_inboxItem.IsExpired())
			{
				timeLabel.text = LocalizationTable.instance.GetString(LocalizationType.InboxWindow_ExpiredItem);
				inboxReceiveButton.isEnabled = false;
			}
			else if (_inboxItem.expirationTime > 0L)
			{
				// Remaining time is the cached expiry minus the current server timestamp. Example:
				// an expiry of 5000 and a current timestamp of 4200 give 800, which is then turned
				// into a short localized string.
				long remainingTime = _expirationTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				timeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.InboxWindow_TimeLeft), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false));
			}
		}
	}
}
