/*
 * Shows a popup for buying extra hero slots with gems. The player steps a slot count up or down
 * and sees the total cost. Init fills labels and handlers from an InitArguments value and takes
 * the starting count from firstButtonArg as a boxed int. The Next and Prev buttons change
 * _slotCount and call ChangeGem to refresh the description and the price. The first button checks
 * the gem balance against purchaseHeroSlotGem times _slotCount before it hands the count to the
 * caller's handler, while the back button runs the second button's handler.
 */
using UnityEngine;

public class HeroSlotPurchasePopup : BasePopup
{
	public UILabel titleLabel;
	public UILabel descLabel1;
	public UILabel descLabel2;
	public UILabel slotCountLable;

	public UIImageButton firstButton;
	public UIImageButton secondButton;
	public UISprite buttonResourceSprite;
	public UILabel firstButtonLabel;
	public UILabel secondButtonLabel;

	public delegate void FirstButtonClickDelegate(object arg);
	public delegate void SecondButtonClickDelegate(object arg);
	public delegate void CloseButtonClickDelegate(object arg);
	public delegate void TwoButtonUpdateDelegate(UILabel descLabel);

	public event FirstButtonClickDelegate firstButtonClickHandler;
	public event SecondButtonClickDelegate secondButtonClickHandler;
	public event CloseButtonClickDelegate closeButtonClilckHandler;
	public event TwoButtonUpdateDelegate popupUpdateHandler;

	private object _firstDelegateParam;
	private object _secondDelegateParam;
	private object _closeDelegateParam;

	/// <summary>
	/// Number of slots currently selected; ChangeGem uses it for both the price and the
	/// description.
	/// </summary>
	private int _slotCount;
	/// <summary>
	/// Starting count set by Init; Next wraps back to it and Prev uses it as a lower bound for its
	/// wrap-around target.
	/// </summary>
	private int _minSlotCount;

	public struct InitArguments
	{
		public BasePopup.ResourceType resourceType;
		public string titleText;
		public string descText1;
		public string descText2;
		public string firstButtonText;
		public string secondButtonText;
		public FirstButtonClickDelegate firstButtonClickHandler;
		public object firstButtonArg;
		public SecondButtonClickDelegate secondButtonClickHandler;
		public object secondButtonArg;
		public CloseButtonClickDelegate closeButtonClilckHandler;
		public object closeButtonArg;
		public TwoButtonUpdateDelegate updateDelegate;
	}

	public override void Init(object arg)
	{
		base.Init(arg);
		if (arg is InitArguments == false)
		{
			return;
		}

		InitArguments baseArg = (InitArguments) arg;
		// Unboxes firstButtonArg, so it must hold a boxed int; any other value throws
		// InvalidCastException here, before any label is set.
		_minSlotCount = (int)baseArg.firstButtonArg;

		_slotCount = _minSlotCount;
		if (slotCountLable != null)
		{
			slotCountLable.text = _slotCount.ToString();
		}
		if (titleLabel != null)
		{
			titleLabel.text = baseArg.titleText;
		}

		if (descLabel1 != null)
		{
			descLabel1.text = baseArg.descText1;
		}

		if (descLabel2 != null)
		{
			descLabel2.text = baseArg.descText2;
		}

		if (firstButton != null)
		{
			// Set before the switch so the GEM case can overwrite it: ChangeGem replaces this text
			// with the computed price.
			firstButtonLabel.text = baseArg.firstButtonText;
			firstButtonClickHandler = baseArg.firstButtonClickHandler;

			switch (baseArg.resourceType)
			{
				case BasePopup.ResourceType.GOLD:
					buttonResourceSprite.gameObject.SetActive(true);
					buttonResourceSprite.spriteName = "CommonIcon_Resource_Gold";
					break;
				case BasePopup.ResourceType.NECTAR:
					buttonResourceSprite.gameObject.SetActive(true);
					buttonResourceSprite.spriteName = "CommonIcon_Resource_Foodstorage";
					break;
				case BasePopup.ResourceType.GEM:
					buttonResourceSprite.gameObject.SetActive(true);
					buttonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
					// Only gem purchases show the live price, so this also rewrites descLabel2
					// from the localized template after it was set above.
					ChangeGem();
					break;
				case BasePopup.ResourceType.NONE:
					buttonResourceSprite.gameObject.SetActive(false);
					break;
			}
		}
		if (secondButton != null)
		{
			secondButtonLabel.text = baseArg.secondButtonText;

			_secondDelegateParam = baseArg.secondButtonArg;
			secondButtonClickHandler = baseArg.secondButtonClickHandler;
		}

		// The close handler and its argument are replaced only when the caller supplies a handler.
		if (baseArg.closeButtonClilckHandler != null)
		{
			_closeDelegateParam = baseArg.closeButtonArg;
			closeButtonClilckHandler = baseArg.closeButtonClilckHandler;
		}

		popupUpdateHandler = baseArg.updateDelegate;
	}

	public override void Close()
	{
		base.Close();

		titleLabel.text = null;
		descLabel1.text = null;
		descLabel2.text = null;
		buttonResourceSprite.spriteName = null;
		firstButtonLabel.text = null;
		secondButtonLabel.text = null;
		popupUpdateHandler = null;
	}

	public override void BackButton()
	{
		OnClickSecondButton();
	}

	private void OnClickFirstButton()
	{
		if(_slotCount <= 0)
		{
			return;
		}

		// Cost is purchaseHeroSlotGem times the count, e.g. 50 per slot and 3 slots need 150 gems;
		// with fewer gems the popup closes and the gem shortage popup opens instead of the handler
		// being called.
		if(Main.instance.myPlayerDataManager.playerData.basicData.gem < ConfigDataTable.instance.purchaseHeroSlotGem * _slotCount)
		{
			OnClickCloseButton();
			PopupHelper.instance.NeedGemPopup();
			return;
		}

		// Stores the cost in tempGem before the handler runs, and the handler receives the slot
		// count rather than a stored argument.
		Main.instance.myPlayerDataManager.playerData.basicData.tempGem = ConfigDataTable.instance.purchaseHeroSlotGem * _slotCount;
		if (firstButtonClickHandler != null)
		{
			firstButtonClickHandler(_slotCount);
		}
	}

	private void OnClickSecondButton()
	{
		if (secondButtonClickHandler != null)
		{
			secondButtonClickHandler(_secondDelegateParam);
		}
	}

	private void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
		if (closeButtonClilckHandler != null)
		{
			closeButtonClilckHandler(_closeDelegateParam);
		}
	}

	private void OnClickNextButton()
	{
		_slotCount++;
		// Wraps instead of growing past the limit: with expandableHeroSlotCount 5 and a minimum of
		// 1, Next from 4 gives 5, which resets to 1, so Next never shows 5.
		if(_slotCount >= Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount)
		{
			_slotCount = _minSlotCount;
		}
		else
		{
			_slotCount = Mathf.Clamp(_slotCount, 1, Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount);
		}

		if(slotCountLable != null)
		{
			slotCountLable.text = _slotCount.ToString();
		}

		ChangeGem();
	}

	public void OnClickPrevButton()
	{
		_slotCount--;
		// Going below 1 wraps to the larger of the minimum and expandableHeroSlotCount, then the
		// clamp keeps the result between 1 and expandableHeroSlotCount; from 1 with a limit of 5
		// this gives 5.
		if(_slotCount < 1)
		{
			_slotCount = Mathf.Max(_minSlotCount, Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount);
		}
		_slotCount = Mathf.Clamp(_slotCount, 1, Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount);

		if(slotCountLable != null)
		{
			slotCountLable.text = _slotCount.ToString();
		}

		ChangeGem();
	}

	private void ChangeGem()
	{
		if (descLabel2 != null)
		{
			int heroSlotCount = Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount;
			// Fills the localized template with the current slot count and the count after
			// purchase, e.g. 10 and 13 when three slots are selected.
			descLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), heroSlotCount, heroSlotCount + _slotCount);
		}

		if(firstButtonLabel != null)
		{
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem < ConfigDataTable.instance.purchaseHeroSlotGem * _slotCount)
			{
				// NGUI color markup shows the price in red when the player's gems fall short of
				// it.
				firstButtonLabel.text = "[FF0000]" + (ConfigDataTable.instance.purchaseHeroSlotGem * _slotCount).ToString() + "[-]";
			}
			else
			{
				firstButtonLabel.text = (ConfigDataTable.instance.purchaseHeroSlotGem * _slotCount).ToString();
			}
		}
	}
}
