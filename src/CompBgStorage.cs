/*
 * Drives a storage building's view. After the shared tile setup from CompBgTileObject, Init builds
 * four helper objects, and the destruction, info, plunder and upgrade interface methods forward to
 * them. A fill-level sprite is swapped as the stored rate crosses thresholds read from
 * ConfigDataTable. Init must run before any forwarding method, since each one uses a helper it
 * creates. OnDestroy releases the plunder helper before dropping all references.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;

public abstract class CompBgStorage :
    CompBgTileObject
    ,ICompBgDestructible
    ,ICompBgInformable
    ,ICompBgPlunderable
    ,ICompBgUpgradable
{
    /// <summary>
    /// Init's BgObject cast to BgStorage; null if the object is some other type.
    /// </summary>
    private BgStorage _bgStorage;
    /// <summary>
    /// Child sprite that shows the fill level. When the model has no matching child it stays null,
    /// and both update methods then return at once.
    /// </summary>
    private JSprite _storageStateSprite;

    /// <summary>
    /// These helpers hold the real behaviour behind the implemented interfaces; the public methods
    /// below only delegate to them.
    /// </summary>
    private CompBgDestructibleObject _compBgDestructibleObject;
    private CompBgInformableObject _compBgInformableObject;
    private CompBgPlunderableObject _compBgPlunderableObject;
    private CompBgUpgradableObject _compBgUpgradableObject;

    public override void Init(BgObject bgObject)
    {
        _bgStorage = bgObject as BgStorage;
        // base.Init creates or reuses resourceGo, so the child lookup below has to come after it.
        base.Init(bgObject);

        _compBgDestructibleObject  = new CompBgDestructibleObject(bgObject);
        _compBgInformableObject    = new CompBgInformableObject(bgObject);
        _compBgPlunderableObject   = new CompBgPlunderableObject(bgObject);
        _compBgUpgradableObject    = new CompBgUpgradableObject(bgObject);

        // The fill sprite lives on a child named after the resource plus a _Prefab suffix. Without
        // that child Init stops here, but the helpers above already exist.
        Transform targetTransform = resourceGo.transform.FindChild(_bgResourceTable.resourceName + "_Prefab");
        if(targetTransform == null)
        {
            return;
        }
        _storageStateSprite = targetTransform.GetComponent<JSprite>();
        // Sets the starting sprite from the current store rate.
        UpdateStorageState();
    }

    public override void Arrange()
    {
        base.Arrange();
        _compBgDestructibleObject.Arrange();
    }

    /// <summary>
    /// Picks a sprite id by testing storeRate against the thresholds from highest to lowest. Each
    /// config value is divided by 100, so a high rate of 70 becomes 0.7, and a storeRate of 0.75
    /// shows "03" unless the full threshold is also met. Below the empty threshold no branch
    /// matches, and the sprite keeps its previous id.
    /// </summary>
    public void UpdateStorageState()
    {
        if(_storageStateSprite == null)
        {
            return;
        }

        float storeRate = _bgStorage.storeRate;
        if (storeRate >= ConfigDataTable.instance.bgStorageFullRate / 100f)
        {
            _storageStateSprite.mainSpriteId = "04";
            _storageStateSprite.SetSprite("04");
        }
        else if (storeRate >= ConfigDataTable.instance.bgStorageHighRate / 100f)
        {
            _storageStateSprite.mainSpriteId = "03";
            _storageStateSprite.SetSprite("03");
        }
        else if (storeRate >= ConfigDataTable.instance.bgStorageLowRate / 100f)
        {
            _storageStateSprite.mainSpriteId = "02";
            _storageStateSprite.SetSprite("02");
        }
        else if (storeRate >= ConfigDataTable.instance.bgStorageEmptyRate / 100f)
        {
            _storageStateSprite.mainSpriteId = "01";
            _storageStateSprite.SetSprite("01");
        }
    }

    /// <summary>
    /// Uses the same threshold ladder as UpdateStorageState, but with a rate the caller passes in
    /// instead of the storage's own storeRate.
    /// </summary>
    public void UpdatePlunderedStorageState(float currentStoreRate)
    {
        if (_storageStateSprite == null) return;

        if (currentStoreRate >= ConfigDataTable.instance.bgStorageFullRate / 100f)
        {
            _storageStateSprite.mainSpriteId = "04";
            _storageStateSprite.SetSprite("04");
        }
        else if (currentStoreRate >= ConfigDataTable.instance.bgStorageHighRate / 100f)
        {
            _storageStateSprite.mainSpriteId = "03";
            _storageStateSprite.SetSprite("03");
        }
        else if (currentStoreRate >= ConfigDataTable.instance.bgStorageLowRate / 100f)
        {
            _storageStateSprite.mainSpriteId = "02";
            _storageStateSprite.SetSprite("02");
        }
        else if (currentStoreRate >= ConfigDataTable.instance.bgStorageEmptyRate / 100f)
        {
            _storageStateSprite.mainSpriteId = "01";
            _storageStateSprite.SetSprite("01");
        }
    }

    /// <summary>
    /// Each destruction-related call goes straight to the destructible helper.
    /// </summary>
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

    /// <summary>
    /// plunderedRatio is passed unchanged to the plunder helper.
    /// </summary>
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

    /// <summary>
    /// Releases the plunder helper's state while it still exists, then clears references. The base
    /// class then destroys animation clips and empties the path node list.
    /// </summary>
    protected override void OnDestroy()
    {
        _compBgPlunderableObject.DestroyBgPlunderable();
        _bgStorage = null;
        _storageStateSprite = null;

        _compBgDestructibleObject  = null;
        _compBgInformableObject    = null;
        _compBgPlunderableObject   = null;
        _compBgUpgradableObject    = null;
        base.OnDestroy();
    }
}
