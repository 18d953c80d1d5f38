/*
 * Handles a hell gate object. It forwards information, repair and upgrade calls to helpers built
 * in Init, and shows a key touch button that enters move mode. UpdateInformationUi picks the info
 * UI type from the repaired state and the player's remaining key count. ActivateInformationUi then
 * builds or reuses the button and places it on screen.
 */
using Player.Bg;
using Player.Bg.Interface;
using RenriVo.Controller;
using RenriVo.GUI;

namespace Player.Bg;

public sealed class CompBgHellGate : CompBgExternalObject,
    ICompBgInformable,
    ICompBgRepairable,
    ICompBgUpgradable
{
    private BgHellGate _bgHellGate = null;
    private CompBgInformableObject _compBgInformableObject = null;
    /// <summary>
    /// Key availability seen when the button was last set up; a change forces the button to be set
    /// up again.
    /// </summary>
    private bool _isRemainingKey = false;

    private CompBgUpgradableObject _compBgUpgradableObject = null;
    private CompBgRepairableObject _compBgRepairableObject = null;

    //------------------------------------------------------------------------------
    // override
    //------------------------------------------------------------------------------

    public override void Init( BgObject bgObject )
    {
        _bgHellGate = bgObject as BgHellGate;

        base.Init( bgObject );

        _compBgInformableObject = new CompBgInformableObject( bgObject );
        _compBgRepairableObject = new CompBgRepairableObject( bgObject );
        _compBgUpgradableObject = new CompBgUpgradableObject( bgObject );
    }

    //------------------------------------------------------------------------------

    public void Inform()
    {
        _compBgInformableObject.Inform();
    }

    //------------------------------------------------------------------------------

    public override void RunTouchAction()
    {
        // 이동모드 진입
        Main.instance.buildController.EnterMoveMode( _bgHellGate );
    }

    //------------------------------------------------------------------------------

    protected override bool UpdateInformationUi()
    {
        if( base.UpdateInformationUi() == false )
        {
            return false;
        }

        // The key button is offered only when the gate is repaired and at least one key remains;
        // otherwise no info UI type is set.
        if( _bgHellGate.isRepaired == true )
        {
            if( Main.instance.myPlayerDataManager.playerData.specialMissionData.remainingKeyCount > 0 )
            {
                infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;
            }
            else
            {
                infoUiType = InfoUiType.NONE;
            }
        }
        else
        {
            infoUiType = InfoUiType.NONE;
        }

        return true;
    }

    //------------------------------------------------------------------------------

    public override bool ActivateInformationUi()
    {
        if( base.ActivateInformationUi() == false )
        {
            return false;
        }

        if( infoUiType == InfoUiType.TOUCH_ACITON_BUTTON )
        {
            int remainingKeyCount = Main.instance.myPlayerDataManager.playerData.specialMissionData.remainingKeyCount;

            // The button is fetched and configured when none is cached or when key availability
            // has flipped since last time, for example a stored flag of true while the count is
            // now 0. Otherwise the cached button is only repositioned.
            if( ( _touchActionButton == null ) || ( _isRemainingKey != ( remainingKeyCount > 0 ) ) )
            {
                _touchActionButton = NguiController.instance.GetTouchActionButton( _bgHellGate.id );
                _touchActionButton.SetForegroundSprite( "HudBgMenuIcon_Key" );
                _touchActionButton.AddTouchActionHandler( RunTouchAction );
                _touchActionButton.SetBackgroundState( true );
                _touchActionButton.Activate( true );
            }

            _isRemainingKey = ( remainingKeyCount > 0 );

            NguiController.instance.TransformWorldToNGUI( _touchActionButton.transform, touchActionButtonPos );
            // This path returns false after placing the button, while other info UI types return
            // true.
            return false;
        }

        return true;
    }

    //------------------------------------------------------------------------------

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
        _bgHellGate = null;
        _compBgInformableObject = null;
        _compBgUpgradableObject = null;
        _compBgRepairableObject = null;

        base.OnDestroy();
    }
}
