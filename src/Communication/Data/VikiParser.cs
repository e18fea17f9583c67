using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Quarolia.Communication.Data
{
    /// <summary>
    /// VIKI消息解析工具
    /// </summary>
    public static class VikiParser
    {
        /// <summary>
        /// Reads the header at index, then one item for each Marshal.SizeOf(T) bytes that follow
        /// within size: the reverse of VikiMaker.Make&lt;T&gt;(…, List&lt;T&gt;).
        /// </summary>
        public static void Parse<T>(ref VIKI_HEADER_EX header, ref List<T> items, byte[] source, int index, int size) where T : IVikiSerialzer, new()
        {
            header.ConvertFrom(source, index);

            int itemSize = Marshal.SizeOf(typeof(T));
            int end = Math.Min(index + size, source.Length);
            for (int pos = index + Marshal.SizeOf(header); pos + itemSize <= end; pos += itemSize)
            {
                T item = new T();
                item.ConvertFrom(source, pos);
                items.Add(item);
            }
        }
    }
}
