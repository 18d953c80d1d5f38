/*
 * Resource building that builds four helpers in Init (destructible, informable, plunderable,
 * upgradable) and forwards each interface call to the matching one. Subclasses supply the
 * resource-state updates. Starting an upgrade stops the animation hook, and cancelling or
 * finishing it starts the hook again. OnDestroy tears down the plunderable part before dropping
 * every reference.
 */
using UnityEngine;
using Player.Bg.Interface;

namespace Player.Bg
{
    public abstract class CompBgResource : CompBgTileObject,
        ICompBgDestructible, ICompBgInformable, ICompBgPlunderable, ICompBgUpgradable
    {
        private BgResource _bgResource;
        private CompBgDestructibleObject _compBgDestructibleObject;
        private CompBgInformableObject _compBgInformableObject;
        private CompBgPlunderableObject _compBgPlunderableObject;
        private CompBgUpgradableObject _compBgUpgradableObject;

        public abstract void UpdateResourceState();
        /// <summary>
        /// Takes the fill rate explicitly instead of reading it from the object.
        /// </summary>
        public abstract void UpdatePlunderedResourceState(float currentStoreRate);

        public override void Init(BgObject bgObject)
        {
            _bgResource = bgObject as BgResource;
            base.Init(bgObject);

            // Helpers are created after base.Init, so any forwarded call made before Init throws
            // on a null helper.
            _compBgDestructibleObject   = new CompBgDestructibleObject(bgObject);
            _compBgInformableObject     = new CompBgInformableObject(bgObject);
            _compBgPlunderableObject    = new CompBgPlunderableObject(bgObject);
            _compBgUpgradableObject     = new CompBgUpgradableObject(bgObject);
        }

        public override void Arrange()
        {
            base.Arrange();

            // Runs after base.Arrange, so the tile points exist when the destructible helper
            // arranges itself.
            _compBgDestructibleObject.Arrange();
        }

        public void Damage(int damage, Vector3 attackDirection)
        {
            _compBgDestructibleObject.Damage(damage, attackDirection);
        }

        public void Destruct()
        {
            _compBgDestructibleObject.Destruct();
        }
        
        public void OnSetTarget()
        {
            _compBgDestructibleObject.OnSetTarget();
        }
        
        public void ShowResource()
        {
            _compBgDestructibleObject.ShowResource();
        }
        
        public void RemoveWreckage()
        {
            _compBgDestructibleObject.RemoveWreckage();
        }
        
        public void ShowDamagedBgObject()
        {
            _compBgDestructibleObject.ShowDamagedBgObject();
        }
        
        public void Inform()
        {
            _compBgInformableObject.Inform();
        }
        
        public void Plunder(float plunderedRatio)
        {
            _compBgPlunderableObject.Plunder(plunderedRatio);
        }
        
        public void DestroyBgPlunderable()
        {
            _compBgPlunderableObject.DestroyBgPlunderable();
        }

        public void Upgrade()
        {
            _compBgUpgradableObject.Upgrade();

            // Stops animation while the upgrade runs; CancelUpgrade and FinishUpgradeNow start it
            // again.
            AnimationStop();
        }

        public void CancelUpgrade()
        {
            _compBgUpgradableObject.CancelUpgrade();
            AnimationStart();
        }

        public void FinishUpgradeNow()
        {
            _compBgUpgradableObject.FinishUpgradeNow();

            AnimationStart();
        }

        public void HideBgUpgradableSign()
        {
            _compBgUpgradableObject.HideBgUpgradableSign();
        }

        public void CheckBgUpgradableSign()
        {
            _compBgUpgradableObject.CheckBgUpgradableSign();
        }

        protected override void OnDestroy()
        {
            // Runs while the helper reference is still set, just before the reference is cleared
            // below.
            _compBgPlunderableObject.DestroyBgPlunderable();

            _bgResource                 = null;
            _compBgDestructibleObject   = null;
            _compBgInformableObject     = null;
            _compBgPlunderableObject    = null;
            _compBgUpgradableObject     = null;
            
            base.OnDestroy();
        }
    }
}
