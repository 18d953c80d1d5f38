/*
 * Storage building with the same four forwarded helpers as a resource building, plus a fill-level
 * sprite. The sprite is found under resourceGo by the table's resource name and switched among
 * four sprite ids. It compares either the object's store rate or a caller-supplied rate against
 * four percentage thresholds from ConfigDataTable, highest first.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using UnityEngine;
using Player.Bg.Interface;

namespace Player.Bg
{
    // Storage Component.
    public abstract class CompBgStorage : CompBgTileObject,
        ICompBgDestructible, ICompBgInformable, ICompBgPlunderable, ICompBgUpgradable
    {
        private BgStorage _bgStorage;
        /// <summary>
        /// Stays null when the named child is missing; both state methods then return immediately.
        /// </summary>
        private JSprite _storageStateSprite;

        private CompBgDestructibleObject _compBgDestructibleObject;
        private CompBgInformableObject _compBgInformableObject;
        private CompBgPlunderableObject _compBgPlunderableObject;
        private CompBgUpgradableObject _compBgUpgradableObject;

        public override void Init(BgObject bgObject)
        {
            _bgStorage = bgObject as BgStorage;
            base.Init(bgObject);

            _compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
            _compBgInformableObject   = new CompBgInformableObject(bgObject);
            _compBgPlunderableObject  = new CompBgPlunderableObject(bgObject);
            _compBgUpgradableObject   = new CompBgUpgradableObject(bgObject);

            // resourceGo must already be set here or this line throws; a missing child only ends
            // Init early.
            var resourceComponent = resourceGo.transform.FindChild(_bgResourceTable.resourceName + "_Prefab");
            if (resourceComponent == null) return;

            _storageStateSprite = resourceComponent.GetComponent<JSprite>();
            
            // Sets the initial sprite from the current store rate once the sprite is found.
            UpdateStorageState();
        }

        public override void Arrange()
        {
            base.Arrange();

            _compBgDestructibleObject.Arrange();
        }
        
        /// <summary>
        /// Thresholds are percentages, so they are scaled by 0.01. Example: with full at 100 and
        /// high at 70, a rate of 0.75 fails 1.0 and passes 0.70, selecting "03". A rate below the
        /// empty threshold matches no branch and leaves the sprite unchanged.
        /// </summary>
        public void UpdateStorageState()
        {
            if (_storageStateSprite == null) return;

            float storeRate = _bgStorage.storeRate;

            if (storeRate >= ConfigDataTable.instance.bgStorageFullRate * 0.01f)
            {
                // Writes both the stored main id and the displayed sprite so they stay in step.
                _storageStateSprite.mainSpriteId = "04";
                _storageStateSprite.SetSprite("04");
            }
            else if (storeRate >= ConfigDataTable.instance.bgStorageHighRate * 0.01f)
            {
                _storageStateSprite.mainSpriteId = "03";
                _storageStateSprite.SetSprite("03");
            }
            else if (storeRate >= ConfigDataTable.instance.bgStorageLowRate * 0.01f)
            {
                _storageStateSprite.mainSpriteId = "02";
                _storageStateSprite.SetSprite("02");
            }
            else if (storeRate >= ConfigDataTable.instance.bgStorageEmptyRate * 0.01f)
            {
                _storageStateSprite.mainSpriteId = "01";
                _storageStateSprite.SetSprite("01");
            }
        }

        /// <summary>
        /// Uses the same threshold ladder as UpdateStorageState, but with the rate passed in rather
        /// than the object's own store rate.
        /// </summary>
        public void UpdatePlunderedStorageState(float currentStoreRate)
        {
            if (_storageStateSprite == null) return;

            if (currentStoreRate >= ConfigDataTable.instance.bgStorageFullRate * 0.01f)
            {
                _storageStateSprite.mainSpriteId = "04";
                _storageStateSprite.SetSprite("04");
            }
            else if (currentStoreRate >= ConfigDataTable.instance.bgStorageHighRate * 0.01f)
            {
                _storageStateSprite.mainSpriteId = "03";
                _storageStateSprite.SetSprite("03");
            }
            else if (currentStoreRate >= ConfigDataTable.instance.bgStorageLowRate * 0.01f)
            {
                _storageStateSprite.mainSpriteId = "02";
                _storageStateSprite.SetSprite("02");
            }
            else if (currentStoreRate >= ConfigDataTable.instance.bgStorageEmptyRate * 0.01f)
            {
                _storageStateSprite.mainSpriteId = "01";
                _storageStateSprite.SetSprite("01");
            }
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
            // Unlike CompBgResource, the upgrade calls here do not touch the animation hooks.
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

        protected override void OnDestroy()
        {
            // Called before the helper references are cleared, as in CompBgResource.
            _compBgPlunderableObject.DestroyBgPlunderable();

            _bgStorage                  = null;
            _storageStateSprite         = null;
            _compBgDestructibleObject   = null;
            _compBgInformableObject     = null;
            _compBgPlunderableObject    = null;
            _compBgUpgradableObject     = null;

            base.OnDestroy();
        }
    }
}
