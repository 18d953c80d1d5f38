/*
 * Event that adds an integer rate to the fields BaseEvent.Init reads. CreateEvent builds and
 * initialises one from a parsed dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using LocalizationSystem;

namespace RenriVo.Base.Event;

public class ProbabilitySummon : BaseEvent {
    public int rate;
    #region Create

    public static BaseEvent CreateEvent(Dictionary<string, object> dic) {
        ProbabilitySummon newEvent = new ProbabilitySummon();
        newEvent.Init(dic);
        return newEvent;
    }

    public override void Init(Dictionary<string, object> dic) {
        base.Init(dic);

        // rate stays 0 when the key is absent.
        if(dic.ContainsKey("rate")) {
            rate = dic.GetInt("rate");
        }
    }
    #endregion
}
