/*
 * Turns byte arrays into uppercase hexadecimal text for logs, two digits per byte. The text is
 * either split into groups of eight bytes by leading spaces, or produced as one run handed to a
 * LogTextSignpost for final formatting.
 */
using System;
using System.Text;

namespace Quarolia.LogWriter
{
    public class LogTextFormat
    {
        public static String ByteArrayToString(Byte[] data)
        {
            if (data == null)
            {
                return "";
            }

            return ByteArrayToString(data, data.Length);
        }
        public static String ByteArrayToString(Byte[] data, int dataSize)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // A dataSize of 0 or past the end means the whole array. For example, bytes 00 through
            // 09 give " 0001020304050607 0809", with each group of eight led by a space.
            if (dataSize == 0 || dataSize > data.Length)
            {
                dataSize = data.Length;
            }
            StringBuilder sb = new StringBuilder(data.Length * 3);
            for (int i = 0; i < dataSize; i++)
            {
                Byte b = data[i];
                if (i % 8 == 0)
                {
                    sb.Append(" ");
                }
                sb.Append(string.Format("{0:X2}", b));
            }

            return sb.ToString();
        }
        public static String ByteArrayToString(Byte[] data, int dataSize, LogTextSignpost logTextSignpostRef)
        {
            if (data == null)
            {
                return string.Empty;
            }
            if (dataSize == 0 || dataSize > data.Length)
            {
                dataSize = data.Length;
            }
            StringBuilder sb = new StringBuilder(data.Length * 3);
            for (int i = 0; i < dataSize; i++)
            {
                Byte b = data[i];
                sb.Append(string.Format("{0:X2}", b));
            }
            // Without a signpost, the unspaced hex is returned as it is.
            if (logTextSignpostRef == null)
            {
                return sb.ToString();
            }

            return logTextSignpostRef.Format(sb.ToString());
        }

    }
}
