/*
 * Holds the server type, server name, database name, login and password that the connection string
 * builders read. Its constructors fill these values, and SQL Server is the server type whenever
 * none is given.
 */
using System;

namespace Quarolia.Database
{
    #region 2013.02.05 추가,이관 : 기작업 완료된 DatabaseSettings Class 적용.
    public class DatabaseSettingBlock
    {
        private DbServerTypeConstant _DbServerType;
        private string _DbServer;
        private string _DbName;
        private string _DbUser;
        private string _DbPass;

        public DbServerTypeConstant DbServerType
        {
            get { return _DbServerType; }
            set { _DbServerType = value; }
        }

        public string DbServer
        {
            get { return _DbServer; }
            set { _DbServer = value; }
        }

        public string DbName
        {
            get { return _DbName; }
            set { _DbName = value; }
        }

        public string DbUser
        {
            get { return _DbUser; }
            set { _DbUser = value; }
        }

        public string DbPass
        {
            get { return _DbPass; }
            set { _DbPass = value; }
        }

        #region Constructor
        /// <summary>
        /// Only the server type is set here; the four strings stay null until they are assigned
        /// through the properties.
        /// </summary>
        public DatabaseSettingBlock() { _DbServerType = DbServerTypeConstant.dbtMsSqlServer; }

        /// <summary>
        /// Chains to the five-argument constructor with dbtMsSqlServer as the server type.
        /// </summary>
        public DatabaseSettingBlock(String dbServerName, String dbName,
                                    String dbUser, String dbPasswd)
            : this(DbServerTypeConstant.dbtMsSqlServer, dbServerName, dbName, dbUser, dbPasswd)
        {
        }

        public DatabaseSettingBlock(DbServerTypeConstant dbServerType,
                                    String dbServerName, String dbName,
                                    String dbUser, String dbPasswd)
        {
            _DbServerType = dbServerType;
            _DbServer = dbServerName;
            _DbName = dbName;
            _DbUser = dbUser;
            _DbPass = dbPasswd;
        }
        #endregion

        /// <summary>
        /// Returns the text built by SqlConnectionCreator.CreateDbConnectionString for this block
        /// rather than a list of the fields, so string concatenation and formatting of the block
        /// yield that string.
        /// </summary>
        public override string ToString()
        {
            return SqlConnectionCreator.CreateDbConnectionString(this);
        }
    }
    #endregion
}
