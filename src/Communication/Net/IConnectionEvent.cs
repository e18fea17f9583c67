/*
 * Callbacks a host of type T raises on connect and disconnect, given the remote endpoint.
 */
using System.Net;

namespace Quarolia.Communication.Net
{
    /// <summary>
    /// 连接状态事件接口（连接、断开）
    /// </summary>
    public interface IConnectionEvent<T>
    {
        bool OnConnected(T host, EndPoint remoteEp);

        bool OnDisConnected(T host, EndPoint remoteEp);
    }
}
