/*
 * Shows the result of a hero enhancement: before and after stats, one icon per consumed material,
 * the jackpot tier with its bonus percent, and an animated experience bar. Init reads
 * InitArguments, fills the labels, spawns the UI hero and hides the OK button, name and grade.
 * Once EnhanceResultAnimationCallback runs, it reveals those parts, builds the jackpot text and
 * sets _isAnimationDone, which is the only thing that lets Update animate the bar. The bar wraps
 * once per level gained, then eases to the final percent. OnClickOkButton then leaves the window.
 */
using Player.Common.Interface;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroEnhanceResultWindow : BaseWindow
{
// Fields
private const float BAR_UP_SPEED = 2f;
public GameObject animationIconPrefab;
public GameObject enhanceAnimationGroupGo;
public GameObject okButtonGo;
public GameObject premiumJackpotGo;
public GameObject[] jackpotGos;
public UILabel jackpotLabel;
public GameObject eventGo;
public GameObject vipGo;
public UILabel vipJackpotLabel;
public UILabel beforeLevelLabel;
public UILabel beforeHpLabel;
public UILabel beforeProgressLabel;
public UILabel beforeDamageLabel;
public UILabel afterLevelLabel;
public UILabel afterHpLabel;
public UILabel afterProgressLabel;
public UILabel afterDamageLabel;
public UISprite beforeEnhanceExpBarSprite;
public UISprite afterEnhanceExpBarSprite;
public Transform heroModel;
public UILabel heroNameLabel;
public HeroGradeComponent heroGradeComponent;
private Player.Hero.HeroObject _targetHero;
private string _jackpotId;
private bool _isAnimationDone;
/// <summary>
/// The level the bar must count up to, taken from the after-enhance level.
/// </summary>
private int _barUpLimit;
/// <summary>
/// The level the bar currently represents; it starts at the before level and rises by one each time
/// the bar wraps.
/// </summary>
private int _barUpCounter;
/// <summary>
/// Fill amount per second during the level-up phase, scaled by _barUpTimer.
/// </summary>
private float _barUpSpeed;
private float _barUpTimer;
/// <summary>
/// The final fill fraction shown once every gained level has been counted.
/// </summary>
private float _barEndValue;
private HeroEnhanceResultWindow.InitArguments initArgs;

// Methods
public override void Init(object windowInitArg)
{
    base.Init(windowInitArg);
    // Any other argument type leaves the window with only the base initialisation.
    if((windowInitArg is HeroEnhanceResultWindow.InitArguments) == false)
    {
            return;
    }
    this.initArgs = (HeroEnhanceResultWindow.InitArguments)windowInitArg;
    HeroEnhanceWindow.HeroInfoContainer beforeInfo = this.initArgs.beforeEnhanceHeroInfo;
    HeroEnhanceWindow.HeroInfoContainer afterInfo = this.initArgs.afterEnhanceHeroInfo;
    Player.Hero.HeroObject targetHeroObject = this.initArgs.targetHeroObject;
    List<IHeroEnhanceMaterial> materials = this.initArgs.materialHeroObjects;
    this._jackpotId = this.initArgs.jackpotId;
    // With no materials nothing below runs: no sound, labels, UI hero or bar state.
    if(materials.Count() == 0)
    {
            return;
    }
    if(Settings.instance.sound && AudioController.IsValidAudioID("HeroLevelUp"))
    {
            AudioController.Play("HeroLevelUp");
    }
    
    this.okButtonGo.SetActive(false);
    this.heroNameLabel.gameObject.SetActive(false);
    this.heroGradeComponent.gameObject.SetActive(false);
    this.heroGradeComponent.Init(targetHeroObject.heroProductTable, true);
    this._targetHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(this.heroModel.gameObject, targetHeroObject.heroProductTable, targetHeroObject.id, true);
    // Material i drives child i of enhanceAnimationGroupGo, so the group needs at least as many
    // children as there are materials.
    for(int index = 0; index < materials.Count; index++)
    {
        GameObject iconGo = this.enhanceAnimationGroupGo.transform.GetChild(index).gameObject;
        AnimationIcon animationIcon = iconGo.GetComponent<AnimationIcon>();
        animationIcon.Init(materials[index]);
        iconGo.SetActive(true);
    }
    
    this.premiumJackpotGo.SetActive(false);
    // Truncates to two decimals, e.g. 0.12345 becomes 1234.5, is floored to 1234 and shows as
    // 12.34%.
    this.beforeProgressLabel.text = string.Format("{0}%", Mathf.Floor(beforeInfo.barPercent * 10000f) / 100f);
    this.beforeLevelLabel.text = string.Format("Lv{0}", beforeInfo.level);
    this.beforeHpLabel.text = string.Format("HP : {0}", beforeInfo.hp);
    this.beforeDamageLabel.text = string.Format("Damage : {0}", beforeInfo.dmg);
    this.afterLevelLabel.text = string.Format("[FFAA00]Lv{0}[-]", afterInfo.level);
    this.afterHpLabel.text = string.Format("[FFAA00]HP : {0}[-]", afterInfo.hp);
    this.afterDamageLabel.text = string.Format("[FFAA00]Damage : {0:0}[-]", afterInfo.dmg);
    this.afterProgressLabel.text = string.Format("{0}%", Mathf.Floor(afterInfo.barPercent * 10000f) / 100f);
    this.beforeEnhanceExpBarSprite.fillAmount = beforeInfo.barPercent;
    // The after bar also starts at the before value so the animation continues from the old
    // progress.
    this.afterEnhanceExpBarSprite.fillAmount = beforeInfo.barPercent;
    this._isAnimationDone = false;
    this._barUpLimit = afterInfo.level;
    this._barUpCounter = beforeInfo.level;
    this._barEndValue = afterInfo.barPercent;
    this._barUpTimer = 1f;
    // Speed equals the number of levels gained, e.g. level 5 to 8 gives 3 fills per second, so
    // each wrap takes about a third of a second and the wrapping phase lasts about one second.
    if((this._barUpLimit - this._barUpCounter) > 0)
    {
            this._barUpSpeed = afterInfo.level - beforeInfo.level;
        return;
    }
    
    this._barUpSpeed = 0.5f;
}
public override void Close()
{
    base.Close();
    this.heroGradeComponent.gameObject.SetActive(false);
    if(this._targetHero != null)
    {
        this._targetHero.DestroyHeroGo();
    }
    
    if((this.enhanceAnimationGroupGo != null) && (this.enhanceAnimationGroupGo.transform != null))
    {
        for(int index = 0; index < this.enhanceAnimationGroupGo.transform.childCount; index++)
        {
            this.enhanceAnimationGroupGo.transform.GetChild(index).gameObject.SetActive(false);
        }
    }
}
private void Update()
{
    // Stays idle until EnhanceResultAnimationCallback sets the flag.
    if(this._isAnimationDone == false)
    {
            return;
    }
    
    // All gained levels have been counted, so only the final fill remains.
    if(this._barUpCounter >= this._barUpLimit)
    {
            // A counter above the limit never animates.
            if(this._barUpCounter != this._barUpLimit)
    {
            return;
    }
    
        if(this.afterEnhanceExpBarSprite.fillAmount < this._barEndValue)
    {
            // Fixed rate of one full bar per second, e.g. reaching 0.6 from empty takes 0.6 s; any
            // overshoot is clamped on the next frame.
            this.afterEnhanceExpBarSprite.fillAmount = this.afterEnhanceExpBarSprite.fillAmount + (1f * Time.deltaTime);
        return;
    }
    
        this.afterEnhanceExpBarSprite.fillAmount = this._barEndValue;
        // Clearing the flag ends the animation, so later frames return at once.
        this._isAnimationDone = false;
        if(this._targetHero.isMaxLevel == false)
    {
            return;
    }
    
        // A max-level hero shows MAX and a full bar instead of the percent.
        this.afterProgressLabel.text = "MAX";
        this.afterEnhanceExpBarSprite.fillAmount = 1f;
        return;
    }
    
    this.afterEnhanceExpBarSprite.fillAmount = this.afterEnhanceExpBarSprite.fillAmount + ((this._barUpSpeed * this._barUpTimer) * Time.deltaTime);
    if(this.afterEnhanceExpBarSprite.fillAmount < 1f)
    {
            return;
    }
    
    // A full bar wraps to empty and counts one level; any fill beyond 1 is discarded. The sound
    // plays once per wrap.
    this.afterEnhanceExpBarSprite.fillAmount = 0f;
    this._barUpCounter = this._barUpCounter + 1;
    if(Settings.instance.sound == false)
    {
            return;
    }
    
    if(AudioController.IsValidAudioID("CollectGold") == false)
    {
            return;
    }
    
    AudioController.Play("CollectGold");
}
public void OnClickOkButton()
{
    if(this._targetHero != null)
    {
        // At max level the player is told the cap and sent back to HeroManageWindow.
        if(this._targetHero.isMaxLevel)
    {
        NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_MaxLevelEnhanceHero), this._targetHero.maxLevel), 5f);
        WindowManager.instance.PopWindow(typeof(HeroManageWindow));
        return;
    }
    
        WindowManager.instance.PopWindow(null);
        // Otherwise the enhance window is refreshed for the same hero id so its stats match the
        // result.
        WindowManager.instance.GetWindow<HeroEnhanceWindow>().UpdateEnhanceWindowUI(this._targetHero.id);
        return;
    }
    
    // No UI hero was created, as when Init returned early, so the window just closes.
    WindowManager.instance.PopWindow(null);
}
private void EnhanceResultAnimationCallback()
{
    this.okButtonGo.SetActive(true);
    this.heroNameLabel.gameObject.SetActive(true);
    this.heroNameLabel.text = this._targetHero.heroProductTable.name;
    this.heroGradeComponent.gameObject.SetActive(true);
    this.premiumJackpotGo.SetActive(true);
    this._targetHero.compHeroObject.PlayAniUIAction();
    // The position of each table in this list selects both the matching jackpotGos entry and the
    // switch case below.
    List<Player.Hero.HeroEnchantJackpotTable> jackpotTables = Player.Hero.HeroTable.instance.heroEnchantJackpotTables.Values.ToList();
    int jackpotIndex = 0;
    int bonusPercent = 0;
    // Each entry up to the match is hidden and the match is shown; break leaves jackpotIndex on
    // the matching table.
    for(; jackpotIndex < jackpotTables.Count; jackpotIndex++)
    {
        this.jackpotGos[jackpotIndex].SetActive(false);
        if(this._jackpotId == jackpotTables[jackpotIndex].id)
        {
            this.jackpotGos[jackpotIndex].SetActive(true);
            break;
        }
    }
    
    // The total bonus adds the table ratio, the active event rate and, for premium, the VIP bonus,
    // e.g. 20 + 10 + 5 shows 35.
    bonusPercent = jackpotTables[jackpotIndex].expRatioPercentage;
    EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_HEROENCHANTBONUS, null);
    bonusPercent = bonusPercent + appliedEvent.rate;
    Animator jackpotAnimator = this.premiumJackpotGo.GetComponent<Animator>();
    // Without an Animator this returns before _isAnimationDone is set, so Update never animates
    // the bar.
    if(jackpotAnimator == null)
    {
        return;
    }
    
    Player.Vip.VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
    Player.Vip.VipRewardTable vipRewardTable = Player.Vip.VipTable.instance.GetVipRewardTable(vipData.grade);
    // The VIP bonus counts toward the percent whenever a reward table exists for a premium
    // enhance, whatever isVipEffectOn says.
    if((vipRewardTable != null) && this.initArgs.isPremium)
    {
        this.vipJackpotLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroEnhanceResultWindow_VipEffect), vipRewardTable.heroEnhanceExpBonus);
        bonusPercent = bonusPercent + vipRewardTable.heroEnhanceExpBonus;
    }
    
    // Indices 0 to 3 map to the None, Small, Big and Huge triggers and texts; any other index
    // leaves the label unchanged.
    switch(jackpotIndex)
    {
        case 0:
            jackpotAnimator.SetTrigger("None");
            this.jackpotLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultNone);
            break;
        case 1:
            jackpotAnimator.SetTrigger("Small");
            this.jackpotLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultSmall);
            break;
        case 2:
            jackpotAnimator.SetTrigger("Big");
            this.jackpotLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultBig);
            break;
        case 3:
            jackpotAnimator.SetTrigger("Huge");
            this.jackpotLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultHuge);
            break;
    }
    
    // The ratio text is added only for a positive total.
    if(bonusPercent > 0)
    {
        this.jackpotLabel.text = this.jackpotLabel.text + string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroLevelUpWindow_ResultRatio), bonusPercent);
    }
    
    // The VIP marker needs the effect switched on, a positive bonus and a premium enhance.
    this.vipGo.SetActive(vipData.isVipEffectOn && (vipRewardTable != null) && (vipRewardTable.heroEnhanceExpBonus > 0) && this.initArgs.isPremium);
    // The event marker shows only when an applied event has an id.
    this.eventGo.SetActive(appliedEvent.eventId != null);
    this._isAnimationDone = true;
}

/// <summary>
/// Passed to Init as windowInitArg; materialHeroObjects must be non-null because Init counts it
/// before any check.
/// </summary>
public struct InitArguments
{
    public HeroEnhanceWindow.HeroInfoContainer beforeEnhanceHeroInfo;
    public HeroEnhanceWindow.HeroInfoContainer afterEnhanceHeroInfo;
    public bool isPremium;
    public Player.Hero.HeroObject targetHeroObject;
    public List<IHeroEnhanceMaterial> materialHeroObjects;
    public string jackpotId;
}
}
