/*
 * Runs an echo test around UdpSocketSync. Start binds port 7788 on all addresses, joins a
 * multicast group and registers this object as the data handler. Every datagram received is then
 * handed to OnDataRecived, which sends it straight back to its sender. The Send overloads go to
 * the default target, to an "ip:port" string or to a given endpoint. GetDefaultTarget picks the
 * default target from the host's own addresses.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using Quarolia.Utilities;
using Quarolia.Communication.Net;


namespace Quarolia.TestCodes
{
    /// <summary>
    /// UDP同步套接字测试：监听UDP端口7788(定义在内部)，将接收到的数据包回送给发送端。
    /// 默认发送目标的UDP端口为7787(定义在内部)
    /// </summary>
    public class TestUdpSocketSync: IDataEvent<UdpSocketSync>, IDataAction<UdpSocketSync>
    {
        private const int UDP_SERVER_PORT = 7788; //在运行后监听
        private const int UDP_CLIENT_PORT = 7787; //数据发送到这里

        private UdpSocketSync _udp;

        public UdpSocketSync Udp
        {
            get { return _udp; }
        }
        EndPoint m_BindTarget;
        private EndPoint m_DefaultTarget;

        /// <summary>
        /// 接收数据包 (客户端)
        /// </summary>
        public long TotalPacksByRecv { get { return _udp.TotalPacksByRecv; } }

        /// <summary>
        /// 发送数据大小 (服务端)
        /// </summary>
        public long TotalBytesBySend { get { return _udp.TotalBytesBySend; } }

        /// <summary>
        /// The socket is created only by Start, so until Start runs Udp is null and Stop,
        /// ClearSubtotal, SendToSelf and the Send overloads throw.
        /// </summary>
        public TestUdpSocketSync()
        {

        }

        /// <summary>
        /// 启动 
        /// </summary>
        public void Start()
        {
            m_BindTarget = new IPEndPoint(IPAddress.Any, UDP_SERVER_PORT);
            // This loopback target is replaced by GetDefaultTarget's result on the next step.
            m_DefaultTarget = new IPEndPoint(IPAddress.Loopback, UDP_CLIENT_PORT);

            //绑定端口时选择任意IP 端口7788 默认广播目标ip地址 
            m_DefaultTarget = GetDefaultTarget(UDP_CLIENT_PORT);

            //以防我们再次点击Start按钮
            if (_udp != null)
            {
                // A second Start disposes the earlier socket first, so port 7788 can be bound
                // again.
                _udp.Dispose();
                _udp = null;
            }

            // A SocketException here, such as the port already being in use, lets the socket go and
            // reaches the caller.
            try
            {
                _udp = new UdpSocketSync();

                //设置外部数据处理方法
                _udp.OnDataEventHandle = this;

                //可选 支持Multicast
                _udp.JoinMemberShip(IPAddress.Parse("239.0.77.88"));

                //可选 设置广播目标地址
                _udp.DefaultTarget = m_DefaultTarget as IPEndPoint; 

                //创建套接字（广播允许）绑定到任何ip终结点（本地端口）
                _udp.CreateUdpSocket(UDP_SERVER_PORT);

                //开始工作
                _udp.Start();
            }
            catch (SocketException)
            {
                // The half-built socket is disposed and the field cleared before the exception is
                // rethrown, so a failed Start leaves Udp null.
                _udp.Dispose();
                _udp = null;
                throw;
            }
        }

        public void Stop()
        {
            // Calling this before Start, or twice in a row, throws because _udp is null.
            _udp.Stop();
            _udp.Dispose();
            _udp = null;
        }

        public void RecvXXX()
        {
            // Only waits about a second in 1 ms sleeps and does not touch the socket.
            for (int i = 0; i < 1000; i++)
            {
                Thread.Sleep(1);
            }
        }

        public void ClearSubtotal()
        {
            _udp.ClearSubtotal();
        }

        public void SendToSelf(byte[] buff)
        {
            _udp.SendTo(buff, buff.Length);
        }
      
        
        #region 实现IDataEvent, IDataAction数据收发接口
            /// <summary>
            /// Echoes the received bytes to the remote host with a synchronous send and reports all
            /// dataSize bytes as handled.
            /// </summary>
            public int OnDataRecived(EndPoint remoteHost, byte[] dataBuff, int dataSize)
            {
                //Process received data
                _udp.SendToSync(dataBuff, dataSize, remoteHost);
                return dataSize;
            }

            public int OnDataSended(EndPoint remoteHost, byte[] dataBuff, int dataSize)
            {
                return dataSize;
            }

            public void Send(byte[] dataBuff, int dataSize)
            {
                _udp.SendTo(dataBuff, dataSize, m_DefaultTarget); //根据m_DefaultTarget参数广播发送数据
            }

            public void Send(byte[] dataBuff, int dataSize, string clientIp)
            {
                //短ip必须指定端口号
                string[] p = clientIp.Split(':');
                _udp.SendTo(dataBuff, dataSize, new IPEndPoint(IPAddress.Parse(p[0]), int.Parse(p[1])));
            }

            public void Send(byte[] dataBuff, int dataSize, EndPoint clientEP)
            {
                _udp.SendTo(dataBuff, dataSize, clientEP);
            }

        #endregion

        //
        // default target to broadcast data  用于广播数据的默认目标
        //

        private static EndPoint GetDefaultTarget(int port)
        {
            IPEndPoint defaultTarget = new IPEndPoint(IPAddress.Parse("192.168.0.255"), port);
            // An empty host name makes Dns return the local host's own addresses.
            IPAddress[] ipList = Dns.GetHostAddresses(String.Empty);

            if (ipList.Length > 0)
            {
                //1) find ip begin from 192.168.0
                foreach (IPAddress ip in ipList)
                {
                    if (!ip.IsIPv6LinkLocal)
                    {
                        byte[] ipBytes = ip.GetAddressBytes();
                        if (ipBytes[0] == 192 && ipBytes[1] == 168 && ipBytes[2] == 0)
                        {
                            return new IPEndPoint(ip, port);
                        }
                    }
                }

                //2) find ip begin from 192 or 172 or 10

                foreach (IPAddress ip in ipList)
                {
                    if (!ip.IsIPv6LinkLocal)
                    {
                        byte[] ipBytes = ip.GetAddressBytes();
                        if (ipBytes[0] == 192 || ipBytes[0] == 172 || ipBytes[0] == 10)
                        {
                            ipBytes[3] = 255;
                            defaultTarget = new IPEndPoint(System.BitConverter.ToUInt32(ipBytes, 0), port);
                            return new IPEndPoint(ip, port);
                        }
                    }
                }
            }

            //3) fall back to loopback
            defaultTarget = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);
            
            return defaultTarget;
        }
    }
}
