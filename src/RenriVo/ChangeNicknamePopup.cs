/*
 * Lets the player change their nickname, either through an inbox item at no gem cost or paid with
 * gems from the shop. It uses the same four-panel flow of purchase, entry, confirmation and error.
 * Init reads InitArguments for the price, source type and inbox item id, labels the cost
 * accordingly and shows the purchase panel. The entry button cleans and validates the nickname,
 * then sends a request that carries the inbox id only for INBOX. DidChangeNickname shows the
 * result; for SHOP it also deducts gems locally, refreshes an open shop window and records
 * tracking.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using RenriVo.GUI.Windows;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;

namespace RenriVo
{
	namespace GUI
	{
		namespace Popup
		{
			public class ChangeNicknamePopup : BasePopup
			{
				/// <summary>
				/// Selects the source of the change. With NONE, the purchase, request and result
				/// switches all do nothing, so the flow never leaves the purchase panel.
				/// </summary>
				[Skip]
				public enum ChangeNicknameType
                {
                    INBOX,
                    SHOP,
                    NONE,
                }
                public UIInput nicknameInput;
                public UILabel purchaseGemLabel;
                public UILabel nicknameBeforeLabel;
                public UILabel nicknameAfterLabel;
                public UILabel errorLabel;
                
                public GameObject purchaseNicknameGo;
                public GameObject enterNicknameGo;
                public GameObject confirmNicknameGo;
                public GameObject errorGo;
                
                /// <summary>
                /// A class, so Init's "as" cast yields null for a missing or wrong argument, and
                /// Init returns before any field or panel is set.
                /// </summary>
                public class InitArguments
                {
                    public int price;
                    /// <summary>
                    /// Used only for INBOX, to name the inbox item the request consumes.
                    /// </summary>
                    public string inboxItemId;
                    public ChangeNicknameType type;
                }
                
                int _price;
                string _inboxId;
                string _oldNickname;
                string _newNickname;
                ChangeNicknameType _type;
                
                public override void Init (object arg)
                {
					base.Init(arg);
					
                    InitArguments initArguments = arg as InitArguments;
                    
                    // Returning here leaves the panels in their existing state and _oldNickname
                    // not refreshed.
                    if(initArguments == null) return;
                    
                    _price = initArguments.price;
                    _type = initArguments.type;
                    _inboxId = initArguments.inboxItemId;
                    
                    switch(_type)
                    {
                    case ChangeNicknameType.INBOX :
                        // INBOX shows a fixed literal in white, regardless of the player's gems.
                        purchaseGemLabel.color = Color.white;
                        purchaseGemLabel.text = "무료";
                        break;
                    case ChangeNicknameType.SHOP :
                        // Red means the gem balance is below the price. For example, a price of
                        // 100 with 80 gems shows "100" in red.
                        bool hasEnoughCash = _price <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem;
                        purchaseGemLabel.color = hasEnoughCash ? Color.white : Color.red;
                        purchaseGemLabel.text = _price.ToString();
                        break;
                    case ChangeNicknameType.NONE :
                        break;
                    }

                    // UI 띄우기
					this.purchaseNicknameGo.SetActive (true);
					this.enterNicknameGo.SetActive (false);
					this.confirmNicknameGo.SetActive (false);
					this.errorGo.SetActive (false);
                    
                    // 기존 닉네임
                    _oldNickname = Controller.Main.instance.myPlayerDataManager.playerData.basicData.nickname;
                }
                
                public override void Close ()
                {
					base.Close();
				}
                
                public override void BackButton()
                {
					PopupManager.instance.Dequeue ();
                }
                
                [SkipRename]
                void OnClickPurchaseOkButton()
                {
                    // INBOX opens the entry panel with no gem check. SHOP checks the price again
                    // against the current balance, since gems may have changed since Init.
                    switch(_type)
                    {
                    case ChangeNicknameType.INBOX :
                        this.ChangeEnterNicknamePopup();
                        nicknameInput.label.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NicknameAskWindow_InputMsg);
                        break;
                    case ChangeNicknameType.SHOP :
                        if(System.Convert.ToInt32(_price) <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
                        {
                            this.ChangeEnterNicknamePopup ();
                            nicknameInput.label.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NicknameAskWindow_InputMsg);
                        }
                        else
                        {
							// When gems are short, this popup is removed first and the gem-needed
							// popup is shown in its place.
							PopupManager.instance.Dequeue ();

                            PopupHelper.instance.NeedGemPopup();
                        }
                        break;
                    case ChangeNicknameType.NONE :
                        break;
                    }
                }
                
                [SkipRename]
                void OnClickPurchaseCancelButton()
                {
					PopupManager.instance.Dequeue ();
                }
                
                /// <summary>
                /// Each panel helper activates one of the four panel objects and hides the rest;
                /// cancel on the entry panel returns here.
                /// </summary>
                void ChangePurchaseNicknamePopup()
                {
					this.purchaseNicknameGo.SetActive (true);
					this.enterNicknameGo.SetActive (false);
					this.confirmNicknameGo.SetActive (false);
					this.errorGo.SetActive (false);
                }
                
                void ChangeEnterNicknamePopup()
                {
					this.purchaseNicknameGo.SetActive (false);
					this.enterNicknameGo.SetActive (true);
					this.confirmNicknameGo.SetActive (false);
					this.errorGo.SetActive (false);
				}
				
				void ChangeConfirmNicknamePopup()
                {
					this.purchaseNicknameGo.SetActive (false);
					this.enterNicknameGo.SetActive (false);
					this.confirmNicknameGo.SetActive (true);
					this.errorGo.SetActive (false);
				}
				
				void ChangeErrorPopup()
                {
					this.purchaseNicknameGo.SetActive (false);
					this.enterNicknameGo.SetActive (false);
					this.confirmNicknameGo.SetActive (false);
					this.errorGo.SetActive (true);
				}
				
                [SkipRename]
                void OnClickChangeNicknameOkButton()
                {
                    // The shared regex strips matches before validation, so the checks and the
                    // request both use the cleaned nickname. The checks run same-name, then
                    // length, then banned word, and stop at the first failure.
                    string tempNickname = Base.RenriVoUtility.regEx.Replace(nicknameInput.text, string.Empty);
                    string errorMsg = string.Empty;
                    
                    // 기존의 닉네임
                    if( _oldNickname == tempNickname )
                    {
                        this.ChangeErrorPopup ();
                        // The same-name error text comes from the guild-name localization key.
                        errorLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNameChange_CannotSameName);
                        return;
                    }
                    
                    // 닉네임 2~16글자 체크
                    if(string.IsNullOrEmpty(tempNickname) || tempNickname.Length < 2 || tempNickname.Length > 16)
                    {
                        // For example, a single character or 17 characters after cleaning ends
                        // here with the out-of-range server message.
                        this.ChangeErrorPopup ();
                        errorLabel.text = Manager.NetworkManager.instance.GetErrorMessage(ServerErrorType.NIcknameOutofRange);
                        return;
                    }
                    
                    // 금지어 체크
                    string bannedWord = string.Empty;
                    if(Player.BanWords.BanWordsTable.instance.IsValidNickname(tempNickname, out bannedWord) == false)
                    {
                        this.ChangeErrorPopup ();
                        // The offending word is inserted into the localized message when the table
                        // reports one; otherwise the generic banned-word error is used.
                        if(string.IsNullOrEmpty(bannedWord) == false)
                        {
                            errorMsg = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NicknameAskWindow_BanWordError), bannedWord);        
                        }
                        else
                        {
                            errorMsg = Manager.NetworkManager.instance.GetErrorMessage(ServerErrorType.NicknameBannedWord);        
                        }
                        
                        errorLabel.text = errorMsg;
                        return;       
                    }
                    
                    // Stored so the confirmation panel can show it after the server answers.
                    _newNickname = tempNickname;
                    // The two request overloads differ only by the inbox id argument. With NONE no
                    // request is sent and the entry panel stays up.
                    switch(_type)
                    {
                    case ChangeNicknameType.INBOX :
                        Manager.NetworkManager.instance.RequestPurchaseChangeNickname(tempNickname, _inboxId, DidChangeNickname);
                        break;
                    case ChangeNicknameType.SHOP :
                        Manager.NetworkManager.instance.RequestPurchaseChangeNickname(tempNickname, DidChangeNickname);
                        break;
                    case ChangeNicknameType.NONE :
                        break;
                    }
                }

                [SkipRename]
                void OnClickChangeNicknameCancelButton()
                {
                    this.ChangePurchaseNicknamePopup ();
                }
                
                void DidChangeNickname(ServerErrorType errorType, object result)
                {
                    // Cast without a type check, so the network callback must supply a boxed bool.
                    bool success = (bool)result;
                    if(success == true)
                    {
                        this.ChangeConfirmNicknamePopup ();
                        
                        nicknameBeforeLabel.text = _oldNickname;
                        nicknameAfterLabel.text = _newNickname;
                        
                        switch(_type)
                        {
                        case ChangeNicknameType.INBOX :
                            break;
                        case ChangeNicknameType.SHOP :
                            // Gems are deducted on the client only after the server reports
                            // success, and only for SHOP; INBOX changes spend nothing here.
                            Controller.Main.instance.myPlayerDataManager.playerData.UseGem(_price);
                            
                            ShopWindow window = BaseSystem.WindowManager.instance.GetWindow<ShopWindow>();
                            // The shop window may not be open, so its resource display is
                            // refreshed only when GetWindow returns one.
                            if (window != null)
                            {
                                window.SetResources();
                            }
                            
                            Manager.FiveRocksManager.instance.TrackUseGem(Manager.FiveRocksManager.GEM_USE_TYPE.CHANGE_NICKNAME, _price);
                            break;
                        case ChangeNicknameType.NONE :
                            break;
                        }
                    }
                    else
                    {
                        // On failure the server error type becomes the error panel text; the error
                        // button returns to nickname entry.
                        this.ChangeErrorPopup ();
                        string message = Manager.NetworkManager.instance.GetErrorMessage( errorType );
                        errorLabel.text = message;
                    }
                }
                
                [SkipRename]
                void OnClickOkButton()
                {
                    // After a successful change, the confirmation button reloads the main
                    // controller.
                    Controller.Main.instance.Reload();
                }
                
                [SkipRename]
                void OnClickNicknameErrorButton()
                {
                    this.ChangeEnterNicknamePopup ();
                }
            }
		}
	}
}
