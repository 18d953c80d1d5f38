/*
 * Drives the farm's on-map sprites from its nectar level and plays the harvest presentation. Init
 * caches the farm data and wires its harvest callback as the touch action. It then looks up the
 * empty, normal and sack children and, in build mode, pre-allocates the flying particles. Update
 * re-runs UpdateResourceState every frame in build mode. UpdateInformationUi picks the touch
 * button once the harvest wait has passed, and ActivateInformationUi builds or repositions it.
 * Harvest pulses the farm, sends a particle batch toward each given storage and shows the
 * collected amount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Player.Bg;

/// <summary>
/// 농장의 state sprite와, 볏단 state sprite를 갖는 component
/// </summary>
public sealed class CompBgFarm : CompBgResource
{
	// Fields
	//--------------------------------
	Player.Bg.BgFarm _bgFarm;

	/// <summary>
	/// This is also the particle count per name for one storage. PlayEffectCollectNectar divides it
	/// by the storage count, so two storages get 7 / 2 = 3 per name each.
	/// </summary>
	private const int EFFECT_COUNT = 7; //아래의 namesEffct의 원소의 수 x (젤라틴의 최대 채집량 / 3)
	static readonly string[] effectNames = {
		"CollectNectar01",
		"CollectNectar02",
		"CollectNectar03",
	};

	//sprite
	Transform _emptyFarmTrm;							// 농장 비었을 때.
	JSprite _farmStateSprite;							// 농장 state 스프라이트
	JSpritePlane _saddleBagSprite;					// 안장 가방 스프라이트

	// 연료 채집시 변하는 상태
	bool _oldIsNectarStorageFull = false;
	// Methods
	//--------------------------------

	public override void Init(BgObject bgObject)
	{
		// The cast happens before base.Init, so the farm reference exists from the start of
		// initialization; as gives null for any other BgObject type.
		_bgFarm = bgObject as BgFarm;
		base.Init(bgObject);
		
		// Touching the farm calls the data object's harvest handler.
		OnTouchAction = _bgFarm.HarvestCallback;

		// If the empty child or a later component is missing, Init stops here. The later fields
		// stay null, and the first refresh and the effect allocation are skipped;
		// UpdateResourceState null-checks these same fields.
		_emptyFarmTrm = resourceGo.transform.Find("empty");
		if (_emptyFarmTrm == null)
		{
			return;
		}

		_farmStateSprite = resourceGo.transform.Find("normal").GetComponent<JSprite>();
		if (_farmStateSprite == null)
		{
			return;
		}

		// The first JSpritePlane under the sack prefab, inactive ones included, becomes the sack
		// sprite that the state methods switch.
		_saddleBagSprite = resourceGo.transform.Find("bg_resource_farm_sack_Prefab").GetComponentsInChildren<JSpritePlane>(true).ElementAt(0);

		if (_saddleBagSprite == null)
		{
			return;
		}

		// Sets the initial sprites from the current nectar level before any Update runs.
		UpdateResourceState();

		if(Main.instance.gameMode == Main.GameModeType.BUILD)		//건설 mode에서만 실행
		{
			// Reserves EFFECT_COUNT instances per particle name, 3 × 7 = 21 in all, before any
			// harvest plays them.
			for (int i = 0; i < effectNames.Length; i++)
			{
				JEffect.instance.Allocate(effectNames[i], EFFECT_COUNT);
			}
		}
	}

	/// <summary>
	/// 연료 수집에 관련된 코드 이펙트 스레드
	/// </summary>
	public void Harvest(List<BgStorage> bgStorages)
	{
		// A null list skips everything, including closing the information UI. With nothing
		// collected, the effects and amount label are skipped but the UI is still closed.
		if (bgStorages != null)
		{
			if (_bgFarm.resourcesCnt > 0)
			{
				centerGo.GetComponent<JTransform_ScaleCurve>().Play();
				foreach (BgStorage bgStorage in bgStorages)
				{
					// Each storage gets its own spark, sound and particle batch; passing the count
					// shrinks every batch.
					PlayEffectCollectNectar(bgStorage, bgStorages.Count);
				}
			
				// The label shows the base amount and, if there is a bonus, the bonus separately:
				// resourcesCnt 120 with resourcesBonus 20 gives "100 + 20", and with no bonus
				// "120".
				string sProduction = (_bgFarm.resourcesCnt - _bgFarm.resourcesBonus).ToString();
				if(_bgFarm.resourcesBonus > 0)
					sProduction = string.Format("{0} + {1}", sProduction, _bgFarm.resourcesBonus);
				
				
				NguiController.instance.CreateUIGoldNectarGem(_bgFarm, sProduction, new Color(1f, 117.0f / 255.0f, 33.0f / 255.0f) );
			}
			NguiController.instance.DestroyInformationUi(_bgFarm.id, false);
		}
	}

	/// <summary>
	/// Gets information ui type and updates cached information ui type.
	/// </summary>
	/// <returns>information ui type</returns>
	protected override bool UpdateInformationUi()
	{
		if (!base.UpdateInformationUi())
		{
			return false;
		}

		// The touch button is chosen only when at least harvestButtonRegenTime has passed since
		// the last harvest and some nectar is stored; otherwise the type set by the base stays.
		if (JWWW.instance.serverTimestamp.GetDuration(_bgFarm.lastTimeHarvest) >= ConfigDataTable.instance.harvestButtonRegenTime &&
			_bgFarm.nectar > 0)
		{
			infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;
		}

		return true;
	}

	/// <summary>
	/// Activates information ui.
	/// </summary>
	/// <returns>success or fail</returns>
	public override bool ActivateInformationUi()
	{
		if (!base.ActivateInformationUi())
		{
			return false;
		}
		if (infoUiType == InfoUiType.TOUCH_ACITON_BUTTON)
		{
			// The button is fetched and set up again when none is cached or the storage-full flag
			// changed since the last pass, so its background tracks that flag. Otherwise the
			// cached button is only repositioned.
			if(_touchActionButton == null || _oldIsNectarStorageFull != _bgFarm.bgData.isNectarStorageFull)
			{
				_touchActionButton = NguiController.instance.GetTouchActionButton(_bgFarm.id);
				_touchActionButton.SetForegroundSprite("HudBgMenuIcon_Nectar");
				_touchActionButton.AddTouchActionHandler(RunTouchAction);
				_touchActionButton.SetBackgroundState(_bgFarm.bgData.isNectarStorageFull == false);		
				_touchActionButton.Activate(true);
			}

			_oldIsNectarStorageFull = _bgFarm.bgData.isNectarStorageFull;
	
			// Moves the button to touchActionButtonPos, converted from world to NGUI space, on
			// every call.
			NguiController.instance.TransformWorldToNGUI(_touchActionButton.transform, touchActionButtonPos);
				
			// Returns false after showing the button, and true only when the base succeeded and
			// another UI type is active.
			return false;
		}

		return true;
	}

	/// <summary>
	/// Updates resource state of object.
	/// </summary>
	public override void UpdateResourceState()
	{
		// The fill ratio of 45 nectar in 50 capacity is 0.9. Config rates are percentages, so
		// bgFarmFullRate 80 becomes 0.8, and 0.9 selects sprite "02".
		float currentStoreRate = (float)_bgFarm.nectar / _bgFarm.nectarCapacity;
		if (_emptyFarmTrm == null || _farmStateSprite == null)
		{
			return;
		}

		// Thresholds are tested from highest down, so the first match wins; below bgFarmEmptyRate
		// none matches and the farm sprites are left as they were.
		if (currentStoreRate >= ConfigDataTable.instance.bgFarmFullRate / 100f)
		{
			_farmStateSprite.gameObject.SetActive(true);
			_emptyFarmTrm.gameObject.SetActive(false);
			_farmStateSprite.mainAnimationId = "02";
			_farmStateSprite.SetSprite("02");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgFarmHalfRate / 100f)
		{
			_farmStateSprite.gameObject.SetActive(true);
			_emptyFarmTrm.gameObject.SetActive(false);
			_farmStateSprite.mainAnimationId = "01";
			_farmStateSprite.SetSprite("01");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgFarmEmptyRate / 100f)
		{
			// The lowest matched range hides the normal sprite and shows the empty child instead.
			_farmStateSprite.gameObject.SetActive(false);
			_emptyFarmTrm.gameObject.SetActive(true);
		}

		//보석볏단

		if (_saddleBagSprite == null)
		{
			return;
		}

		// The sack uses the general resource rates rather than the farm rates and, unlike the farm
		// sprites, is hidden below the empty rate.
		if (currentStoreRate >= ConfigDataTable.instance.bgResourceFullRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "03";
			_saddleBagSprite.SetSprite("03");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgResourceHalfRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId  = "02";
			_saddleBagSprite.SetSprite("02");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgResourceEmptyRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "01";
			_saddleBagSprite.SetSprite("01");
		}
		else
		{
			_saddleBagSprite.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Same sack logic as the end of UpdateResourceState, but the rate comes from the caller rather
	/// than from stored nectar, and the farm sprites are left alone.
	/// </summary>
	public override void UpdatePlunderedResourceState(float currentStoreRate)
	{
		if(_saddleBagSprite == null)
		{	
			return;
		}

		if (currentStoreRate >= ConfigDataTable.instance.bgResourceFullRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "03";
			_saddleBagSprite.SetSprite("03");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgResourceHalfRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId  = "02";
			_saddleBagSprite.SetSprite("02");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgResourceEmptyRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "01";
			_saddleBagSprite.SetSprite("01");
		}
		else
		{
			_saddleBagSprite.gameObject.SetActive(false);
		}
	}

	//젤리 터치시 말풍선 이펙트
	void PlayEffectCollectNectar(BgStorage bgStorage, int bgStorageCount)
	{
		// 거두기 버튼 누르는 이펙트
		Vector3 v3StartPoint = centerPoint;
		// The spark is raised 0.3 above the center plus three times the camera offset that every
		// particle here also gets.
		JEffect.instance.Play("Bg_TouchSpark", v3StartPoint + QuarterMapSubController.QUATER_CAMERA_POS * 3f + new Vector3(0f, 0.3f, 0f), Quaternion.identity, Vector3.one);

		if (Settings.instance.sound && AudioController.IsValidAudioID("CollectNectar"))
		{
			AudioController.Play("CollectNectar");
		}

		// 젤리 튀는 이펙트
		for (int i = 0; i < effectNames.Length; ++i)
		{
			// This is integer division: one storage gives 7 per name, 21 in all; three storages
			// give 2 per name; more than seven give none.
			for (int j = 0; j < EFFECT_COUNT / bgStorageCount; j++)
			{
				Vector3 v3TargetPosition = Vector3.zero;
				// Start points scatter up to 1 unit around the center in x and z, with y set to 0.
				v3TargetPosition.x = v3StartPoint.x + UnityEngine.Random.Range(-1f, 1f);
				v3TargetPosition.z = v3StartPoint.z + UnityEngine.Random.Range(-1f, 1f);

				GameObject go = JEffect.instance.Play(effectNames[i], v3TargetPosition + QuarterMapSubController.QUATER_CAMERA_POS * 3f, Quaternion.identity, Vector3.one);

				JTransform_PositionYCurve jCurve = go.GetComponent<JTransform_PositionYCurve>();

				jCurve.yCurve = JCurve.GetCurve("CollectNectar");
				// A random height multiplier and duration vary each particle's arc. The target is
				// the storage center jittered by up to 0.5 in x and z, and targetPosition's y is
				// not set here.
				jCurve.multiplyCurve = UnityEngine.Random.Range(5f, 13f);
				jCurve.speedCurve = JCurve.GetCurve("CollectSpeed");

				jCurve.isTargetLocalPosition = false;
				jCurve.tweenTime = UnityEngine.Random.Range(1.5f, 2f);
				jCurve.targetPosition.x = bgStorage.compBgObject.centerPoint.x + UnityEngine.Random.Range(-0.5f, 0.5f);
				jCurve.targetPosition.z = bgStorage.compBgObject.centerPoint.z + UnityEngine.Random.Range(-0.5f, 0.5f);
				jCurve.PlayFromCurrentPosition();
			}
		}
		
		// 효과 플레이
		PlayEffectCollectNectarToNectarStorage(bgStorage);
	}

	/// <summary>
	/// Plays effects on collecting nectar to nectar storage.
	/// </summary>
	/// <param name="bgStorage">bg storage</param>
	void PlayEffectCollectNectarToNectarStorage(BgStorage bgStorage)
	{
		StartCoroutine(RPlayEffectCollectNectarToNectarStorage(bgStorage));
	}
	
	IEnumerator RPlayEffectCollectNectarToNectarStorage(BgStorage bgStorage)
	{
		// Waits 1.2 seconds, inside the 1.5 to 2 second particle flight, then sparkles on the
		// storage. After another 0.3 seconds it pulses the storage and plays the take sound.
		yield return new WaitForSeconds(1.2f);

		JEffect.instance.Play(
				"Bg_BlingBling",
				bgStorage.compBgStorage.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS,
				Quaternion.identity,
				Vector3.one
			);
		
		yield return new WaitForSeconds(0.3f);
		bgStorage.compBgStorage.centerGo.GetComponent<JTransform_ScaleCurve>().Play();
		
		if (Settings.instance.sound && AudioController.IsValidAudioID("TakeNectar"))
		{
			AudioController.Play("TakeNectar");
		}
	}

	//---------------------------------
	// Unity hook-ins
	//---------------------------------
	/// <summary>
	/// Updates rendering
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// In build mode the sprites follow the nectar level every frame; in other modes only Init
		// and UpdatePlunderedResourceState change them in this class.
		if(Main.instance.gameMode == Main.GameModeType.BUILD) 			// 건설 mode에서만 실행.
			UpdateResourceState();			
	}

	protected override void OnDestroy()
	{
		_bgFarm = null;
		_emptyFarmTrm = null;
		_farmStateSprite = null;
		_saddleBagSprite = null;

		base.OnDestroy();
	}

}
