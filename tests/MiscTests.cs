/*
 * Tests for conversion extensions, IsBetween, ValueStruct.CreateBy, AppSetting caching over an
 * IAppSettingReader, and Singleton creation under concurrent first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Quarolia.Common;
using Quarolia.ConfigManager;
using Quarolia.Extensions;
using Quarolia.Utilities;
using Xunit;

namespace Quarolia.Tests
{
    public class MiscTests
    {
        [Fact]
        public void ConversionExtensions()
        {
            // "11" in base 16 is 1×16 + 1 = 17.
            Assert.Equal(17, "11".ToByteFromHexString());
            Assert.Equal(17, "11".ToShortFromHexString());
            Assert.Equal(0x1F2E, "1F2E".ToIntFromHexString());
            // Parsed with the invariant culture, so the dot is the decimal point.
            Assert.Equal(111.1, ((object)"111.1").ToDbDouble());
            Assert.Equal(7701, ((object)"7701").ToDbInt());
            Assert.Equal(0, DBNull.Value.ToDbDouble());
            Assert.Equal(0, ((object)null).ToDbInt());
        }

        [Fact]
        public void IsBetweenTakesTheBoundsInEitherOrder()
        {
            Assert.True(5.IsBetween(1, 10));
            // Bounds may come in either order and both ends count: 10 lies within 10..1, and 11
            // does not.
            Assert.True(5.IsBetween(10, 1));
            Assert.True(10.IsBetween(10, 1));
            Assert.False(11.IsBetween(10, 1));
            Assert.False(0.IsBetween(1, 10));
            // Equal bounds admit only that one value.
            Assert.True(3.IsBetween(3, 3));
            Assert.False(4.IsBetween(3, 3));
        }

        [Fact]
        public void CreateBySetsKnownTypesOnly()
        {
            var value = new ValueStruct();
            Assert.True(value.CreateBy(5));
            Assert.Equal(5, value.Value);
            // A float is stored as a double, so 1.5f comes back equal to the double 1.5.
            Assert.True(value.CreateBy(1.5f));
            Assert.Equal(1.5, value.Value);
            var now = DateTime.Now;
            Assert.True(value.CreateBy(now));
            Assert.Equal(now, value.Value);
            // An unsupported type returns false and keeps the previous value.
            Assert.False(value.CreateBy("text"));
            Assert.Equal(now, value.Value);
        }

        /// <summary>
        /// Records each call and answers reads with "v-" plus the key, so cache hits show as
        /// missing reads.
        /// </summary>
        class Reader : IAppSettingReader
        {
            public readonly List<string> Reads = new List<string>(), Writes = new List<string>();
            public string ReadOneString(string section, string key, string defaultValue)
            {
                Reads.Add(section + "/" + key);
                return "v-" + key;
            }
            public void WriteOneString(string section, string key, string value)
            {
                Writes.Add(section + "/" + key + "=" + value);
            }
        }

        [Fact]
        public void AppSettingCachesReadsAndWritesThrough()
        {
            var reader = new Reader();
            var settings = new AppSetting(reader);

            Assert.Equal("v-Name", settings["Db", "Name"]);
            Assert.Equal("v-Name", settings["Db", "Name"]);
            // The second read came from the cache, so the reader saw only one read.
            Assert.Equal(new[] { "Db/Name" }, reader.Reads);

            // Setting writes through to the reader and updates the cached value.
            settings["Db", "Name"] = "new";
            Assert.Equal("new", settings["Db", "Name"]);
            Assert.Equal(new[] { "Db/Name=new" }, reader.Writes);

            // The single-key indexer uses the section "Setting".
            Assert.Equal("v-Port", settings["Port"]);
            Assert.Equal("Setting/Port", reader.Reads.Last());
        }

        class Counted : Singleton<Counted>
        {
            public static int Made;
            /// <summary>
            /// Counts constructions and sleeps 50 ms to widen the window in which threads can race.
            /// </summary>
            public Counted() { Interlocked.Increment(ref Made); Thread.Sleep(50); }
        }

        [Fact]
        public void SingletonGivesOneInstanceAcrossThreads()
        {
            // Eight tasks ask for the instance at once.
            var tasks = Enumerable.Range(0, 8).Select(i => Task.Run(() => Counted.Instance)).ToArray();
            Task.WaitAll(tasks);
            Assert.All(tasks, t => Assert.Same(tasks[0].Result, t.Result));
            Assert.Same(tasks[0].Result, Counted.Instance);
            // The constructor ran exactly once.
            Assert.Equal(1, Counted.Made);
        }
    }
}
