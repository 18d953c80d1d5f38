/*
 * Shows a laboratory window with two tabs, one for troop research and one for multi-search
 * research, and keeps the tab panels, their checkboxes and the matching info component in step.
 * Init stores the background object and opens the tab named by the argument. The tab button
 * handlers switch tabs later and re-initialize the shown panel's info with that same stored
 * background object. The Finish methods pass completion on to the info components so they can
 * refresh.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using LocalizationSystem;
using RenriVo.GUI.Popup;
using RenriVo;
using Player.Boosting;

namespace RenriVo.GUI.Windows
{
    public class LaboratoryWindow : BaseWindow
    {

        // type : 1
        public GameObject TroopResearchGo;
        // type : 2
        public GameObject FindResearchGo;

        public UICheckbox troopResearchCheckbox;
        public UICheckbox multisearchResearchCheckbox;

        public TroopResearchInfo troopResearchInfo;
        public MultiSearchResearchInfo multiSearchResearchInfo;


        /// <summary>
        /// Kept from Init so that tab switches can re-initialize either info panel with it; it
        /// stays unset if Init gets any argument that is not InitArguments.
        /// </summary>
        Player.Bg.BgObject _bgObject;
        public enum LaboratoryPopType
        {
            RESEARCH = 1,
            MULTI_SEARCH = 2
        }

        public class InitArguments
        {
            public Player.Bg.BgObject bgObject;
            public int laboratoryType;
        }



        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            // With any other argument type, the panels and checkboxes keep whatever state they
            // already had.
            if (windowInitArg is InitArguments == false)
                return;
            InitArguments arg = (InitArguments)windowInitArg;
            _bgObject = arg.bgObject;

            int type = arg.laboratoryType;
            // Only 2 opens the multi-search tab; 1 and every other value, for example 0 or 3, open
            // the troop tab.
            switch (type)
            {
                case 1:
                    TroopResearchGo.SetActive(true);
                    FindResearchGo.SetActive(false);
					troopResearchCheckbox.isChecked = true;
					multisearchResearchCheckbox.isChecked = false;
                    troopResearchInfo.Init(_bgObject);
                    break;
                case 2:
                    TroopResearchGo.SetActive(false);
                    FindResearchGo.SetActive(true);
                    multiSearchResearchInfo.Init(_bgObject);
                    troopResearchCheckbox.isChecked = false;
					multisearchResearchCheckbox.isChecked = true;
                    break;
                default:
                    TroopResearchGo.SetActive(true);
                    FindResearchGo.SetActive(false);
                    troopResearchInfo.Init(_bgObject);
                    troopResearchCheckbox.isChecked = true;
					multisearchResearchCheckbox.isChecked = false;
                    break;

            }
        }

        public override void Close()
        {
            base.Close();
        }

        #region USER INTERFACE
        [Beebyte.Obfuscator.SkipRename]
        void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow(null);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickTroopResearchTabButton()
        {
            // The info component is initialized only when the tab actually changes, so clicking
            // the tab that is already open does nothing.
            if (TroopResearchGo.activeSelf == false)
            {
                TroopResearchGo.SetActive(true);
                FindResearchGo.SetActive(false);
                troopResearchCheckbox.isChecked = true;
                multisearchResearchCheckbox.isChecked = false;
                troopResearchInfo.Init(_bgObject);
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickMultiSearchResearchTabButton()
        {
            // Same guard as the troop tab: the multi-search info is set up again only when
            // switching away from the troop tab.
            if (FindResearchGo.activeSelf == false)
            {
                FindResearchGo.SetActive(true);
                TroopResearchGo.SetActive(false);
                troopResearchCheckbox.isChecked = false;
                multisearchResearchCheckbox.isChecked = true;
                multiSearchResearchInfo.Init(_bgObject);
            }
        }
        #endregion USER INTERFACE

        #region BOOSTING
        /// <summary>
        /// The base window's boosting logic receives RESEARCH_DC as the coupon type for this
        /// window.
        /// </summary>
        protected override BoostingCouponType GetBoostingCouponType()
        {
            return BoostingCouponType.RESEARCH_DC;
        }

        
        /// <summary>
        /// 병종연구가 끝났을때 , 관련 refrash 작업해준다.
        /// </summary>
        public void FinishTroopResearch()
        {
            troopResearchInfo.FinishTroopResearch();
        }

        /// <summary>
        /// 멀티 서치 연구가 끝났을떄 , 관련 refrash 작업해준다.
        /// </summary>
        public void FinishMultiSearchResearch()
        {
            multiSearchResearchInfo.FinishMultiSearchResearch();
        }


        #endregion BOOSTING





    }
}
