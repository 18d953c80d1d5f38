/*
 * Indexes a 44 by 44 tile grid where each cell lists attackers, defending units and defense
 * buildings whose attack range covers it. Units map to a cell from their position (x, -z), clamped
 * onto the grid, while a defense building is added to every cell of a square around its centre.
 * When an attacker enters or leaves a cell, each building covering that cell gets AddTarget or
 * RemoveTarget, so buildings track attackers in range. Init must run before any other method;
 * Clear empties the lists but keeps them.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Common.Interface;
using Player.Component.Interface;
using RenriVo.AssistantSystem.J;
using Player.Bg;

namespace Player.Component.Utilities;

public class TrackingMap {

	/// <summary>
	/// This is the number of cells per side, so valid indices run from 0 to 43.
	/// </summary>
	const int mapSize = 44;

	public TrackingMap() {}

	/// <summary>
	/// The array is indexed [x][y], where y comes from negated world z.
	/// </summary>
	TrackingData[][] _trackingData;

	public void Init()
	{
		_trackingData = new TrackingData[mapSize][];
		for(int i=0;i<mapSize;++i) {
			_trackingData[i] = new TrackingData[mapSize];
			for(int j=0;j<mapSize;++j)
			{
				_trackingData[i][j] = new TrackingData();
				_trackingData[i][j].compDefenderBgTileObjectList = new List<CompBgTileObject>();
				_trackingData[i][j].compAttackerObjectList = new List<IDestructible>();
				_trackingData[i][j].compDefenderObjectList = new List<IDestructible>();
			}
		}
	}

	public void Clear()
	{
		for (int i = 0; i < mapSize; ++i)
		{
			for (int j = 0; j < mapSize; ++j)
			{
				_trackingData[i][j].compDefenderBgTileObjectList.Clear();
				_trackingData[i][j].compAttackerObjectList.Clear();
				_trackingData[i][j].compDefenderObjectList.Clear();
			}
		}
	}

	public void RegisterUnit(IDestructible compUnitObject, bool isAttacker)
	{
		// World z is negated and the cast truncates toward zero, so z -3.7 lands in row 3.
		// Clamping pulls off-grid units onto the nearest edge cell, for example x 50 becomes 43.
		IntVector2 pos = new IntVector2((int)compUnitObject.attackablePosition.x, (int)-(compUnitObject.attackablePosition.z));
		pos.x = Mathf.Clamp(pos.x, 0, mapSize - 1);
		pos.y = Mathf.Clamp(pos.y, 0, mapSize - 1);

		// Movable units receive the clamped cell they were registered in.
		if(compUnitObject is ICompMovable) {
			(compUnitObject as ICompMovable).InitMove(pos);
		}
		if(isAttacker)
		{
			_trackingData[pos.x][pos.y].compAttackerObjectList.Add(compUnitObject);

			// Buildings only learn of attackers that register or move after the building itself
			// was registered, since RegisterDefenseBuilding adds no targets.
			foreach(ITargetable target in _trackingData[pos.x][pos.y].compDefenderBgTileObjectList) {
				target.AddTarget(compUnitObject);
			}
		}
		else 
		{
			_trackingData[pos.x][pos.y].compDefenderObjectList.Add(compUnitObject);
		}
	}

	public void UnRegisterUnit(IDestructible compUnitObject, bool isAttacker)
	{
		// The cell is recomputed from the current position, so removal finds the unit only if that
		// position still maps to the cell it was last added to.
		IntVector2 pos = new IntVector2((int)compUnitObject.attackablePosition.x, (int)-(compUnitObject.attackablePosition.z));
		pos.x = Mathf.Clamp(pos.x, 0, mapSize - 1);
		pos.y = Mathf.Clamp(pos.y, 0, mapSize - 1);
		
		if(isAttacker)
		{
			_trackingData[pos.x][pos.y].compAttackerObjectList.Remove(compUnitObject);

			foreach(ITargetable target in _trackingData[pos.x][pos.y].compDefenderBgTileObjectList) {
				target.RemoveTarget(compUnitObject);
			}
		}
		else 
		{
			_trackingData[pos.x][pos.y].compDefenderObjectList.Remove(compUnitObject);
		}
	}

	public void MoveUnit(IDestructible compUnitObject, bool isAttacker, IntVector2 oldPos, IntVector2 newPos)
	{
		// Both cells are clamped as in RegisterUnit, so a unit moving within one edge cell is
		// removed from and re-added to the same list.
		oldPos.x = Mathf.Clamp(oldPos.x, 0, mapSize - 1);
		oldPos.y = Mathf.Clamp(oldPos.y, 0, mapSize - 1);
		newPos.x = Mathf.Clamp(newPos.x, 0, mapSize - 1);
		newPos.y = Mathf.Clamp(newPos.y, 0, mapSize - 1);

		if(isAttacker)
		{
			// Removal comes before adding, so when old and new cells match, the unit stays listed
			// once and buildings see RemoveTarget then AddTarget.
			_trackingData[oldPos.x][oldPos.y].compAttackerObjectList.Remove(compUnitObject);
			foreach(ITargetable target in _trackingData[oldPos.x][oldPos.y].compDefenderBgTileObjectList) {
				target.RemoveTarget(compUnitObject);
			}

			_trackingData[newPos.x][newPos.y].compAttackerObjectList.Add(compUnitObject);
			foreach(ITargetable target in _trackingData[newPos.x][newPos.y].compDefenderBgTileObjectList) {
				target.AddTarget(compUnitObject);
			}
		}
		else
		{
			_trackingData[oldPos.x][oldPos.y].compDefenderObjectList.Remove(compUnitObject);
			_trackingData[newPos.x][newPos.y].compDefenderObjectList.Add(compUnitObject);
		}
	}

	public void RegisterDefenseBuilding(CompBgTileObject compBgTileObject)
	{
		int range = compBgTileObject.bgTileObject.bgProductTable.attackRange;

		// i and j run from 1 to 2*range-1, covering a square of 2*range-1 cells per side centred
		// on the building. Range 2 gives offsets -1 to +1, a 3 by 3 square; range 1 gives one
		// cell; range 0 gives none.
		for(int i=1;i<range*2;++i)
		{
			for(int j=1;j<range*2;++j)
			{
				// Subtracting 0.5 before truncating maps a centre x of 10.5 to column 10. Rows use
				// negated z, and j steps them from +range-1 down to -(range-1).
				IntVector2 pos = new IntVector2((int)(compBgTileObject.centerPoint.x-0.5f)-range+i, (int)-(compBgTileObject.centerPoint.z-0.5f)+range-j);
				
				// Off-grid cells are skipped rather than clamped, so buildings near an edge cover
				// fewer cells.
				if(pos.x < 0 || pos.x >= mapSize || pos.y < 0 || pos.y >= mapSize)
				{
					continue;
				}
				
				// Registering the same building twice lists it twice in each covered cell.
				_trackingData[pos.x][pos.y].compDefenderBgTileObjectList.Add(compBgTileObject);
			}
		}
	}

	public TrackingData GetTrankingDataOnTile(int x, int y)
	{
		// An off-grid query returns a fresh empty record instead of throwing, so anything added to
		// it never reaches the map.
		if(x < 0 || x >= mapSize || y < 0 || y >= mapSize)
		{
			return new TrackingData() {
				compAttackerObjectList = new List<IDestructible>(),
				compDefenderBgTileObjectList = new List<CompBgTileObject>(),
				compDefenderObjectList = new List<IDestructible>()
			};
		}

		return _trackingData[x][y];
	}
}
