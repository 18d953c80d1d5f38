/*
 * Binds one hero to a list-row widget in the auto-place window and keeps its sleep indicators in
 * step with that hero. Init stores the hero and finds the HeroListComponent on the given object.
 * It then draws the face, level and grade, and turns the row into a checkbox whose click is sent
 * by name to this GameObject. When the hero starts out sleeping, Update polls each frame until the
 * hero leaves that state, refreshing the remaining-time and cost labels while the finish-sleep
 * panel is shown. The finish-sleep click charges gems for the remaining time that Update last
 * recorded.
 */
using UnityEngine;
using Player.Hero;

public class HeroAutoPlaceWindowHeroComponent : MonoBehaviour {
    private HeroObject _buttonHeroObject = null;
    public HeroObject buttonHeroObject {
        get {
            return _buttonHeroObject;
        }
    }

    private HeroListComponent _heroListComponent = null;
    public HeroListComponent heroListComponent {
        get {
            return _heroListComponent;
        }
    }

    private Vector3 _heroGradeGridLocalPositionBackup = Vector3.zero;
    private Vector3 _heroGradeGridLocalScaleBackup = Vector3.one;
    public GameObject finishSleepGo = null;
    public UILabel remainedCoolTimeLabel = null;
    public UILabel finishCostLabel = null;

    /// <summary>
    /// Only Init sets this, and only for a sleeping hero; Update clears it once the hero wakes, so
    /// polling stops for good and a later sleep is not tracked unless Init runs again.
    /// </summary>
    private bool _checkHeroSleepStateRequired = false;

    public void Init(HeroObject buttonHeroObject, GameObject heroComponent) {
        if (buttonHeroObject == null) { return; }
        // A repeat Init may pass a null heroComponent and keep the list component found earlier;
        // the call is ignored only when neither exists.
        if (_heroListComponent == null && heroComponent == null) { return; }

        _buttonHeroObject = buttonHeroObject;

        if (heroComponent != null) {
            _heroListComponent = heroComponent.GetComponent<HeroListComponent>();
        }

        // GetComponent gives null when the object has no HeroListComponent; returning here keeps
        // the hero but draws nothing, and since the sleep flag stays unset, Update does no work.
        if (_heroListComponent == null) {
            return;
        }

        if (_buttonHeroObject.state == HeroState.SLEEPING) {
            _checkHeroSleepStateRequired = true;
        }

        // Both calls dereference _heroListComponent without checks, so they must come after it has
        // been resolved above.
        CreateButtonLayout();
        CreateRadiobutton();
    }

    private void CreateButtonLayout() {
        _heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
        _heroListComponent.mainTexture.MakePixelPerfect();
        // The name label shows the level, so level 12 gives "Lv12".
        _heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);
        _heroListComponent.heroGradeComponent.Init(_buttonHeroObject.heroProductTable, true);

        _heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);

        if (finishSleepGo != null) {
            finishSleepGo.SetActive(_buttonHeroObject.state == HeroState.SLEEPING);
        }
    }

    public void CreateRadiobutton() {
        _heroListComponent.imageButtonGo.SetActive(false);
        _heroListComponent.checkboxGo.SetActive(true);

        if (_buttonHeroObject.state == HeroState.SLEEPING) {
            _heroListComponent.sleepingGo.SetActive(true);
        }
        else {
            _heroListComponent.sleepingGo.SetActive(false);
        }

        // The prefab is expected to hold the background sprite at child 0 and the checked sprite
        // at child 1.
        UISprite backgroundSprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
        UISprite checkedSpite = _heroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();
        // For the three named grades the checked sprite is the background name plus "_Pressed";
        // any other grade gets a fixed pair of names.
        switch (_buttonHeroObject.heroProductTable.grade) {
        case HeroProductTable.HeroGrade.RED:
            backgroundSprite.spriteName = "CommonButton_BigBase_Hero";
            checkedSpite.spriteName = backgroundSprite.spriteName + "_Pressed";
            break;
        case HeroProductTable.HeroGrade.GOLD:
            backgroundSprite.spriteName = "CommonButton_BigBase_HeroSilver";
            checkedSpite.spriteName = backgroundSprite.spriteName + "_Pressed";
            break;
        case HeroProductTable.HeroGrade.SILVER:
            backgroundSprite.spriteName = "CommonButton_BigBase_HeroBronze";
            checkedSpite.spriteName = backgroundSprite.spriteName + "_Pressed";
            break;
        default:
            backgroundSprite.spriteName = "CommonButton_BigBase_NoRim_normal";
            checkedSpite.spriteName = "CommonButton_BigBase_NoShadow_Pressed";
            break;
        }

        // UIButtonMessage dispatches by method name to the target GameObject, so the handler's
        // name must match this string.
        UIButtonMessage buttomMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
        buttomMessage.target = this.gameObject;
        buttomMessage.functionName = "OnClickPlaceListButton";
        buttomMessage.trigger = UIButtonMessage.Trigger.OnClick;
    }

    private void OnClickFinishSleepButton() {
        // The cost uses _lastRemainingTime, the value Update last put on the labels, so the charge
        // matches the cost shown rather than the live timer.
        var need_gem_count = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(_lastRemainingTime);
        // Holding exactly the needed amount is enough.
        var isEnoughGem = (Main.instance.myPlayerDataManager.playerData.basicData.gem >= need_gem_count);

        if (isEnoughGem == true) {
            Main.instance.myPlayerDataManager.playerData.basicData.UseGem(need_gem_count);
            _buttonHeroObject.FinishSleepNow();
            NetworkManager.instance.RequestActionLogHero(_buttonHeroObject, ActionLogType.HERO_COOLTIME_IMMEDIATE);
            finishSleepGo.SetActive(false);
        }
        else {
            PopupHelper.instance.NeedGemPopup();
        }
    }

    void OnDestroy() {
        if (_buttonHeroObject == null) { return; }

        _heroListComponent = null;
    }

    /// <summary>
    /// This starts at 0, so the first nonzero time that Update reads differs from it and fills the
    /// labels.
    /// </summary>
    private long _lastRemainingTime = 0L;
    void Update() {
        if (_buttonHeroObject == null) { return; }

        if (_checkHeroSleepStateRequired == true) {
            if (_buttonHeroObject.state != HeroState.SLEEPING) {
                _checkHeroSleepStateRequired = false;
                _heroListComponent.sleepingGo.SetActive(false);
                if (finishSleepGo != null) { finishSleepGo.SetActive(false); }
            }
            else {
                // The timer is read only while the finish-sleep panel is visible.
                if (finishSleepGo != null && finishSleepGo.activeSelf == true) {
                    var remainTime = TimerManager.instance.GetRemainingTime(_buttonHeroObject.GetSleepTimerID());

                    // The labels are rebuilt only when the value changes: reading 120 and then 120
                    // again skips the second rebuild and saves string work on that frame.
                    if (remainTime != _lastRemainingTime) {
                        _lastRemainingTime = remainTime;
                        remainedCoolTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime);
                        finishCostLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainTime).ToString();
                    }
                }
            }
        }
    }
}
