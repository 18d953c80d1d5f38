/*
 * Gem product button: Init keeps its argument only when it is an InAppPurchaseTable, and a click
 * then locks shop touch input and passes that table to the in-app purchase manager.
 */
using UnityEngine;

using RenriVo;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopGemProductButton : MonoBehaviour
	{
		Base.InAppPurchaseTable _inAppPurchaseTable;
		
		public void Init(object shopProductTable)
		{
			if (shopProductTable is Base.InAppPurchaseTable)
			{
				_inAppPurchaseTable = shopProductTable as Base.InAppPurchaseTable;
			}
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickShopProductButton()
		{
			if (_inAppPurchaseTable != null)
			{
				// Lock.
				GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>().SetTouchEnable(false);
				
				Manager.IAPManager.instance.OnClickGemProductButton(_inAppPurchaseTable);
			}
		}
	}
}
