/*
 * Runs a welcome popup. The close button dequeues it from PopupManager and then calls the handler
 * passed to Init. Closing also requests the daily reward when the player data flags one as due and
 * the login came after the tutorial ended.
 */
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using RenriVo.Manager;

namespace RenriVo.GUI.Popup;

public class WelcomePopup : BasePopup
{
    public delegate void CloseButtonClickDelegate();

    public event CloseButtonClickDelegate closeButtonClilckHandler;

    public struct InitArgument
    {
        public CloseButtonClickDelegate closeButtonClickHandler;
    }

    public override void Init(object arg)
    {
        base.Init(arg);
        // The argument must be a boxed InitArgument, otherwise this cast throws.
        InitArgument argument = (InitArgument)arg;

        closeButtonClilckHandler = argument.closeButtonClickHandler;
    }

    public override void Close()
    {
        base.Close();

        if (Main.instance.myPlayerDataManager.showDailyReward == true && Main.instance.myPlayerDataManager.loginAfterTutorialEnd == true)
        {
            NetworkManager.instance.RequestDailyReward();
        }
    }

    public override void BackButton()
    {
        // The back button dequeues the popup without calling the close handler.
        PopupManager.instance.Dequeue();
    }

    void OnClickCloseButton()
    {
        PopupManager.instance.Dequeue();

        if (closeButtonClilckHandler != null)
        {
            closeButtonClilckHandler();
        }
    }
}
