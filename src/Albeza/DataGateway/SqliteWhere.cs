namespace Albeza.DataGateway
{
    /// <summary>
    /// One condition of a WHERE clause; conditions are joined with AND.
    /// </summary>
    public class SqliteWhere
    {
        public readonly string key;
        public readonly string value;
        public readonly WhereType whereType;

        public SqliteWhere(string p_key, string p_value, WhereType p_whereType)
        {
            key = p_key;
            value = p_value;
            whereType = p_whereType;
        }
    }
}
