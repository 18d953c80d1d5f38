/*
 * Runs the cloud altar summon screen. It derives how many summons are available from a stored base
 * timestamp and the level's cooldown, shows the nectar cost after any discount event, and lists
 * the rewards the altar can give. Init resolves the altar level, its table and the discount, then
 * fills the reward grid; Update calls RefreshCoolTime every frame and runs the discount countdown.
 * A summon spends nectar on the client, syncs the action log and then sends the summon request,
 * and DidSummonCloudAltar stores the new base time from the reply and queues the result popup.
 * _currentTable, _remainedSummonCount and _summonCost are the state these steps share.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using Player.Bg;
using Player.Inbox;

namespace RenriVo.GUI.Windows
{
    public class CloudAltarWindow : BaseWindow
    {
        public UILabel			requiredNectarlabel;
        public UILabel          summonCountLabel;
        public UILabel          coolTimelabel;

        public UIGrid           cloudAltarGrid;
        public GameObject       cloudAltarItemComponentPrefab;

        public UIImageButton    uiButtonSummon;
        
        public GameObject       discountEventGo;
        public UILabel          discountEventLabel;
        public UILabel          discountRemainingTimeLabel;
        /// <summary>
        /// The starting value of -1 forces the first countdown write. After that, the label is
        /// rebuilt only when the remaining seconds change.
        /// </summary>
        long _oldDiscountRemainingTime = -1;
        protected RenriVo.Base.Event.DiscountCloudAltarNectar   discountEvent;

        protected int _discountRate;
        
        int _level;
        BgCloudAltarTable _currentTable;
        BgCloudAltar _cachedCloudAltar;
        int _remainedSummonCount;
        /// <summary>
        /// Keeps int.MaxValue when Init finds no table for the altar level.
        /// </summary>
        int _summonCost = int.MaxValue;

        UIDraggablePanel _uiDraggablePanel;

        /// <summary>
        /// Runs every frame. Once the event end time passes, the banner deactivates itself, and the
        /// activeSelf check then skips all further countdown work.
        /// </summary>
        protected override void Update()
        {   
            RefreshCoolTime();
            if (discountEventGo.activeSelf)
            {
                long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(discountEvent.endTime);
                if (remainTime > 0)
                {
                    if (_oldDiscountRemainingTime != remainTime)
                    {
                        _oldDiscountRemainingTime = remainTime;
                        discountRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
                                                                 JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
                    }
                }
                else
                {
                    discountEventGo.SetActive(false);
                }
            }
        }

        void OnDestroy()
        {
            _uiDraggablePanel = null;
        }

        /// <summary>
        /// A zero base time means the full count is available. Otherwise the count is the whole
        /// number of cooldowns elapsed since the base time, clamped to 0..summonCount. Without a
        /// table nothing is updated, and the count keeps its last value (0 before any table was
        /// found).
        /// </summary>
        void RefreshCoolTime()
        {
            if (_currentTable != null)
            {
                // 현재 소환 가능한 횟수를 계산.
                if (Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime == 0)
                {
                    _remainedSummonCount = _currentTable.summonCount;
                }
                else
                {
                    _remainedSummonCount = (int)(JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime) / _currentTable.summonCooltime);
                    _remainedSummonCount = Mathf.Clamp(_remainedSummonCount, 0, _currentTable.summonCount);      // 클라이언트에서는 횟수를 초과해서 계산될 수도 있기 때문에.                    
                }

                summonCountLabel.text = string.Format("{0} / {1}", _remainedSummonCount, _currentTable.summonCount);

                // 최대 소환 가능 갯수면 시간을 감춘다.
                if (_remainedSummonCount == _currentTable.summonCount)
                {
                    if (coolTimelabel.gameObject.activeSelf)
                    {
                        coolTimelabel.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!coolTimelabel.gameObject.activeSelf)
                    {
                        coolTimelabel.gameObject.SetActive(true);
                    }
                    // Time until the next summon is the end of the next cooldown slot. Example:
                    // cooldown 3600, summonCount 3 and 9000 s elapsed give 2 of 3. The next summon
                    // arrives at base + 3*3600, which is 1800 s from now.
                    long leftSecForNextSummon = Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime + (_remainedSummonCount + 1) * (int)_currentTable.summonCooltime - (long)JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                    
                    coolTimelabel.text = string.Format("{0}", JWWW.instance.serverTimestamp.GetRemainingTimeToString(leftSecForNextSummon));
                }
            }
        }
        
        /// <summary>
        /// An applied event counts only when its eventId is non-null and is also present in
        /// buildModeEvent. Otherwise the banner is hidden and discountEvent stays null, and that
        /// null is what the summon request later receives.
        /// </summary>
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            var discountRateEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_CLOUDALTARNECTAR);
            discountEventGo.SetActive(discountRateEvent.eventId != null);
            discountEvent = null;
            if (discountEventGo.activeSelf)
            {
                if (EventManager.instance.buildModeEvent.ContainsKey(discountRateEvent.eventId))
                {
                    discountEvent = EventManager.instance.buildModeEvent[discountRateEvent.eventId] as RenriVo.Base.Event.DiscountCloudAltarNectar;
                    discountEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), discountRateEvent.rate);
                }
                else
                {
                    discountEventGo.SetActive(false);
                }
            }
            _cachedCloudAltar = Main.instance.myPlayerDataManager.playerData.bgData.cachedCloudAltar;
            _level = _cachedCloudAltar.bgProductTable.level;
            if (BgTable.instance.bgCloudAltarTables.ContainsKey(_level))
            {
                _currentTable = BgTable.instance.bgCloudAltarTables[_level];
            }
            else
            {
                _currentTable = null;
            } 
            
            
            
            // The cost uses the applied event's rate. With no table for the level, the label keeps
            // its old text and _summonCost keeps its previous value.
            if (_currentTable != null)
            {
                _summonCost = EventManager.instance.CalcDiscountedValue(_currentTable.requiredNectar, discountRateEvent.rate);
                requiredNectarlabel.text = string.Format("{0}", _summonCost);
            }
            
            _uiDraggablePanel = transform.GetComponentInChildren<UIDraggablePanel>();

            // 소환 가능 횟수 계산
            RefreshCoolTime();

            // Old rows are removed first, so calling Init again rebuilds the list instead of
            // appending to it.
            RenriVoUtility.DeleteChildObject(cloudAltarGrid.gameObject);

            // 리스트 생성
            var itemTableList = BgTable.instance.GetCloudAltarItemListTableList(_level);
            GameObject go = null;
            CloudAltarItemComponent component = null;

            foreach (var itemTable in itemTableList)
            {
                // weight가 0이면 존재 자체를 표시 하지 않는다.
                if (itemTable.weight == 0)
                    continue;

                // 에테르 저장소가 있을때만 표시한다.
                if (itemTable.itemType == InboxItemType.AETHER)
                {
                    if (!Main.instance.buildController.myPlayerData.bgData.IsExistAetherStorage())
                        continue;
                }

                go = GameObject.Instantiate(cloudAltarItemComponentPrefab);
                component = go.GetComponent<CloudAltarItemComponent>();

                component.Init(itemTable);
                // Local scale and position are reset after reparenting, because setting
                // transform.parent keeps the world transform.
                component.transform.parent = cloudAltarGrid.gameObject.transform;
                component.transform.localScale = Vector3.one;
                component.transform.localPosition = Vector3.zero;
            }
            // Asks the grid to lay out the new children, then moves the scroll back to its start.
            cloudAltarGrid.repositionNow = true;

            if (_uiDraggablePanel != null)
            {
                _uiDraggablePanel.SetDragAmount(0f, 0f, false);
            }
        }

        IEnumerator InitDrag()
        {
            yield return null;

            if (_uiDraggablePanel != null)
            {
                _uiDraggablePanel.SetDragAmount(0, 0, false);
            }
        }
        
        public override void Close()
        {			
            base.Close();
        }
        
        /// <summary>
        /// The button is disabled at once to block repeated taps, and it is re-enabled on every
        /// early return or in DidSummonCloudAltar. Checks run in order: a summon must be available,
        /// the cost must fit within total nectar capacity (a cost above capacity can never be
        /// paid), and then the current nectar must cover it. A shortfall opens NeedResourcePopup
        /// with the missing amount and this method as the retry; for example, a cost of 500 with
        /// 320 held asks for 180.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickSummonButton()
        {
            uiButtonSummon.isEnabled = false;
            if (_remainedSummonCount <= 0)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.CloudAltarWindow_NeedSummonCount));
                uiButtonSummon.isEnabled = true;
                return;
            }

            if (_summonCost > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar));
                uiButtonSummon.isEnabled = true;
                return;
            }
            
            if (_summonCost > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
            {
                PopupHelper.instance.NeedResourcePopup(_summonCost - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickSummonButton);                
                uiButtonSummon.isEnabled = true;
                return;
            }

            // Nectar is deducted locally before the server sees the summon. The action log sync
            // must finish before DidActionLogSync sends RequestCloudAltarSummon.
            Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_summonCost);
            // 액션로그 동기화
            NetworkManager.instance.SyncActionLogData(DidActionLogSync, true, false, true);
        }

        public void DidActionLogSync(WWWItem item)
        {
            NetworkManager.instance.RequestCloudAltarSummon(discountEvent, DidSummonCloudAltar);
        }

        /// <summary>
        /// Re-enables the button before anything else, so error replies also restore it, and any
        /// error other than NONE returns with no further changes. last_summon_time becomes the new
        /// base time, so the next RefreshCoolTime counts from it. An item id missing from the item
        /// table ends without a popup.
        /// </summary>
        public void DidSummonCloudAltar(ServerErrorType errorType, Dictionary<string, object> dicData)
        {
            uiButtonSummon.isEnabled = true;

            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            if (dicData != null)
            {                
                string itemId = string.Empty;
                if (dicData.ContainsKey("cloudaltar_item_id"))
                {
                    itemId = dicData.GetString("cloudaltar_item_id");
                }

                if (dicData.ContainsKey("last_summon_time"))
                {
                    long l = dicData.GetLong("last_summon_time");
                    Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime = l;
                }

                if (!BgTable.instance.bgCloudAltarItemListTables.ContainsKey(itemId))
                {
                    return;
                }
                               
                CloudAltarResultPopup.InitArguments initArg = new CloudAltarResultPopup.InitArguments();

                BgCloudAltarItemListTable resultTable = BgTable.instance.bgCloudAltarItemListTables[itemId];
                initArg.itemInfo = resultTable.GetProductItemInfo();
                initArg.titleText = LocalizationTable.instance.GetString(LocalizationType.CloudAltarResultPopup_Item);

                PopupManager.instance.Enqueue<CloudAltarResultPopup>(initArg);

                // 재화 처리는 클라이언트에서 이미 적용해 놓았다.
                Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(Player.DailyMission.DailyMissionType.USECLOUDALTAR, 1);
                if (_currentTable != null)
                {
                    // Tracking reports the table's undiscounted requiredNectar, not _summonCost.
                    FiveRocksManager.instance.TrackCloudAltarWish(_currentTable.level, _currentTable.requiredNectar);
                }
            }
            NguiController.instance.HideProgressDialog();
        }       

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }
    }
}
