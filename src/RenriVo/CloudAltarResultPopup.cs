/*
 * Shows a received item with a title, playing a sound when sound is enabled. Init refreshes the
 * inbox and updates the build HUD's inbox count before reading its argument, so the refresh
 * happens even with a missing argument. With valid InitArguments it sets the title and hands the
 * item info to the NGUI controller to fill the texture, background and label.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;

namespace RenriVo
{
	namespace GUI
	{
		namespace Popup
		{
			public class CloudAltarResultPopup : BasePopup
			{
				public class InitArguments
				{
					public Player.Inbox.ProductItemInfo itemInfo;
					public string titleText;
				}
				
				public UITexture itemTexture;
				public UISprite itemBackgroundSprite;
				public UILabel titleLabel;
				public UILabel itemLabel;
				
				public override void Init(object arg)
				{
					base.Init(arg);
					
					if(Settings.instance.sound == true)
					{
						AudioController.Play("LevelUp");
					}
					
					RefreshInbox();
					
					InitArguments args = arg as InitArguments;
					
					// A null or wrong-typed argument leaves the title and item display untouched,
					// though the sound and inbox refresh have already run.
					if(args == null) return;
					
					titleLabel.text = args.titleText;
					NguiController.instance.SetItemInfo( itemTexture, itemBackgroundSprite, itemLabel, args.itemInfo );
				}
				
				private void RefreshInbox()
				{
					Controller.Main.instance.myPlayerDataManager.playerData.inboxData.OnServerInboxRefreshTimer(null);
					NguiController.instance.buildHud.GetComponent<BuildHud>().UpdateInboxCount(1);
				}

				public override void BackButton()
				{
					OnClickCloseButton();
				}
				
				[SkipRename]
					private void OnClickOkButton()
				{
					OnClickCloseButton();
				}
				
				[SkipRename]
					private void OnClickCloseButton()
				{
					// Both OK and the back button end here, closing the popup through Dequeue.
					PopupManager.instance.Dequeue();
				}
			}
		}
	}
}
