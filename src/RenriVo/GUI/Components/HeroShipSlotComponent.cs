/*
 * Shows one hero slot of a hero quest: the hero assigned to it, looked up by id in the player's
 * hero data, and, for conditional quests, the requirement the slot imposes. Init hides every
 * indicator, then picks the slot's condition from the quest's condition list by slot index. One of
 * the Set…Condition methods then toggles the check and default images and records the result in
 * isConditionSatisfied. SetHeroComponent always runs last to fill the portrait, grade and level,
 * so Init must run before the slot is displayed.
 */
using UnityEngine;
using RenriVo.GUI.Components.ListComponent;
using Player.HeroQuest;
using LocalizationSystem;
using Player.Hero;

namespace RenriVo.GUI.Components
{
    public class HeroShipSlotComponent : MonoBehaviour
    {
        public HeroListComponent heroListComponent;

        public UISprite checkImage;
        public UISprite defaultImage;

        public UILabel level;


        public GameObject requireGradeGo;
        public GameObject minGradeGo;
        public UILabel minGradeLabel;
        public UILabel conditionLabel;
        public GameObject starParentGo;

        /// <summary>
        /// This is true only after a grade or hero-type condition was checked against an assigned
        /// hero that meets it. Slots with no condition stay false even when a hero is assigned.
        /// </summary>
        public bool isConditionSatisfied;

        public GameObject checkBackgroundGo;

        public GameObject noConditionLabel;

        /// <summary>
        /// Null means the slot is empty, and every method below branches on it.
        /// </summary>
        private HeroObject _heroObject;
        /// <summary>
        /// This is the slot's position. It indexes heroQuestConditionList, and for hero-type
        /// conditions it becomes an offset into requiredHeroTypes.
        /// </summary>
        private int _currentIndex;

        public HeroQuestInfoTable heroQuestInfoTable;

        public void Init(HeroQuestInfoTable infoTable, int index, string heroObjectId)
        {
            _heroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroObjectId);
            heroQuestInfoTable = infoTable;
            _currentIndex = index;
            isConditionSatisfied = false;

            // Everything is hidden first, so a slot re-initialised for another quest or hero does
            // not keep earlier indicators.
            requireGradeGo.SetActive(false);
            conditionLabel.gameObject.SetActive(false);

            checkImage.gameObject.SetActive(false);
            defaultImage.gameObject.SetActive(false);

            checkBackgroundGo.SetActive(false);
            noConditionLabel.gameObject.SetActive(false);

            // A condition applies only when the quest is conditional and this index lies within
            // the condition list. Slots past the end of the list are handled like unconditional
            // ones.
            if (heroQuestInfoTable.isConditional && heroQuestInfoTable.heroQuestConditionList.Count > _currentIndex)
            {
                checkBackgroundGo.SetActive(true);

                switch (heroQuestInfoTable.heroQuestConditionList[_currentIndex])
                {
                    case HeroQuestConditionType.EPIC_GRADE:
                        requireGradeGo.SetActive(true);
                        SetEpicHeroGradeCondition(heroQuestInfoTable.minEpicHeroGrade);
                        break;
                    case HeroQuestConditionType.NORMAL_GRADE:
                        requireGradeGo.SetActive(true);
                        SetNormalHeroGradeCondition(heroQuestInfoTable.minHeroGrade);
                        break;
                    case HeroQuestConditionType.HERO_TYPE:
                        conditionLabel.gameObject.SetActive(true);
                        // The subtraction assumes hero-type entries come after epicHeroCount
                        // epic-grade slots and normalHeroCount normal-grade slots. For example,
                        // with counts 1 and 2, slot index 4 reads requiredHeroTypes[1].
                        SetHeroTypeCondition(heroQuestInfoTable.requiredHeroTypes[_currentIndex - heroQuestInfoTable.epicHeroCount - heroQuestInfoTable.normalHeroCount]);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // An unconditional slot shows the check whenever a hero is assigned, and always
                // shows the no-condition label.
                if (_heroObject != null)
                {
                    checkImage.gameObject.SetActive(true);
                }

                checkBackgroundGo.SetActive(true);
                noConditionLabel.gameObject.SetActive(true);
            }

            SetHeroComponent();
        }

        /// <summary>
        /// Switches the shared hero list component between its empty button and its image button.
        /// When filled, it sets the face texture, the button sprites via NguiController, the grade
        /// display and the level text.
        /// </summary>
        public void SetHeroComponent()
        {
            if (_heroObject == null)
            {
                heroListComponent.emptyButtonGo.SetActive(true);
                heroListComponent.imageButtonGo.SetActive(false);

                heroListComponent.mainTexture.gameObject.SetActive(false);
                heroListComponent.heroGradeComponent.gameObject.SetActive(false);

                level.text = string.Empty;
            }
            else
            {
                heroListComponent.emptyButtonGo.SetActive(false);
                heroListComponent.imageButtonGo.SetActive(true);

                heroListComponent.mainTexture.gameObject.SetActive(true);
                heroListComponent.mainTexture.mainTexture = _heroObject.heroResourceTable.heroFaceTexture;
                heroListComponent.mainTexture.MakePixelPerfect();

                UIImageButton imageButton = heroListComponent.imageButtonGo.GetComponent<UIImageButton>();
                // The button's sprite is taken from the first child of the image button object, so
                // that child order in the hierarchy matters.
                UISprite sprite = heroListComponent.imageButtonGo.transform.GetChild(0).GetComponent<UISprite>();

                NguiController.instance.ChangeHeroButton(sprite, _heroObject.heroProductTable, true);
                NguiController.instance.ChangeHeroImageButton(imageButton, _heroObject.heroProductTable);

                heroListComponent.heroGradeComponent.gameObject.SetActive(true);
                heroListComponent.heroGradeComponent.Init(_heroObject.heroProductTable, true);

                // The localized template receives the hero level as {0}. Heroes at max level get
                // "[MAX]" appended after the formatted text.
                level.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroQuestResultWindow_HeroLevel), _heroObject.level);
                if (_heroObject.isMaxLevel)
                {
                    level.text += "[MAX]";
                }
            }
        }

        /// <summary>
        /// Passes only when the hero is epic and its grade is at least minGrade. For example, with
        /// minGrade 4, an epic hero of grade 5 shows the check, while a non-epic hero of grade 6
        /// shows the default image and stays unsatisfied.
        /// </summary>
        private void SetEpicHeroGradeCondition(int minGrade)
        {
            // When minGrade is 6, the grade number object is hidden; any other value is written
            // into the label.
            if (minGrade == 6)
            {
                minGradeGo.SetActive(false);
            }
            else
            {
                minGradeGo.SetActive(true);
                minGradeLabel.text = minGrade.ToString();
            }


            if (_heroObject != null)
            {
                if (_heroObject.heroProductTable.heroTypeInfoTable.isEpicHero && _heroObject.heroProductTable.grade >= minGrade)
                {
                    checkImage.gameObject.SetActive(true);
                    defaultImage.gameObject.SetActive(false);

                    isConditionSatisfied = true;
                }
                else
                {
                    checkImage.gameObject.SetActive(false);
                    defaultImage.gameObject.SetActive(true);

                    isConditionSatisfied = false;
                }
            }
            else
            {
                // With no hero assigned, both images are hidden, so an empty slot shows neither
                // pass nor fail.
                checkImage.gameObject.SetActive(false);
                defaultImage.gameObject.SetActive(false);

                isConditionSatisfied = false;
            }

            // Every active UISprite under starParentGo gets the epic star sprite, which visually
            // separates this requirement from the normal-grade one. GetComponentsInChildren
            // without includeInactive skips inactive children.
            UISprite[] sprites = starParentGo.transform.GetComponentsInChildren<UISprite>();
            for (int i = 0; i < sprites.Length; ++i)
            {
                sprites[i].spriteName = "CommonIcon_Epic_HeroLevel_Star1";
            }
        }

        /// <summary>
        /// This is the same flow as the epic variant, but only the grade is compared. Epic heroes
        /// of sufficient grade therefore also pass, and the stars use the normal sprite.
        /// </summary>
        private void SetNormalHeroGradeCondition(int minGrade)
        {
            if (minGrade == 6)
            {
                minGradeGo.SetActive(false);
            }
            else
            {
                minGradeGo.SetActive(true);
                minGradeLabel.text = minGrade.ToString();
            }

            if (_heroObject != null)
            {
                if (_heroObject.heroProductTable.grade >= minGrade)
                {
                    checkImage.gameObject.SetActive(true);
                    defaultImage.gameObject.SetActive(false);

                    isConditionSatisfied = true;
                }
                else
                {
                    checkImage.gameObject.SetActive(false);
                    defaultImage.gameObject.SetActive(true);

                    isConditionSatisfied = false;
                }
            }
            else
            {
                checkImage.gameObject.SetActive(false);
                defaultImage.gameObject.SetActive(false);

                isConditionSatisfied = false;
            }

            UISprite[] sprites = starParentGo.transform.GetComponentsInChildren<UISprite>();
            for (int i = 0; i < sprites.Length; ++i)
            {
                sprites[i].spriteName = "CommonIcon_HeroLevel_Star2";
            }
        }

        /// <summary>
        /// Only MALE and FEMALE set the label text; any other value leaves the previous text. The
        /// pass test compares the enum's numeric value with the hero's gender int, so the two
        /// encodings must match.
        /// </summary>
        private void SetHeroTypeCondition(RequiredHeroType requiredHeroType)
        {
            switch (requiredHeroType)
            {
                case RequiredHeroType.MALE:
                    conditionLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestSelectWindow_male);
                    break;
                case RequiredHeroType.FEMALE:
                    conditionLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroQuestSelectWindow_female);
                    break;
            }

            if (_heroObject != null)
            {
                if ((int)requiredHeroType == _heroObject.heroProductTable.heroTypeInfoTable.gender)
                {
                    checkImage.gameObject.SetActive(true);
                    defaultImage.gameObject.SetActive(false);

                    isConditionSatisfied = true;
                }
                else
                {
                    checkImage.gameObject.SetActive(false);
                    defaultImage.gameObject.SetActive(true);

                    isConditionSatisfied = false;
                }
            }
            else
            {
                checkImage.gameObject.SetActive(false);
                defaultImage.gameObject.SetActive(false);

                isConditionSatisfied = false;
            }
        }
    }
}
