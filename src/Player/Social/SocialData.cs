/*
 * Keeps the player's social state: friend-boosting entries with running counts of own and all
 * entries, the fetched friend list, and a time-stamped cache of other users' info. Deserialize
 * rebuilds the entries and counts from a saved dictionary and Serialize writes them back.
 * CalculateCompleteGoldNectar sets each entry's complete flag, which GetPlunderList and
 * GetCompleteList then filter on, so it must run first. Freshness checks compare elapsed server
 * time with caching or limit values from ConfigDataTable.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using Player.Inventory;
using Player.Skill;
using Player.Troop;
using Player.Hero;
using Player.Guild;

namespace Player.Social
{
	public class SocialData : BaseData
	{
		/// <summary>
		/// Server timestamp of the last successful friend list fetch; 0 means none yet, which makes
		/// RefreshFriendList ask the server.
		/// </summary>
		private	long	_friendListConnectedTime = 0;
		private	long	_friendRecommendListConnectedTime = 0;
		
		public	int						totalGold;
		public	int						totalNectar;
		public	int						collectableTotalGold;
		public	int						collectableTotalNectar;
		public long socialResourceReceivedTime = 0;
		
		public delegate void FriendListDoneCallback();
		
		/// <summary>
		/// Holds a single callback: RefreshFriendList replaces it rather than adding to it, and it
		/// runs once the friend list is ready.
		/// </summary>
		public event FriendListDoneCallback friendListDoneHandler = null;
		
		/// <summary>
		/// Each entry's Index is its position when Deserialize built the list; removals do not
		/// renumber the rest.
		/// </summary>
		public List<SocialBoostingData> boostingDataList = new List<SocialBoostingData>();
		/// <summary>
		/// At most one effect is kept; CreateSocialFreindEffect does nothing while this is set.
		/// </summary>
		public GameObject boostingEffect = null;
		
		private List<FriendInfo> 			_friendList = new List<FriendInfo>();
		
		public long friendListConnectedTime 
		{
			get { return _friendListConnectedTime; }
			set { _friendListConnectedTime = value; }
		}
		
		public long friendRecommendListConnectedTime 
		{
			get { return _friendRecommendListConnectedTime; }
			set { _friendRecommendListConnectedTime = value; }
		}
		
		public List<FriendInfo> friendList
		{
			get { return _friendList; }
			set { _friendList = value; }
		}
		
		/// <summary>
		/// Starts true, so before any resource time is recorded the property reports true.
		/// </summary>
		private bool _isSocialConnecting = true; 
		public bool isSocialConnecting 
		{ 
			// With a receive time set, the flag is recomputed on every read: with a caching time
			// of 300 and 120 elapsed it is false, and from 300 on it is true again.
			get 
			{
				if (socialResourceReceivedTime != 0)
				{
					long _durationForTerm = JWWW.instance.serverTimestamp.GetDuration(socialResourceReceivedTime);
					if (_durationForTerm >= ConfigDataTable.instance.socialBoostingListCachingTime)
						_isSocialConnecting = true;
					else 
						_isSocialConnecting = false;
				}
				return _isSocialConnecting;
			}
			set { _isSocialConnecting = value; }
		}
		
		// 부스팅 진행중인 내 친구 수
		public int mySocialBoostingCount { get; set; }
		// 부스팅 진행중인 전체 친구 수
		public int totalSocialBoostingCount { get; set; }
		
		public int totalInviteCount { get; set; }
		
		#region User Info Cache
		/// <summary>
		/// Keyed by user id; each value carries the server time it was added, so freshness is
		/// judged when read rather than by eviction.
		/// </summary>
		private Dictionary<long, GuildUserInfo> _userInfoCache = new Dictionary<long, GuildUserInfo>();
		
		#endregion
		
		#region Constructor
		public SocialData(PlayerData playerData)
		{
			this.playerData = playerData;
			version = 100;
		}
		#endregion
		
		#region Public Methods
		public override void ArrangeData()
		{
			
		}
		
		public override void ResetGamePlayData()
		{
		}
		
		/// <summary>
		/// With the time at 0 the property stops recomputing and reports true until a new receive
		/// time is set.
		/// </summary>
		public void ResetsocialResourceReceivedTime()
		{
			socialResourceReceivedTime = 0;
			_isSocialConnecting = true;
		}
		
		/// <summary>
		/// Counters drop once for each entry passed in; List.Remove matches by reference, so only
		/// the same objects leave boostingDataList.
		/// </summary>
		public void RemoveCollectList(List<SocialBoostingData> copiedBoostingList)
		{
			for (int i = 0; i < copiedBoostingList.Count; i++)
			{
				totalSocialBoostingCount--;
				if (copiedBoostingList[i].isMine)
					mySocialBoostingCount--;
				
				boostingDataList.Remove(copiedBoostingList[i]);
			}
		}
		
		/// <summary>
		/// Searches from the end, removes only the first match found there and adjusts the counters
		/// once.
		/// </summary>
		public void RemoveCollectList(int index)
		{
			for (int i = boostingDataList.Count - 1; i >= 0; --i)
			{
				if (boostingDataList[i].Index == index)
				{
					totalSocialBoostingCount--;
					if (boostingDataList[i].isMine)
						mySocialBoostingCount--;
					
					boostingDataList.RemoveAt(i);
					break;
				}
			}
		}
		
		/// <summary>
		/// With checkCount true the effect is created only if there is at least one boosting entry;
		/// with false the count is ignored, because the else binds to the inner if and leaves
		/// canCreateEffect true.
		/// </summary>
		public void CreateSocialFreindEffect(Transform transParent, bool checkCount = true)
		{
			bool canCreateEffect = true;
			
			if (checkCount)
			if (boostingDataList != null && boostingDataList.Count > 0) {
				canCreateEffect = true;
			}
			else canCreateEffect = false;
			
			if (canCreateEffect)
			if (boostingEffect == null)
			{
				// The effect is parented to transParent and its local transform reset, so it sits
				// at the parent's origin with unit scale and moves with the parent.
				boostingEffect = JEffect.instance.Play("Bg_Friendboosting",
										transParent.position,
										Quaternion.Euler(0,0,0),
										new Vector3(1,1,1));
				boostingEffect.transform.parent = transParent;
				boostingEffect.transform.localPosition = Vector3.zero;
				boostingEffect.transform.localRotation = Quaternion.identity;
				boostingEffect.transform.localScale = Vector3.one;
			}
		}
		
		public void DeleteSocialFreindEffect()
		{
			// The field is not cleared; Unity's null check on a destroyed object turns true only
			// once Destroy takes effect at the end of the frame, so a create call in the same
			// frame still sees the old effect.
			if (boostingEffect != null)
				GameObject.Destroy(boostingEffect);
		}
		
		/// <summary>
		/// Marks each entry complete once its elapsed time reaches boostingLimitTime and sums
		/// resourceValue of completed entries into both totals; with a limit of 3600 and 4000
		/// elapsed, remainTime is -400 and the entry counts.
		/// </summary>
		public void CalculateCompleteGoldNectar()
		{
			int tempGold = 0;
			int tempNectar = 0;
			
			for (int i = 0; i < boostingDataList.Count; i++)
			{
				long _durationForTerm = JWWW.instance.serverTimestamp.GetDuration(boostingDataList[i].boostingTime);
				long remainTime = ConfigDataTable.instance.boostingLimitTime - _durationForTerm;
				
				if (remainTime > 0)
					boostingDataList[i].complete = false;
				else
					boostingDataList[i].complete = true;
				
				if (boostingDataList[i].complete)
				{
					tempGold += boostingDataList[i].resourceValue;
					tempNectar += boostingDataList[i].resourceValue;
				}
			}
			totalGold = tempGold;
			totalNectar = tempNectar;
		}
		
		/// <summary>
		/// True when the list is empty or any entry has reached the limit; false only when every
		/// entry is still within boostingLimitTime.
		/// </summary>
		public bool isMultiBoosting
		{
			get
			{
				if (boostingDataList.Count > 0)
				{
					for (int i = 0; i < boostingDataList.Count; i++)
					{
						long durationForTerm = JWWW.instance.serverTimestamp.GetDuration(boostingDataList[i].boostingTime);
						long remainTime = ConfigDataTable.instance.boostingLimitTime - durationForTerm;
						if (remainTime <= 0)						
							return true;
					}
					return false; 
				}
				return true;
			}
		}
		
		/// <summary>
		/// Returns a new list of this friend's entries, oldest boostingTime first; List.Sort is
		/// unstable, so entries with equal times may come in any order.
		/// </summary>
		public List<SocialBoostingData> GetTotalBoostingDataByUid(long fuid)
		{
			List<SocialBoostingData> boostingByUidList = new List<SocialBoostingData>();
			
			for (int i = 0; i < boostingDataList.Count; i++)
			{
				if (boostingDataList[i].fuid == fuid)
					boostingByUidList.Add(boostingDataList[i]);
			}
			
			boostingByUidList.Sort(delegate(SocialBoostingData cmp1, SocialBoostingData cmp2)
				       {
				return cmp1.boostingTime.CompareTo(cmp2.boostingTime);
			});
			
			return boostingByUidList;
		}
		
		/// <summary>
		/// Drops other players' entries whose fuid is in collectedFriendUIDList, then, if
		/// boost_FriendUIDList has any element, restarts every own entry's timer regardless of the
		/// uids it holds, and zeros the totals.
		/// </summary>
		public void CollectCompletedSocialBoosting(List<long> collectedFriendUIDList, List<long> boost_FriendUIDList)
		{
			if (collectedFriendUIDList != null)
			for (int i = boostingDataList.Count -1; i >= 0; i--)
			{
				for (int j = 0; j < collectedFriendUIDList.Count; j++)
				{
					if (!boostingDataList[i].isMine)
					if ( boostingDataList[i].fuid  ==  collectedFriendUIDList[j] )
					{
						boostingDataList.Remove(boostingDataList[i]);
						break;
					}
				}
			}
			
			if (boost_FriendUIDList != null && boost_FriendUIDList.Count > 0)
			for (int i = 0; i < boostingDataList.Count; i++)
			{
				if (boostingDataList[i].isMine)
				{
					boostingDataList[i].ResetBoostingTime();
				}
			}
			
			totalGold = 0;
			totalNectar = 0;
		}
		
		/// <summary>
		/// Uses each entry's complete flag as last set by CalculateCompleteGoldNectar; a ratio of 0
		/// skips the loop but still returns the ratio with an empty plunder list.
		/// </summary>
		public Dictionary<string, object> GetPlunderList(float plunderedRatio)
		{
			Dictionary<string, object> root = new Dictionary<string, object>();
			List<object> attackable = new List<object>();
			if (plunderedRatio != 0)
			for (int i = 0; i < boostingDataList.Count; i++)
			{
				Dictionary<string, object> dic = new Dictionary<string, object>();
				if ( boostingDataList[i].complete )
				{
					dic.Add("bt", boostingDataList[i].boostingTime);
					dic.Add("fuid", boostingDataList[i].fuid);
					dic.Add("lv", boostingDataList[i].level);
					dic.Add("nick", boostingDataList[i].nickname);
					// The cast truncates toward zero: 155 at a ratio of 0.3 gives 46.5, sent as
					// 46.
					dic.Add("value", (int)(boostingDataList[i].resourceValue * plunderedRatio));
					dic.Add("guild_uid", boostingDataList[i].guildUid);
					dic.Add("guild_name", boostingDataList[i].guildName);
					dic.Add("guild_symbol", boostingDataList[i].guildTextureId);
					attackable.Add(dic);
				}
			}
			root.Add("plunderedRatio", plunderedRatio);
			root.Add("plunder", attackable);
			return root;
		}
		
		public Dictionary<string, object> GetCompleteList()
		{
			Dictionary<string, object> root = new Dictionary<string, object>();
			List<object> collected = new List<object>();
			for (int i = 0; i < boostingDataList.Count; i++)
			{
				Dictionary<string, object> dic = new Dictionary<string, object>();
				if ( boostingDataList[i].complete )
				{
					dic.Add("bt", boostingDataList[i].boostingTime);
					dic.Add("fuid", boostingDataList[i].fuid);
					dic.Add("lv", boostingDataList[i].level);
					dic.Add("nick", boostingDataList[i].nickname);
					dic.Add("value", boostingDataList[i].resourceValue);
					dic.Add("guild_uid", boostingDataList[i].guildUid);
					dic.Add("guild_name", boostingDataList[i].guildName);
					dic.Add("guild_symbol", boostingDataList[i].guildTextureId);
					collected.Add(dic);
				}
			}
			root.Add("collected", collected);
			return root;
		}
		
		/// <summary>
		/// Limited to the completed entry whose Index matches; since Deserialize numbers entries by
		/// position, this is normally one entry or none.
		/// </summary>
		public Dictionary<string, object> GetCompleteList(int index)
		{
			Dictionary<string, object> root = new Dictionary<string, object>();
			List<object> collected = new List<object>();
			for (int i = 0; i < boostingDataList.Count; i++)
			{
				Dictionary<string, object> dic = new Dictionary<string, object>();
				if ( boostingDataList[i].complete && boostingDataList[i].Index == index)
				{
					dic.Add("bt", boostingDataList[i].boostingTime);
					dic.Add("fuid", boostingDataList[i].fuid);
					dic.Add("lv", boostingDataList[i].level);
					dic.Add("nick", boostingDataList[i].nickname);
					dic.Add("value", boostingDataList[i].resourceValue);
					dic.Add("guild_uid", boostingDataList[i].guildUid);
					dic.Add("guild_name", boostingDataList[i].guildName);
					dic.Add("guild_symbol", boostingDataList[i].guildTextureId);
					collected.Add(dic);
				}
			}
			root.Add("collected", collected);
			return root;
		}
		#endregion

		#region Methods
		/// <summary>
		/// complete and Index are not written; Deserialize rebuilds Index from position and
		/// CalculateCompleteGoldNectar recomputes complete.
		/// </summary>
		public override Dictionary<string, object> Serialize()
		{
			var dic = new Dictionary<string, object>();
			
			dic.Add("VER", version);
			
			List<object> _boostingList = new List<object>();
			for (int i = 0; i < boostingDataList.Count; i++)
			{
				var _boostingDic = new Dictionary<string, object>();
				_boostingDic.Add("isMy", boostingDataList[i].isMine);
				_boostingDic.Add("bt", boostingDataList[i].boostingTime);
				_boostingDic.Add("fuid", boostingDataList[i].fuid);
				_boostingDic.Add("lv", boostingDataList[i].level);
				_boostingDic.Add("nick", boostingDataList[i].nickname);
				_boostingDic.Add("value", boostingDataList[i].resourceValue);
				_boostingDic.Add("guild_uid", boostingDataList[i].guildUid);
				_boostingDic.Add("guild_name", boostingDataList[i].guildName);
				_boostingDic.Add("guild_symbol", boostingDataList[i].guildTextureId);
				
				_boostingList.Add(_boostingDic);
			}
			dic.Add("BOOSTING", _boostingList);
			
			
			dic.Add("TOTAL_INVITE_COUNT", totalInviteCount);
			
			return dic;
		}
		
		/// <summary>
		/// The invite count is reset first so a missing key leaves it at 0; without BOOSTING the
		/// current list and counters stay as they are.
		/// </summary>
		public override void Deserialize(Dictionary<string, object> dic)
		{
			totalInviteCount = 0;
			
			if (dic.ContainsKey("VER"))
				version = dic.GetInt("VER");
			
			if (dic.ContainsKey("BOOSTING"))
			{
				// BOOSTING must hold a List<object> of dictionaries; isMy, bt, fuid and value are
				// read for every entry, lv and nick only when present, and the guild name and
				// symbol only when guild_uid is present.
				List<object> _boostingList = dic.GetObject("BOOSTING") as List<object>;
				
				boostingDataList.Clear();
				
				int meCnt = 0, totalCnt = 0;
				for (int i = 0; i < _boostingList.Count; i++)
				{
					var _boostingDic = _boostingList[i] as Dictionary<string, object>;
						
					SocialBoostingData sBD = new SocialBoostingData();
					sBD.Index = i;
					sBD.isMine = _boostingDic.GetBool("isMy");
					sBD.boostingTime = _boostingDic.GetLong("bt");
					sBD.fuid = _boostingDic.GetLong("fuid");
					if (_boostingDic.ContainsKey("lv"))
						sBD.level = _boostingDic.GetInt("lv");
					if (_boostingDic.ContainsKey("nick"))
						sBD.nickname = _boostingDic.GetString("nick");
					sBD.resourceValue = _boostingDic.GetInt("value");
					if (_boostingDic.ContainsKey("guild_uid"))
					{
						sBD.guildUid = _boostingDic.GetLong("guild_uid");
						sBD.guildName = _boostingDic.GetString("guild_name");
						sBD.guildTextureId = _boostingDic.GetString("guild_symbol");
					}
					
					boostingDataList.Add(sBD);
					if (sBD.isMine)
						meCnt ++;
																		
					totalCnt ++;
				}
				mySocialBoostingCount = meCnt;
				totalSocialBoostingCount = totalCnt;
					
				// Pushes the rebuilt data to the cached town hall when one exists.
				if (playerData.bgData.cachedBgTownHall != null)		
					playerData.bgData.cachedBgTownHall.SetResources(this);
			}
				
			if (dic.ContainsKey("TOTAL_INVITE_COUNT"))
				totalInviteCount = dic.GetInt("TOTAL_INVITE_COUNT");
		}
		#endregion
		
		public bool IsFriend(long friendUid)
		{
			for (int i = 0; i < _friendList.Count; i++)
			{
				if (_friendList[i].uid == friendUid)
					return true;
			}
			return false;
		}
		
		public void ResetFriendConnectedTime()
		{
			_friendListConnectedTime = 0;
		}
		
		public void ResetRecommendFriendConnectedTime()
		{
			_friendRecommendListConnectedTime = 0;
		}
		
		/// <summary>
		/// Requests the list when never fetched or when more than friendListCachingTime has passed;
		/// exactly that much time still counts as fresh and answers at once from the cache.
		/// </summary>
		public void RefreshFriendList(FriendListDoneCallback callback)
		{
			friendListDoneHandler = callback;
			
			if (friendListConnectedTime == 0)
			{
				NetworkManager.instance.RequestFriendList(DidRefreshFriendList);
			}
			else
			{
				/* Friend List 중 lastLogin에 대한 시간  갱신을 위해서 
				 * 마지막 요청 시점으로 부터 캐싱 시간이 지난후 다시 콜 하도록 한다 
				 */
				long _durationForTerm = JWWW.instance.serverTimestamp.GetDuration(friendListConnectedTime);
				if (_durationForTerm > ConfigDataTable.instance.friendListCachingTime)
				{
					NetworkManager.instance.RequestFriendList(DidRefreshFriendList);	
				}
				else 
				{
					if (friendListDoneHandler != null)
						friendListDoneHandler();
				}
			}
		}
		
		/// <summary>
		/// On error it returns without updating the time or invoking the handler, so the
		/// RefreshFriendList callback is not called.
		/// </summary>
		public void DidRefreshFriendList(ServerErrorType errorType, object p_Data) {

			if(errorType != ServerErrorType.None) {
				return;
			}
			
			friendList = p_Data as List<FriendInfo>;
			friendListConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			
			FiveRocksManager.instance.SetUserFriendCount(friendList.Count);
				
			if (friendListDoneHandler != null) {
				friendListDoneHandler();
			}
		}
		
		#region User Info Cache
		public void ResetUserInfoCache()
		{
			_userInfoCache.Clear();
		}
		
		/// <summary>
		/// Removes the first boosting entry for this uid, only if the uid is currently cached, and
		/// adjusts the counters; the break is required because changing the list inside foreach
		/// would throw on the next step.
		/// </summary>
		public void RemoveUserInfoFromCache(long uid)
		{
			foreach (SocialBoostingData info in boostingDataList)
			{
				if (info.fuid == uid && _userInfoCache.ContainsKey(info.fuid))
				{
					totalSocialBoostingCount--;
					if (info.isMine)
						mySocialBoostingCount--;
					
					boostingDataList.Remove(info);
					break;
				}
			}
			
			if (_userInfoCache != null && _userInfoCache.Count > 0) {
				_userInfoCache.Remove(uid);
			}
		}
		
		/// <summary>
		/// True only for a cached entry younger than userInfoCachingTime; stale entries stay in the
		/// cache until removed or reset.
		/// </summary>
		public bool isExistCachingUser(long uid)
		{
			if (_userInfoCache != null && _userInfoCache.ContainsKey(uid))
			{
				GuildUserInfo _guildUserInfo = _userInfoCache.GetObject(uid) as GuildUserInfo;
				
				if (JWWW.instance.serverTimestamp.GetDuration(_guildUserInfo.lastCachedTime) < ConfigDataTable.instance.userInfoCachingTime)
				{
					return true;
				}
				return false;
			}
			return false;
		}
		
		/// <summary>
		/// Returns the cached entry whatever its age; call isExistCachingUser first to know whether
		/// it is fresh.
		/// </summary>
		public GuildUserInfo GetCachingUser(long uid)
		{
			if (_userInfoCache != null && _userInfoCache.ContainsKey(uid))
			{
				GuildUserInfo _guildUserInfo = _userInfoCache.GetObject(uid) as GuildUserInfo;
				return _guildUserInfo;
			}
			return null;
		}
		
		/// <summary>
		/// Stamps lastCachedTime on the passed object itself, then stores it with the indexer,
		/// which replaces an existing entry for the same uid instead of throwing.
		/// </summary>
		public void AddUserInfoToCache(long uid, GuildUserInfo userInfo)
		{
			if (_userInfoCache != null)
			{
				userInfo.lastCachedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				_userInfoCache[uid] = userInfo;
			}
		}
		
		#endregion
	}
}
