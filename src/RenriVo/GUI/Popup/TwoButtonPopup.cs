/*
 * Shows a generic confirmation popup with a title, a description and two buttons, each of which
 * forwards a caller-supplied argument to a caller-supplied handler. Init copies everything from an
 * InitArguments value, picks the resource icon and the label for the first button, and decides
 * whether the user may close the popup, calling the base Init last. The close button and the back
 * button both dequeue the popup and then notify the close handler. Close blanks only the texts and
 * the sprite, and leaves the handlers in place.
 */
namespace RenriVo.GUI.Popup
{
    using Controller;

    public class TwoButtonPopup : BaseSystem.BasePopup
    {
        public delegate void ButtonClickDelegate(object arg);
        /// <summary>
        /// Settings for Init. disableClose hides the close button and discards the close handler
        /// and its argument, while dontApplyTargetFrame clears _applyTargetFrameRate.
        /// </summary>
        public struct InitArguments
        {
            public BaseSystem.BasePopup.ResourceType resourceType;

            public string titleText;
            public string descText;

            public string firstButtonText;
            public string secondButtonText;

            public ButtonClickDelegate firstButtonClickHandler;
            public object firstButtonArg;

            public ButtonClickDelegate secondButtonClickHandler;
            public object secondButtonArg;

            public bool disableClose;
            public ButtonClickDelegate closeButtonClilckHandler;
            public object closeButtonArg;

            public bool dontApplyTargetFrame;
        }

        public UILabel titleLabel;
        public UILabel descLabel;
        public UIImageButton firstButton;
        public UIImageButton secondButton;
        public UIImageButton closeButton;
        public UISprite buttonResourceSprite;
        public UILabel firstButtonLabel;
        /// <summary>
        /// Optional label that shows the first button text in place of firstButtonLabel when it
        /// exists and a resource icon is shown.
        /// </summary>
        public UILabel firstButtonLabelForPrice;
        public UILabel secondButtonLabel;
        protected object _firstDelegateParam;
        protected object _secondDelegateParam;
        protected object _closeDelegateParam;

        public ButtonClickDelegate firstButtonClickHandler;
        public ButtonClickDelegate secondButtonClickHandler;
        public ButtonClickDelegate closeButtonClilckHandler;

        public override void Init(object arg)
        {
            // Returning here also skips base.Init, since that call comes at the end of this
            // method.
            if (!(arg is InitArguments))
            {
                return;
            }
            InitArguments t = (InitArguments)arg;
            this._applyTargetFrameRate = !t.dontApplyTargetFrame;
            if (titleLabel != null)
            {
                titleLabel.text = t.titleText;
            }
            if (descLabel != null)
            {
                descLabel.text = t.descText;
            }
            // Cleared up front so that text left from an earlier Init does not remain when the
            // text goes to firstButtonLabel below.
            if (firstButtonLabelForPrice != null)
            {
                firstButtonLabelForPrice.text = null;
            }
            if (firstButton != null)
            {
                if (t.resourceType == BaseSystem.BasePopup.ResourceType.GOLD)
                {
                    buttonResourceSprite.gameObject.SetActive(true);
                    buttonResourceSprite.spriteName = "CommonIcon_Resource_Gold";
                }
                else if (t.resourceType == BaseSystem.BasePopup.ResourceType.NECTAR)
                {
                    buttonResourceSprite.gameObject.SetActive(true);
                    buttonResourceSprite.spriteName = "CommonIcon_Resource_Nectar";
                }
                else if (t.resourceType == BaseSystem.BasePopup.ResourceType.AETHER)
                {
                    buttonResourceSprite.gameObject.SetActive(true);
                    buttonResourceSprite.spriteName = "CommonIcon_Resource_Aether";
                }
                else if (t.resourceType == BaseSystem.BasePopup.ResourceType.GEM)
                {
                    // Gem costs in the guild and guild fort modes use the guild gem icon instead.
                    if ((Main.instance.gameMode == Main.GameModeType.GUILD) || (Main.instance.gameMode == Main.GameModeType.GUILD_FORT))
                    {
                        buttonResourceSprite.gameObject.SetActive(true);
                        buttonResourceSprite.spriteName = "CommonIcon_Resource_Guildgem";
                    }
                    else
                    {
                        buttonResourceSprite.gameObject.SetActive(true);
                        buttonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
                    }
                }
                else if (t.resourceType == BaseSystem.BasePopup.ResourceType.STAR)
                {
                    buttonResourceSprite.gameObject.SetActive(true);
                    buttonResourceSprite.spriteName = "CommonIcon_Resource_Medal3";
                }
                else if (t.resourceType == BaseSystem.BasePopup.ResourceType.NONE)
                {
                    buttonResourceSprite.gameObject.SetActive(false);
                }

                // For example, GOLD with a price label puts the text on the price label and clears
                // firstButtonLabel; NONE, or no price label, puts the text on firstButtonLabel.
                if (t.resourceType != TwoButtonPopup.ResourceType.NONE && firstButtonLabelForPrice != null)
                {
                    firstButtonLabelForPrice.text = t.firstButtonText;
                    firstButtonLabel.text = null;
                }
                else
                {
                    firstButtonLabel.text = t.firstButtonText;
                }

                _firstDelegateParam = t.firstButtonArg;
                firstButtonClickHandler = t.firstButtonClickHandler;
            }
            if (secondButton != null)
            {
                secondButtonLabel.text = t.secondButtonText;
                _secondDelegateParam = t.secondButtonArg;
                secondButtonClickHandler = t.secondButtonClickHandler;
            }
            // The base flag is set from disableClose, and the close button is visible only when
            // closing is allowed.
            this.enableCloseByUser = !t.disableClose;
            if (closeButton != null)
            {
                closeButton.gameObject.SetActive(this.enableCloseByUser);
            }
            // A close handler is ignored when closing is disabled.
            _closeDelegateParam = this.enableCloseByUser ? t.closeButtonArg : null;
            closeButtonClilckHandler = this.enableCloseByUser ? t.closeButtonClilckHandler : null;
            // Unlike TrapAutoRefillPopup, which calls it first, this class runs the base Init only
            // after every field above is set.
            base.Init(arg);
        }

        /// <summary>
        /// Each widget is null-checked before its text or sprite name is cleared; handlers and
        /// saved arguments stay until the next Init.
        /// </summary>
        public override void Close()
        {
            base.Close();
            if (titleLabel != null)
            {
                titleLabel.text = null;
            }
            if (descLabel != null)
            {
                descLabel.text = null;
            }
            if (buttonResourceSprite != null)
            {
                buttonResourceSprite.spriteName = null;
            }
            if (firstButtonLabel != null)
            {
                firstButtonLabel.text = null;
            }
            if (firstButtonLabelForPrice != null)
            {
                firstButtonLabelForPrice.text = null;
            }
            if (secondButtonLabel != null)
            {
                secondButtonLabel.text = null;
            }
        }

        /// <summary>
        /// Back takes the close path: it dequeues the popup and calls the close handler, which is
        /// null when disableClose was set.
        /// </summary>
        public override void BackButton()
        {
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickFirstButton()
        {
            if (this.firstButtonClickHandler != null)
            {
                this.firstButtonClickHandler(_firstDelegateParam);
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

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            // Dequeues first, then calls the handler with the argument saved in Init.
            BaseSystem.PopupManager.instance.Dequeue();
            if (this.closeButtonClilckHandler != null)
            {
                this.closeButtonClilckHandler(_closeDelegateParam);
            }
        }
    }
}
