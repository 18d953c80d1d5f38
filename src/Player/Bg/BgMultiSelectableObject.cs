/*
 * Groups background tile objects into one straight run so they can be moved, rotated, rolled back
 * and upgraded together. An instance that acts as the group walks the grid from a standard object
 * toward a destination object and collects matching selectable tiles, each storing its offset from
 * the standard. Temporary moves place each member's game object at the destination plus its offset
 * and test it. A full pass then commits the members to the shared BgData grid, or rolls them back
 * to their last placeable cells. Placement checks ignore the controller's own group so members
 * never block each other. Upgrade helpers choose the lowest-level upgradable members, total their
 * cost and check town hall level, builders and resources.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RenriVo.Base;
using RenriVo.Base.Event;


using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.Controller.SubController;
using RenriVo.GUI;
using RenriVo.Manager;
using Player.Bg.Interface;

using Obfuscator = Beebyte.Obfuscator;

namespace Player.Bg
{
	/// <summary>
	/// Each instance wraps one BgObject and can also hold a group list. Group methods loop over the
	/// list, while member methods such as SetTileGridPos or MoveTempTileGridPos act only on the
	/// instance's own bgObject and offset.
	/// </summary>
	public class BgMultiSelectableObject : IBgMultiSelectable
	{
		#region Member variables

		/// <summary>
		/// Never null after construction, because the constructor puts a BgWall in place of a null
		/// argument.
		/// </summary>
		private BgObject _bgObject = null;
		public BgObject bgObject { get { return this._bgObject; } }
		
		/// <summary>
		/// Set only when the wrapped object implements IBgMultiSelectable. The group search and the
		/// connectivity search stop at tiles where this is false.
		/// </summary>
		private bool _isActiveMultiSelect = false;
		public bool isActiveMultiSelect { get { return this._isActiveMultiSelect; } set { this._isActiveMultiSelect = value; } }

		/// <summary>
		/// Visited flag for IsConnectedBlock's depth-first search. It is reset for every entry of
		/// the check list at the start of each search.
		/// </summary>
		private bool _didCheckConnecting = false;
		public bool didCheckConnecting { get { return this._didCheckConnecting; } set { this._didCheckConnecting = value; } }

		/// <summary>
		/// True only when the group holds the standard plus at least one more tile. A failed search
		/// clears the list, so this is then false.
		/// </summary>
		public bool hasMultiSelectedObject { get { return this._bgMultiSelectableObjectList.Count > 1; } }

		/// <summary>
		/// Cell offset of this member from the standard. The standard gets (0,0). Moves add it to
		/// the destination cell, and RotateTileGridPos turns it a quarter turn.
		/// </summary>
		private IntVector2 _relativeCoodPosFromStandard;
		public IntVector2 relativeCoodPosFromStandard { get { return this._relativeCoodPosFromStandard; } set { this._relativeCoodPosFromStandard = value; } }
		
		/// <summary>
		/// Cell that RollbackTileGridPos restores. The constructor seeds it from the tile
		/// coordinate, and SetLastPlaceableCoord refreshes it.
		/// </summary>
		private IntVector2 _lastPlaceableCoordPos;
		public IntVector2 lastPlaceableCoordPos { get { return this._lastPlaceableCoordPos; } set { this._lastPlaceableCoordPos = value; } }
		
		/// <summary>
		/// Standard first, then each tile in the order the walk reached it, ending with the
		/// destination.
		/// </summary>
		private List<BgMultiSelectableObject>	_bgMultiSelectableObjectList = new List<BgMultiSelectableObject>();
		public List<BgMultiSelectableObject> bgMultiSelectableObjectList { get { return this._bgMultiSelectableObjectList; } }
		
		private BgMultiSelectableObject _standardSelectableObject = null;
		public BgMultiSelectableObject standardSelectableObject { get { return this._standardSelectableObject; } }
		
		private BgMultiSelectableObject _destSelectableObject = null;
		public BgMultiSelectableObject destSelectableObject { get { return this._destSelectableObject; } }
		
		/// <summary>
		/// Outcome of the last MoveTempTileGridPosForGroup. QuitSelectMultiMoveMode clears it.
		/// </summary>
		private bool _isPlaceableInTempMoving = false;
		public bool isPlaceableInTempMoving { get { return this._isPlaceableInTempMoving; } set{ this._isPlaceableInTempMoving = value; } }

		/// <summary>
		/// Built by SetUpgradableList after a successful search and read by
		/// GetUpgradableObjectList.
		/// </summary>
		private List<BgObject> _selectedUpgradableList = null;
		public List<BgObject> selectedUpgradableList { get { return this._selectedUpgradableList; } set { this._selectedUpgradableList = value; } }

		/// <summary>
		/// Last corrected destination given to SetTileGridPosForGroup, used to skip repeat calls.
		/// It starts at (0,0), so a first call for cell (0,0) is skipped unless isUpdateAlways is
		/// set.
		/// </summary>
		private IntVector2 _oldDestGridPos = new IntVector2(0, 0);
		/// <summary>
		/// Offset from the clicked cell to the standard's cell, set by SetCorrectVecByClick. Adding
		/// it to a drag target keeps the standard where it was grabbed.
		/// </summary>
		private IntVector2 _correctGridVec;
		public IntVector2 correctGridVec { get { return this._correctGridVec; } }

		#endregion

		#region Public functions

		public BgMultiSelectableObject( BgObject bgObject )
		{
			if( bgObject == null )
			{
				bgObject = new BgWall();
			}

			this._bgObject = bgObject;
			
			if( this._bgObject is IBgMultiSelectable )
			{
				this._isActiveMultiSelect = true;

				if( this._bgObject is BgTileObject )
				{
					BgTileObject tileObject = this._bgObject as BgTileObject;
					// Copied at once so a rollback has a valid target even before the first
					// committed move.
					this._lastPlaceableCoordPos = new IntVector2( tileObject.tileCoord.x, tileObject.tileCoord.y );
				}
			}
		}
		
		public void ArrangeByList( List<IntVector2> selectedTilePosList )
		{
			// override for child class (BgTileObject + IBgMultiSelecable)
		}

		public void ArrangeByTileCoordinate( IntVector2 coordinate )
		{
			// override for child class (BgTileObject + IBgMultiSelecable)
		}

		public void ArrangeToInitialTile()
		{
			// override for child class (BgTileObject + IBgMultiSelecable)
		}

		/// <summary>
		/// Reuses the pair stored by an earlier search. It returns false until both have been
		/// stored.
		/// </summary>
		public bool FindConnectedSelectableObjects()
		{
			if( this._standardSelectableObject != null && this._destSelectableObject != null )
			{
				return this.FindConnectedSelectableObjects( this._standardSelectableObject, this._destSelectableObject );
			}
			return false;
		}

		/// <summary>
		/// Example: standard at (3,5) and destination at (6,5) give direction (1,0). The walk
		/// visits (4,5), (5,5) and (6,5), so the list ends with four members whose offsets are
		/// (0,0), (1,0), (2,0) and (3,0). An empty, inactive or different-type cell on the way
		/// clears the list and returns false.
		/// </summary>
		public bool FindConnectedSelectableObjects( BgMultiSelectableObject standardObject, BgMultiSelectableObject destObject )
		{
			bool result = false;
			
			if( standardObject != null ) // at least standard OBJECT shouldn't be null 
			{
				if( standardObject.isActiveMultiSelect == false || destObject.isActiveMultiSelect == false )
					return false;

				// The list is rebuilt on every call. The stored standard and destination change
				// even when the pair is later rejected as diagonal or identical, which leaves only
				// the standard in the list.
				this._bgMultiSelectableObjectList.Clear();
				
				standardObject.relativeCoodPosFromStandard = new IntVector2( 0, 0 );
				
				this._bgMultiSelectableObjectList.Add( standardObject );

				this._standardSelectableObject = standardObject;
				this._destSelectableObject = destObject;
				
				// connected group finding part
				BgData bgData = Main.instance.currentController.myPlayerData.bgData;
				
				BgTileObject startTileObject = (this._standardSelectableObject.bgObject as BgTileObject);
				BgTileObject destTileObject = (this._destSelectableObject.bgObject as BgTileObject);
				
				BgTileObject checkingTileObject = startTileObject;
	
				// wrong data
				if( destTileObject.tileCoord.x != startTileObject.tileCoord.x && destTileObject.tileCoord.y != startTileObject.tileCoord.y )
				{
					return false;
				}

				// set direction vector
				IntVector2 directionVec = new IntVector2();

				if( (destTileObject.tileCoord.x - startTileObject.tileCoord.x) > 0 )
				{
					directionVec.x = 1;
					directionVec.y = 0;
				}
				else if( (destTileObject.tileCoord.x - startTileObject.tileCoord.x) < 0 )
				{
					directionVec.x = -1;
					directionVec.y = 0;
				}
				else if( (destTileObject.tileCoord.y - startTileObject.tileCoord.y) > 0 )
				{
					directionVec.x = 0;
					directionVec.y = 1;
				}
				else if( (destTileObject.tileCoord.y - startTileObject.tileCoord.y) < 0 )
				{
					directionVec.x = 0;
					directionVec.y = -1;
				}
				else
				{
					return false;
				}

				result = true;

				BgType groupCheckType = standardObject.bgObject.bgType;

				// The destination test runs before a step, so the destination itself is added on
				// the last step before the loop ends. The walk also stops on the first gap and
				// never goes past the destination.
				while( checkingTileObject != null && checkingTileObject.bgMultiSelectableObject.isActiveMultiSelect == true && checkingTileObject.id != destObject.bgObject.id )
				{
					IntVector2 nextTileCoord = new IntVector2( checkingTileObject.tileCoord.x + directionVec.x, checkingTileObject.tileCoord.y + directionVec.y );
					checkingTileObject = bgData.GetBgTileObject( nextTileCoord );
					
					// Each stepped-on tile must be active and share the standard's bgType. Any
					// other tile ends the run.
					if( checkingTileObject != null && checkingTileObject.bgMultiSelectableObject.isActiveMultiSelect == true && checkingTileObject.bgType == groupCheckType )
					{
						// Offsets are measured from the standard, not from the tile stepped from.
						checkingTileObject.bgMultiSelectableObject.SetRelativeGridPos( standardObject );
						
						this._bgMultiSelectableObjectList.Add( checkingTileObject.bgMultiSelectableObject );
					}
					else
					{
						result = false;
						break;
					}
				}

				if( result == false )
				{
					this._bgMultiSelectableObjectList.Clear();
					return false;
				}

				// Reached only on success, so the upgrade list always matches a complete group.
				this.SetUpgradableList();
			}

			return result;
		}

		/// <summary>
		/// Depth-first search from destObject over the tiles in wholeCheckList, moving only through
		/// active tiles. It returns true as soon as any neighbour of a visited tile lies within one
		/// cell of originObject and is active. Every entry of the list is cast to BgTileObject, so
		/// each must be a tile object.
		/// </summary>
		public bool IsConnectedBlock( BgTileObject originObject, BgTileObject destObject, ref List<BgObject> wholeCheckList )
		{
			Stack<BgTileObject> stackBgTileObject = new Stack<BgTileObject>();
			stackBgTileObject.Push( destObject );

			// Clears visited flags left by a previous search. Without this, tiles from an earlier
			// search would never be pushed again.
			for( int i = 0; i < wholeCheckList.Count; i++ )
			{
				BgTileObject candidate = wholeCheckList[i] as BgTileObject;
				candidate.bgMultiSelectableObject.didCheckConnecting = false;
			}
			
			while( stackBgTileObject.Count > 0 )
			{
				BgTileObject popObject = stackBgTileObject.Pop();
				
				popObject.bgMultiSelectableObject.didCheckConnecting = true;
				
				List<BgTileObject> nearTileObjectList = this.GetNearBgTileObjectList( popObject, ref wholeCheckList );

				for( int i = 0; i < nearTileObjectList.Count; i++ )
				{
					BgTileObject nearObject = nearTileObjectList[i];
					
					// Any active tile within one cell of the origin counts, so the origin itself
					// also ends the search if it is in the list.
					if( this.isNearBgTileObject( originObject, nearObject ) == true && nearObject.bgMultiSelectableObject.isActiveMultiSelect == true )
					{
						return true;
					}

					if( nearObject.bgMultiSelectableObject.didCheckConnecting == false &&
					    nearObject.bgMultiSelectableObject.isActiveMultiSelect == true )
					{
						stackBgTileObject.Push( nearObject );
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Scans the whole check list on each call and keeps tiles within one cell, diagonals
		/// included. The tile itself is excluded by comparing ids.
		/// </summary>
		public List<BgTileObject> GetNearBgTileObjectList( BgTileObject selectedObject, ref List<BgObject> wholeCheckList )
		{
			List<BgTileObject> resultList = new List<BgTileObject>();
			
			for( int i = 0; i < wholeCheckList.Count; i++ )
			{
				BgTileObject candidate = wholeCheckList[i] as BgTileObject;
				
				if( this.isNearBgTileObject( selectedObject, candidate ) == true && string.Compare( selectedObject.id, candidate.id ) != 0 )
				{	
					resultList.Add( candidate );
				}
			}
			
			return resultList;
		}
		
		/// <summary>
		/// Chebyshev distance of at most 1 between the tiles' origin cells. Tile size is not
		/// considered, and two tiles on the same cell also count as near.
		/// </summary>
		public bool isNearBgTileObject( BgTileObject selectedObject, BgTileObject targetObject )
		{
			if( Mathf.Abs( selectedObject.tileCoord.x - targetObject.tileCoord.x ) <= 1 )
			{
				if( Mathf.Abs( selectedObject.tileCoord.y - targetObject.tileCoord.y ) <= 1 )
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Moves every renderer of each member, inactive children included, from the "Default"
		/// layer to "Air". Renderers on other layers keep their layer, so QuitSelectMultiMoveMode
		/// can reverse exactly this set.
		/// </summary>
		public void SelectMultiMoveMode()
		{
			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				if( multiSelectableObject != null )
				{
					Renderer[] listOfRenderer = multiSelectableObject.bgObject.bgGo.GetComponentsInChildren<Renderer>( true );
					
					foreach( Renderer renderer in listOfRenderer )
					{
						if( renderer.gameObject.layer == LayerMask.NameToLayer( "Default" ) )
						{
							renderer.gameObject.layer = LayerMask.NameToLayer( "Air" );
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns "Air" renderers to "Default", then rearranges the scene around each member's
		/// cell. It also clears the temporary placeable flag.
		/// </summary>
		public void QuitSelectMultiMoveMode()
		{
			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				Renderer[] listOfRenderer = multiSelectableObject.bgObject.bgGo.GetComponentsInChildren<Renderer>( true );

				foreach( Renderer renderer in listOfRenderer )
				{
					if( renderer.gameObject.layer == LayerMask.NameToLayer( "Air" ) )
					{
						renderer.gameObject.layer = LayerMask.NameToLayer( "Default" );
					}
				}

				BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
				Main.instance.currentController.ArrangeAroundGo( new IntVector2[] {tileObject.tileCoord} );
			}

			this._isPlaceableInTempMoving = false;
		}

		/// <summary>
		/// Example: a member at (6,5) with the standard at (3,5) gets (3,0).
		/// </summary>
		public void SetRelativeGridPos( BgMultiSelectableObject standardObject )
		{
			BgTileObject myTileObject	= this.bgObject as BgTileObject;
			BgTileObject stdTileObject	= standardObject.bgObject as BgTileObject;
			
			this._relativeCoodPosFromStandard.x = myTileObject.tileCoord.x - stdTileObject.tileCoord.x;
			this._relativeCoodPosFromStandard.y = myTileObject.tileCoord.y - stdTileObject.tileCoord.y;
		}

		/// <summary>
		/// Commits the group to the grid when its current game object positions are placeable, and
		/// otherwise rolls it back. In either case the drop effect plays at the group's rectangle
		/// centre when requested, and deployable data is refreshed.
		/// </summary>
		public void SetTileGridPosForGroup( IntVector2 destGridPos, bool useCorrectVec, bool showEffect, bool createActionLog, bool isUpdateAlways = false )
		{
			if( useCorrectVec == true )
			{
				destGridPos.x += this._correctGridVec.x;
				destGridPos.y += this._correctGridVec.y;
			}

			// Repeat calls for the same cell return early, so dragging over one cell does no grid
			// work.
			if( !isUpdateAlways && (this._oldDestGridPos.x == destGridPos.x && this._oldDestGridPos.y == destGridPos.y) )
			{
				return ;
			}

			this._oldDestGridPos.x = destGridPos.x;
			this._oldDestGridPos.y = destGridPos.y;

			// isPlaceable reads transform positions, so the game objects must already be at their
			// target cells, as MoveTempTileGridPos leaves them.
			if( this.isPlaceable() == true )
			{
				// All old footprints are erased before any new one is written. If erasing and
				// writing were mixed, a later member's old-cell erase could wipe an earlier
				// member's new cells.
				foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
				{
					multiSelectableObject.EraseTileGridPos( destGridPos );

					BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
					Main.instance.currentController.ArrangeAroundGo( new IntVector2[] {tileObject.tileCoord} );
				}
				
				foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
				{
					multiSelectableObject.SetTileGridPos( destGridPos, createActionLog );

					BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
					Main.instance.currentController.ArrangeAroundGo( new IntVector2[] {tileObject.tileCoord} );
				}
			}
			else
			{
				this.RollbackTileGridPos( true );
			}

			Rect rc = this.GetMultiSelectRect();
			if( showEffect == true )
			{
				// The rectangle's y is the negated z, so the centre's y is negated back to get
				// world z.
				JEffect.instance.Play( "Bg_DropRing", new Vector3( rc.center.x, 0.0f, -rc.center.y ) + QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.Euler( 0.0f, 0.0f, 0.0f ), new Vector3( 1, 1, 1 ) );
				if( Settings.instance.sound == true )
				{
					AudioController.Play("BgPlace" );
				}
			}

			// Runs after both commit and rollback, so deploy areas always match the grid.
			BgData bgData = Main.instance.currentController.myPlayerData.bgData;
			bgData.RefreshDeployable();
			bgData.UpdateCanDeployArea( true );
		}

		/// <summary>
		/// Call after a committed placement, so later rollbacks return here.
		/// </summary>
		public void SetLastPlaceableCoord()
		{
			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
				
				multiSelectableObject.lastPlaceableCoordPos = tileObject.tileCoord;
			}
		}

		/// <summary>
		/// Example: the standard's transform at x=3, z=-5 is cell (3,5). A click on (4,6) gives
		/// (-1,-1), so a later drag target (10,10) becomes (9,9), keeping the grab offset. The
		/// standard is read from the controller's group, not from this instance.
		/// </summary>
		public void SetCorrectVecByClick( IntVector2 destGridPos )
		{
			BgTileObject standardBgTileObject = (Main.instance.currentController.multiSelectableObjectGroup.standardSelectableObject.bgObject as BgTileObject);
			this._correctGridVec = new IntVector2( Mathf.FloorToInt( standardBgTileObject.bgGo.transform.position.x ) - destGridPos.x, Mathf.FloorToInt( -standardBgTileObject.bgGo.transform.position.z ) - destGridPos.y );
		}

		/// <summary>
		/// Moves every member's game object to the target plus its offset and counts the members
		/// that cannot be placed. The selection floor is coloured accordingly. If all members fit,
		/// the group is committed; otherwise the surrounding visuals are rebuilt around the
		/// temporary positions.
		/// </summary>
		public bool MoveTempTileGridPosForGroup( IntVector2 destGridPos, bool useCorrectVec, bool showEffect, bool createActionLog, bool isUpdateAlways = false )
		{
			if( useCorrectVec == true )
			{
				destGridPos.x += this._correctGridVec.x;				
				destGridPos.y += this._correctGridVec.y;
			}

			// set all objects tempPosition
		
			int errorCount = 0;

			// Failures do not stop the loop, so the whole group keeps following the drag.
			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				if( multiSelectableObject.MoveTempTileGridPos( destGridPos ) == false )
				{
					errorCount++;
				}
			}
			
			bool isPlaceable = errorCount > 0 ? false : true;
			
			if( Main.instance.currentController.selectArrowController != null )
			{
				Main.instance.currentController.selectArrowController.SetColorFloorSelectedTiles( isPlaceable );
			}
			
			this._isPlaceableInTempMoving = isPlaceable;

			if( this._isPlaceableInTempMoving == true )
			{
				// The correction was already applied above, so passing false avoids adding it
				// twice.
				this.SetTileGridPosForGroup( destGridPos, false, showEffect, createActionLog, isUpdateAlways );
			}
			else
			{
				// not placeable, return to ori-position
				
				Dictionary<BgTileObject, IntVector2> oriTilePosDictionary = new Dictionary<BgTileObject, IntVector2>();
				
				// Only each member's origin cell is emptied before ArrangeAroundGo, then restored.
				// Neighbours are redrawn as if the group had left, while the grid data stays
				// unchanged.
				foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
				{
					BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
					IntVector2 oriTileCoord = tileObject.tileCoord;
					
					oriTilePosDictionary.Add( tileObject, oriTileCoord );
					
					Main.instance.currentController.myPlayerData.bgData.SetTile( oriTileCoord.x, oriTileCoord.y, null );
				}

				IntVector2[] removeTileCoordPosArray = new IntVector2[oriTilePosDictionary.Count];
				int index = 0;
				foreach( KeyValuePair<BgTileObject, IntVector2> pair in oriTilePosDictionary )
				{
					removeTileCoordPosArray[index++] = pair.Value;
				}
				Main.instance.currentController.ArrangeAroundGo( removeTileCoordPosArray );

				foreach( KeyValuePair<BgTileObject, IntVector2> pair in oriTilePosDictionary )
				{
					Main.instance.currentController.myPlayerData.bgData.SetTile( pair.Value.x, pair.Value.y, pair.Key );
				}

				// Cells are taken from the moved transforms (x, and the negated z), so the list
				// holds the temporary positions, not the grid coordinates.
				List<IntVector2> selectedTilePosList = new List<IntVector2>();

				foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
				{
					IntVector2 intVector2 = new IntVector2();
					intVector2.x = Mathf.FloorToInt( multiSelectableObject.bgObject.bgGo.transform.position.x );
					intVector2.y = Mathf.FloorToInt( -multiSelectableObject.bgObject.bgGo.transform.position.z );
					selectedTilePosList.Add( intVector2 );
				}

				foreach( BgMultiSelectableObject bgMultiSelectableObject in this._bgMultiSelectableObjectList )
				{
					if( bgMultiSelectableObject.bgObject is IBgMultiSelectable )
					{
						( bgMultiSelectableObject.bgObject as IBgMultiSelectable ).ArrangeByList( selectedTilePosList );
					}
				}
			}

			return this._isPlaceableInTempMoving;
		}
		
		/// <summary>
		/// Fills a tileSize square starting at the destination plus this member's offset, then
		/// updates the object's coordinate. In BUILD mode with createActionLog set, one move log
		/// request is sent per member. It always returns true.
		/// </summary>
		public bool SetTileGridPos( IntVector2 destGridPos, bool createActionLog )
		{
			BgTileObject tileObject = this.bgObject as BgTileObject;
			
			BgData bgData = Main.instance.currentController.myPlayerData.bgData;
			
			int startTileCoordX = destGridPos.x + this.relativeCoodPosFromStandard.x;
			int startTileCoordY = destGridPos.y + this.relativeCoodPosFromStandard.y;
			
			bgData.SetAreaTile( startTileCoordX, startTileCoordY, tileObject.tileSize, tileObject.tileSize, tileObject );
			
		
			tileObject.SetTileCoordDirect( new IntVector2( startTileCoordX, startTileCoordY ) );
			if( Main.instance.gameMode == Main.GameModeType.BUILD && createActionLog == true )
			{
				NetworkManager.instance.RequestActionLogBuildingMove( tileObject );
			}
			
			return true;
		}

		/// <summary>
		/// Clears the square footprint at the object's current coordinate, not at the destination.
		/// </summary>
		public bool EraseTileGridPos( IntVector2 destGridPos )
		{
			BgTileObject tileObject = this.bgObject as BgTileObject;
			
			BgData bgData = Main.instance.currentController.myPlayerData.bgData;
			
			bgData.SetAreaTile( tileObject.tileCoord.x, tileObject.tileCoord.y, tileObject.tileSize, tileObject.tileSize, null );

			return true;
		}

		/// <summary>
		/// The transform moves whatever the result, with x set to the cell x and z set to the
		/// negated cell y. The return value only reports whether the new cell is placeable.
		/// </summary>
		public bool MoveTempTileGridPos( IntVector2 destGridPos )
		{
			BgTileObject tileObject = this.bgObject as BgTileObject;
			
			tileObject.bgGo.transform.position = new Vector3( destGridPos.x + this.relativeCoodPosFromStandard.x, 0.0f, -(destGridPos.y + this.relativeCoodPosFromStandard.y) );
			
			IntVector2 newTileCoord = new IntVector2( destGridPos.x + this.relativeCoodPosFromStandard.x, destGridPos.y + this.relativeCoodPosFromStandard.y );
			
			if( this.isPlaceable( newTileCoord ) == true )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Does nothing when isGroup is false. All members are restored before any refresh, so each
		/// refresh sees its neighbours already back in place.
		/// </summary>
		public void RollbackTileGridPos( bool isGroup )
		{
			if( isGroup == true )
			{
				foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
				{
					if( multiSelectableObject == null )
						continue;
					
					BgTileObject rollbackObject = multiSelectableObject.bgObject as BgTileObject;
				
					rollbackObject.bgGo.transform.position = new Vector3( multiSelectableObject.lastPlaceableCoordPos.x, 0.0f, -multiSelectableObject.lastPlaceableCoordPos.y );

					rollbackObject.tileCoord = multiSelectableObject.lastPlaceableCoordPos;
					
					Main.instance.currentController.myPlayerData.bgData.SetAreaTile( multiSelectableObject.lastPlaceableCoordPos.x, multiSelectableObject.lastPlaceableCoordPos.y, rollbackObject.tileSize, rollbackObject.tileSize, rollbackObject );
				}
				
				foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
				{
					if( multiSelectableObject == null )
						continue;
					
					BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
					
					tileObject.RefreshTile( tileObject.tileCoord, true, false );
					Main.instance.currentController.ArrangeAroundGo( new IntVector2[] {tileObject.tileCoord} );
				}
			}
		}

		/// <summary>
		/// Rearranges the scene around each member's old cell, turns every offset, then reruns the
		/// temporary move around the standard's current cell. isUpdateAlways is set so the
		/// repeat-cell check cannot skip the commit, and createActionLog is set so a successful
		/// rotation is logged.
		/// </summary>
		public bool RotateTileGridPosForGroup( bool fromUndo )
		{
			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
				Main.instance.currentController.ArrangeAroundGo( new IntVector2[] {tileObject.tileCoord} );
				
				multiSelectableObject.RotateTileGridPos( fromUndo );
			}

			BgTileObject standardBgTileObject = Main.instance.currentController.multiSelectableObjectGroup.standardSelectableObject.bgObject as BgTileObject;
			IntVector2 standardGridCoordPos = new IntVector2( Mathf.FloorToInt( standardBgTileObject.bgGo.transform.position.x ), Mathf.FloorToInt( -standardBgTileObject.bgGo.transform.position.z ) );
			MoveTempTileGridPosForGroup( standardGridCoordPos, false, false, true, true );
			
			return this._isPlaceableInTempMoving;
		}

		/// <summary>
		/// Forward maps (x,y) to (-y,x), and undo maps (x,y) to (y,-x), which are inverse turns.
		/// Example: (2,0) becomes (0,2), and undo turns it back. The standard's (0,0) never
		/// changes, so the group turns around it.
		/// </summary>
		public void RotateTileGridPos( bool fromUndo )
		{
			int x, y;
			
			if( fromUndo == false )
			{
				x = -this.relativeCoodPosFromStandard.y;
				y =  this.relativeCoodPosFromStandard.x;
			}
			else
			{
				x = this.relativeCoodPosFromStandard.y;
				y = -this.relativeCoodPosFromStandard.x;
			}
			
			this.relativeCoodPosFromStandard = new IntVector2( x, y );
		}

		/// <summary>
		/// Each member's cell comes from its transform through ConvertToTileCoord. The first
		/// failure returns false, and an empty list returns true.
		/// </summary>
		public bool isPlaceable()
		{
			foreach( BgMultiSelectableObject selectableObject in this._bgMultiSelectableObjectList )
			{
				BgTileObject myTileObject = selectableObject.bgObject as BgTileObject;
				IntVector2 tileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord( myTileObject.bgGo.transform.position, myTileObject.tileSize, 2 );
				
				if( selectableObject.isPlaceable( tileCoord ) == false )
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Two checks. Every cell of the tileSize square must be a PLACEABLE guide tile, and BgData
		/// must accept the area while treating the controller group's members as absent, so members
		/// moving together do not block each other. The size comes from bgResourceTable here.
		/// </summary>
		public bool isPlaceable( IntVector2 pos )
		{
			int destTileSize = this.bgObject.bgResourceTable.tileSize;
			
			// check itself
			for( int y = 0; y < destTileSize; y++)
			{
				for( int x = 0; x < destTileSize; x++ )
				{
					QuarterMapSubController.GuideTileType type = Main.instance.quarterMapSubController.IsPlaceableTile( (pos.x + x), (pos.y + y) );
					
					// Every cell of the piece's footprint must be a PLACEABLE guide tile.
					if( type != QuarterMapSubController.GuideTileType.PLACEABLE )
						return false;
				}
			}
			
			// check other object

			BgData bgData = Main.instance.currentController.myPlayerData.bgData;

			List<BgTileObject> wholeList = new List<BgTileObject>();

			foreach( BgMultiSelectableObject multiSelectableObject in Main.instance.currentController.multiSelectableObjectGroup.bgMultiSelectableObjectList )
			{
				BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
				wholeList.Add( tileObject );
			}
			
			if( bgData.CheckTileWithList( pos.x, pos.y, destTileSize, destTileSize, BgData.NewTileObject, wholeList ) == false )
			{
				return false;
			}
			
			return true;
		}

		public Rect GetMultiSelectRect()
		{
			// Bounding rectangle in map units, with y taken as the negated z. Members add their
			// tileSize to the far edges. With no members the starting values pass through
			// unchanged.
			float minX = 999999, minY = 999999, maxX = 0, maxY = 0;
			
			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				if( multiSelectableObject != null )
				{
					BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
					
					Rect objectRect = new Rect( tileObject.bgGo.transform.position.x, -tileObject.bgGo.transform.position.z, tileObject.tileSize, tileObject.tileSize );
					
					minX = Mathf.Min( minX, objectRect.xMin );
					minY = Mathf.Min( minY, objectRect.yMin );
					
					maxX = Mathf.Max( maxX, objectRect.xMax );
					maxY = Mathf.Max( maxY, objectRect.yMax );
				}
			}
			
			return new Rect( minX, minY, maxX - minX, maxY - minY );
		}

		/// <summary>
		/// Returns null, not an empty list, when there are no members.
		/// </summary>
		public List<BgObject> GetSelectedBgObjectsList()
		{
			if( this._bgMultiSelectableObjectList.Count < 1 )
				return null;

			List<BgObject> result = new List<BgObject>( this._bgMultiSelectableObjectList.Count );

			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				result.Add( multiSelectableObject.bgObject );
			}

			return result;
		}

		/// <summary>
		/// Keeps members that have a next upgrade table. If their levels differ, only those at the
		/// lowest level are kept. Example: levels 3, 3 and 5 keep the two level-3 members, while
		/// levels 4, 4 and 4 keep all three. The level range covers every member, including those
		/// with no next table.
		/// </summary>
		private void SetUpgradableList()
		{
			this._selectedUpgradableList = new List<BgObject>();

			int minLevel = 999999;
			int maxLevel = 0;

			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				minLevel = Mathf.Min( multiSelectableObject.bgObject.bgProductTable.level, minLevel );
				maxLevel = Mathf.Max( multiSelectableObject.bgObject.bgProductTable.level, maxLevel );
			}

			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				bool isUpgradable = false;
				
				if( multiSelectableObject.bgObject.bgData.GetNextUpgradeBgProductTable( multiSelectableObject.bgObject.bgProductTable ) != null )
				{
					if( minLevel != maxLevel )
					{
						if( multiSelectableObject.bgObject.bgProductTable.level == minLevel )
						{
							isUpgradable = true;
						}
					}
					else
					{
						isUpgradable = true;
					}
				}
				
				if( isUpgradable == true )
				{
					this._selectedUpgradableList.Add( multiSelectableObject.bgObject );
				}
			}
		}

		/// <summary>
		/// Same steps as the not-placeable branch of MoveTempTileGridPosForGroup: neighbours are
		/// redrawn as if the group had left, the grid is restored, and each member is arranged by
		/// the transform-based cell list.
		/// </summary>
		public void ArrangeInitially()
		{
			Dictionary<BgTileObject, IntVector2> oriTilePosDictionary = new Dictionary<BgTileObject, IntVector2>();

			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				BgTileObject tileObject = multiSelectableObject.bgObject as BgTileObject;
				IntVector2 oriTileCoord = tileObject.tileCoord;

				oriTilePosDictionary.Add( tileObject, oriTileCoord );

				Main.instance.currentController.myPlayerData.bgData.SetTile( oriTileCoord.x, oriTileCoord.y, null );
			}

			IntVector2[] removeTileCoordPosArray = new IntVector2[oriTilePosDictionary.Count];
			int index = 0;
			foreach( KeyValuePair<BgTileObject, IntVector2> pair in oriTilePosDictionary )
			{
				removeTileCoordPosArray[index++] = pair.Value;
			}
			Main.instance.currentController.ArrangeAroundGo( removeTileCoordPosArray );

			foreach( KeyValuePair<BgTileObject, IntVector2> pair in oriTilePosDictionary )
			{
				Main.instance.currentController.myPlayerData.bgData.SetTile( pair.Value.x, pair.Value.y, pair.Key );
			}

			List<IntVector2> selectedTilePosList = new List<IntVector2>();

			foreach( BgMultiSelectableObject multiSelectableObject in this._bgMultiSelectableObjectList )
			{
				IntVector2 intVector2 = new IntVector2();
				intVector2.x = Mathf.FloorToInt( multiSelectableObject.bgObject.bgGo.transform.position.x );
				intVector2.y = Mathf.FloorToInt( -multiSelectableObject.bgObject.bgGo.transform.position.z );
				selectedTilePosList.Add( intVector2 );
			}

			foreach( BgMultiSelectableObject bgMultiSelectableObject in this._bgMultiSelectableObjectList )
			{
				if( bgMultiSelectableObject.bgObject is IBgMultiSelectable )
				{
					( bgMultiSelectableObject.bgObject as IBgMultiSelectable ).ArrangeByList( selectedTilePosList );
				}
			}
		}

		/// <summary>
		/// Keeps only the upgradable objects whose next level is the lowest found and totals their
		/// price in the checked cost type. Example: next levels 4, 4 and 6 with gold prices 100,
		/// 150 and 300 give two objects and a cost of 250. costType is set from every processed
		/// object, so it ends as the last one's type. Each entry is cast to IBgUpgradable.
		/// </summary>
		public MultiSelectionResourceInfo GetUpgradableObjectList()
		{
			MultiSelectionResourceInfo result = new MultiSelectionResourceInfo();

			// Next levels above this starting ceiling are never collected.
			int lowestUpgradableBuildingLevel = 30; // max level

			foreach( BgObject bgObject in this._selectedUpgradableList )
			{
				BgProductTable bgUpgradeProductTable = (bgObject as Interface.IBgUpgradable).nextLevelBgProductTable;

				if( bgUpgradeProductTable == null)
					continue;

				NguiController.CostType costType = NguiController.instance.CheckCostTypeByBg( bgUpgradeProductTable );

				result.costType = costType;

				if( bgUpgradeProductTable.level <= lowestUpgradableBuildingLevel )
				{
					if( bgUpgradeProductTable.level < lowestUpgradableBuildingLevel )
					{
						lowestUpgradableBuildingLevel = bgUpgradeProductTable.level;
						// A lower level found later discards the objects and cost gathered so far.
						result.bgObjectList.Clear();
						result.costValue = 0; // reset
					}

					result.bgObjectList.Add( bgObject );

					if( costType == NguiController.CostType.GOLD )
					{
						result.costValue += bgUpgradeProductTable.priceGold;
					}
					else if( costType == NguiController.CostType.NECTAR )
					{
						result.costValue += bgUpgradeProductTable.priceNectar;
					}
					else if( costType == NguiController.CostType.GEM )
					{
						result.costValue += bgUpgradeProductTable.priceGem;
					}
					else if( costType == NguiController.CostType.STAR )
					{
						result.costValue += bgUpgradeProductTable.priceStar;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Uses the first listed object for the town hall and discount checks, so bgObjectList must
		/// not be empty. It checks town hall level, then free builders, then resources against the
		/// discounted total. With isUpgradeOnly false, gems are compared against the
		/// upgrade-and-finish cost instead. SUCCESS is returned when no check fails.
		/// </summary>
		public UpgradeResultInfo IsUpgradeAllowed( MultiSelectionResourceInfo multiSelectionResourceInfo, bool isUpgradeOnly = true )
		{
			BgData bgData = Main.instance.currentController.myPlayerData.bgData;
			
			UpgradeResultInfo upgradeResult = new UpgradeResultInfo();
			upgradeResult.type = UpgradeResultType.SUCCESS;
			
			BgObject bgObject = multiSelectionResourceInfo.bgObjectList[0];
			
			BgProductTable nextBgProductTable = (bgObject as IBgUpgradable).nextLevelBgProductTable;
			
			int townHallLevel = bgData.GetTownHallLevel();
			if( nextBgProductTable.townhallLevel > townHallLevel )
			{
				upgradeResult.townhallLevel = nextBgProductTable.townhallLevel;
				upgradeResult.type = UpgradeResultType.INSUFFICIENT_TOWNHALL_LEVEL;
				
				return upgradeResult;
			}
			
			if( bgData.totalFreeBuilders <= 0 )
			{
				upgradeResult.type = UpgradeResultType.INSUFFICIENT_BUILDERS;
				
				return upgradeResult;
			}
			
			// A discount lookup for the first object's bgType is applied to the whole summed cost.
			EventManager.appliedEventInfo appliedEvent = EventManager.instance.GetAppliedEvent( BaseEvent.EventType.DISCOUNT_BGUPGRADE, false, bgObject.bgType.ToString(), 1 );
			
			// In this path only gold, nectar and star are compared with the cost.
			if( isUpgradeOnly == true )
			{
				if( multiSelectionResourceInfo.costType == NguiController.CostType.GOLD && bgData.totalGold < EventManager.instance.CalcDiscountedValue( multiSelectionResourceInfo.costValue, appliedEvent.rate ) )
				{
					upgradeResult.type = UpgradeResultType.INSUFFICIENT_RESOURCE;
					
					return upgradeResult;
				}
				else if( multiSelectionResourceInfo.costType == NguiController.CostType.NECTAR && bgData.totalNectar < EventManager.instance.CalcDiscountedValue( multiSelectionResourceInfo.costValue, appliedEvent.rate ) )
				{
					upgradeResult.type = UpgradeResultType.INSUFFICIENT_RESOURCE;
					
					return upgradeResult;
				}
				else if( multiSelectionResourceInfo.costType == NguiController.CostType.STAR && Main.instance.guildDataManager.myGuildData.guildStar < EventManager.instance.CalcDiscountedValue( multiSelectionResourceInfo.costValue, appliedEvent.rate ) )
				{
					upgradeResult.type = UpgradeResultType.INSUFFICIENT_RESOURCE;
					
					return upgradeResult;
				}
			}
			else
			{
				// The gem check uses the player data manager's data, not the current controller's
				// bgData read above.
				if( Main.instance.myPlayerDataManager.playerData.basicData.gem < Main.instance.myPlayerDataManager.playerData.bgData.GetUpgradeAndFinishCost( multiSelectionResourceInfo.costType, multiSelectionResourceInfo.bgObjectList ) )
				{
					upgradeResult.type = UpgradeResultType.INSUFFICIENT_RESOURCE;
				}
			}
			
			return upgradeResult;
		}
		
		#endregion
		
		#region Declared classes and constants

		/// <summary>
		/// Output of GetUpgradableObjectList: the chosen objects, their cost type and the summed
		/// price.
		/// </summary>
		public class MultiSelectionResourceInfo{
			public List<BgObject> bgObjectList = new List<BgObject>();
			public NguiController.CostType costType;
			public int costValue;
		}

		[Obfuscator.SkipAttribute]
		public enum MultiSelectSearchType
		{
			CONNECT,
			ONEWAY
		}

		/// <summary>
		/// townhallLevel is filled only when the result is INSUFFICIENT_TOWNHALL_LEVEL.
		/// </summary>
		public struct UpgradeResultInfo
		{
			public int townhallLevel;
			public UpgradeResultType type;
			
		}

		#endregion
	}
}
