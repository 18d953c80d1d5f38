/*
 * Shows the result screen at the end of an attack and handles what the player does next: open the
 * reward chest, pay to revive and fight again, retry, or go home. Init stores the arguments, sets
 * up labels, event badges and the coupon badge, then starts InitCoroutine, which picks the victory
 * or defeat animation and sends battle tracking. Once AnimationEnd raises _isAnimationEnd and the
 * attack controller has a result, Update applies that result: it computes the revive cost, fills
 * resources, trophies, hero experience and the win-streak reward, and spawns the chest on a win.
 * _initArguments.isOpened persists across reopenings so trophies and the chest are applied only on
 * the first pass. The revive and return-home paths reset it so the next result starts fresh.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.Manager;
using RenriVo.Manager.GameService;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Hud;

using Player;
using Player.Basic;
using Player.Bg;
using Player.Bg.Interface;
using Player.Hero;
using Player.Troop;
using Player.Boosting;
using Player.Vip;
using Player.Social;

using LocalizationSystem;

using Beebyte.Obfuscator;

namespace RenriVo.GUI.Windows
{    
    /// <summary>
    /// Its state is split between references assigned in the inspector and _initArguments, which is
    /// kept between Init calls and decides whether a result is being shown for the first time or
    /// reopened.
    /// </summary>
    public class AttackBattleResultWindow : BaseWindow
    {
        /// <summary>
        /// Payload handed to Init. The resource and bonus values are displayed as given. trophy and
        /// isOpened are also written back by this window while the result is being applied.
        /// </summary>
        public class InitArguments
        {
            /// <summary>
            /// True for a won attack. It selects the victory animation, the chest, the win-streak
            /// reward and the back-button behaviour during the animation.
            /// </summary>
            public bool     alreadyWin;
            public int      gold;
            public int      nectar;
            public int      aether;
            /// <summary>
            /// League bonuses are added on top of the plundered amounts in UpdateObtainedResources
            /// and are not clamped there.
            /// </summary>
            public int      leagueBonusGold;
            public int      leagueBonusNectar;
            public int      leagueBonusAether;
            /// <summary>
            /// Overwritten in Update with the controller's trophyToAdd before it is displayed, so
            /// the value passed in is not what the player sees.
            /// </summary>
            public int      trophy;
            public int      destroyedRate;
            /// <summary>
            /// Number of stars earned. It builds the animator bool name 'Star' plus the count and
            /// picks which resultGo entry is shown.
            /// </summary>
            public int      starCount;
            public bool     isRevengeBattle;
            /// <summary>
            /// Set to true by Update after the first application of a result. While it is true,
            /// Init keeps the stored arguments and does not replay the intro animations.
            /// </summary>
            public bool     isOpened;
        }
        
        /// <summary>
        /// Instantiated by ActivateThreeTreasureBox when a fresh win is applied, and destroyed in
        /// EndOpeningBox.
        /// </summary>
        public GameObject                           treasureBoxPrefab;
        public GameObject                           rewardOneMoreButton;
        public UILabel                              rewardPriceLabel;
        public GameObject                           rewardButtonParent;
        public UILabel                              vipLabel;
        /// <summary>
        /// Deactivated whenever the window closes.
        /// </summary>
        public GameObject                           animationEndCallbackGo;
        
        public GameObject                           closeButton;
        public GameObject                           nextBattleButton;
        public GameObject                           reTryButton;

        /// <summary>
        /// The after-select panel is shown on a loss, on a reopened result and after the chest
        /// finishes. The before-select panel holds the chest on a fresh win, and the two are
        /// toggled as a pair.
        /// </summary>
        public GameObject                           showAfterSelect;
        public GameObject                           showBeforeSelect;
        
        public Animator                             battleEndAnimator;
        
        public GameObject                           buttons;

        public GameObject                           obtainedResourcesGroup;
        public GameObject                           showInNormalBattle;

        /// <summary>
        /// Two entries are used. Index 0 is shown when at least one star was earned and index 1
        /// otherwise.
        /// </summary>
        public GameObject[]                         resultGo;

        public UILabel                              closeLabel;
        public UILabel                              obtainedTrophy;
        public UILabel                              obtainedGold;
        public UILabel                              obtainedNectar;
        public UILabel                              obtainedAether;
        
        public GameObject                           rewardComponentPrefab;
        public GameObject                           winningStreakRewardComponentPrefab;
        
        public UIGrid                               rewardGrid;
        public UIGrid                               winningStreakRewardGrid;
        
        public Animator                             bonusAnimationController;
        public UILabel                              bonusDescription;
        
        /// <summary>
        /// One slot for each deployed hero, in the order of the controller's experience map. Slots
        /// beyond the deployed count are hidden by UpdateHeroExp.
        /// </summary>
        public AttackResultHeroComponent[]          heroComponents;
        
        public UILabel                              nextBattleLabel;
        
        public GameObject                           nextFeverEffectGo;
        public GameObject                           homeFeverEffectGo;
        
        public GameObject                           remainingReviveItemCountGo;
        public UILabel                              remainingReviveItemCountLabel;
        
        public UILabel                              destroyedRateLabel;
        
        /// <summary>
        /// Each entry needs an Animator, because a reopening Init calls
        /// GetComponent&lt;Animator&gt;() on every element.
        /// </summary>
        public GameObject[]                         starsGo;
        
        public GameObject                           discountEventGo;
        public UILabel                              discountEventLabel;
        
        public GameObject                           resourceBonusBattleEventGo;
        public GameObject                           heroExpBonusBattleEventGo;
        public UILabel                              bonusBattleLabel;
        public UILabel                              bonusGoldLabel;
        public UILabel                              bonusNectarLabel;
        public UILabel                              bonusAetherLabel;
        public UILabel                              bonusExpLabel;
        
        public GameObject                           plunderCouponGo;
        public UILabel                              plunderCouponRate;

        public GameObject                           everyPlayUI;
        
        public GameObject                           winningStreakGo;
        public UINumber                             winningStreakWinNumber;
        public GameObject                           winningRewardLabel;

        /// <summary>
        /// Revive costs before any discount, filled by CalcNextBattleCost and passed to
        /// NextBattleWindow for display.
        /// </summary>
        private int                                 _totalNeedNectar;
        private int                                 _totalNeedGem;
        private int                                 _totalNeedAether;
        /// <summary>
        /// Costs after the config and event discounts, with any nectar or aether shortfall
        /// converted into extra gems. OnReviveHeroesAndTroops charges these values.
        /// </summary>
        private int                                 _totalDiscountNeedNectar;
        private int                                 _totalDiscountNeedGem;
        private int                                 _totalDiscountNeedAether;

        /// <summary>
        /// The live chest instance. It is null until a fresh win creates it and becomes null again
        /// after EndOpeningBox destroys it.
        /// </summary>
        private GameObject                          _threeTreasureBox;

        /// <summary>
        /// Starts as a default instance so the first Init sees isOpened as false. The return-home
        /// paths replace it with a new instance.
        /// </summary>
        private AttackBattleResultWindow.InitArguments  _initArguments = new AttackBattleResultWindow.InitArguments();
        /// <summary>
        /// Raised by AnimationEnd and consumed by Update, which clears it before applying the
        /// result.
        /// </summary>
        private bool                                _isAnimationEnd;
        
        private bool                                _isRevengeBattle;
        
        /// <summary>
        /// Instant-attack gem discount event. Its rate is applied in CalcNextBattleCost and its id
        /// is logged with the revive request.
        /// </summary>
        private EventManager.appliedEventInfo       _discountGemEventInfo;
        /// <summary>
        /// Bonus-attack events for each resource, fetched in Init just before SetEvent reads them.
        /// </summary>
        private EventManager.appliedEventInfo       goldBonusEventInfo;
        private EventManager.appliedEventInfo       nectarBonusEventInfo;
        private EventManager.appliedEventInfo       aetherBonusEventInfo;
        private EventManager.appliedEventInfo       heroExpBonusEventInfo;
        
        private const float                         MINMULTIPLY             = 1.5f;
        private const float                         MAXMULTIPLY             = 1.5f;
        private const float                         MAXPRICE                = 50000f;
        private const float                         MINPRICE                = 25f;
        
        /// <summary>
        /// Vector3.zero means the position has not been captured yet, so Init records each button's
        /// starting position only once.
        /// </summary>
        private Vector3                             _orgCloseBtnPos         = Vector3.zero;
        private Vector3                             _orgNextBattleBtnPos    = Vector3.zero;

        public override void Init(object windowInitArg)
        {
            // Base initialisation runs even when the argument has the wrong type. In that case
            // nothing else in the window is set up.
            base.Init(windowInitArg);
            
            if (!(windowInitArg is AttackBattleResultWindow.InitArguments))
            {
                return;
            }
            // Checks the arguments stored by the previous Init, not the incoming ones. When a
            // result was already applied, the stored values stay and windowInitArg is not copied.
            if (!_initArguments.isOpened)
            {
                // Hides every star and both result objects before the new arguments are taken, so
                // the animation reveals only the right ones.
                InitStarUI();
                
                _initArguments  = (AttackBattleResultWindow.InitArguments)windowInitArg;

                showBeforeSelect.SetActive(false);
                showAfterSelect.SetActive(false);

                // Removes reward entries left in rewardGrid by an earlier result.
                ResetWinReward();
            }
            else
            {
                // On reopening, each star animation and the bonus animation jump to normalized
                // time 1, so they show their final frame without replaying.
                for (int i = 0; i < starsGo.Length; ++i)
                {
                    starsGo[i].GetComponent<Animator>().Play("New State", 0, 1f);
                    bonusAnimationController.Play("Bonus", 0, 1f);
                }
            }
            if (_orgCloseBtnPos == Vector3.zero)
            {
                _orgCloseBtnPos = closeButton.transform.localPosition;
            }
            if (_orgNextBattleBtnPos == Vector3.zero)
            {
                _orgNextBattleBtnPos = nextBattleButton.transform.localPosition;
            }
            // The flag is cleared so Update waits for a new AnimationEnd before it applies
            // anything.
            _isAnimationEnd     = false;
            _isRevengeBattle    = _initArguments.isRevengeBattle;

            if (Main.instance.myPlayerDataManager.isMultiSearchAttack)    // Instant Battle
            {
                closeLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_Close);
            }
            else
            {
                closeLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_Close);
            }
            
            if (_isRevengeBattle)
            {
                nextBattleLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackBattleResultWindow_NextButton);
            }
            else
            {
                nextBattleLabel.text = LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_NextBattle);
            }
            
            // The fever effect on the next-battle button shows in fever mode or with an active
            // battle-fever coupon. The home-button effect shows only with the coupon. Update turns
            // both on again under the same conditions.
            bool isFever        = Main.instance.myPlayerDataManager.playerData.basicData.feverMode ||
                                  Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER);
            bool showFeverImage = Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER);
            
            nextFeverEffectGo.SetActive(isFever);

            homeFeverEffectGo.SetActive(showFeverImage);

            // Free and purchased revive items are counted together. For example, 2 free and 1
            // purchased show 3, and with none the group is hidden.
            remainingReviveItemCountGo.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount +
                                                 Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem > 0);
            if (remainingReviveItemCountGo.activeSelf)
            {
                remainingReviveItemCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_ReviveDesc),
                                                                    Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount +
                                                                    Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem);
            }

            //Event detail
            discountEventGo.SetActive(false);
            // Every event badge and bonus label is hidden here. SetEvent then turns on only those
            // that have an applied event.
            resourceBonusBattleEventGo.SetActive(false);
            heroExpBonusBattleEventGo.SetActive(false);

            bonusGoldLabel.gameObject.SetActive(false);
            bonusNectarLabel.gameObject.SetActive(false);
            bonusAetherLabel.gameObject.SetActive(false);

            //Vip
            VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(Main.instance.myPlayerDataManager.playerData.vipData.grade);
            // The VIP label needs three things: the VIP effect switched on, a reward table for the
            // grade, and a positive chest discount.
            vipLabel.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn &&
                                          vipRewardTable != null &&
                                          vipRewardTable.battleRewardBoxDiscount > 0);
            
            if (vipLabel.gameObject.activeSelf)
            {
                vipLabel.text   = LocalizationTable.instance.GetString(LocalizationType.VipInfo_Level);
            }
            
            // These must be fetched before SetEvent, which reads them. UpdateObtainedResources
            // reuses them later for the totals.
            goldBonusEventInfo      = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, false, "GOLD", 1);
            nectarBonusEventInfo    = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, false, "NECTAR", 1);
            aetherBonusEventInfo    = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, false, "AETHER", 1);
            heroExpBonusEventInfo   = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, false, "HEROEXP", 1);
            
            SetEvent();
            
            SetBoostCoupon();
            
            // The coroutine fills the result panels and starts the end animation after all the
            // labels above are set.
            StartCoroutine(InitCoroutine(windowInitArg));
        }
        
        private IEnumerator InitCoroutine(object arg)
        {
            // The result panel and the destruction percentage are filled before the animation
            // state is chosen.
            UpdateResultUI(_initArguments.starCount);
            
            UpdateDestroyedRateUI(_initArguments.destroyedRate);
            
            AnimatorStateInfo stateInfo = battleEndAnimator.GetCurrentAnimatorStateInfo(0);
            
            #region Tapjoy, FiveRocks 전투 정보 수집
            // Battle tracking. Any exception in this block is caught and dropped, so the animation
            // setup below still runs.
            try
            {
                Dictionary<TroopType, int> troopCountListForTapjoy = new Dictionary<TroopType, int>();
                // Troop counts are sent only for this fixed list of troop types.
                TroopType[] troopTypeList = { TroopType.SLIME, TroopType.CRAZYWITCH, TroopType.GRIFFIN,
                    TroopType.BARBARIAN, TroopType.ARCHER, TroopType.WALLBREAKER, TroopType.GIANT, TroopType.BOMBER,
                    TroopType.BALLOON, TroopType.GOBLIN, TroopType.FAIRY , TroopType.GOLEM};
                for (int i = 0; i < troopTypeList.Count(); i++)
                {
                    troopCountListForTapjoy.Add(troopTypeList[i],
                        Main.instance.myPlayerDataManager.playerData.troopData.GetTroopObjectCountByTroopType(troopTypeList[i]));
                }
                
                bool isFever    = Main.instance.myPlayerDataManager.playerData.basicData.feverMode;
                // Mission mode is checked first, but the win-streak check runs after it and takes
                // precedence. A mission played outside multi-search is therefore reported as
                // WIN_STREAK.
                FiveRocksManager.PARAM_ATTACK_TYPE attackMode = FiveRocksManager.PARAM_ATTACK_TYPE.NORMAL;
                if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
                {
                    attackMode = FiveRocksManager.PARAM_ATTACK_TYPE.MISSION;
                }

                if (Main.instance.myPlayerDataManager.isMultiSearchAttack == false)
                {
                    attackMode = FiveRocksManager.PARAM_ATTACK_TYPE.WIN_STREAK;
                }
                FiveRocksManager.instance.TrackAttackResult(attackMode, isFever, _initArguments.starCount, troopCountListForTapjoy,
                    Main.instance.myPlayerDataManager.playerData.basicData.trophy, Main.instance.myPlayerDataManager.playerData.bgData.totalTroopCapacity);
                
                troopCountListForTapjoy.Clear();
                troopCountListForTapjoy = null;
                troopTypeList = null;

                FiveRocksManager.instance.SetUserTrophy(Main.instance.myPlayerDataManager.playerData.basicData.trophy);
            }
            catch (Exception e)
            {
            }
            #endregion

            // A reopened result leaves the animator as it is, because Init already jumped the star
            // states to their end.
            if (!_initArguments.isOpened)
            {
                if (_initArguments.alreadyWin)
                {
                    Main.instance.backButtonAction = null;          // 싸움이 끝났을 땐 뒤로 가기 버튼의 기능이 없다.

                    int idNum = _initArguments.starCount;           // 별 개수에 따라 내용이 달라짐
                    // With 3 stars this sets the bool 'Star3' before the victory state plays.
                    string idString = "Star" + idNum.ToString();
                    battleEndAnimator.SetBool(idString, true);
                    
                    battleEndAnimator.Play("VictoryDelay");
                    // Stepping the animator once makes the new state take effect in this frame
                    // rather than the next.
                    battleEndAnimator.Update(Time.deltaTime);
                    
                    if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode &&
                        _initArguments.starCount == 3)
                    {
                        // After a three-star win in fever mode, a flag is stored in player prefs
                        // and saved immediately.
                        PlayerPrefs.SetInt("SHOW_REVIEW", 1);
                        PlayerPrefs.Save();
                    }
                    
                    bonusDescription.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    Main.instance.backButtonAction = OnClickReturnHomeButton;          // 패배시 뒤로가기 버튼 활성화

                    battleEndAnimator.Play("DefeatDelay");
                    battleEndAnimator.Update(Time.deltaTime);
                    
                    bonusDescription.transform.parent.gameObject.SetActive(false);
                }
            }
            
            // From here the attack controller may change scenes, whether the attack was won or
            // lost.
            Main.instance.attackController.isSceneChangeAllowed = true;

            yield return new WaitForSeconds(2.0f);            
        }
        
        /// <summary>
        /// Spawns the chest under the before-select panel on a win and requests the win banner ad.
        /// Update calls this only on the first application of a result, so a reopened window does
        /// not rebuild the chest.
        /// </summary>
        private void ActivateThreeTreasureBox(
            bool alreadyWin,
            AttackController.AttackResultServerParam param
            )
        {
            if (alreadyWin)
            {
                // Needs the before-select panel to be active, which Update sets just before the
                // call. The null check prevents a second chest from being created.
                if (showBeforeSelect.activeSelf &&
                    _threeTreasureBox == null)
                {
                    _threeTreasureBox = Instantiate<GameObject>(treasureBoxPrefab);
                    _threeTreasureBox.transform.parent          = showBeforeSelect.transform;
                    // The chest is scaled by 300 within the panel's local space. Its reward list
                    // comes from the server result.
                    _threeTreasureBox.transform.localScale      = Vector3.one * 300f;
                    _threeTreasureBox.transform.localPosition   = Vector3.zero;
                    
                    _threeTreasureBox.GetComponent<ThreeTreasureBox>().Init(param.rewards);
                }

                // The banner is requested on every winning call, even when the chest already
                // existed. EndOpeningBox hides it.
                AdMobManager.instance.RequestBanner(AdMobManager.BannerType.BATTLE_WIN);
            }
        }
        
        public override void Close()
        {
            base.Close();
            
            animationEndCallbackGo.SetActive(false);
        }
        
        protected override void Update()
        {
            base.Update();
            
            // Waits until the end animation has signalled and the attack result has arrived. If
            // the result is still null, the flag stays set and the check repeats on the next
            // frame.
            if (_isAnimationEnd &&
                Main.instance.attackController.attackResult != null)
            {
                // Cleared first so this block runs once for each AnimationEnd.
                _isAnimationEnd     = false;

                // The cost is computed here so the next-battle label turns red when the discounted
                // gem cost exceeds the player's gems. For example, a cost of 30 with 20 gems is
                // shown in red.
                CalcNextBattleCost();
                if (_totalDiscountNeedGem > Main.instance.myPlayerDataManager.playerData.basicData.gem)
                {
                    nextBattleLabel.color = new Color(1f, 0f, 0f);
                }
                else
                {
                    nextBattleLabel.color = new Color(1f, 1f, 1f);
                }

                _initArguments.trophy   = Main.instance.attackController.attackResult.trophyToAdd;

                // The two panels are mutually exclusive. The before-select panel appears only on a
                // win that has not been opened yet.
                showBeforeSelect.SetActive(_initArguments.alreadyWin && !_initArguments.isOpened);
                showAfterSelect.SetActive(!_initArguments.alreadyWin || _initArguments.isOpened);
                
                if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode ||
                    Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER))
                {
                    nextFeverEffectGo.SetActive(true);
                    
                    if (Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER))
                    {
                        homeFeverEffectGo.SetActive(true);
                    }
                }

                if (_initArguments.alreadyWin)
                {
                    // The price label uses the defender's town-hall level, the same input the
                    // popup and the charge in DidClickOpenBox use.
                    rewardPriceLabel.text = CalcOpenPrice(Main.instance.attackController.attackResult.defenderTownhallLevel).ToString();
                }
                
                if (Main.instance.myPlayerDataManager.isMultiSearchAttack)    // Instant Battle
                {
                    // In multi-search, the streak count and its reward are hidden and any streak
                    // reward entries are removed.
                    winningStreakGo.SetActive(false);
                    winningRewardLabel.SetActive(false);
                    
                    // 혹시 몰라서 연승보상 추가한것 전부 제거
                    RenriVoUtility.DeleteChildObject(winningStreakRewardGrid.gameObject, false);
                }
                else
                {
                    // Outside multi-search, the current streak count is shown along with the
                    // reward for that step.
                    winningStreakWinNumber.number   = Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo.cnt;
                    winningStreakGo.SetActive(true);
                    winningRewardLabel.SetActive(true);
                    CreateWinningStreakReward(Main.instance.attackController.attackResult.specialReward);
                }

                // Captured before isOpened is set to true below, so the trophy block further down
                // can tell the first pass from a reopening.
                bool isFirstApply = !_initArguments.isOpened;
                if (!_initArguments.isOpened)
                {
                    ActivateThreeTreasureBox(_initArguments.alreadyWin, Main.instance.attackController.attackResult);

                    _initArguments.isOpened = true;
                }
                    
                SetResultWindow(_initArguments.gold,
                                _initArguments.nectar,
                                _initArguments.aether);

                if (everyPlayUI != null &&
                    EveryPlayManager.instance.IsRecordingModeEnabled())
                {
                    everyPlayUI.SetActive(true);
                }
                
                // Moves the button group to local position (0, 0, -1).
                buttons.transform.localPosition = Vector3.back;
                showInNormalBattle.SetActive(true);

                // This also adds the trophies to player data, so it must run only once per result.
                // A result that was already opened only refreshes the label.
                if (isFirstApply)
                {
                    UpdateObtainedTrophy(_initArguments.trophy);
                }
                else
                {
                    obtainedTrophy.text     = _initArguments.trophy.ToString();
                }

                // Hero experience is recomputed on every application, whether the result is fresh
                // or reopened.
                UpdateHeroExp(Main.instance.attackController.attackResult);
                // The attack HUD's resource counters are set to the final totals from the server
                // result, and its plunder coupon badge is switched off.
                NguiController.instance.attackHud.GetComponent<AttackHud>().myInfo.GetComponent<AttackModeMyInfoUI>()
                             .SetResources(Main.instance.attackController.attackResult.finalGold,
                                           Main.instance.attackController.attackResult.finalNectar,
                                           Main.instance.attackController.attackResult.finalAether);
                
                NguiController.instance.attackHud.GetComponent<AttackHud>().ActivatePlunderBoostCoupon(false);

                // The buy-one-more button is shown while its parent group starts hidden and is
                // moved to (0, 0, -1).
                rewardOneMoreButton.SetActive(true);
                rewardButtonParent.SetActive(false);

                rewardButtonParent.transform.localPosition = Vector3.back;
            }
        }
        
        /// <summary>
        /// Forwards straight to UpdateObtainedResources.
        /// </summary>
        private void SetResultWindow(
            int gold,
            int nectar,
            int aether
            )
        {
            UpdateObtainedResources(gold, nectar, aether);
        }

        /// <summary>
        /// Sets the flag that Update waits for. The result is applied on Update's next frame, not
        /// here.
        /// </summary>
        [SkipRename]
        private void AnimationEnd()
        {
            _isAnimationEnd     = true;
        }
        
        /// <summary>
        /// Gem price to open one more chest. It is looked up by defender town-hall level in a
        /// 1-based config list and then reduced by the VIP chest discount. The level is clamped
        /// first: with 10 entries, level 12 becomes 10 and reads index 9, and level 0 becomes 1 and
        /// reads index 0.
        /// </summary>
        private int CalcOpenPrice(int townhallLevel)
        {
            if (townhallLevel >= ConfigDataTable.instance.attackRewardMoreChanceByTownhallLevel.Count)
            {
                townhallLevel = ConfigDataTable.instance.attackRewardMoreChanceByTownhallLevel.Count;
            }
            else if (townhallLevel < 1)
            {
                townhallLevel = 1;
            }

            int openPrice   = ConfigDataTable.instance.attackRewardMoreChanceByTownhallLevel[townhallLevel - 1];
            VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(Main.instance.myPlayerDataManager.playerData.vipData.grade);
            // The VIP discount applies whenever the effect is on and a table exists, even if the
            // discount is zero. The VIP label in Init also requires the discount to be positive.
            if (Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn && vipRewardTable != null)
            {
                return EventManager.instance.CalcDiscountedValue(openPrice,
                                                                 vipRewardTable.battleRewardBoxDiscount);
            }

            return openPrice;
        }
        
        /// <summary>
        /// Opens a confirmation popup whose first button shows the price. Payment happens only when
        /// the player confirms, in DidClickOpenBox.
        /// </summary>
        [SkipRename]
        private void OpenOneMoreBox()
        {
            int openPrice   = CalcOpenPrice(Main.instance.attackController.attackResult.defenderTownhallLevel);
            
            string descText = string.Empty;
            int vipGrade    = Main.instance.myPlayerDataManager.playerData.vipData.grade;
            // VIP grade 2 and above get the plain description. Lower grades also see the VIP
            // benefit text after a blank line.
            if (vipGrade >= 2)
            {
                descText    = LocalizationTable.instance.GetString(LocalizationType.OpenBoxUseGemPopup_Desc);
            }
            else
            {
                StringBuilder localeTextBuilder = new StringBuilder();
                
                localeTextBuilder.Append(LocalizationTable.instance.GetString(LocalizationType.OpenBoxUseGemPopup_Desc));
                localeTextBuilder.Append("\n\n");
                localeTextBuilder.AppendFormat(LocalizationTable.instance.GetString(LocalizationType.VipInfo_UseGemPopup_BenefitDesc));

                descText    = localeTextBuilder.ToString();
            }
            
            TwoButtonPopup.InitArguments initArguments  = new TwoButtonPopup.InitArguments();
            initArguments.titleText                     = LocalizationTable.instance.GetString(LocalizationType.OpenBoxUseGemPopup_Title);
            initArguments.descText                      = descText;
            initArguments.firstButtonArg                = null;
            initArguments.firstButtonClickHandler       = DidClickOpenBox;
            initArguments.firstButtonText               = openPrice.ToString();
            initArguments.secondButtonArg               = null;
            initArguments.secondButtonClickHandler      = ClosePopup;
            initArguments.secondButtonText              = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            // The popup cannot be dismissed without choosing one of its two buttons.
            initArguments.disableClose                  = true;
            initArguments.resourceType                  = BasePopup.ResourceType.GEM;

            PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
        }
        
        /// <summary>
        /// Removes the popup first, then recomputes the price with CalcOpenPrice instead of reading
        /// the button text. If UseGem reports failure, nothing is tracked and no chest opens.
        /// </summary>
        private void DidClickOpenBox(object arg)
        {
            PopupManager.instance.Dequeue();

            int gemPrice    = CalcOpenPrice(Main.instance.attackController.attackResult.defenderTownhallLevel);
            if (!Main.instance.myPlayerDataManager.playerData.basicData.UseGem(gemPrice))
            {
                return;
            }
            
            FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.OPEN_BOX_ONE_MORE, gemPrice, null);
            
            // Needs _threeTreasureBox to still exist, which holds until EndOpeningBox destroys it.
            _threeTreasureBox.GetComponent<ThreeTreasureBox>().OpenOneMoreBox();   
        }
        
        void ClosePopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }
        
        /// <summary>
        /// Finishes the chest step. It hides the banner, switches to the after-select panel,
        /// destroys the chest, shows the bonus message for the result's event type, and restores
        /// the back button.
        /// </summary>
        [SkipRename]
        public void EndOpeningBox()
        {
            AdMobManager.instance.HideBanner(AdMobManager.BannerType.BATTLE_WIN);

            showBeforeSelect.SetActive(false);
            showAfterSelect.SetActive(true);

            if (_threeTreasureBox != null)
            {
                // Detached before Destroy so it leaves the panel at once, because Destroy
                // completes only at the end of the frame.
                _threeTreasureBox.transform.parent  = null;
                Destroy(_threeTreasureBox);
            }
            
            // 이벤트 메세지
            if (Main.instance.attackController.attackResult.eventType != BattleController.EventType.NONE)
            {
                bonusDescription.transform.parent.gameObject.SetActive(true);
                // The event type's enum name is also the localization key for its message.
                switch (Main.instance.attackController.attackResult.eventType)
                {
                    case BattleController.EventType.AttackEndBonus_Resource1Half:
                        // Shows half of the enemy's plundered gold and nectar, truncated. For
                        // example, 1001 gold shows 500.
                        bonusDescription.text = string.Format(LocalizationTable.instance.GetString(Main.instance.attackController.attackResult.eventType.ToString()),
                                                              (int)((Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold * 0.5f)),
                                                              (int)((Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar * 0.5f)));
                        break;
                    case BattleController.EventType.AttackEndBonus_Resource2:
                        // Shows the full plundered gold and nectar amounts.
                        bonusDescription.text = string.Format(LocalizationTable.instance.GetString(Main.instance.attackController.attackResult.eventType.ToString()),
                                                              Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold,
                                                              Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar);
                        break;
                    default:
                        bonusDescription.text = string.Format(LocalizationTable.instance.GetString(Main.instance.attackController.attackResult.eventType.ToString()));
                        break;
                }
                
                // Setting the bool and stepping the animator once starts the bonus animation in
                // this frame.
                bonusAnimationController.SetBool("Bonus", true);
                bonusAnimationController.Update(Time.deltaTime);
            }
            else
            {
                bonusDescription.transform.parent.gameObject.SetActive(false);
            }
            
            Main.instance.backButtonAction = OnClickReturnHomeButton;          // 승리 연출이 끝나면 뒤로가기 버튼 활성화
        }
        
        /// <summary>
        /// Destroys every descendant of rewardGrid at any depth, including inactive ones, while
        /// keeping the grid itself.
        /// </summary>
        public void ResetWinReward()
        {
            int childCount          = 0;
            Transform[] transforms  = rewardGrid.GetComponentsInChildren<Transform>(true);
            foreach (Transform _transform in transforms)
            {
                ++childCount;
                if (childCount == 1)    // 첫째는 부모이니 neglect
                {
                    continue;
                }
                // Unparenting first makes the grid's child count drop immediately, which
                // AddWinReward reads, because Destroy is deferred to the end of the frame.
                _transform.parent = null;
                Destroy(_transform.gameObject);
            }
        }

        /// <summary>
        /// Adds one reward entry to rewardGrid. The grid's x position is set from the child count
        /// before the entry is added: the first entry leaves it at 0, and any later entry moves it
        /// to -44.
        /// </summary>
        public void AddWinReward(AttackController.AttackReward reward)
        {
            #region Reward Position
            if (rewardGrid.transform.childCount > 0)
            {
                Vector3 originalPosition            = rewardGrid.transform.localPosition;
                rewardGrid.transform.localPosition  = new Vector3(-44, originalPosition.y, originalPosition.z);
            }
            else
            {
                Vector3 originalPosition            = rewardGrid.transform.localPosition;
                rewardGrid.transform.localPosition  = new Vector3(   0, originalPosition.y, originalPosition.z);
            }
            #endregion

            GameObject instance             = Instantiate(rewardComponentPrefab) as GameObject;
            RewardComponent rewardComponent = instance.GetComponent<RewardComponent>();
            
            // After parenting, the transform is reset so the prefab sits at the grid's origin at
            // unit scale until the grid lays it out.
            rewardComponent.transform.parent            = rewardGrid.transform;
            rewardComponent.transform.localPosition     = Vector3.zero;
            rewardComponent.transform.localEulerAngles  = Vector3.zero;
            rewardComponent.transform.localScale        = Vector3.one;
            
            rewardComponent.Init(reward);
            
            // Tells the grid to reposition its children, which places the new entry beside the
            // existing ones.
            rewardGrid.repositionNow = true;
        }
        
        /// <summary>
        /// Shows the reward for the current win-streak step. The grid is cleared first, so a loss,
        /// an empty table or an out-of-range streak leaves it empty.
        /// </summary>
        public void CreateWinningStreakReward(AttackController.AttackReward reward)
        {
            RenriVoUtility.DeleteChildObject(winningStreakRewardGrid.gameObject, false);
            
            if (!_initArguments.alreadyWin)
            {
                return;
            }
            
            WinningStreakBattleInfo win_streak  = Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo;
            
            LeagueTable prevLeagueTable;
            // The league is chosen from the trophy count stored with the streak, not from the
            // player's current trophies.
            LeagueTable currLeagueTable = Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(win_streak.trophy, out prevLeagueTable);
            
            List<WinningStreakRewardTable> winStreakReward  = AttackTable.instance.GetWinningStreakRewardTable(currLeagueTable);
            if (winStreakReward.Count == 0)
            {
                return;
            }
            
            // Streak counts are 1-based, so a count of 3 shows entry 2. A count of 0, or one
            // larger than the table, shows nothing.
            int index   = win_streak.cnt - 1;
            if (index >= 0 &&
                index < winStreakReward.Count)
            {
                GameObject instance                             = null;
                WinningStreakComponent winningStreakComponent   = null;
                
                instance                                        = Instantiate(winningStreakRewardComponentPrefab) as GameObject;
                winningStreakComponent                          = instance.GetComponent<WinningStreakComponent>();
                
                winningStreakComponent.transform.parent         = winningStreakRewardGrid.transform;
                winningStreakComponent.transform.localPosition  = Vector3.zero;
                winningStreakComponent.transform.localEulerAngles   = Vector3.zero;
                winningStreakComponent.transform.localScale         = Vector3.one;
                
                winningStreakComponent.InitReward(winStreakReward[index]);
            }
        }

        /// <summary>
        /// Each total is the plundered amount clamped at 0, plus the league bonus, plus the event
        /// bonus computed from the clamped amount. For example, gold of -50 with a league bonus of
        /// 100 shows 100 plus whatever CalcMultipliedValue returns for 0.
        /// </summary>
        public void UpdateObtainedResources(int gold, int nectar, int aether)
        {
            int _gold   = Mathf.Max(gold, 0);
            int _nectar = Mathf.Max(nectar, 0);
            int _aether = Mathf.Max(aether, 0);
            
            obtainedGold.text               = (_gold + _initArguments.leagueBonusGold +
                                                EventManager.instance.CalcMultipliedValue(_gold, goldBonusEventInfo.rate)).ToString();
            obtainedNectar.text             = (_nectar + _initArguments.leagueBonusNectar +
                                                EventManager.instance.CalcMultipliedValue(_nectar, nectarBonusEventInfo.rate)).ToString();
            obtainedAether.text             = (_aether + _initArguments.leagueBonusAether +
                                                EventManager.instance.CalcMultipliedValue(_aether, aetherBonusEventInfo.rate)).ToString();
        }

        /// <summary>
        /// Shows the trophy change and applies it to player data. It then sends the new total to
        /// the leaderboard for the current market; market types not listed skip this step.
        /// </summary>
        public void UpdateObtainedTrophy(int trophy)
        {
            obtainedTrophy.text     = trophy.ToString();

            Main.instance.myPlayerDataManager.playerData.basicData.ChangeTrophy(trophy);
            
            switch (JWWW.instance.myIni.marketType)
            {
                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                {
                    GameServiceManager.instance.SetLeaderboardPoint(GameServiceManager.GameServiceType.GameCenter,
                                                                    GameServiceManager.LeaderboardType.Trophy,
                                                                    Main.instance.myPlayerDataManager.playerData.basicData.trophy);
                    break;
                }
                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                {
                    GameServiceManager.instance.SetLeaderboardPoint(GameServiceManager.GameServiceType.GooglePlay,
                                                                    GameServiceManager.LeaderboardType.Trophy,
                                                                    Main.instance.myPlayerDataManager.playerData.basicData.trophy);
                    break;
                }
                case JWWW.MyIni.MarketType.WINDOWS_STORE:
                {
                    UnityPluginManager.instance.UpdateLiveTileForTrophy(Main.instance.myPlayerDataManager.playerData.basicData.trophy);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Fills one hero slot per deployed hero, using the experience before the battle (kept by
        /// the attack controller) and after it (from the server result). Two passes are needed: the
        /// first sums the gains to get the average shown for max-level heroes, and the second fills
        /// the slots.
        /// </summary>
        public void UpdateHeroExp(AttackController.AttackResultServerParam result)
        {
            Dictionary<string, int> deployedHeroObjectExp   = Main.instance.attackController.deployedHeroObjectExp;
            HeroData initialHeroData                        = Main.instance.myPlayerDataManager.playerData.heroData;
            
            // Slot order follows this key list. Both loops stop at the number of slots, so any
            // deployed heroes beyond it are not looked at.
            List<string> deployedHeroUIDList                = Main.instance.attackController.deployedHeroObjectExp.Keys.ToList();
            
            int maxLevelHeroCount   = 0;
            int totalExpUp          = 0;
            for (int i = 0; i < heroComponents.Count(); ++i)
            {
                if (i < deployedHeroUIDList.Count)
                {
                    HeroObject heroObject   = initialHeroData.GetHeroObjectByHeroID(deployedHeroUIDList[i]);
                    // Max-level heroes gain nothing themselves, so they are left out of the
                    // average below, which is also their display value.
                    if (heroObject.isMaxLevel)
                    {
                        ++maxLevelHeroCount;
                    }
                    
                    int initialExp      = deployedHeroObjectExp[deployedHeroUIDList[i]];
                    
                    // A hero missing from the server list adds nothing to the total.
                    if (result.deployedHeroExpList.ContainsKey(deployedHeroUIDList[i]))
                    {
                        int finalExp    = result.deployedHeroExpList[deployedHeroUIDList[i]];

                        totalExpUp      += finalExp - initialExp;
                    }
                }
            }
            
            int maxLevelHeroExpUp   = 0;
            if (deployedHeroUIDList.Count - maxLevelHeroCount > 0)
            {
                // Average gain across the deployed heroes below max level, truncated. For example,
                // 301 experience over 3 such heroes gives 100. With none it stays 0.
                maxLevelHeroExpUp   = (int)((float)totalExpUp / (float)(deployedHeroUIDList.Count - maxLevelHeroCount));
            }
            
            for (int i = 0; i < heroComponents.Count(); ++i)
            {
                if (i < deployedHeroUIDList.Count)
                {
                    HeroObject heroObject   = initialHeroData.GetHeroObjectByHeroID(deployedHeroUIDList[i]);
                    int heroGrade           = heroObject.heroProductTable.grade;
                    
                    int initialExp      = deployedHeroObjectExp[deployedHeroUIDList[i]];
                    int initialLevel    = HeroTable.instance.GetHeroLevelFromExp(heroGrade, initialExp);
                    
                    int finalExp;
                    int finalLevel;
                    
                    // Without a server entry the hero shows no change, because final experience
                    // and level equal the initial ones.
                    if (result.deployedHeroExpList.ContainsKey(deployedHeroUIDList[i]))
                    {
                        finalExp    = result.deployedHeroExpList[deployedHeroUIDList[i]];
                        finalLevel  = HeroTable.instance.GetHeroLevelFromExp(heroGrade, finalExp);
                    }
                    else
                    {
                        finalExp    = initialExp;
                        finalLevel  = HeroTable.instance.GetHeroLevelFromExp(heroGrade, initialExp);
                    }
                    
                    // A max-level hero shows the average in its own field and zero personal gain.
                    // Other heroes show their own gain; for example, going from 1200 to 1350 shows
                    // 150.
                    int maxLevelHeroCurrExpUp   = heroObject.isMaxLevel ? maxLevelHeroExpUp : 0;
                    int currExpUp               = heroObject.isMaxLevel ? 0 : finalExp - initialExp;
                    
                    heroComponents[i].gameObject.SetActive(true);
                    heroComponents[i].Init(heroObject, initialLevel, initialExp, finalLevel, finalExp, maxLevelHeroCurrExpUp, currExpUp);
                }
                else
                {
                    // Slots with no deployed hero are hidden.
                    heroComponents[i].gameObject.SetActive(false);
                }
            }
        }
        
        public void UpdateDestroyedRateUI(int destroyedRate)
        {
            // For example, 73 shows '73%'.
            destroyedRateLabel.text = destroyedRate.ToString() + "%";
        }

        public void UpdateResultUI(int stars)
        {
            // Zero stars, or a negative count, shows resultGo[1]; any positive count shows
            // resultGo[0].
            if (stars > 0)
            {
                resultGo[0].SetActive(true);
                resultGo[1].SetActive(false);
            }
            else
            {
                resultGo[0].SetActive(false);
                resultGo[1].SetActive(true);
            }
        }
        
        /// <summary>
        /// Each star entry is null-checked, so missing entries are skipped. resultGo must still
        /// hold at least two elements, because both indexes are read.
        /// </summary>
        protected void InitStarUI()
        {
            if (starsGo != null)
            {
                for (int i = 0; i < starsGo.Length; ++i)
                {
                    if (starsGo[i] != null)
                    {
                        starsGo[i].SetActive(false);
                    }
                }
            }
            
            if (resultGo[0] != null)
            {
                resultGo[0].SetActive(false);
            }
            if (resultGo[1] != null)
            {
                resultGo[1].SetActive(false);
            }
        }
        
        /// <summary>
        /// Handles the back and home buttons. It does nothing outside attack and attack-mission
        /// modes.
        /// </summary>
        [SkipRename]
        private void OnClickReturnHomeButton()
        {
            if (Main.instance.gameMode == Main.GameModeType.ATTACK || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                // When both fever flags are set, the player must confirm ending fever first, and
                // OnClickOk then closes the attack.
                if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode &&
                    Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode)
                {
                    TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                    initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_EndFever);
                    initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.Popup_EndFeverDesc);
                    initArguments.resourceType = BasePopup.ResourceType.NONE;
                    initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                    initArguments.firstButtonClickHandler = OnClickOk;
                    initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                    initArguments.secondButtonClickHandler = OnClickCancel;
                    PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
                }
                else  // goto main scene
                {
                    // The reset clears isOpened, so the next result window starts fresh.
                    _initArguments  = new AttackBattleResultWindow.InitArguments();
                    Main.instance.attackController.Close();
                }
            }
        }
        
        /// <summary>
        /// Confirm handler shared by the end-fever popup and the not-enough-gems popup from
        /// OnReviveHeroesAndTroops. In both cases it resets the stored arguments and closes the
        /// attack.
        /// </summary>
        public void OnClickOk(object arg)
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
            {   
                // prevFeverMode is set only while fever mode is on.
                Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode = true;
            }
            PopupManager.instance.Dequeue();
            _initArguments  = new AttackBattleResultWindow.InitArguments();
            Main.instance.attackController.Close();
        }
        
        public void OnClickCancel(object arg)
        {
            PopupManager.instance.Dequeue();
        }
        
        /// <summary>
        /// Opens NextBattleWindow with the costs that Update already computed through
        /// CalcNextBattleCost. Touch is disabled here and re-enabled by whichever confirm or cancel
        /// handler the window calls.
        /// </summary>
        [SkipRename]
        private void OnClickNextBattleButton()
        {
            SetTouchEnable(false);

            string titleText    = string.Empty;
            string descText     = string.Empty;
            string firstButtonText  = string.Empty;

            NextBattleWindow.InitArguments initArguments    = new NextBattleWindow.InitArguments();
            // Revenge battles get their own texts. Otherwise multi-search, a win and a loss each
            // pick a title and description, all formatted with the config gem discount rate.
            if (_isRevengeBattle)
            {
                titleText       = LocalizationTable.instance.GetString(LocalizationType.AttackBattleResultWindow_Title);
                descText        = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackBattleResultWindow_Desc),
                                                ConfigDataTable.instance.nextBattleGemDiscountRate);
                firstButtonText = LocalizationTable.instance.GetString(LocalizationType.AttackBattleResultWindow_NextButton);
            }
            else
            {
                if (Main.instance.myPlayerDataManager.isMultiSearchAttack)    // Instant Battle
                {
                    titleText   = LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleTitle);
                    descText    = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleDesc),
                                                 ConfigDataTable.instance.nextBattleGemDiscountRate);
                }
                else if (_initArguments.alreadyWin)
                {
                    titleText   = LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleTitle);
                    descText    = string.Format(LocalizationTable.instance.GetString(LocalizationType.NextBattleWindow_InstantBattleDesc),
                                                 ConfigDataTable.instance.nextBattleGemDiscountRate);
                }
                else
                {
                    titleText   = LocalizationTable.instance.GetString(LocalizationType.NextBattleWindow_ReviveButton);
                    descText    = string.Format(LocalizationTable.instance.GetString(LocalizationType.NextBattleWindow_InstantBattleReturnTownDesc),
                                                ConfigDataTable.instance.nextBattleGemDiscountRate);
                }
                firstButtonText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NextButton);
            }
            
            // Replaces the button text for multi-search or a loss, including revenge battles that
            // match either condition.
            if (Main.instance.myPlayerDataManager.isMultiSearchAttack ||
                !_initArguments.alreadyWin)
            {
                firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildWarNextBattleWindow_ReturnWithRevival);
            }
            
            initArguments.gem               = _totalNeedGem;
            initArguments.discountGem       = _totalDiscountNeedGem;
            initArguments.nectar            = _totalNeedNectar;
            initArguments.discountNectar    = _totalDiscountNeedNectar;
            initArguments.aether            = _totalNeedAether;
            initArguments.discountAether    = _totalDiscountNeedAether;
            initArguments.titleText         = titleText;
            initArguments.descText          = descText;
            initArguments.firstButtonText   = firstButtonText;
            initArguments.firstButtonClickHandler   = OnReviveHeroesAndTroops;
            initArguments.secondButtonText          = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            initArguments.secondButtonClickHandler  = OnCancelReviveHeroesAndTroops;
            initArguments.isReviveItemChecked       = false;
            initArguments.windowType                = NextBattleWindow.WindowType.ATTACK_BATTLE_RESULT;
            WindowManager.instance.PushWindow<NextBattleWindow>(initArguments, true);
        }
        
        /// <summary>
        /// Adds up the revive cost: the nectar, aether and train time of dead troops, with the time
        /// converted to gems, plus gems for heroes. The config discount rates and the gem discount
        /// event are then applied. Any nectar or aether beyond what the player holds is charged in
        /// gems instead.
        /// </summary>
        private void CalcNextBattleCost()
        {
            // The discounted totals are all overwritten below, so only the undiscounted ones need
            // clearing here.
            _totalNeedGem = _totalNeedNectar = _totalNeedAether = 0;
            
            int time = 0;      // for gem

            if (Main.instance.attackController.deadTroopObjects != null)
            {
                foreach (TroopObject dieTroop in Main.instance.attackController.deadTroopObjects)
                {
                    if (dieTroop.isExternal)
                    {
                        continue;       // 외부 부대는 부활비에 포함하지 않는다.
                    }
                    // Donation troops add no cost.
                    if (dieTroop.troopType == TroopType.DONATION)
                    {
                        continue;
                    }
                    
                    _totalNeedNectar    += dieTroop.troopProductTable.trainNectar;
                    _totalNeedAether    += dieTroop.troopProductTable.trainAether;
                    time                += dieTroop.troopProductTable.trainTime;
                }
            }
            // Train time is summed first and converted to gems once, not troop by troop.
            _totalNeedGem       += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(time);

            // Multi-search charges gems for the coolTime of each temple hero with a non-zero
            // sleepStartTime. Otherwise each dead temple hero adds its own revive gem price.
            if (Main.instance.myPlayerDataManager.isMultiSearchAttack)    // Instant Battle
            {
                if (Main.instance.attackController.heroObjectsInHeroTemple != null)
                {
                    for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
                    {
                        if (Main.instance.attackController.heroObjectsInHeroTemple[i].sleepStartTime != 0)
                        {
                            _totalNeedGem   += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(
                                Main.instance.attackController.heroObjectsInHeroTemple[i].heroProductTable.coolTime);
                        }
                    }
                }
            }
            else
            {
                if (Main.instance.attackController.heroObjectsInHeroTemple != null)
                {
                    for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
                    {
                        if (Main.instance.attackController.heroObjectsInHeroTemple[i].isAlive == false)
                        {
                            _totalNeedGem   += Main.instance.attackController.heroObjectsInHeroTemple[i].GetReviveGem();
                        }
                    }
                }
            }
            
            _totalDiscountNeedGem       = EventManager.instance.CalcDiscountedValue(_totalNeedGem,
                                                                                    ConfigDataTable.instance.nextBattleGemDiscountRate);
            _totalDiscountNeedNectar    = EventManager.instance.CalcDiscountedValue(_totalNeedNectar,
                                                                                    ConfigDataTable.instance.nextBattleNectarDiscountRate);
            _totalDiscountNeedAether    = EventManager.instance.CalcDiscountedValue(_totalNeedAether,
                                                                                    ConfigDataTable.instance.nextBattleAetherDiscountRate);
            // The gem cost is discounted twice, first by the config rate and then by the event
            // rate.
            _totalDiscountNeedGem       = EventManager.instance.CalcDiscountedValue(_totalDiscountNeedGem,
                                                                                    _discountGemEventInfo.rate);
            
            // Shortfall conversion: needing 1000 nectar while holding 600 charges 600 nectar and
            // adds the gem price of the other 400. Aether is handled the same way below.
            if (_totalDiscountNeedNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
            {
                int diff                    = _totalDiscountNeedNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;

                _totalDiscountNeedNectar    = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;

                _totalDiscountNeedGem       += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(diff,
                                                                                                                        NguiController.CostType.NECTAR);
            }

            if (_totalDiscountNeedAether > Main.instance.myPlayerDataManager.playerData.bgData.totalAether)
            {
                int diff                    = _totalDiscountNeedAether - Main.instance.myPlayerDataManager.playerData.bgData.totalAether;

                _totalDiscountNeedAether    = Main.instance.myPlayerDataManager.playerData.bgData.totalAether;

                _totalDiscountNeedGem       += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(diff,
                                                                                                                        NguiController.CostType.AETHER);
            }
        }

        /// <summary>
        /// Runs when the player confirms in NextBattleWindow. arg must be a boxed bool that tells
        /// whether the revive item box was checked, since the cast fails otherwise.
        /// </summary>
        private void OnReviveHeroesAndTroops(object arg)
        {
            SetTouchEnable(true);

            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            
            bool isChecked  = (bool)arg;
            // With the box checked and an item left, the revive is free: every cost drops to 0 and
            // one item is used, free items before purchased ones. The zeroed totals stay until
            // CalcNextBattleCost runs again.
            if (isChecked)
            {
                if (playerData.basicData.reviveItemCount > 0 ||
                    playerData.basicData.purchasedReviveItem > 0)
                {
                    _totalDiscountNeedGem       = 0;
                    _totalDiscountNeedAether    = 0;
                    _totalDiscountNeedNectar    = 0;
                    
                    if (playerData.basicData.reviveItemCount > 0)
                    {
                        Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount--;
                    }
                    else if (playerData.basicData.purchasedReviveItem > 0)
                    {
                        Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem--;
                    }
                }
            }

            // The gem check covers the whole charge. Nectar and aether were already capped to what
            // the player holds in CalcNextBattleCost.
            if (_totalDiscountNeedGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
            {
                playerData.bgData.SpendNectar(_totalDiscountNeedNectar);
                playerData.bgData.SpendAether(_totalDiscountNeedAether);
                
                playerData.basicData.UseGem(_totalDiscountNeedGem);             // 마지막
                
                // Fetched only so its event id can be passed with the gem tracking.
                EventManager.appliedEventInfo eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK, 
                                                                                                false, 
                                                                                                null, 
                                                                                                1);
                if (_totalDiscountNeedGem > 0)
                {
                    FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REVIVE_IN_NEXT_BATTLE, _totalDiscountNeedGem, eventInfo.eventId);
                }

                #region Track: FiveRocks
                if (Main.instance.myPlayerDataManager.isMultiSearchAttack)
                {
                    FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalDiscountNeedGem,
                        FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.ATTACK, playerData.basicData.trophy);
                }
                else
                {
                    FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalDiscountNeedGem, 
                        FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.WIN_STREAK, playerData.basicData.trophy);
                }
                #endregion
                
                // Restores troop data from its snapshot. A cached Trojan horse is also flagged as
                // rebuilt when the troop data reports housing space for it.
                playerData.troopData.LoadSnapshot();
                if (playerData.troopData.trojanHorseHousingSpace > 0)
                {
                    BgTrojanHorse trojanHorse   = playerData.bgData.cachedTrojanHorse;
                    if (trojanHorse != null)
                    {
                        (trojanHorse as IBgRebuildable).isRebuilt   = true;
                    }
                }
                
                // Every temple hero has its sleep and deployment cleared, but is marked alive
                // again only outside multi-search.
                if (Main.instance.attackController.heroObjectsInHeroTemple != null)
                {
                    for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
                    {
                        if (Main.instance.myPlayerDataManager.isMultiSearchAttack == false)
                        {
                            Main.instance.attackController.heroObjectsInHeroTemple[i].isAlive  = true;  //Instant battle  일때에는 클라이언트 상에서 잠시 비활성화
                        }
                        Main.instance.attackController.heroObjectsInHeroTemple[i].sleepStartTime    = 0;
                        Main.instance.attackController.heroObjectsInHeroTemple[i].isDeployed        = false;
                    }
                }

                // A new result will follow, so the next Init must treat it as fresh.
                _initArguments.isOpened = false;
                
                NetworkManager.instance.RequestActionLogImmediateBattle(isChecked, _discountGemEventInfo.eventId);

                // Any revenge battle exits, and so does a loss outside multi-search. Multi-search
                // otherwise searches again, and a win outside multi-search refreshes in place with
                // revive set.
                if (Main.instance.myPlayerDataManager.isMultiSearchAttack)
                {
                    if (_isRevengeBattle)
                    {
                        Main.instance.attackController.Exit(null);
                    }
                    else
                    {
                        Main.instance.attackController.MoveToMultiSearch(null);
                    }
                }
                else
                {
                    if (_isRevengeBattle || !_initArguments.alreadyWin)  // 전투에서 졌을 시
                    {
                        Main.instance.attackController.Exit(null);
                    }
                    else
                    {
                        Dictionary<string, object> refreshArguments = new Dictionary<string, object>();
                        refreshArguments.Add("revive", true);
                        Main.instance.attackController.Refresh(refreshArguments);
                    }
                }
            }
            else
            {
                // Not enough gems: multi-search is switched off, and a popup whose button calls
                // OnClickOk ends the attack. Touch was already re-enabled at the top.
                Main.instance.myPlayerDataManager.isMultiSearchAttack = false;
                
                OneButtonPopup.InitArguments initArguments  = new OneButtonPopup.InitArguments();
                initArguments.titleText                     = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemTitle);
                initArguments.descText                      = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemDesc);
                initArguments.buttonText                    = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                initArguments.buttonClickHandler            = OnClickOk;
                initArguments.buttonArg                     = null;
                initArguments.resourceType          = BasePopup.ResourceType.NONE;
                initArguments.disableClose          = true;

                PopupManager.instance.Enqueue<OneButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
            }
        }
        
        /// <summary>
        /// Cancelling only restores touch. Costs and revive items are left unchanged.
        /// </summary>
        private void OnCancelReviveHeroesAndTroops(object arg)
        {
            SetTouchEnable(true);
        }
        
        /// <summary>
        /// Opens a training battle in retry mode against the backed-up enemy data, with target id
        /// 0.
        /// </summary>
        [SkipRename]
        private void OnClickRetryButton()
        {
            TrainingBattleWindow.InitArguments initArguments    = new TrainingBattleWindow.InitArguments();
            initArguments.targetUID     = 0;
            initArguments.trainingType  = TrainingBattleWindow.TrainingType.RETRY_ATTACK;
            initArguments.enemyDataDic  = Main.instance.attackController.backupEnemyPlayerData;
            WindowManager.instance.PushWindow<TrainingBattleWindow>(initArguments, true);
        }
        
        /// <summary>
        /// Shows badges for applied events. It needs the four bonus infos fetched in Init, and
        /// _initArguments already set, because the bonus labels are computed from the raw plunder.
        /// </summary>
        private void SetEvent()
        {
            _discountGemEventInfo   = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK, false, null, 1);
            //Discount Event
            if (_discountGemEventInfo.eventId != null)
            {
                discountEventGo.SetActive(true);
                discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_instantCompleteDiscount2),
                    _discountGemEventInfo.rate);
            }

            // A resource bonus shows when its event applies or when the info reports a PLUNDER_UP
            // coupon. The label holds only the bonus part, such as '(+120)', with negative plunder
            // clamped to 0.
            if (goldBonusEventInfo.eventId != null ||
                goldBonusEventInfo.boostingType == BoostingCouponType.PLUNDER_UP)
            {
                resourceBonusBattleEventGo.SetActive(true);
                bonusGoldLabel.gameObject.SetActive(true);
                bonusGoldLabel.text     = string.Format("(+{0})",
                                                        EventManager.instance.CalcMultipliedValue(Mathf.Max(_initArguments.gold, 0),
                                                                                                  goldBonusEventInfo.rate));
            }
            if (nectarBonusEventInfo.eventId != null ||
                nectarBonusEventInfo.boostingType == BoostingCouponType.PLUNDER_UP)
            {
                resourceBonusBattleEventGo.SetActive(true);
                bonusNectarLabel.gameObject.SetActive(true);
                bonusNectarLabel.text   = string.Format("(+{0})",
                                                        EventManager.instance.CalcMultipliedValue(Mathf.Max(_initArguments.nectar, 0),
                                                                                                  nectarBonusEventInfo.rate));
            }
            if (aetherBonusEventInfo.eventId != null ||
                aetherBonusEventInfo.boostingType == BoostingCouponType.PLUNDER_UP)
            {
                resourceBonusBattleEventGo.SetActive(true);
                bonusAetherLabel.gameObject.SetActive(true);
                bonusAetherLabel.text   = string.Format("(+{0})",
                                                        EventManager.instance.CalcMultipliedValue(Mathf.Max(_initArguments.aether, 0),
                                                                                                  aetherBonusEventInfo.rate));
            }
            // The headline shows the largest of the three rates. For example, gold 20, nectar 50
            // and aether 0 show 50.
            if (resourceBonusBattleEventGo.activeSelf)
            {
                int goldRate    = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, false, "GOLD", 1).rate;
                int nectarRate  = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, false, "NECTAR", 1).rate;
                int aetherRate  = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, false, "AETHER", 1).rate;
                int max         = Mathf.Max(goldRate, nectarRate, aetherRate);
                bonusBattleLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_GoldNectarBonus), max);
            }
            
            // The hero experience badge depends only on its own event, separately from the
            // resource badges.
            if (heroExpBonusEventInfo.eventId != null)
            {
                heroExpBonusBattleEventGo.SetActive(true);
                bonusExpLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_HeroExp),
                                                   heroExpBonusEventInfo.rate);
            }
        }
        
        public void SetTouchEnable(bool isEnable)
        {
            // Inactive children are included, so buttons that become visible later are also
            // covered.
            UIImageButton[] uiImageButtons  = GetComponentsInChildren<UIImageButton>(true);
            
            foreach (UIImageButton uiImageButton in uiImageButtons)
            {
                uiImageButton.isEnabled     = isEnable;
            }
        }
        
        /// <summary>
        /// Hides the plunder coupon badge, then shows it again only in ATTACK mode with an active
        /// PLUNDER_UP coupon. The label adds the coupon rate and the gold bonus event rate; for
        /// example, 20 and 10 give '+30%'.
        /// </summary>
        private void SetBoostCoupon()
        {
            if (plunderCouponGo != null)
            {
                ActivatePlunderBoostCoupon(false);
                
                if (Main.instance.gameMode != Main.GameModeType.ATTACK)
                {
                    return;
                }
                
                if (Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.PLUNDER_UP))
                {
                    ActivatePlunderBoostCoupon(true);
                    
                    BoostingData.BoostingCoupon couponInfo  = Main.instance.myPlayerDataManager.playerData.boostingData.GetBoostInfo(BoostingCouponType.PLUNDER_UP);

                    // Unlike the other gold bonus lookups in this class, this one passes true as
                    // its second argument.
                    EventManager.appliedEventInfo appliedEventInfo  = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK,
                                                                                                            true,
                                                                                                            "GOLD",
                                                                                                            1);
                    int eventRate   = appliedEventInfo.rate;
                    if (plunderCouponGo != null)
                    {
                        plunderCouponGo.SetActive(true);
                    }
                    if (plunderCouponRate != null)
                    {
                        plunderCouponRate.text  = "+" + (couponInfo.rate + eventRate).ToString() + "%";
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing when no badge is assigned.
        /// </summary>
        public void ActivatePlunderBoostCoupon(bool isActive)
        {
            if (plunderCouponGo != null)
            {
                plunderCouponGo.SetActive(isActive);
            }
        }
        
        /// <summary>
        /// Shows the PLUNDER_UP usage notice as a tooltip, but only when that text is not empty.
        /// </summary>
        [SkipRename]
        private void OnClickPlunderUpCouponButton()
        {
            string descText     = Main.instance.myPlayerDataManager.playerData.boostingData.GetUseNotice(BoostingCouponType.PLUNDER_UP);
            if (!string.IsNullOrEmpty(descText))
            {
                Tooltip.ShowTooltip(descText, Tooltip.TooltipPivot.TOP_LEFT);
            }
        }
    }
}
