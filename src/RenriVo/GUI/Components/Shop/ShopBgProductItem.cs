/*
 * Builds a two-sided shop card for one building product. Init looks up the product table by the
 * shop item id and hands it to the product button. It then fills in the name, description, build
 * time and price, colouring the price red when the player cannot afford it, along with the
 * placed/max count and the limit overlay. RotateButton starts a coroutine that squeezes the x
 * scale to zero, swaps the active side and grows it back. isClicked blocks a second flip
 * mid-animation, and OnEnable returns the card to its front.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopBgProductItem : MonoBehaviour {
		/// <summary>
		/// Init writes index 0 (name), 1 (build time), 2 (price) and 4 (placed/max), so the array
		/// needs at least five entries.
		/// </summary>
		public UILabel[] productFrontLabels;
		/// <summary>
		/// Index 0 is the front and the optional index 1 is the back. ActivateComponent toggles
		/// them.
		/// </summary>
		public GameObject[] buttonComponents;
		public ShopBgProductButton productButton;
		public GameObject infoButton;
		public GameObject productImageParent;
		public UISprite costTypeImage;
		public UISprite disableImage; // For bg limitation restriction
		public UILabel backName;
		public UILabel backDesc;
		public UILabel bgPurchaseRestrictLabel; // For bg limitation restriction
		public GameObject remainingCountGo;
		public UILabel remainingCountLabel;


		// FlipTween
		public Transform framTransform;
		/// <summary>
		/// True while the flip coroutine runs, so repeated taps are ignored.
		/// </summary>
		bool isClicked = false;
		/// <summary>
		/// Flip progress per second. At 3, each half of the flip lasts about a third of a second.
		/// </summary>
		public float rotateSpeed = 3f;
		bool isFront = true;

		private Player.Bg.BgProductTable _bgProductTable;
		public Player.Bg.BgProductTable bgProductTable {
			get {
				return _bgProductTable;
			}
		}

		
		void OnEnable ()
		{
			// when component becomes activated, reset to front state
			transform.localEulerAngles = Vector3.zero;
			Vector3 resetScale = transform.localScale;
			resetScale.x = 1f;
			transform.localScale = resetScale;
			// A card deactivated mid-flip, or left showing its back, is set back to the front
			// view.
			if (isClicked || !isFront)
				ActivateComponent (false);
			isClicked = false;
			isFront = true;
		}
		
		public void Init (RenriVo.Base.ShopTable.ShopItem shopItem, bool showRemainingCount)
		{
			
			Player.Bg.BgData bgData = Controller.Main.instance.myPlayerDataManager.playerData.bgData;
			// When the lookup returns null, Init stops after resetting to the front, so the labels
			// keep their earlier text.
			_bgProductTable = ShopTable.instance.GetBgProductTable (shopItem.productId);
			
			buttonComponents [0].transform.localEulerAngles = Vector3.zero;
			ActivateComponent (false);

			if (_bgProductTable == null) {
				return;
			}

			// The button receives the table as looked up, before the level-0 replacement below,
			// and does that replacement itself.
			productButton.Init (_bgProductTable);

			if (_bgProductTable.desc == null) {
				infoButton.gameObject.SetActive (false);
			}

			if (bgPurchaseRestrictLabel != null) {
				bgPurchaseRestrictLabel.gameObject.SetActive (false);
			}
			
			// A level-0 entry is replaced by its next upgrade table, so the name, price and time
			// shown belong to the first real level.
			if (_bgProductTable.level == 0) {
				_bgProductTable = bgData.GetNextUpgradeBgProductTable (_bgProductTable);
			}


			// Old children are removed first so that a repeated Init does not stack thumbnails.
			if (!Base.Settings.instance.renriVoSettings.showMissionShop) {
				RenriVoUtility.DeleteChildObject (productImageParent, true);
				GameObject bgProductImage = GameObject.Instantiate (_bgProductTable.thumbnailPrefab) as GameObject;
				bgProductImage.transform.parent = productImageParent.transform;
				bgProductImage.transform.localPosition = Vector3.zero;
				bgProductImage.transform.localScale = Vector3.one;
			}

			backName.text = _bgProductTable.name;
			backDesc.text = _bgProductTable.desc;
			productFrontLabels [0].text = _bgProductTable.name;
			
			// An upgrade time of 0 or less shows the localized no-time text.
			if (_bgProductTable.upgradeTime > 0) {
				productFrontLabels [1].text = JWWW.instance.serverTimestamp.GetRemainingTimeToString (_bgProductTable.upgradeTime, false);
			} else {
				productFrontLabels [1].text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShopWindow_NoTime);
			}
			
			// The default from CheckCostTypeByBg is overridden by the first positive price,
			// checked in the order gold, nectar, gem. Affordability here uses current totals, not
			// capacity. For example, gold 0 and nectar 200 gives NECTAR, which is affordable when
			// totalNectar is at least 200.
			NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg(_bgProductTable);
			
			// Stays false when every price is 0, so such a price shows in red.
			bool canPurchase = false;
			
			if (_bgProductTable.priceGold > 0) {
				costType = NguiController.CostType.GOLD;
				canPurchase = (_bgProductTable.priceGold <= bgData.totalGold);
			} else if (_bgProductTable.priceNectar > 0) {
				costType = NguiController.CostType.NECTAR;
				canPurchase = (_bgProductTable.priceNectar <= bgData.totalNectar);
			} else if (_bgProductTable.priceGem > 0) {
				costType = NguiController.CostType.GEM;
				canPurchase = (_bgProductTable.priceGem <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem);	
			}
			
			SetCostUi (_bgProductTable, costType, costTypeImage, productFrontLabels [2]);
			productFrontLabels [2].color = canPurchase ? Color.white : Color.red;

			int placedBgCount = bgData.GetBgObjectsByBgType (_bgProductTable.bgType).ToList ().Count;
			int maxBgCount = bgData.GetBgObjectMaxCount (_bgProductTable.bgType);
			productFrontLabels [4].text = string.Format ("{0} / {1}", placedBgCount.ToString (), maxBgCount.ToString ());
			// The badge shows only when requested and at least one slot is free. For example, max
			// 5 and placed 3 shows "2", and more than 99 free slots shows "!".
			remainingCountGo.SetActive (showRemainingCount && (maxBgCount - placedBgCount) > 0);
			if (remainingCountGo.activeSelf) {
				remainingCountLabel.text = (maxBgCount - placedBgCount) > 99 ? "!" : (maxBgCount - placedBgCount).ToString ();
			}

			// True while fewer objects of this type are placed than the current maximum. When
			// false, the restriction label and disable image are shown.
			bool isAllowedToPurchaseRegardLevelLimitation = Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType (_bgProductTable.bgType).ToList ().Count < bgData.GetBgObjectMaxCount (_bgProductTable.bgType);
			bgPurchaseRestrictLabel.gameObject.SetActive (!isAllowedToPurchaseRegardLevelLimitation);
			int levelNeedCompleteFestival = bgData.GetNextTownhallLevelWithIncreasedMaxBgCount (_bgProductTable.bgType);
			// -1 means no townhall level raises the cap, so the label text is cleared.
			if (levelNeedCompleteFestival == -1) {
				bgPurchaseRestrictLabel.text = null;
			} else {
				bgPurchaseRestrictLabel.text = string.Format (LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShopWindow_NeedAddTownhall), levelNeedCompleteFestival);
			}
			disableImage.gameObject.SetActive (!isAllowedToPurchaseRegardLevelLimitation);
		}
		
		/// <summary>
		/// Passing true shows the back. With a single-element array only the front is toggled.
		/// </summary>
		public void ActivateComponent (bool _isBack)
		{
			buttonComponents [0].SetActive (!_isBack);
			
			if (buttonComponents.Length == 2) {
				buttonComponents [1].SetActive (_isBack);
			}
		}

		// FlipTween
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void RotateButton ()
		{
			if (isClicked) {
				return ;
			}
			
			isClicked = true;
			StartCoroutine (Play ());
		}
		
		/// <summary>
		/// The first loop lerps the x scale from 1 to 0, the side is swapped at the midpoint, and
		/// the second loop lerps it from 0 to 1. Mathf.Lerp clamps t, so overshooting 1 lands
		/// exactly on 0 or 1. The y and z values are read from framTransform.
		/// ActivateComponent(isFront) shows the back while the front is showing, and the reverse.
		/// </summary>
		public IEnumerator Play ()
		{
			float t = 0f;
			while (true) { 
				t += Time.deltaTime * rotateSpeed;
				Vector3 targetScale = new Vector3 (Mathf.Lerp (1f, 0f, t), framTransform.localScale.y, framTransform.localScale.z);			
				transform.localScale = targetScale;		
				if (t >= 1f) {
					break;
				}

				yield return null;
			}	
			
			ActivateComponent(isFront);
			
			t = 0f;
			while (true) { 
				t += Time.deltaTime * rotateSpeed;
				Vector3 targetScale = new Vector3 (Mathf.Lerp (0f, 1f, t), framTransform.localScale.y, framTransform.localScale.z);			
				transform.localScale = targetScale;		
				if (t >= 1f) {
					break;
				}

				yield return null;
			}

			isFront = !isFront;
			isClicked = false;
		}

		/// <summary>
		/// Cost types outside the switch keep a price of -1 and the current icon. NONE hides the
		/// icon and shows 0.
		/// </summary>
		void SetCostUi(Player.Bg.BgProductTable productTable, NguiController.CostType costType, UISprite costImage, UILabel costLabel)
		{
			int price = -1;
			switch (costType) {
			case NguiController.CostType.GOLD:
				price = productTable.priceGold;
				costImage.spriteName = "CommonIcon_Resource_Gold";
				break;
				
			case NguiController.CostType.NECTAR:
				price = productTable.priceNectar;
				costImage.spriteName = "CommonIcon_Resource_Nectar";
				break;
				
			case NguiController.CostType.GEM:
				price = productTable.priceGem;
				costImage.spriteName = "CommonIcon_Resource_Gem";
				break;
			case NguiController.CostType.NONE:
				price = 0;
				costImage.gameObject.SetActive (false);
				break;
			default:
				break;
			}
			
			costLabel.text = price.ToString ();
		}
	}
}
