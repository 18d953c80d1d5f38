/*
 * Lets the guild buy extra guardian slots with guild gems. Init fills the texts from
 * InitArguments, stores the button handlers, starts the count at one slot, and works out how many
 * slots can still be added from the config maximum and the guild's current count. The previous and
 * next buttons step the count with wrap-around, and each change recomputes the price in
 * UpdatePriceInfo. OK checks the guild gem balance and hands the chosen count to the first
 * handler, while cancel calls the second handler with null.
 */
using UnityEngine;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.Base;

namespace RenriVo.GUI.Popup
{
    /// <summary>
    /// 영웅 슬롯구매창
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class GuardianHeroSlotPurchasePopup : BaseSystem.BasePopup
    {
        public UILabel titleLabel;
        public UILabel mainDescLabel;
        public UILabel subDescLabel;
        public UILabel slotCountLabel;

        public UIImageButton firstButton; // 버튼에 텍스트 못넣어서
        public UIImageButton secondButton; // 버튼에 텍스트 못넣어서
        public UILabel firstButtonLabel; // 버튼에 텍스트 못넣어서
        public UILabel secondButtonLabel; // 버튼에 텍스트 못넣어서

        private object _firstDelegateParam;
        private object _secondDelegateParam;
        private object _closeDelegateParam;

        /// <summary>
        /// 현재 슬롯 수
        /// </summary>
        private int _curSlotCount;

        /// <summary>
        /// 최소 구입 슬롯수
        /// </summary>
        private int _minSlotCount;

        /// <summary>
        /// 슬롯 추가 가능수
        /// </summary>
        private int _slotAddableCount;


        /// <summary>
        /// 최종 슬롯 비용
        /// </summary>
        private int _finalPrice;

        #region Property
        public event FirstButtonClickDelegate firstButtonClickHandler;
        public event SecondButtonClickDelegate secondButtonClickHandler;
        public event CloseButtonClickDelegate closeButtonClilckHandler;


        #endregion

        /// <summary>
        /// A class, so Init reads it with as; any other argument makes Init return right after
        /// base.Init.
        /// </summary>
        public class InitArguments
        {
            public string titleText;
            public string mainDescText;
            public string subDescText;
            public string firstButtonText;
            public string secondButtonText;
            public FirstButtonClickDelegate firstButtonClickHandler;
            public object firstButtonArg;
            public SecondButtonClickDelegate secondButtonClickHandler;
            public object secondButtonArg;
			public CloseButtonClickDelegate closeButtonClilckHandler;
			public object closeButtonArg;
        }

        public override void Init(object arg)
        {
            base.Init(arg);

            InitArguments message = arg as InitArguments;
            if (message == null)
                return;

            if (titleLabel != null)
            {
                titleLabel.text = message.titleText;
            }

            if (mainDescLabel != null)
            {
                mainDescLabel.text = message.mainDescText;
            }

            if (subDescLabel != null)
            {
                subDescLabel.text = message.subDescText;
            }

            if (firstButton != null)
            {
                firstButtonLabel.text = message.firstButtonText;
                // Unboxed to int, so firstButtonArg must hold a boxed int.
                _firstDelegateParam = (int)message.firstButtonArg;

                this.firstButtonClickHandler = message.firstButtonClickHandler;

            }

            if (secondButton != null)
            {
                secondButtonLabel.text = message.secondButtonText;
                _secondDelegateParam = message.secondButtonArg;

                this.secondButtonClickHandler = message.secondButtonClickHandler;
            }

            // The close handler and its argument are stored only when a handler is supplied.
            if (message.closeButtonClilckHandler != null)
            {
                _closeDelegateParam = message.closeButtonArg;

                this.closeButtonClilckHandler = message.closeButtonClilckHandler;
            }

            // The count starts at one here whatever _slotAddableCount is, and the label shows it
            // straight away.
            _curSlotCount = 1;	// 최소 추가 수
			if (slotCountLabel != null)
				slotCountLabel.text = "" + _curSlotCount;

			_minSlotCount = 1;	// 최소 추가 수
			
            _finalPrice = 0;

            // For example, a configured maximum of 10 and a current count of 7 allow 3 more slots.
            _slotAddableCount = ConfigDataTable.instance.guildGuardianMaximumSlot - Controller.Main.instance.myPlayerDataManager.playerData.guildData.maxGuardianCount;

            // Overwrites the subDescLabel and firstButtonLabel texts set above with the slot range
            // and the price.
            this.UpdatePriceInfo();
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Empty, so the back button leaves the popup open; only OK and cancel close it.
        /// </summary>
        public override void BackButton()
        {
        }

        /// <summary>
        /// 슬롯 가격정보 갱신 
        /// </summary>
        private void UpdatePriceInfo()
        {
            if (subDescLabel != null)
            {
                int beforeSlotCount = Controller.Main.instance.myPlayerDataManager.playerData.guildData.maxGuardianCount;
                // Shows the current count and the count after purchase; for example, 7 and 10 when
                // three slots are chosen.
                subDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), beforeSlotCount, beforeSlotCount + _curSlotCount);
            }

            // For example, a slot price of 100 and three slots give 300.
            _finalPrice = ConfigDataTable.instance.guildGuardianSlotPrice * _curSlotCount;

            if (firstButtonLabel != null)
            {
                if (Controller.Main.instance.myPlayerDataManager.playerData.guildData.guildGem < _finalPrice)
                {
                    // NGUI colour tags turn the price red when guild gems fall short. The same
                    // comparison is repeated at purchase time.
                    firstButtonLabel.text = "[FF0000]" + _finalPrice.ToString() + "[-]";
                }
                else
                {
                    firstButtonLabel.text = _finalPrice.ToString();
                }
            }
            
        }

        /// <summary>
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickPrevButton()
        {
            _curSlotCount--;
            if (_curSlotCount < 1)
            {
                // Stepping below one wraps to the largest addable count. With 3 addable, 1 becomes
                // 0, then Max(1, 3) gives 3.
                _curSlotCount = Mathf.Max(_minSlotCount, _slotAddableCount);
            }

            // Keeps the count between 1 and _slotAddableCount after the wrap.
            _curSlotCount = Mathf.Clamp(_curSlotCount, 1, _slotAddableCount);

            if (slotCountLabel != null)
                slotCountLabel.text = "" + _curSlotCount;

            this.UpdatePriceInfo();
        }

        /// <summary>
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickNextButton()
        {
            _curSlotCount++;

            // Stepping past the last addable count wraps back to _minSlotCount. With 3 addable, 3
            // becomes 4, which resets to 1.
            if (_curSlotCount > _slotAddableCount)
            {
                _curSlotCount = _minSlotCount;
            }
            else
            {
                _curSlotCount = Mathf.Clamp(_curSlotCount, 1, _slotAddableCount);
            }

            if (slotCountLabel != null)
                slotCountLabel.text = "" + _curSlotCount;

            this.UpdatePriceInfo();
        }

        /// <summary>
        /// NGUI event
        /// 구입
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickOkButton()
        {
           
            // Dequeued before the gem check. On a shortfall the message shows after the popup has
            // closed, and the handler is not called.
            PopupManager.instance.Dequeue();

            if (Controller.Main.instance.myPlayerDataManager.playerData.guildData.guildGem < _finalPrice)
            {
                NguiController.instance.SystemMessage("길드젬이 부족합니다.", 5f);
                return;
            }

            if (firstButtonClickHandler != null)
            {
                // The handler receives the chosen slot count boxed as an object.
                this.firstButtonClickHandler(_curSlotCount);
            }
        }

        /// <summary>
        /// NGUI event
        /// 취소
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCancelButton()
        {
            PopupManager.instance.Dequeue();

            if (this.secondButtonClickHandler != null)
            {
                // Cancel always passes null, not the stored second argument.
                this.secondButtonClickHandler(null);
            }
        }

        public delegate void FirstButtonClickDelegate(object arg);
        public delegate void SecondButtonClickDelegate(object arg);
		public delegate void CloseButtonClickDelegate(object arg);
    }
}
