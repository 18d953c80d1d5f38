/*
 * Shows the defending player's identity and the resources still left to plunder from their guild
 * while a replay plays. OnEnable fills the name, level, guild and trophy labels once from the
 * replay controller's defender user info. InitUI seeds each resource display with the full
 * plunderable amount. Update then shows plunderable minus plundered every frame. The cached
 * _prevGold, _prevNectar and _prevAether values make sure the base class's Update…UI methods only
 * run when a number actually changes.
 */
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class ReplayModeGuildDefenceUserInfoUI : PlayerInfoUI
    {
        public UILabel defenceUserGuildNameLabel;
        public UITexture defenceUserGuildImage;
        public UILabel defenceUserTrophyLabel;

        /// <summary>
        /// Runs every frame and reads the defender's guild data from the current replay controller.
        /// It never reads its own cached labels, so the display always follows the controller's
        /// latest totals.
        /// </summary>
        protected override void Update()
        {
            Player.PlayerData playerData = Controller.Main.instance.currentReplayController.defenderPlayerData;
            Player.Guild.GuildData guildData = playerData.guildData;

            // The remaining amount is the plunderable total minus what has been plundered, floored
            // at zero. For example, 5000 plunderable and 1200 plundered shows 3800. 5000 and 6000
            // would give -1000, which is shown as 0.
            int currentGold = guildData.guildWarTotalPlunderableGold - guildData.guildWarTotalPlunderedGold;
            currentGold = Mathf.Max(0, currentGold);
            // Comparing against the cached value skips the UI update on frames where nothing
            // changed. The cache is also what InitUI writes, so the first Update after InitUI only
            // fires if plundering has already begun.
            if (_prevGold != currentGold)
            {
                _prevGold = currentGold;
                UpdateGoldUI(_prevGold);
            }

            int currentNectar = guildData.guildWarTotalPlunderableNectar - guildData.guildWarTotalPlunderedNectar;
            currentNectar = Mathf.Max(0, currentNectar);
            if (_prevNectar != currentNectar)
            {
                _prevNectar = currentNectar;
                UpdateNectarUI(_prevNectar);
            }

            int currentAether = guildData.guildWarTotalPlunderableAether - guildData.guildWarTotalPlunderedAether;
            currentAether = Mathf.Max(0, currentAether);
            if (_prevAether != currentAether)
            {
                _prevAether = currentAether;
                UpdateAetherUI(_prevAether);
            }
        }

        protected override void OnEnable ()
        {
            // The base setup runs before the defender-specific labels below overwrite its fields.
            base.OnEnable ();

            playerId.text = string.Format("{0}", Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.nickName);
            playerLevel.text = Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.level.ToString();
            // A guildUid above zero counts as being in a guild. Any other value falls through to
            // the helper that fills both the image and the name label for a guildless user.
            if (Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.guildUid > 0)
            {
                defenceUserGuildNameLabel.text = Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.guildName;

                // The defender's guild symbol is drawn through the local player's basicData
                // helper, not through anything on the replay controller.
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(
                    defenceUserGuildImage,
                    Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.guildSymbol);
            }
            else
            {
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(defenceUserGuildImage, defenceUserGuildNameLabel);
            }

            // The trophy label is optional on this prefab, so it is only written when assigned.
            if (defenceUserTrophyLabel != null)
            {
                defenceUserTrophyLabel.text = Controller.Main.instance.currentReplayController.defenderPlayerUserInfo.trophy.ToString();
            }
        }

        /// <summary>
        /// Seeds each resource display with the full plunderable total, without subtracting
        /// anything already plundered.
        /// </summary>
        protected override void InitUI()
        {
            int currentGold = Controller.Main.instance.currentReplayController.defenderPlayerData.guildData.guildWarTotalPlunderableGold;
            if (goldTween != null)
            {
                // The first UILabel under the tween object, inactive ones included, gets the
                // number directly. This shows the value even if the change check below finds it
                // equal to the cache and skips the update.
                goldTween.GetComponentsInChildren<UILabel>(true)[0].text = currentGold.ToString();
            }
            if (_prevGold != currentGold)
            {
                _prevGold = currentGold;
                UpdateGoldUI(_prevGold);
            }

            int currentNectar = Controller.Main.instance.currentReplayController.defenderPlayerData.guildData.guildWarTotalPlunderableNectar;
            if (nectarTween != null)
            {
                nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = currentNectar.ToString();
            }
            if (_prevNectar != currentNectar)
            {
                _prevNectar = currentNectar;
                UpdateNectarUI(_prevNectar);
            }

            int currentAether = Controller.Main.instance.currentReplayController.defenderPlayerData.guildData.guildWarTotalPlunderableAether;
            if (aetherTween != null)
            {
                aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = currentAether.ToString();
            }
            if (_prevAether != currentAether)
            {
                _prevAether = currentAether;
                UpdateAetherUI(_prevAether);
            }
        }
    }
}
