/*
 * Shows a two-button request dialog and forwards the button taps to handlers the caller supplies.
 * A string passed to Init switches its layout among request, waiting and warn modes. Init copies
 * texts, handlers and arguments from InitArguments into the labels and private fields, and the
 * click methods read those fields later, so Init has to run before any tap. The first button
 * passes the text typed into the input field rather than the argument given at Init. The second
 * button passes its stored argument, and the back key acts like the second button.
 */
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using System;
using UnityEngine;

namespace RenriVo.GUI.Popup
{
	public class HeroRequestPopup : BasePopup
	{
		public delegate void FirstButtonClickDelegate (object arg);
		public delegate void SecondButtonClickDelegate (object arg);
		public event FirstButtonClickDelegate firstButtonClickHandler;
		public event SecondButtonClickDelegate secondButtonClickHandler;
		
		/// <summary>
		/// The caller fills this in and boxes it into Init's object argument. An argument of any
		/// other type makes Init stop right after base.Init, so the texts and handlers from the
		/// previous Init stay in place.
		/// </summary>
		public struct InitArguments
		{			
			public BasePopup.ResourceType resourceType;
			
			public string titleText;
			public string defaultMessage;
			public string remainTime;
			public string popupType;
			public int gem;
			public string firstButtonText;
			public string secondButtonText;
			
			public FirstButtonClickDelegate firstButtonClickHandler;
			public object firstButtonArg;
			public SecondButtonClickDelegate secondButtonClickHandler;
			public object secondButtonArg;
		}
		
		public GameObject waitingDescGo;
		public GameObject warnDescGo;
		public GameObject requestDescGo;
		
		public UILabel titleLabel;
		public UILabel remainTimeLabel;
		public UIInput requestInputMessage;
					
		public UISprite resourceSprite;

		public UILabel requestGem;
		
		public UIImageButton firstButton;
		public UIImageButton secondButton;
		public UILabel firstButtonLabel;
		public UILabel secondButtonLabel;
		
		private object _firstDelegateParam;
		private object _secondDelegateParam;
		
		public override void Init (object arg)
		{
			base.Init (arg);
			
			if(!(arg is InitArguments))
				return;
			
			InitArguments initArg = (InitArguments)arg;
			
			// Set Title
			if(titleLabel != null)
			{
				titleLabel.text = initArg.titleText;
			}
			
			// Input Text and Default Message
			if(requestInputMessage != null)
			{
				requestInputMessage.text = string.Empty;
				requestInputMessage.defaultText = initArg.defaultMessage;
			}
			
			// Button
			if(firstButton != null)
			{
				firstButtonLabel.text = initArg.firstButtonText;
				_firstDelegateParam = initArg.firstButtonArg;
				// Assigning with = from inside the class replaces every handler already
				// subscribed, so only the handler from these arguments stays, and it may be null.
				firstButtonClickHandler = initArg.firstButtonClickHandler;
			}
			if(secondButton != null)
			{
				secondButtonLabel.text = initArg.secondButtonText;
				_secondDelegateParam = initArg.secondButtonArg;
				secondButtonClickHandler = initArg.secondButtonClickHandler;
			}
			
			// popupType must be non-null here. Any value other than the three below leaves the
			// description objects and the resource sprite as they were. In waiting mode the first
			// button shows the gem amount, which overwrites firstButtonText set above.
			if(initArg.popupType.Equals ("request"))
			{
				requestDescGo.SetActive (true);
				waitingDescGo.SetActive (false);
				warnDescGo.SetActive (false);
				resourceSprite.gameObject.SetActive (false);
			}
			else if(initArg.popupType.Equals ("waiting"))
			{
				requestDescGo.SetActive (false);
				waitingDescGo.SetActive (true);
				warnDescGo.SetActive (false);
				firstButtonLabel.text = initArg.gem.ToString ();
				resourceSprite.gameObject.SetActive (true);
			}
			else if(initArg.popupType.Equals ("warn"))
			{
				requestDescGo.SetActive (false);
				waitingDescGo.SetActive (false);
				warnDescGo.SetActive (true);
				resourceSprite.gameObject.SetActive (false);
			}
		}
		
		public override void Close ()
		{
			base.Close ();
			titleLabel.text = null;
			firstButtonLabel.text = null;
			secondButtonLabel.text = null;
			requestInputMessage.text = null;
		}
		
		/// <summary>
		/// This popup never closes itself, so closing is up to the handlers. With no second
		/// handler, the back key does nothing.
		/// </summary>
		public override void BackButton()
		{
			OnClickSecondButton();		
		}        
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		void OnClickFirstButton()
		{
			if(firstButtonClickHandler != null)
			{
				// The typed text replaces the argument stored at Init, so the handler always
				// receives the input field's current string.
				_firstDelegateParam = requestInputMessage.text;
				firstButtonClickHandler(_firstDelegateParam);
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
	}
}
