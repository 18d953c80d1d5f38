/*
 * Sends a named message to a target repeatedly while the button is held, firing faster the longer
 * it is held. OnPress sets isButtonPressed. Each frame, Update checks that the pointer is still
 * over this object's box collider and sends once each time repeatDuration elapses. ResetSetting
 * ends the hold when the press is released, the pointer leaves, or the component is enabled or
 * disabled. Clicks, hovers and double clicks can also send, depending on trigger.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Repeat Message")]
public class UIButtonRepeatMessage : MonoBehaviour
{
	public enum TriggerType
	{
		ON_CLICK,
		ON_REPEAT,
		ON_MOUSE_OVER,
		ON_MOUSE_OUT,
		ON_PRESS,
		ON_RELEASE,
		ON_DOUBLE_CLICK,
	}

	private const float INITIAL_DELAY_TIME = 0.4f;
	private const float REDUCE_FACTOR = 0.6f;
	private const float MINIMUM_FACTOR = 0.05f;

	private bool _isStarted = false;

	public bool isButtonPressed { get; set; }

	public float repeatDuration = INITIAL_DELAY_TIME * 2;
	private bool _isHighlighted = false;
	public TriggerType trigger = TriggerType.ON_REPEAT;	
	public GameObject target;
	public string functionName;
	public bool includeChildren = false;
	
	private float _deltaTime = 0f;
	
	private BoxCollider _boxCollier = null;
	
	void Start ()
	{
		_isStarted = true;

		_boxCollier = transform.GetComponent<BoxCollider>();
	}
	
	void Update ()
	{		
		if (isButtonPressed == true)
		{					
			Vector3 mousePosition = Input.mousePosition;

			RaycastHit hitInfo;
			Ray ray = NguiController.instance.uiCamera.camera.ScreenPointToRay(mousePosition);
			if (_boxCollier.Raycast(ray, out hitInfo, Mathf.Infinity) == true)
			{								
				_deltaTime += Time.deltaTime;
				
				if (_deltaTime >= repeatDuration)
				{
					Send();

					if(Settings.instance.sound && AudioController.IsValidAudioID("BgSelect"))
					{
						AudioController.Play("BgSelect");
					}
					
					// Each repeat shortens the interval by 40 %, with a floor of 0.05 s: after a
					// reset, sends come at 0.667, 0.4, 0.24, 0.144, 0.086 and 0.052 s, then every
					// 0.05 s.
					repeatDuration = Mathf.Max(repeatDuration * REDUCE_FACTOR, MINIMUM_FACTOR);
					_deltaTime = 0f;
				}
			}
			else
			{
				ResetSetting();
			}
		}
	}

	void OnEnable ()
	{
		if (_isStarted && _isHighlighted)
		{
			OnHover(UICamera.IsHighlighted(gameObject));
		}

		ResetSetting();
	}

	void OnDisable()
	{
		if (IsInvoking("Send") == true)
		{
			CancelInvoke("Send");
		}

		ResetSetting();
	}
	
	void OnDestroy()
	{
		_boxCollier = null;
	}
	
	void OnHover (bool isOver)
	{
		if (enabled)
		{
			if ((isOver && trigger == TriggerType.ON_MOUSE_OVER) || (!isOver && trigger == TriggerType.ON_MOUSE_OUT))
			{ 
				Send();
			}

			_isHighlighted = isOver;
		}
	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if(isPressed)
			{
				isButtonPressed = true;	
			}
			else
			{			
				ResetSetting();				
			}
		}
	}

	void OnClick ()
	{
		if (enabled)
		{
			// Sends on every click while enabled, whatever trigger is set.
			Send();		
		}
	}
	void OnDoubleClick ()
	{
		if (enabled && trigger == TriggerType.ON_DOUBLE_CLICK)
		{
			Send();
		}
	}
	
	void Send ()
	{
		if (string.IsNullOrEmpty(functionName))
		{
			return;
		}

		if (target == null)
		{
			// The fallback is stored in target, so later sends reuse it.
			target = gameObject;
		}	
		if (includeChildren == true)
		{
			// GetComponentsInChildren includes the target itself, so it receives the message along
			// with its active descendants; each send passes this button's GameObject as the
			// argument.
			Transform[] transforms = target.GetComponentsInChildren<Transform>();
			for (int i = 0, imax = transforms.Length; i < imax; ++i)
			{
				Transform t = transforms[i];
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void ResetSetting ()
	{
		isButtonPressed = false;
		// After a reset the interval is about 0.667 s, not the 0.8 s field default.
		repeatDuration = 0.6666666f;
		_deltaTime = 0f;
	}
}
