/*
 * Shows the repair window for a building that implements the repairable interface. Init reads the
 * product table the repair leads to and fills the title, time, cost, thumbnail and stat grid, and
 * flags a too-low town hall level. SetRepairGrid and SetupGuildBuffInfo fill the stat rows, each
 * measured against the highest value among tables of the same type. The repair button handler
 * checks level, builder and resource conditions again, then either opens a popup that calls it
 * back or closes the window and sends the request. In guild modes the server response starts the
 * repair timer on the matching building.
 */
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BuildingMenu;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Bg;
using Player.Bg.Interface;
using Player.Guild;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
	public class BgRepairWindow : BaseWindow
	{
		/// <summary>
		/// Display flags for the building type. SetRepairGrid sets them and SetupGuildBuffInfo
		/// reads them, so the grid must be built before the guild buff rows.
		/// </summary>
		private BgInfoTable bgInfoTable;

		/// <summary>
		/// Set only when Init receives a BgObject; the button handlers use it afterwards.
		/// </summary>
		private BgObject currentBgObject;

		public GameObject bgThumbnailParent;

		public UIGrid infoGrid;

		public GameObject hitpointsGo;

		public GameObject troopCapacityGo;

		public GameObject damageIncreaseRateGo;

		public GameObject hpIncreaseRateGo;

		public GameObject attackSpeedIncreaseRateGo;

		public GameObject moveIncreaseRateGo;

		public UILabel windowTitle;

		public UILabel repairTimeLabel;

		public UILabel repairCostLabel;

		public UISprite repairCostType;

		public GameObject cannotRepairGo;

		public UILabel cannotRepairLabel;

		/// <summary>
		/// Replaced in SetRepairGrid by the shared dictionary from BgTable, so the initial empty
		/// instance is not kept.
		/// </summary>
		private Dictionary<BgType, BgInfoTable> infoTables = new Dictionary<BgType, BgInfoTable>();

		/// <summary>
		/// Target table of the repair. When the building reports none, Init leaves every label as
		/// it was.
		/// </summary>
		private BgProductTable nextLevelProductTable;

		/// <summary>
		/// Bar maxima taken from the highest-level product table of the same building type.
		/// </summary>
		private int _maxHp;

		private int _maxCapacity;

		/// <summary>
		/// Shown cost. It stays 0 when the cost type matches none of the three handled cases.
		/// </summary>
		protected int _repairPrice;

		private int _exchangedStar;

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
			// Each guard exits silently on a non-BgObject argument, a non-repairable building, or
			// a null next table.
			if (windowInitArg is BgObject)
			{
				currentBgObject = (windowInitArg as BgObject);
				if (currentBgObject is IBgRepairable)
				{
					nextLevelProductTable = (currentBgObject as IBgRepairable).nextRepairableBgProductTable;
					if (nextLevelProductTable != null)
					{
						SetRepairGrid();
						windowTitle.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.RepairWindow_Title), nextLevelProductTable.name);
						// The table's upgrade time doubles as the repair duration; a value of zero
						// or below shows the no-time text instead of a countdown.
						long repairTime = nextLevelProductTable.upgradeTime;
						if (repairTime > 0)
						{
							repairTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(repairTime, false);
						}
						else
						{
							repairTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.ShopWindow_NoTime);
						}
						// The old thumbnail is cleared first so reopening the window does not
						// stack thumbnails.
						RenriVoUtility.DeleteChildObject(bgThumbnailParent, true);
						GameObject gameObject = UnityEngine.Object.Instantiate(nextLevelProductTable.thumbnailPrefab) as GameObject;
						// Assigning transform.parent keeps the world position, so local position
						// and scale are reset to put the prefab at the parent's origin at unit
						// size.
						gameObject.transform.parent = bgThumbnailParent.transform;
						gameObject.transform.localPosition = Vector3.zero;
						gameObject.transform.localScale = Vector3.one;
						NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg(nextLevelProductTable);
						_repairPrice = 0;
						// The label turns red when the price exceeds current holdings, e.g. a 500
						// gold price with 300 gold held. Star prices are compared with the guild's
						// stars, not the player's.
						switch (costType)
						{
						case NguiController.CostType.GOLD:
							_repairPrice = nextLevelProductTable.priceGold;
							repairCostLabel.color = ((_repairPrice <= RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold) ? Color.white : Color.red);
							repairCostType.spriteName = "CommonIcon_Resource_Gold";
							break;
						case NguiController.CostType.NECTAR:
							_repairPrice = nextLevelProductTable.priceNectar;
							repairCostLabel.color = ((_repairPrice <= RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar) ? Color.white : Color.red);
							repairCostType.spriteName = "CommonIcon_Resource_Nectar";
							break;
						case NguiController.CostType.STAR:
							_repairPrice = nextLevelProductTable.priceStar;
							repairCostLabel.color = ((_repairPrice <= RenriVo.Controller.Main.instance.guildDataManager.myGuildData.guildStar) ? Color.white : Color.red);
							repairCostType.spriteName = "CommonIcon_Resource_Medal3";
							break;
						}
						repairCostLabel.text = _repairPrice.ToString();
						// The warning object is shown only when the town hall level is below the
						// level the next table requires.
						if (currentBgObject.bgData.GetTownHallLevel() < nextLevelProductTable.townhallLevel)
						{
							cannotRepairGo.SetActive(true);
						}
						else
						{
							cannotRepairGo.SetActive(false);
						}
						// Its active state, set just above, decides whether the requirement text
						// is filled.
						if (cannotRepairGo.activeSelf)
						{
							string requirementFormat = string.Empty;
							// Both guild modes use the guild town wording; every other mode uses
							// the town hall wording.
							if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_FORT)
							{
								requirementFormat = LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_NeedGuildTownLevel);
							}
							else
							{
								requirementFormat = LocalizationTable.instance.GetString(LocalizationType.UpgradeWindow_NeedTownHall);
							}
							cannotRepairLabel.text = string.Format(requirementFormat, nextLevelProductTable.townhallLevel);
						}
					}
				}
			}
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// Copies the search list before sorting so the shared list keeps its order. After the
		/// ascending sort by level, the last entry is the top level. For example, with levels 1 to
		/// 5 and top hp 900, a next-level hp of 300 is shown as 300 of 900. It expects the building
		/// type to be a key in both tables and the list to hold at least one entry.
		/// </summary>
		private void SetRepairGrid()
		{
			infoTables = BgTable.instance.bgInfoTables;
			bgInfoTable = infoTables[nextLevelProductTable.bgType];
			List<BgProductTable> bgProductTables = new List<BgProductTable>(BgTable.instance.bgProductTablesForSearch[nextLevelProductTable.bgType]);
			bgProductTables.Sort((BgProductTable cmp1, BgProductTable cmp2) => cmp1.level.CompareTo(cmp2.level));
			_maxHp = bgProductTables[bgProductTables.Count - 1].hp;
			_maxCapacity = bgProductTables[bgProductTables.Count - 1].capacity;
			hitpointsGo.SetActive(bgInfoTable.showHitpoints);
			if (bgInfoTable.showHitpoints)
			{
				hitpointsGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelProductTable.hp, _maxHp);
			}
			troopCapacityGo.SetActive(bgInfoTable.showTroopCapacity);
			if (bgInfoTable.showTroopCapacity)
			{
				troopCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(nextLevelProductTable.capacity, _maxCapacity);
			}
			// All four buff rows are hidden first, and the null checks allow a window prefab
			// without them. SetupGuildBuffInfo turns rows back on only for buffs that apply.
			if (damageIncreaseRateGo != null)
			{
				damageIncreaseRateGo.SetActive(false);
			}
			if (attackSpeedIncreaseRateGo != null)
			{
				attackSpeedIncreaseRateGo.SetActive(false);
			}
			if (moveIncreaseRateGo != null)
			{
				moveIncreaseRateGo.SetActive(false);
			}
			if (hpIncreaseRateGo != null)
			{
				hpIncreaseRateGo.SetActive(false);
			}
			if (nextLevelProductTable.guildBufftable != null)
			{
				SetupGuildBuffInfo(nextLevelProductTable.guildBufftable);
			}
			// Asks the NGUI grid to lay out its children again, since the active states above may
			// have changed.
			infoGrid.repositionNow = true;
		}

		/// <summary>
		/// A row is shown only when the info table allows it and the buff value is positive. Its
		/// maximum is the largest value among all buff tables of the same troop type, starting from
		/// 0. For example, damages of 5, 10 and 15 with a next value of 10 show 10 of 15.
		/// </summary>
		private void SetupGuildBuffInfo(GuildBuffTable nextLevelGuildBuffTable)
		{
			if (nextLevelGuildBuffTable == null)
			{
				return;
			}
			List<GuildBuffTable> buffTablesFromTroopType = GuildTable.instance.GetBuffTablesFromTroopType(nextLevelGuildBuffTable.troopType);
			if (bgInfoTable.showDamageIncreaseRate && nextLevelGuildBuffTable.damage > 0)
			{
				damageIncreaseRateGo.SetActive(true);
				int maxDamage = 0;
				foreach (GuildBuffTable buffTable in buffTablesFromTroopType)
				{
					if (buffTable.damage > maxDamage)
					{
						maxDamage = buffTable.damage;
					}
				}
				damageIncreaseRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelGuildBuffTable.damage, maxDamage);
			}
			else
			{
				damageIncreaseRateGo.SetActive(false);
			}
			if (bgInfoTable.showAttackSpeedIncreaseRate && nextLevelGuildBuffTable.attackSpeed > 0)
			{
				attackSpeedIncreaseRateGo.SetActive(true);
				int maxAttackSpeed = 0;
				foreach (GuildBuffTable buffTable in buffTablesFromTroopType)
				{
					if (buffTable.attackSpeed > maxAttackSpeed)
					{
						maxAttackSpeed = buffTable.attackSpeed;
					}
				}
				attackSpeedIncreaseRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelGuildBuffTable.attackSpeed, maxAttackSpeed);
			}
			else
			{
				attackSpeedIncreaseRateGo.SetActive(false);
			}
			if (bgInfoTable.showHPIncreaseRate && nextLevelGuildBuffTable.hp > 0)
			{
				hpIncreaseRateGo.SetActive(true);
				int maxHp = 0;
				foreach (GuildBuffTable buffTable in buffTablesFromTroopType)
				{
					if (buffTable.hp > maxHp)
					{
						maxHp = buffTable.hp;
					}
				}
				hpIncreaseRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelGuildBuffTable.hp, maxHp);
			}
			else
			{
				hpIncreaseRateGo.SetActive(false);
			}
			if (bgInfoTable.showMoveIncreaseRate && nextLevelGuildBuffTable.move > 0)
			{
				moveIncreaseRateGo.SetActive(true);
				int maxMove = 0;
				foreach (GuildBuffTable buffTable in buffTablesFromTroopType)
				{
					if (buffTable.move > maxMove)
					{
						maxMove = buffTable.move;
					}
				}
				moveIncreaseRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelGuildBuffTable.move, maxMove);
			}
			else
			{
				moveIncreaseRateGo.SetActive(false);
			}
		}

		/// <summary>
		/// Used as the repair button handler and passed as the retry callback to the resource and
		/// builder popups, so it reruns every check after the player acts.
		/// </summary>
		[SkipRename]
		protected virtual void OnClickRepairButton()
		{
			BgProductTable bgProductTable = currentBgObject.bgProductTable;
			// A level -1 table is advanced once. If that lands on level 0, the next check advances
			// it again, so two steps can be taken.
			if (bgProductTable.level == -1)
			{
				bgProductTable = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(bgProductTable);
			}
			if (bgProductTable.level == 0)
			{
				bgProductTable = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(bgProductTable);
			}
			// Only cloud altars are blocked here with a town hall level message; other buildings
			// go on to the checks below.
			if (currentBgObject is BgCloudAltar && currentBgObject.bgData.GetTownHallLevel() < nextLevelProductTable.townhallLevel)
			{
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_LowTHWLV), nextLevelProductTable.townhallLevel), 5f);
			}
			else if (!(currentBgObject as IBgRepairable).repairable)
			{
				if (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.IsBuilderFree(bgProductTable))
				{
					// Only the first positive price, in the order nectar, gold, star, is checked.
					// Each branch either proceeds when affordable, shows a message when the price
					// exceeds storage capacity so it can never be afforded, or opens a popup for
					// the shortfall. For example, price 800, held 500 and capacity 1000 asks for
					// 300.
					if (bgProductTable.priceNectar > 0)
					{
						if (bgProductTable.priceNectar <= RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
						{
							if (currentBgObject is BgTileObject)
							{
								RenriVo.Controller.Main.instance.buildController.QuitSelectMoveMode();
							}
							// Unlike the gold and star branches, the nectar branch leaves
							// one-object move mode instead of closing the building menu.
							WindowManager.instance.PopWindow();
							RenriVo.Controller.Main.instance.buildController.QuitSelectOneObjectMoveMode();
							RequestBuildingRepair(currentBgObject);
						}
						else if (bgProductTable.priceNectar > RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
						{
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5f);
						}
						else
						{
							PopupHelper.instance.NeedResourcePopup(bgProductTable.priceNectar - RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickRepairButton);
						}
					}
					else if (bgProductTable.priceGold > 0)
					{
						if (bgProductTable.priceGold <= RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold)
						{
							if (currentBgObject is BgTileObject)
							{
								RenriVo.Controller.Main.instance.buildController.QuitSelectMoveMode();
							}
							WindowManager.instance.PopWindow();
							NguiController.instance.bgMenuUi.CloseBgMenu();
							RequestBuildingRepair(currentBgObject);
						}
						else if (bgProductTable.priceGold > RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity)
						{
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5f);
						}
						else
						{
							PopupHelper.instance.NeedResourcePopup(bgProductTable.priceGold - RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold, NguiController.CostType.GOLD, OnClickRepairButton);
						}
					}
					else if (bgProductTable.priceStar > 0)
					{
						if (bgProductTable.priceStar <= RenriVo.Controller.Main.instance.guildDataManager.myGuildData.guildStar)
						{
							if (currentBgObject is BgTileObject)
							{
								RenriVo.Controller.Main.instance.buildController.QuitSelectMoveMode();
							}
							WindowManager.instance.PopWindow();
							NguiController.instance.bgMenuUi.CloseBgMenu();
							RequestBuildingRepair(currentBgObject);
							// The star spend is reported through the tracking call matching the
							// mode. In fort mode the call depends on the town type, and types
							// other than the three forts are not reported.
							if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD)
							{
								RenriVo.Manager.FiveRocksManager.instance.TrackUseStarInGuildTown(bgProductTable);
							}
							else if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_FORT)
							{
								switch (RenriVo.Controller.Main.instance.guildController.townType)
								{
								case GuildTownType.FORT_A:
									RenriVo.Manager.FiveRocksManager.instance.TrackUseStarInGuildFortA(bgProductTable);
									break;
								case GuildTownType.FORT_B:
									RenriVo.Manager.FiveRocksManager.instance.TrackUseStarInGuildFortB(bgProductTable);
									break;
								case GuildTownType.FORT_C:
									RenriVo.Manager.FiveRocksManager.instance.TrackUseStarInGuildFortC(bgProductTable);
									break;
								}
							}
						}
						else if (bgProductTable.priceStar > RenriVo.Controller.Main.instance.guildDataManager.myGuildData.guildStarCapacity)
						{
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughStar), 5f);
						}
						else
						{
							PopupHelper.instance.NeedResourcePopup(bgProductTable.priceStar - RenriVo.Controller.Main.instance.guildDataManager.myGuildData.guildStar, NguiController.CostType.STAR, OnClickRepairButton);
						}
					}
				}
				else
				{
					// No free builder: the popup calls this handler again once it is dismissed
					// through its callback.
					PopupHelper.instance.NeedBuilderPopup(OnClickRepairButton);
				}
			}
			else if (currentBgObject.bgData.GetNextTownhallLevelWithIncreasedMaxBgCount(currentBgObject.bgType) == -1)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UnderConstruction), 5f);
			}
			else
			{
				string messageFormat = string.Empty;
				messageFormat = ((RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.GUILD && RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.GUILD_FORT) ? LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedTownHallLevelforRepair) : LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedGuildTownHallLevelforRepair));
				// The required level is computed again here and inserted into the mode-specific
				// message.
				NguiController.instance.SystemMessage(string.Format(messageFormat, currentBgObject.bgData.GetNextTownhallLevelWithIncreasedMaxBgCount(currentBgObject.bgType)), 5f);
			}
		}

		[SkipRename]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

		/// <summary>
		/// Only the guild request passes ResponseBuildingRepair as its callback. The action log
		/// path passes none, so the response handler below runs only for guild modes.
		/// </summary>
		public void RequestBuildingRepair(BgObject bgObject)
		{
			if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_FORT)
			{
				RenriVo.Manager.NetworkManager.instance.RequestGuildBuildingRepair(bgObject.id, ResponseBuildingRepair, RenriVo.Controller.Main.instance.guildController.townType);
			}
			else
			{
				RenriVo.Manager.NetworkManager.instance.RequestBuildingActionLog(bgObject, RenriVo.Manager.ActionLogType.BUILDING_REPAIR, null, null, Player.Boosting.BoostingCouponType.NONE);
			}
		}

		/// <summary>
		/// Any non-zero error shows the server error message and stops. A success needs both the
		/// building uid and the start time; otherwise nothing changes.
		/// </summary>
		private void ResponseBuildingRepair(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if (errorType != 0)
			{
				RenriVo.Manager.NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
				return;
			}
			if (data == null)
			{
				return;
			}
			if (data.ContainsKey("bg_uid"))
			{
				string @string = data.GetString("bg_uid");
				// The uid is looked up in the player's building data, and the repair timer starts
				// from the server's start time rather than the local clock.
				BgObject bgObject = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(@string);
				if (bgObject != null && data.ContainsKey("repair_start_time"))
				{
					long @long = data.GetLong("repair_start_time");
					(bgObject as IBgRepairable).Repair(@long);
				}
			}
		}
	}
}
