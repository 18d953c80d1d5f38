/*
 * Keeps the player's tutorial-completion flag and writes it to and reads it from a key/value
 * dictionary, along with a version number. The flag's key goes through OptimizationKeyTable on
 * both save and load, while VER is stored under its literal name.
 */
using System.Collections.Generic;

using RenriVo.Base;

namespace Player
{
    public class TutorialData : BaseData
    {
        public bool isTutorialComplete { get; set; }

        public TutorialData(PlayerData playerData)
        {
            this.playerData = playerData;
            // Version starts at 100 and is replaced by a stored VER when Deserialize finds one.
            this.version = 100;
        }

        public override void ArrangeData()
        {
        }

        public override void ResetGamePlayData()
        {
        }

        public override Dictionary<string, object> Serialize()
        {
            // Serialize and Deserialize must build the completion key the same way, through
            // GetReplaceKey, or a saved flag will not be found on load.
            return new Dictionary<string, object>()
            {
                { OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"), this.isTutorialComplete },
                { "VER", this.version },
            };
        }

        public override void Deserialize(Dictionary<string, object> data)
        {
            // A missing key leaves the flag as it is, which is false on a fresh instance.
            if (data.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE")))
            {
                this.isTutorialComplete = data.GetBool(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"));
            }

            if (data.ContainsKey("VER"))
                this.version = data.GetInt("VER");
        }
    }
}
