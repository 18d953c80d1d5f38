/*
 * Runs path searches on a background worker thread and hands the results back to Unity's main
 * thread. FindPath queues a request under a token and wakes the worker through `_sleepFlag`. The
 * worker empties the queue, runs each search while holding the grid lock, and puts each finished
 * path into `invokes`. Update then calls the callbacks on the main thread. Grid edits from
 * SetPathNodes are buffered and applied in LateUpdate under the same grid lock, so they never land
 * in the middle of a search.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace AI
{
    public class PathFinder : MonoBehaviour
    {
        /// <summary>
        /// The callback receives the token that FindPath returned, so a caller with several
        /// requests in flight can tell which request a path answers.
        /// </summary>
        public delegate void FindPathFinished(int token, List<Vector3> path);

        /// <summary>
        /// One queued request, built in FindPath and read by the worker only after it is dequeued.
        /// </summary>
        private class PathInfo
        {
            public int token;
            public Vector3 startPos;
            public Vector3 endPos;
            public int range;
            public FindPathFinished findPathFinished;
            public bool bestFirst;

            public PathInfo(int token, Vector3 startPos, Vector3 endPos, int range, FindPathFinished findPathFinished,
                bool bestFirst)
            {
                this.token = token;
                this.startPos = startPos;
                this.endPos = endPos;
                this.range = range;
                this.findPathFinished = findPathFinished;
                this.bestFirst = bestFirst;
            }
        }

        public bool showGrid = true;

        public int gridWidth = 88;

        public int gridHeight = 88;

        public float tileSizeX = 0.5f;

        public float tileSizeY = 0.5f;

        public float offsetX = 0.25f;

        public float offsetY = 0.25f;

        /// <summary>
        /// Tracks whether `_sleepFlag` is set; read and written only under `_lockForQueue`, so
        /// FindPath calls Set only when the worker has gone to sleep.
        /// </summary>
        private bool _sleepFlagState;

        /// <summary>
        /// Starts unsignaled, so the worker blocks in WaitOne until the first request or OnDestroy.
        /// </summary>
        private ManualResetEvent _sleepFlag = new ManualResetEvent(false);
        private object _lockForQueue = new object();

        /// <summary>
        /// Guards the grid in `_astarPathFinder`; the worker holds it for a whole search, and
        /// LateUpdate and ClearPath hold it while writing cells.
        /// </summary>
        private object _lockForPathNode = new object();

        private object _lockForInvoke = new object();

        /// <summary>
        /// Finished results, added on the worker thread and drained in Update.
        /// </summary>
        private Queue<InvokeItem> invokes = new Queue<InvokeItem>();

        private Queue<PathInfo> _nodes = new Queue<PathInfo>();

        private AStarPathFinder _astarPathFinder;

        private Thread _thread;

        /// <summary>
        /// Counts up from 0 with each FindPath call to give every request its own token.
        /// </summary>
        private int _nextToken;

        /// <summary>
        /// Set by OnDestroy and checked by the worker each time it wakes.
        /// </summary>
        private bool _finished;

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

        private struct PathNodeChange
        {
            public AStarPathFinder.Point2 node;
            public bool walkable;
            public int panalty;
        }

        /// <summary>
        /// Edits recorded by SetPathNodes and waiting for the next LateUpdate.
        /// </summary>
        private List<PathNodeChange> _pathNodeChanges = new List<PathNodeChange>();

        private void Awake()
        {
            // The grid size and tile layout are read once here, so changing these fields after
            // Awake does not resize the grid.
            _astarPathFinder = new AStarPathFinder(gridWidth, gridHeight, tileSizeX, tileSizeY, offsetX, offsetY);

            // 스레드 생성
            _thread = new Thread(ThreadFunc);
            // A background thread does not keep the process alive at shutdown.
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void OnDestroy()
        {
            // 종료됬다고 스레드에 알림
            _finished = true;

            // 스레드가 다시 시작되서 종료되도록 함.
            _sleepFlag.Set();
        }

        /// <summary>
        /// The callbacks run inside the invoke lock, so a slow callback also holds up the worker's
        /// next enqueue.
        /// </summary>
        private void Update()
        {
            // 완료된 결과 처리
            lock (_lockForInvoke)
            {
                while (invokes.Count > 0)
                {
                    var item = invokes.Dequeue();

                    item.findPathFinished(item.token, item.path);
                }
            }
        }

        /// <summary>
        /// Waits on the grid lock while a search is running, then applies this frame's buffered
        /// edits in order; later edits to the same cell win.
        /// </summary>
        private void LateUpdate()
        {
            if (_pathNodeChanges.Count > 0)
            {
                lock (_lockForPathNode)
                {
                    foreach (var pathNodeChange in _pathNodeChanges)
                    {
                        _astarPathFinder.SetPathNode(pathNodeChange.node.x, pathNodeChange.node.y,
                            pathNodeChange.walkable, pathNodeChange.panalty);
                    }
                }

                _pathNodeChanges.Clear();
            }
        }

        /// <summary>
        /// Cell (x, y) is drawn flat on the XZ plane, with y going toward negative Z. For example,
        /// with 0.5 tiles and 0.25 offsets, cell (2,3) starts at x = 1.25, z = -1.75. A cell with a
        /// non-default penalty draws white over any red.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (showGrid)
            {
                for (int x = 0; x < gridWidth; x++)
                {
                    for (int y = 0; y < gridHeight; y++)
                    {
                        if (!GetWalkable(x, y))
                        {
                            Gizmos.color = Color.red;
                            Gizmos.DrawCube(new Vector3(x * tileSizeX + offsetX, 0.0f, -y * tileSizeY - offsetY),
                                new Vector3(0.2f, 0.2f, 0.2f));
                        }

                        if (GetPenalty(x, y) != PathNode.DEFAULT_PENALTY)
                        {
                            Gizmos.color = Color.white;
                            Gizmos.DrawCube(new Vector3(x * tileSizeX + offsetX, 0.0f, -y * tileSizeY - offsetY),
                                new Vector3(0.2f, 0.2f, 0.2f));
                        }

                        Gizmos.color = new Color(0.3f, 0.3f, 0.3f);
                        Gizmos.DrawLine(new Vector3(x * tileSizeX + offsetX, 0.0f, -y * tileSizeY - offsetY),
                            new Vector3((x + 1) * tileSizeX + offsetX, 0.0f, -y * tileSizeY - offsetY));
                        Gizmos.DrawLine(new Vector3((x + 1) * tileSizeX + offsetX, 0.0f, -y * tileSizeY - offsetY),
                            new Vector3((x + 1) * tileSizeX + offsetX, 0.0f, (-y - 1) * tileSizeY - offsetY));
                        Gizmos.DrawLine(new Vector3((x + 1) * tileSizeX + offsetX, 0.0f, (-y - 1) * tileSizeY - offsetY),
                            new Vector3(x * tileSizeX + offsetX, 0.0f, (-y - 1) * tileSizeY - offsetY));
                        Gizmos.DrawLine(new Vector3(x * tileSizeX + offsetX, 0.0f, (-y - 1) * tileSizeY - offsetY),
                            new Vector3(x * tileSizeX + offsetX, 0.0f, -y * tileSizeY - offsetY));
                    }
                }
            }
        }

        public bool GetWalkable(int x, int y)
        {
            return _astarPathFinder.GetWalkable(x, y);
        }

        /// <summary>
        /// Only records the edits, so GetWalkable still returns the old value until the next
        /// LateUpdate.
        /// </summary>
        public void SetPathNodes(List<AStarPathFinder.Point2> nodes, bool walkable, int panalty)
        {
            foreach (AStarPathFinder.Point2 node in nodes)
            {
                PathNodeChange pathNodeChange;
                pathNodeChange.node = node;
                pathNodeChange.walkable = walkable;
                pathNodeChange.panalty = panalty;
                _pathNodeChanges.Add(pathNodeChange);
            }
        }

        public int GetPenalty(int x, int y)
        {
            return _astarPathFinder.GetPenalty(x, y);
        }

        /// <summary>
        /// Writes every cell at once under the grid lock instead of going through the buffer, so
        /// edits still pending in `_pathNodeChanges` are applied after this and override it.
        /// </summary>
        public void ClearPath()
        {
            lock (_lockForPathNode)
            {
                for (int y = 0; y < gridHeight; y++)
                {
                    for (int x = 0; x < gridWidth; x++)
                    {
                        _astarPathFinder.SetPathNode(x, y, true, PathNode.DEFAULT_PENALTY);
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once with the request's token; the first call returns 0, the next 1. The path
        /// arrives later through the callback in Update.
        /// </summary>
        public int FindPath(Vector3 startPos, Vector3 endPos, int range, FindPathFinished findPathFinished,
            bool bestFirst)
        {
            // startPos에서 endPos로 경로를 찾는 작업을 큐에 넣는다.
            PathInfo pathInfo = new PathInfo(_nextToken++, startPos, endPos, range, findPathFinished, bestFirst);

            lock (_lockForQueue)
            {
                _nodes.Enqueue(pathInfo);

                // The enqueue and this check share the lock with the worker's empty-queue Reset,
                // so a request added just as the worker goes idle still wakes it.
                if (_sleepFlagState == false)
                {
                    // 스레드가 뻗어 있으면 스레드를 다시 실행한다.
                    _sleepFlag.Set();
                    _sleepFlagState = true;
                }
            }

            return pathInfo.token;
        }

        /// <summary>
        /// Calls the grid's collision check directly on the caller's thread, without queuing.
        /// </summary>
        public bool HasObstacleOnPath(Vector3 startPos, Vector3 endPos, bool checkWall)
        {
            return _astarPathFinder.CheckCollision(startPos, endPos, checkWall);
        }

        private void ThreadFunc()
        {
            try
            {
                // WaitOne with no timeout only returns true, so this loop ends only at the
                // `_finished` break or through an exception.
                while (_sleepFlag.WaitOne())
                {
                    // 종료되었으면 룹을 빠져나간후 스레드를 종료한다.
                    if (_finished)
                        break;

                    // 경로찾기 작업을 큐에서 하나씩 꺼내서 경로찾기 시작
                    while (true)
                    {
                        PathInfo pathInfo;

                        lock (_lockForQueue)
                        {
                            // An empty queue puts the worker back to sleep; it waits at WaitOne
                            // until FindPath or OnDestroy sets the flag again.
                            if (_nodes.Count == 0)
                            {
                                // 경로찾기 작업이 큐가 비어 있으면 스레드를 중지시킨다.
                                _sleepFlag.Reset();
                                _sleepFlagState = false;
                                break;
                            }

                            // A request with a null callback is dequeued and then dropped without
                            // a search.
                            pathInfo = _nodes.Dequeue();
                        }

                        // 완료 핸들러가 있으면 경로 탐색을 시작한다.
                        if (pathInfo.findPathFinished != null)
                        {
                            List<Vector3> path;

                            lock (_lockForPathNode)
                            {
                                path = _astarPathFinder.FindPath(pathInfo.startPos, pathInfo.endPos, pathInfo.range,
                                    pathInfo.bestFirst);
                                // Clears the per-search state while still holding the lock, before
                                // another search or a grid edit can touch it.
                                _astarPathFinder.ClearPathState();
                            }


                            // 경로 탐색이 끝나면 invokes에 추가해서 메인 스레드에서 처리되도록 한다.
                            lock (_lockForInvoke)
                            {
                                // The path list goes to the callback as is, tagged with the
                                // request's token.
                                invokes.Enqueue(new InvokeItem(pathInfo.token, path, pathInfo.findPathFinished));
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception on the worker is logged, the application is asked to quit, and the
                // thread ends.
                Debug.LogError("Thread Exception - " + e.Message);
                Application.Quit();
            }
        }
    }
}
