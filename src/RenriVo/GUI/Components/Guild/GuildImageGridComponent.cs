/*
 * Shows one guild logo in the logo picker grid. Init stores the logo table and two callbacks from
 * SelectGuildImageWindow, then shows the logo texture. A tap reports the logo id and closes the
 * picker, so Init must run first, or the callbacks are null.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace RenriVo.GUI.Components.Guild
{
    public class GuildImageGridComponent : MonoBehaviour
    {
        public UITexture guildIcon;

        private GUI.Windows.SelectGuildImageWindow.ImageButtonClickedDelegate _SelectImageCallback;
        private GUI.Windows.SelectGuildImageWindow.CloseButtonDeletgate _CloseButtonCallback;

        private Player.Social.GuildLogoTable _guildLogoTable;

        public void Init(Player.Social.GuildLogoTable table, GUI.Windows.SelectGuildImageWindow.ImageButtonClickedDelegate imageSelectCallback, GUI.Windows.SelectGuildImageWindow.CloseButtonDeletgate closeButtonCallback) {

            _CloseButtonCallback = closeButtonCallback;
            _SelectImageCallback = imageSelectCallback;

            _guildLogoTable = table;

            guildIcon.mainTexture = _guildLogoTable.logoTexture;
            
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickGuildImage() {
            // The id is reported through the select callback before the close callback runs.
            _SelectImageCallback( _guildLogoTable.id );
            _CloseButtonCallback();
        }
    }
}
