/*
 * Wraps the Helpshift SDK as a scene singleton for FAQ display and push handling on Android and
 * iOS. Awake registers the instance and installs the SDK with the in-app notification choice taken
 * from settings. SetNoficationSetting can reinstall it later with a new choice. On other platforms
 * no SDK instance is obtained, so ShowFAQs does nothing there.
 */
using UnityEngine;
using System.Collections.Generic;
using Helpshift;
using RenriVo.Controller;

namespace RenriVo.Manager
{
public class HelpShiftManager : MonoBehaviour
{
	/// <summary>
	/// Sender ID used only on Android, when registering for push.
	/// </summary>
	private const string androidAppId = "YOUR_PUSH_SENDER_ID";
	
	private const string helpshiftIOSApiKey = "YOUR_HELPSHIFT_API_KEY";
	private const string helpshiftIOSAppId = "YOUR_HELPSHIFT_IOS_APP_ID";
	
	private const string helpshiftAOSApiKey = "YOUR_HELPSHIFT_API_KEY";
	private const string helpshiftAOSAppId = "YOUR_HELPSHIFT_ANDROID_APP_ID";
	private const string domainName = "YOUR_HELPSHIFT_DOMAIN";

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; if several components exist, the last one to wake is
	/// the one returned.
	/// </summary>
	private static HelpShiftManager _instance = null;
	public static HelpShiftManager instance
	{
		get
		{
			return _instance;
		}
	}

	private HelpshiftSdk _helpShiftSdk = null;

	private void Awake()
	{
		_instance = this;
		// Installing here means the SDK is set up before any ShowFAQs or push call made after this
		// component wakes.
		SetNoficationSetting(Base.Settings.instance.helpShiftNotification);
	}

	private void OnDestroy()
	{
		_helpShiftSdk = null;
		_instance = null;
	}

	public void ShowFAQs(){
		if(Application.platform == RuntimePlatform.Android)
		{	
			if( _helpShiftSdk != null )
			{
				// Always offers Contact Us, moves to the conversation after it, and hides the name
				// and email fields with email not required.
				Dictionary<string, object> faqParams = new Dictionary<string, object>();
				faqParams.Add("enableContactUs", "always");
				faqParams.Add("gotoConversationAfterContactUs", "yes");
				faqParams.Add("presentFullScreenOniPad", "no");
				faqParams.Add("requireEmail","no");
				faqParams.Add("hideNameAndEmail","yes");
				faqParams.Add("enableFullPrivacy","no");

				// Identifies the user by the player's ID as a string and passes the nickname with
				// an empty email.
				_helpShiftSdk.setUserIdentifier(Main.instance.myPlayerDataManager.playerData.userId.ToString());
				_helpShiftSdk.setNameAndEmail(Main.instance.myPlayerDataManager.playerData.basicData.nickname,string.Empty);
				_helpShiftSdk.showFAQs(faqParams);
			}
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if(_helpShiftSdk != null)
			{
				Dictionary<string, object> faqParams = new Dictionary<string, object>();
				faqParams.Add("enableContactUs", "always");
				faqParams.Add("gotoConversationAfterContactUs", "yes");
				faqParams.Add("presentFullScreenOniPad", "no");
				faqParams.Add("requireEmail","no");
				faqParams.Add("hideNameAndEmail","yes");
				faqParams.Add("enableFullPrivacy","no");

				_helpShiftSdk.setUserIdentifier(Main.instance.myPlayerDataManager.playerData.userId.ToString());
				_helpShiftSdk.setNameAndEmail(Main.instance.myPlayerDataManager.playerData.basicData.nickname,string.Empty);
				_helpShiftSdk.showFAQs(faqParams);
			}
		}
	}

	/// <summary>
	/// The SDK instance is obtained once and reused, but install runs on every call, so each
	/// settings change reinstalls it with the new config map. A null map installs without one.
	/// </summary>
	public void InitHelpShiftSdk (Dictionary<string, object> configMap)
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			if(_helpShiftSdk == null)
			{
				_helpShiftSdk = HelpshiftSdk.getInstance();
			}
			
			if(configMap != null)
			{
				_helpShiftSdk.install(helpshiftAOSApiKey, domainName, helpshiftAOSAppId, configMap);
				// Push registration is done only on Android; the iOS branch installs without it.
				_helpShiftSdk.registerForPush (androidAppId);
			}
			else
			{
				_helpShiftSdk.install(helpshiftAOSApiKey, domainName, helpshiftAOSAppId);
				_helpShiftSdk.registerForPush (androidAppId);
			}
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if(_helpShiftSdk == null)
			{
				_helpShiftSdk = HelpshiftSdk.getInstance ();
			}
			
			if(configMap != null)
			{
				_helpShiftSdk.install(helpshiftIOSApiKey, domainName, helpshiftIOSAppId, configMap);
			}
			else
			{
				_helpShiftSdk.install(helpshiftIOSApiKey, domainName, helpshiftIOSAppId);
			}
		}
	}

	public void SetNoficationSetting( bool enable )
	{
		Dictionary<string, object> _notiConfigMap = new Dictionary<string, object> ();
		// The flag is passed as the string yes or no, the same form the FAQ options in this class
		// use.
		_notiConfigMap.Add("enableInAppNotification", enable ? "yes" : "no");
		InitHelpShiftSdk (_notiConfigMap);
	}

	public void OnReceiveNotification(string issue_id)
	{
		// Notifications are dropped while Helpshift notifications are turned off in settings, and
		// a null issue id is ignored.
		if ( Base.Settings.instance.helpShiftNotification == false) return;

		if( issue_id != null )
		{
			_helpShiftSdk.handlePushNotification(issue_id);
		}
	}
}
}
