/*
 * Sets Animator triggers by name, either through SetTrigger or through nine inspector checkboxes.
 * Each checkbox fires the trigger at the matching position in the list. A checkbox acts only on
 * its change from false to true as seen in Update, so it must be cleared and ticked again to fire
 * a second time.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace RenriVo.AssistantSystem.J
{
	#pragma warning disable 0659
	#pragma warning disable 1591
	public class JGameObject_SetTrigger : MonoBehaviour
	{
		[Serializable]
		public class TriggerItem
		{
			public string triggerName;
		}

		public Animator animator;
		/// <summary>
		/// Checkbox N uses element N-1. A checkbox beyond the list length does nothing.
		/// </summary>
		public List<TriggerItem> triggers;

		//editor-----------------
		[Beebyte.Obfuscator.Skip]
		public bool trigger1 = false;
		/// <summary>
		/// Each underscore field holds the checkbox value already acted on, which turns a checkbox
		/// that stays ticked into a single trigger.
		/// </summary>
		bool _trigger1 = false;

		[Beebyte.Obfuscator.Skip]
		public bool trigger2 = false;
		bool _trigger2 = false;

		[Beebyte.Obfuscator.Skip]
		public bool trigger3 = false;
		bool _trigger3 = false;

		[Beebyte.Obfuscator.Skip]
		public bool trigger4 = false;
		bool _trigger4 = false;

		[Beebyte.Obfuscator.Skip]
		public bool trigger5 = false;
		bool _trigger5 = false;

		[Beebyte.Obfuscator.Skip]
		public bool trigger6 = false;
		bool _trigger6 = false;

		[Beebyte.Obfuscator.Skip]
		public bool trigger7 = false;
		bool _trigger7 = false;

		[Beebyte.Obfuscator.Skip]
		public bool trigger8 = false;
		bool _trigger8 = false;

		[Beebyte.Obfuscator.Skip]
		public bool trigger9 = false;
		bool _trigger9 = false;
		//end--- editor
		

		[Beebyte.Obfuscator.SkipRename]
		public void SetTrigger(string p_triggerName)
		{
			// Skips a missing animator or an empty name.
			if (animator != null && !string.IsNullOrEmpty (p_triggerName)) {
				animator.SetTrigger (p_triggerName);
			}
		}

		/// <summary>
		/// The nine blocks are independent, so several boxes ticked in the same frame fire within
		/// that frame in order 1 to 9.
		/// </summary>
		void Update ()
		{
			//edtiro-----------
			if (trigger1 && !_trigger1)
			{
				// Set before firing, so later frames treat the box as handled for as long as it
				// stays ticked.
				_trigger1 = true;

				// e.g. with three triggers listed, boxes 1 to 3 fire and boxes 4 to 9 do nothing.
				if (triggers.Count >= 1) {
					SetTrigger (triggers[0].triggerName);
				}
			}
			else if (!trigger1)
			{
				// Clearing the box re-arms it.
				_trigger1 = false;
			}


			if (trigger2 && !_trigger2)
			{
				_trigger2 = true;
				
				
				if (triggers.Count >= 2) {
					SetTrigger (triggers[1].triggerName);
				}
			}
			else if (!trigger2)
			{
				_trigger2 = false;
			}


			if (trigger3 && !_trigger3)
			{
				_trigger3 = true;
				
				
				if (triggers.Count >= 3) {
					SetTrigger (triggers[2].triggerName);
				}
			}
			else if (!trigger3)
			{
				_trigger3 = false;
			}


			if (trigger4 && !_trigger4)
			{
				_trigger4 = true;
				
				
				if (triggers.Count >= 4) {
					SetTrigger (triggers[3].triggerName);
				}
			}
			else if (!trigger4)
			{
				_trigger4 = false;
			}

			if (trigger5 && !_trigger5)
			{
				_trigger5 = true;
				
				
				if (triggers.Count >= 5) {
					SetTrigger (triggers[4].triggerName);
				}
			}
			else if (!trigger5)
			{
				_trigger5 = false;
			}

			if (trigger6 && !_trigger6)
			{
				_trigger6 = true;
				
				
				if (triggers.Count >= 6) {
					SetTrigger (triggers[5].triggerName);
				}
			}
			else if (!trigger6)
			{
				_trigger6 = false;
			}

			if (trigger7 && !_trigger7)
			{
				_trigger7 = true;
				
				
				if (triggers.Count >= 7) {
					SetTrigger (triggers[6].triggerName);
				}
			}
			else if (!trigger7)
			{
				_trigger7 = false;
			}

			if (trigger8 && !_trigger8)
			{
				_trigger8 = true;
				
				
				if (triggers.Count >= 8) {
					SetTrigger (triggers[7].triggerName);
				}
			}
			else if (!trigger8)
			{
				_trigger8 = false;
			}

			if (trigger9 && !_trigger9)
			{
				_trigger9 = true;
				
				
				if (triggers.Count >= 9) {
					SetTrigger (triggers[8].triggerName);
				}
			}
			else if (!trigger9)
			{
				_trigger9 = false;
			}

			//end--- editor
		}
	}
	#pragma warning restore 0659
	#pragma warning restore 1591
}
