/*
 * Fills one battle-log row: the opponent's name and guild, the result, stars, trophies,
 * destruction rate, plundered resources, deployed units and battle time. It also shows or hides
 * the info, share, replay, revenge and defense-reward buttons. Init stores the log and runs the
 * Set* steps once. The click handlers then work on the same stored _battleLog. When a defense
 * reward is claimed, the server response updates the log and player data and calls
 * RefreshButtonState, which re-runs SetBattleResult so the buttons match the new reward state.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class BattlelogComponent : MonoBehaviour {
	public GameObject			infoButton;
	public GameObject			shareButton;
	public GameObject			replayButton;
	public GameObject			replayDisabledButton;
	public GameObject			revengeButton;
	public GameObject			getRewardButton;
	public GameObject[]			medals;
	public GameObject			winMarkerGo;
	public GameObject			deployedUnitGridGo;
	public GameObject			heroComponentPrefab;
	public GameObject			troopComponentPrefab;
	public UILabel				defenseRewardLabel;
	public GameObject			defenseRewardSprite;
	public UILabel				resultLabel;
	public UILabel				nicknameLabel;
	public UITexture			guildIcon;
	public UILabel				guildnameLabel;
	public UILabel				trophyLabel;
	public UILabel				destroyedRateLabel;
	public UILabel				goldLabel;
	public UILabel				nectarLabel;
	public UILabel				timeLabel;

	Player.BattleLog.BattleLog	_battleLog;

	/// <summary>
	/// Each Set* step reads _battleLog, so the field must be assigned before any of them run.
	/// </summary>
	public void Init(Player.BattleLog.BattleLog battleLog) {
		_battleLog				= battleLog;

		SetPublisherInfo();
		SetNickname();
		SetGuildInfo();
		SetBattleResult();
		SetResources();
		SetDeployedUnitList();
		SetTime();
	}

	/// <summary>
	/// The local player's nickname, level, id and guild data are handed to the battle log through
	/// InitReplayUser.
	/// </summary>
	private void SetPublisherInfo() {
		_battleLog.InitReplayUser(Main.instance.myPlayerDataManager.playerData.basicData.nickname
								, Main.instance.myPlayerDataManager.playerData.basicData.level
								, Main.instance.myPlayerDataManager.playerData.userId
								, Main.instance.myPlayerDataManager.playerData.basicData.guildUid
								, Main.instance.myPlayerDataManager.playerData.basicData.guildName
								, Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol
								);
	}

	private void SetNickname() {
		nicknameLabel.text				= _battleLog.enemyNickname;

		// The info button is placed just to the right of the nickname: the label's x position,
		// plus the label's scaled width, plus the button's scaled width.
		float		addPosX				= infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;

		float		nickPosX			= nicknameLabel.transform.localPosition.x + addPosX + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
		infoButton.transform.localPosition	= new Vector3(nickPosX, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
	}

	private void SetGuildInfo() {
		if (_battleLog.enemyGuildUid > 0) {
			guildnameLabel.text					= _battleLog.enemyGuildName;
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildIcon, _battleLog.enemyGuildSymbol);
		} else {
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildIcon, guildnameLabel);
		}

		// This repeats the nickname-based placement from SetNickname after the guild fields are
		// filled.
		float		addPosX				= infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;

		float		nickPosX			= nicknameLabel.transform.localPosition.x + addPosX + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
		infoButton.transform.localPosition	= new Vector3(nickPosX, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
	}

	private void SetBattleResult() {
		winMarkerGo.SetActive(_battleLog.isWon);

		// The revenge button appears only for a defense log whose reward has been received and
		// which has not yet been avenged. It is hidden for every attack log.
		if (_battleLog.isDefenseLog) {
			if (_battleLog.isWon) {
				resultLabel.text		= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleLogWindow_DefenseWin);
			} else {
				resultLabel.text		= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleLogWindow_DefenseLost);
			}
			if (!_battleLog.IsGetReward) {
				revengeButton.gameObject.SetActive(false);
			}
			else if (!_battleLog.revenged) {
				revengeButton.gameObject.SetActive(true);
			}
			else {
				revengeButton.gameObject.SetActive(false);
			}
		} else {
			if (_battleLog.isWon) {
				resultLabel.text		= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleLogWindow_AttackWin);
			} else {
				resultLabel.text		= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleLogWindow_AttackLost);
			}

			revengeButton.gameObject.SetActive(false);
		}
		trophyLabel.text				= _battleLog.acquiredTrophy.ToString();

		// Medals are lit from the first one up. With starsFromBattle 2 and three medals, indices 0
		// and 1 are shown.
		for (int i = 0; i < medals.Length; i++) {
			medals[i].SetActive(_battleLog.starsFromBattle > i);
		}

		destroyedRateLabel.text			= string.Format("{0}%", _battleLog.destroyedRate);

		// remainTime is the time left until the log expires. Zero or less means the log has
		// expired, which hides sharing and switches replay to the disabled button.
		long		remainTime			= JWWW.instance.serverTimestamp.GetRemainingTime(_battleLog.expirationTime);

		// Sharing needs three things: the reward already received, the viewer being in a guild,
		// and the log not expired.
		if (!_battleLog.IsGetReward) {
			shareButton.SetActive(false);
		} else if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 && remainTime > 0) {
			shareButton.SetActive(true);
		} else {
			shareButton.SetActive(false);
		}
		// The replay buttons have three states. Both are hidden while the reward is unclaimed. The
		// disabled button shows when there is no replay URL or the log has expired. Otherwise the
		// live replay button shows.
		if (!_battleLog.IsGetReward) {
			replayButton.SetActive(false);
			replayDisabledButton.SetActive(false);
		} else if (_battleLog.replayURL.Length == 0 || remainTime <= 0) {
			replayButton.SetActive(false);
			replayDisabledButton.SetActive(true);
		} else {
			replayButton.SetActive(true);
			replayDisabledButton.SetActive(false);
		}
		// The claim button and the reward gem label and icon are visible only while the reward is
		// unclaimed.
		getRewardButton.SetActive(!_battleLog.IsGetReward);
		defenseRewardLabel.text			= string.Format("{0}", _battleLog.acquiredDefenceWinRewardGem);
		defenseRewardLabel.gameObject.SetActive(!_battleLog.IsGetReward);
		defenseRewardSprite.SetActive(!_battleLog.IsGetReward);

	}

	private void SetResources() {
		goldLabel.text					= _battleLog.plunderedGold.ToString();
		nectarLabel.text				= _battleLog.plunderedNectar.ToString();
	}

	private void SetDeployedUnitList() {
		// The old unit icons are cleared first, so calling this again does not stack duplicates.
		RenriVo.Base.RenriVoUtility.DeleteChildObject(deployedUnitGridGo, true);

		foreach (var deployedHeroInfo in _battleLog.deployedHeroInfoList) {
			GameObject				heroComponentGo	= Instantiate(heroComponentPrefab) as GameObject;
			BattleLogHeroComponent	heroComponent	= heroComponentGo.GetComponent<BattleLogHeroComponent>();

			heroComponent.transform.parent			= deployedUnitGridGo.transform;
			heroComponentGo.transform.localScale	= Vector3.one;
			heroComponentGo.transform.localPosition	= Vector3.zero;

			heroComponent.Init(deployedHeroInfo.heroProductTableID);
		}

		foreach (var deployedTroopInfo in _battleLog.deployedTroopObjectsCountByTroopType) {
			// Troop icons stop once the grid holds 8 children. Hero icons are added first and
			// count toward that limit.
			if (deployedUnitGridGo.transform.childCount >= 8) {
				break;
			}
			GameObject				troopComponentGo	= Instantiate(troopComponentPrefab) as GameObject;
			BattleLogTroopComponent troopComponent	= troopComponentGo.GetComponent<BattleLogTroopComponent>();

			troopComponent.transform.parent			= deployedUnitGridGo.transform;
			troopComponent.transform.localScale		= Vector3.one;
			troopComponent.transform.localPosition	= Vector3.zero;

			troopComponent.Init(deployedTroopInfo.Value.troopType, deployedTroopInfo.Value.deployedCount, deployedTroopInfo.Value.level);
		}

		// The grid is told to lay out its children again after they are all added.
		UIGrid		uiGrid		= deployedUnitGridGo.GetComponent<UIGrid>();

		if (uiGrid != null) {
			uiGrid.repositionNow= true;
		}
	}

	/// <summary>
	/// The shown time is the time elapsed since the battle started, formatted into the localized
	/// template.
	/// </summary>
	private void SetTime() {
		timeLabel.text				= string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleLogWindow_BattleTime),
															JWWW.instance.serverTimestamp.GetRemainingTimeToString(JWWW.instance.serverTimestamp.GetDuration(_battleLog.battleStartTime))
															);
	}

	/// <summary>
	/// This re-runs only SetBattleResult, which handles every button whose visibility depends on
	/// the reward or revenge state.
	/// </summary>
	public void RefreshButtonState() {
		SetBattleResult();
	}

	private void OnClickInfoButton() {
		UserInfoPopup.InitArguments		arg		= new UserInfoPopup.InitArguments();

		arg.visitUserButtonClickHandler	= OnClickVisitButtonInPopup;
		// The opponent's uid travels as the popup's argument and comes back to
		// OnClickVisitButtonInPopup, which casts it to long.
		arg.visitButtonArg				= _battleLog.enemyUid;

		PopupManager.instance.Enqueue<UserInfoPopup>(arg);
	}

	private void OnClickVisitButtonInPopup(object arg) {
		StartCoroutine(Main.instance.buildController.OnClickFriendVisit((long)arg));

		PopupManager.instance.Dequeue();
	}

	private void OnReplayButtonClick() {
		// Expiration is checked again at click time, because the button state was set when the row
		// was filled.
		long		remainTime				= JWWW.instance.serverTimestamp.GetRemainingTime(_battleLog.expirationTime);
		if (remainTime <= 0) {
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_expiredDate), 5.0f);
			return;
		}

		StartCoroutine(MoveToReplayMode());
	}
	/// <summary>
	/// The loading screen is fully shown before the build controller exits into replay mode with
	/// this log.
	/// </summary>
	private IEnumerator MoveToReplayMode() {
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
			Main.instance.buildController.Exit(Main.GameModeType.REPLAY, _battleLog);
	}

	private void OnReplayDisabledButtonClick() {
		NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_expiredDate), 5.0f);
	}


	private void OnClickRevengeButton() {
		// The revenge flag and log id are stored on the player data manager before the normal
		// attack flow starts.
		Main.instance.myPlayerDataManager.revengeAttack		= true;
		Main.instance.myPlayerDataManager.revengeBattleLogId= _battleLog.battleLogId;
		Main.instance.buildController.DidOnClickAttackButton();
	}

	private void OnClickGetRewardButton() {
		// The daily claim limit is checked on the client before sending a request. Once the count
		// received today reaches the configured maximum, only a message is shown.
		if (ConfigDataTable.instance.DefenseSuccessDailyReward <= Main.instance.myPlayerDataManager.playerData.battleLogData.CurrentReceivedRewardToday) {
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_OutOfMax), 5.0f);
			return;
		}

		NetworkManager.instance.RequestDefenseReward(_battleLog.battleLogId,
		                                             new JWWW.DelegateCallbackDictionary(ResponseDefenseReward));
	}

	void ButtonClickCancelRevenge(object arg) {
		PopupManager.instance.Dequeue();
	}

	private void OnShareButtonClick() {
		HeroRequestPopup.InitArguments 	arg		= new HeroRequestPopup.InitArguments();

		arg.titleText							= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReplaySharePopup_Title);
		arg.defaultMessage						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoinUserWindow_MessageGuide);
		arg.firstButtonText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReplaySharePopup_Share);
		arg.firstButtonClickHandler				= ShareReplay;
		arg.popupType							= "request";
		arg.resourceType						= BasePopup.ResourceType.NONE;
		arg.secondButtonClickHandler			= CloseCurrentPopup;
		arg.secondButtonText					= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReplaySharePopup_Cancel);
		PopupManager.instance.Enqueue<HeroRequestPopup>(arg);
	}

	/// <summary>
	/// The popup closes before the text is processed. Banned words are filtered and newlines become
	/// spaces. An empty message, or one that still equals the guide text, is replaced by the
	/// default share text.
	/// </summary>
	private void ShareReplay(object arg) {

		CloseCurrentPopup	(null);

		string							inputText		= (string)arg;

		// 금칙어 필터링
		inputText										= Player.BanWords.BanWordsTable.instance.FilterBanMsg(inputText);

		// 개행문자 공백으로 치환
		inputText										= inputText.Replace("\n", " ");
		if (string.IsNullOrEmpty(inputText) || inputText.Equals(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoinUserWindow_MessageGuide))) {
			inputText									= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReplaySharePopup_DefaultInputText);
		}

		// The chat message is sent to the viewer's guild with type "battlelog" and this log's id.
		Dictionary<string, object>	dic				= new Dictionary<string, object>();
		dic.Add("guild_uid"	, Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
		dic.Add("msg_text"	, inputText);
		dic.Add("msg_type"	, Player.Guild.GuildMsgType.BATTLELOG.ToString().ToLower());
		dic.Add("battle_id"	, _battleLog.battleLogId);
		NetworkManager.instance.RequestGuildChatSend(dic, DidOnClickMsgSendButton);
	}

	private void DidOnClickMsgSendButton(ServerErrorType errorType, object data) {
		if (errorType != ServerErrorType.Succeed) {
			NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
			return;
		}

		// 저장 시간을 입력
		NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ReplayShare_Message), 5.0f);
		// The chat connection time is reset only after a successful send.
		Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
	}

	private void CloseCurrentPopup(object arg) {
		PopupManager.instance.Dequeue();
	}

	public void ResponseDefenseReward(ServerErrorType errorType, Dictionary<string, object> data) {
		switch (errorType) {
			case ServerErrorType.Succeed:
				int battleId			= data.GetInt("battle_id");
				int rewardGem			= data.GetInt("reward_gem");
				int todayReceivedGem	= data.GetInt("today_received_gem");
				// The response is applied only if it refers to this row's log. Then the row's gem
				// amount is zeroed, today's count is set from the server, the gems are added and
				// the buttons are refreshed.
				if (battleId == this._battleLog.battleLogId) {
					string msg			= string.Format("Battle Id : {0}, Reward Gem : {1}, Today Gem : {2}", battleId, rewardGem, todayReceivedGem);
					NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DefenseRewardOK), rewardGem), 5.0f);
					this._battleLog.acquiredDefenceWinRewardGem = 0;
					Main.instance.myPlayerDataManager.playerData.battleLogData.CurrentReceivedRewardToday = todayReceivedGem;
					Main.instance.myPlayerDataManager.playerData.basicData.AddGems(rewardGem);
					this.RefreshButtonState();
				} else {
					NguiController.instance.SystemMessage("No match battle log id!", 5.0f);
				}
				break;
			case ServerErrorType.DefenseRewardError :
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_DefenseRewardError), 5.0f);
				break;
			case ServerErrorType.DefenseRewardDuplicated :
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_DefenseRewardDuplicated), 5.0f);
				break;
			case ServerErrorType.DefenseRewardInvalid :
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_DefenseRewardInvalid), 5.0f);
				break;
			case ServerErrorType.DefenseRewardOutOfMax :
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_DefenseRewardOutOfMax), 5.0f);
				break;
			default:
				NguiController.instance.SystemMessage("Unknown Error!!!!!!", 5.0f);
				break;
		}
	}
}
