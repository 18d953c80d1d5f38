/*
 * A subclass supplies the completion condition, and GuideBase runs the on-screen walkthrough of
 * its child GuideConfiguration steps. GuideStart completes at once if the condition already holds;
 * otherwise it activates itself, collects the child steps sorted by order, and opens the first
 * step with the show or notice animation, depending on the shared controller's isGuideVisible
 * flag. While the guide is visible, Update polls the condition every frame and reports completion
 * to guideSubController; otherwise it moves the active step through SetupGuideArrow. OnToggle
 * flips visibility, either hiding every step or restarting at the first one.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class GuideBase : MonoBehaviour
{
    /// <summary>
    /// Child steps in ascending order, rebuilt on every GuideStart.
    /// </summary>
    protected List<GuideConfiguration> _sortedGuideConfigList = new List<GuideConfiguration>();
    /// <summary>
    /// -1 means no step is selected yet; GetCurrentGuideConfiguration returns null for it.
    /// </summary>
    private int _currentGuideConfigIndex = -1;

    string GUIDE_TRIGGER_SHOW = "show";
    string GUIDE_TRIGGER_HIDE = "hide";
    string GUIDE_TRIGGER_NOTICE = "notice";

    public virtual void GuideStart()
    {
        // When the condition already holds, no steps are set up; isGuideOnRequired is raised
        // before OnGuideComplete, the same order OnToggle uses.
        if (IsGuideConditionSatisfied())
        {
            Main.instance.guideSubController.isGuideOnRequired = true;
            Main.instance.guideSubController.OnGuideComplete();
            return;
        }
        gameObject.SetActive(true);

        SetupGuideConfigList();

        // config is used without a null check, so a guide object needs at least one child
        // GuideConfiguration.
        GuideConfiguration config = GetCurrentGuideConfiguration();

        if (Main.instance.guideSubController.isGuideVisible)
        {
            GameObject guideTarget = config.FindGuideTarget();
            if (guideTarget != null)
            {
                // The first step appears only if its target is already active; otherwise Update
                // activates a step later through SetupGuideArrow.
                if (guideTarget.activeInHierarchy)
                    config.gameObject.SetActive(true);
            }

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

    public virtual bool IsUseNextGuideForConditionCheck()
    {
        return false;
    }

    public abstract bool IsGuideConditionSatisfied();

    private void SetupGuideConfigList()
    {
        _currentGuideConfigIndex = 0;
        // Inactive children are included so that hidden steps are found; List.Sort is not stable,
        // so steps with equal order values have no fixed ranking.
        GuideConfiguration[] configs = gameObject.GetComponentsInChildren<GuideConfiguration>(true);
        List<GuideConfiguration> list = new List<GuideConfiguration>(configs);
        list.Sort((cmp1, cmp2) => cmp1.order.CompareTo(cmp2.order));
        _sortedGuideConfigList = list;
        DeactivateAllStep();
    }

    protected GuideConfiguration GetCurrentGuideConfiguration()
    {
        // Valid indices run from 0 to Count-1; anything else, including the initial -1, gives
        // null.
        if (_currentGuideConfigIndex < 0 || _currentGuideConfigIndex > _sortedGuideConfigList.Count - 1)
            return null;

        return _sortedGuideConfigList[_currentGuideConfigIndex];
    }

    protected GuideConfiguration GetNextGuideConfiguration()
    {
        int nextIndex = _currentGuideConfigIndex + 1;

        if (nextIndex > _sortedGuideConfigList.Count - 1)
            return null;

        return _sortedGuideConfigList[nextIndex];
    }

    protected GuideConfiguration GetPreviousGuideConfiguration()
    {
        int previousIndex = _currentGuideConfigIndex - 1;

        if (previousIndex < 0)
            return null;

        return _sortedGuideConfigList[previousIndex];
    }

    protected void SetCurrentGuideConfiguration(GuideConfiguration config)
    {
        for (int i = 0; i < _sortedGuideConfigList.Count; i++)
        {
            if (_sortedGuideConfigList[i] == config)
            {
                _currentGuideConfigIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Scans from the last step back to the first and settles on the highest-order step whose
    /// target is active in the hierarchy. If that step is already current, it is only re-shown when
    /// it was hidden while the guide is visible. Otherwise the current step is hidden, the new one
    /// is shown if the guide is visible, and it becomes current. Example: steps 0, 1 and 2 with
    /// only step 1's target active and step 0 current: step 0 is hidden and step 1 becomes current.
    /// If no target is active, nothing changes.
    /// </summary>
    private void SetupGuideArrow()
    {
        GuideConfiguration currentConfig = GetCurrentGuideConfiguration();
        for (int i = _sortedGuideConfigList.Count - 1; i >= 0; i--)
        {
            GuideConfiguration config = _sortedGuideConfigList[i];
            GameObject guideTarget = config.FindGuideTarget();
            if (guideTarget != null)
            {
                if (guideTarget.activeInHierarchy)
                {
                    if (config == currentConfig && (!currentConfig.gameObject.activeInHierarchy && Main.instance.guideSubController.isGuideVisible))
                    {
                        GameObject currentGuideTarget = currentConfig.FindGuideTarget();
                        if (currentGuideTarget != null)
                        {
                            if (currentGuideTarget.activeInHierarchy)
                                currentConfig.gameObject.SetActive(true);
                        }
                        continue;
                    }

                    if (config != currentConfig)
                    {
                        currentConfig.gameObject.SetActive(false);
                        config.gameObject.SetActive(Main.instance.guideSubController.isGuideVisible);
                        SetCurrentGuideConfiguration(config);
                        return;
                    }
                    return;
                }
                else
                {
                    continue;
                }
            }
        }
    }
    private void DeactivateAllStep()
    {
        foreach (GuideConfiguration config in _sortedGuideConfigList)
        {
            // Deactivate also hides the step's arrow and clears its target.
            if (config.gameObject != null)
                config.Deactivate();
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
        // Nothing is polled while the guide is hidden, so completion is then noticed only by
        // GuideStart or OnToggle.
        if (!Main.instance.guideSubController.isGuideVisible)
            return;

        if (IsGuideConditionSatisfied())
        {
            Main.instance.guideSubController.OnGuideComplete();
            return;
        }

        SetupGuideArrow();
    }

    private void TriggerGuideAnimation(string triggerName)
    {
        // animator.Update(0) applies the trigger immediately rather than on the next frame.
        Animator animator = gameObject.GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger(triggerName);
            animator.Update(0);
        }
    }

    private void OnToggle()
    {
        // Hiding keeps the current index; showing again always restarts at the first step,
        // whatever step was current before.
        if (Main.instance.guideSubController.isGuideVisible)
        {
            TriggerGuideAnimation(GUIDE_TRIGGER_HIDE);
            DeactivateAllStep();

            Main.instance.guideSubController.isGuideVisible = false;
        }
        else
        {
            if (IsGuideConditionSatisfied())
            {
                Main.instance.guideSubController.isGuideOnRequired = true;
                Main.instance.guideSubController.OnGuideComplete();
                return;
            }
            TriggerGuideAnimation(GUIDE_TRIGGER_SHOW);

            _currentGuideConfigIndex = 0;
            GuideConfiguration config = GetCurrentGuideConfiguration();
            // Like GuideStart, this assumes at least one step exists.
            GameObject guideTarget = config.FindGuideTarget();
            if (guideTarget != null)
            {
                if (guideTarget.activeInHierarchy)
                    config.gameObject.SetActive(true);
            }

            Main.instance.guideSubController.isGuideVisible = true;
        }
    }
}
