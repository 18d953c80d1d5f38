/*
 * Models a guild fort that takes damage, can be destroyed and targeted, shows notices, and is
 * recordable by id and type name. Combat state and its callbacks sit in a destructible helper, and
 * notices sit in an informable helper; both are created in Init, so Init must come first. Every
 * action updates the helper and then mirrors it on the component when that component is present
 * and implements the matching interface. Serialization adds nothing beyond the base, so this class
 * does not write helper state such as hit points. A double touch does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Common.Interface;
using Player.Bg.Interface;

namespace Player.Bg
{
    public sealed class BgGuildFort : BgTileObject, IRecordable, IDestructible, IBgInformable
    {
        // Component
        public CompBgGuildFort compBgGuildFort;

        // Game Data
        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;

        public static BgObject CreateBgObject()
        {
            return new BgGuildFort();
        }

        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);

            // Until Init these fields stay null, so every IDestructible and IBgInformable member
            // would throw a NullReferenceException if used earlier.
            _bgDestructibleObject = new BgDestructibleObject(this);
            _bgInformableObject = new BgInformableObject(this);
        }

        #region Component Data
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGuildFort = this.compBgObject as CompBgGuildFort;
        }
        #endregion

        public override void ArrangeData(bool isMine)
        {
            // Sets the flag and arranges both helpers directly; base.ArrangeData is not invoked.
            this.isMine = isMine;
            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            // Resets only helper state; base.ResetGamePlayData is not invoked.
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
        }
        #region Serializer
        public override Dictionary<string, object> Serialize()
        {
            // Returns the base dictionary as is; neither helper writes into it.
            var serializedData = base.Serialize();

            return serializedData;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // Only base data is restored; the helpers keep whatever Init and ArrangeData gave
            // them.
            base.Deserialize(bgObjectInfo);

        }
        #endregion
        #region IDestructible
        public int hp
        {
            get { return _bgDestructibleObject.hp; }
            set { _bgDestructibleObject.hp = value; }
        }

        public float hpBuffRate
        {
            get { return _bgDestructibleObject.hpBuffRate; }
            // The rate is stored on the helper, and any effect it has on maxHp or damage is
            // decided there.
            set { _bgDestructibleObject.hpBuffRate = value; }
        }

        public int maxHp
        {
            get { return _bgDestructibleObject.maxHp; }
        }

        public bool isAlive
        {
            get { return _bgDestructibleObject.isAlive; }
            // Setting isAlive writes only the helper flag and makes no component call, unlike
            // Destruct.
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
            // The component receives the hit only when the helper reports the fort still alive, so
            // a hit the helper reports as fatal returns false without any component call.
            bool isLive = _bgDestructibleObject.Damage(damage, attackDirection, attacker);

            if (isLive && this.compBgObject != null)
            {
                var compBgDestructible = this.compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                {
                    compBgDestructible.Damage(damage, attackDirection);
                }
            }

            return isLive;
        }

        public void Destruct()
        {
            // Forwarded to the component without a result check, as the helper's Destruct returns
            // nothing.
            _bgDestructibleObject.Destruct();

            if (this.compBgObject != null)
            {
                var compBgDestructible = this.compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                {
                    compBgDestructible.Destruct();
                }
            }
        }

        public void OnTargeted()
        {
            // The helper records the targeting first, and the component is then told through
            // OnSetTarget.
            _bgDestructibleObject.OnTargeted();

            if (this.compBgObject != null)
            {
                var compBgDestructible = this.compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                {
                    compBgDestructible.OnSetTarget();
                }
            }
        }
        #endregion

        #region IBgInformable
        public void Inform()
        {
            _bgInformableObject.Inform();
            // The component part is optional: a missing object, or a component lacking
            // ICompBgInformable, is skipped without error.
            if (this.compBgObject != null)
            {
                var notice = this.compBgObject as ICompBgInformable;
                if (notice != null)
                {
                    notice.Inform();
                }
            }
        }

        #endregion

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            // Looking up before adding keeps one fort component per game object on this path.
            CompBgObject compBgObject = bgGo.GetComponent<CompBgGuildFort>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildFort>();
            }
            return compBgObject;
        }

        #region Touched
        /// <summary>
        /// A double touch on the fort has no effect.
        /// </summary>
        public override void OnDoubleTouched()
        {

        }
        /// <summary>
        /// Explicit IRecordable members just return the inherited id and typeName.
        /// </summary>
        string IRecordable.id
        {
            get { return this.id; }
        }

        string IRecordable.typeName
        {
            get { return this.typeName; }
        }
        #endregion
    }
}
