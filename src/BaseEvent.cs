/*
 * Turns a dictionary describing a promotion into a typed event object. Create upper-cases category
 * and subCategory, joins them with an underscore, parses the result into EventType and calls the
 * factory stored for that slot in a static delegate table. The table is filled by Init on the
 * first Create call. Each subclass factory constructs its object and calls the virtual Init(dic):
 * the base part reads the shared fields and the optional placement block, and then the subclass
 * reads its own keys. Input that cannot be matched to a registered type yields null instead of an
 * event.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public abstract class BaseEvent 
{
    /// <summary>
    /// Member names must equal CATEGORY_SUBCATEGORY in upper case, because Create and Init parse
    /// them from that string. Values count up from 0 in declaration order. Length must stay last,
    /// since it sizes the delegate table and a member placed after it would index past the array.
    /// </summary>
    public enum EventType
    {
        NONE = 0,

        MONTHLYCARD_MONTHLYCARDFIRST,
        MONTHLYCARD_MONTHLYCARDREPURCHASE,
        SPECIALSHOP_HEROCARD,
        LIMITEDCOUNT_HERO,
        BONUS_TREASURE,
        BONUS_ATTACK,
        BONUS_HEROENCHANTBONUS,
        DISCOUNT_SHOP,
        DISCOUNT_BGUPGRADE,
        DISCOUNT_TROOPUPGRADE,
        DISCOUNT_BGINSTANTCOMPLETE,
        DISCOUNT_TROOPINSTANTCOMPLETE,
        DISCOUNT_HEROSUMMON,
        DISCOUNT_INSTANTATTACK,
        DISCOUNT_CLOUDALTARNECTAR,
        DISCOUNT_MISSIONGEM,
        DISCOUNT_HEROEQUIPDISCOUNT,
        PROBABILITY_SUMMON,
        HERO_HEROENCHANT,
        SPECIALOFFER_BUNDLECASH,
        SPECIALOFFER_BUNDLEGEM,
        FIRSTBONUS_TREASURE,
        IMAGE_IMAGE,
        MISSION_DEFENSE,

        Length
    }

    /// <summary>
    /// Targeting conditions parsed from the optional placement block. Every max bound starts at
    /// int.MaxValue and every min bound at 0, so a bound the block leaves out does not narrow the
    /// range. The lists start empty.
    /// </summary>
    public class SpecialOfferPlacement
    {
        public int loading { get; set; }
        public int battleWin { get; set; }
        public int battleLose { get; set; }
        public int defenceLose { get; set; }
        public int specialDefense { get; set; }
        public List<Player.Bg.BgType> startUpgrade = new List<Player.Bg.BgType>();
        int _maxHeroGrade = int.MaxValue;
        public int maxHeroGrade { 
            get { 
                return _maxHeroGrade; 
            } 
            set {
                _maxHeroGrade = value;
            }
        }
        public List<int> levels = new List<int>();
        int _maxLevel = int.MaxValue;
        public int minLevel { get; set; }
        public int maxLevel { 
            get { return _maxLevel; } 
            set { _maxLevel = value; } 
        }
        public int minGem { get; set; }
        int _maxGem = int.MaxValue;
        public int maxGem { 
            get { return _maxGem; } 
            set { _maxGem = value;} 
        }
        public int minTrophy { get; set; }
        int _maxTrophy = int.MaxValue;
        public int maxTrophy { 
            get { return _maxTrophy; } 
            set { _maxTrophy = value; } 
        }
        public int minTownhall { get; set; }
        int _maxTownhallLevel = int.MaxValue;
        public int maxTownhall { 
            get { return _maxTownhallLevel; } 
            set { _maxTownhallLevel = value; } 
        }
        public List<int> townhallLevels = new List<int>();
    }

    /// <summary>
    /// Init replaces this whole object when the dictionary has a placement key; otherwise this
    /// default with open bounds is kept.
    /// </summary>
    public SpecialOfferPlacement placement = new SpecialOfferPlacement();
    /// <summary>
    /// Init parses this from the same joined string that Create uses, so it names the slot whose
    /// factory built the object.
    /// </summary>
    public EventType eventType { get; protected set; }
    public string id { get; protected set; }
    public string category { get; protected set; }      // event category
    public string subCategory { get; protected set; }   // event sub category
    public long startTime { get; private set; }
    public long endTime { get; private set; }
    public string img { get; private set; }             // 목록에 표시할 이미지
    public bool inbox { get; private set; }
    public bool shop { get; set; }
	public string link { get; private set; }            // 목록에 표시할 배너에 연결할 링크
    public string iosLink { get; private set; }         // ios에서 표시할 배너에 연결할 링크
    public int order { get; private set; }              // 이벤트 순서
    /// <summary>
    /// Init stores it lower-cased, and it stays null when the key is absent.
    /// </summary>
    public string type { get; private set; }

    /// <summary>
    /// Signature shared by every subclass's static CreateEvent.
    /// </summary>
    private delegate BaseEvent EventDelegate(Dictionary<string, object> dic);
    /// <summary>
    /// Indexed by (int)EventType. A slot left null, such as NONE or SPECIALSHOP_HEROCARD, makes
    /// Create return null.
    /// </summary>
    private static EventDelegate[] _eventDelegates = new EventDelegate[(int)EventType.Length];
    protected BaseEvent() { }

    /// <summary>
    /// Set after the first table fill so that Init runs only once across Create calls.
    /// </summary>
    static bool _inited = false;

    /// <summary>
    /// Binds each supported event type to its subclass factory; a type without a line here keeps a
    /// null slot.
    /// </summary>
    public static void Init()
    {   
        _eventDelegates[(int)EventType.MONTHLYCARD_MONTHLYCARDREPURCHASE] = MonthlyCardRepurchase.CreateEvent;
        _eventDelegates[(int)EventType.MONTHLYCARD_MONTHLYCARDFIRST] = MonthlyCardFirst.CreateEvent;
        _eventDelegates[(int)EventType.LIMITEDCOUNT_HERO] = LimitedCountHero.CreateEvent;
        _eventDelegates[(int)EventType.BONUS_TREASURE] = BonusTreasure.CreateEvent;
        _eventDelegates[(int)EventType.BONUS_ATTACK] = BonusAttack.CreateEvent;
        _eventDelegates[(int)EventType.BONUS_HEROENCHANTBONUS] = BonusHeroEnchant.CreateEvent;

        _eventDelegates[(int)EventType.DISCOUNT_SHOP] = DiscountShop.CreateEvent;
        _eventDelegates[(int)EventType.DISCOUNT_BGUPGRADE] = DiscountBgUpgrade.CreateEvent;
        _eventDelegates[(int)EventType.DISCOUNT_TROOPUPGRADE] = DiscountTroopUpgrade.CreateEvent;
        _eventDelegates[(int)EventType.DISCOUNT_BGINSTANTCOMPLETE] = DiscountBgInstantComplete.CreateEvent;
        _eventDelegates[(int)EventType.DISCOUNT_TROOPINSTANTCOMPLETE] = DiscountTroopInstantComplete.CreateEvent;
        _eventDelegates[(int)EventType.DISCOUNT_HEROSUMMON] = DiscountHeroSummon.CreateEvent;
        _eventDelegates[(int)EventType.DISCOUNT_INSTANTATTACK] = DiscountInstantAttack.CreateEvent;
        _eventDelegates[(int)EventType.DISCOUNT_CLOUDALTARNECTAR] = DiscountCloudAltarNectar.CreateEvent;
        _eventDelegates[(int)EventType.DISCOUNT_MISSIONGEM] = DiscountMissionGem.CreateEvent;

        _eventDelegates[(int)EventType.DISCOUNT_HEROEQUIPDISCOUNT] = DiscountHeroEquipment.CreateEvent;

        _eventDelegates[(int)EventType.PROBABILITY_SUMMON] = ProbabilitySummon.CreateEvent;

        _eventDelegates[(int)EventType.HERO_HEROENCHANT] = HeroEnchant.CreateEvent;

        _eventDelegates[(int)EventType.SPECIALOFFER_BUNDLECASH] = SpecialOfferBundleCash.CreateEvent;
        _eventDelegates[(int)EventType.SPECIALOFFER_BUNDLEGEM] = SpecialOfferBundleGem.CreateEvent;
        _eventDelegates[(int)EventType.FIRSTBONUS_TREASURE] = FirstBonusTreasure.CreateEvent;

        _eventDelegates[(int)EventType.IMAGE_IMAGE] = ImageImage.CreateEvent;

        _eventDelegates[(int)EventType.MISSION_DEFENSE] = MissionDefense.CreateEvent;
    }
    /// <summary>
    /// Example: category "discount" and subCategory "shop" give "DISCOUNT_SHOP", whose slot holds
    /// DiscountShop.CreateEvent. Create returns null when dic is null, when either key is missing,
    /// when the joined name is not an EventType member or when the slot has no factory. Exceptions
    /// thrown inside a factory are not caught here.
    /// </summary>
    public static BaseEvent Create(Dictionary<string, object> dic)
    {
        // The table is filled lazily, so callers need no separate setup call before the first
        // Create.
        if (_inited == false)
        {
            Init();
            _inited = true;
        }

        if (dic == null || !dic.ContainsKey("category") || !dic.ContainsKey("subCategory"))
            return null;

        EventType type = EventType.NONE;
        // Enum.Parse throws on an unknown name, and the catch turns that into a null result.
        try {
            type = (BaseEvent.EventType)Enum.Parse(typeof(BaseEvent.EventType), dic.GetString("category").ToUpperInvariant() + "_" + dic.GetString("subCategory").ToUpperInvariant());
        }
        catch(Exception) {
            return null;
        }

        if (_eventDelegates[(int)type] == null)
            return null;

        BaseEvent e = _eventDelegates[(int)type](dic);
        return e;
    }

    /// <summary>
    /// Each subclass Init calls this before it reads its own keys. id, category, subCategory,
    /// startTime and endTime are always read. The other fields change only when their key is
    /// present, so a missing key keeps the current value.
    /// </summary>
    public virtual void Init(Dictionary<string, object> dic)
    {
        id = dic.GetString("_id");
        category = dic.GetString("category");
        subCategory = dic.GetString("subCategory");
        string str = category.ToUpperInvariant() + "_" + subCategory.ToUpperInvariant();
        eventType = (BaseEvent.EventType)Enum.Parse(typeof(BaseEvent.EventType), str);
        startTime = dic.GetLong("startTime");
        endTime = dic.GetLong("endTime");
        if(dic.ContainsKey("img"))
            img = dic.GetString("img");
        if(dic.ContainsKey("link"))
            link = dic.GetString("link");
        if (dic.ContainsKey("ios_link"))
            iosLink = dic.GetString("ios_link");
        if (dic.ContainsKey("order"))
            order = dic.GetInt("order");
        if (dic.ContainsKey("inbox"))
            inbox = dic.GetBool("inbox");
        if (dic.ContainsKey("shop"))
            shop = dic.GetBool("shop");

        // A fresh SpecialOfferPlacement is filled and then swapped in, so keys missing from the
        // block fall back to the open defaults instead of to earlier values.
        if (dic.ContainsKey("placement"))
        {
            Dictionary<string, object> p = dic.GetObject("placement") as Dictionary<string, object>;
            SpecialOfferPlacement sf = new SpecialOfferPlacement();
            // Keys are matched by exact name, and unrecognised keys are ignored. Numbers go
            // through Convert.ToInt32, so any value that converts to an int is accepted.
            foreach (KeyValuePair<string, object> k_v in p)
            {
                if (k_v.Key == "loading")
                    sf.loading = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "battleWin")
                    sf.battleWin = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "battleLose")
                    sf.battleLose = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "defenceLose")
                    sf.defenceLose = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "specialDefense")
                    sf.specialDefense = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "startUpgrade")
                {
                    // Each listed name is upper-cased and parsed into BgType. A name that does not
                    // parse is skipped instead of failing the whole event.
                    sf.startUpgrade = new List<Player.Bg.BgType>();
                    List<object> list = k_v.Value as List<object>;
                    for (int i=0; i<list.Count; i++)
                    {
                        Player.Bg.BgType bg = Player.Bg.BgType.NONE;
                        try {
                            bg = (Player.Bg.BgType)Enum.Parse(typeof(Player.Bg.BgType), list.ElementAt(i).ToString().ToUpper());
                        }
                        catch(Exception) {
                            continue;
                        }
                        sf.startUpgrade.Add(bg);
                    }
                }
                if (k_v.Key == "maxHeroGrade")
                    sf.maxHeroGrade = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "levels")
                {
                    // Rebuilt from the input list, which replaces the empty default.
                    sf.levels = new List<int>();
                    List<object> list = k_v.Value as List<object>;
                    for (int i=0; i<list.Count; i++)
                    {
                        sf.levels.Add(Convert.ToInt32(list.ElementAt(i)));
                    }
                }
                if (k_v.Key == "minLevel")
                    sf.minLevel = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "maxLevel")
                    sf.maxLevel = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "minGem")
                    sf.minGem = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "maxGem")
                    sf.maxGem = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "minTrophy")
                    sf.minTrophy = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "maxTrophy")
                    sf.maxTrophy = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "minTownhall")
                    sf.minTownhall = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "maxTownhall")
                    sf.maxTownhall = Convert.ToInt32(k_v.Value);
                if (k_v.Key == "townhallLevels")
                {
                    sf.townhallLevels = new List<int>();
                    List<object> list = k_v.Value as List<object>;
                    for (int i=0; i<list.Count; i++)
                    {
                        sf.townhallLevels.Add(Convert.ToInt32(list.ElementAt(i)));
                    }
                }
            }

            placement = sf;
        }

        if (dic.ContainsKey("type"))
            type = dic.GetString("type").ToLower();
    }
}
