/*
 * Models a guild water tile building that can attack, be upgraded, show information and be placed
 * as part of a multi-tile selection. Init creates the informable, upgradable and attackable
 * helpers that the other members forward to, so it must run first. CreateBgObjectGo then stores
 * the typed component that the placement methods use. Each state change goes to a helper first and
 * is then replayed on the scene component when it implements the matching interface. Only the
 * upgrade state is added to the serialized record.
 */
using RenriVo.AssistantSystem;
using J = RenriVo.AssistantSystem.J;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Component.Interface;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Bg
{
    public sealed class BgGuildWater : BgTileObject,
        IBgAttackable, IBgInformable, IBgMultiSelectable, IBgUpgradable
    {
        public CompBgGuildWater compBgGuildWater;

        public static BgObject CreateBgObject()
        {
            return new BgGuildWater();
        }

        /// <summary>
        /// Base setup runs before the helpers are built around this object; calling Init again
        /// replaces all three helpers.
        /// </summary>
        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);
            _bgInformableObject = new BgInformableObject(this);
            _bgUpgradableObject = new BgUpgradableObject(this);
            _bgAttackableObject = new BgAttackableObject(this);
        }

        /// <summary>
        /// The typed component is null until this runs, or if the scene component is of another
        /// type. ArrangeByList and the other placement methods call it without a check.
        /// </summary>
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();

            compBgGuildWater = compBgObject as CompBgGuildWater;
        }

        /// <summary>
        /// Sets ownership first, then lets each helper arrange its data in a fixed order.
        /// </summary>
        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
            _bgInformableObject.ArrangeData();
            _bgUpgradableObject.ArrangeData();
            _bgAttackableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            _bgInformableObject.ResetGamePlayData();
            _bgUpgradableObject.ResetGamePlayData();
            _bgAttackableObject.ResetGamePlayData();
        }

        #region IBgInformable
        public void Inform()
        {
            _bgInformableObject.Inform();
            if (compBgObject != null)
            {
                var compBgInformable = compBgObject as Interface.ICompBgInformable;
                if (compBgInformable != null) compBgInformable.Inform();
            }
        }
        #endregion

        #region IBgUpgradable
        public bool isBeingUpgraded
        {
            get { return _bgUpgradableObject.isBeingUpgraded; }
        }

        public long upgradeStartTime
        {
            get { return _bgUpgradableObject.upgradeStartTime; }
            set { _bgUpgradableObject.upgradeStartTime = value; }
        }

        public BgProductTable nextLevelBgProductTable
        {
            get { return _bgUpgradableObject.nextLevelBgProductTable; }
            set { _bgUpgradableObject.nextLevelBgProductTable = value; }
        }

        public string remainingUpgradeTimeString
        {
            get { return _bgUpgradableObject.remainingUpgradeTimeString; }
        }

        public long remainingUpgradeTime
        {
            get { return _bgUpgradableObject.remainingUpgradeTime; }
        }

        public float progressUpgrade
        {
            get { return _bgUpgradableObject.progressUpgrade; }
        }

        public BgUpgradableObject cachedBgUpgradableObject
        {
            get { return _bgUpgradableObject; }
        }

        /// <summary>
        /// Returns the helper's result, and the component's upgrade display starts only when that
        /// result is true.
        /// </summary>
        public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
        {
            var result = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);

            if (result == true && compBgObject != null)
            {
                var compBgUpgradable = compBgObject as Interface.ICompBgUpgradable;
                if (compBgUpgradable != null) compBgUpgradable.Upgrade();
            }

            return result;
        }

        /// <summary>
        /// Cancel and finish reach the component whenever it implements ICompBgUpgradable, with no
        /// result check.
        /// </summary>
        public void CancelUpgrade()
        {
            _bgUpgradableObject.CancelUpgrade();
            if(compBgObject != null)
            {
                var compBgUpgradable = compBgObject as Interface.ICompBgUpgradable;
                if (compBgUpgradable != null) compBgUpgradable.CancelUpgrade();
            }
        }

        public void FinishUpgradeNow(bool isUpgradeOnly = true)
        {
            _bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);
            if (compBgObject != null)
            {
                var compBgUpgradable = compBgObject as Interface.ICompBgUpgradable;
                if (compBgUpgradable != null) compBgUpgradable.FinishUpgradeNow();
            }
        }
        #endregion

        #region IBgAttackable
        public bool isAttackAllowed
        {
            get { return _bgAttackableObject.isAttackAllowed; }
            set { _bgAttackableObject.isAttackAllowed = value; }
        }

        /// <summary>
        /// An upgrade in progress blocks attacking and returns false; the IBgUpgradable test always
        /// passes, since this class implements it. Otherwise the helper and the component attack
        /// only when isAttackAllowed is true, yet the method returns true either way. Example: with
        /// no upgrade running and isAttackAllowed false, nothing attacks and true is returned.
        /// </summary>
        public bool Attack()
        {
            if (this is IBgUpgradable)
            {
                var upgradableThis = this as IBgUpgradable;
                if (upgradableThis.isBeingUpgraded == true)
                    return false;
            }

            if (isAttackAllowed == true)
                _bgAttackableObject.Attack();

            if (compBgObject != null)
            {
                var compAttackable = compBgObject as ICompAttackable;

                if (isAttackAllowed == true)
                    compAttackable.Attack();
            }

            return true;
        }
        #endregion

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var comp = bgGo.GetComponent<CompBgGuildWater>();
            if (comp == null)
                return bgGo.AddComponent<CompBgGuildWater>();
            else
                return comp;
        }

        #region IBgMultiSelectable
        /// <summary>
        /// The multi-select flags and the offset from the reference tile are plain stored values;
        /// the arrange methods below do the actual placement through the component.
        /// </summary>
        public bool isActiveMultiSelect { get; set; }

        public bool didCheckConnecting { get; set; }

        public J.IntVector2 relativeCoodPosFromStandard { get; set; }

        /// <summary>
        /// Placement is carried out by compBgGuildWater, so CreateBgObjectGo must have set it
        /// before any of these are called.
        /// </summary>
        public void ArrangeByList(List<J.IntVector2> selectedTilePosList)
        {
            compBgGuildWater.ArrangeByList(selectedTilePosList);
        }

        public void ArrangeByTileCoordinate(J.IntVector2 coordinate)
        {
            compBgGuildWater.ArrangeByTileCoordinate(coordinate);
        }

        public void ArrangeToInitialTile()
        {
            compBgGuildWater.ArrangeToInitialTile();
        }
        #endregion

        /// <summary>
        /// Adds the upgrade state on top of the base entries; attack and informable state are not
        /// written.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dictionary = base.Serialize();
            _bgUpgradableObject.Serialize(dictionary);
            return dictionary;
        }

        /// <summary>
        /// Reads entries in the order Serialize wrote them: base first, then upgrade.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);
            _bgUpgradableObject.Deserialize(bgObjectInfo);
        }

        /// <summary>
        /// Opens the building info window and fills it from this object.
        /// </summary>
        public override void OnDoubleTouched()
        {
            BgInfoWindow window = WindowManager.instance.PushWindow<BgInfoWindow>(null, true);
            window.SetBgInfoWindow(this);
        }

        private BgInformableObject _bgInformableObject;
        private BgUpgradableObject _bgUpgradableObject;
        private BgAttackableObject _bgAttackableObject;
    }


}
