/*
 * Shows the guild war battle logs for one battlefield position and guild, one cycle at a time.
 * Init fills the header labels, stores the position, guild uid and cycle, and requests the logs
 * for that newest cycle. The left and right buttons move _curCycle between 0 and _maxCycle and
 * request again. Every response goes through ResponseGuildWarBattlefieldLog, which clears the grid
 * and starts a coroutine that turns the server list into GuildAttackLog rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.BattleLog;
using UnityEngine;

namespace RenriVo.GUI.Popup
{
	public class GuildWarBattleLogPopup : BasePopup
	{
		public UILabel titleLabel;
		public UILabel userNameLabel;
		public UILabel cycleCountLabel;
		public UILabel noBattlelogLabel;
		public UILabel protectorLabel;
		public UIDraggablePanel draggablePanel;
		public UIGrid battleLogGrid;
		public GameObject battleLogComponentPrefab;
		public GameObject leftButtonGo;
		public GameObject rightButtonGo;

		public class InitArguments
		{
			public int pos;
			public long guildUid;
			public int cycle;
			public string userName;
			public int userLevel;
			public string guildName;
			public string guildSymbol;
			public bool isMyGuild;
			public bool isProtector;
		}

		private int _pos;
		private long _guildUid;
		
		/// <summary>
		/// _curCycle is the cycle on screen. _maxCycle is the cycle given to Init and is the upper
		/// bound for the right button; 0 is the lower bound for the left one.
		/// </summary>
		private int _curCycle;
		private int _maxCycle;

		private InitArguments _arguments;

		/// <summary>
		/// Holds the defender details. Each incoming log dictionary gets this same instance under
		/// the "defender" key before it is deserialized.
		/// </summary>
		private Dictionary<string, object> defenderInfoDic = new Dictionary<string, object>();

		public override void Init(object arg)
		{
			base.Init(arg);

			_arguments = arg as InitArguments;
			// Without arguments the popup keeps its previous labels and sends no request.
			if (_arguments == null)
				return;

			// For the player's own guild the protector label is gold-orange; for any other guild
			// it is red.
			if (_arguments.isMyGuild)
			{
				titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleLogPopup_ProtectorInfo);
				protectorLabel.color = new Color(1.0f, 0.7f, 0.0f);
			}
			else
			{
				titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleLogPopup_AttackerInfo);
				protectorLabel.color = Color.red;
			}

			if (_arguments.isProtector == true)
			{
				protectorLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHudEnemyInfoUI_GuildProtectorName);
			}
			else
			{
				protectorLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleLogPopup_GuildFort);
			}

			// Cleared first because Dictionary.Add throws on an existing key, which would happen
			// when Init runs again on a reused popup.
			defenderInfoDic.Clear();
			defenderInfoDic.Add("userName", _arguments.userName);
			defenderInfoDic.Add("userLevel", _arguments.userLevel);
			defenderInfoDic.Add("guildUid", _arguments.guildUid);
			defenderInfoDic.Add("guildName", _arguments.guildName);
			defenderInfoDic.Add("guildSymbol", _arguments.guildSymbol);

			// Starts on the newest cycle. For example, cycle 3 shows "x3", and the left button can
			// then step down to 2, 1 and 0.
			_maxCycle = _arguments.cycle;
			_curCycle = _maxCycle;
			cycleCountLabel.text = "x" + _curCycle.ToString();
			userNameLabel.text = _arguments.userName;
			
			_pos = _arguments.pos;
			_guildUid = _arguments.guildUid;
			
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			requestData.Add("pos", _arguments.pos);
			requestData.Add("guild_uid", _arguments.guildUid);
			requestData.Add("cycle", _arguments.cycle);
			NetworkManager.instance.RequestGuildWarBattlefieldBattleLog(requestData, ResponseGuildWarBattlefieldLog);
		}
		
		public override void Close()
		{
			base.Close();
			
			// Rows are instantiated under the grid, so they are destroyed on close; otherwise the
			// next opening would start with old entries.
			RenriVoUtility.DeleteChildObject(battleLogGrid.gameObject, false);
		}
		
		public override void BackButton()
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Builds one row per log entry, or shows the no-log label when the list is empty. Entries
		/// that are not dictionaries are skipped.
		/// </summary>
		private IEnumerator CreateGuildWarBattlelogList(List<object> battleLogList)
		{
			// Waits one frame before touching the grid.
			yield return null;
			if (battleLogList.Count == 0)
			{
				noBattlelogLabel.gameObject.SetActive(true);
			}
			else
			{
				noBattlelogLabel.gameObject.SetActive(false);

				List<GuildAttackLog> guildAttackLogList = new List<GuildAttackLog>();

				for (int i = battleLogList.Count - 1; i >= 0; i--)
				{
					Dictionary<string, object> battlelogDic = battleLogList[i] as Dictionary<string, object>;
					if (battlelogDic != null)
					{
						// Each entry is given the protector flag and the defender info before
						// Deserialize. Add throws if the server data already carries either key.
						battlelogDic.Add("isProtector", _arguments.isProtector);
						battlelogDic.Add("defender", defenderInfoDic);

						GuildAttackLog battlelog = new GuildAttackLog();
						battlelog.Deserialize(battlelogDic);
						guildAttackLogList.Add(battlelog);
					}
				}

				// The comparer's parameters are swapped, so the list is sorted by battleStartTime
				// descending. The newest battle comes first, whatever order the loop above
				// produced.
				guildAttackLogList.Sort((cmp2, cmp1) => cmp1.battleStartTime.CompareTo(cmp2.battleStartTime));

				for (int i = 0; i < guildAttackLogList.Count; ++i)
				{
					GuildAttackLog guildAttackLog = guildAttackLogList[i];
					GameObject battleLogGo = Instantiate(battleLogComponentPrefab) as GameObject;
					// Local position and scale are reset after parenting so the prefab's own
					// offset and scale stay out of the grid layout. Reposition below then places
					// the rows.
					battleLogGo.transform.parent = battleLogGrid.transform;
					battleLogGo.transform.localPosition = Vector3.zero;
					battleLogGo.transform.localScale = Vector3.one;
					GuildWarBattleLogComponent listComponent = battleLogGo.GetComponent<GuildWarBattleLogComponent>();
					listComponent.Init(guildAttackLog);
				}
			}
			battleLogGrid.Reposition();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickLeftButton()
		{
			// Stops at cycle 0. The label changes at once, before the response arrives.
			if (_curCycle > 0)
			{
				_curCycle--;
				cycleCountLabel.text = "x" + _curCycle.ToString();
				
				Dictionary<string, object> requestData = new Dictionary<string, object>();
				requestData.Add("pos", _pos);
				requestData.Add("guild_uid", _guildUid);
				requestData.Add("cycle", _curCycle);
				NetworkManager.instance.RequestGuildWarBattlefieldBattleLog(requestData, ResponseGuildWarBattlefieldLog);
			}
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRightButton()
		{
			// Cannot go past the cycle given to Init.
			if (_curCycle < _maxCycle)
			{
				_curCycle++;
				cycleCountLabel.text = "x" + _curCycle.ToString();
				
				Dictionary<string, object> requestData = new Dictionary<string, object>();
				requestData.Add("pos", _pos);
				requestData.Add("guild_uid", _guildUid);
				requestData.Add("cycle", _curCycle);
				NetworkManager.instance.RequestGuildWarBattlefieldBattleLog(requestData, ResponseGuildWarBattlefieldLog);
			}
		}
		
		private void ResponseGuildWarBattlefieldLog(ServerErrorType errorType, object p_data)
		{
			// On a server error, a message shows for 5 seconds and the current rows stay.
			if (errorType != ServerErrorType.NONE)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
				return;
			}

			List<object> battleLogList = p_data as List<object>;
			if (battleLogList == null)
				return;
			
			// Old rows are cleared before the active check, so even a hidden popup drops stale
			// rows. The coroutine starts only while the popup is active, because Unity cannot run
			// coroutines on an inactive GameObject.
			RenriVoUtility.DeleteChildObject(battleLogGrid.gameObject, false);
			
			if (gameObject.activeInHierarchy == false)
				return;
			
			StartCoroutine (CreateGuildWarBattlelogList (battleLogList));
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
	}
}
