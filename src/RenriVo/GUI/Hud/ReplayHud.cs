/*
 * Runs the replay HUD. Init binds the back action to exiting the replay and shows the remaining
 * time. In REPLAY mode it starts a coroutine that keeps the label current, and it shows the
 * recording overlay when recording mode is on. Start runs Init first, and later re-enables run it
 * again.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using System;
using System.Collections;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class ReplayHud : Hud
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
        /// Unity calls OnEnable before Start on first activation; this flag keeps that first
        /// OnEnable from running Init, so Init runs once at startup and again on each re-enable.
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
            // The remaining time is scaled by 1000 and truncated to int before formatting, so 12.5
            // becomes 12500.
            remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString((int)(1000 * Main.instance.currentReplayController.replayRemainedTime), false);

            if (Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                StartCoroutine(ShowRemainReplayTime());
            }

            // The overlay is only turned on here, never off.
            if (everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
            {
                everyPlayHud.SetActive(true);
            }
        }

        /// <summary>
        /// Sets the timer speed and global audio volume back to 1; the argument is not read.
        /// </summary>
        void SetNormalTimeScale(System.Object arg)
        {
            TimerManager.instance.speed = 1f;
            AudioController.SetGlobalVolume(1f);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickReturnButton()
        {
            Main.instance.currentReplayController.Exit();
        }

        /// <summary>
        /// Polls every frame and updates the label only on change, stopping once the remaining time
        /// is zero or less. oldRemainedTime starts at 0, so the first positive reading always
        /// redraws.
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
