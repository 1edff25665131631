using System.Collections.Generic;

namespace Albeza.DataGateway
{
    /// <summary>
    /// Several selects read as one row, one column per select.
    /// </summary>
    public class SqliteMultipleSelect
    {
        public readonly List<SqliteSelect> listSqliteSelects = new List<SqliteSelect>();
    }
}
