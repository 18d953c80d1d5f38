/*
 * Shows a repair popup for a building object that implements IBgRepairable, and sends the repair
 * request when the player confirms. Init must run first: it stores the object and its next
 * repairable product table, which the grid, the cost display and the click handler all read later.
 * The grid scales each stat row against the highest-level entry of the same building type, and
 * guild buff rows against the largest value among buffs for the same troop type. On confirm, the
 * handler checks the builder, the resources and the town-hall level, then closes the window and
 * either sends a guild repair request or logs a repair action. A successful guild reply starts the
 * repair on the local object.
 */
using UnityEngine;
using System.Collections.Generic;
using Player;
using Player.Bg;
using RenriVo.Base;


public class BgRepairWindow : BaseWindow {


  /// <summary>
  /// Display flags for the building type being repaired, looked up in SetRepairGrid and read again
  /// by SetupGuildBuffInfo.
  /// </summary>
  private BgInfoTable bgInfoTable;
  /// <summary>
  /// Starts as an empty dictionary, but SetRepairGrid replaces it with the shared table dictionary
  /// from BgTable.
  /// </summary>
  private Dictionary<BgType,BgInfoTable> infoTables = new Dictionary<BgType,BgInfoTable> ();

	private Player.Bg.BgObject currentBgObject;
  public  GameObject      bgThumbnailParent;
  public UIGrid infoGrid;
  public  GameObject      hitpointsGo;
  public  GameObject      troopCapacityGo;
  public  GameObject      damageIncreaseRateGo;
  public  GameObject      hpIncreaseRateGo;
  public  GameObject      attackSpeedIncreaseRateGo;
  public  GameObject      moveIncreaseRateGo;

  // BgInfo
  public  UILabel         windowTitle;
  
  // Upgrade Info
  public  UILabel         repairTimeLabel;
  public  UILabel         repairCostLabel;
  public UISprite repairCostType;

  // CannotUpgradeInfo
  public  GameObject      cannotRepairGo;
  public  UILabel         cannotRepairLabel;
    
  
  // data
  BgProductTable nextLevelProductTable = null;
  private int _maxHp;
  private int _maxCapacity;
  /// <summary>
  /// Price shown on the cost label, kept protected so subclasses can read it. It is reset to 0 on
  /// each Init and stays 0 when the cost type matches none of the three branches.
  /// </summary>
  protected int _repairPrice;
  private int _exchangedStar;


	/// <summary>
	/// Each guard below returns silently and leaves the labels as they were when the argument is
	/// not a BgObject, is not repairable, or has no next repairable table.
	/// </summary>
	public override void Init(System.Object windowInitArg) {
		base.Init(windowInitArg);
		
		if (!(windowInitArg is Player.Bg.BgObject)) {
			return;
		}
		
		// BgObject 가 IBgRepairable 인지 check
		currentBgObject = windowInitArg as Player.Bg.BgObject;
		if (!(currentBgObject is Player.Bg.Interface.IBgRepairable))
		{
			return;
		}
		
		nextLevelProductTable = (currentBgObject as Player.Bg.Interface.IBgRepairable).nextRepairableBgProductTable;
		if (nextLevelProductTable == null) {
			return;
		}
		
    // set Info ============================
    // set Repair Info
    SetRepairGrid();

    // The localized title is a format string, and the product table name fills its first
    // placeholder.
    windowTitle.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RepairWindow_Title),nextLevelProductTable.name);

		// 건설 시간
		long productTime = nextLevelProductTable.upgradeTime;
		// A positive upgrade time is formatted as a remaining-time string by the server timestamp
		// helper. Zero or a negative value shows the localized no-time text instead.
		if (productTime > 0) {
			repairTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString ( productTime );
		} else {
      repairTimeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShopWindow_NoTime);
		}
		
		
    // Thumbnail
		RenriVoUtility.DeleteChildObject( bgThumbnailParent , true);
		// Old children are cleared first so that reopening the window does not stack thumbnails.
		// The local position and scale are then reset so the new one sits at the parent's origin
		// at its native size.
		GameObject thumbnail = Instantiate(nextLevelProductTable.thumbnailPrefab) as GameObject;
		thumbnail.transform.parent = bgThumbnailParent.transform;
		thumbnail.transform.localPosition = Vector3.zero;
		thumbnail.transform.localScale = Vector3.one;
    // cost
    NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg(nextLevelProductTable);
		// The price field is picked to match the cost type the controller reports. The label turns
		// red when the price is above the current gold, nectar or guild star total. For example, a
		// gold price of 500 against 300 gold shows a red 500.
		_repairPrice = 0;
    if (costType == NguiController.CostType.GOLD) {
			_repairPrice = nextLevelProductTable.priceGold;
      repairCostLabel.color = _repairPrice <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold ? Color.white : Color.red;
      repairCostType.spriteName = "CommonIcon_Resource_Gold";
    } else if (costType == NguiController.CostType.NECTAR) {
			_repairPrice = nextLevelProductTable.priceNectar;
      repairCostLabel.color = _repairPrice <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.white : Color.red;
      repairCostType.spriteName = "CommonIcon_Resource_Nectar";
    } else if (costType == NguiController.CostType.STAR) {
			_repairPrice = nextLevelProductTable.priceStar;
      repairCostLabel.color = _repairPrice <= Main.instance.guildDataManager.myGuildData.guildStar ? Color.white : Color.red;
      repairCostType.spriteName = "CommonIcon_Resource_Medal3";
    } else {
      
    }
    repairCostLabel.text = _repairPrice.ToString();
    

    // The prerequisite notice shows only when the town-hall level is below the level the next
    // table requires. Its message is chosen by game mode and filled with that required level.
    if (currentBgObject.bgData.GetTownHallLevel() < nextLevelProductTable.townhallLevel) {
      cannotRepairGo.SetActive(true);
    } else {
      cannotRepairGo.SetActive(false);
    }
    
    if (cannotRepairGo.activeSelf) {
      string strPrerequsiteMessage = string.Empty;
      if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT) {
        strPrerequsiteMessage = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_NeedGuildTownLevel);
      } else {
        strPrerequsiteMessage = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.UpgradeWindow_NeedTownHall);
      }
      cannotRepairLabel.text = string.Format(strPrerequsiteMessage, nextLevelProductTable.townhallLevel);
    }
    


	}
  
  public override void Close ( ) {
      base.Close();
  }

  /// <summary>
  /// Copies the same-type product list before sorting, so the shared lookup table keeps its order.
  /// After the ascending sort by level, the last entry is the highest level, and its hp and
  /// capacity become the bar maxima. The dictionary index throws if the type has no entry, and the
  /// Count-1 index throws on an empty list.
  /// </summary>
  private void SetRepairGrid() {
    infoTables = BgTable.instance.bgInfoTables;
    bgInfoTable = infoTables[nextLevelProductTable.bgType];
    List<BgProductTable> bgProductSameArray = new List<BgProductTable>(BgTable.instance.bgProductTablesForSearch[nextLevelProductTable.bgType]);

    bgProductSameArray.Sort( (BgProductTable cmp1 , BgProductTable cmp2) => {
      return cmp1.level.CompareTo(cmp2.level);
              });
    _maxHp = bgProductSameArray[bgProductSameArray.Count-1].hp;
    _maxCapacity = bgProductSameArray[bgProductSameArray.Count-1].capacity;

    hitpointsGo.SetActive(bgInfoTable.showHitpoints);
    if (bgInfoTable.showHitpoints) {
      hitpointsGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelProductTable.hp, _maxHp);
    }

    troopCapacityGo.SetActive ( bgInfoTable.showTroopCapacity );
    if ( bgInfoTable.showTroopCapacity ) {
      troopCapacityGo.GetComponent<InfoGridSetting>().SetGridCapacityComponent(nextLevelProductTable.capacity,_maxCapacity);
    }
    
    // All four buff rows are hidden first, so a table without a guild buff shows none of them.
    // SetupGuildBuffInfo then turns on only the rows that apply.
    if (damageIncreaseRateGo != null) damageIncreaseRateGo.SetActive(false);
    if (attackSpeedIncreaseRateGo != null) attackSpeedIncreaseRateGo.SetActive(false);
    if (moveIncreaseRateGo != null) moveIncreaseRateGo.SetActive(false);
    if (hpIncreaseRateGo != null) hpIncreaseRateGo.SetActive(false);

    if (nextLevelProductTable.guildBufftable != null) {
      SetupGuildBuffInfo(nextLevelProductTable.guildBufftable);
    }

    // Asks the NGUI grid to lay out again, because rows may have been shown or hidden above.
    infoGrid.repositionNow = true;
  }

  /// <summary>
  /// Each row shows only if its display flag is set and the buff value is positive. The maximum is
  /// the largest value among buffs of the same troop type, starting from 0. For example, damage
  /// values 5, 10 and 15 give a maximum of 15, so a buff of 10 is drawn as 10 of 15.
  /// </summary>
  private void SetupGuildBuffInfo(Player.Guild.GuildBuffTable nextLevelGuildBuffTable) {
    if (nextLevelGuildBuffTable != null) {
      List<Player.Guild.GuildBuffTable> compareGuildbuffTables = Player.Guild.GuildTable.instance.GetBuffTablesFromTroopType(nextLevelGuildBuffTable.troopType);

      if (bgInfoTable.showDamageIncreaseRate && nextLevelGuildBuffTable.damage > 0) {
        damageIncreaseRateGo.SetActive(true);
        int maxDamage = 0;
        foreach (Player.Guild.GuildBuffTable item in compareGuildbuffTables) {
          if (item.damage > maxDamage) maxDamage = item.damage;
        }
        damageIncreaseRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelGuildBuffTable.damage , maxDamage);
      } else {
        damageIncreaseRateGo.SetActive(false);
      }
      
      if (bgInfoTable.showAttackSpeedIncreaseRate && nextLevelGuildBuffTable.attackSpeed > 0) {
        attackSpeedIncreaseRateGo.SetActive(true);
        int maxAttackSpeed = 0;
        foreach (Player.Guild.GuildBuffTable item in compareGuildbuffTables) {
          if (item.attackSpeed > maxAttackSpeed) maxAttackSpeed = item.attackSpeed;
        }
        attackSpeedIncreaseRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelGuildBuffTable.attackSpeed, maxAttackSpeed);
      } else {
        attackSpeedIncreaseRateGo.SetActive(false);
      }
      
      if (bgInfoTable.showHPIncreaseRate && nextLevelGuildBuffTable.hp > 0) {
        hpIncreaseRateGo.SetActive(true);
        int maxHP = 0;
        foreach (Player.Guild.GuildBuffTable item in compareGuildbuffTables) {
          if (item.hp > maxHP) maxHP = item.hp;
        }
        hpIncreaseRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelGuildBuffTable.hp, maxHP);
      } else {
        hpIncreaseRateGo.SetActive(false);
      }
      
      if (bgInfoTable.showMoveIncreaseRate && nextLevelGuildBuffTable.move > 0) {
        moveIncreaseRateGo.SetActive(true);
        int maxMove = 0;
        foreach (Player.Guild.GuildBuffTable item in compareGuildbuffTables) {
          if (item.move > maxMove) maxMove = item.move;
        }
        moveIncreaseRateGo.GetComponent<InfoGridSetting>().SetInfoGridComponent(nextLevelGuildBuffTable.move, maxMove);
      } else {
        moveIncreaseRateGo.SetActive(false);
      }
    }
  }

  /// <summary>
  /// When the product table's level is -1 or 0, it is moved forward to the next upgrade table. The
  /// two checks run in order, so a -1 table that advances to a level-0 table is advanced once more.
  /// </summary>
  protected virtual void OnClickRepairButton()
  {
    BgProductTable upgradeBgProductTable = currentBgObject.bgProductTable;
    if (upgradeBgProductTable.level == -1) {
      upgradeBgProductTable = Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(upgradeBgProductTable);
    }
    if (upgradeBgProductTable.level == 0) {
      upgradeBgProductTable = Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(upgradeBgProductTable);
    }
    // Only the cloud altar gets this extra town-hall check here. It shows the required level for
    // five seconds and stops.
    if (currentBgObject is BgCloudAltar && currentBgObject.bgData.GetTownHallLevel() < nextLevelProductTable.townhallLevel) {
      NguiController.instance.SystemMessage( string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_LowTHWLV), nextLevelProductTable.townhallLevel) , 5f);
      return;
    }
    
    if (!(currentBgObject as Player.Bg.Interface.IBgRepairable).repairable) {
      
      // With no free builder, a builder popup opens and retries this handler. Otherwise the cost
      // is checked in order nectar, gold, then star, using the first price above zero.
      if (Main.instance.myPlayerDataManager.playerData.bgData.IsBuilderFree(upgradeBgProductTable)) {
        
        if (upgradeBgProductTable.priceNectar > 0) {
          if (upgradeBgProductTable.priceNectar <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar) {
            
            if (currentBgObject is BgTileObject) {
              Main.instance.buildController.QuitSelectMoveMode();
            }
            // Closes this window before the request so that it is not left open over the build
            // view.
            WindowManager.instance.PopWindow (null);
            
            Main.instance.buildController.QuitSelectOneObjectMoveMode();
            RequestBuildingRepair(currentBgObject);
          } else {
            // A price above storage capacity can never be met, so only a message is shown.
            // Otherwise the shortfall goes to the resource popup, which can call this handler
            // again. For example, a price of 800 with 500 held and 1000 capacity asks for 300.
            if (upgradeBgProductTable.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity) {
              NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar) , 5f);
              return;
            }
            PopupHelper.instance.NeedResourcePopup(upgradeBgProductTable.priceNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickRepairButton);
          }
        } else if (upgradeBgProductTable.priceGold > 0) {
          // The gold branch closes the building menu as well as the window, before the request is
          // sent.
          if (upgradeBgProductTable.priceGold <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold) {
            
            if (currentBgObject is BgTileObject) {
              Main.instance.buildController.QuitSelectMoveMode();
            }
            WindowManager.instance.PopWindow (null);
            NguiController.instance.bgMenuUi.CloseBgMenu(null);
            
            RequestBuildingRepair(currentBgObject);
          } else {
            if (upgradeBgProductTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity) {
              NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold) , 5f);
              return;
            }
            PopupHelper.instance.NeedResourcePopup(upgradeBgProductTable.priceGold - Main.instance.myPlayerDataManager.playerData.bgData.totalGold, NguiController.CostType.GOLD, OnClickRepairButton);
          }
        } else  if (upgradeBgProductTable.priceStar > 0) {
          if (upgradeBgProductTable.priceStar <= Main.instance.guildDataManager.myGuildData.guildStar) {
            
            if (currentBgObject is BgTileObject)
            {
              Main.instance.buildController.QuitSelectMoveMode();
            }
            WindowManager.instance.PopWindow (null);
            NguiController.instance.bgMenuUi.CloseBgMenu(null);
            
            RequestBuildingRepair(currentBgObject);
            
            // Star spending is reported to analytics according to the current mode. In fort mode
            // it is reported by fort type, and fort types other than A, B and C are not reported.
            if (Main.instance.gameMode == Main.GameModeType.GUILD) {
              FiveRocksManager.instance.TrackUseStarInGuildTown(upgradeBgProductTable);
            } else if (Main.instance.gameMode == Main.GameModeType.GUILD_FORT) {
              Player.Guild.GuildTownType fortType = Main.instance.guildController.townType;
              switch (fortType) {
              case Player.Guild.GuildTownType.FORT_A:
                FiveRocksManager.instance.TrackUseStarInGuildFortA(upgradeBgProductTable);
                break;
              case Player.Guild.GuildTownType.FORT_B:
                FiveRocksManager.instance.TrackUseStarInGuildFortB(upgradeBgProductTable);
                break;
              case Player.Guild.GuildTownType.FORT_C:
                FiveRocksManager.instance.TrackUseStarInGuildFortC(upgradeBgProductTable);
                break;
              }
            }
          } else {
            if (upgradeBgProductTable.priceStar > Main.instance.guildDataManager.myGuildData.guildStarCapacity) {
              NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughStar) , 5f);
              return;
            }
            PopupHelper.instance.NeedResourcePopup(upgradeBgProductTable.priceStar - Main.instance.guildDataManager.myGuildData.guildStar, NguiController.CostType.STAR, OnClickRepairButton);
          }
        }
      } else
      {
        PopupHelper.instance.NeedBuilderPopup(OnClickRepairButton);
      }
    } else {
      // A result of -1 means there is no town-hall level that raises this type's building count,
      // so the under-construction message is shown. Otherwise the message names that level,
      // computed a second time for the format call.
      if (currentBgObject.bgData.GetNextTownhallLevelWithIncreasedMaxBgCount(currentBgObject.bgType) == -1) {
        NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UnderConstruction) , 5f);
      } else {
        string strPrerequsiteMessage = string.Empty;
        if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT) {
          strPrerequsiteMessage = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedGuildTownHallLevelforRepair);
        } else {
          strPrerequsiteMessage = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedTownHallLevelforRepair);
        }
        NguiController.instance.SystemMessage( string.Format(strPrerequsiteMessage ,
                                                             currentBgObject.bgData.GetNextTownhallLevelWithIncreasedMaxBgCount(currentBgObject.bgType)) , 5f);
      }
    }
    
  }

  private void OnClickCloseButton()
  {
    WindowManager.instance.PopWindow (null);
  }

  /// <summary>
  /// Guild modes send a repair request with a reply callback and the current town type. Other modes
  /// only send a repair action log with no callback, so ResponseBuildingRepair is not called for
  /// them.
  /// </summary>
  public void RequestBuildingRepair(BgObject bgObject) {
    if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT) {
      NetworkManager.instance.RequestGuildBuildingRepair(bgObject.id, ResponseBuildingRepair, Main.instance.guildController.townType);
    } else {
      NetworkManager.instance.RequestBuildingActionLog(bgObject, ActionLogType.BUILDING_REPAIR, null, null, null);
    }
  }
  
  /// <summary>
  /// Server errors are shown for five seconds. A null reply, or one without the uid or the start
  /// time, does nothing. Otherwise the object with that uid is looked up in the player's building
  /// data, and its repair starts at the start time the server returned.
  /// </summary>
  void ResponseBuildingRepair (ServerErrorType errorType, Dictionary<string, object> data)
  {
    if (errorType != ServerErrorType.SUCCESS)
    {
      NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
      return;
    }
    
    if (data == null)
    {
      return;
    }

    if (data.ContainsKey ("bg_uid"))
    {
      string objUid = data.GetString("bg_uid");
      BgObject bgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObject(objUid);

      if (bgObject != null)
      {
        if (data.ContainsKey("repair_start_time")) {
          long updatingStartTime = data.GetLong("repair_start_time");
          (bgObject as Player.Bg.Interface.IBgRepairable).Repair(updatingStartTime);
        }
      }
    }

  }
}
