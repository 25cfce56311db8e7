/*
 * Declares a priority-queue node that carries an int idx, and the interface a queue of such nodes
 * exposes: enqueue or reprioritize with a double, dequeue, peek at First, remove, and check
 * membership and size.
 */
using System.Collections.Generic;

public class PQNode : Priority_Queue.PriorityQueueNode
{
    public int idx;
}

namespace Priority_Queue
{
    public interface IPriorityQueue<T> : IEnumerable<T> where T : PriorityQueueNode
    {
        void Remove(T node);
        void UpdatePriority(T node, double priority);
        void Enqueue(T node, double priority);
        T Dequeue();
        T First { get; }
        int Count { get; }
        int MaxSize { get; }
        void Clear();
        bool Contains(T node);
    }
}
