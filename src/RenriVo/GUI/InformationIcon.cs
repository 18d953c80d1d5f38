/*
 * Wraps a label: SetInformation sets its text, and Activate calls SetActive only when the active
 * state would actually change.
 */
using UnityEngine;

namespace RenriVo.GUI
{
	public class InformationIcon : MonoBehaviour 
	{
		public UILabel label;

		public void SetInformation(string text)
		{
			label.text = text;
		}
		
		public void Activate(bool active = true)
		{
			if (null != gameObject)
				if (gameObject.activeSelf != active)
					gameObject.SetActive(active);
		}
	}
}
