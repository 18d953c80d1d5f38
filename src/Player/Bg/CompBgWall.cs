/*
 * Draws a wall tile and supplies its path cost. Arrange checks the four neighbouring map tiles for
 * living walls and SetArrangeSprite turns those flags into one sprite id applied to every cached
 * JSprite. ArrangeByList and ArrangeByTileCoordinate do the same from a supplied set of positions
 * instead of the live map. GetPenalty scales path cost with remaining hp, and damage or a change
 * of penaltyModifier calls UpdateAllPenalties.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Bg
{
	public class CompBgWall : CompBgBuilding
	{
		#region variables
		private BgWall _bgWall;
		#endregion

		#region definition
		/// <summary>
		/// Multiplies pathPenalty in GetPenalty; setting it through the property reapplies all
		/// penalties immediately.
		/// </summary>
		private int _penaltyModifier = 1;
		/// <summary>
		/// Filled in Init, inactive children included, so SetSprite reaches every sprite without
		/// searching again.
		/// </summary>
		private RenriVo.AssistantSystem.J.JSprite[] _cachedJSprites;

		#endregion

		#region public override methods

		public virtual int pathPenalty
		{
			get
			{
				return this._bgObject.bgProductTable.pathPenalty;
			}
		}

		public int penaltyModifier
		{
			get { return this._penaltyModifier; }
			set
			{
				this._penaltyModifier = value;

				UpdateAllPenalties();
			}
		}

		public override void Init(BgObject bgObject)
		{
			this._bgWall = bgObject as BgWall;

			base.Init(bgObject);

			this._cachedJSprites = GetComponentsInChildren<JSprite>(true);
		}

		public override void Arrange()
		{
			base.Arrange();

			// left
			bool isLeft = false;
			// Each neighbour is checked only inside the map bounds, and counts only if it is a
			// wall that is still alive.
			if ((this._bgWall.tileCoord.x - 1) >= 0)
			{
				BgTileObject left = this._bgObject.bgData.GetTile(this._bgWall.tileCoord.x - 1, this._bgWall.tileCoord.y);
				if (left != null)
				{
					if (left.bgType == BgType.WALL)
					{
						if (((BgWall)left).isAlive == true)
						{
							isLeft = true;
						}
					}
				}
			}

			// right
			bool isRight = false;
			if ((this._bgWall.tileCoord.x + 1) < BgData.MAP_WIDTH)
			{
				BgTileObject right = this._bgObject.bgData.GetTile(this._bgWall.tileCoord.x + 1, this._bgWall.tileCoord.y);
				if (right != null)
				{
					if (right.bgType == BgType.WALL)
					{
						if (((BgWall)right).isAlive == true)
						{
							isRight = true;
						}
					}
				}
			}

			// top
			bool isTop = false;
			if ((this._bgWall.tileCoord.y - 1) >= 0)
			{
				BgTileObject top = this._bgObject.bgData.GetTile(this._bgWall.tileCoord.x, this._bgWall.tileCoord.y - 1);
				if (top != null)
				{
					if (top.bgType == BgType.WALL)
					{
						if (((BgWall)top).isAlive == true)
						{
							isTop = true;
						}
					}
				}
			}

			// bottom
			bool isBottom = false;
			if ((this._bgWall.tileCoord.y + 1) < BgData.MAP_HEIGHT)
			{
				BgTileObject bottom = this._bgObject.bgData.GetTile(this._bgWall.tileCoord.x, this._bgWall.tileCoord.y + 1);
				if (bottom != null)
				{
					if (bottom.bgType == BgType.WALL)
					{
						if (((BgWall)bottom).isAlive == true)
						{
							isBottom = true;
						}
					}
				}
			}

			// The decision uses only top and right first; left and bottom only separate the two
			// cases inside each branch.
			SetArrangeSprite(isLeft, isRight, isTop, isBottom);
		}

		/// <summary>
		/// Example: top and bottom with no left gives "sn"; right and left with no bottom gives
		/// "se"; only left and bottom, with no top or right, gives "none".
		/// </summary>
		private void SetArrangeSprite(bool isLeft, bool isRight, bool isTop, bool isBottom)
		{
			if (isTop && isRight) // NE
			{
				SetSprite("ne");
			}
			else if (isTop)
			{
				if (isLeft == false && isBottom == true)
				{
					SetSprite("sn"); // SN
				}
				else
				{
					SetSprite("n"); // N
				}
			}
			else if (isRight)
			{
				if (isBottom == false && isLeft == true)
				{
					SetSprite("se"); // SE
				}
				else
				{
					SetSprite("e"); // E
				}
			}
			else // none
			{
				SetSprite("none"); // None
			}
		}

		private void SetSprite(string spriteId)
		{
			// Null until Init has run; destroyed entries are skipped.
			if (this._cachedJSprites != null)
			{
				foreach (JSprite jSprite in this._cachedJSprites)
				{
					if (jSprite != null)
					{
						jSprite.SetSprite(spriteId);
					}
				}
			}
		}

		//*add for Q View

		public void ArrangeByList(List<IntVector2> selectedTilePosList)
		{
			IntVector2 bgGoTilePos = new IntVector2();

			// The tile comes from world position, x from position.x and y from the negated z, each
			// truncated: position (5, 0, -7) gives tile (5, 7).
			bgGoTilePos.x = (int)this._bgObject.bgGo.transform.position.x;
			bgGoTilePos.y = -(int)this._bgObject.bgGo.transform.position.z;

			// left
			bool isLeft = false;
			// Neighbours come from the given list rather than the map, so positions not yet placed
			// can shape the sprite.
			if ((bgGoTilePos.x - 1) >= 0)
			{
				bool exists = selectedTilePosList.Exists(
					(IntVector2 data) => { return data.x == (bgGoTilePos.x - 1) && data.y == bgGoTilePos.y; }
				);

				if (exists)
				{
					isLeft = true;
				}
			}

			// right
			bool isRight = false;
			if ((bgGoTilePos.x + 1) < BgData.MAP_WIDTH)
			{
				bool exists = selectedTilePosList.Exists(
					(IntVector2 data) => { return data.x == (bgGoTilePos.x + 1) && data.y == bgGoTilePos.y; }
				);

				if (exists)
				{
					isRight = true;
				}
			}

			// top
			bool isTop = false;
			if ((bgGoTilePos.y - 1) >= 0)
			{
				bool exists = selectedTilePosList.Exists(
					(IntVector2 data) => { return data.x == bgGoTilePos.x && data.y == (bgGoTilePos.y - 1); }
				);

				if (exists)
				{
					isTop = true;
				}
			}

			// bottom
			bool isBottom = false;
			if ((bgGoTilePos.y + 1) < BgData.MAP_HEIGHT)
			{
				bool exists = selectedTilePosList.Exists(
					(IntVector2 data) => { return data.x == bgGoTilePos.x && data.y == (bgGoTilePos.y + 1); }
				);

				if (exists)
				{
					isBottom = true;
				}
			}

			SetArrangeSprite(isLeft, isRight, isTop, isBottom);
		}

		public void ArrangeByTileCoordinate(IntVector2 coordinate)
		{
			// select src wall list
			List<IntVector2> selectedTileCoordList = new List<IntVector2>();
			// Collects the tiles above, to the right and above-right of the coordinate: (4, 6)
			// gives (4, 5), (5, 6) and (5, 5).
			IntVector2 tile1 = new IntVector2(coordinate.x, coordinate.y - 1);
			IntVector2 tile2 = new IntVector2(coordinate.x + 1, coordinate.y);
			IntVector2 tile3 = new IntVector2(coordinate.x + 1, coordinate.y - 1);
			List<IntVector2> bgTileList = new List<IntVector2>();
			bgTileList.Add(tile1);
			bgTileList.Add(tile2);
			bgTileList.Add(tile3);

			foreach (IntVector2 tileCoord in bgTileList)
			{
				BgObject bgObject = this._bgObject.bgData.GetTile(tileCoord.x, tileCoord.y);
				if (bgObject != null)
				{
					// Only tiles of the same bgType as this wall go into the list.
					if (bgObject.bgType == this._bgObject.bgType)
					{
						IntVector2 intVector2 = new IntVector2(tileCoord.x, tileCoord.y);
						selectedTileCoordList.Add(intVector2);
					}
				}
			}

			// ArrangeByList measures neighbours from this wall's world position, not from the
			// coordinate passed in.
			ArrangeByList(selectedTileCoordList);
		}

		/// <summary>
		/// With every flag false SetArrangeSprite picks "none".
		/// </summary>
		public void ArrangeToInitialTile()
		{
			SetArrangeSprite(false, false, false, false);
		}

		#endregion

		#region public methods

		public override void Damage(int damage, Vector3 attackDirection)
		{
			base.Damage(damage, attackDirection);

			// Hp has just dropped, so penalties are recomputed for the lower path cost.
			UpdateAllPenalties();
		}

		#endregion

		#region public virtual methods

		public override int GetPenalty()
		{
			if (this._bgWall.isJumpAllowed == false)
			{
				// Cost grows with the hp fraction: 300 of 600 hp with pathPenalty 10 and modifier
				// 1 gives 1 + ceil(0.5 × 10) = 6; full hp gives 11 and zero hp gives 1.
				return 1 + Mathf.CeilToInt((float)this._bgWall.hp / (float)this._bgWall.bgProductTable.hp * this.pathPenalty * this._penaltyModifier);
			}
			else
			{
				// A wall that may be jumped costs the same as open ground.
				return 1;
			}
		}

		public override void InitAllStates(bool walkable)
		{
			// Uses a fixed penalty of 1 here; hp-based costs come from GetPenalty through
			// UpdateAllPenalties.
			Main.instance.quarterMapSubController.pathFinder.SetPathNodes(_pathNodes, walkable, 1);
		}

		#endregion

		#region protected override methods

		protected override void OnDestroy()
		{
			this._bgWall = null;
			this._cachedJSprites = null;

			base.OnDestroy();
		}

		#endregion

	}
}
