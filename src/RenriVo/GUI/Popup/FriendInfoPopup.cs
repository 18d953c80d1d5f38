/*
 * Shows one friend's nickname, level, trophy count and how recent the last interaction was, along
 * with two buttons that the caller configures. Init unpacks an InitArguments value into the labels
 * and stores each button's handler and argument in paired fields. The NGUI click methods later
 * call the stored handler with its stored argument. The close button and the back button both
 * leave through PopupManager.Dequeue, and Close blanks the labels.
 */
using UnityEngine;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
    [Beebyte.Obfuscator.Skip]
    public class FriendInfoPopup : BaseSystem.BasePopup
    {
        public UILabel titleLabel;
        public UILabel nicknameLabel;
        public UILabel levelLabel;
        public UILabel trophyLabel;
        public UILabel lastVisitTimeLabel;
        public UIImageButton firstButton;
        public UIImageButton secondButton;
        public UILabel firstButtonLabel;
        public UILabel secondButtonLabel;
        private object _firstDelegateParam;
        private object _secondDelegateParam;

        /// <summary>
        /// Thirty days counted in milliseconds (2,592,000,000). The recency check adds it straight
        /// to relationTime, so relationTime is read on the same scale as the server timestamp.
        /// </summary>
        private const long Month = 1000L * 60 * 60 * 24 * 30;

        public event FirstButtonClickDelegate firstButtonClickHandler;
        
        public event SecondButtonClickDelegate secondButtonClickHandler;

        /// <summary>
        /// Passed to Init as a boxed object. A button whose handler is left null does nothing when
        /// clicked, because the click methods check for null.
        /// </summary>
        public struct InitArguments
        {
            public BaseSystem.BasePopup.ResourceType resourceType;
            public Player.Social.FriendInfo friendInfo;
            public string titleText;
            public string firstButtonText;
            public string secondButtonText;
            public FirstButtonClickDelegate firstButtonClickHandler;
            public object firstButtonArg;
            public SecondButtonClickDelegate secondButtonClickHandler;
            public object secondButtonArg;
        }

        public override void Init(object arg)
        {
            base.Init(arg);

            // Any argument that is not an InitArguments leaves the labels and handlers as they
            // were after base.Init.
            if(arg is InitArguments == false)
                return;

            InitArguments initArguments = (InitArguments)arg;

            if (titleLabel != null)
            {
                titleLabel.text = initArguments.titleText;
            }
            if (nicknameLabel != null)
            {
                nicknameLabel.text = initArguments.friendInfo.nick;
            }

            if (levelLabel != null)
            {
                levelLabel.text = initArguments.friendInfo.level.ToString();
            }

            if (trophyLabel != null)
            {
                trophyLabel.text = initArguments.friendInfo.trophy.ToString();
            }

            if (lastVisitTimeLabel != null)
            {
                // The elapsed time is shown only when the relation is under 30 days old; anything
                // older shows the "none" text. For example, a relationTime 1,000,000,000 before
                // now gives relationTime + 2,592,000,000 > now, so the duration string is shown.
                if (initArguments.friendInfo.relationTime + Month > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    lastVisitTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteraction), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetDuration(initArguments.friendInfo.relationTime), false));
                }
                else
                {
                    lastVisitTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteractionNone);
                }
            }

            if (firstButton != null)
            {
                // The label is written only inside the button check, so firstButtonLabel must be
                // assigned whenever firstButton is.
                firstButtonLabel.text = initArguments.firstButtonText;
                _firstDelegateParam = initArguments.firstButtonArg;
                // Assigning with = replaces any earlier subscribers to the event with the delegate
                // from the arguments. The same holds for the second button.
                this.firstButtonClickHandler = initArguments.firstButtonClickHandler;
            }

            if (secondButton != null)
            {
                secondButtonLabel.text = initArguments.secondButtonText;
                _secondDelegateParam = initArguments.secondButtonArg;
                this.secondButtonClickHandler = initArguments.secondButtonClickHandler;
            }
        }

        public override void Close()
        {
            base.Close();

            // Close dereferences every label without a null check, unlike Init, so all seven must
            // be assigned.
            titleLabel.text = null;
            nicknameLabel.text = null;
            levelLabel.text = null;
            trophyLabel.text = null;
            lastVisitTimeLabel.text = null;
            firstButtonLabel.text = null;
            secondButtonLabel.text = null;

        }

        public override void BackButton()
        {
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickFirstButton()
        {
            // Passes the argument stored by Init, not anything read at click time.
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
            PopupManager.instance.Dequeue();
        }

        public delegate void FirstButtonClickDelegate(object arg);
        public delegate void SecondButtonClickDelegate(object arg);
    }
}
