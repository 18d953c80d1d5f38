/*
 * Runs the in-battle HUD for defense missions. Init builds troop deploy buttons from the
 * controller's troop counts and preset troops, and sets up one hero slot per hero in the temple.
 * Every per-hero array and list is indexed in step with heroObjectsInHeroTemple. Hero skills
 * follow one cycle: OnClickActiveSkill selects a hero and presses its button, then Update fires
 * the skill on a finger release inside the map. A timer keyed by GetSkillTimerKey then runs the
 * cooldown: Update draws its progress each frame, and OnSkillCoolTime shows the button again when
 * it ends. Troop selection (deployProductType, deployTroopType) and skill selection cancel each
 * other through OnDeployButtonClick and IsPressActiveSkill.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using Player.Hero;
using Player.Bg;
using Player.Troop;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using LocalizationSystem;
using Player.Mission;
using RenriVo.GUI.Components;
using Player.Product;


namespace RenriVo.GUI.Hud
{
    public abstract class BaseDefenseHud : Hud
    {

        
        /// <summary>
        /// Sprite names for the pressed and normal looks of a skill button. Both OnClickActiveSkill
        /// and the isPressedSkillButton setter write them into every sprite state of the button.
        /// </summary>
        private const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";
        private const string BUTTON_NAME = "HudIcon_Medium_Base_normal";
        public GameObject battleDeployButtonPrefab;
        public GameObject heroList;
        /// <summary>
        /// heroDeadImages, skillIconTexture, skillCooltimeLabels, skillCooltimeImage and
        /// cooltimeEffects are indexed by hero position in heroObjectsInHeroTemple. Each needs at
        /// least as many entries as there are heroes.
        /// </summary>
        public GameObject[] heroDeadImages;
        public GameObject endBattleButtonGo;

        public UIGrid heroGrid;
        public UISprite heroButtonBackground;

        public UITexture[] skillIconTexture;
        public UILabel[] skillCooltimeLabels; 
        public UISprite[] skillCooltimeImage;
        public GameObject[] cooltimeEffects;
        public UILabel destroyedRateLabel;
        /// <summary>
        /// Skill button chosen by the latest OnClickActiveSkill; the isPressedSkillButton setter
        /// does nothing until this is set.
        /// </summary>
        protected UIImageButton _pressedSkillButton;
        
        public delegate void OnFinishInitialization();
        public OnFinishInitialization onInitFinishedHandler;
        
        public delegate void StartNextWaveDelegate();
        protected StartNextWaveDelegate _startNextWaveHandler;
        
        public UILabel missionTitleLabel;
        public UISlider missionProgressBar;

        public GameObject troopList;
        public UIGrid deploybuttonsUiGrid;
        public UIPanel troopListPanel;
        
        /// <summary>
        /// Hero whose skill is selected. OnClickActiveSkill sets it, DeactiveSkillButton clears it
        /// for that hero, and Update, OnUsedHeroSkill and IsPressActiveSkill act on it.
        /// </summary>
        public HeroObject currentHero;
        public Transform bottomRightAnchor;
        public Transform troopBarLeft;
        /// <summary>
        /// Right edge of the troop bar's clip area, relative to troopList, worked out in
        /// WaitForRefresh.
        /// </summary>
        private float screenRightEnd;

        /// <summary>
        /// First active finger, read each frame while a skill is being aimed.
        /// </summary>
        private JGUI.FingerInput _fingerInput;
        
        /// <summary>
        /// Wave and battle notifications each concrete HUD handles; OnWaveEnd is handed the
        /// callback that starts the next wave.
        /// </summary>
        public abstract void OnWaveEnd(DefenseMissionWave waveTable, StartNextWaveDelegate startNextWaveCallback);
        public abstract void OnWaveChanged(DefenseMissionWave waveTable);
        public abstract void OnTroopInfoChanged(int aliveAttackerTroopCount);
        public abstract void OnHeroKilled(HeroObject hero);

        /// <summary>
        /// Backing field for isPressedSkillButton.
        /// </summary>
        private bool _isPressedSkillButton;

        /// <summary>
        /// Resets all selection and slot state, so it must run before any skill or troop method.
        /// Clearing the cooldown map first keeps the Add calls below from hitting keys left by an
        /// earlier Init.
        /// </summary>
        public virtual void Init()
        {
            _troopTypes.Clear();
            _presetTroopTypes.Clear();
            deployProductType = ProductType.NONE;
            deployTroopType = TroopType.NONE;
            
            heroSkillCooltimeImagesDic.Clear();

        // The troop bar is built only when the current mission allows troops; otherwise it stays
        // hidden and no deploy buttons exist.
        if(Main.instance.defenseMissionController.currentMissionTable.useTroop)
        {
            troopList.gameObject.SetActive(true);
            CreateTroopDeployUI();
            UpdateTroopUI();
        }
        else
        {
            troopList.gameObject.SetActive(false);
        }
            

            // Every cooldown overlay and label is hidden first, including slots beyond the hero
            // count, so unused slots never show a stale cooldown.
            int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;
            foreach(var obj in skillCooltimeImage)
            {
                obj.gameObject.SetActive(false);
            }

            foreach(var obj in skillCooltimeLabels)
            {
                obj.gameObject.SetActive(false);
            }

            if(heroCount > 0)
            {
                heroList.gameObject.SetActive(true);
                
                // The cell width is negated so the list grows leftward: with cellWidth 100 and 3
                // heroes, x = -50 + 2 × -100 = -250.
                float gridSize = -heroGrid.cellWidth;
                heroList.transform.localPosition = new Vector3(gridSize * 0.5f + (heroCount-1) * gridSize, 67.7f, 0);
                
                for(int i=0 ; i<heroCount ; ++i)
                {    
                    // Registers this hero's cooldown overlay by id; Add throws if two heroes share
                    // an id. ShowSkillButton finds the slot through each deploy button's
                    // currentHeroObject, so it runs after the deploy button is initialised.
                    heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i]);
                    heroSkillCooltimeImagesDic.Add(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id, skillCooltimeImage[i]);
                    ShowSkillButton(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id, true);
                    
                    ChangeActiveSkillButton(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i]);
                    
                    heroDeadImages[i].SetActive(false);
                    
                    skillCooltimeImage[i].gameObject.SetActive(false);
                    skillCooltimeLabels[i].gameObject.SetActive(false);
                }
            }
            else
            {
                heroList.gameObject.SetActive(false);
            }
        }
        
        // endBattleButton click event
        [Beebyte.Obfuscator.SkipRename]
        public virtual void OnClickEndBattleButton()
        {
            // Asks for confirmation before ending the battle: confirm goes to EndBattle, while
            // cancel and close both go to DequeuePopup.
            var popupArg = new TwoButtonPopup.InitArguments();

            popupArg.titleText =  LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Title);
            popupArg.descText =  LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Desc);
            popupArg.resourceType = BasePopup.ResourceType.NONE;

            popupArg.firstButtonArg = null;
            popupArg.firstButtonClickHandler = EndBattle;
            popupArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);

            popupArg.secondButtonArg = null;
            popupArg.secondButtonClickHandler = DequeuePopup;
            popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);

            popupArg.closeButtonArg = null;                
            popupArg.closeButtonClilckHandler = DequeuePopup;
            popupArg.dontApplyTargetFrame = true;
            PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg, BasePopup.PopupType.NORMAL);
        }

        /// <summary>
        /// Hides the end button so it cannot be pressed again, then makes the controller retreat.
        /// </summary>
        protected virtual void EndBattle(object args)
        {
            endBattleButtonGo.SetActive(false);
            Main.instance.defenseMissionController.Retreat();
        }

        /// <summary>
        /// Closes the popup and shows the end button again.
        /// </summary>
        private void DequeuePopup(object arg)
        {
            PopupManager.instance.Dequeue();
            endBattleButtonGo.SetActive(true);
        }
        
        
        
        /// <summary>
        /// Does two jobs each frame: it fires a selected skill on a tap release, then redraws every
        /// running cooldown overlay.
        /// </summary>
        public virtual void Update()
        {
            if(Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count != 0 && currentHero != null && currentHero.isHeroSkillInputMode && JGUI.instance.fingerInputs.Count > 0)
            {
                // Only the first entry of the finger collection is read, so one finger drives
                // aiming.
                _fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;
                // Only a release that was not part of a drag counts as a target tap.
                if (_fingerInput.touchPhase == TouchPhase.Ended && !_fingerInput.isDragging)
                {
                    if(isPressedSkillButton == true)
                    {
                        // Map x runs from 0 to MAP_WIDTH and map depth runs along negative z. A
                        // hit at (10, 0, -5) gives -z = 5, which is inside. A tap outside returns
                        // from Update at once, which also skips the cooldown redraw for that
                        // frame.
                        if(_fingerInput.currentRayhitPosition.x < 0 || _fingerInput.currentRayhitPosition.x >= BgData.MAP_WIDTH ||
                           -_fingerInput.currentRayhitPosition.z < 0 || -_fingerInput.currentRayhitPosition.z >= BgData.MAP_HEIGHT )
                            return;
                        
                        currentHero.compHeroObject.UseActiveSkill(_fingerInput.currentRayhitPosition, -1);
                        currentHero.isHeroSkillInputMode = false;
                        
                        // The skill button is hidden until OnSkillCoolTime shows it again. Unlike
                        // OnUsedHeroSkill, this path leaves isPressedSkillButton unchanged and
                        // does not start the cooldown overlay.
                        ShowSkillButton(currentHero.id,false);
                        
                        Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Once);
                        string key = GetSkillTimerKey(currentHero.id);
                         
                        // Any existing timer under this key is removed first, so the new timer
                        // replaces it instead of sitting beside it.
                        if(TimerManager.instance.IsTimerExist(key))
                        {
                            TimerManager.instance.RemoveTimerItem(key);
                        }                        
                        
                        // coolTime is in seconds and the timer takes milliseconds: 12.5 gives
                        // 12500. The hero is passed as the callback argument for OnSkillCoolTime.
                        TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, key, OnSkillCoolTime, currentHero, (long)(currentHero.currentHeroActiveSkillTable.coolTime * 1000));
                    }
                }
            }

            // Walks the overlay array and reads heroObjectsInHeroTemple[i] only for overlays that
            // are on. Overlays are turned on only for registered heroes, through
            // StartSkillCoolTime.
            for(int i=0; i< skillCooltimeImage.Length ; ++i)
            {
                if(skillCooltimeImage[i].gameObject.activeSelf)
                {
                    // The cast applies to coolTime before the multiply, so the fraction is whole
                    // seconds times 1000: 12.5 gives 12000 here.
                    long coolTime = (long)Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].currentHeroActiveSkillTable.coolTime * 1000;
                    long remainingTime = TimerManager.instance.GetRemainingTime(GetSkillTimerKey(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id));
                    
                    if(remainingTime >0)
                    {
                        // The overlay empties as time runs out: 6000 ms left of 12000 gives a fill
                        // of 0.5.
                        skillCooltimeImage[i].fillAmount = (float) remainingTime/(float) coolTime;
                        skillCooltimeLabels[i].gameObject.SetActive(true);
                        skillCooltimeLabels[i].text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime,false);
                    }
                    else
                    {
                        // When the timer has run out, the overlay and label are hidden. The
                        // Animator that StartSkillCoolTime switched off is enabled again, and the
                        // ready effect is shown until a Disable…CooltimeEffect handler hides it.
                        skillCooltimeImage[i].gameObject.SetActive(false);
                        skillButton[i].GetComponent<Animator>().enabled = true;
                        cooltimeEffects[i].SetActive(true);
                        skillCooltimeLabels[i].gameObject.SetActive(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Timer callback for the end of a cooldown. It shows the hero's skill button again, but
        /// only while the HUD object is active and the argument really is a HeroObject.
        /// </summary>
        private void OnSkillCoolTime(object arg)
        {
            var hero = arg as HeroObject;
            
            if(this.gameObject != null && this.gameObject.activeSelf && hero != null)
            {
                ShowSkillButton(hero.id,true);
            }
        }
        
        
         /// <summary>
         /// Called when a hero's skill has gone off by another path. It leaves aiming mode,
         /// un-presses the button and restarts the cooldown timer. StartSkillCoolTime comes last
         /// because it only shows the overlay once that timer exists.
         /// </summary>
         public virtual void OnUsedHeroSkill()
         {
            if (currentHero == null)
                return;
            
            currentHero.isHeroSkillInputMode = false;
            
            IsPressActiveSkill(false);
            
            string key = GetSkillTimerKey(currentHero.id);
             
            if(TimerManager.instance.IsTimerExist(key))
            {
                TimerManager.instance.RemoveTimerItem(key);
            }                        
            
            TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, key, OnSkillCoolTime, currentHero, (long)(currentHero.currentHeroActiveSkillTable.coolTime * 1000));
            
            StartSkillCoolTime(currentHero.id);
        }
        
        /// <summary>
        /// Does nothing unless Init registered the hero and its timer is running. Turning the
        /// overlay on is what makes Update start drawing it. The Animator on the overlay's parent
        /// is switched off while it counts down.
        /// </summary>
        public void StartSkillCoolTime(string heroId)
        {
            if(heroSkillCooltimeImagesDic.ContainsKey(heroId) && TimerManager.instance.IsTimerExist(GetSkillTimerKey(heroId)))
            {
                heroSkillCooltimeImagesDic[heroId].gameObject.SetActive(true);
                heroSkillCooltimeImagesDic[heroId].transform.parent.GetComponent<Animator>().enabled = false;
            }
        }
        
        
        /// <summary>
        /// Finds the hero's slot by id and puts its skill icon there. If the hero is not in the
        /// temple list, heroIndex stays 0 and slot 0's icon is replaced.
        /// </summary>
        public void ChangeActiveSkillButton(HeroObject heroObject)
        {
            if(heroObject == null)
                return;
            
            int heroIndex = 0;
            var heroes = Main.instance.defenseMissionController.heroObjectsInHeroTemple;
            for(int i=0; i<heroes.Count ; ++i)
            {
                if(heroObject.id == heroes[i].id)
                {
                    heroIndex = i;
                    break;
                }
            }
            
            skillIconTexture[heroIndex].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
            // z of -1 keeps the icon in front of the button background, and MakePixelPerfect sizes
            // it to its texture.
            skillIconTexture[heroIndex].transform.localPosition = new Vector3(0,0,-1);
            skillIconTexture[heroIndex].MakePixelPerfect();
        }
        
        /// <summary>
        /// Only the first slot whose deploy button holds this hero is changed. Its skill button is
        /// placed 126 units above the deploy button at z -0.5, and its selection ring is turned
        /// off.
        /// </summary>
        public void ShowSkillButton(string heroObjectId, bool bShow)
        {
            int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;

            for(int i = 0; i< heroCount; ++i)
            {
                if(heroDeployButtons[i].currentHeroObject.id == heroObjectId)
                {
                    skillButton[i].transform.localPosition = new Vector3(heroDeployButtons[i].transform.localPosition.x, heroDeployButtons[i].transform.localPosition.y + 126,-0.5f);
                    if(skillButton[i].transform.FindChild("SelectedRing") != null)
                    {
                        skillButton[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
                    }

                    skillButton[i].gameObject.SetActive(bShow);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Turns a hero's skill slot off. The hero is dropped as current if it was selected, and
        /// its timer is removed so OnSkillCoolTime cannot show the button again.
        /// </summary>
        public void DeactiveSkillButton(string heroObjectId)
        {
            int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;
            for(int i=0 ; i< heroCount ; ++i)
            {
                if(heroObjectId == Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id)
                {
                    skillButton[i].gameObject.SetActive(false);
                    
                    if(currentHero != null && currentHero.id == heroObjectId)
                    {
                        currentHero.isHeroSkillInputMode = false;
                        currentHero = null;
                    }
                    
                    string key = GetSkillTimerKey(heroObjectId);
                    
                    if(TimerManager.instance.IsTimerExist(key))
                    {
                        TimerManager.instance.RemoveTimerItem(key);
                    }

                    break;
                }
            }
        }
        
        /// <summary>
        /// Marks every slot whose hero has this id as dead; there is no early exit.
        /// </summary>
        public void SetHeroDeadImage(string heroId)
        {
            int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;
            for(int i=0 ; i< heroCount ; ++i)
            {
                if(heroId == Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id)
                {
                    heroDeadImages[i].SetActive(true);
                }
            }
        }

        /// <summary>
        /// Selects a hero slot for aiming. currentHero is assigned before the cooldown check, so a
        /// click during cooldown still changes the current hero but leaves aiming mode off.
        /// </summary>
        private void OnClickActiveSkill(int heroIndex)
        {
            currentHero = Main.instance.defenseMissionController.heroObjectsInHeroTemple[heroIndex];
            
            if(TimerManager.instance.IsTimerExist(GetSkillTimerKey(currentHero.id)))
                return;
            
            currentHero.isHeroSkillInputMode = true;
            
            int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;
            
            //선택되지 않은  버튼들을 모두 선택안됨 상태로 바꿈으로써 , 선택된 버튼만 보이게 한다
            for(int i = 0 ; i < heroCount ; ++i)
            {
                if(i != heroIndex)
                {
                    // Each other button gets the normal sprite in all three states, so hover or
                    // press cannot bring back the pressed look.
                    skillButton[i].target.spriteName = BUTTON_NAME;
                    skillButton[i].normalSprite = skillButton[i].hoverSprite = skillButton[i].pressedSprite = BUTTON_NAME;
                }
            }
            
            //선택된 스킬을 제외한  다른 영웅의 스킬정보가 보이는 상태를 모두 숨김 상태로 바꿈
            for(int i=0; i< heroCount ; ++i)
            {
                // Every hero's skill info is hidden, including the selected hero's, and then only
                // the selected one is shown again.
                if(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].compHeroObject != null)
                {
                    Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
                }
            }
            
            currentHero.compHeroObject.ShowSkillInfo();

            // _pressedSkillButton has to be set before IsPressActiveSkill, because the setter
            // ignores changes while it is null.
            _pressedSkillButton = skillButton[heroIndex];
            IsPressActiveSkill(true);
        }

        /// <summary>
        /// Reading gives the last stored state. Writing changes the sprite, size and selection ring
        /// of _pressedSkillButton, and writing false also hides every hero's skill info.
        /// </summary>
        public bool isPressedSkillButton 
        {
            get { return _isPressedSkillButton; }
            set
            {
                // Not initialized yet
                if (_pressedSkillButton == null)
                {
                    return;
                }
                _isPressedSkillButton = value;
                _pressedSkillButton.target.spriteName = value ? BUTTON_PRESSED_NAME : BUTTON_NAME;
                _pressedSkillButton.normalSprite = _pressedSkillButton.hoverSprite = _pressedSkillButton.pressedSprite = value ? BUTTON_PRESSED_NAME : BUTTON_NAME;
                var spr = _pressedSkillButton.target.atlas.GetSprite(value ? BUTTON_PRESSED_NAME : BUTTON_NAME);
                var prefectRect = spr.outer;
                // The widget is sized through localScale from the sprite's outer rect: a 120 × 96
                // sprite gives a scale of (120, 96, 1).
                _pressedSkillButton.target.transform.localScale = new Vector3(prefectRect.width, prefectRect.height, 1);
                if (_pressedSkillButton.transform.FindChild("SelectedRing") != null)
                {
                    _pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive(value);
                }
                
                if(!value)
                {
                    for(int i=0 ;i<Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count ;++i)
                    {
                        if(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].compHeroObject != null)
                        {
                            Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// One timer key per hero: an id "h7" gives "SkillCoolTime_h7". Update, OnUsedHeroSkill,
        /// StartSkillCoolTime and DeactiveSkillButton must all use this form.
        /// </summary>
        public string GetSkillTimerKey(string heroId)
        {
            return string.Format("SkillCoolTime_{0}", heroId);
        }
        
        
        /// <summary>
        /// Troop types in the order their buttons were made; UpdateTroopUI walks these lists.
        /// </summary>
        private List<TroopType> _troopTypes = new List<TroopType>();
        private List<TroopType> _presetTroopTypes = new List<TroopType>();

        /// <summary>
        /// Hero id to cooldown overlay, filled by Init and read by StartSkillCoolTime.
        /// </summary>
        private Dictionary<string, UISprite> heroSkillCooltimeImagesDic = new Dictionary<string, UISprite>();  
        
        
        /// <summary>
        /// Deploy buttons by troop type, with separate maps for regular troops and preset troops.
        /// </summary>
        private Dictionary<TroopType, AttackDeployButton> _deployButtons = new Dictionary<TroopType,AttackDeployButton>();
        private Dictionary<TroopType, AttackDeployButton> _presetDeploybuttons = new Dictionary<TroopType,AttackDeployButton>();

        /// <summary>
        /// Slot-ordered like heroObjectsInHeroTemple; these lists are filled from outside this
        /// class.
        /// </summary>
        public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();
        public List<UIImageButton> skillButton = new List<UIImageButton>();
        
        /// <summary>
        /// The current deploy selection, set by ArrangeDeployButtons and OnDeployButtonClick and
        /// reset by Init.
        /// </summary>
        public ProductType deployProductType {       
            get;
            private set;
        }
        public TroopType deployTroopType {
            get;
            private set;
        }
        /// <summary>
        /// Rebuilds the troop bar from scratch. It relies on Init having already cleared the type
        /// lists, which are only appended to here.
        /// </summary>
        private void CreateTroopDeployUI()
        {
            _deployButtons.Clear();
            _presetDeploybuttons.Clear();

            DeleteOldButtons();

            int troopDeployButtonCount = 0;
            foreach (var troopObject in Main.instance.defenseMissionController.troopCounts)
            {
                _troopTypes.Add(troopObject.Key);
                AttackDeployButton deployButton = null;
                // A Trojan horse or donation entry with a count of exactly 1 takes its level from
                // the matching cached building. Every other entry takes its level from
                // troopLevels.
                if(troopObject.Key == TroopType.TROJANHORSE && troopObject.Value == 1)
                {
                    deployButton = CreateDeployButton(troopObject.Key, troopObject.Value,
                                                      Main.instance.defenseMissionController.myPlayerData.bgData.cachedTrojanHorse.bgProductTable.level, false);
                }
                else if(troopObject.Key == TroopType.DONATION && troopObject.Value == 1)
                {
                    deployButton = CreateDeployButton(troopObject.Key, troopObject.Value, 
                        Main.instance.defenseMissionController.myPlayerData.bgData.cachedGuildHall.bgProductTable.level, false);
                }
                else
                {
                    deployButton = CreateDeployButton(troopObject.Key, troopObject.Value, 
                                                      Main.instance.defenseMissionController.troopLevels[troopObject.Key], false);
                }
                if (deployButton != null)
                {
                    troopDeployButtonCount++;
                    _deployButtons.Add(troopObject.Key, deployButton);
                    deployButton.isPressed = false;
                }
            }
            
            // Only consecutive presets of the same type are skipped, so presetTroopObjects is
            // expected to be grouped by type. A repeated type further on would reach Add with a
            // key already present.
            TroopType preTroopType = TroopType.NONE;
            foreach (var presetTroop in Main.instance.defenseMissionController.presetTroopObjects)
            {
                AttackDeployButton deployButton = null;
                if (presetTroop.troopType == preTroopType)
                    continue;
                else
                {
                    preTroopType = presetTroop.troopType;
                    // The type is recorded before the count check, so a type with zero troops is
                    // still listed. It has no button, though, so UpdateTroopUI skips it.
                    _presetTroopTypes.Add(preTroopType);
                }
                 
                
                int troopCount = Main.instance.defenseMissionController.GetTroopObjectCount(preTroopType, true);
                if (troopCount == 0)
                    continue;
                   
                var troopObject = presetTroop;
                // The button shows the level of the first preset troop of each type.
                var troopLevel = troopObject.troopProductTable.level;
                deployButton = CreateDeployButton(preTroopType, troopCount, troopLevel, true);
                    
                if (deployButton != null)
                {
                    _presetDeploybuttons.Add(preTroopType, deployButton);
                    deployButton.isPressed = false;
                }
            }

            ArrangeDeployButtons(troopDeployButtonCount);
        }
        
        
        /// <summary>
        /// 유닛수가 갱신됐을 때 호출
        /// </summary>
        public void UpdateTroopUI()
        {
            // Refreshes every count from the controller. Regular buttons ask with false and preset
            // buttons with true, matching how they were built.
            foreach (var key in _troopTypes)
            {
                AttackDeployButton deployButton;
                if (_deployButtons.TryGetValue(key, out deployButton))
                {
                    deployButton.UpdateTroopCount(Main.instance.defenseMissionController.GetTroopObjectCount(key, false));
                }
            }
            foreach(var key in _presetTroopTypes)
            {
                AttackDeployButton deployButton = null;
                if (_presetDeploybuttons.TryGetValue(key, out deployButton))
                {
                    deployButton.UpdateTroopCount(Main.instance.defenseMissionController.GetTroopObjectCount(key, true));
                }

            }
        }
        
        public void DeleteOldButtons()
        {
            RenriVoUtility.DeleteChildObject(deploybuttonsUiGrid.gameObject, true);
        }
        
        /// <summary>
        /// Makes one troop button under the grid at 0.8 scale. The grid lays it out later, once
        /// ArrangeDeployButtons sets repositionNow.
        /// </summary>
        public AttackDeployButton CreateDeployButton(TroopType deployTroopType, int troopCount,int level, bool isPresetTroop)
        {
            var deployObject = (GameObject)Instantiate(battleDeployButtonPrefab);        
            var deployButton = deployObject.GetComponent<AttackDeployButton>();
                deployButton.transform.parent = deploybuttonsUiGrid.transform;
                deployButton.transform.localPosition = Vector3.zero;
                deployButton.transform.localScale = Vector3.one*0.8f;
                deployButton.Init(troopCount ,level, isPresetTroop, deployTroopType);
            return deployButton;
        }
        
        public void ArrangeDeployButtons(int troopDeployButtonCount)
        {
            // repositionNow has the grid lay out its children again. The first active child is
            // then selected as the default troop.
            deploybuttonsUiGrid.repositionNow = true;
            //유닛 버튼이 처음 생성될때, 자동으로 선택
            for (int i = 0; i < deploybuttonsUiGrid.transform.childCount; i++)
                {
                    if(deploybuttonsUiGrid.transform.GetChild(i).gameObject.activeSelf)
                    {
                        deployTroopType = deploybuttonsUiGrid.transform.GetChild(i).GetComponent<AttackDeployButton>().deployTroopType;
                        deploybuttonsUiGrid.transform.GetChild(i).GetComponent<AttackDeployButton>().isPressed = true;
                        deployProductType = ProductType.TROOP;
                        break;
                    }
                }
        }


        /// <summary>
        /// Coroutine that waits one frame, then lines up the hero list, the troop bar and the troop
        /// bar's clip area.
        /// </summary>
        protected IEnumerator WaitForRefresh()
        {
            yield return null;
            
            int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;
            
            if(heroCount > 0)
            {
                float gridSize = -heroGrid.cellWidth;
                heroList.transform.localPosition = new Vector3(gridSize * 0.5f + (heroCount-1) * gridSize, heroList.transform.localPosition.y, heroList.transform.localPosition.z);
                // The troop bar starts 600 units right of the hero list; with no heroes it sits at
                // a fixed x of 493.5.
                troopList.transform.localPosition = new Vector3(heroList.transform.localPosition.x + 600, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
    
                troopListPanel.transform.localPosition = new Vector3(0, 0, -1);
                // For example, anchor x 480 and troopList x 350 give screenRightEnd = 960 − 350 =
                // 610. With troopBarLeft x at -300 and softness 10, the clip is centred at (610 −
                // 300) / 2 = 155 and is 910 + 10 = 920 wide.
                screenRightEnd = bottomRightAnchor.localPosition.x *2 - troopList.transform.localPosition.x;
                troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x)/2, 0, (screenRightEnd - troopBarLeft.localPosition.x) + troopListPanel.clipSoftness.x, 0);
            }
            else
            {
                heroList.gameObject.SetActive(false);
                troopList.transform.localPosition = new Vector3(493.5f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
                troopListPanel.transform.localPosition = new Vector3(0, 0, -1);
                screenRightEnd = bottomRightAnchor.localPosition.x *2 - troopList.transform.localPosition.x;
                troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x)/2, 0, (screenRightEnd - troopBarLeft.localPosition.x) + troopListPanel.clipSoftness.x, 0);
            }
              
        }
        
        /// <summary>
        /// Keeps the controller's preset flag in line with the clicked group. Other buttons in that
        /// group are un-pressed, and every button in the other group is un-pressed too.
        /// </summary>
        public void OnDeployButtonClick(TroopType selectedButtonTroopType, bool isPresetTroop)
        {
            if (isPresetTroop != Main.instance.defenseMissionController.isPresetTroop)
            {
                Main.instance.defenseMissionController.isPresetTroop = isPresetTroop;
            }
            foreach (var keyValuePair in isPresetTroop ? _presetDeploybuttons : _deployButtons)
            {
                if (keyValuePair.Value.deployTroopType != selectedButtonTroopType)
                {
                    keyValuePair.Value.isPressed = false;
                }
            }
            
            foreach(var deployButton in !isPresetTroop ? _presetDeploybuttons : _deployButtons)
            {
                deployButton.Value.isPressed = false;
            }


            // A hero button leaves the troop selection as it is. A troop type is selected only if
            // troops of that kind are left, and choosing one cancels any pressed skill.
            if(selectedButtonTroopType != TroopType.HERO)
            {
                int troopCount = Main.instance.defenseMissionController.GetTroopObjectCount(selectedButtonTroopType, isPresetTroop);
                if (troopCount > 0)
                {
                    deployProductType = ProductType.TROOP;
                    deployTroopType = selectedButtonTroopType;
                    IsPressActiveSkill(false);
                }
                else
                {
                    deployProductType = ProductType.NONE;
                    deployTroopType = TroopType.NONE;
                }
            }
        }

        #region UILabel Event
        [Beebyte.Obfuscator.SkipRename]
        public void OnClickFirstHeroSkill()
        {
            // Slots 0, 1 and 2 map straight to hero positions, so a slot is only usable when that
            // many heroes are in the temple.
            OnClickActiveSkill(0);
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickSecondHeroSkill()
        {
            OnClickActiveSkill(1);
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickThirdHeroSkill()
        {
            OnClickActiveSkill(2);
        }
        
        [Beebyte.Obfuscator.SkipRename]
        private void DisableFirstHeroCooltimeEffect()
        {
            // Hides the ready effect that Update turns on when slot 0's cooldown ends.
            cooltimeEffects[0].SetActive(false);
        }
        
        [Beebyte.Obfuscator.SkipRename]
        private void DisableSecondHeroCooltimeEffect()
        {
            // Same as above for slot 1.
            cooltimeEffects[1].SetActive(false);
        }
        
        [Beebyte.Obfuscator.SkipRename]
        private void DisableThirdHeroCooltimeEffect()
        {
            // Same as above for slot 2.
            cooltimeEffects[2].SetActive(false);
        }
        
        /// <summary>
        /// Single switch for skill selection. Pressing also clears any troop selection through
        /// OnDeployButtonClick, and the current hero's aiming mode always follows the pressed
        /// state.
        /// </summary>
        public void IsPressActiveSkill(bool pressed)
        {
            isPressedSkillButton = pressed;
            
            if (pressed)
                OnDeployButtonClick(TroopType.NONE, false);  //기본공격 부대버튼 비활성화
            
            if(currentHero != null)
                currentHero.isHeroSkillInputMode = pressed;
        }
        #endregion
    }
}
