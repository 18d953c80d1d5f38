/*
 * Base for one inbox entry, holding shared metadata, expiry handling and the open flow. Open
 * checks OpenAllowed, then either asks the server to grant the item or goes straight to ApplyOpen.
 * ApplyOpen maps server errors or calls the subclass's ApplyInboxReward, whose callback
 * OnApplyInboxReward removes the item from InboxData and reports to the caller. Setting
 * expirationTime arms a server-time timer that removes the item when it runs out. Deserialize
 * first checks the data with the virtual IsValid and removes the item when that fails.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Manager;
using LocalizationSystem;

namespace Player.Inbox
{
    public abstract class InboxItem
    {
        public delegate void ApplyInboxRewardDelegate(bool success, InboxItemOpenError errorType);

        public delegate void InboxItemOpenDelegate(InboxItem inboxItem, bool isOpenSuccess, InboxItemOpenError errorType = InboxItemOpenError.NONE);

        /// <summary>
        /// Zero means the item never expires.
        /// </summary>
        private long _expirationTime;

        /// <summary>
        /// Id of the currently armed expiry timer, kept so the timer can be cancelled even after id
        /// or createdTime change.
        /// </summary>
        private string _armedTimerId;

        /// <summary>
        /// Holds a localization key, or the text itself when hasCustomTitle is set; _message works
        /// the same way.
        /// </summary>
        protected string _title = string.Empty;

        protected string _message = string.Empty;

        public bool hasCustomTitle;

        public bool hasCustomMessage;

        /// <summary>
        /// Result of the last IsValid call; a subclass's Deserialize reads it after
        /// base.Deserialize to stop early.
        /// </summary>
        protected bool isValid = true;

        protected InboxItemOpenDelegate inboxItemOpenCallback;

        protected ApplyInboxRewardDelegate applyRewardCallback;

        public string id
        {
            get;
            set;
        }

        public string senderNick
        {
            get;
            set;
        }

        public long createdTime
        {
            get;
            set;
        }

        /// <summary>
        /// Each set cancels the previously armed timer. A new timer is armed only for a non-zero
        /// value in BUILD mode while time remains; otherwise expiry is noticed only through
        /// IsExpired.
        /// </summary>
        public long expirationTime
        {
            get
            {
                return _expirationTime;
            }
            set
            {
                if (_armedTimerId != null && TimerManager.instance.IsTimerExist(_armedTimerId))
                {
                    TimerManager.instance.RemoveTimerItem(_armedTimerId);
                }
                _armedTimerId = null;
                _expirationTime = value;
                if (value != 0L && RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
                {
                    long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_expirationTime);
                    if (remainingTime > 0)
                    {
                        // The timer id is built after _expirationTime is stored, so it includes
                        // the new value.
                        _armedTimerId = GetTimerId();
                        TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, _armedTimerId, OnExpired, this, remainingTime);
                    }
                }
            }
        }

        /// <summary>
        /// Empty text gives an empty string, custom text is returned as stored, and anything else
        /// is looked up as a localization key.
        /// </summary>
        public string title
        {
            get
            {
                if (!string.IsNullOrEmpty(_title))
                {
                    if (hasCustomTitle)
                    {
                        return _title;
                    }
                    return LocalizationTable.instance.GetString(_title);
                }
                return string.Empty;
            }
            set
            {
                _title = value;
            }
        }

        public string message
        {
            get
            {
                if (!string.IsNullOrEmpty(_message))
                {
                    if (hasCustomMessage)
                    {
                        return _message;
                    }
                    return LocalizationTable.instance.GetString(_message);
                }
                return string.Empty;
            }
            set
            {
                _message = value;
            }
        }

        public InboxItemType type
        {
            get;
            protected set;
        }

        public bool isServerInboxItem
        {
            get;
            protected set;
        }

        public InboxData inboxData
        {
            get;
            set;
        }

        /// <summary>
        /// InboxItemAether and InboxItemArmorVoucher use this constructor, so their title and
        /// message stay empty until Deserialize fills them.
        /// </summary>
        public InboxItem()
        {
        }

        /// <summary>
        /// Sets default localization keys for title and message; setting expirationTime to 0 here
        /// arms no timer.
        /// </summary>
        public InboxItem(InboxData inboxData, InboxItemType type, bool isServerInboxItem = false)
        {
            this.type = type;
            this.inboxData = inboxData;
            createdTime = 0L;
            expirationTime = 0L;
            this.isServerInboxItem = isServerInboxItem;
            _message = "InboxItem_DefaultDesc";
            _title = "InboxItem_DefaultTitle";
            hasCustomMessage = false;
            hasCustomTitle = false;
        }

        /// <summary>
        /// Combines id, creation time and expiration; for example, id "5", created at 100 and
        /// expiring at 200 gives "inboxItemTimerID_5_100_200".
        /// </summary>
        private string GetTimerId()
        {
            return "inboxItemTimerID_" + id + "_" + createdTime + "_" + expirationTime;
        }

        /// <summary>
        /// The base rule checks expiry only; subclasses add their own checks and report their own
        /// errors.
        /// </summary>
        public virtual bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (!IsExpired())
            {
                errorType = InboxItemOpenError.NONE;
                return true;
            }
            errorType = InboxItemOpenError.EXPIRED;
            return false;
        }

        /// <summary>
        /// Returns false when opening is refused, after passing the reason to the callback. True
        /// means the open has started, and the result reaches the callback later, possibly after a
        /// server round trip.
        /// </summary>
        public bool Open(InboxItemOpenDelegate callback = null)
        {
            InboxItemOpenError errorType;
            if (!OpenAllowed(out errorType))
            {
                if (callback != null)
                {
                    callback(this, false, errorType);
                }
                inboxItemOpenCallback = null;
                return false;
            }
            inboxItemOpenCallback = callback;
            if (inboxData != null)
            {
                // Server items of server-processed types are granted by the server, whose reply
                // comes back through ApplyOpen; all other items are applied locally at once.
                if (isServerInboxItem && IsProcessedByServer(type))
                {
                    NetworkManager.instance.RequestServerInboxGetItem(id, ApplyOpen);
                }
                else
                {
                    ApplyOpen(ServerErrorType.Succeed);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false only for HERO_VOUCHER, HERO_GIFT, TERM_HERO, TERM_HERO_VOUCHER,
        /// TERM_GROWTH_HERO and WING_VOUCHER, so opening these never sends a server request.
        /// </summary>
        private bool IsProcessedByServer(InboxItemType type)
        {
            if (type != InboxItemType.HERO_VOUCHER && type != InboxItemType.HERO_GIFT && type != InboxItemType.TERM_HERO && type != InboxItemType.TERM_HERO_VOUCHER && type != InboxItemType.TERM_GROWTH_HERO && type != InboxItemType.WING_VOUCHER)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// p_object passes any object supplied with the server reply on to the subclass as arg.
        /// </summary>
        private void ApplyOpen(ServerErrorType errorType, object p_object = null)
        {
            NguiController.instance.HideProgressDialog(false);
            // Anything but NONE is an error; each server error is turned into an inbox open error
            // for the callback.
            if (errorType != ServerErrorType.NONE)
            {
                InboxItemOpenError openError = InboxItemOpenError.NONE;
                // For example, InboxObjectExpired becomes EXPIRED, and codes without a case become
                // UNKNOWN.
                switch (errorType)
                {
                    case ServerErrorType.InboxObjectNotFound:
                        openError = InboxItemOpenError.INVALID_INBOX_ITEM;
                        break;
                    case ServerErrorType.InboxObjectExpired:
                        openError = InboxItemOpenError.EXPIRED;
                        break;
                    case ServerErrorType.SpecialMissionTicketFull:
                        openError = InboxItemOpenError.INSUFFICIENT_SPMISSION_KEY;
                        break;
                    default:
                        openError = InboxItemOpenError.UNKNOWN;
                        break;
                }
                OnApplyInboxReward(false, openError);
            }
            else
            {
                ApplyInboxReward(OnApplyInboxReward, InboxItemOpenError.NONE, p_object);
            }
        }

        protected abstract void ApplyInboxReward(ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg);

        /// <summary>
        /// On success, the item is removed from InboxData with a HUD update before the caller is
        /// told, so the caller already sees the inbox without it. On failure, the item stays.
        /// </summary>
        private void OnApplyInboxReward(bool success, InboxItemOpenError errorType)
        {
            if (success)
            {
                // Local items of server-processed types are reported to the server with an action
                // log once granted.
                if (!isServerInboxItem && IsProcessedByServer(type))
                {
                    NetworkManager.instance.RequestActionLogRewardInbox(id);
                }
                inboxData.RemoveInboxItem(this, true);
                if (inboxItemOpenCallback != null)
                {
                    inboxItemOpenCallback(this, success, errorType);
                }
            }
            else if (inboxItemOpenCallback != null)
            {
                inboxItemOpenCallback(this, success, errorType);
            }
        }

        /// <summary>
        /// A non-positive expirationTime never expires. Otherwise the item counts as expired once
        /// server time reaches it, so an item expiring at 1000 is already expired at time 1000.
        /// </summary>
        public bool IsExpired()
        {
            if (expirationTime <= 0L)
            {
                return false;
            }
            if (expirationTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                return false;
            }
            return true;
        }

        private void OnExpired(object arg)
        {
            inboxData.RemoveInboxItem(this, true);
        }

        /// <summary>
        /// Also copies CTIME and ETIME into the item, and the ETIME setter arms the expiry timer.
        /// Rejects data whose expiry is in the past or before its creation, such as CTIME 500 with
        /// ETIME 400. Subclasses call this first and then clear isValid for their own checks.
        /// </summary>
        public virtual bool IsValid(Dictionary<string, object> dic)
        {
            isValid = true;
            if (dic.ContainsKey("CTIME"))
            {
                createdTime = dic.GetLong("CTIME");
            }
            if (dic.ContainsKey("ETIME"))
            {
                expirationTime = dic.GetLong("ETIME");
            }
            if (expirationTime > 0L && (expirationTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() || createdTime > expirationTime))
            {
                isValid = false;
                return false;
            }
            // Catches the case the check above lets through: an expiry equal to the current time.
            if (IsExpired())
            {
                isValid = false;
                return false;
            }
            return isValid;
        }

        /// <summary>
        /// Title and message are stored as held, without localization.
        /// </summary>
        public virtual Dictionary<string, object> Serialize()
        {
            return new Dictionary<string, object>
            {
                { "ID", id },
                { "SENDER", senderNick },
                { "CTIME", createdTime },
                { "STRID", _message },
                { "TITID", _title },
                { "ETIME", expirationTime }
            };
        }

        /// <summary>
        /// On invalid data, the item is removed without a HUD update and its fields stay unset.
        /// </summary>
        public virtual void Deserialize(Dictionary<string, object> dic)
        {
            if (!IsValid(dic))
            {
                inboxData.RemoveInboxItem(this, false);
            }
            else
            {
                id = dic.GetString("ID");
                if (dic.ContainsKey("SENDER"))
                {
                    senderNick = dic.GetString("SENDER");
                }
                if (dic.ContainsKey("CTIME"))
                {
                    createdTime = dic.GetLong("CTIME");
                }
                if (dic.ContainsKey("ETIME"))
                {
                    expirationTime = dic.GetLong("ETIME");
                }
                // The marker CUSTOM in STRID means the text comes from MESSAGE; without a MESSAGE
                // key, the text stays as the literal CUSTOM. TITID and TITLE work the same way.
                if (dic.ContainsKey("STRID"))
                {
                    _message = dic.GetString("STRID");
                    if (_message.Equals("CUSTOM"))
                    {
                        hasCustomMessage = true;
                        if (dic.ContainsKey("MESSAGE"))
                        {
                            _message = dic.GetString("MESSAGE");
                        }
                    }
                }
                if (dic.ContainsKey("TITID"))
                {
                    _title = dic.GetString("TITID");
                    if (_title.Equals("CUSTOM"))
                    {
                        hasCustomTitle = true;
                        if (dic.ContainsKey("TITLE"))
                        {
                            _title = dic.GetString("TITLE");
                        }
                    }
                }
            }
        }
    }
}
