using UnityEngine;
#if NGUI
using RenriVo.GUI;
#endif
using RenriVo.Base;
using RenriVo.AssistantSystem.J;
namespace Player.Guide
{
    public class GuideOnTargetGameObjectDeactivated : GuideBase
    {
        [HierarchyWeakRef]
        public string staticGameObjectPath;

        private GameObject _staticGameObject;

        public GuideOnTargetGameObjectDeactivated()
        {
        }

        public override void GuideStart()
        {
            base.GuideStart();
        }

        public override void GuideEnd()
        {
            base.GuideEnd();
        }

        public override bool IsUseNextGuideForConditionCheck() { return true; }

        public override bool IsGuideConditionSatisfied()
        {
            if (_staticGameObject == null)
            {
                GameObject nguiRoot = NguiController.instance.gameObject;
                if (nguiRoot == null) { return false; }

                if (string.IsNullOrEmpty(staticGameObjectPath) == false)
                {
                    Transform targetTransform = nguiRoot.transform.FindChild(staticGameObjectPath);
                    if (targetTransform != null)
                    {
                        _staticGameObject = targetTransform.gameObject;
                    }
                    else
                    {
                        // 그림자 처리를 위해 게임 퀄리티 설정에서 가이드 판의 출력을 제한하는 케이스를 추가함
                        GameQualityTable.GameQuailityRecord gameQualityRecord = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
                        if (JWWW.instance.myIni.lowSpec || gameQualityRecord.clearWindowPopup || RenriVo.Controller.Main.instance.clearWindowPopup)
                        {
                            return true;
                        }

                        return false;
                    }
                }
            }

            if (_staticGameObject != null && _staticGameObject.activeSelf == false)
            {
                return true;
            }

            return false;
        }
    }
}
