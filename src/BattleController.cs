/*
 * Runs the shared battle flow for a Unity battle scene: per-frame touch handling, placing troops
 * and heroes, and building and tearing down the scenery, audio controllers and shot pools a battle
 * uses. Update dispatches on StateType, and in BATTLE it tries a skill tap before falling back to
 * ProcessDeploy, so one tap never does both. Deploy clamps a touch into the deploy area, checks
 * the tile, then branches by product and troop type; Trojan horse passengers and donation troops
 * are released one at a time by self-restarting coroutines that share list and index fields.
 * Derived controllers supply the rules through the abstract members (who attacks and who defends,
 * what may be placed where, how skills fire). Init resets the per-battle collections, counters and
 * flags, and DestroyAll undoes what the Create* helpers built.
 */
using System.Linq;

/// <summary>
/// Derived controllers decide the sides, the deploy rules and the skill behaviour; this base only
/// orders those decisions and does the shared object, audio and pool work around them.
/// </summary>
public abstract class BattleController : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Finer than StateType: the *_ENTERING values and EXITING sit between states, and both
    /// passenger coroutines treat WIN_ENTERING, WIN, LOSE_ENTERING, LOSE and EXITING as game over
    /// and stop spawning.
    /// </summary>
    public enum UIModeType
    {
        NONE,
        NORMAL,
        BATTLE,
        WIN_ENTERING,
        WIN,
        LOSE_ENTERING,
        LOSE,
        EXITING,
    }

    /// <summary>
    /// Update acts only on NORMAL and BATTLE; in LOADING, WIN and LOSE nothing runs beyond the
    /// camera update at the top of Update.
    /// </summary>
    public enum StateType
    {
        LOADING,
        NORMAL,
        BATTLE,
        WIN,
        LOSE,
    }

    public enum EventType
    {
        NONE,
        AttackEndBonus_Trophy2,
        AttackEndBonus_Resource2,
        AttackEndBonus_EXP2,
        AttackEndBonus_Trophy1Half,
        AttackEndBonus_Resource1Half,
        AttackEndBonus_EXP1Half,
    }

    /// <summary>
    /// Input bundle for Activate; the base Activate reads only missionTable from it.
    /// </summary>
    public class BattleParam
    {
        /// <summary>
        /// Starts at DEFAULT_BATTLE_LOG_ID, so a param whose revengeBattleLogId is never set
        /// carries -1 rather than 0.
        /// </summary>
        private int _revengeBattleLogId = DEFAULT_BATTLE_LOG_ID;

        public System.Collections.Generic.Dictionary<string, object> playerData { get; set; }
        public System.Collections.Generic.Dictionary<string, object> enemyPlayerData { get; set; }

        public Player.Mission.MissionCommonTable missionTable { get; set; }

        public int revengeBattleLogId
        {
            get { return _revengeBattleLogId; }
            set { _revengeBattleLogId = value; }
        }
    }

    /// <summary>
    /// Sentinel log id used as the default of BattleParam.revengeBattleLogId.
    /// </summary>
    public const int DEFAULT_BATTLE_LOG_ID = -1;

    [GameObjectWeakRef]
    public string audioResourcePath = "Audio/AudioController_Attack_Prefab";
    [GameObjectWeakRef]
    public string sceneryResourcePath;
    [GameObjectWeakRef]
    public string bgIslandCoverCloudResourcePath;
    [GameObjectWeakRef]
    public string jEffectResourcePath;

    [MaterialWeakRef]
    public string attackerGuildMarkMatrial;
    [MaterialWeakRef]
    public string defenderGuildMarkMatrial;

    /// <summary>
    /// Audio controller prefab paths are built as prefix + type name + "_Prefab"; for a troop type
    /// the loaded path is _troopAudioControllerPath followed by the enum's ToString() and then
    /// "_Prefab".
    /// </summary>
    const string _heroAudioControllerPath = "Audio/HeroAudioController/AudioController_";
    const string _skillAudioControllerPath = "Audio/SkillAudioController/AudioController_Skill";
    const string _troopAudioControllerPath = "Audio/TroopAudioController/AudioController_";

    /// <summary>
    /// Holds whichever guild mark material CreateGuildMarkMaterial loaded last;
    /// DestoryGuildMarkMaterial removes its texture and drops the reference.
    /// </summary>
    protected UnityEngine.Material _guildMarkMaterial = null;

    /// <summary>
    /// Preset troops still waiting to be placed, grouped by type; DeployTroopObject takes from the
    /// front of a type's list and moves the object into _deployedPresetTroopObjects.
    /// </summary>
    protected System.Collections.Generic.Dictionary<Player.Troop.TroopType, System.Collections.Generic.List<Player.Troop.TroopObject>> 
        _presetTroopObjects = new System.Collections.Generic.Dictionary<Player.Troop.TroopType, System.Collections.Generic.List<Player.Troop.TroopObject>>();

    /// <summary>
    /// Preset passengers for the Trojan horse; they are all taken at once, and the dictionary
    /// emptied, when a preset horse unloads.
    /// </summary>
    protected System.Collections.Generic.Dictionary<Player.Troop.TroopType, System.Collections.Generic.List<Player.Troop.TroopObject>> 
        _presetTroopObjectsInTrojanHorse = new System.Collections.Generic.Dictionary<Player.Troop.TroopType, System.Collections.Generic.List<Player.Troop.TroopObject>>();

    /// <summary>
    /// Remaining deploy count per troop type for non-preset deployment; DeployTroopObject subtracts
    /// one, and SetupTrojanHorse and SetupDonationTroops raise a missing or zero entry to 1.
    /// </summary>
    public System.Collections.Generic.Dictionary<Player.Troop.TroopType, int> troopCounts = new System.Collections.Generic.Dictionary<Player.Troop.TroopType, int>();
    public System.Collections.Generic.Dictionary<Player.Troop.TroopType, int> troopLevels = new System.Collections.Generic.Dictionary<Player.Troop.TroopType, int>();
    public System.Collections.Generic.List<Player.Hero.HeroObject> heroObjectsInHeroTemple = new System.Collections.Generic.List<Player.Hero.HeroObject>();

    /// <summary>
    /// Preset troops that have been placed; kept so RemovePresetTroops and DestroyAllPresetTroopGo
    /// still reach them after they have left both preset dictionaries.
    /// </summary>
    protected System.Collections.Generic.List<Player.Troop.TroopObject> _deployedPresetTroopObjects = new System.Collections.Generic.List<Player.Troop.TroopObject>();

    /// <summary>
    /// Passengers of the horse currently unloading; DeployTrojanHorse replaces the list, the
    /// Vector3 coroutine walks it with _deployTrojanHorseTroopObjectsIndex and clears it at the
    /// end.
    /// </summary>
    private System.Collections.Generic.List<Player.Troop.TroopObject> _troopObjectsInTrojanHorse = new System.Collections.Generic.List<Player.Troop.TroopObject>();
    /// <summary>
    /// Attacker donation troops released by the last donation deploy, walked one per frame by the
    /// Vector3 DeployTroopObjectInDonation using _deployTroopObjectsIndex.
    /// </summary>
    public System.Collections.Generic.List<Player.Troop.TroopObject> deployedTroopObjectsInDonation 
                                                         = new System.Collections.Generic.List<Player.Troop.TroopObject>();

    /// <summary>
    /// Defending-side donation troops, fetched only while this list is empty and then reused by
    /// later DeployDefenseTroopObjectInDonation calls.
    /// </summary>
    public System.Collections.Generic.List<Player.Troop.TroopObject> deployedTroopObjectsInDonationForDefender
                                                         = new System.Collections.Generic.List<Player.Troop.TroopObject>();

    /// <summary>
    /// Hero id mapped to the hero's experience when DeployHero placed it; Dictionary.Add throws on
    /// a repeated key, so one hero can be recorded only once per battle until Init clears the map.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, int> deployedHeroObjectExp = new System.Collections.Generic.Dictionary<string, int>();

    public System.Collections.Generic.List<Player.Troop.TroopObject> deadTroopObjects = new System.Collections.Generic.List<Player.Troop.TroopObject>();

    public Player.Hero.HeroObject selectedHero;
    /// <summary>
    /// Turned on by ProcessDeploy after a long still press; while set, Update skips the camera
    /// update and Moved or Stationary frames deploy under every finger at the auto-deploy interval.
    /// </summary>
    protected bool _isAutoDeployMode;
    /// <summary>
    /// Seconds the first finger has stayed on the ground without dragging; reset on Began, on
    /// Ended, and on any phase other than Moved and Stationary.
    /// </summary>
    private float _buttonHoldTime;
    /// <summary>
    /// Time.time of the last auto deploy, used to space auto deploys by autoDeployIntervalTime.
    /// </summary>
    private float _lastDeployTime;

    protected JGUI.FingerInput _fingerInput;
    /// <summary>
    /// Whether the point under the finger at touch Began was deployable; a long press starts auto
    /// deploy only if this was true.
    /// </summary>
    private bool _canDeployInFirstTouch;
    /// <summary>
    /// Keeps the can't-deploy and choose-troop messages to one per touch; cleared again on each
    /// Began.
    /// </summary>
    private bool _wasWarningMessageShown;

    /// <summary>
    /// Next index into deployedTroopObjectsInDonation for the donation unload coroutine; set back
    /// to 0 when that unload ends.
    /// </summary>
    private int _deployTroopObjectsIndex;
    private int _deployTrojanHorseTroopObjectsIndex;

    /// <summary>
    /// Position and facing of the last hero placed by DeployHero; the rotation always looks toward
    /// the point (22, 0, -22).
    /// </summary>
    private UnityEngine.Vector3 _myDeployedHeroPosition;
    private UnityEngine.Quaternion _myDeployedHeroRotation;
    public Player.Hero.HeroObject myDeployedHero;

    private UnityEngine.GameObject _goAudioController;
    private System.Collections.Generic.Dictionary<string, UnityEngine.GameObject> _dicHeroAudioController = new System.Collections.Generic.Dictionary<string, UnityEngine.GameObject>();
    private System.Collections.Generic.Dictionary<Player.Skill.SkillType, UnityEngine.GameObject> _dicSkillAudioController = new System.Collections.Generic.Dictionary<Player.Skill.SkillType, UnityEngine.GameObject>();
    private System.Collections.Generic.Dictionary<Player.Troop.TroopType, UnityEngine.GameObject> _dicTroopAudioController = new System.Collections.Generic.Dictionary<Player.Troop.TroopType, UnityEngine.GameObject>();
    private UnityEngine.GameObject _goScenery;
    private UnityEngine.GameObject _bgIslandCoverCloudGo;
    private JEffect _compJEffectAttack;

    /// <summary>
    /// Units brought into play through CreateTroopGoWithEffect or DeployHero are registered here;
    /// Init re-initializes it and DestroyAll clears it.
    /// </summary>
    public TrackingMap trackMap = new TrackingMap();

    public BattleController.StateType state { get; set; }
    public BattleController.UIModeType uiMode { get; set; }

    public Player.PlayerData myPlayerData { get; protected set; }
    public Player.Mission.MissionCommonTable currentMissionTable { get; protected set; }

    /// <summary>
    /// Yields straight from the live per-type lists, so those lists must not gain or lose items
    /// while a caller is still enumerating; List&lt;T&gt; enumeration throws if they do.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Player.Troop.TroopObject> presetTroopObjects
    {
        get
        {
            foreach (System.Collections.Generic.KeyValuePair<Player.Troop.TroopType, System.Collections.Generic.List<Player.Troop.TroopObject>> pair in _presetTroopObjects)
            {
                foreach (Player.Troop.TroopObject troopObject in pair.Value)
                {
                    yield return troopObject;
                }
            }
        }
    }

    /// <summary>
    /// Same live flattening for the Trojan horse presets; DeployTroopObjectInTrojanHorse therefore
    /// empties the dictionary only after its loop over this property ends.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Player.Troop.TroopObject> presetTroopObjectsInTrojanHorse
    {
        get
        {
            foreach (System.Collections.Generic.KeyValuePair<Player.Troop.TroopType, System.Collections.Generic.List<Player.Troop.TroopObject>> pair in _presetTroopObjectsInTrojanHorse)
            {
                foreach (Player.Troop.TroopObject troopObject in pair.Value)
                {
                    yield return troopObject;
                }
            }
        }
    }

    /// <summary>
    /// True once _endBattleInvoked is set; from then on Deploy refuses every placement until Init
    /// clears the flag.
    /// </summary>
    public bool isEndBattle
    {
        get
        {
            return _endBattleInvoked;
        }
    }

    /// <summary>
    /// Only the mission table is taken from param; a null param leaves currentMissionTable as it
    /// was.
    /// </summary>
    public virtual void Activate(BattleController.BattleParam param)
    {
        if (param != null)
        {
            currentMissionTable = param.missionTable;
        }
    }

    /// <summary>
    /// Resets per-battle state before a battle: counts, preset dictionaries, unload indices, hero
    /// selection, experience records, flags and the tracking map. Setting the deploy area back to
    /// 44 by 44 makes the bounds used by ProcessSkill and Deploy run from x 0 to 44 and from z -44
    /// to 0.
    /// </summary>
    public virtual void Init()
    {
        myPlayerData = null;
        currentMissionTable = null;

        _isAutoDeployMode = false;

        troopCounts.Clear();
        troopLevels.Clear();
        _troopObjectsInTrojanHorse.Clear();
        deployedTroopObjectsInDonation.Clear();
        _presetTroopObjects.Clear();
        _presetTroopObjectsInTrojanHorse.Clear();
        _deployedPresetTroopObjects.Clear();
        _deployTroopObjectsIndex = 0;
        _deployTrojanHorseTroopObjectsIndex = 0;
        deployedTroopObjectsInDonationForDefender.Clear();
        totalPresetTroopCount = 0;
        selectedHero = null;
        heroObjectsInHeroTemple.Clear();
        _myDeployedHeroPosition = UnityEngine.Vector3.zero;
        myDeployedHero = null;
        deployedHeroObjectExp.Clear();
        deployAreaWidth = 44;
        deployAreaHeight = 44;
        _endBattleInvoked = false;
        isDeployedDonationTroops = false;

        trackMap.Init();
    }

    // update
    protected virtual void Update()
    {
        // While auto deploy is running, the quarter-map camera is not updated, so the held finger
        // keeps placing units.
        if (!_isAutoDeployMode)
        {
            Main.instance.quarterMapSubController.UpdateCamera();
        }

        switch (state)
        {
            // 배틀 로딩중
            case StateType.LOADING:
                {
                }
                break;

            // 일반 모드
            case StateType.NORMAL:
                UpdateNormalMode();
                break;

            // 배틀 모드
            case StateType.BATTLE:
                // A true result from the pre-battle hook claims the whole frame and
                // UpdateBattleMode is skipped; the base hook always returns false.
                if(UpdatePreBattleMode() == true)
                {
                    return;
                }

                UpdateBattleMode();
                break;
        }
    }

    /// <summary>
    /// Empty in the base; the NORMAL state runs nothing else.
    /// </summary>
    protected virtual void UpdateNormalMode() { }

    protected virtual bool UpdatePreBattleMode()
    {
        return false;
    }
    /// <summary>
    /// Skill handling comes first, and a tap consumed by a skill returns before ProcessDeploy, so
    /// the same release cannot also place a unit.
    /// </summary>
    protected virtual void UpdateBattleMode()
    {
        if (ProcessSkill() == true)
        {
            return;
        }

        if (ProcessDeploy() == true)
        {
            return;
        }
    }

    /// <summary>
    /// Fires a skill on a finished, non-dragging tap of the first tracked finger when the subclass
    /// reports a skill is ready. A tap outside the deploy area shows a message and returns false,
    /// which lets UpdateBattleMode pass that same tap on to ProcessDeploy.
    /// </summary>
    protected bool ProcessSkill()
    {
        if (IsReadyToUseSkill() == true)
        {
            if (JGUI.instance.fingerInputs.Count > 0)
            {
                // ElementAt(0) takes the first entry of the finger dictionary, so which finger
                // counts as first follows the dictionary's enumeration order.
                _fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;
                if (_fingerInput.touchPhase == UnityEngine.TouchPhase.Ended &&
                    _fingerInput.isDragging == false)
                {
                    // Deploy-area bounds: with deployAreaWidth 30, hw = 22 - 15 = 7, so x must lie
                    // in [7, 37); with deployAreaHeight 30, hh = -44 + 7 = -37, so z must lie in
                    // [-37, -7). Whatever the size, the area stays centred on x 22, z -22.
                    float hw = (44) * 0.5f - deployAreaWidth * 0.5f;
                    float minX = hw;
                    float maxX = hw + deployAreaWidth;
                    float hh = -44f + (44 - deployAreaHeight) * 0.5f;
                    float minZ = hh;
                    float maxZ = hh + deployAreaHeight;

					// Upper bounds are exclusive here, while Deploy clamps to the same bounds
					// inclusively.
					if (_fingerInput.currentRayhitPosition.x < minX  ||
					    _fingerInput.currentRayhitPosition.x >= maxX ||
					    _fingerInput.currentRayhitPosition.z < minZ	 ||
					    _fingerInput.currentRayhitPosition.z >= maxZ) 
					{
					    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackMode_CantUseSkill), 5.0f);
					    return false;
					} 
					
					UseSkill(_fingerInput.currentRayhitPosition);
					return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Turns the first finger's touch phase into deploy actions. A clean single-finger release
    /// deploys once, a long still hold switches auto deploy on, and while auto deploy is on, each
    /// Moved or Stationary frame deploys under all fingers at a fixed interval. Returns true when
    /// Deploy was called this frame, whether or not it placed anything.
    /// </summary>
    protected bool ProcessDeploy()
    {
        if (IsDeployAllowed() == false)
        {
            return false;
        }

        bool deployed = false;

        if (JGUI.instance.fingerInputs.Count > 0)
        {
            _fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;

            if (_fingerInput.touchPhase == UnityEngine.TouchPhase.Ended)
            {
                // 손가락 하나만 사용시 (손가락 두개일때는 심할 경우 유닛이 무한소환)
                if (JGUI.instance.fingerInputs.Count == 1)
                {
                    _buttonHoldTime = 0.0f;
                    if (Main.instance.quarterMapSubController.isCameraZoomed == false) // 카메라 조작중이었다면 무시..
                    {
                        {
                            // A deploy needs a ground hit, no drag, and auto deploy off, so
                            // releasing a finger that was auto deploying does not place one extra
                            // unit.
                            if (_fingerInput.isRayhit == true && _fingerInput.isDragging == false && _isAutoDeployMode == false)
                            {
                                // 배치
                                Deploy(_fingerInput.currentRayhitPosition);
                                deployed = true;
                            }
                        }
                    }
                    Main.instance.quarterMapSubController.isCameraZoomed = false;       // 멀티 터치만 끄고 손가락 하나가 땅에 닿았을때도 이폼 없애기        
                }
                // 손가락 2개 이상시. 한개의 손이 배치모드일 경우에 사용되는거... (소환연타방지)
                else
                {
                    // With several fingers down, auto deploy and the zoom flag are cleared only
                    // when every tracked finger has reached Ended, so lifting one finger of a pair
                    // changes nothing.
                    bool touchAllEnded = true;
                    foreach (JGUI.FingerInput fingerpos in JGUI.instance.fingerInputs.Values)
                    {                       
                        if (fingerpos.touchPhase != UnityEngine.TouchPhase.Ended)
                        {
                            touchAllEnded = false;
                            break;
                        }                        
                    }

                    if (touchAllEnded)
                    {
                        _isAutoDeployMode = false;
                        Main.instance.quarterMapSubController.isCameraZoomed = false;
                    }
                }
            }            
            else if (_fingerInput.touchPhase == UnityEngine.TouchPhase.Began)
            {
                // A new touch restarts the hold timer before the auto-deploy check below.
                _buttonHoldTime = 0.0f;

                {
                    // 자동배치 중단.
                    bool touchAllBegan = true;

                    // With one finger, touchAllBegan stays true and auto deploy always stops; with
                    // several fingers it stops only if none of them has moved past Began.
                    if (JGUI.instance.fingerInputs.Count > 1)
                    {
                        foreach (JGUI.FingerInput fingerpos in JGUI.instance.fingerInputs.Values)
                        {                        
                            if (fingerpos.touchPhase != UnityEngine.TouchPhase.Began)
                            {
                                touchAllBegan = false;
                                break;
                            }                         
                        }
                    }

                    if (touchAllBegan)
                    {
                        _isAutoDeployMode = false;
                    }                    
                }
                // Checked once at touch start: a finger that lands on an undeployable spot never
                // starts auto deploy, even if it is later held over valid ground.
                _canDeployInFirstTouch = IsDeployAllowedAtPos(_fingerInput.currentRayhitPosition);
                _wasWarningMessageShown = false;
            }
            else if (_fingerInput.touchPhase == UnityEngine.TouchPhase.Stationary ||
                     _fingerInput.touchPhase == UnityEngine.TouchPhase.Moved)
            {
                // Auto deploy fires at most once per autoDeployIntervalTime and then deploys once
                // for every tracked finger, so two held fingers place two units per interval.
                if (_fingerInput.isRayhit == true && _isAutoDeployMode == true)
                {
                    // With an interval of 0.2 and the last deploy at 10.0, a frame at 10.15 does
                    // nothing, while a frame at 10.25 deploys and moves _lastDeployTime to 10.25.
                    if (UnityEngine.Time.time - _lastDeployTime > ConfigDataTable.instance.autoDeployIntervalTime)
                    {
                        _lastDeployTime = UnityEngine.Time.time;

                        foreach (JGUI.FingerInput fingerpos in JGUI.instance.fingerInputs.Values)
                        {
                            Deploy(fingerpos.currentRayhitPosition);
                            deployed = true;
                        }                       
                    }
                }
                else if (_fingerInput.isRayhit == true && _fingerInput.isDragging == false)
                {
                    // Hold time grows only while the finger hits the ground and is not dragging; a
                    // dragging frame neither adds to it nor resets it.
                    _buttonHoldTime += UnityEngine.Time.deltaTime;
                    
                    // Auto deploy starts once the hold passes autoDeployStartTime, but only if
                    // something is left to place: a troop of the current type, or a selected hero
                    // when the product is HERO.
                    if (_canDeployInFirstTouch == true && _buttonHoldTime > ConfigDataTable.instance.autoDeployStartTime)
                    {
                        {
                            if (GetDeployableTroopObjectCount(GetDeployTroopType(), isPresetTroop) > 0)
                            {
                                _isAutoDeployMode = true;
                            }
                            else if (GetDeployProductType() == Player.Product.ProductType.HERO && selectedHero != null)
                            {
                                _isAutoDeployMode = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Any other phase, Canceled included, stops auto deploy and clears the hold timer.
                _isAutoDeployMode = false;
                _buttonHoldTime = 0.0f;
            }
        }

        return deployed;
    }

    public bool IsDuringBattle()
    {
        return state == StateType.BATTLE;
    }

    /// <summary>
    /// Skills are destroyed before the hero's game object, and only when the hero still has its
    /// component; DestroyHeroGo runs for each of the player's heroes either way.
    /// </summary>
    protected void DestroyMyHeroGo()
    {
        foreach (Player.Hero.HeroObject heroObject in myPlayerData.heroData.heroObjects)
        {
            if(heroObject.compHeroObject != null)
            {
                heroObject.compHeroObject.DestroyAllSkill(true);
            }
            heroObject.DestroyHeroGo();
        }
    }

    /// <summary>
    /// Same teardown for the enemy's heroes, skipped entirely when there is no enemy player data.
    /// </summary>
    protected void DestroyEnemyHeroGo()
    {
        if (myPlayerData.enemyPlayerData != null)
        {
            foreach (Player.Hero.HeroObject heroObject in myPlayerData.enemyPlayerData.heroData.heroObjects)
            {
                if(heroObject.compHeroObject != null)
                {
                    heroObject.compHeroObject.DestroyAllSkill(true);
                }
                heroObject.DestroyHeroGo();   
            }
        }
    }

    /// <summary>
    /// Counts preset troop game objects made by CreateTroopObjectGo, both plain and Trojan presets;
    /// Init sets it back to 0.
    /// </summary>
    protected int totalPresetTroopCount;
    protected bool _endBattleInvoked;

    /// <summary>
    /// Chooses the source for every deploy helper: the preset dictionaries when true, the player's
    /// troop data when false.
    /// </summary>
    public bool isPresetTroop { get; set; }
    /// <summary>
    /// Width and height of the deploy area; the bounds derived from them stay centred on x 22, z
    /// -22, as traced in ProcessSkill.
    /// </summary>
    public int deployAreaWidth { get; protected set; }
    public int deployAreaHeight { get; protected set; }
    /// <summary>
    /// Set by DeployDonation once the attacker's donation troops have been taken; Init clears it.
    /// </summary>
    public bool isDeployedDonationTroops { get; protected set; }

    /// <summary>
    /// In preset mode, counts what is left in that type's preset list, or 0 when the type has no
    /// list; otherwise the player's troop data gives the count.
    /// </summary>
    protected virtual int GetDeployableTroopObjectCount(Player.Troop.TroopType troopType, bool isPresetTroop)
    {
        int count = 0;
        if (isPresetTroop == true)
        {
            System.Collections.Generic.List<Player.Troop.TroopObject> troopObjects;
            if (_presetTroopObjects.TryGetValue(troopType, out troopObjects) == true)
            {
                count = troopObjects.Count;
            }
        }
        else
        {
            count = myPlayerData.troopData.GetDeployableTroopObjectCount(troopType);
        }
        return count;
    }

    // 배치
    protected virtual bool Deploy(UnityEngine.Vector3 worldPos)
    {
        // No placement once the end of the battle has been invoked, even though touch input may
        // still arrive.
        if(_endBattleInvoked == true)
        {
            return false;
        }

        bool isDeploySuccess = true;

        float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition;

        float hw = (44) * 0.5f - deployAreaWidth * 0.5f;
        float minX = hw;
        float maxX = hw + deployAreaWidth;
        float hh = -44f + (44 - deployAreaHeight) * 0.5f;
        float minZ = hh;
        float maxZ = hh + deployAreaHeight;

        // Clamped inclusively to the bounds traced in ProcessSkill: with the default 44 by 44
        // area, a touch at (50, 3, 5) becomes (44, 0, 0), and y is always forced to 0.
        UnityEngine.Vector3 myDeployedPos = new UnityEngine.Vector3(UnityEngine.Mathf.Clamp(worldPos.x, minX, maxX), 0.0f, UnityEngine.Mathf.Clamp(worldPos.z, minZ, maxZ));
        IntVector2 tilePos = GetDefender().bgData.ConvertPosToTilePos(myDeployedPos);

        worldPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
        worldPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);

        UnityEngine.Vector3 possiblePos = myDeployedPos;
        // A Trojan horse goes to the clamped point even on a refused tile; other troops and heroes
        // fall back to GetDeployablePosFromPos and are refused only if that point also fails
        // IsDeployAllowedAtPos.
        if (IsDeployAllowedAtTile(tilePos) == false && GetDeployTroopType() != Player.Troop.TroopType.TROJANHORSE)
        {
            possiblePos = GetDeployablePosFromPos(GetDeployTroopType(), myDeployedPos);
            if (IsDeployAllowedAtPos(possiblePos) == false)
            {
                if (GetDefender() != null)
                {
                    // The defender's background data is asked to update its can-deploy area on
                    // every refusal, while the sound and message appear only once per touch
                    // through _wasWarningMessageShown.
                    GetDefender().bgData.UpdateCanDeployArea(false);
                }
                if (_wasWarningMessageShown == false)
                {
                    if (Settings.instance.sound && AudioController.IsValidAudioID("Warning"))
                    {
                        AudioController.Play("Warning");
                    }
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_CantDeploy), 5.0f);
                    _wasWarningMessageShown = true;
                }
                return false;
            }
        }
        // Troop
        if (GetDeployProductType() == Player.Product.ProductType.TROOP)
        {
            // Trojan horse path: the horse itself spawns like a troop, then DeployTrojanHorse
            // unloads its passengers after a delay.
            if (GetDeployTroopType() == Player.Troop.TroopType.TROJANHORSE)
            {
                // 준비된 트로얀호스 병력이 없으면 무시
                if (GetDeployableTroopObjectCount(GetDeployTroopType(), isPresetTroop) <= 0) { return false; }

                Player.Troop.TroopObject troopObject = DeployTroopObject(GetDeployTroopType(), isPresetTroop);
                if (CreateTroopGoWithEffect(troopObject, possiblePos) == false)
                {
                    return false;
                }
                
                // 프리셋 트로얀이 아닐때. 트로이 목마 생기기
                if (isPresetTroop == false)
                {
                    if (myPlayerData.bgData.cachedTrojanHorse != null)
                    {
                        ((Player.Bg.Interface.IBgRebuildable)myPlayerData.bgData.cachedTrojanHorse).isRebuilt = false;
                    }                    
                }
                
                // The coroutine runs after Deploy has returned, so no passenger exists yet when
                // the caller sees the result.
                StartCoroutine(DeployTrojanHorse(possiblePos));
                
                // The fever message appears only when isFirstDeployTroopObject reports the first
                // troop of the battle and fever mode is on.
                if (myPlayerData.troopData.isFirstDeployTroopObject() == true && IsFeverMode() == true)
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_AttackFeverMode), 5.0f);
                }
            }
            else if (GetDeployTroopType() == Player.Troop.TroopType.DONATION)
            {
                // 개별 배치 타입이기 때문에 배치 할 병력이 없으면 무시
                if (GetDeployableTroopObjectCount(GetDeployTroopType(), isPresetTroop) <= 0) { return false; }
                // The donation token taken here is not given a game object; DeployDonation spawns
                // the donated troops themselves.
                DeployTroopObject(GetDeployTroopType(), isPresetTroop);                                                

                StartCoroutine(DeployDonation(possiblePos));
            }
            else
            {
                // Ordinary troops: one object per call, taken from the presets or from the
                // player's troop data and spawned at possiblePos.
                if (GetDeployableTroopObjectCount(GetDeployTroopType(), isPresetTroop) > 0)
                {
                    Player.Troop.TroopObject troopObject = DeployTroopObject(GetDeployTroopType(), isPresetTroop);
                    bool customDeployed = CreateTroopGoWithEffect(troopObject, possiblePos);
                    if (customDeployed == false)
                    {
                        return false;
                    }
                    // 진짜 피버타입이 때문에 첫 배치만 피버메세지
                    if (myPlayerData.troopData.isFirstDeployTroopObject() == true && IsFeverMode() == true)
                    {
                        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_AttackFeverMode), 5.0f);
                    }
                }
                else
                {
                    // With nothing of the chosen type left, the message says that everything is
                    // out (all troops deployed and as many heroes deployed as the temple holds) or
                    // asks the player to choose another troop.
                    if (_wasWarningMessageShown == false)
                    {
                        if (myPlayerData.troopData.isAllTroopObjectsDeployed == true && myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count)
                        {
                            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_EndTroop), 5.0f);
                        }
                        else
                        {
                            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ChooseTroop), 5.0f);
                        }
                        _wasWarningMessageShown = true;
                    }
                }
            }
        }
        else if (GetDeployProductType() == Player.Product.ProductType.HERO)
        {
            // A HERO product with no selected hero places nothing and still leaves isDeploySuccess
            // true.
            if (selectedHero != null)
            {
                if (DeployHero(possiblePos) == false)
                {
                    return false;
                }
                if (myPlayerData.heroData.isFirstDeployHeroObject() == true && IsFeverMode() == true)
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_AttackFeverMode), 5.0f);
                }                
            }
        }

        return isDeploySuccess;
    }

    /// <summary>
    /// Takes one troop out of its source. Preset: the first object of that type's list is handed to
    /// the troop data as external, removed from the list and recorded as deployed. Otherwise
    /// troopCounts for the type loses one and the troop data supplies the object, with the deploy
    /// sound played here for every type except DONATION.
    /// </summary>
    private Player.Troop.TroopObject DeployTroopObject(Player.Troop.TroopType troopType, bool isPresetTroop)
    {
        Player.Troop.TroopObject troopObject = null;
        if (isPresetTroop == true)
        {
            System.Collections.Generic.List<Player.Troop.TroopObject> troopObjects = null;
            if (_presetTroopObjects.TryGetValue(troopType, out troopObjects) == true)
            {
                troopObject = troopObjects[0];
                if (troopObject != null)
                {
                    myPlayerData.troopData.DeployExternalTroopObject(troopObject);
                    troopObjects.RemoveAt(0);
                    _deployedPresetTroopObjects.Add(troopObject);
                }
            }

        }
        else
        {
            // A type with 3 remaining drops to 2; the Dictionary indexer throws
            // KeyNotFoundException if the type was never added to troopCounts.
            troopCounts[troopType] -= 1;
            troopObject = myPlayerData.troopData.DeployTroopObject(troopType);
            // 도네 병력을 제외하고 사운드 재생 - 도네는 도네마다 다 같이 재생이 되어서 사운드가 앰프가 큼.
            if(troopType != Player.Troop.TroopType.DONATION)
            {
                // The sound id is read from the type's level-1 product table, so every level of a
                // type uses the same deploy sound here.
                Player.Troop.TroopProductTable troopProductTable = Player.Troop.TroopTable.instance.GetTroopProductTable(troopType, 1);
                if(troopProductTable != null)
                {
                    if (Settings.instance.sound && AudioController.IsValidAudioID(troopProductTable.deploySoundId))
                    {
                        AudioController.Play(troopProductTable.deploySoundId);
                    }
                }
            }
        }
        return troopObject;
    }

    /// <summary>
    /// Brings an already created troop game object into play: it records the deploy for replay,
    /// activates the object at a walkable position, marks it deployed and sends LOST_TARGET so its
    /// state machine starts looking for a target. Donation troops get no spawn effect. A null troop
    /// or a missing component plays a warning and returns false.
    /// </summary>
    protected bool CreateTroopGoWithEffect(Player.Troop.TroopObject troopObject, UnityEngine.Vector3 pos)
    {
        bool isDeploySuccess = true;
        if (troopObject != null && troopObject.compTroopObject != null)
        {
            // Recorded before activation, using the requested position rather than the walkable
            // position the troop actually gets.
            ReplayManager.instance.Record(Player.Replay.ReplayCommand.DEPLOY, troopObject.compTroopObject, null, pos);
            troopObject.compTroopObject.gameObject.SetActive(true);
            {
                troopObject.transformTroop.position = GetWalkablePos(pos);
                troopObject.isDeploy = true;
                troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, true);
            }

            // Audio
            if (Settings.instance.sound && AudioController.IsValidAudioID(troopObject.troopProductTable.deploySoundId))
            {
                AudioController.Play(troopObject.troopProductTable.deploySoundId, Settings.instance.soundVolume, 0.0f, 0.0f);
            }
            if(troopObject.isDonationTroop == false)
            {
                // Effect
                if (IsFeverMode())
                {
                    JEffect.instance.Play("Troop_Spawn_fever", pos, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one);
                }
                else
                {
                    JEffect.instance.Play("Troop_Spawn", pos, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one);
                }
            }

            // The side passed to the tracking map comes from the unit's own isAttacker flag, not
            // from this controller.
            trackMap.RegisterUnit(troopObject.compTroopObject, troopObject.compTroopObject.isAttacker);
        }
        else
        {
            if (Settings.instance.sound && AudioController.IsValidAudioID("Warning"))
            {
                AudioController.Play("Warning");
            }
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ChooseOtherTroop), 5.0f);
            isDeploySuccess = false;
        }
        return isDeploySuccess; 
    }
    
    /// <summary>
    /// Waits 0.3 s after the horse appears, loads the passengers, then starts unloading them one by
    /// one around the horse's position.
    /// </summary>
    private System.Collections.IEnumerator DeployTrojanHorse(UnityEngine.Vector3 pos)
    {
        yield return new UnityEngine.WaitForSeconds(0.3f);

        // Replaces the passenger list. The horse keeps its own index, apart from the donation
        // coroutine.
        _troopObjectsInTrojanHorse = DeployTroopObjectInTrojanHorse(isPresetTroop);
        // The index is shared with any unload already running; resetting it here restarts the walk
        // over the new list.
        _deployTrojanHorseTroopObjectsIndex = 0;

        StartCoroutine(DeployTroopObjectInTrojanHorse(pos));
    }

    /// <summary>
    /// Waits one frame, takes the donation troops, plays the guild spawn effect and records a
    /// DONATION replay command, then unloads the troops one per frame.
    /// </summary>
    private System.Collections.IEnumerator DeployDonation(UnityEngine.Vector3 pos)
    {
        yield return 0;
        deployedTroopObjectsInDonation = DeployTroopObjectInDonation(isPresetTroop);
        isDeployedDonationTroops = true;
        _deployTroopObjectsIndex = 0;

        JEffect.instance.Play("Troop_Spawn_Guild", pos, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one);

        ReplayManager.instance.Record(Player.Replay.ReplayCommand.DONATION, null, null, pos);

        StartCoroutine(DeployTroopObjectInDonation(pos));
    }

    /// <summary>
    /// Spawns one passenger every 0.1 s by starting a fresh copy of itself after each spawn instead
    /// of looping. It ends, emptying the list and index, when the list runs out or the UI has
    /// entered a win, lose or exit mode. Five passengers, for example, appear over about 0.5 s,
    /// each within half of deployRandomPosition of the horse on x and z.
    /// </summary>
    private System.Collections.IEnumerator DeployTroopObjectInTrojanHorse(UnityEngine.Vector3 pos)
    {
        yield return new UnityEngine.WaitForSeconds(0.1f);

        bool isGameOver = false;
        if (uiMode == UIModeType.EXITING || uiMode == UIModeType.LOSE
            || uiMode == UIModeType.LOSE_ENTERING || uiMode == UIModeType.WIN
            || uiMode == UIModeType.WIN_ENTERING)
            isGameOver = true;
        
        if (_troopObjectsInTrojanHorse.Count > _deployTrojanHorseTroopObjectsIndex && isGameOver == false)
        {
            float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition * 0.5f;
            UnityEngine.Vector3 deployPos = pos;
            deployPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
            deployPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
            // The jittered point is snapped by the map controller, and CreateTroopGoWithEffect
            // then passes it through GetWalkablePos as well.
            deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);

            // The spawn result is not checked, so a passenger that fails to spawn still moves the
            // index on and the rest keep coming.
            CreateTroopGoWithEffect(_troopObjectsInTrojanHorse[_deployTrojanHorseTroopObjectsIndex], deployPos);

            _deployTrojanHorseTroopObjectsIndex += 1;
            StartCoroutine(DeployTroopObjectInTrojanHorse(pos));
        }
        else
        {
            _deployTrojanHorseTroopObjectsIndex = 0;
            _troopObjectsInTrojanHorse.Clear();
        }
    }

    /// <summary>
    /// Builds the passenger list. Preset: each Trojan preset is marked alive, handed to the troop
    /// data as external and recorded as deployed, then the preset dictionary is emptied so those
    /// passengers are used once. Otherwise the troop data supplies the list.
    /// </summary>
    private System.Collections.Generic.List<Player.Troop.TroopObject> DeployTroopObjectInTrojanHorse(bool isPresetTroop)
    {
        System.Collections.Generic.List<Player.Troop.TroopObject> troopObjects = new System.Collections.Generic.List<Player.Troop.TroopObject>();
        if (isPresetTroop == true)
        {            
            foreach (Player.Troop.TroopObject troopObject in presetTroopObjectsInTrojanHorse)
            {
                troopObject.isAlive = true;
                myPlayerData.troopData.DeployExternalTroopObject(troopObject);
                _deployedPresetTroopObjects.Add(troopObject);
                troopObjects.Add(troopObject);
            }
            _presetTroopObjectsInTrojanHorse.Clear();
        }
        else
        {
            troopObjects = myPlayerData.troopData.DeployTroopObjectInTrojanHorse();
        }
        return troopObjects;
    }

    /// <summary>
    /// Same one-at-a-time unload as the Trojan version but paced one frame apart; at the end only
    /// the index is reset, and deployedTroopObjectsInDonation keeps listing the donation troops.
    /// </summary>
    private System.Collections.IEnumerator DeployTroopObjectInDonation(UnityEngine.Vector3 pos)
    {
        yield return 0;

        bool isGameOver = false;
        if (uiMode == UIModeType.EXITING || uiMode == UIModeType.LOSE
            || uiMode == UIModeType.LOSE_ENTERING || uiMode == UIModeType.WIN
            || uiMode == UIModeType.WIN_ENTERING)
            isGameOver = true;
        
        if (deployedTroopObjectsInDonation.Count > _deployTroopObjectsIndex && isGameOver == false)
        {
            float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition * 0.5f;
            UnityEngine.Vector3 deployPos = pos;
            deployPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
            deployPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
            deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);

            CreateTroopGoWithEffect(deployedTroopObjectsInDonation[_deployTroopObjectsIndex], deployPos);

            _deployTroopObjectsIndex += 1;
            StartCoroutine(DeployTroopObjectInDonation(pos));
        }
        else
        {
            _deployTroopObjectsIndex = 0;
        }        
    }

    private System.Collections.Generic.List<Player.Troop.TroopObject> DeployTroopObjectInDonation(bool isPresetTroop)
    {
        System.Collections.Generic.List<Player.Troop.TroopObject> donationTroops = new System.Collections.Generic.List<Player.Troop.TroopObject>();
        if (isPresetTroop == true)
        {
        }
        else
        {
            donationTroops = myPlayerData.troopData.DeployTroopObjectInDonation();
        }
        return donationTroops;
    }

    /// <summary>
    /// Brings the defending side's donation troops onto the field around pos. The list is fetched
    /// only while it is empty, from the enemy player's troop data in Attack, GuildAttack and
    /// Training controllers and from the local player's otherwise. With deployGroundTroops true,
    /// troops not yet deployed are spawned; with false, only troops whose table allows attacking
    /// air are spawned.
    /// </summary>
    public void DeployDefenseTroopObjectInDonation(UnityEngine.Vector3 pos, bool deployGroundTroops = true)
    {
        // 길드전은 공격자는 도네받지 않으니 리턴

        if (this is GuildAttackController)
        {
            return;
        }

        if(deployedTroopObjectsInDonationForDefender.Count == 0)
        {
            System.Collections.Generic.List<Player.Troop.TroopObject> troopObjects = null;
            if (this is AttackController || this is GuildAttackController || this is TrainingController)
            {
                troopObjects = myPlayerData.enemyPlayerData.troopData.DeployTroopObjectInDonation();
            }
            else
            {
                troopObjects = myPlayerData.troopData.DeployTroopObjectInDonation();
            }

            for (int i = 0; i < troopObjects.Count; i++)
            {
                deployedTroopObjectsInDonationForDefender.Add(troopObjects[i]);
            }
        }

        if (deployGroundTroops)
        {
            for (int i = 0; i < deployedTroopObjectsInDonationForDefender.Count; i++)
            {
                if (deployedTroopObjectsInDonationForDefender[i].isDeploy) {
                    continue;
                }
                // Each troop lands within half of deployRandomPosition of pos on x and z, then is
                // snapped to a walkable point.
                float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition * 0.5f;
                UnityEngine.Vector3 deployPos = pos;
                deployPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
                deployPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
                deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);

                CreateTroopGoWithEffect(deployedTroopObjectsInDonationForDefender[i], deployPos);
            }
        }
        else
        {
            for (int i = 0; i < deployedTroopObjectsInDonationForDefender.Count; i++)
            {
                if (!deployedTroopObjectsInDonationForDefender[i].troopProductTable.isAttackAir)
                    continue;
                
                float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition * 0.5f;
                UnityEngine.Vector3 deployPos = pos;
                deployPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
                deployPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
                deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);

                CreateTroopGoWithEffect(deployedTroopObjectsInDonationForDefender[i], deployPos);
            }
        }
    }

    /// <summary>
    /// Places the selected hero at worldPos, turned toward (22, 0, -22). It refuses, with a
    /// once-per-touch message, when the deployed hero count already equals the temple hero count or
    /// this hero is already out. On success the hero's object is activated and given LOST_TARGET to
    /// start targeting, the spawn effect and sound play, its experience is stored, and it is
    /// registered for tracking and replay.
    /// </summary>
    public virtual bool DeployHero(UnityEngine.Vector3 worldPos)
    {
        if (myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count || selectedHero.isDeployed)
        {
            if (_wasWarningMessageShown == false)
            {
                if (IsAllDeployed() == true)
                {                    
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_EndTroop), 5.0f);
                }
                else
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ChooseTroop), 5.0f);
                }
                _wasWarningMessageShown = true;
            }
            return false;
        }

        _myDeployedHeroPosition = worldPos;
        selectedHero.isMine = true;

        // From a hero at (10, 0, -30), lookDirection is (12, 0, 8), so the hero turns toward the
        // centre of the deploy area.
        UnityEngine.Vector3 lookDirection = new UnityEngine.Vector3(22, 0.0f, -22) - _myDeployedHeroPosition;
        _myDeployedHeroRotation = UnityEngine.Quaternion.LookRotation(lookDirection);

        myPlayerData.heroData.DeployHero(selectedHero);
        myDeployedHero = selectedHero;


        UnityEngine.GameObject go = null;

        if(myDeployedHero.compHeroObject != null)
        {
            go = myDeployedHero.compHeroObject.gameObject;
        }
        else
        {
            return false;
        }

        if (go != null)
        {
            go.SetActive(true);
            go.transform.position = _myDeployedHeroPosition;
            go.transform.rotation = _myDeployedHeroRotation;
            SetHeroSelectEffect(selectedHero, true);

            myDeployedHero.isDeployed = true;
            myDeployedHero.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, true);

            if(IsFeverMode())
            {
                JEffect.instance.Play("Hero_Spawn_fever", _myDeployedHeroPosition, UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f), new UnityEngine.Vector3(1.0f, 1.0f, 1.0f));
            }
            else
            {
                JEffect.instance.Play("Hero_Spawn", _myDeployedHeroPosition, UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f), new UnityEngine.Vector3(1.0f, 1.0f, 1.0f));
            }

            Player.Hero.HeroTypeInfoTable heroTypeInfoTable = Player.Hero.HeroTable.instance.GetHeroTypeInfoTable(selectedHero.heroProductTable.heroType);
            if (Settings.instance.sound && AudioController.IsValidAudioID("DeployHero"))
            {
                AudioController.Play("DeployHero");
            }            
            // The hero's own voice line plays only when the market type is EDITOR; the general
            // DeployHero sound plays whenever sound is on.
            if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR && Settings.instance.sound && AudioController.IsValidAudioID(heroTypeInfoTable.deployAudioId))
            {
                AudioController.Play(heroTypeInfoTable.deployAudioId);
            }

            deployedHeroObjectExp.Add(myDeployedHero.id, myDeployedHero.exp);

            trackMap.RegisterUnit(myDeployedHero.compHeroObject, myDeployedHero.compHeroObject.isAttacker);
        }
        else
        {
        }

        ReplayManager.instance.Record(Player.Replay.ReplayCommand.DEPLOY, myDeployedHero.compHeroObject, null, worldPos);

        return true;
    }

    /// <summary>
    /// Empty hook called by DeployHero after activation; derived controllers may override it to
    /// change the hero's selection visuals.
    /// </summary>
    public virtual void SetHeroSelectEffect(Player.Hero.HeroObject selectedHero, bool activate)
    {

    }

    /// <summary>
    /// Gathers the troops to take out of the player's deployed list: deployed presets, presets
    /// still waiting of both kinds, and DARK-race troops in the main player data manager's deployed
    /// list. Each one is then removed through myPlayerData's troop data. Copying into
    /// totalTroopObjects first means the removal loop does not enumerate any of the source
    /// collections.
    /// </summary>
    protected void RemovePresetTroops()
    {
        System.Collections.Generic.List<Player.Troop.TroopObject> totalTroopObjects = new System.Collections.Generic.List<Player.Troop.TroopObject>();
        totalTroopObjects.AddRange(_deployedPresetTroopObjects);
        foreach (Player.Troop.TroopObject troopObject in presetTroopObjects)
        {
            totalTroopObjects.Add(troopObject);
        }
        foreach (Player.Troop.TroopObject troopObject in presetTroopObjectsInTrojanHorse)
        {
            totalTroopObjects.Add(troopObject);
        }
        foreach (Player.Troop.TroopObject troopObject in Main.instance.myPlayerDataManager.playerData.troopData.deployedTroopObjects)
        {
            if (troopObject.troopRaceType == Player.Troop.TroopRaceType.DARK)
            {
                totalTroopObjects.Add(troopObject);
            }
        }

        foreach (Player.Troop.TroopObject totalTroopObject in totalTroopObjects)
        {
            myPlayerData.troopData.RemoveFromDeployedTroops(totalTroopObject);
        }
    }

    /// <summary>
    /// Creates game objects for everything that may appear. When deploying is allowed, these are
    /// the player's troops as HUMAN plus each preset; after that come the enemy's troops, with
    /// Attack, GuildAttack and Training controllers building only the enemy's donation troops and
    /// other controllers building all enemy troops as DARK. Audio controllers are made for each
    /// troop type involved, and villagers and builders come last. Each side's troops get its own
    /// death callback.
    /// </summary>
    protected void CreateTroopObjectGo(Player.Troop.CallbackTroopObjectDelegate cbMyTroopDeath,
                                       Player.Troop.CallbackTroopObjectDelegate cbEnemyTroopDeath)
    {
        if(IsDeployAllowed() == true)
        {
            myPlayerData.troopData.CreateAllTroopGo(UnityEngine.Vector3.zero, cbMyTroopDeath, Player.Troop.TroopRaceType.HUMAN, false);
            CreateTroopAudioController(myPlayerData.troopData.troopTypes);
            if (_presetTroopObjects.Count > 0)
            {
                foreach (Player.Troop.TroopObject troopObject in presetTroopObjects)
                {
                    troopObject.CreateTroopGo(UnityEngine.Vector3.zero, cbMyTroopDeath, Player.Troop.TroopRaceType.HUMAN, false);
                    // Presets start inactive; CreateTroopGoWithEffect activates them when they are
                    // placed.
                    troopObject.compTroopObject.gameObject.SetActive(false);
                    totalPresetTroopCount++;
                }
                CreateTroopAudioController(_presetTroopObjects.Keys);
            }

            if (_presetTroopObjectsInTrojanHorse.Count > 0)
            {
                foreach (Player.Troop.TroopObject troopObject in presetTroopObjectsInTrojanHorse)
                {
                    troopObject.CreateTroopGo(UnityEngine.Vector3.zero, cbMyTroopDeath, Player.Troop.TroopRaceType.HUMAN, false);
                    troopObject.compTroopObject.gameObject.SetActive(false);
                    totalPresetTroopCount++;
                }
                CreateTroopAudioController(_presetTroopObjectsInTrojanHorse.Keys);
            }
        }

        // enemyPlayerData is read without a null check here, so this method needs enemy data to be
        // present.
        if (myPlayerData.enemyPlayerData.troopData != null)
        {
            if (this is AttackController || this is GuildAttackController || this is TrainingController)
            {
                if (myPlayerData.enemyPlayerData.troopData.totalTroopObjectCountInDonation > 0)
                {
                    myPlayerData.enemyPlayerData.troopData.CreateDonationTroopGo(UnityEngine.Vector3.zero, cbEnemyTroopDeath, Player.Troop.TroopRaceType.HUMAN, false, true);
                }
            }
            else
            {
                if (myPlayerData.enemyPlayerData.troopData.troopObjectCount > 0)
                {
                    myPlayerData.enemyPlayerData.troopData.CreateAllTroopGo(UnityEngine.Vector3.zero, cbEnemyTroopDeath, Player.Troop.TroopRaceType.DARK, false);
                }
            }
            CreateTroopAudioController(myPlayerData.enemyPlayerData.troopData.troopTypes);
        }
                
        CreateVillagers();
        CreateBuilders();
    }

    public abstract void OnDeathMyTroop(object destroyedObject);

    public abstract void OnDeathEnemyTroop(object destroyedObject);

    /// <summary>
    /// Mirrors CreateTroopObjectGo: the player's troop objects only when deploying is allowed, the
    /// enemy's when enemy data exists, then every preset object.
    /// </summary>
    protected void DestroyTroopObjectGo()
    {
        if(IsDeployAllowed() == true)
        {
            myPlayerData.troopData.DestroyAllTroopGo();
        }

        if (myPlayerData.enemyPlayerData != null)
        {
            myPlayerData.enemyPlayerData.troopData.DestroyAllTroopGo();
        }

        DestroyAllPresetTroopGo();
    }


    /// <summary>
    /// Destroys preset game objects in all three collections (waiting, Trojan and already placed),
    /// then empties them, so presetTroopObjects yields nothing afterwards. Unity's object truth
    /// test also skips objects that were already destroyed.
    /// </summary>
    protected void DestroyAllPresetTroopGo()
    {
        foreach (Player.Troop.TroopObject troopObject in presetTroopObjects)
        {
            if (troopObject.troopGo)
            {
                UnityEngine.Object.Destroy(troopObject.troopGo);
            }
        }
        foreach (Player.Troop.TroopObject troopObject in presetTroopObjectsInTrojanHorse)
        {
            if (troopObject.troopGo)
            {
                UnityEngine.Object.Destroy(troopObject.troopGo);
            }
        }
        foreach (Player.Troop.TroopObject troopObject in _deployedPresetTroopObjects)
        {
            if (troopObject.troopGo)
            {
                UnityEngine.Object.Destroy(troopObject.troopGo);
            }
        }
        _presetTroopObjects.Clear();
        _presetTroopObjectsInTrojanHorse.Clear();
        _deployedPresetTroopObjects.Clear();
    }

    /// <summary>
    /// Instantiates the shared audio prefab at the origin; a missing resource leaves
    /// _goAudioController null and nothing else happens.
    /// </summary>
    protected void CreateAudioController()
    {
        UnityEngine.GameObject rsPrefab = ResourceManager.instance.LoadResource<UnityEngine.GameObject>(audioResourcePath);
        if (rsPrefab == null)
        {
            return;
        }

        _goAudioController = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(rsPrefab, new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f));
    }
    /// <summary>
    /// Stops all playing audio before the controller object is destroyed.
    /// </summary>
    protected void DestroyAudioController()
    {
        AudioController.StopAll();
        UnityEngine.Object.Destroy(_goAudioController);
        _goAudioController = null;
    }
   
    /// <summary>
    /// One controller per hero type: a type already present, a missing prefab or a null instance
    /// leaves the dictionary unchanged.
    /// </summary>
    protected void CreateHeroAudioController(Player.Hero.HeroObject heroObject)
    {
        if (_dicHeroAudioController.Keys.Contains(heroObject.heroProductTable.heroType))
        {
            return;
        }

        UnityEngine.GameObject rsPrefab = ResourceManager.instance.LoadResource<UnityEngine.GameObject>(_heroAudioControllerPath + heroObject.heroProductTable.heroType + "_Prefab");
        if (rsPrefab == null)
        {
            return;
        }
        UnityEngine.GameObject instantGO = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(rsPrefab, new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f));
        if (instantGO == null)
        {
            return;
        }

        _dicHeroAudioController.Add(heroObject.heroProductTable.heroType, instantGO);
    }

    protected void DestroyHeroAudioController()
    {
        foreach (UnityEngine.GameObject controller in _dicHeroAudioController.Values)
        {
            UnityEngine.Object.Destroy(controller);
        }
        _dicHeroAudioController.Clear();
    }

    /// <summary>
    /// Accepts any sequence of TroopType, such as the troop data's troopTypes or a preset
    /// dictionary's Keys; DONATION and types already loaded are skipped.
    /// </summary>
    public void CreateTroopAudioController(System.Collections.IEnumerable troopTypes)
    {
        // 공격, 수비
        foreach (Player.Troop.TroopType type in troopTypes)
        {
            if (type == Player.Troop.TroopType.DONATION)
            {
                continue;
            }

            // 이미 만들어져 있으면, 넘겨버린다.
            if (_dicTroopAudioController.ContainsKey(type) == true)
            {
                continue;
            }
                        
            UnityEngine.GameObject rsPrefab = ResourceManager.instance.LoadResource<UnityEngine.GameObject>(_troopAudioControllerPath + type + "_Prefab");
            if (rsPrefab == null)
            {
                return;
            }
            UnityEngine.GameObject instantGO = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(rsPrefab, new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f));
            if (instantGO == null)
            {
                return;
            }

            _dicTroopAudioController.Add(type, instantGO);
        }
    }
    /// <summary>
    /// Single-type version; unlike the sequence version it does not filter out DONATION.
    /// </summary>
    public void CreateTroopAudioController(Player.Troop.TroopType troopType)
    {
        // 이미 만들어져 있으면, 넘겨버린다.
        if (_dicTroopAudioController.ContainsKey(troopType) == true)
        {
            return;
        }

        UnityEngine.GameObject rsPrefab = ResourceManager.instance.LoadResource<UnityEngine.GameObject>(_troopAudioControllerPath + troopType + "_Prefab");
        if (rsPrefab == null)
        {
            return;
        }
        UnityEngine.GameObject instantGO = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(rsPrefab, new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f));
        if (instantGO == null)
        {
            return;
        }

        _dicTroopAudioController.Add(troopType, instantGO);
    }
    
    /// <summary>
    /// Destroys each instance and clears the map, so the matching Create call loads again in the
    /// next battle.
    /// </summary>
    protected void DestroyTroopAudioController()
    {
        foreach (UnityEngine.GameObject controller in _dicTroopAudioController.Values)
        {
            UnityEngine.Object.Destroy(controller);
        }
        _dicTroopAudioController.Clear();
    }
    
    /// <summary>
    /// Keyed by the hero's current active skill type, so two heroes with the same skill share one
    /// controller.
    /// </summary>
    protected void CreateSkillAudioController(Player.Hero.HeroObject heroObject)
    {
        if (_dicSkillAudioController.Keys.Contains(heroObject.currentHeroActiveSkillTable.skillType))
        {
            return;
        }

        UnityEngine.GameObject rsPrefab = ResourceManager.instance.LoadResource<UnityEngine.GameObject>(_skillAudioControllerPath + heroObject.currentHeroActiveSkillTable.skillType + "_Prefab");
        if (rsPrefab == null)
        {
            return;
        }
        UnityEngine.GameObject instantGO = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(rsPrefab, new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f));
        if (instantGO == null)
        {
            return;
        }

        _dicSkillAudioController.Add(heroObject.currentHeroActiveSkillTable.skillType, instantGO);
    }
    protected void DestroySkillAudioController()
    {
        foreach (UnityEngine.GameObject controller in _dicSkillAudioController.Values)
        {
            UnityEngine.Object.Destroy(controller);
        }
        _dicSkillAudioController.Clear();
    }


    // Create Map
    protected void CreateScenery(string resourcePath)
    {
        _goScenery = UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<UnityEngine.GameObject>(resourcePath), new UnityEngine.Vector3(22, 0.0f, -22) - QuarterMapSubController.QUATER_CAMERA_POS * 35.0f, UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f)) as UnityEngine.GameObject;

        Effect_MovingPlaneForOrthoCamera[] effects = _goScenery.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
        foreach (Effect_MovingPlaneForOrthoCamera effect in effects)
        {
            effect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
            effect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
            effect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
            effect.UpdateScale();
        }
    }

    protected void DestroyScenery()
    {
        if (_goScenery != null)
        {
            UnityEngine.GameObject go = _goScenery;
            UnityEngine.Object.Destroy(go);
            _goScenery = null;
        }

    }

    /// <summary>
    /// Created at most once: skipped when a cloud already exists or no path is set. It sits at (22,
    /// 0, -22) offset by +4.4 times QUATER_CAMERA_POS, on the opposite side from the scenery's -35
    /// offset.
    /// </summary>
    protected void CreateBgIslandCoverCloud()
    {
        if (_bgIslandCoverCloudGo == null && string.IsNullOrEmpty(bgIslandCoverCloudResourcePath) == false)
        {
            _bgIslandCoverCloudGo = UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<UnityEngine.GameObject>(bgIslandCoverCloudResourcePath), new UnityEngine.Vector3(22f, 0.0f, -22) + QuarterMapSubController.QUATER_CAMERA_POS * 4.4f, UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f)) as UnityEngine.GameObject;

            Effect_MovingPlaneForOrthoCamera[] effects = _bgIslandCoverCloudGo.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
            foreach (Effect_MovingPlaneForOrthoCamera effect in effects)
            {
                effect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
                effect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
                effect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
                effect.UpdateScale();
            }
        }
    }
    protected void DestroyBgIslandCoverCloud()
    {
        if (_bgIslandCoverCloudGo != null)
        {
            UnityEngine.GameObject go = _bgIslandCoverCloudGo;
            UnityEngine.Object.Destroy(go);
            _bgIslandCoverCloudGo = null;
        }
    }

    // Create JEffect
    protected void CreateJEffect()
    {
        UnityEngine.GameObject rsPrefab = ResourceManager.instance.LoadResource<UnityEngine.GameObject>(jEffectResourcePath);
        // The bool cast is Unity's object truth test, which is false for null or destroyed
        // objects.
        if ((bool)rsPrefab == false)
        {
            return;
        }

        UnityEngine.GameObject instantGO = UnityEngine.Object.Instantiate(rsPrefab) as UnityEngine.GameObject;
        _compJEffectAttack = instantGO.GetComponent<JEffect>();
    }
    protected void DestroyJEffect()
    {
        if (_compJEffectAttack != null)
        {
            UnityEngine.Object.Destroy(_compJEffectAttack.gameObject);
            _compJEffectAttack = null;
        }
    }

    // 방어벽을 파괴하고, 인접한 벽에게 더 이상 파괴된 벽을 타겟으로 하고 있는 병력을 찾아 초기화하도록 한다.
    protected void ArrangeDestroyedWall(Player.Bg.BgWall bgWall)
    {
        // Checks the four edge neighbours of the wall's tile: below, right, above and left in tile
        // coordinates.
        ArrangeWall(bgWall.tileCoord.x,     bgWall.tileCoord.y - 1);
        ArrangeWall(bgWall.tileCoord.x + 1, bgWall.tileCoord.y);
        ArrangeWall(bgWall.tileCoord.x,     bgWall.tileCoord.y + 1);
        ArrangeWall(bgWall.tileCoord.x - 1, bgWall.tileCoord.y);

        // Only live units within 10 world units of the wall that still hold an original target get
        // LOST_TARGET, so they pick new targets; units farther away keep theirs.
        Player.PlayerData attacker = GetAttacker();
        foreach(Player.Troop.TroopObject troopObject in attacker.troopData.deployedTroopObjects)
        {
            if (troopObject.isAlive
                    && UnityEngine.Vector3.Distance(bgWall.position, troopObject.transformTroop.position) < 10.0f
                    && troopObject.compTroopObject.originalTarget != null)
            {
                troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, false);
            }
        }

        foreach (Player.Hero.HeroObject heroObject in attacker.heroData.deployedHeroObjects)
        {
            if (heroObject.isAlive
                    && UnityEngine.Vector3.Distance(bgWall.position, heroObject.transformHero.position) < 10.0f
                    && heroObject.compHeroObject.originalTarget != null)
            {
                heroObject.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, false);
            }
        }
    }

    /// <summary>
    /// A tile is passed to Arrange only when it exists, is a WALL, is alive and still has its
    /// component.
    /// </summary>
    private void ArrangeWall(int x, int y)
    {
        Player.PlayerData defender = GetDefender();
        Player.Bg.BgTileObject bgTileObject = defender.bgData.GetTile(x, y);
        if (bgTileObject != null && bgTileObject.bgType == Player.Bg.BgType.WALL)
        {
            Player.Bg.BgWall bgWall = bgTileObject as Player.Bg.BgWall;
            if (bgWall.isAlive && bgWall.compBgWall != null)
            {
                bgWall.compBgWall.Arrange();
            }
        }
    }

    // Create BgShot
    protected void CreateBgShot()
    {
        Player.PlayerData defender = GetDefender();
        if (defender == null)
        {
            return;
        }

        System.Collections.Generic.List<Player.Bg.BgObject> bgObjects = defender.bgData.GetShootableBgObjects();
        foreach (Player.Bg.BgObject bgObject in bgObjects)
        {
            JPool.instance.CreatePool(ResourceManager.instance.LoadResource<UnityEngine.GameObject>(bgObject.bgProductTable.shotPrefabFullPath), bgObject.bgProductTable.shotName, 20);
        }
    }
    protected void DestroyBgShot()
    {
        if (GetDefender() != null)
        {
            System.Collections.Generic.List<Player.Bg.BgObject> bgObjects = GetDefender().bgData.GetShootableBgObjects();
            foreach (Player.Bg.BgObject bgObject in bgObjects)
            {
                JPool.instance.DeletePool(bgObject.bgProductTable.shotName);
            }
        }
    }
    
    // Create TroopShot
    private System.Collections.Generic.Dictionary<Player.Troop.TroopProductTable, int> GetTroopProductTableCounts()
    {
        System.Collections.Generic.List<Player.Troop.TroopObject> troopObjects = new System.Collections.Generic.List<Player.Troop.TroopObject>();

        if (IsDeployAllowed())
        {
            foreach (Player.Troop.TroopObject troopObject in myPlayerData.troopData.troopObjects)
            {
                troopObjects.Add(troopObject);
            }
            foreach (Player.Troop.TroopObject troopObject in myPlayerData.troopData.troopObjectsInTrojanHorse)
            {
                troopObjects.Add(troopObject);
            }
            foreach (Player.Troop.TroopObject troopObject in presetTroopObjects)
            {
                troopObjects.Add(troopObject);
            }
            foreach (Player.Troop.TroopObject troopObject in presetTroopObjectsInTrojanHorse)
            {
                troopObjects.Add(troopObject);
            }
            // 도네트로프를 배치
            foreach (Player.Troop.TroopObject troopObject in myPlayerData.troopData.troopObjectsListInDonation)
            {
                troopObjects.Add(troopObject);
            }
            
            if (myPlayerData.enemyPlayerData != null)
            {
                // 방어자의 도네트로프를 배치
                foreach (Player.Troop.TroopObject troopObject in myPlayerData.enemyPlayerData.troopData.troopObjectsListInDonation)
                {
                    troopObjects.Add(troopObject);
                }
            }           
        }
        if(myPlayerData.enemyPlayerData != null)
        {
            foreach (Player.Troop.TroopObject troopObject in myPlayerData.enemyPlayerData.troopData.troopObjects)
            {
                troopObjects.Add(troopObject);
            }
        }

        System.Collections.Generic.Dictionary<Player.Troop.TroopProductTable, int> troopProductTables = new System.Collections.Generic.Dictionary<Player.Troop.TroopProductTable, int>();
        foreach(Player.Troop.TroopObject troopObject in troopObjects)
        {
            if(troopObject.troopProductTable == null)
            {
                continue;
            }

            if(troopProductTables.ContainsKey(troopObject.troopProductTable) == false)
            {
                troopProductTables.Add(troopObject.troopProductTable, 0);
            }
            troopProductTables[troopObject.troopProductTable]++;
        }

        return troopProductTables;
    }

    /// <summary>
    /// Pool size is the head count from GetTroopProductTableCounts; tables without a shot prefab
    /// path get no pool.
    /// </summary>
    protected void CreateTroopShot()
    {
        System.Collections.Generic.Dictionary<Player.Troop.TroopProductTable, int> troopProductTables = GetTroopProductTableCounts();

        foreach(System.Collections.Generic.KeyValuePair<Player.Troop.TroopProductTable, int> kvp in troopProductTables)
        {
            if(string.IsNullOrEmpty(kvp.Key.shotPrefabFullPath))
            {
                continue;
            }
            JPool.instance.CreatePool(ResourceManager.instance.LoadResource<UnityEngine.GameObject>(kvp.Key.shotPrefabFullPath), kvp.Key.shotName, kvp.Value);
        }
    }

    /// <summary>
    /// Finds the pool names by recomputing the same counts, and checks JPool.instance for null
    /// before each delete.
    /// </summary>
    protected void DestroyTroopShot()
    {
        if (myPlayerData != null)
        {
            System.Collections.Generic.Dictionary<Player.Troop.TroopProductTable, int> troopProductTables = GetTroopProductTableCounts();

            foreach (System.Collections.Generic.KeyValuePair<Player.Troop.TroopProductTable, int> kvp in troopProductTables)
            {
                if(string.IsNullOrEmpty(kvp.Key.shotPrefabFullPath))
                {
                    continue;
                }
                if (JPool.instance != null)
                {
                    JPool.instance.DeletePool(kvp.Key.shotName);
                }
            }
        }
    }
    
    // Create HeroShot
    protected virtual void CreateHeroShot()
    {
        foreach(Player.Hero.HeroObject heroObject in myPlayerData.heroData.heroObjects)
        {
            if(string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) ||
                string.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
            {
                continue;
            }
            if (heroObject.sleepStartTime != 0L)
            {
                continue;
            }
            JPool.instance.CreatePool(ResourceManager.instance.LoadResource<UnityEngine.GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1);
        }
        
        foreach (Player.Hero.HeroObject heroObject in myPlayerData.enemyPlayerData.heroData.heroObjects)
        {
            if (string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) ||
                string.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
            {
                continue;
            }
            JPool.instance.CreatePool(ResourceManager.instance.LoadResource<UnityEngine.GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1);
        }
    }

    /// <summary>
    /// Applies the same filters as CreateHeroShot so it deletes the pools that method made, with
    /// extra null checks on heroes, enemy data and the pool.
    /// </summary>
    protected virtual void DestroyHeroShot()
    {
        if(myPlayerData != null)
        {
            foreach (Player.Hero.HeroObject heroObject in myPlayerData.heroData.heroObjects)
            {
                if (heroObject == null ||
                    string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) ||
                    string.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
                {
                    continue;
                }
                if (heroObject.sleepStartTime != 0L)
                {
                    continue;
                }

                if (JPool.instance != null)
                {
                    JPool.instance.DeletePool(heroObject.heroProductTable.shotName);
                }
            }

            if (myPlayerData.enemyPlayerData != null)
            {
                foreach (Player.Hero.HeroObject heroObject in myPlayerData.enemyPlayerData.heroData.heroObjects)
                {
                    if (heroObject == null ||
                        string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) ||
                        string.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
                    {
                        continue;
                    }
                    if (JPool.instance != null)
                    {
                        JPool.instance.DeletePool(heroObject.heroProductTable.shotName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tears down a battle. With refreshMode false it also deactivates the quarter map and removes
    /// the scenery, the clouds and the main audio controller. In ATTACK mode with refreshMode true,
    /// buildings are only deactivated and the tiles cleared; otherwise they are destroyed. Then go
    /// heroes, troops, effects, shot pools, the unused Trojan horse, the audio controllers and the
    /// guild mark, and finally tracking, windows, progress bars and the HUD.
    /// </summary>
    public virtual void DestroyAll(bool refreshMode = false)
    {
        if (refreshMode == false)
        {
            Main.instance.quarterMapSubController.Deactivate();
            DestroyScenery();
            DestroyBgIslandCoverCloud();
            DestroyAudioController();
        }

        // This condition reduces to: not ATTACK, or refreshMode false.
        if(Main.instance.gameMode != Main.GameModeType.ATTACK ||
            (Main.instance.gameMode == Main.GameModeType.ATTACK && refreshMode == false))
        {
            DestroyAllBgObjectGo();
        }
        else if(Main.instance.gameMode == Main.GameModeType.ATTACK && refreshMode == true)
        {
            DeactivateAllBgObjectGo();
        }
        
        Main.instance.quarterMapSubController.pathFinder.ClearPath();

        DestroyMyHeroGo();
        DestroyTroopObjectGo();
        
        DestroyJEffect();
        DestroyHeroShot();
        DestroyTroopShot();
        DestroyBgShot();

        DestroyTemporaryTrojanHorseTroop();

        DestroyTroopAudioController();
        DestroySkillAudioController();
        DestroyHeroAudioController();

        DestoryGuildMarkMaterial();

        trackMap.Clear();

        WindowManager.instance.PopAllWindow();
        NguiController.instance.RemoveProgressBarAll();
        NguiController.instance.ActivateHud(NguiController.HudType.None);

    }

    /// <summary>
    /// Everyone goes idle at a win; the player's heroes play the win animation only if at least one
    /// hero was deployed, and the enemy's heroes never do.
    /// </summary>
    protected void ChangeAniStateBattleWin()
    {
        if(IsDeployAllowed() == true)
        {
            myPlayerData.troopData.ChangeIdleAllTroop();
        }

        GetDefender().bgData.ChangeIdleAllAttackableBg();
        myPlayerData.enemyPlayerData.troopData.ChangeIdleAllTroop();

        bool isWinAnimation = myPlayerData.heroData.deployedHeroObjectCount > 0;     // Deploy한 유저면 승리 애니메이션
        myPlayerData.heroData.ChangAniStateIdleAllHero(isWinAnimation);
        myPlayerData.enemyPlayerData.heroData.ChangAniStateIdleAllHero(false);
    }

    /// <summary>
    /// Skipped for preset-exclusive missions. With Trojan housing space above zero and no
    /// deployable horse, it creates one from the current-level table: with a new id that is
    /// returned when forceTrojanHorseId is empty, or under the forced id (returning an empty
    /// string). It then sets a missing or zero troopCounts entry for TROJANHORSE to 1 and keeps a
    /// positive one.
    /// </summary>
    protected string SetupTrojanHorse(string forceTrojanHorseId)
    {
        string uniqueId = string.Empty;
        // 프리셋 미션은 트로얀이 나오지 않는다.
        if (currentMissionTable != null && currentMissionTable.isPresetExclusive == true)
        {
            return uniqueId;
        }

        if (myPlayerData.troopData.trojanHorseHousingSpace > 0)
        {
            if (myPlayerData.troopData.GetDeployableTroopObjectCount(Player.Troop.TroopType.TROJANHORSE) <= 0)
            {
                Player.Troop.TroopProductTable troopProductTable = myPlayerData.troopData.GetCurrentLevelTroopProductTable(Player.Troop.TroopType.TROJANHORSE);
                if (troopProductTable != null)
                {
                    if (string.IsNullOrEmpty(forceTrojanHorseId) == true)
                    {
                        Player.Troop.TroopObject troopObject = myPlayerData.troopData.CreateNewTroopObject(troopProductTable, true, false, new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), false, true);
                        uniqueId = troopObject.id;
                    }
                    else
                    {
                        myPlayerData.troopData.CreateNewTroopObject(forceTrojanHorseId, troopProductTable, true, false, new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), false, true);
                    }
                }
            }

            int troopCount = 0;
            if (troopCounts.TryGetValue(Player.Troop.TroopType.TROJANHORSE, out troopCount) == false)
            {
                troopCounts.Add(Player.Troop.TroopType.TROJANHORSE, 1);
            }
            else if (troopCount == 0)
            {
                troopCounts[Player.Troop.TroopType.TROJANHORSE] = 1;
            }
        }
        return uniqueId;
    }

    /// <summary>
    /// Deletes the horse by type whenever one is still deployable, so a horse made by
    /// SetupTrojanHorse and never used does not carry over.
    /// </summary>
    protected void DestroyTemporaryTrojanHorseTroop()
    {
        if(myPlayerData.troopData.GetDeployableTroopObjectCount(Player.Troop.TroopType.TROJANHORSE) > 0)
        {
            myPlayerData.troopData.DeleteTroopByType(Player.Troop.TroopType.TROJANHORSE);
        }
    }

    /// <summary>
    /// Gives DONATION one deploy slot when the player holds donated troops; using that slot in
    /// Deploy releases the whole donation at once.
    /// </summary>
    protected void SetupDonationTroops()
    {
        if(myPlayerData.troopData.totalTroopObjectCountInDonation > 0)
        {
            int troopCount = 0;
            if (troopCounts.TryGetValue(Player.Troop.TroopType.DONATION, out troopCount) == false)
            {
                troopCounts.Add(Player.Troop.TroopType.DONATION, 1);
            }
            else if (troopCount == 0)
            {
                troopCounts[Player.Troop.TroopType.DONATION] = 1;
            }
        }
    }
    protected void DestroyAllBgObjectGo()
    {
        if(GetDefender() != null)
        {
            GetDefender().bgData.DestroyAllBgObjectGo();
        }
    }

    /// <summary>
    /// Variant used by DestroyAll's ATTACK refresh path: it deactivates the building objects
    /// instead of destroying them, and clears the tile data.
    /// </summary>
    protected void DeactivateAllBgObjectGo()
    {
        if(GetDefender() != null)
        {
            GetDefender().bgData.DeactivateAllBgObjectGo();
            GetDefender().bgData.ClearTile();
        }
    }

    /// <summary>
    /// Subclass hooks that set the battle rules. Deploy calls GetDeployTroopType and
    /// GetDeployProductType several times for one placement, so their answers need to stay the same
    /// within a frame.
    /// </summary>
    public abstract bool IsFeverMode();
    protected abstract bool IsReadyToUseSkill();
    public abstract void UseSkill(UnityEngine.Vector3 worldPos);
    protected abstract bool IsDeployAllowed();
    protected abstract bool IsDeployAllowedAtPos(UnityEngine.Vector3 worldPos);
    protected abstract bool IsDeployAllowedAtTile(IntVector2 tilePos);
    protected abstract Player.Troop.TroopType GetDeployTroopType();
    protected abstract Player.Product.ProductType GetDeployProductType();
    protected abstract Player.PlayerData GetDefender();
    protected abstract Player.PlayerData GetAttacker();
    protected abstract UnityEngine.Vector3 GetDeployablePosFromPos(Player.Troop.TroopType deployTroopType, UnityEngine.Vector3 pos);
    protected abstract UnityEngine.Vector3 GetWalkablePos(UnityEngine.Vector3 pos);
    protected abstract bool IsAllDeployed();
    protected abstract void CreateVillagers();
    protected abstract void CreateBuilders();

    protected abstract Hud GetHud();

    // 머터리얼 텍스쳐에 길드마크이미지를 넣어준다.
    protected void CreateGuildMarkMaterial()
    {
        // The attacker material takes the player's guild logo and the defender material the
        // enemy's; each only when its path and symbol are non-empty and a logo table exists for
        // the symbol. The material loaded last is the one kept in _guildMarkMaterial.
        if (myPlayerData != null)
        {
            if (!string.IsNullOrEmpty(attackerGuildMarkMatrial) && !string.IsNullOrEmpty(myPlayerData.basicData.guildSymbol))
            {
                Player.Social.GuildLogoTable guildLogoTable = null;
                Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(myPlayerData.basicData.guildSymbol, out guildLogoTable);
                if (guildLogoTable != null)
                {
                    _guildMarkMaterial = ResourceManager.instance.LoadResource<UnityEngine.Material>(attackerGuildMarkMatrial);
                    _guildMarkMaterial.mainTexture = guildLogoTable.logoTexture;
                }
                else
                {

                }
            }

            if (!string.IsNullOrEmpty(defenderGuildMarkMatrial) && myPlayerData.enemyPlayerData != null)
            {
                if (!string.IsNullOrEmpty(myPlayerData.enemyPlayerData.basicData.guildSymbol))
                {
                    Player.Social.GuildLogoTable guildLogoTable = null;
                    Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(myPlayerData.enemyPlayerData.basicData.guildSymbol, out guildLogoTable);
                    if (guildLogoTable != null)
                    {
                        _guildMarkMaterial = ResourceManager.instance.LoadResource<UnityEngine.Material>(defenderGuildMarkMatrial);
                        _guildMarkMaterial.mainTexture = guildLogoTable.logoTexture;
                    }
                    else
                    {

                    }
                }
            }
            else
            {

            }
        }
        else
        {

        }
    }
    /// <summary>
    /// The texture is set back to null before the reference is dropped, because the material is the
    /// loaded resource itself and would otherwise keep the logo.
    /// </summary>
    protected void DestoryGuildMarkMaterial()
    {
        if (_guildMarkMaterial != null)
        {
            _guildMarkMaterial.mainTexture = null;
            _guildMarkMaterial = null;
        }
    }


}
