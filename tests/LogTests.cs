/*
 * Tests for the log writers and hex formatting. Each test writes to a fresh temporary or uniquely
 * named path and deletes it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Quarolia.LogWriter;
using Xunit;

namespace Quarolia.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Matches a timestamp ending in a dot, three digits and a tab.
        /// </summary>
        const string Stamp = @"[^\t\r\n]+\.\d{3}\t";

        [Fact]
        public void LogFileWriterStampsEachEntryAndStopsAfterDispose()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var log = new LogFileWriter("a.log", folder);
            log.Write("x{0}", 1);
            log.WriteLine("y");
            log.WriteLine("z{0}", 2);
            log.Dispose();
            log.WriteLine("after");

            string text = File.ReadAllText(Path.Combine(folder, "a.log"), Encoding.Unicode);
            // Write adds no line end, so the next stamp follows x1 directly; the closing $ proves
            // "after" was dropped.
            Assert.Matches("^" + Stamp + "x1" + Stamp + "y\r?\n" + Stamp + "z2\r?\n$", text);

            // A name starting with a backslash under a fresh folder name; these writes must not
            // throw.
            using (var unopened = new LogFileWriter("\\" + Guid.NewGuid().ToString("N") + "\\b.log", folder))
            {
                unopened.Write("x");
                unopened.WriteLine("y");
                unopened.WriteLine("z{0}", 2);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LogFileWriterDefaultsToTheLogFolderUnderTheBaseDirectory()
        {
            string name = Guid.NewGuid().ToString("N") + ".log";
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", name);
            // The one-argument constructor writes under the Log folder of the base directory.
            using (var log = new LogFileWriter(name)) log.WriteLine("x");
            Assert.True(File.Exists(file));
            File.Delete(file);
        }

        [Fact]
        public void HookTraceListenerTakesItsOwnAndTraceLines()
        {
            string name = Guid.NewGuid().ToString("N") + ".log";
            string file = Path.Combine(Environment.CurrentDirectory, "LOG", name);
            var log = new LogWriterByHookTraceListener(name);
            try
            {
                log.WriteLine("own {0}", 1);
                Trace.WriteLine("from trace");
                log.Flush();
            }
            finally
            {
                log.Dispose();
                // Removes the first TextWriterTraceListener so later Trace calls don't reach the
                // disposed file.
                foreach (TraceListener listener in Trace.Listeners)
                {
                    if (listener is TextWriterTraceListener) { Trace.Listeners.Remove(listener); break; }
                }
            }
            string text = File.ReadAllText(file);
            Assert.Contains("\town 1", text);
            Assert.Contains("from trace", text);
            File.Delete(file);
        }

        [Fact]
        public void ByteArrayToStringGroupsBytesAndUsesTheSignpost()
        {
            var data = new byte[10];
            for (int i = 0; i < data.Length; i++) data[i] = (byte)i;

            // Each byte becomes two hex digits, eight bytes to a group with a space before each
            // group, so 10 bytes give two groups.
            Assert.Equal(" 0001020304050607 0809", LogTextFormat.ByteArrayToString(data));
            // A count past the end is clamped to the array length.
            Assert.Equal(" 0001020304050607 0809", LogTextFormat.ByteArrayToString(data, 100));
            Assert.Equal(" 000102", LogTextFormat.ByteArrayToString(data, 3));
            // The signpost wraps the hex of the first two bytes, and no leading space appears.
            Assert.Equal("[0001]", LogTextFormat.ByteArrayToString(data, 2, new LogTextSignpost("[{0}]")));
        }
    }
}
