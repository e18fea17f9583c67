/*
 * Copies a boxed value into a ValueStruct by testing its exact runtime type against a fixed list
 * and calling the matching SetValue overload; the return value reports whether the type was
 * handled.
 */
#region using directives

using System;

#endregion
namespace Quarolia.Common
{
    public static class ValueStructExtension
    {
        public static bool CreateBy(this ValueStruct obj, object value)
        {
            bool boolRet = true;

            // Exact type equality is used, so Int64, Decimal or Char fall through to the final
            // else, and Int16 is widened to Int32 first. A null value throws on GetType.
            if ((value.GetType() == typeof(Int32)) || (value.GetType() == typeof(Int16)))
            {
                obj.SetValue(Convert.ToInt32(value));
            }
            else if (value.GetType() == typeof(Double))
            {
                obj.SetValue((Double)value);
            }
            else if (value.GetType() == typeof(Single))
            {
                obj.SetValue((Single)value);
            }
            else if (value.GetType() == typeof(Boolean))
            {
                obj.SetValue((Boolean)value);
            }
            else if (value.GetType() == typeof(Byte))
            {
                obj.SetValue((Byte)value);
            }
            else if (value.GetType() == typeof(System.DateTime))
            {
                obj.SetValue((System.DateTime)value);
            }
            else if (value.GetType() == typeof(System.TimeSpan))
            {
                obj.SetValue((System.TimeSpan)value);
            }
            else
            {
                // For an unsupported type, obj is left unchanged and false is returned.
                boolRet = false;
            }

            return boolRet;
        }
    }
}
