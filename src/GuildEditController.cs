/*
 * Puts the game into guild edit mode: it stamps the input time, registers itself as the current
 * controller and marks loading, then deserializes the same dictionary into two separate PlayerData
 * objects. It attaches cached or newly built guild data and continues loading in ActivateInterval.
 */
using System.Collections.Generic;

using JWWW;
using Player;

public class GuildEditController : EditController
{
	public Guild.GuildTownType townType { get; private set; }

	public GuildEditController()
	{
	}

	public override void Activate(Dictionary<string, object> playerDataDic, int serverPresetVer, string EncodedPresetData)
	{
		JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		currentControllerType = ControllerType.EDIT;
		Main.instance.currentController = this;

		Main.instance.backButtonAction = null;
		TimerManager.instance.speed = 1f;		// 타이머 속도 초기화
		
		Main.instance.gameMode = Main.GameModeType.EDIT_GUILD;
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
		
		_showReloadingPopup = false;
		// Two separate instances are built from the same data, and only myPlayerData is published
		// to the player data manager, so edits to it leave _originalPlayerData untouched.
		myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
		_originalPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
		Main.instance.myPlayerDataManager.playerData = myPlayerData;
		
		myPlayerData.Deserialize(playerDataDic);
		myPlayerData.ArrangeData();
		
		GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
		// Guild data already cached on the manager is reused as is and is not refreshed from
		// playerDataDic.
		if (myGuildData == null)
		{
			myGuildData = new GuildData(myPlayerData);
			Main.instance.guildDataManager.myGuildData = myGuildData;
			myGuildData.Deserialize(playerDataDic);
			myGuildData.ArrangeData();
		}
		
		myPlayerData.SetGuildData(myGuildData);

		_originalPlayerData.Deserialize(playerDataDic);
		// Only the bgData part of the original copy is arranged.
		_originalPlayerData.bgData.ArrangeData();
		StartCoroutine(ActivateInterval(serverPresetVer, EncodedPresetData));
	}
}
