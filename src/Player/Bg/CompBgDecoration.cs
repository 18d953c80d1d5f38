/*
 * Abstract base for decoration tiles. It forwards sell, damage and destruction, and info requests
 * to three helper objects built from the same BgObject. Init creates the helpers, and Arrange also
 * arranges the destructible helper, so Init must run before Arrange or any forwarded call.
 */
using UnityEngine;
using Player;
using Player.Common.Interface;
using Player.Bg;
using Player.Bg.Interface;
using RenriVo.Base;
using RenriVo.Manager;

namespace Player.Bg
{
	public abstract class CompBgDecoration : CompBgTileObject, ICompBgDestructible, ICompBgInformable, ICompBgSellable
	{
		#region data

		private BgDecoration _bgDecoration;
		private CompBgSellableObject _compBgSellableObject;
		private CompBgDestructibleObject _compBgDestructibleObject;
		private CompBgInformableObject _compBgInformableObject;

		#endregion

		#region public method

		public override void Init(BgObject bgObject)
		{
			_bgDecoration = bgObject as BgDecoration;

			base.Init(bgObject);

			// The helpers are created again on each Init; the forwarding methods below need them.
			_compBgSellableObject = new CompBgSellableObject(bgObject);
			_compBgDestructibleObject = new CompBgDestructibleObject(bgObject);
			_compBgInformableObject = new CompBgInformableObject(bgObject);
		}

		public override void Arrange()
		{
			base.Arrange();
			// The destructible helper is arranged after the base placement.
			_compBgDestructibleObject.Arrange();
		}

		public void Sell(int nectar, int gold)
		{
			// Both amounts are passed through unchanged to the helper.
			_compBgSellableObject.Sell(nectar, gold);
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
		#endregion

		#region protected method

		protected override void OnDestroy()
		{
			_bgDecoration = null;
			_compBgSellableObject = null;
			_compBgDestructibleObject = null;
			_compBgInformableObject = null;
			base.OnDestroy();
		}

		#endregion
	}
}
