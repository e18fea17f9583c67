/*
 * Wraps a fixed 16-byte inline array so a raw block can travel as a VIKI list item. It is copied
 * to and from managed arrays with Marshal.Copy.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarolia.Communication.Data
{
    /// <summary>
    /// 定长数据块，可作为VIKI报文的列表项
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct VikiBuffer : IVikiSerialzer
    {
        public const int BufferSize = 16;

        public fixed byte Data[BufferSize];

        public void ConvertTo(out byte[] destBuff)
        {
            destBuff = null;
            ConvertTo(ref destBuff, 0);
        }

        public void ConvertTo(ref byte[] destBuff, int destPos)
        {
            // A null buffer is allocated as destPos+16 bytes with destPos leading zeros. For
            // example, destPos 4 gives 20 bytes, with the data in 4..19.
            if (destBuff == null) destBuff = new byte[BufferSize + destPos];
            if (destBuff.Length < (BufferSize + destPos))
            {
                throw new Exception("复制结构的目标缓冲区没有初始化或空间太小无法容纳结构内容");
            }
            fixed (byte* dataPtr = Data)
            {
                Marshal.Copy((IntPtr)dataPtr, destBuff, destPos, BufferSize);
            }
        }

        public void ConvertFrom(byte[] sourceBuff, int fromPos)
        {
            // A start at or past the end copies nothing. A short tail copies only what remains:
            // length 10 read at 4 fills 6 bytes and keeps the other 10.
            if (sourceBuff.Length > fromPos)
            {
                fixed (byte* dataPtr = Data)
                {
                    Marshal.Copy(sourceBuff, fromPos, (IntPtr)dataPtr, Math.Min(BufferSize, sourceBuff.Length - fromPos));
                }
            }
        }

        /// <summary>
        /// Copies source from sourceIndex to its end into dest at destIndex.
        /// </summary>
        public static void CopyTo(byte[] source, int sourceIndex, byte[] dest, int destIndex)
        {
            Buffer.BlockCopy(source, sourceIndex, dest, destIndex, source.Length - sourceIndex);
        }
    }
}
