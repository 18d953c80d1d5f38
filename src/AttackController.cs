/*
 * Runs one attack battle, either against another player's base fetched from the server or against
 * a mission base loaded from a preset resource. The public Activate starts ActivateInterval, which
 * loads both sides' data, builds the map, objects and HUD, and enters the NORMAL (scouting) state.
 * The first deploy, or expiry of the scouting countdown, calls EnterAttackMode and switches to
 * BATTLE with an end countdown. CheckGameOver, the end timer, Retreat or the confirmation popup
 * lead to EndBattle, which computes results, asks the server for the attack result and opens a
 * result window. Exit returns to the build scene, while Refresh loads the next opponent through
 * the same activation path. Shared flags such as _winBattle, _isSceneChangeAllowed and the base
 * _endBattleInvoked order these steps.
 */
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.DailyMission;
using Player.Hero;
using Player.Mission;
using Player.Product;
using Player.Troop;
using Player.Troop.FSM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AttackController : BattleController
{
    /// <summary>
    /// Server reply to the attack-result request, handed to ResponseAttackResult. In this class
    /// next_fever, deployedHeroExpList, finalGold and finalNectar update local player data, and
    /// trophyToAdd is shown in the PvP result window.
    /// </summary>
    public class AttackResultServerParam
    {
        public bool next_fever { get; set; }
        public int trophyToAdd { get; set; }
        public List<AttackReward> rewards { get; set; }

        /// <summary>
        /// Keyed by hero id; each value is an experience total that replaces the local value only
        /// when it is larger.
        /// </summary>
        public Dictionary<string, int> deployedHeroExpList { get; set; }

        public int defenderTownhallLevel { get; set; }

        /// <summary>
        /// Gold total the player should hold after the battle; only the amount above the local
        /// total is stored, and a lower value removes nothing.
        /// </summary>
        public int finalGold { get; set; }

        public int finalNectar { get; set; }

        public BattleController.EventType eventType { get; set; }
    }

    public struct AttackReward
    {
        public int nectar;
        public int gold;
        public int expstone;
        public HeroEquipmentVoucherTable voucher;
        public HeroEquipmentProductTable equipment;
        public HeroSummonVoucherTable heroVoucher;
    }

    public delegate void AttackResultDelegate(AttackResultServerParam param);
    public delegate void AttackRewardDelegate(AttackReward param);

    

    /// <summary>
    /// Heroes supplied by a mission preset, built by SetupPresetHero; cleared by Init and by
    /// DestroyAllPresetHeroGo.
    /// </summary>
    private List<HeroObject> _presetHeroObjects = new List<HeroObject>();

    private AttackResultDelegate _attackResultDelegate;

    /// <summary>
    /// Percent of deployed housing space taken by air troops; -1 means not computed yet. It is
    /// filled at the end of EndBattleCoroutine.
    /// </summary>
    private int _deployedAirRate = -1;

    /// <summary>
    /// Percent of trained housing space taken by air troops, computed at the end of
    /// ActivateInterval; -1 means no troops with housing space were found.
    /// </summary>
    private int _trainedAirRate = -1;

    /// <summary>
    /// Snapshot of the enemy's base objects taken by RefreshInterval before DestroyAll(true).
    /// CreateAllBgObjectGo passes it on so these objects are not rebuilt for the next opponent,
    /// then empties it.
    /// </summary>
    private List<BgObject> _lastBgObjects = new List<BgObject>();

    /// <summary>
    /// Tombs added by CreateTomb during this battle; emptied by Init.
    /// </summary>
    public List<BgObject> newTombsCreated = new List<BgObject>();

    /// <summary>
    /// Rewards worked out by CreateMissionResult and handed to the MissionWindow result screen.
    /// </summary>
    private List<MissionReward> _receivedRewardListForMission = new List<MissionReward>();

    /// <summary>
    /// -1 for a normal attack; otherwise the battle log id sent with the revenge-start,
    /// matching-end and attack-result requests, and used for the revenge flag in the result window.
    /// </summary>
    private int _revengeBattleId = -1;

    /// <summary>
    /// Makes sure UpdatePreBattleMode sends RequestAcquiredStar at most once per battle; reset by
    /// Init.
    /// </summary>
    private bool _isAcquiredStarRequestSent;

    /// <summary>
    /// Re-entry guard for Retreat and Refresh. Init sets it true, and either method sets it false
    /// before starting, so a second tap does nothing.
    /// </summary>
    private bool _isSceneChangeAllowed;

    /// <summary>
    /// True when ActivateInterval gets no dictionary for the own player, which is the path taken by
    /// DidLoadEnemyPlayerData after Refresh. In that mode the current player data and trojan horse
    /// id are reused, and the audio controller, scenery and map re-activation are skipped.
    /// </summary>
    private bool _isNextMode;

    /// <summary>
    /// Read from the "revive" key of the Refresh argument; when true, RefreshInterval does not
    /// charge the town hall's gold cost for the new search.
    /// </summary>
    private bool _isMatchingAfterRevive;

    private Dictionary<string, object> _myPlayerDataDic;

    /// <summary>
    /// Trojan horse id returned by SetupTrojanHorse on a full activation and passed back to it in
    /// next mode.
    /// </summary>
    private string _myTrojanHorseId = string.Empty;

    /// <summary>
    /// Selection marker built from heroSelectionPrefabRes. OnDisable drops the reference without
    /// destroying the object, and SetHeroSelectEffect rebuilds it when the reference is null.
    /// </summary>
    private GameObject _heroSelectionEffect;

    private TroopType _selectedButtonTroopType = TroopType.NONE;

    /// <summary>
    /// Returned to the base class by GetDeployProductType; written by OnDeployButtonClick and
    /// SetDeployTroopType.
    /// </summary>
    private ProductType _toBeDeployProductType;

    /// <summary>
    /// Returned by GetDeployTroopType; NONE means a tap deploys nothing.
    /// </summary>
    private TroopType _toBeDeployTroopType = TroopType.NONE;

    /// <summary>
    /// Set by NormalUI. Several methods use it without a null check, so they rely on NormalUI
    /// having run in this activation.
    /// </summary>
    private AttackHud _attackUI;

    /// <summary>
    /// One button per troop type from the player's own army; _presetDeploybuttons holds the mission
    /// preset troops. Each dictionary allows only one button per type.
    /// </summary>
    private Dictionary<TroopType, AttackDeployButton> _deployButtons = new Dictionary<TroopType, AttackDeployButton>();

    private Dictionary<TroopType, AttackDeployButton> _presetDeploybuttons = new Dictionary<TroopType, AttackDeployButton>();

    /// <summary>
    /// Built by CreateHeroUI with the same indexes as heroObjectsInHeroTemple.
    /// </summary>
    private List<AttackDeployButton> _heroDeployButton = new List<AttackDeployButton>();

    /// <summary>
    /// Becomes true when IsWin sees the first star or when CheckGameOver finds every enemy building
    /// destroyed. Init and NormalUI reset it.
    /// </summary>
    private bool _winBattle;

    /// <summary>
    /// Key of the scouting countdown, which calls EnterAttackMode when it expires. It is a
    /// different timer from GetAttackStartTimerKey, which schedules the attack-start request.
    /// </summary>
    private string attackStartTimerKey = "AttackStart";

    /// <summary>
    /// Key of the battle countdown, which calls EndBattle when it expires.
    /// </summary>
    private string attackEndTimerKey = "AttackEnd";

    /// <summary>
    /// Pause in seconds before ActivateResultWindow opens the result window.
    /// </summary>
    private float _delayTime = 0.1f;

    /// <summary>
    /// Yields lazily from the live list, so the list must not change while a caller is still
    /// enumerating it.
    /// </summary>
    public IEnumerable<HeroObject> presetHeroObjects
    {
        get
        {
            foreach (HeroObject heroObject in _presetHeroObjects)
            {
                yield return heroObject;
            }
        }
    }

    /// <summary>
    /// Taken from matchingData "max" in ActivateAttackMode; 0 for missions. loseTrophy comes from
    /// "min" in the same way.
    /// </summary>
    public int winTrophy { get; private set; }

    public int loseTrophy { get; private set; }

    /// <summary>
    /// Integer from matchingData "attack_event_type", cast to the enum as-is.
    /// </summary>
    public EventType bonusEventType { get; private set; }

    /// <summary>
    /// Deploying is always allowed here; the position checks below ask the defender's map whether a
    /// spot is deployable.
    /// </summary>
    protected override bool IsDeployAllowed()
    {
        return true;
    }

    protected override bool IsDeployAllowedAtPos(Vector3 worldPos)
    {
        return this.GetDefender().bgData.CanDeploy(worldPos);
    }

    protected override bool IsDeployAllowedAtTile(IntVector2 tilePos)
    {
        return this.GetDefender().bgData.CanDeploy(tilePos);
    }

    protected override TroopType GetDeployTroopType()
    {
        return this._toBeDeployTroopType;
    }

    protected override ProductType GetDeployProductType()
    {
        return this._toBeDeployProductType;
    }

    protected override PlayerData GetDefender()
    {
        return base.myPlayerData.enemyPlayerData;
    }

    protected override PlayerData GetAttacker()
    {
        return base.myPlayerData;
    }

    /// <summary>
    /// Returns the point where a troop of the given type should land when the player taps or drags
    /// at pos. On a non-deployable tile, non-trojan troops are moved by the map's fixed offset, but
    /// only while dragging and only if the moved point is deployable; otherwise pos is kept. If the
    /// tile under the original pos is an obstacle, the point is then pushed one unit away from its
    /// centre. Example: point (3,0,2) and centre (2,0,2) give direction (1,0,0), so the result is
    /// (4,0,2). Without a defender, Vector3.zero is returned.
    /// </summary>
    protected override Vector3 GetDeployablePosFromPos(TroopType deployTroopType, Vector3 pos)
    {
        Vector3 deployPos = pos;
        PlayerData defender = this.GetDefender();
        if (defender == null)
        {
            return Vector3.zero;
        }
        IntVector2 tilePos = defender.bgData.ConvertPosToTilePos(pos);
        if (!this.IsDeployAllowedAtTile(tilePos) && deployTroopType != TroopType.TROJANHORSE)
        {
            Vector3 fixedPos = pos + defender.bgData.GetFixedPosition(tilePos);
            if (base._fingerInput.isDragging && this.IsDeployAllowedAtPos(fixedPos))
            {
                deployPos = fixedPos;
            }
        }
        // The obstacle test uses the tile under the original pos, even when deployPos was moved by
        // the fixed offset.
        if (defender.bgData.GetTile(tilePos.x, tilePos.y) is BgObstacle)
        {
            deployPos += (deployPos - defender.bgData.GetTile(tilePos.x, tilePos.y).compBgTileObject.centerPoint).normalized;
        }
        return deployPos;
    }

    protected override Vector3 GetWalkablePos(Vector3 pos)
    {
        return pos;
    }

    /// <summary>
    /// True once every own troop is out and every hero counted in heroObjectsInHeroTemple has been
    /// deployed. Sleeping heroes were removed from that list during activation, so they are not
    /// waited for.
    /// </summary>
    protected override bool IsAllDeployed()
    {
        return base.myPlayerData.troopData.isAllTroopObjectsDeployed && base.myPlayerData.heroData.deployedHeroObjectCount == base.heroObjectsInHeroTemple.Count;
    }

    public bool isHeroDeployed { get; private set; }

    /// <summary>
    /// Null until ResponseAttackResult runs; the PvP result window shows a trophy count only if it
    /// is set by then.
    /// </summary>
    public AttackResultServerParam attackResult { get; private set; }

    /// <summary>
    /// Server timestamp taken in ActivateAttackMode; stays 0 for mission battles.
    /// </summary>
    public long battleStartTime { get; private set; }

    [GameObjectWeakRef]
    public string heroSelectionPrefabRes;

    /// <summary>
    /// When true, EndBattleCoroutine skips its one-second pause. Retreat in mission mode and the
    /// confirmation popup set it.
    /// </summary>
    public bool isEndImmediately { get; set; }

    public int revengeBattleId
    {
        get
        {
            return this._revengeBattleId;
        }
    }

    public bool isSceneChangeAllowed
    {
        get
        {
            return this._isSceneChangeAllowed;
        }
        set
        {
            this._isSceneChangeAllowed = value;
        }
    }

    /// <summary>
    /// Leaves the battle. In NORMAL state (still scouting), a PvP battle tells the server the match
    /// is over and then calls Exit, while a mission ends at once with a loss. In BATTLE state the
    /// battle ends normally. The guard is consumed in every state, so a call in any other state
    /// does nothing and blocks later calls until Init runs again.
    /// </summary>
    public void Retreat()
    {
        if (!this._isSceneChangeAllowed)
        {
            return;
        }
        this._isSceneChangeAllowed = false;
        if (this.state == BattleController.StateType.NORMAL)
        {
            Main.instance.backButtonAction = null;
            if (Main.instance.gameMode == Main.GameModeType.ATTACK)
            {
                // Exit is the callback, so it gets the server response as its argument;
                // ExitInterval reads PLAYER_DATA and IS_ZOOM only if that argument is a
                // dictionary.
                NetworkManager.instance.RequestMatchingEnd(new JWWW.DelegateCallbackObject2(this.Exit), base.myPlayerData.enemyPlayerData.userId, this._revengeBattleId);
            }
            else
            {
                this.isEndImmediately = true;
                this.EndBattle(null);
            }
        }
        else if (this.state == BattleController.StateType.BATTLE)
        {
            this.EndBattle(null);
        }
    }

    /// <summary>
    /// Runs the end sequence only once per battle because of _endBattleInvoked. The object
    /// parameter lets it serve directly as the end countdown's TimerManager callback.
    /// </summary>
    public void EndBattle(object args)
    {
        if (this._endBattleInvoked)
        {
            return;
        }
        // Closes a popup that is still open, such as the end-battle confirmation, before results
        // are shown.
        if (PopupManager.instance.IsPopupActive())
        {
            PopupManager.instance.Dequeue();
        }
        this._endBattleInvoked = true;
        Main.instance.backButtonAction = null;
        base.StartCoroutine(this.EndBattleCoroutine());
    }

    /// <summary>
    /// Ends the battle in a fixed order. It marks losses, clears summoned and donation troops,
    /// records dead troops, destroys shot pools, and builds the mission result or saves the replay.
    /// After one frame it sends the PvP result request, then reports air-unit usage. The result UI
    /// starts before the server replies, so the reply may arrive after the window is open.
    /// </summary>
    private IEnumerator EndBattleCoroutine()
    {
        // The progress dialog is shown only for PvP battles, which wait for the server's attack
        // result.
        if (base.currentMissionTable == null)
        {
            NguiController.instance.ShowProgressDialog();
        }
        this.ChangeAniStateBattleWin();
        // Cancels a pending attack-start request that has not fired yet.
        if (TimerManager.instance.IsTimerExist(this.GetAttackStartTimerKey()))
        {
            TimerManager.instance.RemoveTimerItem(this.GetAttackStartTimerKey());
        }
        // Puts game speed back to normal in case it was changed during the battle.
        TimerManager.instance.speed = 1f;
        if (!this.isEndImmediately)
        {
            yield return new WaitForSeconds(1f);
        }
        base.RemovePresetTroops();
        // On a loss, every deployed troop is marked dead before GetDeadDeployedTroopObjects
        // collects the dead list below.
        if (!this._winBattle)
        {
            foreach (TroopObject troopObject in base.myPlayerData.troopData.deployedTroopObjects)
            {
                troopObject.isAlive = false;
            }
        }
        if (this._winBattle)
        {
            EventManager.instance.battleResult = EventManager.battleResultState.WIN;
        }
        else
        {
            EventManager.instance.battleResult = EventManager.battleResultState.LOSE;
        }
        // Summoned troops are removed before the dead list is taken.
        base.myPlayerData.troopData.RemoveAllSummonedTroops();
        if (base.isDeployedDonationTroops)
        {
            for (int i = 0; i < base.deployedTroopObjectsInDonation.Count; i++)
            {
                base.deployedTroopObjectsInDonation[i].isAlive = false;
            }
        }
        // Taken after the loss marking above, so on a loss this covers every deployed troop.
        base.deadTroopObjects = base.myPlayerData.troopData.GetDeadDeployedTroopObjects();
        base.DestroyBgShot();
        base.DestroyTroopShot();
        // Missions work out their rewards locally; only PvP battles request a result from the
        // server below.
        if (base.currentMissionTable != null)
        {
            this.CreateMissionResult(this._winBattle);
        }
        Main.instance.myPlayerDataManager.playerData.troopData.RestoreHealthyTroops();
        this.CreateBattleResultUI(this._winBattle);
        // Replays are stripped of hero objects and saved only for PvP battles.
        if (Main.instance.gameMode == Main.GameModeType.ATTACK)
        {
            ReplayManager.instance.StripHeroObjects();
            ReplayManager.instance.SaveRecords();
        }
        // Waits one frame after the result UI starts before sending the network request.
        yield return null;
        if (base.currentMissionTable == null)
        {
            this.RequestAttackResult(new AttackResultDelegate(this.ResponseAttackResult), this._revengeBattleId);
        }
        // Deployed air share, leaving out donation troops. Example: ground troops using 20 housing
        // space plus air troops using 10 give 10*100/30 = 33 with integer division. With nothing
        // deployed the rate stays -1.
        int totalDeployedCapacity = 0;
        int airDeployedCapacity = 0;
        foreach (var deployedTroop in Main.instance.myPlayerDataManager.playerData.troopData.deployedTroopObjects)
        {
            if (deployedTroop.isDonationTroop)
            {
                continue;
            }
            totalDeployedCapacity += deployedTroop.troopProductTable.housingSpace;
            if (!deployedTroop.troopProductTable.isGroundTroop)
            {
                airDeployedCapacity += deployedTroop.troopProductTable.housingSpace;
            }
        }
        if (totalDeployedCapacity != 0)
        {
            this._deployedAirRate = airDeployedCapacity * 100 / totalDeployedCapacity;
        }
        // Reported only when both the trained and the deployed rate were computed in this battle.
        if (this._trainedAirRate >= 0 && this._deployedAirRate >= 0)
        {
            FiveRocksManager.instance.TrackAirUnitPercent(this._trainedAirRate, this._deployedAirRate);
        }
        yield break;
    }

    /// <summary>
    /// Clears popups, windows and progress bars, then moves the state to WIN or LOSE with the
    /// matching entering UI mode. WinInterval or LoseInterval then plays the music and opens the
    /// result window.
    /// </summary>
    private void CreateBattleResultUI(bool isWon)
    {
        PopupManager.instance.Clear();
        WindowManager.instance.PopWindow(null);
        NguiController.instance.RemoveProgressBarAll();
        if (isWon)
        {
            base.state = BattleController.StateType.WIN;
            base.uiMode = BattleController.UIModeType.WIN_ENTERING;
            base.StartCoroutine(this.WinInterval());
        }
        else
        {
            base.state = BattleController.StateType.LOSE;
            base.uiMode = BattleController.UIModeType.LOSE_ENTERING;
            base.StartCoroutine(this.LoseInterval());
        }
    }

    /// <summary>
    /// Applies the server's attack result to local data. A null reply is ignored. Fever mode for
    /// the next battle follows next_fever. Hero experience only goes up: local 120 and server 150
    /// give 150, while local 200 and server 150 stay at 200. Gold works the same way: finalGold
    /// 5000 against a local 4200 stores 800, and the amount actually stored is ignored. Every reply
    /// counts one BATTLE daily mission, and a win also counts one VICTORY.
    /// </summary>
    private void ResponseAttackResult(AttackResultServerParam param)
    {
        if (param == null)
        {
            return;
        }
        this.attackResult = param;
        if (this.attackResult.next_fever)
        {
            base.myPlayerData.basicData.feverMode = true;
        }
        else
        {
            base.myPlayerData.basicData.feverMode = false;
        }
        if (param.deployedHeroExpList != null)
        {
            foreach (KeyValuePair<string, int> keyValuePair in param.deployedHeroExpList)
            {
                string key = keyValuePair.Key;
                if (!string.IsNullOrEmpty(key))
                {
                    int value = keyValuePair.Value;
                    HeroObject heroObjectByHeroID = base.myPlayerData.heroData.GetHeroObjectByHeroID(key);
                    if (heroObjectByHeroID != null)
                    {
                        if (heroObjectByHeroID.exp < value)
                        {
                            heroObjectByHeroID.exp = value;
                        }
                    }
                }
            }
        }
        // A zero or negative final total means no gold sync; nectar below uses the same rule.
        if (param.finalGold > 0)
        {
            int totalGold = base.myPlayerData.bgData.totalGold;
            if (param.finalGold > totalGold)
            {
                int goldToStore = param.finalGold - totalGold;
                int storedGold = 0;
                base.myPlayerData.bgData.StoreGold(goldToStore, out storedGold);
            }
        }
        if (param.finalNectar > 0)
        {
            int totalNectar = base.myPlayerData.bgData.totalNectar;
            if (param.finalNectar > totalNectar)
            {
                int nectarToStore = param.finalNectar - totalNectar;
                int storedNectar = 0;
                base.myPlayerData.bgData.StoreNectar(nectarToStore, out storedNectar);
            }
        }
        // _winBattle was already set before this reply, because the request is sent from
        // EndBattleCoroutine after the result UI starts.
        if (this._winBattle)
        {
            Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.VICTORY, 1);
        }
        Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.BATTLE, 1);
    }

    /// <summary>
    /// Queues the confirmation popup for ending the battle. Before a win it uses the retreat texts,
    /// after a win the end-battle texts. Confirm ends the battle at once, and Cancel only closes
    /// the popup.
    /// </summary>
    private void CallBack_EndBattle()
    {
        TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
        initArgs.titleText = ((!this._winBattle) ? LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Title) : LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Title));
        initArgs.descText = ((!this._winBattle) ? LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Desc) : LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Desc));
        initArgs.resourceType = BasePopup.ResourceType.NONE;
        initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
        initArgs.firstButtonClickHandler = new TwoButtonPopup.FirstButtonClickDelegate(this.ConfirmEndBattleInPopup);
        initArgs.firstButtonArg = null;
        initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        initArgs.secondButtonClickHandler = new TwoButtonPopup.SecondButtonClickDelegate(this.CancelEndBattleInPopup);
        initArgs.secondButtonArg = null;
        initArgs.dontApplyTargetFrame = true;
        PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
    }

    /// <summary>
    /// Closes the popup first and skips the one-second pause before ending.
    /// </summary>
    private void ConfirmEndBattleInPopup(object arg)
    {
        PopupManager.instance.Dequeue();
        this.isEndImmediately = true;
        this.EndBattle(null);
    }

    private void CancelEndBattleInPopup(object arg)
    {
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// Sends the attack result with the id of a BONUS_ATTACK battle event whose start and end times
    /// strictly enclose the current server time. If several match, the last one in enumeration
    /// order wins; if none match, the id is sent as null.
    /// </summary>
    private void RequestAttackResult(AttackResultDelegate callback, int revengeBattleId)
    {
        string eventId = null;
        foreach (KeyValuePair<string, BaseEvent> keyValuePair in EventManager.instance.battleEvent)
        {
            if (keyValuePair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && keyValuePair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && keyValuePair.Value.eventType == BaseEvent.EventType.BONUS_ATTACK)
            {
                eventId = keyValuePair.Value.id;
            }
        }
        NetworkManager.instance.RequestAttackResult(callback, revengeBattleId, eventId);
    }

    /// <summary>
    /// Plays the lose music only if music is enabled, the clip id is valid and it is not already
    /// playing. It then sets the LOSE UI mode and opens the result window. There is no yield before
    /// the end, so the whole body runs inside StartCoroutine.
    /// </summary>
    private IEnumerator LoseInterval()
    {
        AudioController.StopMusic();
        if (Settings.instance.music && AudioController.IsValidAudioID("Lose") && !AudioController.IsPlaying("Lose"))
        {
            AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
        }
        base.uiMode = BattleController.UIModeType.LOSE;
        this.UIResult();
        yield break;
    }

    /// <summary>
    /// Win version of LoseInterval: it plays the win music under the same checks, sets the WIN UI
    /// mode and opens the result window.
    /// </summary>
    private IEnumerator WinInterval()
    {
        AudioController.StopMusic();
        if (Settings.instance.music && !AudioController.IsPlaying("Win") && AudioController.IsValidAudioID("Win"))
        {
            AudioController.PlayMusic("Win", Settings.instance.musicVolume);
        }
        base.uiMode = BattleController.UIModeType.WIN;
        this.UIResult();
        yield break;
    }

    /// <summary>
    /// Starts the real battle. It is called by the first successful Deploy or DeployHero, or by the
    /// scouting timer with its object argument. It switches UI and state to BATTLE, evacuates the
    /// enemy's villagers and builders, and sends the revenge-start request for revenge battles. In
    /// PvP it schedules the attack-start request after a configured delay. Leaving NORMAL also ends
    /// the scouting countdown loop, which removes its own timer.
    /// </summary>
    private void EnterAttackMode(object args = null)
    {
        if (Settings.instance.music && !AudioController.IsPlaying("AttackMusic") && AudioController.IsValidAudioID("AttackMusic"))
        {
            AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);
        }
        base.uiMode = BattleController.UIModeType.BATTLE;
        base.state = BattleController.StateType.BATTLE;
        // false re-initialises the HUD for battle; NormalUI passed true for the scouting phase.
        this._attackUI.InitAttackUI(false);
        base.myPlayerData.enemyPlayerData.troopData.TransitionVillager(TroopTransitionType.EVACUATE);
        base.myPlayerData.enemyPlayerData.troopData.EvacuateBuilders();
        if (this._revengeBattleId != -1)
        {
            NetworkManager.instance.RequestRevengeStart(new JWWW.DelegateCallbackObjectData(this.ResponseRevengeStart), this._revengeBattleId);
        }
        if (Main.instance.gameMode == Main.GameModeType.ATTACK)
        {
            if (TimerManager.instance.IsTimerExist(this.GetAttackStartTimerKey()))
            {
                TimerManager.instance.RemoveTimerItem(this.GetAttackStartTimerKey());
            }
            // This request can be cancelled before it fires: UpdatePreBattleMode removes it when
            // the first star is earned, and EndBattleCoroutine and DestroyAll remove it too.
            TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, this.GetAttackStartTimerKey(), new TimerManager.InvokeDelegate(this.OnTimerRequestAttackStart), null, ConfigDataTable.instance.attackStartSendTimeSinceEnterAttackMode);
        }
        this.AttackUI();
    }

    /// <summary>
    /// Fixed key for the attack-start request timer, kept apart from the scouting countdown key in
    /// attackStartTimerKey.
    /// </summary>
    private string GetAttackStartTimerKey()
    {
        return "ATTACK_START_TIMER_KEY";
    }

    /// <summary>
    /// Timer callback; the reply goes to the same handler as the revenge-start request.
    /// </summary>
    private void OnTimerRequestAttackStart(object arg)
    {
        NetworkManager.instance.RequestAttackStart(new JWWW.DelegateCallbackObjectData(this.ResponseRevengeStart));
    }

    /// <summary>
    /// Handles both the revenge-start and attack-start replies; neither a success nor an error
    /// triggers any action here.
    /// </summary>
    private void ResponseRevengeStart(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.NONE)
        {
            return;
        }
    }

    /// <summary>
    /// Stops all timers, including both countdowns, resets game speed and marks the UI as exiting
    /// before ExitInterval tears the battle down.
    /// </summary>
    public void Exit(object argument = null)
    {
        TimerManager.instance.Clear();
        TimerManager.instance.speed = 1f;
        base.uiMode = BattleController.UIModeType.EXITING;
        base.StartCoroutine(this.ExitInterval(argument));
    }

    /// <summary>
    /// Shows the build loading HUD, closes windows and popups, destroys battle objects and
    /// deactivates this controller. A mission then re-activates the build controller from
    /// PLAYER_DATA in the argument, or from a serialization of the current player data. PvP instead
    /// re-reads all data from the server and activates the build scene in ResponseReadAll. gameMode
    /// is read after Deactivate, which does not change it.
    /// </summary>
    private IEnumerator ExitInterval(object argument = null)
    {
        yield return base.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
        WindowManager.instance.PopAllWindow();
        PopupManager.instance.Clear();
        this.DestroyAll(false);
        this.Deactivate();
        if (Main.instance.isFirstLoading)
        {
            // During the first loading only a frame passes; otherwise the loading bar is set to 10
            // percent.
            yield return null;
        }
        else
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(10f, string.Empty));
        }
        Dictionary<string, object> playerData = null;
        // Zoom defaults to on unless the argument dictionary has IS_ZOOM.
        bool isUseZoom = true;
        if (argument != null)
        {
            Dictionary<string, object> arg = argument as Dictionary<string, object>;
            if (arg != null)
            {
                if (arg.ContainsKey("PLAYER_DATA"))
                {
                    playerData = (arg.GetObject("PLAYER_DATA") as Dictionary<string, object>);
                }
                if (arg.ContainsKey("IS_ZOOM"))
                {
                    isUseZoom = arg.GetBool("IS_ZOOM");
                }
            }
        }
        if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            if (playerData == null)
            {
                playerData = Main.instance.myPlayerDataManager.playerData.Serialize();
            }
            Main.instance.buildController.Activate(playerData, isUseZoom);
        }
        else
        {
            NetworkManager.instance.RequestReadAll(new JWWW.DelegateCallbackDictionary(this.ResponseReadAll));
        }
        this._lastBgObjects.Clear();
        yield break;
    }

    /// <summary>
    /// Activates the build scene with the freshly read player data. On a server error it returns
    /// without activating anything.
    /// </summary>
    public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic)
    {
        if (errorType != ServerErrorType.NONE)
        {
            return;
        }
        NguiController.instance.HideProgressDialog(false);
        Main.instance.buildController.Activate(myPlayerDataDic, true);
    }

    /// <summary>
    /// Looks for the next opponent. The same guard as Retreat prevents a second search while one is
    /// running.
    /// </summary>
    public void Refresh(object arg)
    {
        if (!this._isSceneChangeAllowed)
        {
            return;
        }
        this._isSceneChangeAllowed = false;
        base.StartCoroutine(this.RefreshInterval(arg));
    }

    /// <summary>
    /// Keeps the current enemy's base objects in _lastBgObjects and then calls DestroyAll(true), so
    /// the next activation can reuse the objects that already exist. Unless the search follows a
    /// revive, the town hall's produce value is spent as gold. The matching request passes a fixed
    /// enemy id when the ini flag useEnemyUID is set, otherwise -1, and DidLoadEnemyPlayerData
    /// receives the reply.
    /// </summary>
    public IEnumerator RefreshInterval(object arg)
    {
        yield return base.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
        base.uiMode = BattleController.UIModeType.NONE;
        TimerManager.instance.Clear();
        TimerManager.instance.speed = 1f;
        this._lastBgObjects = base.myPlayerData.enemyPlayerData.bgData.GetAllBgObjectsToList();
        this.DestroyAll(true);
        yield return null;
        this._isMatchingAfterRevive = false;
        if (arg != null)
        {
            Dictionary<string, object> matchingArg = arg as Dictionary<string, object>;
            if (matchingArg.ContainsKey("revive"))
            {
                this._isMatchingAfterRevive = matchingArg.GetBool("revive");
            }
        }
        if (!this._isMatchingAfterRevive)
        {
            Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.produce);
        }
        if (JWWW.instance.myIni.useEnemyUID)
        {
            NetworkManager.instance.RequestMatchingRead(new JWWW.DelegateCallbackObjectData(this.DidLoadEnemyPlayerData), base.myPlayerData.enemyPlayerData.userId, 300726L, this._isMatchingAfterRevive);
        }
        else
        {
            NetworkManager.instance.RequestMatchingRead(new JWWW.DelegateCallbackObjectData(this.DidLoadEnemyPlayerData), base.myPlayerData.enemyPlayerData.userId, -1L, this._isMatchingAfterRevive);
        }
        yield break;
    }

    /// <summary>
    /// On an error the battle is left with Exit. Otherwise this controller is deactivated and
    /// activated again with no own player data, which puts ActivateInterval in next mode, and the
    /// revenge id goes back to -1.
    /// </summary>
    private void DidLoadEnemyPlayerData(ServerErrorType errorType, object enemyPlayerData)
    {
        if (errorType != ServerErrorType.NONE)
        {
            this.Exit(null);
            return;
        }
        this.Deactivate();
        this.Activate(null, enemyPlayerData as Dictionary<string, object>, null, -1);
    }

    /// <summary>
    /// Resets per-battle state. ActivateInterval calls it on every activation, after unused assets
    /// are unloaded and before any data is loaded.
    /// </summary>
    public override void Init()
    {
        base.Init();
        this._isNextMode = false;
        this._isSceneChangeAllowed = true;
        this.isHeroDeployed = false;
        this._receivedRewardListForMission.Clear();
        this._toBeDeployTroopType = TroopType.NONE;
        this._presetHeroObjects.Clear();
        this.battleStartTime = 0L;
        this.winTrophy = 0;
        this.loseTrophy = 0;
        this.newTombsCreated.Clear();
        this.attackResult = null;
        base.deadTroopObjects.Clear();
        this._winBattle = false;
        this.isEndImmediately = false;
        this._revengeBattleId = -1;
        this._isAcquiredStarRequestSent = false;
        this._deployedAirRate = -1;
        this._trainedAirRate = -1;
    }

    /// <summary>
    /// After the base activation, a null param stops here without starting a battle.
    /// </summary>
    public override void Activate(BattleController.BattleParam param)
    {
        base.Activate(param);
        if (param == null)
        {
            return;
        }
        this.Activate(param.playerData, param.enemyPlayerData, param.missionTable, param.revengeBattleLogId);
    }

    /// <summary>
    /// Records this controller as the current battle and blocks game input during loading once the
    /// tutorial is complete. A mission table that is not a MissionInfoTable becomes null, which
    /// makes ActivateInterval run a PvP attack.
    /// </summary>
    private void Activate(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic, MissionCommonTable missionTable, int revengeBattleId = -1)
    {
        Main.instance.backButtonAction = null;
        Main.instance.currentBattleController = this;
        if (Main.instance.myPlayerDataManager.isTutorialComplete)
        {
            JGUI.instance.isGameInputAllowed = false;
        }
        MissionInfoTable missionInfoTable = null;
        if (missionTable != null)
        {
            missionInfoTable = (missionTable as MissionInfoTable);
        }
        base.StartCoroutine(this.ActivateInterval(myPlayerDataDic, enemyPlayerDataDic, missionInfoTable, revengeBattleId));
    }

    /// <summary>
    /// Loads and builds the whole battle across frames. It sets the game mode, prepares both
    /// players' data, removes sleeping heroes, sets up trojan horse and donation troops, and links
    /// the two players to each other. It then creates map, scenery, buildings, troops and heroes
    /// while advancing the loading bar, and enters NORMAL state with the scouting HUD. If
    /// ActivateAttackMode or ActivateMissionMode returns null, the coroutine stops before any
    /// object is created.
    /// </summary>
    private IEnumerator ActivateInterval(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic, MissionInfoTable missionTable, int revengeBattleId)
    {
        // On low-spec devices, hidden popups and windows are destroyed before the battle loads.
        if (JWWW.instance.myIni.lowSpec && Main.instance.myPlayerDataManager.isTutorialComplete)
        {
            PopupManager.instance.DestroyInvisibleWindows();
            WindowManager.instance.DestroyInvisibleWindows();
        }
        yield return null;
        yield return base.StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
        this.Init();
        // No own data means a Refresh reload, so next mode is used.
        if (myPlayerDataDic == null)
        {
            this._isNextMode = true;
        }
        this._revengeBattleId = revengeBattleId;
        if (missionTable == null)
        {
            Main.instance.gameMode = Main.GameModeType.ATTACK;
        }
        else
        {
            Main.instance.gameMode = Main.GameModeType.ATTACK_MISSION;
        }
        // With fresh data, a new PlayerData replaces the manager's player data; otherwise the
        // existing object is reused.
        if (myPlayerDataDic != null)
        {
            base.myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
            Main.instance.myPlayerDataManager.playerData = base.myPlayerData;
            base.myPlayerData.Deserialize(myPlayerDataDic);
            base.myPlayerData.ArrangeData();
        }
        else
        {
            base.myPlayerData = Main.instance.myPlayerDataManager.playerData;
        }
        GuildData guildData = Main.instance.guildDataManager.myGuildData;
        // Guild data is created only when none exists yet, and the result is attached to the
        // player either way.
        if (guildData == null)
        {
            guildData = new GuildData(base.myPlayerData);
            Main.instance.guildDataManager.myGuildData = guildData;
            guildData.Deserialize(myPlayerDataDic);
            guildData.ArrangeData();
        }
        base.myPlayerData.SetGuildData(guildData);
        PlayerData enemyPlayerData;
        if (Main.instance.gameMode == Main.GameModeType.ATTACK)
        {
            // ActivateAttackMode calls Exit itself before returning null.
            enemyPlayerData = this.ActivateAttackMode(enemyPlayerDataDic);
            if (enemyPlayerData == null)
            {
                yield break;
            }
        }
        else
        {
            enemyPlayerData = this.ActivateMissionMode(missionTable);
            if (enemyPlayerData == null)
            {
                yield break;
            }
        }
        base.myPlayerData.ResetGamePlayData();
        base.myPlayerData.troopData.SaveSnapshot();
        List<Player.Hero.HeroObject> heroObjectListInTemple = base.myPlayerData.heroData.GetHeroObjectListInTemple();
        if (heroObjectListInTemple != null)
        {
            base.heroObjectsInHeroTemple = heroObjectListInTemple;
        }
        // Walks backwards so RemoveAt does not skip entries. Heroes with a sleep start time are
        // left out; CreateActionLogAttackMissionResult sets that time on heroes deployed in a
        // mission.
        for (int i = base.heroObjectsInHeroTemple.Count - 1; i >= 0; i--)
        {
            if (base.heroObjectsInHeroTemple[i].sleepStartTime != 0L)
            {
                base.heroObjectsInHeroTemple.RemoveAt(i);
            }
        }
        // Next mode sets up the horse again with the id from the earlier activation; a full
        // activation stores the new id.
        if (this._isNextMode)
        {
            base.SetupTrojanHorse(this._myTrojanHorseId);
        }
        else
        {
            this._myTrojanHorseId = base.SetupTrojanHorse(null);
        }
        base.SetupDonationTroops();
        base.isDeployedDonationTroops = false;
        // The two players point at each other, so enemy-side code can reach the attacker.
        base.myPlayerData.enemyPlayerData = enemyPlayerData;
        base.myPlayerData.enemyPlayerData.enemyPlayerData = base.myPlayerData;
        base.myPlayerData.enemyPlayerData.ResetGamePlayData();
        Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
        if (!this._isNextMode)
        {
            base.CreateAudioController();
        }
        base.selectedHero = null;
        // The loading bar runs from 55 to 90 percent on the first loading and from 15 to 80
        // percent otherwise, then jumps to 100 percent.
        if (Main.instance.isFirstLoading)
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(55f, string.Empty));
        }
        else
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(15f, string.Empty));
        }
        PopupManager.instance.CreateAllPreloadWindows();
        if (Main.instance.isFirstLoading)
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(60f, string.Empty));
        }
        else
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(20f, string.Empty));
        }
        WindowManager.instance.CreateAllPreloadWindows();
        // A mission with a map resource uses its island, scroll bounds and deploy area; other
        // missions and first PvP loads use the configured bounds, and next mode only resets the
        // camera.
        if (missionTable != null)
        {
            MissionMapResourceTable missionMapResourceTable = missionTable.missionMapResourceTable;
            if (missionMapResourceTable != null)
            {
                Main.instance.quarterMapSubController.Activate(missionMapResourceTable.islandPath, missionMapResourceTable.scrollMinX, missionMapResourceTable.scrollMaxX, missionMapResourceTable.scrollMinZ, missionMapResourceTable.scrollMaxZ);
                base.deployAreaWidth = missionMapResourceTable.deployAreaWidth;
                base.deployAreaHeight = missionMapResourceTable.deployAreaHeight;
            }
            else
            {
                Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
            }
        }
        else if (!this._isNextMode)
        {
            Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
        }
        else
        {
            Main.instance.quarterMapSubController.ResetCameraTransform();
        }
        if (missionTable != null && missionTable.missionMapResourceTable != null)
        {
            // A mission map with no scenery paints the cameras at depth 0 solid black instead.
            if (string.IsNullOrEmpty(missionTable.missionMapResourceTable.sceneryPath))
            {
                foreach (Camera camera in Main.instance.quarterMapSubController.quarterMapCameras)
                {
                    if (camera.depth == 0f)
                    {
                        camera.backgroundColor = Color.black;
                        camera.clearFlags = CameraClearFlags.SolidColor;
                    }
                }
            }
            else
            {
                base.CreateScenery(missionTable.missionMapResourceTable.sceneryPath);
            }
        }
        else if (!this._isNextMode)
        {
            base.CreateScenery(this.sceneryResourcePath);
        }
        base.CreateJEffect();
        if (Main.instance.isFirstLoading)
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(65f, string.Empty));
        }
        else
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(30f, string.Empty));
        }
        yield return base.StartCoroutine(this.CreateAllBgObjectGo());
        if (Main.instance.isFirstLoading)
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(70f, string.Empty));
        }
        else
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(50f, string.Empty));
        }
        // CheckGameOver is called when a troop object is destroyed.
        base.CreateTroopObjectGo(new CallbackTroopObjectDelegate(this.CheckGameOver), null);
        if (Main.instance.isFirstLoading)
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(75f, string.Empty));
        }
        else
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(60f, string.Empty));
        }
        // Own heroes are built before enemy heroes, and each side gets its audio right after its
        // game objects.
        this.CreateHeroObjectGo(true);
        this.CreateHeroAudio(true);
        this.CreateHeroObjectGo(false);
        this.CreateHeroAudio(false);
        // Deployable tiles are tinted red for this battle; ActivateResultWindow sets them back to
        // white.
        Main.instance.quarterMapSubController.InitTileCanDeploy(Color.red);
        if (Main.instance.isFirstLoading)
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(80f, string.Empty));
        }
        else
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(70f, string.Empty));
        }
        base.CreateHeroShot();
        base.CreateTroopShot();
        base.CreateBgShot();
        base.CreateGuildMarkMaterial();
        if (Main.instance.isFirstLoading)
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(90f, string.Empty));
        }
        else
        {
            yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(80f, string.Empty));
        }
        // Refreshes the deployable area with true before play; AttackUI refreshes it with false
        // when the battle starts.
        base.myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(true);
        yield return base.StartCoroutine(NguiController.instance.SetLoadingProgress(100f, string.Empty));
        // Enabling the component starts its per-frame updates only after everything is built.
        base.enabled = true;
        yield return null;
        base.uiMode = BattleController.UIModeType.NORMAL;
        base.state = BattleController.StateType.NORMAL;
        this.NormalUI();
        Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
        // Starts a 0.5-second white-out fade and waits slightly longer than that before hiding the
        // loading HUD.
        WhiteInOut.instance.WhiteOut(0.5f);
        yield return new WaitForSeconds(0.51f);
        yield return base.StartCoroutine(NguiController.instance.DeactivateLoadingHud());
        yield return base.StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
        if (Settings.instance.music && AudioController.IsValidAudioID("BattleLobby") && !AudioController.IsPlaying("BattleLobby"))
        {
            AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
        }
        // Sound effects are muted through the SFX category volume when sound is off.
        if (Settings.instance.sound)
        {
            AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
        }
        else
        {
            AudioController.SetCategoryVolume("SFX", 0f);
        }
        WhiteInOut.instance.WhiteIn(1f);
        if (Main.instance.myPlayerDataManager.isTutorialComplete)
        {
            JGUI.instance.isGameInputAllowed = true;
        }

        // Trained air share across troops that have a product table. Example: 40 ground and 20 air
        // housing space give 20*100/60 = 33. If nothing counts, the rate stays -1 and
        // EndBattleCoroutine will not report.
        int totalTrainedCapacity = 0;
        int airTrainedCapacity = 0;
        foreach (var trainedTroop in Main.instance.myPlayerDataManager.playerData.troopData.troopObjects)
        {
            if (trainedTroop.troopProductTable == null)
                continue;
            totalTrainedCapacity += trainedTroop.troopProductTable.housingSpace;
            if (!trainedTroop.troopProductTable.isGroundTroop)
            {
                airTrainedCapacity += trainedTroop.troopProductTable.housingSpace;
            }
        }
        if (totalTrainedCapacity != 0)
        {
            this._trainedAirRate = airTrainedCapacity * 100 / totalTrainedCapacity;
        }

        yield break;
    }

    /// <summary>
    /// Builds the enemy PlayerData and guild from the matching dictionary and records the battle
    /// start time. Without a "uid" key it calls Exit and returns null. matchingData sets the win
    /// and lose trophies and the bonus event type. Its buff data goes into the player's own guild,
    /// after which troop data is arranged again. The replay recording starts next. Every undeployed
    /// own troop type except DONATION is then added to troopCounts and troopLevels with its current
    /// level.
    /// </summary>
    private PlayerData ActivateAttackMode(Dictionary<string, object> enemyPlayerDataDic)
    {
        PlayerData playerData = null;
        this.battleStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
        if (enemyPlayerDataDic != null && enemyPlayerDataDic.ContainsKey("uid"))
        {
            // The id is read as an int and widened to long for PlayerData.
            int enemyUserId = enemyPlayerDataDic.GetInt("uid");
            playerData = new PlayerData((long)enemyUserId, false);
            playerData.Deserialize(enemyPlayerDataDic);
            playerData.ArrangeData();
            GuildData guildData = new GuildData(playerData);
            Main.instance.guildDataManager.enemyGuildData = guildData;
            guildData.Deserialize(enemyPlayerDataDic);
            guildData.ArrangeData();
            playerData.SetGuildData(guildData);
            if (enemyPlayerDataDic.ContainsKey("matchingData"))
            {
                Dictionary<string, object> matchingData = enemyPlayerDataDic["matchingData"] as Dictionary<string, object>;
                if (matchingData.ContainsKey("max"))
                {
                    this.winTrophy = matchingData.GetInt("max");
                }
                if (matchingData.ContainsKey("min"))
                {
                    this.loseTrophy = matchingData.GetInt("min");
                }
                if (matchingData.ContainsKey("attack_event_type"))
                {
                    this.bonusEventType = (EventType)matchingData.GetInt("attack_event_type");
                }
                if (matchingData.ContainsKey("buffData"))
                {
                    Main.instance.guildDataManager.myGuildData.DeserializeBuffData(matchingData.GetObject("buffData") as Dictionary<string, object>);
                    base.myPlayerData.troopData.ArrangeData();
                }
            }
        }
        else
        {
            this.Exit(null);
            return null;
        }
        ReplayManager.instance.StartRecords(playerData.userId.ToString(), base.myPlayerData, playerData, false);
        foreach (KeyValuePair<TroopType, int> keyValuePair in base.myPlayerData.troopData.undeployedTroopTypeCounts)
        {
            if (keyValuePair.Key == TroopType.DONATION)
            {
                continue;
            }
            base.troopCounts.Add(keyValuePair.Key, keyValuePair.Value);
            base.troopLevels.Add(keyValuePair.Key, base.myPlayerData.troopData.GetCurrentLevelTroopProductTable(keyValuePair.Key).level);
        }
        return playerData;
    }

    /// <summary>
    /// Loads the enemy base from "Presets/Mission/" plus the mission map id; a missing resource
    /// returns null. The base's resources are emptied, then refilled from the GOLD and NECTAR
    /// entries of the player's mission progress rewards, but only when the mission table has a
    /// positive reward of that kind. If several entries of one type exist, the last one counts.
    /// Resource buildings are made fully plunderable, preset troops and heroes are created, and the
    /// own army joins unless the mission is preset-exclusive. A talk table is loaded when talkId is
    /// set.
    /// </summary>
    private PlayerData ActivateMissionMode(MissionInfoTable missionTable)
    {
        PlayerData playerData = null;
        string resName = "Presets/Mission/" + missionTable.missionMapId;
        Dictionary<string, object> playerDataFromRes = Main.instance.myPlayerDataManager.GetPlayerDataFromRes(resName);
        if (playerDataFromRes == null)
        {
            return null;
        }
        base.currentMissionTable = missionTable;
        long enemyUserId = playerDataFromRes.GetLong("uid");
        playerData = new PlayerData(enemyUserId, false);
        playerData.Deserialize(playerDataFromRes);
        playerData.bgData.EmptyAllResource();
        MissionProgressInfo missionProgressInfo = Main.instance.myPlayerDataManager.playerData.missionData.GetMissionProgressInfo(base.currentMissionTable.id);
        int missionGold = 0;
        int missionNectar = 0;
        if (missionProgressInfo != null)
        {
            foreach (MissionReward missionReward in missionProgressInfo.rewardList)
            {
                if (missionReward.type == MissionRewardType.GOLD)
                {
                    missionGold = missionReward.count;
                }
                else if (missionReward.type == MissionRewardType.NECTAR)
                {
                    missionNectar = missionReward.count;
                }
            }
        }
        if (missionTable.goldReward > 0)
        {
            int storedGold = 0;
            playerData.bgData.StoreGold(missionGold, out storedGold);
        }
        if (missionTable.nectarReward > 0)
        {
            int storedNectar = 0;
            playerData.bgData.StoreNectar(missionNectar, out storedNectar);
        }

        // A plunderable ratio of 1 makes the whole stored amount of each resource building
        // available to plunder.
        var bgObjectsByCategory = playerData.bgData.GetBgObjectsByCategory(BgTargetCategoryType.RESOURCE);
        foreach (BgObject bgObject in bgObjectsByCategory)
        {
            if (bgObject is IBgPlunderable)
            {
                (bgObject as IBgPlunderable).plunderableRatio = 1f;
            }
        }

        playerData.ArrangeData();
        this.SetupPresetTroops(missionTable);
        this.SetupPresetHero(missionTable);
        if (!base.currentMissionTable.isPresetExclusive)
        {
            foreach (KeyValuePair<TroopType, int> keyValuePair in base.myPlayerData.troopData.undeployedTroopTypeCounts)
            {
                if (keyValuePair.Key == TroopType.DONATION)
                {
                    continue;
                }
                base.troopCounts.Add(keyValuePair.Key, keyValuePair.Value);
                base.troopLevels.Add(keyValuePair.Key, base.myPlayerData.troopData.GetCurrentLevelTroopProductTable(keyValuePair.Key).level);
            }
        }
        if (!string.IsNullOrEmpty(base.currentMissionTable.talkId))
        {
            TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/MissionTalkingTable_" + base.currentMissionTable.talkId);
            if (textAsset != null)
            {
                base.currentMissionTable.missionTalkingList = MissionTalkingTable.Parse(textAsset.text);
            }
        }
        return playerData;
    }

    /// <summary>
    /// Clears mission, hero and controller references, disables this component and stops all
    /// timers. On low-spec devices the HUD object is destroyed; NormalUI fetches it again on the
    /// next activation.
    /// </summary>
    public void Deactivate()
    {
        base.currentMissionTable = null;
        base.selectedHero = null;
        Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
        Main.instance.currentBattleController = null;
        this.isHeroDeployed = false;
        Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;
        base.enabled = false;
        TimerManager.instance.Clear();
        if (JWWW.instance.myIni.lowSpec)
        {
            Hud hud = this.GetHud();
            if (hud != null && hud.gameObject != null)
            {
                UnityEngine.Object.Destroy(hud.gameObject);
            }
        }
    }

    /// <summary>
    /// Besides the base teardown, it clears the enemy's tiles, destroys enemy and preset hero
    /// objects and the selection marker, cancels the attack-start request and resets the UI mode.
    /// </summary>
    public override void DestroyAll(bool refreshMode = false)
    {
        base.DestroyAll(refreshMode);
        base.myPlayerData.enemyPlayerData.bgData.ClearTile();
        this.DestroyEnemyHeroGo();
        this.DestroyAllPresetHeroGo();
        this.DestroyHeroSelectionEffect();
        if (TimerManager.instance.IsTimerExist(this.GetAttackStartTimerKey()))
        {
            TimerManager.instance.RemoveTimerItem(this.GetAttackStartTimerKey());
        }
        base.uiMode = BattleController.UIModeType.NONE;
    }

    /// <summary>
    /// Creates hero objects only for heroes assigned to a temple. Own heroes are created at the
    /// origin and hidden until they are deployed. Enemy heroes are placed two units behind their
    /// temple's centre along negative z, deployed at once and registered with trackMap. An enemy
    /// hero whose temple id finds no BgHeroTemple is skipped.
    /// </summary>
    private void CreateHeroObjectGo(bool isMine)
    {
        PlayerData playerData = isMine ? base.myPlayerData : base.myPlayerData.enemyPlayerData;
        foreach (HeroObject heroObject in playerData.heroData.heroObjects)
        {
            if (heroObject != null)
            {
                if (!string.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
                {
                    if (isMine)
                    {
                        heroObject.CreateHeroGo(Vector3.zero, false, new CallbackHeroObjectDelegate(this.CheckGameOver));
                        heroObject.compHeroObject.gameObject.SetActive(false);
                    }
                    else
                    {
                        heroObject.currentBgHeroTemple = (playerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple);
                        if (heroObject.currentBgHeroTemple != null)
                        {
                            heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2f, false, new CallbackHeroObjectDelegate(this.CheckGameOver));
                            heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
                            playerData.heroData.DeployHero(heroObject);
                            base.trackMap.RegisterUnit(heroObject.compHeroObject, false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same filter as CreateHeroObjectGo: own temple heroes get hero and skill audio, and
    /// enemy heroes with a found temple get hero audio only.
    /// </summary>
    private void CreateHeroAudio(bool isMine)
    {
        PlayerData playerData = isMine ? base.myPlayerData : base.myPlayerData.enemyPlayerData;
        foreach (HeroObject heroObject in playerData.heroData.heroObjects)
        {
            if (heroObject != null)
            {
                if (!string.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
                {
                    if (isMine)
                    {
                        base.CreateHeroAudioController(heroObject);
                        base.CreateSkillAudioController(heroObject);
                    }
                    else
                    {
                        heroObject.currentBgHeroTemple = (playerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple);
                        if (heroObject.currentBgHeroTemple != null)
                        {
                            base.CreateHeroAudioController(heroObject);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks every enemy building alive and creates their game objects, leaving out army ship and
    /// trojan horse buildings. After a Refresh the snapshot in _lastBgObjects is handed over so
    /// existing objects are kept, and that path runs as a nested coroutine. Destroyed buildings
    /// report to CheckGameOver.
    /// </summary>
    private IEnumerator CreateAllBgObjectGo()
    {
        base.myPlayerData.enemyPlayerData.bgData.SetAllBgAlive();
        List<BgType> bgTypeToFilter = new List<BgType>();
        bgTypeToFilter.Add(BgType.ARMYSHIP);
        bgTypeToFilter.Add(BgType.TROJANHORSE);
        if (this._lastBgObjects.Count > 0)
        {
            yield return base.StartCoroutine(base.myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptExistBg(bgTypeToFilter, this._lastBgObjects, new CallbackBgObjectDelegate(this.CheckGameOver)));
            this._lastBgObjects.Clear();
        }
        else
        {
            base.myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType(bgTypeToFilter, new CallbackBgObjectDelegate(this.CheckGameOver));
        }
        this._lastBgObjects.Clear();
        yield break;
    }

    /// <summary>
    /// When skill input is handled in a frame, deploy input is not processed in that frame.
    /// </summary>
    protected override void UpdateNormalMode()
    {
        if (this.ProcessSkill())
        {
            return;
        }
        if (this.ProcessDeploy())
        {
            return;
        }
    }

    /// <summary>
    /// Checks for the first star every pre-battle update. In PvP, the first star cancels the
    /// scheduled attack-start request and sends the acquired-star request, once per battle. Returns
    /// true while game input is disallowed.
    /// </summary>
    protected override bool UpdatePreBattleMode()
    {
        this.IsWin();
        if (Main.instance.gameMode == Main.GameModeType.ATTACK && !this._isAcquiredStarRequestSent && base.myPlayerData.enemyPlayerData.bgData.starsFromBattle == 1)
        {
            if (TimerManager.instance.IsTimerExist(this.GetAttackStartTimerKey()))
            {
                TimerManager.instance.RemoveTimerItem(this.GetAttackStartTimerKey());
            }
            this._isAcquiredStarRequestSent = true;
            NetworkManager.instance.RequestAcquiredStar();
        }
        return !JGUI.instance.isGameInputAllowed;
    }

    private void OnDestroy()
    {
        this._attackUI = null;
    }

    private void OnDisable()
    {
        this._heroSelectionEffect = null;
    }

    /// <summary>
    /// A skill is ready only when the deployed hero is out, in skill input mode, and the HUD skill
    /// button is pressed.
    /// </summary>
    protected override bool IsReadyToUseSkill()
    {
        return base.myDeployedHero != null && base.myDeployedHero.isHeroSkillInputMode && base.myDeployedHero.isDeployed && this._attackUI.isPressedSkillButton;
    }

    /// <summary>
    /// Turns this controller's transform toward the target and hides the hero's skill buttons. It
    /// then fires the active skill at worldPos, leaves skill input mode and shakes the camera.
    /// </summary>
    public override void UseSkill(Vector3 worldPos)
    {
        Vector3 direction = worldPos - base.transform.position;
        base.transform.rotation = Quaternion.LookRotation(direction);
        this._attackUI.ShowSkillButtons(base.myDeployedHero.id, false);
        base.myDeployedHero.compHeroObject.UseActiveSkill(worldPos);
        base.myDeployedHero.isHeroSkillInputMode = false;
        Main.instance.quarterMapSubController.ShakeCamera();
    }

    /// <summary>
    /// The first successful deploy also starts the battle, and the troop counts on the buttons are
    /// refreshed after every deploy.
    /// </summary>
    protected override bool Deploy(Vector3 worldPos)
    {
        if (base.Deploy(worldPos))
        {
            if (base.uiMode != BattleController.UIModeType.BATTLE)
            {
                this.EnterAttackMode(null);
            }
            this.UpdateTroopUI();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The first successful hero deploy also starts the battle. If a hero is now deployed, the HUD
    /// shows the selected hero's skill buttons and the active skill button.
    /// </summary>
    public override bool DeployHero(Vector3 worldPos)
    {
        if (base.DeployHero(worldPos))
        {
            if (base.uiMode != BattleController.UIModeType.BATTLE)
            {
                this.EnterAttackMode(null);
            }
            if (base.myDeployedHero != null)
            {
                this._attackUI.ShowSkillButtons(base.selectedHero.id, true);
                this._attackUI.ChangeActiveSkillButton(base.myDeployedHero);
                this._attackUI.isHeroDeployed = true;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds a level-1 tomb on the enemy map at the tile under position, only if that tile is empty.
    /// If no level-1 tomb table exists, nothing is created. The flag records whether a hero died
    /// there.
    /// </summary>
    private void CreateTomb(Vector3 position, bool isTombForHero)
    {
        int tombLevel = 1;
        List<BgProductTable> tombProductTables = BgTable.instance.bgProductTablesForSearch[BgType.TOMB];
        BgProductTable bgProductTable = null;
        for (int i = 0; i < tombProductTables.Count; i++)
        {
            if (tombProductTables[i].level == tombLevel)
            {
                bgProductTable = tombProductTables[i];
                break;
            }
        }
        if (bgProductTable == null)
        {
            return;
        }
        IntVector2 intVector = base.myPlayerData.enemyPlayerData.bgData.ConvertPosToTilePos(position);
        BgTileObject tile = base.myPlayerData.enemyPlayerData.bgData.GetTile(intVector.x, intVector.y);
        if (tile == null)
        {
            BgObject bgObject = base.myPlayerData.enemyPlayerData.bgData.CreateNewBgTileObject(bgProductTable, intVector, false, true);
            (bgObject as BgTomb).isTombOwnerHero = isTombForHero;
            this.newTombsCreated.Add(bgObject);
        }
    }

    /// <summary>
    /// Callback for every destroyed object. A building triggers a win and EndBattle once all enemy
    /// buildings are gone, and a wall also has its neighbours rearranged. A human troop or a hero
    /// leaves a tomb. The battle then ends as a loss when every own troop, preset troop and temple
    /// hero is deployed and dead. It also ends when everything is deployed, all heroes are dead and
    /// the only troop left alive is a trojan horse.
    /// </summary>
    private void CheckGameOver(object destroyedObject)
    {
        BgObject bgObject;
        if ((bgObject = (destroyedObject as BgObject)) != null)
        {
            if (base.myPlayerData.enemyPlayerData.bgData.IsAllBgObjectsDestroyed)
            {
                this._winBattle = true;
                this.EndBattle(null);
            }
            if (bgObject.bgType == BgType.WALL)
            {
                this.ArrangeDestroyedWall(bgObject as BgWall);
            }
            return;
        }
        if (destroyedObject is TroopObject && (destroyedObject as TroopObject).troopRaceType == TroopRaceType.HUMAN)
        {
            this.CreateTomb((destroyedObject as TroopObject).position, false);
        }
        else if (destroyedObject is HeroObject)
        {
            this.CreateTomb((destroyedObject as HeroObject).position, true);
        }
        // Example: 30 own troops all deployed and dead, 5 of 5 preset troops deployed, and 2 of 2
        // temple heroes deployed and dead, so the battle ends.
        if (base.myPlayerData.troopData.isAllTroopObjectsDeployed && base.myPlayerData.troopData.isAllDeployedTroopObjectsDead && base.totalPresetTroopCount == this._deployedPresetTroopObjects.Count && base.myPlayerData.heroData.deployedHeroObjectCount == base.heroObjectsInHeroTemple.Count && base.myPlayerData.heroData.deadHeroObjectCount == base.myPlayerData.heroData.deployedHeroObjectCount)
        {
            this.EndBattle(null);
            return;
        }
        // While any own or preset troop is still undeployed, the battle goes on.
        if (!base.myPlayerData.troopData.isAllTroopObjectsDeployed || base.totalPresetTroopCount != this._deployedPresetTroopObjects.Count)
        {
            return;
        }
        List<TroopObject> aliveDeployedTroopObject = base.myPlayerData.troopData.GetAliveDeployedTroopObject();
        // Example: 29 troops dead and the trojan horse alive as the one remaining troop, with both
        // heroes dead, so the battle ends.
        if (aliveDeployedTroopObject.Count<TroopObject>() == 1 && aliveDeployedTroopObject[0].troopType == TroopType.TROJANHORSE && base.myPlayerData.heroData.deployedHeroObjectCount == base.heroObjectsInHeroTemple.Count && base.myPlayerData.heroData.deadHeroObjectCount == base.myPlayerData.heroData.deployedHeroObjectCount)
        {
            this.EndBattle(null);
        }
    }

    /// <summary>
    /// Creates the mission's preset troops from product table id and count pairs, skipping unknown
    /// ids. Ids look like presetTroop{table}_{index}, and troops are grouped by troop type. If the
    /// mission lists troops inside a trojan horse, one horse is added as a preset troop and the
    /// inner troops go to the trojan-horse dictionary. If the horse's table is missing, neither the
    /// horse nor its troops are created.
    /// </summary>
    private void SetupPresetTroops(MissionInfoTable missionTable)
    {
        foreach (KeyValuePair<int, int> presetTroop in missionTable.presetTroopList)
        {
            int productTableId = presetTroop.Key;
            int troopCount = presetTroop.Value;
            if (TroopTable.instance.troopProductTables.ContainsKey(productTableId))
            {
                TroopProductTable troopProductTable = TroopTable.instance.troopProductTables[productTableId];
                for (int i = 0; i < troopCount; i++)
                {
                    // The index restarts for each table id, so ids stay unique only while each
                    // table id appears once in the list.
                    string id = string.Format("presetTroop{0}_{1}", productTableId, i);
                    TroopObject troopObject = new TroopObject(id, troopProductTable, base.myPlayerData.troopData);
                    troopObject.ArrangeData(true, TroopObject.OwnedType.ArmyShip);
                    List<TroopObject> presetTroops;
                    if (base._presetTroopObjects.TryGetValue(troopObject.troopType, out presetTroops))
                    {
                        presetTroops.Add(troopObject);
                    }
                    else
                    {
                        presetTroops = new List<TroopObject>();
                        presetTroops.Add(troopObject);
                        base._presetTroopObjects.Add(troopObject.troopType, presetTroops);
                    }
                }
            }
        }
        if (missionTable.presetTrojanTroopList.Count > 0)
        {
            TroopProductTable trojanHorseProductTable = null;
            if (TroopTable.instance.troopProductTables.ContainsKey(missionTable.trojanHorseProductTableId))
            {
                trojanHorseProductTable = TroopTable.instance.troopProductTables[missionTable.trojanHorseProductTableId];

                string trojanHorseId = string.Format("presetTroop{0}", trojanHorseProductTable.id);
                TroopObject trojanHorseObject = new TroopObject(trojanHorseId, trojanHorseProductTable, base.myPlayerData.troopData);
                trojanHorseObject.ArrangeData(true, TroopObject.OwnedType.ArmyShip);
                List<TroopObject> presetTroops;
                if (base._presetTroopObjects.TryGetValue(trojanHorseObject.troopType, out presetTroops))
                {
                    presetTroops.Add(trojanHorseObject);
                }
                else
                {
                    presetTroops = new List<TroopObject>();
                    presetTroops.Add(trojanHorseObject);
                    base._presetTroopObjects.Add(trojanHorseObject.troopType, presetTroops);
                }
            }
            if (trojanHorseProductTable == null)
            {
                return;
            }
            foreach (KeyValuePair<int, int> trojanTroop in missionTable.presetTrojanTroopList)
            {
                int trojanProductTableId = trojanTroop.Key;
                int trojanTroopCount = trojanTroop.Value;
                if (TroopTable.instance.troopProductTables.ContainsKey(trojanProductTableId))
                {
                    TroopProductTable trojanTroopProductTable = TroopTable.instance.troopProductTables[trojanProductTableId];
                    for (int j = 0; j < trojanTroopCount; j++)
                    {
                        string trojanTroopId = string.Format("presetTrojanTroop{0}_{1}", trojanProductTableId, j);
                        TroopObject trojanTroopObject = new TroopObject(trojanTroopId, trojanTroopProductTable, base.myPlayerData.troopData);
                        trojanTroopObject.ArrangeData(true, TroopObject.OwnedType.ArmyShip);
                        List<TroopObject> trojanTroops;
                        if (base._presetTroopObjectsInTrojanHorse.TryGetValue(trojanTroopObject.troopType, out trojanTroops))
                        {
                            trojanTroops.Add(trojanTroopObject);
                        }
                        else
                        {
                            trojanTroops = new List<TroopObject>();
                            trojanTroops.Add(trojanTroopObject);
                            base._presetTroopObjectsInTrojanHorse.Add(trojanTroopObject.troopType, trojanTroops);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates one preset hero per known hero product id in the mission list; unknown ids are
    /// skipped. The list index in the id keeps repeated hero products distinct.
    /// </summary>
    private void SetupPresetHero(MissionInfoTable missionTable)
    {
        for (int i = 0; i < missionTable.presetHeroList.Count; i++)
        {
            string heroProductId = missionTable.presetHeroList[i];
            if (HeroTable.instance.heroProductTables.ContainsKey(heroProductId))
            {
                string id = string.Format("presetHero{0}_{1}", heroProductId, i);
                HeroProductTable heroProductTable = HeroTable.instance.heroProductTables[heroProductId];
                HeroObject heroObject = new HeroObject(id, base.myPlayerData.heroData, heroProductTable, null, string.Empty);
                heroObject.ArrangeData(true);
                this._presetHeroObjects.Add(heroObject);
            }
        }
    }

    /// <summary>
    /// Destroys each preset hero's skills before its game object, then empties the list.
    /// </summary>
    private void DestroyAllPresetHeroGo()
    {
        foreach (HeroObject heroObject in this._presetHeroObjects)
        {
            if (heroObject.heroObjectGo)
            {
                heroObject.compHeroObject.DestroyAllSkill(true);
                heroObject.DestroyHeroGo();
            }
        }
        this._presetHeroObjects.Clear();
    }

    /// <summary>
    /// Works out mission rewards locally. Plundered gold and nectar are capped by free storage:
    /// capacity 10000, stored 9000 and plundered 1500 give 1000. Hero experience is the HERO_EXP
    /// reward scaled by the destruction rate: 500 at 64 percent gives (int)(500*64/100) = 320,
    /// split across deployed heroes, and the amount returned is recorded. Gems count only on
    /// completion, and only positive GEM entries. Progress is then saved with the star count and
    /// the action log is sent.
    /// </summary>
    private void CreateMissionResult(bool isComplete)
    {
        if (base.currentMissionTable == null)
        {
            return;
        }
        MissionProgressInfo missionProgressInfo = Main.instance.myPlayerDataManager.playerData.missionData.GetMissionProgressInfo(base.currentMissionTable.id);
        int destroyedRate = base.myPlayerData.enemyPlayerData.bgData.destroyedRate;
        List<MissionReward> rewards = new List<MissionReward>();
        int gem = 0;
        int getGoldFromMissionBattle = 0;
        int getNectarFromMissionBattle = 0;
        int plunderedGold = base.myPlayerData.enemyPlayerData.bgData.totalPlunderedGold;
        if (plunderedGold > 0)
        {
            MissionReward goldReward = new MissionReward();
            goldReward.type = MissionRewardType.GOLD;
            int goldSpace = base.myPlayerData.bgData.totalGoldCapacity - base.myPlayerData.bgData.totalGold;
            goldReward.count = ((goldSpace < plunderedGold) ? goldSpace : plunderedGold);
            getGoldFromMissionBattle = goldReward.count;
            rewards.Add(goldReward);
        }
        int plunderedNectar = base.myPlayerData.enemyPlayerData.bgData.totalPlunderedNectar;
        if (plunderedNectar > 0)
        {
            MissionReward nectarReward = new MissionReward();
            nectarReward.type = MissionRewardType.NECTAR;
            int nectarSpace = base.myPlayerData.bgData.totalNectarCapacity - base.myPlayerData.bgData.totalNectar;
            nectarReward.count = ((nectarSpace < plunderedNectar) ? nectarSpace : plunderedNectar);
            getNectarFromMissionBattle = nectarReward.count;
            rewards.Add(nectarReward);
        }
        float heroExpTotal = 0f;
        // Without progress info there is no hero experience or gem reward to read.
        for (int i = 0; missionProgressInfo != null && i < missionProgressInfo.rewardList.Count; i++)
        {
            if (missionProgressInfo.rewardList[i].type == MissionRewardType.HERO_EXP)
            {
                heroExpTotal = (float)missionProgressInfo.rewardList[i].count;
                break;
            }
        }
        // Experience is given only when there is a reward, at least one deployed hero and some
        // destruction.
        if (heroExpTotal > 0f && base.myPlayerData.heroData.deployedHeroObjectCount > 0 && destroyedRate > 0)
        {
            int expCount = (int)(heroExpTotal * (float)destroyedRate / 100f);
            List<HeroObject> deployedHeroes = new List<HeroObject>();
            foreach (HeroObject item in base.myPlayerData.heroData.deployedHeroObjects)
            {
                deployedHeroes.Add(item);
            }
            int distributedExp = base.myPlayerData.heroData.DistributeHeroExp(expCount, deployedHeroes);
            MissionReward expReward = new MissionReward();
            expReward.type = MissionRewardType.HERO_EXP;
            expReward.count = distributedExp;
            rewards.Add(expReward);
        }
        if (isComplete && missionProgressInfo != null)
        {
            for (int j = 0; j < missionProgressInfo.rewardList.Count; j++)
            {
                if (missionProgressInfo.rewardList[j].type == MissionRewardType.GEM)
                {
                    if (missionProgressInfo.rewardList[j].count > 0)
                    {
                        MissionReward gemReward = new MissionReward();
                        gemReward.type = MissionRewardType.GEM;
                        gemReward.count = missionProgressInfo.rewardList[j].count;
                        gem = gemReward.count;
                        rewards.Add(gemReward);
                    }
                }
            }
        }
        this._receivedRewardListForMission = rewards;
        base.myPlayerData.missionData.UpdateMissionProgressInfo(base.currentMissionTable.id, isComplete, base.myPlayerData.enemyPlayerData.bgData.starsFromBattle, rewards);
        this.CreateActionLogAttackMissionResult(gem, getGoldFromMissionBattle, getNectarFromMissionBattle, destroyedRate);
    }

    /// <summary>
    /// Sends the mission action log. Dead troops are counted by troop type name, leaving out
    /// external troops, trojan horses and donation troops, which only set their own flags. Every
    /// deployed hero gets the current server time as its sleep start, and the town hall flag is set
    /// if a town hall or mission town hall was destroyed.
    /// </summary>
    private void CreateActionLogAttackMissionResult(int gem, int gold, int nectar, int destroyedRate)
    {
        Dictionary<string, object> deadTroopCounts = new Dictionary<string, object>();
        List<object> deployedHeroIds = new List<object>();
        bool isTrojanHorseDeployed = false;
        bool isDonationTroopDeployed = false;
        bool isTownHallDestroyed = false;
        TroopData troopData = Main.instance.myPlayerDataManager.playerData.troopData;
        foreach (TroopObject troopObject in troopData.deployedTroopObjects)
        {
            if (!troopObject.isExternal)
            {
                if (troopObject.troopType == TroopType.TROJANHORSE)
                {
                    isTrojanHorseDeployed = true;
                }
                else if (troopObject.isDonationTroop)
                {
                    isDonationTroopDeployed = true;
                }
                else
                {
                    string key = troopObject.troopType.ToString();
                    if (!troopObject.isAlive)
                    {
                        if (deadTroopCounts.ContainsKey(key))
                        {
                            // Values are stored as object, so the count is converted back to int
                            // before it is incremented.
                            int deadCount = Convert.ToInt32(deadTroopCounts[key]);
                            deadTroopCounts[key] = ++deadCount;
                        }
                        else
                        {
                            deadTroopCounts.Add(troopObject.troopType.ToString(), 1);
                        }
                    }
                }
            }
        }
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        foreach (HeroObject heroObject in heroData.deployedHeroObjects)
        {
            heroObject.sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            deployedHeroIds.Add(heroObject.id);
        }
        List<BgObject> destroyedBgObjects = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.GetDestroyedBgObjects();
        if (destroyedBgObjects != null)
        {
            foreach (BgObject destroyedBgObject in destroyedBgObjects)
            {
                if (destroyedBgObject.bgType == BgType.TOWNHALL || destroyedBgObject.bgType == BgType.MISSIONTOWNHALL)
                {
                    isTownHallDestroyed = true;
                    break;
                }
            }
        }
        NetworkManager.instance.RequestActionLogMission(base.currentMissionTable.id, gold, nectar, gem, isTownHallDestroyed, deadTroopCounts, deployedHeroIds, isTrojanHorseDeployed, destroyedRate, null, isDonationTroopDeployed, ActionLogType.MISSION_ATTACK_END);
    }

    /// <summary>
    /// Fever mode only applies to PvP attacks; missions always report false.
    /// </summary>
    public override bool IsFeverMode()
    {
        if (Main.instance.gameMode == Main.GameModeType.ATTACK)
        {
            return base.myPlayerData.basicData.feverMode;
        }
        return false;
    }

    /// <summary>
    /// Only the player's own deaths can end the battle; enemy troop deaths are ignored here.
    /// </summary>
    public override void OnDeathMyTroop(object destroyedObject)
    {
        this.CheckGameOver(destroyedObject);
    }

    public override void OnDeathEnemyTroop(object destroyedObject)
    {
    }

    /// <summary>
    /// Always creates seven villagers for the enemy, with owner id 1 in PvP and 2 in missions.
    /// </summary>
    protected override void CreateVillagers()
    {
        int ownerId = 1;
        if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            ownerId = 2;
        }
        for (int i = 0; i < 7; i++)
        {
            base.myPlayerData.enemyPlayerData.troopData.CreateNewVillgerObject(false, true, TroopRaceType.HUMAN, ownerId);
        }
    }

    /// <summary>
    /// Builders are refreshed only for PvP bases.
    /// </summary>
    protected override void CreateBuilders()
    {
        if (Main.instance.gameMode == Main.GameModeType.ATTACK)
        {
            base.myPlayerData.enemyPlayerData.bgData.RefreshBuilders(false);
        }
    }

    protected override Hud GetHud()
    {
        return this._attackUI;
    }

    /// <summary>
    /// Selects a troop type for deploy without touching the HUD buttons.
    /// </summary>
    public void SetDeployTroopType(TroopType troopType)
    {
        this._toBeDeployProductType = ProductType.TROOP;
        this._toBeDeployTroopType = troopType;
    }

    /// <summary>
    /// Write-only pass-through to the HUD flag that IsReadyToUseSkill reads.
    /// </summary>
    public bool isPressActiveButton
    {
        set
        {
            this._attackUI.isPressedSkillButton = value;
        }
    }

    /// <summary>
    /// Builds the scouting-phase HUD. It resets the win flag, activates the attack HUD and keeps
    /// its component, and creates hero and troop buttons. It then presses the first hero button,
    /// else the first own troop button, else the first preset button, in dictionary enumeration
    /// order. The hero selection marker is created hidden. Only PvP runs the scouting countdown;
    /// missions wait for the first deploy.
    /// </summary>
    private void NormalUI()
    {
        this._winBattle = false;
        NguiController.instance.ActivateHud(NguiController.HudType.Attack);
        this._attackUI = NguiController.instance.attackHud.GetComponent<AttackHud>();
        this._attackUI.onInitFinishedHandler = new AttackHud.OnFinishInitialization(this.OnInitFinish);
        this._attackUI.InitAttackUI(true);
        this.CreateHeroUI();
        this.CreateTroopDeployUI();
        this.UpdateTroopUI();
        if (base.heroObjectsInHeroTemple.Count > 0)
        {
            this._heroDeployButton.ElementAt(0).Process();
        }
        else if (this._deployButtons.Count > 0)
        {
            this._deployButtons.ElementAt(0).Value.Process();
        }
        else if (this._presetDeploybuttons.Count > 0)
        {
            this._presetDeploybuttons.ElementAt(0).Value.Process();
        }
        if (!string.IsNullOrEmpty(this.heroSelectionPrefabRes))
        {
            this._heroSelectionEffect = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject);
            if (this._heroSelectionEffect != null)
            {
                this._heroSelectionEffect.SetActive(false);
            }
        }
        if (Main.instance.gameMode != Main.GameModeType.ATTACK_MISSION)
        {
            base.StartCoroutine(this.ShowRemainStartBattleTime());
        }
    }

    private void OnInitFinish()
    {
    }

    /// <summary>
    /// Refreshes the deployable area for battle and, in PvP only, starts the battle countdown.
    /// </summary>
    private void AttackUI()
    {
        base.myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(false);
        if (Main.instance.gameMode == Main.GameModeType.ATTACK)
        {
            base.StartCoroutine(this.ShowRemainEndBattleTime());
        }
    }

    /// <summary>
    /// Creates a deploy button for each troop type in troopCounts. A single trojan horse uses the
    /// player's trojan horse building level, a single donation entry uses the guild hall level, and
    /// everything else uses troopLevels. Preset types get their own buttons with the first object's
    /// level, and empty groups are skipped. The count passed to ArrangeDeployButtons covers own
    /// troop buttons only.
    /// </summary>
    private void CreateTroopDeployUI()
    {
        this._deployButtons.Clear();
        this._presetDeploybuttons.Clear();
        this._attackUI.InitDeployButtons();
        int deployButtonCount = 0;
        foreach (KeyValuePair<TroopType, int> keyValuePair in base.troopCounts)
        {
            AttackDeployButton attackDeployButton = null;
            if (keyValuePair.Key == TroopType.TROJANHORSE && keyValuePair.Value == 1)
            {
                attackDeployButton = this._attackUI.CreateDeployButton(keyValuePair.Key, keyValuePair.Value, base.myPlayerData.bgData.cachedTrojanHorse.bgProductTable.level, false);
            }
            else if (keyValuePair.Key == TroopType.DONATION && keyValuePair.Value == 1)
            {
                attackDeployButton = this._attackUI.CreateDeployButton(keyValuePair.Key, keyValuePair.Value, base.myPlayerData.bgData.cachedGuildHall.bgProductTable.level, false);
            }
            else
            {
                attackDeployButton = this._attackUI.CreateDeployButton(keyValuePair.Key, keyValuePair.Value, base.troopLevels[keyValuePair.Key], false);
            }
            if (attackDeployButton != null)
            {
                deployButtonCount++;
                this._deployButtons.Add(keyValuePair.Key, attackDeployButton);
                attackDeployButton.isPressed = false;
            }
        }
        foreach (KeyValuePair<TroopType, List<TroopObject>> presetTroops in this._presetTroopObjects)
        {

            if (presetTroops.Value.Count == 0)
            {
                continue;
            }
            TroopObject troopObject = presetTroops.Value.ElementAt<TroopObject>(0);
            int level = troopObject.troopProductTable.level;
            AttackDeployButton presetDeployButton = this._attackUI.CreateDeployButton(presetTroops.Key, presetTroops.Value.Count, level, true);
            if (presetDeployButton != null)
            {
                this._presetDeploybuttons.Add(presetTroops.Key, presetDeployButton);
                presetDeployButton.isPressed = false;
            }
        }
        this._attackUI.ArrangeDeployButtons(deployButtonCount);
    }

    /// <summary>
    /// Creates one hero button per temple hero with the same index, then sets up the HUD's skill
    /// button and skill effect.
    /// </summary>
    private void CreateHeroUI()
    {
        int count = base.heroObjectsInHeroTemple.Count;
        this._heroDeployButton = new List<AttackDeployButton>();
        for (int i = 0; i < count; i++)
        {
            this._heroDeployButton.Add(this._attackUI.CreateHeroDeployButton(i, false, base.heroObjectsInHeroTemple[i]));
        }
        NguiController.instance.attackHud.GetComponent<AttackHud>().InitSkillButton();
        NguiController.instance.attackHud.GetComponent<AttackHud>().InitSkillEffect();
    }

    /// <summary>
    /// Scouting countdown. It adds a timer that calls EnterAttackMode after attackScoutTime, unless
    /// the timer already exists. Each frame while the UI is NORMAL it updates the label, but only
    /// when the remaining time changes. Once the mode changes, whether by the timer or by an early
    /// deploy, it removes the timer so EnterAttackMode cannot fire again.
    /// </summary>
    private IEnumerator ShowRemainStartBattleTime()
    {
        if (!TimerManager.instance.IsTimerExist(this.attackStartTimerKey))
        {
            TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, this.attackStartTimerKey, new TimerManager.InvokeDelegate(this.EnterAttackMode), null, ConfigDataTable.instance.attackScoutTime);
        }
        this._attackUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_RemainStartBattleTime);
        long oldRemainedTime = 0L;
        while (uiMode == BattleController.UIModeType.NORMAL)
        {
            long currentRemainedTime = TimerManager.instance.GetRemainingTime(this.attackStartTimerKey);
            if (currentRemainedTime != oldRemainedTime)
            {
                oldRemainedTime = currentRemainedTime;
                this._attackUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainedTime);
            }
            yield return null;
        }
        TimerManager.instance.RemoveTimerItem(this.attackStartTimerKey);
        yield break;
    }

    /// <summary>
    /// Battle countdown. Its timer calls EndBattle after attackTime, and the label updates each
    /// frame while the UI is in BATTLE mode. Once EndBattleCoroutine moves the UI to a result mode,
    /// the loop stops and removes the timer.
    /// </summary>
    private IEnumerator ShowRemainEndBattleTime()
    {
        if (!TimerManager.instance.IsTimerExist(this.attackEndTimerKey))
        {
            TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, this.attackEndTimerKey, new TimerManager.InvokeDelegate(this.EndBattle), null, ConfigDataTable.instance.attackTime);
        }
        this._attackUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_RemainEndBattleTime);
        long oldRemainedTime = 0L;
        while (uiMode == BattleController.UIModeType.BATTLE)
        {
            long currentRemainingTime = TimerManager.instance.GetRemainingTime(this.attackEndTimerKey);
            if (currentRemainingTime != oldRemainedTime)
            {
                oldRemainedTime = currentRemainingTime;
                this._attackUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainingTime);
            }
            yield return null;
        }
        TimerManager.instance.RemoveTimerItem(this.attackEndTimerKey);
        yield break;
    }

    /// <summary>
    /// Copies the remaining counts onto existing buttons, own troops from troopCounts and preset
    /// troops from the current list sizes.
    /// </summary>
    private void UpdateTroopUI()
    {
        foreach (KeyValuePair<TroopType, int> keyValuePair in base.troopCounts)
        {
            AttackDeployButton attackDeployButton;
            if (this._deployButtons.TryGetValue(keyValuePair.Key, out attackDeployButton))
            {
                attackDeployButton.UpdateTroopCount(keyValuePair.Value);
            }
        }
        foreach (KeyValuePair<TroopType, List<TroopObject>> presetTroops in this._presetTroopObjects)
        {
            AttackDeployButton presetDeployButton = null;
            if (this._presetDeploybuttons.TryGetValue(presetTroops.Key, out presetDeployButton))
            {
                presetDeployButton.UpdateTroopCount(presetTroops.Value.Count);
            }
        }
    }

    /// <summary>
    /// Handles a tap on a troop or hero button. Choosing any real type leaves hero skill input
    /// mode. Other buttons in the tapped group and every button in the other group are released.
    /// For HERO it releases other hero buttons and moves the selection marker. It selects HERO
    /// while isHeroDeployed is false; otherwise it selects no troop type and keeps the HERO product
    /// only if some temple hero is still undeployed. For a troop it releases hero buttons and
    /// selects the type only if deployable troops remain, otherwise NONE.
    /// </summary>
    public void OnDeployButtonClick(TroopType selectedButtonTroopType, bool isSelectedPresetTroop)
    {
        if (base.myDeployedHero != null && selectedButtonTroopType != TroopType.NONE)
        {
            base.myDeployedHero.isHeroSkillInputMode = false;
        }
        if (isSelectedPresetTroop != base.isPresetTroop)
        {
            base.isPresetTroop = isSelectedPresetTroop;
        }
        foreach (AttackDeployButton attackDeployButton in isSelectedPresetTroop ? this._presetDeploybuttons.Values : this._deployButtons.Values)
        {
            if (attackDeployButton.deployTroopType != selectedButtonTroopType)
            {
                attackDeployButton.isPressed = false;
            }
        }
        foreach (AttackDeployButton otherDeployButton in (!isSelectedPresetTroop) ? this._presetDeploybuttons.Values : this._deployButtons.Values)
        {
            otherDeployButton.isPressed = false;
        }
        if (selectedButtonTroopType == TroopType.HERO)
        {
            for (int i = 0; i < base.heroObjectsInHeroTemple.Count; i++)
            {
                if (this._attackUI.heroDeployButtons[i].currentHeroObject != base.selectedHero)
                {
                    this._attackUI.heroDeployButtons[i].isPressed = false;
                }
            }
            if (this._heroSelectionEffect != null)
            {
                // The marker follows a live selected hero and is hidden for a dead one.
                if (base.selectedHero.isAlive)
                {
                    this.SetHeroSelectEffect(base.selectedHero, true);
                }
                else
                {
                    this.SetHeroSelectEffect(null, false);
                }
            }
            if (!this.isHeroDeployed)
            {
                this._toBeDeployTroopType = TroopType.HERO;
                this._selectedButtonTroopType = TroopType.HERO;
                this._toBeDeployProductType = ProductType.HERO;
            }
            else
            {
                this._toBeDeployTroopType = TroopType.NONE;
                this._selectedButtonTroopType = TroopType.NONE;
                bool isAllHeroDeployed = true;
                foreach (HeroObject heroObject in base.heroObjectsInHeroTemple)
                {
                    if (!heroObject.isDeployed)
                    {
                        isAllHeroDeployed = false;
                        break;
                    }
                }
                if (isAllHeroDeployed)
                {
                    this._toBeDeployProductType = ProductType.NONE;
                }
                else
                {
                    this._toBeDeployProductType = ProductType.HERO;
                }
            }
        }
        else
        {
            int heroCount = base.heroObjectsInHeroTemple.Count;
            for (int j = 0; j < heroCount; j++)
            {
                this._heroDeployButton[j].isPressed = false;
            }
            // Counts from the preset or own pool, depending on which group was tapped.
            int deployableTroopObjectCount = base.GetDeployableTroopObjectCount(selectedButtonTroopType, isSelectedPresetTroop);
            if (deployableTroopObjectCount > 0)
            {
                this._selectedButtonTroopType = selectedButtonTroopType;
                this._toBeDeployProductType = ProductType.TROOP;
                this._toBeDeployTroopType = selectedButtonTroopType;
            }
            else
            {
                this._selectedButtonTroopType = TroopType.NONE;
                this._toBeDeployProductType = ProductType.NONE;
                this._toBeDeployTroopType = TroopType.NONE;
            }
        }
    }

    /// <summary>
    /// Rebuilds the marker if it was lost and a prefab is set; if instantiation fails it returns.
    /// Deactivating only hides it. Otherwise it is moved to the hero at unit scale and shown only
    /// for a deployed hero. When the hero's object is active, the marker becomes a child of it and
    /// a rotation-fixing coroutine starts on the hero, so it ends with that hero object.
    /// </summary>
    public override void SetHeroSelectEffect(HeroObject selectedHero, bool activate)
    {
        if (this._heroSelectionEffect == null && !string.IsNullOrEmpty(this.heroSelectionPrefabRes))
        {
            this._heroSelectionEffect = (UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject);
            if (this._heroSelectionEffect != null)
            {
                this._heroSelectionEffect.SetActive(false);
            }
            else
            {
                return;
            }
        }
        if (!activate)
        {
            this._heroSelectionEffect.SetActive(false);
            return;
        }
        if (selectedHero == null)
        {
            return;
        }
        this._heroSelectionEffect.transform.position = selectedHero.position;
        this._heroSelectionEffect.transform.localScale = Vector3.one;
        if (selectedHero.isDeployed)
        {
            this._heroSelectionEffect.SetActive(true);
        }
        else
        {
            this._heroSelectionEffect.SetActive(false);
        }
        if (selectedHero.compHeroObject != null && selectedHero.compHeroObject.gameObject.activeSelf)
        {
            this._heroSelectionEffect.transform.parent = selectedHero.compHeroObject.transform;
            selectedHero.compHeroObject.StartCoroutine(this.HeroSelectionEffectFixedRotation());
        }
    }

    /// <summary>
    /// Resets world rotation every frame while the marker is active, so the parent hero's turning
    /// does not spin it.
    /// </summary>
    private IEnumerator HeroSelectionEffectFixedRotation()
    {
        while (this._heroSelectionEffect != null && this._heroSelectionEffect.activeSelf)
        {
            this._heroSelectionEffect.transform.rotation = Quaternion.identity;
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// Marks the battle as won once the enemy base has given at least one star, and relabels a
    /// visible end-battle button. Once won, later calls return at once.
    /// </summary>
    private void IsWin()
    {
        if (this._winBattle)
        {
            return;
        }
        if (base.myPlayerData.enemyPlayerData != null && base.myPlayerData.enemyPlayerData.bgData.starsFromBattle == 0)
        {
            return;
        }
        this._winBattle = true;
        if (this._attackUI != null && this._attackUI.endBattleButtonGo != null && this._attackUI.endBattleButtonGo.gameObject.activeInHierarchy)
        {
            this._attackUI.endBattleButtonGo.GetComponentsInChildren<UILabel>(true)[0].text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_EndBattle);
        }
    }

    private void DestroyHeroSelectionEffect()
    {
        if (this._heroSelectionEffect != null)
        {
            UnityEngine.Object.Destroy(this._heroSelectionEffect);
        }
    }

    /// <summary>
    /// Opens the result window on a coroutine so it can wait _delayTime first.
    /// </summary>
    private void UIResult()
    {
        base.StartCoroutine(this.ActivateResultWindow());
    }

    /// <summary>
    /// Restores normal speed, waits briefly, then opens the mission result window with its rewards,
    /// or the PvP result window. The PvP window shows plunder, destruction rate, stars, revenge
    /// flag and, if the server reply has already arrived, trophies. Deployable tiles go back to
    /// white afterwards.
    /// </summary>
    private IEnumerator ActivateResultWindow()
    {
        TimerManager.instance.speed = 1f;
        yield return new WaitForSeconds(this._delayTime);
        if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            MissionWindow.InitArguments arguments = default(MissionWindow.InitArguments);
            arguments.isMissionSuccess = this._winBattle;
            arguments.doneMissionId = base.currentMissionTable.id;
            arguments.receivedRewardListForMissision = this._receivedRewardListForMission;
            arguments.windowType = MissionWindow.WindowType.RESULT;
            WindowManager.instance.PushWindow<MissionWindow>(arguments, true);
        }
        else
        {
            AttackBattleResultWindow.InitArguments initArgs = new AttackBattleResultWindow.InitArguments();
            initArgs.alreadyWin = this._winBattle;
            initArgs.gold = base.myPlayerData.enemyPlayerData.bgData.totalPlunderedGold;
            initArgs.nectar = base.myPlayerData.enemyPlayerData.bgData.totalPlunderedNectar;
            if (this.attackResult != null)
            {
                initArgs.trophy = this.attackResult.trophyToAdd;
            }
            initArgs.destroyedRate = base.myPlayerData.enemyPlayerData.bgData.destroyedRate;
            initArgs.starCount = base.myPlayerData.enemyPlayerData.bgData.starsFromBattle;
            initArgs.isRevengeBattle = (this._revengeBattleId != -1);
            WindowManager.instance.PushWindow<AttackBattleResultWindow>(initArgs, true);
        }
        Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
        yield break;
    }

    /// <summary>
    /// Runs the exit sequence directly, without the timer clearing, speed reset and EXITING mode
    /// that Exit applies first.
    /// </summary>
    public void Close()
    {
        base.StartCoroutine(this.ExitInterval(null));
    }
}
