/*
 * Drives the shop button for one building product. Init stores the product table and derives the
 * level-one table whose prices and build limit are checked. The click handler is blocked while the
 * tutorial is incomplete and shop touch is not yet allowed. Otherwise it runs CheckCanBuild and
 * either starts placement through the build controller or shows a message for the failing
 * condition. When the showMissionShop setting is on, placement always starts and the check result
 * is ignored.
 */
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using Player.Bg;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopBgProductButton : UnityEngine.MonoBehaviour {
		/// <summary>
		/// Copied from the table in Init and used for the townhall-limit lookup after a failed
		/// check.
		/// </summary>
		private Player.Bg.BgType _bgType;
		private Player.Bg.BgProductTable _bgProductTable;
		/// <summary>
		/// The level-one table is the next upgrade table for a level-0 entry, and the entry itself
		/// otherwise. Its prices and limits drive every check, while TryProduct receives
		/// _bgProductTable.
		/// </summary>
		private Player.Bg.BgProductTable _levelOneProductTable;


		/// <summary>
		/// An argument that is not a BgProductTable leaves the fields unchanged. On a fresh button
		/// they stay null, so clicks do nothing.
		/// </summary>
		public void Init (object shopProductTable)
		{
			if (shopProductTable is Player.Bg.BgProductTable) {
				_bgProductTable = shopProductTable as Player.Bg.BgProductTable;

				_bgType = _bgProductTable.bgType;
				if (_bgProductTable.level < 1) {
					_levelOneProductTable = Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable (_bgProductTable);
				} else {
					_levelOneProductTable = _bgProductTable;
				}

			} else {

			}
		}


		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickShopProductButton ()
		{
			if (_bgProductTable != null) {
				if (!Main.instance.myPlayerDataManager.isTutorialComplete && !Main.instance.tutorialController.isShopProductTouchAllowed) {
					// tutorial is incomplete and touch is not allowed yet.
					return;
				}

				BgProductButton ();
			} else {

			}
		}


		void BgProductButton ()
		{
			// The check runs before the settings branch, but with showMissionShop on its result is
			// not used.
			TryProductResult tryProductResult = CheckCanBuild (_levelOneProductTable);

			if (Base.Settings.instance.renriVoSettings.showMissionShop) {
				// buy instantly and go out(mainly for test)
				if (Main.instance.buildController.state == Controller.MainController.BaseController.StateType.TRY_PRODUCT) {
					Main.instance.buildController.QuitTryProduct ();
				}

				// This path pops one window, while the success path pops all windows.
				WindowManager.instance.PopWindow (null);

				// The quarter-map camera parent is activated before placement, in case a window
				// had hidden it.
				if (!Main.instance.quarterMapSubController.quarterMapCameraParentGo.activeSelf) {
					Main.instance.quarterMapSubController.quarterMapCameraParentGo.SetActive (true);
				}

				NguiController.instance.ActivateHud (NguiController.HudType.Build);
				Main.instance.buildController.TryProduct (_bgProductTable);
			} else if (tryProductResult == TryProductResult.SUCCESS) {
				if (Main.instance.buildController.state == Controller.MainController.BaseController.StateType.TRY_PRODUCT) {
					Main.instance.buildController.QuitTryProduct ();
				}

				WindowManager.instance.PopAllWindow ();

				if (!Main.instance.quarterMapSubController.quarterMapCameraParentGo.activeSelf) {
					Main.instance.quarterMapSubController.quarterMapCameraParentGo.SetActive (true);
				}

				// The gem price is written to tempGem only when the button has a parent and the
				// price is nonzero. A zero price leaves the earlier tempGem value in place.
				if (transform.parent != null) {
					int gem = _levelOneProductTable.priceGem;
					if (gem != 0) {
						Main.instance.myPlayerDataManager.playerData.basicData.tempGem = gem;
					}
				}

				NguiController.instance.ActivateHud (NguiController.HudType.Build);

				// close Bg menu before TryProduct call
				if (NguiController.instance.bgMenuUi.gameObject.activeSelf) {
					// do not need deactivate BgPreviewWindowController. It'll be deactivated automatically.
					NguiController.instance.bgMenuUi.CloseBgMenu ();
				}

				Main.instance.buildController.TryProduct (_bgProductTable);
			} else if (tryProductResult == TryProductResult.INSUFFICIENT_TOWNHALL_LEVEL) {
				// -1 means no further townhall level raises the cap for this type, so the
				// max-count message is shown. Otherwise that level is inserted into the upgrade
				// message.
				int levelNeedCompleteFestival = Main.instance.myPlayerDataManager.playerData.bgData.GetNextTownhallLevelWithIncreasedMaxBgCount (_bgType);

				if (levelNeedCompleteFestival == -1) {
					NguiController.instance.SystemMessage (LocalizationTable.instance.GetString(LocalizationType.SystemMessage_MaxBuildCount), 5.0f);
				} else {
					NguiController.instance.SystemMessage (string.Format (LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UpgradeTownhall), levelNeedCompleteFestival), 5.0f);
				}
			} else if (tryProductResult == TryProductResult.INSUFFICIENT_RESOURCE_CAPACITY) {
				// The first nonzero price picks the branch, checking gold, then nectar, then gem.
				// For example, a gold price of 500 with a capacity of 300 shows NotEnoughGold,
				// while a gold price within capacity shows the generic need-resource message.
				if (_levelOneProductTable.priceGold > 0) {
					if (_levelOneProductTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity) {
						NguiController.instance.SystemMessage (LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGold), 5.0f);
					} else {
						NguiController.instance.SystemMessage (string.Format (LocalizationTable.instance.GetString(LocalizationType.Popup_NeedResource), NguiController.instance.CheckCostTypeByBg (_bgProductTable)), 5.0f);
					}
				} else if (_levelOneProductTable.priceNectar > 0) {
					if (_levelOneProductTable.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity) {
						NguiController.instance.SystemMessage (LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5.0f);
					} else {
						NguiController.instance.SystemMessage (string.Format (LocalizationTable.instance.GetString(LocalizationType.Popup_NeedResource), NguiController.instance.CheckCostTypeByBg (_bgProductTable)), 5.0f);
					}
				} else if (_levelOneProductTable.priceGem > Main.instance.myPlayerDataManager.playerData.basicData.gem) {
					PopupHelper.instance.NeedGemPopup ();
				} else {

				}
			} else {
			}
		}

		/// <summary>
		/// The townhall check comes first, so a product failing both checks reports only
		/// INSUFFICIENT_TOWNHALL_LEVEL. Gold and nectar are compared with total storage capacity
		/// rather than current amounts, and gem with the current gem count. The result is only ever
		/// SUCCESS or one of the two INSUFFICIENT values.
		/// </summary>
		TryProductResult CheckCanBuild (BgProductTable productTable)
		{
			TryProductResult result = TryProductResult.SUCCESS;

			Player.Bg.BgType bgType = productTable.bgType;

			if (!Main.instance.myPlayerDataManager.playerData.bgData.CanCreateBgObject (bgType)) {
				result = TryProductResult.INSUFFICIENT_TOWNHALL_LEVEL;
			} else if (productTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity || productTable.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity || productTable.priceGem > Main.instance.myPlayerDataManager.playerData.basicData.gem) {
				result = TryProductResult.INSUFFICIENT_RESOURCE_CAPACITY;
			}

			return result;
		}

		[Beebyte.Obfuscator.SkipAttribute]
		public enum TryProductResult
		{
			SUCCESS,
			INSUFFICIENT_TOWNHALL_LEVEL,
			INSUFFICIENT_RESOURCE_CAPACITY,
			FAILED
		}
	}
}
