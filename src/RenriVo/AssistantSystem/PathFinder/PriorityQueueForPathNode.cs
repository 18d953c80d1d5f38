using System.Collections.Generic;


namespace RenriVo.AssistantSystem.PathFinder
{
    internal class PriorityQueueForPathNode
    {
        // may be different for each PriorityQueue
        private Compare _compare;

        private List<PathNode> _listHeap = new List<PathNode>();

        public PriorityQueueForPathNode()
        {
        }

        private Compare compare
        {
            get
            {
                if (_compare == null)
                {
                    // With no comparer set, or after SetComparer(null), this falls back to
                    // best-first order.
                    _compare = PathNode.CompareForBestFirst;
                }
                return _compare;
            }
            set
            {
                _compare = value;
            }
        }

        public delegate int Compare(PathNode node1, PathNode node2);

        public int Count
        {
            get { return _listHeap.Count; }
        }

        public void SetComparer(Compare compare)
        {
            _compare = compare;
        }

        // this gives the smallest element (according to compare)
        public PathNode Peek()
        {
            if (_listHeap.Count > 0)
            {
                return _listHeap[0];
            }

            // An empty heap gives null here instead of throwing.
            return null;
        }

        public void Push(PathNode item)
        {
            int i = _listHeap.Count;

            // add it to the end
            item.index = i;
            _listHeap.Add(item);

            // swap it with the next level up until there are no violations
            while (i != 0)
            {
                // Parent slot; for example, i = 5 gives 2, whose children are 5 and 6.
                int prev = (i - 1) / 2;
                PathNode testItem = _listHeap[prev];
                if (compare(item, testItem) < 0)
                {
                    // Index fields are swapped together with the slots, so each node's index
                    // always matches its list position and Update can find it.
                    item.index = prev;
                    testItem.index = i;

                    PathNode temp = item;
                    _listHeap[i] = testItem;
                    _listHeap[prev] = temp;
                    i = prev;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Callers must check Count first: on an empty heap _listHeap[0] throws.
        /// </summary>
        public PathNode Pop()
        {
            // item should be removed first, which is item with minimum cost (root in the heap)
            PathNode popped = _listHeap[0];

            // if count is 1, then no more operations are needed, remove root and done
            if (_listHeap.Count == 1)
            {
                _listHeap.Clear();
                return popped;
            }

            int bestNext;
            int left, right;
            PathNode node, next;

            int i = 0;
            int testIndex = 0;

            // use last item in PriorityQueue to replace that popped (remove) item
            PathNode lastElement = _listHeap[_listHeap.Count - 1];
            PathNode best = lastElement;
            lastElement.index = 0;
            _listHeap[0] = lastElement;

            // remove that last item from PriorityQueue
            _listHeap.RemoveAt(_listHeap.Count - 1);

            // swap it with the next level down until there are no violations
            while (true)
            {
                best = lastElement;
                left = 2 * i + 1;
                right = 2 * i + 2;

                if (_listHeap.Count > left)
                {
                    node = _listHeap[left];
                    if (compare(lastElement, node) > 0)
                    {
                        testIndex = left;
                        best = node;
                    }
                }
                if (_listHeap.Count > right)
                {
                    next = _listHeap[right];
                    // Comparing against best, not lastElement, picks the smaller of the two
                    // children, so the one moved up is never larger than its sibling.
                    if (compare(best, next) > 0)
                    {
                        testIndex = right;
                        best = next;
                    }
                }

                // testIndex keeps the last chosen child; after a swap i equals it, so if neither
                // child beats lastElement on this pass, the loop stops.
                if (i == testIndex)
                {
                    break;
                }

                best.index = i;
                bestNext = testIndex;

                lastElement.index = bestNext;
                _listHeap[bestNext] = lastElement;

                _listHeap[i] = best;
                i = bestNext;
            }

            return popped;
        }

        // after updating an item's priority, notify queue so that the item's
        // array index is updated, in case it needs to be moved
        public void Update(PathNode item)
        {
            // This only sifts up, so it restores order only when the item now compares smaller
            // than before. The item must already be in this queue.
            for (int i = item.index; i != 0; i = item.index)
            {
                int prev = (i - 1) / 2;
                PathNode testItem = _listHeap[prev];
                if (compare(item, testItem) < 0)
                {
                    item.index = prev;
                    testItem.index = i;

                    PathNode temp = item;
                    _listHeap[i] = testItem;
                    _listHeap[prev] = temp;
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
}
