/*
 * Shows how a term-limited hero's remaining time changes when time is added, either as an inbox
 * reward or as a gem purchase. Init copies the argument struct, looks up the hero by object ID,
 * fills the original, added and final remaining times, then adjusts the description and confirm
 * button for the popup type. The first and second buttons pass the stored arguments from
 * InitArgument to the caller's handlers.
 */
using UnityEngine;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using Player;
using Player.Hero;
using Player.Inventory;
using RenriVo.Base;
using RenriVo.AssistantSystem.J;
using System.Text;
using RenriVo.GUI.Components;
using RenriVo.Manager;

using RenriVo.GUI;

namespace RenriVo.GUI.Popup
{
	public class ExistTermHeroPopup : BasePopup
	{
		[Beebyte.Obfuscator.Skip]
		public enum PopupType
		{
			PURCHASE_POPUP,
			INBOX_POPUP
		}
		
		public struct InitArgument
		{
			public PopupType popupType;
			public string	heroObjectId;
			public long addTime;
			public int purchasePrice;
			public FirstButtonClickDelegate firstButtonClickHandler;
			public object firstButtonArg;
			public SecondButtonClickDelegate secondButtonClickHandler;
			public object secondButtonArg;
			public CloseButtonClickDelegate closeButtonClilckHandler;
			public object closeButtonArg;
			/// <summary>
			/// Inverted into the inherited _applyTargetFrameRate during Init.
			/// </summary>
			public bool dontApplyTargetFrame;
		}
		
		public delegate void FirstButtonClickDelegate( object arg );
		public delegate void SecondButtonClickDelegate( object arg );
		public delegate void CloseButtonClickDelegate( object arg );

		public UILabel orgRemainingTimeLabel;
		public UILabel addTimeLabel;
		public UILabel finalRemainingTimeLabel;
		public UILabel heroNameLabel;
		public UILabel descLabel;
		public UILabel firstButtonLabel;
		public UISprite buttonResourceSprite;
		
		/// <summary>
		/// Keeps its previous value when Init receives a different argument type, so the popup then
		/// redraws the last hero shown.
		/// </summary>
		private InitArgument _popupInitArg;
		private HeroObject _heroObject;
		
		public event FirstButtonClickDelegate	firstButtonClickHandler;
		public event SecondButtonClickDelegate	secondButtonClickHandler;
		public event CloseButtonClickDelegate	closeButtonClilckHandler;
		
		private object	_firstDelegateParam;
		private object 	_secondDelegateParam;
		private object 	_closeDelegateParam;
		
		
		#region [ Popup Init ]
		public override void Init (object initArg)
		{
			if (initArg is InitArgument)
			{
				this._popupInitArg = (InitArgument)initArg;
			}
			_applyTargetFrameRate = !_popupInitArg.dontApplyTargetFrame;
			
			// The ID must match an owned hero; the labels below read its product grade, name and
			// term end directly.
			_heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(this._popupInitArg.heroObjectId);
			
			this.heroNameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Inbox_AdditionHeroPopupDesc2), _heroObject.heroProductTable.grade, _heroObject.heroName);
			
			// A term that has already ended gives a negative remaining time, so it is clamped to
			// 0; the final time then equals the added time alone.
			long OriginRemainingTime = System.Math.Max(0L, JWWW.instance.serverTimestamp.GetRemainingTime(_heroObject.term_end_ts));
			this.orgRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(OriginRemainingTime);
			this.addTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(this._popupInitArg.addTime);
			this.finalRemainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(this._popupInitArg.addTime + OriginRemainingTime);
			
			// Inbox mode shows a confirm caption with no icon; purchase mode shows purchasePrice
			// beside the gem icon. Any other value leaves the previous texts.
			switch( this._popupInitArg.popupType )
			{
			case PopupType.INBOX_POPUP:
				this.descLabel.text = LocalizationTable.instance.GetString(LocalizationType.Inbox_AdditionHeroPopupDesc1);
				this.firstButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				this.buttonResourceSprite.gameObject.SetActive( false );
				break;
			case PopupType.PURCHASE_POPUP:
				this.descLabel.text = LocalizationTable.instance.GetString(LocalizationType.Shop_AdditionHeroPopupDesc1);
				this.firstButtonLabel.text = _popupInitArg.purchasePrice.ToString();
				this.buttonResourceSprite.gameObject.SetActive( true );
				buttonResourceSprite.spriteName = "CommonIcon_Resource_Gem";
				break;
			default:
				break;
			}
			
			// All three handlers and their arguments are replaced on every Init, even when the new
			// ones are null.
			this._firstDelegateParam = this._popupInitArg.firstButtonArg;
			firstButtonClickHandler = this._popupInitArg.firstButtonClickHandler;
			this._secondDelegateParam = this._popupInitArg.secondButtonArg;
			secondButtonClickHandler = this._popupInitArg.secondButtonClickHandler;
			this._closeDelegateParam = this._popupInitArg.closeButtonArg;
			closeButtonClilckHandler = this._popupInitArg.closeButtonClilckHandler;		
		}
		
		public override void Close()
		{
			base.Close ();
		}
		
		/// <summary>
		/// Empty override: the back key does nothing on this popup.
		/// </summary>
		public override void BackButton ()
		{
		}
		#endregion
		
		#region [ Button Click Event ]
		/// <summary>
		/// Calls the first handler with firstButtonArg; nothing is dequeued here, so the handler
		/// decides whether the popup closes.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickFirstButton()
		{
			if (firstButtonClickHandler != null)
				firstButtonClickHandler(this._firstDelegateParam);
		}
		
		/// <summary>
		/// Same as the first button, with secondButtonArg.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]		
		private void OnClickSecondButton()
		{
			if (secondButtonClickHandler != null)
				secondButtonClickHandler(this._secondDelegateParam);
		}

		#endregion
	}
}
