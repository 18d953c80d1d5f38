/*
 * Popup for the account-link gem reward. Init fills both labels with the configured reward gem
 * count. The OK button only syncs action logs when logging is on. AccountLinked asks the server
 * for the reward; its callback refreshes the inbox on success and closes the popup either way.
 */
using Player.Inbox;
using LocalizationSystem;
using LitJson;

public class AccountLinkPopup : BasePopup
{
	public UILabel GemLabel1;
	public UILabel GemLabel2;

	public override void Init(object arg)
	{
		base.Init(arg);

		// Both labels show the same accountLinkRewardGem value, each inside a different localized
		// template.
		GemLabel1.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AccountLinkPopUp_SubDesc2),
						ConfigDataTable.instance.accountLinkRewardGem);

		GemLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AccountLinkPopUp_SubDesc3),
						ConfigDataTable.instance.accountLinkRewardGem);
	}

	public override void Close()
	{
		base.Close();
	}

	public override void BackButton()
	{
		OnClickCloseButton();
	}

	void OnClickOkButton()
	{		
		// The popup stays open here; only the action-log sync happens, and only when isActionLog
		// is set.
		if (NetworkManager.instance.isActionLog)
		{
			Main.instance.myPlayerDataManager.SyncActionLogData(null, true, false, true);
		}
	}

	void AccountLinked()
	{
		NetworkManager.instance.RequestAccountLinkedReward(DidAccountLinkedReward);
	}

	void DidAccountLinkedReward(bool result)
	{
		if (result)
		{
			Main.instance.myPlayerDataManager.playerData.inboxData.OnServerInboxRefreshTimer();
		}
		OnClickCloseButton();
	}

	void OnClickCloseButton()
	{
		PopupManager.instance.Dequeue();
	}	
}
