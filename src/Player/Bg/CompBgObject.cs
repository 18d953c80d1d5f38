/*
 * Base component for a background object. Init stores the object and its tables, Arrange computes
 * nine reference points on its tile, and per-frame updates drive an information UI: either a
 * touch-action button or an info icon. Each frame UpdateMono either lets UpdateInformationUi
 * decide infoUiType (build mode) or forces it to NONE. LateUpdate then keeps activating the UI
 * while the type is set, and tears it down once when it drops back to NONE. The point helpers
 * index `points`, which stays null until CalculatePositions has run, so calling them earlier
 * throws. OnDisable and OnDestroy remove the UI by object id.
 */
using Player.Bg.Interface;
using UnityEngine;

namespace Player.Bg
{
    // Component working on BgObject.
    public abstract class CompBgObject : RenriVo.Base.MonoController
    {
        /// <summary>
        /// Values are used as indexes into the nine-element _points array, so the member order and
        /// count must match it; CENTER is index 8.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public enum PointType
        {
            N,
            S,
            E,
            W,
            NE,
            NW,
            SE,
            SW,
            CENTER
        }

        /// <summary>
        /// Set by UpdateInformationUi and its overrides and read in LateUpdate; NONE means no UI
        /// should be shown.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public enum InfoUiType
        {
            NONE                        = 0, // idle
            TOUCH_ACITON_BUTTON         = 1, // One-Click button
            INFORMATION_ICON            = 2, // Building info display
        }

        protected BgObject _bgObject;
        protected BgProductTable _bgProductTable;
        protected BgResourceTable _bgResourceTable;
        protected PlayerData _playerData;
        protected Transform _transHpPos;
        protected Transform _transOneClickPos;
        /// <summary>
        /// Holds the type from the previous LateUpdate, so DeactivateInformationUi runs only on the
        /// frame the type falls to NONE rather than every idle frame.
        /// </summary>
        private InfoUiType _oldInfoUiType = InfoUiType.NONE;
        protected RenriVo.GUI.Components.TouchActionButton _touchActionButton;
        protected RenriVo.GUI.InformationIcon _informationIcon;

        /// <summary>
        /// Latches true the first time HP is seen at full; nothing here sets it back, so later HP
        /// drops no longer block the UI.
        /// </summary>
        private bool _isMaxHp;
        /// <summary>
        /// Stays null unless Init received an object implementing IBgUpgradable, in which case the
        /// upgrade check in UpdateInformationUi is skipped.
        /// </summary>
        private BgUpgradableObject _cachedBgUpgradableObject;

        public GameObject centerGo { get; protected set; }
        public GameObject resourceGo { get; protected set; }
        
        public BgType bgType
        {
            get { return _bgObject != null ? _bgObject.bgType : BgType.NONE; }
        }
        
        /// <summary>
        /// Falls back to Vector3.zero while _transHpPos is unassigned; nothing in this class
        /// assigns it.
        /// </summary>
        public Vector3 hpPos
        {
            get { return _transHpPos != null ? _transHpPos.position : Vector3.zero; }
        }

        public virtual Vector3 doorPos
        {
            get { return Vector3.zero; }
        }

        public Vector3 touchActionButtonPos
        {
            get { return _transOneClickPos != null ? _transOneClickPos.position : Vector3.zero; }
        }

        public CallbackDelegate OnTouchAction { get; protected set; }

        public InfoUiType infoUiType { get; set; }
        
        public virtual void ActiveTouchActionButton(bool active = true)
        {
            if (_touchActionButton != null) _touchActionButton.Activate(active);
        }

        public virtual void ActiveInformationIcon(bool active = true)
        {
            if (_informationIcon != null) _informationIcon.Activate(active);
        }

        /// <summary>
        /// Clearing infoUiType before invoking the callback means the next LateUpdate sees NONE,
        /// unless an update sets it again, and tears the UI down.
        /// </summary>
        public virtual void RunTouchAction()
        {
            infoUiType = InfoUiType.NONE;

            if (OnTouchAction != null) OnTouchAction();
        }

        /// <summary>
        /// Resets infoUiType and returns true only when in build mode, HP is full for destructible
        /// objects and no upgrade is running. Example: with progressHP at 0.8 it returns false;
        /// once it reaches exactly 1 the latch is set, so a later 0.8 passes.
        /// </summary>
        protected virtual bool UpdateInformationUi()
        {
            infoUiType = InfoUiType.NONE;

            if (RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD) return false;

            if (!_isMaxHp && _bgObject is Player.Common.Interface.IDestructible)
            {
                var destructible = _bgObject as Player.Common.Interface.IDestructible;
                // An exact float comparison, so only a value of exactly 1f counts as full.
                if (destructible.progressHP != 1f) return false;

                _isMaxHp = true;
            }

            if (_cachedBgUpgradableObject != null && _cachedBgUpgradableObject.isBeingUpgraded) return false;
            
            return true;
        }

        /// <summary>
        /// LateUpdate calls this every frame while infoUiType is not NONE and ignores the result,
        /// so overrides run repeatedly.
        /// </summary>
        public virtual bool ActivateInformationUi()
        {
            // If activation of Information UI failed, please write "return false;".
            return true;
        }
        
        /// <summary>
        /// Dropping the button and icon references turns ActiveTouchActionButton and
        /// ActiveInformationIcon into no-ops until they are assigned again.
        /// </summary>
        protected virtual void DeactivateInformationUi()
        {
            RenriVo.GUI.NguiController.instance.DestroyInformationUi(_bgObject.id);
            _touchActionButton   = null;
            _informationIcon     = null;
        }
        
        /// <summary>
        /// Must run before Arrange or any point query. It copies the tables from the given object
        /// and clears any earlier touch callback and UI type.
        /// </summary>
        public virtual void Init(BgObject bgObject)
        {
            _bgObject        = bgObject;
            _playerData      = bgObject.bgData.playerData;
            _bgProductTable  = bgObject.bgProductTable;
            _bgResourceTable = bgObject.bgResourceTable;

            infoUiType = InfoUiType.NONE;
            OnTouchAction = null;

            var upgradableBg = bgObject as IBgUpgradable;
            if (upgradableBg != null)
            {
                _cachedBgUpgradableObject = upgradableBg.cachedBgUpgradableObject;
            }
        }

        public virtual void Arrange()
        {
            // Does nothing before Init, because _bgObject is still null.
            if (_bgObject != null) CalculatePositions();
        }

        /// <summary>
        /// Indexed by PointType. The entries stay zero until CalculatePositions fills all nine and
        /// sets _isDonePointsCalc.
        /// </summary>
        protected Vector3[] _points = new Vector3[9];
        protected bool      _isDonePointsCalc;

        /// <summary>
        /// Returns null until the points are calculated; centerPoint then returns Vector3.zero.
        /// </summary>
        public Vector3[] points { get { return _isDonePointsCalc ? _points : null; } }

        public Vector3 centerPoint { get { return points != null ? points[(int) PointType.CENTER] : Vector3.zero; } }

        public Vector3 GetInnerPosition(PointType pointType)
        {
            return points[(int) pointType];
        }

        /// <summary>
        /// Clamps x between the W and E points and z between the S and N points, and always sets y
        /// to 0. Example: a tile at the origin with tileSize 10 and innerTileSize 8 gives x in [1,
        /// 9] and z in [-9, -1], so (12, 3, 0) becomes (9, 0, -1).
        /// </summary>
        public Vector3 GetInnerPosition(Vector3 pos)
        {
            return new Vector3(
                Mathf.Clamp(pos.x, points[(int) PointType.W].x, points[(int) PointType.E].x), 0,
                Mathf.Clamp(pos.z, points[(int) PointType.S].z, points[(int) PointType.N].z));
        }

        /// <summary>
        /// After clamping, a point on the north or south edge gets a random x along that edge. Any
        /// other point gets a random z across the full span, which keeps a point clamped to the
        /// west or east edge on that edge.
        /// </summary>
        public Vector3 GetRandomInnerPosition(Vector3 pos)
        {
            var innerPos = GetInnerPosition(pos);
            if (innerPos.z == points[(int) PointType.N].z || innerPos.z == points[(int) PointType.S].z)
            {
                innerPos.x = Random.Range(points[(int) PointType.W].x, points[(int) PointType.E].x);
            }
            else
            {
                innerPos.z = Random.Range(points[(int) PointType.S].z, points[(int) PointType.N].z);
            }
            
            return innerPos;
        }

        /// <summary>
        /// Picks a random point inside the inner rectangle, then snaps it to one of four edges.
        /// Integer Random.Range excludes 4, so each of cases 0 to 3 is equally likely and the
        /// result always lies on the border.
        /// </summary>
        public Vector3 GetRandomInnerPosition()
        {
            var pos = new Vector3(
                Random.Range(points[(int) PointType.W].x, points[(int) PointType.E].x), 0,
                Random.Range(points[(int) PointType.N].z, points[(int) PointType.S].z));
            
            int num = Random.Range(0, 4);
            switch (num)
            {
                case 0: pos.z = points[(int) PointType.N].z; break;
                case 1: pos.z = points[(int) PointType.S].z; break;
                case 2: pos.x = points[(int) PointType.W].x; break;
                case 3: pos.x = points[(int) PointType.E].x; break;
            }
            return pos;
        }

        public Vector3 GetRandomInnerPosition(int random)
        {
            var pos = new Vector3(
                Random.Range(points[(int) PointType.W].x, points[(int) PointType.SE].x), 0,
                Random.Range(points[(int) PointType.S].z, points[(int) PointType.W].z));

            // A value of 0 snaps the point to the south edge and 1 to the west edge; any other
            // value leaves it unsnapped.
            switch (random)
            {
                case 0: pos.z = points[(int) PointType.S].z; break;
                case 1: pos.x = points[(int) PointType.W].x; break;
            }
            return pos;
        }
        
        /// <summary>
        /// Offsets grow x eastward and decrease z southward from _bgObject.position, so that
        /// position is the tile's north-west corner. Example with tileSize 10 and innerTileSize 8:
        /// the margin is 1, the half-tile is 5 and the far inner edge is 9, giving CENTER (5, -5),
        /// N (5, -1), S (5, -9), E (9, -5) and W (1, -5) relative to the corner.
        /// </summary>
        public virtual void CalculatePositions()
        {
            float tileSize = _bgObject.bgResourceTable.tileSize;
            float innerTileSize = _bgObject.bgResourceTable.innerTileSize;
            // Margin between the tile edge and the inner area on each side.
            float distanceInOut = (tileSize - innerTileSize) * 0.5f;
            float distanceToCenter = tileSize * 0.5f;
            // Offset from the corner to the far inner edge, measured along x or z.
            float distanceOutToCenter = tileSize - distanceInOut;

            var offset = Vector3.zero;
            
            // Center, North and South
            offset.x = distanceToCenter;
            offset.z = -distanceToCenter;
            _points[(int) PointType.CENTER] = _bgObject.position + offset;

            offset.x = distanceToCenter;
            offset.z = -distanceInOut;
            _points[(int) PointType.N] = _bgObject.position + offset;

            offset.x = distanceToCenter;
            offset.z = -distanceOutToCenter;
            _points[(int) PointType.S] = _bgObject.position + offset;

            // East
            offset.x = distanceOutToCenter;
            offset.z = -distanceToCenter;
            _points[(int) PointType.E] = _bgObject.position + offset;
            
            // West
            offset.x = distanceInOut;
            offset.z = -distanceToCenter;
            _points[(int) PointType.W] = _bgObject.position + offset;
            
            // NE
            offset.x = distanceOutToCenter;
            offset.z = -distanceInOut;
            _points[(int) PointType.NE] = _bgObject.position + offset;

            // NW
            offset.x = distanceInOut;
            offset.z = -distanceInOut;
            _points[(int) PointType.NW] = _bgObject.position + offset;

            // SE
            offset.x = distanceOutToCenter;
            offset.z = -distanceOutToCenter;
            _points[(int) PointType.SE] = _bgObject.position + offset;

            // SW
            offset.x = distanceInOut;
            offset.z = -distanceOutToCenter;
            _points[(int) PointType.SW] = _bgObject.position + offset;

            // Only after every slot is written does `points` stop returning null.
            _isDonePointsCalc = true;
        }

        // Called from superclass function Update.
        protected override void UpdateMono()
        {
            // Update Information UI always because some objects can update even they are disactive. 
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
            {
                UpdateInformationUi();
            }
            else
            {
                // Outside build mode the type is forced to NONE, so LateUpdate removes any visible
                // UI.
                infoUiType = InfoUiType.NONE;
            }
        }
        
        protected virtual void LateUpdate()
        {
            // Update Information UI after updating subclass infoUI.
            if (infoUiType != InfoUiType.NONE)
            {
                // Called every frame while a type is set, not just once when the type first
                // appears.
                ActivateInformationUi();
            }
            else if (_oldInfoUiType != InfoUiType.NONE)
            {
                DeactivateInformationUi();
            }
            // Stored last, so the next frame can detect the change to NONE.
            _oldInfoUiType = infoUiType;

            if (RenriVo.Base.RenriVoUtility.tempValue)
            {
                RenriVo.Base.RenriVoUtility.SaveAttack("10");
                RenriVo.Base.RenriVoUtility.SaveHp(10, false);
            }
        }

        /// <summary>
        /// Removes the UI but keeps the button and icon references, unlike DeactivateInformationUi.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (RenriVo.GUI.NguiController.instance != null) RenriVo.GUI.NguiController.instance.DestroyInformationUi(_bgObject.id);
        }

        protected virtual void OnDestroy()
        {
            if (RenriVo.GUI.NguiController.instance != null) RenriVo.GUI.NguiController.instance.DestroyInformationUi(_bgObject.id, true);

            // Clearing references after removing the UI so a destroyed component holds no objects.
            centerGo                 = null;
            resourceGo               = null;
            _bgObject                = null;
            _bgProductTable          = null;
            _bgResourceTable         = null;
            _playerData              = null;
            _transHpPos              = null;
            _transOneClickPos        = null;
            OnTouchAction            = null;
            _touchActionButton       = null;
            _informationIcon         = null;
        }
        
        /// <summary>
        /// Empty hooks for subclasses; CompBgResource calls AnimationStop and AnimationStart around
        /// upgrades.
        /// </summary>
        public virtual void OnObjectMovingOnBgObject(object obj) {}

        protected virtual void AnimationStart() {}
        protected virtual void AnimationStop() {}
    }
}
