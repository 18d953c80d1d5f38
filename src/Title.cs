/*
 * Drives the title scene as a coroutine. On the first launch it shows the CI image, creates the
 * manager objects, seeds Random and sets RenriVoUtility.sv. On later loads, tracked by a static
 * flag, it shows the loading image and only creates the managers. Both paths then reset hp and
 * uid, load settings, add the localization and optimization tables and set fonts. On the first
 * launch it holds the CI for its remaining time. It then loads NguiHud additively, spawns the Main
 * prefab and destroys this object.
 */
using UnityEngine;
using System.Collections;
using System;

public class Title : MonoBehaviour
{
	public GameObject loadingImage;						// 로딩 이미지

	public GameObject talvotorCi;						// Ci 이미지

	public float talvotorCiTime = 2.0f;				// Ci 보여주는 시간

	/// <summary>
	/// Static, so it keeps its value when this scene loads again during the same run.
	/// </summary>
	private static bool _isCiLoaded = false;			// Ci 로드 여부

	private void Awake()
	{
		CashSlideManager.InitCashSlide();
	}
	
	private IEnumerator Start()
	{
		float lastTime = 0;

		/*
		 * 로딩 시간 중복 설정 방지
		 */
		if (_isCiLoaded)
		{
			yield return null;

			loadingImage.SetActive(true);
			
			yield return null;

			CreateManagers();
		}
		else
		{
			talvotorCi.SetActive(true);

			yield return null;
			
			if (PlayerPrefs.HasKey("ShowBannerTime"))
			{
				PlayerPrefs.DeleteKey("ShowBannerTime");
			}

			// Start of the CI timing; the wait below subtracts the setup time from talvotorCiTime.
			lastTime = Time.realtimeSinceStartup;

			CreateManagers();
			
			UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 1000);

			RenriVo.Base.RenriVoUtility.sv = UnityEngine.Random.Range(0, int.MaxValue);

			yield return null;
		}

		
		RenriVo.Base.RenriVoUtility.hp = 0;
		JWWW.instance.uid = 0;
		
		Settings.instance.Load();
		TableManager.instance.AddTable<LocalizationSystem.LocalizationTable>();
		TableManager.instance.AddTable<OptimizationKeyTable>();
		ResourceManager.instance.SetFonts();

		// 최초 한번만 Ci 표시 시간 대기
		if (!_isCiLoaded)
		{
			_isCiLoaded = true;

			// Example: with talvotorCiTime 2.0 and 0.6 seconds spent since lastTime, it waits 1.4
			// more seconds; if 2 or more seconds were already spent, there is no wait.
			float adjustTime = Time.realtimeSinceStartup - lastTime;

			if (adjustTime < talvotorCiTime)
			{
				yield return new WaitForSeconds(talvotorCiTime - adjustTime);
			}
		}

		loadingImage.SetActive(true);

		// Each yield lets a frame pass between steps, so the loading image is drawn before the
		// scene load and prefab spawn run.
		yield return null;

		Application.LoadLevelAdditive("NguiHud");

		yield return null;

		Instantiate(Resources.Load("Prefabs/Main"));

		yield return null;

		Destroy(gameObject);
	}

	private void CreateManagers()
	{
		Managers managers = (Resources.Load("Prefabs/Managers") as GameObject).GetComponent<Managers>();

		GameObject networkSystemObject = Instantiate(managers.networkSystemPrefab) as GameObject;
		// Renaming drops the "(Clone)" suffix Unity adds, so each instance carries its prefab's
		// name.
		networkSystemObject.name = managers.networkSystemPrefab.name;

		GameObject tapjoyObject = Instantiate(managers.tapjoyPrefab) as GameObject;
		tapjoyObject.name = managers.tapjoyPrefab.name;

		GameObject baseSystemObject = Instantiate(managers.baseSystemPrefab) as GameObject;
		baseSystemObject.name = managers.baseSystemPrefab.name;
		
		GameObject whiteInOutObject = Instantiate(managers.whiteInOutPrefab) as GameObject;
		whiteInOutObject.name = managers.whiteInOutPrefab.name;
		
		GameObject eventManagerObject = Instantiate(managers.eventManagerPrefab) as GameObject;
		eventManagerObject.name = managers.eventManagerPrefab.name;
		
		GameObject tileRefreshManagerObject = Instantiate(managers.tileRefreshManagerPrefab) as GameObject;
		tileRefreshManagerObject.name = managers.tileRefreshManagerPrefab.name;

		GameObject everyPlayObject = Instantiate(managers.everyPlayPrefab) as GameObject;
		everyPlayObject.name = managers.everyPlayPrefab.name;

		GameObject gameServiceManagerObject = Instantiate(managers.gameServiceManagerPrefab) as GameObject;
		gameServiceManagerObject.name = managers.gameServiceManagerPrefab.name;
		
		GameObject helpShiftManagerObject = Instantiate(managers.helpShiftPrefab) as GameObject;
		helpShiftManagerObject.name = managers.helpShiftPrefab.name;

		GameObject pluginManager = Instantiate(managers.pluginManagerPrefab) as GameObject;
		pluginManager.name = managers.pluginManagerPrefab.name;

		GameObject iapManagerObject = Instantiate(managers.iapManagerPrefab) as GameObject;
		iapManagerObject.name = managers.iapManagerPrefab.name;
	}
}
