/*
 * Shows one emblem shop entry and runs its gem purchase. Init resolves the emblem's table entry
 * from the shop item's product id and fills the name, cost, bundle count and thumbnail, so it must
 * run before any click. A click compares the cost with the player's local gem balance and queues
 * either a confirm popup or the not-enough-gems popup. Confirming sends the purchase request with
 * DidPurchaseEmblem as its callback. Only a successful reply deducts the gems, adds the emblems
 * and refreshes the shop's resource display.
 */
using UnityEngine;
using Beebyte.Obfuscator;

using RenriVo;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopEmblemProductItem : MonoBehaviour
	{
		public UILabel productNameLabel;
		
		public UILabel productCostLable;
		
		public UILabel productCntLabel;
		
		public UITexture emblemTexture;
		
		private Player.Hero.EmblemTable _emblemTable;
		
		private Base.ShopTable.ShopItem _shopItem;
		
		public void Init(Base.ShopTable.ShopItem shopItem)
		{
			_shopItem = shopItem;
			_emblemTable = Player.Hero.HeroTable.instance.GetEmblemTable(shopItem.productId);
			productNameLabel.text = _emblemTable.name;
			// Format "#,0" adds group separators and no decimals, e.g. 1500 shows as "1,500" under
			// a comma-grouping culture.
			productCostLable.text = _emblemTable.gemCost.ToString("#,0");
			// The count badge appears only for bundles of two or more; a count of 0 or 1 hides it.
			if (_emblemTable.shopCnt > 1)
			{
				productCntLabel.text = _emblemTable.shopCnt.ToString();
				productCntLabel.gameObject.SetActive(true);
			}
			else
			{
				productCntLabel.gameObject.SetActive(false);
			}
			emblemTexture.mainTexture = _emblemTable.thumbnailTexture;
		}
		
		[SkipRename]
		void OnClickShopProductButton()
		{
			// With a cost of 300, a balance of exactly 300 still opens the confirm popup, while
			// 299 opens the gem-shortage popup.
			if (_emblemTable.gemCost <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
			{
				GUI.Popup.TwoButtonPopup.InitArguments param;
				param = new GUI.Popup.TwoButtonPopup.InitArguments();
				param.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Emblem_Purchase);
				param.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Emblem_BuyAsk), _emblemTable.name);
				param.resourceType = GUI.BaseSystem.BasePopup.ResourceType.GEM;
				param.firstButtonText = _emblemTable.gemCost.ToString();
				param.firstButtonClickHandler = delegate(object arg) {
					// The confirm popup is dequeued before the request goes out, so it is gone
					// while the response is pending.
					GUI.BaseSystem.PopupManager.instance.Dequeue();
					
					Manager.NetworkManager.instance.RequestPurchaseEmblem(_shopItem.productId.ToString(), DidPurchaseEmblem);
				};
				param.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuCancel);
				param.secondButtonClickHandler = delegate(object arg) {
					GUI.BaseSystem.PopupManager.instance.Dequeue();
				};
				GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.TwoButtonPopup>((object)param);
			}
			else
			{
				GUI.Popup.PopupHelper.instance.NeedGemPopup();
			}
		}
		
		void DidPurchaseEmblem(ServerErrorType errorType, object param)
		{
			bool isSuccessPurchaseItem = (bool)param;
			// Only the boolean result decides the outcome; when it is false, no local data,
			// tracking or message is touched.
			if (isSuccessPurchaseItem == true)
			{
				Player.PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
				// Local data follows the server result: the cost leaves the gem balance and
				// shopCnt copies of the emblem enter the inventory.
				Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_emblemTable.gemCost);
				Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.AddEmblem(_emblemTable.id, _emblemTable.shopCnt);
				int useGemAmount = _emblemTable.gemCost;
				// Emblem types without a case below are tracked as NONE.
				Manager.FiveRocksManager.EMBLEM_TYPE emblemType = Manager.FiveRocksManager.EMBLEM_TYPE.NONE;
				switch(_emblemTable.type)
				{
				case Player.Hero.EmblemTable.EmblemType.EMBLEM_GLORY:
					emblemType = Manager.FiveRocksManager.EMBLEM_TYPE.EMBLEM_GLORY;
					break;
				case Player.Hero.EmblemTable.EmblemType.EMBLEM_FIRE:
					emblemType = Manager.FiveRocksManager.EMBLEM_TYPE.EMBLEM_FIRE;
					break;
				case Player.Hero.EmblemTable.EmblemType.EMBLEM_WISDOM:
					emblemType = Manager.FiveRocksManager.EMBLEM_TYPE.EMBLEM_WISDOM;
					break;
				case Player.Hero.EmblemTable.EmblemType.EMBLEM_GREED:
					emblemType = Manager.FiveRocksManager.EMBLEM_TYPE.EMBLEM_GREED;
					break;
				case Player.Hero.EmblemTable.EmblemType.EMBLEM_ADVENTURE:
					emblemType = Manager.FiveRocksManager.EMBLEM_TYPE.EMBLEM_ADVENTURE;
					break;
				}
					
				Manager.FiveRocksManager.instance.TrackUseGem(Manager.FiveRocksManager.GEM_USE_TYPE.BUY_EMBLEM, useGemAmount, null);
				Manager.FiveRocksManager.instance.TrackBuyEmblem(emblemType, _emblemTable.shopCnt, playerData.basicData.level, useGemAmount);
				
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_PurchaseSuccess));
				
				// The shop window's resources are refreshed only when the lookup finds the window.
				GUI.Windows.ShopWindow shopWindow = GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>();
				if (shopWindow != null)
				{
					shopWindow.SetResources();
				}
			}
		}
	}
}
