/*
 * Controls a barrack in the base: a touch enters move mode, training opens the barrack window and
 * manages TRAIN progress bars keyed by the building id, and finished troops are spawned one at a
 * time. Completed troops are queued through AddNewTroop. When the queue has items and
 * _isCreateTroop is clear, LateUpdate starts CreateTroopGo. The coroutine drains the queue with a
 * 0.35 second wait before each spawn and clears the flag once it finds the queue empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.GUI.Windows;
using RenriVo.Controller;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;

using RenriVo.AssistantSystem;
using RenriVo.GUI.BaseSystem;

namespace Player.Bg
{
public sealed class CompBgBarrack : CompBgBuilding, ICompBgTrainable
{
	public BgBarrack _bgBarrack;

	private TroopData _troopData;

	/// <summary>
	/// Set while a CreateTroopGo chain is running, so LateUpdate does not start a second chain;
	/// only the coroutine clears it, when it finds the queue empty.
	/// </summary>
	private bool _isCreateTroop;

	/// <summary>
	/// Troops waiting to be spawned, handled first in, first out.
	/// </summary>
	private List<TroopObject> _completeTrainTroops = new List<TroopObject>();

	public override void Init(BgObject bgObject)
	{
		_bgBarrack = (bgObject as BgBarrack);
		base.Init(bgObject);
	}

	public override void RunTouchAction()
	{
		RenriVo.Controller.Main.instance.buildController.EnterMoveMode(_bgBarrack);
	}

	protected override bool UpdateInformationUi()
	{
		if (!base.UpdateInformationUi())
		{
			return false;
		}
		// When no training is running, the barrack shows the plain information icon in place of
		// the type the base chose.
		if (!_bgBarrack.isTraining)
		{
			infoUiType = InfoUiType.INFORMATION_ICON;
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
			// The icon is fetched once and reused. Its text reads as stopped only when training is
			// halted with troops still queued; otherwise it offers training.
			if (_informationIcon == null)
			{
				_informationIcon = NguiController.instance.GetInfomationIcon(_bgBarrack.id);
				_informationIcon.Activate(true);
			}
			if (_bgBarrack.isStoped && _bgBarrack.hasTroopsInQueue)
			{
				_informationIcon.SetInformation(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Touchaction_BarrackStop));
			}
			else
			{
				_informationIcon.SetInformation(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Touchaction_BarrackTrain));
			}
			NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);
			// The icon path returns false; true comes back only when the base succeeded and a
			// different UI type is active.
			return false;
		}
		return true;
	}

	public void Train()
	{
		// The window must be pushed before GetWindow can return it, so the queue buttons can then
		// be set from the barrack's training entries.
		WindowManager.instance.PushWindow<BarrackWindow>(_bgObject, true);
		WindowManager.instance.GetWindow<BarrackWindow>().SetQueueButtons((_bgObject as BgBarrack).trainningTroopTypeInfos);
	}

	public void TrainComplete()
	{
		NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.TRAIN, _bgObject.id);
	}

	public void TrainStop()
	{
		NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.TRAIN, _bgObject.id);
	}

	public void EnqueueTroopTypeForTraining(string imageName)
	{
		UIProgressInfo uIProgressInfo = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.TRAIN, _bgObject, imageName);
		if (uIProgressInfo != null)
		{
			// A new bar is hidden when the building is destructible and not at full health,
			// meaning progressHP is anything other than 1.
			if (_bgObject is IDestructible && (_bgObject as IDestructible).progressHP != 1f)
			{
				uIProgressInfo.Hide(true);
			}
		}
	}

	public TroopObject AddNewTroop
	{
		set
		{
			this._completeTrainTroops.Add(value);
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (this._completeTrainTroops.Count > 0 && !this._isCreateTroop)
		{
			this._isCreateTroop = true;
			base.StartCoroutine(this.CreateTroopGo());
		}
	}

	protected override void OnDestroy()
	{
		_bgBarrack = null;
		_troopData = null;
		_completeTrainTroops.Clear();
		base.OnDestroy();
	}

	private IEnumerator CreateTroopGo()
	{
		if (this._completeTrainTroops.Count > 0)
		{
			yield return new WaitForSeconds(0.35f);
			TroopObject newTroopObject = this._completeTrainTroops[0];
			if (newTroopObject != null)
			{
				this._completeTrainTroops.RemoveAt(0);
				// The troop is spawned at the S inner point only if the player's troop data still
				// holds it by type and id; otherwise it is just dropped from the queue.
				if (Main.instance.myPlayerDataManager.playerData.troopData.IsExistTroopById(newTroopObject.troopType, newTroopObject.id))
				{
					newTroopObject.CreateTroopGo(this.GetInnerPosition(CompBgObject.PointType.S), null, TroopRaceType.HUMAN, true);
				}
				// Each run handles one troop and then starts a fresh run, which waits again before
				// handling the next troop.
				base.StartCoroutine(this.CreateTroopGo());
			}
		}
		else
		{
			this._isCreateTroop = false;
		}
	}
}
}
