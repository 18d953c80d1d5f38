/*
 * Shows the gem-reward state of a god statue. In build mode, Arrange either spawns the gem effect
 * at once when the statue is ready, or registers a server-time timer that calls CreateGemEffect
 * when the production period ends. UpdateInformationUi switches between an information icon when
 * the statue is ready and a progress bar while it is producing. ActivateInformationUi sets the
 * icon text according to whether there are enough trophies. Touching the statue calls its Harvest.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using LocalizationSystem;

namespace Player
{
	namespace Bg
	{
		public sealed class CompBgGodStatue : CompBgDecoration
		{
			GameObject _gemEffect;
			BgGodStatue _bgGodStatue;
			UIProgressInfo _progressInfo;

			public override void Init (BgObject bgObject)
			{
				_bgGodStatue = bgObject as BgGodStatue;

				base.Init (bgObject);
			}

			public override void Arrange ()
			{
				base.Arrange ();

				if (Main.instance.gameMode == Main.GameModeType.BUILD) {
					if (_bgGodStatue.readyToHarvest)
						CreateGemEffect (null);
					else {
						// No new timer is added when isTimerExist already reports one for this
						// statue.
						if (!_bgGodStatue.isTimerExist) {
							// The timer fires after produce minutes, converted to ms, minus the
							// time already elapsed. For example, produce 60 with 10 minutes
							// elapsed gives 3,600,000 − 600,000 = 3,000,000. If the elapsed time
							// is not positive, the full period is scheduled.
							long duration = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - _bgGodStatue.lastTimeHarvest;
							if (duration > 0)
								TimerManager.instance.AddTimerItem (TimerManager.TimerType.ServerTime, _bgGodStatue.id, CreateGemEffect, null, _bgGodStatue.bgProductTable.produce * 60L * 1000L - duration);
							else
								TimerManager.instance.AddTimerItem (TimerManager.TimerType.ServerTime, _bgGodStatue.id, CreateGemEffect, null, _bgGodStatue.bgProductTable.produce * 60L * 1000L);
						}
					}
				}
			}

			/// <summary>
			/// The progress bar is removed whenever this component is disabled.
			/// </summary>
			protected override void OnDisable ()
			{
				if (_progressInfo != null)
					DestroyProgressBar ();

				base.OnDisable ();
			}

			protected override void OnDestroy ()
			{
				_gemEffect = null;
				_bgGodStatue = null;
				_progressInfo = null;

				base.OnDestroy ();
			}

			/// <summary>
			/// Serves both as the timer callback and as a direct entry point, and arg is unused.
			/// The effect spawns only when there are enough trophies and none exists yet, so
			/// repeated calls do not stack effects. Positions are recalculated first so that
			/// centerPoint is current.
			/// </summary>
			public void CreateGemEffect (object arg)
			{
				if (_bgGodStatue.enoughTrophy && _gemEffect == null) {
					// Calculate positions.	
					CalculatePositions();

					_gemEffect = JEffect.instance.Play ("Bg_Gemzeus", centerPoint, Quaternion.Euler(0, 0, 0), new Vector3 (1.0f, 1.0f, 1.0f));
					if (_gemEffect != null) {
						// Parented to centerGo with an identity local transform, so the effect
						// moves with the statue.
						_gemEffect.transform.parent = centerGo.transform;
						_gemEffect.transform.localPosition = Vector3.zero;
						_gemEffect.transform.localRotation = Quaternion.identity;
						_gemEffect.transform.localScale = Vector3.one;
					}
				}					
			}

			public void DeleteGemEffect ()
			{
				if (_gemEffect != null)
					Destroy (_gemEffect);
			}

			public override void RunTouchAction ()
			{
				_bgGodStatue.Harvest ();
			}

			protected override bool UpdateInformationUi ()
			{
				if (!base.UpdateInformationUi ())
					return false;

				// When ready, the statue shows the icon and no bar. Otherwise no info type is set,
				// and a bar is created once and kept until the statue is ready or disabled.
				if (_bgGodStatue.readyToHarvest) {
					infoUiType = InfoUiType.INFORMATION_ICON;
					if (_progressInfo != null)
						DestroyProgressBar ();
				}
				else {
					infoUiType = InfoUiType.NONE;
					if (_progressInfo == null)
						_progressInfo = NguiController.instance.CreateUIProgressBar (UIProgressInfo.ProgressType.GEMSTATUE, _bgGodStatue, string.Empty);
				}

				return true;
			}

			public override bool ActivateInformationUi ()
			{
				if (!base.ActivateInformationUi ())
					return false;

				if (infoUiType == InfoUiType.INFORMATION_ICON) {
					// The icon is fetched once; its text is set again on each call while the
					// statue is ready.
					if (_informationIcon == null) {
						_informationIcon = NguiController.instance.GetInfomationIcon (_bgGodStatue.id);
						_informationIcon.Activate (true);
					}

					if (_bgGodStatue.readyToHarvest) {
						if (_bgGodStatue.enoughTrophy)
							_informationIcon.SetInformation (LocalizationTable.instance.GetString (LocalizationType.GodStatue_GemOk));
						else
							_informationIcon.SetInformation (LocalizationTable.instance.GetString (LocalizationType.GodStatue_NOGem));
					}

					NguiController.instance.TransformWorldToNGUI (_informationIcon.transform, touchActionButtonPos);
				}
				else
					return true;

				return false;
			}


			/// <summary>
			/// The bar is removed and the reference cleared only while NguiController.instance
			/// exists; otherwise _progressInfo keeps its value.
			/// </summary>
			public void DestroyProgressBar ()
			{
				if (NguiController.instance != null) {
					NguiController.instance.RemoveProgressBar (UIProgressInfo.ProgressType.GEMSTATUE, _bgGodStatue.id);
					_progressInfo = null;
				}
			}
		}
	}
}
