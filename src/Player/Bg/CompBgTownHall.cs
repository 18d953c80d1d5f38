/*
 * Town hall tile that passes damage, information, upgrade and plunder calls to four helper
 * objects, one per interface, created in Init after base.Init. Init also finds the door and effect
 * anchors in the model and attaches a skull effect to mission town halls. doorPos gives the door
 * anchor's world position, or Vector3.zero when the model has no such child. Only the plunder
 * calls check for a null helper; the other forwarding methods need Init to have run first.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;

using Player.Bg.Interface;

namespace Player.Bg
{
	public sealed class CompBgTownHall : CompBgTileObject, ICompBgDestructible, ICompBgInformable, ICompBgPlunderable, ICompBgUpgradable
	{
		private BgTownHall _bgTownHall;

		override public Vector3 doorPos {
			get {
				if(_transDoorPos != null) {
					return _transDoorPos.position;
				}

				return Vector3.zero;
			}
		}

		private Transform _transDoorPos = null;

		private Transform _transEffectPos = null;

		// Destructible
		private CompBgDestructibleObject _compBgDestructibleObject = null;

		// Informable
		private CompBgInformableObject _compBgInformableObject = null;

		// Upgradable
		private CompBgUpgradableObject _compBgUpgradableObject = null;

		// Plunderable
		private CompBgPlunderableObject _compBgPlunderableObject = null;

		public override void Init(BgObject bgObject)
		{
			_bgTownHall = bgObject as BgTownHall;

			base.Init(bgObject);

			// Both anchors are optional children; missing ones stay null, and doorPos and the
			// effect block allow for that.
			_transEffectPos = resourceGo.transform.FindChild("effectposition");
			_transDoorPos = resourceGo.transform.FindChild("doorposition");

			_compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
			_compBgInformableObject = new CompBgInformableObject(bgObject);
			_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
			_compBgPlunderableObject = new CompBgPlunderableObject(bgObject);

			// The skull effect sits at the effect anchor with zero local offset and is skipped
			// when there is no anchor.
			if(bgObject.bgType == BgType.MISSIONTOWNHALL) {
				if(_transEffectPos != null) {
					GameObject particle = JEffect.instance.Play("Mission_Skull", Vector3.zero, Quaternion.identity, Vector3.one);
					particle.transform.parent = _transEffectPos;
					particle.transform.localPosition = Vector3.zero;
				}
			}
		}

		public override void Arrange()
		{
			// The base arrangement runs first, then the destructible helper's own Arrange.
			base.Arrange();

			_compBgDestructibleObject.Arrange();
		}

		public void Damage(int damage, Vector3 attackDirection)
		{
			_compBgDestructibleObject.Damage(damage, attackDirection);
		}

		public void Destruct()
		{
			_compBgDestructibleObject.Destruct();
		}

		public void OnSetTarget()
		{
			_compBgDestructibleObject.OnSetTarget();
		}

		public void ShowResource()
		{
			_compBgDestructibleObject.ShowResource();
		}

		public void RemoveWreckage()
		{
			_compBgDestructibleObject.RemoveWreckage();
		}

		public void ShowDamagedBgObject()
		{
			_compBgDestructibleObject.ShowDamagedBgObject();
		}

		public void Inform()
		{
			_compBgInformableObject.Inform();
		}

		// Upgradable

		public void Upgrade()
		{
			_compBgUpgradableObject.Upgrade();
		}

		public void CancelUpgrade()
		{
			_compBgUpgradableObject.CancelUpgrade();
		}

		public void FinishUpgradeNow()
		{
			_compBgUpgradableObject.FinishUpgradeNow();
		}

		public void HideBgUpgradableSign()
		{
			_compBgUpgradableObject.HideBgUpgradableSign();
		}

		public void CheckBgUpgradableSign()
		{
			_compBgUpgradableObject.CheckBgUpgradableSign();
		}

		// Plunderable

		public void Plunder(float plunderedRatio)
		{
			// The null check makes plunder calls after OnDestroy, or before Init, do nothing.
			if (_compBgPlunderableObject != null) {
				_compBgPlunderableObject.Plunder(plunderedRatio);
			}
		}

		public void DestroyBgPlunderable()
		{
			if (_compBgPlunderableObject != null) {
				_compBgPlunderableObject.DestroyBgPlunderable();
			}
		}

		protected override void OnDestroy()
		{
			// The plunderable helper is cleaned up before all references are dropped and the base
			// teardown runs.
			if (_compBgPlunderableObject != null) {
				_compBgPlunderableObject.DestroyBgPlunderable();
			}

			_bgTownHall = null;

			_transDoorPos = null;
			_transEffectPos = null;

			_compBgDestructibleObject = null;
			_compBgInformableObject = null;
			_compBgUpgradableObject = null;
			_compBgPlunderableObject = null;

			base.OnDestroy();
		}
	}
}
