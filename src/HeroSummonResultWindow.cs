using Player;
using Player.Hero;
using Player.Vip;
using UnityEngine;

/// <summary>
/// Hero summon result window.
/// </summary>
public class HeroSummonResultWindow : BaseWindow {

	#region Member Variables
	
	/// <summary>
	/// The initialize arguments.
	/// </summary>
	public struct InitArguments {
		// Summoned hero
		public HeroObject summonedHero;
		// Hero summon type
		public HeroSummonWindow.SummonType heroSummonType;
	}
	
	/// <summary>
	/// The hero grade component.
	/// </summary>
	public HeroGradeComponent heroGradeComponent;
	/// <summary>
	/// The hero name label.
	/// </summary>
	public UILabel heroNameLabel;
	/// <summary>
	/// The retry button label.
	/// </summary>
	public UILabel retryButtonLabel;
	/// <summary>
	/// The skip multi summon button label.
	/// </summary>
	public UILabel skipMultiSummonButtonLabel;
	/// <summary>
	/// The gem cost frame go.
	/// </summary>
	public GameObject gemCostFrameGo;
	/// <summary>
	/// The nectar cost frame go.
	/// </summary>
	public GameObject nectarCostFrameGo;
	/// <summary>
	/// The multi summon frame go.
	/// </summary>
	public GameObject multiSummonFrameGo;
	/// <summary>
	/// The screenshot go.
	/// </summary>
	public GameObject screenshotGo;
	/// <summary>
	/// The screenshot post go.
	/// </summary>
	public GameObject screenshotPostGo;
	/// <summary>
	/// The hero model transform.
	/// </summary>
	public Transform heroModel;
	/// <summary>
	/// The frame go.
	/// </summary>
	public GameObject frameGo;
	/// <summary>
	/// The reward go.
	/// </summary>
	public GameObject rewardGo;
	/// <summary>
	/// The discount event go.
	/// </summary>
	public GameObject discountEventGo;
	/// <summary>
	/// The card texture.
	/// </summary>
	public UITexture cardTexture;
	/// <summary>
	/// The discount event label.
	/// </summary>
	public UILabel discountEventLabel;
	/// <summary>
	/// The discount rate label.
	/// </summary>
	public UILabel discountRateLabel;
	/// <summary>
	/// The summoned hero.
	/// </summary>
	private HeroObject _summonedHero;
	/// <summary>
	/// The hero summon type.
	/// </summary>
	private HeroSummonWindow.SummonType _heroSummonType;
	/// <summary>
	/// The event information.
	/// </summary>
	private EventManager.appliedEventInfo eventInfo;
	/// <summary>
	/// if set to <c>true</c> is discount event.
	/// </summary>
	private bool _isDiscountEvent = false;
	/// <summary>
	/// if set to <c>true</c> is after gem shopping.
	/// </summary>
	private bool _isAfterGemShopping = false;
	/// <summary>
	/// if set to <c>true</c> is summon tried.
	/// </summary>
	private bool _isSummonTried = false;
	/// <summary>
	/// The posting message.
	/// </summary>
	private string postingMsg;
	
	#endregion
	
	#region Base Override Methods
	
	public override void Init(object windowInitArg) {
		base.Init(windowInitArg);
		
		// Check whether window init argument is valid
		if (!(windowInitArg is InitArguments)) {
			return;
		}
		
		// Get discount event
		eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON);
		// An event counts as active only when it has a non-null id; the label below is still
		// formatted with its rate either way, but it stays hidden unless the event is active.
		_isDiscountEvent = eventInfo.eventId != null ? true : false;
		discountEventGo.SetActive(_isDiscountEvent);
		discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_DiscountGem), eventInfo.rate);
		
		// Cast To Hero Init Arguments
		InitArguments initArguments = (InitArguments)windowInitArg;
		HeroObject summonedHero = initArguments.summonedHero;
		_heroSummonType = initArguments.heroSummonType;
		// A null hero stops here, after the discount labels have already been set.
		if (summonedHero == null) {
			return;
		}
		PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		
		// Create UI hero
		_summonedHero = playerData.heroData.CreateUIHero(heroModel.gameObject, summonedHero.heroProductTable, summonedHero.id);
		
		// Init hero name label
		heroNameLabel.text = string.Format("{0}", summonedHero.heroProductTable.name);
		
		// Init hero grade component
		heroGradeComponent.gameObject.SetActive(false);
		
		// Enable hero collection reward state
		if (Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects.ContainsKey(_summonedHero.heroProductTable.heroType)) {
			Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects[_summonedHero.heroProductTable.heroType].SetGetRewardState(HeroCollectionObject.CompensateState.Possible);
			if (summonedHero.isMaxLevel) {
				Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects[_summonedHero.heroProductTable.heroType].SetMaxLevelRewardState(HeroCollectionObject.CompensateState.Possible);
			}
		}
		
		// Hero max level achievement
		if (_summonedHero.isMaxLevel) {
			// This counts one toward the max-level achievement and then runs the achievement check
			// immediately.
			Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroLevelMax", 1);
			Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();
		}		
		
		// The grade component is filled while it is still hidden. It is shown later by the
		// animation callback or by the gem shopping branch.
		heroGradeComponent.Init(summonedHero.heroProductTable);
		
		// Init cost
		VipRewardTable vipRewardEffect = VipTable.instance.GetVipRewardTable(playerData.vipData.grade);
		int cost = playerData.heroData.GetHeroSummonCost(true, 1, eventInfo.rate);
		// An active VIP bonus adds premiumHeroSummonCountBonus to the summon count passed to
		// GetHeroSummonCost. The same adjustment is repeated for beforeCost and for the retry
		// label.
		if (playerData.vipData.isVipEffectOn && vipRewardEffect != null && vipRewardEffect.premiumHeroSummonCountBonus > 0) {
			cost = playerData.heroData.GetHeroSummonCost(true, 1 + vipRewardEffect.premiumHeroSummonCountBonus, eventInfo.rate);
		}
		// beforeCost prices the player's next premium summon using the running premiumSummonCount,
		// while cost above prices summon number 1. Their difference feeds the "again" rate label.
		int beforeCost = playerData.heroData.GetHeroSummonCost(true, playerData.heroData.premiumSummonCount + 1, eventInfo.rate);
		if (playerData.vipData.isVipEffectOn && vipRewardEffect != null && vipRewardEffect.premiumHeroSummonCountBonus > 0) {
			beforeCost = playerData.heroData.GetHeroSummonCost(true, vipRewardEffect.premiumHeroSummonCountBonus + playerData.heroData.premiumSummonCount + 1, eventInfo.rate);
		}	
		
		discountRateLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_AgainRate), cost - beforeCost);
		// The gem check always uses the count without the VIP bonus, even when the label below
		// shows the bonus-adjusted price.
		if (playerData.basicData.gem >= playerData.heroData.GetHeroSummonCost(true, playerData.heroData.premiumSummonCount + 1, eventInfo.rate)) {
			retryButtonLabel.text = playerData.heroData.GetHeroSummonCost(true, playerData.heroData.premiumSummonCount + 1, eventInfo.rate).ToString();
			if (playerData.vipData.isVipEffectOn && vipRewardEffect != null && vipRewardEffect.premiumHeroSummonCountBonus > 0) {
				retryButtonLabel.text = playerData.heroData.GetHeroSummonCost(true, vipRewardEffect.premiumHeroSummonCountBonus + playerData.heroData.premiumSummonCount + 1, eventInfo.rate).ToString();
			}
		} else {
			// [FF0000] ... [-] is NGUI color markup. It shows the price in red when the player
			// lacks gems.
			retryButtonLabel.text = "[FF0000]" + playerData.heroData.GetHeroSummonCost(true, playerData.heroData.premiumSummonCount + 1, eventInfo.rate) + "[-]";
			if (playerData.vipData.isVipEffectOn && vipRewardEffect != null && vipRewardEffect.premiumHeroSummonCountBonus > 0) {
				retryButtonLabel.text = "[FF0000]" + playerData.heroData.GetHeroSummonCost(true, vipRewardEffect.premiumHeroSummonCountBonus + playerData.heroData.premiumSummonCount + 1, eventInfo.rate) + "[-]";
			}
		}
		
		// Deactivate go's
		gemCostFrameGo.SetActive(false);
		nectarCostFrameGo.SetActive(false);
		screenshotGo.SetActive(false);
		screenshotPostGo.SetActive(false);
		multiSummonFrameGo.SetActive(false);
		
		// Init flags
		_isSummonTried = false;
		
		// Init card
		if (_heroSummonType == HeroSummonWindow.SummonType.NORMAL) {
			cardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture>("GUIImages/Hero/HeroCard_normal");
			
		} else {
			cardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture>("GUIImages/Hero/HeroCard_gold");
		}
		
		// Init and play one hero summon result animation
		if (_isAfterGemShopping) {
			gemCostFrameGo.SetActive(true);
			frameGo.SetActive(true);
			heroGradeComponent.gameObject.SetActive(true);
			
			// Animation
			Animator frameAnimation = frameGo.GetComponent<Animator>();
			if (frameAnimation == null) {
				// A missing Animator returns from Init here, so the rest of this branch and the
				// summon sound are skipped.
				return;
			}
			// A normalized time of 1.0 followed by Update(0) snaps the frame straight to the end
			// of its clip, so the result is shown already finished when the player returns from
			// gem shopping instead of playing again.
			frameAnimation.Play("Base Layer.Hero Summon Result", 0, 1.0f);
			frameAnimation.Update(0.0f);
			Animator rewardAnimation = rewardGo.GetComponent<Animator>();
			if (rewardAnimation == null) {
				return;
			}
			rewardAnimation.Play("Base Layer.New State 0", 0, 1.0f);
			rewardAnimation.Update(0.0f);
		} else {
			// Turning the frame off and on again restarts its Animator from the first state, so
			// every normal result replays the reveal animation.
			frameGo.SetActive(false);
			frameGo.SetActive(true);
		}
		
		// Play sound
		if (Settings.instance.sound && AudioController.IsValidAudioID("SummonSuccess")) {
			AudioController.Play("SummonSuccess");
		}
	}
	
	public override void Close() {
		base.Close ();
		
		// Destroy summoned hero
		if (_summonedHero != null) {
			// The UI hero model is destroyed when the window closes, so it does not remain under
			// heroModel.
			_summonedHero.DestroyHeroGo();
			_summonedHero = null;
		}
	}
	
	#endregion
	
	#region On Click Methods
	
	/// <summary>
	/// Raises the click skip button event.
	/// </summary>
	public void OnClickSkipButton() {
		_isAfterGemShopping = false;
		// This tells the multi-summon result window underneath to skip its remaining reveals. It
		// relies on that window being open.
		WindowManager.instance.GetWindow<HeroMultiSummonResultWindow>().initArg.isSkip = true;
		WindowManager.instance.PopWindow();
	}
	
	/// <summary>
	/// Raises the click ok button event.
	/// </summary>
	public void OnClickOkButton() {
		if (_heroSummonType == HeroSummonWindow.SummonType.VOUCHER) {
			// A voucher summon pops every window back to the inbox window.
			WindowManager.instance.PopWindow(WindowManager.instance.GetWindow<InboxWindow>().GetType());
		} else if (_heroSummonType == HeroSummonWindow.SummonType.PREMIUM10) {
			WindowManager.instance.PopWindow();
		} else {
			WindowManager.instance.PopWindow();
		}
		
		_isAfterGemShopping = false;
	}
	
	/// <summary>
	/// Raises the retry button event.
	/// </summary>
	public void OnClickRetryButton() {
		// This blocks repeated taps from sending several summon requests. The flag is cleared
		// again by Init after a successful summon, or before the hero slot popup so its callback
		// can retry.
		if (_isSummonTried == true) {
			return;
		}
		_isSummonTried = true;
		
		RetrySummonHero();
	}
	
	/// <summary>
	/// Retries the summon hero.
	/// </summary>
	private void RetrySummonHero() {
		if (Main.instance.myPlayerDataManager.playerData.heroData.availableSpace > 0) {
			// If remaining Hero Spot exist.
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem < Main.instance.myPlayerDataManager.playerData.heroData.GetHeroSummonCost(true, Main.instance.myPlayerDataManager.playerData.heroData.premiumSummonCount + 1, eventInfo.rate)) {
				// The gem shop popup opens on top of this window. The flag makes the next Init
				// show the finished frame and cost panel instead of replaying the reveal, and it
				// keeps PlayHeroAnimationCallback idle.
				PopupHelper.instance.NeedGemPopup();
				
				// Set after gem shopping flag 
				_isAfterGemShopping = true;
			} else {
				Main.instance.myPlayerDataManager.playerData.heroData.SummonHero(true, SummonHeroCallback, false, eventInfo.eventId, eventInfo.rate);
			}
		} else {
			// If Hero Spot shortage
			
			if (Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount) {
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5.0f);
			} else {
				_isSummonTried = false;
				// Show not enough Hero Spot popup
				NguiController.instance.ShowNotEnoughHeroSlotPopup(1, RetrySummonHero);
			}
		}
	}
	
	/// <summary>
	/// Summons the hero callback.
	/// </summary>
	/// <param name="summonedHero">Summoned hero.</param>
	private void SummonHeroCallback(HeroObject summonedHero) {
		if (summonedHero == null) {
			return;
		}
		heroGradeComponent.gameObject.SetActive(false);
		
		// Destroy summoned hero
		if (_summonedHero != null) {
			_summonedHero.DestroyHeroGo();
			_summonedHero = null;
		}
		
		// Init window
		_isAfterGemShopping = false;
		InitArguments initArguments = new InitArguments();
		// A retry from this window is always a premium summon, whatever type opened the window.
		initArguments.heroSummonType = HeroSummonWindow.SummonType.PREMIUM;
		initArguments.summonedHero = summonedHero;
		
		HeroSummonResultWindow resultWindow = WindowManager.instance.GetWindow<HeroSummonResultWindow>();
		if (resultWindow != null) {
			// This stores the new arguments in the window container so a later reopen shows this
			// hero rather than the earlier one.
			WindowManager.instance.SetWindowContainerArgument(resultWindow, initArguments);
		}
		
		// The window re-initialises in place instead of being pushed again.
		Init(initArguments);
	}
	
	/// <summary>
	/// Plays the hero animation callback.
	/// </summary>
	private void PlayHeroAnimationCallback() {
		if (_summonedHero == null) {
			return;
		}
		
		// Play hero animation when player see
		if (_isAfterGemShopping == false) {
			_summonedHero.compHeroObject.PlayAniUIAction();
			heroGradeComponent.gameObject.SetActive(true);
			
			heroGradeComponent.Init(_summonedHero.heroProductTable);
			HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(_summonedHero.heroProductTable.heroType);
			// Play hero audio
			if (JWWW.instance.myIni.marketType == JWWW.MarketType.DEV_IHGS) {
				if (Settings.instance.sound && AudioController.IsValidAudioID(heroTypeInfoTable.commentAudioId)) {
					AudioController.Play(heroTypeInfoTable.commentAudioId);
				}
			}
			
			// PREMIUM shows the gem cost panel, PREMIUM10 shows the multi-summon panel, and NORMAL
			// or any other type shows the nectar cost panel.
			if (_heroSummonType == HeroSummonWindow.SummonType.PREMIUM) {
				multiSummonFrameGo.SetActive(false);
				gemCostFrameGo.SetActive(true);
				nectarCostFrameGo.SetActive(false);
			} else if (_heroSummonType == HeroSummonWindow.SummonType.NORMAL) {
				multiSummonFrameGo.SetActive(false);
				gemCostFrameGo.SetActive(false);
				nectarCostFrameGo.SetActive(true);
			} else if (_heroSummonType == HeroSummonWindow.SummonType.PREMIUM10) {
				multiSummonFrameGo.SetActive(true);
				gemCostFrameGo.SetActive(false);
				nectarCostFrameGo.SetActive(false);
			} else {
				multiSummonFrameGo.SetActive(false);
				gemCostFrameGo.SetActive(false);
				nectarCostFrameGo.SetActive(true);
			}
			
			// The message takes the hero's grade and name, in that order, as format arguments.
			postingMsg = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FacebookScreenShot_SummonMessage), _summonedHero.heroProductTable.grade, _summonedHero.heroProductTable.name);
			
			screenshotGo.SetActive(true);
			screenshotPostGo.SetActive(false);
		}
	}
	
	#endregion
	
	#region Button Method
	/// <summary>
	/// Raises the click screen shot event.
	/// </summary>
	public void OnClickScreenShot () {
		// The screenshot buttons are hidden first so they do not appear in the captured image.
		screenshotGo.SetActive(false);
		screenshotPostGo.SetActive(false);
		NguiController.instance.ReadyScreenshot(true, false);
		Main.instance.TakeScreenshot(CompleteScreenshot);			
	}
	
	/// <summary>
	/// Completes the screenshot.
	/// </summary>
	private void CompleteScreenshot () {
		NguiController.instance.ReadyScreenshot(false, false);
		screenshotGo.SetActive(false);
		// The post button appears only after the capture completes, and the screenshot button
		// stays hidden.
		screenshotPostGo.SetActive(true);
	}
		
	/// <summary>
	/// Raises the click post event.
	/// </summary>
	public void OnClickPost () {
		StartCoroutine(Main.instance.FacebookPost());
	}
	
	#endregion	
}
