/*
 * A binary min-heap of PriorityQueueNodes with a size fixed at construction. A node's QueueIndex is
 * its slot in the heap (slots start at 1); equal priorities leave in the order they came in, told
 * apart by InsertionIndex.
 */
using System.Collections;
using System.Collections.Generic;

namespace Priority_Queue
{
	public sealed class HeapPriorityQueue<T> : IPriorityQueue<T> where T : PriorityQueueNode
	{
		/// <summary>
		/// Heap slots run from 1 and slot 0 stays empty, so a node at slot i has its children at 2i
		/// and 2i+1 and its parent at i/2; slot 5, for example, has parent 2 and children 10 and
		/// 11.
		/// </summary>
		private readonly T[] nodes;
		private int numNodes;
		/// <summary>
		/// Grows with every Enqueue and Clear does not reset it, so InsertionIndex values keep
		/// increasing for the queue's whole life.
		/// </summary>
		private long numNodesEverEnqueued;

		public HeapPriorityQueue(int maxNodes)
		{
			nodes = new T[maxNodes + 1];
		}

		public int Count { get { return numNodes; } }

		public int MaxSize { get { return nodes.Length - 1; } }

		/// <summary>
		/// Remove and Clear set freed slots to null, so on an empty queue this returns null.
		/// </summary>
		public T First { get { return nodes[1]; } }

		public void Clear()
		{
			System.Array.Clear(nodes, 1, numNodes);
			numNodes = 0;
		}

		public bool Contains(T node)
		{
			// Remove leaves the removed node's QueueIndex as it was, so the slot must still hold
			// this very node; a range check alone would accept a stale index.
			return node.QueueIndex > 0 && node.QueueIndex <= numNodes && nodes[node.QueueIndex] == node;
		}

		public void Enqueue(T node, double priority)
		{
			node.Priority = priority;
			numNodes++;
			nodes[numNodes] = node;
			node.QueueIndex = numNodes;
			node.InsertionIndex = numNodesEverEnqueued++;
			CascadeUp(node);
		}

		public T Dequeue()
		{
			T first = nodes[1];
			Remove(first);
			return first;
		}

		public void UpdatePriority(T node, double priority)
		{
			node.Priority = priority;
			OnNodeUpdated(node);
		}

		public void Remove(T node)
		{
			int index = node.QueueIndex;
			// The last node fills the emptied slot and is then sifted up or down. When the removed
			// node was itself the last one, index exceeds the new count and nothing moves.
			T last = nodes[numNodes];
			nodes[numNodes] = null;
			numNodes--;
			if (index <= numNodes)
			{
				nodes[index] = last;
				last.QueueIndex = index;
				OnNodeUpdated(last);
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 1; i <= numNodes; i++)
				yield return nodes[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private bool HasHigherPriority(T higher, T lower)
		{
			// Lower Priority comes out first. On equal priorities the earlier enqueue wins: two
			// nodes at 2.5 with InsertionIndex 3 and 7 leave as 3, then 7.
			return higher.Priority < lower.Priority
				|| (higher.Priority == lower.Priority && higher.InsertionIndex < lower.InsertionIndex);
		}

		private void Swap(T a, T b)
		{
			int ia = a.QueueIndex;
			nodes[ia] = b;
			nodes[b.QueueIndex] = a;
			a.QueueIndex = b.QueueIndex;
			b.QueueIndex = ia;
		}

		private void OnNodeUpdated(T node)
		{
			int parent = node.QueueIndex / 2;
			if (parent > 0 && HasHigherPriority(node, nodes[parent]))
				CascadeUp(node);
			else
				CascadeDown(node);
		}

		private void CascadeUp(T node)
		{
			int parent = node.QueueIndex / 2;
			while (parent > 0 && HasHigherPriority(node, nodes[parent]))
			{
				Swap(node, nodes[parent]);
				parent = node.QueueIndex / 2;
			}
		}

		private void CascadeDown(T node)
		{
			while (true)
			{
				int left = node.QueueIndex * 2;
				if (left > numNodes)
					return;
				int best = left;
				if (left + 1 <= numNodes && HasHigherPriority(nodes[left + 1], nodes[left]))
					best = left + 1;
				if (!HasHigherPriority(nodes[best], node))
					return;
				Swap(node, nodes[best]);
			}
		}
	}
}
