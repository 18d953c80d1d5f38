/*
 * Shows a friend's nickname, level, trophies and time since the last interaction, with two
 * caller-defined buttons. Init fills each label only if it is assigned and stores each button's
 * handler and argument; the button clicks forward those arguments, while back and close just
 * dequeue the popup. Close clears every label.
 */
using UnityEngine;
using System.Text;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using Player.Social;

namespace RenriVo.GUI.Popup
{
	public class FriendInfoOneButtonPopup : BasePopup
	{
		public delegate void FirstButtonClickDelegate( object arg );
		public delegate void SecondButtonClickDelegate( object arg );

		/// <summary>
		/// Passed boxed to Init; any other argument type leaves the labels and handlers from the
		/// previous showing.
		/// </summary>
		public struct InitArguments
		{
			public ResourceType	resourceType;
			public FriendInfo friendInfo;
			public string titleText;
			public string firstButtonText;
			public string secondButtonText;
            public FirstButtonClickDelegate firstButtonClickHandler;
			public object firstButtonArg;
			public SecondButtonClickDelegate secondButtonClickHandler;
			public object secondButtonArg;
		}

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
		private object 	_secondDelegateParam;

		/// <summary>
		/// Thirty days in milliseconds: 30 × 86,400,000 = 2,592,000,000.
		/// </summary>
		private const long Month = 2592000000;

		#region [ Popup Init ]

		public event FirstButtonClickDelegate	firstButtonClickHandler;
		public event SecondButtonClickDelegate	secondButtonClickHandler;

		/// <summary>
		/// base.Init runs before the type check, so it happens even for an unexpected argument.
		/// </summary>
		public override void Init (object arg)
		{
			base.Init (arg);

			if (!(arg is InitArguments))
			{
				return;
			}

			InitArguments arguments = (InitArguments)arg;

			if (this.titleLabel != null) 
			{		
				this.titleLabel.text = arguments.titleText;
			}

			if (this.nicknameLabel != null)
			{
				this.nicknameLabel.text = arguments.friendInfo.nick;
			}
			
			if (this.levelLabel != null)
			{
                this.levelLabel.text = arguments.friendInfo.level.ToString();
            }   
            
			if (this.trophyLabel != null)
			{
				this.trophyLabel.text = arguments.friendInfo.trophy.ToString();
			}

			if (this.lastVisitTimeLabel != null)
			{
				// Shows the elapsed time only when the last interaction is within thirty days of
				// the server's current time; an interaction five days ago gives a short duration
				// string, and older ones show the no-interaction text. The comparison treats
				// relationTime as a millisecond timestamp on the same scale as the server clock.
				if( arguments.friendInfo.relationTime + Month > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() )
				{
					this.lastVisitTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteraction), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetDuration(arguments.friendInfo.relationTime)));
				}
				else
				{
					this.lastVisitTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteractionNone);
				}
			}
			
			// Caption, argument and handler are taken only when the button exists, so a missing
			// button keeps the old handler.
			if (this.firstButton != null)
			{
				this.firstButtonLabel.text = arguments.firstButtonText;
				this._firstDelegateParam = arguments.firstButtonArg;
                firstButtonClickHandler = arguments.firstButtonClickHandler;
            }

			if (this.secondButton != null)
			{	
				this.secondButtonLabel.text = arguments.secondButtonText;
				this._secondDelegateParam = arguments.secondButtonArg;
                secondButtonClickHandler = arguments.secondButtonClickHandler;
            }
        }

		/// <summary>
		/// Clears the texts so a reused popup does not show the previous friend; the handlers stay
		/// assigned until the next Init.
		/// </summary>
		public override void Close ()
		{
			base.Close ();

            this.titleLabel.text = null;
            this.nicknameLabel.text = null;
            this.levelLabel.text = null;
            this.trophyLabel.text = null;
            this.lastVisitTimeLabel.text = null;
            this.firstButtonLabel.text = null;
            this.secondButtonLabel.text = null;
		}

		/// <summary>
		/// The back key closes the popup without calling either button handler.
		/// </summary>
		public override void BackButton ()
		{
			OnClickCloseButton();
		}
		#endregion

		#region [ Button Click Event ]
		/// <summary>
		/// Forwards firstButtonArg; closing the popup is left to the handler.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickFirstButton()
		{
			if (firstButtonClickHandler != null)
				firstButtonClickHandler(_firstDelegateParam);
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
		}
		#endregion
	}
}
