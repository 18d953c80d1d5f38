/*
 * Wraps the Everyplay recording plugin in a scene singleton that the rest of the game reaches
 * through the static instance. Awake resets the flags and subscribes to Everyplay's events, and
 * OnDestroy removes those subscriptions. The started and stopped events bracket a recording
 * timestamp taken from the server clock. Update reads that timestamp each frame to show a one-time
 * warning and then force the recording to stop once configured limits pass. UI code sets the stop
 * and hide flags that decide whether the sharing modal opens and how closing the Everyplay view
 * changes the hide and share state.
 */
using UnityEngine;

public class EveryPlayManager : MonoBehaviour {
	
	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy, so it is null before the first Awake and after
	/// destruction.
	/// </summary>
	private static EveryPlayManager _instance;
	
	public static EveryPlayManager instance
	{
		get {
			return _instance;
		}
	}
	
	private bool _recordingModeEnabled;
	
	private bool _isShareAvailableNow;
	
	private bool _faceCamPermissionGranted;
	
	private bool _allowHideUI;
	
	public bool allowHideUI
	{
		get {
			return _allowHideUI;
		}
		set {
			_allowHideUI = value;
		}
	}
	
	private bool _userClickedHideButton;
	
	public bool userClickedHideButton
	{
		get {
			return _userClickedHideButton;
		}
		set {
			_userClickedHideButton = value;
		}
	}
	
	private bool _isHideRecordingTab;
	
	public bool isHideRecordingTab
	{
		get {
			return _isHideRecordingTab;
		}
		set {
			_isHideRecordingTab = value;
		}
	}
	
	private bool _isStopRecordingClicked;
	
	public bool isStopRecordingClicked
	{
		get {
			return _isStopRecordingClicked;
		}
		set {
			_isStopRecordingClicked = value;
		}
	}
	
	/// <summary>
	/// Holds -1 while no recording is being timed; the started event sets it, and both the stopped
	/// event and the force-stop check reset it.
	/// </summary>
	private long _recordingStartTime = -1;
	
	/// <summary>
	/// Lets the time warning fire once per recording; the started event clears it again.
	/// </summary>
	private bool _isAlreadyShowWarnMessage;
	
	void Awake()
	{
		_instance = this;
		
		_isHideRecordingTab = false;
		
		_recordingModeEnabled = false;
		
		userClickedHideButton = false;
		
		_isAlreadyShowWarnMessage = false;
		
		_allowHideUI = false;
		
		_recordingStartTime = -1;

		// Each subscription here is paired with a removal in OnDestroy, because these events keep
		// a reference to this component until the handler is removed.
		Everyplay.RecordingStarted += RecordingStartedDelegate;
		Everyplay.RecordingStopped += RecordingStoppedDelegate;
		Everyplay.FaceCamSessionStarted += FaceCamSessionStartedDelegate;
		Everyplay.FaceCamSessionStopped += FaceCamSessionStoppedDelegate;
		Everyplay.WasClosed += WasClosedDelegate;
		Everyplay.FaceCamRecordingPermission += FaceCamRecordingPermissionDelegate;
		Everyplay.UploadDidStart += UploadDidStartDelegate;
		Everyplay.UploadDidComplete += UploadDidCompleteDelegate;

		Everyplay.FaceCamSetPreviewScaleRetina(true);
		Everyplay.SetDisableSingleCoreDevices(true);
	}
	
	void Update() {
		// The warning check runs before the force-stop check, so if both limits are crossed in the
		// same frame the warning message shows before the stop message.
		if(IsRecording() == true) {
			if(IsShowWarnMessage() == true) {			
				NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_RecordingWarnMessage), instance.GetRecordingWarningTimeString(), instance.GetRecordingForceStopTimeString()), 5f);			
			}
			
			if(IsOverMaxRecordingTime() == true) {
				NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_RecordingForceStopMessage), instance.GetRecordingForceStopTimeString()), 5f);
				// IsOverMaxRecordingTime has already reset the start time to -1, so later frames
				// will not request another stop while the plugin still reports recording.
				StopRecording();
			}
		}		
	}
	
	void OnDestroy()
	{
		// The face cam session is stopped before the handlers are removed.
		if(FaceCamIsSessionRunning() == true) {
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
		
		_instance = null;
	}
	
	public void StartRecording() {
		Everyplay.StartRecording();
	}
	
	public void StopRecording() {
		Everyplay.StopRecording();
	}
	
	public bool IsRecording() {
		return Everyplay.IsRecording();
	}
	
	public bool IsSupported() {
		return Everyplay.IsSupported();
	}
	
	public bool IsRecordingSupported() {
		return Everyplay.IsRecordingSupported();
	}	
	
	public bool IsPaused() {
		return Everyplay.IsPaused();
	}	
	
	public void PlayLastRecording() {
		Everyplay.PlayLastRecording();
	}
	
	public void ShowSharingModal() {
		// Set video meta data
		Everyplay.SetMetadata ("level", Main.instance.myPlayerDataManager.playerData.basicData.level);
		Everyplay.SetMetadata ("nickname", Main.instance.myPlayerDataManager.playerData.basicData.nickname);
		Everyplay.SetMetadata ("trophy", Main.instance.myPlayerDataManager.playerData.basicData.trophy);
		
		Everyplay.ShowSharingModal();
	}
	
	public void FaceCamStartSession() {
	}
	
	public void FaceCamStopSession() {
	}
	
	public bool FaceCamIsSessionRunning() {
		return false;
	}
	
	private bool IsEditorMode()
	{
		if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR) {
			return true;
		}
		
		return false;
	}
	
	public void SetRecordingMode(bool enabled)
	{
		// The hide-tab flag is always the opposite of recording mode after this call.
		_recordingModeEnabled = enabled;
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
	/// Converts elapsed server time to seconds by dividing by 1000. For example, a start at
	/// 1,000,000 and a duration of 121,500 gives 121 seconds, which exceeds a limit of 120, so it
	/// returns true and clears the start time so the stop fires once. A zero or negative duration
	/// returns false.
	/// </summary>
	public bool IsOverMaxRecordingTime()
	{
		if(_recordingStartTime == -1) {
			return false;
		}
		
		long duration = JWWW.instance.serverTimestamp.GetDuration (_recordingStartTime);
		
		if(duration > 0) {
			duration = duration / 1000;
		} else {
			return false;
		}
		
		if(duration > ConfigDataTable.instance.everyplayRecordingStopTime) {
			_recordingStartTime = -1;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Uses the same seconds calculation as the force-stop check but latches the warning flag
	/// instead of clearing the start time, so force-stop timing continues after the warning.
	/// </summary>
	public bool IsShowWarnMessage()
	{
		if(_recordingStartTime == -1 || _isAlreadyShowWarnMessage == true) {
			return false;
		}
		
		long duration = JWWW.instance.serverTimestamp.GetDuration (_recordingStartTime);
		
		if(duration > 0) {
			duration = duration / 1000;
		} else {
			return false;
		}
		
		if(duration > ConfigDataTable.instance.everyplayRecordingWarningTime) {
			_isAlreadyShowWarnMessage = true;
			return true;
		}		
		
		return false;
	}
	
	/// <summary>
	/// Chooses the largest unit that fits and truncates with integer division. For example, 150
	/// gives 2 minutes and 5400 gives 1 hour. A limit of zero or below keeps the default text.
	/// </summary>
	public string GetRecordingWarningTimeString()
	{
		string warnString = "null";
		
		if(ConfigDataTable.instance.everyplayRecordingWarningTime >= 3600) {
			warnString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Hour), ConfigDataTable.instance.everyplayRecordingWarningTime / 3600);
		} else if(ConfigDataTable.instance.everyplayRecordingWarningTime >= 60) {
			warnString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Minute), ConfigDataTable.instance.everyplayRecordingWarningTime / 60);
		} else if(ConfigDataTable.instance.everyplayRecordingWarningTime > 0) {
			warnString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Second), ConfigDataTable.instance.everyplayRecordingWarningTime);
		}
		
		return warnString;
	}
	
	/// <summary>
	/// Uses the same unit selection as the warning string but applies it to the force-stop limit.
	/// </summary>
	public string GetRecordingForceStopTimeString()
	{
		string warnString = "null";
		
		if(ConfigDataTable.instance.everyplayRecordingStopTime >= 3600) {
			warnString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Hour), ConfigDataTable.instance.everyplayRecordingStopTime / 3600);
		} else if(ConfigDataTable.instance.everyplayRecordingStopTime >= 60) {
			warnString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Minute), ConfigDataTable.instance.everyplayRecordingStopTime / 60);
		} else if(ConfigDataTable.instance.everyplayRecordingStopTime > 0) {
			warnString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudTime_Second), ConfigDataTable.instance.everyplayRecordingStopTime);
		}
		
		return warnString;
	}
	
	public void RecordingStartedDelegate()
	{
		// Sharing is blocked while a new recording runs, and the warning is re-armed for that
		// recording.
		_isShareAvailableNow = false;
		
		_recordingStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		
		_isAlreadyShowWarnMessage = false;
	}
	
	// Event handlers
	public void RecordingStoppedDelegate()
	{		
		// The modal and tracking run only when the user stopped the recording or pressed hide. A
		// force stop from Update with neither flag set skips them, and the start time is cleared
		// in both cases.
		if(_isStopRecordingClicked == true || userClickedHideButton == true) {
			ShowSharingModal();
			FiveRocksManager.instance.TrackEveryplayStopRecording();
		}
		
		_recordingStartTime = -1;
	}

	public void FaceCamSessionStartedDelegate()
	{
	}

	public void FaceCamSessionStoppedDelegate()
	{
	}
	
	public void WasClosedDelegate()
	{
		// The hide-button path takes precedence; sharing becomes available only when the view
		// closes after the stop button.
		if(userClickedHideButton == true) {
			_allowHideUI = true;
		} else if(isStopRecordingClicked == true) {
			_allowHideUI = false;
			_isShareAvailableNow = true;
		}
	}

	public void FaceCamRecordingPermissionDelegate(bool granted)
	{
		_faceCamPermissionGranted = granted;
		// If permission is denied, a localized notice appears for 5 seconds.
		if (_faceCamPermissionGranted)
		{
			FaceCamStartSession();
		}
		else
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_FaceCamNeed), 5f);
		}
	}

	public void UploadDidStartDelegate(int videoId)
	{
	}

	public void UploadDidCompleteDelegate(int videoId)
	{
		// Completion is only reported to tracking, and no local state changes.
		FiveRocksManager.instance.TrackEveryplayUploadComplete();
	}	
}
