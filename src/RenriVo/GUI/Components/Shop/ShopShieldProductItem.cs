/*
 * Shows one shield product as a card that flips between a front and a back face. Init looks up the
 * shield row by product id and hands it to the paired button. It fills both faces, colours the
 * price red when gems are short, and shows the disable overlay while the cooldown matching the
 * shield's duration runs. Update rewrites that cooldown text as it counts down and clears the
 * overlay when the cooldown ends. RotateButton starts the Play coroutine, which shrinks the card
 * to zero width, swaps faces and grows it back; _isClicked and _isFront carry the flip state
 * between calls, and OnEnable resets both.
 */
using System;
using System.Collections;
using Beebyte.Obfuscator;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using LocalizationSystem;
using UnityEngine;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopShieldProductItem : MonoBehaviour
	{
		private const long DAY = 86400000L;

		public UILabel[] productFrontLabels;

		/// <summary>
		/// Element 0 is the front face and, when present, element 1 is the back face.
		/// </summary>
		public GameObject[] buttonComponents;

		public ShopShieldProductButton productButton;

		public GameObject infoButton;

		public UITexture productImage;

		public UISprite disableImage;

		public UILabel backName;

		public UILabel backDesc;

		/// <summary>
		/// Supplies the y and z scale kept while the card's x scale is animated.
		/// </summary>
		public Transform framTransform;

		/// <summary>
		/// True while a flip runs, so a second RotateButton call is ignored.
		/// </summary>
		private bool _isClicked;

		private ShieldTable _shieldProductTable;

		private long _oldRemainingTime;

		/// <summary>
		/// Which face is showing; toggled at the end of each Play.
		/// </summary>
		private bool _isFront = true;

		/// <summary>
		/// Re-enabling resets the card to its front face. Deactivation stops a running coroutine,
		/// which can leave the x scale between 0 and 1, so a card flagged as mid-flip gets x
		/// restored to 1 before the flags are cleared.
		/// </summary>
		private void OnEnable()
		{
			base.transform.localEulerAngles = Vector3.zero;
			if (_isClicked)
			{
				base.transform.localScale = new Vector3(1f, framTransform.localScale.y, framTransform.localScale.z);
			}
			ActivateComponent(false);
			_isClicked = false;
			_isFront = true;
		}

		/// <summary>
		/// Each frame, reads the cooldown field that matches the shield's duration; any other
		/// duration shows no live countdown.
		/// </summary>
		private void Update()
		{
			// With an unknown product id _shieldProductTable is null and there is nothing to update.
			if (_shieldProductTable == null)
			{
				return;
			}
			if (_shieldProductTable.duration == 86400000)
			{
				if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime1 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime1);
					// The label is rewritten only when the value divided by 1000 changes: 5999 and
					// 5001 both give 5 and are skipped, while 4999 gives 4 and triggers an update.
					if (_oldRemainingTime / 1000 != remainingTime / 1000)
					{
						_oldRemainingTime = remainingTime;
						productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false));
					}
				}
				else if (disableImage.gameObject.activeSelf)
				{
					disableImage.gameObject.SetActive(false);
					productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_shieldProductTable.cooldown, false));
				}
			}
			else if (_shieldProductTable.duration == 172800000)
			{
				if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime2 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					long remainingTime2 = JWWW.instance.serverTimestamp.GetRemainingTime(Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime2);
					if (_oldRemainingTime / 1000 != remainingTime2 / 1000)
					{
						_oldRemainingTime = remainingTime2;
						productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime2, false));
					}
				}
				else if (disableImage.gameObject.activeSelf)
				{
					disableImage.gameObject.SetActive(false);
					productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_shieldProductTable.cooldown, false));
				}
			}
			else if (_shieldProductTable.duration == 604800000)
			{
				if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime7 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					long remainingTime3 = JWWW.instance.serverTimestamp.GetRemainingTime(Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime7);
					if (_oldRemainingTime / 1000 != remainingTime3 / 1000)
					{
						_oldRemainingTime = remainingTime3;
						productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime3, false));
					}
				}
				else if (disableImage.gameObject.activeSelf)
				{
					disableImage.gameObject.SetActive(false);
					productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_shieldProductTable.cooldown, false));
				}
			}
		}

		public void Init(ShopTable.ShopItem shopItem)
		{
			_shieldProductTable = ShopTable.instance.GetShieldTable(shopItem.productId);
			// Resetting rotation and showing the front face before the lookup leaves a
			// front-facing card even for an unknown id.
			buttonComponents[0].transform.localEulerAngles = Vector3.zero;
			ActivateComponent(false);
			if (_shieldProductTable != null)
			{
				productButton.Init(_shieldProductTable);
			}
			else
			{
				return;
			}
			if (_shieldProductTable.desc == null)
			{
				infoButton.gameObject.SetActive(false);
			}
			productImage.mainTexture = _shieldProductTable.thumbnail;
			productImage.MakePixelPerfect();
			productImage.transform.localPosition += Vector3.back * 0.5f;
			backName.text = _shieldProductTable.name;
			backDesc.text = _shieldProductTable.desc;
			productFrontLabels[0].text = _shieldProductTable.name;
			productFrontLabels[1].text = _shieldProductTable.price;
			productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_shieldProductTable.cooldown, false));
			// Affordability here only colours the price; the button runs its own gem check on
			// click.
			bool canAfford = Convert.ToInt32(_shieldProductTable.price) <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem;
			productFrontLabels[1].color = ((!canAfford) ? Color.red : Color.white);
			// Init only turns the overlay on; Update turns it off once the cooldown passes.
			if (_shieldProductTable.duration == 86400000)
			{
				if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime1 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					disableImage.gameObject.SetActive(true);
				}
			}
			else if (_shieldProductTable.duration == 172800000)
			{
				if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime2 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					disableImage.gameObject.SetActive(true);
				}
			}
			else if (_shieldProductTable.duration == 604800000 && Controller.Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime7 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				disableImage.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// _isBack true shows the back face and hides the front; a one-element array has no back
		/// face to toggle.
		/// </summary>
		public void ActivateComponent(bool _isBack)
		{
			buttonComponents[0].SetActive(!_isBack);
			if (buttonComponents.Length == 2)
			{
				buttonComponents[1].SetActive(_isBack);
			}
		}

		[SkipRename]
		public void RotateButton()
		{
			if (!_isClicked)
			{
				_isClicked = true;
				StartCoroutine(Play());
			}
		}

		/// <summary>
		/// Each half advances t by three times the frame time, so it lasts about a third of a
		/// second, and Lerp clamps t so the last frame lands exactly on 0 or 1. At the midpoint,
		/// ActivateComponent(_isFront) shows the back when the front was showing, and the front
		/// otherwise.
		/// </summary>
		public IEnumerator Play()
		{
			float t = 0f;
			Vector3 targetScale = Vector3.one;
			while (true)
			{
				t += Time.deltaTime * 3f;
				targetScale.Set(Mathf.Lerp(1f, 0f, t), framTransform.localScale.y, framTransform.localScale.z);
				base.transform.localScale = targetScale;
				if (t >= 1f)
				{
					break;
				}
				yield return null;
			}
			ActivateComponent(_isFront);
			t = 0f;
			while (true)
			{
				t += Time.deltaTime * 3f;
				targetScale.Set(Mathf.Lerp(0f, 1f, t), framTransform.localScale.y, framTransform.localScale.z);
				base.transform.localScale = targetScale;
				if (t >= 1f)
				{
					break;
				}
				yield return null;
			}
			_isFront = !_isFront;
			_isClicked = false;
		}
	}
}
