// Stand-in for the AppsFlyer SDK for Unity (outside SDK): an install/purchase tracker that is not
// rebuilt. It records nothing and sends nothing, so no conversion data ever comes back.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) { }

    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod) { }

    public static void trackAppLaunch() { }

    public static void setCustomerUserID(string id) { }

    public static void setCurrencyCode(string currencyCode) { }

    public static void trackRichEvent(string eventName, Dictionary<string, object> eventValues) { }
}
