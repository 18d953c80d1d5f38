/*
 * Guides the player through pressing the troop deploy button, deploying a number of troops, and
 * then pressing the hero skill button, and completes the step when the game returns to build mode.
 * It redirects the guided button's NGUI message component to this object's OnClick. OnClick
 * advances the step, shows the matching guide, forwards the original message through Send and
 * restores the component. Update watches the deploy count, the battle result and hero deaths to
 * move the guide arrow to the skill button or hide guides. TutorialStart must run first: it calls
 * Init to find the buttons by path and installs the deploy and skill delegates, which TutorialEnd
 * clears.
 */
using UnityEngine;
using Player.Troop;
using Player.Skill;
using LocalizationSystem;

[ExecuteInEditMode]
public class TutorialActionOnDeployTroopAndEnterBuildMode : TutorialAction
{
    /// <summary>
    /// Advanced only by OnClick, one step per redirected click: START, then DEPLOY_BUTTON_CLICKED,
    /// then SKILL_BUTTON_CLICKED.
    /// </summary>
    public enum TutorialStep
    {
        START,
        DEPLOY_BUTTON_CLICKED,
        SKILL_BUTTON_CLICKED,
    }

    [HierarchyWeakRef]
    public string       troopDeployButtonPath;
    [HierarchyWeakRef]
    public string       troopDeployGuidePath;

    public int deployCount;
    public string guideArrowTextKey;

    [HierarchyWeakRef]
    public string       skillButtonPath;
    public GameObject   skillGuideEffect;
    public string       skillGuideArrowTextKey;

    /// <summary>
    /// Found by Init under the NGUI root object; each stays null when its path is empty or not
    /// found.
    /// </summary>
    GameObject          _troopDeployButton;
    GameObject          _troopDeployGuide;
    GameObject          _skillButton;

    TutorialStep 	    _tutorialStep;
    /// <summary>
    /// The button currently being guided; the arrow points at it and RestoreButtonMessage acts on
    /// it.
    /// </summary>
    GameObject          _enabledGuiGo;
    int                 _troopCountToDeploy;

    int                 _currentDeployCount;
    GameObject          _prevGuideArrow;

    /// <summary>
    /// int.MinValue marks that no layer was saved; TutorialEnd restores the layer only when it
    /// holds another value.
    /// </summary>
    int                 _enabledGuiLayerBackup = int.MinValue;

    /// <summary>
    /// Original target, function name and includeChildren of the guided button's message component,
    /// saved before redirection and read by Send and RestoreButtonMessage. Only one set is kept, so
    /// backing up the skill button overwrites the deploy button's values.
    /// </summary>
    GameObject          _buttonTargetBackup;
    string              _buttonFunctionNameBackup;
    bool                _buttonIncludeChildrenBackup;

    /// <summary>
    /// Lets the deploy-count branch in Update run only once.
    /// </summary>
    bool                _isCheckDeployTroopCount = true;
    /// <summary>
    /// Set by OnUseSkill; once true, the skill arrow and skill guide effect are no longer shown.
    /// </summary>
    bool                _isSkillUsed;

    public void Init(int deployTroopCount, string deployButtonPath, string deployGuidePath, string heroSkillButtonPath)
    {
        _tutorialStep = TutorialStep.START;
        _troopCountToDeploy = deployTroopCount;
        _isCheckDeployTroopCount = true;

        // A zero or negative count becomes 1, so the step still waits for one deployment.
        if (deployTroopCount <= 0)
        {
            _troopCountToDeploy = 1;
        }

        _currentDeployCount = 0;

        var NGUIComponents = NguiController.instance.gameObject;
        if (NGUIComponents == null)
        {
            return;
        }

        // Each lookup is skipped on an empty path and leaves its field null if nothing matches.
        if (!string.IsNullOrEmpty(deployButtonPath))
        {
            var deployButtonTr = NGUIComponents.transform.FindChild(deployButtonPath);
            if (deployButtonTr != null)
            {
                _troopDeployButton = deployButtonTr.gameObject;
            }
        }

        if (!string.IsNullOrEmpty(deployGuidePath))
        {
            var deployGuideTr = NGUIComponents.transform.FindChild(deployGuidePath);
            if (deployGuideTr != null)
            {
                _troopDeployGuide = deployGuideTr.gameObject;
            }
        }

        if (!string.IsNullOrEmpty(heroSkillButtonPath))
        {
            var skillBtnTr = NGUIComponents.transform.FindChild(heroSkillButtonPath);
            if (skillBtnTr != null)
            {
                _skillButton = skillBtnTr.gameObject;
            }
        }

        // Both guides start hidden; OnClick shows each at its step.
        if (_troopDeployGuide != null && _troopDeployGuide.activeSelf)
        {
            _troopDeployGuide.SetActive(false);
        }

        if (skillGuideEffect != null && skillGuideEffect.activeSelf)
        {
            skillGuideEffect.SetActive(false);;
        }
    }

    public override void TutorialStart()
    {
        base.TutorialStart();
        Init(deployCount, troopDeployButtonPath, troopDeployGuidePath, skillButtonPath);

        if (_troopDeployButton != null)
        {
            // The path is null, so SetPressButton uses the button object already found.
            SetPressButton(null, _troopDeployButton, guideArrowTextKey);
            // From here the deploy button's click goes to this object's OnClick instead of its
            // original target.
            BackupButtonMessage(_troopDeployButton);
        }

        // These single-slot fields are assigned, replacing any handler they held.
        Main.instance.myPlayerDataManager.playerData.troopData.troopDeployedDelegate =
            new TroopData.TroopDeployedDelegate(OnDeployTroop);

        Main.instance.tutorialController.useSkillDelegate =
            new TutorialController.UseSkillDelegate(OnUseSkill);
    }

    public override void TutorialEnd()
    {
        base.TutorialEnd();

        if (_enabledGuiLayerBackup != int.MinValue)
        {
            _enabledGuiGo.layer = _enabledGuiLayerBackup;
        }

        Main.instance.myPlayerDataManager.playerData.troopData.troopDeployedDelegate = null;
        Main.instance.tutorialController.useSkillDelegate = null;
        // Returns the button's original target in case the step ends before it was clicked.
        RestoreButtonMessage(_enabledGuiGo);
    }

    void OnDeployTroop()
    {
        if (Main.instance.gameMode == Main.GameModeType.ATTACK || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            // Only deployments in ATTACK or ATTACK_MISSION count toward the target.
            _currentDeployCount++;
        }
    }

    bool IsDeployTroopCountReached()
    {
        if (_currentDeployCount >= _troopCountToDeploy)
        {
            return true;
        }

        return false;
    }

    void OnUseSkill(SkillCommonTable skillTable)
    {
        _isSkillUsed = true;
        // Any skill sets the flag, but only an ACTIVE skill hides the skill guide effect.
        if (skillTable.skillCategory == SkillCategory.ACTIVE)
        {
            if (skillGuideEffect != null && skillGuideEffect.activeSelf)
            {
                skillGuideEffect.SetActive(false);    
            }
        }
    }

    void Update()
    {
        // Entering build mode finishes the step whatever stage it reached.
        if (Main.instance.gameMode == Main.GameModeType.BUILD)
        {
            Main.instance.tutorialController.TutorialActionComplete();
            return;
        }

        // On a win or loss the guides and arrow are hidden every frame, and the checks below still
        // run.
        if (Main.instance.attackController.state == BattleController.StateType.WIN ||
            Main.instance.attackController.state == BattleController.StateType.LOSE)
        {
            if (_troopDeployGuide != null && _troopDeployGuide.activeSelf)
            {
                _troopDeployGuide.SetActive(false);
            }

            if (skillGuideEffect != null && skillGuideEffect.activeSelf)
            {
                skillGuideEffect.SetActive(false);
            }

            if (_prevGuideArrow != null)
            {
                Main.instance.tutorialController.RemoveGuideArrow(_prevGuideArrow);
            }
        }

        // Runs once when enough troops are deployed: the deploy guide is hidden. If a deployed
        // hero is still alive and no skill was used, the arrow moves to the skill button; if all
        // deployed heroes are dead, the skill effect is hidden instead.
        if (IsDeployTroopCountReached() && _isCheckDeployTroopCount)
        {
            _isCheckDeployTroopCount = false;
            _troopDeployGuide.SetActive(false);

            if (!Main.instance.myPlayerDataManager.playerData.heroData.isAllDeployedHeroObjectsDead)
            {
                if (!_isSkillUsed)
                {
                    SetPressButton(null, _skillButton, skillGuideArrowTextKey);
                    // Redirects the skill button so its click reaches OnClick and moves the step
                    // to SKILL_BUTTON_CLICKED.
                    BackupButtonMessage(_skillButton);
                }
            }
            else
            {
                if (skillGuideEffect != null && skillGuideEffect.activeSelf)
                {
                    skillGuideEffect.SetActive(false);
                }
            }
        }
        else
        {
            // Before the count is reached, losing every deployed hero still hides the skill guide.
            if (Main.instance.myPlayerDataManager.playerData.heroData.isAllDeployedHeroObjectsDead)
            {
                if (skillGuideEffect != null && skillGuideEffect.activeSelf)
                {
                    skillGuideEffect.SetActive(false);
                }
            }
        }
    }

    void BackupButtonMessage(GameObject guiComponent)
    {
        if (guiComponent == null)
        {
            return;
        }

        UIButtonMessage buttonMessage = guiComponent.GetComponent<UIButtonMessage>();
        UIButtonRepeatMessage repeatButtonMessage = guiComponent.GetComponent<UIButtonRepeatMessage>();

        // UIButtonMessage is checked first when both components exist, the same order
        // RestoreButtonMessage uses, so the same component gets restored.
        if (buttonMessage != null)
        {
            _buttonTargetBackup = buttonMessage.target;
            _buttonFunctionNameBackup = buttonMessage.functionName;
            _buttonIncludeChildrenBackup = buttonMessage.includeChildren;
            buttonMessage.target = this.gameObject;
            // The button now sends OnClick to this object instead of its original target.
            buttonMessage.functionName = "OnClick";
        }
        else if (repeatButtonMessage != null)
        {
            _buttonTargetBackup = repeatButtonMessage.target;
            _buttonFunctionNameBackup = repeatButtonMessage.functionName;
            _buttonIncludeChildrenBackup = repeatButtonMessage.includeChildren;
            repeatButtonMessage.target = this.gameObject;
            repeatButtonMessage.functionName = "OnClick";
        }
    }

    void RestoreButtonMessage(GameObject guiComponent)
    {
        if (guiComponent == null)
        {
            return;
        }

        UIButtonMessage buttonMessage = guiComponent.GetComponent<UIButtonMessage>();

        UIButtonRepeatMessage repeatButtonMessage = guiComponent.GetComponent<UIButtonRepeatMessage>();

        // Either message component is restored to its backed-up target and function.
        if (buttonMessage != null)
        {
            buttonMessage.functionName = _buttonFunctionNameBackup;
            buttonMessage.includeChildren = _buttonIncludeChildrenBackup;
            buttonMessage.target = _buttonTargetBackup;
        }
        else if (repeatButtonMessage != null)
        {
            repeatButtonMessage.functionName = _buttonFunctionNameBackup;
            repeatButtonMessage.includeChildren = _buttonIncludeChildrenBackup;
            repeatButtonMessage.target = _buttonTargetBackup;
        }
    }

    void OnClick()
    {
        if (_prevGuideArrow != null)
        {
            Main.instance.tutorialController.RemoveGuideArrow(_prevGuideArrow);
        }

        // Each redirected click advances one step and shows the guide for that step.
        if (_tutorialStep == TutorialStep.START)
        {
            _tutorialStep = TutorialStep.DEPLOY_BUTTON_CLICKED;

            if (_troopDeployGuide != null && !_troopDeployGuide.activeSelf)
            {
                _troopDeployGuide.SetActive(true);
            }
        }
        else if (_tutorialStep == TutorialStep.DEPLOY_BUTTON_CLICKED)
        {
            _tutorialStep = TutorialStep.SKILL_BUTTON_CLICKED;
            
            // The skill guide is shown only if no skill has been used yet.
            if (!_isSkillUsed)
            {
                if (skillGuideEffect != null && !skillGuideEffect.activeSelf)
                {
                    skillGuideEffect.SetActive(true);
                }
            }
        }

        // Send forwards the click from the backup fields, so the original target still gets its
        // message; the restore then lets later clicks go straight there.
        Send();
        RestoreButtonMessage(_enabledGuiGo);
    }

    void Send()
    {
        if (string.IsNullOrEmpty(_buttonFunctionNameBackup))
        {
            return;
        }

        if (_buttonTargetBackup == null)
        {
            return;
        }

        // With includeChildren, the message goes to every Transform under the saved target, the
        // target itself included.
        if (_buttonIncludeChildrenBackup)
        {
            Transform[] trs = _buttonTargetBackup.GetComponentsInChildren<Transform>();
            for (int i = 0, imax = trs.Length; i < imax; ++i)
            {
                Transform t = trs[i];
                // DontRequireReceiver keeps objects without the method from raising an error.
                t.gameObject.SendMessage(_buttonFunctionNameBackup, gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            _buttonTargetBackup.SendMessage(_buttonFunctionNameBackup, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    void SetPressButton(string guiButtonPath, GameObject guiButton, string textKeyForGuideArrow)
    {
        // A path takes precedence over a passed object; if the path finds nothing, the method
        // returns without changing the guided object or the arrow.
        if (!string.IsNullOrEmpty(guiButtonPath))
        {
            Transform tr = NguiController.instance.transform.FindChild(guiButtonPath);
            if (tr == null)
            {
                return;
            }

            _enabledGuiGo = tr.gameObject;
        }
        else if (guiButton != null)
        {
            _enabledGuiGo = guiButton;
        }

        // A hidden button is switched on so the arrow points at something visible.
        if (_enabledGuiGo != null && !_enabledGuiGo.activeSelf)
        {
            _enabledGuiGo.SetActive(true);
        }

        SetupGuideArrow(textKeyForGuideArrow);
    }

    void SetupGuideArrow(string textKeyForGuideArrow)
    {
        // Removing the old arrow first keeps at most one guide arrow from this step on screen.
        if (_prevGuideArrow != null)
        {
            Main.instance.tutorialController.RemoveGuideArrow(_prevGuideArrow);
        }

        TutorialConfiguration configuration = this.gameObject.GetComponent<TutorialConfiguration>();
        TutorialController.ArrowType arrowType = TutorialController.ArrowType.DOWN;
        Vector3 guideArrowOffset = Vector3.zero;

        // Without a TutorialConfiguration the arrow points DOWN with no offset; the configured
        // offset's z is dropped.
        if (configuration != null)
        {
            arrowType = configuration.GetGuideArrowType();
            guideArrowOffset = new Vector3(
                configuration.guideArrowOffset.x, 
                configuration.guideArrowOffset.y, 
                0.0f);
        }

        _prevGuideArrow = Main.instance.tutorialController.CreateGuideArrowOnUI(
            _enabledGuiGo,
            LocalizationTable.instance.GetString(textKeyForGuideArrow) ,
            arrowType,
            guideArrowOffset
            );
    }
}
