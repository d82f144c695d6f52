/*
 * Queues values by priority in a SortedDictionary of FIFO queues; Dequeue takes from the largest
 * key, oldest value first within that key.
 */
using System.Collections.Generic;
using System.Linq;

namespace WIO
{
    public class PriorityQueue<TPriority, TValue> where TPriority : System.IComparable
    {
        private SortedDictionary<TPriority, Queue<TValue>> dict = new SortedDictionary<TPriority, Queue<TValue>>();

        public void Enqueue(TPriority priority, TValue value)
        {
            Queue<TValue> q;
            if (!dict.TryGetValue(priority, out q))
            {
                q = new Queue<TValue>();
                dict.Add(priority, q);
            }
            q.Enqueue(value);
        }

        public TValue Dequeue()
        {
            // will throw if the queue is empty!
            var pair = dict.Last();
            var v = pair.Value.Dequeue();
            if (pair.Value.Count == 0) // nothing left of the top priority.
                dict.Remove(pair.Key);
            return v;
        }

        public bool IsEmpty()
        {
            // Emptiness shows in the dictionary alone, because Dequeue removes a priority once its
            // queue drains.
            return !dict.Any();
        }

        public int GetPriorityCount(TPriority priority)
        {
            Queue<TValue> queue;
            if (!dict.TryGetValue(priority, out queue))
                return 0;
            return queue.Count();
        }

        /// <summary>
        /// Removing the key drops every value queued at that priority; an absent priority is
        /// ignored.
        /// </summary>
        public void DiscardPriority(TPriority priority)
        {
            Queue<TValue> queue;
            if (dict.TryGetValue(priority, out queue))
                dict.Remove(priority);
        }
    }
}
