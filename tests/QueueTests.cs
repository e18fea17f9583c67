/*
 * Checks three queue types by what callers can observe: whether SocketAsyncEventArgsQueue blocks
 * in WaitOne only when it is given an event, how DataBlockQueue trims or keeps items past its
 * capacity, and how DataBlockQueueNotify delivers items on its own worker thread. The timing
 * checks allow two seconds against five-second timeouts, so any wait that runs out its timeout
 * fails the test.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Quarolia.Communication.Net;
using Quarolia.Threading.Queue;
using Xunit;

namespace Quarolia.Tests
{
    public class QueueTests
    {
        [Fact]
        public void SocketArgsQueueWaitsOnlyWithAnEvent()
        {
            var signalled = new SocketAsyncEventArgsQueue(4, 0, new AutoResetEvent(false));
            signalled.Enqueue();
            var watch = Stopwatch.StartNew();
            // Both waits must succeed and together finish in under two seconds, so neither may run
            // to its five-second timeout after the single Enqueue.
            Assert.True(signalled.WaitOne(TimeSpan.FromSeconds(5)));
            Assert.True(signalled.WaitOne(TimeSpan.FromSeconds(5)));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(2));

            var plain = new SocketAsyncEventArgsQueue(4);
            watch.Restart();
            // Without an event, WaitOne returns false at once instead of sleeping out the five
            // seconds.
            Assert.False(plain.WaitOne(TimeSpan.FromSeconds(5)));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(2));
            Assert.Null(plain.Dequeue());
            Assert.Throws<ArgumentNullException>(() => plain.Enqueue(null));
        }

        [Fact]
        public void AddPastCapacityDropsTheOldest()
        {
            var q = new DataBlockQueue<DataBlockQueueItem>(2);
            // Values 1 to 4 go into a queue built with 2; the asserts below show that only value 1
            // was dropped, which leaves a length of 3.
            for (byte i = 1; i <= 4; i++) q.Add(new DataBlockQueueItem(new[] { i }));

            Assert.Equal(3, q.QueueLength);
            Assert.Equal(2, q.Dequeue().Data[0]);
            // Pick also removes its item: after it returns 3, the next Dequeue yields 4, and then
            // both calls return null on the empty queue.
            Assert.Equal(3, q.Pick().Data[0]);
            Assert.Equal(4, q.Dequeue().Data[0]);
            Assert.Null(q.Pick());
            Assert.Null(q.Dequeue());

            // Passing false keeps every item, so all four stay and the head is still 1.
            var keeping = new DataBlockQueue<DataBlockQueueItem>(2, false);
            for (byte i = 1; i <= 4; i++) keeping.Add(new DataBlockQueueItem(new[] { i }));
            Assert.Equal(4, keeping.QueueLength);
            Assert.Equal(1, keeping.Pick().Data[0]);

            // The constructor takes the first count bytes: a count of 0 gives length 0, and a
            // count of 1 copies just the byte 1.
            Assert.Equal(0, new DataBlockQueueItem(new byte[] { 1, 2 }, 0, null).Length);
            Assert.Equal(new byte[] { 1 }, new DataBlockQueueItem(new byte[] { 1, 2 }, 1, null).Data);
        }

        [Fact]
        public void NotifyQueueDeliversEachItemOnItsWorkerAndDisposesIt()
        {
            var delivered = new BlockingCollection<byte>();
            Thread worker = null;
            var q = new DataBlockQueueNotify<DataBlockQueueItem>();
            // The handler records the thread it runs on and the first byte; BlockingCollection
            // lets the test wait for delivery across threads.
            q.OnDataBlockAppended += (sender, item) => { worker = Thread.CurrentThread; delivered.Add(item.Data[0]); };
            q.Start();

            var items = new[] { new DataBlockQueueItem(new byte[] { 1 }), new DataBlockQueueItem(new byte[] { 2 }), new DataBlockQueueItem(new byte[] { 3 }) };
            foreach (var item in items) q.Add(item);

            byte value;
            for (byte i = 1; i <= 3; i++)
            {
                // Items must arrive in the order they were added, each within five seconds.
                Assert.True(delivered.TryTake(out value, 5000));
                Assert.Equal(i, value);
            }
            Assert.NotSame(Thread.CurrentThread, worker);
            q.Stop();
            // After Stop, every delivered item has its Data cleared and the worker thread has
            // ended, so Stop waits for the worker before it returns.
            Assert.All(items, item => Assert.Null(item.Data));
            Assert.False(worker.IsAlive);

            // A stopped queue can be started again and still delivers.
            q.Start();
            q.Add(new DataBlockQueueItem(new byte[] { 4 }));
            Assert.True(delivered.TryTake(out value, 5000));
            Assert.Equal(4, value);
            q.Stop();

            // Calling Stop on a queue that was never started must not throw.
            new DataBlockQueueNotify<DataBlockQueueItem>().Stop();
        }
    }
}
