// The tests call the TestCodes wrappers as a build without DEBUG does.
#undef DEBUG
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quarolia.Communication.Net;
using Quarolia.TestCodes;
using Xunit;

namespace Quarolia.Tests
{
    public class UdpTests
    {
        /// <summary>
        /// Collects each datagram as a copy of exactly dataSize bytes, since the receive buffer can
        /// be longer than the datagram; Sended sums the bytes reported by send callbacks.
        /// </summary>
        class Received : IDataEvent<UdpSocket>
        {
            public readonly BlockingCollection<byte[]> Data = new BlockingCollection<byte[]>();
            public int OnDataRecived(EndPoint remoteHost, byte[] dataBuff, int dataSize)
            {
                Data.Add(dataBuff.Take(dataSize).ToArray());
                return dataSize;
            }
            public int Sended;
            /// <summary>
            /// Uses Interlocked because send completions arrive on a socket thread while the test
            /// reads the total.
            /// </summary>
            public int OnDataSended(EndPoint remoteHost, byte[] dataBuff, int dataSize) { Interlocked.Add(ref Sended, dataSize); return dataSize; }
        }

        /// <summary>
        /// Binds to loopback port 0 so the OS picks the port, fails the test if creation fails, and
        /// then starts receiving.
        /// </summary>
        static UdpSocket Open(Received handler)
        {
            var udp = new UdpSocket();
            udp.OnDataEventHandle = handler;
            Assert.True(udp.CreateUdpSocket(new IPEndPoint(IPAddress.Loopback, 0)));
            udp.Start();
            return udp;
        }

        [Fact]
        public void TwoSocketsExchangeDatagramsBothWays()
        {
            Received onA = new Received(), onB = new Received();
            using (UdpSocket a = Open(onA), b = Open(onB))
            {
                // A size of 3 limits the datagram to the first three bytes, so the trailing 9 is
                // never sent.
                a.SendTo(new byte[] { 1, 2, 3, 9 }, 3, b.LocalEndPoint);
                byte[] got;
                Assert.True(onB.Data.TryTake(out got, 5000));
                Assert.Equal(new byte[] { 1, 2, 3 }, got);

                // The synchronous send is checked the same way in the other direction.
                b.SendToSync(new byte[] { 4, 5 }, 2, a.LocalEndPoint);
                Assert.True(onA.Data.TryTake(out got, 5000));
                Assert.Equal(new byte[] { 4, 5 }, got);

                // Send totals update after completion, so the test spins for up to five seconds
                // until a's three bytes show in both its own counter and the handler's Sended.
                Assert.True(SpinWait.SpinUntil(() => a.TotalBytesBySend == 3 && onA.Sended == 3, 5000));
                // One SendTo counts as one requested and one completed packet on a; b's SendToSync
                // is checked only through what a received.
                Assert.Equal(1, a.TotalPacksBySend);
                Assert.Equal(1, a.TotalPacksRequestSend);
                Assert.Equal(1, b.TotalPacksByRecv);
                Assert.Equal(3, b.TotalBytesByRecv);
                Assert.Equal(1, a.TotalPacksByRecv);
            }
        }

        [Fact]
        public void CreatingWithAMulticastGroupJoinsIt()
        {
            // Passing a group address makes CreateUdpSocket join that group; the check reads
            // Linux's /proc/net/igmp table, so this test needs a Linux host.
            using (var udp = new UdpSocket(null, IPAddress.Parse("239.1.2.3")))
            {
                Assert.True(udp.CreateUdpSocket(new IPEndPoint(IPAddress.Any, 0)));
                Assert.Contains("030201EF", File.ReadAllText("/proc/net/igmp"));
                // Joining with the loopback address reports false rather than throwing.
                Assert.False(udp.JoinMemberShip(IPAddress.Loopback));
            }
        }

        [Fact]
        public void TestUdpSocketSendsToTheGivenEndPoint()
        {
            var demo = new TestUdpSocket();
            demo.Start();
            try
            {
                using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    client.Client.ReceiveTimeout = 5000;
                    // The TestCodes wrapper sends from its own fixed port, which the receiver sees
                    // as 7700.
                    demo.Send(new byte[] { 5, 6 }, 2, client.Client.LocalEndPoint);
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(new byte[] { 5, 6 }, client.Receive(ref from));
                    Assert.Equal(7700, from.Port);
                }
            }
            finally
            {
                demo.Stop();
            }
        }

        [Fact]
        public void TestUdpSocketSyncEchoesADatagramToItsSender()
        {
            var demo = new TestUdpSocketSync();
            demo.Start();
            try
            {
                using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    client.Client.ReceiveTimeout = 5000;
                    // The sync wrapper listens on 7788 and sends the datagram back unchanged from
                    // that port, and it counts one received packet.
                    client.Send(new byte[] { 7, 7, 8, 8 }, 4, new IPEndPoint(IPAddress.Loopback, 7788));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(new byte[] { 7, 7, 8, 8 }, client.Receive(ref from));
                    Assert.Equal(7788, from.Port);
                }
                Assert.Equal(1, demo.TotalPacksByRecv);
            }
            finally
            {
                demo.Stop();
            }
        }
    }
}
