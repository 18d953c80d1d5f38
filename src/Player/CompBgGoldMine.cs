/*
 * Drives a gold mine's visuals and its harvest feedback. Init makes the mine's harvest callback
 * the touch action, finds the gold-box sprite, caches the sprite planes used for pausing, sets the
 * box state and preallocates the gold effects in build mode. It also pauses animation while the
 * mine is being upgraded. The box tier follows the ratio of gold to capacity and is refreshed on
 * every UpdateMono in build mode. Harvest bounces the mine, scatters gold particles around it that
 * a coroutine later moves into each storage, and shows an amount label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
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
		public sealed class CompBgGoldMine : CompBgResource
		{
			const int EFFECT_COUNT = 7;
			static readonly string[] effectNames = new string[]{ "CollectGold01", "CollectGold02", "CollectGold03" };

			BgGoldMine _bgGoldMine;
			JSpritePlane _goldBoxSprite;
			JSpritePlane[] _jSpritePlanes;
			bool _oldIsGoldStorageFull;

			public override void Init (BgObject bgObject)
			{
				_bgGoldMine = bgObject as BgGoldMine;

				base.Init (bgObject);

				this.OnTouchAction = _bgGoldMine.HarvestCallback;

				// The box is looked up as resourceName plus "_Prefab". If it is missing, the
				// sprite stays null and both state updates do nothing.
				Transform goldBoxTransform = resourceGo.transform.FindChild (_bgResourceTable.resourceName + "_Prefab");
				if (goldBoxTransform != null)
					_goldBoxSprite = goldBoxTransform.GetComponentInChildren<JSpritePlane> ();

				// Cached once here, holding only the planes that are active at Init;
				// AnimationStart and AnimationStop depend on this array.
				_jSpritePlanes = transform.GetComponentsInChildren<JSpritePlane>();

				UpdateResourceState ();

				if (Main.instance.gameMode == Main.GameModeType.BUILD) {
					for (int i = 0; i < effectNames.Length; ++i)
						JEffect.instance.Allocate (effectNames [i], EFFECT_COUNT);
				}

				// Pausing relies on _jSpritePlanes having been filled above.
				if (_bgGoldMine.isBeingUpgraded)
					AnimationStop ();
			}

			public void Harvest (List<BgStorage> bgStorages)
			{
				if (bgStorages == null || _bgGoldMine == null)
					return;

				if (_bgGoldMine.resourcesCnt > 0) {
					JTransform_ScaleCurve scaleCurve = centerGo.GetComponent<JTransform_ScaleCurve> ();
					if (scaleCurve != null)
						scaleCurve.Play ();

					foreach (BgStorage bgStorage in bgStorages)
						PlayEffectCollectGold (bgStorage, bgStorages.Count);

					// For example, resourcesCnt 150 with resourcesBonus 30 gives "120 + 30".
					string text = (_bgGoldMine.resourcesCnt - _bgGoldMine.resourcesBonus).ToString ();
					if (_bgGoldMine.resourcesBonus > 0)
						text = string.Format ("{0} + {1}", text, _bgGoldMine.resourcesBonus);

					NguiController.instance.CreateUIGoldNectarGem (_bgGoldMine, text, new Color (255.0f / 255.0f, 237.0f / 255.0f, 0 / 255.0f));
				}

				NguiController.instance.DestroyInformationUi (_bgGoldMine.id, false);
			}

			protected override bool UpdateInformationUi ()
			{
				if (!base.UpdateInformationUi ())
					return false;
				
				// Shows the harvest button only after harvestButtonRegenTime has passed since the
				// last harvest and while there is gold.
				if (JWWW.instance.serverTimestamp.GetDuration (_bgGoldMine.lastTimeHarvest) >= ConfigDataTable.instance.harvestButtonRegenTime && _bgGoldMine.gold > 0)
					infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;

				return true;
			}

			public override bool ActivateInformationUi ()
			{
				if (!base.ActivateInformationUi ())
					return false;

				if (infoUiType == InfoUiType.TOUCH_ACITON_BUTTON) {
					// Configured on first use and again when the storage-full flag flips; each
					// such pass adds RunTouchAction as a handler again.
					if (_touchActionButton == null || _oldIsGoldStorageFull != _bgGoldMine.bgData.isGoldStorageFull) {
						_touchActionButton = NguiController.instance.GetTouchActionButton (_bgGoldMine.id);
						_touchActionButton.SetForegroundSprite ("HudBgMenuIcon_Gold", 0.6f, 0.6f);
						_touchActionButton.AddTouchActionHandler (RunTouchAction);
						_touchActionButton.SetBackgroundState (!_bgGoldMine.bgData.isGoldStorageFull);
						_touchActionButton.Activate (true);
					}
					_oldIsGoldStorageFull = _bgGoldMine.bgData.isGoldStorageFull;
					NguiController.instance.TransformWorldToNGUI (_touchActionButton.transform, touchActionButtonPos);
				}
				else
					return true;

				return false;
			}

			public override void UpdateResourceState ()
			{
				if (_goldBoxSprite == null)
					return;

				// There is no empty tier here, so below the half rate the box still shows "01" and
				// is never hidden. For example, 300 gold out of 1000 gives 0.3, which falls to
				// "01" when the half rate is 50.
				float goldPercent = (float)_bgGoldMine.gold / (float)_bgGoldMine.goldCapacity;

				if (goldPercent >= ConfigDataTable.instance.bgResourceFullRate * 0.01f) {
					_goldBoxSprite.gameObject.SetActive (true);
					_goldBoxSprite.mainSpriteId = "03";
					_goldBoxSprite.SetSprite ("03");
				}
				else if (goldPercent >= ConfigDataTable.instance.bgResourceHalfRate * 0.01f) {
					_goldBoxSprite.gameObject.SetActive (true);
					_goldBoxSprite.mainSpriteId = "02";
					_goldBoxSprite.SetSprite ("02");
				}
				else {
					_goldBoxSprite.gameObject.SetActive (true);
					_goldBoxSprite.mainSpriteId = "01";
					_goldBoxSprite.SetSprite ("01");
				}
			}

			/// <summary>
			/// This has an empty tier: below it, the box keeps its previous sprite and visibility.
			/// </summary>
			public override void UpdatePlunderedResourceState (float currentStoreRate)
			{
				if (_goldBoxSprite == null)
					return;

				if (currentStoreRate >= ConfigDataTable.instance.bgResourceFullRate * 0.01f) {
					_goldBoxSprite.gameObject.SetActive (true);
					_goldBoxSprite.mainSpriteId = "03";
					_goldBoxSprite.SetSprite ("03");
				}
				else if (currentStoreRate >= ConfigDataTable.instance.bgResourceHalfRate * 0.01f) {
					_goldBoxSprite.gameObject.SetActive (true);
					_goldBoxSprite.mainSpriteId = "02";
					_goldBoxSprite.SetSprite ("02");
				}
				else if (currentStoreRate >= ConfigDataTable.instance.bgResourceEmptyRate * 0.01f) {
					_goldBoxSprite.gameObject.SetActive (true);
					_goldBoxSprite.mainSpriteId = "01";
					_goldBoxSprite.SetSprite ("01");
				}
			}

			/// <summary>
			/// Every gold particle starts at the mine centre at 0.7 scale and first flies to a
			/// random point within ±5 of the mine, not to the storage. The spawned objects are
			/// collected and handed to the coroutine that later moves them into the storage. Count
			/// per name is EFFECT_COUNT / bgStorageCount; for example, 3 storages give 2 each, so 6
			/// per storage.
			/// </summary>
			void PlayEffectCollectGold (BgStorage bgStorage, int bgStorageCount)
			{
				Vector3 v3Position = centerPoint;

				// Play touch effect.
				JEffect.instance.Play("Bg_TouchSpark", v3Position + QuarterMapSubController.QUATER_CAMERA_POS * 3 + new Vector3 (0.0f, 0.3f, 0.0f), Quaternion.identity, Vector3.one);

				if (Settings.instance.sound)
					AudioController.Play ("CollectGold");

				// Play resource collect effect.
				List<GameObject> collectGolds = new List<GameObject> ();
				for (int i = 0; i < effectNames.Length; ++i) {
					for (int j = 0; j < EFFECT_COUNT / bgStorageCount; ++j) {
						GameObject effectGo = JEffect.instance.Play (effectNames [i], v3Position + QuarterMapSubController.QUATER_CAMERA_POS * 3, Quaternion.identity, Vector3.one * 0.7f);
						JTransform_PositionYCurve jTransformCollectNectarEffect = effectGo.GetComponent<JTransform_PositionYCurve> ();
						jTransformCollectNectarEffect.yCurve = JCurve.GetCurve ("CollectGold");
						jTransformCollectNectarEffect.multiplyCurve = Random.Range (5.0f, 13.0f);
						jTransformCollectNectarEffect.speedCurve = JCurve.GetCurve ("CollectSpeed");
						jTransformCollectNectarEffect.isTargetLocalPosition = false;
						jTransformCollectNectarEffect.tweenTime = Random.Range (1.5f, 2.0f);
						// The target is reset first so that y is 0 before the same camera offset
						// used at the start is added.
						jTransformCollectNectarEffect.targetPosition = Vector3.zero;
						jTransformCollectNectarEffect.targetPosition.x = v3Position.x + Random.Range (-5.0f, 5.0f);
						jTransformCollectNectarEffect.targetPosition.z = v3Position.z + Random.Range (-5.0f, 5.0f);
						jTransformCollectNectarEffect.targetPosition += QuarterMapSubController.QUATER_CAMERA_POS * 3;
						jTransformCollectNectarEffect.PlayFromCurrentPosition ();

						collectGolds.Add (jTransformCollectNectarEffect.gameObject);
					}
				}

				PlayEffectCollectGoldToGoldStorage (collectGolds, bgStorage);
			}

			void PlayEffectCollectGoldToGoldStorage (List<GameObject> collectGolds, BgStorage bgStorage)
			{
				StartCoroutine (CRPlayEffectCollectGoldToGoldStorage (collectGolds, bgStorage));
			}

			/// <summary>
			/// After 1.5 s, the earliest end of the 1.5–2 s scatter tween, iTween moves each
			/// collected particle to the storage centre over 0.2–0.5 s. Then come the sparkle, a
			/// 0.3 s wait, the storage bounce and the save sound.
			/// </summary>
			IEnumerator CRPlayEffectCollectGoldToGoldStorage (List<GameObject> collectGolds, BgStorage bgStorage)
			{
				yield return new WaitForSeconds (1.5f);

				Vector3 v3TargetPosition = bgStorage.compBgStorage.centerPoint;

				foreach (GameObject go in collectGolds)
				{
					iTween.MoveTo(go, iTween.Hash("x", v3TargetPosition.x, "y", v3TargetPosition.y, "z", v3TargetPosition.z,
						"easeType", iTween.EaseType.easeInOutSine, "time", Random.Range(0.2f, 0.5f)));
				}

				// Play effect.
				JEffect.instance.Play("Bg_BlingBling", bgStorage.compBgObject.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);
				yield return new WaitForSeconds (0.3f);

				// Play scale animation;
				bgStorage.compBgStorage.centerGo.GetComponent<JTransform_ScaleCurve>().Play();

				if (Settings.instance.sound)
					AudioController.Play ("SaveGold");
			}

			protected override void UpdateMono ()
			{
				base.UpdateMono ();

				if (Main.instance.gameMode == Main.GameModeType.BUILD) {
					UpdateResourceState ();
				}
			}

			protected override void OnDestroy ()
			{
				_bgGoldMine = null;
				_goldBoxSprite = null;
				_jSpritePlanes = null;

				base.OnDestroy ();
			}
				/// <summary>
				/// Resumes every sprite plane cached in Init, so it can only run after Init.
				/// </summary>
				protected override void AnimationStart()
				{
					base.AnimationStart ();

						foreach (JSpritePlane plane in _jSpritePlanes)
							plane.paused = false;
				}

				/// <summary>
				/// Pauses every sprite plane cached in Init; Init itself calls this while the mine
				/// is being upgraded.
				/// </summary>
				protected override void AnimationStop()
				{
					base.AnimationStop ();

					foreach (JSpritePlane plane in _jSpritePlanes)
						plane.paused = true;
				}
		}
	}
}
