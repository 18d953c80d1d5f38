/*
 * Represents a tree obstacle, marked IBgUnMovable and tied to a CompBgTree component on its game
 * object. Double touches on it are ignored.
 */
using UnityEngine;

using Player.Bg.Interface;

using RenriVo.AssistantSystem;

namespace Player.Bg
{
	/// <summary>
	/// 장애물).
	/// </summary>
	public sealed class BgTree : BgObstacle,
		IBgUnMovable
	{
		public CompBgTree compBgTree;

		public static BgObject CreateBgObject()
		{
			return new BgTree();
		}

		public override void CreateBgObjectGo() {
			base.CreateBgObjectGo();
			compBgTree = this.compBgObject as CompBgTree;
		}

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			// An existing CompBgTree is reused, so calling this again does not add a second copy
			// to the game object.
			CompBgObject compBgTree = bgGo.GetComponent<CompBgTree>();
			if(compBgTree == null)
				return bgGo.AddComponent<CompBgTree>();
			else
				return compBgTree;
		}

		public override void OnDoubleTouched()
		{
		}
	}
}
