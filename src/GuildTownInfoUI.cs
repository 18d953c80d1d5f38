/*
 * Displays the player's guild name, member count out of 50, free and total builders, star bar with
 * its maximum, guild symbol and gem count. InitUI fills everything on Start and on each re-enable.
 * Update polls the guild data every frame and redraws a field only when it differs from its cached
 * _prev value, so the tween, labels and texture change only when the data does. InitUI reads guild
 * data through guildDataManager.myGuildData, while Update reads it through myPlayerDataManager.
 */
using UnityEngine;

public class GuildTownInfoUI : MonoBehaviour
{
    public UILabel guildNameLabel;
    public UILabel guildMemberCountLabel;
    public UILabel totalBuildersLabel;
    public UILabel guildGemLabel;
    public UILabelTween starTween;
    public UISlider starBar;
    public UILabel starMaxLabel;
    public UITexture guildSymbol;
    public UILabel gemLabel;

    private bool _isStarted;

    /// <summary>
    /// The -1 values and "none" are starting values that differ from real data, so the first pass
    /// draws every cached field.
    /// </summary>
    private int _prevStar = -1;
    private int _prevStarCapacity = -1;
    private int _prevGem = -1;
    private int _prevBuilder = -1;
    private string _prevGuildSymbol = "none";

    protected virtual void Start()
    {
        InitUI();

        _isStarted = true;
    }

    protected virtual void OnEnable()
    {
        // Star and gem caches are reset to 0 before InitUI, so any nonzero value is redrawn on
        // re-enable; a value of exactly 0 skips the redraw.
        _prevGem = _prevStar = 0;
        if (_isStarted)
        {
            InitUI();
        }
    }

	protected void Update()
    {
        if (Main.instance.myPlayerDataManager.playerData == null)
            return;

        if (Main.instance.myPlayerDataManager.playerData.guildData == null)
            return;

        GuildData guildData = Main.instance.myPlayerDataManager.playerData.guildData;

        // The symbol texture is reloaded only when a non-null id differs from the last one loaded.
        if (guildData.guildTextureId != null && !_prevGuildSymbol.Equals(guildData.guildTextureId))
        {
            _prevGuildSymbol = guildData.guildTextureId;
            Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, _prevGuildSymbol);
        }

        guildNameLabel.text = guildData.guildName;
        guildMemberCountLabel.text = string.Format("{0}/{1}", guildData.memberCount, 50); ;

        // The label is rewritten only when the free-builder count changes; a change in the total
        // alone does not trigger it.
        if (_prevBuilder != Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders)
        {
            _prevBuilder = Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders;
            int totalBuilders = Main.instance.myPlayerDataManager.playerData.bgData.totalBuilders;
            totalBuildersLabel.text = string.Format("{0}/{1}", _prevBuilder, totalBuilders);
        }

        int totalStarCapacity = guildData.guildStarCapacity;
        bool starCapacityChanged = _prevStarCapacity != totalStarCapacity;
        // A capacity change also forces the star bar redraw below, even with an unchanged star
        // count. For example, 300 stars with capacity moving from 1000 to 1500 moves the slider
        // from 0.3 to 0.2.
        if (starCapacityChanged)
        {
            // The capacity is stored here; the star check below also fires when the capacity changed.
            _prevStarCapacity = totalStarCapacity;
            UpdateStarMaxUI(totalStarCapacity);
        }

        int starValue = guildData.guildStar;
        if (_prevStar != starValue || starCapacityChanged)
        {
            _prevStar = starValue;
            _prevStarCapacity = totalStarCapacity;

            UpdateStarBarUI(_prevStar, _prevStarCapacity);
        }

        int gemValue = guildData.guildGem;
        if (_prevGem != gemValue)
        {
            _prevGem = gemValue;
            UpdateGemUI(_prevGem);
        }  
    }

    protected virtual void InitUI()
    {
        if (Main.instance.myPlayerDataManager.playerData == null)
            return;

        if (Main.instance.myPlayerDataManager.playerData.guildData == null)
            return;

        GuildData guildData = Main.instance.guildDataManager.myGuildData.playerData.guildData;

        if (guildData.guildTextureId != null && !_prevGuildSymbol.Equals(guildData.guildTextureId))
        {
            _prevGuildSymbol = guildData.guildTextureId;
            Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, _prevGuildSymbol);
        }

        guildNameLabel.text = guildData.guildName;
        guildMemberCountLabel.text = string.Format("{0}/{1}", guildData.memberCount, 50); ;
        totalBuildersLabel.text = string.Format("{0}/{1}", Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders, Main.instance.myPlayerDataManager.playerData.bgData.totalBuilders);

        int totalStarCapacity = guildData.guildStarCapacity;
        if (_prevStarCapacity != totalStarCapacity)
        {
            UpdateStarMaxUI(totalStarCapacity);
        }

        int starValue = guildData.guildStar;
        // The first UILabel under the tween, inactive ones included, gets the star count directly,
        // so on setup the number appears at once rather than tweening.
        starTween.GetComponentsInChildren<UILabel>(true)[0].text = starValue.ToString();

        if (_prevStar != starValue || _prevStarCapacity != totalStarCapacity)
        {
            _prevStar = starValue;
            _prevStarCapacity = totalStarCapacity;

            UpdateStarBarUI(_prevStar, _prevStarCapacity);
        }

        int gemValue = guildData.guildGem;
        if (_prevGem != gemValue)
        {
            _prevGem = gemValue;
            UpdateGemUI(_prevGem);
        }  
    }

    protected void UpdateStarUI(int totalStar)
    {
        starTween.TweenTo(totalStar);
    }

    protected void UpdateStarMaxUI(int totalStarCapacity)
    {
        // The "#,0" format adds group separators in the current culture, so 12500 becomes "12,500"
        // with a comma-separated culture.
        starMaxLabel.text = "Max : " + totalStarCapacity.ToString("#,0");
    }

    protected void UpdateStarBarUI(int totalStar, int totalStarCapacity)
    {
        // With zero or negative capacity, both the tween and the slider are left untouched, which
        // avoids a division by zero.
        if (totalStarCapacity <= 0)
            return;

        UpdateStarUI(totalStar);

        // Fill ratio, for example 250 stars of 1000 gives 0.25.
        starBar.sliderValue = (float)totalStar / (float)totalStarCapacity;
    }

    protected void UpdateGemUI(int totalGem)
    {
        // The gem label is optional; without it gem updates are ignored.
        if (gemLabel == null)
            return;

        // Zero and negative counts both display as "0".
        if (totalGem <= 0)
        {
            gemLabel.text = "0";
        }
        else
        {
            gemLabel.text = totalGem.ToString("#,0");
        }
    }
}
