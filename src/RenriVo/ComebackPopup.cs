/*
 * Shows a popup whose close button runs a caller-supplied callback. Close requests the daily
 * reward from the network manager, but only when the player data manager flags both
 * showDailyReward and loginAfterTutorialEnd.
 */
using Beebyte.Obfuscator;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;
using UnityEngine;

namespace RenriVo
{
	namespace GUI
	{
		namespace Popup
		{
			public class ComebackPopup : BasePopup
			{
				public struct InitArgument
				{
					public CloseButtonClickDelegate closeButtonClickHandler;
				}

				public delegate void CloseButtonClickDelegate();

				public event CloseButtonClickDelegate closeButtonClilckHandler;
				
				public override void Init(object arg)
				{
					base.Init(arg);

					// An unboxing cast: a null or non-InitArgument argument throws, so callers
					// must always pass this struct.
					InitArgument arguments = (InitArgument)arg;
					
					this.closeButtonClilckHandler = arguments.closeButtonClickHandler;
				}

				public override void Close()
				{
					base.Close();

					if( Controller.Main.instance.myPlayerDataManager.showDailyReward && Controller.Main.instance.myPlayerDataManager.loginAfterTutorialEnd )
						NetworkManager.instance.RequestDailyReward( true );
				}
				
				public override void BackButton()
				{
                    PopupManager.instance.Dequeue ();
				}
				
				[SkipRename]
				void OnClickCloseButton()
				{
                    // Dequeue is called before the handler runs; a null handler simply skips the
                    // callback.
                    PopupManager.instance.Dequeue ();
					
					if( this.closeButtonClilckHandler != null )
						this.closeButtonClilckHandler();
				}
			}
		}
	}
}
