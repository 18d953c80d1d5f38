/*
 * Handles clicks on a shield product card. Init accepts the row only if it is a ShieldTable. While
 * the cooldown that matches the shield's duration runs, a click is refused with a system message;
 * otherwise gems are checked and either a confirm popup or the need-gem popup is queued.
 * Confirming sends the purchase request. The reply handler deducts gems, extends the shield end
 * time and starts the matching cooldown, then closes the popup and refreshes the shop tab and the
 * build HUD's shield timer.
 */
using System;
using Beebyte.Obfuscator;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using UnityEngine;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopShieldProductButton : MonoBehaviour
	{
		/// <summary>
		/// The durations tested below equal DAY, 2 × DAY and 7 × DAY, each paired with its own
		/// cooldown field (1, 2, 7).
		/// </summary>
		private const long DAY = 86400000L;

		private ShieldTable _shieldTable;

		/// <summary>
		/// An argument that is not a ShieldTable, null included, leaves the previous row in place.
		/// </summary>
		public void Init(object shopProductTable)
		{
			if (shopProductTable is ShieldTable)
			{
				_shieldTable = (shopProductTable as ShieldTable);
			}
		}

		[SkipRename]
		private void OnClickShopProductButton()
		{
			if (_shieldTable != null)
			{
				ShieldButton();
			}
		}

		private void ShieldButton()
		{
			// Cooldown checks come before the gem check, so a shield on cooldown shows the message
			// even when the player cannot afford it. A duration matching none of the three values
			// goes straight to the gem check.
			if (_shieldTable.duration == 86400000 && Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime1 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ShieldCoolTime), 5f);
			}
			else if (_shieldTable.duration == 172800000 && Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime2 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ShieldCoolTime), 5f);
			}
			else if (_shieldTable.duration == 604800000 && Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime7 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ShieldCoolTime), 5f);
			}
			else if (Convert.ToInt32(_shieldTable.price) <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
			{
				TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
				initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuyShieldPopup_Tiltle);
				initArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuyShieldPopup_ShieldDesc), _shieldTable.price);
				initArguments.resourceType = BasePopup.ResourceType.GEM;
				initArguments.firstButtonText = _shieldTable.price.ToString();
				initArguments.firstButtonClickHandler = ConfirmPurchaseShield;
				initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
				initArguments.secondButtonClickHandler = CancelPurchaseShield;
				PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
			}
			else
			{
				Popup.PopupHelper.instance.NeedGemPopup();
			}
		}

		private void ConfirmPurchaseShield(object param)
		{
			NetworkManager.instance.RequestPurchaseShield(_shieldTable.productId.ToString(), DidConfirmPurchaseShield);
		}

		/// <summary>
		/// result must be a boxed bool. The popup is closed and the shop tab and HUD timer are
		/// refreshed whether or not the purchase went through.
		/// </summary>
		private void DidConfirmPurchaseShield(ServerErrorType errorType, object result)
		{
			bool isPurchased = (bool)result;
			Player.Basic.BasicData basicData = Controller.Main.instance.myPlayerDataManager.playerData.basicData;
			if (isPurchased)
			{
				basicData.UseGem(Convert.ToInt32(_shieldTable.price));
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_SHIELD, Convert.ToInt32(_shieldTable.price), null);
				// An expired shield restarts from now, while an active one is extended. For
				// example, an end time 1000 ahead of now plus duration D gives now + 1000 + D.
				if (basicData.shieldEndTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					basicData.shieldEndTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _shieldTable.duration;
				}
				else
				{
					basicData.shieldEndTime += _shieldTable.duration;
				}
				// Only the cooldown matching this duration restarts, counted from now rather than
				// from the shield's end.
				if (_shieldTable.duration == 86400000)
				{
					basicData.shieldCoolTime1 = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _shieldTable.cooldown;
				}
				else if (_shieldTable.duration == 172800000)
				{
					basicData.shieldCoolTime2 = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _shieldTable.cooldown;
				}
				else if (_shieldTable.duration == 604800000)
				{
					basicData.shieldCoolTime7 = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _shieldTable.cooldown;
				}
				NguiController.instance.buildHud.GetComponent<Hud.BuildHud>().isChangedShieldTime = true;
			}
			PopupManager.instance.Dequeue();
			WindowManager.instance.GetWindow<ShopWindow>().RefreshCurrentTab();
			Hud.BuildHud component = NguiController.instance.buildHud.GetComponent<Hud.BuildHud>();
			// Rewrite the HUD shield label at once from the updated shieldEndTime.
			component.remainShieldTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(basicData.shieldEndTime), false);
		}

		private void CancelPurchaseShield(object result)
		{
			PopupManager.instance.Dequeue();
		}
	}
}
