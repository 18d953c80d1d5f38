/*
 * Describes one row of the boosting coupon table. Parse reads a named table into a dictionary
 * keyed by id. It resolves column positions by header name once, then converts each data row: type
 * by enum name, numeric cells with 0 for blanks, and duration scaled by 60 × 1000. The inbox and
 * special-offer names are localized and formatted at parse time with that row's values. The
 * duration shown in them is the full duration, not a live remaining time.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.AssistantSystem.J;

namespace Player.Boosting.Tables
{
    public class BoostingCouponTable
    {
        public string id;
        public BoostingCouponType type;
        /// <summary>
        /// Holds the sheet value times 60 × 1000; for example, 30 becomes 1,800,000. BoostingData
        /// adds this to the server timestamp to set a coupon's expiry.
        /// </summary>
        public long duration;
        public int rate;
        public int heroGrade;
        public string inboxName;
        public string specialOfferName;

        public static Dictionary<string, BoostingCouponTable> Parse(string tableName)
        {
            Table table = new Table(tableName);
            Dictionary<string, BoostingCouponTable> boostings = new Dictionary<string, BoostingCouponTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int typeIndex = table.GetKeyIndex("type");
            int rateIndex = table.GetKeyIndex("rate");
            int heroGradeIndex = table.GetKeyIndex("heroGrade");
            int durationIndex = table.GetKeyIndex("duration");
            int inboxNameIndex = table.GetKeyIndex("inboxName");
            int specialOfferIndex = table.GetKeyIndex("specialOfferName");

            // Row 0 is skipped and data starts at index 1.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                BoostingCouponTable boosting = new BoostingCouponTable();
                string temp = string.Empty;

                temp = table.GetValue(i, idIndex);
                // A blank id becomes string.Empty. A second row with the same id makes
                // Dictionary.Add throw.
                boosting.id = !string.IsNullOrEmpty(temp) ? temp : string.Empty;

                temp = table.GetValue(i, typeIndex);
                // A blank type becomes (BoostingCouponType)(-1). A name that is not an enum member
                // makes Enum.Parse throw.
                boosting.type = !string.IsNullOrEmpty(temp) ? (BoostingCouponType)Enum.Parse(typeof(BoostingCouponType), temp) : (BoostingCouponType)(-1);

                temp = table.GetValue(i, rateIndex);
                // Blank numeric cells become 0, and non-numeric text throws a FormatException.
                boosting.rate = !string.IsNullOrEmpty(temp) ? Convert.ToInt32(temp) : 0;

                temp = table.GetValue(i, durationIndex);
                boosting.duration = !string.IsNullOrEmpty(temp) ? (Convert.ToInt64(temp) * 60 * 1000) : 0;

                temp = table.GetValue(i, heroGradeIndex);
                boosting.heroGrade = !string.IsNullOrEmpty(temp) ? Convert.ToInt32(temp) : 0;

                temp = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, inboxNameIndex));
                //가챠 등급 업그레이드 처리
                if (boosting.type == BoostingCouponType.HERO_SUMMON_UP)
                {
                    boosting.inboxName = string.Format(temp, boosting.heroGrade, boosting.rate, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(boosting.duration));
                }
                else if (boosting.type == BoostingCouponType.BATTLE_FEVER)
                {
                    boosting.inboxName = string.Format(temp, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(boosting.duration));
                }
                else
                {
                    boosting.inboxName = string.Format(temp, boosting.rate, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(boosting.duration));
                }

                // The special-offer name uses the same per-type argument layout as the inbox name.
                temp = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, specialOfferIndex));
                if (boosting.type == BoostingCouponType.HERO_SUMMON_UP)
                {
                    boosting.specialOfferName = string.Format(temp, boosting.heroGrade, boosting.rate, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(boosting.duration));
                }
                else if (boosting.type == BoostingCouponType.BATTLE_FEVER)
                {
                    boosting.specialOfferName = string.Format(temp, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(boosting.duration));
                }
                else
                {
                    boosting.specialOfferName = string.Format(temp, boosting.rate, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(boosting.duration));
                }

                boostings.Add(boosting.id, boosting);
            }

            return boostings;
        }
    }
}
