/*
 * Holds one grid cell for the search: position, walkability, penalty, cost values and open/closed
 * state. It also has two comparers for ordering candidates, one by `fitness` and one by
 * `heuristic` only.
 */
namespace AI
{
    public class PathNode
    {
        public enum NodeState
        {
            NONE,
            OPEN,
            CLOSE
        }

        /// <summary>
        /// PathFinder treats this value as a normal cell for its gizmos and ClearPath.
        /// </summary>
        public const int DEFAULT_PENALTY = 1;
        public const int DEFAULT_PENALTY_2X = 2;

        public PathNode parentNode;

        public int goal;

        public int heuristic;

        public int fitness;

        public int x;
        public int y;

        public NodeState nodeState;

        public int index;

        public PathNode[] neighbors;

        public bool walkable = true;

        public int penalty = DEFAULT_PENALTY;

        public PathNode(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Equal fitness returns -1, so this comparer never reports two nodes as equal.
        /// </summary>
        public static int Compare(PathNode node1, PathNode node2)
        {
            if (node1.fitness <= node2.fitness)
                return -1;
            else
                return 1;
        }

        public static int CompareForBestFirst(PathNode node1, PathNode node2)
        {
            if (node1.heuristic < node2.heuristic)
                return -1;
            else
                return 1;
        }
    }
}
