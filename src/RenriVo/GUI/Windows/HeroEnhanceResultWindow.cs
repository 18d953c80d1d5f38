/*
 * Shows the result of a hero enhancement. Init takes InitArguments, builds a UI model of the hero,
 * activates one animation icon per material, writes before and after stats, and primes the
 * experience-bar animation fields. EnhanceResultAnimationCallback reveals the OK button, the name
 * and the jackpot panel. It totals the bonus rate from the jackpot table, an applied event and
 * VIP, then sets _isAnimationDone to true. That flag lets Update run the after bar from the old
 * fill to the new one, wrapping once per gained level. Close destroys the model and hides every
 * icon, and the OK button hands the model to the caller's handler.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Hero;
using Player.Common.Interface;
using RenriVo.GUI.BaseSystem;
using UnityEngine;
using System.Linq;
using RenriVo.Manager;

namespace RenriVo.GUI.Windows
{
    public class HeroEnhanceResultWindow : BaseWindow
    {
        private const float BAR_UP_SPEED = 2.0f;

        /// <summary>
        /// Passed boxed as the window argument; Init ignores any other argument type.
        /// </summary>
        public struct InitArguments
        {
            public HeroInfoContainer beforeEnhanceHeroInfo;
            public HeroInfoContainer afterEnhanceHeroInfo;
            public bool isPremium;
            public BaseHeroObject targetHeroObject;
            public List<IHeroEnhanceMaterial> materialHeroObjects;
            public string jackpotId;
            public ClickOkButtonDelegate clickOkButtonHandler;
        }

        /// <summary>
        /// Called on OK with the UI hero model built in Init, not with the targetHeroObject passed
        /// in.
        /// </summary>
        public delegate void ClickOkButtonDelegate(BaseHeroObject resultHeroObject);

        private HeroEnhanceResultWindow.ClickOkButtonDelegate _clickOkButtonHandler;

        public GameObject animationIconPrefab;
        public GameObject enhanceAnimationGroupGo;
        public GameObject okButtonGo;
        public GameObject premiumJackpotGo;
        public GameObject[] jackpotGos;
        public UILabel jackpotLabel;
        public GameObject eventGo;
        public GameObject vipGo;
        public UILabel vipJackpotLabel;
        public UILabel beforeLevelLabel;
        public UILabel beforeHpLabel;
        public UILabel beforeProgressLabel;
        public UILabel beforeDamageLabel;
        public UILabel afterLevelLabel;
        public UILabel afterHpLabel;
        public UILabel afterProgressLabel;
        public UILabel afterDamageLabel;
        public UISprite beforeEnhanceExpBarSprite;
        public UISprite afterEnhanceExpBarSprite;
        public Transform heroModel;
        public UILabel heroNameLabel;
        public Components.HeroGradeComponent heroGradeComponent;
        public UILabel jackpotVIP3BonusDesc;

        /// <summary>
        /// The UI model built by Init is used by Update and the callback, then destroyed and
        /// cleared in Close.
        /// </summary>
        private BaseHeroObject _targetHero;
        private string _jackpotId;
        /// <summary>
        /// Despite its name, this flag gates the bar animation in Update: the callback sets it true
        /// to start, and Update sets it false once the final fill is reached.
        /// </summary>
        private bool _isAnimationDone;

        /// <summary>
        /// Update counts from the old level (_barUpCounter) up to the new level (_barUpLimit),
        /// wrapping the bar once per step, and then settles on _barEndValue.
        /// </summary>
        private int _barUpLimit;
        private int _barUpCounter;
        private float _barUpSpeed;
        private float _barUpTimer;
        private float _barEndValue;

        private InitArguments initArgs;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // With a wrong argument type only the base init runs, and fields from a previous use
            // are kept.
            if ((windowInitArg is InitArguments) == false)
                return;

            initArgs = (InitArguments)windowInitArg;

            HeroInfoContainer beforeHeroInfo = initArgs.beforeEnhanceHeroInfo;
            HeroInfoContainer afterHeroInfo = initArgs.afterEnhanceHeroInfo;
            BaseHeroObject targetHeroObject = initArgs.targetHeroObject;
            List<IHeroEnhanceMaterial> materialHeroObjects = initArgs.materialHeroObjects;
            _jackpotId = initArgs.jackpotId;

            _clickOkButtonHandler = initArgs.clickOkButtonHandler;

            // An empty material list returns before the sound, model creation and label setup.
            if (materialHeroObjects.Count() == 0)
                return;

            if (Settings.instance.sound == true)
                AudioController.Play("HeroLevelUp");

            // These stay hidden until EnhanceResultAnimationCallback reveals them.
            okButtonGo.SetActive(false);
            heroNameLabel.gameObject.SetActive(false);
            heroGradeComponent.gameObject.SetActive(false);

            // Only a HeroObject initializes the grade component; a guardian hero gets its model
            // from CreateUIGuardianHero instead.
            if (targetHeroObject is HeroObject)
            {
                heroGradeComponent.Init(targetHeroObject.heroProductTable, true);

                _targetHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(
                                     heroModel.gameObject,
                                     targetHeroObject.heroProductTable,
                                     targetHeroObject.id,
                                     true
                                     );
            }
            else if (targetHeroObject is GuardianHeroObject)
            {
                _targetHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIGuardianHero(
                    heroModel.gameObject,
                    targetHeroObject.heroProductTable,
                    targetHeroObject.id,
                    true
                    );
            }

            for (int i = 0; i < materialHeroObjects.Count; i++)
            {
                // Icon i is child i of the group, so the group needs at least as many children as
                // there are materials.
                GameObject icon = enhanceAnimationGroupGo.transform.GetChild(i).gameObject;
                Components.ListComponentUtility.AnimationIcon iconScr = icon.GetComponent<Components.ListComponentUtility.AnimationIcon>();

                iconScr.Init(materialHeroObjects[i]);

                icon.SetActive(true);
            }

            premiumJackpotGo.SetActive(false);

            // Truncates to two decimals, e.g. barPercent 0.12345 → 1234.5 → floor 1234 → 12.34 →
            // "12.34%".
            beforeProgressLabel.text = string.Format("{0}%", Mathf.Floor(beforeHeroInfo.barPercent * 10000f) / 100f);
            beforeLevelLabel.text = string.Format("Lv{0}", beforeHeroInfo.level);
            beforeHpLabel.text = string.Format("HP : {0}", beforeHeroInfo.hp);
            beforeDamageLabel.text = string.Format("Damage : {0}", beforeHeroInfo.dmg);

            afterLevelLabel.text = string.Format("[FFAA00]Lv{0}[-]", afterHeroInfo.level);
            afterHpLabel.text = string.Format("[FFAA00]HP : {0}[-]", afterHeroInfo.hp);
            afterDamageLabel.text = string.Format("[FFAA00]Damage : {0:0}[-]", afterHeroInfo.dmg);
            afterProgressLabel.text = string.Format("{0}%", Mathf.Floor(afterHeroInfo.barPercent * 10000f) / 100f);

            beforeEnhanceExpBarSprite.fillAmount = beforeHeroInfo.barPercent;
            // The after bar starts at the old value on purpose, because Update animates it up to
            // the new one.
            afterEnhanceExpBarSprite.fillAmount = beforeHeroInfo.barPercent;

            _isAnimationDone = false;

            _barUpLimit = afterHeroInfo.level;
            _barUpCounter = beforeHeroInfo.level;
            _barEndValue = afterHeroInfo.barPercent;

            _barUpTimer = 1f;

            // The speed equals the levels gained: from Lv5 at 0.4 to Lv7 at 0.25 gives speed 2, so
            // the bar climbs 2 per second, wraps twice (counter 6, then 7), then fills at 1 per
            // second up to 0.25. With no level gain the 0.5 is set, but the same-level branch in
            // Update uses its own rate of 1 per second.
            if (_barUpLimit - _barUpCounter > 0)
                _barUpSpeed = (afterHeroInfo.level - beforeHeroInfo.level);
            else
                _barUpSpeed = 0.5f;
        }

        public override void Close()
        {
            base.Close();

            // Icons are hidden so that the next Init shows only the ones it activates.
            heroGradeComponent.gameObject.SetActive(false);

            if (_targetHero != null)
            {
                _targetHero.DestroyHeroGo();
                _targetHero = null;
            }

            if (enhanceAnimationGroupGo != null &&
                enhanceAnimationGroupGo.transform != null)
            {
                for (int i = 0; i < enhanceAnimationGroupGo.transform.childCount; i++)
                {
                    enhanceAnimationGroupGo.transform.GetChild(i).gameObject.SetActive(false);
                }
            }

        }

        protected override void Update()
        {
            if (_isAnimationDone == true)
            {
                if (_barUpCounter < _barUpLimit)
                {
                    afterEnhanceExpBarSprite.fillAmount += _barUpSpeed * _barUpTimer * Time.deltaTime;

                    // On a wrap the bar resets to exactly 0, so any overshoot past 1 within the
                    // frame is dropped.
                    if (afterEnhanceExpBarSprite.fillAmount >= 1f)
                    {
                        afterEnhanceExpBarSprite.fillAmount = 0f;
                        _barUpCounter++;

                        if (Settings.instance.sound == true)
                            AudioController.Play("CollectGold");
                    }
                }
                else if (_barUpCounter == _barUpLimit)
                {
                    if (afterEnhanceExpBarSprite.fillAmount < _barEndValue)
                    {
                        afterEnhanceExpBarSprite.fillAmount += 1f * Time.deltaTime;
                    }
                    else
                    {
                        afterEnhanceExpBarSprite.fillAmount = _barEndValue;
                        _isAnimationDone = false;

                        // At max level the label reads MAX and the bar is shown full, whatever
                        // _barEndValue is.
                        if (_targetHero.isMaxLevel == true)
                        {
                            afterProgressLabel.text = "MAX";
                            afterEnhanceExpBarSprite.fillAmount = 1f;
                        }
                    }

                }
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickOkButton()
        {
            // The handler is optional; without one, OK does nothing here.
            if (_clickOkButtonHandler != null)
                _clickOkButtonHandler(_targetHero);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void EnhanceResultAnimationCallback()
        {
            // The flag is fixed to true, so the VIP icon test below amounts to checking that the
            // enhancement was premium.
            bool isPremium = true;

            okButtonGo.SetActive(true);
            heroNameLabel.gameObject.SetActive(true);
            heroNameLabel.text = _targetHero.heroName;
            heroGradeComponent.gameObject.SetActive(true);

            premiumJackpotGo.SetActive(true);
            _targetHero.compHeroObject.PlayAniUIAction();
            jackpotVIP3BonusDesc.gameObject.SetActive(false);

            // The jackpot tables are taken in dictionary Values order, and the matching index
            // picks both the jackpotGos entry and the label case 0–3, so jackpotGos must follow
            // that same order.
            List<HeroEnchantJackpotTable> jackpotList = HeroTable.instance.heroEnchantJackpotTables.Values.ToList();
            int jackpotIndex = 0;
            int bonusRate = 0;

            for (int i = 0; i < jackpotGos.Length; i++)
                jackpotGos[i].SetActive(false);

            // The loop stops at the first table whose id equals _jackpotId, leaving jackpotIndex
            // at that position.
            for (; jackpotIndex < jackpotList.Count; jackpotIndex++)
            {
                if (_jackpotId == jackpotList[jackpotIndex].id)
                {
                    jackpotGos[jackpotIndex].SetActive(true);
                    break;
                }
            }

            // Bonus = the jackpot's expRatioPercentage, plus the applied event rate, plus the VIP
            // bonus for premium; e.g. 50 + 10 + 20 = 80, shown through the ResultRatio text.
            bonusRate = jackpotList[jackpotIndex].expRatioPercentage;

            EventManager.appliedEventInfo eventinfo = EventManager.instance.GetAppliedEvent(Base.Event.BaseEvent.EventType.BONUS_HEROENCHANTBONUS, false, null, 1);
            bonusRate += eventinfo.rate;

            Animator anim = premiumJackpotGo.GetComponent<Animator>();

            // Without an Animator this returns before the labels are set and before
            // _isAnimationDone is set, so the after bar stays at the old value.
            if (anim == null)
                return;

            Player.Vip.VipData vipData = Controller.Main.instance.myPlayerDataManager.playerData.vipData;
            Player.Vip.VipRewardTable vipRewardTable = Player.Vip.VipTable.instance.GetVipRewardTable(vipData.grade);

            if (vipRewardTable != null && initArgs.isPremium)
            {
                vipJackpotLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroEnhanceResultWindow_VipEffect), vipRewardTable.heroEnhanceExpBonus);
                bonusRate += vipRewardTable.heroEnhanceExpBonus;
            }

            switch (jackpotIndex)
            {
                case 0:
                    {
                        jackpotLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultNone);
                        break;

                    }
                case 1:
                    {
                        jackpotLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultSmall);
                        break;
                    }
                case 2:
                    {
                        jackpotLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultBig);
                        break;
                    }
                case 3:
                    {
                        jackpotLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultHuge);
                        break;
                    }
            }

            anim.SetTrigger("Big");

            if (bonusRate > 0)
            {
                jackpotLabel.text += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultRatio), bonusRate);
            }

            // The VIP marker needs the VIP effect on, a reward table with a positive enhance
            // bonus, and a premium enhancement.
            vipGo.SetActive(
                vipData.isVipEffectOn &&
                vipRewardTable != null && vipRewardTable.heroEnhanceExpBonus > 0 && initArgs.isPremium == isPremium
            );

            // The event marker appears only when GetAppliedEvent returned an event id.
            eventGo.SetActive(!(eventinfo.eventId == null));

            if (jackpotIndex >= 1)
            {
                // The VIP 3 hint appears for any jackpot above index 0, when the VIP grade is
                // below 3 and the target is a regular hero.
                if ((vipData.grade < 3) && _targetHero is HeroObject)
                {
                    jackpotVIP3BonusDesc.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.VipInfo_BonusLevelUp_VipDesc);
                    jackpotVIP3BonusDesc.gameObject.SetActive(true);
                }

            }

                // Set last, so that Update starts the bar only after all labels and markers are in
                // place.
                _isAnimationDone = true;
        }

    }
}
