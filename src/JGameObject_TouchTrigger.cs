/*
 * Reacts to a finger lift or, outside Android and iOS, a left mouse release over this object. The
 * release point is cast as a ray from a camera, and when the nearest collider hit is this object's
 * own, every configured Animator trigger and SendMessage call runs. The collider can be disabled
 * afterwards so the reaction happens only once.
 */
using UnityEngine;

using System.Collections.Generic;

public class JGameObject_TouchTrigger: MonoBehaviour
{
    [System.Serializable]
    public class TouchTriggerItem {
        public Animator animator;
        public string   triggerName;

        public GameObject targetGameObject;
        public string fuctionName;
    }

    public string cameraTagName;

    public bool disableColliderWhenTouch;

    public List<TouchTriggerItem> touchTriggers;

    void Update()
    {
        // Android and iOS read touches; every other platform, including the editor, reads the
        // mouse.
        if( Application.platform == RuntimePlatform.Android || 
            Application.platform == RuntimePlatform.IPhonePlayer )
        {
            if( Input.touchCount <= 0 )
                return;

            for( int i = 0; i < Input.touches.Length; i++ )
            {
                var input = Input.touches[i];
                // Only Ended counts; Began, Moved, Stationary and Canceled touches cause nothing.
                if( input.phase == TouchPhase.Began ) //손가락을 막 대기 시작했다.
                {
                    continue;
                }
                else if( input.phase == TouchPhase.Ended ) //손가락을 땠다.
                {
                    OnTouchEnd( input.position );
                }
            }
        }
        else
        {
            if( Input.GetMouseButtonDown( 0 ) )
            {
                return;
            }
            else if( Input.GetMouseButtonUp( 0 ) )
            {
                OnTouchEnd( Input.mousePosition );
            }
        }
    }

    void OnTouchEnd( Vector2 screenPos )
    {
        Camera camera;
        // A tag picks a specific camera; an empty tag falls back to Camera.main.
        if( !string.IsNullOrEmpty( cameraTagName ) )
        {
            camera = GameObject.FindGameObjectWithTag( cameraTagName ).GetComponent<Camera>();
        }
        else
        {
            camera = Camera.main;
        }
        if( camera == null )
        {
            return;
        }
        Ray ray = camera.ScreenPointToRay( screenPos );
        RaycastHit hit;
        // Raycast against all layers with unlimited range; only the closest hit is checked, so
        // anything in front of this object blocks it.
        if( Physics.Raycast(ray, out hit ) )
        {
            if( hit.collider.gameObject.Equals( gameObject ) )
            {
                for( int i = 0; i < touchTriggers.Count; i++ )
                {
                    if( touchTriggers[i].animator != null && !string.IsNullOrEmpty( touchTriggers[i].triggerName ) )
                    {
                        touchTriggers[i].animator.SetTrigger( touchTriggers[i].triggerName );
                    }

                    // Each entry may set a trigger, send a message, or both; an entry missing
                    // either part skips that part.
                    if( touchTriggers[i].targetGameObject != null & !string.IsNullOrEmpty( touchTriggers[i].fuctionName ) )
                    {
                        touchTriggers[i].targetGameObject.SendMessage( touchTriggers[i].fuctionName );
                    }
                }

                if( disableColliderWhenTouch )
                {
                    // Later raycasts pass through this object, so it stops reacting.
                    GetComponent<Collider>().enabled = false;
                }
            }
        }
    }
}
