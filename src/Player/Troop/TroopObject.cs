/*
 * Builds and holds one troop's battle state: HP, damage, speed, range and status flags, plus the
 * scene objects that show it. Create picks a factory by troop type from the product table, or
 * builds a dummy donation troop when no table is given or isDummy is true. ArrangeData then sets
 * ownership, derives stats from table values plus fever and guild bonuses, and assigns a BgArmy.
 * CreateTroopGo builds the GameObject and attaches a CompTroopObject. Once that component exists,
 * the movement speed and attack speed setters pass values to it instead of storing them, so stat
 * setup must run before CreateTroopGo for those fields to hold the computed values.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.Manager;
using Player.Bg;

namespace Player.Troop
{
    public class TroopObject
    {
        /// <summary>
        /// Ownership kind passed to ArrangeData; it decides which BgArmy a troop is attached to
        /// when none is set yet.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public enum OwnedType
        {
            ArmyShip = 0,
            TrojanShip,
            GuildDonation,
            Garrison,
        }

        private delegate TroopObject CreateDelegate();

        /// <summary>
        /// Factory table indexed by (int)TroopType and filled by Init. A type with no registered
        /// entry leaves a null slot, and Create then throws when it invokes it.
        /// </summary>
        private static CreateDelegate[] _createDelegates = new CreateDelegate[18];
        private static bool _inited = false;

        public TroopData troopData { get; private set; }
        public TroopType troopType { get; private set; }
        public string troopTypeName { get; private set; }

        private TroopProductTable _troopProductTable;
        /// <summary>
        /// The setter copies the resource table from the product table only when the value is
        /// non-null, so assigning null leaves any earlier _troopResourceTable in place.
        /// </summary>
        public TroopProductTable troopProductTable
        {
            get { return _troopProductTable; }
            private set
            {
                _troopProductTable = value;
                if(_troopProductTable != null)
                {
                    _troopResourceTable = _troopProductTable.troopResourceTable;
                }
            }
        }

        private TroopResourceTable _troopResourceTable;
        public TroopResourceTable troopResourceTable
        {
            get { return _troopResourceTable; }
        }

        public Transform transformTroop { get; private set; }
        /// <summary>
        /// True only when the favourite category is neither NONE nor NORMAL. It reads
        /// troopProductTable directly, so on a dummy troop with no product table it throws.
        /// </summary>
        public bool isFavoriteTargetBgCategoryExist { get { return (troopProductTable.favoriteTargetBgCategory != BgTargetCategoryType.NONE && troopProductTable.favoriteTargetBgCategory != BgTargetCategoryType.NORMAL) ? true : false; } }

        public string id { get; private set; }
        private bool _deleted = false;
        public bool deleted { get { return _deleted; } set { _deleted = value; } }

        public GameObject troopGo { get; private set; }
        public GameObject resourceGo { get; private set; }

        private Player.Component.CompTroopObject _compTroopObject = null;
        public Player.Component.CompTroopObject compTroopObject { get { return _compTroopObject; } }

        private SecureInt _hpValue = new SecureInt(false);
        /// <summary>
        /// Writes clamp to 0..maxHp only once maxHp is positive. SetupHp sets maxHp first and
        /// then fills hp up to it.
        /// </summary>
        public int hp { get { return _hpValue.value; } set { _hpValue.value = value; if (maxHp > 0) { _hpValue.value = Mathf.Clamp(_hpValue.value, 0, maxHp); } } }

        private SecureFloat _hpBuffRate = new SecureFloat(false);
        public float hpBuffRate { get { return _hpBuffRate.value; } set { _hpBuffRate.value = value; } }

        public int maxHp { get; set; }

        private SecureInt _attackDamageValue = new SecureInt(false);
        public int attackDamage { get { return _attackDamageValue.value; } set { _attackDamageValue.value = value; } }

        public float orgAttackDamage { get; set; }

        private float _damageReductionRate;
        /// <summary>
        /// Stored clamped to 0..1, so 1.5 becomes 1.0 and -0.2 becomes 0.
        /// </summary>
        public float damageReductionRate { get { return _damageReductionRate; } set { _damageReductionRate = Mathf.Clamp(value, 0.0f, 1.0f); } }

        private float _movementSpeed = 0.0f;
        /// <summary>
        /// Before CreateTroopGo adds the component, the value lands in _movementSpeed. Afterwards
        /// it goes only to CompTroopObject.SetSpeed, and the getter keeps returning the last value
        /// stored locally.
        /// </summary>
        public float movementSpeed
        {
            get { return _movementSpeed; }
            set
            {
                if (_compTroopObject)
                {
                    _compTroopObject.SetSpeed(value);
                }
                else
                {
                    _movementSpeed = value;
                }
            }
        }

        private SecureFloat _attackRange = new SecureFloat(false);
        public float attackRange { get { return _attackRange.value; } set { _attackRange.value = value; } }

        public float orgMovementSpeed { get; set; }

        private float _attackSpeedIncreaseRate = 1.0f;
        /// <summary>
        /// Same split as movementSpeed: stored in the field until a CompTroopObject exists, then
        /// forwarded to it. SetupAttackSpeed writes the field directly and does not call this
        /// setter.
        /// </summary>
        public float attackSpeedIncreaseRate { get { return _attackSpeedIncreaseRate; } set { if (_compTroopObject) { _compTroopObject.SetAttackSpeedIncreaseRate(value); } else { _attackSpeedIncreaseRate = value; } } }

        /// <summary>
        /// Returns the configured fever value when the troop owner's fever mode is on during ATTACK
        /// or REPLAY, or when the local player has a BATTLE_FEVER boosting coupon applied;
        /// otherwise 0. The Setup methods use it as a fraction of the base stat, so a fever value
        /// of 0.2 on a base speed of 2.0 adds 0.4.
        /// </summary>
        public float feverSpeed
        {
            get
            {
                if ((troopData.playerData.basicData.feverMode && (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)) ||
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(Player.Boosting.BoostingCouponType.BATTLE_FEVER))
                {
                    return ConfigDataTable.instance.feverTroopSpeed;
                }

                return 0.0f;
            }
        }

        /// <summary>
        /// Same condition as feverSpeed; SetupAttackDamage uses it as a fraction of the table's
        /// attackDamage.
        /// </summary>
        public float feverDamage
        {
            get
            {
                if ((troopData.playerData.basicData.feverMode && (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)) ||
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(Player.Boosting.BoostingCouponType.BATTLE_FEVER))
                {
                    return ConfigDataTable.instance.feverTroopDamage;
                }

                return 0.0f;
            }
        }

        /// <summary>
        /// Same condition again; SetupHp uses it as a fraction of the table's hp.
        /// </summary>
        public float feverHp
        {
            get
            {
                if ((troopData.playerData.basicData.feverMode && (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)) ||
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(Player.Boosting.BoostingCouponType.BATTLE_FEVER))
                {
                    return ConfigDataTable.instance.feverTroopHp;
                }

                return 0.0f;
            }
        }

        private bool _isMine = false;
        public bool isMine { get { return _isMine; } private set { _isMine = value; } }

        private bool _isExternal = false;
        public bool isExternal { get { return _isExternal; } set { _isExternal = value; } }

        private bool _isAlive = true;
        /// <summary>
        /// Only the alive-to-dead change has side effects. It counts the death in troopData unless
        /// the troop is external, clears the cached trojan horse for TROJANHORSE, then fires
        /// callbackWhenDie. Setting false on an already dead troop takes the plain-assign branch,
        /// so a death is counted and reported once. A revive through isDeploy writes _isAlive
        /// directly and fires nothing.
        /// </summary>
        public bool isAlive { get { return _isAlive; } set { if (_isAlive && !value) { _isAlive = false; if (!isExternal) { troopData.deadTroopObjectCount++; } if(troopType == TroopType.TROJANHORSE) { troopData.cachedTrojanHorseObject = null; } if (callbackWhenDie != null) { callbackWhenDie(this); } } else { _isAlive = value; } } }

        private bool _isTargetable = true;
        public bool isTargetable { get { return _isTargetable; } set { _isTargetable = value; } }

        private bool _isDeploy = false;
        /// <summary>
        /// Switching from not deployed to deployed also marks the troop alive through the backing
        /// field, bypassing the isAlive setter and its death bookkeeping.
        /// </summary>
        public bool isDeploy { get { return _isDeploy; } set { if (!_isDeploy && value) { _isDeploy = true; _isAlive = true; } else { _isDeploy = value; } } }

        private Vector3 _position = Vector3.zero;
        /// <summary>
        /// Once both the GameObject and its component exist, the live transform position is
        /// returned. Before that, the stored _position is returned, and the setter only ever
        /// updates that stored value.
        /// </summary>
        public Vector3 position { get { return (troopGo) ? (_compTroopObject) ? transformTroop.position : _position : _position; } set { _position = value; } }

        public bool isAffectedBySkillImmortal { get; set; }
        public bool isAffectedBySkillInvisible { get; set; }

        public bool isAffectedByWallbreakingAura { get; set; }

        public bool isAffectedBySuicideBombAura { get; set; }

        private float _bloodSuckRate;
        public bool canSuckBlood { get { return bloodSuckRate > 0.0f; } }
        /// <summary>
        /// The effective rate is the largest value set so far plus the table's own rate. Setting 0
        /// resets the added part, and a value lower than the current one is ignored; for example,
        /// setting 0.1 then 0.05 keeps 0.1. The getter needs a product table.
        /// </summary>
        public float bloodSuckRate { get { return _bloodSuckRate + _troopProductTable.bloodSuckRate; } set { if (value == 0.0f) { _bloodSuckRate = 0.0f; } else if (_bloodSuckRate < value) { _bloodSuckRate = value; } } }

        /// <summary>
        /// Set by CreateTroopGo on every call, even when the GameObject already exists, and invoked
        /// once from the isAlive setter on death.
        /// </summary>
        private CallbackTroopObjectDelegate callbackWhenDie;

        public int targetedDamageAmount;

        private bool _isDonationTroop;
        public bool isDonationTroop { get { return _isDonationTroop; } set { _isDonationTroop = value; } }


        private bool _isStampedingBombFsm;
        public bool isStampedingBombFsm { get { return _isStampedingBombFsm; } set { _isStampedingBombFsm = value; } }
       


        public TroopRaceType troopRaceType { get; private set; }

        private BgArmy _myBgArmy;
        /// <summary>
        /// The id is copied only on a non-null assignment, so setting null keeps the previous
        /// myBgArmyId.
        /// </summary>
        public BgArmy myBgArmy
        {
            get
            {
                return _myBgArmy;
            }
            set
            {
                _myBgArmy = value;

                if(_myBgArmy != null)
                {
                    myBgArmyId = _myBgArmy.id;
                }
            }
        }

        public string myBgArmyId { get; set; }


        public TroopObject()
        {
        }
        /// <summary>
        /// Registers the base factory for most troop types and the subclass factory for SLIME;
        /// Create calls this once, lazily.
        /// </summary>
        public static void Init()
        {
            _createDelegates[(int)TroopType.VILLAGER] = CreateTroopObject;
            
            _createDelegates[(int)TroopType.BUILDER] = CreateTroopObject;
            _createDelegates[(int)TroopType.BOMBER] = CreateTroopObject;
            _createDelegates[(int)TroopType.GIANT] = CreateTroopObject;
            _createDelegates[(int)TroopType.CRAZYWITCH] = CreateTroopObject;
            _createDelegates[(int)TroopType.WALLBREAKER] = CreateTroopObject;
            _createDelegates[(int)TroopType.BARBARIAN] = CreateTroopObject;
            _createDelegates[(int)TroopType.ARCHER] = CreateTroopObject;
            _createDelegates[(int)TroopType.GOBLIN] = CreateTroopObject;
            _createDelegates[(int)TroopType.TROJANHORSE] = CreateTroopObject;
            _createDelegates[(int)TroopType.DONATION] = CreateTroopObject;
            _createDelegates[(int)TroopType.BALLOON] = CreateTroopObject;
            _createDelegates[(int)TroopType.GRIFFIN] = CreateTroopObject;
            _createDelegates[(int)TroopType.GOLEM] = CreateTroopObject;
            _createDelegates[(int)TroopType.FAIRY] = CreateTroopObject;
            _createDelegates[(int)TroopType.BOMBER] = CreateTroopObject;
            _createDelegates[(int)TroopType.SLIME] = TroopObjectSlime.CreateTroopObject;
        }
        /// <summary>
        /// Entry point for new troops. A real troop gets its subclass from the resource table's
        /// troopType and is initialized with the product table. Any call without a table, or with
        /// isDummy set, yields a base TroopObject named DONATION_DUMMY that has no tables and is
        /// not alive.
        /// </summary>
        public static TroopObject Create(string troopObjectId, TroopProductTable troopProductTable, TroopData troopData, bool isDummy = false)
        {
            // The static factory table is filled on first use, so callers need not call Init
            // themselves.
            if(!_inited)
            {
                Init();

                _inited = true;
            }

            TroopObject troopObject = new TroopObject();

            if(troopProductTable != null && !isDummy)
            {
                // An out-of-range troopType throws IndexOutOfRangeException, and an unregistered
                // one throws on the null delegate.
                troopObject = _createDelegates[(int)troopProductTable.troopResourceTable.troopType]();
                troopObject.Init(troopObjectId, troopProductTable, troopData);
            }
            else
            {
                troopObject.Init("DONATION_DUMMY", troopData, TroopType.DONATION);
            }

            return troopObject;
        }
        public static TroopObject CreateTroopObject()
        {
            return new TroopObject();
        }
        /// <summary>
        /// Dummy setup: with no product table, the stat setup in ArrangeData and ResetGamePlayData
        /// returns early, and CreateTroopGo returns null. _isAlive is written directly, so no death
        /// callback or count runs.
        /// </summary>
        public void Init(string troopObjectId, TroopData troopData, TroopType troopType)
        {
            this.id = troopObjectId;
            this.troopProductTable = null;
            this.troopData = troopData;
            this.troopType = troopType;
            troopTypeName = this.troopType.ToString();
            _isAlive = false;
        }
        public void Init(string troopObjectId, TroopProductTable troopProductTable, TroopData troopData)
        {
            this.id = troopObjectId;
            this.troopProductTable = troopProductTable;
            this.troopData = troopData;
            troopType = troopProductTable.troopResourceTable.troopType;
            troopTypeName = this.troopType.ToString();
        }

        /// <summary>
        /// Must run after Init and before CreateTroopGo. For dummy troops only the ownership flag
        /// is set.
        /// </summary>
        public void ArrangeData(bool troopIsMine, OwnedType ownedType = OwnedType.ArmyShip)
        {
            isMine = troopIsMine;

            if(troopProductTable == null)
            {
                return;
            }

            // Each Setup reads troopType and troopData, so Init must have set them. HP comes first
            // so that the hp write is clamped against the new maxHp.
            SetupHp();
            SetupAttackDamage();
            SetupMovementSpeed();
            SetupAttackSpeed();
            _attackRange.value = troopProductTable.attackRange;
            // Marks the troop alive through the setter; the true value takes the plain-assign
            // branch.
            isAlive = true;
            isAffectedByWallbreakingAura = false;

            // An army set earlier is kept. ArmyShip picks the owner's ship with the lowest housing
            // space, TrojanShip takes the cached trojan horse, and GuildDonation and Garrison
            // leave it null.
            if (myBgArmy == null)
            {
                switch (ownedType)
                {
                    case OwnedType.ArmyShip:
                        myBgArmy = troopData.playerData.bgData.GetBgArmyShipsWithLowestHousingSpace();
                        break;
                    case OwnedType.TrojanShip:
                        myBgArmy = troopData.playerData.bgData.cachedTrojanHorse;
                        break;
                    case OwnedType.GuildDonation:
                        myBgArmy = null;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Returns the troop to an undeployed state with full HP recomputed from the tables.
        /// Damage, speed, attack speed, range and the alive flag are left as they were.
        /// </summary>
        public virtual void ResetGamePlayData()
        {
            isDeploy = false;

            isAffectedByWallbreakingAura = false;

            if(troopProductTable == null)
            {
                return;
            }

            SetupHp();
        }
        /// <summary>
        /// Builds the troop's scene objects once. It returns the new root GameObject, or null when
        /// there is no product table or the GameObject already exists.
        /// </summary>
        public GameObject CreateTroopGo(Vector3 position, CallbackTroopObjectDelegate toCallbackWhenDie, TroopRaceType troopRaceType, bool fromBarrack = false)
        {
            if(troopProductTable == null)
            {
                return null;
            }

            GameQualityTable.GameQuailityRecord gameQualityRecord = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            // For donation troops on low-spec devices or with the quality setting enabled, only
            // the visual resource is switched to the current-level table for this type; stats
            // still come from the product table.
            if (_isDonationTroop)
            {
                if (RenriVo.AssistantSystem.J.JWWW.instance.myIni.lowSpec || gameQualityRecord.donationTroopSameTexture)
                {
                    TroopProductTable currentLevelTroopProductTable = troopData.GetCurrentLevelTroopProductTable(troopType);
                    _troopResourceTable = currentLevelTroopProductTable.troopResourceTable;
                }
            }

            callbackWhenDie = toCallbackWhenDie;

            // This guard makes repeat calls return null without rebuilding, while callbackWhenDie
            // has still been replaced above.
            if (troopGo == null)
            {
                Vector3 createdPos = position;
                troopGo = new GameObject((troopType.ToString() + ((isMine) ? "_TROOP_" : "_ENEMY_TROOP_")) + id);
                troopGo.transform.parent = ResourceManager.instance.troopObjectsParent;
                troopGo.transform.position = createdPos;
                troopGo.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                transformTroop = troopGo.transform;

                // The visual child is raised by the resource table's yOffset, while the root stays
                // at the given position.
                Vector3 resourcePosition = createdPos + new Vector3(0.0f, troopResourceTable.yOffset, 0.0f);
                this.troopRaceType = troopRaceType;
                
                // DARK race troops use the defense prefab; every other race uses the normal
                // prefab.
                if(troopRaceType == TroopRaceType.DARK)
                {
                    resourceGo = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(troopResourceTable.defenseResourcePrefabFullPath), resourcePosition, Quaternion.identity) as GameObject;
                }
                else
                {
                    resourceGo = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(troopResourceTable.resourcePrefabFullPath), resourcePosition, Quaternion.identity) as GameObject;
                }

                // Multiplies the prefab's own local scale, so a prefab at 2 with table scale 0.5
                // ends at 1 on every axis.
                float scale = troopResourceTable.scale;
                resourceGo.transform.localScale = new Vector3(resourceGo.transform.localScale.x * scale, resourceGo.transform.localScale.y * scale, resourceGo.transform.localScale.z * scale);
                resourceGo.transform.parent = troopGo.transform;
                
                // With shadows off in the quality record, every renderer object under a ground
                // troop whose lowercased name contains "shadow" is destroyed.
                if(!gameQualityRecord.shadow && troopProductTable.isGroundTroop)
                {
                    Renderer[] renderers = resourceGo.GetComponentsInChildren<Renderer>();

                    foreach (Renderer renderer in renderers)
                    {
                        if (renderer.gameObject != null)
                        {
                            string rendererName = renderer.gameObject.name.ToLower();

                            if (rendererName.Contains("shadow"))
                            {
                                if (renderer.gameObject)
                                {
                                    GameObject.Destroy(renderer.gameObject);
                                }
                            }
                        }
                    }
                }

                // From here on, the movementSpeed and attackSpeedIncreaseRate setters forward to
                // this component.
                _compTroopObject = troopGo.AddComponent<Player.Component.CompTroopObject>();
                
                // Build-like modes pass fromBarrack; VISIT and the battle modes pass false. Any
                // other mode leaves the component added but without Init.
                switch (RenriVo.Controller.Main.instance.gameMode)
                {
                    case RenriVo.Controller.Main.GameModeType.BUILD:
                    case RenriVo.Controller.Main.GameModeType.EDIT:
                    case RenriVo.Controller.Main.GameModeType.EDIT_GUILD:
                    case RenriVo.Controller.Main.GameModeType.GUILD:
                    case RenriVo.Controller.Main.GameModeType.GUILD_FORT:
                        _compTroopObject.Init(this, Player.Component.CompTroopObject.ModeType.BUILD, fromBarrack);
                        break;

                    case RenriVo.Controller.Main.GameModeType.VISIT:
                        _compTroopObject.Init(this, Player.Component.CompTroopObject.ModeType.VISIT, false);
                        break;

                    case RenriVo.Controller.Main.GameModeType.ATTACK:
                    case RenriVo.Controller.Main.GameModeType.ATTACK_MISSION:
                    case RenriVo.Controller.Main.GameModeType.TRAINING:
                    case RenriVo.Controller.Main.GameModeType.DEFENSE:
                    case RenriVo.Controller.Main.GameModeType.DEFENSE_MISSION:
                    case RenriVo.Controller.Main.GameModeType.REPLAY:
                    case RenriVo.Controller.Main.GameModeType.GUILD_ATTACK:
                    case RenriVo.Controller.Main.GameModeType.HADES_MISSION:
                        _compTroopObject.Init(this, Player.Component.CompTroopObject.ModeType.ATTACK, false);
                        break;
                    default:
                        break;
                }

                return troopGo;
            }

            return null;
        }
        /// <summary>
        /// Swaps the visual prefab, but only in BUILD mode and only when the new table's id differs
        /// from the current one. _troopResourceTable is not changed here.
        /// </summary>
        public void ChangeTroopResource(TroopResourceTable resourceTable)
        {

            if (resourceTable == null)
            {
                return;
            }

            if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
            {
                if (troopResourceTable.id == resourceTable.id)
                {
                    return;
                }

                if (resourceGo != null)
                {
                    Vector3 position = troopGo.transform.position;
                    Transform parent = resourceGo.transform.parent;

                    // The old object is detached before Destroy, because Unity defers destruction
                    // to the end of the frame; it then no longer sits under the troop root next to
                    // the new one.
                    resourceGo.transform.parent = null;
                    Object.Destroy(resourceGo);

                    // The replacement is placed at the root's position without the yOffset and
                    // takes the old object's parent.
                    resourceGo = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(resourceTable.resourcePrefabFullPath), position, Quaternion.identity) as GameObject;
                    resourceGo.transform.parent = parent;

                    float scale = troopResourceTable.scale;
                    resourceGo.transform.localScale = new Vector3(resourceGo.transform.localScale.x * scale, resourceGo.transform.localScale.y * scale, resourceGo.transform.localScale.z * scale);
                }
            }
        }
        /// <summary>
        /// maxHp is the table hp plus fever and guild HP bonuses; only positive guild percentages
        /// count. Example: hp 100, fever 0.2 and guild buff 10 give a bonus of 20 + 10 = 30, so
        /// maxHp is 130 and hp is filled to 130. The bonus is truncated to int before the add.
        /// </summary>
        void SetupHp()
        {
            float hpBonus = 0.0f;

            hpBonus += (troopProductTable.hp * feverHp);

            if (troopData.playerData.guildData != null)
            {
                Player.Guild.GuildBuffTable guildBuffTable = troopData.playerData.guildData.GetGuildBuffTableFromTroopType(troopType);

                if (guildBuffTable != null && guildBuffTable.buffValues.ContainsKey(Player.Guild.GuildBuffTable.GuildBuffType.HP))
                {
                    int guildBuff = guildBuffTable.buffValues.GetInt(Player.Guild.GuildBuffTable.GuildBuffType.HP);
                    if(guildBuff > 0)
                    {
                        hpBonus += (troopProductTable.hp * guildBuff * 0.01f);
                    }
                }
            }

            maxHp = troopProductTable.hp + (int)hpBonus;
            hp = maxHp;
        }
        /// <summary>
        /// Same pattern as SetupHp using the DMG buff, but the whole sum is truncated. Example:
        /// base 45 with a 15 percent guild buff and no fever gives 45 + 6.75, which becomes 51.
        /// orgAttackDamage keeps that result as the unmodified reference.
        /// </summary>
        void SetupAttackDamage()
        {
            float attackDamageBonus = 0.0f;

            attackDamageBonus = troopProductTable.attackDamage * feverDamage;

            if (troopData.playerData.guildData != null)
            {
                Player.Guild.GuildBuffTable guildBuffTable = troopData.playerData.guildData.GetGuildBuffTableFromTroopType(troopType);

                if (guildBuffTable != null && guildBuffTable.buffValues.ContainsKey(Player.Guild.GuildBuffTable.GuildBuffType.DMG))
                {
                    int guildBuff = guildBuffTable.buffValues.GetInt(Player.Guild.GuildBuffTable.GuildBuffType.DMG);
                    if (guildBuff > 0)
                    {
                        attackDamageBonus += (troopProductTable.attackDamage * guildBuff * 0.01f);
                    }
                }
            }

            attackDamage = (int)(troopProductTable.attackDamage + attackDamageBonus);
            orgAttackDamage = attackDamage;
        }
        /// <summary>
        /// The speed sum stays a float. Example: base 2.0 with a 10 percent MVSPD buff gives 2.2,
        /// stored in both movementSpeed and orgMovementSpeed.
        /// </summary>
        void SetupMovementSpeed()
        {
            float movementSpeedBonus = 0.0f;

            movementSpeedBonus += (troopProductTable.movementSpeed * feverSpeed);

            if (troopData.playerData.guildData != null)
            {
                Player.Guild.GuildBuffTable guildBuffTable = troopData.playerData.guildData.GetGuildBuffTableFromTroopType(troopType);

                if (guildBuffTable != null && guildBuffTable.buffValues.ContainsKey(Player.Guild.GuildBuffTable.GuildBuffType.MVSPD))
                {
                    int guildBuff = guildBuffTable.buffValues.GetInt(Player.Guild.GuildBuffTable.GuildBuffType.MVSPD);
                    if (guildBuff > 0)
                    {
                        movementSpeedBonus += (troopProductTable.movementSpeed * guildBuff * 0.01f);
                    }
                }
            }

            movementSpeed = troopProductTable.movementSpeed + movementSpeedBonus;
            orgMovementSpeed = movementSpeed;
        }
        /// <summary>
        /// Only a guild ATKSPD buff applies, with no fever term. A buff of 20 gives a rate of 1.2,
        /// and no buff gives 1.0. The backing field is written directly.
        /// </summary>
        void SetupAttackSpeed()
        {
            float attackSpeedBonus = 0.0f;

            if (troopData.playerData.guildData != null)
            {
                Player.Guild.GuildBuffTable guildBuffTable = troopData.playerData.guildData.GetGuildBuffTableFromTroopType(troopType);

                if (guildBuffTable != null && guildBuffTable.buffValues.ContainsKey(Player.Guild.GuildBuffTable.GuildBuffType.ATKSPD))
                {
                    int guildBuff = guildBuffTable.buffValues.GetInt(Player.Guild.GuildBuffTable.GuildBuffType.ATKSPD);
                    if (guildBuff > 0)
                    {
                        attackSpeedBonus += (guildBuff * 0.01f);
                    }
                }
            }

            _attackSpeedIncreaseRate = 1 + attackSpeedBonus;
        }
    }

    /// <summary>
    /// Registered in Init as the SLIME factory. Its static CreateTroopObject hides the base one, so
    /// the delegate table must reference it by class name.
    /// </summary>
    public class TroopObjectSlime : Player.Troop.TroopObject
    {
        public bool isTransformChanged = false;

        new public static TroopObjectSlime CreateTroopObject()
        {
            return new TroopObjectSlime();
        }
    }
}
