/*
 * Keeps one player's hero roster and the state around it: owned heroes, guardians, bosses and
 * collection entries keyed by id or hero type, plus summon charges, slot capacity and dragon
 * emblem progress. Summon, enhance and combine work in two steps. The request method stores its
 * target, materials, inbox item and result callback in fields, then sends a NetworkManager
 * request; the matching response method reads those fields back, changes the roster and calls the
 * callback, so a second request of the same kind sent before the reply overwrites the first one's
 * state. In battle, DeployHero fills a deployed list that the distance queries search and that
 * ResetGamePlayData clears. Serialize and Deserialize handle the saved form, while SerializeReplay
 * and DeserializeReplay use a separate replay layout that also carries guardian hp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Bg;
using Player.Common.Interface;
using Player.DailyMission;
using Player.ExpStones;
using Player.Hero;
using Player.Inbox;
using UnityEngine;
using RenriVo.AssistantSystem.J;

namespace Player.Hero
{
	public class HeroData : BaseData
	{
		/// <summary>
		/// Owned heroes keyed by hero id. isFull and availableSpace count every entry here, expired
		/// and HERO_SHIP heroes included. The public heroObjects sequence walks this dictionary
		/// lazily, so adding or removing heroes while enumerating heroObjects makes the dictionary
		/// enumerator throw InvalidOperationException.
		/// </summary>
		private Dictionary<string, HeroObject> _heroObjects = new Dictionary<string, HeroObject>();

		private Dictionary<string, GuardianHeroObject> _guardianHeroObjects = new Dictionary<string, GuardianHeroObject>();

		/// <summary>
		/// Guardians whose prevHp was zero when AddGuardianHeroById created them.
		/// GetDamagedGuardians skips every id listed here, so such guardians never report damage;
		/// no method in this class removes an entry.
		/// </summary>
		private Dictionary<string, GuardianHeroObject> _prevGuardianHeroObjects = new Dictionary<string, GuardianHeroObject>();

		/// <summary>
		/// Boss heroes, filled only by Deserialize when BaseHeroObject.Create returns a
		/// BossHeroObject. Serialize writes them back into the same HERO_INFO_LIST map as ordinary
		/// heroes, keyed by their id.
		/// </summary>
		private Dictionary<string, BossHeroObject> _bossHeroObjects = new Dictionary<string, BossHeroObject>();

		/// <summary>
		/// Collection progress keyed by hero type. SetHeroCollectionObject rebuilds it from
		/// HeroTable, the HISTORY section of a save is applied on top, and CheckCollectionObjects
		/// only updates types already present.
		/// </summary>
		private Dictionary<string, HeroCollectionObject> _heroCollectionObjects = new Dictionary<string, HeroCollectionObject>();

		private HeroObject _mainHeroObject;

		/// <summary>
		/// Server timestamp from which normal summon charges are counted; remainingSummonCount
		/// divides the time since it by the recharge interval. The normal summon reply and
		/// Deserialize overwrite it.
		/// </summary>
		private long _summonBaseTime;

		/// <summary>
		/// Values that the premium and multi premium summon replies copy from the server and that
		/// both save formats write back; this class only copies and saves them.
		/// </summary>
		private int _grade_5_fixed_summon_point;

		private int _grade_6_fixed_summon_point;

		/// <summary>
		/// Hero capacity. The default of 30 holds until Deserialize writes LIMIT_COUNT, or the
		/// config's heroLimitCount when that key is absent.
		/// </summary>
		private int _heroSlotCount = 30;

		/// <summary>
		/// Progress per emblem type. The constructor seeds a zero for every type but NONE, so
		/// Serialize, which writes only types found here, emits a value for each emblem table row
		/// whose type is not NONE.
		/// </summary>
		private Dictionary<EmblemTable.EmblemType, int> _dragonSummonEmblemProgress = new Dictionary<EmblemTable.EmblemType, int>();

		/// <summary>
		/// Read from DRAGON_WAKE_COUNT on load, reset to zero when that key is missing, and written
		/// back under the same key.
		/// </summary>
		private int _dragonSummonCount;

		/// <summary>
		/// Battle-time list of heroes put on the field through DeployHero. The distance queries
		/// search only this list. ResetGamePlayData empties it, while DestroyDeployedHero kills and
		/// destroys the entries but leaves them in place.
		/// </summary>
		private List<BaseHeroObject> _deployedHeroObjects = new List<BaseHeroObject>();

		/// <summary>
		/// Result callbacks for the pending combine and enhance. Each new request overwrites the
		/// stored callback, so a reply that arrives after a second request reports to the second
		/// caller.
		/// </summary>
		private HeroData.CombineResultDelegate _combineResultDelegate;

		private HeroData.EnhanceResultDelegate _enchantResultDelegate;

		/// <summary>
		/// Pending enhance state written by EnhanceHero and read by ResponseEnhanceHero: the target
		/// id, plus the experience that hero materials and stone materials contribute, which
		/// GetHeroEnhanceCost turns into the charged price.
		/// </summary>
		private string _enchantTargetHeroId;

		private int _enhanceExpFromHero;

		private int _enhanceExpFromStone;

		/// <summary>
		/// Ids of heroes lost in guild attack. GetGuildWarHeros copies this list and maps each
		/// listed hero to false.
		/// </summary>
		private List<string> _guildAttackDeadHeroList = new List<string>();

		private List<string> _guildAttackSelectedHeroList = new List<string>();

		/// <summary>
		/// Heroes named in a save's GUILDWAR_HEROS list; GetSmallestResourceHeroValue scans it for
		/// the cheapest gem cost.
		/// </summary>
		public List<HeroObject> attackHeroList = new List<HeroObject>();

		private int _enchantHeroMarbleToSpend;

		private bool _isPremiumEnchantHero;

		/// <summary>
		/// Material hero ids from the last EnhanceHero. ResponseEnhanceHero frees each from its
		/// temple and removes it from the roster.
		/// </summary>
		private List<string> _enchantHeroMaterialHeroIdList = new List<string>();

		/// <summary>
		/// Ids of the two heroes in the pending combine. ResponseCombineHero destroys both after it
		/// has created the combined hero.
		/// </summary>
		private string _combineTargetHeroId;

		private string _combineMaterialHeroId;

		/// <summary>
		/// Exp stones to spend in the pending enhance, counted per stone grade written as a string:
		/// two grade 3 stones and one grade 1 stone give "3" → 2 and "1" → 1. ResponseEnhanceHero
		/// passes the map to UseExpStones and then clears it.
		/// </summary>
		private Dictionary<string, int> _enhanceExpStones = new Dictionary<string, int>();

		/// <summary>
		/// Callback for the current single-hero summon. Every single summon path stores it before
		/// sending its request, and the reply handlers call it on success, passing null when the
		/// reply carries no product id.
		/// </summary>
		public HeroData.SummonHeroResultDelegate summonHeroResultCallback;

		public HeroData.SummonMultiHeroResultDelegate summonMultiHeroResultCallback;

		/// <summary>
		/// Inbox items behind pending summons, kept so the reply handler can remove the used item
		/// from the inbox once the server has answered.
		/// </summary>
		private Player.Inbox.InboxItem _inboxItemHeroVoucher;

		private Player.Inbox.InboxItem _inboxItemHeroGift;

		/// <summary>
		/// Shared by term hero and growth term hero summons, so a pending request of either kind is
		/// overwritten by the other.
		/// </summary>
		private Player.Inbox.InboxItem _inboxItemTermHero;

		private Player.Inbox.InboxItem _inboxItemTermHeroVoucher;

		/// <summary>
		/// Starts at data version 100. Deserialize compares the version against 100 to choose the
		/// layout where each equipment slot holds only a product id. The constructor also seeds the
		/// emblem progress map.
		/// </summary>
		public HeroData(PlayerData playerData)
		{
			this.playerData = playerData;
			this.version = 100;
			this._combineResultDelegate = null;
			this._enchantResultDelegate = null;
			foreach (EmblemTable.EmblemType emblemType in Enum.GetValues(typeof(EmblemTable.EmblemType)))
			{
				if (emblemType != EmblemTable.EmblemType.NONE)
				{
					this._dragonSummonEmblemProgress.Add(emblemType, 0);
				}
			}
		}

		/// <summary>
		/// Raised by DeployHero after each hero has been added to the deployed list and flagged as
		/// deployed.
		/// </summary>
		public event HeroData.HeroDeployedHandler heroDeployedHandler;

		/// <summary>
		/// Yields the values of _heroObjects on demand. The iteration runs only when the caller
		/// enumerates, and it sees the dictionary as it is at that moment.
		/// </summary>
		public IEnumerable<HeroObject> heroObjects
		{
			get
			{
				foreach (KeyValuePair<string, HeroObject> o in this._heroObjects)
				{
					yield return o.Value;
				}
				yield break;
			}
		}

		public IEnumerable<GuardianHeroObject> guardianHeroObjects
		{
			get
			{
				foreach (KeyValuePair<string, GuardianHeroObject> o in this._guardianHeroObjects)
				{
					yield return o.Value;
				}
				yield break;
			}
		}

		/// <summary>
		/// Reports damage per guardian id, but only while the game mode is GUILD_ATTACK; in any
		/// other mode the map is empty. A guardian counts when it is dead or below max HP and is
		/// not listed in _prevGuardianHeroObjects. When prevHp is above zero, damage is measured
		/// from it: with prevHp 600 and hp 250 the entry is 350, and a dead guardian reports the
		/// full 600. Without prevHp the baseline is maxHp, so a dead guardian with maxHp 1000
		/// reports 1000.
		/// </summary>
		public Dictionary<string, object> GetDamagedGuardians()
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			using (Dictionary<string, GuardianHeroObject>.Enumerator enumerator = this._guardianHeroObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BaseHeroObject value = enumerator.Current.Value;
					// The game mode is checked inside the loop for each guardian, so every
					// guardian is tested against the same GUILD_ATTACK condition.
					if (value != null && RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_ATTACK && (!value.isAlive || value.maxHp != value.hp) && !this._prevGuardianHeroObjects.ContainsKey(value.id))
					{
						if (value.prevHp > 0)
						{
							if (value.isAlive)
							{
								dictionary.Add(value.id, value.prevHp - value.hp);
							}
							else
							{
								dictionary.Add(value.id, value.prevHp);
							}
						}
						else if (value.isAlive)
						{
							dictionary.Add(value.id, value.maxHp - value.hp);
						}
						else
						{
							dictionary.Add(value.id, value.maxHp);
						}
					}
				}
			}
			return dictionary;
		}

		public IEnumerable<BossHeroObject> bossHeroObjects
		{
			get
			{
				foreach (KeyValuePair<string, BossHeroObject> o in this._bossHeroObjects)
				{
					yield return o.Value;
				}
				yield break;
			}
		}

		/// <summary>
		/// Returns the live dictionary, so callers that change it change this data and what
		/// Serialize writes.
		/// </summary>
		public Dictionary<string, HeroCollectionObject> heroCollectionObjects
		{
			get
			{
				return this._heroCollectionObjects;
			}
		}

		/// <summary>
		/// Incremented by AddHero, CreateNewHero and CreateNewHeroById and never lowered when
		/// heroes are removed; Deserialize restores it from CREATED_HERO_COUNT when that key is
		/// present.
		/// </summary>
		public int createdHeroCount { get; private set; }

		public string mainHeroObjectId { get; private set; }

		/// <summary>
		/// The setter keeps mainHeroObjectId in step with the object: a null value stores an empty
		/// id, any other value stores the hero's id.
		/// </summary>
		public HeroObject mainHeroObject
		{
			get
			{
				return this._mainHeroObject;
			}
			set
			{
				this._mainHeroObject = value;
				if (value == null)
				{
					this.mainHeroObjectId = string.Empty;
				}
				else
				{
					this.mainHeroObjectId = value.id;
				}
			}
		}

		/// <summary>
		/// Premium summon counter; GetNextHeroSummonCost uses it to pick the price tier. The
		/// premium reply sets it from the server only when a gem cost was charged, and a local
		/// tutorial premium summon adds one.
		/// </summary>
		public int premiumSummonCount { get; set; }

		public int remainingSummonCount
		{
			get
			{
				// Charges exist only in BUILD mode. Every other mode reports zero, which also
				// makes SummonHero refuse normal summons there.
				if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
				{
					long normalSummonRechargeTimeFromTable = this.playerData.bgData.GetNormalSummonRechargeTimeFromTable();
					// A table recharge time of zero or less means no charges at all and returns
					// before any division.
					if (normalSummonRechargeTimeFromTable <= 0L)
					{
						return 0;
					}
					// For example, a table time of 600 with a VIP reduction of 120 gives 480. A
					// duration of 1500 from summonBaseTime then yields 3 by integer division, and
					// with a max count of 5 plus a bonus of 1 the clamp leaves 3.
					long rechargeTime = normalSummonRechargeTimeFromTable - this.playerData.vipData.normalHeroSummonCooltimeReduce;
					// Counts the whole recharge intervals since summonBaseTime and clamps the
					// result between zero and the max count plus the VIP bonus. The VIP reduction
					// must stay smaller than the table time, or rechargeTime becomes zero or negative and
					// the division breaks.
					int summonCount = (int)(RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(this.summonBaseTime) / rechargeTime);
					return Mathf.Clamp(summonCount, 0, ConfigDataTable.instance.summonMaxCount + this.playerData.vipData.normalHeroSummonCardBonus);
				}
				else
				{
					return 0;
				}
			}
		}

		public long summonBaseTime
		{
			get
			{
				return this._summonBaseTime;
			}
			set
			{
				this._summonBaseTime = value;
			}
		}

		/// <summary>
		/// Capacity checked by isFull and availableSpace; expandableHeroSlotCount is the gap
		/// between this and the config maximum.
		/// </summary>
		public int heroSlotCount
		{
			get
			{
				return this._heroSlotCount;
			}
			set
			{
				this._heroSlotCount = value;
			}
		}

		public int grade_5_fixed_summon_point
		{
			get
			{
				return this._grade_5_fixed_summon_point;
			}
			set
			{
				this._grade_5_fixed_summon_point = value;
			}
		}

		public int grade_6_fixed_summon_point
		{
			get
			{
				return this._grade_6_fixed_summon_point;
			}
			set
			{
				this._grade_6_fixed_summon_point = value;
			}
		}

		/// <summary>
		/// Exposes the live progress map, so writes through it change what Serialize saves.
		/// </summary>
		public Dictionary<EmblemTable.EmblemType, int> dragonSummonEmblemProgress
		{
			get
			{
				return this._dragonSummonEmblemProgress;
			}
		}

		public int dragonSummonCount
		{
			get
			{
				return this._dragonSummonCount;
			}
			set
			{
				this._dragonSummonCount = value;
			}
		}

		/// <summary>
		/// Yields the deployed list in deployment order, lazily, in the same way as heroObjects.
		/// </summary>
		public IEnumerable<BaseHeroObject> deployedHeroObjects
		{
			get
			{
				foreach (BaseHeroObject o in this._deployedHeroObjects)
				{
					yield return o;
				}
				yield break;
			}
		}

		/// <summary>
		/// The setter replaces the list reference itself. GetGuildWarHeros works on a copy of
		/// whatever list is current, so it never shortens the stored one.
		/// </summary>
		public List<string> guildAttackDeadHeroList
		{
			get
			{
				return this._guildAttackDeadHeroList;
			}
			set
			{
				this._guildAttackDeadHeroList = value;
			}
		}

		public List<string> guildAttackSelectedHeroList
		{
			get
			{
				return this._guildAttackSelectedHeroList;
			}
			set
			{
				this._guildAttackSelectedHeroList = value;
			}
		}

		/// <summary>
		/// Builds the guild war roster. Every owned hero except HERO_SHIP and EXPIRED_HERO ones is
		/// included, mapped to false when its id is in guildAttackDeadHeroList and to true
		/// otherwise. Heroes are added in sorted order: highest grade first, and within a grade
		/// highest level first.
		/// </summary>
		public Dictionary<HeroObject, bool> GetGuildWarHeros()
		{
			Dictionary<HeroObject, bool> dictionary = new Dictionary<HeroObject, bool>();
			List<HeroObject> list = new List<HeroObject>(this.heroObjects);
			// A copy, because matched ids are removed as they are found. Each hero id is unique in
			// the roster, so it can match only once, and removing it shortens later scans without
			// touching the stored list.
			List<string> deadHeroIds = new List<string>(this.guildAttackDeadHeroList);
			// Descending order, because cmp2 is compared to cmp1. A grade 6 hero comes before a
			// grade 5 hero, and two grade 5 heroes at levels 20 and 10 sort with level 20 first.
			list.Sort(delegate(HeroObject cmp1, HeroObject cmp2)
			{
				if (cmp2.heroProductTable.grade == cmp1.heroProductTable.grade)
				{
					return cmp2.level.CompareTo(cmp1.level);
				}
				return cmp2.heroProductTable.grade.CompareTo(cmp1.heroProductTable.grade);
			});
			using (List<HeroObject>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					HeroObject heroObject = enumerator.Current;
					bool isDead = false;
					if (heroObject.state == HeroState.HERO_SHIP || heroObject.state == HeroState.EXPIRED_HERO)
					{
						continue;
					}
					using (List<string>.Enumerator deadHeroIdEnumerator = deadHeroIds.GetEnumerator())
					{
						while (deadHeroIdEnumerator.MoveNext())
						{
							string deadHeroId = deadHeroIdEnumerator.Current;
							// The double negation of inequality is plain equality between the hero
							// id and the listed id.
							if (!(heroObject.id != deadHeroId))
							{
								dictionary.Add(heroObject, false);
								deadHeroIds.Remove(deadHeroId);
								isDead = true;
								break;
							}
						}
					}
					if (!isDead)
					{
						dictionary.Add(heroObject, true);
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Same roster filter and ordering as GetGuildWarHeros, but the dead ids come from the
		/// battle data's winning streak list.
		/// </summary>
		public Dictionary<HeroObject, bool> GetWinningStreakHeros()
		{
			Dictionary<HeroObject, bool> dictionary = new Dictionary<HeroObject, bool>();
			List<HeroObject> list = new List<HeroObject>(this.heroObjects);
			List<string> deadHeroIds = new List<string>(this.playerData.battleData.winningStreakDeadHeroList);
			list.Sort(delegate(HeroObject cmp1, HeroObject cmp2)
			{
				if (cmp2.heroProductTable.grade == cmp1.heroProductTable.grade)
				{
					return cmp2.level.CompareTo(cmp1.level);
				}
				return cmp2.heroProductTable.grade.CompareTo(cmp1.heroProductTable.grade);
			});
			using (List<HeroObject>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					HeroObject heroObject = enumerator.Current;
					bool isDead = false;
					if (heroObject.state == HeroState.HERO_SHIP || heroObject.state == HeroState.EXPIRED_HERO)
					{
						continue;
					}
					using (List<string>.Enumerator deadHeroIdEnumerator = deadHeroIds.GetEnumerator())
					{
						while (deadHeroIdEnumerator.MoveNext())
						{
							string deadHeroId = deadHeroIdEnumerator.Current;
							if (!(heroObject.id != deadHeroId))
							{
								dictionary.Add(heroObject, false);
								deadHeroIds.Remove(deadHeroId);
								isDead = true;
								break;
							}
						}
					}
					if (!isDead)
					{
						dictionary.Add(heroObject, true);
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// List form of the same filter and order. Null heroes, HERO_SHIP heroes and EXPIRED_HERO
		/// heroes are left out; the rest are sorted by grade descending, then by level descending
		/// within a grade.
		/// </summary>
		public List<HeroObject> GetHerosOrderByGradeAndLevel()
		{
			List<HeroObject> list = new List<HeroObject>();
			using (IEnumerator<HeroObject> enumerator = this.heroObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					HeroObject current = enumerator.Current;
					if (current != null && current.state != HeroState.HERO_SHIP && current.state != HeroState.EXPIRED_HERO)
					{
						list.Add(current);
					}
				}
			}
			list.Sort(delegate(HeroObject cmp1, HeroObject cmp2)
			{
				if (cmp2.heroProductTable.grade == cmp1.heroProductTable.grade)
				{
					return cmp2.level.CompareTo(cmp1.level);
				}
				return cmp2.heroProductTable.grade.CompareTo(cmp1.heroProductTable.grade);
			});
			return list;
		}

		public bool isFull
		{
			get
			{
				return this.availableSpace == 0;
			}
		}

		/// <summary>
		/// Free slots, never below zero. With 30 slots and 32 heroes the raw gap is -2, which is
		/// clamped to 0, so isFull is true. Heroes in any state, expired ones included, take a
		/// slot.
		/// </summary>
		public int availableSpace
		{
			get
			{
				return Mathf.Max(0, this.heroSlotCount - this._heroObjects.Count);
			}
		}

		public int expandableHeroSlotCount
		{
			get
			{
				// How many more slots the config maximum allows, clamped at zero when
				// heroSlotCount already meets or exceeds it.
				return Mathf.Max(0, ConfigDataTable.instance.heroLimitMaxCount - this.heroSlotCount);
			}
		}

		public string heroIdToSummonLocally { get; set; }

		public string heroIdToSummonDuringTutorial { get; set; }

		public Dictionary<string, bool> heroCollection { get; set; }

		/// <summary>
		/// Sums GetRewardCount over every collection entry; an empty map gives 0.
		/// </summary>
		public int heroCollectionRewardCount
		{
			get
			{
				int num = 0;
				using (Dictionary<string, HeroCollectionObject>.ValueCollection.Enumerator enumerator = this._heroCollectionObjects.Values.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						HeroCollectionObject heroCollectionObject = enumerator.Current;
						num += heroCollectionObject.GetRewardCount();
					}
				}
				return num;
			}
		}

		/// <summary>
		/// Clears only per-battle state: the deployed list and the dead counter. Owned heroes and
		/// their objects stay.
		/// </summary>
		public override void ResetGamePlayData()
		{
			this._deployedHeroObjects.Clear();
			this.deadHeroObjectCount = 0;
		}

		/// <summary>
		/// Passes isMine to each owned hero's own ArrangeData. Boss and guardian objects are not
		/// visited.
		/// </summary>
		public override void ArrangeData()
		{
			using (Dictionary<string, HeroObject>.Enumerator enumerator = this._heroObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, HeroObject> keyValuePair = enumerator.Current;
					keyValuePair.Value.ArrangeData(this.playerData.isMine);
				}
			}
		}

		/// <summary>
		/// Adds a hero under the given key only if the key is free. On success the hero is marked
		/// new and createdHeroCount goes up. On a duplicate, the existing hero stays and false is
		/// returned with no other change.
		/// </summary>
		public bool AddHero(string heroId, HeroObject heroObject)
		{
			if (!this._heroObjects.ContainsKey(heroId))
			{
				this._heroObjects.Add(heroId, heroObject);
				heroObject.isNewHero = true;
				this.createdHeroCount++;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Destroys the hero's scene object first, while the entry is still reachable, then drops
		/// the entry. An unknown id does nothing, and createdHeroCount is left as it is.
		/// </summary>
		public void RemoveHero(string heroId)
		{
			if (this._heroObjects.ContainsKey(heroId))
			{
				if (this._heroObjects[heroId].heroObjectGo != null)
				{
					this._heroObjects[heroId].DestroyHeroGo();
				}
				this._heroObjects.Remove(heroId);
			}
		}

		/// <summary>
		/// Creates a hero for a local summon, using an id from CreateUniqueHeroId. Dictionary.Add
		/// throws if that id already exists, so two heroes made under the same user id and server
		/// timestamp cannot both be added.
		/// </summary>
		public HeroObject CreateNewHero(string heroProductTableId)
		{
			string heroId = this.CreateUniqueHeroId();
			HeroObject heroObject = BaseHeroObject.Create(heroId, this, HeroTable.instance.heroProductTables[heroProductTableId], null, string.Empty) as HeroObject;
			heroObject.isNewHero = true;
			this._heroObjects.Add(heroId, heroObject);
			this.createdHeroCount++;
			return heroObject;
		}

		/// <summary>
		/// Creates a hero under an id chosen elsewhere, such as a server reply, registers it and
		/// marks it new. Add throws on an id already in the roster, which is why the term summon
		/// replies check for a renewal before calling this.
		/// </summary>
		public HeroObject CreateNewHeroById(string heroId, string heroProductTableId)
		{
			HeroObject heroObject = BaseHeroObject.Create(heroId, this, HeroTable.instance.heroProductTables[heroProductTableId], null, string.Empty) as HeroObject;
			this._heroObjects.Add(heroId, heroObject);
			heroObject.isNewHero = true;
			this.createdHeroCount++;
			return heroObject;
		}

		/// <summary>
		/// Picks a display scale from the hero type: 0.46 when the type contains "giant", 0.4 when
		/// it contains "dragon", and 0.5 otherwise or when no table is given. The giant check runs
		/// first, so a type containing both words gets 0.46.
		/// </summary>
		public HeroObject CreateUIHero(GameObject heroModel, HeroProductTable heroProductTable, string heroObjectId, bool isIdleState = true)
		{
			Vector3 vector = new Vector3(0.5f, 0.5f, 0.5f);
			if (heroProductTable != null)
			{
				if (heroProductTable.heroType.Contains("giant"))
				{
					vector = new Vector3(0.46f, 0.46f, 0.46f);
				}
				else if (heroProductTable.heroType.Contains("dragon"))
				{
					vector = new Vector3(0.4f, 0.4f, 0.4f);
				}
			}
			return this.CreateUIHero(heroModel, heroProductTable, vector, heroObjectId, isIdleState, true, SkinQuality.Auto);
		}

		/// <summary>
		/// Builds a display-only hero. When the id belongs to an owned hero, a new object is
		/// created and the owned hero's equipment, exp, state, term fields, view flag and transcend
		/// step are copied to it. The copy is never added to _heroObjects. The owner passed to
		/// Create is the local player's hero data, even when this instance belongs to another
		/// player.
		/// </summary>
		public HeroObject CreateUIHero(GameObject heroModel, HeroProductTable heroProductTable, Vector3 scale, string heroObjectId, bool isIdleState = true, bool isHighPolygon = true, SkinQuality skinQulity = SkinQuality.Auto)
		{
			HeroObject heroObjectByHeroID = this.GetHeroObjectByHeroID(heroObjectId);
			HeroObject heroObject = null;
			if (heroObjectByHeroID != null)
			{
				heroObject = (BaseHeroObject.Create(heroObjectId, Main.instance.myPlayerDataManager.playerData.heroData, heroProductTable, heroObjectByHeroID.slotEquipmentList, string.Empty) as HeroObject);
				heroObject.slotEquipmentList = heroObjectByHeroID.slotEquipmentList;
				heroObject.exp = heroObjectByHeroID.exp;
				heroObject.state = heroObjectByHeroID.state;
				heroObject.termHeroType = heroObjectByHeroID.termHeroType;
				heroObject.term_start_ts = heroObjectByHeroID.term_start_ts;
				heroObject.term_end_ts = heroObjectByHeroID.term_end_ts;
				heroObject.termRenewalCount = heroObjectByHeroID.termRenewalCount;
				heroObject.isView = heroObjectByHeroID.isView;
				heroObject.transcendStep = heroObjectByHeroID.transcendStep;
				// State rule for the copy: isIdleState forces IDLE; otherwise a nonzero
				// sleepStartTime forces SLEEPING; otherwise the copied state stays.
				if (isIdleState)
				{
					heroObject.state = HeroState.IDLE;
				}
				else if (heroObjectByHeroID.sleepStartTime != 0L)
				{
					heroObject.state = HeroState.SLEEPING;
				}
			}
			else
			{
				heroObject = (BaseHeroObject.Create(heroObjectId, Main.instance.myPlayerDataManager.playerData.heroData, heroProductTable, null, string.Empty) as HeroObject);
			}
			heroObject._isUIHero = true;
			// The scene object is made at the model's position with no rotation and unit scale.
			// InitForUi then receives the model transform, a zero offset, a 180 degree turn about
			// Y and the chosen scale.
			heroObject.CreateHeroGo(heroModel.transform.position, Quaternion.identity, Vector3.one, null, isHighPolygon, true);
			heroObject.compHeroObject.InitForUi(heroModel.transform, Vector3.zero, Quaternion.Euler(0f, 180f, 0f), scale);
			return heroObject;
		}

		/// <summary>
		/// Loads the prefab at path, puts a copy under the model, sets a fixed local offset,
		/// rotation and scale, and moves the copy and its children to the 2DGUI layer. The local
		/// values are written after parenting, so they are the ones that take effect.
		/// </summary>
		public GameObject CreateUIHeroWing(GameObject heroWingModel, string path)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(ResourceManager.instance.LoadResource<GameObject>(path));
			gameObject.transform.parent = heroWingModel.transform;
			gameObject.transform.localPosition = new Vector3(0f, -0.12f, 0f);
			gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			gameObject.transform.localScale = new Vector3(0.46f, 0.46f, 0.46f);
			gameObject.SetLayerRecursively("2DGUI");
			return gameObject;
		}

		/// <summary>
		/// Registers a guardian once per id; a repeated id, or a product that does not yield a
		/// GuardianHeroObject, returns with no change. A prevHp of zero files the guardian in
		/// _prevGuardianHeroObjects, which keeps it out of GetDamagedGuardians. Otherwise prevHp is
		/// kept only when it is below the new guardian's hp, which is read after exp is set. With
		/// hp 1000, a prevHp of 600 is stored, while 1000 or 1200 leaves prevHp unset.
		/// </summary>
		public void AddGuardianHeroById(string heroId, string heroProductTableId, int exp, int prevHp)
		{
			if (this._guardianHeroObjects.ContainsKey(heroId))
			{
				return;
			}
			GuardianHeroObject guardianHeroObject = BaseHeroObject.Create(heroId, this, HeroTable.instance.heroProductTables[heroProductTableId], null, string.Empty) as GuardianHeroObject;
			if (guardianHeroObject == null)
			{
				return;
			}
			if (prevHp == 0)
			{
				this._prevGuardianHeroObjects.Add(guardianHeroObject.id, guardianHeroObject);
			}
			guardianHeroObject.exp = exp;
			if (guardianHeroObject.hp != prevHp && guardianHeroObject.hp > prevHp)
			{
				guardianHeroObject.prevHp = prevHp;
			}
			this._guardianHeroObjects.Add(heroId, guardianHeroObject);
		}

		/// <summary>
		/// Swaps in a new object under an existing id. An id that is not already present is ignored
		/// rather than added.
		/// </summary>
		public void ReplaceGuardianHero(GuardianHeroObject guardianHeroObject)
		{
			if (this._guardianHeroObjects.ContainsKey(guardianHeroObject.id))
			{
				if (this._guardianHeroObjects.Remove(guardianHeroObject.id))
				{
					this._guardianHeroObjects.Add(guardianHeroObject.id, guardianHeroObject);
				}
			}
		}

		public GuardianHeroObject GetGuardianHeroObjectById(string heroId)
		{
			if (this._guardianHeroObjects.ContainsKey(heroId))
			{
				return this._guardianHeroObjects[heroId];
			}
			return null;
		}

		/// <summary>
		/// Unlike AddGuardianHeroById, this does no duplicate check, so Add throws on an id that is
		/// already registered.
		/// </summary>
		public GuardianHeroObject CreateNewGuardianHeroById(string heroId, string heroProductTableId)
		{
			GuardianHeroObject guardianHeroObject = BaseHeroObject.Create(heroId, this, HeroTable.instance.heroProductTables[heroProductTableId], null, string.Empty) as GuardianHeroObject;
			this._guardianHeroObjects.Add(heroId, guardianHeroObject);
			guardianHeroObject.isNewHero = true;
			return guardianHeroObject;
		}

		/// <summary>
		/// Same scale choice as CreateUIHero, applied to guardians.
		/// </summary>
		public GuardianHeroObject CreateUIGuardianHero(GameObject heroModel, HeroProductTable heroProductTable, string heroObjectId, bool isIdleState = true)
		{
			Vector3 vector = new Vector3(0.5f, 0.5f, 0.5f);
			if (heroProductTable != null)
			{
				if (heroProductTable.heroType.Contains("giant"))
				{
					vector = new Vector3(0.46f, 0.46f, 0.46f);
				}
				else if (heroProductTable.heroType.Contains("dragon"))
				{
					vector = new Vector3(0.4f, 0.4f, 0.4f);
				}
			}
			return this.CreateUIGuardianHero(heroModel, heroProductTable, vector, heroObjectId, isIdleState, true, SkinQuality.Auto);
		}

		/// <summary>
		/// Guardian display copy. Only equipment, exp and state are copied from an owned guardian,
		/// and isIdleState forces IDLE; there is no SLEEPING case here.
		/// </summary>
		public GuardianHeroObject CreateUIGuardianHero(GameObject heroModel, HeroProductTable heroProductTable, Vector3 scale, string heroObjectId, bool isIdleState = true, bool isHighPolygon = true, SkinQuality skinQulity = SkinQuality.Auto)
		{
			GuardianHeroObject guardianHeroObjectByHeroID = this.GetGuardianHeroObjectByHeroID(heroObjectId);
			GuardianHeroObject guardianHeroObject = null;
			if (guardianHeroObjectByHeroID != null)
			{
				guardianHeroObject = (BaseHeroObject.Create(heroObjectId, Main.instance.myPlayerDataManager.playerData.heroData, heroProductTable, guardianHeroObjectByHeroID.slotEquipmentList, string.Empty) as GuardianHeroObject);
				guardianHeroObject.slotEquipmentList = guardianHeroObjectByHeroID.slotEquipmentList;
				guardianHeroObject.exp = guardianHeroObjectByHeroID.exp;
				guardianHeroObject.state = guardianHeroObjectByHeroID.state;
				if (isIdleState)
				{
					guardianHeroObject.state = HeroState.IDLE;
				}
			}
			else
			{
				guardianHeroObject = (BaseHeroObject.Create(heroObjectId, Main.instance.myPlayerDataManager.playerData.heroData, heroProductTable, null, string.Empty) as GuardianHeroObject);
			}
			guardianHeroObject._isUIHero = true;
			guardianHeroObject.CreateHeroGo(heroModel.transform.position, Quaternion.identity, Vector3.one, null, isHighPolygon, true);
			guardianHeroObject.compHeroObject.InitForUi(heroModel.transform, Vector3.zero, Quaternion.Euler(0f, 180f, 0f), scale);
			return guardianHeroObject;
		}

		/// <summary>
		/// Joins the user id and the current server timestamp with an underscore: user id "abc" at
		/// timestamp 12345 gives "abc_12345".
		/// </summary>
		private string CreateUniqueHeroId()
		{
			return string.Concat(new object[]
			{
				this.playerData.userId,
				"_",
				RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
			});
		}

		/// <summary>
		/// Sells an owned hero: destroys its scene object, removes it from the roster and stores
		/// the product table's nectar sell price. The nectar goes to the local player's base data,
		/// and the out value from StoreNectar is discarded. An unknown id does nothing.
		/// </summary>
		public void Sell(string heroId)
		{
			HeroObject heroObjectByHeroID = this.GetHeroObjectByHeroID(heroId);
			if (heroObjectByHeroID == null)
			{
				return;
			}
			int sellPriceNectar = heroObjectByHeroID.heroProductTable.sellPriceNectar;
			if (heroObjectByHeroID.heroObjectGo != null)
			{
				heroObjectByHeroID.DestroyHeroGo();
			}
			this._heroObjects.Remove(heroId);
			int num;
			Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(sellPriceNectar, out num);
		}

		/// <summary>
		/// Collects alive, targetable deployed heroes within limitDistance, measured from the
		/// hero's position, and returns them nearest first. Entries are keyed by the component's
		/// name, so a later hero whose component has the same name is dropped.
		/// </summary>
		public List<BaseHeroObject> GetAliveDeployedBaseHeroObjectsByDistance(Vector3 position, float limitDistance = 1000f)
		{
			Dictionary<string, BaseHeroObject> dictionary = new Dictionary<string, BaseHeroObject>();
			for (int i = 0; i < this._deployedHeroObjects.Count; i++)
			{
				BaseHeroObject baseHeroObject = this._deployedHeroObjects[i];
				if (baseHeroObject.isAlive && baseHeroObject.isTargetable && Vector3.Distance(position, baseHeroObject.position) <= limitDistance && !(baseHeroObject.compHeroObject == null) && !dictionary.ContainsKey(baseHeroObject.compHeroObject.name))
				{
					dictionary.Add(baseHeroObject.compHeroObject.name, baseHeroObject);
				}
			}
			List<BaseHeroObject> list = new List<BaseHeroObject>(dictionary.Values);
			// Distances are recomputed inside the comparer, so each comparison measures both
			// heroes again.
			list.Sort(delegate(BaseHeroObject cmp1, BaseHeroObject cmp2)
			{
				float cmp1Distance = Vector3.Distance(position, cmp1.position);
				float cmp2Distance = Vector3.Distance(position, cmp2.position);
				return cmp1Distance.CompareTo(cmp2Distance);
			});
			return list;
		}

		/// <summary>
		/// A deferred LINQ query. It filters the roster only when enumerated, so heroes added later
		/// appear in later enumerations.
		/// </summary>
		public IEnumerable<HeroObject> GetHeroObjectsByHeroType(string heroType)
		{
			return from heroObject in this._heroObjects
			where heroObject.Value.heroProductTable.heroType == heroType
			select heroObject.Value;
		}

		public HeroObject GetHeroObjectByHeroID(string heroID)
		{
			if (this._heroObjects.ContainsKey(heroID))
			{
				return this._heroObjects[heroID];
			}
			return null;
		}

		public GuardianHeroObject GetGuardianHeroObjectByHeroID(string heroId)
		{
			if (this._guardianHeroObjects.ContainsKey(heroId))
			{
				return this._guardianHeroObjects[heroId];
			}
			return null;
		}

		/// <summary>
		/// Returns the first owned hero whose temple object is set and whose temple id equals
		/// heroTempleId, or null if there is none. The order follows the roster dictionary.
		/// </summary>
		public HeroObject GetHeroObjectInTempHero(string heroTempleId)
		{
			HeroObject result = null;
			using (IEnumerator<HeroObject> enumerator = this.heroObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					HeroObject current = enumerator.Current;
					if (current.currentBgHeroTemple != null && current.currentBgHeroTempleId == heroTempleId)
					{
						result = current;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Heroes placed in a temple, excluding expired and HERO_SHIP ones. Unlike the other roster
		/// lists, this sorts by level first, descending, and uses grade descending only when levels
		/// are equal.
		/// </summary>
		public List<HeroObject> GetHeroObjectListInTemple()
		{
			List<HeroObject> list = new List<HeroObject>();
			foreach (KeyValuePair<string, HeroObject> current in this._heroObjects)
			{
				if (current.Value.currentBgHeroTemple != null && current.Value.currentBgHeroTempleId != string.Empty && current.Value.state != HeroState.EXPIRED_HERO && current.Value.state != HeroState.HERO_SHIP)
				{
					list.Add(current.Value);
				}
			}
			list.Sort(delegate(HeroObject cmp1, HeroObject cmp2)
			{
				if (cmp1.level == cmp2.level)
				{
					return cmp2.heroProductTable.grade.CompareTo(cmp1.heroProductTable.grade);
				}
				return cmp2.level.CompareTo(cmp1.level);
			});
			return list;
		}

		/// <summary>
		/// Finds the lowest gem cost, from CalculateGemByTime on each attack hero's cool time,
		/// capped at the start value of 1000. An empty attackHeroList leaves 1000; costs of 40 and
		/// 25 give 25.
		/// </summary>
		public void GetSmallestResourceHeroValue(out int gem)
		{
			gem = 1000;
			int num = 0;
			for (int i = 0; i < this.attackHeroList.Count; i++)
			{
				num = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(this.attackHeroList[i].heroProductTable.coolTime);
				if (gem > num)
				{
					gem = num;
				}
			}
		}

		/// <summary>
		/// Nearest alive, targetable deployed hero within distance, measured to the component
		/// transform's local position. The start value is float.MaxValue, the limit is inclusive,
		/// and the strict less-than keeps the earlier hero on a tie. Returns null when no hero
		/// qualifies.
		/// </summary>
		public BaseHeroObject GetAliveDeployedBaseHeroObjectOrderByDistance(Vector3 position, float distance = 1000f)
		{
			float nearestDistance = 3.40282347E+38f;
			BaseHeroObject result = null;
			for (int i = 0; i < this._deployedHeroObjects.Count; i++)
			{
				BaseHeroObject baseHeroObject = this._deployedHeroObjects[i];
				if (baseHeroObject != null && !(baseHeroObject.compHeroObject == null))
				{
					float heroDistance = Vector3.Distance(position, baseHeroObject.compHeroObject.transform.localPosition);
					if (baseHeroObject.isAlive && baseHeroObject.isTargetable && heroDistance <= distance && heroDistance < nearestDistance)
					{
						nearestDistance = heroDistance;
						result = baseHeroObject;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same search, restricted to heroes whose product table marks them as ground heroes.
		/// </summary>
		public BaseHeroObject GetAliveDeployedGroundBaseHeroObjectOrderByDistance(Vector3 position, float distance = 1000f)
		{
			float nearestDistance = 3.40282347E+38f;
			BaseHeroObject result = null;
			for (int i = 0; i < this._deployedHeroObjects.Count; i++)
			{
				BaseHeroObject baseHeroObject = this._deployedHeroObjects[i];
				if (baseHeroObject != null && !(baseHeroObject.compHeroObject == null) && baseHeroObject.heroProductTable.isGroundHero)
				{
					float heroDistance = Vector3.Distance(position, baseHeroObject.compHeroObject.transform.localPosition);
					if (baseHeroObject.isAlive && baseHeroObject.isTargetable && heroDistance <= distance && heroDistance < nearestDistance)
					{
						nearestDistance = heroDistance;
						result = baseHeroObject;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Every alive, targetable ground hero within distance, left in deployment order; no sort
		/// is applied.
		/// </summary>
		public List<BaseHeroObject> GetAliveDeployedGroundBaseHeroObjectsOrderByDistance(Vector3 position, float distance = 1000f)
		{
			List<BaseHeroObject> list = new List<BaseHeroObject>();
			for (int i = 0; i < this._deployedHeroObjects.Count; i++)
			{
				BaseHeroObject baseHeroObject = this._deployedHeroObjects[i];
				if (baseHeroObject != null && !(baseHeroObject.compHeroObject == null) && baseHeroObject.heroProductTable.isGroundHero)
				{
					float heroDistance = Vector3.Distance(position, baseHeroObject.compHeroObject.transform.localPosition);
					if (baseHeroObject.isAlive && baseHeroObject.isTargetable && heroDistance <= distance)
					{
						list.Add(baseHeroObject);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Same as the ground search, for heroes whose table does not mark them as ground heroes.
		/// </summary>
		public BaseHeroObject GetAliveDeployedAirBaseHeroObjectOrderByDistance(Vector3 position, float distance = 1000f)
		{
			float nearestDistance = 3.40282347E+38f;
			BaseHeroObject result = null;
			for (int i = 0; i < this._deployedHeroObjects.Count; i++)
			{
				BaseHeroObject baseHeroObject = this._deployedHeroObjects[i];
				if (baseHeroObject != null && !(baseHeroObject.compHeroObject == null) && !baseHeroObject.heroProductTable.isGroundHero)
				{
					float heroDistance = Vector3.Distance(position, baseHeroObject.compHeroObject.transform.localPosition);
					if (baseHeroObject.isAlive && baseHeroObject.isTargetable && heroDistance <= distance && heroDistance < nearestDistance)
					{
						nearestDistance = heroDistance;
						result = baseHeroObject;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Air counterpart of the ground list, also left in deployment order.
		/// </summary>
		public List<BaseHeroObject> GetAliveDeployedAirHeroObjectsOrderByDistance(Vector3 position, float distance = 1000f)
		{
			List<BaseHeroObject> list = new List<BaseHeroObject>();
			for (int i = 0; i < this._deployedHeroObjects.Count; i++)
			{
				BaseHeroObject baseHeroObject = this._deployedHeroObjects[i];
				if (baseHeroObject != null && !(baseHeroObject.compHeroObject == null) && !baseHeroObject.heroProductTable.isGroundHero)
				{
					float heroDistance = Vector3.Distance(position, baseHeroObject.compHeroObject.transform.localPosition);
					if (baseHeroObject.isAlive && baseHeroObject.isTargetable && heroDistance <= distance)
					{
						list.Add(baseHeroObject);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Progress through the current level as a fraction. With a level threshold of 100, a
		/// next-level threshold of 300 and exp 250, the result is 150 / 200 = 0.75. Equal
		/// thresholds return 1 and avoid dividing by zero.
		/// </summary>
		public float GetHeroCurrentExpPercentage(BaseHeroObject heroObject)
		{
			int grade = heroObject.heroProductTable.grade;
			float heroExp = heroObject.exp;
			int level = heroObject.level;
			float levelExp = HeroTable.instance.GetHeroExpFromLevel(grade, level);
			float nextLevelExp = HeroTable.instance.GetHeroExpFromLevel(grade, level + 1);
			if (levelExp == nextLevelExp)
			{
				return 1f;
			}
			return (heroExp - levelExp) / (nextLevelExp - levelExp);
		}

		/// <summary>
		/// Integer-input version of the same fraction. The subtractions are done in ints, and only
		/// the final division is done in float.
		/// </summary>
		public float GetHeroCurrentExpPercentage(int heroGrade, int heroLevel, int exp)
		{
			int levelExp = HeroTable.instance.GetHeroExpFromLevel(heroGrade, heroLevel);
			int nextLevelExp = HeroTable.instance.GetHeroExpFromLevel(heroGrade, heroLevel + 1);
			if (levelExp == nextLevelExp)
			{
				return 1f;
			}
			return (float)(exp - levelExp) / (float)(nextLevelExp - levelExp);
		}

		/// <summary>
		/// Estimates the experience that feeding materialHero gives: its exp scaled by the grade
		/// ratio percentage and truncated by integer division, plus the exp of each equipped item.
		/// For exp 950, ratio 80 and items worth 40 and 60, 950 * 80 / 100 = 760, plus 100 gives
		/// 860. With no material, the selected hero's current exp is returned; with a material, the
		/// result is the material's contribution alone.
		/// </summary>
		public int GetExpectedHeroExp(BaseHeroObject selectedHero, BaseHeroObject materialHero)
		{
			if (selectedHero == null)
			{
				return 0;
			}
			int expectedExp = selectedHero.exp;
			if (materialHero == null)
			{
				return expectedExp;
			}
			int grade = selectedHero.heroProductTable.grade;
			int materialGrade = materialHero.heroProductTable.grade;
			int heroLevelUpRatioFromGrade = HeroTable.instance.getHeroLevelUpRatioFromGrade(grade, materialGrade);
			int equipmentExp = 0;
			Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = materialHero.slotEquipmentList;
			if (slotEquipmentList != null)
			{
				foreach (KeyValuePair<HeroEquipSlotType, HeroEquipmentObject> current in slotEquipmentList)
				{
					equipmentExp += current.Value.heroEquipmentProductTable.exp;
				}
			}
			return materialHero.exp * heroLevelUpRatioFromGrade / 100 + equipmentExp;
		}

		/// <summary>
		/// Looks up the table row for the target level using targetHeroLevel - 1 as the index, so
		/// levels start at 1. A level beyond the table's count returns 0.
		/// </summary>
		public float GetHeroCombineProbility(int targetHeroLevel, int materialHeroLevel)
		{
			if (targetHeroLevel <= HeroTable.instance.heroCombineProbabilityTables.Count)
			{
				return HeroTable.instance.heroCombineProbabilityTables[targetHeroLevel - 1].GetProbability(materialHeroLevel);
			}
			return 0f;
		}

		/// <summary>
		/// Returns true as soon as any owned hero is in COMBINING state.
		/// </summary>
		public bool IsCombiningHeroExist()
		{
			using (IEnumerator<HeroObject> enumerator = this.heroObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					HeroObject current = enumerator.Current;
					if (current.state == HeroState.COMBINING)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Highest product grade in the roster, or 0 when the roster is empty.
		/// </summary>
		public int GetMaxGradeInHeroObjects()
		{
			int maxGrade = 0;
			using (IEnumerator<HeroObject> enumerator = this.heroObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					HeroObject current = enumerator.Current;
					if (current.heroProductTable.grade > maxGrade)
					{
						maxGrade = current.heroProductTable.grade;
					}
				}
			}
			return maxGrade;
		}

		/// <summary>
		/// Owned term heroes in EXPIRED_HERO state. ElementAt walks the dictionary from its start
		/// on every call, so each index costs a scan.
		/// </summary>
		private List<HeroObject> GetExpiredTermHero()
		{
			List<HeroObject> list = new List<HeroObject>();
			for (int i = 0; i < this._heroObjects.Count; i++)
			{
				if (this._heroObjects.ElementAt(i).Value.state == HeroState.EXPIRED_HERO)
				{
					if (this._heroObjects.ElementAt(i).Value.isTermHeroType)
					{
						list.Add(this._heroObjects.ElementAt(i).Value);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Queues a popup listing expired term heroes, then removes them and reports their ids to
		/// the server. The popup receives references to the hero objects, so removing them from the
		/// roster does not empty its list.
		/// </summary>
		public void CheckExpiredTermHero()
		{
			List<HeroObject> expiredTermHero = this.GetExpiredTermHero();
			if (expiredTermHero.Count > 0)
			{
				ExpiredTermHeroPopup.InitArgument initArgument = new ExpiredTermHeroPopup.InitArgument();
				initArgument.heroList = expiredTermHero;
				PopupManager.instance.Enqueue<ExpiredTermHeroPopup>(initArgument, BasePopup.PopupType.NORMAL);
				List<string> list = new List<string>();
				for (int i = 0; i < expiredTermHero.Count; i++)
				{
					list.Add(expiredTermHero[i].id);
					this.RemoveHero(expiredTermHero[i].id);
				}
				NetworkManager.instance.RequestActionLogTermHeroRemove(list);
			}
		}

		/// <summary>
		/// Non-term heroes whose isView flag is set. CheckTermGrowthHero and RefreshTermGrowthHero
		/// set this flag when a growth hero becomes permanent.
		/// </summary>
		private List<HeroObject> GetTermGrowthHeroList()
		{
			List<HeroObject> list = new List<HeroObject>();
			for (int i = 0; i < this._heroObjects.Count; i++)
			{
				HeroObject value = this._heroObjects.ElementAt(i).Value;
				if (!value.isTermHeroType && value.isView)
				{
					list.Add(value);
				}
			}
			return list;
		}

		/// <summary>
		/// Shows newly permanent growth heroes once: queues the popup, clears isView on each hero
		/// so it is not listed again, logs their ids and returns true. The popup's callback runs
		/// CheckExpiredTermHero, so the expired-term popup follows it. When nothing is listed, the
		/// method returns false and that check is not chained.
		/// </summary>
		public bool isTermGrowthHeroList()
		{
			bool result = false;
			List<HeroObject> termGrowthHeroList = this.GetTermGrowthHeroList();
			if (termGrowthHeroList.Count > 0)
			{
				GetTermGrowthHeroPopup.InitArgument initArgument = new GetTermGrowthHeroPopup.InitArgument();
				initArgument.heroList = termGrowthHeroList;
				initArgument.callback = delegate
				{
					this.CheckExpiredTermHero();
				};
				PopupManager.instance.Enqueue<GetTermGrowthHeroPopup>(initArgument, BasePopup.PopupType.NORMAL);
				List<string> list = new List<string>();
				for (int i = 0; i < termGrowthHeroList.Count; i++)
				{
					termGrowthHeroList[i].isView = false;
					list.Add(termGrowthHeroList[i].id);
				}
				NetworkManager.instance.RequestActionLogTermGrowthHeroView(list);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Turns a growth-only term hero into a permanent one once its level reaches getHeroLevel.
		/// The hero is looked up again by id, so only roster entries change. Its term type becomes
		/// NONE, isView is set for the popup, the time is stamped, any term timer is removed and
		/// collection rewards are marked.
		/// </summary>
		public void CheckTermGrowthHero(HeroObject heroObject)
		{
			if (heroObject != null)
			{
				HeroObject heroObjectByHeroID = this.GetHeroObjectByHeroID(heroObject.id);
				if (heroObjectByHeroID != null)
				{
					if (heroObjectByHeroID.isOnlyTermGrowthHeroType)
					{
						if (heroObjectByHeroID.level >= heroObjectByHeroID.getHeroLevel)
						{
							heroObjectByHeroID.termHeroType = TermHeroType.NONE;
							heroObjectByHeroID.isView = true;
							heroObjectByHeroID.term_get_ts = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
							if (TimerManager.instance.IsTimerExist(heroObjectByHeroID.GetTermTimerId()))
							{
								TimerManager.instance.RemoveTimerItem(heroObjectByHeroID.GetTermTimerId());
							}
							this.CheckCollectionObjects(heroObjectByHeroID);
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the same conversion as CheckTermGrowthHero to every owned hero.
		/// </summary>
		public void RefreshTermGrowthHero()
		{
			for (int i = 0; i < this._heroObjects.Count; i++)
			{
				HeroObject value = this._heroObjects.ElementAt(i).Value;
				if (value.isOnlyTermGrowthHeroType)
				{
					if (value.level >= value.getHeroLevel)
					{
						value.termHeroType = TermHeroType.NONE;
						value.isView = true;
						value.term_get_ts = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
						if (TimerManager.instance.IsTimerExist(value.GetTermTimerId()))
						{
							TimerManager.instance.RemoveTimerItem(value.GetTermTimerId());
						}
						this.CheckCollectionObjects(value);
					}
				}
			}
		}

		/// <summary>
		/// Opens collection rewards for the hero's type. The get reward is always opened; the max
		/// level, full slots and full max-grade slots rewards are opened when the hero meets each;
		/// and the transcend reward is opened for its step. Types with no collection entry are
		/// skipped.
		/// </summary>
		public void CheckCollectionObjects(HeroObject heroObject)
		{
			if (this.heroCollectionObjects != null)
			{
				if (this.heroCollectionObjects.ContainsKey(heroObject.heroProductTable.heroType))
				{
					this.heroCollectionObjects[heroObject.heroProductTable.heroType].SetGetRewardState(HeroCollectionObject.CompensateState.Possible);
					if (heroObject.isMaxLevel)
					{
						this.heroCollectionObjects[heroObject.heroProductTable.heroType].SetMaxLevelRewardState(HeroCollectionObject.CompensateState.Possible);
					}
					if (heroObject.isFullSlot())
					{
						this.heroCollectionObjects[heroObject.heroProductTable.heroType].SetFullEquipmentRewardState(HeroCollectionObject.CompensateState.Possible);
					}
					if (heroObject.isFullMaxGradeSlot())
					{
						this.heroCollectionObjects[heroObject.heroProductTable.heroType].SetFullMaxLevelEquipmentRewardState(HeroCollectionObject.CompensateState.Possible);
					}
					this.heroCollectionObjects[heroObject.heroProductTable.heroType].SetTranscendRewardState(HeroCollectionObject.CompensateState.Possible, heroObject.transcendStep);
				}
			}
		}

		/// <summary>
		/// Counts owned heroes of a grade in every state; the values are copied to a list first.
		/// </summary>
		public int GetHeroCountByGrade(int heroGrade)
		{
			int heroCount = 0;
			List<HeroObject> list = this._heroObjects.Values.ToList<HeroObject>();
			foreach (HeroObject current in list)
			{
				if (current.heroProductTable.grade == heroGrade)
				{
					heroCount++;
				}
			}
			return heroCount;
		}

		/// <summary>
		/// Counts transcended owned heroes of a grade.
		/// </summary>
		public int GetTranscendedHeroCountByGrade(int heroGrade)
		{
			int heroCount = 0;
			List<HeroObject> list = this._heroObjects.Values.ToList<HeroObject>();
			foreach (HeroObject current in list)
			{
				if (current.isTranscended && current.heroProductTable.grade == heroGrade)
				{
					heroCount++;
				}
			}
			return heroCount;
		}

		public int deployedHeroObjectCount
		{
			get
			{
				return this._deployedHeroObjects.Count;
			}
		}

		/// <summary>
		/// True when the dead counter equals the deployed count, including when both are zero.
		/// ResetGamePlayData sets the counter to zero, and its setter is public.
		/// </summary>
		public bool isAllDeployedHeroObjectsDead
		{
			get
			{
				return this.deployedHeroObjectCount == this.deadHeroObjectCount;
			}
		}

		/// <summary>
		/// True when exactly one hero has been deployed since the list was last cleared.
		/// </summary>
		public bool isFirstDeployHeroObject()
		{
			return this._deployedHeroObjects.Count == 1;
		}

		public int deadHeroObjectCount { get; set; }

		/// <summary>
		/// Adds a hero to the battle list, flags it as deployed and raises heroDeployedHandler. No
		/// duplicate check is made, so deploying the same hero twice lists it twice and counts it
		/// twice.
		/// </summary>
		public void DeployHero(BaseHeroObject baseHeroObject)
		{
			if (baseHeroObject == null)
			{
				return;
			}
			this._deployedHeroObjects.Add(baseHeroObject);
			baseHeroObject.isDeployed = true;
			if (this.heroDeployedHandler != null)
			{
				this.heroDeployedHandler();
			}
		}

		/// <summary>
		/// Resets the hero and takes it off the deployed list so it can be deployed again.
		/// </summary>
		public void ReviveHero(HeroObject heroObject)
		{
			if (heroObject == null)
			{
				return;
			}
			heroObject.Reset();
			this._deployedHeroObjects.Remove(heroObject);
		}

		/// <summary>
		/// Ends every deployed hero: marks live ones dead and destroys scene objects where a
		/// component remains. The entries stay in the list until ResetGamePlayData.
		/// </summary>
		public void DestroyDeployedHero()
		{
			using (List<BaseHeroObject>.Enumerator enumerator = this._deployedHeroObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BaseHeroObject current = enumerator.Current;
					if (current != null)
					{
						if (current.isAlive)
						{
							current.isAlive = false;
						}
						if (current.compHeroObject != null)
						{
							current.DestroyHeroGo();
						}
					}
				}
			}
		}

		/// <summary>
		/// Battle end: every live hero on the map ends the game (isIdle) or looks for a new target.
		/// With isIgnoreNotDeployedRootHero only deployed heroes are told.
		/// </summary>
		public void ChangAniStateIdleAllHero(bool isIgnoreNotDeployedRootHero, bool isIdle)
		{
			Player.Hero.FSM.HeroTransitionType transitionType = isIdle ? Player.Hero.FSM.HeroTransitionType.GAMEOVER : Player.Hero.FSM.HeroTransitionType.LOST_TARGET;
			// Deployed heroes come first, then owned heroes not yet deployed. When
			// isIgnoreNotDeployedRootHero is true, the filter rejects every owned hero, so only
			// the deployed list is told. The sequence is lazy, so the lambda reads the flag during
			// the loop.
			foreach (BaseHeroObject heroObject in this._deployedHeroObjects.Concat(this.heroObjects.Where(h => !isIgnoreNotDeployedRootHero && !h.isDeployed)))
			{
				if (heroObject != null && heroObject.isAlive && heroObject.compHeroObject != null && heroObject.compHeroObject.fsm != null)
				{
					heroObject.compHeroObject.fsm.PerformTransition(transitionType, true);
				}
			}
		}

		/// <summary>
		/// Starts an enhance. A null target, a null or empty material list, or a max-level target
		/// returns without calling back. The callback is stored before the roster lookup, so a
		/// target missing from the roster can report failure with nulls. The method then counts
		/// stones by grade, collects hero material ids, sums each material's value toward the
		/// target's grade, stores the state and sends the request with a marble count of zero.
		/// </summary>
		public void EnhanceHero(HeroObject target, List<IHeroEnhanceMaterial> materialList, bool isPremium, HeroData.EnhanceResultDelegate callback)
		{
			if (target == null || materialList == null || materialList.Count == 0)
			{
				return;
			}
			if (target.isMaxLevel)
			{
				return;
			}
			this._enchantResultDelegate = callback;
			HeroObject heroObjectByHeroID = this.GetHeroObjectByHeroID(target.id);
			if (heroObjectByHeroID == null)
			{
				if (this._enchantResultDelegate != null)
				{
					this._enchantResultDelegate(null, 0f, null, false);
				}
				return;
			}
			// Cleared first because the map persists between enhances, and ResponseEnhanceHero
			// clears it only after spending the stones.
			this._enhanceExpStones.Clear();
			using (List<IHeroEnhanceMaterial>.Enumerator enumerator = materialList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IHeroEnhanceMaterial current = enumerator.Current;
					if (current is ExpStone)
					{
						ExpStone expStone = current as ExpStone;
						string key = expStone.grade.ToString();
						if (this._enhanceExpStones.ContainsKey(key))
						{
							this._enhanceExpStones[key]++;
						}
						else
						{
							this._enhanceExpStones.Add(key, 1);
						}
					}
				}
			}
			List<string> list = new List<string>();
			using (List<IHeroEnhanceMaterial>.Enumerator materialEnumerator = materialList.GetEnumerator())
			{
				while (materialEnumerator.MoveNext())
				{
					IHeroEnhanceMaterial material = materialEnumerator.Current;
					if (material is HeroObject)
					{
						list.Add((material as HeroObject).id);
					}
				}
			}
			this._enhanceExpFromHero = 0;
			this._enhanceExpFromStone = 0;
			using (List<IHeroEnhanceMaterial>.Enumerator expMaterialEnumerator = materialList.GetEnumerator())
			{
				while (expMaterialEnumerator.MoveNext())
				{
					IHeroEnhanceMaterial expMaterial = expMaterialEnumerator.Current;
					if (expMaterial is ExpStone)
					{
						ExpStone materialStone = expMaterial as ExpStone;
						// Material values depend on the target's grade, so the same stone can be
						// worth different amounts for different targets.
						this._enhanceExpFromStone += materialStone.GetHeroEnhanceMaterialValue(heroObjectByHeroID.heroProductTable.grade);
					}
					else if (expMaterial is HeroObject)
					{
						HeroObject heroObject = expMaterial as HeroObject;
						this._enhanceExpFromHero += heroObject.GetHeroEnhanceMaterialValue(heroObjectByHeroID.heroProductTable.grade);
					}
				}
			}
			this._enchantTargetHeroId = target.id;
			this._enchantHeroMaterialHeroIdList = list;
			this._enchantHeroMarbleToSpend = 0;
			this._isPremiumEnchantHero = isPremium;
			NetworkManager.instance.RequestEnhanceHero(isPremium, list, 0, this._enhanceExpStones, target.id);
		}

		/// <summary>
		/// Computes the price of an enhance. The rate comes from the cost table matching the
		/// target's grade, with the last match winning; transcended heroes use the aether rate and
		/// others the nectar rate. A missing target, or a rate of zero or less, leaves both costs
		/// at 0.
		/// </summary>
		public void GetHeroEnhanceCost(BaseHeroObject targetHeroObject, int heroEnhanceExp, int stoneEnhanceExp, out int gemCost, out int resourceCost)
		{
			gemCost = 0;
			resourceCost = 0;
			float costRate = 0f;
			if (targetHeroObject == null)
			{
				return;
			}
			foreach (KeyValuePair<string, HeroEnchantCostTable> current in HeroTable.instance.heroEnchantCostTables)
			{
				HeroEnchantCostTable value = current.Value;
				if (value.grade == targetHeroObject.heroProductTable.grade)
				{
					costRate = ((!targetHeroObject.isTranscended) ? value.nectarRate : value.aetherRate);
				}
			}
			if (costRate <= 0f)
			{
				return;
			}
			// The hero exp cost is rounded up. The stone exp cost is rounded up, scaled by the
			// stone ratio percentage and truncated. With rate 0.5, hero exp 301 gives 151; stone
			// exp 200 gives 100, and a ratio of 50 makes that 50, for 201 in all.
			// CalcResourceToGem then converts that total to gems for the matching currency.
			double heroExpCost = (double)((float)heroEnhanceExp * costRate);
			int heroResourceCost = (int)Math.Ceiling(heroExpCost);
			int stoneCostRatio = (!targetHeroObject.isTranscended) ? ConfigDataTable.instance.expStoneNectarRatio : ConfigDataTable.instance.expStoneAetherRatio;
			NguiController.CostType costType = (!targetHeroObject.isTranscended) ? NguiController.CostType.NECTAR : NguiController.CostType.AETHER;
			resourceCost = heroResourceCost + (int)((float)stoneCostRatio / 100f * (float)((int)Mathf.Ceil((float)stoneEnhanceExp * costRate)));
			gemCost = Main.instance.myPlayerDataManager.playerData.basicData.CalcResourceToGem(resourceCost, costType);
		}

		/// <summary>
		/// Applies an enhance reply using the state EnhanceHero stored; heroExp is the target's new
		/// total experience. Material heroes are freed from their temple, their scene objects are
		/// destroyed and their entries removed before the product table is checked. The
		/// missing-table path therefore reports failure with the materials already gone but with no
		/// stones or currency spent.
		/// </summary>
		public void ResponseEnhanceHero(string jackpotId, string heroProductTableId, int heroExp)
		{
			string enchantTargetHeroId = this._enchantTargetHeroId;
			int enhanceExpFromHero = heroExp;
			HeroProductTable heroProductTableFromId = HeroTable.instance.GetHeroProductTableFromId(heroProductTableId);
			bool isPremiumEnchantHero = this._isPremiumEnchantHero;
			HeroObject heroObjectByHeroID = this.GetHeroObjectByHeroID(enchantTargetHeroId);
			if (heroObjectByHeroID == null)
			{
				if (this._enchantResultDelegate != null)
				{
					this._enchantResultDelegate(null, 0f, null, false);
				}
				NguiController.instance.HideProgressDialog(false);
				return;
			}
			int materialHeroCount = this._enchantHeroMaterialHeroIdList.Count;
			foreach (string current in this._enchantHeroMaterialHeroIdList)
			{
				HeroObject materialHeroObject = this.GetHeroObjectByHeroID(current);
				if (materialHeroObject != null && materialHeroObject.currentBgHeroTemple != null)
				{
					BgHeroTemple currentBgHeroTemple = materialHeroObject.currentBgHeroTemple;
					currentBgHeroTemple.currentHeroId = string.Empty;
					currentBgHeroTemple.currentHero = null;
				}
				if (materialHeroObject != null && materialHeroObject.heroObjectGo != null)
				{
					materialHeroObject.DestroyHeroGo();
				}
				this._heroObjects.Remove(current);
			}
			if (heroProductTableFromId == null)
			{
				if (this._enchantResultDelegate != null)
				{
					this._enchantResultDelegate(null, 0f, null, false);
				}
				NguiController.instance.HideProgressDialog(false);
				return;
			}
			// Stones are spent here and the map is cleared. If the method returned earlier on a
			// failed reply, the next EnhanceHero clears the map instead.
			this.playerData.expStonesData.UseExpStones(this._enhanceExpStones);
			this._enhanceExpStones.Clear();
			int gemCost = 0;
			int resourceCost = 0;
			// The price is computed from the target before its new exp is applied, so the hero's
			// transcended status at request time picks the currency.
			this.GetHeroEnhanceCost(heroObjectByHeroID, this._enhanceExpFromHero, this._enhanceExpFromStone, out gemCost, out resourceCost);
			// Premium enhances are paid in gems. Other enhances are paid in aether for transcended
			// heroes and in nectar otherwise.
			if (isPremiumEnchantHero)
			{
				this.playerData.basicData.UseGem(gemCost);
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_LEVEL_UP, gemCost, null);
				FiveRocksManager.instance.TrackEnhanceHeroGemCost(gemCost);
				if (this._enhanceExpFromStone > 0)
				{
					FiveRocksManager.instance.TrackEnhanceHeroWithExpStone(FiveRocksManager.PARAM_ENHANCE_HERO_TYPE.SPECIAL, this._enhanceExpFromStone);
				}
			}
			else
			{
				if (heroObjectByHeroID.isTranscended)
				{
					this.playerData.bgData.SpendAether(resourceCost);
				}
				else
				{
					this.playerData.bgData.SpendNectar(resourceCost);
				}
				if (this._enhanceExpFromStone > 0)
				{
					FiveRocksManager.instance.TrackEnhanceHeroWithExpStone(FiveRocksManager.PARAM_ENHANCE_HERO_TYPE.NORMAL, this._enhanceExpFromStone);
				}
			}
			this.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroEnhance", materialHeroCount);
			this.playerData.basicData.ResetHeroRankingListConnectedTime();
			// The new exp, the level-up handling and the model rebuild all run inside this branch,
			// so they take place only when a result callback is set.
			if (this._enchantResultDelegate != null)
			{
				HeroResourceTable heroResourceTable = heroObjectByHeroID.heroResourceTable;
				int level = heroObjectByHeroID.level;
				heroObjectByHeroID.exp = enhanceExpFromHero;
				// Comparing against the level read before the assignment detects a level up. A
				// level up ends any sleep and rechecks the growth-term conversion.
				if (heroObjectByHeroID.level > level)
				{
					heroObjectByHeroID.FinishSleepNow();
					this.CheckTermGrowthHero(heroObjectByHeroID);
				}
				if (heroObjectByHeroID.isMaxLevel)
				{
					this.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroLevelMax", 1);
				}
				if (!heroObjectByHeroID.isTermHeroType)
				{
					this.playerData.achievementData.UpdateAchievementCount("count_transcendLevel", heroObjectByHeroID.level);
				}
				// When the hero's current resource table differs from the one in the reply's
				// product table, the scene object is rebuilt with the old rotation, local position
				// and scale.
				if (heroObjectByHeroID.compHeroObject != null && heroResourceTable != heroProductTableFromId.heroResourceTable)
				{
					Quaternion rotation = heroObjectByHeroID.compHeroObject.transform.rotation;
					Vector3 localPosition = heroObjectByHeroID.compHeroObject.transform.localPosition;
					Vector3 localScale = heroObjectByHeroID.compHeroObject.transform.localScale;
					heroObjectByHeroID.DestroyHeroGo();
					heroObjectByHeroID.CreateHeroGo(localPosition, rotation, localScale, null, true, false);
				}
				this._enchantResultDelegate(heroObjectByHeroID, heroExp, jackpotId, isPremiumEnchantHero);
			}
			this.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.ENHANCEHERO, 1);
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Destroys the scene object if there is one, then removes the entry; an unknown id leaves
		/// the roster unchanged.
		/// </summary>
		public void DestroyHeroObject(string heroId)
		{
			HeroObject heroObjectByHeroID = this.GetHeroObjectByHeroID(heroId);
			if (heroObjectByHeroID != null && heroObjectByHeroID.heroObjectGo != null)
			{
				heroObjectByHeroID.DestroyHeroGo();
			}
			this._heroObjects.Remove(heroId);
		}

		/// <summary>
		/// Starts a combine. Null heroes, or a target already at HERO_MAX_GRADE, return false
		/// because the result's grade would be one higher. Otherwise the ids and callback are
		/// stored for ResponseCombineHero and the request is sent.
		/// </summary>
		public bool CombineHero(HeroObject target, HeroObject materialHeroObject, HeroData.CombineResultDelegate callback)
		{
			if (target == null || materialHeroObject == null)
			{
				return false;
			}
			int combinedGrade = target.heroProductTable.grade + 1;
			if (combinedGrade > HeroTable.HERO_MAX_GRADE)
			{
				return false;
			}
			this._combineResultDelegate = callback;
			this._combineTargetHeroId = target.id;
			this._combineMaterialHeroId = materialHeroObject.id;
			NetworkManager.instance.RequestCombineHero(target.id, materialHeroObject.id, new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.ResponseCombineHero));
			return true;
		}

		/// <summary>
		/// Handles the combine reply. The progress dialog is hidden first, so every exit leaves it
		/// closed. A server error, a null reply, an empty product id, or a product id whose table
		/// entry is null each call back with null. On success the new hero is created under the
		/// reply's id, and only then are the target and material destroyed.
		/// </summary>
		public void ResponseCombineHero(ServerErrorType errorType, Dictionary<string, object> dic)
		{
			NguiController.instance.HideProgressDialog(false);
			if (errorType != ServerErrorType.NONE)
			{
				if (this._combineResultDelegate != null)
				{
					this._combineResultDelegate(null);
				}
				return;
			}
			Dictionary<string, object> dictionary = dic;
			if (dictionary == null)
			{
				if (this._combineResultDelegate != null)
				{
					this._combineResultDelegate(null);
				}
				return;
			}
			string heroId = null;
			string productId = null;
			HeroProductTable heroProductTable = null;
			if (dictionary.ContainsKey("hero_uid"))
			{
				heroId = Convert.ToString(dictionary["hero_uid"]);
			}
			if (dictionary.ContainsKey("hero_producttable_id"))
			{
				productId = Convert.ToString(dictionary["hero_producttable_id"]);
				if (!string.IsNullOrEmpty(productId))
				{
					// The value from this indexer is used as returned, and only a null value is
					// treated as failure.
					heroProductTable = HeroTable.instance.heroProductTables[productId];
					if (heroProductTable == null)
					{
						if (this._combineResultDelegate != null)
						{
							this._combineResultDelegate(null);
						}
						return;
					}
				}
			}
			if (string.IsNullOrEmpty(productId))
			{
				if (this._combineResultDelegate != null)
				{
					this._combineResultDelegate(null);
				}
				return;
			}
			HeroObject heroObject = this.CreateNewHeroById(heroId, productId);
			FiveRocksManager.instance.TrackGetHero(FiveRocksManager.PARAM_GET_HERO_TYPE.COMBINE, heroObject.heroProductTable.grade);
			Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
			Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_HeroCombine", 1);
			this.DestroyHeroObject(this._combineTargetHeroId);
			this.DestroyHeroObject(this._combineMaterialHeroId);
			if (this._combineResultDelegate != null)
			{
				this._combineResultDelegate(heroObject);
			}
		}

		/// <summary>
		/// Time left until the next charge: the base time plus one interval per charge already
		/// counted, plus one more interval, minus now. With base 1000, interval 480 and 3 charges,
		/// the next charge lands at 2920; at time 2500 that leaves 420.
		/// </summary>
		public long GetRemainingTimeToNextNormalSummonCountCharge()
		{
			long rechargeTime = this.playerData.bgData.GetNormalSummonRechargeTimeFromTable() - this.playerData.vipData.normalHeroSummonCooltimeReduce;
			return this.summonBaseTime + (long)this.remainingSummonCount * rechargeTime + rechargeTime - RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		}

		/// <summary>
		/// Starts a single summon. A full roster, or a normal summon with no charges, shows a
		/// system message and returns false. The callback is stored before branching, then the
		/// first matching path runs: a pending tutorial hero summons locally, a product id in
		/// Settings sends a cheat request, and otherwise a premium or normal request goes out.
		/// </summary>
		public bool SummonHero(bool isPremium, HeroData.SummonHeroResultDelegate callback, bool isResetPremiumSummonCount = false, string discountEventId = null, int discountRate = 0)
		{
			if (this.isFull)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroInventoryFull), 5f);
				return false;
			}
			if (!isPremium && this.remainingSummonCount <= 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NoHeroCard), 5f);
				return false;
			}
			this.summonHeroResultCallback = callback;
			// The tutorial hero id is trimmed before lookup and cleared afterwards, so it is used
			// for one summon only.
			if (!string.IsNullOrEmpty(this.heroIdToSummonDuringTutorial))
			{
				string key = this.heroIdToSummonDuringTutorial.Trim();
				this.SummonHeroLocally(key, isPremium, callback);
				this.heroIdToSummonDuringTutorial = null;
				return true;
			}
			if (!string.IsNullOrEmpty(Settings.instance.heroProductIdToSummon))
			{
				NetworkManager.instance.RequestCheatSummonHero(new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonHeroByCheat), Settings.instance.heroProductIdToSummon);
				return true;
			}
			if (isPremium)
			{
				NetworkManager.instance.RequestHeroIdToSummonPremiumHero(new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonPremiumHero), isResetPremiumSummonCount, discountEventId);
			}
			else
			{
				NetworkManager.instance.RequestHeroIdToSummonNormalHero(new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonNormalHero));
			}
			return true;
		}

		/// <summary>
		/// Refuses only when the roster is full, then stores the callback and sends the request
		/// that DidSummonMultiPremiumHero answers.
		/// </summary>
		public bool SummonMultiPremiumHero(HeroData.SummonMultiHeroResultDelegate callback, string discountEventId = null)
		{
			if (this.isFull)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroInventoryFull), 5f);
				return false;
			}
			this.summonMultiHeroResultCallback = callback;
			NetworkManager.instance.RequestHeroIdToSummonMultiPremiumHero(new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonMultiPremiumHero), discountEventId);
			return true;
		}

		private bool IsSummonHeroLocally()
		{
			return false;
		}

		/// <summary>
		/// Handles the cheat summon reply. errorType is not checked. A hero is created when a
		/// product id is present, and the callback runs either way, with null when no hero was
		/// created.
		/// </summary>
		public void DidSummonHeroByCheat(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			string productId = null;
			string heroId = null;
			if (dicData != null)
			{
				if (dicData.ContainsKey("hero_uid"))
				{
					heroId = dicData.GetString("hero_uid");
				}
				if (dicData.ContainsKey("hero_producttable_id"))
				{
					productId = dicData.GetString("hero_producttable_id");
				}
			}
			HeroObject heroObject = null;
			if (!string.IsNullOrEmpty(productId))
			{
				heroObject = this.CreateNewHeroById(heroId, productId);
				productId = null;
			}
			if (this.summonHeroResultCallback != null)
			{
				this.summonHeroResultCallback(heroObject);
			}
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Normal summon reply. On a server error it returns without calling back or hiding the
		/// dialog. The daily mission count goes up even when the reply has no product id, and the
		/// build HUD's summon count is refreshed.
		/// </summary>
		public void DidSummonNormalHero(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			string productId = null;
			string heroId = null;
			if (dicData != null)
			{
				if (dicData.ContainsKey("hero_uid"))
				{
					heroId = dicData.GetString("hero_uid");
				}
				if (dicData.ContainsKey("hero_producttable_id"))
				{
					productId = dicData.GetString("hero_producttable_id");
				}
				if (dicData.ContainsKey("normal_summon_basetime"))
				{
					// A new base time from the server restarts the charge count that
					// remainingSummonCount derives from it.
					this._summonBaseTime = dicData.GetLong("normal_summon_basetime");
				}
			}
			HeroObject heroObject = null;
			if (!string.IsNullOrEmpty(productId))
			{
				heroObject = this.CreateNewHeroById(heroId, productId);
				productId = null;
				FiveRocksManager.instance.TrackGetHero(FiveRocksManager.PARAM_GET_HERO_TYPE.NORMAL_SUMMON, heroObject.heroProductTable.grade);
				Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
			}
			Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.SUMMONHERO, 1);
			if (this.summonHeroResultCallback != null)
			{
				this.summonHeroResultCallback(heroObject);
			}
			NguiController.instance.buildHud.GetComponent<BuildHud>().CheckSummonCount();
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Premium summon reply. The gem cost, premium count and fixed summon points come from the
		/// server. Gems are spent, and the server's premium count adopted, only when the cost is
		/// above zero.
		/// </summary>
		public void DidSummonPremiumHero(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			int gemCost = 0;
			string productId = null;
			string heroId = null;
			int premiumSummonCountFromServer = 0;
			if (dicData != null)
			{
				if (dicData.ContainsKey("hero_uid"))
				{
					heroId = Convert.ToString(dicData["hero_uid"]);
				}
				if (dicData.ContainsKey("hero_producttable_id"))
				{
					productId = Convert.ToString(dicData["hero_producttable_id"]);
				}
				if (dicData.ContainsKey("gem_cost"))
				{
					gemCost = Convert.ToInt32(dicData["gem_cost"]);
				}
				if (dicData.ContainsKey("premium_summon_count"))
				{
					premiumSummonCountFromServer = Convert.ToInt32(dicData["premium_summon_count"]);
				}
				if (dicData.ContainsKey("grade_5_fixed_summon_point"))
				{
					this.grade_5_fixed_summon_point = Convert.ToInt32(dicData["grade_5_fixed_summon_point"]);
				}
				if (dicData.ContainsKey("grade_6_fixed_summon_point"))
				{
					this.grade_6_fixed_summon_point = Convert.ToInt32(dicData["grade_6_fixed_summon_point"]);
				}
			}
			if (gemCost > 0)
			{
				this.premiumSummonCount = premiumSummonCountFromServer;
				this.playerData.basicData.UseGem(gemCost);
				// The discount event is looked up only for tracking. When it has no event id, a
				// probability summon event is tried instead.
				RenriVo.Manager.EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_HEROSUMMON, false, null, 1);
				if (appliedEvent.eventId == null)
				{
					appliedEvent = EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.PROBABILITY_SUMMON, false, null, 1);
				}
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HERO_PREMIUM_SUMMON, gemCost, appliedEvent.eventId);
				FiveRocksManager.instance.TrackSummonHeroGemCost(gemCost);
			}
			HeroObject heroObject = null;
			if (!string.IsNullOrEmpty(productId))
			{
				heroObject = this.CreateNewHeroById(heroId, productId);
				productId = null;
				FiveRocksManager.instance.TrackGetHero(FiveRocksManager.PARAM_GET_HERO_TYPE.PREMIUM_SUMMON, heroObject.heroProductTable.grade);
				Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
			}
			Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.SUMMONHERO, 1);
			if (this.summonHeroResultCallback != null)
			{
				this.summonHeroResultCallback(heroObject);
			}
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Multi premium reply. Each entry in summoned_list needs UID and PID, and the PID must
		/// exist in the product tables. A single bad entry sets hasInvalidEntry, and the method
		/// then returns before spending gems or creating any hero, without calling back. A
		/// bonus_hero entry is appended after the list without that table check.
		/// </summary>
		public void DidSummonMultiPremiumHero(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			int gemCost = 0;
			bool hasInvalidEntry = false;
			List<HeroObject> list = new List<HeroObject>();
			List<Dictionary<string, string>> summonedHeroInfos = new List<Dictionary<string, string>>();
			Dictionary<string, string> item = new Dictionary<string, string>();
			if (dicData != null)
			{
				if (dicData.ContainsKey("summoned_list"))
				{
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					List<object> summonedList = new List<object>();
					summonedList = (dicData["summoned_list"] as List<object>);
					using (List<object>.Enumerator enumerator = summonedList.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							object current = enumerator.Current;
							Dictionary<string, object> summonedDic = current as Dictionary<string, object>;
							dictionary = new Dictionary<string, string>();
							if (summonedDic.ContainsKey("UID") && summonedDic.ContainsKey("PID"))
							{
								if (!HeroTable.instance.heroProductTables.ContainsKey(summonedDic.GetString("PID")))
								{
									hasInvalidEntry = true;
								}
								else
								{
									dictionary.Add("UID", summonedDic.GetString("UID"));
									dictionary.Add("PID", summonedDic.GetString("PID"));
									// IS_FIXED is kept as the text of a bool and read back with
									// GetBool when the hero is created; a missing key counts as
									// false.
									bool @bool = (!summonedDic.ContainsKey("IS_FIXED")) ? false : summonedDic.GetBool("IS_FIXED");
									dictionary.Add("IS_FIXED", @bool.ToString());
									summonedHeroInfos.Add(dictionary);
								}
							}
							else
							{
								hasInvalidEntry = true;
							}
						}
					}
					if (dicData.ContainsKey("gem_cost"))
					{
						gemCost = Convert.ToInt32(dicData["gem_cost"]);
					}
				}
				if (dicData.ContainsKey("bonus_hero"))
				{
					Dictionary<string, object> bonusHeroDic = dicData["bonus_hero"] as Dictionary<string, object>;
					item = new Dictionary<string, string>();
					item.Add("UID", bonusHeroDic.GetString("UID"));
					item.Add("PID", bonusHeroDic.GetString("PID"));
					bool isBonusHeroFixed = (!bonusHeroDic.ContainsKey("IS_FIXED")) ? false : bonusHeroDic.GetBool("IS_FIXED");
					item.Add("IS_FIXED", isBonusHeroFixed.ToString());
					summonedHeroInfos.Add(item);
				}
				// gem_cost is read again here for every reply, so this value replaces the one read
				// inside the summoned_list block.
				if (dicData.ContainsKey("gem_cost"))
				{
					gemCost = dicData.GetInt("gem_cost");
				}
				if (dicData.ContainsKey("grade_5_fixed_summon_point"))
				{
					this.grade_5_fixed_summon_point = Convert.ToInt32(dicData["grade_5_fixed_summon_point"]);
				}
				if (dicData.ContainsKey("grade_6_fixed_summon_point"))
				{
					this.grade_6_fixed_summon_point = Convert.ToInt32(dicData["grade_6_fixed_summon_point"]);
				}
			}
			int grade6Count = 0;
			int grade5Count = 0;
			if (hasInvalidEntry)
			{
				return;
			}
			if (gemCost > 0)
			{
				this.playerData.basicData.UseGem(gemCost);
				RenriVo.Manager.EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_HEROSUMMON, false, null, 1);
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.TEN_PREMIUM_SUMMON, gemCost, appliedEvent.eventId);
				FiveRocksManager.instance.TrackSummonHeroGemCost(gemCost);
			}
			foreach (Dictionary<string, string> summonedHeroInfo in summonedHeroInfos)
			{
				HeroObject heroObject = null;
				string key = summonedHeroInfo["PID"];
				string heroId = summonedHeroInfo["UID"];
				if (!string.IsNullOrEmpty(key))
				{
					HeroProductTable heroProductTableFromId = HeroTable.instance.GetHeroProductTableFromId(key);
					if (heroProductTableFromId != null)
					{
						// LEGEND and ELITE results are counted only for the tracking call.
						if (heroProductTableFromId.grade == (int)HeroGrade.LEGEND)
						{
							grade6Count++;
						}
						else if (heroProductTableFromId.grade == (int)HeroGrade.ELITE)
						{
							grade5Count++;
						}
					}
					heroProductTableFromId = null;
					heroObject = this.CreateNewHeroById(heroId, key);
					heroObject.isFixedHero = summonedHeroInfo.GetBool("IS_FIXED");
					list.Add(heroObject);
					key = null;
					Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
				}
			}
			// The daily mission count rises by a fixed 11, whatever number of heroes the reply
			// held.
			Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.SUMMONHERO, 11);
			FiveRocksManager.instance.Track10PremiumSummon(grade6Count, grade5Count, gemCost);
			if (this.summonMultiHeroResultCallback != null)
			{
				this.summonMultiHeroResultCallback(list);
			}
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Voucher summon. Refuses a null voucher or a full roster, and keeps the voucher so the
		/// reply can remove it from the inbox.
		/// </summary>
		public bool SummonHeroWithVoucher(InboxItemHeroVoucher voucher, bool isFromIngameInboxItem, HeroData.SummonHeroResultDelegate callback)
		{
			if (voucher == null)
			{
				return false;
			}
			if (this.isFull)
			{
				return false;
			}
			this.summonHeroResultCallback = callback;
			this._inboxItemHeroVoucher = voucher;
			NetworkManager.instance.RequestHeroIdToSummonWithVoucher(voucher.id, isFromIngameInboxItem, new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonHeroWithVoucher));
			return true;
		}

		/// <summary>
		/// Voucher reply. Creates the hero when a product id is present, and removes the voucher
		/// from the inbox either way before calling back.
		/// </summary>
		public void DidSummonHeroWithVoucher(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			string productId = null;
			string heroId = null;
			if (dicData != null)
			{
				if (dicData.ContainsKey("hero_uid"))
				{
					heroId = Convert.ToString(dicData["hero_uid"]);
				}
				if (dicData.ContainsKey("hero_producttable_id"))
				{
					productId = Convert.ToString(dicData["hero_producttable_id"]);
				}
			}
			HeroObject heroObject = null;
			if (!string.IsNullOrEmpty(productId))
			{
				heroObject = this.CreateNewHeroById(heroId, productId);
				productId = null;
				FiveRocksManager.instance.TrackGetHero(FiveRocksManager.PARAM_GET_HERO_TYPE.VOUCHER, heroObject.heroProductTable.grade);
				Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
			}
			this.playerData.inboxData.RemoveInboxItem(this._inboxItemHeroVoucher, true);
			this._inboxItemHeroVoucher = null;
			if (this.summonHeroResultCallback != null)
			{
				this.summonHeroResultCallback(heroObject);
			}
			NguiController.instance.HideProgressDialog(false);
		}

		public bool SummonHeroWithHeroGift(InboxItemHeroGift heroGift, bool isFromIngameInboxItem, HeroData.SummonHeroResultDelegate callback)
		{
			if (heroGift == null)
			{
				return false;
			}
			if (this.isFull)
			{
				return false;
			}
			this.summonHeroResultCallback = callback;
			this._inboxItemHeroGift = heroGift;
			NetworkManager.instance.RequestHeroIdToSummonWithHeroGift(heroGift.id, isFromIngameInboxItem, new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonHeroWithHeroGift));
			return true;
		}

		/// <summary>
		/// Hero gift reply. Besides the id and product, the reply can carry a transcend step,
		/// equipment per slot, a limited flag and a term flag. Slot values that are not
		/// dictionaries are skipped, and each field present overrides the new equipment object's
		/// default.
		/// </summary>
		public void DidSummonHeroWithHeroGift(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			string productId = null;
			string heroId = null;
			bool isLimitedHero = false;
			bool isTermHero = false;
			int heroTranscendStep = 0;
			Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();
			if (dicData != null)
			{
				if (dicData.ContainsKey("hero_uid"))
				{
					heroId = Convert.ToString(dicData["hero_uid"]);
				}
				if (dicData.ContainsKey("hero_producttable_id"))
				{
					productId = Convert.ToString(dicData["hero_producttable_id"]);
				}
				if (dicData.ContainsKey("transcend"))
				{
					heroTranscendStep = dicData.GetInt("transcend");
				}
				if (dicData.ContainsKey("equipments"))
				{
					Dictionary<string, object> slotDic = dicData.GetObject("equipments") as Dictionary<string, object>;
					foreach (KeyValuePair<string, object> slot in slotDic)
					{
						// Slot names are upper-cased and parsed to HeroEquipSlotType; Enum.Parse
						// throws on a name that matches no member.
						HeroEquipSlotType slotType = (HeroEquipSlotType)((int)Enum.Parse(typeof(HeroEquipSlotType), slot.Key.ToUpper()));
						Dictionary<string, object> equipmentDic = slot.Value as Dictionary<string, object>;
						if (equipmentDic != null)
						{
							HeroEquipmentObject heroEquipmentObject = new HeroEquipmentObject();
							if (equipmentDic.ContainsKey("PID"))
							{
								string equipmentProductId = equipmentDic.GetString("PID");
								HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.heroEquipmentProductTables[equipmentProductId];
								if (heroEquipmentProductTable != null)
								{
									heroEquipmentObject.heroEquipmentProductTable = heroEquipmentProductTable;
								}
							}
							if (equipmentDic.ContainsKey("UP_LV"))
							{
								heroEquipmentObject.upgradeLevel = equipmentDic.GetInt("UP_LV");
							}
							if (equipmentDic.ContainsKey("SPEED"))
							{
								heroEquipmentObject.wingSpeedBase = equipmentDic.GetFloat("SPEED");
							}
							if (equipmentDic.ContainsKey("HP"))
							{
								heroEquipmentObject.wingHpBase = equipmentDic.GetInt("HP");
							}
							if (equipmentDic.ContainsKey("DAMAGE"))
							{
								heroEquipmentObject.wingDamageBase = equipmentDic.GetInt("DAMAGE");
							}
							slotEquipmentList.Add(slotType, heroEquipmentObject);
						}
					}
				}
				if (dicData.ContainsKey("is_limited"))
				{
					isLimitedHero = dicData.GetBool("is_limited");
				}
				if (dicData.ContainsKey("term"))
				{
					isTermHero = dicData.GetBool("term");
				}
			}
			HeroObject heroObject = null;
			if (!string.IsNullOrEmpty(productId))
			{
				heroObject = this.CreateNewHeroById(heroId, productId);
				// Init runs again with the equipment map parsed from the reply.
				heroObject.Init(heroId, this, heroObject.heroProductTable, slotEquipmentList, string.Empty);
				heroObject.isLimited = isLimitedHero;
				heroObject.transcendStep = heroTranscendStep;
				if (isTermHero)
				{
					heroObject.termHeroType = TermHeroType.TERM;
				}
				productId = null;
			}
			this.playerData.inboxData.RemoveInboxItem(this._inboxItemHeroGift, true);
			this._inboxItemHeroGift = null;
			if (this.summonHeroResultCallback != null)
			{
				this.summonHeroResultCallback(heroObject);
			}
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Term hero summon. A full roster is refused unless a term hero of the same type is
		/// already owned, since the reply can then renew that hero instead of adding one.
		/// </summary>
		public bool SummonHeroWithTermHero(InboxItemTermHero termHero, bool isFromIngameInboxItem, HeroData.SummonHeroResultDelegate callback)
		{
			if (termHero == null)
			{
				return false;
			}
			bool hasSameTypeTermHero = false;
			foreach (KeyValuePair<string, HeroObject> current in this._heroObjects)
			{
				if (current.Value.heroProductTable.heroType == termHero.tid && current.Value.isTermHeroType)
				{
					hasSameTypeTermHero = true;
					break;
				}
			}
			if (this.isFull && !hasSameTypeTermHero)
			{
				return false;
			}
			this.summonHeroResultCallback = callback;
			this._inboxItemTermHero = termHero;
			NetworkManager.instance.RequestHeroIdToSummonWithTermHero(termHero.id, isFromIngameInboxItem, new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonHeroWithTermHero));
			return true;
		}

		/// <summary>
		/// Term hero reply. It is a renewal when an owned TERM hero has the reply's id and
		/// transcend step; then no hero is created, equipment is not parsed, and the owned hero's
		/// term times and step are updated. Otherwise a new TERM hero is created with the parsed
		/// equipment.
		/// </summary>
		public void DidSummonHeroWithTermHero(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			string productId = null;
			string heroId = null;
			long term_start_ts = 0L;
			long term_end_ts = 0L;
			bool isRenewal = false;
			int heroTranscendStep = 0;
			Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();
			if (dicData != null)
			{
				if (dicData.ContainsKey("hero_uid"))
				{
					heroId = Convert.ToString(dicData["hero_uid"]);
				}
				if (dicData.ContainsKey("hero_producttable_id"))
				{
					productId = Convert.ToString(dicData["hero_producttable_id"]);
				}
				if (dicData.ContainsKey("transcend"))
				{
					heroTranscendStep = dicData.GetInt("transcend");
				}
				using (Dictionary<string, HeroObject>.Enumerator enumerator = this._heroObjects.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, HeroObject> current = enumerator.Current;
						if (current.Value.isTermHeroType && current.Value.termHeroType == TermHeroType.TERM && current.Value.id == heroId && current.Value.transcendStep == heroTranscendStep)
						{
							isRenewal = true;
							break;
						}
					}
				}
				if (!isRenewal && dicData.ContainsKey("equipments"))
				{
					Dictionary<string, object> slotDic = dicData.GetObject("equipments") as Dictionary<string, object>;
					foreach (KeyValuePair<string, object> slot in slotDic)
					{
						HeroEquipSlotType slotType = (HeroEquipSlotType)((int)Enum.Parse(typeof(HeroEquipSlotType), slot.Key.ToUpper()));
						Dictionary<string, object> equipmentDic = slot.Value as Dictionary<string, object>;
						if (equipmentDic != null)
						{
							HeroEquipmentObject heroEquipmentObject = new HeroEquipmentObject();
							if (equipmentDic.ContainsKey("PID"))
							{
								string equipmentProductId = equipmentDic.GetString("PID");
								HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.heroEquipmentProductTables[equipmentProductId];
								if (heroEquipmentProductTable != null)
								{
									heroEquipmentObject.heroEquipmentProductTable = heroEquipmentProductTable;
								}
							}
							if (equipmentDic.ContainsKey("UP_LV"))
							{
								heroEquipmentObject.upgradeLevel = equipmentDic.GetInt("UP_LV");
							}
							if (equipmentDic.ContainsKey("SPEED"))
							{
								heroEquipmentObject.wingSpeedBase = equipmentDic.GetFloat("SPEED");
							}
							if (equipmentDic.ContainsKey("HP"))
							{
								heroEquipmentObject.wingHpBase = equipmentDic.GetInt("HP");
							}
							if (equipmentDic.ContainsKey("DAMAGE"))
							{
								heroEquipmentObject.wingDamageBase = equipmentDic.GetInt("DAMAGE");
							}
							slotEquipmentList.Add(slotType, heroEquipmentObject);
						}
					}
				}
				if (dicData.ContainsKey("term_start_ts"))
				{
					term_start_ts = dicData.GetLong("term_start_ts");
				}
				if (dicData.ContainsKey("term_end_ts"))
				{
					term_end_ts = dicData.GetLong("term_end_ts");
				}
			}
			HeroObject heroObject = null;
			if (!string.IsNullOrEmpty(productId) && !isRenewal)
			{
				heroObject = this.CreateNewHeroById(heroId, productId);
				heroObject.Init(heroId, this, heroObject.heroProductTable, slotEquipmentList, string.Empty);
				heroObject.term_start_ts = term_start_ts;
				heroObject.term_end_ts = term_end_ts;
				heroObject.termHeroType = TermHeroType.TERM;
				heroObject.transcendStep = heroTranscendStep;
				productId = null;
			}
			else
			{
				heroObject = this.GetHeroObjectByHeroID(heroId);
				heroObject.term_start_ts = term_start_ts;
				heroObject.term_end_ts = term_end_ts;
				heroObject.transcendStep = heroTranscendStep;
			}
			// For a hero in the roster under this id, any running term timer is removed,
			// EXPIRED_HERO is lifted to IDLE and the new term times are written, so a renewed hero
			// is usable again until its new end time.
			if (this._heroObjects.ContainsKey(heroId))
			{
				if (TimerManager.instance.IsTimerExist(this._heroObjects[heroId].GetTermTimerId()))
				{
					TimerManager.instance.RemoveTimerItem(this._heroObjects[heroId].GetTermTimerId());
				}
				if (this._heroObjects[heroId].state == HeroState.EXPIRED_HERO)
				{
					this._heroObjects[heroId].state = HeroState.IDLE;
				}
				this._heroObjects[heroId].term_start_ts = term_start_ts;
				this._heroObjects[heroId].term_end_ts = term_end_ts;
			}
			this.playerData.inboxData.RemoveInboxItem(this._inboxItemTermHero, true);
			this._inboxItemTermHero = null;
			if (this.summonHeroResultCallback != null)
			{
				this.summonHeroResultCallback(heroObject);
			}
			NguiController.instance.HideProgressDialog(false);
		}

		public bool SummonHeroWithTermHeroVoucher(InboxItemTermHeroVoucher voucher, bool isFromIngameInboxItem, HeroData.SummonHeroResultDelegate callback)
		{
			if (voucher == null)
			{
				return false;
			}
			if (this.isFull)
			{
				return false;
			}
			this.summonHeroResultCallback = callback;
			this._inboxItemTermHeroVoucher = voucher;
			NetworkManager.instance.RequestHeroIdToSummonWithTermHeroVoucher(voucher.id, isFromIngameInboxItem, new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonHeroWithTermHeroVoucher));
			return true;
		}

		/// <summary>
		/// Term hero voucher reply. If a term hero with the same product id is already owned, the
		/// last one found marks this as a renewal, and only term times are read. The later lookup
		/// uses the reply's hero_uid, not the owned hero's key. Without an owned match, equipment
		/// and times are read and a new TERM hero is created.
		/// </summary>
		public void DidSummonHeroWithTermHeroVoucher(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			string productId = null;
			string heroId = null;
			long term_start_ts = 0L;
			long term_end_ts = 0L;
			string ownedTermHeroId = null;
			Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();
			if (dicData != null)
			{
				if (dicData.ContainsKey("hero_uid"))
				{
					heroId = Convert.ToString(dicData["hero_uid"]);
				}
				if (dicData.ContainsKey("hero_producttable_id"))
				{
					productId = Convert.ToString(dicData["hero_producttable_id"]);
				}
				using (Dictionary<string, HeroObject>.Enumerator enumerator = this._heroObjects.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, HeroObject> current = enumerator.Current;
						if (productId == current.Value.heroProductTable.id && current.Value.isTermHeroType)
						{
							ownedTermHeroId = current.Key;
						}
					}
				}
				if (ownedTermHeroId != null)
				{
					if (dicData.ContainsKey("term_start_ts"))
					{
						term_start_ts = dicData.GetLong("term_start_ts");
					}
					if (dicData.ContainsKey("term_end_ts"))
					{
						term_end_ts = dicData.GetLong("term_end_ts");
					}
				}
				else
				{
					if (dicData.ContainsKey("equipments"))
					{
						Dictionary<string, object> slotDic = dicData.GetObject("equipments") as Dictionary<string, object>;
						foreach (KeyValuePair<string, object> slot in slotDic)
						{
							HeroEquipSlotType slotType = (HeroEquipSlotType)((int)Enum.Parse(typeof(HeroEquipSlotType), slot.Key.ToUpper()));
							Dictionary<string, object> equipmentDic = slot.Value as Dictionary<string, object>;
							if (equipmentDic != null)
							{
								HeroEquipmentObject heroEquipmentObject = new HeroEquipmentObject();
								if (equipmentDic.ContainsKey("PID"))
								{
									string equipmentProductId = equipmentDic.GetString("PID");
									HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.heroEquipmentProductTables[equipmentProductId];
									if (heroEquipmentProductTable != null)
									{
										heroEquipmentObject.heroEquipmentProductTable = heroEquipmentProductTable;
									}
								}
								if (equipmentDic.ContainsKey("UP_LV"))
								{
									heroEquipmentObject.upgradeLevel = equipmentDic.GetInt("UP_LV");
								}
								if (equipmentDic.ContainsKey("SPEED"))
								{
									heroEquipmentObject.wingSpeedBase = equipmentDic.GetFloat("SPEED");
								}
								if (equipmentDic.ContainsKey("HP"))
								{
									heroEquipmentObject.wingHpBase = equipmentDic.GetInt("HP");
								}
								if (equipmentDic.ContainsKey("DAMAGE"))
								{
									heroEquipmentObject.wingDamageBase = equipmentDic.GetInt("DAMAGE");
								}
								slotEquipmentList.Add(slotType, heroEquipmentObject);
							}
						}
					}
					if (dicData.ContainsKey("term_start_ts"))
					{
						term_start_ts = dicData.GetLong("term_start_ts");
					}
					if (dicData.ContainsKey("term_end_ts"))
					{
						term_end_ts = dicData.GetLong("term_end_ts");
					}
				}
			}
			HeroObject heroObject = null;
			if (!string.IsNullOrEmpty(productId) && ownedTermHeroId == null)
			{
				heroObject = this.CreateNewHeroById(heroId, productId);
				heroObject.Init(heroId, this, heroObject.heroProductTable, slotEquipmentList, string.Empty);
				heroObject.term_start_ts = term_start_ts;
				heroObject.term_end_ts = term_end_ts;
				heroObject.termHeroType = TermHeroType.TERM;
				productId = null;
			}
			else
			{
				heroObject = this.GetHeroObjectByHeroID(heroId);
			}
			if (this._heroObjects.ContainsKey(heroId))
			{
				if (TimerManager.instance.IsTimerExist(this._heroObjects[heroId].GetTermTimerId()))
				{
					TimerManager.instance.RemoveTimerItem(this._heroObjects[heroId].GetTermTimerId());
				}
				if (this._heroObjects[heroId].state == HeroState.EXPIRED_HERO)
				{
					this._heroObjects[heroId].state = HeroState.IDLE;
				}
				this._heroObjects[heroId].term_start_ts = term_start_ts;
				this._heroObjects[heroId].term_end_ts = term_end_ts;
			}
			this.playerData.inboxData.RemoveInboxItem(this._inboxItemTermHeroVoucher, true);
			this._inboxItemTermHeroVoucher = null;
			if (this.summonHeroResultCallback != null)
			{
				this.summonHeroResultCallback(heroObject);
			}
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Growth term summon. It follows the same fullness rule as the term hero path and stores
		/// the item in _inboxItemTermHero, the field the term hero path also uses.
		/// </summary>
		public bool SummonHeroWithTermGrowthHero(InboxItemTermGrowthHero termHero, bool isFromIngameInboxItem, HeroData.SummonHeroResultDelegate callback)
		{
			if (termHero == null)
			{
				return false;
			}
			bool hasSameTypeTermHero = false;
			foreach (KeyValuePair<string, HeroObject> current in this._heroObjects)
			{
				if (current.Value.heroProductTable.heroType == termHero.tid && current.Value.isTermHeroType)
				{
					hasSameTypeTermHero = true;
					break;
				}
			}
			if (this.isFull && !hasSameTypeTermHero)
			{
				return false;
			}
			this.summonHeroResultCallback = callback;
			this._inboxItemTermHero = termHero;
			NetworkManager.instance.RequestHeroIdToSummonWithTermGrowthHero(termHero.id, isFromIngameInboxItem, new RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary(this.DidSummonHeroWithTermGrowthHero));
			return true;
		}

		/// <summary>
		/// Growth term reply. getHeroLevel defaults to 30 when need_level is absent. A renewal
		/// requires an owned TERM_GROWTH hero with the reply's id and transcend step, and only
		/// updates term times. Otherwise a new TERM_GROWTH hero is created with its equipment,
		/// level goal and step. The tracking call reads heroObject's product table, so a hero must
		/// exist by that point.
		/// </summary>
		public void DidSummonHeroWithTermGrowthHero(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.NONE)
			{
				return;
			}
			string productId = null;
			string heroId = null;
			long term_start_ts = 0L;
			long term_end_ts = 0L;
			bool isRenewal = false;
			int getHeroLevel = 30;
			int heroTranscendStep = 0;
			Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();
			if (dicData != null)
			{
				if (dicData.ContainsKey("hero_uid"))
				{
					heroId = Convert.ToString(dicData["hero_uid"]);
				}
				if (dicData.ContainsKey("hero_producttable_id"))
				{
					productId = Convert.ToString(dicData["hero_producttable_id"]);
				}
				if (dicData.ContainsKey("transcend"))
				{
					heroTranscendStep = dicData.GetInt("transcend");
				}
				using (Dictionary<string, HeroObject>.Enumerator enumerator = this._heroObjects.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, HeroObject> current = enumerator.Current;
						if (current.Value.isTermHeroType && current.Value.termHeroType == TermHeroType.TERM_GROWTH && current.Value.id == heroId && current.Value.transcendStep == heroTranscendStep)
						{
							isRenewal = true;
							break;
						}
					}
				}
				if (dicData.ContainsKey("need_level"))
				{
					getHeroLevel = dicData.GetInt("need_level");
				}
				if (dicData.ContainsKey("term_start_ts"))
				{
					term_start_ts = dicData.GetLong("term_start_ts");
				}
				if (dicData.ContainsKey("term_end_ts"))
				{
					term_end_ts = dicData.GetLong("term_end_ts");
				}
				if (!isRenewal && dicData.ContainsKey("equipments"))
				{
					Dictionary<string, object> slotDic = dicData.GetObject("equipments") as Dictionary<string, object>;
					foreach (KeyValuePair<string, object> slot in slotDic)
					{
						HeroEquipSlotType slotType = (HeroEquipSlotType)((int)Enum.Parse(typeof(HeroEquipSlotType), slot.Key.ToUpper()));
						Dictionary<string, object> equipmentDic = slot.Value as Dictionary<string, object>;
						if (equipmentDic != null)
						{
							HeroEquipmentObject heroEquipmentObject = new HeroEquipmentObject();
							if (equipmentDic.ContainsKey("PID"))
							{
								string equipmentProductId = equipmentDic.GetString("PID");
								HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.heroEquipmentProductTables[equipmentProductId];
								if (heroEquipmentProductTable != null)
								{
									heroEquipmentObject.heroEquipmentProductTable = heroEquipmentProductTable;
								}
							}
							if (equipmentDic.ContainsKey("UP_LV"))
							{
								heroEquipmentObject.upgradeLevel = equipmentDic.GetInt("UP_LV");
							}
							if (equipmentDic.ContainsKey("SPEED"))
							{
								heroEquipmentObject.wingSpeedBase = equipmentDic.GetFloat("SPEED");
							}
							if (equipmentDic.ContainsKey("HP"))
							{
								heroEquipmentObject.wingHpBase = equipmentDic.GetInt("HP");
							}
							if (equipmentDic.ContainsKey("DAMAGE"))
							{
								heroEquipmentObject.wingDamageBase = equipmentDic.GetInt("DAMAGE");
							}
							slotEquipmentList.Add(slotType, heroEquipmentObject);
						}
					}
				}
			}
			HeroObject heroObject = null;
			if (!string.IsNullOrEmpty(productId) && !isRenewal)
			{
				heroObject = this.CreateNewHeroById(heroId, productId);
				heroObject.Init(heroId, this, heroObject.heroProductTable, slotEquipmentList, string.Empty);
				heroObject.term_start_ts = term_start_ts;
				heroObject.term_end_ts = term_end_ts;
				heroObject.termHeroType = TermHeroType.TERM_GROWTH;
				heroObject.getHeroLevel = getHeroLevel;
				heroObject.transcendStep = heroTranscendStep;
				productId = null;
			}
			else
			{
				heroObject = this.GetHeroObjectByHeroID(heroId);
				heroObject.term_start_ts = term_start_ts;
				heroObject.term_end_ts = term_end_ts;
			}
			if (this._heroObjects.ContainsKey(heroId))
			{
				if (TimerManager.instance.IsTimerExist(this._heroObjects[heroId].GetTermTimerId()))
				{
					TimerManager.instance.RemoveTimerItem(this._heroObjects[heroId].GetTermTimerId());
				}
				if (this._heroObjects[heroId].state == HeroState.EXPIRED_HERO)
				{
					this._heroObjects[heroId].state = HeroState.IDLE;
				}
				this._heroObjects[heroId].term_start_ts = term_start_ts;
				this._heroObjects[heroId].term_end_ts = term_end_ts;
			}
			this.playerData.inboxData.RemoveInboxItem(this._inboxItemTermHero, true);
			this._inboxItemTermHero = null;
			FiveRocksManager.instance.TrackGetTermGrowthHero(heroObject.heroProductTable.heroType, Main.instance.myPlayerDataManager.playerData.basicData.level);
			if (this.summonHeroResultCallback != null)
			{
				this.summonHeroResultCallback(heroObject);
			}
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Creates a hero from a product id without a server round trip. Ids not in the product
		/// tables do nothing, and the callback is not called. A premium summon raises
		/// premiumSummonCount. The hero is created in the local player's hero data.
		/// </summary>
		private void SummonHeroLocally(string heroIdToSummonId, bool isPremium, HeroData.SummonHeroResultDelegate summonHeroResultCallback)
		{
			if (string.IsNullOrEmpty(heroIdToSummonId))
			{
				return;
			}
			if (HeroTable.instance.heroProductTables.ContainsKey(heroIdToSummonId))
			{
				if (isPremium)
				{
					this.premiumSummonCount++;
				}
				HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateNewHero(heroIdToSummonId);
				if (summonHeroResultCallback != null)
				{
					summonHeroResultCallback(heroObject);
				}
			}
		}

		/// <summary>
		/// Premium price by tier. Tiers are sorted by count ascending, and the first whose count is
		/// at least summonCount is used; if none is, the last tier is used. With tiers at counts
		/// 10, 50 and 100, a summonCount of 30 uses the 50 tier and 150 uses the 100 tier. No
		/// tiers, or a non-premium summon, give 0. A positive discountRate is applied through
		/// EventManager.
		/// </summary>
		public int GetHeroSummonCost(bool isPremium, int summonCount, int discountRate = 0)
		{
			int result = 0;
			if (isPremium)
			{
				List<HeroPremiumSummonCostTable> list = HeroTable.instance.heroPremiumSummonCostTables.Values.ToList<HeroPremiumSummonCostTable>();
				list.Sort((HeroPremiumSummonCostTable cmp1, HeroPremiumSummonCostTable cmp2) => cmp1.count.CompareTo(cmp2.count));
				HeroPremiumSummonCostTable heroPremiumSummonCostTable = null;
				for (int i = 0; i < list.Count; i++)
				{
					HeroPremiumSummonCostTable candidateTier = list[i];
					if (summonCount <= candidateTier.count)
					{
						heroPremiumSummonCostTable = candidateTier;
						break;
					}
					heroPremiumSummonCostTable = list[list.Count - 1];
				}
				if (heroPremiumSummonCostTable != null)
				{
					result = heroPremiumSummonCostTable.gemCost;
					if (discountRate > 0)
					{
						result = EventManager.instance.CalcDiscountedValue(heroPremiumSummonCostTable.gemCost, discountRate);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Price of the next premium summon at the current premiumSummonCount. The first hero event
		/// that has started and not yet ended, with both bounds strict, and that is a summon
		/// discount supplies the rate; other event types are passed over. Non-premium summons
		/// return 0.
		/// </summary>
		public int GetNextHeroSummonCost(bool isPremium)
		{
			if (isPremium)
			{
				foreach (KeyValuePair<string, BaseEvent> current in EventManager.instance.heroEvent)
				{
					if (current.Value.startTime < RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && current.Value.endTime > RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						if (current.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_HEROSUMMON)
						{
							return this.GetHeroSummonCost(isPremium, this.premiumSummonCount, (current.Value as DiscountHeroSummon).rate);
						}
					}
				}
				return this.GetHeroSummonCost(isPremium, this.premiumSummonCount, 0);
			}
			return 0;
		}

		/// <summary>
		/// Rebuilds collection entries from the collection tables, reusing the dictionary. Null
		/// table rows, and rows for which CreateHeroCollectionObject returns null, are skipped.
		/// Entries are keyed by hero type, so two rows with the same type make Add throw.
		/// </summary>
		public void SetHeroCollectionObject()
		{
			if (this._heroCollectionObjects == null)
			{
				this._heroCollectionObjects = new Dictionary<string, HeroCollectionObject>();
			}
			else
			{
				this._heroCollectionObjects.Clear();
			}
			foreach (KeyValuePair<string, HeroCollectionTable> current in HeroTable.instance.heroCollectionTables)
			{
				HeroCollectionTable value = current.Value;
				if (value == null)
				{
					value = null;
				}
				else
				{
					HeroCollectionObject heroCollectionObject = HeroCollectionObject.CreateHeroCollectionObject(value.heroType, value, value.levelReward, value.maxLevelEquipReward, value.collectReward, value.fullEquipReward, value.transcendRewardList, false);
					if (heroCollectionObject != null)
					{
						this._heroCollectionObjects.Add(heroCollectionObject.heroType, heroCollectionObject);
					}
				}
			}
		}

		/// <summary>
		/// Splits experience across heroes. Max-level heroes are dropped, and the rest are sorted
		/// by how much exp they lack, smallest first, with ties kept in input order. Each hero in
		/// turn takes the remaining exp divided by the number of heroes left, capped at its gap.
		/// With 900 exp and gaps of 100, 500 and 2000, the heroes get 100, 400 and 400, for 900 in
		/// total. The return value is what was handed out.
		/// </summary>
		public int DistributeHeroExp(int expToDistribute, List<HeroObject> heroList)
		{
			if (heroList == null || heroList.Count == 0 || expToDistribute <= 0)
			{
				return 0;
			}
			List<HeroObject> list = new List<HeroObject>();
			// Input positions break ties in the sort; a hero listed twice makes Add throw here.
			Dictionary<HeroObject, int> heroIndexDic = new Dictionary<HeroObject, int>();
			int heroIndex = 0;
			using (List<HeroObject>.Enumerator enumerator = heroList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					HeroObject heroObject = enumerator.Current;
					heroIndexDic.Add(heroObject, heroIndex);
					heroIndex++;
					if (!heroObject.isMaxLevel)
					{
						list.Add(heroObject);
					}
				}
			}
			list.Sort(delegate(HeroObject cmp1, HeroObject cmp2)
			{
				int cmp1ExpGap = HeroTable.instance.GetHeroMaxExp(cmp1.heroProductTable.grade) - cmp1.exp;
				int cmp2ExpGap = HeroTable.instance.GetHeroMaxExp(cmp2.heroProductTable.grade) - cmp2.exp;
				if (cmp1ExpGap == cmp2ExpGap)
				{
					int cmp1Index = heroIndexDic[cmp1];
					int cmp2Index = heroIndexDic[cmp2];
					return cmp1Index.CompareTo(cmp2Index);
				}
				return cmp1ExpGap.CompareTo(cmp2ExpGap);
			});
			int remainingExp = expToDistribute;
			int distributedExp = 0;
			// The loop ends through the empty-list break, since expToDistribute is not changed
			// inside it. The last hero gets all that remains, which absorbs the division
			// remainders: 10 exp over three heroes with large gaps gives 3, 3 and 4.
			while (expToDistribute > 0)
			{
				int count = list.Count;
				if (count == 0)
				{
					break;
				}
				HeroObject nextHero = list.ElementAt(0);
				int expShare = remainingExp / count;
				int expGap = HeroTable.instance.GetHeroMaxExp(nextHero.heroProductTable.grade) - nextHero.exp;
				if (expShare > expGap)
				{
					nextHero.exp += expGap;
					remainingExp -= expGap;
					distributedExp += expGap;
				}
				else
				{
					nextHero.exp += expShare;
					remainingExp -= expShare;
					distributedExp += expShare;
				}
				list.RemoveAt(0);
			}
			return distributedExp;
		}

		/// <summary>
		/// Writes the replay form. Each hero gets its id, exp, product, owner, temple, sleep and
		/// combine times, full equipment entries, and the limited, term, transcend and wing values.
		/// Each guardian gets its id, exp, product and current hp; counters and version are added.
		/// Some keys go through the optimization key table and some are literal, and
		/// DeserializeReplay reads each key the same way.
		/// </summary>
		public virtual Dictionary<string, object> SerializeReplay()
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			Dictionary<string, object> heroInfoDic = new Dictionary<string, object>();
			using (IEnumerator<HeroObject> enumerator = this.heroObjects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					HeroObject hero = enumerator.Current;
					Dictionary<string, object> heroDic = new Dictionary<string, object>();
					heroDic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_ID"), hero.id);
					heroDic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP"), hero.exp);
					heroDic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_PRODUCTTABLE_ID"), hero.heroProductTable.id);
					heroDic.Add("HERO_OWNER_ID", hero.ownerID);
					if (hero.currentBgHeroTempleId != null)
					{
						heroDic.Add(OptimizationKeyTable.instance.GetReplaceKey("MY_BGHEROTEMPLE_ID"), hero.currentBgHeroTempleId);
					}
					if (hero.sleepStartTime != 0L)
					{
						heroDic.Add("SLEEP_START_TIME", hero.sleepStartTime);
					}
					if (hero.heroCombineCompleteTime != 0L)
					{
						heroDic.Add("HERO_COMBINE_COMPLETE_TIME", hero.heroCombineCompleteTime);
					}
					Dictionary<string, object> slotDic = new Dictionary<string, object>();
					Dictionary<string, object> equipmentDic = null;
					// Slots are visited by enum index up to LENGTH, so entries come out in slot
					// order; null slot values are skipped.
					if (hero.slotEquipmentList.Count > 0)
					{
						for (int i = 0; i < (int)HeroEquipSlotType.LENGTH; i++)
						{
							if (hero.slotEquipmentList.ContainsKey((HeroEquipSlotType)i))
							{
								HeroEquipmentObject heroEquipmentObject = hero.slotEquipmentList[(HeroEquipSlotType)i];
								if (heroEquipmentObject != null)
								{
									equipmentDic = new Dictionary<string, object>();
									equipmentDic.Add("PID", heroEquipmentObject.heroEquipmentProductTable.id);
									equipmentDic.Add("UP_LV", heroEquipmentObject.upgradeLevel);
									equipmentDic.Add("SPEED", heroEquipmentObject.wingSpeedBase);
									equipmentDic.Add("HP", heroEquipmentObject.wingHpBase);
									equipmentDic.Add("DAMAGE", heroEquipmentObject.wingDamageBase);
									slotDic.Add(((HeroEquipSlotType)i).ToString(), equipmentDic);
								}
							}
						}
					}
					heroDic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_SLOT_EQUIPMENTS"), slotDic);
					heroDic.Add(OptimizationKeyTable.instance.GetReplaceKey("IS_LIMITED"), hero.isLimited);
					heroDic.Add("TERM", hero.isTermHeroType);
					heroDic.Add("TRANSCEND", hero.transcendStep);
					heroDic.Add("WING_VISIBLE", hero.isWingVisible);
					heroInfoDic.Add(hero.id, heroDic);
				}
			}
			Dictionary<string, object> guardianInfoDic = new Dictionary<string, object>();
			using (IEnumerator<GuardianHeroObject> guardianEnumerator = this.guardianHeroObjects.GetEnumerator())
			{
				while (guardianEnumerator.MoveNext())
				{
					GuardianHeroObject guardian = guardianEnumerator.Current;
					Dictionary<string, object> guardianDic = new Dictionary<string, object>();
					guardianDic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_ID"), guardian.id);
					guardianDic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP"), guardian.exp);
					// The guardian's current hp is saved as PREV_HP, and DeserializeReplay
					// restores it into prevHp.
					guardianDic.Add("PREV_HP", guardian.hp);
					guardianDic.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_PRODUCTTABLE_ID"), guardian.heroProductTable.id);
					guardianInfoDic.Add(guardian.id, guardianDic);
				}
			}
			dictionary.Add("GUARDIAN_INFO_LIST", guardianInfoDic);
			dictionary.Add("HERO_INFO_LIST", heroInfoDic);
			dictionary.Add("CREATED_HERO_COUNT", this.createdHeroCount);
			dictionary.Add("PREMIUM_SUMMON_COUNT", this.premiumSummonCount);
			dictionary.Add("NORMAL_SUMMON_BASETIME", this.summonBaseTime);
			dictionary.Add("LIMIT_COUNT", this.heroSlotCount);
			dictionary.Add("grade_5_fixed_summon_point", this.grade_5_fixed_summon_point);
			dictionary.Add("grade_6_fixed_summon_point", this.grade_6_fixed_summon_point);
			dictionary.Add("VER", this.version);
			return dictionary;
		}

		/// <summary>
		/// Reads the replay form. In ATTACK, GUILD_ATTACK and TRAINING modes, another player's
		/// heroes that have no temple id are logged and skipped. Heroes and guardians are added
		/// with Add, so reading into data that already holds those ids throws.
		/// </summary>
		public virtual void DeserializeReplay(Dictionary<string, object> dic)
		{
			if (dic.ContainsKey("VER"))
			{
				this.version = dic.GetInt("VER");
			}
			Dictionary<string, object> heroInfoDic = dic.GetObject("HERO_INFO_LIST") as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> heroInfo in heroInfoDic)
			{
				Dictionary<string, object> heroDic = heroInfo.Value as Dictionary<string, object>;
				string bgHeroTempleId = null;
				if (heroDic.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("MY_BGHEROTEMPLE_ID")))
				{
					bgHeroTempleId = heroDic.GetString(OptimizationKeyTable.instance.GetReplaceKey("MY_BGHEROTEMPLE_ID"));
				}
				if ((Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK || Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_ATTACK || Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.TRAINING) && (!this.playerData.isMine && string.IsNullOrEmpty(bgHeroTempleId)))
				{
					Debug.LogError("Skip rendering hero due to no HeroTempleId !!");
				}
				else
				{
					string heroId = heroDic.GetString(OptimizationKeyTable.instance.GetReplaceKey("HERO_ID"));
					string productId = heroDic.GetString(OptimizationKeyTable.instance.GetReplaceKey("HERO_PRODUCTTABLE_ID"));
					HeroProductTable heroProduct = HeroTable.instance.heroProductTables[productId];
					string ownerId = heroDic.GetString("HERO_OWNER_ID");
					Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = null;
					if (heroDic.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("HERO_SLOT_EQUIPMENTS")))
					{
						slotEquipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();
						object slotObject = heroDic.GetObject(OptimizationKeyTable.instance.GetReplaceKey("HERO_SLOT_EQUIPMENTS"));
						Dictionary<string, object> slotDic = slotObject as Dictionary<string, object>;
						if (slotDic != null)
						{
							foreach (KeyValuePair<string, object> slot in slotDic)
							{
								HeroEquipSlotType slotType = (HeroEquipSlotType)((int)Enum.Parse(typeof(HeroEquipSlotType), slot.Key));
								// An equipment entry may be a bare product id, which becomes an
								// item at level 0 with wing speed 0.1, or a dictionary of fields
								// in the form SerializeReplay writes.
								if (slot.Value is string)
								{
									HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.heroEquipmentProductTables[slot.Value as string];
									if (heroEquipmentProductTable != null)
									{
										HeroEquipmentObject heroEquipmentObject = new HeroEquipmentObject();
										heroEquipmentObject.heroEquipmentProductTable = heroEquipmentProductTable;
										heroEquipmentObject.upgradeLevel = 0;
										heroEquipmentObject.wingSpeedBase = 0.1f;
										slotEquipmentList.Add(slotType, heroEquipmentObject);
									}
								}
								else
								{
									Dictionary<string, object> equipmentDic = slot.Value as Dictionary<string, object>;
									if (equipmentDic != null)
									{
										HeroEquipmentObject heroEquipmentObject2 = new HeroEquipmentObject();
										if (equipmentDic.ContainsKey("PID"))
										{
											string equipmentProductId = equipmentDic.GetString("PID");
											HeroEquipmentProductTable heroEquipmentProductTable2 = HeroTable.instance.heroEquipmentProductTables[equipmentProductId];
											if (heroEquipmentProductTable2 != null)
											{
												heroEquipmentObject2.heroEquipmentProductTable = heroEquipmentProductTable2;
											}
										}
										if (equipmentDic.ContainsKey("UP_LV"))
										{
											heroEquipmentObject2.upgradeLevel = equipmentDic.GetInt("UP_LV");
										}
										if (equipmentDic.ContainsKey("SPEED"))
										{
											heroEquipmentObject2.wingSpeedBase = equipmentDic.GetFloat("SPEED");
										}
										if (equipmentDic.ContainsKey("HP"))
										{
											heroEquipmentObject2.wingHpBase = equipmentDic.GetInt("HP");
										}
										if (equipmentDic.ContainsKey("DAMAGE"))
										{
											heroEquipmentObject2.wingDamageBase = equipmentDic.GetInt("DAMAGE");
										}
										slotEquipmentList.Add(slotType, heroEquipmentObject2);
									}
								}
							}
						}
					}
					HeroObject heroObject = BaseHeroObject.Create(heroId, this, heroProduct, slotEquipmentList, ownerId) as HeroObject;
					heroObject.currentBgHeroTempleId = bgHeroTempleId;
					if (heroDic.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP")))
					{
						heroObject.exp = heroDic.GetInt(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP"));
					}
					if (heroDic.ContainsKey("SLEEP_START_TIME"))
					{
						heroObject.sleepStartTime = heroDic.GetLong("SLEEP_START_TIME");
					}
					if (heroDic.ContainsKey("HERO_COMBINE_COMPLETE_TIME"))
					{
						heroObject.heroCombineCompleteTime = heroDic.GetLong("HERO_COMBINE_COMPLETE_TIME");
					}
					if (heroDic.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("IS_LIMITED")))
					{
						heroObject.isLimited = heroDic.GetBool(OptimizationKeyTable.instance.GetReplaceKey("IS_LIMITED"));
					}
					if (heroDic.ContainsKey("TERM"))
					{
						if (heroDic.GetBool("TERM"))
						{
							heroObject.termHeroType = TermHeroType.TERM;
						}
					}
					if (heroDic.ContainsKey("TRANSCEND"))
					{
						heroObject.transcendStep = heroDic.GetInt("TRANSCEND");
					}
					if (heroDic.ContainsKey("WING_VISIBLE"))
					{
						heroObject.isWingVisible = heroDic.GetBool("WING_VISIBLE");
					}
					this._heroObjects.Add(heroId, heroObject);
				}
			}
			if (dic.ContainsKey("GUARDIAN_INFO_LIST"))
			{
				Dictionary<string, object> guardianInfoDic = dic.GetObject("GUARDIAN_INFO_LIST") as Dictionary<string, object>;
				if (guardianInfoDic != null)
				{
					foreach (KeyValuePair<string, object> guardianInfo in guardianInfoDic)
					{
						Dictionary<string, object> guardianDic = guardianInfo.Value as Dictionary<string, object>;
						string guardianId = guardianDic.GetString(OptimizationKeyTable.instance.GetReplaceKey("HERO_ID"));
						string guardianProductId = guardianDic.GetString(OptimizationKeyTable.instance.GetReplaceKey("HERO_PRODUCTTABLE_ID"));
						int guardianExp = guardianDic.GetInt(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP"));
						int guardianPrevHp = guardianDic.GetInt("PREV_HP");
						HeroProductTable guardianProduct = HeroTable.instance.heroProductTables[guardianProductId];
						GuardianHeroObject guardianHeroObject = BaseHeroObject.Create(guardianId, this, guardianProduct, null, string.Empty) as GuardianHeroObject;
						guardianHeroObject.exp = guardianExp;
						guardianHeroObject.prevHp = guardianPrevHp;
						this._guardianHeroObjects.Add(guardianId, guardianHeroObject);
					}
				}
			}
		}

		/// <summary>
		/// Writes the hero state in the form Deserialize reads back.
		/// </summary>
		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			Dictionary<string, object> heroInfoDic = new Dictionary<string, object>();
			// Each hero and boss serializes itself into one map keyed by id, so a boss and a hero
			// with the same id make Add throw.
			foreach (HeroObject hero in this._heroObjects.Values)
			{
				heroInfoDic.Add(hero.id, hero.Serialize());
			}
			foreach (BossHeroObject boss in this._bossHeroObjects.Values)
			{
				heroInfoDic.Add(boss.id, boss.Serialize());
			}
			List<object> historyList = new List<object>();
			foreach (HeroCollectionObject collection in this.heroCollectionObjects.Values)
			{
				Dictionary<string, object> historyDic = new Dictionary<string, object>();
				historyDic.Add("TYPE", collection.heroType);
				historyDic.Add("GET", (int)collection.get);
				historyDic.Add("MLV", (int)collection.isMaxLevel);
				historyDic.Add("FSET", (int)collection.fullMAXLevelEquipment);
				historyDic.Add("ASET", (int)collection.fullEquipment);
				// Exactly three transcend states are written, so transcendList must hold at least
				// three entries.
				historyDic.Add("TRS1", (int)collection.transcendList[0]);
				historyDic.Add("TRS2", (int)collection.transcendList[1]);
				historyDic.Add("TRS3", (int)collection.transcendList[2]);
				historyList.Add(historyDic);
			}
			Dictionary<string, object> dragonSummonAlterDic = new Dictionary<string, object>();
			foreach (EmblemTable emblem in HeroTable.instance.emblemTable.Values)
			{
				if (this._dragonSummonEmblemProgress.ContainsKey(emblem.type))
				{
					// Progress is keyed by the emblem's table id, which Deserialize uses to map it
					// back to a type.
					dragonSummonAlterDic.Add(emblem.id, this._dragonSummonEmblemProgress[emblem.type]);
				}
			}
			dictionary.Add("VER", this.version);
			dictionary.Add("CREATED_HERO_COUNT", this.createdHeroCount);
			dictionary.Add("PREMIUM_SUMMON_COUNT", this.premiumSummonCount);
			dictionary.Add("NORMAL_SUMMON_BASETIME", this._summonBaseTime);
			dictionary.Add("LIMIT_COUNT", this.heroSlotCount);
			dictionary.Add("grade_5_fixed_summon_point", this.grade_5_fixed_summon_point);
			dictionary.Add("grade_6_fixed_summon_point", this.grade_6_fixed_summon_point);
			dictionary.Add("HERO_INFO_LIST", heroInfoDic);
			dictionary.Add("HISTORY", historyList);
			dictionary.Add("DRAGON_SUMMON_ALTER", dragonSummonAlterDic);
			dictionary.Add("DRAGON_WAKE_COUNT", this._dragonSummonCount);
			return dictionary;
		}

		/// <summary>
		/// Reads the saved form. VER is read first because it selects the equipment layout. When
		/// their keys are missing, the created and premium counts keep their current values, while
		/// the base time and fixed points fall back to zero and the slot count to the config
		/// default.
		/// </summary>
		public override void Deserialize(Dictionary<string, object> dic)
		{
			if (dic.ContainsKey("VER"))
			{
				this.version = dic.GetInt("VER");
			}
			if (dic.ContainsKey("CREATED_HERO_COUNT"))
			{
				this.createdHeroCount = dic.GetInt("CREATED_HERO_COUNT");
			}
			if (dic.ContainsKey("PREMIUM_SUMMON_COUNT"))
			{
				this.premiumSummonCount = dic.GetInt("PREMIUM_SUMMON_COUNT");
			}
			if (dic.ContainsKey("NORMAL_SUMMON_BASETIME"))
			{
				this._summonBaseTime = dic.GetLong("NORMAL_SUMMON_BASETIME");
			}
			else
			{
				this._summonBaseTime = 0L;
			}
			if (dic.ContainsKey("LIMIT_COUNT"))
			{
				this.heroSlotCount = dic.GetInt("LIMIT_COUNT");
			}
			else
			{
				this.heroSlotCount = ConfigDataTable.instance.heroLimitCount;
			}
			if (dic.ContainsKey("grade_5_fixed_summon_point"))
			{
				this.grade_5_fixed_summon_point = dic.GetInt("grade_5_fixed_summon_point");
			}
			else
			{
				this.grade_5_fixed_summon_point = 0;
			}
			if (dic.ContainsKey("grade_6_fixed_summon_point"))
			{
				this.grade_6_fixed_summon_point = dic.GetInt("grade_6_fixed_summon_point");
			}
			else
			{
				this.grade_6_fixed_summon_point = 0;
			}
			Dictionary<string, object> heroInfoDic = dic.GetObject("HERO_INFO_LIST") as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> heroInfo in heroInfoDic)
			{
				Dictionary<string, object> heroDic = heroInfo.Value as Dictionary<string, object>;
				string bgHeroTempleId = null;
				if (heroDic.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("MY_BGHEROTEMPLE_ID")))
				{
					bgHeroTempleId = heroDic.GetString(OptimizationKeyTable.instance.GetReplaceKey("MY_BGHEROTEMPLE_ID"));
				}
				if ((Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK || Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_ATTACK || Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.TRAINING) && (!this.playerData.isMine && string.IsNullOrEmpty(bgHeroTempleId)))
				{
					Debug.LogError("Skip rendering hero due to no HeroTempleId !!");
				}
				else
				{
					string heroId = heroDic.GetString(OptimizationKeyTable.instance.GetReplaceKey("HERO_ID"));
					string productId = heroDic.GetString(OptimizationKeyTable.instance.GetReplaceKey("HERO_PRODUCTTABLE_ID"));
					// Until the tutorial is complete, each saved product id is replaced by the
					// tutorial controller's initial hero while the tutorial runs, and by its power
					// hero otherwise, when those exist.
					if (!Main.instance.myPlayerDataManager.isTutorialComplete)
					{
						if (Main.instance.tutorialController.IsTutorialInProgress())
						{
							HeroProductTable initialHeroProductTableByCountry = Main.instance.tutorialController.GetInitialHeroProductTableByCountry();
							if (initialHeroProductTableByCountry != null)
							{
								productId = initialHeroProductTableByCountry.id;
							}
						}
						else
						{
							HeroProductTable powerHeroProductTableByCountry = Main.instance.tutorialController.GetPowerHeroProductTableByCountry();
							if (powerHeroProductTableByCountry != null)
							{
								productId = powerHeroProductTableByCountry.id;
							}
						}
					}
					HeroProductTable heroProduct = null;
					// A product id with no table entry is logged, and the hero is then skipped by
					// the null check further down.
					if (HeroTable.instance.heroProductTables.ContainsKey(productId))
					{
						heroProduct = HeroTable.instance.heroProductTables[productId];
					}
					else
					{
						Debug.LogError("Hero Product Id not exists !!");
					}
					string ownerId = heroDic.GetString("HERO_OWNER_ID");
					Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = null;
					// At version 100, each slot maps to a bare equipment product id. Any other
					// version expects a dictionary of equipment fields, looked up with
					// TryGetValue, so an unknown id leaves the item's product table unset.
					if (this.version == 100)
					{
						if (heroDic.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("HERO_SLOT_EQUIPMENTS")))
						{
							slotEquipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();
							object slotObject = heroDic.GetObject(OptimizationKeyTable.instance.GetReplaceKey("HERO_SLOT_EQUIPMENTS"));
							Dictionary<string, object> slotProductIdDic = slotObject as Dictionary<string, object>;
							if (slotProductIdDic != null)
							{
								foreach (KeyValuePair<string, object> slot in slotProductIdDic)
								{
									HeroEquipSlotType slotType = (HeroEquipSlotType)((int)Enum.Parse(typeof(HeroEquipSlotType), slot.Key));
									HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.heroEquipmentProductTables[slot.Value as string];
									if (heroEquipmentProductTable != null)
									{
										HeroEquipmentObject heroEquipmentObject = new HeroEquipmentObject();
										heroEquipmentObject.heroEquipmentProductTable = heroEquipmentProductTable;
										slotEquipmentList.Add(slotType, heroEquipmentObject);
									}
								}
							}
						}
					}
					else if (heroDic.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("HERO_SLOT_EQUIPMENTS")))
					{
						slotEquipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();
						object slotObject = heroDic.GetObject(OptimizationKeyTable.instance.GetReplaceKey("HERO_SLOT_EQUIPMENTS"));
						Dictionary<string, object> slotDic = slotObject as Dictionary<string, object>;
						if (slotDic != null)
						{
							foreach (KeyValuePair<string, object> slot in slotDic)
							{
								HeroEquipSlotType slotType = (HeroEquipSlotType)((int)Enum.Parse(typeof(HeroEquipSlotType), slot.Key));
								Dictionary<string, object> equipmentDic = slot.Value as Dictionary<string, object>;
								if (equipmentDic != null)
								{
									HeroEquipmentObject heroEquipmentObject2 = new HeroEquipmentObject();
									if (equipmentDic.ContainsKey("PID"))
									{
										string equipmentProductId = equipmentDic.GetString("PID");
										HeroEquipmentProductTable heroEquipmentProductTable2;
										HeroTable.instance.heroEquipmentProductTables.TryGetValue(equipmentProductId, out heroEquipmentProductTable2);
										if (heroEquipmentProductTable2 != null)
										{
											heroEquipmentObject2.heroEquipmentProductTable = heroEquipmentProductTable2;
										}
									}
									if (equipmentDic.ContainsKey("UP_LV"))
									{
										heroEquipmentObject2.upgradeLevel = equipmentDic.GetInt("UP_LV");
									}
									if (equipmentDic.ContainsKey("SPEED"))
									{
										heroEquipmentObject2.wingSpeedBase = equipmentDic.GetFloat("SPEED");
									}
									if (equipmentDic.ContainsKey("HP"))
									{
										heroEquipmentObject2.wingHpBase = equipmentDic.GetInt("HP");
									}
									if (equipmentDic.ContainsKey("DAMAGE"))
									{
										heroEquipmentObject2.wingDamageBase = equipmentDic.GetInt("DAMAGE");
									}
									slotEquipmentList.Add(slotType, heroEquipmentObject2);
								}
							}
						}
					}
					if (heroProduct != null)
					{
						// Create picks the object type from the product, the object's own
						// Deserialize applies the saved fields, and the result goes into the hero
						// map or the boss map according to its type.
						BaseHeroObject baseHeroObject = BaseHeroObject.Create(heroId, this, heroProduct, slotEquipmentList, ownerId);
						baseHeroObject.Deserialize(heroDic);
						if (baseHeroObject is HeroObject)
						{
							this._heroObjects.Add(heroId, baseHeroObject as HeroObject);
							if (!(baseHeroObject as HeroObject).isTermHeroType)
							{
								this.playerData.achievementData.UpdateAchievementCount("count_transcendLevel", baseHeroObject.level);
							}
						}
						else if (baseHeroObject is BossHeroObject)
						{
							this._bossHeroObjects.Add(heroId, baseHeroObject as BossHeroObject);
						}
						// During the tutorial, the local attack list is cleared and refilled with
						// each hero in turn, so it ends up holding only the last hero read.
						if (!Main.instance.myPlayerDataManager.isTutorialComplete && this.playerData.isMine)
						{
							Main.instance.myPlayerDataManager.attackHeroList.Clear();
							Main.instance.myPlayerDataManager.attackHeroList.Add(heroId);
						}
					}
				}
			}
			// Guild war hero ids that are not in the roster are ignored.
			if (dic.ContainsKey("GUILDWAR_HEROS"))
			{
				List<object> guildWarHeroIds = dic.GetObject("GUILDWAR_HEROS") as List<object>;
				foreach (string guildWarHeroId in guildWarHeroIds)
				{
					if (this._heroObjects.ContainsKey(guildWarHeroId))
					{
						this.attackHeroList.Add(this._heroObjects[guildWarHeroId]);
					}
				}
			}
			// Collections are rebuilt before HISTORY is applied, so saved reward states land on
			// fresh entries. ASET and the transcend states default to Impossible when absent,
			// while GET, MLV and FSET are read without a presence check.
			this.SetHeroCollectionObject();
			if (dic.ContainsKey("HISTORY"))
			{
				List<object> historyList = dic.GetObject("HISTORY") as List<object>;
				for (int j = 0; j < historyList.Count; j++)
				{
					Dictionary<string, object> historyDic = historyList[j] as Dictionary<string, object>;
					string heroType = historyDic.GetString("TYPE");
					HeroCollectionObject.CompensateState aset = HeroCollectionObject.CompensateState.Impossible;
					if (historyDic.ContainsKey("ASET"))
					{
						aset = (HeroCollectionObject.CompensateState)historyDic.GetInt("ASET");
					}
					HeroCollectionObject.CompensateState trs = HeroCollectionObject.CompensateState.Impossible;
					HeroCollectionObject.CompensateState trs2 = HeroCollectionObject.CompensateState.Impossible;
					HeroCollectionObject.CompensateState trs3 = HeroCollectionObject.CompensateState.Impossible;
					if (historyDic.ContainsKey("TRS1"))
					{
						trs = (HeroCollectionObject.CompensateState)historyDic.GetInt("TRS1");
					}
					if (historyDic.ContainsKey("TRS2"))
					{
						trs2 = (HeroCollectionObject.CompensateState)historyDic.GetInt("TRS2");
					}
					if (historyDic.ContainsKey("TRS3"))
					{
						trs3 = (HeroCollectionObject.CompensateState)historyDic.GetInt("TRS3");
					}
					if (this.heroCollectionObjects.ContainsKey(heroType))
					{
						this.heroCollectionObjects[heroType].SetRewardState((HeroCollectionObject.CompensateState)historyDic.GetInt("GET"), (HeroCollectionObject.CompensateState)historyDic.GetInt("MLV"), (HeroCollectionObject.CompensateState)historyDic.GetInt("FSET"), aset, trs, trs2, trs3);
					}
				}
			}
			if (dic.ContainsKey("DRAGON_SUMMON_ALTER"))
			{
				Dictionary<string, object> dragonSummonAlterDic = dic.GetObject("DRAGON_SUMMON_ALTER") as Dictionary<string, object>;
				// Only emblem types that are in the table and present in the save are overwritten;
				// the rest keep their current values.
				foreach (EmblemTable emblem in HeroTable.instance.emblemTable.Values)
				{
					if (dragonSummonAlterDic.ContainsKey(emblem.id))
					{
						this._dragonSummonEmblemProgress[emblem.type] = dragonSummonAlterDic.GetInt(emblem.id);
					}
				}
			}
			if (dic.ContainsKey("DRAGON_WAKE_COUNT"))
			{
				this._dragonSummonCount = dic.GetInt("DRAGON_WAKE_COUNT");
			}
			else
			{
				this._dragonSummonCount = 0;
			}
		}

		/// <summary>
		/// Receives the combined hero, or null on any failure.
		/// </summary>
		public delegate void CombineResultDelegate(HeroObject combinedHeroObject);

		/// <summary>
		/// Failure paths call it with a null hero, zero exp, a null jackpot id and false. On
		/// success, enchantExp carries the new total exp from the reply.
		/// </summary>
		public delegate void EnhanceResultDelegate(HeroObject enhanceResultHeroObject, float enchantExp, string jackpotId, bool isPremium);

		public delegate void HeroDeployedHandler();

		public delegate void SummonHeroResultDelegate(HeroObject summonedHeroObject);

		/// <summary>
		/// Receives every hero created from one multi summon reply, the bonus hero included.
		/// </summary>
		public delegate void SummonMultiHeroResultDelegate(List<HeroObject> summonedHeroObjects);
	}
}
