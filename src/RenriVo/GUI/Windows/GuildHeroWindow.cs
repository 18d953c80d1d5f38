/*
 * Runs a guild hero window with two tabs: a manage tab listing the guild's guardian heroes and a
 * purchase tab listing guardian shop entries. Init reads the window type, toggles the tabs and
 * fills the star, gem and slot-count labels, then starts a coroutine that builds the chosen tab's
 * list one frame later. On the manage tab, empty slots are padded with null entries, and buttons
 * are made only up to the circular grid's visible capacity and then reused through
 * OnItemChangeHandler. Selecting a button rebuilds the preview in _selectedGuardianHero, and
 * leaving the tab or closing destroys it. A slot purchase goes popup, request, response, and the
 * response raises the slot limit and deducts gems.
 */
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Guild;
using Player.Hero;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class GuildHeroWindow : BaseWindow
    {
        [Skip]
        public enum WindowType
        {
            /// <summary>
            /// Init unboxes its argument to this enum, so callers must pass a WindowType value.
            /// </summary>
            HERO_MANAGE = 0,
            HERO_PURCHASE = 1
        }
 
        /// <summary>
        /// Minimum number of entries on the manage list; shorter hero lists are padded with empty
        /// slots up to this.
        /// </summary>
        private const int MAX_COUNT = 9;
        /// <summary>
        /// Preview hero for the selected list entry; it is null when nothing is selected or an
        /// empty slot was chosen.
        /// </summary>
        private GuardianHeroObject _selectedGuardianHero;
 
        public GameObject myGuildHeroPrefab;
        public GameObject guildHeroManageTab;
        public UICheckbox guildHeroManageCheckbox;
        public UIDraggablePanel myGuildHeroPanel;
        public GameObject heroListComponentPrefab;
        public UICircularGrid myGuildHeroGrid;
        public UILabel heroNameLabel;
        public GameObject manageButtonGo;
        public GameObject selectGuardianLabelGo;
        public GameObject heroModel;
 
        public GameObject guildHeroShopPrefab;
        public GameObject guildHeroPurchaseTab;
        public UICheckbox guildHeroPurchaseCheckbox;
        public UIDraggablePanel guildHeroPurchasePanel;
        public UIGrid guildHeroPurchaseGrid;
        public UILabel heroNumberLabel;
        public UILabel starLabel;
        public UILabel gemLabel;
 
        private List<GuardianHeroObject> _guardianHeroList;
        /// <summary>
        /// Buttons created for the manage list; the list is cleared whenever that tab is rebuilt.
        /// </summary>
        private List<MyHeroListButtonMsgHandler> _myHeroBtnHandlerList = new List<MyHeroListButtonMsgHandler>();
        /// <summary>
        /// The current and previous selected buttons are kept so the highlight can move from one to
        /// the other.
        /// </summary>
        private MyHeroListButtonMsgHandler _curListButton;
        private MyHeroListButtonMsgHandler _oldListButton;
 
        //== IBaseWindowInterface implementation
 
        /// <summary>
        /// Override method for base windows
        /// </summary>
        /// <param name="windowInitArg">Object that has argument for base window init.</param>
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
 
            // Unboxing a non-WindowType object throws InvalidCastException, and unboxing null
            // throws NullReferenceException.
            WindowType windowType = (WindowType)windowInitArg;
            guildHeroManageTab.SetActive((WindowType.HERO_MANAGE == windowType) ? true : false);
            guildHeroPurchaseTab.SetActive((WindowType.HERO_PURCHASE == windowType) ? true : false);
 
            //set star and gem
            GuildData gData                         = Controller.Main.instance.myPlayerDataManager.playerData.guildData;
            starLabel.text                                    = gData.guildStar.ToString();
            gemLabel.text                                      = gData.guildGem.ToString();
            // Shows used over available guardian slots, for example "3/5".
            heroNumberLabel.text                      = gData.curGuardianCount + "/" + gData.maxGuardianCount;
            // The list itself is built in InitInterval, which waits a frame first.
            StartCoroutine(InitInterval(windowType));
        }
 
        /// <summary>
        /// Close this window.
        /// </summary>
        public override void Close()
        {
            base.Close();
            // Both grids are emptied on close because either tab may have built rows.
            RenriVoUtility.DeleteChildObject(myGuildHeroGrid.gameObject);
            RenriVoUtility.DeleteChildObject(guildHeroPurchaseGrid.gameObject);
            if (_selectedGuardianHero != null) {
                _selectedGuardianHero.DestroyHeroGo();
                _selectedGuardianHero = null;
            }
        }
 
        public override void BackButton()
        {
            base.BackButton();
        }
        //== IBaseWindowInterface implementation
 
        IEnumerator InitInterval(WindowType type)
        {
            // Waits one frame before building the rows.
            yield return null;
 
            if (WindowType.HERO_MANAGE == type) {
                // The name label and manage button stay hidden until a hero is picked.
                heroNameLabel.gameObject.SetActive(false);    
                manageButtonGo.SetActive(false);
                selectGuardianLabelGo.SetActive(true);
                _myHeroBtnHandlerList.Clear();
                guildHeroManageCheckbox.isChecked = true;
 
                IEnumerable<GuardianHeroObject> heroList = Controller.Main.instance.myPlayerDataManager.playerData.heroData.guardianHeroObjects;
                _guardianHeroList = new List<GuardianHeroObject>(heroList);
                // Fewer than nine heroes are padded up to nine, so 4 heroes get 5 null slots; at
                // nine or more, Count % 3 nulls are appended, which is none for 9 or 12.
                if (_guardianHeroList.Count >= MAX_COUNT) {
                    for (int k = 0; k < (_guardianHeroList.Count % 3); ++k) {
                        _guardianHeroList.Add(null);
                    }
                } else {
                    int subResult = MAX_COUNT - _guardianHeroList.Count;
                    for (int k = 0; k < subResult; ++k) {
                        _guardianHeroList.Add(null);
                    }
                }
 
                // Only as many rows as the panel can show are created; later entries reach the
                // screen by reinitializing these rows in OnItemChangeHandler.
                int minCount = Mathf.Min(_guardianHeroList.Count, myGuildHeroGrid.GetMaxObjectCountIndPanel());
                for (int i = 0; i < minCount; ++i) {
                    GameObject guardianListComponentGo = (GameObject)Instantiate(heroListComponentPrefab);
                    if (guardianListComponentGo == null) {
                        // A failed instantiation ends the coroutine and leaves the rows made so
                        // far.
                        yield break;
                    }
                    MyHeroListButtonMsgHandler btnMsgHandler = guardianListComponentGo.AddComponent<MyHeroListButtonMsgHandler>();
                    if (btnMsgHandler == null) {
                        yield break;
                    }
                    guardianListComponentGo.transform.parent = myGuildHeroGrid.transform;
                    guardianListComponentGo.transform.localPosition = Vector3.zero;
                    guardianListComponentGo.transform.localScale = Vector3.one;
                    // Each row gets its entry, the current selection and the click callback, and
                    // the last flag is true only for a real hero.
                    btnMsgHandler.Init(_guardianHeroList[i], myGuildHeroGrid, _selectedGuardianHero, new MyHeroListButtonMsgHandler.MyHeroListButtonDelegate(this.OnClickGuildHeroListButton), _guardianHeroList[i] != null ? true : false);
                    _myHeroBtnHandlerList.Add(btnMsgHandler);
                }
                // The recycle handler is set after the rows exist, and ArrangeChildObjects then
                // lays them out from index 0.
                myGuildHeroGrid.onItemChangeHandler = OnItemChangeHandler;
                myGuildHeroGrid.ArrangeChildObjects(0, true);
            } else if (type == WindowType.HERO_PURCHASE) {
                guildHeroPurchaseCheckbox.isChecked = true;  
 
                // One shop row is made for each record in the guild guardian table, and each row
                // is initialized with that record.
                foreach(var kv in ShopTable.instance.guildGuardianTable) {
                    GameObject guildHeroShopComponentGo = (GameObject)Instantiate(guildHeroShopPrefab);
                    if (guildHeroShopComponentGo == null) {
                        yield break;
                    }
                    GuildHeroShopComponent guildHeroShopComponent = guildHeroShopComponentGo.GetComponent<GuildHeroShopComponent>();
                    if (guildHeroShopComponent == null) {
                        yield break;
                    }
                    guildHeroShopComponentGo.transform.parent    = guildHeroPurchaseGrid.transform;
                    guildHeroShopComponentGo.transform.localPosition = Vector3.zero;
                    guildHeroShopComponentGo.transform.localScale    = Vector3.one;
                    guildHeroShopComponent.Init(kv.Value);
                }
                // Lays out the new shop rows in the grid.
                guildHeroPurchaseGrid.Reposition();
            }
        }
 
        //== Event handler
        [SkipRename]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }
 
        [SkipRename]
        private void OnClickGuildHeroManageTab()
        {
            // A click on the tab already shown does nothing, so the list is not rebuilt.
            if (guildHeroManageTab.activeSelf) {
                return;
            }
            guildHeroPurchaseTab.SetActive(false);
            guildHeroManageTab.SetActive(true);
 
            // Old rows are deleted before the rebuild so the coroutine does not add a second set.
            RenriVoUtility.DeleteChildObject(myGuildHeroGrid.gameObject);
            StartCoroutine(InitInterval(WindowType.HERO_MANAGE));
        }
 
        [SkipRename]
        private void OnClickGuildHeroPurchaseTab()
        {
            if (guildHeroPurchaseTab.activeSelf) {
                return;
            }
 
            // The preview belongs to the manage tab, so it is destroyed before switching to
            // purchase.
            if (_selectedGuardianHero != null) {
                _selectedGuardianHero.DestroyHeroGo();
                _selectedGuardianHero = null;
            }
            guildHeroManageTab.SetActive(false);
            guildHeroPurchaseTab.SetActive(true);
 
            RenriVoUtility.DeleteChildObject(guildHeroPurchaseGrid.gameObject);
            StartCoroutine(InitInterval(WindowType.HERO_PURCHASE)); 
        }
 
        [SkipRename]
        private void OnClickGuardianHeroManageButton()
        {
            GuardianHeroManageWindow.InitArgument argument = new GuardianHeroManageWindow.InitArgument();
            // Needs a selected hero; the manage button is only activated after a real hero has
            // been picked.
            argument.selectedGuardianObjectId = _selectedGuardianHero.id;
            WindowManager.instance.PushWindow<GuardianHeroManageWindow>(argument, true);
        }
 
        [SkipRename]
        private void OnClickGuildHeroListButton(MyHeroListButtonMsgHandler handler)
        {
            // The old button loses its highlight and the new one gains it before the entry type is
            // checked.
            _oldListButton = _curListButton;
            _curListButton = handler;
 
            if (_oldListButton != null) {
                _oldListButton.buttonHeroListComponent.selectedEffectGo.SetActive(false);
            }
            if (_curListButton != null) {
                _curListButton.buttonHeroListComponent.selectedEffectGo.SetActive(true);
            }
 
 
            GuardianHeroObject heroObj = _curListButton.buttonHeroObject as GuardianHeroObject;
            // An empty slot, or an entry that is not a guardian, clears the preview and shows the
            // selection prompt again.
            if (heroObj == null) {
                if (_selectedGuardianHero != null) { 
                    _selectedGuardianHero.DestroyHeroGo();
                    _selectedGuardianHero =  null;
                }
                manageButtonGo.SetActive(false);
                heroNameLabel.gameObject.SetActive(false);
                selectGuardianLabelGo.SetActive(true);
                return;
            }
 
            selectGuardianLabelGo.SetActive(false);
            manageButtonGo.SetActive(true);
            // The new-hero marker is cleared the first time the hero is selected.
            if (heroObj.isNewHero) {
                heroObj.isNewHero = false;
                _curListButton.buttonHeroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            }
            // Both branches end with a fresh preview; when one already exists it is destroyed
            // first so only one model occupies heroModel.
            if (_selectedGuardianHero == null) {
                _selectedGuardianHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIGuardianHero(heroModel, heroObj.heroProductTable, heroObj.id, true);
                heroNameLabel.gameObject.SetActive(true);
                // Shows the name and level against the cap, for example "Name(Lv3/10)".
                heroNameLabel.text = string.Format("{0}(Lv{1}/{2})", _selectedGuardianHero.heroName, _selectedGuardianHero.level, _selectedGuardianHero.maxLevel);
            } else {
                if (_selectedGuardianHero != null) { 
                    _selectedGuardianHero.DestroyHeroGo();
                    _selectedGuardianHero =  null;
                }
                _selectedGuardianHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIGuardianHero(heroModel, heroObj.heroProductTable, heroObj.id, true);
                heroNameLabel.gameObject.SetActive(true);
                heroNameLabel.text = string.Format("{0}(Lv{1}/{2})", _selectedGuardianHero.heroName, _selectedGuardianHero.level, _selectedGuardianHero.maxLevel);
            }
        }
 
        /// <summary>
        /// Opens the info window for the shop record held by the clicked shop row.
        /// </summary>
        [SkipRename]
        public void OnClickGuildHeroInfoButton(GuildHeroShopComponent component)
        {
            GuildHeroInfoWindow.InitArguments initArg = new GuildHeroInfoWindow.InitArguments();
            initArg.guardianRecord = component.record;
            WindowManager.instance.PushWindow<GuildHeroInfoWindow>(initArg, true);
        }
 
        [SkipRename]
        private void OnClickHeroSlotButton()
        {
            int currentMaximumSlot = Controller.Main.instance.myPlayerDataManager.playerData.guildData.maxGuardianCount;
            // Each slot purchase adds this many slots, and the same count is passed on as the
            // popup's first-button argument.
            int subtractCount = 1;
 
            // slots are full
            if (currentMaximumSlot == ConfigDataTable.instance.guildGuardianMaximumSlot) {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildHeroInfo_SlotIsFull), 5f);
                return;
            }
 
            GuardianHeroSlotPurchasePopup.InitArguments initArg = new GuardianHeroSlotPurchasePopup.InitArguments();
            initArg.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildHero_SlotPopupTitle);
            initArg.mainDescText  = LocalizationTable.instance.GetString(LocalizationType.GuildHero_SlotPopupDesc);
            // Shows the slot change, for example "5->6".
            initArg.subDescText = currentMaximumSlot + "->" + (currentMaximumSlot + subtractCount);
            initArg.firstButtonText = string.Empty;
            initArg.firstButtonClickHandler = new GuardianHeroSlotPurchasePopup.FirstButtonClickDelegate(this.ProceedGuardianHeroSlotPurchase);
            initArg.firstButtonArg = subtractCount;
            initArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.EnhanceHeroPopup_Cancel);
            initArg.secondButtonClickHandler = null;
            initArg.secondButtonArg = null;
            
            PopupManager.instance.Enqueue<GuardianHeroSlotPurchasePopup>(initArg, BasePopup.PopupType.NORMAL);
        } 
 
        private void ProceedGuardianHeroSlotPurchase(object arg)
        {
            // A negative count stops here, and zero still sends a request.
            int sub = (int)arg;
            if (sub < 0) {
                return;
            }
 
            Manager.NetworkManager.instance.RequestGuildTownGuardianIncLimitCount(ResponseGuildTownGuardianIncLimitCount, sub);
        }
 
        private void ResponseGuildTownGuardianIncLimitCount(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            // Errors are shown and leave the slot count and gem balance unchanged.
            if (errorType != ServerErrorType.NONE) {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }
 
            // Nothing is updated unless the response carries the new limit.
            if (dic.ContainsKey("limit_count")) {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildHero_SlotComplete), 5f);
                GuildData guildData = Controller.Main.instance.myPlayerDataManager.playerData.guildData;
                int limitCount = dic.GetInt("limit_count");
                int subResult = 0;
                // The gem cost is the number of slots gained times the slot price, so the
                // difference must be taken before maxGuardianCount is overwritten; for example, a
                // limit of 6 against 5 charges one slot price.
                subResult = limitCount - guildData.maxGuardianCount;
                guildData.UseGuildGem(subResult * ConfigDataTable.instance.guildGuardianSlotPrice);
                gemLabel.text = guildData.guildGem.ToString();      
                guildData.maxGuardianCount = limitCount;        
                heroNumberLabel.text = guildData.curGuardianCount + "/" + guildData.maxGuardianCount;
            }
        }
 
        /// <summary>
        /// Reinitializes a recycled row for the list entry at index and returns true, or returns
        /// false when index is past the end of the list.
        /// </summary>
        private bool OnItemChangeHandler(GameObject obj, int index)
        {
            if (index < _guardianHeroList.Count) {
 
                obj.GetComponent<MyHeroListButtonMsgHandler>().Init(_guardianHeroList[index], myGuildHeroGrid, _selectedGuardianHero, new MyHeroListButtonMsgHandler.MyHeroListButtonDelegate(this.OnClickGuildHeroListButton), _guardianHeroList[index] != null ? true : false);
                return true;
            }
            return false;
        }
 
    }
}
