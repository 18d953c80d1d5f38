/*
 * Holds a battle's replay record: snapshot JSON strings for each side, the battle time, fever mode
 * and the ordered list of replay commands. Serialize packs these into one JSON object, nesting
 * each snapshot as a string value and writing each command through its own Serialize. Deserialize
 * reads that object back and rebuilds the commands through ReplayCommandFactory. While it does so,
 * it maps command ids back through the hero id list and gathers the deployed hero ids, so that
 * list is filled by Deserialize and not by AddCommand.
 */
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using Player.Replay;

namespace Player.Replay
{
    /// <summary>
    /// This is a structure class for storing required information for the battle replaying.
    /// This information will be saved in the server whenever a player battles with an enemy.
    /// </summary>
    public class ReplayRecordData
    {
        #region Fields


        /// <summary>
        /// Only filled in Deserialize. It is exposed through the read-only deployedHeroObjectIds
        /// property, but callers can still change the list's contents.
        /// </summary>
        private List<string> _deployedHeroObjectIds = new List<string>();



        public Dictionary<string, object> damagedBgObjects = new Dictionary<string, object>();

        #endregion

        #region Properties

        public string attackerTroopDataSnapshot { get; set; }
        public string attackerHeroDataSnapshot { get; set; }
        public string defenderHeroDataSnapshot { get; set; }
        public string defenderBgDataSnapshot { get; set; }
        public string defenderTroopDataSnapshot { get; set; }
        /// <summary>
        /// Raw JSON text of the hero id mapping; Deserialize parses it into heroIdList.
        /// </summary>
        public string heroIDListSnapshot { get; set; }
        public float battleTimeInSeconds { get; set; }
        public bool feverMode { get; set; }


        public List<string> deployedHeroObjectIds { get { return _deployedHeroObjectIds; } }

        public List<ReplayCommandBase> replayCommandList { get; private set; }
        public Dictionary<string, string> heroIdList { get; private set; }

        public string attackerGuildBuffSnapShot { get; set; }
        public string defenderGuildBuffSnapShot { get; set; }

        #endregion

        #region Constructors

        public ReplayRecordData()
        {
            replayCommandList = new List<ReplayCommandBase>();
            heroIdList = new Dictionary<string, string>();

            _deployedHeroObjectIds.Clear();
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Commands are appended in call order, and Serialize writes them in that same order.
        /// </summary>
        public void AddCommand(ReplayCommandBase item)
        {
            replayCommandList.Add(item);
        }

        public void ClearCommands()
        {
            replayCommandList.Clear();
        }

        /// <summary>
        /// The keys heroIDList, replayCommands, the four attacker and defender snapshots, feverMode
        /// and totalBattleTime are always written, even when null. defenderTroopData and the two
        /// guild buff entries are left out when their strings are null or empty, and Deserialize
        /// handles this by checking ContainsKey.
        /// </summary>
        public string Serialize()
        {
            Dictionary<string, object> recordData = new Dictionary<string, object>();
            List<object> tempList = new List<object>();

            foreach (ReplayCommandBase theCommand in replayCommandList)
            {
                tempList.Add(theCommand.Serialize());
            }

            recordData.Add("heroIDList", heroIDListSnapshot);
            recordData.Add("replayCommands", tempList);
            recordData.Add("attackerTroopData", attackerTroopDataSnapshot);
            recordData.Add("attackerHeroData", attackerHeroDataSnapshot);
            recordData.Add("defenderHeroData", defenderHeroDataSnapshot);
            recordData.Add("defenderBgData", defenderBgDataSnapshot);
            recordData.Add("feverMode", feverMode);
            if (!string.IsNullOrEmpty(defenderTroopDataSnapshot))
                recordData.Add("defenderTroopData", defenderTroopDataSnapshot);
            recordData.Add("totalBattleTime", battleTimeInSeconds);
            if (!string.IsNullOrEmpty(attackerGuildBuffSnapShot))
                recordData.Add("attackerGuildBuffData", attackerGuildBuffSnapShot);
            if (!string.IsNullOrEmpty(defenderGuildBuffSnapShot))
                recordData.Add("defenderGuildBuffData", defenderGuildBuffSnapShot);
            return Json.Serialize(recordData);
        }

        /// <summary>
        /// Uses the same layout as Serialize and differs only in calling each command's
        /// DebugSerialize, so a key added to one method must be added to the other.
        /// </summary>
        public string DebugSerialize()
        {
            Dictionary<string, object> recordData = new Dictionary<string, object>();
            List<object> tempList = new List<object>();

            foreach (ReplayCommandBase theCommand in replayCommandList)
            {
                tempList.Add(theCommand.DebugSerialize());
            }

            recordData.Add("heroIDList", heroIDListSnapshot);
            recordData.Add("replayCommands", tempList);
            recordData.Add("attackerTroopData", attackerTroopDataSnapshot);
            recordData.Add("attackerHeroData", attackerHeroDataSnapshot);
            recordData.Add("defenderHeroData", defenderHeroDataSnapshot);
            recordData.Add("defenderBgData", defenderBgDataSnapshot);
            recordData.Add("feverMode", feverMode);
            if (!string.IsNullOrEmpty(defenderTroopDataSnapshot))
                recordData.Add("defenderTroopData", defenderTroopDataSnapshot);
            recordData.Add("totalBattleTime", battleTimeInSeconds);
            if (!string.IsNullOrEmpty(attackerGuildBuffSnapShot))
                recordData.Add("attackerGuildBuffData", attackerGuildBuffSnapShot);
            if (!string.IsNullOrEmpty(defenderGuildBuffSnapShot))
                recordData.Add("defenderGuildBuffData", defenderGuildBuffSnapShot);

            return Json.Serialize(recordData);
        }

        /// <summary>
        /// Invalid JSON or a root that is not an object leaves the record unchanged. Optional keys
        /// that are absent keep their current values, so a reused instance can carry over fever
        /// mode or guild buffs from an earlier record.
        /// </summary>
        public void Deserialize(string buffer)
        {
            Dictionary<string, object> rawData = Json.Deserialize(buffer) as Dictionary<string, object>;

            if (rawData != null)
            {
                heroIDListSnapshot = rawData.GetString("heroIDList");
                // The hero id JSON is parsed into a string-to-string map, and null values become
                // empty strings.
                if (heroIDListSnapshot != string.Empty)
                {
                    Dictionary<string, object> heroIDList = Json.Deserialize(heroIDListSnapshot) as Dictionary<string, object>;
                    if (heroIDList != null)
                    {
                        this.heroIdList = heroIDList.ToDictionary(kvp => kvp.Key, kvp => kvp.Value != null ? kvp.Value.ToString() : string.Empty);
                    }
                }

                attackerTroopDataSnapshot = rawData.GetString("attackerTroopData");
                attackerHeroDataSnapshot = rawData.GetString("attackerHeroData");
                defenderHeroDataSnapshot = rawData.GetString("defenderHeroData");
                defenderBgDataSnapshot = rawData.GetString("defenderBgData");
                if (rawData.ContainsKey("feverMode"))
                {
                    feverMode = rawData.GetBool("feverMode");
                }
                if (rawData.ContainsKey("defenderTroopData"))
                {
                    defenderTroopDataSnapshot = rawData.GetString("defenderTroopData");
                }

                battleTimeInSeconds = rawData.GetFloat("totalBattleTime");
                if (rawData.ContainsKey("attackerGuildBuffData"))
                {
                    attackerGuildBuffSnapShot = rawData.GetString("attackerGuildBuffData");
                }
                if (rawData.ContainsKey("defenderGuildBuffData"))
                {
                    defenderGuildBuffSnapShot = rawData.GetString("defenderGuildBuffData");
                }

                if (rawData.ContainsKey("replayCommands"))
                {
                    List<object> tempList = rawData.GetObject("replayCommands") as List<object>;
                    // A missing or empty command array keeps the existing command list and
                    // deployed ids. Only a non-empty array replaces both.
                    if (tempList != null && tempList.Count > 0)
                    {
                        replayCommandList = new List<ReplayCommandBase>();
                        _deployedHeroObjectIds.Clear();

                        foreach (var temp in tempList)
                        {
                            var tempDic = temp as Dictionary<string, object>;
                            // Array entries that are not JSON objects are skipped without any
                            // error.
                            if (tempDic != null)
                            {
                                var item = new ReplayCommandItem();
                                item.Deserialize(tempDic);

                                // Both the actor id and the target id are translated through
                                // GetHeroId before the command is built, so commands see the keys
                                // of heroIdList instead of the recorded values.
                                item.id = GetHeroId(item.id);
                                item.targetId = GetHeroId(item.targetId);

                                var command = ReplayCommandFactory.CreateCommand(item);
                                replayCommandList.Add(command);

                                // Only deploy commands whose id does not start with "T" are added
                                // to the deployed hero ids.
                                if (command is DeployReplayComand && !item.id.StartsWith("T"))
                                {
                                    _deployedHeroObjectIds.Add(item.id);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverse lookup: when id appears as a value in heroIdList, the matching key is returned;
        /// otherwise id comes back unchanged. For example, with heroIdList {"H1": "abc"},
        /// GetHeroId("abc") yields "H1" and GetHeroId("xyz") yields "xyz".
        /// </summary>
        private string GetHeroId(string id)
        {
            string key;
            if (heroIdList.ContainsValue(id) && heroIdList.TryGetKey(id, out key))
            {
                return key;
            }
            return id;
        }

        #endregion
    }
}
