/*
 * Builds a flip card for one shield product and keeps its cooldown text current. Init resolves the
 * shield row, shows the front face and hands the row to the attached button. It fills both faces,
 * colours the price by gem balance and shows the disabled overlay while the cooldown for the
 * shield's duration runs. Update picks the cooldown timestamp by duration (one, two or seven
 * days), counts it down once per second and clears the overlay when it ends. RotateButton flips
 * the card by squashing its x scale to zero, swapping faces and expanding back; OnEnable resets
 * the face state.
 */
using System;
using System.Collections;
using Common.Table;
using Common.Table.Shop;
using LocalizationSystem;
using Player;
using Player.Basic;

public class ShopShieldProductItem : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Equals 86,400,000; used to pick the cooldown slot by exact duration.
	/// </summary>
	private const long DAY = 24*60*60*1000; // milliseconds
	
	/// <summary>
	/// Front labels: index 0 is the name, 1 the price and 2 the cooldown text.
	/// </summary>
	public UILabel[] productFrontLabels;
    /// <summary>
    /// Index 0 is the front face; an optional index 1 is the back face.
    /// </summary>
    public UnityEngine.GameObject[] buttonComponents;
    public ShopShieldProductButton productButton;
    public UnityEngine.GameObject infoButton;
    public UITexture productImage;
    public UnityEngine.Transform framTransform;
    public UISprite disableImage;
    public UILabel backName;
    public UILabel backDesc;

    /// <summary>
    /// True while a flip is running; it blocks overlapping flips.
    /// </summary>
    private bool _isClicked = false;
    private ShieldTable _shieldProductTable;
    /// <summary>
    /// Which face is showing; toggled at the end of each flip.
    /// </summary>
    private bool _isFront = true;
	
	/// <summary>
	/// Last countdown value written, compared in whole seconds.
	/// </summary>
	private long _oldRemainingTime = 0;
	
    void OnEnable()
    {
        // Each enable starts from the front face with no flip in progress and zero rotation.
        transform.localEulerAngles = UnityEngine.Vector3.zero;
        _isClicked = false;
        _isFront = true;
    }

    void Update()
    {
        // The duration selects which of the three cooldown timestamps applies; any other duration
        // gets no live update.
        if (_shieldProductTable.duration == DAY)
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime1 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                var remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime1);
				// Integer division by 1000 compares whole seconds, so the label is rebuilt at most
				// once per second. For example, 5,999 ms and 5,001 ms both give 5, so the second
				// value skips the write.
				if(_oldRemainingTime/1000 != remainingTime/1000)
				{
					_oldRemainingTime = remainingTime;
					productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime));
				}
            }
            else if (disableImage.gameObject.activeSelf)
            {
                disableImage.gameObject.SetActive(false);
                productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_shieldProductTable.cooldown));
            }
        }
        else if (_shieldProductTable.duration == (DAY * 2))
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime2 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                var remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime2);
				if(_oldRemainingTime/1000 != remainingTime/1000)
				{
					_oldRemainingTime = remainingTime;
					productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime));
				}
            }
            else if (disableImage.gameObject.activeSelf)
            {
                disableImage.gameObject.SetActive(false);
                productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_shieldProductTable.cooldown));
            }
        }
        else if (_shieldProductTable.duration == (DAY * 7))
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime7 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                var remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime7);
				if(_oldRemainingTime/1000 != remainingTime/1000)
				{
					_oldRemainingTime = remainingTime;
					productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime));
				}
            }
            else if (disableImage.gameObject.activeSelf)
            {
                disableImage.gameObject.SetActive(false);
                productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_shieldProductTable.cooldown));
            }
        }
    }

    public void Init(ShopTable.ShopItem shopItem)
    {
        // The front face is shown and its rotation cleared before the null check, so even an
        // unknown product resets the face.
        _shieldProductTable = ShopTable.instance.GetShieldTable(shopItem.productId);
        buttonComponents[0].transform.localEulerAngles = UnityEngine.Vector3.zero;
        ActivateComponent(false);
        
		if(_shieldProductTable == null) return;
			
		productButton.Init(_shieldProductTable);
		
		// A null description hides the info button; nothing here turns it back on.
		if(_shieldProductTable.desc == null)
        {
            infoButton.gameObject.SetActive(false);
        }
		
        productImage.mainTexture = _shieldProductTable.thumbnail;
        productImage.MakePixelPerfect();
        productImage.transform.localPosition = productImage.transform.localPosition + (UnityEngine.Vector3.back * 0.5f);

        backName.text = _shieldProductTable.name;
        backDesc.text = _shieldProductTable.desc;

        productFrontLabels[0].text = _shieldProductTable.name;
        productFrontLabels[1].text = _shieldProductTable.price;
        // Outside a running cooldown, the label shows the full cooldown length from the table.
        productFrontLabels[2].text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_shieldProductTable.cooldown));
        
		// The price turns red when the gem balance is below it; this is checked only in Init.
		var purchableProduct = Convert.ToInt32(_shieldProductTable.price) <= Main.instance.myPlayerDataManager.playerData.basicData.gem;
        productFrontLabels[1].color = purchableProduct ? UnityEngine.Color.white : UnityEngine.Color.red;

        // The overlay is turned on only here; Update turns it off once the cooldown has passed.
        if (_shieldProductTable.duration == DAY 
            && Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime1 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            this.disableImage.gameObject.SetActive(true);
        }
        else if (_shieldProductTable.duration == (DAY * 2) 
            && Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime2 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            this.disableImage.gameObject.SetActive(true);
        }
        else if (_shieldProductTable.duration == (DAY * 7) 
            && Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime7 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            this.disableImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A true argument shows the back face and hides the front; with only one component, just the
    /// front toggles.
    /// </summary>
    public void ActivateComponent(bool _isBack)
    {
        buttonComponents[0].SetActive(!_isBack);
        if (buttonComponents.Length == 2)
        {
            buttonComponents[1].SetActive(_isBack);
        }
    }

    public void RotateButton()
    {
        // Clicks during a flip are ignored.
        if (_isClicked) return;
        _isClicked = true;
        StartCoroutine(Play());
    }

    public IEnumerator Play()
    {
        float t = 0;
        while (true)
        {
            // A speed of 3 makes each half take about a third of a second. t can overshoot 1 on
            // the last frame, but Mathf.Lerp clamps it, so the scale ends exactly at 0 or 1.
            t += UnityEngine.Time.deltaTime * 3;
            // Only the x scale animates; y and z are copied from framTransform, not from this
            // object.
            var targetScale = new UnityEngine.Vector3(UnityEngine.Mathf.Lerp(1, 0, t), framTransform.localScale.y, framTransform.localScale.z);
            transform.localScale = targetScale;
            if (t >= 1) break;
            yield return null;
        }
        // Faces swap at the midpoint, while the card is edge-on. Starting from the front, _isFront
        // is true, so the back face is shown.
        ActivateComponent(_isFront);
        t = 0;
        while (true)
        {
            t += UnityEngine.Time.deltaTime * 3;
            var targetScale = new UnityEngine.Vector3(UnityEngine.Mathf.Lerp(0, 1, t), framTransform.localScale.y, framTransform.localScale.z);
            transform.localScale = targetScale;
            if (t >= 1) break;
            yield return null;
        }
        // The face state and the click lock change only after the second half completes.
        _isFront = !_isFront;
        _isClicked = false;
    }
}
