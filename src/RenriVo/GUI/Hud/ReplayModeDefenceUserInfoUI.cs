/*
 * Shows the defender's side of a replay. Name, level, guild and trophies come from the replay
 * controller. For each resource it shows the loot still left to take, computed as plunderable
 * minus plundered and clamped at 0. Update replaces the inherited per-frame logic and moves the
 * gold, nectar and aether tweens only when those remainders change. InitUI computes the same
 * remainders and also writes them straight into the labels.
 */
using Player.Component.Effect;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class ReplayModeDefenceUserInfoUI : PlayerInfoUI
    {
        public UILabel defenceUserGuildNameLabel;
        public UITexture defenceUserGuildImage;
        public UILabel defenceUserTrophyLabel;

        protected override void Update()
        {
            // For example, 10000 plunderable and 3500 plundered shows 6500; once plundered reaches
            // or passes plunderable, it shows 0.
            int totalGold = Mathf.Max(Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableGold - Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedGold, 0);
            if (_prevGold != totalGold)
            {
                _prevGold = totalGold;
                this.UpdateGoldUI(_prevGold);
            }

            int totalNectar = Mathf.Max(Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableNectar - Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedNectar, 0);
            if (_prevNectar != totalNectar)
            {
                _prevNectar = totalNectar;
                this.UpdateNectarUI(_prevNectar);
            }

            int totalAether = Mathf.Max(Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableAether - Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedAether, 0);
            if (_prevAether != totalAether)
            {
                _prevAether = totalAether;
                this.UpdateAetherUI(_prevAether);
            }
        }

        /// <summary>
        /// After base.OnEnable, the defender's profile is refilled from the replay controller on
        /// every enable.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            playerId.text = string.Format("{0}", Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.nickName);

            playerLevel.text = Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.level.ToString();

            // A guildUid above 0 means the defender has a guild; otherwise SetNoGuildUserInfo
            // fills both the image and the name label.
            if (Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.guildUid > 0L)
            {
                defenceUserGuildNameLabel.text = Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.guildName;
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(defenceUserGuildImage, Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.guildSymbol);
            }
            else
            {
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(defenceUserGuildImage, defenceUserGuildNameLabel);
            }

            if (defenceUserTrophyLabel != null)
            {
                defenceUserTrophyLabel.text = Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.trophy.ToString();
            }
        }

        /// <summary>
        /// Unlike Update, this sets the first UILabel under each tween directly, so the label holds
        /// the current remainder even when the _prev value already matches and no tween call is
        /// made. Neither the base InitUI nor a reset of the _prev values happens here.
        /// </summary>
        protected override void InitUI()
        {
            int totalGold = Mathf.Max(Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableGold - Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedGold, 0);
            if (goldTween != null)
            {
                goldTween.GetComponentsInChildren<UILabel>(true)[0].text = totalGold.ToString();
            }
            if (_prevGold != totalGold)
            {
                _prevGold = totalGold;
                this.UpdateGoldUI(_prevGold);
            }

            int totalNectar = Mathf.Max(Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableNectar - Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedNectar, 0);
            if (nectarTween != null)
            {
                nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = totalNectar.ToString();
            }
            if (_prevNectar != totalNectar)
            {
                _prevNectar = totalNectar;
                this.UpdateNectarUI(_prevNectar);
            }

            int totalAether = Mathf.Max(Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderableAether - Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedAether, 0);
            if (aetherTween != null)
            {
                aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = totalAether.ToString();
            }
            if (_prevAether != totalAether)
            {
                _prevAether = totalAether;
                this.UpdateAetherUI(_prevAether);
            }
        }
    }
}
