/*
 * Displays one achievement's progress entry and handles claiming its reward. Init stores the
 * AchievementProgressData that every other method reads, then RefreshUi picks a display mode,
 * lights the stars, fills the localized text, reward icon and progress count, and updates the
 * overall tally on the parent AchievementWindow. A claim click reports completion to the platform
 * game service, logs it to the server, plays sound and star effects, refreshes the HUD achievement
 * badge, and redraws the entry after a one-second pause.
 */
using UnityEngine;
using RenriVo.Manager;
using RenriVo.Manager.GameService;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Windows;
using Player;
using Player.Inbox;
using Player.Achievement;
using System.Collections;
using LocalizationSystem;

namespace RenriVo.GUI.BaseSystem.Achievement
{
	public class AchievementComponent : MonoBehaviour
	{
		public GameObject progressStepGo;
		public GameObject completeStepGo;
		public GameObject[] starGos;
		public GameObject[] starAnimationGos;
		public GameObject claimRewardButtonGo;
		public GameObject rewardInfoGo;
		public UILabel achievementTitleLabel;
		public UILabel achievementDescLabel;
		public UILabel rewardLabel;
		public UILabel expRewardLabel;
		public UILabel progressCountLabel;
		public UILabel completeLabel;
		public UISlider progressBar;
		public UITexture rewardTypeTexture;

		/// <summary>
		/// Set only by Init; RefreshUi does nothing while it is null.
		/// </summary>
		private AchievementProgressData _progressData;

		public void Init(AchievementProgressData progressData)
		{
			_progressData = progressData;

			RefreshUi();
		}

		public void RefreshUi()
		{
			if (_progressData == null)
				return;

			AchievementItem achievementItem = _progressData.GetCurrentAchievement();

			// Set mode
			if (_progressData.IsGetReward)
			{
				// A reward waiting to be claimed is checked before the step, so it gets the
				// completed layout with reward info and the claim button.
				completeStepGo.SetActive(true);
				progressStepGo.SetActive(false);

				rewardInfoGo.SetActive(true);
				claimRewardButtonGo.SetActive(true);
				completeLabel.gameObject.SetActive(false);
			}
			else if (_progressData.step == 3)
			{
				// Step 3 counts as fully done: the completed layout shows only the done label,
				// with no reward info or claim button.
				completeStepGo.SetActive(true);
				progressStepGo.SetActive(false);

				rewardInfoGo.SetActive(false);
				claimRewardButtonGo.SetActive(false);
				completeLabel.gameObject.SetActive(true);
			}
			else
			{
				completeStepGo.SetActive(false);
				progressStepGo.SetActive(true);

				rewardInfoGo.SetActive(true);
				completeLabel.gameObject.SetActive(false);
			}

			// Set star mode
			int startCount = _progressData.GetCurrentStarCount();
			// The first startCount of the three stars are lit, e.g. a count of 2 lights stars 0
			// and 1; both star arrays need at least three entries.
			for (int i = 0; i < 3; i++)
				starGos[i].SetActive(i < startCount ? true : false);

			// Star animations are cleared so that only the one started by a claim plays.
			for (int i = 0; i < 3; i++)
				starAnimationGos[i].SetActive(false);

			// Set string
			achievementTitleLabel.text = LocalizationTable.instance.GetString(achievementItem.namedesc);
			achievementDescLabel.text = string.Format(LocalizationTable.instance.GetString(achievementItem.desc), achievementItem.count);
			completeLabel.text = LocalizationTable.instance.GetString(LocalizationType.AchievementWindow_Done);

			// Set reward type
			InboxItemType inboxItemType = achievementItem.rewardItemType;
			// Currency rewards load fixed icons, and exp stones use the thumbnail of the stone
			// table found by rewardId; any other type keeps the texture set before.
			switch (inboxItemType)
			{
				case InboxItemType.GOLD:
					rewardTypeTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
					break;
				case InboxItemType.NECTAR:
					rewardTypeTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/NectarNoTrim");
					break;
				case InboxItemType.AETHER:
					rewardTypeTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/AetherNoTrim");
					break;
				case InboxItemType.GEM:
					rewardTypeTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
					break;
				case InboxItemType.EXP_STONE:
					Player.Hero.HeroExpStoneTable heroExpStoneTable = Player.Hero.HeroTable.instance.GetHeroExpStoneTable(achievementItem.rewardId);
					if (heroExpStoneTable != null)
						rewardTypeTexture.mainTexture = heroExpStoneTable.thumbnail;
					break;
			}

			// Set reward string
			int rewardCount = achievementItem.rewardCount;
			// The "#,0" format groups thousands, so 12500 becomes 12,500 where the culture groups
			// with commas.
			rewardLabel.text = rewardCount.ToString("#,0");
			expRewardLabel.text = achievementItem.expReward.ToString();

			// Set count label string
			if (_progressData.currentTargetCount > achievementItem.count)
				progressCountLabel.text = achievementItem.count + "/" + achievementItem.count;
			else
				progressCountLabel.text = _progressData.currentTargetCount + "/" + achievementItem.count;
			// The label above caps the current count at the target, e.g. 7 of 5 shows 5/5, while
			// the bar uses the raw ratio, here 1.4.
			progressBar.sliderValue = (float)_progressData.currentTargetCount / achievementItem.count;

			// Update completeLabel
			AchievementWindow achievementWindow = WindowManager.instance.GetWindow<AchievementWindow>();
			// The window tally sets completed steps against three steps per achievement, e.g. 10
			// achievements give a total of 30.
			if (achievementWindow != null)
			{
				Player.AchievementData achievementData = Main.instance.myPlayerDataManager.playerData.achievementData;
				achievementWindow.completeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AchievementWindow_Progress), achievementData.GetStepCount(), achievementData.achievementProgressDataList.Count * 3);
			}
		}

		#region Packet sending
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickClaimButton()
		{
			// Update score
			switch (JWWW.instance.myIni.marketType)
			{
				// Completion is reported as 100 percent under the store-specific id; market types
				// other than these two report nothing.
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					GameServiceManager.instance.SetAchievementProgress(GameServiceManager.GameServiceType.GameCenter, _progressData.GetCurrentAchievement().appstoreId, 100f);
					break;
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					GameServiceManager.instance.SetAchievementProgress(GameServiceManager.GameServiceType.GooglePlay, _progressData.GetCurrentAchievement().androidId, 100f);
					break;
			}

			// Log action
			NetworkManager.instance.RequestActionLogAchievementComplete(_progressData);

			// Play sound
			if (Base.Settings.instance.sound && AudioController.IsPlaying("Achievement_GetReward") == false)
				AudioController.Play("Achievement_GetReward");

			// Play effect
			AchievementWindow achievementWindow = WindowManager.instance.GetWindow<AchievementWindow>();
			// Turning the firework off first restarts it even if it is still active from an
			// earlier claim.
			achievementWindow.fireworkEffectGo.SetActive(false);
			achievementWindow.fireworkEffectGo.SetActive(true);
			// Plays the animation of the star just earned, e.g. a star count of 2 starts index 1.
			starAnimationGos[_progressData.GetCurrentStarCount() - 1].SetActive(true);

			// Check Achievement count
			NguiController.instance.buildHud.GetComponent<BuildHud>().CheckAchievementCount();

			// Apply mode
			StartCoroutine(RefreshUiIntervalCallback());
		}

		/// <summary>
		/// Hides the claim button at once, waits one second of scaled game time, then redraws from
		/// _progressData.
		/// </summary>
		IEnumerator RefreshUiIntervalCallback()
		{
			// Deactivate claim button
			claimRewardButtonGo.SetActive(false);

			yield return new WaitForSeconds(1.0f);

			RefreshUi();
		}
		#endregion
	}
}
