/*
 * Drives the scene side of an aether-producing building. A tap calls the data object's harvest
 * callback, and Harvest then pulses the building, launches particles toward each receiving storage
 * and shows a floating amount label. A coroutine later flies those particles into each storage and
 * pulses it. The information UI becomes a tap button once the harvest regen time has passed and
 * aether is present.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Controller;
using RenriVo.Controller.SubController;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.Manager;

namespace Player.Bg
{
	public sealed class CompBgAetherSpring : CompBgResource
	{
		/// <summary>
		/// Particles pooled per effect name in Init; each harvest splits this total across storages
		/// by integer division in PlayEffectCollectAether.
		/// </summary>
		private const int EFFECT_COUNT = 10;
		private static readonly string[] effectNames =
		{
			"CollectAether01"
		};

		private BgAetherSpring _bgAether;
		private bool _oldIsAetherStorageFull;

		public override void Init(BgObject bgObject)
		{
			_bgAether = bgObject as BgAetherSpring;
			base.Init(bgObject);
			
			// Set after base.Init, so a tap on this building goes to the data object's harvest
			// callback.
			OnTouchAction = _bgAether.HarvestCallback;

			// The effect pool is pre-filled only in build mode.
			if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				for (int i = 0; i < effectNames.Length; i++)
				{
					JEffect.instance.Allocate(effectNames[i], EFFECT_COUNT);
				}
			}
		}

		/// <summary>
		/// A null list does nothing, not even closing the information UI. With a list, effects and
		/// the label play only when resourcesCnt is above zero, but this building's information UI
		/// is destroyed either way.
		/// </summary>
		public void Harvest(List<BgStorage> bgStorages)
		{
			if (bgStorages != null)
			{
				if (_bgAether.resourcesCnt > 0)
				{
                    centerGo.GetComponent<JTransform_ScaleCurve>().Play();

					foreach (BgStorage bgStorage in bgStorages)
					{
						PlayEffectCollectAether(bgStorage, bgStorages.Count);
					}

					// The label shows base amount and bonus apart: resourcesCnt 12 with
					// resourcesBonus 2 gives "10 + 2"; with no bonus only the plain count shows.
					string info = (_bgAether.resourcesCnt - _bgAether.resourcesBonus).ToString();
					if (_bgAether.resourcesBonus > 0)
					{
						info = string.Format("{0} + {1}", info, _bgAether.resourcesBonus);
					}

					NguiController.instance.CreateUIGoldNectarGem(_bgAether, info, new Color32(0, 110, 238, 255));
				}

				NguiController.instance.DestroyInformationUi(_bgAether.id);
			}
		}

		protected override bool UpdateInformationUi()
		{
			if (base.UpdateInformationUi() == false)
			{
				return false;
			}

			// Overrides the type the base chose only when at least harvestButtonRegenTime has
			// passed since the last harvest and aether is above zero; otherwise the base choice
			// stands.
			if (JWWW.instance.serverTimestamp.GetDuration(_bgAether.lastTimeHarvest) >= ConfigDataTable.instance.harvestButtonRegenTime && _bgAether.aether > 0)
			{
				infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;
			}

			return true;
		}

		public override bool ActivateInformationUi()
		{
			if (!base.ActivateInformationUi())
			{
				return false;
			}

			if (infoUiType == InfoUiType.TOUCH_ACITON_BUTTON)
			{
				// The button is fetched and set up again when none is cached or the storage-full
				// flag changed since the last call, so its background tracks full versus not full.
				if (_touchActionButton == null || _oldIsAetherStorageFull != _bgAether.bgData.isAetherStorageFull)
				{
					_touchActionButton = NguiController.instance.GetTouchActionButton(_bgAether.id);
                    _touchActionButton.SetForegroundSprite("HudBgMenuIcon_Aether",0.8f,0.8f);
					_touchActionButton.AddTouchActionHandler(RunTouchAction);
					_touchActionButton.SetBackgroundState(_bgAether.bgData.isAetherStorageFull == false);
					_touchActionButton.Activate();
				}
				_oldIsAetherStorageFull = _bgAether.bgData.isAetherStorageFull;

				// Repositioned on every call so the button follows the building on screen; the
				// method returns false after handling the button and true for any other type.
				NguiController.instance.TransformWorldToNGUI(_touchActionButton.transform, touchActionButtonPos);

				return false;
			}
			else
			{
				return true;
			}
		}

		public override void UpdateResourceState()
		{
		}

		public override void UpdatePlunderedResourceState(float currentStoreRate)
		{
		}

		private void PlayEffectCollectAether(BgStorage bgStorage, int bgStorageCount)
		{
			Vector3 spread = centerPoint;

			JEffect.instance.Play("Bg_TouchSpark", spread + QuarterMapSubController.QUATER_CAMERA_POS * 3f + new Vector3(0f,0.3f, 0f), Quaternion.identity, Vector3.one);

			if (Settings.instance.sound == true)
			{
				AudioController.Play("CollectAether");
			}

			List<GameObject> collectAethers = new List<GameObject>();

			for (int i = 0; i < effectNames.Length; i++)
			{
				// Integer division: with 3 storages each gets 10 / 3 = 3 particles, 9 in all; with
				// more than 10 storages each gets 0 and only the spark and sound play.
				for (int j = 0; j < EFFECT_COUNT / bgStorageCount; j++)
				{
					GameObject effect = JEffect.instance.Play(effectNames[i], spread + QuarterMapSubController.QUATER_CAMERA_POS * 3f, Quaternion.identity, Vector3.one * 0.7f);
					JTransform_PositionYCurve transform_PositionYCurve = effect.GetComponent<JTransform_PositionYCurve>();
					transform_PositionYCurve.yCurve = JCurve.GetCurve("CollectAether");
					// Each particle hops along the CollectAether curve with a random height factor
					// of 5 to 13 over 1.5 to 2 seconds to a point within 5 units on x and z of the
					// building.
					transform_PositionYCurve.multiplyCurve = Random.Range(5f, 13f);
					transform_PositionYCurve.speedCurve = JCurve.GetCurve("CollectSpeed");
					transform_PositionYCurve.isTargetLocalPosition = false;
					transform_PositionYCurve.tweenTime = Random.Range(1.5f, 2f);
					transform_PositionYCurve.targetPosition = Vector3.zero;
					transform_PositionYCurve.targetPosition.x = spread.x + Random.Range(-5f, 5f);
					transform_PositionYCurve.targetPosition.z = spread.z + Random.Range(-5f, 5f);
					transform_PositionYCurve.targetPosition += QuarterMapSubController.QUATER_CAMERA_POS * 3f;
					transform_PositionYCurve.PlayFromCurrentPosition();
					
					collectAethers.Add(transform_PositionYCurve.gameObject);
				}
			}

			PlayEffectCollectAetherToAetherStorage(collectAethers, bgStorage);
		}

		private void PlayEffectCollectAetherToAetherStorage(List<GameObject> collectAethers, BgStorage bgStorage)
		{
			StartCoroutine(RPlayEffectCollectAetherToAetherStorage(collectAethers, bgStorage));
		}

		private System.Collections.IEnumerator RPlayEffectCollectAetherToAetherStorage(List<GameObject> collectAethers, BgStorage bgStorage)
		{
			// The 1.5 second wait equals the shortest hop time. The particles then fly to the
			// storage centre over 0.2 to 0.5 seconds, and 0.3 seconds later the storage pulses.
			yield return new WaitForSeconds(1.5f);

			Vector3 v3TargetPosition = bgStorage.compBgStorage.centerPoint;

			foreach (GameObject go in collectAethers)
			{
				iTween.MoveTo(go, iTween.Hash("x", v3TargetPosition.x, "y", v3TargetPosition.y, "z", v3TargetPosition.z, "easeType", iTween.EaseType.easeInOutSine, "time", Random.Range(0.2f, 0.5f)));
			}

			JEffect.instance.Play("Bg_BlingBling", bgStorage.compBgObject.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);

			yield return new WaitForSeconds(0.3f);

            bgStorage.compBgStorage.centerGo.GetComponent<JTransform_ScaleCurve>().Play();

			if (Settings.instance.sound == true)
			{
				AudioController.Play("SaveAether");
			}
		}

		protected override void UpdateMono()
		{
			base.UpdateMono();

			// UpdateResourceState is empty in this class, so this adds nothing beyond the base
			// update.
			if( Main.instance.gameMode == Main.GameModeType.BUILD )
				UpdateResourceState();
		}

		protected override void OnDestroy()
		{
			_bgAether = null;

			base.OnDestroy();
		}
	}
}
