/*
 * Fires Animator triggers from nine inspector checkboxes: checkbox n sends the trigger named by
 * triggers[n-1], once on each change from unchecked to checked. Every checkbox is paired with a
 * private copy of its last seen value, and Update compares the two each frame to detect that
 * rising edge.
 */
using UnityEngine;
using System.Collections.Generic;

public class JGameObject_SetTrigger : MonoBehaviour 
{
    /// <summary>
    /// No triggers are sent while this is null.
    /// </summary>
    public Animator animator;
    /// <summary>
    /// Order matters: entry 0 belongs to trigger1 and entry 8 to trigger9; entries past the ninth
    /// have no checkbox.
    /// </summary>
    public List<TriggerItem> triggers;

    [System.Serializable]
    public class TriggerItem {
        public string triggerName;
    }

    public bool trigger1;
    /// <summary>
    /// Last seen value of trigger1; the same pairing holds for every triggerN and _triggerN below.
    /// </summary>
    bool _trigger1;
    public bool trigger2;
    bool _trigger2;
    public bool trigger3;
    bool _trigger3;
    public bool trigger4;
    bool _trigger4;
    public bool trigger5;
    bool _trigger5;
    public bool trigger6;
    bool _trigger6;
    public bool trigger7;
    bool _trigger7;
    public bool trigger8;
    bool _trigger8;
    public bool trigger9;
    bool _trigger9;

    /// <summary>
    /// Accepts any name directly; a null animator or empty name is ignored rather than passed to
    /// the Animator.
    /// </summary>
    public void SetTrigger( string p_triggerName )
    {
        if( animator != null && !string.IsNullOrEmpty( p_triggerName ) )
        {
            animator.SetTrigger( p_triggerName );
        }
    }

    /// <summary>
    /// Nine identical blocks that differ only in the flag pair and list index.
    /// </summary>
    void Update() 
    {
        if( trigger1 )
        {
            // Fires only on the frame the checkbox turns on; leaving it checked does nothing more.
            if( !_trigger1 )
            {
                _trigger1 = true;

                // A list shorter than the checkbox number skips the trigger but still marks it
                // fired, so growing the list later does not fire it until the box is cleared and
                // set again.
                if( triggers.Count >= 1 )
                {
                    SetTrigger( triggers[0].triggerName );
                }
            }
        }
        else
        {
            // Clearing the checkbox re-arms it: checking it again fires once more.
            _trigger1 = false;
        }

        if( trigger2 )
        {
            if( !_trigger2 )
            {
                _trigger2 = true;

                if( triggers.Count >= 2 )
                {
                    SetTrigger( triggers[1].triggerName );
                }
            }
        }
        else
        {
            _trigger2 = false;
        }

        if( trigger3 )
        {
            if( !_trigger3 )
            {
                _trigger3 = true;

                if( triggers.Count >= 3 )
                {
                    SetTrigger( triggers[2].triggerName );
                }
            }
        }
        else
        {
            _trigger3 = false;
        }

        if( trigger4 )
        {
            if( !_trigger4 )
            {
                _trigger4 = true;

                if( triggers.Count >= 4 )
                {
                    SetTrigger( triggers[3].triggerName );
                }
            }
        }
        else
        {
            _trigger4 = false;
        }

        if( trigger5 )
        {
            if( !_trigger5 )
            {
                _trigger5 = true;

                if( triggers.Count >= 5 )
                {
                    SetTrigger( triggers[4].triggerName );
                }
            }
        }
        else
        {
            _trigger5 = false;
        }

        if( trigger6 )
        {
            if( !_trigger6 )
            {
                _trigger6 = true;

                if( triggers.Count >= 6 )
                {
                    SetTrigger( triggers[5].triggerName );
                }
            }
        }
        else
        {
            _trigger6 = false;
        }

        if( trigger7 )
        {
            if( !_trigger7 )
            {
                _trigger7 = true;

                if( triggers.Count >= 7 )
                {
                    SetTrigger( triggers[6].triggerName );
                }
            }
        }
        else
        {
            _trigger7 = false;
        }

        if( trigger8 )
        {
            if( !_trigger8 )
            {
                _trigger8 = true;

                if( triggers.Count >= 8 )
                {
                    SetTrigger( triggers[7].triggerName );
                }
            }
        }
        else
        {
            _trigger8 = false;
        }

        // Last slot: uses index 8 and needs at least nine entries.
        if( trigger9 )
        {
            if( !_trigger9 )
            {
                _trigger9 = true;

                if( triggers.Count >= 9 )
                {
                    SetTrigger( triggers[8].triggerName );
                }
            }
        }
        else
        {
            _trigger9 = false;
        }
    }
}
