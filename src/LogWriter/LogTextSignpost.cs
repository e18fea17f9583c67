/*
 * Keeps a composite format and places the given text at its {0}; for example, "[{0}]" turns ab
 * into [ab].
 */
namespace Quarolia.LogWriter
{
    ///<summary>
    ///  功能描述:日志文本路标，用格式串包装一段文本
    ///</summary>
    public class LogTextSignpost
    {
        private string _Format;

        public LogTextSignpost(string format)
        {
            _Format = format;
        }

        public string Format(string text)
        {
            return string.Format(_Format, text);
        }
    }
}
