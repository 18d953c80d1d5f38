/*
 * Shows the player's own guild and lets them pay gems to advertise it. Init copies myGuildData and
 * config values into the labels. The ad button checks gems locally and sends the request. On a
 * response it deducts the price only when the server reports registration, and otherwise shows a
 * cooldown notice.
 */
using System;
using LocalizationSystem;

public class GuildPromotionPopup : BasePopup
{	
	public UILabel requiredGemLabel;
	public UILabel guildPromotionDesc;
	public UILabel guildnameLabel;
	public UILabel trophyLabel;
	public UILabel guildStatusLabel;
	public UILabel guildTypeLabel;
	public UITexture guildIconTexture;

	string _requiredGemText;

	public GuildPromotionPopup(){}

	#region Public methods

	public override void Init(object arg)
	{
		base.Init(arg);
		
		GuildData data = Main.instance.guildDataManager.myGuildData;
		guildPromotionDesc.text = string.Format(
				LocalizationTable.instance.GetString(LocalizationType.GuildInfoWindow_AdDesc), ConfigDataTable.instance.guildAdCoolTime);
		requiredGemLabel.text = ConfigDataTable.instance.guildAdPrice.ToString(); 
		guildnameLabel.text = data.guildName;
		// guildType is compared through its lowercased string, so any casing of "public" counts as
		// open and every other value as closed.
		if(data.guildType.ToString().ToLower().Equals("public"))
		{
			guildTypeLabel.text	= LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open);
		}
		else
		{
			guildTypeLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
		}
		guildIconTexture.mainTexture = data.guildSymbolTexture;
		// Shows the member count over the fixed number 50, so 12 members gives "12/50".
		guildStatusLabel.text = string.Format("{0}/{1}",data.memberCount.ToString(), 50);
		trophyLabel.text = data.totalTrophy.ToString();

	}

	public override void Close()
	{
		base.Close();
	}	

	public override void BackButton()
	{
		OnClickCloseButton();
	}

	#endregion

	#region Private methods

	void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
	}

	void OnClickGuildAdButton()
	{
		// This check is local only. With a price of 100 and 80 gems, no request is sent and a
		// need-gem message appears instead.
		if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= ConfigDataTable.instance.guildAdPrice)
		{
			NetworkManager.instance.RequestGuildAd((errorType, dic) =>
			{
				// A null response dictionary does nothing and leaves the popup open.
				if (dic != null)
				{
					bool isRegisterd = false;
					// A missing is_register key counts as false, which shows the cooldown notice.
					if (dic.ContainsKey("is_register"))
					{
						isRegisterd = dic.GetBool("is_register");
					}

					if (isRegisterd)
					{
						// Gems are deducted locally only after the server confirms registration.
						Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.guildAdPrice);
					
						if (Main.instance.guildDataManager.myGuildData != null)
						{
							FiveRocksManager.instance.TrackGuildAd(Main.instance.guildDataManager.myGuildData.memberCount);
						}
						NguiController.instance.SystemMessage(string.Format(
							LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AdComplete),
							ConfigDataTable.instance.guildAdCoolTime), 5);
					}
					else
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AdCoolTimeNotice), 5);
					}

					// The popup closes after either message.
					PopupManager.instance.Dequeue();
				}
			});		
		}
		else
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5);
		}
	}


	#endregion


}
