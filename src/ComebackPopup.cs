/*
 * Popup that forwards its close button to a handler supplied in InitArgument. On Close it requests
 * the daily reward when the player data manager has both showDailyReward and loginAfterTutorialEnd
 * set.
 */
using LocalizationSystem;
using LitJson;

using Player.Hero;

public class ComebackPopup : BasePopup
{
	public delegate void CloseButtonClickDelegate();

	public event CloseButtonClickDelegate	closeButtonClilckHandler		= null;

	public struct InitArgument
	{
		public CloseButtonClickDelegate closeButtonClickHandler;
	}

	public override void Init(object arg)
	{
		base.Init(arg);
		// This is an unboxing cast, so arg must be an InitArgument; null or any other type throws.
		InitArgument initArg = (InitArgument)arg;

		closeButtonClilckHandler = initArg.closeButtonClickHandler;
	}

	public override void Close()
	{
		base.Close();

		if (Main.instance.myPlayerDataManager.showDailyReward && Main.instance.myPlayerDataManager.loginAfterTutorialEnd)
		{
			NetworkManager.instance.RequestDailyReward();
		}
	}

	public override void BackButton()
	{
		// Back dequeues without calling closeButtonClilckHandler. Only the close button invokes
		// it, and only after dequeueing.
		PopupManager.instance.Dequeue ();
	}

	void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
		
		if(closeButtonClilckHandler != null)
		{
			closeButtonClilckHandler();
		}
	}
}
