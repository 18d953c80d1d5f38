/*
 * Grid cell holding walkability, penalty, coordinates, eight neighbour links, per-search cost and
 * state fields, and potential-field gradients. The three comparers order the shared queue by
 * fitness, heuristic or goal.
 */
using UnityEngine;
 
namespace RenriVo.AssistantSystem.PathFinder
{
	public class PathNode
	{
		public enum NodeState
		{
			NONE = 0,
			OPEN,
			CLOSE
		}
		public const int DEFAULT_PENALTY = 1;
		public const int DEFAULT_PENALTY_2X = 2;

		public PathNode parentNode;
		public int goal;
		public int heuristic;
		public int fitness;
		
		public bool walkable = true;
		public int penalty = DEFAULT_PENALTY;
		public int x, y;
		public NodeState nodeState;
		public int index;
		public PathNode[] neighbors;

		public int potentialX, potentialY;


		public PathNode(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Returns -1 on equal fitness, and none of the comparers ever returns 0.
		/// </summary>
		public static int Compare(PathNode node1, PathNode node2)
		{
			if(node1.fitness <= node2.fitness)
				return -1;
			else
				return 1;
		}

		public static int CompareForBestFirst(PathNode node1, PathNode node2)
		{
			if(node1.heuristic < node2.heuristic)
				return -1;
			else
				return 1;
		}

		public static int CompareForPotentialField(PathNode node1, PathNode node2)
		{
			if(node1.goal < node2.goal)
				return -1;
			else
				return 1;
		}
	}
}
