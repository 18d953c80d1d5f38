using UnityEngine;
using System;

namespace ArmorSdk.Unity {
	public class Api : MonoBehaviour {

		public enum EAirCallbackType {
			AIR_CALLBACK_NONE = 0,
			AIR_CALLBACK_FAILED_CALLING = 1,
			AIR_CALLBACK_MODIFIED_FILE = 2,
			AIR_CALLBACK_MODIFIED_VARIABLE = 3,
			AIR_CALLBACK_DETECTED_ROOTING = 4,
			AIR_CALLBACK_DETECTED_SUSPICIOUS_TOOL = 5,
			AIR_CALLBACK_REPACKAGED_SUSPICIOUS_APP = 6,
		}

		private class AirCallBackInternal
		{
			private IAirCallbackListener delegator_;
			public AirCallBackInternal(IAirCallbackListener delegator)
			{
				delegator_ = delegator;
			}

			public void OnCallback(string msg)
			{
				string[] msgs = msg.Split(':');
				string info = string.Empty;
				if (msgs.Length > 0)
				{
					EAirCallbackType type;
						try {
						type = (EAirCallbackType)(int.Parse(msgs[0]));
						} catch (System.FormatException e) {
							//handle format exception
							return;
					}
					if (msgs.Length > 1)
					{
						info = msgs[1];
					}
					delegator_.OnCallback(type, info);
				}
			}
		}

		public enum EAirPhase {
			AIR_PHASE_RELEASE = 0,
			AIR_PHASE_DEBUG = 1,
		}


		private static volatile AirCallBackInternal Callback_;
				
		//AIR의 가장 먼저 호출 해야 합니다.
		//AIR는 게임의 가장 먼저 Initialize 해야 합니다.
		public static int AirInitialize(IAirCallbackListener callback, int reserved)
		{
			if ( Callback_ != null)
			{
				return 0;
			}
			Callback_ = new AirCallBackInternal(callback);
			return GetInstance().AirIntializeImp(reserved);
		}

		public static int AirSetUserId(string id)
		{
			return GetInstance().AirSetUserIdImp(id);
		}

		public static string AirSdkVersion()
		{
			return GetInstance().AirSdkVersionImp();
		}
				
		//AIR의 사용 용도를 설정할 수 있습니다.
		// AIR_PHASE_RELEASE - 게임 릴리즈시 사용하는 용도
		// AIR_PHASE_DEBUG - 게임 테스트시 사용하는 용도
		// 테스트 용도로 사용할 경우, 게임 배포시 반!!!!!드시 AIR_PHASE_RELEASE로 설정하여 주십시오.
		public static int AirSetPhase(EAirPhase phase)
		{
			return GetInstance().AirSetPhaseImp(phase);
		}

		//AIR Native 검증을 수행합니다.
		//id[입력]
		//검증 ID를 설정합니다.
		//reserved[입력]
		//예약된 필드입니다. 0을 입력하여 주십시오.
		public static int AirCheck(int id, int reserved)
		{
			return GetInstance().AirCheckImp(id, reserved);
		}

		private static Api Instance_ = null;
		public static Api GetInstance()
		{
			if ( Instance_ == null )
			{
				GameObject go = new GameObject(); 
				Instance_ = go.AddComponent(typeof(Api)) as Api;
				Instance_.name = "ArmorApi";
				DontDestroyOnLoad(Instance_);
			}
			
			return Instance_;
		}
		
		public void CallbackProxy(string   Msg)
		{
			if ( Callback_ != null)
			{
				Callback_.OnCallback(Msg);
			}
		} 

		public void OnApplicationPause(bool pause)
		{
			if (pause)
			{
                AndroidJavaClass Api = new AndroidJavaClass("com.linecorp.air.sdk.Api");
                Api.CallStatic<int>("AirBackground");
			}
			else
			{
                AndroidJavaClass Api = new AndroidJavaClass("com.linecorp.air.sdk.Api");
                Api.CallStatic<int>("AirForeground");
			}
		}

		public void OnApplicationFocus(bool focus)
		{
            if (focus)
            {
                AndroidJavaClass Api = new AndroidJavaClass("com.linecorp.air.sdk.Api");
                Api.CallStatic<int>("AirActive");
            }
            else
            {
                AndroidJavaClass Api = new AndroidJavaClass("com.linecorp.air.sdk.Api");
                Api.CallStatic<int>("AirInactive");
            }
		}

		public int AirIntializeImp(int reserved)
		{
			int ret = 0;
#if !UNITY_EDITOR&&UNITY_ANDROID
			AndroidJNI.AttachCurrentThread();
            AndroidJavaClass UnityApi = new AndroidJavaClass("com.linecorp.air.sdk.UnityApi");
            ret = UnityApi.CallStatic<int>("InitializeFromUnity", reserved);
#endif
			return ret;
		}

		public int AirSetUserIdImp(string id)
		{
#if !UNITY_EDITOR&&UNITY_ANDROID
			AndroidJNI.AttachCurrentThread();
            AndroidJavaClass AirApi = new AndroidJavaClass("com.linecorp.air.sdk.Api");
            return AirApi.CallStatic<int>("AirSetUserId", id);
#else
            return 0;
#endif
        }

		public string AirSdkVersionImp()
		{
#if !UNITY_EDITOR&&UNITY_ANDROID
			AndroidJNI.AttachCurrentThread();	//timer thread issue. 
            AndroidJavaClass AirSerc = new AndroidJavaClass("com.linecorp.air.sdk.Api");
            string ret = AirSerc.CallStatic<string>("AirSdkVersion");
            return ret;
#else
            return string.Empty;
#endif

        }

		public int AirSetPhaseImp(EAirPhase phase)
		{
#if !UNITY_EDITOR&&UNITY_ANDROID
			AndroidJNI.AttachCurrentThread();
            AndroidJavaClass Api = new AndroidJavaClass("com.linecorp.air.sdk.UnityApi");
            return Api.CallStatic<int>("AirSetPhase", (phase == EAirPhase.AIR_PHASE_DEBUG ? 1 : 0));
#else
            return 0;
#endif
        }

		public int AirCheckImp(int id, int reserved)
		{
#if !UNITY_EDITOR&&UNITY_ANDROID
			AndroidJNI.AttachCurrentThread();
            AndroidJavaClass AirApi = new AndroidJavaClass("com.linecorp.air.sdk.Api");
            return AirApi.CallStatic<int>("AirCheck", id, reserved);
#else
            return 0;
#endif
        }
		
		
		public interface IAirCallbackListener 
		{
			void OnCallback(EAirCallbackType type, string msg);
		}
	}
}
