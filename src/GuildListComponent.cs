/*
 * Represents one guild in a guild list. GuildListInfo is filled from a server dictionary and
 * handed to Init, which shows the name, open or closed type, logo, member count and total
 * trophies, and places the info button after the name. The info button opens the local player's
 * own guild in GuildJoinUserWindow on its info tab, reusing an open window when there is one. Any
 * other guild opens in GuildInfoWindow by uid.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GuildListComponent : MonoBehaviour {
    public GameObject infoButton;
    public UILabel guildnameLabel;
    public UILabel trophyLabel;
    public UILabel guildStatusLabel;
    public UILabel guildTypeLabel;
    public UITexture guildIconTexture;
    GuildListInfo _guildListInfo;
    /// <summary>
    /// Member cap shown in the status label. It is not taken from the guild info, so 12 members
    /// reads "12/50".
    /// </summary>
    int _maxMemberCount = 50;

    /// <summary>
    /// Plain data for one list entry; each field keeps its current value for any key the server
    /// dictionary lacks.
    /// </summary>
    public class GuildListInfo {
        public long guildUid;
        public string guildName;
        public string guildDesc;
        public int guildRank;
        public Player.Guild.GuildType guildType;
        public int memberCount;
        public int totalTrophy;
        public int requiredTrophy;
        public string guildTextureId;

        /// <summary>
        /// Looks the logo up in the social table by texture id; an empty id and an id with no table
        /// entry both give null.
        /// </summary>
        public Texture2D guildSymbolTexture
        {
            get
            {
                if (string.IsNullOrEmpty(guildTextureId)) return null;

                Player.Social.GuildLogoTable guildLogoTable;
                Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(guildTextureId, out guildLogoTable);
                if(guildLogoTable != null) {
                    return guildLogoTable.logoTexture;
                }

                return null;
            }
        }

        /// <summary>
        /// Each key is optional and read only when present. Calling this twice on the same object
        /// keeps earlier values for keys the second dictionary omits.
        /// </summary>
        public void DeserializeGuildListInfo(Dictionary<string, object> dic) {
            if(dic.ContainsKey("uid")) {
                guildUid = dic.GetLong("uid");
            }
            if(dic.ContainsKey("name")) {
                guildName = dic.GetString("name");
            }
            if(dic.ContainsKey("desc")) {
                guildDesc = dic.GetString("desc");
            }
            if(dic.ContainsKey("type")) {
                // Any type string other than "public", compared case-insensitively, counts as
                // private: "Public" gives PUBLIC and "closed" gives PRIVATE.
                string type = dic.GetString("type");
                if(type.ToLower().Equals("public")) {
                    guildType = Player.Guild.GuildType.PUBLIC;
                }
                else {
                    guildType = Player.Guild.GuildType.PRIVATE;
                }
            }
            if(dic.ContainsKey("numMembers")) {
                memberCount = dic.GetInt("numMembers");
            }
            if(dic.ContainsKey("totalTrophy")) {
                totalTrophy = dic.GetInt("totalTrophy");
            }
            if(dic.ContainsKey("condition")) {
                // The required trophy count comes from a nested condition dictionary. A condition
                // that is not a dictionary, or has no trophy key, leaves requiredTrophy unchanged.
                Dictionary<string, object> conditionDic = dic.GetObject("condition") as Dictionary<string, object>;
                if(conditionDic != null && conditionDic.ContainsKey("trophy") ) {
                    requiredTrophy = conditionDic.GetInt("trophy");
                }
            }
            if(dic.ContainsKey("rank")) {
                guildRank = dic.GetInt("rank");
            }
            if(dic.ContainsKey("symbol")) {
                guildTextureId = dic.GetString("symbol");
            }
        }
    }

    public void Init(GuildListInfo info) {
        _guildListInfo = info;
        guildnameLabel.text = _guildListInfo.guildName;
        // The enum name is lower-cased and compared with "public", so PUBLIC selects the open text
        // and PRIVATE the closed one.
        if (_guildListInfo.guildType.ToString().ToLower().Equals("public"))
        {
            guildTypeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open);
        }
        else
        {
            guildTypeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed);
        }
        
        Player.Social.GuildLogoTable guildLogoTable = null;
        // Like the guildSymbolTexture property, this skips the lookup when there is no id. If no
        // logo is found, the texture already on the row stays in place.
        if (!string.IsNullOrEmpty(_guildListInfo.guildTextureId))
            Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(_guildListInfo.guildTextureId, out guildLogoTable);
        if ( guildLogoTable != null )
        {
            guildIconTexture.mainTexture = guildLogoTable.logoTexture;
        }

        // Member count over the fixed cap, e.g. 12 members reads "12/50".
        guildStatusLabel.text = string.Format("{0}/{1}", _guildListInfo.memberCount.ToString(), _maxMemberCount);
        trophyLabel.text = _guildListInfo.totalTrophy.ToString();

        // The button's x is the name label's x plus the button's scaled width plus the name
        // label's scaled text width.
        float infoButtonSidePivot = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
        float infoButtonPivot = guildnameLabel.transform.localPosition.x + infoButtonSidePivot + (guildnameLabel.transform.localScale.x * guildnameLabel.relativeSize.x);
        infoButton.transform.localPosition = new Vector3(infoButtonPivot, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
    }

    void OnClickInfoButton()
    {
        // The guildUid > 0 test keeps a player with no guild from matching an entry whose uid is
        // also 0.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 && _guildListInfo.guildUid == Main.instance.myPlayerDataManager.playerData.basicData.guildUid)
        {
            // An already open member window just switches to its info tab; otherwise a new one is
            // pushed with the info tab preselected.
            GuildJoinUserWindow guildJoinUserWindow = WindowManager.instance.GetWindow<GuildJoinUserWindow>();
            if (guildJoinUserWindow != null)
            {
                guildJoinUserWindow.OnClickInfoTabButton();
            }
            else
            {
                GuildJoinUserWindow.InitArguments guildJoinWindowInitArguments= new GuildJoinUserWindow.InitArguments();
                guildJoinWindowInitArguments.setGuildInfoTab = true;
                WindowManager.instance.PushWindow<GuildJoinUserWindow>(guildJoinWindowInitArguments, true);
            }
        }
        else
        {
            WindowManager.instance.PushWindow<GuildInfoWindow>(_guildListInfo.guildUid, true);    
        }
    }
}
