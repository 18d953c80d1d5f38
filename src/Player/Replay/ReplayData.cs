/*
 * Turns a ReplayRecordData, whose battle snapshots are held as JSON strings, into parsed
 * dictionaries ready for replay. The constructor runs Initialize once. After that the snapshot
 * properties can only be set inside the class, while battle time and fever mode stay writable.
 */
using System.Collections.Generic;
using MiniJSON;
using Player.Replay;

namespace Player.Replay
{
    /// <summary>
    /// This is a structure class for storing required information for the battle replaying.
    /// This information will be saved in the server whenever a player battles with an enemy.
    /// </summary>
    public class ReplayData
    {
        public ReplayData(ReplayRecordData data)
        {
            Initialize(data);
        }

        #region Fields

        #endregion

        #region Properties

        public Dictionary<string, object> attackerTroopData { get; private set; }
        public Dictionary<string, object> attackerHeroData { get; private set; }
        public Dictionary<string, object> defenderHeroData { get; private set; }
        public Dictionary<string, object> defenderBgData { get; private set; }
        public Dictionary<string, object> defenderTroopData { get; private set; }
        public List<ReplayCommandBase> replayCommands { get; private set; }
        public List<string> deployedHeroObjectIds { get; private set; }
        public Dictionary<string, object> attackerGuildBuffData { get; private set; }
        public Dictionary<string, object> defenderGuildBuffData { get; private set; }

        public float battleTimeInSeconds { get; set; }
        public bool feverMode { get; set; }
        #endregion

        #region Instance Methods

        /// <summary>
        /// If data is null, every property stays at its default, so the dictionaries and lists are
        /// null. Any Json.Deserialize result that is not a JSON object becomes null through the
        /// as-cast instead of throwing.
        /// </summary>
        private void Initialize(ReplayRecordData data)
        {
            if (data == null)
                return;

            attackerTroopData = Json.Deserialize(data.attackerTroopDataSnapshot) as Dictionary<string, object>;
            attackerHeroData = Json.Deserialize(data.attackerHeroDataSnapshot) as Dictionary<string, object>;
            defenderHeroData = Json.Deserialize(data.defenderHeroDataSnapshot) as Dictionary<string, object>;
            defenderBgData = Json.Deserialize(data.defenderBgDataSnapshot) as Dictionary<string, object>;

            defenderTroopData = Json.Deserialize(data.defenderTroopDataSnapshot) as Dictionary<string, object>;

            // Guild buff snapshots are optional. When the string is null or empty, the matching
            // dictionary is left null instead of being parsed.
            if (!string.IsNullOrEmpty(data.attackerGuildBuffSnapShot))
            {
                attackerGuildBuffData = Json.Deserialize(data.attackerGuildBuffSnapShot) as Dictionary<string, object>;
            }
            if (!string.IsNullOrEmpty(data.defenderGuildBuffSnapShot))
            {
                defenderGuildBuffData = Json.Deserialize(data.defenderGuildBuffSnapShot) as Dictionary<string, object>;
            }

            // The command list and the deployed hero ids are the same list instances as in the
            // record, not copies, so a change made through either object is seen by both.
            replayCommands = data.replayCommandList;

            battleTimeInSeconds = data.battleTimeInSeconds;
            feverMode = data.feverMode;
            deployedHeroObjectIds = data.deployedHeroObjectIds;
        }

        #endregion
    }
}
