/*
 * Notice board component that enters move mode when touched and shows an information icon while
 * any daily mission is complete. UpdateInformationUi sets the icon type, and ActivateInformationUi
 * creates, labels and positions the icon.
 */
using UnityEngine;
using RenriVo.GUI;
using Player.Common.Interface;

using LocalizationSystem;

namespace Player.Bg
{
    public sealed class CompBgNoticeBoard : CompBgExternalObject
    {
        private BgNoticeBoard _bgNoticeBoard;
        
        public CompBgNoticeBoard()
        {
            
        }
        
        public override void Init( BgObject bgObject ){

            // Unlike the other components here, base.Init runs before the typed reference is set,
            // so _bgNoticeBoard is still null during base setup.
            base.Init(bgObject);

            _bgNoticeBoard = bgObject as BgNoticeBoard;
        }

        public override void RunTouchAction(){
            // Base touch handling runs first, then this board enters move mode.
            base.RunTouchAction();

            RenriVo.Controller.Main.instance.buildController.EnterMoveMode( _bgNoticeBoard );
        }
        
        #region Informable
        
        protected override bool UpdateInformationUi()
        {
            if (!base.UpdateInformationUi())
            {
                return false;
            }

            // If no daily mission is complete, infoUiType is left as the base set it.
            if (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.dailyMissionData.isCompleteAny)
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
                if (_informationIcon == null)
                {
                    _informationIcon = NguiController.instance.GetInfomationIcon(_bgNoticeBoard.id);
                    _informationIcon.Activate(true);
                }
                // The label is set on every call, while creation and activation above happen only
                // once.
                _informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.DailyMissionWindow_MissionComplete));
                NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);
                    
                return false;
            }
            
            return true;
        }
        #endregion

        protected override void OnDestroy()
        {
            _bgNoticeBoard = null;
            
            base.OnDestroy();
        }
    }
}
