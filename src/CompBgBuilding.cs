/*
 * Abstract base for building components that routes damage, information and upgrade calls to three
 * helper objects built in Init from the building's BgObject. Init has to run first, because the
 * helpers are null until then. Upgrade calls also control the building's animation: starting an
 * upgrade stops it, and cancelling or finishing the upgrade at once starts it again.
 */
using UnityEngine;

using Player.Bg.Interface;

public abstract class CompBgBuilding : CompBgTileObject, ICompBgDestructible, ICompBgInformable, ICompBgUpgradable
{
    private Player.Bg.BgBuilding _bgBuilding;

    private Player.Bg.CompBgDestructibleObject _compBgDestructibleObject;
    private Player.Bg.CompBgInformableObject _compBgInformableObject;
    private Player.Bg.CompBgUpgradableObject _compBgUpgradableObject;
    

    protected CompBgBuilding()

    {

    }

    public override void Init(Player.Bg.BgObject bgObject)
    {
        _bgBuilding = bgObject as Player.Bg.BgBuilding;
        base.Init(bgObject);

        _compBgDestructibleObject = new Player.Bg.CompBgDestructibleObject(bgObject);
        _compBgInformableObject = new Player.Bg.CompBgInformableObject(bgObject);
        _compBgUpgradableObject = new Player.Bg.CompBgUpgradableObject(bgObject);
    }

    public override void Arrange()
    {
        base.Arrange();

        _compBgDestructibleObject.Arrange();
    }

    /// <summary>
    /// Virtual so a subclass can add behaviour around damage; by default it only forwards to the
    /// destructible helper.
    /// </summary>
    public virtual void Damage(int damage, Vector3 attackDirection)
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

        // The building's animation stops when an upgrade starts.
        AnimationStop();
    }

    public void CancelUpgrade()
    {
        _compBgUpgradableObject.CancelUpgrade();

        AnimationStart();
    }

    /// <summary>
    /// Finishing the upgrade at once, like cancelling it, restarts the animation that Upgrade
    /// stopped.
    /// </summary>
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
        _bgBuilding = null;

        _compBgDestructibleObject = null;
        _compBgInformableObject = null;
        _compBgUpgradableObject = null;

        base.OnDestroy();
    }
}
