/*
 * Builds defensive buildings from five helpers, for attacking, taking damage, information, upgrade
 * and garrison. Init creates all five, and ArrangeData and ResetGamePlayData drive them together.
 * Each public action updates the helper's data first, then forwards to the view component when it
 * implements the matching interface. Attack is refused while an upgrade runs, and Destruct also
 * removes the garrison mark from the view. Serialize writes only upgrade state, and three static
 * counters are shared by every defense instead of kept per building.
 */
namespace Player.Bg
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using RenriVo.Base;
    using Player.Common.Interface;
    using Player.Common;
    using Player.Troop;
    using Player.Bg.Interface;

    public abstract class BgDefense : BgTileObject, IRecordable, IDestructible, IGarrison, IBgAttackable, IBgInformable, IBgUpgradable
    {
        public CompBgDefense compBgDefense;

        /// <summary>
        /// Damage buff, held in a SecureFloat and exposed as a plain float; Init sets it back to 0
        /// every time it runs.
        /// </summary>
        protected SecureFloat _dmgBuffRate = new SecureFloat(false);
        public float dmgBuffRate
        {
            get { return _dmgBuffRate.value; }
            set { _dmgBuffRate.value = value; }
        }

        /// <summary>
        /// Attack interval buff, kept the same way and also reset to 0 by Init.
        /// </summary>
        protected SecureFloat _attackIntervalBuffRate = new SecureFloat(false);
        public float attackIntervalBuffRate
        {
            get { return _attackIntervalBuffRate.value; }
            set { _attackIntervalBuffRate.value = value; }
        }

        /// <summary>
        /// Static, so all defenses share one value; Init on any defense resets this and shotCount
        /// to 0 for all of them.
        /// </summary>
        private static int _targetCount = 0;
        public static int targetCount
        {
            get { return _targetCount; }
            set { _targetCount = value; }
        }

        private static int _shotCount = 0;
        public static int shotCount
        {
            get { return _shotCount; }
            set { _shotCount = value; }
        }

        /// <summary>
        /// Also static and shared, but Init does not reset it.
        /// </summary>
        private static bool _attacked = false;
        public static bool attacked
        {
            get { return _attacked; }
            set { _attacked = value; }
        }

        /// <summary>
        /// Creates every helper. The members below dereference these fields, so none of them may be
        /// used before Init.
        /// </summary>
        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);

            targetCount = 0;
            shotCount = 0;

            _bgAttackableObject = new BgAttackableObject(this);

            dmgBuffRate = 0;
            attackIntervalBuffRate = 0;

            _bgDestructibleObject = new BgDestructibleObject(this);

            _bgInformableObject = new BgInformableObject(this);
            _bgUpgradableObject = new BgUpgradableObject(this);
            _bgGarrisonObject = new BgGarrisonObject(this);
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgDefense = compBgObject as CompBgDefense;
        }

        public override void ArrangeData(bool isMine)
        {
            // isMine is assigned before any helper runs, so every helper sees the current owner.
            this.isMine = isMine;

            _bgAttackableObject.ArrangeData();
            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
            _bgUpgradableObject.ArrangeData();
            _bgGarrisonObject.ArrangeData();
        }

        /// <summary>
        /// Resets runtime state in the same five helpers, in the same order as ArrangeData.
        /// </summary>
        public override void ResetGamePlayData()
        {
            _bgAttackableObject.ResetGamePlayData();
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
            _bgUpgradableObject.ResetGamePlayData();
            _bgGarrisonObject.ResetGamePlayData();
        }

        /// <summary>
        /// Only upgrade state is added to the base dictionary; this class does not persist hp,
        /// garrison or buffs.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serialization = base.Serialize();
            _bgUpgradableObject.Serialize(serialization);
            return serialization;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);

            _bgUpgradableObject.Deserialize(bgObjectInfo);
        }

        #region BgAttackableObject

        /// <summary>
        /// Holds the attack permission that Attack checks; it is read and written through
        /// isAttackAllowed.
        /// </summary>
        private BgAttackableObject _bgAttackableObject;

        public bool isAttackAllowed
        {
            get { return _bgAttackableObject.isAttackAllowed; }
            set { _bgAttackableObject.isAttackAllowed = value; }
        }

        /// <summary>
        /// Returns false only while an upgrade is in progress. When attacks are not allowed,
        /// neither the data nor the view attacks, yet the call still returns true. So true means
        /// the request was not refused for upgrading, not that a shot was fired.
        /// </summary>
        public bool Attack()
        {
            IBgUpgradable bgObjectUp = this as IBgUpgradable;
            if (bgObjectUp != null && bgObjectUp.isBeingUpgraded)
            {
                return false;
            }

            if (isAttackAllowed)
            {
                _bgAttackableObject.Attack();
            }

            if (compBgObject != null)
            {
                Player.Component.Interface.ICompAttackable compAttackable = compBgObject as Player.Component.Interface.ICompAttackable;

                if (isAttackAllowed)
                {
                    compAttackable.Attack();
                }
            }

            return true;
        }

        #endregion

        #region BgDestructibleObject & IDestructible

        /// <summary>
        /// Holds hp and alive state; the properties below only forward to it.
        /// </summary>
        private BgDestructibleObject _bgDestructibleObject;

        public int hp
        {
            get { return _bgDestructibleObject.hp; }
            set { _bgDestructibleObject.hp = value; }
        }

        public float hpBuffRate
        {
            get { return _bgDestructibleObject.hpBuffRate; }
            set { _bgDestructibleObject.hpBuffRate = value; }
        }

        public int maxHp
        {
            get { return _bgDestructibleObject.maxHp; }
        }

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

        public float progressHP
        {
            get { return _bgDestructibleObject.progressHP; }
        }

        public Vector3 attackablePosition
        {
            get { return _bgDestructibleObject.attackablePosition; }
        }

        /// <summary>
        /// Always true for defenses, unlike traps, which ask their destructible helper.
        /// </summary>
        public bool isGroundType
        {
            get { return true; }
        }

        /// <summary>
        /// The callbacks live on the destructible helper, so assigning them here registers them
        /// there.
        /// </summary>
        public OnTargetDamaged onTargetDamaged
        {
            get { return _bgDestructibleObject.onTargetDamaged; }
            set { _bgDestructibleObject.onTargetDamaged = value; }
        }

        public Action<int, object> onTargetDamagedReflectSkill
        {
            get { return _bgDestructibleObject.onTargetDamagedReflectSkill; }
            set { _bgDestructibleObject.onTargetDamagedReflectSkill = value; }
        }

        public Action onTargetDestructed
        {
            get { return _bgDestructibleObject.onTargetDestructed; }
            set { _bgDestructibleObject.onTargetDestructed = value; }
        }

        /// <summary>
        /// The view shows the hit only when the helper reports that the damage was applied, and the
        /// caller gets the same flag.
        /// </summary>
        public bool Damage(int damage, Vector3 attackDirection, object attacker)
        {
            bool damaged = _bgDestructibleObject.Damage(damage, attackDirection, attacker);

            if (damaged)
            {
                if (compBgObject != null)
                {
                    ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;

                    if (compBgDestructible != null)
                    {
                        compBgDestructible.Damage(damage, attackDirection);
                    }
                }
            }

            return damaged;
        }

        /// <summary>
        /// After the data is destroyed, the view plays its destruction and then drops the garrison
        /// mark; each step is skipped when the view component lacks that interface.
        /// </summary>
        public void Destruct()
        {
            // Data
            _bgDestructibleObject.Destruct();

            // View
            if (compBgObject != null)
            {
                ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;

                if (compBgDestructible != null)
                {
                    compBgDestructible.Destruct();
                }

                ICompBgGarrison compBgGarrison = compBgObject as ICompBgGarrison;

                if (compBgGarrison != null)
                {
                    compBgGarrison.RemoveGarrisonMark();
                }
            }
        }

        /// <summary>
        /// Marks this defense as targeted in the data, then calls the view's OnSetTarget when the
        /// view supports ICompBgDestructible.
        /// </summary>
        public void OnTargeted()
        {
            _bgDestructibleObject.OnTargeted();

            // View
            if (compBgObject != null)
            {
                ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;

                if (compBgDestructible != null)
                {
                    compBgDestructible.OnSetTarget();
                }
            }
        }

        #endregion

        #region BgGarrisonObject

        private BgGarrisonObject _bgGarrisonObject;

        public bool isGarrison
        {
            get { return _bgGarrisonObject.isGarrison; }
            set { _bgGarrisonObject.isGarrison = value; }
        }

        /// <summary>
        /// The troop info maps each troop type to an inner int-to-int dictionary and goes to the
        /// helper unchanged; DeployGarrison then works from what the helper holds.
        /// </summary>
        public void SetGarrison(Dictionary<TroopType, Dictionary<int, int>> troopInfo)
        {
            _bgGarrisonObject.SetGarrison(troopInfo);
        }

        public void DeployGarrison()
        {
            _bgGarrisonObject.DeployGarrison();
        }

        #endregion

        #region BgInformableObject

        private BgInformableObject _bgInformableObject;

        /// <summary>
        /// The view part is optional; without an ICompBgInformable view, only the data side is
        /// informed.
        /// </summary>
        public void Inform()
        {
            _bgInformableObject.Inform();

            // View
            if (compBgObject != null)
            {
                ICompBgInformable compBgInformable = compBgObject as ICompBgInformable;

                if (compBgInformable != null)
                {
                    compBgInformable.Inform();
                }
            }
        }

        #endregion

        #region BgUpgradableObject

        private BgUpgradableObject _bgUpgradableObject;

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

        /// <summary>
        /// Gives direct access to the helper for callers that need more than these forwarding
        /// members.
        /// </summary>
        public BgUpgradableObject cachedBgUpgradableObject
        {
            get { return _bgUpgradableObject; }
        }

        /// <summary>
        /// The view's Upgrade runs only when the helper accepts the upgrade; a refused upgrade
        /// returns false and leaves the view alone.
        /// </summary>
        public bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false)
        {
            bool isUpgraded = _bgUpgradableObject.Upgrade(startTime, isUpgradeOnly, isMultiUpgrade);

            // View
            if (isUpgraded == true)
            {
                if (compBgObject != null)
                {
                    ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;

                    if (compBgUpgradable != null)
                    {
                        compBgUpgradable.Upgrade();
                    }
                }
            }

            return isUpgraded;
        }

        /// <summary>
        /// Cancel and finish notify the view unconditionally, because the helper reports no result.
        /// </summary>
        public void CancelUpgrade()
        {
            // Data
            _bgUpgradableObject.CancelUpgrade();

            // View
            if (compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;

                if (compBgUpgradable != null)
                {
                    compBgUpgradable.CancelUpgrade();
                }
            }
        }

        public void FinishUpgradeNow(bool isUpgradeOnly = true)
        {
            // Data
            _bgUpgradableObject.FinishUpgradeNow(isUpgradeOnly);

            // View
            if (compBgObject != null)
            {
                ICompBgUpgradable compBgUpgradable = compBgObject as ICompBgUpgradable;

                if (compBgUpgradable != null)
                {
                    compBgUpgradable.FinishUpgradeNow();
                }
            }
        }

        #endregion

        #region IRecordable

        /// <summary>
        /// These explicit members forward the object's own id and typeName, so IRecordable callers
        /// see the same values.
        /// </summary>
        string IRecordable.id
        {
            get { return id; }
        }

        string IRecordable.typeName
        {
            get { return typeName; }
        }

        #endregion
    }
}
