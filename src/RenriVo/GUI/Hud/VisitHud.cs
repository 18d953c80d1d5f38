/*
 * Shows the profile of the player being visited, read from enemyPlayerData, and offers a friend
 * request and a way back. Init must be called to fill the labels, and it binds the device back
 * button to the same return handler as the on-screen button. The request button opens a two-button
 * popup: confirm calls the visit controller's FriendRequest, and cancel dequeues the popup.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using LocalizationSystem;
using RenriVo.Controller;

namespace RenriVo.GUI.Hud
{
	public class VisitHud : Hud
	{
		public UILabel userLevel;
		public UILabel userNickname;
		public UILabel guildName;
		public UITexture guildSymbol;
		public UILabel userTrophy;
		public GameObject requestButton;

		public GameObject everyPlayHud;

		public void Init()
		{
			Main.instance.backButtonAction = OnClickReturnButton;

			Player.PlayerData enemyUser = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;

			userNickname.text = enemyUser.basicData.nickname;
			userLevel.text = enemyUser.basicData.level.ToString();
			userTrophy.text = enemyUser.basicData.trophy.ToString();

			// A guildUid above zero means the visited player has a guild; otherwise a no-guild
			// placeholder fills in the symbol and name.
			if (enemyUser.basicData.guildUid > 0)
			{
				guildName.text = enemyUser.basicData.guildName;
				Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, enemyUser.basicData.guildSymbol);
			}
			else
				Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildName);

			// The request button is hidden when the visited player is already a friend or a
			// request has already been sent.
			if (Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(enemyUser.userId) || Main.instance.myPlayerDataManager.isAlreadyRequestFriend(enemyUser.userId))
				requestButton.SetActive(false);
			else
				requestButton.SetActive(true);

			if (everyPlayHud != null && Manager.EveryPlayManager.instance.IsRecordingModeEnabled())
				everyPlayHud.SetActive(true);
		}

		[SkipRename]
		private void OnClickRequestButton()
		{
			GUI.Popup.TwoButtonPopup.InitArguments popupInit = new GUI.Popup.TwoButtonPopup.InitArguments();
			popupInit.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendPopup_RequestSendTitle);
			// The nickname comes from the label that Init filled, not from the player data.
			popupInit.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendPopup_RequestSendDesc), userNickname.text);
			popupInit.resourceType = GUI.BaseSystem.BasePopup.ResourceType.NONE;
			popupInit.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
			popupInit.firstButtonClickHandler = ConfirmRequest;
			popupInit.firstButtonArg = null;
			popupInit.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
			popupInit.secondButtonClickHandler = CancelRequest;
			popupInit.secondButtonArg = null;

			GUI.BaseSystem.PopupManager.instance.Enqueue<RenriVo.GUI.Popup.TwoButtonPopup>(popupInit);
		}

		/// <summary>
		/// Unlike CancelRequest, this does not dequeue the popup itself.
		/// </summary>
		private void ConfirmRequest(object arg)
		{
			Main.instance.visitController.FriendRequest();
		}

		private void CancelRequest(object arg)
		{
			GUI.BaseSystem.PopupManager.instance.Dequeue();
		}

		[SkipRename]
		private void OnClickReturnButton()
		{
			NguiController.instance.bgMenuUi.CloseBgMenu();
			Main.instance.visitController.Exit();
		}
	}
}
