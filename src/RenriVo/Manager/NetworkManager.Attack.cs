/*
 * Builds the attack-related server requests and handles their replies. RequestAttackStart reports
 * which troops were deployed, and RequestAcquiredStar sends a request with no parameters.
 * RequestAttackResult gathers the battle outcome from the local player's data and the enemy's:
 * destroyed and damaged buildings, plunder per building, deployed and dead troops, heroes, tombs,
 * guild troops, replay and hp. It posts that to /game/attackend. ResponseAttackResult turns the
 * reply into an AttackController.AttackResultServerParam, using ParseAttackReward for each reward
 * entry, and passes it to the delegate given to RequestAttackResult. It then flushes the replay
 * data and hides the progress dialog. Each request hands its reply handler to Request wrapped in a
 * JWWW.WWWCallback, with the caller's delegate carried along as the callback object.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.Manager;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Hero;
using Player.Troop;
using Player.Skill;

namespace RenriVo.Manager
{
    public partial class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Sends the attack-start notice with a count of the local player's deployed troops per
        /// troop product id. The caller's delegate travels as the callback object and is only
        /// reached through ResponseAttackStart.
        /// </summary>
        public void RequestAttackStart(JWWW.DelegateCallbackObjectData callbackFunction)
        {
            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            Dictionary<string, object> param = new Dictionary<string, object>();

            // Maps a troop product id string to the number of deployed troops of that product. For
            // example, three deployed troops whose product id is 7 give {"7": 3}.
            Dictionary<string, object> deployedTroops = new Dictionary<string, object>();

            TroopData troopData = playerData.troopData;

            bool istrojanhorseDeployed = false;

            // External troops, DONATION-type troops, troops flagged isDonationTroop and troops
            // with no product table are all excluded, so the server only sees the player's own
            // army.
            foreach (TroopObject troopObject in troopData.deployedTroopObjects)
            {
                if (troopObject.isExternal) continue;
                if (troopObject.troopType == TroopType.DONATION) continue;
                if (troopObject.isDonationTroop) continue;
                
                if (troopObject.troopProductTable == null) continue;

                // The first troop of a product adds the key with 1, and each later one reads the
                // stored count back and stores it plus one.
                if (deployedTroops.ContainsKey(troopObject.troopProductTable.id.ToString()))
                {
                    int troopCount = deployedTroops.GetInt(troopObject.troopProductTable.id.ToString());
                    troopCount++;
                    deployedTroops[troopObject.troopProductTable.id.ToString()] = troopCount;
                }
                else
                    deployedTroops.Add(troopObject.troopProductTable.id.ToString(), 1);

                // The flag is set only for a troop that passed the filters above, so a Trojan
                // horse excluded there does not set it.
                if (troopObject.troopType == TroopType.TROJANHORSE)
                    istrojanhorseDeployed = true;
            }

            param.Add("deployedTroop", deployedTroops);
            param.Add("isTrojanHorseDeployed", istrojanhorseDeployed);

            // IGNORE_FAIL is true and the exclusive channel and logging are off for this request.
            // ResponseAttackStart receives callbackFunction back as its object argument.
            Request("/game/attackstart", new JWWW.WWWCallback(ResponseAttackStart, callbackFunction), param, false,
                JWWW.Options(JWWW.OptionType.IGNORE_FAIL, true, JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, false, JWWW.OptionType.SHOW_LOG, false));
        }

        /// <summary>
        /// Reports only a server error to the caller, invoking the delegate with the error type and
        /// false. On success the response is unloaded and the delegate is not invoked.
        /// </summary>
        void ResponseAttackStart(JWWW.WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                // The stored object is cast back to JWWW.DelegateCallbackObjectData, the type
                // RequestAttackStart put in. A null delegate is simply skipped.
                if (callbackFunction != null)
                    ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, false);
                return;
            }

            item.Unload(true);
        }

        /// <summary>
        /// Sends the acquired-star request with no parameters and no caller callback, using the
        /// same non-exclusive, non-logging options as the attack-start request.
        /// </summary>
        public void RequestAcquiredStar()
        {
            Request("/game/attack/acquiredstar", new JWWW.WWWCallback(ResponseAcquiredStar), null, false,
                JWWW.Options(JWWW.OptionType.IGNORE_FAIL, true, JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, false, JWWW.OptionType.SHOW_LOG, false));
        }

        /// <summary>
        /// Nothing is read from the reply. A successful response is only unloaded, and an error
        /// just returns.
        /// </summary>
        void ResponseAcquiredStar(JWWW.WWWItem item)
        {
            if (CheckServerError(item) == false)
                return;

            if (item != null)
                item.Unload(true);
        }

        /// <summary>
        /// 전투가 완료된 후 서버와 통신하여 보상 획득 내역을 저장한다.
        /// </summary>
        public void RequestAttackResult(AttackController.AttackResultDelegate attackResultCallback, int revengeBattleId, string eventId = null)
        {
            // The enemy data hangs off the local player's data, so both must be loaded when the
            // battle ends.
            PlayerData myPlayerData = Main.instance.myPlayerDataManager.playerData;
            PlayerData enemyPlayerData = myPlayerData.enemyPlayerData;

            Dictionary<string, object> param = new Dictionary<string, object>();

            param.Add("uid", myPlayerData.userId);
            param.Add("matching_uid", enemyPlayerData.userId);
            param.Add("destruction_rate", enemyPlayerData.bgData.destroyedRate);
            // The battle start time is read from the attack controller, not from the player data.
            param.Add("startTime", Main.instance.attackController.battleStartTime);

            // -1 means the battle is not a revenge battle, so battle_id is sent only for a real
            // revenge id. event_id is likewise omitted when no event id is passed.
            if (revengeBattleId != -1)
                param.Add("battle_id", revengeBattleId);
            if (eventId != null)
                param.Add("event_id", eventId);

            //파괴한 건물들 정보
            Dictionary<string, object> destructionBgData = new Dictionary<string, object>();

            // Counts destroyed enemy buildings per building product id in the same way as the
            // troop counts. Two destroyed buildings of product 12 give {"12": 2}.
            foreach (BgObject bgObject in enemyPlayerData.bgData.GetDestroyedBgObjects())
            {
                if (destructionBgData.ContainsKey(bgObject.bgProductTable.id.ToString()))
                {
                    int bgObjectCount = destructionBgData.GetInt(bgObject.bgProductTable.id.ToString());
                    bgObjectCount++;
                    destructionBgData[bgObject.bgProductTable.id.ToString()] = bgObjectCount;
                }
                else
                    destructionBgData.Add(bgObject.bgProductTable.id.ToString(), 1);
            }
            param.Add("destructionBgData", destructionBgData);

            //파괴되지 않은 건물들 정보 (체력 70퍼 이상 건물의 건물 호수와 케릭터 호수를 리스트에 넣음)
            param.Add("damagedBgData", enemyPlayerData.bgData.GetDamagedBgObject());

            //죽인 영웅 수 추가
            param.Add("killedHero", enemyPlayerData.heroData.deadHeroObjectCount);

            //발동한 함정 수 추가
            List<string> triggeredTraps = new List<string>();
            // Only traps whose CompBgTrap reports isTrapTriggered have their ids listed.
            // Untriggered traps are left out rather than sent as false.
            List<BgObject> traps = enemyPlayerData.bgData.GetBgObjectsByType<BgTrap>();

            foreach (BgTrap trap in traps)
            {
                CompBgTrap compBgTrap = trap.compBgTrap;
                if (compBgTrap.isTrapTriggered)
                {
                    triggeredTraps.Add(trap.id);
                }
            }

            param.Add("triggeredTraps", triggeredTraps);

            // These totals are used three times below: for the review check, and for crediting
            // gold and nectar to the local player.
            int totalPlunderedGold = enemyPlayerData.bgData.totalPlunderedGold;
            int totalPlunderedNectar = enemyPlayerData.bgData.totalPlunderedNectar;

            // The comparison runs before == true, so the condition is simply whether gold plus
            // nectar plunder reaches the configured threshold. With 3000 gold and 2000 nectar
            // against a threshold of 4000, the sum 5000 sets the SHOW_REVIEW preference.
            if ((totalPlunderedGold + totalPlunderedNectar) >= ConfigDataTable.instance.reviewConditionPlunder == true)
            {
                // The preference is saved immediately so the flag persists even if the app closes
                // before Unity's own save.
                PlayerPrefs.SetInt("SHOW_REVIEW", 1);
                PlayerPrefs.Save();
            }

            // Maps building id to the amount plundered from that building. Buildings with zero
            // plunder are skipped in every loop except the town hall. Dictionary.Add throws on a
            // repeated key, so building ids must be unique across all these cached lists.
            Dictionary<string, object> resource = new Dictionary<string, object>();

            foreach (BgGoldStorage bgGoldStorage in enemyPlayerData.bgData.cachedBgGoldStorages)
            {
                int currentPlunderedGold = bgGoldStorage.currentPlunderedGold;
                if (currentPlunderedGold == 0)
                    continue;
                // Plunder from storages, mines, farms and springs is keyed the same way. The
                // amount's resource type is not sent, so the server has to know it from the
                // building id.
                resource.Add(bgGoldStorage.id, currentPlunderedGold);
            }

            foreach (BgNectarStorage nectarStorage in enemyPlayerData.bgData.cachedBgNectarStorages)
            {
                int currentPlunderedNectar = nectarStorage.currentPlunderedNectar;
                if (currentPlunderedNectar == 0)
                    continue;
                resource.Add(nectarStorage.id, currentPlunderedNectar);
            }

            foreach (BgAetherStorage aetherStorage in enemyPlayerData.bgData.cachedBgAetherStorages)
            {
                int currentPlunderedAether = aetherStorage.currentPlunderedAether;
                if (currentPlunderedAether == 0)
                    continue;
                resource.Add(aetherStorage.id, currentPlunderedAether);
            }
            foreach (BgGoldMine goldMine in enemyPlayerData.bgData.cachedBgGoldMines)
            {
                int currentPlunderedGold = goldMine.currentPlunderedGold;
                if (currentPlunderedGold == 0)
                    continue;
                resource.Add(goldMine.id, currentPlunderedGold);
            }
            foreach (BgFarm farm in enemyPlayerData.bgData.cachedBgFarms)
            {
                int currentPlunderedNectar = farm.currentPlunderedNectar;
                if (currentPlunderedNectar == 0)
                    continue;
                resource.Add(farm.id, currentPlunderedNectar);
            }
            foreach (BgAetherSpring aetherSpring in enemyPlayerData.bgData.cachedBgAetherSprings)
            {
                int currentPlunderedAether = aetherSpring.currentPlunderedAether;
                if (currentPlunderedAether == 0)
                    continue;
                resource.Add(aetherSpring.id, currentPlunderedAether);
            }
            BgTownHall townhall = enemyPlayerData.bgData.cachedBgTownHall;
            // 마을회관은 듀얼리소스 이기 때문에 많이 털린 값으로 서버계산시킴
            int plunderedResource = Mathf.Max(townhall.currentPlunderedGold, townhall.currentPlunderedNectar);
            resource.Add(townhall.id, plunderedResource);
            param.Add("resource", resource);
            // The three plunderable ratios from the enemy's building data accompany the
            // per-building amounts.
            param.Add("resourcePlunderableRatio", enemyPlayerData.bgData.resourcePlunderableRatio);
            param.Add("storagePlunderableRatio", enemyPlayerData.bgData.storagePlunderableRatio);
            param.Add("townhallPlunderableRatio", enemyPlayerData.bgData.townhallPlunderableRatio);

            // StoreGold and StoreNectar report a second value through an out parameter, and that
            // value is discarded here. Aether plunder is sent to the server but not credited to
            // the local player in this method.
            int dummy = 0;
            Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(totalPlunderedGold, out dummy);

            Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(totalPlunderedNectar, out dummy);

            BgObject townHall = enemyPlayerData.bgData.cachedBgTownHall;
            IBgPlunderable obj = townHall as IBgPlunderable;

            // socialData is sent only when the enemy town hall implements IBgPlunderable. Its
            // destroyed ratio chooses the plunder list taken from the enemy's social data.
            if (obj != null)
            {
                Dictionary<string, object> socialData = enemyPlayerData.socialData.GetPlunderList(obj.destroyedRatio);
                param.Add("socialData", socialData);
            }

            //배치한 전사 타입 이름과 레벨
            Dictionary<string, object> deployedTroops = new Dictionary<string, object>();

            TroopData troopData = myPlayerData.troopData;

            bool istrojanhorseDeployed = false;

            foreach (TroopObject troopObject in troopData.deployedTroopObjects)
            {
                if (troopObject.isExternal) continue;
                if (troopObject.troopType == TroopType.DONATION) continue;
                if (troopObject.isDonationTroop) continue;
                if (troopObject.troopProductTable == null) continue;

                if (deployedTroops.ContainsKey(troopObject.troopProductTable.id.ToString()))
                {
                    int troopCount = deployedTroops.GetInt(troopObject.troopProductTable.id.ToString());
                    troopCount++;
                    deployedTroops[troopObject.troopProductTable.id.ToString()] = troopCount;
                }
                else
                    deployedTroops.Add(troopObject.troopProductTable.id.ToString(), 1);

                if (troopObject.troopType == TroopType.TROJANHORSE)
                    istrojanhorseDeployed = true;
            }

            param.Add("deployedTroop", deployedTroops);
            param.Add("isTrojanHorseDeployed", istrojanhorseDeployed);

            //기여도 스코어 계산위해 배치했던 영웅 아이디
            List<string> deployedHero = new List<string>();

            HeroData heroData = myPlayerData.heroData;
            // Each deployed hero is listed by id. Only heroes that are HeroObject instances also
            // get sleepStartTime set to the current server timestamp at this point.
            foreach (BaseHeroObject hero in heroData.deployedHeroObjects)
            {
                if (hero is HeroObject)
                    (hero as HeroObject).sleepStartTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

                deployedHero.Add(hero.id);
            }
            param.Add("deployedHero", deployedHero);

            //전투 중 죽은 전사들
            Dictionary<string, object> deadTroops = new Dictionary<string, object>();

            // Dead troops come from the attack controller's own list, not from the player's troop
            // data, and are counted per product id.
            foreach (TroopObject deadTroopObject in Main.instance.attackController.deadTroopObjects)
            {
                // Unlike the deployed count, this loop does not skip troops marked isDonationTroop.
                if (deadTroopObject.isExternal) continue;
                if (deadTroopObject.troopType == TroopType.DONATION) continue;
                if (deadTroopObject.troopProductTable == null) continue;

                string troopProductId = deadTroopObject.troopProductTable.id.ToString();

                if (deadTroops.ContainsKey(troopProductId))
                {
                    int troopCount = deadTroops.GetInt(troopProductId);
                    troopCount++;
                    deadTroops[troopProductId] = troopCount;
                }
                else
                    deadTroops.Add(troopProductId, 1);
            }
            param.Add("deadTroop", deadTroops);

            //전투 중 생성된 무덤 목록
            List<Dictionary<string, object>> tomb = new List<Dictionary<string, object>>();
            // Only entries that are BgTomb produce a record. Each record holds isTombOwnerHero and
            // the tomb's tile coordinate, converted from world position on the enemy's grid.
            List<BgObject> newTombsCreated = Main.instance.attackController.newTombsCreated;

            foreach (BgObject bgObj in newTombsCreated)
            {
                if (bgObj is BgTomb)
                {
                    IntVector2 tileCoord = enemyPlayerData.bgData.ConvertPosToTilePos(bgObj.position);
                    Dictionary<string, object> tombInfo = new Dictionary<string, object>();
                    tombInfo.Add("isHero", (bgObj as BgTomb).isTombOwnerHero);

                    // The tile coordinate is sent as a two-element list [x, y] under the key
                    // OptimizationKeyTable returns for "TILECOORD".
                    List<float> t = new List<float>();
                    t.Add(tileCoord.x);
                    t.Add(tileCoord.y);

                    tombInfo.Add(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD"), t);

                    tomb.Add(tombInfo);
                }
            }
            param.Add("tomb", tomb);

            //길드전 잉여 길드단원.
            if (Main.instance.attackController.isDeployedDonationTroops)
            {
                Dictionary<string, object> deployedGuildTroop = new Dictionary<string, object>();

                List<TroopObject> deployedGuildTroops = Main.instance.attackController.deployedTroopObjectsInDonation;
                foreach (TroopObject troopObject in deployedGuildTroops)
                {
                    string troopTypeName = troopObject.troopTypeName;
                    string troopLevel = troopObject.troopProductTable.level.ToString();
                    if (deployedGuildTroop.ContainsKey(troopTypeName))
                    {
                        // GetObject returns the inner dictionary stored earlier in this loop, so
                        // the cast finds it and incrementing it updates the entry in
                        // deployedGuildTroop.
                        Dictionary<string, int> dic = deployedGuildTroop.GetObject(troopTypeName) as Dictionary<string, int>;
                        if (dic.ContainsKey(troopLevel))
                        {
                            int troopCount = dic.GetInt(troopLevel) + 1;
                            dic[troopLevel] = troopCount;
                        }
                        else
                            dic.Add(troopLevel, 1);
                    }
                    else
                    {
                        Dictionary<string, int> dic = new Dictionary<string, int>();
                        dic.Add(troopLevel, 1);
                        deployedGuildTroop.Add(troopTypeName,dic);
                    }
                }

                param.Add("deployedGuildTroop", deployedGuildTroop);
                // The local player's guild hall level is sent only with the guild troop data. This
                // reads cachedGuildHall, so it needs a guild hall to be present whenever
                // isDeployedDonationTroops is set.
                param.Add("guildhallLevel", myPlayerData.bgData.cachedGuildHall.bgProductTable.level);
            }

            // The defender's guild troops are read from currentBattleController, not
            // attackController, and only those whose isAlive is false are counted.
            if (Main.instance.currentBattleController.deployedTroopObjectsInDonationForDefender.Count > 0)
            {
                // Uses the same type-name and level nesting as deployedGuildTroop, so a type whose
                // troops all survived gets no key.
                Dictionary<string, object> DEADTROOPS_IN_GUILDHALL = new Dictionary<string, object>();

                List<TroopObject> deployedGuildTroops = Main.instance.currentBattleController.deployedTroopObjectsInDonationForDefender;
                foreach (TroopObject troopObject in deployedGuildTroops)
                {
                    if (troopObject.isAlive == false)
                    {
                        string troopTypeName = troopObject.troopTypeName;
                        string troopLevel = troopObject.troopProductTable.level.ToString();
                        if (DEADTROOPS_IN_GUILDHALL.ContainsKey(troopTypeName))
                        {
                            Dictionary<string, int> dic = DEADTROOPS_IN_GUILDHALL.GetObject(troopTypeName) as Dictionary<string, int>;
                            if (dic.ContainsKey(troopLevel))
                            {
                                int troopCount = dic.GetInt(troopLevel) + 1;
                                dic[troopLevel] = troopCount;
                            }
                            else
                                dic.Add(troopLevel, 1);
                        }
                        else
                        {
                            Dictionary<string, int> dic = new Dictionary<string, int>();
                            dic.Add(troopLevel, 1);
                            DEADTROOPS_IN_GUILDHALL.Add(troopTypeName, dic);
                        }
                    }
                }

                param.Add("DEADTROOPS_IN_GUILDHALL", DEADTROOPS_IN_GUILDHALL);
            }

            // Replay Setting
            string replayData = ReplayManager.instance.serializedReplayRecordingData;
            // The replay recording is sent as a serialized string. ResponseAttackResult flushes it
            // once the reply has been handled.
            param.Add("replayData", replayData);

            // RenriVoUtility.hp is sent with every attack end request.
            param.Add("hp", RenriVoUtility.hp);

            // The progress dialog opened here is hidden at the end of ResponseAttackResult.
            // attackResultCallback comes back there as callbackObject.
            Request("/game/attackend", new JWWW.WWWCallback(ResponseAttackResult, attackResultCallback), param, showProgressDialog: true, options: null);
        }

        /// <summary>
        /// On a server error it returns early, so the caller's delegate is not called and the
        /// replay data is not flushed. Otherwise it fills an AttackResultServerParam from whichever
        /// reply keys are present, leaving the rest at their defaults.
        /// </summary>
        public void ResponseAttackResult(JWWW.WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
                return;

            AttackController.AttackResultServerParam attackResult = new AttackController.AttackResultServerParam();

            // The parsed reply is taken out before Unload, and only this reference is used
            // afterwards.
            Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            // If the reply is not a dictionary, the caller still gets an empty result object.
            if (dic != null)
            {
                //	"rewards": [ // 전투 보상 목록					
                //		{"nectar":  40}, // 나렉터, 골드, 에테르 중 하나 소유, 개수 만큼 해당 재화 획득					
                //		{"equipment": "22"}, // 장비, 장비 id 가 들어있다, 1개 획득					
                //		{"heroVoucher": "2"}, // 영웅 소환권, 소환권 id 가 들어있다, 1개 획득					
                //		{"termHero": "40"}, // 기간제 영웅 소환권, 캠페인 2관문 시즌 보상 전용, 기간제 영웅 id 가 들어있다					
                //		{"key": "8"}, // 숨겨진 지역 이벤트에서 사용하는 보상. 1이면 주사위 열쇠 획득
                //      {"emblem": "9000": -1 // 소유한 샤드가 있는 경우 그 샤드 획득 -1인 경우 중복획득으로 처리하면 됨. 1인 경우 새롭게 획득함.
                //	]

                if (dic.ContainsKey("rewards"))
                {
                    // rewards arrives as a dictionary keyed "0", "1" and "2". Only those three
                    // keys are read, in that order, so at most three rewards are kept and any
                    // further ones are ignored.
                    attackResult.rewards = new List<AttackController.AttackReward>();
                    Dictionary<string, object> rewards = dic.GetObject("rewards") as Dictionary<string, object>;
                    if (rewards.ContainsKey("0"))
                    {
                        AttackController.AttackReward reward = ParseAttackReward(rewards.GetObject("0") as Dictionary<string, object>);
                        attackResult.rewards.Add(reward);
                    }
                    if (rewards.ContainsKey("1"))
                    {
                        AttackController.AttackReward reward = ParseAttackReward(rewards.GetObject("1") as Dictionary<string, object>);
                        attackResult.rewards.Add(reward);
                    }
                    if (rewards.ContainsKey("2"))
                    {
                        AttackController.AttackReward reward = ParseAttackReward(rewards.GetObject("2") as Dictionary<string, object>);
                        attackResult.rewards.Add(reward);

                    }
                }
                //	"next_fever": false, // 다음 전투가 불타는 전장인지 기록, 이벤트 UI 띄우는 판단에 사용
                if (dic.ContainsKey("next_fever"))
                    attackResult.next_fever = dic.GetBool("next_fever");
                //	"trophy_result": 21, // 전투결과로 획득한 트로피, 상대에게서 뺏은 트로피임. 전투 결과 UI 에서 보상 항목에 포함시켜 표시하면 됨
                if (dic.ContainsKey("trophy_result"))
                    attackResult.trophyToAdd = dic.GetInt("trophy_result");
                //	"defender_th_lv": 15 // 전투 상대 마을회관 레벨
                if (dic.ContainsKey("defender_th_lv"))
                    attackResult.defenderTownhallLevel = dic.GetInt("defender_th_lv");
                //    "heroes": { // 전투에 참여한 영웅 id들, 서버에서 속한 시스템에 따른 그룹으로 나누어 보냄
                if (dic.ContainsKey("heroes"))
                {
                    #region 3.0

                    // Each key of heroes is a hero id and each value is a dictionary with an
                    // optional EXP. A hero with no EXP is recorded with 0, and an empty id is
                    // skipped.
                    Dictionary<string, int> heroExpList = new Dictionary<string, int>();
                    Dictionary<string, object> heroes = dic.GetObject("heroes") as Dictionary<string, object>;
                    if (heroes != null)
                    {
                        foreach (var pair in heroes)
                        {
                            string heroId = pair.Key;
                            int heroExp = 0;

                            Dictionary<string, object> heroInfo = pair.Value as Dictionary<string, object>;

                            if (heroInfo.ContainsKey("EXP"))
                                heroExp = heroInfo.GetInt("EXP");

                            if (string.IsNullOrEmpty(heroId) == false)
                                heroExpList.Add(heroId, heroExp);
                        }
                    }

                    attackResult.deployedHeroExpList = heroExpList;
                    #endregion
                }
                // 리소스 10분 테스트 검증용
                {
                    // The final gold, nectar and aether are copied only when the server sends
                    // them. Otherwise they stay at the defaults of AttackResultServerParam.
                    if (dic.ContainsKey("gold"))
                    {
                        attackResult.finalGold = dic.GetInt("gold");
                    }
                    if (dic.ContainsKey("nectar"))
                    {
                        attackResult.finalNectar = dic.GetInt("nectar");
                    }
                    if (dic.ContainsKey("aether"))
                    {
                        attackResult.finalAether = dic.GetInt("aether");
                    }

                }

                // The integer is cast straight to BattleController.EventType, so the server's
                // numbers must match the enum's values.
                if (dic.ContainsKey("attack_event_type"))
                    attackResult.eventType = (BattleController.EventType)dic.GetInt("attack_event_type");
            }


            // The object is cast back to the AttackController.AttackResultDelegate that
            // RequestAttackResult passed in.
            if (callbackObject != null)
                ((AttackController.AttackResultDelegate)callbackObject)(attackResult);

            ReplayManager.instance.FlushSerialziedData();
            NguiController.instance.HideProgressDialog(false);
        }

        /// <summary>
        /// Turns one reward entry into an AttackReward with at most one field set. Keys are tested
        /// as an else-if chain in this order: nectar, gold, aether, expstone, voucher, equipment,
        /// heroVoucher, key, termHero, emblem. The first key found wins, and the rest of the entry
        /// is ignored. An entry with none of these keys returns an empty reward.
        /// </summary>
        private AttackController.AttackReward ParseAttackReward(Dictionary<string, object> rewardInfo)
        {
            AttackController.AttackReward reward = new AttackController.AttackReward();

            //	"rewards": [ // 전투 보상 목록					
            //		{"nectar":  40}, // 나렉터, 골드, 에테르 중 하나 소유, 개수 만큼 해당 재화 획득					
            //		{"equipment": "22"}, // 장비, 장비 id 가 들어있다, 1개 획득					
            //		{"heroVoucher": "2"}, // 영웅 소환권, 소환권 id 가 들어있다, 1개 획득					
            //		{"termHero": "40"}, // 기간제 영웅 소환권, 캠페인 2관문 시즌 보상 전용, 기간제 영웅 id 가 들어있다					
            //		{"key": "8"}, // 숨겨진 지역 이벤트에서 사용하는 보상. 1이면 주사위 열쇠 획득
            //      {"emblem": "9000": -1 // 소유한 샤드가 있는 경우 그 샤드 획득 -1인 경우 중복획득으로 처리하면 됨. 1인 경우 새롭게 획득함.
            //	]

            //나렉터, 골드, 에테르 중 하나 소유, 개수 만큼 해당 재화 획득					
            if (rewardInfo.ContainsKey("nectar"))
            {
                // For example, {"gold": 40} skips the nectar branch and sets reward.gold to 40,
                // leaving every other field at its default.
                reward.nectar = rewardInfo.GetInt("nectar");
            }
            else if (rewardInfo.ContainsKey("gold"))
            {
                reward.gold = rewardInfo.GetInt("gold");
            }
            else if (rewardInfo.ContainsKey("aether"))
            {
                reward.aether = rewardInfo.GetInt("aether");
            }
            else if (rewardInfo.ContainsKey("expstone"))
            {
                reward.expstone = rewardInfo.GetInt("expstone");
            }

            //장비, 장비 id 가 들어있다, 1개 획득	
            else if (rewardInfo.ContainsKey("voucher"))
            {
                // The voucher and equipment ids are looked up in HeroTable, which turns them into
                // table objects. An empty id leaves the field unset.
                string equipVoucherId = rewardInfo.GetString("voucher");
                if (string.IsNullOrEmpty(equipVoucherId) == false)
                    reward.voucher = HeroTable.instance.GetHeroEquipmentVoucherTable(equipVoucherId);
            }
            else if (rewardInfo.ContainsKey("equipment"))
            {
                string equipId = rewardInfo.GetString("equipment");
                if (string.IsNullOrEmpty(equipId) == false)
                    reward.equipment = HeroTable.instance.GetEquipmentProductTable(equipId);
            }
            //영웅 소환권, 소환권 id 가 들어있다, 1개 획득					
            else if (rewardInfo.ContainsKey("heroVoucher"))
            {
                string heroVoucherId = rewardInfo.GetString("heroVoucher");
                if (string.IsNullOrEmpty(heroVoucherId) == false)
                    reward.heroVoucher = HeroTable.instance.GetHeroSummonVoucherTable(heroVoucherId);
            }

            //주사위 or 숨겨진지역, 1이면 넣은 값이 들어있다					
            else if (rewardInfo.ContainsKey("key"))
            {
                // key, termHero and emblem are stored as plain id strings with no table lookup. An
                // empty string leaves the field unset.
                string key = rewardInfo.GetString("key");
                if (string.IsNullOrEmpty(key) == false)
                    reward.keyId = key;
            }


            //기간제 영웅 소환권, 캠페인 2관문 시즌 보상 전용, 기간제 영웅 id 가 들어있다					
            else if (rewardInfo.ContainsKey("termHero"))
            {
                string termherovoucher = rewardInfo.GetString("termHero");
                if (string.IsNullOrEmpty(termherovoucher) == false)
                    reward.termheroId = termherovoucher;
            }

            // 시즌2 엠블렘 보상
            else if (rewardInfo.ContainsKey("emblem"))
            {
                string emblemId = rewardInfo.GetString("emblem");
                if (string.IsNullOrEmpty(emblemId) == false)
                    reward.emblemId = emblemId;
            }


            // The reward is returned even when a matched id was empty, in which case it carries no
            // value at all.
            return reward;
        }

    }
}
