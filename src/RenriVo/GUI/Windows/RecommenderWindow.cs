/*
 * Shows the player's recommendation screen, where another player's nickname can be sent as a
 * recommendation, and lists the reward grades earned as others recommend this player. Init either
 * asks the server for fresh basic data or reuses what is already held. Both routes end in
 * InitInputField, which redraws every panel from the shared player basic data and the reward and
 * config tables. A submitted nickname is checked locally and then sent to the server. The reply
 * queues a one-button popup and, on success, copies back the recommended flag and redraws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;
using RenriVo.GUI.Popup;
using Player.Basic;
using RenriVo.Manager;
using Player.Inbox;

namespace RenriVo.GUI.Windows
{
	public class RecommenderWindow : BaseWindow
	{

		#region Common Variables

		public GameObject InputPanel;
		public GameObject ResultPanel;

		public UILabel recommendationCount;
		public UIInput inputNickName;
		public UILabel inputRewardGemCount;

		public GameObject submitButton;

		public GameObject nicknameInputGo; 

		public GameObject rewardCompleteGo;

		public GameObject[] rewardsCompleteTextGo;
		public UILabel[] rewardsConditionLabel;

		public GameObject[] rewardGemGo;
		public UILabel[] rewardsGemCountLabel;

		public GameObject[] rewardVoucherGo;

		public GameObject[] progressbarRewardGemGo;
		public GameObject[] progressbarHeroVoucherGemGo;

		public UILabel[] rewardsHeroLabel;

		public UISlider AchievementProgressBar;
		public UILabel[] progressBarRewardsConditionLabel;

		/// <summary>
		/// Time of the last recommendation fetch, compared against the config caching time; zero
		/// means none is known, which forces a server request in Init.
		/// </summary>
		private long _recommenderConnectedTime;
		#endregion

		#region Common Methods

		public RecommenderWindow ()
		{
		}

		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);

			// Both panels are hidden first so nothing from an earlier opening shows while a server
			// request is pending.
			InputPanel.SetActive(false);
			ResultPanel.SetActive(false);

			long connectedDuration = JWWW.instance.serverTimestamp.GetDuration(_recommenderConnectedTime);

			// Fetches again when no time is stored or the duration GetDuration reports since it
			// exceeds recommenderCachingTime; otherwise the player data already held is redrawn at
			// once, with the same steps as DidGetMyRecommendation.
			if(_recommenderConnectedTime == 0 || connectedDuration > ConfigDataTable.instance.recommenderCachingTime)
			{
				NetworkManager.instance.RequestGetMyRecommendation(DidGetMyRecommendation);
			}
			else
			{
				InitInputField();
				inputRewardGemCount.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_GemRewardUnit), ConfigDataTable.instance.inputRecommendReward);
				InputPanel.SetActive(true);
				ResultPanel.SetActive(true);
			}
		}

		/// <summary>
		/// Server callback: a failed request shows the server's error message and leaves the
		/// player's basic data untouched.
		/// </summary>
		void DidGetMyRecommendation(ServerErrorType errorType, object param)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				NguiController.instance.SystemMessage(NetworkManager.instance.GetErrorMessage(errorType), 5f);
				return;
			}
			// The reply must be a dictionary with a basicData entry. It is deserialized into the
			// shared player data before InitInputField, which reads the recommended flag and count
			// from there, so reversing the order would draw stale values.
			Dictionary<string, object> basicDataDic = (param as Dictionary<string, object>).GetObject("basicData") as Dictionary<string, object>;

			Main.instance.myPlayerDataManager.playerData.basicData.Deserialize(basicDataDic);

			InitInputField();

			inputRewardGemCount.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_GemRewardUnit), ConfigDataTable.instance.inputRecommendReward);

			InputPanel.SetActive(true);
			ResultPanel.SetActive(true);
		}

		/// <summary>
		/// Redraws all recommendation UI from player basic data and the tables; it can be called
		/// repeatedly, since every widget is given an explicit state each time.
		/// </summary>
		public void InitInputField(){
			// A player who has already recommended someone sees the completed marker in place of
			// the nickname input.
			if(Main.instance.myPlayerDataManager.playerData.basicData.recommended) {
				rewardCompleteGo.SetActive(true);
				nicknameInputGo.SetActive(false);
			} else {
				rewardCompleteGo.SetActive(false);
				nicknameInputGo.SetActive(true);
			}

			// Reward rows are keyed by name, not index: row i reads "recommendGrade{i+1}", so i =
			// 0 reads recommendGrade1. Every per-grade array must hold at least as many entries as
			// the table has rows.
			for (int i = 0; i < BasicTable.instance.recommendRewardTable.Count; i++) {
				string tableID = string.Format("recommendGrade{0}", i + 1);

				rewardsConditionLabel[i].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_ConditionUnit), BasicTable.instance.recommendRewardTable[tableID].condition);
				progressBarRewardsConditionLabel[i].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_ConditionUnit), BasicTable.instance.recommendRewardTable[tableID].condition);

				// A positive gem reward shows the gem widgets with "+N"; zero or less switches the
				// row to the hero voucher widgets, whose text is the row's own localized string
				// filled with the voucher count.
				if (BasicTable.instance.recommendRewardTable[tableID].gemReward > 0) {
					rewardGemGo[i].SetActive(true);
					progressbarRewardGemGo[i].SetActive(true);
					rewardVoucherGo[i].SetActive(false);
					progressbarHeroVoucherGemGo[i].SetActive(false);

					rewardsGemCountLabel[i].text = string.Format("+{0}", BasicTable.instance.recommendRewardTable[tableID].gemReward);
				} else {
					rewardGemGo[i].SetActive(false);
					progressbarRewardGemGo[i].SetActive(false);
					rewardVoucherGo[i].SetActive(true);
					progressbarHeroVoucherGemGo[i].SetActive(true);

					rewardsHeroLabel[i].text = string.Format(LocalizationTable.instance.GetString(BasicTable.instance.recommendRewardTable[tableID].stringId), BasicTable.instance.recommendRewardTable[tableID].heroVoucherCount);
				}
			}

			// The field is cleared and given the localized hint; OnClickSubmitButton treats text
			// equal to this hint as empty.
			inputNickName.text = string.Empty;
			inputNickName.defaultText = LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_InputNickname);

			int currentRecommendationCount = Main.instance.myPlayerDataManager.playerData.basicData.recommendation;

			recommendationCount.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_AchievementProgress), currentRecommendationCount, ConfigDataTable.instance.maxRecommendationCount);

			// The float casts keep the ratio fractional: 3 recommendations out of a maximum of 10
			// give 0.3, where integer division would give 0.
			AchievementProgressBar.sliderValue = (float)currentRecommendationCount / (float)ConfigDataTable.instance.maxRecommendationCount;

			// This loop runs over the completed-marker array rather than the table, and marks a
			// grade once the count reaches its condition: condition 5 with count 5 shows the
			// marker, count 4 hides it.
			for (int k = 0; k < rewardsCompleteTextGo.Length; k++) {
				string tableID = string.Format("recommendGrade{0}", k + 1);

				if(BasicTable.instance.recommendRewardTable[tableID].condition <= currentRecommendationCount) {
					rewardsCompleteTextGo[k].SetActive(true);
				} else {
					rewardsCompleteTextGo[k].SetActive(false);
				}
			}
		}

		public override void Close ()
		{
			base.Close ();
		}

		#endregion

		#region Touch Event

		private void	OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

		private void OnClickSubmitButton()
		{
			string nickname = inputNickName.text;

			// Rejects blank or whitespace-only text and text equal to the hint; a nickname that
			// passes is then sent as typed, without trimming.
			if(string.IsNullOrEmpty(nickname.Trim()) || string.Equals(nickname, inputNickName.defaultText)) {
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_InputNickname), 5f);

				return;
			} else if(string.Equals(nickname, Main.instance.myPlayerDataManager.playerData.basicData.nickname)) {
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_MyNickname), 5f);

				return;
			}

			NetworkManager.instance.RequestInputRecommendation(nickname, DidOnClickSubmitButton);
		}

		/// <summary>
		/// Handles the server reply to the submitted nickname; both outcomes queue a one-button
		/// popup whose OK button dequeues it through OnClickPopupOk.
		/// </summary>
		void	DidOnClickSubmitButton(ServerErrorType errorType, object param)
		{
			string	errorMessage		= null;

			Dictionary<string, object> requestParamDic = param as Dictionary<string, object>;

			var arg = new OneButtonPopup.InitArguments();

			if (errorType != ServerErrorType.SUCCESS)
			{
				errorMessage = NetworkManager.instance.GetErrorMessage(errorType);

				arg.titleText = LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_Fail);
				arg.descText = errorMessage;
				arg.resourceType = BasePopup.ResourceType.NONE;
				arg.buttonText = LocalizationTable.instance.GetString(LocalizationType.LevelUpPopup_Ok);
				arg.buttonClickHandler = OnClickPopupOk;

				PopupManager.instance.Enqueue<OneButtonPopup>(arg, BasePopup.PopupType.NORMAL);
			}
			else
			{
				// The inbox is refreshed from the server, and OnRefreshServerInboxData updates the
				// build HUD's inbox count once that finishes.
				Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData, true);

				arg.titleText = LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_Succeed);
				arg.descText = LocalizationTable.instance.GetString(LocalizationType.RecommederWindow_SucceedMessage);
				arg.resourceType = BasePopup.ResourceType.NONE;
				arg.buttonText = LocalizationTable.instance.GetString(LocalizationType.LevelUpPopup_Ok);
				arg.buttonClickHandler = OnClickPopupOk;

				PopupManager.instance.Enqueue<OneButtonPopup>(arg, BasePopup.PopupType.NORMAL);

				// Only the "RECOMMENDED" flag is copied back, then the panels are rebuilt so
				// the input is swapped for the completed state.
				Dictionary<string, object> basicDataDic = requestParamDic.GetObject("basicData") as Dictionary<string, object>;
				
				Main.instance.myPlayerDataManager.playerData.basicData.recommended = basicDataDic.GetBool("RECOMMENDED");

				InitInputField();
			}
		}

		private void OnRefreshServerInboxData()
		{
			NguiController.instance.buildHud.GetComponent<RenriVo.GUI.Hud.BuildHud>().CheckInboxCount();
		}

		void OnClickPopupOk(object arg)
		{
			PopupManager.instance.Dequeue();
		}
		#endregion

		#region Battle Log Response

		/// <summary>
		/// Ignores the dictionary it receives and only redraws from the player data already held.
		/// </summary>
		private void ResponseReadAllForAttack(Dictionary<string, object> myPlayerDataDic)
		{
			InitInputField();
		}
		#endregion
	}
}
