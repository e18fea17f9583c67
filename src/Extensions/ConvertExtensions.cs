/*
 * Extension methods parse hex strings into byte, short or int. They also turn database column
 * values into double or int, with null and DBNull mapped to zero.
 */
using System;
using System.Globalization;

namespace Quarolia.Extensions
{
    ///<summary>
    ///  功能描述:十六进制字符串与数据库值的转换拓展
    ///</summary>
    public static class ConvertExtensions
    {
        public static byte ToByteFromHexString(this string hex)
        {
            // Base 16 accepts an optional 0x prefix and throws OverflowException past FF, as for
            // "1FF".
            return Convert.ToByte(hex, 16);
        }

        public static short ToShortFromHexString(this string hex)
        {
            return Convert.ToInt16(hex, 16);
        }

        public static int ToIntFromHexString(this string hex)
        {
            return Convert.ToInt32(hex, 16);
        }

        /// <summary>
        /// null or DBNull give 0.
        /// </summary>
        public static double ToDbDouble(this object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            // The invariant culture makes a dot the decimal separator whatever the thread culture.
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static int ToDbInt(this object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}
