/*
 * Runs the HUD for a replayed guild attack. It binds the back action to leaving the replay, shows
 * the time left and, in REPLAY mode, keeps that label ticking with a coroutine. Init runs from
 * Start and again on each later re-enable.
 */
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.Manager;
using System.Collections;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class ReplayGuildAttackHud : Hud
    {
        public GameObject returnButton;
        public UILabel destroyedRateLabel;
        public UISlider destroyedRateBar;
        public UILabel remainTimeLabel;
        public UILabel remainTimeStateLabel;
        public GameObject everyPlayHud;

        private UIPanel[] _uiPanels = null;
        private bool hideHud = false;
        /// <summary>
        /// Unity calls OnEnable before Start on first activation; this flag stops that first
        /// OnEnable from running Init ahead of Start.
        /// </summary>
        private bool _isStarted = false;

        private void OnEnable()
        {
            if (_isStarted)
            {
                this.Init();
            }
        }

        private void Start()
        {
            this.Init();
            this._isStarted = true;
        }

        private void Update()
        {
        }

        public void Init()
        {
            RenriVo.Controller.Main.instance.backButtonAction = OnClickReturnButton;
            // The remaining time is multiplied by 1000 and truncated to int before formatting, so
            // 12.5 becomes 12500.
            remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString((int)(1000 * Main.instance.currentReplayController.replayRemainedTime), false);

            if (Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                StartCoroutine(ShowRemainReplayTime());
            }

            if (everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
            {
                everyPlayHud.SetActive(true);
            }
        }

        [SkipRename]
        void OnClickReturnButton()
        {
            Main.instance.currentReplayController.Exit();
        }

        /// <summary>
        /// Polls every frame and rewrites the label only when the value changes. The loop ends once
        /// the time is zero or less, and never runs if it already is. oldRemainedTime starts at 0,
        /// so the first positive value always redraws.
        /// </summary>
        IEnumerator ShowRemainReplayTime()
        {
            float oldRemainedTime = 0f;
            float currentRemainedTime = Main.instance.currentReplayController.replayRemainedTime;
            while (currentRemainedTime > 0f)
            {
                currentRemainedTime = Main.instance.currentReplayController.replayRemainedTime;
                if (currentRemainedTime != oldRemainedTime)
                {
                    oldRemainedTime = currentRemainedTime;
                    remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString((int)(1000 * currentRemainedTime), false);
                }
                yield return null;
            }
        }
    }
}
