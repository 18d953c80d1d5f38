/*
 * Renders one entry in the global chat window. A channel-change entry shows only the channel label
 * and hides user and guild info. A user message fills nickname, level, filtered text and posted
 * time, tints the nickname for the player's own messages, moves the background down by the
 * message's extra height, and lays out guild info beside the name. Tapping a message from another
 * user opens a UserInfoPopup whose visit button starts a friend visit and closes the popup.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using RenriVo.Controller;

namespace RenriVo.GUI.Components
{
    public class GlobalChattingComponent : MonoBehaviour {
        public GameObject UserInfoGo;    // 유저의 정보이다. 길드 이름, 길드 문장, 레벨 ,닉네임.
        public UISprite userBackgroundImage;
        public UISprite myBackgroundImage;
        public UILabel nicknameLabel;
        public UILabel messageLabel;
        public UILabel messageChannelLabel;
        public UILabel posttimeLabel;
        public UILabel levelLabel;
        public GameObject levelGo;
        public GameObject guildInfoGo;
        public UILabel guildnameLabel;
        public UITexture guildSymbol;

        private GUI.Windows.GlobalChattingWindow.ChattingUserMsg _chatInfo;
        /// <summary>
        /// This is the background's baseline y. Awake replaces the -50 with the real starting
        /// position, and every Init offsets from it.
        /// </summary>
        private float _defaultHeight = -50f;

        void Awake() {
            // Capturing the position once means repeated Init calls on a reused row start from the
            // original y instead of drifting further down each time.
            _defaultHeight = userBackgroundImage.transform.localPosition.y;
        }
        
    	public void Init( GUI.Windows.GlobalChattingWindow.ChattingUserMsg info ) {

            // The channel-change branch does not update _chatInfo. A tap on such a row still
            // refers to the last message this row held, or does nothing if it never held one.
            if ( info.isChangeChannel == true ) {
                messageChannelLabel.text = info.message;
                messageChannelLabel.gameObject.SetActive( true );
                UserInfoGo.SetActive( false );
                guildInfoGo.SetActive( false );
            }
            else {
                messageChannelLabel.gameObject.SetActive( false );
                UserInfoGo.SetActive( true );
                guildInfoGo.SetActive( true );

                nicknameLabel.gameObject.SetActive( false );
                levelGo.SetActive( false );

                _chatInfo = info;

                nicknameLabel.gameObject.SetActive( true );
                levelGo.SetActive( true );

                nicknameLabel.text    = _chatInfo.userInfo.nickname;
                levelLabel.text       = _chatInfo.userInfo.level.ToString();
                // Strips whatever RenriVoUtility.regEx matches from the message before it is
                // displayed.
                messageLabel.text     = Base.RenriVoUtility.regEx.Replace( _chatInfo.message, string.Empty );

                // GetDuration of created_ts gives the time since posting, formatted as a short
                // string. If that string is empty, the same template is filled with 0 instead.
                string postedTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString( AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration( _chatInfo.created_ts ), false );

                if ( string.IsNullOrEmpty( postedTime ) == false ) {
                    posttimeLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.BattleLogWindow_BattleTime ), postedTime );
                }
                else {
                    posttimeLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.BattleLogWindow_BattleTime ), 0 );
                }

                // 내가 보낸 메시지인 경우.
                float messageLength = messageLabel.transform.localScale.y * ( messageLabel.relativeSize.y - 1 );

                // For the player's own messages, the level comes from local player data rather
                // than the message, and the nickname is gold (254,191,0). Other senders get light
                // blue (151,204,237). The background is shown in both cases.
                if ( _chatInfo.userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId ) {
                    levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();

                    userBackgroundImage.gameObject.SetActive( true );
                    nicknameLabel.color = new Color( 254f / 255f, 191f / 255f, 0f / 255f );
                }
                else {

                    userBackgroundImage.gameObject.SetActive( true );
                    nicknameLabel.color = new Color( 151f / 255f, 204f / 255f, 237f / 255f );
                }

                // messageLength is scale y times (relativeSize y minus 1), so relativeSize 1 adds
                // no offset. With scale 20 and relativeSize 3 it is 40, and the background sits at
                // _defaultHeight minus 40.
                userBackgroundImage.transform.localPosition = new Vector3( 0f, _defaultHeight - messageLength, 0 );
                float nameOffsetWidth = nicknameLabel.transform.localPosition.x + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x + 10f;

                guildInfoGo.transform.localPosition = new Vector3( nameOffsetWidth, guildInfoGo.transform.localPosition.y, guildInfoGo.transform.localPosition.z );

                if( _chatInfo.userInfo.guild_uid > 0 ) {
                    string guildName = _chatInfo.userInfo.guild_name;
                    // Same 12-character cut with "..." as in the block list.
                    if( guildName.Length > 12 ) guildName = guildName.Substring( 0, 12 ) + "...";

                    guildnameLabel.text = guildName;

                    Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage( guildSymbol, _chatInfo.userInfo.guild_symbol );
                }
                else {
                    Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
                }
            }
        }

        #region UserInfo Open

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickUserInfo() {
            // Nothing happens until a user message has been stored by Init.
            if( _chatInfo == null || _chatInfo.userInfo == null ) return;

            // Tapping your own message opens no popup.
            if(_chatInfo.userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId ) return;

            GUI.Popup.UserInfoPopup.InitArguments arg = new GUI.Popup.UserInfoPopup.InitArguments();

            arg.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
            // The uid is boxed as object here and unboxed with (long) in
            // OnClickVisitButtonInPopup. It must stay a long, or that cast throws.
            arg.visitButtonArg              = _chatInfo.userInfo.uid;
            arg.isOpenedChattingWindow      = true;

            BaseSystem.PopupManager.instance.Enqueue<Popup.UserInfoPopup>( arg, GUI.BaseSystem.BasePopup.PopupType.NORMAL );
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickVisitButtonInPopup( object arg ) {
            // The visit coroutine runs on this component, so it stops if the row is destroyed or
            // deactivated. The popup is dequeued right after the coroutine starts.
            StartCoroutine( Controller.Main.instance.currentController.OnClickFriendVisit( (long)arg ) );
            BaseSystem.PopupManager.instance.Dequeue();
        }

        #endregion
    }
}
