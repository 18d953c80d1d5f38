/*
 * Shows the end-of-battle result panel for a special mission and lets the player pay to revive.
 * Init stores the arguments and starts a coroutine that picks the victory or defeat visuals, plays
 * the matching animation and music, and returns the back button to home. Update waits for a
 * one-shot flag and then fills in gold, nectar, time record, wave name and hero exp stones. The
 * revive button works out a cost from dead troops and sleeping heroes, then opens a
 * NextBattleWindow. That window's confirm handler spends the resources, restores the troop
 * snapshot and closes the mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using UnityEngine;
using Beebyte.Obfuscator;

#pragma warning disable 0108

namespace RenriVo.GUI.Windows
{
    public class SpecialMissionResultWindow : BaseWindow
    {
        /// <summary>
        /// Arguments passed to Init. The keys of heroExpStones must be numeric strings, because
        /// UpdateHeroExp converts them with Convert.ToInt32.
        /// </summary>
        public class InitArguments
        {
            public bool alreadyWin;
            public int gold;
            public int nectar;
            public long timeRecord;
            public string lastWaveName;
            public int lastClearedWaveNum;
            /// <summary>
            /// Set to true by InitCoroutine after the first showing, so reopening with the same
            /// object skips the animation and the music.
            /// </summary>
            public bool isOpened;
            public Dictionary<string, int> heroExpStones = new Dictionary<string, int>();
        }

        public GameObject closeButton;
        public GameObject showAfterSelect;
        public Animator battleEndAnimator;
        public GameObject buttons;

        public GameObject obtainedResourcesGroup;
        public GameObject showInNormalBattle;

        /// <summary>
        /// Index 0 is the victory visual and index 1 is the defeat visual, so the array needs at
        /// least two entries.
        /// </summary>
        public GameObject[] resultGo;

        public UILabel obtainedGold;
        public UILabel obtainedNectar;

        /// <summary>
        /// Slots for hero exp stone rewards; entries beyond the slot count are not shown.
        /// </summary>
        public AttackResultExpStoneComponent[] expStoneComponent = new AttackResultExpStoneComponent[3];

        public UILabel timeRecord;
        public UILabel lastWaveName;

        private InitArguments _initArguments = null;
        /// <summary>
        /// One-shot flag read by Update. It is set when the result animation ends, or right away
        /// when the window is reopened.
        /// </summary>
        private bool _isAnimationEnd = false;

        /// <summary>
        /// Revive costs filled in by CalcReviveCost and read by OnClickReviveButton and
        /// StartReviveAndReturnHome. The Discount fields are what is actually charged.
        /// </summary>
        private int _totalNeedGem = 0;
        private int _totalNeedNectar = 0;
        private int _totalNeedAether = 0;
        private int _totalDiscountNeedGem = 0;
        private int _totalDiscountNeedNectar = 0;
        private int _totalDiscountNeedAether = 0;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            showAfterSelect.SetActive(false);

            // Any other argument type leaves _initArguments null, so Update never fills in the
            // result values.
            if (windowInitArg is InitArguments == false)
            {
                return;
            }
            _initArguments = (InitArguments) windowInitArg;

            StartCoroutine(InitCoroutine(windowInitArg));
        }

        /// <summary>
        /// The part before the yield runs during Init itself, so the visuals, animation and back
        /// button are all set in the same frame.
        /// </summary>
        private System.Collections.IEnumerator InitCoroutine(object arg)
        {
            UpdateResultUI(_initArguments.alreadyWin);
            var battleEndAnimationState = battleEndAnimator.GetCurrentAnimatorStateInfo(0);

            if (_initArguments.alreadyWin)
            {
                Main.instance.backButtonAction = OnClickReturnHomeButton;
                // A reopened window jumps the animation to normalized time 1, which is its last
                // frame, and raises the flag directly. The reveal then happens on the next Update
                // instead of waiting for the animation.
                if (_initArguments.isOpened) 
                {
                    battleEndAnimator.Play("VictoryDelay", 0, 1);
                    _isAnimationEnd = true;
                }
                else
                {
                    battleEndAnimator.Play("VictoryDelay");
                }

                AudioController.StopMusic();
                // The non-short-circuit & evaluates both operands; the win jingle plays only when
                // music is on and this is the first showing.
                if (Settings.instance.music & _initArguments.isOpened == false) AudioController.PlayMusic("Win", Settings.instance.musicVolume);
            }
            else
            {
                Main.instance.backButtonAction = OnClickReturnHomeButton;
                if (_initArguments.isOpened)
                {
                    battleEndAnimator.Play("DefeatDelay", 0, 1);
                    _isAnimationEnd = true;
                }
                else
                {
                    battleEndAnimator.Play("DefeatDelay");
                }

                AudioController.StopMusic();
                if (Settings.instance.music & _initArguments.isOpened == false) AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
            }

            // Marked after the branches have read the old value, so a later Init with the same
            // arguments takes the reopened path.
            _initArguments.isOpened = true;

            yield return new WaitForSeconds(2.0f);
        }

        public override void Close()
        {
            base.Close();

            DeactivateButtons();
        }

        protected override void Update()
        {
            // The flag is cleared first, so the UI is filled in only once for each time it is
            // raised.
            if (_isAnimationEnd)
            {
                _isAnimationEnd = false;

                if (showAfterSelect != null)
                    showAfterSelect.SetActive(true);

                if (_initArguments != null)
                {
                    SetResultWindow(_initArguments.gold, _initArguments.nectar, _initArguments.timeRecord);
                    UpdateHeroExp(_initArguments.heroExpStones);
                }

                if (buttons != null && buttons.transform != null)
                {
                    // Vector3.back is (0, 0, -1), so the buttons move to the local origin and one
                    // unit along negative z.
                    buttons.transform.localPosition = Vector3.back;
                }

                if (showInNormalBattle != null)
                    showInNormalBattle.SetActive(true);
            }
        }

        private void SetResultWindow(int gold, int nectar, long timeRecord)
        {
            UpdateObtainedResources(gold, nectar);
            UpdateMissionTimeRecord(timeRecord);
        }

        [SkipRename]
        private void AnimationEnd()
        {
            _isAnimationEnd = true;
        }

        public void UpdateObtainedResources(int gold, int nectar) 
        {
            // Negative amounts are shown as 0.
            int animationGold = Mathf.Max(gold, 0);
            int animationNectar = Mathf.Max(nectar, 0);

            obtainedGold.text = animationGold.ToString();
            obtainedNectar.text = animationNectar.ToString();
        }

        public void UpdateHeroExp(Dictionary<string, int> heroExpStones)
        {
            for (int i = 0; i < expStoneComponent.Length; i++)
            {
                // Entries are read in the dictionary's enumeration order. For example, two entries
                // with three slots fill slots 0 and 1 and hide slot 2; five entries fill all three
                // and drop the last two.
                if (i < heroExpStones.Count)
                {
                    expStoneComponent[i].gameObject.SetActive(true);
                    // Convert.ToInt32 throws a FormatException if a key is not numeric.
                    expStoneComponent[i].Init(Convert.ToInt32(heroExpStones.ElementAt(i).Key), heroExpStones.ElementAt(i).Value);
                }
                else
                {
                    expStoneComponent[i].gameObject.SetActive(false);
                }
            }
        }

        public void UpdateMissionTimeRecord(long recordTime)
        {
            // Needs a non-null _initArguments; Update checks this before calling. When no wave was
            // cleared, a localized no-wave text replaces the time.
            if (_initArguments.lastClearedWaveNum > 0)
            {
                timeRecord.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(recordTime, false);
            }
            else
            {
                timeRecord.text = LocalizationTable.instance.GetString(LocalizationType.SpecialMissionWindow_Nowave);
            }
            
            // lastWaveName is used as a localization key, not as display text.
            lastWaveName.text = LocalizationTable.instance.GetString(_initArguments.lastWaveName);
        }

        public void UpdateResultUI(bool alreadyWin)
        {
            if (alreadyWin)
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

        public System.Collections.IEnumerator ActivateButtons()
        {
            yield return new WaitForSeconds(0.5f);
            closeButton.SetActive(true);
        }

        public System.Collections.IEnumerator DeactivateButtons()
        {
            closeButton.SetActive(false);
            yield break;
        }

        [SkipRename]
        private void OnClickReturnHomeButton()
        {
            _initArguments = null;
            Main.instance.defenseMissionController.Close();
        }

        [SkipRename]
        private void OnClickReviveButton() 
        {
            // The costs are worked out before the popup opens so the popup can show them. Touch
            // stays disabled until the popup calls one of its two handlers.
            CalcReviveCost();
            SetTouchEnable(false);

            NextBattleWindow.InitArguments initArguments = new NextBattleWindow.InitArguments();
            initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleTitle);
            // The gem discount rate is formatted into the description text.
            initArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleDesc), ConfigDataTable.instance.nextBattleGemDiscountRate);
            initArguments.gem = _totalNeedGem;
            initArguments.discountGem = _totalDiscountNeedGem;
            initArguments.nectar = _totalNeedNectar;
            initArguments.discountNectar = _totalDiscountNeedNectar;
            initArguments.aether = _totalNeedAether;
            initArguments.discountAether = _totalDiscountNeedAether;
            initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.NextBattleWindow_ReviveButton);
            initArguments.firstButtonClickHandler = StartReviveAndReturnHome;
            initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            initArguments.secondButtonClickHandler = CancelRevive;
            initArguments.isReviveItemChecked = false;
            initArguments.windowType = NextBattleWindow.WindowType.SPECIAL_MISSION_RESULT;

            WindowManager.instance.PushWindow<NextBattleWindow>(initArguments, true);
        }

        /// <summary>
        /// Adds up the training nectar, aether and time of dead troops, skipping external and
        /// donation troops. The summed time becomes gems, and each hero still asleep in the temple
        /// adds its cooldown converted to gems.
        /// </summary>
        private void CalcReviveCost()
        {
            _totalNeedGem = 0;
            _totalNeedNectar = 0;
            _totalNeedAether = 0;
            int totalTrainTime = 0;

            if (Main.instance.defenseMissionController.deadTroopObjects != null)
            {
                foreach (TroopObject troopObject in Main.instance.defenseMissionController.deadTroopObjects)
                {
                    if (troopObject.isExternal)
                    {
                        continue;
                    }

                    if (troopObject.troopType == TroopType.DONATION)
                    {
                        continue;
                    }

                    _totalNeedNectar += troopObject.troopProductTable.trainNectar;
                    _totalNeedAether += troopObject.troopProductTable.trainAether;
                    totalTrainTime += troopObject.troopProductTable.trainTime;
                }
            }

            // The time is converted once as a total rather than per troop. For example, three
            // troops of 60 s each give a single conversion of 180 s.
            _totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(totalTrainTime);

            if (Main.instance.defenseMissionController.heroObjectsInHeroTemple != null)
            {
                for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
                {
                    // A non-zero sleepStartTime means the hero is asleep, so its cooldown is part
                    // of the revive cost.
                    if (Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].sleepStartTime != 0)
                    {
                        _totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].heroProductTable.coolTime);
                    }
                }
            }

            _totalDiscountNeedGem = EventManager.instance.CalcDiscountedValue(_totalNeedGem, ConfigDataTable.instance.nextBattleGemDiscountRate);
            _totalDiscountNeedNectar = EventManager.instance.CalcDiscountedValue(_totalNeedNectar, ConfigDataTable.instance.nextBattleNectarDiscountRate);
            _totalDiscountNeedAether = EventManager.instance.CalcDiscountedValue(_totalNeedAether, ConfigDataTable.instance.nextBattleAetherDiscountRate);

            // A nectar shortfall is paid in gems. For example, if 500 nectar is due and the player
            // has 300, the gap is 200: the nectar charge drops to 300 and CalcResourceToGem(200,
            // NECTAR) is added to the gem charge.
            if (_totalDiscountNeedNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
            {
                int resourceGap = _totalDiscountNeedNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
                _totalDiscountNeedNectar -= resourceGap;
                _totalDiscountNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(resourceGap, NguiController.CostType.NECTAR);
            }

            // Aether shortfalls get the same treatment, so nectar and aether are never charged
            // above what the player holds.
            if (_totalDiscountNeedAether > Main.instance.myPlayerDataManager.playerData.bgData.totalAether)
            {
                int resourceGap = _totalDiscountNeedAether - Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
                _totalDiscountNeedAether -= resourceGap;
                _totalDiscountNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(resourceGap, NguiController.CostType.AETHER);
            }
        }

        private void StartReviveAndReturnHome(object arg)
        {
            SetTouchEnable(true);

            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            // The popup must pass a bool, or this cast throws.
            bool isReviveItemChecked = (bool)arg;

            // A revive item makes the revive free. The player's own items are used before
            // purchased ones, and only one item is taken.
            if (isReviveItemChecked && (playerData.basicData.reviveItemCount > 0 || playerData.basicData.purchasedReviveItem > 0))
            {
                _totalNeedGem = 0;
                _totalDiscountNeedGem = 0;
                _totalDiscountNeedAether = 0;
                _totalDiscountNeedNectar = 0;

                if (playerData.basicData.reviveItemCount > 0)
                {
                    playerData.basicData.reviveItemCount -= 1;
                }
                else if (playerData.basicData.purchasedReviveItem > 0)
                {
                    playerData.basicData.purchasedReviveItem -= 1;
                }
            }

            // With a revive item every charge is 0, so this check passes whenever the gem count is
            // zero or more.
            if (_totalDiscountNeedGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
            {
                playerData.bgData.SpendNectar(_totalDiscountNeedNectar);
                playerData.bgData.SpendAether(_totalDiscountNeedAether);
                playerData.basicData.UseGem(_totalDiscountNeedGem);
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REVIVE_IN_NEXT_BATTLE, _totalDiscountNeedGem, null);
                FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalDiscountNeedGem, FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.SPECIAL_MISSION, playerData.basicData.trophy);

                // Restores the troop data from its saved snapshot so the dead troops are back.
                playerData.troopData.LoadSnapshot();

                // When the troop data has trojan horse housing space, the cached trojan horse
                // building is flagged as rebuilt.
                if (playerData.troopData.trojanHorseHousingSpace > 0)
                {
                    BgTrojanHorse cachedTrojanHorse = playerData.bgData.cachedTrojanHorse;
                    if (cachedTrojanHorse != null)
                    {
                        ((IBgRebuildable)cachedTrojanHorse).isRebuilt = true;
                    }
                }

                if (Main.instance.defenseMissionController.heroObjectsInHeroTemple != null)
                {
                    for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
                    {
                        // Wakes every temple hero and marks it as not deployed, which matches the
                        // cooldown gems charged in CalcReviveCost.
                        Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].sleepStartTime = 0;
                        Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].isDeployed = false;
                    }
                }

            }
            else
            {
                // Without enough gems nothing is spent, and the window stays open with touch
                // already re-enabled.
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGem), 5.0f);

                return;
            }

            // Logs the revive with the server, including whether an item was used, then leaves the
            // mission the same way the home button does.
            NetworkManager.instance.RequestActionLogMissionRevive(isReviveItemChecked, null); 
               
            OnClickReturnHomeButton();
        }

        private void CancelRevive(object arg)
        {
            SetTouchEnable(true);
        }

        public void SetTouchEnable(bool isEnable)
        {
            // Passing true includes inactive children, so buttons that are currently hidden are
            // switched as well.
            UIImageButton[] menuButtons = GetComponentsInChildren<UIImageButton>(true);
            foreach (UIImageButton gameObject in menuButtons)
            {
                gameObject.isEnabled = isEnable;
            }
        }
    }
}
