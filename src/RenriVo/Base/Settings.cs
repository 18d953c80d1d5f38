/*
 * Holds the player's audio and notification settings, stores them as JSON in PlayerPrefs, and
 * schedules local push notifications from the current game state. Load either restores the saved
 * values or, on first run, writes defaults. Restoring also cancels every notification whose ID was
 * saved last time. AddNotifications runs the schedulers allowed by the category flags, and each
 * one works out a delay in seconds. Those delays reach ScheduleNotification through the
 * PushTable-driven remind helpers. Each scheduled ID goes into _pushIdList, which Save writes out
 * so that the next Load can cancel it.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using RenriVo.Controller;
using Prime31;
using RenriVo.AssistantSystem.J;
using Player;
using Player.Basic;
using Player.Bg;
using Player.Bg.Interface;
using Player.Guild;
using Player.Hero;
using Player.HeroQuest;
using Player.Troop;

namespace RenriVo.Base
{
	public class Settings : MonoBehaviour
	{
		/// <summary>
		/// Sets the static instance and loads the separate RenriVoSettings object; the settings of
		/// this class are only read when Load is called.
		/// </summary>
		void Awake() 
		{
			instance = this;
			
			renriVoSettings = new RenriVoSettings();
			renriVoSettings.Load();
		}
		
		void OnDestroy()
		{
			instance = null;
		}
		
		public bool notification { get; set; }
		
		/// <summary>
		/// Of these category flags, AddNotifications checks heroNotification, troopNotification,
		/// buildingNotification, guildNotification, shieldNotification and eventNotification.
		/// </summary>
		public bool heroNotification { get; set; }
		public bool troopNotification { get; set; }
		public bool buildingNotification { get; set; }
		public bool battleNotification { get; set; }
		public bool shieldNotification { get; set; }
		public bool guildNotification { get; set; }
		public bool eventNotification { get; set; }
		public bool helpShiftNotification { get; set; }
		
		public bool music { get; set; }
		public bool sound { get; set; }
		public float musicVolume { get; set; }
		public float soundVolume { get; set; }
		
		public bool isForceEnemyUid { get; set; }
		public long enemyUid { get; set; }
		public bool isForceSummonHeroProductId { get; set; }
		public string heroProductIdToSummon { get; set; }
		
		public GameQualityType gameQualityType { get; set; }
		public RenriVoSettings renriVoSettings { get; private set; }
		
		public static bool isKoreaUser { get; set; }
		
		public bool ignoreMissionDifficulty { get; set; }
		
		/// <summary>
		/// Writes only the keys built by Serialize, so gameQualityType and the force and enemy
		/// fields are not persisted here.
		/// </summary>
		public void Save()
		{
			PlayerPrefs.SetString(SETTINGSHASHKEY, Json.Serialize(Serialize()));
		}
		
		/// <summary>
		/// On first run Init supplies the defaults, and Save stores them at once so that later
		/// loads take the Deserialize path.
		/// </summary>
		public void Load()
		{
			if(PlayerPrefs.HasKey(SETTINGSHASHKEY))
			{
				Deserialize();
			}
			else
			{
				Init();
				Save();
			}
		}
		
		/// <summary>
		/// Does nothing until player data exists. The guild-leader warnings are scheduled whatever
		/// the flags say. The closing Save persists the new push IDs so the next Load can cancel
		/// them.
		/// </summary>
		public void AddNotifications()
		{
			if(Main.instance.myPlayerDataManager.playerData == null)
			{
				return;
			}
			
			if(heroNotification)
			{
				ScheduleNotificationForSummon();
				ScheduleHeroAwakingNotification();
				ScheduleExpireTermHeroNotification();
				ScheduleHeroShipFinishNotification();
			}
			
			if(troopNotification)
			{
				ScheduleNotificationForBgBarrack();
				ScheduleNotificationForTroopUpgrade();
			}
			
			if(buildingNotification)
			{
				ScheduleNotificationForBgBuilding();
				ScheduleNotificationForBgUpgradable();
				ScheduleNotificationForTrapAutoRefillEnd();
				
				// 자원
				ScheduleNotificationForProduceComplete();
			}
			
			if(guildNotification)
			{
				ScheduleNotificationForNextGuildWarStart();
			}

			if(shieldNotification)
			{	
				ScheduleNotificationForShield();
			}
			
			if(eventNotification)
			{	
				ScheduleNotificationForAttendance();
			}
			
			ScheduleNotificationForGuildLeader();
			
			Save();
		}

		/// <summary>
		/// A delay of zero or less schedules nothing. The same config goes to the Android plugin
		/// and, when present, to UnityPluginManager with the ID the Android call returned. That ID
		/// is recorded so Deserialize can cancel both copies later.
		/// </summary>
		void ScheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
		{
			if(secondsFromNow > 0)
			{
				AndroidNotificationConfiguration config = new AndroidNotificationConfiguration(secondsFromNow, title, subtitle, tickerText);
				config.extraData = extraData;
				config.smallIcon = ANDROID_TICKER_ICON_NAME;
				config.largeIcon = string.Empty;
				config.requestCode = -1;
				
				int pushId = EtceteraAndroid.scheduleNotification(config);
				
				if(UnityPluginManager.instance != null)
				{
					UnityPluginManager.instance.SendLocalNotification(secondsFromNow, title, subtitle, tickerText, extraData, pushId);
				}
				
				if(_pushIdList == null)
				{
					_pushIdList = new List<object>();
				}
				
				_pushIdList.Add(pushId);
			}
		}

		/// <summary>
		/// Looks up title, text, reminder count and interval by PushTable key; an unknown key
		/// schedules nothing.
		/// </summary>
		void ScheduleNotificationWithRemind(string pushId, long baseSecondsFromNow)
		{
			PushTable.PushInfo? pushInfo = PushTable.instance.GetPushInfo(pushId);
			if(pushInfo != null)
			{
				ScheduleNotificationWithRemind(baseSecondsFromNow, pushInfo.Value.title, pushInfo.Value.subtitle, pushInfo.Value.tickerText, pushInfo.Value.remindCount, pushInfo.Value.remindDuration, pushInfo.Value.extraData);
			}
		}
		
		/// <summary>
		/// Schedules the first notice, then remindCount more at remindDuration-minute steps.
		/// Example: base 600 s, remindCount 2, remindDuration 30 gives 600, 2400 and 4200 s.
		/// </summary>
		void ScheduleNotificationWithRemind(long baseSecondsFromNow, string title, string subtitle, string tickerText, int remindCount, int remindDuration, string extraData)
		{
			ScheduleNotification(baseSecondsFromNow, title, subtitle, tickerText, extraData);
			
			for(int i = 0 ; i < remindCount ; ++i)
			{
				long rmSecondsFromNow = baseSecondsFromNow + remindDuration * 60 * (i + 1);
				ScheduleNotification(rmSecondsFromNow, title, subtitle, tickerText, extraData);
			}
		}

		/// <summary>
		/// Estimates when the trained troops will fill the base's troop capacity.
		/// </summary>
		void ScheduleNotificationForBgBarrack()
		{
			BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			if(Main.instance.myPlayerDataManager.playerData.troopData.trojanHorseHousingSpace == bgData.totalTroopCapacity)
			{
				return;
			}
			
			// Builds one entry per troop being trained, skipping barracks that are being upgraded.
			// Each entry's elapsedTime is the barrack's trainStartTime plus the summed trainTime
			// of that troop and every troop before it in the same barrack.
			List<TrainningTroopInfo> trainningTroopInfos = new List<TrainningTroopInfo>();
			List<BgBarrack> bgBarracks = bgData.cachedBgBarracks;
			foreach(var bgBarrack in bgBarracks)
			{
				if(bgBarrack.isBeingUpgraded == true)
				{
					continue;
				}
				
				int durationMSec = 0;
				int totalDurationMSec = 0;
				long baseElapsedTime = bgBarrack.trainStartTime;
				foreach(var trainningTroopTypeInfo in bgBarrack.trainningTroopTypeInfos)
				{
					durationMSec = Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(trainningTroopTypeInfo.troopType).trainTime;
					
					for(int i = 0 ; i < trainningTroopTypeInfo.count ; ++i)
					{
						totalDurationMSec += durationMSec;
						TrainningTroopInfo trainningTroopInfo = new TrainningTroopInfo();
						trainningTroopInfo.bgBarrack = bgBarrack;
						trainningTroopInfo.troopType = trainningTroopTypeInfo.troopType;
						baseElapsedTime += durationMSec;
						trainningTroopInfo.elapsedTime = baseElapsedTime;
						trainningTroopInfos.Add(trainningTroopInfo);
					}
				}
			}
			
			
			// Sorted by completion time, so capacity is then filled in the order troops finish.
			trainningTroopInfos.Sort(delegate(TrainningTroopInfo cmp1, TrainningTroopInfo cmp2) 
			{
				return cmp1.elapsedTime.CompareTo(cmp2.elapsedTime);
			});
			
			int currentTroopCapacity = Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace;
			long duration = 0;
			// Adds each finished troop's housing space while free capacity remains, keeping the
			// duration of the last troop added. Example: capacity 20, current 19, next troop
			// housing 2 gives 21, and the loop stops with that troop's duration. An empty list
			// leaves duration 0, which schedules nothing.
			foreach(var trainningTroopInfo in trainningTroopInfos)
			{
				// 등록된 군대병사가 기지안에 수용가능한 인구보다 적으면
				if(bgData.totalTroopCapacity > currentTroopCapacity)
				{
					// 저장된 경과 시간 
					duration = JWWW.instance.serverTimestamp.GetDuration(trainningTroopInfo.elapsedTime);
					
					// 연산된 병사가 현재 수용인구도 추가시킨다.
					currentTroopCapacity += Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(trainningTroopInfo.troopType).housingSpace;

					// 추가연산을 마친 병사 수용인구가 현재 설정된 수용인구 보다 많으면 연산을 끝낸다.
					// 이 때의 병사가 수용가능 인구중 맨 나중이의 병사의 남은 시간으로 연산된다.
					if(bgData.totalTroopCapacity < currentTroopCapacity)
					{
						break;
					}
				}
			}
			
			// The sign is flipped and milliseconds become seconds; a result of zero or less is
			// dropped by ScheduleNotification.
			duration *= -1;
			ScheduleNotificationWithRemind("localtroop1", duration/1000);
		}

		/// <summary>
		/// Covers objects that already have a level (level not 0) and are upgrading. The next
		/// level's name and level fill the text. The remaining time is rounded, then
		/// integer-divided into seconds, so 90500 ms gives 90 s.
		/// </summary>
		void ScheduleNotificationForBgUpgradable()
		{
			BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			
			IEnumerable<BgObject> upgradableBgObjects = bgData.GetUpgradableBgObjects();
			foreach(var bgObject in upgradableBgObjects)
			{
				IBgUpgradable bgUpgradable = bgObject as IBgUpgradable;
				if(bgUpgradable.remainingUpgradeTime > 0 && bgObject.bgProductTable.level != 0)
				{
					PushTable.PushInfo? pushInfo = PushTable.instance.GetPushInfo("localbuild2");
					if(pushInfo != null)
					{
						string subtitle = string.Format(pushInfo.Value.subtitle, bgUpgradable.nextLevelBgProductTable.name, bgUpgradable.nextLevelBgProductTable.level);
						string tickerText = string.Format(pushInfo.Value.tickerText, bgUpgradable.nextLevelBgProductTable.name, bgUpgradable.nextLevelBgProductTable.level);
						ScheduleNotificationWithRemind(Mathf.RoundToInt(bgUpgradable.remainingUpgradeTime) / 1000, pushInfo.Value.title, subtitle, tickerText, pushInfo.Value.remindCount, pushInfo.Value.remindDuration, pushInfo.Value.extraData);
					}
				}
			}
		}

		/// <summary>
		/// Finds the soonest moment any farm, gold mine or aether spring reaches capacity. Objects
		/// already full are skipped, and active stays false when every object is full.
		/// </summary>
		void ScheduleNotificationForProduceComplete()
		{
			BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			
			// 해당 시설에서 가장 빨리 꽉 차는 시간
			float remindTime = float.MaxValue;
			bool active = false;
			
			List<BgObject> bgFarms = bgData.GetBgObjectsByBgType(BgType.FARM);
			List<BgObject> bgGoldMines = bgData.GetBgObjectsByBgType(BgType.GOLDMINE);
			List<BgObject> bgAetherSprings = bgData.GetBgObjectsByBgType(BgType.AETHERSPRING);
			
			for(int i = 0 ; i < bgFarms.Count ; ++i)
			{
				BgFarm bgFarm = bgFarms[i] as BgFarm;
				int produce = bgFarm.bgProductTable.produce;
				int full = bgFarm.bgProductTable.capacity - bgFarm.nectar;
				if(full <= 0)
				{
					continue;
				}
				
				// Free space divided by produce, then multiplied by 60 to get seconds. Example:
				// capacity 1000, stored 400, produce 20 gives 30, then 1800 s.
				float t = (float) full / (float) produce;
				remindTime = Mathf.Min(remindTime, t);
				active = true;
			}
			
			for(int i = 0 ; i < bgGoldMines.Count ; ++i)
			{
				BgGoldMine bgGoldMine = bgGoldMines[i] as BgGoldMine;
				int produce = bgGoldMine.bgProductTable.produce;
				int full = bgGoldMine.bgProductTable.capacity - bgGoldMine.gold;
				if(full <= 0)
				{
					continue;
				}
				
				float t = (float) full / (float) produce;
				remindTime = Mathf.Min(remindTime, t);
				active = true;
			}
			
			for(int i = 0 ; i < bgAetherSprings.Count ; ++i)
			{
				BgAetherSpring bgAetherSpring = bgAetherSprings[i] as BgAetherSpring;
				int produce = bgAetherSpring.bgProductTable.produce;
				int full = bgAetherSpring.bgProductTable.capacity - bgAetherSpring.aether;
				if(full <= 0)
				{
					continue;
				}
				
				float t = (float) full / (float) produce;
				remindTime = Mathf.Min(remindTime, t);
				active = true;
			}
			
			if(active == true)
			{
				long t = (long) (remindTime * 60);
				ScheduleNotificationWithRemind("localbuild3", t);
			}
		}

		/// <summary>
		/// Same pass as ScheduleNotificationForBgUpgradable but for level-0 objects, and only the
		/// next level's name goes into the text.
		/// </summary>
		void ScheduleNotificationForBgBuilding()
		{
			BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			
			IEnumerable<BgObject> upgradableBgObjects = bgData.GetUpgradableBgObjects();
			foreach(var bgObject in upgradableBgObjects)
			{
				IBgUpgradable bgUpgradable = bgObject as IBgUpgradable;
				if(bgUpgradable.remainingUpgradeTime > 0 && bgObject.bgProductTable.level == 0)
				{
					PushTable.PushInfo? pushInfo = PushTable.instance.GetPushInfo("localbuild1");
					if(pushInfo != null)
					{
						string subtitle = string.Format(pushInfo.Value.subtitle, bgUpgradable.nextLevelBgProductTable.name);
						string tickerText = string.Format(pushInfo.Value.tickerText, bgUpgradable.nextLevelBgProductTable.name);
						ScheduleNotificationWithRemind(Mathf.RoundToInt(bgUpgradable.remainingUpgradeTime) / 1000, pushInfo.Value.title, subtitle, tickerText, pushInfo.Value.remindCount, pushInfo.Value.remindDuration, pushInfo.Value.extraData);
					}
				}
			}
		}

		void ScheduleNotificationForTrapAutoRefillEnd()
		{
			// The notice is aimed one JWWW.TIME_VALUE_MILLISECOND_HOUR before the refill ends, and
			// only while that point is still ahead.
			long trapAutoRefillRemainTimeDuration = Main.instance.myPlayerDataManager.playerData.basicData.GetTrapAutoRefillRemainTime() - JWWW.TIME_VALUE_MILLISECOND_HOUR;
			if(trapAutoRefillRemainTimeDuration > 0)
			{
				ScheduleNotificationWithRemind("localbuild4", trapAutoRefillRemainTimeDuration/1000);
			}
		}

		/// <summary>
		/// Each researching laboratory can yield two notices, one for the main slot and one for the
		/// sub slot. Each notice names the next upgrade level of the troop being researched.
		/// </summary>
		void ScheduleNotificationForTroopUpgrade()
		{
			BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			
			PushTable.PushInfo? pushInfo = PushTable.instance.GetPushInfo("localtroop2");
			if(pushInfo != null)
			{
				List<BgObject> bgObjects = bgData.GetBgObjectsByBgType(BgType.LABORATORY);
				foreach(var bgObject in bgObjects)
				{
					if(bgObject is BgLaboratory)
					{
						BgLaboratory bgLaboratory = bgObject as BgLaboratory;
						BgResearchableTroopObject bgResearchableTroopObject = bgLaboratory.bgResearchableTroopObject;
						if(bgResearchableTroopObject.isResearching == true)
						{
							if(bgResearchableTroopObject.mainRemainingResearchTime > 0)
							{
								TroopProductTable troopProductTable = Main.instance.myPlayerDataManager.playerData.troopData.GetNextUpgradeTroopProductTable(bgResearchableTroopObject.mainResearchingItemType);
								string subtitle = string.Format(pushInfo.Value.subtitle, troopProductTable.name, troopProductTable.level);
								string tickerText = string.Format(pushInfo.Value.tickerText, troopProductTable.name, troopProductTable.level);
								ScheduleNotificationWithRemind(Mathf.RoundToInt(bgResearchableTroopObject.mainRemainingResearchTime) / 1000, pushInfo.Value.title, subtitle, tickerText, pushInfo.Value.remindCount, pushInfo.Value.remindDuration, pushInfo.Value.extraData);
							}
							
							if(bgResearchableTroopObject.subRemainingResearchTime > 0)
							{
								TroopProductTable troopProductTable = Main.instance.myPlayerDataManager.playerData.troopData.GetNextUpgradeTroopProductTable(bgResearchableTroopObject.subResearchingItemType);
								string subtitle = string.Format(pushInfo.Value.subtitle, troopProductTable.name, troopProductTable.level);
								string tickerText = string.Format(pushInfo.Value.tickerText, troopProductTable.name, troopProductTable.level);
								ScheduleNotificationWithRemind(Mathf.RoundToInt(bgResearchableTroopObject.subRemainingResearchTime) / 1000, pushInfo.Value.title, subtitle, tickerText, pushInfo.Value.remindCount, pushInfo.Value.remindDuration, pushInfo.Value.extraData);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the longest remaining sleep among all heroes. With no sleeping hero the value stays
		/// 0, and nothing is scheduled.
		/// </summary>
		void ScheduleHeroAwakingNotification()
		{
			long remainingSleepTimeForBgBarrack = 0;

			IEnumerable<HeroObject> heroObjects = Main.instance.myPlayerDataManager.playerData.heroData.heroObjects;
			foreach(HeroObject heroObject in heroObjects)
			{
				remainingSleepTimeForBgBarrack = (remainingSleepTimeForBgBarrack < heroObject.remainingSleepTime) ? heroObject.remainingSleepTime : remainingSleepTimeForBgBarrack;
			}
			
			ScheduleNotificationWithRemind("localhero3", remainingSleepTimeForBgBarrack/1000);
		}


		/// <summary>
		/// Each term hero with more than an hour left gets a notice an hour before its term ends.
		/// Example: 5400 s remaining gives a delay of 1800 s.
		/// </summary>
		void ScheduleExpireTermHeroNotification()
		{
			IEnumerable<HeroObject> heroObjects = Main.instance.myPlayerDataManager.playerData.heroData.heroObjects;
			foreach(HeroObject hero in heroObjects)
			{
				if(hero.isTermHeroType && hero.term_end_ts > 0)
				{
					long remainingdTimeSecond = JWWW.instance.serverTimestamp.GetRemainingTime(hero.term_end_ts) / 1000;
					if(remainingdTimeSecond > 3600)
					{
						PushTable.PushInfo? pushInfo = PushTable.instance.GetPushInfo("localhero1");
						if(pushInfo != null)
						{
							string subtitle = string.Format(pushInfo.Value.subtitle, hero.heroProductTable.grade, hero.heroName);
							string tickerText = string.Format(pushInfo.Value.tickerText, hero.heroProductTable.grade, hero.heroName);
							ScheduleNotificationWithRemind(remainingdTimeSecond - 3600, pushInfo.Value.title, subtitle, tickerText, pushInfo.Value.remindCount, pushInfo.Value.remindDuration, pushInfo.Value.extraData);
						}
					}
				}
			}
		}

		/// <summary>
		/// Picks the longest remaining time among unrewarded quests that have not ended. The notice
		/// is scheduled only if that time is more than 1000 ms.
		/// </summary>
		void ScheduleHeroShipFinishNotification()
		{
			var heroQuestItems = Main.instance.myPlayerDataManager.playerData.heroQuestData.heroQuestItems;
			long remainindTime = 0;
			foreach (var questItem in heroQuestItems)
			{
				if(!questItem.Value.isRewarded && // 보상 수령을 하지 않았고
					questItem.Value.endTs > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && // 시간이 아직 남았으며
					remainindTime < JWWW.instance.serverTimestamp.GetRemainingTime(questItem.Value.endTs)) // 가장 긴 시간
				{
					remainindTime = JWWW.instance.serverTimestamp.GetRemainingTime(questItem.Value.endTs);
				}
			}
			if(remainindTime > 1000)
			{
				long t = (long)(remainindTime / 1000.0f);
				ScheduleNotificationWithRemind("localhero4", t);
			}
		}

		void ScheduleNotificationForShield()
		{
			// 쉴드
			int duration = Mathf.RoundToInt((float) (JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime) / 1000));
			// Scheduled only when more than an hour of shield remains, so the delay is always
			// positive.
			if(duration > 3600)
			{
				// 쉴드 만료 1시간전
				ScheduleNotificationWithRemind("localshield1", duration - 3600);
			}
		}

		/// <summary>
		/// Picks today's reward entry by taking the accumulated login count modulo the table
		/// length; a negative count schedules nothing.
		/// </summary>
		void ScheduleNotificationForAttendance()
		{
			int myTownHallLevel = BgTownHall.LoadMyTownHallLevel();
			List<DailyLoginRewardTable> dailyLoginRewardTables = BasicTable.instance.GetDailyLoginRewardTable(myTownHallLevel);
			if(dailyLoginRewardTables == null)
			{
				return;
			}
			int dailyLoginRewardAccumCount = RenriVo.GUI.Windows.DailyLoginRewardWindow.LoadDailyLoginRewardAccumCount();
			if(dailyLoginRewardAccumCount > -1)
			{
				dailyLoginRewardAccumCount = dailyLoginRewardAccumCount % dailyLoginRewardTables.Count;

				DailyLoginRewardTable dailyLoginRewardTable = dailyLoginRewardTables[dailyLoginRewardAccumCount];
				if(dailyLoginRewardTable != null && dailyLoginRewardTable.specialTag == true)
				{
					System.DateTime time = System.DateTime.Now;
					long twelveHour = 0L;
					// Uses local device time. Before 04:00 the target is 12:00 the same day;
					// otherwise it is 12:00 the next day. Example: at 22:30, diff is 81000 and the
					// delay is 129600 − 81000 = 48600 s.
					if(time.Hour < 4)
					{
						twelveHour = 43200; // 12 hour
					}
					else
					{
						twelveHour = 129600; // 36 hour
					}

					long diff = time.Hour * 3600 + time.Minute * 60 + time.Second;
					long lestSecond = twelveHour - diff;
					ScheduleNotificationWithRemind("localevent1", lestSecond);
				}   
			}
		}
		
		void ScheduleNotificationForSummon()
		{
			// 인 게임 모드가 아닐 시
			if(Main.instance.gameMode != Main.GameModeType.BUILD)
			{
				return;
			}
			
			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			
			// Charges still to refill, times the recharge time after the VIP reduction. Example:
			// summonMaxCount 5 and remainingSummonCount 2 give 2 more recharges.
			long remainingSummonCoolTime = (ConfigDataTable.instance.summonMaxCount - 1 - playerData.heroData.remainingSummonCount) * (playerData.bgData.GetNormalSummonRechargeTimeFromTable() - playerData.vipData.normalHeroSummonCooltimeReduce);
			// Adds the wait for the next charge and converts milliseconds to seconds; a total of
			// zero or less schedules nothing.
			long t = (long)((playerData.heroData.GetRemainingTimeToNextNormalSummonCountCharge() + remainingSummonCoolTime) / 1000f);

			ScheduleNotificationWithRemind("localhero2", t);
		}
		
		/// <summary>
		/// Schedules only for a player in a guild, while war status is REGISTER or READY and the
		/// guild status is UNMATCHED or STANDARD. The delay is the time until
		/// guildWarNextTimestamp, in seconds.
		/// </summary>
		void ScheduleNotificationForNextGuildWarStart()
		{
			GuildData guildData = Main.instance.guildDataManager.myGuildData;
			if(guildData != null)
			{
				if(Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.REGISTER || Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.READY)
				{
					if(Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED || 
						Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.STANDARD)
					{
						if(Main.instance.guildDataManager.guildWarNextTimestamp > 0)
						{
							long d = Main.instance.guildDataManager.guildWarNextTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
							long t = (long) (d / 1000f);
							ScheduleNotificationWithRemind("localguild5", t);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only a guild master gets these three notices. Each fills its text with a fixed number
		/// and uses a ConfigDataTable value directly as the delay in seconds.
		/// </summary>
		void ScheduleNotificationForGuildLeader()
		{
			if(Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
			{
				PushTable.PushInfo? pushInfo1 = PushTable.instance.GetPushInfo("localnone3");
				if(pushInfo1 != null)
				{
					string subtitle = string.Format(pushInfo1.Value.subtitle, 5);
					string tickerText = string.Format(pushInfo1.Value.tickerText, 5);
					ScheduleNotificationWithRemind(ConfigDataTable.instance.guildMasterWarnPushTime1, pushInfo1.Value.title, subtitle, tickerText, pushInfo1.Value.remindCount, pushInfo1.Value.remindDuration, pushInfo1.Value.extraData);
				}

				PushTable.PushInfo? pushInfo2 = PushTable.instance.GetPushInfo("localnone4");
				if(pushInfo2 != null)
				{
					string subtitle = string.Format(pushInfo2.Value.subtitle, 3);
					string tickerText = string.Format(pushInfo2.Value.tickerText, 3);
					ScheduleNotificationWithRemind(ConfigDataTable.instance.guildMasterWarnPushTime2, pushInfo2.Value.title, subtitle, tickerText, pushInfo2.Value.remindCount, pushInfo2.Value.remindDuration, pushInfo2.Value.extraData);
				}
				
				PushTable.PushInfo? pushInfo3 = PushTable.instance.GetPushInfo("localnone5");
				if(pushInfo3 != null)
				{
					string subtitle = string.Format(pushInfo3.Value.subtitle, 24);
					string tickerText = string.Format(pushInfo3.Value.tickerText, 24);
					ScheduleNotificationWithRemind(ConfigDataTable.instance.guildMasterWarnPushTime3, pushInfo3.Value.title, subtitle, tickerText, pushInfo3.Value.remindCount, pushInfo3.Value.remindDuration, pushInfo3.Value.extraData);
				}
			}
		}
		
		/// <summary>
		/// Also used by Deserialize before applying saved keys, so any key absent from the saved
		/// JSON keeps its default here.
		/// </summary>
		void Init()
		{
			notification = true;
			music = true;
			sound = true;
			musicVolume  = 1.0f;
			soundVolume = 1.0f;

			heroNotification = true;
			troopNotification = true;
			buildingNotification = true;
			battleNotification = true;
			guildNotification = true;
			eventNotification = true;
			shieldNotification = true;
			helpShiftNotification = true;

			ignoreMissionDifficulty = false;
			
			string gameQualityString = PlayerPrefs.GetString("gamequality");
			if(string.IsNullOrEmpty(gameQualityString))
			{
				gameQualityType = GameQualityType.QUALITY;
			}
			else
			{
				// The quality comes from its own "gamequality" key, upper-cased to match the enum
				// names. A value that is not an enum name makes Enum.Parse throw.
				gameQualityType = (GameQualityType) System.Enum.Parse(typeof(GameQualityType), gameQualityString.ToUpper());
			}
		}
		
		Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("music", music);
			data.Add("sound", sound);
			data.Add("musicVolume", musicVolume);
			data.Add("soundVolume", soundVolume);
			data.Add("notification", notification);
			data.Add("heroNotification", heroNotification);
			data.Add("troopNotification", troopNotification);
			data.Add("buildingNotification", buildingNotification);
			data.Add("battleNotification", battleNotification);
			data.Add("shieldNotification", shieldNotification);
			data.Add("guildNotification", guildNotification);
			data.Add("eventNotification", eventNotification);
			data.Add("helpShiftNotification", helpShiftNotification);
			// Stored so the next Deserialize can cancel these notifications before new ones are
			// scheduled.
			data.Add("_pushIdList", _pushIdList);
		
			return data;
		}
		
		void Deserialize()
		{
			Init();
			string jsonString = PlayerPrefs.GetString(SETTINGSHASHKEY);
			if(!string.IsNullOrEmpty(jsonString))
			{
				// Each key is applied only when present, so older saves missing a key keep the
				// defaults.
				Dictionary<string, object> data = Json.Deserialize(jsonString) as Dictionary<string, object>;
				
				if(data.ContainsKey("notification"))
				{
					notification = data.GetBool("notification");
				}
				
				if(data.ContainsKey("music"))
				{
					music = data.GetBool("music");
				}
				
				if(data.ContainsKey("sound"))
				{
					sound = data.GetBool("sound");
				}

				if(data.ContainsKey("musicVolume"))
				{
					musicVolume = data.GetFloat("musicVolume");
				}
				
				if(data.ContainsKey("soundVolume"))
				{
					soundVolume = data.GetFloat("soundVolume");
				}
				
				if(data.ContainsKey("heroNotification"))
				{
					heroNotification = data.GetBool("heroNotification");
				}
				
				if(data.ContainsKey("troopNotification"))
				{
					troopNotification = data.GetBool("troopNotification");
				}
				
				if(data.ContainsKey("buildingNotification"))
				{
					buildingNotification = data.GetBool("buildingNotification");
				}
				
				if(data.ContainsKey("battleNotification"))
				{
					battleNotification = data.GetBool("battleNotification");
				}

				if(data.ContainsKey("guildNotification"))
				{
					guildNotification = data.GetBool("guildNotification");
				}

				if(data.ContainsKey("shieldNotification"))
				{
					shieldNotification = data.GetBool("shieldNotification");
				}

				if(data.ContainsKey("eventNotification"))
				{
					eventNotification = data.GetBool("eventNotification");
				}

				if(data.ContainsKey("helpShiftNotification"))
				{
					helpShiftNotification = data.GetBool("helpShiftNotification");
				}
				
				if(data.ContainsKey("_pushIdList"))
				{
					// Every saved ID is cancelled in both the Android plugin and
					// UnityPluginManager, then the list is emptied. A missing or empty list is
					// replaced with a new empty one.
					_pushIdList = data.GetObject("_pushIdList") as List<object>;
					if(_pushIdList != null && _pushIdList.Count > 0)
					{
						foreach(object o in _pushIdList)
						{
							// Numbers come back from JSON parsing as objects, so each is converted
							// to int before cancelling.
							int pushId = System.Convert.ToInt32(o);
							EtceteraAndroid.cancelNotification(pushId);
							
							UnityPluginManager.instance.CancelLocalNotification(pushId);
						}
						
						_pushIdList.Clear();
					}
					else
					{
						_pushIdList = new List<object>();
					}
				}
			}
		}


		/// <summary>
		/// PlayerPrefs key holding the JSON from Serialize.
		/// </summary>
		public const string SETTINGSHASHKEY = "SettingData";
		private const string ANDROID_TICKER_ICON_NAME = "ticker_icon";
		
		private const string ANDROID_LARGE_ICON_NAME = "";
		
		private const long ONE_DAY_SECOND = 86400; // 하루의 초

		/// <summary>
		/// IDs of the notifications scheduled since the last load; created on first use if
		/// Deserialize did not set it.
		/// </summary>
		List<object> _pushIdList;

		public static Settings instance;
	}
}
