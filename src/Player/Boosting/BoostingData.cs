/*
 * Keeps the boosting coupons in effect, at most one per BoostingCouponType, each with a rate, a
 * hero grade and an absolute expiry in server time. UseBoostingCoupon creates or replaces an entry
 * from a BoostingCouponTable row and shows a system message. RemoveExpiredBoostingCoupon prunes
 * entries whose remaining time has run out. Serialize and Deserialize convert the dictionary to
 * and from string-keyed dictionaries; on load they drop unknown types and coupons already past
 * expiry. The remaining methods only read the dictionary: they build localized names and notices,
 * find the coupon that expires first, or return a coupon's expiry or rate by type. Expiry checks
 * and new expiries both read JWWW's server timestamp, so it must be ready before coupons are
 * loaded or used.
 */
using System;
using System.Collections.Generic;
using Player.Boosting.Tables;
using RenriVo.AssistantSystem.J;

namespace Player.Boosting
{
    public class BoostingData : BaseData
    {
        /// <summary>
        /// expiredTime is an absolute timestamp: the current server timestamp at use plus the table
        /// duration. It is not a remaining time.
        /// </summary>
        public class BoostingCoupon
        {
            public int rate;
            public int heroGrade;
            public long expiredTime;
        }
        /// <summary>
        /// Keyed by type, so using a second coupon of a type replaces the first rather than
        /// stacking.
        /// </summary>
        private Dictionary<BoostingCouponType, BoostingCoupon> _appliedBoostingData = new Dictionary<BoostingCouponType, BoostingCoupon>();
        public Dictionary<BoostingCouponType, BoostingCoupon> appliedBoostingData { get { return _appliedBoostingData; } }

        public BoostingData(PlayerData playerData)
        {
            // Starting version; Deserialize overwrites it when the data has "VER".
            this.playerData = playerData;
            version = 100;
        }

        public override void ResetGamePlayData()
        {

        }

        public override void ArrangeData()
        {
        }

        /// <summary>
        /// Produces { "EVENTS": empty dictionary, "COUPONS": { enum name: { rate, expired_time,
        /// heroGrade } }, "VER": version }. The enum names come from ToString, which Deserialize
        /// parses back with Enum.Parse.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            Dictionary<string, object> boosting = new Dictionary<string, object>();
            Dictionary<string, object> eventCoupon = new Dictionary<string, object>();

            foreach (KeyValuePair<BoostingCouponType, BoostingCoupon> info in _appliedBoostingData)
            {
                Dictionary<string, object> couponDic = new Dictionary<string, object>();
                couponDic.Add("rate", info.Value.rate);
                couponDic.Add("expired_time", info.Value.expiredTime);
                couponDic.Add("heroGrade", info.Value.heroGrade);
                boosting.Add(info.Key.ToString(), couponDic);
            }

            dic.Add("EVENTS", eventCoupon);
            dic.Add("COUPONS", boosting);
            dic.Add("VER", version);

            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            // Clearing first makes a load replace the current coupons instead of merging with
            // them.
            _appliedBoostingData.Clear();

            if (dic.ContainsKey("COUPONS"))
            {
                Dictionary<string, object> boostCoupons = dic["COUPONS"] as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> coupon in boostCoupons)
                {
                    // Enum.IsDefined matches the exact member name, so a key that names no current
                    // enum member is skipped and that coupon is lost on the next save.
                    if (Enum.IsDefined(typeof(BoostingCouponType), coupon.Key))
                    {
                        BoostingCoupon boostCoupon = new BoostingCoupon();
                        Dictionary<string, object> couponInfo = coupon.Value as Dictionary<string, object>;
                        boostCoupon.rate = couponInfo.GetInt("rate");
                        boostCoupon.expiredTime = couponInfo.GetLong("expired_time");
                        // "hero_grade" is preferred over the "heroGrade" key that Serialize
                        // writes; with neither present heroGrade stays 0.
                        if (couponInfo.ContainsKey("hero_grade"))
                        {
                            boostCoupon.heroGrade = couponInfo.GetInt("hero_grade");
                        }
                        else if (couponInfo.ContainsKey("heroGrade"))
                        {
                            boostCoupon.heroGrade = couponInfo.GetInt("heroGrade");
                        }
                        // Coupons already expired at load time are not restored, so they are also
                        // left out of the next Serialize.
                        if (boostCoupon.expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                        {
                            BoostingCouponType type = (BoostingCouponType)Enum.Parse(typeof(BoostingCouponType), coupon.Key);
                            _appliedBoostingData.Add(type, boostCoupon);
                        }
                    }
                    else
                    {
                    }
                }
            }

            // Without "VER" the current version is kept, which is 100 for a freshly constructed
            // instance.
            if (dic.ContainsKey("VER"))
            {
                version = dic.GetInt("VER");
            }
        }

        /// <summary>
        /// Returns false for a null item, an unknown tid or an undefined type. Otherwise it
        /// replaces any coupon of the same type, and the expiry restarts from now rather than
        /// extending the old one. Example: a table duration of 1,800,000 gives an expiredTime of
        /// the current timestamp plus 1,800,000.
        /// </summary>
        public bool UseBoostingCoupon(Inbox.InboxItemBoosting boostingCoupon)
        {
            if (boostingCoupon == null)
                return false;

            BoostingCouponTable couponTable = BoostingTable.instance.GetBoostingTable(boostingCoupon.tid);

            if (couponTable == null)
                return false;

            if (Enum.IsDefined(typeof(BoostingCouponType), couponTable.type) == false)
                return false;


            // Removing first is required because Dictionary.Add throws when the key already
            // exists.
            if (_appliedBoostingData.ContainsKey(couponTable.type))
            {
                _appliedBoostingData.Remove(couponTable.type);
            }

            BoostingCoupon notifySetting = new BoostingCoupon();
            notifySetting.rate = couponTable.rate;
            notifySetting.expiredTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + couponTable.duration;
            notifySetting.heroGrade = couponTable.heroGrade;
            _appliedBoostingData.Add(couponTable.type, notifySetting);
            // Uses the private overload built only from table values, so any running event is not
            // mentioned. For HERO_SLOT_EXPANSION and BATTLE_FEVER that overload yields null.
            RenriVo.GUI.NguiController.instance.SystemMessage(GetUseNotice(couponTable.type, couponTable.rate, couponTable.heroGrade), 5f);

            return true;
        }

        /// <summary>
        /// Works in two passes: keys are collected first and removed afterwards, because removing
        /// from a Dictionary while enumerating it invalidates the enumerator. Returns the removed
        /// types, or an empty list if none expired.
        /// </summary>
        public List<BoostingCouponType> RemoveExpiredBoostingCoupon()
        {
            List<BoostingCouponType> expiredBoostCouponList = new List<BoostingCouponType>();

            Dictionary<BoostingCouponType, BoostingCoupon>.Enumerator enu = _appliedBoostingData.GetEnumerator();

            while (enu.MoveNext())
            {
                long remainingTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(enu.Current.Value.expiredTime);

                // The check is inclusive, so a coupon with exactly zero remaining time counts as
                // expired.
                if (remainingTime <= 0)
                {
                    expiredBoostCouponList.Add(enu.Current.Key);
                }
            }

            if (expiredBoostCouponList.Count > 0)
            {

                for (int i = 0; i < expiredBoostCouponList.Count; i++)
                {
                    RemoveAppliedBoostingCouponByType(expiredBoostCouponList[i]);
                }
            }

            return expiredBoostCouponList;
        }

        /// <summary>
        /// Does nothing when the type is not applied.
        /// </summary>
        public void RemoveAppliedBoostingCouponByType(BoostingCouponType type)
        {
            if (!_appliedBoostingData.ContainsKey(type))
                return;

            if (_appliedBoostingData.ContainsKey(type))
            {
                _appliedBoostingData.Remove(type);
            }
        }

        public bool CheckBoostingCouponAppliedByType(BoostingCouponType type)
        {
            if (_appliedBoostingData != null)
            {
                return _appliedBoostingData.ContainsKey(type);
            }

            return false;
        }

        public int GetAppliedBoostingCouponCount()
        {
            return _appliedBoostingData.Count;
        }

        /// <summary>
        /// Returns a copy, so changes to the result do not affect the stored coupon. Returns null
        /// when the type is not applied.
        /// </summary>
        public BoostingCoupon GetBoostInfo(BoostingCouponType type)
        {
            if (_appliedBoostingData != null)
            {
                if (_appliedBoostingData.ContainsKey(type) == true)
                {
                    BoostingData.BoostingCoupon coupon = new BoostingData.BoostingCoupon();
                    coupon.expiredTime = _appliedBoostingData[(BoostingCouponType)type].expiredTime;
                    coupon.heroGrade = _appliedBoostingData[(BoostingCouponType)type].heroGrade;
                    coupon.rate = _appliedBoostingData[(BoostingCouponType)type].rate;

                    return coupon;
                }
            }

            return null;
        }
        #region BoostingSideButtonText
        /// <summary>
        /// Shows the table's full duration in place of a remaining time. Returns an empty string
        /// for a null table.
        /// </summary>
        public string GetBoostingCouponNameFromTable(BoostingCouponTable boostCouponTable)
        {
            if (boostCouponTable != null)
            {
                return GetBoostingCouponName(boostCouponTable.type, boostCouponTable.rate, boostCouponTable.duration, boostCouponTable.heroGrade);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null when the type is not applied; otherwise the name shows the live remaining
        /// time.
        /// </summary>
        public string GetAppliedBoostingCouponNameByType(BoostingCouponType type)
        {
            string boostingName = null;
            if (CheckBoostingCouponAppliedByType(type))
            {
                BoostingCoupon coupon = GetBoostInfo(type);
                long remainingTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(coupon.expiredTime);
                boostingName = GetBoostingCouponName(type, coupon.rate, remainingTime, coupon.heroGrade);
            }
            return boostingName;
        }

        /// <summary>
        /// Format arguments differ by type. HERO_SUMMON_UP passes heroGrade, rate and time.
        /// BATTLE_FEVER passes only the time. The other listed types pass rate and time. A type
        /// without a case yields null.
        /// </summary>
        private string GetBoostingCouponName(BoostingCouponType type, int rate, long remainingTime, int heroGrade = 0)
        {
            string boostingName = null;
            string durationString = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime);

            switch (type)
            {
                case BoostingCouponType.BG_QC:
                    {
                        boostingName = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildingFinishSaleCoupon_ProductName), rate, durationString);
                        break;
                    }

                case BoostingCouponType.TROOP_QC:
                    {
                        boostingName = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopTrainFinishSaleCoupon_ProductName), rate, durationString);
                        break;
                    }

                case BoostingCouponType.HERO_SUMMON_UP:
                    {
                        boostingName = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonRateCoupon_ProductName), heroGrade, rate, durationString);
                        break;
                    }

                case BoostingCouponType.HELLGATE_KEY_DC:
                    {
                        boostingName = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellgateKeyCoupon_ProductName), rate, durationString);
                        break;
                    }

                case BoostingCouponType.HERO_SLOT_EXPANSION:
                    {
                        boostingName = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSlotCoupon_ProductName), rate, durationString);
                        break;
                    }

                case BoostingCouponType.RESEARCH_DC:
                    {
                        boostingName = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopResearchCostCoupon_ProductName), rate, durationString);
                        break;
                    }
                case BoostingCouponType.PLUNDER_UP:
                    {
                        boostingName = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ResourcePlunderCoupon_ProductName), rate, durationString);
                        break;
                    }

                case BoostingCouponType.BATTLE_FEVER:
                    {
                        boostingName = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FeverModeCoupon_ProductName), durationString);
                        break;
                    }
            }

            return boostingName;
        }
        #endregion

        /// <summary>
        /// Builds the notice for an applied coupon and takes running events into account. The
        /// coupon must be applied: GetBoostInfo returns null otherwise, and coupon.rate would
        /// throw.
        /// </summary>
        public string GetUseNotice(BoostingCouponType couponType)
        {
            string notice = null;

            string eventRateNotice = null;

            BoostingCoupon coupon = GetBoostInfo(couponType);

            int couponRate = coupon.rate;
            int eventRate = GetDynamicEventRate(couponType);
            int heroGrade = coupon.heroGrade;

            //idle에 적용되는 보너스 계산이 달라서 따로 분리
            if (couponType == BoostingCouponType.PLUNDER_UP)
            {
                eventRateNotice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BoostingCoupon_EventOverlap), eventRate);
            }
            else if (couponRate < eventRate)
            {
                eventRateNotice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BoostingCoupon_EventOverlap), (eventRate - couponRate));
            }
            switch (couponType)
            {
                case BoostingCouponType.TROOP_QC:
                    {
                        if (couponRate >= eventRate)
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopTrainFinishSaleCoupon_UseNotice), couponRate, string.Empty);
                        }
                        else
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopTrainFinishSaleCoupon_UseNotice), couponRate, eventRateNotice);
                        }
                        break;
                    }

                case BoostingCouponType.BG_QC:
                    {
                        if (couponRate >= eventRate)
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildingFinishSaleCoupon_UseNotice), couponRate, string.Empty);
                        }
                        else
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildingFinishSaleCoupon_UseNotice), couponRate, eventRateNotice);
                        }
                        break;
                    }

                case BoostingCouponType.PLUNDER_UP:
                    {
                        // The plunder notice includes the event text whenever any gold attack
                        // bonus event is running, whatever the coupon rate.
                        if (eventRate == 0)
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ResourcePlunderCoupon_UseNotice), couponRate, string.Empty);
                        }
                        else
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ResourcePlunderCoupon_UseNotice), couponRate, eventRateNotice);
                        }
                        break;
                    }

                // The hero summon notice never includes event text.
                case BoostingCouponType.HERO_SUMMON_UP:
                    {
                        notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonRateCoupon_UseNotice), heroGrade, couponRate, string.Empty);
                        break;
                    }

                case BoostingCouponType.HELLGATE_KEY_DC:
                    {
                        if (couponRate >= eventRate)
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellgateKeyCoupon_UseNotice), couponRate, string.Empty);
                        }
                        else
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellgateKeyCoupon_UseNotice), couponRate, eventRateNotice);
                        }
                        break;
                    }

                case BoostingCouponType.RESEARCH_DC:
                    {
                        if (couponRate >= eventRate)
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopResearchCostCoupon_UseNotice), couponRate, string.Empty);
                        }
                        else
                        {
                            notice = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopResearchCostCoupon_UseNotice), couponRate, eventRateNotice);
                        }
                        break;
                    }

                case BoostingCouponType.BATTLE_FEVER:
                    {
                        notice = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FeverModeCoupon_UseNotice);
                        break;
                    }

                // Types without a case here, such as HERO_SLOT_EXPANSION, get an empty string
                // rather than null.
                default:
                    {
                        return string.Empty;
                    }
            }
            return notice;
        }

        /// <summary>
        /// Maps a coupon type to the matching event type and returns that event's rate. Types
        /// without a mapping return 0, so for them the notice always takes the plain branch.
        /// </summary>
        private int GetDynamicEventRate(BoostingCouponType couponType)
        {
            int dynamicEventRate = 0;
            switch (couponType)
            {
                case BoostingCouponType.BG_QC:
                    {
                        RenriVo.Manager.EventManager.appliedEventInfo info = RenriVo.Manager.EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE);
                        dynamicEventRate = info.rate;
                        break;
                    }

                case BoostingCouponType.HELLGATE_KEY_DC:
                    {
                        RenriVo.Manager.EventManager.appliedEventInfo info = RenriVo.Manager.EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_MISSIONGEM);
                        dynamicEventRate = info.rate;
                        break;
                    }

                case BoostingCouponType.RESEARCH_DC:
                    {
                        RenriVo.Manager.EventManager.appliedEventInfo info = RenriVo.Manager.EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_TROOPUPGRADE);
                        dynamicEventRate = info.rate;
                        break;
                    }

                case BoostingCouponType.TROOP_QC:
                    {
                        RenriVo.Manager.EventManager.appliedEventInfo info = RenriVo.Manager.EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE);
                        dynamicEventRate = info.rate;
                        break;
                    }
                //약탈 이벤트
                case BoostingCouponType.PLUNDER_UP:
                    {
                        RenriVo.Manager.EventManager.appliedEventInfo info = RenriVo.Manager.EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.BONUS_ATTACK, true, "GOLD");
                        dynamicEventRate = info.rate;
                        break;
                    }
            }

            return dynamicEventRate;
        }

        /// <summary>
        /// Builds the notice from table values only, with an empty event slot. HERO_SLOT_EXPANSION
        /// and BATTLE_FEVER return null.
        /// </summary>
        private string GetUseNotice(BoostingCouponType type, int rate, int heroGrade)
        {
            string notification = null;

            switch (type)
            {
                case BoostingCouponType.BG_QC:
                    {
                        notification = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildingFinishSaleCoupon_UseNotice), rate, string.Empty);
                        break;
                    }

                case BoostingCouponType.TROOP_QC:
                    {
                        notification = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopTrainFinishSaleCoupon_UseNotice), rate, string.Empty);
                        break;
                    }

                case BoostingCouponType.HERO_SUMMON_UP:
                    {
                        notification = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonRateCoupon_UseNotice), heroGrade, rate, string.Empty);
                        break;
                    }

                case BoostingCouponType.HELLGATE_KEY_DC:
                    {
                        notification = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellgateKeyCoupon_UseNotice), rate, string.Empty);
                        break;
                    }

                case BoostingCouponType.HERO_SLOT_EXPANSION:
                    {
                        break;
                    }

                case BoostingCouponType.RESEARCH_DC:
                    {
                        notification = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopResearchCostCoupon_UseNotice), rate, string.Empty);
                        break;
                    }

                case BoostingCouponType.PLUNDER_UP:
                    {
                        notification = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ResourcePlunderCoupon_UseNotice), rate, string.Empty);
                        break;
                    }
            }

            return notification;
        }

        /// <summary>
        /// Picks the coupon with the smallest expiredTime, keeping the first one found on ties
        /// because the comparison is strict, and returns its event-aware notice. Returns null when
        /// no coupon is applied.
        /// </summary>
        public string GetShortestRemainTimeBoostCouponUseNotice()
        {
            string notification = null;

            BoostingCouponType boostCouponType = BoostingCouponType.NONE;

            long earlieistExpiredTime = long.MaxValue;

            Dictionary<BoostingCouponType, BoostingCoupon>.Enumerator enu = _appliedBoostingData.GetEnumerator();

            while (enu.MoveNext())
            {
                if (enu.Current.Value.expiredTime < earlieistExpiredTime)
                {
                    earlieistExpiredTime = enu.Current.Value.expiredTime;
                    boostCouponType = enu.Current.Key;
                }
            }

            if (boostCouponType != BoostingCouponType.NONE)
            {
                return GetUseNotice(boostCouponType);
            }
            return notification;
        }

        /// <summary>
        /// Returns NONE when no coupon is applied.
        /// </summary>
        public BoostingCouponType GetShortestRemainingBoostingCouponType()
        {
            BoostingCouponType boostCouponType = BoostingCouponType.NONE;

            long earlieistExpiredTime = long.MaxValue;

            Dictionary<BoostingCouponType, BoostingCoupon>.Enumerator enu = _appliedBoostingData.GetEnumerator();

            while (enu.MoveNext())
            {
                if (enu.Current.Value.expiredTime < earlieistExpiredTime)
                {
                    earlieistExpiredTime = enu.Current.Value.expiredTime;
                    boostCouponType = enu.Current.Key;
                }
            }

            return boostCouponType;
        }

        /// <summary>
        /// Returns the earliest absolute expiry timestamp rather than a remaining duration. Returns
        /// long.MaxValue when no coupon is applied, so callers must check for that value.
        /// </summary>
        public long GetBoostingCouponShortestRemaningTime()
        {
            long earlieistExpiredTime = long.MaxValue;

            Dictionary<BoostingCouponType, BoostingCoupon>.Enumerator enu = _appliedBoostingData.GetEnumerator();

            while (enu.MoveNext())
            {
                if (enu.Current.Value.expiredTime < earlieistExpiredTime)
                {
                    earlieistExpiredTime = enu.Current.Value.expiredTime;
                }
            }

            return earlieistExpiredTime;
        }

        /// <summary>
        /// Returns 0 when the type is not applied.
        /// </summary>
        public long GetBoostingCouponExpiredTimeByType(BoostingCouponType type)
        {
            if (_appliedBoostingData.ContainsKey(type))
            {
                return _appliedBoostingData[type].expiredTime;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when the type is not applied, the same as a zero-rate coupon.
        /// </summary>
        public int GetBoostingCouponRateByType(BoostingCouponType type)
        {
            if (_appliedBoostingData.ContainsKey(type))
            {
                return _appliedBoostingData[type].rate;
            }

            return 0;
        }
    }
}
