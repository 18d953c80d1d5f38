/*
 * Represents an inbox entry that summons a term-limited hero at a set level and transcend value,
 * then shows the result. OpenAllowed checks for roster space. ApplyInboxReward passes this item to
 * the hero data and keeps the callback in applyRewardCallback. SummonCallback later reports the
 * outcome and opens the result window with the term length and level. The ITEM block carries TID,
 * PERIOD, NEED_LEVEL and TRANSCEND, with PERIOD in seconds in the dictionary and in milliseconds
 * in memory.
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
    public class InboxItemTermGrowthHero : InboxItem
    {
        public InboxItemTermGrowthHero(string uniqueId, InboxData inboxData, bool isServerInboxItem)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.TERM_GROWTH_HERO;
            this.isServerInboxItem = isServerInboxItem;
        }

        public string tid { get; set; }
        /// <summary>
        /// Term length in milliseconds. Deserialize multiplies PERIOD by 1000 and Serialize divides
        /// by 1000.
        /// </summary>
        public long period { get; set; }

        /// <summary>
        /// Stored under the NEED_LEVEL key, and passed to the result window as the hero level.
        /// </summary>
        public int getLevel { get; set; }
        /// <summary>
        /// Carried through the TRANSCEND key. Nothing else in this class reads it.
        /// </summary>
        public int transcend { get; set; }

        /// <summary>
        /// Opening needs the base rules to pass and a free hero slot. On refusal, a slot count at
        /// or above heroLimitMaxCount gives HERO_SUMMON_FAILED_MAX, otherwise HERO_SUMMON_FAILED.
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
            // The callback must be stored before the summon call, because only SummonCallback
            // reports back through it.
            this.applyRewardCallback = callback;

            // This is true only for locally created items, not for server ones.
            bool isSaveNeeded = !this.isServerInboxItem;

            Main.instance.myPlayerDataManager.playerData.heroData.SummonHeroWithTermGrowthHero(this, isSaveNeeded, SummonCallback);
        }

        private void SummonCallback(HeroObject heroObject)
        {
            // A null hero reports HERO_SUMMON_FAILED and opens no window.
            if (heroObject == null)
            {
                if (this.applyRewardCallback != null)
                {
                    this.applyRewardCallback(false, InboxItemOpenError.HERO_SUMMON_FAILED);
                }
                return;
            }

            // Success is reported before the window is pushed.
            if (this.applyRewardCallback != null)
            {
                this.applyRewardCallback(true, InboxItemOpenError.NONE);
            }

            // 영웅 소환 후 결과창 표시
            HeroSummonResultWindow.InitArguments args = new HeroSummonResultWindow.InitArguments();
            args.heroSummonType = HeroSummonWindow.SummonType.TERM_GROWTH_HERO;
            args.summonedHero = heroObject;
            // The window receives the period in milliseconds as held in memory, not the seconds
            // from the dictionary.
            args.termHeroPeriod = this.period;

            args.getHeroLevel = this.getLevel;

            WindowManager.instance.PushWindow<HeroSummonResultWindow>(args);
        }

        /// <summary>
        /// Checks only that a TID that is present is non-empty. Unlike the voucher entries, it does
        /// not look the TID up in a table. The local tid hides the property, so validating never
        /// changes the property. Returns the inherited flag.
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
            // Integer division truncates. For example, 90,500 ms is written as 90 seconds.
            itemData.Add("PERIOD", period/1000);
            itemData.Add("NEED_LEVEL", getLevel);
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
                            // Converts seconds to milliseconds. For example, 86,400 becomes
                            // 86,400,000.
                            this.period = itemDictionary.GetLong("PERIOD") * 1000;
                        }

                        // NEED_LEVEL and TRANSCEND are optional. When either is missing, its
                        // property keeps its current value.
                        if (itemDictionary.ContainsKey("NEED_LEVEL"))
                        {
                            getLevel = itemDictionary.GetInt("NEED_LEVEL");
                        }
                        if (itemDictionary.ContainsKey("TRANSCEND"))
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
