/*
 * Runs a TCP accept loop on a background thread and wraps each accepted socket in a SocketClient
 * whose connection events come back to this object. Live clients are kept in a concurrent
 * dictionary. Start blocks until that thread has bound the listener or failed, and rethrows the
 * bind error. A timer calls Send(null, 0) on every tracked client each SCAN_PERIOD milliseconds.
 * Connect and disconnect notices go on to an optional outside handler. Stop ends the listener,
 * thread and timer, and Dispose also closes the clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using System.Threading;


using Quarolia.Communication.Data;

namespace Quarolia.Communication.Net
{
  /// <summary>
  /// 启动一个TCP服务程序
  /// </summary>
  public class TcpDaemonBase : IConnectionEvent<SocketClient>, IDisposable
  {
    private int m_ListenPort = 0;
    private IPAddress m_BindIpAddress = null;
    private TcpListener m_TcpListener;
    private Thread m_ListenThread;
    /// <summary>
    /// Loop flag, set by the listen thread before binding and cleared by Stop.
    /// </summary>
    private bool m_clientListenKeepOn = false;

    /// <summary>
    /// Used as a set of connected clients; the value is the socket handle taken at connect time.
    /// </summary>
    private System.Collections.Concurrent.ConcurrentDictionary<SocketClient, int> m_Clients = 
      new System.Collections.Concurrent.ConcurrentDictionary<SocketClient, int>();

    /// <summary>
    /// 连接事件处理程序
    /// </summary>
    private IConnectionEvent<SocketClient> _ConnectionEventHandle = null;
    
    /// <summary>
    /// 获取或者设置服务程序的监听端口
    /// </summary>
    public int ListenPort { get { return m_ListenPort; } set { m_ListenPort = value; } }

    /// <summary>
    /// 获取或者设置一个值表示是否持续监听
    /// </summary>
    public bool ListenKeepOn { get { return m_clientListenKeepOn; } set { m_clientListenKeepOn = value; } }

    public TcpDaemonBase() : this(0, IPAddress.Any) { }
    public TcpDaemonBase(int listenPort) : this(listenPort, IPAddress.Any, null) { }
    public TcpDaemonBase(int listenPort, IPAddress bindIpAddress): this(listenPort, bindIpAddress, null) { }
    /// <summary>
    /// 使用指定端口构造一个TCP服务程序
    /// </summary>
    /// <param name="listenPort"></param>
    public TcpDaemonBase(int listenPort, IPAddress bindIpAddress, IConnectionEvent<SocketClient> connectionEventHandle)
    {
      m_ListenPort = listenPort;
      // A null address binds to every local interface.
      if (bindIpAddress == null)
      {
        m_BindIpAddress = IPAddress.Any;
      }
      else
      {
        m_BindIpAddress = bindIpAddress;
      }
      _ConnectionEventHandle = connectionEventHandle;
    }

    /// <summary>
    /// The finalizer stops listening but leaves clients open, because Dispose(false) skips closing
    /// them.
    /// </summary>
    ~TcpDaemonBase()
    {
      Dispose(false);
    }

    /// <summary>
    /// 启动服务程序
    /// </summary>
    public virtual void Start()
    {
      Start(TimeSpan.FromMilliseconds(100));
    }

    /// <summary>
    /// 启动服务程序
    /// </summary>
    public virtual void Start(TimeSpan listenDelay)
    {
      // A new timer is created on each Start, in place of the last one. The first scan runs after
      // SCAN_PERIOD.
      if (m_RelcaimTimer != null)
        m_RelcaimTimer.Dispose();
      m_RelcaimTimer =  new Timer(TimerCallback_ReclaimRoute);
      // After the first run the callback rearms the timer as one-shot, so scans never overlap.
      m_RelcaimTimer.Change(SCAN_PERIOD, SCAN_PERIOD);

      _ListenDelay = listenDelay;
      _ListenError = null;
      // Clearing the error and the event first makes the WaitOne below report only this run's
      // outcome.
      _ListenStarted.Reset();
      m_ListenThread = new Thread(TcpServerListenRoute);
      m_ListenThread.IsBackground = true;
      m_ListenThread.Start();

      // Returns once the listener is bound, or throws when it cannot be, e.g. when the port is
      // already in use.
      _ListenStarted.WaitOne();
      if (_ListenError != null)
      {
        // The timer created above is dropped before the error surfaces.
        m_RelcaimTimer.Dispose();
        throw _ListenError;
      }
    }

    /// <summary>
    /// 停止服务程序
    /// </summary>
    public virtual void Stop()
    {
        m_clientListenKeepOn = false;//强制绑定客户端连结请求的线程关闭
        try
        {
            if (m_TcpListener != null)
            {
                // Stopping the listener makes a blocked AcceptSocket throw SocketException, after
                // which the loop sees the cleared flag and exits.
                m_TcpListener.Stop();
                m_TcpListener = null;
            }
        }
        catch (NullReferenceException)
        {
        }
        catch (SocketException)
        {
        }
        finally
        {
            m_TcpListener = null;
        }

        try
        {
            if (m_ListenThread != null)
            {
                // The abort surfaces in the accept loop as ThreadAbortException, which breaks it,
                // and Join then waits at most one second.
                m_ListenThread.Abort();
                m_ListenThread.Join(1000);
            }
        }
        finally
        {
            m_ListenThread = null;
        }

        if (m_RelcaimTimer != null)
        {
            m_RelcaimTimer.Dispose();
        }
    }

    private Timer m_RelcaimTimer = null;
    private readonly int SCAN_PERIOD = 10000;

    /// <summary>
    /// 回收连接
    /// </summary>
    /// <param name="state"></param>
    private void TimerCallback_ReclaimRoute(object state)
    {
        // Pausing the timer while sending keeps a slow scan from overlapping the next one.
        m_RelcaimTimer.Change(Timeout.Infinite, 0);

        // ToArray takes a snapshot, so clients removed by OnDisConnected during the scan do not
        // disturb the loop.
        foreach (var client in m_Clients.Keys.ToArray())
        {
          if (client != null)
              client.Send(null, 0);
        }
        m_RelcaimTimer.Change(SCAN_PERIOD, 0);
    }

    private TimeSpan _ListenDelay = TimeSpan.FromSeconds(0);
    private ManualResetEvent _ListenStarted = new ManualResetEvent(false);
    private SocketException _ListenError;
    /// <summary>
    /// 启动服务端的监听程序
    /// </summary>
    private void TcpServerListenRoute()
    {
        Thread.CurrentThread.Name = string.Format("TcpDaemonBase(Port:{0})", m_ListenPort);

        Thread.Sleep(_ListenDelay);

      m_clientListenKeepOn = true;
      try
      {
        m_TcpListener = new TcpListener(m_BindIpAddress, m_ListenPort);
        // No other socket can share the port. If Start fails, the thread ends and the daemon's
        // Start throws the error.
        m_TcpListener.ExclusiveAddressUse = true;
        m_TcpListener.Start();
      }
      catch (SocketException ex)
      {
        //无法侦听客户端，一般意味着端口已被其它应用程序所占用
        _ListenError = ex;
        return;
      }
      finally
      {
        // Signalled on both success and failure, so Start's WaitOne returns in either case.
        _ListenStarted.Set();
      }

      m_clientListenKeepOn = true;
      // Runs until Stop clears the flag; a SocketException from a stopped listener just leads back
      // to this check.
      while (m_clientListenKeepOn)
      {
        Socket clientSocket = null;
        try
        {
          //侦听客户端
          clientSocket = m_TcpListener.AcceptSocket();
        }
        catch (ThreadAbortException)
        {
            //强制终止线程
            clientSocket = null;
            break;
        }
        catch (SocketException)
        {
          //服务端被关闭等情况下，由是否持续监听来决定是否退出
          clientSocket = null;
        }

        //连接成功后
        if (clientSocket != null)
        {
          SocketClient clientHost = null;
          try
          {
            clientHost = new SocketClient(clientSocket);
            // The client's connection events are routed to this object.
            clientHost.OnConnectionEventHandle = this;
            OnConnected(clientHost, clientHost.RemoteEndPoint);

            // The client is tracked before receiving begins.
            clientHost.PostReceive();
          }
          catch (Exception)
          {
            // The failed client is neither kept nor tracked.
            clientSocket.Close();
            int n;
            if (clientHost != null)
              m_Clients.TryRemove(clientHost, out n);
          }
        }
      }
    }

    /// <summary>
    /// 有新客户端进入
    /// </summary>
    [CLSCompliant(false)]
    public virtual bool OnConnected(SocketClient host, EndPoint remoteEp)
    {
      // AddOrUpdate stores the handle for a new client and keeps the stored value for a duplicate
      // key, returning the stored value.
      var nHandle = m_Clients.AddOrUpdate(
        host, 
        (int)host.sck.Handle,
        (key,value)=>{
          return value;
        }
        );

      if (_ConnectionEventHandle != null)
      {
        _ConnectionEventHandle.OnConnected(host, remoteEp);
      }

      // True when the stored handle is positive.
      return nHandle > 0;
    }

    /// <summary>
    /// 有新客户端退出
    /// </summary>
    public virtual bool OnDisConnected(SocketClient host, EndPoint remoteEp)
    {
      if (_ConnectionEventHandle != null)
      {
        _ConnectionEventHandle.OnDisConnected(host, remoteEp);
      }

      int n;
      // For an unknown client TryRemove leaves n at 0, so the result is false.
      m_Clients.TryRemove(host, out n);
      return n != 0;
    }

    public override string ToString()
    {
      return string.Format("TcpDaemonBase({0}:{1})", m_BindIpAddress, m_ListenPort);
    }

    #region IDisposable 成员
    // Dispose() calls Dispose(true)
    private void Dispose(bool disposing)
    {
        // Stopping first means no new client is accepted while the existing ones are closed.
        Stop();

      if (m_Clients != null)
      {
        // Closing a client raises OnDisConnected, which removes it from the snapshot's source.
        if (disposing)
          foreach (var client in m_Clients.Keys.ToArray())
            client.Close();
        m_Clients.Clear();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

  }
}
