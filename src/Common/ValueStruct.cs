/*
 * Holds one boxed value. Each SetValue overload replaces it, so Value returns whatever was set
 * last, or null before any call.
 */
using System;

namespace Quarolia.Common
{
    /// <summary>
    /// 值容器，保存最后一次设置的值
    /// </summary>
    public class ValueStruct
    {
        private object _Value;

        public object Value
        {
            get { return _Value; }
        }

        public void SetValue(int value) { _Value = value; }

        public void SetValue(double value) { _Value = value; }

        public void SetValue(bool value) { _Value = value; }

        public void SetValue(DateTime value) { _Value = value; }

        public void SetValue(TimeSpan value) { _Value = value; }
    }
}
