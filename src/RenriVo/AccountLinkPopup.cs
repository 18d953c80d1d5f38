/*
 * Shows the gem reward for linking an account and handles the popup's buttons. Init writes the
 * configured reward gem count into two localized labels. The reward request passes
 * DidAccountLinkedReward as its callback, which refreshes the inbox on success and then closes the
 * popup through the popup manager's Dequeue.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;

namespace RenriVo
{
	namespace GUI
	{
		namespace Popup
		{
			public class AccountLinkPopup : BasePopup
			{
				public UILabel GemLabel1;
				public UILabel GemLabel2;
				
				public override void Init(object arg)
				{
					base.Init(arg);
					
					// Both labels show the same config reward amount, each passed as the single
					// argument to a different localized format string.
					GemLabel1.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AccountLinkPopUp_SubDesc2), Base.ConfigDataTable.instance.accountLinkRewardGem);
					GemLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AccountLinkPopUp_SubDesc3), Base.ConfigDataTable.instance.accountLinkRewardGem);
				}

				public override void Close()
				{
					base.Close();
				}

				public override void BackButton()
				{
					OnClickCloseButton();
				}
				
				[SkipRename]
				private void OnClickOkButton()
				{
					// Does nothing unless the network manager's action-log flag is set.
					if(Manager.NetworkManager.instance.isActionLog == false) return;
					
					Manager.NetworkManager.instance.SyncActionLogData(null, true, false, true);
				}
				
				private void AccountLinked()
				{
					Manager.NetworkManager.instance.RequestAccountLinkedReward(DidAccountLinkedReward, null);
				}

				/// <summary>
				/// The popup closes whether or not the server reports success; only a successful
				/// result triggers the inbox refresh.
				/// </summary>
				void DidAccountLinkedReward( bool result )
				{	
					if( result ) {
						Controller.Main.instance.myPlayerDataManager.playerData.inboxData.OnServerInboxRefreshTimer( null );
					}
					OnClickCloseButton();
				}
				
				[SkipRename]
				void OnClickCloseButton()
				{
					GUI.BaseSystem.PopupManager.instance.Dequeue ();
				}
			}
		}
	}
}
