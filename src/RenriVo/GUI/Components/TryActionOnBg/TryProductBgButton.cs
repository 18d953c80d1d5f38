/*
 * Switches an OK-circle button between a normal and a blocked sprite set, and sends buy and quit
 * clicks to the build controller.
 */
using UnityEngine;

using RenriVo.Controller;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Components.TryActionOnBg
{
	public class TryProductBgButton : BaseTryActionOnBgButton
	{
		public override void Activate(bool isActivated, bool force = false)
		{
			// Skips work when the requested state matches the last one applied, unless force is
			// set.
			if(_prevActiveState == isActivated && !force)
				return;
			
			_prevActiveState = isActivated;
			
			string sprite = "CommonButton_OkCircle";
			
			if(isActivated == true)
			{
				uiImageButton.normalSprite = uiImageButton.hoverSprite = uiImageButton.disabledSprite = sprite;
			}
			else
			{
				// A blocked state adds a suffix: the name becomes CommonButton_OkCircleBlock, and
				// the pressed sprite below becomes CommonButton_OkCircleBlock_Pressed.
				sprite += "Block";
				
				uiImageButton.normalSprite = uiImageButton.hoverSprite = uiImageButton.disabledSprite = sprite;
			}
			
			uiImageButton.target.spriteName = sprite;
			uiImageButton.pressedSprite = sprite + "_Pressed";
		}
		
		[SkipRename]
		private void OnClickBuyProductButton()
		{
			Main.instance.buildController.BuyProduct();
		}
		
		[SkipRename]
		private void OnClickQuitTryProduct()
		{
			Main.instance.buildController.QuitTryProduct();
		}
	}
}
