namespace Albeza.DataGateway
{
    /// <summary>
    /// A DELETE of the rows the WHERE conditions match (every row when there is none).
    /// </summary>
    public class SqliteDelete : SqliteQuery
    {
        public SqliteDelete(string p_tableName) : base(p_tableName)
        {
        }
    }
}
