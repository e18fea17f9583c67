/*
 * Sends and receives UDP datagrams. CreateUdpSocket configures and binds the socket, can join a
 * multicast group through WSAJoinLeaf, and prepares one reusable receive args; Start then launches
 * the send thread and posts the first receive. SendTo wraps the caller's buffer in a
 * SocketAsyncEventArgs from m_FreeQueue and queues it on m_SendQueue. SendThreadRoute dequeues and
 * sends it, and Udp_OnSendCompleted returns it to m_FreeQueue. Received datagrams and completed
 * sends are reported to OnDataEventHandle, and traffic counters are kept. m_sckStatus gates
 * sending and delivery, and Stop or Dispose closes the socket, which ends the receive chain and
 * the send loop.
 */
using System;
using System.Net;
using System.Net.Sockets;

using System.Linq;

using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using Quarolia.Communication.Common;

using Quarolia.Extensions;

namespace Quarolia.Communication.Net
{
#pragma warning disable 3021
  /// <summary>
  /// 无连接性通信类，发送的报文经由队列在后台线程中发出，异步对象从对象池中复用，能有效的减少CPU的浪费
  /// </summary>
  public class UdpSocket : IDataAction<UdpSocket>, IDisposable
  {
    #region && 成员变量

    /// <summary>
    /// Control code passed to IOControl while the socket is created.
    /// </summary>
    private const int SIO_UDP_CONNRESET = -1744830452;

    private Socket m_sck;

    /// <summary>
    /// Becomes vssWorking only after CreateUdpSocket succeeds and vssNothing on Stop; SendTo,
    /// PostReceive and event delivery all check it.
    /// </summary>
    private QuaroliaSocketStatus m_sckStatus = QuaroliaSocketStatus.vssNothing;

    /// <summary>
    /// m_DefaultTarget is where SendTo sends when no endpoint is given, and m_DefaultBind holds the
    /// last bind address.
    /// </summary>
    private EndPoint m_DefaultBind = null, m_DefaultTarget = null;
    private IPAddress m_DefaultMultcastGroup = null;
    #region 发送相关

    private System.Threading.Thread _SendThread = null;

    /// <summary>
    /// 从内存池中取出来的socket异步对象将返回给这里，使这部分对象获得将从此复用
    /// </summary>
    private SocketAsyncEventArgsQueue m_FreeQueue = null;
    /// <summary>
    /// 放入此队列中的socket异步对象进入发送缓冲队列中，等待自动发送
    /// </summary>
    private SocketAsyncEventArgsQueue m_SendQueue = null;

    #endregion

    #region 接收相关

    /// <summary>
    /// One args object serves every receive and its buffer is m_RecvBuff, so each OnDataRecived
    /// call gets the same array, which the next datagram overwrites.
    /// </summary>
    private SocketAsyncEventArgs m_RecvArgs;
    /// <summary>
    /// Size of the single receive buffer, so no datagram is reported with more bytes than this.
    /// </summary>
    private const int m_RecvBuffLength = 1500;
    private byte[] m_RecvBuff;

    #endregion

    /// <summary>
    /// 校验统计值
    /// </summary>
    private long m_TotalPacksByRecv, m_TotalBytesByRecv, m_TotalBytesBySend, m_TotalPacksBySend, m_TotalPacksRequestSend;

    /// <summary>
    /// 通信层面的事务处理句柄
    /// </summary>
    public IDataEvent<UdpSocket> OnDataEventHandle;

    /// <summary>
    /// SetLastError lets a failed join be read back through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("Ws2_32.dll", EntryPoint = "WSAJoinLeaf", SetLastError = true)]
    private static extern IntPtr WSAJoinLeaf(IntPtr sck, IntPtr name, int nameLen, IntPtr lpCallerData, IntPtr lpCalleeData, IntPtr lpSQOS, IntPtr lpGQOS, Int32 dwFlags);

    #endregion

    #region && 构造函数 与 属性

    /// <summary>
    /// 校验计数：接收报文据数量
    /// </summary>
    public long TotalPacksByRecv
    {
      get { return m_TotalPacksByRecv; }
      set { m_TotalPacksByRecv = value; }
    }
    /// <summary>
    /// 校验计数：接收报文据大小
    /// </summary>
    public long TotalBytesByRecv
    {
      get { return m_TotalBytesByRecv; }
      set { m_TotalBytesByRecv = value; }
    }
    /// <summary>
    /// 校验计数：发送报文据大小
    /// </summary>
    public long TotalBytesBySend
    {
      get { return m_TotalBytesBySend; }
      set { m_TotalBytesBySend = value; }
    }
    /// <summary>
    /// 校验计数：已发送报文数量
    /// </summary>
    public long TotalPacksBySend
    {
      get { return m_TotalPacksBySend; }
      set { m_TotalPacksBySend = value; }
    }
    /// <summary>
    /// 校验计数：已请求发送报文数量
    /// </summary>
    public long TotalPacksRequestSend
    {
      get { return m_TotalPacksRequestSend; }
      set { m_TotalPacksRequestSend = value; }
    }

    /// <summary>
    /// 默认服务端
    /// </summary>
    public EndPoint DefaultTarget { get { return m_DefaultTarget; } set { m_DefaultTarget = value; } }

    /// <summary>
    /// 获取本机IP地址
    /// </summary>
    public EndPoint LocalEndPoint
    {
      get
      {
        // Null before creation and after Stop.
        if (m_sck != null)
          return m_sck.LocalEndPoint;
        return null;
      }
    }

    /// <summary>
    /// 获取当前的工作状态
    /// </summary>
    [CLSCompliant(false)]
    public SocketClient.WorkingStatusConst WorkingStatus
    {
      get
      {
        // Any existing socket counts as connected; only a missing one reports NotCreated.
        if (m_sck == null)
          return SocketClient.WorkingStatusConst.cs_NotCreated;
        return SocketClient.WorkingStatusConst.cs_Connected;
      }
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    public UdpSocket() : this(null, null, null) { }

    /// <summary>
    /// 构造函数
    /// </summary>
    public UdpSocket(EndPoint defaultTarget) : this(defaultTarget, null, null) { }

    /// <summary>
    /// 构造函数
    /// </summary>
    public UdpSocket(EndPoint defaultTarget, IPAddress multicastGroupAddr)
      : this(defaultTarget, multicastGroupAddr, null)
    {
    }
    /// <summary>
    /// 构造函数
    /// </summary>
    public UdpSocket(EndPoint defaultTarget, IPAddress multicastGroupAddr, EndPoint defaultBindingEndPoint)
    {
      m_DefaultTarget = defaultTarget;
      m_DefaultMultcastGroup = multicastGroupAddr;
      m_DefaultBind = defaultBindingEndPoint;
      m_sckStatus = QuaroliaSocketStatus.vssNothing;

      //构造当前可用socket对象的连接池
      m_FreeQueue = new SocketAsyncEventArgsQueue(31);
      for (int i = 0; i < m_FreeQueue.Capacity; i++)
      {
        var ae = new SocketAsyncEventArgs();
        ae.UserToken = this;
        ae.Completed += new EventHandler<SocketAsyncEventArgs>(Udp_OnSendCompleted);
        m_FreeQueue.Enqueue(ae);
      }
      //construct the send queue with the autoResetEvent
      m_SendQueue = new SocketAsyncEventArgsQueue(31, 0, new AutoResetEvent(false));
    }
    #endregion

    #region && 公共方法

    /// <summary>
    /// 根据本地端口号创建UDPSocket
    /// </summary>
    /// <param name="nLocalPort"></param>
    /// <returns></returns>
    public bool CreateUdpSocket(int nLocalPort)
    {
      // Binds to port nLocalPort on every local address.
      return CreateUdpSocket(new IPEndPoint(IPAddress.Any, nLocalPort));
    }

    /// <summary>
    /// 根据本地网段和端口号创建UDPSocket
    /// </summary>
    /// <param name="sLocalAddr"></param>
    /// <param name="nLocalPort"></param>
    /// <returns></returns>
    public bool CreateUdpSocket(string sLocalAddr, int nLocalPort)
    {
      // An empty address or the loopback text also binds to every address, not only loopback.
      if (string.IsNullOrEmpty(sLocalAddr) || sLocalAddr == "127.0.0.1")
      {
        m_DefaultBind = new IPEndPoint(IPAddress.Any, nLocalPort);
      }
      else
      {
        m_DefaultBind = new IPEndPoint(IPAddress.Parse(sLocalAddr), nLocalPort);
      }
      return CreateUdpSocket(m_DefaultBind);
    }

    /// <summary>
    /// 根据网络端口创建UDPSocket，并绑定接收远程客户端的传输
    /// </summary>
    /// <param name="bindAddr">网络端口。如果为NULL则绑定到任何符合条件的端口上（任意客户端地址任意端口）</param>
    /// <returns></returns>
    public bool CreateUdpSocket(EndPoint bindAddr)
    {
      m_DefaultBind = bindAddr;
      try
      {
        m_sck = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        m_sck.UseOnlyOverlappedIO = true;
        m_sck.Blocking = false;//设置为非阻塞模式
        // ReuseAddress, together with ExclusiveAddressUse set to false, lets other sockets bind
        // the same port.
        m_sck.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
        m_sck.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, true);

        // Datagrams carry the IP don't-fragment flag, so ones larger than the path allows are not
        // split into fragments.
        m_sck.DontFragment = true;
        m_sck.EnableBroadcast = true;
        m_sck.ExclusiveAddressUse = false;
        // A TTL of 5 limits how many router hops a datagram survives.
        m_sck.Ttl = 5;
        m_sck.ReceiveBufferSize = 20 * 1024;//设定缓冲区20K
        m_sck.SendBufferSize = 10 * 1024;

        byte[] InValue = new byte[4];
        byte[] OutValue = new byte[4];
        InValue[InValue.Length - 1] = 1;
        m_sck.IOControl(SIO_UDP_CONNRESET, InValue, OutValue);

        // Binding comes before the multicast join.
        m_sck.Bind(bindAddr);

        // A group that cannot be joined fails the creation.
        if (m_DefaultMultcastGroup != null && !JoinMemberShip(m_DefaultMultcastGroup))
        {
          // This is caught by the handler below, which closes the socket and rethrows the error
          // wrapped in a plain Exception.
          throw new SocketException((int)SocketError.AddressNotAvailable);
        }

        //开始服务端侦听
        m_RecvBuff = new byte[m_RecvBuffLength];
        m_RecvArgs = new SocketAsyncEventArgs();
        m_RecvArgs.UserToken = this;
        m_RecvArgs.SetBuffer(m_RecvBuff, 0, m_RecvBuff.Length);
        // ReceiveFromAsync needs a RemoteEndPoint. Any:0 accepts datagrams from any sender and is
        // replaced by the actual sender on each receive.
        m_RecvArgs.RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
        m_RecvArgs.Completed += new EventHandler<SocketAsyncEventArgs>(Udp_OnReceiveCompleted);
      }
      catch (SocketException ex)
      {
        // m_sckStatus stays unchanged when creation fails, so it only becomes vssWorking on
        // success. The half-made socket is closed.
        if (m_sck != null)
        {
          m_sck.Close();
          m_sck = null;
        }
        // Callers therefore see System.Exception with the SocketException as InnerException, not a
        // SocketException.
        throw new Exception(string.Format("CreateUdpSocket()运行时异常:DefaultBind={0},DefaultMultcastGroup={1}",
          m_DefaultBind,
          m_DefaultMultcastGroup), ex);
      }
      // Reached only when every step above succeeded.
      m_sckStatus = QuaroliaSocketStatus.vssWorking;
      return true;
    }

    /// <summary>
    /// 启动UDPSocket
    /// </summary>
    /// <returns></returns>
    public bool Start()
    {
      // Each Start creates a new send thread, which runs until m_sck becomes null.
      _SendThread = new Thread(SendThreadRoute);//SendThreadRoute
      _SendThread.Name = "SendThreadRoute";
      _SendThread.IsBackground = true;
      _SendThread.Start();
      // The first receive is posted after the send thread is running, and each completion reposts
      // the next.
      PostReceive();
      return true;
    }

    /// <summary>
    /// 停止UDPSocket
    /// </summary>
    /// <returns></returns>
    public bool Stop()
    {
      // The status changes before the close, so from here on SendTo drops new data and receive
      // completions deliver nothing.
      m_sckStatus = QuaroliaSocketStatus.vssNothing;

      if (m_sck != null)
      {
        // Closing aborts the pending receive, whose completion then disposes, and setting m_sck to
        // null ends the send loop.
        m_sck.Close();
        m_sck = null;
      }
      return true;
    }

    /// <summary>
    /// 重启UDPSocket
    /// </summary>
    /// <returns></returns>
    private bool ReStart()
    {
      m_sckStatus = QuaroliaSocketStatus.vssNothing;

      if (m_sck != null)
      {
        m_sck.Close();
        m_sck = null;
        System.Threading.Thread.Sleep(100);
      }

      try
      {
        CreateUdpSocket(m_DefaultBind);
      }
      catch (SocketException)
      {
      }
      Start();

      m_sckStatus = QuaroliaSocketStatus.vssWorking;
      return true;
    }

    /// <summary>
    /// 加入一个多播群组
    /// </summary>
    /// <param name="groupAddress">组播的组播地址</param>
    /// <returns></returns>
    public bool JoinMemberShip(IPAddress groupAddress)
    {
      // Returns false when no socket exists yet or the group cannot be joined.
      if (m_sck == null)
        return false;
      try
      {
        WinsockSockAddr groupSockAddr = new WinsockSockAddr(groupAddress);
        // WSAJoinLeaf returns INVALID_SOCKET (-1) when it fails.
        if (WSAJoinLeaf(
          m_sck.Handle,
          groupSockAddr.PinnedSockAddr,
          Marshal.SizeOf(typeof(WinsockSockAddr.SOCKADDR_IN)),
          IntPtr.Zero,//lpCallerData
          IntPtr.Zero,//lpCalleeData
          IntPtr.Zero,//lpSQOS
          IntPtr.Zero,//lpGQOS
          4) == new IntPtr(-1))//JL_BOTH
        {
          // Turns the last Win32 error into a SocketException, which is caught below so the method
          // returns false.
          throw new SocketException(Marshal.GetLastWin32Error());
        }
      }
      catch (SocketException)
      {
        //无法绑定到多播地址会引发异常：WSAEADDRNOTAVAIL
        return false;
      }
      return true;
    }

    /// <summary>
    /// 离开一个多播群组
    /// </summary>
    /// <param name="groupAddress">组播的组播地址</param>
    /// <returns></returns>
    public bool LeaveMemberShip(IPAddress groupAddress)
    {
      if (m_sck == null)
        return false;
      try
      {
        MulticastOption option = new MulticastOption(groupAddress);
        m_sck.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, option);
      }
      catch (SocketException)
      {
        //无法绑定到多播地址会引发异常：WSAEADDRNOTAVAIL
      }
      // True whenever a socket exists, even if dropping the membership failed.
      return true;
    }

    /// <summary>
    /// 往指定端口发送报文（全程同步）
    /// </summary>
    /// <param name="data"></param>
    /// <param name="remoteEP"></param>
    public void SendToSync(byte[] data, int dataSize, EndPoint remoteEP)
    {
      // Bypasses the queue and the status check and blocks in Socket.SendTo. The bytes it reports
      // as sent are added to the counter, and a remoteEP that is not an IPEndPoint becomes null.
      Interlocked.Add(ref m_TotalBytesBySend, m_sck.SendTo(data, dataSize, SocketFlags.None, remoteEP as IPEndPoint));
    }

    /// <summary>
    /// 发送数据流
    /// </summary>
    /// <param name="data"></param>
    public void SendTo(byte[] data, int dataSize)
    {
      // Uses m_DefaultTarget, which is null unless a constructor or DefaultTarget set it.
      SendTo(data, dataSize, m_DefaultTarget);
    }

    /// <summary>
    /// 发送数据流
    /// </summary>
    /// <param name="clientEP"></param>
    /// <param name="data"></param>
    public void SendTo(byte[] data, int dataSize, EndPoint remoteEP)
    {
      // While not working, data is dropped without error.
      if (m_sckStatus == QuaroliaSocketStatus.vssNothing)
      {
        return;
      }

      this.m_TotalPacksRequestSend++;

      // When the pool is empty a new args is made. It joins the pool once its send completes, so
      // the pool can grow past 31.
      var ae = m_FreeQueue.Dequeue();
      if (ae == null)
      {
        ae = new SocketAsyncEventArgs();
        ae.UserToken = this;
        ae.Completed += new EventHandler<SocketAsyncEventArgs>(Udp_OnSendCompleted);
      }
      ae.RemoteEndPoint = remoteEP;
      // The args refers to the caller's array without copying it, so the caller must leave the
      // array unchanged until the send completes.
      ae.SetBuffer(data, 0, dataSize);
      m_SendQueue.Enqueue(ae);

      // With more than two sends waiting, the caller sleeps about a millisecond, which slows
      // producers that outrun the send thread.
      if (m_SendQueue.Count > 2)
      {
        System.Threading.Thread.Sleep(1);
      }
    }

    #endregion

    #region && 私有方法

    /// <summary>
    /// socket 异步环境中监听客户端，读取报文
    /// </summary>
    private void PostReceive()
    {
      // Once stopped, the receive chain ends here by disposing.
      if (m_sckStatus == QuaroliaSocketStatus.vssNothing || m_sck == null)
      {
        Dispose();
        return;
      }

      try
      {
        // False means the receive finished synchronously and Completed will not fire, so the
        // result is delivered here and the loop posts again; true hands the result to
        // Udp_OnReceiveCompleted.
        while (!m_sck.ReceiveFromAsync(m_RecvArgs))
        {
          if (m_RecvArgs.BytesTransferred > 0)
          {
            FireToEventHandle(m_RecvArgs.RemoteEndPoint, m_RecvArgs.Buffer, m_RecvArgs.BytesTransferred);
          }
        }
      }
      catch (NullReferenceException)
      {
        // Any of these exceptions disposes the object, which stops both receiving and sending.
        Dispose();
      }
      catch (ObjectDisposedException)
      {
        Dispose();
      }
      catch (SocketException)
      {
        Dispose();
      }
    }

    /// <summary>
    /// 发送数据流
    /// </summary>
    /// <param name="ae"></param>
    /// <returns></returns>
    private void InvokeSend(SocketAsyncEventArgs ae)
    {
      if (m_sckStatus == QuaroliaSocketStatus.vssNothing || m_sck == null)
      {
        Dispose();
        return;
      }

      try
      {
        // On synchronous completion Completed is not raised, so the handler is called here to
        // count, report and recycle the args.
        if (!m_sck.SendToAsync(ae))
        {
          Udp_OnSendCompleted(this, ae);
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine(string.Format("UdpSocket::InvokeSend,Error:{0}", ex));
      }
    }

    private void FireToEventHandle(EndPoint ep, byte[] buffer, int bytesTransferred)
    {
      // Nothing is counted or delivered once stopped.
      if (m_sckStatus == QuaroliaSocketStatus.vssNothing)
      {
        return;
      }

      this.m_TotalPacksByRecv++;
      this.m_TotalBytesByRecv += bytesTransferred;

      // A missing handler causes a NullReferenceException, and every handler exception is
      // swallowed, so one failing callback does not end receiving.
      try
      {
        OnDataEventHandle.OnDataRecived(ep, buffer, bytesTransferred);
      }
      catch (NullReferenceException)
      {
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// 发送数据包报文的流程
    /// </summary>
    private void SendThreadRoute()
    {
      // Runs until Stop or Dispose sets m_sck to null.
      while (m_sck != null)
      {
        // The one-second timeout lets the loop recheck m_sck. Its result is not needed because
        // Dequeue returns null when the queue is empty.
        m_SendQueue.WaitOne(TimeSpan.FromSeconds(1));

        var ae = m_SendQueue.Dequeue();
        if (ae != null)
        {
          // InvokeSend sends the given size only, and traces any error, including a socket that
          // Stop has just closed. Udp_OnSendCompleted then counts the bytes, tells the handler,
          // clears the buffer so the pool holds no caller array, and returns the args to the pool.
          InvokeSend(ae);

          // Counted even when the send failed.
          m_TotalPacksBySend++;
        }
      }

      // This only clears the field; Start creates a fresh thread.
      _SendThread = null;
    }

    /// <summary>
    /// 收到数据包
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Udp_OnReceiveCompleted(object sender, SocketAsyncEventArgs e)
    {
      // Only successful receives are delivered.
      if (e.SocketError == SocketError.Success)
      {
        FireToEventHandle(e.RemoteEndPoint, e.Buffer, e.BytesTransferred);
      }

      switch (e.SocketError)
      {
        // These errors arrive after the socket is closed, so the chain stops instead of reposting.
        case SocketError.OperationAborted:
        case SocketError.Shutdown://在关闭套接口后接受操作。
          Dispose();
          break;
        // IOPending posts nothing further.
        case SocketError.IOPending:
          break;
        // Success and all other errors repost, so one failed datagram does not stop receiving.
        default:
          PostReceive();
          break;
      }
    }

    /// <summary>
    /// 消息发送完毕
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Udp_OnSendCompleted(object sender, SocketAsyncEventArgs e)
    {
      // Args without a buffer skip counting and the callback and go straight back to the pool.
      if (e.Buffer != null)
      {
        Interlocked.Add(ref this.m_TotalBytesBySend, e.BytesTransferred);
        // The callback fires only while working and with a handler set.
        if (m_sckStatus == QuaroliaSocketStatus.vssWorking && OnDataEventHandle != null)
        {
          try
          {
            OnDataEventHandle.OnDataSended(e.RemoteEndPoint, e.Buffer, e.BytesTransferred);
          }
          catch (SocketException ex)
          {
            // Every SocketException from the handler ends here with no further action.
            switch (ex.SocketErrorCode)
            {
              case SocketError.NetworkUnreachable:
              case SocketError.HostUnreachable:
                break;
            }
          }
        }

        e.SetBuffer(null, 0, 0);
      }
      // Returned to the free pool in every case that reaches this line.
      m_FreeQueue.Enqueue(e);
    }
    #endregion


    #region 扩展方法
    /// <summary>
    /// 发送数据流
    /// </summary>
    /// <param name="dataBuff"></param>
    /// <param name="dataSize"></param>
    public void Send(byte[] dataBuff, int dataSize)
    {
      SendTo(dataBuff, dataSize);
    }

    /// <summary>
    /// 发送数据流
    /// </summary>
    /// <param name="dataBuff"></param>
    /// <param name="dataSize"></param>
    /// <param name="clientEp"></param>
    public void Send(byte[] dataBuff, int dataSize, EndPoint clientEP)
    {
      SendTo(dataBuff, dataSize, clientEP);
    }

    /// <summary>
    /// 发送数据流
    /// </summary>
    /// <param name="dataBuff"></param>
    /// <param name="dataSize"></param>
    /// <param name="clientEp"></param>
    public void Send(byte[] dataBuff, int dataSize, string clientIp)
    {
      // Expects "address:port" and splits at each colon; without a colon, p[1] throws
      // IndexOutOfRangeException.
      string[] p = clientIp.Split(':');
      var ip = new IPEndPoint(IPAddress.Parse(p[0]), p[1].ToDbInt());

      SendTo(dataBuff, dataSize, ip);
    }
    #endregion

    /// <summary>
    /// 打印出断言本实例
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return string.Format("UdpSocket(Bind {0},Target {1})", m_DefaultBind, m_DefaultTarget);
    }

    #region IDisposable 成员
    // Dispose() calls Dispose(true)
    protected virtual void Dispose(bool disposing)
    {
      // Stop closes the socket and sets the status to vssNothing.
      Stop();

      m_sck = null;
      // With the handler detached, late completions report to no one.
      OnDataEventHandle = null;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }

#pragma warning restore 3021
}
