/*
 * Asks the player to join a guild war for a territory and, on accept, leaves the village for guild
 * war mode. The enter button runs a chain of steps. It clears timers and shows the loading screen,
 * then syncs action logs and reads the troop data back from the server. Finally it exits the build
 * controller into GUILD_WAR, carrying player data updated with those troops. _isMoveButtonAllowed
 * blocks a second start while the chain runs.
 */
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;

namespace RenriVo.GUI.Popup
{
	public class GuildWarJoinRequestPopup : BasePopup
	{
		
		public UILabel requestLabel;
		
		private bool _isMoveButtonAllowed;

		public override void Init(object arg)
		{
			base.Init(arg);
			
			_isMoveButtonAllowed = true;
			
			// arg must be a boxed int. The territory id fills the placeholder in the localized
			// text.
			int territoryID = (int)arg;
			requestLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildWarJoinRequestPopup_Desc), territoryID);
		}
		
		public override void Close()
		{
			base.Close();
		}
		
		public override void BackButton()
		{
			PopupManager.instance.Dequeue();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickEnterGuildWarHudButton()
		{
			// The flag is lowered after starting, so repeated taps cannot start a second loading
			// screen and sync.
			if (_isMoveButtonAllowed)
			{
				MoveToGuildWar();
				_isMoveButtonAllowed = false;
			}
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickNextTimeButton()
		{
			PopupManager.instance.Dequeue();

			// Declining opens a guild window only when the cached guild hall exists and is
			// repaired. Members (guildUid above 0) get GuildJoinUserWindow with isNew and
			// setFirstTab off; everyone else gets GuildGuestWindow.
			if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
				return;
			
			if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
				return;

			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				GuildJoinUserWindow.InitArguments initArguments = new GuildJoinUserWindow.InitArguments();
				initArguments.isNew = false;
				initArguments.setFirstTab = false;
				WindowManager.instance.PushWindow<GuildJoinUserWindow>(initArguments, true);
			}
			else
			{
				WindowManager.instance.PushWindow<GuildGuestWindow>(null, true);
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
		
		private void MoveToGuildWar()
		{
			TimerManager.instance.Clear();
			
			StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
			NetworkManager.instance.SyncActionLogData(RequestPartialReadTroopData, true, false, true);
		}
		
		/// <summary>
		/// Runs once the action log sync finishes and asks only for the troopData part of the
		/// player data.
		/// </summary>
		private void RequestPartialReadTroopData(RenriVo.AssistantSystem.J.JWWW.WWWItem p_item)
		{
			List<string> dataNameList = new List<string>();
			dataNameList.Add("troopData");
			NetworkManager.instance.RequestPartialRead(ResponsePartialReadTroopData, dataNameList);
		}
		
		private void ResponsePartialReadTroopData(ServerErrorType errorType, Dictionary<string, object> paritialPlayerData)
		{
			// Re-enabled before the error check, so after a failed read the player can tap enter
			// again: the village is rebuilt from a fresh snapshot, which takes the loading screen down.
			_isMoveButtonAllowed = true;
			if (errorType != ServerErrorType.NONE)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
				Main.instance.buildController.SaveMyTempPlayerData();
				Main.instance.buildController.Activate(Main.instance.buildController.tempMyPlayerDataDic, true);
				return;
			}
			
			PopupManager.instance.Dequeue();
			
			// Snapshots the current player data into the temp copy, then replaces only its
			// troopData with the fresh server value before passing it to guild war mode.
			Main.instance.buildController.SaveMyTempPlayerData();
			Main.instance.buildController.ChangeMyTempPlayerData("troopData", paritialPlayerData["troopData"]);
			
			Dictionary<string, object> exitParam = new Dictionary<string, object>();
			exitParam.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
			Main.instance.buildController.Exit(Main.GameModeType.GUILD_WAR, exitParam);
		}
	}
}
