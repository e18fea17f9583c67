/*
 * Reads a string value by section and key with a fallback, and writes one back.
 */
namespace Quarolia.ConfigManager
{
    ///<summary>
    ///  功能描述:配置读写接口，由 AppSetting 的调用者提供
    ///</summary>
    public interface IAppSettingReader
    {
        string ReadOneString(string section, string key, string defaultValue);

        void WriteOneString(string section, string key, string value);
    }
}
