using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace RenriVo.Base
{
    /// <summary>
    /// Build settings of the game, read once from the JSON text resource "RenriVoSettings"
    /// (for example {"skipTutorial": false, "showMissionShop": true}). A missing resource or key
    /// leaves the setting off.
    /// </summary>
    public class RenriVoSettings
    {
        public bool skipTutorial { get; private set; }
        public bool showMissionShop { get; private set; }

        public void Load()
        {
            TextAsset textAsset = Resources.Load("RenriVoSettings") as TextAsset;
            if (textAsset == null)
            {
                return;
            }

            Dictionary<string, object> dic = Json.Deserialize(textAsset.text) as Dictionary<string, object>;
            if (dic == null)
            {
                return;
            }

            if (dic.ContainsKey("skipTutorial"))
            {
                skipTutorial = dic.GetBool("skipTutorial");
            }

            if (dic.ContainsKey("showMissionShop"))
            {
                showMissionShop = dic.GetBool("showMissionShop");
            }
        }
    }
}
