/*
 * Init takes the slot count from firstButtonArg, and the gem price follows from it. The first
 * button checks the player's gems against that price again at the tap, then passes the slot count
 * to the caller's handler. The back button acts like the second button. Close drops both handlers.
 */
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
	/// <summary>
	/// Asks whether to buy a fixed number of equipment inventory slots for gems. firstButtonArg is
	/// that number; the first button hands it to its handler, the second button cancels.
	/// </summary>
	public class InventorySlotPurchasePopup : BasePopup
	{
		public delegate void FirstButtonClickDelegate(object arg);
		public delegate void SecondButtonClickDelegate(object arg);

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
		}

		public UILabel titleLabel;
		public UILabel descLabel1;
		public UILabel descLabel2;

		public UISprite buttonResourceSprite;
		public UILabel firstButtonLabel;
		public UILabel secondButtonLabel;

		private FirstButtonClickDelegate _firstButtonClickHandler;
		private SecondButtonClickDelegate _secondButtonClickHandler;
		private int _slotCount;

		/// <summary>
		/// Worked out on each read as the per-slot gem cost times the slot count: at 10 gems a
		/// slot, 5 slots cost 50.
		/// </summary>
		private int price
		{
			get { return ConfigDataTable.instance.purchaseInvenSlotGem * _slotCount; }
		}

		public override void Init(object arg)
		{
			base.Init(arg);

			// With any other argument, the labels and handlers are left as they were.
			if (!(arg is InitArguments))
				return;

			InitArguments initArg = (InitArguments)arg;
			// firstButtonArg must hold a boxed int, since it is unboxed straight into the slot
			// count.
			_slotCount = (int)initArg.firstButtonArg;
			_firstButtonClickHandler = initArg.firstButtonClickHandler;
			_secondButtonClickHandler = initArg.secondButtonClickHandler;

			titleLabel.text = initArg.titleText;
			descLabel1.text = initArg.descText1;
			descLabel2.text = initArg.descText2;
			secondButtonLabel.text = initArg.secondButtonText;

			firstButtonLabel.text = initArg.firstButtonText;
			// Only GEM shows the resource icon and marks the price unaffordable; every other type
			// hides the icon.
			switch (initArg.resourceType)
			{
				case ResourceType.GEM:
					buttonResourceSprite.gameObject.SetActive(true);
					buttonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
					// NGUI colour markup turns the price red when the player cannot afford it.
					if (Main.instance.myPlayerDataManager.playerData.basicData.gem < price)
						firstButtonLabel.text = "[FF0000]" + initArg.firstButtonText + "[-]";
					break;
				default:
					buttonResourceSprite.gameObject.SetActive(false);
					break;
			}
		}

		public override void Close()
		{
			base.Close();

			// After Close, a late button press reaches no caller.
			_firstButtonClickHandler = null;
			_secondButtonClickHandler = null;
		}

		public override void BackButton()
		{
			OnClickSecondButton();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickFirstButton()
		{
			// The gem balance can change after Init. When it is short, this popup leaves the queue
			// and the need-gem popup replaces it without calling the handler.
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem < price)
			{
				PopupManager.instance.Dequeue();
				PopupHelper.instance.NeedGemPopup();
				return;
			}

			// The purchase reply spends tempGem, so the price is set here before the handler runs.
			Main.instance.myPlayerDataManager.playerData.basicData.tempGem = price;
			if (_firstButtonClickHandler != null)
				_firstButtonClickHandler(_slotCount);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickSecondButton()
		{
			// The popup does not dequeue itself here, so closing is up to the handler.
			if (_secondButtonClickHandler != null)
				_secondButtonClickHandler(null);
		}
	}
}
