/*
 * Shows the victory or defeat screen after a special mission, with the gold, nectar, time record,
 * last wave and hero experience stones, and lets the player revive losses before returning home.
 * Init starts a coroutine that plays the result animation and music. When the animation has
 * finished, a flag set there or by AnimationEnd makes Update fill in the result labels once. The
 * revive button works out gem and nectar costs and opens a NextBattleWindow. That window's buttons
 * call back into StartReviveAndReturnHome or CancelRevive, which re-enable touch, and the revive
 * path spends the cost, restores troops and heroes, and closes the mission.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using RenriVo.GSheet;
using LocalizationSystem;
using Player;
using Player.Event;
using Player.Hero;
using Player.Troop;

public class SpecialMissionResultWindow : BaseWindow {
    /// <summary>
    /// Result data passed to Init. isOpened records whether the window was already shown once, so
    /// reopening it skips the animation and music.
    /// </summary>
    public class InitArguments {
        public bool alreadyWin;
        public int gold;
        public int nectar;
        public long timeRecord;
        public string lastWaveName;
        public int lastClearedWaveNum;
        public bool isOpened;
        public Dictionary<string, int> heroExpStones = new Dictionary<string, int>();
    }
    public GameObject closeButton;
    public GameObject showAfterSelect;
    /// <summary>
    /// Slots for hero experience stones; entries beyond the slot count are not shown.
    /// </summary>
    public AttackResultExpStoneComponent[] expStoneComponent = new AttackResultExpStoneComponent[3];

    public Animator battleEndAnimator;
    public GameObject buttons;

    public GameObject obtainedResourcesGroup;
    public GameObject showInNormalBattle;
    public GameObject[] resultGo;

    public UILabel obtainedGold;
    public UILabel obtainedNectar;
    public UILabel timeRecord;
    public UILabel lastWaveName;

    private InitArguments _initArguments;

    private bool _isAnimationEnd;

    /// <summary>
    /// Revive costs set by CalcReviveCost and read by the confirmation window and
    /// StartReviveAndReturnHome.
    /// </summary>
    private int _totalNeedGem;
    private int _totalNeedNectar;
    private int _totalDiscountNeedGem;
    private int _totalDiscountNeedNectar;

    public override void Init(System.Object windowInitArg) {
        base.Init(windowInitArg);

        showAfterSelect.SetActive(false);

        // Without result arguments, only the base setup and the hidden select panel apply.
        if (!(windowInitArg is InitArguments)) {
            return;
        }

        _initArguments = (InitArguments)windowInitArg;
        StartCoroutine(InitCoroutine(windowInitArg));
    }

    private IEnumerator InitCoroutine(System.Object arg) {
        // resultGo[0] is the victory group and resultGo[1] the defeat group.
        UpdateResultUI(_initArguments.alreadyWin);

        AnimatorStateInfo asi = battleEndAnimator.GetCurrentAnimatorStateInfo(0);
        if (_initArguments.alreadyWin) {
            // Both outcomes route the back button to returning home.
            Main.instance.backButtonAction = OnClickReturnHomeButton;
            if (_initArguments.isOpened) {
                // When reopened, the animation jumps to its end (normalized time 1.0) and the flag
                // is set at once, so Update fills in the results on the next frame.
                battleEndAnimator.Play("VictoryDelay", 0, 1.0f);
                _isAnimationEnd = true;
            } else {
                battleEndAnimator.Play("VictoryDelay");
            }

            // 배경음 교체
            AudioController.StopMusic();
            // Victory music plays only on the first opening, only when music is enabled and only
            // when the clip ID is valid; the music is stopped either way.
            if (Settings.instance.music == true && AudioController.IsValidAudioID("Win") && _initArguments.isOpened == false) {
                AudioController.PlayMusic("Win", Settings.instance.musicVolume);
            }
        } else {
            Main.instance.backButtonAction = OnClickReturnHomeButton;
            if (_initArguments.isOpened) {
                battleEndAnimator.Play("DefeatDelay", 0, 1.0f);
                _isAnimationEnd = true;
            } else {
                battleEndAnimator.Play("DefeatDelay");
            }

            // 배경음 교체
            AudioController.StopMusic();
            if (Settings.instance.music == true && AudioController.IsValidAudioID("Lose") && _initArguments.isOpened == false) {
                AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
            }
        }

        // Marked opened after the first pass, so later inits of the same arguments skip the
        // animation and music.
        _initArguments.isOpened = true;
        // Nothing runs after this wait.
        yield return new WaitForSeconds(2);
    }

    public override void Close() {
        base.Close();
        DeactivateButtons();
    }

    void Update() {
        // One-shot: the flag is cleared first, so the results are filled in only once for each
        // time it is set.
        if (_isAnimationEnd) {
            _isAnimationEnd = false;
            if (showAfterSelect != null) {
                showAfterSelect.SetActive(true);
            }
            // _initArguments is null after returning home, which skips the labels.
            if (_initArguments != null) {
                SetResultWindow(_initArguments.gold, _initArguments.nectar, _initArguments.timeRecord);
                UpdateHeroExp(_initArguments.heroExpStones);
            }

            if (buttons != null && buttons.transform != null) {
                // Sets the buttons' local position to (0, 0, -1).
                buttons.transform.localPosition = Vector3.back;
            }

            if (showInNormalBattle != null) {
                showInNormalBattle.SetActive(true);
            }
        }
    }

    private void SetResultWindow(int gold, int nectar, long timeRecord) {
        UpdateObtainedResources(gold, nectar);
        UpdateMissionTimeRecord(timeRecord);
    }

    private void AnimationEnd() {
        _isAnimationEnd = true;
    }

    public void UpdateObtainedResources(int gold, int nectar) {
        // Negative amounts show as 0; for example, a gold value of -5 displays "0".
        int goldValue = Mathf.Max(gold, 0);
        int nectarValue = Mathf.Max(nectar, 0);
        obtainedGold.text = goldValue.ToString();
        obtainedNectar.text = nectarValue.ToString();
    }

    public void UpdateHeroExp(Dictionary<string, int> heroExpStones) {
        for (int i = 0; i < expStoneComponent.Length; i++) {
            if (i < heroExpStones.Count) {
                expStoneComponent[i].gameObject.SetActive(true);
                // Entries fill the slots in dictionary enumeration order, and each key must parse
                // as an integer ID for Convert.ToInt32.
                expStoneComponent[i].Init(Convert.ToInt32(heroExpStones.ElementAt(i).Key), heroExpStones.ElementAt(i).Value);
            }
            else {
                expStoneComponent[i].gameObject.SetActive(false);
            }
        }
    }

    public void UpdateMissionTimeRecord(long recordTime) {
        // A time is shown only if at least one wave was cleared; otherwise the localized no-wave
        // text is shown.
        if (_initArguments.lastClearedWaveNum > 0) {
            timeRecord.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(recordTime);
        }
        else {
            timeRecord.text = LocalizationTable.instance.GetString(LocalizationType.SpecialMissionWindow_Nowave);
        }
        // lastWaveName is used as a localization key, not as display text.
        lastWaveName.text = LocalizationTable.instance.GetString(_initArguments.lastWaveName);
    }

    public void UpdateResultUI(bool alreadyWin) {
        if (alreadyWin) {
            resultGo[0].SetActive(true);
            resultGo[1].SetActive(false);
        }
        else {
            resultGo[0].SetActive(false);
            resultGo[1].SetActive(true);
        }
    }

    public IEnumerator ActivateButtons() {
        // Shows the close button after a half-second delay when this runs as a coroutine.
        yield return new WaitForSeconds(0.5f);
        closeButton.SetActive(true);
    }

    public IEnumerator DeactivateButtons() {
        closeButton.SetActive(false);
        yield break;
    }

    private void OnClickReturnHomeButton() {
        // Clearing the arguments keeps Update from repopulating the labels after the mission
        // closes.
        _initArguments = null;
        Main.instance.defenseMissionController.Close();
    }

    private void OnClickReviveButton() {
        //재화 사용을 확정하고
        //재화 사용 할꺼냐 안할꺼냐. 얼마 쓸꺼냐. 보여주고 진행한다.
        CalcReviveCost();

        // 버튼 터치를 방지
        SetTouchEnable(false);

        // The costs must be calculated first, because these fields copy them for display in the
        // confirmation window.
        NextBattleWindow.InitArguments initArguments = new NextBattleWindow.InitArguments();
        initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleTitle);
        // The gem discount rate is inserted into the localized description.
        initArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackHud_InstantBattleDesc), ConfigDataTable.instance.nextBattleGemDiscountRate);
        initArguments.gem = _totalNeedGem;
        initArguments.discountGem = _totalDiscountNeedGem;
        initArguments.nectar = _totalNeedNectar;
        initArguments.discountNectar = _totalDiscountNeedNectar;
        initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.NextBattleWindow_ReviveButton);
        // Both choices route back here; each handler re-enables the buttons that were disabled
        // above.
        initArguments.firstButtonClickHandler = StartReviveAndReturnHome;
        initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        initArguments.secondButtonClickHandler = CancelRevive;
        initArguments.isReviveItemChecked = false;
        initArguments.windowType = global::NextBattleWindow.WindowType.SPECIAL_MISSION_RESULT;

        WindowManager.instance.PushWindow<NextBattleWindow>(initArguments, true);
    }

    private void CalcReviveCost() {
        //변수 초기화
        _totalNeedGem = _totalNeedNectar = 0;

        //전사 계산
        int totalTime = 0;
        // Only dead troops that are neither external nor donations count. Their train nectar and
        // train times are summed, and gem is derived from the total time in a single call.
        if (Main.instance.defenseMissionController.deadTroopObjects != null) {
            foreach (TroopObject troopObject in Main.instance.defenseMissionController.deadTroopObjects) {
                //레이드 혹은 도네이션 제외
                if (troopObject.isExternal == true) {
                }
                else if (troopObject.troopType == TroopType.DONATION) {
                }
                else {
                    _totalNeedNectar += troopObject.troopProductTable.trainNectar;
                    totalTime += troopObject.troopProductTable.trainTime;
                }
            }
        }

        _totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(totalTime);

        //영웅 계산
        if (Main.instance.defenseMissionController.heroObjectsInHeroTemple != null) {
            for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++) {
                if (Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].sleepStartTime != 0) {
                    // Each hero whose sleepStartTime is non-zero adds the gem price of its
                    // cooldown.
                    _totalNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].heroProductTable.coolTime);
                }
            }
        }

        // Gem and nectar each use their own discount rate.
        _totalDiscountNeedGem = EventManager.instance.CalcDiscountedValue(_totalNeedGem, ConfigDataTable.instance.nextBattleGemDiscountRate);
        _totalDiscountNeedNectar = EventManager.instance.CalcDiscountedValue(_totalNeedNectar, ConfigDataTable.instance.nextBattleNectarDiscountRate);

        // 보유 넥타르가 필요 넥타르 보다 부족하다면 가스톤으로 변환
        if (_totalDiscountNeedNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar) {
            // Nectar the player lacks is moved into the gem cost. For example, with 500 needed and
            // 300 held, 200 is lacking, nectar becomes 300, and the gem price of 200 nectar is
            // added.
            int lackNectar = _totalDiscountNeedNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            _totalDiscountNeedNectar -= lackNectar;
            _totalDiscountNeedGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(lackNectar, NguiController.CostType.NECTAR);
        }
    }

    private void StartReviveAndReturnHome(object arg) {
        SetTouchEnable(true);

        PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

        // The argument is the confirmation window's revive-item choice and must be a bool.
        bool useRescurrectionItem = (bool)arg;
        if (useRescurrectionItem == true) {
            // 전액 할인
            if (playerData.basicData.reviveItemCount > 0) {
                // A revive item sets the gem cost to zero and is used up before the gem check
                // below runs.
                _totalDiscountNeedGem = 0;
                Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount--;
            }
        }

        // The revive goes ahead only if the player's gem balance covers the discounted gem cost;
        // the nectar was already capped at the held amount in CalcReviveCost.
        if (_totalDiscountNeedGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem) {
            playerData.bgData.SpendNectar(_totalDiscountNeedNectar);
            playerData.basicData.UseGem(_totalDiscountNeedGem);

            // 즉시 전투 시작에 사용된 잼량을 보고한다(무료일 때도 그건 어쨌든 무료 잼이 들어간걸로 보고)
            FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalDiscountNeedGem);
            FiveRocksManager.instance.TrackNextBattleRightNowWithUsedGem(FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.SPECIAL_MISSION, _totalDiscountNeedGem);
            // Restores the troops from the saved snapshot; if the trojan horse has housing space,
            // its cached building is also marked rebuilt.
            playerData.troopData.LoadSnapshot();
            //Troop Home to House Load
            if (playerData.troopData.trojanHorseHousingSpace > 0) {
                BgTrojanHorse cachedTrojanHorse = playerData.bgData.cachedTrojanHorse;
                if (cachedTrojanHorse != null) {
                    cachedTrojanHorse.isRebuilt = true;
                }
            }

            //Hero Revive
            if (Main.instance.defenseMissionController.heroObjectsInHeroTemple != null) {
                for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++) {
                    // Heroes wake up and return to an undeployed state.
                    Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].sleepStartTime = 0;
                    Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].isDeployed = false;
                }
            }

            NetworkManager.instance.RequestActionLogMissionRevive(useRescurrectionItem, null);

            // Returning home clears the arguments and closes the mission controller.
            OnClickReturnHomeButton();
        }
        else {
            // With too few gems nothing is spent and the window stays open, with buttons already
            // re-enabled at the top.
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGem), 5f);
            return;
        }
    }

    private void CancelRevive(object arg) {
        SetTouchEnable(true);
    }

    public void SetTouchEnable(bool isEnable) {
        // Passing true includes inactive children, so hidden buttons are disabled or enabled as
        // well.
        UIImageButton[] imageButtons = GetComponentsInChildren<UIImageButton>(true);
        foreach (UIImageButton button in imageButtons) {
            button.isEnabled = isEnable;
        }
    }
}
