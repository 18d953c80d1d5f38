/*
 * Defines a wall that is never targetable once arranged, never allows jumping, and counts as a
 * dummy near the map edges in HADES_MISSION mode.
 */
using UnityEngine;
using Player.Bg.Interface;
using Player.Common.Interface;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;


namespace Player.Bg
{
	public class BgMissionWall : BgWall
	{
		public CompBgMissionWall compBgMissionWall;


		#region class functions
		
		//create
		public static BgObject CreateBgObject()
		{
			return new BgMissionWall();
		}
		
		#endregion
		
		
		#region others
		
		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgMissionWall = compBgObject as CompBgMissionWall;
		}
		
		public override void ArrangeData(bool isMine)
		{
			base.ArrangeData(isMine);

			// Set after base.ArrangeData so that the base cannot turn targeting back on.
			isTargetable = false;
		}

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgMissionWall>();
			if (null == ret)
				return bgGo.AddComponent<CompBgMissionWall>();
			return ret;
		}
		/// <summary>
		/// isJumpAllowed always returns false for this wall type.
		/// </summary>
		public override bool isJumpAllowed
		{
			get
			{
				return false;
			}
		}

		public override bool isDummy()
		{
			if(Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
			{
				// Dummy band: x > MAP_WIDTH - 8, x < 8, y > MAP_HEIGHT - 4 or y < 4. For example,
				// x = 7 is a dummy, while x = 8 with y = 4 is not.
				if(this.tileCoord.x > (BgData.MAP_WIDTH - 2 - 6) || this.tileCoord.x < (2 + 6)
					 || this.tileCoord.y > (BgData.MAP_HEIGHT - 2 - 2) || this.tileCoord.y < (2 + 2))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			// In every other game mode the wall is never a dummy.
			return false;
		}
		#endregion
	}
}
