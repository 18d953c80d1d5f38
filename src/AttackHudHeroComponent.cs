/*
 * Shows one hero's state on the attack HUD and lets the player wake a sleeping hero with gems.
 * Init sets the button sprites, face icon and level, then sets _isInit so Update starts running.
 * Each frame Update picks one of three displays: temple duty first, then sleep with a cooldown bar
 * and time, otherwise no state icon or bar. Process opens the wake-up popup for a sleeping hero.
 * FinishSleepNow recomputes the gem price when the player confirms and spends it.
 */
using UnityEngine;
using Player.Hero;
using LocalizationSystem;

public class AttackHudHeroComponent : MonoBehaviour
{
    public UISprite heroIconUi;
    public UILabel heroLevelLabelUi;
    public UISprite heroStateIconUi;
    public UILabel coolTimeLabelUi;
    public UISlider coolTimeProgressbarUi;
    public UIImageButton imageButton;

    
    const string HERO_BUTTON_NORMAL_NAME = "CommonButton_BigBase_NoShadow";
    const string HERO_BUTTON_NORMAL_PRESSED_NAME = "CommonButton_bigBase_NoShadow_Pressed";
    const string HERO_BUTTON_PRESET_NAME = "PanFace_GoodEvil";
    const string HERO_BUTTON_PRESET_PRESSED_NAME = "PanFace_Pain";
    const string SLEEP_HERO_SPRITE_NAME = "";
    const string DEFENSE_HERO_SPRITE_NAME = "";
    
    HeroObject _heroObject;
    AttackHud _attackHud;

    bool _isPresetHero;
    /// <summary>
    /// Stays false until Init has stored _heroObject, so Update does nothing before then.
    /// </summary>
    bool _isInit;

    AttackHud attackHud
    {
        get
        {
            if (_attackHud == null)
            {
                _attackHud = NguiController.instance.attackHud.GetComponent<AttackHud>();
            }
            return _attackHud;
        }
    }
    
    void Update()
    {
        // Each widget write below is guarded by a comparison, so values are set only when they
        // change.
        if (!_isInit)
            return;

        // A non-empty temple id takes priority over the sleeping state; the bar is hidden even if
        // the hero is also asleep.
        if (!string.IsNullOrEmpty(_heroObject.currentBgHeroTempleId))
        {
            // 방어 출전 상태
            if (!heroStateIconUi.gameObject.activeSelf)
                heroStateIconUi.gameObject.SetActive(true);
            if (heroStateIconUi.spriteName != SLEEP_HERO_SPRITE_NAME)
                heroStateIconUi.spriteName = SLEEP_HERO_SPRITE_NAME;
            if (coolTimeProgressbarUi.gameObject.activeSelf)
                coolTimeProgressbarUi.gameObject.SetActive(false);
        }
        else if (_heroObject.state == HeroState.SLEEPING)
        {
            if (!heroStateIconUi.gameObject.activeSelf)
                heroStateIconUi.gameObject.SetActive(true);
            if (heroStateIconUi.spriteName != DEFENSE_HERO_SPRITE_NAME)
                heroStateIconUi.spriteName = DEFENSE_HERO_SPRITE_NAME;
            if (!coolTimeProgressbarUi.gameObject.activeSelf)
            {
                coolTimeProgressbarUi.gameObject.SetActive(true);
            }
            long remainTime = TimerManager.instance.GetRemainingTime(_heroObject.GetSleepTimerID());
            // The bar fills as sleep runs out: with a coolTime of 600 and 150 remaining, it shows
            // 1 − 150/600 = 0.75. The remaining time and coolTime must be in the same unit.
            var sliderValue = 1.0f - (float)remainTime / (float)_heroObject.heroProductTable.coolTime;
            var coolTimeString = JWWW.instance.serverTimestamp.GetRemainingTimeToString((long)remainTime);
            if (coolTimeProgressbarUi.sliderValue != sliderValue)
                coolTimeProgressbarUi.sliderValue = sliderValue;
            if (coolTimeLabelUi.text != coolTimeString)
                coolTimeLabelUi.text = coolTimeString;
        }
        else
        {
            if (heroStateIconUi.gameObject.activeSelf)
                heroStateIconUi.gameObject.SetActive(false);
            if (coolTimeProgressbarUi.gameObject.activeSelf)
                coolTimeProgressbarUi.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        _attackHud = null;
    }

    public void Init(HeroObject heroObject, bool isPresetHero)
    {
        _isPresetHero = isPresetHero;
        imageButton.target.spriteName = _isPresetHero ? HERO_BUTTON_PRESET_NAME : HERO_BUTTON_NORMAL_NAME;
        imageButton.normalSprite = imageButton.hoverSprite = ( _isPresetHero ? HERO_BUTTON_PRESET_NAME : HERO_BUTTON_NORMAL_NAME);
        imageButton.pressedSprite = _isPresetHero ? HERO_BUTTON_PRESET_PRESSED_NAME : HERO_BUTTON_NORMAL_PRESSED_NAME;

        _heroObject = heroObject;
        heroIconUi.spriteName = heroObject.heroResourceTable.heroFaceTextureName;

        // Falls back to the default hero icon when the atlas has no sprite by the face name, so
        // the lookup below finds a sprite.
        UIAtlas.Sprite heroTexture = heroIconUi.atlas.GetSprite(heroIconUi.spriteName);
        if (heroTexture == null)
        {
            heroIconUi.spriteName = "HudBgMenuIcon_HeroDefault";
        }

        var grid = heroIconUi.atlas.GetSprite(heroIconUi.spriteName).outer;

        // Scales the icon to half its sprite's outer size, e.g. a 128 × 96 sprite gives a scale of
        // 64 × 48 with z 0.
        heroIconUi.transform.localScale = (Vector3.up * grid.height + Vector3.right * grid.width) * 0.5f;

        heroLevelLabelUi.text = heroObject.heroProductTable.level.ToString();
        
        // Set last, after _heroObject is assigned, because Update reads the hero as soon as this
        // is true.
        _isInit = true;
    }

    /// <summary>
    /// Clicks on a hero that is not sleeping do nothing.
    /// </summary>
    public void Process()
    {
        if (_heroObject.state == HeroState.SLEEPING)
        {
            FinishSleep();
        }
        else
            return;
    }

    public void FinishSleep()
    {
        // The price comes from the hero's remaining sleep time and is shown both in the
        // description and on the gem button.
        int gem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(TimerManager.instance.GetRemainingTime(_heroObject.GetSleepTimerID()));
        // 영웅을 잠에서 깨우시겠습니까?
        // %s을(를) 지금 잠에서 깨우시겠습니까? %d Gem를 사용합니다.
        TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
        popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_FinishSleep);
        popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Popup_FinishSleep_Desc), _heroObject.heroProductTable.name, gem.ToString());
        popupArg.resourceType = BasePopup.ResourceType.GEM;
        popupArg.firstButtonText = gem.ToString();
        popupArg.firstButtonClickHandler = FinishSleepNow;
        popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        popupArg.secondButtonClickHandler = CancelFinishSleepNow;
        PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg);
    }

    void FinishSleepNow(object arg)
    {
        PopupManager.instance.Dequeue();

        // Recomputed rather than reused, because the remaining time keeps shrinking while the
        // popup is open.
        int gem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(TimerManager.instance.GetRemainingTime(_heroObject.GetSleepTimerID()));
        // UseGem reports whether the gems could be spent; the hero wakes only then, otherwise a
        // not-enough-gem message is shown.
        if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(gem))
        {
            _heroObject.FinishSleepNow();
        }
        else
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughGem), 5);
        }
    }

    void CancelFinishSleepNow(object arg)
    {
        PopupManager.instance.Dequeue();
    }

}
