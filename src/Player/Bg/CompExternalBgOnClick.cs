/*
 * Lets an external background object be hit-tested by casting a ray from the touch point against
 * its own box collider.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;
using RenriVo.AssistantSystem.J;
using static RenriVo.AssistantSystem.J.JGUI;
using RenriVo.Base;
using RenriVo.Controller;

namespace Player.Bg
{
	public class CompExternalBgOnClick : MonoBehaviour
	{
		private BoxCollider _cacheBoxCollider;
		public BoxCollider cacheBoxCollider { get { return _cacheBoxCollider; } }

		public void Init( BgExternalObject bgExternalObject )
		{
		}
		
		// Use this for initialization
		void Start()
		{
			_cacheBoxCollider = GetComponentInChildren<BoxCollider>();
		}

		/// <summary>
		/// Returns false until Start has cached a collider. The finger y is subtracted from
		/// Screen.height to flip it into Unity's bottom-origin screen space before
		/// ScreenPointToRay.
		/// </summary>
		public bool IsHit( FingerInput fingerInput )
		{
			RaycastHit hit;
			if( _cacheBoxCollider != null && _cacheBoxCollider.Raycast( JGUI.instance.RaycastCamera.ScreenPointToRay( new Vector3( fingerInput.currentPoint.x, Screen.height - fingerInput.currentPoint.y, 0.0f ) ), out hit, float.MaxValue ) ) {
				return true;	// hit
			}

			return false; 		// miss
		}
	}
}
