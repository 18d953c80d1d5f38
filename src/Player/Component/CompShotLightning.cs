/*
 * Lightning bolt moved each update by the base flight. It follows the target in a straight line
 * with no arc, turns toward the aim point and keeps its base scale.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
namespace Player.Component {
	public class CompShotLightning : CompShot {
	
	
		protected override void Awake() {
			base.Awake();
		}
	
		protected override void UpdateMono () {
			UpdateShot();
		}
	
		protected override float GetShotHeightFromCurve( float t ) {
			return 0;
		}
		
		protected override bool IsTrackTarget() {
			return true;
		}
		
		protected override bool IsShakeCamera() {
			return false;
		}
		
		protected override bool IsRotateRequired() {
			return true;
		}
		
		protected override bool IsStretchRequired() {
			return false;
		}
	}
}
