/*
 * Notifies an Android Java SDK on first launch. The public entry point passes an app ID to
 * appFirstLaunched, which fetches Unity's current activity through the UnityPlayer bridge, builds
 * the Java object from that activity and ID, and calls its appFirstLaunched method.
 */
using UnityEngine;

namespace RenriVo.Manager;

public class CashSlideManager
{
    public static void InitCashSlide()
    {
        appFirstLaunched("YOUR_CASHSLIDE_APP_ID");
    }

    static AndroidJavaObject GetCurrentActivity()
    {
        // Get player from unity android bridge.
        using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            // The activity reference outlives the disposed UnityPlayer class handle; the caller's
            // using block disposes it after the call.
            AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            return activity;
        }
    }

    static void appFirstLaunched(string appID)
    {
        using (AndroidJavaObject curActivity = GetCurrentActivity())
        {
            using (AndroidJavaObject newObject = new AndroidJavaObject("kr.co.cashslide.Cashslide", curActivity, appID))
            {
                newObject.Call("appFirstLaunched");
            }
        }
    }
}
