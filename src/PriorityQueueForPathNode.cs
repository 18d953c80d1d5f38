/*
 * A binary heap of PathNode objects stored in a list, ordered by a comparison chosen at
 * construction: PathNode.CompareForBestFirst when the flag is true, otherwise PathNode.Compare. An
 * item rises while the comparison ranks it below its parent, so Pop returns an item comparing
 * lower than or equal to every other. Each node's index field is kept equal to its list position
 * on every move, which lets Update find it without a search.
 */
using System.Collections.Generic;
using AI;

namespace AI;

class PriorityQueueForPathNode
{
	private System.Collections.Generic.List<PathNode> _listHeap = new System.Collections.Generic.List<PathNode>();
	private delegate int Compare(PathNode node1, PathNode node2);
	
	private Compare _compare;
	
	public PriorityQueueForPathNode(bool bestFirsts)
	{
		if(bestFirsts)
		{
			_compare = new Compare(PathNode.CompareForBestFirst);
		}
		else
		{
			_compare = new Compare(PathNode.Compare);
		}
	}
	
	public int Count
	{
		get
		{
			return _listHeap.Count;
		}
	}
	
	public PathNode Peek()
	{
		if(_listHeap.Count > 0)
		{
			return _listHeap[0];
		}

		return null;
	}
	
	/// <summary>
	/// Appends at the end and swaps upward, stopping at the root or at a parent the item does not
	/// compare below.
	/// </summary>
	public void Push(PathNode item)
	{
		int childIndex, parentIndex;
		childIndex = _listHeap.Count;
		
		item.index = childIndex;
		_listHeap.Add(item);
		
		while(childIndex != 0)
		{
			parentIndex = (childIndex - 1) / 2;;
			
			PathNode parentNode = _listHeap[parentIndex];
				
			// max heap
			if(_compare(item, parentNode) < 0)			
			{
				item.index = parentIndex;
				parentNode.index = childIndex;
					
				PathNode temp = item;
				
				_listHeap[childIndex] = parentNode;
				_listHeap[parentIndex] = temp;
				
				childIndex = parentIndex;
			}
			else
			{
				break;
			}
		}
	}
	
	/// <summary>
	/// On an empty heap this throws from the list indexer, so callers check Count first, as both
	/// searches do. The last item moves to the root and sinks, swapping with whichever child
	/// compares lowest.
	/// </summary>
	public PathNode Pop()
	{
		PathNode root = _listHeap[0];
		
		if(_listHeap.Count == 1)
		{
			_listHeap.Clear();
			
			return root;
		}
		
		int parentIndex, childL, childR, swapIndex;
		
		parentIndex = 0;
		// swapIndex equals parentIndex at the start of each round, so an unchanged value means
		// neither child compares lower and the sift ends.
		swapIndex = 0;
		
		PathNode last = _listHeap[_listHeap.Count - 1];	
		PathNode sort = last;
		
		last.index = 0;
		_listHeap[0] = last;
		
		_listHeap.RemoveAt(_listHeap.Count - 1);
		
		while(true)
		{
			sort = last;
			childL = 2 * parentIndex + 1;
			childR = 2 * parentIndex + 2;
				
			if(_listHeap.Count > childL)
			{                   
				PathNode childLNode = _listHeap[childL];
				
				if(_compare(last, childLNode) > 0)
				{
					swapIndex = childL;
					sort = childLNode;
				}
			}
				
			if(_listHeap.Count > childR)
			{
				PathNode childRNode = _listHeap[childR];
					
				if(_compare(sort, childRNode) > 0)
				{
					swapIndex = childR;                           
					sort = childRNode;
				}
			}
				
			if(parentIndex != swapIndex)
			{
				sort.index = parentIndex;
				last.index = swapIndex;
					
				PathNode temp = sort;
				
				_listHeap[swapIndex] = last;
				_listHeap[parentIndex] = temp;
				
				parentIndex = swapIndex;
			}
			else
			{
				break;
			}
		}
		
		return root;
	}
	
	/// <summary>
	/// Only moves the item toward the root, so it handles changes that make the item compare lower;
	/// the searches call it after lowering a node's goal, with the node already in this heap.
	/// </summary>
	public void Update(PathNode item)
	{
		int curIndex = item.index;
		
		while(curIndex != 0)
		{
			int parentIndex = (curIndex - 1) / 2;
			
			PathNode parentNode = _listHeap[parentIndex];
			
			// max heap
			if(_compare(item, parentNode) < 0)			
			{
				item.index = parentIndex;
				parentNode.index = curIndex;
				
				PathNode temp = item;
				
				_listHeap[curIndex] = parentNode;
				_listHeap[parentIndex] = temp;
				
				curIndex = parentIndex;
			}
			else
			{
				break;
			}
		}
	}
	
	public void Clear()
	{
		_listHeap.Clear();
	}
}
