using System.Collections.Generic;

namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// One opponent found by the multi search, as the server's matching list gives it: status 1
    /// means the player lost to it and 2 means the player beat it.
    /// </summary>
    public class MultiSearchUserInfo
    {
        public int uid;
        public int status;
        public string nickname;
        public int level;
        public int trophy;
        public bool show_guild_name;
        public string guild_name;
        public int gold;
        public int nectar;
        public int aether;
        public int guild_troops;
        public int gold_scale;
        public int nectar_scale;
        public int aether_scale;
        public List<MultiSearchHeroInfo> heros;
    }
}
