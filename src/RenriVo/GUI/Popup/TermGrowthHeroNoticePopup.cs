using LocalizationSystem;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
	/// <summary>
	/// Tells the player that a just summoned growth-term hero is kept for good once it reaches the
	/// level given as the init argument.
	/// </summary>
	public class TermGrowthHeroNoticePopup : BasePopup
	{
		public UILabel descLabel1;
		public UILabel descLabel2;

		public override void Init(object arg)
		{
			base.Init(arg);

			if (!(arg is int))
				return;

			descLabel1.text = LocalizationTable.instance.GetString(LocalizationType.TermGrowthHero_InfoPopupDesc1);
			descLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.TermGrowthHero_InfoPopupDesc2), (int)arg);
		}

		public override void BackButton()
		{
			OnClickCloseButton();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
	}
}
