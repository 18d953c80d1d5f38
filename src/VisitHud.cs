/*
 * Fills the HUD shown while visiting another player's base with that player's nickname, level,
 * trophies and guild, and offers a friend request through a two-button popup. Init must run first:
 * it binds the back button to the same exit as the return button and sets the nickname label that
 * the request popup text reads.
 */
using LocalizationSystem;
using Player;

public class VisitHud : Hud
{
	public UILabel userLevel;
	public UILabel userNickname;
	public UILabel guildName;
	public UITexture guildSymbol;
	public UILabel userTrophy;
	public UnityEngine.GameObject requestButton;
	public UnityEngine.GameObject everyPlayHud;

	public void Init()
	{
		// The back button leaves the visit through OnClickReturnButton.
		Main.instance.backButtonAction = new Main.BackButtonAction(this.OnClickReturnButton);
		PlayerData enemyPlayerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
		this.userNickname.text = enemyPlayerData.basicData.nickname;
		this.userLevel.text = enemyPlayerData.basicData.level.ToString();
		this.userTrophy.text = enemyPlayerData.basicData.trophy.ToString();
		// A guildUid above 0 means the player is in a guild; otherwise the shared no-guild
		// placeholder fills the symbol and name.
		if (enemyPlayerData.basicData.guildUid > 0L)
		{
			this.guildName.text = enemyPlayerData.basicData.guildName;
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(this.guildSymbol, enemyPlayerData.basicData.guildSymbol);
		}
		else
		{
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(this.guildSymbol, this.guildName);
		}
		// The request button is hidden when the player is already a friend or a request has
		// already been sent.
		if (Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(enemyPlayerData.userId) || Main.instance.myPlayerDataManager.isAlreadyRequestFriend(enemyPlayerData.userId))
		{
			this.requestButton.SetActive(false);
		}
		else
		{
			this.requestButton.SetActive(true);
		}
		if (this.everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
		{
			this.everyPlayHud.SetActive(true);
		}
	}

	private void OnClickRequestButton()
	{
		TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
		initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendPopup_RequestSendTitle);
		// The player name comes from the label filled in by Init.
		initArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendPopup_RequestSendDesc), this.userNickname.text);
		initArguments.resourceType = BasePopup.ResourceType.NONE;
		initArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
		initArguments.firstButtonClickHandler = new TwoButtonPopup.FirstButtonClickDelegate(this.ConfirmRequest);
		initArguments.firstButtonArg = null;
		initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
		initArguments.secondButtonClickHandler = new TwoButtonPopup.SecondButtonClickDelegate(this.CancelRequest);
		initArguments.secondButtonArg = null;
		PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
	}

	private void ConfirmRequest(object arg)
	{
		// Sends the request through the visit controller; this method does not dequeue the popup.
		Main.instance.visitController.FriendRequest();
	}

	private void CancelRequest(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	private void OnClickReturnButton()
	{
		// Closes the background menu before leaving the visit.
		NguiController.instance.bgMenuUi.CloseBgMenu(null);
		Main.instance.visitController.Exit();
	}
}
