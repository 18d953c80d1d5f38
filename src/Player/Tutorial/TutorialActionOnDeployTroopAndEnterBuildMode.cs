/*
 * Guides the player through an attack tutorial step that ends when the game switches to build
 * mode. TutorialStart finds the deploy button, the deploy guide and the skill button under the
 * NGUI controller. It points a guide arrow at the skill button and redirects that button's click
 * message to OnClick here, which advances the step, shows the matching guide, forwards the click
 * to the original receiver and restores the button. The skill-use and troop-deploy delegates feed
 * _isSkillUsed and the deploy counter, which Update reads each frame to move the arrow to the
 * deploy button and to hide guides. Only one button's message settings are backed up at a time, so
 * each redirect must be restored before the next one is made.
 */
using UnityEngine;
using RenriVo.Controller;
using Player.Skill;
using Player.Tutorial;
using Player.Troop;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.Buttons;

namespace Player.Tutorial {
[ExecuteInEditMode]
public class TutorialActionOnDeployTroopAndEnterBuildMode : TutorialAction {

    /// <summary>
    /// Path below the NGUI controller's transform, resolved in Init; an empty or unmatched path
    /// leaves the deploy button unset.
    /// </summary>
    [HierarchyWeakRef]
    public string troopDeployButtonPath;

    [HierarchyWeakRef]
    public string troopDeployGuidePath;

    /// <summary>
    /// Number of counted deploys after which the deploy guide is hidden; Init raises zero or
    /// negative values to 1.
    /// </summary>
    public int deployCount;

    public string guideArrowTextKey;

    [HierarchyWeakRef]
    public string skillButtonPath;

    /// <summary>
    /// Scene object shown on the first redirected click and hidden on active-skill use, when every
    /// deployed hero is dead, or when the battle ends.
    /// </summary>
    public GameObject skillGuideEffect;

    public string skillGuideArrowTextKey;

    [Beebyte.Obfuscator.Skip]
    public enum TutorialStep {
        START,
        DEPLOY_BUTTON_CLICKED,
        SKILL_BUTTON_CLICKED
    }

    private GameObject _troopDeployButton;
    private GameObject _troopDeployGuide;
    private GameObject _skillButton;
    private TutorialStep _tutorialStep;
    /// <summary>
    /// Button that currently carries the guide arrow and, after BackupButtonMessage, the redirected
    /// message.
    /// </summary>
    private GameObject _enabledGuiGo;
    /// <summary>
    /// int.MinValue marks that no layer was saved, so TutorialEnd leaves the layer alone.
    /// </summary>
    private int _enabledGuiLayerBackup = int.MinValue;
    private int _troopCountToDeploy;
    private int _currentDeployCount;
    /// <summary>
    /// The single arrow on screen; SetupGuideArrow removes it before making a new one.
    /// </summary>
    private GameObject _prevGuideArrow;
    private bool _isCheckDeployTroopCount = true;
    /// <summary>
    /// Message settings of the one redirected button; Send reads them to forward clicks and
    /// RestoreButtonMessage writes them back.
    /// </summary>
    private GameObject _buttonTargetBackup;
    private string _buttonFunctionNameBackup;
    private bool _buttonIncludeChildrenBackup;
    private bool _isSkillUsed;
    /// <summary>
    /// Set the first time Update moves the arrow to the deploy button, so that move happens once
    /// rather than every frame.
    /// </summary>
    private bool _isTroopDeployGuidePlaying;

    /// <summary>
    /// Resets per-run state and looks up the three GUI objects; TutorialStart calls it, so every
    /// start begins at START with zero deploys.
    /// </summary>
    public void Init(int deployTroopCount, string deployButtonPath, string deployGuidePath, string heroSkillButtonPath) {
        _tutorialStep = TutorialStep.START;
        _troopCountToDeploy = deployTroopCount;
        _isCheckDeployTroopCount = true;
        _isTroopDeployGuidePlaying = false;

        // Example: deployTroopCount 0 becomes 1, so a single deploy is enough.
        if (deployTroopCount <= 0) {
            _troopCountToDeploy = 1;
        } else {
        }

        _currentDeployCount = 0;

        // If the NGUI object is missing, the lookups and the guide hiding below are skipped, and
        // the object fields keep their previous values.
        GameObject nguiCameraGo = NguiController.instance.gameObject;
        if (nguiCameraGo == null) {
            return;
        } else {
        }

        if (!string.IsNullOrEmpty(deployButtonPath)) {
            Transform t = nguiCameraGo.transform.FindChild(deployButtonPath);
            if (t != null) {
                _troopDeployButton = t.gameObject;
            } else {
            }
        } else {
        }

        if (!string.IsNullOrEmpty(deployGuidePath)) {
            Transform t = nguiCameraGo.transform.FindChild(deployGuidePath);
            if (t != null) {
                _troopDeployGuide = t.gameObject;
            } else {
            }
        } else {
        }

        if (!string.IsNullOrEmpty(heroSkillButtonPath)) {
            Transform t = nguiCameraGo.transform.FindChild(heroSkillButtonPath);
            if (t != null) {
                _skillButton = t.gameObject;
            } else {
            }
        } else {
        }

        // Both guides start hidden; OnClick turns them on as the steps advance.
        if (_troopDeployGuide != null && _troopDeployGuide.activeSelf) {
            _troopDeployGuide.SetActive(false);
        } else {
        }

        if (skillGuideEffect != null && skillGuideEffect.activeSelf) {
            skillGuideEffect.SetActive(false);
        } else {
        }
    } // end Init

    public override void TutorialStart() {
        base.TutorialStart();
        Init(deployCount, troopDeployButtonPath, troopDeployGuidePath, skillButtonPath);

        // The skill button is the first target: the arrow goes there and its click is routed to
        // OnClick.
        if (_skillButton != null) {
            SetPressButton(null, _skillButton, skillGuideArrowTextKey);
            BackupButtonMessage(_skillButton);
        } else {
        }

        // The delegates are assigned rather than added, so they replace any other handler;
        // TutorialEnd sets them back to null.
        Main.instance.tutorialController.useSkillDelegate = OnUseSkill;
        Main.instance.myPlayerDataManager.playerData.troopData.troopDeployedDelegate = OnDeployTroop;
    } // end TutorialStart

    public override void TutorialEnd() {
        base.TutorialEnd();

        if (_enabledGuiLayerBackup != int.MinValue) {
            _enabledGuiGo.layer = _enabledGuiLayerBackup;
        } else {
        }
        Main.instance.myPlayerDataManager.playerData.troopData.troopDeployedDelegate = null;
        Main.instance.tutorialController.useSkillDelegate = null;

        // Puts the last redirected button's message settings back, so it no longer calls OnClick.
        RestoreButtonMessage(_enabledGuiGo);
    } // end TutorialEnd

    private void OnDeployTroop() {
        // Deploys outside ATTACK and ATTACK_MISSION modes are not counted.
        bool isAttackMode = Main.instance.gameMode == Main.GameModeType.ATTACK || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION;
        if (isAttackMode) {
            _currentDeployCount++;
        } else {
        }
    } // end OnDeployTroop

    /// <summary>
    /// Example: with 3 troops to deploy, it turns true on the third counted deploy and stays true.
    /// </summary>
    private bool IsDeployTroopCountReached() {
        if (_currentDeployCount >= _troopCountToDeploy) {
            return true;
        } else {
        }
        return false;
    } // end IsDeployTroopCountReached 

    private void OnUseSkill(SkillCommonTable skillTable) {
        // Any skill marks the skill step as done for Update, but only an active skill hides the
        // skill effect.
        _isSkillUsed = true;
        // turn off skillGuideEffect
        if (skillTable.skillCategory == SkillCategoryType.ACTIVE) {
            if (skillGuideEffect != null && skillGuideEffect.activeSelf) {
                skillGuideEffect.SetActive(false);
            } else {
            }
        } else {
        }
    } // end OnUseSkill

    private void Update() {
        // Reaching build mode completes the action and skips the rest of the frame.
        bool isBuildMode = (Main.instance.gameMode == Main.GameModeType.BUILD);
        if (isBuildMode) {
            RenriVo.Controller.Main.instance.tutorialController.TutorialActionComplete();
            return;
        } else {
            // check if battle is finished
            switch (Main.instance.attackController.state) {
                case RenriVo.Controller.MainController.BattleController.StateType.WIN:
                case RenriVo.Controller.MainController.BattleController.StateType.LOSE:
                    if (_troopDeployGuide != null && _troopDeployGuide.activeSelf) {
                        _troopDeployGuide.SetActive(false);
                    } else {
                    }

                    if (skillGuideEffect != null && skillGuideEffect.activeSelf) {
                        skillGuideEffect.SetActive(false);
                    } else {
                    }

                    if (_prevGuideArrow != null) {
                        Main.instance.tutorialController.RemoveGuideArrow(_prevGuideArrow);
                    } else {
                    }

                    break;
            } // end switch
        } // end if

        // With no living deployed hero the skill effect is hidden; then either the deploy guide is
        // hidden because the count is reached, or, once, the arrow and click redirect move to the
        // deploy button.
        if (Main.instance.myPlayerDataManager.playerData.heroData.isAllDeployedHeroObjectsDead) {
            // deactivate skillGuideEffect
            if (skillGuideEffect != null && skillGuideEffect.activeSelf) {
                skillGuideEffect.SetActive(false);
            } else {
            }

            if (IsDeployTroopCountReached() && _isCheckDeployTroopCount) {
                _troopDeployGuide.SetActive(false);
            } else {
                if (!_isTroopDeployGuidePlaying) {
                    _isTroopDeployGuidePlaying = true;
                    // The previous button is restored first because BackupButtonMessage overwrites
                    // the single set of backup fields.
                    RestoreButtonMessage(_enabledGuiGo);
                    SetPressButton(null, _troopDeployButton, guideArrowTextKey);
                    BackupButtonMessage(_troopDeployButton);
                } else {
                }
            } // end if

        } else {
            // While heroes live, the deploy button is guided only after a skill was used; later
            // frames hide the deploy guide once the count is reached.
            if (_isSkillUsed) {
                if (!_isTroopDeployGuidePlaying) {
                    _isTroopDeployGuidePlaying = true;
                    SetPressButton(null, _troopDeployButton, guideArrowTextKey);
                    BackupButtonMessage(_troopDeployButton);
                } else {
                    if (IsDeployTroopCountReached() && _isCheckDeployTroopCount) {
                        _troopDeployGuide.SetActive(false);
                    } else {
                    }
                }
            } // end if
        }
    } // end Update

    /// <summary>
    /// Saves the button's message settings and points its message at this object's OnClick.
    /// UIButtonMessage is preferred over UIButtonRepeatMessage, and a button with neither is left
    /// as it is, with the old backup kept.
    /// </summary>
    private void BackupButtonMessage(GameObject guiComponent) {
        if (guiComponent == null) {
            return;
        } else {
        }

        UIButtonMessage uiButtonMessage = guiComponent.GetComponent<UIButtonMessage>();
        UIButtonRepeatMessage uiButtonRepeatMessage = guiComponent.GetComponent<UIButtonRepeatMessage>();
        if (uiButtonMessage != null) {
            _buttonTargetBackup = uiButtonMessage.target;
            _buttonFunctionNameBackup = uiButtonMessage.functionName;
            _buttonIncludeChildrenBackup = uiButtonMessage.includeChildren;
            uiButtonMessage.target = base.gameObject;
            uiButtonMessage.functionName = "OnClick";
        } else {
            if (uiButtonRepeatMessage != null) {
                _buttonTargetBackup = uiButtonRepeatMessage.target;
                _buttonFunctionNameBackup = uiButtonRepeatMessage.functionName;
                _buttonIncludeChildrenBackup = uiButtonRepeatMessage.includeChildren;
                uiButtonRepeatMessage.target = base.gameObject;
                uiButtonRepeatMessage.functionName = "OnClick";
            } else {
            }
        }
    } // end BackupButtonMessage

    /// <summary>
    /// UIButtonMessage wins when both components exist, matching BackupButtonMessage.
    /// </summary>
    private void RestoreButtonMessage(GameObject guiComponent) {
        // A null object is ignored, which lets OnClick and TutorialEnd call this even when no
        // button was resolved.
        if (guiComponent == null) {
            return;
        } else {
        }

        UIButtonMessage uiButtonMessage = guiComponent.GetComponent<UIButtonMessage>();
        if (uiButtonMessage != null) {
            uiButtonMessage.functionName = _buttonFunctionNameBackup;
            uiButtonMessage.includeChildren = _buttonIncludeChildrenBackup;
            uiButtonMessage.target = _buttonTargetBackup;
        } else {
            UIButtonRepeatMessage uiButtonRepeatMessage = guiComponent.GetComponent<UIButtonRepeatMessage>();
            if (uiButtonRepeatMessage != null) {
                uiButtonRepeatMessage.functionName = _buttonFunctionNameBackup;
                uiButtonRepeatMessage.includeChildren = _buttonIncludeChildrenBackup;
                uiButtonRepeatMessage.target = _buttonTargetBackup;
            } else {
            }
        }
    } // end RestoreButtonMessage

    /// <summary>
    /// Called through the redirected button message, which names this method by the string
    /// "OnClick", so the name must stay in step with that string.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    void OnClick() {
        // turn off prev guide arrow
        if (_prevGuideArrow != null) {
            Main.instance.tutorialController.RemoveGuideArrow(_prevGuideArrow);
        } else {
        }

        // turn on skillGuideEffect
        if (_tutorialStep == TutorialStep.START) {
            _tutorialStep = TutorialStep.SKILL_BUTTON_CLICKED;

            if (!_isSkillUsed) {
                if (skillGuideEffect != null && !skillGuideEffect.activeSelf) {
                    skillGuideEffect.SetActive(true);
                } else {
                }
            } else {
            }
        } else {
            if (_tutorialStep == TutorialStep.SKILL_BUTTON_CLICKED) {
                _tutorialStep = TutorialStep.DEPLOY_BUTTON_CLICKED;

                if (!IsDeployTroopCountReached()) {
                    if (_troopDeployGuide != null && !_troopDeployGuide.activeSelf) {
                        _troopDeployGuide.SetActive(true);
                    } else {
                    }
                } else {
                }
            } else {
            }
        } // end if

        // The click is forwarded so the button still does its normal job, then the button is
        // restored, so later clicks bypass OnClick until the next redirect.
        Send();
        RestoreButtonMessage(_enabledGuiGo);
    } // end OnClick

    private void Send() {
        // Nothing is sent unless both a function name and a target were saved.
        if (string.IsNullOrEmpty(_buttonFunctionNameBackup)) {
            return;
        } else {
        }

        if (_buttonTargetBackup == null) {
            return;
        } else {
        }

        // With includeChildren, the message goes to the target and each active descendant, since
        // GetComponentsInChildren includes the object itself; DontRequireReceiver avoids errors
        // for objects lacking the method.
        if (_buttonIncludeChildrenBackup) {
            Transform[] tarnsforms = _buttonTargetBackup.GetComponentsInChildren<Transform>();
            int length = tarnsforms.Length;
            for (int i = 0; i < length; i++) {
                Transform transformItem = tarnsforms[i];
                transformItem.gameObject.SendMessage(_buttonFunctionNameBackup, base.gameObject, SendMessageOptions.DontRequireReceiver);
            }
        } else {
            _buttonTargetBackup.SendMessage(_buttonFunctionNameBackup, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }
    } // end Send

    /// <summary>
    /// Picks the button by path when one is given, otherwise by object. A failed path lookup
    /// returns with no arrow, and a null object with no path keeps the previous _enabledGuiGo.
    /// </summary>
    private void SetPressButton(string guiButtonPath, GameObject guiButton, string textKeyForGuideArrow) {
        if (!string.IsNullOrEmpty(guiButtonPath)) {
            Transform t = NguiController.instance.transform.FindChild(guiButtonPath);
            if (t == null) {
                return;
            } else {
            }
            _enabledGuiGo = t.gameObject;
        } else {
            if (guiButton != null) {
                _enabledGuiGo = guiButton;
            } else {
            }
        }

        // The button is forced active before the arrow is attached to it.
        if (_enabledGuiGo != null && !_enabledGuiGo.activeSelf) {
            _enabledGuiGo.SetActive(true);
        } else {
        }

        // create gui arrow
        SetupGuideArrow(textKeyForGuideArrow);
    } // end SetPressButton

    private void SetupGuideArrow(string textKeyForGuideArrow) {
        // Removing the old arrow first keeps only one on screen.
        if (_prevGuideArrow != null) {
            Main.instance.tutorialController.RemoveGuideArrow(_prevGuideArrow);
        } else {
        }

        // Arrow direction and x/y offset come from a TutorialConfiguration on this object; without
        // one the arrow points DOWN with zero offset, and the offset's z is 0.
        TutorialConfiguration t = base.gameObject.GetComponent<TutorialConfiguration>();
        RenriVo.Controller.MainController.TutorialController.ArrowType arrowType = RenriVo.Controller.MainController.TutorialController.ArrowType.DOWN;
        if (t != null) {
            arrowType = t.GetGuideArrowType();
        } else {
        }
        Vector3 offset = (t != null) ? new Vector3(t.guideArrowOffset.x, t.guideArrowOffset.y, 0f) : Vector3.zero;
        _prevGuideArrow = Main.instance.tutorialController.CreateGuideArrowOnUI(_enabledGuiGo, LocalizationSystem.LocalizationTable.instance.GetString(textKeyForGuideArrow), arrowType, offset);
    } // end SetupGuideArrow
} // end TutorialActionOnDeployTroopAndEnterBuildMode

}
