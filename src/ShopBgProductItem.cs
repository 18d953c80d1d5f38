/*
 * Fills a flippable shop card for one building product and animates its flip. Init resolves the
 * product table and passes it to the button. It then writes the name, build time, cost, the
 * built-versus-allowed count and the town hall restriction. RotateButton runs Play, which squeezes
 * the card horizontally, swaps front and back halfway, then widens it again. OnEnable resets
 * rotation and flags so a re-shown card starts on its front.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class ShopBgProductItem : MonoBehaviour {
	public UILabel[] productFrontLabels;
	public GameObject[] buttonComponents;
	public ShopBgProductButton productButton;
	public GameObject infoButton;
	public GameObject productImageParent;
	public UISprite costTypeImage;
	public UISprite disableImage;
	
	public UILabel backName;
	public UILabel backDesc;
	public UILabel bgPurchaseRestrictLabel;
	
	public GameObject remainingCountGo;
	public UILabel remainingCountLabel;
	
	public Transform framTransform;
	
	public float rotateSpeed = 3.0f;
	
	private bool _isClicked = false;
	private bool _isFront = true;

	
	private Player.Bg.BgProductTable _bgProductTable;
	
	void OnEnable() {
		transform.localEulerAngles = Vector3.zero;
		_isClicked = false;
		_isFront = true;
	}
	
	public void Init(ShopTable.ShopItem shopItem, bool showRemainingCount) {
		Player.Bg.BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
		_bgProductTable = ShopTable.instance.GetBgProductTable(shopItem.productId);
		
		// The card is reset to its front before the null check, so an unknown product still leaves
		// the front face showing.
		buttonComponents[0].transform.localEulerAngles = Vector3.zero;
		ActivateComponent(false);
		
		if (_bgProductTable == null) {
			return;
		}
		
		// The button receives the table before the level-zero replacement below, because it
		// resolves the level-one table itself.
		productButton.Init(_bgProductTable);
		
		if (_bgProductTable.desc == null) {
			infoButton.gameObject.SetActive(false);
		}
		
		if (bgPurchaseRestrictLabel != null) {
			bgPurchaseRestrictLabel.gameObject.SetActive(false);
		}
		
		// Level zero stands for an unbuilt entry. From here on, the card shows the name, time and
		// prices of the next upgrade table.
		if (_bgProductTable.level == 0) {
			_bgProductTable = bgData.GetNextUpgradeBgProductTable(_bgProductTable);
		}
		
		if (Settings.instance.renriVoSettings.showMissionShop == false) {
			// Old thumbnails are removed before the new one is created, so repeated Init calls
			// leave one child under the parent.
			RenriVo.Base.RenriVoUtility.DeleteChildObject(productImageParent, true);
			
			GameObject goTemp = Instantiate(_bgProductTable.thumbnailPrefab) as GameObject;
			goTemp.transform.parent = productImageParent.transform;
			goTemp.transform.localPosition = Vector3.zero;
			goTemp.transform.localScale = Vector3.one;
		}
		
		backName.text = _bgProductTable.name;
		backDesc.text = _bgProductTable.desc;
		
		productFrontLabels[0].text = _bgProductTable.name;
		if (_bgProductTable.upgradeTime > 0) {
			productFrontLabels[1].text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(_bgProductTable.upgradeTime);
		} else {
			productFrontLabels[1].text = LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.ShopWindow_NoTime
			);
		}
		
		// The controller's cost type is replaced by the first positive price in the order gold,
		// nectar, gem. It is kept only when all three prices are zero.
		NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg(_bgProductTable);
		if (_bgProductTable.priceGold > 0) {
			costType = NguiController.CostType.GOLD;
		} else if (_bgProductTable.priceNectar > 0) {
			costType = NguiController.CostType.NECTAR;
		} else if (_bgProductTable.priceGem > 0) {
			costType = NguiController.CostType.GEM;
		}
		SetCostUi(_bgProductTable, costType, costTypeImage, productFrontLabels[2]);

		// Unlike the button's capacity check, this compares prices with current totals. The cost
		// turns red when the player cannot pay now, even if storage could hold the amount.
		bool isEnoughPrice = (_bgProductTable.priceGold <= bgData.totalGold &&
							  _bgProductTable.priceNectar <= bgData.totalNectar &&
							  _bgProductTable.priceGem <= Main.instance.myPlayerDataManager.playerData.basicData.gem);

		
		productFrontLabels[2].color = isEnoughPrice ? Color.white : Color.red;
		
		int currCount = bgData.GetBgObjectsByBgType(_bgProductTable.bgType).ToList().Count;
		int maxCount = bgData.GetBgObjectMaxCount(_bgProductTable.bgType);
		productFrontLabels[4].text =  string.Format("{0} / {1}", currCount.ToString(), maxCount.ToString());
		
		// The badge shows free slots, e.g. a maximum of 5 with 3 built gives 2. More than 99 free
		// slots shows "!", and no free slots or a false flag hides the badge.
		remainingCountGo.SetActive(showRemainingCount && (maxCount - currCount) > 0);
		
		if (remainingCountGo.activeSelf) {
			remainingCountLabel.text = (maxCount - currCount) > 99 ? "!" : (maxCount - currCount).ToString();
		}
		
		// True exactly when free slots remain. When false, the restriction label and the disable
		// overlay are shown.
		bool beBuildable = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(_bgProductTable.bgType).ToList().Count < bgData.GetBgObjectMaxCount(_bgProductTable.bgType);
		bgPurchaseRestrictLabel.gameObject.SetActive(!beBuildable);
		
		int necessaryTownhallLevel = bgData.GetNextTownhallLevelWithIncreasedMaxBgCount(_bgProductTable.bgType);
		if (necessaryTownhallLevel == -1) {
			bgPurchaseRestrictLabel.text = null;
		} else {
			bgPurchaseRestrictLabel.text = string.Format(
				LocalizationSystem.LocalizationTable.instance.GetString(
					LocalizationSystem.LocalizationType.ShopWindow_NeedAddTownhall
				), necessaryTownhallLevel);
		}
		
		disableImage.gameObject.SetActive(!beBuildable);
	}

	/// <summary>
	/// Index 0 holds the front and index 1 the back. The back is toggled only when the array has
	/// exactly two entries.
	/// </summary>
	public void ActivateComponent(bool _isBack) {
		buttonComponents[0].SetActive(!_isBack);
		
		if (buttonComponents.Length == 2) {
			buttonComponents[1].SetActive(_isBack);
		}
	}
	
	public void RotateButton() {
		// Further taps are ignored until the running flip has finished.
		if (_isClicked) return;
		
		_isClicked = true;
		StartCoroutine(Play());
	}

	/// <summary>
	/// Each half advances t by deltaTime times rotateSpeed, so with the default of 3 a half takes
	/// about a third of a second. Lerp clamps t, so the last frame lands exactly on 0 or 1. The y
	/// and z scale are copied from framTransform.
	/// </summary>
	public IEnumerator Play() {
		float t = 0.0f;
		
		while (true) {
			t += Time.deltaTime * rotateSpeed;
			
			Vector3 targetScale = new Vector3(Mathf.Lerp(1.0f, 0.0f, t), framTransform.localScale.y, framTransform.localScale.z);
			transform.localScale = targetScale;
			
			if (t >= 1.0f) {
				break;
			}
			
			yield return null;
		}

		// Passing _isFront shows the back when the front was visible and the front otherwise, at
		// the moment the card is edge-on.
		ActivateComponent(_isFront);
		
		t = 0.0f;
		while (true) {
			t += Time.deltaTime * rotateSpeed;
			
			Vector3 targetScale = new Vector3(Mathf.Lerp(0.0f, 1.0f, t), framTransform.localScale.y, framTransform.localScale.z);
			transform.localScale = targetScale;
			
			if (t >= 1.0f) {
				break;
			}
			
			yield return null;
		}
		
		_isFront = !_isFront;
		_isClicked = false;
	}
	
	private void SetCostUi(Player.Bg.BgProductTable productTable, NguiController.CostType costType, UISprite costImage, UILabel costLabel) {
		// A cost type with no case keeps -1. NONE hides the icon and shows 0.
		int cost = -1;
		
		switch (costType) {
		case NguiController.CostType.GOLD:
			cost = productTable.priceGold;
			costImage.spriteName = "CommonIcon_Resource_Gold";
			break;
		case NguiController.CostType.NECTAR:
			cost = productTable.priceNectar;
			costImage.spriteName = "CommonIcon_Resource_Nectar";
			break;
		case NguiController.CostType.GEM:
			cost = productTable.priceGem;
			costImage.spriteName = "CommonIcon_Resource_Gem";
			break;
		case NguiController.CostType.NONE:
			cost = 0;
			costImage.gameObject.SetActive(false);
			break;
		default:
			break;
		}
		
		costLabel.text = cost.ToString();
	}
}
