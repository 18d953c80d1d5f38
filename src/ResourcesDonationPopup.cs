/*
 * Lets the player pick a gold or nectar amount and a gem amount by stepping through two
 * enum-backed cycles, then asks for confirmation and sends a guild donation. The two int fields
 * hold enum ordinals. The step handlers wrap them, put the amount taken from the enum name into a
 * label, and keep the confirm button enabled only while at least one choice is not NONE. Confirm
 * reads the amounts back from those labels, checks them against the player's balances, builds a
 * yes/no prompt and, on yes, sends the request. The reply handler then deducts the amounts
 * locally, credits guild gems and runs the callback from Init.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResourcesDonationPopup : BasePopup {
	public delegate void ConfirmPositionDelegate (object arg);
	public event ConfirmPositionDelegate confirmPositionClickHandler;

	/// <summary>
	/// Init argument; its callback, when set, is invoked after the server accepts a donation.
	/// </summary>
	public struct InitArguments {
		public GuildJoinUserWindow.RefreshMyGuildTownDataCallback callback;
	}
	/// <summary>
	/// Ordinal 0 is NONE and Gem_10 through Gem_10000 are 1 to 7, so the eight names wrap as a
	/// cycle. The text after the underscore is shown, then parsed as the gem amount.
	/// </summary>
	public enum GemAmountType {
		NONE,
		Gem_10,
		Gem_50,
		Gem_100,
		Gem_500,
		Gem_1000,
		Gem_5000,
		Gem_10000,
	}

	/// <summary>
	/// Order matters: nectar values occupy 0 to 6, NONE is 7 and gold values are 8 to 14. An
	/// ordinal below NONE therefore means nectar and one above means gold, and amounts grow
	/// stepping away from NONE in either direction. Stepping next from NONE gives Gold_50000,
	/// stepping back gives Nectar_50000, and the ends wrap between 14 and 0.
	/// </summary>
	public enum ResourcesAmountType {
		Nectar_1000000,
		Nectar_700000,
		Nectar_500000,
		Nectar_300000,
		Nectar_150000,
		Nectar_100000,
		Nectar_50000,
		NONE,
		Gold_50000,
		Gold_100000,
		Gold_150000,
		Gold_300000,
		Gold_500000,
		Gold_700000,
		Gold_1000000,
	}
	public UILabel titleLabel; 
 	public UILabel guildNameLabel;
	public UITexture guildSymbol;
	public UILabel trophyLabel;
	public UIImageButton confirmButton;
	public UILabel resourceAmountLabel;
	public UILabel gemAmountLabel;

	public GameObject resourcesGoldImg;
	public GameObject resourcesNectarImg;
	public GameObject resourcesImg;
	public UISprite gemImg;

	/// <summary>
	/// Current ResourcesAmountType ordinal, not an amount; Init sets it to NONE (7).
	/// </summary>
	private int _resourcesAmount;
	/// <summary>
	/// Current GemAmountType ordinal; 0 is NONE.
	/// </summary>
	private int _gemAmount;

	/// <summary>
	/// Amounts parsed at confirm time and sent by Donate. Each is reset to 0 when its balance check
	/// fails or once it is applied after a successful reply.
	/// </summary>
	private int _donationGoldAmount;
	private int _donationNectarAmount;
	private int _donationGemAmount;

	ResourcesDonationPopup.InitArguments _initArgs;

	public override void Init (object arg) {
		base.Init (arg);
		// Any other argument leaves the fields and labels from the previous use untouched.
		if (!(arg is ResourcesDonationPopup.InitArguments))
			return;

		_initArgs = (ResourcesDonationPopup.InitArguments)arg;
		
		// Both selections start at NONE so each opening begins with nothing chosen and confirm
		// disabled.
		_resourcesAmount = (int)ResourcesAmountType.NONE;
		_gemAmount = 0;

		resourcesGoldImg.SetActive(false);
		resourcesNectarImg.SetActive(false);
		resourcesImg.SetActive(true);
		resourceAmountLabel.text = LocalizationSystem.LocalizationTable.instance.
			GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_None);

		gemImg.gameObject.SetActive(true);
		gemAmountLabel.text = LocalizationSystem.LocalizationTable.instance.
			GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_None);
		confirmButton.isEnabled = false;

		CreateUserInfo();
	}

	/// <summary>
	/// Fills the guild header from the player's own guild data. A guildUid of 0 or less is handed
	/// to the no-guild display instead of loading a symbol texture. A null trophy label is skipped,
	/// and the guild name block runs only when its label exists.
	/// </summary>
	public void CreateUserInfo() {
		GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
		if(this.trophyLabel != null) {
			this.trophyLabel.text = myGuildData.totalTrophy.ToString();
		}
		
		if(this.guildNameLabel != null) {
			if(myGuildData.guildUid > 0) {
				this.guildNameLabel.text = myGuildData.guildName;
				Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(
					this.guildSymbol, myGuildData.guildTextureId);
			} else {
				Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(this.guildSymbol, this.guildNameLabel);
			}
		}
	}

	public override void Close () {
		base.Close();
	}

	public override void BackButton() {
		OnClickCloseButton();
	}

	private void OnClickConfirmButton() {
		// Amounts are rebuilt from the labels each time, so any value left from an earlier failed
		// attempt is cleared first.
		string donationItems = string.Empty;
		_donationGoldAmount = 0;
		_donationNectarAmount = 0;
		_donationGemAmount = 0;
		if (_resourcesAmount != (int)ResourcesAmountType.NONE) {
			// Ordinals above NONE are gold. The label holds only the digits split from the enum
			// name, e.g. Gold_300000 shows 300000, which parses back to 300000.
			if (_resourcesAmount > (int)ResourcesAmountType.NONE) {
				if (int.TryParse(resourceAmountLabel.text, out _donationGoldAmount) == false) {
					return;
				}
				// A balance that is too small shows a five-second message and stops before any
				// prompt; the amount is zeroed so nothing stale is sent.
				if (Main.instance.myPlayerDataManager.playerData.bgData.totalGold < _donationGoldAmount) {
					NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.
					                                       GetString(LocalizationSystem.LocalizationType.DonationPopup_UnderfinancedResourceMessage), 5f);
					_donationGoldAmount = 0;
					return;
				}
				donationItems += string.Format(LocalizationSystem.LocalizationTable.instance.
				                               GetString(LocalizationSystem.LocalizationType.OfferResource_Gold), _donationGoldAmount);
			} else {
				if (int.TryParse(resourceAmountLabel.text, out _donationNectarAmount) == false) {
					return;
				}
				if (Main.instance.myPlayerDataManager.playerData.bgData.totalNectar < _donationNectarAmount) {
					NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.
					                                       GetString(LocalizationSystem.LocalizationType.DonationPopup_UnderfinancedResourceMessage), 5f);
					_donationNectarAmount = 0;
					return;
				}
				donationItems += string.Format(LocalizationSystem.LocalizationTable.instance.
				                               GetString(LocalizationSystem.LocalizationType.OfferResource_Nectar), _donationNectarAmount);
			}
		}

		// Gems are checked after the resource, so a gem shortfall stops the whole donation even
		// when the gold or nectar check passed.
		if (_gemAmount != (int)GemAmountType.NONE) {
			if (int.TryParse(gemAmountLabel.text, out _donationGemAmount) == false) {
				return;
			}
			if (Main.instance.myPlayerDataManager.playerData.basicData.gem < _donationGemAmount) {
				NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.
				                                       GetString(LocalizationSystem.LocalizationType.DonationPopup_UnderfinancedResourceMessage), 5f);
				_donationGemAmount = 0;
				return;
			}

			// With a resource already listed, the gem text is joined with spaces around the
			// localized conjunction: gold or nectar text, then the conjunction, then the gem text.
			if(string.IsNullOrEmpty(donationItems)) {
				donationItems += string.Format(LocalizationSystem.LocalizationTable.instance.
				                               GetString(LocalizationSystem.LocalizationType.OfferResource_Gem), _donationGemAmount);
			} else {
				donationItems += " ";
				donationItems += string.Format(LocalizationSystem.LocalizationTable.instance.
				                               GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_Check_And));
				donationItems += " ";
				donationItems += string.Format(LocalizationSystem.LocalizationTable.instance.
				                               GetString(LocalizationSystem.LocalizationType.OfferResource_Gem), _donationGemAmount);
			}
		}
		
		// The selection popup is removed before the yes/no prompt appears; Donate and
		// CancelDonation are the prompt's yes and no callbacks.
		PopupManager.instance.Dequeue();
		PopupManager.instance.ShowMessageYesNo(
			LocalizationSystem.LocalizationTable.instance.
			GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_Check),
			string.Format(LocalizationSystem.LocalizationTable.instance.
			              GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_Check_Desc1), donationItems),
			this.Donate,
			this.CancelDonation,
			BasePopup.PopupType.NORMAL,
			true,
			false
		);
	}

	private void Donate(object arg) {
		// Gold and nectar cannot both be nonzero here because only one resource ordinal is
		// selected at a time; unselected amounts are sent as 0.
		NetworkManager.instance.RequestResourcesDonationToGuild(_donationGoldAmount, _donationNectarAmount, _donationGemAmount,
			this.DidOnRequestResoucresDonationToGuild);
	}
	
	private void CancelDonation(object arg) {
		
	}
	
	/// <summary>
	/// On failure only the server error is shown, and the amount fields keep their values. On
	/// success each nonzero amount is applied to local balances and zeroed, the callback from Init
	/// runs, and the top popup is dequeued.
	/// </summary>
	private void DidOnRequestResoucresDonationToGuild(ServerErrorType errorType, Dictionary<string, object> data) {
		if (errorType != ServerErrorType.SERVER_ERROR_SUCCEED) {
			NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
			return;
		}

		// Tracking uses the name of the current gem selection with the donated count, e.g. Gem_100
		// with 100. It runs even when no gems were chosen, sending NONE and 0.
		FiveRocksManager.instance.TrackDonationGemToGuildTown(((GemAmountType)_gemAmount).ToString(), _donationGemAmount);
		if (_donationGemAmount > 0) {
			// The gem amount is debited from the player's gems and credited to the guild's gem
			// total in local data, then recorded as a gem use.
			Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_donationGemAmount);
			Main.instance.guildDataManager.myGuildData.AddGuildGem(_donationGemAmount);
			FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.GUILD_DONATION, _donationGemAmount, null);
			_donationGemAmount = 0;
		}
		if (_donationGoldAmount > 0) {
			Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(_donationGoldAmount);
			_donationGoldAmount = 0;
		}
		if (_donationNectarAmount > 0) {
			Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_donationNectarAmount);
			_donationNectarAmount = 0;
		}
			
		if (_initArgs.callback != null) {
			_initArgs.callback.Invoke();
		}

		PopupManager.instance.Dequeue();
	}
	/// <summary>
	/// Steps the resource selection back one ordinal, wrapping 0 to 14, then updates the icons,
	/// label and confirm button. From NONE (7) it moves to Nectar_50000; from Gold_50000 (8) it
	/// returns to NONE.
	/// </summary>
	private void OnClickPrevResoucesAmountTypeButton() {
		_resourcesAmount--;
		if (_resourcesAmount < 0) {
			_resourcesAmount = System.Enum.GetNames(typeof(ResourcesAmountType)).Length - 1;
		} else if (_resourcesAmount >= System.Enum.GetNames(typeof(ResourcesAmountType)).Length) {
			_resourcesAmount = 0;
		}

		
		if (_resourcesAmount == (int)ResourcesAmountType.NONE) {
			resourcesGoldImg.SetActive(false);
			resourcesGoldImg.SetActive(false);
			resourcesImg.SetActive(true);
			resourceAmountLabel.text = LocalizationSystem.LocalizationTable.instance.
											GetString(LocalizationSystem.LocalizationType.DonationPopup_NoneResource);
			// Confirm turns off only if the gem choice is also NONE, so it stays enabled while any
			// donation is selected.
			if (_gemAmount == (int)GemAmountType.NONE) {
				confirmButton.isEnabled = false;
			}
		} else {
			if (_resourcesAmount > (int)ResourcesAmountType.NONE) {
				resourcesGoldImg.SetActive(true);
				resourcesNectarImg.SetActive(false);
				resourcesImg.SetActive(false);
			} else {
				resourcesGoldImg.SetActive(false);
				resourcesNectarImg.SetActive(true);
				resourcesImg.SetActive(false);
			}
			confirmButton.isEnabled = true;
			// The shown amount is the part of the enum name after the underscore, so every name
			// other than NONE needs an underscore for splitName[1] to exist.
			string resourceType = ((ResourcesAmountType)_resourcesAmount).ToString();
			string[] splitName = resourceType.Split('_');
			resourceAmountLabel.text = splitName[1];
		}
	}

	/// <summary>
	/// Moves forward with the same wrap and display rules. From NONE it reaches Gold_50000, and
	/// from Gold_1000000 (14) it wraps to Nectar_1000000 (0).
	/// </summary>
	private void OnClickNextResoucesAmountTypeButton() {
		_resourcesAmount++;
		if (_resourcesAmount < 0) {
			_resourcesAmount = System.Enum.GetNames(typeof(ResourcesAmountType)).Length - 1;
		} else if (_resourcesAmount >= System.Enum.GetNames(typeof(ResourcesAmountType)).Length) {
			_resourcesAmount = 0;
		}

		
		if (_resourcesAmount == (int)ResourcesAmountType.NONE) {
			resourcesGoldImg.SetActive(false);
			resourcesNectarImg.SetActive(false);
			resourcesImg.SetActive(true);
			resourceAmountLabel.text = LocalizationSystem.LocalizationTable.instance.
											GetString(LocalizationSystem.LocalizationType.DonationPopup_NoneResource);
			if (_gemAmount == (int)GemAmountType.NONE) {
				confirmButton.isEnabled = false;
			}
		} else {
			if (_resourcesAmount > (int)ResourcesAmountType.NONE) {
				resourcesGoldImg.SetActive(true);
				resourcesNectarImg.SetActive(false);
				resourcesImg.SetActive(false);
			} else {
				resourcesGoldImg.SetActive(false);
				resourcesNectarImg.SetActive(true);
				resourcesImg.SetActive(false);
			}
			confirmButton.isEnabled = true;
			string resourceType = ((ResourcesAmountType)_resourcesAmount).ToString();
			string[] splitName = resourceType.Split('_');
			resourceAmountLabel.text = splitName[1];
		}
	}

	/// <summary>
	/// Steps the gem selection back, wrapping from NONE (0) to Gem_10000 (7). The label shows the
	/// digits after the underscore, e.g. Gem_500 shows 500.
	/// </summary>
	private void OnClickPrevGemAmountTypeButton() {
		_gemAmount--;
		if (_gemAmount < 0) {
			_gemAmount = System.Enum.GetNames(typeof(GemAmountType)).Length - 1;
		} else if (_gemAmount >= System.Enum.GetNames(typeof(GemAmountType)).Length) {
			_gemAmount = 0;
		}
		

		if (_gemAmount == (int)GemAmountType.NONE) {
			gemAmountLabel.text = LocalizationSystem.LocalizationTable.instance.
				GetString(LocalizationSystem.LocalizationType.DonationPopup_NoneResource);
			if (_resourcesAmount == (int)ResourcesAmountType.NONE) {
				confirmButton.isEnabled = false;
			}
		} else {
			confirmButton.isEnabled = true;
			string gemType = ((GemAmountType)_gemAmount).ToString();
			string[] splitGem = gemType.Split('_');
			gemAmountLabel.text = splitGem[1];
		}
	}
	
	/// <summary>
	/// Steps forward through the eight gem names, wrapping from Gem_10000 back to NONE, which
	/// disables confirm unless a resource is chosen.
	/// </summary>
	private void OnClickNextGemAmountTypeButton() {
		_gemAmount++;
		if (_gemAmount < 0) {
			_gemAmount = System.Enum.GetNames(typeof(GemAmountType)).Length - 1;
		} else if (_gemAmount >= System.Enum.GetNames(typeof(GemAmountType)).Length) {
			_gemAmount = 0;
		}
		

		if (_gemAmount == (int)GemAmountType.NONE) {
			gemAmountLabel.text = LocalizationSystem.LocalizationTable.instance.
				GetString(LocalizationSystem.LocalizationType.DonationPopup_NoneResource);
			if (_resourcesAmount == (int)ResourcesAmountType.NONE) {
				confirmButton.isEnabled = false;
			}
		} else {
			confirmButton.isEnabled = true;
			string gemType = ((GemAmountType)_gemAmount).ToString();
			string[] splitGem = gemType.Split('_');
			gemAmountLabel.text = splitGem[1];
		}
	}

	/// <summary>
	/// The back button routes here; dequeuing sends nothing, whatever amounts are chosen.
	/// </summary>
	private void OnClickCloseButton() {
		PopupManager.instance.Dequeue();
	}

	private void ClosePopup(object arg) {
		PopupManager.instance.Dequeue ();
	}
}
