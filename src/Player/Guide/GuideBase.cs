/*
 * Base behaviour for an on-screen guide made of ordered steps, each a child GuideConfiguration;
 * subclasses only decide when the guide is finished, through IsGuideConditionSatisfied. GuideStart
 * completes at once if that condition already holds. Otherwise it activates the object, gathers
 * and sorts the steps, and shows the first one or a notice animation depending on the shared
 * isGuideVisible flag of guideSubController. While that flag is set, Update checks for completion
 * each frame and otherwise moves to the furthest step whose target is on screen. OnToggle flips
 * the flag and plays the hide or show animation.
 */
using UnityEngine;
using Player.Bg;
using RenriVo;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.GUI;
using RenriVo.Base;
using System.Collections.Generic;

namespace Player.Guide
{
  public abstract class GuideBase : MonoBehaviour
  {
    protected List<GuideConfiguration> _sortedGuideConfigList = new List<GuideConfiguration>();
    /// <summary>
    /// Index into _sortedGuideConfigList; it is -1 until SetupGuideConfigList runs, and
    /// GetCurrentGuideConfiguration returns null while it is out of range.
    /// </summary>
    private int _currentGuideConfigIndex = -1;

    public GameObject guideFace;

    private string GUIDE_TRIGGER_SHOW = "show";
    private string GUIDE_TRIGGER_HIDE = "hide";
    private string GUIDE_TRIGGER_NOTICE = "notice";

    public virtual void GuideStart()
    {
      // Same completion path as OnToggle: a guide whose condition already holds is reported
      // finished without ever being shown.
      if (IsGuideConditionSatisfied())
      {
        RenriVo.Controller.Main.instance.guideSubController.isGuideOnRequired = true;
        RenriVo.Controller.Main.instance.guideSubController.OnGuideComplete();
        return;
      }

      gameObject.SetActive(true);

      SetupGuideConfigList();

      var curGuideConfig = GetCurrentGuideConfiguration();
      if (RenriVo.Controller.Main.instance.guideSubController.isGuideVisible)
      {
        // The first step is turned on only if its target exists and is active in the hierarchy;
        // otherwise Update picks a step later.
        var curTargetGo = curGuideConfig.FindGuideTarget();
        if(curTargetGo != null && curTargetGo.activeInHierarchy) curGuideConfig.gameObject.SetActive(true);
        TriggerGuideAnimation(GUIDE_TRIGGER_SHOW);
      }
      else
      {
        TriggerGuideAnimation(GUIDE_TRIGGER_NOTICE);
      }
    }

    public virtual void GuideEnd()
    {
      DeactivateAllStep();
      gameObject.SetActive(false);
    }

    public virtual bool IsUseNextGuideForConditionCheck() { return false; }

    public abstract bool IsGuideConditionSatisfied();

    private void SetupGuideConfigList()
    {
      _currentGuideConfigIndex = 0;

      // Passing true includes inactive children, which matters because DeactivateAllStep turns
      // every step off; steps are then ordered by ascending order value.
      GuideConfiguration[] guideConfigs = gameObject.GetComponentsInChildren<GuideConfiguration>(true);
      List<GuideConfiguration> guideConfigList = new List<GuideConfiguration>(guideConfigs);
      guideConfigList.Sort(delegate (GuideConfiguration cmp1, GuideConfiguration cmp2)
      {
        return cmp1.order.CompareTo(cmp2.order);
      });
      _sortedGuideConfigList = guideConfigList;

      DeactivateAllStep();
    }

    protected GuideConfiguration GetCurrentGuideConfiguration()
    {
      if (_currentGuideConfigIndex < 0 || _currentGuideConfigIndex > _sortedGuideConfigList.Count - 1)
      {
        return null;
      }

      return _sortedGuideConfigList[_currentGuideConfigIndex];
    }

    protected GuideConfiguration GetNextGuideConfiguration()
    {
      int nextIndex = _currentGuideConfigIndex + 1;
      if (nextIndex > _sortedGuideConfigList.Count - 1)
      {
        return null;
      }

      return _sortedGuideConfigList[nextIndex];
    }

    protected GuideConfiguration GetPreviousGuideConfiguration()
    {
      int prevIndex = _currentGuideConfigIndex - 1;
      if (prevIndex < 0)
      {
        return null;
      }

      return _sortedGuideConfigList[prevIndex];
    }

    protected void SetCurrentGuideConfiguration(GuideConfiguration config)
    {
      for (int index = 0; index < _sortedGuideConfigList.Count; index++)
      {
        if (_sortedGuideConfigList[index] == config)
        {
          _currentGuideConfigIndex = index;
          break;
        }
      }
    }

    private void SetupGuideArrow()
    {
      var curGuideConfig = GetCurrentGuideConfiguration();

      if (curGuideConfig.activeGameMode != RenriVo.Controller.Main.instance.gameMode)
      {
        curGuideConfig.gameObject.SetActive(false);
      }

      // Walks from the last step back to the first, so the highest-ordered step whose target is
      // found and active wins. Example with steps ordered 1, 2, 3 and step 1 current: if step 3's
      // target is active, step 1 is hidden, step 3 is shown and becomes current; if only step 1's
      // target is active and step 1 is hidden while the guide is visible, it is shown again.
      for (int i = _sortedGuideConfigList.Count - 1; i >= 0; i--)
      {
        var sortedGuideConfig = _sortedGuideConfigList[i];

        var targetGo = sortedGuideConfig.FindGuideTarget();
        if (targetGo != null && targetGo.activeInHierarchy)
        {
          if (sortedGuideConfig == curGuideConfig && 
            !curGuideConfig.gameObject.activeInHierarchy &&
            RenriVo.Controller.Main.instance.guideSubController.isGuideVisible)
          {
            var curTargetGo = curGuideConfig.FindGuideTarget();
            if(curTargetGo != null && curTargetGo.activeInHierarchy)
            {
              curGuideConfig.gameObject.SetActive(true);
              break;
            }
          }
          else if (sortedGuideConfig != curGuideConfig)
          {
            curGuideConfig.gameObject.SetActive(false);
            sortedGuideConfig.gameObject.SetActive(RenriVo.Controller.Main.instance.guideSubController.isGuideVisible);
            SetCurrentGuideConfiguration(sortedGuideConfig);
            break;
          }
          else
          {
            break;
          }
        }
        else
        {
          // A current step whose target has gone is hidden, and the scan goes on to earlier steps.
          if(sortedGuideConfig == curGuideConfig && curGuideConfig.gameObject.activeInHierarchy) curGuideConfig.gameObject.SetActive(false);
        }
      }
    }

    private void DeactivateAllStep()
    {
      foreach (var config in _sortedGuideConfigList)
      {
        if (config.gameObject != null)
        {
          config.Deactivate();
        }
      }
    }

    void Awake()
    {
    }

    void Start()
    {

    }

    void Update()
    {
      if(guideFace != null)
      {
        // guideFace is shown only in BUILD mode and hidden in every other mode, whether or not the
        // guide is visible.
        if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
        {
          if(!guideFace.activeInHierarchy)
          {
            guideFace.SetActive(true);
          }
        }
        else
        {
          if(guideFace.activeInHierarchy)
          {
            guideFace.SetActive(false);
          }
        }
      }

      // While the guide is hidden, neither completion nor step changes are checked here.
      if (RenriVo.Controller.Main.instance.guideSubController.isGuideVisible == false) { return; }

      if (IsGuideConditionSatisfied())
      {
        RenriVo.Controller.Main.instance.guideSubController.OnGuideComplete();
        return;
      }

      SetupGuideArrow();
    }

    #region 가이드 팩 애니메이션

    private void TriggerGuideAnimation(string triggerName)
    {
      Animator animComp = gameObject.GetComponent<Animator>();
      if(animComp != null)
      {
        animComp.SetTrigger(triggerName);
        // Advancing the Animator right away applies the trigger in this frame instead of waiting
        // for the next animation update.
        animComp.Update(Time.deltaTime);
      }
    }

    [Beebyte.Obfuscator.SkipRename]
    private void OnToggle()
    {
      if(RenriVo.Controller.Main.instance.guideSubController.isGuideVisible)
      {
        TriggerGuideAnimation(GUIDE_TRIGGER_HIDE);
        DeactivateAllStep();
        RenriVo.Controller.Main.instance.guideSubController.isGuideVisible = false;
      }
      else
      {
        if(IsGuideConditionSatisfied())
        {
          RenriVo.Controller.Main.instance.guideSubController.isGuideOnRequired = true;
          RenriVo.Controller.Main.instance.guideSubController.OnGuideComplete();
          return;
        }

        TriggerGuideAnimation(GUIDE_TRIGGER_SHOW);
        // Showing again restarts from the first step; Update then moves on to a later step if its
        // target is active.
        _currentGuideConfigIndex = 0;
        var curGuideConfig = GetCurrentGuideConfiguration();
        var curTargetGo = curGuideConfig.FindGuideTarget();
        if(curTargetGo != null && curTargetGo.activeInHierarchy) curGuideConfig.gameObject.SetActive(true);
        RenriVo.Controller.Main.instance.guideSubController.isGuideVisible = true;
      }
    }
    #endregion
  }
}
