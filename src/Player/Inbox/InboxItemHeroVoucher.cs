/*
 * Represents an inbox entry that summons a hero with the voucher named by tid when it is opened.
 * The inbox flow calls OpenAllowed to check for roster space and then ApplyInboxReward.
 * ApplyInboxReward hands this item to the player's hero data and keeps the caller's callback in
 * applyRewardCallback until SummonCallback runs. SummonCallback reports the outcome and, on
 * success, pushes the summon result window. IsValid, Serialize and Deserialize move the entry to
 * and from a dictionary whose ITEM block holds TYPE and TID.
 */
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using Player.Hero;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Inbox
{
    public class InboxItemHeroVoucher : InboxItem
    {
        public InboxItemHeroVoucher(string uniqueId, InboxData inboxData, bool isServerInboxItem)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.HERO_VOUCHER;
            this.isServerInboxItem = isServerInboxItem;
        }

        /// <summary>
        /// Voucher table key. Deserialize sets it from ITEM.TID and Serialize writes it back under
        /// the same key.
        /// </summary>
        public string tid { get; set; }

        /// <summary>
        /// Opening is allowed only when the base rules pass and the hero roster is not full. On
        /// refusal, the error depends on the slot count. At or above ConfigDataTable's
        /// heroLimitMaxCount it is HERO_SUMMON_FAILED_MAX, otherwise HERO_SUMMON_FAILED. For
        /// example, 40 slots with a limit of 40 gives the MAX error, and 30 slots gives the plain
        /// failure.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
            {
                // 영웅 자리가 있는지 체크한다.
                if (!Main.instance.myPlayerDataManager.playerData.heroData.isFull)
                {
                    return true;
                }
            }

            // 소환한계치라면
            if (Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
            {
                errorType = InboxItemOpenError.HERO_SUMMON_FAILED_MAX;
            }
            // 인원이 꽉차서 실패
            else
            {
                errorType = InboxItemOpenError.HERO_SUMMON_FAILED;
            }

            return false;
        }

        protected override void ApplyInboxReward(ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            // The callback has to be stored before the summon starts, because the result comes
            // back only through SummonCallback, which reads this field.
            this.applyRewardCallback = callback;

            // This is true only for items that did not come from the server, and it is passed to
            // the hero data along with this item.
            bool isSaveNeeded = !this.isServerInboxItem;

            Main.instance.myPlayerDataManager.playerData.heroData.SummonHeroWithVoucher(this, isSaveNeeded, SummonCallback);
        }

        private void SummonCallback(HeroObject heroObject)
        {
            // A null hero means the summon failed. The caller gets HERO_SUMMON_FAILED and no
            // result window is pushed.
            if (heroObject == null)
            {
                if (this.applyRewardCallback != null)
                {
                    this.applyRewardCallback(false, InboxItemOpenError.HERO_SUMMON_FAILED);
                }
                return;
            }

            // Success is reported to the caller before the result window is pushed.
            if (this.applyRewardCallback != null)
            {
                this.applyRewardCallback(true, InboxItemOpenError.NONE);
            }

            // 영웅 소환 후 결과창 표시
            HeroSummonResultWindow.InitArguments args = new HeroSummonResultWindow.InitArguments();
            args.heroSummonType = HeroSummonWindow.SummonType.VOUCHER;
            args.summonedHero = heroObject;
            WindowManager.instance.PushWindow<HeroSummonResultWindow>(args);
        }

        /// <summary>
        /// Returns the inherited isValid flag, which this method can only clear, never set. A TID
        /// that is present must be non-empty and resolve to a voucher summon table entry. A missing
        /// ITEM block makes the entry invalid.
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
                if (itemDictionary != null && itemDictionary.ContainsKey("TID"))
                {
                    string tempTid = itemDictionary.GetString("TID");
                    if (string.IsNullOrEmpty(tempTid))
                    {
                        isValid = false;
                    }
                    else if (HeroTable.instance.GetHeroSummonVoucherTable(tempTid) == null)
                    {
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

        /// <summary>
        /// Adds an ITEM block with TYPE and TID to the base dictionary. Deserialize reads the same
        /// keys back.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = base.Serialize();
            Dictionary<string, object> itemData = new Dictionary<string, object>();
            itemData.Add("TYPE", type);
            itemData.Add("TID", tid);
            dic.Add("ITEM", itemData);
            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            try
            {
                if (dic != null)
                {
                    // The base read runs first and its isValid result is checked. An entry that is
                    // already invalid skips the ITEM block and keeps its constructor type.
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
                            // TYPE is upper-cased before parsing, so a lower-case name still maps
                            // to the enum member. Only KeyNotFoundException is caught below, so
                            // other parse errors propagate.
                            this.type = (InboxItemType)Enum.Parse(typeof(InboxItemType), itemDictionary.GetString("TYPE").ToUpper());
                        }
                        if (itemDictionary != null && itemDictionary.ContainsKey("TID"))
                        {
                            this.tid = itemDictionary.GetString("TID");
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
    }
}
