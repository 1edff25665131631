using System.Collections.Generic;

namespace Albeza.DataGateway
{
    /// <summary>
    /// An UPDATE that sets the given columns on the rows the WHERE conditions match (every row
    /// when there is none).
    /// </summary>
    public class SqliteUpdate : SqliteQuery
    {
        public readonly Dictionary<string, string> dictData;

        public SqliteUpdate(string p_tableName, Dictionary<string, string> p_dictData) : base(p_tableName)
        {
            dictData = p_dictData;
        }
    }
}
