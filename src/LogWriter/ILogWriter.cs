/*
 * Writes formatted or plain text to a log, with or without a line end, and flushes it.
 */
namespace Quarolia.LogWriter
{
    ///<summary>
    ///  功能描述:日志书写器接口
    ///</summary>
    public interface ILogWriter
    {
        void Write(string format, params object[] args);

        void WriteLine(string text);

        void WriteLine(string format, params object[] args);

        void Flush();
    }
}
