/*
 * Represents an inbox entry that summons a hero, either a normal hero product or a special hero
 * type chosen by GiftType. IsValid checks TID and GT against the matching HeroTable lookup.
 * Deserialize fills tid, giftType and transcend, and Serialize writes TYPE, TID, GT and TRANSCEND
 * under ITEM. Opening needs free hero slots; the summon then runs through hero data with
 * SummonCallback as its continuation, and the stored reward callback is answered from there rather
 * than from ApplyInboxReward.
 */
using System;
using System.Collections.Generic;
using Player.Inventory;
using Player.Hero;
using Player.Inbox;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace Player.Inbox
{
	public class InboxItemHeroGift : InboxItem 
	{
	    /// <summary>
	    /// Selects which HeroTable lookup validates tid: the hero product table for NORMAL_HERO and
	    /// the special hero type info table for SPECIAL_HERO. GT strings are upper-cased before
	    /// being parsed into it.
	    /// </summary>
	    [Beebyte.Obfuscator.Skip]
	    public enum GiftType
	    {
	        NORMAL_HERO,
	        SPECIAL_HERO
	    }

        public string tid { get; set; }
	    public GiftType giftType { get; set; }
        /// <summary>
        /// Carried through the TRANSCEND key in Serialize and Deserialize; IsValid does not check
        /// it.
        /// </summary>
        public int transcend { get; set; }

        public InboxItemHeroGift(string uniqueId, InboxData inboxData, bool isServerInboxItem)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.HERO_GIFT;
            this.isServerInboxItem = isServerInboxItem;
        }

        #region public method

        /// <summary>
        /// The else branch runs when either check fails, and it replaces any base error. With
        /// heroSlotCount 50 and heroLimitMaxCount 50 the code is HERO_SUMMON_FAILED_MAX; with 40 of
        /// 50 it is HERO_SUMMON_FAILED.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType) && !RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.isFull)
            {
                return true;
            }
            else
            {
                if (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount >= RenriVo.Base.ConfigDataTable.instance.heroLimitMaxCount)
                    errorType = InboxItemOpenError.HERO_SUMMON_FAILED_MAX;
                else
                    errorType = InboxItemOpenError.HERO_SUMMON_FAILED;
                return false;
            }
        }

		#endregion
		
		#region protected method
		
        /// <summary>
        /// Only stores the callback and starts the summon; the caller hears back through
        /// SummonCallback. The flag passed as isHeroGift is true for items created locally and
        /// false for server items.
        /// </summary>
        protected override void ApplyInboxReward (InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            applyRewardCallback = callback;

            bool isHeroGift = !isServerInboxItem;
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.SummonHeroWithHeroGift(this, isHeroGift, SummonCallback);
        }

	    /// <summary>
	    /// A null hero reports failure with HERO_SUMMON_FAILED and shows nothing. On success the
	    /// reward callback runs first, with NONE, and only then is the result window pushed with
	    /// the VOUCHER summon type and the summoned hero.
	    /// </summary>
	    private void SummonCallback(HeroObject heroObject)
	    {
	        if (heroObject == null)
	        {
	            if (applyRewardCallback != null)
	                applyRewardCallback(false, InboxItemOpenError.HERO_SUMMON_FAILED);
	            return;
	        }

			if (applyRewardCallback != null)
				applyRewardCallback(true, InboxItemOpenError.NONE);

	        HeroSummonResultWindow.InitArguments tmpArg = new HeroSummonResultWindow.InitArguments();
	        tmpArg.heroSummonType = HeroSummonWindow.SummonType.VOUCHER;
	        tmpArg.summonedHero = heroObject;
	        WindowManager.instance.PushWindow<HeroSummonResultWindow>(tmpArg, true);
	    }

        public override bool IsValid (Dictionary<string, object> dic)
        {
            if (!base.IsValid(dic))
                return false;

            // This local tid hides the property, so validation never changes the item's stored
            // tid.
            string tid = string.Empty;
            string tmpGiftType = string.Empty;
            GiftType gt = GiftType.NORMAL_HERO;

            if (dic.ContainsKey("ITEM"))
            {
                Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;
                if(itemDic != null && itemDic.ContainsKey("TID"))
                {
                    tid = itemDic.GetString("TID");
                    if (string.IsNullOrEmpty(tid))
                    {
                        isValid = false;
                        return isValid;
                    }
                }
                if(itemDic.ContainsKey("GT"))
                {
                    tmpGiftType = itemDic.GetString("GT");
                    if (string.IsNullOrEmpty(tmpGiftType))
                    {
                        isValid = false;
                        return isValid;
                    }
                }

                // A missing GT leaves tmpGiftType empty, and parsing an empty or unknown name
                // throws; the catch turns that into isValid false. For example, GT "special_hero"
                // becomes SPECIAL_HERO and is checked against the special hero table.
                try
                {
                    gt = (GiftType)System.Enum.Parse(typeof(GiftType), tmpGiftType.ToUpper());   //문자열에서 enum으로
                    if (gt == GiftType.NORMAL_HERO)
                    {
                        if (Player.Hero.HeroTable.instance.GetHeroProductTableFromId(tid) == null)
                            isValid = false;
                    }
                    else if (gt == GiftType.SPECIAL_HERO)
                    {
                        if (Player.Hero.HeroTable.instance.GetSpecialHeroTypeInfoTable(tid) == null)
                            isValid = false;
                    }
                }
                catch (Exception e)
                {
                    isValid = false;
                }
            }
            else
                isValid = false;

            return this.isValid;
        }

        public override Dictionary<string, object> Serialize ()
        {
            Dictionary<string, object> dic = base.Serialize ();

            Dictionary<string, object> itemDic = new Dictionary<string, object>();
            itemDic.Add("TYPE", type);
            itemDic.Add("TID", tid);
            itemDic.Add("GT", giftType);
            itemDic.Add("TRANSCEND", transcend);
            dic.Add("ITEM", itemDic);
            return dic;
        }

        public override void Deserialize (Dictionary<string, object> dic)
        {
		    try
			{
            if (dic != null)
            {
                base.Deserialize(dic);
                // Returns before reading ITEM when the base pass left the record invalid.
                if (!this.isValid) return;

                if (dic.ContainsKey("ITEM"))
                {
                    Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

                    if (itemDic != null && itemDic.ContainsKey("TYPE"))
                        type = (InboxItemType)System.Enum.Parse(typeof(InboxItemType), itemDic.GetString("TYPE").ToUpper());
                    if (itemDic != null && itemDic.ContainsKey("TID"))
                        tid = itemDic.GetString("TID");
                    // An unknown GT name makes Enum.Parse throw ArgumentException here, which the
                    // KeyNotFoundException handler does not catch.
                    if (itemDic != null && itemDic.ContainsKey("GT"))
                        giftType = (GiftType)System.Enum.Parse(typeof(GiftType), itemDic.GetString("GT").ToUpper());
                    if (itemDic != null && itemDic.ContainsKey("TRANSCEND"))
                        transcend = itemDic.GetInt("TRANSCEND");
                }
            }
            else
            {
            }

			}
			catch (KeyNotFoundException e)
			{
			}            
        }
		#endregion
		
	}
}
