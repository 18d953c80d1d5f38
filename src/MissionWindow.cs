/*
 * Runs a mission window in one of two modes, chosen by the InitArguments passed to Init. In
 * process mode it shows a chapter map of mission buttons, lets the player page between chapters
 * and pick a mission to start. In result mode it shows the outcome of a finished mission: reward
 * and hero experience panels, the chapter unlock animation, and return and revive buttons. Chapter
 * map objects are built lazily from prefab paths and cached in chapterGos, so every chapter access
 * goes through GetChapterGo with a zero-based index while chapter numbers elsewhere are 1-based.
 * Starting a mission flows from OnClickActivateMissionButton through the hero preparation callback
 * into PlayMission. PlayMission either leaves build mode for a battle or, for spend missions,
 * calls Init again in result mode. Reviving computes costs in CalculateReviveCost, hands them to a
 * NextBattleWindow, and spends them in OnReviveAndReturnHome.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Hero;
using Player.Mission;
using Player.Troop;

/// <summary>
/// State carried between calls: the selected mission button, the chapter numbers used by the result
/// animations, the finished mission id, and the revive costs. Init resets the selection and chapter
/// numbers on every valid call, so a reused window starts clean.
/// </summary>
public class MissionWindow : BaseWindow
{
    #region Public Nested Classes
    /// <summary>
    /// PROCESS selects the chapter browsing layout and RESULT the post-mission layout. The stored
    /// value also makes DoneAnimationCallback ignore animation callbacks while browsing.
    /// </summary>
    public enum WindowType
    {
        PROCESS,
        RESULT
    }

    /// <summary>
    /// Only windowType is read in PROCESS mode; the other three fields are consumed by
    /// InitMissionResultWindow. The spend branch of PlayMission builds one of these itself to
    /// switch the open window into result mode.
    /// </summary>
    public struct InitArguments
    {
        public WindowType windowType;
        public string doneMissionId;
        public bool isMissionSuccess;
        /// <summary>
        /// Iterated with foreach by both result animations, so a null list throws there. An empty
        /// list leaves every reward label at "0" and hides the gem row.
        /// </summary>
        public List<MissionReward> receivedRewardListForMissision;
    }
    #endregion

    #region Public Variables
    /// <summary>
    /// The mission button the player last selected. It is set only in OnClickMissionButton and
    /// cleared by Init. Close reads it to uncheck the button, and both OnClickActivateMissionButton
    /// and the spend branch of PlayMission use its missionId.
    /// </summary>
    public MissionButton curMissionButton
    {
        get;
        private set;
    }
    /// <summary>
    /// Read by GetChapterGo with a zero-based chapter index, so entry 0 is the prefab path for
    /// chapter 1. A list shorter than the requested index makes the indexer throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public List<string> chapterPathList;  // should be 9. (size equal to MAX_CHAPTER)
    /// <summary>
    /// Cache of instantiated chapter maps, filled on first request by GetChapterGo and never
    /// destroyed here; Close only deactivates them. Its length of nine is also the upper bound that
    /// callers check with Count() before asking for a chapter.
    /// </summary>
    private GameObject[] chapterGos = new GameObject[MAX_CHAPTER];
    public Transform parentTransform;
    public GameObject returnButtonGo;
    public GameObject reviveButtonGo;
    public GameObject missionStartButtonGo;
    public GameObject missionDescGo;
    public GameObject missionDescLockedGo;
    /// <summary>
    /// starsGo must have at least three children. InitMissionWindowUiGos hides children 0 to 2, and
    /// MissionSuccessAnimation lights the first starCountForUi of them.
    /// </summary>
    public GameObject starGo;
    public GameObject starsGo;
    public GameObject missionChapterFrameGo;
    public GameObject missionProcessFrameGo;
    public GameObject missionResultFrameGo;
    public GameObject missionSuccessFrameGo;
    public GameObject missionFailedFrameGo;
    /// <summary>
    /// rewardGo and requriedResourceGo are toggled against each other by UpdateMissionDescription.
    /// Attack and defense missions show rewards; spend missions show the gold and nectar cost.
    /// </summary>
    public GameObject rewardGo;
    public GameObject requriedResourceGo;
    /// <summary>
    /// Moved onto the next available mission's button during the success animation. It stays hidden
    /// until UnlockAnimationCallback reveals it.
    /// </summary>
    public GameObject unlockEffectGo;
    /// <summary>
    /// Shown over the revive button while the tutorial is incomplete, next to the frozen scale
    /// pulse.
    /// </summary>
    public GameObject lockSpriteGo;
    /// <summary>
    /// Both chapter paging buttons are hidden by ActivateChapter at the ends of the chapter range,
    /// so the player cannot page past chapter 1 or chapter 9.
    /// </summary>
    public UIImageButton nextChapterButton;
    public UIImageButton prevChapterButton;
    public UILabel activateMissionButtonLabel;
    public UILabel missionDescTitleLabel;
    public UILabel missionDescLabel;
    public UILabel goldRewardLabel;
    public UILabel nectarRewardLabel;
    public UILabel expRewardLabel;
    public UILabel gemRewardLabel;
    public GameObject gemRewardGo;
    /// <summary>
    /// The array length caps how many deployed heroes are shown after a successful mission. Slot i
    /// shows the i-th hero id in the experience dictionary, and unused slots are deactivated.
    /// </summary>
    public AttackResultHeroComponent[] resultHeroComponentsForSuccess;
    public GameObject plunderedGemGoForSuccess;
    public UILabel plunderedGemLabelForSuccess;
    public UILabel plunderedGoldLabelForSuccess;
    public UILabel plunderedNectarLabelForSuccess;
    /// <summary>
    /// The same per-hero slots for a failed mission, filled with the same before and after values
    /// as the success slots.
    /// </summary>
    public AttackResultHeroComponent[] resultHeroComponentsForFailed;
    public GameObject plunderedGemGoForFailed;
    public UILabel plunderedGemLabelForFailed;
    public UILabel plunderedGoldLabelForFailed;
    public UILabel plunderedNectarLabelForFailed;
    public UILabel requiredGoldLabel;
    public UILabel requiredNectarLabel;
    #endregion

    #region Private Variables
    /// <summary>
    /// Previous selection, kept only so OnClickMissionButton can deselect it when another button is
    /// picked.
    /// </summary>
    private MissionButton _oldMissionButton;
    /// <summary>
    /// Chapter of the mission just finished, set in MissionSuccessAnimation. It is the chapter that
    /// slides out when TransitionAnimationCallback runs.
    /// </summary>
    private int _prevChapterNumber;
    /// <summary>
    /// Chapter of the next available mission, or 1 when there is none. When it exceeds
    /// _prevChapterNumber, the result screen slides to this chapter.
    /// </summary>
    private int _nextChapterNumber;
    /// <summary>
    /// Chapter currently shown in process mode, kept between MIN_CHAPTER and MAX_CHAPTER by the
    /// paging coroutines.
    /// </summary>
    private int _curChapterNumber;
    /// <summary>
    /// True only when the next available mission lies in a later chapter than the finished one. It
    /// makes DoneAnimationCallback run the slide transition before the unlock effect.
    /// </summary>
    private bool _isChapterTransitioned;
    private bool _isMissionSucceeded;

    /// <summary>
    /// Chapter bounds used to hide the paging buttons. Chapter numbers are 1-based, and chapter N
    /// lives at index N - 1 in chapterGos and chapterPathList.
    /// </summary>
    private const int MIN_CHAPTER = 1;
    private const int MAX_CHAPTER = 9;

    /// <summary>
    /// Table row of the mission being launched, set by PlayMission. The battle coroutines read it
    /// later, so it must be assigned before they run.
    /// </summary>
    private MissionInfoTable _missionTable;
    private WindowType _windowType;


    /// <summary>
    /// Full revive costs before discounts, rebuilt from zero by CalculateReviveCost on each revive
    /// click.
    /// </summary>
    private int _totalGemToRevive;
    private int _totalNectarToRevive;
    /// <summary>
    /// Discounted revive costs shown in NextBattleWindow and actually charged by
    /// OnReviveAndReturnHome. The gem value may also absorb nectar the player cannot afford.
    /// </summary>
    private int _totalDiscountGem;
    private int _totalDiscountNectar;
    /// <summary>
    /// Id of the mission whose result is being shown. The result animations and the revive path use
    /// it to look up the mission type and chapter.
    /// </summary>
    private string _doneMissionId;
    #endregion

    /// <summary>
    /// Entry point for both modes; PlayMission also calls it again to switch an open window into
    /// result mode. Selection and chapter counters are reset and every frame hidden before the
    /// mode-specific setup. This way leftovers from the previous mode never stay visible.
    /// </summary>
    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        // Parses as (windowInitArg is InitArguments) == false. A null or foreign argument
        // therefore returns after base.Init, leaving this window's previous state untouched.
        if (windowInitArg is InitArguments == false)
            return;

        _oldMissionButton = null;
        curMissionButton = null;
        _prevChapterNumber = 0;
        _nextChapterNumber = 0;
        _curChapterNumber = 0;

        InitMissionWindowUiGos();

        InitArguments arguments = (InitArguments)windowInitArg;

        _windowType = arguments.windowType;

        switch (_windowType)
        {
            case WindowType.PROCESS:
                InitMissionProcessWindow();
                break;
            case WindowType.RESULT:
                InitMissionResultWindow(arguments);
                break;
        }
    }

    /// <summary>
    /// Hides chapter maps rather than destroying them, so the next Init reuses the cached
    /// instances. Unchecking the current button keeps it from opening highlighted next time; the
    /// reference itself remains until Init clears it.
    /// </summary>
    public override void Close()
    {
        base.Close();
        foreach (GameObject chaptergo in chapterGos)
        {
            if (chaptergo != null)
                chaptergo.SetActive(false);
        }

        missionDescGo.SetActive(false);
        missionDescLockedGo.SetActive(false);


        if (curMissionButton != null)
        {
            // Assumes every mission button carries a UICheckbox; without one, GetComponent returns
            // null and the next line throws.
            UICheckbox curMissionUICheckbox = curMissionButton.gameObject.GetComponent<UICheckbox>();
            curMissionUICheckbox.isChecked = false;
            curMissionButton.selectedRingGo.SetActive(false);
        }
    }

    /// <summary>
    /// Common reset used by Init before either mode: every frame, description panel, star and
    /// result button is turned off so each mode only turns on what it needs.
    /// </summary>
    private void InitMissionWindowUiGos()
    {
        missionChapterFrameGo.SetActive(false);
        missionProcessFrameGo.SetActive(false);
        missionResultFrameGo.SetActive(false);
        missionSuccessFrameGo.SetActive(false);
        missionFailedFrameGo.SetActive(false);

        missionDescGo.SetActive(false);
        missionDescLockedGo.SetActive(false);

        starGo.SetActive(false);

        returnButtonGo.SetActive(false);
        reviveButtonGo.SetActive(false);

        // Requires starsGo to have at least three children, since GetChild throws for a missing
        // index.
        for (int i = 0; i < 3; ++i)
            starsGo.transform.GetChild(i).gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the map on the chapter holding the next playable mission. For example, a next mission
    /// in chapter 3 sets _curChapterNumber to 3 and uses chapter object index 2. It then triggers
    /// that chapter's Animator and runs ActivateChapter to wire up its buttons.
    /// </summary>
    private void InitMissionProcessWindow()
    {
        missionChapterFrameGo.SetActive(true);
        missionProcessFrameGo.SetActive(true);
        unlockEffectGo.SetActive(false);

        MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

        Dictionary<string, MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables;

        _curChapterNumber = 1;
        // Open on the chapter of the next playable mission, or chapter 1 when there is none. If
        // nextAvailableMissionId is not in the table, the dictionary lookup throws.
        if (!string.IsNullOrEmpty(missionData.nextAvailableMissionId))
            _curChapterNumber = missionInfoTables[missionData.nextAvailableMissionId].chapter;
        // A chapter above nine ends setup with the frames visible but no chapter map shown. A
        // chapter value below 1 is not caught here and makes GetChapterGo index out of range.
        if (_curChapterNumber > chapterGos.Count())
            return;
        GetChapterGo(_curChapterNumber - 1).SetActive(true);
        // Each chapter prefab is expected to have an Animator at its root with an "Active"
        // trigger; a missing Animator throws here.
        GetChapterGo(_curChapterNumber - 1).GetComponent<Animator>().SetTrigger("Active");

        ActivateChapter(_curChapterNumber);
    }

    /// <summary>
    /// The window cannot be closed by the user in this mode, and the device back button is routed
    /// to OnClickReturnButton, so leaving always goes through the game-mode-specific exit. The
    /// chapter numbers and transition flag are reset before the animation runs so
    /// DoneAnimationCallback only sees values from this result.
    /// </summary>
    private void InitMissionResultWindow(InitArguments arguments)
    {
        enableCloseByUser = false;

        Main.instance.backButtonAction = OnClickReturnButton;

        missionChapterFrameGo.SetActive(true);
        missionResultFrameGo.SetActive(true);

        _isMissionSucceeded = arguments.isMissionSuccess;
        _doneMissionId = arguments.doneMissionId;
        List<MissionReward> receivedRewardList = arguments.receivedRewardListForMissision;

        _prevChapterNumber = 0;
        _nextChapterNumber = 0;
        _isChapterTransitioned = false;

        if (_isMissionSucceeded)
        {
            MissionSuccessAnimation(receivedRewardList);
        }
        else
        {
            MissionFailedAnimation(receivedRewardList);
        }

        // Tracking runs for both outcomes even when a result animation returns early, because
        // those early returns only leave the animation method.
        FiveRocksManager.instance.TrackAttackResult(FiveRocksManager.PARAM_ATTACK_TYPE.MISSION, _isMissionSucceeded);
    }

    /// <summary>
    /// Revive cost rules. Each dead troop that is neither external nor donated adds its train
    /// nectar and train time. The summed time is converted to gems once. Each sleeping hero adds
    /// the gem price of its full cool time. Gems are then discounted twice, by the config rate and
    /// by any instant-attack discount event, and nectar once. If the discounted nectar exceeds the
    /// player's stock, the shortfall moves to gems. For example, 500 nectar owed with 300 held
    /// leaves 300 nectar and adds the gem price of 200 nectar.
    /// </summary>
    private void CalculateReviveCost()
    {
        _totalGemToRevive = 0;
        _totalNectarToRevive = 0;

        long totalTroopTime = 0;
        List<TroopObject> lastBattleDeadTroopObjectList = null;
        List<HeroObject> lastBattleHeroObjectList = null;

        // Only attack and defense missions supply the two lists. For an unknown id or any other
        // mission type both stay null, and the foreach loops below throw NullReferenceException.
        if (MissionTable.instance.missionInfoTables.ContainsKey(_doneMissionId))
        {
            if (MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.ATTACK)
            {
                AttackController attackController = Main.instance.attackController;

                lastBattleDeadTroopObjectList = attackController.deadTroopObjects;
                lastBattleHeroObjectList = attackController.heroObjectsInHeroTemple;
            }
            else if (MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.DEFENSE)
            {
                DefenseMissionController defenseMissionController = Main.instance.defenseMissionController;

                lastBattleDeadTroopObjectList = defenseMissionController.deadTroopObjects;
                lastBattleHeroObjectList = defenseMissionController.heroObjectsInHeroTemple;
            }
        }

        // External and donated troops are skipped, so only the player's own trained troops are
        // charged.
        foreach (TroopObject troopObject in lastBattleDeadTroopObjectList)
        {
            if (troopObject.isExternal == true)
                continue;
            if (troopObject.isDonationTroop == true)
                continue;

            _totalNectarToRevive += troopObject.troopProductTable.trainNectar;
            totalTroopTime += troopObject.troopProductTable.trainTime;
        }

        // Time is summed first and converted once, so the gem price reflects total training time
        // rather than a per-troop conversion.
        _totalGemToRevive += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(totalTroopTime);

        foreach (HeroObject heroObject in lastBattleHeroObjectList)
        {
            // A nonzero sleepStartTime marks a hero as resting. Each such hero is charged for its
            // whole coolTime, however much of the rest has already passed.
            if (heroObject.sleepStartTime > 0)
            {
                _totalGemToRevive += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(heroObject.heroProductTable.coolTime);
            }
        }

        // The gem discount is applied twice in a row: first by nextBattleGemDiscountRate, then on
        // that result by the active DISCOUNT_INSTANTATTACK event rate. Nectar only gets the config
        // rate.
        _totalDiscountGem = EventManager.instance.CalcDiscountedValue(_totalGemToRevive, ConfigDataTable.instance.nextBattleGemDiscountRate);
        _totalDiscountNectar = EventManager.instance.CalcDiscountedValue(_totalNectarToRevive, ConfigDataTable.instance.nextBattleNectarDiscountRate);

        EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK, null);
        _totalDiscountGem = EventManager.instance.CalcDiscountedValue(_totalDiscountGem, appliedEvent.rate);

        // Caps the nectar charge at what the player holds and converts the rest to gems. This
        // guarantees that SpendNectar in OnReviveAndReturnHome never asks for more nectar than the
        // player has at calculation time.
        if (_totalDiscountNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
        {
            int insufficientNectar = _totalDiscountNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            _totalDiscountNectar -= insufficientNectar;
            _totalDiscountGem += Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(insufficientNectar, NguiController.CostType.NECTAR);
        }
    }

    /// <summary>
    /// Fills the description panel for a selected mission. A locked mission shows only the locked
    /// panel. Otherwise the button label and visible blocks depend on mission type, reward labels
    /// come from the player's progress info, and the start button is shown for incomplete missions
    /// or repeatable completed ones.
    /// </summary>
    private void UpdateMissionDescription(MissionButton curMission)
    {
        MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

        // Progress info is fetched before the table check below, so what happens for an id missing
        // from MissionData depends on GetMissionProgressInfo.
        MissionProgressInfo missionProgressInfo = missionData.GetMissionProgressInfo(curMission.missionId);
        string missionId = curMission.missionId;

        if (missionProgressInfo.isLocked)
        {
            missionDescLockedGo.SetActive(true);
            missionDescGo.SetActive(false);
            return;
        }
        else
        {
            missionDescLockedGo.SetActive(false);
            missionDescGo.SetActive(true);
        }

        Dictionary<string, MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables;

        MissionInfoTable table = null;

        // An id missing from the table returns here after the description panel was already turned
        // on. The panel then keeps whatever text it showed last.
        if (MissionTable.instance.missionInfoTables.ContainsKey(curMission.missionId))
        {
            table = missionInfoTables[curMission.missionId];
        }
        else
        {
            return;
        }
        // mission process type: attack / defense / spend

        switch (table.missionType)
        {
            // Attack and defense share the same start label and reward block. Any type not listed,
            // such as PANRESCUE, leaves the label and both blocks as they were.
            case MissionType.ATTACK:
                activateMissionButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MissionWindow_AttackMissionStart);
                rewardGo.SetActive(true);
                requriedResourceGo.SetActive(false);
                break;
            case MissionType.DEFENSE:
                activateMissionButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MissionWindow_AttackMissionStart);
                rewardGo.SetActive(true);
                requriedResourceGo.SetActive(false);
                break;
            case MissionType.SPEND:
                activateMissionButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MissionWindow_SpendMissionStart);
                rewardGo.SetActive(false);
                requriedResourceGo.SetActive(true);

                requiredGoldLabel.text = missionInfoTables[missionId].goldRequired.ToString();
                requiredNectarLabel.text = missionInfoTables[missionId].nectarRequired.ToString();
                break;
        }
        missionDescTitleLabel.text = missionInfoTables[missionId].missionTitle;

        // Whether the gem row appears depends on the table's gemReward, while the number in it
        // comes from the progress reward list below.
        if (missionInfoTables[missionId].gemReward > 0)
        {
            gemRewardGo.SetActive(true);
        }
        else
        {
            gemRewardGo.SetActive(false);
        }

        // Labels are zeroed first so any reward type missing from the list shows 0. If the list
        // holds the same type twice, the last entry wins. HERO_EXP fills the experience label
        // here, unlike the result screens that ignore it.
        goldRewardLabel.text = "0";
        nectarRewardLabel.text = "0";
        gemRewardLabel.text = "0";
        expRewardLabel.text = "0";
        foreach (MissionReward missionReward in missionProgressInfo.rewardList)
        {
            switch (missionReward.type)
            {
                case MissionRewardType.GOLD:
                    goldRewardLabel.text = missionReward.count.ToString();
                    break;
                case MissionRewardType.NECTAR:
                    nectarRewardLabel.text = missionReward.count.ToString();
                    break;
                case MissionRewardType.GEM:
                    gemRewardLabel.text = missionReward.count.ToString();
                    break;
                case MissionRewardType.HERO_EXP:
                    expRewardLabel.text = missionReward.count.ToString();
                    break;
            }
        }
            

        // The two conditions are complements, so exactly one branch runs. Completed missions show
        // the after-text and keep the start button only when the table marks them repeatable.
        if (!missionProgressInfo.isComplete)
        {
            missionStartButtonGo.SetActive(true);
            missionDescLabel.text = missionInfoTables[missionId].descBefore;
        }
        else if (missionProgressInfo.isComplete)
        {
            missionStartButtonGo.SetActive(missionInfoTables[missionId].isRepeat);
            missionDescLabel.text = missionInfoTables[missionId].descAfter;
        }
    }

    /// <summary>
    /// Returns the chapter map for zero-based index ci, instantiating it on first use; chapter 3,
    /// for example, is index 2. A new instance is parented under parentTransform, given unit scale
    /// and a fixed local z of -8, and has every CallbackInterval (inactive ones included) pointed
    /// at this window. It returns null when the prefab fails to load or instantiate. Callers
    /// dereference the result directly, so such a failure surfaces as an exception there.
    /// </summary>
    private GameObject GetChapterGo(int ci)
    {
        if (chapterGos[ci] == null)
        {
            string chapterPath = chapterPathList[ci];

            GameObject chapterPrefab = ResourceManager.instance.LoadResource<GameObject>(chapterPath);

            if (!chapterPrefab)
                return null;

            chapterGos[ci] = Instantiate(chapterPrefab) as GameObject;
            if (chapterGos[ci] == null)
                return null;

            chapterGos[ci].name = chapterPrefab.name;
            chapterGos[ci].transform.parent = parentTransform;

            chapterGos[ci].transform.localScale = Vector3.one;
            chapterGos[ci].transform.localPosition = new Vector3(0, 0, -8);

            CallbackInterval[] callbackIntervalList = chapterGos[ci].GetComponentsInChildren<CallbackInterval>(true);
            foreach (CallbackInterval callback in callbackIntervalList)
            {
                callback.target = gameObject;
            }

            return chapterGos[ci];
        }

        return chapterGos[ci];
    }

    /// <summary>
    /// Shows one chapter in process mode. It sets the paging buttons for the chapter's position and
    /// makes every mission button clickable again after result mode may have cleared its handler.
    /// It re-initialises each button and highlights only the next available mission. The previously
    /// shown chapter is not deactivated here.
    /// </summary>
    private void ActivateChapter(int targetChapter)
    {
        if (targetChapter == MIN_CHAPTER)
            prevChapterButton.gameObject.SetActive(false);
        else
            prevChapterButton.gameObject.SetActive(true);

        if (targetChapter == MAX_CHAPTER)
            nextChapterButton.gameObject.SetActive(false);
        else
            nextChapterButton.gameObject.SetActive(true);

        MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

        GetChapterGo(targetChapter - 1).SetActive(true);

        List<MissionButton> missionButtonList = GetChapterGo(targetChapter - 1).transform.gameObject.GetComponentsInChildren<MissionButton>(true).ToList();
        // Orders buttons by missionId with string CompareTo, which is culture-sensitive. Here the
        // order only affects the sequence in which buttons are set up.
        missionButtonList.Sort(delegate(MissionButton cmp1, MissionButton cmp2)
        {
            return cmp1.missionId.CompareTo(cmp2.missionId);
        });
        
        foreach (var missionButton in missionButtonList)
        {
            missionButton.gameObject.SetActive(true);

            UIButtonMessage eventHandler = missionButton.gameObject.GetComponent<UIButtonMessage>();
            // The click message is sent to the button's own object, not to this window. The result
            // screens clear target and functionName, which is why both are restored here on every
            // activation.
            eventHandler.target = missionButton.gameObject;
            eventHandler.functionName = "OnClickMissionButton";

            missionButton.Init();

            // Once the guide data is complete, guide visibility is forced off on each pass. That
            // lets the highlight condition below become true.
            if (Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete)
            {
                Main.instance.guideSubController.isGuideVisible = false;
            }

            // The highlight needs a finished tutorial, no visible guide, and a matching id. During
            // the tutorial no button in the chapter shows the effect or the arrow.
            bool isMostProceededGo = Main.instance.myPlayerDataManager.isTutorialComplete
                                     && !Main.instance.guideSubController.isGuideVisible
                                     && missionButton.missionId == missionData.nextAvailableMissionId;

            missionButton.mostProceededEffectGo.SetActive(isMostProceededGo);
            missionButton.mostProceededArrowGo.SetActive(isMostProceededGo);
        }
    }

    /// <summary>
    /// Goes through GetChapterGo, so asking to hide a chapter that was never shown instantiates it
    /// first.
    /// </summary>
    private void DeactivateChapter(int targetChapter)
    {
        var chapterGo = GetChapterGo(targetChapter - 1);

        chapterGo.gameObject.SetActive(false);
    }

    /// <summary>
    /// Prepares the success screen. The finished mission's chapter is shown with every button
    /// inert, the finished button is switched to its animation state, and the earned stars are lit.
    /// When the next mission lies in a later chapter, that chapter is prepared off-screen and the
    /// transition flag is set. The next mission's button is temporarily drawn locked so
    /// UnlockAnimationCallback can reveal it. Hero experience slots and reward labels are filled
    /// last, and spend missions are logged.
    /// </summary>
    private void MissionSuccessAnimation(List<MissionReward> missionRewardList)
    {
        missionSuccessFrameGo.SetActive(true);

        starGo.SetActive(true);
        unlockEffectGo.SetActive(false);

        MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        // With no next mission, chapter 1 is used. Otherwise the chapter comes from the next
        // mission's table row; for example, a next mission in chapter 4 after finishing one in
        // chapter 3 triggers the transition below.
        _nextChapterNumber = 1;
        if (string.IsNullOrEmpty(missionData.nextAvailableMissionId))
        {
            _nextChapterNumber = 1;
        }
        else
        {
            _nextChapterNumber = MissionTable.instance.missionInfoTables[missionData.nextAvailableMissionId].chapter;
        }

        // An out-of-range next chapter returns before any button, hero or reward panel is filled,
        // so the result frame shows its default contents.
        if (_nextChapterNumber > chapterGos.Count())
            return;

        // The finished mission must be in the table; an unknown _doneMissionId throws
        // KeyNotFoundException here.
        _prevChapterNumber = MissionTable.instance.missionInfoTables[_doneMissionId].chapter;

        var prevMissionInfoTableList = (from missionInfoTable in MissionTable.instance.missionInfoTables
                                        where missionInfoTable.Value.chapter == _prevChapterNumber
                                        select missionInfoTable.Value).ToList();
        // Table rows and buttons are both sorted by id so they can be paired by position below. If
        // the chapter holds table rows A, B and C, index 1 pairs row B with the second button in
        // sorted order.
        prevMissionInfoTableList.Sort(delegate(MissionInfoTable cmp1, MissionInfoTable cmp2)
        {
            return cmp1.id.CompareTo(cmp2.id);
        });

        GetChapterGo(_prevChapterNumber - 1).SetActive(true);
        GetChapterGo(_prevChapterNumber - 1).GetComponent<Animator>().SetTrigger("Active");

        List<MissionButton> prevMissionButtonList = GetChapterGo(_prevChapterNumber - 1).GetComponentsInChildren<MissionButton>(true).ToList();
        prevMissionButtonList.Sort(delegate(MissionButton cmp1, MissionButton cmp2)
        {
            return cmp1.missionId.CompareTo(cmp2.missionId);
        });
        // Pairing assumes the chapter prefab has at least as many MissionButtons as the table has
        // rows for that chapter. A missing button makes the list indexer throw
        // ArgumentOutOfRangeException.
        var index = 0;
        foreach (var prevMissionInfoTable in prevMissionInfoTableList)
        {
            prevMissionButtonList[index].Init();
            prevMissionButtonList[index].mostProceededEffectGo.SetActive(false);
            prevMissionButtonList[index].mostProceededArrowGo.SetActive(false);
                
            UIButtonMessage eventHandler = prevMissionButtonList[index].GetComponent<UIButtonMessage>();
            // Clearing the handler makes every button inert on the result screen. ActivateChapter
            // restores it when the map is browsed again.
            eventHandler.target = null;
            eventHandler.functionName = null;

            // The finished mission's button drops its lock, open and done looks and shows its
            // animation state and star holder instead.
            if (prevMissionInfoTable.id == _doneMissionId)
            {
                prevMissionButtonList[index].animationStateGo.SetActive(true);
                prevMissionButtonList[index].lockStateGo.SetActive(false);
                prevMissionButtonList[index].openStateGo.SetActive(false);
                prevMissionButtonList[index].doneStateGo.SetActive(false);
                prevMissionButtonList[index].starPresentGo.SetActive(true);


                if (missionData.IsMissionProgressInfoExist(_doneMissionId))
                {
                    MissionProgressInfo missionProgressInfo = missionData.GetMissionProgressInfo(_doneMissionId);
                    // Lights starCountForUi stars both on the button and on the window's own star
                    // row. Both need at least that many children, so a count above three exceeds
                    // the three stars the window resets.
                    for (var i = 0; i < missionProgressInfo.starCountForUi; ++i)
                    {
                        prevMissionButtonList[index].starsGo.transform.GetChild(i).gameObject.SetActive(true);
                        starsGo.transform.GetChild(i).gameObject.SetActive(true);
                    }
                }
            }

            // When the next mission is in this same chapter, the unlock effect is placed over its
            // button. The loop over the next chapter below overwrites this position when the next
            // mission is there instead.
            if (prevMissionInfoTable.id == missionData.nextAvailableMissionId)
            {
                unlockEffectGo.transform.localPosition = prevMissionButtonList[index].transform.localPosition;
            }

            ++index;
        }

        // A later next chapter means the result screen must slide to it. With equal chapters, or a
        // next chapter of 1 because no mission remains, the flag stays false and only the unlock
        // effect plays.
        if (_prevChapterNumber < _nextChapterNumber)
        {
            _isChapterTransitioned = true;

            var nextMissionInfoTableList = (from missionInfoTable in MissionTable.instance.missionInfoTables
                                            where missionInfoTable.Value.chapter == _nextChapterNumber
                                            select missionInfoTable.Value).ToList();
            nextMissionInfoTableList.Sort(delegate(MissionInfoTable cmp1, MissionInfoTable cmp2)
            {
                return cmp1.id.CompareTo(cmp2.id);
            });

            GetChapterGo(_nextChapterNumber - 1).SetActive(true);
            // The next chapter is made active but given the "Deactive" trigger.
            // TransitionAnimationCallback later sends "FromRight" to bring it on screen.
            GetChapterGo(_nextChapterNumber - 1).GetComponent<Animator>().SetTrigger("Deactive");

            List<MissionButton> nextMissionButtonList = GetChapterGo(_nextChapterNumber - 1).GetComponentsInChildren<MissionButton>(true).ToList();
            if (nextMissionButtonList == null)
                return;

            nextMissionButtonList.Sort(delegate(MissionButton cmp1, MissionButton cmp2)
            {
                return cmp1.missionId.CompareTo(cmp2.missionId);
            });
            index = 0;
            foreach (var nextMissionInfoTable in nextMissionInfoTableList)
            {
                // Buttons in the next chapter are re-initialised and made inert like those in the
                // finished chapter, with positional pairing of sorted rows and buttons.
                nextMissionButtonList[index].Init();
                nextMissionButtonList[index].mostProceededEffectGo.SetActive(false);
                nextMissionButtonList[index].mostProceededArrowGo.SetActive(false);
                
                if (nextMissionInfoTable.id == missionData.nextAvailableMissionId)
                {
                    unlockEffectGo.transform.localPosition = nextMissionButtonList[index].transform.localPosition;
                }

                UIButtonMessage eventHandler = nextMissionButtonList[index].GetComponent<UIButtonMessage>();
                eventHandler.target = null;
                eventHandler.functionName = null;
                ++index;
            }
        }
        else
        {
            _isChapterTransitioned = false;
        }

        // The next mission's button is drawn as locked and the unlock effect hidden, so the later
        // unlock animation has a locked state to reveal. This applies only when the mission is
        // already unlocked and not yet complete; otherwise its normal look is kept.
        if (!string.IsNullOrEmpty(missionData.nextAvailableMissionId))
        {
            MissionProgressInfo nextMissionProgressInfo = missionData.GetMissionProgressInfo(missionData.nextAvailableMissionId);
            MissionButton nextMissionButton = GetMissionButtonByMissionId(missionData.nextAvailableMissionId);

            if (!nextMissionProgressInfo.isLocked && !nextMissionProgressInfo.isComplete)
            {
                unlockEffectGo.SetActive(false);
                nextMissionButton.lockStateGo.SetActive(true);
                nextMissionButton.openStateGo.SetActive(false);
                nextMissionButton.doneStateGo.SetActive(false);
            }
        }

        // Totals start at zero, and only entries in the received reward list can raise them.
        int playerTotalGem = 0;
        int playerTotalGoldEarn = 0;
        int playerTotalNectarEarn = 0;

        MissionInfoTable doneMissionInfoTable = MissionTable.instance.missionInfoTables[_doneMissionId];
        // For attack and defense alike, the gain shown per hero is the temple hero's exp minus the
        // value stored in deployedHeroObjectExp, and the summed gain feeds an average. For
        // example, gains of 100 and 201 plus one max-level hero with gain 0 sum to 301. Split over
        // the two heroes below max level, the float result 150.5 is truncated to 150. That average
        // is shown only for max-level heroes, whose own gain is shown as 0.
        if (doneMissionInfoTable.missionType == MissionType.ATTACK)
        {
            AttackController attackController = Main.instance.attackController;
            Dictionary<string, int> deployedHeroObjectExp = Main.instance.attackController.deployedHeroObjectExp;
            List<string> deployedHeroObjectIdList = attackController.deployedHeroObjectExp.Keys.ToList();

            int numOfMaxLevelHeroes = 0;
            int totalHeroExp = 0;

            for (int i = 0; i < resultHeroComponentsForSuccess.Count(); ++i)
            {
                // Only heroes that fit in the result slots are counted, but the divisor below uses
                // the full dictionary count minus this count.
                if (i < deployedHeroObjectIdList.Count)
                {
                    HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroObjectIdList[i]);

                    if (heroObject.isMaxLevel == true)
                        ++numOfMaxLevelHeroes;

                    int heroExpAfter = deployedHeroObjectExp[deployedHeroObjectIdList[i]];
                    foreach (var heroObjectInTemple in attackController.heroObjectsInHeroTemple)
                    {
                        if (heroObjectInTemple.id == deployedHeroObjectIdList[i])
                        {
                            int heroExpBefore = heroObjectInTemple.exp;
                            totalHeroExp = totalHeroExp + (heroExpBefore - heroExpAfter);
                        }
                    }
                }
            }

            int avgHeroExpGotOnMaxLevelHeroes = 0;
            if (deployedHeroObjectIdList.Count - numOfMaxLevelHeroes > 0)
                avgHeroExpGotOnMaxLevelHeroes = (int)(((float)totalHeroExp) / (deployedHeroObjectIdList.Count - numOfMaxLevelHeroes));

            for (int i = 0; i < resultHeroComponentsForSuccess.Count(); ++i)
            {
                if (i < deployedHeroObjectIdList.Count)
                {
                    HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroObjectIdList[i]);
                    int heroGradeBefore = heroObject.heroProductTable.grade;
                    int heroExpAfter = deployedHeroObjectExp[deployedHeroObjectIdList[i]];
                    int heroLevelAfter = HeroTable.instance.GetHeroLevelFromExp(heroGradeBefore, heroExpAfter);
                    int heroExpBefore = 0;
                    int heroLevelBefore = 0;

                    // A max-level hero shows the dictionary value as both before and after. Other
                    // heroes take their before values from the temple hero with the same id; if
                    // none matches, both stay 0.
                    if (heroObject.isMaxLevel == true)
                    {
                        heroExpBefore = heroExpAfter;
                        heroLevelBefore = HeroTable.instance.GetHeroLevelFromExp(heroGradeBefore, heroExpAfter);
                    }
                    else
                    {
                        foreach (var heroObjectInTemple in attackController.heroObjectsInHeroTemple)
                        {
                            if (heroObjectInTemple.id == deployedHeroObjectIdList[i])
                            {
                                heroExpBefore = heroObjectInTemple.exp;
                                heroLevelBefore = HeroTable.instance.GetHeroLevelFromExp(heroGradeBefore, heroExpBefore);
                            }
                        }
                    }

                    int avgHeroExpGot = heroObject.isMaxLevel == true ? avgHeroExpGotOnMaxLevelHeroes : 0;
                    int heroExpGot = heroObject.isMaxLevel == true ? 0 : heroExpBefore - heroExpAfter;

                    resultHeroComponentsForSuccess[i].gameObject.SetActive(true);
                    // Arguments go in the order dictionary-based level and exp, then temple-based
                    // level and exp, then average and own gain. The failed screen passes the same
                    // values in the same positions.
                    resultHeroComponentsForSuccess[i].Init(heroObject, heroLevelAfter, heroExpAfter, heroLevelBefore, heroExpBefore, avgHeroExpGot, heroExpGot);
                }
                else
                {
                    resultHeroComponentsForSuccess[i].gameObject.SetActive(false);
                }
            }
        }
        else if (doneMissionInfoTable.missionType == MissionType.DEFENSE)
        {
            DefenseMissionController defenseMissionController = Main.instance.defenseMissionController;
            Dictionary<string, int> deployedHeroObjectExp = Main.instance.defenseMissionController.deployedHeroObjectExp;
            List<string> deployedHeroObjectIdList = defenseMissionController.deployedHeroObjectExp.Keys.ToList();

            int numOfMaxLevelHeroes = 0;
            int totalHeroExp = 0;

            // Same calculation as the attack branch, reading the defense controller's dictionary
            // and temple heroes. The pre-battle and post-battle names here label the same
            // dictionary and temple values.
            for (int i = 0; i < resultHeroComponentsForSuccess.Count(); ++i)
            {
                if (i < deployedHeroObjectIdList.Count)
                {
                    HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroObjectIdList[i]);

                    if (heroObject.isMaxLevel == true)
                        ++numOfMaxLevelHeroes;

                    int heroExpPreBattle = deployedHeroObjectExp[deployedHeroObjectIdList[i]];
                    foreach (var heroObjectInTemple in defenseMissionController.heroObjectsInHeroTemple)
                    {
                        if (heroObjectInTemple.id == deployedHeroObjectIdList[i])
                        {
                            int heroExpPostBattle = heroObjectInTemple.exp;
                            totalHeroExp = totalHeroExp + (heroExpPostBattle - heroExpPreBattle);
                        }
                    }
                }
            }

            int avgHeroExpGotOnMaxLevelHeroes = 0;
            if (deployedHeroObjectIdList.Count - numOfMaxLevelHeroes > 0)
                avgHeroExpGotOnMaxLevelHeroes = (int)(((float)totalHeroExp) / (deployedHeroObjectIdList.Count - numOfMaxLevelHeroes));

            for (int i = 0; i < resultHeroComponentsForSuccess.Count(); ++i)
            {
                if (i < deployedHeroObjectIdList.Count)
                {
                    HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroObjectIdList[i]);
                    int heroGradeBefore = heroObject.heroProductTable.grade;
                    int heroExpAfter = deployedHeroObjectExp[deployedHeroObjectIdList[i]];
                    int heroLevelAfter = HeroTable.instance.GetHeroLevelFromExp(heroGradeBefore, heroExpAfter);
                    int heroExpBefore = 0;
                    int heroLevelBefore = 0;

                    if (heroObject.isMaxLevel == true)
                    {
                        heroExpBefore = heroExpAfter;
                        heroLevelBefore = HeroTable.instance.GetHeroLevelFromExp(heroGradeBefore, heroExpAfter);
                    }
                    else
                    {
                        foreach (var heroObjectInTemple in defenseMissionController.heroObjectsInHeroTemple)
                        {
                            if (heroObjectInTemple.id == deployedHeroObjectIdList[i])
                            {
                                heroExpBefore = heroObjectInTemple.exp;
                                heroLevelBefore = HeroTable.instance.GetHeroLevelFromExp(heroGradeBefore, heroExpBefore);
                            }
                        }
                    }

                    int avgHeroExpGot = heroObject.isMaxLevel == true ? avgHeroExpGotOnMaxLevelHeroes : 0;
                    int heroExpGot = heroObject.isMaxLevel == true ? 0 : heroExpBefore - heroExpAfter;

                    resultHeroComponentsForSuccess[i].gameObject.SetActive(true);
                    resultHeroComponentsForSuccess[i].Init(heroObject, heroLevelAfter, heroExpAfter, heroLevelBefore, heroExpBefore, avgHeroExpGot, heroExpGot);
                }
                else
                {
                    resultHeroComponentsForSuccess[i].gameObject.SetActive(false);
                }
            }
        }

        // Labels are set to "0" first and then overwritten by each matching reward, so the last
        // entry of a type wins. HERO_EXP entries are skipped because experience is shown per hero
        // above.
        plunderedGemLabelForSuccess.text = playerTotalGem.ToString();
        plunderedGoldLabelForSuccess.text = playerTotalGoldEarn.ToString();
        plunderedNectarLabelForSuccess.text = playerTotalNectarEarn.ToString();
        foreach (var missionReward in missionRewardList)
        {
            if (missionReward.type == MissionRewardType.GEM)
            {
                playerTotalGem = missionReward.count;
                plunderedGemLabelForSuccess.text = playerTotalGem.ToString();
            }
            else if (missionReward.type == MissionRewardType.GOLD)
            {
                playerTotalGoldEarn = missionReward.count;
                plunderedGoldLabelForSuccess.text = playerTotalGoldEarn.ToString();
            }
            else if (missionReward.type == MissionRewardType.NECTAR)
            {
                playerTotalNectarEarn = missionReward.count;
                plunderedNectarLabelForSuccess.text = playerTotalNectarEarn.ToString();
            }
            else if (missionReward.type == MissionRewardType.HERO_EXP)
            {
            }
        }
        // The gem row appears only when a gem reward above zero was received.
        plunderedGemGoForSuccess.SetActive(playerTotalGem > 0);

        // Only spend missions send the end-of-mission action log from this window.
        if (doneMissionInfoTable.missionType == MissionType.SPEND)
            NetworkManager.instance.RequestActionLogMission(_doneMissionId, playerTotalGoldEarn, playerTotalNectarEarn, playerTotalGem, false, null, null, false, 0, null, false, ActionLogType.MISSION_SPEND_END);
    }

    /// <summary>
    /// Prepares the failed screen. The return and revive buttons are shown right away, reward
    /// labels are filled, and per-hero experience is computed the same way as on the success
    /// screen. The finished mission's chapter is then shown with every button re-initialised and
    /// inert, and no unlock effect or star.
    /// </summary>
    private void MissionFailedAnimation(List<MissionReward> missionRewardList)
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

        missionFailedFrameGo.SetActive(true);

        returnButtonGo.SetActive(true);
        reviveButtonGo.SetActive(true);

        starGo.SetActive(false);

        int playerTotalGem = 0;
        int playerTotalGoldEarn = 0;
        int playerTotalNectarEarn = 0;

        plunderedGemLabelForFailed.text = playerTotalGem.ToString();
        plunderedGoldLabelForFailed.text = playerTotalGoldEarn.ToString();
        plunderedNectarLabelForFailed.text = playerTotalNectarEarn.ToString();
        // The same label rule as on success: zeros first, last matching reward wins, HERO_EXP
        // ignored.
        foreach (var missionReward in missionRewardList)
        {
            if (missionReward.type == MissionRewardType.GEM)
            {
                playerTotalGem = missionReward.count;
                plunderedGemLabelForFailed.text = playerTotalGem.ToString();
            }
            else if (missionReward.type == MissionRewardType.GOLD)
            {
                playerTotalGoldEarn = missionReward.count;
                plunderedGoldLabelForFailed.text = playerTotalGoldEarn.ToString();
            }
            else if (missionReward.type == MissionRewardType.NECTAR)
            {
                playerTotalNectarEarn = missionReward.count;
                plunderedNectarLabelForFailed.text = playerTotalNectarEarn.ToString();
            }
            else if (missionReward.type == MissionRewardType.HERO_EXP)
            {
            }
        }
        plunderedGemGoForFailed.SetActive(playerTotalGem > 0);

        MissionInfoTable doneMissionInfoTable = MissionTable.instance.missionInfoTables[_doneMissionId];
        if (doneMissionInfoTable.missionType == MissionType.ATTACK)
        {

            AttackController attackController = Main.instance.attackController;
            Dictionary<string, int> deployedHeroObjectExp = Main.instance.attackController.deployedHeroObjectExp;
            List<string> deployedHeroObjectIdList = attackController.deployedHeroObjectExp.Keys.ToList();

            int numOfMaxLevelHeroes = 0;
            int totalHeroExp = 0;

            // The first pass counts max-level heroes and sums the experience difference; the
            // second pass over the failed slots fills the display. The average applies only to
            // max-level heroes.
            for (int i = 0; i < resultHeroComponentsForSuccess.Count(); ++i)
            {
                if (i < deployedHeroObjectIdList.Count)
                {
                    HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroObjectIdList[i]);

                    if (heroObject.isMaxLevel == true)
                        ++numOfMaxLevelHeroes;

                    int heroExpBefore = deployedHeroObjectExp[deployedHeroObjectIdList[i]];
                    foreach (var heroObjectInTemple in attackController.heroObjectsInHeroTemple)
                    {
                        if (heroObjectInTemple.id == deployedHeroObjectIdList[i])
                        {
                            int heroExpAfter = heroObjectInTemple.exp;
                            totalHeroExp = totalHeroExp + (heroExpAfter - heroExpBefore);
                        }
                    }
                }
            }

            int avgHeroExpGotOnMaxLevelHeroes = 0;
            if (deployedHeroObjectIdList.Count - numOfMaxLevelHeroes > 0)
                avgHeroExpGotOnMaxLevelHeroes = (int)(((float)totalHeroExp) / (deployedHeroObjectIdList.Count - numOfMaxLevelHeroes));

            for (int i = 0; i < resultHeroComponentsForFailed.Count(); ++i)
            {
                if (i < deployedHeroObjectIdList.Count)
                {
                    HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroObjectIdList[i]);
                    int heroGrade = heroObject.heroProductTable.grade;
                    int heroExpBefore = deployedHeroObjectExp[deployedHeroObjectIdList[i]];
                    int heroLevelBefore = HeroTable.instance.GetHeroLevelFromExp(heroGrade, heroExpBefore);
                    int heroExpAfter = 0;
                    int heroLevelAfter = 0;

                    // A max-level hero shows the dictionary value on both sides. Others take the
                    // temple hero's exp as the after value, and if no id matches both after values
                    // stay 0.
                    if (heroObject.isMaxLevel == true)
                    {
                        heroExpAfter = heroExpBefore;
                        heroLevelAfter = HeroTable.instance.GetHeroLevelFromExp(heroGrade, heroExpBefore);
                    }
                    else
                    {
                        foreach (var heroObjectInTemple in attackController.heroObjectsInHeroTemple)
                        {
                            if (heroObjectInTemple.id == deployedHeroObjectIdList[i])
                            {
                                heroExpAfter = heroObjectInTemple.exp;
                                heroLevelAfter = HeroTable.instance.GetHeroLevelFromExp(heroGrade, heroExpAfter);
                            }
                        }
                    }

                    int avgHeroExpGot = heroObject.isMaxLevel == true ? avgHeroExpGotOnMaxLevelHeroes : 0;
                    int heroExpGot = heroObject.isMaxLevel == true ? 0 : heroExpAfter - heroExpBefore;

                    resultHeroComponentsForFailed[i].gameObject.SetActive(true);
                    resultHeroComponentsForFailed[i].Init(heroObject, heroLevelBefore, heroExpBefore, heroLevelAfter, heroExpAfter, avgHeroExpGot, heroExpGot);
                }
                else
                {
                    resultHeroComponentsForFailed[i].gameObject.SetActive(false);
                }
            }
        }
        else if (doneMissionInfoTable.missionType == MissionType.DEFENSE)
        {
            DefenseMissionController defenseMissionController = Main.instance.defenseMissionController;
            Dictionary<string, int> deployedHeroObjectExp = Main.instance.defenseMissionController.deployedHeroObjectExp;
            List<string> deployedHeroObjectIdList = defenseMissionController.deployedHeroObjectExp.Keys.ToList();

            int numOfMaxLevelHeroes = 0;
            int totalHeroExp = 0;

            for (int i = 0; i < resultHeroComponentsForSuccess.Count(); ++i)
            {
                if (i < deployedHeroObjectIdList.Count)
                {
                    HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroObjectIdList[i]);

                    if (heroObject.isMaxLevel == true)
                        ++numOfMaxLevelHeroes;

                    int heroExpBefore = deployedHeroObjectExp[deployedHeroObjectIdList[i]];
                    foreach (var heroObjectInTemple in defenseMissionController.heroObjectsInHeroTemple)
                    {
                        if (heroObjectInTemple.id == deployedHeroObjectIdList[i])
                        {
                            int heroExpAfter = heroObjectInTemple.exp;
                            totalHeroExp = totalHeroExp + (heroExpAfter - heroExpBefore);
                        }
                    }
                }
            }

            int avgHeroExpGotOnMaxLevelHeroes = 0;
            if (deployedHeroObjectIdList.Count - numOfMaxLevelHeroes > 0)
                avgHeroExpGotOnMaxLevelHeroes = (int)(((float)totalHeroExp) / (deployedHeroObjectIdList.Count - numOfMaxLevelHeroes));

            for (int i = 0; i < resultHeroComponentsForFailed.Count(); ++i)
            {
                if (i < deployedHeroObjectIdList.Count)
                {
                    HeroObject heroObject = heroData.GetHeroObjectByHeroID(deployedHeroObjectIdList[i]);
                    int heroGrade = heroObject.heroProductTable.grade;
                    int heroExpBefore = deployedHeroObjectExp[deployedHeroObjectIdList[i]];
                    int heroLevelBefore = HeroTable.instance.GetHeroLevelFromExp(heroGrade, heroExpBefore);
                    int heroExpAfter = 0;
                    int heroLevelAfter = 0;

                    if (heroObject.isMaxLevel == true)
                    {
                        heroExpAfter = heroExpBefore;
                        heroLevelAfter = HeroTable.instance.GetHeroLevelFromExp(heroGrade, heroExpBefore);
                    }
                    else
                    {
                        foreach (var heroObjectInTemple in defenseMissionController.heroObjectsInHeroTemple)
                        {
                            if (heroObjectInTemple.id == deployedHeroObjectIdList[i])
                            {
                                heroExpAfter = heroObjectInTemple.exp;
                                heroLevelAfter = HeroTable.instance.GetHeroLevelFromExp(heroGrade, heroExpAfter);
                            }
                        }
                    }

                    int avgHeroExpGot = heroObject.isMaxLevel == true ? avgHeroExpGotOnMaxLevelHeroes : 0;
                    int heroExpGot = heroObject.isMaxLevel == true ? 0 : heroExpAfter - heroExpBefore;

                    resultHeroComponentsForFailed[i].gameObject.SetActive(true);
                    resultHeroComponentsForFailed[i].Init(heroObject, heroLevelBefore, heroExpBefore, heroLevelAfter, heroExpAfter, avgHeroExpGot, heroExpGot);
                }
                else
                {
                    resultHeroComponentsForFailed[i].gameObject.SetActive(false);
                }
            }
        }

        // An out-of-range chapter returns after the hero and reward panels are filled, but before
        // any chapter is shown.
        int curChapterNumber = MissionTable.instance.missionInfoTables[_doneMissionId].chapter;
        if (curChapterNumber > chapterGos.Count())
            return;

        GetChapterGo(curChapterNumber - 1).SetActive(true);
        GetChapterGo(curChapterNumber - 1).GetComponent<Animator>().SetTrigger("Active");

        var curMissionInfoTableList = (from missionInfoTable in MissionTable.instance.missionInfoTables
                                       where missionInfoTable.Value.chapter == curChapterNumber
                                       select missionInfoTable.Value).ToList();
        curMissionInfoTableList.Sort(delegate(MissionInfoTable cmp1, MissionInfoTable cmp2)
        {
            return cmp1.id.CompareTo(cmp2.id);
        });
        
        List<MissionButton> curMissionButtonList = GetChapterGo(curChapterNumber - 1).GetComponentsInChildren<MissionButton>(true).ToList();
        curMissionButtonList.Sort(delegate(MissionButton cmp1, MissionButton cmp2)
        {
            return cmp1.missionId.CompareTo(cmp2.missionId);
        });
        // This loop variable shadows the curMissionButton property inside the loop, so the
        // selected-button property itself is not changed here.
        foreach (var curMissionButton in curMissionButtonList)
        {
            curMissionButton.Init();
            curMissionButton.mostProceededArrowGo.SetActive(false);
            curMissionButton.mostProceededEffectGo.SetActive(false);
            
            UIButtonMessage eventHandler = curMissionButton.GetComponent<UIButtonMessage>();
            eventHandler.target = null;
            eventHandler.functionName = null;
        }

        // As on success, only spend missions send the end-of-mission action log.
        if (doneMissionInfoTable.missionType == MissionType.SPEND)
            NetworkManager.instance.RequestActionLogMission(_doneMissionId, playerTotalGoldEarn, playerTotalNectarEarn, playerTotalGem, false, null, null, false, 0, null, false, ActionLogType.MISSION_SPEND_END);
    }

    /// <summary>
    /// Moves the selection to the given button and refreshes the description. It then moves the
    /// next-mission highlight: selecting the next available mission shows its effect without the
    /// arrow, and selecting any other mission shows the arrow on the next mission without the
    /// effect.
    /// </summary>
    public void OnClickMissionButton(MissionButton missionButton)
    {
        _oldMissionButton = curMissionButton;
        curMissionButton = missionButton;

        MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;

        if (_oldMissionButton != null)
        {
            _oldMissionButton.SetSelected(false);
        }

        if (curMissionButton != null)
        {
            curMissionButton.SetSelected(true);

            UpdateMissionDescription(curMissionButton);
        }

        // The selected button's missionId is read without a null check, so a null argument throws
        // here. If nextAvailableMissionId is not a key in the mission table,
        // GetMissionButtonByMissionId throws on its table lookup.
        MissionButton nextAvailableMissionButton = GetMissionButtonByMissionId(missionData.nextAvailableMissionId);
        if (curMissionButton.missionId == missionData.nextAvailableMissionId)
        {
            nextAvailableMissionButton.mostProceededEffectGo.SetActive(true);
            nextAvailableMissionButton.mostProceededArrowGo.SetActive(false);
        }
        else
        {
            nextAvailableMissionButton.mostProceededEffectGo.SetActive(false);
            nextAvailableMissionButton.mostProceededArrowGo.SetActive(true);
        }
    }

    /// <summary>
    /// Callback for SyncActionLogData in PlayMission; it is also called directly with null during
    /// the tutorial. The item argument is not used.
    /// </summary>
    private void OnClickActivateMissionAttack(JWWW.WWWItem item)
    {
        StartCoroutine(ActivateMissionAttackInterval());
    }

    /// <summary>
    /// Waits until the loading HUD coroutine finishes before leaving build mode. The player data
    /// snapshot it passes was serialized by PlayMission just before, so that assignment must happen
    /// first.
    /// </summary>
    private IEnumerator ActivateMissionAttackInterval()
    {
        yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
        param.Add("MISSION_INFO_TABLE", _missionTable);

        Main.instance.buildController.Exit(Main.GameModeType.ATTACK_MISSION, param);
    }

    private void OnClickActivateMissionDefense(JWWW.WWWItem item)
    {
        StartCoroutine(ActivateMissionDefenseInterval());
    }

    /// <summary>
    /// Defense counterpart of ActivateMissionAttackInterval, with the same loading wait and
    /// parameters but the DEFENSE_MISSION mode.
    /// </summary>
    private IEnumerator ActivateMissionDefenseInterval()
    {
        yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);
        param.Add("MISSION_INFO_TABLE", _missionTable);
        
        Main.instance.buildController.Exit(Main.GameModeType.DEFENSE_MISSION, param);
    }

    /// <summary>
    /// With nothing selected the click does nothing. An unprepared mission only shows a system
    /// message. Otherwise hero preparation runs with the mission id and later calls
    /// OnHeroPreparedForBattle.
    /// </summary>
    private void OnClickActivateMissionButton()
    {
        if (curMissionButton == null)
            return;

        if (IsPreparedForMission(curMissionButton.missionId) == false)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MissionWindow_CannotPlayMission), 5);
        }
        else
        {
            Main.instance.buildController.PrepareHeroForBattle(OnHeroPreparedForBattle, curMissionButton.missionId, null);
        }
    }

    /// <summary>
    /// The arg is expected to be the mission id handed to PrepareHeroForBattle. Any non-string
    /// value becomes null through the as cast, and PlayMission's ContainsKey then throws
    /// ArgumentNullException.
    /// </summary>
    private void OnHeroPreparedForBattle(object arg)
    {
        string currenetSelectedID = arg as string;
        PlayMission(currenetSelectedID);
    }

    /// <summary>
    /// Readiness rules: an unknown id is false, and defense and spend missions are always true. An
    /// attack mission is true when it has any preset hero, troop or trojan troop, or the player
    /// owns any troop, or any temple hero is not sleeping. Every other case, including PANRESCUE,
    /// is false. For example, an attack mission with no presets, no troops and two sleeping heroes
    /// returns false.
    /// </summary>
    private bool IsPreparedForMission(string missionId)
    {
        MissionInfoTable missionInfoTable = null;
        if (MissionTable.instance.missionInfoTables.ContainsKey(missionId))
        {
            missionInfoTable = MissionTable.instance.missionInfoTables[missionId];
        }
        else
        {
            return false;
        }

        if (missionInfoTable.missionType == MissionType.DEFENSE || missionInfoTable.missionType == MissionType.SPEND)
        {
            return true;
        }

        if (missionInfoTable.missionType == MissionType.ATTACK)
        {
            if (missionInfoTable.presetHeroList.Count > 0
                || missionInfoTable.presetTroopList.Count > 0
                || missionInfoTable.presetTrojanTroopList.Count > 0)
                return true;
        }

        if (missionInfoTable.missionType == MissionType.ATTACK)
        {
            if (Main.instance.myPlayerDataManager.playerData.troopData.troopObjectCount > 0)
                return true;

            List<HeroObject> heroObjectList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();
            if (heroObjectList.Count > 0)
            {
                bool isPreparedForBattle = false;
                foreach (var heroObject in heroObjectList)
                {
                    if (heroObject.state != HeroState.SLEEPING)
                    {
                        isPreparedForBattle = true;
                        break;
                    }
                }

                if (isPreparedForBattle == true)
                    return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Launches the mission whose id hero preparation returned. Attack and defense missions resume
    /// paused barracks, snapshot player data, sync action logs once the tutorial is done, and then
    /// leave for battle. Spend missions pay their cost at once and reopen this window in result
    /// mode.
    /// </summary>
    private void PlayMission(string missionId)
    {
        MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
        Dictionary<string, MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables;

        // _missionTable is replaced only for a known id. For an unknown id the switch below reads
        // the previous value, which is null on first use and then throws.
        if (MissionTable.instance.missionInfoTables.ContainsKey(missionId))
        {
            _missionTable = missionInfoTables[missionId];

            FiveRocksManager.instance.TrackMissionId(missionId);
        }

        switch (_missionTable.missionType)
        {
            case MissionType.ATTACK:
            {
                List<BgBarrack> bgBarrackList = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks;
                foreach (BgBarrack bgBarrack in bgBarrackList)
                {
                    // A barrack that is paused and not upgrading resumes from where it stopped.
                    // With a server time of 10000 and 120 elapsed, trainStartTime becomes 9880, so
                    // 120 of training is already counted.
                    if (bgBarrack.isBeingUpgraded == false && bgBarrack.isStoped)
                    {
                        bgBarrack.isStoped = false;
                        bgBarrack.trainStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - bgBarrack.stopTrainElapsedTime;
                    }
                }
                // Serialized after the barracks are resumed, so the snapshot handed to the battle
                // includes the restarted training.
                Main.instance.buildController.tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();

                // Once the tutorial is complete, pending action logs are synced before the battle
                // starts, and OnClickActivateMissionAttack runs as the sync callback. During the
                // tutorial the battle starts without syncing.
                if (Main.instance.myPlayerDataManager.isTutorialComplete)
                {
                    Main.instance.myPlayerDataManager.SyncActionLogData(OnClickActivateMissionAttack, true, false, true);
                }
                else
                {
                    OnClickActivateMissionAttack(null);
                }

                break;
            }
            case MissionType.DEFENSE:
            {
                List<BgBarrack> bgBarrackList = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks;
                foreach (BgBarrack bgBarrack in bgBarrackList)
                {
                    if (bgBarrack.isBeingUpgraded == false && bgBarrack.isStoped)
                    {
                        bgBarrack.isStoped = false;
                        bgBarrack.trainStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - bgBarrack.stopTrainElapsedTime;
                    }
                }
                Main.instance.buildController.tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();

                if (Main.instance.myPlayerDataManager.isTutorialComplete)
                {
                    Main.instance.myPlayerDataManager.SyncActionLogData(OnClickActivateMissionDefense, true, false, true);
                }
                else
                {
                    OnClickActivateMissionDefense(null);
                }
                break;
            }
                
            // Rescue missions have no launch behaviour here.
            case MissionType.PANRESCUE:
                break;
            case MissionType.SPEND:
            {
                int playerTotalGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
                int playerTotalNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;

                // Both costs must be covered. For example, requiring 500 gold while holding 400
                // shows the resource message and spends nothing.
                if (playerTotalGold >= _missionTable.goldRequired && playerTotalNectar >= _missionTable.nectarRequired)
                {
                    Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(_missionTable.goldRequired);
                    Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_missionTable.nectarRequired);

                    MissionProgressInfo missionProgressInfo = missionData.GetMissionProgressInfo(_missionTable.id);
                    missionProgressInfo.isComplete = true;
                    // Progress is marked complete locally before result mode opens, so the result
                    // screen's reward list is the one stored for this mission.
                    missionData.UpdateMissionProgressInfo(_missionTable.id, true, 3, missionProgressInfo.rewardList);

                    InitArguments initArguments = new InitArguments();
                    {
                        initArguments.isMissionSuccess = true;
                        initArguments.doneMissionId = curMissionButton.missionId;
                        initArguments.windowType = WindowType.RESULT;
                        initArguments.receivedRewardListForMissision = missionProgressInfo.rewardList;
                    }
                    // Reuses this window. Init resets the selection and chapter state and runs the
                    // success animation with the stored rewards.
                    Init(initArguments);
                }
                else
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MissionWindow_ResourceNeeded), 5);
                    return;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Runs as a coroutine so the old chapter's "ToLeft" trigger and the new chapter's activation
    /// happen in one frame. The new chapter receives "FromRight" one frame later, after it has
    /// become active. The old chapter is left active for its slide-out. For example, going from
    /// chapter 3 to 4 animates indices 2 then 3.
    /// </summary>
    private IEnumerator OnClickNextChapterButton()
    {
        if (_curChapterNumber < chapterGos.Count())
        {
            GetChapterGo(_curChapterNumber - 1).GetComponent<Animator>().SetTrigger("ToLeft");
            ActivateChapter(++_curChapterNumber);

            yield return null;

            GetChapterGo(_curChapterNumber - 1).GetComponent<Animator>().SetTrigger("FromRight");
            missionDescGo.SetActive(false);
            missionDescLockedGo.SetActive(false);

            gameObject.GetComponent<UIPanel>().Refresh();
        }
    }

    /// <summary>
    /// Mirror of OnClickNextChapterButton: the current chapter slides right and the previous one
    /// enters from the left one frame later.
    /// </summary>
    private IEnumerator OnClickPrevChapterButton()
    {
        if (_curChapterNumber > 1)
        {
            GetChapterGo(_curChapterNumber - 1).GetComponent<Animator>().SetTrigger("ToRight");
            ActivateChapter(--_curChapterNumber);

            yield return null;

            GetChapterGo(_curChapterNumber - 1).GetComponent<Animator>().SetTrigger("FromLeft");
            missionDescGo.SetActive(false);
            missionDescLockedGo.SetActive(false);

            gameObject.GetComponent<UIPanel>().Refresh();
        }
    }

    /// <summary>
    /// Re-enables user closing first, so the exit paths are not blocked by the flag set in result
    /// mode. Only the attack mission, defense mission and build modes have an exit action.
    /// </summary>
    private void OnClickReturnButton()
    {
        enableCloseByUser = true;
        if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            Main.instance.attackController.Close();
        }
        else if (Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
        {
            Main.instance.defenseMissionController.Exit();
        }
        else if (Main.instance.gameMode == Main.GameModeType.BUILD)
        {
            WindowManager.instance.PopWindow(null);
        }
    }

    /// <summary>
    /// Recomputes the revive cost on every click so the prices reflect current resources and
    /// events. The NextBattleWindow window type is set only for attack and defense missions.
    /// </summary>
    private void OnClickReviveButton()
    {
        CalculateReviveCost();

        NextBattleWindow.InitArguments initArguments = new NextBattleWindow.InitArguments();
        initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattleWindow_ReviveTitle);
        initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattleWindow_ReviveDesc);
        initArguments.gem = _totalGemToRevive;
        initArguments.discountGem = _totalDiscountGem;
        initArguments.nectar = _totalNectarToRevive;
        initArguments.discountNectar = _totalDiscountNectar;
        initArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NextBattleWindow_ReviveButton);
        initArguments.firstButtonClickHandler = OnReviveAndReturnHome;
        initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
        initArguments.secondButtonClickHandler = OnCancelRevive;
        initArguments.isReviveItemChecked = false;

        if (MissionTable.instance.missionInfoTables.ContainsKey(_doneMissionId))
        {
            if (MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.ATTACK)
            {
                initArguments.windowType = NextBattleWindow.WindowType.ATTACK_MISSION_RESULT;
            }
            else if (MissionTable.instance.missionInfoTables[_doneMissionId].missionType == MissionType.DEFENSE)
            {
                initArguments.windowType = NextBattleWindow.WindowType.DEFENSE_MISSION_RESULT;
            }

        }

        WindowManager.instance.PushWindow<NextBattleWindow>(initArguments, true);

    }

    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow(null);
    }

    /// <summary>
    /// The arg must be a boxed bool from NextBattleWindow; any other value throws on unboxing. A
    /// checked revive item with stock left consumes one item and zeroes the gem cost, but the
    /// nectar cost is still charged. When the gem cost is affordable, resources are spent, troops
    /// restored from their snapshot, the trojan horse marked rebuilt, and temple heroes woken. The
    /// action is logged and the battle exited. Otherwise only a system message appears.
    /// </summary>
    private void OnReviveAndReturnHome(object arg)
    {
        PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

        bool isReviveItemChecked = (bool)arg;

        if (isReviveItemChecked == true && playerData.basicData.reviveItemCount > 0)
        {
            _totalDiscountGem = 0;
            playerData.basicData.reviveItemCount--;
        }

        // With the revive item applied the gem cost is 0, so this check passes whenever the gem
        // balance is not negative.
        if (_totalDiscountGem <= playerData.basicData.gem)
        {
            playerData.bgData.SpendNectar(_totalDiscountNectar);
            playerData.basicData.UseGem(_totalDiscountGem);

            EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_INSTANTATTACK, null);

            if (_totalDiscountGem > 0)
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.REVIVE_IN_NEXT_BATTLE, _totalDiscountGem, appliedEvent.eventId);

            FiveRocksManager.instance.TrackStartNextBattleRightNow(_totalDiscountGem);
            FiveRocksManager.instance.TrackNextBattleRightNowWithUsedGem(FiveRocksManager.PARAM_NEXT_BATTLE_MODE_TYPE.MISSION, _totalDiscountGem);

            // Restores the troop list from its saved snapshot, which brings back the dead troops
            // whose cost was just paid.
            playerData.troopData.LoadSnapshot();

            if (playerData.troopData.trojanHorseHousingSpace > 0)
            {
                BgTrojanHorse bgTrojanHorse = playerData.bgData.cachedTrojanHorse;
                if (bgTrojanHorse != null)
                    ((IBgRebuildable)bgTrojanHorse).isRebuilt = true;
            }

            List<HeroObject> heroObjectInTempleList = null;

            // Only attack and defense mission modes supply a hero list. In any other mode it stays
            // null and the foreach below throws NullReferenceException.
            if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                heroObjectInTempleList = Main.instance.attackController.heroObjectsInHeroTemple;
            }
            else if (Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
            {
                heroObjectInTempleList = Main.instance.defenseMissionController.heroObjectsInHeroTemple;
            }

            foreach (HeroObject heroObj in heroObjectInTempleList)
            {
                // Clearing sleepStartTime is the same marker CalculateReviveCost used to charge
                // for resting heroes, so those heroes count as awake afterwards.
                heroObj.sleepStartTime = 0;
                heroObj.isDeployed = false;
            }

            NetworkManager.instance.RequestActionLogMissionRevive(isReviveItemChecked, appliedEvent.eventId);

            enableCloseByUser = true;
            if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                Main.instance.attackController.Close();
            }
            else if (Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
            {
                Main.instance.defenseMissionController.Exit();
            }
        }
        else
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGem), 5);
            return;
        }
    }

    /// <summary>
    /// Cancelling changes nothing here. The computed costs are rebuilt on the next revive click.
    /// </summary>
    private void OnCancelRevive(object arg)
    {
    }

    /// <summary>
    /// Animation events during chapter browsing are ignored. In result mode, a chapter change plays
    /// the slide first; otherwise the unlock sequence starts at once. This also covers failed
    /// results, where the transition flag stays false.
    /// </summary>
    private void DoneAnimationCallback()
    {
        if (_windowType == WindowType.PROCESS)
            return;

        if (_isChapterTransitioned)
            TransitionAnimationCallback();
        else
            StartCoroutine(UnlockAnimationCallback());
    }

    /// <summary>
    /// The finished chapter slides out left while the next chapter, prepared with "Deactive" in
    /// MissionSuccessAnimation, is activated and slides in from the right. The unlock sequence then
    /// starts.
    /// </summary>
    private void TransitionAnimationCallback()
    {
        GameObject prevMissionChapter = GetChapterGo(_prevChapterNumber - 1);
        GameObject nextMissionChapter = GetChapterGo(_nextChapterNumber - 1);
        prevMissionChapter.GetComponent<Animator>().SetTrigger("ToLeft");

        nextMissionChapter.SetActive(true);
        nextMissionChapter.GetComponent<Animator>().SetTrigger("FromRight");

        StartCoroutine(UnlockAnimationCallback());
    }

    /// <summary>
    /// After half a second, the locked look applied in MissionSuccessAnimation is undone: the
    /// unlock effect shows and all three state objects of the next mission's button are hidden.
    /// After a further 1.5 seconds the return and revive buttons appear. Revive stays disabled,
    /// with its scale pulse frozen at speed 0 and the lock sprite shown, until the tutorial is
    /// complete.
    /// </summary>
    private IEnumerator UnlockAnimationCallback()
    {
        yield return new WaitForSeconds(0.5f);

        MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
        if (!string.IsNullOrEmpty(missionData.nextAvailableMissionId))
        {
            MissionProgressInfo nextMissionProgressInfo = missionData.GetMissionProgressInfo(missionData.nextAvailableMissionId);
            MissionButton nextMissionButton = GetMissionButtonByMissionId(missionData.nextAvailableMissionId);

            if (!nextMissionProgressInfo.isLocked && !nextMissionProgressInfo.isComplete)
            {
                unlockEffectGo.SetActive(true);
                nextMissionButton.lockStateGo.SetActive(false);
                nextMissionButton.openStateGo.SetActive(false);
                nextMissionButton.doneStateGo.SetActive(false);
            }
        }

        gameObject.GetComponent<UIPanel>().Refresh();

        yield return new WaitForSeconds(1.5f);
        bool isTutorialComplete = Main.instance.myPlayerDataManager.isTutorialComplete;
        returnButtonGo.SetActive(true);
        reviveButtonGo.SetActive(true);
        UIImageButton reviveButton = reviveButtonGo.GetComponent<UIImageButton>();
        if (reviveButton != null)
        {
            reviveButton.isEnabled = isTutorialComplete;
        }
        JTransform_LocalScaleCurve localScaleCurve = reviveButtonGo.GetComponent<JTransform_LocalScaleCurve>();
        if (localScaleCurve != null)
        {
            localScaleCurve.speed = isTutorialComplete ? 1.0f : 0.0f;
            lockSpriteGo.SetActive(!isTutorialComplete);
        }
    }

    /// <summary>
    /// Finds a mission's button by looking up its chapter in the table and searching that chapter's
    /// buttons, inactive ones included. That chapter is instantiated on demand. An id missing from
    /// the table throws KeyNotFoundException. If several buttons share the id the last one wins,
    /// and if none match the result is null.
    /// </summary>
    private MissionButton GetMissionButtonByMissionId(string missionId)
    {
        Dictionary<string, MissionInfoTable> missionInfoTables = MissionTable.instance.missionInfoTables;
        int chapter = missionInfoTables[missionId].chapter;

        MissionButton result = null;
        MissionButton[] mbs = GetChapterGo(chapter - 1).GetComponentsInChildren<MissionButton>(true);
        foreach (MissionButton mb in mbs)
        {
            if (mb.missionId == missionId)
            {
                result = mb;
            }
        }

        return result;
    }
}
