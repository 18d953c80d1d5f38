/*
 * Keeps one player's troops in separate groups and moves them between those groups: an army map
 * per troop type, a trojan horse map, guild donation troops built from counts per type and level,
 * garrison troops per building, a deployed list used in battle, and builders and villagers. Most
 * adds, removes and deploys on the army or horse maps end in UpdateTroopObjectInfos, which
 * recomputes troopObjectCount and the housing totals and drops empty lists, so those properties
 * are only as fresh as the last such call. Serialize and Deserialize convert levels, army, horse
 * and donation state to and from string-keyed dictionaries of counts, and troop objects are
 * rebuilt from TroopTable product tables on load. ArrangeData runs after loading and, in battle
 * modes, turns stored donation and garrison counts into objects; the CreateXTroopGo methods then
 * spawn game objects, and the query methods search the deployed list by distance, type and life
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Manager;
using Player.Bg;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop.FSM;
using UnityEngine;

namespace Player.Troop
{
    /// <summary>
    /// Inherits playerData and version from BaseData. Every stat lookup here scans
    /// TroopTable.instance.troopProductTables linearly for the first table whose troop type and
    /// level match, so a missing type/level pair quietly yields null and the caller skips that
    /// troop.
    /// </summary>
    public class TroopData : BaseData
    {
        /// <summary>
        /// Raised by DeployTroopObject after each successful deploy from the army map; it carries
        /// no arguments, so listeners read the new counts from this object.
        /// </summary>
        public delegate void TroopDeployedDelegate();

        /// <summary>
        /// Signature of the callback for RequestTroopDonation; ResponseTroopDonationResult forwards
        /// the server error type and payload object to it unchanged.
        /// </summary>
        public delegate void TroopDonationRequestResultDelegate(ServerErrorType errorType, object p_object);

        public const int VILLAGER_MAX_COUNT = 7;

        /// <summary>
        /// Researched level per troop type. Deserialize updates entries from TROOP_LEVEL_LIST, and
        /// troop creation, the current-level and next-level table lookups, and the research check
        /// all pick the product table whose level equals the value stored here.
        /// </summary>
        public Dictionary<TroopType, int> troopLevels = new Dictionary<TroopType, int>();

        /// <summary>
        /// Only one pending callback is kept. A second RequestTroopDonation made before the first
        /// answer arrives replaces it, so any later response goes to the newer callback.
        /// </summary>
        private TroopDonationRequestResultDelegate _troopDonationRequestResultCallback;

        /// <summary>
        /// Id counter for builders; CreateNewBuilderObject increments it before use, so the first
        /// builder gets the id "1".
        /// </summary>
        public int createdBuilderCount;
        /// <summary>
        /// Builders live outside the army map: they are not counted in troopObjectCount or housing,
        /// and DestroyAllTroopGo empties this list.
        /// </summary>
        public List<TroopObject> builders = new List<TroopObject>();
        /// <summary>
        /// Id counter for villagers, incremented before use in CreateNewVillgerObject just like the
        /// builder counter.
        /// </summary>
        public int createdVillagersCount;
        /// <summary>
        /// Villagers created by CreateNewVillgerObject; entries are added even when no game object
        /// is spawned, so compTroopObject may be null, which TransitionVillager checks.
        /// </summary>
        public List<TroopObject> villagers = new List<TroopObject>();

        /// <summary>
        /// Undeployed army troops per type. The TroopType.DONATION list holds at most one
        /// placeholder, because AddTroopObject clears that list before adding to it, and
        /// UpdateTroopObjectInfos removes any type whose list has become empty.
        /// </summary>
        private Dictionary<TroopType, List<TroopObject>> _troopObjects =
            new Dictionary<TroopType, List<TroopObject>>();

        /// <summary>
        /// Troops loaded into the trojan horse, per type; their housing counts toward both
        /// totalTroopObjectHousingSpace and trojanHorseHousingSpace.
        /// </summary>
        private Dictionary<TroopType, List<TroopObject>> _troopObjectsInTrojanHorse =
            new Dictionary<TroopType, List<TroopObject>>();

        /// <summary>
        /// Donation troop objects by type and then level. ArrangeDonationTroopData rebuilds this
        /// map from _troopCountsByTypeInDonation, and DeployTroopObjectInDonation() empties it.
        /// </summary>
        private Dictionary<TroopType, Dictionary<int, List<TroopObject>>> _troopObjectsInDonation =
            new Dictionary<TroopType, Dictionary<int, List<TroopObject>>>();

        /// <summary>
        /// Donation counts by type and then level. SetTroopCountDataInDonation keeps only levels
        /// with a positive count. SaveSnapshot sets this field to null for the length of one
        /// Serialize call, which is why Serialize checks it for null.
        /// </summary>
        private Dictionary<TroopType, Dictionary<int, int>> _troopCountsByTypeInDonation =
            new Dictionary<TroopType, Dictionary<int, int>>();

        /// <summary>
        /// Donation housing total, set from the counts by SetTroopCountDataInDonation and
        /// recomputed from the objects by UpdateTroopObjectInfos once donation troops are out in
        /// battle.
        /// </summary>
        private int _totalTroopHousingSpaceInDonation;

        /// <summary>
        /// Per-type totals accumulated by RemoveTroopObjects and reported and cleared by
        /// SerializeActionLog.
        /// </summary>
        private Dictionary<TroopType, int> _removedTroops = new Dictionary<TroopType, int>();

        /// <summary>
        /// Garrison counts keyed by the garrison building. SetGarrison stores only the first set it
        /// receives for a building and ignores later calls for that building.
        /// </summary>
        private Dictionary<BgObject, Dictionary<TroopType, Dictionary<int, int>>> _troopCountsByTypeInGarrison
            = new Dictionary<BgObject, Dictionary<TroopType, Dictionary<int, int>>>();

        /// <summary>
        /// Garrison troop objects per building, rebuilt by ArrangeGarrisonTroopData and emptied by
        /// DestroyGarrisonTroop and DestroyAllTroopGo.
        /// </summary>
        private Dictionary<BgObject, List<TroopObject>> _troopObjectsInGarrison
            = new Dictionary<BgObject, List<TroopObject>>();

        /// <summary>
        /// Everything sent onto the field: army, horse, donation, garrison and external troops.
        /// Dead troops stay here with isAlive false until GetDeadDeployedTroopObject,
        /// RemoveFromDeployedTroops, ResetGamePlayData or DestroyAllTroopGo takes them out.
        /// </summary>
        private List<TroopObject> _deployedTroopObjects = new List<TroopObject>();

        /// <summary>
        /// Walls that troops may target, keyed by wall id; filled and read by the wall methods at
        /// the end of the class and cleared by ResetGamePlayData.
        /// </summary>
        private Dictionary<string, BgWallInfo> _attackableBgWallDic = new Dictionary<string, BgWallInfo>();
        /// <summary>
        /// JSON text of the last SaveSnapshot; LoadSnapshot does nothing while it is null or empty.
        /// </summary>
        private string _troopDataSnapshot;

        public TroopData(PlayerData playerData)
        {
            // The owning player data supplies isMine and bgData, which the army assignment,
            // garrison, deploy and research code all read.
            this.playerData = playerData;
            // Starting version, written as VER by Serialize; Deserialize overwrites it whenever
            // the input carries VER.
            version = 100;
        }

        /// <summary>
        /// Counter behind the "T" ids. Deserialize resets it to 0 and uses a pre-increment, so
        /// loaded troops are named T1, T2 and so on, and CreateNewTroopObject continues the same
        /// sequence.
        /// </summary>
        public int createdTroopObjectCount { get; set; }

        public void ShowLevels(int step)
        {
            var levels = MiniJSON.Json.Serialize(troopLevels);
        }

        /// <summary>
        /// Invoked by DeployTroopObject only when it is not null, so leaving it unset is allowed.
        /// </summary>
        public TroopDeployedDelegate troopDeployedDelegate { get; set; }

        /// <summary>
        /// Undeployed troop count. UpdateTroopObjectInfos recomputes it, and DeployTroopObject and
        /// DeployTroopObjectInTrojanHorse also decrement it directly, which is the only change it
        /// gets in HADES_MISSION where the recompute is skipped after a deploy.
        /// </summary>
        public int troopObjectCount { get; private set; }

        /// <summary>
        /// Lazily walks the army map. Adding to or removing from an army list while this
        /// enumeration is running throws, so callers that change the army copy it first, as
        /// MoveAllTrojanHorseToArmyShip does for the horse.
        /// </summary>
        public IEnumerable<TroopObject> troopObjects
        {
            get
            {
                foreach (var entry in _troopObjects)
                {
                    foreach (var e in entry.Value)
                    {
                        yield return e;
                    }
                }
            }
        }

        /// <summary>
        /// Yields each army type key once, then one entry per donation troop object and one per
        /// garrison troop object, so a type can appear many times and callers that need distinct
        /// types must deduplicate.
        /// </summary>
        public IEnumerable<TroopType> troopTypes
        {
            get
            {
                foreach (var entry in _troopObjects)
                {
                    yield return entry.Key;
                }
                foreach (var entry in troopObjectsListInDonation)
                {
                    yield return entry.troopType;
                }
                foreach (var entry in troopObjectsListInGarrison)
                {
                    yield return entry.troopType;
                }
            }
        }

        /// <summary>
        /// Returns 0 both for a type that was never added and for a type that
        /// UpdateTroopObjectInfos pruned after its list emptied.
        /// </summary>
        public int GetCountTroopObjects(TroopType type)
        {
            int count = 0;
            if (_troopObjects.Count > 0 && _troopObjects.ContainsKey(type))
            {
                count = _troopObjects[type].Count;
            }
            return count;
        }

        /// <summary>
        /// One pair per army type still in the map; since empty lists are pruned on each recompute,
        /// a count of 0 shows up only between a removal and the next UpdateTroopObjectInfos.
        /// </summary>
        public IEnumerable<KeyValuePair<TroopType, int>> undeployedTroopTypeCounts
        {
            get
            {
                foreach (var entry in _troopObjects)
                {
                    yield return new KeyValuePair<TroopType, int>(entry.Key, entry.Value.Count);
                }
            }
        }

        /// <summary>
        /// Lazily walks the horse map; MoveAllTrojanHorseToArmyShip copies it with ToList because
        /// its loop changes that map.
        /// </summary>
        public IEnumerable<TroopObject> troopObjectsInTrojanHorse
        {
            get
            {
                foreach (var entry in _troopObjectsInTrojanHorse)
                {
                    foreach (var e in entry.Value)
                    {
                        yield return e;
                    }
                }
            }
        }

        /// <summary>
        /// Horse count for one type, 0 when the type has no horse entry.
        /// </summary>
        public int GetCountTroopObjectsInTrojanHorse(TroopType type)
        {
            int count = 0;

            if (_troopObjectsInTrojanHorse.Count > 0 && _troopObjectsInTrojanHorse.ContainsKey(type))
            {
                count = _troopObjectsInTrojanHorse[type].Count;
            }
            return count;
        }

        /// <summary>
        /// Total number of troop objects across every horse list.
        /// </summary>
        public int GetCountAllTroopObjectsInTrojanHorse()
        {
            int count = 0;

            if (_troopObjectsInTrojanHorse.Count > 0)
            {
                foreach (var item in _troopObjectsInTrojanHorse)
                {
                    count += item.Value.Count;
                }
            }

            return count;
        }

        /// <summary>
        /// True as soon as any horse list is non-empty; it stops at the first such list.
        /// </summary>
        public bool isTroopObjectsInTrojanHorse
        {
            get
            {
                foreach (var entry in _troopObjectsInTrojanHorse)
                {
                    if (entry.Value.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Horse counterpart of undeployedTroopTypeCounts, used for per-type displays of what the
        /// horse carries.
        /// </summary>
        public IEnumerable<KeyValuePair<TroopType, int>> undeployedTroopTypeCountsInTrojanHorse
        {
            get
            {
                foreach (var entry in _troopObjectsInTrojanHorse)
                {
                    yield return new KeyValuePair<TroopType, int>(entry.Key, entry.Value.Count);
                }
            }
        }

        /// <summary>
        /// Housing of army plus horse troops, rebuilt by UpdateTroopObjectInfos; army troops with
        /// no product table add nothing.
        /// </summary>
        public int totalTroopObjectHousingSpace { get; private set; }

        /// <summary>
        /// Housing used inside the horse; MoveArmyShipToTrojanHorse compares the horse capacity
        /// minus this value against a troop's housing.
        /// </summary>
        public int trojanHorseHousingSpace { get; private set; }

        /// <summary>
        /// Sums the count map rather than the created objects, so it reflects donation data even
        /// before ArrangeDonationTroopData runs. Example: {A:{1:2, 3:1}, B:{2:4}} gives 2 + 1 + 4 =
        /// 7.
        /// </summary>
        public int totalTroopObjectCountInDonation
        {
            get
            {
                int count = 0;

                foreach (var outerDic in _troopCountsByTypeInDonation)
                {
                    foreach (var innerDic in outerDic.Value)
                    {
                        count += innerDic.Value;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Set from table housing times count by SetTroopCountDataInDonation, recomputed from
        /// objects in attack modes once donation troops are deployed, and reset to 0 by
        /// ResetDonationData and DeployTroopObjectInDonation().
        /// </summary>
        public int totalTroopObjectHousingSpaceInDonation
        {
            get
            {
                return _totalTroopHousingSpaceInDonation;
            }
        }

        /// <summary>
        /// Flattens type → level → list into a single sequence of donation objects.
        /// </summary>
        public IEnumerable<TroopObject> troopObjectsListInDonation
        {
            get
            {
                foreach (var typePair in _troopObjectsInDonation)
                {
                    foreach (var levelPair in typePair.Value)
                    {
                        foreach (var e in levelPair.Value)
                        {
                            yield return e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live map, so callers see ArrangeDonationTroopData replace it with a new
        /// dictionary only if they read the property again.
        /// </summary>
        public Dictionary<TroopType, Dictionary<int, List<TroopObject>>> troopObjectsInDonation
        {
            get
            {
                return _troopObjectsInDonation;
            }
        }

        /// <summary>
        /// 도네이션 서버에서 받아온 군대 데이터 (군대타입, 레벨별, 몇명)
        /// </summary>
        public Dictionary<TroopType, Dictionary<int, int>> troopCountsByTypeInDonation
        {
            // The live dictionary is returned, so callers share it with
            // SetTroopCountDataInDonation, which clears it in place before refilling.
            get
            {
                return _troopCountsByTypeInDonation;
            }
        }

        /// <summary>
        /// 제거된 부대 수를 추적하기 위한 목록 (액션로그 직렬화 시 초기화)
        /// </summary>
        public Dictionary<TroopType, int> removedTroops
        {
            get
            {
                return _removedTroops;
            }
        }

        /// <summary>
        /// Live reference to the garrison count map that SetGarrison fills.
        /// </summary>
        public Dictionary<BgObject, Dictionary<TroopType, Dictionary<int, int>>> troopCountsByTypeInGarrison
        {
            get
            {
                return _troopCountsByTypeInGarrison;
            }
        }

        /// <summary>
        /// Live reference to the garrison object map; ArrangeGarrisonTroopData clears it in place.
        /// </summary>
        public Dictionary<BgObject, List<TroopObject>> troopObjectsInGarrison
        {
            get
            {
                return _troopObjectsInGarrison;
            }
        }

        /// <summary>
        /// Flattens the per-building garrison lists into one sequence in dictionary order.
        /// </summary>
        public IEnumerable<TroopObject> troopObjectsListInGarrison
        {
            get
            {
                foreach (var bgTroopListPair in _troopObjectsInGarrison)
                {
                    foreach (var e in bgTroopListPair.Value)
                    {
                        yield return e;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the same result as GetCountTroopObjects and GetDeployableTroopObjectCount: the
        /// army list size for the type, or 0 when the type is absent.
        /// </summary>
        public int GetTroopTypeCount(TroopType troopType)
        {
            List<TroopObject> troopObjectList;
            if (_troopObjects.TryGetValue(troopType, out troopObjectList))
            {
                return troopObjectList.Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Scans undeployed army types, skipping DONATION and empty lists, and uses the first troop
        /// of each type as representative. A type whose table has trainAether &gt; 0 competes for
        /// aether, any other for nectar, and the lowest hadesMissionReviveCost in each group wins.
        /// Example: A (aether, 30), B (aether, 20), C (nectar, 0) gives aether 20 and nectar 0,
        /// which the final clamp raises to 1.
        /// </summary>
        public void GetSmallestResourceTroopValue(out int nectar, out int aether)
        {
            // Defaults of 1 are returned when no troop of that group exists.
            nectar = 1; 
            aether = 1;

            // These counters only mark whether the group has seen its first candidate; the first
            // candidate's cost replaces the default outright, even when it is larger than 1.
            int aetherCount = 0;
            int nectarCount = 0;

            foreach(var entry in _troopObjects)
            {
                if(entry.Value.Count > 0)
                {
                    if(entry.Key == TroopType.DONATION)
                        continue;

                    if(entry.Value[0].troopProductTable.trainAether > 0)
                    {
                        if(aetherCount == 0)
                        {
                            aether = entry.Value[0].troopProductTable.hadesMissionReviveCost;
                            aetherCount ++;
                        }
                        else if(entry.Value[0].troopProductTable.hadesMissionReviveCost < aether)
                        {
                            aether = entry.Value[0].troopProductTable.hadesMissionReviveCost;
                        }
                    }
                    else
                    {
                        if(nectarCount == 0)
                        {
                            nectar = entry.Value[0].troopProductTable.hadesMissionReviveCost;
                            nectarCount++;
                        }
                        else if(entry.Value[0].troopProductTable.hadesMissionReviveCost < nectar)
                        {
                            nectar = entry.Value[0].troopProductTable.hadesMissionReviveCost;
                        }
                    }
                }                
            }

            // Clamps both results to at least 1, so a table cost of 0 or less never comes back.
            nectar = Mathf.Max(1, nectar);
            aether = Mathf.Max(1, aether);
        }

        /// <summary>
        /// Rebuilds troopObjectCount, the housing totals and each cached army's
        /// totalTroopHousingSpace from zero, then prunes empty type lists. Because it resets and
        /// re-adds rather than adjusting, repeated calls give the same result. Example: army type A
        /// holds two troops of housing 5 and the horse holds one of housing 10, so the total is 20,
        /// the horse space 10 and the count 3.
        /// </summary>
        private void UpdateTroopObjectInfos()
        {
            troopObjectCount = 0;
            totalTroopObjectHousingSpace = 0;
            trojanHorseHousingSpace = 0;

            var myBattles = playerData.bgData.cachedBgArmies;

            // Zeroing every cached army first is needed, otherwise each recompute would add the
            // same troops onto the previous totals.
            for (int i = 0; i < myBattles.Count; i++)
            {
                myBattles[i].totalTroopHousingSpace = 0;
            }

            foreach (var troopObjectTypePair in _troopObjects)
            {
                for (int i = 0; i < troopObjectTypePair.Value.Count; i++)
                {
                    var tobj = troopObjectTypePair.Value[i];
                    // Null entries are skipped so they add to neither count nor housing.
                    if (tobj == null)
                    {
                        continue;
                    }

                    if (tobj.troopProductTable != null)
                    {
                        totalTroopObjectHousingSpace += tobj.troopProductTable.housingSpace;

                        // Each army troop adds its housing to the army it was assigned by
                        // RefreshMyArmyShip; troops without an army count only toward the overall
                        // total.
                        if (tobj.myBgArmy != null)
                        {
                            tobj.myBgArmy.totalTroopHousingSpace += tobj.troopProductTable.housingSpace;
                        }
                    }

                    // In ATTACK_MISSION, DEFENSE and DEFENSE_MISSION the opponent's DONATION
                    // placeholder is not counted, so isAllTroopObjectsDeployed can become true on
                    // the opponent's side while that placeholder still sits in the army map. The
                    // player's own data and all other modes count every non-null army troop.
                    switch (Main.instance.gameMode)
                    {
                        case Main.GameModeType.ATTACK_MISSION:                      
                        case Main.GameModeType.DEFENSE:
                        case Main.GameModeType.DEFENSE_MISSION:
                            if (playerData.isMine)
                            {
                                troopObjectCount++;
                            }
                            else
                            {
                                if (tobj.troopType != TroopType.DONATION)
                                {
                                    troopObjectCount++;
                                }
                            }
                            break;
                        default:
                            troopObjectCount++;
                            break;
                    }
                }
            }

            // Horse troops count toward the total and the horse space but not toward any army's
            // total; this loop reads troopProductTable without the null check used above.
            foreach (var troopObjectTypePair in _troopObjectsInTrojanHorse)
            {
                for (int i = 0; i < troopObjectTypePair.Value.Count; i++)
                {
                    TroopObject tobj = troopObjectTypePair.Value[i];
                    totalTroopObjectHousingSpace += tobj.troopProductTable.housingSpace;
                    trojanHorseHousingSpace += tobj.troopProductTable.housingSpace;
                    troopObjectCount++;
                }
            }

            // The donation housing total is recomputed from objects only in ATTACK, GUILD_ATTACK,
            // TRAINING and HADES_MISSION, with a battle controller present that reports donation
            // troops deployed; otherwise the value from SetTroopCountDataInDonation stands.
            if (Main.instance.gameMode == Main.GameModeType.ATTACK || 
                Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
                Main.instance.gameMode == Main.GameModeType.TRAINING ||
                Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
            {
                if (Main.instance.currentBattleController != null)      //  공성전
                {
                    if (Main.instance.currentBattleController.isDeployedDonationTroops)
                    {
                        _totalTroopHousingSpaceInDonation = 0;

                        foreach (var troopObjectTypePair in _troopObjectsInDonation)
                        {
                            foreach (var troopObjs in troopObjectTypePair.Value)
                            {
                                for (int i = 0; i < troopObjs.Value.Count; i++)
                                {
                                    TroopObject tobj = troopObjs.Value[i];
                                    _totalTroopHousingSpaceInDonation += tobj.troopProductTable.housingSpace;
                                }
                            }
                        }
                    }
                }
            }

            // Walks backward by index with ElementAt because removing a key inside a foreach over
            // the Dictionary throws; after this, lookups for an emptied type find no entry.
            for (int i = _troopObjects.Count - 1; i >= 0; i--)
            {
                if (_troopObjects.ElementAt(i).Value.Count == 0)
                {
                    _troopObjects.Remove(_troopObjects.ElementAt(i).Key);
                }
            }

            for (int i = _troopObjectsInTrojanHorse.Count - 1; i >= 0; i--)
            {
                if (_troopObjectsInTrojanHorse.ElementAt(i).Value.Count == 0)
                {
                    _troopObjectsInTrojanHorse.Remove(_troopObjectsInTrojanHorse.ElementAt(i).Key);
                }
            }
        }

        /// <summary>
        /// Appends to the type's list, creating it on first use, then assigns an army and
        /// recomputes. The return value is always true, which lets the move methods write their
        /// success branch around it.
        /// </summary>
        private bool AddTroopObject(TroopObject troopObject)
        {
            List<TroopObject> troopObjectList;

            if (_troopObjects.TryGetValue(troopObject.troopType, out troopObjectList))
            {
                // Clearing first keeps the DONATION list to one object, so repeated
                // ArrangeDonationTroopData calls replace the placeholder instead of stacking
                // copies.
                if (troopObject.troopType == TroopType.DONATION)
                {
                    troopObjectList.Clear();
                }

                troopObjectList.Add(troopObject);
            }
            else
            {
                troopObjectList = new List<TroopObject>();
                troopObjectList.Add(troopObject);
                _troopObjects.Add(troopObject.troopType, troopObjectList);
            }
            // Runs after the troop is already in the list, so the recompute inside
            // RefreshMyArmyShip includes it.
            RefreshMyArmyShip(troopObject);

            return true;
        }

        /// <summary>
        /// Assigns the troop to whichever army currently reports the lowest housing, judged on
        /// totals from the previous recompute, and then recomputes so that army's total includes
        /// this troop. Spreading troops this way fills the armies evenly: with armies at 10 and 15,
        /// the troop joins the first, which becomes 10 plus its housing.
        /// </summary>
        public void RefreshMyArmyShip(TroopObject troopObject)
        {
            troopObject.myBgArmy = playerData.bgData.GetBgArmyShipsWithLowestHousingSpace();
            UpdateTroopObjectInfos();
        }

        /// <summary>
        /// Removes the troop from its army type list if the type is present and recomputes; a troop
        /// not found in its list changes nothing except the recompute.
        /// </summary>
        private void RemoveTroopObject(TroopObject troopObject)
        {
            List<TroopObject> troopObjectList;
            if (_troopObjects.TryGetValue(troopObject.troopType, out troopObjectList))
            {
                troopObjectList.Remove(troopObject);
                UpdateTroopObjectInfos();
            }
        }

        /// <summary>
        /// Horse counterpart of RemoveTroopObject; DeleteTroopById uses it.
        /// </summary>
        private void RemoveTroopObjectFromTrojanhorse(TroopObject troopObject)
        {
            List<TroopObject> troopObjectList;
            if (_troopObjectsInTrojanHorse.TryGetValue(troopObject.troopType, out troopObjectList))
            {
                troopObjectList.Remove(troopObject);
                UpdateTroopObjectInfos();
            }
        }

        /// <summary>
        /// Moves the first army troop of a type into the horse when the horse is repaired, rebuilt
        /// and not being upgraded, and the troop's housing fits in the remaining capacity. Each
        /// refusal posts a five-second system message. Returns true only after the troop is in the
        /// horse and out of the army.
        /// </summary>
        public bool MoveArmyShipToTrojanHorse(TroopType troopType)
        {
            List<TroopObject> troopObjectList;
            if (_troopObjects.TryGetValue(troopType, out troopObjectList))
            {
                if (troopObjectList.Count > 0)
                {
                    TroopObject tobj = troopObjectList[0];
                    var trojan = playerData.bgData.cachedTrojanHorse;

                    if (trojan.isRepaired)
                    {
                        if (!trojan.isBeingUpgraded && trojan.isRebuilt)
                        {
                            // A troop larger than the whole horse capacity is rejected with its
                            // name in the message; the free-space check below would refuse it too
                            // but with the generic full message.
                            if (tobj.troopProductTable.housingSpace > trojan.troopCapacity)
                            {
                                var cannotAddMessage = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_TrojanHorseCannotTroop),
                                                                     tobj.troopProductTable.name);
                                NguiController.instance.SystemMessage(cannotAddMessage, 5.0f);
                                return false;
                            }

                            // Free-space check. Example: capacity 20 with 15 used leaves 5, so a
                            // troop of housing 5 fits and one of housing 6 gets the full-horse
                            // message; that branch returns false through the final return.
                            if (trojan.troopCapacity - trojanHorseHousingSpace >= tobj.troopProductTable.housingSpace)
                            {
                                // Adding to the horse happens before removal from the army so the
                                // troop is never missing from both maps;
                                // AddTroopObjectInTrojanHorse also repoints myBgArmy to the horse.
                                if (AddTroopObjectInTrojanHorse(tobj))
                                {
                                    if (tobj.compTroopObject != null)
                                    {
                                        tobj.compTroopObject.Stop();
                                        // Because myBgArmy now points at the horse, the troop is
                                        // placed on the ground at the horse's center.
                                        tobj.transformTroop.position =
                                            Main.instance.quarterMapSubController.GetGroundPosition(
                                                tobj.myBgArmy.compBgObject.centerPoint);

                                        // The transition is attempted only when the state machine
                                        // has a FOLLOW_ARMYSHIP state, since PerformTransition
                                        // would have no matching path otherwise.
                                        if (tobj.compTroopObject.fsm.GetState(TroopStateType.FOLLOW_ARMYSHIP) != null)
                                        {
                                            tobj.compTroopObject.fsm.PerformTransition(
                                                TroopTransitionType.REACHED_ARMYSHIP, true);
                                        }
                                    }

                                    // Removal from the army triggers another recompute, so
                                    // trojanHorseHousingSpace and troopObjectCount are current
                                    // when this returns true.
                                    RemoveTroopObject(tobj);
                                    return true;
                                }
                            }
                            else
                            {
                                NguiController.instance.SystemMessage(
                                    LocalizationSystem.LocalizationTable.instance.GetString(
                                        LocalizationSystem.LocalizationType.SystemMessage_FullTrojanhorse), 5.0f);
                            }
                        }
                        else
                        {
                            NguiController.instance.SystemMessage(
                                LocalizationSystem.LocalizationTable.instance.GetString(
                                    LocalizationSystem.LocalizationType.SystemMessage_NeedTrojanHorse), 5.0f);
                            return false;
                        }
                    }
                    else
                    {
                        NguiController.instance.SystemMessage(
                        LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedTrojanHorseRepair), 5.0f);
                        return false;
                    }
                }
            }
            // Reached when the type has no army list, the list is empty, or the horse was full.
            return false;
        }

        /// <summary>
        /// Moves the first horse troop of a type back into an army. AddTroopObject picks the army,
        /// and the troop is then placed at that army's center before it leaves the horse.
        /// </summary>
        public bool MoveTrojanHorseToArmyShip(TroopType troopType)
        {
            List<TroopObject> troopObjectList;
            if (_troopObjectsInTrojanHorse.TryGetValue(troopType, out troopObjectList))
            {
                if (troopObjectList.Count > 0)
                {
                    TroopObject tobj = troopObjectList[0];
                    // AddTroopObject always returns true, so this branch runs whenever a horse
                    // troop of the type exists; compTroopObject must exist here, unlike in
                    // MoveArmyShipToTrojanHorse.
                    if (AddTroopObject(tobj))
                    {
                        //  군대로 이동 성공
                        tobj.compTroopObject.Stop();
                        tobj.transformTroop.position =
                            Main.instance.quarterMapSubController.GetGroundPosition(
                                tobj.myBgArmy.compBgObject.centerPoint);
                        // Removal comes last so the troop is in the army before it leaves the
                        // horse map and the final recompute sees the new layout.
                        RemoveTroopObjectInTrojanHorse(tobj);

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves every horse troop back into the armies one by one, each through the same steps as
        /// MoveTrojanHorseToArmyShip.
        /// </summary>
        public void MoveAllTrojanHorseToArmyShip()
        {
            // ToList takes a copy because the loop body changes the horse lists and the recompute
            // prunes emptied types, which would break a live enumeration.
            var trojanHorseList = troopObjectsInTrojanHorse.ToList();

            for (int i = 0; i < trojanHorseList.Count; i++)
            {
                TroopObject tobj = trojanHorseList[i];
                if (AddTroopObject(tobj))
                {
                    //  군대로 이동 성공
                    tobj.compTroopObject.Stop();
                    tobj.transformTroop.position = Main.instance.quarterMapSubController.GetGroundPosition(tobj.myBgArmy.compBgObject.centerPoint);
                    RemoveTroopObjectInTrojanHorse(tobj);
                }
            }
        }

        /// <summary>
        /// Appends to the horse list for the type, creating it on first use, points the troop at
        /// the horse when one is cached, and recomputes. It does not check capacity;
        /// MoveArmyShipToTrojanHorse does that before calling.
        /// </summary>
        bool AddTroopObjectInTrojanHorse(TroopObject troopObject)
        {
            List<TroopObject> troopObjectList;

            if (_troopObjectsInTrojanHorse.TryGetValue(troopObject.troopType, out troopObjectList))
            {
                troopObjectList.Add(troopObject);
            }
            else
            {
                troopObjectList = new List<TroopObject>();
                troopObjectList.Add(troopObject);
                _troopObjectsInTrojanHorse.Add(troopObject.troopType, troopObjectList);
            }

            // With no cached horse, the troop keeps its previous myBgArmy.
            var trojan = playerData.bgData.cachedTrojanHorse;

            if (trojan != null)
            {
                troopObject.myBgArmy = trojan;
            }

            UpdateTroopObjectInfos();
            return true;
        }

        /// <summary>
        /// Used by the moves back to the army; same behavior as RemoveTroopObjectFromTrojanhorse.
        /// </summary>
        private void RemoveTroopObjectInTrojanHorse(TroopObject troopObject)
        {
            List<TroopObject> troopObjectList;
            if (_troopObjectsInTrojanHorse.TryGetValue(troopObject.troopType, out troopObjectList))
            {
                troopObjectList.Remove(troopObject);
                UpdateTroopObjectInfos();
            }
        }

        /// <summary>
        /// Sends one {count, kind, lv} entry per type to the server under donated_troops, then
        /// waits for the result in ResponseTroopDonationResult. Example: three troops of type A at
        /// level 4 become {count: 3, kind: "A", lv: 4}.
        /// </summary>
        public void RequestTroopDonation(Dictionary<TroopType, List<TroopObject>> dicTroopObjectsToDonate, TroopDonationRequestResultDelegate callback)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

            foreach (var item in dicTroopObjectsToDonate)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("count", item.Value.Count);
                dic.Add("kind", item.Key.ToString());
                // The level is read through the first troop's own TroopData, so each list must be
                // non-empty and its type must have an entry in troopLevels, or this line throws.
                dic.Add("lv", item.Value[0].troopData.troopLevels[item.Key]);

                list.Add(dic);
            }

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("donated_troops", list);

            // In BUILD mode the current troop and building state of the local player is logged to
            // the server before the donation request is sent.
            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                NetworkManager.instance.RequestActionLogTroopState(Main.instance.myPlayerDataManager.playerData.troopData, Main.instance.myPlayerDataManager.playerData.bgData);
            }

            // The callback is stored before the request goes out, so a response that comes back
            // before the method returns still finds it.
            _troopDonationRequestResultCallback = callback;
            NetworkManager.instance.RequestDonationTroop(data, ResponseTroopDonationResult);
        }

        /// <summary>
        /// Forwards the result unchanged to the callback stored by RequestTroopDonation.
        /// </summary>
        private void ResponseTroopDonationResult(ServerErrorType errorType, object p_object)
        {
            _troopDonationRequestResultCallback(errorType, p_object);
        }

        /// <summary>
        /// Replaces the donation counts with data shaped {typeName: {levelText: count}} and sets
        /// the housing total from the product tables. Example: {"A": {"2": 4, "3": 0}} with level 2
        /// housing 3 stores A → {2: 4} and a total of 12. In battle and replay modes the objects
        /// are rebuilt at once through ArrangeDonationTroopData.
        /// </summary>
        public void SetTroopCountDataInDonation(Dictionary<string, object> data)
        {
            _troopCountsByTypeInDonation.Clear();

            int addTroopHousingSpace = 0;

            foreach (var topType in data)
            {
                TroopType troopType;
                // Type names are matched case-sensitively here, unlike Deserialize, which ignores
                // case; names that do not parse skip the whole type.
                try
                {
                    troopType = (TroopType)Enum.Parse(typeof(TroopType), topType.Key);
                }
                catch (ArgumentException)
                {
                    continue;
                }

                // Each value must be a Dictionary<string, object>; otherwise the cast gives null
                // and the inner foreach throws.
                var topTypeData = topType.Value as Dictionary<string, object>;
                var dicLevelToCount = new Dictionary<int, int>();

                foreach (var deployedTroopInfo in topTypeData)
                {
                    var troopLevel = Convert.ToInt32(deployedTroopInfo.Key);
                    var troopCount = Convert.ToInt32(deployedTroopInfo.Value);
                    // Levels with zero or negative count are dropped, so they never produce
                    // objects, but the type still gets an entry, possibly an empty one.
                    if (troopCount > 0)
                    {
                        TroopProductTable tpt = null;
                        foreach (var troopProductTablePair in TroopTable.instance.troopProductTables)
                        {
                            var productTable = troopProductTablePair.Value;
                            if (productTable.troopResourceTable.troopType == troopType && productTable.level == troopLevel)
                            {
                                tpt = productTable;
                                break;
                            }
                        }
                        // A level missing from the tables adds nothing to the housing total, yet
                        // its count is still stored below and counted by
                        // totalTroopObjectCountInDonation.
                        if (tpt != null)
                        {
                            addTroopHousingSpace += tpt.housingSpace * troopCount;
                        }

                        dicLevelToCount.Add(troopLevel, troopCount);
                    }
                }

                _troopCountsByTypeInDonation.Add(troopType, dicLevelToCount);
            }

            _totalTroopHousingSpaceInDonation = addTroopHousingSpace;

            // HADES_MISSION is in this list but not in ArrangeData's, so in that mode donation
            // objects come only from this call.
            if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
                 Main.instance.gameMode == Main.GameModeType.TRAINING ||
                 Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
                 Main.instance.gameMode == Main.GameModeType.REPLAY ||
                 Main.instance.gameMode == Main.GameModeType.DEFENSE ||
                 Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION ||
                 Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION ||
                 Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
            {
                ArrangeDonationTroopData();
            }
        }

        /// <summary>
        /// Clears both donation maps and the housing total without destroying any donation game
        /// objects.
        /// </summary>
        public void ResetDonationData()
        {
            _troopCountsByTypeInDonation.Clear();
            _troopObjectsInDonation.Clear();
            _totalTroopHousingSpaceInDonation = 0;

        }

        public List<TroopObject> deployedTroopObjects
        {
            get
            {
                return _deployedTroopObjects;
            }
        }

        /// <summary>
        /// Set from outside this class as troops die; ResetGamePlayData puts it back to 0.
        /// </summary>
        public int deadTroopObjectCount { get; set; }

        public int deployedTroopObjectCount
        {
            get
            {
                return _deployedTroopObjects.Count;
            }
        }

        /// <summary>
        /// True once troopObjectCount reaches 0; see the note on the counting rule for the
        /// opponent's DONATION placeholder.
        /// </summary>
        public bool isAllTroopObjectsDeployed
        {
            get
            {
                return troopObjectCount == 0;
            }
        }

        /// <summary>
        /// Compares the deployed list size to the externally kept death count, so external and
        /// donation troops in the list count too.
        /// </summary>
        public bool isAllDeployedTroopObjectsDead
        {
            get
            {
                return deployedTroopObjectCount == deadTroopObjectCount;
            }
        }

        /// <summary>
        /// Set by DeployTroopObject when a TROJANHORSE troop goes out; the category search returns
        /// it directly for that type.
        /// </summary>
        public TroopObject cachedTrojanHorseObject { get; set; }

        /// <summary>
        /// Takes the first troop of the type out of the army and, unless it is the DONATION
        /// placeholder, marks it alive and adds it to the deployed list. Returns null when the type
        /// has no troops left.
        /// </summary>
        public TroopObject DeployTroopObject(TroopType troopType)
        {
            List<TroopObject> troopObjectList;
            if (_troopObjects.TryGetValue(troopType, out troopObjectList) && troopObjectList.Count > 0)
            {
                TroopObject troopObject = troopObjectList[0];
                troopObjectList.RemoveAt(0);
                // The direct decrement keeps the count right in HADES_MISSION, where the recompute
                // below is skipped; elsewhere the recompute overwrites it with the same value.
                --troopObjectCount;

                if (troopObject.troopType != TroopType.DONATION)    //  DONATION 타입은 전부 도네용이라 출격용 리스트에 추가하지 않는다.
                {
                    troopObject.isAlive = true;     //  출격한 부대는 살아있음.
                    _deployedTroopObjects.Add(troopObject);

                    if (troopObject.troopType == TroopType.TROJANHORSE)
                    {
                        cachedTrojanHorseObject = troopObject;
                    }
                }
                
                // Outside HADES_MISSION the recompute also refreshes housing and prunes the
                // now-empty list.
                if (Main.instance.gameMode != Main.GameModeType.HADES_MISSION)
                {
                    UpdateTroopObjectInfos();
                }

                // The delegate fires after the counts are updated, so listeners read the new
                // values.
                if (troopDeployedDelegate != null)
                {
                    troopDeployedDelegate();
                }

                return troopObject;
            }

            return null;
        }

        /// <summary>
        /// Puts a troop back into the army list for the given type. Unlike AddTroopObject it
        /// neither assigns an army nor recomputes, so troopObjectCount and the housing totals keep
        /// their old values until the next call to UpdateTroopObjectInfos.
        /// </summary>
        public void ReviveTroopObject(TroopType troopType, TroopObject troopObject)
        {
            List<TroopObject> troopObjectList;

            if (_troopObjects.TryGetValue(troopType, out troopObjectList))
            {
                troopObjectList.Add(troopObject);
            }
            else
            {
                troopObjectList = new List<TroopObject>();
                troopObjectList.Add(troopObject);
                _troopObjects.Add(troopType, troopObjectList);
            }
        }

        /// <summary>
        /// True only while exactly one troop is in the deployed list, which includes external and
        /// donation troops.
        /// </summary>
        public bool isFirstDeployTroopObject()
        {
            if (_deployedTroopObjects.Count == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Marks a troop made outside the army as alive and external and adds it to the deployed
        /// list once; RemoveAllSummonedTroops later removes every external entry.
        /// </summary>
        public void DeployExternalTroopObject(TroopObject troopObject)
        {
            if (troopObject == null)
            {
                return;
            }

            troopObject.isAlive = true;
            troopObject.isExternal = true;
            if (!_deployedTroopObjects.Contains(troopObject))
            {
                _deployedTroopObjects.Add(troopObject);
            }
        }

        /// <summary>
        /// Deploys every horse troop: each is marked alive, added to the deployed list and
        /// returned, and troopObjectCount drops by one per troop before the horse is cleared and
        /// totals recomputed.
        /// </summary>
        public List<TroopObject> DeployTroopObjectInTrojanHorse()
        {
            List<TroopObject> list = new List<TroopObject>();
            foreach (TroopObject tobj in troopObjectsInTrojanHorse)
            {
                tobj.isAlive = true;
                _deployedTroopObjects.Add(tobj);
                list.Add(tobj);
                --troopObjectCount;
            }
            _troopObjectsInTrojanHorse.Clear();
            UpdateTroopObjectInfos();
            return list;
        }

        /// <summary>
        /// Deploys every donation object, then clears both donation maps and the housing total, so
        /// a second call returns an empty list.
        /// </summary>
        public List<TroopObject> DeployTroopObjectInDonation()
        {
            var list = new List<TroopObject>();

            foreach (TroopObject tobj in troopObjectsListInDonation)
            {
                tobj.isAlive = true;
                _deployedTroopObjects.Add(tobj);
                list.Add(tobj);
            }

            _troopObjectsInDonation.Clear();
            _troopCountsByTypeInDonation.Clear();

            _totalTroopHousingSpaceInDonation = 0;
            UpdateTroopObjectInfos();
            return list;
        }

        /// <summary>
        /// deployGroundTroops : false 도네이션 중 air 부대만 배치 (본진에 있는 부대는 배치하지 않기 위해)
        /// </summary>
        public List<TroopObject> DeployTroopObjectInDonation(bool deployGroundTroops)
        {
            // Deploys donation troops without clearing the donation maps; troops with isDeploy set
            // are skipped. When deployGroundTroops is false only troops whose table has
            // isAttackAir go out, and the rest stay for a later call with true.
            List<TroopObject> list = new List<TroopObject>();

            foreach (TroopObject tobj in troopObjectsListInDonation)
            {
                if (tobj.isDeploy)
                {
                    continue;
                }

                //  본진에 있는 부대 출격
                if (!deployGroundTroops)
                {
                    //  air 부대만 출격 시키는 경우
                    if (!tobj.troopProductTable.isAttackAir)
                    {
                        continue;
                    }
                }
                tobj.isAlive = true;
                _deployedTroopObjects.Add(tobj);
                list.Add(tobj);
            }

            return list;
        }

        /// <summary>
        /// Army troops of the type still waiting to deploy, 0 when none remain.
        /// </summary>
        public int GetDeployableTroopObjectCount(TroopType troopType)
        {
            List<TroopObject> troopObjectList;

            if (_troopObjects.TryGetValue(troopType, out troopObjectList))
            {
                return troopObjectList.Count;
            }

            return 0;
        }

        /// <summary>
        /// Takes one troop out of the deployed list; null is ignored.
        /// </summary>
        public void RemoveFromDeployedTroops(TroopObject troopObject)
        {
            if (troopObject == null)
            {
                return;
            }

            _deployedTroopObjects.Remove(troopObject);
        }

        /// <summary>
        /// Walks backward so RemoveAt does not shift entries not yet visited; only troops marked
        /// isExternal are removed.
        /// </summary>
        public void RemoveAllSummonedTroops()
        {
            for (int i = _deployedTroopObjects.Count - 1; i >= 0; --i)
            {
                if (_deployedTroopObjects[i].isExternal)
                {
                    _deployedTroopObjects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Prepares every army and horse troop for its owner and holder, then runs the research
        /// check in BUILD mode, and in the battle and replay modes listed below rebuilds donation
        /// and garrison objects from the stored counts.
        /// </summary>
        public override void ArrangeData()
        {
#region 군대의 배치 초기화
            foreach (var entry in _troopObjects)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    troopObject.ArrangeData(playerData.isMine, TroopObject.OwnedType.ArmyShip);
                }
            }
#endregion

#region 트로이목마의 배치 초기화
            foreach (var entry in _troopObjectsInTrojanHorse)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    troopObject.ArrangeData(playerData.isMine, TroopObject.OwnedType.TrojanShip);
                }
            }
#endregion

            // CheckResearchable reads the local player's buildings, so it runs in BUILD mode only.
            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                CheckResearchable();
            }

            if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
                Main.instance.gameMode == Main.GameModeType.TRAINING ||
                Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
                Main.instance.gameMode == Main.GameModeType.REPLAY ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION ||
                Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                ArrangeDonationTroopData();
                ArrangeGarrisonTroopData();
            }
        }

        /// <summary>
        /// Replaces the donation object map with fresh objects, one per counted troop whose type
        /// and level exist in the tables, all flagged as donation troops and prepared as guild
        /// donation. Old objects are dropped from the map without their game objects being
        /// destroyed here.
        /// </summary>
        public void ArrangeDonationTroopData()
        {
            _troopObjectsInDonation = new Dictionary<TroopType, Dictionary<int, List<TroopObject>>>();

            // Ids start at 0 for the local player and at 1000 for the other player, so the two
            // ranges stay apart as long as fewer than 1000 troops are created.
            var aiTroopId = playerData.isMine ? 0 : 1000;
            foreach (var topCountPair in _troopCountsByTypeInDonation)
            {
                TroopType troopType = topCountPair.Key;
                var levelCountList = topCountPair.Value;
                var levelToListTroopObjects = new Dictionary<int, List<TroopObject>>();

                foreach (var lvCountPair in levelCountList)
                {
                    var troopLevel = lvCountPair.Key;
                    var troopCount = lvCountPair.Value;
                    if (troopCount > 0)
                    {
                        TroopProductTable tpt = null;
                        foreach (var pair in TroopTable.instance.troopProductTables)
                        {
                            var productTable = pair.Value;
                            if (productTable.troopResourceTable.troopType == troopType
                                && productTable.level == troopLevel)
                            {
                                tpt = productTable;
                                break;
                            }
                        }

                        if (tpt != null)
                        {
                            List<TroopObject> troopObjectList = new List<TroopObject>();

                            for (var i = 0; i < troopCount; i++)
                            {
                                // Ids count up across all types and levels: the local player's
                                // second created troop is TD1 and the other player's first is
                                // TD1000.
                                TroopObject troopObject = TroopObject.Create("TD" + aiTroopId, tpt, this);
                                troopObject.isDonationTroop = true;
                                troopObject.ArrangeData(playerData.isMine, TroopObject.OwnedType.GuildDonation);

                                troopObjectList.Add(troopObject);

                                ++aiTroopId;
                            }

                            levelToListTroopObjects.Add(troopLevel, troopObjectList);
                        }
                    }
                }

                _troopObjectsInDonation.Add(troopType, levelToListTroopObjects);
            }

            // For the other player aiTroopId starts at 1000, so a placeholder is always added; for
            // the local player only after at least one donation troop was created. AddTroopObject
            // keeps just one placeholder in the DONATION list.
            if (aiTroopId > 0)
            {
                // The placeholder has no product table and is marked dead, so it adds no housing
                // and is left out of the deployed list by DeployTroopObject.
                TroopObject troopObject = TroopObject.Create("DONATION_DUMMY", null, this, true);
                troopObject.isAlive = false;
                AddTroopObject(troopObject);
            }
        }

        /// <summary>
        /// Resets per-battle state: each army and horse troop resets itself, deployed game objects
        /// are destroyed and the list cleared, and the death count and wall map are emptied.
        /// </summary>
        public override void ResetGamePlayData()
        {
            foreach (var entry in _troopObjects)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    troopObject.ResetGamePlayData();
                }
            }

            foreach (var entry in _troopObjectsInTrojanHorse)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    troopObject.ResetGamePlayData();
                }
            }

            // Deployed game objects are destroyed before the list is cleared, since afterwards
            // nothing here would reference them.
            foreach (TroopObject troopObject in _deployedTroopObjects)
            {
                if (troopObject.troopGo)
                {
                    GameObject.Destroy(troopObject.troopGo); /* 기존 잔존 오브젝트를 파괴하고 복구한다 */
                }
            }

            _deployedTroopObjects.Clear();
            deadTroopObjectCount = 0;
            _attackableBgWallDic.Clear();
        }

        /// <summary>
        /// Stores a building's garrison counts the first time it is seen, after folding levels
        /// above the table's max into the max level. Example: max 5 with {4: 2, 6: 3, 7: 1} becomes
        /// {4: 2, 5: 4}. The dictionary passed in is changed in place and kept by reference.
        /// </summary>
        public void SetGarrison(BgObject garrisonObject, Dictionary<TroopType, Dictionary<int, int>> troopInfo)
        {
            if (!_troopCountsByTypeInGarrison.ContainsKey(garrisonObject))
            {
                foreach (var groupPair in troopInfo)
                {
                    var troopType = groupPair.Key;

                    var levels = groupPair.Value;
                    var currentMaxLevel = TroopTable.instance.GetMaxLevel(troopType);
                    var subLevels = 0;

                    List<int> removeKeyList = new List<int>();
                    foreach (var levelCountPair in levels)
                    {
                        var levelKey = levelCountPair.Key;
                        var levelCount = levelCountPair.Value;

                        //  최대 레벨보다 높은 레벨의 부대는 제거하고 최대 레벨 수에 합산함.
                        if (levelKey > currentMaxLevel)
                        {
                            removeKeyList.Add(levelKey);
                            subLevels += levelCount;
                        }
                    }

                    // Keys are removed after the scan because removing from a Dictionary while
                    // enumerating it throws.
                    for (var i = 0; i < removeKeyList.Count; ++i)
                    {
                        levels.Remove(removeKeyList[i]);
                    }

                    // The max-level key is added even when nothing was folded, so a type can gain
                    // a zero-count entry; ArrangeGarrisonTroopData skips zero counts.
                    if (levels.ContainsKey(currentMaxLevel))
                    {
                        levels[currentMaxLevel] += subLevels;
                    }
                    else
                    {
                        levels.Add(currentMaxLevel, subLevels);
                    }
                }

                _troopCountsByTypeInGarrison.Add(garrisonObject, troopInfo);
            }
        }

        /// <summary>
        /// Rebuilds garrison objects for each stored building, one per counted troop with a
        /// matching table, prepared as Garrison and named GD plus a counter shared across
        /// buildings.
        /// </summary>
        public void ArrangeGarrisonTroopData()
        {
            // Same id ranges as the donation troops: 0 upward for the local player, 1000 upward
            // for the other player.
            var aiTroopId = playerData.isMine ? 0 : 1000;

            _troopObjectsInGarrison.Clear();

            foreach (var garrisonCountPair in _troopCountsByTypeInGarrison)
            {
                var levelToListTroopObjects = new Dictionary<TroopType, Dictionary<int, List<TroopObject>>>();
                var bgObject = garrisonCountPair.Key;
                var troopCountDic = garrisonCountPair.Value;
                List<TroopObject> TroopObjectList = new List<TroopObject>();

                foreach (var topCountPair in troopCountDic)
                {
                    TroopType troopType = topCountPair.Key;
                    var levelCountList = topCountPair.Value;

                    foreach (var lvCountPair in levelCountList)
                    {
                        var troopLevel = lvCountPair.Key;
                        var troopCount = lvCountPair.Value;
                        if (troopCount > 0)
                        {
                            TroopProductTable tpt = null;
                            foreach (var pair in TroopTable.instance.troopProductTables)
                            {
                                var productTable = pair.Value;
                                if (productTable.troopResourceTable.troopType == troopType
                                    && productTable.level == troopLevel)
                                {
                                    tpt = productTable;
                                    break;
                                }
                            }

                            if (tpt != null)
                            {
                                for (var i = 0; i < troopCount; i++)
                                {
                                    TroopObject troopObject = TroopObject.Create("GD" + aiTroopId, tpt, this);
                                    troopObject.ArrangeData(playerData.isMine, TroopObject.OwnedType.Garrison);

                                    TroopObjectList.Add(troopObject);

                                    ++aiTroopId;
                                }
                            }
                        }
                    }
                }
                // Every stored building gets a list, possibly empty, so GetGarrisonTroops returns
                // an empty list rather than null for it.
                _troopObjectsInGarrison.Add(bgObject, TroopObjectList);
            }
        }

        /// <summary>
        /// Returns the live list for a building, or null when the building has no garrison entry.
        /// </summary>
        public List<TroopObject> GetGarrisonTroops(BgObject garrisonBgObject)
        {
            if (_troopObjectsInGarrison != null && _troopObjectsInGarrison.ContainsKey(garrisonBgObject))
            {
                return _troopObjectsInGarrison[garrisonBgObject];
            }
            return null;
        }

        /// <summary>
        /// Deploys a building's garrison troops that are not already flagged isDeploy, marking them
        /// alive and adding them to the deployed list; the list stays in the garrison map.
        /// </summary>
        public List<TroopObject> DeployTroopObjectInGarrison(BgObject garrisonBgObject)
        {
            List<TroopObject> result = new List<TroopObject>();

            List<TroopObject> troopList = null;
            if (_troopObjectsInGarrison.ContainsKey(garrisonBgObject))
            {
                troopList = _troopObjectsInGarrison[garrisonBgObject];
            }

            // A building without a garrison entry gives null, while a building whose troops are
            // all deployed gives an empty list.
            if (troopList == null)
            {
                return null;
            }
            
            for (int i = 0; i < troopList.Count; i++)
            {
                var troop = troopList[i];
                if (troop.isDeploy)
                {
                    continue;
                }

                troop.isAlive = true;
                _deployedTroopObjects.Add(troop);
                result.Add(troop);
            }

            return result;
        }

        /// <summary>
        /// Destroys garrison game objects and empties the garrison object map; the stored counts
        /// stay, so ArrangeGarrisonTroopData can rebuild them.
        /// </summary>
        public void DestroyGarrisonTroop()
        {
            foreach (var bgObject in _troopObjectsInGarrison)
            {
                var troopList = bgObject.Value;
                foreach (var troop in troopList)
                {
                    if (troop.troopGo != null)
                    {
                        GameObject.Destroy(troop.troopGo);
                    }
                }
            }

            _troopObjectsInGarrison.Clear();
        }

        /// <summary>
        /// Returns whether a product table exists for the next level of the type; troopLevels is
        /// not changed here.
        /// </summary>
        public bool UpgradeTroop(TroopType troopType)
        {
            TroopProductTable tpt = GetNextUpgradeTroopProductTable(troopType);
            if (tpt != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Table for the stored level of the type, or null when the type has no level or no
        /// matching table.
        /// </summary>
        public TroopProductTable GetCurrentLevelTroopProductTable(TroopType troopType)
        {
            if (troopLevels.ContainsKey(troopType))
            {
                foreach (var tptPair in TroopTable.instance.troopProductTables)
                {
                    var tpt = tptPair.Value;
                    if (tpt.troopResourceTable.troopType == troopType
                        && (int)tpt.level == troopLevels[troopType])
                    {
                        return tpt;
                    }
                }   
            }
            return null;
        }

        /// <summary>
        /// Table for stored level + 1; null at max level or when the type has no stored level.
        /// Example: level 3 returns the level 4 table if one exists.
        /// </summary>
        public TroopProductTable GetNextUpgradeTroopProductTable(TroopType troopType)
        {
            foreach (var tptPair in TroopTable.instance.troopProductTables)
            {
                var tpt = tptPair.Value;
                if (tpt.troopResourceTable.troopType == troopType
                    && troopLevels.ContainsKey(troopType)
						&& (int)tpt.level == troopLevels[troopType] + 1)
                {
                    return tpt;
                }
            }   
            return null;
        }

        /// <summary>
        /// Builds the action log with horse counts under TROJAN_TROOPS, army counts under TROOPS,
        /// and removed counts under REMOVED_TROOPS only when there are any. Unlike Serialize,
        /// TROJANHORSE and DONATION army entries are included.
        /// </summary>
        public Dictionary<string, object> SerializeActionLog(ActionLogType actionLogType)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            Dictionary<string, object> trojanTroopList = new Dictionary<string, object>();

            foreach (var item in _troopObjectsInTrojanHorse)
            {
                var count = GetCountTroopObjectsInTrojanHorse(item.Key);
                trojanTroopList.Add(item.Key.ToString(), count);
            }

            data.Add("TROJAN_TROOPS", trojanTroopList);

            Dictionary<string, object> troopList = new Dictionary<string, object>();

            foreach (var item in _troopObjects)
            {
                var count = GetCountTroopObjects(item.Key);
                troopList.Add(item.Key.ToString(), count);
            }

            data.Add("TROOPS", troopList);

            Dictionary<string, object> removedTroopList = new Dictionary<string, object>();

            foreach (var item in _removedTroops)
            {
                removedTroopList.Add(item.Key.ToString(), item.Value);
            }

            if ( removedTroopList.Count > 0 )
                data.Add("REMOVED_TROOPS", removedTroopList);

            // Clearing here makes each log report only removals since the previous call: remove 2
            // then log gives 2, remove 1 more then log gives 1.
            _removedTroops.Clear();
            
            return data;
        }

        /// <summary>
        /// Writes levels, army counts, horse counts, donation counts and VER; only counts are
        /// stored, so Deserialize rebuilds objects at each type's current level.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            Dictionary<string, object> troopLevelList = new Dictionary<string, object>();
            foreach (var item in troopLevels)
            {
                var type = System.Convert.ToString(item.Key);
                var level = System.Convert.ToInt32(item.Value);

                troopLevelList.Add(type, level);
            }
            data.Add("TROOP_LEVEL_LIST", troopLevelList);

            Dictionary<string, object> troopObjectList = new Dictionary<string, object>();
            foreach (var item in _troopObjects)
            {
                // The horse itself and the donation placeholder are not saved as army troops; both
                // are recreated by other code on load.
                if (item.Key == TroopType.TROJANHORSE || item.Key == TroopType.DONATION)
                {
                    continue;
                }
                var count = GetCountTroopObjects(item.Key);
                troopObjectList.Add(item.Key.ToString(), count);
            }
            data.Add("TROOPOBJECTS", troopObjectList);

            Dictionary<string, object> troopObjectsInTrojanHorseList = new Dictionary<string, object>();
            foreach (var item in _troopObjectsInTrojanHorse)
            {
                var count = GetCountTroopObjectsInTrojanHorse(item.Key);
                troopObjectsInTrojanHorseList.Add(item.Key.ToString(), count);
            }
            data.Add("TROOPOBJECTS_IN_TROJANHORSE", troopObjectsInTrojanHorseList);

            // The guild hall key is written only while the donation map is set; SaveSnapshot
            // clears it for one call so snapshots leave donation troops out.
            if (_troopCountsByTypeInDonation != null)
            {
                Dictionary<string, object> troopObjectsInDonation = new Dictionary<string, object>();
                foreach (var outerPair in _troopCountsByTypeInDonation)   //  트룹 타입
                {
                    var innerLevelToCount = new Dictionary<int, int>();
                    foreach (var innerPair in outerPair.Value)  //  트룹 레벨
                    {
                        var level = innerPair.Key;
                        var count = innerPair.Value;
                        innerLevelToCount.Add(level, count);
                    }

                    troopObjectsInDonation.Add(outerPair.Key.ToString(), innerLevelToCount);
                }

                data.Add("TROOPOBJECTS_IN_GUILDHALL", troopObjectsInDonation);
            }
            
            data.Add("VER", version);
            return data;
        }

        /// <summary>
        /// Rebuilds levels, army and horse from saved counts. Existing troop game objects are
        /// destroyed and the army and horse maps cleared first; donation counts are replaced only
        /// when the guild hall key is present.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> troopList)
        {
            // DestroyAllTroopGo also empties the deployed, garrison, builder and villager lists,
            // so loading resets everything on the field.
            DestroyAllTroopGo();
            _troopObjects.Clear();
            _troopObjectsInTrojanHorse.Clear();

            if (troopList.ContainsKey("VER"))
            {
                version = (int) troopList.GetInt("VER");
            }

            // troopLevels is updated rather than cleared, so a type missing from this list keeps
            // its earlier level.
            var troopLevelList = troopList.GetObject("TROOP_LEVEL_LIST") as Dictionary<string, object>;
            foreach (var item in troopLevelList)
            {
                TroopType type;
                try
                {
                    type = (TroopType)Enum.Parse(typeof(TroopType), item.Key, true);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                var level = Convert.ToInt32(item.Value);
                if (troopLevels.ContainsKey(type))
                {
                    troopLevels[type] = level;
                }
                else
                {
                    troopLevels.Add(type, level);
                }
            }

            // Restarting the counter makes loaded troops T1, T2 and so on across army and horse
            // together.
            createdTroopObjectCount = 0;
            var troopObjectList = troopList.GetObject("TROOPOBJECTS") as Dictionary<string, object>;
            foreach (var item in troopObjectList)
            {
                TroopType type;
                try
                {
                    type = (TroopType)Enum.Parse(typeof(TroopType), item.Key, true);
                }
                catch (ArgumentException)
                {
                    continue;
                }

                var count = Convert.ToInt32(item.Value);
                if (count > 0)
                {
                    TroopProductTable tpt = null;
                    foreach (var pair in TroopTable.instance.troopProductTables)
                    {
                        var productTable = pair.Value;
                        // troopLevels[type] throws KeyNotFoundException when a saved army type has
                        // no level, so every type listed here needs an entry in the level list or
                        // an earlier one.
                        if (productTable.troopResourceTable.troopType == type
                            && (int)productTable.level == troopLevels[type])
                        {
                            tpt = productTable;
                            break;
                        }
                    }
                    // Unknown type and level pairs are skipped in the army list and in the horse
                    // list below.
                    if (tpt != null)
                    {
                        for (var i = 0; i < count; i++)
                        {
                            // CreateTroopObject adds each troop to the army and assigns its army,
                            // so N troops cost N full recomputes.
                            CreateTroopObject("T" + ++createdTroopObjectCount, tpt, this);
                        }
                    }
                }
            }

            var troopObjectsInTrojanHorseList = troopList.GetObject("TROOPOBJECTS_IN_TROJANHORSE") as Dictionary<string, object>;
            foreach (var item in troopObjectsInTrojanHorseList)
            {
                TroopType type;
                try
                {
                    type = (TroopType)Enum.Parse(typeof(TroopType), item.Key, true);
                }
                catch (ArgumentException)
                {
                    continue;
                }

                var count = Convert.ToInt32(item.Value);
                if (count > 0)
                {
                    TroopProductTable tpt = null;
                    foreach (var pair in TroopTable.instance.troopProductTables)
                    {
                        var productTable = pair.Value;
                        // Same level rule as the army loop: a horse type without a stored level
                        // throws here.
                        if (productTable.troopResourceTable.troopType == type
                            && (int)productTable.level == troopLevels[type])
                        {
                            tpt = productTable;
                            break;
                        }
                    }
                    if (tpt != null)
                    {
                        for (var i = 0; i < count; i++)
                        {
                            CreateTroopObjectInTrojanHorse("T" + ++createdTroopObjectCount, tpt, this);
                        }
                    }
                }
            }

            // The guild hall data goes through SetTroopCountDataInDonation, which in battle modes
            // also rebuilds donation objects.
            object stateData;
            if (troopList.TryGetValue("TROOPOBJECTS_IN_GUILDHALL", out stateData))
            {
                SetTroopCountDataInDonation(stateData as Dictionary<string, object>);
            }
        }

        /// <summary>
        /// Spawns game objects for army and horse troops at pos, or in BUILD mode at each troop's
        /// army center, then for donation and garrison troops; each is activated or deactivated per
        /// the active flag.
        /// </summary>
        public void CreateAllTroopGo(Vector3 pos, CallbackTroopObjectDelegate callbackWhenDie, TroopRaceType troopRaceType, bool active = true)
        {
            foreach (var entry in _troopObjects)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    // In BUILD mode pos is overwritten per troop. The donation and garrison calls
                    // below then get the last such position, which has no effect because both skip
                    // BUILD mode.
                    if (Main.instance.gameMode == Main.GameModeType.BUILD)
                    {
                        pos = Main.instance.quarterMapSubController.GetGroundPosition(troopObject.myBgArmy.compBgArmy.centerPoint);
                    }
                    var go = troopObject.CreateTroopGo(pos, callbackWhenDie, troopRaceType); /* 이 메서드에서 부대객체에 TroopGo를 할당한다 */
                    if (go != null)
                        go.SetActive(active);
                }
            }

            foreach (var entry in _troopObjectsInTrojanHorse)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    if (Main.instance.gameMode == Main.GameModeType.BUILD)
                    {
                        pos = Main.instance.quarterMapSubController.GetGroundPosition(troopObject.myBgArmy.compBgArmy.centerPoint);
                    }
                    var go = troopObject.CreateTroopGo(pos, callbackWhenDie, troopRaceType);
                    if (go != null)
                        go.SetActive(active);
                }
            }

            // Donation and garrison troops are spawned only after the army and horse, all with the
            // same death callback and race type.
            CreateDonationTroopGo(pos, callbackWhenDie, troopRaceType, active);
            CreateGarrisonTroopGo(pos, callbackWhenDie, troopRaceType, active);

        }

        /// <summary>
        /// Spawns donation game objects outside BUILD and VISIT. With isDonationDefender each also
        /// gets two effects: one parented to the troop object and one to its HP anchor, both at
        /// local zero.
        /// </summary>
        public void CreateDonationTroopGo(Vector3 pos, CallbackTroopObjectDelegate callbackWhenDie, TroopRaceType troopRaceType, bool active = true, bool isDonationDefender = false)
        {
            if (Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.VISIT)
            {
                foreach (var outerPair in _troopObjectsInDonation)
                {
                    foreach (var innerPair in outerPair.Value)
                    {
                        foreach (TroopObject troopObject in innerPair.Value)
                        {
                            var go = troopObject.CreateTroopGo(pos, callbackWhenDie, troopRaceType);
                            if (go != null)
                            {
                                // Both effect prefabs are loaded and instantiated once per troop,
                                // so N defenders cost N pairs of instances.
                                if (isDonationDefender)
                                {
                                    GameObject GargisonTopPlayePrefab = ResourceManager.instance.LoadResource<GameObject>("Effect/Guild_Garrison/Top_plane");
                                    var garrisonTopTplane = GameObject.Instantiate(GargisonTopPlayePrefab) as GameObject;

                                    garrisonTopTplane.transform.parent = go.transform;
                                    garrisonTopTplane.transform.localPosition = Vector3.zero;

                                    GameObject GargisonPrefab = ResourceManager.instance.LoadResource<GameObject>("Effect/Guild_Garrison/Guild_Garrison");
                                    var garrison = GameObject.Instantiate(GargisonPrefab) as GameObject;

                                    garrison.transform.parent = troopObject.compTroopObject.transHpPos;
                                    garrison.transform.localPosition = Vector3.zero;

                                }
                                go.SetActive(active);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns garrison game objects outside BUILD and VISIT; isDonationDefender is accepted but
        /// not read here.
        /// </summary>
        public void CreateGarrisonTroopGo(Vector3 pos, CallbackTroopObjectDelegate callbackWhenDie, TroopRaceType troopRaceType, bool active = true, bool isDonationDefender = false)
        {
            if (Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.VISIT)
            {
                foreach (var bgObjectPair in _troopObjectsInGarrison)
                {
                    var troopList = bgObjectPair.Value;
                    if (troopList != null && troopList.Count > 0)
                    {
                        for (int i = 0; i < troopList.Count; i++)
                        {
                            var go = troopList[i].CreateTroopGo(pos, callbackWhenDie, troopRaceType);
                            if (go != null)
                                go.SetActive(active);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends every alive deployed troop that has a game object and component into an idle
        /// state: GAME_END when isIdle is true, LOST_TARGET otherwise.
        /// </summary>
        public void ChangeIdleAllTroop(bool isIdle=true)
        {
            /* Flow Controller에서 전투가 종료되어 병력들은 위치에서 대기한다. */

            TroopTransitionType transitionType = TroopTransitionType.LOST_TARGET;
            if(isIdle)
                transitionType = TroopTransitionType.GAME_END;               

            foreach (TroopObject tobj in _deployedTroopObjects)
            {
                if (tobj.troopGo != null && tobj.compTroopObject != null && tobj.isAlive)
                {
                    tobj.compTroopObject.fsm.PerformTransition(transitionType, true); /* 전투가 종료된 병력은 대기한다 */
                }
            }
        }

        /// <summary>
        /// Destroys the game objects of every group and empties the deployed, garrison, builder and
        /// villager lists. Army, horse and donation troop objects stay in their maps, so their data
        /// remains after their game objects are gone.
        /// </summary>
        public void DestroyAllTroopGo()
        {
            foreach (var entry in _troopObjects)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    if (troopObject.troopGo != null)
                    {
                        GameObject.Destroy(troopObject.troopGo);
                    }
                }
            }

            foreach (var entry in _troopObjectsInTrojanHorse)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    if (troopObject.troopGo != null)
                    {
                        GameObject.Destroy(troopObject.troopGo);
                    }
                }
            }

            foreach (var bgArmyPair in _troopObjectsInDonation)
            {
                foreach (var troopPair in bgArmyPair.Value)
                {
                    foreach (TroopObject troopObject in troopPair.Value)
                    {
                        if (troopObject.troopGo != null)
                        {
                            GameObject.Destroy(troopObject.troopGo);
                        }
                    }
                }
            }

            foreach (TroopObject troopObject in _deployedTroopObjects)
            {
                if (troopObject.troopGo != null)
                {
                    GameObject.Destroy(troopObject.troopGo);
                }
            }

            foreach (var bgArmyPair in _troopObjectsInGarrison)
            {
                foreach (var troopPair in bgArmyPair.Value)
                {
                    if (troopPair.troopGo != null)
                    {
                        GameObject.Destroy(troopPair.troopGo);
                    }
                }
            }

            foreach (TroopObject troopObject in builders)
            {
                if (troopObject.troopGo != null)
                {
                    GameObject.Destroy(troopObject.troopGo);
                }
            }
            builders.Clear();

            foreach (TroopObject troopObject in villagers)
            {
                if (troopObject.troopGo != null)
                {
                    GameObject.Destroy(troopObject.troopGo);
                }
            }
            villagers.Clear();

            // The recompute comes last so counts and housing reflect the maps after the deployed
            // and garrison lists are emptied.
            _deployedTroopObjects.Clear();
            _troopObjectsInGarrison.Clear();
            UpdateTroopObjectInfos();
        }

        /// <summary>
        /// Creates a troop and, unless it is external, adds it to the army with an army assignment;
        /// external troops are returned without joining any map.
        /// </summary>
        private TroopObject CreateTroopObject(string troopObjectId, TroopProductTable troopProductTable, TroopData troopData, bool isExternal = false)
        {
            TroopObject troopObject = TroopObject.Create(troopObjectId, troopProductTable, troopData);

            if (!isExternal)
            {
                AddTroopObject(troopObject);
            }

            return troopObject;
        }

        /// <summary>
        /// Creates a troop straight into the horse, with no capacity check; Deserialize uses it to
        /// restore saved horse troops.
        /// </summary>
        private TroopObject CreateTroopObjectInTrojanHorse(string troopObjectId, TroopProductTable troopProductTable, TroopData troopData)
        {
            TroopObject troopObject = TroopObject.Create(troopObjectId, troopProductTable, troopData);
            AddTroopObjectInTrojanHorse(troopObject);

            return troopObject;
        }

        /// <summary>
        /// Wraps the id overload with the next T id. Example: with createdTroopObjectCount 4 the
        /// new troop is T5.
        /// </summary>
        public TroopObject CreateNewTroopObject(TroopProductTable troopProductTable, bool isMine, bool createGameObject, Vector3 position, bool isRefreshMode = false, bool isCreateGo = true)
        {
            createdTroopObjectCount++;
            return CreateNewTroopObject("T" + createdTroopObjectCount, troopProductTable, isMine, createGameObject, position, isRefreshMode, isCreateGo);
        }

        /// <summary>
        /// Creates an army troop, prepares it as ArmyShip and, in BUILD mode with createGameObject
        /// set, spawns its game object: inactive at its army center in refresh mode, otherwise
        /// active at the given position when isCreateGo is true.
        /// </summary>
        public TroopObject CreateNewTroopObject(string id, TroopProductTable troopProductTable, bool isMine, bool createGameObject, Vector3 position, bool isRefreshMode = false, bool isCreateGo = true)
        {
            TroopObject troopObject = CreateTroopObject(id, troopProductTable, this);
            troopObject.ArrangeData(isMine, TroopObject.OwnedType.ArmyShip);

            if (createGameObject && Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                // Refresh mode ignores the position argument and uses the army the troop was just
                // assigned to.
                if (isRefreshMode)
                {
                    position = Main.instance.quarterMapSubController.GetGroundPosition(troopObject.myBgArmy.compBgArmy.centerPoint);
                    troopObject.CreateTroopGo(position, null, TroopRaceType.HUMAN, false);
                }
                else if(isCreateGo)
                {
                    troopObject.CreateTroopGo(position, null, TroopRaceType.HUMAN, true);
                }
            }

            return troopObject;
        }

        /// <summary>
        /// Creates a troop prepared as ArmyShip without any game object; with isExternal true it is
        /// kept out of the army map.
        /// </summary>
        public TroopObject CreateNewTroopObject(string id, TroopProductTable troopProductTable, bool isMine, bool isExternal)
        {
            TroopObject troopObject = CreateTroopObject(id, troopProductTable, this, isExternal);
            troopObject.ArrangeData(isMine, TroopObject.OwnedType.ArmyShip);

            return troopObject;
        }

        /// <summary>
        /// Builds summoned troops from pairs of product table id and unit count, each with an
        /// inactive game object at the origin. The objects are not added to any collection here,
        /// and ownership follows the hero's isMine.
        /// </summary>
        public List<TroopObject> CreateSummonedTroopObjectList(BaseHeroObject heroObjectId, Dictionary<int, int> summonableTroops, TroopRaceType troopRaceType, CallbackTroopObjectDelegate troopDeathCallback, int count = 0)
        {
            List<TroopObject> summonedTroops = new List<TroopObject>();
            // Numbering starts at the count argument so a caller can continue a hero's sequence
            // across calls.
            int num = count;
            foreach (KeyValuePair<int, int> summonInfo in summonableTroops)
            {
                if (TroopTable.instance.troopProductTables.ContainsKey(summonInfo.Key))
                {
                    TroopProductTable troopProductTable = TroopTable.instance.troopProductTables[summonInfo.Key];
                    int summonableLevelCounts = summonInfo.Value;

                    // Example: count 3 with two entries of 2 units each gives ids ending 3, 4, 5
                    // and 6 under the same hero prefix.
                    for (int i = 0; i < summonableLevelCounts; ++i)
                    {
                        // 개별 유닛마다 유니크 키 필요. ex] ST_HERO ID_NUMBER(] : ST_b1_29
                        string troopId = "ST_" + heroObjectId.id + "_" + num++;
                        TroopObject troopObject = TroopObject.Create(troopId, troopProductTable, this);
                        troopObject.ArrangeData(heroObjectId.isMine, TroopObject.OwnedType.ArmyShip);
                        troopObject.CreateTroopGo(Vector3.zero, troopDeathCallback, troopRaceType);

                        // Game objects start inactive so the caller decides when the summons
                        // appear.
                        troopObject.compTroopObject.gameObject.SetActive(false);
                        summonedTroops.Add(troopObject);

                        // In replay mode each summon is registered with the replay controller so
                        // its actions can be tracked.
                        if (Main.instance.gameMode == Main.GameModeType.REPLAY)
                        {
                            Main.instance.currentReplayController.RegisterEntity(troopObject);
                        }

                        // An audio controller for the troop type is prepared through the battle
                        // controller when present, otherwise through the replay controller.
                        if (Main.instance.currentBattleController != null)
                        {
                            Main.instance.currentBattleController.CreateTroopAudioController(troopObject.troopType);
                        }
                        else if (Main.instance.replayController != null)
                        {
                            Main.instance.replayController.CreateTroopAudioController(troopObject.troopType);
                        }
                    }

#region 소환수 풀링
                    // A shot pool sized to this entry's unit count is created when the table names
                    // a shot prefab.
                    if (!string.IsNullOrEmpty(troopProductTable.shotPrefabFullPath))
                    {
                        GameObject shotPrefab = ResourceManager.instance.LoadResource<GameObject>(troopProductTable.shotPrefabFullPath);
                        JPool.instance.CreatePool(shotPrefab, troopProductTable.shotName, summonableLevelCounts, true, true);
                    }
#endregion
                }
            }
            return summonedTroops;
        }

        /// <summary>
        /// Single-table form of the summon factory: count units of one product table id, owned per
        /// this player's isMine, optionally flagged for the stampeding bomb state machine. An
        /// unknown id returns an empty list.
        /// </summary>
        public List<TroopObject> CreateSummonedTroopObjectList(string heroObjectId, int troopId, int count, TroopRaceType troopRaceType, CallbackTroopObjectDelegate troopDeathCallback, bool isStampedingBombFsm = false)
        {
            List<TroopObject> summonedTroops = new List<TroopObject>();
            // Numbering restarts at 0 on each call, so the ids depend only on the hero id and the
            // position within this call.
            int num = 0;
            if (TroopTable.instance.troopProductTables.ContainsKey(troopId))
            {
                TroopProductTable troopProductTable = TroopTable.instance.troopProductTables[troopId];

                for (int i = 0; i < count; ++i)
                {
                    // 개별 유닛마다 유니크 키 필요. ex] ST_HERO ID_NUMBER]  
                    string troopObjectId = "ST_" + heroObjectId + "_" + num++;
                    TroopObject troopObject = TroopObject.Create(troopObjectId, troopProductTable, this);
                    troopObject.ArrangeData(playerData.isMine, TroopObject.OwnedType.ArmyShip);
                    troopObject.isStampedingBombFsm = isStampedingBombFsm;
                    troopObject.CreateTroopGo(Vector3.zero, troopDeathCallback, troopRaceType);

                    troopObject.compTroopObject.gameObject.SetActive(false);
                    summonedTroops.Add(troopObject);

                    if (Main.instance.gameMode == Main.GameModeType.REPLAY)
                    {
                        Main.instance.currentReplayController.RegisterEntity(troopObject);
                    }

                    if (Main.instance.currentBattleController != null)
                    {
                        Main.instance.currentBattleController.CreateTroopAudioController(troopObject.troopType);
                    }
                    else if (Main.instance.replayController != null)
                    {
                        Main.instance.replayController.CreateTroopAudioController(troopObject.troopType);
                    }
                }
#region 소환수 풀링
                if (!string.IsNullOrEmpty(troopProductTable.shotPrefabFullPath))
                {
                    GameObject shotPrefab = ResourceManager.instance.LoadResource<GameObject>(troopProductTable.shotPrefabFullPath);
                    JPool.instance.CreatePool(shotPrefab, troopProductTable.shotName, count, true, true);
                }
#endregion
            }
            return summonedTroops;
        }

        /// <summary>
        /// All trooop object will be deleted 
        /// </summary>
        public void DeleteAllTroop()
        {
            // Destroys each army troop's game object and clears the army map. No recompute
            // follows, so troopObjectCount and the housing totals keep their last values.
            foreach (var entry in _troopObjects)
            {
                foreach (TroopObject troopObject in entry.Value)
                {
                    GameObject.Destroy(troopObject.troopGo);
                }
            }
            _troopObjects.Clear();
        }

        /// <summary>
        /// All trooop object which has same tropo type will be deleted 
        /// </summary>
        public void DeleteTroopByType(TroopType troopType)
        {
            // The indexer throws KeyNotFoundException when the type has no army list. No recompute
            // follows the removal.
            List<TroopObject> troopObjectList = _troopObjects[troopType];
            foreach (TroopObject troopObject in troopObjectList)
            {
                GameObject.Destroy(troopObject.troopGo);
            }
            _troopObjects.Remove(troopType);
        }

        /// <summary>
        /// Removes the first troop with the given id from the army list for the type, or from the
        /// horse list when the army map has no entry for that type, and destroys its game object.
        /// </summary>
        public void DeleteTroopById(TroopType type, string id)
        {
            if (_troopObjects.ContainsKey(type))
            {
                List<TroopObject> troopObjectList = _troopObjects[type];
                foreach (TroopObject troopObject in troopObjectList)
                {
                    // CompareTo returns 0 only for an exact ordinal-culture match of the id
                    // strings.
                    if (troopObject.id.CompareTo(id) == 0)
                    {
                        RemoveTroopObject(troopObject);
                        GameObject.Destroy(troopObject.troopGo);
                        // Returning right after the removal keeps the foreach from continuing over
                        // a list that RemoveTroopObject has just changed.
                        return;
                    }
                }
            }
            else if (_troopObjectsInTrojanHorse.ContainsKey(type))
            {
                // Reached only when the army map lacks the type; RemoveTroopObjects relies on the
                // army list being pruned once emptied so this branch becomes reachable.
                List<TroopObject> troopObjectList = _troopObjectsInTrojanHorse[type];
                foreach (TroopObject troopObject in troopObjectList)
                {
                    if (troopObject.id.CompareTo(id) == 0)
                    {
                        RemoveTroopObjectFromTrojanhorse(troopObject);

                        GameObject.Destroy(troopObject.troopGo);
                        return;
                    }
                }
            }
                
        }

        /// <summary>
        /// Sends each villager with a component the given transition, except those already
        /// returning to the town hall, which are left to finish.
        /// </summary>
        public void TransitionVillager(TroopTransitionType troopTransitionType)
        {
            for (int i = 0; i < villagers.Count; i++)
            {
                if (villagers[i] != null && villagers[i].compTroopObject != null)
                {
                    if (villagers[i].compTroopObject.fsm.currentState.stateId != TroopStateType.COMEBACK_TOWNHALL)
                    {
                        villagers[i].compTroopObject.fsm.PerformTransition(troopTransitionType, true);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a villager of the given sub id at a random deploy position. It returns null
        /// before creating anything when no position is found, and otherwise adds the villager to
        /// the list and spawns its game object when asked.
        /// </summary>
        public TroopObject CreateNewVillgerObject(bool isMine, bool createGameObject, TroopRaceType troopRaceType, int subId = 1)
        {
            Vector3 centerPoint = playerData.bgData.GetDeployRandomPos(0, 0);
            // A zero vector is treated as no free position.
            if (centerPoint == Vector3.zero)
            {
                return null;
            }

            TroopProductTable targetTroopProductTable = null;
            // The first table with type VILLAGER and a matching subId is used.
            foreach (var tptPair in TroopTable.instance.troopProductTables)
            {
                var tpt = tptPair.Value;
                if (tpt.troopResourceTable.troopType == TroopType.VILLAGER
                    && tpt.subId == subId)
                {
                    targetTroopProductTable = tpt;
                    break;
                }
            }

            // The id is the running villager count as text, so the third villager is "3".
            createdVillagersCount++;
            TroopObject troopObject = TroopObject.Create(createdVillagersCount.ToString(), targetTroopProductTable, this);
            troopObject.ArrangeData(isMine, TroopObject.OwnedType.ArmyShip);
            villagers.Add(troopObject);

            if (createGameObject)
            {
                Vector3 pos = Main.instance.quarterMapSubController.GetGroundPosition(centerPoint);
                troopObject.CreateTroopGo(pos, null, troopRaceType);
            }

            return troopObject;
        }

        /// <summary>
        /// Finds the builder currently working on the building with the given id, or null when none
        /// is.
        /// </summary>
        public TroopObject GetBuilder(string id)
        {
            for (int i = 0; i < builders.Count; i++)
            {
                if (builders[i].compTroopObject.targetWorkBgObject != null)
                {
                    if (builders[i].compTroopObject.targetWorkBgObject.id == id)
                    {
                        return builders[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the builder living in the given hut by id; every builder must have a component,
        /// since it is read without a null check.
        /// </summary>
        public TroopObject GetBuilder(BgObject bgBuildersHut)
        {
            TroopObject builder = null;
            for (int i = 0; i < builders.Count; i++)
            {
                if (builders[i].compTroopObject.myBuildersHut.id == bgBuildersHut.id)
                {
                    builder = builders[i];
                    break;
                }
            }
            return builder;
        }

        /// <summary>
        /// Creates a builder from the first BUILDER table, adds it to the list, and spawns it next
        /// to its hut as an idle builder with no work target.
        /// </summary>
        public void CreateNewBuilderObject(BgObject bgBuildersHut)
        {
            TroopProductTable targetTroopProductTable = null;
            foreach (var tptPair in TroopTable.instance.troopProductTables)
            {
                var tpt = tptPair.Value;
                if (tpt.troopResourceTable.troopType == TroopType.BUILDER)
                {
                    targetTroopProductTable = tpt;
                    break;
                }
            }
            createdBuilderCount++;
            TroopObject troopObject = TroopObject.Create(createdBuilderCount.ToString(), targetTroopProductTable, this);
            troopObject.ArrangeData(playerData.isMine, TroopObject.OwnedType.ArmyShip);
            builders.Add(troopObject);

            // The hut center is shifted by the path finder offsets, x added and y subtracted along
            // z. Example: offsets 1 and 2 move the builder +1 on x and −2 on z.
            float xIndex = Main.instance.quarterMapSubController.pathFinder.offsetX;
            float zIndex = Main.instance.quarterMapSubController.pathFinder.offsetY;
            Vector3 targetPosition = Main.instance.quarterMapSubController.GetGroundPosition(bgBuildersHut.compBgObject.centerPoint) + new Vector3(xIndex, 0, -zIndex);
            troopObject.CreateTroopGo(targetPosition, null, TroopRaceType.HUMAN);
            troopObject.compTroopObject.targetWorkBgObject = null;
            troopObject.compTroopObject.myBuildersHut = bgBuildersHut;
        }

        /// <summary>
        /// Gives the work target to the first idle builder and switches it to working; when no
        /// builder is idle nothing happens.
        /// </summary>
        public void WorkBuilder(BgObject targetWorkBgObject, bool isRefresh = false)
        {
            for (int i = 0; i < builders.Count; i++)
            {
                // An idle builder is one with a component and no work target; its game object is
                // reactivated because finished builders may have been hidden.
                if ( builders[i].compTroopObject != null && builders[i].compTroopObject.targetWorkBgObject == null)
                {
                    //  일꾼이 없는게 아니라 해제 되어있는 일꾼을 재사용
                    builders[i].compTroopObject.gameObject.SetActive(true);
                    builders[i].compTroopObject.isRefreshBuilder = isRefresh;       //  리프레시 중에는 아직 업글되기 이전 데이터를 가지고 계산하므로 ,업글 대기시간이 매우 잠깐 단축되므로
                    builders[i].compTroopObject.targetWorkBgObject = targetWorkBgObject;
                    if (builders[i].compTroopObject.fsm != null)
                    {
                        builders[i].compTroopObject.fsm.PerformTransition(TroopTransitionType.WORK_BUILDER, true);
                    }
                    // Only one builder takes the job per call.
                    break;
                }
            }
        }

        /// <summary>
        /// Releases the first builder working on the given building: it switches to free and loses
        /// its target. Other builders on the same building stay.
        /// </summary>
        public void FreeBuilder(BgObject targetWorkBgObject)
        {
            for (int i = 0; i < builders.Count; i++)
            {
                if (builders[i] != null)
                {
                    if (builders[i].compTroopObject != null)
                    {
                        if (builders[i].compTroopObject.targetWorkBgObject == targetWorkBgObject)
                        {
                            if (builders[i].compTroopObject.fsm != null)
                            {
                                builders[i].compTroopObject.fsm.PerformTransition(TroopTransitionType.FREE_BUILDER, true);
                            }
                            builders[i].compTroopObject.targetWorkBgObject = null;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends every builder with a state machine to evacuate unless it is already returning to
        /// the town hall, and clears every builder's work target, including those left in their
        /// state.
        /// </summary>
        public void EvacuateBuilders()
        {
            for ( int i = 0; i < builders.Count; i++)
            {
                if (builders[i].compTroopObject.fsm != null)
                {
                    if (builders[i].compTroopObject.fsm.currentState.stateId != TroopStateType.COMEBACK_TOWNHALL)
                    {
                        builders[i].compTroopObject.fsm.PerformTransition(TroopTransitionType.EVACUATE, true);
                    }
                }
                builders[i].compTroopObject.targetWorkBgObject = null;
            }
        }

        /// <summary>
        /// Checks only the army map; horse and deployed troops with the id give false.
        /// </summary>
        public bool IsExistTroopById(TroopType type, string id)
        {
            if (_troopObjects.ContainsKey(type))
            {
                List<TroopObject> troopObjectList = _troopObjects[type];
                foreach (TroopObject troopObject in troopObjectList)
                {
                    if (troopObject.id.CompareTo(id) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a new list of alive deployed troops in deployment order; changing it does not
        /// affect the deployed list.
        /// </summary>
        public List<TroopObject> GetAliveDeployedTroopObject()
        {
            List<TroopObject> list = new List<TroopObject>();
            for (int i = 0; i < _deployedTroopObjects.Count; i++)
            {
                if (_deployedTroopObjects[i].isAlive == true)
                {
                    list.Add(_deployedTroopObjects[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// Collects dead deployed troops of one type and removes them from the deployed list as it
        /// goes; the backward walk keeps index i valid after each removal.
        /// </summary>
        public List<TroopObject> GetDeadDeployedTroopObject(TroopType troopType)
        {
            List<TroopObject> deadList = new List<TroopObject>();
            for (int i = _deployedTroopObjects.Count - 1; i >= 0; --i)
            {
                if (_deployedTroopObjects[i].isAlive == false && _deployedTroopObjects[i].troopType == troopType)
                {
                    deadList.Add(_deployedTroopObjects[i]);
                    _deployedTroopObjects.Remove(_deployedTroopObjects[i]);
                }
            }
            return deadList;
        }

        /// <summary>
        /// Returns alive deployed troops within the distance, measured to each troop's local
        /// position; troops without a transform are skipped.
        /// </summary>
        public List<TroopObject> GetAliveDeployedTroopObjectsWithinDistance(Vector3 position, float distance)
        {
            List<TroopObject> list = new List<TroopObject>();
            for (int i = 0; i < _deployedTroopObjects.Count; i++)
            {
                TroopObject troopObject = _deployedTroopObjects[i];
                if (troopObject.transformTroop != null)
                {
                    float currentDistance = Vector3.Distance(position, troopObject.transformTroop.localPosition);
                    if (troopObject.isAlive && currentDistance <= distance)
                    {
                        list.Add(troopObject);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns alive, targetable deployed troops within the limit, sorted nearest first.
        /// </summary>
        public List<TroopObject> GetAliveDeployedTroopObjectsOrderByDistance(Vector3 position, float limitDistance)
        {
            // Keying by component name keeps one troop per name, so two entries with the same
            // component name count once.
            var dic = new Dictionary<string, TroopObject>();

            for (int i = 0; i < _deployedTroopObjects.Count; i++)
            {
                var troopObject = _deployedTroopObjects[i];
                if (troopObject.transformTroop != null)
                {
                    var currentDistance = Vector3.Distance(position, troopObject.transformTroop.localPosition);
                    if (troopObject.isAlive &&
                        troopObject.isTargetable &&
                        currentDistance <= limitDistance &&
                        troopObject.compTroopObject != null &&
                        !dic.ContainsKey(troopObject.compTroopObject.name))
                    {
                        dic.Add(troopObject.compTroopObject.name, troopObject);
                    }
                }
            }

            var list = new List<TroopObject>(dic.Values);
            // Distances are computed again inside the comparer rather than cached, so each
            // comparison costs two distance calls.
            list.Sort((cmp1, cmp2) =>
            {
                var distance1 = Vector3.Distance(position, cmp1.transformTroop.localPosition);
                var distance2 = Vector3.Distance(position, cmp2.transformTroop.localPosition);
                return distance1.CompareTo(distance2);
            });

            return list;
        }

        /// <summary>
        /// Nearest alive deployed troop within the limit, or null. The &lt;= test makes a later
        /// troop win a tie: two troops at distance 3 return the second.
        /// </summary>
        public TroopObject GetAliveDeployedTroopObjectOrderByDistance(Vector3 position, float limitDistance)
        {
            var targetDistance = limitDistance;
            TroopObject nearestTroopObject = null;

            for (var i = 0; i < _deployedTroopObjects.Count; ++i)
            {
                var troopObject = _deployedTroopObjects[i];
                if (troopObject.isAlive && troopObject.transformTroop != null)
                {
                    var currentDistance = Vector3.Distance(position, troopObject.transformTroop.localPosition);
                    if (currentDistance <= targetDistance)
                    {
                        targetDistance = currentDistance;
                        nearestTroopObject = troopObject;
                    }
                }
            }

            return nearestTroopObject;
        }

        /// <summary>
        /// Alive, targetable ground troops within the limit, sorted nearest first; troops must have
        /// a product table, since isGroundTroop is read directly.
        /// </summary>
        public List<TroopObject> GetAliveDeployedGroundTroopObjectsOrderByDistance(Vector3 position, float limitDistance)
        {
            var list = new List<TroopObject>();

            for (int i = 0; i < _deployedTroopObjects.Count; i++)
            {
                var troopObject = _deployedTroopObjects[i];

                if (troopObject.isAlive
                    && troopObject.isTargetable
                    && troopObject.transformTroop != null
                    && Vector3.Distance(position, troopObject.transformTroop.localPosition) <= limitDistance
                    && troopObject.troopProductTable.isGroundTroop)
                {
                    list.Add(troopObject);
                }
            }

            list.Sort((cmp1, cmp2) =>
            {
                var distance1 = Vector3.Distance(position, cmp1.transformTroop.localPosition);
                var distance2 = Vector3.Distance(position, cmp2.transformTroop.localPosition);
                return distance1.CompareTo(distance2);
            });

            return list;
        }

        /// <summary>
        /// Nearest alive ground troop within the limit, with the same later-wins tie rule; troops
        /// without a product table are skipped.
        /// </summary>
        public TroopObject GetAliveDeployedGroundTroopObjectOrderByDistance(Vector3 position, float limitDistance)
        {
            var targetDistance = limitDistance;
            TroopObject nearestTroopObject = null;

            foreach (var tobj in _deployedTroopObjects)
            {
                if (tobj.isAlive && tobj.troopProductTable != null && tobj.troopProductTable.isGroundTroop && tobj.transformTroop != null)
                {
                    var currentDistance = Vector3.Distance(position, tobj.transformTroop.localPosition);
                    if (currentDistance <= targetDistance)
                    {
                        targetDistance = currentDistance;
                        nearestTroopObject = tobj;
                    }
                }
            }

            return nearestTroopObject;
        }

        /// <summary>
        /// Air counterpart of the ground list: alive, targetable troops whose table is not ground,
        /// within the limit, nearest first.
        /// </summary>
        public List<TroopObject> GetAliveDeployedAirTroopObjectsOrderByDistance(Vector3 position, float limitDistance)
        {
            List<TroopObject> list = new List<TroopObject>();
            for (int i = 0; i < _deployedTroopObjects.Count; i++)
            {
                var troopObject = _deployedTroopObjects[i];
                if (troopObject.transformTroop != null)
                {
                    var currentDistance = Vector3.Distance(position, troopObject.transformTroop.localPosition);
                    if (troopObject.isAlive
                        && troopObject.isTargetable
                        && currentDistance <= limitDistance
                        && !troopObject.troopProductTable.isGroundTroop)
                    {
                        list.Add(troopObject);
                    }
                }
            }

            list.Sort((cmp1, cmp2) =>
                      {
                          var distance1 = Vector3.Distance(position, cmp1.transformTroop.localPosition);
                          var distance2 = Vector3.Distance(position, cmp2.transformTroop.localPosition);
                          return distance1.CompareTo(distance2);
                      });

            return list;
        }

        /// <summary>
        /// Nearest alive air troop within the limit, later one winning a tie.
        /// </summary>
        public TroopObject GetAliveDeployedAirTroopObjectOrderByDistance(Vector3 position, float limitDistance)
        {
            var targetDistance = limitDistance;
            TroopObject nearestTroopObject = null;

            for (var i = 0; i < _deployedTroopObjects.Count; ++i)
            {
                var tobj = _deployedTroopObjects[i];
                if (tobj.isAlive && tobj.troopProductTable != null && !tobj.troopProductTable.isGroundTroop && tobj.transformTroop != null)
                {
                    var currentDistance = Vector3.Distance(position, tobj.transformTroop.localPosition);
                    if (currentDistance <= targetDistance)
                    {
                        targetDistance = currentDistance;
                        nearestTroopObject = tobj;
                    }
                }
            }

            return nearestTroopObject;
        }

        /// <summary>
        /// Alive deployed troops of one type within the limit, nearest first; unlike the ground and
        /// air lists, targetability is not checked.
        /// </summary>
        public IEnumerable<TroopObject> GetAliveDeployedTroopObjectsByCategoryTypeOrderByDistance(TroopType troopType, Vector3 position, float limitDistance)
        {
            List<TroopObject> list = new List<TroopObject>();
            for (int i = 0; i < _deployedTroopObjects.Count; i++)
            {
                var troopObject = _deployedTroopObjects[i];
                if (troopObject.transformTroop != null)
                {
                    var currentDistance = Vector3.Distance(position, troopObject.transformTroop.localPosition);
                    if (troopObject.isAlive && currentDistance <= limitDistance && troopObject.troopType == troopType)
                    {
                        list.Add(troopObject);
                    }
                }
            }

            list.Sort((cmp1, cmp2) =>
                      {
                          var distance1 = Vector3.Distance(position, cmp1.transformTroop.localPosition);
                          var distance2 = Vector3.Distance(position, cmp2.transformTroop.localPosition);
                          return distance1.CompareTo(distance2);
                      });

            return list;
        }

        /// <summary>
        /// Nearest alive deployed troop of one type within the limit, or null.
        /// </summary>
        public TroopObject GetAliveDeployedTroopObjectByCategoryTypeOrderByDistance(TroopType troopType, Vector3 position, float limitDistance)
        {
            var targetDistance = limitDistance;

            // For TROJANHORSE only the cached horse is considered: it is returned when alive,
            // transformed and within the limit, otherwise null without scanning the list.
            if (troopType == TroopType.TROJANHORSE)
            {
                if (cachedTrojanHorseObject == null)
                {
                    return null;
                }

                if (cachedTrojanHorseObject.isAlive && cachedTrojanHorseObject.transformTroop != null)
                {
                    var currentDistance = Vector3.Distance(position, cachedTrojanHorseObject.transformTroop.localPosition);
                    if (currentDistance <= targetDistance)
                    {
                        return cachedTrojanHorseObject;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            TroopObject nearestTroopObject = null;

            for (var i = 0; i < _deployedTroopObjects.Count; ++i)
            {
                var troopObject = _deployedTroopObjects[i];
                if (troopObject.isAlive && troopObject.troopType == troopType && troopObject.transformTroop != null)
                {
                    var currentDistance = Vector3.Distance(position, troopObject.transformTroop.localPosition);
                    if (currentDistance <= targetDistance)
                    {
                        targetDistance = currentDistance;
                        nearestTroopObject = troopObject;
                    }
                }
            }

            return nearestTroopObject;
        }

        /// <summary>
        /// Dead deployed troops, excluding donation troops; the deployed list is left unchanged.
        /// </summary>
        public List<TroopObject> GetDeadDeployedTroopObjects()
        {
            List<TroopObject> deadList = new List<TroopObject>();
            for (int i = 0; i < _deployedTroopObjects.Count; i++)
            {
                if (_deployedTroopObjects[i].isAlive == false && _deployedTroopObjects[i].isDonationTroop == false)
                {
                    deadList.Add(_deployedTroopObjects[i]);
                }
            }
            return deadList;
        }

        /// <summary>
        /// Alive deployed troops with hp above 0, sorted by the integer value of their troop type.
        /// </summary>
        public List<TroopObject> GetAliveHealthyTroopObject()
        {
            List<TroopObject> list = new List<TroopObject>();
            for (int i = 0; i < _deployedTroopObjects.Count; i++)
            {
                if (_deployedTroopObjects[i].isAlive && _deployedTroopObjects[i].hp > 0)
                {
                    list.Add(_deployedTroopObjects[i]);
                }
            }

            list.Sort((cmp1, cmp2) =>
                      {
                          return ((int) cmp1.troopType).CompareTo((int) cmp2.troopType);
                      });

            return list;
        }

        /// <summary>
        /// Adds each alive, healthy deployed troop back into the army, each with an army assignment
        /// and a recompute. They are not removed from the deployed list here.
        /// </summary>
        public void RestoreHealthyTroops()
        {
            var healthyTroopList = GetAliveHealthyTroopObject();

            foreach (var trooper in healthyTroopList)
            {
                AddTroopObject(trooper);
            }
        }

        /// <summary>
        /// Level 1 tables, excluding the horse and builders, whose required barrack level is
        /// exactly one above the given level. Example: with barrack level 3, troops requiring level
        /// 4 are returned.
        /// </summary>
        public List<TroopProductTable> GetNextUnlockTroopList(int currentBarrackLevel)
        {
            List<TroopProductTable> tptList = new List<TroopProductTable>();
            foreach (var troopProductPair in TroopTable.instance.troopProductTables)
            {
                if (troopProductPair.Value.level == 1
                    && troopProductPair.Value.troopResourceTable.troopType != TroopType.TROJANHORSE
                    && troopProductPair.Value.troopResourceTable.troopType != TroopType.BUILDER
                    && troopProductPair.Value.requiredBarrackLevel == currentBarrackLevel + 1)
                {
                    tptList.Add(troopProductPair.Value);
                }
            }
            return tptList;
        }

        public List<TroopObject> GetTroopObjectsByTroopType(TroopType troopType)
        {
            if (_troopObjects.ContainsKey(troopType))
            {
                return _troopObjects[troopType];
            }
            return null;
        }

        /// <summary>
        /// Counts army and horse troops of the type plus dead, non-donation deployed troops of the
        /// same type; alive deployed troops are not counted.
        /// </summary>
        public int GetTroopObjectCountByTroopType(TroopType troopType)
        {
            int totalCount = 0;
            if (_troopObjects.ContainsKey(troopType))
            {
                totalCount += _troopObjects[troopType].Count;    
            }
            if (_troopObjectsInTrojanHorse.ContainsKey(troopType))
            {
                totalCount += _troopObjectsInTrojanHorse[troopType].Count;
            }

            // GetDeadDeployedTroopObjects always returns a list, so the null test never fails;
            // only the type match decides.
            List<TroopObject> deadList = GetDeadDeployedTroopObjects();
            if (deadList != null && deadList.Count() > 0)
            {
                for (int i=0; i< deadList.Count(); i++)
                {
                    if (deadList[i].troopType == troopType)
                    {
                        totalCount++;
                    }
                }
            }
            return totalCount;
        }
        
        /// <summary>
        /// Removes up to the requested count per type, first from the army and then from the horse,
        /// from the end of each list, and adds what was removed to _removedTroops. Example: {A: 5}
        /// with 3 in the army and 4 in the horse removes 3 then 2 and records 5. The passed
        /// dictionary is changed: satisfied entries disappear and shortfalls remain.
        /// </summary>
        public void RemoveTroopObjects(Dictionary<TroopType, int> removeList)
        {
            // Iterates backward by index because satisfied entries are removed from removeList
            // during the loop.
            for (int i = removeList.Count - 1; i >= 0; --i)
            {
                if (_troopObjects.ContainsKey(removeList.ElementAt(i).Key))
                {
                    int countToRemove = removeList.ElementAt(i).Value;
                    int countInTank = _troopObjects[removeList.ElementAt(i).Key].Count;
                    var minCount = Mathf.Min(countToRemove, countInTank);
                    for (int j = 0; j < minCount; j++)
                    {
                        // The last troop in the list is removed each time; min(count, list size)
                        // keeps the loop from reading past an emptied list.
                        DeleteTroopById(removeList.ElementAt(i).Key,
                                       _troopObjects[removeList.ElementAt(i).Key][_troopObjects[removeList.ElementAt(i).Key].Count - 1].id);
                    }

                    // Counts add up across calls until SerializeActionLog clears them.
                    if (_removedTroops.ContainsKey(removeList.ElementAt(i).Key))
                    {
                        var d = _removedTroops;
                        d[removeList.ElementAt(i).Key] += minCount;
                    }
                    else
                    {
                        _removedTroops.Add(removeList.ElementAt(i).Key, minCount);
                    }

                    // An entry that reaches 0 is removed so the horse pass skips it; a type that
                    // still has army troops never reaches the horse pass with a positive count.
                    removeList[removeList.ElementAt(i).Key] -= minCount;
                    if (removeList[removeList.ElementAt(i).Key] == 0)
                    {
                        removeList.Remove(removeList.ElementAt(i).Key);
                    }
                }
            }

            // Horse pass for what the army could not cover; DeleteTroopById reaches the horse list
            // here because the first pass let the army list empty and be pruned.
            for (int i = removeList.Count - 1; i >= 0; --i)
            {
                if (_troopObjectsInTrojanHorse.ContainsKey(removeList.ElementAt(i).Key))
                {
                    int countToRemove = removeList.ElementAt(i).Value;
                    int countInTank = _troopObjectsInTrojanHorse[removeList.ElementAt(i).Key].Count;
                    var minCount = Mathf.Min(countToRemove, countInTank);
                    for (int j = 0; j < minCount; j++)
                    {
                        DeleteTroopById(removeList.ElementAt(i).Key,
                                _troopObjectsInTrojanHorse[removeList.ElementAt(i).Key][_troopObjectsInTrojanHorse[removeList.ElementAt(i).Key].Count - 1].id);
                    }

                    if (_removedTroops.ContainsKey(removeList.ElementAt(i).Key))
                    {
                        var d = _removedTroops;
                        d[removeList.ElementAt(i).Key] += minCount;
                    }
                    else
                    {
                        _removedTroops.Add(removeList.ElementAt(i).Key, minCount);
                    }

                    removeList[removeList.ElementAt(i).Key] -= minCount;
                    if (removeList[removeList.ElementAt(i).Key] == 0)
                    {
                        removeList.Remove(removeList.ElementAt(i).Key);
                    }
                }
            }

            // A final recompute and a troop queue refresh bring housing and the queue display up
            // to date after all removals.
            UpdateTroopObjectInfos();
            playerData.bgData.RefreshTroopQueue(false, true);
        }

        /// <summary>
        /// 병력 상태 스냅샷 저장
        /// </summary>
        public void SaveSnapshot()
        {
            /* 도네이션 병력이 스냅샷에 포함되지 않도록 임시로 제외 */
            var tempTroopCountsByTypeInDonation = _troopCountsByTypeInDonation;
            // Nulling the donation counts makes Serialize skip TROOPOBJECTS_IN_GUILDHALL; the
            // original map is put back right after.
            _troopCountsByTypeInDonation = null;
            _troopDataSnapshot = MiniJSON.Json.Serialize(Serialize());
            _troopCountsByTypeInDonation = tempTroopCountsByTypeInDonation;
        }

        /// <summary>
        /// 병력 상태 스냅샷 로드
        /// </summary>
        public void LoadSnapshot()
        {
            // Without a saved snapshot the current state stays as it is.
            if (string.IsNullOrEmpty(_troopDataSnapshot))
            {
                return;
            }

            // Order matters: Deserialize rebuilds the army and horse, ResetGamePlayData clears
            // battle state, and ArrangeData lays troops out again. Since the snapshot has no guild
            // hall key, donation counts remain as they were before the load.
            Deserialize(MiniJSON.Json.Deserialize(_troopDataSnapshot) as Dictionary<string, object>);
            ResetGamePlayData();
            ArrangeData();
        }

        /// <summary>
        /// 연구 버튼 활성화 여부 판단
        /// </summary>
        public bool isTroopMaxLevel(TroopType troopType)
        {
            // A type with no stored level is reported as not at max.
            if (troopLevels.ContainsKey(troopType))
            {
                return TroopTable.instance.isTroopMaxLevel(troopType, troopLevels[troopType]);
            }
            return false;
        }

        /// <summary>
        /// Sets the laboratory's isResearchable flag: false when every known type is at max, or
        /// when any type whose next level the barracks allow still needs a higher lab level; true
        /// otherwise, including when no type qualifies at all. Without a laboratory nothing is set.
        /// </summary>
        public void CheckResearchable()
        {
            // Always reads the local player's buildings, whichever player this data belongs to.
            var myData = Main.instance.myPlayerDataManager.playerData.bgData;
            BgLaboratory lab = null;
            List<BgObject> bgLabList = myData.GetBgObjectsByBgType(BgType.LABORATORY);
            if (bgLabList.Count() > 0)
            {
                lab = bgLabList.ElementAt(0) as BgLaboratory;
            }

            if (lab == null)
            {
                return;
            }

            List<BgBarrack> myBarracks = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks;
            // Sorting happens in place on the cached barrack list, so its order changes for other
            // readers too.
            myBarracks.Sort((cmp1, cmp2) => { return (((int)cmp1.bgProductTable.level).CompareTo((int)cmp2.bgProductTable.level)); });
            // After sorting ascending, the last barrack has the highest level; an empty barrack
            // list makes this index −1 and throws.
            int maxBarrackLevel =  myBarracks[myBarracks.Count-1].bgProductTable.level;

            //---------------------------
            // available research list

            TroopProductTable tProductTable = null;
            List<TroopType> availableTroopList = new List<TroopType>();

            // check available to troop list by barrack.
            foreach (var entry in troopLevels)
            {
                // A type qualifies when a next-level table exists and its barrack requirement is
                // within the highest barrack level.
                tProductTable = GetNextUpgradeTroopProductTable(entry.Key);
                if (tProductTable != null)
                {
                    if (tProductTable.requiredBarrackLevel <= maxBarrackLevel)  // ==> Available
                    {
                        availableTroopList.Add(entry.Key);
                    }
                }
            }

            //---------------------------------------------------------
            // 해당 타입의 병력이 모두 최대레벨이면 연구버튼 비활성
            bool isActiveFalg = false;
            // The loop stops at the first type not at max, so the flag stays true only when every
            // type is at max; an empty level map leaves it false.
            foreach (var entry in troopLevels)
            {
                isActiveFalg = isTroopMaxLevel(entry.Key);
                if (isActiveFalg == false)
                {
                    break;
                }
            }
            if (isActiveFalg == true)
            {
                lab.isResearchable = false;
                return;
            }

            //-----------------------------------------------------------
            // 연구소 레벨에 맞는 병사만 존재할 경우 RESEARCH 버튼 비활성화
            bool subLabLevelFlag = true;
            // Example: lab level 3 with qualifying types needing labs 2 and 4 clears the flag at
            // the second, so research is shown as unavailable.
            foreach (var troopType in availableTroopList)
            {
                tProductTable = GetNextUpgradeTroopProductTable(troopType);
                if (tProductTable != null)
                {
                    if (tProductTable.upgradeRequiredLaboratoryLevel > lab.bgProductTable.level)
                    {
                        subLabLevelFlag = false;
                        break;
                    }
                }
            }
            if (subLabLevelFlag == false)
            {			
                lab.isResearchable = false;
                return;
            }

            //-----------------------------------------------------------
            // RESULT
            lab.isResearchable = true;
        }

        #region 벽 파괴그래프
        /// <summary>
        /// Registers a wall once per id with the object that may attack it; later calls for the
        /// same id keep the first pairing.
        /// </summary>
        public void AddAttackableBgWall(BgWall bgWall, IDestructible destructibleObject)
        {
            if (!_attackableBgWallDic.ContainsKey(bgWall.id))
            {
                // A struct local may be used once all its fields are assigned, which the next two
                // lines do before it is stored.
                BgWallInfo info;
                info.bgWall = bgWall;
                info.destructibleObject = destructibleObject;
                _attackableBgWallDic.Add(bgWall.id, info);
            }
        }
		
        /// <summary>
        /// Unregisters a wall by id; an id not registered is ignored.
        /// </summary>
        public void RemoveAttackableBgWall(BgWall bgWall)
        {			
            if (_attackableBgWallDic.ContainsKey(bgWall.id))
            {
                _attackableBgWallDic.Remove(bgWall.id);
            }
        }

        /// <summary>
        /// Returns the first registered live wall paired with the same destructible that lines up
        /// with the given wall on x or z and whose attack position is strictly closer than
        /// distance. Dictionary order decides among several matches, so the result is not always
        /// the nearest.
        /// </summary>
        public BgObject GetAttackableBgWall(BgWall bgWall, float distance, IDestructible destructibleObject)
        {
            BgObject nearestBgWall = null;
            Vector3 bgWallPos = bgWall.position;
            var allWall = _attackableBgWallDic.Values.ToList();

            for (int i = 0; i < allWall.Count; i++)
            {
                var bgInfo = allWall[i];
                if (bgInfo.bgWall != null && bgInfo.bgWall.isAlive)
                {
                    if (bgInfo.destructibleObject == destructibleObject)
                    {
                        // Exact float equality on x or z selects walls in the same row or column
                        // as the given wall.
                        if (bgInfo.bgWall.position.x == bgWallPos.x ||
                            bgInfo.bgWall.position.z == bgWallPos.z)
                        {
                            // 계산대상이 벽이므로 좌표가 동일한 부대 벽 혹은 성문을  바라보게 해야합니다.
                            float tempDistance = Vector3.Distance(bgInfo.bgWall.attackablePosition, bgWallPos);
                            if (tempDistance < distance)
                            {
                                nearestBgWall = bgInfo.bgWall;
                                break;
                            }
                        }
                    }
                }
            }

            return nearestBgWall;
        }

        /// <summary>
        /// Makes every alive deployed troop within the distance that has a component counter-attack
        /// the given attacker.
        /// </summary>
        public void CounterAttackAllTroopObjectsWithinDistance(Vector3 position, float distance, object attacker)
        {
            List<TroopObject> list = GetAliveDeployedTroopObjectsWithinDistance(position, distance);
            for (int i = 0; i < list.Count; i++)
            {
                TroopObject troopObject = list[i];
                if (troopObject != null && troopObject.compTroopObject != null)
                {
                    troopObject.compTroopObject.CounterAttack(attacker);
                }
            }
        }

        /// <summary>
        /// Pairs a wall with the destructible object allowed to attack it; stored by value in the
        /// wall map.
        /// </summary>
        public struct BgWallInfo
        {
            public BgWall bgWall;
            public IDestructible destructibleObject;
        }
        #endregion

    }
}
