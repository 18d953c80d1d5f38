/*
 * Shows the result of a hades mission battle, then lets the player open reward boxes, return home
 * or move on to the continue-price window. Init stores InitArguments and, on a first showing,
 * hides the selection panels and rewards and plays a victory or defeat delay animation.
 * AnimationEnd sets a flag. Update waits until that flag is set and the mission controller's
 * attackResult is present, then fills the score labels and hero experience in a single pass. On a
 * first win that pass also builds the treasure box. isOpened, stored in the shared arguments
 * object, records that this first pass has run, so a later Init skips hiding panels and replaying
 * animations. Continuing recomputes revival costs and pushes HadesMissionContinueWindow with them.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Hero;
using Player.Troop;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using AttackReward = RenriVo.Controller.MainController.AttackController.AttackReward;

namespace RenriVo.GUI.Windows
{
    public class HadesMissionResultWindow : BaseWindow
    {
        public class InitArguments
        {
            /// <summary>
            /// alreadyWin chooses the victory or defeat path. On defeat the reason flags are
            /// checked in this order: town destroyed, time over, resource lack, and otherwise
            /// giving up. isOpened and isAnimate are changed by the window itself, so a reused
            /// object carries that state into later Inits.
            /// </summary>
            public bool alreadyWin;
            public bool isEnableContinue;
            public bool isDestroyMyTownhall;
            public bool isTimeOver;
            public bool isResourceLack;
            public long totalPlayTime;
            public int TroopAndDestroyedBgScore;
            public int deathMyTroopScore;
            public int hadesScore;
            public int totalScore;
            public int obtainedAether;

            public bool isOpened;
            public bool isAnimate;
        }

        /// <summary>
        /// Records the close button's first position. Vector3.zero means it has not been captured
        /// yet.
        /// </summary>
        private Vector3 _orgCloseBtnPos = Vector3.zero;

        public GameObject treasureBoxPrefab;
        private GameObject _threeTreasureBox;

        public GameObject rewardOneMoreButton;
        public UILabel rewardPriceLabel;
        public GameObject rewardButtonParent;
        public GameObject animationEndCallbackGo;
        public GameObject closeButton;
        public GameObject continueHadesMissionButton;

        public GameObject showAfterSelect;
        public GameObject showBeforeSelect;

        public Animator battleEndAnimator;
        public GameObject buttons;

        public GameObject[] resultGo;

        public UILabel defeatLabel;

        public UILabel gameTimeLabel;
        public UILabel enemyTroopScoreLabel;
        public UILabel myTroopScoreLabel;

        public UILabel hadesScoreLabel;
        public UILabel obtainedAetherLabel;

        public UILabel totalTime;
        public UILabel totalScore;

        public AttackResultHeroComponent[] heroComponents;

        /// <summary>
        /// Set by AnimationEnd and cleared by Update, so the result pass in Update runs once per
        /// animation end.
        /// </summary>
        private bool _isAnimationEnd = false;

        /// <summary>
        /// Full revival costs, rebuilt by CalcNextBattleCost on each continue click.
        /// </summary>
        private int _totalNeedNectar;
        private int _totalNeedGem;
        private int _totalNeedAether;

        /// <summary>
        /// Discounted costs after any shortfall in nectar or aether has been turned into gem. These
        /// are the amounts that are actually charged.
        /// </summary>
        private int _totalDiscountNeedNectar;
        private int _totalDiscountNeedGem;
        private int _totalDiscountNeedAether;

        public RewardComponent[] rewardComponent;

        /// <summary>
        /// Starts as an empty instance, so fields can still be read when Init receives an argument
        /// of another type.
        /// </summary>
        InitArguments _initArguments = new InitArguments();

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // With any other argument type, the earlier arguments and panel states are kept.
            if (!(windowInitArg is InitArguments))
            {
                return;
            }

            _initArguments = (InitArguments)windowInitArg;


            // On a first showing, both selection panels and every reward slot start hidden. Update
            // and SetRewardComponent show them again later.
            if (!_initArguments.isOpened)
            {
                showBeforeSelect.SetActive(false);
                showAfterSelect.SetActive(false);

                for (int i = 0; i < rewardComponent.Length; i++)
                    rewardComponent[i].gameObject.SetActive(false);
            }

            if (_orgCloseBtnPos == Vector3.zero)
                _orgCloseBtnPos = closeButton.transform.localPosition;

            _isAnimationEnd = false;
            // isAnimate is used up here: it is set false so that a later Init with the same object
            // does not turn the callback object on again.
            if (_initArguments.isAnimate)
            {
                _initArguments.isAnimate = false;
                animationEndCallbackGo.SetActive(true);
            }

            defeatLabel.gameObject.SetActive(false);

            // A win clears the back button action while the boxes are pending, and EndOpeningBox
            // sets it again later. A defeat makes back return home immediately.
            if (!_initArguments.isOpened)
            {
                if (_initArguments.alreadyWin)
                {
                    Main.instance.backButtonAction = null;
                    battleEndAnimator.Play("VictoryDelay");
                }
                else
                {
                    Main.instance.backButtonAction = OnClickReturnHomeButton;
                    battleEndAnimator.Play("DefeatDelay");
                }
            }
        }

        private void ActivateThreeTreasureBox(bool alreadyWin, List<AttackReward> rewards)
        {
            // Builds the box only once, and only on a win while the before-select panel is active.
            // Its local scale is set to 300 and it sits at the panel's origin.
            if (alreadyWin && showBeforeSelect.activeSelf && _threeTreasureBox == null)
            {
                _threeTreasureBox = GameObject.Instantiate(treasureBoxPrefab) as GameObject;
                _threeTreasureBox.transform.parent = showBeforeSelect.transform;
                _threeTreasureBox.transform.localScale = Vector3.one * 300;
                _threeTreasureBox.transform.localPosition = Vector3.zero;
                _threeTreasureBox.GetComponent<ThreeTreasureBox>().Init(rewards);
            }
        }

        public override void Close()
        {
            base.Close();

            // Turns off the animation callback object so it stays inactive until Init turns it on
            // again.
            animationEndCallbackGo.SetActive(false);
        }

        protected override void Update()
        {
            // Both the animation's end and the server result are needed. If the result comes
            // later, the flag stays set and this check is repeated every frame until the result
            // arrives.
            if (_isAnimationEnd && Main.instance.hadesMissionController.attackResult != null)
            {
                _isAnimationEnd = false;

                // Exactly one panel is shown: box selection only for an unopened win, the after
                // panel otherwise.
                showBeforeSelect.SetActive(_initArguments.alreadyWin && !_initArguments.isOpened);
                showAfterSelect.SetActive(!_initArguments.alreadyWin || _initArguments.isOpened);

                gameTimeLabel.text = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_initArguments.totalPlayTime);

                if (_initArguments.alreadyWin)
                {
                    rewardPriceLabel.text = ConfigDataTable.instance.hadesMissionRewardOpenCost.ToString();
                }
                else
                {
                    defeatLabel.gameObject.SetActive(true);

                    if (_initArguments.isDestroyMyTownhall)
                        defeatLabel.text = LocalizationTable.instance.GetString(LocalizationType.HadesPortalResult_TownDestruction);
                    else if (_initArguments.isTimeOver)
                        defeatLabel.text = LocalizationTable.instance.GetString(LocalizationType.HadesPortalResult_TimeOut);
                    else if (_initArguments.isResourceLack)
                        defeatLabel.text = LocalizationTable.instance.GetString(LocalizationType.HadesPortalResult_ResourceScarcity);
                    else
                        defeatLabel.text = LocalizationTable.instance.GetString(LocalizationType.HadesPortalResult_GiveUp);
                }

                // The box is built before isOpened is set, so later passes and later Inits never
                // build it again.
                if (!_initArguments.isOpened)
                {
                    ActivateThreeTreasureBox(_initArguments.alreadyWin, Main.instance.hadesMissionController.attackResult.rewards);
                    _initArguments.isOpened = true;
                }

                // A negative aether amount is shown as 0, so -20 appears as "0".
                int positiveObtainedAether = Mathf.Max(_initArguments.obtainedAether, 0);                
                obtainedAetherLabel.text = positiveObtainedAether.ToString();

                enemyTroopScoreLabel.text = _initArguments.TroopAndDestroyedBgScore.ToString();
                hadesScoreLabel.text = _initArguments.hadesScore.ToString();
                myTroopScoreLabel.text = _initArguments.deathMyTroopScore.ToString();
                totalScore.text = _initArguments.totalScore.ToString();

                buttons.transform.localPosition = Vector3.back;

                rewardOneMoreButton.SetActive(true);

                rewardButtonParent.SetActive(false);
                rewardButtonParent.transform.localPosition = Vector3.back;

                UpdateHeroExp();

                NetworkManager.instance.RequestHeartBeat(null);
            }
        }

        public void UpdateHeroExp()
        {
            // If the server sends no hero experience list, or an empty one, every hero slot is
            // hidden.
            RenriVo.Controller.MainController.HadesMissionController.HadesMissionResultServerParam result = Main.instance.hadesMissionController.attackResult;

            if (result.deployedHeroExpList == null || (result.deployedHeroExpList != null && result.deployedHeroExpList.Count == 0))
            {
                for (int i = 0; i < heroComponents.Length; i++)
                {
                    heroComponents[i].gameObject.SetActive(false);
                }
                return;
            }

            Dictionary<string, int> deployedHeroOriginExperienceList = Main.instance.hadesMissionController.deployedHeroObjectExp;
            HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

            // Slot i shows the hero with the i-th key of the controller's starting-experience
            // dictionary. Extra slots are hidden, and heroes beyond the number of slots are not
            // shown.
            List<string> deployedHeroId = Main.instance.hadesMissionController.deployedHeroObjectExp.Keys.ToList();
            int totalMaxLevelCount = 0;
            int totalBeforeAfterExp = 0;
            // First pass: counts max-level heroes and adds up the experience gained by every hero
            // the server reported.
            for (int i = 0; i < heroComponents.Length; i++)
            {
                if (i < deployedHeroId.Count)
                {
                    HeroObject hero = heroData.GetHeroObjectByHeroID(deployedHeroId[i]);
                    if (hero.isMaxLevel)
                        totalMaxLevelCount++;

                    int origianlExp = deployedHeroOriginExperienceList[deployedHeroId[i]];
                    if (result.deployedHeroExpList.ContainsKey(deployedHeroId[i]))
                    {
                        int afterExp = result.deployedHeroExpList[deployedHeroId[i]];
                        totalBeforeAfterExp += (afterExp - origianlExp);
                    }
                }
            }

            int avrBeforeAfterExp = 0;
            // Example: three heroes gain 100, 200 and 0, and one of them is max level. The total
            // is 300 and gainHeroCount is 2, so the average is 150. If every hero is max level,
            // the division is skipped and the average stays 0. The cast truncates, so 301 over 2
            // gives 150.
            int gainHeroCount = deployedHeroId.Count - totalMaxLevelCount;
            if (gainHeroCount > 0)
                avrBeforeAfterExp = (int)((float)totalBeforeAfterExp / (float)gainHeroCount);

            for (int i = 0; i < heroComponents.Length; i++)
            {
                if (i < deployedHeroId.Count)
                {
                    HeroObject hero = heroData.GetHeroObjectByHeroID(deployedHeroId[i]);
                    int heroGrade = hero.heroProductTable.grade;
                    int origianlExp = deployedHeroOriginExperienceList[deployedHeroId[i]];
                    int orginalLevel = HeroTable.instance.GetHeroLevelFromExp(heroGrade, origianlExp);
                    int afterExp = 0;
                    int afterLevel = 0;

                    // A hero missing from the server list keeps its original experience and level,
                    // so it shows a gain of 0.
                    if (result.deployedHeroExpList.ContainsKey(deployedHeroId[i]))
                    {
                        afterExp = result.deployedHeroExpList[deployedHeroId[i]];
                        afterLevel = HeroTable.instance.GetHeroLevelFromExp(heroGrade, afterExp);
                    }
                    else
                    {
                        afterExp = origianlExp;
                        afterLevel = HeroTable.instance.GetHeroLevelFromExp(heroGrade, origianlExp);
                    }

                    // A max-level hero shows the group average and no gain of its own; every other
                    // hero shows its own gain and no average.
                    int incAvrBeforeAfterExp = hero.isMaxLevel ? avrBeforeAfterExp : 0;
                    int incMeBeforeAfterExp = hero.isMaxLevel ? 0 : afterExp - origianlExp;

                    heroComponents[i].gameObject.SetActive(true);
                    heroComponents[i].Init(hero, orginalLevel, origianlExp, afterLevel, afterExp, incAvrBeforeAfterExp, incMeBeforeAfterExp);
                }
                else
                {
                    heroComponents[i].gameObject.SetActive(false);
                }
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void AnimationEnd()
        {
            // Only sets the flag; the result screen itself is filled in by Update.
            _isAnimationEnd = true;               
        }

        /// <summary>
        /// Shows and initializes only the slot at index. An index outside the array changes
        /// nothing.
        /// </summary>
        public void SetRewardComponent(int index, AttackReward reward)
        {
            for (int i = 0; i < rewardComponent.Length; i++)
            {
                if (i == index)
                {
                    rewardComponent[i].gameObject.SetActive(true);
                    rewardComponent[i].Init(reward);
                    break;
                }
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OpenOneMoreBox()
        {
            // The gem price is both the first button's text and the amount that DidClickOpenBox
            // later charges. Cancel only closes the popup.
            int price = ConfigDataTable.instance.hadesMissionRewardOpenCost;

            TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
            initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.OpenBoxUseGemPopup_Title);
            initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.OpenBoxUseGemPopup_Desc);
            initArgs.firstButtonArg = null;
            initArgs.firstButtonClickHandler = DidClickOpenBox;
            initArgs.firstButtonText = price.ToString();
            initArgs.secondButtonArg = null;
            initArgs.secondButtonClickHandler = ClosePopup;
            initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            initArgs.disableClose = true;
            initArgs.resourceType = BasePopup.ResourceType.GEM;

            PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
        }

        void DidClickOpenBox(object arg)
        {
            // The popup is removed first. The extra box opens and is tracked only when UseGem
            // reports success; otherwise nothing further happens.
            PopupManager.instance.Dequeue();

            if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.hadesMissionRewardOpenCost))
            {
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HADES_MISSION_OPEN_BOX_ONE_MORE, ConfigDataTable.instance.hadesMissionRewardOpenCost);
                _threeTreasureBox.GetComponent<ThreeTreasureBox>().OpenOneMoreBox();
            }
        }

        void ClosePopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void EndOpeningBox()
        {
            // Switches to the after panel, reports the first selectCount entries of the box's
            // rewards, and removes the box. Back then returns home.
            AdMobManager.instance.HideBanner(AdMobManager.BannerType.BATTLE_WIN);
            showBeforeSelect.SetActive(false);
            showAfterSelect.SetActive(true);

            if (_threeTreasureBox != null)
            {
                ThreeTreasureBox threeTreasureBoxComponent = _threeTreasureBox.GetComponent<ThreeTreasureBox>();
                if (threeTreasureBoxComponent != null)
                {
                    int rewardCount = threeTreasureBoxComponent.selectCount;
                    List<AttackReward> rewards = threeTreasureBoxComponent.attackRewards;
                    if (rewards != null)
                    {
                        for (int i = 0; i < rewardCount; ++i)
                        {
                            FiveRocksManager.instance.TrackHadesMissionBoxReward(rewards[i]);
                        }
                    }
                }

                // The box is detached first because Unity's Destroy takes effect at the end of the
                // frame, and detaching takes it out of the panel right away.
                _threeTreasureBox.transform.parent = null;
                Destroy(_threeTreasureBox);
            }
            Main.instance.backButtonAction = OnClickReturnHomeButton;
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickReturnHomeButton()
        {
            Main.instance.hadesMissionController.Exit();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickContinueMissionButton()
        {
            // Costs are recomputed on every click, so they reflect the controller's current
            // resources.
            CalcNextBattleCost();

            HadesMissionContinueWindow.InitArguments arg = new HadesMissionContinueWindow.InitArguments();

            arg.gem = _totalNeedGem;
            arg.discountGem = _totalDiscountNeedGem;

            arg.nectar = _totalNeedNectar;
            arg.discountNectar = _totalDiscountNeedNectar;

            arg.aether = _totalNeedAether;
            arg.discountAether = _totalDiscountNeedAether;

            arg.isEnableContinue = _initArguments.isEnableContinue;
            arg.isDestroyMyTownhall = _initArguments.isDestroyMyTownhall;

            // The fee is the base cost times one plus continueCount, kept between the base cost
            // and the maximum. With a base of 10, a count of 0 gives 10 and a count of 2 gives 30;
            // a maximum of 25 lowers the 30 to 25.
            int gem = ConfigDataTable.instance.hadesContinueBasicCost + ConfigDataTable.instance.hadesContinueBasicCost * Main.instance.hadesMissionController.continueCount;
            gem = Mathf.Clamp(gem, ConfigDataTable.instance.hadesContinueBasicCost, ConfigDataTable.instance.hadesContinueMaxCost);

            arg.continueGem = gem;

            WindowManager.instance.PushWindow<HadesMissionContinueWindow>(arg, true);
        }

        private void CalcNextBattleCost()
        {
            // Gem must be reset because it is summed below. Nectar and aether are overwritten by
            // the out parameters.
            _totalNeedGem = _totalNeedNectar = _totalNeedAether = 0;

            Main.instance.hadesMissionController.CalculateReviveTroopCost(out _totalNeedNectar, out _totalNeedAether);

            if (Main.instance.hadesMissionController.heroObjectsInHeroTemple != null)
            {
                for (int i = 0; i < Main.instance.hadesMissionController.heroObjectsInHeroTemple.Count; i++)
                {
                    // Each deployed hero in the temple adds the gem equivalent of its cooldown
                    // time.
                    if (Main.instance.hadesMissionController.heroObjectsInHeroTemple[i].isDeployed == true)
                        _totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(Main.instance.hadesMissionController.heroObjectsInHeroTemple[i].heroProductTable.coolTime);
                }
            }

            // Each cost is discounted by its own configured rate.
            _totalDiscountNeedGem = EventManager.instance.CalcDiscountedValue(_totalNeedGem, ConfigDataTable.instance.nextBattleGemDiscountRate);
            _totalDiscountNeedNectar = EventManager.instance.CalcDiscountedValue(_totalNeedNectar, ConfigDataTable.instance.nextBattleNectarDiscountRate);
            _totalDiscountNeedAether = EventManager.instance.CalcDiscountedValue(_totalNeedAether, ConfigDataTable.instance.nextBattleAetherDiscountRate);

            // When discounted nectar exceeds what the mission holds, all the held nectar is
            // charged and the rest becomes gem. For example, a need of 120 against 100 held
            // charges 100 nectar and converts 20 into gem.
            if (_totalDiscountNeedNectar > Main.instance.hadesMissionController.totalNectar)
            {
                int needCostGem = _totalDiscountNeedNectar - Main.instance.hadesMissionController.totalNectar;
                _totalDiscountNeedNectar = Main.instance.hadesMissionController.totalNectar;

                _totalDiscountNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(needCostGem, NguiController.CostType.NECTAR);
            }

            // Aether follows the same rule as nectar: any shortfall beyond the mission's total is
            // converted into extra gem.
            if (_totalDiscountNeedAether > Main.instance.hadesMissionController.totalAether)
            {
                int needCostGem = _totalDiscountNeedAether - Main.instance.hadesMissionController.totalAether;
                _totalDiscountNeedAether = Main.instance.hadesMissionController.totalAether;

                _totalDiscountNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(needCostGem, NguiController.CostType.AETHER);
            }
        }
    }
}
