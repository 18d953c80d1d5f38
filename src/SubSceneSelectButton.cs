/*
 * Passes the configured sub-scene name to every subscriber of SubSceneSelectHandler when clicked;
 * with no subscribers, a click does nothing.
 */
using UnityEngine;

namespace RenriVo.GUI;

public class SubSceneSelectButton : OnClickUIButtonDelegate
{
    public string subSceneName = string.Empty;

    public delegate void SubSceneSelectDelegate(string subSceneName);

    public event SubSceneSelectDelegate SubSceneSelectHandler;

    protected override void Process()
    {
        if( SubSceneSelectHandler != null )
        {
            SubSceneSelectHandler( subSceneName );
        }
    }
}
