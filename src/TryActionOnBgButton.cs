/*
 * Background buttons for placement and edit modes. TryProductBgButton swaps its sprites between an
 * OK look and a blocked look and forwards buy or quit clicks to the build controller;
 * TryEditBgButton sends remove and rotate clicks to the town or guild edit controller, depending
 * on the game mode.
 */
using UnityEngine;

public abstract class BaseTryActionOnBgButton : MonoBehaviour
{
	public enum TryActionType
	{
		BUILD,
		CANCEL,
		ROTATE,
		REMOVE,
	}

	public UIImageButton uiImageButton;
	/// <summary>
	/// Last state applied; it starts false, so Activate(false) without force does nothing at first.
	/// </summary>
	protected bool _prevActiveState = false;
	public abstract void Activate(bool isActivated, bool force = false);
}

public class TryProductBgButton : BaseTryActionOnBgButton
{
	public override void Activate(bool isActivated, bool force = false)
	{
		if (_prevActiveState == isActivated && !force)
		{
			return;
		}
		_prevActiveState = isActivated;

		// 배경 이미지 바꿈..
		string spriteName = "CommonButton_OkCircle";
		if (isActivated)
		{
			uiImageButton.normalSprite = uiImageButton.hoverSprite = uiImageButton.disabledSprite = spriteName;
		}
		else
		{
			spriteName += "Block";
			uiImageButton.normalSprite = uiImageButton.hoverSprite = uiImageButton.disabledSprite = spriteName;
		}

		uiImageButton.target.spriteName = spriteName;
		// Active gives "CommonButton_OkCircle" and pressed "CommonButton_OkCircle_Pressed";
		// inactive inserts "Block" before the suffix.
		uiImageButton.pressedSprite = spriteName + "_Pressed";

	}



	void OnClickBuyProductButton()
	{
		Main.instance.buildController.BuyProduct();
	}

	void OnClickQuitTryProduct()
	{
		Main.instance.buildController.QuitTryProduct();
	}
}
public class TryEditBgButton : BaseTryActionOnBgButton
{
	public override void Activate(bool isActivated, bool force = false)
	{
	}


	void OnClickRemoveBgButton() //EDIT MODE 커맨드
	{
		// EDIT 모드인지?
		if (Main.instance.gameMode == Main.GameModeType.EDIT)
		{
			// EDIT uses the town controller; every other mode falls through to the guild
			// controller.
			Main.instance.townEditController.MoveToInventory(true);
			return;
		}
		// GUILD_EDIT 모드인지?
		Main.instance.guildEditController.MoveToInventory(true);
	}

	void OnClickRotateWallButton()
	{
		// EDIT 모드인지?
		if (Main.instance.gameMode == Main.GameModeType.EDIT)
		{
			Main.instance.townEditController.RotateMultipleObject(false);
			return;
		}
		// GUILD_EDIT 모드인지?
		Main.instance.guildEditController.RotateMultipleObject(false);
	}
}
