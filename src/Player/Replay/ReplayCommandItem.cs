/*
 * Holds one recorded replay step and fills it from a dictionary whose keys match those written by
 * ReplayCommandBase.Serialize.
 */
namespace Player.Replay
{
    using System.Collections.Generic;

    public class ReplayCommandItem
    {
        public ReplayCommand logType;
        public float timeInSeconds;
        public string id;
        public string targetId;
        public object metadata;

        public void Deserialize(Dictionary<string, object> dic)
        {
            this.logType = (ReplayCommand)dic.GetInt("c");
            this.id = dic.GetString("id");
            this.targetId = dic.GetString("tid");
            this.timeInSeconds = dic.GetFloat("t");

            // A missing meta key leaves metadata null. Otherwise the value is kept in whatever
            // form the dictionary holds.
            dic.TryGetValue("meta", out this.metadata);
        }
    }
}
