/*
 * Represents an inbox entry that grants special-mission tickets by moving the ticket base time
 * back. Both opening and applying look up the first HELLGATE building. Opening requires the
 * remaining key count to be below that building's capacity. Applying uses the building's produce
 * value to size the rewind. The result reaches the callback synchronously, and the ticket count is
 * kept as CNT in the ITEM block.
 */
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;
using Player.Bg;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player.Inbox
{
    public class InboxItemSpMissionTicket : InboxItem
    {
        public InboxItemSpMissionTicket(string uniqueId, InboxData inboxData, bool isServerInboxItem, int count = 0)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.SPMISSION_TICKET;
            this.count = count;
            this.isServerInboxItem = isServerInboxItem;
        }

        // 받을 입장권 개수
        public int count { get; set; }

        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
            {
                // Takes the first HELLGATE object. ElementAt(0) throws when there is none, so at
                // least one must exist, and it must be a BgHellGate. Its product table capacity is
                // the key ceiling. For example, with capacity 5, four keys left allows opening and
                // five does not.
                int levelHellgate = (Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.HELLGATE).ElementAt(0) as BgHellGate).bgProductTable.capacity;
                if (Main.instance.myPlayerDataManager.playerData.specialMissionData.remainingKeyCount < levelHellgate)
                {
                    return true;
                }
                else
                {
                    // Keys at or above capacity give INSUFFICIENT_SPMISSION_KEY. A base refusal
                    // keeps the base error.
                    errorType = InboxItemOpenError.INSUFFICIENT_SPMISSION_KEY;
                }
            }
            
            return false;
        }

        protected override void ApplyInboxReward(ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            // Uses the same first-HELLGATE lookup as OpenAllowed. Its product table's produce
            // value sets the length of one ticket period for the rewind below.
            BgHellGate hellgate = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.HELLGATE).ElementAt( 0) as BgHellGate;
            // Rewinds the ticket base time by one production period per ticket; produce is in minutes and the
            // time in ms, e.g. produce 30 gives 1,800,000. A count below one grants one period.
            Main.instance.myPlayerDataManager.playerData.specialMissionData.ticketBaseTime -= (Math.Max(1, count) * hellgate.bgProductTable.produce * 60 * 1000);

            // Always reported as success, with the errorType that was passed in.
            if (callback != null)
            {
                callback(true, errorType);
            }
        }

        #region HandleData
        /// <summary>
        /// When CNT is present it must be an int of zero or more, and a read that throws marks the
        /// entry invalid. A missing ITEM block is invalid, while an ITEM block without CNT leaves
        /// isValid as the base left it. Returns the inherited flag.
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
            // Writes count as CNT, which Deserialize reads back into the same property.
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
                    // The base read comes first, and invalid entries skip the ITEM block.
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
                            // When CNT is absent, count keeps its constructor value. A zero count
                            // still grants one period, because ApplyInboxReward clamps it to at
                            // least one.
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
