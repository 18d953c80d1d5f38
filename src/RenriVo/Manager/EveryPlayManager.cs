/*
 * Wraps the Everyplay screen-recording plugin behind one scene-wide instance that UI code reaches
 * through the static instance property. Awake subscribes to the plugin's events and initializes it
 * only when a PlayerPrefs flag allows it, and the private _isSupported flag then gates every call
 * into the plugin. While a recording runs, Update compares its elapsed server time against
 * configured limits, shows a warning once, and forces a stop past the maximum. The event handlers
 * keep the recording, sharing and hide-UI flags in step with the plugin, and the hide and stop
 * button flags set by callers decide what happens when recording stops and when the share modal
 * closes.
 */
using UnityEngine;

namespace RenriVo.Manager
{
    public class EveryPlayManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake and cleared in OnDestroy, so it is null before the component wakes and
        /// after it is destroyed.
        /// </summary>
        private static EveryPlayManager _instance;
        /// <summary>
        /// Server timestamp taken when recording starts, or -1 when none is timed. Both time checks
        /// return false on -1, and it returns to -1 on stop or once the maximum time is reached.
        /// </summary>
        private long _recordingStartTime = -1;

        private bool _recordingModeEnabled;
        /// <summary>
        /// Becomes true only when the share modal closes after the stop button was used. It is
        /// cleared when a new recording starts or an upload begins.
        /// </summary>
        private bool _isShareAvailableNow;
        private bool _faceCamPermissionGranted;
        private bool _allowHideUI;
        private bool _userClickedHideButton;
        private bool _isHideRecordingTab;
        private bool _isStopRecordingClicked;
        /// <summary>
        /// Makes the warning fire once per recording; RecordingStartedDelegate resets it.
        /// </summary>
        private bool _isAlreadyShowWarnMessage;

        private bool _isRecording;
        /// <summary>
        /// True only when the setup branch of Awake has run; otherwise every wrapper skips the
        /// plugin and returns false or does nothing.
        /// </summary>
        private bool _isSupported;

        public static EveryPlayManager instance { get { return _instance; } }

        public bool allowHideUI { get { return _allowHideUI; } set { _allowHideUI = value; } }
        public bool userClickedHideButton { get { return _userClickedHideButton; } set { _userClickedHideButton = value; } }
        public bool isHideRecordingTab { get { return _isHideRecordingTab; } set { _isHideRecordingTab = value; } }
        public bool isStopRecordingClicked { get { return _isStopRecordingClicked; } set { _isStopRecordingClicked = value; } }
        // ----------------------------------------- //
        //              Unity Function
        // ----------------------------------------- //
        void Awake()
        {
            _instance = this;

            // A key that was never stored reads as 1, so setup runs on first launch.
            int show = PlayerPrefs.GetInt("CAN_USE_EVERYPLAY", 1); // 기본값이 한번도 초기화 되지 않았다면 1(초기화된 상태)

            if (show == 1)
            {
                // The flag is stored as 0 before initializing and back as 1 after it. If the
                // process ends somewhere in between, the saved 0 makes later launches skip this
                // whole branch, and _isSupported stays false.
                PlayerPrefs.SetInt("CAN_USE_EVERYPLAY", 0);
                PlayerPrefs.Save();

                _isHideRecordingTab = false;
                _recordingModeEnabled = false;
                userClickedHideButton = false;
                _isAlreadyShowWarnMessage = false;
                _allowHideUI = false;
                _isRecording = false;
                _recordingStartTime = -1;

                // Handlers are attached before Initialize so events raised from then on reach
                // them; OnDestroy removes the same set.
                Everyplay.RecordingStarted += RecordingStartedDelegate;
                Everyplay.RecordingStopped += RecordingStoppedDelegate;
                Everyplay.FaceCamSessionStarted += FaceCamSessionStartedDelegate;
                Everyplay.FaceCamSessionStopped += FaceCamSessionStoppedDelegate;
                Everyplay.WasClosed += WasClosedDelegate;
                Everyplay.FaceCamRecordingPermission += FaceCamRecordingPermissionDelegate;
                Everyplay.UploadDidStart += UploadDidStartDelegate;
                Everyplay.UploadDidComplete += UploadDidCompleteDelegate;

                Everyplay.Initialize();

                _isSupported = true;

                PlayerPrefs.SetInt("CAN_USE_EVERYPLAY", 1);
                PlayerPrefs.Save();

                Everyplay.FaceCamSetPreviewScaleRetina(true);
                Everyplay.SetDisableSingleCoreDevices(true);
            }
        }

        void Update()
        {
            if (_isSupported)
            {
                if (IsRecording())
                {
                    // The warning check runs before the forced-stop check, so one frame can show
                    // both messages if both limits have already passed.
                    if (IsShowWarnMessage())
                    {
                        GUI.NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_RecordingWarnMessage), GetRecordingWarningTimeString(), GetRecordingForceStopTimeString()), 5f);
                    }

                    if (IsOverMaxRecordingTime())
                    {
                        GUI.NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_RecordingForceStopMessage), GetRecordingForceStopTimeString()), 5f);
                        // This only asks the plugin to stop. _isRecording clears later in
                        // RecordingStoppedDelegate, but the start time is already -1, so neither
                        // check fires again in the meantime.
                        StopRecording();
                    }
                }
            }
        }

        void OnDestroy()
        {
            if (_isSupported)
            {
                if (FaceCamIsSessionRunning())
                {
                    FaceCamStopSession();
                }

                Everyplay.RecordingStarted -= RecordingStartedDelegate;
                Everyplay.RecordingStopped -= RecordingStoppedDelegate;
                Everyplay.FaceCamSessionStarted -= FaceCamSessionStartedDelegate;
                Everyplay.FaceCamSessionStopped -= FaceCamSessionStoppedDelegate;
                Everyplay.WasClosed -= WasClosedDelegate;
                Everyplay.FaceCamRecordingPermission -= FaceCamRecordingPermissionDelegate;
                Everyplay.UploadDidStart -= UploadDidStartDelegate;
                Everyplay.UploadDidComplete -= UploadDidCompleteDelegate;
            }
            // Cleared whether or not the plugin was set up.
            _instance = null;
        }

        // ----------------------------------------- //
        //              Public Function
        // ----------------------------------------- //
        public void StartRecording()
        {
            if (_isSupported)
            {
                Everyplay.StartRecording();
            }
        }

        public void StopRecording()
        {
            if (_isSupported)
            {
                Everyplay.StopRecording();
            }
        }

        public bool IsRecording()
        {
            return _isRecording;
        }

        /// <summary>
        /// Requires both local setup and the plugin's own support check.
        /// </summary>
        public bool IsSupported()
        {
            if (_isSupported)
            {
                return Everyplay.IsSupported();
            }
            else
            {
                return false;
            }
        }

        public bool IsRecordingSupported()
        {
            if (_isSupported)
            {
                return Everyplay.IsRecordingSupported();
            }
            else
            {
                return false;
            }
        }

        public bool IsPaused()
        {
            if (_isSupported)
            {
                return Everyplay.IsPaused();
            }
            else
            {
                return false;
            }
        }

        public void PlayLastRecording()
        {
            if (_isSupported)
            {
                Everyplay.PlayLastRecording();
            }
        }

        public void ShowSharingModal()
        {
            if (_isSupported)
            {
                // Metadata is attached just before the modal opens, reading the local player's
                // level, nickname and trophy from the main controller, which must already hold
                // player data.
                Everyplay.SetMetadata("level", Controller.Main.instance.myPlayerDataManager.playerData.basicData.level);
                Everyplay.SetMetadata("nickname", Controller.Main.instance.myPlayerDataManager.playerData.basicData.nickname);
                Everyplay.SetMetadata("trophy", Controller.Main.instance.myPlayerDataManager.playerData.basicData.trophy);
                Everyplay.ShowSharingModal();
            }
        }

        public void FaceCamStartSession()
        {
        }

        public void FaceCamStopSession()
        {
        }

        public bool FaceCamIsSessionRunning()
        {
            return false;
        }

        private bool IsEditorMode()
        {
            // True when the configured market type is EDITOR.
            if (RenriVo.AssistantSystem.J.JWWW.instance.myIni.marketType == RenriVo.AssistantSystem.J.JWWW.MyIni.MarketType.EDITOR)
            {
                return true;
            }
            return false;
        }

        public void SetRecordingMode(bool enabled)
        {
            _recordingModeEnabled = enabled;
            // Hiding the recording tab always mirrors the opposite of the mode flag.
            _isHideRecordingTab = !enabled;
        }

        public bool IsRecordingModeEnabled()
        {
            return _recordingModeEnabled;
        }

        public bool IsShareAvailable()
        {
            return _isShareAvailableNow;
        }

        /// <summary>
        /// Returns true once per recording, when elapsed seconds exceed the configured stop time.
        /// The duration since the start timestamp is divided by 1000, so it is treated as
        /// milliseconds while the limit is in seconds. For example, a duration of 125000 gives 125,
        /// and with a limit of 120 the method returns true and sets the start time to -1. A zero or
        /// negative duration returns false.
        /// </summary>
        public bool IsOverMaxRecordingTime()
        {
            if (_recordingStartTime == -1)
            {
                return false;
            }

            long time = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(_recordingStartTime);
            if (time > 0)
            {
                time /= 1000;
            }
            else
            {
                return false;
            }

            if (time > Base.ConfigDataTable.instance.everyplayRecordingStopTime)
            {
                _recordingStartTime = -1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same elapsed-seconds calculation against the warning time, and sets
        /// _isAlreadyShowWarnMessage so later frames return false until the next recording starts.
        /// </summary>
        public bool IsShowWarnMessage()
        {
            if (_recordingStartTime == -1)
            {
                return false;
            }

            if (_isAlreadyShowWarnMessage)
            {
                return false;
            }

            long time = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(_recordingStartTime);
            if (time > 0)
            {
                time /= 1000;
            }
            else
            {
                return false;
            }

            if (time > Base.ConfigDataTable.instance.everyplayRecordingWarningTime)
            {
                _isAlreadyShowWarnMessage = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Formats the warning time with the largest unit that fits: 3600 or more uses the hour
        /// template with the value divided by 3600, so 7200 gives 2. 60 or more uses the minute
        /// template, and any positive value uses the second template. Zero or a negative value
        /// leaves the literal "null".
        /// </summary>
        public string GetRecordingWarningTimeString()
        {
            string strTime = "null";
            if (Base.ConfigDataTable.instance.everyplayRecordingWarningTime >= 3600)
            {
                strTime = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Hour), Base.ConfigDataTable.instance.everyplayRecordingWarningTime / 3600);
            }
            else if (Base.ConfigDataTable.instance.everyplayRecordingWarningTime >= 60)
            {
                strTime = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Minute), Base.ConfigDataTable.instance.everyplayRecordingWarningTime / 60);
            }
            else if (Base.ConfigDataTable.instance.everyplayRecordingWarningTime > 0)
            {
                strTime = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Second), Base.ConfigDataTable.instance.everyplayRecordingWarningTime);
            }
            return strTime;
        }

        /// <summary>
        /// Same unit choice for the stop time; its result fills both the warning and the
        /// forced-stop messages in Update.
        /// </summary>
        public string GetRecordingForceStopTimeString()
        {
            string strTime = "null";

            if (Base.ConfigDataTable.instance.everyplayRecordingStopTime >= 3600)
            {
                strTime = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Hour), Base.ConfigDataTable.instance.everyplayRecordingStopTime / 3600);
            }
            else if (Base.ConfigDataTable.instance.everyplayRecordingStopTime >= 60)
            {
                strTime = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Minute), Base.ConfigDataTable.instance.everyplayRecordingStopTime / 60);
            }
            else if (Base.ConfigDataTable.instance.everyplayRecordingStopTime > 0)
            {
                strTime = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Second), Base.ConfigDataTable.instance.everyplayRecordingStopTime);
            }
            return strTime;
        }
        // ----------------------------------------- //
        //              EveryplayDelegate
        // ----------------------------------------- //
        public void RecordingStartedDelegate()
        {
            _isShareAvailableNow = false;
            // Starts the clock for both time checks from the server's current timestamp, so
            // elapsed time is measured on the server clock.
            _recordingStartTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            _isAlreadyShowWarnMessage = false;
            _isRecording = true;
        }

        public void RecordingStoppedDelegate()
        {
            // recording 중지 shared에서 sharing modal 표시
            if (_isStopRecordingClicked || userClickedHideButton)
            {
                ShowSharingModal();
                FiveRocksManager.instance.TrackEveryplayStopRecording();
            }
            _isRecording = false;
            _recordingStartTime = -1;
        }

        public void FaceCamSessionStartedDelegate()
        {
        }

        public void FaceCamSessionStoppedDelegate()
        {
        }

        /// <summary>
        /// Runs when the plugin's modal closes. The hide button takes priority: it only allows the
        /// UI to hide. The stop button instead disallows hiding and marks sharing as available. If
        /// neither flag is set, nothing changes.
        /// </summary>
        public void WasClosedDelegate()
        {
            // shared에서 닫기 누름 Modal 닫힘
            if (userClickedHideButton) // 끄기 버튼을 누른 경우..
            {
                _allowHideUI = true;
            }
            else if (isStopRecordingClicked) // 끝내기 버튼을 누른 경우..
            {
                _allowHideUI = false;
                _isShareAvailableNow = true;
            }
        }

        /// <summary>
        /// The permission result is stored. Denial shows a localized system message for 5 seconds.
        /// </summary>
        public void FaceCamRecordingPermissionDelegate(bool granted)
        {
            _faceCamPermissionGranted = granted;

            if (_faceCamPermissionGranted)
            {
                FaceCamStartSession();
            }
            else
            {
                GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_FaceCamNeed), 5.0f);
            }
        }

        public void UploadDidStartDelegate(int videoId)
        {
            // An upload in progress makes sharing unavailable until another close after stopping
            // sets it again.
            _isShareAvailableNow = false;
        }

        public void UploadDidCompleteDelegate(int videoId)
        {
            FiveRocksManager.instance.TrackEveryplayUploadComplete();
        }
    }
}
