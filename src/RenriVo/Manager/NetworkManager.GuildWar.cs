/*
 * Sends guild-war and gem-purchase requests to the game server and turns each reply into a call on
 * the caller's delegate. Each Request method builds an optional parameter dictionary and passes it
 * to Request with a JWWW.WWWCallback that pairs a Response handler with the caller's delegate; the
 * handler runs when the download finishes. Handlers check CheckServerError, read
 * item.objDownloaded before item.Unload(true) frees it, call the delegate and, on success, hide
 * the progress dialog. The attack-end report pulls battle state from the Main singleton, player
 * data and ReplayManager, and purchase requests may be deferred behind an action-log sync through
 * shared temp fields.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.AssistantSystem.J;
using Player;
using Player.Hero;
using Player.Skill;
using Player.Troop;
using Player.Guild;
namespace RenriVo.Manager
{
	public partial class NetworkManager : MonoBehaviour
	{
		#region Guild War Manager
		#region war/visit/end
		/// <summary>
		/// Ends a visit to one guild-war map position, identified by the guild uid and map pos. On
		/// success the callback receives null; when CheckServerError fails, this handler returns
		/// without calling it.
		/// </summary>
		public void RequestGuildWarVisitEnd(long uid, int pos, JWWW.DelegateCallbackObject2 callbackFunction)
		{
			Dictionary<string, object> jParam = new Dictionary<string, object>();
			
			jParam.Add("guild_uid", uid);
			jParam.Add("pos", pos);

			Request("/guild/war/visit/end", new JWWW.WWWCallback(ResponseGuildWarVisitEnd, callbackFunction), jParam);
		}
		
		void ResponseGuildWarVisitEnd(JWWW.WWWItem item, System.Object callbackFunction)
		{
			// On a server error neither the callback nor HideProgressDialog runs here.
			if (!CheckServerError(item))
				return;

			item.Unload(true);

			if (callbackFunction != null)
			{
				((JWWW.DelegateCallbackObject2)callbackFunction)(null);
			}

			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region war/attack/start
		/// <summary>
		/// Starts an attack on a guild-war map position. The callback's bool is true only on
		/// success, so a caller can branch on it alone and use the int for the error code.
		/// </summary>
		public void RequestGuildWarAttackStart(long uid, int pos, JWWW.DelegateCallbackDic<int, bool> callbackFunction)
		{
			Dictionary<string, object> jParam = new Dictionary<string, object>();

			jParam.Add("guild_uid", uid);
			jParam.Add("pos", pos);
			Request("/guild/war/attack/start", new JWWW.WWWCallback(ResponseGuildWarAttackStart, callbackFunction), jParam);
		}
		
		void ResponseGuildWarAttackStart(JWWW.WWWItem item, System.Object callbackFunction)
		{
			// The failure path forwards the server's error code with false; the success path below
			// sends (int)ServerErrorType.Succeed with true.
			if (!CheckServerError(item))
			{
				((JWWW.DelegateCallbackDic<int, bool>)callbackFunction)(item.gameServerResponseError, false);
				return;
			}

			item.Unload(true);
			
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallbackDic<int, bool>)callbackFunction)((int)ServerErrorType.Succeed, true);
			}

			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region war/attack/end
		/// <summary>
		/// Reports the outcome of a finished guild-war attack. Start time, guild uid and map
		/// position come from guildAttackController, which must still hold the values for the
		/// battle being reported. Damaged enemy buildings and guardians come from the enemy player
		/// data, and the replay comes from ReplayManager, so this must run after the battle has
		/// stopped recording.
		/// </summary>
		public void RequestGuildWarAttackEnd(Controller.MainController.GuildAttackController.AttackResultDelegate guildWarAttackResultCallback)
		{
			PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
			PlayerData enemyPlayerData = playerData.enemyPlayerData;
			TroopData troopData = playerData.troopData;
			Dictionary<string, object> jParam = new Dictionary<string, object>();
			jParam.Add("startTime", Controller.Main.instance.guildAttackController.battleStartTime);
			jParam.Add("guild_uid", Controller.Main.instance.guildAttackController.guildUid);
			jParam.Add("pos", Controller.Main.instance.guildAttackController.guildWarMapPos);
			jParam.Add("damagedBgData", enemyPlayerData.bgData.GetDamagedBgObject());
			jParam.Add("damagedGuardians", enemyPlayerData.heroData.GetDamagedGuardians());

			//배포한 부대
			Dictionary<string, object> deployedTroopObject = new Dictionary<string, object>();

			// The Trojan horse flag is set only by a troop that passes the filters below, so a
			// skipped external or donation troop never sets it.
			bool isTrojanHorseDeployed = false;
			foreach (TroopObject troopObj in troopData.deployedTroopObjects)
			{
				// Troops are counted per troop product id. For example, three deployed troops with
				// product id 12 and one with id 7 give {"12": 3, "7": 1}.
				if (troopObj.isExternal)	//길드 부대는 보내지 않는다
				{
					continue;
				}
				
				// Donation troops are excluded both by type and by the isDonationTroop flag; guild
				// troops are reported separately below from a different list.
				if (troopObj.troopType == TroopType.DONATION) continue;
				if (troopObj.isDonationTroop)
					continue;

				//배치된 부대 유무
				if (deployedTroopObject.ContainsKey(troopObj.troopProductTable.id.ToString()))
				{
					// Counts are stored as boxed ints, read back with GetInt, incremented and
					// written back under the same key.
					int count = deployedTroopObject.GetInt(troopObj.troopProductTable.id.ToString());
					count++;
					deployedTroopObject[troopObj.troopProductTable.id.ToString()] = count;
				}
				else
				{
					deployedTroopObject.Add(troopObj.troopProductTable.id.ToString(), 1);
				}

				if (troopObj.troopType == TroopType.TROJANHORSE)
					isTrojanHorseDeployed = true;
			}
			jParam.Add("deployedTroop", deployedTroopObject);
			jParam.Add("isTrojanHorseDeployed", isTrojanHorseDeployed);

			//배포한 수호신(hp를 최대치로 가진 영웅을 포함한다)
			List<string> deployedHeroIdList = new List<string>();
			List<string> deadHeroIdList = new List<string>();
			HeroData heroData = playerData.heroData;
			foreach (BaseHeroObject deployedHeroObject in heroData.deployedHeroObjects)
			{
				deployedHeroIdList.Add(deployedHeroObject.id);
				if (!deployedHeroObject.isAlive)
					deadHeroIdList.Add(deployedHeroObject.id);
			}
			jParam.Add("deployedHero", deployedHeroIdList);
			jParam.Add("deadHero", deadHeroIdList);

			//파괴한 부대
			Dictionary<string, object> deadTroopObject = new Dictionary<string, object>();
			// Destroyed own troops come from guildAttackController.deadTroopObjects, skipping
			// external and DONATION-type troops, and are counted per product id exactly like the
			// deployed troops.
			foreach (TroopObject deadTroopObj in Controller.Main.instance.guildAttackController.deadTroopObjects)
			{
				if (deadTroopObj.isExternal)
				{
					continue;
				}
				
				if (deadTroopObj.troopType == TroopType.DONATION) continue;
				string deadTroopObjId = deadTroopObj.troopProductTable.id.ToString();
				//배치된 부대 유무
				if (deadTroopObject.ContainsKey(deadTroopObjId))
				{
					int count = deadTroopObject.GetInt(deadTroopObjId);
					count++;
					deadTroopObject[deadTroopObjId] = count;
				}
				else
				{
					deadTroopObject.Add(deadTroopObjId, 1);
				}
			}
			jParam.Add("deadTroop", deadTroopObject);

			// The hp value is read from the static RenriVoUtility.hp at the moment of sending.
			jParam.Add("hp", RenriVoUtility.hp);

			//배포한 길드 부대
			if (Controller.Main.instance.guildAttackController.isDeployedDonationTroops)
			{
				//배포한 길드 부대
				Dictionary<string, object> deployedDonationTroopObject = new Dictionary<string, object>();

				// Builds a nested map of troop type name, then level, then count. For example, two
				// level-3 and one level-5 troops of the same type give {"typeName": {"3": 2, "5":
				// 1}}.
				List<TroopObject> deployedTroopObjectsInDonation = Controller.Main.instance.guildAttackController.deployedTroopObjectsInDonation;
				foreach (TroopObject troopObj in deployedTroopObjectsInDonation)
				{
					string troopTypeName = troopObj.troopTypeName;
					string troopLevel = troopObj.troopProductTable.level.ToString();

					//배치된 부대 유무
					if (deployedDonationTroopObject.ContainsKey(troopTypeName))
					{
						// The inner maps are created as Dictionary<string, int>, so this cast
						// returns the same instance and the count is updated in place inside
						// deployedDonationTroopObject.
						Dictionary<string, int> levelDic = deployedDonationTroopObject.GetObject(troopTypeName) as Dictionary<string, int>;
						//레벨이 있는지
						if (levelDic.ContainsKey(troopLevel))
						{
							int count = levelDic.GetInt(troopLevel);
							count++;
							levelDic[troopLevel] = count;
						}
						else
						{
							levelDic.Add(troopLevel, 1);
						}
					}
					else
					{
						Dictionary<string, int> levelDic = new Dictionary<string, int>();
						levelDic.Add(troopLevel, 1);
						deployedDonationTroopObject.Add(troopTypeName, levelDic);
					}
				}

				// guildhallLevel is sent only together with deployedGuildTroop, taken from the
				// player's cached guild hall.
				jParam.Add("deployedGuildTroop", deployedDonationTroopObject);
				jParam.Add("guildhallLevel", playerData.bgData.cachedGuildHall.bgProductTable.level);
			}

			//죽은 수호신          
			jParam.Add("killedHero", enemyPlayerData.heroData.deadHeroObjectCount);

			// The serialized replay is flushed only in the success path of
			// ResponseGuildWarAttackEnd, so it remains available after a failed report.
			string replayData = ReplayManager.instance.serializedReplayRecordingData;
			jParam.Add("replayData", replayData);
			// The result delegate rides in the WWWCallback and is invoked by
			// ResponseGuildWarAttackEnd.
			Request("/guild/war/attack/end", new JWWW.WWWCallback(ResponseGuildWarAttackEnd, guildWarAttackResultCallback), jParam);
		}

		/// <summary>
		/// Turns the attack-end reply into a GuildAttackResultServerParam. Each field is set only
		/// when its key is present, so missing keys leave the object's defaults. On a server error
		/// the delegate gets the error code and a null result.
		/// </summary>
		public void ResponseGuildWarAttackEnd(JWWW.WWWItem item, object callbackObject)
		{
			if (!CheckServerError(item))
			{
				((Controller.MainController.GuildAttackController.AttackResultDelegate)callbackObject)(item.gameServerResponseError, null);
				return;
			}

			Controller.MainController.GuildAttackController.GuildAttackResultServerParam resultParam = new Controller.MainController.GuildAttackController.GuildAttackResultServerParam();

			// This is a direct cast: a null download passes through and skips all parsing, while a
			// non-dictionary value throws InvalidCastException.
			Dictionary<string, object> responseObj = (Dictionary<string, object>)item.objDownloaded;
			item.Unload(true);

			if (responseObj != null)
			{
				// heroes maps hero id to an object with an EXP entry. A missing EXP yields 0 and
				// an empty id is dropped; for example {"h1": {"EXP": 40}, "h2": {}} gives {"h1":
				// 40, "h2": 0}.
				if (responseObj.ContainsKey("heroes"))
				{
					//배포한 수호신 경험치
					Dictionary<string, int> deployedHeroExpDic = new Dictionary<string, int>();
					Dictionary<string, object> heroeDic = responseObj.GetObject("heroes") as Dictionary<string, object>;
					foreach (KeyValuePair<string, object> heroData in heroeDic)
					{
						string heroId = heroData.Key;
						int exp = 0;
						Dictionary<string, object> itemData = heroData.Value as Dictionary<string, object>;
						if (itemData.ContainsKey("EXP"))
						{
							exp = itemData.GetInt("EXP");
						}

						if (!string.IsNullOrEmpty(heroId))
						{
							deployedHeroExpDic.Add(heroId, exp);
						}
					}
					resultParam.deployedHeroExpList = deployedHeroExpDic;
				}

				//점수
				if (responseObj.ContainsKey("score"))
				{
					// score, gold, nectar and aether are the amounts earned in this attack; the
					// total_ keys below carry the balances with those amounts added.
					resultParam.score = responseObj.GetInt("score");
				}

				//획득 재화
				if (responseObj.ContainsKey("gold"))
				{
					resultParam.gold = responseObj.GetInt("gold");
				}
				if (responseObj.ContainsKey("nectar"))
				{
					resultParam.nectar = responseObj.GetInt("nectar");
				}
				if (responseObj.ContainsKey("aether"))
				{
					resultParam.aether = responseObj.GetInt("aether");
				}
				//획득 재화 더해져 있는 값
				if (responseObj.ContainsKey("total_gold"))
				{
					resultParam.finalGold = responseObj.GetInt("total_gold");
				}
				if (responseObj.ContainsKey("total_nectar"))
				{
					resultParam.finalNectar = responseObj.GetInt("total_nectar");
				}
				if (responseObj.ContainsKey("total_aether"))
				{
					resultParam.finalAether = responseObj.GetInt("total_aether");
				}
				if (responseObj.ContainsKey("destruction_rate"))
				{
					// destruction_rate is read as an int through GetInt.
					resultParam.destruction_rate = responseObj.GetInt("destruction_rate");
				}
			}

			if (callbackObject != null)
			{
				((Controller.MainController.GuildAttackController.AttackResultDelegate)callbackObject)((int)ServerErrorType.Succeed, resultParam);
			}

			// Flushed after the result callback has run, so the callback can still read the
			// recorded replay data.
			ReplayManager.instance.FlushSerialziedData();

			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region war/battlefield/read
		/// <summary>
		/// 참가중인 아군 전장 조회
		/// </summary>
		public void RequestGuildWarBattlefieldReadAlly(JWWW.DelegateCallbackDictionary callbackFunction)
		{
			// Sends no parameters; the whole reply dictionary is passed to the caller unparsed.
			Request("/guild/war/battlefield/read", new JWWW.WWWCallback(ResponseGuildWarBattlefieldReadAlly, callbackFunction));
		}
		
		void ResponseGuildWarBattlefieldReadAlly(JWWW.WWWItem item, System.Object callbackFunction)
		{
			// On failure the dictionary is null; in both paths the caller receives
			// item.gameServerResponseError cast to ServerErrorType.
			if (!CheckServerError(item))
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			item.Unload(true);
			
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, responseObj);
			}

			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region war/battlefield/read_enemy
		/// <summary>
		/// 공성전 적 길드 조회
		/// </summary>
		public void RequestGuildWarBattlefieldReadEnemy(JWWW.DelegateCallbackDictionary callbackFunction)
		{
			// Same flow as the ally read: no parameters, raw dictionary to the caller, null on
			// failure.
			Request("/guild/war/battlefield/read_enemy", new JWWW.WWWCallback(ResponseGuildWarBattlefieldReadEnemy, callbackFunction));
		}
		
		void ResponseGuildWarBattlefieldReadEnemy(JWWW.WWWItem item, System.Object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			item.Unload(true);
			
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, responseObj);
			}

			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region war/protector/update
		/// <summary>
		/// 공성전 수호자(Protector) 재계산
		/// </summary>
		public void RequestGuildWarProtectorUpdate(JWWW.DelegateCallbackDictionary callbackFunction)
		{
			// Sends no parameters; the server's recalculated result is passed back as a raw
			// dictionary.
			Request("/guild/war/protector/update", new JWWW.WWWCallback(ResponseGuildWarProtectorUpdate, callbackFunction));
		}
		
		void ResponseGuildWarProtectorUpdate(JWWW.WWWItem item, System.Object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			item.Unload(true);
			
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, responseObj);
			}

			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region /guild/war/battlefield/ready
		/// <summary>
		/// 공성전 시작을 위한 체크
		/// </summary>
		public void RequestGuildWarBattlefieldReady(JWWW.DelegateCallbackDic<int, int, List<string>, List<string>> callbackFunction)
		{
			// The reply is split into a ticket count, the dead hero ids and the selected hero ids
			// before the callback runs.
			Request("/guild/war/battlefield/ready", new JWWW.WWWCallback(ResponseGuildWarBattlefieldReady, callbackFunction));
		}

		void ResponseGuildWarBattlefieldReady(JWWW.WWWItem item, System.Object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				// On failure the callback gets the error code with 0 tickets and null lists,
				// whereas on success both lists are always non-null, possibly empty.
				if (callbackFunction != null)
				{
					((JWWW.DelegateCallbackDic<int, int, List<string>, List<string>>)callbackFunction)(item.gameServerResponseError, 0, null, null);
				}
				return;
			}
			
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			item.Unload(true);
			
			// 영웅 티켓 수
			int ticket = 0;
			if (responseObj.ContainsKey("ticket"))
			{
				// Convert.ToInt32 accepts whichever boxed numeric type the parser produced for
				// ticket, such as long or double.
				ticket = System.Convert.ToInt32(responseObj["ticket"]);
			}

			// 죽었던 영웅 리스트
			List<string> deadHeroes = new List<string>();
			if (responseObj.ContainsKey("dead_heroes"))
			{
				List<object> deadHeroList = responseObj["dead_heroes"] as List<object>;
				foreach (object deadHero in deadHeroList)
				{
					// Elements that are not strings become null through the as cast and are still
					// added.
					deadHeroes.Add(deadHero as string);
				}
			}

			// 선택한 영웅 리스트
			List<string> selectedHeroes = new List<string>();
			if (responseObj.ContainsKey("selected_heroes"))
			{
				List<object> selectedHeroList = responseObj["selected_heroes"] as List<object>;
				foreach (object selectedHero in selectedHeroList)
				{
					selectedHeroes.Add(selectedHero as string);
				}
			}
			
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallbackDic<int, int, List<string>, List<string>>)callbackFunction)((int)ServerErrorType.Succeed, ticket, deadHeroes, selectedHeroes);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region /guild/war/battlefield/save_selected_heroes
		/// <summary>
		/// 선택한 영웅들 서버에 재저장
		/// </summary>
		/// <param name="callbackFunction"></param>
		public void RequestGuildWarBattlefieldSaveSelectedHeros(JWWW.DelegateCallbackObject2 callbackFunction, List<string> selectedHeroList)
		{
			// The list is sent as-is under selected_heroes. On success the callback receives null;
			// on a server error it is not called.
			Dictionary<string, object> jParam = new Dictionary<string, object>();
			jParam.Add("selected_heroes", selectedHeroList);
			Request("/guild/war/battlefield/save_selected_heroes", new JWWW.WWWCallback(ResponseGuildWarBattlefieldSaveSelectedHeros, callbackFunction), jParam);
		}
		
		void ResponseGuildWarBattlefieldSaveSelectedHeros(JWWW.WWWItem item, System.Object callbackFunction)
		{
			if (!CheckServerError(item))
				return;

			item.Unload(true);
			
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallbackObject2)callbackFunction)(null);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region war/register_request
		public void RequestGuildWarRegister(JWWW.DelegateCallbackDictionary callbackFunction)
		{
			// Sends no parameters and hands the raw reply dictionary to the caller, null on
			// failure.
			Request("/guild/war/register_request", new JWWW.WWWCallback(ResponseGuildWarRegisterRequest, callbackFunction));
		}
		
		void ResponseGuildWarRegisterRequest(JWWW.WWWItem item, System.Object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			responseObj = item.objDownloaded as Dictionary<string, object>;
			item.Unload(true);
			
			if (callbackFunction != null)
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, responseObj);

			NguiController.instance.HideProgressDialog();
		}
		#endregion

		#region war/battlefield/status
		public void RequestGuildWarMapStatusMessage(long uid, JWWW.DelegateCallbackDictionary callbackFunction)
		{
			Dictionary<string, object> jParam = new Dictionary<string, object>();
			// Only the guild uid is sent; unlike the other requests here, false is passed as the
			// extra Request argument.
			jParam.Add("guild_uid", uid);
			
			Request("/guild/war/battlefield/status", new JWWW.WWWCallback(ResponseGuildWarMapStatusMessage, callbackFunction), jParam, false);
		}
		
		void ResponseGuildWarMapStatusMessage(JWWW.WWWItem item, System.Object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			responseObj = item.objDownloaded as Dictionary<string, object>;
			item.Unload(true);


			if (callbackFunction != null) {
					((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, responseObj);
			}

			NguiController.instance.HideProgressDialog();
		}
		#endregion


        #region war/battlefield/battle_log
        public void RequestGuildWarBattlefieldBattleLog(Dictionary<string, object> logInfo, JWWW.DelegateCallbackObjectData callbackFunction)
        {
            // logInfo is used directly as the request parameters, so the caller owns its keys.
            Request("/guild/war/battlefield/battle_log", new JWWW.WWWCallback(ResponseGuildWarBattlefieldBattleLog, callbackFunction), logInfo);
        }

        void ResponseGuildWarBattlefieldBattleLog(JWWW.WWWItem item, System.Object callbackFunction)
        {
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            // The reply is read as a list; any other shape becomes null through the as cast.
            List<object> responseObj = item.objDownloaded as List<object>;
            item.Unload(true);

            if (callbackFunction != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, responseObj);
            }

			NguiController.instance.HideProgressDialog();
        }
        #endregion

		#region war/register_request/cnt
		public void RequestGuildWarRegisterRequestCount(JWWW.DelegateCallbackDictionary callbackFunction)
		{
			// Sends no parameters and returns the raw count reply dictionary, null on failure.
			Request("/guild/war/register_request/cnt", new JWWW.WWWCallback(ResponseGuildWarRegisterRequestCount, callbackFunction));
		}
		
		void ResponseGuildWarRegisterRequestCount(JWWW.WWWItem item, System.Object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			item.Unload(true);
			
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, responseObj);
			}

			NguiController.instance.HideProgressDialog();
		}
		#endregion
		
		#endregion

		#region Purchase

		public void RequestPurchaseInfo(JWWW.DelegateCallbackObjectData callbackFunction)
		{
			// When isActionLog is true the request is not sent yet: its protocol name and callback
			// are parked in shared temp fields and SyncActionLogData runs first with
			// ResponseActionLogSync. Each deferred request overwrites those fields.
			if (isActionLog == true)
			{
				tempProtocalName = "/shop/purchase/info";
				tempCallbackObjectData = callbackFunction;

				SyncActionLogData(ResponseActionLogSync, true, false, true);
			} else
			{
				Request("/shop/purchase/info", new JWWW.WWWCallback(ResponsePurchaseInfo, callbackFunction));
			}
		}

		/// <summary>
		/// On failure the callback receives false instead of data; on success the dialog is hidden
		/// before the callback gets the reply dictionary.
		/// </summary>
		public void ResponsePurchaseInfo(JWWW.WWWItem item, System.Object callbackObject)
		{
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;

			if (!CheckServerError(item))
			{
				((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, false);
				return;
			}

			item.Unload(true);

			NguiController.instance.HideProgressDialog();

			if (callbackObject != null)
			{
				((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, responseObj);
			}
		}

		// 보석 구매 레디 받기
		public void RequestReadyPurchaseGem(int productId, string service, string event_id, JWWW.DelegateCallbackObjectData callbackFunction)
		{
			// Builds the purchase log parameters before deciding the path, so the deferred branch
			// can also park them in tempDicData for the later send.
			Dictionary<string, object> jParam = new Dictionary<string, object>();
			jParam.Add("productId", productId);
			jParam.Add("service", service);
			jParam.Add("event_id", event_id);

			if (isActionLog == true)
			{
				tempProtocalName = "/shop/purchase/log";
				tempCallbackObjectData = callbackFunction;
				tempDicData = jParam;

				SyncActionLogData(ResponseActionLogSync, true, false, true);
			} else
			{
				Request("/shop/purchase/log", new JWWW.WWWCallback(ResponsePurchaseGemReady, callbackFunction), jParam);
			}
		}

		public void ResponsePurchaseGemReady(JWWW.WWWItem item, System.Object callbackObject)
		{
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;

			// Success requires both a clean server check and a tid key in the reply; the callback
			// then receives the tid string, otherwise false.
			if (!CheckServerError(item) || !responseObj.ContainsKey("tid"))
			{
				((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, false);
				return;
			}

			item.Unload(true);

			NguiController.instance.HideProgressDialog();

			if (callbackObject != null)
			{
				//성공!
				((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, responseObj.GetString("tid"));
			}
		}
		
		public void RequestPurchaseGemReadyForTstore(int productId, string service, JWWW.DelegateCallbackObjectData callbackFunction)
		{
			// Same as RequestReadyPurchaseGem but without event_id, and with its own response
			// handler on the direct path.
			Dictionary<string, object> jParam = new Dictionary<string, object>();
			jParam.Add("productId", productId);
			jParam.Add("service", service);

			if (isActionLog == true)
			{
				tempProtocalName = "/shop/purchase/log";
				tempCallbackObjectData = callbackFunction;
				tempDicData = jParam;

				SyncActionLogData(ResponseActionLogSync, true, false, true);
			} else
			{
				Request("/shop/purchase/log", new JWWW.WWWCallback(ResponsePurchaseGemReadyForTstore, callbackFunction), jParam);
			}
		}
		
		public void ResponsePurchaseGemReadyForTstore(JWWW.WWWItem item, System.Object callbackObject)
		{
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			
			// On failure this handler passes string.Empty instead of false, so a caller can test
			// the tid for emptiness.
			if (!CheckServerError(item) || !responseObj.ContainsKey("tid"))
			{
				((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, string.Empty);
				return;
			}
			
			item.Unload(true);

			NguiController.instance.HideProgressDialog();
			
			if (callbackObject != null)
			{
				((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, responseObj.GetString("tid"));
			}
		}

		public void RequestProcessUndoneList(string service, JWWW.DelegateCallbackDictionary callbackFunction)
		{
			Dictionary<string, object> jParam = new Dictionary<string, object>();
			jParam.Add("service", service);
			// Sent directly, never deferred through the action-log sync.
			Request("/shop/purchase/undonelist", new JWWW.WWWCallback(ResponseProcessUndoneList, callbackFunction), jParam);
		}
		
		public void ResponseProcessUndoneList(JWWW.WWWItem item, System.Object callbackObject)
		{
			// On a server error the callback still receives ServerErrorType.Succeed, with a null
			// dictionary, so the caller has to treat null as the failure case.
			if (!CheckServerError(item))
			{
				if (callbackObject != null)
				{
					((JWWW.DelegateCallbackDictionary)callbackObject)(ServerErrorType.Succeed, null);
				}
				return;
			}
			
			Dictionary<string, object> responseObj = item.objDownloaded as Dictionary<string, object>;
			item.Unload(true);
			
			if (callbackObject != null)
			{
				((JWWW.DelegateCallbackDictionary)callbackObject)(ServerErrorType.Succeed, responseObj);
			}

			NguiController.instance.HideProgressDialog();
		}

		/// <summary>
		/// Gets the purchase dic data.
		/// This function is only for gem purchase.
		/// </summary>
		/// <returns>The purchase dic data.</returns>
		/// <param name="packageName">Package name.</param>
		/// <param name="productId">Product identifier.</param>
		/// <param name="service">Service.</param>
		/// <param name="tid">Tid.</param>
		/// <param name="eventId">Event identifier.</param>
		/// <param name="isTest">If set to <c>true</c> is test.</param>
		/// <param name="isAlwaysFail">If set to <c>true</c>, asks the server for a consume failure test.</param>
		public Dictionary<string, object> GetPurchaseDicData(string packageName, int productId, string service, string tid, string eventId, bool isTest, bool isAlwaysFail = false)
		{
			// Only builds the parameter dictionary; nothing is sent, and the caller passes it on
			// to its own request. consumeFailTest is added only when isAlwaysFail is true,
			// otherwise the key is absent.
			Dictionary<string, object> jParam = new Dictionary<string, object>();
			jParam.Add("packageName", packageName);
			jParam.Add("productId", productId);
			jParam.Add("service", service);
			jParam.Add("tid", tid);
			jParam.Add("event_id", eventId);
			jParam.Add("isTest", isTest);
			if (isAlwaysFail == true)
			{
				jParam.Add("consumeFailTest", true);
			}
			return jParam;
		}
		#endregion
	}
}
