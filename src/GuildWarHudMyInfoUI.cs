/*
 * Shows the local player's side of a guild-war HUD: gold and nectar bars, the destruction
 * percentage, and gems once the battle is over. During BATTLE, Update adds the plunder that
 * GuildWarHudEnemyInfoUI writes into the enemy GuildData to the player's stored totals. It caps
 * the sums at capacities captured in InitUI and redraws bars only on change. After WIN or LOSE
 * only the gem label is kept current. InitUI resets the destroyed-rate, gold and nectar caches to
 * -1 so those values are drawn again on start and on each re-enable.
 */
using UnityEngine;

public class GuildWarHudMyInfoUI : PlayerInfoUI
{
    public UILabel destoyedRateLabel;
    public UILabel destoyedRateTitleLabel;
    public GameObject winMessageGo;
    public UILabel winMessageLabel;

    /// <summary>
    /// Capacities are captured once per InitUI; Update clamps the combined totals to them but never
    /// rereads them.
    /// </summary>
    private int _currentNectarCapacity = 0;
    private int _currentGoldCapacity = 0;
    private float _prevDestroyedRate = 0f;

    /// <summary>
    /// Does not call the base Update, so exp, builders, troop and capacity labels are not refreshed
    /// during the war. States other than BATTLE, WIN and LOSE update nothing.
    /// </summary>
    protected override void Update()
    {
        if (Main.instance.guildAttackController.state == BattleController.StateType.BATTLE)
        {
            Player.PlayerData enemyPlayerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
            GuildData enemyGuildData = enemyPlayerData.guildData;

            // gold
            int tempGold = enemyGuildData.guildWarTotalPlunderedGold + Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
            // E.g. 3,700 plundered plus 50,000 stored with a 52,000 capacity draws 52,000. The bar
            // divides by _prevGoldCapacity, which InitUI set equal to this same captured capacity.
            tempGold = Mathf.Min(tempGold, _currentGoldCapacity);
            if (_prevGold != tempGold)
            {
                _prevGold = tempGold;
                UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
            }

            // nectar
            int tempNectar = enemyGuildData.guildWarTotalPlunderedNectar + Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            tempNectar = Mathf.Min(tempNectar, _currentNectarCapacity);
            if (_prevNectar != tempNectar)
            {
                _prevNectar = tempNectar;
                UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
            }

            // destroyed rate
            if (_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
            {
                _prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
                UpdateDestroyedRateUI(_prevDestroyedRate);
            }
        }
        else if (Main.instance.guildAttackController.state == BattleController.StateType.WIN ||
                 Main.instance.guildAttackController.state == BattleController.StateType.LOSE)
        {
            // gem
            int gem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
            // In WIN or LOSE only the gem count is watched; the bars keep their last values.
            if (_prevGem != gem)
            {
                _prevGem = gem;
                UpdateGemUI(_prevGem);
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void InitUI()
    {
        // Resetting the cache makes the current rate redraw on re-enable even if it equals the
        // rate last shown.
        _prevDestroyedRate = -1f;

        if (_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
        {
            _prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
            UpdateDestroyedRateUI(_prevDestroyedRate);
        }

        _currentGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
        if (_prevGoldCapacity != _currentGoldCapacity)
        {
            _prevGoldCapacity = _currentGoldCapacity;
            UpdateGoldMaxUI(_currentGoldCapacity);
        }

        _currentNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
        if (_prevNectarCapacity != _currentNectarCapacity)
        {
            _prevNectarCapacity = _currentNectarCapacity;
            UpdateNectarMaxUI(_currentNectarCapacity);
        }

        // gold
        _prevGold = -1;
        // With both caches at -1, the gold and nectar draws below run for any non-negative stored
        // total.
        _prevNectar = -1;

        int gold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;

        // The first child label of the tween is written directly with the stored total before
        // UpdateGoldUI tweens to it.
        if (goldTween != null)
        {
            UILabel[] goldLabels = goldTween.GetComponentsInChildren<UILabel>(true);
            goldLabels[0].text = gold.ToString();
        }

        if (_prevGold != gold)
        {
            _prevGold = gold;
            UpdateGoldUI(_prevGold);
            // The bar starts from the stored total alone; Update adds the plunder once the state
            // is BATTLE.
            UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
        }

        if (winMessageGo != null)
        {
            // The win message is hidden again on every init.
            winMessageGo.SetActive(false);
        }

        // nectar
        int nectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;

        if (nectarTween != null)
        {
            UILabel[] nectarLabels = nectarTween.GetComponentsInChildren<UILabel>(true);
            nectarLabels[0].text = nectar.ToString();
        }

        if (_prevNectar != nectar)
        {
            _prevNectar = nectar;
            UpdateNectarUI(_prevNectar);
            UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
        }

        // gem
        UpdateGemUI(Main.instance.myPlayerDataManager.playerData.basicData.gem);
    }

    /// <summary>
    /// Draws the given gold and nectar against the cached capacities without touching _prevGold or
    /// _prevNectar. The next BATTLE Update that computes a different total therefore overwrites
    /// them.
    /// </summary>
    public void SetResources(int gold, int nectar)
    {
        UpdateGoldUI(gold);
        UpdateGoldBarUI(gold, _prevGoldCapacity);
        UpdateNectarUI(nectar);
        UpdateNectarBarUI(nectar, _prevNectarCapacity);
    }

    /// <summary>
    /// Sets the shared guild attack HUD slider to a 0–1 fraction (e.g. 45 → 0.45) and this HUD's
    /// label to e.g. "45%". The slider reads _prevDestroyedRate, which both callers set to the
    /// argument just before calling.
    /// </summary>
    public void UpdateDestroyedRateUI(float destroyedRate)
    {
        NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>().destroyedRateBar.sliderValue = _prevDestroyedRate / 100f;
        destoyedRateLabel.text = string.Format("{0}%", destroyedRate);
    }
}
