/*
 * Hero ship tile component combining destructible, informable and upgradable behaviour through
 * helper objects built in Init. A touch moves the ship by entering move mode. Arrange runs the
 * base arrangement and then the destructible helper's. The information UI shows an icon when a
 * hero quest dispatch is available or the ship has rewardable missions. Its label prefers the
 * quest-finished text over the quest-available text. It has no repair support.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Bg.Interface;
using Player.Common;
using Player.Common.Interface;
using Player.Mission;

namespace Player.Bg
{
    public class CompBgHeroShip : CompBgTileObject, ICompBgDestructible, ICompBgInformable, ICompBgUpgradable
    {
        private BgHeroShip _bgHeroShip;
        private CompBgDestructibleObject _compBgDestructibleObject;
        private CompBgInformableObject _compBgInformableObject;
        private CompBgUpgradableObject _compBgUpgradableObject;

        public CompBgHeroShip()
        {

        }
        
        public override void Init( BgObject bgObject ){

            _bgHeroShip = bgObject as BgHeroShip;

            base.Init(bgObject);

            // The helpers are built after base.Init. Arrange and every interface method below use
            // them, so Init must come first.
            _compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
            _compBgInformableObject = new CompBgInformableObject(bgObject);
            _compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
        }
        
        public override void Arrange(){
            base.Arrange();

            _compBgDestructibleObject.Arrange();
        }

        #region ICompBgDestructible
        
        /// <summary>
        /// Damage and direction are passed to the helper unchanged; no range check on damage
        /// happens here.
        /// </summary>
        public void Damage( int damage, Vector3 attackDirection )
        {
            _compBgDestructibleObject.Damage(damage, attackDirection);
        }
        
        public void Destruct()
        {
            _compBgDestructibleObject.Destruct();
        }
        
        public void OnSetTarget()
        {
            _compBgDestructibleObject.OnSetTarget();
        }
        
        public void ShowResource()
        {
            _compBgDestructibleObject.ShowResource();
        }
        
        public void RemoveWreckage()
        {
            _compBgDestructibleObject.RemoveWreckage();
        }

        public void ShowDamagedBgObject()
        {
            _compBgDestructibleObject.ShowDamagedBgObject();
        }
        #endregion
        
        #region ICompBgInformable

        public void Inform()
        {
            _compBgInformableObject.Inform();
        }
        #endregion

        #region ICompBgUpgradable
        
        public void Upgrade()
        {
            _compBgUpgradableObject.Upgrade();
        }
        
        public void CancelUpgrade()
        {
            _compBgUpgradableObject.CancelUpgrade();
        }
        
        public void FinishUpgradeNow()
        {
            _compBgUpgradableObject.FinishUpgradeNow();
        }
        
        public void HideBgUpgradableSign()
        {
            _compBgUpgradableObject.HideBgUpgradableSign();
        }
        
        public void CheckBgUpgradableSign()
        {
            _compBgUpgradableObject.CheckBgUpgradableSign();
        }

        #endregion

        /// <summary>
        /// Does not call base.RunTouchAction; a touch only puts this ship into move mode.
        /// </summary>
        public override void RunTouchAction()
        {
            RenriVo.Controller.Main.instance.buildController.EnterMoveMode( _bgHeroShip );
        }
        
        #region Informable
        
        protected override bool UpdateInformationUi()
        {
            if (!base.UpdateInformationUi())
            {
                return false;
            }

            // Either condition alone is enough: with no dispatch available but 2 rewardable
            // missions, the icon still shows. With neither, infoUiType is reset to NONE, clearing
            // any earlier icon state.
            if ( RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.IsDispatchAvailable() || _bgHeroShip.rewardableMissionCount > 0 )
            {
                infoUiType = InfoUiType.INFORMATION_ICON;
            }
            else
            {
                infoUiType = InfoUiType.NONE;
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
                // The icon is fetched and activated once, but its label is set below on every call
                // so it follows the current state.
                if (_informationIcon == null)
                {

                    _informationIcon = NguiController.instance.GetInfomationIcon(_bgHeroShip.id);

                    _informationIcon.Activate(true);
                }

                // Rewardable missions take priority, so with both conditions true the label reads
                // quest finished. If neither holds at this moment, the label keeps its previous
                // text.
                if ( _bgHeroShip.rewardableMissionCount > 0 )
                {
                    _informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.Touchaction_QuestFinish));
                }
                else if ( RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.IsDispatchAvailable() )
                {
                    _informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.Touchaction_QuestAvailable));
                }
                
                NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);
                
                // Returns false once the icon is shown, as on base failure; returns true only when
                // no icon applies.
                return false;
            }
            
            return true;
        }

        #endregion

        protected override void OnDestroy()
        {
            _bgHeroShip = null;

            base.OnDestroy();
        }

    }
}
