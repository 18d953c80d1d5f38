/*
 * Shows one user in the global chat block list and lets the player unblock them. Init copies a
 * ChattingUserInfo into labels, places the guild block right after the nickname, and fills in
 * either the guild name and symbol or a no-guild state. OnClickUnblock sends a ban-removal request
 * for the stored uid. On success, DidOnClickUnblock tells the current GlobalChattingWindow to
 * remove that uid. Init must run before any click, because both steps read _UserInfo.
 */
using System.Security.Cryptography;
using UnityEngine;
using RenriVo.Controller;

namespace RenriVo.GUI.Components
{
    public class GlobalChattingBlockUserComponent : MonoBehaviour
    {
        public GameObject UserInfoGo;    // 유저의 정보이다. 길드 이름, 길드 문장, 레벨 ,닉네임.
        public UISprite userBackgroundImage;
        public UISprite myBackgroundImage;
        public UILabel nicknameLabel;
        public UILabel levelLabel;
        public GameObject levelGo;
        public GameObject guildInfoGo;
        public UILabel guildnameLabel;
        public UITexture guildSymbol;

        private GUI.Windows.GlobalChattingWindow.ChattingUserInfo _UserInfo;

        public void Init(GUI.Windows.GlobalChattingWindow.ChattingUserInfo userInfo){

            UserInfoGo.SetActive(true);
            guildInfoGo.SetActive(true);

            nicknameLabel.gameObject.SetActive( false );
            levelGo.SetActive( false );

            _UserInfo = userInfo;

            nicknameLabel.gameObject.SetActive( true );
            levelGo.SetActive( true );

            nicknameLabel.text = _UserInfo.nickname;
            levelLabel.text    = _UserInfo.level.ToString();

            // Guild info starts 10 units past the nickname's right edge: its x plus scale x times
            // relativeSize x. With x 0, scale 20 and relativeSize 5 this gives 110. The nickname
            // text is set first because relativeSize depends on it.
            float nameOffsetWidth = nicknameLabel.transform.localPosition.x + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x + 10f;

            guildInfoGo.transform.localPosition = new Vector3( nameOffsetWidth, guildInfoGo.transform.localPosition.y, guildInfoGo.transform.localPosition.z );

            // Only a guild_uid above zero counts as being in a guild. Zero or below shows the
            // no-guild state.
            if(_UserInfo.guild_uid > 0) {
                string guildName = _UserInfo.guild_name;
                // Names longer than 12 characters keep their first 12 plus "...", so a
                // 15-character name shows as 12 characters and "...". A name of exactly 12
                // characters is kept whole.
                if(guildName.Length > 12) guildName = guildName.Substring( 0, 12 ) + "...";

                guildnameLabel.text = guildName;

                Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage( guildSymbol, _UserInfo.guild_symbol );
            }
            else {
                Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo( guildSymbol, guildnameLabel );
            }
        }

        /// <summary>
        /// Lets the window find this row by uid. It is true only when the stored user's uid
        /// matches.
        /// </summary>
        public bool isRemoveBanUser(long uid){
            if( _UserInfo.uid == uid ) {
                return true;
            }
            return false;
        }

        #region UnBlockButton

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickUnblock(){

            // The server result comes back through DidOnClickUnblock.
            Manager.NetworkManager.instance.RequestGlobalChattingBanRemove( _UserInfo.uid, DidOnClickUnblock );

        }

        public void DidOnClickUnblock(bool isResult){
            // true 반환시 서버에 전송 성공
            // false 반환시 서버와의 에러 등의 실패.

            if(isResult) {

                // The `as` cast yields null when another window is on top. In that case the list
                // is not updated, even though the unblock succeeded.
                GUI.Windows.GlobalChattingWindow currentWindow = BaseSystem.WindowManager.instance.curWindow as GUI.Windows.GlobalChattingWindow;

                if(currentWindow != null)
                    currentWindow.RemoveBanUser( _UserInfo.uid );
            }
        }
        #endregion


    }
}
