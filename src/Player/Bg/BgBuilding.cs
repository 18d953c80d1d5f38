/*
 * Abstract base for tile objects that can be damaged, inspected and upgraded, composed of
 * destructible, informable and upgradable helpers that each receive this owner. Init creates the
 * helpers, so it must precede ArrangeData, ResetGamePlayData, Serialize, Deserialize and every
 * forwarded member. Serialize and Deserialize let the base class handle its own keys first, then
 * let the upgradable helper write or read upgrade data in the same dictionary. Each action updates
 * its helper first. If a scene component exists and implements the matching component interface,
 * the event is then passed on to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Player;
using Player.Common.Interface;
using Player.Bg.Interface;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using RenriVo.Base;

namespace Player.Bg
{
    public abstract class BgBuilding : BgTileObject, IRecordable, IDestructible, IBgInformable, IBgUpgradable
    {
        /// <summary>
        /// Typed view of compBgObject. It is null before CreateBgObjectGo, or when the created
        /// component is not a CompBgBuilding.
        /// </summary>
        public CompBgBuilding compBgBuilding;

        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;
        /// <summary>
        /// Protected, unlike the other two helpers, so derived buildings can reach upgrade state
        /// directly.
        /// </summary>
        protected BgUpgradableObject _bgUpgradableObject;

        public BgBuilding() { }

        public override void Init(string id, BgProductTable bgProductTable,
            BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);
            _bgDestructibleObject = new BgDestructibleObject(this);
            _bgInformableObject = new BgInformableObject(this);
            _bgUpgradableObject = new BgUpgradableObject(this);
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgBuilding = compBgObject as CompBgBuilding;
        }

        /// <summary>
        /// isMine is assigned before any helper's ArrangeData, so helpers reading it through the
        /// owner see the current value.
        /// </summary>
        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
            _bgUpgradableObject.ArrangeData();
        }

        /// <summary>
        /// Resets each helper's play-time state in the same order ArrangeData uses.
        /// </summary>
        public override void ResetGamePlayData()
        {
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
            _bgUpgradableObject.ResetGamePlayData();
        }

        /// <summary>
        /// Starts from the base dictionary and lets the upgrade helper add to it, so the caller
        /// gets one dictionary holding both base and upgrade data.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> bgObjectInfo = base.Serialize();
            _bgUpgradableObject.Serialize(bgObjectInfo);
            return bgObjectInfo;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // Base keys are read before the upgrade data, matching the order Serialize wrote them.
            base.Deserialize(bgObjectInfo);
            // 업그레이드 정보 Deserialize
            _bgUpgradableObject.Deserialize(bgObjectInfo);
        }

        // IRecordable implementation
        string IRecordable.id { get { return id; } }
        string IRecordable.typeName { get { return typeName; } }

        // IDestructible implementation
        public int hp
        {
            // The IDestructible members forward to the destructible helper, which owns hp, buff
            // rate, liveness, targetability and the damage callbacks.
            get { return _bgDestructibleObject.hp; }
            set { _bgDestructibleObject.hp = value; }
        }

        public float hpBuffRate
        {
            get { return _bgDestructibleObject.hpBuffRate; }
            set { _bgDestructibleObject.hpBuffRate = value; }
        }

        public int maxHp { get { return _bgDestructibleObject.maxHp; } }
        public bool isAlive
        {
            get { return _bgDestructibleObject.isAlive; }
            set { _bgDestructibleObject.isAlive = value; }
        }

        public bool isTargetable
        {
            get { return _bgDestructibleObject.isTargetable; }
            set { _bgDestructibleObject.isTargetable = value; }
        }
        public float progressHP { get { return _bgDestructibleObject.progressHP; } }
        public bool isGroundType { get { return _bgDestructibleObject.isGroundType; } }
        public Vector3 attackablePosition
        {
            get { return _bgDestructibleObject.attackablePosition; }
        }

        public OnTargetDamaged onTargetDamaged
        {
            get { return _bgDestructibleObject.onTargetDamaged; }
            set { _bgDestructibleObject.onTargetDamaged = value; }
        }

        public System.Action<int, object> onTargetDamagedReflectSkill
        {
            get { return _bgDestructibleObject.onTargetDamagedReflectSkill; }
            set { _bgDestructibleObject.onTargetDamagedReflectSkill = value; }
        }

        public System.Action onTargetDestructed
        {
            get { return _bgDestructibleObject.onTargetDestructed; }
            set { _bgDestructibleObject.onTargetDestructed = value; }
        }

        public bool Damage(int damage, Vector3 attackDirection, object attacker)
        {
            // The helper's return value is passed back unchanged; the component's Damage is only
            // called when it is true.
            bool bDie = _bgDestructibleObject.Damage(damage, attackDirection, attacker);
            if (bDie)
            {
                if (compBgObject != null)
                {
                    ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
                    if (compBgDestructible != null)
                        compBgDestructible.Damage(damage, attackDirection);
                }
            }

            return bDie;
        }

        /// <summary>
        /// Destructs the data first, then the component if it implements ICompBgDestructible;
        /// without a scene object only the data changes.
        /// </summary>
        public void Destruct()
        {
            _bgDestructibleObject.Destruct();

            if (compBgObject != null)
            {
                ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                    compBgDestructible.Destruct();
            }
        }

        /// <summary>
        /// Targeting is recorded in the helper before the component is told through OnSetTarget.
        /// </summary>
        public void OnTargeted()
        {
            _bgDestructibleObject.OnTargeted();

            if (compBgObject != null)
            {
                ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                    compBgDestructible.OnSetTarget();
            }
        }

        // IBgInformableImplementation
        public void Inform()
        {
            _bgInformableObject.Inform();

            // Skipped while there is no scene object, so informing a data-only building still
            // updates the helper.
            if (compBgObject != null)
            {
                ICompBgInformable compBgInformable = compBgObject as ICompBgInformable;
                if (compBgInformable != null)
                    compBgInformable.Inform();
            }
        }

        // IBgUpgradable
        public bool isBeingUpgraded { get { return _bgUpgradableObject.isBeingUpgraded; } }
        /// <summary>
        /// The IBgUpgradable members forward to the upgrade helper. The settable ones, start time
        /// and next-level table, let callers restore or adjust upgrade state directly.
        /// </summary>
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
        public String remainingUpgradeTimeString { get { return _bgUpgradableObject.remainingUpgradeTimeString; } }
        public long remainingUpgradeTime { get { return _bgUpgradableObject.remainingUpgradeTime; } }
        public float progressUpgrade { get { return _bgUpgradableObject.progressUpgrade; } }
        /// <summary>
        /// Hands out the helper itself, so callers can reach members that are not mirrored here.
        /// </summary>
        public BgUpgradableObject cachedBgUpgradableObject { get { return _bgUpgradableObject; } }
        /// <summary>
        /// All three arguments pass unchanged to the helper. The component's Upgrade runs only when
        /// the helper reports success, so a refused upgrade leaves the scene component untouched.
        /// </summary>
        public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
        {
            bool bSuccess = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);
            if (bSuccess)
            {
                if (compBgObject != null)
                {
                    ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                    if (compBgUpgradable != null)
                        compBgUpgradable.Upgrade();
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Unlike Upgrade, this notifies the component without checking a result, because the
        /// helper's CancelUpgrade returns nothing.
        /// </summary>
        public void CancelUpgrade()
        {
            _bgUpgradableObject.CancelUpgrade();

            if (compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                if (compBgUpgradable != null)
                    compBgUpgradable.CancelUpgrade();
            }
        }

        /// <summary>
        /// isUpgradeOnly reaches only the helper. The component's FinishUpgradeNow takes no
        /// argument and runs whenever a matching component is present.
        /// </summary>
        public void FinishUpgradeNow(bool isUpgradeOnly = true)
        {
            _bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);

            if (compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;
                if (compBgUpgradable != null)
                    compBgUpgradable.FinishUpgradeNow();
            }
        }
    }
}
