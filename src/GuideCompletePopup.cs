/*
 * Popup with no content of its own; back and the close button both just dequeue it.
 */
using Player;
using LocalizationSystem;

public class GuideCompletePopup : BasePopup
{

	public GuideCompletePopup(){}

	public override void Init(object arg)
	{
		base.Init(arg);
	}

	public override void Close()
	{
		base.Close();
	}

	public override void BackButton()
	{
		PopupManager.instance.Dequeue();
	}

	private void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
	}
}
