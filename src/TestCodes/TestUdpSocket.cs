/*
 * Drives a UdpSocket for manual tests: Start binds it to port 7700 on all local addresses, picks a
 * default target on port 7701 and registers this object as its data event handler, after which the
 * Send overloads, the counters and ClearSubtotoal go through the socket. Stop and the members that
 * read _udp need a prior Start, since they use _udp without a null check.
 */
using System;
using System.Diagnostics;

using System.Net;
using System.Net.Sockets;

using Quarolia.Communication.Net;

namespace Quarolia.TestCodes
{
	public class TestUdpSocket : IDataEvent<UdpSocket>, IDataAction<UdpSocket>
	{
		
		const int UDP_SERVER_PORT = 7700;
		const int UDP_CLIENT_PORT = 7701;
		
		UdpSocket _udp;
		EndPoint m_BindTarget;
		EndPoint m_DefaultTarget;

		public UdpSocket Udp
		{
			get { return _udp; }
		}
		public long TotalPacksByRecv
		{
			get { return _udp.TotalPacksByRecv; }
		}
		public long TotalBytesBySend
		{
			get { return _udp.TotalBytesBySend; }
		}

		public TestUdpSocket()
		{ 
		}
		

		/// <summary>
		/// Nothing else creates _udp.
		/// </summary>
		public void Start()
		{
			m_BindTarget = new IPEndPoint(IPAddress.Any, UDP_SERVER_PORT);
			m_DefaultTarget = new IPEndPoint(IPAddress.Parse("192.168.144.253"), UDP_CLIENT_PORT);

			m_DefaultTarget = GetDefaultTarget(UDP_CLIENT_PORT);

			// A repeated Start disposes the previous socket before building a new one.
			if (_udp != null)
			{
				_udp.Dispose();
				_udp = null;
			}

			// A SocketException from creating or starting the socket is swallowed, leaving _udp
			// set to an instance that may not be bound or started.
			try
			{
				_udp = new UdpSocket();
				_udp.OnDataEventHandle = this;
				_udp.DefaultTarget = m_DefaultTarget;

				_udp.CreateUdpSocket(m_BindTarget);
				_udp.Start();
			}
			catch (System.Net.Sockets.SocketException)
			{
			}
		}
	  
		public void Stop()
		{
			_udp.Stop();
			_udp.Dispose();
			_udp = null;
		}

		public void ClearSubtotoal()
		{ 
			_udp.TotalBytesByRecv = 0;
			_udp.TotalBytesBySend = 0;
			_udp.TotalPacksByRecv = 0;
			_udp.TotalPacksBySend = 0;
		}

		private static EndPoint GetDefaultTarget(int port)
		{
			
			IPEndPoint broadcust = new IPEndPoint(IPAddress.Parse("192.168.0.255"), port);
			IPAddress[] ips = Dns.GetHostAddresses(string.Empty);

			if (ips.Length > 0)
			{
				foreach (IPAddress ip in ips)
				{
					if (!ip.IsIPv6LinkLocal)
					{
						byte[] p = ip.GetAddressBytes();
						if (p[0] == 0xC0 && p[1] == 0xA8 && p[2] == 0x00)
						{
							return new IPEndPoint(ip, port);
						}
					}
				}

			   
				foreach (IPAddress ip in ips)
				{
					if (!ip.IsIPv6LinkLocal)
					{
						byte[] p = ip.GetAddressBytes();
						if (p[0] == 0xC0 || p[0] == 0xAC || p[0] == 0x0A)
						{
							p[3] = 0xFF;
							broadcust = new IPEndPoint(BitConverter.ToUInt32(p, 0), port);
							return new IPEndPoint(ip, port);
						}
					}
				}
			}
			broadcust = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);

			return broadcust;

		}

		public int OnDataRecived(EndPoint remoteHost, byte[] dataBuff, int dataSize)
		{
			return dataSize;
		}

		public int OnDataSended(EndPoint remoteHost, byte[] dataBuff, int dataSize)
		{
			return dataSize;
		}

		public void Send(byte[] dataBuff, int dataSize)
		{
			_udp.SendTo(dataBuff, dataSize, this.m_DefaultTarget);
		}

		public void Send(byte[] dataBuff, int dataSize, string clientIp)
		{
			_udp.Send(dataBuff, dataSize, clientIp);
		}

		public void Send(byte[] dataBuff, int dataSize, EndPoint clientEP)
		{
			_udp.SendTo(dataBuff, dataSize, clientEP);
		}
	}
}
