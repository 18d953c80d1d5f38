/*
 * Runs the build-mode HUD. On Start and on every later enable, Init hides the badges and event
 * icons and then rebuilds them from player data, EventManager and the shop tables. Each frame,
 * Update redraws a badge only after a Check method sets its pending count or flag. It also ticks
 * the shield, special-offer and special-defense countdowns, toggles the VIP-warning and
 * monthly-card icons, and polls guild war status. Two coroutines run beside it: one clears expired
 * boosting coupons every second, and one shows queued broadcast messages. Click handlers push
 * windows or popups; many call QuitSelectMoveMode first.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Bg;
using Player.Boosting;
using Player.Boosting.Tables;
using Player.Guild;
using Player.Vip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
	public class BuildHud : RenriVo.GUI.Hud.Hud
	{
		private const float ONE_MINUTE = 60f;

		/// <summary>
		/// Latest shield remaining time from Update; it is clamped to 0 once the shield has run
		/// out.
		/// </summary>
		private long _curShieldRemainedTime = -1L;

		/// <summary>
		/// While true, Update recomputes the shield label even when shieldEndTime is 0, so the "no
		/// shield" text gets drawn. Init raises it, and Update lowers it the first time the
		/// computed time differs from the previous one.
		/// </summary>
		public bool isChangedShieldTime = true;

		/// <summary>
		/// Maps each shop category to the number of Bg objects that can still be bought at the
		/// current town hall level. CheckAvailableBgCount rebuilds it from scratch each time it
		/// runs.
		/// </summary>
		public Dictionary<ShopTable.ShopCategory, int> buyableBgTypes = new Dictionary<ShopTable.ShopCategory, int>();

		public GameObject specialDefenseEffect;

		public GameObject specialDefenseGo;

		public UILabel specialDefenseRemainingLabel;

		public UILabel specialDefenseLabel;

		public GameObject specialOfferButton;

		public UILabel specialOfferRemaningTimeLabel;

		public GameObject shopEventIcon;

		public GameObject gemEventIcon;

		public GameObject builderEventIcon;

		public GameObject shieldEventIcon;

		public GameObject shieldVipMark;

		public GameObject battleEventIcon;

		public UILabel battleEventLabel;

		public GameObject heroEventIcon;

		public GameObject oneBoostingGo;

		public UITexture oneBoostingTexture;

		public UILabel oneBoostingRemaningTimeLabel;

		public GameObject moreBoostingGo;

		public UITexture moreBoostingTexture;

		public UILabel moreBoostingRemaningTimeLabel;

		public GameObject everyPlayHud;

		public GameObject newBattleLogIcon;

		public GameObject guildIconButton;

		public GameObject guildWarIconButtonGo;

		public GameObject guildWarIconEffectGo;

		public GameObject newGuildMsgCountGo;

		public GameObject monthlyCardIcon;

		public UILabel remainShieldTime;

		public GameObject dailyRewardButton;

		public GameObject newBgCountGo;

		public GameObject achievementBarGo;

		public GameObject starterPackButtonGo;

		public UILabel newBgCountLabel;

		public GameObject inboxCountGo;

		public UILabel inboxCountLabel;

		public GameObject newAchievementGo;

		public UILabel newAchievementLabel;

		public GameObject remainingSummonCount;

		public UILabel remainingSummonCountLabel;

		public GameObject vipWarnGo;

		public Animator shopEventAnimator;

		private List<BoostingCouponType> expiredCouponTypeList = new List<BoostingCouponType>();

		private BoostingCouponType boostingCouponType = BoostingCouponType.NONE;

		/// <summary>
		/// The active mission-defense event chosen by SetSpecialMissionIcon. Update counts down its
		/// closeTime and endTime only while specialDefenseGo is active.
		/// </summary>
		private RenriVo.Base.Event.MissionDefense _missionDefenseEvent;

		/// <summary>
		/// Last shield time drawn. Update rewrites the label only when the new value differs, so
		/// the text changes at most once per distinct value.
		/// </summary>
		private long _prevShieldRemainedTime;

		/// <summary>
		/// Pending count for the new-Bg badge. A value of -1 means there is nothing to redraw:
		/// CheckAvailableBgCount sets the total, and Update draws it and sets it back to -1.
		/// </summary>
		private int _newBgObjectCount;

		/// <summary>
		/// Works as a pair with _updateInboxCount. CheckInboxCount and UpdateInboxCount change the
		/// count and raise the flag; Update draws the badge once and lowers the flag.
		/// </summary>
		private int _inboxCount;

		private bool _updateInboxCount;

		/// <summary>
		/// Same scheme as the inbox pair: CheckAchievementCount fills the count and raises
		/// _updateAchievementCount for the next Update.
		/// </summary>
		private int _achievementCount;

		private bool _updateAchievementCount;

		public GameObject feverEffectGo;

		public GameObject hideBtnGo;

		/// <summary>
		/// Looked up from feverEffectGo's children each time SetFeverMode turns fever on.
		/// </summary>
		private JSpritePlane jSpritePlaneFeverEffect;

		public UISprite imageAttack;

		/// <summary>
		/// Init sets this to -1, so the first frame with an active special offer always writes the
		/// label.
		/// </summary>
		private long _oldSpecialOfferRemainingTime;

		private long _oldSpecialDefenseRemainingTime;

		public UIBroadcastingInfo uiBroadcastingInfo;

		/// <summary>
		/// Tweens played only by hideHudAll.
		/// </summary>
		public TweenPosition[] tweenPositionList1;

		/// <summary>
		/// Tweens shared by hideHudPartial and hideHudAll. A partial hide owns their state, so a
		/// full show does not bring them back.
		/// </summary>
		public TweenPosition[] tweenPositionList2;

		public GameObject VIPGo;

		public UISprite vipGradeSprite;

		public GameObject SettingsGo;

		/// <summary>
		/// Stops Update from sending another status request on every frame after the guild war
		/// phase time has passed. ResponseGuildWarStatus clears it on success; a failed response
		/// returns before clearing it, which leaves only Init to lower it.
		/// </summary>
		private bool _isGuildWarStatusReceiving;

		/// <summary>
		/// Seconds of frame time gathered while guild war status is READY. Update sends a status
		/// request each time it reaches 60.
		/// </summary>
		private float _elapsedTime;

		private BoostingData _boostingData;

		private Coroutine _coroutineForShowBroadcasting;

		/// <summary>
		/// Position of the Settings button, captured in Start before anything moves it.
		/// RefreshVIPButton puts the button back here when the VIP button is shown.
		/// </summary>
		private Vector3 _orgSettingPos;

		/// <summary>
		/// In Unity, OnEnable runs before Start on the first activation. This flag keeps OnEnable
		/// from calling Init until Start has captured _orgSettingPos and run Init itself.
		/// </summary>
		private bool _isStarted;

		private bool _hideHudpartial;

		/// <summary>
		/// Sprite names that SetFeverMode swaps on imageAttack.
		/// </summary>
		public string imageAttackNormal = "HudIcon_Big_Attack";

		public string imageAttackFever = "HudIcon_Big_AttackFever";

		/// <summary>
		/// Toggles the HUD parts in tweenPositionList2. NGUI's TweenPosition.Play(true) plays
		/// forward to hide them and Play(false) plays in reverse to show them. The guide hint panel
		/// is faded to alpha 0 while hidden and back to 1 when shown.
		/// </summary>
		public bool hideHudPartial
		{
			get
			{
				return this._hideHudpartial;
			}
			set
			{
				this._hideHudpartial = value;
				if (this._hideHudpartial)
				{
					NguiController.instance.SetGuideHintUIPanelAlpha(0f);
				}
				else
				{
					NguiController.instance.SetGuideHintUIPanelAlpha(1f);
				}
				TweenPosition[] partialTweens = this.tweenPositionList2;
				for (int i = 0; i < partialTweens.Length; i++)
				{
					TweenPosition tweenPosition = partialTweens[i];
					tweenPosition.Play(value);
				}
			}
		}

		/// <summary>
		/// Write-only switch for the whole HUD. The shared list 2 is skipped while a partial hide
		/// is active, so showing everything again does not reveal the parts the player chose to
		/// hide.
		/// </summary>
		public bool hideHudAll
		{
			set
			{
				TweenPosition[] fullTweens = this.tweenPositionList1;
				for (int i = 0; i < fullTweens.Length; i++)
				{
					TweenPosition tweenPosition = fullTweens[i];
					tweenPosition.Play(value);
				}
				if (!this._hideHudpartial)
				{
					TweenPosition[] partialTweens = this.tweenPositionList2;
					for (int j = 0; j < partialTweens.Length; j++)
					{
						TweenPosition partialTween = partialTweens[j];
						partialTween.Play(value);
					}
				}
			}
		}

		/// <summary>
		/// Hides badges and event icons first, then lets the Check and Set calls turn them back on.
		/// This order matters because CheckEventMark only ever turns the battle and hero icons on,
		/// and SetSpecialMissionIcon only ever shows its icon.
		/// </summary>
		private void Init()
		{
			Main.instance.backButtonAction = null;
			this._boostingData = Main.instance.myPlayerDataManager.playerData.boostingData;
			this.specialDefenseGo.SetActive(false);
			this.specialOfferButton.SetActive(false);
			this.newBgCountGo.SetActive(false);
			this.inboxCountGo.SetActive(false);
			this.newAchievementGo.SetActive(false);
			this.shopEventIcon.SetActive(false);
			this.heroEventIcon.SetActive(false);
			this.battleEventIcon.SetActive(false);
			this.gemEventIcon.SetActive(false);
			// The hide button is only offered when the player's hudToggle setting is on.
			if (Main.instance.myPlayerDataManager.hudToggle)
			{
				this.hideBtnGo.SetActive(true);
			}
			else
			{
				this.hideBtnGo.SetActive(false);
			}
			// The daily reward button stays hidden while recording mode is enabled, even if a
			// reward is pending.
			this.dailyRewardButton.SetActive(Main.instance.myPlayerDataManager.showDailyReward && !EveryPlayManager.instance.IsRecordingModeEnabled());
			this.isChangedShieldTime = true;
			this._newBgObjectCount = 0;
			this._oldSpecialOfferRemainingTime = -1L;
			this._isGuildWarStatusReceiving = false;
			// Restarts the 60-second guild war poll from zero on each enable.
			this._elapsedTime = 0f;
			this.CheckAvailableBgCount();
			this.CheckInboxCount();
			this.CheckEventMark();
			this.CheckSummonCount();
			this.SetGuildIcon();
			this.SetGuildWarIcon();
			this.SetSpecialMissionIcon();
			this.SetFeverMode();
			this.SetBroadcasting();
			this.SetEveryPlayUI();
			// Init is the only place the coupon loop is started. Unity stops a behaviour's
			// coroutines when its GameObject is deactivated, so each enable begins one fresh loop.
			this.StartBoostingCouponCheck();
			this.RefreshVIPButton();
		}

		/// <summary>
		/// With a VIP grade above 0, the VIP button is shown and Settings goes back to its captured
		/// position. At grade 0, the VIP button is hidden and Settings moves into its slot.
		/// </summary>
		public void RefreshVIPButton()
		{
			int grade = Main.instance.myPlayerDataManager.playerData.vipData.grade;
			if (grade > 0)
			{
				this.SettingsGo.transform.localPosition = this._orgSettingPos;
				this.VIPGo.SetActive(true);
				// Only grades 1 to 3 have a sprite. Any higher grade, for example 4, keeps
				// whatever sprite was set before.
				switch (grade)
				{
				case 1:
					this.vipGradeSprite.spriteName = "CommonIcon_Vip1_small";
					break;
				case 2:
					this.vipGradeSprite.spriteName = "CommonIcon_Vip2_small";
					break;
				case 3:
					this.vipGradeSprite.spriteName = "CommonIcon_Vip3_small";
					break;
				}
			}
			else
			{
				this.SettingsGo.transform.localPosition = this.VIPGo.transform.localPosition;
				this.VIPGo.SetActive(false);
			}
		}

		private void Start()
		{
			// Must come before Init, because Init calls RefreshVIPButton, which can move
			// SettingsGo and would spoil the captured position.
			this._orgSettingPos = this.SettingsGo.transform.localPosition;
			this.Init();
			this._isStarted = true;
		}

		private void OnEnable()
		{
			if (this._isStarted)
			{
				this.Init();
			}
		}

		private void OnDisable()
		{
			// Stops the broadcast chain so it is restarted cleanly by SetBroadcasting on the next
			// Init.
			this.StopShowBroadcasting();
		}

		private void Update()
		{
			// Badge redraw only runs after a Check or Update call. Counts above 99 show as "!": 99
			// shows "99", 120 shows "!".
			if (this._updateInboxCount)
			{
				if (this._inboxCount == 0)
				{
					if (this.inboxCountGo != null)
					{
						this.inboxCountGo.SetActive(false);
					}
				}
				else
				{
					if (this.inboxCountGo != null && !this.inboxCountGo.activeSelf)
					{
						this.inboxCountGo.SetActive(true);
					}
					if (this.inboxCountLabel != null)
					{
						this.inboxCountLabel.text = ((this._inboxCount <= 99) ? this._inboxCount.ToString() : "!");
					}
				}
				this._updateInboxCount = false;
			}
			// Same rule as the inbox badge: a count of 0 hides the badge, and values above 99 show
			// "!".
			if (this._updateAchievementCount)
			{
				if (this._achievementCount == 0 && this.newAchievementGo != null)
				{
					this.newAchievementGo.SetActive(false);
				}
				else
				{
					if (this.newAchievementGo != null)
					{
						this.newAchievementGo.SetActive(true);
					}
					if (this.newAchievementLabel != null)
					{
						this.newAchievementLabel.text = ((this._achievementCount <= 99) ? this._achievementCount.ToString() : "!");
					}
				}
				this._updateAchievementCount = false;
			}
			// The shield block runs while a shield end time is set or the flag is raised. When
			// shieldEndTime is 0 and the flag is false, it is skipped entirely.
			if (this.isChangedShieldTime || Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime != 0L)
			{
				this._curShieldRemainedTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime);
				if (this._curShieldRemainedTime != this._prevShieldRemainedTime)
				{
					this._prevShieldRemainedTime = this._curShieldRemainedTime;
					this.isChangedShieldTime = false;
					// Once the shield has expired, shieldEndTime is written back to 0, so later
					// frames skip this block until a new shield or a raised flag.
					if (this._curShieldRemainedTime <= 0L)
					{
						this._curShieldRemainedTime = 0L;
						Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime = 0L;
						if (this.remainShieldTime != null)
						{
							this.remainShieldTime.text = LocalizationTable.instance.GetString(LocalizationType.BuildHud_ShieldNone);
						}
					}
					else if (this.remainShieldTime != null)
					{
						this.remainShieldTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(this._prevShieldRemainedTime, false);
					}
				}
			}
			// Any value of -1 or below means no pending redraw; CheckAvailableBgCount resets this
			// to a fresh count.
			if (this._newBgObjectCount > -1)
			{
				if (this._newBgObjectCount == 0)
				{
					if (this.newBgCountGo != null)
					{
						this.newBgCountGo.SetActive(false);
					}
				}
				else
				{
					if (this.newBgCountGo != null)
					{
						this.newBgCountGo.SetActive(true);
					}
					if (this.newBgCountLabel != null)
					{
						this.newBgCountLabel.text = ((this._newBgObjectCount <= 99) ? this._newBgObjectCount.ToString() : "!");
					}
				}
				this._newBgObjectCount = -1;
			}
			// The special offer stores "expiredTime" as a boxed long, and the unboxing cast
			// requires exactly that type.
			if (this.specialOfferButton != null && this.specialOfferButton.activeSelf)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime((long)EventManager.instance.mySpecialOffer["expiredTime"]);
				if (remainingTime > 0L)
				{
					if (this._oldSpecialOfferRemainingTime != remainingTime)
					{
						this._oldSpecialOfferRemainingTime = remainingTime;
						if (this.specialOfferRemaningTimeLabel != null)
						{
							this.specialOfferRemaningTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(this._oldSpecialOfferRemainingTime, false);
						}
					}
				}
				else
				{
					// On expiry, the button is hidden so this branch runs only once; the offer is
					// then reset and the event list fetched again.
					if (this.specialOfferButton != null)
					{
						this.specialOfferButton.SetActive(false);
					}
					if (EventManager.instance != null)
					{
						EventManager.instance.ResetMySpecialOffer();
						EventManager.instance.FetchEventList(null, true);
					}
				}
			}
			// The event has two deadlines. Passing closeTime ends the countdown labels and effect.
			// Passing endTime hides the whole icon and removes the event from buildModeEvent, so
			// SetSpecialMissionIcon cannot pick it again.
			if (this.specialDefenseGo != null && this.specialDefenseGo.activeSelf && this._missionDefenseEvent != null)
			{
				long missionDefenseRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._missionDefenseEvent.closeTime);
				if (missionDefenseRemainingTime > 0L)
				{
					if (this._oldSpecialDefenseRemainingTime != missionDefenseRemainingTime)
					{
						this._oldSpecialDefenseRemainingTime = missionDefenseRemainingTime;
						if (this.specialDefenseRemainingLabel != null)
						{
							this.specialDefenseRemainingLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(this._oldSpecialDefenseRemainingTime, false);
						}
					}
				}
				else if (this.specialDefenseRemainingLabel != null && this.specialDefenseLabel != null && (this.specialDefenseRemainingLabel.enabled || this.specialDefenseLabel.enabled))
				{
					// These labels are disabled only once; the enabled test in the condition keeps
					// this from repeating every frame.
					this.specialDefenseRemainingLabel.enabled = false;
					this.specialDefenseLabel.enabled = false;
					if (this.specialDefenseEffect != null)
					{
						this.specialDefenseEffect.SetActive(false);
					}
				}
				if (this._missionDefenseEvent != null)
				{
					missionDefenseRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(this._missionDefenseEvent.endTime);
					if (missionDefenseRemainingTime <= 0L)
					{
						if (this.specialDefenseGo != null)
						{
							this.specialDefenseGo.SetActive(false);
						}
						if (EventManager.instance.buildModeEvent.ContainsKey(this._missionDefenseEvent.id))
						{
							EventManager.instance.buildModeEvent.Remove(this._missionDefenseEvent.id);
						}
					}
				}
			}
			// Warns when the number of point deductions left before a downgrade is at or below
			// vipWarningDay. For example, 1000 points, a downgradePoint of 700 and a deductPoint
			// of 50 give 300 / 50 = 6 deductions left.
			VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
			if (vipData.grade > 0)
			{
				VipPointTable vipPointTableByGrade = VipTable.instance.GetVipPointTableByGrade(vipData.grade);
				int deductionsBeforeDowngrade = Mathf.FloorToInt((float)((vipData.vipPoint - vipPointTableByGrade.downgradePoint) / vipPointTableByGrade.deductPoint));
				if (deductionsBeforeDowngrade <= ConfigDataTable.instance.vipWarningDay)
				{
					this.vipWarnGo.SetActive(true);
				}
				else if (this.vipWarnGo.activeSelf)
				{
					this.vipWarnGo.SetActive(false);
				}
			}
			// A monthlyCardEndTime of 0 leaves the icon as it is. Once the end time passes, the
			// icon is hidden.
			if (Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0L)
			{
				long monthlyCardRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime);
				if (monthlyCardRemainingTime > 0L)
				{
					this.monthlyCardIcon.SetActive(true);
				}
				else if (this.monthlyCardIcon.activeSelf)
				{
					this.monthlyCardIcon.SetActive(false);
				}
			}
			// Polling only happens for players in a guild. Outside the READY phase, one request
			// goes out when guildWarNextTimestamp is reached; in READY, a request goes out every
			// 60 seconds.
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0L)
			{
				if (Main.instance.guildDataManager.guildWarStatus != GuildWarStatus.READY)
				{
					// For example, a next timestamp of 1000 at server time 1005 gives -5. That
					// sends one request, and the receiving flag then blocks repeats.
					long guildWarPhaseRemainingTime = Main.instance.guildDataManager.guildWarNextTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
					if (guildWarPhaseRemainingTime <= 0L && !this._isGuildWarStatusReceiving)
					{
						NetworkManager.instance.RequestGuildWarStatus(new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarStatus));
						this._isGuildWarStatusReceiving = true;
					}
				}
				else
				{
					this._elapsedTime += Time.deltaTime;
					if (this._elapsedTime >= 60f)
					{
						NetworkManager.instance.RequestGuildWarStatus(new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarStatus));
						// Subtracting 60 instead of zeroing keeps the overshoot, so 60.02 carries
						// 0.02 into the next minute.
						this._elapsedTime -= 60f;
					}
				}
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickShopButton()
		{
			// Leaves any building select or move mode and reactivates the build HUD before the
			// shop window opens.
			Main.instance.buildController.QuitSelectMoveMode();
			NguiController.instance.ActivateHud(NguiController.HudType.Build);
			// The current event list is saved before the shop opens.
			EventManager.instance.SaveEventListInShop();
			WindowManager.instance.PushWindow<ShopWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickBattleLogButton()
		{
			BattlelogWindow.InitArguments initArguments = new BattlelogWindow.InitArguments
			{
				isCloseAll = false
			};
			WindowManager.instance.PushWindow<BattlelogWindow>(initArguments, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickInboxButton()
		{
			// The window opens only after the server inbox refresh calls back.
			Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(new Player.Inbox.InboxData.RefreshServerInboxDataDelegateCallback(this.OnRefreshServerInboxData), false);
		}

		private void OnRefreshServerInboxData()
		{
			// Recounts the inbox from the refreshed data on the HUD held by NguiController, so the
			// badge matches what the window lists.
			NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
			WindowManager.instance.PushWindow<InboxWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickDailyRewardButton()
		{
			NetworkManager.instance.RequestDailyReward(true);
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickHideHudButton()
		{
			// Ignored while a hint or guide is showing, because hideHudPartial also changes the
			// guide hint panel's alpha.
			if (Main.instance.hintSubController.isHintVisible)
			{
				return;
			}
			if (Main.instance.guideSubController.isGuideVisible)
			{
				return;
			}
			this.hideHudPartial = !this.hideHudPartial;
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickEditButton()
		{
			Main.instance.buildController.EnterEditMode();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickBattleWindowButton()
		{
			Main.instance.buildController.QuitSelectMoveMode();
			WindowManager.instance.PushWindow<BattleWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickMyHeroButton()
		{
			WindowManager.instance.PushWindow<MyHeroWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickFriendButton()
		{
			FriendsWindow.InitArguments initArguments = new FriendsWindow.InitArguments
			{
				cannotChoiceSocialFriends = false
			};
			WindowManager.instance.PushWindow<FriendsWindow>(initArguments, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickGuildButton()
		{
			// Masters and vice masters are asked for the join request count first while
			// registration is open and their guild is unregistered. Everyone else goes straight to
			// a guild window.
			string roleString = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
			GuildUserRoleType guildRoleFromServerString = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(roleString);
			if (guildRoleFromServerString == GuildUserRoleType.MASTER || guildRoleFromServerString == GuildUserRoleType.VICE)
			{
				if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.REGISTER && Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
				{
					NetworkManager.instance.RequestGuildWarRegisterRequestCount(new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarRegisterRequestCount));
				}
				else
				{
					// Same path as for members: nothing opens until the cached guild hall exists
					// and is repaired. After that, a player with a guildUid gets
					// GuildJoinUserWindow and others get GuildGuestWindow.
					Main.instance.buildController.QuitSelectMoveMode();
					if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
					{
						return;
					}
					if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
					{
						return;
					}
					if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0L)
					{
						GuildJoinUserWindow.InitArguments initArguments = new GuildJoinUserWindow.InitArguments
						{
							isNew = false,
							setFirstTab = false
						};
						WindowManager.instance.PushWindow<GuildJoinUserWindow>(initArguments, true);
					}
					else
					{
						WindowManager.instance.PushWindow<GuildGuestWindow>(null, true);
					}
				}
			}
			else
			{
				Main.instance.buildController.QuitSelectMoveMode();
				if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
				{
					return;
				}
				if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
				{
					return;
				}
				if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0L)
				{
					GuildJoinUserWindow.InitArguments initArguments = new GuildJoinUserWindow.InitArguments
					{
						isNew = false,
						setFirstTab = false
					};
					WindowManager.instance.PushWindow<GuildJoinUserWindow>(initArguments, true);
				}
				else
				{
					WindowManager.instance.PushWindow<GuildGuestWindow>(null, true);
				}
			}
		}

		/// <summary>
		/// On errors, the server message is shown for 5 seconds. GuildWarAlreadyRegistered still
		/// opens a guild window, without the guild hall check.
		/// </summary>
		private void ResponseGuildWarRegisterRequestCount(ServerErrorType error, object data)
		{
			if (error != ServerErrorType.FINE)
			{
				NetworkManager.instance.ShowSystemMessageServerError(error, 5f);
				if (error == ServerErrorType.GuildWarAlreadyRegistered)
				{
					if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0L)
					{
						GuildJoinUserWindow.InitArguments initArguments = new GuildJoinUserWindow.InitArguments
						{
							isNew = false,
							setFirstTab = false
						};
						WindowManager.instance.PushWindow<GuildJoinUserWindow>(initArguments, true);
					}
					else
					{
						WindowManager.instance.PushWindow<GuildGuestWindow>(null, true);
					}
				}
				return;
			}
			Main.instance.buildController.QuitSelectMoveMode();
			// Non-dictionary data ends here, after leaving select-move mode, with nothing opened.
			Dictionary<string, object> dictionary = data as Dictionary<string, object>;
			if (dictionary != null)
			{
				// A missing "request" key counts as 0 requests, which leads to the plain guild
				// window path.
				int requestCount = 0;
				if (dictionary.ContainsKey("request"))
				{
					requestCount = dictionary.GetInt("request");
				}
				// The join request popup is queued only while status is still REGISTER and at
				// least one request is waiting.
				if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.REGISTER && requestCount > 0)
				{
					PopupManager.instance.Enqueue<GuildWarJoinRequestPopup>(requestCount, BasePopup.PopupType.NORMAL);
				}
				else
				{
					if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
					{
						return;
					}
					if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
					{
						return;
					}
					if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0L)
					{
						GuildJoinUserWindow.InitArguments initArguments = new GuildJoinUserWindow.InitArguments
						{
							isNew = false,
							setFirstTab = false
						};
						WindowManager.instance.PushWindow<GuildJoinUserWindow>(initArguments, true);
					}
					else
					{
						WindowManager.instance.PushWindow<GuildGuestWindow>(null, true);
					}
				}
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickGoldStore()
		{
			// Clears queued popups before the shop opens. GetWindow then reaches the ShopWindow
			// just pushed, to switch it to the gold tab.
			PopupManager.instance.Clear();
			Main.instance.buildController.QuitSelectMoveMode();
			WindowManager.instance.PushWindow<ShopWindow>(null, true);
			WindowManager.instance.GetWindow<ShopWindow>().OpenGoldShop();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickNectarStore()
		{
			PopupManager.instance.Clear();
			Main.instance.buildController.QuitSelectMoveMode();
			WindowManager.instance.PushWindow<ShopWindow>(null, true);
			WindowManager.instance.GetWindow<ShopWindow>().OpenNectarShop();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickAetherStore()
		{
			// The aether shop opens only if the player has an aether storage; otherwise a system
			// message shows for 5 seconds.
			if (Main.instance.myPlayerDataManager.playerData.bgData.IsExistAetherStorage())
			{
				PopupManager.instance.Clear();
				Main.instance.buildController.QuitSelectMoveMode();
				WindowManager.instance.PushWindow<ShopWindow>(null, true);
				WindowManager.instance.GetWindow<ShopWindow>().OpenAetherShop();
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AetherHud), 5f);
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickGemStore(object arg)
		{
			PopupManager.instance.Clear();
			Main.instance.buildController.QuitSelectMoveMode();
			WindowManager.instance.PushWindow<ShopWindow>(null, true);
			WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickBgBoostingButton()
		{
			// Formats the Bg quick-complete coupon rate from the boosting data into the localized
			// tooltip text.
			Tooltip.ShowTooltip(string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_UpgradeInstantCompleteDiscountVoucher), this._boostingData.GetBoostingCouponRateByType(BoostingCouponType.BG_QC)), Tooltip.TooltipPivot.TOP_RIGHT);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickTroopBoostingButton()
		{
			// Same as the Bg tooltip, but with the troop quick-complete coupon rate.
			Tooltip.ShowTooltip(string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_TroopInstantCompleteDiscountVoucher), this._boostingData.GetBoostingCouponRateByType(BoostingCouponType.TROOP_QC)), Tooltip.TooltipPivot.TOP_RIGHT);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickBoostingCouponButton()
		{
			// With no applied coupons, the click does nothing. With one, a tooltip shows its
			// notice; with two or more, CouponWindow lists them.
			if (Main.instance.myPlayerDataManager.playerData.boostingData.GetAppliedBoostingCouponCount() == 0)
			{
				return;
			}
			if (Main.instance.myPlayerDataManager.playerData.boostingData.GetAppliedBoostingCouponCount() == 1)
			{
				Tooltip.ShowTooltip(Main.instance.myPlayerDataManager.playerData.boostingData.GetShortestRemainTimeBoostCouponUseNotice(), Tooltip.TooltipPivot.TOP_RIGHT);
			}
			else
			{
				WindowManager.instance.PushWindow<CouponWindow>(null, true);
			}
		}

		private void StartBoostingCouponCheck()
		{
			base.StartCoroutine(this.BoostingCouponCheck());
		}

		/// <summary>
		/// Runs until its coroutines are stopped. Every second it takes the coupons that
		/// RemoveExpiredBoostingCoupon drops from the boosting data and deletes their entries from
		/// an open CouponWindow. It then refreshes the HUD coupon panel.
		/// </summary>
		private IEnumerator BoostingCouponCheck()
		{
			BoostingData boostingData = Main.instance.myPlayerDataManager.playerData.boostingData;
			while (true)
			{
				List<BoostingCouponType> boostingCouponTypeList = boostingData.RemoveExpiredBoostingCoupon();
				if (WindowManager.instance.curWindow is CouponWindow)
				{
					CouponWindow window = WindowManager.instance.curWindow as CouponWindow;
					foreach (BoostingCouponType boostingCouponType in boostingCouponTypeList)
					{
						window.DeleteCouponComponent(boostingCouponType);
					}
				}
				this.UpdateBoostingCouponUi();
				yield return new WaitForSeconds(1f);
			}
		}

		public void UpdateBoostingCouponUi()
		{
			// Shows one of two panels depending on the applied coupon count. Both show the
			// thumbnail and time left of the coupon that ends soonest.
			BoostingData playerBoostingData = Main.instance.myPlayerDataManager.playerData.boostingData;
			if (playerBoostingData != null)
			{
				// Time left is the shortest coupon end time minus server time. For example, an end
				// time of 5000 at server time 4400 gives 600.
				long remainingTime = playerBoostingData.GetBoostingCouponShortestRemaningTime() - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				int appliedBoostingCouponCount = playerBoostingData.GetAppliedBoostingCouponCount();
				if (appliedBoostingCouponCount == 0)
				{
					if (this.oneBoostingGo.activeSelf)
					{
						this.oneBoostingGo.SetActive(false);
					}
					if (this.moreBoostingGo.activeSelf)
					{
						this.moreBoostingGo.SetActive(false);
					}
				}
				else if (appliedBoostingCouponCount == 1)
				{
					if (!this.oneBoostingGo.activeSelf)
					{
						this.oneBoostingGo.SetActive(true);
					}
					if (this.moreBoostingGo.activeSelf)
					{
						this.moreBoostingGo.SetActive(false);
					}
					this.oneBoostingTexture.mainTexture = BoostingTable.instance.GetThumbnail(playerBoostingData.GetShortestRemainingBoostingCouponType());
					this.oneBoostingRemaningTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false);
				}
				else if (appliedBoostingCouponCount > 1)
				{
					if (this.oneBoostingGo.activeSelf)
					{
						this.oneBoostingGo.SetActive(false);
					}
					if (!this.moreBoostingGo.activeSelf)
					{
						this.moreBoostingGo.SetActive(true);
					}
					this.moreBoostingTexture.mainTexture = BoostingTable.instance.GetThumbnail(playerBoostingData.GetShortestRemainingBoostingCouponType());
					this.moreBoostingRemaningTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false);
				}
				// Expiry of a BATTLE_FEVER coupon changes the fever state, so fever mode is
				// re-evaluated on every refresh.
				this.SetFeverMode();
			}
		}

		public void OnClickSpecialDefense()
		{
			// Chains two requests: guild info first, then special mission data, then either the
			// mission window or an error popup.
			Main.instance.guildDataManager.GetGuildInfo(new Action(this.GetSpecialMissionData));
		}

		private void GetSpecialMissionData()
		{
			Main.instance.myPlayerDataManager.playerData.specialMissionData.GetSpecialMissionData(new Player.SpecialMissionData.SpecialMissionClearTimeDelegate(this.ResponseGetSpecialMissionData));
		}

		private void ResponseGetSpecialMissionData(ServerErrorType error, Dictionary<string, long> clearTimeList)
		{
			if (error != ServerErrorType.FINE)
			{
				// A failed mission data request shows an OK popup and leaves the current mode
				// untouched.
				PopupManager.instance.ShowMessageOK(LocalizationType.SpecialMission_MissionInfoFailedTitle, LocalizationType.SpecialMission_MissionInfoFailedDesc, null, BasePopup.PopupType.NORMAL, true, false);
			}
			else
			{
				Main.instance.buildController.QuitSelectMoveMode();
				SpecialMissionWindow.InitArguments initArguments = new SpecialMissionWindow.InitArguments
				{
					myClearTimeList = clearTimeList
				};
				WindowManager.instance.PushWindow<SpecialMissionWindow>(initArguments, true);
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickGuildWarMap()
		{
			this.MoveToGuildWar();
		}

		/// <summary>
		/// Timers are cleared and the attack loading HUD starts before the action log sync. The
		/// troop read and the switch to guild war mode follow in the sync callback.
		/// </summary>
		private void MoveToGuildWar()
		{
			TimerManager.instance.Clear();
			base.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
			NetworkManager.instance.SyncActionLogData(new JWWW.DelegateCallback(this.RequestPartialReadTroopData), true, false, true);
		}

		private void RequestPartialReadTroopData(JWWW.WWWItem p_item)
		{
			List<string> list = new List<string>();
			list.Add("troopData");
			// Only troopData is requested, for the partial read.
			NetworkManager.instance.RequestPartialRead(new JWWW.DelegateCallbackDictionary(this.ResponsePartialReadTroopData), list);
		}

		private void ResponsePartialReadTroopData(ServerErrorType errorType, Dictionary<string, object> paritialPlayerData)
		{
			// On failure the error is shown and build mode is reloaded from a fresh snapshot, as
			// on a failed troop read before an attack, which takes the loading screen down.
			if (errorType != ServerErrorType.FINE)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
				Main.instance.buildController.SaveMyTempPlayerData();
				Main.instance.buildController.Activate(Main.instance.buildController.tempMyPlayerDataDic, true);
				return;
			}
			// The snapshot is taken first and then only troopData is replaced, so the rest of the
			// data passed to guild war mode comes from the current build player data.
			Main.instance.buildController.SaveMyTempPlayerData();
			Main.instance.buildController.ChangeMyTempPlayerData("troopData", paritialPlayerData["troopData"]);
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
			// The mode switch passes the snapshot under the key "PLAYER_DATA".
			Main.instance.buildController.Exit(Main.GameModeType.GUILD_WAR, dictionary);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickShieldShop()
		{
			Main.instance.buildController.QuitSelectMoveMode();
			WindowManager.instance.PushWindow<ShopWindow>(null, true).OpenShieldShop();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickBuilderShop()
		{
			Main.instance.buildController.QuitSelectMoveMode();
			WindowManager.instance.PushWindow<ShopWindow>(null, true);
			WindowManager.instance.GetWindow<ShopWindow>().OpenBuilderShop();
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickShipButton()
		{
			// Takes the first TROJANHORSE Bg object and opens the donation window on its shipping
			// tab.
			BgObject bgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.TROJANHORSE).ElementAt(0);
			if (bgObject != null)
			{
				DonationWindow.InitArguments initArguments = new DonationWindow.InitArguments
				{
					trojanHorse = bgObject,
					startWithShippingWindowTab = true
				};
				WindowManager.instance.PushWindow<DonationWindow>(initArguments, true);
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickSettingButton()
		{
			Main.instance.buildController.QuitSelectMoveMode();
			// Editor, global store and Windows store builds share GlobalSettingWindow. The
			// Facebook canvas build has its own window, and every other market type gets
			// SettingWindow.
			switch (JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.EDITOR:
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
			case JWWW.MyIni.MarketType.WINDOWS_STORE:
				WindowManager.instance.PushWindow<GlobalSettingWindow>(null, true);
				break;
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				WindowManager.instance.PushWindow<FacebookSettingWindow>(null, true);
				break;
			default:
				WindowManager.instance.PushWindow<SettingWindow>(null, true);
				break;
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickVIPButton()
		{
			Main.instance.buildController.QuitSelectMoveMode();
			WindowManager.instance.PushWindow<ShopWindow>(null, true);
			WindowManager.instance.GetWindow<ShopWindow>().OpenVIPShop();
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickLeaderBoardButton()
		{
			GuildLeaderBoardWindow.InitArguments initArguments = new GuildLeaderBoardWindow.InitArguments
			{
				tabType = GuildLeaderBoardWindow.TabType.USER_RANKING
			};
			WindowManager.instance.PushWindow<GuildLeaderBoardWindow>(initArguments, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickLeagueMarkButton()
		{
			WindowManager.instance.PushWindow<MyLeagueWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickAchievementButton()
		{
			WindowManager.instance.PushWindow<AchievementWindow>(null, true);
		}

		/// <summary>
		/// Starts a separate coroutine on each call.
		/// </summary>
		public void PlayAchievementAnimation()
		{
			base.StartCoroutine(this.AchievementAnimationInterval());
		}

		/// <summary>
		/// Every 1.5 seconds, takes the first queued achievement progress entry from the player's
		/// list, triggers its star animation and removes it. When the list is empty, the bar is
		/// hidden and the loop ends. Entries added during the run are picked up.
		/// </summary>
		private IEnumerator AchievementAnimationInterval()
		{
			List<Player.AchievementProgressData> achievementProgressDataList = Main.instance.myPlayerDataManager.playerData.achievementData.achievementProgressDataListForAnimation;
			while (true)
			{
				yield return new WaitForSeconds(1.5f);
				if (achievementProgressDataList.Count == 0)
				{
					this.achievementBarGo.SetActive(false);
					break;
				}
				// The upgrade sound plays only with sound enabled and while "LevelUp" is not
				// already playing.
				if (Settings.instance.sound && !AudioController.IsPlaying("LevelUp"))
				{
					AudioController.Play("BgUpgrade");
				}
				// The trigger name is the entry's step plus one: step 2 fires "star3".
				string animationName = string.Format("star{0}", achievementProgressDataList.ElementAt(0).step + 1);
				this.achievementBarGo.SetActive(true);
				Animator achievementBarAnimator = this.achievementBarGo.GetComponent<Animator>();
				if (achievementBarAnimator != null)
				{
					achievementBarAnimator.SetTrigger(animationName);
				}
				achievementProgressDataList.RemoveAt(0);
			}
			yield break;
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickSpecialOfferButton()
		{
			// The popup needs both "eventId" and "event" in the offer data. The event object is
			// read as a SpecialOfferBundleCash for its title and description.
			if (!EventManager.instance.mySpecialOffer.ContainsKey("eventId") || !EventManager.instance.mySpecialOffer.ContainsKey("event"))
			{
				return;
			}
			SpecialOfferPopup.InitArg initArg = new SpecialOfferPopup.InitArg
			{
				eventId = EventManager.instance.mySpecialOffer["eventId"].ToString(),
				eventTitle = (EventManager.instance.mySpecialOffer["event"] as RenriVo.Base.Event.SpecialOfferBundleCash).title,
				eventDesc = (EventManager.instance.mySpecialOffer["event"] as RenriVo.Base.Event.SpecialOfferBundleCash).desc
			};
			PopupManager.instance.Enqueue<SpecialOfferPopup>(initArg, BasePopup.PopupType.NORMAL);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickStarterPackButton()
		{
			WindowManager.instance.PushWindow<PackageShopWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private IEnumerator DownLoadStarterPackImageUrl(RenriVo.Base.Event.OneTimeOfferStarterPack _starterPack, string languageCode, string url)
		{
			yield return null;
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickGemBonusButton()
		{
		}

		private void OnClickProfileButton()
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UnderConstruction), 5f);
		}

		private void OnClickQuestButton()
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UnderConstruction), 5f);
		}

		/// <summary>
		/// Adds up, per shop category, how many more Bg objects the town hall level allows than the
		/// player owns. The total is stored as the pending badge count for the next Update.
		/// </summary>
		public void CheckAvailableBgCount()
		{
			BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			BgCountTable bgCountTable = BgTable.instance.bgCountTables[bgData.GetTownHallLevel()];
			this._newBgObjectCount = 0;
			this.buyableBgTypes = new Dictionary<ShopTable.ShopCategory, int>();
			Dictionary<string, ShopTable.ShopItem> shopItems = ShopTable.instance.shopItems;
			foreach (KeyValuePair<string, ShopTable.ShopItem> shopItemPair in shopItems)
			{
				ShopTable.ShopCategory category = shopItemPair.Value.category;
				// Only BG products with shopCode 1 count, and the MISSION and DECORATION
				// categories are left out.
				if (shopItemPair.Value.productType != ShopTable.ProductType.BG || category == ShopTable.ShopCategory.MISSION || category == ShopTable.ShopCategory.DECORATION || shopItemPair.Value.shopCode != 1)
				{
					continue;
				}
				BgType bgType = BgTable.instance.bgProductTables[shopItemPair.Value.productId].bgType;
				// The allowance comes from the town hall level's count table, indexed by BgType.
				// For example, 3 allowed and 1 owned gives 2 buyable.
				int buyableCount = bgCountTable.bgCount[(int)bgType] - bgData.GetBgTypeCount(bgType);
				if (buyableCount != 0)
				{
					if (this.buyableBgTypes.ContainsKey(category))
					{
						this.buyableBgTypes[category] += buyableCount;
						this._newBgObjectCount += buyableCount;
					}
					else
					{
						this.buyableBgTypes.Add(category, buyableCount);
						this._newBgObjectCount += buyableCount;
					}
				}
			}
		}

		public void CheckInboxCount()
		{
			this._updateInboxCount = true;
			// Replaces the count with the real inbox list size and flags the badge for redraw.
			this._inboxCount = Main.instance.myPlayerDataManager.playerData.inboxData.GetInboxItemList().Count;
		}

		/// <summary>
		/// Adjusts the badge by a delta, 1 by default, without re-reading inbox data; a negative
		/// count lowers it.
		/// </summary>
		public void UpdateInboxCount(int count = 1)
		{
			this._updateInboxCount = true;
			this._inboxCount += count;
		}

		public void CheckAchievementCount()
		{
			this._updateAchievementCount = true;
			// Takes the rewardable achievement count and flags the badge for redraw.
			this._achievementCount = Main.instance.myPlayerDataManager.playerData.achievementData.GetRewardableCount();
		}

		public void CheckEventMark()
		{
			// The special offer button shows only when the offer data has a "buy" entry that is
			// false.
			this.specialOfferButton.SetActive(EventManager.instance.mySpecialOffer != null && EventManager.instance.mySpecialOffer.ContainsKey("buy") && !Convert.ToBoolean(EventManager.instance.mySpecialOffer["buy"]));
			bool hasShopEvent = false;
			using (Dictionary<string, RenriVo.Base.Event.BaseEvent>.Enumerator shopEventEnumerator = EventManager.instance.shopEvent.GetEnumerator())
			{
				while (shopEventEnumerator.MoveNext())
				{
					KeyValuePair<string, RenriVo.Base.Event.BaseEvent> shopEventPair = shopEventEnumerator.Current;
					// An event counts as running only strictly between startTime and endTime by
					// server time. MONTHLYCARD_MONTHLYCARDREPURCHASE never counts, and
					// MONTHLYCARD_MONTHLYCARDFIRST counts only for players without a monthly card.
					if (shopEventPair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && shopEventPair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						RenriVo.Base.Event.BaseEvent.EventType eventType = shopEventPair.Value.eventType;
						if (eventType != RenriVo.Base.Event.BaseEvent.EventType.MONTHLYCARD_MONTHLYCARDREPURCHASE)
						{
							if (eventType != RenriVo.Base.Event.BaseEvent.EventType.MONTHLYCARD_MONTHLYCARDFIRST || Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime <= 0L)
							{
								hasShopEvent = true;
								break;
							}
						}
					}
				}
			}
			// Any shop item of product type MONTHLYCARD_FIRST also lights the shop icon, whatever
			// the events say.
			bool hasMonthlyCardFirstProduct = false;
			using (Dictionary<string, ShopTable.ShopItem>.Enumerator shopItemEnumerator = ShopTable.instance.shopItems.GetEnumerator())
			{
				while (shopItemEnumerator.MoveNext())
				{
					KeyValuePair<string, ShopTable.ShopItem> shopItemPair = shopItemEnumerator.Current;
					if (shopItemPair.Value.productType == ShopTable.ProductType.MONTHLYCARD_FIRST)
					{
						hasMonthlyCardFirstProduct = true;
						break;
					}
				}
			}
			if (hasShopEvent || hasMonthlyCardFirstProduct)
			{
				this.shopEventIcon.SetActive(true);
			}
			else
			{
				this.shopEventIcon.SetActive(false);
			}
			// The battle and hero icons are only ever turned on here; Init's reset is what turns
			// them off.
			using (Dictionary<string, RenriVo.Base.Event.BaseEvent>.Enumerator battleEventEnumerator = EventManager.instance.battleEvent.GetEnumerator())
			{
				while (battleEventEnumerator.MoveNext())
				{
					KeyValuePair<string, RenriVo.Base.Event.BaseEvent> battleEventPair = battleEventEnumerator.Current;
					if (battleEventPair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && battleEventPair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						this.battleEventIcon.SetActive(true);
						break;
					}
				}
			}
			using (Dictionary<string, RenriVo.Base.Event.BaseEvent>.Enumerator heroEventEnumerator = EventManager.instance.heroEvent.GetEnumerator())
			{
				while (heroEventEnumerator.MoveNext())
				{
					KeyValuePair<string, RenriVo.Base.Event.BaseEvent> heroEventPair = heroEventEnumerator.Current;
					// BONUS_HEROENCHANTBONUS events do not light the hero icon.
					if (heroEventPair.Value.eventType != RenriVo.Base.Event.BaseEvent.EventType.BONUS_HEROENCHANTBONUS && heroEventPair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && heroEventPair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						this.heroEventIcon.SetActive(true);
						break;
					}
				}
			}
			// The builder and shield event icons are switched off on every check.
			this.builderEventIcon.SetActive(false);
			this.shieldEventIcon.SetActive(false);
			int grade = Main.instance.myPlayerDataManager.playerData.vipData.grade;
			// The shield VIP mark is turned on at grade 3 or above; nothing here turns it off.
			if (grade >= 3)
			{
				this.shieldVipMark.SetActive(true);
			}
			if (this.shopEventIcon.activeSelf)
			{
				// Running non-treasure events set the gem icon off as they are met, but the first
				// treasure event sets it on and stops. The end result is on exactly when a running
				// treasure event exists.
				using (Dictionary<string, RenriVo.Base.Event.BaseEvent>.Enumerator shopEventEnumerator = EventManager.instance.shopEvent.GetEnumerator())
				{
					while (shopEventEnumerator.MoveNext())
					{
						KeyValuePair<string, RenriVo.Base.Event.BaseEvent> shopEventPair = shopEventEnumerator.Current;
						if (shopEventPair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && shopEventPair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
						{
							// The first active treasure event shows the gem icon and stops the search.
							bool isTreasureEvent = shopEventPair.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.BONUS_TREASURE || shopEventPair.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.FIRSTBONUS_TREASURE;
							this.gemEventIcon.SetActive(isTreasureEvent);
							if (isTreasureEvent)
							{
								break;
							}
						}
					}
				}
			}
			// A running BONUS_ATTACK writes the label and ends the scan. The discount types write
			// it but keep scanning, so a later matching event can overwrite their text.
			if (this.battleEventIcon.activeSelf)
			{
				using (Dictionary<string, RenriVo.Base.Event.BaseEvent>.Enumerator battleEventEnumerator = EventManager.instance.battleEvent.GetEnumerator())
				{
					while (battleEventEnumerator.MoveNext())
					{
						KeyValuePair<string, RenriVo.Base.Event.BaseEvent> battleEventPair = battleEventEnumerator.Current;
						if (battleEventPair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && battleEventPair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
						{
							if (battleEventPair.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK)
							{
								RenriVo.Base.Event.BonusAttack bonusAttack = battleEventPair.Value as RenriVo.Base.Event.BonusAttack;
								if (bonusAttack.products.ContainsKey("GOLD") || bonusAttack.products.ContainsKey("NECTAR") || bonusAttack.products.ContainsKey("AETHER"))
								{
									// The label shows the highest of the three applied resource
									// rates: for example, rates of 20, 50 and 0 show 50.
									int goldRate = EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK, false, "GOLD", 1).rate;
									int nectarRate = EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK, false, "NECTAR", 1).rate;
									int aetherRate = EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK, false, "AETHER", 1).rate;
									int maxRate = Mathf.Max(new int[]
									{
										goldRate,
										nectarRate,
										aetherRate
									});
									this.battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_GoldNectarBonus), maxRate);
								}
								else if (bonusAttack.products.ContainsKey("HEROEXP"))
								{
									// For hero experience bonuses, the label shows the HEROEXP
									// product value as given.
									this.battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_HeroExp), bonusAttack.products["HEROEXP"]);
								}
								break;
							}
							if (battleEventPair.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_INSTANTATTACK)
							{
								RenriVo.Base.Event.DiscountInstantAttack discountInstantAttack = battleEventPair.Value as RenriVo.Base.Event.DiscountInstantAttack;
								this.battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_instantCompleteDiscount), discountInstantAttack.rate);
							}
							else if (battleEventPair.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_WINNINGSTREAKRETRY)
							{
								RenriVo.Base.Event.DiscountWinningStreakRetry discountWinningStreakRetry = battleEventPair.Value as RenriVo.Base.Event.DiscountWinningStreakRetry;
								this.battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleWindow_WinningStreakDiscount), discountWinningStreakRetry.rate);
							}
						}
					}
				}
			}
			if (this.shopEventIcon.activeSelf)
			{
				// The shop icon animates only while EventManager reports an event not yet seen in
				// the shop.
				this.shopEventAnimator.enabled = EventManager.instance.CheckNewEventInShop();
			}
		}

		/// <summary>
		/// With no cached guild hall, the icon keeps its current state. Otherwise it is shown only
		/// when the hall is repaired.
		/// </summary>
		public void SetGuildIcon()
		{
			if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
			{
				return;
			}
			if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
			{
				this.guildIconButton.SetActive(true);
			}
			else
			{
				this.guildIconButton.SetActive(false);
			}
		}

		/// <summary>
		/// Without a guild hall, nothing changes; without a guild, the icon is hidden. Otherwise
		/// the icon needs a repaired hall and a status other than READY, and the effect shows
		/// during WAR1 or WAR2 when the guild status is WAR_FIRST.
		/// </summary>
		public void SetGuildWarIcon()
		{
			if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
			{
				return;
			}
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0L)
			{
				this.guildWarIconButtonGo.SetActive(false);
				return;
			}
			if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired || Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.READY)
			{
				this.guildWarIconButtonGo.SetActive(false);
			}
			else
			{
				this.guildWarIconButtonGo.SetActive(true);
			}
			if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR1 || Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR2)
			{
				if (Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.WAR_FIRST)
				{
					this.guildWarIconEffectGo.SetActive(true);
				}
				else
				{
					this.guildWarIconEffectGo.SetActive(false);
				}
			}
			else
			{
				this.guildWarIconEffectGo.SetActive(false);
			}
		}

		/// <summary>
		/// Picks the first running MISSION_DEFENSE event that has a special mission, shows its
		/// icon, labels and effect, and stores it for Update's countdown. It never hides the icon
		/// itself; Init and Update do that.
		/// </summary>
		public void SetSpecialMissionIcon()
		{
			using (Dictionary<string, RenriVo.Base.Event.BaseEvent>.Enumerator buildModeEventEnumerator = EventManager.instance.buildModeEvent.GetEnumerator())
			{
				while (buildModeEventEnumerator.MoveNext())
				{
					KeyValuePair<string, RenriVo.Base.Event.BaseEvent> buildModeEventPair = buildModeEventEnumerator.Current;
					if (buildModeEventPair.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.MISSION_DEFENSE)
					{
						string missionEventId = (buildModeEventPair.Value as RenriVo.Base.Event.MissionDefense).missionEventId;
						if (Player.Mission.MissionTable.instance.IsSpecialMissionExistsForMissionEventId(missionEventId))
						{
							if (buildModeEventPair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && buildModeEventPair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
							{
								this.specialDefenseGo.SetActive(true);
								this.specialDefenseEffect.SetActive(true);
								this.specialDefenseRemainingLabel.enabled = true;
								this.specialDefenseLabel.enabled = true;
								this._missionDefenseEvent = (buildModeEventPair.Value as RenriVo.Base.Event.MissionDefense);
								break;
							}
						}
					}
				}
			}
		}

		public void CheckNewGuildMsg(int count)
		{
			if (count > 0)
			{
				this.newGuildMsgCountGo.SetActive(true);
			}
			else
			{
				this.newGuildMsgCountGo.SetActive(false);
			}
		}

		public void CheckSummonCount()
		{
			// The badge appears only when summons remain, showing the plain number.
			if (Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount > 0)
			{
				this.remainingSummonCount.SetActive(true);
				this.remainingSummonCountLabel.text = Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount.ToString();
			}
			else
			{
				this.remainingSummonCount.SetActive(false);
			}
		}

		public void SetNewBattleLogIcon(bool isNew)
		{
			this.newBattleLogIcon.SetActive(isNew);
		}

		public void SetFeverMode()
		{
			// Fever shows if the player data's feverMode is on or a BATTLE_FEVER coupon is
			// applied. It swaps the attack sprite and resets the effect's colour to white.
			if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode || Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER))
			{
				this.feverEffectGo.SetActive(true);
				this.imageAttack.spriteName = this.imageAttackFever;
				this.jSpritePlaneFeverEffect = this.feverEffectGo.GetComponentInChildren<JSpritePlane>();
				if (this.feverEffectGo.activeSelf)
				{
					this.jSpritePlaneFeverEffect.SetColor(Color.white);
				}
			}
			else
			{
				this.feverEffectGo.SetActive(false);
				this.imageAttack.spriteName = this.imageAttackNormal;
			}
		}

		/// <summary>
		/// One step of the broadcast chain. With an empty queue, it waits the connecting time and
		/// then requests messages, with SetBroadcasting as the callback. Otherwise it shows and
		/// removes the first message, waits the display time, and calls SetBroadcasting to run the
		/// next step.
		/// </summary>
		private IEnumerator ShowBroadcasting()
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, which
			// ends the chain after the HUD is destroyed.
			if (this == null)
			{
				yield break;
			}
			if (this.uiBroadcastingInfo != null)
			{
				int broadcastingCount = NetworkManager.instance.broadcastingMsg.Count;
				if (broadcastingCount == 0)
				{
					yield return new WaitForSeconds(ConfigDataTable.instance.broadcastingConnectingTime);
					NetworkManager.instance.RequestBroadcastingMsg(new Action(this.SetBroadcasting));
				}
				else
				{
					this.uiBroadcastingInfo.Show(NetworkManager.instance.broadcastingMsg[0]);
					NetworkManager.instance.broadcastingMsg.RemoveAt(0);
					yield return new WaitForSeconds(ConfigDataTable.instance.broadcastingWaitingTime);
					this.SetBroadcasting();
				}
			}
			yield break;
		}

		public void StopShowBroadcasting()
		{
			// Only acts while the GameObject is active and a chain is recorded; the reference is
			// cleared so a later call does nothing.
			if (base.gameObject.activeSelf && this._coroutineForShowBroadcasting != null)
			{
				base.StopCoroutine(this._coroutineForShowBroadcasting);
				this._coroutineForShowBroadcasting = null;
			}
		}

		/// <summary>
		/// Starts a chain only after the tutorial, in BUILD mode, while the HUD is active. Any
		/// running chain is stopped first, so at most one runs.
		/// </summary>
		public void SetBroadcasting()
		{
			if (this == null)
			{
				return;
			}
			if (Main.instance.myPlayerDataManager.isTutorialComplete && Main.instance.gameMode == Main.GameModeType.BUILD && base.gameObject.activeSelf)
			{
				this.StopShowBroadcasting();
				this._coroutineForShowBroadcasting = base.StartCoroutine(this.ShowBroadcasting());
			}
		}

		public void SetEveryPlayUI()
		{
			// In recording mode, an already visible recording HUD gets its recording UI refreshed,
			// and a hidden one is just activated. Outside recording mode, nothing changes.
			if (this.everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
			{
				if (this.everyPlayHud.activeSelf)
				{
					this.everyPlayHud.GetComponent<EveryPlayUI>().SetRecordingUI();
				}
				else
				{
					this.everyPlayHud.SetActive(true);
				}
			}
		}

		public void SetGuildWarIcon(bool enable)
		{
			this.guildWarIconButtonGo.SetActive(enable);
		}

		/// <summary>
		/// Applies each field the response carries. The "war" and "guild" values must be names of
		/// members of their enums, since Enum.Parse throws otherwise. The icons are then set with
		/// the same rules as SetGuildWarIcon, but without the guild hall check and with null
		/// checks.
		/// </summary>
		private void ResponseGuildWarStatus(ServerErrorType errorType, Dictionary<string, object> dic)
		{
			if (errorType != ServerErrorType.FINE)
			{
				return;
			}
			if (dic.ContainsKey("war"))
			{
				Main.instance.guildDataManager.guildWarStatus = (GuildWarStatus)Enum.Parse(typeof(GuildWarStatus), dic.GetObject("war").ToString());
			}
			if (dic.ContainsKey("guild"))
			{
				Main.instance.guildDataManager.guildWarGuildStatus = (GuildWarGuildStatus)Enum.Parse(typeof(GuildWarGuildStatus), dic.GetObject("guild").ToString());
			}
			if (dic.ContainsKey("next"))
			{
				Main.instance.guildDataManager.guildWarNextTimestamp = dic.GetLong("next");
			}
			if (dic.ContainsKey("is_reward"))
			{
				Main.instance.guildDataManager.isGuildWarRewardGet = dic.GetBool("is_reward");
			}
			if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.READY)
			{
				if (this.guildWarIconButtonGo != null)
				{
					this.guildWarIconButtonGo.SetActive(false);
				}
			}
			else if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0L)
			{
				if (this.guildWarIconButtonGo != null)
				{
					this.guildWarIconButtonGo.SetActive(false);
				}
			}
			else if (this.guildWarIconButtonGo != null)
			{
				this.guildWarIconButtonGo.SetActive(true);
			}
			if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR1 || Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR2)
			{
				if (Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.WAR_FIRST)
				{
					if (this.guildWarIconEffectGo != null)
					{
						this.guildWarIconEffectGo.SetActive(true);
					}
					BgGuildHall cachedGuildHall = Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall;
					if (cachedGuildHall != null && cachedGuildHall.compBgGuildHall != null)
					{
						// While status is WAR_FIRST in a war phase, the guild hall's component
						// also gets a guild war mark.
						cachedGuildHall.compBgGuildHall.CreateGuildWarMark();
					}
				}
				else if (this.guildWarIconEffectGo != null)
				{
					this.guildWarIconEffectGo.SetActive(false);
				}
			}
			else if (this.guildWarIconEffectGo != null)
			{
				this.guildWarIconEffectGo.SetActive(false);
			}
			this._isGuildWarStatusReceiving = false;
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickGolbalChatting()
		{
			WindowManager.instance.PushWindow<GlobalChattingWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickHeroShopWindow()
		{
			// The hero shop opens only when running in the Windows editor; elsewhere the click
			// does nothing.
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				WindowManager.instance.PushWindow<HeroShopWindow>(null, true);
			}
		}

		public delegate void AchievementAnimationDelegate(string AnimationName);
	}
}
