/*
 * Runs a quantity-picking purchase dialog: the player steps a count between 1 and a remaining
 * limit, sees the total price on the confirm button, and confirms. Init stores the price, resource
 * type and limit, and wires the labels and handlers. The next and previous buttons wrap the count
 * and call ChangePrice, which colours the price through IsResourceEnough. IsResourceEnough also
 * records the shortfall, whether storage can hold the total, and which need-resource handler to
 * run, so it must have run for the current total before OnClickFirstButton falls back to that
 * handler. Player balances are read live from Main.instance on each check.
 */
using UnityEngine;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;

namespace RenriVo.GUI.Popup
{
	public class EventShopPurchasePopup : BasePopup
	{
		/// <summary>
		/// Passed boxed as the object argument of Init; any other argument type leaves the popup's
		/// previous counts, price and handlers untouched.
		/// </summary>
		public struct InitArguments
		{
			public ResourceType	resourceType;
			public int pricePerItem;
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
			/// <summary>
			/// Upper bound for the selectable count; the next and previous buttons wrap the count
			/// between 1 and this value.
			/// </summary>
			public int remainingCount;
		}
		
		public delegate void FirstButtonClickDelegate( object arg );
		public delegate void SecondButtonClickDelegate( object arg );
		public delegate void CloseButtonClickDelegate( object arg );
		public delegate void TwoButtonUpdateDelegate(UILabel descLabel);
		public delegate void needResourceCallback();

		public UILabel		titleLabel;
		public UILabel		descLabel1;
		public UILabel		descLabel2;
		public UILabel 		slotCountLable;

		public UIImageButton	firstButton;
		public UIImageButton	secondButton;
		public UISprite			buttonResourceSprite;
		public UILabel			firstButtonLabel;
		public UILabel			secondButtonLabel;

		
		public event FirstButtonClickDelegate	firstButtonClickHandler;
		public event SecondButtonClickDelegate	secondButtonClickHandler;
		public event CloseButtonClickDelegate	closeButtonClilckHandler;

		public event TwoButtonUpdateDelegate popupUpdateHandler;
		/// <summary>
		/// Not filled from InitArguments; IsResourceEnough assigns it whenever the player falls
		/// short, pointing at NeedResourcePopup or, for gems, at the helper's gem popup.
		/// </summary>
		public event needResourceCallback needResourceHandler;
		
		private object	_firstDelegateParam;
		private object 	_secondDelegateParam;
		private object 	_closeDelegateParam;

		private int		_remainingCount;
		/// <summary>
		/// Quantity currently selected; reset to 1 on every Init that receives InitArguments.
		/// </summary>
		private int		_currentSlotCount;
		private int		_pricePerItem;
		private ResourceType		_resourceType;
		/// <summary>
		/// Shortfall from the last failed check, for example a 300 total against 250 gold stores
		/// 50.
		/// </summary>
		private int		_needResourceCount;

		/// <summary>
		/// Reset to true by every IsResourceEnough call and set false only when the total exceeds
		/// the gold, nectar or aether capacity.
		/// </summary>
		private bool	_isEnoughStorage = true;

		
		public override void Init (object arg)
		{
			base.Init (arg);
			
			if (!(arg is InitArguments))
			{
				return;
			}
			
			InitArguments arguments = (InitArguments)arg;
			
			this._currentSlotCount = 1;
			this._remainingCount = arguments.remainingCount;
			this._pricePerItem = arguments.pricePerItem;
			this._resourceType = arguments.resourceType;
			this._isEnoughStorage = true;
			
			if( slotCountLable != null )
			{
				this.slotCountLable.text = "1";
			}
			
			if (this.titleLabel != null)
			{
				this.titleLabel.text = arguments.titleText;
			}

			if( descLabel1 != null )
			{
				this.descLabel1.text = arguments.descText1;
			}
			
			if( descLabel2 != null )
			{
				this.descLabel2.text = arguments.descText2;
			}
			
			// The resource icon and price are set up only when a first button exists; the button
			// label then receives the computed price rather than arguments.firstButtonText.
			if (this.firstButton != null)
			{
				firstButtonClickHandler = arguments.firstButtonClickHandler;
				// A resource type outside these cases leaves the icon in whatever state it was
				// last set to.
				switch( arguments.resourceType )
				{
				
				case ResourceType.GOLD:
					this.buttonResourceSprite.gameObject.SetActive( true );
					this.buttonResourceSprite.spriteName = "CommonIcon_Resource_Gold";
					break;
				case ResourceType.NECTAR:
					this.buttonResourceSprite.gameObject.SetActive( true );
					this.buttonResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
					break;
				case ResourceType.AETHER:
					this.buttonResourceSprite.gameObject.SetActive( true );
					this.buttonResourceSprite.spriteName = "CommonIcon_Resource_Aether";
					break;
				case ResourceType.GEM:
					this.buttonResourceSprite.gameObject.SetActive( true );
					this.buttonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
					break;
				case ResourceType.NONE:
					this.buttonResourceSprite.gameObject.SetActive( false );
					break;
				}

				// Shows the price for one item at once, in red if the player already cannot afford
				// it.
				this.ChangePrice(this._currentSlotCount, this._pricePerItem);
			}
			
			if (this.secondButton != null)
			{	
				this.secondButtonLabel.text = arguments.secondButtonText;
				this._secondDelegateParam = arguments.secondButtonArg;
				secondButtonClickHandler = arguments.secondButtonClickHandler;
			}

			// A missing close handler leaves the previously assigned one in place rather than
			// clearing it.
			if (arguments.closeButtonClilckHandler != null)
			{
				this._closeDelegateParam = arguments.closeButtonArg;
				closeButtonClilckHandler = arguments.closeButtonClilckHandler;
			}

			popupUpdateHandler = arguments.updateDelegate;
		}
		
		/// <summary>
		/// Clears the visible texts and the update handler so a reused popup starts blank; the
		/// click handlers stay until the next Init replaces them.
		/// </summary>
		public override void Close ()
		{
			base.Close();
			
			this.titleLabel.text = null;
			this.descLabel1.text = null;
			this.descLabel2.text = null;
			this.buttonResourceSprite.spriteName = null;
			this.firstButtonLabel.text = null;
			this.secondButtonLabel.text = null;

			popupUpdateHandler = null;
		}
		
		/// <summary>
		/// The back key acts like the second button, so it does whatever the second handler does
		/// and does not dequeue on its own.
		/// </summary>
		public override void BackButton ()
		{
			OnClickSecondButton();
		}
		#region Events-

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickFirstButton()
		{
			// Blocks confirmation when the count is zero or below, which happens when the previous
			// button wraps with a remaining count of 0.
			if( this._currentSlotCount <= 0 )
			{
				return;
			}
			// On a shortfall the popup is dequeued and the close handler runs before
			// needResourceHandler, which IsResourceEnough has just set for this total.
			if( !this.IsResourceEnough(this._resourceType, this._currentSlotCount * this._pricePerItem ) )
			{
				this.OnClickCloseButton();
				if (this.needResourceHandler != null)
				this.needResourceHandler();
				
				return;
			}

			// The purchase handler receives the selected count, not firstButtonArg.
			if (firstButtonClickHandler != null)
				firstButtonClickHandler(this._currentSlotCount);
		}

		[Beebyte.Obfuscator.SkipRename]		
		private void OnClickSecondButton()
		{
			if (secondButtonClickHandler != null)
				secondButtonClickHandler(_secondDelegateParam);
		}

		[Beebyte.Obfuscator.SkipRename]		
		private void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
			
			if (closeButtonClilckHandler != null)
				closeButtonClilckHandler(_closeDelegateParam);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickNextButton()
		{
			// Wraps forward: with a remaining count of 3, stepping from 3 gives 4, which resets to
			// 1.
			this._currentSlotCount++;
			if( this._currentSlotCount > this._remainingCount )
			{
				this._currentSlotCount = 1;
			}

			if( this.slotCountLable != null )
			{
				this.slotCountLable.text = this._currentSlotCount.ToString();
			}
			
			this.ChangePrice( this._currentSlotCount, this._pricePerItem );
		}

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickPrevButton()
		{
			// Wraps backward: stepping below 1 jumps to the remaining count, so 1 becomes 3 when
			// three remain.
			this._currentSlotCount--;
			if( this._currentSlotCount < 1 )
			{
				this._currentSlotCount = this._remainingCount;
			}
			
			if( this.slotCountLable != null )
			{
				this.slotCountLable.text = this._currentSlotCount.ToString();
			}
			
			this.ChangePrice( this._currentSlotCount, this._pricePerItem );
			
		}

		#endregion Events
		/// <summary>
		/// Writes itemCount times pricePerItem to the first button label, wrapped in NGUI red
		/// colour markup when unaffordable; 2 items at 150 show 300. Because it calls
		/// IsResourceEnough, each refresh also updates the shortfall state used on confirm.
		/// </summary>
		private void ChangePrice(int itemCount, int pricePerItem )
		{

			if( firstButtonLabel != null )
			{
				int price = itemCount * pricePerItem;
				bool bEnough = this.IsResourceEnough( this._resourceType, price );
				if( bEnough )
				{
					firstButtonLabel.text = price.ToString();
				}
				else
				{
					firstButtonLabel.text = "[FF0000]" + price.ToString() + "[-]";
				}
			}
		}
		/// <summary>
		/// Decides by the popup's stored resource type and compares Value to the player's current
		/// balance. When short, it stores the shortfall and the handler to run. For gold, nectar
		/// and aether it also marks storage insufficient if Value exceeds capacity, for example a
		/// 300 total against a 200 gold capacity. Gem shortfalls never touch the storage flag, and
		/// NONE always counts as enough.
		/// </summary>
		private bool IsResourceEnough(ResourceType resourceType, int Value )
		{
			bool bEnough = false;
			this._isEnoughStorage = true;
			switch( this._resourceType )
			{
			case ResourceType.GOLD:
				bEnough = Value <= Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
				if( !bEnough )
				{
					this.needResourceHandler = this.NeedResourcePopup;
					this._needResourceCount = Value - Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
					
					if( Value > Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity )
					{
						this._isEnoughStorage  = false;
					}
				}
				break;
			case ResourceType.NECTAR:
				bEnough = Value <= Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
				if( !bEnough )
				{
					this.needResourceHandler = this.NeedResourcePopup;
					this._needResourceCount = Value - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
					if( Value > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity )
					{
						this._isEnoughStorage  = false;
					}
				}
				break;
			case ResourceType.AETHER:
				bEnough = Value <= Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
				if( !bEnough )
				{
					this.needResourceHandler = this.NeedResourcePopup;
					this._needResourceCount = Value - Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
					if( Value > Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity )
					{
						this._isEnoughStorage  = false;
					}
				}
				break;
			case ResourceType.GEM:
				bEnough = Value <= Main.instance.myPlayerDataManager.playerData.basicData.gem;
				if( !bEnough )
				{
					this._needResourceCount = Value - Main.instance.myPlayerDataManager.playerData.GetGem();
					needResourceHandler = PopupHelper.instance.NeedGemPopup;
				}
				break;
			case ResourceType.NONE:
				bEnough = true;
				break;
			}
			
			return bEnough;
		}

		/// <summary>
		/// Runs after a failed confirm. With enough storage it opens the shared need-resource popup
		/// for the shortfall, handing OnClickFirstButton to it as its callback. Otherwise it shows
		/// a five-second storage message, using the aether-specific text only when the resource is
		/// aether and aether capacity is zero.
		/// </summary>
		private void NeedResourcePopup()
		{
			if( this._isEnoughStorage )
			{
				NguiController.CostType type = this.ConvertResourceTypeToNguiCostType(this._resourceType);
				PopupHelper.instance.NeedResourcePopup(this._needResourceCount, type , OnClickFirstButton);
			}
			else
			{
				bool EmptyCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity == 0;
				bool IsSystemAether = this._resourceType == ResourceType.AETHER;
				
				if( EmptyCapacity && IsSystemAether )
				{
					RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_NotEnoughAetherStorage), 5f);
				}
				else
				{
					RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_NotEnoughStorage), 5f);
				}	
			}
		}

		/// <summary>
		/// Maps each of the four currencies to the matching cost type; NONE and any other value
		/// become NONE.
		/// </summary>
		private NguiController.CostType ConvertResourceTypeToNguiCostType(ResourceType type)
		{
			switch( type )
			{
			case ResourceType.GOLD:
				return NguiController.CostType.GOLD;
			case ResourceType.NECTAR:
				return NguiController.CostType.NECTAR;
			case ResourceType.AETHER:
				return NguiController.CostType.AETHER;
			case ResourceType.GEM:
				return NguiController.CostType.GEM;
			}
			return NguiController.CostType.NONE;
		}
	}
}
