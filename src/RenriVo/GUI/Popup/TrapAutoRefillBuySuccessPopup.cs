using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
	/// <summary>
	/// Tells that trap auto refill was bought or collected, with its term and the time left; the
	/// one button closes it.
	/// </summary>
	public class TrapAutoRefillBuySuccessPopup : BasePopup
	{
		public struct InitArguments
		{
			public string titleText;
			public string descText;
			public string remainingTimeText;
			public string buttonText;
		}

		public UILabel titleLabel;
		public UILabel descLabel;
		public UILabel remainingTimeLabel;
		public UILabel buttonLabel;

		public override void Init(object arg)
		{
			base.Init(arg);

			if (!(arg is InitArguments))
				return;

			InitArguments initArg = (InitArguments)arg;
			titleLabel.text = initArg.titleText;
			descLabel.text = initArg.descText;
			remainingTimeLabel.text = initArg.remainingTimeText;
			buttonLabel.text = initArg.buttonText;
		}

		public override void BackButton()
		{
			OnClickButton();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickButton()
		{
			PopupManager.instance.Dequeue();
		}
	}
}
