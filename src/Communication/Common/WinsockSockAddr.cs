/*
 * Builds a 16-byte IPv4 sockaddr_in from an IPAddress and pins it. PinnedSockAddr then gives a
 * native pointer that stays valid until the finalizer frees the handle.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Quarolia.Communication.Common
{
    /// <summary>
    /// Winsock 的 IPv4 地址结构，固定在内存中供 WSAJoinLeaf 使用
    /// </summary>
    public class WinsockSockAddr
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SOCKADDR_IN
        {
            public short sin_family;
            public ushort sin_port;
            public uint sin_addr;
            public ulong sin_zero;
        }

        private GCHandle _Pinned;

        public WinsockSockAddr(IPAddress address)
        {
            SOCKADDR_IN sockAddr = new SOCKADDR_IN();
            sockAddr.sin_family = (short)AddressFamily.InterNetwork;
            // GetAddressBytes is in network order, and reading it with BitConverter keeps those
            // bytes in place in memory. sin_port stays zero.
            sockAddr.sin_addr = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            _Pinned = GCHandle.Alloc(sockAddr, GCHandleType.Pinned);
        }

        ~WinsockSockAddr()
        {
            _Pinned.Free();
        }

        public IntPtr PinnedSockAddr
        {
            get { return _Pinned.AddrOfPinnedObject(); }
        }
    }
}
