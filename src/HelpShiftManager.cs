/*
 * Wraps the Helpshift support SDK in a single scene component that other code reaches through a
 * static instance. Awake publishes that instance and at once installs the SDK through
 * SetNoficationSetting, using the saved in-app notification preference. InitHelpShiftSdk fetches
 * the SDK lazily and installs it with platform-specific keys; it only does anything on Android and
 * iOS, and only Android registers for push. ShowFAQs and OnReceiveNotification then use the
 * installed SDK.
 */
using System.Collections.Generic;
using Helpshift;
using UnityEngine;

public class HelpShiftManager : MonoBehaviour
{
    private const string androidAppId = "YOUR_PUSH_SENDER_ID";

    private const string helpshiftIOSApiKey = "YOUR_HELPSHIFT_API_KEY";
    private const string helpshiftIOSAppId = "YOUR_HELPSHIFT_IOS_APP_ID";

    private const string helpshiftAOSApiKey = "YOUR_HELPSHIFT_API_KEY";
    private const string helpshiftAOSAppId = "YOUR_HELPSHIFT_ANDROID_APP_ID";

    private const string domainName = "support.helpshift.example";

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy, so instance is null before this component wakes
    /// and after it is destroyed.
    /// </summary>
    private static HelpShiftManager _instance;

    /// <summary>
    /// Stays null until InitHelpShiftSdk runs on Android or iOS; on any other platform it is never
    /// set.
    /// </summary>
    private HelpshiftSdk _helpShiftSdk;

    public static HelpShiftManager instance
    {
        get { return _instance; }
    }
    private void Awake()
    {
        _instance = this;
        SetNoficationSetting(Settings.instance.helpShiftNotification);
    }

    private void OnDestroy()
    {
        _helpShiftSdk = null;
        _instance = null;
    }

    public void ShowFAQs()
    {
        // Does nothing on other platforms, or if the SDK was never obtained.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (_helpShiftSdk != null)
            {
                Dictionary<string, object> configMap = new Dictionary<string, object>();
                configMap.Add("enableContactUs", "always");
                configMap.Add("gotoConversationAfterContactUs", "yes");
                configMap.Add("presentFullScreenOniPad", "no");
                configMap.Add("requireEmail", "no");
                configMap.Add("hideNameAndEmail", "yes");
                configMap.Add("enableFullPrivacy", "no");

                // The user id and nickname are sent again each time FAQs open, with the email
                // passed as an empty string.
                _helpShiftSdk.setUserIdentifier(Main.instance.myPlayerDataManager.playerData.userId.ToString());
                _helpShiftSdk.setNameAndEmail(Main.instance.myPlayerDataManager.playerData.basicData.nickname, string.Empty);
                _helpShiftSdk.showFAQs(configMap);
            }
        }
    }

    public void InitHelpShiftSdk(Dictionary<string, string> configMap)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (_helpShiftSdk == null)
            {
                _helpShiftSdk = HelpshiftSdk.getInstance();
            }

            // A null map falls back to the install overload without a config map.
            if (configMap != null)
            {
                _helpShiftSdk.install(helpshiftAOSApiKey, domainName, helpshiftAOSAppId, configMap);
                // Push registration happens only on the Android branch.
                _helpShiftSdk.registerForPush(androidAppId);
            }
            else
            {
                _helpShiftSdk.install(helpshiftAOSApiKey, domainName, helpshiftAOSAppId);
                _helpShiftSdk.registerForPush(androidAppId);
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (_helpShiftSdk == null)
            {
                _helpShiftSdk = HelpshiftSdk.getInstance();
            }

            if (configMap != null)
            {
                _helpShiftSdk.install(helpshiftIOSApiKey, domainName, helpshiftIOSAppId, configMap);
            }
            else
            {
                _helpShiftSdk.install(helpshiftIOSApiKey, domainName, helpshiftIOSAppId);
            }
        }
    }

    public void SetNoficationSetting(bool enable)
    {
        // Calls the full install again with one key, so a false flag becomes "no" for
        // enableInAppNotification.
        Dictionary<string, string> configMap = new Dictionary<string, string>();
        configMap.Add("enableInAppNotification", enable == true ? "yes" : "no");
        InitHelpShiftSdk(configMap);
    }

    public void OnReceiveNotification(string issue_id)
    {
        // Incoming notifications are dropped while the user has them turned off in Settings, and a
        // null issue id is also ignored.
        if (!Settings.instance.helpShiftNotification)
        {
            return;
        }

        if (issue_id != null)
        {
            _helpShiftSdk.handlePushNotification(issue_id);
        }
    }
}
