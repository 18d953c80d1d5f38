/// <summary>
/// Popup showing a required gem amount, with a Finish Now button that calls back to whoever opened
/// it and a button leading to the builder shop. Init reads an InitArguments struct, shows the cost
/// in red when the player's gems fall short, and disables the shop button in guild modes. Finish
/// Now only forwards to the handler and leaves closing to it.
/// </summary>
public class BuilderPopup : BasePopup
{
	#region Public member variables

	public UILabel requiredGemLabel;
	public UIImageButton gotoShopButton;

	#endregion

	#region Public sub-types

	public delegate void FinishNowDelegate(object arg);

	public event FinishNowDelegate finishNowHandler = null;

	public struct InitArguments
	{
		public int requiredGem;
		public BuilderPopup.FinishNowDelegate finishNowHandler;
	}

	#endregion

	#region Private member variables

	string _requiredGemText;

	#endregion

	#region Public methods

	public override void Init(object arg)
	{
		base.Init(arg);

		if(!(arg is InitArguments))
		{
			// Any other argument type keeps the label and handler from an earlier Init.
			return;
		}

		var initArgs = (InitArguments)arg;

		// Example: with 30 gems owned and 50 required, the label becomes "[FF0000]50[-]", NGUI
		// markup for red text. With 50 or more owned it shows a plain "50".
		if(Main.instance.myPlayerDataManager.playerData.GetGem() >= initArgs.requiredGem)
		{
			requiredGemLabel.text = initArgs.requiredGem.ToString();
		}
		else
		{
			requiredGemLabel.text = string.Format("[FF0000]{0}[-]", initArgs.requiredGem);
		}

		// The button is re-enabled first so that a disabled state left by an earlier guild-mode
		// Init does not carry over.
		if(gotoShopButton != null)
				gotoShopButton.isEnabled = true;

		if(Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
		{
			if(gotoShopButton != null)
				gotoShopButton.isEnabled = false;
		}
		
		
		// Assignment replaces any earlier subscriber rather than adding to it.
		finishNowHandler = initArgs.finishNowHandler;
	}

	public override void Close()
	{
		base.Close();
	}

	public override void BackButton()
	{
		OnClickCloseButton();
	}

	#endregion

	#region Private methods

	void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
	}

	void OnClickBuilderShopButton()
	{
		PopupManager.instance.Dequeue();
		WindowManager.instance.PushWindow<ShopWindow>(null, true);
		WindowManager.instance.GetWindow<ShopWindow>().OpenBuilderShop();
	}

	void OnClickFinishNowButton()
	{
		if(finishNowHandler != null)
		{
			// The handler always receives null, and the popup is not dequeued here.
			finishNowHandler(null);
		}
	}

	#endregion
}
