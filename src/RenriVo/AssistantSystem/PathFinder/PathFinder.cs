/*
 * Unity component that owns an AStarPathFinder and runs path requests on a background thread.
 * FindPath queues a request and wakes the thread through a ManualResetEvent. The thread runs each
 * search under the grid lock, resets node states and queues the result, which Update passes to the
 * callback on the main thread. Grid edits made through SetPathNodes are buffered and applied in
 * LateUpdate under that same lock. The potential field calls share node states and the queue, so
 * goals are seeded with SetPotentialField(goal) before SetPotentialField() runs.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.PathFinder
{
	public class PathFinder : MonoBehaviour
	{
		/// <summary>
		/// True while the wake event is set. FindPath and the worker read and write it only under
		/// _lockForQueue, so they agree on whether a Set is needed.
		/// </summary>
		private bool _sleepFlagState;
		
		private AStarPathFinder _astarPathFinder;
		public float tileSizeX = 0.5f;
		public float tileSizeY = 0.5f;
		public float offsetX = 0.25f;
		public float offsetY = 0.25f;

		public int gridWidth = 88;
		public int gridHeight = 88;

		public bool showGrid = true;
		public bool showPath = true;
		public bool showTileObj = true;

		private ManualResetEvent _sleepFlag = new ManualResetEvent(false);

		private Thread _thread;

		/// <summary>
		/// _lockForQueue guards the request queue and wake flag, _lockForPathNode the grid, and
		/// _lockForInvoke the queue of finished results.
		/// </summary>
		private object _lockForQueue = new object();
		private object _lockForPathNode = new object();
		private object _lockForInvoke = new object();

		public PathFinder()
		{
		}
		private Queue<InvokeItem> invokes = new Queue<InvokeItem>();
		private Queue<PathInfo> _nodes = new Queue<PathInfo>();

		/// <summary>
		/// Incremented per request. The returned token lets a caller match a callback to its
		/// request.
		/// </summary>
		private int _nextToken;
		private bool _finished;

		private class PathInfo
		{
			public int token;
			public Vector3 startPos;
			public Vector3 endPos;
			public int range;
			public FindPathFinished findPathFinished;
			public bool bestFirst;

			public PathInfo(int token, Vector3 startPos, Vector3 endPos, int range, FindPathFinished findPathFinished, bool bestFirst)
			{
				this.token = token;
				this.startPos = startPos;
				this.endPos = endPos;
				this.range = range;
				this.findPathFinished = findPathFinished;
				this.bestFirst = bestFirst;
			}
		}

		private struct InvokeItem
		{
			public int token;
			public List<Vector3> path;
			public FindPathFinished findPathFinished;

			public InvokeItem(int token, List<Vector3> path, FindPathFinished findPathFinished)
			{
				this.token = token;
				this.path = path;
				this.findPathFinished = findPathFinished;
			}
		}
		
		/// <summary>
		/// The grid is sized from the inspector values at Awake. The worker is a background thread,
		/// so it does not keep the process alive.
		/// </summary>
		private void Awake()
		{
			_astarPathFinder = new AStarPathFinder(gridWidth, gridHeight, tileSizeX, tileSizeY, offsetX, offsetY);

			_thread = new Thread(new ThreadStart(ThreadFunc));
			_thread.IsBackground = true;
			_thread.Start();
		}

		/// <summary>
		/// _finished is set before the event, so the woken worker sees it and leaves its loop.
		/// </summary>
		private void OnDestroy()
		{
			_finished = true;
			
			_sleepFlag.Set();
		}

		/// <summary>
		/// Callbacks run here on the main thread, in request order, while _lockForInvoke is held.
		/// </summary>
		private void Update()
		{
			lock(_lockForInvoke)
			{
				while(invokes.Count > 0)
				{
					InvokeItem item = invokes.Dequeue();
					item.findPathFinished(item.token, item.path);
				}
			}
		}

		private struct PathNodeChange
		{
			public AStarPathFinder.Point2 node;
			public bool walkable;
			public int panalty;
		}

		private List<PathNodeChange> _pathNodeChanges = new List<PathNodeChange>();

		/// <summary>
		/// Buffered changes are applied once per frame under the grid lock, so they never land
		/// mid-search. A later entry for the same cell overwrites an earlier one.
		/// </summary>
		private void LateUpdate()
		{
			if(_pathNodeChanges.Count > 0)
			{
				lock(_lockForPathNode)
				{
					foreach(var change in _pathNodeChanges)
					{
						_astarPathFinder.SetPathNode(change.node.x, change.node.y, change.walkable, change.panalty);
					}
				}
				
				_pathNodeChanges.Clear();
			}
		}

		private void OnDrawGizmos()
		{
			if(AStarPathFinder.points.Count > 0)
			{
				Gizmos.color = Color.green;
				for(int i = 0; i < AStarPathFinder.points.Count; ++i)
				{
					Gizmos.DrawCube(new Vector3(AStarPathFinder.points[i].x / 2, 0, -AStarPathFinder.points[i].y / 2), Vector3.one * 0.5f);
				}
			}

			for(int i = 0; i < gridWidth; ++i)
			{
				for(int j = 0; j < gridHeight; ++j)
				{
					if(showTileObj)
					{
						if(!GetWalkable(i, j))
						{
							Gizmos.color = Color.red;
							Gizmos.DrawCube(new Vector3(i * tileSizeX + offsetX, 0, -j * tileSizeY - offsetY), new Vector3(0.2f, 0.2f, 0.2f));
						}
						
						if(GetPenalty(i, j) != PathNode.DEFAULT_PENALTY)
						{
							Gizmos.color = Color.white;
							Gizmos.DrawCube(new Vector3(i * tileSizeX + offsetX, 0, -j * tileSizeY - offsetY), new Vector3(0.2f, 0.2f, 0.2f));
						}
					}
					
					if(showGrid)
					{
						Gizmos.color = new Color(0.3f, 0.3f, 0.3f);
						Gizmos.DrawLine(new Vector3(i * tileSizeX + offsetX, 0, -j * tileSizeY - offsetY), new Vector3((i + 1) * tileSizeX + offsetX, 0, -j * tileSizeY - offsetY));
						Gizmos.DrawLine(new Vector3((i + 1) * tileSizeX + offsetX, 0, -j * tileSizeY - offsetY), new Vector3((i + 1) * tileSizeX + offsetX, 0, (-j - 1) * tileSizeY - offsetY));
						Gizmos.DrawLine(new Vector3((i + 1) * tileSizeX + offsetX, 0, (-j - 1) * tileSizeY - offsetY), new Vector3(i * tileSizeX + offsetX, 0, (-j - 1) * tileSizeY - offsetY));
						Gizmos.DrawLine(new Vector3(i * tileSizeX + offsetX, 0, (-j - 1) * tileSizeY - offsetY), new Vector3(i * tileSizeX + offsetX, 0, -j * tileSizeY - offsetY));
					}
				}
			}
		}

		public bool GetWalkable(int x, int y)
		{
			return _astarPathFinder.GetWalkable(x, y);
		}

		/// <summary>
		/// Only buffers the change; it reaches the grid in the next LateUpdate.
		/// </summary>
		public void SetPathNodes(List<AStarPathFinder.Point2> nodes, bool walkable, int panalty)
		{
			for(int i = 0; i < nodes.Count; ++i)
			{
				PathNodeChange newChange;
				newChange.node = nodes[i];
				newChange.walkable = walkable;
				newChange.panalty = panalty;
				_pathNodeChanges.Add(newChange);
			}
		}

		/// <summary>
		/// Writes straight to the grid rather than through the buffer, keeping walkability and
		/// raising the penalty by one. Out-of-range cells are ignored.
		/// </summary>
		public void AddPanelty(int x, int y)
		{
			if(x < 0 || x >= gridWidth || y < 0 || y >= gridHeight)
				return;

			PathNode changeNode = _astarPathFinder.GetNode(x, y);
			
			_astarPathFinder.SetPathNode(x, y, changeNode.walkable, changeNode.penalty + 1);
		}
		
		/// <summary>
		/// Same as AddPanelty, but lowers the penalty by one.
		/// </summary>
		public void RemovePanelty(int x, int y)
		{
			if(x < 0 || x >= gridWidth || y < 0 || y >= gridHeight)
				return;

			PathNode changeNode = _astarPathFinder.GetNode(x, y);
			
			_astarPathFinder.SetPathNode(x, y, changeNode.walkable, changeNode.penalty - 1);

		}

		public int GetPenalty(int x, int y)
		{
			return _astarPathFinder.GetPenalty(x, y);
		}

		public void ClearPath()
		{
			lock(_lockForPathNode)
			{
				for(int y = 0; y < gridHeight; ++y)
				{
					for(int x = 0; x < gridWidth; ++x)
					{
						_astarPathFinder.SetPathNode(x, y, true, PathNode.DEFAULT_PENALTY);
					}
				}
			}
		}

		public delegate void FindPathFinished(int token, List<Vector3> path);

		/// <summary>
		/// Returns the token at once, and the callback fires later from Update. Because of the flag
		/// check, only the first request after the worker goes idle calls Set.
		/// </summary>
		public int FindPath(Vector3 startPos, Vector3 endPos, int range, FindPathFinished findPathFinished, bool bestFirst)
		{
			PathInfo pathInfo = new PathInfo(_nextToken++, startPos, endPos, range, findPathFinished, bestFirst); 

			lock(_lockForQueue)
			{
				_nodes.Enqueue(pathInfo);
				
				if(!_sleepFlagState)
				{
					_sleepFlag.Set();
					_sleepFlagState = true;
				}
			}
			
			return pathInfo.token;
		}

		/// <summary>
		/// Negates z on both points before the grid test, matching the gizmo layout that draws row
		/// j at -(j * tileSizeY + offsetY). checkWall is passed as checkPenalty, so true also
		/// treats a non-default penalty as an obstacle.
		/// </summary>
		public bool HasObstacleOnPath(Vector3 startPos, Vector3 endPos, bool checkWall)
		{
			startPos.z = -startPos.z;
			endPos.z = -endPos.z;
			return _astarPathFinder.CheckCollision(startPos, endPos, checkWall);
		}

		/// <summary>
		/// Returns null for coordinates outside the grid instead of throwing.
		/// </summary>
		public PathNode GetNode(int x, int y)
		{
			if(x < 0 || x >= gridWidth || y < 0 || y >= gridHeight)
				return null;
			
			return _astarPathFinder.GetNode(x, y);
		}

		/// <summary>
		/// Rebuilding discards every walkability and penalty setting.
		/// </summary>
		public void ResizeGrid(int width, int height)
		{
			lock(_lockForPathNode)
			{
				gridWidth = width;
				gridHeight = height;
				
				_astarPathFinder.ResizeGrid(width, height);
			}
		}


		public void ClearPathState()
		{
			lock(_lockForPathNode)
			{
				_astarPathFinder.ClearPathState();
			}
		}

		/// <summary>
		/// Clears node states first, so cells left CLOSE by earlier work can be reached again.
		/// Distances and gradients are then built in one locked step.
		/// </summary>
		public void SetPotentialField()
		{
			lock(_lockForPathNode)
			{
				_astarPathFinder.ClearPathState();
				_astarPathFinder.SetPotentialField();
				_astarPathFinder.SetVectorField();
			}
		}

		public void SetPotentialField(IntVector2 goal)
		{
			_astarPathFinder.SetGoalNode(goal);
		}
		
		/// <summary>
		/// Drains the queue and, once it is empty, resets the event inside the queue lock. A
		/// request enqueued at that moment is either dequeued or sees the cleared flag and sets the
		/// event again. Requests without a callback are dropped unsearched. Any exception is
		/// logged, and the application quits.
		/// </summary>
		private void ThreadFunc()
		{
			try
			{
				while(_sleepFlag.WaitOne())
				{
					if(_finished)
						break;
					
					while(true)
					{
						PathInfo pathInfo;
						lock(_lockForQueue)
						{
							if(_nodes.Count == 0)
							{
								_sleepFlag.Reset();
								_sleepFlagState = false;
								break;
							}
							pathInfo = _nodes.Dequeue();
						}

						if(pathInfo.findPathFinished != null)
						{
							List<Vector3> path;
							
							lock(_lockForPathNode)
							{
								path = _astarPathFinder.FindPath(pathInfo.startPos, pathInfo.endPos, pathInfo.range, pathInfo.bestFirst);
								_astarPathFinder.ClearPathState();
							}

							lock(_lockForInvoke)
							{
								invokes.Enqueue(new InvokeItem(pathInfo.token, path, pathInfo.findPathFinished));
							}
						}
					}
				} 
			} 
			catch(Exception e)
			{
				Debug.LogError("Thread Exception - " + e.Message);
				
				Application.Quit();
			}
		}
	}
}
