/*
 * Keeps the purchase table from Init. On a tap with a table set, it turns off shop window input
 * and starts the in-app purchase with that table.
 */
using UnityEngine;

public class ShopGemProductButton : MonoBehaviour {
	private InAppPurchaseTable _inAppPurchaseTable;
	
	public void Init(object shopProductTable) {
		if (shopProductTable is InAppPurchaseTable) {
			_inAppPurchaseTable = shopProductTable as InAppPurchaseTable;
		} else {
			
		}
	}
	
	private void OnClickShopProductButton() {
		if (_inAppPurchaseTable != null) {
			WindowManager.instance.GetWindow<ShopWindow>().SetTouchEnable(false);
			IAPManager.instance.OnClickGemProductButton(_inAppPurchaseTable, null, string.Empty, false);
		} else {
			
		}
	}
}
