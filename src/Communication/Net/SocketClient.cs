/*
 * Wraps one IPv4 TCP socket for either side of a connection. An accepted socket is handed in
 * through a constructor or AssginSocket, while the client side calls Create and then Connect or
 * ConnectAsyn. Once connected, PostReceive keeps at most one BeginReceive outstanding, and
 * ReceiveCallback passes each chunk to OnDataEventHandle and then reposts. Send starts an
 * asynchronous send whose SendCallback reports completion through OnDataSended, while SendDirect
 * sends on the caller's thread. m_WorkingStatus gates connecting, receiving and sending. Failures
 * close the socket through CloseSocket, which raises OnDisConnected and leaves cs_NotCreated, so
 * Create or AssginSocket must run before the client is used again.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.Diagnostics;

namespace Quarolia.Communication.Net
{
    /// <summary>
    /// 通信套接字。注意：管理容器应重载 OnDataSended 来判断是否删除发送队列中的数据块。
    /// </summary>
    public class SocketClient : IDisposable
    {
        [System.CLSCompliant(false)]
        public enum WorkingStatusConst : ushort
        {
            cs_NotCreated = 0x8000,//套接字未创建。  
            cs_Created = 0x0000,//已创建，尚未连接。  
            cs_NotConnected = 0x0001,//已创建，尚未连接。  
            cs_Connecting = 0x0002,//正在连接。  
            cs_Connected = 0x0004,//已创建、且已连接。  
            cs_DisConnecting = 0x0008,//正在断开。  
            cs_SilentMoment = 0x0010,//静默期。  
            cs_IsDisposed = 0x8000     //被删除。不可被设置或非系统引用。  
        }
        public enum DestroyPolicyConst : Int16
        {
            dpc_InWhiteNameList = 1, //永生
            dpc_Normal = 0, //正常
            dpc_InvalidSocket = -1, //无效套接字
            dpc_InvalidSubNet = -2, //无效子网
            dpc_InBlackNameList = -3,//永世不得超生
        }

        /// <summary>
        /// Winsock 错误码
        /// </summary>
        private const int WINSOCK_ERROR_WSAENOTSOCK = 10038;
        private const int WINSOCK_ERROR_WSAEDESTADDRREQ = 10039;
        private const int WINSOCK_ERROR_WSAEADDRINUSE = 10048;
        private const int WINSOCK_ERROR_WSAENETUNREACH = 10051;
        private const int WINSOCK_ERROR_WSAENETRESET = 10052;
        private const int WINSOCK_ERROR_WSAECONNRESET = 10054;
        private const int WINSOCK_ERROR_WSAECONNREFUSED = 10061;

        /// <summary>
        /// The live socket. Create, CloseSocket and the send error paths replace it or set it to
        /// null, and ReceiveCallback compares a completed receive's socket against it to ignore
        /// receives from an older socket.
        /// </summary>
        private System.Net.Sockets.Socket m_sck;
        /// <summary>
        /// Connect and ConnectAsyn need cs_NotConnected. PostReceive, Send and SendDirect need
        /// cs_Connected. CloseSocket always leaves cs_NotCreated.
        /// </summary>
        private WorkingStatusConst m_WorkingStatus;
        private DestroyPolicyConst m_DestroyPolicy;
        private EndPoint m_RemoteEndPoint;
        private bool m_AutoConnect;
        /// <summary>
        /// Number of upcoming connect calls to skip. ConnectCallback sets it after certain failed
        /// connects, and each Connect or ConnectAsyn call made while it is positive lowers it by
        /// one and returns without connecting.
        /// </summary>
        private int m_SilentRemainMoment;
        /// <summary>
        /// Either 0 or 1, so that at most one BeginReceive is outstanding. It is cleared only by
        /// ReceiveCallback just before reposting, or by Create and AssginSocket.
        /// </summary>
        private int m_PostReceivingCount;
        private bool m_Disposed;
        private string m_ClientId;
        private System.Object m_ClientTag;

        private long m_TotalPacksByRecv;
        private long m_TotalPacksBySend;
        private long m_TotalBytesByRecv;
        private long m_TotalBytesBySend;
        /// <summary>
        /// Counts sends that have started but not yet finished. It is raised when a send starts,
        /// lowered in SendCallback or on failure, and reset to 0 by Create, AssginSocket and each
        /// connect.
        /// </summary>
        private long m_TotalPacksInSending;

        private DateTime _TimeConnected;
        /// <summary>
        /// Updated on each completed receive, each completed asynchronous send and each SendDirect
        /// call.
        /// </summary>
        private DateTime _TimeLastAction;

        /// <summary>
        /// 状态接口
        /// </summary>
        [System.CLSCompliant(false)]
        public WorkingStatusConst ConnectionStatus
        {
            get { return m_WorkingStatus; }
            set
            {
                // Outside code may still set any other value. For example, setting
                // cs_DisConnecting makes the next CloseSocket skip both OnDisConnected and closing
                // the socket, although it still drops the reference.
                if (value == WorkingStatusConst.cs_Connecting || value == WorkingStatusConst.cs_Connected)
                {
                    throw new Exception("不允许在 SocketClient 外部更改其状态到 cs_Connecting、或 cs_Connected");
                }
                m_WorkingStatus = value;
            }
        }
        /// <summary>
        /// 状态接口
        /// </summary>
        [System.ComponentModel.Description("套结字销毁策略（供容器使用）")]
        public DestroyPolicyConst DestroyPolicy
        {
            get { return m_DestroyPolicy; }
            set { m_DestroyPolicy = value; }
        }
        /// <summary>
        /// 客户端唯一标识
        /// </summary>
        [System.ComponentModel.Description("客户端ID,默认 IP:Port。管理容器可以重新设置这个值。")]
        public string ClientId
        {
            get { return m_ClientId; }
            set { m_ClientId = value; }
        }
        /// <summary>
        /// 客户 tag
        /// </summary>
        [System.ComponentModel.Description("客户Tag，提供给<客户化>代码使用")]
        public System.Object ClientTag
        {
            get { return m_ClientTag; }
            set { m_ClientTag = value; }
        }
        /// <summary>
        /// 远程端点
        /// </summary>
        public System.Net.EndPoint RemoteEndPoint
        {
            get { return m_RemoteEndPoint; }
        }
        /// <summary>
        /// 本地端点
        /// </summary>
        public System.Net.EndPoint LocalEndPoint
        {
            get
            {
                if (m_sck != null)
                {
                    return m_sck.LocalEndPoint;
                }
                return null;
            }
        }
        /// <summary>
        /// 通信套接字
        /// </summary>
        public System.Net.Sockets.Socket sck
        {
            get { return m_sck; }
            internal set { m_sck = value; }
        }
        /// <summary>
        /// 自动连接
        /// </summary>
        public bool AutoConnect
        {
            get { return m_AutoConnect; }
            set { m_AutoConnect = value; }
        }
        /// <summary>
        /// 正在接受的套接字数目。 0，完成；1,正在接受；
        /// </summary>
        public int PostReceivingCount
        {
            get { return m_PostReceivingCount; }
        }
        public long TotalPacksByRecv
        {
            get { return m_TotalPacksByRecv; }
            internal set { m_TotalPacksByRecv = value; }
        }
        public long TotalPacksBySend
        {
            get { return m_TotalPacksBySend; }
            internal set { m_TotalPacksBySend = value; }
        }
        public long TotalBytesByRecv
        {
            get { return m_TotalBytesByRecv; }
            internal set { m_TotalBytesByRecv = value; }
        }
        public long TotalBytesBySend
        {
            get { return m_TotalBytesBySend; }
            internal set { m_TotalBytesBySend = value; }
        }
        public long TotalPacksInSending
        {
            get { return m_TotalPacksInSending; }
        }

        public bool CanSending
        {
            get
            {
                if (m_sck == null)
                {
                    return false;
                }
                // Poll's timeout is in microseconds, so this waits up to 0.3 ms for the socket to
                // be able to take more data without blocking.
                return m_sck.Poll(300, SelectMode.SelectWrite);
            }
        }

        #region 构造
        /// <summary>
        /// 构造一个以后创建的连接
        /// </summary>
        public SocketClient()
            : this((IDataEvent<SocketClient>)null) { }
        public SocketClient(IDataEvent<SocketClient> onDataEventHandle)
            : this(onDataEventHandle, null) { }
        /// <summary>
        /// Leaves the client in cs_NotCreated with no socket, so Create must run before Connect or
        /// ConnectAsyn will act.
        /// </summary>
        public SocketClient(IDataEvent<SocketClient> onDataEventHandle, IConnectionEvent<SocketClient> onConnectionEventHandle)
        {
            m_ClientId = null;
            m_AutoConnect = false;
            m_PostReceivingCount = 0;
            m_sck = null;
            m_WorkingStatus = WorkingStatusConst.cs_NotCreated;
            m_DestroyPolicy = DestroyPolicyConst.dpc_Normal;
            m_Disposed = false;
            m_RemoteEndPoint = null;
            m_SilentRemainMoment = 0;

            this.InitializeCounts();
            _TimeConnected = DateTime.Now;
            _TimeLastAction = DateTime.Now;

            OnDataEventHandle = onDataEventHandle;
            OnConnectionEventHandle = onConnectionEventHandle;
        }
        /// <summary>
        /// 构造一个已经存在的连接
        /// </summary>
        /// <param name="sck"></param>
        public SocketClient(System.Net.Sockets.Socket sck) :
            this(sck, null) { }
        public SocketClient(System.Net.Sockets.Socket sck, IDataEvent<SocketClient> onDataEventHandle) :
            this(sck, onDataEventHandle, null) { }
        /// <summary>
        /// Treats the socket as already connected and raises OnConnected at once, but it posts no
        /// receive, so the caller must call PostReceive to start reading. A null socket throws at
        /// the RemoteEndPoint read.
        /// </summary>
        public SocketClient(System.Net.Sockets.Socket sck, IDataEvent<SocketClient> onDataEventHandle, IConnectionEvent<SocketClient> onConnectionEventHandle)
        {
            m_ClientId = null;

            this.InitializeCounts();
            _TimeConnected = DateTime.Now;
            _TimeLastAction = DateTime.Now;

            OnDataEventHandle = onDataEventHandle;
            OnConnectionEventHandle = onConnectionEventHandle;

            m_sck = sck;
            m_RemoteEndPoint = sck.RemoteEndPoint;
            m_AutoConnect = false;
            m_PostReceivingCount = 0;
            m_SilentRemainMoment = 0;
            m_WorkingStatus = WorkingStatusConst.cs_Connected;
            m_DestroyPolicy = DestroyPolicyConst.dpc_Normal;
            m_Disposed = false;

            if (this.OnConnectionEventHandle != null)
            {
                this.OnConnectionEventHandle.OnConnected(this, sck.RemoteEndPoint);
            }
        }
        #endregion

        #region 数据事件定义与接口
        /// <summary>
        /// 数据事件接口（数据接收、数据发送）
        /// </summary>
        public IDataEvent<SocketClient> OnDataEventHandle;
        #endregion

        #region 连接事件定义与接口
        /// <summary>
        /// 连接状态事件接口（连接、断开）
        /// </summary>
        public IConnectionEvent<SocketClient> OnConnectionEventHandle;
        #endregion

        ~SocketClient()
        {
            // Finalization also goes through CloseSocket, so a client dropped while it still holds
            // a socket raises OnDisConnected on the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Close, 实际上是调用Dispose(true) 而已
        /// </summary>
        public void Close()
        {
            // Unlike Dispose(), this leaves the finalizer registered. When the finalizer later
            // runs, CloseSocket finds no socket and does nothing.
            Dispose(true);
        }

        #region 套接字管理
        /// <summary>
        /// 创建Winsock通信套接字（并关闭以前的）
        /// </summary>
        public void Create()
        {
            // This is the same per-instance lock that CloseSocket, AssginSocket and
            // Connect(EndPoint) take, so another thread cannot run those while the socket is being
            // swapped.
            Monitor.Enter(this);
            if (this.m_sck != null)
            {
                try
                {
                    // Closing the previous socket here raises no OnDisConnected, unlike
                    // CloseSocket. A receive still pending on that socket is ignored by
                    // ReceiveCallback, because the socket no longer matches m_sck.
                    this.m_sck.Close();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("SocketClient::Create() 关闭以前的Socket时出错：" + ex.Message);
                }
                finally
                {
                    this.m_sck = null;
                    this.m_WorkingStatus = WorkingStatusConst.cs_NotCreated;
                }
            }

            //创建
            try
            {
                this.m_WorkingStatus = WorkingStatusConst.cs_NotCreated;
                this.m_sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this.m_sck.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.m_sck.Blocking = true;
                // cs_NotConnected is the state that Connect and ConnectAsyn require. If creation
                // fails, the status stays cs_NotCreated and both of them refuse to connect.
                this.m_WorkingStatus = WorkingStatusConst.cs_NotConnected;
            }
            catch (SocketException ex)
            {
                this.m_sck = null;
                this.m_WorkingStatus = WorkingStatusConst.cs_NotCreated;
                Trace.WriteLine("SocketClient::Create() 创建socket时出错：" + ex.Message);
            }
            finally
            {
                // Clearing the silence count lets the first connect after Create go ahead at once,
                // even if a refused connect had set it to 10.
                m_SilentRemainMoment = 0;
                this.m_TotalPacksInSending = 0;
                // The receive chain of a connection that dropped ended with the flag still set.
                this.m_PostReceivingCount = 0;
            }
            Monitor.Exit(this);
        }

        /// <summary>
        /// 将客户初接收到的套接字赋予SocketClient
        /// </summary>
        /// <param name="sck"></param>
        public bool AssginSocket(System.Net.Sockets.Socket sck)
        {
            Monitor.Enter(this);
            // Clearing m_Disposed lets a disposed instance take a new accepted socket. The byte
            // and packet totals carry over from earlier connections.
            this.m_sck = sck;
            this.m_RemoteEndPoint = sck.RemoteEndPoint;
            this.m_AutoConnect = false;
            this.m_Disposed = false;
            this.m_PostReceivingCount = 0;
            this.m_SilentRemainMoment = 0;
            this.m_TotalPacksInSending = 0;
            this.m_WorkingStatus = WorkingStatusConst.cs_Connected;
            if (this.OnConnectionEventHandle != null)
            {
                // OnConnected runs with the lock held and before the first receive is posted, so
                // the handler sees the connection before any OnDataRecived for it.
                this.OnConnectionEventHandle.OnConnected(this, sck.RemoteEndPoint);
            }
            Monitor.Exit(this);

            this.PostReceive();
            // Always reports true. A failure to post the first receive shows up as OnDisConnected
            // instead, through PostReceive calling CloseSocket.
            return true;
        }
        /// <summary>
        /// Raises OnDisConnected and then closes the socket, at most once per socket. A nested
        /// call, such as a handler calling Close on the same thread while the lock is held, sees
        /// cs_DisConnecting and skips the event. That nested call's finally then nulls m_sck, so
        /// the outer call's second null check skips Close. Afterwards the socket is null and the
        /// status is cs_NotCreated on every path.
        /// </summary>
        private void CloseSocket()
        {
            try
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_sck != null) //socket数据传送结束后必须关闭它
                    {
                        if (this.m_WorkingStatus != WorkingStatusConst.cs_DisConnecting)
                        {
                            this.m_WorkingStatus = WorkingStatusConst.cs_DisConnecting;
                            if (this.OnConnectionEventHandle != null)
                            {
                                this.OnConnectionEventHandle.OnDisConnected(this, this.m_RemoteEndPoint);
                            }
                            if (this.m_sck != null) //避免 BeginConnect 操作失败后 false 值造成干扰
                            {
                                this.m_sck.Close();
                            }
                        }
                    }
                }
                catch (SocketException ex)
                {
                    Trace.WriteLine("SocketClient::CloseSocket(): 关闭socket时SocketException出错：" + ex.Message);
                }
                catch (ObjectDisposedException ex)
                {
                    Trace.WriteLine("SocketClient::CloseSocket(): 关闭socket时ObjectDisposedException出错：" + ex.Message);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("SocketClient::CloseSocket(): 关闭socket时出错：" + ex.Message);
                }
                finally
                {
                    m_sck = null;
                    this.m_WorkingStatus = WorkingStatusConst.cs_NotCreated;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        #endregion

        #region Socket通信

        /// <summary>
        /// 连接 Connect 服务器。返回连接成功否... ...（等待完成）
        /// </summary>
        /// <param name="hostName">host name</param>
        /// <param name="port">port of host</param>
        /// <returns></returns>
        public bool Connect(string hostName, int port)
        {
            // Only an empty id is filled in, so later connects to another host keep the first
            // host:port.
            if (string.IsNullOrEmpty(m_ClientId))
            {
                m_ClientId = string.Format("{0}:{1}", hostName, port);
            }
            // A host name is resolved to its first IPv4 address, as the socket is IPv4; a literal
            // IP address resolves to itself.
            EndPoint remoteHostAddr = new IPEndPoint(Array.Find(Dns.GetHostAddresses(hostName), a => a.AddressFamily == AddressFamily.InterNetwork), port);
            // If the name has no IPv4 address, Array.Find yields null and the IPEndPoint
            // constructor above throws ArgumentNullException before any connect is attempted.
            return Connect(remoteHostAddr);
        }
        /// <summary>
        /// 连接 Connect 服务器。返回连接成功否... ...（等待完成）
        /// </summary>
        /// <param name="remoteHostAddr">服务器地址</param>
        /// <returns></returns>
        public bool Connect(EndPoint remoteHostAddr)
        {
            // The silence count is checked before the status, so a call made while the client is
            // not ready still uses up one skipped attempt.
            if (this.m_SilentRemainMoment > 0)
            {
                //还在静默期
                this.m_SilentRemainMoment--;
                return false;
            }

            // Requires Create to have run. After a successful connect or a CloseSocket the status
            // is something else, so false is returned without connecting.
            if (this.m_WorkingStatus != WorkingStatusConst.cs_NotConnected)
            {
                return false;
            }

            try
            {
                Monitor.Enter(this);
                try
                {
                    this.m_sck.Blocking = true;
                    this.m_WorkingStatus = WorkingStatusConst.cs_Connecting;
                    this.m_TotalPacksInSending = 0;
                    // Blocks the calling thread, with the lock held, until the connect succeeds or
                    // fails.
                    m_sck.Connect(remoteHostAddr);
                    this.m_WorkingStatus = WorkingStatusConst.cs_Connected;
                    this.m_RemoteEndPoint = this.m_sck.RemoteEndPoint;
                    if (this.OnConnectionEventHandle != null)
                    {
                        this.OnConnectionEventHandle.OnConnected(this, this.m_sck.RemoteEndPoint);
                    }
                    // Starts the receive chain that ReceiveCallback keeps going for as long as the
                    // connection lasts.
                    this.PostReceive();
                }
                catch (SocketException se)
                {
                    this.m_WorkingStatus = WorkingStatusConst.cs_NotConnected;
                    Trace.WriteLine(se.Message);
                    // A failed connect goes back to cs_NotConnected so that a later Connect can
                    // retry, and the exception reaches the caller. False is therefore returned
                    // only by the early checks above.
                    throw se;
                }

            }
            finally
            {
                Monitor.Exit(this);
            }

            return (this.m_WorkingStatus == WorkingStatusConst.cs_Connected);
        }

        /// <summary>
        /// 异步连接服务器
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="port"></param>
        public void ConnectAsyn(string hostName, int port)
        {
            if (string.IsNullOrEmpty(m_ClientId))
            {
                m_ClientId = string.Format("{0}:{1}", hostName, port);
            }
            // A connect already in progress, a client that has not been created or is already
            // connected, and a missing socket all return here without doing anything.
            if (this.m_WorkingStatus == WorkingStatusConst.cs_Connecting)
            {
                return;
            }

            if (this.m_WorkingStatus != WorkingStatusConst.cs_NotConnected)
            {
                return;
            }

            if (this.m_sck == null)
            {
                return;
            }

            // During silence each call only counts down. For example, after a refused connect sets
            // 10, the next ten calls return here and the eleventh calls BeginConnect.
            if (m_SilentRemainMoment > 0)
            {
                m_SilentRemainMoment--;
                Trace.WriteLine(string.Format("{0} 尝试与 {1}的连接静默中 {2} ...", DateTime.Now, m_ClientId, m_SilentRemainMoment));
                return;
            }

            // The status is set before BeginConnect, so a second call made meanwhile returns at
            // the cs_Connecting check. It goes back to cs_NotConnected only in ConnectCallback or
            // in the catch below.
            this.m_WorkingStatus = WorkingStatusConst.cs_Connecting;
            try
            {
                this.m_sck.Blocking = false;
                this.m_sck.BeginConnect(hostName, port, new AsyncCallback(ConnectCallback), new StateObject<SocketClient>(this, this.m_sck));
            }
            catch (SocketException se)
            {
                this.m_WorkingStatus = WorkingStatusConst.cs_NotConnected;
                Trace.WriteLine("ConnectAsyn()出错：" + se.Message);
            }
        }

        /// <summary>
        /// 异步连接响应
        /// </summary>
        /// <param name="ar"></param>
        internal static void ConnectCallback(IAsyncResult ar)
        {

            // Runs when BeginConnect completes. On success it resets the counters, marks the
            // client connected, raises OnConnected and starts receiving. On failure it returns to
            // cs_NotConnected and keeps the socket, so a later ConnectAsyn can try again on the
            // same client.
            StateObject<SocketClient> s = (StateObject<SocketClient>)ar.AsyncState;
            SocketClient remoteCli = s.remoteClient;
            System.Net.Sockets.Socket sck = s.workSocket;

            try
            {
                sck.EndConnect(ar);
                // Back to blocking, as after Connect, so that SendDirect sends all its bytes.
                sck.Blocking = true;
                remoteCli.m_TotalPacksInSending = 0;
                remoteCli.m_SilentRemainMoment = 0;
                remoteCli.m_WorkingStatus = WorkingStatusConst.cs_Connected;
                if (remoteCli.OnConnectionEventHandle != null)
                {
                    remoteCli.OnConnectionEventHandle.OnConnected(remoteCli, sck.RemoteEndPoint);
                }
                remoteCli.PostReceive();
            }
            catch (ObjectDisposedException obe)
            {
                Trace.WriteLine("ConnectCallback()发现套接字已经关闭" + obe.ToString());
                remoteCli.m_WorkingStatus = WorkingStatusConst.cs_NotConnected;
            }
            catch (SocketException se)
            {
                remoteCli.m_WorkingStatus = WorkingStatusConst.cs_NotConnected;

                // The error picks how many later connect calls are skipped: 10 after a refusal, 60
                // when the network is unreachable and 5 after a timeout. For other errors the
                // count stays 0, since ConnectAsyn only begins a connect when the count is 0.
                if (se.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    Trace.WriteLine(string.Format("ConnectCallback() 连接{0}被拒绝，进入较长静默期...", remoteCli.m_ClientId));
                    remoteCli.m_SilentRemainMoment = 10;
                }
                else if (se.SocketErrorCode == SocketError.NetworkUnreachable)
                {
                    Trace.WriteLine(string.Format("ConnectCallback() 连接{0}发现网络不可达，进入较长静默期...", remoteCli.m_ClientId));
                    remoteCli.m_SilentRemainMoment = 60;
                }
                else if (se.SocketErrorCode == SocketError.TimedOut)
                {
                    Trace.WriteLine(string.Format("ConnectCallback() 连接{0}超时，进入较短静默期...", remoteCli.m_ClientId));
                    remoteCli.m_SilentRemainMoment = 5;
                }
                else
                {
                    Trace.WriteLine(string.Format("ConnectCallback()出错：SocketExceptionErrorCode={0}, {1}", se.SocketErrorCode, se.ToString()));
                }
                //  如果异步连接出错，不能强行关闭 socket，因为这样容器中队列将不能接收处理。
            }
            finally
            {
                s = null;
                remoteCli = null;
                sck = null;
            }
        }
        /// <summary>
        /// 异步接收数据. 注意首先要挂号一个接收，在接收回调函数中再挂号。
        /// </summary>
        public void PostReceive()
        {
            // Called after each connect, by AssginSocket and by ReceiveCallback after each chunk.
            // It does nothing unless there is a socket in cs_Connected.
            if (this.m_sck == null
                || m_WorkingStatus != WorkingStatusConst.cs_Connected)
            {
                return;
            }

            //防止重入。
            if (Interlocked.CompareExchange(ref m_PostReceivingCount, 1, 0) != 0)
            {
                return;
            }

            SocketError se = SocketError.Success;
            try
            {
                // Each receive gets a new StateObject, so the buffer it fills belongs to that
                // receive alone.
                StateObject<SocketClient> state = new StateObject<SocketClient>();
                state.workSocket = this.m_sck;
                state.remoteClient = this;
                this.m_sck.BeginReceive(state.buffer, 0, state.buffer.Length, SocketFlags.None, out se, new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception exc)
            {
                se = SocketError.SocketError;
                Trace.WriteLine(string.Format("PostReceive()出错,准备关闭Socket。{0}", exc.ToString()));
            }
            // Any error code other than Success returned by BeginReceive, or an exception it throws,
            // closes the socket and raises OnDisConnected.
            if (se == SocketError.Success)
            {
                return;
            }
            CloseSocket();
        }
        /// <summary>
        /// 接收完成回调函数
        /// </summary>
        /// <param name="ar"></param>
        static unsafe void ReceiveCallback(IAsyncResult ar)
        {
            // On data, copies the h received bytes into a new array and raises OnDataRecived, then
            // clears the flag and posts the next receive. The next chunk is therefore read only
            // after the handler returns. A count of 0, an error code, or an exception from
            // EndReceive (which leaves h at 0) closes the client.
            StateObject<SocketClient> state = (StateObject<SocketClient>)ar.AsyncState;
            SocketClient remoteClient = state.remoteClient;
            System.Net.Sockets.Socket remoteSocket = state.workSocket;

            SocketError se = SocketError.Success;
            int h = 0;
            try
            {
                h = remoteSocket.EndReceive(ar, out se);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format(
                    "ReceiveCallback()运行时错误：SocketErrorCode={0},\r\n{1}", se, exc));
            }
            // A receive on a socket that has since been closed or replaced by Create must not
            // touch the client's current connection.
            if (remoteSocket != remoteClient.m_sck)
            {
                return;
            }

            if (se == SocketError.Success)
            {
                // An empty successful receive also counts as one packet, because the totals are
                // updated before the h check.
                remoteClient.TotalBytesByRecv += h;
                remoteClient.TotalPacksByRecv++;

                remoteClient._TimeLastAction = DateTime.Now;

                if (h > 0)
                {
                    if (remoteClient.OnDataEventHandle != null)
                    {
                        // Gives the handler an array of exactly h bytes. For example, 20 bytes
                        // read into a larger state buffer arrive as a 20-byte array, with 20 also
                        // passed as the length argument.
                        byte[] buf = new byte[h];
                        fixed (byte* b = &buf[0])
                        {
                            System.Runtime.InteropServices.Marshal.Copy(state.buffer, 0, (IntPtr)b, buf.Length);
                        }
                        remoteClient.OnDataEventHandle.OnDataRecived(remoteClient.RemoteEndPoint, buf, h);
                    }
                    if (remoteClient != null)
                    {
                        Interlocked.Exchange(ref remoteClient.m_PostReceivingCount, 0);
                        remoteClient.PostReceive();
                    }
                    remoteClient = null;
                }
                else
                {
                    // A successful receive of zero bytes means the peer closed its side. Close
                    // runs CloseSocket, which raises OnDisConnected.
                    remoteClient.Close();
                }

            }
            else
            {
                //关闭连接
                remoteClient.Close();
            }
        }

        /// <summary>
        /// The string is encoded as ASCII, so characters outside ASCII are sent as '?' bytes. The
        /// connection checks happen in the two-argument Send.
        /// </summary>
        public void Send(ref String data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            byte[] send_buff = System.Text.Encoding.ASCII.GetBytes(data);
            Send(send_buff, send_buff.Length);
        }
        /// <summary>
        /// 客户端，发送数据到服务端
        /// </summary>
        /// <param name="data"></param>
        public void Send(byte[] data)
        {
            if (this.m_WorkingStatus != WorkingStatusConst.cs_Connected)
            {
                return;
            }
            if (data == null || data.Length == 0) 
            {
                return;
            }
            Send(data, data.Length);
        }
        /// <summary>
        /// 客户端，发送数据到服务端
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataSize"></param>
        public unsafe void Send(byte[] data, int dataSize)
        {
            // Copies the payload into a new per-send buffer before calling BeginSend, so the
            // caller may reuse data as soon as this returns. Completion is handled in
            // SendCallback.
            if (this.m_sck == null)
            {
                return;
            }
            if (this.m_WorkingStatus != WorkingStatusConst.cs_Connected)
            {
                return;
            }
            if (data == null || data.Length == 0 || dataSize == 0)
            {
                return;
            }
            StateObject<SocketClient> state = new StateObject<SocketClient>(this, m_sck, dataSize);
            fixed (byte* b = &state.buffer[0])
            {
                // Sends the smallest of dataSize, data.Length and the state buffer's length. For
                // example, a dataSize of 150 with a 100-byte array sends 100 bytes, provided the
                // buffer holds at least 100.
                dataSize = Math.Min(dataSize, data.Length);
                dataSize = Math.Min(dataSize, state.buffer.Length);
                System.Runtime.InteropServices.Marshal.Copy(data,
                    0, (IntPtr)b, dataSize);
            }

            try
            {
                // Matched by the decrement in SendCallback, or in the catch below when BeginSend throws.
                Interlocked.Increment(ref this.m_TotalPacksInSending);

                this.m_sck.BeginSend(state.buffer, 0, dataSize, SocketFlags.None, new AsyncCallback(SendCallback), state);

            }
            catch (ObjectDisposedException obe)
            {
                // A socket that is already disposed is only dropped: the status stays cs_Connected
                // and no OnDisConnected is raised. The other failures below close through
                // CloseSocket and so raise it.
                Interlocked.Decrement(ref this.m_TotalPacksInSending);
                this.m_sck = null;
                Trace.WriteLine("SocketClient::Send()时Socket已经关闭：" + obe.ToString());
            }
            catch (SocketException se)
            {
                Interlocked.Decrement(ref this.m_TotalPacksInSending);
                CloseSocket();
                Trace.WriteLine("SocketClient::Send()出错SocketException：" + se.ToString());
            }
            catch (NullReferenceException nu)
            {
                Interlocked.Decrement(ref this.m_TotalPacksInSending);
                CloseSocket();
                Trace.WriteLine("SocketClient::Send()出错NullReferenceException：" + nu.ToString());
            }
            catch (ArgumentOutOfRangeException fe)
            {
                Interlocked.Decrement(ref this.m_TotalPacksInSending);
                CloseSocket();
                Trace.WriteLine("SocketClient::Send()出错ArgumentOutOfRangeException：" + fe.ToString());
            }
            catch (Exception ex)
            {
                Interlocked.Decrement(ref this.m_TotalPacksInSending);
                CloseSocket();
                Trace.WriteLine("SocketClient::Send()出错Exception：" + ex.ToString());
            }
        }

        /// <summary>
        /// 客户端/服务器，发送数据到服务端/客户端
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataSize"></param>
        public void SendDirect(byte[] data, int dataSize)
        {
            // Unlike Send, nothing is copied and no OnDataSended is raised. The bytes go out on
            // the caller's thread before this returns.
            if (this.m_sck == null)
            {
                return;
            }
            if (this.m_WorkingStatus != WorkingStatusConst.cs_Connected)
            {
                return;
            }
            if (data == null || data.Length == 0 || dataSize == 0)
            {
                return;
            }

            this._TimeLastAction = DateTime.Now;
            try
            {
                // The in-flight count covers the blocking call. It is lowered in finally on every
                // path, including exceptions that propagate to the caller.
                Interlocked.Increment(ref m_TotalPacksInSending);
                this.m_sck.Send(data, dataSize, SocketFlags.None);
                // Totals are updated only when Send returns without throwing.
                this.m_TotalBytesBySend += dataSize;
                this.m_TotalPacksBySend += 1;
            }
            catch (ObjectDisposedException obe)
            {
                this.m_sck = null;
                Trace.WriteLine("SocketClient::SendDirect()时可能Socket已经关闭：" + obe.ToString());
            }
            catch (SocketException se)
            {
                CloseSocket();
                Trace.WriteLine("SocketClient::SendDirect()时Socket异常：" + se.ToString());
            }
            catch (NullReferenceException)
            {
                CloseSocket();
            }
            catch (ArgumentOutOfRangeException)
            {
                CloseSocket();
            }
            finally
            {
                Interlocked.Decrement(ref this.m_TotalPacksInSending);
            }
        }

        /// <summary>
        /// Completes a send started by Send. It adds the sent byte count to the totals, lowers the
        /// in-flight count, and passes the state buffer and count to OnDataSended with a null
        /// endpoint. A send of zero bytes, a disposed socket or a connection reset disposes the
        /// whole client; other socket errors are only logged.
        /// </summary>
        static void SendCallback(IAsyncResult ar)
        {
            StateObject<SocketClient> state = null;
            SocketClient remoteClient = null;
            Socket remoteSocket = null;
            try
            {
                state = (StateObject<SocketClient>)ar.AsyncState;
                remoteClient = state.remoteClient;
                remoteSocket = state.workSocket;
                SocketError se;
                int h = remoteSocket.EndSend(ar, out se);

                Interlocked.Add(ref remoteClient.m_TotalBytesBySend, h);
                Interlocked.Increment(ref remoteClient.m_TotalPacksBySend);
                Interlocked.Decrement(ref remoteClient.m_TotalPacksInSending);

                remoteClient._TimeLastAction = System.DateTime.Now;

                if (h > 0)
                {
                    if (remoteClient.OnDataEventHandle != null)
                    {
                        remoteClient.OnDataEventHandle.OnDataSended(null, state.buffer, h);
                    }
                }
                else
                {
                    remoteClient.Dispose();
                }
            }
            catch (ObjectDisposedException )
            {
                remoteClient.Dispose();
                remoteClient = null;
            }
            catch (SocketException se)
            {
                if (se.ErrorCode == WINSOCK_ERROR_WSAECONNRESET)
                {
                    remoteClient.Dispose();
                    remoteClient = null;
                }
                else
                {
                    Trace.WriteLine("SocketClient::SendCallback()的错误必须处理：" + se.ToString());
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("SendCallback()出错：" + exc.ToString());
            }
            finally
            {
                state = null;
                remoteClient = null;
                remoteSocket = null;
            }
        }
        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Only the constructors call this, so the totals persist across Create and AssginSocket.
        /// </summary>
        private void InitializeCounts()
        {
            this.m_TotalPacksByRecv = 0;
            this.m_TotalPacksBySend = 0;
            this.m_TotalBytesByRecv = 0;
            this.m_TotalBytesBySend = 0;
            this.m_TotalPacksInSending = 0;
        }

        /// <summary>
        /// CloseSocket does nothing once the socket is gone, so a second call only sets m_Disposed
        /// again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            CloseSocket();
            m_Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps CloseSocket from running a second time on the
            // finalizer thread.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
