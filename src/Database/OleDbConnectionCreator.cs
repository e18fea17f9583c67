/*
 * Turns a DatabaseSettingBlock into an OLE DB connection string. Each constructor only stores or
 * builds the settings block; CreateOledbConnectionString then switches on its server type and
 * calls one per-database builder, which reads the block's fields and returns the finished string.
 * The Access, SQL Server and Oracle strings go through OleDbConnectionStringBuilder, while the
 * Sybase one is formatted by hand.
 */
using System;
using System.Data.OleDb;

namespace Quarolia.Database
{
    public class OleDbConnectionCreator
    {
        private OleDbConnection m_DbConn;


        //-----------------------------------------------------------------
        private DatabaseSettingBlock _dbSetting;

        //-----------------------------------------------------------------

        public OleDbConnection DbConnection
        {
            get { return m_DbConn; }
        }

        //-----------------------------------------------------------------
        public OleDbConnectionCreator(DatabaseSettingBlock dbSetting)
        { _dbSetting = dbSetting; }

        public OleDbConnectionCreator(DbServerTypeConstant dbServerType,
                                      string dbHost, string dbName, string dbUser, string dbPasswd)
        {
            _dbSetting = new DatabaseSettingBlock(dbServerType, dbHost, dbName, dbUser, dbPasswd);
        }
        public OleDbConnectionCreator(string dbServerTypeString, string dbHost, string dbName, string dbUser, string dbPasswd)
        {
            // The type is named with or without its "dbt" prefix, e.g. "dbtOracle" or "Oracle"; any
            // other string means SQL Server.
            DbServerTypeConstant dserver;
            // Parsing ignores case, so "ORACLE" works too, and a null string fails both attempts
            // and yields SQL Server. A numeric string such as "99" parses to that number even when
            // no member matches, and CreateOledbConnectionString then sends it to the SQL Server
            // builder through its default case.
            if (!Enum.TryParse(dbServerTypeString, true, out dserver) && !Enum.TryParse("dbt" + dbServerTypeString, true, out dserver))
                dserver = DbServerTypeConstant.dbtMsSqlServer;

            _dbSetting = new DatabaseSettingBlock(dserver, dbHost, dbName, dbUser, dbPasswd);
        }
        //-----------------------------------------------------------------

        /// <summary>
        /// DBSettingBlock에 있는 정보를 이용해, OleDbConnection.ConnectionString에 할당할 String을 생성한다.
        /// </summary>
        public string CreateOledbConnectionString()
        {
            string result = null;

            // The dbtSqlLite case assigns nothing, so that type returns null; any value without
            // its own case gets the SQL Server string.
            switch (_dbSetting.DbServerType)
            {
                case DbServerTypeConstant.dbtMsSqlServer:
                    result = CreateOledbConnectionStringForMsSql(); break;
                case DbServerTypeConstant.dbtSybase:
                    result = CreateOledbConnectionStringForSybase(); break;
                case DbServerTypeConstant.dbtOracle:
                    result = CreateOledbConnectionStringForOracle(); break;
                case DbServerTypeConstant.dbtAccess:
                    result = CreateOledbConnectionStringForAccess(); break;
                case DbServerTypeConstant.dbtSqlLite:
                    break;
                default:
                    result = CreateOledbConnectionStringForMsSql(); break;
            }
            return result;            
        }

        public static string CreateOledbConnectionString(DatabaseSettingBlock dbSetting)
        {
            // Builds a short-lived creator around dbSetting and returns its string, for callers
            // that hold only a settings block.
            return new OleDbConnectionCreator(dbSetting).CreateOledbConnectionString();
        }

        private string CreateOledbConnectionStringForAccess()
        {
            OleDbConnectionStringBuilder cb = new OleDbConnectionStringBuilder();

            cb.Provider = "Microsoft.Jet.OLEDB.4.0";
            // For Access, the database file path comes from DbName; DbServer is not read.
            cb.DataSource = _dbSetting.DbName;
            cb["UserID"] = _dbSetting.DbUser;
            cb["Jet OLEDB:Database Password"] = _dbSetting.DbPass;

            return cb.ToString();
        }
        private string CreateOledbConnectionStringForMsSql()
        {
            OleDbConnectionStringBuilder cb = new OleDbConnectionStringBuilder();

            cb.Provider = "SQLOLEDB";
            // An empty or null server name becomes localhost.
            cb.DataSource = (String.IsNullOrEmpty(_dbSetting.DbServer) ? "localhost" : _dbSetting.DbServer);
            // With PersistSecurityInfo false, the password is not kept in the connection's
            // ConnectionString once the connection has been opened.
            cb.PersistSecurityInfo = false;
            // Windows authentication only when no SQL login is given.
            if (String.IsNullOrEmpty(_dbSetting.DbUser))
                cb["Integrated Security"] = "SSPI";
            cb["UserID"] = _dbSetting.DbUser;
            cb["PWD"] = _dbSetting.DbPass;
            cb["Initial Catalog"] = _dbSetting.DbName;


            return cb.ToString();
        }
        private string CreateOledbConnectionStringForSybase()
        {
            // Built with string.Format rather than the builder, so the values are inserted as
            // given. The doubled braces emit literal braces around the driver name, and DbName is
            // not used.
            return string.Format("Driver={{SYBASE SYSTEM 11}};Srvr={0};Uid={1};Pwd={2}",
                                 _dbSetting.DbServer,
                                 _dbSetting.DbUser,
                                 _dbSetting.DbPass);
        }
        private string CreateOledbConnectionStringForOracle()
        {
            OleDbConnectionStringBuilder cb = new OleDbConnectionStringBuilder();

            cb.Provider = "MSDAORA";
            cb.DataSource = (String.IsNullOrEmpty(_dbSetting.DbServer) ? "localhost" : _dbSetting.DbServer);
            cb.PersistSecurityInfo = false;
            // Oracle always uses integrated security, so DbUser and DbPass are not read for this
            // type.
            cb["Integrated Security"] = "True";
            cb["database"] = _dbSetting.DbName; // DbName에 ORACLE SID를 할당한다.

            return cb.ToString();
        }
    }
}
