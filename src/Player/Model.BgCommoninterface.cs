/*
 * Declares the contract for building objects that move as part of a multi-selection: they can be
 * placed from a list of selected tiles, at a single tile coordinate, or back on their initial
 * tile.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;

using Player.Bg;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;

namespace Player
{
	namespace Bg
	{
		namespace Interface
		{
			internal interface IBgMultiSelectable
			{
				bool isActiveMultiSelect { get; set; }
				bool didCheckConnecting { get; set; }
				IntVector2 relativeCoodPosFromStandard { get; set; }
				void ArrangeByList(List<IntVector2> selectedTilePosList);
				void ArrangeByTileCoordinate(IntVector2 coordinate);
				void ArrangeToInitialTile();
			}
		}
	}
}
