/*
 * Shows a gem effect on the statue when its harvest is ready, and a progress bar while it is not.
 * In build mode, Arrange either creates the effect at once or schedules CreateGemEffect through
 * TimerManager for the remaining production time. UpdateInformationUi swaps between the
 * information icon and the progress bar, and ActivateInformationUi fills that icon with a
 * localized message. RunTouchAction calls the statue's Harvest, and OnDisable and OnDestroy drop
 * the bar and references.
 */
using UnityEngine;
using Player.Bg;
using LocalizationSystem;

public sealed class CompBgGodStatue : CompBgDecoration
{
	#region Private Variables

	GameObject _gemEffect;
	private Player.Bg.BgGodStatue _bgGodStatue;
	private UIProgressInfo _progressInfo;

	#endregion



	#region Public Methodes

	public override void Init(BgObject bgObject)
	{
		_bgGodStatue = bgObject as BgGodStatue;
		base.Init(bgObject);
	}

	public override void Arrange()
	{
		base.Arrange();
			
		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			if (_bgGodStatue.readyToHarvest)
			{
				CreateGemEffect(null);
			}
			else if (!_bgGodStatue.isTimerExist)
			{
				// A timer is added only when none exists for this statue. duration is the time
				// since the last harvest: with produce 10 the full wait is 10 × 60 × 1000 =
				// 600000, and 200000 elapsed leaves 400000. The long casts make the multiplication
				// 64-bit.
				long duration = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - _bgGodStatue.lastTimeHarvest;

				if(duration > 0)
				{
					TimerManager.instance.AddTimerItem(
						TimerManager.TimerType.ServerTime,
						_bgGodStatue.id,
						CreateGemEffect,
						null,
						_bgGodStatue.bgProductTable.produce * (long)60 * (long)1000 - duration);
				}
				else
				{
					// A last harvest at or after the current server time schedules the full wait.
					TimerManager.instance.AddTimerItem(
						TimerManager.TimerType.ServerTime,
						_bgGodStatue.id,
						CreateGemEffect,
						null,
						_bgGodStatue.bgProductTable.produce * (long)60 * (long)1000);
				}
			}
		}
	}

	protected override void OnDisable()
	{
		if (_progressInfo != null)
		{
			DestroyProgressBar();
		}

		base.OnDisable();
	}

	protected override void OnDestroy()
	{
		_gemEffect = null;
		_bgGodStatue = null;
		_progressInfo = null;

		base.OnDestroy();
	}

	public void CreateGemEffect(object arg)
	{
		// Requires enough trophies, and an existing effect blocks a second one, so repeated timer
		// calls do not stack effects.
		if (_bgGodStatue.enoughTrophy == true && _gemEffect == null)
		{
			CalculatePositions();
			_gemEffect = JEffect.instance.Play(
				"Bg_Gemzeus",
				centerPoint,
				Quaternion.Euler(0, 0, 0),
				new Vector3(1, 1, 1)
			);
			if (_gemEffect != null)
			{
				// Parented to centerGo with a reset local transform, so it sits at the object's
				// center and moves with it.
				_gemEffect.transform.parent = centerGo.transform;
				_gemEffect.transform.localPosition = Vector3.zero;
				_gemEffect.transform.localRotation = Quaternion.identity;
				_gemEffect.transform.localScale = Vector3.one;
			}
		}
	}

	public void DeleteGemEffect()
	{
		if (_gemEffect != null)
		{
			// The field is not cleared, but Unity's overloaded null comparison treats the
			// destroyed object as null afterwards, which lets CreateGemEffect make a new one.
			Destroy(_gemEffect);
		}
	}

	public override void RunTouchAction()
	{
		_bgGodStatue.Harvest();
	}

	protected override bool UpdateInformationUi()
	{
		if (!base.UpdateInformationUi())
		{
			return false;
		}

		if (_bgGodStatue.readyToHarvest)
		{
			infoUiType = InfoUiType.INFORMATION_ICON;

			// The ready state replaces the progress bar with the icon; otherwise a bar is created
			// once and kept while producing.
			if (_progressInfo != null)
			{
				DestroyProgressBar();
			}
		}
		else
		{
			infoUiType = InfoUiType.NONE;

			if (_progressInfo == null)
			{
				_progressInfo = NguiController.instance.CreateUIProgressBar(
					UIProgressInfo.ProgressType.GemStatue,
					_bgGodStatue,
					Player.Troop.TroopType.NONE, null);
			}
		}

		return true;
	}

	public override bool ActivateInformationUi()
	{
		if (!base.ActivateInformationUi())
		{
			return false;
		}

		if (infoUiType == InfoUiType.INFORMATION_ICON)
		{
			if (_informationIcon == null)
			{
				_informationIcon = NguiController.instance.GetInfomationIcon(_bgGodStatue.id);
				_informationIcon.Activate(true);
			}

			// The message depends on whether the trophy requirement is met.
			if (_bgGodStatue.readyToHarvest)
			{
				if (_bgGodStatue.enoughTrophy == true)
				{
                    _informationIcon.SetInformation(
						LocalizationTable.instance.GetString(LocalizationType.GodStatue_GemOk));
				}
				else
				{
					_informationIcon.SetInformation(
						LocalizationTable.instance.GetString(LocalizationType.GodStatue_NOGem));
				}
			}

			NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);

			return false;
		}
		return true;
	}

	public void DestroyProgressBar()
	{
		// Skipped when NguiController has no instance, in which case _progressInfo stays set.
		if (NguiController.instance != null)
		{
			NguiController.instance.RemoveProgressBar(
				UIProgressInfo.ProgressType.GemStatue,
				_bgGodStatue.id);
			_progressInfo = null;
		}
	}
	#endregion
}
