/*
 * Lets the player choose how many hero slots to buy and hands the chosen count to a caller
 * handler. It shows the gem price for that count and the resulting slot total. Init reads the
 * starting count from firstButtonArg and stores the texts and handlers. The next and previous
 * buttons then move _slotCount and call ChangeGem to refresh the description and price. The first
 * button checks the gem balance against the price: if there are enough gems, it writes the price
 * into tempGem and passes the count to the handler, and if not, it closes and asks for gems.
 */
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;


using RenriVo.Base;
using LocalizationSystem;


namespace RenriVo.GUI.Popup
{
	public class HeroSlotPurchasePopup : BasePopup
	{
		public delegate void FirstButtonClickDelegate (object arg);
		public delegate void SecondButtonClickDelegate (object arg);
		public delegate void CloseButtonClickDelegate (object arg);
		public delegate void TwoButtonUpdateDelegate (UILabel descLabel);

		public event FirstButtonClickDelegate firstButtonClickHandler;
		public event SecondButtonClickDelegate secondButtonClickHandler;
		public event CloseButtonClickDelegate closeButtonClilckHandler;
		public event TwoButtonUpdateDelegate popupUpdateHandler;
		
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
		
		public UILabel titleLabel;
		public UILabel descLabel1;
		public UILabel descLabel2;
		public UILabel slotCountLable;
		
		public UIImageButton firstButton;
		public UIImageButton secondButton;
		public UISprite buttonResourceSprite;
		public UILabel firstButtonLabel;
		public UILabel secondButtonLabel;
		
		/// <summary>
		/// State kept between Init and the click handlers. _minSlotCount is the count from Init,
		/// and it is the value the next button wraps back to.
		/// </summary>
		object _firstDelegateParam;
		object _secondDelegateParam;	
		object _closeDelegateParam;
		
		int _slotCount;
		int _minSlotCount;
		
		public override void Init (object arg)
		{
			base.Init (arg);
			
			if(!(arg is InitArguments))
				return;
					
			// firstButtonArg must hold a boxed int, the starting slot count, or the unboxing below
			// throws. It is not kept as the first handler's argument; that handler receives the
			// chosen count instead.
			InitArguments initArg = (InitArguments)arg;
			
			// Currnet Expandable SlotCount
			_minSlotCount = (int)initArg.firstButtonArg;
			_slotCount = _minSlotCount;
			if(slotCountLable != null)
			{
				slotCountLable.text = _slotCount.ToString();
			}
			// Set Title
			if(titleLabel != null)
			{
				titleLabel.text = initArg.titleText;
			}
			// Set desc1
			if(descLabel1 != null)
			{
				descLabel1.text = initArg.descText1;
			}		
			// Set desc2
			if(descLabel2 != null)
			{
				descLabel2.text = initArg.descText2;
			}
			// Set First Button
			if(firstButton != null)
			{
				firstButtonLabel.text = initArg.firstButtonText;
				firstButtonClickHandler = initArg.firstButtonClickHandler;
				// Only GEM refreshes the price text through ChangeGem, which replaces
				// firstButtonText with the computed cost. Other resource types keep the given
				// text.
				switch(initArg.resourceType)
				{
				case ResourceType.GOLD :
					buttonResourceSprite.gameObject.SetActive(true);
					buttonResourceSprite.spriteName = "CommonIcon_Resource_Gold";
				break;
				case ResourceType.NECTAR :
					buttonResourceSprite.gameObject.SetActive(true);
					buttonResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
				break;				
				case ResourceType.AETHER :
					buttonResourceSprite.gameObject.SetActive(true);
					buttonResourceSprite.spriteName = "CommonIcon_Resource_Aether";
				break;				
				case ResourceType.GEM :
					buttonResourceSprite.gameObject.SetActive(true);
					buttonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
					ChangeGem();
						
				break;
				case ResourceType.NONE :
					buttonResourceSprite.gameObject.SetActive(false);
				break;
				}
				
			}
			
			// Set Second Button
			if(secondButton != null)
			{
				secondButtonLabel.text = initArg.secondButtonText;
				_secondDelegateParam = initArg.secondButtonArg;
				secondButtonClickHandler = initArg.secondButtonClickHandler;
			}
			
			// The close handler and its argument are replaced only when one is supplied, so an
			// Init without one keeps whatever was stored before.
			if(initArg.closeButtonClilckHandler != null)
			{
				_closeDelegateParam = initArg.closeButtonArg;
				closeButtonClilckHandler = initArg.closeButtonClilckHandler;
			}		
		
			popupUpdateHandler = initArg.updateDelegate;
		}
		
		public override void Close ()
		{
			base.Close ();
			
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
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		void OnClickFirstButton()
		{		
			// A count of zero or less does nothing.
			if(_slotCount <= 0) return;
			
			// The price is the configured per-slot gem cost, rounded to an int, times the count.
			// For example, 100 per slot and 3 slots cost 300, and a balance of 250 closes this
			// popup and opens the need-gem popup instead.
			if(Main.instance.myPlayerDataManager.playerData.basicData.gem < UnityEngine.Mathf.RoundToInt(ConfigDataTable.instance.purchaseHeroSlotGem) * _slotCount)
			{
				OnClickCloseButton();
				PopupHelper.instance.NeedGemPopup();
				return;
			}
		
			
			// The price is stored in tempGem before the handler runs, so the handler can read it.
			// The handler receives the count as a boxed int.
			Main.instance.myPlayerDataManager.playerData.basicData.tempGem = UnityEngine.Mathf.RoundToInt(ConfigDataTable.instance.purchaseHeroSlotGem) * _slotCount;
			if(firstButtonClickHandler != null)
			{
				firstButtonClickHandler(_slotCount);
			}	
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		void OnClickSecondButton()
		{		
			if(secondButtonClickHandler != null)
			{
				secondButtonClickHandler(_secondDelegateParam);
			}

		}	
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		void OnClickCloseButton()
		{
			// Dequeues first, so the close handler runs after this popup has been taken off the
			// queue.
			PopupManager.instance.Dequeue();
			if(closeButtonClilckHandler != null)
			{
				closeButtonClilckHandler(_closeDelegateParam);
			}
			

		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		void OnClickNextButton()
		{		
			_slotCount++;
			// Stepping up wraps back to _minSlotCount once the count reaches
			// expandableHeroSlotCount. For example, with a minimum of 1 and 5 expandable, 4 steps
			// to 1 rather than 5. Below that limit, the clamp keeps the count at least 1.
			if(_slotCount >= Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount)
			{
				_slotCount = _minSlotCount;
			}
			else
			{
				_slotCount = UnityEngine.Mathf.Clamp(_slotCount,1, Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount);
			}
			
			if(slotCountLable != null)
			{
				slotCountLable.text = _slotCount.ToString();
			}
			
			ChangeGem();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		public void OnClickPrevButton()
		{
			_slotCount --;
			
			// 0 일경우 한계치로 값 설정 
			if(_slotCount < 1)
			{
				// Stepping below 1 jumps to the larger of _minSlotCount and
				// expandableHeroSlotCount, and the clamp then caps it at expandableHeroSlotCount.
				// For example, with a minimum of 1 and 5 expandable, 1 steps to 5.
				_slotCount = UnityEngine.Mathf.Max(_minSlotCount, Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount);
			}
			
			// 한계치로 변경되도록
			_slotCount = UnityEngine.Mathf.Clamp(_slotCount,1, Main.instance.myPlayerDataManager.playerData.heroData.expandableHeroSlotCount);

			if(slotCountLable != null)
			{
				slotCountLable.text = _slotCount.ToString();
			}

			ChangeGem();

		}
		
		void ChangeGem()
		{
			if(descLabel2 != null)
			{
				// The description shows the current slot count and the total after buying, for
				// example 20 and 23 for three extra slots.
				int current = Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount;

				descLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), current, current + _slotCount);
			}
			if(firstButtonLabel != null)
			{
				if(Main.instance.myPlayerDataManager.playerData.basicData.gem < UnityEngine.Mathf.RoundToInt(ConfigDataTable.instance.purchaseHeroSlotGem) * _slotCount)
				{
					// [FF0000]…[-] is NGUI's inline color markup, so the price turns red when the
					// balance is below it. This uses the same price formula as OnClickFirstButton.
					firstButtonLabel.text = "[FF0000]" + (UnityEngine.Mathf.RoundToInt(ConfigDataTable.instance.purchaseHeroSlotGem) * _slotCount ).ToString() + "[-]";
				}
				else
				{
					firstButtonLabel.text = (UnityEngine.Mathf.RoundToInt(ConfigDataTable.instance.purchaseHeroSlotGem) 	* _slotCount ).ToString();
				}
			}
		}
	}
}
