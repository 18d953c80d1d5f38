/*
 * Chooses a wall tile's sprite from which of its four neighbours are walls, and gives the
 * path-finding penalty, which falls as the wall loses hp. Arrange reads live neighbouring walls
 * from the grid. ArrangeByList and ArrangeByTileCoordinate work from a list of positions instead.
 * All three feed SetArrangeSprite, which writes one sprite id to every cached JSprite. Damage
 * refreshes penalties after hp drops.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Bg;
using Player.Bg.Interface;
using Player.Data;

// Component of the BgWall object.
public class CompBgWall : CompBgBuilding
{
	// Attributes -----------------------------------
	Player.Bg.BgWall _bgWall;
	
	/// <summary>
	/// Multiplies pathPenalty inside GetPenalty; with 0, the penalty falls to the base value of 1.
	/// </summary>
	int _penaltyModifier = 1;	// Used to differentiates between offensive and defensive paths.
		// 0: both ways, 1: defensive roads, 2(cannot have): offensive roads.
	
	JSprite[] _cachedJSprites;

	// Properties -----------------------------------
	public int pathPenalty
	{
		get { return _bgObject.bgProductTable.pathPenalty; }
	}
	
	public int penaltyModifier
	{
		get { return _penaltyModifier; }
		set { _penaltyModifier = value; }
	}
	
	// Methods --------------------------------------
	public override void Init (BgObject bgObject)
	{
		_bgWall = bgObject as Player.Bg.BgWall;
		base.Init (bgObject);
		
		// Passing true caches sprites on inactive children as well, so they switch along with the
		// rest.
		_cachedJSprites = GetComponentsInChildren<JSprite>(true);
	}
	
	public override void Arrange ()
	{
		base.Arrange ();
		
		bool isLeft = false;
		bool isRight = false;
		bool isTop = false;
		bool isBottom = false;
		
		// A neighbour counts only if it lies within 0 to 43 on that axis, exists, is a wall and is
		// alive; dead walls do not connect.
		if(_bgWall.tileCoord.x - 1 >= 0)
		{
			BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgWall.tileCoord.x-1, _bgWall.tileCoord.y);
			
			if(bgTileObject != null)
			{
				if(bgTileObject.bgType == BgType.WALL)
				{
					BgWall bgWall = bgTileObject as BgWall;
					if(bgWall.isAlive == true)
					{
						isLeft = true;
					}
				}
			}
		}
		
		if(_bgWall.tileCoord.x + 1 < 44)
		{
			BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgWall.tileCoord.x+1, _bgWall.tileCoord.y);
			
			if(bgTileObject != null)
			{
				if(bgTileObject.bgType == BgType.WALL)
				{
					BgWall bgWall = bgTileObject as BgWall;
					if(bgWall.isAlive == true)
					{
						isRight = true;
					}
				}
			}
		}
		
		if(_bgWall.tileCoord.y - 1 >= 0)
		{
			BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgWall.tileCoord.x, _bgWall.tileCoord.y-1);
			
			if(bgTileObject != null)
			{
				if(bgTileObject.bgType == BgType.WALL)
				{
					BgWall bgWall = bgTileObject as BgWall;
					if(bgWall.isAlive == true)
					{
						isTop = true;
					}
				}
			}
		}
		
		if(_bgWall.tileCoord.y + 1 < 44)
		{
			BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgWall.tileCoord.x, _bgWall.tileCoord.y+1);
			
			if(bgTileObject != null)
			{
				if(bgTileObject.bgType == BgType.WALL)
				{
					BgWall bgWall = bgTileObject as BgWall;
					if(bgWall.isAlive == true)
					{
						isBottom = true;
					}
				}
			}
		}
		
		SetArrangeSprite(isLeft, isRight, isTop, isBottom);
	}

	/// <summary>
	/// Top and right decide first. Top with right gives ne. Top alone gives sn when bottom is set
	/// and left is not, otherwise n. Right alone gives se when left is set and bottom is not,
	/// otherwise e. Left or bottom on its own gives none.
	/// </summary>
	private void SetArrangeSprite(bool isLeft, bool isRight, bool isTop, bool isBottom)
	{
		if(isTop == true && isRight == true)
		{
			SetSprite("ne");
		}
		else if(isTop == true)
		{
			if(isLeft == false && isBottom == true)
			{
				SetSprite("sn");
			}
			else
			{
				SetSprite("n");
			}
		}
		else if(isRight == true)
		{
			if(isBottom == false && isLeft == true)
			{
				SetSprite("se");
			}
			else
			{
				SetSprite("e");
			}
		}
		else
		{
			SetSprite("none");
		}
	}
	
	private void SetSprite(string spriteId)
	{
		// Null entries are skipped.
		if(_cachedJSprites != null)
		{
			foreach(JSprite jsprite in _cachedJSprites)
			{
				if(jsprite != null)
				{
					jsprite.SetSprite(spriteId);
				}
			}
		}
	}
	
	public void ArrangeByList(List<IntVector2> selectedTilePosList)
	{
		IntVector2 bgGoTilePos = new IntVector2();
		// The tile comes from the game object's world position, with x as the column and -z as the
		// row, truncated to int; position (5.0, 0, -3.0) gives tile (5, 3).
		bgGoTilePos.x = (int)_bgObject.bgGo.transform.position.x;
		bgGoTilePos.y = (int)-_bgObject.bgGo.transform.position.z;
		
		bool isLeft = false;
		bool isRight = false;
		bool isTop = false;
		bool isBottom = false;
		
		if(bgGoTilePos.x - 1 >= 0)
		{
			// Each side is set only when the list holds that exact neighbouring position.
			bool isSelected = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x-1 && data.y == bgGoTilePos.y);	
			if(isSelected == true)
			{
				isLeft = true;
			}
		}
		
		if(bgGoTilePos.x + 1 < 44)
		{
			bool isSelected = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x+1 && data.y == bgGoTilePos.y);	
			if(isSelected == true)
			{
				isRight = true;
			}
		}
		
		if(bgGoTilePos.y - 1 >= 0)
		{
			bool isSelected = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x && data.y == bgGoTilePos.y-1);	
			if(isSelected == true)
			{
				isTop = true;
			}
		}
		
		if(bgGoTilePos.y + 1 < 44)
		{
			bool isSelected = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x && data.y == bgGoTilePos.y+1);	
			if(isSelected == true)
			{
				isBottom = true;
			}
		}
		
		SetArrangeSprite(isLeft, isRight, isTop, isBottom);
	}
	
	public void ArrangeByTileCoordinate(IntVector2 coordinate)
	{
		// Collects which of (x, y-1), (x+1, y) and (x+1, y-1) hold an object of this wall's type,
		// then arranges from the object's own world position rather than from coordinate.
		List<IntVector2> selectedTilePosList = new List<IntVector2>();
		
		IntVector2 leftTopCoordinate = new IntVector2(coordinate.x, coordinate.y - 1);
		IntVector2 rightBottomCoordinate = new IntVector2(coordinate.x + 1, coordinate.y);
		IntVector2 rightTopCoordinate = new IntVector2(coordinate.x + 1, coordinate.y - 1);
		
		List<IntVector2> coordinates = new List<IntVector2>();
		coordinates.Add(leftTopCoordinate);
		coordinates.Add(rightBottomCoordinate);
		coordinates.Add(rightTopCoordinate);
		
		foreach(IntVector2 c in coordinates)
		{
			BgObject bgObject = _bgObject.bgData.GetTile(c.x, c.y);
			if(bgObject != null)
			{
				if(bgObject.bgType == _bgObject.bgType)
				{
					IntVector2 selectedCoordinate = new IntVector2(c.x, c.y);
					selectedTilePosList.Add(selectedCoordinate);
				}
			}
		}
		
		ArrangeByList(selectedTilePosList);
	}
	
	public void ArrangeToInitialTile()
	{
		// With every side false, the none sprite is chosen.
		SetArrangeSprite(false,false,false,false);
	}
	
	// ICompBgAttackable override
	public override void Damage (int damage, Vector3 attackDirection)
	{
		base.Damage (damage, attackDirection);

		// Penalties are refreshed after base.Damage so that GetPenalty sees the reduced hp.
		UpdateAllPenalties();
	}
	
	/// <summary>
	/// Scales pathPenalty by the fraction of hp left, rounds up and adds 1. Example: hp 50 of 100
	/// with pathPenalty 10 and modifier 1 gives 0.5*10 = 5, so 6; full hp gives 11, and modifier 0
	/// gives 1.
	/// </summary>
	public override int GetPenalty()
	{
		// Wall that are dead will be filtered by TileStateData.CheckTileAvailable()
		return 1 + Mathf.CeilToInt((float)_bgWall.hp/(float)_bgWall.bgProductTable.hp * pathPenalty * _penaltyModifier);	
		// 1 is the base penalty added, required when the wall is destroyed.
	}
	
	public override void InitAllStates (bool walkable)
	{
		// Sets the wall's path nodes to the given walkability with a fixed value of 1, not
		// GetPenalty.
		Main.instance.quarterMapSubController.pathFinder.SetPathNodes(_pathNodes, walkable, 1);
	}

	protected override void OnDestroy ()
	{
		_bgWall = null;
		
		_cachedJSprites = null;
		
		base.OnDestroy ();
	}
}
