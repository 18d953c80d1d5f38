// Stand-in for the Everyplay SDK for Unity (outside SDK): a gameplay video recording and sharing
// service that is not rebuilt. It reports itself unsupported, records nothing and shows nothing.
using System;

public static class Everyplay
{
    public static event Action RecordingStarted;
    public static event Action RecordingStopped;
    public static event Action FaceCamSessionStarted;
    public static event Action FaceCamSessionStopped;
    public static event Action WasClosed;
    public static event Action<bool> FaceCamRecordingPermission;
    public static event Action<int> UploadDidStart;
    public static event Action<int> UploadDidComplete;

    public static void Initialize() { }

    public static void FaceCamSetPreviewScaleRetina(bool retina) { }

    public static void SetDisableSingleCoreDevices(bool disable) { }

    public static bool IsSupported() { return false; }

    public static bool IsRecordingSupported() { return false; }

    // Nothing records, so nothing starts, stops or pauses.
    public static void StartRecording() { }

    public static void StopRecording() { }

    public static bool IsPaused() { return false; }

    public static void PlayLastRecording() { }

    public static void SetMetadata(string key, object value) { }

    public static void ShowSharingModal() { }
}
