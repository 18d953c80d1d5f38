/*
 * Sets up a test scene where heroes for two sides can be spawned and fought, and where background
 * tiles can be selected, dragged and placed by touch. The Start coroutine loads the HUD scene,
 * config tables and map, links two PlayerData objects as each other's enemy, and then wires a
 * TouchController to the three touch handlers. OnGUI gives buttons to deploy a hero by product id
 * to either side, start the battle, or drop a wall tile near the camera. Update steers own heroes
 * with mouse clicks. The touch handlers run a small state machine over the inherited state,
 * lastState and didSaveLastState fields, moving between NORMAL, single-object move and
 * multi-object group move.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JGUI;
using ConfigData;
using Player;
using Player.Troop;
using Player.PlayerDataExtension;
using Player.Ability;
using Player.Hero;
using Player.Hero.FSM;
using LocalizationSystem;
using GeneralEffect;
using Player.Event;
using Player.Bg;

/// <summary>
/// Registers itself as Main.instance.currentController at the end of Start, so the shared touch and
/// menu code calls the overrides below.
/// </summary>
public class CompnentTestScript : BaseController 
{
    /// <summary>
    /// Main.instance is read right after this prefab is instantiated in Start, so the prefab must
    /// provide the Main singleton.
    /// </summary>
    public GameObject mainPrefab;
    /// <summary>
    /// Overwritten in Start with Main.instance.quarterMapSubController, so any value set in the
    /// inspector is replaced.
    /// </summary>
    public QuarterMapSubController quarterMapSubController;
    public GameObject tileRefreshManagerPrefab;
    public GameObject JEffect_AttackController;
    private List<TroopObject> troopObjectList = new List<TroopObject>();
    /// <summary>
    /// The opposing side, built with index 1 and false, while myPlayerData is built with index 0
    /// and true; Start links the two both ways as enemies.
    /// </summary>
    PlayerData enermyPlayerData = new PlayerData(1, false);
    private FingerInput _fingerInput;
    private float _buttonHoldTime;

    private Vector2 scrollPosition = Vector2.zero;
    /// <summary>
    /// Text typed in the OnGUI field; "Deploy Hero" uses it as the key into
    /// HeroTable.instance.heroProductTables.
    /// </summary>
    private string longString = string.Empty;
    private bool _isAutoDeployMode = false;

    bool isDeployed = false;
    bool isSelect = false;
    bool isStartBattle = false;
    /// <summary>
    /// Set on mouse down when the ray hits a CompHeroObject, and kept only if that hero belongs to
    /// myPlayerData.
    /// </summary>
    CompHeroObject selectedHeroObject;
    private int createdTroopObjectCount;
    /// <summary>
    /// Counter turned into the new hero's id string; it is shared by both sides and grows on every
    /// deploy, so ids do not repeat within a run.
    /// </summary>
    int num = 0;
    /// <summary>
    /// OnGUI toggle choosing the side a deployed hero joins: true for myPlayerData, false for the
    /// enemy.
    /// </summary>
    bool isMine = false;

	// Use this for initialization
	IEnumerator Start () 
    {
        // Start returns IEnumerator, so Unity runs it as a coroutine; the yield after
        // LoadLevelAdditive gives the NguiHud scene a frame to load before NguiController is used
        // below.
        myPlayerData = new PlayerData(0, true);
        GameObject tileRefreshManager = Instantiate(tileRefreshManagerPrefab) as GameObject;
        tileRefreshManager.name = tileRefreshManagerPrefab.name;
        Application.LoadLevelAdditive("NguiHud");
        yield return null;
        GameObject mainObject = Instantiate(mainPrefab) as GameObject;
        // The game mode is set to TEST on the Main singleton before the Main object is deactivated
        // and its sub-controller is taken over here.
        Main.instance.gameMode = Main.GameModeType.TEST;
        mainObject.SetActive(false);
        quarterMapSubController = Main.instance.quarterMapSubController;
        ResourceManager.instance.SetAtlas();
        quarterMapSubController.LoadBgIslandMaterials();
        // Tables are registered before any of their instances are read: LocalizationTable is used
        // at the loading message and ConfigDataTable for the scroll bounds just below, and
        // HeroTable and BgTable later in OnGUI.
        TableManager.instance.AddTable<ConfigDataTable>();
        TableManager.instance.AddTable<GuildWarConfigDataTable>();
        TableManager.instance.AddTable<LoadingTipTable>();
        TableManager.instance.AddTable<LocalizationTable>();
        TableManager.instance.AddTable<Player.Basic.BasicTable>();

        TableManager.instance.AddTable<Player.Hero.HeroTable>();
        TableManager.instance.AddTable<Player.Bg.BgTable>();
        TableManager.instance.AddTable<Player.Troop.TroopTable>();
        TableManager.instance.AddTable<Player.Skill.SkillTable>();
        TableManager.instance.AddTable<Player.Mission.MissionTable>();
        TableManager.instance.AddTable<Player.Social.SocialTable>();
        TableManager.instance.AddTable<ShopTable>();
        TableManager.instance.AddTable<Player.Achievement.AchievementTable>();
        TableManager.instance.AddTable<Player.Hint.HintTable>();
        TableManager.instance.AddTable<Player.BanWords.BanWordsTable>();
        TableManager.instance.AddTable<Player.Guild.GuildTable>();
        TableManager.instance.AddTable<Player.Boosting.Tables.BoostingTable>();
        
        NguiController.instance.HideProgressDialog(false);
        // Waits until the loading progress coroutine finishes before the map is activated.
        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(5f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_Login)));

        // Activates the map with the scroll limits from ConfigDataTable; the first argument is
        // passed as null here.
        quarterMapSubController.Activate(
            null,
            ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
        // The group used by every multi-select branch of the touch handlers, built with a null
        // argument.
        multiSelectableObjectGroup = new BgMultiSelectableObject(null);
        JGUI.instance.isGameInputAllowed = true;

        // Each side is set as the other's enemy before ArrangeData runs on both, and myPlayerData
        // is handed to the player data manager.
        myPlayerData.enemyPlayerData = enermyPlayerData;
        enermyPlayerData.enemyPlayerData = myPlayerData;
        Main.instance.myPlayerDataManager.playerData = myPlayerData;
        myPlayerData.ArrangeData();
        enermyPlayerData.ArrangeData();
        Instantiate(JEffect_AttackController);
        
        yield return null;


        // The touch controller is created last, one frame after setup. Update only drives it once
        // it is non-null, so no touch reaches the handlers while Start is still loading.
        _touchController = new TouchController();
        _touchController.OnTouchBeganHandler += OnTouchBegan;
        _touchController.OnTouchMovedHandler += OnTouchMoved;
        _touchController.OnTouchEndedHandler += OnTouchEnded;
        Main.instance.currentController = this;
	}
	
	// Update is called once per frame
	void Update () 
    {

        if (quarterMapSubController != null)
        {
            
            // After "Start Battle" the camera is updated each frame, except while a hero is held
            // for a move order (isSelect).
            if (isStartBattle)
            {
                if (!isSelect)
                {
                    quarterMapSubController.UpdateCamera();
                }
            }
            else
            {
                switch (state)
                {
                    case BaseController.StateType.TRY_PRODUCT_DRAG:
                    case BaseController.StateType.SELECT_MOVE_DRAG:
                    case BaseController.StateType.SELECT_MULTI_MOVE_DRAG:
                        break;
                    default:
                     
                        break;
                }
            }
        }
        
        if(_touchController != null)
        {
            // The touch controller's Update is where OnTouchBegan, OnTouchMoved and OnTouchEnded
            // get called.
            _touchController.Update();
        }

        // Mouse down casts only against the Default layer; NameToLayer gives the layer index and 1
        // << index turns it into a mask, so Default (layer 0) gives mask 1.
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            Ray ray = JGUI.instance.RaycastCamera.ScreenPointToRay(Input.mousePosition);
            selectedHeroObject = null;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default")))
            {
                isSelect = true;
                selectedHeroObject = hit.transform.GetComponent<CompHeroObject>();
            }
            // Selection is dropped if nothing with a CompHeroObject was hit or the hero belongs to
            // the enemy, so only own heroes can be ordered.
            if (selectedHeroObject == null || selectedHeroObject.heroObject.playerData != myPlayerData)
            {
                isSelect = false;
            }
        }        
        // On release over a hit on JGUI's rayHitLayer, the held hero gets that point as its target
        // and switches to MOVE_TO_POINT; isSelect is cleared whether or not the ray hit.
        if (isSelect && Input.GetMouseButtonUp(0))
        {
            RaycastHit hit;
            Ray ray = JGUI.instance.RaycastCamera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << JGUI.instance.rayHitLayer))
            {
                selectedHeroObject.SetTargetByPosition( hit.point);
                selectedHeroObject.fsm.PerformTransition(HeroTransitionType.MOVE_TO_POINT, true);
            }
            
            isSelect = false;
        }
	}

    Vector3 raycast()
    {
        if (JGUI.instance.RaycastCamera != null)
        {
            RaycastHit hit;
            Ray ray = JGUI.instance.RaycastCamera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << JGUI.instance.rayHitLayer))
            {
                return hit.point;
            }
        }
        else
        {
        }

        return Vector3.zero;
    }

    

    private void CreateTroop(Vector3 worldpos, bool isMine)
    {
    }

    /// <summary>
    /// Unity calls OnGUI several times per frame for layout and input events; GUILayout.Button
    /// returns true only on the event where the click happens, so each press acts once.
    /// </summary>
    private void OnGUI()
    {

                GUILayout.BeginHorizontal();
                longString = GUILayout.TextField(longString, GUILayout.Width(300));
                isMine = GUILayout.Toggle(isMine, "IsMine??");
                GUILayout.EndHorizontal();


            
        HeroObject heroObject = null;
        if (GUILayout.Button("Deploy Hero"))
        {
            
            // Ids not found in heroProductTables do nothing. A valid id creates a hero with id
            // num, spawns it at (10,0,-10) for own side or (32,0,-32) for the enemy, and deploys
            // it.
            if (HeroTable.instance.heroProductTables.ContainsKey(longString))
            {
                if (isMine)
                {
                    heroObject = myPlayerData.heroData.CreateNewHeroById(num.ToString(), longString);
                    heroObject.CreateHeroGo(new Vector3(10, 0, -10), true, null);
                    myPlayerData.heroData.DeployHero(heroObject);
                    num++;
                }

                else
                {
                    heroObject = enermyPlayerData.heroData.CreateNewHeroById(num.ToString(), longString);
                    heroObject.CreateHeroGo(new Vector3(32, 0, -32), true, null);
                    enermyPlayerData.heroData.DeployHero(heroObject);
                    num++;
                }
                
                // When the hero's product table names a shot prefab, a JPool pool is created for
                // it under shotName so the shots can be taken from the pool.
                if (!string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath))
                {
                    JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1);
                }

            }
        }

        // Sets isStartBattle, which lets Update move the camera, and sends LOST_TARGET to every
        // deployed hero on both sides so their state machines begin acting.
        if (GUILayout.Button("Start Battle"))
        {
            isStartBattle = true;
            foreach (var hero in myPlayerData.heroData.deployedHeroObjects)
            {
                hero.compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
            }
            foreach (var hero in enermyPlayerData.heroData.deployedHeroObjects)
            {
                hero.compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
            }
        }

        // Places the first WALL product from BgTable at a free tile near the camera parent's
        // position, and records that tile as both the old and the new moved coordinate.
        if (GUILayout.Button("Make Wall"))
        {
            List<BgProductTable> test = BgTable.instance.bgProductTablesForSearch[BgType.WALL];
            QuarterMapSubController qms = Main.instance.quarterMapSubController;

            Vector3 cameraPosition = qms.quarterMapCameraParentGo.transform.position;

            IntVector2 cameraTileCoord = qms.GetAvailableTile(cameraPosition, 1);
            IntVector2 pos = new IntVector2(cameraTileCoord.x,cameraTileCoord.y);
            BgTileObject tileObject = myPlayerData.bgData.CreateNewBgTileObject(test[0], pos, true, true);
            _movedOldTileCoord = pos;
            _movedNewTileCoord = pos;
        }
        
    }

    #region ControllTest


    public void OnTouchBegan(BgObject bgObject, FingerInput fingerInput)
    {
        // With more than one finger down, a drag state is stepped back to its non-drag state and
        // the old state is saved. For example, SELECT_MOVE_DRAG becomes SELECT_MOVE with lastState
        // SELECT_MOVE_DRAG, and OnTouchEnded restores it because didSaveLastState is true.
        if (JGUI.instance.fingerInputs.Count > 1)
        {
            switch (state)
            {
                case BaseController.StateType.SELECT_MOVE_DRAG:
                    lastState = state;
                    state = BaseController.StateType.SELECT_MOVE;
                    didSaveLastState = true;
                    break;

                case BaseController.StateType.SELECT_MULTI_MOVE_DRAG:
                    lastState = state;
                    state = BaseController.StateType.SELECT_MULTI_MOVE;
                    didSaveLastState = true;
                    break;
            }
        }

        // In NORMAL a touch resets the long-press timer and remembers the touched object if it is
        // active. A touch on nothing clears the selection, while a touch on an inactive object
        // leaves the previous selection as it was.
        if (state == BaseController.StateType.NORMAL)
        {
            _buttonHoldingTime = 0f;
            if (bgObject != null)
            {
                if (bgObject.compBgObject.gameObject.activeSelf)
                {
                    _selectedBgObject = bgObject;
                }
            }
            else
            {
                _selectedBgObject = null;
            }
        }

        // Needs _selectedBgObject to be set. Tile y runs along negative world z, so the hit is
        // tested as (x, -z) against an enlarged rect around the guide tile. A hit inside starts a
        // drag and stores the finger's offset from the tile centre: guide (4,6) and hit
        // (5.2,0,-6.9) give centre (4.5,0,-6.5) and offset (0.7,0,-0.4).
        if (state == BaseController.StateType.SELECT_MOVE || state == BaseController.StateType.SELECT_MOVE_DRAG)
        {
            _oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;
            int tileSize = _selectedBgObject.bgResourceTable.tileSize;
            Rect touchRect = new Rect(_bgGuideTileCoord.x, _bgGuideTileCoord.y, tileSize, tileSize);
            touchRect = GetLargeTouchRect(touchRect);

            if (touchRect.Contains(new Vector2(_oldSelectedMoveBgObjectHitPos.x, -_oldSelectedMoveBgObjectHitPos.z)))
            {
                state = BaseController.StateType.SELECT_MOVE_DRAG;
                _offsetSelectedMoveBgObject = fingerInput.currentRayhitPosition - (new Vector3(_bgGuideTileCoord.x + 0.5f, 0f, -_bgGuideTileCoord.y - 0.5f));
            }

            // Cleared on every touch start, so OnTouchEnded can tell a plain tap from a touch that
            // moved the object.
            _didSelectMoved = false;
        }

        // Same hit test for a multi-selection, using the group's rect. A hit records the tile
        // under the finger, minus the stored offset, as the drag's start tile, gives it to the
        // group, and switches to SELECT_MULTI_MOVE_DRAG.
        if (state == BaseController.StateType.SELECT_MULTI_MOVE || state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG || state == BaseController.StateType.SELECT_MULTI_ROTATE)
        {

            _oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;
            Rect multiSelectRect = multiSelectableObjectGroup.GetMultiSelectRect();
            multiSelectRect = GetLargeTouchRect(multiSelectRect);

            if (multiSelectRect.Contains(new Vector2(_oldSelectedMoveBgObjectHitPos.x, -_oldSelectedMoveBgObjectHitPos.z)))
            {
                int tileSize = multiSelectableObjectGroup.standardSelectableObject.bgObject.bgResourceTable.tileSize;
                _selectBeginTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, tileSize, 2);
                multiSelectableObjectGroup.SetCorrectVecByClick(_selectBeginTileCoord);
                state = BaseController.StateType.SELECT_MULTI_MOVE_DRAG;
            }

            _didSelectMoved = false;
        }

    }

    public void OnTouchMoved(BgObject bgObject, FingerInput fingerInput)
    {
        // Same multi-finger step-back as in OnTouchBegan, so a second finger stops a drag in
        // progress.
        if (JGUI.instance.fingerInputs.Count > 1)
        {
            switch (state)
            {
                case BaseController.StateType.SELECT_MOVE_DRAG:
                    lastState = state;
                    state = BaseController.StateType.SELECT_MOVE;
                    didSaveLastState = true;
                    break;

                case BaseController.StateType.SELECT_MULTI_MOVE_DRAG:
                    lastState = state;
                    state = BaseController.StateType.SELECT_MULTI_MOVE;
                    didSaveLastState = true;
                    break;
            }
        }

        // Long press: the timer grows only while the finger ray hits something, the finger is not
        // dragging and an object is selected. Past 0.5 seconds (about 31 frames at 60 fps) a tile
        // object under the finger enters move mode and starts dragging at once.
        if (state == BaseController.StateType.NORMAL)
        {
            if (fingerInput.isRayhit && !fingerInput.isDragging && _selectedBgObject != null)
            {
                _buttonHoldingTime += Time.deltaTime;
                if (_buttonHoldingTime > 0.5f)
                {
                    _buttonHoldingTime = 0f;
                    if (_selectedBgObject is BgTileObject && bgObject != null)
                    {
                        BgTileObject tileObject = _selectedBgObject as BgTileObject;
                        Vector3 initialPos = _selectedBgObject.compBgObject.transform.position;

                        // The guide tile starts at the object's current tile, and the finger
                        // offset is kept so the object does not jump to sit under the finger.
                        _bgGuideTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(initialPos);

                        _offsetSelectedMoveBgObject = fingerInput.currentRayhitPosition - (new Vector3(_bgGuideTileCoord.x + 0.5f, 0f, -_bgGuideTileCoord.y - 0.5f));
                        EnterSelectMoveMode(tileObject);
                        if (!(bgObject is BgObstacle)) // 장애물은 y 되돌릴때 undodata넣지마
                        {
                            CreateUndoDataForSelectOrDeselectObject(bgObject as BgTileObject, null, true, true);
                        }

                        state = BaseController.StateType.SELECT_MOVE_DRAG;
                        // Returns so this move event does not also run the drag step below, which
                        // would move the object straight away.
                        return;
                    }
                }
            }
            else
            {
                // Any break in the press conditions restarts the hold timer from zero.
                _buttonHoldingTime = 0f;
            }
        }

        if (state == BaseController.StateType.SELECT_MOVE_DRAG)
        {
            // Only tile objects that are neither IBgUnMovable nor level -1 can be dragged; any
            // other selection drops back to SELECT_MOVE.
            if (_selectedBgObject is BgTileObject &&
                !(_selectedBgObject is Player.Bg.Interface.IBgUnMovable) &&
                !(_selectedBgObject.bgProductTable.level == -1))
            {
                BgTileObject tileObject = _selectedBgObject as BgTileObject;
                int tileSize = tileObject.bgResourceTable.tileSize;

                // The target tile comes from the finger position minus the offset stored when the
                // drag began, using the object's tile size.
                IntVector2 moveToTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, tileSize, 2);

                // Work is done only when the target tile changes; MoveTemp moves the object
                // provisionally and reports whether the new tile is placeable.
                if (!moveToTileCoord.Equals(_bgGuideTileCoord))
                {
                    IntVector2 oldPos = _bgGuideTileCoord;
                    _didSelectMoved = true;
                    _bgGuideTileCoord = moveToTileCoord;
                    _isPlaceableBgGuide = tileObject.MoveTemp(_bgGuideTileCoord);


                    if (_selectedBgObject is Player.Bg.Interface.IBgMultiSelectable)
                    {
                        {
                            // The old tile is cleared only if it still holds this object or the
                            // last tile was placeable, and the neighbours there are rearranged to
                            // match.
                            if (myPlayerData.bgData.GetTile(oldPos.x, oldPos.y) == _selectedBgObject || _isLastTilePlaceableTile)
                            {
                                myPlayerData.bgData.SetTile(oldPos.x, oldPos.y, null);
                                ArrangeAroundGo(new IntVector2[] { oldPos });
                            }                            

                            // The object is put into the grid at the new tile just long enough for
                            // ArrangeAroundGo to fit the neighbours around it, then removed again;
                            // it is committed to the grid only when the touch ends. Then it
                            // arranges itself for that tile.
                            if (_isPlaceableBgGuide)
                            {
                                myPlayerData.bgData.SetTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, tileObject);
                                ArrangeAroundGo(new IntVector2[] { _bgGuideTileCoord });
                                myPlayerData.bgData.SetTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, null);
                                (_selectedBgObject as Player.Bg.Interface.IBgMultiSelectable).ArrangeByTileCoordinate(_bgGuideTileCoord);
                            }                            
                            else
                            {
                                // On an unplaceable tile, an object that was placeable one step
                                // earlier goes back to the arrangement of its starting tile.
                                if (_isLastTilePlaceableTile)
                                {
                                    (_selectedBgObject as Player.Bg.Interface.IBgMultiSelectable).ArrangeToInitialTile();
                                }
                            }

                            // Kept for the next move step and for OnTouchEnded, which uses it to
                            // decide whether to write the object back into the grid.
                            _isLastTilePlaceableTile = _isPlaceableBgGuide;                            
                        }
                    }
                }
            }
            else
            {
                state = BaseController.StateType.SELECT_MOVE;
            }
        }

        if(state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG)
        {
                int tileSize = multiSelectableObjectGroup.standardSelectableObject.bgObject.bgResourceTable.tileSize;
                // The group target uses 1 as the last argument where OnTouchBegan used 2. While
                // the finger is still on the start tile and nothing has moved yet, the group is
                // left alone.
                IntVector2 moveToTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, tileSize, 1);

                if (moveToTileCoord.Equals(_selectBeginTileCoord) && !_didSelectMoved)
                {
                    return;
                }

                _bgGuideTileCoord = moveToTileCoord;

                // The group is moved provisionally only when the tile changes.
                // _lastSelectedMultiTileCoord becomes the drop tile used when the touch ends.
                if (!moveToTileCoord.Equals(_lastSelectedMultiTileCoord))
                {
                    multiSelectableObjectGroup.MoveTempTileGridPosForGroup(moveToTileCoord, true, false, false, false);

                    _lastSelectedMultiTileCoord = moveToTileCoord;
                    _didSelectMoved = true;
                    Vector3 VecCheck = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);
                }
        }
    }

    public void OnTouchEnded(BgObject bgObject, bool isMovedEnded, FingerInput fingerInput)
    {
        // The state saved by a multi-finger step-back is restored first, so the branches below act
        // on the state from before the second finger.
        if (didSaveLastState)
        {
            state = lastState;
            didSaveLastState = false;
        }
        if (state == BaseController.StateType.NORMAL)
        {
            _buttonHoldingTime = 0f;
            // A tap in NORMAL, meaning the touch ended without moving and landed on an active
            // object.
            if (!isMovedEnded && bgObject != null && bgObject.compBgObject.gameObject.activeSelf )
            {
                BgObject lastSelectedObject = _lastSelectedMoveBgObject;
                if (currentControllerType == ControllerType.HOME &&
                    bgObject.compBgObject.infoUiType == CompBgObject.InfoUiType.TOUCH_ACITON_BUTTON)
                {
                    BgData bgData = myPlayerData.bgData;
                    // In HOME, an action-button gold mine with full gold storage, or a farm with
                    // full nectar storage, is selected for moving; any other action-button object
                    // runs its touch action.
                    if ((bgObject is BgGoldMine && bgData.isGoldStorageFull) ||
                        (bgObject is BgFarm && bgData.isNectarStorageFull))
                    {
                        EnterSelectMoveMode(bgObject);
                    }
                    else
                    {
                        bgObject.compBgObject.RunTouchAction();
                    }
                }
                else
                {
                    // Otherwise HOME and EDIT select anything but tombs, and GUILD selects only
                    // when the guild is the player's own.
                    if (currentControllerType == ControllerType.HOME ||
                        currentControllerType == ControllerType.EDIT)
                    {
                        if (!(bgObject is BgTomb))
                        {
                            {
                                EnterSelectMoveMode(bgObject);
                            }
                        }
                    }

                    if ((currentControllerType == ControllerType.GUILD))
                    {
                        if (myPlayerData.guildData.isMyGuild)
                        {
                            EnterSelectMoveMode(bgObject);
                        }
                    }

                    lastSelectedObject = bgObject;

                    if (bgObject is BgTileObject && !(bgObject is BgObstacle) && !(bgObject is BgTomb)) // 장애물은 y 되돌릴때 undodata넣지마
                    {
                        CreateUndoDataForSelectOrDeselectObject(bgObject as BgTileObject, null, true, true);
                    }
                }
                
                // For a multi-selectable tile, the neighbours are rearranged while its grid cell
                // is empty, the cell is filled again, and the object returns to the arrangement of
                // its own tile.
                if (lastSelectedObject != null && lastSelectedObject is Player.Bg.Interface.IBgMultiSelectable)
                {
                    BgTileObject tileObject = lastSelectedObject as BgTileObject;
                    myPlayerData.bgData.SetTile(tileObject.tileCoord.x, tileObject.tileCoord.y, null);
                    ArrangeAroundGo(new IntVector2[] { tileObject.tileCoord });
                    myPlayerData.bgData.SetTile(tileObject.tileCoord.x, tileObject.tileCoord.y, tileObject);
                    (lastSelectedObject as Player.Bg.Interface.IBgMultiSelectable).ArrangeToInitialTile();
                }
            }
            else
            {
                // A moved touch, a touch on nothing, or a touch on an inactive object clears the
                // selection.
                _selectedBgObject = null;
            }
        }
        
        else if (state == BaseController.StateType.SELECT_MOVE || state == BaseController.StateType.SELECT_MOVE_DRAG)
        {
            // The end of a drag. The object is placed only if the guide tile is placeable and the
            // object is movable.
            if (isMovedEnded || _didSelectMoved)
            {
                if (_isPlaceableBgGuide && !(_selectedBgObject is Player.Bg.Interface.IBgUnMovable) && !(_selectedBgObject.bgProductTable.level == -1))
                {
                    BgTileObject tileObject = _selectedBgObject as BgTileObject;
                    if (tileObject != null)
                    {
                        // On a new tile, the old and new coordinates are recorded and tileCoord is
                        // updated. Move mode is then left and entered again, with the place effect
                        // played in between, so the object stays selected at its new spot.
                        if (!tileObject.tileCoord.Equals(_bgGuideTileCoord))
                        {
                            _isSomethingMoved = true;
                            _movedOldTileCoord = tileObject.tileCoord;
                            _movedNewTileCoord = _bgGuideTileCoord;
                            
                            if (_movedOldTileCoord.x != _movedNewTileCoord.x || _movedOldTileCoord.y != _movedNewTileCoord.y)
                            {
                                tileObject.tileCoord = _movedNewTileCoord;
                            }

                            BgTileObject passingTileObject = tileObject;
                            QuitSelectMoveMode();
                            List<BgObject> bgObjectList = new List<BgObject>(1);
                            bgObjectList.Add(passingTileObject);

                            PlayPlaceEffectAndSound(bgObjectList);

                            EnterSelectMoveMode(passingTileObject);
                        }
                        else
                        {
                            // Dropped on its own tile, a multi-selectable object is written back
                            // into the grid, since the drag may have cleared that cell.
                            if (tileObject is Player.Bg.Interface.IBgMultiSelectable)
                            {
                                myPlayerData.bgData.SetTile(tileObject.tileCoord.x, tileObject.tileCoord.y, tileObject);
                            }
                        }
                    }

                    // tileObject is null when the selection is not a BgTileObject, and `is` is
                    // false for null, so such selections skip this step.
                    if (tileObject is Player.Bg.Interface.IBgMultiSelectable)
                    {
                        if (_isLastTilePlaceableTile)
                        {
                            myPlayerData.bgData.SetTile(tileObject.tileCoord.x, tileObject.tileCoord.y, tileObject);
                        }
                        ArrangeAroundGo(new IntVector2[] { tileObject.tileCoord });
                    }
                }
                else
                {

                }

                // Stays in SELECT_MOVE after a drag, so the object remains selected.
                state = BaseController.StateType.SELECT_MOVE;
            }
            else if (_selectedBgObject != null && bgObject != null && !ReferenceEquals(_selectedBgObject, bgObject) && bgObject.compBgObject.gameObject.activeSelf)
            {

                // A tap on a different tile object while one is selected may start group
                // selection. If CheckMultiSelectionMode succeeds, the handler returns and the old
                // object is not deselected.
                if (bgObject is BgTileObject && _selectedBgObject is BgTileObject)
                {

                        BgTileObject newTileObject = bgObject as BgTileObject;
                        BgTileObject oldTileObject = _selectedBgObject as BgTileObject;
                        if (CheckMultiSelectionMode(oldTileObject,newTileObject))
                        {
                            _multiSelectableObjectGroup.ArrangeInitially();
                            _lastSelectedMultiTileCoord = new IntVector2(oldTileObject.tileCoord.x, oldTileObject.tileCoord.y);
                            _didSelectMoved = false;
                            CreateUndoDataForSelectOrDeselectObject(oldTileObject, null, false, true);
                            CreateUndoDataForSelectOrDeselectObject(oldTileObject, newTileObject, true, true);

                            return;
                        }

                }
                // Otherwise the old object is deselected, and the touched one is selected
                // according to the controller type.
                if (_selectedBgObject is BgTileObject && !(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb)) // 장애물은 y 되돌릴때 undodata넣지마
                {
                        CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);
                }
                //deselect
                QuitSelectMoveMode();

                if (_lastSelectedMoveBgObject != null && (_lastSelectedMoveBgObject is Player.Bg.Interface.IBgMultiSelectable))
                {
                    {
                        BgTileObject tileObject = _lastSelectedMoveBgObject;
                        ArrangeAroundGo(new IntVector2[] { tileObject.tileCoord });
                    }                    
                }               

                if (currentControllerType == ControllerType.HOME &&
                    bgObject.compBgObject.infoUiType == CompBgObject.InfoUiType.TOUCH_ACITON_BUTTON)
                {
                    // On this path a gold mine or farm is always selected for moving, whatever its
                    // storage holds.
                    if (bgObject is BgGoldMine || bgObject is BgFarm)
                    {
                        EnterSelectMoveMode(bgObject);
                    }
                    else
                    {
                        bgObject.compBgObject.RunTouchAction();
                    }
                }
                else
                {
                    // In HOME every object is selected, tombs included; in other controller types
                    // only tombs are skipped.
                    if (currentControllerType == ControllerType.HOME ||
                        !(bgObject is BgTomb))
                    {
                        EnterSelectMoveMode(bgObject);
                    }

                    if (bgObject is BgTileObject && !(bgObject is BgObstacle) && !(_selectedBgObject is BgTomb)) // 장애물은 y 되돌릴때 undodata넣지마
                    {
                        CreateUndoDataForSelectOrDeselectObject(bgObject as BgTileObject, null, true, true);
                    }

                    // Same neighbour rearrangement as for a NORMAL tap, so walls and similar
                    // pieces around the newly selected object fit around it.
                    if (bgObject != null && (bgObject is Player.Bg.Interface.IBgMultiSelectable))
                    {
                        BgTileObject tileObject = bgObject as BgTileObject;
                        IntVector2 oldTileCoord = tileObject.tileCoord;
                        myPlayerData.bgData.SetTile(oldTileCoord.x, oldTileCoord.y, null);
                        ArrangeAroundGo(new IntVector2[] { tileObject.tileCoord });
                        myPlayerData.bgData.SetTile(oldTileCoord.x, oldTileCoord.y, tileObject);
                        (bgObject as Player.Bg.Interface.IBgMultiSelectable).ArrangeToInitialTile();
                    }
                }
            }
            else if (_selectedBgObject != null && bgObject != null && ReferenceEquals(_selectedBgObject, bgObject))
            {
                // Tapping the selected object again deselects it.
                if (_selectedBgObject is BgTileObject && !(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb)) // 장애물은 y 되돌릴때 undodata넣지마
                {
                    CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);
                }
                QuitSelectMoveMode();
            }
            else // deselected
            {
                // Tapping empty ground or an inactive object deselects, and also forgets the last
                // moved object.
                if (_selectedBgObject is BgTileObject && !(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb)) // 장애물은 y 되돌릴때 undodata넣지마
                {
                    CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);
                }
                QuitSelectMoveMode();
                _lastSelectedMoveBgObject = null;
            }

            // Reset so the next drag begins with no placeable tile remembered.
            _isLastTilePlaceableTile = false;
        }
        else if (state == BaseController.StateType.SELECT_MULTI_MOVE || state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG || state == BaseController.StateType.SELECT_MULTI_ROTATE)
        {
            if (isMovedEnded)
            {
                if (_didSelectMoved)
                {
                    // Committed only after a real drag that is placeable both while moving and at
                    // the drop. SFX is true only when the drop tile differs from the start tile:
                    // start (3,3) and drop (3,3) give false.
                    if ((state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG) &&
                    (multiSelectableObjectGroup.isPlaceableInTempMoving) &&
                    (multiSelectableObjectGroup.isPlaceable()))
                    {

                        bool SFX = !_selectBeginTileCoord.Equals(_lastSelectedMultiTileCoord);
						
                        multiSelectableObjectGroup.SetTileGridPosForGroup(_lastSelectedMultiTileCoord, true, true, SFX, true);
                        // Undo data records the drag's start tile as the old position of the
                        // group.
                        CreateUndoDataForMovingMultiBg( _selectBeginTileCoord, true, true);
                        multiSelectableObjectGroup.SetLastPlaceableCoord();

                        Vector3 VecCheck = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);

                        _didSelectMoved = false;
                    }
                }
               
                // The group stays selected in SELECT_MULTI_MOVE after a drag.
                state = BaseController.StateType.SELECT_MULTI_MOVE;
            }
            else
            {
                // A tap leaves group mode. A placeable group snaps to its standard object's tile;
                // otherwise HOME rolls the positions back and EDIT undoes the change.
                if (multiSelectableObjectGroup.isPlaceableInTempMoving)
                {
                    if (state == BaseController.StateType.SELECT_MULTI_MOVE || state == BaseController.StateType.SELECT_MULTI_MOVE_DRAG || state == BaseController.StateType.SELECT_MULTI_ROTATE)
                    {
                        BgTileObject ReturnTileObject = multiSelectableObjectGroup.standardSelectableObject.bgObject as BgTileObject;
                        multiSelectableObjectGroup.SetTileGridPosForGroup(ReturnTileObject.tileCoord, false, true, true, false);
                        multiSelectableObjectGroup.SetLastPlaceableCoord();
                        if (currentControllerType == ControllerType.EDIT)
                        {
                            List<BgObject> selectedBgObjects = _multiSelectableObjectGroup.GetSelectedBgObjectsList();
                            // The first and last objects of the selection list are passed as the
                            // span of the group.
                            CreateUndoDataForSelectOrDeselectObject(selectedBgObjects.ElementAt(0) as BgTileObject, selectedBgObjects.ElementAt(selectedBgObjects.Count - 1) as BgTileObject, false, true);
                        }
                    }
                }
                else
                {
                    if (currentControllerType == ControllerType.HOME)
                    {
                        multiSelectableObjectGroup.RollbackTileGridPos(true);
                    }
                    else if (currentControllerType == ControllerType.EDIT)
                    {
                        ForceUndo();
                        List<BgObject> multiBgObjects = _multiSelectableObjectGroup.GetSelectedBgObjectsList();
                        CreateUndoDataForSelectOrDeselectObject(multiBgObjects.ElementAt(0) as BgTileObject, multiBgObjects.ElementAt(multiBgObjects.Count - 1) as BgTileObject, false, true);
                    }
                }

                Vector3 VecCheck = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);

                _oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;
                _lastSelectedMoveBgObject = null;
                if (!multiSelectableObjectGroup.isPlaceableInTempMoving)
                {
                    _multiSelectableObjectGroup.RollbackTileGridPos(true);
                }

                // State is set to NORMAL before the recursive call. didSaveLastState was already
                // cleared above, so the call takes the NORMAL branch and handles the same tap as a
                // fresh selection without recursing again.
                state = BaseController.StateType.NORMAL;
                multiSelectableObjectGroup.QuitSelectMultiMoveMode();
                OnTouchEnded(bgObject, isMovedEnded, fingerInput);
            }
        }
    }

    #endregion

    public override void Init()
    {
    }

    public override void Deactivate()
    {
    }

    public override void QuitTryProduct()
    {
    }

    public override void OpenBgMenu(BgObject bgObject)
    {
        // Only records the object; CheckMultiSelectionMode calls this for the newly tapped tile.
        selectedUIbgObject = bgObject;
    }

    public override void CloseBgMenu()
    {
    }

    public override void Exit(Main.GameModeType mode, object argument)
    {

    }

    protected override void CreateUndoDataForSelectOrDeselectObject(BgTileObject firstBg, BgTileObject lastBg, bool isSelect, bool createUndoData)
    {
    }

    protected override void CreateUndoDataForMovingOneBg(BgTileObject bg, IntVector2 oldPos, bool placeablePosition, bool createUndoData)
    {
    }

    protected override void CreateUndoDataForMovingMultiBg(IntVector2 oldPos, bool placeablePosition, bool createUndoData)
    {
    }

    protected override void CreateUndoDataForRotatingMultiBg(IntVector2 oldPos, bool placeablePosition, bool createUndoData)
    {
    }

    protected override void ForceUndo()
    {
    }

    protected override bool CheckMultiSelectionMode(BgTileObject oldTileObject, BgTileObject newTileObject)
    {
        // Group selection needs both tiles to share a bgType and to be active for multi-select.
        // The group then searches for selectable objects connected between the two.
        if (newTileObject.bgType == oldTileObject.bgType && newTileObject.bgMultiSelectableObject.isActiveMultiSelect && oldTileObject.bgMultiSelectableObject.isActiveMultiSelect)
        {
                    bool gorpCorrect = multiSelectableObjectGroup.FindConnectedSelectableObjects(oldTileObject.bgMultiSelectableObject, newTileObject.bgMultiSelectableObject);

                    // With a multi-selection found and connected, single-object move mode ends,
                    // the state becomes SELECT_MULTI_MOVE, and the group enters its move mode with
                    // its current spot recorded as placeable. The true result tells OnTouchEnded
                    // to stop there.
                    if (multiSelectableObjectGroup.hasMultiSelectedObject && gorpCorrect)
                    {
                        QuitSelectMoveMode();
                        state = BaseController.StateType.SELECT_MULTI_MOVE;
                        OpenBgMenu(newTileObject);
                        multiSelectableObjectGroup.SelectMultoMoveMode();
                        multiSelectableObjectGroup.SetLastPlaceableCoord();
                        Rect multiMoveRect = new Rect(0f, 0f, multiSelectableObjectGroup.GetMultiSelectRect().width, multiSelectableObjectGroup.GetMultiSelectRect().height);
                        Vector3 realMoveRect = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x,0, -multiSelectableObjectGroup.GetMultiSelectRect().y);

                    return true;
                    }
        }
        return false;
    }
}
