/*
 * Shows a guild name and guild logo over a background object. Init picks the player's own guild
 * data or the enemy's, based on isMine, and looks up the logo by guild symbol. LateUpdate then
 * re-projects the label onto the NGUI layer every frame. cachedTransform is assigned only in Init,
 * so Init runs before the projection needs it.
 */
using UnityEngine;
using RenriVo.Controller;
using Player.Bg;
using Player.Social;

namespace RenriVo.GUI
{
    public class UIGuildInfo : MonoBehaviour {

        public UILabel labelGuildName;
        public UITexture textureGuildMark;

        public BgObject _bgObject;

        private Transform cachedTransform;
        /// <summary>
        /// World-space shift below hpPos; for example, hpPos (0,5,0) places the label at (0,2,0).
        /// </summary>
        private Vector3 offset = new Vector3(0f,-3f,0f);

        private void LateUpdate() {

			if(_bgObject != null && _bgObject.compBgObject != null) {
				NguiController.instance.TransformWorldToNGUI(cachedTransform, _bgObject.compBgObject.hpPos + offset);
			}
		}

        public void Init(BgObject bgObject) {
            cachedTransform = transform;
            _bgObject = bgObject;

            GuildLogoTable bgGuildLogoTable = null;

            if(bgObject.isMine) {
                labelGuildName.text = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
                SocialTable.instance.guildLogoTables.TryGetValue(Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol, out bgGuildLogoTable);
			}
            else {
                labelGuildName.text = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.guildName;
                SocialTable.instance.guildLogoTables.TryGetValue(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.guildSymbol, out bgGuildLogoTable);
			}


            // TryGetValue leaves the table null for an unknown symbol, so the texture keeps
            // whatever it had.
            if(bgGuildLogoTable != null) {
                textureGuildMark.mainTexture = bgGuildLogoTable.logoTexture;
            }
        }

        public void Hide() {

            gameObject.SetActive(false);

        }

        public void Show() {

            gameObject.SetActive(true);

        }
    }
}
