/*
 * Records one deployed hero by its hero table id and owner id. It converts to and from a two-key
 * dictionary, which BattleLog nests under DEPLOY_HEROINFO and GuildAttackLog reads from its heroes
 * list.
 */
using RenriVo.Base;
using System.Collections.Generic;
using System.Text;

namespace Player.BattleLog
{
    public class DeployedHeroInfo
    {
        public string heroProductTableID;
        public string ownerID;
        
        public Dictionary<string, object> Serialize()
        {
            return new Dictionary<string, object>()
            {
                {"HEROPRODUCTTABLEID", heroProductTableID},
                {"OWNERID", ownerID}
            };
        }

        public void Deserialize(Dictionary<string, object> dic)
        {
            heroProductTableID = dic.GetString("HEROPRODUCTTABLEID");
            ownerID = dic.GetString("OWNERID");
        }
    }
    
}
