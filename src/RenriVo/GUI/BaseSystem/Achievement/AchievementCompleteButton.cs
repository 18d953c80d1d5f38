/*
 * Button component whose Process tells listeners its state became false and then asks them to
 * rearrange; all subscribers are dropped when it is disabled.
 */
using UnityEngine;

namespace RenriVo.GUI.BaseSystem.Achievement
{
	public class AchievementCompleteButton : MonoBehaviour
	{
		public delegate void ChangeStateDelegate(bool boolen);
		public event ChangeStateDelegate ChangeStateHandler;

		public delegate void ArrangeDelegate();
		public event ArrangeDelegate ArrangeHandler;

		/// <summary>
		/// Removes subscribers one by one, so listeners must subscribe again after the object is
		/// re-enabled.
		/// </summary>
		void OnDisable()
		{
			if (null != this.ChangeStateHandler)
			{
				foreach (ChangeStateDelegate handler in this.ChangeStateHandler.GetInvocationList())
				{
					this.ChangeStateHandler -= handler;
				}
			}
			if (null != this.ArrangeHandler)
			{
				foreach (ArrangeDelegate handler in this.ArrangeHandler.GetInvocationList())
				{
					this.ArrangeHandler -= handler;
				}
			}
		}

		private void Process()
		{
			if (null != this.ChangeStateHandler)
			{
				this.ChangeStateHandler(false);
			}
			if (null != this.ArrangeHandler)
			{
				this.ArrangeHandler();
			}
		}
	}
}
