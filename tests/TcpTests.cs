/*
 * Drives the library's TCP client and daemon over loopback. A shared Handler records connects,
 * disconnects, received bytes and completed sends, and each test checks one behaviour of
 * SocketClient or TcpDaemonBase by waiting on those records. Callbacks arrive on socket threads,
 * so the tests use events with timeouts or the WaitFor poll rather than reading state at once.
 * Ports come from binding port 0, so the tests can run side by side.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quarolia.Communication.Net;
using Xunit;

namespace Quarolia.Tests
{
    public class TcpTests
    {
        /// <summary>
        /// Connection and data handler for either side; on the server it hands each new client
        /// itself as the data handler.
        /// </summary>
        class Handler : IConnectionEvent<SocketClient>, IDataEvent<SocketClient>
        {
            /// <summary>
            /// Filled from socket callback threads while the test reads it, so both sides lock on
            /// the list itself.
            /// </summary>
            public readonly List<byte> Received = new List<byte>();
            public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();
            public readonly ManualResetEventSlim DisConnected = new ManualResetEventSlim();
            public int Sended;

            public bool OnConnected(SocketClient host, EndPoint remoteEp)
            {
                // On the daemon this makes the same Handler receive data for every accepted
                // client; on the client it points the connection back at this handler.
                host.OnDataEventHandle = this;
                Connected.Set();
                return true;
            }
            public bool OnDisConnected(SocketClient host, EndPoint remoteEp)
            {
                DisConnected.Set();
                return true;
            }
            public int OnDataRecived(EndPoint remoteHost, byte[] dataBuff, int dataSize)
            {
                lock (Received) { for (int i = 0; i < dataSize; i++) Received.Add(dataBuff[i]); }
                return dataSize;
            }
            public int OnDataSended(EndPoint remoteHost, byte[] dataBuff, int dataSize)
            {
                // Counts completed send calls, not bytes; the test waits for this to reach 2.
                Interlocked.Increment(ref Sended);
                return dataSize;
            }
        }

        /// <summary>
        /// Lets the OS pick a free port by binding port 0, then releases it so the caller can bind
        /// or probe that port.
        /// </summary>
        internal static int FreePort(IPAddress address)
        {
            var listener = new TcpListener(address, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool WaitFor(System.Func<bool> condition)
        {
            // Polls at most 100 times with 50 ms sleeps, about five seconds, then checks once more
            // so a condition met during the last sleep still counts.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void ClientAndDaemonExchangeDataAndDisconnect()
        {
            int port = FreePort(IPAddress.Loopback);
            var server = new Handler();
            var daemon = new TcpDaemonBase(port, IPAddress.Loopback, server);
            daemon.Start();

            var client = new Handler();
            var sck = new SocketClient(client, client);
            bool connected = false;
            // The daemon may not accept connections right after Start, so connecting is retried up
            // to 50 times. Create is called on each attempt for a fresh socket, and a refused
            // attempt sleeps 50 ms.
            for (int i = 0; i < 50 && !connected; i++)
            {
                sck.Create();
                try { connected = sck.Connect("localhost", port); }
                catch (SocketException) { Thread.Sleep(50); }
            }
            Assert.True(connected);
            // Connected is already set when Connect returns, so a synchronous connect raises
            // OnConnected before returning; the server side still needs a wait.
            Assert.True(client.Connected.IsSet);
            Assert.True(server.Connected.Wait(5000));

            sck.Send(new byte[] { 1, 2, 3 });
            string text = "ab";
            sck.Send(ref text);
            // Both queued sends must complete before SendDirect writes, so the seven bytes arrive
            // in the asserted order: 1, 2, 3, then 'a' and 'b', then 4, 5.
            Assert.True(WaitFor(() => client.Sended == 2));
            sck.SendDirect(new byte[] { 4, 5 }, 2);

            Assert.True(WaitFor(() => { lock (server.Received) return server.Received.Count == 7; }));
            Assert.Equal(new byte[] { 1, 2, 3, (byte)'a', (byte)'b', 4, 5 }, server.Received.ToArray());

            sck.Close();
            // On the client, Close raises OnDisConnected before it returns; the server notices the
            // drop later, so that check needs a wait.
            Assert.True(client.DisConnected.IsSet);
            Assert.True(server.DisConnected.Wait(5000));
            daemon.Stop();
            // After Stop, the port no longer accepts connections.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));
        }

        [Fact]
        public void DaemonStartOnAPortInUseThrows()
        {
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            try
            {
                var daemon = new TcpDaemonBase(((IPEndPoint)taken.LocalEndpoint).Port, IPAddress.Loopback);
                // Binding a port that is already in use surfaces from Start as a SocketException.
                Assert.Throws<SocketException>(() => daemon.Start(System.TimeSpan.Zero));
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void ClientReceivesAgainAfterThePeerDropsAndItReconnects()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new Handler();
            var sck = new SocketClient(client, client);
            try
            {
                sck.Create();
                Assert.True(sck.Connect("127.0.0.1", port));
                // The accepted peer is closed at once, so the client must see the disconnect
                // before the same SocketClient is reused.
                listener.AcceptSocket().Close();
                Assert.True(client.DisConnected.Wait(5000));

                // Create and Connect are called again on the same object; receiving the byte 9
                // afterwards shows that receiving was set up again for the new socket.
                sck.Create();
                Assert.True(sck.Connect("127.0.0.1", port));
                using (var peer = listener.AcceptSocket())
                {
                    peer.Send(new byte[] { 9 });
                    Assert.True(WaitFor(() => { lock (client.Received) return client.Received.Count == 1; }));
                }
            }
            finally
            {
                sck.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectAsynLeavesTheSocketBlockingForSendDirect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var sck = new SocketClient();
            sck.Create();
            sck.ConnectAsyn("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (var peer = listener.AcceptSocket())
            {
                Assert.True(WaitFor(() => sck.ConnectionStatus == SocketClient.WorkingStatusConst.cs_Connected));
                // The asynchronous connect must leave the socket in blocking mode, and SendDirect
                // then writes the two bytes directly.
                Assert.True(sck.sck.Blocking);
                sck.SendDirect(new byte[] { 1, 2 }, 2);
                peer.ReceiveTimeout = 5000;
                Assert.Equal(2, peer.Receive(new byte[4]));
                // SendDirect does not count toward TotalPacksInSending, which stays 0.
                Assert.Equal(0, sck.TotalPacksInSending);
            }
            sck.Close();
            listener.Stop();
        }

        [Fact]
        public void ConnectWhereNothingListensThrowsAndLeavesNotConnected()
        {
            int port = FreePort(IPAddress.Loopback);
            var sck = new SocketClient();
            sck.Create();
            // A synchronous connect to a closed port throws and leaves the status at
            // cs_NotConnected.
            Assert.Throws<SocketException>(() => sck.Connect("127.0.0.1", port));
            Assert.Equal(SocketClient.WorkingStatusConst.cs_NotConnected, sck.ConnectionStatus);
        }

        [Fact]
        public void RefusedConnectAsynSilencesTheNextTenConnects()
        {
            int port = FreePort(IPAddress.Loopback);
            var sck = new SocketClient();
            sck.Create();
            sck.ConnectAsyn("127.0.0.1", port);
            Assert.True(WaitFor(() => sck.ConnectionStatus == SocketClient.WorkingStatusConst.cs_NotConnected));
            // The extra pause gives the failed asynchronous connect time to finish its handling
            // before the synchronous calls start.
            Thread.Sleep(200);

            // After the refused ConnectAsyn, ten Connect calls return false without throwing; the
            // eleventh throws SocketException like an ordinary refused connect.
            for (int i = 0; i < 10; i++)
            {
                Assert.False(sck.Connect("127.0.0.1", port));
            }
            Assert.Throws<SocketException>(() => sck.Connect("127.0.0.1", port));
        }
    }
}
