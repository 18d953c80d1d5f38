/*
 * Holds a single click callback that Process invokes. Disabling the object clears it, so callers
 * must call Init again after each re-enable.
 */
using UnityEngine;

public class OnClickUIButtonDelegate : MonoBehaviour
{
	public bool isInitable = true;
	public delegate void OnClickDelegate();

	public event OnClickDelegate ClickHandler;

	protected virtual void OnDisable()
	{
		Init(null);
	}

	protected virtual void Process()
	{
		if(ClickHandler != null)
		{
			ClickHandler();
		}
	}

	public virtual void Init(OnClickDelegate clickHandler)
	{
		// Replaces the current handler rather than adding to it.
		ClickHandler = clickHandler;
	}
}
