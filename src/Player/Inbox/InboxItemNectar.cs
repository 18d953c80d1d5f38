/*
 * Represents an inbox entry that adds count units of nectar to the player's storage when opened.
 * OpenAllowed gates opening on the base rules plus free nectar storage. ApplyInboxReward stores
 * the nectar and reports to the callback right away, with no asynchronous step. The amount travels
 * as CNT in the ITEM block through IsValid, Serialize and Deserialize.
 */
using RenriVo.Base;
using RenriVo.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Inbox
{
    public class InboxItemNectar : InboxItem
    {
        public InboxItemNectar(string uniqueId, InboxData inboxData, bool isServerInboxItem, int count = 0)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.NECTAR;
            this.count = count;
            this.isServerInboxItem = isServerInboxItem;
        }

        // 획득할 꿀 개수
        public int count { get; set; }

        /// <summary>
        /// Returns true only when the base allows opening and nectar storage is not full. A full
        /// storage sets INSUFFICIENT_NECTAR_STORAGE. A base refusal keeps whatever error the base
        /// set.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
            {
                if (!Main.instance.myPlayerDataManager.playerData.bgData.isNectarStorageFull)
                {
                    return true;
                }
                else
                {
                    errorType = InboxItemOpenError.INSUFFICIENT_NECTAR_STORAGE;
                }
            }

            return false;
        }

        protected override void ApplyInboxReward(ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            int getNectarIncome = 0;
            // The out value from StoreNectar is not used. The callback is told success whatever
            // amount was actually stored.
            Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(this.count, out getNectarIncome);

            if (callback != null)
            {
                // The errorType handed in is passed through unchanged, not replaced with NONE.
                callback(true, errorType);
            }
        }

        #region HandleData
        /// <summary>
        /// When CNT is present it must read as an int of zero or more. A read that throws, such as
        /// one on a non-numeric value, marks the entry invalid. An ITEM block without CNT leaves
        /// isValid as the base left it, and a missing ITEM block makes the entry invalid.
        /// </summary>
        public override bool IsValid(Dictionary<string, object> dic)
        {
            if (base.IsValid(dic) == false)
            {
                return false;
            }

            if (dic.ContainsKey("ITEM"))
            {
                Dictionary<string, object> itemDictionary = dic.GetObject("ITEM") as Dictionary<string, object>;
                if (itemDictionary != null && itemDictionary.ContainsKey("CNT"))
                {
                    try
                    {
                        int tempCount = itemDictionary.GetInt("CNT");
                        if (tempCount < 0)
                        {
                            isValid = false;
                        }
                    }
                    catch (System.Exception)
                    {
                        string cntString = itemDictionary.GetString("CNT");
                        isValid = false;
                    }
                }
            }
            else
            {
                isValid = false;
            }

            return isValid;
        }

        public override Dictionary<string, object> Serialize()
        {
            // CNT is written as the in-memory count, so a round trip through Deserialize restores
            // the same value.
            Dictionary<string, object> dic = base.Serialize();
            Dictionary<string, object> itemData = new Dictionary<string, object>();
            itemData.Add("TYPE", type);
            itemData.Add("CNT", count);
            dic.Add("ITEM", itemData);
            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            try
            {
                if (dic != null)
                {
                    // The base read comes first, and an entry it marked invalid skips the ITEM
                    // block.
                    base.Deserialize(dic);

                    if (isValid == false)
                    {
                        return;
                    }

                    if (dic.ContainsKey("ITEM"))
                    {
                        Dictionary<string, object> itemDictionary = dic.GetObject("ITEM") as Dictionary<string, object>;
                        if (itemDictionary != null && itemDictionary.ContainsKey("TYPE"))
                        {
                            this.type = (InboxItemType)Enum.Parse(typeof(InboxItemType), itemDictionary.GetString("TYPE").ToUpper());
                        }
                        if (itemDictionary != null && itemDictionary.ContainsKey("CNT"))
                        {
                            // When CNT is absent, count keeps the value given to the constructor,
                            // which is zero by default.
                            this.count = itemDictionary.GetInt("CNT");
                        }
                    }
                }
                else
                {
                }
            }
            catch (KeyNotFoundException)
            {
            }
        }
        #endregion
    }
}
