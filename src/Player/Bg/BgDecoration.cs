/*
 * Abstract base for tile objects that can be sold, damaged and inspected, composed of sellable,
 * destructible and informable helpers that each receive this owner. The helpers are created in the
 * constructor rather than in Init, so they exist as soon as the object does. ArrangeData and
 * ResetGamePlayData pass to all three helpers in a fixed order. Each action updates its helper
 * before the scene component is told, and only when that component is present and implements the
 * matching interface.
 */
using System;
using UnityEngine;
using Player;
using Player.Common.Interface;
using Player.Bg.Interface;
using RenriVo.Base;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
    public abstract class BgDecoration : BgTileObject, IRecordable, IDestructible, IBgInformable, IBgSellable
    {
        /// <summary>
        /// Typed view of compBgObject. It is null before CreateBgObjectGo, or when the component is
        /// not a CompBgDecoration.
        /// </summary>
        public CompBgDecoration compBgDecoration;

        private BgSellableObject _bgSellableObject;
        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;

        /// <summary>
        /// Building the helpers here means they exist even before Init. Derived constructors'
        /// bodies run after this one, so the helpers get a reference to an object whose derived
        /// part is not yet set up.
        /// </summary>
        public BgDecoration() : base()
        {
            _bgSellableObject = new BgSellableObject(this);
            _bgDestructibleObject = new BgDestructibleObject(this);
            _bgInformableObject = new BgInformableObject(this);
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgDecoration = compBgObject as CompBgDecoration;
        }

        public override void ArrangeData(bool isMine)
        {
            // isMine is assigned before the helpers run, so any helper reading it through the
            // owner sees the new value.
            this.isMine = isMine;
            _bgSellableObject.ArrangeData();
            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            _bgSellableObject.ResetGamePlayData();
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
        }

        // 판매
        public void Sell(out int nectar, out int gold)
        {
            // The helper fills nectar and gold, and the same two values are then handed to the
            // component's Sell, so the component receives the amounts the caller gets.
            _bgSellableObject.Sell(out nectar, out gold);

            if (compBgObject != null)
            {
                ICompBgSellable compBgSellable = compBgObject as ICompBgSellable;
                if (compBgSellable != null)
                    compBgSellable.Sell(nectar, gold);
            }
        }

        // IRecordable implementation
        string IRecordable.id { get { return id; } }
        string IRecordable.typeName { get { return typeName; } }

        // IDestructible implementation
        public int hp
        {
            // The IDestructible members forward to the destructible helper; this class stores no
            // hp or liveness of its own.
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
            // The helper's result is returned unchanged, and the component's Damage runs only when
            // it is true and a destructible component exists.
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

        public void Destruct()
        {
            // The data is destructed first; the component follows if it implements
            // ICompBgDestructible.
            _bgDestructibleObject.Destruct();

            if (compBgObject != null)
            {
                ICompBgDestructible compBgDestructible = compBgObject as ICompBgDestructible;
                if (compBgDestructible != null)
                    compBgDestructible.Destruct();
            }
        }

        public void OnTargeted()
        {
            // Targeting is recorded in the helper, then shown through the component's OnSetTarget.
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

            // Skipped when there is no scene object, so a data-only decoration can still be
            // informed.
            if (compBgObject != null)
            {
                ICompBgInformable compBgInformable = compBgObject as ICompBgInformable;
                if (compBgInformable != null)
                    compBgInformable.Inform();
            }
        }
    }
}
