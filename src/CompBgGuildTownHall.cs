/*
 * Presents a guild town hall tile as destructible, informable, plunderable and upgradable by
 * holding one helper object per capability and forwarding each interface call to it. Init must run
 * first. It resolves the door and effect child transforms under resourceGo and builds all four
 * helpers from the same BgObject, so every later call reaches helpers that share that object.
 * Arrange and OnDestroy add only the steps the helpers need beyond the base class.
 */
using Player.Bg;
using UnityEngine;

namespace Player.Bg;

public sealed class CompBgGuildTownHall : CompBgTileObject,
    Player.Bg.Interface.ICompBgDestructible,
    Player.Bg.Interface.ICompBgInformable,
    Player.Bg.Interface.ICompBgPlunderable,
    Player.Bg.Interface.ICompBgUpgradable
{
    BgGuildTownHall _bgGuildTownHall = null;
    Transform _transDoorPos = null;
    Transform _transEffectPos = null;

    CompBgDestructibleObject _compBgDestructibleObject = null;
    CompBgInformableObject _compBgInformableObject = null;
    CompBgUpgradableObject _compBgUpgradableObject = null;
    CompBgPlunderableObject _compBgPlunderableObject = null;

    public override Vector3 doorPos
    {
        get
        {
            // The door marker is optional. Without a "doorposition" child the property yields the
            // world origin instead of failing.
            if (_transDoorPos != null)
                return _transDoorPos.position;
            else
                return Vector3.zero;
        }
    }

    //--------------------------------------------------

    public override void Init(BgObject bgObject)
    {
        // The as-cast yields null when the object is some other BgObject type. It is taken before
        // base.Init runs.
        _bgGuildTownHall = bgObject as BgGuildTownHall;

        base.Init(bgObject);

        _transEffectPos = resourceGo.transform.FindChild("effectposition");
        _transDoorPos = resourceGo.transform.FindChild("doorposition");

        // Each helper receives the same BgObject, so destructible, informable, upgradable and
        // plunderable behaviour all act on one shared model.
        _compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
        _compBgInformableObject = new CompBgInformableObject(bgObject);
        _compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
        _compBgPlunderableObject = new CompBgPlunderableObject(bgObject);
    }

    //--------------------------------------------------

    public override void Arrange()
    {
        base.Arrange();

        // Only the destructible helper takes part in arranging; the other three have no arrange
        // step here.
        _compBgDestructibleObject.Arrange();
    }

    //--------------------------------------------------

    protected override void OnDestroy()
    {
        // Runs first because the helper references are cleared just below, after which the
        // plunderable state could no longer be torn down.
        _compBgPlunderableObject.DestroyBgPlunderable();

        _bgGuildTownHall = null;
        _transDoorPos = null;
        _transEffectPos = null;

        _compBgDestructibleObject = null;
        _compBgInformableObject = null;
        _compBgUpgradableObject = null;
        _compBgPlunderableObject = null;

        base.OnDestroy();
    }

    //--------------------------------------------------

    public void Damage( int damage, Vector3 attackDirection )
    {
        // This and the following public methods hold no logic of their own; each is a one-line
        // forward to the helper that owns that capability.
        _compBgDestructibleObject.Damage( damage, attackDirection );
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

    public void Plunder( float plunderedRatio )
    {
        _compBgPlunderableObject.Plunder( plunderedRatio );
    }

    public void DestroyBgPlunderable()
    {
        _compBgPlunderableObject.DestroyBgPlunderable();
    }
}
