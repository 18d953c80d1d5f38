/*
 * Builder's hut component that forwards destructible and informable behaviour to helper objects
 * built from the same BgObject. Init must run before any other member, since the helpers are only
 * created there. Arrange runs the base arrangement first and then the destructible helper's.
 */
using UnityEngine;

using Player.Bg;
using Player.Bg.Interface;

public sealed class CompBgBuildersHut : CompBgTileObject, ICompBgDestructible, ICompBgInformable
{
    private BgBuildersHut _bgBuildersHut;

    private CompBgDestructibleObject _compBgDestructibleObject;
    private CompBgInformableObject _compBgInformableObject;
    
    

    public CompBgBuildersHut()

    {

    }

    public override void Init(BgObject bgObject)
    {
        _bgBuildersHut = bgObject as BgBuildersHut;
        base.Init(bgObject);

        // Both helpers wrap the same bgObject that base.Init received, so damage and information
        // calls act on one object.
        _compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
        _compBgInformableObject = new CompBgInformableObject(bgObject);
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

    protected override void OnDestroy()
    {
        // The typed hut reference and both helpers are dropped before base cleanup runs.
        _bgBuildersHut = null;

        _compBgDestructibleObject = null;
        _compBgInformableObject = null;

        base.OnDestroy();
    }
}
