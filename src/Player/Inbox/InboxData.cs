/*
 * Keeps the player's inbox as a dictionary of items keyed by id. It holds both in-game items and
 * items read from the server, told apart by each item's isServerInboxItem flag. Items enter
 * through CreateInboxItem, with a fresh id from count or an id read in Deserialize, and leave
 * through RemoveInboxItem, which items call when opened, expired or invalid. A timer only marks a
 * server fetch as due; the next RefreshServerInboxData call sends the request. Serialize saves
 * only in-game items and count, so server items are fetched again after a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Hud;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Inventory;
using UnityEngine;

namespace Player.Inbox
{
    public class InboxData : BaseData
    {
        /// <summary>
        /// Called with no arguments once a server refresh finishes, or at once when no fetch is
        /// due.
        /// </summary>
        public delegate void RefreshServerInboxDataDelegateCallback();

        /// <summary>
        /// Backing store for ImageCachingTable, created on first read.
        /// </summary>
        private Dictionary<string, Texture2D> _ImageCachingTable;

        /// <summary>
        /// True only while DeserializeServerInboxData runs; Deserialize reads it to decide whether
        /// the items it creates are server items.
        /// </summary>
        private bool _isDeserializingServerInboxData;

        /// <summary>
        /// Holds every item by id, expired ones included until they are removed; the list getters
        /// filter out expired items.
        /// </summary>
        private Dictionary<string, InboxItem> _inboxItems = new Dictionary<string, InboxItem>();

        /// <summary>
        /// Interval read from ConfigDataTable the last time the refresh timer was armed.
        /// </summary>
        private int _serverInboxRefreshInterval;

        /// <summary>
        /// Set by the timer, by a forced refresh or by a non-positive interval; cleared only when a
        /// server response arrives.
        /// </summary>
        private bool _serverInboxRefreshRequired;

        /// <summary>
        /// Only one pending callback is kept, so a later RefreshServerInboxData call replaces an
        /// earlier one that is still waiting for its response.
        /// </summary>
        private RefreshServerInboxDataDelegateCallback _serverInboxRefreshCallback;

        /// <summary>
        /// Number of ids issued by CreateUniqueId; saved as CNT so new ids do not restart at 1
        /// after a reload.
        /// </summary>
        public int count
        {
            get;
            private set;
        }

        /// <summary>
        /// Never returns null: a null field, including one set through the setter, is replaced by a
        /// new empty table on the next read.
        /// </summary>
        public Dictionary<string, Texture2D> ImageCachingTable
        {
            get
            {
                if (_ImageCachingTable == null)
                {
                    _ImageCachingTable = new Dictionary<string, Texture2D>();
                }
                return _ImageCachingTable;
            }
            set
            {
                _ImageCachingTable = value;
            }
        }

        /// <summary>
        /// Version 100 is written as VER by Serialize; Deserialize may later overwrite both version
        /// and count.
        /// </summary>
        public InboxData(PlayerData playerData)
        {
            this.playerData = playerData;
            version = 100;
            count = 0;
        }

        public override void ResetGamePlayData()
        {
        }

        /// <summary>
        /// The forced server fetch happens only in BUILD mode after the tutorial is complete, while
        /// the refresh timer is armed in every mode.
        /// </summary>
        public override void ArrangeData()
        {
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD &&
                RenriVo.Controller.Main.instance.myPlayerDataManager.isTutorialComplete)
            {
                RefreshServerInboxData(null, true);
            }
            RegisterServerInboxRefreshTimer();
        }

        /// <summary>
        /// Ids come from CreateUniqueId, so with count at 4 the new item gets id "5". If that id is
        /// already held, null is returned and count has still advanced.
        /// </summary>
        public InboxItem CreateInboxItem(InboxItemType type, bool isServerInboxItem, bool updateGui, int value = 0)
        {
            return CreateInboxItem(CreateUniqueId(), type, isServerInboxItem, updateGui, value);
        }

        public InboxItem CreateInboxItem(string uniqueId, InboxItemType type, bool isServerInboxItem, bool updateGui, int value = 0)
        {
            InboxItem inboxItem = null;
            // A duplicate id leaves the held item untouched and returns null; Deserialize relies
            // on this so that a second server read does not add the same item twice.
            if (_inboxItems.ContainsKey(uniqueId))
            {
                return null;
            }
            // Only GOLD, NECTAR, AETHER, GEM and EMBLEM receive value, while EXP_STONE and
            // SPMISSION_TICKET get 0. Any type without a case, such as NONE, leaves inboxItem
            // null, so nothing is added.
            switch (type)
            {
                case InboxItemType.GOLD:
                    inboxItem = new InboxItemGold(uniqueId, this, isServerInboxItem, value);
                    break;
                case InboxItemType.NECTAR:
                    inboxItem = new InboxItemNectar(uniqueId, this, isServerInboxItem, value);
                    break;
                case InboxItemType.AETHER:
                    inboxItem = new InboxItemAether(uniqueId, this, isServerInboxItem, value);
                    break;
                case InboxItemType.GEM:
                    inboxItem = new InboxItemGem(uniqueId, this, isServerInboxItem, value);
                    break;
                case InboxItemType.EQUIPMENT:
                    inboxItem = new InboxItemEquipment(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.WEAPON_VOUCHER:
                    inboxItem = new InboxItemWeaponVoucher(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.ARMOR_VOUCHER:
                    inboxItem = new InboxItemArmorVoucher(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.TROOP_PACKAGE:
                    inboxItem = new InboxItemTroopPackage(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.HERO_VOUCHER:
                    inboxItem = new InboxItemHeroVoucher(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.BOOSTING:
                    inboxItem = new InboxItemBoosting(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.HERO_GIFT:
                    inboxItem = new InboxItemHeroGift(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.EXP_STONE:
                    inboxItem = new InboxItemExpStone(uniqueId, this, isServerInboxItem, 0);
                    break;
                case InboxItemType.SPMISSION_TICKET:
                    inboxItem = new InboxItemSpMissionTicket(uniqueId, this, isServerInboxItem, 0);
                    break;
                case InboxItemType.TERM_HERO:
                    inboxItem = new InboxItemTermHero(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.TERM_HERO_VOUCHER:
                    inboxItem = new InboxItemTermHeroVoucher(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.TRAP_REFILL:
                    inboxItem = new InboxItemTrapAutoRefill(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.TERM_GROWTH_HERO:
                    inboxItem = new InboxItemTermGrowthHero(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.CHANGE_NICK:
                    inboxItem = new InboxItemChangeNickname(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.WING_VOUCHER:
                    inboxItem = new InboxItemWingVoucher(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.WING:
                    inboxItem = new InboxItemWing(uniqueId, this, isServerInboxItem);
                    break;
                case InboxItemType.EMBLEM:
                    // An emblem value of 0 is raised to 1, so a call that gives no value makes one
                    // emblem.
                    if (value == 0)
                    {
                        value = 1;
                    }
                    inboxItem = new InboxItemEmblem(uniqueId, this, isServerInboxItem, value);
                    break;
            }
            if (inboxItem != null)
            {
                // Creation time is the current server time; Deserialize later overwrites it with
                // CTIME when the data has one.
                inboxItem.createdTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                _inboxItems.Add(inboxItem.id, inboxItem);
                // When updateGui is false, the HUD inbox count is not refreshed here.
                if (updateGui)
                {
                    UpdateBuildHudInboxCount();
                }
            }
            return inboxItem;
        }

        private string CreateUniqueId()
        {
            count++;
            return count.ToString();
        }

        /// <summary>
        /// Returns every unexpired item, newest first.
        /// </summary>
        public List<InboxItem> GetInboxItemList()
        {
            List<InboxItem> list = new List<InboxItem>();
            foreach (KeyValuePair<string, InboxItem> item in _inboxItems)
            {
                if (item.Value.IsExpired())
                {
                    continue;
                }
                list.Add(item.Value);
            }
            // The comparer compares its second argument with its first, which reverses the order:
            // items created at 100 and 200 come out as 200, then 100.
            list.Sort((InboxItem cmp2, InboxItem cmp1) => cmp1.createdTime.CompareTo(cmp2.createdTime));
            return list;
        }

        public List<InboxItem> GetIngameInboxItemList()
        {
            // Uses the same newest-first order as GetInboxItemList, restricted to items not from
            // the server.
            List<InboxItem> list = (from pair in _inboxItems
                where !pair.Value.isServerInboxItem && !pair.Value.IsExpired()
                select pair.Value).ToList();
            list.Sort((InboxItem cpm2, InboxItem comp1) => comp1.createdTime.CompareTo(cpm2.createdTime));
            return list;
        }

        public List<InboxItem> GetServerInboxItemList()
        {
            // Uses the same newest-first order, restricted to server items.
            List<InboxItem> list = (from pair in _inboxItems
                where pair.Value.isServerInboxItem && !pair.Value.IsExpired()
                select pair.Value).ToList();
            list.Sort((InboxItem cpm2, InboxItem comp1) => comp1.createdTime.CompareTo(cpm2.createdTime));
            return list;
        }

        /// <summary>
        /// A null item or an id no longer held is ignored, so an item removed both by opening and
        /// by its expiry timer causes no error.
        /// </summary>
        public void RemoveInboxItem(InboxItem item, bool isUpdateGui)
        {
            if (item == null)
            {
                return;
            }
            if (_inboxItems.ContainsKey(item.id))
            {
                _inboxItems.Remove(item.id);
                if (isUpdateGui)
                {
                    UpdateBuildHudInboxCount();
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no NguiController or when its buildHud has no BuildHud
        /// component.
        /// </summary>
        private void UpdateBuildHudInboxCount()
        {
            if (NguiController.instance != null)
            {
                BuildHud component = NguiController.instance.buildHud.GetComponent<BuildHud>();
                if (component != null)
                {
                    component.CheckInboxCount();
                }
            }
        }

        /// <summary>
        /// When a fetch is due, the callback is kept and later run by ResponseServerInboxRead;
        /// otherwise it runs at once against the data already held.
        /// </summary>
        public void RefreshServerInboxData(RefreshServerInboxDataDelegateCallback callback, bool forceRefresh = false)
        {
            _serverInboxRefreshCallback = callback;
            if (forceRefresh)
            {
                _serverInboxRefreshRequired = true;
            }
            if (_serverInboxRefreshRequired)
            {
                // Each response clears the flag and runs whichever callback is stored at that
                // time.
                NetworkManager.instance.RequestServerInboxRead(ResponseServerInboxRead);
            }
            else if (_serverInboxRefreshCallback != null)
            {
                _serverInboxRefreshCallback.Invoke();
            }
        }

        /// <summary>
        /// The flag is cleared and the timer rearmed before deserializing. The callback runs last,
        /// so it sees the new items, and is then cleared so it runs only once.
        /// </summary>
        private void ResponseServerInboxRead(ServerErrorType errorType, Dictionary<string, object> dicData)
        {
            NguiController.instance.HideProgressDialog(false);
            _serverInboxRefreshRequired = false;
            RegisterServerInboxRefreshTimer();
            DeserializeServerInboxData(dicData);
            if (_serverInboxRefreshCallback != null)
            {
                _serverInboxRefreshCallback();
                _serverInboxRefreshCallback = null;
            }
        }

        /// <summary>
        /// The key is fixed, so only one refresh timer exists at a time.
        /// </summary>
        private string GetServerInboxRefreshTimerKey()
        {
            return "serverInboxRefreshTimerKey";
        }

        /// <summary>
        /// Re-reads the interval from config each time and replaces any running timer, so the
        /// countdown restarts after every response.
        /// </summary>
        private void RegisterServerInboxRefreshTimer()
        {
            _serverInboxRefreshInterval = ConfigDataTable.instance.serverInboxRefreshInterval;
            // A zero or negative interval arms no timer and leaves a fetch always due, so every
            // refresh call goes to the server.
            if (_serverInboxRefreshInterval <= 0)
            {
                _serverInboxRefreshRequired = true;
                return;
            }
            if (TimerManager.instance.IsTimerExist(GetServerInboxRefreshTimerKey()))
            {
                TimerManager.instance.RemoveTimerItem(GetServerInboxRefreshTimerKey());
            }
            // The multiplication is done in int before the result is widened to long; for example,
            // 300 gives 300000.
            long processTime = _serverInboxRefreshInterval * 1000;
            TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalRealTime, GetServerInboxRefreshTimerKey(), OnServerInboxRefreshTimer, this, processTime);
        }

        /// <summary>
        /// Only marks a fetch as due; nothing is requested until RefreshServerInboxData is called.
        /// </summary>
        public void OnServerInboxRefreshTimer(object arg)
        {
            _serverInboxRefreshRequired = true;
        }

        /// <summary>
        /// Matching ignores case by upper-casing first. Null, empty or unknown names map to
        /// NONE instead of throwing.
        /// </summary>
        public static InboxItemType ToInboxItemType(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return InboxItemType.NONE;
            }
            string upperValue = value.ToUpper();
            // Enum.Parse throws on an unknown name, so the name is checked first.
            if (!Enum.IsDefined(typeof(InboxItemType), upperValue))
            {
                return InboxItemType.NONE;
            }
            return (InboxItemType)(int)Enum.Parse(typeof(InboxItemType), upperValue);
        }

        /// <summary>
        /// Server items are left out because they are fetched again from the server. Each saved
        /// entry is keyed by item id and holds that item's own nested data.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            Dictionary<string, object> inboxItemsData = new Dictionary<string, object>();
            foreach (KeyValuePair<string, InboxItem> inboxItem in _inboxItems)
            {
                if (!inboxItem.Value.isServerInboxItem)
                {
                    inboxItemsData.Add(inboxItem.Value.id, inboxItem.Value.Serialize());
                }
            }
            // INBOX_ITEMS, VER and CNT are the keys Deserialize reads back.
            dictionary.Add("INBOX_ITEMS", inboxItemsData);
            dictionary.Add("VER", version);
            dictionary.Add("CNT", count);
            return dictionary;
        }

        /// <summary>
        /// Reads both the local save and server responses, and _isDeserializingServerInboxData
        /// decides which kind of item is created. Items are added without a HUD update.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> dic)
        {
            if (dic.ContainsKey("INBOX_ITEMS"))
            {
                Dictionary<string, object> dictionary = dic.GetObject("INBOX_ITEMS") as Dictionary<string, object>;
                // When INBOX_ITEMS is present but is not a dictionary, the method returns here, so
                // VER and CNT are not read either.
                if (dictionary == null)
                {
                    if (_isDeserializingServerInboxData)
                    {
                        _isDeserializingServerInboxData = false;
                    }
                    return;
                }
                foreach (KeyValuePair<string, object> item in dictionary)
                {
                    Dictionary<string, object> inboxItemData = item.Value as Dictionary<string, object>;
                    // An entry whose value is not a dictionary makes inboxItemData null, and this
                    // call is then made on null.
                    string inboxItemId = inboxItemData.GetString("ID");
                    InboxItem inboxItem = null;
                    if (inboxItemData.ContainsKey("ITEM"))
                    {
                        Dictionary<string, object> itemData = inboxItemData["ITEM"] as Dictionary<string, object>;
                        if (itemData != null && itemData.ContainsKey("TYPE"))
                        {
                            // The type name is upper-cased because IsDefined is case-sensitive; an
                            // unknown name skips the entry.
                            string typeText = itemData.GetString("TYPE").ToUpper();
                            if (Enum.IsDefined(typeof(InboxItemType), typeText))
                            {
                                InboxItemType type = (InboxItemType)(int)Enum.Parse(typeof(InboxItemType), typeText, true);
                                // The saved id is reused. A null result here means the id is
                                // already held, and the entry is skipped.
                                inboxItem = CreateInboxItem(inboxItemId, type, _isDeserializingServerInboxData, false);
                            }
                        }
                    }
                    if (inboxItem != null)
                    {
                        // The item reads its own fields and removes itself again when IsValid
                        // rejects the data.
                        inboxItem.Deserialize(inboxItemData);
                    }
                }
            }
            // Server responses also pass through here, so a VER or CNT in them replaces the local
            // values.
            if (dic.ContainsKey("VER"))
            {
                version = dic.GetInt("VER");
            }
            if (dic.ContainsKey("CNT"))
            {
                count = dic.GetInt("CNT");
            }
        }

        /// <summary>
        /// The flag is set only for the length of this call, so every item it creates is marked as
        /// a server item.
        /// </summary>
        public void DeserializeServerInboxData(Dictionary<string, object> dic)
        {
            _isDeserializingServerInboxData = true;
            Deserialize(dic);
            _isDeserializingServerInboxData = false;
        }
    }
}
