/*
 * Holds disposable items in a FIFO built on ConcurrentQueue, with a soft size limit applied by
 * Add; Enqueue adds without any limit check. Dequeue and Pick both remove and return the oldest
 * item, or default(T), null for reference types, when the queue is empty; removed items are not
 * disposed here, so disposal stays with whoever takes them.
 */
using System.Collections.Concurrent;

namespace Quarolia.Threading.Queue
{
    public class DataBlockQueue<T> where T : System.IDisposable
    {
        #region Fileds

        private ConcurrentQueue<T> _Q;
        private readonly int _MaxCapacity;
        private readonly bool _AutoDiscardOlderData;
        #endregion

        #region Properties

        public bool AutoDiscardOlderData { get => _AutoDiscardOlderData;  }
        public int MaxCapacity { get => _MaxCapacity;  }
        /// <summary>
        /// A snapshot count that other threads may change right after it is read.
        /// </summary>
        public int QueueLength { get => _Q.Count;  }

        #endregion

        #region Constructor
        public DataBlockQueue(int maxCapacity) : this(maxCapacity, true)
        {
        }
        public DataBlockQueue(int maxCapacity, bool autoDiscardOlderData)
        {
            _MaxCapacity = maxCapacity;
            _AutoDiscardOlderData = autoDiscardOlderData;

            _Q = new ConcurrentQueue<T>();          
        }
        #endregion

        public virtual void Add(T item) {
            // Trims one item per call, and only once the count exceeds the capacity, so the queue
            // can reach MaxCapacity + 1 items. Without AutoDiscardOlderData nothing is trimmed.
            if (_AutoDiscardOlderData && _Q.Count > _MaxCapacity)
            {
                Dequeue();
            }
            Enqueue(item);
          }
        public virtual void Enqueue(T item)
        {
            _Q.Enqueue(item);
        }
        public virtual T Pick() {
            if (!_Q.IsEmpty)
            {
                T itemData;
                // Retries TryDequeue while items remain, so a race lost to another consumer moves
                // on to the next item; if the queue empties meanwhile, itemData holds default(T).
                do
                {
                } while (!_Q.TryDequeue(out itemData) && (!_Q.IsEmpty));
                return itemData;
            }
            return default(T);
        }
        public virtual T Dequeue()
        {
            if (!_Q.IsEmpty)
            {
                T itemData;
                do
                {
                } while (!_Q.TryDequeue(out itemData) && (!_Q.IsEmpty));
                return itemData;

            }
            return default(T);
        }
        public virtual void Clear() {

            while (!_Q.IsEmpty)
            {
                T itemData;
                _Q.TryDequeue(out itemData);
            }
        }
    }
}
