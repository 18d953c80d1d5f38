using System.Collections.Generic;
using Player.Hero;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;

namespace RenriVo.GUI.Popup
{
	/// <summary>
	/// Confirms buying a term hero outright for the gem price of its level-1 product. The init
	/// argument is the hero id. Once the server accepts, the gems are spent and the hero is kept
	/// for good.
	/// </summary>
	public class TermHeroPurchasePopup : BasePopup
	{
		public UILabel heroNameLabel;
		public UILabel priceLabel;

		private string _heroObjectId;
		private int _priceGem;
		private bool _isRequested;

		public override void Init(object arg)
		{
			base.Init(arg);

			_heroObjectId = arg as string;
			_isRequested = false;

			HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(_heroObjectId);
			if (heroObject == null)
				return;

			_priceGem = HeroTable.instance.GetHeroProductTable(heroObject.heroProductTable.heroType, 1).priceGem;

			heroNameLabel.text = heroObject.heroName;
			priceLabel.text = _priceGem.ToString("#,0");
		}

		public override void BackButton()
		{
			OnClickCloseButton();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickPurchaseButton()
		{
			// A second tap while the request is on its way sends nothing.
			if (_isRequested || string.IsNullOrEmpty(_heroObjectId))
				return;

			if (Main.instance.myPlayerDataManager.playerData.GetGem() < _priceGem)
			{
				PopupManager.instance.Dequeue();
				PopupHelper.instance.NeedGemPopup();
				return;
			}

			_isRequested = true;
			NetworkManager.instance.RequestBuyTermHero(_heroObjectId, ResponseBuyTermHero);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}

		void ResponseBuyTermHero(ServerErrorType errorType, Dictionary<string, object> data)
		{
			_isRequested = false;

			if (errorType != ServerErrorType.NONE)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
				return;
			}

			HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
			HeroObject heroObject = heroData.GetHeroObjectByHeroID(_heroObjectId);
			if (heroObject != null)
			{
				Main.instance.myPlayerDataManager.playerData.UseGem(_priceGem);

				// The hero is kept for good: its expiry timer is dropped and its collection
				// rewards are opened up, as when a growth-term hero reaches its level.
				heroObject.termHeroType = TermHeroType.NONE;
				heroObject.termHeroBuyCount++;
				if (TimerManager.instance.IsTimerExist(heroObject.GetTermTimerId()))
				{
					TimerManager.instance.RemoveTimerItem(heroObject.GetTermTimerId());
				}
				heroData.CheckCollectionObjects(heroObject);
			}

			PopupManager.instance.Dequeue();
			WindowManager.instance.PopWindow();
		}
	}
}
