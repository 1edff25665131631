using System.Collections.Generic;

namespace Albeza.DataGateway
{
    /// <summary>
    /// Columns read together in the same way; keys may be null for a COUNT of the rows.
    /// </summary>
    public class SqliteSelectKey
    {
        public readonly SelectType selectType;
        public readonly string[] keys;

        public SqliteSelectKey(SelectType p_selectType, string[] p_keys)
        {
            selectType = p_selectType;
            keys = p_keys;
        }
    }

    /// <summary>
    /// A SELECT on one table: every column when no key is added, else the added keys in order. A
    /// select made from a statement (IsCustom) runs that statement as it is.
    /// </summary>
    public class SqliteSelect : SqliteQuery
    {
        public readonly List<SqliteSelectKey> listSelectKeys = new List<SqliteSelectKey>();

        public bool IsCustom { get; }
        public string CustomQuery { get; }

        public SqliteSelect(string p_tableName) : base(p_tableName)
        {
        }

        public SqliteSelect(SelectClauseType p_selectClauseType, string p_customQuery) : base(null)
        {
            IsCustom = true;
            CustomQuery = p_customQuery;
        }

        public void AddSqliteKey(SelectType p_selectType, string[] p_keys)
        {
            listSelectKeys.Add(new SqliteSelectKey(p_selectType, p_keys));
        }

        public void AddSqliteKey(string p_key, SelectType p_selectType)
        {
            AddSqliteKey(p_selectType, new string[] { p_key });
        }
    }
}
