/*
 * Handles a barrack on the base map: it opens the training window, keeps per-building Train
 * progress bars and turns finished troops into scene objects one at a time. Finished troops arrive
 * through the AddNewTroop setter. LateUpdate starts the CreateTroopGo coroutine when that list is
 * non-empty and no chain is running. The coroutine waits 0.35 seconds per troop before clearing
 * the flag. Touching the barrack enters move mode, and the icon text depends on whether training
 * is stopped with troops still queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common;
using Player.Common.Interface;
using Player.Troop;

public sealed class CompBgBarrack : CompBgBuilding, ICompBgTrainable
{
    public BgBarrack _bgBarrack;
    TroopData _troopData;

    /// <summary>
    /// Troops waiting to be spawned; AddNewTroop fills it, and CreateTroopGo takes from the front.
    /// </summary>
    List<TroopObject> _completeTrainTroops = new List<TroopObject>();
    /// <summary>
    /// Set while a CreateTroopGo chain is running, so LateUpdate does not start a second one.
    /// </summary>
    bool _isCreateTroop;



    public CompBgBarrack()

    {

    }

    public override void Init(BgObject bgObject)
    {
        _bgBarrack = bgObject as BgBarrack;

        base.Init(bgObject);
    }

    public override void RunTouchAction()
    {
        Main.instance.buildController.EnterMoveMode(_bgBarrack as BgObject);
    }

    protected override bool UpdateInformationUi()
    {
        if (false == base.UpdateInformationUi())
        {
            return false;
        }

        // The icon type is set here only when the barrack is not training; otherwise this method
        // leaves infoUiType unchanged.
        if (false == _bgBarrack.isTraining)
        {
            infoUiType = InfoUiType.INFORMATION_ICON;
        }

        return true;
    }

    public override bool ActivateInformationUi()
    {
        if (false == base.ActivateInformationUi())
        {
            return false;
        }

        if (infoUiType == InfoUiType.INFORMATION_ICON)
        {
            if (_informationIcon == null)
            {
                _informationIcon = NguiController.instance.GetInfomationIcon(_bgBarrack.id);
                _informationIcon.Activate(true);
            }

            // A stopped barrack with troops still queued gets the stop text. Every other case,
            // including an idle barrack with an empty queue, gets the train text.
            if (true == _bgBarrack.isStoped && true == _bgBarrack.hasTroopsInQueue)
            {
                _informationIcon.SetInformation(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Touchaction_BarrackStop));
            }
            else
            {
                _informationIcon.SetInformation(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Touchaction_BarrackTrain));
            }

            NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);

            return false;
        }

        return true;
    }

    public void Train()
    {
        WindowManager.instance.PushWindow<BarrackWindow>(_bgObject, true);
        WindowManager.instance.GetWindow<BarrackWindow>().SetGameObject((_bgObject as BgBarrack).trainningTroopTypeInfos);
    }

    public void TrainComplete()
    {
        NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.Train, _bgObject.id);
    }

    public void TrainStop()
    {
        NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.Train, _bgObject.id);
    }

    public void EnqueueTroopTypeForTraining(TroopType troopType)
    {
        UIProgressInfo uiProgressInfo = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.Train, _bgObject, troopType);

        // The new bar is hidden while the building is damaged: any progressHP other than exactly
        // 1.0, such as 0.8, hides it.
        if (null != uiProgressInfo && _bgObject is IDestructible)
        {
            if ((_bgObject as IDestructible).progressHP != 1.0f)
            {
                uiProgressInfo.Hide(true);
            }
        }
    }

    public TroopObject AddNewTroop
    {
        set { _completeTrainTroops.Add(value); }
    }



    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (_completeTrainTroops.Count > 0 && false == _isCreateTroop)
        {
            _isCreateTroop = true;
            StartCoroutine(CreateTroopGo());
        }
    }

    /// <summary>
    /// Each pass waits 0.35 seconds and takes the front troop. It spawns that troop's object at
    /// inner point S only if troop data still holds that type and id, then starts a fresh pass. A
    /// pass that finds the list empty ends the chain by clearing _isCreateTroop.
    /// </summary>
    IEnumerator CreateTroopGo()
    {
        if (_completeTrainTroops.Count > 0)
        {
            yield return new WaitForSeconds(0.35f);
			TroopObject newTroopObject = _completeTrainTroops [0];
			if (newTroopObject != null)
			{
				_completeTrainTroops.RemoveAt (0);

				if (Main.instance.myPlayerDataManager.playerData.troopData.IsExistTroopById (newTroopObject.troopType, newTroopObject.id))
				{
					newTroopObject.CreateTroopGo (GetInnerPosition (PointType.S));
				}

				StartCoroutine(CreateTroopGo());
			}
        }
        else
        {
            _isCreateTroop = false;
        }
    }

    protected override void OnDestroy()
    {
        _bgBarrack = null;
        _troopData = null;
        // Troops not yet spawned are discarded with the component.
        _completeTrainTroops.Clear();
        base.OnDestroy();
    }
}
