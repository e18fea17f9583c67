/*
 * Bundles a socket, a caller-defined client object and a receive buffer, so one object can ride
 * through an asynchronous call as its state.
 */
using System.Net.Sockets;

namespace Quarolia.Communication.Net
{
    /// <summary>
    /// 异步收发时传递的状态对象
    /// </summary>
    public class StateObject<T>
    {
        public const int DefaultBufferSize = 8192;

        public Socket workSocket;
        public T remoteClient;
        public byte[] buffer;

        /// <summary>
        /// Leaves the client as default(T) and the socket null, but still allocates 8192 bytes.
        /// </summary>
        public StateObject() : this(default(T), null, DefaultBufferSize) { }

        public StateObject(T remoteClient, Socket workSocket) : this(remoteClient, workSocket, DefaultBufferSize) { }

        public StateObject(T remoteClient, Socket workSocket, int bufferSize)
        {
            this.remoteClient = remoteClient;
            this.workSocket = workSocket;
            this.buffer = new byte[bufferSize];
        }
    }
}
