/*
 * Displays and runs an upgrade for several selected buildings at once. Init reads the upgradable
 * selection from the current controller's multi-select group and shows the building count and
 * total price. The isUpgradeOnly flag picks between a discounted resource price and a gem price to
 * upgrade and finish at once. OnClickUpgradeButton re-fetches the selection, re-checks it, and
 * either sends one guild request with every id or one action-log request per building, then closes
 * the window and leaves multi-select mode. ResponseGuildBuildingUpgrade applies the guild reply to
 * local buildings, and it reads the same _initArg that Init stored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player.Bg;
using Player.Bg.Interface;

public class MultiBgUpgradeWindow : BgUpgradeWindow
{
	/// <summary>
	/// Its text as authored in the scene is used as a format string, where {0} becomes the number
	/// of selected buildings.
	/// </summary>
	public UILabel labelCount;

	/// <summary>
	/// Captured only on the first Init, because labelCount.text is overwritten with the formatted
	/// count; re-reading it later would lose the placeholder.
	/// </summary>
	private string formatLabelCount;

	/// <summary>
	/// Latest IsUpgradeAllowed result: Init uses it only to show the town-hall warning, and each
	/// click replaces it.
	/// </summary>
	private BgMultiSelectableObject.UpgradeResultInfo multiUpgradeResult;

	/// <summary>
	/// Replaced in Init by the window argument; its isUpgradeOnly flag chooses between a plain
	/// upgrade paid in a resource and an upgrade-and-finish paid in gems.
	/// </summary>
	private InitArgument _initArg = new InitArgument();

	public override void Init (object windowInitArg)
	{
		base.Init (windowInitArg);

		// The click handler and the guild response both read isUpgradeOnly from this value, so
		// Init must run before either.
		_initArg = windowInitArg as InitArgument;

		if (String.IsNullOrEmpty (formatLabelCount))
		{
			formatLabelCount = labelCount.text;
		}

		// The selection is fetched fresh here; its list size feeds the count label and its first
		// element feeds the town-hall message below.
		BgMultiSelectableObject.MultiSelectionResourceInfo resourceInfo = Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList();

		labelCount.text = string.Format(formatLabelCount, resourceInfo.bgObjectList.Count);

		// Upgrade-only price is the selection's costValue after the event discount, drawn in red
		// when it exceeds what the player holds. For example, a discounted price of 900 against
		// 800 gold turns the label red.
		if (_initArg.isUpgradeOnly) {
			if (resourceInfo.costType == NguiController.CostType.GOLD) {
				_upgradePrice = EventManager.instance.CalcDiscountedValue (resourceInfo.costValue,_discountRate);
				upgradeCost.color = _upgradePrice <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold ? Color.white : Color.red;
				upgradeCost.text = _upgradePrice.ToString ();
				upgradeCostType.spriteName = "CommonIcon_Resource_Gold";
			} else if ( resourceInfo.costType == NguiController.CostType.NECTAR )
			{
				_upgradePrice = EventManager.instance.CalcDiscountedValue(resourceInfo.costValue,_discountRate);
				upgradeCost.color = _upgradePrice <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.white : Color.red;
				upgradeCost.text = _upgradePrice.ToString();
				upgradeCostType.spriteName = "CommonIcon_Resource_Nectar";
			}else if ( resourceInfo.costType == NguiController.CostType.STAR )
			{
				_upgradePrice = EventManager.instance.CalcDiscountedValue(resourceInfo.costValue,_discountRate);
				// Star costs are checked against the guild's star total, not the player's own
				// data.
				upgradeCost.color = _upgradePrice <= Main.instance.guildDataManager.myGuildData.guildStar ? Color.white : Color.red;
				upgradeCost.text = _upgradePrice.ToString();
				upgradeCostType.spriteName = "CommonIcon_Resource_Medal3";
			}else{
			}
		} else {
			// Upgrade-and-finish price comes from GetUpgradeAndFinishCost over the whole
			// selection, with no event discount, and is always compared with the player's gems.
			_upgradePrice = Main.instance.myPlayerDataManager.playerData.bgData.GetUpgradeAndFinishCost(resourceInfo);
			upgradeCost.text = _upgradePrice.ToString ();
			upgradeCost.color = _upgradePrice <= Main.instance.myPlayerDataManager.playerData.basicData.gem ? Color.white : Color.red;
			upgradeCostType.spriteName = "CommonIcon_Resource_Gem";
		}

		// This check here only drives the warning panel; the click handler runs it again before
		// acting.
		multiUpgradeResult = Main.instance.currentController.multiSelectableObjectGroup.IsUpgradeAllowed(resourceInfo, _initArg.isUpgradeOnly);
		// Only a town-hall level shortfall opens this panel; resource and builder shortfalls are
		// reported when the button is clicked.
		cannotUpgradeGo.SetActive(multiUpgradeResult.type == UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL);
		if (cannotUpgradeGo.activeSelf)
		{
			string formatString = string.Empty;
			// Guild and guild-fort modes show the guild-town-level text; every other mode shows
			// the town-hall text.
			if ((Main.instance.gameMode == Main.GameModeType.GUILD) || (Main.instance.gameMode == Main.GameModeType.GUILD_FORT))
				formatString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_NeedGuildTownLevel);
			else
				formatString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_NeedTownHall);

			// The required level is taken from the next upgrade table of the first selected
			// building only.
			cannotUpgradeLabel.text = string.Format(formatString, Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(resourceInfo.bgObjectList[0].bgProductTable).townhallLevel);
		}
	}

	protected override void OnClickUpgradeButton()
	{
		// Selection and permission are re-evaluated on every click, since resources or builders
		// may have changed since Init. Popups also pass this method back as their retry callback,
		// so each retry repeats the whole check.
		BgMultiSelectableObject.MultiSelectionResourceInfo resourceInfo = Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList();

		multiUpgradeResult = Main.instance.currentController.multiSelectableObjectGroup.IsUpgradeAllowed(resourceInfo, _initArg.isUpgradeOnly);

		switch (multiUpgradeResult.type)
		{
		case UpgradeResultType.SUCCESS:
			if ((Main.instance.gameMode == Main.GameModeType.GUILD) || (Main.instance.gameMode == Main.GameModeType.GUILD_FORT))
			{
				// In guild modes, all building ids go in one request together with the town type
				// and the mode flag; the result arrives in ResponseGuildBuildingUpgrade.
				List<string> _idList = new List<string>();
				for (int i = 0; i < resourceInfo.bgObjectList.Count; i++)
				{
					_idList.Add(resourceInfo.bgObjectList[i].id);
				}

				NetworkManager.instance.RequestGuildBuildingMultiUpgrade(_idList, new JWWW.DelegateCallbackDictionary(ResponseGuildBuildingUpgrade),Main.instance.guildController.townType,_initArg.isUpgradeOnly);
			}
			else
			{
			
				// Outside guild modes, one action-log request is sent per building.
				foreach (BgObject bgObject in resourceInfo.bgObjectList)
				{
					// The event id list is rebuilt for each building with the same content. It is
					// sent only for upgrade-and-finish, and as null when no events exist.
					List<string> idList = new List<string>();
					for (int i=0; i<_eventList.Count; i++)
					{
						idList.Add(_eventList[i].eventId);
					}

					if(_initArg.isUpgradeOnly){
						// Upgrade-only requests carry the discount event id when one exists, and
						// no event list.
						NetworkManager.instance.RequestBuildingActionLog(bgObject, ActionLogType.BUILDING_UPGRADE,discountEvent!=null?discountEvent.id:null,null);
					}
					else
					{
						// The per-building gem cost here is used only for the tracking call below.
						int cost = bgObject.bgData.GetUpgradeAndFinishCost(resourceInfo);
						NetworkManager.instance.RequestBuildingActionLog(bgObject, ActionLogType.BUILDING_UPGRADE_AND_FINISH,null,idList.Count>0?idList:null);
						FiveRocksManager.instance.TrackMultiBulidingUpgradeAndFinish(cost);
					}
				}
			}

			// The window closes and multi-select mode ends straight after the requests are sent,
			// without waiting for any response.
			WindowManager.instance.PopWindow();
			Main.instance.currentController.QuitSelectMultiMoveMode();
			break;
		case UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL:
			// The town-hall level for the message comes from the permission result, not from the
			// selection.
			int maxTownHallLv = multiUpgradeResult.townhallLevel;
			
			NguiController.instance.SystemMessage(
				string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UpgradeTownhall), maxTownHallLv), 
				5.0f);
			
			break;
		case UpgradeResultType.INSUFFICIENT_BUILDERS:
			// The builder popup gets this method as its callback, so the full check runs again
			// after the popup.
			PopupHelper.instance.NeedBuilderPopup(OnClickUpgradeButton);
			break;
		case UpgradeResultType.INSUFFICIENT_RESOURCE:
			// neededCost uses the same discount as the price shown in Init.
			int neededCost = EventManager.instance.CalcDiscountedValue(resourceInfo.costValue,_discountRate);
			int currentResourceAmount = 0;

			// The upgrade-only and upgrade-and-finish branches repeat the same resource checks;
			// only upgrade-only treats a GEM cost type on its own, sending the player to the gem
			// popup.
			if (_initArg.isUpgradeOnly){
				if ( resourceInfo.costType == NguiController.CostType.GEM )
				{
					PopupHelper.instance.NeedGemPopup();
				}
				else
				{
					if ( resourceInfo.costType == NguiController.CostType.GOLD )
					{
						currentResourceAmount = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
						// A cost above current storage capacity cannot be met just by gathering
						// more. It shows the "2" message when it also exceeds the table's maximum
						// storage. For example, with capacity 5000 and a table maximum of 8000, a
						// cost of 6000 shows NotEnoughGold, while 9000 shows NotEnoughGold2.
						if (neededCost > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity )
						{
							if (neededCost > BgTable.instance.goldStorageMax )
							{
								NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold2), 
								5.0f);
							}
							else
							{
								NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold), 
								5.0f);
							}
							
							
							// This break leaves the switch case, so the resource purchase popup
							// below is skipped.
							break;
						}
					}
					else if ( resourceInfo.costType == NguiController.CostType.NECTAR )
					{
						currentResourceAmount = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
						if (neededCost > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity )
						{
							if (neededCost > BgTable.instance.nectarStorageMax )
							{
								NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar2),5.0f);
							}
							else
							{
								NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar),5.0f);
							}
							
							
							break;
						}
					}
					else if ( resourceInfo.costType == NguiController.CostType.STAR)
					{
						currentResourceAmount = Main.instance.guildDataManager.myGuildData.guildStar;
						if (neededCost > Main.instance.guildDataManager.myGuildData.guildStarCapacity )
						{
							if (neededCost > BgTable.instance.starStorageMax )
							{
								NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughStar2),5.0f);
							}
							else
							{
								NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughStar),5.0f);
							}
							
							
							break;
						}
					}
					
					
					// The popup offers the shortfall: a cost of 1200 with 1000 held asks for 200.
					// For cost types other than gold, nectar or star, currentResourceAmount stays
					// 0 and the full cost is requested.
					PopupHelper.instance.NeedResourcePopup (neededCost - currentResourceAmount,resourceInfo.costType, OnClickUpgradeButton);
					
				}

			} else
			{
				// In upgrade-and-finish mode a GEM cost type has no branch of its own and goes
				// straight to the resource popup.
				if ( resourceInfo.costType == NguiController.CostType.GOLD )
				{
					currentResourceAmount = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
					if (neededCost > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity )
					{
						if (neededCost > BgTable.instance.goldStorageMax )
						{
							NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold2), 
								5.0f);
						}
						else
						{
							NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold), 
								5.0f);
						}

						
						// Leaves the switch case without the purchase popup, as in the
						// upgrade-only branch.
						break;
					}
				}
				else if ( resourceInfo.costType == NguiController.CostType.NECTAR )
				{
					currentResourceAmount = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
					if (neededCost > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity )
					{
						if (neededCost > BgTable.instance.nectarStorageMax )
						{
							NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar2),5.0f);
						}
						else
						{
							NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar),5.0f);
						}

						
						break;
					}
				}
				else if ( resourceInfo.costType == NguiController.CostType.STAR)
				{
					currentResourceAmount = Main.instance.guildDataManager.myGuildData.guildStar;
					if (neededCost > Main.instance.guildDataManager.myGuildData.guildStarCapacity )
					{
						if (neededCost > BgTable.instance.starStorageMax )
						{
							NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughStar2),5.0f);
						}
						else
						{
							NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (
								LocalizationSystem.LocalizationType.SystemMessage_NotEnoughStar),5.0f);
						}

						
						break;
					}
				}
				
				
				// Same shortfall popup as the upgrade-only branch, with this method as the retry
				// callback.
				PopupHelper.instance.NeedResourcePopup (neededCost - currentResourceAmount,resourceInfo.costType, OnClickUpgradeButton);
			}

			break;
		// FAILED and unlisted results do nothing, and the window stays open.
		case UpgradeResultType.FAILED:

			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Callback for the guild multi-upgrade request.
	/// </summary>
	void ResponseGuildBuildingUpgrade(ServerErrorType errorType, Dictionary<string, object> data)
	{
		// On a server error only the error message is shown, and no building changes locally.
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}
		if( data == null )
		{
			return;
		}
		// Each bg_list entry names one building by bg_uid; entries that lack it or have no local
		// building are skipped.
		if(data.ContainsKey("bg_list"))
		{
			List<object> bgList = data["bg_list"] as List<object>;
			
			if (bgList != null)
			{
				foreach (Dictionary<string, object> bgDic in bgList)
				{
					if (bgDic.ContainsKey("bg_uid"))
					{
						string guid = bgDic.GetString("bg_uid");
						BgObject bgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(guid);
					
						if (bgObject != null)
						{
							bool isInstant = false;
							// is_instant is read from the top-level reply, so it applies to every
							// listed building alike.
							if (data.ContainsKey("is_instant"))
								isInstant = data.GetBool("is_instant");

							if (isInstant)
							{
								// For an instant upgrade, each building's gem cost is deducted
								// locally. Upgrade and FinishUpgradeNow run only when UseGem
								// returns true, so a failed deduction leaves that building
								// unchanged.
								if (Main.instance.myPlayerDataManager.playerData.UseGem(bgObject.bgData.GetUpgradeAndFinishCost(bgObject)))
								{
									((Player.Bg.Interface.IBgUpgradable)bgObject).Upgrade(0,_initArg.isUpgradeOnly);
									((Player.Bg.Interface.IBgUpgradable)bgObject).FinishUpgradeNow(_initArg.isUpgradeOnly);
								}
							}
							else
							{
								// Non-instant upgrades start at the server-given start time; an
								// entry without upgrade_start_time is left untouched.
								if(bgDic.ContainsKey("upgrade_start_time"))
								{
									long startTime = bgDic.GetLong("upgrade_start_time");
									
									((Player.Bg.Interface.IBgUpgradable)bgObject).Upgrade(startTime,_initArg.isUpgradeOnly);
								}
							}

							
						}
					}
				}
			}
		}
	}
}
