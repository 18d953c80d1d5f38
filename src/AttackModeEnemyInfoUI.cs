/*
 * Shows the opponent's name, level, trophy stakes, guild, and remaining plunderable gold and
 * nectar during an attack. Update recomputes the remaining amounts each frame and redraws only
 * when they differ from the cached _prevGold and _prevNectar, which InitUI also seeds.
 */
using UnityEngine;

public class AttackModeEnemyInfoUI : PlayerInfoUI {

    public UILabel enemyNameLabel;
    public UILabel enemyLevelLabel;

    public UILabel guildNameLabel;
    public UITexture guildImage;

    public UILabel winTrophy;
    public UILabel loseTrophy;


    /// <summary>
    /// Remaining plunder is clamped at 0, so 500 plunderable and 600 plundered gold shows 0; the
    /// early return covers frames with no player or enemy data.
    /// </summary>
    protected override void Update()
    {
        Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
        if (playerData == null || playerData.enemyPlayerData == null)
        {
            return;
        }

        Player.PlayerData enemyPlayerData = playerData.enemyPlayerData;

        int _pGold = Mathf.Max(enemyPlayerData.bgData.totalPlunderableGold - enemyPlayerData.bgData.totalPlunderedGold, 0);
        if (_prevGold != _pGold)
        {
            _prevGold = _pGold;
            UpdateGoldUI(_prevGold);
        }

        int _pNectar = Mathf.Max(enemyPlayerData.bgData.totalPlunderableNectar - enemyPlayerData.bgData.totalPlunderedNectar, 0);
        if (_prevNectar != _pNectar)
        {
            _prevNectar = _pNectar;
            UpdateNectarUI(_prevNectar);
        }
    }

    /// <summary>
    /// Fills the name, level and win/lose trophy labels after the base enable logic, so
    /// enemyPlayerData must exist whenever the panel is enabled.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        enemyNameLabel.text = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.nickname;
        enemyLevelLabel.text = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.level.ToString();

        winTrophy.text = Main.instance.attackController.winTrophy.ToString();
        loseTrophy.text = Main.instance.attackController.loseTrophy.ToString();
    }

    /// <summary>
    /// Writes each amount straight into the first label under its tween object, including inactive
    /// labels, before the change check updates the UI. A guild uid above 0 shows the enemy's guild
    /// name and symbol; otherwise the no-guild display is used.
    /// </summary>
    protected override void InitUI()
    {
        int _pGold = Mathf.Max(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableGold - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold, 0);
        if (goldTween != null)
        {
            goldTween.GetComponentsInChildren<UILabel>(true)[0].text = _pGold.ToString();
        }
        if (_prevGold != _pGold)
        {
            _prevGold = _pGold;
            UpdateGoldUI(_prevGold);
        }

        int _pNectar = Mathf.Max(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableNectar - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar, 0);
        if (nectarTween != null)
        {
            nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = _pNectar.ToString();
        }
        if (_prevNectar != _pNectar)
        {
            _prevNectar = _pNectar;
            UpdateNectarUI(_prevNectar);
        }

        if (Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.guildUid > 0)
        {
            if (guildNameLabel != null)
            {
                guildNameLabel.text = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.guildName;
            }

            Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(
                guildImage, 
                Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.guildSymbol);
        }
        else
        {
            Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildNameLabel);
        }
    }
}
