/*
 * Enumerates two socket work states, with vssNothing first at value 0.
 */
namespace Quarolia.Communication.Common
{
    /// <summary>
    /// 套接字工作状态
    /// </summary>
    public enum QuaroliaSocketStatus
    {
        vssNothing,
        vssWorking,
    }
}
