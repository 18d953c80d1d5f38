using System;
using LocalizationSystem;
using Player.Hero;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
	/// <summary>
	/// Shows a term-limited hero placed in the hero temple: its name and the time left, and for a
	/// term-growth hero the level at which it is kept for good.
	/// </summary>
	public class TermHeroInfoPopup : BasePopup
	{
		public struct InitArgument
		{
			public string heroObjectId;
			public TermHeroType termHeroType;
		}

		public UILabel heroNameLabel;
		public UILabel remainingTimeLabel;
		public UILabel descLabel1;
		public UILabel descLabel2;

		public override void Init(object arg)
		{
			base.Init(arg);

			if (!(arg is InitArgument))
				return;

			InitArgument initArg = (InitArgument)arg;
			HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(initArg.heroObjectId);
			if (heroObject == null)
				return;

			heroNameLabel.text = heroObject.heroName;

			// An expired term shows zero, not a negative time.
			long remainingTime = Math.Max(0L, JWWW.instance.serverTimestamp.GetRemainingTime(heroObject.term_end_ts));
			remainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false));

			bool isTermGrowth = initArg.termHeroType == TermHeroType.TERM_GROWTH;
			descLabel1.gameObject.SetActive(isTermGrowth);
			descLabel2.gameObject.SetActive(isTermGrowth);
			if (isTermGrowth)
			{
				descLabel1.text = LocalizationTable.instance.GetString(LocalizationType.TermGrowthHero_InfoPopupDesc1);
				descLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.TermGrowthHero_InfoPopupDesc2), heroObject.getHeroLevel);
			}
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
