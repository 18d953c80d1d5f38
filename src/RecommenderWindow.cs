/*
 * Shows the referral screen, where the player can enter another player's nickname once and sees a
 * reward board and progress bar for how many players they have recommended. Init either asks the
 * server for fresh recommendation data or reuses the local player data directly. On the server
 * path, the handler first writes the response into the shared player data. Both paths end in
 * InitInputField, which builds every label and toggle from the player data, the reward table and
 * config values. Submitting a nickname passes local checks, then a server request whose handler
 * shows a result popup, updates the recommended flag and rebuilds the UI.
 */
using UnityEngine;
using System.Collections.Generic;
using JWWW;
using RenriVo;
using RenriVo.Base;
using Player.Basic;

public class RecommenderWindow : BaseWindow
{
	#region UI 오브젝트 관련
	public GameObject	InputPanel;
	public GameObject	ResultPanel;

	public UILabel	recommendationCount;

	public UIInput	inputNickName;
	public UILabel	inputRewardGemCount;
	public GameObject submitButton;

	// 입력 / 완료 묶음
	public GameObject nicknameInputGo;
	/// <summary>
	/// Exactly one of nicknameInputGo and rewardCompleteGo is active, chosen by the player's
	/// recommended flag.
	/// </summary>
	public GameObject rewardCompleteGo;


	// 보상 보드차트 아이콘들
	public GameObject[] rewardsCompleteTextGo;		// 받은거 표시
	public UILabel[] rewardsConditionLabel;			// 조건(예) 5명 초대시) 값 대입

	public GameObject[] rewardGemGo;
	public UILabel[] rewardsGemCountLabel;			// 젬 값 대입

	public GameObject[] rewardVoucherGo;
	public GameObject[] progressbarRewardGemGo;
	public GameObject[] progressbarHeroVoucherGemGo;
	public UILabel[] rewardsHeroLabel;				// 히어로 값 대입

	// 진행 바차트
	public UISlider AchievementProgressBar;			// 진행 슬라이드 바

	public UILabel[] progressBarRewardsConditionLabel;
	#endregion

	/// <summary>
	/// Server time of the last recommendation fetch; a value of zero forces a new request in Init.
	/// </summary>
	private long _recommenderConnectedTime;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// Both panels stay hidden until the data read by InitInputField is in place.
		InputPanel.SetActive(false);
		ResultPanel.SetActive(false);

		long duration = JWWW.JWWW.instance.serverTimestamp.GetDuration(_recommenderConnectedTime);
		// Fetches again when nothing is cached or the cache is older than the configured caching
		// time; otherwise it builds the UI from the player data already held locally.
		if (_recommenderConnectedTime == 0 || duration > ConfigDataTable.instance.recommenderCachingTime)
		{
			NetworkManager.instance.RequestGetMyRecommendation(DidGetMyRecommendation);
		}
		else
		{
			InitInputField();
			// The {0} in the localized unit string receives the configured gem reward for entering
			// a recommender.
			inputRewardGemCount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_GemRewardUnit)
				, ConfigDataTable.instance.inputRecommendReward);

			InputPanel.SetActive(true);
			ResultPanel.SetActive(true);
		}
	}

	/// <summary>
	/// On an error the message is shown and nothing else is done. Otherwise the handler expects param to hold a "basicData" dictionary,
	/// which is deserialized into the local player data before the UI is built from it.
	/// </summary>
	private void DidGetMyRecommendation(ServerErrorType errorType, object param)
	{
		if (errorType != RenriVo.Base.ServerErrorType.NONE)
		{
			NguiController.instance.SystemMessage(NetworkManager.instance.GetErrorMessage(errorType), 5);
			return;
		}

		Dictionary<string, object> paramDic = param as Dictionary<string, object>;

		// The server's basicData is deserialized into the local player data, so the recommended
		// flag and recommendation count read in InitInputField come from this response.
		Dictionary<string, object> basicDataDic = paramDic.GetObject("basicData") as Dictionary<string, object>;
		Main.instance.myPlayerDataManager.playerData.basicData.Deserialize(basicDataDic);

		// The UI is built only after the data is stored, because InitInputField reads it back from
		// the player data.
		InitInputField();
		inputRewardGemCount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_GemRewardUnit)
				, ConfigDataTable.instance.inputRecommendReward);

		InputPanel.SetActive(true);
		ResultPanel.SetActive(true);
	}

	// 양측 공통
	public void InitInputField()
	{
		// 입력 or 완료 전환
		if (Main.instance.myPlayerDataManager.playerData.basicData.recommended) // 추천인 입력 했다,
		{
			// Called on both Init paths and after a successful submit; a player who already
			// entered a recommender sees the completion view instead of the nickname input.
			rewardCompleteGo.SetActive(true);
			nicknameInputGo.SetActive(false);
		}
		else // 아직 안 했다.
		{
			rewardCompleteGo.SetActive(false);
			nicknameInputGo.SetActive(true);
		}

		// 초기화
		for (int i = 0; i < BasicTable.instance.recommendRewardTable.Count; i++)
		{
			// Rows are looked up by name, so i = 0 reads recommendGrade1, i = 1 reads
			// recommendGrade2, and every key up to the table's Count must exist.
			string key = "recommendGrade" + (i + 1);

			// 조건 명 대입	(예) 20명 초대시 - {0})
			rewardsConditionLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_ConditionUnit), BasicTable.instance.recommendRewardTable[key].condition);
			// The same condition text goes to the reward board and to the marker under the
			// progress bar.
			progressBarRewardsConditionLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_ConditionUnit), BasicTable.instance.recommendRewardTable[key].condition);
			
			// 보상이 젬 이라면,
			if (BasicTable.instance.recommendRewardTable[key].gemReward > 0)
			{
				// A positive gemReward makes this a gem reward, showing the gem icons on board and
				// bar and hiding the voucher icons; zero or less falls to the voucher branch.
				rewardGemGo[i].SetActive(true);
				progressbarRewardGemGo[i].SetActive(true);
				rewardVoucherGo[i].SetActive(false);
				progressbarHeroVoucherGemGo[i].SetActive(false);

				rewardsGemCountLabel[i].text = string.Format("+{0}", BasicTable.instance.recommendRewardTable[key].gemReward);
			}
			else	// 보상이 기사단 모집권 이라면,
			{
				rewardGemGo[i].SetActive(false);
				progressbarRewardGemGo[i].SetActive(false);
				rewardVoucherGo[i].SetActive(true);
				progressbarHeroVoucherGemGo[i].SetActive(true);

				// The row's own stringId selects the localized format, which is filled with
				// heroVoucherCount.
				rewardsHeroLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(BasicTable.instance.recommendRewardTable[key].stringId)
					, BasicTable.instance.recommendRewardTable[key].heroVoucherCount);
			}
		}

		// 닉네임 입력 박스 텍스트
		inputNickName.text = string.Empty;
		// OnClickSubmitButton also compares against this placeholder text to reject an untouched
		// field.
		inputNickName.defaultText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_InputNickname);

		// 프로그레스바 & 진행상황 텍스트
		int recCount = Main.instance.myPlayerDataManager.playerData.basicData.recommendation;
		recommendationCount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_AchievementProgress)
			, recCount, ConfigDataTable.instance.maxRecommendationCount);
		// Fraction of the maximum: 5 recommendations against a maximum of 20 gives 0.25, and the
		// float cast keeps the division from truncating to 0.
		AchievementProgressBar.sliderValue = recCount / (float)ConfigDataTable.instance.maxRecommendationCount;

		// 보상 받은 마크
		for (int i = 0; i < rewardsCompleteTextGo.Length; i++)
		{
			// This loop runs over the length of the completion marks rather than the table count,
			// so the table needs a row for each mark.
			string key = "recommendGrade" + (i + 1);

			// A grade counts as reached once its condition is at or below the current count; a
			// condition of 5 is marked at 5 or more recommendations.
			if (BasicTable.instance.recommendRewardTable[key].condition <= recCount)
			{
				rewardsCompleteTextGo[i].SetActive(true);
			}
			else
			{
				rewardsCompleteTextGo[i].SetActive(false);
			}
		}
	}

	public override void Close()
	{
		base.Close();
	}

	private void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}

	private void OnClickSubmitButton()
	{
		string nick = inputNickName.text;

		// Rejects empty or whitespace-only input and the placeholder text; the nickname that
		// passes is sent untrimmed.
		if (string.IsNullOrEmpty(nick.Trim()) || nick == inputNickName.defaultText)
		{
			NguiController.instance.SystemMessage(
				LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_InputNickname),
				5);
			return;
		}

		// An exact, case-sensitive match with the player's own nickname is refused before any
		// request is made.
		if(nick == Main.instance.myPlayerDataManager.playerData.basicData.nickname)
		{
			NguiController.instance.SystemMessage(
				LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_MyNickname),
				5);
			return;
		}

		// DidOnClickSubmitButton receives the server outcome.
		NetworkManager.instance.RequestInputRecommendation(nick, DidOnClickSubmitButton);
	}

	private void DidOnClickSubmitButton(ServerErrorType errorType, object param)
	{
		string	errorMessage = null;
		Dictionary<string, object> paramDic = param as Dictionary<string, object>;
		
		OneButtonPopup.InitArguments popupArg = new OneButtonPopup.InitArguments();
		// Both branches enqueue the same kind of one-button popup whose OK only dequeues it; they
		// differ in title, text and follow-up work.
		if (errorType != RenriVo.Base.ServerErrorType.NONE)
		{
			errorMessage = NetworkManager.instance.GetErrorMessage(errorType);

			popupArg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_Fail);
			popupArg.descText = errorMessage;
			popupArg.resourceType = BasePopup.ResourceType.NONE;
			popupArg.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LevelUpPopup_Ok);
			popupArg.buttonClickHandler = OnClickPopupOk;
			PopupManager.instance.Enqueue<OneButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
		}
		else
		{
			// The inbox is refreshed so reward mail can appear, and its callback updates the HUD
			// inbox count.
			Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData, true);

			popupArg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_Succeed);
			popupArg.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_SucceedMessage);
			popupArg.resourceType = BasePopup.ResourceType.NONE;
			popupArg.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LevelUpPopup_Ok);
			popupArg.buttonClickHandler = OnClickPopupOk;
			PopupManager.instance.Enqueue<OneButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);

			// Only the recommended flag is taken from the response, from basicData's
			// RECOMMENDATION entry; InitInputField then switches to the completion view when the
			// flag is true.
			Dictionary<string, object> basicDataDic = paramDic.GetObject("basicData") as Dictionary<string, object>;
			Main.instance.myPlayerDataManager.playerData.basicData.recommended = basicDataDic.GetBool("RECOMMENDATION");

			InitInputField();
		}
	}

	private void OnRefreshServerInboxData()
	{
		// Recounts inbox items on the build HUD once the refresh completes.
		NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
	}

	private void OnClickPopupOk(object arg)
	{
		PopupManager.instance.Dequeue();
	}


	/// <summary>
	/// Ignores its argument and only rebuilds the UI from the current local player data.
	/// </summary>
	private void ResponseReadAllForAttack(Dictionary<string, object> myPlayerDataDic)
	{
		InitInputField();
	}
}
