/*
 * Holds one guild's state as parsed from server dictionaries: profile, members, camp resources,
 * active buffs and guild-war status. DeserializeGuildInfo fills most fields from a full guild
 * payload, and DeserializeBattlefieldInfo updates the war-related subset from a battlefield entry.
 * DeserializeBattlefieldForts and DeserializeBattlefieldProtectors rebuild the fort and protector
 * lists. Most fields are overwritten only when their key is present, so values from an earlier
 * call survive a later payload that omits them. The fort and protector readers compare guildUid
 * with the local player's guild uid, so guildUid should be set before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Player.Social;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;

namespace Player.Guild
{
	public class GuildInfo
	{
		/// <summary>
		/// Copied onto each parsed member and compared with the local player's guild uid to set
		/// isEnemy on forts and protectors.
		/// </summary>
		public long guildUid;
		public List<GuildUserInfo> memberList = null;			// 길드원 정보목록
		/// <summary>
		/// Filled from the "master" array, keeping only entries boxed as long. When the server
		/// sends no role, a member whose uid is in this list gets the "master" status.
		/// </summary>
		public List<long> masterList = null;					// 길드장들의 uid
		public int rank;
		public int changedRank;
		public string guildName;								// 길드명칭
		public string guildDesc;								// 길드설명
		public GuildType guildType;
		public string guildTextureId;							// 길드 심볼텍스쳐 ID
		public int requiredTrophy;
		public int totalTrophy;									// 길드 전체 트로피
		/// <summary>
		/// Read from numMembers rather than counted, so it can differ from memberList.Count.
		/// </summary>
		public int memberCount;
		/// <summary>
		/// Cleared and refilled rather than replaced when a buffData LIST arrives; stays null until
		/// some payload carries one.
		/// </summary>
		public List<GuildBuffTable> activeBuffList = null;		// active state buff list
		public int guildTownhallLevel;
		public int gem;											// 보유 중인 gem, 캠프 최초 생성 시 조합 비용으로 대체 사용
		public int star;
		public int gemUsed = 0;									// 캠프에 적용한 총 젬 조합 수 - Sanguo
		public int gold;										// 캠프 건물별 gold를 캠프 골드에서 지불. 건물 제작 시 1회만 사용, 캠프 전체 업그레이드 비용은 아님
		public int nectar;										// Sanguo

		/// <summary>
		/// Cleared and rebuilt on every DeserializeBattlefieldForts call.
		/// </summary>
		public List<GuildFortInfo> fortInfoList = new List<GuildFortInfo>();	// BattleField전쟁시 캠프의 일시적인 포트 정보
		public List<GuildProtectorInfo> protectorInfoList = new List<GuildProtectorInfo>();	// BattleField전쟁시 캠프의 간지 보호자 정보
		public GuildWarGuildStatus guildWarGuildStatus;			// War Field 상황 UNDER_CONSTRUCTION => STANDARD => ALARMING => UNDER_ATTACK => DESTORYED => UNDER_CONSTRUCTION => ...
		public GuildWarStatus guildWarStatus;					// Guild War 상황 NONE => Alarming => UnderAttack => Result => None => ...
		/// <summary>
		/// Reset to 0 when a status block arrives without "next".
		/// </summary>
		public long nextGuildWarStateUpdateTime;				// guildWarStatus의 갱신주기
		public int guildScore = 0;
		public int guildWarScore;
		public int guildWarWinCount;
		public int guildWarRank;
		public int requestCount;
		public bool isRequest;									// true == 공격한 적이 있음.
		public int guildWarCycle;								// 현재 사이클
		public bool isGuildWarProtector;						// 보호자 여부
		public long updateCooltime;								// 다시 배치 수정하는 쿨타임
		public long registerTime;								// 길드전에 참여 / 신청한 시간

		/// <summary>
		/// Looks the logo up again on every access. Returns null when guildTextureId is null or
		/// empty, or when the id has no entry in the logo table.
		/// </summary>
		public Texture2D guildSymbolTexture
		{
			get
			{
				if (string.IsNullOrEmpty(guildTextureId) == true)
					return null;				
				
				GuildLogoTable table;
				// On a miss TryGetValue leaves table null, and the check below turns that into a
				// null result.
				SocialTable.instance.guildLogoTables.TryGetValue(guildTextureId, out table);
				if (table != null)
				{
					return table.logoTexture;
				}

				return null;
			}
		}

		public void DeserializeGuildInfo(Dictionary<string, object> dic)
		{
			if (dic.ContainsKey("desc"))
				this.guildDesc = dic.GetString("desc");

			if (dic.ContainsKey("rank"))
				this.rank = dic.GetInt("rank");

			if (dic.ContainsKey("name"))
				this.guildName = dic.GetString("name");

			if (dic.ContainsKey("numMembers"))
				this.memberCount = dic.GetInt("numMembers");
			
			if (dic.ContainsKey("symbol"))
				this.guildTextureId = dic.GetString("symbol");
			
			if (dic.ContainsKey("totalTrophy"))
				this.totalTrophy = dic.GetInt("totalTrophy");

			// The type is compared after lowercasing, so "Public" and "PUBLIC" both give PUBLIC;
			// any other value, such as "closed", gives PRIVATE.
			if (dic.ContainsKey("type"))
			{
				string typeStr = dic.GetString("type");
				
				if (typeStr.ToLower().Equals("public"))
				{
					this.guildType = GuildType.PUBLIC;
				}
				else
				{
					this.guildType = GuildType.PRIVATE;
				}
			}

			if (dic.ContainsKey("uid"))
				this.guildUid = dic.GetLong("uid");

			if (dic.ContainsKey("condition"))
			{
				// A condition value that is not a dictionary fails the as-cast and is ignored,
				// leaving requiredTrophy unchanged.
				Dictionary<string, object> conditionDic = dic.GetObject("condition") as Dictionary<string, object>;
				if (conditionDic != null)
				{
					if (conditionDic.ContainsKey("trophy"))
					{
						requiredTrophy = conditionDic.GetInt("trophy");
					}
				}
			}

			if (dic.ContainsKey("master"))
			{
				var masterArray = dic.GetObject("master") as List<object>;
				this.masterList = masterArray.OfType<long>().ToList();
			}

			// initialize member info
			this.memberList = new List<GuildUserInfo>();
			// memberList was replaced just above, so a payload without "members" leaves the guild
			// with an empty member list.
			if (dic.ContainsKey("members"))
			{
				var memberList = dic.GetObject("members") as List<object>;
				
				// Rank comes from the position in the server array, so the order sent decides it:
				// index 0 becomes rank 1, index 4 becomes rank 5.
				for (int i = 0; i < memberList.Count; i++)
				{
					var memberData = memberList[i] as Dictionary<string, object>;

					GuildUserInfo user = new GuildUserInfo();
					user.troopDonationCount = memberData.GetInt("heroAssistPoint");
					user.troopTakeCount = memberData.GetInt("heroAssistedPoint");
					user.level = memberData.GetInt("level");
					user.nickName = memberData.GetString("nickname");
					user.trophy = memberData.GetInt("trophy");
					
					// The final counts come from troopTakeCount and troopDonationCount, or 0 when
					// those keys are absent.
					if (memberData.ContainsKey("troopTakeCount"))
						user.troopTakeCount	= memberData.GetLong("troopTakeCount");	// defense troop receive count(used by sanguo)
					else
						user.troopTakeCount = 0;
					
					if (memberData.ContainsKey("troopDonationCount"))
						user.troopDonationCount	= memberData.GetLong("troopDonationCount");	// defense troop receive count(used by sanguo)
					else
						user.troopDonationCount = 0;
					
					user.joinedTime	= memberData.GetLong("joinedTime");		// guild joined time
					user.uid = memberData.GetLong("uid");
					user.rank = i + 1;
					user.guildUid = this.guildUid;

					// A role sent by the server is used as is. Otherwise the role is derived
					// locally: "member" by default, "newbie" when fewer than 7 days have passed
					// since joinedTime by server time, and "master" when the uid is in masterList.
					// The master check runs last, so a master who joined 3 days ago ends as
					// "master".
					if (memberData.ContainsKey("role") == true)
					{
						user.guildStatus = memberData.GetString("role");
					}
					else		// if server does not send any information. assign default datas directly
					{
						user.guildStatus = "member";

						// check newbie by comparing joined date
						JWWW.ServerTimestamp nowTimestamp = JWWW.instance.serverTimestamp;
						int joinedDay = nowTimestamp.GetElapsedDayFromTimestamp(user.joinedTime);
						
						if (joinedDay < 7)		// 7 days
						{
							user.guildStatus = "newbie";
						}
						
						// check leader
						for (int j = 0; this.masterList != null && j < this.masterList.Count; j++)
						{
							if (this.masterList[j] == user.uid)
							{
								user.guildStatus = "master";
								break;
							}
						}
					}
					
					this.memberList.Add(user);
				}
			}

			// Camp resources sit under guildtown.guildStatus with upper-case keys; each field
			// changes only when its key is present.
			if (dic.ContainsKey("guildtown"))
			{
				Dictionary<string, object> guildTown = dic.GetObject("guildtown") as Dictionary<string, object>;
				if (guildTown.ContainsKey("guildStatus"))
				{
					Dictionary<string, object> status = guildTown.GetObject("guildStatus") as Dictionary<string, object>;
					if (status.ContainsKey("TOWNHALL_LV"))
					{
						guildTownhallLevel = status.GetInt("TOWNHALL_LV");
					}
					if (status.ContainsKey("STAR"))
					{
						star = status.GetInt("STAR");
					}
					if (status.ContainsKey("GEM"))
					{
						gem = status.GetInt("GEM");
					}
					if (status.ContainsKey("GEM_USED"))
					{
						gemUsed = status.GetInt("GEM_USED");
					}
					if (status.ContainsKey("GOLD"))
					{
						gold = status.GetInt("GOLD");
					}
					if (status.ContainsKey("NECTAR"))
					{
						nectar = status.GetInt("NECTAR");
					}
				}

				if (guildTown.ContainsKey("buffData"))
				{
					var buffData = guildTown.GetObject("buffData") as Dictionary<string, object>;
					if (buffData.ContainsKey("LIST"))
					{
						var buffList = buffData.GetObject("LIST") as List<object>;
						// The existing list instance is reused when present, so holders of a
						// reference to it see the new buffs.
						if (activeBuffList != null)
							activeBuffList.Clear();
						else
							activeBuffList = new List<GuildBuffTable>();

						for (int i = 0; i < buffList.Count; i++)
						{
							var id = buffList[i] as string;
							// Ids with no matching buff table are skipped, so activeBuffList can
							// be shorter than LIST.
							var table = GuildTable.instance.GetBuffTableFromId(id);
							if (table != null)
								activeBuffList.Add(table);
						}
					}
				}
			}

			// sanguo field information
			if (dic.ContainsKey("war"))
			{
				// These fields match the ones DeserializeBattlefieldInfo reads, but here they are
				// nested under "war" and use "score" for guildWarScore.
				var guildWarDic = dic.GetObject("war") as Dictionary<string, object>;
				
				// score
				if (guildWarDic.ContainsKey("score"))
				{
					this.guildWarScore = guildWarDic.GetInt("score");
				}
				
				// win count
				if (guildWarDic.ContainsKey("wins"))
				{
					this.guildWarWinCount = guildWarDic.GetInt("wins");
				}
				
				// ranking
				if (guildWarDic.ContainsKey("rank"))
				{
					this.guildWarRank = guildWarDic.GetInt("rank");
				}
				
				// request count
				if (guildWarDic.ContainsKey("request"))
				{
					this.requestCount = guildWarDic.GetInt("request");
				}
				
				// is request
				if (guildWarDic.ContainsKey("is_request"))
				{
					this.isRequest = guildWarDic.GetBool("is_request");
				}
				
				// is guild war protector
				if (guildWarDic.ContainsKey("is_protector"))
				{
					this.isGuildWarProtector = guildWarDic.GetBool("is_protector");
				}
				
				if (guildWarDic.ContainsKey("register"))
				{
					this.registerTime = guildWarDic.GetLong("register");
				}
				
				// status
				if (guildWarDic.ContainsKey("status"))
				{
					var status = guildWarDic.GetObject("status") as Dictionary<string, object>;
					
					// guild status
					if (status.ContainsKey("guild"))
					{
						// Enum.Parse is case-sensitive here, and any name it cannot parse falls
						// back to STANDARD.
						try
						{
							this.guildWarGuildStatus = (GuildWarGuildStatus)Enum.Parse(typeof(GuildWarGuildStatus), status.GetString("guild"));
						}
						catch(System.Exception)
						{
							this.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;
						}
					}

					// war status
					if (status.ContainsKey("war"))
					{
						try
						{
							// An unparsable war status falls back to NONE.
							this.guildWarStatus = (GuildWarStatus)Enum.Parse(typeof(GuildWarStatus), status.GetString("war"));
						}
						catch (System.Exception)
						{
							this.guildWarStatus = GuildWarStatus.NONE;
						}
					}

					if (status.ContainsKey("next"))
					{
						this.nextGuildWarStateUpdateTime = status.GetLong("next");
					}
					else
					{
						// A missing "next" resets the value instead of keeping the previous one.
						this.nextGuildWarStateUpdateTime = 0;
					}
				}
			}
		}

		/// <summary>
		/// Updates the guild from one battlefield entry without touching members, buffs or camp
		/// resources. Keys differ from DeserializeGuildInfo: "score" goes to guildScore,
		/// "war_score" to guildWarScore, and the uid comes from "guild_uid". Status parsing and its
		/// fallbacks match DeserializeGuildInfo.
		/// </summary>
		public void DeserializeBattlefieldInfo(Dictionary<string, object> dic)
		{
			// combat power
			if (dic.ContainsKey("score"))
			{
				this.guildScore = dic.GetInt("score");
			}

			// cup
			if (dic.ContainsKey("war_score"))
			{
				this.guildWarScore = dic.GetInt("war_score");
			}
			
			// member count
			if (dic.ContainsKey("numMembers"))
			{
				this.memberCount = dic.GetInt("numMembers");
			}
			
			// win count
			if (dic.ContainsKey("wins"))
			{
				this.guildWarWinCount = dic.GetInt("wins");
			}

			// register time
			if (dic.ContainsKey("register"))
			{
				this.registerTime = dic.GetLong("register");
			}
			
			// request count
			if (dic.ContainsKey("request"))
			{
				this.requestCount = dic.GetInt("request");
			}
			
			// is request
			if (dic.ContainsKey("is_request"))
			{
				this.isRequest = dic.GetBool("is_request");
			}
			
			// rank
			if (dic.ContainsKey("rank"))
			{
				this.guildWarRank = dic.GetInt("rank");
			}
			
			// uid
			if (dic.ContainsKey("guild_uid"))
			{
				this.guildUid = dic.GetLong("guild_uid");
			}
			
			// name
			if (dic.ContainsKey("name"))
			{
				this.guildName = dic.GetString("name");
			}
			
			// symbol
			if (dic.ContainsKey("symbol"))
			{
				this.guildTextureId = dic.GetString("symbol");
			}
			
			// cycle
			if (dic.ContainsKey("cycle"))
			{
				this.guildWarCycle = dic.GetInt("cycle");
			}
			
			// is protector
			if (dic.ContainsKey("is_protector"))
			{
				this.isGuildWarProtector = dic.GetBool("is_protector");
			}
			
			// update cooltime
			if (dic.ContainsKey("update_cooltime"))
			{
				// updateCooltime is set only by this method, never by DeserializeGuildInfo.
				this.updateCooltime = dic.GetLong("update_cooltime");
			}
			
			// status
			if (dic.ContainsKey("status"))
			{
				var status = dic.GetObject("status") as Dictionary<string, object>;
				
				// guild status
				if (status.ContainsKey("guild"))
				{
					try
					{
						this.guildWarGuildStatus = (GuildWarGuildStatus)Enum.Parse(typeof(GuildWarGuildStatus), status.GetString("guild"));
					}
					catch(System.Exception)
					{
						this.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;
					}
				}
				
				// war status
				if (status.ContainsKey("war"))
				{
					try
					{
						this.guildWarStatus = (GuildWarStatus)Enum.Parse(typeof(GuildWarStatus), status.GetString("war"));
					}
					catch (System.Exception)
					{
						this.guildWarStatus = GuildWarStatus.NONE;
					}
				}
				
				if (status.ContainsKey("next"))
				{
					this.nextGuildWarStateUpdateTime = status.GetLong("next");
				}
				else
				{
					this.nextGuildWarStateUpdateTime = 0;
				}
			}
		}

		/// <summary>
		/// Adds one fort per dictionary key. Each key must name a GuildTownType member, because
		/// Enum.Parse throws otherwise and the entries after it are not read.
		/// </summary>
		public void DeserializeBattlefieldForts(Dictionary<string, object> dic)
		{
			this.fortInfoList.Clear();
			
			foreach(var kv in dic)
			{
				var readForts = default(GuildFortInfo);
				
				readForts = new GuildFortInfo();
				
				// type
				readForts.type = (GuildTownType)Enum.Parse(typeof(GuildTownType), kv.Key);
				
				var fortDataDic = kv.Value as Dictionary<string, object>;
				
				// destroyed rate
				if (fortDataDic.ContainsKey("destroy_rate"))
				{
					readForts.destroyedRate	= fortDataDic.GetInt("destroy_rate");
				}

				// The same comparison is made for every fort in one call, so either all forts are
				// marked as enemy or none are.
				readForts.isEnemy = Main.instance.myPlayerDataManager.playerData.basicData.guildUid != this.guildUid;
				
				// ok
				this.fortInfoList.Add(readForts);
			}
		}
		
		/// <summary>
		/// Rebuilds protectorInfoList with one entry per key. Each key must name a ProtectorSlot
		/// member for Enum.Parse to succeed.
		/// </summary>
		public void DeserializeBattlefieldProtectors(Dictionary<string, object> dic)
		{
			this.protectorInfoList.Clear();
			
			foreach(var kv in dic)
			{
				var readProtector = default(GuildProtectorInfo);

				readProtector = new GuildProtectorInfo();
				
				// slot
				readProtector.slot = (ProtectorSlot)Enum.Parse(typeof(ProtectorSlot), kv.Key);
				
				var protectorDataDic = kv.Value as Dictionary<string, object>;
				
				// nickName
				if (protectorDataDic.ContainsKey("nick"))
				{
					readProtector.nickName = protectorDataDic.GetString("nick");
				}
				
				// level
				if (protectorDataDic.ContainsKey("lv"))
				{
					readProtector.level	= protectorDataDic.GetInt("lv");
				}
				
				// destroyed rate
				if (protectorDataDic.ContainsKey("destroy_rate"))
				{
					readProtector.destroyedRate	= protectorDataDic.GetInt("destroy_rate");
				}
				
				if (protectorDataDic.ContainsKey("uid"))
				{
					readProtector.uid	= protectorDataDic.GetInt("uid");
				}

				// Marked as enemy when this guild is not the local player's guild, the same rule
				// used for forts.
				readProtector.isEnemy = Main.instance.myPlayerDataManager.playerData.basicData.guildUid != this.guildUid;
				
				// ok
				this.protectorInfoList.Add(readProtector);
			}
		}
	}
}
