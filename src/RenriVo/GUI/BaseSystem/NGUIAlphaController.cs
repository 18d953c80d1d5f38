using UnityEngine;

namespace RenriVo.GUI.BaseSystem
{
	/// <summary>
	/// Fades a fixed set of widgets together.
	/// </summary>
	public class NGUIAlphaController : MonoBehaviour
	{
		public UIWidget[] objects;
		
		#region events
		public void StartTween(float from, float to, float duration)
		{
			for (int i = 0; i < objects.Length; i++)
			{
				// The start alpha is set by hand because TweenAlpha.Begin only takes the target
				// alpha.
				objects[i].alpha = from;
				
				//NGUI Alpha tween, TweenAlpha->TweenWidget로 바뀜 from 값 세팅 없어짐.
				TweenAlpha.Begin(objects[i].gameObject, duration, to);
			}
		}
		#endregion
	}
}
