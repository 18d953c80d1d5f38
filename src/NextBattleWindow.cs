/*
 * Shows the popup offered after a battle or mission for going on to the next battle. It shows the
 * struck-through full gem and nectar price next to the discounted price, the player's current gem
 * and nectar, the deployed heroes and the dead deployed troops grouped by type, and an optional
 * revive item checkbox. Init reads an InitArguments object plus the player data under
 * Main.instance, fills the labels, builds the grid entries and sets the checkbox and transfer
 * button states by window type. UseReviveItem switches the shown gem cost between zero and the
 * discounted value and writes the choice back into the shared InitArguments. The first button
 * passes the checkbox state to the caller's handler at most once per Init, while the second and
 * back buttons pop the window and then call the second handler.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using RenriVo.Base;
using LocalizationSystem;
using Player.Object;
using Player.Hero;
using Player.Troop;

public class NextBattleWindow : BaseWindow
{
    // Delegate
    public delegate void FirstButtonClickDelegate(object arg);
    public delegate void SecondButtonClickDelegate(object arg);
    
    // Components
    public UICheckbox reviveItemCheckBox;
    public UILabel reviveItemLabel;
    public UILabel titleLabel;
    public UILabel descLabel;
    public UILabel beforeGemLabel;
    public UILabel beforeNectarLabel;
    public UISprite beforeGemLine;
    public UISprite beforeNectarLine;
    public UILabel afterGemLabel;
    public UILabel afterNectarLabel;
    public UIImageButton firstButton;
    public UIImageButton secondButton;
    public UILabel firstButtonLabel;
    public UILabel secondButtonLabel;
    public GameObject feverDescLabelObj;
    public UILabel obtainingNectarLabel;
    public UILabel obtainingGemLabel;
    public AutoSpriteControlBase gemAutoSprite;
    public AutoSpriteControlBase nectarAutoSprite;
    
    // Event Handler
    public event FirstButtonClickDelegate firstButtonClickHandler;
    public event SecondButtonClickDelegate secondButtonClickHandler;
    
    // In Battle
    public UIGrid draggableGrid;
    public GameObject heroComponentPrefab;
    public GameObject troopComponentPrefab;
    
    // SeperatedAssets
    public GameObject feverModeEffectGo;
    public UIImageButton transferButton;
    public GameObject transferDimButton;
    public GameObject transferBackgroundGo;
    public UILabel defaultDiscountLabel;
    
    
    // DiscountRate
    public GameObject discountGo;
    public UILabel discountLabel;
    
    /// <summary>
    /// Copied from InitArguments.secondButtonArg in Init and handed unchanged to the second handler
    /// in OnClickSecondButton.
    /// </summary>
    private object _secondDelegateParam;
    private int _totalDiscountRate;
    /// <summary>
    /// Discounted gem cost, kept so UseReviveItem can put it back on afterGemLabel after the label
    /// was set to 0. It is only updated when afterGemLabel exists.
    /// </summary>
    private int _afterGem;
    /// <summary>
    /// The caller's own object, not a copy: UseReviveItem writes isReviveItemChecked into it, so an
    /// Init given the same object again restores the checkbox.
    /// </summary>
    private InitArguments _initArgs;
    /// <summary>
    /// Makes the first handler fire at most once between Init calls, so repeated taps cannot start
    /// the next battle twice.
    /// </summary>
    private bool _isNextBattleButtonClicked = false;
    /// <summary>
    /// Label colour decided at the end of Init (red or white), restored by UseReviveItem when the
    /// checkbox is cleared.
    /// </summary>
    private Color _firstButtonColor;
    
    // Called in WindowManager.cs 
    public override void Init(object arg)
    {
        // Parent Init
        base.Init(arg);

        // Preprocess
        if (!(arg is InitArguments))
        {
            // Any other argument leaves every label, handler and _initArgs as they were from the
            // previous Init, which is null on first use.
            return;
        }

        _initArgs = (InitArguments)arg;

        // Title
        if (titleLabel != null)
        {
            titleLabel.text = _initArgs.titleText;
        }
        
        // Desc
        if (descLabel != null)
        {
            descLabel.text = _initArgs.descText;
        }
        
        // AfterGemLabel
        if (afterGemLabel != null)
        {
            afterGemLabel.text = _initArgs.discountGem.ToString();
            _afterGem = _initArgs.discountGem;
        }
        
        // BeforeGemLabel
        if (beforeGemLabel != null)
        {
            beforeGemLabel.text = _initArgs.gem.ToString();
            
            if (beforeGemLine != null)
            {
                // Rendered label width is relativeSize.x times the x scale, for example 3 * 20 =
                // 60, so the strike line gets an x scale of 75, overhanging the text by 15.
                var beforeGemLineWidth = beforeGemLabel.relativeSize.x * beforeGemLabel.transform.localScale.x;
                beforeGemLine.transform.localScale = new Vector3(beforeGemLineWidth + 15, beforeGemLine.transform.localScale.y, beforeGemLine.transform.localScale.z);
            }
        }

        // AfterNectarLabel
        if (afterNectarLabel != null)
        {
            afterNectarLabel.text = _initArgs.discountNectar.ToString();
        }
        
        // BeforeNectarLabel
        if (beforeNectarLabel != null)
        {
            beforeNectarLabel.text = _initArgs.nectar.ToString();
            
            if (beforeNectarLine != null)
            {
                var beforeNectarLineWidth = beforeNectarLabel.relativeSize.x * beforeNectarLabel.transform.localScale.x;
                beforeNectarLine.transform.localScale = new Vector3(beforeNectarLineWidth + 15, beforeNectarLine.transform.localScale.y, beforeNectarLine.transform.localScale.z);
            }
        }

        // FirstButton        
        if (firstButton != null)
        {
            firstButtonLabel.text = _initArgs.firstButtonText;
            // Assigning the event from inside the class replaces every handler subscribed earlier,
            // so only the one from these arguments stays.
            firstButtonClickHandler = _initArgs.firstButtonClickHandler;
        }

        // SecondButton        
        if (secondButton != null)
        {
            secondButtonLabel.text = _initArgs.secondButtonText;
            _secondDelegateParam = _initArgs.secondButtonArg;
            secondButtonClickHandler = _initArgs.secondButtonClickHandler;
        }
        
        // Restores the earlier choice on reopen when the revive item is still usable; the revive
        // item makes the gem cost 0, hence the label override below.
        reviveItemCheckBox.isChecked = _initArgs.isReviveItemChecked
            && Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0
            && Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0
            && _initArgs.gem > 0;
        
        // reviveItemCheckBox isChecked handling
        if (reviveItemCheckBox.isChecked)
        {
            afterGemLabel.text = 0.ToString();
        }        
        
        // discountGo Setting
        discountGo.SetActive(false);
        
        // Current holdings, read fresh on each Init rather than taken from the arguments.
        obtainingGemLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString();
        obtainingNectarLabel.text = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar.ToString();
        
        //delete all childs in draggableGrid
        RenriVoUtility.DeleteChildObject(draggableGrid.gameObject);
        
        var heroObjects = Main.instance.myPlayerDataManager.playerData.heroData.deployedHeroObjects;
        
        // Only troops that are both deployed and dead are listed, whereas every deployed hero is
        // listed on the line above.
        var troopObjects = Main.instance.myPlayerDataManager.playerData.troopData.GetDeadDeployedTroopObjects();
        
        // Both lists go into draggableGrid, which was emptied just before, so reopening does not
        // pile up old entries.
        CreateHeroComponent(heroObjects);
        CreateTroopListByTroopType(troopObjects);
        
        // Revive item が0個以上、ギルドに加入していて、ゼムは0個以上だったら可能
        if (Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0 
            && Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0
            && _initArgs.gem > 0)
        {
            // Same three conditions as the restore of isChecked above, so the checkbox is only
            // checked when it is also enabled.
            reviveItemCheckBox.enabled = true;
            reviveItemCheckBox.checkSprite.gameObject.SetActive(true);
            // Passing true also finds inactive child sprites, so the check sprite is tinted even
            // while hidden.
            var sprite = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);
            foreach (var s in sprite)
            {
                s.color = Color.white;
            }

        }
        // できないなら使用できない状態を出す
        else
        {
            // isChecked is already false here, since the restore above needs these same
            // conditions.
            reviveItemCheckBox.enabled = false;
            reviveItemCheckBox.checkSprite.gameObject.SetActive(false);
            var sprite = reviveItemCheckBox.transform.GetComponentsInChildren<UISprite>(true);
            foreach (var s in sprite)
            {
                s.color = Color.gray;
            }
        }
        
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
        {
            // The localized format receives the remaining revive item count; without a guild a
            // fixed message replaces it.
            reviveItemLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackHud_ReviveRemain)
                                                 ,Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount
                                                );
        }
        else
        {
            reviveItemLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_ReviveNoGuild);
        }
        
        // Re-arms the first button for this opening of the window.
        _isNextBattleButtonClicked = false;

        // IfWindowType,
        if (_initArgs.windowType == WindowType.ATTACK_BATTLE_RESULT)
        {
            // Fever effect and transfer controls only appear after an attack battle; the mission
            // result branch below hides them.
            feverModeEffectGo.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.feverMode);
            
            // Exist guild
            if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
            {
                // Donation housing space above zero means troops are already waiting, so the dim
                // button replaces the live one; OnClickTransferButton checks the same value.
                if (Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0)
                {
                    if (transferButton != null)
                    {
                        transferButton.gameObject.SetActive(false);
                    }
                    
                    if (transferDimButton != null)
                    {
                        transferDimButton.SetActive(true);
                    }
                }
                else
                {
                    if (transferButton != null)
                    {
                        transferButton.gameObject.SetActive(true);
                    }

                    if (transferDimButton != null)
                    {
                        transferDimButton.SetActive(false);
                    }
                }
            }
            else
            {
                // Without a guild neither transfer button is shown, and the background is hidden
                // too on the next line.
                if (transferButton != null)
                {
                    transferButton.gameObject.SetActive(false);
                }
                
                if (transferDimButton != null)
                {
                    transferDimButton.SetActive(false);
                }
            }
            
            transferBackgroundGo.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0);
           
            // 젬 버튼 색상 처리
            if (Main.instance.myPlayerDataManager.playerData.basicData.gem < _initArgs.discountGem && !reviveItemCheckBox.isChecked)
            {
                firstButtonLabel.color = Color.red;
            }
            else
            {
                firstButtonLabel.color = Color.white;
            }
        }
        else if (_initArgs.windowType == WindowType.ATTACK_MISSION_RESULT || 
        		 _initArgs.windowType == WindowType.DEFENSE_MISSION_RESULT || 
        		 _initArgs.windowType == WindowType.SPECIAL_MISSION_RESULT)
        {
            // Mission results never show fever, transfer background or transfer button;
            // transferDimButton keeps whatever state it had.
            feverModeEffectGo.SetActive(false);
            transferBackgroundGo.SetActive(false);
            
            transferButton.gameObject.SetActive(false);
            
            // 젬 버튼 색상 처리
            if (Main.instance.myPlayerDataManager.playerData.basicData.gem < _initArgs.discountGem && reviveItemCheckBox != null && !reviveItemCheckBox.isChecked)
            {
                firstButtonLabel.color = Color.red;
            }
            else
            {
                firstButtonLabel.color = Color.white;
            }
        }
        
        // Saved after the colour decision so that clearing the revive checkbox brings back the red
        // warning if it applied.
        _firstButtonColor = firstButtonLabel.color;
        
        // Fills the configured next-battle gem discount rate into the localized discount title.
        defaultDiscountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.NextBattlePopup_DCTitle)
                                                  ,(ConfigDataTable.instance.nextBattleGemDiscountRate)
                                                 );
    }
    
    // Called in WindowManager.cs
    public override void Close()
    {
        // Parent Close
        base.Close();
        
        // Clears texts so stale values are not seen before the next Init sets them.
        titleLabel.text = null;
        descLabel.text = null;
        firstButtonLabel.text = null;
        secondButtonLabel.text = null;
    }
    
    public override void BackButton()
    {
        // The back key behaves exactly like the second button: pop the window, then call its
        // handler.
        OnClickSecondButton();
    }
    
    /// <summary>
    /// One grid entry per hero: face texture, "Lv N" name and grade, added at 0.7 scale under
    /// draggableGrid.
    /// </summary>
    private void CreateHeroComponent(IEnumerable<HeroObject> heroObjects)
    {
        foreach (var heroObj in heroObjects)
        {
            GameObject instance = Instantiate(this.heroComponentPrefab) as GameObject;
            HeroListComponent component = instance.GetComponent<HeroListComponent>();
            component.emptyButtonGo.SetActive(true);
            component.mainTexture.mainTexture = heroObj.heroResourceTable.heroFaceTexture;
            component.nameLabel.text = string.Format("Lv {0}", heroObj.level);
            component.heroGradeComponent.Init(heroObj.heroProductTable, true);
            component.transform.parent = this.draggableGrid.transform;
            component.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
            component.transform.localPosition = Vector3.zero;
        }

        // Asks the grid to lay out its new children again.
        this.draggableGrid.repositionNow = true;
    }
    
    /// <summary>
    /// Groups the list by troopType, skipping external and DONATION troops, and makes one grid
    /// entry per group; for example three troops of type A and one of type B give entries "x 3" and
    /// "x 1".
    /// </summary>
    private void CreateTroopListByTroopType(List<TroopObject> totalTroopObjects)
    {
        Dictionary<TroopType, List<TroopObject>> troopsByRarityType = new Dictionary<TroopType, List<TroopObject>>();

        for (int i = 0; i < totalTroopObjects.Count; i++)
        {
            var troopType = totalTroopObjects[i].troopType;
            TroopObject troopObject = totalTroopObjects[i];
            
            if (troopObject.isExternal)
                continue;
            if (troopObject.troopType == TroopType.DONATION)
                continue;
            
            if (troopsByRarityType.ContainsKey(troopType))
            {
                troopsByRarityType[troopType].Add(troopObject);
            }
            else
            {
                List<TroopObject> troopObjects = new List<TroopObject>();
                troopObjects.Add(troopObject);
                troopsByRarityType.Add(troopType, troopObjects);
            }
        }

        foreach (var pair in troopsByRarityType)
        {
            CreateTroopComponent(pair.Value);
        }
    }

    /// <summary>
    /// The first troop stands for the whole group: its level gives the stars and its thumbnail the
    /// sprite, while the count is the list size. An empty list adds nothing.
    /// </summary>
    private void CreateTroopComponent(List<TroopObject> troopObjects)
    {
        if (troopObjects.Count > 0)
        {
            if (troopObjects[0].troopType == TroopType.DONATION)
            {
                return;
            }
            
            GameObject instance = Instantiate(this.troopComponentPrefab) as GameObject;
            TroopListComponent component = instance.GetComponent<TroopListComponent>();
            component.troopLevelLabel.text = string.Empty;

            // One star per level of the first troop, for example level 3 gives "***".
            for (int i = 0; i < troopObjects[0].troopProductTable.level; i++)
            {
                component.troopLevelLabel.text += "*";
            }

            component.troopThumnailSprite.spriteName = troopObjects[0].troopResourceTable.thumnailName;
            component.troopCountLabel.text = string.Format("x {0}", troopObjects.Count.ToString());
            component.transform.parent = this.draggableGrid.transform;
            component.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
            component.transform.localPosition = Vector3.zero;

            this.draggableGrid.repositionNow = true;
        }
    }
    
    /// <summary>
    /// With no guild it only shows a message and returns, leaving the label, colour and stored
    /// choice untouched.
    /// </summary>
    private void UseReviveItem()
    {
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.NextBattleButton_ClickDesc), 5.0f);
            return;
        }
        
        // With revive items left, the checkbox state is stored and the gem label shows either 0 in
        // white or the discounted cost in its saved colour.
        if (Main.instance.myPlayerDataManager.playerData.basicData.reviveItemCount > 0) 
        {
            // reviveItemCheckBoxEventListener will be Called Before BaseWindow.cs 's OnClickButton.
            _initArgs.isReviveItemChecked = reviveItemCheckBox.isChecked;
            
            if (reviveItemCheckBox.isChecked)
            {
                afterGemLabel.text = 0.ToString();
                firstButtonLabel.color = Color.white;
            }
            else
            {
                afterGemLabel.text = _afterGem.ToString();
                firstButtonLabel.color = _firstButtonColor;
            }
        }
        else
        {
            // With no revive items left, the stored choice is always false, whatever the checkbox
            // shows.
            _initArgs.isReviveItemChecked = false;
        }
    }
    
    private void OnClickFirstButton()
    {
        if (this._isNextBattleButtonClicked)
            return;
        
        if (firstButtonClickHandler != null)
        {
            // Set before the handler runs, so a re-entrant or second click inside the handler is
            // ignored.
            this._isNextBattleButtonClicked = true;
            
            // 피버모드 였다면 중간에 빠져나간 피버타임도 있으니 prevFeverMode를 살려놔버린다.
            if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
            {
                // prevFeverMode is only ever set to true here, never cleared.
                Main.instance.myPlayerDataManager.playerData.basicData.prevFeverMode = true;
            }
            
            // The handler receives the checkbox state as its argument.
            firstButtonClickHandler(reviveItemCheckBox.isChecked);
        }
    }
    
    /// <summary>
    /// The window is popped before the second handler runs, so the handler sees the window stack
    /// without this window.
    /// </summary>
    private void OnClickSecondButton()
    {
        // Close Window
        WindowManager.instance.PopWindow();
        
        if (secondButtonClickHandler != null)
        {
            secondButtonClickHandler(_secondDelegateParam);
        }
    }
    
    private void OnClickTransferButton()
    {
        // Donation troops already prepared: show a message and do not open the donation window.
        if (Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpaceInDonation > 0)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_AlreadyPrepared), 5.0f);
            return;
        }
        
        if (transferButton != null)
        {
            // Removes the queued popup entry, then opens DonationWindow limited to its receive
            // tab.
            PopupManager.instance.Dequeue();
            
            var args = new DonationWindow.InitArguments();
            args.enableReceiveTabOnly = true;

            WindowManager.instance.PushWindow<DonationWindow>(args);
        }
    }
    
    /// <summary>
    /// Filled by the caller and passed to Init; the same object is kept in _initArgs and updated by
    /// UseReviveItem.
    /// </summary>
    public class InitArguments
    {
        // Before battle
        public string titleText; 
        public string descText;
        /// <summary>
        /// Full gem price, shown struck through and required to be above zero before the revive
        /// item can be used.
        /// </summary>
        public int gem;
        /// <summary>
        /// Discounted gem cost, shown as the price and compared with the player's gems to choose
        /// the button colour.
        /// </summary>
        public int discountGem;
        public int nectar;
        public int discountNectar;
        public string firstButtonText;
        public string secondButtonText;
        public FirstButtonClickDelegate firstButtonClickHandler;
        public object firstButtonArg;
        public SecondButtonClickDelegate secondButtonClickHandler;
        public object secondButtonArg;
        /// <summary>
        /// Restored into the checkbox on Init only when the revive item is usable at that time.
        /// </summary>
        public bool isReviveItemChecked;
        public WindowType windowType;
    }
    
    /// <summary>
    /// ATTACK_BATTLE_RESULT gets the fever effect and transfer controls; the other three are
    /// handled alike by Init.
    /// </summary>
    public enum WindowType
    {
        ATTACK_BATTLE_RESULT = 0,
        SPECIAL_MISSION_RESULT = 1,
        ATTACK_MISSION_RESULT = 2,
        DEFENSE_MISSION_RESULT = 3
    }
}
