/*
 * Describes one troop product row: combat stats, train and upgrade costs, targeting flags, sound
 * ids and asset names. The static Parse reads a table text into a dictionary keyed by id. It looks
 * up each column index once by header name, then converts every row, turning empty cells into
 * defaults and rounding some float cells to ints. Parse does not fill troopResourceTable,
 * thumbnailLocalPath or thumbnailLocalName; TroopTable.Init links them afterwards, and iconName
 * and troopPose read those linked values. Properties with a private setter are written only by
 * Parse.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Player.Troop
{
    public class TroopProductTable
    {
        public int id;
        public int resourceId;
        public int subId;

        public string name = string.Empty;

        public string thumbnailLocalPath = string.Empty;
        public string thumbnailLocalName = string.Empty;
        public string thumbnailPostfixName = string.Empty;

        /// <summary>
        /// Once true, troopPose stops trying to load the pose texture and keeps returning whatever
        /// is cached. Parse never sets this flag.
        /// </summary>
        public bool isRequestThumbnail = false;

        /// <summary>
        /// Cache for troopPose, so the texture is loaded at most once per successful load.
        /// </summary>
        private Texture2D _troopPose = null;

        public string iconName
        {
            get
            {
                // The name is built from the linked resource entry's troop type, lowercased. For
                // example, a type value ABC gives "TroopCircleButton_abcSmall". It needs
                // troopResourceTable to be set; until it is linked, the property dereferences
                // null.
                string iconNameHead = "TroopCircleButton_";
                string iconNameTail = this.troopResourceTable.troopType.ToString().ToLower();
                return iconNameHead + iconNameTail + "Small";
            }
        }

        /// <summary>
        /// Stays null until TroopTable.Init links it by resourceId.
        /// </summary>
        public TroopResourceTable troopResourceTable = null;

        private RenriVo.Base.SecureInt _trainTime = new RenriVo.Base.SecureInt(true);
        /// <summary>
        /// Holds the table cell multiplied by 1000 by Parse, not the raw cell value.
        /// </summary>
        public int trainTime
        {
            get { return _trainTime.value; }
            set { _trainTime.value = value; }
        }

        public int requiredBarrackLevel;
        /// <summary>
        /// Parse also falls back to -1 when the cell is empty, so -1 marks "no order given".
        /// </summary>
        public int troopSortingOrder = -1;

        public string desc = string.Empty;

        public int gainExp;

        public int level;
        private RenriVo.Base.SecureInt _hpValue = new RenriVo.Base.SecureInt(false);
        public int hp
        {
            get { return _hpValue.value; }
            set { _hpValue.value = value; }
        }

        private RenriVo.Base.SecureInt _attackDamageValue = new RenriVo.Base.SecureInt(false);
        public int attackDamage
        {
            get { return _attackDamageValue.value; }
            set { _attackDamageValue.value = value; }
        }
        /// <summary>
        /// Stays null unless the row has a non-zero chainCount. Otherwise its first entry is
        /// attackDamage, followed by any positive chainDamage2 and chainDamage3.
        /// </summary>
        public List<RenriVo.Base.SecureInt> chainAttackDamage { get; private set; }

        public int housingSpace { get; private set; }
        public int numAttackBeforeDestruction { get; private set; }

        private RenriVo.Base.SecureFloat _attackInterval = new RenriVo.Base.SecureFloat(false);
        public float attackInterval
        {
            get { return _attackInterval.value; }
            private set { _attackInterval.value = value; }
        }
        
        public float attackAniTime { get; private set; }

        private RenriVo.Base.SecureFloat _movementSpeed = new RenriVo.Base.SecureFloat(false);
        public float movementSpeed
        {
            get { return _movementSpeed.value; }
            private set { _movementSpeed.value = value; }
        }
        public float damageMultiplier { get; private set; }
        public float attackRange { get; private set; }
        public float splashDamageRange { get; private set; }

        public string shotName { get; private set; }
        
        public string deploySoundId;
        public string deathSoundId;

        public Player.Bg.BgTargetCategoryType favoriteTargetBgCategory { get; set; }
        public string localizedFavoriteTarget { get; set; }

        public TroopAiType troopAiType { get; set; }

        public int trainNectar;
        public int trainAether;

        public int upgradeGold;
        public int upgradeNectar;
        public int upgradeAether;
        /// <summary>
        /// A long that receives the table cell times 60 times 1000.
        /// </summary>
        public long upgradeTime;
        public int upgradeRequiredLaboratoryLevel;

        public bool isRangeAttack { get; private set; }
        /// <summary>
        /// Derived rather than parsed, so any positive splashDamageRange makes the troop a splash
        /// attacker.
        /// </summary>
        public bool isSplashAttack { get { return splashDamageRange > 0f; } }
        public bool isGroundTroop { get; private set; }
        public bool isAttackGround { get; private set; }
        public bool isAttackAir { get; private set; }
        public bool isHeroTargetPriorityHigh { get; private set; }
        /// <summary>
        /// Defaults to 1000 when the cell is empty, unlike the other ranges, which default to 0.
        /// </summary>
        public float heroSearchRange { get; private set; }

        public string shotPrefabFullPath
        {
            get
            {
                // An empty or null shotName yields an empty path instead of a split.
                if (string.IsNullOrEmpty(this.shotName))
                {
                    return string.Empty;
                }

                // The name needs at least one underscore, because splits[1] is read. For example,
                // "A_B_C" gives "A/B/A_B_C/A_B_C_Prefab".
                string[] splits = this.shotName.Split('_');
                string path = splits[0] + "/" + splits[1] + "/" + this.shotName + "/";
                return path + this.shotName + "_Prefab";
            }
        }

        
        public int chainDamage2 { get; private set; }
        public int chainDamage3 { get; private set; }
        public int chainCount { get; private set; }
        public float chainRange { get; private set; }
        public float bloodSuckRate { get; private set; }
        public int hadesMissionReviveCost { get; private set; }
        public float produceCoolTime { get; private set; }

        /// <summary>
        /// Returns every non-empty row keyed by id. A malformed number or an unknown enum name
        /// throws from Convert or Enum.Parse and aborts the whole parse.
        /// </summary>
        public static Dictionary<int, TroopProductTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table t = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);

            Dictionary<int, TroopProductTable> tableList = new Dictionary<int, TroopProductTable>(t.rowCount);

            // Column positions are resolved once here, so each row is then read by index rather
            // than by name.
            int key_id = t.GetKeyIndex("id");
            int key_resourceId = t.GetKeyIndex("resourceId");
            int key_subId = t.GetKeyIndex("subId");
            int key_name = t.GetKeyIndex("name");
            int key_thumbnailPostfixName = t.GetKeyIndex("thumbnailPostfixName");
            int key_trainNectar = t.GetKeyIndex("trainNectar");
            int key_trainAether = t.GetKeyIndex("trainAether");
            int key_requiredBarrackLevel = t.GetKeyIndex("requiredBarrackLevel");
            int key_trainTime = t.GetKeyIndex("trainTime");
            int key_level = t.GetKeyIndex("level");
            int key_upgradeGold = t.GetKeyIndex("upgradeGold");
            int key_upgradeNectar = t.GetKeyIndex("upgradeNectar");
            int key_upgradeAether = t.GetKeyIndex("upgradeAether");
            int key_upgradeTime = t.GetKeyIndex("upgradeTime");
            int key_upgradeRequiredLaboratoryLevel = t.GetKeyIndex("upgradeRequiredLaboratoryLevel");
            int key_troopSortingOrder = t.GetKeyIndex("troopSortingOrder");
            int key_desc = t.GetKeyIndex("desc");
            int key_hp = t.GetKeyIndex("hp");
            int key_attackDamage = t.GetKeyIndex("attackDamage");
            int key_isGroundTroop = t.GetKeyIndex("isGroundTroop");
            int key_housingSpace = t.GetKeyIndex("housingSpace");
            int key_isAttackGround = t.GetKeyIndex("isAttackGround");
            int key_isAttackAir = t.GetKeyIndex("isAttackAir");
            int key_numAttackBeforeDestruction = t.GetKeyIndex("numAttackBeforeDestruction");
            int key_attackInterval = t.GetKeyIndex("attackInterval");
            int key_attackAniTime = t.GetKeyIndex("attackAniTime");
            int key_movementSpeed = t.GetKeyIndex("movementSpeed");
            int key_damageMultiplier = t.GetKeyIndex("damageMultiplier");
            int key_attackRange = t.GetKeyIndex("attackRange");
            int key_splashDamageRange = t.GetKeyIndex("splashDamageRange");
            int key_isRangeAttack = t.GetKeyIndex("isRangeAttack");
            int key_isHeroTargetPriorityHigh = t.GetKeyIndex("isHeroTargetPriorityHigh");
            int key_heroSearchRange = t.GetKeyIndex("heroSearchRange");
            int key_shotName = t.GetKeyIndex("shotName");
            int key_deploySoundId = t.GetKeyIndex("deploySoundId");
            int key_deathSoundId = t.GetKeyIndex("deathSoundId");
            int key_favoriteBgTargetType = t.GetKeyIndex("favoriteBgTargetType");
            int key_aiType = t.GetKeyIndex("aiType");
            int key_chainDamage2 = t.GetKeyIndex("chainDamage2");
            int key_chainDamage3 = t.GetKeyIndex("chainDamage3");
            int key_chainRange = t.GetKeyIndex("chainRange");
            int key_chainCount = t.GetKeyIndex("chainCount");
            int key_bloodSuckRate = t.GetKeyIndex("bloodSuckRate");
            int key_hadesMissionReviveCost = t.GetKeyIndex("hadesMissionReviveCost");
            int key_produceCoolTime = t.GetKeyIndex("produceCoolTime");

            // Row 0 is never read as data; data rows start at index 1.
            for (int index = 1; index < t.Rows.Count; ++index)
            {
                TroopProductTable d = new TroopProductTable();
                // A row whose first cell is empty is skipped. The object created above is simply
                // discarded.
                if (t.GetValue(index, 0) == string.Empty)
                    continue;

                // id, resourceId and subId have no empty check, unlike the columns below, so these
                // cells must hold integers.
                d.id = Convert.ToInt32(t.GetValue(index, key_id));
                d.resourceId = Convert.ToInt32(t.GetValue(index, key_resourceId));
                d.subId = Convert.ToInt32(t.GetValue(index, key_subId));
                // name and desc store the localized text returned by LocalizationTable for the
                // cell, not the cell itself.
                d.name = LocalizationSystem.LocalizationTable.instance.GetString(t.GetValue(index, key_name));
                d.thumbnailPostfixName = t.GetValue(index, key_thumbnailPostfixName);

                // The pattern used for most columns: an empty cell becomes 0, and anything else
                // must parse as an integer.
                string value = t.GetValue(index, key_trainNectar);
                d.trainNectar = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;
                value = t.GetValue(index, key_trainAether);
                d.trainAether = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;

                value = t.GetValue(index, key_requiredBarrackLevel);
                d.requiredBarrackLevel = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;
                value = t.GetValue(index, key_trainTime);
                // The multiplication applies after the empty check. For example, a cell of 30
                // stores 30000, and an empty cell stores 0.
                d.trainTime = ((!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0) * 1000;

                value = t.GetValue(index, key_level);
                d.level = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;
                value = t.GetValue(index, key_upgradeGold);
                d.upgradeGold = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;
                value = t.GetValue(index, key_upgradeNectar);
                d.upgradeNectar = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;
                value = t.GetValue(index, key_upgradeAether);
                d.upgradeAether = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;

                value = t.GetValue(index, key_upgradeTime);
                // For example, a cell of 5 stores 5 * 60 * 1000 = 300000.
                d.upgradeTime = ((!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0) * 60 * 1000;
                value = t.GetValue(index, key_upgradeRequiredLaboratoryLevel);
                d.upgradeRequiredLaboratoryLevel = ((!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0);

                value = t.GetValue(index, key_troopSortingOrder);
                d.troopSortingOrder = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : -1;

                d.desc = LocalizationSystem.LocalizationTable.instance.GetString(t.GetValue(index, key_desc));

                value = t.GetValue(index, key_hp);
                // hp, attackDamage and housingSpace are read as invariant-culture floats and
                // rounded half up by adding 0.5 and truncating. For example, "12.5" gives 13 and
                // "12.4" gives 12.
                d.hp = (int)(((!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f) + 0.5f);
                value = t.GetValue(index, key_attackDamage);
                d.attackDamage = (int)(((!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f) + 0.5f);
                value = t.GetValue(index, key_isGroundTroop);
                // A boolean cell is true only for "T" or "t". Any other text, or an empty cell,
                // gives false.
                d.isGroundTroop = (!string.IsNullOrEmpty(value)) ? (value.ToUpper().Equals("T")) : false;
                value = t.GetValue(index, key_housingSpace);
                d.housingSpace = (int)(((!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f) + 0.5f);
                value = t.GetValue(index, key_isAttackGround);
                d.isAttackGround = (!string.IsNullOrEmpty(value)) ? (value.ToUpper().Equals("T")) : false;
                value = t.GetValue(index, key_isAttackAir);
                d.isAttackAir = (!string.IsNullOrEmpty(value)) ? (value.ToUpper().Equals("T")) : false;
                value = t.GetValue(index, key_numAttackBeforeDestruction);
                d.numAttackBeforeDestruction = (!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0;
                value = t.GetValue(index, key_attackInterval);
                // Float cells are parsed with InvariantCulture, so a dot is the decimal separator
                // regardless of the device locale.
                d.attackInterval = (!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f;
                value = t.GetValue(index, key_attackAniTime);
                d.attackAniTime = (!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f;
                value = t.GetValue(index, key_movementSpeed);
                d.movementSpeed = (!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f;
                value = t.GetValue(index, key_damageMultiplier);
                d.damageMultiplier = (!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f;
                value = t.GetValue(index, key_attackRange);
                d.attackRange = (!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f;
                value = t.GetValue(index, key_splashDamageRange);
                d.splashDamageRange = (!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f;
                value = t.GetValue(index, key_isRangeAttack);
                d.isRangeAttack = (!string.IsNullOrEmpty(value)) ? (value.ToUpper().Equals("T")) : false;
                value = t.GetValue(index, key_isHeroTargetPriorityHigh);
                d.isHeroTargetPriorityHigh = (!string.IsNullOrEmpty(value)) ? (value.ToUpper().Equals("T")) : false;
                value = t.GetValue(index, key_heroSearchRange);
                d.heroSearchRange = (!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 1000f;
                value = t.GetValue(index, key_shotName);
                // shotName keeps the raw cell. An empty value makes shotPrefabFullPath return an
                // empty string.
                d.shotName = value;
                value = t.GetValue(index, key_deploySoundId);
                d.deploySoundId = value;
                value = t.GetValue(index, key_deathSoundId);
                d.deathSoundId = value;
                value = t.GetValue(index, key_favoriteBgTargetType);
                // An empty cell leaves favoriteTargetBgCategory at its enum default and
                // localizedFavoriteTarget null.
                if (value != string.Empty)
                {
                    // The cell is uppercased before Enum.Parse, so "wall" and "WALL" both match. A
                    // name that is not in the enum throws.
                    d.favoriteTargetBgCategory = (Player.Bg.BgTargetCategoryType)Enum.Parse(typeof(Player.Bg.BgTargetCategoryType), value.ToUpper());
                    switch (d.favoriteTargetBgCategory)
                    {
                        case Player.Bg.BgTargetCategoryType.NORMAL:
                            d.localizedFavoriteTarget = LocalizationSystem.LocalizationTable.instance.GetString("TroopInfoWindow_TargetNormal");
                            break;
                        case Player.Bg.BgTargetCategoryType.DEFENSE:
                            d.localizedFavoriteTarget = LocalizationSystem.LocalizationTable.instance.GetString("TroopInfoWindow_TargetDefense");
                            break;
                        case Player.Bg.BgTargetCategoryType.RESOURCE:
                            d.localizedFavoriteTarget = LocalizationSystem.LocalizationTable.instance.GetString("TroopInfoWindow_TargetResource");
                            break;
                        case Player.Bg.BgTargetCategoryType.WALL:
                            d.localizedFavoriteTarget = LocalizationSystem.LocalizationTable.instance.GetString("TroopInfoWindow_TargetWall");
                            break;
                        // Any other category keeps localizedFavoriteTarget null.
                        default:
                            break;
                    }
                }

                value = t.GetValue(index, key_aiType);
                // An empty cell leaves troopAiType at the enum's zero value. Otherwise the same
                // uppercase Enum.Parse rule applies.
                if (value != string.Empty)
                {
                    d.troopAiType = (TroopAiType)Enum.Parse(typeof(TroopAiType), value.ToUpper());
                }

                value = t.GetValue(index, key_chainDamage2);
                d.chainDamage2 = ((!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0);
                value = t.GetValue(index, key_chainDamage3);
                d.chainDamage3 = ((!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0);
                value = t.GetValue(index, key_chainCount);
                d.chainCount = ((!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0);
                value = t.GetValue(index, key_chainRange);
                d.chainRange = ((!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f);
                // Runs after attackDamage is parsed, because that value becomes the first chain
                // entry. For example, attackDamage 40, chainDamage2 30 and chainDamage3 0 give
                // [40, 30]. A chainCount of 0 leaves the list null.
                if (d.chainCount != 0)
                {
                    d.chainAttackDamage = new List<RenriVo.Base.SecureInt>();
                    RenriVo.Base.SecureInt damage = new RenriVo.Base.SecureInt(false);
                    damage.value = d.attackDamage;
                    d.chainAttackDamage.Add(damage);
                    if (d.chainDamage2 > 0)
                    {
                        damage = new RenriVo.Base.SecureInt(false);
                        damage.value = d.chainDamage2;
                        d.chainAttackDamage.Add(damage);
                    }
                    if (d.chainDamage3 > 0)
                    {
                        damage = new RenriVo.Base.SecureInt(false);
                        damage.value = d.chainDamage3;
                        d.chainAttackDamage.Add(damage);
                    }
                }

                value = t.GetValue(index, key_bloodSuckRate);
                d.bloodSuckRate = ((!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f);
                value = t.GetValue(index, key_hadesMissionReviveCost);
                d.hadesMissionReviveCost = ((!string.IsNullOrEmpty(value)) ? Convert.ToInt32(value) : 0);
                value = t.GetValue(index, key_produceCoolTime);
                d.produceCoolTime = ((!string.IsNullOrEmpty(value)) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 0f);
                // A repeated id throws from Dictionary.Add.
                tableList.Add(d.id, d);
            }
            return tableList;
        }

        /// <summary>
        /// Lazily loads "&lt;thumbnailLocalPath&gt;&lt;thumbnailLocalName&gt;_TroopPose" through
        /// ResourceManager. Both parts come from TroopTable.Init, so reading this before linking
        /// uses the empty defaults.
        /// </summary>
        public Texture2D troopPose
        {
            get
            {
                if (_troopPose == null && isRequestThumbnail == false)
                {
                    _troopPose = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>(thumbnailLocalPath + thumbnailLocalName + "_TroopPose");
                    if (_troopPose == null)
                    {
                        // A failed load sets the flag, so later reads return null without trying
                        // again.
                        isRequestThumbnail = true;
                    }
                }               
                return _troopPose;
            }
        }
    }
}
