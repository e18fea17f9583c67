/*
 * Appends timestamped text to a Unicode log file inside a log folder, which defaults to a "Log"
 * subfolder of the application base directory. Each Write and WriteLine call takes the one lock
 * and puts the current local time with milliseconds in front of the text. The call is dropped
 * without error once the writer is disposed or when no file could be opened. CreateNewLogFile can
 * switch to another file by closing the current writer first. Dispose, or the finalizer, flushes
 * and closes the file and marks the writer disposed.
 */
using System;
using System.Text;
using System.IO;

namespace Quarolia.LogWriter
{
    ///<summary>
    ///  功能描述:日志书写器类，提供基本日志写入功能    
    ///</summary>
    public class LogFileWriter : ILogWriter, IDisposable
    {
        #region 构造函数

        public LogFileWriter(string filePath)
            : this(filePath, "")
        {
        }

        public LogFileWriter(string filePath, string logFolderName)
        {
            if (string.IsNullOrEmpty(logFolderName))
            {
                _LogFolderName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            }
            else
            {
                _LogFolderName = logFolderName;
            }

            // This must be set before CreateNewLogFile, which uses it to choose the buffer size
            // and the AutoFlush setting.
            _AutoFlush = true;
            CreateNewLogFile(filePath);
            _Diposed = false;
        }

        /// <summary>
        /// The finalizer runs the same close as Dispose when the writer was never disposed.
        /// </summary>
        ~LogFileWriter()
        {
            Dispose(false);
        }
        #endregion

        #region Method

        public void CreateNewLogFile(string filePath)
        {
            // A name without a backslash goes into the log folder, so "app.log" becomes the log
            // folder path plus "app.log", while a full path such as "D:\x\app.log" is used as
            // given. The log folder is still created in both cases.
            if (filePath.IndexOf("\\") < 0) filePath = Path.Combine(_LogFolderName, filePath);

            if (!Directory.Exists(_LogFolderName))
            {
                Directory.CreateDirectory(_LogFolderName);
            }

            // The file written so far is closed before the new one takes its place.
            if (_File != null)
            {
                _File.Close();
            }

            try
            {
                if (_AutoFlush)
                {
                    // Append mode keeps existing content, and the writer buffers 2048 characters.
                    _File = new StreamWriter(filePath, true, Encoding.Unicode, 1024 * 2);
                }
                else
                {
                    _File = new StreamWriter(filePath, true, Encoding.Unicode, 0);
                }
                _File.AutoFlush = _AutoFlush;
            }
            catch (IOException ex)
            {
                // Only IOException is caught. It is traced, and the constructor still returns with
                // _File null, so later entries are dropped.
                System.Diagnostics.Trace.WriteLine(string.Format("CreateNewLogFile( {0} )出错:\n {1}", filePath, ex.ToString()));
                _File = null;
            }
        }

        #region ILogWriter

        public void Write(string format, params object[] args)
        {
            if (_Diposed) return;

            lock (_Locker)
            {
                if (_File == null) return;
                // The prefix is DateTime.Now's default text, a dot, the milliseconds padded to
                // three digits (7 ms gives "007"), and a tab.
                _File.Write("{0}.{1:000}\t", DateTime.Now.ToString(), DateTime.Now.Millisecond % 1000);
                // Write adds no line end, so the caller must supply one.
                _File.Write(format, args);

                // An explicit flush is needed only when AutoFlush is off, because with AutoFlush
                // on the writer already flushes on every write.
                if (!_AutoFlush)
                    _File.Flush();
            }
        }

        public void WriteLine(string text)
        {
            if (_Diposed) return;

            lock (_Locker)
            {
                if (_File == null) return;
                _File.Write("{0}.{1:000}\t", DateTime.Now.ToString(), DateTime.Now.Millisecond % 1000);
                _File.WriteLine(text);

                if (!_AutoFlush)
                    _File.Flush();
            }
        }

        public void WriteLine(string format, params object[] args)
        {
            if (_Diposed) return;

            lock (_Locker)
            {
                if (_File == null) return;
                _File.Write("{0}.{1:000}\t", DateTime.Now.ToString(), DateTime.Now.Millisecond % 1000);
                _File.WriteLine(format, args);

                if (!_AutoFlush)
                    _File.Flush();
            }
        }

        public void Flush()
        {
            if (_Diposed) return;
            
            if (_File != null)
            {
                _File.Flush();
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// The disposing flag is not used, so disposing and finalization close the file the same
        /// way.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (_Diposed) return;
                      
            CloseLogFile();
        }

        private void CloseLogFile()
        {
            if (_Diposed) return;

            //让关闭保存时能可靠的执行而不影响应用
            try
            {
                lock (_Locker)
                {
                    //添加基础缓存器有效性验证
                    if (_File != null && _File.BaseStream != null && _File.BaseStream.CanWrite)
                    {
                        _File.Flush();
                        _File.Close();
                        _File = null;
                    }
                }
            }
            finally
            {
                // Setting this in finally marks the writer disposed even when Flush or Close
                // throws, so later calls return at once; the exception still reaches the caller.
                _Diposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

       #region Argument

        private StreamWriter _File; 
        private string _LogFolderName;
        private bool _Diposed;
        private bool _AutoFlush;
        #endregion

       private object _Locker = new object();
    }
}
