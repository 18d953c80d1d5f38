/*
 * Drives one deploy button in the battle HUD, for either a troop type or a hero. Init configures
 * the button: heroes get a face, level and grade-specific sprite set, and troops get a star level
 * and are shown only while their count is positive. isPressed and isEnabled swap sprites and
 * effects, and UpdateTroopCount keeps the count label current. Process sends a click to the
 * controller for the current Main.gameMode. It clears that controller's isPressActiveButton, sets
 * its selectedHero for hero buttons, then calls its OnDeployButtonClick.
 */
using UnityEngine;
using Player.Troop;
using Player.Hero;
using LocalizationSystem;
using RenriVo.Controller;

namespace RenriVo.GUI.Components;

public class AttackDeployButton : MonoBehaviour {

    const string BUTTON_PRESET_NAME = "CommonButton_BigBase_NoShadow";
    const string BUTTON_PRESSED_PRESET_NAME = "CommonButton_BigBase_NoShadow_Pressed";

    public GameObject selectEffect;
    
    public UITexture heroThumb;
    public UILabel remainTroopCountLabel;
    public UISprite remainTroopCountImage;
    public UISprite troopImage;
    public UISprite deployButtonImage;
    public UILabel levelLabel;
    public HeroGradeComponent heroGradeComponent;
    public GameObject heroRevivalButton;

    public string activateTroopSpriteName;
    public string deactivateTroopSpriteName;
    
    /// <summary>
    /// Set only on the troop path of Init, so hero buttons keep the value the field already had.
    /// </summary>
    bool _isPresetTroop;

    public TroopType deployTroopType;    
    public HeroObject currentHeroObject;
    
    UIImageButton _uiButton;

    
    /// <summary>
    /// Looks up the UIImageButton on this object on first use and caches it; OnDestroy clears the
    /// cache.
    /// </summary>
    public UIImageButton uiButton
    {
        get
        {
            if (_uiButton == null)
            {
                _uiButton = GetComponent<UIImageButton>();
            }
            return _uiButton;
        }

    }

    string _buttonName = string.Empty;    

    /// <summary>
    /// Caches gameObject.name on first read. This happens in SetActive before any renaming, so
    /// "Back_" is never added twice: "Archer" becomes "Back_Archer" and then "Archer" again.
    /// </summary>
    public string buttonName
    {
        get
        {
            if(string.IsNullOrEmpty(_buttonName))
            {
                _buttonName = gameObject.name;
            }
            return _buttonName;
        }
    }

    bool _isEnabled;
    bool _isPressed;    
    
    /// <summary>
    /// Start as the preset names. Init's hero path overwrites them by grade, and isPressed reads
    /// them for buttons that are not preset troops.
    /// </summary>
    string BUTTON_PRESSED_NAME = BUTTON_PRESSED_PRESET_NAME;
    string BUTTON_NAME = BUTTON_PRESET_NAME;

    public bool isEnabled
    {
        set
        {
            // Hero buttons ignore the value and leave _isEnabled unchanged; only the select effect
            // is hidden.
            if (deployTroopType == TroopType.HERO)
            {
                selectEffect.SetActive(false);
            }
            else
            {                
                _isEnabled = value;
                remainTroopCountLabel.gameObject.SetActive(_isEnabled);
                remainTroopCountImage.gameObject.SetActive(_isEnabled);
                // The troop sprite swaps only when both sprite names are set; the count widgets
                // above are toggled either way.
                if (string.IsNullOrEmpty(activateTroopSpriteName) || string.IsNullOrEmpty(deactivateTroopSpriteName))
                    return;                
                troopImage.spriteName = _isEnabled ? activateTroopSpriteName : deactivateTroopSpriteName;
            }
        }
        get
        {
            // Reading the property also reapplies the troop sprite for the current state.
            if (troopImage != null)
                troopImage.spriteName = _isEnabled ? activateTroopSpriteName : deactivateTroopSpriteName;

            return _isEnabled;
        }
    }

    public bool isPressed
    {
        set
        {
            // Visuals below are reapplied even when the value is unchanged, so setting it again
            // refreshes the sprites.
            if (value != _isPressed)
            {
                _isPressed = value;
            }
            if (selectEffect != null)
            {
                selectEffect.SetActive(_isPressed);
            }

            if (!_isPresetTroop)
            {
                // The pressed look becomes the resting sprite while selected. pressedSprite gets
                // the opposite name, so pressing a selected button shows the unpressed look.
                uiButton.target.spriteName = _isPressed ? BUTTON_PRESSED_NAME : BUTTON_NAME;
                uiButton.normalSprite = uiButton.hoverSprite = _isPressed ? BUTTON_PRESSED_NAME : BUTTON_NAME;
                uiButton.pressedSprite = !_isPressed ? BUTTON_PRESSED_NAME : BUTTON_NAME;
                uiButton.target.MakePixelPerfect();
            }
            else
            {
                // Preset troops always use the fixed preset names, not the grade-based ones, and
                // get a fixed orange tint.
                uiButton.target.spriteName = _isPressed ? BUTTON_PRESSED_PRESET_NAME : BUTTON_PRESET_NAME;
                uiButton.normalSprite = uiButton.hoverSprite = _isPressed ? BUTTON_PRESSED_PRESET_NAME : BUTTON_PRESET_NAME;
                uiButton.pressedSprite = !_isPressed ? BUTTON_PRESSED_PRESET_NAME : BUTTON_PRESET_NAME;
                uiButton.target.color = new Color(1f, 0.56078434f, 0f, 1f);
                uiButton.target.MakePixelPerfect();
            }
        }
        get
        {
            return _isPressed;
        }
    }

    void OnDestroy()
    {
        _uiButton = null;
    }

    /// <summary>
    /// Marks this button as pressed first, then resets isPressActiveButton only in attack,
    /// training, guild attack and Hades modes; defense modes skip that step.
    /// </summary>
    public void Process()
    {
        isPressed = true;

        if (Main.instance.gameMode == Main.GameModeType.ATTACK
            || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
        {
            Main.instance.attackController.isPressActiveButton = false;
        }
        else if (Main.instance.gameMode == Main.GameModeType.TRAINING)
        {
            Main.instance.trainingController.isPressActiveButton = false;
        }
        else if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
        {
            Main.instance.guildAttackController.isPressActiveButton = false;
        }
        else if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
        {
            Main.instance.hadesMissionController.isPressActiveButton = false;
        }

        // For a hero, selectedHero is assigned before OnDeployButtonClick runs below. Any mode
        // other than guild attack, training or Hades, including the defense modes, writes it to
        // attackController.
        if (deployTroopType == TroopType.HERO)
        {
            if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
            {
                
                Main.instance.guildAttackController.selectedHero = currentHeroObject;
            }
            else if (Main.instance.gameMode == Main.GameModeType.TRAINING)
            {
                Main.instance.trainingController.selectedHero = currentHeroObject;
            }
            else if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
            {
                Main.instance.hadesMissionController.selectedHero = currentHeroObject;
            }
            else
                Main.instance.attackController.selectedHero = currentHeroObject;
        }

        // Modes not listed here dispatch nothing.
        switch (Main.instance.gameMode)
        {
            case Main.GameModeType.ATTACK:
            case Main.GameModeType.ATTACK_MISSION:
                Main.instance.attackController.OnDeployButtonClick(deployTroopType, _isPresetTroop);
                break;
            case Main.GameModeType.TRAINING:
                Main.instance.trainingController.OnDeployButtonClick(deployTroopType, _isPresetTroop);
                break;
            case Main.GameModeType.DEFENSE:
            case Main.GameModeType.DEFENSE_MISSION:
                Main.instance.defenseMissionController.defenseHud.OnDeployButtonClick(deployTroopType, _isPresetTroop);
                break;
            case Main.GameModeType.GUILD_ATTACK:
                Main.instance.guildAttackController.OnDeployButtonClick(deployTroopType, _isPresetTroop);
                break;
            case Main.GameModeType.HADES_MISSION:
                Main.instance.hadesMissionController.OnDeployButtonClick(deployTroopType, _isPresetTroop);
                break;
        }
    }

    /// <summary>
    /// Sets up a hero button for the given hero.
    /// </summary>
    public bool Init(HeroObject heroObject)
    {
        // Hero buttons need no troop count, level or preset flag, so zeros and false are passed.
        return Init(0, 0, false, TroopType.HERO, heroObject);
    }

    public bool Init(int troopCount, int level, bool isPresetTroop, TroopType troopType, HeroObject heroObject = null)
    {
        bool isAvailable = false;

        deployTroopType = troopType;

        if (deployTroopType == TroopType.HERO)
        {
            // A null hero leaves the face, level and sprites as they were, but the button still
            // resets to unpressed and reports success.
            currentHeroObject = heroObject;

            if (heroObject != null)
            {
                heroThumb.mainTexture = heroObject.heroProductTable.heroResourceTable.heroFaceTexture;
                heroThumb.MakePixelPerfect();
                // Re-centres the face at the button origin, 0.5 units closer on z.
                heroThumb.transform.localPosition = Vector3.zero + new Vector3(0, 0, -0.5f);
                levelLabel.text = string.Format("Lv{0}", heroObject.level);
                
                int grade = heroObject.heroProductTable.grade;

                // Grades 6, 5 and 4 use their own sprite set, with pressed names built by
                // appending "_Pressed". Every other grade uses the no-rim sprite with the preset
                // pressed sprite.
                switch (grade)
                {
                    case 6:
                        uiButton.target.spriteName = BUTTON_NAME = "CommonButton_BigBase_Hero";
                        uiButton.normalSprite = "CommonButton_BigBase_Hero";
                        uiButton.hoverSprite = "CommonButton_BigBase_Hero";
                        uiButton.pressedSprite = BUTTON_PRESSED_NAME = uiButton.normalSprite + "_Pressed";
                        uiButton.disabledSprite = "CommonButton_BigBase_Hero";
                        break;
                    case 5:
                        uiButton.target.spriteName = BUTTON_NAME = "CommonButton_BigBase_HeroSilver";
                        uiButton.normalSprite = "CommonButton_BigBase_HeroSilver";
                        uiButton.hoverSprite = "CommonButton_BigBase_HeroSilver";
                        uiButton.pressedSprite = BUTTON_PRESSED_NAME = uiButton.normalSprite + "_Pressed";
                        uiButton.disabledSprite = "CommonButton_BigBase_HeroSilver";
                        break;
                    case 4:
                        uiButton.target.spriteName = BUTTON_NAME = "CommonButton_BigBase_HeroBronze";
                        uiButton.normalSprite = "CommonButton_BigBase_HeroBronze";
                        uiButton.hoverSprite = "CommonButton_BigBase_HeroBronze";
                        uiButton.pressedSprite = BUTTON_PRESSED_NAME = uiButton.normalSprite + "_Pressed";
                        uiButton.disabledSprite = "CommonButton_BigBase_HeroBronze";
                        break;
                    default:
                        uiButton.target.spriteName = BUTTON_NAME = "CommonButton_BigBase_NoRim_normal";
                        uiButton.normalSprite = "CommonButton_BigBase_NoRim_normal";
                        uiButton.hoverSprite = "CommonButton_BigBase_NoRim_normal";
                        uiButton.pressedSprite = BUTTON_PRESSED_NAME = BUTTON_PRESSED_PRESET_NAME;
                        uiButton.disabledSprite = "CommonButton_BigBase_NoRim_normal";
                        break;
                }
                uiButton.target.MakePixelPerfect();
                heroGradeComponent.Init(heroObject.heroProductTable, true);
            }

            // Applies the sprite names just chosen through isPressed's not-pressed branch.
            isPressed = false;
            return true;
        }
        else
            _isPresetTroop = isPresetTroop;

        // A troop button is usable only with at least one troop; the same flag drives isEnabled,
        // SetActive and the object's visibility, and is returned.
        isAvailable = troopCount > 0;
        isEnabled = isAvailable;
        SetActive(isAvailable);

        string levelString = string.Empty;

        // The troop level shows as stars, one per level: level 3 gives "***", and 0 gives an empty
        // label.
        for (int i = 0; i < level; ++i)
        {
            levelString += "*";
        }

        levelLabel.text = levelString;

        gameObject.SetActive(isAvailable);
        return isAvailable;
    }

    void SetActive(bool active)
    {
        // A preset troop with no units is disabled and hidden at once, without renaming or
        // toggling its parts.
        if((_isPresetTroop && !active))
        {
            uiButton.isEnabled = false;
            gameObject.SetActive(false);
            return;
        }

        // Unavailable buttons are renamed with a "Back_" prefix; buttonName keeps the first name
        // it read.
        if (active)
            gameObject.name = buttonName;
        else
            gameObject.name = "Back_" + buttonName;

        levelLabel.gameObject.SetActive(active);
        deployButtonImage.gameObject.SetActive(active);
        remainTroopCountLabel.gameObject.SetActive(active);
        uiButton.isEnabled = active;
    }

    public void UpdateTroopCount(int troopCount)
    {
        // Enables the button only for a positive count; the label shows the count with an x
        // prefix, e.g. 7 shows "x7" and 0 shows "x0".
        isEnabled = troopCount > 0 ? true : false;
        remainTroopCountLabel.text = string.Format("x{0}",troopCount);
    }

    public void ShowHeroRevivalButton()
    {
        heroRevivalButton.SetActive(true);
    }

    public void HideHeroRevivalButton()
    {
        heroRevivalButton.SetActive(false);
    }

    /// <summary>
    /// Greys the hero's face out (a dead hero) or shows it in its own colours again.
    /// </summary>
    public void ChangeHeroFaceThumb(bool isGray)
    {
        heroThumb.color = isGray ? Color.gray : Color.white;
    }

    /// <summary>
    /// Disables the button and clears the count label.
    /// </summary>
    public void UpdateTroopCount()
    {
        isEnabled = false;
        remainTroopCountLabel.text = string.Empty;
    }
}
