/*
 * Sends a named message to a target while an NGUI button is held, repeating faster the longer it
 * is held. OnPress starts the hold and records the pointer position; Update adds up time while the
 * pointer stays over the collider and near that position, sends each time the interval elapses and
 * shortens it, and drift or release calls ResetSetting to stop. Clicks, double clicks and hovers
 * can also send, depending on trigger.
 */
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem.Buttons
{
[AddComponentMenu("NGUI/Interaction/Button Repeat Message")]
public class UIButtonRepeatMessage : MonoBehaviour
{
	private const float INITIAL_DELAY_TIME = 0.4f;
	private const float REDUCE_FACTOR = 0.6f;
	private const float MINIMUM_FACTOR = 0.05f;

	[Beebyte.Obfuscator.Skip]
	public enum TriggerType
	{
		ON_CLICK = 0,
		ON_REPEAT = 1,
		ON_MOUSE_OVER = 2,
		ON_MOUSE_OUT = 3,
		ON_PRESS = 4,
		ON_RELEASE = 5,
		ON_DOUBLE_CLICK = 6
	}
    
    private bool _isStarted = false;
    private bool _isHighlighted = false;
    
    public GameObject target;
    public string functionName;
    public bool includeChildren;
    private Vector3 _pressedPosition = Vector3.zero;
    private float _deltaTime;
    private BoxCollider _boxCollier;
    
    /// <summary>
    /// Distance in screen pixels the pointer may move from the press point before the hold is
    /// cancelled.
    /// </summary>
    public float resetThreshold = 100.0f;
    /// <summary>
    /// Overwritten by ResetSetting on every enable, disable and release, so the inspector value
    /// does not persist.
    /// </summary>
    public float repeatDuration = 0.8f;
    public TriggerType trigger = TriggerType.ON_REPEAT;

    public bool isButtonPressed { get; set; }
    
    private void Start()
    {
        _isStarted = true;
        _boxCollier = transform.GetComponent<BoxCollider>();
    }
    
    private void Update()
    {
        if (isButtonPressed == true)
        {
            Vector3 currentPosition = Input.mousePosition;    // Current mouse position
            RaycastHit hit;
			// Ray from the UI camera through the pointer; the hold continues only while it hits
			// this object's BoxCollider, which Start looks up.
			Ray ray = NguiController.instance.uiCamera.GetComponent<Camera>().ScreenPointToRay(currentPosition);
            if (_boxCollier.Raycast(ray, out hit, Mathf.Infinity) == true && Vector3.Distance(_pressedPosition, currentPosition) < resetThreshold)
            {
                _deltaTime += Time.deltaTime;
                if (_deltaTime >= repeatDuration)
                {
                    Send();
					if (Base.Settings.instance.sound)
						AudioController.Play("BgSelect");
                    
                    // Each send multiplies the interval by 0.6 down to 0.05 seconds: from about
                    // 0.667 it goes 0.4, 0.24, 0.144, 0.086, 0.052, then 0.05.
                    repeatDuration = Mathf.Max(repeatDuration * REDUCE_FACTOR, MINIMUM_FACTOR);
                    _deltaTime = 0.0f;
                }
            }
            else
            {
                ResetSetting();
            }
        }
    }
    
    void OnEnable()
    {
        // Restores the hover state of a button re-enabled while highlighted; skipped before Start
        // has run.
        if (_isStarted && _isHighlighted)
            OnHover(UICamera.IsHighlighted(gameObject));
        
        // Reset repeatDuration and isButtonPressed value
        ResetSetting();
    }
    
    void OnDisable()
    {
        if (IsInvoking("Send"))
            CancelInvoke("Send");
        
        // Reset repeatDuration and isButtonPressed value
        ResetSetting();
    }
    
    private void OnDestroy()
    {
        _boxCollier = null;
    }
    
    void OnHover(bool isOver)
    {
        if (enabled)
        {
            if ((isOver && trigger == TriggerType.ON_MOUSE_OVER) || (!isOver && trigger == TriggerType.ON_MOUSE_OUT))
                Send();
            
            _isHighlighted = isOver;
        }
    }
    
    /// <summary>
    /// The pointer position is recorded on release too, and even when disabled; an enabled release
    /// then clears it to zero.
    /// </summary>
    void OnPress(bool isPressed)
    {
        //Get mouse position
        _pressedPosition = Input.mousePosition;
        
        if (enabled)
        {
            if (isPressed)
            {
                isButtonPressed = true;
            }
            else
            {
                ResetSetting();
                _pressedPosition = Vector3.zero;
            }
        }
    }
    
    void OnClick()
    {
        // Sends on any click while enabled, whatever the trigger setting.
        if (enabled)
            Send();
    }
    
    void OnDoubleClick()
    {
        if (enabled && trigger == TriggerType.ON_DOUBLE_CLICK)
            Send();
    }
    
    void Send()
    {
        if (string.IsNullOrEmpty(functionName))
            return;
            
        // A missing target is replaced by this object and kept for later sends.
        if (target == null)
            target = gameObject;
            
        if (includeChildren == true)
        {
            // GetComponentsInChildren includes the target itself, so it receives the message along
            // with its descendants; this object is passed as the argument and a missing receiver
            // is ignored.
            Transform[] transArray = target.GetComponentsInChildren<Transform>();
            for (int i = 0, imax = transArray.Length; i < imax; ++i)
            {
                Transform t = transArray[i];
                t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
    
    void ResetSetting()
    {
        isButtonPressed = false;
        // 60/90, about 0.667 seconds, is the first repeat interval after every reset.
        repeatDuration = (60.0f / 90.0f);
        _deltaTime = 0.0f;
    }
}
}
