/*
 * Drives a farm's visuals on the map and its harvest feedback. On Init it makes the farm's harvest
 * callback the touch action, finds the empty, normal and sack child visuals, sets their state and,
 * in build mode, preallocates the nectar effects. UpdateResourceState picks the farm and sack
 * sprites from the ratio of nectar to capacity, checked against configured percentage thresholds;
 * in build mode it also runs on every UpdateMono. Harvest plays a bounce, nectar particles flying
 * toward each storage and a floating amount label, and a coroutine finishes each storage's part
 * after a delay. The information UI methods decide whether to show the harvest button, and they
 * rebuild it when the storage-full flag changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.SubController;
using RenriVo.GUI;



namespace Player
{
	namespace Bg
	{
		public sealed class CompBgFarm : CompBgResource
		{
			/// <summary>
			/// Total particles per effect name for one harvest, split across the target storages by
			/// integer division.
			/// </summary>
			const int EFFECT_COUNT = 7;
			/// <summary>
			/// Each name is preallocated EFFECT_COUNT times in build mode, so 3 × 7 = 21 instances
			/// in all.
			/// </summary>
			static readonly string[] effectNames = new string[]{ "CollectNectar01", "CollectNectar02", "CollectNectar03" };

			BgFarm _bgFarm;
			Transform _emptyFarmTrm;
			JSprite _farmStateSprite;
			JSpritePlane _saddleBagSprite;
			/// <summary>
			/// Storage-full flag as seen on the previous ActivateInformationUi call; a change
			/// forces the button to be fetched and styled again.
			/// </summary>
			bool _oldIsNectarStorageFull;

			public override void Init (BgObject bgObject)
			{
				// The cast runs before base.Init, and the next lines dereference the result, so
				// bgObject must be a BgFarm.
				_bgFarm = bgObject as BgFarm;

				base.Init (bgObject);
				this.OnTouchAction = _bgFarm.HarvestCallback;

				// resourceGo is only usable after base.Init. If this check or the later null
				// checks fail, Init ends early and skips the first state update and the effect
				// allocation.
				_emptyFarmTrm = resourceGo.transform.Find ("empty");
				if (_emptyFarmTrm == null)
					return;

				_farmStateSprite = resourceGo.transform.Find ("normal").GetComponent<JSprite> ();
				if (_farmStateSprite == null)
					return;

				_saddleBagSprite = resourceGo.transform.Find ("bg_resource_farm_sack_Prefab").GetComponentsInChildren<JSpritePlane> (true).ElementAt (0);
				if (_saddleBagSprite == null)
					return;

				UpdateResourceState ();

				if (Main.instance.gameMode == Main.GameModeType.BUILD) {
					for (int i = 0; i < effectNames.Length; ++i) {
						JEffect.instance.Allocate(effectNames[i], EFFECT_COUNT);
					}						
				}
			}

			/// <summary>
			/// A null list does nothing. An empty list still plays the bounce and the label,
			/// because the per-storage loop simply runs zero times.
			/// </summary>
			public void Harvest (List<BgStorage> bgStorages)
			{
				if (bgStorages == null)
					return;

				if (_bgFarm.resourcesCnt > 0) {
					centerGo.GetComponent<JTransform_ScaleCurve>().Play();

					foreach(BgStorage bgStorage in bgStorages)
						PlayEffectCollectNectar (bgStorage, bgStorages.Count);

					// The label shows the base amount and, when there is a bonus, the bonus apart
					// from it: resourcesCnt 120 with resourcesBonus 20 gives "100 + 20".
					string text = (_bgFarm.resourcesCnt - _bgFarm.resourcesBonus).ToString();
					if(_bgFarm.resourcesBonus > 0)
						text = string.Format("{0} + {1}", text, _bgFarm.resourcesBonus);

					// Colour components are written on a 0–255 scale and divided down to Unity's
					// 0–1 range.
					NguiController.instance.CreateUIGoldNectarGem(_bgFarm, text, new Color(255.0f / 255.0f, 117.0f / 255.0f, 33.0f / 255.0f));
				}

				// This runs even when nothing was collected, so the information UI is removed
				// either way.
				NguiController.instance.DestroyInformationUi(_bgFarm.id, false);
			}

			/// <summary>
			/// Sets infoUiType to the harvest button only when the base check passes, the time
			/// since lastTimeHarvest has reached harvestButtonRegenTime and there is nectar to
			/// collect; otherwise infoUiType keeps whatever the base set.
			/// </summary>
			protected override bool UpdateInformationUi ()
			{
				if (!base.UpdateInformationUi ())
					return false;

				if (JWWW.instance.serverTimestamp.GetDuration (_bgFarm.lastTimeHarvest) >= ConfigDataTable.instance.harvestButtonRegenTime && _bgFarm.nectar > 0)
					infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;

				return true;
			}

			/// <summary>
			/// Returns false when the base declines or after the harvest button has been shown;
			/// returns true only when infoUiType is something other than the button.
			/// </summary>
			public override bool ActivateInformationUi ()
			{
				if (!base.ActivateInformationUi ())
					return false;
				
				if (infoUiType == InfoUiType.TOUCH_ACITON_BUTTON) {
					// The button is configured on first use and again whenever the storage-full
					// flag flips, so its background matches. Each such pass adds RunTouchAction as
					// a handler again.
					if (_touchActionButton == null || _oldIsNectarStorageFull != _bgFarm.bgData.isNectarStorageFull) {
						_touchActionButton = NguiController.instance.GetTouchActionButton (_bgFarm.id);
						_touchActionButton.SetForegroundSprite ("HudBgMenuIcon_Nectar", 0.6f, 0.6f);
						_touchActionButton.AddTouchActionHandler (RunTouchAction);
						// Passes true only while the nectar storage is not full.
						_touchActionButton.SetBackgroundState (!_bgFarm.bgData.isNectarStorageFull);
						_touchActionButton.Activate (true);
					}
					_oldIsNectarStorageFull = _bgFarm.bgData.isNectarStorageFull;
					// The button is placed again on every call, at touchActionButtonPos converted
					// from world space to NGUI space.
					NguiController.instance.TransformWorldToNGUI (_touchActionButton.transform, touchActionButtonPos);
				}
				else
					return true;

				return false;
			}

			public override void UpdateResourceState ()
			{
				// The ratio lies in 0–1, and the thresholds are percentages, which is why they are
				// scaled by 0.01. For example, 60 nectar out of 100 gives 0.6; with a half rate of
				// 50 and a full rate of 100, that shows sprite "01". A capacity of zero yields
				// Infinity or NaN from float division rather than an exception.
				float nectarPercent = (float)_bgFarm.nectar / (float)_bgFarm.nectarCapacity;

				if (_emptyFarmTrm == null || _farmStateSprite == null)
					return;

				// The farm tiers are tested from full downward. Below the empty rate none of them
				// match, and the farm visuals keep their previous state.
				if (nectarPercent >= ConfigDataTable.instance.bgFarmFullRate * 0.01f) {
					_farmStateSprite.gameObject.SetActive (true);
					_emptyFarmTrm.gameObject.SetActive (false);

					_farmStateSprite.mainAnimationId = "02";
					_farmStateSprite.SetSprite ("02");
				}
				else if (nectarPercent >= ConfigDataTable.instance.bgFarmHalfRate * 0.01f) {
					_farmStateSprite.gameObject.SetActive (true);
					_emptyFarmTrm.gameObject.SetActive (false);

					_farmStateSprite.mainAnimationId = "01";
					_farmStateSprite.SetSprite ("01");
				}
				else if (nectarPercent >= ConfigDataTable.instance.bgFarmEmptyRate * 0.01f) {
					_farmStateSprite.gameObject.SetActive (false);
					_emptyFarmTrm.gameObject.SetActive (true);
				}

				// The sack uses its own resource thresholds and is hidden when the ratio is below
				// the empty rate.
				if (_saddleBagSprite == null)
					return;

				if (nectarPercent >= ConfigDataTable.instance.bgResourceFullRate * 0.01f) {
					_saddleBagSprite.gameObject.SetActive (true);
					_saddleBagSprite.mainSpriteId = "03";
					_saddleBagSprite.SetSprite ("03");
				}
				else if (nectarPercent >= ConfigDataTable.instance.bgResourceHalfRate * 0.01f) {
					_saddleBagSprite.gameObject.SetActive (true);
					_saddleBagSprite.mainSpriteId = "02";
					_saddleBagSprite.SetSprite ("02");
				}
				else if (nectarPercent >= ConfigDataTable.instance.bgResourceEmptyRate * 0.01f) {
					_saddleBagSprite.gameObject.SetActive (true);
					_saddleBagSprite.mainSpriteId = "01";
					_saddleBagSprite.SetSprite ("01");
				}
				else
					_saddleBagSprite.gameObject.SetActive (false);
			}

			/// <summary>
			/// Uses the same sack tiers as UpdateResourceState, but driven by a store rate passed
			/// in rather than the farm's own nectar; the farm sprite is left untouched.
			/// </summary>
			public override void UpdatePlunderedResourceState (float currentStoreRate)
			{
				if (_saddleBagSprite == null)
					return;

				if (currentStoreRate >= ConfigDataTable.instance.bgResourceFullRate * 0.01f) {
					_saddleBagSprite.gameObject.SetActive (true);
					_saddleBagSprite.mainSpriteId = "03";
					_saddleBagSprite.SetSprite ("03");
				}
				else if (currentStoreRate >= ConfigDataTable.instance.bgResourceHalfRate * 0.01f) {
					_saddleBagSprite.gameObject.SetActive (true);
					_saddleBagSprite.mainSpriteId = "02";
					_saddleBagSprite.SetSprite ("02");
				}
				else if (currentStoreRate >= ConfigDataTable.instance.bgResourceEmptyRate * 0.01f) {
					_saddleBagSprite.gameObject.SetActive (true);
					_saddleBagSprite.mainSpriteId = "01";
					_saddleBagSprite.SetSprite ("01");
				}
				else
					_saddleBagSprite.gameObject.SetActive (false);
			}

			/// <summary>
			/// Spawns the particles for one storage. Each effect name gets EFFECT_COUNT /
			/// bgStorageCount copies, so 2 storages give 3 per name (9 in all), and more than 7
			/// storages give none. The spark and the sound play once per call.
			/// </summary>
			void PlayEffectCollectNectar (BgStorage bgStorage, int bgStorageCount)
			{
				Vector3 v3Position = centerPoint;

				// Play touch effect.
				JEffect.instance.Play("Bg_TouchSpark", v3Position + QuarterMapSubController.QUATER_CAMERA_POS * 3 + new Vector3 (0.0f, 0.3f, 0.0f), Quaternion.identity, Vector3.one);

				if (Settings.instance.sound)
					AudioController.Play ("CollectNectar");

				// Play resource collect effect.
				for (int i = 0; i < effectNames.Length; ++i) {
					for (int j = 0; j < EFFECT_COUNT / bgStorageCount; ++j) {
						// The start point is randomised within ±1 of the centre on x and z, with y
						// left at 0 before the camera offset is added.
						Vector3 v3Position2 = Vector3.zero;
						v3Position2.x = v3Position.x + Random.Range(-1.0f, 1.0f);
						v3Position2.z = v3Position.z + Random.Range(-1.0f, 1.0f);

						// Like the spark, the particle is offset by three times QUATER_CAMERA_POS.
						GameObject effectGo = JEffect.instance.Play (effectNames [i], v3Position2 + QuarterMapSubController.QUATER_CAMERA_POS * 3, Quaternion.identity, Vector3.one);
						JTransform_PositionYCurve jTransformCollectNectarEffect = effectGo.GetComponent<JTransform_PositionYCurve> ();
						jTransformCollectNectarEffect.yCurve = JCurve.GetCurve ("CollectNectar");
						jTransformCollectNectarEffect.multiplyCurve = Random.Range (5.0f, 13.0f);
						jTransformCollectNectarEffect.speedCurve = JCurve.GetCurve ("CollectSpeed");
						jTransformCollectNectarEffect.isTargetLocalPosition = false;
						jTransformCollectNectarEffect.tweenTime = Random.Range (1.5f, 2.0f);
						// Only x and z of the target are set, to within ±0.5 of the storage
						// centre; the target's y keeps the value the effect already held.
						jTransformCollectNectarEffect.targetPosition.x = bgStorage.compBgObject.centerPoint.x + Random.Range (-0.5f, 0.5f);
						jTransformCollectNectarEffect.targetPosition.z = bgStorage.compBgObject.centerPoint.z + Random.Range (-0.5f, 0.5f);
						jTransformCollectNectarEffect.PlayFromCurrentPosition ();
					}
				}

				// Starts the storage-side sequence for this storage, which runs alongside the
				// flying particles.
				PlayEffectCollectNectarToNectarStorage (bgStorage);
			}

			void PlayEffectCollectNectarToNectarStorage (BgStorage bgStorage)
			{
				StartCoroutine (RPlayEffectCollectNectarToNectarStorage (bgStorage));
			}

			/// <summary>
			/// After 1.2 s it plays a sparkle at the storage, then after another 0.3 s it bounces
			/// the storage and plays the save sound. The coroutine runs on this component, so
			/// destroying it or deactivating its GameObject ends the sequence.
			/// </summary>
			IEnumerator RPlayEffectCollectNectarToNectarStorage (BgStorage bgStorage)
			{
				yield return new WaitForSeconds (1.2f);

				// Play effect.
				JEffect.instance.Play("Bg_BlingBling", bgStorage.compBgStorage.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);
				yield return new WaitForSeconds (0.3f);

				// Play scale animation;
				bgStorage.compBgStorage.centerGo.GetComponent<JTransform_ScaleCurve>().Play();

				if (Settings.instance.sound)
					AudioController.Play ("SaveNectar");
			}

			/// <summary>
			/// In build mode the farm and sack sprites are refreshed every update, so they follow
			/// changes in nectar.
			/// </summary>
			protected override void UpdateMono ()
			{
				base.UpdateMono ();

				if (Main.instance.gameMode == Main.GameModeType.BUILD) {
					UpdateResourceState ();
				}
			}

			protected override void OnDestroy ()
			{
				_bgFarm = null;
				_emptyFarmTrm = null;
				_farmStateSprite = null;
				_saddleBagSprite = null;

				base.OnDestroy ();
			}
		}
	}
}
