/*
 * Drives the gold mine's chest sprite from its stored gold and plays the harvest presentation.
 * Init caches the mine, wires its harvest callback as the touch action and finds the chest sprite
 * under the child named after the resource. It also collects all child sprite planes for pausing,
 * sets the first state and pre-allocates particles in build mode. Update refreshes the chest every
 * frame in build mode. Harvest bursts gold particles outward, and a coroutine later tweens them
 * into each storage before its sparkle, pulse and sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Bg;

/// <summary>
/// 골드 채집 상태에 관련된 sprite를 갖는 component
/// </summary>
public sealed class CompBgGoldMine : CompBgResource
{
	// Fields
	//--------------------------------
	Player.Bg.BgGoldMine _bgGoldMine;

	private const int EFFECT_COUNT = 7; //아래의 namesEffct의 원소의 수 x (젤라틴의 최대 채집량 / 3)
	static readonly string[] effectNames = {
		"CollectGold01",
		"CollectGold02",
		"CollectGold03",
	};

	//sprite
	JSpritePlane _goldBoxSprite;				//보석상자 스프라이트
	/// <summary>
	/// Every JSpritePlane under this object at Init; AnimationStop and AnimationStart pause and
	/// resume them together.
	/// </summary>
	JSpritePlane[] _jSpritePlanes;

	// 채집시 변화되는 상태
	bool _oldIsGoldStorageFull = false;
	// Methods
	//--------------------------------

	public override void Init(BgObject bgObject)
	{
		_bgGoldMine = bgObject as BgGoldMine;
		base.Init(bgObject);
		OnTouchAction = _bgGoldMine.HarvestCallback;

		// 보석 상자
		Transform tr = resourceGo.transform.FindChild(_bgResourceTable.resourceName + "_Prefab");
		if (tr != null)
		{
			_goldBoxSprite = tr.GetComponentInChildren<JSpritePlane>();
		}

		// Gathered before AnimationStop below, which iterates this array.
		_jSpritePlanes = GetComponentsInChildren<JSpritePlane>();

		UpdateResourceState();
		if(Main.instance.gameMode == Main.GameModeType.BUILD)		//건설 mode에서만 실행
		{
			for (int i = 0; i < effectNames.Length; i++)
			{
				JEffect.instance.Allocate(effectNames[i], EFFECT_COUNT);
			}
		}

		// A mine under upgrade starts with its sprite animations paused.
		if (_bgGoldMine.isBeingUpgraded)
		{
			AnimationStop();
		}
	}

	/// <summary>
	/// 연료 수집에 관련된 코드 이펙트 스레드
	/// </summary>
	public void Harvest(List<BgStorage> bgStorages)
	{
		// Skips all work on a null list or after OnDestroy cleared the mine. Nothing collected
		// still closes the information UI.
		if (bgStorages != null && _bgGoldMine != null)
		{
			if (_bgGoldMine.resourcesCnt > 0)
			{
				JTransform_ScaleCurve scaleCurve = centerGo.GetComponent<JTransform_ScaleCurve>();
				if (scaleCurve != null)
				{
					scaleCurve.Play();
				}
				
				foreach (BgStorage bgStorage in bgStorages)
				{
					PlayEffectCollectGold(bgStorage, bgStorages.Count);
				}

				// For example, resourcesCnt 300 with resourcesBonus 50 shows "250 + 50".
				string sProduction = (_bgGoldMine.resourcesCnt - _bgGoldMine.resourcesBonus).ToString();
				if(_bgGoldMine.resourcesBonus > 0)
					sProduction = string.Format("{0} + {1}", sProduction, _bgGoldMine.resourcesBonus);
				
				NguiController.instance.CreateUIGoldNectarGem(_bgGoldMine, sProduction, new Color(1f, 237.0f / 255.0f, 0.0f));
			}
			NguiController.instance.DestroyInformationUi(_bgGoldMine.id, false);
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

		// The harvest button is picked once harvestButtonRegenTime has passed since the last
		// harvest and some gold is stored.
		if (JWWW.instance.serverTimestamp.GetDuration(_bgGoldMine.lastTimeHarvest) >= ConfigDataTable.instance.harvestButtonRegenTime &&
			_bgGoldMine.gold > 0)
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
			// The button is rebuilt when missing or when the gold-storage-full flag flipped, so
			// its background matches the flag; the flag is saved right after.
			if(_touchActionButton == null || _oldIsGoldStorageFull != _bgGoldMine.bgData.isGoldStorageFull)
			{
				_touchActionButton = NguiController.instance.GetTouchActionButton(_bgGoldMine.id);
				_touchActionButton.SetForegroundSprite("HudBgMenuIcon_Gold");
				_touchActionButton.AddTouchActionHandler(RunTouchAction);
				_touchActionButton.SetBackgroundState(_bgGoldMine.bgData.isGoldStorageFull == false);
				_touchActionButton.Activate(true);
			}

			_oldIsGoldStorageFull = _bgGoldMine.bgData.isGoldStorageFull;

			NguiController.instance.TransformWorldToNGUI(_touchActionButton.transform, touchActionButtonPos);

			// Returns false after handling the button, and true only for other UI types.
			return false;
		}

		return true;
	}

	/// <summary>
	/// Updates resource state of object.
	/// </summary>
	public override void UpdateResourceState()
	{
		if (_goldBoxSprite == null)
		{
			return;
		}

		// For example, 900 of 1000 gold is 0.9, compared against config percentages divided by
		// 100.
		float currentStoreRate = (float)_bgGoldMine.gold / _bgGoldMine.goldCapacity;

		if (currentStoreRate >= ConfigDataTable.instance.bgResourceFullRate / 100f)
		{
			_goldBoxSprite.gameObject.SetActive(true);
			_goldBoxSprite.mainSpriteId = "03";
			_goldBoxSprite.SetSprite("03");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgResourceHalfRate / 100f)
		{
			_goldBoxSprite.gameObject.SetActive(true);
			_goldBoxSprite.mainSpriteId  = "02";
			_goldBoxSprite.SetSprite("02");
		}
		else
		{
			// Unlike the farm there is no empty threshold: anything below the half rate, zero
			// included, shows "01".
			_goldBoxSprite.gameObject.SetActive(true);
			_goldBoxSprite.mainSpriteId = "01";
			_goldBoxSprite.SetSprite("01");
		}
	}

	/// <summary>
	/// Uses the caller's rate; below bgResourceEmptyRate nothing changes, so the chest keeps its
	/// previous sprite.
	/// </summary>
	public override void UpdatePlunderedResourceState(float currentStoreRate)
	{
		if (_goldBoxSprite == null)
		{
			return;
		}

		if (currentStoreRate >= ConfigDataTable.instance.bgResourceFullRate / 100f)
		{
			_goldBoxSprite.gameObject.SetActive(true);
			_goldBoxSprite.mainSpriteId = "03";
			_goldBoxSprite.SetSprite("03");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgResourceHalfRate / 100f)
		{
			_goldBoxSprite.gameObject.SetActive(true);
			_goldBoxSprite.mainSpriteId  = "02";
			_goldBoxSprite.SetSprite("02");
		}
		else if (currentStoreRate >= ConfigDataTable.instance.bgResourceEmptyRate / 100f)
		{
			_goldBoxSprite.gameObject.SetActive(true);
			_goldBoxSprite.mainSpriteId = "01";
			_goldBoxSprite.SetSprite("01");
		}
	}

	void PlayEffectCollectGold(BgStorage bgStorage, int bgStorageCount)
	{
		// 거두기 버튼 누르는 이펙트
		Vector3 v3StartPoint = centerPoint;
		JEffect.instance.Play("Bg_TouchSpark", v3StartPoint + QuarterMapSubController.QUATER_CAMERA_POS * 3f + new Vector3(0f, 0.3f, 0f), Quaternion.identity, Vector3.one);

		if (Settings.instance.sound && AudioController.IsValidAudioID("CollectGold"))
		{
			AudioController.Play("CollectGold");
		}

		// 골드 튀는 이펙트
		List<GameObject> collectGolds = new List<GameObject>();
		for (int i = 0; i < effectNames.Length; ++i)
		{
			// This is integer division: one storage emits 7 particles per name, 21 in all, while
			// two storages get 3 per name each.
			for (int j = 0; j < EFFECT_COUNT / bgStorageCount; j++)
			{
				// All particles spawn at one point scaled to 0.7, then fly out to targets up to 5
				// units away in x and z, with the camera offset added.
				GameObject go = JEffect.instance.Play(effectNames[i], v3StartPoint + QuarterMapSubController.QUATER_CAMERA_POS * 3f, Quaternion.identity, Vector3.one * 0.7f);

				JTransform_PositionYCurve jCurve = go.GetComponent<JTransform_PositionYCurve>();

				jCurve.yCurve = JCurve.GetCurve("CollectGold");
				jCurve.multiplyCurve = UnityEngine.Random.Range(5f, 13f);
				jCurve.speedCurve = JCurve.GetCurve("CollectSpeed");

				jCurve.isTargetLocalPosition = false;
				jCurve.tweenTime = UnityEngine.Random.Range(1.5f, 2f);
				// targetPosition is reset first, so its y is 0 before the offset is added.
				jCurve.targetPosition = Vector3.zero;
				jCurve.targetPosition.x = v3StartPoint.x + UnityEngine.Random.Range(-5f, 5f);
				jCurve.targetPosition.z = v3StartPoint.z + UnityEngine.Random.Range(-5f, 5f);
				jCurve.targetPosition += QuarterMapSubController.QUATER_CAMERA_POS * 3f;
				jCurve.PlayFromCurrentPosition();

				// Kept so the coroutine can move these same objects into the storage.
				collectGolds.Add(jCurve.gameObject);

			}
		}
		// 골드 스토리지 이펙트
		PlayEffectCollectGoldToGoldStorage(collectGolds, bgStorage);
	}

	/// <summary>
	/// Plays effects on collecting gold to gold storage.
	/// </summary>
	/// <param name="collectGolds">collect gold effect gameobjects</param>
	/// <param name="bgStorage">bg storage</param>
	void PlayEffectCollectGoldToGoldStorage(List<GameObject> collectGolds, BgStorage bgStorage)
	{
		StartCoroutine(CRPlayEffectCollectGoldToGoldStorage(collectGolds, bgStorage));
	}

	IEnumerator CRPlayEffectCollectGoldToGoldStorage(List<GameObject> collectGolds, BgStorage bgStorage)
	{
		// After 1.5 seconds, the earliest end of the 1.5 to 2 second flight, each particle gets an
		// iTween move to the storage center lasting 0.2 to 0.5 seconds.
		yield return new WaitForSeconds(1.5f);

		Vector3 v3TargetPosition = bgStorage.compBgStorage.centerPoint;
		foreach (GameObject go in collectGolds)
		{
			iTween.MoveTo(go, iTween.Hash(
				"x", v3TargetPosition.x,
				"y", v3TargetPosition.y,
				"z", v3TargetPosition.z,
				"easeType", iTween.EaseType.easeInOutSine,
				"time", UnityEngine.Random.Range(0.2f, 0.5f)
			));
		}

		JEffect.instance.Play(
			"Bg_BlingBling",
			bgStorage.compBgObject.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS,
			Quaternion.identity,
			Vector3.one
		);
		
		// After 0.3 seconds more the storage pulses, and the take sound plays if sound is on and
		// the clip exists.
		yield return new WaitForSeconds(0.3f);
		bgStorage.compBgStorage.centerGo.GetComponent<JTransform_ScaleCurve>().Play();
		if (Settings.instance.sound && AudioController.IsValidAudioID("TakeGold"))
		{
			AudioController.Play("TakeGold");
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

		if(Main.instance.gameMode == Main.GameModeType.BUILD) 			// 건설 mode에서만 실행.
			UpdateResourceState();			
	}

	protected override void OnDestroy()
	{
		_bgGoldMine = null;
		_goldBoxSprite = null;
		_jSpritePlanes = null;

		base.OnDestroy();
	}

	protected override void AnimationStart()
	{
		base.AnimationStart();
		// Both animation overrides toggle paused on every cached plane, so they depend on Init
		// having filled _jSpritePlanes.
		foreach (JSpritePlane jSpritePlane in _jSpritePlanes)
		{
			jSpritePlane.paused = false;
		}
	}

	protected override void AnimationStop()
	{
		base.AnimationStop();
		foreach (JSpritePlane jSpritePlane in _jSpritePlanes)
		{
			jSpritePlane.paused = true;
		}
	}
}
