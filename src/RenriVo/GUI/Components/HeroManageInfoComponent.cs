/*
 * Fills the hero detail panel of the hero management window: name, level, experience, grade stars,
 * card frame, stats, skill icons, equipment and the 3D model. Init caches the player's hero data
 * and the window, clears the labels, shows event badges and records the starting visibility of the
 * joker-hidden objects. It must run before the other methods, which rely on those cached values.
 * The selected and previous hero are read from and written to HeroManageWindow, so they live with
 * the window rather than this component. SetInfoSummaryUI is the entry point: it either previews a
 * level-1 version of the hero or delegates to SetHeroMiniInfo and then ChangeHero.
 */
#pragma warning disable 0618

using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Beebyte.Obfuscator;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Hero;
using Player.Skill;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using RenriVo.Base.Event;

namespace RenriVo.GUI.Components
{
    public class HeroManageInfoComponent : MonoBehaviour
    {
        /// <summary>
        /// Each get or set looks the window up through WindowManager, so the window must be
        /// registered there whenever this is used.
        /// </summary>
        public Player.Hero.HeroObject cachedPrevHero
        {
            get
            {
                return WindowManager.instance.GetWindow<HeroManageWindow>().cachedPrevHero;
            }
            private set
            {
                WindowManager.instance.GetWindow<HeroManageWindow>().cachedPrevHero = value;
            }
        }

        public Player.Hero.HeroObject cachedSelectedHero
        {
            get
            {
                return WindowManager.instance.GetWindow<HeroManageWindow>().cachedSelectedHero;
            }
            private set
            {
                WindowManager.instance.GetWindow<HeroManageWindow>().cachedSelectedHero = value;
            }
        }

        /// <summary>
        /// Cached by Init and used here only for the experience percentage.
        /// </summary>
        private HeroData _heroData;
        private HeroManageWindow _heroManageWindow;

        public HeroGradeComponent heroGradeComponent;

        public GameObject firstActiveSkill;
        public GameObject passiveSkill;
        public GameObject defenseSkill;
        public GameObject expProgressbarGo;

        public UILabel heroName;
        public UILabel heroLevel;
        public UILabel heroExp;
        public UILabel attackType;
        public UILabel hp;
        public UILabel damage;
        public UILabel speed;

        public UITexture heroCardImage;

        public UISlider expSlider;

        public UITexture passiveSkillIcon;
        public UITexture activeSkillIcon;
        public UITexture defenseSkillIcon;

        public HeroEquipmentListInfo heroEquipmentListInfo;

        public GameObject[]	hiddenGameObjectsForJoker;
        public GameObject	jokerDescGo;
        
        public GameObject	bonusHeroEnhanceEventGo;
        public GameObject	discountHeroEquipmentEventGo;
        
		public GameObject	heroModel;
        public GameObject   combineButtonGo;
        public GameObject   renewalButtonGo;
        public UILabel      levelUpText;
        public GameObject	transcendingEffectGo;
        public Behaviour    transcendingScaleTween;

        /// <summary>
        /// Holds one entry per hiddenGameObjectsForJoker element, in the same order, recorded by
        /// Init. SetHeroMiniInfo reads it by the array's indices to restore visibility for
        /// non-joker heroes. Init appends without clearing, so the first Length entries are the
        /// ones read.
        /// </summary>
        private List<bool> defaultGameObjectVisibilitiesForJoker = new List<bool>();
        
        public void Init()
        {
            _heroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
            _heroManageWindow = WindowManager.instance.GetWindow<HeroManageWindow>();

            heroName.text = null;
            heroLevel.text = null;
            heroExp.text = null;
            attackType.text = null;
            hp.text = null;
            damage.text = null;
            speed.text = null;
            
            Manager.EventManager.appliedEventInfo t_appliedEventInfo = new Manager.EventManager.appliedEventInfo();
            
            // A non-null eventId from GetAppliedEvent means an event of that type applies, which
            // shows the matching badge. Each badge is optional and skipped when not assigned.
            t_appliedEventInfo = Manager.EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_HEROENCHANTBONUS, false, null, 1);
			if(bonusHeroEnhanceEventGo != null)
				bonusHeroEnhanceEventGo.SetActive(t_appliedEventInfo.eventId != null);
			
			t_appliedEventInfo = Manager.EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, false, null, 1);
			if(discountHeroEquipmentEventGo != null)
				discountHeroEquipmentEventGo.SetActive(t_appliedEventInfo.eventId != null);
            
			// The renewal button starts hidden; SetHeroMiniInfo shows it only for TERM_GROWTH
			// heroes.
			if (renewalButtonGo != null)
				renewalButtonGo.SetActive(false);
				
            // Records the authored visibility once, before any hero is shown, so a joker's hiding
            // can later be undone.
            foreach (GameObject gameobject in hiddenGameObjectsForJoker) {
                defaultGameObjectVisibilitiesForJoker.Add(gameobject.activeSelf);
            }
        }

        public void SetInfoSummaryUI(string heroObjectId, bool showDefaultHero = false)
        {
            var playerHeroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
            Player.Hero.HeroObject heroObject = playerHeroData.GetHeroObjectByHeroID(heroObjectId);

            // The old selection becomes cachedPrevHero. ChangeHero destroys that hero's model and
            // also uses it to tell whether a model already exists.
            cachedPrevHero = cachedSelectedHero;
            cachedSelectedHero = heroObject;
            _heroManageWindow.heroCombineSummaryGo.SetActive(false);
            _heroManageWindow.heroCombineDoneSummaryGo.SetActive(false);

            // Preview mode destroys the previous model and builds a temporary UI hero from the
            // level-1 product table of the same hero type. The panel then shows that level, grade
            // and card with an empty experience bar.
            if (showDefaultHero == true)
            {
                if (cachedPrevHero != null)
                {
                    cachedPrevHero.DestroyHeroGo();
                    cachedPrevHero = null;
                }

                Player.Hero.HeroProductTable t_hpt = HeroTable.instance.GetHeroProductTable(heroObject.heroProductTable.heroType, 1);
                // This temporary hero replaces cachedSelectedHero, so SetMiniInfoSkills below
                // reads its icons from it.
                cachedSelectedHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(
                    heroModel.gameObject, t_hpt, "tempHero", true);
                cachedSelectedHero.InitTranscendEffect(true);
                
				expProgressbarGo.SetActive(true);

                heroName.text = heroObject.heroName;

                int maxLevel = heroObject.maxLevel;

                heroLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroLevel),
                    t_hpt.level, maxLevel);

                heroGradeComponent.Init(t_hpt, false);

                // Grades 6 and 7 share the gold card, 5 gets silver, 4 gets copper and anything
                // else the normal card; SetMiniInfoNameLevel uses the same mapping.
                switch (t_hpt.grade)
                {
                    case 6:
                    case 7:
                        heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
                        break;
                    case 5:
                        heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
                        break;
                    case 4:
                        heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
                        break;
                    default:
                        heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
                        break;
                }

                expSlider.sliderValue = 0f;
                heroExp.text = string.Format("{0}%", 0);

                SetMiniInfoSkills(heroObject.heroPassiveSkillTableList, heroObject.heroActiveSkillTableList);
            }
            else
            {
                // Labels are filled first, then the 3D model is swapped through ChangeHero.
                SetHeroMiniInfo(heroObjectId, false);
                ChangeHero(heroObjectId);
            }
        }

        /// <summary>
        /// Returns without changes for an unknown id. Otherwise it sets the window's type info
        /// table and fills name and level, stats, skills and equipment.
        /// </summary>
        public void SetHeroMiniInfo(string heroObjectId, bool showDefaultHero = false)
        {
            var playerHeroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
            var heroObject = playerHeroData.GetHeroObjectByHeroID(heroObjectId);

            if (heroObject == null) return;

            _heroManageWindow.heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroObject.heroProductTable.heroType);

            // The experience bar is hidden for max-level heroes.
            expProgressbarGo.SetActive(!heroObject.isMaxLevel);
            SetMiniInfoNameLevel(heroObject);
            SetMiniInfoProperty(heroObject);
            SetMiniInfoSkills(heroObject.heroPassiveSkillTableList, heroObject.heroActiveSkillTableList);
            heroEquipmentListInfo.SetEquipments(heroObject);

            // CanTranscendHero decides the button label, the effect object and the scale tween
            // together, so the three agree.
            levelUpText.text = LocalizationTable.instance.GetString(
                HeroTranscend.CanTranscendHero(heroObject) ? LocalizationType.Transcending_TranscendingButton : LocalizationType.HeroManageWindow_HeroEnhance
                );

            transcendingEffectGo.SetActive(HeroTranscend.CanTranscendHero(heroObject));
            transcendingScaleTween.enabled = HeroTranscend.CanTranscendHero(heroObject);

            // 정예화 유닛인 조커는 레벨업/조합/강화/장비 기능 비활성화
            for (int i = 0; i < hiddenGameObjectsForJoker.Length; i++) {
                // Jokers hide every listed object. Other heroes get back the visibility recorded
                // in Init, so switching from a joker restores the panel.
                if (heroObject.heroProductTable.heroTypeInfoTable.isJoker == true) {
                    hiddenGameObjectsForJoker[i].SetActive(false);
                } else {
                    hiddenGameObjectsForJoker[i].SetActive(defaultGameObjectVisibilitiesForJoker[i]);
                }
            }
            jokerDescGo.SetActive(heroObject.heroProductTable.heroTypeInfoTable.isJoker);
            
            // TERM_GROWTH heroes swap the combine button for the renewal button. Other heroes show
            // combine unless they are jokers, which leave the combine button unchanged here.
            if (heroObject.termHeroType == TermHeroType.TERM_GROWTH)
			{
			    if (combineButtonGo != null)
					combineButtonGo.SetActive(false);
					
				if (renewalButtonGo != null)
					renewalButtonGo.SetActive(true);
			}
			else
			{
				if (combineButtonGo != null && !heroObject.heroProductTable.heroTypeInfoTable.isJoker)
					combineButtonGo.SetActive(true);
				
				if (renewalButtonGo != null)
					renewalButtonGo.SetActive(false);
			}
        }

        /// <summary>
        /// Builds or replaces the 3D model under heroModel and depends on the previous and selected
        /// hero set by SetInfoSummaryUI. It returns early for an unknown id, or when the previous
        /// hero is this same hero and heroModel has no children.
        /// </summary>
        public void ChangeHero(string heroObjectId)
        {
            var playerHeroData = Controller.Main.instance.myPlayerDataManager.playerData.heroData;
            var heroObject = playerHeroData.GetHeroObjectByHeroID(heroObjectId);

            if (heroObject == null)
                return;

            if (cachedPrevHero == heroObject && heroModel.transform.childCount == 0)
                return;

            // With no previous hero, there is no model to remove, so one is simply created.
            if (cachedPrevHero == null)
            {
                cachedSelectedHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroObject.heroProductTable, heroObject.id, true);
                cachedSelectedHero.InitTranscendEffect(true);
            }
            else
            {
                cachedPrevHero.DestroyHeroGo();
                cachedPrevHero = null;

                // The previous model is destroyed either way. A selected hero that is COMBINING or
                // COMBINE_COMPLETE_AND_STANDBY does not get a new one.
                if (cachedSelectedHero.state != HeroState.COMBINING && cachedSelectedHero.state != HeroState.COMBINE_COMPLETE_AND_STANDBY)
                {
                    cachedSelectedHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroObject.heroProductTable, heroObject.id, true);
                    cachedSelectedHero.InitTranscendEffect(true);
                }
            }
        }

        /// <summary>
        /// Shows or hides only the selected hero's model object and leaves the panel untouched. It
        /// does nothing when there is no hero or no model component.
        /// </summary>
        public void SetActive(bool isActive)
        {
            if (cachedSelectedHero != null && cachedSelectedHero.compHeroObject != null)
                cachedSelectedHero.compHeroObject.gameObject.SetActive(isActive);
        }

        private void SetMiniInfoNameLevel(Player.Hero.HeroObject heroObject)
        {
            heroName.text = heroObject.heroName;

            int maxLevel = heroObject.maxLevel;

            // At max level, a product level above maxLevel shows as that number in red, otherwise
            // as MAX in red. In both cases the bar is full. [ff0000]...[-] is NGUI color markup.
            if (heroObject.isMaxLevel == true)
            {
                if (heroObject.heroProductTable.level > maxLevel)
                {
                    heroLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroLevel),
                        "[ff0000]" + heroObject.heroProductTable.level + "[-]", maxLevel);
                }
                else
                {
                    heroLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroLevel),
                        "[ff0000]MAX[-]", maxLevel);
                }

                expSlider.sliderValue = 1f;
                heroExp.text = "MAX";
            }
            else
            {
                heroLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroLevel),
                    heroObject.heroProductTable.level, maxLevel);

                expSlider.sliderValue = _heroData.GetHeroCurrentExpPercentage(heroObject);
                // Floors the percentage to two decimals. A slider value of 0.123456 gives
                // floor(1234.56) / 100 = 12.34, shown as 12.34%.
                heroExp.text = string.Format("{0}%", (Mathf.Floor(expSlider.sliderValue * 10000) / 100));
            }

            heroGradeComponent.Init(heroObject.heroProductTable, false);

            switch (heroObject.heroProductTable.grade)
            {
                case 6:
                case 7:
                    heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
                    break;
                case 5:
                    heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
                    break;
                case 4:
                    heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
                    break;
                default:
                    heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
                    break;
            }
        }

        /// <summary>
        /// The icons come from cachedSelectedHero's current passive, active and defense skill
        /// tables, so cachedSelectedHero must be set before this runs. Skill ids the hero type
        /// lists but SkillTable lacks are skipped.
        /// </summary>
        private void SetMiniInfoSkills(List<Player.Skill.SkillCommonTable> passiveSkillTables, List<Player.Skill.SkillCommonTable> activeSkillTables)
        {
            var healSkillCommonTables = new List<Player.Skill.SkillCommonTable>();
            healSkillCommonTables.Clear();

            HeroTypeInfoTable heroInfoTable = HeroTable.instance.GetHeroTypeInfoTable(cachedSelectedHero.heroProductTable.heroType);

            if (heroInfoTable != null)
            {
                foreach (var passkey in heroInfoTable.passiveSkillList)
                {
                    if (SkillTable.instance.skillTableList.ContainsKey(passkey))
                    {
                        var skillCommonTable = SkillTable.instance.skillTableList[passkey];
                        healSkillCommonTables.Add(skillCommonTable);
                    }
                    else
                    {
                    }
                }

                foreach (var actkey in heroInfoTable.activeSkillList)
                {
                    if (SkillTable.instance.skillTableList.ContainsKey(actkey))
                    {
                        var skillCommonTable = SkillTable.instance.skillTableList[actkey];
                        healSkillCommonTables.Add(skillCommonTable);
                    }
                    else
                    {
                    }
                }
            }

            // passive skill
            if (cachedSelectedHero.currentHeroPassiveSkillTable != null)
            {
                // Hiding the parent removes the icon's frame along with the icon.
                passiveSkillIcon.transform.parent.gameObject.SetActive(true);
                passiveSkillIcon.mainTexture = cachedSelectedHero.currentHeroPassiveSkillTable.iconTexture;
            }
            else
            {
                passiveSkillIcon.transform.parent.gameObject.SetActive(false);
            }

            // active skill
            if (cachedSelectedHero.currentHeroActiveSkillTable != null)
            {
                activeSkillIcon.transform.parent.gameObject.SetActive(true);
                activeSkillIcon.mainTexture = cachedSelectedHero.currentHeroActiveSkillTable.iconTexture;
            }
            else
            {
                activeSkillIcon.transform.parent.gameObject.SetActive(false);
            }
            
            // defense skill
            if (cachedSelectedHero.currentHeroDefenseSkillTable != null)
            {
                defenseSkillIcon.transform.parent.gameObject.SetActive(true);
                defenseSkillIcon.mainTexture = cachedSelectedHero.currentHeroDefenseSkillTable.iconTexture;
            }
            else
            {
                defenseSkillIcon.transform.parent.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Writes base stats from the product table first. CalculateHpDamageSpeed then updates the
        /// hero object's own values, and any positive difference is appended in red.
        /// </summary>
        private void SetMiniInfoProperty(Player.Hero.HeroObject currentHeroObject)
        {
            Player.Hero.HeroProductTable hpt = currentHeroObject.heroProductTable;
        
            // Only attackRange above 1 counts as ranged, so exactly 1 is melee; any nonzero
            // splashDamageRange counts as splash.
            string attackTypeString = hpt.attackRange > 1f ? 
                LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Range) : LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Melee);
            
            string attackSkillTypeString = hpt.splashDamageRange != 0 ? 
                LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle);
            
            attackType.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroAttackType),
                    attackTypeString, attackSkillTypeString);

            hp.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroHp), hpt.hp);
            damage.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroDamage), hpt.attackDamage);
            speed.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroSpeed), hpt.movementSpeed);
            
            currentHeroObject.CalculateHpDamageSpeed();
            
            // For example, base damage 100 with a calculated 130 appends " +30" in red; a zero or
            // negative difference appends nothing. Speed is shown with one decimal place.
            int increasedAtk = currentHeroObject.attackDamage - hpt.attackDamage;
	        int increasedHp = currentHeroObject.hp - hpt.hp;
	        float increasedSpd = currentHeroObject.speed - hpt.movementSpeed;

            if (increasedAtk > 0) {
                damage.text += string.Format(" [FF0000]+{0}[-]", increasedAtk.ToString());
            }

            if (increasedHp > 0) {
                this.hp.text += string.Format(" [FF0000]+{0}[-]", increasedHp.ToString());
            }

            if (increasedSpd > 0) {
                speed.text += string.Format(" [FF0000]+{0}[-]", increasedSpd.ToString("N1"));
            }
        }
    }
}
