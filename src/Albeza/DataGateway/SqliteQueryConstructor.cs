/*
 * Turns the select, insert, update and delete query objects into SQL text for a Mono.Data.Sqlite
 * command. Each public Build method clears the command's parameters. The helpers then add values
 * through AddParameter, which names each one from the running parameter count, so the numbering
 * follows the order in which the text is built. The returned string and the command's parameters
 * only match when run together on that same command.
 */
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;

namespace Albeza.DataGateway
{
    /// <summary>
    /// Writes the SQL of the query objects. Every value goes into the command as a parameter
    /// (@p0, @p1, ...), which each Build method sets anew on the command it is given.
    /// </summary>
    public static class SqliteQueryConstructor
    {
        public static string BuildSelectQuery(SqliteSelect p_select, SqliteCommand p_command)
        {
            p_command.Parameters.Clear();
            return BuildSelect(p_select, p_command);
        }

        /// <summary>
        /// SELECT (first select), (second select), ...: each select gives one column of the row.
        /// </summary>
        public static string BuildMultipleSelectQuery(SqliteMultipleSelect p_selects, SqliteCommand p_command)
        {
            // Parameters are cleared once for the whole row, not once per select, so later selects
            // keep counting from earlier ones: two selects with one condition each use @p0 and
            // @p1.
            p_command.Parameters.Clear();
            List<string> __listColumns = new List<string>();
            foreach (SqliteSelect __select in p_selects.listSqliteSelects)
            {
                // Each select goes in parentheses as a subquery that yields one column of the row.
                __listColumns.Add("(" + BuildSelect(__select, p_command) + ")");
            }
            return "SELECT " + string.Join(", ", __listColumns);
        }

        public static string BuildInsertQuery(SqliteInsert p_insert, SqliteCommand p_command)
        {
            p_command.Parameters.Clear();
            List<string> __listValues = new List<string>();
            foreach (KeyValuePair<string, string> __pair in p_insert.dictData)
            {
                // Values and the keys joined below come from the same unchanged dictionary, so
                // column order and @p names line up.
                __listValues.Add(AddParameter(p_command, __pair.Value));
            }
            return "INSERT INTO " + p_insert.tableName + " (" + string.Join(", ", p_insert.dictData.Keys) + ") VALUES (" + string.Join(", ", __listValues) + ")";
        }

        public static string BuildUpdateQuery(SqliteUpdate p_update, SqliteCommand p_command)
        {
            p_command.Parameters.Clear();
            List<string> __listSets = new List<string>();
            foreach (KeyValuePair<string, string> __pair in p_update.dictData)
            {
                // SET values are added before the WHERE values, so two columns and one condition
                // give @p0 and @p1 in SET and @p2 in WHERE.
                __listSets.Add(__pair.Key + " = " + AddParameter(p_command, __pair.Value));
            }
            return "UPDATE " + p_update.tableName + " SET " + string.Join(", ", __listSets) + BuildWhere(p_update, p_command);
        }

        public static string BuildDeleteQuery(SqliteDelete p_delete, SqliteCommand p_command)
        {
            p_command.Parameters.Clear();
            return "DELETE FROM " + p_delete.tableName + BuildWhere(p_delete, p_command);
        }

        private static string BuildSelect(SqliteSelect p_select, SqliteCommand p_command)
        {
            List<string> __listColumns = new List<string>();
            foreach (SqliteSelectKey __selectKey in p_select.listSelectKeys)
            {
                // A COUNT with null keys counts rows; null keys with any other select type reach
                // the foreach below and throw.
                if (__selectKey.selectType == SelectType.COUNT && __selectKey.keys == null)
                {
                    __listColumns.Add("COUNT(*)");
                    continue;
                }

                foreach (string __key in __selectKey.keys)
                {
                    switch (__selectKey.selectType)
                    {
                        case SelectType.MAX: __listColumns.Add("MAX(" + __key + ")"); break;
                        case SelectType.COUNT: __listColumns.Add("COUNT(" + __key + ")"); break;
                        default: __listColumns.Add(__key); break;
                    }
                }
            }

            // A select with no keys reads every column.
            string __columns = __listColumns.Count > 0 ? string.Join(", ", __listColumns) : "*";
            return "SELECT " + __columns + " FROM " + p_select.tableName + BuildWhere(p_select, p_command);
        }

        private static string BuildWhere(SqliteQuery p_query, SqliteCommand p_command)
        {
            if (p_query.listSqliteWhere.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder __where = new StringBuilder(" WHERE ");
            for (int i = 0; i < p_query.listSqliteWhere.Count; i++)
            {
                SqliteWhere __sqliteWhere = p_query.listSqliteWhere[i];
                // Conditions are joined with AND, so conditions on id and name give " WHERE id =
                // @p0 AND name = @p1".
                __where.Append(i > 0 ? " AND " : string.Empty).Append(__sqliteWhere.key).Append(" = ").Append(AddParameter(p_command, __sqliteWhere.value));
            }
            return __where.ToString();
        }

        private static string AddParameter(SqliteCommand p_command, string p_value)
        {
            // Names stay unique on the command as long as every parameter after the Clear is added
            // here.
            string __name = "@p" + p_command.Parameters.Count;
            // A null value is stored as DBNull, so SQLite receives NULL instead of an empty
            // parameter.
            p_command.Parameters.AddWithValue(__name, (object)p_value ?? System.DBNull.Value);
            return __name;
        }
    }
}
