/*
 * Shows one guild invitation with info, accept and reject actions. Init fills in name, open or
 * closed type, symbol, member count and trophies, then places the info button after the name.
 * Accepting requires a repaired guild hall. On success it updates the cached guild name and
 * symbol, resets ranking-list times, and replaces the window stack with GuildJoinUserWindow.
 * Rejecting removes the row through GuildGuestWindow once the server confirms. An accept that
 * fails with GuildNoSuchGuild automatically sends a reject, so the stale invitation is cleared.
 */
using System;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using UnityEngine;

namespace RenriVo.GUI.Components.Guild
{
    public class GuildInvitationListComponent : MonoBehaviour
    {
        public GameObject infoButton;
        public UILabel    guildnameLabel;
        public UILabel    trophyLabel;
        public UILabel    guildStatusLabel;
        public UILabel    guildTypeLabel;
        public UITexture  guildIconTexture;

        private Player.Social.GuildLogoTable _logoTable;
        private Player.Basic.BasicData.GuildInvitation _invitation;
        /// <summary>
        /// This is the fixed denominator of the member count: 23 members shows "23/50".
        /// </summary>
        private int _maxMemberCount = 50;

        // Use this for initialization
        public void Init (Player.Basic.BasicData.GuildInvitation invitation) {
            _invitation = invitation;

            guildnameLabel.text = _invitation.guildInvitationInfo.guildName;

            // The type is compared in lowercase, so "Public" or "PUBLIC" shows as open. Any other
            // value shows as closed.
            if ( _invitation.guildInvitationInfo.guildType.ToString().ToLower().Equals( "public" ) ) {
                guildTypeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open );
            }
            else {
                guildTypeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed );
            }
            guildIconTexture.mainTexture = _invitation.guildInvitationInfo.guildSymbolTexture;
            guildStatusLabel.text = string.Format( "{0}/{1}", _invitation.guildInvitationInfo.memberCount.ToString(), _maxMemberCount );

            trophyLabel.text = _invitation.guildInvitationInfo.totalTrophy.ToString();

            // The button width is its own scale x times its first child's scale x. The first child
            // must be the sized visual.
            float infoButtonWidth  = infoButton.transform.localScale.x * infoButton.transform.GetChild( 0 ).localScale.x;
            // Offset is name x plus button width plus the rendered name width. For example, 10
            // plus 30 plus 120 gives 160.
            float infoButtonOffset = guildnameLabel.transform.localPosition.x + infoButtonWidth + guildnameLabel.transform.localScale.x * guildnameLabel.relativeSize.x;

            infoButton.transform.localPosition = new Vector3( infoButtonOffset, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z );
        }

        #region ClickEvent
        [Beebyte.Obfuscator.SkipRename]
        void OnClickInfoButton() {
            // Opens guild info for the invitation's guild uid.
            WindowManager.instance.PushWindow<GuildInfoWindow>( _invitation.guildInvitationInfo.guildUid, true );
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickConfirmButton(){
            // The repair check runs before any request is sent. A player without a repaired hall
            // only sees the GuildJoin_Error message.
            if ( Controller.Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false ) {
                NguiController.instance.SystemMessage( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.GuildJoin_Error ), 5 ); //집 수리해.
                return;
            }

            NetworkManager.instance.RequestGuildInviteAccept( _invitation.id , DidOnClickConfirmButton );
        }

        /// <summary>
        /// 길드 가입
        /// </summary>
        /// <param name="errorType"></param>
        /// <param name="data"></param>
        public void DidOnClickConfirmButton( ServerErrorType errorType, object data ){
            if (errorType != ServerErrorType.Success) {
                // Every failure shows the server error. GuildNoSuchGuild additionally sends a
                // reject, whose success callback then deletes this row.
                NetworkManager.instance.ShowSystemMessageServerError( errorType, 8f);
                // 해당 길드가 없습니다.
                if ( errorType == ServerErrorType.GuildNoSuchGuild )
                    OnClickRejectButton();
                return;
            }

            // The guild name and symbol id are copied from the invitation into local basic data.
            // The guild hall mark is recreated only if a cached hall exists.
            if ( Controller.Main.instance.myPlayerDataManager.playerData != null ) {
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildName   = _invitation.guildInvitationInfo.guildName;
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = _invitation.guildInvitationInfo.guildTextureId;
                if ( Controller.Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null )
                    Controller.Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.compBgGuildHall.CreateGuildHallMark();
            }

            //길드로컬 저장정보 리셋
            Controller.Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
            Controller.Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();

            //2017-01-09 해당 팝업을 클릭했다고 길드 탭에 있지 않을 수 있기 때문에.. 그곳으로 바로 셋팅한다.
            GuildGuestWindow window = WindowManager.instance.GetWindow<GuildGuestWindow>();

            // The guest window may not be open. Its invitation time and tab reset only run when it
            // is found.
            if(window != null) {
                window.ResetInvitationConnectionTime();
                window.ResetTabButton();
            }

			//2017-01-20 요구사항 변경으로 바로 길드 입장창 를 띄워준다.
            WindowManager.instance.PopAllWindow();
            // After every window is popped, GuildJoinUserWindow opens as new and on its first tab.
            GuildJoinUserWindow.InitArguments arg = new GuildJoinUserWindow.InitArguments();
            arg.isNew = true;
            arg.setFirstTab = true;
            WindowManager.instance.PushWindow<GuildJoinUserWindow>( arg, true );
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickRejectButton(){
            NetworkManager.instance.RequestGuildInviteReject( _invitation.id , DidOnClickRejectButton );
        }

        public void DidOnClickRejectButton( ServerErrorType errorType, object data ){
            // On failure the error is shown and the row stays. On success the item is deleted by
            // invitation id and the invitation tab is reselected to refresh the list.
            if( errorType != ServerErrorType.Success ) {
                NetworkManager.instance.ShowSystemMessageServerError( errorType, 5f );
                return;
            }
            
            GuildGuestWindow window = WindowManager.instance.GetWindow<GuildGuestWindow>();

            if(window != null) {
                window.DeleteInvitationItem(_invitation.id);

                window.OnClickInvitationTabButton();
            }
        }
        #endregion
    }
}
