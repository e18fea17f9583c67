/*
 * Sends log text to a file through a TextWriterTraceListener that it adds to the process-wide
 * Trace.Listeners collection, so Trace output from any code in the process also lands in that file
 * until Dispose removes the listener. The constructor resolves the folder and file, drops
 * DefaultTraceListener entries and registers the listener; each write method prefixes the current
 * time and a tab and takes the listener's lock.
 */
using System;
using System.Diagnostics;
using System.IO;



namespace Quarolia.LogWriter
{
	public class LogWriterByHookTraceListener : ILogWriter,IDisposable
	{
		
		private string _LogFolderName;
		private TextWriterTraceListener _FileListener;
		private bool _Diposed;

		public LogWriterByHookTraceListener(string filePath)
			: this(filePath, "")
		{
		}
		public LogWriterByHookTraceListener(string filePath,string logFolderName)
		{
			if ( string.IsNullOrEmpty(logFolderName) )
			{
				_LogFolderName = Environment.CurrentDirectory + "\\LOG";
			}
			else 
			{
			   _LogFolderName = logFolderName;

			}
			if ( !Directory.Exists(_LogFolderName)) {

				Directory.CreateDirectory(_LogFolderName);
			}
			// A bare file name such as app.log becomes the log folder plus \app.log; any path
			// containing a backslash is used as given.
			if (filePath.IndexOf("\\") < 0)
			{
				filePath = string.Format("{0}\\{1}", _LogFolderName, filePath);
			}

			for (int i = 0; i < Trace.Listeners.Count; i++)
			{
				TraceListener item = Trace.Listeners[i];
				if (item.GetType() == typeof(DefaultTraceListener))
				{
					Trace.Listeners.Remove(item);
				}
			}

			_FileListener = new TextWriterTraceListener(filePath);    
			_FileListener.IndentLevel = 1;
			// These options only shape TraceEvent and TraceData output; the Write methods below
			// add their own timestamp.
			_FileListener.TraceOutputOptions	=	TraceOptions.DateTime | TraceOptions.Timestamp | TraceOptions.Callstack;
			Trace.Listeners.Add(_FileListener);

			// Without the global lock Trace locks each listener that is not thread safe, this one
			// included, on the listener itself: the lock that the methods below take too.
			Trace.UseGlobalLock = false;
			_Diposed = false;
		}
		~LogWriterByHookTraceListener()
		{
			Dispose(false);
		}

		 
		public void Write(string format, params object[] args)
		{
			lock (_FileListener) _FileListener.Write(string.Format("{0}\t{1}", DateTime.Now ,string.Format(format, args)));
		}

		public void WriteLine(string text)
		{
		   lock (_FileListener) _FileListener.WriteLine(string.Format("{0}\t{1}", DateTime.Now, text));
		}

		public void WriteLine(string format, params object[] args)
		{
			lock (_FileListener) _FileListener.WriteLine(string.Format("{0}\t{1}", DateTime.Now, string.Format(format, args)));
		}

		public void Flush()
		{
			lock (_FileListener) _FileListener.Flush();
		}

		private void Dispose(bool disposing)
		{
			if (_Diposed) return;
			
			Trace.Listeners.Remove(_FileListener);
			_FileListener.Dispose();
			// After this the write methods cannot be used, since each locks on _FileListener.
			_FileListener = null;
			_Diposed = true;
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
