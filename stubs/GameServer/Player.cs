// Stand-in for the game's server (a game server is not rebuilt): one player's state, kept in memory.
using System.Collections.Generic;

namespace GameServer
{
    public sealed class Player
    {
        public long uid;
        public string gid;
        public string sid;

        // The player's state in the form of /game/readall's reply data (tutorialData, bgData, troopData, ...):
        // what the program sends for the server to keep is kept here, and the reads answer from it.
        public Dictionary<string, object> state = new Dictionary<string, object>();

        // The action logs that /sync/sync_gamedata brought, in the order they came, and the highest "seq" among them
        // (readall gives it back as "lastSeq", so the program numbers its next logs on from it).
        public List<object> actionLogs = new List<object>();
        public long lastSeq;

        // Server time (Unix milliseconds) of the last login, 0 before the first.
        public long lastLogin;
    }
}
