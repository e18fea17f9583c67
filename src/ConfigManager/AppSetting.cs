/*
 * Caches setting strings, keyed by section and key, in front of an IAppSettingReader that does the
 * actual reading and writing. A read goes to the reader only the first time a section and key are
 * requested; after that the cached string is returned, so later changes made to the store by other
 * means are not seen. A write updates the cache and then passes the value to the reader. Dispose
 * clears the cache and drops the reader, after which any indexer read or write throws.
 */
using System;
using System.Collections.Generic;

namespace Quarolia.ConfigManager
{
    ///<summary>
    ///  功能描述:一些app.config配置方法，用于早应用程序单独配置文件使用（如EXE、DLL程序）
    ///</summary>
    public class AppSetting : IDisposable
    {
        #region 构造函数

            public AppSetting(IAppSettingReader appSettingReader)
            {
                _AppSetting = new Dictionary<string, string>();
                _AppSettingReader = appSettingReader;
            }

        #endregion

        #region 成员变量

            private Dictionary<string, string> _AppSetting;

            private IAppSettingReader _AppSettingReader;

            public IAppSettingReader AppSettingReader
            {
                get { return _AppSettingReader; }
            }

        #endregion

        #region 重写类操作符

            /// <summary>
            /// The one-key form always uses the section "Setting".
            /// </summary>
            public string this[string key]
            {
                get { return GetAppSettingValue("Setting", key); }
                set { SetAppSettingValue("Setting", key, value); }
            }

            public string this[string section, string key]
            {
                get { return GetAppSettingValue(section, key); }
                set { SetAppSettingValue(section, key, value); }
            }

        #endregion 

        #region 公共方法

            private string GetAppSettingValue(string section, string key)
            {
                // The section and key are joined with a colon, so section "Setting" and key "Port"
                // are cached as "Setting:Port".
                string cacheKey = section + ":" + key;

                //1) 如果已经加载过了，请直接返回 
                if (_AppSetting.ContainsKey(cacheKey)) { return _AppSetting[cacheKey]; }

                //2) 如果没有简加载过，请直接加载
                string value = _AppSettingReader.ReadOneString(section, key, "");
                // The reader's result is cached even when it is only the default passed in, so a
                // missing key is not read from the store again.
                _AppSetting.Add(cacheKey, value);
                return value;
            }

            private void SetAppSettingValue(string section, string key, string value)
            {
                string cacheKey = section + ":" + key;
                if (_AppSetting.ContainsKey(cacheKey)) { _AppSetting[cacheKey] = value; }
                else { _AppSetting.Add(cacheKey, value); }
                // The cache is updated before the write, so if the reader throws, the cache still
                // holds the new value.
                _AppSettingReader.WriteOneString(section, key, value);
            }
        #endregion

        #region IDispose

            /// <summary>
            /// The disposing flag is not used; clearing the cache and dropping the reader happen in
            /// every case.
            /// </summary>
            protected virtual void Dispose(bool diposing)
            {
                _AppSetting.Clear();
                _AppSettingReader = null;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        #endregion
    }
}
