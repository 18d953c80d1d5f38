/*
 * Lets the player pick exactly ten guild members to register for guild war. Init stores a
 * completion callback and fetches guild info only when that callback is set. The response updates
 * the shared guild data and builds one checkbox entry per member who joined no later than the
 * guild's register time, and a coroutine then checks up to ten entries automatically. Every check
 * change goes through one counter that caps at ten and enables confirm only at ten. Confirm sends
 * the checked members; a failed registration reruns Init, and a successful one calls back and
 * closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RenriVo.Base;
using Player;
using Player.Guild;
using LocalizationSystem;

public class GuildWarSelectUserWindow : BaseWindow
{
	/// <summary>
	/// Only ever invoked here with true, after a successful registration.
	/// </summary>
	public delegate void OnGuardianSelectFinished(bool value);

	public struct GuildWarSelectUserWindowData
	{
		public OnGuardianSelectFinished onGuardianSelectFinished;
	}

	public GameObject guildWarSelectUserComponent;
    public GameObject guildWarSelectUserGrid;
    public UILabel selectedUserCountLabel;
    public UIImageButton confirmButton;

    public long _guildInfoConnectedTime;

	GuildWarSelectUserWindowData initArg;

    long _guildUid;
    List<GuildUserInfo> _guildUserInfoList = new List<GuildUserInfo>();
    int _guardianCount;
    /// <summary>
    /// Cap on checked members; confirm is enabled only when the count equals it.
    /// </summary>
    int _maxGuardianCount = 10;

	public OnGuardianSelectFinished onGuardianSelectFinished = null;

//-----------------------------------------------------------------------
// Init & close
//-----------------------------------------------------------------------
    public override void Init(object windowInitArg)
    {
		// Reset here so a retry after a failed registration counts from zero.
		_guardianCount = 0;

        // The cast throws for any other argument type, and without a callback the member list is
        // never requested.
        initArg = (GuildWarSelectUserWindowData)windowInitArg;
		
		onGuardianSelectFinished = initArg.onGuardianSelectFinished;
		if(onGuardianSelectFinished == null)
			return;

		RequestMemberList();
    }

    public override void Close()
    {
        base.Close();
    }

//------------------------------------------------------------------------
// 맴버리스트 요청 
//------------------------------------------------------------------------
    public void RequestMemberList()
    {
        NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildInfo, true);
    }

    public void DidOnRequestGuildInfo(ServerErrorType errorType, object data)
    {
        // On failure nothing is built and no message is shown.
        if (errorType != ServerErrorType.SUCCESS)
            return;

        Dictionary<string, object> deserializedDictionary = data as Dictionary<string, object>;
        Main.instance.guildDataManager.myGuildData.DeserializeGuildInfo(deserializedDictionary);
        // Records when guild info was last fetched, in server time.
        Main.instance.myPlayerDataManager.playerData.basicData.SetGuildInfoConnectedTime(ZALLELOR.instance.serverTimestamp.GetCurrentServerTimestamp());
        
        CreateGuildInfoList();
    }

	// 맴버리스트 구성
	public void CreateGuildInfoList()
	{
		RenriVoUtility.DeleteChildObject(guildWarSelectUserGrid, true);

		GuildData guildData = Main.instance.guildDataManager.myGuildData;

		if(guildData.memberList != null)
		{
			// When the fetched data has no member list, the previous list is reused.
			_guildUserInfoList = guildData.memberList;
		}

		// 길드에 가입한 시점보다 늦게 가입한 넘들은 무시한다.
		int passedPlayerCount = 0;
		for (int i = 0; i < _guildUserInfoList.Count; ++i)
		{
			// Members whose joinedTime is later than registerTime get no entry but are counted,
			// e.g. 14 members with 2 later joiners leave 12 entries.
			if (guildData.registerTime < _guildUserInfoList[i].joinedTime)
			{
				passedPlayerCount++;
				continue;
			}
			
			GameObject o = Instantiate(guildWarSelectUserComponent) as GameObject;
			GuildWarSelectedUserComponent component = o.GetComponent<GuildWarSelectedUserComponent>();
			component.Init(_guildUserInfoList[i]);
			component.onClickCheckboxHandler = OnClickUserSelectCheckBox;
			component.transform.parent = guildWarSelectUserGrid.transform;
			component.transform.localPosition = Vector3.zero;
			component.transform.localScale = Vector3.one;
		}

		StartCoroutine(SelectGuardianAutomatically(passedPlayerCount));
		guildWarSelectUserGrid.GetComponent<UIGrid>().repositionNow = true;
	}

	IEnumerator SelectGuardianAutomatically(int passedPlayerCount)
	{
		// Waits one frame before reading the grid children, then checks the first min(entries,
		// 10): 12 entries check 10, while 7 entries check 7 and leave confirm disabled.
		yield return null;

		int playerCount = _guildUserInfoList.Count - passedPlayerCount;
		playerCount = Mathf.Min(playerCount, _maxGuardianCount);
		for(int i=0; i<playerCount; i++)
		{
			guildWarSelectUserGrid.transform.GetChild(i).GetComponent<GuildWarSelectedUserComponent>().isChecked = true;
			// Each automatic check goes through the same counter as a click.
			OnClickUserSelectCheckBox(true);
		}
	}

	// 나가기
	void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}

	// 리스트에서 선택될 때
	bool OnClickUserSelectCheckBox(bool isChecked)
	{
		// Works on a copy, so a rejected change leaves the count as it was; only going above the
		// cap is rejected, and that returns false.
		int tempGuardianCount = _guardianCount;
		if (isChecked)
		{
			tempGuardianCount++;
		}
		else
		{
			tempGuardianCount--;
		}

		if (tempGuardianCount > _maxGuardianCount)
			return false;

		_guardianCount = tempGuardianCount;

		selectedUserCountLabel.text = _guardianCount + "/" + _maxGuardianCount;
		if (_guardianCount < _maxGuardianCount)
			confirmButton.isEnabled = false;
		else
			confirmButton.isEnabled = true;

		return true;
	}

	// 확인버튼 클릭시
	void OnClickConfirmButton()
	{
		List<GuildUserInfo> resultGuildUserInfoList = new List<GuildUserInfo>();
		GuildWarSelectedUserComponent component;

		// Collects checked members in grid child order.
		for (int i = 0; i < guildWarSelectUserGrid.transform.childCount; i++)
		{
			component = guildWarSelectUserGrid.transform.GetChild(i).GetComponent<GuildWarSelectedUserComponent>();
			if (component.isChecked)
			{
				resultGuildUserInfoList.Add(component.GetGuildUserInfo());
			}
		}

		Main.instance.guildDataManager.myGuildData.RequestRegisterGuildWar(resultGuildUserInfoList, ResponseRegisterGuildWarProtecter);
	}

	void ResponseRegisterGuildWarProtecter(ServerErrorType errorType, Dictionary<string, object> p_Dic)
	{
		if (errorType != ServerErrorType.SUCCESS)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
			// After the server error is shown for five seconds, Init reruns, which resets the
			// count and fetches the member list again.
			Init(initArg);
		}
		else
		{
			// 파이브락 이벤트 추가
			FiveRocksManager.instance.TrackGuildWarRegister(Main.instance.guildDataManager.myGuildData.memberList.Count);

			// After the tracking event, shows the applied message and calls back with true before
			// closing the window.
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_GuildWarMasterApplied), 5.0f);
			if(onGuardianSelectFinished != null)
				onGuardianSelectFinished.Invoke(true);

			WindowManager.instance.PopWindow();
		}
	}
}
