/*
 * Runs the hero summon screen. Init reads the player's hero, VIP and gem data and any active
 * hero-summon discount or probability event, then fills labels, prices (in red markup when gems
 * fall short) and card icons. The click handlers check hero slots and gems, show confirmation
 * popups and call HeroData's summon methods, whose callbacks push a result window. The
 * _isSummonAllowed flag is cleared only after a single-summon request is accepted, and it is set
 * again by the callback, cancel or slot paths, so repeated clicks are ignored while a reply is
 * pending. Update refreshes the countdown, card icons and event timers every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using Player;
using Player.Hero;
using RenriVo.GUI.Popup;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Base.Event;
using Player.Boosting;
using RenriVo.Manager;
using Player.Vip;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// Init must run before any click handler, because it fills the discount event info and flags
	/// those handlers read.
	/// </summary>
	public class HeroSummonWindow : BaseWindow
	{
		/// <summary>
		/// Tells the result windows which kind of summon produced the heroes; this class itself
		/// only sets NORMAL, PREMIUM and PREMIUM10.
		/// </summary>
		[SkipAttribute]
		public enum SummonType 
		{
			NORMAL,
			PREMIUM,
			PREMIUM10,
			VOUCHER,
			TERMHERO,
			TERM_GROWTH_HERO
		}
		
		public GameObject helpButton;
		public GameObject remainingSummonCount;
		public UILabel remainingSummonCountLabel;
		public GameObject remainingRewardCount;
		public UILabel remainingRewardCountLabel;
		public UILabel premiumSummonPriceLabel;
		public UILabel premiumMultiSummonPriceLabel;
		public UILabel summonTimeLeftLabel;
		public UILabel optainedGemCountLabel;
		public UIGrid optainedCardGrid;
		public UISprite optainedCardBg;
		public GameObject vipBonusCardLockMarkGo;
		public UIImageButton normalSummonButton;
		public GameObject summonEventGo;
		public GameObject summonWingEventGo;
		public GameObject probabilityEventGo;
		public UILabel probabilityEventLabel;
		public UILabel probabilityRemainingTimeLabel;
		public GameObject discountEventGo;
		public UILabel discountEventLabel;
		public UILabel discountRemainingTimeLabel;
		public GameObject vipLabel;
		public UILabel heroNumberLabel;
		public UILabel premiumSummonDesc;
		public UILabel premiumMultiSummonDesc;
		/// <summary>
		/// Each array's objects are shown only while the player's fixed summon point for that grade
		/// equals the configured guarantee value.
		/// </summary>
		public GameObject[] guarantee5GradeGo;
		public GameObject[] guarantee6GradeGo;	
		/// <summary>
		/// Set just before each single summon so that the shared HeroSummonCallback can tell
		/// premium from normal; it is also boxed as the popup argument that ProceedPremiumSummon
		/// casts back.
		/// </summary>
		bool _isPremium = false;

		/// <summary>
		/// Last remaining normal-summon count drawn as card icons; Update compares against it so
		/// the icons are touched only when the count changes.
		/// </summary>
		int _prevNormalSummonCount = 0;

		/// <summary>
		/// The active discount event, or null; the premium click handler checks its end time to
		/// catch an event that expired after Init.
		/// </summary>
		DiscountHeroSummon _discountEvent;
		/// <summary>
		/// Last value written to the discount timer label, so the text is rebuilt only when the
		/// remaining time changes.
		/// </summary>
		long _oldDiscountRemainingTime;
		
		/// <summary>
		/// Its rate feeds every single-summon price, and its eventId is sent with each single
		/// summon request; a null eventId means no discount applies.
		/// </summary>
		EventManager.appliedEventInfo _discountEventInfo;
		
		ProbabilitySummon _probabilityEvent;
		long _oldProbabilitytRemainingTime;

		/// <summary>
		/// Guard against overlapping single-summon requests: false only between an accepted
		/// SummonHero call and its callback.
		/// </summary>
		bool _isSummonAllowed = true;
		
		public HeroSummonWindow()
		{
		}
		
		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
			helpButton.SetActive(false);

			HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			//For initialization summon count data.
			heroData.premiumSummonCount = 0;
			// Computed once for the first label text; Update keeps rewriting it while the count is
			// below its cap.
			long remainingTime = heroData.GetRemainingTimeToNextNormalSummonCountCharge();
			string remainingTimeStr = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);
			
			// Event state is cleared first so that reopening the window cannot keep an event found
			// by an earlier Init.
			_discountEvent = null;
			_probabilityEvent = null;
			summonEventGo.SetActive(false);
			discountEventGo.SetActive(false);
			probabilityEventGo.SetActive(false);
			
			_discountEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, false, null, 1);
			// A non-null eventId marks an applied discount; the event is then fetched and cast
			// with "as", so a non-matching type leaves _discountEvent null.
			if (_discountEventInfo.eventId != null)
			{
				_discountEvent = EventManager.instance.heroEvent[_discountEventInfo.eventId] as DiscountHeroSummon;
				
				summonEventGo.SetActive(true);
				discountEventGo.SetActive(true);
				
				discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem), _discountEventInfo.rate);
				
				// The boosting coupon object, when present, is hidden whenever a discount or
				// probability event is displayed.
				if (boostingCouponGo != null)
				{
					boostingCouponGo.SetActive(false);
				}
			}
			
			// Scans every hero event for a PROBABILITY_SUMMON whose start and end strictly bracket
			// the current server time; if several match, the last one iterated is kept.
			foreach (KeyValuePair<string, BaseEvent> eventList in EventManager.instance.heroEvent)
			{
				if (eventList.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&  eventList.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					eventList.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON)
				{
					_probabilityEvent = eventList.Value as ProbabilitySummon;
					summonEventGo.SetActive(true);
					probabilityEventGo.SetActive(true);
					
					if (boostingCouponGo != null)
					{
						boostingCouponGo.SetActive(false);
					}
				}
			}
			
			// The wing event marker is shown if either HeroWing check is true.
			summonWingEventGo.SetActive(HeroWing.IsSummonEvent() || HeroWing.IsSummonProbabilityEvent());
			
			//Get player's summon count.
			_prevNormalSummonCount = heroData.remainingSummonCount;
			// The count badge is shown only for a positive count, and the label is written only
			// when the badge is visible.
			remainingSummonCount.SetActive(_prevNormalSummonCount > 0);
			if (remainingSummonCount.activeSelf) {
				remainingSummonCountLabel.text = _prevNormalSummonCount.ToString();
			}

			remainingRewardCount.SetActive(heroData.heroCollectionRewardCount > 0);
			if (remainingRewardCount.activeSelf) {
				remainingRewardCountLabel.text = heroData.heroCollectionRewardCount.ToString();
			}
			
			PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
			VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(playerData.vipData.grade);
			// The 300 default is overwritten on both branches below, so the shown price always
			// comes from GetHeroSummonCost.
			int requiredGemForGachaPremium = 300;
			// With the VIP effect on and a positive premium summon bonus, the cost is asked for
			// count bonus + 1 (a bonus of 2 passes 3); otherwise for count 0, matching the
			// premiumSummonCount reset above.
			if (playerData.vipData.isVipEffectOn && vipRewardTable != null && vipRewardTable.premiumHeroSummonCountBonus > 0)
			{
				requiredGemForGachaPremium = heroData.GetHeroSummonCost(true, vipRewardTable.premiumHeroSummonCountBonus + 1, _discountEventInfo.rate);
				vipLabel.gameObject.SetActive(true);
			}
			else
			{
				requiredGemForGachaPremium = heroData.GetHeroSummonCost(true, 0, _discountEventInfo.rate);
				vipLabel.gameObject.SetActive(false);
			}

			// Affordable prices are shown plain; otherwise the number is wrapped in NGUI color
			// markup that renders it red.
			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem >= requiredGemForGachaPremium)
			{
				premiumSummonPriceLabel.text = requiredGemForGachaPremium.ToString();
			}
			else
			{
				premiumSummonPriceLabel.text = string.Format("[FF0000]{0}[-]", requiredGemForGachaPremium);
			}
			
			normalSummonButton.isEnabled = true;

			summonTimeLeftLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_TimeLeft), remainingTimeStr);

			// Activates one grid child per remaining normal summon (a count of 2 turns on children
			// 0 and 1); the grid needs at least that many children or GetChild throws.
			for(int i = 0 ; i < heroData.remainingSummonCount ; i++)
			{
				optainedCardGrid.transform.GetChild(i).gameObject.SetActive(true);
			}

			//Show card bg
			if(playerData.vipData.normalHeroSummonCardBonus > 0)
			{
				optainedCardBg.gameObject.SetActive(true);
			}
			else
			{
				optainedCardBg.gameObject.SetActive(false);
			}

			//Bonus lockmark
			int _vipGrade = Main.instance.myPlayerDataManager.playerData.vipData.grade;
			// The VIP bonus card lock mark shows only below VIP grade 3, the same threshold the
			// summon popups use to add VIP text.
			vipBonusCardLockMarkGo.SetActive(_vipGrade < 3);

			_isPremium = false;
			_isSummonAllowed = true;

			// Expired term heroes are checked only when the hero list is not a term-growth one.
			bool isTermGrowthHeroSummon = heroData.isTermGrowthHeroList();
			if(!isTermGrowthHeroSummon) {
				heroData.CheckExpiredTermHero();
			}

			// Default texts; the guarantee checks below may replace or extend them.
			premiumSummonDesc.text = LocalizationTable.instance.GetString(LocalizationType.HeroSummon_Once);
			premiumMultiSummonDesc.text = LocalizationTable.instance.GetString(LocalizationType.HeroSummon_Ten);


			for(int i = 0 ; i < guarantee5GradeGo.Length ; i++)
			{
				guarantee5GradeGo[i].SetActive(heroData.grade_5_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_5star);
			}

			// When the 5-grade guarantee is reached, the single description is replaced and the
			// ten-summon description gets the text appended in parentheses. If both guarantees are
			// reached, the 6-grade block runs afterwards, so the single text shows the 6-grade
			// message while the multi text carries both suffixes.
			if(heroData.grade_5_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_5star)
			{
				premiumSummonDesc.text    = LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_SummonGuarantee_5star);
				premiumMultiSummonDesc.text = premiumMultiSummonDesc.text + "(" + LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_SummonGuarantee_5star) + ")";
			}

			for(int i = 0 ; i < guarantee6GradeGo.Length ; i++)
			{
				guarantee6GradeGo[i].SetActive(heroData.grade_6_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_6star);
			}

			if(heroData.grade_6_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_6star)
			{
				premiumSummonDesc.text    = LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_SummonGuarantee_6star);
				premiumMultiSummonDesc.text = premiumMultiSummonDesc.text + "(" + LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_SummonGuarantee_6star) + ")";
			}

			// Multi gacha price
			VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
			
			// The VIP multiSummonDiscount is subtracted directly from premium10Price before the
			// event rate is applied; with premium10Price 3000 and a discount of 300, 2700 goes to
			// CalcDiscountedValue.
			int discountPercent = 0;
			if (vipData.cachedCurrentVipRewardTable != null)
			{
				discountPercent = vipData.cachedCurrentVipRewardTable.multiSummonDiscount;
			}
			
			// The discount event is looked up again here rather than reusing _discountEventInfo.
			int requiredGemForMultiGacha = EventManager.instance.CalcDiscountedValue(ConfigDataTable.instance.premium10Price - discountPercent, EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, false, null, 1).rate);
			
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= requiredGemForMultiGacha)
			{
				premiumMultiSummonPriceLabel.text = requiredGemForMultiGacha.ToString();
			}
			else
			{
				premiumMultiSummonPriceLabel.text = string.Format("[FF0000]{0}[-]", requiredGemForMultiGacha);
			}
			
			// Draws the hero count and gem total that the labels above do not cover.
			RefreshHeroCount();
		}
		
		/// <summary>
		/// Only grid children 0 to 2 are deactivated here; Init and Update switch icons back on
		/// from the current count.
		/// </summary>
		public override void Close ()
		{
			base.Close ();
			
			for (int i = 0; i < 3; i++)
			{
				optainedCardGrid.transform.GetChild(i).gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// A ten-summon needs 11 free slots. If free plus expandable slots total under 11, a
		/// warning is shown and nothing else happens. With at least 11 free slots, the gem check
		/// and confirmation follow. Otherwise the slot-purchase popup asks for the shortfall and
		/// re-runs this handler. For example, 7 free and 10 expandable passes the first check and
		/// asks for 4 slots.
		/// </summary>
		[SkipRename]
		void OnClickMultiPremiumHeroSummonButton()
		{
			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			
			int heroSlotCount = playerData.heroData.availableSpace + playerData.heroData.expandableHeroSlotCount;

			if (heroSlotCount < 11)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5f);
				return;
			}
			
			if (playerData.heroData.availableSpace >= 11)
			{
				int discountPercent = 0;
				VipRewardTable vipRewardTable = playerData.vipData.cachedCurrentVipRewardTable;
				if (vipRewardTable != null)
				{
					discountPercent = vipRewardTable.multiSummonDiscount;
				}
				
				// Recomputes the same price formula Init used for the multi price label, against
				// the current gem total.
				if (playerData.basicData.gem >= EventManager.instance.CalcDiscountedValue(ConfigDataTable.instance.premium10Price - discountPercent, EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, false, null, 1).rate))
				{
					string desc = string.Empty;

					// VIP grade 3 and above gets the description without the extra VIP line.
					if(playerData.vipData.grade >=3){

						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_Ten_Desc));
						sb.Append("\n");
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_DragonNotAvailable));
						desc = sb.ToString();
					}
					else
					{
						
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_Ten_Desc));
						sb.Append("\n\n");
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_TenPlusOneVip));
						sb.Append("\n");
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_DragonNotAvailable));
						desc = sb.ToString();
					}

					TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
					initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_Ten_Title);
					initArguments.descText = desc;
					initArguments.resourceType = BasePopup.ResourceType.NONE;
					initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
					// On confirm, the popup is removed and the discount event is fetched again, so
					// the eventId sent reflects the moment of confirmation. This path never
					// changes _isSummonAllowed.
					initArguments.firstButtonClickHandler = delegate(System.Object arg) {
						PopupManager.instance.Dequeue();
						
						EventManager.appliedEventInfo discountEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, false, null, 1);
						Main.instance.myPlayerDataManager.playerData.heroData.SummonMultiPremiumHero(HeroMultiSummonCallback, discountEventInfo.eventId);
						};
					initArguments.firstButtonArg = null;
					initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
					initArguments.secondButtonClickHandler = delegate(System.Object arg) {
						PopupManager.instance.Dequeue();
						};
					initArguments.secondButtonArg = null;
					PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
				}
				else
				{
					PopupHelper.instance.NeedGemPopup();
				}
			}
			else
			{
				int howMany = 11 - playerData.heroData.availableSpace;
				NguiController.instance.ShowNotEnoughHeroSlotPopup(howMany, OnClickMultiPremiumHeroSummonButton);
			}
		}
		
		/// <summary>
		/// A null list ends here without any window; otherwise the heroes go to the multi result
		/// window tagged PREMIUM10.
		/// </summary>
		void HeroMultiSummonCallback(List<HeroObject> summonedHeroObjects)
		{
			if (summonedHeroObjects == null)
			{
				return;
			}
			
			SummonType heroSummonType = SummonType.PREMIUM10;

			HeroMultiSummonResultWindow.InitArguments initArguments1 = new HeroMultiSummonResultWindow.InitArguments();
			initArguments1.heroSummonType = heroSummonType;
			initArguments1.summonedHeroList = summonedHeroObjects;
			WindowManager.instance.PushWindow<HeroMultiSummonResultWindow>(initArguments1, true);
		}
		/// <summary>
		/// If the discount event has ended since Init, a popup is shown and nothing is summoned;
		/// its button re-runs Init so prices and events are reloaded. Past that check, the guard
		/// flag blocks clicks while a summon is pending.
		/// </summary>
		[SkipRename]
		void OnClickPremiumHeroSummonButton()
		{
			if (_discountEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountEvent.endTime)
			{
				OneButtonPopup.InitArguments initArguments = new OneButtonPopup.InitArguments();
				initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
				initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
				initArguments.resourceType = BasePopup.ResourceType.NONE;
				initArguments.buttonClickHandler = delegate(System.Object arg) {
					PopupManager.instance.Dequeue();
					Init(arg);
				};
				initArguments.buttonArg = null;
				initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				PopupManager.instance.Enqueue<OneButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
				
				return;
			}
			
			if (_isSummonAllowed == false)
			{
				return;
			}
			
			_isPremium = true;
			RefreshHeroCount();
			
			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			
			if (playerData.heroData.availableSpace > 0)
			{
				
				// The cost rule matches Init's VIP branch; without VIP it passes
				// premiumSummonCount, which Init reset to 0.
				int requiredGem = 300;
				VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(playerData.vipData.grade);
				if (playerData.vipData.isVipEffectOn && vipRewardTable != null && vipRewardTable.premiumHeroSummonCountBonus > 0)
				{
					requiredGem = playerData.heroData.GetHeroSummonCost(true, vipRewardTable.premiumHeroSummonCountBonus + 1, _discountEventInfo.rate);
				}
				else
				{
					requiredGem = playerData.heroData.GetHeroSummonCost(true, playerData.heroData.premiumSummonCount, _discountEventInfo.rate);;
				}
				
				if (playerData.basicData.gem >= requiredGem)
				{
					string desc = string.Empty;
					int myGrade = playerData.vipData.grade;
					if(myGrade >=3)
					{
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_DescText));
						sb.Append("\n");
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_DragonNotAvailable));
						desc = sb.ToString();
					}
					else
					{
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_DescText));
						sb.Append("\n\n");
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.VipInfo_PremiumHeroSummon_VipDesc));
						sb.Append("\n");
						sb.Append(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_DragonNotAvailable));
						desc = sb.ToString();
					}
					TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
					initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_PremiumHeroSummonTitle);
					initArguments.descText = desc;
					initArguments.resourceType = BasePopup.ResourceType.NONE;
					initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
					initArguments.firstButtonClickHandler = ProceedPremiumSummon;
					// Carries _isPremium (true here) to ProceedPremiumSummon, which casts it back
					// to bool.
					initArguments.firstButtonArg = _isPremium;
					initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
					initArguments.secondButtonClickHandler = CancelPremiumSummon;
					initArguments.secondButtonArg = null;
					PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
				}
				else
				{
					// When gems fall short, both a short system message and the need-gem popup are
					// shown.
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);

					PopupHelper.instance.NeedGemPopup();
				}
			}
			else
			{
				// With no free slot, a player already at the maximum slot count only gets a
				// warning; otherwise a one-slot purchase popup is shown that re-runs this handler.
				if (playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5f);
					return;
				}
				else
				{
					_isSummonAllowed = true;
					
					NguiController.instance.ShowNotEnoughHeroSlotPopup(1, OnClickPremiumHeroSummonButton);
				}
			}
		}
	
		/// <summary>
		/// Summoning is re-enabled before the null check, so a failed reply still unlocks the
		/// buttons.
		/// </summary>
		void HeroSummonCallback(HeroObject summonedHeroObject)
		{
			_isSummonAllowed = true;
			
			if (summonedHeroObject == null)
			{
				return;
			}
			
			SummonType heroSummonType;
			if (_isPremium)
			{
				heroSummonType = SummonType.PREMIUM;
			}
			else
			{
				heroSummonType = SummonType.NORMAL;
			}

			HeroSummonResultWindow.InitArguments heroInitArguments = new HeroSummonResultWindow.InitArguments();
			heroInitArguments.heroSummonType = heroSummonType;
			heroInitArguments.summonedHero = summonedHeroObject;
			WindowManager.instance.PushWindow<HeroSummonResultWindow>(heroInitArguments, true);
		}
		
		/// <summary>
		/// Restores the guard and removes the confirmation popup.
		/// </summary>
		void CancelPremiumSummon(System.Object arg)
		{
			_isSummonAllowed = true;
			
			PopupManager.instance.Dequeue();
		}
		
		/// <summary>
		/// The popup is removed first. If SummonHero returns false the request was not made, and
		/// the guard stays open; only an accepted request blocks further clicks until
		/// HeroSummonCallback.
		/// </summary>
		void ProceedPremiumSummon(System.Object arg)
		{
			PopupManager.instance.Dequeue();
			
			HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			if (heroData.SummonHero((bool)arg, HeroSummonCallback, true, _discountEventInfo.eventId, _discountEventInfo.rate) == false)
			{
				return;
			}
			
			_isSummonAllowed = false;
		}
		/// <summary>
		/// A normal summon skips the gem check, the confirmation popup and the discount-expiry
		/// check, but follows the same slot rules as the premium path and passes false where the
		/// premium path passes true.
		/// </summary>
		[SkipRename]
		void OnClickNonpremiumHeroSummonButton()
		{
			if (_isSummonAllowed == false)
			{
				return;
			}
			
			_isPremium = false;
			RefreshHeroCount();
			
			HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
			if (heroData.availableSpace > 0)
			{
				if (heroData.SummonHero(_isPremium, HeroSummonCallback, false, _discountEventInfo.eventId, _discountEventInfo.rate) == false)
				{
					return;
				}
					
				_isSummonAllowed = false;
			}
			else
			{
				if (heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5f);
					return;
				}
				else
				{
					_isSummonAllowed = true;
					
					NguiController.instance.ShowNotEnoughHeroSlotPopup(1, OnClickNonpremiumHeroSummonButton);
				}
			}
		}
		/// <summary>
		/// Pops every window, not only this one.
		/// </summary>
		[SkipRename]
		void OnClickCloseButton()
		{
			WindowManager.instance.PopAllWindow();
		}
		[SkipRename]
		void OnClickMyHeroTabButton()
		{
			WindowManager.instance.PopWindow();
			
			WindowManager.instance.PushWindow<MyHeroWindow>();
		}
		[SkipRename]
		void OnClickWingTabButton()
		{
			WindowManager.instance.PopWindow();
			
			WindowManager.instance.PushWindow<HeroWingWindow>();
		}
		[SkipRename]
		void OnClickSummonTabButton()
		{
			// Already on the summon tab, so the panel is only refreshed.
			gameObject.GetComponent<UIPanel>().Refresh();
		}
		[SkipRename]
		void OnClickCollectionTabButton()
		{
			WindowManager.instance.PopWindow();
			
			WindowManager.instance.PushWindow<HeroCollectionWindow>();
		}
		[SkipRename]
		void OnClickHeroSlotButton()
		{
			// Offers one extra slot and redraws the hero count and gems afterwards.
			NguiController.instance.ShowPurchaseHeroSlotPopup(1, RefreshHeroCount);
		}
		[SkipRename]
		void OnClickVipBonusCardLockMark()
		{
			// Explains the VIP bonus card lock as a SYSTEM-type popup whose button only closes it.
			SystemOneButtonPopup.InitArguments initArguments = new SystemOneButtonPopup.InitArguments();
			initArguments.resourceType = BasePopup.ResourceType.NONE;
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.VipInfo_HeroSummon_LockCard_Box_Title);
			initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.VipInfo_HeroSummon_LockCard_Box_Desc);
			initArguments.resourceType = BasePopup.ResourceType.NONE;
			initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			initArguments.buttonClickHandler = delegate(System.Object arg) {
				PopupManager.instance.Dequeue();
			};
			PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
		}
		
		/// <summary>
		/// Links this window to the hero summon boosting coupon type.
		/// </summary>
		protected override BoostingCouponType GetBoostingCouponType()
		{
			return BoostingCouponType.HERO_SUMMON_UP;
		}
		
		/// <summary>
		/// The countdown is shown only while the remaining count is below summonMaxCount plus the
		/// VIP card bonus; with a max of 3 and a bonus of 1, the label is disabled once the count
		/// reaches 4.
		/// </summary>
		protected override void Update ()
		{
			base.Update ();
			
			int heroSummonRemainingCount = Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount;
			if (heroSummonRemainingCount < ConfigDataTable.instance.summonMaxCount + Main.instance.myPlayerDataManager.playerData.vipData.normalHeroSummonCardBonus)
			{
				HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
				long remainingTime = heroData.GetRemainingTimeToNextNormalSummonCountCharge();
				string remainingTimeStr = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);
				summonTimeLeftLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_TimeLeft), remainingTimeStr);
				
				summonTimeLeftLabel.enabled = true;
			}
			else
			{
				summonTimeLeftLabel.enabled = false;
			}
			
			// Card icons are only activated here when the count changes; a lower count does not
			// deactivate any.
			if (_prevNormalSummonCount != heroSummonRemainingCount)
			{
				_prevNormalSummonCount = heroSummonRemainingCount;
				
				for (int i = 0; i < heroSummonRemainingCount; i++)
				{
					optainedCardGrid.transform.GetChild(i).gameObject.SetActive(true);
				}
			}
			
			// Each event timer rebuilds its label only when the remaining time changes, and hides
			// its group once the time reaches zero, after which the activeSelf check skips it.
			if (_probabilityEvent != null && probabilityEventGo.activeSelf)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_probabilityEvent.endTime);
				if (remainingTime > 0)
				{
					if (_oldProbabilitytRemainingTime != remainingTime)
					{
						_oldProbabilitytRemainingTime = remainingTime;
						probabilityRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldProbabilitytRemainingTime));
					}
				}
				else
				{
					probabilityEventGo.SetActive(false);
				}
			}
			
			if (_discountEvent != null && discountEventGo.activeSelf)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);
				if (remainingTime > 0)
				{
					if (_oldDiscountRemainingTime != remainingTime)
					{
						_oldDiscountRemainingTime = remainingTime;
						discountRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
					}
				}
				else
				{
					discountEventGo.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Used slots are total minus free, so 40 slots with 5 free shows "(35/40)"; the gem total
		/// uses the "#,0" format, which adds the current culture's thousands separators.
		/// </summary>
		public void RefreshHeroCount()
		{
			HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
			heroNumberLabel.text = string.Format("({0}/{1})", heroData.heroSlotCount - heroData.availableSpace, heroData.heroSlotCount);
			optainedGemCountLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString("#,0");
		}
	}
}
