/*
 * Offers to spend a shown gem amount through a finish-now callback, or to leave for the builder
 * shop. Init reads an InitArguments value carrying the cost and the callback. The cost label turns
 * red when the player's gems fall short. In guild modes the shop button is disabled and a
 * guild-gem icon is shown. The finish-now button only invokes the stored callback and does not
 * dequeue the popup itself.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using Beebyte.Obfuscator;
using RenriVo.GUI.BaseSystem;

namespace RenriVo
{
	namespace GUI
	{
		namespace Popup
		{
			public class BuilderPopup : BasePopup
			{
				public delegate void FinishNowDelegate(object arg);

				/// <summary>
				/// Passed to Init boxed as object; any other argument type makes Init return early.
				/// </summary>
				public struct InitArguments
				{
					public int requiredGem;
                    public FinishNowDelegate finishNowHandler;
				}

				public UILabel requiredGemLabel;
				public UIImageButton gotoShopButton;
				public UISprite gemSprite;
				
				private string _requiredGemText;

				public event FinishNowDelegate finishNowHandler;
				
				public override void Init(object arg)
				{
					base.Init(arg);

					// Anything other than a boxed InitArguments, including null, stops here,
					// leaving the label, button, icon and handler as they were.
					if(arg is InitArguments == false) return;
					
					InitArguments args = (InitArguments)arg;

					if(Controller.Main.instance.myPlayerDataManager.playerData.GetGem() >= args.requiredGem)
					{
						requiredGemLabel.text = args.requiredGem.ToString();
					}
					else
					{
						// NGUI colour markup: [FF0000] paints the number red and [-] restores the
						// previous colour. For example, a cost of 50 with 30 gems renders
						// "[FF0000]50[-]".
						requiredGemLabel.text = string.Format("[FF0000]{0}[-]", args.requiredGem);
					}
					
					// The button is re-enabled on every Init before the guild check, so a popup
					// reused after a guild mode does not keep a disabled button.
					if(gotoShopButton != null)
						gotoShopButton.isEnabled= true;

					if( Controller.Main.instance.gameMode==Controller.Main.GameModeType.GUILD 
					    || Controller.Main.instance.gameMode==Controller.Main.GameModeType.GUILD_FORT )
					{
						if(gotoShopButton != null)
							gotoShopButton.isEnabled= false;
					}
					if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD || Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_FORT)
					{
						gemSprite.spriteName = "CommonIcon_Resource_Guildgem";
					}
					else
					{
						gemSprite.spriteName = "CommonIcon_Resource_Gem";
					}
					// Assignment replaces any handler already subscribed to the event, so only the
					// latest caller's callback runs.
					this.finishNowHandler = args.finishNowHandler;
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
				void OnClickCloseButton()
				{
					GUI.BaseSystem.PopupManager.instance.Dequeue ();
				}

				[SkipRename]
				private void OnClickBuilderShopButton()
                {
					// The popup is removed before the shop window is pushed. GetWindow then
					// fetches that pushed window so its builder section can be opened.
					BaseSystem.PopupManager.instance.Dequeue ();
					
					BaseSystem.WindowManager.instance.PushWindow<Windows.ShopWindow>(null, true);
					
					Windows.ShopWindow window = BaseSystem.WindowManager.instance.GetWindow<Windows.ShopWindow>();
					window.OpenBuilderShop();
				}
				
				[SkipRename]
				private void OnClickFinishNowButton()
				{
					// Passes null as the argument; the popup stays open unless the handler closes
					// it.
					if(this.finishNowHandler !=null)
						this.finishNowHandler(null);
				}
			}
		}
	}
}
