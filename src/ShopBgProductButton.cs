/*
 * Handles a tap on a building entry in the shop. Init keeps the tapped table and, for level-zero
 * entries, the level-one table whose type and prices are checked. A tap passes the tutorial gate,
 * and CheckCanBuild then classifies the request. BgProductButton either closes windows and hands
 * the table to the build controller for placement, or shows a message naming what is missing. When
 * the mission-shop setting is on, the result is ignored and placement always starts.
 */
using Player.Bg;
using UnityEngine;

public class ShopBgProductButton : MonoBehaviour {
	/// <summary>
	/// Outcome of CheckCanBuild, which returns only the first three values.
	/// </summary>
	public enum TryProductResult {
		SUCCESS,
		INSUFFICIENT_TOWNHALL_LEVEL,
		INSUFFICIENT_RESOURCE_CAPACITY,
		FAILED
	}
	
	private BgType _bgType;
	private BgProductTable _bgProductTable;
	private BgProductTable _levelOneProductTable;
	
	public void Init(object shopProductTable) {
		if (shopProductTable is Player.Bg.BgProductTable) {
			_bgProductTable = shopProductTable as Player.Bg.BgProductTable;
			_bgType = _bgProductTable.bgType;
			// A level below one stands for a building not yet built, so the next upgrade table
			// supplies the level-one costs. Otherwise the table is used as it is.
			if (_bgProductTable.level < 1) {
				_levelOneProductTable = Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(_bgProductTable);
			} else {
				_levelOneProductTable = _bgProductTable;
			}
		} else {
			
		}
	}
	
	private void OnClickShopProductButton() {
		if (_bgProductTable != null) {
			// Before the tutorial is complete, taps are ignored unless the tutorial controller
			// currently allows shop product touches.
			if (Main.instance.myPlayerDataManager.isTutorialComplete == false &&
				Main.instance.tutorialController.isShopProductTouchAllowed == false) {
				return;
			}
			
			BgProductButton();
		} else {
			
		}
	}
	
	void BgProductButton() {
		// The check uses the level-one table, but placement below is always started with the table
		// passed to Init.
		TryProductResult result = CheckCanBuild(_levelOneProductTable);

		if (Settings.instance.renriVoSettings.showMissionShop) {
			if (Main.instance.buildController.state == BaseController.StateType.TRY_PRODUCT) {
				Main.instance.buildController.QuitTryProduct();
			}
			// This path pops only the top window, while the checked path below pops all windows.
			WindowManager.instance.PopWindow(null);
			
			if (Main.instance.quarterMapSubController.quarterMapCameraParentGo.activeSelf == false) {
				Main.instance.quarterMapSubController.quarterMapCameraParentGo.SetActive(true);
			}

			NguiController.instance.ActivateHud(NguiController.HudType.Build);
			Main.instance.buildController.TryProduct(_bgProductTable);
		} else {
			if (result == TryProductResult.SUCCESS) {
				if (Main.instance.buildController.state == BaseController.StateType.TRY_PRODUCT) {
					Main.instance.buildController.QuitTryProduct();
				}
				WindowManager.instance.PopAllWindow();
				if (Main.instance.quarterMapSubController.quarterMapCameraParentGo.activeSelf == false) {
					Main.instance.quarterMapSubController.quarterMapCameraParentGo.SetActive(true);
				}
				
				// The gem price is written to tempGem only when the button has a parent and the
				// price is non-zero. A zero price leaves the earlier tempGem untouched.
				if (transform.parent != null) {
					int priceGem = _levelOneProductTable.priceGem;
					if (priceGem != 0) {
						Main.instance.myPlayerDataManager.playerData.basicData.tempGem = priceGem;
					}
				}

				NguiController.instance.ActivateHud(NguiController.HudType.Build);
				if (NguiController.instance.bgMenuUi.gameObject.activeSelf) {
					NguiController.instance.bgMenuUi.CloseBgMenu(null);
				}
				Main.instance.buildController.TryProduct(_bgProductTable);
			} else if (result == TryProductResult.INSUFFICIENT_TOWNHALL_LEVEL) {
				int necessaryTownhallLevel = Main.instance.myPlayerDataManager.playerData.bgData.GetNextTownhallLevelWithIncreasedMaxBgCount(_bgType);
				
				// -1 means no higher town hall level raises the limit for this type, so the
				// message reports the maximum instead of a level to reach.
				if (necessaryTownhallLevel == -1) {
					NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
						LocalizationSystem.LocalizationType.SystemMessage_MaxBuildCount
					), 5.0f);
				} else {
					NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(
						LocalizationSystem.LocalizationType.SystemMessage_UpgradeTownhall), necessaryTownhallLevel
					), 5.0f);
				}
			} else if (result == TryProductResult.INSUFFICIENT_RESOURCE_CAPACITY) {
				// Gold is checked first, then nectar, then gems, so the message follows the first
				// priced resource even if another resource caused the result. A price above
				// capacity gets the not-enough message; otherwise the need-resource text with the
				// cost type is shown.
				if (_levelOneProductTable.priceGold > 0) {
					if (_levelOneProductTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity) {
						NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
							LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold
						), 5.0f);
					} else {
						NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(
							LocalizationSystem.LocalizationType.Popup_NeedResource),
							NguiController.instance.CheckCostTypeByBg(_bgProductTable)
						), 5.0f);
					}
				} else if (_levelOneProductTable.priceNectar > 0) {
					if (_levelOneProductTable.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity) {
						NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
							LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar
						), 5.0f);
					} else {
						NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(
							LocalizationSystem.LocalizationType.Popup_NeedResource),
							NguiController.instance.CheckCostTypeByBg(_bgProductTable)
						), 5.0f);
					}
				} else if (_levelOneProductTable.priceGem > Main.instance.myPlayerDataManager.playerData.basicData.gem) {
					PopupHelper.instance.NeedGemPopup();
				} else {
					
				}
			} else {
				
			}
		}
	}
	
	/// <summary>
	/// Town hall limits are checked before prices, so a table failing both reports
	/// INSUFFICIENT_TOWNHALL_LEVEL. Gold and nectar prices are compared with storage capacity, and
	/// the gem price with gems held. For example, a 5000 gold price with 4000 capacity gives
	/// INSUFFICIENT_RESOURCE_CAPACITY.
	/// </summary>
	private TryProductResult CheckCanBuild(BgProductTable productTable) {
		TryProductResult result = TryProductResult.SUCCESS;
		
		BgType type = productTable.bgType;
		if (Main.instance.myPlayerDataManager.playerData.bgData.CanCreateBgObject(type) == false) {
			result = TryProductResult.INSUFFICIENT_TOWNHALL_LEVEL;
		} else if (productTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity ||
					productTable.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity ||
					productTable.priceGem > Main.instance.myPlayerDataManager.playerData.basicData.gem) {
			result = TryProductResult.INSUFFICIENT_RESOURCE_CAPACITY;
		} else {
			
		}
		
		return result;
	}
}
