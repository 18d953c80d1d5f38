/*
 * Asks the player to join a guild war, then either enters war mode or moves on to the guild
 * windows. Entering clears the timers, shows the attack loading screen, syncs the action log and
 * then reads only troop data from the server. On success it saves the temporary player data, swaps
 * in the fresh troop data and exits the build controller into guild war mode carrying that data.
 */
using UnityEngine;
using System.Collections.Generic;
using JWWW;
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.GameData;

public class GuildWarJoinRequestPopup : BasePopup {

	public UILabel requestLabel;

	/// <summary>
	/// Blocks repeated taps on the enter button until the troop data response arrives, whether that
	/// response succeeds or fails.
	/// </summary>
	private	bool	_isMoveButtonAllowed;

	public override void Init (object arg){
		base.Init (arg);

		_isMoveButtonAllowed = true;

		// arg must be a boxed int, and it fills the placeholder in the description's format
		// string.
		int index = (int)arg;

		requestLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildWarJoinRequestPopup_Desc), index);
	}

	public override void Close () {
		base.Close ();
	}
	
	public override void BackButton () {
		PopupManager.instance.Dequeue ();
	}

	void OnClickEnterGuildWarHudButton() {
		if (_isMoveButtonAllowed) {
			MoveToGuildWar ();
			_isMoveButtonAllowed = false;
		}
	}

	void OnClickNextTimeButton() {
		PopupManager.instance.Dequeue ();
        
        // After the popup closes, a guild window opens only when a cached guild hall exists and is
        // repaired. A player with a guildUid above zero gets the member window, and any other
        // player gets the guest window.
        if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null) {
            return;
        }

        if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false) {
            return;
        }

        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0L) {
			GuildJoinUserWindow.InitArguments window = new GuildJoinUserWindow.InitArguments ();
			window.isNew = false;
			window.setFirstTab = false;
			WindowManager.instance.PushWindow <GuildJoinUserWindow> (window, true);
		} else {
			WindowManager.instance.PushWindow <GuildGuestWindow> (null, true);
		}
	}

	void OnClickCloseButton() {
		PopupManager.instance.Dequeue ();
	}

	private void MoveToGuildWar() {
		TimerManager.instance.Clear ();

		StartCoroutine (NguiController.instance.ActivateLoadingHud (NguiController.LoadingType.ATTACK, 0, true));
		Main.instance.myPlayerDataManager.SyncActionLogData(new DelegateCallback(RequestPartialReadTroopData), true, false, true);
        
	}

	private void RequestPartialReadTroopData(WWWItem p_item)
	{
		List<string> partialPlayerDataKeyList = new List<string>();
		partialPlayerDataKeyList.Add("troopData");
		
		NetworkManager.instance.RequestPartialRead( new DelegateCallbackDictionary (ResponsePartialReadTroopData),
		                                           partialPlayerDataKeyList
		                                           );
	}
	
	private void ResponsePartialReadTroopData(ServerErrorType errorType , Dictionary<string, object> paritialPlayerData)
	{
		_isMoveButtonAllowed = true;

		if (errorType != ServerErrorType.NONE) {
			NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f );
			return;
		}

		PopupManager.instance.Dequeue ();

		// Save the temporary player data first, then overwrite its troopData with the fresh server
		// copy. The resulting dictionary is handed to guild war mode as PLAYER_DATA.
		Main.instance.buildController.SaveMyTempPlayerData();
		Main.instance.buildController.ChangeMyTempPlayerData("troopData", paritialPlayerData["troopData"]);

		Dictionary<string, object> guildWarInfo = new Dictionary<string, object>();
		guildWarInfo.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);

		Main.instance.buildController.Exit(Main.GameModeType.GUILD_WAR, guildWarInfo);
	}
}
