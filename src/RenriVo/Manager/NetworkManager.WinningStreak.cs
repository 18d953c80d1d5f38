/*
 * Builds and sends game-server requests for the winning-streak battle mode, daily login rewards,
 * tutorial completion and push settings, and parses their responses. The Request methods gather a
 * parameter dictionary, often from the current Main player data and attack controller, and pass it
 * to Request with a WWWCallback. That callback pairs the matching Response handler with the
 * caller's delegate or value. The Response handlers check CheckServerError, read objDownloaded as
 * a dictionary before calling Unload, then hand results to that delegate or open a reward window,
 * and mostly hide the progress dialog. The attack-end request reads destroyed buildings, plunder,
 * deployed and dead units, tombs and the replay recording from live battle state, so that state
 * must still be populated when it runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player;
using Player.Troop;
using Player.Bg;
using Player.Bg.Interface;
using Player.Hero;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Base;
using Object = System.Object;
using WWWItem = RenriVo.AssistantSystem.J.JWWW.WWWItem;
using WWWCallback = RenriVo.AssistantSystem.J.JWWW.WWWCallback;

namespace RenriVo.Manager
{
	/// <summary>
	/// Game Server Network Manager
	/// </summary>
	public partial class NetworkManager : MonoBehaviour
	{
        /// <summary>
        /// Summarizes a finished winning-streak attack for /game/winning_streak/attackend and later
        /// passes the parsed result to attackResultCallback through
        /// ResponseWinningStreakAttackResult. Besides building the request it has side effects: it
        /// credits plunder to the local base, can set the review preference and stamps hero sleep
        /// times. A revengeBattleId of -1 and a null eventId leave battle_id and event_id out of
        /// the request.
        /// </summary>
        public void RequestWinningStreakAttackResult(RenriVo.Controller.MainController.AttackController.AttackResultDelegate attackResultCallback, int revengeBattleId, string eventId = null)
        {
            // playerData is the attacker, the local player. enemyPlayerData hangs off it and holds
            // the defender's base, whose destroyed and plundered values are sent below.
            PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
            PlayerData enemyPlayerData = playerData.enemyPlayerData;

            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("uid", playerData.userId);
            param.Add("matching_uid", enemyPlayerData.userId);
            param.Add("destruction_rate", enemyPlayerData.bgData.destroyedRate);
            param.Add("startTime", Controller.Main.instance.attackController.battleStartTime);
            if (revengeBattleId != -1)
            {
                param.Add("battle_id", revengeBattleId);
            }

            if (eventId != null)
            {
                param.Add("event_id", eventId);
            }

            //Destruction
            Dictionary<string, object> destructionBgData = new Dictionary<string, object>();
            // Counts destroyed buildings per product-table id, keyed by the id as a string. For
            // example, two destroyed objects of id 1003 and one of id 2001 give {"1003": 2,
            // "2001": 1}.
            foreach (BgObject bgObject in enemyPlayerData.bgData.GetDestroyedBgObjects())
            {
                if (destructionBgData.ContainsKey(bgObject.bgProductTable.id.ToString()))
                {
                    int count = destructionBgData.GetInt(bgObject.bgProductTable.id.ToString());
                    count++;
                    destructionBgData[bgObject.bgProductTable.id.ToString()] = count;
                }
                else
                {
                    destructionBgData.Add(bgObject.bgProductTable.id.ToString(), 1);
                }
            }
            param.Add("destructionBgData", destructionBgData);

            //Partial Damaged
            param.Add("damagedBgData", enemyPlayerData.bgData.GetDamagedBgObject());
            param.Add("killedHero", enemyPlayerData.heroData.deadHeroObjectCount);

            //Trigged Trap in attack
            List<string> triggeredTrapIdList = new List<string>();
            // Only traps whose component reports isTrapTriggered are listed. They are listed by
            // object id, not by the product id that the counts above use.
            List<BgObject> traps = enemyPlayerData.bgData.GetBgObjectsByType<BgTrap>();
            foreach (BgTrap bgTrap in traps)
            {
                CompBgTrap compBgTrap = bgTrap.compBgTrap;
                if (compBgTrap.isTrapTriggered)
                {
                    triggeredTrapIdList.Add(bgTrap.id);
                }
            }
            param.Add("triggeredTraps", triggeredTrapIdList);

			// The totals are read once here and reused twice: for the review threshold and for
			// crediting the attacker's storage further down.
			int totalPlunderedGold = enemyPlayerData.bgData.totalPlunderedGold;
			int totalPlunderedNectar = enemyPlayerData.bgData.totalPlunderedNectar;

			// Example: with reviewConditionPlunder at 10000, 6000 gold plus 4500 nectar (10500)
			// reaches it, so the ShowReview preference is set to reviewPopupMaxCount and saved at
			// once. Plundered aether is not part of this sum.
			if (totalPlunderedGold + totalPlunderedNectar >= ConfigDataTable.instance.reviewConditionPlunder)
			{
				PlayerPrefs.SetInt(SystemPrefs.ShowReview.ToString(), ConfigDataTable.instance.reviewPopupMaxCount);
				PlayerPrefs.Save();
			}

            //Resource
            Dictionary<string, object> resourceData = new Dictionary<string, object>();
            // Per-building plunder is keyed by building object id, and storages and collectors
            // with zero plunder are left out. Each id is added with Dictionary.Add, which throws
            // on a repeated key, so an id may occur only once across all six lists and the town
            // hall.
            foreach(BgGoldStorage bgGoldStorage in enemyPlayerData.bgData.cachedBgGoldStorages)
            {
                int plunderedGold = bgGoldStorage.currentPlunderedGold;
                if(plunderedGold != 0)
                {
                    resourceData.Add(bgGoldStorage.id, plunderedGold);
                }
            }
            
            foreach(BgNectarStorage bgNectarStorage in enemyPlayerData.bgData.cachedBgNectarStorages)
            {
                int plunderedNectar = bgNectarStorage.currentPlunderedNectar;
                if(plunderedNectar != 0)
                {
                    resourceData.Add(bgNectarStorage.id, plunderedNectar);
                }
            }

			foreach (BgAetherStorage bgAetherStorage in enemyPlayerData.bgData.cachedBgAetherStorages)
			{
				int plunderedAether = bgAetherStorage.currentPlunderedAether;
				if (plunderedAether != 0)
				{
					resourceData.Add(bgAetherStorage.id, plunderedAether);
				}
			}

            foreach(BgGoldMine bgGoldMine in enemyPlayerData.bgData.cachedBgGoldMines)
            {
                int plunderedGold = bgGoldMine.currentPlunderedGold;
                if(plunderedGold != 0)
                {
                    resourceData.Add(bgGoldMine.id, plunderedGold);
                }
            }

            foreach(BgFarm bgFarm in enemyPlayerData.bgData.cachedBgFarms)
            {
                int plunderedNectar = bgFarm.currentPlunderedNectar;
                if(plunderedNectar != 0)
                {
                    resourceData.Add(bgFarm.id, plunderedNectar);
                }
            }

			foreach (BgAetherSpring bgAetherSpring in enemyPlayerData.bgData.cachedBgAetherSprings)
			{
				int plunderedAether = bgAetherSpring.currentPlunderedAether;
				if (plunderedAether != 0)
				{
					resourceData.Add(bgAetherSpring.id, plunderedAether);
				}
			}

            // The town hall is always added, even with zero plunder. It reports only the larger of
            // its gold and nectar plunder: 300 gold and 500 nectar send 500.
            BgTownHall townHall = enemyPlayerData.bgData.cachedBgTownHall;
            int plunderedTownHall = Mathf.Max(townHall.currentPlunderedGold, townHall.currentPlunderedNectar);
            resourceData.Add(townHall.id, plunderedTownHall);

            param.Add("resource", resourceData);

            param.Add("resourcePlunderableRatio", enemyPlayerData.bgData.resourcePlunderableRatio);
            param.Add("storagePlunderableRatio", enemyPlayerData.bgData.storagePlunderableRatio);
            param.Add("townhallPlunderableRatio", enemyPlayerData.bgData.townhallPlunderableRatio);

            int removedResult = 0;
            // Credits the plundered gold and nectar to the attacker's own base before the server
            // replies. Aether plunder is not credited by these calls.
            Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(totalPlunderedGold, out removedResult);
            Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(totalPlunderedNectar, out removedResult);

            //Social plunder
            BgObject plunderableObject = enemyPlayerData.bgData.cachedBgTownHall;
            // socialData is added only when the town hall's type implements IBgPlunderable. Its
            // destroyedRatio selects the social plunder list from the defender's socialData.
            IBgPlunderable destroyable = plunderableObject as IBgPlunderable;
            if(destroyable != null)
            {
                Dictionary<string, object> plunderList = enemyPlayerData.socialData.GetPlunderList(destroyable.destroyedRatio);

                param.Add("socialData", plunderList);
            }

            //Troops deployed
            Dictionary<string, object> deployedTroopObjects = new Dictionary<string, object>();
            TroopData attackerTroopData = playerData.troopData;
            bool isTrojanHorseDeployed = false;
            // Counts the attacker's own deployed troops per product id. Troops brought in from
            // outside, DONATION-type or donation-flagged troops, and troops without a product
            // table are skipped, so guild troops show up only in deployedGuildTroop below.
            foreach (var troopObject in attackerTroopData.deployedTroopObjects)
            {
                if(troopObject.isExternal) continue; //transfer
                if (troopObject.troopType == TroopType.DONATION) continue;
                if (troopObject.isDonationTroop) continue;
                if (troopObject.troopProductTable == null) continue;
                if (deployedTroopObjects.ContainsKey(troopObject.troopProductTable.id.ToString()))
                {
                    int count = deployedTroopObjects.GetInt(troopObject.troopProductTable.id.ToString());
                    count++;
                    deployedTroopObjects[troopObject.troopProductTable.id.ToString()] = count;
                }
                else
                {
                    deployedTroopObjects.Add(troopObject.troopProductTable.id.ToString(), 1);
                }

                // The Trojan horse flag can only be set by a troop that passed the filters above.
                if (troopObject.troopType == TroopType.TROJANHORSE)
                {
                    isTrojanHorseDeployed = true;
                }
            }
            param.Add("deployedTroop", deployedTroopObjects);
            param.Add("isTrojanHorseDeployed", isTrojanHorseDeployed);

            //Hero deployed
            List<string> deployedHeroObjects = new List<string>();
            List<string> deadHeroObjects = new List<string>();
            HeroData attackerHeroData = playerData.heroData;
            // Every deployed hero's id goes into deployedHero, and a hero that is no longer alive
            // is also added to deadHero, so a dead hero appears in both lists.
            foreach (var heroObject in attackerHeroData.deployedHeroObjects)
            {
                // HeroObject instances get sleepStartTime set to the current server time while the
                // request is built. This happens before the request is sent, so it holds even if
                // the server later rejects the request.
                if(heroObject is HeroObject)
                {
                    (heroObject as HeroObject).sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                }

                deployedHeroObjects.Add(heroObject.id);
                if (!heroObject.isAlive)
                {
                    deadHeroObjects.Add(heroObject.id);
                }
            }
            param.Add("deployedHero", deployedHeroObjects);
            param.Add("deadHero", deadHeroObjects);

            //Dead Troops
            Dictionary<string, object> deadTroopData = new Dictionary<string, object>();
            // Dead troops come from the attack controller's list, not from the deployed list, and
            // unlike the deployed count they are not filtered for donated troops.
            foreach (TroopObject troopObject in Controller.Main.instance.attackController.deadTroopObjects)
            {
                if (troopObject.isExternal) continue;
                if (troopObject.troopType == TroopType.DONATION) continue;
                if (troopObject.troopProductTable == null) continue;
                // Uses the same per-product-id counting as deployedTroop; for example, three dead
                // troops of id 12 give {"12": 3}.
                string troopId = troopObject.troopProductTable.id.ToString();
                if (deadTroopData.ContainsKey(troopId))
                {
                    int count = deadTroopData.GetInt(troopId);
                    count++;
                    deadTroopData[troopId] = count;
                }
                else
                {
                    deadTroopData.Add(troopId, 1);
                }
            }
            param.Add("deadTroop", deadTroopData);

            //Tomb
            List<Dictionary<string, object>> tombs = new List<Dictionary<string, object>>();
            // Only tombs created during this battle are sent, and entries that are not BgTomb are
            // skipped.
            List<BgObject> tombObjects = Controller.Main.instance.attackController.newTombsCreated;
            foreach(BgObject bgObject in tombObjects)
            {
                if(bgObject is BgTomb)
                {
                    // Each tomb is sent as its owner kind plus its tile position. The position is
                    // converted from world space by the defender's bgData and stored under the key
                    // that OptimizationKeyTable returns for "TILECOORD".
                    IntVector2 tileVec = enemyPlayerData.bgData.ConvertPosToTilePos(bgObject.position);
                    Dictionary<string, object> tomb = new Dictionary<string, object>();
                    tomb.Add("isHero", (bgObject as BgTomb).isTombOwnerHero);
                    List<float> pos = new List<float>();
                    pos.Add(tileVec.x);
                    pos.Add(tileVec.y);
                    tomb.Add(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD"), pos);
                    tombs.Add(tomb);
                }
            }

            param.Add("tomb", tombs);

            //Battle guild troops
            if (Main.instance.attackController.isDeployedDonationTroops)
            {
                // Groups deployed guild troops by type name and then by level. For example, two
                // level-3 troops and one level-4 troop of one type give {type: {"3": 2, "4": 1}}.
                // Unlike deployedTroop, these troops are not filtered, so each one needs a
                // non-null troopProductTable.
                Dictionary<string, object> deployedDonationTroops = new Dictionary<string, object>();
                List<TroopObject> donationTroopList = Main.instance.attackController.deployedTroopObjectsInDonation;
                foreach(TroopObject troopObject in donationTroopList)
                {
                    string donationTroopType = troopObject.troopTypeName;
                    string donationTroopLevel = troopObject.troopProductTable.level.ToString();
                    if (deployedDonationTroops.ContainsKey(donationTroopType))
                    {
                        // The inner map is always created below as Dictionary<string, int>, so
                        // this cast recovers it. Its counts are updated in place, with no need to
                        // store it back into the outer map.
                        Dictionary<string, int> levelCount = deployedDonationTroops.GetObject(donationTroopType) as Dictionary<string, int>;
                        if(levelCount.ContainsKey(donationTroopLevel))
                        {
                            int currentCount = levelCount.GetInt(donationTroopLevel);
                            currentCount += 1;
                            levelCount[donationTroopLevel] = currentCount;
                        }
                        else
                        {
                            levelCount.Add(donationTroopLevel, 1);
                        }
                    }
                    else
                    {
                        Dictionary<string, int> levelCount = new Dictionary<string, int>();
                        levelCount.Add(donationTroopLevel, 1);
                        deployedDonationTroops.Add(donationTroopType, levelCount);
                    }
                }
                param.Add("deployedGuildTroop", deployedDonationTroops);
                // guildhallLevel is the attacker's own guild hall level, taken from playerData,
                // and is sent only together with deployedGuildTroop.
                param.Add("guildhallLevel", playerData.bgData.cachedGuildHall.bgProductTable.level);
            }

			// Dead Troops From Defender Guildhall

            if(Main.instance.currentBattleController.deployedTroopObjectsInDonationForDefender.Count > 0)
            {
                // Applies the same type-then-level grouping to the defender's guild troops,
                // counting only those no longer alive. The key is omitted when none were deployed,
                // and is sent as an empty map when some were deployed but all survived.
                Dictionary<string, object> deadGuildTroops = new Dictionary<string, object>();
                List<TroopObject> deadTroopList = Main.instance.currentBattleController.deployedTroopObjectsInDonationForDefender;
                foreach(TroopObject troopObject in deadTroopList)
                {
                    if(!troopObject.isAlive)
                    {
                        string troopTypeName = troopObject.troopTypeName;
                        string troopLevel = troopObject.troopProductTable.level.ToString();
                        if(deadGuildTroops.ContainsKey(troopTypeName))
                        {
                            Dictionary<string, int> levelCount = deadGuildTroops.GetObject(troopTypeName) as Dictionary<string, int>;
                            if (levelCount.ContainsKey(troopLevel))
                            {
                                int currentCount = levelCount.GetInt(troopLevel);
                                currentCount += 1;
                                levelCount[troopLevel] = currentCount;
                            }
                            else
                            {
                                levelCount.Add(troopLevel, 1);
                            }
                        }
                        else
                        {
                            Dictionary<string, int> levelCount = new Dictionary<string, int>();
                            levelCount.Add(troopLevel, 1);
                            deadGuildTroops.Add(troopTypeName, levelCount);
                        }
                    }
                }

                param.Add("DEADTROOPS_IN_GUILDHALL", deadGuildTroops);
            }

            // The serialized replay is read here but cleared only later, in the response handler
            // after its delegate runs.
            string serializedReplayRecord = ReplayManager.instance.serializedReplayRecordingData;
            param.Add("replayData", serializedReplayRecord);

            param.Add("hp", Base.RenriVoUtility.hp);

			// The response handler receives attackResultCallback as its callbackObject, carried
			// through the WWWCallback.
			Request("/game/winning_streak/attackend", new WWWCallback(ResponseWinningStreakAttackResult, attackResultCallback), param);
		}

        /// <summary>
        /// Builds an AttackResultServerParam from the attack-end response and hands it to the
        /// delegate stored in the request's WWWCallback. On a server error it returns at once, so
        /// the delegate, the replay flush and the dialog hide run only after a successful check.
        /// </summary>
        public void ResponseWinningStreakAttackResult(WWWItem item, Object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                return;
            }

            RenriVo.Controller.MainController.AttackController.AttackResultServerParam serverParam = new RenriVo.Controller.MainController.AttackController.AttackResultServerParam();

            // The dictionary is taken before Unload, so the parsed data stays available after the
            // item is released. If it is null, the delegate still receives a serverParam holding
            // only default values.
            Dictionary<string, object> downloaded = item.objDownloaded as Dictionary<string, object>;
        
            item.Unload();
            
            if( downloaded != null )
			{
                //Reward
                if (downloaded.ContainsKey("rewards"))
                {
                    // Rewards are read from the keys "0", "1" and "2" in that order. Absent keys
                    // are skipped and any further keys are ignored, so the list holds zero to
                    // three entries. The list is created only when "rewards" is present.
                    serverParam.rewards = new List<RenriVo.Controller.MainController.AttackController.AttackReward>();
                    Dictionary<string, object> rewards = downloaded.GetObject("rewards") as Dictionary<string, object>;
                    if (rewards.ContainsKey("0"))
                    {
                        RenriVo.Controller.MainController.AttackController.AttackReward reward0 = ParseAttackReward(rewards.GetObject("0") as Dictionary<string, object>);
                        serverParam.rewards.Add(reward0);
                    }

                    if (rewards.ContainsKey("1"))
                    {
                        RenriVo.Controller.MainController.AttackController.AttackReward reward1 = ParseAttackReward(rewards.GetObject("1") as Dictionary<string, object>);
                        serverParam.rewards.Add(reward1);
                    }

                    if (rewards.ContainsKey("2"))
                    {
                        RenriVo.Controller.MainController.AttackController.AttackReward reward2 = ParseAttackReward(rewards.GetObject("2") as Dictionary<string, object>);
                        serverParam.rewards.Add(reward2);
                    }
                }

                if (downloaded.ContainsKey("next_fever"))
                {
                    serverParam.next_fever = downloaded.GetBool("next_fever");
                }

                //Winning Streak Global
                if (downloaded.ContainsKey("trophy_result"))
                {
                    serverParam.trophyToAdd = downloaded.GetInt("trophy_result");
                }

                if (downloaded.ContainsKey("defender_th_lv"))
                {
                    serverParam.defenderTownhallLevel = downloaded.GetInt("defender_th_lv");
                }

                if (downloaded.ContainsKey("heroes"))
                {
                    // Maps each hero instance id to its experience. A hero without an "EXP" entry
                    // gets 0, and an empty id is dropped. A "heroes" value that is not a
                    // dictionary still yields an empty map.
                    Dictionary<string, int> deployedHeroExpList = new Dictionary<string, int>();
                    Dictionary<string, object> deployedHeroes = downloaded.GetObject("heroes") as Dictionary<string, object>;
                    if (deployedHeroes != null)
                    {
                        foreach (KeyValuePair<string, object> heroInstance in deployedHeroes)
                        {
                            string heroInstanceId = heroInstance.Key;
                            int exp = 0;
                            Dictionary<string, object> heroInstanceData = heroInstance.Value as Dictionary<string, object>;
                            if (heroInstanceData.ContainsKey("EXP"))
                            {
                                exp = heroInstanceData.GetInt("EXP");
                            }

                            if (string.IsNullOrEmpty(heroInstanceId) == false)
                            {
                                deployedHeroExpList.Add(heroInstanceId, exp);
                            }
                        }
                    }

                    serverParam.deployedHeroExpList = deployedHeroExpList;
                }

                // finalGold, finalNectar and finalAether are set only when the response carries
                // them; otherwise they keep their defaults.
                if (downloaded.ContainsKey("gold"))
                {
                    serverParam.finalGold = downloaded.GetInt("gold");
                }

                if (downloaded.ContainsKey("nectar"))
                {
                    serverParam.finalNectar = downloaded.GetInt("nectar");
                }

                if (downloaded.ContainsKey("aether"))
                {
                    serverParam.finalAether = downloaded.GetInt("aether");
                }

                if (downloaded.ContainsKey("attack_event_type"))
                {
                    // The integer is cast straight to BattleController.EventType with no range
                    // check, so the server's value has to match the enum's numbering.
                    serverParam.eventType = (Controller.MainController.BattleController.EventType)downloaded.GetInt("attack_event_type");
                }

                if (downloaded.ContainsKey("winning_streak_cnt"))
                {
                    serverParam.winningStreakCnt = downloaded.GetInt("winning_streak_cnt");
                }

                if (downloaded.ContainsKey("winning_streak_special_gift"))
                {
                    // The special gift is parsed with the same ParseAttackReward as the numbered
                    // rewards.
                    Dictionary<string, object> spacialRewardDic = downloaded.GetObject("winning_streak_special_gift") as Dictionary<string, object>;
                    serverParam.specialReward = ParseAttackReward(spacialRewardDic);
                }
			}

            // The delegate runs before the replay data is flushed and before the progress dialog
            // is hidden.
            if (callbackObject != null)
            {
                (callbackObject as RenriVo.Controller.MainController.AttackController.AttackResultDelegate)(serverParam);
            }
			ReplayManager.instance.FlushSerialziedData();
            NguiController.instance.HideProgressDialog();
        }

		/// <summary>
		/// When isActionLog is set, the endpoint and callback are stored in tempProtocalName and
		/// tempCallbackDictionary, and an action-log sync is started instead of sending the
		/// request. Otherwise the request goes out directly.
		/// </summary>
		public void RequestWinningStreakGetReward(JWWW.DelegateCallbackDictionary callbackFunction)
		{
            if (this.isActionLog)
            {
                tempProtocalName = "/game/winning_streak/get_reward";
                tempCallbackDictionary = callbackFunction;
                SyncActionLogData(ResponseActionLogSync, true);
                return;
            }
			Request("/game/winning_streak/get_reward", new WWWCallback(ResponseWinningStreakGetReward, callbackFunction));
		}

		/// <summary>
		/// On a server error the delegate receives the error code and a null dictionary, and the
		/// method returns without hiding the progress dialog. On success it receives the code and
		/// the response dictionary, which is read before Unload.
		/// </summary>
		public void ResponseWinningStreakGetReward(WWWItem item, Object callbackFunction)
		{
            if (CheckServerError(item) == false)
			{
                (callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}

			Dictionary<string, object> downloaded = item.objDownloaded as Dictionary<string, object>;

			downloaded = item.objDownloaded as Dictionary<string, object>;

			item.Unload();

			if (callbackFunction != null)
			{
                (callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, downloaded);
			}

            NguiController.instance.HideProgressDialog();
		}

        /// <summary>
        /// event_id is sent only for a non-empty eventId; otherwise the request carries an empty
        /// parameter map.
        /// </summary>
        public void RequestWinningStreakRetry(string eventId, JWWW.DelegateCallbackDictionary callbackFunction)
		{
            Dictionary<string, object> param = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(eventId) == false)
            {
                param.Add("event_id", eventId);
            }
            Request("/game/winning_streak/retry", new WWWCallback(ResponseWinningStreakRetry, callbackFunction), param);
		}

        /// <summary>
        /// Handles the response like ResponseWinningStreakGetReward: the error code with null on
        /// failure, and the code with the response dictionary on success.
        /// </summary>
        public void ResponseWinningStreakRetry(WWWItem item, Object callbackFunction)
		{
            if (CheckServerError(item) == false)
			{
                (callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}

			Dictionary<string, object> downloaded = item.objDownloaded as Dictionary<string, object>;

			downloaded = item.objDownloaded as Dictionary<string, object>;

			item.Unload();

			if (callbackFunction != null)
			{
				(callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, downloaded);
			}

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 연승 매칭 패스
        /// </summary>
        /// <param name="battleLogId">Battle log id</param>
		public void RequestMatchingEnd(JWWW.DelegateCallbackObject2 callbackFunction, long enemyUid, int battleLogId)
		{
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("prev_uid", enemyUid);
            if (battleLogId != -1)
            {
                param.Add("battle_id", battleLogId);
            }

            Request("/game/matchingend", new WWWCallback(ResponseMatchingEnd, callbackFunction), param);
		}

		/// <summary>
		/// The delegate is called with null on both error and success, so it only signals that the
		/// call finished and carries no data. Only the success path unloads the item and hides the
		/// dialog.
		/// </summary>
		public void ResponseMatchingEnd(WWWItem item, Object callbackObject)
		{
            if( CheckServerError(item) == false )
			{
				if( callbackObject != null )
				{
					(callbackObject as JWWW.DelegateCallbackObject2)(null);
				}

				return;
			}

			item.Unload();

			if( callbackObject != null )
			{
				(callbackObject as JWWW.DelegateCallbackObject2)(null);
			}

            NguiController.instance.HideProgressDialog();
		}

		#region [데일리 로그인 보상]
		/// <summary>
		/// The flag is boxed as the WWWCallback's object and cast back to bool in
		/// ResponseDailyReward, where it chooses which window opens.
		/// </summary>
		public void RequestDailyReward(bool isNextDailyRewardWindow = true)
		{
            Request("/game/dailyreward", new WWWCallback(ResponseDailyReward, isNextDailyRewardWindow));
		}

		/// <summary>
		/// Turns the daily login reward response into nine DailyReward entries and opens
		/// DailyRewardWindow, or DailyLoginRewardWindow when the request flag was false. A null
		/// response, or a missing "rewards" or "box" entry, opens nothing.
		/// </summary>
		public void ResponseDailyReward(WWWItem item, Object p_object)
		{
			if (CheckServerError(item) == false)
			{
				return;
			}

			Dictionary<string, object> downloaded = item.objDownloaded as Dictionary<string, object>;

			item.Unload();

			if (downloaded != null)
			{
				int maxSelectBox = 0; //몇번째 보상을 선택하게 할것 인지 저장
				int continuous_cnt = 0; //연속 몇일째인지
				int total_cnt = 0; //몇 번 로그인했는지
				bool view = false; //고글 모양이 보여 지는지
                int townhall_lv = 1; //'타운홀 레벨'
                List<DailyRewardWindow.DailyReward> dailyRewardList = new List<DailyRewardWindow.DailyReward>();

				if (downloaded.ContainsKey("rewards"))
				{
					Dictionary<string, object> rewards = downloaded.GetObject("rewards") as Dictionary<string, object>;
					// An empty or missing rewards map means nothing is claimable. The next receive
					// time is set to now plus the time left until midnight (for example, now 1000
					// with 500 remaining gives 1500), and the method hides the dialog itself
					// before returning.
					if (rewards == null || rewards.Count == 0)
					{
						NguiController.instance.HideProgressDialog();
						Controller.Main.instance.myPlayerDataManager.dailyRewardReceiveTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + JWWW.instance.serverTimestamp.GetRemainingMidnightTimestamp();
						return;
					}

					if (rewards.ContainsKey("max_select_box"))
					{
						maxSelectBox = rewards.GetInt("max_select_box");
					}

					if (rewards.ContainsKey("continuous_cnt"))
					{
						continuous_cnt = rewards.GetInt("continuous_cnt");
					}

					if (rewards.ContainsKey("cnt"))
					{
						total_cnt = rewards.GetInt("cnt");
					}
					else
					{
						total_cnt = 0;
					}
                    // When "view" or "townhall_lv" is missing, the defaults false and 1 are kept.
                    if (rewards.ContainsKey("view"))
                        view = rewards.GetBool("view");

                    if (rewards.ContainsKey("townhall_lv"))
                        townhall_lv = rewards.GetInt("townhall_lv");

					if (rewards.ContainsKey("box"))
					{
						Dictionary<string, object> box = rewards.GetObject("box") as Dictionary<string, object>;

						// Keys "0" to "8" are tried in order. BoxReward appends an entry only for
						// keys that are present, so a missing key shortens the list instead of
						// leaving a gap.
						for (int i = 0; i < 9; i++)
						{
							BoxReward(box, i.ToString(), dailyRewardList);
						}

						// With fewer than nine boxes no window is shown; the progress dialog is
						// hidden and the method returns.
						if (dailyRewardList.Count < 9)
						{
							NguiController.instance.HideProgressDialog();
							return; //없는 보상을 0 이라는 직접적인 표현으로 팝업창에 표시 하지 않습니다.
						}

						// p_object has to be the boxed bool passed by RequestDailyReward; any
						// other type makes this cast throw.
						bool isNextDailyRewardWindow = (bool)p_object;
						if (isNextDailyRewardWindow)
						{
                            DailyRewardWindow.InitArguments initData = new DailyRewardWindow.InitArguments();
                            initData.maxSelectBox = maxSelectBox;
                            initData.continuous_cnt = continuous_cnt;
                            initData.dailyRewardList = dailyRewardList;
                            initData.total_cnt = total_cnt;
                            initData.townhallLevel = townhall_lv;
                            initData.view = view;

                            // DailyRewardWindow opens every time the flag is true, without
                            // comparing against the stored count.
                            WindowManager.instance.PushWindow<DailyRewardWindow>(initData);
                        }
						else
						{
							// GetInt returns 0 for a key that was never written, so the login
							// window opens only when total_cnt differs from the stored count.
							// Stored 4 and server 5 opens it and stores 5, and a later call with 5
							// opens nothing. A first response with total_cnt 0 also opens nothing.
							int beforeHas = PlayerPrefs.GetInt(SystemPrefs.DailyLoginRewardTotalCnt.ToString());
							if (beforeHas != total_cnt)
							{
								PlayerPrefs.SetInt(SystemPrefs.DailyLoginRewardTotalCnt.ToString(), total_cnt);
                                DailyLoginRewardWindow.InitArguments initData = new DailyLoginRewardWindow.InitArguments();
                                initData.maxSelectBox = maxSelectBox;
                                initData.continuous_cnt = continuous_cnt;
                                initData.dailyRewardList = dailyRewardList;
                                initData.total_cnt = total_cnt;
                                initData.townhallLevel = townhall_lv;
                                initData.view = view;

                                WindowManager.instance.PushWindow<DailyLoginRewardWindow>(initData);
							}
						}
					}
					else
					{
						//보상이 없으니 보상 보여주지 않습니다.
					}
				}
			}
			else
			{
				//보상이 없으니 보상 보여주지 않습니다.
			}

			NguiController.instance.HideProgressDialog();
		}

		/// <summary>
		/// 고글을 표시하려면 값들이 있어야 합니다. 서버에 없을때는 0으로 표시됩니다.
		/// </summary>
		/// <param name="box">보상 상자</param>
		/// <param name="key">데일리 로그인 보상의 몇번째 인지</param>
        private void BoxReward(Dictionary<string, object> box, string key, List<DailyRewardWindow.DailyReward> dailyRewardList)
		{
			if (box.ContainsKey(key))
			{
				Dictionary<string, object> boxInfo = box[key] as Dictionary<string, object>;
				DailyRewardWindow.DailyReward dailyReward = new DailyRewardWindow.DailyReward();

				if (boxInfo.ContainsKey("gold"))
				{
					dailyReward.inboxItemType = Player.Inbox.InboxItemType.GOLD;
					dailyReward.count = boxInfo.GetInt("gold");
				}
				if (boxInfo.ContainsKey("nectar"))
				{
					dailyReward.inboxItemType = Player.Inbox.InboxItemType.NECTAR;
					dailyReward.count = boxInfo.GetInt("nectar");
				}
				if (boxInfo.ContainsKey("gem"))
				{
					dailyReward.inboxItemType = Player.Inbox.InboxItemType.GEM;
					dailyReward.count = boxInfo.GetInt("gem");
				}
				if (boxInfo.ContainsKey("aether"))
				{
					dailyReward.inboxItemType = Player.Inbox.InboxItemType.AETHER;
                    dailyReward.count = boxInfo.GetInt("aether");
				}
                if (boxInfo.ContainsKey("voucher"))
                {
                    dailyReward.strID = boxInfo.GetString("voucher");
                    // A voucher counts as one item. Any id containing "WEAPON" becomes a weapon
                    // voucher, and every other id becomes an armor voucher.
                    dailyReward.inboxItemType = dailyReward.strID.Contains("WEAPON") ? Player.Inbox.InboxItemType.WEAPON_VOUCHER : Player.Inbox.InboxItemType.ARMOR_VOUCHER;
                    dailyReward.count = 1;
                }
                if (boxInfo.ContainsKey("exp_stone"))
				{
					// Only the first entry of the exp_stone map is read: its key becomes strID,
					// and its value, converted with Convert.ToInt32, becomes the count.
					Dictionary<string, object> expStoneData = boxInfo["exp_stone"] as Dictionary<string, object>;
					Dictionary<string, object>.Enumerator enumerator = expStoneData.GetEnumerator();
					enumerator.MoveNext();

					dailyReward.inboxItemType = Player.Inbox.InboxItemType.EXP_STONE;
					dailyReward.strID = enumerator.Current.Key.ToString();
					dailyReward.count = Convert.ToInt32(enumerator.Current.Value);
				}

				dailyRewardList.Add(dailyReward);
			}
		}

		#endregion

		#region [신규 가입자 - 스팀 프리픽 키 보상]

		public void RequestNewUserDailyReward()
		{
		}

		/// <summary>
		/// Returns on a server error; otherwise it releases the response item.
		/// </summary>
		private void ResponseNewUserDailyReward(WWWItem item)
		{
			if (CheckServerError(item) == false)
			{
				return;
			}

			Dictionary<string, object> downloaded = item.objDownloaded as Dictionary<string, object>;

			item.Unload();
		}
        #endregion

        #region [Tutorial]
        /// <summary>
        /// Sends the chosen nickname with the device time zone name, country code and current
        /// language code to /game/tutorialend.
        /// </summary>
        public void RequestTutorialEnd(string nickName, Controller.MainController.TutorialController.TutorialEndResultDelegate callback)
        {
            Dictionary<string, object> sendData = new Dictionary<string, object>();
            sendData.Add("nickname", nickName);

            string timezone = RenriVo.Controller.UnityPluginManager.instance.GetTimeZoneInfo();
            sendData.Add("timezone_name", timezone);
            sendData.Add("cn", UnityPluginManager.instance.GetCountryCode());
            sendData.Add("language", LocalizationSystem.LocalizationTable.instance.languageCode.ToString());
            Request("/game/tutorialend", new WWWCallback(ResponseTutorialEnd, callback), sendData);
        }

        /// <summary>
        /// When a callback is given, it receives a dictionary carrying "errorcode" and "isSuccess";
        /// the dictionary is empty apart from these if the response had none. Both keys are added
        /// with Add, which throws if the response already contains either one. The error check runs
        /// only when a callback exists, and the item is unloaded after the delegate has used the
        /// dictionary.
        /// </summary>
        public void ResponseTutorialEnd(WWWItem item, Object callback)
        {
            Dictionary<string, object> downloaded = item.objDownloaded as Dictionary<string, object>;
            if (downloaded == null)
            {
                downloaded = new Dictionary<string, object>();
            }

            if (callback != null)
            {
                if (CheckServerError(item) == false)
                {
                    downloaded.Add("errorcode", item.gameServerResponseError);
                    downloaded.Add("isSuccess", false);
                    (callback as RenriVo.Controller.MainController.TutorialController.TutorialEndResultDelegate)(downloaded);
                }
                else
                {
                    downloaded.Add("errorcode", 0);
                    downloaded.Add("isSuccess", true);
                    (callback as RenriVo.Controller.MainController.TutorialController.TutorialEndResultDelegate)(downloaded);
                }
            }

            item.Unload();

            // There is no early return in this handler, so the progress dialog is hidden on both
            // success and failure.
            NguiController.instance.HideProgressDialog();
        }
        #endregion

        #region [Setting]
        /// <summary>
        /// Writes the three push-notification switches to /game/setting/write; its response handler
        /// passes nothing back to the caller.
        /// </summary>
        public void RequestPushSetting(bool isBattle, bool isGuild, bool isEvent)
        {
            Dictionary<string, object> sendData = new Dictionary<string, object>();
            sendData.Add("noti_battle", isBattle);
            sendData.Add("noti_guild", isGuild);
            sendData.Add("noti_event", isEvent);

            Request("/game/setting/write", new WWWCallback(ResponseSetting), sendData);
        }

        /// <summary>
        /// On a server error it returns without unloading the item or hiding the dialog. Otherwise
        /// it releases the item and hides the progress dialog.
        /// </summary>
        public void ResponseSetting(WWWItem item)
		{
			if (CheckServerError(item) == false)
            {
                return;
            }

            if (item != null)
            {
				item.Unload();
            }

			NguiController.instance.HideProgressDialog();
        }
#endregion
	}
}
