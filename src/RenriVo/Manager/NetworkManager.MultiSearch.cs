/*
 * Sends the multi-search use-insight and scout requests and turns the server's replies into data
 * for the caller's callback. Each Request method either sends its protocol path straight away
 * through Request, with a WWWCallback naming the matching Response method, or, when isActionLog is
 * set, stores the path, callback and payload in the shared temp fields and starts an action-log
 * sync instead. The two list responses parse matching_list into MultiSearchUserInfo objects with
 * nested MultiSearchHeroInfo entries and record the insight flag on the player data manager. Only
 * ResponseMultiSearch also updates the win, lost and enemy counts, while the scout response passes
 * the raw reply dictionary on to the callback.
 */
using System;
using System.Collections.Generic;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI;
using RenriVo.GUI.Windows;
using UnityEngine;

namespace RenriVo.Manager
{	
	public partial class NetworkManager : MonoBehaviour
	{
		/// <summary>
		/// Signature for handlers that receive notice entries as a list of untyped objects.
		/// </summary>
		public delegate void NoticeListDelegate (List<object> noticeList);
		
		/// <summary>
		/// Builds one MultiSearchUserInfo per matching_list entry, updates the shared multi-search
		/// counters on myPlayerDataManager, and hands the list to the DelegateCallbackObjectData
		/// passed as callbackFunction.
		/// </summary>
		public void ResponseMultiSearch (WWWItem item, object callbackFunction) 
		{
			// On a server error this returns without invoking the callback, so the caller gets no
			// reply for that case.
			if (CheckServerError(item) == false) 
			{
				return;
			}
			
			Dictionary<string, object> data = item.objDownloaded as Dictionary<string, object>;
			// The reply dictionary is kept in a local before Unload, and after this point only
			// gameServerResponseError is read from item.
			item.Unload();
		
			List<MultiSearchUserInfo> multiSearchUserInfoList = new List<MultiSearchUserInfo> ();
			// The counters are reset before parsing so they reflect only this reply, and they stay
			// at zero when matching_list is absent.
			Main.instance.myPlayerDataManager.multiSearchWinEnemyCount = 0;
			Main.instance.myPlayerDataManager.multiSearchLostEnemyCount = 0;
			
			// The insight flag changes only when the key is present, and otherwise the previous
			// value is kept.
			if (data.ContainsKey ("insight_applied")) {
				Main.instance.myPlayerDataManager.multiSearchInsight_applied = data.GetBool ("insight_applied");
			}
			
			if (data.ContainsKey ("matching_list")) {	
				List<object> matching_list = data.GetObject("matching_list") as List<object>;
				if(matching_list != null)
				{					
					// This starting dictionary is replaced on the first pass, because each entry
					// is cast again on every iteration.
					Dictionary<string,object> matchingUserData = new Dictionary<string, object>();
					
					for (int i = 0; i < matching_list.Count; ++i) {
						matchingUserData = matching_list[i] as Dictionary<string,object>;	
						
						MultiSearchUserInfo multiSearchUserInfo = new MultiSearchUserInfo();
						
						// uid and status start at 0, and a field is assigned only when TryGetValue
						// finds its key.
						int uid      = 0;	
						int result = 0;
						if (matchingUserData.TryGetValue("uid", ref uid)) {
							multiSearchUserInfo.uid = uid;
						}
						
						if (matchingUserData.TryGetValue("status", ref result)) {
							multiSearchUserInfo.status = result;
							
							// Example: statuses 2, 1, 2, 0 give a win count of 2 and a lost count
							// of 1, and any other value is counted by neither.
							if (result == 2)
								Main.instance.myPlayerDataManager.multiSearchWinEnemyCount++;
							else if (result == 1)
								Main.instance.myPlayerDataManager.multiSearchLostEnemyCount++;
						}
							
						// Every info key is optional, and a key that is absent leaves that field
						// at its default.
						if (matchingUserData.ContainsKey("info")) 
						{
							Dictionary<string, object> multiSearchInfoData = matchingUserData.GetObject("info") as Dictionary<string, object>;
							if (multiSearchInfoData.ContainsKey("nickname")) {
								multiSearchUserInfo.nickname = multiSearchInfoData.GetString("nickname");
							}
							if (multiSearchInfoData.ContainsKey("level")) {
								multiSearchUserInfo.level = multiSearchInfoData.GetInt("level");
							}
							if (multiSearchInfoData.ContainsKey("trophy")) {
								multiSearchUserInfo.trophy = multiSearchInfoData.GetInt("trophy");
							}
							if (multiSearchInfoData.ContainsKey("show_guild_name")) {
								multiSearchUserInfo.show_guild_name = multiSearchInfoData.GetBool("show_guild_name");
							}
							if (multiSearchInfoData.ContainsKey("guild_name")) {
								multiSearchUserInfo.guild_name = multiSearchInfoData.GetString("guild_name");
							}
							if (multiSearchInfoData.ContainsKey("gold")) {
								multiSearchUserInfo.gold = multiSearchInfoData.GetInt("gold");
							}
							if (multiSearchInfoData.ContainsKey("nectar")) {
								multiSearchUserInfo.nectar = multiSearchInfoData.GetInt("nectar");
							}
							if (multiSearchInfoData.ContainsKey("aether")) {
								multiSearchUserInfo.aether = multiSearchInfoData.GetInt("aether");
							}
							if (multiSearchInfoData.ContainsKey("guild_troops")) {
								multiSearchUserInfo.guild_troops = multiSearchInfoData.GetInt("guild_troops");
							}
							if (multiSearchInfoData.ContainsKey("gold_scale")) {
								multiSearchUserInfo.gold_scale = multiSearchInfoData.GetInt("gold_scale");
							}
							if (multiSearchInfoData.ContainsKey("nectar_scale")) {
								multiSearchUserInfo.nectar_scale = multiSearchInfoData.GetInt("nectar_scale");
							}
							if (multiSearchInfoData.ContainsKey("aether_scale")) {
								multiSearchUserInfo.aether_scale = multiSearchInfoData.GetInt("aether_scale");
							}
							// heros is assigned only when heroes holds a list, and entries that
							// are not dictionaries are skipped, so heros can hold fewer items than
							// the server list.
							if (multiSearchInfoData.ContainsKey("heroes")) {	
								List<object> matching_list_heros = multiSearchInfoData.GetObject("heroes") as List<object>;
								if(matching_list_heros != null)
								{
									multiSearchUserInfo.heros = new List<MultiSearchHeroInfo>();
									for (int j = 0; j < matching_list_heros.Count; ++j) {
										Dictionary<string,object> matchingUserHerosData = matching_list_heros[j] as Dictionary<string,object>;
										
										if( matchingUserHerosData != null ) {
											MultiSearchHeroInfo multiSearchHeroInfo = new MultiSearchHeroInfo();
											if (matchingUserHerosData.ContainsKey("grade")) {
												multiSearchHeroInfo.grade = matchingUserHerosData.GetInt("grade");
											}
											if (matchingUserHerosData.ContainsKey("level")) {
												multiSearchHeroInfo.level = matchingUserHerosData.GetInt("level");
											}
											multiSearchUserInfo.heros.Add(multiSearchHeroInfo);
										}
									}
								}					
							}
						}

						// An entry is added even when none of its keys matched, so the list length
						// always equals matching_list.Count.
						multiSearchUserInfoList.Add(multiSearchUserInfo);
					}
				}
				
				// The list is never null here, so this check always passes, and the enemy count is
				// set whenever matching_list is present. With the four statuses in the example
				// above, the enemy count becomes 4, or 0 if the value is not a list.
				if (multiSearchUserInfoList != null)
					Main.instance.myPlayerDataManager.multiSearchEnemyCount = multiSearchUserInfoList.Count;
			}
			
			// The callback receives the error type and the list, which is empty when matching_list
			// is missing or is not a list.
			if (callbackFunction != null) 
			{
				((DelegateCallbackObjectData) callbackFunction) ((ServerErrorType) item.gameServerResponseError, multiSearchUserInfoList);
			}
		}
		
		// 멀티서치에서 인사이트 보기 프로토콜
		public void RequestMultiSearchUseInsight(DelegateCallbackObjectData callbackFunction) 
		{
			// In action-log mode the request is not sent from here; the path, callback and a null
			// payload are stored in the shared temp fields and the sync is started.
			if (this.isActionLog) 
			{
				tempProtocalName = "/game/multi_search/use_insight";
				tempCallbackObjectData = callbackFunction;
				tempDicData = null;
				SyncActionLogData (ResponseActionLogSync, true);
				return;
			}
			// The direct request carries no payload, and ResponseMultiSearchUseInsight handles the
			// reply.
			Request("/game/multi_search/use_insight", new WWWCallback(this.ResponseMultiSearchUseInsight, callbackFunction));
		}
		
		/// <summary>
		/// Parses the reply the same way as ResponseMultiSearch but leaves the win, lost and enemy
		/// counts untouched, so status is stored only on each user.
		/// </summary>
		public void ResponseMultiSearchUseInsight (WWWItem item, object callbackFunction)
		{
			if (CheckServerError(item) == false) 
			{
				return;
			}
			
			Dictionary<string, object> data = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			List<MultiSearchUserInfo> multiSearchUserInfoList = new List<MultiSearchUserInfo> ();
			
			// As in ResponseMultiSearch, the flag is overwritten only when the reply includes it.
			if (data.ContainsKey ("insight_applied")) {
				Main.instance.myPlayerDataManager.multiSearchInsight_applied = data.GetBool ("insight_applied");
			}
			
			if (data.ContainsKey ("matching_list")) {				
				List<object> matching_list = data.GetObject("matching_list") as List<object>;
				if(matching_list != null)
				{					
					Dictionary<string,object> matchingUserData = new Dictionary<string, object>();
					
					for (int i = 0; i < matching_list.Count; ++i) {
						matchingUserData = matching_list[i] as Dictionary<string,object>;	
						
						MultiSearchUserInfo multiSearchUserInfo = new MultiSearchUserInfo();
						
						int uid      = 0;	
						int result = 0;
						if (matchingUserData.TryGetValue("uid", ref uid)) {
							multiSearchUserInfo.uid = uid;
						}
						
						if (matchingUserData.TryGetValue("status", ref result)) {
							multiSearchUserInfo.status = result;
						}
							
						if (matchingUserData.ContainsKey("info")) 
						{
							Dictionary<string, object> multiSearchInfoData = matchingUserData.GetObject("info") as Dictionary<string, object>;
							if (multiSearchInfoData.ContainsKey("nickname")) {
								multiSearchUserInfo.nickname = multiSearchInfoData.GetString("nickname");
							}
							if (multiSearchInfoData.ContainsKey("level")) {
								multiSearchUserInfo.level = multiSearchInfoData.GetInt("level");
							}
							if (multiSearchInfoData.ContainsKey("trophy")) {
								multiSearchUserInfo.trophy = multiSearchInfoData.GetInt("trophy");
							}
							if (multiSearchInfoData.ContainsKey("show_guild_name")) {
								multiSearchUserInfo.show_guild_name = multiSearchInfoData.GetBool("show_guild_name");
							}
							if (multiSearchInfoData.ContainsKey("guild_name")) {
								multiSearchUserInfo.guild_name = multiSearchInfoData.GetString("guild_name");
							}
							if (multiSearchInfoData.ContainsKey("gold")) {
								multiSearchUserInfo.gold = multiSearchInfoData.GetInt("gold");
							}
							if (multiSearchInfoData.ContainsKey("nectar")) {
								multiSearchUserInfo.nectar = multiSearchInfoData.GetInt("nectar");
							}
							if (multiSearchInfoData.ContainsKey("aether")) {
								multiSearchUserInfo.aether = multiSearchInfoData.GetInt("aether");
							}
							if (multiSearchInfoData.ContainsKey("guild_troops")) {
								multiSearchUserInfo.guild_troops = multiSearchInfoData.GetInt("guild_troops");
							}
							if (multiSearchInfoData.ContainsKey("gold_scale")) {
								multiSearchUserInfo.gold_scale = multiSearchInfoData.GetInt("gold_scale");
							}
							if (multiSearchInfoData.ContainsKey("nectar_scale")) {
								multiSearchUserInfo.nectar_scale = multiSearchInfoData.GetInt("nectar_scale");
							}
							if (multiSearchInfoData.ContainsKey("aether_scale")) {
								multiSearchUserInfo.aether_scale = multiSearchInfoData.GetInt("aether_scale");
							}
							if (multiSearchInfoData.ContainsKey("heroes")) {
								List<object> matching_list_heros = multiSearchInfoData.GetObject("heroes") as List<object>;
								if(matching_list_heros != null)
								{
									multiSearchUserInfo.heros = new List<MultiSearchHeroInfo>();
									for (int j = 0; j < matching_list_heros.Count; ++j) {
										Dictionary<string,object> matchingUserHerosData = matching_list_heros[j] as Dictionary<string,object>;
										
										if( matchingUserHerosData != null ) {
											MultiSearchHeroInfo multiSearchHeroInfo = new MultiSearchHeroInfo();
											if (matchingUserHerosData.ContainsKey("grade")) {
												multiSearchHeroInfo.grade = matchingUserHerosData.GetInt("grade");
											}
											if (matchingUserHerosData.ContainsKey("level")) {
												multiSearchHeroInfo.level = matchingUserHerosData.GetInt("level");
											}
											multiSearchUserInfo.heros.Add(multiSearchHeroInfo);
										}
									}
								}
							}
						}

						multiSearchUserInfoList.Add(multiSearchUserInfo);
					}
				}
			}
			
			// On success the callback receives the list, which is empty when no matching_list was
			// returned.
			if (callbackFunction != null) 
			{
				((DelegateCallbackObjectData) callbackFunction) ((ServerErrorType) item.gameServerResponseError, multiSearchUserInfoList);
			}
		}
		
		// 멀티서치 > 정찰, 공격
		public void RequestMultiSearchScout(DelegateCallbackObjectData callbackFunction, long userId) 
		{
			// The payload holds only the scouted user's id, under target_uid.
			Dictionary<string,object> dicData = new Dictionary<string, object>();
			dicData.Add("target_uid", userId);
			
			// Any exception thrown while gathering the research levels or tracking the event is
			// swallowed, so the scout request still goes out.
			try 
			{				
				int searchCountResearchGrade = Main.instance.myPlayerDataManager.playerData.researchData.GetMultiSearchResearchLevel(Player.MultiSearchResearchType.FINDCOUNT);	
				int goldAddResearchGrade = Main.instance.myPlayerDataManager.playerData.researchData.GetMultiSearchResearchLevel(Player.MultiSearchResearchType.USERGOLD);		
				int nectarAddResearchGrade = Main.instance.myPlayerDataManager.playerData.researchData.GetMultiSearchResearchLevel(Player.MultiSearchResearchType.USERNECTAR);					
				FiveRocksManager.instance.TrackMultiSearchScout(Main.instance.myPlayerDataManager.multiSearchInsight_applied, Main.instance.myPlayerDataManager.playerData.basicData.trophy, 
					searchCountResearchGrade, goldAddResearchGrade, nectarAddResearchGrade);
			} catch (Exception) 
			{
			}
			
			// This is the same action-log branch as the use-insight request, except that the
			// stored payload is the target_uid dictionary.
			if (this.isActionLog) 
			{
				tempProtocalName = "/game/multi_search/scout";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData (ResponseActionLogSync, true);
				return;
			}
			Request("/game/multi_search/scout", new WWWCallback (this.ResponseMultiSearchScout, callbackFunction), dicData);
		}
		
		/// <summary>
		/// Unlike the list responses, this calls the callback on a server error as well, passing
		/// null data together with the error type.
		/// </summary>
		public void ResponseMultiSearchScout (WWWItem item, object playerDataObj)
		{
			if( CheckServerError (item) == false) {
				((DelegateCallbackObjectData) playerDataObj) ((ServerErrorType) item.gameServerResponseError, null);
				return;
			}
		
			Dictionary<string, object> data = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			((DelegateCallbackObjectData) playerDataObj) ((ServerErrorType) item.gameServerResponseError, data);
			
			// The progress dialog is hidden only on the success path, after the callback has run;
			// the error path returns before this line.
			NguiController.instance.HideProgressDialog();
		}
	}
}
