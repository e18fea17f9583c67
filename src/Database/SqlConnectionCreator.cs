/*
 * Turns a DatabaseSettingBlock into a SqlClient connection string with server, catalog, user and
 * password keys. No integrated-security or timeout keys are set.
 */
using System.Data.SqlClient;

namespace Quarolia.Database
{
    public static class SqlConnectionCreator
    {
        /// <summary>
        /// DatabaseSettingBlock의 정보로 SqlConnection.ConnectionString을 생성한다.
        /// </summary>
        public static string CreateDbConnectionString(DatabaseSettingBlock dbSetting)
        {
            SqlConnectionStringBuilder strBuilder = new SqlConnectionStringBuilder();
            strBuilder.DataSource = dbSetting.DbServer;
            strBuilder.InitialCatalog = dbSetting.DbName;
            strBuilder.UserID = dbSetting.DbUser;
            strBuilder.Password = dbSetting.DbPass;
            // The builder quotes values that contain separators such as ';'.
            return strBuilder.ConnectionString;
        }
    }
}
