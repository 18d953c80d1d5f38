/*
 * Lays out one hero request message row. Init copies sender, level, guild status, message and time
 * into labels, places the info button after the nickname, grows the background by the message
 * height, and puts the posted-time label near the background's bottom. Each layout step reads
 * sizes produced by the step before it, so their order matters. The click handlers have no body,
 * and CloseCurrentPopup dequeues the current popup.
 */
using System.Security.Cryptography;
using UnityEngine;
using Player.Hero;

namespace RenriVo.GUI.Components
{
    public class HeroRequestComponent : MonoBehaviour {
        public GameObject infoButton;
        public GameObject heroRequestInfoGo;    // 유저의 정보이다. 길드 이름, 길드 문장, 레벨 ,닉네임.

        public GameObject supportButton;
        public UILabel    availableGradeLabel;
        public UILabel    afterSupportLabel;

        public UISprite   backgroundImage;
        public UILabel    nicknameLabel;
        public UILabel    messageLabel;
        public UILabel    posttimeLabel;
        public UILabel    levelLabel;
        public UILabel    guildStatusLabel;

        private Player.Basic.BasicData.MsgInfo _chatInfo;
        

        public void Init( Player.Basic.BasicData.MsgInfo info ) {
            _chatInfo = info;
            nicknameLabel.text    = _chatInfo.userInfo.nickName;
            levelLabel.text       = _chatInfo.userInfo.level.ToString();
            guildStatusLabel.text = _chatInfo.userInfo.guildStatus;
            messageLabel.text     = _chatInfo.msg;
            // createdTime is shown with its default ToString output, without a localized format.
            posttimeLabel.text    = _chatInfo.createdTime.ToString();

            float infoButtonWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild( 0 ).localScale.x;
            float infoButtonOffset = nicknameLabel.transform.localPosition.x + infoButtonWidth + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;

            infoButton.transform.localPosition = new Vector3( infoButtonOffset, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z );

            float messageLength = messageLabel.transform.localScale.y * messageLabel.relativeSize.y;

            // This adds to the current scale rather than to a stored default, so repeated Init
            // calls accumulate. Scale y 100 with messageLength 60 becomes 160, and a second call
            // makes it 220.
            backgroundImage.transform.localScale = new Vector3( backgroundImage.transform.localScale.x, backgroundImage.transform.localScale.y + messageLength, backgroundImage.transform.localScale.z );

            float postedTimeLength = posttimeLabel.transform.localScale.y;
            // Offset is background y minus its scale y times relativeSize y, plus the time label
            // height, plus 20. With y 0, scale 160, relativeSize 1 and label height 20, it is
            // −120. The enlarged scale from the step above is used here.
            float postedTimeOffset = backgroundImage.transform.localPosition.y - backgroundImage.transform.localScale.y * backgroundImage.relativeSize.y + postedTimeLength + 20f;

            posttimeLabel.transform.localPosition = new Vector3( posttimeLabel.transform.localPosition.x, postedTimeOffset, posttimeLabel.transform.localPosition.z );
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickInfoButton() {
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickSupportButton() {
        }

        void CloseCurrentPopup( object needRefreshWindow ) {
            BaseSystem.PopupManager.instance.Dequeue();
        }
    }
}
