/*
 * Presents a town hall. After the shared tile setup it finds door and effect anchors on the model
 * and builds destructible, informable, upgradable and plunderable helpers, then forwards each
 * interface call to them. Mission town halls also get a skull effect on the effect anchor. Plunder
 * calls check for a missing helper, and OnDestroy releases the plunder helper before dropping
 * references.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;

public sealed class CompBgTownHall :
    CompBgTileObject
    ,ICompBgDestructible
    ,ICompBgInformable
    ,ICompBgPlunderable
    ,ICompBgUpgradable
{
    private BgTownHall _bgTownHall;

    private Transform _transDoorPos;
    private Transform _transEffectPos;

    private CompBgDestructibleObject _compBgDestructibleObject;
    private CompBgInformableObject _compBgInformableObject;
    private CompBgUpgradableObject _compBgUpgradableObject;
    private CompBgPlunderableObject _compBgPlunderableObject;

    /// <summary>
    /// Falls back to Vector3.zero when the model has no doorposition child.
    /// </summary>
    public override Vector3 doorPos { get { return _transDoorPos != null ? _transDoorPos.position : Vector3.zero; } }

    public override void Init(BgObject bgObject)
    {
        _bgTownHall = bgObject as BgTownHall;

        base.Init(bgObject);
        _transEffectPos = resourceGo.transform.FindChild("effectposition");
        _transDoorPos   = resourceGo.transform.FindChild("doorposition");

        _compBgDestructibleObject  = new CompBgDestructibleObject(bgObject);
        _compBgInformableObject    = new CompBgInformableObject(bgObject);
        _compBgUpgradableObject    = new CompBgUpgradableObject(bgObject);
        _compBgPlunderableObject   = new CompBgPlunderableObject(bgObject);

        // The effect is played at the origin, then reparented to the anchor, and its local
        // position is reset so it sits on the anchor.
        if(bgObject.bgType == BgType.MISSIONTOWNHALL && _transEffectPos != null)
        {
            var effectGo = JEffect.instance.Play("Mission_Skull", Vector3.zero, Quaternion.identity, Vector3.one);
            effectGo.transform.parent = _transEffectPos;
            effectGo.transform.localPosition = Vector3.zero;
        }
    }

    public override void Arrange()
    {
        base.Arrange();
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
    /// Ignored before Init has created the plunder helper and after OnDestroy has cleared it.
    /// </summary>
    public void Plunder(float plunderedRatio)
    {
        if(_compBgPlunderableObject != null)
        {
            _compBgPlunderableObject.Plunder(plunderedRatio);
        }
    }

    public void DestroyBgPlunderable()
    {
        if(_compBgPlunderableObject != null)
        {
            _compBgPlunderableObject.DestroyBgPlunderable();
        }
    }

    /// <summary>
    /// Releases plunder state first, while the helper still exists.
    /// </summary>
    protected override void OnDestroy()
    {
        if(_compBgPlunderableObject != null)
        {
            _compBgPlunderableObject.DestroyBgPlunderable();
        }

        _bgTownHall = null;
        _transDoorPos = null;
        _transEffectPos = null;

        _compBgDestructibleObject  = null;
        _compBgInformableObject    = null;
        _compBgUpgradableObject    = null;
        _compBgPlunderableObject   = null;
        base.OnDestroy();
    }
}
