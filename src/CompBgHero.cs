/*
 * Abstract base for hero objects on the board that gives each one information and repair
 * behaviour. Init builds one helper per capability from the same BgObject, and the public members
 * forward to those helpers. OnDestroy clears the references before the base teardown.
 */
using Player.Bg;
using Player.Bg.Interface;

public abstract class CompBgHero : CompBgExternalObject,
    ICompBgInformable,
    ICompBgRepairable
{
    BgHero _bgHero = null;
    CompBgInformableObject _compBgInformableObject = null;
    CompBgRepairableObject _compBgRepairableObject = null;

    //--

    protected CompBgHero()
    {
    }

    //------------------------------------------------------------------------------

    public override void Init( BgObject bgObject )
    {
        _bgHero = bgObject as BgHero;

        base.Init( bgObject );

        _compBgInformableObject = new CompBgInformableObject( bgObject );
        _compBgRepairableObject = new CompBgRepairableObject( bgObject );
    }

    //------------------------------------------------------------------------------

    public void Inform()
    {
        _compBgInformableObject.Inform();
    }

    //------------------------------------------------------------------------------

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
    protected override void OnDestroy()
    {
        _bgHero = null;
        _compBgInformableObject = null;
        _compBgRepairableObject = null;

        base.OnDestroy();
    }
}
