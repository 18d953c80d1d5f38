/*
 * Provides the base behaviour for hero skill objects and the factory that builds them. Create maps
 * the table's skill type to a component class and puts it on an inactive GameObject, made from a
 * prefab when the type uses a resource path or empty otherwise. It then calls Init and Arrange in
 * that order. UseSkill later places and activates the object, plays its start sound and notifies
 * the tutorial. A shared target set lets subclasses damage each IDestructible once until the set
 * is cleared, which happens in Init, in UseSkill and, under the default Update, every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Common.Interface;
using Player.Bg;
using Player.Troop;
using Player.Hero;
using RenriVo.Manager;

namespace Player.Skill
{
    public abstract class CompSkillObject : MonoBehaviour
    {
        /// <summary>
        /// When false, subclasses call AddTargetToDamageList before dealing damage and skip targets
        /// that are already in the set.
        /// </summary>
        public bool allowMultipleDamage;
        /// <summary>
        /// Lets UseSkill copy the hero transform's rotation in the branch taken when the computed
        /// delta is zero.
        /// </summary>
        public bool inheritRotation = true;
        public bool useTouchPosition = true;

        /// <summary>
        /// Targets hit since the last clear; it lives on the base class so that
        /// AddTargetToDamageList and ClearTargetList work on the same set for every subclass.
        /// </summary>
        private HashSet<IDestructible> _destructibleObjects = new HashSet<IDestructible>();

        public BaseHeroObject baseHeroObject { get; private set; }
        public SkillCategoryType skillCategory { get; private set; }
        public SkillType skillType { get; private set; }
        public SkillCommonTable skillCommonTable { get; private set; }

        //Skill object factory
        public static CompSkillObject Create(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            CompSkillObject obj = null;

            // Returns null without creating anything when there is no table or the hero has no
            // compHeroObject.
            if (skillTable == null || baseHeroObject.compHeroObject == null)
            {
                return obj;
            }
            
            // Types that pass skillResourcePath come from a prefab; the others get an empty object
            // with the component added.
            SkillType skillType = (SkillType)skillTable.skillType;
            switch (skillType)
            {
                case SkillType.FURYAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillFuryAura>();
                    break;
                case SkillType.STEAMPACKAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillSteampackAura>();
                    break;
                case SkillType.SHIELDAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillShieldAura>();
                    break;
                case SkillType.HEALAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillHealAura>();
                    break;
                case SkillType.STEALAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillStealAura>();
                    break;
                case SkillType.THUNDERAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillThunderAura>();
                    break;
                case SkillType.VAMPIRICAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillVampiricAura>();
                    break;
                case SkillType.RANGEAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRangeAura>();
                    break;
                case SkillType.RADIALHEAL:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialHeal>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALDAMAGEUP:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialDamageUp>(skillTable.skillResourcePath);
                    break;
				case SkillType.DAMAGEONEFFECT:
					obj = CreateSkillAttachedDeactivatedGameObject<CompSkillDamageOnEffect>(skillTable.skillResourcePath);
					break;
                case SkillType.DOTDAMAGEONEFFECT:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillDotDamageOnEffect>(skillTable.skillResourcePath);
                    break;
                case SkillType.HERODAMAGEONEFFECT:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillHeroDamageOnEffect>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALFREEZE:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialFreeze>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALRANDOMSAMPLEDAMAGE:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialRandomSampleDamage>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALRANDOMSUMMON:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialRandomSummon>(skillTable.skillResourcePath);
                    break;
                case SkillType.HERODAMAGESTRAIGHT:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillHeroDamageStraight>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALIMMORTAL:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialImmortal>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALINVISIBLE:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialInvisible>(skillTable.skillResourcePath);
                    break;
                case SkillType.SUMMONSTAMPEDINGBOMB:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillSummonStampedingBomb>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALJUMPWALL:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialJumpWall>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALCLOCKWORKBOMB:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialClockworkBomb>(skillTable.skillResourcePath);
                    break;
                case SkillType.SUMMONTROOPAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillSummonTroopAura>();
                    break;
                case SkillType.SUICIDEBOMBAURA:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillSuicideBombAura>();
                    break;
                case SkillType.DAMAGEAROUNDHERO:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillDamageAroundHero>(skillTable.skillResourcePath);
                    break;
                case SkillType.BERSERKER:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillBerserker>(skillTable.skillResourcePath);
                    break;
                case SkillType.REFLECTDAMAGE:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillReflectDamage>(skillTable.skillResourcePath);
                    break;
                case SkillType.RADIALSUICIDEBOMB:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillRadialSuicideBomb>();
                    break;
                case SkillType.TOUGHENUP:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillToughenUp>(skillTable.skillResourcePath);
                    break;
                case SkillType.PERCENTDAMAGEONEFFECT:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillPercentDamageOnEffect>(skillTable.skillResourcePath);
                    break;
                case SkillType.HEROWALLBREAKONEFFECT:
                    obj = CreateSkillAttachedDeactivatedGameObject<CompSkillHeroWallBreakOnEffect>(skillTable.skillResourcePath);
                    break;
            }

            if (obj == null)
            {
                // An unmapped type, or a prefab that failed to load, leaves obj null; the assert
                // reports the type and Create still returns null, so callers have to handle null.
                Debug.Assert(false, "인자로 전달된 스킬 타입에 대해 구현되지 않았습니다 : " + skillTable.skillType);
            }
            else
            {
                // Init must come before Arrange, because subclasses read fields that Init sets,
                // such as their cast table, in Arrange.
                obj.Init(baseHeroObject, skillTable);
                obj.Arrange();
            }

            return obj;
        }

        /// <summary>
        /// Instantiates the prefab at (-1000, -1000, 0), or makes an empty GameObject when the path
        /// is null or empty, and returns its T component; a non-empty path whose prefab does not
        /// load yields null.
        /// </summary>
        private static T CreateSkillAttachedDeactivatedGameObject<T>(string resourcePath = null) where T : UnityEngine.Component
        {
            T component = null;
            GameObject go = null;

            if (!string.IsNullOrEmpty(resourcePath))
            {
                GameObject prefab = ResourceManager.instance.LoadResource<GameObject>(resourcePath);
                if (prefab != null)
                {
                    go = Instantiate(prefab, new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
                }
            }
            else
            {
                go = new GameObject();
                go.name = "skill_passive_";
            }

            if (go != null)
            {
                // GetComponent is tried first so that a component already set up on the prefab
                // keeps its serialized fields; one is added only if the prefab lacks it.
                component = go.GetComponent<T>();
                if (component == null)
                {
                    component = go.AddComponent<T>();
                }
                // Deactivated so no Update runs before UseSkill; Awake may already have run during
                // Instantiate or AddComponent if the object was active at that point.
                go.SetActive(false);
            }

            return component;
        }

        /// <summary>
        /// Stores the hero and table and copies the category and type from the table; Create calls
        /// it right after building the object.
        /// </summary>
        public virtual void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            this.baseHeroObject = baseHeroObject;

            skillCommonTable = skillTable;

            skillCategory = skillTable.skillCategory;
            skillType = skillTable.skillType;

            // Starts with an empty target set, so an object that is initialised again carries no
            // targets over.
            _destructibleObjects.Clear();
        }

        /// <summary>
        /// True destroys the GameObject; false only deactivates it, so a later UseSkill can
        /// activate it again.
        /// </summary>
        public virtual void Destroy(bool forceDestruction = true)
        {
            if (forceDestruction)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Empty hook that Create calls after Init; subclasses read table values here.
        /// </summary>
        public virtual void Arrange()
        {

        }

        /// <summary>
        /// Returns true in the training and attack modes listed, true in replay only when the
        /// hero's player is the replay's attacker, and false in every other case.
        /// </summary>
        public virtual bool IsShowPassiveRangeEffect()
        {
            {
                if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.TRAINING
                || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK
                || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION
                || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_ATTACK
                || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.HADES_MISSION)
                {
                    return true;
                }

                if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
                {
                    if (baseHeroObject.playerData == RenriVo.Controller.Main.instance.currentReplayController.attackerPlayerData)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected virtual void Awake()
        {

        }

        protected virtual void Start()
        {

        }

        /// <summary>
        /// The default clears the target set every frame, so a subclass that keeps this Update hits
        /// each target at most once per frame; a subclass that overrides it without calling base
        /// keeps the set across frames.
        /// </summary>
        protected virtual void Update()
        {
            ClearTargetList();
        }

        /// <summary>
        /// Subclasses return false to stop UseSkill from playing the table's skillAudioId.
        /// </summary>
        protected virtual bool IsPlaySoundOnStart()
        {
            return true;
        }

        public virtual void UseSkill(Vector3 pos)
        {
            // Cleared first so every cast starts with no targets recorded as already hit.
            _destructibleObjects.Clear();
            transform.position = pos;

            Vector3 _deltaDir = pos - transform.position;
            //Heading
            if ( _deltaDir.sqrMagnitude != 0.0f ) {
                transform.rotation = Quaternion.LookRotation( _deltaDir );
            }
            //FlipX
            else if (inheritRotation) {
                transform.rotation = baseHeroObject.transformHero.rotation;
            }
            
            // Activated only after position and rotation are set, so the object's first frames run
            // at the cast point.
            gameObject.SetActive(true);

            // The start sound needs both the global sound setting and IsPlaySoundOnStart to be
            // true.
            if (RenriVo.Base.Settings.instance.sound && IsPlaySoundOnStart())
            {
                SkillCommonTable skillTable = skillCommonTable;

                AudioController.Play(skillTable.skillAudioId);
            }

            // The tutorial controller is told about every use while it is enabled.
            if (RenriVo.Controller.Main.instance.tutorialController.enabled)
            {
                RenriVo.Controller.Main.instance.tutorialController.OnUseSkill(skillCommonTable);
            }
        }

        /// <summary>
        /// Variant without a position: it activates the object where it is, clears the targets and
        /// plays no start sound.
        /// </summary>
        public virtual void UseSkill()
        {
            gameObject.SetActive(true);
            _destructibleObjects.Clear();

            if (RenriVo.Controller.Main.instance.tutorialController.enabled)
            {
                RenriVo.Controller.Main.instance.tutorialController.OnUseSkill(skillCommonTable);
            }
        }

        /// <summary>
        /// 설명 참고, 리스트에 이미 IDestructible이 있으면 추가를 하지 않도록 되어 있음
        /// </summary>
        protected bool AddTargetToDamageList(IDestructible target)
        {
            // Callers deal damage only when this returns true; the set compares targets with the
            // IDestructible instances' own Equals and GetHashCode.
            if (_destructibleObjects.Contains(target))
            {
                return false;
            }

            _destructibleObjects.Add(target);
            return true;
        }

        /// <summary>
        /// AddTargetToDamageList로 추가해 둔 목록을 비운다
        /// 지속형 피해를 입히는 스킬에 적용된다.
        /// </summary>
        protected void ClearTargetList()
        {
            // Once cleared, targets already hit can be damaged again; for example, a spot with
            // clearDamageTargetList hits everything in its radius afresh.
            _destructibleObjects.Clear();
        }

        /// <summary>
        /// 인자로 받은 트루퍼가 스킬 영향을 미치는 대상인지
        /// </summary>
        protected bool IsTargetQualified(Troop.TroopObject troopObject)
        {
            // A ground-only table accepts ground troops, an air-only table accepts non-ground
            // troops, a table with both flags accepts all troops, and a table with neither accepts
            // none.
            if (skillCommonTable.groundTroop && !skillCommonTable.airTroop)
            {
                if (troopObject.troopProductTable.isGroundTroop)
                {
                    return true;
                }
            }
            else if (!skillCommonTable.groundTroop && skillCommonTable.airTroop)
            {
                if (!troopObject.troopProductTable.isGroundTroop)
                {
                    return true;
                }
            }
            else if (skillCommonTable.groundTroop && skillCommonTable.airTroop)
            {
                return true;
            }
            return false;
        }
    }
}
