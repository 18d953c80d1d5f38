/*
 * Sends the guild-war, defence-cooltime and shop-purchase requests to the game server and turns
 * each reply into a typed callback. Each RequestX builds a string-keyed payload and passes it to
 * Request together with a WWWCallback that pairs the matching ResponseX handler with the caller's
 * delegate. Several of them first check isActionLog; if it is set, they store the path, payload
 * and delegate in shared temp fields and start an action-log sync instead of sending. Most
 * response handlers follow one shape: CheckServerError gates the reply, the downloaded object is
 * cast and the item unloaded, the delegate is invoked, and the progress dialog is hidden. The
 * attack-end request gathers the finished battle's state into a single report.
 */
using UnityEngine;
using System.Collections.Generic;

using JWWW;
using Player.Troop;

public partial class NetworkManager : MonoBehaviour
{
    // /guild/camp/complete/cooltime (방어시설 건설 시간 건너뛰기)
    public void RequestFinishCooltime(string cooltimeType, DelegateCallbackObjectData callbackFunction)
    {
        // Payload keys are the server's field names; cooltime_type carries the caller's string
        // unchanged.
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("cooltime_type", cooltimeType);

        // When isActionLog is set, nothing is sent here. The path, delegate and payload are stored
        // in tempProtocalName, tempCallbackObjectData and tempDicData, and an action-log sync
        // starts with ResponseActionLogSync as its completion callback. These fields hold one
        // request at a time, so a second stored call made before the sync completes replaces the
        // first.
        if (isActionLog)
        {
            tempProtocalName = "/guild/camp/complete/cooltime";
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true, false, true);
        }
        else
        {
            // The WWWCallback carries the caller's delegate as a plain object.
            // ResponseFinishCooltime casts it back to DelegateCallbackObjectData, so the delegate
            // type passed in must match that cast.
            Request("/guild/camp/complete/cooltime", new WWWCallback(ResponseFinishCooltime, callbackFunction), dicData);
        }

    }

    public void ResponseFinishCooltime(WWWItem item, object callbackFunction)
    {
        // If the check fails, the delegate is cast and invoked with the error and null data
        // without a null test. The method then returns before the progress dialog is hidden.
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }
        // The as cast yields null if the reply is not a string-keyed dictionary, and that null is
        // passed to the caller unchanged.
        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        // objDownloaded is read into a local before Unload so the callback below can still receive
        // the parsed dictionary.
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        // In these guild-war handlers the dialog is hidden only on the success path, and only
        // after the delegate has returned.
        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/register (길드전 수비 유저 리스트 저장)
    public void RequestRegisterGuildWarProtector (List<Player.Guild.GuildUserInfo> guildUserInfo, DelegateCallbackDictionary callbackFunction)
    {
        // Only uids are sent. Each GuildUserInfo is reduced to its uid in list order, so
        // protector_uid_list is a list of longs, and an empty input sends an empty list.
        List<long> uidList = new List<long>();
        for (int i=0; i<guildUserInfo.Count; ++i)
        {
            uidList.Add(guildUserInfo[i].uid);
        }

        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("protector_uid_list", uidList);

        Request("/guild/war/register", new WWWCallback(ResponseRegisterGuildWarProtector, callbackFunction), dicData);
    }

    /// <summary>
    /// Same gate, unload and callback sequence as ResponseFinishCooltime, but the delegate is cast
    /// to DelegateCallbackDictionary.
    /// </summary>
    void ResponseRegisterGuildWarProtector (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/reward (보상 저장)
    public void RequestRegisterGuildWarReward (DelegateCallbackDictionary callbackFunction)
    {
        // No payload is sent with this request.
        Request("/guild/war/reward", new WWWCallback(ResponseRegisterGuildWarProtector, callbackFunction));
    }

    /// <summary>
    /// Follows the same pattern: on failure the delegate gets the error and null; on success it
    /// gets the reply dictionary, then the dialog is hidden.
    /// </summary>
    void ResponseRegisterGuildWarReward (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/protector/visit (길드전 수비 유저 정보 가져오기)
    // 수비유저 정보가 필요할때
    // uid : 길드 고유 번호
    // pos : 성채 번호
    public void RequestVisitGuildWarProtector (long uid, int pos, DelegateCallbackDictionary callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("guild_uid", uid);
        dicData.Add("pos", pos);

        // Stored for the action-log sync like RequestFinishCooltime. Because this delegate is a
        // DelegateCallbackDictionary, it goes into tempCallbackDictionary rather than
        // tempCallbackObjectData.
        if (isActionLog)
        {
            tempProtocalName = "/guild/war/protector/visit";
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true, false, true);
        }
        else
        {
            Request("/guild/war/protector/visit", new WWWCallback(ResponseVisitGuildWarProtector, callbackFunction), dicData);
        }

    }

    /// <summary>
    /// On success the delegate receives the reply dictionary as is; this method reads none of its
    /// keys.
    /// </summary>
    void ResponseVisitGuildWarProtector (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/fort/visit (길드전 성채내 유저 정보 가져오기)
    public void RequestVisitGuildWarPort (long guildUid, Player.Guild.GuildTownType townType, DelegateCallbackDictionary callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("guild_uid", guildUid);
        // The town enum is sent as its underlying int under the same pos key that
        // RequestVisitGuildWarProtector fills with a plain int. Renumbering GuildTownType
        // therefore changes the position the server receives.
        dicData.Add("pos", (int)townType);

        // Same storing branch as RequestVisitGuildWarProtector, with this path and the
        // DelegateCallbackDictionary delegate.
        if (isActionLog)
        {
            tempProtocalName = "/guild/war/fort/visit";
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true, false, true);
        }
        else
        {
            Request("/guild/war/fort/visit", new WWWCallback(ResponseVisitGuildWarPort, callbackFunction), dicData);
        }
    }

    void ResponseVisitGuildWarPort (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }

    

    // /guild/war/visit/end (수비에서 관전을 떠났을때 카운트 감소시키기)
    public void RequestGuildWarVisitEnd (long uid, int pos, DelegateCallbackObject2 callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("guild_uid", uid);
        dicData.Add("pos", pos);

        // This request and the attack start and attack end requests call Request directly, with no
        // isActionLog branch.
        Request("/guild/war/visit/end", new WWWCallback(ResponseGuildWarVisitEnd, callbackFunction), dicData);
    }

    void ResponseGuildWarVisitEnd (JWWW.WWWItem item, object callbackFunction)
    {
        // If the check fails, the method returns without calling the delegate or hiding the
        // dialog, so the caller hears back only on success.
        if (CheckServerError(item) == false)
        {
            return;
        }

        // The parsed dictionary is not passed on; the delegate gets a single null, which serves
        // only as a completion signal.
        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObject2)callbackFunction)(null);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/attack/start (공격시 카운트 체크하기)
    public void RequestGuildWarAttackStart (long uid, int pos, DelegateCallbackDic<int, bool> callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("guild_uid", uid);
        dicData.Add("pos", pos);

        // guild_uid and pos use the same keys as the visit and visit-end requests.
        Request("/guild/war/attack/start", new WWWCallback(ResponseGuildWarAttackStart, callbackFunction), dicData);
    }

    void ResponseGuildWarAttackStart (JWWW.WWWItem item, object callbackFunction)
    {
        // Failure passes the raw error value with false. Success passes ServerErrorType.Succeed
        // with true and does not forward the reply body, so the bool is all the caller learns.
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDic<int, bool>)callbackFunction)(item.gameServerResponseError, false);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
           ((DelegateCallbackDic<int, bool>)callbackFunction)(JWWW.ServerErrorType.Succeed, true);
        }

        NguiController.instance.HideProgressDialog(false);
    }


	// /guild/war/attack/end (수비에서 공격을 끝냈을때 카운트 감소시키기)
	public void RequestGuildWarAttackEnd (GuildAttackController.AttackResultDelegate guildWarAttackResultCallback)
	{
        // The report reads the attacker's PlayerData, the enemy PlayerData attached to it, the
        // hero and troop data, and guildAttackController. It must therefore be called while those
        // still hold the finished battle's state.
        Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
        Player.PlayerData enemyPlayerData = playerData.enemyPlayerData;
        TroopData troopData = playerData.troopData;

        Dictionary<string, object> dicData = new Dictionary<string, object>();
        // startTime, guild_uid and pos identify the attack to the server; they come from
        // guildAttackController, not from arguments.
        dicData.Add("startTime", Main.instance.guildAttackController.battleStartTime);
        dicData.Add("guild_uid", Main.instance.guildAttackController.guildUid);
        dicData.Add("pos", Main.instance.guildAttackController.guildWarMapPos);

        
        // 파괴율
        dicData.Add("damagedBgData", enemyPlayerData.bgData.GetDamagedBgObject());
        


        // 배치 부대
        Dictionary<string, object> deployedTroopData = new Dictionary<string, object>();
        // Becomes true if any counted troop is a TROJANHORSE; it is sent as isTrojanHorseDeployed.
        bool deployedSkerry = false;
        // Counts deployed troops by troop product id, skipping external troops, DONATION-type
        // troops and troops flagged isDonationTroop. For example, counted troops with product ids
        // 5, 5 and 7 give {"5": 2, "7": 1}.
        foreach (TroopObject to in troopData.deployedTroopObjects)
        {
            if (to.isExternal == true)
            {
                continue;
            }

            if (to.troopType == TroopType.DONATION)
            {
                continue;
            }

            if (to.isDonationTroop == true)
            {
                continue;
            }

            // Keys are the product id as a string. An existing count is read with GetInt,
            // incremented and written back as a boxed int.
            if (deployedTroopData.ContainsKey(to.troopProductTable.id.ToString()))
            {
                int count = deployedTroopData.GetInt(to.troopProductTable.id.ToString());
                ++count;
                deployedTroopData[to.troopProductTable.id.ToString()] = count;
            }
            else
            {
                deployedTroopData.Add(to.troopProductTable.id.ToString(), 1);
            }

            // This test comes after the skips, so an external or donated Trojan horse does not set
            // the flag.
            if (to.troopType == TroopType.TROJANHORSE)
            {
                deployedSkerry = true;
            }
        }

        dicData.Add("deployedTroop", deployedTroopData);
        dicData.Add("isTrojanHorseDeployed", deployedSkerry);


        // 주둔 영웅
        List<string> deployedHero = new List<string>();
        List<string> deadHero = new List<string>();
        Player.Hero.HeroData heroData = playerData.heroData;
        // Every deployed hero id goes into deployedHero, and those whose isAlive is false also go
        // into deadHero, so deadHero is always a subset of deployedHero.
        foreach (Player.Hero.HeroObject heroObject in heroData.deployedHeroObjects)
        {
            deployedHero.Add(heroObject.id);
            if (heroObject.isAlive == false)
            {
                deadHero.Add(heroObject.id);
            }
        }
        dicData.Add("deployedHero", deployedHero);
        dicData.Add("deadHero", deadHero);


        // 파괴된 부대
        Dictionary<string, object> deadTroop = new Dictionary<string, object>();
        // Dead troops come from guildAttackController.deadTroopObjects. They are counted by
        // product id in the same way, skipping only external and DONATION-type troops.
        foreach (TroopObject deadTroopObject in Main.instance.guildAttackController.deadTroopObjects)
        {
            if (deadTroopObject.isExternal == true)
            {
                continue;
            }

            if (deadTroopObject.troopType == TroopType.DONATION)
            {
                continue;
            }

            string key = deadTroopObject.troopProductTable.id.ToString();

            if (deadTroop.ContainsKey(key))
            {
                int count = deadTroop.GetInt(key);
                ++count;
                deadTroop[key] = count;
            }
            else
            {
                deadTroop.Add(key, 1);
            }
        }
        dicData.Add("deadTroop", deadTroop);


        // Taken from RenriVoUtility at send time.
        dicData.Add("hp", RenriVo.Base.RenriVoUtility.hp);
		
        // 투입된 연맹 부대
		if (Main.instance.guildAttackController.isDeployedDonationTroops == true)
		{
            // Built only when donation troops were deployed. Troops are grouped by troop type name
            // and then by product level, with a count for each. For example, two level-3 and one
            // level-4 TROJANHORSE give {"TROJANHORSE": {"3": 2, "4": 1}}.
            Dictionary<string, object> deployedGuildTroop = new Dictionary<string, object>();

			List<TroopObject> dtoList = Main.instance.guildAttackController.deployedTroopObjectsInDonation;
			foreach (TroopObject dto in dtoList)
			{
				string troopTypeString = dto.troopType.ToString();
				string troopLevel = dto.troopProductTable.level.ToString();
				
				// The inner maps are stored as Dictionary<string, int> and read back by casting to
				// that exact type, so any code that adds an inner map must use the same type.
				if (deployedGuildTroop.ContainsKey(troopTypeString))
				{
					Dictionary<string, int> leveSubDictionay = deployedGuildTroop.GetObject(troopTypeString) as Dictionary<string, int>;
					
					if (leveSubDictionay.ContainsKey(troopLevel))
					{
						int count = leveSubDictionay.GetInt(troopLevel);
						++count;
						leveSubDictionay[troopLevel] = count;
					}
					else
					{
						leveSubDictionay.Add(troopLevel, 1);
					}
				}
				else
				{
					Dictionary<string, int> leveSubDictionay = new Dictionary<string, int>();
					leveSubDictionay.Add(troopLevel, 1);
					deployedGuildTroop.Add(troopTypeString, leveSubDictionay);
				}
			}

            dicData.Add("deployedGuildTroop", deployedGuildTroop);
			// guildhallLevel is sent only together with deployedGuildTroop and is taken from the
			// attacker's cached guild hall.
			dicData.Add("guildhallLevel", playerData.bgData.cachedGuildHall.bgProductTable.level);
		}

        // killedHero is the number of dead hero objects on the enemy side.
        dicData.Add("killedHero", enemyPlayerData.heroData.deadHeroObjectCount);


        // The serialized replay is read here; ResponseGuildWarAttackEnd calls FlushSerialziedData
        // only on its success path.
        string replayData = ReplayManager.instance.serializedReplayRecordingData;
        dicData.Add("replayData", replayData);

        // The AttackResultDelegate travels inside the WWWCallback and is cast back in
        // ResponseGuildWarAttackEnd.
        Request("/guild/war/attack/end", new WWWCallback(ResponseGuildWarAttackEnd, guildWarAttackResultCallback), dicData);
		
	}

    public void ResponseGuildWarAttackEnd (JWWW.WWWItem item, object callbackObject)
    {
        // On failure the delegate gets the raw error and a null param, and the method returns
        // before the replay flush and the dialog hide.
        if (CheckServerError(item) == false)
        {
            ((GuildAttackController.AttackResultDelegate)callbackObject)(item.gameServerResponseError, null);
            return;
        }

        // Each field keeps its default when the reply lacks the matching key. A null or
        // non-dictionary reply produces an all-default param that is still reported as Succeed.
        GuildAttackController.GuildAttackResultServerParam guildAttackResultServerParam = new GuildAttackController.GuildAttackResultServerParam();

        Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
        if (dic != null)
        {
            // 영웅 exp
            if (dic.ContainsKey("heroes") == true)
            {
                Dictionary<string, int> expList = new Dictionary<string, int>();
                // Each entry maps a hero id to a dictionary of values. A missing EXP key gives 0
                // exp, and null or empty ids are dropped. For example, {"h1": {"EXP": 40}, "h2":
                // {}} gives {"h1": 40, "h2": 0}.
                Dictionary<string, object> heroesDic = dic.GetObject("heroes") as Dictionary<string, object>;
                
                foreach (KeyValuePair<string, object> heroKvp in heroesDic)
                {
                    string id = heroKvp.Key;

                    int exp = 0;
                    Dictionary<string, object> heroDic = heroKvp.Value as Dictionary<string, object>;
                    if (heroDic.ContainsKey("EXP"))
                    {
                        exp = heroDic.GetInt("EXP");
                    }

                    if (string.IsNullOrEmpty(id) == false)
                    {
                        expList.Add(id, exp);
                    }
                }

                guildAttackResultServerParam.deployedHeroExpList = expList;
            }

            // The locals score, finalGold and finalNectar start at 0, but each is copied into the
            // param only when its key is present. An absent key therefore leaves the param's own
            // default in place.
            int score = 0;
            if (dic.ContainsKey("score"))
            {
                score = dic.GetInt("score");
                guildAttackResultServerParam.score = score;
            }

            int finalGold = 0;
            if (dic.ContainsKey("gold"))
            {
                finalGold = dic.GetInt("gold");
                guildAttackResultServerParam.finalGold = finalGold;
            }

            int finalNectar = 0;
            if (dic.ContainsKey("nectar"))
            {
                finalNectar = dic.GetInt("nectar");
                guildAttackResultServerParam.finalNectar = finalNectar;
            }

            // destruction_rate is read with GetInt, so it arrives as an integer.
            if (dic.ContainsKey("destruction_rate"))
            {
                guildAttackResultServerParam.destruction_rate = dic.GetInt("destruction_rate");
            }
        }
        
        
        // Success is always reported as ServerErrorType.Succeed here, not as the item's error
        // value.
        if (callbackObject != null)
        {
            ((GuildAttackController.AttackResultDelegate)callbackObject)(JWWW.ServerErrorType.Succeed, guildAttackResultServerParam);
        }

        // The flush runs after the delegate, so the replay data is still present while the
        // callback executes.
        ReplayManager.instance.FlushSerialziedData();

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/battlefield/read (길드전 맵 결과 가져오기 - 내것)
    public void RequestGuildWarBattlefieldReadAlly (DelegateCallbackDictionary callbackFunction)
    {
        // Reads the player's own guild battlefield and sends no payload.
        Request("/guild/war/battlefield/read", new WWWCallback(ResponseGuildWarBattlefieldReadAlly, callbackFunction));
    }

    void ResponseGuildWarBattlefieldReadAlly (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/battlefield/read_enemy (길드전 맵 결과 가져오기 - 적)
    public void RequestGuildWarBattlefieldReadEnemy (DelegateCallbackDictionary callbackFunction)
    {
        // Same as the ally read but on the read_enemy path; the handler has the same shape.
        Request("/guild/war/battlefield/read_enemy", new WWWCallback(ResponseGuildWarBattlefieldReadEnemy, callbackFunction));
    }

    void ResponseGuildWarBattlefieldReadEnemy (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }

	
	// /guild/war/protector/update (방어 유저 정보 수정)
	public void RequestGuildWarProtectorUpdate (DelegateCallbackDictionary callbackFunction)
    {
        // Sends no payload; the handler forwards the reply dictionary untouched.
        Request("/guild/war/protector/update", new WWWCallback(ResponseGuildWarProtectorUpdate,  callbackFunction));
    }
    
    void ResponseGuildWarProtectorUpdate (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
		{
			      ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
			      return;
        }
        
        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
			      ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }

    // /guild/war/battlefield/ready (참가 전 준비)
    public void RequestGuildWarBattlefieldReady (DelegateCallbackDic<int, int, List<string>, List<string>> callbackFunction)
    {
        // Sends no payload. The reply is unpacked into a ticket count and two hero id lists.
        Request("/guild/war/battlefield/ready", new WWWCallback(ResponseGuildWarBattlefieldReady, callbackFunction));
    }

    void ResponseGuildWarBattlefieldReady (JWWW.WWWItem item, object callbackFunction)
    {
        // Unlike most handlers here, failure is reported only when a delegate was supplied; it
        // passes ticket 0 and null lists.
        if (CheckServerError(item) == false)
        {
            if (callbackFunction != null)
            {
                ((DelegateCallbackDic<int, int, List<string>, List<string>>)callbackFunction)(item.gameServerResponseError, 0, null, null);
            }

            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        // ticket defaults to 0. Convert.ToInt32 accepts whichever numeric type the parser
        // produced, for example a long or a double.
        int ticket = 0;
        if (dicData.ContainsKey("ticket"))
        {
            ticket = System.Convert.ToInt32(dicData["ticket"]);
        }

        List<string> deadHeroList = new List<string>();

        // Elements are converted with as string, so a non-string entry becomes a null item rather
        // than being skipped. A missing key leaves the list empty but non-null.
        if (dicData.ContainsKey("dead_heroes"))
        {
            List<object> resultList = dicData["dead_heroes"] as List<object>;
            foreach (object a in resultList)
            {
                deadHeroList.Add(a as string);
            }
        }

        List<string> selectedHeroeList = new List<string>();

        if (dicData.ContainsKey("selected_heroes"))
        {
            List<object> resultList = dicData["selected_heroes"] as List<object>;
            foreach (object a in resultList)
            {
                selectedHeroeList.Add(a as string);
            }
        }


        // The delegate always receives two non-null lists on success, together with
        // ServerErrorType.Succeed.
        if (callbackFunction != null)
        {
            ((DelegateCallbackDic<int, int, List<string>, List<string>>)callbackFunction)(JWWW.ServerErrorType.Succeed, ticket, deadHeroList, selectedHeroeList);
        }

        NguiController.instance.HideProgressDialog(false);
    }

    // /guild/war/battlefield/save_selected_heroes (참가 전 맵에서 뿌려주기 위한 주둔 영웅 체크용 저장)
    public void RequestGuildWarBattlefieldSaveSelectedHeros (DelegateCallbackObject2 callbackFunction, List<string> selectedHeroList)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        // The caller's list is placed in the payload as it is.
        dicData.Add("selected_heroes", selectedHeroList);

        Request("/guild/war/battlefield/save_selected_heroes", new WWWCallback(ResponseGuildWarBattlefieldSaveSelectedHeros, callbackFunction), dicData);
    }

    void ResponseGuildWarBattlefieldSaveSelectedHeros (JWWW.WWWItem item, object callbackFunction)
    {
        // Failure returns silently, as in ResponseGuildWarVisitEnd; success sends null to the
        // delegate as a completion signal.
        if (CheckServerError(item) == false)
        {
            return;
        }

        // Nothing is read from the reply before it is unloaded.
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObject2)callbackFunction)(null);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/register_request /성채 요청

    public void RequestGuildWarRegister (DelegateCallbackDictionary callbackFunction)
    {
        // Sends no payload; the reply is handled by ResponseGuildWarRegisterRequest.
        Request("/guild/war/register_request", new WWWCallback(ResponseGuildWarRegisterRequest, callbackFunction));
    }

    void ResponseGuildWarRegisterRequest (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/battlefield/status /길드 지도 외교 상황 메시지

    public void RequestGuildWarMapStatusMessage (long uid, DelegateCallbackDictionary callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("guild_uid", uid);

        // This is the only call in this document that passes a fourth argument, false, to Request.
        Request("/guild/war/battlefield/status", new WWWCallback(ResponseGuildWarMapStatusMessage, callbackFunction), dicData, false);
    }

    void ResponseGuildWarMapStatusMessage (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
		{
			      ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
			      return;
        }
        
        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
			      ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/battlefield/battle_log /전투 로그 가져오기

    public void RequestGuildWarBattlefieldBattleLog (Dictionary<string, object> logInfo, DelegateCallbackObjectData callbackFunction)
    {       
        // logInfo is sent unchanged as the payload, so its keys must already be the server's field
        // names.
        Request("/guild/war/battlefield/battle_log", new WWWCallback(ResponseGuildWarBattlefieldBattleLog, callbackFunction), logInfo);
    }

    void ResponseGuildWarBattlefieldBattleLog (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
		{
			((DelegateCallbackObjectData)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
			return;
        }
        
        // This reply is cast to List<object>, not to a dictionary; a dictionary reply would reach
        // the caller as null.
        List<object> dicData = item.objDownloaded as List<object>;
        item.Unload();

        if (callbackFunction != null)
        {
			((DelegateCallbackObjectData)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    // /guild/war/register_request/cnt /성채 요청 boolean 값
    public void RequestGuildWarRegisterRequestCount (DelegateCallbackDictionary callbackFunction)
    {
        // Sends no payload; the reply dictionary is forwarded as is.
        Request("/guild/war/register_request/cnt", new WWWCallback(ResponseGuildWarRegisterRequestCount, callbackFunction));
    }

    void ResponseGuildWarRegisterRequestCount (JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((JWWW.ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog(false);
    }


    public void RequestPurchaseInfo (DelegateCallbackObjectData callbackFunction)
    {
        // Stored for the action-log sync like the others, with only the path and the delegate,
        // since this request has no payload.
        if (isActionLog)
        {
            tempProtocalName = "/shop/purchase/info";
            tempCallbackObjectData = callbackFunction;

            Main.instance.myPlayerDataManager.SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true, false, true);
        }
        else
        {
            Request("/shop/purchase/info", new WWWCallback(ResponsePurchaseInfo, callbackFunction));
        }
    }

    public void ResponsePurchaseInfo (WWWItem item, object callbackObject)
    {
        // The dictionary is read before the error check. On failure the delegate receives false
        // rather than null as its data.
        Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;

        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, false);
            return;
        }

        item.Unload();
        // Here the dialog is hidden before the delegate runs, the reverse of the order in the
        // guild-war handlers.
        NguiController.instance.HideProgressDialog(false);

        if (callbackObject != null)
        {
            ((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError,  dic);
        }
    }

    // /shop/purchase/log (결제 전 검증 RequestReadyPurchaseGem)

    public void RequestReadyPurchaseGem (int productId, string service, string event_id, DelegateCallbackObjectData callbackFunction)
    {
        // productId, service and event_id are sent under exactly these key names.
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("productId", productId);
        dicData.Add("service", service);
        dicData.Add("event_id", event_id);

        if (isActionLog)
        {
            tempProtocalName = "/shop/purchase/log";
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true, false, true);
        }
        else
        {
            Request("/shop/purchase/log", new WWWCallback(ResponsePurchaseGemReady, callbackFunction), dicData);
        }

    }

    public void ResponsePurchaseGemReady (WWWItem item, object callbackObject)
    {
        Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;

        // A reply without a tid key is treated as a failure too, and reported with the item's
        // error value and false. On success only the tid string is passed on, not the whole
        // dictionary.
        if (CheckServerError(item) == false || dic.ContainsKey("tid") == false)
        {
            ((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, false);
            return;
        }

        item.Unload();
        NguiController.instance.HideProgressDialog(false);
        
        if (callbackObject != null)
        {
            ((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, dic.GetString("tid"));
        }
    }


    // /shop/purchase/log (결제 전 검증 RequestPurchaseGemReadyForTstore)

    public void RequestPurchaseGemReadyForTstore (int productId, string service, DelegateCallbackObjectData callbackFunction)
    {
        // Same as RequestReadyPurchaseGem without event_id, and with its own response handler.
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("productId", productId);
        dicData.Add("service", service);

        if (isActionLog)
        {
            tempProtocalName = "/shop/purchase/log";
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true, false, true);
        }
        else
        {
            Request("/shop/purchase/log", new WWWCallback(ResponsePurchaseGemReadyForTstore, callbackFunction), dicData);
        }
    }

    public void ResponsePurchaseGemReadyForTstore (WWWItem item, object callbackObject)
    {
        Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;

        // Same tid rule as ResponsePurchaseGemReady, but the failure data is string.Empty instead
        // of false, so this delegate receives a string in both branches.
        if (CheckServerError(item) == false || dic.ContainsKey("tid") == false)
        {
            ((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, string.Empty);
            return;
        }

        item.Unload();
        NguiController.instance.HideProgressDialog(false);
        
        if (callbackObject != null)
        {
            ((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, dic.GetString("tid"));
        }
    }


    // /shop/purchase/undonelist (미처리 영수증 처리 요청)

    public void RequestProcessUndoneList (string service, DelegateCallbackDictionary callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("service", service);

        // Only the service name is sent.
        Request("/shop/purchase/undonelist", new WWWCallback(ResponseProcessUndoneList, callbackFunction), dicData);
    }

    public void ResponseProcessUndoneList (WWWItem item, object callbackObject)
    {
        if (CheckServerError(item) == false)
		{
			if (callbackObject != null)
			{
			    ((DelegateCallbackDictionary)callbackObject)(ServerErrorType.Succeed, null);
			}

			return;
        }

        Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;

        item.Unload();

        if (callbackObject != null)
        {
            ((DelegateCallbackDictionary)callbackObject)(ServerErrorType.Succeed, dic);
        }

        // On the success path the dialog is hidden after the delegate has run.
        NguiController.instance.HideProgressDialog(false);
    }
}
