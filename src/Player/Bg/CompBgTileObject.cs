/*
 * Sets up the model, floor and path-finder cells of a grid tile object when Init runs. Init
 * creates or reuses the model (resourceGo), places it according to the current game mode, may
 * spawn a floor prefab, and ends by asking the tile object to register its path at its current
 * coordinate. AddPathNodes turns tile coordinates into cells of the path finder's finer grid and
 * collects them in _pathNodes. The penalty and walkable methods send that same list back to the
 * path finder with GetPenalty(). Init must run first, because it sets bgTileObject and empties
 * _pathNodes.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.AssistantSystem.JTransform;

using Player.Bg.Interface;
using Player.Common.Interface;

namespace Player.Bg
{
	public abstract class CompBgTileObject : CompBgObject
	{
		/// <summary>
		/// Typed view of the object passed to Init, cleared again in OnDestroy.
		/// </summary>
		public BgTileObject bgTileObject { get; private set; }
		protected GameObject _floorGo = null;
		/// <summary>
		/// Prefabs are loaded the first time a floor is needed, and later Init calls on this
		/// component reuse them.
		/// </summary>
		private GameObject _missionFloorPrefab = null;
		private GameObject _floorPrefab = null;

		/// <summary>
		/// Path-finder cells covered by this tile's inner footprint; AddPathNodes adds to the list
		/// and UpdateAllPenalties, InitAllStates and UpdateAllWakables send the whole list again.
		/// </summary>
		protected List<AStarPathFinder.Point2> _pathNodes = new List<AStarPathFinder.Point2>();

		public override void Init(BgObject bgObject)
		{
			bgTileObject = bgObject as BgTileObject;

			base.Init(bgObject);

			// With no model yet, a dummy object gets an empty GameObject with the resource name;
			// otherwise the table's prefab is instantiated, and a missing prefab ends Init before
			// placement, floor and path registration.
			if(resourceGo == null) {
				if(bgObject.isDummy() == true) {
					resourceGo = new GameObject();
					resourceGo.name = _bgResourceTable.resourceName;
				}
				else {
					GameObject resourcePrefab = ResourceManager.instance.LoadResource<GameObject>(_bgResourceTable.resourcePrefabFullPath);

					if(resourcePrefab == null) {
						return;
					}

					resourceGo = (GameObject)GameObject.Instantiate(resourcePrefab);
					resourceGo.name = _bgResourceTable.resourceName;
				}
			}
			else {
				// The model already exists, so this is a repeat Init; destructible and garrison
				// variants show the model again and remove wreckage or garrison marks left from
				// its earlier use.
				if(this is ICompBgDestructible) {
					(this as ICompBgDestructible).ShowResource();
					(this as ICompBgDestructible).RemoveWreckage();
				}

				if(this is ICompBgGarrison) {
					(this as ICompBgGarrison).RemoveGarrisonMark();
				}
			}

			// In build, edit, visit, guild and test modes the model hangs under a Center child at
			// the footprint's middle, so scaling Center pivots around the middle; e.g. tileSize 3
			// gives Center at (1.5, 0, -1.5) and the model at (-1.5, 0, 1.5) inside it, which nets
			// to the bgGo origin.
			switch(Main.instance.gameMode) {
				case Main.GameModeType.BUILD:
				case Main.GameModeType.EDIT:
				case Main.GameModeType.EDIT_GUILD:
				case Main.GameModeType.VISIT:
				case Main.GameModeType.GUILD:
				case Main.GameModeType.GUILD_FORT:
				case Main.GameModeType.TEST:
					float offsetSize = bgObject.bgResourceTable.tileSize * 0.5f;
					Transform centerTrans = _bgObject.bgGo.transform.FindChild("Center");
					if(centerTrans == null) {
						// A new Center gets a 0.5 s, non-looping bounce scale curve that starts
						// disabled, so it stays idle until it is enabled.
						centerGo = new GameObject("Center");

						JTransform_ScaleCurve jTransform_ScaleCurve = centerGo.AddComponent<JTransform_ScaleCurve>();

						jTransform_ScaleCurve.scaleCurve = JCurve.GetCurve("BounceScaleA");
						jTransform_ScaleCurve.tweenTime = 0.5f;
						jTransform_ScaleCurve.applyScaleMask = new Vector3(1f, 1f, 1f);
						jTransform_ScaleCurve.loop = false;
						jTransform_ScaleCurve.enabled = false;
					}
					else {
						centerGo = centerTrans.gameObject;
					}
					centerGo.transform.parent = _bgObject.bgGo.transform;
					centerGo.transform.localPosition = new Vector3(offsetSize, 0f, -offsetSize);

					resourceGo.transform.parent = centerGo.transform;
					resourceGo.transform.localPosition = new Vector3(-offsetSize, 0f, offsetSize);
					resourceGo.transform.localRotation = Quaternion.identity;
					break;
				case Main.GameModeType.ATTACK:
				case Main.GameModeType.ATTACK_MISSION:
				case Main.GameModeType.TRAINING:
				case Main.GameModeType.DEFENSE:
				case Main.GameModeType.DEFENSE_MISSION:
				case Main.GameModeType.REPLAY:
				case Main.GameModeType.GUILD_ATTACK:
				case Main.GameModeType.HADES_MISSION:
					// Combat and replay modes attach the model straight to bgGo at its origin,
					// with no Center pivot.
					resourceGo.transform.parent = _bgObject.bgGo.transform;
					resourceGo.transform.localPosition = Vector3.zero;
					resourceGo.transform.localRotation = Quaternion.identity;

					// Real destructible objects get an Animation with four directional shake
					// clips, taken from sets indexed by tileSize - 1 (tileSize 2 uses element 1);
					// an existing Animation only has autoplay switched off.
					if(bgObject.isDummy() == false && _bgObject is IDestructible) {
						if(resourceGo.GetComponent<Animation>() == null) {
							Animation resourceAnimation = resourceGo.AddComponent<Animation>();

							resourceAnimation.playAutomatically = false;
							resourceAnimation.AddClip(ResourceManager.instance.shakeFromEastSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromEast");
							resourceAnimation.AddClip(ResourceManager.instance.shakeFromWestSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromWest");
							resourceAnimation.AddClip(ResourceManager.instance.shakeFromSouthSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromSouth");
							resourceAnimation.AddClip(ResourceManager.instance.shakeFromNorthSet[_bgObject.bgResourceTable.tileSize - 1], "shakeFromNorth");
						}
						else {
							resourceGo.GetComponent<Animation>().playAutomatically = false;
						}
					}
					break;
			}

			// Dummies have no model children, so the HP and UI anchors fall back to this
			// component's transform; otherwise they are found by child name and are null if that
			// child is absent.
			if(bgObject.isDummy() == true) {
				_transHpPos = transform;
				_transOneClickPos = transform;
			}
			else {
				_transHpPos = resourceGo.transform.FindChild("hpposition");
				_transOneClickPos = resourceGo.transform.FindChild("uiposition");
			}

			// The floor from an earlier Init is destroyed, so each Init leaves at most one floor.
			if(_floorGo) {
				GameObject.Destroy(_floorGo);
				_floorGo = null;
			}

			GameQualityTable.GameQuailityRecord gameQuailityRecord = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			// Floors appear only when the quality setting allows them: ATTACK_MISSION uses
			// missionFloorType, HADES_MISSION gets no floor, and every other mode uses floorType;
			// an empty type means no floor.
			if(gameQuailityRecord.floor == true) {
				if(Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION) {
					if(string.IsNullOrEmpty(_bgResourceTable.missionFloorType) == false) {
						if(_missionFloorPrefab == null) {
							_missionFloorPrefab = ResourceManager.instance.LoadResource<GameObject>(BgTable.instance.bgFloorResourceTables[_bgResourceTable.missionFloorType].resourcePrefabFullPath);
						}
						_floorGo = (GameObject)GameObject.Instantiate(_missionFloorPrefab);
					}
				}
				else if(Main.instance.gameMode != Main.GameModeType.HADES_MISSION){
					if(string.IsNullOrEmpty(_bgResourceTable.floorType) == false) {
						if(_floorPrefab == null) {
							_floorPrefab = ResourceManager.instance.LoadResource<GameObject>(BgTable.instance.bgFloorResourceTables[_bgResourceTable.floorType].resourcePrefabFullPath);
						}
						if(_floorGo == null) {
							_floorGo = (GameObject)GameObject.Instantiate(_floorPrefab);
						}
					}
				}

				// The floor sits at the bgGo origin, beside the model or Center rather than under
				// it.
				if(_floorGo != null) {
					_floorGo.transform.parent = _bgObject.bgGo.transform;
					_floorGo.transform.localPosition = Vector3.zero;
					_floorGo.transform.localRotation = Quaternion.identity;
				}
			}

			// Objects that are already destroyed start with their model hidden.
			if(bgObject is IDestructible && (bgObject as IDestructible).progressHP <= 0f) {
				resourceGo.SetActive(false);
			}

			// Emptied before registration so that cells from an earlier Init are not sent again.
			_pathNodes.Clear();

			bgTileObject.RegisterTilePath(bgTileObject.tileCoord);
		}

		/// <summary>
		/// Marks a tile's inner footprint in the path-finder grid and appends those cells to
		/// _pathNodes. Footprints that would reach the map edge are skipped, since x + tileSize
		/// must stay below MAP_WIDTH. For example, tileSize 3, innerTileSize 2 and a grid ratio of
		/// 2 give offset 1 and a 4x4 block of cells starting at tile*2+1.
		/// </summary>
		public void AddPathNodes(int tileCoordX, int tileCoordY, bool walkable)
		{
			if(tileCoordX < 0 || tileCoordX + _bgObject.bgResourceTable.tileSize >= BgData.MAP_WIDTH || tileCoordY < 0 || tileCoordY + _bgObject.bgResourceTable.tileSize >= BgData.MAP_HEIGHT) {
				return;
			}

			// Grid ratio is the number of path-finder cells per map tile on each axis, using
			// integer division.
			int gridRatioX = Main.instance.quarterMapSubController.pathFinder.gridWidth / BgData.MAP_WIDTH;
			int gridRatioY = Main.instance.quarterMapSubController.pathFinder.gridHeight / BgData.MAP_HEIGHT;

			// The offset centres the inner square inside the full tile; it is worked out with
			// gridRatioX and used for both axes.
			int offset = Mathf.RoundToInt((_bgObject.bgResourceTable.tileSize - _bgObject.bgResourceTable.innerTileSize) * 0.5f * gridRatioX);

			int innerWidth = _bgObject.bgResourceTable.innerTileSize * gridRatioX;
			int innerHeight = _bgObject.bgResourceTable.innerTileSize * gridRatioY;

			tileCoordX = tileCoordX * gridRatioX + offset;
			tileCoordY = tileCoordY * gridRatioY + offset;

			{
				int x = 0, y = 0;

				for(int i = 0; i < innerWidth; i++) {
					for(int j = 0; j < innerHeight; j++) {
						x = tileCoordX + i;
						y = tileCoordY + j;

						_pathNodes.Add(new AStarPathFinder.Point2(x, y));
					}
				}
			}

			// The whole list is sent, including cells added by earlier calls, all with the same
			// walkable flag and penalty.
			Main.instance.quarterMapSubController.pathFinder.SetPathNodes(_pathNodes, walkable, GetPenalty());
		}

		/// <summary>
		/// Uses the same bounds check and cell arithmetic as AddPathNodes, starting from the stored
		/// tileCoord, but sets potential-field cells instead and leaves _pathNodes unchanged.
		/// </summary>
		public void AddFlowField()
		{
			if(bgTileObject.tileCoord.x < 0 || bgTileObject.tileCoord.x + _bgObject.bgResourceTable.tileSize >= BgData.MAP_WIDTH || bgTileObject.tileCoord.y < 0 || bgTileObject.tileCoord.y + _bgObject.bgResourceTable.tileSize >= BgData.MAP_HEIGHT) {
				return;
			}

			int gridRatioX = Main.instance.quarterMapSubController.pathFinder.gridWidth / BgData.MAP_WIDTH;
			int gridRatioY = Main.instance.quarterMapSubController.pathFinder.gridHeight / BgData.MAP_HEIGHT;

			int offset = Mathf.RoundToInt((_bgObject.bgResourceTable.tileSize - _bgObject.bgResourceTable.innerTileSize) * 0.5f * gridRatioX);

			int innerWidth = _bgObject.bgResourceTable.innerTileSize * gridRatioX;
			int innerHeight = _bgObject.bgResourceTable.innerTileSize * gridRatioY;

			int tileX = bgTileObject.tileCoord.x * gridRatioX + offset;
			int tileY = bgTileObject.tileCoord.y * gridRatioY + offset;

			{
				int x = 0, y = 0;

				for(int i = 0; i < innerWidth; i++) {
					for(int j = 0; j < innerHeight; j++) {
						x = tileX + i;
						y = tileY + j;

						// The check does not change inside the loop, so outside HADES_MISSION, or
						// for walls, the loop does nothing.
						if(Main.instance.gameMode == Main.GameModeType.HADES_MISSION && bgTileObject.bgType != BgType.WALL) {
							Main.instance.quarterMapSubController.pathFinder.SetPotentialField(new IntVector2(x, y));
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the recorded cells back to walkable, with the current penalty, before forgetting
		/// them; an empty list sends nothing.
		/// </summary>
		public virtual void ClearAllPathNodes()
		{
			if(_pathNodes.Count > 0) {
				InitAllStates(true);
				_pathNodes.Clear();
			}
		}

		/// <summary>
		/// Sends walkable = true along with the fresh penalty, so it also marks every recorded cell
		/// as walkable again.
		/// </summary>
		public virtual void UpdateAllPenalties()
		{
			Main.instance.quarterMapSubController.pathFinder.SetPathNodes(_pathNodes, true, GetPenalty());
		}

		/// <summary>
		/// InitAllStates and UpdateAllWakables behave the same way: they resend every recorded cell
		/// with the given walkable flag and GetPenalty().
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
		/// Default path cost of 1 for every recorded cell; subclasses override this to change it.
		/// </summary>
		public virtual int GetPenalty()
		{
			return 1;
		}

		public bool ContainsPosition(float x, float y)
		{
			// Square of side innerTileSize with its corner at (points[3].x, -points[0].z), so the
			// y argument is compared against negated z.
			Rect innerBgTile = new Rect(points[3].x, -points[0].z, bgTileObject.bgResourceTable.innerTileSize, bgTileObject.bgResourceTable.innerTileSize);
	
			return innerBgTile.Contains(new Vector3(x, y, 0f));
		}

		/// <summary>
		/// Compares pos with _points[8] on each axis: left of it, x is limited to at most
		/// _points[3].x, otherwise to at least _points[2].x; above it in z, z is at least
		/// _points[0].z, otherwise at most _points[1].z.
		/// </summary>
		public Vector3 ClampInnerTile(Vector3 pos)
		{
			Vector3 bgPos = _points[8];
			Vector3 diff = pos - bgPos;

			if(diff.x < 0f) {
				pos.x = System.Math.Min(pos.x, _points[3].x);
			}
			else {
				pos.x = System.Math.Max(pos.x, _points[2].x);
			}

			if(diff.z > 0f) {
				pos.z = System.Math.Max(pos.z, _points[0].z);
			}
			else {
				pos.z = System.Math.Min(pos.z, _points[1].z);
			}

			return pos;
		}

		protected override void OnDestroy()
		{
			if(resourceGo != null) {
				Animation animation = resourceGo.GetComponent<Animation>();

				if(animation != null) {
					// Each clip attached to the model's Animation is destroyed at once.
					foreach(AnimationState animationState in animation) {
						RenriVoUtility.DestroyImmediate(animationState.clip);
					}
				}
			}

			bgTileObject = null;
			_floorGo = null;
			_missionFloorPrefab = null;
			_floorPrefab = null;

			// This only empties the local list and does not reset the path-finder cells;
			// ClearAllPathNodes does that reset.
			_pathNodes.Clear();

			base.OnDestroy();
		}
	}
}
