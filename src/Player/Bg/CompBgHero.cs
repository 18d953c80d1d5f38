/*
 * Abstract base for hero-related external objects: information, repair and upgrade work is handed
 * to three helper objects, all built from the same BgObject in Init. Each interface method
 * forwards directly to its helper. Init must therefore run before any of these methods, or the
 * helper field is still null. OnDestroy clears every reference and then runs the base teardown.
 */
using UnityEngine;
using Player;
using Player.Bg.Interface;
using Player.Common;
using Player.Common.Interface;
using LocalizationSystem;

namespace Player.Bg
{
    public abstract class CompBgHero : CompBgExternalObject, ICompBgInformable, ICompBgRepairable, ICompBgUpgradable
    {
        private BgHero _bgHero;
        private CompBgInformableObject _compBgInformableObject;
        private CompBgRepairableObject _compBgRepairableObject;
        private CompBgUpgradableObject _compBgUpgradableObject;


        
        
        protected CompBgHero()
        {

        }
        
        public override void Init( BgObject bgObject ){

            // The as cast yields null rather than throwing when bgObject is not a BgHero.
            _bgHero = bgObject as BgHero;

            base.Init(bgObject);

            // The helpers are built only after base.Init has finished its setup on the same
            // bgObject.
            _compBgInformableObject = new CompBgInformableObject(bgObject);
            _compBgRepairableObject = new CompBgRepairableObject(bgObject);
            _compBgUpgradableObject = new CompBgUpgradableObject(bgObject);

        }

        public void Inform()
        {
            _compBgInformableObject.Inform();
        }

        public void Repair()
        {
            _compBgRepairableObject.Repair();
        }

        public void CancelRepair()
        {
            _compBgRepairableObject.CancelRepair();
        }

        public void FinishRepairNow()
        {
            _compBgRepairableObject.FinishRepairNow();
        }
        
        #region ICompBgUpgradable implement

        public void Upgrade()
        {
            _compBgUpgradableObject.Upgrade();
        }
        
        public void CancelUpgrade()
        {
            _compBgUpgradableObject.CancelUpgrade();
        }

        public void FinishUpgradeNow()
        {
            _compBgUpgradableObject.FinishUpgradeNow();
        }

        public void HideBgUpgradableSign()
        {
            _compBgUpgradableObject.HideBgUpgradableSign();
        }

        public void CheckBgUpgradableSign()
        {
            _compBgUpgradableObject.CheckBgUpgradableSign();
        }

        #endregion
        
        protected override void OnDestroy()
        {
            _bgHero = null;
            _compBgInformableObject = null;
            _compBgRepairableObject = null;
            _compBgUpgradableObject = null;

            base.OnDestroy();
        }

    }
}
