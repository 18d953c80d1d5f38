/*
 * Shows the price and eligibility of upgrading every building in the current multi-selection at
 * once, then sends the upgrade and applies a guild reply. Init reads the upgradable selection from
 * the current controller's multiSelectableObjectGroup, fills the count and price labels, and shows
 * a warning when IsUpgradeAllowed reports INSUFFICIENT_TOWNHALL_LEVEL. OnClickUpgradeButton reads
 * and checks the selection again at click time. On success it sends a guild request or an
 * action-log request, depending on game mode, then closes the window. Shortage branches pass
 * OnClickUpgradeButton to a popup as the retry callback, so the whole check runs again after the
 * player tops up.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenriVo.Controller;
using LocalizationSystem;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using Player;
using Player.Boosting;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Windows
{
	public class MultiBgUpgradeWindow : BgUpgradeWindow
	{
		/// <summary>
		/// Its text as set up in the scene serves as a format string, and the number of selected
		/// buildings is formatted into it.
		/// </summary>
		public UILabel labelCount;

		/// <summary>
		/// Replaced in Init. isUpgradeOnly chooses between two modes: paying the selection's own
		/// discounted cost (true), or paying gems to upgrade and finish at once (false).
		/// </summary>
		private BgUpgradeWindow.InitArgument _initArg = new BgUpgradeWindow.InitArgument();
		/// <summary>
		/// Taken from labelCount only on the first Init, because on later Inits the label already
		/// holds a formatted count instead of the template.
		/// </summary>
		private string formatLabelCount;
		/// <summary>
		/// Latest IsUpgradeAllowed result. Init uses it for the warning, and OnClickUpgradeButton
		/// refreshes it before acting.
		/// </summary>
		private Player.Bg.BgMultiSelectableObject.UpgradeResultInfo multiUpgradeResult;

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			_initArg = windowInitArg as BgUpgradeWindow.InitArgument;

			if (string.IsNullOrEmpty(this.formatLabelCount))
				this.formatLabelCount = this.labelCount.text;

			// Only upgradable objects come back, together with the cost type and cost value used
			// for pricing below.
			Player.Bg.BgMultiSelectableObject.MultiSelectionResourceInfo selectedObject =
				Controller.Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList
					();

			this.labelCount.text = string.Format (this.formatLabelCount, selectedObject.bgObjectList.Count);
		

			// Upgrade-only pricing applies the window's discount rate and compares the price with
			// the matching balance: gold and nectar from the player's bg data, star from the guild
			// data. For example, a price of 1500 against 1200 gold turns the label red.
			if (_initArg.isUpgradeOnly)
			{
				if (selectedObject.costType == NguiController.CostType.GOLD)
				{
					this._upgradePrice = EventManager.instance.CalcDiscountedValue(selectedObject.costValue, this._discountRate);

					this.upgradeCost.color =
						this._upgradePrice <= Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold ?
							Color.white : Color.red;

					this.upgradeCost.text = _upgradePrice.ToString();
					this.upgradeCostType.spriteName = "CommonIcon_Resource_Gold";
				}
				else if(selectedObject.costType == NguiController.CostType.NECTAR)
				{
					this._upgradePrice = EventManager.instance.CalcDiscountedValue(selectedObject.costValue, this._discountRate);
					
					this.upgradeCost.color =
						this._upgradePrice <= Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ?
							Color.white : Color.red;

					this.upgradeCost.text = this._upgradePrice.ToString();
					this.upgradeCostType.spriteName = "CommonIcon_Resource_Nectar";
				}
				else if(selectedObject.costType == NguiController.CostType.STAR)
				{
					this._upgradePrice = EventManager.instance.CalcDiscountedValue(selectedObject.costValue, this._discountRate);

					this.upgradeCost.color =
						this._upgradePrice <= Controller.Main.instance.guildDataManager.myGuildData.guildStar? Color.white:Color.red;
					this.upgradeCost.text = _upgradePrice.ToString();
					this.upgradeCostType.spriteName = "CommonIcon_Resource_Medal3";
				}
				else 
				{}
			}
			else
			{
				// Upgrade-and-finish pricing is always in gems, is computed over the whole
				// selection list, and applies no discount rate here.
				this._upgradePrice =
					Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetUpgradeAndFinishCost (
						selectedObject.costType, selectedObject.bgObjectList);

				this.upgradeCost.text = this._upgradePrice.ToString();
				this.upgradeCost.color =
					this._upgradePrice <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem ?
					Color.white : Color.red;

				this.upgradeCostType.spriteName = "CommonIcon_Resource_Gem";
			}

			// The same isUpgradeOnly flag is passed so that the check matches the pricing mode
			// shown above.
			this.multiUpgradeResult =
				Controller.Main.instance.currentController.multiSelectableObjectGroup.IsUpgradeAllowed (
					selectedObject, isUpgradeOnly : this._initArg.isUpgradeOnly);

			// The warning is shown only for a town-level failure; other failures leave it hidden.
			this.cannotUpgradeGo.SetActive(
				this.multiUpgradeResult.type == Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL);

			if(this.cannotUpgradeGo.activeSelf)
			{
				string str = string.Empty;

				// Guild and guild-fort modes use the guild town message; every other mode uses the
				// town hall message.
				if (Controller.Main.instance.gameMode == Main.GameModeType.GUILD ||
						Controller.Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
				{
					str = LocalizationTable.instance.GetString (LocalizationType.UpgradeWindow_NeedGuildTownLevel);
				}

				else
				{
					str = LocalizationTable.instance.GetString (LocalizationType.UpgradeWindow_NeedTownHall);
				}


				// This indexes the first selected building, so it relies on the selection being
				// non-empty. The townhallLevel of that building's next upgrade table fills the
				// message.
				this.cannotUpgradeLabel.text = 
					string.Format (str,
						Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable (
							selectedObject.bgObjectList[0].bgProductTable).townhallLevel);
			}
		}

		/// <summary>
		/// Acts on a fresh IsUpgradeAllowed result instead of the one from Init, so a retry from a
		/// shortage popup sees the updated balances.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		protected override void OnClickUpgradeButton()
		{
			Player.Bg.BgMultiSelectableObject.MultiSelectionResourceInfo selectedObject =
				Controller.Main.instance.currentController.multiSelectableObjectGroup.GetUpgradableObjectList
					();

			this.multiUpgradeResult =
				Controller.Main.instance.currentController.multiSelectableObjectGroup.IsUpgradeAllowed (
					selectedObject, isUpgradeOnly : this._initArg.isUpgradeOnly);

			switch (this.multiUpgradeResult.type)
			{
				case Player.Bg.Interface.UpgradeResultType.SUCCESS:
					if (Controller.Main.instance.gameMode == Main.GameModeType.GUILD ||
					    Controller.Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
					{
						// Guild buildings are sent by id. ResponseGuildBuildingUpgrade applies the
						// reply when it arrives.
						List<string> bgIdList = new List<string>();

						for(int i = 0; i < selectedObject.bgObjectList.Count; i++)
							bgIdList.Add(selectedObject.bgObjectList[i].id);

						NetworkManager.instance.RequestGuildBuildingMultiUpgrade(bgIdList,
							ResponseGuildBuildingUpgrade,
							Controller.Main.instance.guildController.townType,
							isUpgradeOnly: this._initArg.isUpgradeOnly);
					}
					else
					{
						// These hold, per building type, the number selected, the finish cost of
						// the first one seen, and its table level minus one. They feed one
						// analytics call per type.
						Dictionary<Player.Bg.BgType, int> bgTypeCount = new Dictionary<Player.Bg.BgType, int>();
						Dictionary<Player.Bg.BgType, int> finishCostList = new Dictionary<Player.Bg.BgType, int>();
						Dictionary<Player.Bg.BgType, int> levelList = new Dictionary<Player.Bg.BgType, int> ();

						// Event ids from _eventList are collected here. They are sent only in
						// upgrade-and-finish mode, and only when the list is non-empty.
						List<string> eventList = new List<string>();
						foreach (Player.Bg.BgObject selectObj in selectedObject.bgObjectList)
						{
							for(int i = 0; i < this._eventList.Count; i++)
								eventList.Add(this._eventList[i].eventId);

							// Statistics are gathered only in upgrade-and-finish mode, so in
							// upgrade-only mode the tracking loop below has nothing to report.
							if(!this._initArg.isUpgradeOnly)
							{
								int finishCost =
									selectObj.bgData.GetUpgradeAndFinishCost (
										selectedObject.costType, 
										selectedObject.bgObjectList);

								if(bgTypeCount.ContainsKey(selectObj.bgType))
								{
									bgTypeCount[selectObj.bgType]++;
								}
								else
								{
									bgTypeCount.Add(selectObj.bgType, 1);
								}

								// Only the first building of each type sets the cost and level;
								// later ones of that type only raise the count. For example, two
								// walls and one tower give wall=2 and tower=1.
								if(!finishCostList.ContainsKey(selectObj.bgType))
								{
									finishCostList.Add(selectObj.bgType, finishCost);
								}

								if(!levelList.ContainsKey(selectObj.bgType))
								{
									levelList.Add(selectObj.bgType, selectObj.bgProductTable.level - 1);
								}
							}
						}

						if(this._initArg.isUpgradeOnly)
						{
							// Logged as BUILDING_FREE_UPGRADE whenever the discount rate is above
							// 0, otherwise as BUILDING_UPGRADE. The discount event's id is
							// attached when there is one.
							NetworkManager.instance.RequestBuildingMultiUpgradeActionLog (selectedObject.bgObjectList, 
								this._discountRate > 0 ? ActionLogType.BUILDING_FREE_UPGRADE : ActionLogType.BUILDING_UPGRADE,
								eventId: this.discountEvent != null ? this.discountEvent.id : null,
								eventIdList: null, 
								boostingCouponType: BoostingCouponType.NONE);
						}
						else
						{
							NetworkManager.instance.RequestBuildingMultiUpgradeActionLog (selectedObject.bgObjectList, 
								ActionLogType.BUILDING_UPGRADE_AND_FINISH,
								eventId: null,
								eventIdList: eventList.Count > 0 ? eventList : null,
								boostingCouponType: BoostingCouponType.NONE);
						}

						foreach(var item in bgTypeCount)
						{
							Player.Bg.BgType type = item.Key;
							int value = item.Value;

							FiveRocksManager.instance.TrackBulidingUpgradeAndFinish (type, 
								finishCostList[type], 
								levelList[type], 
								Controller.Main.instance.myPlayerDataManager.playerData.basicData.level, 
								value);
						}

						bgTypeCount.Clear();
						finishCostList.Clear();
						levelList.Clear();
					}

					// Both branches close the window and leave multi-move mode right after
					// sending, without waiting for the server reply. The bg menu is kept open.
					WindowManager.instance.PopWindow();
					Controller.Main.instance.currentController.QuitSelectMultiMoveMode (isCloseBgMenu: false);
					break;

				case Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL:
					
					// The required level comes from the fresh check result, not from the building
					// table used in Init.
					int requireLv = this.multiUpgradeResult.townhallLevel;
					NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UpgradeTownhall), requireLv), 5f);

					break;

				case Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_BUILDERS:

					// Passing this method as the callback makes the click run again once a builder
					// is available.
					PopupHelper.instance.NeedBuilderPopup(this.OnClickUpgradeButton);

					break;

				case Player.Bg.Interface.UpgradeResultType.INSUFFICIENT_RESOURCE:
					// The discount is applied to the selection cost in both modes before the
					// shortage is measured.
					int costValue =
						EventManager.instance.CalcDiscountedValue(
							selectedObject.costValue, this._discountRate);

					int playerOwnedResource = 0;

					// In upgrade-and-finish mode, gold and nectar are still judged against the
					// discounted selection cost. Above the table's storage max gives the "2"
					// message, and above the player's capacity gives the plain one. Otherwise the
					// shortfall goes to a gem popup; for example, cost 1200, 900 gold, capacity
					// 2000 and max 5000 give requireGem 300.
					if(!this._initArg.isUpgradeOnly)
					{
						if (selectedObject.costType == NguiController.CostType.GOLD)
						{
							if (costValue > Player.Bg.BgTable.instance.goldStorageMax)
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold2), 5f);
							}
							else if (costValue > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);
							}
							else
							{
								int requireGem = costValue - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
								PopupHelper.instance.NeedGemPopup(requireGem, NguiController.CostType.GOLD, this.OnClickUpgradeButton);
							}

							// This break leaves the whole switch, so the gem-count code after the
							// gold and nectar branches runs only for other cost types.
							break;
						}
						else if (selectedObject.costType == NguiController.CostType.NECTAR)
						{
							if (costValue > Player.Bg.BgTable.instance.nectarStorageMax)
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar2), 5f);
							}
							else if (costValue > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);
							}
							else
							{
								int requireGem = costValue - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
								PopupHelper.instance.NeedGemPopup(requireGem, NguiController.CostType.NECTAR, this.OnClickUpgradeButton);
							}

							break;
						}

						// For any other cost type in upgrade-and-finish mode, the gem shortfall
						// for the whole selection is passed.
						int gemCount =
							Main.instance.myPlayerDataManager.playerData.bgData.GetUpgradeAndFinishCost(
								selectedObject.costType, selectedObject.bgObjectList)
							- Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem;

						PopupHelper.instance.NeedGemPopup(
							gemCount, 
							NguiController.CostType.GEM,
							this.OnClickUpgradeButton);
					}
					else if(selectedObject.costType == NguiController.CostType.GEM)
					{
						// An upgrade-only gem cost asks for the gap between the discounted cost
						// and the player's gems.
						int requireGem = costValue - Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem;
						PopupHelper.instance.NeedGemPopup(requireGem, NguiController.CostType.GEM, this.OnClickUpgradeButton);
					}
					else 
					{
						// When the cost exceeds capacity, a storage message ends the case, and the
						// table's max picks which message. Otherwise the gap to the owned amount
						// goes to NeedResourcePopup. A cost type not listed here keeps the owned
						// amount at 0, so the full cost is requested.
						if (selectedObject.costType == NguiController.CostType.GOLD)
						{
							playerOwnedResource = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold;

							if(costValue > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
							{
								if (costValue > Player.Bg.BgTable.instance.goldStorageMax)
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold2), 5f);
								}
								else 
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);
								}
								break;
							}
						}
						else if (selectedObject.costType == NguiController.CostType.NECTAR)
						{
							playerOwnedResource = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;

							if(costValue > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
							{
								if (costValue > Player.Bg.BgTable.instance.nectarStorageMax)
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar2), 5f);
								}
								else 
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);
								}
								break;
							}
						}
						else if(selectedObject.costType == NguiController.CostType.STAR)
						{
							playerOwnedResource = Controller.Main.instance.guildDataManager.myGuildData.guildStar;

							if(costValue > Controller.Main.instance.guildDataManager.myGuildData.guildStarCapacity)
							{
								if (costValue > Player.Bg.BgTable.instance.starStorageMax)
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughStar2), 5f);
								}
								else 
								{
									NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughStar), 5f);
								}
								break;
							}
						}

						PopupHelper.instance.NeedResourcePopup(costValue - playerOwnedResource, selectedObject.costType, this.OnClickUpgradeButton);

					}
					break;

				// FAILED and any unlisted result leave the window open and show nothing.
				case Player.Bg.Interface.UpgradeResultType.FAILED:
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Callback for the guild multi-upgrade request. Errors are shown as a system message and
		/// nothing is changed locally.
		/// </summary>
		void ResponseGuildBuildingUpgrade(RenriVo.AssistantSystem.J.JWWW.ServerErrorType errorType, Dictionary<string, object> data)
		{
			if(errorType != RenriVo.AssistantSystem.J.JWWW.ServerErrorType.NONE)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
				return;
			}

			if (data == null)
				return;

			// Each bg_list entry is matched to a local building by bg_uid. Unknown ids and entries
			// without bg_uid are skipped.
			if(data.ContainsKey("bg_list"))
			{
				List<object> datalist = data["bg_list"] as List<object>;
				foreach (Dictionary<string, object> responseData in datalist)
				{
					if (responseData.ContainsKey("bg_uid"))
					{
						string bgUid = responseData.GetString("bg_uid");
						Player.Bg.BgObject buildingObj = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(bgUid);
						if (buildingObj != null)
						{
							bool isInstant = false;

							// is_instant is read from the top level of the reply, so it applies to
							// every listed building alike.
							if (data.ContainsKey("is_instant"))
							{
								isInstant = data.GetBool("is_instant");
							}

							// An instant upgrade starts with time 0 and is finished at once.
							// Otherwise the building starts at the server's upgrade_start_time,
							// and entries without that key are left unchanged.
							if (isInstant)
							{
								(buildingObj as Player.Bg.Interface.IBgUpgradable).Upgrade(0, isUpgradeOnly : _initArg.isUpgradeOnly);
								(buildingObj as Player.Bg.Interface.IBgUpgradable).FinishUpgradeNow(isUpgradeOnly: _initArg.isUpgradeOnly);
							}
							else
							{
								if (responseData.ContainsKey("upgrade_start_time"))
								{
									long upgradeStartTime = responseData.GetLong("upgrade_start_time");
									(buildingObj as Player.Bg.Interface.IBgUpgradable).Upgrade(
										upgradeStartTime,
										isUpgradeOnly: _initArg.isUpgradeOnly);
								}
							}
						
						}
					}
				}
			}
		}
	}
}
