/*
 * Selects a database backend; the explicit values fix each member's integer, whatever the
 * declaration order.
 */
namespace BRARETEC.Data
{
    [System.Serializable]
    public enum DBType : int
    {
        Odbc   = 0,
        OleDb  = 1,

        Oracle = 2,
        MSSQL = 3,
        MSSQLCE35 = 4,
        MSSQLCE40 = 5,
        MySQL = 6
    }
}
