/*
 * Walks the player through renaming their guild for guild gems, switching between four panels:
 * purchase, name entry, confirmation and error. Init sets the price from config, shows the
 * purchase panel and computes when the rename cooldown ends. Update compares that end time with
 * the server clock every frame and sets isPurchase, which gates the purchase button. The entry
 * button cleans and validates the name locally, then sends a purchase request. Its callback,
 * DidChangeGuildName, shows either the confirmation or the server's error message, and the
 * confirmation's OK button reloads the main controller.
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
			public class ChangeGuildNamePopup : BasePopup
			{
				public UIInput guildNameInput;
				public UILabel purchaseGemLabel;
				public UILabel purchaseDescLabel;
				public UILabel purchaseCooltimeLabel;
				public UILabel nameBeforeLabel;
				public UILabel nameAfterLabel;
				public UILabel errorLabel;
				
				public GameObject purchaseGuildNameGo;
				public GameObject enterGuildNameGo;
				public GameObject confirmGuildNameGo;
				public GameObject errorGo;

				/// <summary>
				/// Guild gem cost from config. It is checked against the guild's gems before the
				/// entry panel opens and reported to tracking after a successful rename.
				/// </summary>
				int _price;
				string _oldGuildName;
				string _newGuildName;
				/// <summary>
				/// Server timestamp at which the cooldown ends, in the units Init uses: the guild's
				/// last change time plus the cooldown converted to milliseconds.
				/// </summary>
				long _endTime;
				/// <summary>
				/// Recomputed by Update every frame; false while the cooldown is still running.
				/// </summary>
				bool isPurchase;
				
				void Update ()
				{
					// While the cooldown runs, the label shows the remaining time and purchases
					// are blocked. Once server time reaches _endTime, the label keeps its last
					// text and only the flag changes.
					if( _endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() )
					{
						isPurchase = false;
						// For example, an end time of 1,000,000 with a current time of 400,000
						// leaves 600,000 to format as the remaining time.
						long remaintime = _endTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
						
						purchaseCooltimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remaintime, false));
					}
					else
					{
						isPurchase = true;
					}
				}
				
				public override void Init(object arg)
				{
					base.Init(arg);

					// 구매 가격
					_price = Base.ConfigDataTable.instance.changeGuildNamePrice;
					
					// 구매 UI 띄우기
					ChangePurchaseGuildnamePopup();
					
					// 기존 길드 이름
					_oldGuildName = Controller.Main.instance.guildDataManager.myGuildData.guildName;
					
					// 구매하기 설명
					purchaseDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNameChange_PopupDesc), Base.ConfigDataTable.instance.changeGuildNameCoolTime);
					
					// 구매에 필요한 길드젬 체크
					bool hasEnoughGuildGem = _price <= Controller.Main.instance.guildDataManager.myGuildData.guildGem;
					// Only reflects the balance at Init time; the purchase button repeats the
					// comparison against the current gems.
					purchaseGemLabel.color = hasEnoughGuildGem ? Color.white : Color.red;
					purchaseGemLabel.text = _price.ToString();
					
					// 길드 이름 지금보다 이 쿨타임 만큼 지난 시간만 지원 가능
					long changeTimeGuildName = Base.ConfigDataTable.instance.changeGuildNameCoolTime * 24L * 60L * 60L * 1000L;
					// A cooldown of 7 days adds 7*24*60*60*1000 = 604,800,000 to the last change
					// time. The label set just after shows the full cooldown length, and Update
					// overwrites it with the remaining time while the cooldown runs.
					_endTime = Controller.Main.instance.guildDataManager.myGuildData.changeTimeGuildName + changeTimeGuildName;
					
					// 길드 이름 바꾸기 쿨타임
					purchaseCooltimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShopWindow_ShieldCooldown), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(changeTimeGuildName, false));
				}
				
				public override void Close()
				{
					base.Close();
				}
				
				public override void BackButton()
				{
                    PopupManager.instance.Dequeue ();
				}
				
				/// <summary>
				/// Each of the four panel helpers activates exactly one panel object and
				/// deactivates the other three, so only one panel shows at a time.
				/// </summary>
				private void ChangePurchaseGuildnamePopup()
				{
					this.purchaseGuildNameGo.SetActive (true);
					enterGuildNameGo.SetActive (false);
					confirmGuildNameGo.SetActive (false);
					errorGo.SetActive (false);
				}
				
				private void ChangeEnterGuildnamePopup()
				{
					purchaseGuildNameGo.SetActive (false);
					this.enterGuildNameGo.SetActive (true);
					confirmGuildNameGo.SetActive (false);
					errorGo.SetActive (false);
				}
				
				private void ChangeConfirmGuildnamePopup()
				{
					purchaseGuildNameGo.SetActive (false);
					enterGuildNameGo.SetActive (false);
					confirmGuildNameGo.SetActive (true);
					errorGo.SetActive (false);
				}
				
				private void ChangeErrorPopup()
				{
					purchaseGuildNameGo.SetActive (false);
					enterGuildNameGo.SetActive (false);
					confirmGuildNameGo.SetActive (false);
					errorGo.SetActive (true);
				}
				
				[SkipRename]
				void OnClickPurchaseOkButton()
				{
					// The cooldown is checked first, then the guild gem balance. Either failure
					// shows a five-second system message and leaves the purchase panel up.
					if(isPurchase)
					{
						if(_price <= Controller.Main.instance.guildDataManager.myGuildData.guildGem)
						{
							// 가지고 있는 길드젬 체크
							this.ChangeEnterGuildnamePopup ();
							
							// Resets the input's visible label to the localized prompt text when
							// the entry panel opens.
							guildNameInput.label.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildNameInput);
						}
						else
						{
							NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNameChange_SystemMessage1), 5f);
						}
					}
					else
					{
						NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_ShieldCoolTime), 5f);
					}
				}
				
				[SkipRename]
				void OnClickPurchaseCancelButton()
				{
					GUI.BaseSystem.PopupManager.instance.Dequeue ();
				}
				
				[SkipRename]
				private void OnClickChangeGuildNameOkButton()
				{
					// Every match of the shared utility regex is stripped before any check. The
					// checks then run in order: same-name, length, banned word. The first failure
					// shows the error panel and returns without a request.
					string tempGuildName = Base.RenriVoUtility.regEx.Replace(guildNameInput.text, string.Empty);
					string errorMsg = string.Empty;
					
					// 기존의 길드 이름
					if( _oldGuildName == tempGuildName )
					{
						this.ChangeErrorPopup ();
						errorLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNameChange_CannotSameName);
						return;
					}
					
					// 길드 이름 2~16글자 체크
					if(string.IsNullOrEmpty(tempGuildName) || tempGuildName.Length < 2 || tempGuildName.Length > 16)
					{
						// For example, "A" or a 17-character name ends here after cleaning,
						// showing the server error table's out-of-range message.
						this.ChangeErrorPopup ();
						errorLabel.text = Manager.NetworkManager.instance.GetErrorMessage(ServerErrorType.NIcknameOutofRange);
						return;
					}
					
					// 금지어 체크
					string bannedWord = string.Empty;
					if(Player.BanWords.BanWordsTable.instance.IsValidNickname(tempGuildName, out bannedWord) == false)
					{
						this.ChangeErrorPopup ();
						// When the ban-word table names the offending word, that word is inserted
						// into the localized message; otherwise the generic banned-word error is
						// shown.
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
					
					// Stored so the confirmation panel can show the new name once the server
					// answers.
					_newGuildName = tempGuildName;
					Manager.NetworkManager.instance.RequestPurchaseChangeGuildName(tempGuildName, DidChangeGuildName);
				}
				
				[SkipRename]
				void OnClickChangeGuildNameCancelButton()
				{
					this.ChangePurchaseGuildnamePopup ();
				}
				
				void DidChangeGuildName(ServerErrorType errorType, object result)
				{
					// The result is cast to bool without a type check, so the network layer must
					// pass a boxed bool here.
					bool success = (bool)result;
					if(success == true)
					{
						this.ChangeConfirmGuildnamePopup ();
						
						nameBeforeLabel.text = _oldGuildName;
						nameAfterLabel.text = _newGuildName;
						
						// 길드젬 소모 트래킹
						Manager.FiveRocksManager.instance.TrackUseGemInGuildTown(Manager.FiveRocksManager.GUILD_TOWN_GEM_USE_TYPE.CHANGE_GUILD_NAME, _price, Controller.Main.instance.guildDataManager.myGuildData.memberCount);
					}
					else
					{
						// On failure the server error type is turned into display text on the
						// error panel, from which the player can return to name entry.
						this.ChangeErrorPopup ();
						string message = Manager.NetworkManager.instance.GetErrorMessage( errorType );
						errorLabel.text = message;
					}
				}
				
				[SkipRename]
				void OnClickOkButton()
				{
					// On the confirmation panel the button reloads the main controller rather than
					// just dequeuing the popup.
					Controller.Main.instance.Reload();
				}
				
				[SkipRename]
				void OnClickGuildNameErrorButton()
				{
					// Returns from the error panel to name entry; the input text is not cleared
					// here.
					this.ChangeEnterGuildnamePopup ();
				}
			}
		}
	}
}
