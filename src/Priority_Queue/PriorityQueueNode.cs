/*
 * Holds a node's priority plus two index values a priority queue can store.
 */
namespace Priority_Queue
{
	public class PriorityQueueNode
	{			
		public double Priority { get; set; }

		public long InsertionIndex { get; set; }

		public int QueueIndex { get; set; }
	}
}
