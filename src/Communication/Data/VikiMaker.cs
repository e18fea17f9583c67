/*
 * Builds VIKI messages as byte arrays. A VIKI_HEADER_EX with the message type, an app id and a
 * command goes at offset 0, followed directly by a serialized payload, a list of payloads or a raw
 * tail. Before copying, the header's messageSize is set to the whole buffer length. The class also
 * sums bytes into a digest value. Its extension methods reset a header's fields and stamp sequence
 * numbers, taking automatic ones from one static counter shared by both header types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


#pragma warning disable 3021

namespace Quarolia.Communication.Data
{
  /// <summary>
  /// VIKI消息创建工具
  /// </summary>
  [System.CLSCompliant(false)]
  public static class VikiMaker
  {
    [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
    private static extern void CopyMemory(IntPtr dest, IntPtr src, int size_t);

    [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
    private static extern void CopyMemory(byte[] dest, IntPtr src, int size_t);

    [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
    private static extern void CopyMemory(IntPtr dest, byte[] src, int size_t);

    /// <summary>
    /// 仅创建头部功能
    /// </summary>
    /// <returns></returns>
    public static byte[] MakeHeader()
    {
      VIKI_HEADER header = new VIKI_HEADER(VikiMessageTypeConst.UdpMessage);
      byte[] outBuff;
      header.ConvertTo(out outBuff);
      return outBuff;
    }

    /// <summary>
    /// 使用指定应用程序信息创建报文
    /// </summary>
    public static byte[] Make(VikiMessageTypeConst msgType, VikiAppTypeConst appTypeId, byte appCmd, byte[] dataTail)
    {
      VIKI_HEADER_EX header = new VIKI_HEADER_EX(msgType);
      header.App.AppId = (byte)appTypeId;
      header.App.AppCmd = appCmd;

      // The total is the marshaled header size plus the tail length, and a null tail adds nothing.
      int totalSize = Marshal.SizeOf(header) + (dataTail == null ? 0 : dataTail.Length);
      // The cast keeps the low 16 bits, so a total above 65535 is stored reduced modulo 65536
      // while the buffer keeps its full size.
      header.Header.messageSize = (ushort)totalSize;

      byte[] outBuff = new byte[totalSize];
      header.CopyTo(outBuff, 0);
      if (dataTail != null)
      {
        VikiBuffer.CopyTo(dataTail, 0, outBuff, Marshal.SizeOf(header));
      }
      return outBuff;
    }

    /// <summary>
    /// 使用指定应用程序信息创建报文
    /// </summary>
    public static byte[] Make<T>(VikiMessageTypeConst msgType, VIKI_APP_PREFIX appPrefix, T data) where T : IVikiSerialzer
    {
      return Make<T>(msgType, appPrefix, data, null);
    }
    /// <summary>
    /// 使用指定应用程序信息创建报文
    /// </summary>
    public static byte[] Make<T>(VikiMessageTypeConst msgType, VIKI_APP_PREFIX appPrefix, T data, byte[] dataTail) where T : IVikiSerialzer
    {
      // Every generic single-payload overload ends in the version below that takes a byte
      // appTypeId.
      return Make<T>(msgType, appPrefix.AppId, appPrefix.AppCmd, data, dataTail);
    }
    /// <summary>
    /// 使用指定应用程序信息创建报文
    /// </summary>
    public static byte[] Make<T>(VikiMessageTypeConst msgType, VikiAppTypeConst appTypeId, byte appCmd, T data, byte[] dataTail) where T : IVikiSerialzer
    {
      return Make<T>(msgType, (byte)appTypeId, appCmd, data, dataTail);
    }
    /// <summary>
    /// 使用指定应用程序信息创建报文
    /// </summary>
    public static byte[] Make<T>(VikiMessageTypeConst msgType, byte appTypeId, byte appCmd, T data, byte[] dataTail) where T : IVikiSerialzer
    {
      VIKI_HEADER_EX header = new VIKI_HEADER_EX(msgType);
      header.App.AppId = appTypeId;
      header.App.AppCmd = appCmd;

      //计算报文的总大小,并设置报文大小属性
      int totalSize = Marshal.SizeOf(header) + Marshal.SizeOf(data);
      if (dataTail != null)
      {
        totalSize += dataTail.Length;
      }
      header.Header.messageSize = (ushort)totalSize;

      byte[] outBuff = new byte[totalSize];
      header.CopyTo(outBuff, 0);
      // The payload goes directly after the header; ConvertTo gets the buffer by ref together with
      // that offset.
      data.ConvertTo(ref outBuff, Marshal.SizeOf(header));

      if (dataTail != null)
      {
        // The tail follows header and payload. For example, with a 20-byte header and an 8-byte
        // payload it would start at offset 28.
        int sizeTail = Marshal.SizeOf(header) + Marshal.SizeOf(data);
        VikiBuffer.CopyTo(dataTail, 0, outBuff, sizeTail);
      }

      return outBuff;
    }

    /// <summary>
    /// 使用指定应用程序信息创建报文
    /// </summary>
    public static byte[] Make<T>(VikiMessageTypeConst msgType, VikiAppTypeConst appTypeId, byte appCmd, List<T> data) where T : IVikiSerialzer
    {
      // The first element's marshaled size is used as the stride for every element, and an empty
      // list throws ArgumentOutOfRangeException here.
      int currSize = Marshal.SizeOf(data[0]);

      VIKI_HEADER_EX header = new VIKI_HEADER_EX(msgType);
      header.App.AppId = (byte)appTypeId;
      header.App.AppCmd = appCmd;

      //计算报文的总大小,并设置报文大小属性
      int totalSize = Marshal.SizeOf(header) + currSize * data.Count;
      header.Header.messageSize = (ushort)totalSize;

      byte[] outBuff = new byte[totalSize];
      header.CopyTo(outBuff, 0);

      int index = Marshal.SizeOf(header);
      // Elements are written back to back: three 6-byte elements after a 20-byte header would land
      // at offsets 20, 26 and 32.
      for (int i = 0; i < data.Count; i++)
      {
        data[i].ConvertTo(ref outBuff, index);
        index += currSize;
      }
      return outBuff;
    }

    /// <summary>
    /// Next automatic sequence number, starting at 1. Both parameterless SetSequenceNo overloads
    /// read and advance it, and after 65535 it wraps to 0.
    /// </summary>
    private static ushort _NextSequenceNo = 1;

    /// <summary>
    /// Adds up bytes 0 to 13 and 16 to the end, skipping bytes 14 and 15, and the ushort sum wraps
    /// at 65536. An 18-byte array of ones gives 14 + 2 = 16. A null array gives 0, and an empty one
    /// throws at &amp;source[0].
    /// </summary>
    public static ushort MakeDigestValue(byte[] source)
    {
      ushort val = 0;
      unsafe
      {
        if (source != null)
        {
          fixed (byte* buff = &source[0])
          {
            for (int i = 0; i < Math.Min(14,source.Length); i++)
            {
              val += buff[i];
            }

            for (int i = 16; i < source.Length; i++)
            {
              val += buff[i];
            }
          }
        }
      }

      return val;
    }

    #region 扩展方法及属性

    /// <summary>
    /// 创建报文头
    /// </summary>
    [System.CLSCompliant(false)]
    public static void MakeHeader(this ref VIKI_HEADER header, VikiMessageTypeConst msgType)
    {
      // Sets magic, type and protocol version and zeroes every other field, including messageSize,
      // which the caller fills in later.
      header.magic = VikiDefine.MagicValue;
      header.messageSize = 0;
      header.messageType = (byte)msgType;
      header.protocol = VikiDefine.ProtocolVer;
      header.encodeType = 0;
      header.sequenceNo = 0;
      header.optMask = 0;
      header.bandChannel = 0;
      header.rev = 0;
      header.digestValue = 0;
    }

    /// <summary>
    /// 设置自定义顺序号
    /// </summary>
    [System.CLSCompliant(false)]
    public static void SetSequenceNo(this ref VIKI_HEADER header, ushort sequenceNo)
    {
      header.sequenceNo = sequenceNo;
    }

    /// <summary>
    /// 设置自行编号的顺序号
    /// </summary>
    [System.CLSCompliant(false)]
    public static void SetSequenceNo(this ref VIKI_HEADER header)
    {
      // Takes the counter's current value and then advances it, so the first two calls yield 1 and
      // 2.
      header.sequenceNo = VikiMaker._NextSequenceNo++;
    }

    /// <summary>
    /// 设置自定义顺序号
    /// </summary>
    [System.CLSCompliant(false)]
    public static void SetSequenceNo(this ref VIKI_HEADER_EX header, ushort sequenceNo)
    {
      header.Header.sequenceNo = sequenceNo;
    }

    /// <summary>
    /// 设置自行编号的顺序号
    /// </summary>
    [System.CLSCompliant(false)]
    public static void SetSequenceNo(this ref VIKI_HEADER_EX header)
    {
      // Uses the same counter as the VIKI_HEADER overload, so numbers do not repeat across both
      // header types until the counter wraps.
      header.Header.sequenceNo = VikiMaker._NextSequenceNo++;
    }

    #endregion
  }
}
