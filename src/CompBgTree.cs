/*
 * Component for a tree obstacle: Init keeps a typed BgTree reference before the obstacle's own
 * setup, and OnDestroy clears it before base cleanup.
 */
using UnityEngine;
using Player;
using Player.Bg;
using Player.Bg.Interface;

// Component of the BgTree object.
public sealed class CompBgTree : CompBgObstacle
{
	// Attributes -----------------------------------
	Player.Bg.BgTree _bgTree;
		
	// Methods --------------------------------------
	public override void Init (BgObject bgObject)
	{
		_bgTree = bgObject as Player.Bg.BgTree;
		base.Init (bgObject);
	}

	protected override void OnDestroy ()
	{
		_bgTree = null;
		base.OnDestroy ();
	}
}
