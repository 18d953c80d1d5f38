/*
 * Shows the next research level of one troop type in a laboratory window, with its cost, time,
 * stat bars and combat properties, and starts that research when the player asks. Init reads any
 * troop-upgrade discount and finds the player's laboratory and its researchable-troop state. It
 * greys out the research button if research is already running, then fills the labels through
 * SetResearchInfoData, which calls SetTroopInfoBar and SetProperty. Update counts down the
 * discount banner. Research checks discount expiry, the already-researching case, laboratory
 * level, resources and free slots, and can loop back through the add-slot or need-resource popups.
 * Close puts back the button sprites that Init swapped out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BuildingMenu;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Boosting;
using Player.Troop;

namespace RenriVo.GUI.Windows
{
    public class TroopResearchWindow : BaseWindow
    {
        /// <summary>
        /// Keys into the sprite backup dictionary; Init writes these three keys and Close reads the
        /// same three.
        /// </summary>
        private const string NORMAL_SPRITE="normalSprite";
        private const string HOVER_SPRITE="hoverSprite";
        private const string PRESSED_SPRITE="pressedSprite";
        public UILabel researchInfoTitle;
        public UITexture troopImage;
        public UILabel researchTimeLabel;
        public UILabel researchCostLabel;
        public UISprite researchCostType;
        public UIImageButton researchButton;
        public GameObject dpsGo;
        public GameObject hpGo;
        public GameObject trainingCostGo;
        public UILabel favoriteTarget;
        public UILabel damageType;
        public UILabel target;
        public UILabel housingSpace;
        public UILabel trainingTime;
        public UILabel movementSpeed;
        public UISprite trainingCostTypeSprite;

        /// <summary>
        /// Full-scale values for the progress bars, taken from the highest table of the troop type
        /// and recomputed each time SetTroopInfoBar runs.
        /// </summary>
        private int _maxDps;
        private int _maxHp;
        private int _maxTrainingCost;
        private TroopData _troopData;
        private TroopType _currentTroopType;
        private BgLaboratory _bgLaboratory;
        private BgResearchableTroopObject _bgResearchableTroopObject;

        /// <summary>
        /// Holds the button's own normal, hover and pressed sprite names while Init shows it as
        /// disabled; an empty dictionary means there is nothing to restore.
        /// </summary>
        private Dictionary<string, string> _researchButtonSpriteNameBackupDic=new Dictionary<string, string>();
        
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // Any argument that is not a TroopType leaves the window as base.Init set it, and the
            // discount fields keep their old values.
            if(!(windowInitArg is TroopType)) return;

            // Reset first so a reused window does not carry the previous troop's discount into
            // cost calculations when no event applies.
            discountRate=0;
            discountEndTime=0;


            //EventManager 가져와서 변수 세팅
            discountResearchEventGo.SetActive(false);
            // A rate of zero keeps the banner hidden and leaves all costs at full price.
            var eventInfo=EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_TROOPUPGRADE);
            discountRate=eventInfo.rate;
            
            if(discountRate>0){
                // The end time comes from the player's coupon when the discount is a research
                // coupon, and otherwise from the event record looked up by eventId.
                if(eventInfo.boostingType==BoostingCouponType.RESEARCH_DC){
                    BoostingData.BoostingCoupon coupon= Main.instance.myPlayerDataManager.playerData.boostingData.GetBoostInfo(BoostingCouponType.RESEARCH_DC);
                    discountEndTime=coupon.expiredTime;
                }else{
                    DiscountTroopUpgrade e= EventManager.instance.buildModeEvent[eventInfo.eventId] as DiscountTroopUpgrade;
                    discountEndTime=e.endTime;
                }

                // While a RESEARCH_DC coupon is applied the banner stays hidden, yet discountRate
                // still lowers the shown and charged cost.
                if(!Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.RESEARCH_DC))
                {
                    discountResearchEventGo.SetActive(true);
                    discountResearchEventLabel.text=string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), discountRate);

                }
                
            }
            TroopType troopType = (TroopType)windowInitArg;
            // Takes the first laboratory in the player's building data; the researchable-troop
            // slot state used by the rest of the window hangs off it.
            _bgLaboratory=Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.LABORATORY).ElementAt(0) as BgLaboratory;
            _bgResearchableTroopObject=_bgLaboratory.bgResearchableTroopObject;

            // 플레이어 테이블 레벨에 맞는 트루프 정보 획득
            _troopData=Main.instance.myPlayerDataManager.playerData.troopData;
            _currentTroopType = troopType;

            // Set on every Init because the same window instance can be shown again for another
            // troop.
            if(researchButton!=null) researchButton.isEnabled=true;

            // 연구중이라면 Disable 적용
            if(_bgLaboratory!=null && researchButton!=null)
            {
                // && binds tighter than ||, so the button is greyed when this troop already sits
                // in the main or sub slot, when there is one slot and main time is running, or
                // when both main and sub times are above zero. Example: researchSlot 1 and
                // mainResearchTime 300 greys it for every troop. Only the sprites change,
                // isEnabled stays true, so a click still reaches Research, which then reports why.
                if(_bgResearchableTroopObject.mainResearchingItemType==_currentTroopType ||
                   _bgResearchableTroopObject.subResearchingItemType==_currentTroopType ||
                   (_bgResearchableTroopObject.researchSlot==1 && _bgResearchableTroopObject.mainResearchTime>0 || _bgResearchableTroopObject.mainResearchTime>0 && _bgResearchableTroopObject.subRemainingResearchTime>0))
                {
                    // Cleared before Add because Dictionary.Add throws on a duplicate key if Init
                    // runs twice without a Close in between.
                    _researchButtonSpriteNameBackupDic.Clear();
                    _researchButtonSpriteNameBackupDic.Add(NORMAL_SPRITE, researchButton.normalSprite);
                    _researchButtonSpriteNameBackupDic.Add(HOVER_SPRITE, researchButton.hoverSprite);
                    _researchButtonSpriteNameBackupDic.Add(PRESSED_SPRITE, researchButton.pressedSprite);

                    researchButton.normalSprite=researchButton.disabledSprite;
                    researchButton.hoverSprite=researchButton.disabledSprite;
                    researchButton.pressedSprite=researchButton.disabledSprite;

                    // The target sprite is set directly so the disabled look shows at once;
                    // MakePixelPerfect resizes it to that sprite's native size.
                    researchButton.target.spriteName=researchButton.disabledSprite;
                    researchButton.target.MakePixelPerfect();
                }
            }


            // Must run last, since it reads _troopData, _currentTroopType,
            // _bgResearchableTroopObject and discountRate, all set above.
            SetResearchInfoData();
        }

        public override void Close()
        {
            base.Close();

            // The count check skips the restore when Init never swapped sprites, and clearing
            // afterwards stops a later Close from putting back stale names.
            if(researchButton!=null && _researchButtonSpriteNameBackupDic.Count>0)
            {
                if(_researchButtonSpriteNameBackupDic.ContainsKey(NORMAL_SPRITE)) researchButton.normalSprite=_researchButtonSpriteNameBackupDic[NORMAL_SPRITE];
                if(_researchButtonSpriteNameBackupDic.ContainsKey(HOVER_SPRITE)) researchButton.hoverSprite=_researchButtonSpriteNameBackupDic[HOVER_SPRITE];
                if(_researchButtonSpriteNameBackupDic.ContainsKey(PRESSED_SPRITE)) researchButton.pressedSprite=_researchButtonSpriteNameBackupDic[PRESSED_SPRITE];

                _researchButtonSpriteNameBackupDic.Clear();
            }
        }

        /// <summary>
        /// Reports RESEARCH_DC as the coupon type this window works with to the base window.
        /// </summary>
        protected override BoostingCouponType GetBoostingCouponType()
        {
            return BoostingCouponType.RESEARCH_DC;
        }

        protected override void Update()
        {
            base.Update();

            // Runs only while the banner is visible, and rewrites the label only when the
            // remaining value differs from the one shown last frame.
            if(discountRate>0 && discountResearchEventGo.activeSelf)
            {
                long remainingTime=JWWW.instance.serverTimestamp.GetRemainingTime(discountEndTime);
                // At zero or below the banner hides, but discountRate keeps its value, so Research
                // still sees a discount and shows the expiry popup.
                if(remainingTime>0)
                {
                    if(oldRemainingTime!=remainingTime)
                    {
                        oldRemainingTime=remainingTime;
                        eventRemainingTimeLabel.text=string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(oldRemainingTime));
                    }
                }else{
                    //시간 만료
                    discountResearchEventGo.SetActive(false);
                }
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }

        /// <summary>
        /// Cost, time and image come from the next-upgrade table, while the title's name and the
        /// properties come from the current-level table.
        /// </summary>
        void SetResearchInfoData()
        {
            var currentTroopProductTable=_troopData.GetCurrentLevelTroopProductTable(_currentTroopType);
            var troopProductTable=_troopData.GetNextUpgradeTroopProductTable(_currentTroopType);
            int researchCost=0;
            bool isAether=false;

            // Nectar wins whenever its cost is nonzero, and otherwise aether is used; for example
            // upgradeNectar 0 and upgradeAether 500 shows 500 with the aether icon.
            if(troopProductTable.upgradeNectar!=0)
            {
                researchCost=troopProductTable.upgradeNectar;
                researchCostType.spriteName="CommonIcon_Resource_Nectar";
            }else{
                researchCost=troopProductTable.upgradeAether;
                researchCostType.spriteName="CommonIcon_Resource_Aether";
                isAether=true;
            }

            if(discountRate>0)
            {
                researchCost=EventManager.instance.CalcDiscountedValue(researchCost, discountRate);
            }

            researchCostLabel.text=researchCost.ToString();
            troopImage.mainTexture=troopProductTable.troopPose;
            // The title gets the name, the current level and that level plus one; for example
            // level 3 fills in 3 and 4.
            researchInfoTitle.text=string.Format(LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_TroopTitle), currentTroopProductTable.name, _bgResearchableTroopObject.levelList[_currentTroopType], _bgResearchableTroopObject.levelList[_currentTroopType]+1);
            
            long researchTime=troopProductTable.upgradeTime;

            researchTimeLabel.text=JWWW.instance.serverTimestamp.GetRemainingTimeToString(researchTime);

            if(isAether)
            {
                // The label turns red when the discounted cost is more than the player holds of
                // the chosen resource, e.g. cost 800 with 600 stored.
                researchCostLabel.color=(researchCost<=Main.instance.myPlayerDataManager.playerData.bgData.totalAether ? Color.white : Color.red);
            }else{
                researchCostLabel.color=(researchCost<=Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.white : Color.red);
            }

            SetTroopInfoBar(_currentTroopType);
            SetProperty(currentTroopProductTable);
        }

        /// <summary>
        /// Each bar gets the current value, the next-level value and a maximum, where the maximum
        /// is the last table of this troop type in the table dictionary's enumeration order.
        /// </summary>
        void SetTroopInfoBar(TroopType troopType)
        {
            var currentTroopProductTable=_troopData.GetCurrentLevelTroopProductTable(troopType);
            var troopProductTable=_troopData.GetNextUpgradeTroopProductTable(troopType);

            // If no table matches troopType, the list is empty and indexing at Count-1 below
            // throws.
            IEnumerable<TroopProductTable> troopProductTables = 
                from troopInfos 
                    in TroopTable.instance.troopProductTables
                where troopInfos.Value.troopResourceTable.troopType == troopType
                select troopInfos.Value;
            List<TroopProductTable> allProductsOfTheTroops = troopProductTables.ToList();

            // DPS is attack damage divided by attack interval, rounded; for example 30 damage
            // every 1.5 gives 20.
            _maxDps=Mathf.RoundToInt(allProductsOfTheTroops[allProductsOfTheTroops.Count-1].attackDamage/allProductsOfTheTroops[allProductsOfTheTroops.Count-1].attackInterval);
            _maxHp=allProductsOfTheTroops[allProductsOfTheTroops.Count-1].hp;
            // Training cost takes the larger of the two resource costs, so nectar 0 and aether 50
            // counts as 50; the bars below use the same rule.
            _maxTrainingCost=Mathf.Max(allProductsOfTheTroops[allProductsOfTheTroops.Count-1].trainNectar, allProductsOfTheTroops[allProductsOfTheTroops.Count-1].trainAether);

            dpsGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(Mathf.RoundToInt(currentTroopProductTable.attackDamage/currentTroopProductTable.attackInterval), Mathf.RoundToInt(troopProductTable.attackDamage/troopProductTable.attackInterval), _maxDps);
            
            hpGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(currentTroopProductTable.hp, troopProductTable.hp, _maxHp);

            trainingCostGo.GetComponent<UpgradeProgressBarSetting>().ProgressBarSetting(Mathf.Max(currentTroopProductTable.trainNectar, currentTroopProductTable.trainAether), Mathf.Max(troopProductTable.trainNectar, troopProductTable.trainAether), _maxTrainingCost);
            // The icon is nectar when the current level's training nectar is positive, and aether
            // otherwise.
            trainingCostTypeSprite.spriteName = ((currentTroopProductTable.trainNectar > 0) ? "CommonIcon_Resource_Nectar" : "CommonIcon_Resource_Aether");
        }

        

        public void SetProperty(TroopProductTable currentTroopProductTalbe)
        {
            // Categories not listed leave whatever text the label held before.
            switch(currentTroopProductTalbe.favoriteTargetBgCategory){
                case BgTargetCategoryType.NORMAL:
                    favoriteTarget.text=LocalizationTable.instance.GetString(LocalizationType.TroopInfoWindow_TargetNormal);
                break;
                case BgTargetCategoryType.DEFENSE:
                    favoriteTarget.text=LocalizationTable.instance.GetString(LocalizationType.TroopInfoWindow_TargetDefense);
                break;
                case BgTargetCategoryType.RESOURCE:
                    favoriteTarget.text=LocalizationTable.instance.GetString(LocalizationType.TroopInfoWindow_TargetResource);
                break;
                case BgTargetCategoryType.WALL:
                    favoriteTarget.text=LocalizationTable.instance.GetString(LocalizationType.TroopInfoWindow_TargetWall);
                break;
                default:
                break;
            }

            damageType.text= (currentTroopProductTalbe.isSplashAttack ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle));
            // Air and ground gives Both, air alone gives Air, and anything else, including
            // neither, gives Ground.
            target.text= (currentTroopProductTalbe.isAttackAir ? (currentTroopProductTalbe.isAttackGround ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeBoth) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeAir)) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeGround));

            housingSpace.text=currentTroopProductTalbe.housingSpace.ToString();
            trainingTime.text=JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentTroopProductTalbe.trainTime);
            movementSpeed.text=currentTroopProductTalbe.movementSpeed.ToString();
        }

        [Beebyte.Obfuscator.SkipRename]
        public void Research()
        {
            // Once the discount has ended, no research is charged; the popup's button calls Init
            // again with the current troop type through buttonArg, which reloads the discount
            // state and the shown cost.
            if(discountRate>0 && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()>discountEndTime)
            {
                //이벤트 만료 팝업 후 팝업 닫기
                
                OneButtonPopup.InitArguments popupArg = new OneButtonPopup.InitArguments();
                popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title);
                popupArg.descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc);
                popupArg.resourceType = BasePopup.ResourceType.NONE;
                popupArg.buttonClickHandler = delegate(System.Object arg) {
                    PopupManager.instance.Dequeue();
                    Init(arg);
                };
                popupArg.buttonArg=_currentTroopType;
                popupArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                PopupManager.instance.Enqueue<OneButtonPopup>(popupArg);

                return;
            }

            // Here aether is picked first when its cost is above zero, the same discount is
            // applied, and then the checks run in order: already researching, laboratory level,
            // resources, then slot availability.
            var troopProductTable=_troopData.GetNextUpgradeTroopProductTable(_currentTroopType);
            bool isAether=false;
            int researchCost=0;

            if(troopProductTable.upgradeAether>0)
            {
                researchCost=troopProductTable.upgradeAether;
                isAether=true;
            }else{
                researchCost=troopProductTable.upgradeNectar;
            }
            
            if(discountRate>0)
            {
                researchCost=EventManager.instance.CalcDiscountedValue(researchCost, discountRate);
            }

            // 이미 연구중이라면
            if(_bgResearchableTroopObject.mainResearchingItemType==_currentTroopType || _bgResearchableTroopObject.subResearchingItemType==_currentTroopType)
            {
                // Stops before any level or resource check when this troop already occupies the
                // main or sub slot.
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_Researching), 5);
                return;
            }

            // 레벨
            if(troopProductTable.upgradeRequiredLaboratoryLevel<=_bgLaboratory.bgProductTable.level)
            {
                // 자원 보유량 체크
                if(researchCost<=(isAether ? Main.instance.myPlayerDataManager.playerData.bgData.totalAether : Main.instance.myPlayerDataManager.playerData.bgData.totalNectar))
                {
                    // 연구 슬롯으로 확인
                    if(_bgResearchableTroopObject.researchSlot==1 && _bgResearchableTroopObject.mainResearchTime!=0)
                    {
                        // With one slot and main time running, this offers a second slot for
                        // laboratorySlotPrice gems; confirming runs ConfirmAddSlot, which calls
                        // Research again.
                        TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
                        popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_ConfirmTitle);
                        popupArg.descText = LocalizationTable.instance.GetString(LocalizationType.LaboratoryWindow_RequestAddSlotDesc);
                        popupArg.resourceType = BasePopup.ResourceType.GEM;
                        popupArg.firstButtonText = ConfigDataTable.instance.laboratorySlotPrice.ToString();
                        popupArg.firstButtonClickHandler = ConfirmAddSlot;
                        popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                        popupArg.secondButtonClickHandler = ClosePopup;
                        PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg);
                    }
                    else if(_bgResearchableTroopObject.mainResearchTime == 0 || (_bgResearchableTroopObject.researchSlot>1 && _bgResearchableTroopObject.subResearchTime == 0))
                    {
                        // The main slot is filled first; the sub slot is used only when
                        // researchSlot is exactly 2 and its time is zero. Example: researchSlot 2,
                        // main 120, sub 0 puts the troop in the sub slot. Any other case returns
                        // without a message.
                        if(_bgResearchableTroopObject.mainResearchTime == 0){
                            _bgResearchableTroopObject.mainResearchingItemType=_currentTroopType;
                        }else if(_bgResearchableTroopObject.researchSlot==2 && _bgResearchableTroopObject.subResearchTime == 0){
                            _bgResearchableTroopObject.subResearchingItemType=_currentTroopType;
                        }else{
                            return;
                        }

                        // The laboratory's Research reads the item type written just above; on
                        // success this window pops and LaboratoryWindow is set up again with
                        // laboratoryType 1.
                        if(_bgLaboratory.Research(ResearchType.TROOP))
                        {
                            WindowManager.instance.PopWindow();
                            
                            var arg=new LaboratoryWindow.InitArguments();
                            arg.bgObject=_bgLaboratory;
                            arg.laboratoryType=1;
                            WindowManager.instance.GetWindow<LaboratoryWindow>().Init(arg);

                            NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_Research), troopProductTable.name),5);
                        }
                    }
                    else
                    {
                        // Reached when the slots are more than one but both are busy.
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_Researching),5);
                    }
                }
                // 자원이 부족할 경우
                else
                {
                    // A cost above storage capacity cannot be met by buying, so only a message is
                    // shown. Otherwise the popup gets the shortfall, e.g. cost 1000 and 600 stored
                    // gives 400, with Research as the retry callback.
                    if(!isAether && researchCost>Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity){
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5);
                    }else if(isAether && researchCost>Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity){
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughAetherCapacity), 5);
                    }else if(isAether){
                        int needResource = researchCost-Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
                        PopupHelper.instance. NeedResourcePopup(needResource, NguiController.CostType.AETHER, Research);
                    }else{
                        int needResource = researchCost-Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
                        PopupHelper.instance.NeedResourcePopup(needResource, NguiController.CostType.NECTAR, Research);
                    }
                }
            }
            // 레벨 문제
            else
            {
                // The message shows the laboratory level that the next upgrade requires.
                NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UpgradeLaboratory), troopProductTable.upgradeRequiredLaboratoryLevel), 5);
            }
        }

        /// <summary>
        /// The slot popup is dequeued first. With enough gems, a slot is added and Research runs
        /// again so the troop goes into the new slot. Too few gems shows a message and the gem
        /// popup instead.
        /// </summary>
        void ConfirmAddSlot(object arg)
        {
            PopupManager.instance.Dequeue();

            if(Main.instance.myPlayerDataManager.playerData.basicData.gem<ConfigDataTable.instance.laboratorySlotPrice){
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5);
                PopupHelper.instance.NeedGemPopup();
                return;
            }
            
            _bgResearchableTroopObject.AddResearchSlot(null, null);

            Research();
        }

        /// <summary>
        /// The Cancel button only removes the popup and starts nothing.
        /// </summary>
        void ClosePopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Discount banner widgets, shown in Init and counted down in Update.
        /// </summary>
        public GameObject discountResearchEventGo;
        public UILabel discountResearchEventLabel;

        public UILabel eventRemainingTimeLabel;

        /// <summary>
        /// discountRate 0 means no discount; discountEndTime is a server timestamp checked in
        /// Update and Research; oldRemainingTime is the last value written to the banner label.
        /// </summary>
        int discountRate;
        long discountEndTime;
        long oldRemainingTime;
    }
}
