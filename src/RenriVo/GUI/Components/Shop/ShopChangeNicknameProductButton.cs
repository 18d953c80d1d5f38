/*
 * Holds the nickname-change price and its shop item. A click queues a shop-type
 * ChangeNicknamePopup with the price converted to an int, or shows a system message while the
 * item's cooldown is running.
 */
using System;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using LocalizationSystem;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopChangeNicknameProductButton : UnityEngine.MonoBehaviour {
		private string _price;
		private ShopChangeNicknameProductItem _shopChangeNicknameProductItem;

		public void Init(string price, ShopChangeNicknameProductItem shopChangeNicknameProductItem)
		{
			_price = price;
			_shopChangeNicknameProductItem = shopChangeNicknameProductItem;
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickShopProductButton()
		{
			// isPurchase is refreshed every frame by the item's Update. Init must have run first,
			// or the item reference is null.
			if (_shopChangeNicknameProductItem.isPurchase) {
				ChangeNicknamePopup.InitArguments args = new ChangeNicknamePopup.InitArguments ();
				args.type = ChangeNicknamePopup.ChangeNicknameType.SHOP;
				args.price = System.Convert.ToInt32 (_price);
				args.inboxItemId = string.Empty;
				PopupManager.instance.Enqueue<ChangeNicknamePopup> (args, BasePopup.PopupType.NORMAL);
			} else {
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ShieldCoolTime), 5.0f);
			}
		}
	}
}
