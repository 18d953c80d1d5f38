/*
 * Turns a server event record, given as a string-keyed dictionary, into a typed event object.
 * Create joins the upper-cased category and subCategory into an EventType name and calls the
 * factory registered for that name in a static table. The factory builds the subclass and calls
 * its Init override, which first runs the base Init to read the shared fields and the placement
 * targeting rules, then reads its own keys such as rate or products. The factory table is filled
 * lazily on the first Create call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.Controller;
using Bg = Player.Bg;

namespace RenriVo.Base.Event
{
	/// <summary>
	/// Each subclass supplies a static CreateEvent matching EventDelegate and is registered in the
	/// static Init, so adding an event kind touches both places.
	/// </summary>
	public abstract class BaseEvent
	{
		#region Enums

		/// <summary>
		/// Each name has the form CATEGORY_SUBCATEGORY in upper case, the same string Create builds
		/// from a record. Length only counts the values and sizes the factory table, so new values
		/// belong before it.
		/// </summary>
		[Beebyte.Obfuscator.SkipAttribute]
		public enum EventType
		{
			NONE = 0,
			LIMITEDCOUNT_EVENTSHOP,
			MONTHLYCARD_MONTHLYCARDFIRST,
			MONTHLYCARD_MONTHLYCARDREPURCHASE,
			LIMITEDCOUNT_HERO,
			BONUS_TREASURE,
			BONUS_ATTACK,
			BONUS_HEROENCHANTBONUS,
			BONUS_EMBLEMCHARGEBONUS,
			BONUS_NEWUSERLEVELUP,
			DISCOUNT_SHOP,
			DISCOUNT_BGUPGRADE,
			DISCOUNT_TROOPUPGRADE,
			DISCOUNT_MULTISEARCHUPGRADE,
			DISCOUNT_BGINSTANTCOMPLETE,
			DISCOUNT_TROOPINSTANTCOMPLETE,
			DISCOUNT_HEROSUMMON,
			DISCOUNT_WINGSUMMONPRICE,
			DISCOUNT_ITEMSTATCHANGE,
			DISCOUNT_INSTANTATTACK,
			DISCOUNT_CLOUDALTARNECTAR,
			DISCOUNT_MISSIONGEM,
			DISCOUNT_HEROEQUIPDISCOUNT,
			DISCOUNT_WINNINGSTREAKRETRY,
			PROBABILITY_SUMMON,
			PROBABILITY_WINGSUMMON,
			HERO_HEROENCHANT,
			SPECIALOFFER_BUNDLECASH,
			SPECIALOFFER_BUNDLEGEM,
			FIRSTBONUS_TREASURE,
			IMAGE_IMAGE,
			MISSION_DEFENSE,
			ONETIMEOFFER_STEPPINGSTONE,
			ONETIMEOFFER_STARTERPACK,
			ONETIMEOFFER_HEROPACK,
			TERMOFFER_MONTHLYCARD,

			Length
		}

		[Beebyte.Obfuscator.SkipAttribute]
		public enum EventShopProductType
		{
			NONE,
			BOOSTINGCOUPON,	// 가산점 교환권
			HEROGIFT,		// 영웅 제작의 증표
			EXPSTONE,		// 경험치석
			REVIVEITEM,		// 회생의 부적
			HEROLIMIT,		// 초월의 증표
			HEROWEAPON,		// 무기 상자
			HEROARMOR,		// 갑옷 상자
			TRAPREFILL,		// 함정 교체 티켓
			GEM,			// 젬(보석)
			EMBLEM,			// 엠블럼
			WINGVOUCHER,    // 날개 상자

			Length
		}

		#endregion
		/// <summary>
		/// A factory takes the raw record and returns a subclass instance whose Init has already
		/// run.
		/// </summary>
		private delegate BaseEvent EventDelegate(Dictionary<string, object> dic);

		/// <summary>
		/// Indexed by (int)EventType, with one slot per value below Length. The NONE slot is never
		/// filled.
		/// </summary>
		private static EventDelegate[] _eventDelegates = new EventDelegate[(int)EventType.Length];

		public string id
		{
			get;
			protected set;
		}

		public EventType eventType
		{
			get;
			protected set;
		}

		public string category
		{
			get;
			protected set;
		}

		public string subCategory
		{
			get;
			protected set;
		}

		public long startTime
		{
			get;
			private set;
		}

		public long endTime
		{
			get;
			private set;
		}

		public string img
		{
			get;
			private set;
		}

		public bool inbox
		{
			get;
			private set;
		}

		/// <summary>
		/// This is the only shared property with a public setter, so other code can change it after
		/// Init.
		/// </summary>
		public bool shop
		{
			get;
			set;
		}

		public string link
		{
			get;
			private set;
		}

		public string iosLink
		{
			get;
			private set;
		}

		/// <summary>
		/// Stays 0 when the record has no order key; the same default-on-absence holds for img,
		/// link, iosLink, inbox and shop.
		/// </summary>
		public int order
		{
			get;
			private set;
		}

		/// <summary>
		/// Holds a lower-cased copy of the record's type key, and stays null when that key is
		/// absent.
		/// </summary>
		public string type
		{
			get;
			private set;
		}

		/// <summary>
		/// Replaced wholesale when the record has a placement key. Otherwise this default instance
		/// keeps its open bounds: minimums of 0 and maximums of Int32.MaxValue.
		/// </summary>
		public SpecialOfferPlacement placement = new SpecialOfferPlacement ();


		#region public 정적 메소드
		/// <summary>
		/// Guards the lazy table fill in Create. Init has no guard of its own, and running it again
		/// only rewrites the same delegates.
		/// </summary>
		private static bool _inited = false;
		/// <summary>
		/// Registers one factory per EventType, covering every value between NONE and Length. A new
		/// value needs its own line here before Create can build it.
		/// </summary>
		public static void Init()
		{
			_eventDelegates [(int)EventType.MONTHLYCARD_MONTHLYCARDREPURCHASE] = MonthlyCardRepurchase.CreateEvent;
			_eventDelegates [(int)EventType.MONTHLYCARD_MONTHLYCARDFIRST] = MonthlyCardFirst.CreateEvent;
			_eventDelegates [(int)EventType.LIMITEDCOUNT_HERO] = LimitedCountHero.CreateEvent;
			_eventDelegates [(int)EventType.LIMITEDCOUNT_EVENTSHOP] = LimitedCountEventShop.CreateEvent;
			_eventDelegates [(int)EventType.BONUS_TREASURE] = BonusTreasure.CreateEvent;
			_eventDelegates [(int)EventType.BONUS_ATTACK] = BonusAttack.CreateEvent;
			_eventDelegates [(int)EventType.BONUS_HEROENCHANTBONUS] = BonusHeroEnchant.CreateEvent;
			_eventDelegates [(int)EventType.BONUS_NEWUSERLEVELUP] = NewUserLevelUpEvent.CreateEvent;
			_eventDelegates [(int)EventType.BONUS_EMBLEMCHARGEBONUS] = BonusEmblemChargeBonus.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_SHOP] = DiscountShop.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_BGUPGRADE] = DiscountBgUpgrade.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_TROOPUPGRADE] = DiscountTroopUpgrade.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_MULTISEARCHUPGRADE] = DiscountMultiSearchUpgrade.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_BGINSTANTCOMPLETE] = DiscountBgInstantComplete.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_TROOPINSTANTCOMPLETE] = DiscountTroopInstantComplete.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_HEROSUMMON] = DiscountHeroSummon.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_WINGSUMMONPRICE] = DiscountWingSummon.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_ITEMSTATCHANGE] = DiscountWingChangeAbility.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_INSTANTATTACK] = DiscountInstantAttack.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_CLOUDALTARNECTAR] = DiscountCloudAltarNectar.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_MISSIONGEM] = DiscountMissionGem.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_HEROEQUIPDISCOUNT] = DiscountHeroEquipment.CreateEvent;
			_eventDelegates [(int)EventType.DISCOUNT_WINNINGSTREAKRETRY] = DiscountWinningStreakRetry.CreateEvent;
			_eventDelegates [(int)EventType.PROBABILITY_SUMMON] = ProbabilitySummon.CreateEvent;
			_eventDelegates [(int)EventType.PROBABILITY_WINGSUMMON] = ProbabilitySummonWing.CreateEvent;
			_eventDelegates [(int)EventType.HERO_HEROENCHANT] = HeroEnchant.CreateEvent;
			_eventDelegates [(int)EventType.SPECIALOFFER_BUNDLECASH] = SpecialOfferBundleCash.CreateEvent;
			_eventDelegates [(int)EventType.SPECIALOFFER_BUNDLEGEM] = SpecialOfferBundleGem.CreateEvent;
			_eventDelegates [(int)EventType.FIRSTBONUS_TREASURE] = FirstBonusTreasure.CreateEvent;
			_eventDelegates [(int)EventType.IMAGE_IMAGE] = ImageImage.CreateEvent;
			_eventDelegates [(int)EventType.MISSION_DEFENSE] = MissionDefense.CreateEvent;
			_eventDelegates [(int)EventType.ONETIMEOFFER_STEPPINGSTONE] = OneTimeOfferSteppingStone.CreateEvent;
			_eventDelegates [(int)EventType.ONETIMEOFFER_STARTERPACK] = OneTimeOfferStarterPack.CreateEvent;
			_eventDelegates [(int)EventType.ONETIMEOFFER_HEROPACK] = OneTimeOfferHeroPack.CreateEvent;
			_eventDelegates [(int)EventType.TERMOFFER_MONTHLYCARD] = TermOfferMonthlyPack.CreateEvent;
		}

		/// <summary>
		/// Returns null for a null record, for one missing category or subCategory, or for a pair
		/// that does not name an EventType. For example, category "discount" with subCategory
		/// "shop" becomes DISCOUNT_SHOP, whose slot holds DiscountShop.CreateEvent.
		/// </summary>
		public static BaseEvent Create(Dictionary<string, object> dic)
		{
			if (!_inited) {
				Init ();
				_inited = true;
			}

			if (null == dic || !dic.ContainsKey("category") || !dic.ContainsKey("subCategory"))
				return null;

			EventType type = EventType.NONE;

			try {
				// Upper-casing with the invariant culture lets lower-case server names match,
				// because this Enum.Parse overload is case-sensitive.
				type = (EventType)Enum.Parse (typeof(EventType), (dic.GetString("category").ToUpperInvariant () + "_" + dic.GetString ("subCategory").ToUpperInvariant ()));
			}
			catch (Exception) {
				return null;
			}

			// Exceptions thrown inside a subclass factory, such as an unparsable products entry,
			// propagate to the caller instead of becoming null.
			BaseEvent baseEvent = _eventDelegates [(int)type] (dic);

			return baseEvent;
		}
		#endregion

		#region public 메소드

		/// <summary>
		/// Reads the fields every event shares, and subclass overrides call it before reading their
		/// own keys. eventType is parsed again from the same keys, so a record that reaches here
		/// without passing through Create must still name a valid EventType, or Enum.Parse throws.
		/// </summary>
		public virtual void Init(Dictionary<string, object> dic)
		{			
			id = dic.GetString ("_id");
			category = dic.GetString("category");
			subCategory = dic.GetString("subCategory");
			string catSub = category.ToUpperInvariant () + "_" + subCategory.ToUpperInvariant ();
			eventType = (EventType)Enum.Parse (typeof(EventType), catSub);
			startTime = dic.GetLong("startTime");
			endTime = dic.GetLong("endTime");

			if (dic.ContainsKey ("img")) {
				img = dic.GetString ("img");
			}

			if (dic.ContainsKey ("link")) {
				link = dic.GetString ("link");
			}

			if (dic.ContainsKey ("ios_link")) {
				iosLink = dic.GetString ("ios_link");
			}

			if (dic.ContainsKey ("order")) {
				order = dic.GetInt ("order");
			}

			if (dic.ContainsKey ("inbox")) {
				inbox = dic.GetBool ("inbox");
			}

			if (dic.ContainsKey ("shop")) {
				shop = dic.GetBool ("shop");
			}

			// Builds a fresh SpecialOfferPlacement in which each recognised key overwrites one
			// field. Unknown keys are ignored, and fields whose keys are absent keep the new
			// instance's defaults.
			if (dic.ContainsKey ("placement")) {
				Dictionary<string, object> placementInfo = dic.GetObject ("placement") as Dictionary<string, object>;
				SpecialOfferPlacement p = new SpecialOfferPlacement ();
				// Placement keys are compared exactly, so their case matters, unlike the
				// upper-cased category lookup.
				foreach (var item in placementInfo) {
					if (item.Key == "loading") {
						p.loading = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "battleWin") {
						p.battleWin = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "battleLose") {
						p.battleLose = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "defenceLose") {
						p.defenceLose = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "specialDefense") {
						p.specialDefense = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "startUpgrade") {
						// Names that are not BgType values are dropped by the continue instead of
						// failing the record. A list with one bad name keeps the others in their
						// original order.
						p.startUpgrade = new List<Bg.BgType> ();
						List<object> bgInfo = item.Value as List<object>;

						for (int idx = 0; idx < bgInfo.Count; ++idx) {
							Bg.BgType bgType = Bg.BgType.NONE;

							try {
								bgType = (Bg.BgType)Enum.Parse (typeof(Bg.BgType), bgInfo.ElementAt (idx).ToString ().ToUpperInvariant ());
							}
							catch (Exception) {
								continue;
							}

							p.startUpgrade.Add (bgType);
						}
					}
					if (item.Key == "maxHeroGrade") {
						p.maxHeroGrade = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "levels") {
						// Convert.ToInt32 accepts numbers parsed as long or double, but it throws
						// OverflowException for values outside the int range.
						p.levels = new List<int> ();
						List<object> levels = item.Value as List<object>;

						for (int idx = 0; idx < levels.Count; ++idx) {
							p.levels.Add (System.Convert.ToInt32 (levels.ElementAt (idx)));	
						}
					}
					if (item.Key == "minLevel") {
						p.minLevel = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "maxLevel") {
						p.maxLevel = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "minGem") {
						p.minGem = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "maxGem") {
						p.maxGem = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "minTrophy") {
						p.minTrophy = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "maxTrophy") {
						p.maxTrophy = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "minTownhall") {
						p.minTownhall = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "maxTownhall") {
						p.maxTownhall = System.Convert.ToInt32 (item.Value);
					}
					if (item.Key == "townhallLevels") {
						p.townhallLevels = new List<int> ();
						List<object> levels = item.Value as List<object>;

						for (int idx = 0; idx < levels.Count; ++idx) {
							p.townhallLevels.Add (System.Convert.ToInt32 (levels.ElementAt (idx)));	
						}
					}
					if (item.Key == "level") {
						p.level = System.Convert.ToInt32 (item.Value);
					}
				}

				// Assigned only after the loop, so an exception part-way through leaves the
				// previous placement in place.
				placement = p;
			}
			if (dic.ContainsKey ("type")) {
				// ToLower uses the current culture, whereas the category and subCategory names are
				// upper-cased with the invariant culture.
				type = dic.GetString ("type").ToLower ();
			}
		}

		/// <summary>
		/// Holds the targeting bounds parsed from a record's placement object. Upper bounds start
		/// at Int32.MaxValue and the other ints start at 0, so a limit the record omits admits
		/// every value.
		/// </summary>
		public class SpecialOfferPlacement
		{
			public int loading {
				get;
				set;
			}

			public int battleWin {
				get;
				set;
			}

			public int battleLose {
				get;
				set;
			}

			public int defenceLose {
				get;
				set;
			}

			public int specialDefense {
				get;
				set;
			}

			/// <summary>
			/// Empty by default; Init replaces it only when startUpgrade is present.
			/// </summary>
			public List<Bg.BgType> startUpgrade = new List<Bg.BgType>();

			private int _maxHeroGrade = Int32.MaxValue;
			public int maxHeroGrade {
				get {
					return _maxHeroGrade;
				}
				set {
					_maxHeroGrade = value;
				}
			}

			public List<int> levels = new List<int>();
			public int level {
				get;
				set;
			}

			public int minLevel {
				get;
				set;
			}

			private int _maxLevel = Int32.MaxValue;
			public int maxLevel {
				get {
					return _maxLevel;
				}
				set {
					_maxLevel = value;
				}
			}

			public int minGem {
				get;
				set;
			}

			private int _maxGem = Int32.MaxValue;
			public int maxGem {
				get {
					return _maxGem;
				}
				set {
					_maxGem = value;
				}
			}

			public int minTrophy {
				get;
				set;
			}

			private int _maxTrophy = Int32.MaxValue;
			public int maxTrophy {
				get {
					return _maxTrophy;
				}
				set {
					_maxTrophy = value;
				}
			}

			public List<int> townhallLevels = new List<int>();

			public int minTownhall {
				get;
				set;
			}

			private int _maxTownhallLevel = Int32.MaxValue;
			public int maxTownhall {
				get {
					return _maxTownhallLevel;
				}
				set {
					_maxTownhallLevel = value;
				}
			}
		}
		#endregion
	}
}
