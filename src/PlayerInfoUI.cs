/*
 * Base HUD panel for the local player's profile and resources: name, level and exp, gold and
 * nectar with capacity bars, gems, free builders, troop housing, trophies and league. Update polls
 * the player data every frame and redraws each part only when it differs from its cached _prev
 * value. InitUI draws everything once on Start and on each later OnEnable. Subclasses override
 * Update, InitUI and the virtual Update*UI methods to reuse these caches and draw helpers. Update
 * and InitUI do nothing while the player data is null.
 */
using UnityEngine;

public class PlayerInfoUI : MonoBehaviour
{
    public UILabel playerId;
    public UILabel playerLevel;
    public UILabel playerExp;
    public UILabelTween goldTween;
    public UILabel goldMax;
    public UILabelTween nectarTween;
    public UILabel nectarMax;
    public UILabel gem;
    public UISlider playerExpBar;
    public UISlider goldBar;
    public UISlider nectarBar;
    public UILabel totalTroopCapacityLabel;
    public UILabel labelTotalBuilders;
    public UILabel trophyLabel;
    public UISprite leagueSprite;

    /// <summary>
    /// Holds the last exp table entry looked up by UpdatePlayerExp; each probe of the level loop
    /// overwrites it.
    /// </summary>
    protected Player.Basic.PlayerExpTable _playerExpTable;

    /// <summary>
    /// Set after the first Start. OnEnable runs before Start, so on the first enable Start does the
    /// drawing and only later enables rerun InitUI.
    /// </summary>
    private bool _isStarted = false;

    /// <summary>
    /// -1 means nothing drawn yet, so the first comparison against any non-negative value triggers
    /// a redraw.
    /// </summary>
    protected int _prevLevel = -1;
    protected int _prevExp = -1;
    protected int _prevGold = -1;
    protected int _prevNectar = -1;
    protected int _prevGem = -1;
    protected int _prevGoldCapacity = -1;
    protected int _prevNectarCapacity = -1;
    protected int _prevBuilder = -1;

    /// <summary>
    /// Last troop values shown, both starting at 0, so UpdateTroopCapacityUI draws nothing for a 0
    /// / 0 total until one value changes.
    /// </summary>
    private int _lastTotalTroopObjectHousingSpace = 0;
    private int _lastTotalTroopCapacity = 0;

    protected virtual void Update()
    {
        if(null == Main.instance.myPlayerDataManager.playerData)
            return;
        
        // player level & player exp
        int exp = Main.instance.myPlayerDataManager.playerData.basicData.exp;
        // An exp change redraws both level and bar, since UpdatePlayerExp derives the level from
        // exp.
        if (_prevExp != exp)
        {
            _prevExp = exp;
            UpdatePlayerExp();
        }

        // gold capacity
        int goldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
        // The max label updates here, but _prevGoldCapacity is only stored in the bar step below,
        // so a capacity change also redraws the bar.
        if (_prevGoldCapacity != goldCapacity)
        {
            UpdateGoldMaxUI(goldCapacity);
        }

        // nectar capacity
        int nectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
        if (_prevNectarCapacity != nectarCapacity)
        {
            UpdateNectarMaxUI(nectarCapacity);
        }

        // golds
        int gold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
        // A change in either the amount or the capacity redraws the bar and tweens the label.
        if (_prevGold != gold || _prevGoldCapacity != goldCapacity)
        {
            _prevGold = gold;
            _prevGoldCapacity = goldCapacity;
            UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
        }

        // nectar
        int nectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
        if (_prevNectar != nectar || _prevNectarCapacity != nectarCapacity)
        {
            _prevNectar = nectar;
            _prevNectarCapacity = nectarCapacity;
            UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
        }

        // builder
        if (_prevBuilder != Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders)
        {
            // Shows free builders over the total, e.g. "2/5". Only a change in the free count
            // triggers this, so a change in the total alone waits until the free count changes.
            _prevBuilder = Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders;
            int maxBuilder = Main.instance.myPlayerDataManager.playerData.bgData.totalBuilders;
            labelTotalBuilders.text = string.Format("{0}/{1}", _prevBuilder, maxBuilder);
        }

        // gem
        int gem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
        if (_prevGem != gem)
        {
            _prevGem = gem;
            UpdateGemUI(_prevGem);
        }

        // Capacity comes from buildController's player data while housing comes from
        // myPlayerDataManager; UpdateTroopCapacityUI applies its own change check.
        if (Main.instance.buildController.myPlayerData != null)
        {
            UpdateTroopCapacityUI(Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace, Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
        }
    }

    protected virtual void Start()
    {
        InitUI();

        _isStarted = true;
    }

    protected virtual void OnEnable()
    {
        if (null != playerId && null != Main.instance.myPlayerDataManager.playerData)
        {
            playerId.text = string.Format("{0}", Main.instance.myPlayerDataManager.playerData.basicData.nickname);
        }

        // Zeroing the caches makes InitUI redraw any non-zero gold and nectar on re-enable; a zero
        // amount with unchanged capacity is skipped.
        _prevNectar = _prevGold = 0;

        if (_isStarted == true)
        {
            InitUI();
        }
    }

    protected virtual void InitUI()
    {
        if(null == Main.instance.myPlayerDataManager.playerData)
            return;
        
        // player level & player exp
        UpdatePlayerExp();

        // gold capacity
        int goldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
        if (_prevGoldCapacity != goldCapacity)
        {
            UpdateGoldMaxUI(goldCapacity);
        }

        // nectar capacity
        int nectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
        if (_prevNectarCapacity != nectarCapacity)
        {
            UpdateNectarMaxUI(nectarCapacity);
        }

        // gold
        int gold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;

        // The tween's first child label is written directly with the stored total before the bar
        // update tweens toward the same value.
        if (goldTween != null)
        {
            UILabel[] goldLabels = goldTween.GetComponentsInChildren<UILabel>(true);
            goldLabels[0].text = gold.ToString();
        }

        if (_prevGold != gold || _prevGoldCapacity != goldCapacity)
        {
            _prevGold = gold;
            _prevGoldCapacity = goldCapacity;
            UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
        }

        // nectar
        int nectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;

        if (nectarTween != null)
        {
            UILabel[] nectarLabels = nectarTween.GetComponentsInChildren<UILabel>(true);
            nectarLabels[0].text = nectar.ToString();
        }

        if (_prevNectar != nectar || _prevNectarCapacity != nectarCapacity)
        {
            _prevNectar = nectar;
            _prevNectarCapacity = nectarCapacity;
            UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
        }

        // gem
        int gem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
        if (_prevGem != gem)
        {
            _prevGem = gem;
            UpdateGemUI(_prevGem);
        }

        if (Main.instance.buildController.myPlayerData != null)
        {
            UpdateTroopCapacityUI(Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace, Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
        }

        // The league index comes from the trophy count via GetMyLeagueTable and forms the sprite
        // name, e.g. league 3 → "Leaguemark_3_small".
        trophyLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.trophy.ToString();
        Player.Social.LeagueTable leagueTable;
        int league = Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(Main.instance.myPlayerDataManager.playerData.basicData.trophy, out leagueTable).league;
        leagueSprite.spriteName = "Leaguemark_" + league + "_small";

    }

    /// <summary>
    /// Finds the highest level whose accumulated exp the player has reached and draws progress
    /// toward the next one. It starts at the stored level + 1 and walks up the exp table, stepping
    /// back one level when exp falls short or stopping at the max level. At max level the bar is
    /// full and the label shows MAX.
    /// </summary>
    public void UpdatePlayerExp()
    {
        int myExp = Main.instance.myPlayerDataManager.playerData.basicData.exp;
        int nextLevel = Main.instance.myPlayerDataManager.playerData.basicData.level + 1;

        int realExp = 0;
        int needExp = 0;

        // When the stored level is already at max, the same value is passed as both real and
        // needed exp, which gives 100%.
        if ((nextLevel - 1) >= Player.Basic.BasicTable.instance.maxLevel)
        {
            // On the first call _playerExpTable may still be unset, so the max level entry is looked up.
            if (_playerExpTable == null)
            {
                Player.Basic.BasicTable.instance.playerExpTables.TryGetValue(Player.Basic.BasicTable.instance.maxLevel, out _playerExpTable);
            }
            realExp = _playerExpTable.accumulateExp;
            needExp = _playerExpTable.accumulateExp;

            nextLevel = Player.Basic.BasicTable.instance.maxLevel;
            UpdatePlayerExpBarUI(realExp, needExp);
            UpdatePlayerLevelUI(nextLevel);
            return;
        }

        // E.g. level 4, exp 1,200, accumulated 1,000 for level 5 and 1,500 for level 6: probe 5
        // passes, probe 6 fails, and nextLevel ends at 5. A missing table entry ends the loop on
        // that level, so the lookup below fails and nothing is drawn.
        while (Player.Basic.BasicTable.instance.playerExpTables.TryGetValue(nextLevel, out _playerExpTable))
        {
            if (myExp < _playerExpTable.accumulateExp)
            {
                nextLevel--;
                break;
            }
            if (nextLevel == Player.Basic.BasicTable.instance.maxLevel && myExp >= _playerExpTable.accumulateExp)
            {
                myExp = _playerExpTable.accumulateExp;
                break;
            }

            nextLevel++;
        }

        if (Player.Basic.BasicTable.instance.playerExpTables.TryGetValue(nextLevel, out _playerExpTable))
        {
            if (nextLevel >= Player.Basic.BasicTable.instance.maxLevel)
            {
                realExp = _playerExpTable.accumulateExp;
                needExp = _playerExpTable.accumulateExp;
                nextLevel = Player.Basic.BasicTable.instance.maxLevel;
            }
            else
            {
                // Progress within the reached level is the exp past its accumulated total over
                // that entry's needExp; e.g. 1200 − 1000 = 200 of needExp 500 → 40%.
                realExp = myExp - _playerExpTable.accumulateExp;
                needExp = _playerExpTable.needExp;
            }
            UpdatePlayerExpBarUI(realExp, needExp);
            UpdatePlayerLevelUI(nextLevel);
        }
    }

    public virtual void UpdatePlayerLevelUI(int currentLevel)
    {
        // Caches the level for subclasses; the label is written on every call regardless.
        if (_prevLevel != currentLevel)
        {
            _prevLevel = currentLevel;
        }

        playerLevel.text = currentLevel.ToString();
    }

    public virtual void UpdatePlayerExpUI(int currentPercent)
    {
        // Exactly 100 shows MAX, which the max-level paths produce by passing equal real and
        // needed values.
        if (currentPercent == 100)
        {
            playerExp.text = "MAX";
        }
        else
        {
            playerExp.text = currentPercent + "%";
        }
    }

    public virtual void UpdatePlayerExpBarUI(int realExp, int needExp)
    {
        if (realExp < 0)
        {
            return;
        }

        // The integer percent truncates, e.g. 199 of 200 → 99. Negative exp leaves both bar and
        // label unchanged.
        int percentage = (realExp * 100) / needExp;

        UpdatePlayerExpUI(percentage);
        playerExpBar.sliderValue = (float)realExp / (float)needExp;
    }

    public virtual void UpdateGoldUI(int totalGold)
    {
        goldTween.TweenTo(totalGold);
    }

    public virtual void UpdateGoldMaxUI(int totalGoldCapacity)
    {
        // "#,0" groups thousands with the current culture's separator, e.g. 1500000 → "Max :
        // 1,500,000".
        goldMax.text = "Max : " + totalGoldCapacity.ToString("#,0");
    }

    public virtual void UpdateGoldBarUI(int totalGold, int totalGoldCapacity)
    {
        // A non-positive capacity skips both the bar and the amount label.
        if (totalGoldCapacity <= 0f)
        {
            return;
        }

        UpdateGoldUI(totalGold);

        goldBar.sliderValue = (float)totalGold / (float)totalGoldCapacity;
    }

    public virtual void UpdateNectarUI(int totalNectar)
    {
        nectarTween.TweenTo(totalNectar);
    }

    public virtual void UpdateNectarMaxUI(int totalNectarCapacity)
    {
        nectarMax.text = "Max : " + totalNectarCapacity.ToString("#,0");
    }

    public virtual void UpdateNectarBarUI(int totalNectar, int totalNectarCapacity)
    {
        if (totalNectarCapacity <= 0f)
        {
            return;
        }

        UpdateNectarUI(totalNectar);

        nectarBar.sliderValue = (float)totalNectar / (float)totalNectarCapacity;
    }

    public virtual void UpdateGemUI(int totalGem)
    {
        // The gem label is optional on a given panel.
        if (gem == null)
        {
            return;
        }

        // Negative counts display as 0.
        if (totalGem <= 0)
        {
            gem.text = "0";
        }
        else
        {
            gem.text = totalGem.ToString("#,0");
        }
    }
    
    public virtual void UpdateTroopCapacityUI(int totalTroopObjectHousingSpace, int totalTroopCapacity)
    {
        if (_lastTotalTroopObjectHousingSpace != totalTroopObjectHousingSpace || _lastTotalTroopCapacity != totalTroopCapacity)
        {
            totalTroopCapacityLabel.text = string.Format("{0} / {1}", totalTroopObjectHousingSpace, totalTroopCapacity);

            // Full housing (equal counts) turns the label red; any other pair, including housing
            // above capacity, shows white.
            if (totalTroopObjectHousingSpace == totalTroopCapacity)
            {
                totalTroopCapacityLabel.color = Color.red;
            }
            else
            {
                totalTroopCapacityLabel.color = Color.white;
            }

            _lastTotalTroopObjectHousingSpace = totalTroopObjectHousingSpace;
            _lastTotalTroopCapacity = totalTroopCapacity;
        }
    }
}
