using UnityEngine;
using Player.Bg;
using RenriVo;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
#if NGUI
using RenriVo.GUI;
#endif
using RenriVo.Base;
using System.Collections.Generic;

namespace Player.Guide
{
    public class GuideConfiguration : MonoBehaviour
    {
        public int order;
        [HierarchyWeakRef]
        public string staticGuiPath;
        public string dynamicGuiPath;
        public string targetBgTypeToSelect;
        public int bgLevel;
        public string missionIdRelatedToUI;
        public string targetBgTypeRelatedToUI;
        public GameObject arrow;
        public string guideArrowTextKey;
        public Vector3 guideArrowOffset = new Vector3(0.0f, 0.0f, -1.0f);
        public RenriVo.Controller.Main.GameModeType activeGameMode = RenriVo.Controller.Main.GameModeType.BUILD;

        private Bg.CompBgObject _targetCompBg;
        private GameObject _staticGui;
        private UIPanel _uiPanel;

        public GameObject guideTarget { get; private set; }

        public GameObject FindGuideTarget()
        {
            GameObject nguiRoot = NguiController.instance.gameObject;
            if (nguiRoot == null) { return null; }

            if (_staticGui == null && string.IsNullOrEmpty(staticGuiPath) == false)
            {
                Transform targetTransform = nguiRoot.transform.FindChild(staticGuiPath);
                if (targetTransform != null)
                {
                    _staticGui = targetTransform.gameObject;
                }
            }

            if (_staticGui != null)
            {
                if (IsGuideTargetRelationCheckRequired())
                {
                    if (IsTargetContextMatch())
                    {
                        return _staticGui;
                    }
                    else
                    {
                        return null;
                    }
                }

                return _staticGui;
            }
            else if (string.IsNullOrEmpty(dynamicGuiPath) == false)
            {
                if (IsGuideTargetRelationCheckRequired())
                {
                    if (IsTargetContextMatch() == false)
                    {
                        return null;
                    }
                }

                Transform targetTransform = nguiRoot.transform.FindChild(dynamicGuiPath);

                if (targetTransform != null)
                {
                    _uiPanel = RenriVoUtility.GetComponentInParents<UIPanel>(targetTransform);

                    return targetTransform.gameObject;
                }
            }
            else if (string.IsNullOrEmpty(targetBgTypeToSelect) == false)
            {
                List<Player.Bg.BgObject> bgObjectList = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType((Player.Bg.BgType)System.Enum.Parse(typeof(Player.Bg.BgType), targetBgTypeToSelect.ToUpper()));
                if (bgObjectList.Count > 0)
                {
                    Player.Bg.BgObject bgObject = bgObjectList[0];
                    if (bgLevel != 0)
                    {
                        for (int i = 0; i < bgObjectList.Count; i++)
                        {
                            if (bgObjectList[i].bgProductTable.level == bgLevel)
                            {
                                bgObject = bgObjectList[i];
                                break;
                            }
                        }
                    }

                    if (bgObject.compBgObject != null)
                    {
                        _targetCompBg = bgObject.compBgObject;
                        return bgObject.compBgObject.gameObject;
                    }
                }
            }

            return null;
        }

        private bool IsGuideTargetRelationCheckRequired()
        {
            if (string.IsNullOrEmpty(targetBgTypeRelatedToUI) == false || string.IsNullOrEmpty(missionIdRelatedToUI) == false)
            {
                return true;
            }
            return false;
        }

        private bool IsTargetContextMatch()
        {
            if (string.IsNullOrEmpty(targetBgTypeRelatedToUI) == false)
            {
                BgType curType = BgType.NONE;
                if (RenriVo.Controller.Main.instance.buildController.selectedMoveBgObject != null)
                {
                    curType = RenriVo.Controller.Main.instance.buildController.selectedMoveBgObject.bgType;
                }
                else if (RenriVo.Controller.Main.instance.buildController.triedBgProductTable != null)
                {
                    curType = RenriVo.Controller.Main.instance.buildController.triedBgProductTable.bgType;
                }

                if (curType.ToString() == targetBgTypeRelatedToUI.ToUpper())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (string.IsNullOrEmpty(missionIdRelatedToUI) == false)
            {
                MissionWindow window = WindowManager.instance.GetWindow<MissionWindow>();
                if(window != null && window.curMissionButton != null)
                {
                    if (window.curMissionButton.missionId == missionIdRelatedToUI)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private void UpdateGuideArrowTransform()
        {
            if (_targetCompBg != null)
            {
                Vector3 convertedTargetBgTouchActionButtonPos = _targetCompBg.touchActionButtonPos + guideArrowOffset;
                NguiController.instance.TransformWorldToNGUI(arrow.transform, convertedTargetBgTouchActionButtonPos);
                arrow.transform.localPosition = new Vector3(arrow.transform.localPosition.x,
                  arrow.transform.localPosition.y, 1);
            }
            else
            {
                arrow.transform.position = guideTarget.transform.position;
                arrow.transform.localPosition += guideArrowOffset;
                arrow.transform.localScale = Vector3.one;
            }
        }

        public void Deactivate()
        {
            guideTarget = null;

            if (arrow != null)
            {
                arrow.SetActive(false);
            }
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            _uiPanel = null;
        }

        void OnEnable()
        {
            if (arrow == null) { return; }

            if (activeGameMode != RenriVo.Controller.Main.instance.gameMode) { return; }

            guideTarget = FindGuideTarget();

            if (guideTarget == null) { return; }

            if (string.IsNullOrEmpty(guideArrowTextKey) == false)
            {
                UILabel[] labels = arrow.GetComponentsInChildren<UILabel>(true);
                foreach (var label in labels)
                {
                    label.text = LocalizationSystem.LocalizationTable.instance.GetString(guideArrowTextKey);
                    break;
                }
            }

            UpdateGuideArrowTransform();

            arrow.SetActive(true);
        }

        void LateUpdate()
        {
            if (activeGameMode != RenriVo.Controller.Main.instance.gameMode) { return; }

            if (arrow == null || guideTarget == null || gameObject.activeSelf == false)
            {
                if(guideTarget == null && _targetCompBg != null)
                {
                    guideTarget = FindGuideTarget();
                    if(guideTarget == null) return;
                }
                else
                {
                    return;
                }
            }

            Vector3 convertedPos = arrow.transform.position;
            if (_uiPanel != null && _uiPanel.clipping != UIDrawCall.Clipping.None && _uiPanel.IsVisible(convertedPos) == false)
            {
                if (arrow.activeSelf)
                {
                    arrow.SetActive(false);
                }
            }
            else
            {
                if (arrow.activeSelf == false)
                {
                    arrow.SetActive(true);
                }
            }

            UpdateGuideArrowTransform();
        }

        void OnDisable()
        {
            if (arrow != null)
            {
                arrow.SetActive(false);
            }
        }
    }
}
