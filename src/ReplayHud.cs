/*
 * HUD shown during a replay. Init runs on Start and on every later enable; it routes the back
 * button to exiting the replay and shows the remaining time. In REPLAY mode it also launches a
 * per-frame refresh of that time.
 */
using UnityEngine;
using System.Collections;

public class ReplayHud : Hud
{
    public GameObject returnButton;
    public UILabel destroyedRateLabel;
    public UISlider destroyedRateBar;
    public UILabel remainTimeLabel;
    public UILabel remainTimeStateLabel;
    public GameObject everyPlayHud;

    private UIPanel[] _uiPanels;
    bool hideHud = false;

    bool _isStarted = false;

    private void OnEnable()
    {
        if (_isStarted == true)
        {
            Init();
        }
    }

    private void Start()
    {
        Init();

        _isStarted = true;
    }

    private void Update()
    {
    }

    public void Init()
    {
        Main.instance.backButtonAction = OnClickReturnButton;

        // Remaining seconds are scaled to whole milliseconds, e.g. 3.25 → 3250, before formatting.
        remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString((int)(1000.0f * Main.instance.currentReplayController.replayRemainedTime));

        if (Main.GameModeType.REPLAY == Main.instance.gameMode)
            StartCoroutine(ShowRemainReplayTime());

        // The recording overlay is enabled only when recording mode is on; nothing here hides it
        // again.
        if (null != everyPlayHud && EveryPlayManager.instance.IsRecordingModeEnabled())
            everyPlayHud.SetActive(true);
    }

    private void OnClickReturnButton()
    {
        Main.instance.currentReplayController.Exit();
    }

    /// <summary>
    /// Refreshes the label once per frame while time remains, skipping frames where the value is
    /// unchanged. The loop exits on the first read of zero or less.
    /// </summary>
    private IEnumerator ShowRemainReplayTime()
    {
        float oldRemainedTime = 0f;

        float currentRemainedTime = Main.instance.currentReplayController.replayRemainedTime;
        while (currentRemainedTime > 0f)
        {
            currentRemainedTime = Main.instance.currentReplayController.replayRemainedTime;
            if (currentRemainedTime != oldRemainedTime)
            {
                oldRemainedTime = currentRemainedTime;
                remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString((int)(1000.0f * currentRemainedTime));
            }

            yield return null;
        }
    }
}
