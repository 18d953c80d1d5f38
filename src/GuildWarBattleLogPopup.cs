/*
 * Shows the attack log of one guild war battlefield position and pages through its cycles, from
 * the cycle given at Init down to zero. Init fills the header labels, builds one defender
 * dictionary and requests the log for that cycle. The left and right buttons step the cycle and
 * send the same request. Every reply goes through ResponseGuildWarBattlefieldLog, which clears the
 * grid and starts a coroutine that turns each entry into a GuildAttackLog, sorts the entries and
 * creates one grid row for each.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.GameData;
using JWWW;
using LocalizationSystem;

public class GuildWarBattleLogPopup : BasePopup {

	/// <summary>
	/// The caller fills these values: pos, guildUid and cycle select the log on the server, while
	/// the user and guild fields only feed the labels and the defender entry attached to each log.
	/// </summary>
	public class InitArguments {
		public int pos;
		public long guildUid;
		public int cycle;

		public string userName;
		public int userLevel;
		public string guildName;
		public string guildSymbol;
		public bool isMyGuild;
		public bool isProtector;

		public InitArguments () {
		}
	}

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

	private int _pos;
	private long _guildUid;
	/// <summary>
	/// This is the cycle shown and requested. The buttons keep it between 0 and _maxCycle, which is
	/// the cycle passed to Init.
	/// </summary>
	private	int	_curCycle;
	private	int	_maxCycle;

	private InitArguments _arguments;

	/// <summary>
	/// One instance is reused: Init refills it, and every log entry of every response gets this
	/// same object as "defender".
	/// </summary>
	private Dictionary<string, object> defenderInfoDic = new Dictionary<string, object> ();

	public override void Init (object arg) {
		base.Init (arg);

		_arguments = arg as InitArguments;

		if (_arguments == null) {
			return;
		}

		if (_arguments.isMyGuild) {
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleLogPopup_ProtectorInfo);
			protectorLabel.color = new Color(1.0f, 0.7f, 0.0f);
		} else {
			titleLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleLogPopup_AttackerInfo);
			protectorLabel.color = Color.red;
		}
		if (_arguments.isProtector) {
			protectorLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHudEnemyInfoUI_GuildProtectorName);
		} else {
			protectorLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarBattleLogPopup_GuildFort);
		}

		// Clear the dictionary first, because Dictionary.Add throws on a key left over from an
		// earlier Init.
		defenderInfoDic.Clear ();

		defenderInfoDic.Add ("userName", _arguments.userName);
		defenderInfoDic.Add ("userLevel", _arguments.userLevel);
		defenderInfoDic.Add ("guildUid", _arguments.guildUid);
		defenderInfoDic.Add ("guildName", _arguments.guildName);
		defenderInfoDic.Add ("guildSymbol", _arguments.guildSymbol);

		_maxCycle = _arguments.cycle;
		// Start at the newest cycle. For cycle 3 the label reads "x3", and the right button does
		// nothing until the left button has lowered the cycle.
		_curCycle = _maxCycle;
		cycleCountLabel.text = "x" + _curCycle.ToString();
		userNameLabel.text = _arguments.userName;
		_pos = _arguments.pos;
		_guildUid = _arguments.guildUid;

		Dictionary<string, object> request = new Dictionary<string, object> ();

		request ["pos"] = _arguments.pos;
		request ["guild_uid"] = _arguments.guildUid;
		request ["cycle"] = _arguments.cycle;

		NetworkManager.instance.RequestGuildWarBattlefieldBattleLog (
			request,
			new DelegateCallbackObjectData(ResponseGuildWarBattlefieldLog)
			);
	}

	public override void Close () {
		base.Close ();

		RenriVoUtility.DeleteChildObject (battleLogGrid.gameObject, false);
	}

	public override void BackButton () {
		PopupManager.instance.Dequeue ();
	}

	private IEnumerator CreateGuildWarBattlelogList(List<object> battleLogList) {

		yield return null;

		// An empty list shows the no-log label, and the grid is still repositioned with no rows.
		if (battleLogList.Count == 0) {
			noBattlelogLabel.gameObject.SetActive (true);
		} else {
			noBattlelogLabel.gameObject.SetActive (false);
            
            List<Player.BattleLog.GuildAttackLog> guildAttackLogList = new List<Player.BattleLog.GuildAttackLog>();

            // Entries are walked from last to first, and any entry that is not a dictionary is
            // skipped. Each entry gets isProtector and the shared defender info before
            // Deserialize. Add throws if the server entry already has either key.
            for (int i = battleLogList.Count - 1; i >= 0; --i) {
                Dictionary<string, object> battlelogDic = battleLogList[i] as Dictionary<string, object>;
    					
                if (battlelogDic != null) {

                    battlelogDic.Add("isProtector", _arguments.isProtector);
                    battlelogDic.Add("defender", defenderInfoDic);

                    Player.BattleLog.GuildAttackLog battlelog = new Player.BattleLog.GuildAttackLog();
                    battlelog.Deserialize(battlelogDic);

                    guildAttackLogList.Add(battlelog);
                }
            }

            // The parameters are swapped, so the later battleStartTime sorts first: start times
            // 10, 30, 20 become 30, 20, 10.
            guildAttackLogList.Sort((Player.BattleLog.GuildAttackLog cmp2, Player.BattleLog.GuildAttackLog cmp1) =>
                {
                    return cmp1.battleStartTime.CompareTo(cmp2.battleStartTime);
                });

            for (int i = 0; i < guildAttackLogList.Count; ++i)
            {
                Player.BattleLog.GuildAttackLog guildAttackLog = guildAttackLogList[i];
                
                // Each row is parented under the grid with zero local position and unit scale, and
                // Reposition at the end lays the rows out.
                GameObject battleLogGo = Instantiate (battleLogComponentPrefab) as GameObject;
                battleLogGo.transform.parent = battleLogGrid.transform;
                battleLogGo.transform.localPosition = Vector3.zero;
                battleLogGo.transform.localScale = Vector3.one;
                GuildWarBattleLogComponent listComponent = battleLogGo.GetComponent<GuildWarBattleLogComponent>();
                listComponent.Init(guildAttackLog);
                    
            }
		}

		battleLogGrid.Reposition ();
	}

	private void OnClickLeftButton() {
		// The cycle stops at 0: from 1 it requests cycle 0, and from 0 the button does nothing.
		// The label changes before the response arrives.
		if (_curCycle > 0) {
			_curCycle--;

			cycleCountLabel.text = "x" + _curCycle.ToString();

			Dictionary<string, object> request = new Dictionary<string, object> ();

			request ["pos"] = _pos;
			request ["guild_uid"] = _guildUid;
			request ["cycle"] = _curCycle;

			NetworkManager.instance.RequestGuildWarBattlefieldBattleLog (
				request,
				new DelegateCallbackObjectData(ResponseGuildWarBattlefieldLog)
			);
		}
	}

	private void OnClickRightButton() {
		// This mirrors the left button, capped at the cycle given to Init.
		if (_curCycle < _maxCycle) {
			_curCycle++;

			cycleCountLabel.text = "x" + _curCycle.ToString();

			Dictionary<string, object> request = new Dictionary<string, object> ();

			request ["pos"] = _pos;
			request ["guild_uid"] = _guildUid;
			request ["cycle"] = _curCycle;

			NetworkManager.instance.RequestGuildWarBattlefieldBattleLog (
				request,
				new DelegateCallbackObjectData(ResponseGuildWarBattlefieldLog)
			);
		}
	}

	private void ResponseGuildWarBattlefieldLog(ServerErrorType errorType, object p_data) {
		// On a server error, show the message for 5 seconds and keep the current rows. A reply
		// that is not a list is ignored in the same way.
		if (errorType != ServerErrorType.NONE) {
			NetworkManager.instance.ShowSystemMessageServerError (errorType, 5.0f);
			return;
		}

		List<object> battleLogList = p_data as List<object>;

		if (battleLogList == null) {
			return;
		}

		// Remove the previous cycle's rows before the coroutine builds the new ones.
		RenriVoUtility.DeleteChildObject (battleLogGrid.gameObject, false);
        
		StartCoroutine (CreateGuildWarBattlelogList (battleLogList));
	}

	private void OnClickCloseButton() {
		PopupManager.instance.Dequeue ();
	}
}
