/*
 * Lists database server kinds, with dbtMsSqlServer first at value 0.
 */
namespace Quarolia.Database
{
    public enum DbServerTypeConstant
    {
        dbtMsSqlServer,
        dbtSybase,
        dbtOracle,
        dbtAccess,
        dbtSqlLite,
    }
}
