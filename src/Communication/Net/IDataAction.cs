/*
 * Send operations taking a buffer and byte count, to a default target, an IP string or an
 * endpoint.
 */
using System.Net;

namespace Quarolia.Communication.Net
{
    /// <summary>
    /// 数据发送接口
    /// </summary>
    public interface IDataAction<T>
    {
        void Send(byte[] dataBuff, int dataSize);

        void Send(byte[] dataBuff, int dataSize, string clientIp);

        void Send(byte[] dataBuff, int dataSize, EndPoint clientEP);
    }
}
