/*
 * Call CreateUdpSocket before Start; JoinMemberShip may come before or after it. Stop closes the
 * socket, which ends the receive loop, and leaves m_sck null, so a restart needs CreateUdpSocket
 * again. ClearSubtotal resets the three traffic counters.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Quarolia.Communication.Net
{
    /// <summary>
    /// 同步UDP套接字：后台线程以阻塞方式接收报文并交给 OnDataEventHandle，发送在调用者线程中完成
    /// </summary>
    public class UdpSocketSync : IDisposable
    {
        private Socket m_sck;
        private Thread m_RecvThread;
        private IPAddress m_MulticastGroup;
        private const int m_RecvBuffLength = 1500;

        private long m_TotalPacksByRecv, m_TotalBytesBySend, m_TotalPacksBySend;

        /// <summary>
        /// 通信层面的事务处理句柄
        /// </summary>
        public IDataEvent<UdpSocketSync> OnDataEventHandle;

        /// <summary>
        /// 默认发送目标
        /// </summary>
        public IPEndPoint DefaultTarget { get; set; }

        public long TotalPacksByRecv { get { return m_TotalPacksByRecv; } }
        public long TotalBytesBySend { get { return m_TotalBytesBySend; } }
        public long TotalPacksBySend { get { return m_TotalPacksBySend; } }

        /// <summary>
        /// 加入一个多播群组。套接字尚未创建时，在 CreateUdpSocket 中加入
        /// </summary>
        public bool JoinMemberShip(IPAddress groupAddress)
        {
            // Stored first so CreateUdpSocket can join later; in that case false means the join
            // was deferred.
            m_MulticastGroup = groupAddress;
            if (m_sck == null)
                return false;
            try
            {
                m_sck.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(groupAddress));
            }
            catch (SocketException)
            {
                //无法绑定到多播地址会引发异常：WSAEADDRNOTAVAIL
            }
            // True even if AddMembership threw, so it reports that a socket existed, not that the
            // join succeeded.
            return true;
        }

        /// <summary>
        /// 创建套接字（广播允许）并绑定到任何ip的本地端口
        /// </summary>
        public bool CreateUdpSocket(int localPort)
        {
            m_sck = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // ReuseAddress must be set before Bind to affect it.
            m_sck.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_sck.EnableBroadcast = true;
            m_sck.Bind(new IPEndPoint(IPAddress.Any, localPort));

            if (m_MulticastGroup != null)
            {
                JoinMemberShip(m_MulticastGroup);
            }
            return true;
        }

        public void Start()
        {
            m_RecvThread = new Thread(RecvThreadRoute);
            m_RecvThread.Name = "UdpSocketSync.RecvThreadRoute";
            m_RecvThread.IsBackground = true;
            // The socket is passed as thread state, so the loop keeps its reference after Stop
            // clears m_sck. CreateUdpSocket must run first.
            m_RecvThread.Start(m_sck);
        }

        public void Stop()
        {
            if (m_sck != null)
            {
                // Closing unblocks ReceiveFrom with an exception, which ends the receive thread.
                m_sck.Close();
                m_sck = null;
            }
        }

        private void RecvThreadRoute(object state)
        {
            Socket sck = (Socket)state;
            // One buffer serves every datagram, so a handler that keeps data past its call must
            // copy it first.
            byte[] buff = new byte[m_RecvBuffLength];
            try
            {
                while (true)
                {
                    // Reset each time because ReceiveFrom overwrites it with the sender's
                    // endpoint.
                    EndPoint remoteEp = new IPEndPoint(IPAddress.Any, 0);
                    int size = sck.ReceiveFrom(buff, ref remoteEp);
                    m_TotalPacksByRecv++;

                    // Read once so that Dispose clearing the field between the test and the call
                    // can't lead to a null call.
                    var handle = OnDataEventHandle;
                    if (handle != null)
                    {
                        // Runs on the receive thread, so the next datagram waits until it returns.
                        // Its result is ignored.
                        handle.OnDataRecived(remoteEp, buff, size);
                    }
                }
            }
            catch (SocketException)
            {
                // Stop closed the socket.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void SendTo(byte[] data, int dataSize)
        {
            // DefaultTarget must be set, or Socket.SendTo throws ArgumentNullException.
            SendTo(data, dataSize, DefaultTarget);
        }

        public void SendTo(byte[] data, int dataSize, EndPoint remoteEP)
        {
            m_sck.SendTo(data, dataSize, SocketFlags.None, remoteEP);
            // Counters move only after a send returns, so failed sends are not counted.
            m_TotalBytesBySend += dataSize;
            m_TotalPacksBySend++;
        }

        public void SendToSync(byte[] data, int dataSize, EndPoint remoteEP)
        {
            SendTo(data, dataSize, remoteEP);
        }

        public void ClearSubtotal()
        {
            m_TotalPacksByRecv = 0;
            m_TotalBytesBySend = 0;
            m_TotalPacksBySend = 0;
        }

        public void Dispose()
        {
            Stop();
            OnDataEventHandle = null;
        }
    }
}
