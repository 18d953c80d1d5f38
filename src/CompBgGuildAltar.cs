/*
 * Adds information and repair behavior to an external guild object by forwarding each interface
 * call to a helper built for the same object in Init. Inform, Repair, CancelRepair and
 * FinishRepairNow only pass through, so Init must run first; OnDestroy drops the helpers.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;

namespace Player.Bg;

public class CompBgGuildAltar : CompBgExternalObject, ICompBgInformable, ICompBgRepairable
{
    #region Private Variables

    private BgGuildAltar _bgGuildAltar;
    private CompBgInformableObject _compBgInformableObject;
    private CompBgRepairableObject _compBgRepairableObject;

    #endregion



    #region Public Methods

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <param name="bgObject">bg object</param>
    public override void Init(BgObject bgObject)
    {
        _bgGuildAltar = bgObject as BgGuildAltar;

        base.Init(bgObject);

        // The helpers are made after base initialization and replaced on every Init call.
        _compBgInformableObject = new CompBgInformableObject(bgObject);
        _compBgRepairableObject = new CompBgRepairableObject(bgObject);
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

    #endregion



    #region Unity Methods

    protected override void OnDestroy()
    {
        _bgGuildAltar = null;
        _compBgInformableObject = null;
        _compBgRepairableObject = null;

        base.OnDestroy();
    }

    #endregion
}
