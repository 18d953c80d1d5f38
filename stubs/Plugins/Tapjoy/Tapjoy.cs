// Stand-in for the Tapjoy / FiveRocks SDK for Unity (outside SDK, TapjoyUnity): an ad and
// analytics service that is not rebuilt. Trackers record nothing; placements get no content, so
// nothing is shown and no reward is offered.
namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static void SetUserID(string userId) { }

        public static void SetUserLevel(int level) { }

        public static void SetUserFriendCount(int friendCount) { }

        public static void SetUserCohortVariable(int index, string value) { }

        public static void TrackEvent(string category, string name, long value) { }

        public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value) { }

        public static void TrackEvent(string category, string name, string parameter1, string parameter2,
            string value1Name, long value1, string value2Name, long value2, string value3Name, long value3) { }

        public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId) { }
    }

    public class TJActionRequest
    {
    }

    public class TJPlacement
    {
        public delegate void OnContentReadyHandler(TJPlacement placement);
        public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
        public delegate void OnPurchaseRequestHandler(TJPlacement placement, TJActionRequest request, string productId);
        public delegate void OnRewardRequestHandler(TJPlacement placement, TJActionRequest request, string itemId, int quantity);

        public static event OnContentReadyHandler OnContentReady;
        public static event OnContentReadyHandler OnContentShow;
        public static event OnContentReadyHandler OnContentDismiss;
        public static event OnContentReadyHandler OnRequestSuccess;
        public static event OnRequestFailureHandler OnRequestFailure;
        public static event OnPurchaseRequestHandler OnPurchaseRequest;
        public static event OnRewardRequestHandler OnRewardRequest;

        readonly string name;

        TJPlacement(string name) { this.name = name; }

        public static TJPlacement CreatePlacement(string placementName) { return new TJPlacement(placementName); }

        public string GetName() { return name; }

        // The request goes through but brings no content.
        public void RequestContent()
        {
            if (OnRequestSuccess != null)
                OnRequestSuccess(this);
        }

        public bool IsContentAvailable() { return false; }

        // With no content there is nothing to show.
        public void ShowContent() { }
    }
}

namespace TapjoyUnity.Internal
{
    // The Android binding has no device here to bind to.
    public static class ApiBindingAndroid
    {
        public static void Install() { }
    }
}
