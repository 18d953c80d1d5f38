/*
 * Holds one click callback, which Process invokes when one is set. Init replaces any earlier
 * handler, and disabling the component clears the handler by calling Init with null.
 */
using UnityEngine;

namespace RenriVo
{
	namespace GUI
	{	
		public class OnClickUIButtonDelegate : MonoBehaviour {
			public delegate void OnClickDelegate();
			public event OnClickDelegate ClickHandler;
			
			public bool isInitable = true;
			
			protected virtual void OnDisable()
			{
				Init(null);
			}
			
			protected virtual void Process()
			{
				if(ClickHandler != null) ClickHandler();
			}	
		
			public virtual void Init(OnClickDelegate clickHandler)
			{
				ClickHandler = clickHandler;
			}	
		}	
	}
}
