/*
 * Builds the image event and keeps an upper-cased trigger string, which is empty when the key is
 * absent.
 */
using System.Collections.Generic;
using System;

namespace RenriVo.Base.Event;

public class ImageImage : BaseEvent
{
    public string trigger;

    public static BaseEvent CreateEvent (Dictionary<string, object> dic)
    {
        ImageImage e = new ImageImage ();
        e.Init (dic);
        return e;
    }

    public override void Init (Dictionary<string, object> dic)
    {
        base.Init (dic);
        // Reset first so that an absent key leaves an empty string instead of null.
        trigger = string.Empty;
        if (dic.ContainsKey ("trigger")) {
            trigger = dic.GetString ("trigger").ToUpper ();
        }
    }
}
