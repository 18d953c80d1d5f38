/*
 * Places a building's model, floor and pathfinding footprint on the map. Init loads or reuses the
 * model and arranges it under the building's object according to the game mode. It then attaches a
 * floor, hides destroyed objects and refreshes the tile. AddPathNodes turns the inner footprint
 * into pathfinder cells kept in _pathNodes. The other path methods rewrite those same cells with
 * new walkability and the penalty from GetPenalty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Player.Bg;
using RenriVo.Base;

public abstract class CompBgTileObject : CompBgObject
{
    /// <summary>
    /// Init's BgObject cast to BgTileObject.
    /// </summary>
    public BgTileObject bgTileObject { get; private set; }

    /// <summary>
    /// Floor model under the building. Outside attack missions it is reused on later Init calls.
    /// </summary>
    protected GameObject _floorGo = null;

    private GameObject _missionFloorPrefab = null;
    private GameObject _floorPrefab = null;

    /// <summary>
    /// Cells registered by AddPathNodes; every path method below sends this whole list to the
    /// pathfinder.
    /// </summary>
    protected List<AI.AStarPathFinder.Point2> _pathNodes = new List<AI.AStarPathFinder.Point2>();

    public override void Init(BgObject bgObject)
    {
        bgTileObject = bgObject as BgTileObject;

        base.Init(bgObject);

        // A new copy of the model is made when none exists or the building's object has no child
        // of that name. Otherwise the existing model is reused, and destructible buildings are
        // shown again with their wreckage removed.
        if(resourceGo == null || _bgObject.bgGo.transform.FindChild(_bgResourceTable.resourceName) == null)
        {
            resourceGo = Instantiate(ResourceManager.instance.LoadResource<GameObject>(_bgResourceTable.resourcePrefabFullPath)) as GameObject;
            resourceGo.name = _bgResourceTable.resourceName;
        }
        else if(this is ICompBgDestructible)
        {
            (this as ICompBgDestructible).ShowResource();
            (this as ICompBgDestructible).RemoveWreckage();
        }

        // Game modes not listed in either group leave resourceGo where it is.
        switch(Main.instance.gameMode)
        {
            case Main.GameModeType.BUILD :
            case Main.GameModeType.EDIT :
            case Main.GameModeType.EDIT_GUILD :
            case Main.GameModeType.VISIT :
            case Main.GameModeType.GUILD :
            case Main.GameModeType.GUILD_FORT :
            case Main.GameModeType.TEST:
#region COMMON_PART1
            // The model is wrapped in a Center pivot at the tile's middle, so the bounce scale
            // grows from the centre. With tileSize 3 the pivot sits at (1.5, 0, -1.5) and the
            // model at (-1.5, 0, 1.5) inside it, which puts the model back at the building's
            // origin.
            float resourceOffset = bgObject.bgResourceTable.tileSize * 0.5f;
            centerGo = new GameObject("Center");
            centerGo.transform.parent = _bgObject.bgGo.transform;
            centerGo.transform.localPosition = new Vector3(resourceOffset, 0f, -resourceOffset);

            var scaleAnima = centerGo.AddComponent<JTransform_ScaleCurve>();
            scaleAnima.scaleCurve = JCurve.GetCurve("BounceScaleA");
            scaleAnima.tweenTime = 0.5f;
            scaleAnima.applyScaleMask = new Vector3(1f, 1f, 1f);
            scaleAnima.loop = false;
            // The tween starts disabled and plays only once something enables it.
            scaleAnima.enabled = false;

            resourceGo.transform.parent = centerGo.transform;
            resourceGo.transform.localPosition = new Vector3(-resourceOffset, 0f, resourceOffset);
            resourceGo.transform.localRotation = Quaternion.identity;
#endregion

                break;

            case Main.GameModeType.ATTACK:
            case Main.GameModeType.ATTACK_MISSION:
            case Main.GameModeType.TRAINING:
            case Main.GameModeType.DEFENSE:
            case Main.GameModeType.DEFENSE_MISSION:
            case Main.GameModeType.REPLAY:
            case Main.GameModeType.GUILD_ATTACK:
                // In battle modes the model hangs directly on the building's object, with no
                // pivot.
                resourceGo.transform.parent = _bgObject.bgGo.transform;
                resourceGo.transform.localPosition = Vector3.zero;
                resourceGo.transform.localRotation = Quaternion.identity;

                if(_bgObject is Player.Common.Interface.IDestructible)
                {
                    // Destructible models get four shake clips picked by tileSize - 1, so a
                    // one-tile building uses index 0. An Animation that already exists is kept but
                    // stopped from playing on its own.
                    if(resourceGo.GetComponent<Animation>() == null)
                    {
                        Animation anim = resourceGo.AddComponent<Animation>();
                        anim.playAutomatically = false;
                        anim.AddClip(ResourceManager.instance.shakeFromEastSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromEast");
                        anim.AddClip(ResourceManager.instance.shakeFromWestSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromWest");
                        anim.AddClip(ResourceManager.instance.shakeFromSouthSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromSouth");
                        anim.AddClip(ResourceManager.instance.shakeFromNorthSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromNorth");
                    }
                    else
                    {
                        resourceGo.GetComponent<Animation>().playAutomatically = false;
                    }
                }
                break;
        }

        // Anchors for the HP bar and the touch UI; each is null if the model lacks that child.
        _transHpPos = resourceGo.transform.FindChild("hpposition");
        _transOneClickPos = resourceGo.transform.FindChild("uiposition");

#region FLOOR
        // Attack missions use the mission floor type and build a new floor on every Init, while
        // other modes reuse an existing floor. In both cases the loaded prefab is cached in a
        // field.
        if(Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            if(!string.IsNullOrEmpty(_bgResourceTable.missionFloorType))
            {
                if(_missionFloorPrefab == null)
                {
                    _missionFloorPrefab = ResourceManager.instance.LoadResource<GameObject>(BgTable.instance.bgFloorResourceTables[_bgResourceTable.missionFloorType].resourcePrefabFullPath);
                }
                _floorGo = Instantiate(_missionFloorPrefab) as GameObject;
            }
        }
        else
        {
            if(!string.IsNullOrEmpty(_bgResourceTable.floorType))
            {
                if(_floorPrefab == null)
                {
                    _floorPrefab = ResourceManager.instance.LoadResource<GameObject>(BgTable.instance.bgFloorResourceTables[_bgResourceTable.floorType].resourcePrefabFullPath);
                }
                if(_floorGo == null)
                {
                    _floorGo = Instantiate(_floorPrefab) as GameObject;
                }
            }
        }

        if(_floorGo != null)
        {
            _floorGo.transform.parent = _bgObject.bgGo.transform;
            _floorGo.transform.localPosition = Vector3.zero;
            _floorGo.transform.localRotation = Quaternion.identity;
        }
#endregion

        // Objects that are already destroyed start with their model hidden.
        if(bgObject is Player.Common.Interface.IDestructible && (bgObject as Player.Common.Interface.IDestructible).progressHP <= 0f)
        {
            resourceGo.SetActive(false);
        }

        // Runs last, once the model and floor are in place.
        bgTileObject.RefreshTile(bgTileObject.tileCoord, true);
    }

    /// <summary>
    /// Marks the inner footprint on the pathfinder grid. Coordinates are rejected when the
    /// footprint would reach 44 or more on either axis. Each tile spans gridWidth / 44 cells. With
    /// 176 cells that is 4, so tileSize 3 and innerTileSize 2 give a margin of round(1 * 0.5 * 4) =
    /// 2 and a width of 8, and tile x 10 covers cells 42 to 49.
    /// </summary>
    public void AddPathNodes(int tileCoordX, int tileCoordY, bool walkable)
    {
        if(tileCoordX < 0 || tileCoordX + _bgObject.bgResourceTable.tileSize >= 44
        || tileCoordY < 0 || tileCoordY + _bgObject.bgResourceTable.tileSize >= 44)
        {
            return;
        }

        int pathNodeUnitX = Main.instance.quarterMapSubController.pathFinder.gridWidth / 44;
        int pathNodeUnitY = Main.instance.quarterMapSubController.pathFinder.gridHeight / 44;
        int pathNodeMarginX = Mathf.RoundToInt((_bgObject.bgResourceTable.tileSize - _bgObject.bgResourceTable.innerTileSize) * 0.5f * pathNodeUnitX);
        int pathNodeWidth = _bgObject.bgResourceTable.innerTileSize * pathNodeUnitX;
        int pathNodeHeight = _bgObject.bgResourceTable.innerTileSize * pathNodeUnitY;

        tileCoordX = tileCoordX * pathNodeUnitX + pathNodeMarginX;
        tileCoordY = tileCoordY * pathNodeUnitY + pathNodeMarginX;

        for(int i = 0; i < pathNodeWidth; ++i)
        {
            for(int j = 0; j < pathNodeHeight; ++j)
            {
                int x = tileCoordX + i;
                int y = tileCoordY + j;

                _pathNodes.Add(new AI.AStarPathFinder.Point2(x, y));
            }
        }

        // The whole stored list is sent, not just the cells added by this call.
        Main.instance.quarterMapSubController.pathFinder.SetPathNodes(_pathNodes, walkable, GetPenalty());
    }

    /// <summary>
    /// Resets the cells to walkable before forgetting them, so the grid does not keep them in their
    /// old state. Does nothing when no cells are stored.
    /// </summary>
    public virtual void ClearAllPathNodes()
    {
        if(_pathNodes.Count > 0)
        {
            InitAllStates(true);
            _pathNodes.Clear();
        }
    }

    /// <summary>
    /// Pushes the current penalty and marks every stored cell walkable.
    /// </summary>
    public virtual void UpdateAllPenalties()
    {
        Main.instance.quarterMapSubController.pathFinder.SetPathNodes(_pathNodes, true, GetPenalty());
    }

    /// <summary>
    /// Applies the given walkability to every stored cell, together with the current penalty.
    /// </summary>
    public virtual void InitAllStates(bool walkable)
    {
        Main.instance.quarterMapSubController.pathFinder.SetPathNodes(_pathNodes, walkable, GetPenalty());
    }

    public virtual void UpdateAllWakables(bool walkable)
    {
        Main.instance.quarterMapSubController.pathFinder.SetPathNodes(_pathNodes, walkable, GetPenalty());
    }

    /// <summary>
    /// Cost sent with every stored cell. Subclasses may override it, and UpdateAllPenalties pushes
    /// a changed value.
    /// </summary>
    public virtual int GetPenalty()
    {
        return 1;
    }

    /// <summary>
    /// Tests an (x, y) point against a square of side innerTileSize. Its corner is points[3].x and
    /// the negated points[0].z, so the map's z axis becomes the rect's y axis.
    /// </summary>
    public bool ContainsPosition(float x, float y)
    {
        return new Rect(points[3].x, -points[0].z, bgTileObject.bgResourceTable.innerTileSize, bgTileObject.bgResourceTable.innerTileSize).Contains(new Vector3(x, y, 0));
    }

    /// <summary>
    /// Pushes pos out to the inner tile's edges. On each axis, the side of _points[8] that pos lies
    /// on decides which point it is compared with. For example, a position on the negative x side
    /// ends with x no greater than _points[3].x.
    /// </summary>
    public Vector3 ClampInnerTile(Vector3 pos)
    {
        Vector3 innerTileCenter = _points[8];
        Vector3 right = pos - innerTileCenter;

        if(right.x < 0)
        {
            pos.x = Math.Min(pos.x, _points[3].x);
        }
        else
        {
            pos.x = Math.Max(pos.x, _points[2].x);
        }
        if(right.z > 0)
        {
            pos.z = Math.Max(pos.z, _points[0].z);
        }
        else
        {
            pos.z = Math.Min(pos.z, _points[1].z);
        }

        return pos;
    }

    /// <summary>
    /// Destroys every clip held by the model's Animation, then drops references and empties the
    /// stored cell list; the pathfinder grid is not changed here.
    /// </summary>
    protected override void OnDestroy()
    {
#region ANIMATION_CLIP
            if(resourceGo != null)
            {
                Animation anim = resourceGo.GetComponent<Animation>();
                if(anim != null)
                {
                    foreach(AnimationState clip in anim)
                    {
                        RenriVoUtility.DestroyImmediate(clip.clip);
                    }
                }
            }
#endregion

        bgTileObject = null;
        _floorGo = null;

        _missionFloorPrefab = null;
        _floorPrefab = null;

        _pathNodes.Clear();

        base.OnDestroy();
    }
}
