/*
 * Holds one player's base layout: every placed object keyed by its string id, typed lists of the
 * common kinds, a tile grid with a second overlap layer, and a per-cell deployable mask that troop
 * placement reads. Loading runs Deserialize, which builds each object from its saved dictionary
 * and registers it through AddBgObject, and then ArrangeData. ArrangeData fixes plunder ratios,
 * lets each object arrange itself, and takes the snapshot of attackable objects that damage
 * restore, destruction rate and nearest-target queries all read. Storing and spending gold, nectar
 * and aether spread amounts across the storage lists and then recompute the running totals. Scene
 * objects are pooled in a static map keyed by product table id, which every instance shares.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Troop;
using Player.Boosting;
using Player.Social;
using Player.Hero;
using RenriVo.Manager;
using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Hud;

namespace Player.Bg
{
	using BgObjectDistancePair = (BgObject bgObject, float distance);

	public class BgData : BaseData
	{
		public const float BOX_COLLIDER_HEIGHT = 3.0f;

		/// <summary>
		/// Border width in tiles on each side. ChangeMapSize adds 4, twice this, to the placeable
		/// size, and placement scans and RefreshDeployableArea treat the outer MAP_MARGIN rings as
		/// lying outside the buildable area.
		/// </summary>
		public const int MAP_MARGIN = 2;
		public const int TILE_LAYER_COUNT = 2;

		/// <summary>
		/// Deactivated scene objects keyed by product table id. It is static, so every BgData
		/// instance adds to and takes from the same pool: DeactivateAllBgObjectGo fills it and
		/// CreateAllBgObjectGoExceptBgType draws from it before destroying whatever is left.
		/// </summary>
		private static MultiValueDictionary<int, GameObject> s_bgGoPool = new MultiValueDictionary<int, GameObject>();
		
		/// <summary>
		/// Placeable size in tiles; the full grid below is this plus MAP_MARGIN on both sides.
		/// </summary>
		public static int MAP_PLACEABLE_AREA_WIDTH = 40;
		public static int MAP_PLACEABLE_AREA_HEIGHT = 40;

		/// <summary>
		/// Full grid size, 40 + 2 + 2 = 44 by default. The constructor sizes every array from these
		/// values, and every bounds check in the class reads them.
		/// </summary>
		public static int MAP_WIDTH = 44;
		public static int MAP_HEIGHT = 44;

		public static BgTileObject NewTileObject = new BgTileObjectDummy();	// 임시적으로 비무장지대에서 배치물을 가장하는 dummy
		
		[Beebyte.Obfuscator.Skip]
		public enum TileType
		{
			NORMAL,
			TUTORIAL
		};

		/// <summary>
		/// A window name with its parameter; barrack entries carry the BgBarrack in param, and the
		/// previous/next paging methods match on both fields.
		/// </summary>
		public struct LinkedWindows
		{
			public string windowName { get; set; }
			public object param { get; set; }
		}

		/// <summary>
		/// Tile object whose overrides all do nothing and which attaches no component, so it can
		/// fill a cell with no scene object behind it.
		/// </summary>
		private class BgTileObjectDummy : BgTileObject
		{
			public BgTileObjectDummy() { }
			public override void ArrangeData(bool isMine)
			{
			}
			public override void ResetGamePlayData()
			{
			}
			protected override CompBgObject AddComponent(GameObject bgGo)
			{
				return null;
			}
			public override void OnDoubleTouched()
			{
				
			}
		}

		/// <summary>
		/// Troop queue additions and removals gathered between action logs. SerializeActionLog
		/// copies each into its result when non-empty and then clears both, so each change is
		/// reported in one log only.
		/// </summary>
		public Dictionary<string, object> enqueueTrainTroopList = new Dictionary<string, object>();
		public Dictionary<string, object> dequeueTrainTroopList = new Dictionary<string, object>();

		/// <summary>
		/// harvestNectarHandler is raised at the end of StoreNectar and of StoreAether,
		/// harvestGoldHandler at the end of StoreGold; the store methods check for null, so no
		/// subscriber is needed.
		/// </summary>
		public delegate void HarvestNectarHandler();
		public event HarvestNectarHandler harvestNectarHandler;
		public delegate void HarvestGoldHandler();
		public event HarvestGoldHandler harvestGoldHandler;

		/// <summary>
		/// Every object of this base keyed by id. Ids are numeric strings: Deserialize sorts them
		/// as numbers and MakeNewObjectID skips any already present.
		/// </summary>
		private Dictionary<string, BgObject> _bgObjects = new Dictionary<string, BgObject>();

		/// <summary>
		/// Typed views of _bgObjects filled by AddBgObject, so resource, troop and builder code can
		/// loop over one kind without scanning the whole dictionary. RemoveBgObject takes objects
		/// back out of the barrack, production, storage, hero temple and obstacle lists.
		/// </summary>
		private List<BgExternalObject> _cachedBgExternalObjects = new List<BgExternalObject>();
		private List<BgGoldMine> _cachedBgGoldMines = new List<BgGoldMine>();
		private List<BgFarm> _cachedBgFarms = new List<BgFarm>();
		private List<BgAetherSpring> _cachedBgAetherSprings = new List<BgAetherSpring>();
		private List<BgGoldStorage> _cachedBgGoldStorages = new List<BgGoldStorage>();
		private List<BgNectarStorage> _cachedBgNectarStorages = new List<BgNectarStorage>();
		private List<BgAetherStorage> _cachedBgAetherStorages = new List<BgAetherStorage>();
		private List<BgArmy> _cachedBgArmies = new List<BgArmy>();
		private List<BgHeroTemple> _cachedBgHeroTemple = new List<BgHeroTemple>();
		/// <summary>
		/// Starts as a fresh instance rather than null; AddBgObject replaces it when a guild hero
		/// temple is added.
		/// </summary>
		private BgGuildHeroTemple _cachedBgGuildHeroTemple = new BgGuildHeroTemple();
		private List<BgBarrack> _cachedBgBarracks = new List<BgBarrack>();
		private List<BgObstacle> _cachedBgObstacles = new List<BgObstacle>();
		private List<BgBuildersHut> _cachedBgBuildersHuts = new List<BgBuildersHut>();
		private List<BgGuildBuildersHut> _cachedBgGuildBuildersHuts = new List<BgGuildBuildersHut>();

		/// <summary>
		/// Hades missions only: builder huts grouped by the tile row they sit on, used to destroy
		/// or count a whole row at once. Huts stored here are not added to _cachedBgBuildersHuts.
		/// </summary>
		private Dictionary<int, List<BgBuildersHut>> _cachedHadesDesployableAreaBgObjectDic = new Dictionary<int, List<BgBuildersHut>>();

		/// <summary>
		/// Objects per type, raised by AddBgObject and lowered by RemoveBgObject without going
		/// below zero; CanCreateBgObject compares it with the town hall level's limit.
		/// </summary>
		private Dictionary<BgType, int> _bgTypeCounts = new Dictionary<BgType, int>();

		/// <summary>
		/// Damage map loaded from DAMAGED_BGDATA in Deserialize; SetDamagedAllBgObject applies it
		/// and then clears it, so it is applied once.
		/// </summary>
		private Dictionary<string, object> _currentDamagedBgData;
		/// <summary>
		/// Ids restored as destroyed in a guild attack or replay; GetDamagedBgObject leaves them
		/// out so a building already dead is not reported again.
		/// </summary>
		private Dictionary<string, object> _prevDamagedBgData;

		/// <summary>
		/// The type left out of the destruction rate as a wall; AddBgObject switches it to
		/// GUILDWALL once a guild wall is added.
		/// </summary>
		public BgType bgWallType = BgType.WALL;

		public List<LinkedWindows> barrackLinkedList = new List<LinkedWindows>();

		/// <summary>
		/// Set true at the end of CreateAllBgObjectGoExceptBgType; the shown code never sets it
		/// back to false.
		/// </summary>
		private bool _isCreateAll = false;
		public bool isCreateAll
		{
			get { return _isCreateAll; }
			private set { _isCreateAll = value; }
		}

		/// <summary>
		/// Last number handed out as an object id. It is saved as CREATED_BGOBJECT_COUNT and bumped
		/// past ids already in use whenever a new one is made.
		/// </summary>
		private long _createdBgObjectCount = 0L;

		/// <summary>
		/// Filled lazily by the matching properties below on first read.
		/// </summary>
		private BgTownHall _cachedBgTownHall;
		private BgGuildTownHall _cachedBgGuildTownHall;
		private BgHeroAltar _cachedBgHeroAltar;
		private BgGuildFort _cachedBgGuildFort;
		/// <summary>
		/// Snapshot taken at the end of ArrangeData and null before it, so damage restore,
		/// destruction rate and the alive-object queries that read it need ArrangeData to have run.
		/// Objects added later are not in it until the next ArrangeData.
		/// </summary>
		private List<BgObject> _attackableBgObjects;

		/// <summary>
		/// Fractions of production, storage and town hall contents an attacker may take.
		/// ArrangeData sets them from the town hall level gap; SetPlunderableRatio sets them
		/// directly.
		/// </summary>
		public float resourcePlunderableRatio { get; private set; }
		public float storagePlunderableRatio { get; private set; }
		public float townhallPlunderableRatio { get; private set; }

		private long resourceCalculationTime { get; set; }	// 자원계산을 시작하는 시점으로, 서버에서 정확한 Product 계산을 하기 위해서 존재한다. (쉴드 중에 ap가 바뀌는걸 방지)

		/// <summary>
		/// GetOverflowedNectar and GetOverflowedAether return these and reset them to zero.
		/// </summary>
		public long overflowedNectar { get; set; }	// 저장소 오버플로우(영웅신상 스킨 구입)
		public long overflowedAether { get; set; }  // 저장소 오버플로우(영웅신상 스킨 구입)
				
		/// <summary>
		/// Points at _normalTile or _tutorialTile, chosen by SetTileType. Every grid read and write
		/// goes through it, so switching type swaps the whole primary layer while _overlapedTile
		/// stays shared between both.
		/// </summary>
		private BgTileObject[,] _tile;
		private BgTileObject[,] _normalTile = null;
		private BgTileObject[,] _tutorialTile = null;

		//겹쳐진 Tile일 경우 넣어주기
		private BgTileObject[,] _overlapedTile = null;

		/// <summary>
		/// Per-cell deploy flag indexed [x, y]; RefreshDeployableArea rebuilds it and
		/// UpdateCanDeployArea hands it to the map controller.
		/// </summary>
		private bool[,] _tileCanDeploy = null;

		public bool[,] tileCanDeploy{get {return _tileCanDeploy;}}

		/// <summary>
		/// Optional mask for Hades missions. When set, RefreshDeployableArea copies it for rows at
		/// or below the current deployable line instead of opening them all.
		/// </summary>
		public bool[,] tileCanDeployEnemy = null;
				
		/// <summary>
		/// Per-cell step toward a neighbouring deployable cell, written by the last pass of
		/// RefreshDeployableArea along blocked runs and read by GetFixedPosition.
		/// </summary>
		public IntVector2[,] _tileCanDeployForDrag = null;


		/// <summary>
		/// Allocates every grid at the current MAP_WIDTH by MAP_HEIGHT, so ChangeMapSize must run
		/// before construction for the arrays to match the bounds checks. Starts on the normal
		/// grid.
		/// </summary>
		public BgData(PlayerData playerData)
		{
			this.playerData = playerData;
			// Saved under VER; Deserialize loads only 100 and 101.
			this.version = 101;
			_normalTile = new BgTileObject[MAP_WIDTH, MAP_HEIGHT];
			_tutorialTile = new BgTileObject[MAP_WIDTH, MAP_HEIGHT];
			_overlapedTile = new BgTileObject[MAP_WIDTH, MAP_HEIGHT];
			_tileCanDeploy = new bool[MAP_WIDTH, MAP_HEIGHT];
			_tileCanDeployForDrag = new IntVector2[MAP_WIDTH, MAP_HEIGHT];
			SetTileType(TileType.NORMAL);
		}

		/// <summary>
		/// Forwards the reset to each object; the grids, totals and caches here are left as they
		/// are.
		/// </summary>
		public override void ResetGamePlayData()
		{
			foreach (KeyValuePair<string, BgObject> bgObject in _bgObjects)
			{
				bgObject.Value.ResetGamePlayData();
			}
		}


		#region ArrangeData
		/// <summary>
		/// Runs after loading. It sets plunder ratios for an enemy base, pins production time, lets
		/// each object arrange itself, then recomputes the totals. The plunderable totals must
		/// follow the objects' own ArrangeData because they read and cap each building's
		/// maxPlunderable values, and the attackable snapshot is taken last.
		/// </summary>
		public override void ArrangeData()
		{
			int myTownHallLevel = 0;
			int attackTownhallLevel = 0;

			// Ratios change only for someone else's base in an attack-style mode; otherwise they
			// keep their earlier values, zero by default or whatever SetPlunderableRatio set.
			if (playerData.isMine == false)
			{
				if (Main.instance.gameMode == Main.GameModeType.ATTACK
				   || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION
				   || Main.instance.gameMode == Main.GameModeType.HADES_MISSION
				   || Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK
				   || Main.instance.gameMode == Main.GameModeType.TRAINING)
				{
					myTownHallLevel = Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel();							
					attackTownhallLevel = GetTownHallLevel();

					// levelGap is defender minus attacker: attacking a level 7 hall from level 9
					// gives -2 and selects plunderMultiplyLow2. Gaps of -4 and below share one
					// bucket, as do gaps of 3 and above.
					int levelGap = attackTownhallLevel - myTownHallLevel;
					float multiplyRatio;
					if (levelGap <= -4)			{ multiplyRatio = ConfigDataTable.instance.plunderMultiplyLow4 / 100f; }
					else if (levelGap == -3)	{ multiplyRatio = ConfigDataTable.instance.plunderMultiplyLow3 / 100f; }
					else if (levelGap == -2)	{ multiplyRatio = ConfigDataTable.instance.plunderMultiplyLow2 / 100f; }
					else if (levelGap == -1)	{ multiplyRatio = ConfigDataTable.instance.plunderMultiplyLow1 / 100f; }
					else if (levelGap == 0)		{ multiplyRatio = ConfigDataTable.instance.plunderMultiplyHigh0 / 100f; }
					else if (levelGap == 1)		{ multiplyRatio = ConfigDataTable.instance.plunderMultiplyHigh1 / 100f; }
					else if (levelGap == 2)		{ multiplyRatio = ConfigDataTable.instance.plunderMultiplyHigh2 / 100f; }
					else						{ multiplyRatio = ConfigDataTable.instance.plunderMultiplyHigh3 / 100f; }

					// The base share rises only for gaps 1, 2 and 3 or more; an equal or lower
					// defender uses the default. With table values 20 for gap 2 and a multiplier
					// of 150, the ratio is 20/100 * 150/100 = 0.3.
					if		(levelGap >= 3)  resourcePlunderableRatio   = ConfigDataTable.instance.plunderablePerProductHigh3 / 100f * multiplyRatio;
					else if (levelGap == 2)	 resourcePlunderableRatio   = ConfigDataTable.instance.plunderablePerProductHigh2 / 100f * multiplyRatio;
					else if (levelGap == 1)  resourcePlunderableRatio   = ConfigDataTable.instance.plunderablePerProductHigh1 / 100f * multiplyRatio;
					else					 resourcePlunderableRatio   = ConfigDataTable.instance.plunderablePerProductDefault / 100f  * multiplyRatio;

					// Town hall and storage shares use the same multiplier but a single table
					// value each, with no gap bucket.
					townhallPlunderableRatio = ConfigDataTable.instance.plunderablePerTownhall / 100f * multiplyRatio;
					storagePlunderableRatio  = ConfigDataTable.instance.plunderablePerStorage / 100f * multiplyRatio;

					// Both mission modes override only the storage share; the production and town
					// hall shares stay as computed above.
					if(Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION || Main.instance.gameMode == Main.GameModeType.HADES_MISSION) {
						//공성전 스토리 모드에서는 저장소 약탈 가능율 100%
						storagePlunderableRatio = 1f;
					}
				}
			}
			
			// Every production building gets the same fixed time so its product is computed as of
			// that moment. This must precede the objects' ArrangeData below, which works from it.
			for (int i = 0; i < _cachedBgGoldMines.Count; ++i) { _cachedBgGoldMines[i].specificTimeForProductCalculation = resourceCalculationTime; }
			for (int i = 0; i < _cachedBgFarms.Count; ++i) { _cachedBgFarms[i].specificTimeForProductCalculation = resourceCalculationTime; }
			for (int i = 0; i < _cachedBgAetherSprings.Count; ++i) { cachedBgAetherSprings[i].specificTimeForProductCalculation = resourceCalculationTime; }

			foreach (KeyValuePair<string, BgObject> bgObject in _bgObjects)
			{
				bgObject.Value.ArrangeData(playerData.isMine);
			}
		
			// Reads each storage's and producer's maxPlunderable value and writes caps back to
			// them, so it needs the objects arranged first.
			UpdateTotalPlunderableResource();

			if(playerData.isMine) {
				// Only the player's own base builds the barrack paging list.
				SetLinkedList();
			}

			UpdateTotalTroopCapacity();

			// Rebuilt on every ArrangeData, so it reflects targetability and repair state at this
			// moment.
			_attackableBgObjects = GetAttackableBgObjects();
		}
		#endregion

		/// <summary>
		/// Overrides the ratios; a later ArrangeData on an enemy base in an attack mode writes over
		/// them again.
		/// </summary>
		public void SetPlunderableRatio(float resource, float storage, float townhall)
		{
			resourcePlunderableRatio = resource;
			storagePlunderableRatio = storage;
			townhallPlunderableRatio = townhall;
		}

		public void SetResourceCalculationTime(long fixedTime)
		{
			resourceCalculationTime = fixedTime;
		}

		#region Tile
		/// <summary>
		/// Any other value leaves _tile unchanged. Switching does not move objects between grids,
		/// so each grid keeps its own content.
		/// </summary>
		public void SetTileType(TileType type)
		{
			if (type == TileType.NORMAL)
			{
				_tile = _normalTile;
			}
			else if (type == TileType.TUTORIAL)
			{
				_tile = _tutorialTile;
			}
		}

		/// <summary>
		/// Static, so it changes the bounds for every instance at once. Example: 30 by 30 gives a
		/// 34 by 34 grid with 2 tiles of margin on each side. Grids already allocated keep their
		/// old size.
		/// </summary>
		public static void ChangeMapSize(int width, int height)
		{
			MAP_PLACEABLE_AREA_WIDTH = width;
			MAP_PLACEABLE_AREA_HEIGHT = height;

			MAP_WIDTH = width + 4;
			MAP_HEIGHT = height + 4;
		}

		/// <summary>
		/// Clears the active primary grid and the shared overlap layer; the primary grid not
		/// currently selected is left untouched.
		/// </summary>
		public void ClearTile()
		{
			for (int y = 0; y < MAP_HEIGHT; y++)
			{
				for (int x = 0; x < MAP_WIDTH; x++)
				{
					_tile[x, y] = null;

					//겹쳐진 타일 초기화
					_overlapedTile[x, y] = null;
				}
			}
		}

		/// <summary>
		/// Hands the current mask to the map controller; setUnHideable is passed on unchanged.
		/// </summary>
		public void UpdateCanDeployArea(bool setUnHideable = false)
		{
			Main.instance.quarterMapSubController.UpdateCanDeployArea(setUnHideable, _tileCanDeploy);
		}

		/// <summary>
		/// Primary layer only; out-of-range coordinates return null instead of throwing.
		/// </summary>
		public BgTileObject GetBgTileObject(IntVector2 tileCoordPos)
		{
			if ((tileCoordPos.x < 0) || (tileCoordPos.x >= MAP_WIDTH))
			{
				return null;
			}

			if ((tileCoordPos.y < 0) || (tileCoordPos.y >= MAP_HEIGHT))
			{
				return null;
			}

			BgTileObject targetObject = _tile[tileCoordPos.x, tileCoordPos.y];
			if (targetObject == null)
			{
				return null;
			}

			return targetObject;
		}

		/// <summary>
		/// Primary then overlap; returns null rather than an empty list when both cells are empty
		/// or the coordinate is off the grid.
		/// </summary>
		public List<BgTileObject> GetBgTileObjects(IntVector2 tileCoordPos)
		{
			if ((tileCoordPos.x < 0) || (tileCoordPos.x >= MAP_WIDTH))
			{
				return null;
			}

			if ((tileCoordPos.y < 0) || (tileCoordPos.y >= MAP_HEIGHT))
			{
				return null;
			}

			List<BgTileObject> result = new List<BgTileObject>();

			BgTileObject targetObject = _tile[tileCoordPos.x, tileCoordPos.y];
			if (targetObject != null)
			{
				result.Add(targetObject);
			}

			targetObject = _overlapedTile[tileCoordPos.x, tileCoordPos.y];
			if (targetObject != null)
			{
				result.Add(targetObject);
			}

			if (result.Count > 0)
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Places only objects whose scene object exists and is active: an empty cell takes it on
		/// the primary layer and clears the overlap, an occupied one takes it on the overlap. An
		/// inactive or componentless value is ignored but still returns true. Null clears only the
		/// primary layer, so an overlap entry stays. False only when out of bounds.
		/// </summary>
		public bool SetTile(int x, int y, BgTileObject value)
		{
			if ((x < 0) || (x >= MAP_WIDTH))
			{
				return false;
			}

			if ((y < 0) || (y >= MAP_HEIGHT))
			{
				return false;
			}

			if (value != null)
			{
				if ((value.compBgObject != null) && (value.compBgObject.gameObject.activeSelf == true))
				{
					if (_tile[x, y] != null)
					{
						_overlapedTile[x, y] = value;
					}
					else
					{
						_tile[x, y] = value;
						_overlapedTile[x, y] = null;
					}
				}
			}
			else
			{
				_tile[x, y] = null;
			}

			return true;
		}

		/// <summary>
		/// Bounds are checked against the whole footprint, x + width ≤ MAP_WIDTH, so on a 44 grid a
		/// 3-wide object may start at 41 but not 42. Unlike SetTile, a value with no component is
		/// placed, while one whose scene object is inactive is refused and nothing changes.
		/// </summary>
		public bool SetAreaTile(int x, int y, int width, int height, BgTileObject value)
		{
			if ((x < 0) || ((x + width) > MAP_WIDTH))
			{
				return false;
			}

			if ((y < 0) || ((y + height) > MAP_HEIGHT))
			{
				return false;
			}

			if (value != null)
			{
				if ((value.compBgObject != null) && (value.compBgObject.gameObject.activeSelf == false))
				{
					return false;
				}
			}

			for (int tileInBg_y = 0; tileInBg_y < height; tileInBg_y++)
			{
				for (int tileInBg_x = 0; tileInBg_x < width; tileInBg_x++)
				{
					// A free cell takes the object on the primary layer; an occupied one puts it
					// on the overlap, replacing any earlier overlap entry.
					if (value != null)
					{
						if (_tile[x + tileInBg_x, y + tileInBg_y] == null)
						{
							_tile[x + tileInBg_x, y + tileInBg_y] = value;
						}
						else
						{
							_overlapedTile[x + tileInBg_x, y + tileInBg_y] = value;
						}
					}
					else
					{
						// Null clears only the primary layer, the same as SetTile.
						_tile[x + tileInBg_x, y + tileInBg_y] = value;
					}
				}
			}

			// Every successful call queues a deploy-area rebuild through TileRefreshManager
			// instead of rebuilding at once, so several calls in a row share one refresh.
			RefreshDeployable();

			return true;
		}

		/// <summary>
		/// Primary layer only, with the same null for out-of-range input as GetBgTileObject.
		/// </summary>
		public BgTileObject GetTile(int x, int y)
		{
			if ((x < 0) || (x >= MAP_WIDTH))
			{
				return null;
			}

			if ((y < 0) || (y >= MAP_HEIGHT))
			{
				return null;
			}

			return _tile[x, y];
		}

		/// <summary>
		/// Same result as GetBgTileObjects, read by raw coordinates.
		/// </summary>
		public List<BgTileObject> GetTileList(int x, int y)
		{
			if ((x < 0) || (x >= MAP_WIDTH))
			{
				return null;
			}

			if ((y < 0) || (y >= MAP_HEIGHT))
			{
				return null;
			}


			List<BgTileObject> result = new List<BgTileObject>();

			if (_tile[x, y] != null)
			{
				result.Add(_tile[x, y]);
			}

			if (_overlapedTile[x, y] != null)
			{
				result.Add(_overlapedTile[x, y]);
			}

			if (result.Count > 0)
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Square around the tile under position, half-extent truncated: width 3 gives 1, so a 3 by
		/// 3 block, and width 1 gives 0, one cell. Corners are clamped to the grid. Only the
		/// primary layer is read, traps are skipped, and the set drops repeats from objects that
		/// span several cells.
		/// </summary>
		public HashSet<BgObject> GetTileObjectsInRange(Vector3 position, float width, float height)
		{
			HashSet<BgObject> targetObjects = new HashSet<BgObject>();
			IntVector2 standard = this.ConvertPosToTilePos(position);

			IntVector2 minPos = new IntVector2(
					Mathf.Clamp(standard.x - (int)(width * 0.5f), 0,  BgData.MAP_WIDTH - 1),
					Mathf.Clamp(standard.y - (int)(height * 0.5f), 0, BgData.MAP_HEIGHT - 1)
					);
			IntVector2 maxPos = new IntVector2(
					Mathf.Clamp(standard.x + (int)(width * 0.5f), 0,  BgData.MAP_WIDTH - 1),
					Mathf.Clamp(standard.y + (int)(height * 0.5f), 0, BgData.MAP_HEIGHT - 1)
					);

			for (int i = minPos.x; i <= maxPos.x; i++)
			{
				for (int j = minPos.y; j <= maxPos.y; j++)
				{
					BgTileObject bg = _tile[i, j];
					if(bg != null)
					{
						if (bg is BgTrap) continue;
						targetObjects.Add(bg);
					}
				}
			}
			return targetObjects;
		}

		public string GetTileInfo()
		{
			return string.Empty;
		}

		/// <summary>
		/// True when every footprint cell on the primary layer is empty or already holds value, so
		/// a moving object can be checked against its own cells. With value null any occupied cell
		/// fails. The overlap layer is not consulted.
		/// </summary>
		public bool CheckAvailableTile(int x, int y, int width, int height, BgTileObject value)
		{
			if ((x < 0) || ((x + width) > MAP_WIDTH))
			{
				return false;
			}

			if ((y < 0) || ((y + height) > MAP_HEIGHT))
			{
				return false;
			}

			for (int tileInBg_y = 0; tileInBg_y < height; tileInBg_y++)
			{
				for (int tileInBg_x = 0; tileInBg_x < width; tileInBg_x++)
				{
					BgTileObject targetObject = _tile[x + tileInBg_x, y + tileInBg_y];

					if (targetObject != null)
					{
						if (targetObject != value)
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns false on the first foreign cell not in tileSelectedList; cells held by selected
		/// objects are passed over.
		/// </summary>
		public bool CheckTileWithList(int x, int y, int width, int height, BgTileObject value, List<BgTileObject> tileSelectedList)
		{
			if ((x < 0) || ((x + width) > MAP_WIDTH))
			{
				return false;
			}

			if ((y < 0) || ((y + height) > MAP_HEIGHT))
			{
				return false;
			}

			for (int tileInBg_y = 0; tileInBg_y < height; tileInBg_y++)
			{
				for (int tileInBg_x = 0; tileInBg_x < width; tileInBg_x++)
				{
					BgTileObject targetObject = _tile[x + tileInBg_x, y + tileInBg_y];

					if (targetObject != null)
					{
						if (targetObject != value)
						{
							if (tileSelectedList.Exists(selectedValue => selectedValue == targetObject))
							{
								continue;
							}
							else
							{
								return false;
							}
						}
					}
				}
			}

			return true;
		}
		#endregion

		#region Tile Object
		/// <summary>
		/// World x maps to tile x and world -z to tile y. Clamping 0.1 inside the edges keeps any
		/// input on the grid: (5.5, 0, -3.2) gives (5, 3), and (-2, 0, 1) clamps to (0.1, 0, -0.1)
		/// and gives (0, 0).
		/// </summary>
		public IntVector2 ConvertPosToTilePos(Vector3 pos)
		{
			pos = new Vector3(Mathf.Clamp(pos.x, 0.1f, MAP_WIDTH - 0.1f), 0.0f, Mathf.Clamp(pos.z, -(MAP_HEIGHT - 0.1f), -0.1f));
			return new IntVector2(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(-pos.z));
		}

		/// <summary>
		/// Same clamp and conversion as ConvertPosToTilePos, so any world position reads a valid
		/// cell.
		/// </summary>
		public bool CanDeploy(Vector3 pos)
		{
			pos = new Vector3(Mathf.Clamp(pos.x, 0.1f, MAP_WIDTH - 0.1f), 0.0f, Mathf.Clamp(pos.z, -(MAP_HEIGHT - 0.1f), -0.1f));
			IntVector2 tilePos = new IntVector2(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(-pos.z));
			return _tileCanDeploy[tilePos.x, tilePos.y];
		}
		
		/// <summary>
		/// Turns the stored step into a world offset, tile step x to x and tile step y to z. There
		/// is no bounds check, so pos must lie inside the grid.
		/// </summary>
		public Vector3 GetFixedPosition(IntVector2 pos)
		{
			return new Vector3(_tileCanDeployForDrag[pos.x, pos.y].x, 0.0f, _tileCanDeployForDrag[pos.x, pos.y].y);
		}


		/// <summary>
		/// No bounds check: an off-grid coordinate throws IndexOutOfRangeException.
		/// </summary>
		public bool CanDeploy(IntVector2 pos)
		{
			return _tileCanDeploy[pos.x, pos.y];
		}

		/// <summary>
		/// Collects deployable cells, optionally within a centred mapWidth by mapHeight window, and
		/// returns one as the world position (x, 0, -y); i walks the first grid index (x) and j the
		/// second (y). Example: grid 44 with window 40 gives a margin of (44 - 40) / 2 = 2, so
		/// indexes 2 to 41. With no deployable cell it returns Vector3.zero.
		/// </summary>
		public Vector3 GetDeployRandomPos(int mapWidth = 0, int mapHeight = 0)
		{	
			List<Vector3> deployPositions = new List<Vector3>();
			
			int minY = 0;
			int maxY = MAP_WIDTH;
			int minX = 0;
			int maxX = MAP_HEIGHT;

			// The window applies only when both sizes are given; a single nonzero size is ignored.
			if (mapWidth != 0 && mapHeight != 0)
			{
				int bMapWidth = (MAP_WIDTH - mapWidth)/2;
				minY = bMapWidth;
				maxY = MAP_WIDTH - bMapWidth;

				int bMapHeight = (MAP_HEIGHT - mapHeight) / 2;
				minX = bMapHeight;
				maxX = MAP_HEIGHT - bMapHeight;
			}
						
			for (int i = minY; i < maxY; i++)
			{
				for (int j = minX; j < maxX; j++)
				{
					if (_tileCanDeploy[i, j] == true)
					{

						deployPositions.Add(new Vector3(i, 0.0f, -j));
					}
				}
			}

			if (deployPositions.Count > 0)
			{
				int randomPosIndex = UnityEngine.Random.Range(0, deployPositions.Count - 1);
				return deployPositions[randomPosIndex];
			}

			return Vector3.zero;
		}

		/// <summary>
		/// Scans every top-left corner inside the margin where a tileSize square fits on empty
		/// primary cells. Example: grid 44, margin 2, tileSize 3 gives corners 2 to 39, so
		/// footprints end at 41, the last placeable tile. Returns (0, 0), which lies in the margin,
		/// when no spot exists.
		/// </summary>
		public IntVector2 GetPossibleRandomCoord(BgProductTable bgProductTable)
		{
			BgData bgData = playerData.bgData;
			IntVector2 resultPos = new IntVector2(0, 0);
			List<IntVector2> possibleTiles = new List<IntVector2>();

			int tileSize = bgProductTable.bgResourceTable.tileSize;
			int maxX = BgData.MAP_WIDTH - BgData.MAP_MARGIN - tileSize;
			int maxY = BgData.MAP_HEIGHT - BgData.MAP_MARGIN - tileSize;

			for (int y = BgData.MAP_MARGIN; y <= maxY; y++)
			{
				for (int x = BgData.MAP_MARGIN; x <= maxX; x++)
				{
					if (bgData.CheckAvailableTile(x, y, tileSize, tileSize, null) == true)
					{
						possibleTiles.Add(new IntVector2(x, y));
					}
				}
			}
			
			if (possibleTiles.Count > 0)
			{
				int randomPos = UnityEngine.Random.Range(0, possibleTiles.Count - 1);
				return possibleTiles[randomPos];
			}

			return resultPos;
		}

		/// <summary>
		/// Inverse of ConvertPosToTilePos for whole coordinates: tile (5, 3) gives world (5, 0,
		/// -3).
		/// </summary>
		public Vector3 ConvertToPosition(Vector2 tileCoord)
		{
			return new Vector3(tileCoord.x, 0.0f, -tileCoord.y);
		}
		#endregion

		/// <summary>
		/// Only queues the rebuild; TileRefreshManager later calls RefreshDeployableArea.
		/// </summary>
		public void RefreshDeployable()
		{
			TileRefreshManager.instance.RegisterRefreshDeployArea(this);			
		}

		/// <summary>
		/// Rebuilds _tileCanDeploy in three passes: a base mask from the mode, then the footprints
		/// of blocking tile objects, then the drag-step grid built from the finished mask.
		/// </summary>
		public void RefreshDeployableArea()
		{
			//맨 처음에는 모든게 배치 가능으로 설정
			for (int y = 0; y < MAP_HEIGHT; y++)
			{
				for (int x = 0; x < MAP_WIDTH; x++)
				{
					// In a Hades mission on someone else's base, a 3-cell border is closed; rows
					// at or below the controller's current deployable line use tileCanDeployEnemy
					// when given, and rows above it stay closed. Example on a 44 grid with the
					// line at 20: x 3 to 40 and y 20 to 40 open.
					if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION && !playerData.isMine)
					{
						if (x < 3 || x >= MAP_WIDTH-3 || y < 3 || y >= MAP_HEIGHT-3)
						{
							// y 외각이랑 아래쪽 3줄까지 배치 불가
							_tileCanDeploy[x, y] = false;
						}
						else if(y >= Main.instance.hadesMissionController.currentDeployablePos)
						{
							if (tileCanDeployEnemy != null)
							{
								_tileCanDeploy[x, y] = tileCanDeployEnemy[x, y];
							}
							else
							{
								_tileCanDeploy[x, y] = true;
							}
						}
						else
						{
							// y 위쪽이랑 아래쪽 3줄까지 배치 불가
							_tileCanDeploy[x, y] = false;
						}
					}
					else
					{
						// Every other case starts fully open, border included.
						_tileCanDeploy[x, y] = true;
					}
				}
			}

			//배치물이 배치된 영역은 배치 불가 처리
			foreach (KeyValuePair<string, BgObject> bgObject in _bgObjects)
			{
				BgTileObject tileDeployable = bgObject.Value as BgTileObject;
				if (tileDeployable != null)
				{
					// Only objects that block troops close cells; others leave their footprint as
					// the first pass set it.
					if (tileDeployable.bgResourceTable.troopObjectDeployable == false)
					{
						int size = tileDeployable.tileSize;
						int extraUndeployableArea = tileDeployable.bgResourceTable.extraUndeployableArea;

						// Objects whose footprint reaches into the margin ring are skipped, so
						// border cells keep their base value. Example: grid 44, size 2, any
						// coordinate above 40 or below 2 is skipped.
						if (tileDeployable.tileCoord.x < BgData.MAP_MARGIN
							|| tileDeployable.tileCoord.x > BgData.MAP_WIDTH - BgData.MAP_MARGIN - size
							|| tileDeployable.tileCoord.y < BgData.MAP_MARGIN
							|| tileDeployable.tileCoord.y > BgData.MAP_HEIGHT - BgData.MAP_MARGIN - size)
						{
							//패쓰로 조절이 가능한 맵의 사방 테두리는 변화를 주지 않는다.
							continue;
						}

						if (tileDeployable.compBgObject != null)
						{
							if (tileDeployable.compBgObject.gameObject != null)
							{
								if (tileDeployable.compBgObject.gameObject.activeSelf == false)
								{
									//배치되지 않은 벽돌은 일단 패스
									continue;
								}
							}
						}

						// On the player's own base during a Hades mission, only MISSIONWALL closes
						// cells.
						if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION && playerData.isMine)
						{
							//하데스의 BgTileObject는 벽을 제외하고 배치 안됨
							if (tileDeployable.bgType != BgType.MISSIONWALL)
							{
								continue;
							}
						}

						//minSize만큼 얽혀 있는 넓이 만큼 배치 불가 처리
						for (int y = -extraUndeployableArea; y < tileDeployable.tileSize + extraUndeployableArea; y++)
						{
							for (int x = -extraUndeployableArea; x < tileDeployable.tileSize + extraUndeployableArea; x++)
							{
								_tileCanDeploy[tileDeployable.tileCoord.x + x, tileDeployable.tileCoord.y + y] = false;
							}
						}
					}				
				}
			}

			// Scans y 1 to H-2 and x 1 to W-2 so the reads at y - 1 and y + 1 stay in range.
			// existStartPoint is true while in open cells; the first closed cell after open ones
			// gets (-1, 0), pointing left to the open cell. The flag carries over from the end of
			// one row to the start of the next.
			bool existStartPoint = true;   
			for (int y = 1; y < MAP_HEIGHT - 1; y++)
			{
				for (int x = 1; x < MAP_WIDTH - 1; x++)
				{
					if (existStartPoint)
					{
						if (_tileCanDeploy[x, y] == false)
						{
							this._tileCanDeployForDrag[x, y] = new IntVector2(-1, 0);
							existStartPoint = false;
						}
					}
					else
					{
						// Back on an open cell: the last closed one, at x - 1, gets (1, 0),
						// pointing right to this cell.
						if (_tileCanDeploy[x, y] == true)
						{
							this._tileCanDeployForDrag[x - 1, y] = new IntVector2(1, 0);
							existStartPoint = true;
						}
						else
						{
							// Inside a closed run, a cell whose neighbour at y - 1 is open gets
							// (0, 1), which GetFixedPosition turns into +z, the world direction of
							// y - 1; otherwise an open neighbour at y + 1 gives (0, -1). Cells not
							// written keep whatever value they last held.
							if (_tileCanDeploy[x, y - 1] == true)
							{
								this._tileCanDeployForDrag[x, y] = new IntVector2(0, 1);
							}
							else if (_tileCanDeploy[x, y + 1] == true)
							{
								this._tileCanDeployForDrag[x, y] = new IntVector2(0, -1);
							}
						}
					}
				}
			}
		}

		#region Resource
		/// <summary>
		/// Zeroes nectar and gold on every object that holds resources, then recomputes all three
		/// totals and the plunderable totals from the storages.
		/// </summary>
		public void EmptyAllResource()
		{

			foreach (KeyValuePair<string, BgObject> bgObject in _bgObjects)
			{
				if (bgObject.Value is IBgResource)
				{
					(bgObject.Value as IBgResource).nectar = 0;
					(bgObject.Value as IBgResource).gold = 0;
				}
			}

			UpdateTotalNectar();
			UpdateTotalGold();
			UpdateTotalAether();
			UpdateTotalPlunderableResource();
		}

		/// <summary>
		/// Spreads nectar over storages with nonzero capacity, sorted by remaining space ascending
		/// and ties by numeric id. Each gets an equal share of what is left over the storages not
		/// yet handled, and the value IncreaseNectar returns is added back to what remains,
		/// carrying it to later storages. Example with three empty storages and returns of 0: 100
		/// splits 33, 33, 34.
		/// </summary>
		public List<BgStorage> StoreNectar(int nectar, out int remainingNectar)
		{
			List<BgNectarStorage> sortedList = _cachedBgNectarStorages.Where((BgNectarStorage pair) => {
				return pair.nectarCapacity != 0;
			}).ToList();
			sortedList.Sort(delegate (BgNectarStorage cmp1, BgNectarStorage cmp2) {

				if (cmp1.remainingNectarSpace == cmp2.remainingNectarSpace)
				{
					return Convert.ToInt32(cmp1.id).CompareTo(Convert.ToInt32(cmp2.id));
				}
				return cmp1.remainingNectarSpace.CompareTo(cmp2.remainingNectarSpace);
			});

			List<BgStorage> usedStorageList = new List<BgStorage>();
			remainingNectar = nectar;

			for (int i = 0; i < sortedList.Count; i++)
			{
				// Full storages are skipped and not returned; since the divisor counts down with
				// i, their share falls to the storages after them.
				if (sortedList[i].isNectarFull)
				{
					continue;
				}
				
				usedStorageList.Add(sortedList[i]);

				// Integer division: the last storage divides by 1, so it takes everything still
				// left, rounding remainder included.
				int divided = remainingNectar / (sortedList.Count - i);
				remainingNectar += (sortedList[i].IncreaseNectar(divided) - divided);

				if (sortedList[i].compBgStorage != null)
				{
					sortedList[i].compBgStorage.UpdateStorageState();
				}
			}

			// Totals and full flags are refreshed before the event so listeners read the new
			// amounts.
			UpdateTotalNectar();

			if (harvestNectarHandler != null)
				harvestNectarHandler();

			return usedStorageList;
		}

		/// <summary>
		/// Refuses without changing anything when asked for more than the total. Otherwise it takes
		/// from storages sorted by current amount ascending, ties by id, each an equal share of
		/// what is still owed over the storages left, and adds back what DecreaseNectar returns so
		/// it falls to the next storage. Example: 90 over three storages that each cover their
		/// share gives 30, 30, 30.
		/// </summary>
		public bool SpendNectar(int nectar)
		{
			if (nectar > totalNectar)
			{
				return false;
			}

			List<BgNectarStorage> sortedList = _cachedBgNectarStorages.Where((BgNectarStorage pair) => {
				return pair.nectarCapacity != 0;
			}).ToList();
			sortedList.Sort(delegate (BgNectarStorage cmp1, BgNectarStorage cmp2) {
				if (cmp1.nectar == cmp2.nectar)
				{
					return Convert.ToInt32(cmp1.id).CompareTo(Convert.ToInt32(cmp2.id));
				}
				return cmp1.nectar.CompareTo(cmp2.nectar);
			});

			int remainingNectar = nectar;
			for (int i = 0; i < sortedList.Count; i++)
			{
				int divided = remainingNectar / (sortedList.Count - i);
				remainingNectar += (sortedList[i].DecreaseNectar(divided) - divided);

				if (sortedList[i].compBgStorage != null)
				{
					sortedList[i].compBgStorage.UpdateStorageState();
				}
			}

			UpdateTotalNectar();
			return true;
		}

		/// <summary>
		/// Same split as StoreNectar for gold: least remaining space first, ties by numeric id,
		/// full storages skipped, then harvestGoldHandler.
		/// </summary>
		public List<BgStorage> StoreGold(int gold, out int remainingGold)
		{	 
			List<BgGoldStorage> sortedList = _cachedBgGoldStorages.Where((BgGoldStorage pair) => {
					return pair.goldCapacity != 0;
				}).ToList();
			sortedList.Sort(delegate (BgGoldStorage cmp1, BgGoldStorage cmp2) {
				
				if(cmp1.remainingGoldSpace == cmp2.remainingGoldSpace)
				{
					return Convert.ToInt32(cmp1.id).CompareTo(Convert.ToInt32(cmp2.id));
				}

				return cmp1.remainingGoldSpace.CompareTo(cmp2.remainingGoldSpace);
			});

			List<BgStorage> usedStorageList = new List<BgStorage>();

			remainingGold = gold;

			for (int i = 0; i < sortedList.Count; i++)
			{
				if (sortedList[i].isGoldFull)
				{
					continue;
				}

				usedStorageList.Add(sortedList[i]);

				int divided = remainingGold / (sortedList.Count - i);
				remainingGold += (sortedList[i].IncreaseGold(divided) - divided);

				if (sortedList[i].compBgStorage != null)
				{
					sortedList[i].compBgStorage.UpdateStorageState();
				}
			}
			
			UpdateTotalGold();

			if(harvestGoldHandler != null)
				harvestGoldHandler();

			return usedStorageList;
		}

		/// <summary>
		/// Same scheme as SpendNectar for gold, checked against totalGold as last computed.
		/// </summary>
		public bool SpendGold(int gold)
		{
			if (gold > totalGold)
			{
				return false;
			}

			List<BgGoldStorage> sortedList = _cachedBgGoldStorages.Where((BgGoldStorage pair) => {
				return pair.goldCapacity != 0;
			}).ToList();
			sortedList.Sort(delegate (BgGoldStorage cmp1, BgGoldStorage cmp2) {
				
				if (cmp1.gold == cmp2.gold)
				{
					return Convert.ToInt32(cmp1.id).CompareTo(Convert.ToInt32(cmp2.id));
				}

				return cmp1.gold.CompareTo(cmp2.gold);
			});

			int remainingGold = gold;
			for (int i = 0; i < sortedList.Count; i++)
			{
				int divided = remainingGold / (sortedList.Count - i);
				remainingGold += (sortedList[i].DecreaseGold(divided) - divided);

				if (sortedList[i].compBgStorage != null)
				{
					sortedList[i].compBgStorage.UpdateStorageState();
				}
			}
			
			UpdateTotalGold();
			return true;
		}

		/// <summary>
		/// Same split as StoreNectar for aether; it ends by raising harvestNectarHandler.
		/// </summary>
		public List<BgStorage> StoreAether(int aether, out int remainingAether)
		{
			List<BgAetherStorage> sortedList = _cachedBgAetherStorages.Where((BgAetherStorage pair) => {
				return pair.aetherCapacity != 0;
			}).ToList();
			sortedList.Sort(delegate (BgAetherStorage cmp1, BgAetherStorage cmp2) {

				if (cmp1.remainingAetherSpace == cmp2.remainingAetherSpace)
				{
					return Convert.ToInt32(cmp1.id).CompareTo(Convert.ToInt32(cmp2.id));
				}
				return cmp1.remainingAetherSpace.CompareTo(cmp2.remainingAetherSpace);
			});

			List<BgStorage> usedStorageList = new List<BgStorage>();
			remainingAether = aether;

			for (int i = 0; i < sortedList.Count; i++)
			{
				if (sortedList[i].isAetherFull)
				{
					continue;
				}

				usedStorageList.Add(sortedList[i]);

				int divided = remainingAether / (sortedList.Count - i);
				remainingAether += (sortedList[i].IncreaseAether(divided) - divided);

				if (sortedList[i].compBgStorage != null)
				{
					sortedList[i].compBgStorage.UpdateStorageState();
				}
			}

			UpdateTotalAether();

			if (harvestNectarHandler != null)
				harvestNectarHandler();

			return usedStorageList;
		}

		/// <summary>
		/// Same scheme as SpendNectar for aether.
		/// </summary>
		public bool SpendAether(int aether)
		{
			if (aether > totalAether)
			{
				return false;
			}

			List<BgAetherStorage> sortedList = _cachedBgAetherStorages.Where((BgAetherStorage pair) => {
				return pair.aetherCapacity != 0;
			}).ToList();
			sortedList.Sort(delegate (BgAetherStorage cmp1, BgAetherStorage cmp2) {
				if (cmp1.aether == cmp2.aether)
				{
					return Convert.ToInt32(cmp1.id).CompareTo(Convert.ToInt32(cmp2.id));
				}
				return cmp1.aether.CompareTo(cmp2.aether);
			});

			int remainingAether = aether;
			for (int i = 0; i < sortedList.Count; i++)
			{
				int divided = remainingAether / (sortedList.Count - i);
				remainingAether += (sortedList[i].DecreaseAether(divided) - divided);

				if (sortedList[i].compBgStorage != null)
				{
					sortedList[i].compBgStorage.UpdateStorageState();
				}
			}

			UpdateTotalAether();
			return true;
		}

		/// <summary>
		/// Only adds to a running total; nothing here puts the bonus into storages.
		/// </summary>
		public void StoreLeagueBonusGold(int bonusGold)
		{
			totalLeagueBonusGold += bonusGold;
		}

		public void StoreLeagueBonusNectar(int bonusNectar)
		{
			totalLeagueBonusNectar += bonusNectar;
		}

		public void StoreLeagueBonusAether(int bonusAether)
		{
			totalLeagueBonusAether += bonusAether;
		}


		/// <summary>
		/// Recharges each uncharged object in dictionary order and stops at the first Recharge that
		/// returns false, leaving the rest uncharged.
		/// </summary>
		public void RechargeAll(bool isFree = false)
		{
			foreach (KeyValuePair<string, BgObject> bgObject in _bgObjects)
			{
				IBgRechargeable rechargable = bgObject.Value as IBgRechargeable;
				if (rechargable != null)
				{
					if (rechargable.isCharged == false)
					{
						if (rechargable.Recharge(isFree) == false)
						{
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sums GetRechargeCost over uncharged objects; gold is 0 when everything is charged.
		/// </summary>
		public void GetCostToRechargeAll(out int gold)
		{
			gold = 0;
			foreach (KeyValuePair<string, BgObject> bgObject in _bgObjects)
			{
				IBgRechargeable rechargable = bgObject.Value as IBgRechargeable;
				if (rechargable != null)
				{
					if (rechargable.isCharged == false)
					{
						gold += rechargable.GetRechargeCost();
					}
				}
			}
		}

		public bool IsRechargeRequiredBgExist()
		{
			foreach (KeyValuePair<string, BgObject> bgObject in _bgObjects)
			{
				if (bgObject.Value is IBgRechargeable)
				{
					if ((bgObject.Value as IBgRechargeable).isCharged == false)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion


		#region Barracks & Troop Training

		/// <summary>
		/// Builds TRAIN_STATE from each barrack's log, taking only the first entry of each
		/// barrack's result, plus QUEUE_ADDED and QUEUE_REMOVED when they have entries. Two
		/// barracks yielding the same key would make Add throw.
		/// </summary>
		public Dictionary<string, object> SerializeActionLog(ActionLogType actionLogType)
		{
			Dictionary<string, object> res = new Dictionary<string, object>();
			Dictionary<string, object> trainState = new Dictionary<string, object>();
			// 리플레이 TrainState 전부 다 보내게 되어 있음
			for (int i = 0; i < _cachedBgBarracks.Count; i++)
			{
				Dictionary<string, object> barrackAction = _cachedBgBarracks[i].SerializeActionLog(actionLogType);
				if (barrackAction != null)
				{
					trainState.Add(barrackAction.ElementAt(0).Key, barrackAction.ElementAt(0).Value);
				}
			}
			res.Add("TRAIN_STATE", trainState);

			if (enqueueTrainTroopList.Count > 0)
			{
				// Copied before the Clear below so the result keeps the entries.
				Dictionary<string, object> enqueuTroopList = new Dictionary<string, object>(enqueueTrainTroopList);
				res.Add("QUEUE_ADDED", enqueuTroopList);
			}
			enqueueTrainTroopList.Clear();

			if (dequeueTrainTroopList.Count > 0)
			{
				Dictionary<string, object> dequeuTroopList = new Dictionary<string, object>(dequeueTrainTroopList);
				res.Add("QUEUE_REMOVED", dequeuTroopList);
			}
			dequeueTrainTroopList.Clear();



			return res;
		}

		/// <summary>
		/// Saves only tile coordinates of tile objects, leaving out obstacles and tombs and, with
		/// visibleOnly, those whose scene object is inactive. That check reads compBgObject, so
		/// with visibleOnly every kept object needs one.
		/// </summary>
		public Dictionary<string, object> SerializeSimpleOnlyBgTileObject(bool visibleOnly)
		{
			Dictionary<string, object> res = new Dictionary<string, object>();
			Dictionary<string, object> bgobjects = new Dictionary<string, object>();
			int createdObjects = 0;

			// 리플레이 저장시 장애물,무덤빼고 저장. 숨겨진건물 처리
			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				if (pair.Value is BgObstacle || pair.Value is BgTomb || !(pair.Value is BgTileObject))
					continue;

				if (pair.Value is BgTileObject)
				{
					if (visibleOnly)
					{
						if (!pair.Value.compBgObject.gameObject.activeSelf)
						{
							continue;
						}
					}

					bgobjects.Add(pair.Key, (pair.Value as BgTileObject).SerializeOnlyTileCoord());
					createdObjects++;
				}
			}

			res.Add("BGOBJECTS", bgobjects);
			res.Add("CREATED_BGOBJECT_COUNT", createdObjects);

			return res;
		}

		/// <summary>
		/// Applies saved coordinates to objects already present by id; unknown ids and non-tile
		/// objects are passed over. A missing BGOBJECTS entry gives null and the loop throws.
		/// </summary>
		public void DeserializeSimpleOnlyBgTileObject(Dictionary<string, object> data)
		{
			Dictionary<string, object> bgobjects = data.GetObject("BGOBJECTS") as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> pair in bgobjects)
			{
				Dictionary<string, object> bgobject = pair.Value as Dictionary<string, object>;
				BgObject bg;
				if (_bgObjects.TryGetValue(pair.Key, out bg))
				{
					if (bg is BgTileObject)
					{
						BgTileObject tileObject = bg as BgTileObject;
						tileObject.DeserializeOnlyTileCoord(bgobject);
					}
				}
			}
		}

		/// <summary>
		/// Full save: every object's own data, the id counter and the version, the three keys
		/// Deserialize reads.
		/// </summary>
		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> res = new Dictionary<string, object>();
			Dictionary<string, object> bgobjects = new Dictionary<string, object>();

			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				bgobjects.Add(pair.Key, pair.Value.Serialize());
			}

			res.Add("BGOBJECTS", bgobjects);
			res.Add("CREATED_BGOBJECT_COUNT", _createdBgObjectCount);
			res.Add("VER", version);

			return res;
		}
		
		/// <summary>
		/// Resets the free builder count, which also notifies the plugin, then loads only versions
		/// 100 and 101; any other version leaves the base without objects.
		/// </summary>
		public override void Deserialize(Dictionary<string, object> dic)
		{
			totalFreeBuilders = 0;

			if (dic.ContainsKey("VER"))
			{
				version = dic.GetInt("VER");
			}

			if (version == 100 || version == 101)
			{
				this._createdBgObjectCount = dic.GetInt("CREATED_BGOBJECT_COUNT");

				Dictionary<string, object> bgobjects = dic.GetObject("BGOBJECTS") as Dictionary<string, object>;


				// Objects are created in numeric id order, so "2" comes before "10"; a non-numeric
				// key makes Convert.ToInt32 throw.
				List<string> list = bgobjects.Keys.ToList();
				list.Sort(delegate (string cmp1, string cmp2) {
					return Convert.ToInt32(cmp1).CompareTo(Convert.ToInt32(cmp2));
				});

				for (int i = 0; i < list.Count; i++)
				{
					Dictionary<string, object> bgobject = bgobjects[list[i]] as Dictionary<string, object>;
					// CreateBgObject may return null and skip an entry, depending on mode and
					// table data.
					CreateBgObject(bgobject);
				}

				if (dic.ContainsKey("DAMAGED_BGDATA"))
				{
					// Kept until SetDamagedAllBgObject applies it during scene object creation.
					_currentDamagedBgData = dic.GetObject("DAMAGED_BGDATA") as Dictionary<string, object>;
				}
			}
		}

		public bool isHousingSpaceFull
		{
			get 
			{
				// Full once the housing used by troops reaches the capacity of repaired armies, as
				// last computed by UpdateTotalTroopCapacity.
				return playerData.troopData.totalTroopObjectHousingSpace >= this.totalTroopCapacity;
			}
		}

		/// <summary>
		/// With housing full, each idle barrack is either let through its own check or stopped with
		/// the information icon. Otherwise it resumes stopped troops (or, after an attack, every
		/// training troop) in order of elapsed time until housing fills, records how long each
		/// stopped one trained, then starts every barrack that is not stopped.
		/// </summary>
		public void RefreshTroopQueue(bool refreshAttackEnd = false, bool fromBarrack = false)
		{
			if (isHousingSpaceFull)
			{
				for (int i = 0; i < _cachedBgBarracks.Count; i++)
				{
					if (_cachedBgBarracks[i].isBeingUpgraded == false)
					{
						if (_cachedBgBarracks[i].isStoped == false)
						{
							// A barrack keeps training only when its own check allows it;
							// otherwise it is stopped and shows the information icon.
							if (_cachedBgBarracks[i].isTranningTroopAndHousingSpaceFull())
							{
								_cachedBgBarracks[i].StartTrain();
							}
							else
							{
								_cachedBgBarracks[i].isStoped = true;
								_cachedBgBarracks[i].compBgBarrack.infoUiType = CompBgObject.InfoUiType.INFORMATION_ICON;
							}
						}
						else
						{
							// An already stopped barrack stays stopped and gets the icon again.
							_cachedBgBarracks[i].isStoped = true;
							_cachedBgBarracks[i].compBgBarrack.infoUiType = CompBgObject.InfoUiType.INFORMATION_ICON;
						}
					}
				}
			}
			else
			{
				List<TrainningTroopInfo> trainningTroopInfoList = new List<TrainningTroopInfo>();

				// After an attack every training troop of an idle barrack is collected; otherwise
				// only stopped troops, from every barrack, upgrading or not.
				if (refreshAttackEnd)
				{
					for (int i = 0; i < _cachedBgBarracks.Count; i++)
					{
						if (_cachedBgBarracks[i].isBeingUpgraded == false)
						{
							_cachedBgBarracks[i].GetTranningTroopInfos(trainningTroopInfoList);
						}
					}
				}
				else
				{
					for (int i = 0; i < _cachedBgBarracks.Count; i++)
					{
						_cachedBgBarracks[i].GetStoppedTroop(trainningTroopInfoList);
					}
				}

				if (trainningTroopInfoList.Count > 1)
				{
					// Ascending elapsed time, so the troops that had trained least are handed out
					// first.
					trainningTroopInfoList.Sort(delegate (TrainningTroopInfo cmp1, TrainningTroopInfo cmp2) {
						return cmp1.elapsedTime.CompareTo(cmp2.elapsedTime);
					});
				}

				// Holds the elapsed time of the last troop that resumed, so a stopped barrack
				// records only the time since that one. Example: elapsed 10, 25, 40 where the
				// first resumes and housing then fills: the second and third record 15 and 30.
				long prevElapsedtime = 0L;
				for (int i = 0; i < trainningTroopInfoList.Count; i++)
				{
					BgBarrack targetBgBarrack = trainningTroopInfoList[i].bgBarrack;
					// Re-checked for each troop because every resumed troop can fill the remaining
					// space.
					if (isHousingSpaceFull)
					{
						targetBgBarrack.isStoped = true;						
						targetBgBarrack.adjustingStartTime = 0L;
						targetBgBarrack.stopTrainElapsedTime = trainningTroopInfoList[i].elapsedTime - prevElapsedtime;
					}
					else
					{
						targetBgBarrack.RefreshTroopQueue(fromBarrack);

						if (targetBgBarrack.isStoped == true)
						{						
							targetBgBarrack.adjustingStartTime = 0L;
							targetBgBarrack.stopTrainElapsedTime = trainningTroopInfoList[i].elapsedTime - prevElapsedtime;
						}
						else
						{
							prevElapsedtime = trainningTroopInfoList[i].elapsedTime;
						}
					}
				}				

				// Every idle barrack left running starts training; one with an empty queue has its
				// start time zeroed.
				for (int i = 0; i < _cachedBgBarracks.Count; i++)
				{
					if (_cachedBgBarracks[i].isBeingUpgraded == false)
					{
						if (_cachedBgBarracks[i].isStoped == false)
						{							
							_cachedBgBarracks[i].StartTrain();

							if (!_cachedBgBarracks[i].hasTroopsInQueue)
							{	
								_cachedBgBarracks[i].adjustingStartTime = 0L;
							}
						}
					}
				}

				trainningTroopInfoList.Clear();
			}
		}

		#endregion

		#region trojan related
		/// <summary>
		/// Set by AddBgObject to the last trojan horse added; the three properties below are set
		/// the same way.
		/// </summary>
		public BgTrojanHorse cachedTrojanHorse { get; private set; }
		#endregion

		#region  campfire
		public BgGuildHall cachedGuildHall { get; private set; }
		#endregion

		#region  cloud altar
		public BgCloudAltar cachedCloudAltar { get; private set; }
		#endregion

		#region hell gate
		public BgHellGate cachedHellGate { get; private set; }
		#endregion

		/// <summary>
		/// The collection properties below return the live lists, not copies.
		/// </summary>
		public List<BgExternalObject> cachedBgExternalObjects
		{
			get { return _cachedBgExternalObjects; }
		}

		public List<BgGoldMine> cachedBgGoldMines
		{
			get { return _cachedBgGoldMines; }
		}

		public List<BgFarm> cachedBgFarms
		{
			get { return _cachedBgFarms; }
		}

		public List<BgAetherSpring> cachedBgAetherSprings
		{
			get { return _cachedBgAetherSprings; }
		}

		public List<BgGoldStorage> cachedBgGoldStorages
		{
			get { return _cachedBgGoldStorages; }
		}

		public List<BgNectarStorage> cachedBgNectarStorages
		{
			get { return _cachedBgNectarStorages; }
		}

		public List<BgAetherStorage> cachedBgAetherStorages
		{
			get { return _cachedBgAetherStorages; }
		}

		public List<BgArmy> cachedBgArmies
		{
			get { return _cachedBgArmies; }
		}

		public List<BgHeroTemple> cachedBgHeroTemple
		{
			get { return _cachedBgHeroTemple; }
		}

		public BgGuildHeroTemple cachedBgGuildHeroTemple
		{
			get { return _cachedBgGuildHeroTemple; }
		}

		public List<BgBarrack> cachedBgBarracks
		{
			get { return _cachedBgBarracks; }
		}

		public List<BgObstacle> cachedBgObstacles
		{
			get { return _cachedBgObstacles; }
		}

		public int totalBgObjects
		{
			get { return _bgObjects.Count; }
		}

		/// <summary>
		/// These totals are sums stored by the Update methods below, so they reflect the last
		/// recompute rather than the storages' current contents.
		/// </summary>
		public int totalNectarCapacity { get; private set; }

		public int totalGoldCapacity { get; private set; }

		public int totalAetherCapacity { get; private set; }

		public int totalTroopCapacity { get; private set; }

		public int totalNectar { get; private set; }

		public int totalGold { get; private set; }

		public int totalAether { get; private set; }

		public bool isNectarStorageFull { get; private set; }

		public bool isGoldStorageFull { get; private set; }

		public bool isAetherStorageFull { get; private set; }

		/// <summary>
		/// Every write through the setter also updates the live tile through the plugin, so
		/// WorkBuilder and FreeBuilder notify twice: once for the step and once for the clamp.
		/// </summary>
		private SecureInt _totalFreeBuilders = new SecureInt(true);
		public int totalFreeBuilders
		{
			get { return _totalFreeBuilders.value; }
			private set
			{
				_totalFreeBuilders.value = value;
				UnityPluginManager.instance.UpdateLiveTileFreeBuilder(value);
			}
		}

		/// <summary>
		/// Guild modes count guild builder huts. In a Hades mission builder huts go to the row map
		/// instead of _cachedBgBuildersHuts, so they are not counted here.
		/// </summary>
		public int totalBuilders
		{
			get
			{
				if(Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT) {
					return _cachedBgGuildBuildersHuts.Count;
				}
				
				return _cachedBgBuildersHuts.Count;
			}
		}

		/// <summary>
		/// TOWNHALL first, then MISSIONTOWNHALL. With neither present the field stays null and the
		/// search runs again on every read.
		/// </summary>
		public BgTownHall cachedBgTownHall
		{
			get
			{
				if (_cachedBgTownHall == null)
				{
					List<BgObject> townhall = GetBgObjectsByBgType(BgType.TOWNHALL);
					if (townhall.Count > 0)
					{
						_cachedBgTownHall = townhall[0] as BgTownHall;
					}
					else
					{
						townhall = GetBgObjectsByBgType(BgType.MISSIONTOWNHALL);
						if (townhall.Count > 0)
						{
							_cachedBgTownHall = townhall[0] as BgTownHall;
						}
					}
				}

				return _cachedBgTownHall;
			}
		}

		/// <summary>
		/// Same lazy lookup for GUILDTOWNHALL; the setter replaces the stored value directly.
		/// </summary>
		public BgGuildTownHall cachedBgGuildTownHall
		{
			get
			{
				if (_cachedBgGuildTownHall == null)
				{
					List<BgObject> guildTownHall = GetBgObjectsByBgType(BgType.GUILDTOWNHALL);
					if (guildTownHall.Count() > 0)
					{
						_cachedBgGuildTownHall = guildTownHall.ElementAt(0) as BgGuildTownHall;
					}
				}

				return _cachedBgGuildTownHall;
			}
			set
			{
				_cachedBgGuildTownHall = value;
			}
		}

		/// <summary>
		/// Same lazy lookup for HEROALTAR; AddBgObject also sets it through the setter.
		/// </summary>
		public BgHeroAltar cachedBgHeroAltar
		{
			get
			{
				if (_cachedBgHeroAltar == null)
				{
					List<BgObject> heroAltar = GetBgObjectsByBgType(BgType.HEROALTAR);
					if (heroAltar.Count() > 0)
					{
						_cachedBgHeroAltar = heroAltar.ElementAt(0) as BgHeroAltar;
					}
				}

				return _cachedBgHeroAltar;
			}
			set
			{
				_cachedBgHeroAltar = value;
			}
		}

		/// <summary>
		/// Same lazy lookup for GUILDFORT.
		/// </summary>
		public BgGuildFort cachedBgGuildFort
		{
			get
			{
				if (_cachedBgGuildFort == null)
				{
					List<BgObject> guildFort = GetBgObjectsByBgType(BgType.GUILDFORT);
					if (guildFort.Count() > 0)
					{
						_cachedBgGuildFort = guildFort.ElementAt(0) as BgGuildFort;
					}
				}

				return _cachedBgGuildFort;
			}
			set
			{
				_cachedBgGuildFort = value;
			}
		}

		public int totalPlunderableNectar { get; private set; }

		public int totalPlunderedNectar { get; private set; }

		public int totalPlunderableGold { get; private set; }

		public int totalPlunderedGold { get; private set; }

		public int totalPlunderableAether { get; private set; }

		public int totalPlunderedAether { get; private set; }

		public int totalLeagueBonusGold { get; private set; }

		public int totalLeagueBonusNectar { get; private set; }

		public int totalLeagueBonusAether { get; private set; }

		public int destroyedRate { get; private set; }
		public int prevDestroyedRate { get; private set; }

		/// <summary>
		/// Share of what was still standing when counting started that has since fallen. Example:
		/// prevDestroyedRate 40 and destroyedRate 70 give 30 / 60 = 0.5. At prevDestroyedRate 100
		/// the divisor is zero and float division yields NaN or infinity rather than throwing.
		/// </summary>
		public float realDestroyedRate
		{
			get { return (float)(this.destroyedRate - this.prevDestroyedRate) / (float)(100 - this.prevDestroyedRate); }
		}

		public int starsFromBattle { get; private set; }
		private int prevStarsFromBattle { get; set; }

		/// <summary>
		/// Null when the id is unknown.
		/// </summary>
		public BgObject GetBgObject(string bgObjectId)
		{
			BgObject targetBgObject;

			this._bgObjects.TryGetValue(bgObjectId, out targetBgObject);

			return targetBgObject;
		}

		public bool ContainBgObject(string bgObjectId)
		{
			return this._bgObjects.ContainsKey(bgObjectId);
		}

		public void IncreaseBgTypeCount(BgObject bgObject)
		{
			int count;
			if (_bgTypeCounts.TryGetValue(bgObject.bgType, out count))
			{
				count++;
				_bgTypeCounts[bgObject.bgType] = count;
			}
			else
			{
				_bgTypeCounts.Add(bgObject.bgType, 1);
			}
		}

		/// <summary>
		/// No floor at zero here, unlike the decrement in RemoveBgObject; an unknown type is left
		/// absent.
		/// </summary>
		public void DecreaseBgTypeCount(BgObject bgObject)
		{
			int count;
			if (_bgTypeCounts.TryGetValue(bgObject.bgType, out count))
			{
				count--;
				_bgTypeCounts[bgObject.bgType] = count;
			}
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate id before any list is touched. Each type check is
		/// separate, so an object of more than one checked type lands in each matching list.
		/// </summary>
		public void AddBgObject(BgObject bgObject)
		{
			this._bgObjects.Add(bgObject.id, bgObject);

			IncreaseBgTypeCount(bgObject);

			if (bgObject is BgExternalObject)
			{
				this._cachedBgExternalObjects.Add(bgObject as BgExternalObject);
			}
			if (bgObject is BgTrojanHorse)
			{
				cachedTrojanHorse = bgObject as BgTrojanHorse;
			}
			if (bgObject is BgGuildHall)
			{
				cachedGuildHall = bgObject as BgGuildHall;
			}
			if (bgObject is BgBarrack)
			{
				this._cachedBgBarracks.Add(bgObject as BgBarrack);
			}
			if (bgObject is BgGoldMine)
			{
				this._cachedBgGoldMines.Add(bgObject as BgGoldMine);
			}
			if (bgObject is BgFarm)
			{
				this._cachedBgFarms.Add(bgObject as BgFarm);
			}
			if (bgObject is BgAetherSpring)
			{
				this._cachedBgAetherSprings.Add(bgObject as BgAetherSpring);
			}
			if (bgObject is BgBuildersHut)
			{
				BgBuildersHut bgBuildersHut = bgObject as BgBuildersHut;

				// In a Hades mission huts are grouped by tileCoord.y at the time of adding and
				// kept out of _cachedBgBuildersHuts.
				if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
				{
					if (_cachedHadesDesployableAreaBgObjectDic.ContainsKey(bgBuildersHut.tileCoord.y))
					{
						_cachedHadesDesployableAreaBgObjectDic[bgBuildersHut.tileCoord.y].Add(bgBuildersHut);
					}
					else
					{
						List<BgBuildersHut> bgHuts = new List<BgBuildersHut>();
						bgHuts.Add(bgBuildersHut);

						_cachedHadesDesployableAreaBgObjectDic.Add(bgBuildersHut.tileCoord.y, bgHuts);
					}
				}
				else
				{
					this._cachedBgBuildersHuts.Add(bgBuildersHut);
				}				
			}
			if(bgObject is BgGuildBuildersHut)
			{
				this._cachedBgGuildBuildersHuts.Add(bgObject as BgGuildBuildersHut);
			}
			if (bgObject is BgHeroTemple)
			{
				this._cachedBgHeroTemple.Add(bgObject as BgHeroTemple);
			}
			if (bgObject is BgGuildHeroTemple)
			{
				this._cachedBgGuildHeroTemple = bgObject as BgGuildHeroTemple;
			}
			if (bgObject is BgGoldStorage)
			{
				this._cachedBgGoldStorages.Add(bgObject as BgGoldStorage);
				// Each storage addition recomputes its capacity total and the full flag.
				UpdateTotalGoldCapacity();
			}
			if (bgObject is BgNectarStorage)
			{
				this._cachedBgNectarStorages.Add(bgObject as BgNectarStorage);
				UpdateTotalNectarCapacity();
			}
			if (bgObject is BgAetherStorage)
			{
				this._cachedBgAetherStorages.Add(bgObject as BgAetherStorage);
				UpdateTotalAetherCapacity();
			}
			if (bgObject is BgArmy)
			{
				this._cachedBgArmies.Add(bgObject as BgArmy);
				// Army additions refresh troop capacity, which counts only repaired armies.
				UpdateTotalTroopCapacity();
			}
			if (bgObject is BgObstacle)
			{
				this._cachedBgObstacles.Add(bgObject as BgObstacle);				
			}
			if (bgObject is BgCloudAltar)
			{
				cachedCloudAltar = bgObject as BgCloudAltar;
			}

			if (bgObject is BgHellGate)
			{
				cachedHellGate = bgObject as BgHellGate;
			}
			if (bgObject is BgHeroAltar)
			{
				cachedBgHeroAltar = (bgObject as BgHeroAltar);
			}
			if (bgObject is BgGuildWall)
			{
				bgWallType = BgType.GUILDWALL;
			}
		}

		/// <summary>
		/// Bumps the counter until the id is unused. Example: counter 5 with "6" taken returns "7"
		/// and leaves the counter at 7.
		/// </summary>
		public string MakeNewObjectID()
		{
			_createdBgObjectCount++;

			while (_bgObjects.ContainsKey(_createdBgObjectCount.ToString()))
			{
				_createdBgObjectCount++;
			}

			return _createdBgObjectCount.ToString();
		}

		/// <summary>
		/// Dictionary removal and the count decrement happen only when the id is present; the list
		/// removals run in every case, and List.Remove on a missing item just returns false.
		/// </summary>
		public void RemoveBgObject(BgObject bgObject)
		{
			if (this._bgObjects.ContainsKey(bgObject.id))
			{
				this._bgObjects.Remove(bgObject.id);

				int count;
				if (_bgTypeCounts.TryGetValue(bgObject.bgType, out count))
				{
					if (count > 0)
					{
						_bgTypeCounts[bgObject.bgType] = count - 1;
					}
				}
			}

			if (bgObject is BgBarrack)
			{
				this._cachedBgBarracks.Remove(bgObject as BgBarrack);
			}
			if (bgObject is BgGoldMine)
			{
				this._cachedBgGoldMines.Remove(bgObject as BgGoldMine);
			}
			if (bgObject is BgFarm)
			{
				this._cachedBgFarms.Remove(bgObject as BgFarm);
			}
			if (bgObject is BgAetherSpring)
			{
				this._cachedBgAetherSprings.Remove(bgObject as BgAetherSpring);
			}
			if (bgObject is BgHeroTemple)
			{
				this._cachedBgHeroTemple.Remove(bgObject as BgHeroTemple);
			}
			if (bgObject is BgGoldStorage)
			{
				this._cachedBgGoldStorages.Remove(bgObject as BgGoldStorage);
				UpdateTotalGoldCapacity();
			}
			if (bgObject is BgNectarStorage)
			{
				this._cachedBgNectarStorages.Remove(bgObject as BgNectarStorage);
				UpdateTotalNectarCapacity();
			}
			if (bgObject is BgAetherStorage)
			{
				this._cachedBgAetherStorages.Remove(bgObject as BgAetherStorage);
				UpdateTotalAetherCapacity();
			}
			if (bgObject is BgObstacle)
			{
				this._cachedBgObstacles.Remove(bgObject as BgObstacle);
			}
		}

		/// <summary>
		/// 0 for types never added.
		/// </summary>
		public int GetBgTypeCount(BgType bgType)
		{
			int count;
			if (_bgTypeCounts.TryGetValue(bgType, out count))
			{
				return count;
			}

			return 0;
		}

		/// <summary>
		/// The full flag compares with totalNectar as last computed, so both being 0 counts as
		/// full. The same holds for gold and aether below.
		/// </summary>
		public void UpdateTotalNectarCapacity()
		{
			totalNectarCapacity = 0;
			for (int i = 0; i < _cachedBgNectarStorages.Count; i++)
			{
				totalNectarCapacity += _cachedBgNectarStorages[i].nectarCapacity;
			}

			isNectarStorageFull = totalNectar == totalNectarCapacity ? true : false;
		}

		public void UpdateTotalGoldCapacity()
		{
			totalGoldCapacity = 0;
			for (int i = 0; i < _cachedBgGoldStorages.Count; i++)
			{
				totalGoldCapacity += _cachedBgGoldStorages[i].goldCapacity;
			}

			isGoldStorageFull = totalGold == totalGoldCapacity ? true : false;
		}

		public void UpdateTotalAetherCapacity()
		{
			totalAetherCapacity = 0;
			for (int i = 0; i < _cachedBgAetherStorages.Count; i++)
			{
				totalAetherCapacity += _cachedBgAetherStorages[i].aetherCapacity;
			}

			isAetherStorageFull = totalAether == totalAetherCapacity ? true : false;
		}

		/// <summary>
		/// Only repaired armies add capacity.
		/// </summary>
		public void UpdateTotalTroopCapacity()
		{
			totalTroopCapacity = 0;
			for (int i = 0; i < _cachedBgArmies.Count; i++)
			{
				if (_cachedBgArmies[i].isRepaired)
				{
					totalTroopCapacity += _cachedBgArmies[i].troopCapacity;
				}
			}
		}

		public void UpdateTotalNectar()
		{
			totalNectar = 0;
			for (int i = 0; i < _cachedBgNectarStorages.Count; i++)
			{
				totalNectar += _cachedBgNectarStorages[i].nectar;
			}

			isNectarStorageFull = totalNectar == totalNectarCapacity ? true : false;
		}

		public void UpdateTotalGold()
		{
			totalGold = 0;
			for (int i = 0; i < _cachedBgGoldStorages.Count; i++)
			{
				totalGold += _cachedBgGoldStorages[i].gold;
			}

			isGoldStorageFull = totalGold == totalGoldCapacity ? true : false;
		}

		public void UpdateTotalAether()
		{
			totalAether = 0;
			for (int i = 0; i < _cachedBgAetherStorages.Count; i++)
			{
				totalAether += _cachedBgAetherStorages[i].aether;
			}

			isAetherStorageFull = totalAether == totalAetherCapacity ? true : false;
		}


		/// <summary>
		/// The three per-resource methods reset and rebuild their totals first; the town hall's own
		/// nectar and gold, or the guild town hall's when there is none, are added after, so this
		/// order matters.
		/// </summary>
		public void UpdateTotalPlunderableResource()
		{
			UpdateTotalPlunderableGold();
			UpdateTotalPlunderableNectar();
			UpdateTotalPlunderableAether();

			if(cachedBgTownHall != null) {
				this.totalPlunderableNectar += this.cachedBgTownHall.maxPlunderableNectar;
				this.totalPlunderableGold += this.cachedBgTownHall.maxPlunderableGold;
			}
			else if(cachedBgGuildTownHall != null) {
				this.totalPlunderableNectar += this.cachedBgGuildTownHall.maxPlunderableNectar;
				this.totalPlunderableGold += this.cachedBgGuildTownHall.maxPlunderableGold;
			}
		}

		/// <summary>
		/// Sums storage maxima, caps the sum and evenly rewrites each storage's maximum when it is
		/// over, then adds each mine capped to maxPlunderablePerProduct, writing that cap back to
		/// the mine.
		/// </summary>
		private void UpdateTotalPlunderableGold()
		{
			this.totalPlunderableGold = 0;

			int plunderablePerStorage = 0;

			for (int i = 0; i < this._cachedBgGoldStorages.Count; i++)
			{
				plunderablePerStorage += this._cachedBgGoldStorages[i].maxPlunderableGold;
			}

			if (plunderablePerStorage > ConfigDataTable.instance.maxPlunderableTotalStorage)
			{
				plunderablePerStorage = ConfigDataTable.instance.maxPlunderableTotalStorage;
				for (int i = 0; i < this._cachedBgGoldStorages.Count; i++)
				{
					// Integer division already truncates, so three storages under a cap of 1000
					// get 333 each while the total uses 1000.
					this._cachedBgGoldStorages[i].maxPlunderableGold = Mathf.FloorToInt(plunderablePerStorage / _cachedBgGoldStorages.Count);
				}
			}
			
			this.totalPlunderableGold = plunderablePerStorage;
			for (int i = 0; i < this._cachedBgGoldMines.Count; i++)
			{
				if (this._cachedBgGoldMines[i].maxPlunderableGold > ConfigDataTable.instance.maxPlunderablePerProduct)
				{
					this.totalPlunderableGold += ConfigDataTable.instance.maxPlunderablePerProduct;
					this._cachedBgGoldMines[i].maxPlunderableGold = ConfigDataTable.instance.maxPlunderablePerProduct;
				}
				else
				{
					this.totalPlunderableGold += this._cachedBgGoldMines[i].maxPlunderableGold;
				}
			}
		}

		/// <summary>
		/// Same scheme as gold: nectar storages capped as a group, then farms capped one by one.
		/// </summary>
		private void UpdateTotalPlunderableNectar()
		{
			this.totalPlunderableNectar = 0;

			int plunderablePerStorage = 0;

			for (int i = 0; i < this._cachedBgNectarStorages.Count; i++)
			{
				plunderablePerStorage += this._cachedBgNectarStorages[i].maxPlunderableNectar;
			}

			if (plunderablePerStorage > ConfigDataTable.instance.maxPlunderableTotalStorage)
			{
				plunderablePerStorage = ConfigDataTable.instance.maxPlunderableTotalStorage;
				for (int i = 0; i < this._cachedBgNectarStorages.Count; i++)
				{
					this._cachedBgNectarStorages[i].maxPlunderableNectar = Mathf.FloorToInt(plunderablePerStorage / _cachedBgNectarStorages.Count);
				}
			}
			
			this.totalPlunderableNectar = plunderablePerStorage;
			for (int i = 0; i < this._cachedBgFarms.Count; i++)
			{
				if (this._cachedBgFarms[i].maxPlunderableNectar > ConfigDataTable.instance.maxPlunderablePerProduct)
				{
					this.totalPlunderableNectar += ConfigDataTable.instance.maxPlunderablePerProduct;
					this._cachedBgFarms[i].maxPlunderableNectar = ConfigDataTable.instance.maxPlunderablePerProduct;
				}
				else
				{
					this.totalPlunderableNectar += this._cachedBgFarms[i].maxPlunderableNectar;
				}
			}
		}

		/// <summary>
		/// Same scheme for aether with aether springs as producers.
		/// </summary>
		private void UpdateTotalPlunderableAether()
		{
			this.totalPlunderableAether = 0;

			int plunderablePerStorage = 0;

			for (int i = 0; i < this._cachedBgAetherStorages.Count; i++)
			{
				plunderablePerStorage += this._cachedBgAetherStorages[i].maxPlunderableAether;
			}

			if (plunderablePerStorage > ConfigDataTable.instance.maxPlunderableTotalStorage)
			{
				plunderablePerStorage = ConfigDataTable.instance.maxPlunderableTotalStorage;
				for (int i = 0; i < this._cachedBgAetherStorages.Count; i++)
				{
					this._cachedBgAetherStorages[i].maxPlunderableAether = Mathf.FloorToInt(plunderablePerStorage / _cachedBgAetherStorages.Count);
				}
			}
			
			this.totalPlunderableAether = plunderablePerStorage;
			for (int i = 0; i < this._cachedBgAetherSprings.Count; i++)
			{
				if (this._cachedBgAetherSprings[i].maxPlunderableAether > ConfigDataTable.instance.maxPlunderablePerProduct)
				{
					this.totalPlunderableAether += ConfigDataTable.instance.maxPlunderablePerProduct;
					this._cachedBgAetherSprings[i].maxPlunderableAether = ConfigDataTable.instance.maxPlunderablePerProduct;
				}
				else
				{
					this.totalPlunderableAether += this._cachedBgAetherSprings[i].maxPlunderableAether;
				}
			}
		}

		/// <summary>
		/// Sums what has already been taken from storages and producers, then adds the town hall's
		/// share as in UpdateTotalPlunderableResource.
		/// </summary>
		public void UpdateTotalPlunderedResource()
		{
			UpdateTotalPlunderedGold();
			UpdateTotalPlunderedNectar();
			UpdateTotalPlunderedAether();

			if (this.cachedBgTownHall != null)
			{
				this.totalPlunderedNectar += this.cachedBgTownHall.currentPlunderedNectar;
				this.totalPlunderedGold += this.cachedBgTownHall.currentPlunderedGold;
			}
			else if (cachedBgGuildTownHall != null)
			{
				this.totalPlunderedNectar += this.cachedBgGuildTownHall.currentPlunderedNectar;
				this.totalPlunderedGold += this.cachedBgGuildTownHall.currentPlunderedGold;
			}
		}

		private void UpdateTotalPlunderedGold()
		{
			this.totalPlunderedGold = 0;

			for (int i = 0; i < this._cachedBgGoldStorages.Count; i++)
			{				
				this.totalPlunderedGold += this._cachedBgGoldStorages[i].currentPlunderedGold;
			}

			for (int i = 0; i < this._cachedBgGoldMines.Count; i++)
			{				
				this.totalPlunderedGold += this._cachedBgGoldMines[i].currentPlunderedGold;
			}
		}

		private void UpdateTotalPlunderedNectar()
		{
			this.totalPlunderedNectar = 0;

			for (int i = 0; i < this._cachedBgNectarStorages.Count; i++)
			{				
				this.totalPlunderedNectar += this._cachedBgNectarStorages[i].currentPlunderedNectar;
			}

			for (int i = 0; i < this._cachedBgFarms.Count; i++)
			{				
				this.totalPlunderedNectar += this._cachedBgFarms[i].currentPlunderedNectar;
			}
		}

		private void UpdateTotalPlunderedAether()
		{
			this.totalPlunderedAether = 0;

			for (int i = 0; i < this._cachedBgAetherStorages.Count; i++)
			{
				this.totalPlunderedAether += this._cachedBgAetherStorages[i].currentPlunderedAether;
			}

			for (int i = 0; i < this._cachedBgAetherSprings.Count; i++)
			{
				this.totalPlunderedAether += this._cachedBgAetherSprings[i].currentPlunderedAether;
			}
		}

		/// <summary>
		/// Only in guild attack and replay: counts objects already destroyed after damage restore
		/// and sets both rates to that value, so realDestroyedRate starts at zero.
		/// </summary>
		public void UpdatePrevDestroyedRate()
		{
			if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK
				|| Main.instance.gameMode == Main.GameModeType.REPLAY)
			{
				List<BgObject> filteredBgObjects = new List<BgObject>();
				for (int i = 0; i < _attackableBgObjects.Count; i++)
				{
					BgObject bgObject = _attackableBgObjects[i];
					// Walls of the current wall type and decorations do not count toward the rate.
					if (bgObject.bgType != bgWallType && !(bgObject is BgDecoration))
					{
						filteredBgObjects.Add(bgObject);
					}
				}

				int destroyedCount = 0;
				for (int i = 0; i < filteredBgObjects.Count; i++)
				{
					IDestructible destructible = filteredBgObjects[i] as IDestructible;
					if (!destructible.isAlive)
					{
						destroyedCount++;
					}
				}
				destroyedRate = (int)(((float)destroyedCount / (float)filteredBgObjects.Count()) * 100.0f);

				prevDestroyedRate = destroyedRate;
			}
		}

		/// <summary>
		/// Recounts destruction over the attackable snapshot without walls and decorations, derives
		/// stars, and in ATTACK grants league bonus when the star count changes.
		/// </summary>
		public void UpdateDestroyedRate()
		{
			List<BgObject> filteredBgObjects = new List<BgObject>();
			for (int i = 0; i < _attackableBgObjects.Count; i++)
			{
				BgObject bgObject = _attackableBgObjects[i];
				if (bgObject.bgType != bgWallType && !(bgObject is BgDecoration))
				{
					filteredBgObjects.Add(bgObject);
				}
			}

			int destroyedCount = 0;
			int stars = 0;
			for (int i = 0; i < filteredBgObjects.Count; i++)
			{
				IDestructible destructible = filteredBgObjects[i] as IDestructible;
				if (!destructible.isAlive)
				{
					destroyedCount++;

					if (destructible is BgTownHall)
					{
						stars++;
					}
				}
			}
			// Truncated percentage: 7 destroyed of 9 gives 77.
			destroyedRate = (int)(((float)destroyedCount / (float)filteredBgObjects.Count()) * 100.0f);
			// Guild attacks give 3 stars at 100 and 1 otherwise, discarding the town hall star
			// counted above.
			if(Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK) {
				if(destroyedRate == 100) {
					stars = 3;
				}
				else {
					stars = 1;
				}
			}
			else {
				// Outside guild attacks: town hall down +1, 50 or more +1, 100 +1. Example: 60
				// with the town hall destroyed gives 2.
				if(destroyedRate >= 50) {
					stars++;
				}
				if(destroyedRate == 100) {
					stars++;
				}
			}

			this.prevStarsFromBattle = this.starsFromBattle;
			this.starsFromBattle = stars;
			
			if(Main.instance.gameMode == Main.GameModeType.ATTACK)
			{
				if(this.prevStarsFromBattle != this.starsFromBattle) {
					// Each change adds the bonus list for the new star count; going from 1 to 2
					// adds the two-star list on top of the one-star list already added.
					LeagueTable table = this.playerData.enemyPlayerData.basicData.GetMyLeagueTable();

					switch(this.starsFromBattle)
					{
						case 1: SetLeagueBonus(table.star1BonusList); break;
						case 2: SetLeagueBonus(table.star2BonusList); break;
						case 3: SetLeagueBonus(table.star3BonusList); break;
					}
				}
			}
		}

		/// <summary>
		/// Bonus types other than gold, nectar and aether are ignored.
		/// </summary>
		private void SetLeagueBonus(List<LeagueTable.leagueBonusInfo> starBonusList)
		{
			for (int i = 0; i < starBonusList.Count; ++i)
			{
				switch (starBonusList[i].leagueBonusType)
				{
					case LeagueTable.LeagueBonusType.GOLD:
						int bonusGold = starBonusList[i].count;
						StoreLeagueBonusGold(bonusGold);
						break;
					case LeagueTable.LeagueBonusType.NECTAR:
						int bonusNectar = starBonusList[i].count;
						StoreLeagueBonusNectar(bonusNectar);
						break;
					case LeagueTable.LeagueBonusType.AETHER:
						int bonusAether = starBonusList[i].count;
						StoreLeagueBonusAether(bonusAether);
						break;
				}
			}
		}

		public void SetLinkedList()
		{
			SetBarrackLinkedList();
		}
		
		#region Set Linked Window

		/// <summary>
		/// Rebuilds the paging list from barracks not being upgraded. Ids are compared as strings
		/// here, so "10" sorts before "9", unlike the numeric sorts elsewhere.
		/// </summary>
		public void SetBarrackLinkedList()
		{
			barrackLinkedList.Clear();
			List<BgBarrack> barrackList = _cachedBgBarracks.Where((BgBarrack bgBarrack) =>
			{
				return bgBarrack.isBeingUpgraded == false;
			}
			).ToList();

			barrackList.Sort(delegate (BgBarrack cmp1, BgBarrack cmp2) {
				return cmp1.id.CompareTo(cmp2.id);
			});

			for(int i = 0; i < barrackList.Count; ++i)
			{
				LinkedWindows linkedWindow = new LinkedWindows();
				linkedWindow.windowName = "Barrack Window";
				linkedWindow.param = barrackList[i];
				barrackLinkedList.Add(linkedWindow);
			}
		}

		#endregion

		/// <summary>
		/// isIdle true turns attacks off on every attackable object; false turns them on.
		/// </summary>
		public void ChangeIdleAllAttackableBg(bool isIdle = true)
		{
			foreach (KeyValuePair<string, BgObject> bgObject in this._bgObjects)
			{
				if ((bgObject.Value as IBgAttackable) != null)
				{
					(bgObject.Value as IBgAttackable).isAttackAllowed = !isIdle;
				}
			}
		}

		/// <summary>
		/// Sends every placed tile object's path cells, with its current penalty, to the path
		/// finder again, so changed walls show in path finding. Objects without a scene object
		/// register their cells when it is created.
		/// </summary>
		public void FindAllPaths()
		{
			foreach (KeyValuePair<string, BgObject> bgObject in _bgObjects)
			{
				BgTileObject bgTileObject = bgObject.Value as BgTileObject;
				if (bgTileObject != null && bgTileObject.compBgTileObject != null)
				{
					bgTileObject.compBgTileObject.UpdateAllWakables(!bgTileObject.bgResourceTable.hasCollider);
				}
			}
		}

		/// <summary>
		/// Counts objects of type BgDefense, subclasses included.
		/// </summary>
		public int GetBgDefenseCount()
		{
			List<BgObject> defenseBgList = this._bgObjects.Where((KeyValuePair<string, BgObject> bgObject) =>
			{
				return (bgObject.Value is BgDefense);
			}
			).Select((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value;
			}
			).ToList();

			return defenseBgList.Count;
		}

		/// <summary>
		/// Town hall, then guild town hall, then guild fort; 0 when none exists. Count limits and
		/// upgrade checks index tables by this value.
		/// </summary>
		public int GetTownHallLevel()
		{
			if (cachedBgTownHall != null)
			{
				return cachedBgTownHall.bgProductTable.level;
			}

			if(cachedBgGuildTownHall != null)
			{
				return cachedBgGuildTownHall.bgProductTable.level;
			}

			if(cachedBgGuildFort != null)
			{
				return cachedBgGuildFort.bgProductTable.level;
			}

			return 0;
		}

		

		/// <summary>
		/// Destroys every pooled scene object and replaces the static pool.
		/// </summary>
		public static void ClearStaticCaches()
		{
			ClearBgObjectsPool();
		}

		#region Character Object

		/// <summary>
		/// No type filtered and pool reuse on.
		/// </summary>
		public void CreateAllBgObjectGo(CallbackBgObjectDelegate CallbackWhenDie)
		{
			CreateAllBgObjectGoExceptBgType(new List<BgType>(), CallbackWhenDie);
		}
		
        /// <summary>
        /// 전체 BgObject를 생성
        /// </summary>
        /// <param name="bgTypeToFilter">불필요한 Type은 여기에</param>
        /// <param name="CallbackWhenDie"></param>
        /// <param name="reusePoolObjects">풀링 오브젝트를 재사용 할 것인가, 성에서는 쓰지 않는다. (성이 정적인 상태에서 존재하지 않는 Type을 Hide로 만들수가 없다.)</param>
		public void CreateAllBgObjectGoExceptBgType(List<BgType> bgTypeToFilter, CallbackBgObjectDelegate CallbackWhenDie, bool reusePoolObjects = true)
		{
            // Damage restore reads _attackableBgObjects, so ArrangeData must have run before this
            // in these modes.
            if (Main.instance.gameMode == Main.GameModeType.BUILD 
                || Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK
                || Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                SetDamagedAllBgObject();
            }

            if (!reusePoolObjects)
            {
                //안쓰면 풀링재생 안됨.
                ClearBgObjectsPool();
            }

            int reusedObject = 0;
            int newObjects = 0;
			List<BgObject> createdBgObjectList = new List<BgObject>();
			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				BgObject bgObject = pair.Value;
				string assetPath = bgObject.bgType.ToString();
				
				bool active = true;
				if (bgTypeToFilter.Contains(bgObject.bgType))
				{
					active = false;
				}

				if (active)
				{
                    HashSet<GameObject> targetPool;
                    // A pooled object for the same product table id is taken when one exists; the
                    // entry leaves the pool either way.
                    if (reusePoolObjects && s_bgGoPool.TryGetValue(bgObject.bgProductTable.id, out targetPool) && targetPool.Count > 0)
                    {
                        GameObject bgGoInPool = targetPool.First();
                        targetPool.Remove(bgGoInPool);

                        if (bgGoInPool != null)
                        {
                            bgGoInPool.SetActive(true);
                            bgObject.bgGo = bgGoInPool;
                            reusedObject++;
                        }
                        else
                        {
                            // in case the bg was destroyed via unloading scene or etc
                            newObjects++;
                        }
                    }
                    else
                    {
                        newObjects++;
                    }

					createdBgObjectList.Add(bgObject);
				}
            }

            // Every object still pooled after the reuse pass is destroyed here and its key
            // removed, so the pool is empty until the next deactivation fills it.
            List<BgType> clearGo = new List<BgType>();
            clearGo.Add(BgType.WALL);
            ReducePoolObjects(clearGo);

            GameQualityTable.GameQuailityRecord gameQuailityRecord = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			
			// Only objects not filtered out get scene objects and the death callback.
			foreach (BgObject bgObject in createdBgObjectList)
			{
				bgObject.CreateBgObjectGo();
				bgObject.CallbackWhenDie = CallbackWhenDie;

				// With shadows off in the current quality setting, child renderers whose object
				// name contains "shadow" in any letter case are destroyed after creation.
				if (gameQuailityRecord.shadow == false && bgObject.compBgObject != null)
				{
					Renderer[] renderer = bgObject.compBgObject.GetComponentsInChildren<Renderer>();
					
					string rendererName;
					foreach (Renderer render in renderer)
					{
						if (render.gameObject != null)
						{
							rendererName = render.gameObject.name.ToLower();
							if (rendererName.Contains("shadow") && render.gameObject)
							{
								GameObject.Destroy(render.gameObject);
							}
						}
					}
				}
            }
            
			isCreateAll = true;
		}

        /// <summary>
        /// Keys are gathered and removed after the loop because changing the map while enumerating
        /// it throws.
        /// </summary>
        private void ReducePoolObjects(List<BgType> bgTypeToFilterList = null)
        {
            //하단의 Stack overflow를 방지하기 위해 리스트에 모아 반복문 다음 처리
            List<int> removeKeyList = new List<int>();

            foreach (KeyValuePair<int, HashSet<GameObject>> pair in s_bgGoPool)
            {
                HashSet<GameObject> hashSet = pair.Value;

                //스택에 기록만
                removeKeyList.Add(pair.Key);
                
                //삭제처리
                foreach(GameObject go in hashSet)
                {
                    if (go != null)
                    {
                        GameObject.Destroy(go);
                    }
                }
            }

            foreach (int key in removeKeyList)
            {
                s_bgGoPool.Remove(key);
            }            
        }
        
        private static void ClearBgObjectsPool()
        {
            foreach (KeyValuePair<int, HashSet<GameObject>> pair in s_bgGoPool)
            {
                foreach (GameObject target in pair.Value)
                {
                    if (target != null)
                    {
                        GameObject.Destroy(target);
                    }
                }
            }
            // A new map replaces the old one instead of clearing it.
            s_bgGoPool = new MultiValueDictionary<int, GameObject>();
        }

        /// <summary>
        /// Applies saved damage to the attackable snapshot, updates the starting destruction rate,
        /// then clears the saved damage so it is applied once.
        /// </summary>
        public void SetDamagedAllBgObject()
        {
            for (int i = 0; i < _attackableBgObjects.Count; ++i)
            {
                BgObject bgObject = _attackableBgObjects[i];
				if (_currentDamagedBgData != null)
				{
				
					if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK
                        || Main.instance.gameMode == Main.GameModeType.REPLAY)
					{
						// A saved 0 marks a destroyed building: it is set dead and untargetable
						// and remembered in _prevDamagedBgData, where Add throws if the same id is
						// already recorded.
						if (_currentDamagedBgData.ContainsKey(bgObject.id) && Convert.ToInt32(_currentDamagedBgData[bgObject.id]) == 0)
						{
							((IDestructible)bgObject).hp = 0;
							((IDestructible)bgObject).isAlive = false;
							((IDestructible)bgObject).isTargetable = false;

							if (_prevDamagedBgData == null) { _prevDamagedBgData = new Dictionary<string, object>(); }
							_prevDamagedBgData.Add(bgObject.id, false);
						}
					}
					else if (Main.instance.gameMode == Main.GameModeType.BUILD)
					{
						// In build mode non-wall buildings keep the saved percent of their hp: 70
						// turns hp 500 into 350, truncated to int.
						if (bgObject.bgType != BgType.WALL)
						{
							if(_currentDamagedBgData.ContainsKey(bgObject.id))
							{
								float damagedRatio = Convert.ToInt32(_currentDamagedBgData[bgObject.id]) * 0.01f;
								((IDestructible)bgObject).hp = (int)(((IDestructible)bgObject).hp * damagedRatio);
							}
						}
					}
				}
			}

            UpdatePrevDestroyedRate();
			if (_currentDamagedBgData != null)
			{
				_currentDamagedBgData.Clear();
			}
        }

		/// <summary>
		/// Only components that implement the destructible interface show damage; others are passed
		/// over.
		/// </summary>
		public void ShowDamagedAllBgObject()
		{
			for (int i = 0; i < _attackableBgObjects.Count; ++i)
			{
				if (_attackableBgObjects[i].compBgObject != null)
				{
					ICompBgDestructible compBgDestructible = _attackableBgObjects[i].compBgObject as ICompBgDestructible;
					if (compBgDestructible != null)
					{
						compBgDestructible.ShowDamagedBgObject();
					}
				}
			}
		}

		/// <summary>
		/// Pools the scene objects rather than destroying them.
		/// </summary>
		public void DestroyAllBgObjectGo()
		{
			DeactivateAllBgObjectGo();
		}
		
		/// <summary>
		/// Each object's scene object goes into the static pool under its product table id, then
		/// the grid is cleared so cells stay empty until objects are placed again.
		/// </summary>
		public void DeactivateAllBgObjectGo()
		{			
			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				BgObject bgObject = pair.Value;
				bgObject.DeactivateBgGo();
				s_bgGoPool.Add(bgObject.bgProductTable.id, bgObject.bgGo);
			}

			ClearTile();
		}

		/// <summary>
		/// Restores alive and targetable flags only; hp is not touched.
		/// </summary>
		public void SetAllBgAlive()
		{
			for (int i = 0; i < _attackableBgObjects.Count; i++)
			{
				((IDestructible)_attackableBgObjects[i]).isAlive = true;
				((IDestructible)_attackableBgObjects[i]).isTargetable = true;
			}
		}
		#endregion

		/// <summary>
		/// 지정한 건물의 최대 개수에 도달했는가 검사
		/// </summary>
		/// <param name="bgType">검사할 건물의 타입</param>
		/// <returns>건물의 최대 개수에 도달했으면 true, 아니면 false</returns>
		public bool CanCreateBgObject(BgType bgType)
		{
			// TryGetValue leaves _count at 0 for a type never added.
			int _count;
			_bgTypeCounts.TryGetValue(bgType, out _count);

			return _count < BgTable.instance.bgCountTables[GetTownHallLevel()].bgCount[(int)bgType];
		}

		/// <summary>
		/// Removes the object from the data, clears its footprint on the primary grid (which queues
		/// a deploy refresh) and then destroys its scene object.
		/// </summary>
		public void DeleteBgObject(BgObject bgObject)
		{
			RemoveBgObject(bgObject);

			BgTileObject bgTileObject = bgObject as BgTileObject;
			if (bgTileObject != null)
			{
				int size = bgTileObject.bgResourceTable.tileSize;
				SetAreaTile(bgTileObject.tileCoord.x, bgTileObject.tileCoord.y, size, size, null);				
			}

			bgObject.DestroyBgGo();
		}

		/// <summary>
		/// Sells each tomb, shows its skull count, deletes it, and finally stores the summed count
		/// as nectar in one StoreNectar call.
		/// </summary>
		public void DeleteAllTombs()
		{
			int skullCount, skullGold;
			int gatheredSkullCount = 0;
			List<BgObject> bgTombs = GetBgObjectsByBgType(BgType.TOMB).ToList<BgObject>();
			while (bgTombs.Count > 0)
			{
				(bgTombs[0] as IBgSellable).Sell(out skullCount, out skullGold);

				NguiController.instance.CreateUIGoldNectarGem(bgTombs[0], skullCount.ToString(), new Color(1.0f, 0.4588235f, 0.1294118f));

				gatheredSkullCount += skullCount;
				DeleteBgObject(bgTombs[0]);
				bgTombs.RemoveAt(0);
			}
			int remainingSkull;
			StoreNectar(gatheredSkullCount, out remainingSkull);
		}
		
		/// <summary>
		/// Returns null, adding nothing, when the product id key is missing or unknown, or when the
		/// mode filters the object: build-only items on another base outside build mode, guild
		/// altar and sword types in Hades, guild fort and guild attack, and obstacles in battle,
		/// replay, training and defense modes.
		/// </summary>
		private BgObject CreateBgObject(Dictionary<string, object> bgObjectInfo)
		{
			// The product table key name is looked up in OptimizationKeyTable, while UID is read
			// under its plain name.
			string productTableIdKey = OptimizationKeyTable.instance.GetReplaceKey("PRODUCTTABLE_ID");
			object productTableIdValue;

			if (!bgObjectInfo.TryGetValue(productTableIdKey, out productTableIdValue))
				return null;

			int productTableId = Convert.ToInt32(productTableIdValue);
			string bgObjectId = bgObjectInfo.GetString("UID");
			

			BgProductTable bgProductTable = null;
			if (BgTable.instance.bgProductTables.TryGetValue(productTableId, out bgProductTable) == false)
			{
				return null;
			}

			// 본인 것이 아니면 빌드 모드 전용 아이템은 생성하지 않는다
			if (playerData.isMine == false)
			{
				if (bgProductTable.isBuildModeOnly == true)
				{
					if (Main.instance.gameMode != Main.GameModeType.BUILD)
					{
						return null;
					}
				}
			}

			BgProductTable bgProductTableTarget = bgProductTable;

			bool needChange = false;
			if (Main.instance.gameMode == Main.GameModeType.EDIT
			    || Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)				
			{
				// In edit modes a level 0 table is swapped for the next one, level 1, and the
				// original table id is stored on the object.
				if (bgProductTable.level == 0)
				{
					bgProductTableTarget = GetNextUpgradeBgProductTable(bgProductTable);

					needChange = true;
				}
			}

			if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION
				|| Main.instance.gameMode == Main.GameModeType.GUILD_FORT
				|| Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK) {
				if(bgProductTableTarget.bgType == BgType.GUILDALTAR
					|| bgProductTableTarget.bgType == BgType.GUILDHIGHALTAR
					|| bgProductTableTarget.bgType == BgType.GUILDSWORD)
				{
					return null;
				}
			}

			if (Main.instance.gameMode == Main.GameModeType.ATTACK
				|| Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK
				|| Main.instance.gameMode == Main.GameModeType.REPLAY
				|| Main.instance.gameMode == Main.GameModeType.TRAINING
				|| Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION
				|| Main.instance.gameMode == Main.GameModeType.DEFENSE)				
			{
				if (IsObstacle(bgProductTableTarget) == true)
				{
					return null;
				}
			}

			BgObject createdBgObject = BgObject.Create(bgObjectId, bgProductTableTarget, this, needChange);
			if (createdBgObject != null)
			{
				if (needChange)
				{
					createdBgObject.originalProductTableId = bgProductTable.id;
				}
				
				// The object reads its own fields from the same dictionary before it is
				// registered.
				createdBgObject.Deserialize(bgObjectInfo);
				this.AddBgObject(createdBgObject);
			}

			return createdBgObject;
		}

		/// <summary>
		/// Registers the object before Init places it at tileCoordPos.
		/// </summary>
		private BgTileObject CreateBgTileObject(string bgObjectId, BgProductTable bgProductTable, IntVector2 tileCoordPos)
		{
			BgObject createdBgObject = BgObject.Create(bgObjectId, bgProductTable, this, false);
			BgTileObject createdBgTileObject = createdBgObject as BgTileObject;
			if (createdBgTileObject != null)
			{
				this.AddBgObject(createdBgTileObject);
				createdBgTileObject.Init(tileCoordPos);
			}

			return createdBgTileObject;
		}

		/// <summary>
		/// Template 맵 데이터를 생성할 때, 맵의 크기와 Template 에서의 오프셋 만큼 맵을 이동시켜 준다.
		/// </summary>
		public void MovePositionBgTileObjects(int x, int y)
		{
			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				BgTileObject bgTileObject = pair.Value as BgTileObject;
				if (bgTileObject != null)
				{
					IntVector2 newCoord = bgTileObject.tileCoord;
					newCoord.x += x;
					newCoord.y += y;
					bgTileObject.Init(newCoord);
				}
			}
		}

		/// <summary>
		/// Level 0 and above start repaired; a negative level such as -1 starts unrepaired.
		/// </summary>
		private BgExternalObject CreateBgExternalObject(string bgObjectId, BgProductTable bgProductTable, int dockId)
		{
			bool isRepaired = false;
			if (bgProductTable.level >= 0)
			{
				isRepaired = true;
			}
			
			BgObject createdBgObject = BgObject.Create(bgObjectId, bgProductTable, this, false);
			BgExternalObject createdBgExternalObject = createdBgObject as BgExternalObject;
			if (createdBgExternalObject != null)
			{
				createdBgExternalObject.Init(dockId);

				IBgRepairable bgRepairable = createdBgExternalObject as IBgRepairable;
				if (bgRepairable != null)
				{
					bgRepairable.isRepaired = isRepaired;
				}

				this.AddBgObject(createdBgObject);
			}

			return createdBgExternalObject;
		}

		/// <summary>
		/// Takes the next unused id the same way MakeNewObjectID does, then creates, registers and
		/// initialises the object, sets its initial data and arranges it, and only then optionally
		/// creates its scene object.
		/// </summary>
		public BgTileObject CreateNewBgTileObject(BgProductTable bgProductTable, IntVector2 tileCoordPos, bool isMine, bool createGameObject)
		{
			this._createdBgObjectCount++;

			while (_bgObjects.ContainsKey(_createdBgObjectCount.ToString()))
			{
				this._createdBgObjectCount++;
			}

			BgTileObject newBgTileObject = this.CreateBgTileObject(_createdBgObjectCount.ToString(), bgProductTable, tileCoordPos);
			newBgTileObject.SetInitialData();
			newBgTileObject.ArrangeData(isMine);

			if (createGameObject)
			{
				newBgTileObject.CreateBgObjectGo();
				if ((Main.instance.gameMode == Main.GameModeType.BUILD)
					|| (Main.instance.gameMode == Main.GameModeType.EDIT)	
					|| (Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)	
					)
				{
					// Build and edit modes play the scale curve on the new object's centre, which
					// needs that component there.
					newBgTileObject.compBgObject.centerGo.GetComponent<JTransform_ScaleCurve>().Play();
				}
			}

			return newBgTileObject;
		}
		
		/// <summary>
		/// Same id and setup order as CreateNewBgTileObject for dock-based objects, without the
		/// scale animation.
		/// </summary>
		public BgExternalObject CreateNewBgExternalObject(BgProductTable bgProductTable, int dockId, bool isMine, bool createGameObject)
		{
			this._createdBgObjectCount++;

			while (_bgObjects.ContainsKey(_createdBgObjectCount.ToString()))
			{
				this._createdBgObjectCount++;
			}

			BgExternalObject newBgExternalObject = this.CreateBgExternalObject(_createdBgObjectCount.ToString(), bgProductTable, dockId);
			newBgExternalObject.SetInitialData();
			newBgExternalObject.ArrangeData(isMine);

			if (createGameObject)
			{
				newBgExternalObject.CreateBgObjectGo();
			}

			return newBgExternalObject;
		}

		/// <summary>
		/// Reads the rate as last computed by UpdateDestroyedRate or UpdatePrevDestroyedRate.
		/// </summary>
		public bool IsAllBgObjectsDestroyed
		{
			get
			{
				return this.destroyedRate == 100;
			}
		}

		/// <summary>
		/// The live dictionary; changes made by callers affect this base directly.
		/// </summary>
		public Dictionary<string, BgObject> GetAllBgObjects()
		{
			return _bgObjects;
		}

		public List<BgObject> GetAllBgObjectsToList()
		{
			List<BgObject> list = new List<BgObject>();

			foreach(var item in _bgObjects)
			{
				list.Add(item.Value);
			}

			return list;
		}

		public Dictionary<string,BgObject> GetAllTileBgObjects()
		{
			Dictionary<string, BgObject> bgListDic = new Dictionary<string, BgObject>();
			
			foreach (var item in _bgObjects)
			{
				if(item.Value is BgTileObject)
				{
					bgListDic.Add(item.Key, item.Value);					
				}				
			}

			return bgListDic;
		}

		/// <summary>
		/// A copy of the row keys of the Hades hut map.
		/// </summary>
		public List<int> GetHadesDeployableAreaBgObject()
		{
			return new List<int>(_cachedHadesDesployableAreaBgObjectDic.Keys);
		}

		/// <summary>
		/// Destroys every hut still alive in the row of the given object, clearing each hut's death
		/// callback first so its death handler does not run. Returns the row, or -1 when the row
		/// has no huts.
		/// </summary>
		public int DestroyHadesDeployableAreaBgObject(BgTileObject bgTileObject)
		{
			int areaNum = bgTileObject.tileCoord.y;
			if (_cachedHadesDesployableAreaBgObjectDic.ContainsKey(areaNum))
			{
				List<BgBuildersHut> huts = _cachedHadesDesployableAreaBgObjectDic[areaNum];
				if (huts != null && huts.Count > 0)
				{
					for (int i = 0; i < huts.Count; i++)
					{
						if (huts[i].isAlive)
						{
							huts[i].CallbackWhenDie = null;
							huts[i].Destruct();
						}
					}
				}

				return areaNum;
			}
			return -1;
		}

		/// <summary>
		/// Null when the row has no huts.
		/// </summary>
		public List<BgBuildersHut> GetHadesMissionLineBgObject(BgTileObject bgTileObject)
		{
			int areaNum = bgTileObject.tileCoord.y;
			List<BgBuildersHut> huts = null;
			if (_cachedHadesDesployableAreaBgObjectDic.ContainsKey(areaNum))
			{
				huts = _cachedHadesDesployableAreaBgObjectDic[areaNum];
			}
			return huts;
		}

		public int GetHadesMissionLineBgObjectCount(int key)
		{
			int count = 0;
			if (_cachedHadesDesployableAreaBgObjectDic.ContainsKey(key))
			{
				count = _cachedHadesDesployableAreaBgObjectDic[key].Count;
			}
			return count;
		}

		/// <summary>
		/// Subclasses of T match as well.
		/// </summary>
		public List<BgObject> GetBgObjectsByType<T>() where T : BgObject
		{
			List<BgObject> targetBgObjects = _bgObjects.Where((KeyValuePair<string, BgObject> bgObject) =>
			{
				return (bgObject.Value is T);
			}
			).Select((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value;
			}
			).ToList();

			return targetBgObjects;
		}

		public List<BgObject> GetBgObjectsByBgType(BgType bgType)
		{
			List<BgObject> targetBgObjects = new List<BgObject>();
			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				if (pair.Value.bgType == bgType)
				{
					targetBgObjects.Add(pair.Value);
				}
			}
			return targetBgObjects;
		}

		/// <summary>
		/// Lowest-level object of the type that is upgradable and not being upgraded. The search
		/// starts at 99, so only levels below 99 can win, and ties keep the first one found.
		/// </summary>
		public BgObject GetBgObjectsLowestLevelByBgType(BgType bgType)
		{
			BgObject lowestBgObject = null;
			IBgUpgradable upgradable = null;
			int lowestLevel = 99;
			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				upgradable = pair.Value as IBgUpgradable;
				if (upgradable != null && !upgradable.isBeingUpgraded)
				{
					if (pair.Value.bgType == bgType)
					{
						if (pair.Value.bgProductTable.level < lowestLevel)
						{
							lowestBgObject = pair.Value;
							lowestLevel = pair.Value.bgProductTable.level;
						}
					}
				}
			}
			return lowestBgObject;
		}

		/// <summary>
		/// 지정한 위치로부터 거리순으로 지정한 타입의 건물을 정렬해 리턴하는 함수 
		/// </summary>
		/// <param name="bgType">조사할 건물 타입</param>
		/// <param name="position">기준 위치</param>
		/// <param name="limitDistance">기준 위치부터 허용거리</param>
		/// <returns></returns>
		public List<BgObject> GetBgObjectsByTypeOrderByDistance(BgType bgType, Vector3 position, float limitDistance = 1000.0f)
		{
			List<BgObject> targetBgObjects = new List<BgObject>();
			foreach (BgObject obj in _bgObjects.Values)
			{
				if (obj.bgType != bgType) continue;

				if (Vector3.Distance(position, obj.position) < limitDistance) 
					targetBgObjects.Add(obj);
			}

			targetBgObjects.Sort(delegate (BgObject cmp1, BgObject cmp2) {
				float distance1 = Vector3.Distance(position, cmp1.compBgObject.centerPoint);
				float distance2 = Vector3.Distance(position, cmp2.compBgObject.centerPoint);
				return distance1.CompareTo(distance2);
			});
			return targetBgObjects;
		}

		/// <summary>
		/// Destructible and targetable objects, and repaired ones among those that can be repaired.
		/// </summary>
		public List<BgObject> GetAttackableBgObjects()
		{
			List<BgObject> targetBgObjects = new List<BgObject>(10);
			foreach (KeyValuePair<string, BgObject> bgObjectPair in _bgObjects)
			{
				if (bgObjectPair.Value is IDestructible)
				{
					if ((bgObjectPair.Value as IDestructible).isTargetable)
					{
						if (bgObjectPair.Value is IBgRepairable)
						{
							IBgRepairable bgRepairable = bgObjectPair.Value as IBgRepairable;
							if (bgRepairable.isRepaired)
							{
								targetBgObjects.Add(bgObjectPair.Value);
							}
						}
						else
						{
							targetBgObjects.Add(bgObjectPair.Value);
						}
                    }
				}
			}
			return targetBgObjects;
		}

		/// <summary>
		/// The distance is computed for every attackable object before filtering, so each needs a
		/// component. The limit is inclusive, and the sort computes distances again.
		/// </summary>
		public List<BgObject> GetAliveBgObjectsByTypeOrderByDistance(BgType bgType, Vector3 position,
																	  float limitDistance = 1000.0f)
		{				
			List<BgObject> targetBgObjects = _attackableBgObjects
				.Select(bgObject => new BgObjectDistancePair(bgObject, Vector3.Distance(position, bgObject.compBgObject.centerPoint)))
				.Where(a => a.bgObject.bgType == bgType &&
						(a.bgObject as IDestructible).isAlive &&
						(a.bgObject as IDestructible).isTargetable &&
						a.distance <= limitDistance
						)
				.Select(a => a.bgObject).ToList<BgObject>();

			targetBgObjects.Sort(delegate (BgObject cmp1, BgObject cmp2) {
				float distance1 = Vector3.Distance(position, cmp1.compBgObject.centerPoint);
				float distance2 = Vector3.Distance(position, cmp2.compBgObject.centerPoint);

				return distance1.CompareTo(distance2);
			});
			return targetBgObjects;
		}

		/// <summary>
		/// Same as the method above, filtered by target category instead of type.
		/// </summary>
		public List<BgObject> GetAliveBgObjectsByCategoryTypeOrderByDistance(BgTargetCategoryType bgCategoryType, Vector3 position,
																			 float limitDistance = 1000.0f)
		{
			List<BgObject> targetBgObjects = _attackableBgObjects
				.Select(bgObject => new BgObjectDistancePair(bgObject, Vector3.Distance(position, bgObject.compBgObject.centerPoint)))
				.Where(a => a.bgObject.bgTargetCategory == bgCategoryType &&
							(a.bgObject as IDestructible).isAlive &&
							(a.bgObject as IDestructible).isTargetable &&
							a.distance <= limitDistance)
				.Select(a => a.bgObject).ToList<BgObject>();

			targetBgObjects.Sort(delegate (BgObject cmp1, BgObject cmp2) {
				float distance1 = Vector3.Distance(position, cmp1.compBgObject.centerPoint);
				float distance2 = Vector3.Distance(position, cmp2.compBgObject.centerPoint);

				return distance1.CompareTo(distance2);
			});

			return targetBgObjects;
		}
        
		/// <summary>
		/// Single nearest alive, targetable object of the category within limitDistance. The
		/// comparison is &lt;=, so on equal distances the later object in the snapshot wins; null
		/// when none is in range.
		/// </summary>
		public BgObject GetAliveBgObjectByCategoryTypeOrderByDistance(BgTargetCategoryType bgTargetCategory, Vector3 position,
																	  float limitDistance = 1000.0f)
		{
			float shortestDistance = limitDistance;
			BgObject shortestBgObject = null;

			for (int i = 0; i < _attackableBgObjects.Count; i++)
			{
				BgObject bgObject = _attackableBgObjects[i];
				if (bgObject.bgTargetCategory == bgTargetCategory)
				{
					IDestructible destructible = (bgObject as IDestructible);
					if (destructible.isAlive && destructible.isTargetable)
					{
						float distance = Vector3.Distance(position, bgObject.compBgObject.centerPoint);
						if (distance <= shortestDistance)
						{
							shortestDistance = distance;
							shortestBgObject = bgObject;
						}
					}
				}
			}
			return shortestBgObject;
		}


		/// <summary>
		/// Null until a guild attack or replay restore has recorded something.
		/// </summary>
		public Dictionary<string, object> GetPrevDamagedBgObject()
		{
			return _prevDamagedBgData;
		}

		//공성전 리플레이용 죽은 건물은 체력이 0 이더라도 targetable이 false로 설정하여 한번이라도 맞은 적이 있으면 기록해두고 0으로 기록해 두자
		public Dictionary<string, object> GetDamagedBgObject()
		{
			// Example outside guild attacks: progressHP 0.456 is saved as 45, which build mode
			// later restores as hp * 0.45.
			Dictionary<string, object> res = new Dictionary<string, object>();

			for (int i = 0; i < _attackableBgObjects.Count; i++)
			{
				BgObject bgObject = _attackableBgObjects[i];
				if (bgObject is IDestructible)
				{
					IDestructible destructible = bgObject as IDestructible;

					// In a guild attack only destroyed objects are saved, as 0, and made
					// untargetable; those already in _prevDamagedBgData are left out.
					if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
					{
						if (destructible.isAlive == false)
						{
							destructible.isTargetable = false;

							if (_prevDamagedBgData == null)
							{
								res.Add(bgObject.id, 0);
							}
							else
							{
								if (_prevDamagedBgData.ContainsKey(destructible.id) == false)
								{
									res.Add(bgObject.id, 0);
								}
							}
						}
					}
					else
					{
						//전체가 100프로 데미지가 아니면 저장에 포함
						if (destructible.progressHP < 1.0f || destructible.isAlive == false)
						{
							res.Add(bgObject.id, (int)(destructible.progressHP * 100f));
						}
					}
				}
			}


			return res;
		}

		/// <summary>
		/// Evaluated only when enumerated, so it reflects the dictionary at that time, and changing
		/// the dictionary during enumeration throws.
		/// </summary>
		public IEnumerable<BgObject> GetBgObjectsByCategory(BgTargetCategoryType bgCategoryType)
		{
			IEnumerable<BgObject> targetBgObjects = _bgObjects.Where((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value.bgTargetCategory == bgCategoryType;
			}
			).Select((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value;
			}
			);

			return targetBgObjects;
		}

		/// <summary>
		/// Sorted nearest first by component centre point; every kept object needs a component.
		/// </summary>
		public List<BgObject> GetAliveBgObjectsOrderByDistance(BgType exceptBgType, Vector3 position)
		{
			List<BgObject> targetBgObjects = _attackableBgObjects.Where((BgObject bgObject) =>
			{
				return (bgObject.bgType != exceptBgType 
							&& (bgObject as IDestructible).isAlive == true
							&& (bgObject as IDestructible).isTargetable == true 
							);
			}
			).ToList();

			targetBgObjects.Sort(delegate (BgObject cmp1, BgObject cmp2)
			{
				float distance1 = Vector3.Distance(position, cmp1.compBgObject.centerPoint);
				float distance2 = Vector3.Distance(position, cmp2.compBgObject.centerPoint);

				return distance1.CompareTo(distance2);
			}
		);

			return targetBgObjects;
		}

		public List<BgObject> GetBgObjectsExceptBgTypes(List<BgType> exceptBgTypes)
		{
			List<BgObject> targetBgObjects = new List<BgObject>();
			foreach (KeyValuePair<string, BgObject> bg in _bgObjects)
			{
				// Compares the product table's type rather than the object's bgType.
				if (!exceptBgTypes.Contains(bg.Value.bgProductTable.bgType))
				{
					targetBgObjects.Add(bg.Value);
				}
			}
			return targetBgObjects;
		}

        /// <summary>
        /// 벽을 제외
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
		public BgObject GetAliveBgObjectOrderByDistanceWithoutAllWall(Vector3 position)
		{
			float shortestDistance = float.MaxValue;
			BgObject shortestBgObject = null;

			for (int i = 0; i < _attackableBgObjects.Count; i++)
			{
				BgObject bgObject = _attackableBgObjects[i];

				if(bgObject as BgWall != null) { continue; }

				IDestructible destructible = (bgObject as IDestructible);
				if (destructible.isAlive && destructible.isTargetable)
				{
					float distance = Vector3.Distance(position, bgObject.compBgObject.centerPoint);
					if (distance <= shortestDistance)
					{
						shortestDistance = distance;
						shortestBgObject = bgObject;
					}
				}
			}
			return shortestBgObject;
		}

		/// <summary>
		/// 타입 차별로 다수 생기는 BG를 제외
		/// 리워드 쿠폰 관련 [오벨리스크 ] BgType.DEFENSE는 오벨리스크 하나만 생길수 있기에 그대로 사용
		/// </summary>
		/// <param name="exceptBgType"></param>
		/// <param name="position"></param>
		/// <returns></returns>
		public BgObject GetAliveBgObjectOrderByDistance(BgType exceptBgType, Vector3 position)
		{
			float shortestDistance = float.MaxValue;
			BgObject shortestBgObject = null;

			for (int i = 0; i < _attackableBgObjects.Count; i++)
			{
				BgObject bgObject = _attackableBgObjects[i];

				if (bgObject.bgType == exceptBgType) { continue; }

				IDestructible destructible = (bgObject as IDestructible);
				if (destructible.isAlive && destructible.isTargetable)
				{
					float distance = Vector3.Distance(position, bgObject.compBgObject.centerPoint);
					if (distance <= shortestDistance)
					{
						shortestDistance = distance;
						shortestBgObject = bgObject;
					}
				}
			}
			return shortestBgObject;
		}
		/// <summary>
		/// The limit grows by half the object's inner tile size: limit 5 with inner size 3 accepts
		/// up to 6.5. A null snapshot gives an empty list, and an alive object without a component
		/// ends the scan, returning what was collected so far.
		/// </summary>
		public List<BgObject> GetAliveBgObjectsOrderByDistance(Vector3 position, float limitDistance = 1000.0f, bool sortByDistance = true)
		{
			List<BgObject> targetBgObjects = new List<BgObject>(10);
			if (_attackableBgObjects == null)
			{
				return targetBgObjects;
			}

			for (int i = 0; i < _attackableBgObjects.Count; i++)
			{
				BgObject bgObject = _attackableBgObjects[i];
				if (bgObject == null)
				{
					continue;
				}
				IDestructible destructible = (bgObject as IDestructible);
				if (destructible == null || destructible.isAlive == false || destructible.isTargetable == false)
				{
					continue;
				}

				if (bgObject.compBgObject == null)
				{
					return targetBgObjects;
				}

				float distance = Vector3.Distance(position, bgObject.compBgObject.centerPoint);
				if (distance <= limitDistance + bgObject.bgResourceTable.innerTileSize * 0.5f)
				{
					targetBgObjects.Add(bgObject);
				}
			}

			if (sortByDistance)
			{
				targetBgObjects.Sort(delegate (BgObject cmp1, BgObject cmp2) {
					float distance1 = Vector3.Distance(position, cmp1.compBgObject.centerPoint);
					float distance2 = Vector3.Distance(position, cmp2.compBgObject.centerPoint);

					return distance1.CompareTo(distance2);
				});
			}

			return targetBgObjects;
		}

		/// <summary>
		/// Destroyed objects from the attackable snapshot.
		/// </summary>
		public List<BgObject> GetDestroyedBgObjects()
		{
			List<BgObject> targetBgObjects = _attackableBgObjects.Where((BgObject bgObject) =>
			{
				return (bgObject as IDestructible).isAlive == false;
				
			}
			).ToList();
			
			return targetBgObjects;
		}

		/// <summary>
		/// Sums capacity over objects of the type plus every TOWNHALL, in ulong so large sums do
		/// not overflow int.
		/// </summary>
		public ulong GetTotalResourceCapacityByBgTypeIncludeTownhall(BgType bgType)
		{
			ulong totalResourceCapacity = 0;

			List<BgObject> targetBgObjects = _bgObjects.Where((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value.bgType == bgType || bgObject.Value.bgType == BgType.TOWNHALL;
			}
			).Select((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value;
			}
			).ToList();

			for (int i = 0; i < targetBgObjects.Count; i++)
			{
				totalResourceCapacity += (ulong)targetBgObjects[i].bgProductTable.capacity;
			}

			return totalResourceCapacity;
		}

		/// <summary>
		/// Objects whose product table names a shot prefab.
		/// </summary>
		public List<BgObject> GetShootableBgObjects()
		{
			return _bgObjects.Where((KeyValuePair<string, BgObject> bgObject) =>
			{
				return String.IsNullOrEmpty(bgObject.Value.bgProductTable.shotPrefabFullPath) == false;
			}
			).Select((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value;
			}
			).ToList();
		}

		/// <summary>
		/// Repaired ARMYSHIP with the least troop housing in use; ties keep the first one. Null
		/// when none.
		/// </summary>
		public BgArmy GetBgArmyShipsWithLowestHousingSpace()
		{
			int lowestHousingSpace = int.MaxValue;
			BgArmy lowestbgArmy = null;

			BgArmy bgArmy = null;
			for (int i = 0; i < _cachedBgArmies.Count; i++)
			{
				bgArmy = _cachedBgArmies[i];
				if (bgArmy.isRepaired && bgArmy.bgType == BgType.ARMYSHIP)
				{
					if (bgArmy.totalTroopHousingSpace < lowestHousingSpace)
					{
						lowestHousingSpace = bgArmy.totalTroopHousingSpace;
						lowestbgArmy = bgArmy;
					}
				}
			}

			return lowestbgArmy;
		}

		/// <summary>
		/// Keeps tables that are a level 1 ARMYSHIP or a non-mission shop item, and whose type next
		/// gains a count at town hall level + 1. Level 0 entries are swapped for their level 1
		/// table. Returns null instead of an empty list.
		/// </summary>
		public List<BgProductTable> GetNextLevelUnlockBgObjects(int townhallLevel)
		{
			List<BgProductTable> bgProductTables = BgTable.instance.bgProductTables.Where((KeyValuePair<int, BgProductTable> bgProductTable) =>
			{
				return (bgProductTable.Value.bgType == BgType.ARMYSHIP && bgProductTable.Value.level == 1
					|| (ShopTable.instance.GetShopItemByProductId(bgProductTable.Value.id) != null
					&& ShopTable.instance.GetShopItemByProductId(bgProductTable.Value.id).category != ShopTable.ShopCategory.MISSION))
					&& GetNextTownhallLevelWithIncreasedMaxBgCount(bgProductTable.Value.bgType) == townhallLevel + 1;
			}).Select(
									 (KeyValuePair<int, BgProductTable> bgProductTable) =>
									 {
										 return bgProductTable.Value.level == 0 ? GetNextUpgradeBgProductTable(bgProductTable.Value) : bgProductTable.Value;
									 }
								   ).ToList();

			if (bgProductTables.Count > 0)
			{
				return bgProductTables;
			}

			return null;
		}

		/// <summary>
		/// Hero temples not being upgraded, sorted by numeric id. The one before currentBgObject is
		/// returned, wrapping to the last; a single temple returns currentBgObject, and an id not
		/// in the list returns null.
		/// </summary>
		public BgObject GetBeforeBgObject(BgObject currentBgObject)
		{
			List<BgObject> bgObjectList = _bgObjects.Where((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value.bgType == BgType.HEROTEMPLE && !(bgObject.Value is IBgUpgradable && (bgObject.Value as IBgUpgradable).isBeingUpgraded);
			}
			).Select((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value;
			}
			).ToList();

			//bgObjectList 가 ID 기반이라면 이렇게 정렬할 필요가 없지만, Index기반이라 였으니라 정렬시킴.
			bgObjectList.Sort(delegate (BgObject cmp1, BgObject cmp2) {

				return Convert.ToInt32(cmp1.id).CompareTo(Convert.ToInt32(cmp2.id));
			});

			BgObject targetBgObject = null;

			if (bgObjectList.Count == 1)
			{
				targetBgObject = currentBgObject;
			}
			else
			{
				for (int i = 0; i < bgObjectList.Count; i++)
				{
					if (bgObjectList[i].id == currentBgObject.id)
					{
						i = i - 1;

						if (i < 0)
						{
							targetBgObject = bgObjectList[bgObjectList.Count - 1];
						}
						else
						{
							targetBgObject = bgObjectList[i];
						}
						break;
					}
				}
			}

			return targetBgObject;
		}

		/// <summary>
		/// Same list as GetBeforeBgObject; returns the next temple, wrapping from the last to the
		/// first.
		/// </summary>
		public BgObject GetNextBgObject(BgObject currentBgObject)
		{
			List<BgObject> bgObjectList = _bgObjects.Where((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value.bgType == BgType.HEROTEMPLE && !(bgObject.Value is IBgUpgradable && (bgObject.Value as IBgUpgradable).isBeingUpgraded);
			}
			).Select((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value;
			}
			).ToList();

			//bgObjectList 가 ID 기반이라면 이렇게 정렬할 필요가 없지만, Index기반이라 였으니라 정렬시킴.
			bgObjectList.Sort(delegate (BgObject cmp1, BgObject cmp2) {

				return Convert.ToInt32(cmp1.id).CompareTo(Convert.ToInt32(cmp2.id));
			});

			BgObject targetBgObject = null;
			
			if (bgObjectList.Count == 1)
			{
				targetBgObject = currentBgObject;
			}
			else
			{
				for (int i = 0; i < bgObjectList.Count; i++)
				{
					if (bgObjectList[i].id == currentBgObject.id)
					{
						i = i + 1;

						if (i == bgObjectList.Count)
						{
							targetBgObject = bgObjectList[0];
						}
						else
						{
							targetBgObject = bgObjectList[i];
						}
					}
				}
			}

			return targetBgObject;
		}

		/// <summary>
		/// An entry matches when both its object's id and its window name agree. Returns the
		/// previous entry, wrapping to the last, or the first entry when nothing matches.
		/// </summary>
		public LinkedWindows GetBeforeBgObjectsInList(List<LinkedWindows> bgObjectList, string currentWindowName, BgObject currentBgObject)
		{
			if (bgObjectList.Count == 1)
			{
				return bgObjectList[0];
			}
			else
			{
				for (int i = 0; i < bgObjectList.Count; i++)
				{
					if ((bgObjectList[i].param as BgObject).id == currentBgObject.id)
					{
						if (bgObjectList[i].windowName == currentWindowName)
						{							
							i = i - 1;
							if (i < 0)
							{
								return bgObjectList[bgObjectList.Count - 1];
							}
							else
							{
								return bgObjectList[i];
							}
						}
					}
				}
			}
			return bgObjectList[0];
		}

		/// <summary>
		/// Same matching as GetBeforeBgObjectsInList; returns the next entry, wrapping to the
		/// first.
		/// </summary>
		public LinkedWindows GetNextBgObjectsInList(List<LinkedWindows> bgObjectList, string currentWindowName, BgObject currentBgObject)
		{
			if (bgObjectList.Count == 1)
			{
				return bgObjectList[0];
			}
			else
			{
				for (int i = 0; i < bgObjectList.Count; i++)
				{
					if ((bgObjectList[i].param as BgObject).id == currentBgObject.id)
					{
						if(bgObjectList[i].windowName == currentWindowName)
						{
							i = i + 1;
							if (i == bgObjectList.Count)
							{
								//0번으로 포커싱을 이동시킨다
								return bgObjectList[0];
							}
							else
							{
								return bgObjectList[i];
							}
						}
					}
				}
			}

			return bgObjectList[0];
		}

		/// <summary>
		/// Lazy, like GetBgObjectsByCategory.
		/// </summary>
		public IEnumerable<BgObject> GetUpgradableBgObjects()
		{
			return _bgObjects.Where((KeyValuePair<string, BgObject> bgObject) =>
			{
				return (bgObject.Value as IBgUpgradable != null);
			}
			).Select((KeyValuePair<string, BgObject> bgObject) =>
			{
				return bgObject.Value;
			}
			);
		}

		/// <summary>
		/// Picks up to count distinct garrisons at random. A filtered pick is dropped from the pool
		/// and another is tried.
		/// </summary>
		public List<BgObject> GetRandomGarrisonObjects(List<BgType> filter, int count)
		{
			Dictionary<string, BgObject> selectedGarrisonObjList = new Dictionary<string, BgObject>();
			List<BgObject> selectedGarrisonObjItemList = new List<BgObject>();
			List<BgObject> originalGarrisonObjList = new List<BgObject>();

			foreach (KeyValuePair<string, BgObject> tBgObj in this._bgObjects)
			{
				if ((tBgObj.Value as IGarrison) != null)
				{
					originalGarrisonObjList.Add(tBgObj.Value);
				}
			}

			// At most min(count, garrisons) picks. Each filtered pick also lowers i, so with
			// filter types present the loop runs until the pool is empty or enough picks are made.
			// Example: 5 garrisons, 2 of a filtered type, count 4: 3 are returned.
			int iterationCount = (originalGarrisonObjList.Count < count) ? originalGarrisonObjList.Count : count;

			for (int i = 0; i < iterationCount; ++i)
			{
				if (originalGarrisonObjList.Count == 0)
				{
					break;
				}

				// The top bound is exclusive, so every index can be picked.
				int ranIndex = UnityEngine.Random.Range(0, originalGarrisonObjList.Count);
				BgObject selectedBgInstance = originalGarrisonObjList[ranIndex];

				bool isFiltered = false;

				for (int k = 0; k < filter.Count; ++k)
				{
					if (selectedBgInstance.bgType == filter[k])
					{
						isFiltered = true;
						break;
					}
				}

				if (isFiltered == false)
				{
					if (selectedGarrisonObjList.ContainsKey(selectedBgInstance.id) == false)
					{
						selectedGarrisonObjList.Add(selectedBgInstance.id, selectedBgInstance);
						selectedGarrisonObjItemList.Add(selectedBgInstance);
						originalGarrisonObjList.RemoveAt(ranIndex);
					}
					else
					{
						--i;
					}
				}
				else
				{
					originalGarrisonObjList.RemoveAt(ranIndex);
					--i;
				}
			}
		
			return selectedGarrisonObjItemList;
		}

		#region Builder related
		
		/// <summary>
		/// Among objects builders are working on, returns the one whose removal, upgrade or repair
		/// has the least time left, checked in that order; null when no builder has a target.
		/// </summary>
		public BgObject GetShortTimeBgObject()
		{
			//건물들중에 가장 작업이 시급한 건물
			float elapsedTime = -1;
			float shortTime = float.MaxValue;
			BgObject bgObject = null;
			BgObject shortTimeBgObject = null;

			List<TroopObject> builders = this.playerData.troopData.builders;

			for (int i = 0; i < builders.Count; i++)
			{
				TroopObject builder = builders[i];

				if (builder.compTroopObject != null && builder.compTroopObject.targetWorkBgObject != null)
				{
					bgObject = GetBgObject(builder.compTroopObject.targetWorkBgObject.id);

					if(bgObject == null) continue;



					if (bgObject is IBgRemovable && (bgObject as IBgRemovable).isBeingRemove)
					{
						elapsedTime = (bgObject as IBgRemovable).remainingRemoveTime;
					}
					else if (bgObject is IBgUpgradable && (bgObject as IBgUpgradable).isBeingUpgraded)
					{
						elapsedTime = (bgObject as IBgUpgradable).remainingUpgradeTime;
					}
					else if (bgObject is IBgRepairable && (bgObject as IBgRepairable).isBeingRepaired)
					{
						elapsedTime = (bgObject as IBgRepairable).remainingRepairTime;
					}
					else
					{
						continue;
					}

					if (elapsedTime != -1 && elapsedTime < shortTime)
					{
						shortTime = elapsedTime;
						shortTimeBgObject = bgObject;
					}

				}
			}

			return shortTimeBgObject;
		}

		/// <summary>
		/// Builder huts return at once. For an object being upgraded or removed, its builder is
		/// sent to a new work position.
		/// </summary>
		public void RefreshBuildersState(BgObject bgObject)
		{
			if (bgObject is BgBuildersHut || bgObject is BgGuildBuildersHut )
			{
				return;
			}
			{
				IBgUpgradable bgUpgradable = bgObject as IBgUpgradable;
				
				if (bgUpgradable != null)
				{
					if (bgUpgradable.isBeingUpgraded)
					{
						TroopObject troop = playerData.troopData.GetBuilder(bgObject.id);
						if (troop != null)
						{
							(troop.compTroopObject.fsm.GetState(Player.Troop.FSM.TroopStateType.WORK_BG_TARGET) as Player.Troop.FSM.WorkBgTarget).SetNewPosition();
						}

					}
				}
			}

			{
				IBgRemovable bgRemovable = bgObject as IBgRemovable;
				
				if (bgRemovable != null)
				{
					if (bgRemovable.isBeingRemove)
					{
						TroopObject troop = playerData.troopData.GetBuilder(bgObject.id);
						if (troop != null)
						{
							(troop.compTroopObject.fsm.GetState(Player.Troop.FSM.TroopStateType.WORK_BG_TARGET) as Player.Troop.FSM.WorkBgTarget).SetNewPosition();
						}
					}
				}
			}
			

			BgBuildersHut bgBuildersHut = bgObject as BgBuildersHut;
			BgGuildBuildersHut bgGuildBuildersHut = bgObject as BgGuildBuildersHut;

			// Builder huts are stepped over by the early return above, so these branches are
			// reached only by an object that is not a hut.
			if (bgBuildersHut != null)
			{
				TroopObject troopObject = playerData.troopData.GetBuilder(bgBuildersHut);
				if (troopObject != null)
				{
					Vector3 position = Main.instance.quarterMapSubController.GetGroundPosition(bgBuildersHut.compBgObject.centerPoint);
					troopObject.compTroopObject.transform.position = position;
				}
			}
			else if(bgGuildBuildersHut != null)
			{
				TroopObject troopObject = playerData.troopData.GetBuilder(bgGuildBuildersHut);
				if (troopObject != null)
				{
					Vector3 position = Main.instance.quarterMapSubController.GetGroundPosition(bgGuildBuildersHut.compBgObject.centerPoint);
					troopObject.compTroopObject.transform.position = position;
				}
			}
		}


		/// <summary>
		/// Either creates one builder per hut and counts busy objects, or, with
		/// isCreateBuildersForAllBuildersHut false, creates one builder from the hut list for each
		/// busy object in dictionary order, which needs at least as many huts as busy objects.
		/// </summary>
		public void RefreshBuilders(bool isCreateBuildersForAllBuildersHut = true)
		{
			if (isCreateBuildersForAllBuildersHut)
			{
				if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
				{
					for (int i = 0; i < _cachedBgGuildBuildersHuts.Count; i++)
					{
						AddGuildBuilder(_cachedBgGuildBuildersHuts[i]);
					}
				}
				else {
					for (int i = 0; i < _cachedBgBuildersHuts.Count; i++)
					{
						AddBuilder(_cachedBgBuildersHuts[i]);
					}
				}
			}			

			int workingBuildersCount = 0;
			int hadesBgCount = 0;

			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				BgObject bgObject = pair.Value;

				bool isBeingUpgradeOrRemove = false;

				// In attack and training only upgrades keep a builder busy and external objects
				// are skipped; other modes also count removal and repair.
				if (Main.instance.gameMode == Main.GameModeType.ATTACK
					|| Main.instance.gameMode == Main.GameModeType.TRAINING)
				{
					if (bgObject is BgExternalObject)
					{
						continue;
					}
					else if (bgObject is IBgUpgradable && ((IBgUpgradable)bgObject).isBeingUpgraded)
					{
						isBeingUpgradeOrRemove = true;
					}
				}
				else
				{
					if (bgObject is IBgRemovable && (bgObject as IBgRemovable).isBeingRemove)
					{
						isBeingUpgradeOrRemove = true;
					}
					else if (bgObject is IBgUpgradable && (bgObject as IBgUpgradable).isBeingUpgraded)
					{
						isBeingUpgradeOrRemove = true;
					}
					else if (bgObject is IBgRepairable && (bgObject as IBgRepairable).isBeingRepaired)
					{
						isBeingUpgradeOrRemove = true;
					}
				}

				if (isBeingUpgradeOrRemove)
				{
					if (isCreateBuildersForAllBuildersHut == false)
					{						
						if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
						{
							AddGuildBuilder(_cachedBgGuildBuildersHuts[hadesBgCount]);
						}
						else
						{
							AddBuilder(_cachedBgBuildersHuts[hadesBgCount]);
						}
						
						hadesBgCount++;
					}		

					this.playerData.troopData.WorkBuilder(bgObject, true);
					workingBuildersCount++;
				}
			}			

			// Free builders are all huts of the mode minus busy objects.
			this.totalFreeBuilders = totalBuilders - workingBuildersCount;
		}

		public void AddBuilder(BgBuildersHut bgBuildersHut)
		{
			this.playerData.troopData.CreateNewBuilderObject(bgBuildersHut);
			this.totalFreeBuilders += 1;
		}

		public void AddGuildBuilder(BgGuildBuildersHut bgGuildBuildersHut)
		{
			this.playerData.troopData.CreateNewBuilderObject(bgGuildBuildersHut);
			this.totalFreeBuilders += 1;
		}

		/// <summary>
		/// Removing an object whose upgradeTime is 0 takes no builder. The count is clamped to 0
		/// through totalBuilders.
		/// </summary>
		public void WorkBuilder(BgObject targetBgObject, bool isRemove = false)
		{
			if (isRemove && targetBgObject.bgProductTable.upgradeTime == 0)
			{
				return;
			}

			this.playerData.troopData.WorkBuilder(targetBgObject, false);
			this.totalFreeBuilders -= 1;
			this.totalFreeBuilders = Mathf.Clamp(this.totalFreeBuilders, 0, this.totalBuilders);
		}

		/// <summary>
		/// Mirror of WorkBuilder; an open builder popup is also dismissed.
		/// </summary>
		public void FreeBuilder(BgObject targetBgObject, bool isRemove = false)
		{
			if (isRemove && targetBgObject.bgProductTable.upgradeTime == 0)
			{
				return;
			}

			this.playerData.troopData.FreeBuilder(targetBgObject);
			this.totalFreeBuilders += 1;
			this.totalFreeBuilders = Mathf.Clamp(this.totalFreeBuilders, 0, this.totalBuilders);

			if (PopupManager.instance.IsPopupActive() && PopupManager.instance.curPopup.GetComponent<BuilderPopup>() != null)
			{
				PopupManager.instance.Dequeue();
			}
		}

		#endregion

		public bool IsBuilderFree(BgProductTable bgProductTable)
		{			
			// Objects needing no builder pass regardless of how many are free.
			return bgProductTable.bgResourceTable.requiredBuilders == 0 || this.totalFreeBuilders > 0;
		}

		#region BgProductTable

		/// <summary>
		/// Next level is level + 1, except -1 which goes to 1. Returns null when the type has no
		/// table at that level.
		/// </summary>
		public BgProductTable GetNextUpgradeBgProductTable(BgProductTable bgProductTable)
		{
			int nextLevel = bgProductTable.level + 1;
			if (bgProductTable.level == -1)
			{
				nextLevel = 1;
			}

			List<BgProductTable> bgProductTableListList = BgTable.instance.bgProductTablesForSearch[bgProductTable.bgType];

			for (int i = 0; i < bgProductTableListList.Count; i++)
			{
				if (bgProductTableListList[i].level == nextLevel)
				{
					return bgProductTableListList[i];
				}
			}

			return null;
		}

		#endregion

		/// <summary>
		/// Indexes the count tables by town hall level and the count array by the type's enum
		/// value.
		/// </summary>
		public int GetBgObjectMaxCount(BgType bgType)
		{
			BgCountTable bgCountTable = BgTable.instance.bgCountTables[GetTownHallLevel()];
			return bgCountTable.bgCount[(int)bgType];
		}

		/// <summary>
		/// Extra count the next town hall level allows, or 0. Example: limit 3 now and 5 at the
		/// next level returns 2. Needs a count table for level + 1.
		/// </summary>
		public int GetIncreasedBgObjectMaxCount(BgType bgType)
		{
			int townHallLevel = GetTownHallLevel();

			BgCountTable bgCountTableOld = BgTable.instance.bgCountTables[townHallLevel];
			BgCountTable bgCountTableNew = BgTable.instance.bgCountTables[townHallLevel + 1];

			if (bgCountTableNew.bgCount[(int)bgType] > bgCountTableOld.bgCount[(int)bgType])
			{
				return bgCountTableNew.bgCount[(int)bgType] - bgCountTableOld.bgCount[(int)bgType];
			}
			return 0;
		}

		/// <summary>
		/// First count table, in dictionary order, above the current town hall level whose limit
		/// for the type exceeds the current one; -1 when none does.
		/// </summary>
		public int GetNextTownhallLevelWithIncreasedMaxBgCount(BgType bgType)
		{
			int nextLevel = -1;
			int curTownHallLevel = GetTownHallLevel();
			int curBgTypeMaxCount = GetBgObjectMaxCount(bgType);
			foreach (KeyValuePair<int, BgCountTable> pair in BgTable.instance.bgCountTables)
			{
				BgCountTable bgCountTable = pair.Value;
				if (bgCountTable.townhallLevel <= curTownHallLevel)
					continue;
				int bgTypeMaxCount = bgCountTable.bgCount[(int)bgType];
				if (bgTypeMaxCount > curBgTypeMaxCount)
				{
					nextLevel = bgCountTable.townhallLevel;
					break;
				}
			}
			return nextLevel;
		}

		/// <summary>
		/// Levels run from 1 to the number of unlock tables; anything outside returns false before
		/// indexing.
		/// </summary>
		public bool IsTroopTypeAvailableForTraining(int barrackLevel, TroopType troopType)
		{
			if (barrackLevel > BgTable.instance.bgBarrackUnlockTables.Count || barrackLevel < 1)
				return false;

			BgBarrackUnlockTable bgBarrackUnlockTable = BgTable.instance.bgBarrackUnlockTables[barrackLevel];
			if (bgBarrackUnlockTable != null && bgBarrackUnlockTable.troopUnlockInfo.ContainsKey(troopType))
			{
				return bgBarrackUnlockTable.troopUnlockInfo[troopType];
			}

			return false;
		}

		#region Upgrade

		/// <summary>
		/// Only in build and guild modes: for each type index other than the listed ones, the
		/// lowest-level idle object's component refreshes its upgrade sign, which assumes that
		/// component implements ICompBgUpgradable.
		/// </summary>
		public void RefreshUpgradableSign()
		{
			if (Main.instance.gameMode != Main.GameModeType.BUILD
				&& Main.instance.gameMode != Main.GameModeType.GUILD
				&& Main.instance.gameMode != Main.GameModeType.GUILD_FORT)
			{
				return;
			}

			for (int bgTypeIndex = 0; bgTypeIndex < 100; bgTypeIndex++)
			{
				if (bgTypeIndex == 13 || bgTypeIndex == 30 || bgTypeIndex == 64 || bgTypeIndex == 63
					|| bgTypeIndex == 62 || bgTypeIndex == 61 || bgTypeIndex == 65)
				{
					continue;
				}

				BgObject lowestBgObject = GetBgObjectsLowestLevelByBgType((BgType)bgTypeIndex);
				if (lowestBgObject != null && lowestBgObject.compBgObject != null)
				{
					(lowestBgObject.compBgObject as ICompBgUpgradable).CheckBgUpgradableSign();
				}
			}
		}

		/// <summary>
		/// Checks in order: next level table, town hall level, free builders, then cost. With
		/// isUpgradeOnly, current gold, nectar and gems must cover discounted prices and guild
		/// stars the star price. Otherwise guild modes compare guild gems with the instant-finish
		/// cost, and other modes need storage capacity for the prices and gems for the
		/// instant-finish cost.
		/// </summary>
		public UpgradeResultType IsUpgradeAllowed(BgObject bgObject, bool isUpgradeOnly = true)
		{
			BgProductTable nextLevelBgProductTable = (bgObject as IBgUpgradable).nextLevelBgProductTable;
			if (nextLevelBgProductTable == null)
			{
				return UpgradeResultType.FAILED;
			}

			int townHallLevel = GetTownHallLevel();
			if (nextLevelBgProductTable.townhallLevel > townHallLevel)
			{
				return UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL;
			}

			if (totalFreeBuilders <= 0)
			{
				return UpgradeResultType.INSUFFICIENT_BUILDERS;
			}

			EventManager.appliedEventInfo discountEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGUPGRADE, false, nextLevelBgProductTable.bgType.ToString(), 1);

			if (isUpgradeOnly)
			{
				if (totalGold < EventManager.instance.CalcDiscountedValue(nextLevelBgProductTable.priceGold, discountEvent.rate))
				{
					return UpgradeResultType.INSUFFICIENT_RESOURCE;
				}

				if (totalNectar < EventManager.instance.CalcDiscountedValue(nextLevelBgProductTable.priceNectar, discountEvent.rate))
				{
					return UpgradeResultType.INSUFFICIENT_RESOURCE;
				}

				if (playerData.basicData.gem < EventManager.instance.CalcDiscountedValue(nextLevelBgProductTable.priceGem, discountEvent.rate))
				{
					return UpgradeResultType.INSUFFICIENT_RESOURCE;
				}

				if (playerData.guildData.guildStar < nextLevelBgProductTable.priceStar)
				{
					return UpgradeResultType.INSUFFICIENT_RESOURCE;
				}
			}
			else if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
			{
				if (playerData.guildData.guildGem < GetUpgradeAndFinishCost(bgObject))
				{
					return UpgradeResultType.INSUFFICIENT_RESOURCE;
				}
			}
			else
			{
				if (playerData.bgData.totalGoldCapacity < EventManager.instance.CalcDiscountedValue(nextLevelBgProductTable.priceGold, discountEvent.rate))
				{
					return UpgradeResultType.INSUFFICIENT_RESOURCE;
				}

				if (playerData.bgData.totalNectarCapacity < EventManager.instance.CalcDiscountedValue(nextLevelBgProductTable.priceNectar, discountEvent.rate))
				{
					return UpgradeResultType.INSUFFICIENT_RESOURCE;
				}

				if (playerData.basicData.gem < GetUpgradeAndFinishCost(bgObject))
				{
					return UpgradeResultType.INSUFFICIENT_RESOURCE;
				}
			}

			return UpgradeResultType.SUCCESS;
		}

		public void ProcessTownHallUgradeComplete()
		{
			NguiController.instance.buildHud.GetComponent<BuildHud>().CheckAvailableBgCount();
		}

		/// <summary>
		/// Already rebuilt, then rebuilding, then nectar for the rebuild troop's training cost,
		/// checked in that order.
		/// </summary>
		public RebuildResultType IsRebuildAllowed(BgObject bgObject)
		{
			IBgRebuildable bgRebuildable = bgObject as IBgRebuildable;

			if (bgRebuildable.isRebuilt)
			{
				return RebuildResultType.ALREADY_REBUILT;
			}

			if (bgRebuildable.isRebuilding)
			{
				return RebuildResultType.REBUILD_IN_PROGRESS;
			}

			if (totalNectar < bgRebuildable.GetTroopProductTableForRebuild().trainNectar)
			{
				return RebuildResultType.INSUFFICIENT_RESOURCE;
			}

			return RebuildResultType.SUCCESS;
		}

		/// <summary>
		/// Builders first, then repaired, in progress, missing next table, gold and nectar, in that
		/// order.
		/// </summary>
		public RepairResultType IsRepairAllowed(BgObject bgObject)
		{
			IBgRepairable bgRepairable = bgObject as IBgRepairable;

			if (!IsBuilderFree(bgObject.bgProductTable))
			{
				return RepairResultType.INSUFFICIENT_BUILDERS;
			}

			if (bgRepairable.isRepaired)
			{
				return RepairResultType.ALREADY_REPAIRED;
			}

			if (bgRepairable.isBeingRepaired)
			{
				return RepairResultType.REPAIR_IN_PROGRESS;
			}

			if (bgRepairable.nextRepairableBgProductTable == null)
			{
				return RepairResultType.DATA_NOT_AVAILABLE;
			}

			if (totalGold < bgRepairable.nextRepairableBgProductTable.priceGold)
			{
				return RepairResultType.INSUFFICIENT_RESOURCE;
			}

			if (totalNectar < bgRepairable.nextRepairableBgProductTable.priceNectar)
			{
				return RepairResultType.INSUFFICIENT_RESOURCE;
			}

			return RepairResultType.SUCCESS;
		}

		public bool IsTownhallLevel(int townhallLevel)
		{
			return false;
		}

		/// <summary>
		/// A single aether storage at level 0 does not count as existing.
		/// </summary>
		public bool IsExistAetherStorage()
		{
			if (_cachedBgAetherStorages == null)
			{
				return false;
			}

			if (_cachedBgAetherStorages.Count == 1 && _cachedBgAetherStorages[0].bgProductTable.level == 0)
			{
				return false;
			}

			return _cachedBgAetherStorages.Count > 0;
		}

		public int GetTotalTroopHousingSpaceInAllBarracks()
		{
			int totalHousingSpace = 0;
			for (int i = 0; i < _cachedBgBarracks.Count; i++)
			{
				totalHousingSpace += _cachedBgBarracks[i].GetTotalTroopHousingSpace();
			}
			return totalHousingSpace;
		}

		/// <summary>
		/// Assigns the hero object and clears the stored hero id on the matching temple.
		/// </summary>
		public void ChangeHeroInTemple(BgHeroTemple bgHeroTemple, HeroObject targetHeroObject)
		{
			for (int i = 0; i < _cachedBgHeroTemple.Count; i++)
			{
				if (_cachedBgHeroTemple[i].id == bgHeroTemple.id)
				{
					_cachedBgHeroTemple[i].currentHero = targetHeroObject;
					_cachedBgHeroTemple[i].currentHeroId = string.Empty;
				}
			}
		}

		public bool isHeroInTemple(string heroObjectId)
		{
			for (int i = 0; i < _cachedBgHeroTemple.Count; i++)
			{
				if (_cachedBgHeroTemple[i].currentHeroId == heroObjectId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Temples whose hero id is not in heroList.
		/// </summary>
		public List<BgHeroTemple> GetBgHeroTempleList(List<string> heroList)
		{
			List<BgHeroTemple> emptyTempleList = new List<BgHeroTemple>();

			for (int i = 0; i < _cachedBgHeroTemple.Count; i++)
			{
				bool isHeroAssigned = false;
				for (int k = 0; k < heroList.Count; k++)
				{
					if (_cachedBgHeroTemple[i] != null && _cachedBgHeroTemple[i].currentHeroId == heroList[k])
					{
						isHeroAssigned = true;
						break;
					}
				}

				if (!isHeroAssigned)
				{
					emptyTempleList.Add(_cachedBgHeroTemple[i]);
				}
			}

			return emptyTempleList;
		}

		/// <summary>
		/// Price of the first nonzero currency, in the order gold, nectar, star, gem. Level 0
		/// objects get no discount; -1 when the object cannot be upgraded.
		/// </summary>
		public int GetDiscountedUpgradePrice(BgObject bgObject)
		{
			if (!(bgObject is IBgUpgradable) || (bgObject as IBgUpgradable).nextLevelBgProductTable == null)
			{
				return -1;
			}

			BgProductTable nextLevelBgProductTable = (bgObject as IBgUpgradable).nextLevelBgProductTable;
			int originalPrice = GetOriginalPrice(nextLevelBgProductTable);

			if (bgObject.bgProductTable.level == 0)
			{
				return originalPrice;
			}

			EventManager.appliedEventInfo discountEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGUPGRADE, false, nextLevelBgProductTable.bgType.ToString(), 1);
			return EventManager.instance.CalcDiscountedValue(originalPrice, discountEvent.rate);
		}

		private int GetOriginalPrice(BgProductTable productTable)
		{
			if (productTable.priceGold > 0)
			{
				return productTable.priceGold;
			}

			if (productTable.priceNectar > 0)
			{
				return productTable.priceNectar;
			}

			if (productTable.priceStar > 0)
			{
				return productTable.priceStar;
			}

			if (productTable.priceGem > 0)
			{
				return productTable.priceGem;
			}

			return 0;
		}

		/// <summary>
		/// Gems to buy the upgrade and finish it at once: the discounted price converted to gems in
		/// its currency plus upgrade time in gems, with the instant-complete discount applied only
		/// to the time part. -1 for level 0, objects that cannot be upgraded, or a nonpositive
		/// price.
		/// </summary>
		public int GetUpgradeAndFinishCost(BgObject bgObject)
		{
			if (bgObject.bgProductTable.level == 0 || !(bgObject is IBgUpgradable) || (bgObject as IBgUpgradable).nextLevelBgProductTable == null)
			{
				return -1;
			}

			BgProductTable nextLevelBgProductTable = (bgObject as IBgUpgradable).nextLevelBgProductTable;
			int discountedPrice = GetDiscountedUpgradePrice(bgObject);

			if (discountedPrice > 0)
			{
				int resourceGem = 0;

				if (nextLevelBgProductTable.priceGold > 0)
				{
					resourceGem = Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(discountedPrice, NguiController.CostType.GOLD);
				}
				else if (nextLevelBgProductTable.priceNectar > 0)
				{
					resourceGem = Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(discountedPrice, NguiController.CostType.NECTAR);
				}
				else if (nextLevelBgProductTable.priceStar > 0)
				{
					resourceGem = Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(discountedPrice, NguiController.CostType.STAR);
				}
				else if (nextLevelBgProductTable.priceGem > 0)
				{
					resourceGem = discountedPrice;
				}

				int timeGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(nextLevelBgProductTable.upgradeTime);
				EventManager.appliedEventInfo instantCompleteEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, nextLevelBgProductTable.bgType.ToString(), 1);
				int discountedTimeGem = EventManager.instance.CalcDiscountedValue(timeGem, instantCompleteEvent.rate);

				return resourceGem + discountedTimeGem;
			}

			return -1;
		}

		/// <summary>
		/// Sums discounted prices over all objects but takes the time, type and fallback currency
		/// from the first object's next level, multiplying the time gems by the list length. The
		/// list must be non-empty.
		/// </summary>
		public int GetUpgradeAndFinishCost(NguiController.CostType costType, List<BgObject> bgObjectList)
		{
			BgProductTable nextLevelBgProductTable = (bgObjectList[0] as IBgUpgradable).nextLevelBgProductTable;

			int totalDiscountedPrice = 0;
			for (int i = 0; i < bgObjectList.Count; i++)
			{
				totalDiscountedPrice += GetDiscountedUpgradePrice(bgObjectList[i]);
			}

			if (totalDiscountedPrice > 0)
			{
				int resourceGem = 0;

				if (costType == NguiController.CostType.GOLD || costType == NguiController.CostType.NECTAR)
				{
					resourceGem = Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(totalDiscountedPrice, costType);
				}
				else if (nextLevelBgProductTable.priceStar > 0)
				{
					resourceGem = Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(totalDiscountedPrice, NguiController.CostType.STAR);
				}
				else if (nextLevelBgProductTable.priceGem > 0)
				{
					resourceGem = totalDiscountedPrice;
				}

				int timeGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(nextLevelBgProductTable.upgradeTime) * bgObjectList.Count;
				EventManager.appliedEventInfo instantCompleteEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, nextLevelBgProductTable.bgType.ToString(), 1);
				int discountedTimeGem = EventManager.instance.CalcDiscountedValue(timeGem, instantCompleteEvent.rate);

				return resourceGem + discountedTimeGem;
			}

			return -1;
		}

		#endregion

		/// <summary>
		/// Returns the stored amount and resets it, so each overflow is handed out once.
		/// </summary>
		public long GetOverflowedNectar()
		{
			long nectar = overflowedNectar;
			overflowedNectar = 0L;
			return nectar;
		}

		public long GetOverflowedAether()
		{
			long aether = overflowedAether;
			overflowedAether = 0L;
			return aether;
		}

		#region Hide & Show

		/// <summary>
		/// Hides every hideable object and updates the deploy area once at the end instead of per
		/// object.
		/// </summary>
		public List<BgObject> HideBgObjectAll()
		{
			List<BgObject> hiddenBgObjects = new List<BgObject>();
			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				if (HideBgObject(pair.Value))
				{
					hiddenBgObjects.Add(pair.Value);
				}
			}

			UpdateCanDeployArea(true);
			return hiddenBgObjects;
		}

		public void SetBgObjectsAreaTileToNull()
		{
			ClearTile();
		}

		/// <summary>
		/// Shows each listed object at its saved coordinate, skipping those that cannot be placed,
		/// then updates the deploy area once.
		/// </summary>
		public List<BgObject> ShowBgObject(List<RenriVo.Controller.MainController.BgObjectTileCoordData> list)
		{
			List<BgObject> shownBgObjects = new List<BgObject>();
			for (int i = 0; i < list.Count; i++)
			{
				RenriVo.Controller.MainController.BgObjectTileCoordData tileCoordData = list[i];
				BgObject shownBgObject = ShowBgObject(tileCoordData.uid.ToString(), list[i].tileCoord, false);
				if (shownBgObject != null)
				{
					shownBgObjects.Add(shownBgObject);
				}
			}

			UpdateCanDeployArea(true);
			return shownBgObjects;
		}

		/// <summary>
		/// Null when the id is unknown or the object cannot be hidden.
		/// </summary>
		public BgObject HideBgObject(string uId, bool updateDeployArea)
		{
			BgObject bgObject = _bgObjects.GetObject(uId) as BgObject;
			if (bgObject == null)
			{
				return null;
			}

			if (HideBgObject(bgObject, updateDeployArea))
			{
				return bgObject;
			}

			return null;
		}

		public bool HideBgObject(BgObject bg, bool updateDeployArea)
		{
			if (bg == null)
			{
				return false;
			}

			if (HideBgObject(bg))
			{
				if (updateDeployArea)
				{
					UpdateCanDeployArea(true);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only tile objects other than obstacles and tombs are hidden, and a guild hall at level
		/// -1 stays. The object must have a component, since its active flag is read; only an
		/// active one is hidden.
		/// </summary>
		private bool HideBgObject(BgObject bg)
		{
			if (bg != null && bg is BgTileObject && !(bg is BgObstacle) && !(bg is BgTomb))
			{
				if (bg.bgType == BgType.GUILDHALL && bg.bgProductTable.level == -1)
				{
					return false;
				}

				if (bg.compBgObject.gameObject.activeSelf)
				{
					(bg as BgTileObject).Hide();

					if (bg is BgGuildHall)
					{
						(bg as BgGuildHall).compBgGuildHall.RemoveGuildHallMark();
					}
					return true;
				}
			}

			return false;
		}

		public BgObject ShowBgObject(string uId, IntVector2 pos, bool updateDeployArea)
		{
			BgObject bgObject = _bgObjects.GetObject(uId) as BgObject;
			if (ShowBgObject(bgObject, pos, updateDeployArea))
			{
				return bgObject;
			}

			return null;
		}

		/// <summary>
		/// Shown only if the footprint at pos is empty or already its own, checked with
		/// CheckAvailableTile; a guild hall also gets its mark created.
		/// </summary>
		public bool ShowBgObject(BgObject bg, IntVector2 pos, bool updateDeployArea)
		{
			if (bg != null && bg is BgTileObject && !(bg is BgObstacle) && !(bg is BgTomb))
			{
				if (CheckAvailableTile(pos.x, pos.y, bg.bgResourceTable.tileSize, bg.bgResourceTable.tileSize, bg as BgTileObject))
				{
					(bg as BgTileObject).Show(pos, true);

					if (updateDeployArea)
					{
						UpdateCanDeployArea(true);
					}

					if (bg is BgGuildHall)
					{
						(bg as BgGuildHall).compBgGuildHall.CreateGuildHallMark();
					}
					return true;
				}
				return false;
			}

			return false;
		}

		/// <summary>
		/// First tile object of the type whose scene object is inactive. Every object's component
		/// is read, so each must have one.
		/// </summary>
		public BgObject FindHiddenBgObjectByBgType(BgType bgType)
		{
			foreach (KeyValuePair<string, BgObject> pair in _bgObjects)
			{
				if (!pair.Value.compBgObject.gameObject.activeSelf)
				{
					if (pair.Value.bgType == bgType)
					{
						if (pair.Value is BgTileObject)
						{
							return pair.Value;
						}
					}
				}
			}

			return null;
		}

		#endregion

		/// <summary>
		/// Hero altar's produceInMs, or 0 without an altar or table.
		/// </summary>
		public long GetNormalSummonRechargeTimeFromTable()
		{
			if (cachedBgHeroAltar != null)
			{
				BgProductTable heroAltarProductTable = cachedBgHeroAltar.bgProductTable;
				if (heroAltarProductTable != null)
				{
					return heroAltarProductTable.produceInMs;
				}
				return 0L;
			}

			return 0L;
		}

		/// <summary>
		/// Walks backwards so deleting the current entry does not shift those still to visit. Each
		/// completed obstacle is logged to the server when it is on the player's own base, counted
		/// for achievements, gives experience and its reward, then is deleted.
		/// </summary>
		public void RefreshCompletedObstacle()
		{
			List<BgObject> obstacles = this.GetBgObjectsByType<BgObstacle>();
			for (int i = obstacles.Count - 1; i >= 0; i--)
			{
				BgObstacle obstacle = obstacles[i] as BgObstacle;
				if (obstacle.isComplete)
				{
					if (obstacle.bgData.playerData.isMine)
					{
						NetworkManager.instance.RequestBuildingActionLog(obstacles[i], ActionLogType.BUILDING_OBSTACLE_REMOVE_COMPLETE, null, null, BoostingCouponType.NONE);
					}

					Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("remove_obstacle", 1);
					playerData.basicData.AddPlayerExp(obstacles[i].bgProductTable.gainExp);

					switch (obstacle.rewardType)
					{
						case RemoveRewardType.GEM:
							Main.instance.myPlayerDataManager.playerData.basicData.AddGems(obstacle.reward);
							break;
						case RemoveRewardType.GOLD:
							int remainingGold;
							Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(obstacle.reward, out remainingGold);
							break;
						case RemoveRewardType.NECTAR:
							int remainingNectar;
							Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(obstacle.reward, out remainingNectar);
							break;
					}

					DeleteBgObject(obstacles[i]);
				}
			}
		}

		/// <summary>
		/// Null is not an obstacle; only the listed types are.
		/// </summary>
		public bool IsObstacle(BgProductTable table)
		{
			if (table == null)
			{
				return false;
			}

			if (table.bgType == BgType.ADOBSTACLE
				|| table.bgType == BgType.EVENTOBSTACLE
				|| table.bgType == BgType.CHUSEOK
				|| table.bgType == BgType.TREE
				|| table.bgType == BgType.MISSIONROCK
				|| table.bgType == BgType.MISSIONTREE
				|| table.bgType == BgType.ROCK)
			{
				return true;
			}

			return false;
		}
	}
}
