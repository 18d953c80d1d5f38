/*
 * Shows a five-step guild war schedule with a title, a description and one highlighted step. Init
 * unboxes the current status, maps it to a step index from 0 to 4 and draws that step. The left
 * and right buttons then move the index with wraparound and redraw through SetInfoByIndex. Both
 * draw methods reset all five step labels to white and every sprite to its off state before
 * lighting the selected step, so only one step is highlighted at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.GameData;
using JWWW;
using LocalizationSystem;

public class GuildWarInfoPopup : BasePopup {

	/// <summary>
	/// This is the highest step index. Steps run from 0 to MAX_INDEX, so each sprite list needs at
	/// least five entries.
	/// </summary>
	public const int MAX_INDEX = 4;

	public UILabel infoLabel;
	public UILabel descLabel;
	public UILabel registerLabel;
	public UILabel readyLabel;
	public UILabel warLabel;
	public UILabel scoringLabel;
	public UILabel endLabel;

	private int _curIndex;

	/// <summary>
	/// These lists run in parallel and are indexed by step, holding the off, on and ship sprites
	/// for each of the five steps.
	/// </summary>
	public List<GameObject> offSpriteList = new List<GameObject> ();
	public List<GameObject> onSpriteList = new List<GameObject> ();
    public List<GameObject> shipSpriteList = new List<GameObject>();

	public override void Init (object arg) {
		base.Init (arg);

		_curIndex = 0;
		// arg must be a boxed int holding a GuildWarStatus value, which is then cast through int
		// to the enum.
		Player.Guild.GuildWarStatus curGuildWarStatus = (Player.Guild.GuildWarStatus)((int)arg);
		SetInfoByGuildWarStatus (curGuildWarStatus);
		
	}

	private void SetInfoByGuildWarStatus(Player.Guild.GuildWarStatus guildWarStatus) {
		registerLabel.color = Color.white;
		readyLabel.color = Color.white;
		warLabel.color = Color.white;
		scoringLabel.color = Color.white;
		endLabel.color = Color.white;

		// WAR1 and WAR2 share step 2. Any status not listed falls back to step 0, the same as
		// REGISTER.
		switch (guildWarStatus) {
		case Player.Guild.GuildWarStatus.REGISTER :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Desc);
			registerLabel.color = Color.red;
			_curIndex = 0;
			break;
		
		case Player.Guild.GuildWarStatus.READY :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State2Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State2Desc);
			readyLabel.color = Color.red;
			_curIndex = 1;
			break;

		case Player.Guild.GuildWarStatus.WAR1 :
		case Player.Guild.GuildWarStatus.WAR2 :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State3Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State3Desc);
			warLabel.color = Color.red;
			_curIndex = 2;
			break;
		
		case Player.Guild.GuildWarStatus.SCORING :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State4Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State4Desc);
			scoringLabel.color = Color.red;
			_curIndex = 3;
			break;
		
		case Player.Guild.GuildWarStatus.END :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State5Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State5Desc);
			endLabel.color = Color.red;
			_curIndex = 4;
			break;
		
		default :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Desc);
			registerLabel.color = Color.red;
			_curIndex = 0;
			break;
		}

		// Turn every step off and hide every ship, so the previous selection does not stay lit.
		for (int i = 0; i <= MAX_INDEX; ++i) {
			offSpriteList [i].SetActive (true);
			onSpriteList [i].SetActive (false);
            shipSpriteList[i].SetActive(false);
		}

		ActivateShipSprite (_curIndex);
	}


	/// <summary>
	/// This draws a step by its index. The callers pass only 0 to MAX_INDEX, because the button
	/// handlers wrap the index first.
	/// </summary>
	private void SetInfoByIndex(int index) {
		registerLabel.color = Color.white;
		readyLabel.color = Color.white;
		warLabel.color = Color.white;
		scoringLabel.color = Color.white;
		endLabel.color = Color.white;

		// There is no default here: an index outside 0 to 4 leaves the texts as they were and all
		// five labels white.
		switch (index) {
		case 0 :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Desc);
			registerLabel.color = Color.red;
			break;
		
		case 1 :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State2Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State2Desc);
			readyLabel.color = Color.red;
			break;

		case 2 :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State3Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State3Desc);
			warLabel.color = Color.red;
			break;
		
		case 3 :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State4Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State4Desc);
			scoringLabel.color = Color.red;
			break;
		
		case 4 :
			infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State5Title);
			descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State5Desc);
			endLabel.color = Color.red;
			break;
		}
		
		for (int i = 0; i <= MAX_INDEX; ++i) {
			offSpriteList [i].SetActive (true);
			onSpriteList [i].SetActive (false);
            shipSpriteList[i].SetActive(false);
		}

		ActivateShipSprite (index);
	}

	/// <summary>
	/// Lights one step by hiding its off sprite and showing its on sprite and ship sprite.
	/// </summary>
	private void ActivateShipSprite(int index) {
		offSpriteList [index].SetActive (false);
		onSpriteList [index].SetActive (true);
        shipSpriteList[index].SetActive(true);
	}

	public override void Close () {
		base.Close ();
	}

	public override void BackButton () {
		PopupManager.instance.Dequeue ();
	}

	void OnClickCloseButton() {
		PopupManager.instance.Dequeue ();
	}

	void OnClickLeftButton() {
		// Below zero the index wraps to the last step, so from 0 the left button goes to 4.
		_curIndex--;
		if (_curIndex < 0) {
			_curIndex = MAX_INDEX;
		}

		SetInfoByIndex (_curIndex);
	}

	void OnClickRightButton() {
		// Past the last step the index wraps to the first, so from 4 the right button goes to 0.
		_curIndex++;
		if (_curIndex > MAX_INDEX) {
			_curIndex = 0;
		}

		SetInfoByIndex (_curIndex);
	}
}
