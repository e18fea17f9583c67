/*
 * Lays out an 18-byte, byte-packed record made of a VIKI_HEADER followed by a VIKI_APP_PREFIX, and
 * copies it to and from byte arrays with kernel32's CopyMemory. The field-value constructors chain
 * down to the one that takes a message type, an application id and a command. The byte-array
 * constructor fills the record through ConvertFrom. Each serializer pins the array with fixed and
 * copies Marshal.SizeOf(this) bytes, so the byte image is the in-memory layout, in host byte
 * order.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarolia.Communication.Data
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 18)]
    [CLSCompliant(false)]
    public partial struct VIKI_HEADER_EX : IVikiSerialzer
    {
        /// <summary>
        /// Native copy with the struct as destination, used to fill it from a pinned byte buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        static extern void CopyMemory(ref VIKI_HEADER_EX dest, IntPtr src, int size_t);

        /// <summary>
        /// Native copy with the struct as source, used to write its bytes into a pinned buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        static extern void CopyMemory(IntPtr dest, ref VIKI_HEADER_EX src, int size_t);

        /// <summary>
        /// A message type alone gives application id 68 and command 0.
        /// </summary>
        public VIKI_HEADER_EX(VikiMessageTypeConst msgType)
            : this(msgType, 68, 0)
        {
        }

        public VIKI_HEADER_EX(VikiMessageTypeConst msgType, byte appCmd)
            :this(msgType, 68, appCmd)
        {
        }

        public VIKI_HEADER_EX(VikiMessageTypeConst msgType, VikiAppTypeConst appTypeId, byte appCmd)
            :this(msgType, (byte)appTypeId, appCmd)
        {
        }

        /// <summary>
        /// Each field-value constructor ends here: the header part is built from the message type
        /// only, and App takes the id and command as given.
        /// </summary>
        public VIKI_HEADER_EX(VikiMessageTypeConst msgType, byte appTypeId, byte appCmd)
        {
            this.Header = new VIKI_HEADER(msgType);
            this.App.AppId = appTypeId;
            this.App.AppCmd = appCmd;
        }

        /// <summary>
        /// this() zeroes every field before the copy, so any bytes the source does not supply stay
        /// zero.
        /// </summary>
        public VIKI_HEADER_EX(byte[] source) : this()
        {
            this.ConvertFrom(source);
        }

        /*------------------------------------------------
                          成员变量组
         *------------------------------------------------*/

        public VIKI_HEADER Header;

        public VIKI_APP_PREFIX App;

        /*------------------------------------------------
                          接口实现组
         *------------------------------------------------*/
        #region IVikiSerialzer 族实现

        public void CopyTo(byte[] destBuff, int destPos)
        {
            // There must be room for the whole struct after destPos; if Marshal.SizeOf gives 18
            // and destPos is 4, the buffer needs at least 22 bytes, or this throws before anything
            // is written.
            if ((destBuff == null) || (destBuff.Length < (Marshal.SizeOf(this) + destPos)))
            {
                throw new Exception ("复制结构的目标缓冲区没有初始化或空间太小无法容纳结构内容");
            }
            unsafe
            {
                // Pinning keeps the array from moving while the native copy writes into it.
                fixed (byte* buffPtr = &destBuff[destPos])
                {
                    CopyMemory(new IntPtr(buffPtr), ref this, Marshal.SizeOf(this));
                } 
            }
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

        public void ConvertFrom(byte[] sourceBuff, int fromPos)
        {
            // If fromPos is at or past the end, nothing is copied and the struct keeps its values.
            // Otherwise the copy is cut to the bytes that remain: a 10-byte array read from
            // position 4 copies 6 bytes and leaves the rest of the struct unchanged.
            if (sourceBuff.Length > fromPos)
            {
                unsafe
                {
                    fixed (byte* buffPtr = &sourceBuff[fromPos])
                    {
                        CopyMemory(ref this, new IntPtr(buffPtr), Math.Min(Marshal.SizeOf(this), sourceBuff.Length - fromPos));
                    }
                }
            }
        }

        public void ConvertTo(ref byte[] destBuff, int destPos)
        {
            int myLen = Marshal.SizeOf(this);
            // A null buffer is replaced by a new one of exactly myLen + destPos bytes, and the
            // caller gets it back through ref; the bytes before destPos stay zero.
            if (destBuff == null)
            {
                destBuff = new byte[myLen + destPos];
            }
            if (destBuff.Length < (myLen + destPos))
            {
                throw new Exception("复制结构的目标缓冲区没有初始化或空间太小无法容纳结构内容");
            }
            unsafe
            {
                fixed (byte* buffPtr = &destBuff[destPos])
                {
                    CopyMemory(new IntPtr(buffPtr), ref this, myLen);
                }
            }
        }
         
        #endregion
    }
}
