// Stand-in for System.Data.OleDb, which Mono does not implement (every type throws
// NotImplementedException). The OLE DB providers and the Jet engine are Windows parts that can't
// be had here: the builder does the real key/value work through DbConnectionStringBuilder, and
// the connection only checks that the file named by "Data Source" exists when it opens.
// Compiled into src/Quarolia.csproj only when not building on Windows.
using System.Data;
using System.Data.Common;
using System.IO;

namespace System.Data.OleDb
{
    public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Provider
        {
            get { return ValueOf("Provider"); }
            set { this["Provider"] = value; }
        }

        public string DataSource
        {
            get { return ValueOf("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public bool PersistSecurityInfo
        {
            get { return Convert.ToBoolean(ValueOf("Persist Security Info") ?? "false"); }
            set { this["Persist Security Info"] = value; }
        }

        private string ValueOf(string key)
        {
            object value;
            return TryGetValue(key, out value) ? Convert.ToString(value) : null;
        }
    }

    public class OleDbConnection : DbConnection
    {
        private ConnectionState _State = ConnectionState.Closed;

        public override string ConnectionString { get; set; }

        public override ConnectionState State { get { return _State; } }

        public override void Open()
        {
            var builder = new OleDbConnectionStringBuilder { ConnectionString = ConnectionString };
            if (!File.Exists(builder.DataSource))
            {
                throw new InvalidOperationException(string.Format("Could not find file '{0}'.", builder.DataSource));
            }
            _State = ConnectionState.Open;
        }

        public override void Close()
        {
            _State = ConnectionState.Closed;
        }

        public override string Database { get { throw new NotSupportedException(); } }
        public override string DataSource { get { throw new NotSupportedException(); } }
        public override string ServerVersion { get { throw new NotSupportedException(); } }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }
        protected override DbCommand CreateDbCommand() { throw new NotSupportedException(); }
    }
}
