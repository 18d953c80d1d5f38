/*
 * Shows the result of a single hero summon and lets the player retry, skip, return, take a
 * screenshot or post it. Init reads the discount event, builds a UI model of the hero, fills the
 * name, guarantee markers and retry cost, and updates collection reward states and achievements in
 * player data. PlayHeroAnimationCallback then reveals the grade, the cost frame and the screenshot
 * button; it runs at most once per Init because of _isCall. A retry summons through
 * heroData.SummonHero, and SummonHeroCallback destroys the old model and reruns Init on this same
 * window with PREMIUM as the type. Close destroys the model.
 */
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using Player.Vip;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
	// 영웅 소환 완료시 창 클래스
	public class HeroSummonResultWindow : BaseWindow
	{
		#region Field
		public HeroGradeComponent heroGradeComponent;
		public UILabel heroNameLabel;							// 영웅의 이름 라벨
		public UILabel retryButtonLabel;						// 재소환 비용 라벨
		public UILabel skipMultiSummonButtonLabel;						// 대량 소환 스킵 버튼 라벨
		public GameObject gemCostFrameGo;
		public GameObject nectarCostFrameGo;
		public GameObject multiSummonFrameGo;
		public GameObject screenshotGo;							// 스크린샷 버튼
		public GameObject screenshotPostGo;						// 포스트 버튼
		public Transform heroModel;                             // 영웅 모델이 표시될 장소
		public GameObject frameGo;
		public GameObject rewardGo;
		
		public GameObject discountEventGo;
		
		public UITexture cardTexture;
		public UILabel discountEventLabel;
		public UILabel discountRateLabel;
		
		public GameObject[] heroSummonShinningLightEffects;
		public GameObject[] heroSummonHolyFlashEffects;
		
		public GameObject guarantee5GradeGo;
		public GameObject guarantee6GradeGo;
        public GameObject jokerDescLabel;
		
		public GameObject fireworkEffect;
		
		private Player.Hero.HeroObject _summonedHero;				// 소환된 영웅
		/// <summary>
		/// Decides the card texture, which cost frame is revealed, which window the OK button pops,
		/// and whether the term-growth notice is queued.
		/// </summary>
		private HeroSummonWindow.SummonType _heroSummonType = 0;
		/// <summary>
		/// Its rate is passed to every summon cost calculation here. A null eventId means no
		/// discount is active.
		/// </summary>
		private Manager.EventManager.appliedEventInfo eventInfo;    // 소환 할인 이벤트 정보
		private bool _isDiscountEvent = false;						// 할인 적용 상태
		/// <summary>
		/// Set when a retry fails for lack of gems. It is cleared by skip, by OK and by a
		/// successful retry callback. While it is set, Init snaps the result frame to its end state
		/// and PlayHeroAnimationCallback skips the reveal.
		/// </summary>
		private bool _isAfterGemShopping = false;
		/// <summary>
		/// Blocks repeated retry taps until Init or the slot-popup branch clears it.
		/// </summary>
		private bool _isSummonTried = false;                        // 재소환 클릭 여부
		private string postingMsg;									// 포스팅할 문구	
		/// <summary>
		/// Lets PlayHeroAnimationCallback run only once after each Init.
		/// </summary>
		private bool _isCall;
		private int _getHeroLevel;
		/// <summary>
		/// Kept after Init so that PlayHeroAnimationCallback can read showFireworkEffect.
		/// </summary>
		private InitArguments _initArgs;
		public struct InitArguments
		{
			public Player.Hero.HeroObject summonedHero;
			public HeroSummonWindow.SummonType heroSummonType;
			public long termHeroPeriod;
			public int getHeroLevel;
			public bool showFireworkEffect;
		}
		#endregion
		
		#region Function
		public HeroSummonResultWindow() {
		}
		
		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
			
			// Any other argument type leaves the window exactly as it was.
			if(windowInitArg is InitArguments)
			{
				_isCall = false;

                // The event is read before the null-hero check, so the discount banner is
                // refreshed even when no hero is given.
                eventInfo = Manager.EventManager.instance.GetAppliedEvent (Base.Event.BaseEvent.EventType.DISCOUNT_HEROSUMMON, false, null, 1);
				
				_isDiscountEvent = eventInfo.eventId != null ? true : false;
				discountEventGo.SetActive (_isDiscountEvent);
                discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_DiscountGem), eventInfo.rate);
				
				_initArgs = (InitArguments)windowInitArg;
				Player.Hero.HeroObject summonedHero = _initArgs.summonedHero;
				_heroSummonType = _initArgs.heroSummonType;
				_getHeroLevel = _initArgs.getHeroLevel;

                // A null hero returns here with the event and arguments stored but no model built.
                if (summonedHero == null)
                {
                    return;
                }
				
				// 소환된 영웅의 UI 모델 생성
                Player.PlayerData myPlayerData = Controller.Main.instance.myPlayerDataManager.playerData;
				// The model is parented under heroModel and must be removed with DestroyHeroGo
				// before another is made. Close and SummonHeroCallback do that.
				_summonedHero = myPlayerData.heroData.CreateUIHero (heroModel.gameObject, summonedHero.heroProductTable, summonedHero.id, true);
				
				// 영웅 이름 표시
				heroNameLabel.text = string.Format ("{0}", summonedHero.heroName);
				if(_heroSummonType == HeroSummonWindow.SummonType.TERMHERO || _heroSummonType == HeroSummonWindow.SummonType.TERM_GROWTH_HERO)
				{
					// Term hero types get their remaining time appended, computed from
					// termHeroPeriod against the server timestamp.
					heroNameLabel.text += string.Format("({0})", RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_initArgs.termHeroPeriod, false));
				}
				
				// 영웅 등급 숨기기
				heroGradeComponent.gameObject.SetActive(false);
				
				// 영웅 고정픽 구조
				guarantee5GradeGo.SetActive(myPlayerData.heroData.grade_5_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_5star);
				guarantee6GradeGo.SetActive(myPlayerData.heroData.grade_6_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_6star);
				
				// 소환한 영웅의 그레이드 보상 미션 상태가 없을 경우, 가능으로 셋팅
				if(!summonedHero.isTermHeroType && myPlayerData.heroData.heroCollectionObjects.ContainsKey(summonedHero.heroProductTable.heroType))
				{
					myPlayerData.heroData.heroCollectionObjects[summonedHero.heroProductTable.heroType].SetGetRewardState(Player.Hero.HeroCollectionObject.CompensateState.Possible);
					if(summonedHero.isMaxLevel)
						myPlayerData.heroData.heroCollectionObjects[summonedHero.heroProductTable.heroType].SetMaxLevelRewardState(Player.Hero.HeroCollectionObject.CompensateState.Possible);
					
					if(summonedHero.transcendStep > 0)
						myPlayerData.heroData.heroCollectionObjects[summonedHero.heroProductTable.heroType].SetTranscendRewardState(Player.Hero.HeroCollectionObject.CompensateState.Possible, summonedHero.transcendStep);
				}
				
				// 챌린지 업적
				if(summonedHero.isOnlyTermHeroType == false && summonedHero.isMaxLevel) {
					myPlayerData.achievementData.AccumulateAchievementTargetCount("count_HeroLevelMax", 1);
				}
				
				// 소환한 영웅의 초월단계 업적 갱신
				if(!summonedHero.isTermHeroType) {
					// The hero's level is what is passed as the transcend count.
					myPlayerData.achievementData.UpdateAchievementCount("count_transcendLevel", summonedHero.level);
				}
				
				heroGradeComponent.Init(summonedHero.heroProductTable, true);
				
				// 재소환 버튼 표시 비용 설정
				Player.Vip.VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(myPlayerData.vipData.grade);
				
				// beforePrice is the cost at count 1, and nowPrice is the cost at the next premium
				// count. With the VIP bonus on, both counts are shifted up by the bonus. The label
				// shows the difference. For example, if the cost at count 1 is 300 and at the next
				// count is 250, it shows 50.
				int beforePrice = myPlayerData.heroData.GetHeroSummonCost (true, 1, eventInfo.rate); // 가격 
				if(myPlayerData.vipData.isVipEffectOn == true && vipRewardTable != null && vipRewardTable.premiumHeroSummonCountBonus > 0)
					beforePrice = myPlayerData.heroData.GetHeroSummonCost (true, 1 + vipRewardTable.premiumHeroSummonCountBonus, eventInfo.rate); // vip보너스, 가격계산을 위한 횟수 증가, 할인보너스 추가
				
				int nowPrice = myPlayerData.heroData.GetHeroSummonCost (true, myPlayerData.heroData.premiumSummonCount + 1, eventInfo.rate);
				if(myPlayerData.vipData.isVipEffectOn == true && vipRewardTable != null && vipRewardTable.premiumHeroSummonCountBonus > 0)
					nowPrice = myPlayerData.heroData.GetHeroSummonCost (true, vipRewardTable.premiumHeroSummonCountBonus + myPlayerData.heroData.premiumSummonCount + 1, eventInfo.rate);

				int totalPrice = beforePrice - nowPrice;
				
				discountRateLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_AgainRate), totalPrice);
				
				// Affordability is tested against the cost without the VIP bonus. When the bonus
				// applies, the label then shows the VIP-adjusted cost instead.
				if (myPlayerData.basicData.gem >= myPlayerData.heroData.GetHeroSummonCost (true, myPlayerData.heroData.premiumSummonCount + 1, eventInfo.rate)) {
                    retryButtonLabel.text = myPlayerData.heroData.GetHeroSummonCost(true, myPlayerData.heroData.premiumSummonCount + 1, eventInfo.rate).ToString();
					if(myPlayerData.vipData.isVipEffectOn == true && vipRewardTable != null && vipRewardTable.premiumHeroSummonCountBonus > 0)
						retryButtonLabel.text = myPlayerData.heroData.GetHeroSummonCost (true, vipRewardTable.premiumHeroSummonCountBonus + myPlayerData.heroData.premiumSummonCount + 1, eventInfo.rate).ToString();
				}
				else {
					// The NGUI color tags show the cost in red when gems are short.
					retryButtonLabel.text = string.Format("[FF0000]{0}[-]", myPlayerData.heroData.GetHeroSummonCost (true, myPlayerData.heroData.premiumSummonCount + 1, eventInfo.rate));
					if(myPlayerData.vipData.isVipEffectOn == true && vipRewardTable != null && vipRewardTable.premiumHeroSummonCountBonus > 0)
						retryButtonLabel.text = string.Format("[FF0000]{0}[-]", myPlayerData.heroData.GetHeroSummonCost (true, vipRewardTable.premiumHeroSummonCountBonus + myPlayerData.heroData.premiumSummonCount + 1, eventInfo.rate));
				}
				
				// 화폐 사용 가격 표시 설정
				gemCostFrameGo.SetActive(false);
				nectarCostFrameGo.SetActive(false);
				
				// 스크린샷 버튼 초기화
				screenshotGo.SetActive (false);
				screenshotPostGo.SetActive (false);
				
				multiSummonFrameGo.SetActive(false);
				
				// 소환 이펙트 초기화
				int summonUIEffectIndex = 0;
				// Epic heroes use index 1 and all others use index 0. Only that element of each
				// effect array is left active.
				if(summonedHero.heroProductTable.heroTypeInfoTable.isEpicHero)
				{
					summonUIEffectIndex = 1;
				}
				else
					summonUIEffectIndex = 0;
				
				for(int i = 0; i < heroSummonShinningLightEffects.Length; i++)
				{
					if(i == summonUIEffectIndex)
						heroSummonShinningLightEffects[i].SetActive(true);
					else
						heroSummonShinningLightEffects[i].SetActive(false);
				}
				
				for(int j = 0; j < heroSummonHolyFlashEffects.Length; j++)
				{
					if(j == summonUIEffectIndex)
						heroSummonHolyFlashEffects[j].SetActive(true);
					else
						heroSummonHolyFlashEffects[j].SetActive(false);
				}
				
				// Clears the retry guard so the freshly shown result can be retried.
				_isSummonTried = false;

				// 일반, 특별 이미지 Set
				if(_heroSummonType == HeroSummonWindow.SummonType.NORMAL) {
					cardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture>("GUIImages/Hero/HeroCard_normal");
				}
				else {
					cardTexture.mainTexture = ResourceManager.instance.LoadResource<Texture>("GUIImages/Hero/HeroCard_gold");
				}
				
				// Playing at normalized time 1.0 and then calling Update(0) jumps both animators
				// to their final frame. A missing Animator returns early and skips the sound, the
				// growth check, the joker label and the firework reset.
				if (_isAfterGemShopping) 
				{
					gemCostFrameGo.SetActive (true);
					
					frameGo.SetActive (true);
					
					// 영웅 등급 보여주기
					heroGradeComponent.gameObject.SetActive(true);
					
					Animator frameAni = frameGo.GetComponent<Animator>();
					if(frameAni == null) return;
					frameAni.Play("Base Layer.Hero Summon Result", 0, 1.0f);
					frameAni.Update(0.0f);

					Animator  rewardAni = rewardGo.GetComponent<Animator>();
					if(rewardAni == null) return;
					rewardAni.Play("Base Layer.New State 0", 0, 1.0f);
					rewardAni.Update(0.0f);
				} 
				else {
					// Disabling and re-enabling the frame restarts its Animator from the default
					// state, so the reveal plays again.
					frameGo.SetActive (false);
					frameGo.SetActive (true);
				}
				
				if(Settings.instance.sound)
					AudioController.Play("SummonSuccess");

                // The growth-hero check is skipped when there is no build controller.
                if(Controller.Main.instance.buildController != null)
                    Controller.Main.instance.buildController.CheckTimeTermGrowthHero(summonedHero);

                jokerDescLabel.SetActive(summonedHero.heroProductTable.heroTypeInfoTable.isJoker);
				// The firework is hidden here; PlayHeroAnimationCallback turns it on according to
				// showFireworkEffect.
				fireworkEffect.SetActive(false);
			}
		}
		
		/// <summary>
		/// 윈도우 닫기
		/// </summary>
		public override void Close ()
		{
			// After the base close, the UI model is destroyed so it does not outlive the window.
			base.Close ();
			
			if(_summonedHero != null)
			{
				_summonedHero.DestroyHeroGo();
				_summonedHero = null;
			}
		}
        
        [SkipRename]
        public void OnClickSkipButton()
		{
			// Marks the open multi-summon result window's argument as skipped, then pops this
			// window. It expects that window to exist.
			_isAfterGemShopping = false;

            // 멀티 소환 결과 창 종료
			HeroMultiSummonResultWindow multiWindow = WindowManager.instance.GetWindow<HeroMultiSummonResultWindow>();
			multiWindow.initArg.isSkip = true;
			WindowManager.instance.PopWindow();
		}
		
		/// <summary>
		/// 돌아가기 버튼
		/// </summary>
		[SkipRename]
		public void OnClickOkButton()
		{
			// 보관함에서 영웅 소환시, 보관함을 부모 윈도우로 잡고 다시 보관함으로 돌아가기
            if(_heroSummonType == HeroSummonWindow.SummonType.VOUCHER || _heroSummonType == HeroSummonWindow.SummonType.TERMHERO || _heroSummonType == HeroSummonWindow.SummonType.TERM_GROWTH_HERO)
			{
				// 보관함창 닫기
                WindowManager.instance.PopWindow(WindowManager.instance.GetWindow<InboxWindow>().GetType());
			}
			else if(_heroSummonType == HeroSummonWindow.SummonType.PREMIUM10)
			{
				// 특별 대량 소환창 닫기
				WindowManager.instance.PopWindow();
			}
			else
			{
				// 소환창 닫기
                WindowManager.instance.PopWindow();
			}
			// Voucher and term types pop back to the InboxWindow type; every other type pops one
			// window.
			_isAfterGemShopping = false;
		}

		/// <summary>
		/// 재소환 버튼
		/// </summary>
		[SkipRename]
		public void OnClickRetryButton()
		{
			// A second tap is ignored until the guard is cleared.
			if(_isSummonTried)
				return;
			_isSummonTried = true;
			
			RetrySummonHero();
		}
		
		/// <summary>
		/// Has three outcomes. With a free slot, it either summons or opens the gem popup. With
		/// slots at the configured maximum, it shows a warning. Otherwise it offers more slots.
		/// </summary>
		private void RetrySummonHero()
		{
            Player.PlayerData myPlayerData = Controller.Main.instance.myPlayerDataManager.playerData;
			if (myPlayerData.heroData.availableSpace > 0) 
			{
                // Affordability uses the next premium count, without the VIP bonus.
                if(myPlayerData.basicData.gem >= myPlayerData.heroData.GetHeroSummonCost (true, myPlayerData.heroData.premiumSummonCount + 1, eventInfo.rate))
                    myPlayerData.heroData.SummonHero (true, SummonHeroCallback, false, eventInfo.eventId, eventInfo.rate);
				else{
					// Marks that the next Init should show the finished frame instead of replaying
					// the reveal.
					GUI.Popup.PopupHelper.instance.NeedGemPopup();
					_isAfterGemShopping = true;
				}
			}
            else if (myPlayerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
			{
				// The warning stays up for 5 seconds, and the retry guard stays set.
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5.0f);
			} 
			else
			{
				// The guard is cleared first, and RetrySummonHero is handed to the slot popup so
				// the retry can run again after it.
				_isSummonTried = false;
                NguiController.instance.ShowNotEnoughHeroSlotPopup(1, RetrySummonHero);
			}
		}
		
		/// <summary>
		/// Rebuilds this window for the new hero instead of opening another one.
		/// </summary>
		private void SummonHeroCallback(Player.Hero.HeroObject summonedHero)
		{
			// A null result is ignored, leaving the current model and the retry guard as they are.
			if(summonedHero == null) return;
			// 영웅 소환
			heroGradeComponent.gameObject.SetActive(false);
			
			if(_summonedHero != null)
			{
				_summonedHero.DestroyHeroGo();
				_summonedHero = null;
			}
			
			_isAfterGemShopping = false;
			
			// 연출 스킵
			InitArguments initArgs = new InitArguments();
			initArgs.heroSummonType = HeroSummonWindow.SummonType.PREMIUM;
			initArgs.summonedHero = summonedHero;
			
			// Storing the arguments in the window container keeps them matched to the hero now
			// shown.
			HeroSummonResultWindow window = WindowManager.instance.GetWindow<HeroSummonResultWindow>();
			if(window != null)
				WindowManager.instance.SetWindowContainerArgument(window, initArgs);
			
			// Init clears _isCall and _isSummonTried, so the reveal and a further retry can run
			// again.
			Init (initArgs);
		}
		
		[SkipRename]
		void PlayHeroAnimationCallback()
		{
			// Does nothing without a model or after it has already run since the last Init.
			if(_summonedHero == null) return;
			
			if(_isCall) return;
			
			_isCall = true;
			
			// The reveal is skipped after a failed gem retry, but the term-growth notice below is
			// still queued.
			if(!_isAfterGemShopping)
			{
				// 영웅 모델 연출
				_summonedHero.compHeroObject.PlayAniUIAction();
				
				// 등급 보이기
				heroGradeComponent.gameObject.SetActive(true);
				heroGradeComponent.Init(_summonedHero.heroProductTable, true);
				
				Player.Hero.HeroTypeInfoTable t = Player.Hero.HeroTable.instance.GetHeroTypeInfoTable(_summonedHero.heroProductTable.heroType);

				// The hero's comment voice plays only for the GLOBAL market with sound on.
				if(RenriVo.AssistantSystem.J.JWWW.instance.myIni.marketType == RenriVo.AssistantSystem.J.JWWW.MyIni.MarketType.GLOBAL && Settings.instance.sound) {
                    AudioController.Play(t.commentAudioId);
				}
				
				// 소모 재화 표시
				if(_heroSummonType == HeroSummonWindow.SummonType.PREMIUM)
				{
					multiSummonFrameGo.SetActive(false);
					gemCostFrameGo.SetActive(true);
					nectarCostFrameGo.SetActive(false);
				}
				else if(_heroSummonType == HeroSummonWindow.SummonType.NORMAL)
				{
					multiSummonFrameGo.SetActive(false);
					gemCostFrameGo.SetActive(false);
					nectarCostFrameGo.SetActive(true);
				}
				else if(_heroSummonType == HeroSummonWindow.SummonType.PREMIUM10)
				{
					multiSummonFrameGo.SetActive(true);
					gemCostFrameGo.SetActive(false);
					nectarCostFrameGo.SetActive(false);
				}
				else
				{
					multiSummonFrameGo.SetActive(false);
					gemCostFrameGo.SetActive(false);
					nectarCostFrameGo.SetActive(true);
				}
				
				// 포스팅 문구 조립, 
				postingMsg = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FacebookScreenShot_SummonMessage), _summonedHero.heroProductTable.grade, _summonedHero.heroName);
				
				// The post button stays hidden until a screenshot has been taken.
				screenshotGo.SetActive (true);
				screenshotPostGo.SetActive (false);
				
				fireworkEffect.SetActive(_initArgs.showFireworkEffect);
			}

			// The notice receives the hero level taken from the Init arguments.
			if(_heroSummonType == HeroSummonWindow.SummonType.TERM_GROWTH_HERO)
				GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.TermGrowthHeroNoticePopup>(_getHeroLevel);
		}
		
		/// <summary>
		/// 스크린샷 버튼
		/// </summary>
		[SkipRename]
		public void OnClickScreenShot()
		{
			// Both buttons are hidden before the capture, and ReadyScreenshot(true, ...) is called
			// before TakeScreenshot. CompleteScreenshot reverses the ready state and shows only
			// the post button.
			screenshotGo.SetActive(false);
			screenshotPostGo.SetActive(false);
			
			NguiController.instance.ReadyScreenshot(true, false);
			Controller.Main.instance.TakeScreenshot(CompleteScreenshot);
		}
		
		void CompleteScreenshot()
		{
			NguiController.instance.ReadyScreenshot(false, false);
			
			screenshotGo.SetActive(false);
			screenshotPostGo.SetActive(true);
		}
		
		/// <summary>
		/// 포스트 버튼
		/// </summary>
		[SkipRename]
		public void OnClickPost()
		{
			// Runs the posting routine as a coroutine on this window, so it stops if the window's
			// object is disabled.
			StartCoroutine(Controller.Main.instance.FacebookPost());
		}

		#endregion
	}
}
