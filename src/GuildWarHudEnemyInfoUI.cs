/*
 * Shows the opponent's side of a guild-war HUD: who is being attacked and how much gold and nectar
 * is still left to take. InitUI runs through the inherited Start/OnEnable path. It fills either
 * the fort panel (guild symbol and a localized guild-plus-fort title) or the protector panel
 * (level and localized name), then shows the full plunderable totals. Each frame, Update writes
 * the plundered amounts into the enemy GuildData from the destruction percentage. It redraws the
 * remaining amounts only when they differ from the inherited _prevGold and _prevNectar caches.
 */
using UnityEngine;

public class GuildWarHudEnemyInfoUI : PlayerInfoUI
{
    public UILabel enemyNameLabel;
    public UILabel enemyLevelLabel;
    public UILabel guildNameLabel;
    public UITexture guildImage;
    public GameObject protectorInfoGo;
    public GameObject FortInfoGo;

    /// <summary>
    /// Replaces the base Update entirely, so the player's own exp, capacities, builders and gems
    /// are not refreshed here. It returns early until both the local player data and its enemy are
    /// set.
    /// </summary>
    protected override void Update()
    {
        Player.PlayerData mePlayerData = Main.instance.myPlayerDataManager.playerData;
        if (mePlayerData == null || mePlayerData.enemyPlayerData == null)
            return;

        Player.PlayerData enemyPlayerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
        GuildData enemyGuildData = enemyPlayerData.guildData;

        // The plundered share is destroyedRate percent of the plunderable total, truncated toward
        // zero; e.g. rate 37 with 10,000 plunderable gold gives 0.37 × 10000 = 3700. The result is
        // stored on the enemy's GuildData, which GuildWarHudMyInfoUI.Update reads to add to the
        // local player's totals.
        enemyGuildData.guildWarTotalPlunderedGold = (int)((float)enemyPlayerData.bgData.destroyedRate / 100f * enemyGuildData.guildWarTotalPlunderableGold);
        enemyGuildData.guildWarTotalPlunderedNectar = (int)((float)enemyPlayerData.bgData.destroyedRate / 100f * enemyGuildData.guildWarTotalPlunderableNectar);

        // Remaining gold is clamped at zero, so a plundered amount above the plunderable one never
        // shows negative. The label tween restarts only when the value differs from the last one
        // drawn.
        int tempGolds = Mathf.Max(enemyGuildData.guildWarTotalPlunderableGold - enemyGuildData.guildWarTotalPlunderedGold, 0);
        if (_prevGold != tempGolds)
        {
            _prevGold = tempGolds;
            UpdateGoldUI(_prevGold);
        }

        int tempNectar = Mathf.Max(enemyGuildData.guildWarTotalPlunderableNectar - enemyGuildData.guildWarTotalPlunderedNectar, 0);
        if (_prevNectar != tempNectar)
        {
            _prevNectar = tempNectar;
            UpdateNectarUI(_prevNectar);
        }
    }

    /// <summary>
    /// Defers to PlayerInfoUI.OnEnable, which zeroes the gold and nectar caches and reruns InitUI
    /// on every enable after the first Start.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
    }

    /// <summary>
    /// Overrides the base InitUI without calling it, so the exp, trophy, league and troop labels
    /// are not drawn by this view.
    /// </summary>
    protected override void InitUI()
    {
        if (Main.instance.myPlayerDataManager.playerData == null || Main.instance.myPlayerDataManager.playerData.enemyPlayerData == null)
            return;

        // Plunderable totals are read here from guildDataManager.enemyGuildData, whereas Update
        // reads enemyPlayerData.guildData.
        GuildData enemyGuildData = Main.instance.guildDataManager.enemyGuildData;

        Player.Guild.GuildTownType guildTownType = Main.instance.guildAttackController.guildTownType;
        //guild fort
        if (guildTownType != Player.Guild.GuildTownType.NONE)
        {
            // Stays empty for any town type not listed in the switch, in which case the title is
            // formatted with an empty fort name.
            string fortName = string.Empty;
            switch (guildTownType)
            {
                case Player.Guild.GuildTownType.GUILD_TOWN:
                    fortName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_GuildTown);
                    break;
                case Player.Guild.GuildTownType.FORT_A:
                    fortName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortA);
                    break;
                case Player.Guild.GuildTownType.FORT_B:
                    fortName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortB);
                    break;
                case Player.Guild.GuildTownType.FORT_C:
                    fortName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortC);
                    break;
            }

            Player.PlayerData targetPlayerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;

            string guildName = targetPlayerData.basicData.guildName;
            guildImage.mainTexture = targetPlayerData.basicData.guildSymbolTexture;
            // isMyGuild selects a different localized title format; both receive the guild name as
            // {0} and the fort name as {1}.
            if (targetPlayerData.basicData.isMyGuild)
            {
                guildNameLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_MyGuildFortName), guildName, fortName);
            }
            else
            {
                guildNameLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_EnemyGuildFortName), guildName, fortName);
            }

            // Only one of the two panels is visible at a time: a fort hides the protector panel,
            // and the normal branch does the reverse.
            protectorInfoGo.SetActive(false);
            FortInfoGo.SetActive(true);
        }
        // normal
        else
        {
            Player.PlayerData enemyPlayerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;

            enemyLevelLabel.text = enemyPlayerData.basicData.level.ToString();

            // An enemy whose guildUid equals the local player's gets the my-guild name format;
            // both formats take the localized protector title and then the enemy nickname.
            if (enemyPlayerData.basicData.guildUid == Main.instance.myPlayerDataManager.playerData.basicData.guildUid)
            {
                enemyNameLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_MyGuildName), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_GuildProtectorName), enemyPlayerData.basicData.nickname);
            }
            else
            {
                enemyNameLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_EnemyGuildName), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_GuildProtectorName), enemyPlayerData.basicData.nickname);
            }

            protectorInfoGo.SetActive(true);
            FortInfoGo.SetActive(false);
        }

        // Shows the full plunderable amounts as the starting remainder; Update replaces them once
        // it computes a different remaining value.
        UpdateGoldUI(enemyGuildData.guildWarTotalPlunderableGold);
        UpdateNectarUI(enemyGuildData.guildWarTotalPlunderableNectar);
    }
}
