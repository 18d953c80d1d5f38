/*
 * Runs the shop card for a nickname change. Init looks up the table by product id, wires the
 * button, fills in the labels and colours the price red when the player's gems are below it. It
 * stores an end time equal to the last change time plus the cooldown. Update then compares that
 * end time with server time every frame, setting the isPurchase flag the button reads and showing
 * either the remaining cooldown or the full cooldown length. Flipping works as on the building
 * card.
 */
using UnityEngine;
using System.Collections;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopChangeNicknameProductItem : MonoBehaviour {
		const long DAY = (long)24 * (long)60 * (long)60 * (long)1000;

		public UILabel[] productFrontLabels;
		public GameObject[] buttonComponents;
		public ShopChangeNicknameProductButton productButton;
		public GameObject infoButton;
		public UITexture productImage;
		public UISprite disableImage;
		public UILabel backName;
		public UILabel backDesc;


		// FlipTween
		public Transform framTransform;
		bool isClicked = false;
		public float rotateSpeed = 3f;
		bool isFront = true;

		private RenriVo.Base.ChangeNicknameTable _changeNicknameProductTable;
		private long _endTime;
		/// <summary>
		/// Written every frame by Update. It stays false before a table is loaded and while the
		/// cooldown runs.
		/// </summary>
		public bool isPurchase;

		void OnEnable ()
		{
			// when component becomes activated, reset to front state
			transform.localEulerAngles = Vector3.zero;
			// The card always returns to the front here, even when it was never flipped.
			transform.localScale = new Vector3 (1f, transform.localScale.y, transform.localScale.z);
			ActivateComponent (false);
			isClicked = false;
			isFront = true;
		}
		
		void Update() {
			if (_changeNicknameProductTable == null) {
				return;
			}

			// The comparison is strict, so the change becomes available at exactly the end time.
			if (_endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp ()) {
				isPurchase = false;

				long diff = _endTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString (diff, false));
			} else {
				isPurchase = true;

				// The overlay is only turned off here and only turned on in Init.
				if (disableImage.gameObject.activeSelf) {
					disableImage.gameObject.SetActive (false);
				}

				// Once available, the label shows the full cooldown length rather than a remaining
				// time.
				productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString (_changeNicknameProductTable.cooldown, false));
			}
		}

		public void Init(RenriVo.Base.ShopTable.ShopItem shopItem)
		{
			// This lookup takes the product id as a string.
			_changeNicknameProductTable = ShopTable.instance.GetChangeNicknameTable(shopItem.productId.ToString());
			
			buttonComponents [0].transform.localEulerAngles = Vector3.zero;
			ActivateComponent (false);
			
			if (_changeNicknameProductTable == null) {
				return;
			}
			
			productButton.Init(_changeNicknameProductTable.price, this);
			
			if (_changeNicknameProductTable.desc == null) {
				infoButton.gameObject.SetActive (false);
			}

			productImage.mainTexture = _changeNicknameProductTable.thumbnail;
			productImage.MakePixelPerfect ();

			// Each Init moves the image another 0.5 units back along z, so the offset accumulates
			// across calls.
			productImage.transform.localPosition = productImage.transform.localPosition + (Vector3.back * 0.5f);

			backName.text = _changeNicknameProductTable.name;
			backDesc.text = _changeNicknameProductTable.desc;
			productFrontLabels[0].text = _changeNicknameProductTable.name;
			productFrontLabels[1].text = _changeNicknameProductTable.price;
			productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString (_changeNicknameProductTable.cooldown, false));

			// Convert.ToInt32 throws when the price string is not numeric.
			bool canPurchase = (System.Convert.ToInt32 (_changeNicknameProductTable.price) <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem);
			productFrontLabels [1].color = canPurchase ? Color.white : Color.red;
			// For example, a last change at 1,000,000 with a cooldown of 86,400,000 gives an end
			// time of 87,400,000, which is compared with the server timestamp below and in Update.
			_endTime = Controller.Main.instance.myPlayerDataManager.playerData.basicData.changeTimeNickname + _changeNicknameProductTable.cooldown;

			if (_endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp ()) {
				disableImage.gameObject.SetActive (true);
			} else {
				disableImage.gameObject.SetActive (false);
			}

		}
		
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
		/// The x scale goes 1 to 0, the sides swap, then it goes 0 to 1. The clamped Lerp ends each
		/// half exactly, and isClicked is cleared only after the second half finishes.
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
	}
}
