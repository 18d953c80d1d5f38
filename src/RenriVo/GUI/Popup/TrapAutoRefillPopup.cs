/*
 * Shows a popup for buying a trap auto-refill period with gems, where the user steps through the
 * products of the background table and pays for the selected one. Init copies texts and handlers
 * from an InitArguments value, snapshots the table keys into _productList and starts at index 0.
 * The Next and Prev buttons wrap _productIndex around the list, then refresh the duration label
 * and the price through GetProductTerm and ChangeGem. The first button checks the gem balance
 * against the selected price, stores the price in tempGem and passes the product key to the
 * caller's handler. While auto-refill is on, Update rewrites the second description with the
 * remaining time at a throttled rate, and Close drops the product list so that the next Init
 * rebuilds it.
 */
namespace RenriVo.GUI.Popup
{
    using LocalizationSystem;
    using Player.Bg;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TrapAutoRefillPopup : BaseSystem.BasePopup
    {
        public delegate void CloseButtonClickDelegate(object arg);

        public delegate void FirstButtonClickDelegate(object arg);

        /// <summary>
        /// Settings for Init. When a first button exists, firstButtonArg must box a bool, because
        /// Init casts it to the auto-refill flag; the first handler is later called with the
        /// selected product key, not with firstButtonArg.
        /// </summary>
        public struct InitArguments
        {
            public BaseSystem.BasePopup.ResourceType resourceType;

            public string titleText;

            public string descText1;

            public string descText2;

            public string descText3;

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

        public delegate void SecondButtonClickDelegate(object arg);

        public delegate void TwoButtonUpdateDelegate(UILabel descLabel);

        public UILabel titleLabel;

        public UILabel descLabel1;

        public UILabel descLabel2;

        public UILabel descLabel3;

        public UILabel durationLabel;

        public UIImageButton firstButton;

        public UIImageButton secondButton;

        public UISprite buttonResourceSprite;

        public UILabel firstButtonLabel;

        public UILabel secondButtonLabel;

        private object _firstDelegateParam;

        private object _secondDelegateParam;

        private object _closeDelegateParam;

        /// <summary>
        /// Keys of the auto-refill product table in enumeration order; _productIndex selects one of
        /// them, and _productCount, read from the same table, bounds that index.
        /// </summary>
        private List<string> _productList;

        private int _productIndex;

        private int _productCount;

        private bool _isLabelUpdateNeeded;

        /// <summary>
        /// Server timestamp of the last remaining-time refresh; Init seeds it with the current
        /// time, so the first refresh waits a full interval.
        /// </summary>
        private long _lastUpdateTimestamp;

        /// <summary>
        /// Taken from firstButtonArg in Init; Update refreshes the remaining-time text only while
        /// this is true.
        /// </summary>
        private bool _isTrapAutoRefillOn;

        public event FirstButtonClickDelegate firstButtonClickHandler;

        public event SecondButtonClickDelegate secondButtonClickHandler;

        public event CloseButtonClickDelegate closeButtonClilckHandler;

        public event TwoButtonUpdateDelegate popupUpdateHandler;

        public override void Init(object arg)
        {
            base.Init(arg);
            // With an argument of another type, only the base initialisation runs and none of the
            // fields below are reset.
            if (!(arg is InitArguments))
            {
                return;
            }
            _productIndex = 0;
            // The bound comes from the table, not from _productList, so the two must stay the same
            // size; an empty table gives 0, and every lookup then falls back to empty text and a
            // price of 0.
            _productCount = BgTable.instance.bgTrapAutoRefillProductTable.Count();
            _lastUpdateTimestamp = AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            _isLabelUpdateNeeded = false;
            _isTrapAutoRefillOn = false;

            var t = (InitArguments)arg;
            // The list is built only when it is null; Close sets it to null, so each Init after a
            // Close reads the table keys again.
            if (_productList == null)
            {
                _productList = new List<string>();
                foreach (var pair in BgTable.instance.bgTrapAutoRefillProductTable)
                {
                    _productList.Add(pair.Key);
                }
            }
            if (durationLabel != null)
            {
                durationLabel.text = GetProductTerm(_productIndex);
            }
            if (titleLabel != null)
            {
                titleLabel.text = t.titleText;
            }
            if (descLabel1 != null)
            {
                descLabel1.text = t.descText1;
            }
            if (descLabel2 != null)
            {
                descLabel2.text = t.descText2;
            }
            if (descLabel3 != null)
            {
                descLabel3.text = t.descText3;
            }
            if (firstButton != null)
            {
                _isTrapAutoRefillOn = (bool)t.firstButtonArg;
                // Written as plain text here; in the GEM case, ChangeGem below rewrites it with
                // affordability marking.
                firstButtonLabel.text = GetProductPrice(_productIndex).ToString();
                firstButtonClickHandler = t.firstButtonClickHandler;
                // Picks the icon beside the price; a resource type not listed here leaves the
                // sprite as it was.
                switch (t.resourceType)
                {
                    case BaseSystem.BasePopup.ResourceType.GOLD:
                        buttonResourceSprite.gameObject.SetActive(true);
                        buttonResourceSprite.spriteName = "CommonIcon_Resource_Gold";
                        break;
                    case BaseSystem.BasePopup.ResourceType.NECTAR:
                        buttonResourceSprite.gameObject.SetActive(true);
                        buttonResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
                        break;
                    case BaseSystem.BasePopup.ResourceType.AETHER:
                        buttonResourceSprite.gameObject.SetActive(true);
                        buttonResourceSprite.spriteName = "CommonIcon_Resource_Aether";
                        break;
                    case BaseSystem.BasePopup.ResourceType.GEM:
                        buttonResourceSprite.gameObject.SetActive(true);
                        buttonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
                        ChangeGem();
                        break;
                    case BaseSystem.BasePopup.ResourceType.NONE:
                        buttonResourceSprite.gameObject.SetActive(false);
                        break;
                }
            }
            if (secondButton != null)
            {
                secondButtonLabel.text = t.secondButtonText;
                _secondDelegateParam = t.secondButtonArg;
                secondButtonClickHandler = t.secondButtonClickHandler;
            }
            // The close argument and handler are replaced only when a handler is given; otherwise
            // the values from an earlier Init stay.
            if (t.closeButtonClilckHandler != null)
            {
                _closeDelegateParam = t.closeButtonArg;
                closeButtonClilckHandler = t.closeButtonClilckHandler;
            }
            popupUpdateHandler = t.updateDelegate;
        }

        /// <summary>
        /// Fills the localized day-word pattern with the product's term, for example putting a term
        /// of 30 into the pattern's placeholder; an index outside 0 to _productCount-1 yields an
        /// empty string.
        /// </summary>
        private string GetProductTerm(int productIndex)
        {
            if (productIndex >= _productCount || productIndex < 0)
            {
                return string.Empty;
            }
            BgTrapAutoRefillProductTable table = BgTable.instance.bgTrapAutoRefillProductTable[_productList[productIndex]];
            return string.Format(LocalizationTable.instance.GetString(LocalizationType.HudTime_DayWord), table.term);
        }

        /// <summary>
        /// Returns the product's gem price, or 0 for an index out of range.
        /// </summary>
        private int GetProductPrice(int productIndex)
        {
            if (productIndex >= _productCount || productIndex < 0)
            {
                return 0;
            }
            BgTrapAutoRefillProductTable table = BgTable.instance.bgTrapAutoRefillProductTable[_productList[productIndex]];
            return table.priceGem;
        }

        /// <summary>
        /// Returns the table key that OnClickFirstButton hands to the purchase handler, or an empty
        /// string for an index out of range.
        /// </summary>
        private string GetProductId(int productIndex)
        {
            if (productIndex >= _productCount || productIndex < 0)
            {
                return string.Empty;
            }
            return _productList[productIndex];
        }

        /// <summary>
        /// Blanks the texts after the base close and releases the product list. The label and
        /// sprite references are used here without null checks, so all of them must be assigned.
        /// </summary>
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
            _productList.Clear();
            _productList = null;
        }

        /// <summary>
        /// Back acts as the second button, not as the close button.
        /// </summary>
        public override void BackButton()
        {
            OnClickSecondButton();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickFirstButton()
        {
            // Stops the purchase when there is no product at the index, as with an empty table,
            // where the index can be 0 or -1.
            if (_productIndex < 0 || _productIndex >= _productCount)
            {
                return;
            }
            int price = GetProductPrice(_productIndex);
            // For example, with 50 gems and a price of 80, this closes the popup and opens the
            // need-gem popup instead of buying.
            if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem < price)
            {
                OnClickCloseButton();
                PopupHelper.instance.NeedGemPopup();
                return;
            }
            // The price is stored in tempGem before the handler runs, and the handler receives the
            // product key.
            Controller.Main.instance.myPlayerDataManager.playerData.basicData.tempGem = price;
            if (this.firstButtonClickHandler != null)
            {
                this.firstButtonClickHandler(GetProductId(_productIndex));
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickSecondButton()
        {
            if (this.secondButtonClickHandler != null)
            {
                this.secondButtonClickHandler(_secondDelegateParam);
            }
        }

        /// <summary>
        /// When IsLabelUpdateNeeded allows it, rewrites descLabel2 with the formatted remaining
        /// auto-refill time.
        /// </summary>
        private void Update()
        {
            if (IsLabelUpdateNeeded() && descLabel2 != null)
            {
                descLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AutoRefill_RenewalPopupDesc2), Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetTrapAutoRefillRemainTimeInString());
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            // Dequeues the popup first, then calls the close handler with the argument saved in
            // Init.
            BaseSystem.PopupManager.instance.Dequeue();
            if (this.closeButtonClilckHandler != null)
            {
                this.closeButtonClilckHandler(_closeDelegateParam);
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickNextButton()
        {
            // Wraps forward: with 3 products, index 2 becomes 0.
            _productIndex++;
            if (_productIndex >= _productCount)
            {
                _productIndex = 0;
            }
            if (durationLabel != null)
            {
                durationLabel.text = GetProductTerm(_productIndex);
            }
            ChangeGem();
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickPrevButton()
        {
            // Wraps backward: with 3 products, index 0 becomes 2. With none, it becomes -1, and
            // the lookups then return empty text and a price of 0.
            _productIndex--;
            if (_productIndex < 0)
            {
                _productIndex = _productCount - 1;
            }
            if (durationLabel != null)
            {
                durationLabel.text = GetProductTerm(_productIndex);
            }
            ChangeGem();
        }

        /// <summary>
        /// Shows the current price, wrapped in colour markup when the gem balance is below it. For
        /// example, 50 gems against a price of 80 gives the marked text, while 80 gems against 80
        /// gives the plain number.
        /// </summary>
        private void ChangeGem()
        {
            if (firstButtonLabel != null)
            {
                int price = GetProductPrice(_productIndex);
                if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem < price)
                {
                    firstButtonLabel.text = "[FF0000]" + price.ToString() + "[-]";
                }
                else
                {
                    firstButtonLabel.text = price.ToString();
                }
            }
        }

        /// <summary>
        /// Returns true at most once per 1000 server-timestamp units while auto-refill is on,
        /// moving _lastUpdateTimestamp forward each time. For example, with a last value of 5000, a
        /// current time of 5999 gives false, and 6000 gives true and stores 6000.
        /// </summary>
        private bool IsLabelUpdateNeeded()
        {
            if (_isTrapAutoRefillOn == true)
            {
                long curTimestamp = AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                if (curTimestamp - _lastUpdateTimestamp >= 1000)
                {
                    _lastUpdateTimestamp = curTimestamp;
                    return true;
                }
            }
            return false;
        }
    }
}
