using System;

using System.Diagnostics;

using System.Threading;
using System.Collections.Generic;

namespace Quarolia.Threading.Queue
{

    /// <summary>
    /// 消息协议数据缓存队列
    /// </summary>
    public class DataBlockQueueNotify<T> : DataBlockQueue<T> ,IDisposable where T:EventArgs, IDisposable
    {
        /// <summary>
        /// 封包图元应用事件
        /// </summary>
        public event EventHandler<T> OnDataBlockAppended;

        private System.Threading.Thread _Thread = null;

        private ExecutionContext _HostExecutionContext = null;
        private ManualResetEvent _StopListenHandle = null;
        private AutoResetEvent _WaitEvent = null;
        private WaitHandle[] _WaitHandles = null;
        private bool _Disposed = false;

        #region Constructor
        public DataBlockQueueNotify()
            : this(521, true)
        {
        }

        public DataBlockQueueNotify(int maxCapacity) : this(maxCapacity, true)
        {
        }
        public DataBlockQueueNotify(int maxCapacity, bool autoDiscardOlderData):base(maxCapacity, autoDiscardOlderData)
        {
            _HostExecutionContext = ExecutionContext.Capture();
            _WaitEvent = new AutoResetEvent(false);
            _StopListenHandle = new System.Threading.ManualResetEvent(false);

            // WaitAny returns the lowest signalled index, so the stop handle at 0 wins over
            // pending data at 1.
            _WaitHandles = new WaitHandle[2];
            _WaitHandles[0] = _StopListenHandle;
            _WaitHandles[1] = _WaitEvent;
        }
        #endregion

        ~DataBlockQueueNotify()
        {
            Dispose(false);
        }

        public void Start()
        {
            // A Stop before this one closed the handles; the new worker gets new ones.
            if (_WaitHandles == null)
            {
                _WaitEvent = new AutoResetEvent(false);
                _StopListenHandle = new ManualResetEvent(false);
                _WaitHandles = new WaitHandle[] { _StopListenHandle, _WaitEvent };
            }
            _Disposed = false;
            _Thread = new System.Threading.Thread(NotifyThreadRouting);
            _Thread.IsBackground = true;
            _Thread.Start();
        }

        public void Stop()
        {
            Dispose();
        }

        public override void Add(T item)
        {
            // The event is set in finally so the worker wakes even when base.Add throws.
            try
            {
                base.Add(item);
            }
            finally
            {
                _WaitEvent.Set();
            }
        }

        private void NotifyThreadRouting()
        {
            // A thread's Name can be set only once; each Start creates a new thread, so this runs
            // once per thread.
            _Thread.Name = string.Format("DataBlockQueueNotify2Thread({0})", System.Threading.Thread.CurrentThread.ManagedThreadId);
            // The worker keeps its own handles: one that outlives Stop's wait must not find them
            // gone.
            var stopListenHandle = _StopListenHandle;
            var waitHandles = _WaitHandles;

            while (!stopListenHandle.WaitOne(0))
            {
                try
                {
                    // The 30 ms timeout makes the worker poll the queue even when no Add signalled
                    // it.
                    int index = WaitHandle.WaitAny(waitHandles, TimeSpan.FromMilliseconds(30));
                    // Delivers at most two items per wake, on the worker thread, not the thread
                    // that called Add.
                    // Items wait in the queue while nobody handles the event.
                    for (int i = 0; i < Math.Min(2, this.QueueLength) && OnDataBlockAppended != null; ++i)
                    {
                        T dataBlock = base.Dequeue();
                        OnDataBlockAppended(this, dataBlock);
                        // The item is disposed as soon as the handlers return, so subscribers must
                        // not keep it.
                        dataBlock.Dispose();
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
        }

        protected void Dispose(bool disposing)
        {
            if (_Disposed) return;
            // The finalizer path touches no wait handles or thread; only an explicit Dispose or
            // Stop signals the worker and closes them.
            if (disposing)
            {
                _StopListenHandle.Set();
                // Waits up to 1500 ms for the worker, if one was started. The handles are closed
                // only once it has ended; one still in a slow handler ends with its own when that
                // returns, and leaves them to their finalizers.
                bool ended = _Thread == null || _Thread.Join(1500);
                _Thread = null;
                if (ended) _WaitEvent.Close();
                _WaitEvent = null;
                if (ended) _StopListenHandle.Close();
                _StopListenHandle = null;
                _WaitHandles = null;
                _HostExecutionContext = null;
            }
            _Disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
