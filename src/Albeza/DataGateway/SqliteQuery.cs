using System.Collections.Generic;

namespace Albeza.DataGateway
{
    /// <summary>
    /// Table and WHERE conditions shared by the select, update and delete queries.
    /// </summary>
    public abstract class SqliteQuery
    {
        public readonly string tableName;
        public readonly List<SqliteWhere> listSqliteWhere = new List<SqliteWhere>();

        protected SqliteQuery(string p_tableName)
        {
            tableName = p_tableName;
        }

        public void AddSqliteWhere(string p_key, string p_value, WhereType p_whereType)
        {
            listSqliteWhere.Add(new SqliteWhere(p_key, p_value, p_whereType));
        }
    }
}
