/*
 * Callbacks for data received from or sent to a remote endpoint, with buffer and byte count.
 */
using System.Net;

namespace Quarolia.Communication.Net
{
    /// <summary>
    /// 数据事件接口（数据接收、数据发送）
    /// </summary>
    public interface IDataEvent<T>
    {
        int OnDataRecived(EndPoint remoteHost, byte[] dataBuff, int dataSize);

        int OnDataSended(EndPoint remoteHost, byte[] dataBuff, int dataSize);
    }
}
