/*
 * Defines the packed VIKI header as 4+2+1+1+1+2+1+1+1+2 bytes with Pack = 1. The constructor fills
 * the fields through MakeHeader. ConvertTo copies the struct's raw memory into a new array of
 * Marshal.SizeOf bytes with the kernel32 CopyMemory, so multi-byte fields keep the machine's byte
 * order and the call needs Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarolia.Communication.Data
{
    /// <summary>
    /// VIKI报文头，16字节，字段顺序即 MakeHeader 的设置顺序
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VIKI_HEADER
    {
        [DllImport("kernel32.dll", SetLastError = false)]
        static extern void CopyMemory(IntPtr dest, ref VIKI_HEADER src, int size_t);

        public int magic;
        public ushort messageSize;
        public byte messageType;
        public byte protocol;
        public byte encodeType;
        public ushort sequenceNo;
        public byte optMask;
        public byte bandChannel;
        public byte rev;
        public ushort digestValue;

        public VIKI_HEADER(VikiMessageTypeConst msgType) : this()
        {
            this.MakeHeader(msgType);
        }

        public void ConvertTo(out byte[] destBuff)
        {
            destBuff = new byte[Marshal.SizeOf(this)];
            unsafe
            {
                fixed (byte* buffPtr = destBuff)
                {
                    CopyMemory(new IntPtr(buffPtr), ref this, destBuff.Length);
                }
            }
        }
    }
}
