// Stand-in for Prime31's Etcetera plug-in for Android and iOS (outside SDK): device dialogs, local
// notifications, the photo gallery and the iOS photo album, which are not rebuilt. No dialog opens,
// no notification is posted and no image is saved, so none of the managers' events is raised; each
// scheduled notification still gets its own id.
using System;

namespace Prime31
{
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string title;
        public string subtitle;
        public string tickerText;
        public string extraData;
        public string smallIcon;
        public string largeIcon;
        public int requestCode;

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.title = title;
            this.subtitle = subtitle;
            this.tickerText = tickerText;
        }
    }

    public static class EtceteraAndroid
    {
        static int lastNotificationId;

        public static int scheduleNotification(AndroidNotificationConfiguration config)
        {
            // The configuration is ignored and nothing is posted; ids start at 1 and rise by one
            // per call for as long as the process runs, so no two calls return the same id.
            return ++lastNotificationId;
        }

        /// <summary>
        /// The id is ignored, since no notification was ever scheduled to cancel.
        /// </summary>
        public static void cancelNotification(int notificationId) { }

        public static void saveImageToGallery(string pathToPhoto, string title) { }
    }

    public static class EtceteraAndroidManager
    {
        public static event Action<string> alertButtonClickedEvent;
        public static event Action alertCancelledEvent;
        public static event Action<string> promptFinishedWithTextEvent;
        public static event Action promptCancelledEvent;
        public static event Action<string, string> twoFieldPromptFinishedWithTextEvent;
        public static event Action twoFieldPromptCancelledEvent;
        public static event Action webViewCancelledEvent;
        public static event Action<string> inlineWebViewJSCallbackEvent;
        public static event Action albumChooserCancelledEvent;
        public static event Action<string> albumChooserSucceededEvent;
        public static event Action photoChooserCancelledEvent;
        public static event Action<string> photoChooserSucceededEvent;
        public static event Action videoRecordingCancelledEvent;
        public static event Action<string> videoRecordingSucceededEvent;
        public static event Action ttsInitializedEvent;
        public static event Action ttsFailedToInitializeEvent;
        public static event Action askForReviewDontAskAgainEvent;
        public static event Action askForReviewRemindMeLaterEvent;
        public static event Action askForReviewWillOpenMarketEvent;
        public static event Action<string> notificationReceivedEvent;
    }

    public static class EtceteraBinding
    {
        public static void saveImageToPhotoAlbum(string filePath) { }
    }

    public static class EtceteraManager
    {
        public static event Action saveImageToPhotoAlbumSucceededEvent;
        public static event Action<string> saveImageToPhotoAlbumFailedEvent;
    }
}
