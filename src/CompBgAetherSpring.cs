/*
 * Drives the scene object for an aether spring: it mirrors the stored aether fill level in its
 * sprites, plays the collection animation when a harvest hands it storages, and shows a touch
 * button once harvesting is allowed again. Init must run first. It caches three child objects and
 * stops early if any of them is missing. UpdateResourceState and UpdatePlunderedResourceState each
 * check the cached sprites they use before touching them. In build mode Update recomputes the fill
 * sprites every frame. Harvest fans out to one flight effect per storage, and each of those starts
 * a coroutine that finishes the effect at that storage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Player.Bg;
using Player.Bg.Interface;

public sealed class CompBgAetherSpring : CompBgResource
{
	/// <summary>
	/// Particles per effect name, split across all storages of one harvest; also the pool size
	/// reserved per name in build mode, so the 3 names reserve 21 effects.
	/// </summary>
	private const int EFFECT_COUNT = 7;

	/// <summary>
	/// Typed view of the data object passed to Init; null if that object is not a BgAetherSpring.
	/// </summary>
	private Player.Bg.BgAetherSpring _bgAether;

	// ----- Resource State -------
	private static readonly string[] effectNames = { "CollectNectar01"
		, "CollectNectar02"
		, "CollectNectar03"
	};
	
	/// <summary>
	/// Child named "empty", shown instead of the state sprite when the rate is below the half
	/// threshold but at or above the empty threshold.
	/// </summary>
	private Transform _emptyAetherTrm;
	private JSprite _aetherStateSprite;
	private JSpritePlane _saddleBagSprite;

	/// <summary>
	/// Storage-full flag seen on the previous ActivateInformationUi call; a change forces the touch
	/// button to be rebuilt so its background matches.
	/// </summary>
	private bool _oldIsNectarStorageFull = false;

	//! Init
	public override void Init(Player.Bg.BgObject bgObject)
	{
		// Stored before base.Init runs; the delegate assignment below dereferences it.
		_bgAether = bgObject as Player.Bg.BgAetherSpring;
		base.Init(bgObject);

		// Delegate
		OnTouchAction = _bgAether.HarvestCallback;

		// Each missing child ends Init here, which also skips the first UpdateResourceState and
		// the effect pre-allocation.
		_emptyAetherTrm = resourceGo.transform.Find("empty");
		if(_emptyAetherTrm == null)
		{
			return;
		}
		_aetherStateSprite = resourceGo.transform.Find("normal").GetComponent<JSprite>();
		if(_aetherStateSprite == null)
		{
			return;
		}
		// Takes the first JSpritePlane under the sack prefab, including inactive ones because of
		// the true argument.
		_saddleBagSprite = resourceGo.transform.Find("bg_resource_farm_sack_Prefab").GetComponentsInChildren<JSpritePlane>(true).ElementAt(0);
		if(_saddleBagSprite == null)
		{
			return;
		}

		//Update Resource State by resource rate
		UpdateResourceState();
		//Caching effect for build mode
		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			// Reserves 7 instances of each of the 3 flight effects in the pool.
			for (int i = 0; i < effectNames.Length; ++i)
			{
				JEffect.instance.Allocate(effectNames[i], EFFECT_COUNT);
			}
		}
	} // Init

	//!---------------------------------------------------------------------------
	//! CompBgAetherSpring
	//!---------------------------------------------------------------------------
	public void Harvest(List<Player.Bg.BgStorage> bgStorages)
	{
		// A null list does nothing at all; an empty list skips the per-storage effects but still
		// pulses, shows the amount and closes the information UI.
		if (bgStorages != null)
		{
			// When nothing was collected there is no pulse, effect or floating text, but the
			// information UI is still removed below.
			if (_bgAether.resourcesCnt > 0)
			{
				centerGo.GetComponent<JTransform_ScaleCurve>().Play ();

				// Count is passed so each storage gets its share of particles; the loop only runs
				// with at least one storage, so the later division never divides by zero.
				foreach (Player.Bg.BgStorage bgStorage in bgStorages)
				{
					PlayEffectCollectAether (bgStorage, bgStorages.Count);
				}

				// The base amount excludes the bonus, which is appended separately: 120 collected
				// with a bonus of 20 reads "100 + 20".
				string infoText = (_bgAether.resourcesCnt - _bgAether.resourcesBonus).ToString ();
				if (_bgAether.resourcesBonus > 0)
				{
					infoText = string.Format ("{0} + {1}", infoText, _bgAether.resourcesBonus);
				}
				NguiController.instance.CreateUIGoldNectarGem (_bgAether, infoText, new Color (1f, 117 / 255.0f, 33 / 255.0f));//nectar color
			}

			// Runs whenever a list was passed, even if nothing was collected.
			NguiController.instance.DestroyInformationUi (_bgAether.id, false);
		}
	} // Harvest

	//! UpdateInformationUi
	protected override bool UpdateInformationUi()
	{
		// A base failure returns false before infoUiType is touched here.
		if (!base.UpdateInformationUi())
		{
			return false;
		}

		// Switches to the harvest button once at least harvestButtonRegenTime has passed since the
		// last harvest, by server time, and nectar is above zero; otherwise infoUiType keeps
		// whatever the base set.
		if (JWWW.instance.serverTimestamp.GetDuration(_bgAether.lastTimeHarvest) >= ConfigDataTable.instance.harvestButtonRegenTime && _bgAether.nectar > 0)
		{
			infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;
		}

		return true;
	} // UpdateInformationUi

	//!---------------------------------------------------------------------------
	//! CompBgAetherSpring
	//!---------------------------------------------------------------------------
	public override bool ActivateInformationUi()
	{
		if (!base.ActivateInformationUi())
		{
			return false;
		}

		// For the button type this method handles the UI itself and returns false; true comes back
		// only for other info types after the base succeeds.
		if (infoUiType == InfoUiType.TOUCH_ACITON_BUTTON)
		{
			// The button is rebuilt and reactivated only when none is cached yet or the
			// storage-full flag changed since the last call; otherwise the existing button is only
			// repositioned.
			if (_touchActionButton == null || _oldIsNectarStorageFull != _bgAether.bgData.isNectarStorageFull)
			{
				_touchActionButton = NguiController.instance.GetTouchActionButton(_bgAether.id);
				_touchActionButton.SetForegroundSprite("HudBgMenuIcon_Nectar");
				_touchActionButton.AddTouchActionHandler(RunTouchAction);
				// Background state is the inverse of storage-full.
				_touchActionButton.SetBackgroundState(!_bgAether.bgData.isNectarStorageFull);
				_touchActionButton.Activate(true);
			}
			_oldIsNectarStorageFull = _bgAether.bgData.isNectarStorageFull;

			// Runs on every call, moving the button to the NGUI position that matches
			// touchActionButtonPos.
			NguiController.instance.TransformWorldToNGUI(_touchActionButton.transform, touchActionButtonPos);

			return false;
		}

		return true;
	}
	
	public override void UpdateResourceState()
	{
		// Float division gives the fill fraction, e.g. 45 of 100 gives 0.45. A zero capacity
		// yields Infinity, which counts as full, or NaN when aether is also zero; NaN matches none
		// of the branches below.
		float rate = (float)_bgAether.aether / (float)_bgAether.aetherCapacity;

		if(_emptyAetherTrm == null || _aetherStateSprite == null)
		{
			return;
		}

		//Update Farm State
		if(rate >= ConfigDataTable.instance.bgFarmFullRate / 100f)
		{
			_aetherStateSprite.gameObject.SetActive(true);
			_emptyAetherTrm.gameObject.SetActive(false);

			_aetherStateSprite.mainAnimationId = "02";
			_aetherStateSprite.SetSprite("02");
		}
		else if(rate >= ConfigDataTable.instance.bgFarmHalfRate / 100f)
		{
			_aetherStateSprite.gameObject.SetActive(true);
			_emptyAetherTrm.gameObject.SetActive(false);

			_aetherStateSprite.mainAnimationId = "01";
			_aetherStateSprite.SetSprite("01");
		}
		else if(rate >= ConfigDataTable.instance.bgFarmEmptyRate / 100f)
		{
			// Between the empty and half thresholds the state sprite is hidden and the "empty"
			// child is shown.
			_aetherStateSprite.gameObject.SetActive(false);
			_emptyAetherTrm.gameObject.SetActive(true);
		}

		// The saddle bag is checked separately, so the farm sprites above still update when only
		// the bag is missing.
		if(_saddleBagSprite == null)
		{
			return;
		}

		//Update Saddle Bag State
		if(rate >= ConfigDataTable.instance.bgResourceFullRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "03";
			_saddleBagSprite.SetSprite("03");
		}
		else if(rate >= ConfigDataTable.instance.bgResourceHalfRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "02";
			_saddleBagSprite.SetSprite("02");
		}
		else if(rate >= ConfigDataTable.instance.bgResourceEmptyRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "01";
			_saddleBagSprite.SetSprite("01");
		}
		else
		{
			_saddleBagSprite.gameObject.SetActive(false);
		}
	} // UpdateResourceState

	//!---------------------------------------------------------------------------
	//! CompBgAetherSpring
	//!---------------------------------------------------------------------------
	public override void UpdatePlunderedResourceState(float currentStoreRate)
	{
		// Same saddle bag ladder as UpdateResourceState, but driven by a caller-supplied fraction
		// compared against percent/100 instead of the aether ratio; the farm sprites are left
		// untouched.
		if(_saddleBagSprite == null)
		{
			return;
		}

		//Update Saddle Bag State
		if(currentStoreRate >= ConfigDataTable.instance.bgResourceFullRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "03";
			_saddleBagSprite.SetSprite("03");
		}
		else if(currentStoreRate >= ConfigDataTable.instance.bgResourceHalfRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "02";
			_saddleBagSprite.SetSprite("02");
		}
		else if(currentStoreRate >= ConfigDataTable.instance.bgResourceEmptyRate / 100f)
		{
			_saddleBagSprite.gameObject.SetActive(true);
			_saddleBagSprite.mainSpriteId = "01";
			_saddleBagSprite.SetSprite("01");
		}
		else
		{
			_saddleBagSprite.gameObject.SetActive(false);
		}
	} // UpdatePlunderedResourceState

	#region CollectionAether Effect
	//! CollectEffect
	private void PlayEffectCollectAether(Player.Bg.BgStorage bgStorage, int bgStorageCount)
	{
		Vector3 tempPoint = centerPoint;
		// The spark sits above the spring's center, offset by three times the camera offset plus
		// 0.3 on y.
		JEffect.instance.Play ("Bg_TouchSpark", tempPoint + QuarterMapSubController.QUATER_CAMERA_POS * 3 + new Vector3 (0, 0.3f, 0), Quaternion.identity, Vector3.one);

		if (Settings.instance.sound && AudioController.IsValidAudioID("CollectNectar"))
		{
			AudioController.Play("CollectNectar");
		}

		for (int i = 0; i < effectNames.Length; ++i)
		{
			// Integer division splits the 7 particles per name across storages. One storage gets 7
			// per name (21 in all), two storages get 3 per name each (9 per storage), and eight or
			// more get none, leaving only the spark, the sound and the storage coroutine.
			for (int j = 0; j < EFFECT_COUNT / bgStorageCount; ++j)
			{
				// Starts from zero, so each particle's y is 0 before the camera offset is added;
				// only x and z are jittered, by up to 1 unit around the center.
				Vector3 effectPosition = Vector3.zero;
				effectPosition.x = tempPoint.x + Random.Range(-1f, 1f);
				effectPosition.z = tempPoint.z + Random.Range(-1f, 1f);

				GameObject effectGo = JEffect.instance.Play (effectNames [i], effectPosition + QuarterMapSubController.QUATER_CAMERA_POS * 3, Quaternion.identity, Vector3.one);

				JTransform_PositionYCurve effectCurrve = effectGo.GetComponent<JTransform_PositionYCurve> ();
				// Each flight follows a shared curve scaled by a random 5 to 13, lasts 1.5 to 2
				// seconds and ends within 0.5 units of the storage center on x and z.
				effectCurrve.yCurve = JCurve.GetCurve ("CollectNectar");
				effectCurrve.multiplyCurve = Random.Range (5f, 13f);
				effectCurrve.speedCurve = JCurve.GetCurve ("CollectSpeed");
				effectCurrve.isTargetLocalPosition = false;
				effectCurrve.tweenTime = Random.Range (1.5f, 2f);

				effectCurrve.targetPosition.x = bgStorage.compBgObject.centerPoint.x + Random.Range (-0.5f, 0.5f);
				effectCurrve.targetPosition.z = bgStorage.compBgObject.centerPoint.z + Random.Range (-0.5f, 0.5f);

				effectCurrve.PlayFromCurrentPosition ();
			}
		}

		// Started once per storage, after that storage's particles are launched.
		PlayEffectCollectAetherToAetherStorage(bgStorage);
	} // PlayEffectCollectAether

	//! PlayEffectCollectAetherToAetherStorage
	private void PlayEffectCollectAetherToAetherStorage(Player.Bg.BgStorage bgStorage)
	{
		StartCoroutine(RPlayEffectCollectAetherToAetherStorage(bgStorage));
	} // PlayEffectCollectAetherToAetherStorage

	//! RPlayEffectCollectAetherToAetherStorage
	private IEnumerator RPlayEffectCollectAetherToAetherStorage(Player.Bg.BgStorage bgStorage)
	{
		// The 1.2 s here plus the 0.3 s below puts the storage pulse and sound at 1.5 s, the
		// shortest particle flight time.
		yield return new WaitForSeconds(1.2f);

		JEffect.instance.Play ("Bg_BlingBling", bgStorage.compBgStorage.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);

		yield return new WaitForSeconds(0.3f);

		bgStorage.compBgStorage.centerGo.GetComponent<JTransform_ScaleCurve>().Play();

		if (Settings.instance.sound && AudioController.IsValidAudioID("TakeNectar"))
		{
			AudioController.Play("TakeNectar");
		}
	} // RPlayEffectCollectAetherToAetherStorage
	#endregion

	//!---------------------------------------------------------------------------
	//! CompBgAetherSpring
	//!---------------------------------------------------------------------------
	protected override void Update()
	{
		base.Update();

		// Outside build mode the fill sprites change only when something calls
		// UpdateResourceState, such as Init.
		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			UpdateResourceState();
		}
	} // Update

	protected override void OnDestroy()
	{
		// Drops cached references before the base cleanup.
		_bgAether = null;
		_emptyAetherTrm = null;
		_aetherStateSprite = null;
		_saddleBagSprite = null;
		base.OnDestroy();
	}

} // CompBgAetherSpring
