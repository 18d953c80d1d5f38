/*
 * Shows the next-battle cost screen: the gem and nectar prices before and after discount, the
 * player's current gem and nectar, and the troops returned by GetDeadDeployedTroopObjects grouped
 * by type. A revive item checkbox sets the shown gem price to 0. Init fills everything from its
 * InitArguments and the player data held by Main, then shows or hides the transfer controls and
 * fever effect depending on WindowType. The first button passes the checkbox state to its handler
 * once per Init. The second button and the back key pop the window and then pass the stored
 * argument to the second handler. The transfer button opens the donation window unless donation
 * troops are already prepared.
 */
using UnityEngine;
using LocalizationSystem;
using System.Collections.Generic;
using Player;
using Player.Hero;
using Player.Troop;
using RenriVo.Base;

/// <summary>
/// guild attack next battle window.
/// </summary>
public class GuildAttackNextBattleWindow : BaseWindow
{
    #region Enum
    /// <summary>
    /// window window type.
    /// </summary>
    public enum WindowType
    {
        /// <summary>
        /// attack result.
        /// </summary>
        ATTACK_BATTLE_RESULT,
        
        /// <summary>
        /// special mission result.
        /// </summary>
        SPECIAL_MISSION_RESULT,
        
        /// <summary>
        /// attack mission result.
        /// </summary>
        ATTACK_MISSION_RESULT,
        
        /// <summary>
        /// deffence mission result.
        /// </summary>
        DEFENSE_MISSION_RESULT,
        
        /// <summary>
        /// guild battle window type.
        /// </summary>
        GUILD_BATTLE_RESULT
    }
    #endregion
    #region Delegate
    /// <summary>
    /// first button click delegate.
    /// </summary>
    /// <param name="arg">argument.</param>
    public delegate void FirstButtonClickDelegate (object arg);

    /// <summary>
    /// second button click delegate.
    /// </summary>
    /// <param name="arg">argument.</param>
    public delegate void SecondButtonClickDelegate (object arg);

    /// <summary>
    /// first button click event.
    /// </summary>
    public event FirstButtonClickDelegate firstButtonClickHandler;

    /// <summary>
    /// second button click event.
    /// </summary>
    public event SecondButtonClickDelegate secondButtonClickHandler;
    #endregion
    #region MonoBehaviour Delegate
    /// <summary>
    /// revive item check box.
    /// </summary>
    public UICheckbox reviveItemCheckBox;

    /// <summary>
    /// item type label.
    /// </summary>
    public UILabel reviveItemLabel;

    /// <summary>
    /// gem label.
    /// </summary>
    public UILabel beforeGemLabel;

    /// <summary>
    /// nectar label.
    /// </summary>
    public UILabel beforeNectarLabel;

    /// <summary>
    /// gem line.
    /// </summary>
    public UISprite beforeGemLine;

    /// <summary>
    /// nectar line.
    /// </summary>
    public UISprite beforeNectarLine;

    /// <summary>
    /// after gem label.
    /// </summary>
    public UILabel afterGemLabel;

    /// <summary>
    /// after nectar label.
    /// </summary>
    public UILabel afterNectarLabel;

    /// <summary>
    /// first button.
    /// </summary>
    public UIImageButton firstButton;

    /// <summary>
    /// second button.
    /// </summary>
    public UIImageButton secondButton;

    /// <summary>
    /// first button label.
    /// </summary>
    public UILabel firstButtonLabel;

    /// <summary>
    /// fever label obj
    /// </summary>
    public GameObject feverDescLabelObj;
    /// <summary>
    /// obtaining guild point label.
    /// </summary>
    public UILabel obtainingNectarLabel;

    /// <summary>
    /// obtaining gem label.
    /// </summary>
    public UILabel obtainingGemLabel;

    /// <summary>
    /// trophy grid.
    /// </summary>
    public UIGrid draggableGrid;

    /// <summary>
    /// hero component.
    /// </summary>
    public GameObject heroComponentPrefab;

    /// <summary>
    /// troop component.
    /// </summary>
    public GameObject troopComponentPrefab;
    #endregion
    /// <summary>
    /// The fever mode effect go.
    /// </summary>
    public GameObject feverModeEffectGo;
    /// <summary>
    /// The transfer button.
    /// </summary>
    public UIImageButton transferButton;
    /// <summary>
    /// The transfer dim button.
    /// </summary>
    public GameObject transferDimButton;
    /// <summary>
    /// The transfer background go.
    /// </summary>
    public GameObject transferBackgroundGo;

    /// <summary>
    /// The default discount label.
    /// </summary>
    public UILabel defaultDiscountLabel;
    /// <summary>
    /// Set inactive by every Init.
    /// </summary>
    public GameObject discountGo;
    public UILabel discountLabel;
    #region private seriallize fields

    /// <summary>
    /// second delegate param.
    /// </summary>
    private object _secondDelegateParam;
    
    private int _totalDiscountRate;

    /// <summary>
    /// The discounted gem price from the arguments, kept so that unchecking the revive box can
    /// restore afterGemLabel after it was set to 0. It is assigned only when afterGemLabel exists.
    /// </summary>
    private int _afterGem;
    #endregion

    #region privat fields
         
    /// <summary>
    /// init arguments.
    /// </summary>
    public class InitArguments
    {
        /// <summary>
        /// gem and nectar are the prices before discount, each shown with a line sprite sized to
        /// its label. discountGem and discountNectar are the amounts shown after discount. gem must
        /// also be above 0 for the revive box to be enabled, and it is the value the red-label
        /// check compares against.
        /// </summary>
        public int gem;
        public int discountGem;
        public int nectar;
        public int discountNectar;
        /// <summary>
        /// Invoked by OnClickFirstButton with the revive checkbox state as its argument.
        /// </summary>
        public GuildAttackNextBattleWindow.FirstButtonClickDelegate firstButtonClickHandler;
        public object firstButtonArg;
        public GuildAttackNextBattleWindow.SecondButtonClickDelegate secondButtonClickHandler;
        public object secondButtonArg;
        /// <summary>
        /// Initial state of the revive checkbox. UseReviveItem writes the box's state back here
        /// when the player holds a revive item.
        /// </summary>
        public bool isReviveItemChecked;
        public GuildAttackNextBattleWindow.WindowType windowType;
    }

    private InitArguments _initArgs;

    /// <summary>
    /// Set when the first handler fires and cleared only by Init, so the first button fires at most
    /// once per Init.
    /// </summary>
    private bool _isNextBattleButtonClicked;

    /// <summary>
    /// init first button label color.
    /// </summary>
    private Color _firstButtonColor;
    #endregion

    #region public methods

    /// <summary>
    /// init window.
    /// </summary>
    /// <param name="arg">arguments.</param>
    public override void Init (object arg)
    {
        base.Init (arg);

        // Any other argument type stops here, leaving every label and button below as it was
        // before.
        if (arg is InitArguments == false) {
            return;
        }

        this._initArgs = (InitArguments)arg;

        if (this.afterGemLabel != null) {
            this.afterGemLabel.text = this._initArgs.discountGem.ToString ();
            this._afterGem = this._initArgs.discountGem;
        }
   
        if (this.beforeGemLabel != null) {
            this.beforeGemLabel.text = this._initArgs.gem.ToString ();
            if (this.beforeGemLine != null) {
                // The line's x scale becomes the label's rendered width plus 15. For example,
                // relativeSize.x 3 at a label scale of 20 gives 3 × 20 + 15 = 75.
                this.beforeGemLine.transform.localScale = new Vector3 (
                    this.beforeGemLabel.relativeSize.x * this.beforeGemLabel.transform.localScale.x + 15f,
                    this.beforeGemLine.transform.localScale.y,
                    this.beforeGemLine.transform.localScale.z);
            }
        }

        if (this.afterNectarLabel != null) {
            this.afterNectarLabel.text = this._initArgs.discountNectar.ToString ();
        }

        if (this.beforeNectarLabel != null) {
            this.beforeNectarLabel.text = this._initArgs.nectar.ToString ();
            if (this.beforeNectarLine != null) {
                this.beforeNectarLine.transform.localScale = new Vector3 (
                    this.beforeNectarLabel.relativeSize.x * this.beforeNectarLabel.transform.localScale.x + 15f,
                    this.beforeNectarLine.transform.localScale.y,
                    this.beforeNectarLine.transform.localScale.z);
            }
        }

        // Handlers are taken only when the matching button is assigned. An unassigned second
        // button also leaves _secondDelegateParam unset.
        if (this.firstButton != null) {
            this.firstButtonClickHandler = this._initArgs.firstButtonClickHandler;
        }

        if (this.secondButton != null) {
            this._secondDelegateParam = this._initArgs.secondButtonArg;
            this.secondButtonClickHandler = this._initArgs.secondButtonClickHandler;
        }

        this.reviveItemCheckBox.isChecked = this._initArgs.isReviveItemChecked;

        // A box restored as checked sets the after-gem label to 0 straight away, as
        // UseReviveItem's checked branch does.
        if (this.reviveItemCheckBox.isChecked) {
            this.afterGemLabel.text = "0".ToString ();
        }

        this.discountGo.SetActive (false);

        // These labels show the player's current gem and nectar totals, not amounts from the
        // arguments.
        this.obtainingGemLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString ();
        this.obtainingNectarLabel.text = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar.ToString ();

        // Old troop entries are removed before the grid is refilled, so a repeated Init does not
        // stack them.
        RenriVoUtility.DeleteChildObject (this.draggableGrid.gameObject, false);

        List<TroopObject> troopObjects = Main.instance.myPlayerDataManager.playerData.troopData.GetDeadDeployedTroopObjects ();

        CreateTroopListByTroopType (troopObjects);

        // The box is usable only when the player has at least one revive item, is in a guild
        // (guildUid above 0), and the gem price is above 0. Otherwise it is disabled, its check
        // sprite is hidden and its sprites are greyed.
        if ((Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0) &&
           (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0) && 
            (this._initArgs.gem > 0)) {
            this.reviveItemCheckBox.enabled = true;
            this.reviveItemCheckBox.checkSprite.gameObject.SetActive (true);

            // Passing true to GetComponentsInChildren also returns inactive children, so sprites
            // that are hidden at this moment are tinted as well.
            UISprite[] reviveItemSprites = this.reviveItemCheckBox.transform.GetComponentsInChildren<UISprite> (true);
            foreach (UISprite sprite in reviveItemSprites) {
                sprite.color = Color.white;
            }
        } else {
            this.reviveItemCheckBox.enabled = false;
            this.reviveItemCheckBox.checkSprite.gameObject.SetActive (false);

            UISprite[] reviveItemSprites = this.reviveItemCheckBox.transform.GetComponentsInChildren<UISprite> (true);
            foreach (UISprite sprite in reviveItemSprites) {
                sprite.color = Color.gray;
            }
        }

        // Guild members see the remaining revive count inserted into the localized format; players
        // without a guild see a fixed localized message instead.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0) {
            string format = LocalizationTable.instance.GetString (LocalizationType.AttackHud_ReviveRemain);
            this.reviveItemLabel.text = string.Format (
                format, 
                Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount);
        } else {
            this.reviveItemLabel.text = 
                LocalizationTable.instance.GetString (LocalizationType.AttackHud_ReviveNoGuild);
        }

        // Cleared so the first button can fire again after this Init.
        this._isNextBattleButtonClicked = false;

        // The fever effect shows only for ATTACK_BATTLE_RESULT, and only while basicData.feverMode
        // is set.
        if (this._initArgs.windowType == WindowType.ATTACK_BATTLE_RESULT) {
            feverModeEffectGo.SetActive (Main.instance.myPlayerDataManager.playerData.basicData.feverMode);
        } else {
            feverModeEffectGo.SetActive (false);
        }

        // The two battle types set the transfer controls and the first label's colour. The three
        // mission types hide the transfer background and button and leave the label colour as it
        // was.
        switch (this._initArgs.windowType) {
        case WindowType.ATTACK_BATTLE_RESULT :
        case WindowType.GUILD_BATTLE_RESULT :
            // In a guild, prepared donation space above 0 shows the dim transfer button, and none
            // prepared shows the live one. Outside a guild both are hidden, and the background
            // below follows guild membership.
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0) {
                //길드 가입시에 인력송출 버튼도 활성화.
                if (Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0) {
                    if (transferButton != null) {
                        this.transferButton.gameObject.SetActive (false);
                    }
                    if (transferDimButton != null) {
                        transferDimButton.SetActive (true);
                    }
                } else {
                    if (transferButton != null) {
                        transferButton.gameObject.SetActive (true);
                    }
                    if (transferDimButton != null) {
                        transferDimButton.SetActive (false);
                    }    
                }
            } else {
                if (transferButton != null) {
                    transferButton.gameObject.SetActive (false);
                }
                if (transferDimButton != null) {
                    transferDimButton.SetActive (false);
                }    
            }

            transferBackgroundGo.SetActive (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0);


            // The label turns red when the player holds fewer gems than the undiscounted price and
            // the revive box is unchecked. With a price of 50, holding 40 gives red and holding 50
            // or more gives white. The check uses gem, not discountGem.
            if ((Main.instance.myPlayerDataManager.playerData.basicData.gem < this._initArgs.gem) &&
                !this.reviveItemCheckBox.isChecked) {
                this.firstButtonLabel.color = Color.red;
            } else {
                this.firstButtonLabel.color = Color.white;
            }
            break;
        case WindowType.SPECIAL_MISSION_RESULT:
        case WindowType.ATTACK_MISSION_RESULT :
        case WindowType.DEFENSE_MISSION_RESULT :
            transferBackgroundGo.SetActive (false);
            transferButton.gameObject.SetActive (false);
            break;
        }

        // The colour chosen above is stored so that UseReviveItem can restore it when the revive
        // box is unchecked.
        _firstButtonColor = firstButtonLabel.color;

        // The discount title is formatted with the configured next-battle gem discount rate.
        defaultDiscountLabel.text = 
            string.Format (LocalizationTable.instance.GetString (LocalizationType.NextBattlePopup_DCTitle),
                ConfigDataTable.instance.nextBattleGemDiscountRate);
    }

    /// <summary>
    /// close window.
    /// </summary>
    public override void Close ()
    {
        base.Close ();
    }

    /// <summary>
    /// back button clicked.
    /// </summary>
    public override void BackButton ()
    {
        // The back key behaves like the second button: the window is popped, then the second
        // handler runs.
        this.OnClickSecondButton ();
    }
    #endregion
    #region private methods
    /// <summary>
    /// create hero.
    /// </summary>
    /// <param name="heroObjects">hero objects.</param>
    private void CreateHeroComponent (IEnumerable<HeroObject> heroObjects)
    {
        // Each hero gets one grid entry showing its face texture, its level as "Lv" text and its
        // grade, scaled to 0.7. The grid is asked to reposition once after the loop.
        foreach (HeroObject ho in heroObjects) {
            GameObject component_go = GameObject.Instantiate (
                this.heroComponentPrefab) as GameObject;
            
            var hero_cmp = component_go.GetComponent<HeroListComponent> ();
            
            hero_cmp.emptyButtonGo.SetActive (true);

            hero_cmp.mainTexture.mainTexture = ho.heroResourceTable.heroFaceTexture;
            hero_cmp.nameLabel.text = string.Format ("Lv {0}", ho.level);
            hero_cmp.heroGradeComponent.Init (ho.heroProductTable, true);

            // After the entry is parented to the grid, its scale and position are reset, so
            // placement comes from the grid's repositioning rather than the prefab's transform.
            component_go.transform.parent = this.draggableGrid.transform;
            component_go.transform.localScale = new Vector3 (0.7f, 0.7f, 1f);
            component_go.transform.localPosition = Vector3.zero;
        }

        this.draggableGrid.repositionNow = true;       
    }

    private void CreateTroopListByTroopType (List<TroopObject> totalTroopObjects)
    {
        // Groups troops by troopType, skipping external and DONATION troops, then builds one grid
        // entry per type. For example, three troops of one type and one of another give two
        // entries, "x 3" and "x 1". Entry order follows Dictionary enumeration, which .NET does
        // not guarantee.
        Dictionary<TroopType, List<TroopObject>> troopObjectListDictionaryByTroopType = 
            new Dictionary<TroopType, List<TroopObject>> ();
        
        for (int i = 0; i < totalTroopObjects.Count; i++) {
            TroopType troopType = totalTroopObjects [i].troopType;
            TroopObject troopObject = totalTroopObjects [i];
            
            if (troopObject.isExternal == true)
                continue;
            if (troopObject.troopType == TroopType.DONATION)
                continue;
            
            
            if (troopObjectListDictionaryByTroopType.ContainsKey (troopType) == true) {
                troopObjectListDictionaryByTroopType [troopType].Add (troopObject);
            } else {
                List<TroopObject> newTroopObjects = new List<TroopObject> ();
                newTroopObjects.Add (troopObject);
                
                troopObjectListDictionaryByTroopType.Add (troopType, newTroopObjects);
            }
        }
        
        foreach (var kvpTs in troopObjectListDictionaryByTroopType) {
            CreateTroopComponent (kvpTs.Value);
        }
    }
    
    private void CreateTroopComponent (List<TroopObject> troopObjects)
    {
        // An empty list creates no entry. The first troop's level and thumbnail stand for the
        // whole group.
        if (troopObjects.Count > 0) {
            if (troopObjects [0].troopType == TroopType.DONATION) {
                return;
            }
            GameObject component_go = 
                GameObject.Instantiate (this.troopComponentPrefab) as GameObject;
            
            var troop_cmp = component_go.GetComponent<TroopListComponent> ();
            
            troop_cmp.troopLevelLabel.text = string.Empty;
            // One "*" per level in the first troop's product table, so level 3 gives "***".
            for (int i = 0; i < troopObjects [0].troopProductTable.level; i++) {
                troop_cmp.troopLevelLabel.text += "*";
            }
            troop_cmp.troopThumnailSprite.spriteName = troopObjects [0].troopResourceTable.thumnailName;
            troop_cmp.troopCountLabel.text = string.Format ("x {0}", troopObjects.Count.ToString ());              
            
            component_go.transform.parent = this.draggableGrid.transform;
            component_go.transform.localScale = new Vector3 (0.6f, 0.6f, 1f);
            component_go.transform.localPosition = Vector3.zero;
            
            this.draggableGrid.repositionNow = true;
        }      
    }

    /// <summary>
    /// use revive item.
    /// </summary>
    private void UseReviveItem ()
    {
        // Without a guild, only a message is shown and _initArgs is not updated.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0) {
            NguiController.instance.SystemMessage (LocalizationTable.instance.GetString (
                LocalizationType.NextBattleButton_ClickDesc), 5f);
            return;
        }
         
        // With at least one revive item, the box's state is copied into _initArgs. The gem label
        // switches between 0 and _afterGem, and the first label between white and its Init colour.
        // With no items, the stored flag is forced to false but the box and labels are left
        // unchanged.
        if (Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0) {
            this._initArgs.isReviveItemChecked = this.reviveItemCheckBox.isChecked;

            if (this.reviveItemCheckBox.isChecked) {
                this.afterGemLabel.text = "0".ToString ();
                firstButtonLabel.color = Color.white;
            } else {
                this.afterGemLabel.text = this._afterGem.ToString ();
                firstButtonLabel.color = _firstButtonColor;
            }
        } else {
            this._initArgs.isReviveItemChecked = false;
        }
    }
 
    /// <summary>
    /// on click first button.
    /// </summary>
    private void OnClickFirstButton ()
    {
        // Repeated clicks are ignored once the handler has fired. A click with no handler sets no
        // flag, so a later click can still go through.
        if (this._isNextBattleButtonClicked) {
            return;
        }

        if (this.firstButtonClickHandler != null) {
            this._isNextBattleButtonClicked = true;
            // The handler receives the checkbox state as a boxed bool; firstButtonArg is not
            // passed.
            this.firstButtonClickHandler (this.reviveItemCheckBox.isChecked);
        }
    }

    /// <summary>
    /// on click second button.
    /// </summary>
    private void OnClickSecondButton ()
    {
        // The window is popped before the second handler runs.
        WindowManager.instance.PopWindow ();

        if (this.secondButtonClickHandler != null) {
            this.secondButtonClickHandler (this._secondDelegateParam);
        } 
    }

    private void OnClickTransferButton ()
    {
        // Prepared donation space blocks the transfer with a message; this is the same condition
        // that showed the dim button in Init.
        if (Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0) {
            NguiController.instance.SystemMessage (
                LocalizationTable.instance.GetString (LocalizationType.DontaionSystemMessage_AlreadyPrepared), 5f);
            return;
        }

        if (transferButton != null) {
            // PopupManager.Dequeue runs before the donation window is pushed with only its receive
            // tab enabled.
            PopupManager.instance.Dequeue ();
            DonationWindow.InitArguments arg = new DonationWindow.InitArguments ();
            
            arg.enableReceiveTabOnly = true;

            WindowManager.instance.PushWindow<DonationWindow> (arg, true);
        }
    }
    #endregion
}
