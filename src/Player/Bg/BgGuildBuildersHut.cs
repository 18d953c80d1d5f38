/*
 * Models a guild builder's hut that can take damage, be destroyed, be targeted and show notices,
 * and that can be recorded by id and type name. Hit points, targeting and the damage and
 * destruction callbacks live in a destructible helper, and notices live in an informable helper.
 * Both helpers are created in Init, so Init must run before anything else. Each action updates the
 * helper first and then mirrors it on the game-object component when one is present and implements
 * the matching interface. A double touch opens the building info window.
 */
using UnityEngine;
using Player.Common.Interface;
using Player.Bg.Interface;

namespace Player.Bg
{
    public sealed class BgGuildBuildersHut : BgTileObject, IRecordable, IDestructible, IBgInformable
    {
        // Component
        public CompBgGuildBuildersHut compBgGuildBuildersHut;

        // Game Data
        private BgDestructibleObject _bgDestructibleObject;
        private BgInformableObject _bgInformableObject;

        public static BgObject CreateBgObject()
        {
            return new BgGuildBuildersHut();
        }

        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {
            base.Init(id, bgProductTable, bgData);

            _bgDestructibleObject = new BgDestructibleObject(this);
            _bgInformableObject = new BgInformableObject(this);
        }


        #region Component Data
        public override void CreateBgObjectGo()
        {
            base.CreateBgObjectGo();
            compBgGuildBuildersHut = this.compBgObject as CompBgGuildBuildersHut;
        }
        #endregion

        public override void ArrangeData(bool isMine)
        {
            // Sets the flag and arranges both helpers without calling base.ArrangeData;
            // ResetGamePlayData below likewise skips the base.
            this.isMine = isMine;
            _bgDestructibleObject.ArrangeData();
            _bgInformableObject.ArrangeData();
        }

        public override void ResetGamePlayData()
        {
            _bgDestructibleObject.ResetGamePlayData();
            _bgInformableObject.ResetGamePlayData();
        }

        #region IDestructible
        public int hp
        {
            get { return _bgDestructibleObject.hp; }
            // Setting hp writes the helper directly and bypasses Damage, so this class makes no
            // component call for it.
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

        /// <summary>
        /// Callback slots live on the helper, and assigning here replaces whatever delegate the
        /// helper holds.
        /// </summary>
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
            // isLive is the helper's verdict after applying the damage. The component plays the
            // hit only while the hut survives, so a blow that returns false sends nothing to it.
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
            // Destruction is forwarded to the component without any result check, since the
            // helper's Destruct reports nothing.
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
            // OnTargeted maps to the component's OnSetTarget, the only member here whose name
            // differs between the two sides.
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
            // Guarded like the others, so Inform also works while no game object exists.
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
            // An existing component is reused, so this path never gives the game object two of
            // them.
            CompBgObject compBgObject = bgGo.GetComponent<CompBgGuildBuildersHut>();
            if (compBgObject == null)
            {
                return bgGo.AddComponent<CompBgGuildBuildersHut>();
            }
            return compBgObject;
        }
        #region Touched
        public override void OnDoubleTouched()
        {
            // Fully qualified names are used because this file does not import the GUI namespaces.
            var window = RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.BgInfoWindow>();
            window.SetBgInfoWindow(this);
        }

        /// <summary>
        /// Explicit implementations expose the inherited id and typeName only when the hut is
        /// accessed through IRecordable.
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
