/*
 * Models a damageable, inspectable background tile object by composing a destructible helper and
 * an informable helper, each given this owner, and forwarding the IDestructible and IBgInformable
 * members to them. Init builds both helpers, so it must run before ArrangeData, ResetGamePlayData
 * or any forwarded member; otherwise those calls hit a null helper. CreateBgObjectGo creates the
 * scene object and keeps a typed reference to its component. Each action updates the helper first.
 * The scene component is told afterwards, but only if it exists and implements the matching
 * component interface.
 */
using UnityEngine;
using Player;
using Player.Common.Interface;
using Player.Bg.Interface;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
    public sealed class BgBuildersHut : BgTileObject, IRecordable, IDestructible, IBgInformable
    {
        /// <summary>
        /// Typed view of compBgObject. It is null until CreateBgObjectGo runs, and stays null if
        /// the created component is another type, because the as cast yields null.
        /// </summary>
        public CompBgBuildersHut compBgBuildersHut;

        /// <summary>
        /// Both helpers hold the destructible and informable state for this owner and are created
        /// in Init, not in the constructor.
        /// </summary>
        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;

        public BgBuildersHut() { }

        /// <summary>
        /// Factory returning the base type, so callers can create the object without naming this
        /// class; the result still needs Init before use.
        /// </summary>
        public static BgObject CreateBgObject()
        {
            return new BgBuildersHut();
        }

        public override void Init(string id, BgProductTable bgProductTable,
            BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);
            _bgDestructibleObject = new BgDestructibleObject(this);
            _bgInformableObject = new BgInformableObject(this);
        }

        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgBuildersHut = compBgObject as CompBgBuildersHut;
        }

        /// <summary>
        /// isMine is set before the helpers' ArrangeData runs, so a helper that reads it through
        /// its owner sees the new value.
        /// </summary>
        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
        }

        /// <summary>
        /// Returns the CompBgBuildersHut already on bgGo if there is one, else adds one, so
        /// repeated calls never put a second such component on the same GameObject.
        /// </summary>
        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            CompBgObject compBgObject = bgGo.GetComponent<CompBgBuildersHut>();
            if (compBgObject == null)
                return bgGo.AddComponent<CompBgBuildersHut>();
            return compBgObject;
        }

        public override void OnDoubleTouched()
        {
            // Pushes the info window onto the window stack and then fills it from this object.
            BgInfoWindow bgInfoWindow = WindowManager.instance.PushWindow
            <BgInfoWindow>();
            bgInfoWindow.SetBgInfoWindow(this);
        }

        // IRecordable implementation
        string IRecordable.id { get { return id; } }
        string IRecordable.typeName { get { return typeName; } }

        // IDestructible implementation
        public int hp
        {
            // Every IDestructible member below forwards straight to the destructible helper; this
            // class keeps no hp or liveness state of its own.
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

        /// <summary>
        /// Applies damage through the helper and returns its result. The component's Damage runs
        /// only when that result is true, and is skipped while no scene component exists.
        /// </summary>
        public bool Damage(int damage, Vector3 attackDirection, object attacker)
        {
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
        /// The data state is destructed first; the component plays its destruct only if present and
        /// ICompBgDestructible, so with no scene object only the data changes.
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
        /// Records the targeting in the helper, then lets the component react through OnSetTarget.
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

            // compBgObject is null before CreateBgObjectGo, so informing still works on a
            // data-only object.
            if (compBgObject != null)
            {
                ICompBgInformable compBgInformable = compBgObject as ICompBgInformable;
                if (compBgInformable != null)
                    compBgInformable.Inform();
            }
        }
    }
}
