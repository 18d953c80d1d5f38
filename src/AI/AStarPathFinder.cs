/*
 * Finds grid paths across a world laid out on the x/z plane. World positions map to tile indices
 * through the tile size and offset, and a priority-queue search runs over the shared PathNode
 * grid. The resulting tile chain is thinned by straight-line checks and mapped back to tile-centre
 * world positions. FindPath picks one of two searches: the cost-based one adds tile penalties and
 * a random stopping point inside the target area, while the other expands by heuristic alone.
 * Walkability and penalty come from SetPathNode, and node states written by a search stay on the
 * grid until ClearPathState resets them.
 */
using System.Collections.Generic;

namespace AI
{
	public class AStarPathFinder
	{
	    /// <summary>
	    /// Slot indices into each node's neighbors array, ordered bottom row, middle row, top row,
	    /// where BOTTOM is y - 1 and TOP is y + 1; StoreNeighborNodes fills the slots by these
	    /// values.
	    /// </summary>
	    private const int LEFT_BOTTOM  = 0;
		private const int BOTTOM       = 1;
		private const int RIGHT_BOTTOM = 2;
		private const int LEFT         = 3;
		private const int RIGHT        = 4;
		private const int LEFT_TOP     = 5;
		private const int TOP          = 6;
		private const int RIGHT_TOP    = 7;

		public struct Point2
		{
			public int x;
			public int y;

			public Point2(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}
		
		/// <summary>
		/// A square test area on the x/z plane: Contains accepts a point whose x and z each lie
		/// strictly less than range from pos, ignoring y. With pos.x 5 and range 1 only x 5 passes,
		/// while pos.x 5.5 with range 1 passes both 5 and 6.
		/// </summary>
		public struct VectorRect
		{
			public UnityEngine.Vector3 pos;
			public int range;
			
			public VectorRect(UnityEngine.Vector3 pos, int range)
			{
				this.pos = pos;
				this.range = range;
			}
			
			public bool Contains(UnityEngine.Vector3 point)
			{
				if(UnityEngine.Mathf.Abs(pos.x - point.x) < range
					&& UnityEngine.Mathf.Abs(pos.z - point.z) < range)
				{
					return true;
				}
				
				return false;
			}
		}
		
		private const int CACHE_COUNT = 10;
        private PathNode[,] _grid;
        private int _gridWidth;
        private int _gridHeight;
        /// <summary>
        /// The multipliers are the reciprocals of the tile sizes, so a world coordinate becomes a
        /// tile index by subtracting the offset and multiplying; _offsetY is applied to world z.
        /// </summary>
        private float _multiplyX;
        private float _multiplyZ;
        private float _offsetX;
        private float _offsetY;
        private float _tileSizeX;
        private float _tileSizeY;

		/// <summary>
		/// Flipped after each FindPathByFitness call, so its neighbour loop runs forward and
		/// backward on alternate searches.
		/// </summary>
		private bool isRightSearch = false;
		/// <summary>
		/// Two heaps over the same grid nodes: the first orders by PathNode.Compare for the cost
		/// search, the second by PathNode.CompareForBestFirst for the heuristic search, and each is
		/// cleared when its search starts.
		/// </summary>
		private PriorityQueueForPathNode _priorityQueue = new PriorityQueueForPathNode(false);
		private PriorityQueueForPathNode _priorityQueueForBestFirst = new PriorityQueueForPathNode(true);
		
		/// <summary>
		/// Picks how many in-area tiles FindPathByFitness passes over before it stops.
		/// </summary>
		private System.Random rand = new System.Random();
		
		public AStarPathFinder(int gridWidth, int gridHeight, float tileSizeX, float tileSizeY, float offsetX, float offsetY)
		{
			_grid = new PathNode[gridWidth, gridHeight];
			_gridWidth = gridWidth;
			_gridHeight = gridHeight;
			
			// init status grid
			for(int y = 0; y < _gridHeight; ++y)
			{
				for(int x = 0; x < _gridWidth; ++x)
				{
					_grid[x, y] = new PathNode(x, y);
				}
			}
			
			// A second pass is needed because StoreNeighborNodes reads neighbours out of _grid,
			// which must already hold every node.
			for(int y = 0; y < _gridHeight; ++y)
			{
				for(int x = 0; x < _gridWidth; ++x)
				{
					_grid[x, y].neighbors = StoreNeighborNodes(_grid, x, y);
				}
			}
			
			_multiplyX = 1.0f / tileSizeX;
			_multiplyZ = 1.0f / tileSizeY;
			_offsetX = offsetX;
			_offsetY = offsetY;
			
			_tileSizeX = tileSizeX;
			_tileSizeY = tileSizeY;
		}
		
		/// <summary>
		/// GetWalkable, GetPenalty and SetPathNode clamp coordinates to the grid, so out-of-range
		/// input reaches the nearest edge tile: SetPathNode(-3, 2, ...) changes tile (0, 2).
		/// </summary>
		public bool GetWalkable(int x, int y)
		{
			x = UnityEngine.Mathf.Clamp(x, 0, _gridWidth - 1);
			y = UnityEngine.Mathf.Clamp(y, 0, _gridHeight - 1);
			
			return _grid[x, y].walkable;
		}
		
		public int GetPenalty(int x, int y)
		{
            x = UnityEngine.Mathf.Clamp(x, 0, _gridWidth - 1);
            y = UnityEngine.Mathf.Clamp(y, 0, _gridHeight - 1);

            return _grid[x, y].penalty;
		}
		
		public void SetPathNode(int x, int y, bool walkable, int penalty)
		{
			x = UnityEngine.Mathf.Clamp(x, 0, _gridWidth - 1);
			y = UnityEngine.Mathf.Clamp(y, 0, _gridHeight - 1);
			
			_grid[x, y].walkable = walkable;
			_grid[x, y].penalty = penalty;
		}
		
		/// <summary>
		/// Rounds to the nearest tile by adding 0.5 before the int cast, then clamps into the grid.
		/// With tile size 1 and offset 0, x 2.4 gives 2 and x 2.6 gives 3, and any position left of
		/// the grid lands on column 0.
		/// </summary>
		private Point2 GetClosestPoint2(UnityEngine.Vector3 pos)
		{
			return new Point2(
					UnityEngine.Mathf.Clamp((int)((pos.x - _offsetX) * _multiplyX + 0.5f), 0, _gridWidth - 1),
					UnityEngine.Mathf.Clamp((int)((pos.z - _offsetY) * _multiplyZ + 0.5f), 0, _gridHeight - 1));
		}
		
		/// <summary>
		/// The returned list's first entry is startPos itself rather than its tile centre; if the
		/// search yields null, that entry is the whole list. The end position is passed on in world
		/// units because each search builds its target area from it.
		/// </summary>
		public List<UnityEngine.Vector3> FindPath(UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, int range, bool bestFirst)
		{
		    Point2 startNodePos = GetClosestPoint2(startPos);
			
			List<UnityEngine.Vector3> listPath = null;
			
			if(bestFirst)
			{
				listPath = FindPathByHeuristic(startNodePos, endPos, range);
			}
			else
			{
				listPath = FindPathByFitness(startNodePos, endPos, range);
			}
			
			if(listPath == null)
			{
				listPath = new List<UnityEngine.Vector3>();
				listPath.Add(startPos);
			}
			else
			{
				listPath[0] = startPos;
			}
			
			return listPath;
		}
		
		private List<UnityEngine.Vector3> FindPathByFitness(Point2 startNodePos, UnityEngine.Vector3 endNodePos, int range)
		{
			// A range below 1 is raised to 1, so rand.Next always gets a positive bound.
			range = UnityEngine.Mathf.Max(range, 1);
			
			// randRange runs from 0 to range - 1. With range 3 the search stops at the first,
			// second or third popped tile inside the target area, so repeated calls can end at
			// different tiles.
			int randRange = rand.Next(range);
			
			// calculate path
			_priorityQueue.Clear();
			
			Point2 endNodePoint2 = GetClosestPoint2(endNodePos);

		    // Nodes are shared grid objects, so goal, heuristic, fitness, parentNode and nodeState
		    // written here persist after the search.
		    PathNode startNode = _grid[startNodePos.x, startNodePos.y];
			PathNode endNode = _grid[endNodePoint2.x, endNodePoint2.y];
			
			// push first start node to priority queue
			startNode.goal = 0;
			startNode.heuristic = GetHeuristic(startNode, endNode);
			startNode.fitness = startNode.heuristic;
			
			_priorityQueue.Push(startNode);
			startNode.nodeState = PathNode.NodeState.OPEN;
			
			PathNode curNode = null;
		    PathNode neighborNode;
			// Tracks the closed node nearest the end tile by heuristic; it is the fallback target
			// when the area is never reached.
			PathNode findBestNode = startNode;
			// The target area is measured in tile indices. For example, with tile size 0.5 and
			// offset 0.25, endPos (3,0,5) gives centre (5.5, 9.5); with range 2 this accepts tiles
			// x 4..7 and y 8..11.
			UnityEngine.Vector3 pos = endNodePos;
			pos.x = (pos.x - _offsetX) * _multiplyX;
			pos.z = (pos.z - _offsetY) * _multiplyZ;
			
			VectorRect endRect = new VectorRect(pos, range);
			
		    while (_priorityQueue.Count > 0)
		    {
				curNode = _priorityQueue.Pop();
				
				// An in-area node that is passed over is still closed and expanded below, so the
				// search keeps spreading from it.
				if(endRect.Contains(new UnityEngine.Vector3(curNode.x, 0.0f, curNode.y)))
				{
					if(randRange == 0)
					{
						break;
					}
					
					--randRange;
				}			
                    
				curNode.nodeState = PathNode.NodeState.CLOSE;
				
				if(curNode.heuristic < findBestNode.heuristic)
				{
					findBestNode = curNode;
				}

				// The two branches differ only in neighbour order. Reversing it changes the order
				// in which equal-fitness neighbours enter the heap, which can lead to a different
				// one of several equal-cost routes.
				if(isRightSearch)
				{			
				    for (int i = 0; i < curNode.neighbors.Length; i++)
				    {
					    neighborNode = curNode.neighbors[i];
					
					    if (neighborNode == null || neighborNode.nodeState == PathNode.NodeState.CLOSE || !neighborNode.walkable)
					    {
						    continue;
					    }
					
					    // Cost so far: 1 for a straight step, 2 for a diagonal, plus the penalty
					    // of the tile entered.
					    int goal = curNode.goal + GetNeighborWeight(curNode, neighborNode) + neighborNode.penalty;				
						
					    if ((int)(neighborNode.nodeState) == (int)(PathNode.NodeState.NONE))
					    {
						    neighborNode.parentNode = curNode;
						    neighborNode.heuristic = GetHeuristic(neighborNode, endNode);
							
							// Inside the inner square, range - 1 from the area centre, a new node
							// keeps its parent's heuristic instead of its own Manhattan distance.
							// With range 1 the bound is 0 and nothing matches; with range 2 and
							// centre x 5.5, only columns 5 and 6 do.
							if(UnityEngine.Mathf.Abs(endRect.pos.x - neighborNode.x) < endRect.range - 1
								&& UnityEngine.Mathf.Abs(endRect.pos.z - neighborNode.y) < endRect.range - 1)
							{
								neighborNode.heuristic = curNode.heuristic; 
							}								
							
						    neighborNode.goal = goal;
						    neighborNode.fitness = goal + neighborNode.heuristic; // goal + heuristic 
						    neighborNode.nodeState = PathNode.NodeState.OPEN;
							
						    _priorityQueue.Push(neighborNode);
						    continue;
					    }
					
					    // An open node reached more cheaply is re-parented and moved up in the
					    // heap, keeping its heuristic.
					    if (neighborNode.goal > goal)
					    {
						    neighborNode.parentNode = curNode;
						    neighborNode.goal = goal;
						    neighborNode.fitness = goal + neighborNode.heuristic;
						
						    _priorityQueue.Update(neighborNode);
					    }
				    }
				}
				else
				{
					for (int i = curNode.neighbors.Length - 1; i >= 0; i--)
				    {
					    neighborNode = curNode.neighbors[i];
					
					    if (neighborNode == null || neighborNode.nodeState == PathNode.NodeState.CLOSE || !neighborNode.walkable)
					    {
						    continue;
					    }
					
					    int goal = curNode.goal + GetNeighborWeight(curNode, neighborNode) + neighborNode.penalty;				
						
					    if ((int)(neighborNode.nodeState) == (int)(PathNode.NodeState.NONE))
					    {
						    neighborNode.parentNode = curNode;
						    neighborNode.heuristic = GetHeuristic(neighborNode, endNode);
							
							if(UnityEngine.Mathf.Abs(endRect.pos.x - neighborNode.x) < endRect.range - 1
								&& UnityEngine.Mathf.Abs(endRect.pos.z - neighborNode.y) < endRect.range - 1)
							{
								neighborNode.heuristic = curNode.heuristic; 
							}								
							
						    neighborNode.goal = goal;
						    neighborNode.fitness = goal + neighborNode.heuristic; // goal + heuristic 
						    neighborNode.nodeState = PathNode.NodeState.OPEN;
							
						    _priorityQueue.Push(neighborNode);
						    continue;
					    }
					
					    if (neighborNode.goal > goal)
					    {
						    neighborNode.parentNode = curNode;
						    neighborNode.goal = goal;
						    neighborNode.fitness = goal + neighborNode.heuristic;
						
						    _priorityQueue.Update(neighborNode);
					    }
				    }
				}
		    }
			
			isRightSearch = !isRightSearch;
			
			// The loop breaks only on an in-area node, so an out-of-area last node means the heap
			// ran out, and the path then leads to findBestNode instead.
			if(!endRect.Contains(new UnityEngine.Vector3(curNode.x, 0.0f, curNode.y)))
			{
				if(findBestNode == null)
				{
					return null;
				}
				else
				{
					curNode = findBestNode;
				}
			}
			
		    LinkedList<PathNode> pathPositions = new LinkedList<PathNode>();
		
		    // Walks parent links back to startNode, prepending so the list runs from the start
		    // tile to the chosen end tile.
		    while (curNode != startNode)
		    {
			    pathPositions.AddFirst(curNode);
			    curNode = curNode.parentNode;
		    }
		
		    pathPositions.AddFirst(curNode);
		
		    // With checkPenalty true, a shortcut is kept only when every tile on the straight line
		    // is walkable and has DEFAULT_PENALTY.
		    pathPositions = ArrangePath(pathPositions, true);
			
			List<UnityEngine.Vector3> listPos = new List<UnityEngine.Vector3>();			
			LinkedListNode<PathNode> node = pathPositions.First;
			
			// Each tile becomes its world-space centre, index times tile size plus offset, with y
			// fixed at 0. With tile size 0.5 and offset 0.25, tile 6 maps to 3.25.
			for(int i = 0; i < pathPositions.Count; ++i)
			{
				listPos.Add(new UnityEngine.Vector3(node.Value.x * _tileSizeX + _offsetX, 0.0f, node.Value.y * _tileSizeY + _offsetY));
				node = node.Next;
			}
			
			return listPos;
		}
		
		/// <summary>
		/// Follows the same frame as FindPathByFitness, but with a fixed neighbour order, no random
		/// stop, no inner-area heuristic change and goal costs without tile penalties. It stops at
		/// the first popped tile inside the area.
		/// </summary>
		private List<UnityEngine.Vector3> FindPathByHeuristic(Point2 startNodePos, UnityEngine.Vector3 endNodePos, int range)
		{
			range = UnityEngine.Mathf.Max(range, 1);
			
			Point2 endNodePoint2 = GetClosestPoint2(endNodePos);
			
			// calculate path
			_priorityQueueForBestFirst.Clear();

		    PathNode startNode = _grid[startNodePos.x, startNodePos.y];
			PathNode endNode = _grid[endNodePoint2.x, endNodePoint2.y];
			
			// push first start node to priority queue
			startNode.goal = 0;
			startNode.heuristic = GetHeuristic(startNode, endNode);
			startNode.fitness = startNode.heuristic;
			
			_priorityQueueForBestFirst.Push(startNode);
			startNode.nodeState = PathNode.NodeState.OPEN;
			
			PathNode curNode = null;
		    PathNode neighborNode;
			PathNode findBestNode = startNode;
			UnityEngine.Vector3 pos = endNodePos;
			pos.x = (pos.x - _offsetX) * _multiplyX;
			pos.z = (pos.z - _offsetY) * _multiplyZ;
			
			VectorRect endRect = new VectorRect(pos, range);
			
		    while (_priorityQueueForBestFirst.Count > 0)
		    {
				curNode = _priorityQueueForBestFirst.Pop();
				
				if(endRect.Contains(new UnityEngine.Vector3(curNode.x, 0.0f, curNode.y)))
				{
					break;
				}
                    
				curNode.nodeState = PathNode.NodeState.CLOSE;
				
				if(curNode.heuristic < findBestNode.heuristic)
				{
					findBestNode = curNode;
				}
				
			    for (int i = 0; i < 8; i++)
			    {
				    neighborNode = curNode.neighbors[i];
					
				    if (neighborNode == null || neighborNode.nodeState == PathNode.NodeState.CLOSE || !neighborNode.walkable)
				    {
					    continue;
				    }
					
				    int goal = curNode.goal + GetNeighborWeight(curNode, neighborNode);					
					
				    if (neighborNode.nodeState == PathNode.NodeState.NONE)
				    {
					    neighborNode.parentNode = curNode;
					    neighborNode.heuristic = GetHeuristic(neighborNode, endNode);
						
					    // fitness is never set here for new or updated nodes; this heap orders by
					    // PathNode.CompareForBestFirst.
					    neighborNode.goal = goal;
					    neighborNode.nodeState = PathNode.NodeState.OPEN;
						
					    _priorityQueueForBestFirst.Push(neighborNode);
					    continue;
				    }
					
				    if (neighborNode.goal > goal)
				    {
					    neighborNode.parentNode = curNode;
					    neighborNode.goal = goal;
						
					    _priorityQueueForBestFirst.Update(neighborNode);
				    }
			    }
		    }
			
			if(!endRect.Contains(new UnityEngine.Vector3(curNode.x, 0.0f, curNode.y))) 
			{
				if(findBestNode == null)
				{
					return null;
				}
				else
				{
					curNode = findBestNode;
				}
			}
			
		    LinkedList<PathNode> pathPositions = new LinkedList<PathNode>();
		
		    while (curNode != startNode)
		    {
			    pathPositions.AddFirst(curNode);
			    curNode = curNode.parentNode;
		    }
		
		    pathPositions.AddFirst(curNode);
		
		    pathPositions = ArrangePath(pathPositions, true);
		    
			List<UnityEngine.Vector3> listPos = new List<UnityEngine.Vector3>();			
			LinkedListNode<PathNode> node = pathPositions.First;
			
			for(int i = 0; i < pathPositions.Count; ++i)
			{
				listPos.Add(new UnityEngine.Vector3(node.Value.x * _tileSizeX + _offsetX, 0.0f, node.Value.y * _tileSizeY + _offsetY));
				node = node.Next;
			}
			
			return listPos;
		}
		
		/// <summary>
		/// Resets nodeState on every tile to NONE. FindPath does not do this itself, and both
		/// searches skip CLOSE nodes and treat OPEN ones as already queued, so states from one
		/// search carry into the next unless this runs in between.
		/// </summary>
		public void ClearPathState()
		{
			for(int y = 0; y < _gridHeight; ++y)
			{
				for(int x = 0; x < _gridWidth; ++x)
				{
					_grid[x, y].nodeState = PathNode.NodeState.NONE;
				}
			}
		}
		
		/// <summary>
		/// Fills the eight direction slots for tile (x, y) with adjacent nodes, null where the
		/// neighbour would be off the grid; at (0, 0) only RIGHT, TOP and RIGHT_TOP are set. It
		/// reads _grid rather than the grid argument, which is the same array when the constructor
		/// calls it.
		/// </summary>
		private PathNode[] StoreNeighborNodes(PathNode[,] grid, int x, int y)
		{
			PathNode[] tempNodes = new PathNode[8];
			
			if(x > 0 && y > 0)
			{
				tempNodes[LEFT_BOTTOM] = _grid[x - 1, y - 1];
			}
			else
			{
				tempNodes[LEFT_BOTTOM] = null;
			}
				
			if(y > 0)
			{
				tempNodes[BOTTOM] = _grid[x, y - 1];
			}
			else 
			{
				tempNodes[BOTTOM] = null;
			}
			
			if(x < _gridWidth - 1 && y > 0)
			{
				tempNodes[RIGHT_BOTTOM] = _grid[x + 1, y - 1];
			}
			else
			{
				tempNodes[RIGHT_BOTTOM] = null;
			}
			
			if(x > 0)
			{
				tempNodes[LEFT] = _grid[x - 1, y];
			}
			else
			{
				tempNodes[LEFT] = null;
			}
			
			if(x < _gridWidth - 1)
			{
				tempNodes[RIGHT] = _grid[x + 1, y];
			}
			else
			{
				tempNodes[RIGHT] = null;
			}
			
			if(x > 0 && y < _gridHeight - 1)
			{
				tempNodes[LEFT_TOP] = _grid[x - 1, y + 1];
			}
			else
			{
				tempNodes[LEFT_TOP] = null;
			}
			
			if(y < _gridHeight - 1)
			{
				tempNodes[TOP] = _grid[x, y + 1];
			}
			else
			{
				tempNodes[TOP] = null;
			}
			
			if(x < _gridWidth - 1 && y < _gridHeight - 1)
			{
				tempNodes[RIGHT_TOP] = _grid[x + 1, y + 1];
			}
			else
			{
				tempNodes[RIGHT_TOP] = null;
			}
				
			return tempNodes;
		}
		
		/// <summary>
		/// Returns 2 when both coordinates differ, as for a diagonal neighbour, and 1 otherwise;
		/// adjacency itself is not checked.
		/// </summary>
		private int GetNeighborWeight(PathNode startNode, PathNode endNode)
		{
			if(startNode.x != endNode.x && startNode.y != endNode.y)
			{
				return 2;
			}
			
			return 1;
		}
		
		/// <summary>
		/// Manhattan distance in tiles: from (2, 3) to (5, 1) it is 3 + 2 = 5.
		/// </summary>
		private int GetHeuristic(PathNode curNode, PathNode endNode)
		{
			return UnityEngine.Mathf.Abs(curNode.x - endNode.x) + UnityEngine.Mathf.Abs(curNode.y - endNode.y);
		}

		/// <summary>
		/// Thins a path by keeping a node only where the straight line from the last kept node
		/// onward becomes blocked. For A, B, C, D with A to C clear and A to D blocked, C is kept
		/// and the result is A, C, D. The first and last nodes always stay, and paths under three
		/// nodes are returned as given.
		/// </summary>
		private LinkedList<PathNode> ArrangePath(LinkedList<PathNode> pathNode, bool checkPenalty)
		{
			if(pathNode.Count < 3)
			{
				return pathNode;
			}
			
			LinkedList<PathNode> newPathNode = new LinkedList<PathNode>();
			
			PathNode before = pathNode.First.Value;
			LinkedListNode<PathNode> curNode = pathNode.First.Next;
			
			newPathNode.AddLast(before);
			
			while(true)
			{
				if(!CheckCollision(before, curNode.Value, checkPenalty))
				{
					newPathNode.AddLast(curNode.Previous.Value);
					before = curNode.Previous.Value;
				}
				
				if(curNode.Next == null)
				{
					newPathNode.AddLast(curNode.Value);					
					break;
				}
				
				curNode = curNode.Next;
			}
			
			return newPathNode;
		}
		
		/// <summary>
		/// Maps both world points to their nearest tiles and tests the line between them, passing
		/// fresh PathNode objects that carry only the coordinates, so no grid node's search state
		/// is written.
		/// </summary>
		public bool CheckCollision(UnityEngine.Vector3 start, UnityEngine.Vector3 end, bool checkPenalty)
		{
			Point2 startNode = GetClosestPoint2(start);
			Point2 endNode = GetClosestPoint2(end);
			
			return CheckCollision(new PathNode(startNode.x, startNode.y), new PathNode(endNode.x, endNode.y), checkPenalty);
		}
		
		/// <summary>
		/// Returns true when every tile on the line, excluding start and including end, is walkable
		/// and, if checkPenalty is set, has DEFAULT_PENALTY. A start equal to the end returns true.
		/// </summary>
		private bool CheckCollision(PathNode startNode, PathNode endNode, bool checkPenalty)
		{
		    // bresenham algorithm
			int temp;
			int x = UnityEngine.Mathf.Abs(endNode.x - startNode.x);
			int y = UnityEngine.Mathf.Abs(endNode.y - startNode.y);
			
			bool exchange = false;
			
			// compare distance x and y
			if(y > x)
			{
			 	temp = x;
				x = y;
				y = temp;
				
				exchange = true;
			}
			
			// x now holds the longer axis length and y the shorter; p is the decision value that
			// says when to step along the shorter axis too.
			int p = 2 * y - x;
			
			int cx = startNode.x;
			int cy = startNode.y;
			int stepy = 1;
			int stepx = 1;
			
			if(startNode.x > endNode.x)
			{
				stepx = -1;
			}
			if(startNode.y > endNode.y)
			{
				stepy = -1;
			}
			
			// From (0, 0) to (3, 1): x is 3, y is 1, p starts at -1, c0 is -4 and c1 is 2, and the
			// tiles checked are (1, 0), (2, 1) and (3, 1).
			int c0 = 2 * (y - x);
			int c1 = 2 * y;
			
			// When the axes were exchanged, each iteration steps y and steps x only when p >= 0.
			if(exchange)
			{
				for(int i = 0; i < x; ++i)
				{
					if(p >= 0)
					{					
						p += c0;
						cy += stepy;
						cx += stepx;
					}
					else
					{
						cy += stepy;				
						p += c1;			
					}
					
					if(!_grid[cx, cy].walkable || (checkPenalty && _grid[cx, cy].penalty != PathNode.DEFAULT_PENALTY))
					{
						return false;
					}
				}
			}
			else
			{
				for(int i = 0; i < x; ++i)
				{
					if(p >= 0)
					{					
						p += c0;
						cy += stepy;
						cx += stepx;
					}
					else
					{
						cx += stepx;				
						p += c1;			
					}
					
					if(!_grid[cx, cy].walkable || (checkPenalty && _grid[cx, cy].penalty != PathNode.DEFAULT_PENALTY))
					{
						return false;
					}
				}
			}
				
			return true;
		}
	}
}
