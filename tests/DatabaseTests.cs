/*
 * xUnit tests pin down the database helpers: password encryption round trips, connection strings
 * for each DbServerTypeConstant, and DbConnectionBuilder connections to a file, to SQL Server and
 * to SQLite. The SQL Server test starts a python3 script listening on a second loopback address,
 * at a port from TcpTests.FreePort.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quarolia.Database;
using Xunit;

namespace Quarolia.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void PasswdEncryptionRoundTrips()
        {
            string first = PasswdEncryption.Encryption("secret"), second = PasswdEncryption.Encryption("secret");
            Assert.StartsWith("*", first);
            // One character for the leading * and two per input character: 1 + 2 × 6 = 13 for
            // "secret".
            Assert.Equal(1 + 2 * 6, first.Length);
            // Encrypting the same text twice gives different strings, so stored values can only be
            // compared after UnEncryption.
            Assert.NotEqual(first, second);
            Assert.Equal("secret", PasswdEncryption.UnEncryption(first));
            Assert.Equal("secret", PasswdEncryption.UnEncryption(second));
            // Empty input gives empty output, with no * prefix.
            Assert.Equal("", PasswdEncryption.Encryption(""));
            // Text without the * prefix decodes to a single NUL character rather than failing.
            Assert.Equal("\0", PasswdEncryption.UnEncryption("secret"));
        }

        [Fact]
        public void SettingBlockGivesASqlClientConnectionString()
        {
            string text = new DatabaseSettingBlock("srv", "db", "usr", "pw").ToString();
            Assert.Equal("Data Source=srv;Initial Catalog=db;User ID=usr;Password=pw", text);
        }

        [Fact]
        public void OledbConnectionStringForEachServerType()
        {
            Func<DbServerTypeConstant, string> make = type => new OleDbConnectionCreator(type, "srv", "db", "usr", "pw").CreateOledbConnectionString();

            string msSql = make(DbServerTypeConstant.dbtMsSqlServer);
            Assert.Contains("Provider=SQLOLEDB", msSql);
            Assert.Contains("Data Source=srv", msSql);
            Assert.Contains("Initial Catalog=db", msSql);
            Assert.Contains("UserID=usr", msSql);
            // With a user and password no Integrated Security key appears, while blank credentials
            // switch to SSPI.
            Assert.DoesNotContain("Integrated Security", msSql);
            Assert.Contains("Integrated Security=SSPI", new OleDbConnectionCreator(DbServerTypeConstant.dbtMsSqlServer, "srv", "db", "", "").CreateOledbConnectionString());

            string oracle = make(DbServerTypeConstant.dbtOracle);
            Assert.Contains("Provider=MSDAORA", oracle);
            // dbtOracle names the catalog with a lowercase database key.
            Assert.Contains("database=db", oracle);

            string access = make(DbServerTypeConstant.dbtAccess);
            Assert.Contains("Provider=Microsoft.Jet.OLEDB.4.0", access);
            // For dbtAccess the database name, not the server, goes into Data Source.
            Assert.Contains("Data Source=db", access);

            Assert.Equal("Driver={SYBASE SYSTEM 11};Srvr=srv;Uid=usr;Pwd=pw", make(DbServerTypeConstant.dbtSybase));
            // The string constructor accepts both "Oracle" and the enum name "dbtAccess". It falls
            // back to the dbtMsSqlServer form for an unknown name.
            Assert.Equal(oracle, new OleDbConnectionCreator("Oracle", "srv", "db", "usr", "pw").CreateOledbConnectionString());
            Assert.Equal(access, new OleDbConnectionCreator("dbtAccess", "srv", "db", "usr", "pw").CreateOledbConnectionString());
            Assert.Equal(msSql, new OleDbConnectionCreator("unknown", "srv", "db", "usr", "pw").CreateOledbConnectionString());
            // dbtSqlLite yields null.
            Assert.Null(make(DbServerTypeConstant.dbtSqlLite));
            Assert.Equal(msSql, OleDbConnectionCreator.CreateOledbConnectionString(new DatabaseSettingBlock("srv", "db", "usr", "pw")));
        }

        [Fact]
        public void AccessConnectionOpensAnExistingFileOnly()
        {
            // GetTempFileName creates an empty file, so the path exists.
            string file = Path.GetTempFileName();
            using (DbConnection conn = DbConnectionBuilder.CreateAccess_DbConnection(file))
            {
                Assert.Equal(System.Data.ConnectionState.Open, conn.State);
                Assert.Contains("Provider=Microsoft.Jet.OLEDB.4.0", conn.ConnectionString);
                Assert.Contains("User Id=Admin", conn.ConnectionString);
                Assert.Contains("Jet OLEDB:Database Locking Mode=1", conn.ConnectionString);
            }
            File.Delete(file);
            // Once the file is gone, creating the connection throws.
            Assert.ThrowsAny<Exception>(() => DbConnectionBuilder.CreateAccess_DbConnection(file));
        }

        [Fact]
        public void SqlServerConnectionsOpenThroughTheStandIn()
        {
            int port = TcpTests.FreePort(IPAddress.Parse("127.0.0.2"));
            // The path climbs four folders from the test assembly's folder to reach the script.
            string script = Path.Combine(Path.GetDirectoryName(typeof(DatabaseTests).Assembly.Location), "../../../../stubs/mssql_standin.py");
            using (var standIn = Process.Start(new ProcessStartInfo("python3", script + " 127.0.0.2 " + port) { UseShellExecute = false }))
            {
                try
                {
                    // Polls up to 100 times, 50 ms apart, for about 5 seconds. If nothing ever
                    // listens, the test goes on and the asserts fail.
                    for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(50);
                    // SqlClient takes a port after a comma in the server name.
                    string server = "127.0.0.2," + port;

                    using (var conn = DbConnectionBuilder.CreateMSSQL_DbConnection(server, "mydb", "sa", "pw"))
                    {
                        Assert.Equal(System.Data.ConnectionState.Open, conn.State);
                        Assert.Equal("mydb", conn.Database);
                    }
                    using (var conn = DbConnectionBuilder.CreateMSSQL_DbConnection("Data Source=" + server + ";Initial Catalog=mydb;User ID=sa;Password=pw"))
                    {
                        Assert.Equal(System.Data.ConnectionState.Open, conn.State);
                    }
                }
                finally
                {
                    // In finally so the script process ends even when an assert fails.
                    standIn.Kill();
                }
            }
        }

        static bool Listening(int port)
        {
            // Connect succeeds only when something accepts on the port; a refused connect raises
            // SocketException.
            try { using (var probe = new TcpClient()) probe.Connect(IPAddress.Parse("127.0.0.2"), port); return true; }
            catch (SocketException) { return false; }
        }

        [Fact]
        public void SqlServerWhereNothingListensGivesNull()
        {
            string server = "127.0.0.2," + TcpTests.FreePort(IPAddress.Parse("127.0.0.2"));
            // Nothing listens on a port just found free, so both overloads return null rather than
            // throwing.
            Assert.Null(DbConnectionBuilder.CreateMSSQL_DbConnection(server, "mydb", "sa", "pw"));
            // Connect Timeout=5 caps the wait at 5 seconds.
            Assert.Null(DbConnectionBuilder.CreateMSSQL_DbConnection("Data Source=" + server + ";User ID=sa;Password=pw;Connect Timeout=5"));
        }

        [Fact]
        public void SQLiteConnectionCreatesOnlyWhenAsked()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "sub", "test.db");
            // Without the create flag, a missing file and folder give null.
            Assert.Null(DbConnectionBuilder.CreateSQLite_DbConnection(file));

            // true makes the builder create the file together with the missing sub folder.
            using (DbConnection conn = DbConnectionBuilder.CreateSQLite_DbConnection(file, "", true))
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE t (name TEXT)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO t (name) VALUES (@name)";
                cmd.Parameters.Add(new SQLiteParameter("@name", "quarolia"));
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT name FROM t";
                Assert.Equal("quarolia", cmd.ExecuteScalar());
            }
            Assert.True(File.Exists(file));

            string secret = Path.Combine(folder, "secret.db");
            // The second argument is a key: the file made with it opens again only with the same
            // key.
            using (DbConnection conn = DbConnectionBuilder.CreateSQLite_DbConnection(secret, "key", true))
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE t (name TEXT)";
                cmd.ExecuteNonQuery();
            }
            using (DbConnection conn = DbConnectionBuilder.CreateSQLite_DbConnection(secret, "key", false))
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT count(*) FROM sqlite_master";
                // One row for table t; SQLite returns counts as Int64, hence 1L.
                Assert.Equal(1L, cmd.ExecuteScalar());
            }
            // Opening the keyed file without its key must end in SQLiteException by the first
            // query.
            Assert.Throws<SQLiteException>(() =>
            {
                using (DbConnection conn = DbConnectionBuilder.CreateSQLite_DbConnection(secret))
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT count(*) FROM sqlite_master";
                    cmd.ExecuteScalar();
                }
            });
            Directory.Delete(folder, true);
        }
    }
}
