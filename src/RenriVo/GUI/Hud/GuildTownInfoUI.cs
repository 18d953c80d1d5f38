/*
 * Shows the guild's name, member count, builder counts, star progress, gem total and symbol. It
 * reads these from the guild controller's player data and the player's builder data. InitUI
 * redraws every field at once on Start and on each OnEnable. Update then polls every frame: it
 * rewrites the name and member count each time, and the builder, star, capacity, gem and symbol
 * fields only when their cached previous value differs. Both paths return early while the player
 * data or its guild data is null.
 */
using UnityEngine;
using System;

using Player.Guild;
using Player.Component.Effect;

using RenriVo.AssistantSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.Controller;
using RenriVo.Manager;

namespace RenriVo.GUI.Hud {
    public class GuildTownInfoUI : MonoBehaviour {
        [SerializeField] public UILabel     guildNameLabel                  = null;
        [SerializeField] public UILabel     guildMemberCountLabel           = null;
        [SerializeField] public UILabel     totalBuildersLabel              = null;
        [SerializeField] public UILabel     guildGemLabel                   = null;

        [SerializeField] public UILabelTween starTween                       = null;
        [SerializeField] public UISlider    starBar                         = null;
        [SerializeField] public UILabel     starMaxLabel                    = null;

        [SerializeField] public UITexture   guildSymbol                     = null;
        [SerializeField] public UILabel     gemLabel                       = null;

        /// <summary>
        /// Caches of the last-drawn values. A start of -1 makes capacity and builder differ from
        /// any count of zero or more, so the first Update draws them.
        /// </summary>
        private int                         _prevStar                       = -1;
        private int                         _prevStarCapacity               = -1;
        private int                         _prevGem                        = -1;
        private int                         _prevBuilder                    = -1;
        /// <summary>
        /// Cache for the symbol; the texture is loaded only when the guild's texture id differs
        /// from the last one loaded.
        /// </summary>
        private string                      _prevGuildSymbol                = "none";

        /// <summary>
        /// Unity calls OnEnable before Start, so the first activation runs InitUI twice.
        /// </summary>
        protected virtual void Start() {
            InitUI();
        }

        protected virtual void OnEnable() {
            // Resetting to 0 makes the next Update redraw any nonzero star count and gem total
            // after re-enabling; a true zero stays as InitUI drew it.
            _prevGem = _prevStar = 0;
            InitUI();
        }

        protected void Update() {
            if (Main.instance.guildController.myPlayerData == null) {
                return;
            }

            if (Main.instance.guildController.myPlayerData.guildData == null) {
                return;
            }

            GuildData guildData = Main.instance.guildController.myPlayerData.guildData;

            if (guildData.guildTextureId != null && !_prevGuildSymbol.Equals(guildData.guildTextureId)) {
                _prevGuildSymbol = guildData.guildTextureId;
                Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, _prevGuildSymbol);
            }

            guildNameLabel.text         = guildData.guildName;
            guildMemberCountLabel.text  = string.Format("{0}/{1}", guildData.memberCount, 50);

            // Only a change in free builders rewrites the label, and the total is read at that
            // moment. Example: 2 free of 5 shows "2/5".
            if (_prevBuilder != Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders) {
                _prevBuilder = Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders;
                int totalBuilder = Main.instance.myPlayerDataManager.playerData.bgData.totalBuilders;
                totalBuildersLabel.text = string.Format("{0}/{1}", _prevBuilder, totalBuilder);
            }

            int guildStarCapacity = guildData.guildStarCapacity;
            // A capacity change updates the max label and also forces the star bar redraw below.
            bool starCapacityChanged = _prevStarCapacity != guildStarCapacity;
            if (starCapacityChanged) {
                _prevStarCapacity = guildStarCapacity;
                // The star redraw below also happens when the capacity changed.
                UpdateStarMaxUI(guildStarCapacity);
            }

            int guildStar = guildData.guildStar;
            // Redraws when the star count changed or the capacity changed.
            if (_prevStar != guildStar || starCapacityChanged) {
                _prevStar = guildStar;
                _prevStarCapacity = guildStarCapacity;
                UpdateStarBarUI(_prevStar, _prevStarCapacity);
            }

            int guildGem = guildData.guildGem;
            if (_prevGem != guildGem) {
                _prevGem = guildGem;
                UpdateGemUI(_prevGem);
            }
        }

        protected virtual void InitUI() {
            if (Main.instance.guildController.myPlayerData == null) {
                return;
            }

            if (Main.instance.guildController.myPlayerData.guildData == null) {
                return;
            }

            GuildData guildData = Main.instance.guildController.myPlayerData.guildData;

            if (guildData.guildTextureId != null && !_prevGuildSymbol.Equals(guildData.guildTextureId)) {
                _prevGuildSymbol = guildData.guildTextureId;
                Main.instance.guildController.myPlayerData.basicData.OutGuildTextureImage(guildSymbol, _prevGuildSymbol);
            }

            guildNameLabel.text         = guildData.guildName;
            guildMemberCountLabel.text  = string.Format("{0}/{1}", guildData.memberCount, 50);

            totalBuildersLabel.text     = string.Format("{0}/{1}", Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders, Main.instance.myPlayerDataManager.playerData.bgData.totalBuilders);

            // The "#,0" format groups thousands, so a capacity of 12345 shows as "Max : 12,345".
            starMaxLabel.text           = "Max : " + guildData.guildStarCapacity.ToString("#,0");
            starTween.TweenTo(guildData.guildStar);
            starBar.sliderValue         = (float)guildData.guildStar / (float)guildData.guildStarCapacity;

            gemLabel.text              = guildData.guildGem.ToString("#,0");
        }

        protected void UpdateStarUI(int totalStar) {
            starTween.TweenTo(totalStar);
        }

        protected void UpdateStarMaxUI(int totalStarCapacity) {
            starMaxLabel.text = "Max : " + totalStarCapacity.ToString("#,0");
        }

        protected void UpdateStarBarUI(int totalStar, int totalStarCapacity) {
            // A capacity of zero or less skips both the tween and the bar, which avoids a division
            // by zero. Example: 300 stars of 1200 sets the slider to 0.25.
            if (totalStarCapacity <= 0) {
                return;
            }
            UpdateStarUI(totalStar);
            starBar.sliderValue = (float)totalStar / (float)totalStarCapacity;
        }

        protected void UpdateGemUI(int totalGem) {
            if (gemLabel == null) {
                return;
            }

            // Zero and negative totals both show "0"; other totals are grouped, so 12345 gives
            // "12,345".
            if (totalGem <= 0) {
                gemLabel.text = "0";
            }
            else {
                gemLabel.text = totalGem.ToString("#,0");
            }
        }
    }
}
