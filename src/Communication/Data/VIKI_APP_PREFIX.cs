/*
 * Copies a two-byte application prefix, AppId then AppCmd, between the struct and byte arrays with
 * kernel32 CopyMemory on pinned array memory; Pack=1 sequential layout makes Marshal.SizeOf return
 * 2.
 */
using System;
using System.Runtime.InteropServices;


namespace Quarolia.Communication.Data
{
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct VIKI_APP_PREFIX : IVikiSerialzer
	{
		//应用性结构类型
		public byte AppId;
		//应用技术指令码
		public byte AppCmd;

		[DllImport("kernel32.dll")]
		private static extern void CopyMemory(ref VIKI_APP_PREFIX dest, IntPtr src, int size_t);

		[DllImport("kernel32.dll")]
		private static extern void CopyMemory(IntPtr dest, ref VIKI_APP_PREFIX src, int size_t);

		public VIKI_APP_PREFIX(VikiAppTypeConst appTypeId, byte appCmd)
			: this((byte)appTypeId, appCmd)
		{}
		public VIKI_APP_PREFIX(byte appId, byte appCmd)
		{
			AppId = appId;
			AppCmd = appCmd;
		}
		public void ConvertTo(out byte[] destBuff)
		{
			destBuff = new byte[Marshal.SizeOf(this)];
			unsafe
			{
				fixed (byte* destPtr = destBuff)
				   CopyMemory((IntPtr)destPtr, ref this, destBuff.Length);
			}
		}
		public void ConvertTo(ref byte[] destBuff, int destPos)
		{
			int size_t = Marshal.SizeOf(this);
			// A null buffer is allocated with destPos leading bytes: destPos 3 gives a 5-byte
			// array whose indices 3 and 4 receive AppId and AppCmd.
			if (destBuff == null) destBuff = new byte[size_t + destPos];
			if ((destBuff.Length - (size_t + destPos)) < 0)
			{
				throw new Exception("复制结构的目标缓冲区没有初始化或空间太小无法容纳结构内容");
			}
			unsafe
			{
				fixed (byte* destPtr = &destBuff[destPos])
					CopyMemory((IntPtr)destPtr, ref this, size_t);
			}
		}

		public void ConvertFrom(byte[] sourceBuff, int fromPos)
		{
			// A start at or past the end leaves both fields unchanged, and with one byte left only
			// AppId is overwritten, because the copy length is the smaller of 2 and the bytes
			// remaining.
			if (sourceBuff.Length > fromPos)
			{
				unsafe
				{
					fixed (byte* sourcePtr = &sourceBuff[fromPos])
						CopyMemory(ref this, (IntPtr)sourcePtr, Math.Min(Marshal.SizeOf(this), sourceBuff.Length - fromPos));
				}
			}
		}
	}
}
