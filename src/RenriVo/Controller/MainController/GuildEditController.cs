/*
 * Sets up the guild editing mode. It stamps the last input time, makes this controller Main's
 * current controller in EDIT_GUILD mode with loading state LOADING, and builds two PlayerData
 * objects from the same server dictionary: a live one installed in the player data manager, and a
 * separate original copy. It then attaches guild data and passes the preset version and encoded
 * preset to the ActivateInterval coroutine.
 */
using System.Collections.Generic;

using UnityEngine;

using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;

using Player;
using Player.Guild;

namespace RenriVo.Controller.MainController
{
    public class GuildEditController : EditController
    {
        public GuildEditController()
        {
        }

        
        public GuildTownType townType { get; private set; }

        public override void Activate(Dictionary<string, object> playerDataDic, int serverPresetVer, string EncodedPresetData)
        {
            // Uses the server clock, not the device clock, so idle time is counted from the moment
            // of activation.
            JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            currentControllerType = ControllerType.EDIT;
            Main.instance.currentController = this;
            Main.instance.backButtonAction = null;
            TimerManager.instance.speed = 1f;
            Main.instance.gameMode = Main.GameModeType.EDIT_GUILD;
            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
            _showReloadingPopup = false;            

            #region FRIEND
            myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
            _originalPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
            Main.instance.myPlayerDataManager.playerData = myPlayerData;

            myPlayerData.Deserialize(playerDataDic);
            myPlayerData.ArrangeData();

            GuildData guildData = Main.instance.guildDataManager.myGuildData;
            // Guild data the guild data manager already holds is reused; only when there is none
            // is it built from this dictionary and stored.
            if (guildData == null)
            {
                guildData = new GuildData(myPlayerData);
                Main.instance.guildDataManager.myGuildData = guildData;

                guildData.Deserialize(playerDataDic);
                guildData.ArrangeData();
            }
            myPlayerData.SetGuildData(guildData);

            _originalPlayerData.Deserialize(playerDataDic);
            // The original copy arranges only its bgData, not the whole player data.
            _originalPlayerData.bgData.ArrangeData();
            #endregion            

            StartCoroutine(ActivateInterval(serverPresetVer, EncodedPresetData));
        }
    }
}
