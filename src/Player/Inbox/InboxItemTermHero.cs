/*
 * Represents an inbox entry that summons a term-limited hero and shows how long the term lasts.
 * OpenAllowed requires a free hero slot. ApplyInboxReward gives this item to the hero data and
 * keeps the callback until SummonCallback reports the outcome. On success, the result window opens
 * with the TERMHERO type and the period. The ITEM block holds TID, PERIOD in seconds and
 * TRANSCEND, and period is kept in milliseconds in memory.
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
    public class InboxItemTermHero : InboxItem
    {
        public InboxItemTermHero(string uniqueId, InboxData inboxData, bool isServerInboxItem)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.TERM_HERO;
            this.isServerInboxItem = isServerInboxItem;
        }

        public string tid { get; set; }
        /// <summary>
        /// Term length in milliseconds. It is converted to and from the PERIOD seconds by a factor
        /// of 1000.
        /// </summary>
        public long period { get; set; }

        /// <summary>
        /// Read from and written to TRANSCEND. Nothing else in this class reads it.
        /// </summary>
        public int transcend { get; set; }

        /// <summary>
        /// Opening needs the base rules to pass and a non-full roster. Otherwise, a slot count at
        /// or above heroLimitMaxCount gives HERO_SUMMON_FAILED_MAX, and any lower count gives
        /// HERO_SUMMON_FAILED.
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
            // Kept so that SummonCallback can answer the caller once the hero data finishes.
            this.applyRewardCallback = callback;

            // Only items that did not come from the server ask for a save.
            bool isSaveNeeded = !this.isServerInboxItem;

            Main.instance.myPlayerDataManager.playerData.heroData.SummonHeroWithTermHero(this, isSaveNeeded, SummonCallback);
        }

        private void SummonCallback(HeroObject heroObject)
        {
            // A null hero means failure. HERO_SUMMON_FAILED is reported and the window is skipped.
            if (heroObject == null)
            {
                if (this.applyRewardCallback != null)
                {
                    this.applyRewardCallback(false, InboxItemOpenError.HERO_SUMMON_FAILED);
                }
                return;
            }

            // The caller hears success before the result window is pushed.
            if (this.applyRewardCallback != null)
            {
                this.applyRewardCallback(true, InboxItemOpenError.NONE);
            }

            // 영웅 소환 후 결과창 표시
            HeroSummonResultWindow.InitArguments args = new HeroSummonResultWindow.InitArguments();
            args.heroSummonType = HeroSummonWindow.SummonType.TERMHERO;
            args.summonedHero = heroObject;
            // Milliseconds, as held in memory.
            args.termHeroPeriod = this.period;
            WindowManager.instance.PushWindow<HeroSummonResultWindow>(args);
        }

        /// <summary>
        /// Requires the ITEM block, and a TID that is present must be non-empty. No table lookup is
        /// made. The local tid hides the property, which stays unchanged. Returns the inherited
        /// isValid flag.
        /// </summary>
        public override bool IsValid(Dictionary<string, object> dic)
        {
            if (base.IsValid(dic) == false)
            {
                return false;
            }

            string tid = string.Empty;
            if (dic.ContainsKey("ITEM"))
            {
                Dictionary<string, object> itemDictionary = dic.GetObject("ITEM") as Dictionary<string, object>;
                if (itemDictionary != null && itemDictionary.ContainsKey("TID"))
                {
                    tid = itemDictionary.GetString("TID");
                    if (string.IsNullOrEmpty(tid))
                    {
                        isValid = false;
                        return isValid;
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
            Dictionary<string, object> dic = base.Serialize();
            Dictionary<string, object> itemData = new Dictionary<string, object>();
            itemData.Add("TYPE", type);
            itemData.Add("TID", tid);
            // Truncating division. For example, 3,599,999 ms is written as 3,599 seconds.
            itemData.Add("PERIOD", period / 1000);
            itemData.Add("TRANSCEND", transcend);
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
                        if (itemDictionary != null && itemDictionary.ContainsKey("TID"))
                        {
                            this.tid = itemDictionary.GetString("TID");
                        }
                        if (itemDictionary != null && itemDictionary.ContainsKey("PERIOD"))
                        {
                            // Seconds to milliseconds. For example, 3,600 becomes 3,600,000.
                            this.period = itemDictionary.GetLong("PERIOD") * 1000;
                        }
                        if (itemDictionary != null && itemDictionary.ContainsKey("TRANSCEND"))
                        {
                            transcend = itemDictionary.GetInt("TRANSCEND");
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
