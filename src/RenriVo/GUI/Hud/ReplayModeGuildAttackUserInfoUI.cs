/*
 * Shows the attacker's side of a guild-war replay. Plundered resources are not read from battle
 * data; each frame they are derived from the destruction percentage and the guild's plunderable
 * totals. They are written back into the guild data and then shown through the amount tweens.
 * Profile labels come from the attacker's user info, and the destruction bar and label update when
 * the rate changes. InitUI resets the shown gold and nectar to 0 and forces a destruction redraw.
 */
using Player.Component.Effect;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class ReplayModeGuildAttackUserInfoUI : PlayerInfoUI
    {
        public UILabel attackUserGuildNameLabel;
        public UITexture attackUserGuildImage;
        public UILabel attackUserTrophyLabel;
        public UILabel destoyedRateLabel;
        public UILabel destoyedRateTitleLabel;
        public UISlider destroyedRateBar;
        public GameObject[] starUI;

        private float _prevDestroyedRate = 0f;
        private int _prevStarts = 0;

        protected override void Update()
        {
            // This reads defenderPlayerData from the replay controller; the local variable names
            // stand as declared.
            Player.PlayerData attackerPlayerData = Controller.Main.instance.currentReplayController.defenderPlayerData;
            Player.Guild.GuildData attackerPlayerGuildData = attackerPlayerData.guildData;
            // The results are stored on the guild data object itself, so any other reader of these
            // fields sees them. Each value is the percentage times the plunderable total,
            // truncated toward zero: 40 percent of 50000 gives 20000, and 33.3 percent of 1000
            // gives 333.
            attackerPlayerGuildData.guildWarTotalPlunderedGold = (int)((attackerPlayerData.bgData.destroyedRate / 100f) * (float)attackerPlayerGuildData.guildWarTotalPlunderableGold);
            attackerPlayerGuildData.guildWarTotalPlunderedNectar = (int)((attackerPlayerData.bgData.destroyedRate / 100f) * (float)attackerPlayerGuildData.guildWarTotalPlunderableNectar);
            attackerPlayerGuildData.guildWarTotalPlunderedAether = (int)((attackerPlayerData.bgData.destroyedRate / 100f) * (float)attackerPlayerGuildData.guildWarTotalPlunderableAether);
            // Clamped at 0 before display, so a negative result shows as 0.
            int totalGold = Mathf.Max(attackerPlayerGuildData.guildWarTotalPlunderedGold, 0);
            if (_prevGold != totalGold)
            {
                _prevGold = totalGold;
                this.UpdateGoldUI(_prevGold);
            }

            int totalNectar = Mathf.Max(attackerPlayerGuildData.guildWarTotalPlunderedNectar, 0);
            if (_prevNectar != totalNectar)
            {
                _prevNectar = totalNectar;
                this.UpdateNectarUI(_prevNectar);
            }

            int totalAether = Mathf.Max(attackerPlayerGuildData.guildWarTotalPlunderedAether, 0);
            if (_prevAether != totalAether)
            {
                _prevAether = totalAether;
                this.UpdateAetherUI(_prevAether);
            }

            // The destruction widgets redraw only when the rate differs from the one last drawn.
            if (_prevDestroyedRate != attackerPlayerData.bgData.destroyedRate)
            {
                _prevDestroyedRate = attackerPlayerData.bgData.destroyedRate;
                this.UpdateDestroyedRateUI(_prevDestroyedRate);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            playerId.text = string.Format("{0}", Controller.Main.instance.currentReplayController.attackerPlayerUserInfo.nickName);

            playerLevel.text = Controller.Main.instance.currentReplayController.attackerPlayerUserInfo.level.ToString();

            if (Controller.Main.instance.currentReplayController.attackerPlayerUserInfo.guildUid > 0L)
            {
                attackUserGuildNameLabel.text = Controller.Main.instance.currentReplayController.attackerPlayerUserInfo.guildName;
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(attackUserGuildImage, Controller.Main.instance.currentReplayController.attackerPlayerUserInfo.guildSymbol);
            }
            else
            {
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(attackUserGuildImage, attackUserGuildNameLabel);
            }

            if (attackUserTrophyLabel != null)
            {
                attackUserTrophyLabel.text = Controller.Main.instance.currentReplayController.attackerPlayerUserInfo.trophy.ToString();
            }
        }

        /// <summary>
        /// Aether is not reset here, so its label keeps what was last drawn until Update changes
        /// it.
        /// </summary>
        protected override void InitUI()
        {
            // -1 makes the check below redraw the destruction widgets unless the rate is exactly
            // -1.
            _prevDestroyedRate = -1f;
            _prevStarts = 0;

            if (_prevDestroyedRate != Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate)
            {
                _prevDestroyedRate = Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate;
                this.UpdateDestroyedRateUI(_prevDestroyedRate);
            }

            // The label under each tween is set to "0" directly, and the tween moves to 0 only if
            // a different amount was last shown.
            int totalGold = 0;
            if (goldTween != null)
            {
                goldTween.GetComponentsInChildren<UILabel>(true)[0].text = totalGold.ToString();
            }
            if (_prevGold != totalGold)
            {
                _prevGold = totalGold;
                this.UpdateGoldUI(_prevGold);
            }

            int totalNectar = 0;
            if (nectarTween != null)
            {
                nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = totalNectar.ToString();
            }
            if (_prevNectar != totalNectar)
            {
                _prevNectar = totalNectar;
                this.UpdateNectarUI(_prevNectar);
            }
        }

        /// <summary>
        /// The bar is filled from _prevDestroyedRate, which each caller sets to the same value just
        /// before the call. A rate of 45.5 gives a 0.455 fill and the label "45.5%".
        /// </summary>
        public void UpdateDestroyedRateUI(float destroyedRate)
        {
            destroyedRateBar.sliderValue = _prevDestroyedRate / 100f;
            destoyedRateLabel.text = string.Format("{0}%", destroyedRate);
        }
    }
}
