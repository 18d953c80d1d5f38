/*
 * Shows the attacker's side of a replayed battle: name, level, guild and trophies, plus loot
 * taken, destruction percentage and stars earned. All of it is read from the replay controller
 * rather than the local player. Update replaces the inherited per-frame logic, so no capacity, bar
 * or gem handling runs. It polls the defender's battle data and calls the amount tweens, the
 * destruction update and the star update only on change. InitUI zeroes the shown loot, forces a
 * destruction redraw and hides all stars.
 */
using Player.Component.Effect;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class ReplayModeAttackUserInfoUI : PlayerInfoUI
    {
        public UILabel attackUserGuildNameLabel;
        public UITexture attackUserGuildImage;
        public UILabel attackUserTrophyLabel;
        public UILabel destoyedRateLabel;
        public UILabel destoyedRateTitleLabel;
        public UISlider destroyedRateBar;
        public GameObject[] starUI;

        /// <summary>
        /// The destruction percentage last drawn; InitUI sets it to -1 to force the next redraw.
        /// </summary>
        private float _prevDestroyedRate = 0f;
        /// <summary>
        /// The star count last drawn. Starting at 0, stars appear only once starsFromBattle differs
        /// from 0.
        /// </summary>
        private int _prevStarts = 0;

        protected override void Update()
        {
            // Plundered totals are clamped at 0, so a negative value shows as 0.
            int totalGold = Mathf.Max(0, Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedGold);
            if (_prevGold != totalGold)
            {
                _prevGold = totalGold;
                this.UpdateGoldUI(_prevGold);
            }

            int totalNectar = Mathf.Max(0, Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedNectar);
            if (_prevNectar != totalNectar)
            {
                _prevNectar = totalNectar;
                this.UpdateNectarUI(_prevNectar);
            }

            int totalAether = Mathf.Max(0, Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.totalPlunderedAether);
            if (_prevAether != totalAether)
            {
                _prevAether = totalAether;
                this.UpdateAetherUI(_prevAether);
            }

            // Destruction and stars are read straight from the defender's battle data each frame;
            // the widgets change only when the value differs.
            if (_prevDestroyedRate != Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate)
            {
                _prevDestroyedRate = Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate;
                this.UpdateDestroyedRateUI(_prevDestroyedRate);
            }

            if (_prevStarts != Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.starsFromBattle)
            {
                _prevStarts = Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.starsFromBattle;
                this.UpdateStarUI(_prevStarts);
            }
        }

        /// <summary>
        /// After base.OnEnable, the attacker's profile is filled from the replay controller each
        /// time the object is enabled.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            playerId.text = string.Format("{0}", Controller.Main.instance.currentReplayController.attackerPlayerUserInfo.nickName);

            playerLevel.text = Controller.Main.instance.currentReplayController.attackerPlayerUserInfo.level.ToString();

            // A guildUid above 0 means the attacker has a guild; otherwise SetNoGuildUserInfo
            // fills both the image and the name label.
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
        /// The base InitUI is not called, so the local player's resources are never drawn here.
        /// </summary>
        protected override void InitUI()
        {
            // -1 makes the check below redraw the bar and label unless the rate is exactly -1.
            _prevDestroyedRate = -1f;
            _prevStarts = 0;

            if (_prevDestroyedRate != Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate)
            {
                _prevDestroyedRate = Controller.Main.instance.currentReplayController.defenderPlayerData.bgData.destroyedRate;
                this.UpdateDestroyedRateUI(_prevDestroyedRate);
            }

            // Loot starts at 0 on screen. The label under each tween is set to "0" directly, and
            // the tween is moved to 0 only if a different amount was last shown.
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

            int totalAether = 0;
            if (aetherTween != null)
            {
                aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = totalAether.ToString();
            }
            if (_prevAether != totalAether)
            {
                _prevAether = totalAether;
                this.UpdateAetherUI(_prevAether);
            }

            // Hides every star; Update turns them on again as starsFromBattle rises.
            InitStarUI();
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

        /// <summary>
        /// Turns on the first gainedStarCount entries and never turns any off, so stars accumulate
        /// until InitStarUI hides them. The count must not exceed starUI.Length.
        /// </summary>
        public void UpdateStarUI(int gainedStarCount)
        {
            if (starUI == null || starUI.Length == 0)
            {
                return;
            }

            for (int i = 0; i < gainedStarCount; i++)
            {
                if (!starUI[i].activeSelf)
                {
                    starUI[i].SetActive(true);
                }
            }
        }

        protected void InitStarUI()
        {
            if (starUI == null || starUI.Length == 0)
            {
                return;
            }

            for (int i = 0; i < starUI.Length; i++)
            {
                starUI[i].SetActive(false);
            }
        }
    }
}
