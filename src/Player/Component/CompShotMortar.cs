/*
 * Mortar shell fired by a building at a fixed ground point. It does not follow targets, shakes the
 * camera on impact, and scales its arc by the shot distance relative to the shooter's range.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;

using Player.Bg;
namespace Player.Component {
	public class CompShotMortar : CompShot {
		private float _fMortarPercent = 1f;
	
		protected override void Awake() {
			base.Awake();
		}
	
		protected override void UpdateMono () {
			UpdateShot();
		}
        
		public override void Shoot(BgObject shooter, Vector3 targetPos) {
			base.Shoot(shooter, targetPos);
            // Runs after base.Shoot, which sets _shooter; the shell has not moved yet, so
            // transform.position is still the launch point.
            CalcCurveHeightPercent(transform.position, targetPos);
		}

        private void CalcCurveHeightPercent(Vector3 vt3Start, Vector3 vt3Target) {

            float vDistance = Vector3.Distance(vt3Start, vt3Target);
            float maxrange = ((BgObject)_shooter).attackRange;

            // A distance of 6 with attackRange 12 gives 0.5, halving the arc height; the other
            // Shoot overloads keep the initial value of 1.
            _fMortarPercent = vDistance / maxrange;
        }

		protected override float GetShotHeightFromCurve( float t ) {
			return shotYCurve.Evaluate ( t ) * _fMortarPercent;
		}
		
		protected override bool IsTrackTarget() {
			return false;
		}
		
		protected override bool IsShakeCamera() {
			return true;
		}
		
		protected override bool IsRotateRequired() {
			return false;
		}
		
		protected override bool IsStretchRequired() {
			return false;
		}
	}
}
