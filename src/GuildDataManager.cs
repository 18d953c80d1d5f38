/*
 * Holds guild war state for the player's guild and its opponent as plain read-write properties;
 * nothing here validates, derives or persists values, so callers keep them consistent.
 */
using System;

public class GuildDataManager
{
    public GuildDataManager()
    {
    }

    public Player.Guild.GuildWarStatus guildWarStatus
    {
        set; get;
    }

    public Player.Guild.GuildWarGuildStatus guildWarGuildStatus
    {
        set; get;
    }

    public long guildWarNextTimestamp
    {
        set; get;
    }

    public bool isGuildWarRewardGet
    {
        set; get;
    }

    public Int32 currentGuildWarTicketCount
    {
        set; get;
    }

    public GuildData myGuildData
    {
        set; get;
    }

    public GuildData enemyGuildData
    {
        set; get;
    }
}
