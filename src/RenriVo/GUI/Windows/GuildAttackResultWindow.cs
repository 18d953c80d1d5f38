/*
 * Shows the outcome of a guild attack once the guild attack controller holds a server result.
 * Update polls each frame, and the first time a result appears it works out next-battle costs,
 * fills in the destruction rate, score, resources and hero experience, plays the victory or defeat
 * animation and sends an attack-result tracking event. A destruction rate of 100 or more counts as
 * a win. On a win the back button is disabled and AnimationEnd runs one second later; on a defeat
 * the back button opens the next-battle window. That window's first button pays the cost stored by
 * CalcNextBattleCost, or uses a revive item, to revive troops, and its second button just exits
 * the guild attack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using Player;
using Player.Hero;
using Player.Troop;
using RenriVo.Base;

namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// The cost fields below are filled in by CalcNextBattleCost from Update, so
    /// OnClickReturnHomeButton and OnReviveTroops read the values from the most recent result.
    /// </summary>
    public class GuildAttackResultWindow : BaseWindow
    {
        [Header("[Animation]")]
        public GameObject animationEndCallbackGo;

        [Header("[Buttons]")]
        public GameObject closeButton;

        [Header("[Group]")]
        public GameObject showAfterSelect;
        public Animator battleEndAnimator;
        public GameObject buttons;
        public GameObject obtainedResourcesGroup;
        public GameObject showInNormalBattle;

        [Header("[Result]")]
        public GameObject[] resultGo;

        [Header("[Obtained]")]
        public UILabel obtainedScore;
        public UILabel obtainedGold;
        public UILabel obtainedNectar;
        public Components.AttackResultHeroComponent[] heroComponents;
        /// <summary>
        /// Full training cost of the troops that died in this battle, with no discount or shortfall
        /// conversion; _totalNeedGem is also the value reported to tracking.
        /// </summary>
        private int _totalNeedNectar;
        private int _totalNeedAether;
        private int _totalNeedGem;
        /// <summary>
        /// Discounted costs that are actually spent on revive; nectar and aether are capped at the
        /// player's stock, and any shortfall is added to the gem figure.
        /// </summary>
        private int _totalDiscountNeedNectar;
        private int _totalDiscountNeedAether;
        private int _totalDiscountNeedGem;
    

        [Header("[Destruction Rate")]
        public UILabel destroyedRateLabel;
        public UISlider destroyedProgress;

        [Header("[EverPlay")]
        public GameObject everyPlayUI;

        /// <summary>
        /// Guards Update so that the result is processed only once per window opening; Init clears
        /// it.
        /// </summary>
        private bool _isAnimationEnd;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // Hides the post-result content and resets the guard, so a reused window waits for the
            // next result before showing anything.
            showAfterSelect.SetActive(false);
            _isAnimationEnd = false;
        }


        //------------------------------------------------------------------------------
        // 							Tapjoy 이벤트 보내는 부분
        //------------------------------------------------------------------------------

        private void SetTapjoyEvent(bool isWin)
        {
            try
            {
                // Maps each of the twelve listed troop types to the player's current count of that
                // type; Dictionary.Add would throw if a type were listed twice.
                Dictionary<TroopType, int> useUnitCnt = new Dictionary<TroopType, int>();
                TroopType[] type = {
                                       TroopType.SLIME, TroopType.CRAZYWITCH, TroopType.GRIFFIN, TroopType.BARBARIAN,
                                       TroopType.ARCHER, TroopType.WALLBREAKER, TroopType.GIANT, TroopType.BOMBER,
                                       TroopType.BALLOON, TroopType.GOBLIN, TroopType.FAIRY, TroopType.GOLEM
                                   };

                PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;

                for (int i = 0; i < type.Count(); i++)
                {
                    useUnitCnt.Add(type[i], playerData.troopData.GetTroopObjectCountByTroopType(type[i]));
                }

                // Encodes the outcome for tracking: 3 for a win, 0 otherwise.
                int winLose = 0;
                if (isWin)
                {
                    winLose = 3;
                }

                bool isFever = Controller.Main.instance.myPlayerDataManager.playerData.basicData.feverMode;
                Manager.FiveRocksManager.PARAM_ATTACK_TYPE attackType = Manager.FiveRocksManager.PARAM_ATTACK_TYPE.GUILDWAR; // 타입지정

                Manager.FiveRocksManager.instance.TrackAttackResult(attackType, isFever, winLose, useUnitCnt, playerData.basicData.trophy,
                    playerData.bgData.totalTroopCapacity);

                useUnitCnt.Clear();
                useUnitCnt = null;
                type = null;

                // Any exception in this block is caught and discarded, so a tracking failure does
                // not stop Update from filling in the rest of the result UI.
                Manager.FiveRocksManager.instance.SetUserTrophy(playerData.basicData.trophy);
            }
            catch (System.Exception)
            {
            }
        }

        public override void Close()
        {
            base.Close();

            // Runs after base.Close, so the animation callback object is hidden again when the
            // window closes.
            animationEndCallbackGo.SetActive(false);
        }
        protected override void Update()
        {
            // attackResult stays null until the server reply arrives, so this check makes the
            // window wait for that reply and then run the block below exactly once.
            if (!_isAnimationEnd && Controller.Main.instance.guildAttackController.attackResult != null)
            {
                _isAnimationEnd = true;

                Controller.MainController.GuildAttackController.GuildAttackResultServerParam result =
                    Controller.Main.instance.guildAttackController.attackResult;

                // Must run before the back button can open the next-battle window, because
                // OnClickReturnHomeButton reads the cost fields this call fills in.
                CalcNextBattleCost();

                UpdateDestroyedRateUI(result.destruction_rate);

                bool isWin = false;
                // Full destruction is a win. For example, 100 wins and 99 loses, and a rate above
                // 100 also wins but is shown as 100% by UpdateDestroyedRateUI.
                if (result.destruction_rate >= 100)
                {
                    isWin = true;
                    // On victory the back button does nothing, and AnimationEnd runs after the
                    // one-second delay passed to Invoke.
                    Controller.Main.instance.backButtonAction = null;
                    battleEndAnimator.Play("VictoryDelay");
                    Invoke("AnimationEnd", 1);
                }
                else
                {
                    // On defeat the back button opens the next-battle window instead of waiting
                    // for the victory sequence.
                    Controller.Main.instance.backButtonAction = OnClickReturnHomeButton;
                    battleEndAnimator.Play("DefeatDelay");
                }

                SetTapjoyEvent(isWin);

                obtainedScore.text = result.score.ToString();
                UpdateHeroExp(result);

                UpdateObtainedResources(result.gold, result.nectar);
                // Pushes the post-battle totals from the server to the guild war HUD, as opposed
                // to the amounts gained in this attack shown above.
                NguiController.instance.guildAttackHud.GetComponent<Hud.GuildAttackHud>().myInfo.
                    GetComponent<Hud.GuildWarHudMyInfoUI>().
                    SetResources(result.finalGold, result.finalNectar, result.finalAether);
            }
        }

        [SkipRename]
        void AnimationEnd()
        {
            // Reveals the post-result group and refreshes hero experience again from the same
            // stored result.
            _isAnimationEnd = true;

            showAfterSelect.SetActive(true);

            // Vector3.back is (0, 0, -1), so this places the buttons at the local origin, one unit
            // back on the z axis.
            buttons.transform.localPosition = Vector3.back;

            showInNormalBattle.SetActive(true);

            UpdateHeroExp(Controller.Main.instance.guildAttackController.attackResult);
        }

        /// <summary>
        /// Negative amounts are shown as zero; for example, gold of -50 shows "0".
        /// </summary>
        public void UpdateObtainedResources(int gold, int nectar)
        {
            int tmpGold = Mathf.Max(gold, 0);
            int tmpNectar = Mathf.Max(nectar, 0);

            obtainedGold.text = tmpGold.ToString();
            obtainedNectar.text = tmpNectar.ToString();
        }

        /// <summary>
        /// Compares each deployed hero's experience recorded before the battle with the server's
        /// post-battle value, and fills one hero slot per deployed hero in the order of the
        /// dictionary keys.
        /// </summary>
        public void UpdateHeroExp(Controller.MainController.GuildAttackController.GuildAttackResultServerParam result)
        {
            // Pre-battle total experience per deployed hero id; the result's deployedHeroExpList
            // holds the post-battle totals for the same ids.
            Dictionary<string, int> deployedHeroObjectExp = Controller.Main.instance.guildAttackController.deployedHeroObjectExp;
            HeroData heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
            List<string> heroIdList = Controller.Main.instance.guildAttackController.deployedHeroObjectExp.Keys.ToList();

            int maxLevelHeroObjectCount = 0;
            int sumHeroTotalExpChanged = 0;
            // First pass: counts max-level heroes and sums the experience change of every hero
            // that has a post-battle entry.
            for (int i = 0; i < heroComponents.Count(); ++i)
            {
                if (i < heroIdList.Count)
                {
                    HeroObject heroObj = heroData.GetHeroObjectByHeroID(heroIdList[i]);

                    if (heroObj.isMaxLevel)
                        ++maxLevelHeroObjectCount;

                    int tempHeroExp = deployedHeroObjectExp[heroIdList[i]] as int? ?? 0;
                    if (
                        result.deployedHeroExpList.ContainsKey(heroIdList[i]))
                    {
                        int tempResultHeroExp = result.deployedHeroExpList[heroIdList[i]] as int? ?? 0;
                        sumHeroTotalExpChanged += (tempResultHeroExp - tempHeroExp);
                    }
                }
            }

            // Gained experience is summed over all heroes and split evenly among those below max
            // level, with integer truncation. For example, gains of 10 and 5 across two heroes
            // give 7 each. Only max-level heroes show this share; the others show their own gain.
            int addExpForEach = 0;
            if (heroIdList.Count - maxLevelHeroObjectCount > 0)
                addExpForEach = (int)((float)sumHeroTotalExpChanged / (float)(heroIdList.Count - maxLevelHeroObjectCount));

            // Second pass: fills one component per deployed hero and hides the remaining slots
            // when there are more components than heroes.
            for (int i = 0; i < heroComponents.Count(); ++i)
            {
                if (i < heroIdList.Count)
                {
                    HeroObject heroObj = heroData.GetHeroObjectByHeroID(heroIdList[i]);

                    int grade = heroObj.heroProductTable.grade;

                    int prevHeroTotalExp = deployedHeroObjectExp[heroIdList[i]] as int? ?? 0;
                    int curPrevLevel = HeroTable.instance.GetHeroLevelFromExp(grade, prevHeroTotalExp);

                    int nextHeroTotalExp = 0;
                    int curNextLevel = 0;

                    if (result.deployedHeroExpList.ContainsKey(heroIdList[i]))
                    {
                        nextHeroTotalExp = result.deployedHeroExpList[heroIdList[i]] as int? ?? 0;
                        curNextLevel = HeroTable.instance.GetHeroLevelFromExp(grade, nextHeroTotalExp);
                    }
                    else
                    {
                        // A hero that is missing from the result keeps its pre-battle experience,
                        // so its previous and next levels match and it shows no gain.
                        nextHeroTotalExp = prevHeroTotalExp;
                        curNextLevel = HeroTable.instance.GetHeroLevelFromExp(grade, prevHeroTotalExp);
                    }

                    int addExpForThisHero = heroObj.isMaxLevel == true? addExpForEach : 0;
                    // Heroes below max level show their own gain, for example 1200 - 1000 = 200;
                    // max-level heroes show 0 here and the shared amount instead.
                    int addExperience = heroObj.isMaxLevel == true ? 0 : (nextHeroTotalExp - prevHeroTotalExp);

                    heroComponents[i].gameObject.SetActive(true);
                    heroComponents[i].Init(heroObj, curPrevLevel, prevHeroTotalExp, curNextLevel, nextHeroTotalExp, addExpForThisHero, addExperience);
                }
                else
                {
                    heroComponents[i].gameObject.SetActive(false);
                }
            }
        }


        /// <summary>
        /// Caps the rate at 100 and maps it to the slider's 0 to 1 range; for example, 45 shows
        /// "45%" at 0.45, and 130 shows "100%" at 1.0.
        /// </summary>
        public void UpdateDestroyedRateUI(int destroyedRate)
        {
            destroyedRate = Mathf.Min(destroyedRate, 100);
            destroyedRateLabel.text = destroyedRate.ToString() + "%";
            destroyedProgress.sliderValue = destroyedRate * 0.01f;
        }

        /// <summary>
        /// Any positive star count activates the first result object and hides the second; zero or
        /// fewer does the opposite. The array needs at least two entries.
        /// </summary>
        public void UpdateResultUI(int stars)
        {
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

        public IEnumerator ActivateButtons()
        {
            // Coroutine; the close button appears half a second after it is started.
            yield return new WaitForSeconds(0.5f);
            closeButton.SetActive(true);
        }

        public IEnumerator DeactivateButtons()
        {
            closeButton.SetActive(false);

            yield break;
        }

        [SkipRename]
        private void OnClickReturnHomeButton()
        {
            // Hands the full and discounted costs stored by CalcNextBattleCost to the next-battle
            // window, with the revive-item option starting unchecked.
            GuildAttackNextBattleWindow.InitArguments initArgs = new GuildAttackNextBattleWindow.InitArguments();
            initArgs.gem = _totalNeedGem;
            initArgs.discountGem = _totalDiscountNeedGem;
            initArgs.nectar = _totalNeedNectar;
            initArgs.discountNectar = _totalDiscountNeedNectar;
            initArgs.aether = _totalNeedAether;
            initArgs.discountAether = _totalDiscountNeedAether;
            initArgs.firstButtonClickHandler = OnReviveTroops;
            initArgs.secondButtonClickHandler = OnCancelReviveHeroesAndTroops;
            initArgs.isReviveItemChecked = false;

            initArgs.windowType = GuildAttackNextBattleWindow.WindowType.GUILD_BATTLE_RESULT;

            WindowManager.instance.PushWindow<GuildAttackNextBattleWindow>(initArgs, true);
        }

        void CalcNextBattleCost()
        {
            // Only the full costs are reset here; the discounted fields are always overwritten
            // further down.
            _totalNeedGem = _totalNeedNectar = _totalNeedAether = 0;

            int tempNeedSecond = 0; // 젬 계산에 사용

            if (Controller.Main.instance.currentBattleController.deadTroopObjects != null)
            {
                foreach (var troop in Controller.Main.instance.currentBattleController.deadTroopObjects)
                {
                    // Skips external troops and donation troops, so only the player's own trained
                    // troops count toward the revive cost.
                    if (troop.isExternal == true)
                        continue;

                    if (troop.troopType == TroopType.DONATION)
                        continue;

                    _totalNeedNectar += troop.troopProductTable.trainNectar;
                    _totalNeedAether += troop.troopProductTable.trainAether;

                    tempNeedSecond += troop.troopProductTable.trainTime;
                }
            }

            // Training time is converted to gems once, for the summed seconds of all dead troops,
            // rather than troop by troop.
            _totalNeedGem += Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(tempNeedSecond);

            _totalDiscountNeedGem = Manager.EventManager.instance.CalcDiscountedValue(_totalNeedGem, Base.ConfigDataTable.instance.nextBattleGemDiscountRate);
            _totalDiscountNeedNectar = Manager.EventManager.instance.CalcDiscountedValue(_totalNeedNectar, Base.ConfigDataTable.instance.nextBattleNectarDiscountRate);
            _totalDiscountNeedAether = Manager.EventManager.instance.CalcDiscountedValue(_totalNeedAether, Base.ConfigDataTable.instance.nextBattleAetherDiscountRate);

            // 일반 예약 할인으로 자원이 부족해도 젬으로 부족분을 충분할 수 있을 경우 깎인 만큼의 젬을 추가한다.
            if (_totalDiscountNeedNectar > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
            {
                // For example, if the discounted nectar is 500 and the player holds 300, the
                // nectar to spend becomes 300 and the gem cost rises by the gem value of the 200
                // missing; the full gem cost does not change.
                int differenceResource = _totalDiscountNeedNectar - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
                _totalDiscountNeedNectar = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
                _totalDiscountNeedGem += Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(differenceResource, NguiController.CostType.NECTAR);
            }
            if (_totalDiscountNeedAether > Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether)
            {
                int differenceResource = _totalDiscountNeedAether - Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
                _totalDiscountNeedAether = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
                _totalDiscountNeedGem += Controller.Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(differenceResource, NguiController.CostType.AETHER);
            }
        }

        void OnReviveTroops(object arg)
        {
            // Re-enables this window's image buttons, which the handler cannot rely on having been
            // left enabled.
            SetTouchEnable(true);
            
            Player.PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;

            // arg is the revive-item checkbox state passed by the next-battle window, and must be
            // a bool.
            bool isReviveItemChecking = (bool)arg;
            if (isReviveItemChecking == true)
            {
                // 부활 아이템 소모
                if (playerData.basicData.reviveItemCount > 0 || playerData.basicData.purchasedReviveItem > 0)
                {
                    // A revive item makes the revive free: every cost that is spent or compared
                    // below is zeroed. A free item is used before a purchased one. If the box is
                    // checked but no item is left, the normal costs still apply.
                    _totalNeedGem = 0;
                    _totalDiscountNeedGem = 0;
                    _totalDiscountNeedAether = 0;
                    _totalDiscountNeedNectar = 0;

                    if (playerData.basicData.reviveItemCount > 0)
                    {
                        Controller.Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount--;
                    }
                    else if (playerData.basicData.purchasedReviveItem > 0)
                    {
                        Controller.Main.instance.myPlayerDataManager.playerData.basicData.purchasedReviveItem--;
                    }
                }
            }

            // The affordability check compares the discounted gems, the amount actually spent
            // along with the discounted resources, with the player's gems. If a revive item was
            // used, both gem values are 0, so the check always passes.
            if (_totalDiscountNeedGem <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
            {
                // Spends the capped, discounted amounts, so nectar and aether never go below what
                // the player held when CalcNextBattleCost ran.
                playerData.bgData.SpendNectar(_totalDiscountNeedNectar);
                playerData.bgData.SpendAether(_totalDiscountNeedAether);
                playerData.basicData.UseGem(_totalDiscountNeedGem);

                Manager.EventManager.appliedEventInfo checkAppliedEvent = Manager.EventManager.instance.GetAppliedEvent(Base.Event.BaseEvent.EventType.DISCOUNT_INSTANTATTACK);
                // Gem use is tracked with the full gem cost, not the discounted amount spent; it
                // stays 0 when a revive item was used.
                if (_totalNeedGem > 0)
                {
                    Manager.FiveRocksManager.instance.TrackUseGem(
                        Manager.FiveRocksManager.GEM_USE_TYPE.REVIVE_IN_NEXT_BATTLE, _totalNeedGem, checkAppliedEvent.eventId);
                }

                Manager.FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalNeedGem, Manager.FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.ATTACK, playerData.basicData.trophy);

                // Restores the troop state from the saved snapshot, which brings back the troops
                // that died in this battle.
                playerData.troopData.LoadSnapshot();

                if (playerData.troopData.trojanHorseHousingSpace > 0)
                {
                    Player.Bg.BgTrojanHorse trojanHorseData = playerData.bgData.cachedTrojanHorse;

                    if (trojanHorseData != null)
                    {
                        (trojanHorseData as Player.Bg.Interface.IBgRebuildable).isRebuilt = true;
                    }
                }

                Manager.NetworkManager.instance.RequestActionLogImmediateBattle(isReviveItemChecking);

                Controller.Main.instance.guildAttackController.Exit();
            }
            else
            {
                // When the player cannot afford the gems, a popup with no close option is shown,
                // and its only button, OnClickOk, leaves the guild attack without reviving.
                OneButtonPopup.InitArguments initArgs = new OneButtonPopup.InitArguments();
                initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemTitle);
                initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_NeedGemDesc);
                initArgs.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                initArgs.buttonClickHandler = OnClickOk;
                initArgs.buttonArg = null;
                initArgs.resourceType = BasePopup.ResourceType.NONE;
                initArgs.disableClose = true;

                PopupManager.instance.Enqueue<OneButtonPopup>(initArgs);
            }
        }

        void OnCancelReviveHeroesAndTroops(object arg)
        {
            SetTouchEnable(true);
            // Leaves the guild attack without spending anything.
            Controller.Main.instance.guildAttackController.Exit();
        }

        #region Popup Action
        public void OnClickOk(object arg)
        {
            // Sets prevFeverMode when fever mode is active, before leaving the guild attack.
            if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
            {
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode = true;
            }

            // Removes the popup from the queue before exiting, so it does not stay on screen after
            // the guild attack closes.
            PopupManager.instance.Dequeue();
            Controller.Main.instance.guildAttackController.Exit();
        }
        #endregion


        public void SetTouchEnable(bool isEnable)
        {
            // Passing true includes inactive children, so buttons that are currently hidden are
            // switched as well.
            UIImageButton[] uiImgButton = GetComponentsInChildren<UIImageButton>(true);

            for (int i = 0; i < uiImgButton.Length; i++)
            {
                uiImgButton[i].isEnabled = isEnable;
            }
        }
    }
}
