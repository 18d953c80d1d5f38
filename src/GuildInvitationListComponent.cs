/*
 * One guild invitation row: Init fills name, open or closed type, logo, member count and trophies,
 * and places the info button after the name. Confirm first requires the player's cached guild hall
 * to be repaired, then asks the server to accept. On success it copies the guild name and symbol
 * into local player data, rebuilds the guild hall mark, resets ranking and invitation timers,
 * clears the window stack and opens GuildJoinUserWindow. Reject asks the server to decline and, on
 * success, removes this invitation from the open GuildGuestWindow.
 */
using System;
using UnityEngine;

public class GuildInvitationListComponent : MonoBehaviour
{
    public GameObject infoButton;

    public UILabel guildnameLabel;
    public UILabel trophyLabel;
    public UILabel guildStatusLabel;
    public UILabel guildTypeLabel;

    public UITexture guildIconTexture;

    private Player.Social.GuildLogoTable _logoTable;
    private Player.Basic.BasicData.GuildInvitation _invitation;

    /// <summary>
    /// Fixed cap shown as the member-count denominator, e.g. 12 members reads 12/50.
    /// </summary>
    private int _maxMemberCount = 50;

    public void Init(Player.Basic.BasicData.GuildInvitation invitation)
    {
        _invitation = invitation;

        guildnameLabel.text = _invitation.guildInvitationInfo.guildName;

        // Case-insensitive check of the guild type name; anything other than public is shown as
        // closed.
        if (_invitation.guildInvitationInfo.guildType.ToString().ToLower().Equals("public"))
        {
            guildTypeLabel.text = LocalizationSystem.LocalizationTable.instance
                .GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open);
        }
        else
        {
            guildTypeLabel.text = LocalizationSystem.LocalizationTable.instance
                .GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed);
        }

        guildIconTexture.mainTexture = _invitation.guildInvitationInfo.guildSymbolTexture;
        guildStatusLabel.text = string.Format("{0}/{1}", _invitation.guildInvitationInfo.memberCount.ToString(),
            _maxMemberCount);
        trophyLabel.text = _invitation.guildInvitationInfo.totalTrophy.ToString();


        // Info button width is its own x scale times its first child's x scale.
        var infoWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;

        // Places the button past the name's rendered width, offset by the button width.
        var posX = guildnameLabel.transform.localPosition.x + infoWidth +
                   guildnameLabel.transform.localScale.x * guildnameLabel.relativeSize.x;

        infoButton.transform.localPosition = new Vector3(posX, infoButton.transform.localPosition.y,
            infoButton.transform.localPosition.z);
    }

    private void OnClickInfoButton()
    {
        WindowManager.instance.PushWindow<GuildInfoWindow>(_invitation.guildInvitationInfo.guildUid);
    }

    private void OnClickConfirmButton()
    {
        // Joining is refused locally until the guild hall is repaired, so no request is sent.
        if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
        {
            NguiController.instance.SystemMessage(
                LocalizationSystem.LocalizationTable.instance.GetString(
                    LocalizationSystem.LocalizationType.GuildJoin_Error));
            return;
        }

        NetworkManager.instance.RequestGuildInviteAccept(_invitation.id, DidOnClickConfirmButton);
    }

    public void DidOnClickConfirmButton(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.NONE)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 8);
            // If the guild no longer exists, the invitation is also rejected so it leaves the
            // list.
            if (errorType == ServerErrorType.GuildNoSuchGuild)
                OnClickRejectButton();
            return;
        }

        if (Main.instance.myPlayerDataManager.playerData != null)
        {
            Main.instance.myPlayerDataManager.playerData.basicData.guildName = _invitation.guildInvitationInfo.guildName;
            Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol =
                _invitation.guildInvitationInfo.guildTextureId;

            // 랜드마크 다시 표시
            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
                Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.compBgGuildHall
                    .CreateGuildHallMark();
        }

        // 랭킹 리스트 0부터 받기.
        Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
        // Both are reset so the user and guild ranking lists are fetched again.
        Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();

        var window = WindowManager.instance.GetWindow<GuildGuestWindow>();
        if (window != null)
        {
            window.ResetInvitationConnectionTime();
            window.ResetTabButton();
        }

        // The guest window is reset before every window is popped; then the join window opens as a
        // new entry on its first tab.
        WindowManager.instance.PopAllWindow();

        var arg = new GuildJoinUserWindow.InitArguments();
        arg.isNew = true;
        arg.setFirstTab = true;
        WindowManager.instance.PushWindow<GuildJoinUserWindow>(arg);
    }


    private void OnClickRejectButton()
    {
        NetworkManager.instance.RequestGuildInviteReject(_invitation.id, DidOnClickRejectButton);
    }

    public void DidOnClickRejectButton(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.NONE)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
            return;
        }

        var window = WindowManager.instance.GetWindow<GuildGuestWindow>();
        if (window != null)
        {
            // Removes this invitation by id and refreshes the invitation tab.
            window.DeleteInvitationItem(_invitation.id);
            window.OnClickInvitationTabButton();
        }
    }
}
