/*
 * Arrow shot moved each update by the base flight. It follows a moving target, turns to face the
 * aim point, arcs by shotYCurve and grows with the arc height.
 */
using UnityEngine;
namespace Player.Component {
	

	public class CompShotArrow : CompShot {
	
	
		protected override void Awake() {
			base.Awake();
		}
	
		protected override void UpdateMono () {
			UpdateShot();
		}
	
		protected override float GetShotHeightFromCurve( float t ) {
			return shotYCurve.Evaluate ( t );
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
