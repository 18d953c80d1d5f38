/*
 * Models a guild town hall as a tile building made of four helper objects (destructible,
 * informable, upgradable and plunderable), and forwards each interface member to the matching
 * helper. Init creates those helpers, so it must run before ArrangeData, ResetGamePlayData,
 * Serialize or any forwarded member. Actions that change state (damage, destruction, targeting,
 * inform, upgrade, plunder) update the helper first. Then, when a scene component exists and
 * implements the matching component interface, the same action is replayed on it so the visible
 * object follows the data. The building also keeps its own nectar and gold counters and reports
 * the guild's star count.
 */
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using Player.Bg.Interface;
using Player.Common.Interface;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Bg
{
    public sealed class BgGuildTownHall : BgTileObject,
        IRecordable, IDestructible, IBgInformable, IBgPlunderable, IBgResource, IBgUpgradable
    {
        /// <summary>
        /// Factory with the BgObject return type. The new instance still needs Init before use,
        /// because the helpers are created there and not in the constructor.
        /// </summary>
        public static BgObject CreateBgObject()
        {
            return new BgGuildTownHall();
        }

        public BgGuildTownHall()
            : base()
        {
        }

        /// <summary>
        /// Runs the base setup first, so each helper is built around an object whose id, table and
        /// data are already set. Calling Init again replaces every helper, and this object no
        /// longer refers to the state the old helpers held.
        /// </summary>
        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);
            _bgDestructibleObject = new BgDestructibleObject(this);
            _bgInformableObject = new BgInformableObject(this);
            _bgUpgradableObject = new BgUpgradableObject(this);
            _bgPlunderableObject = new BgPlunderableObject(this);
        }

        /// <summary>
        /// Once the base class has built the scene object, keeps a typed reference to its
        /// component. The cast gives null when the component is not a CompBgGuildTownHall, so
        /// compBgTownHall must be checked before use.
        /// </summary>
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgTownHall = compBgObject as CompBgGuildTownHall;
        }

        /// <summary>
        /// Records ownership on this object before asking each helper to arrange its own data, so
        /// the flag is already current when the helpers run.
        /// </summary>
        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
            _bgUpgradableObject.ArrangeData();
            _bgPlunderableObject.ArrangeData();
        }

        /// <summary>
        /// Clears only the values kept in the four helpers; the nectar and gold counters held
        /// directly on this class are left as they are.
        /// </summary>
        public override void ResetGamePlayData()
        {
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
            _bgUpgradableObject.ResetGamePlayData();
            _bgPlunderableObject.ResetGamePlayData();
        }

        /// <summary>
        /// Only the upgrade helper adds entries beyond what the base writes, so hit points and
        /// plunder counters from the helpers are not part of the saved record.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dictionary = base.Serialize();
            _bgUpgradableObject.Serialize(dictionary);
            return dictionary;
        }

        /// <summary>
        /// Reads back in the same order Serialize wrote: base fields first, then the upgrade state.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);
            _bgUpgradableObject.Deserialize(bgObjectInfo);
        }

        #region IDestructible
        /// <summary>
        /// Hit points and targeting state live in the destructible helper. These properties only
        /// pass reads and writes through, so the helper stays the single owner of that state.
        /// </summary>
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

        public bool isGroundType
        {
            get { return _bgDestructibleObject.isGroundType; }
        }

        public Vector3 attackablePosition
        {
            get { return _bgDestructibleObject.attackablePosition; }
        }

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
        /// The component plays the hit only when the helper accepts the damage. When the helper
        /// returns false, or no scene object exists, only the return value reports the outcome. The
        /// component is found by casting, so a component without ICompBgDestructible is skipped
        /// silently.
        /// </summary>
        public bool Damage(int damage, Vector3 attackDirection, object attacker)
        {
            var result = _bgDestructibleObject.Damage(damage, attackDirection, attacker);

            if (result == true && compBgObject != null)
            {
                var compBgDestructible = compBgObject as Interface.ICompBgDestructible;
                if (compBgDestructible != null) compBgDestructible.Damage(damage, attackDirection);
            }

            return result;
        }

        /// <summary>
        /// Unlike Damage, the component is told to destruct whatever the helper did, as long as a
        /// component implementing ICompBgDestructible is present.
        /// </summary>
        public void Destruct()
        {
            _bgDestructibleObject.Destruct();
            if (compBgObject != null)
            {
                var compBgDestructible = compBgObject as Interface.ICompBgDestructible;
                if (compBgDestructible != null) compBgDestructible.Destruct();
            }
        }

        /// <summary>
        /// Targeting maps onto the component's OnSetTarget, again without checking any result from
        /// the helper.
        /// </summary>
        public void OnTargeted()
        {
            _bgDestructibleObject.OnTargeted();
            if (compBgObject != null)
            {
                var compBgDestructible = compBgObject as Interface.ICompBgDestructible;
                if (compBgDestructible != null) compBgDestructible.OnSetTarget();
            }
        }
        #endregion

        #region IBgInformable
        /// <summary>
        /// Updates the informable helper, then calls the component's own Inform when the scene
        /// object supports ICompBgInformable.
        /// </summary>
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

        /// <summary>
        /// Exposes the helper itself, so callers can reach upgrade members that this class does not
        /// forward.
        /// </summary>
        public BgUpgradableObject cachedBgUpgradableObject
        {
            get { return _bgUpgradableObject; }
        }

        /// <summary>
        /// Returns the helper's answer, and the component starts its upgrade display only when that
        /// answer is true, so a refused upgrade leaves the scene unchanged. startTime (default 0)
        /// and both flags are passed through unchanged.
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
        /// Cancel and finish are forwarded to the component without a result check, because the
        /// helper methods return nothing.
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

        #region IBgPlunderable
        /// <summary>
        /// Plunder limits and counters are kept in the plunderable helper; these properties pass
        /// values straight through.
        /// </summary>
        public int maxPlunderableNectar
        {
            get { return _bgPlunderableObject.maxPlunderableNectar; }
            set { _bgPlunderableObject.maxPlunderableNectar = value; }
        }

        public int maxPlunderableGold
        {
            get { return _bgPlunderableObject.maxPlunderableGold; }
            set { _bgPlunderableObject.maxPlunderableGold = value; }
        }

        public int maxPlunderableAether
        {
            get { return _bgPlunderableObject.maxPlunderableAether; }
            set { _bgPlunderableObject.maxPlunderableAether = value; }
        }

        public int currentPlunderedNectar
        {
            get { return _bgPlunderableObject.currentPlunderedNectar; }
            set { _bgPlunderableObject.currentPlunderedNectar = value; }
        }

        public int currentPlunderedGold
        {
            get { return _bgPlunderableObject.currentPlunderedGold; }
            set { _bgPlunderableObject.currentPlunderedGold = value; }
        }

        public int currentPlunderedAether
        {
            get { return _bgPlunderableObject.currentPlunderedAether; }
            set { _bgPlunderableObject.currentPlunderedAether = value; }
        }

        public float plunderableRatio
        {
            get { return _bgPlunderableObject.plunderableRatio; }
            set { _bgPlunderableObject.plunderableRatio = value; }
        }

        public float destroyedRatio
        {
            get { return _bgPlunderableObject.destroyedRatio; }
        }

        /// <summary>
        /// The same plunderedRatio goes to the helper and then, unchanged, to the component, so
        /// both work from one fraction.
        /// </summary>
        public void Plunder(float plunderedRatio)
        {
            _bgPlunderableObject.Plunder(plunderedRatio);
            if (compBgObject != null)
            {
                var compBgPlunderable = compBgObject as Interface.ICompBgPlunderable;
                if (compBgPlunderable != null) compBgPlunderable.Plunder(plunderedRatio);
            }
        }
        #endregion

        #region IBgResource
        /// <summary>
        /// Nectar and gold are plain counters held on this building, separate from the plunder
        /// helper's counters.
        /// </summary>
        public int nectar { get; set; }
        public int gold { get; set; }
        /// <summary>
        /// Reads the guild's star count from the player data and gives 0 when the player has no
        /// guild. Assignments are discarded, so the value always follows the guild data.
        /// </summary>
        public int star
        {
            get
            {
                if (bgData.playerData.guildData != null)
                    return bgData.playerData.guildData.guildStar;
                else
                    return 0;
            }
            set { }
        }
        public int aether { get; set; }

        public int getResourcesCnt { get; private set; }

        /// <summary>
        /// A negative amount is treated as 0, so this can never lower nectar; the return value is
        /// always 0.
        /// </summary>
        public int IncreaseNectar(int increaseNectar)
        {
            if (increaseNectar < 0)
                increaseNectar = 0;
            nectar += increaseNectar;

            return 0;
        }

        /// <summary>
        /// Clamps a negative request to 0 and subtracts it. If the balance went below zero, it
        /// resets the balance to 0 and returns the shortfall. Example: with nectar at 30,
        /// DecreaseNectar(50) leaves -20, so nectar becomes 0 and 20 is returned;
        /// DecreaseNectar(10) leaves 20 and returns 0.
        /// </summary>
        public int DecreaseNectar(int decreaseNectar)
        {
            if (decreaseNectar < 0)
                decreaseNectar = 0;
            nectar -= decreaseNectar;

            if (nectar < 0)
            {
                int remainNectar = -nectar;
                nectar = 0;
                return remainNectar;
            }

            return 0;
        }

        /// <summary>
        /// Same rule as IncreaseNectar, applied to gold: negative input counts as 0 and the result
        /// is always 0.
        /// </summary>
        public int IncreaseGold(int increaseGold)
        {
            if (increaseGold < 0)
                increaseGold = 0;
            gold += increaseGold;

            return 0;
        }

        /// <summary>
        /// Gold version of DecreaseNectar. Example: with gold at 100, DecreaseGold(120) sets gold
        /// to 0 and returns 20.
        /// </summary>
        public int DecreaseGold(int decreaseGold)
        {
            if (decreaseGold < 0)
                decreaseGold = 0;
            gold -= decreaseGold;

            if (gold < 0)
            {
                int remainGold = -gold;
                gold = 0;
                return remainGold;
            }

            return 0;
        }

        /// <summary>
        /// Stars come from the guild data, so these leave the count as it is and return 0.
        /// </summary>
        public int IncreaseStar(int increaseStar)
        {
            return 0;
        }

        public int DecreaseStar(int decreaseStar)
        {
            return 0;
        }

        public int IncreaseAether(int aether)
        {
            return 0;
        }

        public int DecreaseAether(int aether)
        {
            return 0;
        }
        #endregion

        /// <summary>
        /// Reuses a CompBgGuildTownHall already on the GameObject and adds one only when none is
        /// found, so repeated calls do not stack components.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var comp = bgGo.GetComponent<CompBgGuildTownHall>();
            if (comp == null)
                return bgGo.AddComponent<CompBgGuildTownHall>();
            else
                return comp;
        }

        /// <summary>
        /// Left empty, so a double touch on this building triggers no action from this class.
        /// </summary>
        public override void OnDoubleTouched()
        {
        }

        #region IRecordable
        /// <summary>
        /// Explicit implementations expose the inherited id and typeName only when the object is
        /// used through IRecordable.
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

        public CompBgGuildTownHall compBgTownHall;

        /// <summary>
        /// Created in Init; the forwarded members, ArrangeData, ResetGamePlayData and Serialize all
        /// use them without a null check.
        /// </summary>
        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;
        private BgUpgradableObject _bgUpgradableObject;
        private BgPlunderableObject _bgPlunderableObject;
    }
}
