/*
 * Builds the defense mission event, with a close time and an upper-cased mission event id.
 */
using System.Collections.Generic;
using System;

namespace RenriVo.Base.Event;

public class MissionDefense : BaseEvent
{
    public string missionEventId;
    public long closeTime;

    public static BaseEvent CreateEvent (Dictionary<string, object> dic)
    {
        MissionDefense e = new MissionDefense ();
        e.Init (dic);
        return e;
    }

    public override void Init(Dictionary<string, object> dic)
    {
        base.Init(dic);
        // Defaults come first: without a closeTime key the value stays long.MaxValue, and without
        // missionEventId the id is an empty string.
        closeTime = long.MaxValue;
        missionEventId = string.Empty;
        if (dic.ContainsKey ("closeTime")) {
            closeTime = dic.GetLong ("closeTime");
        }
        if (dic.ContainsKey ("missionEventId")) {
            missionEventId = dic.GetString ("missionEventId").ToUpper ();
        }
    }
}
