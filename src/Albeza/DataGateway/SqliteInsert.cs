using System.Collections.Generic;

namespace Albeza.DataGateway
{
    /// <summary>
    /// An INSERT of one row: column name to value.
    /// </summary>
    public class SqliteInsert
    {
        public readonly string tableName;
        public readonly Dictionary<string, string> dictData;

        public SqliteInsert(string p_tableName, Dictionary<string, string> p_dictData)
        {
            tableName = p_tableName;
            dictData = p_dictData;
        }
    }
}
