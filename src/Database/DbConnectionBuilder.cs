/*
 * Builds and opens ADO.NET connections for three providers: Access files through OLE DB Jet,
 * SQLite files, and SQL Server. Each method fills the provider's connection-string builder, opens
 * the connection and returns it open, and the caller must close it. Failures are handled
 * differently. The Access path lets open errors reach the caller. The SQLite path returns null
 * when the file is missing and creation is not allowed. The SQL Server paths catch SqlException
 * and return null.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.IO;


namespace Quarolia.Database
{
    public static class DbConnectionBuilder
    {
        public static DbConnection CreateAccess_DbConnection(string mdbFileName)
        {
            // Uses the user "Admin" with an empty database password.
            return CreateAccess_DbConnection(mdbFileName, "Admin", string.Empty);
        }

        public static DbConnection CreateAccess_DbConnection(string mdbFileName, string userId, string userPWD)
        {
            DbConnection conn;

            OleDbConnectionStringBuilder connStrBuilder = new OleDbConnectionStringBuilder();

            #region 默认内部设定

            connStrBuilder["Provider"] = "Microsoft.Jet.OLEDB.4.0";
            connStrBuilder["Data Source"] = mdbFileName;
            connStrBuilder["User Id"] = userId;
            connStrBuilder["Jet OLEDB:Database Password"] = userPWD;

            #endregion

            #region 添加数据库锁定模式声明

            connStrBuilder.Add("Jet OLEDB:Database Locking Mode", 1);
            #endregion

            conn = new OleDbConnection();
            conn.ConnectionString = connStrBuilder.ConnectionString;
            // Errors from Open, such as a missing or locked file, are not caught here and reach
            // the caller.
            conn.Open();
            return conn;
        }

        public static DbConnection CreateSQLite_DbConnection(string sqliteFileName)
        {
            return CreateSQLite_DbConnection(sqliteFileName, string.Empty, false);
        }

        /// <summary>
        /// 根据sqlite数据库文件名创建连接对象
        /// </summary>
        public static DbConnection CreateSQLite_DbConnection(string sqliteFileName, string password, bool autoCreate)
        {
            //3）判断数据库文件是否已经存在，决定生成数据库文件步骤
            DbConnection cnn = null;

            // A missing file is created only when autoCreate is true, together with its parent
            // folder if needed; otherwise the method returns null instead of throwing.
            if (!File.Exists(sqliteFileName))//3.1）不存在直接创建
            {
                //检验是否允许自动创建数据库
                if (autoCreate)
                {
                    DirectoryInfo di = Directory.GetParent(sqliteFileName);
                    //3.1.1）检验文件夹是否存在
                    if (!di.Exists) //文件夹不存在
                    {
                        //3.1.1.1）不存在则创建文件夹
                        di.Create();
                    }

                    //3.1.2)创建数据库文件
                    SQLiteConnection.CreateFile(sqliteFileName);
                }
                else//不允许自动建立数据时返回null
                {
                    return null;
                }
            }

            // A file that already exists, or was just created, is opened the same way through the
            // SQLite provider factory.
            cnn = SQLiteFactory.Instance.CreateConnection();
            // The file name is placed in the connection string unchanged.
            cnn.ConnectionString = "Data Source=" + sqliteFileName;
            // A password opens, or on creation encrypts, the file with that key.
            if (!string.IsNullOrEmpty(password))
                cnn.ConnectionString = new SQLiteConnectionStringBuilder(cnn.ConnectionString) { Password = password }.ConnectionString;
            cnn.Open();
            return cnn;
        }

        public static DbConnection CreateMSSQL_DbConnection(string connectionString)
        {
            DbConnection conn;

            try
            {
                // Only SqlException from Open turns into a null result; an ArgumentException from
                // a malformed connection string still reaches the caller.
                conn = new SqlConnection();
                conn.ConnectionString = connectionString;
                conn.Open();
            }
            catch (SqlException)
            {
                conn = null;
            }

            return conn;
        }

        public static DbConnection CreateMSSQL_DbConnection(string dbServerName, string dbName, string dbUser, string dbPasswd)
        {
            DbConnection conn;

            try
            {
                // The first open uses a 15-second connect timeout, so an unreachable server fails
                // in about that time and the method returns null.
                conn = new SqlConnection();
                conn.ConnectionString = CreateMSSQL_DbConnectionString(dbServerName, dbName, dbUser, dbPasswd, 15);
                conn.Open();

                if (conn.State == System.Data.ConnectionState.Open)
                    conn.Close();

                // After the check succeeds, a second connection is opened and returned; its string
                // carries a connect timeout of 60000 seconds.
                conn = new SqlConnection();
                conn.ConnectionString = CreateMSSQL_DbConnectionString(dbServerName, dbName, dbUser, dbPasswd, 60000);
                conn.Open();

            }
            catch (SqlException)
            {
                conn = null;
            }
            return conn;
        }

        private static string CreateMSSQL_DbConnectionString(string dbServerName, string dbName, string dbUser, string dbPasswd, int connectTimeout)
        {
            SqlConnectionStringBuilder strBuilder = new SqlConnectionStringBuilder();
            strBuilder.DataSource = dbServerName;
            strBuilder.InitialCatalog = dbName;
            strBuilder.UserID = dbUser;
            strBuilder.Password = dbPasswd;
            strBuilder.ConnectTimeout = connectTimeout;

            // The match is case-sensitive, and "local" may appear anywhere in the name, so
            // "localhost" and "(local)\SQLEXPRESS" both switch to Windows authentication, while
            // "LOCAL" does not.
            if (dbServerName.IndexOf("local") >= 0 || dbServerName == "(.)" || dbServerName == "." || dbServerName == "127.0.0.1")
            {
                strBuilder.IntegratedSecurity = true;
            }
            return strBuilder.ConnectionString;
        }
    }
}
