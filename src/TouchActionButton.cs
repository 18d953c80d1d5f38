/*
 * Drives a touch button whose background switches between its original sprite and a "Red" variant
 * and which fires subscribed handlers on Process. In the red state a press also plays a "full"
 * animation and restores the collider after a configured delay.
 */
using UnityEngine;

public class TouchActionButton : MonoBehaviour
{
	public delegate void TouchActionDelegate();
	private event TouchActionDelegate TouchActionHandler;

	public UIImageButton background;
	public UISprite foreground;

	private Animator _animator;
	private BoxCollider _boxCollider;
	private string _origBackgroundSpriteName;
	private bool _enable;

	void Awake()
	{
		_animator = GetComponent<Animator>();
		_boxCollider = GetComponent<BoxCollider>();
	}

	public void AddTouchActionHandler(TouchActionDelegate touchActionDelegate)
	{
		// Removing first keeps one delegate from being subscribed twice; removing an absent one
		// changes nothing.
		TouchActionHandler -= touchActionDelegate;
		TouchActionHandler += touchActionDelegate;
	}

	protected void Process()
	{
		// In the red state the collider returns only through ShowTouchAction, after
		// showTouchActionButtonTime seconds.
		if (!_enable)
		{
			_animator.SetTrigger("full");
			Invoke("ShowTouchAction", ConfigDataTable.instance.showTouchActionButtonTime);
		}
		if (_boxCollider != null)
		{
			_boxCollider.enabled = false;
		}

		if (TouchActionHandler != null) TouchActionHandler();
	}

	void ShowTouchAction()
	{
		_animator.SetTrigger("Default");
		if (_boxCollider != null)
		{
			_boxCollider.enabled = true;
		}
	}

	public void SetForegroundSprite(string spriteName)
	{
		if (foreground.spriteName != spriteName)
		{
			foreground.spriteName = spriteName;
			// The size comes from the background's atlas at 60 percent: a 100x80 sprite gives
			// 60x48.
			Rect rect = background.target.atlas.GetSprite(spriteName).outer;
			foreground.transform.localScale = new Vector3(rect.width * 0.6f, rect.height * 0.6f, 1);
		}
	}

	public void SetBackgroundState(bool enable)
	{
		_enable = enable;
		// The first call caches the original name so "Red" is never appended twice.
		if (string.IsNullOrEmpty(_origBackgroundSpriteName))
		{
			_origBackgroundSpriteName = background.target.spriteName;
		}

		string spriteCurrName = _origBackgroundSpriteName;
		if (!enable)
			spriteCurrName += "Red";

		if (background.normalSprite != spriteCurrName)
		{
			background.target.spriteName = background.disabledSprite = background.hoverSprite = background.pressedSprite = background.normalSprite = spriteCurrName;
		}
	}

	public void Activate(bool active = true)
	{
		// Only a real change toggles the object and keeps its collider in step.
		if (gameObject != null && gameObject.activeSelf != active)
		{
			gameObject.SetActive(active);
			if (_boxCollider != null)
			{
				_boxCollider.enabled = active;
			}
		}
	}
}
