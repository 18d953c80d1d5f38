/*
 * One friend row in the friends window. Init fills the profile, a mood icon from days since last
 * login, the guild info and the time since last interaction. It places the info button just after
 * the name. It then sorts this player's boosting entries with the friend into complete or pending
 * by boostingLimitTime. A complete entry shows a finished state, pending-only entries start a
 * one-second CheckTime loop, and no entries show a waiting state. The loop is cancelled on
 * disable, on destroy and when the first entry finishes.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using Player.Social;
using System.Collections.Generic;
using LocalizationSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components
{
	public class FriendListComponent : MonoBehaviour
	{
		public FriendInfo friendInfo { get; private set; }

		public List<SocialBoostingData> totalBoostingData
		{
			get
			{
				return this._totalBoostingData;
			}
		}

		private void OnDestroy()
		{
			base.CancelInvoke("CheckTime");
		}

		private void OnDisable()
		{
			// Cancelling here means a re-enabled row shows no countdown until Init is called
			// again.
			base.CancelInvoke("CheckTime");
		}

		public void Init(FriendInfo info)
		{
			this.friendInfo = info;
			string nickname = this.friendInfo.nick;
			// Names of 8 or more characters become their first 8 plus "...". An exactly
			// 8-character name also gets the dots.
			if (nickname.Length >= 8)
			{
				nickname = this.friendInfo.nick.Substring(0, 8) + "...";
			}
			this.nicknameLabel.text = nickname;
			this.levelLabel.text = this.friendInfo.level.ToString();
			this.trophyLabel.text = this.friendInfo.trophy.ToString();
			this._boostingTime = this.friendInfo.boostingTime;
			// GetDuration is read as milliseconds. Days counts whole days only, so 47 hours counts
			// as 1.
			System.TimeSpan timeSpan = System.TimeSpan.FromMilliseconds((double)JWWW.instance.serverTimestamp.GetDuration(this.friendInfo.lastLoginTime));
			// For example, with thresholds 3 and 7, a gap of 2 days shows smile, 5 shows default,
			// and 7 or more shows sad.
			if (timeSpan.Days < RenriVo.Base.ConfigDataTable.instance.timeSpanFrequentUser)
			{
				this.friendStateImage.spriteName = "CommonIcon_smile";
			}
			else if (timeSpan.Days < RenriVo.Base.ConfigDataTable.instance.timeSpanLessFrequentUser)
			{
				this.friendStateImage.spriteName = "CommonIcon_default";
			}
			else
			{
				this.friendStateImage.spriteName = "CommonIcon_sad";
			}
			if (this.friendInfo.guildUid > 0L)
			{
				string guildName = this.friendInfo.guildName;
				// Guild names longer than 12 characters are cut to 12 plus "..."; exactly 12 stays
				// whole.
				if (guildName.Length > 12)
				{
					guildName = guildName.Substring(0, 12) + "...";
				}
				this.guildnameLabel.text = guildName;
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(this.guildSymbol, this.friendInfo.guildTextureId);
			}
			else
			{
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(this.guildSymbol, this.guildnameLabel);
			}
			this.lastInteractionLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteraction), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetDuration(this.friendInfo.relationTime), false));
			float infoButtonScaledWidth = this.infoButton.transform.localScale.x * this.infoButton.transform.GetChild(0).localScale.x;
			// The button's x is the name's x plus the button's scaled width plus the name's
			// rendered width, so it sits right after the name. The button's scaled width is its
			// own x scale times its first child's.
			float x = this.nicknameLabel.transform.localPosition.x + infoButtonScaledWidth + this.nicknameLabel.transform.localScale.x * this.nicknameLabel.relativeSize.x;
			this.infoButton.transform.localPosition = new UnityEngine.Vector3(x, this.infoButton.transform.localPosition.y, this.infoButton.transform.localPosition.z);
			this._totalBoostingData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.socialData.GetTotalBoostingDataByUid(this.friendInfo.uid);
			for (int i = 0; i < this._totalBoostingData.Count; i++)
			{
				long duration = JWWW.instance.serverTimestamp.GetDuration(this._totalBoostingData[i].boostingTime);
				// Remaining is the limit minus the elapsed time, in GetDuration's units. For
				// example, a limit of 3600000 with 1000000 elapsed leaves 2600000, so the entry is
				// pending.
				long remainingTime = RenriVo.Base.ConfigDataTable.instance.boostingLimitTime - duration;
				if (remainingTime > 0L)
				{
					this._totalBoostingData[i].complete = false;
				}
				else
				{
					this._totalBoostingData[i].complete = true;
					this._completedBoostingData.Add(this._totalBoostingData[i]);
				}
			}
			// Any complete entry takes precedence. The row shows complete, a full bar and
			// friendInfo.resourceGold, and no timer starts.
			if (this._completedBoostingData.Count > 0)
			{
				this.remainedTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_Complete);
				this.progressBar.sliderValue = 1f;
				this.resourceValueLabel.text = this.friendInfo.resourceGold.ToString("#,0");
			}
			else if (this._totalBoostingData.Count > 0)
			{
				// The zero delay makes the first tick run at once and fill the labels.
				base.InvokeRepeating("CheckTime", 0f, 1f);
			}
			else
			{
				this.remainedTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_Waiting);
				this.progressBar.sliderValue = 0f;
				this.resourceValueLabel.text = this.friendInfo.resourceGold.ToString("#,0");
			}
		}

		private void CheckTime()
		{
			if (this._totalBoostingData.Count > 0)
			{
				for (int i = 0; i < this._totalBoostingData.Count; i++)
				{
					long duration = JWWW.instance.serverTimestamp.GetDuration(this._totalBoostingData[i].boostingTime);
					long remainingTime = RenriVo.Base.ConfigDataTable.instance.boostingLimitTime - duration;
					// Only the first entry drives the value, countdown and bar. Later entries only
					// trigger a refresh once they have expired.
					if (i == 0)
					{
						// The value label is rewritten only when the amount changes.
						if (this._resourceValue != this._totalBoostingData[i].resourceValue)
						{
							this._resourceValue = this._totalBoostingData[i].resourceValue;
							this.resourceValueLabel.text = this._resourceValue.ToString("#,0");
						}
						if (remainingTime > 0L)
						{
							this.remainedTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
							// Progress is elapsed divided by the limit, clamped to 0..1; for
							// example, 900 of 3600 gives 0.25.
							this.progressBar.sliderValue = UnityEngine.Mathf.Clamp((float)duration / (float)RenriVo.Base.ConfigDataTable.instance.boostingLimitTime, 0f, 1f);
						}
						else
						{
							this.remainedTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestWindow_Complete);
							this.progressBar.sliderValue = 1f;
							WindowManager.instance.GetWindow<FriendsWindow>().RefreshCompletedResources();
							// The loop stops when the first entry finishes. A later expired entry
							// keeps calling the refresh on every tick until then.
							base.CancelInvoke("CheckTime");
						}
					}
					else if (remainingTime <= 0L)
					{
						WindowManager.instance.GetWindow<FriendsWindow>().RefreshCompletedResources();
					}
				}
			}
			else
			{
				// An empty list refreshes the window once and stops the loop.
				WindowManager.instance.GetWindow<FriendsWindow>().RefreshCompletedResources();
				base.CancelInvoke("CheckTime");
			}
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickVisitButtonInPopup(object arg)
		{
			// arg is the friend uid boxed in OnClickInfoButton, so it must unbox as a long.
			base.StartCoroutine(RenriVo.Controller.Main.instance.currentController.OnClickFriendVisit((long)arg));
			PopupManager.instance.Dequeue();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickInfoButton()
		{
			UserInfoPopup.InitArguments initArguments = new UserInfoPopup.InitArguments();
			initArguments.visitUserButtonClickHandler = new UserInfoPopup.VisitUserDelegate(this.OnClickVisitButtonInPopup);
			// The uid is boxed here and handed back to OnClickVisitButtonInPopup when the popup's
			// visit button is used.
			initArguments.visitButtonArg = this.friendInfo.uid;
			PopupManager.instance.Enqueue<UserInfoPopup>(initArguments, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// needRefreshWindow must be a boxed bool. When it is true, the popup closes, the window is
		/// marked for refresh and its last tab is reloaded.
		/// </summary>
		private void CloseCurrentPopup(object needRefreshWindow)
		{
			PopupManager.instance.Dequeue();
			if ((bool)needRefreshWindow)
			{
				FriendsWindow window = WindowManager.instance.GetWindow<FriendsWindow>();
				window.needRefresh = true;
				window.RefreshLastOpenedTab();
			}
		}

		public GameObject infoButton;

		public UILabel levelLabel;

		public UILabel resourceValueLabel;

		public UILabel remainedTimeLabel;

		public UISlider progressBar;

		public UILabel nicknameLabel;

		public UILabel guildnameLabel;

		public UITexture guildSymbol;

		public UILabel trophyLabel;

		public UILabel lastInteractionLabel;

		public UISprite friendStateImage;

		private long _boostingTime;

		private int _resourceValue;

		private List<SocialBoostingData> _completedBoostingData = new List<SocialBoostingData>();

		private List<SocialBoostingData> _totalBoostingData = new List<SocialBoostingData>();
	}
}
