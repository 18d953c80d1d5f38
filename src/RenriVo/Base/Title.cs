/*
 * Runs the title sequence as one coroutine and then hands over to the main scene. On the first
 * pass in the process, it shows a logo and builds the manager objects. It then registers a device
 * token, seeds Random and keeps the logo up for at least talvotorCiTime seconds. Users flagged as
 * Korean see an extra GracGo screen. Later passes show the loading image and only build the
 * managers. Both paths reset shared values, load settings and tables, and start a country check
 * whose result in Settings.isKoreaUser gates the extra screens. Finally, the sequence adds the
 * NguiHud scene, creates the Main prefab and destroys this object.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using MiniJSON;

using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.Base
{
	/// <summary>
	/// 타이틀 화면의 컨트롤
	/// 로고 이미지를 일정 시간동안 표시하고 메인 화면으로 이동하도록 한다.
	/// </summary>
	public class Title : MonoBehaviour
	{
		public GameObject loadingImage;

		public GameObject lineCi;
		public GameObject talvotorCi;

		public RenriVo.GUI.BaseSystem.NGUIAlphaController GracGo;

		public float lineCiTime = 1.5f; 
		public float talvotorCiTime = 2.0f; 

		/// <summary>
		/// Static, so it survives this object's destruction and scene reloads. Once it is true,
		/// later runs skip the logo, token registration, reseeding and waits.
		/// </summary>
		private static bool _isCiLoaded = false;

		void Awake()
		{
			RenriVo.Manager.CashSlideManager.InitCashSlide();
		}

		/// <summary>
		/// Euclid's algorithm by remainders: for (12, 8), r is 4, then a=8 and b=4 give r=0, so it
		/// returns 4.
		/// </summary>
		private int CalcGCD(int a, int b)
		{
			for(int r = a % b; r > 0;)
			{
				a = b;
				b = r;
				r = a % b;
			}

			return b;
		}

		IEnumerator Start()
		{
			float lastTime = 0;

			if(_isCiLoaded)
			{
				yield return null;
				loadingImage.SetActive(true);

				yield return null;

				yield return StartCoroutine(CreateManagers());
			}
			else
			{
				talvotorCi.SetActive(true);
				yield return null;

				if(PlayerPrefs.HasKey("ShowBannerTime"))
				{
					PlayerPrefs.DeleteKey("ShowBannerTime");
				}

				// Marks when the logo appeared, so the wait below can keep it visible for
				// talvotorCiTime however long manager creation took.
				lastTime = Time.realtimeSinceStartup;

				yield return StartCoroutine(CreateManagers());

				RenriVo.Controller.UnityPluginManager.instance.RegisterIOSDeviceToken();

				// Seeded from milliseconds since startup: 3.2105 s gives 3210.
				UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 1000);

				RenriVoUtility.sv = UnityEngine.Random.Range(0, int.MaxValue);

				yield return null;
			}

			// These resets run on both paths, so every entry to the title starts from the same
			// values.
			RenriVoUtility.hp = 0;

			JWWW.instance.uid = 0;

			MonoController.isStop = false;

			Settings.instance.Load();

			TableManager.instance.AddTable<LocalizationSystem.LocalizationTable>();
			TableManager.instance.AddTable<OptimizationKeyTable>();

			ResourceManager.instance.SetFonts();
			// Defaults to false. CheckCountry runs alongside and can set it to true later, so
			// anything that reads it before the check finishes sees false.
			Settings.isKoreaUser = false;

			// Not awaited, so the logo wait below overlaps the request, and talvotorCiTime also
			// serves as the request timeout.
			StartCoroutine(CheckCountry(talvotorCiTime));

			yield return null;

			if(!_isCiLoaded)
			{
				// With talvotorCiTime 2.0 and a setup that took 1.3 s, it waits a further 0.7 s.
				// If setup took 2.5 s, it does not wait at all.
				float adjustTime = Time.realtimeSinceStartup - lastTime;

				if(adjustTime < talvotorCiTime)
				{
					yield return new WaitForSeconds(talvotorCiTime - adjustTime);
				}
			}

			yield return null;

			// 그랙 화면 노출 공지
			if(!_isCiLoaded)
			{
				// Shows GracGo for 3 s with 0.2 s fades, but only when the country check has
				// flagged the user by this point.
				yield return StartCoroutine(ShowGracMarkWithDescription(3.0f, 0.2f));
 			}

			yield return null;

			loadingImage.SetActive(true);

			yield return null;

			if(!_isCiLoaded)
			{
				yield return StartCoroutine(MyWaitForSerconds(0.2f));
			}

	        // Set before leaving, so the next load of this scene takes the short path.
	        _isCiLoaded = true;

			yield return null;

			// Loaded additively, so the current scene's objects remain while Main is created and
			// this object is destroyed.
			Application.LoadLevelAdditive("NguiHud");

			yield return null;

			Instantiate(Resources.Load("Prefabs/Main"));

			yield return null;

			Destroy(this.gameObject);

			yield break;
		}

		/// <summary>
		/// The Managers component only serves as a holder of prefab references. Each prefab is
		/// instantiated in a fixed order, spread over frames with yield return null. Each clone is
		/// renamed to its prefab's name, which drops Unity's "(Clone)" suffix.
		/// </summary>
		IEnumerator CreateManagers()
		{
			yield return null;

			Managers managers = (Resources.Load("Prefabs/Managers") as GameObject).GetComponent<Managers>();

			yield return null;

			GameObject externalLogger = Instantiate(managers.externalLoggerPrefab) as GameObject;
			externalLogger.name = managers.externalLoggerPrefab.name;

			GameObject networkSystem = Instantiate(managers.networkSystemPrefab) as GameObject;
			networkSystem.name = managers.networkSystemPrefab.name;

			yield return null;

			GameObject tapjoy = Instantiate(managers.tapjoyPrefab) as GameObject;
			tapjoy.name = managers.tapjoyPrefab.name;

			yield return null;

			GameObject baseSystem = Instantiate(managers.baseSystemPrefab) as GameObject;
			baseSystem.name = managers.baseSystemPrefab.name;

			yield return null;

			GameObject whiteInOut = Instantiate(managers.whiteInOutPrefab) as GameObject;
			whiteInOut.name = managers.whiteInOutPrefab.name;

			yield return null;

			GameObject eventManager = Instantiate(managers.eventManagerPrefab) as GameObject;
			eventManager.name = managers.eventManagerPrefab.name;

			yield return null;

			GameObject tileRefreshManager = Instantiate(managers.tileRefreshManagerPrefab) as GameObject;
			tileRefreshManager.name = managers.tileRefreshManagerPrefab.name;

			yield return null;

			yield return null;

			GameObject gameServiceManager = Instantiate(managers.gameServiceManagerPrefab) as GameObject;
			gameServiceManager.name = managers.gameServiceManagerPrefab.name;

			yield return null;

			GameObject helpShift = Instantiate(managers.helpShiftPrefab) as GameObject;
			helpShift.name = managers.helpShiftPrefab.name;

			yield return null;
			GameObject pluginManager = Instantiate(managers.pluginManagerPrefab) as GameObject;
			pluginManager.name = managers.pluginManagerPrefab.name;

			yield return null;

			GameObject iapManager = Instantiate(managers.iapManagerPrefab) as GameObject;
			iapManager.name = managers.iapManagerPrefab.name;

			yield return null;

			GameObject appsFlyerCallbacks = Instantiate(managers.appsFlyerTrackerCallbacksPrefab) as GameObject;
			appsFlyerCallbacks.name = managers.appsFlyerTrackerCallbacksPrefab.name;

			yield return null;

			GameObject adMobmanager = Instantiate(managers.adMobManagerPrefab) as GameObject;
			adMobmanager.name = managers.adMobManagerPrefab.name;

			GameObject automationManager = Instantiate(managers.automationManagerPrefab) as GameObject;
			automationManager.name = managers.automationManagerPrefab.name;

			yield return null;
		}

		IEnumerator CheckCountry(float waitTime)
		{
			// Only iPhone, Android, WP8 players and the Windows editor query the server. Elsewhere
			// isKoreaUser stays false.
			if (Application.platform != RuntimePlatform.IPhonePlayer && 
				Application.platform != RuntimePlatform.Android &&
				Application.platform != RuntimePlatform.WP8Player &&
				Application.platform != RuntimePlatform.WindowsEditor) 
			{
				yield break;
			}

			// The request URL is built from the configured server-info URL by replacing its path
			// segment.
			string path = JWWW.instance.myIni.serverInfoURL.Replace("/sys/msg", "/sys/countrycode");
			WWW www = new WWW(path);

			float startTime = Time.time;

			// Polls every 0.2 s. A transport error, or more than waitTime seconds of scaled time,
			// ends the check with false.
			while (!www.isDone) 
			{
				if(www.error != null || Time.time - startTime > waitTime)
				{
					ResponseGetCountryIsKorea(false);
					yield break;
				}

				yield return new WaitForSeconds(0.2f);
			}

			if (www.error != null) 
			{
				ResponseGetCountryIsKorea(false);
				yield break;
			} 

			bool isOK = JWWW.instance.serverMessage.CheckServerMessage(ref www, false);
			if (isOK == false) 
			{
				ResponseGetCountryIsKorea(false);
			}

			// The body is decoded after trimming. An empty result counts as a failed check.
			string returnValue = RenriVo.AssistantSystem.J.JInOut.Encoder.Decode(www.text.Trim());
			if (string.IsNullOrEmpty(returnValue) == true) 
			{
				isOK = false;
				ResponseGetCountryIsKorea(false);
			}

			if (isOK == true) 
			{
				if (www.isDone == true) 
				{
					bool isKorea = ParseResponseGetCountry(returnValue);
					ResponseGetCountryIsKorea(isKorea);
				} 
				else 
				{
					ResponseGetCountryIsKorea(false);
				}
			}
		}

		/// <summary>
		/// Expects JSON shaped like {"data":{"is_kr":true}}, which yields true. A missing level, a
		/// non-object value or any exception yields false.
		/// </summary>
		bool ParseResponseGetCountry(string responseString)
		{
			try
			{
				Dictionary<string, object> jsonDict = Json.Deserialize(responseString) as Dictionary<string, object>;
				Dictionary<string, object> dataDict = null;
				bool isKorea = false;

				if (jsonDict != null) 
				{
					if (jsonDict.ContainsKey ("data") == true) 
					{
						dataDict = jsonDict.GetObject("data") as Dictionary<string, object>;

						if (dataDict != null) 
						{
							if (dataDict.ContainsKey ("is_kr") == true)
							{
								isKorea = dataDict.GetBool ("is_kr");
							}
						}
					}
				}

				return isKorea;
			}
			catch(Exception)
			{
				return false;
			}
		}

		void ResponseGetCountryIsKorea(bool isKorea)
		{
			// This static flag is the only output of the country check, and the Grac and wait
			// coroutines read it.
			Settings.isKoreaUser = isKorea;
		}

		//그랙 노출 코르틴
		IEnumerator ShowGracMarkWithDescription(float showDuration, float aniDuration)
		{
			if (Application.platform != RuntimePlatform.IPhonePlayer && 
				Application.platform != RuntimePlatform.Android &&
				Application.platform != RuntimePlatform.WP8Player &&
				Application.platform != RuntimePlatform.WindowsEditor) 
			{
				yield break;
			}
			yield return null;

			// The flag is read at this moment, so if the check has not finished yet, nothing is
			// shown.
			if(Settings.isKoreaUser)
			{
				SetActiveGracGo(true,aniDuration);

				yield return new WaitForSeconds(showDuration);

				SetActiveGracGo(false,aniDuration);
			}
		}

		//한국 사용자일 때만 일정 시간 대기하는 코르틴
		IEnumerator MyWaitForSerconds(float duration)
		{
			// The same platform gate as the country check applies, so other platforms skip the
			// wait.
			if (Application.platform != RuntimePlatform.IPhonePlayer && 
				Application.platform != RuntimePlatform.Android &&
				Application.platform != RuntimePlatform.WP8Player &&
				Application.platform != RuntimePlatform.WindowsEditor) 
			{
				yield break;
			}
			if(!Settings.isKoreaUser)
			{
				yield break;
			}
			yield return new WaitForSeconds(duration);

		}


		//그랙 온오프 함수
		//active - on/off 일때 true/false 
		//duration - 그랙 온오프 할때 걸린 애니메이션 시간
		void SetActiveGracGo(bool active,float duration){
			// A null GracGo means nothing is shown. Turning off only tweens the alpha from 1 to 0
			// and leaves the object active.
			if(GracGo != null){
				if(active)
				{
					GracGo.gameObject.SetActive(active);
					GracGo.StartTween(0,1,duration);
				}
				if(!active){
					GracGo.StartTween(1,0,duration);
				}
			}
		}

	}
}
