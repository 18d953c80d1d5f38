/*
 * Groups three lists: attacker IDestructible objects, defender IDestructible objects, and
 * background tile objects.
 */
using UnityEngine;
using System.Collections.Generic;

using Player.Common.Interface;

public struct TrackingData
{
    public List<IDestructible> compAttackerObjectList;
	public List<IDestructible> compDefenderObjectList;
    
    public List<CompBgTileObject> compBgTileObjectList;
}
