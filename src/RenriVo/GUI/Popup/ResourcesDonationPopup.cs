/*
 * Lets a guild member choose a gold or nectar amount and a gem amount to donate, then sends the
 * donation after a yes/no confirmation. The prev/next handlers step the indices _resourcesAmount
 * and _gemAmount through the two enums and write the number taken from the chosen enum name into
 * the labels. The confirm handler parses those labels back into the _donation* fields, checks them
 * against the player's holdings and opens the confirmation. Donate sends those fields to the
 * server; the response handler deducts them from local player data, credits gems to the guild,
 * runs the callback from InitArguments and closes. Init must run first to reset both indices and
 * the labels.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using System.Collections.Generic;
using RenriVo.Manager;
using Player;
using Player.Guild;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Popup
{
    public class ResourcesDonationPopup : BasePopup
    {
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
        /// Index into ResourcesAmountType, not an amount: with that enum's order a value above NONE
        /// (7) means gold and below it nectar. _gemAmount below is likewise an index into
        /// GemAmountType, where 0 is NONE.
        /// </summary>
        private int _resourcesAmount;
        private int _gemAmount;
        /// <summary>
        /// Set from the label text at confirm and sent as-is by Donate. All three are cleared at the
        /// start of each confirm, so only the amounts picked for that confirm are sent.
        /// </summary>
        private int _donationGoldAmount;
        private int _donationNectarAmount;
        private int _donationGemAmount;

        /// <summary>
        /// Kept from Init so the success handler can invoke its callback; it keeps whatever it held
        /// before if Init receives any other argument type.
        /// </summary>
        private ResourcesDonationPopup.InitArguments _initArgs;

        /// <summary>
        /// Declaration order is the stepping order: nectar from largest down at 0 to 6, NONE at 7,
        /// then gold from smallest up at 8 to 14. So Next from NONE reaches Gold_50000 and Prev
        /// reaches Nectar_50000. The text after the underscore becomes the label value and the
        /// donated number.
        /// </summary>
        [Beebyte.Obfuscator.SkipAttribute]
        public enum ResourcesAmountType
        { Nectar_1000000, Nectar_700000, Nectar_500000, Nectar_300000, Nectar_150000, Nectar_100000,
            Nectar_50000, NONE, Gold_50000, Gold_100000, Gold_150000, Gold_300000, Gold_500000, Gold_700000, Gold_1000000 }

        /// <summary>
        /// NONE must stay at 0: Init and the confirm-enable checks compare against it, and stepping
        /// wraps between Gem_10000 (7) and 0.
        /// </summary>
        [Beebyte.Obfuscator.SkipAttribute]
        public enum GemAmountType
        {
            NONE,
            Gem_10,
            Gem_50,
            Gem_100,
            Gem_500,
            Gem_1000,
            Gem_5000,
            Gem_10000
        }

		/// <summary>
		/// Passed boxed as the Init argument; its callback runs after a successful donation.
		/// </summary>
		public struct InitArguments
		{
			public GuildJoinUserWindow.RefreshMyGuildTownDataCallback callback;
		}

        /// <summary>
        /// Resets both selections to NONE, shows the generic resource image and the "none" text in
        /// both labels, and disables confirm because nothing is chosen yet.
        /// </summary>
        public override void Init(object arg)
        {
            base.Init(arg);

            // Any other argument type leaves the popup's selections and labels as they were.
            if (arg is InitArguments == false)
            {
                return;
            }

            _initArgs = (InitArguments)arg;

            _resourcesAmount = (int)ResourcesAmountType.NONE;
            _gemAmount = (int)GemAmountType.NONE;

            resourcesGoldImg.SetActive(false);
            resourcesNectarImg.SetActive(false);
            resourcesImg.SetActive(true);

            resourceAmountLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_None);
            gemImg.gameObject.SetActive(true);
            gemAmountLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_None);
            confirmButton.isEnabled = false;

            CreateUserInfo();
        }

		/// <summary>
		/// Fills the guild header from the player's own guild data. The trophy label is set
		/// whenever it is assigned. The name and symbol are only touched when guildNameLabel is
		/// assigned, with guildUid &gt; 0 as the test for being in a guild.
		/// </summary>
		public void CreateUserInfo()
		{
			Player.Guild.GuildData myGuild = RenriVo.Controller.Main.instance.guildDataManager.myGuildData;

			if (trophyLabel != null)
			{
				trophyLabel.text = myGuild.totalTrophy.ToString();
			}

			if (guildNameLabel != null)
			{
				if (myGuild.guildUid > 0)
				{
					guildNameLabel.text = myGuild.guildName;

					Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, myGuild.guildTextureId);
				}
				else
				{
					// Not in a guild: the player data fills both the symbol and the name label
					// itself.
					Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildNameLabel);
				}
			}
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// Back closes the popup the same way as the close button.
		/// </summary>
		public override void BackButton()
		{
			OnClickCloseButton();
		}

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickConfirmButton()
        {
            _donationGoldAmount = 0;
            _donationNectarAmount = 0;
            _donationGemAmount = 0;
            string resourceText = string.Empty;
            // Resource part, skipped when the resource index is NONE; in that case the label holds
            // localized text rather than a number.
            if (_resourcesAmount != (int)ResourcesAmountType.NONE)
            {
                if (_resourcesAmount > (int)ResourcesAmountType.NONE)
                {
                    // The label holds the number taken from the enum name, e.g. "50000" for
                    // Gold_50000. A failed parse returns with no message and leaves the field at
                    // 0, because TryParse sets its out value to 0 on failure.
                    if (int.TryParse(resourceAmountLabel.text, out _donationGoldAmount) == false)
                    {
                        return;
                    }

                    // When holdings fall short, a message shows for 5 seconds, the field is zeroed
                    // and no confirmation is opened.
                    if (Main.instance.myPlayerDataManager.playerData.bgData.totalGold < _donationGoldAmount)
                    {
                        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DonationPopup_UnderfinancedResourceMessage), 5f);
                        _donationGoldAmount = 0;

                        return;
                    }

                    resourceText += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.OfferResource_Gold), _donationGoldAmount);
                }
                else
                {
                    if (int.TryParse(resourceAmountLabel.text, out _donationNectarAmount) == false)
                    {
                        return;
                    }

                    if (Main.instance.myPlayerDataManager.playerData.bgData.totalNectar < _donationNectarAmount)
                    {
                        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DonationPopup_UnderfinancedResourceMessage), 5f);
                        _donationNectarAmount = 0;

                        return;
                    }

                    resourceText += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.OfferResource_Nectar), _donationNectarAmount);
                }
            }

            // Gem part, reached only if the resource part passed. Example: with gold 50000 and
            // Gem_10 chosen, resourceText ends as the gold phrase, a space, the localized "and", a
            // space and the gem phrase.
            if (_gemAmount != (int)GemAmountType.NONE)
            {
                if (int.TryParse(gemAmountLabel.text, out _donationGemAmount) == false)
                {
                    return;
                }

                if (Main.instance.myPlayerDataManager.playerData.basicData.gem < _donationGemAmount)
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DonationPopup_UnderfinancedResourceMessage), 5f);
                    _donationGemAmount = 0;

                    return;
                }

                if (string.IsNullOrEmpty(resourceText))
                {
                    resourceText += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.OfferResource_Gem), _donationGemAmount);
                }
                else
                {
                    resourceText += " ";
                    resourceText += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_Check_And));
                    resourceText += " ";
                    resourceText += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.OfferResource_Gem), _donationGemAmount);
                }
            }

            // This popup is dequeued before the yes/no message is shown. Donate and CancelDonation
            // are still methods of this instance and rely on the _donation* values set above.
            PopupManager.instance.Dequeue();

            PopupManager.instance.ShowMessageYesNo(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_Check),
                    string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildTownInfo_Donation_Check_Desc1), resourceText), Donate, CancelDonation);
        }

        /// <summary>
        /// Sends the three amounts set by the last confirm, with zeros for the parts not chosen;
        /// the result arrives in DidOnRequestResoucresDonationToGuild.
        /// </summary>
        void Donate(object arg)
        {
            NetworkManager.instance.RequestResourcesDonationToGuild(_donationGoldAmount, _donationNectarAmount, _donationGemAmount, DidOnRequestResoucresDonationToGuild);
        }

        void CancelDonation(object arg)
        {

        }

        /// <summary>
        /// Applies a successful donation to local data: gems leave the player and are added to the
        /// guild, gold and nectar are spent, and each field is zeroed once it has been applied.
        /// </summary>
        void DidOnRequestResoucresDonationToGuild(ServerErrorType errorType, Dictionary<string, object> data)
        {
            // On a server error the message shows for 5 seconds and nothing local changes; the
            // amounts stay in the fields until the next confirm clears them.
            if (errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }

            // Gem 사용 추적
			FiveRocksManager.instance.TrackDonationGemToGuildTown(((GemAmountType)_gemAmount).ToString(), _donationGemAmount);
			// The gem tracking call above runs on every success using the gem enum name, so a
			// gold-only donation records "NONE" with 0. The spend tracking below runs only when
			// gems were given.
			if (_donationGemAmount > 0)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_donationGemAmount);
				Main.instance.guildDataManager.myGuildData.AddGuildGem(_donationGemAmount);

				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.GUILD_DONATION, _donationGemAmount);

				_donationGemAmount = 0;
			}

			if (_donationGoldAmount > 0)
			{
				Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(_donationGoldAmount);
				_donationGoldAmount = 0;
			}

			if (_donationNectarAmount > 0)
			{
				Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_donationNectarAmount);
				_donationNectarAmount = 0;
			}

			// Lets the opener refresh its guild town data after the local totals have been
			// updated.
			if (_initArgs.callback != null)
			{
				_initArgs.callback.Invoke();
			}

            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Steps the resource choice back one place with wrap-around: from 0 (Nectar_1000000) it
        /// wraps to 14 (Gold_1000000). It then switches the gold, nectar or generic image and the
        /// label to match.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickPrevResoucesAmountTypeButton()
        {
            _resourcesAmount--;
            if (_resourcesAmount < 0)
            {
                _resourcesAmount = System.Enum.GetNames(typeof(ResourcesAmountType)).Length - 1;
            }
            else if (_resourcesAmount >= System.Enum.GetNames(typeof(ResourcesAmountType)).Length)
            {
                _resourcesAmount = 0;
            }

            // Landing on NONE disables confirm only if no gem amount is chosen either.
            if (_resourcesAmount == (int)ResourcesAmountType.NONE)
            {
                resourcesGoldImg.SetActive(false);
                resourcesGoldImg.SetActive(false);
                resourcesImg.SetActive(true);

                resourceAmountLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DonationPopup_NoneResource);

                if (_gemAmount == (int)GemAmountType.NONE)
                {
                    confirmButton.isEnabled = false;
                }
            }
            else
            {
                if (_resourcesAmount > (int)ResourcesAmountType.NONE)
                {
                    resourcesGoldImg.SetActive(true);
                    resourcesNectarImg.SetActive(false);
                    resourcesImg.SetActive(false);
                }
                else
                {
                    resourcesGoldImg.SetActive(false);
                    resourcesNectarImg.SetActive(true);
                    resourcesImg.SetActive(false);
                }

                confirmButton.isEnabled = true;
                // The amount shown is the part after the underscore, e.g. Nectar_700000 gives
                // "700000"; the confirm handler parses this text back.
                string[] splitStringTemp = ((ResourcesAmountType)_resourcesAmount).ToString().Split('_');
                resourceAmountLabel.text = splitStringTemp[1];
            }
        }

        /// <summary>
        /// Same as the previous handler but stepping forward: from 14 it wraps to 0, and from NONE
        /// (7) it lands on Gold_50000 (8).
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickNextResoucesAmountTypeButton()
        {
            _resourcesAmount++;
            if (_resourcesAmount < 0)
            {
                _resourcesAmount = System.Enum.GetNames(typeof(ResourcesAmountType)).Length - 1;
            }
            else if (_resourcesAmount >= System.Enum.GetNames(typeof(ResourcesAmountType)).Length)
            {
                _resourcesAmount = 0;
            }

            if (_resourcesAmount == (int)ResourcesAmountType.NONE)
            {
                resourcesGoldImg.SetActive(false);
                resourcesNectarImg.SetActive(false);
                resourcesImg.SetActive(true);

                resourceAmountLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DonationPopup_NoneResource);

                if (_gemAmount == (int)GemAmountType.NONE)
                {
                    confirmButton.isEnabled = false;
                }
            }
            else
            {
                if (_resourcesAmount > (int)ResourcesAmountType.NONE)
                {
                    resourcesGoldImg.SetActive(true);
                    resourcesNectarImg.SetActive(false);
                    resourcesImg.SetActive(false);
                }
                else
                {
                    resourcesGoldImg.SetActive(false);
                    resourcesNectarImg.SetActive(true);
                    resourcesImg.SetActive(false);
                }

                confirmButton.isEnabled = true;
                string[] splitStringTemp = ((ResourcesAmountType)_resourcesAmount).ToString().Split('_');
                resourceAmountLabel.text = splitStringTemp[1];
            }
        }

        /// <summary>
        /// Steps the gem choice back with wrap-around: from NONE (0) it goes to Gem_10000 (7).
        /// Confirm is turned off on NONE only when the resource choice is NONE too.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickPrevGemAmountTypeButton()
        {
            _gemAmount--;
            if (_gemAmount < 0)
            {
                _gemAmount = System.Enum.GetNames(typeof(GemAmountType)).Length - 1;
            }
            else if (_gemAmount >= System.Enum.GetNames(typeof(GemAmountType)).Length)
            {
                _gemAmount = 0;
            }

            if (_gemAmount == (int)GemAmountType.NONE)
            {
                gemAmountLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DonationPopup_NoneResource); ;

                if (_resourcesAmount == (int)ResourcesAmountType.NONE)
                {
                    confirmButton.isEnabled = false;
                }
            }
            else
            {
                confirmButton.isEnabled = true;
                // E.g. Gem_500 puts "500" in the label.
                string[] splitStringTemp = ((GemAmountType)_gemAmount).ToString().Split('_');
                gemAmountLabel.text = splitStringTemp[1];
            }
        }

        /// <summary>
        /// Steps the gem choice forward; after Gem_10000 (7) it returns to NONE (0).
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickNextGemAmountTypeButton()
        {
            _gemAmount++;
            if (_gemAmount < 0)
            {
                _gemAmount = System.Enum.GetNames(typeof(GemAmountType)).Length - 1;
            }
            else if (_gemAmount >= System.Enum.GetNames(typeof(GemAmountType)).Length)
            {
                _gemAmount = 0;
            }

            if (_gemAmount == (int)GemAmountType.NONE)
            {
                gemAmountLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DonationPopup_NoneResource); ;

                if (_resourcesAmount == (int)ResourcesAmountType.NONE)
                {
                    confirmButton.isEnabled = false;
                }
            }
            else
            {
                confirmButton.isEnabled = true;
                string[] splitStringTemp = ((GemAmountType)_gemAmount).ToString().Split('_');
                gemAmountLabel.text = splitStringTemp[1];
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton()
        {

            PopupManager.instance.Dequeue();
        }

        private void ClosePopup(object arg)
        {

            PopupManager.instance.Dequeue();
        }

        public event ConfirmPositionDelegate confirmPositionClickHandler;

        public delegate void ConfirmPositionDelegate(object arg);
    }
}
