using UnityEngine;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using LocalizationSystem;
using Player.Hero;

namespace RenriVo.GUI.Components
{
    /// <summary>
    /// One stat row of the wing change-ability window: the stat's name, its value against the
    /// highest it can reach at the wing's grade and upgrade level, and a button that rerolls it
    /// for gems (discounted while a stat-change event runs).
    /// </summary>
    public class HeroWingChangeAbilityComponent : MonoBehaviour
    {
        public class InitArguments
        {
            public HeroEquipmentObject equipmentObject;
            public HeroWing.StatFlag statFlag;
            public string heroId;
            public string invenId;
        }

        public UILabel statTitleLabel;
        public UILabel statValueLabel;
        public UILabel costLabel;
        public GameObject discountEventGo;

        private InitArguments _initArgs;

        public void Init(InitArguments initArgs)
        {
            _initArgs = initArgs;
            gameObject.SetActive(true);
            Refresh();
        }

        private void Refresh()
        {
            HeroEquipmentObject equipmentObject = _initArgs.equipmentObject;
            float value = HeroWing.GetStatValue(equipmentObject, _initArgs.statFlag);
            float maxValue = HeroWing.GetStatMaxValue(_initArgs.statFlag, HeroWing.GetGrade(equipmentObject), equipmentObject.upgradeLevel);

            statTitleLabel.text = HeroWing.GetLocalizedStatTitle(_initArgs.statFlag);
            statValueLabel.text = string.Format("{0} / {1}", value, maxValue);
            costLabel.text = HeroWing.GetStatChangeCost().ToString();
            discountEventGo.SetActive(HeroWing.IsStatChangeEvent());
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickChangeButton()
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.gem < HeroWing.GetStatChangeCost())
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem));
                PopupHelper.instance.NeedGemPopup();
                return;
            }

            NguiController.instance.ShowProgressDialog();
            HeroWing.RequestChangeWingStat(_initArgs.equipmentObject, _initArgs.statFlag, _initArgs.heroId, _initArgs.invenId, OnChangeWingStat);
        }

        /// <summary>
        /// gemCost is -1 when the change failed; otherwise changedValue is the stat's new base
        /// value.
        /// </summary>
        private void OnChangeWingStat(int gemCost, float changedValue)
        {
            if (gemCost < 0)
            {
                return;
            }

            HeroWing.SetStatBaseValue(_initArgs.equipmentObject, _initArgs.statFlag, changedValue);
            Refresh();

            HeroWingChangeAbilityWindow window = WindowManager.instance.GetWindow<HeroWingChangeAbilityWindow>();
            if (window != null)
            {
                window.ShowUpEffect();
            }
        }
    }
}
