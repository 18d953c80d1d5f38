using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Manager;
using Player.Bg;
using Player.Common.Interface;
using Player.Component;
using Player.Guardian;
using Player.Skill;
using UnityEngine;

namespace Player.Hero
{
    /// <summary>
    /// Model of one hero, shared by the normal, guardian and boss heroes: its product table, exp,
    /// battle stats, equipment, skills and the scene object built for it. Create picks the
    /// subclass from the hero category of the product table. Like TroopObject, the first change of
    /// isAlive to false counts the death and raises the callback given to CreateHeroGo.
    /// </summary>
    public abstract class BaseHeroObject : IHeroEnhanceMaterial
    {
        protected int _exp;
        protected HeroProductTable _heroProductTable;
        protected HeroState _state = HeroState.NONE;
        protected int _defenseNearRange;
        protected int _defenseAttackRange;
        protected BgObject _defenseBgObject;

        private bool _isAlive = true;
        private Vector3 _position = Vector3.zero;
        private CallbackHeroObjectDelegate _callbackWhenDie;

        public bool _isUIHero = false;

        #region Create / Init

        public static BaseHeroObject Create(string heroID, HeroData heroData, HeroProductTable heroProductTable,
                                            Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = null, string ownerID = "")
        {
            BaseHeroObject baseHeroObject;

            HeroTypeInfoTable heroTypeInfoTable = heroProductTable.heroTypeInfoTable;
            HeroCategory heroCategory = heroTypeInfoTable != null ? heroTypeInfoTable.heroCategory : HeroCategory.NORMAL;

            switch (heroCategory)
            {
                case HeroCategory.GUARDIAN:
                    baseHeroObject = GuardianHeroObject.CreateBaseHeroObject();
                    break;
                case HeroCategory.BOSS:
                    baseHeroObject = BossHeroObject.CreateBaseHeroObject();
                    break;
                default:
                    baseHeroObject = HeroObject.CreateBaseHeroObject();
                    break;
            }

            baseHeroObject.Init(heroID, heroData, heroProductTable, slotEquipmentList, ownerID);
            return baseHeroObject;
        }

        /// <summary>
        /// Sets the identity and product table. Subclasses then reset exp to the level's base
        /// value and work out the stats and skills.
        /// </summary>
        public virtual void Init(string heroID, HeroData heroData, HeroProductTable heroProductTable,
                                 Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = null, string ownerID = "")
        {
            this.id = heroID;
            this.heroData = heroData;
            this.ownerID = ownerID;
            this.isMine = heroData != null && heroData.playerData != null && heroData.playerData.isMine;
            _heroProductTable = heroProductTable;

            this.slotEquipmentList = slotEquipmentList ?? new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();

            equipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentResourceTable>(heroResourceTable.heroEquipmentResourceTableForSlots);

            _defenseNearRange = (int)heroProductTable.attackRange;
            _defenseAttackRange = (int)heroProductTable.attackRange;
            splashDamageRange = heroProductTable.splashDamageRange;
        }

        public virtual void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
            isTargetable = true;
            missionDefenseSkillUsedCount = 0;
            _isAlive = true;
        }

        #endregion

        #region Identity

        public string id { get; private set; }
        public string ownerID { get; private set; }
        public HeroData heroData { get; private set; }
        public PlayerData playerData { get { return heroData.playerData; } }
        public bool isMine { get; set; }

        public HeroProductTable heroProductTable { get { return _heroProductTable; } }
        public HeroResourceTable heroResourceTable { get { return _heroProductTable.heroResourceTable; } }

        public string heroName { get { return _heroProductTable.GetTranscendName(transcendStep); } }

        public HeroState state { get { return _state; } set { _state = value; } }

        public bool isNewHero { get; set; }
        public bool isFixedHero { get; set; }
        public bool isWingVisible { get; set; }

        #endregion

        #region Level

        public virtual int exp { get { return _exp; } set { _exp = value; } }

        public int level { get { return _heroProductTable.level; } }

        public int maxLevel { get { return HeroTranscend.GetMaxLevel(this); } }

        public bool isMaxLevel { get { return level >= maxLevel; } }

        public string GetStrLevel(int level)
        {
            return "Lv " + level;
        }

        public int transcendStep { get; set; }

        public bool isTranscended { get { return transcendStep > 0; } }

        public GameObject TranscendEffectGo { get; private set; }

        /// <summary>
        /// Replaces the transcend effect on the hero's model with the one for its current step.
        /// </summary>
        public void InitTranscendEffect(bool forUI = false)
        {
            if (TranscendEffectGo != null)
            {
                GameObject.Destroy(TranscendEffectGo);
            }

            TranscendEffectGo = HeroTranscend.CreateHeroTranscendEffectGo(this, forUI);
        }

        #endregion

        #region Battle stats

        public int hp { get; set; }
        public int maxHp { get; set; }
        public int prevHp { get; set; }
        public int attackDamage { get; set; }
        public float speed { get; set; }
        public float hpBuffRate { get; set; }
        public float splashDamageRange { get; set; }

        /// <summary>
        /// Remaining hp in percent, 0 to 100.
        /// </summary>
        public int HpRate { get { return maxHp > 0 ? hp * 100 / maxHp : 0; } }

        /// <summary>
        /// Fever applies when the owner is in fever mode during ATTACK or REPLAY, or while the
        /// local player has a BATTLE_FEVER coupon, as for troops. The value is a fraction added on
        /// top of the base stat.
        /// </summary>
        private bool isFever
        {
            get
            {
                return (playerData.basicData.feverMode && (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)) ||
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(Player.Boosting.BoostingCouponType.BATTLE_FEVER);
            }
        }

        public float feverHp { get { return isFever ? ConfigDataTable.instance.feverHeroHp : 0.0f; } }
        public float feverDamage { get { return isFever ? ConfigDataTable.instance.feverHeroDamage : 0.0f; } }
        public float feverSpeed { get { return isFever ? ConfigDataTable.instance.feverHeroSpeed : 0.0f; } }

        /// <summary>
        /// Base stats of the product table with the fever share added. Subclasses add their
        /// equipment and restore prevHp.
        /// </summary>
        public virtual void CalculateHpDamageSpeed()
        {
            hp = _heroProductTable.hp + (int)(_heroProductTable.hp * feverHp);
            maxHp = hp;
            attackDamage = _heroProductTable.attackDamage + (int)(_heroProductTable.attackDamage * feverDamage);
            speed = _heroProductTable.movementSpeed + _heroProductTable.movementSpeed * feverSpeed;
        }

        public virtual int GetHeroEnhanceMaterialValue(int enhanceTargetGrade)
        {
            return exp * HeroTable.instance.getHeroLevelUpRatioFromGrade(enhanceTargetGrade, _heroProductTable.grade) / 100;
        }

        #endregion

        #region Defense

        public virtual int defenseNearRange { get { return _defenseNearRange; } set { _defenseNearRange = value; } }
        public virtual int defenseAttackRange { get { return _defenseAttackRange; } set { _defenseAttackRange = value; } }
        public virtual BgObject defenseBgObject { get { return _defenseBgObject; } set { _defenseBgObject = value; } }

        public int missionDefenseSkillUsedCount { get; set; }

        #endregion

        #region Battle state

        public bool isDeployed { get; set; }
        public bool isTargetable { get; set; }
        public bool isHeroSkillInputMode { get; set; }

        /// <summary>
        /// Death side effects fire only on a true-to-false change: the dead count of the hero data
        /// goes up once and the die callback is raised once.
        /// </summary>
        public bool isAlive
        {
            get { return _isAlive; }
            set
            {
                if (_isAlive && !value)
                {
                    _isAlive = false;
                    heroData.deadHeroObjectCount++;

                    if (_callbackWhenDie != null)
                    {
                        _callbackWhenDie(this);
                    }
                }
                else
                {
                    _isAlive = value;
                }
            }
        }

        /// <summary>
        /// The live transform while the scene object exists, else the last assigned position.
        /// </summary>
        public Vector3 position
        {
            get { return (heroObjectGo != null && compHeroObject != null) ? transformHero.position : _position; }
            set { _position = value; }
        }

        #endregion

        #region Scene object

        public GameObject heroObjectGo { get; private set; }
        public Transform transformHero { get; private set; }
        public CompHeroObject compHeroObject { get; private set; }

        public GameObject CreateHeroGo(Vector3 position, bool highPolygon = true, CallbackHeroObjectDelegate toCallbackWhenDie = null)
        {
            return CreateHeroGo(position, Quaternion.identity, Vector3.one, toCallbackWhenDie, highPolygon, false);
        }

        /// <summary>
        /// Builds the scene object once and hands it to a CompHeroObject; a later call returns the
        /// existing object but still replaces the die callback.
        /// </summary>
        public GameObject CreateHeroGo(Vector3 position, Quaternion rotation, Vector3 scale, CallbackHeroObjectDelegate toCallbackWhenDie,
                                       bool highPolygon = true, bool isUiHero = false)
        {
            _callbackWhenDie = toCallbackWhenDie;

            if (heroObjectGo != null)
            {
                return heroObjectGo;
            }

            heroObjectGo = new GameObject(_heroProductTable.heroType + (isMine ? "_HERO_" : "_ENEMY_HERO_") + id);
            transformHero = heroObjectGo.transform;
            if (!isUiHero && ResourceManager.instance != null)
            {
                transformHero.parent = ResourceManager.instance.troopObjectsParent;
            }
            transformHero.position = position;
            transformHero.rotation = rotation;
            transformHero.localScale = scale;

            compHeroObject = heroObjectGo.AddComponent<CompHeroObject>();
            compHeroObject.Init(this, highPolygon, isUiHero);

            return heroObjectGo;
        }

        public virtual void DestroyHeroGo()
        {
            if (TranscendEffectGo != null)
            {
                GameObject.Destroy(TranscendEffectGo);
                TranscendEffectGo = null;
            }

            if (heroObjectGo != null)
            {
                _position = transformHero.position;
                GameObject.Destroy(heroObjectGo);
            }

            heroObjectGo = null;
            transformHero = null;
            compHeroObject = null;
        }

        #endregion

        #region Equipment

        /// <summary>
        /// The parts the hero's resource has in each slot when nothing is equipped there.
        /// </summary>
        public Dictionary<HeroEquipSlotType, HeroEquipmentResourceTable> equipmentList { get; private set; }

        public Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList { get; set; }

        public HeroEquipmentResourceTable GetOriginalResourceTable(HeroEquipSlotType slotType)
        {
            HeroEquipmentResourceTable heroEquipmentResourceTable;
            equipmentList.TryGetValue(slotType, out heroEquipmentResourceTable);
            return heroEquipmentResourceTable;
        }

        /// <summary>
        /// The resource of an equipment item for this hero's body: the woman or giant variant for
        /// those bodies when the item has one, else the item's own resource.
        /// </summary>
        public HeroEquipmentResourceTable GetEquipmentResourceTableByBodyType(HeroEquipmentProductTable heroEquipmentProductTable)
        {
            if (heroEquipmentProductTable == null)
            {
                return null;
            }

            string resourceId = null;
            string bone = heroResourceTable.bone;

            if (bone.Contains("heroani_sf_model"))
            {
                resourceId = heroEquipmentProductTable.womanResourceId;
            }
            else if (bone.Contains("heroani_st_model"))
            {
                resourceId = heroEquipmentProductTable.giantResourceId;
            }

            HeroEquipmentResourceTable heroEquipmentResourceTable = string.IsNullOrEmpty(resourceId) ? null : HeroTable.instance.GetHeroEquipmentResourceTable(resourceId);

            return heroEquipmentResourceTable ?? heroEquipmentProductTable.heroEquipmentResourceTable;
        }

        /// <summary>
        /// True when anything other than the wing (BACK2) is equipped.
        /// </summary>
        public bool isEquipmentExist
        {
            get
            {
                foreach (HeroEquipSlotType slotType in slotEquipmentList.Keys)
                {
                    if (slotType != HeroEquipSlotType.BACK2)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The equipped armor item, an item of the hero type's equipment lists 2 to 4; null when
        /// no armor is equipped.
        /// </summary>
        private HeroEquipmentObject GetEquipArmor(out int armorProductIndex)
        {
            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(_heroProductTable.heroType);
            List<string>[] armorLists = { heroTypeInfoTable.heroEquipmentList2, heroTypeInfoTable.heroEquipmentList3, heroTypeInfoTable.heroEquipmentList4 };

            foreach (HeroEquipmentObject heroEquipmentObject in slotEquipmentList.Values)
            {
                for (int i = 0; i < armorLists.Length; i++)
                {
                    if (armorLists[i].Contains(heroEquipmentObject.heroEquipmentProductTable.id))
                    {
                        armorProductIndex = i;
                        return heroEquipmentObject;
                    }
                }
            }

            armorProductIndex = -1;
            return null;
        }

        public bool isFullArmorSet()
        {
            int armorProductIndex;
            return GetEquipArmor(out armorProductIndex) != null;
        }

        /// <summary>
        /// Which of the armor lists (0 to 2, for lists 2 to 4) the equipped armor comes from; -1
        /// without armor.
        /// </summary>
        public int GetEquipArmorProductIndex()
        {
            int armorProductIndex;
            GetEquipArmor(out armorProductIndex);
            return armorProductIndex;
        }

        /// <summary>
        /// Takes the item with the given product id off its slot and returns its product table;
        /// null when the hero doesn't wear it.
        /// </summary>
        public HeroEquipmentProductTable UnequipEquipment(string equipmentId)
        {
            foreach (KeyValuePair<HeroEquipSlotType, HeroEquipmentObject> slot in slotEquipmentList)
            {
                if (slot.Value.heroEquipmentProductTable.id == equipmentId)
                {
                    slotEquipmentList.Remove(slot.Key);

                    if (compHeroObject != null)
                    {
                        compHeroObject.RefreshParts(slot.Key);
                    }

                    CalculateHpDamageSpeed();
                    return slot.Value.heroEquipmentProductTable;
                }
            }

            return null;
        }

        #endregion

        #region Skills

        public List<SkillCommonTable> heroPassiveSkillTableList { get; private set; }
        public List<SkillCommonTable> heroActiveSkillTableList { get; private set; }

        public SkillCommonTable currentHeroPassiveSkillTable { get; set; }
        public SkillCommonTable currentHeroActiveSkillTable { get; set; }
        public SkillCommonTable currentHeroDefenseSkillTable { get; set; }

        public SkillExecutor skillExecutor { get; set; }

        /// <summary>
        /// Clears the skill lists; subclasses fill them from the hero type.
        /// </summary>
        public virtual void InitSkillTable()
        {
            heroPassiveSkillTableList = new List<SkillCommonTable>();
            heroActiveSkillTableList = new List<SkillCommonTable>();
            currentHeroPassiveSkillTable = null;
            currentHeroActiveSkillTable = null;
            currentHeroDefenseSkillTable = null;
        }

        public virtual void UpdateSkillInfo()
        {
        }

        public virtual void UseSkillExecutor()
        {
        }

        public virtual void CreateActiveSkill()
        {
        }

        public virtual void CreatePassiveSkill()
        {
        }

        public virtual void CreateDefenseSkill()
        {
        }

        public virtual void CreateExecutorSkill()
        {
        }

        #endregion

        #region Serialize

        /// <summary>
        /// The fields HeroData reads back when it loads the hero list.
        /// </summary>
        public virtual Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            dic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_ID"), id);
            dic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP"), exp);
            dic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_PRODUCTTABLE_ID"), _heroProductTable.id);
            dic.Add("HERO_OWNER_ID", ownerID);

            Dictionary<string, object> slotDic = new Dictionary<string, object>();
            foreach (KeyValuePair<HeroEquipSlotType, HeroEquipmentObject> slot in slotEquipmentList)
            {
                Dictionary<string, object> equipmentDic = new Dictionary<string, object>();
                equipmentDic.Add("PID", slot.Value.heroEquipmentProductTable.id);
                equipmentDic.Add("UP_LV", slot.Value.upgradeLevel);
                equipmentDic.Add("SPEED", slot.Value.wingSpeedBase);
                equipmentDic.Add("HP", slot.Value.wingHpBase);
                equipmentDic.Add("DAMAGE", slot.Value.wingDamageBase);
                slotDic.Add(slot.Key.ToString(), equipmentDic);
            }
            dic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_SLOT_EQUIPMENTS"), slotDic);

            dic.Add("TRANSCEND", transcendStep);
            dic.Add("WING_VISIBLE", isWingVisible);

            return dic;
        }

        public virtual void Deserialize(Dictionary<string, object> dic)
        {
            if (dic.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP")))
            {
                exp = dic.GetInt(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP"));
            }

            if (dic.ContainsKey("TRANSCEND"))
            {
                transcendStep = dic.GetInt("TRANSCEND");
            }

            if (dic.ContainsKey("WING_VISIBLE"))
            {
                isWingVisible = dic.GetBool("WING_VISIBLE");
            }
        }

        #endregion
    }
}
