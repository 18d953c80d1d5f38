/*
 * Builds the monthly card repurchase event. It turns the pre and post day counts into absolute
 * millisecond times around the player's monthly card end time, read from Main.instance. It also
 * sets stopPurchase when both day counts are 0.
 */
using System.Collections.Generic;
using RenriVo.Controller;

namespace RenriVo.Base.Event;

public class MonthlyCardRepurchase : BaseEvent
{
    public int count;
    public int prePeriodDay;
    public long prePeriodLong;
    public int postPeriodDay;
    public long postPeriodLong;
    public bool stopPurchase = false;
    /// <summary>
    /// Milliseconds in one day: 24 × 60 × 60 × 1000.
    /// </summary>
    private const long ONE_DAY_TO_MS = 86400000;

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        MonthlyCardRepurchase e = new MonthlyCardRepurchase();
        e.Init (dic);
        return e;
    }

    public override void Init(Dictionary<string, object> dic)
    {
        base.Init(dic);

        if (dic.ContainsKey("count"))
            count = dic.GetInt("count");
        if (dic.ContainsKey("pre_period"))
        {
            prePeriodDay = dic.GetInt("pre_period");

            // Example: an end time of 1,000,000,000,000 and a pre_period of 3 give
            // 1,000,000,000,000 − 259,200,000 = 999,740,800,000. When the end time is not
            // positive, the derived time is 0.
            if (Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0)
            {
                prePeriodLong = Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime - (ONE_DAY_TO_MS * prePeriodDay);
            }
            else
            {
                prePeriodLong = 0;
            }
        }
        if (dic.ContainsKey("post_period"))
        {
            postPeriodDay = dic.GetInt("post_period");

            if (Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0)
            {
                postPeriodLong = Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime + (ONE_DAY_TO_MS * postPeriodDay);
            }
            else
            {
                postPeriodLong = 0;
            }
        }

        stopPurchase = false;
        // Both day counts start at 0 on a fresh instance, so when the pre_period and post_period
        // keys are both missing, stopPurchase is also set.
        if (postPeriodDay == 0 && prePeriodDay == 0)
        {
            stopPurchase = true;

        }
    }
}
