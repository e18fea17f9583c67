using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net;

namespace Quarolia.Threading.Queue
{
    /// <summary>
    /// 数据块队列项
    /// </summary>
    public class DataBlockQueueItem : EventArgs, IDisposable
    {
        /// <summary>
        /// 数据块数据
        /// </summary>
        private Byte[] _data;
        /// <summary>
        /// 服务端专用：为了对应客户端
        /// </summary>
        private EndPoint _ep;

        /// <summary>
        /// May be replaced after construction; Length always reflects the current array.
        /// </summary>
        public Byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
        public int Length
        {
            get { return (_data != null) ? _data.Length : 0; }
        }
        public EndPoint Ep
        {
            get { return _ep; }
            set { _ep = value; }
        }

        public DataBlockQueueItem(Byte[] data) :
            this(data, null)
        {
        }
        public DataBlockQueueItem(Byte[] data, EndPoint ep)
        {
            _data = data;
            _ep = ep;
        }

        /// <summary>
        /// If dataSize equals data.Length, the caller's array is kept as is, so later changes by
        /// the caller show through. Otherwise the first dataSize bytes are copied; a dataSize of 0
        /// gives an empty block.
        /// </summary>
        public unsafe DataBlockQueueItem(Byte[] data, int dataSize, EndPoint ep)
        {
            if (dataSize == data.Length)
            {
                _data = data;
            }
            else
            {
                _data = new Byte[dataSize];
                if (dataSize > 0)
                {
                    fixed (byte* b = &_data[0])
                    {
                        Marshal.Copy(data, 0, (IntPtr)b, dataSize);
                    }
                }
            }
            _ep = ep;
        }
        #region IDisposable 成员

        /// <summary>
        /// Only drops the references; no unmanaged resource is held.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            _data = null;
            _ep = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
