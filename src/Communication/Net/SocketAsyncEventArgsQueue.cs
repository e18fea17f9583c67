using System;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Threading;

namespace Quarolia.Communication.Net
{
/// <summary>
  /// 为了复制SocketAsyncEventArgs对象的开销，通过该封装将其缓存，达到复用的目的。它类似于对象池的功效。
  /// </summary>
  public class SocketAsyncEventArgsQueue
  {
    /// <summary>
    /// Added pool into this queue.
    /// </summary>
    private ConcurrentQueue<SocketAsyncEventArgs> _Q;
    /// <summary>
    /// Reported only. Enqueue does not limit the number of items.
    /// </summary>
    private int _Capacity;
    private int _BufferDefaultSize;
    private AutoResetEvent _EventToken;

    /// <summary>
    /// Gets the number of SocketAsyncEventArgs instances in the pool.
    /// </summary>
    public int Count
    {
      get { return _Q.Count; }
    }

    /// <summary>
    /// Gets the capacity of the queue
    /// </summary>
    public int Capacity
    {
      get { return _Capacity; }
    }

    /// <summary>
    /// Initializes the object pool to the specified size.
    /// </summary>
    /// <param name="capacity">Maximum number of SocketAsyncEventArgs objects the pool can hold.</param>
    public SocketAsyncEventArgsQueue(int capacity):this(capacity,1500,null) { }
    public SocketAsyncEventArgsQueue(int capacity,int bufferDefaultSize,AutoResetEvent eventNotifyToken)
    {
      _EventToken = eventNotifyToken;
      _Capacity = capacity;
      _BufferDefaultSize = bufferDefaultSize;
      _Q = new ConcurrentQueue<SocketAsyncEventArgs>();
    }

    public bool WaitOne(TimeSpan timeout)
    {
      if (_EventToken != null)
      {
        // Returns true at once when items are already waiting, so one Set covering several
        // enqueues loses nothing.
        return _Q.Count > 0 || _EventToken.WaitOne(timeout);
      }
      else
      {
        // Without an event this never waits and only reports whether items are present.
        return _Q.Count > 0;
      }
    }

    ///
    /// <summary>
    /// Add a new SocketAsyncEventArg instance with a default buffer to the pool.
    /// </summary>
    public void Enqueue()
    {
      SocketAsyncEventArgs ae = new SocketAsyncEventArgs();
      // With a default size of 0 the args gets an empty buffer.
      byte[] b = new byte[_BufferDefaultSize];
      ae.SetBuffer(b, 0, b.Length);
      Enqueue(ae);
    }

    ///
    /// <summary>
    /// Add a SocketAsyncEventArg instance to the pool.
    /// </summary>
    /// <param name="item">"SocketAsyncEventArgs instance to add to the pool."</param>
    public void Enqueue(SocketAsyncEventArgs item)
    {
      if (item == null)
      {
        throw new ArgumentNullException("Items added to a SocketAsyncEventArgsPool cannot be null");
      }
      _Q.Enqueue(item);

      if (_EventToken != null)
      {
      // Every enqueue signals a waiting consumer.
      _EventToken.Set();
      }
    }

    /// <summary>
    /// Removes a SocketAsyncEventArgs instance from the pool
    /// and returns the object removed from the pool.
    /// </summary>
    /// <returns>SocketAsyncEventArgs removed from the pool.</returns>
    public SocketAsyncEventArgs Dequeue()
    {
      SocketAsyncEventArgs ae;
      // Never blocks. Returns null when the queue is empty or another thread took the last item.
      if (!_Q.IsEmpty && _Q.TryDequeue(out ae))
      {
        return ae;
      }

      return null;
    }

    /// <summary>
    /// Discards items without disposing them.
    /// </summary>
    public void Clear()
    {
      while(!_Q.IsEmpty)
      {
        SocketAsyncEventArgs ae;
        if (!_Q.TryDequeue(out ae))
        {
          Thread.Sleep(1);
        }
      }
    }
  }
}
