/*
 * Shows text in its label and switches its own GameObject on or off only when the state actually
 * changes.
 */
using UnityEngine;

public class InformationIcon : MonoBehaviour
{
	public UILabel label;

	public void SetInformation(string text)
	{
		this.label.text = text;
	}

	public void Activate(bool active = true)
	{
		if (base.gameObject != null && base.gameObject.activeSelf != active)
		{
			base.gameObject.SetActive(active);
		}
	}
}
