/*
 * Lists the player's army ships in dock order, giving each one an EachShipInfo slot and showing
 * total troop housing against capacity. Because OnEnable calls Init(null), the data is rebuilt
 * every time the window becomes active.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using System.Linq;
using Facebook.MiniJSON;
using Player.Bg;
public class BgInfoArmyShipWindow : BaseWindow
{
	public UIGrid shipGrid;
	public EachShipInfo[] shipInfo;
	
	public UILabel troopOnShipscount;

	private Player.PlayerData _myPlayerData;

	/// <summary>
	/// Fetches the local player's data on first access and reuses it after that.
	/// </summary>
	public Player.PlayerData myPlayerData
	{
		get
		{
			if (_myPlayerData == null)
			{
				_myPlayerData = Main.instance.myPlayerDataManager.playerData;
			}
			
			return _myPlayerData;
		}
	}
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		shipGrid.repositionNow = true;
		
		List<BgObject> ShipModel = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.ARMYSHIP).Where(ships => ships.bgType == BgType.ARMYSHIP).ToList();
		
		// Ships are ordered by ascending dockId, so slot i shows the ship with the i-th lowest
		// dock id.
		ShipModel.Sort(delegate(BgObject cmp1, BgObject cmp2)
		{
			return (cmp1 as Player.Bg.BgArmyShip).dockId.CompareTo((cmp2 as Player.Bg.BgArmyShip).dockId);
		}
		);
		
		for(int i = 0; i < ShipModel.Count ; i++)
		{
			shipInfo[i].EachShipInfoSetting(ShipModel[i].bgProductTable);
		}
		
		
		troopOnShipscount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShipWindow_TroopCount), myPlayerData.troopData.totalTroopObjectHousingSpace, myPlayerData.bgData.totalTroopCapacity);
		
	}
	
	public override void Close()
	{
		base.Close();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		Init(null);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}
}
