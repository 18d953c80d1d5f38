/*
 * Loads product definitions from a named data table and serves some of their assets lazily. Parse
 * resolves every column index once from its header text. It then turns each row with a non-empty
 * first cell into a BgProductTable keyed by its id. Numeric cells are converted with
 * empty-means-zero defaults, and the name and description cells pass through the localization
 * table. The thumbnail prefab and the guild buff table are fetched on first read, not during
 * parsing. Parse leaves bgResourceTable, thumbnailLocalPath and thumbnailLocalName unset, so they
 * need values before the thumbnail is first read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Player.Guild;
using RenriVo.Base;
using Player.Product;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Bg
{
    /// <summary>
    /// One product row. Most values can only be set by Parse. The combat and capacity numbers, the
    /// thumbnail path parts and bgResourceTable keep public setters and can change after parsing.
    /// </summary>
    public class BgProductTable
    {
        /// <summary>
        /// Set once a thumbnail load comes back null. From then on thumbnailPrefab stops calling
        /// the resource loader and keeps returning null. The flag is never cleared.
        /// </summary>
        bool _isRequestThumbnail = false;
        UnityEngine.GameObject _thumbnailPrefab;
        /// <summary>
        /// Cache behind guildBufftable, filled on the first lookup that returns a table.
        /// </summary>
        GuildBuffTable _guildBuffTable;

        /// <summary>
        /// id and bgType live in SecureInt wrappers created with true, while the stat wrappers
        /// further down are created with false. The properties only pass values through .value.
        /// </summary>
        SecureInt _id = new SecureInt(true);
        public int id
        {
            get { return _id.value; }
            private set { _id.value = value; }
        }

        /// <summary>
        /// Parse stores only this number and does not fill bgResourceTable from it.
        /// </summary>
        public int resourceId { get; private set; }

        public int subId { get; private set; }

        public BgResourceTable bgResourceTable { get; set; }

        SecureInt _bgType = new SecureInt(true);
        /// <summary>
        /// The type is stored as its int value and cast back on read. Parse writes only BgType
        /// values here, falling back to NONE for names it cannot match.
        /// </summary>
        public BgType bgType
        {
            get { return (BgType)_bgType.value; }
            private set { _bgType.value = (int)value; }
        }

        public string name { get; private set; }

        public string thumbnailLocalPath { get; set; }

        public string thumbnailLocalName { get; set; }

        /// <summary>
        /// When non-empty, it is placed between the local name and "_Thumb" in the thumbnail path,
        /// joined with an underscore. Parse fills it from the thumbnailPostfixName column.
        /// </summary>
        public string thumbnailPostfixName { get; set; }

        public bool isBuildModeOnly { get; private set; }


        public ShopCategoryId shopCategoryID { get; private set; }

        /// <summary>
        /// 얻는 경험치
        /// </summary>
        public int gainExp { get; private set; }
        /// <summary>
        /// 레벨
        /// </summary>
        public int level { get; private set; }

        public int townhallLevel { get; private set; }

        /// <summary>
        /// 폭발 이펙트
        /// </summary>
        public string explosionEffect { get; private set; }

        /// <summary>
        /// 골드 가격
        /// </summary>
        public int priceGold { get; private set; }
        /// <summary>
        /// 넥터 가격
        /// </summary>
        public int priceNectar { get; private set; }
        /// <summary>
        /// 보석 가격
        /// </summary>
        public int priceGem { get; private set; }

        /// <summary>
        /// 마지널(별) 가격
        /// </summary>
        public int priceStar { get; private set; }

        /// <summary>
        /// 골드 판매가
        /// </summary>
        public int sellPriceGold { get; private set; }
        /// <summary>
        /// 넥터 판매가
        /// </summary>
        public int sellPriceNectar { get; private set; }
        /// <summary>
        /// 보석 판매가
        /// </summary>
        public int sellPriceGem { get; private set; }

        /// <summary>
        /// 업그레이드 시간(초)
        /// </summary>
        public long upgradeTime { get; private set; }

        public string desc { get; private set; }
        /// <summary>
        /// 썸네일 프리팹을 가져옴. 가져오지 못할 경우 flag를 true로 변경하여 다시 가져오지 않도록 함.
        /// </summary>
        public bool isRequestThumbnail
        {
            get { return _isRequestThumbnail; }
            private set { _isRequestThumbnail = value; }
        }
        /// <summary>
        /// The load path is thumbnailLocalPath + thumbnailLocalName + "_Thumb", with "_" + postfix
        /// inserted before "_Thumb" when a postfix exists. For example, path "P/", name "N" and
        /// postfix "2" give "P/N_2_Thumb". A loaded prefab is cached and returned on later reads
        /// without loading again.
        /// </summary>
        public GameObject thumbnailPrefab
        {
            get
            {
                if (_thumbnailPrefab == null && isRequestThumbnail == false)
                {
                    if (string.IsNullOrEmpty(thumbnailPostfixName))
                    {
                        _thumbnailPrefab = ResourceManager.instance.LoadResource<GameObject>(thumbnailLocalPath + thumbnailLocalName + "_Thumb");
                    }
                    else {
                        _thumbnailPrefab = ResourceManager.instance.LoadResource<GameObject>(thumbnailLocalPath + thumbnailLocalName + "_" + thumbnailPostfixName + "_Thumb");
                    }

                    // Only a failed load sets the flag. A thumbnail that becomes loadable later is
                    // not picked up by this instance.
                    if (_thumbnailPrefab == null)
                    {
                        isRequestThumbnail = true;
                    }
                }
                return _thumbnailPrefab;
            }
        }

        /// <summary>
        /// The stat properties below use the same wrapper pattern, but their setters are public, so
        /// other code can overwrite the parsed values.
        /// </summary>
        SecureInt _hpValue = new SecureInt(false);
        public int hp
        {
            get { return _hpValue.value; }
            set { _hpValue.value = value; }
        }

        SecureInt _pathPenaltyValue = new SecureInt(false);
        public int pathPenalty
        {
            get { return _pathPenaltyValue.value; }
            set { _pathPenaltyValue.value = value; }
        }

        /// <summary>
        /// Unlike the other stat wrappers, this field is public, so callers can reach the wrapper
        /// itself as well as attackDamage.
        /// </summary>
        public SecureInt _attackDamageValue = new SecureInt(false);
        public int attackDamage
        {
            get { return _attackDamageValue.value; }
            set { _attackDamageValue.value = value; }
        }

        SecureInt _attackRangeValue = new SecureInt(false);
        public int attackRange
        {
            get { return _attackRangeValue.value; }
            set { _attackRangeValue.value = value; }
        }

        SecureInt _nearRangeValue = new SecureInt(false);
        public int nearRange
        {
            get { return _nearRangeValue.value; }
            set { _nearRangeValue.value = value; }
        }

        SecureInt _capacity = new SecureInt(false);
        public int capacity
        {
            get { return _capacity.value; }
            set { _capacity.value = value; }
        }

        /// <summary>
        /// 게임 단위 시간당 생산량
        /// </summary>
        public int produce { get; private set; }
        /// <summary>
        /// 실제 단위 시간당 생산량
        /// </summary>
        public int produceHour { get; private set; }
        /// <summary>
        /// Not read from the table; Parse derives it from produce.
        /// </summary>
        public int produceInMs { get; private set; }

        /// <summary>
        /// 이동 속도
        /// </summary>
        public float moveSpeed { get; private set; }

        /// <summary>
        /// 지상 공격 여부
        /// </summary>
        SecureBool _isAttackGround = new SecureBool(false);
        public bool isAttackGround {
            get { return _isAttackGround.value; }
            set { _isAttackGround.value = value; }
        }
        /// <summary>
        /// 공중 공격 여부
        /// </summary>
        SecureBool _isAttackAir = new SecureBool(false);
        public bool isAttackAir {
            get { return _isAttackAir.value; }
            set { _isAttackAir.value = value; }
        }
        /// <summary>
        /// 공격 딜레이 시간, 초단위
        /// </summary>
        SecureFloat _attackInterval = new SecureFloat(false);
        public float attackInterval {
            get { return _attackInterval.value; }
            private set { _attackInterval.value = value; }
        }

        /// <summary>
        /// 스플래시 효과 범위
        /// </summary>
        public float splashRange { get; private set; }

        /// <summary>
        /// 발사체 이름
        /// </summary>
        public string shotName { get; private set; }
        /// <summary>
        /// 발사체 발싸 FX 이름
        /// </summary>
        public string shotFireJEffectName { get; private set; }

        public string bgSelectAudio { get; private set; }

        /// <summary>
        /// 발사체 경로
        /// </summary>
        public string shotPrefabFullPath { get; private set; }

        /// <summary>
        /// 상점 코드
        /// </summary>
        public int shopCode { get; private set; }

        /// <summary>
        /// Raw text from the guildBuffId column; guildBufftable resolves it.
        /// </summary>
        public string guildBuffTableId { get; private set; }
        /// <summary>
        /// It calls GuildTable.instance only when nothing is cached and the id is non-empty. While
        /// that lookup returns null, every read repeats it.
        /// </summary>
        public GuildBuffTable guildBufftable
        {
            get
            {
                if (_guildBuffTable == null && string.IsNullOrEmpty(guildBuffTableId) == false)
                {
                    _guildBuffTable = GuildTable.instance.GetBuffTableFromId(guildBuffTableId);
                }
                return _guildBuffTable;
            }
        }

        public BgProductTable()
        {

        }

        /// <summary>
        /// The id and resourceId cells are converted without an empty check, so a non-blank row
        /// whose id or resourceId Convert.ToInt32 cannot parse throws. Two rows with the same id
        /// also throw. Row 0 is never read as data because the loop starts at 1.
        /// </summary>
        public static Dictionary<int, BgProductTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            var bgProducts = new Dictionary<int, BgProductTable>(table.rowCount);

            int idKeyIndex = table.GetKeyIndex("id");
            int resourceIdKeyIndex = table.GetKeyIndex("resourceId");
            int thumbnailPostfixNameKeyIndex = table.GetKeyIndex("thumbnailPostfixName");
            int nameKeyIndex = table.GetKeyIndex("name");
            int isBuildModeOnlyKeyIndex = table.GetKeyIndex("isBuildModeOnly");
            int bgTypeKeyIndex = table.GetKeyIndex("bgType");
            int priceGoldKeyIndex = table.GetKeyIndex("priceGold");
            int priceNectarKeyIndex = table.GetKeyIndex("priceNectar");
            int priceGemKeyIndex = table.GetKeyIndex("priceGem");
            int priceStarKeyIndex = table.GetKeyIndex("priceStar");
            int sellPriceGoldKeyIndex = table.GetKeyIndex("sellPriceGold");
            int sellPriceNectarKeyIndex = table.GetKeyIndex("sellPriceNectar");
            int sellPriceGemKeyIndex = table.GetKeyIndex("sellPriceGem");
            int gainExpKeyIndex = table.GetKeyIndex("gainExp");
            int levelKeyIndex = table.GetKeyIndex("level");
            int townhallLevelKeyIndex = table.GetKeyIndex("townhallLevel");
            int upgradeTimeMinKeyIndex = table.GetKeyIndex("upgradeTimeMin");
            int upgradeTimeSecKeyIndex = table.GetKeyIndex("upgradeTimeSec");
            int descKeyIndex = table.GetKeyIndex("desc");
            int moveSpeedKeyIndex = table.GetKeyIndex("moveSpeed");
            int hpKeyIndex = table.GetKeyIndex("hp");
            int pathPenaltyKeyIndex = table.GetKeyIndex("pathPenalty");
            int attackDamageKeyIndex = table.GetKeyIndex("attackDamage");
            int attackRangeKeyIndex = table.GetKeyIndex("attackRange");
            int nearRangeKeyIndex = table.GetKeyIndex("nearRange");
            int capacityKeyIndex = table.GetKeyIndex("capacity");
            int produceKeyIndex = table.GetKeyIndex("produce");
            int produceHourKeyIndex = table.GetKeyIndex("produceHour");
            int isAttackGroundKeyIndex = table.GetKeyIndex("isAttackGround");
            int isAttackAirKeyIndex = table.GetKeyIndex("isAttackAir");
            int attackIntervalKeyIndex = table.GetKeyIndex("attackInterval");
            int splashRangeKeyIndex = table.GetKeyIndex("splashRange");
            int shotNameKeyIndex = table.GetKeyIndex("shotName");
            // This local holds the shotFireJEffectName column and feeds the shotFireJEffectName
            // property; shotPrefabFullPath is built from shotName further down.
            int shotPrefabFullPathKeyIndex = table.GetKeyIndex("shotFireJEffectName");
            int bgSelectAudioKeyIndex = table.GetKeyIndex("bgSelectAudio");
            int shopCodeKeyIndex = table.GetKeyIndex("shopCode");
            int explosionEffectKeyIndex = table.GetKeyIndex("explosionEffect");
            // The column header is guildBuffId, while the property is guildBuffTableId.
            int guildBuffTableIdKeyIndex = table.GetKeyIndex("guildBuffId");


            for (int i = 1; i < table.Rows.Count; ++i)
            {
                BgProductTable value = new BgProductTable();
                // A row with an empty first cell is skipped, and the instance created for it is
                // dropped.
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                value.id = Convert.ToInt32(table.GetValue(i, idKeyIndex));
                value.resourceId = Convert.ToInt32(table.GetValue(i, resourceIdKeyIndex));
                value.thumbnailPostfixName = table.GetValue(i, thumbnailPostfixNameKeyIndex);
                // Every parsed product gets CHAR_UPPER; no column supplies the category.
                value.shopCategoryID = ShopCategoryId.CHAR_UPPER;
                // The name cell is a localization key, and the stored name is the text the
                // localization table returns for it. desc is handled the same way below.
                value.name = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, nameKeyIndex));

                // The local isBuildModeOnly first holds this cell, then is reused as a scratch
                // holder for each later cell.
                string isBuildModeOnly = table.GetValue(i, isBuildModeOnlyKeyIndex);
                // Only "T" or "t" gives true; any other text, such as "TRUE" or "1", and an empty
                // cell give false.
                value.isBuildModeOnly = !string.IsNullOrEmpty(isBuildModeOnly) ? isBuildModeOnly.ToUpper().Equals("T") : false;

                // Checking IsDefined first keeps Enum.Parse from throwing: a name that matches no
                // member after upper-casing, or an empty one, becomes BgType.NONE. IsDefined
                // compares names case-sensitively, so only members with all-upper-case names can
                // match.
                if (!Enum.IsDefined(typeof(BgType), table.GetValue(i, bgTypeKeyIndex).ToUpper()))
                {
                    value.bgType = BgType.NONE;
                }
                else {
                    value.bgType = (BgType)Enum.Parse(typeof(BgType), table.GetValue(i, bgTypeKeyIndex).ToUpper());
                }

                isBuildModeOnly = table.GetValue(i, priceGoldKeyIndex);
                // An empty numeric cell defaults to 0. A non-empty cell must parse as an int, or
                // Convert throws FormatException. The same pattern repeats for every integer value
                // below.
                value.priceGold = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, priceNectarKeyIndex);
                value.priceNectar = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, priceGemKeyIndex);
                value.priceGem = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, priceStarKeyIndex);
                value.priceStar = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, sellPriceGoldKeyIndex);
                value.sellPriceGold = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, sellPriceNectarKeyIndex);
                value.sellPriceNectar = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, sellPriceGemKeyIndex);
                value.sellPriceGem = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, gainExpKeyIndex);
                value.gainExp = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, levelKeyIndex);
                value.level = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, townhallLevelKeyIndex);
                value.townhallLevel = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, upgradeTimeMinKeyIndex);
                // upgradeTime ends up in milliseconds: minutes × 60000 plus seconds × 1000. For
                // example, 2 minutes and 30 seconds give 120000 + 30000 = 150000. The
                // multiplication is done in int before widening to long, so minute values above
                // 35791 go past the int range.
                value.upgradeTime = !string.IsNullOrEmpty(isBuildModeOnly) ? (Convert.ToInt32(isBuildModeOnly) * 60 * 1000) : 0;

                isBuildModeOnly = table.GetValue(i, upgradeTimeSecKeyIndex);
                value.upgradeTime += !string.IsNullOrEmpty(isBuildModeOnly) ? (Convert.ToInt32(isBuildModeOnly) * 1000) : 0;

                isBuildModeOnly = table.GetValue(i, descKeyIndex);
                value.desc = LocalizationSystem.LocalizationTable.instance.GetString(isBuildModeOnly);

                isBuildModeOnly = table.GetValue(i, moveSpeedKeyIndex);
                // Float cells are parsed with the invariant culture, so the decimal separator is
                // always '.' whatever the device locale.
                value.moveSpeed = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToSingle(isBuildModeOnly, System.Globalization.CultureInfo.InvariantCulture) : 0;

                isBuildModeOnly = table.GetValue(i, hpKeyIndex);
                value.hp = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, pathPenaltyKeyIndex);
                value.pathPenalty = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, attackDamageKeyIndex);
                value.attackDamage = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, attackRangeKeyIndex);
                value.attackRange = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, nearRangeKeyIndex);
                value.nearRange = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, capacityKeyIndex);
                value.capacity = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, produceKeyIndex);
                value.produce = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;
                // Computed right after produce is read, for example produce 5 gives 300000.
                // Produce values above 35791 push the int result past int.MaxValue.
                value.produceInMs = value.produce * 60 * 1000;

                isBuildModeOnly = table.GetValue(i, produceHourKeyIndex);
                value.produceHour = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                isBuildModeOnly = table.GetValue(i, isAttackGroundKeyIndex);
                // Any integer above 0 means true; 0 or a negative number means false, and
                // non-numeric text throws. isAttackAir uses the same rule.
                value.isAttackGround = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) > 0: false;

                isBuildModeOnly = table.GetValue(i, isAttackAirKeyIndex);
                value.isAttackAir = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) > 0 : false;

                isBuildModeOnly = table.GetValue(i, attackIntervalKeyIndex);
                value.attackInterval = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToSingle(isBuildModeOnly, System.Globalization.CultureInfo.InvariantCulture) : 0;

                isBuildModeOnly = table.GetValue(i, splashRangeKeyIndex);
                value.splashRange = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToSingle(isBuildModeOnly, System.Globalization.CultureInfo.InvariantCulture) : 0;

                value.shotName = table.GetValue(i, shotNameKeyIndex);
                // The projectile prefab path comes from the first two underscore-separated parts
                // of the shot name: "a_b_c" gives "a/b/a_b_c/a_b_c_Prefab". The name needs at
                // least one underscore, or arrName[1] throws IndexOutOfRangeException. With no
                // shot name the path stays null.
                if (!string.IsNullOrEmpty(value.shotName))
                {
                    string[] arrName = value.shotName.Split(new char[] { '_' }, int.MaxValue);
                    value.shotPrefabFullPath = arrName[0] + '/' + arrName[1] + '/' + value.shotName + '/' + value.shotName + "_Prefab";
                }

                value.shotFireJEffectName = table.GetValue(i, shotPrefabFullPathKeyIndex);
                value.bgSelectAudio = table.GetValue(i, bgSelectAudioKeyIndex);

                isBuildModeOnly = table.GetValue(i, shopCodeKeyIndex);
                value.shopCode = !string.IsNullOrEmpty(isBuildModeOnly) ? Convert.ToInt32(isBuildModeOnly) : 0;

                // Both are kept as raw cell text; guildBufftable treats an empty id as no buff and
                // skips the lookup.
                value.explosionEffect = table.GetValue(i, explosionEffectKeyIndex);
                value.guildBuffTableId = table.GetValue(i, guildBuffTableIdKeyIndex);

                // Keyed by id; a duplicate id throws ArgumentException from Add.
                bgProducts.Add(value.id, value);
            }

            return bgProducts;
        }
    }
}
