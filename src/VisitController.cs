/*
 * Shows a friend's base during a visit. Activate builds PlayerData for the local player and for
 * the friend, links each as the other's enemyPlayerData, and starts ActivateInterval.
 * ActivateInterval moves the loading bar forward while it spawns the scenery, effect and audio
 * objects, plus the friend's buildings, villagers and temple heroes. While enabled, Update reloads
 * the game after too long without input and turns taps on the friend's tiles into the building
 * menu. Exit calls DestroyAll before Deactivate because every destroy step reaches the friend
 * through _myPlayerData.enemyPlayerData, and Deactivate clears that link. Exit then hands the
 * serialized local data back to the build controller.
 */
using Player;
using Player.Bg;
using Player.Hero;
using Player.Mission;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LocalizationSystem;

public class VisitController : MonoBehaviour
{
    [GameObjectWeakRef]
    public string sceneryResourcePath = "System/Bg/Scenery/Scenery_NormalSky";

    [GameObjectWeakRef]
    public string jEffectResourcePath = "Effect/JEffect_Build_Prefab";

    [GameObjectWeakRef]
    public string audioResourcePath = "Audio/AudioController_Build_Prefab";

    /// <summary>
    /// The local player's data. After Activate it is the same object as
    /// Main.instance.myPlayerDataManager.playerData.
    /// </summary>
    private PlayerData _myPlayerData { get; set; }

    /// <summary>
    /// The visited friend's data, which other methods reach as _myPlayerData.enemyPlayerData.
    /// </summary>
    private PlayerData _friendPlayerData { get; set; }

    #region [ Member Variable ]
    private GameObject _goScenery;
    private JEffect _compJEffect;
    private GameObject _goAudioController;
    #endregion
    /// <summary>
    /// The friend's temple heroes that are not asleep, filled by Activate.
    /// </summary>
    public List<HeroObject> heroObjectsInHeroTemple = new List<HeroObject>();

    public HeroObject selectedHero;

    #region [ Unity Method ]
    public void Exit()
    {
        // Game time goes back to normal speed before leaving.
        TimerManager.instance.speed = 1f;
        StartCoroutine(ExitInterval());
    }

    private IEnumerator ExitInterval()
    {
        // The build loading screen covers the teardown. DestroyAll must come before Deactivate,
        // which removes the friend link that the destroy steps use.
        yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
        DestroyAll();
        Deactivate();
        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10.0f, String.Empty));
        // The build controller is rebuilt from the serialized local player data.
        Main.instance.buildController.Activate(Main.instance.myPlayerDataManager.playerData.Serialize(), true);
    }

    public void FriendRequest()
    {
        // The result arrives in DidFriendRequest.
        NetworkManager.instance.RequestFriendRequest(this._myPlayerData.enemyPlayerData.userId, this.DidFriendRequest);
    }

    public void DidFriendRequest(ServerErrorType errorType, System.Object data)
    {
        PopupManager.instance.Dequeue();
        // The server answer is read as a bool success flag.
        bool isSuccess = (bool)data;
        if (isSuccess)
        {
            OneButtonPopup.InitArguments param = new OneButtonPopup.InitArguments();
            param.titleText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSentTitle);
            param.descText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSentDesc);
            param.resourceType = BasePopup.ResourceType.NONE;
            param.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            // The confirm button only closes the popup, through CancelRequest.
            param.buttonClickHandler = CancelRequest;
            param.buttonArg = null;

            PopupManager.instance.Enqueue<OneButtonPopup>(param, BasePopup.PopupType.NORMAL);
        }
        else
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
        }

        // These steps run after both success and failure: the friend is recorded as requested and
        // the visit HUD is initialised again.
        Main.instance.myPlayerDataManager.playerData.socialData.ResetRecommendFriendConnectedTime();
        Main.instance.myPlayerDataManager.AddRequestFriendList(this._myPlayerData.enemyPlayerData.userId);
        NguiController.instance.visitHud.GetComponent<VisitHud>().Init();
    }

    private void CancelRequest(System.Object arg)
    {
        PopupManager.instance.Dequeue();
    }
    #endregion
    #region [ Activate & Deactivate ]
    /// <summary>
    /// Clears only the local player reference; nothing else is reset here.
    /// </summary>
    public void Init()
    {
        _myPlayerData = null;
    }

    public void Activate(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> friendPlayerDataDic, MissionInfoTable missionTable)
    {
        // Starting the idle timer at the current server time keeps Update from reloading right
        // away.
        JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

        Main.instance.backButtonAction = null;

        // Input is blocked during loading only after the tutorial is complete. ActivateInterval
        // turns it back on at the end.
        if (Main.instance.myPlayerDataManager.isTutorialComplete)
        {
            JGUI.instance.isGameInputAllowed = false;
        }

        Main.instance.gameMode = Main.GameModeType.VISIT;
        Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;

        if (myPlayerDataDic != null)
        {
            // A fresh local PlayerData replaces the manager's current data and is then filled from
            // the dictionary. Without a dictionary, the existing data is reused.
            this._myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
            Main.instance.myPlayerDataManager.playerData = this._myPlayerData;
            this._myPlayerData.Deserialize(myPlayerDataDic);
            this._myPlayerData.ArrangeData();
        }
        else
        {
            this._myPlayerData = Main.instance.myPlayerDataManager.playerData;
        }

        GuildData guildData = Main.instance.guildDataManager.myGuildData;
        // Guild data is built from the local dictionary only when none is cached yet.
        if (guildData == null)
        {
            guildData = new GuildData(this._myPlayerData);
            Main.instance.guildDataManager.myGuildData = guildData;
            guildData.Deserialize(myPlayerDataDic);
            guildData.ArrangeData();
        }

        this._myPlayerData.SetGuildData(guildData);

        // The friend's id comes from the "uid" entry of the friend dictionary. After ArrangeData,
        // the friend's game-play data is reset.
        long friendPlayerUid = friendPlayerDataDic.GetLong("uid");
        this._friendPlayerData = new PlayerData(friendPlayerUid, false);
        this._friendPlayerData.Deserialize(friendPlayerDataDic);
        this._friendPlayerData.ArrangeData();
        this._friendPlayerData.ResetGamePlayData();

        heroObjectsInHeroTemple = _friendPlayerData.heroData.GetHeroObjectListInTemple();
        // Walking backwards lets RemoveAt drop sleeping heroes, those with a non-zero
        // sleepStartTime, without skipping the next item.
        for(int i = heroObjectsInHeroTemple.Count -1; i >= 0; i--)
        {
            if(heroObjectsInHeroTemple[i].sleepStartTime != 0)
            {
                heroObjectsInHeroTemple.RemoveAt(i);
            }
        }
        
        // The two players point at each other. The spawn, destroy and input code below reaches the
        // friend through this link.
        this._myPlayerData.enemyPlayerData = this._friendPlayerData;
        this._myPlayerData.enemyPlayerData.enemyPlayerData = this._myPlayerData;

        StartCoroutine(this.ActivateInterval());
    }
    #endregion

    /// <summary>
    /// Moves the loading bar from 40 to 100 while the visit loads, then fades from the loading
    /// screen to the visit HUD. Each yield return null gives up one frame between steps.
    /// </summary>
    private IEnumerator ActivateInterval()
    {
        // On low-spec devices, hidden popups and windows are destroyed before unused assets are
        // unloaded.
        if (JWWW.instance.myIni.lowSpec)
        {
            PopupManager.instance.DestroyInvisibleWindows();
            WindowManager.instance.DestroyInvisibleWindows();
        }

        yield return null;
        yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40.0f, String.Empty));

        this.selectedHero = null;

        Main.instance.quarterMapSubController.InitTileCanDeploy(Color.red);

        yield return null;
        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60.0f, String.Empty));

        // The map camera is limited by the scroll bounds from ConfigDataTable.
        Main.instance.quarterMapSubController.Activate(null,
        ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX,
        ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);

        this.CreateScenery();
        this.CreateJEffect();
        // Buildings must exist before heroes, because CreateEnemyHeroObjectGo places each hero at
        // its temple building's centerPoint.
        this.CreateAllBgObjectGo();
        this.CreateTroopObjectGo();
        this.CreateAudioController();
        this.CreateEnemyHeroObjectGo();

        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70.0f, String.Empty));
        // From this point Update runs the idle check, the camera and tap handling.
        this.enabled = true;

        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80.0f, String.Empty));
        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100.0f, String.Empty));

        NguiController.instance.visitHud.GetComponent<VisitHud>().Init();

        Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;

        // Waiting 0.51 seconds lets the 0.5-second white-out finish before the loading HUD is
        // removed.
        WhiteInOut.instance.WhiteOut(0.5f);
        yield return new WaitForSeconds(0.51f);

        yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
        yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

        NguiController.instance.ActivateHud(NguiController.HudType.Visit);

        WhiteInOut.instance.WhiteIn(1.0f);
        // Input comes back only when Activate blocked it, which is after the tutorial.
        if (Main.instance.myPlayerDataManager.isTutorialComplete)
        {
            JGUI.instance.isGameInputAllowed = true;
        }
    }

    /// <summary>
    /// Leaves visit mode but keeps the spawned objects, which DestroyAll removes. It clears the
    /// friend link, so it must run after DestroyAll.
    /// </summary>
    public void Deactivate()
    {
        this.selectedHero = null;
        Main.instance.buildController.CloseBgMenu();

        Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
        Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;
        Main.instance.quarterMapSubController.Deactivate();
        
        this.enabled = false;
        TimerManager.instance.Clear();
        // On low-spec devices the visit HUD is destroyed rather than kept.
        if (JWWW.instance.myIni.lowSpec)
        {
            Destroy(NguiController.instance.visitHud.gameObject);
        }
    }
    #region [ Game Object ]
    /// <summary>
    /// Removes every object ActivateInterval spawned, then pops all windows, removes progress bars
    /// and hides the HUD.
    /// </summary>
    public void DestroyAll()
    {
        this.DestroyScenery();

        this.DestroyHeroGo();
        this.DestroyAllBgObjectGo();
        this.DestroyTroopObjectGo();
        this.DestroyJEffect();
        this.DestroyAudioController();

        
        WindowManager.instance.PopAllWindow();
        NguiController.instance.RemoveProgressBarAll();
        
        NguiController.instance.ActivateHud(NguiController.HudType.None);
    }

    private void CreateScenery()
    {
        // Positioned at (22, 0, -22) moved by 35 times QUATER_CAMERA_POS in the opposite
        // direction.
        _goScenery = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.sceneryResourcePath),
            new Vector3(22, 0, -22) - QuarterMapSubController.QUATER_CAMERA_POS * 35, Quaternion.Euler(0, 0, 0)) as GameObject;


        // Each moving plane gets the map camera and its orthographic size range, then rescales
        // once at creation.
        Effect_MovingPlaneForOrthoCamera[] movingPlanes = _goScenery.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
        foreach (Effect_MovingPlaneForOrthoCamera movingPlane in movingPlanes)
        {
            movingPlane.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
            movingPlane.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
            movingPlane.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
            movingPlane.UpdateScale();
        }
    }

    private void DestroyScenery()
    {
        GameObject goScenery = _goScenery;
        Destroy(goScenery);
        _goScenery = null;
    }

    private void CreateJEffect()
    {
        GameObject goJEffect = ResourceManager.instance.LoadResource<GameObject>(this.jEffectResourcePath);
        // If the prefab is missing, the scene simply runs without this effect.
        if (!goJEffect) { return; }

        GameObject goInstance = (GameObject)GameObject.Instantiate(goJEffect, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.Euler(0, 0, 0));
        _compJEffect = goInstance.GetComponent<JEffect>();
    }

    private void DestroyJEffect()
    {
        if (_compJEffect != null)
        {
            Destroy(_compJEffect.gameObject);
            _compJEffect = null;
        }
    }

    private void CreateAudioController()
    {
        GameObject goAudioController = ResourceManager.instance.LoadResource<GameObject>(this.audioResourcePath);
        if (!goAudioController) { return; }
        _goAudioController = GameObject.Instantiate(goAudioController) as GameObject;
    }

    private void DestroyAudioController()
    {
        // All audio stops before the controller object is destroyed.
        AudioController.StopAll();
        Destroy(_goAudioController);
        _goAudioController = null;
    }

    void DestroyHeroGo()
    {
        // Heroes are read from the friend's data, and each hero's skills are destroyed before its
        // GameObject.
        IEnumerable<HeroObject> heroObjects = this._myPlayerData.enemyPlayerData.heroData.heroObjects;

        foreach (HeroObject heroObject in heroObjects)
        {
            if (heroObject.compHeroObject != null)
            {
                heroObject.compHeroObject.DestroyAllSkill(true);
            }
            heroObject.DestroyHeroGo();
        }
    }

    #region [ Create ] Hero
    private void CreateEnemyHeroObjectGo()
    {
        IEnumerable<HeroObject> heroObjects = this._myPlayerData.enemyPlayerData.heroData.heroObjects;

        if (heroObjects != null && heroObjects.Count() > 0)
        {
            foreach (HeroObject heroObject in heroObjects)
            {
                    // Only heroes assigned to a temple are spawned. A temple id that does not
                    // resolve to a BgHeroTemple leaves the hero out.
                    if (heroObject.currentBgHeroTempleId != null && heroObject.currentBgHeroTempleId != string.Empty)
                {
                    heroObject.currentBgHeroTemple = this._myPlayerData.enemyPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;

                    if (heroObject.currentBgHeroTemple != null)
                    {
                        // Spawns the hero at the temple's centre, stores that point on the hero
                        // component and registers the hero as deployed.
                        heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint);
                        heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
                        this._myPlayerData.enemyPlayerData.heroData.DeployHero(heroObject);
                    }
                }
            }
        }
    }
    #endregion
    #region [ Create, Destroy ] BgObject
    private void CreateAllBgObjectGo()
    {
        // All buildings are marked alive before their GameObjects are created.
        this._myPlayerData.enemyPlayerData.bgData.SetAllBgAlive();

        List<BgType> ignoredBgTypeList = new List<BgType>();
        // Army ships and Trojan horses are not shown during a visit.
        ignoredBgTypeList.Add(BgType.ARMYSHIP);
        ignoredBgTypeList.Add(BgType.TROJANHORSE);
        this._myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType(ignoredBgTypeList, null);
    }

    private void DestroyAllBgObjectGo()
    {
        this._myPlayerData.enemyPlayerData.bgData.DestroyAllBgObjectGo();
        // Also clears the map path finder's current path.
        Main.instance.quarterMapSubController.pathFinder.ClearPath();
    }
    #endregion
    #region [ Create ] TroopObject
    private void CreateTroopObjectGo()
    {
        // Adds seven human villagers to the friend's troop data, each with defaultBuildingLevel 1.
        for (int i = 0; i < 7; i++)
        {
            this._myPlayerData.enemyPlayerData.troopData.CreateNewVillgerObject(false, true, Player.Troop.TroopRaceType.HUMAN, defaultBuildingLevel: 1);
        }
    }
    #endregion
    private void DestroyTroopObjectGo()
    {
        this._myPlayerData.enemyPlayerData.troopData.DestroyAllTroopGo();
    }
    #endregion
    #region [ Property ] - showReloadingPopup
    /// <summary>
    /// Set once the idle-reload popup is shown. Nothing here clears it, so afterwards Update does
    /// nothing.
    /// </summary>
    protected bool _showReloadingPopup = false;
    public bool showReloadingPopup
    {
        get { return _showReloadingPopup; }
    }
    #endregion

    #region [ Update ]
    void Update()
    {
        if (_showReloadingPopup) { return; }

        // Idle timeout: with reloadTimeWhenNoInput at 300 and the last input at 1000, the popup
        // appears once server time passes 1300. A last-input time of zero or an unfinished
        // tutorial turns this check off.
        if (JGUI.instance.lastInputedTime != 0 &&
            Main.instance.myPlayerDataManager.isTutorialComplete &&
            JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > ConfigDataTable.instance.reloadTimeWhenNoInput)
        {
            // Pending action logs are forced to the server before the popup appears; its OK button
            // calls Main.instance.Reload.
            Main.instance.myPlayerDataManager.SyncActionLogData(null, isSyncImmediate: true, isSyncRemainActionLogOnly: false, isForceToSync: true);

            PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title), LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc),
                delegate (object arg)
                {
                    Main.instance.Reload();
                }, BasePopup.PopupType.SYSTEM, isShowOnce: false, canBeDestroyedCausedByStaticPopup: true);
            // Lets the device sleep again under its system setting while the popup waits.
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            _showReloadingPopup = true;
            return;
        }


        Main.instance.quarterMapSubController.UpdateCamera();

        this.UpdateNormalMode();
    }

    /// <summary>
    /// The tile under the finger when the touch began. A release opens a menu only if this was set.
    /// </summary>
    private BgTileObject _selectedBgTileObject;

    /// <summary>
    /// The last tile passed to ClickBgObject, or null once the menu has been closed.
    /// </summary>
    public BgTileObject selectedMoveBgObject;

    /// <summary>
    /// Opens the building menu for a tile, or closes it when given null. The menu is closed first
    /// and then opened again for the new tile.
    /// </summary>
    private void ClickBgObject(BgTileObject selectedBgObject)
    {


        selectedMoveBgObject = selectedBgObject;
        if (selectedBgObject != null)
        {
            if (Settings.instance.sound && AudioController.IsValidAudioID("BgSelect"))
            {
                AudioController.Play("BgSelect");
            }

            JTransform_ScaleCurve jscale = selectedBgObject.compBgObject.centerGo.GetComponent<JTransform_ScaleCurve>();
            jscale.Play();
            NguiController.instance.bgMenuUi.CloseBgMenu();
            NguiController.instance.bgMenuUi.OpenBgMenu(selectedBgObject, false);
        }
        else
        {
            NguiController.instance.bgMenuUi.CloseBgMenu();
        }
    }

    /// <summary>
    /// Handles taps on the friend's tiles, using only the first entry in JGUI's finger inputs.
    /// Nothing happens while game input is blocked.
    /// </summary>
    void UpdateNormalMode()
    {
        if (!JGUI.instance.isGameInputAllowed)
        {
            return;
        }

        if (JGUI.instance.fingerInputs.Count > 0)
        {
            JGUI.FingerInput fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;

            if (fingerInput.touchPhase == TouchPhase.Ended)
            {
                if (_selectedBgTileObject != null)
                {
                    // The menu opens for the tile under the release point, which need not be the
                    // tile touched at Began. A drag, or a release over no tile, closes the menu. A
                    // release whose ray hits nothing changes nothing.
                    if (fingerInput.isRayhit)
                    {
                        BgTileObject bgTileObject = _myPlayerData.enemyPlayerData.bgData.GetBgTileObject(Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition));
                        if (bgTileObject != null && !fingerInput.isDragging)
                        {
                            ClickBgObject(bgTileObject);
                        }
                        else
                        {
                            ClickBgObject(null);

                        }
                    }
                    // Cleared on every release so the next tap starts fresh.
                    _selectedBgTileObject = null;

                }
                else
                {
                    // A release with no tile touched at Began closes the menu.
                    ClickBgObject(null);
                }
            }
            else if (fingerInput.touchPhase == TouchPhase.Began)
            {
                // A touch that lands on a tile stores it. A touch that misses leaves the earlier
                // value in place.
                if (fingerInput.isRayhit)
                {
                    BgTileObject bgTileObject = _myPlayerData.enemyPlayerData.bgData.GetBgTileObject(Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition));
                    if (bgTileObject != null)
                    {
                        _selectedBgTileObject = bgTileObject;
                    }
                }
            }
        }
    }
    #endregion
}
