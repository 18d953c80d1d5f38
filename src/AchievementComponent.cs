/*
 * Shows one achievement's progress row and handles claiming its reward. Init stores the progress
 * data, and RefreshUi rebuilds every widget from it. RefreshUi picks a claimable, finished or
 * in-progress layout and also updates the achievement window's overall step count. Claiming
 * reports the achievement to the platform game service and the server, plays sound and effects,
 * hides the claim button and refreshes the row one second later.
 */
using UnityEngine;
using System.Collections;

public class AchievementComponent : MonoBehaviour {

	public GameObject progressStepGo;
	public GameObject completeStepGo;
	public GameObject[] starGos;
	public GameObject[] starAnimationGos;

	public GameObject claimRewardButtonGo;
	public GameObject rewardInfoGo;

	public UILabel achievementTitleLabel;
	public UILabel achievementDescLabel;
	public UILabel gemRewardLabel;
	public UILabel expRewardLabel;
	public UILabel progressCountLabel;
	public UILabel completeLabel;
	
	public UISlider progressBar;

	/// <summary>
	/// Null until Init; RefreshUi does nothing while it is null.
	/// </summary>
	private Player.AchievementProgressData _progressData;
	
	public void Init(Player.AchievementProgressData progressData) {
		_progressData = progressData;
		RefreshUi();
	}
	
	public void RefreshUi()	{
		if (_progressData == null) {
			return;
		}

		Player.Achievement.AchievementItem achievementItem = _progressData.GetCurrentAchievement();

		// A claimable reward is checked first, so it wins even when step is 3. Step 3 without a
		// pending reward shows the done label with no reward info or claim button.
		if (_progressData.IsGetReward) {
			completeStepGo.SetActive(true);
			progressStepGo.SetActive(false);
			rewardInfoGo.SetActive(true);
			claimRewardButtonGo.SetActive(true);
			
			completeLabel.gameObject.SetActive(false);
		}
		else if (_progressData.step == 3) {
			completeStepGo.SetActive(true);
			progressStepGo.SetActive(false);
			rewardInfoGo.SetActive(false);
			claimRewardButtonGo.SetActive(false);
			
			completeLabel.gameObject.SetActive(true);
		}
		else {
			completeStepGo.SetActive(false);
			progressStepGo.SetActive(true);
			rewardInfoGo.SetActive(true);
			
			completeLabel.gameObject.SetActive(false);
		}

		// setup star num
		for(int i=0; i<_progressData.GetCurrentStarCount(); i++) {
			// This loop only switches stars on, the first GetCurrentStarCount of them, so starGos
			// must hold at least that many.
			starGos[i].SetActive(true);
		}
		
		// setup labels
		achievementTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(achievementItem.namedesc);
		achievementDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(achievementItem.desc), achievementItem.count);
		completeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AchievementWindow_Done);
		gemRewardLabel.text = achievementItem.gemReward.ToString();
		expRewardLabel.text = achievementItem.expReward.ToString();
		// The label caps the shown count at the target, e.g. 12 of 10 shows 10/10, while the
		// slider below uses the raw ratio 1.2.
		if (_progressData.currentTargetCount > achievementItem.count) {
			progressCountLabel.text = string.Format("{0}/{1}", achievementItem.count, achievementItem.count);
		}
		else {
			progressCountLabel.text = string.Format("{0}/{1}", _progressData.currentTargetCount, achievementItem.count);
		}

		// setup slider
		progressBar.sliderValue = (float)_progressData.currentTargetCount/(float)achievementItem.count;
		
		// update window step count
		AchievementWindow achievementWindow = WindowManager.instance.GetWindow<AchievementWindow>();
		if (achievementWindow != null) {
			Player.AchievementData achievementData = Main.instance.myPlayerDataManager.playerData.achievementData;
			// Each achievement counts three steps, so with 5 achievements the total shown is 15.
			achievementWindow.completeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AchievementWindow_Progress),
			                                                    achievementData.GetStepCount(),
			                                                    achievementData.achievementProgressDataList.Count*3);
		}
	}
	
	
	void OnClickClaimButton() {
		// set achievement progress
		switch (JWWW.instance.myIni.marketType) {
		// Only the App Store and Google Play global markets report to a game service, always as
		// 100 percent complete.
		case	JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			GameServiceManager.instance.SetAchievementProgress(GameServiceManager.GameServiceType.GameCenter, _progressData.GetCurrentAchievement().appstoreId, 100);
			break;
			
		case	JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
			GameServiceManager.instance.SetAchievementProgress(GameServiceManager.GameServiceType.GooglePlay, _progressData.GetCurrentAchievement().androidId, 100);
			break;
			
		default:
			break;
		}

		NetworkManager.instance.RequestActionLogAchievementComplete(_progressData);
		
		if(Settings.instance.sound && !AudioController.IsPlaying("LevelUp") && AudioController.IsValidAudioID("Achievement_GetReward")) {
			AudioController.Play("Achievement_GetReward");
		}
		
		AchievementWindow achievementWindow = WindowManager.instance.GetWindow<AchievementWindow>();
		// Turned off then on so the effect restarts even if it is still active. The star animation
		// after it is picked by the current star count, e.g. 2 stars plays starAnimationGos[1].
		achievementWindow.fireworkEffectGo.SetActive(false);
		achievementWindow.fireworkEffectGo.SetActive(true);

		// show star animation.
		starAnimationGos[_progressData.GetCurrentStarCount()-1].SetActive(true);
		
		NguiController.instance.buildHud.GetComponent<BuildHud>().CheckAchievementCount();
		// Started by name, so it can also be stopped by name.
		StartCoroutine("RefreshUiIntervalCallback");
	}
	
	IEnumerator RefreshUiIntervalCallback() {
		// The button is hidden at once so it can't be pressed again during the one-second wait
		// before RefreshUi.
		claimRewardButtonGo.SetActive(false);
		yield return new WaitForSeconds(1f);
		RefreshUi();
	}
}
