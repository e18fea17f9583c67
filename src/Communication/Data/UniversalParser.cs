/*
 * Fills a value implementing IVikiSerialzer from a byte array by passing the array and a start
 * offset to its ConvertFrom method. T is passed by ref, so when T is a struct the call changes the
 * caller's variable rather than a copy.
 */
using System;

using System.Runtime.InteropServices;

namespace Quarolia.Communication.Data
{
  /// <summary>
  /// 通用的解析器，用于对数据流的视图解析
  /// </summary>
  [System.CLSCompliant(false)]
  public static class UniversalParser
  {
    [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
    private static extern void CopyMemory(IntPtr dest, IntPtr src, int size_t);

    [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
    private static extern void CopyMemory(byte[] dest, IntPtr src, int size_t);

    [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
    private static extern void CopyMemory(IntPtr dest, byte[] src, int size_t);


    /// <summary>
    /// パース
    /// </summary>
    public static void Parse<T>(ref T destHeader, byte[] source) where T : IVikiSerialzer
    {
      // Reads from the start of source.
      destHeader.ConvertFrom(source, 0);
    }

    /// <summary>
    /// パース
    /// </summary>
    public static void Parse<T>(ref T destHeader, byte[] source, int index) where T : IVikiSerialzer
    {
      // index is where the serialized value begins in source, and nothing here checks it against
      // the array length.
      destHeader.ConvertFrom(source, index);
    }

    /// <summary>
    /// パース
    /// </summary>
    public static void Parse<T>(ref T destHeader, byte[] source, int index, int destSize) where T : IVikiSerialzer
    {
      destHeader.ConvertFrom(source, index);
    }
  }
}
