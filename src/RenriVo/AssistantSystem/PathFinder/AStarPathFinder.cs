/*
 * Keeps a grid of PathNode cells, each linked to its eight neighbours at construction, and answers
 * three kinds of query over it. FindPath maps world positions to cells and runs either a
 * penalty-weighted A* or a greedy best-first search that stops inside a square box around the
 * target. It then walks parent links back to the start, drops intermediate cells that a straight
 * Bresenham line can skip, and turns cells back into world positions. A separate Dijkstra pass
 * seeded by SetGoalNode fills each cell's goal with its distance to the nearest seed, and
 * SetVectorField turns those distances into per-cell gradients. Searches leave nodeState marks on
 * the cells, so ClearPathState must run between searches.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.PathFinder
{
	public class AStarPathFinder
	{
		/// <summary>
		/// Neighbour slot indices: the four straight directions fill slots 0 to 3 and the diagonals
		/// 4 to 7, so loops that stop at 4 visit only straight neighbours.
		/// </summary>
		private const int LEFT_BOTTOM = 4;
		private const int RIGHT_BOTTOM = 5;
		private const int LEFT_TOP = 6;
		private const int RIGHT_TOP = 7;
		private const int TOP = 0;
		private const int LEFT = 1;
		private const int BOTTOM = 2;
		private const int RIGHT = 3;
		private const int CACHE_COUNT = 10;


		private PathNode[,] _grid;
		private PriorityQueueForPathNode _priorityQueue = new PriorityQueueForPathNode();

		private int _gridWidth;
		private int _gridHeight;

		private float _multiplyX;
		private float _multiplyZ;
		private float _offsetX;
		private float _offsetY;
		private float _tileSizeX;
		private float _tileSizeY;

		private System.Random rand = new System.Random();

		/// <summary>
		/// Flipped after every fitness search, so successive calls scan neighbours in opposite
		/// orders and break ties differently.
		/// </summary>
		private bool isRightSearch;

		/// <summary>
		/// The first pass must create every node before the second pass links neighbours, because
		/// StoreNeighborNodes reads cells on both sides of the current one from _grid. Tile size is
		/// also kept as its reciprocal for the world-to-cell conversion.
		/// </summary>
		public AStarPathFinder(int gridWidth, int gridHeight, float tileSizeX, float tileSizeY, float offsetX, float offsetY)
		{
			_grid = new PathNode[gridWidth, gridHeight];
			_gridWidth = gridWidth;
			_gridHeight = gridHeight;
			for(int y = 0; y < _gridHeight; ++y)
			{
				for(int x = 0; x < _gridWidth; ++x)
				{
					_grid[x, y] = new PathNode(x, y);
				}
			}
	
			for(int y = 0; y < _gridHeight; ++y)
			{
				for(int x = 0; x < _gridWidth; ++x)
				{
					_grid[x, y].neighbors = StoreNeighborNodes(_grid, x, y);
				}
			}

			_multiplyX = 1f / tileSizeX;
			_multiplyZ = 1f / tileSizeY;
			_offsetX = offsetX;
			_offsetY = offsetY;
			_tileSizeX = tileSizeX;
			_tileSizeY = tileSizeY;
		}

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
		/// Cells visited by the most recent CheckCollision trace. It is static, so every instance
		/// shares it, and each trace clears it first.
		/// </summary>
		public static List<Point2> points = new List<Point2>();
		/// <summary>
		/// Rows with y above limitTopLine are skipped by the potential and vector field passes.
		/// </summary>
		public static int limitTopLine = 35;
		public static int limitBottomLine = 125;


		/// <summary>
		/// Out-of-range coordinates are clamped to the nearest edge cell rather than rejected, here
		/// and in GetPenalty and SetPathNode.
		/// </summary>
		public bool GetWalkable(int x, int y)
		{
			x = Mathf.Clamp(x, 0, _gridWidth - 1);
			y = Mathf.Clamp(y, 0, _gridHeight - 1);
			return _grid[x, y].walkable;
		}

		public int GetPenalty(int x, int y)
		{
			x = Mathf.Clamp(x, 0, _gridWidth - 1);
			y = Mathf.Clamp(y, 0, _gridHeight - 1);
			return _grid[x, y].penalty;
		}

		public void SetPathNode(int x, int y, bool walkable, int penalty)
		{
			x = Mathf.Clamp(x, 0, _gridWidth - 1);
			y = Mathf.Clamp(y, 0, _gridHeight - 1);
			_grid[x, y].walkable = walkable;
			_grid[x, y].penalty = penalty;
		}
		
		/// <summary>
		/// Rounds to the nearest cell index and clamps into the grid. With tile size 0.5 and offset
		/// 0.25, x = 1.0 gives 0.75 * 2 + 0.5 = 2.0, which is cell 2, and x = 0.9 gives 1.8, which
		/// is cell 1. The cast truncates toward zero, and positions below the grid end on cell 0
		/// after clamping.
		/// </summary>
		private Point2 GetClosestPoint2(Vector3 pos)
		{
			return new Point2(Mathf.Clamp((int)((pos.x - _offsetX)    * _multiplyX + 0.5f), 0, _gridWidth  - 1), 
			                  Mathf.Clamp((int)((pos.z - _offsetY) * _multiplyZ + 0.5f), 0, _gridHeight - 1));
		}

		/// <summary>
		/// The first entry of the returned list is replaced by the exact startPos rather than the
		/// start cell's centre, and a null search result becomes a list holding only startPos. Node
		/// states are not reset here, so the caller must run ClearPathState before the next search.
		/// </summary>
		public List<Vector3> FindPath(Vector3 startPos, Vector3 endPos, int range, bool bestFirst)
		{

			Point2 startNodePos = GetClosestPoint2(startPos);

			List<Vector3> path = null;
			if(bestFirst)
				path = FindPathByHeuristic(startNodePos, endPos, range);
			else
				path = FindPathByFitness(startNodePos, endPos, range);


			if(path == null)
			{
				path = new List<Vector3>();
				path.Add(startPos);
			}
			else
				path[0] = startPos;

			return path;
		}


		/// <summary>
		/// A* ordered by fitness = goal + heuristic, where goal sums step weights plus the penalty
		/// of each entered cell. The search stops once a popped cell lies in the goal box, but
		/// first lets rangeCount in-box cells pass. With range 3 the stop can therefore come at the
		/// first, second or third in-box cell.
		/// </summary>
		private List<Vector3> FindPathByFitness(Point2 startNodePos, Vector3 endNodePos, int range)
		{
			// A range of 0 would give a box that no cell can be in, and a negative one would make
			// rand.Next throw, so the range is raised to 1.
			range = Mathf.Max(range, 1);

			int rangeCount = rand.Next(range);

			_priorityQueue.Clear();
			_priorityQueue.SetComparer(PathNode.Compare);


			Point2 endNodePos2 = GetClosestPoint2(endNodePos);

			PathNode startNode = _grid[startNodePos.x, startNodePos.y];
			PathNode endNode = _grid[endNodePos2.x, endNodePos2.y];
			// The start cell is opened even when it is not walkable; only neighbours are tested.
			startNode.goal = 0;
			startNode.heuristic = GetHeuristic(startNode, endNode);
			startNode.fitness = startNode.heuristic;

			_priorityQueue.Push(startNode);
			startNode.nodeState = PathNode.NodeState.OPEN;

			PathNode curNode = null;

			PathNode neighborNode;

			// Tracks the closed cell with the smallest heuristic. It becomes the endpoint when the
			// queue empties without reaching the box.
			PathNode lastNode = startNode;

			// The goal box centre is the world end position in cell indices, compared against cell
			// indices.
			Vector3 rangePos = new Vector3((endNodePos.x - _offsetX) * _multiplyX, 0f, (endNodePos.z - _offsetY) * _multiplyZ);
			VectorRect vectorRange = new VectorRect(rangePos, range);

			while(_priorityQueue.Count > 0)
			{
				curNode = _priorityQueue.Pop();
				// Cells popped inside the box while rangeCount is above zero are still closed and
				// expanded like any other.
				if(vectorRange.Contains(new Vector3(curNode.x, 0, curNode.y)))
				{
					if(rangeCount == 0)
						break;
					else
						rangeCount--;
				}

				curNode.nodeState = PathNode.NodeState.CLOSE;

				if(curNode.heuristic < lastNode.heuristic)
					lastNode = curNode;
				
				// Both branches are the same, except that this one scans neighbour slots upward
				// and the other downward.
				if(isRightSearch)
				{
					for(int i = 0; i < curNode.neighbors.Length; ++i)
					{
						neighborNode = curNode.neighbors[i];
						
						if(neighborNode == null || neighborNode.nodeState == PathNode.NodeState.CLOSE || !neighborNode.walkable)
							continue;

						// With the default penalty 1, a straight step adds 1 + 1 = 2 and a
						// diagonal adds 2 + 1 = 3, so two straight steps (4) cost more than one
						// diagonal.
						int newGoal = curNode.goal + GetNeighborWeight(curNode, neighborNode) + neighborNode.penalty;
						
						if(neighborNode.nodeState == PathNode.NodeState.NONE)
						{
							neighborNode.parentNode = curNode;
							neighborNode.heuristic = GetHeuristic(neighborNode, endNode);
							
							// Within range - 1 of the box centre, a new cell inherits its parent's
							// heuristic instead of its own, so near the target the ordering stops
							// pulling toward the exact end cell. With range 1 the bound is 0 and
							// this never applies.
							if(Mathf.Abs(vectorRange.pos.x - neighborNode.x) < vectorRange.range - 1 && Mathf.Abs(vectorRange.pos.z - neighborNode.y) < vectorRange.range - 1)
							{
								neighborNode.heuristic = curNode.heuristic;
							}
							
							neighborNode.goal = newGoal;
							neighborNode.fitness = newGoal + neighborNode.heuristic;

							neighborNode.nodeState = PathNode.NodeState.OPEN;
							
							_priorityQueue.Push(neighborNode);
						}
						else if(neighborNode.goal > newGoal)
						{
							// A cheaper route to an already open cell re-parents it and asks the
							// queue to reorder it.
							neighborNode.parentNode = curNode;
							neighborNode.goal = newGoal;
							neighborNode.fitness = newGoal + neighborNode.heuristic;

							_priorityQueue.Update(neighborNode);
						}
					}
				}
				else
				{
					for(int i = curNode.neighbors.Length - 1; i >= 0; --i)
					{
						neighborNode = curNode.neighbors[i];
						
						if(neighborNode == null || neighborNode.nodeState == PathNode.NodeState.CLOSE || !neighborNode.walkable)
							continue;

						int newGoal = curNode.goal + GetNeighborWeight(curNode, neighborNode) + neighborNode.penalty;
						
						if(neighborNode.nodeState == PathNode.NodeState.NONE)
						{
							neighborNode.parentNode = curNode;
							neighborNode.heuristic = GetHeuristic(neighborNode, endNode);
							
							if(Mathf.Abs(vectorRange.pos.x - neighborNode.x) < vectorRange.range - 1 && Mathf.Abs(vectorRange.pos.z - neighborNode.y) < vectorRange.range - 1)
							{
								neighborNode.heuristic = curNode.heuristic;
							}
							
							neighborNode.goal = newGoal;
							neighborNode.fitness = newGoal + neighborNode.heuristic;

							neighborNode.nodeState = PathNode.NodeState.OPEN;
							
							_priorityQueue.Push(neighborNode);
						}
						else if(neighborNode.goal > newGoal)
						{
							neighborNode.parentNode = curNode;
							neighborNode.goal = newGoal;
							neighborNode.fitness = newGoal + neighborNode.heuristic;
							
							_priorityQueue.Update(neighborNode);
						}
					}
				}
			}
			isRightSearch = !isRightSearch;
			// If the loop ended because the queue emptied, curNode is the last cell popped outside
			// the box, and the path goes instead to the cell that got closest by heuristic.
			if(!vectorRange.Contains(new Vector3(curNode.x, 0, curNode.y)))
			{
				if(lastNode == null)
					return null;
				else
					curNode = lastNode;
			}


			//경로 생성
			LinkedList<PathNode> path = new LinkedList<PathNode>();

			// Parent links lead back to the start, because the start is closed on its first pop
			// and is never re-parented. The start itself is added after the loop.
			while(curNode != startNode)
			{
				path.AddFirst(curNode);
				curNode = curNode.parentNode;
			}
			path.AddFirst(curNode);
			
			path = ArrangePath(path, true);

			//길찾기 결과


			List<Vector3> retPath = new List<Vector3>();
			
			LinkedListNode<PathNode> it = path.First;

			for(int i = 0; i < path.Count; ++i)
			{
				// Inverse of GetClosestPoint2: x * tileSize + offset rounds back to exactly cell
				// x.
				retPath.Add(new Vector3(it.Value.x * _tileSizeX + _offsetX, 0, it.Value.y * _tileSizeY + _offsetY));
				it = it.Next;
			}

			return retPath;
		}

		/// <summary>
		/// Greedy best-first search. The queue orders only by heuristic, cell penalties are
		/// ignored, and the search stops at the first popped cell in the goal box. goal is still
		/// kept so that a shorter route can re-parent an open cell, though its ordering key, the
		/// heuristic, stays the same.
		/// </summary>
		private List<Vector3> FindPathByHeuristic(Point2 startNodePos, Vector3 endNodePos, int range)
		{
			range = Mathf.Max(range, 1);


			Point2 endNodePos2 = GetClosestPoint2(endNodePos);

			_priorityQueue.Clear();
			_priorityQueue.SetComparer(PathNode.CompareForBestFirst);

			PathNode startNode = _grid[startNodePos.x, startNodePos.y];
			PathNode endNode = _grid[endNodePos2.x, endNodePos2.y];
			startNode.goal = 0;
			startNode.heuristic = GetHeuristic(startNode, endNode);
			startNode.fitness = startNode.heuristic;
			
			_priorityQueue.Push(startNode);
			startNode.nodeState = PathNode.NodeState.OPEN;
			
			PathNode curNode = null;
			
			PathNode neighborNode;
			
			PathNode lastNode = startNode;
			
			Vector3 rangePos = new Vector3((endNodePos.x - _offsetX) * _multiplyX, 0f, (endNodePos.z - _offsetY) * _multiplyZ);
			VectorRect vectorRange = new VectorRect(rangePos, range);
			
			while(_priorityQueue.Count > 0)
			{
				curNode = _priorityQueue.Pop();
				if(vectorRange.Contains(new Vector3(curNode.x, 0, curNode.y)))
				{
					break;
				}
				
				curNode.nodeState = PathNode.NodeState.CLOSE;
				
				if(curNode.heuristic < lastNode.heuristic)
					lastNode = curNode;
				

				// All eight neighbour slots are scanned, straight ones first.
				for(int i = 0; i < 8; ++i)
				{
					neighborNode = curNode.neighbors[i];
					
					if(neighborNode == null || neighborNode.nodeState == PathNode.NodeState.CLOSE || !neighborNode.walkable)
						continue;
					
					int newGoal = curNode.goal + GetNeighborWeight(curNode, neighborNode);
					
					if(neighborNode.nodeState == PathNode.NodeState.NONE)
					{
						neighborNode.parentNode = curNode;
						neighborNode.heuristic = GetHeuristic(neighborNode, endNode);
						
						neighborNode.goal = newGoal;
						
						neighborNode.nodeState = PathNode.NodeState.OPEN;
						
						_priorityQueue.Push(neighborNode);
					}
					else if(neighborNode.goal > newGoal)
					{
						neighborNode.parentNode = curNode;
						neighborNode.goal = newGoal;
						
						_priorityQueue.Update(neighborNode);
					}
				}
			}

			
			if(!vectorRange.Contains(new Vector3(curNode.x, 0, curNode.y)))
			{
				if(lastNode == null)
					return null;
				else
					curNode = lastNode;
			}
			
			
			//경로 생성
			LinkedList<PathNode> path = new LinkedList<PathNode>();

			while(curNode != startNode)
			{
				path.AddFirst(curNode);
				curNode = curNode.parentNode;
			}
			path.AddFirst(curNode);

			path = ArrangePath(path, true);

			//길찾기 결과
			
			
			List<Vector3> retPath = new List<Vector3>();
			
			LinkedListNode<PathNode> it = path.First;
			
			for(int i = 0; i < path.Count; ++i)
			{
				retPath.Add(new Vector3(it.Value.x * _tileSizeX + _offsetX, 0, it.Value.y * _tileSizeY + _offsetY));
				it = it.Next;
			}
			
			return retPath;
		}

		/// <summary>
		/// Resets only nodeState. The goal, heuristic and parent fields are overwritten when a NONE
		/// cell is first reached, so they need no reset.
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
		/// Edge cells get null in slots that would fall outside the grid, and every caller skips
		/// null slots. Cells are read from _grid, so _grid must already hold the new array.
		/// </summary>
		private PathNode[] StoreNeighborNodes(PathNode[,] grid, int x, int y)
		{
			PathNode[] neighbors = new PathNode[8];
			
			if(x > 0 && y > 0)
				neighbors[LEFT_BOTTOM] = _grid[x - 1, y - 1];
			else
				neighbors[LEFT_BOTTOM] = null;
			
			if( y > 0)
				neighbors[BOTTOM] = _grid[x, y - 1];
			else
				neighbors[BOTTOM] = null;
			
			if(x < _gridWidth - 1 && y > 0) 
				neighbors[RIGHT_BOTTOM] = _grid[x + 1, y - 1];
			else
				neighbors[RIGHT_BOTTOM] = null;
			
			if(x > 0)
				neighbors[LEFT] = _grid[x - 1, y];
			else
				neighbors[LEFT] = null;
			
			if(x < _gridWidth - 1)
				neighbors[RIGHT] = _grid[x + 1, y];
			else
				neighbors[RIGHT] = null;
			
			if(x > 0 && y < _gridHeight - 1)
				neighbors[LEFT_TOP] = _grid[x - 1, y + 1];
			else
				neighbors[LEFT_TOP] = null;
			
			if(y < _gridHeight - 1)
				neighbors[TOP] = _grid[x, y + 1];
			else
				neighbors[TOP] = null;
			
			if(x < _gridWidth - 1 && y < _gridHeight - 1)
				neighbors[RIGHT_TOP] = _grid[x + 1, y + 1];
			else
				neighbors[RIGHT_TOP] = null;
			
			return neighbors;
		}
		
		/// <summary>
		/// Diagonal steps cost 2 and straight ones 1, which equals the Manhattan distance each step
		/// covers.
		/// </summary>
		private int GetNeighborWeight(PathNode startNode, PathNode endNode)
		{
			if(startNode.x != endNode.x && startNode.y != endNode.y)
				return 2;
			else
				return 1;
		}

		private int GetHeuristic(PathNode curNode, PathNode endNode)
		{
			return Mathf.Abs(curNode.x - endNode.x) + Mathf.Abs(curNode.y - endNode.y);
		}

		/// <summary>
		/// Line-of-sight smoothing. The anchor starts at the first cell. When the line from the
		/// anchor to the current cell is blocked, the previous cell becomes a waypoint and the new
		/// anchor. For A, B, C, D with A to C blocked, B is kept, and if B to D is clear the result
		/// is A, B, D. The last cell is always appended.
		/// </summary>
		private LinkedList<PathNode> ArrangePath(LinkedList<PathNode> pathNode, bool checkPenalty)
		{
			if(pathNode.Count < 3) //Arrangement 안해도됨.
				return pathNode;
			
			LinkedList<PathNode> retPath = new LinkedList<PathNode>();
			
			PathNode arrangement = pathNode.First.Value;
			LinkedListNode<PathNode> curNode = pathNode.First.Next;
			
			retPath.AddLast(arrangement);

			while(true)
			{
				if(!CheckCollision(arrangement, curNode.Value, checkPenalty))
				{
					retPath.AddLast(curNode.Previous.Value);
					arrangement = curNode.Previous.Value;
				}
				
				if(curNode.Next == null)
				{
					retPath.AddLast(curNode.Value);
					break;
				}
				else
					curNode = curNode.Next;
			}


			return retPath;
		}

		/// <summary>
		/// World positions go through the same nearest-cell rounding as the path searches before
		/// tracing.
		/// </summary>
		public bool CheckCollision(Vector3 start, Vector3 end, bool checkPenalty)
		{
			Point2 startPos2 = GetClosestPoint2(start);
			Point2 endPos2 = GetClosestPoint2(end);
			return CheckCollision(new PathNode(startPos2.x, startPos2.y), new PathNode(endPos2.x, endPos2.y), checkPenalty);
		}

		/// <summary>
		/// Bresenham line from the start cell to the end cell. When the line is steeper than 45
		/// degrees, dx and dy are swapped and flag makes y the stepping axis. Each of the dx steps
		/// adds one cell to points and fails on an unwalkable cell or, with checkPenalty, on a
		/// non-default penalty. The start cell is never tested, and equal cells return true at
		/// once.
		/// </summary>
		private bool CheckCollision(PathNode startNode, PathNode endNode, bool checkPenalty)
		{
			
			AStarPathFinder.points.Clear();

			int temp;
			
			int dx = Mathf.Abs(endNode.x - startNode.x);
			int dy = Mathf.Abs(endNode.y - startNode.y);
			int flag = 0;
			if(dy > dx)
			{
				temp = dx;
				dx = dy;
				dy = temp;
				flag = 1;
			}
			
			// Example from (0,0) to (3,1): dx = 3, dy = 1, e starts at -1, e1 = -4 and e2 = 2, so
			// the steps visit (1,0), (2,1) and (3,1).
			int e		 = 2 * dy - dx;
			
			int x = startNode.x;
			int y = startNode.y;
			
			int nr_right = 1;
			int nr_up	 = 1;
			
			if(startNode.x > endNode.x)
			{
				nr_right = -1;
			}
			if(startNode.y > endNode.y)
			{
				nr_up = -1;
			}
			
			int e1       = 2 * (dy - dx);
			int e2       = 2 * dy;
			
			if(flag == 1)
			{
				for(int i = 0; i < dx; ++i )
				{
					if (e >= 0)
					{
						e += e1;
						y += nr_up;
						x += nr_right;
					}
					else
					{
						y += nr_up;
						e += e2;
					}
					
					AStarPathFinder.points.Add(new Point2(x, y));

					if(!_grid[x, y].walkable || (checkPenalty && _grid[x, y].penalty != PathNode.DEFAULT_PENALTY))
					return false;
				}
			}
			else
			{
				for(int i = 0; i < dx; ++i)
				{
					if (e >= 0)
					{
						e += e1;
						y += nr_up;
						x += nr_right;
					}
					else
					{
						x += nr_right;
						e += e2;
					}
					
					AStarPathFinder.points.Add(new Point2(x, y));

					if(!_grid[x, y].walkable || (checkPenalty && _grid[x, y].penalty != PathNode.DEFAULT_PENALTY))
						return false;
				
				}
			}

			return true;
		}
		
		/// <summary>
		/// Unlike the getters above, there is no clamping here: indices outside the grid throw.
		/// </summary>
		public PathNode GetNode(int x, int y)
		{
			return _grid[x, y];
		}

		/// <summary>
		/// Replaces every node, so all walkability and penalty settings revert to the PathNode
		/// defaults.
		/// </summary>
		public void ResizeGrid(int width, int height)
		{
			_grid = new PathNode[width, height];
			_gridWidth = width;
			_gridHeight = height;
			for(int x = 0; x < _gridWidth; ++x)
			{
				for(int y = 0; y < _gridHeight; ++y)
				{
					_grid[x, y] = new PathNode(x, y);
				}
			}
			
			for(int y = 0; y < _gridHeight; ++y)
			{
				for(int x = 0; x < _gridWidth; ++x)
				{
					_grid[x, y].neighbors = StoreNeighborNodes(_grid, x, y);
				}
			}
			
		}

		/// <summary>
		/// Seeds the potential field by giving the cell distance 0 and pushing it on the shared
		/// queue. Several goals can be seeded before SetPotentialField runs, but any FindPath in
		/// between clears the queue and drops them.
		/// </summary>
		public void SetGoalNode(IntVector2 goal)
		{
			PathNode startNode = _grid[goal.x, goal.y];
			
			startNode.goal = 0;
			startNode.heuristic = 0;
			startNode.fitness = startNode.heuristic;
			_priorityQueue.Push(startNode);
			startNode.nodeState = PathNode.NodeState.OPEN;
		}

		/// <summary>
		/// Dijkstra from the seeded cells over straight neighbours only, leaving each reached
		/// cell's goal as its distance to the nearest seed. Horizontal steps weigh 2 and vertical
		/// steps 1, and penalties are ignored. The comparer is switched here, after the seeds were
		/// pushed.
		/// </summary>
		public void SetPotentialField()
		{
			_priorityQueue.SetComparer(PathNode.CompareForPotentialField);

			PathNode curNode = null;

			while(_priorityQueue.Count > 0)
			{
				curNode = _priorityQueue.Pop();

				curNode.nodeState = PathNode.NodeState.CLOSE;
				for(int i = 0; i < 4; ++i) // 상하좌우로만 진행
				{
					PathNode nextNode = curNode.neighbors[i];

					if(nextNode == null || nextNode.nodeState == PathNode.NodeState.CLOSE || !nextNode.walkable || nextNode.y > limitTopLine)//walkable해도 맵을 넘어가면 길찾기 X
						continue;

					int newGoal = curNode.goal + GetNeighborPotentialFieldWeight(curNode, nextNode);

					if(nextNode.nodeState == PathNode.NodeState.NONE)
					{
						nextNode.parentNode = curNode;
						nextNode.heuristic = 0;

						nextNode.goal = newGoal;
						
						nextNode.nodeState = PathNode.NodeState.OPEN;
						
						_priorityQueue.Push(nextNode);
					}
					else if(nextNode.goal > newGoal)
					{
						nextNode.parentNode = curNode;
						nextNode.goal = newGoal;
						
						_priorityQueue.Update(nextNode);
					}
				}
			}
		}

		/// <summary>
		/// For each walkable cell at or below limitTopLine, potentialX = left goal - right goal and
		/// potentialY = goal at y+1 - goal at y-1. If left is 6 and right is 2, potentialX is 4, so
		/// a positive value means the right side is nearer a goal. A positive potentialY means the
		/// y-1 side is nearer.
		/// </summary>
		public void SetVectorField() //포텐셜 필드가 만들어져있어야함.
		{
			for(int x = 0; x < _gridWidth; ++x)
			{
				for(int y = 0; y <  _gridHeight; ++y)
				{
					if(!_grid[x, y].walkable || y > limitTopLine)
						continue;

					_grid[x, y].potentialX = GetUsableNeighborNode(x, y, LEFT).goal - GetUsableNeighborNode(x, y, RIGHT).goal;
					_grid[x, y].potentialY = GetUsableNeighborNode(x, y, TOP).goal - GetUsableNeighborNode(x, y, BOTTOM).goal;
				}
			}
		}

		/// <summary>
		/// Falls back to the cell itself when the neighbour is missing or unwalkable, or when y is
		/// at least limitTopLine. On row limitTopLine both components therefore come out 0.
		/// </summary>
		private PathNode GetUsableNeighborNode(int x, int y, int neighborNum)
		{
			if(_grid[x, y].neighbors[neighborNum] == null || !_grid[x, y].neighbors[neighborNum].walkable || y > limitTopLine - 1)
			{
				return _grid[x, y];
			}

			return _grid[x, y].neighbors[neighborNum];
		}

		/// <summary>
		/// A straight neighbour differs on exactly one axis, so the result is 2 for a horizontal
		/// step and 1 for a vertical one.
		/// </summary>
		private int GetNeighborPotentialFieldWeight(PathNode startNode, PathNode endNode)
		{
			int retWeight = 0;

			if(startNode.x != endNode.x)
				retWeight += 2;
			else if(startNode.y != endNode.y)
				retWeight += 1;

			return retWeight;
		}

		/// <summary>
		/// Square box tested on x and z only, with strict bounds: range 1 accepts points less than
		/// one unit from pos on both axes.
		/// </summary>
		public struct VectorRect
		{
			public Vector3 pos;
			public int range;
			
			public VectorRect(Vector3 pos, int range)
			{
				this.pos = pos;
				this.range = range;
			}
			
			public bool Contains(Vector3 point)
			{
				if(Mathf.Abs(pos.x - point.x) < range && Mathf.Abs(pos.z - point.z) < range)
				{
					return true;
				}
				
				return false;
			}
		}
	}
}
