/*
 * Keeps a bundle-version record. Add inserts the version with today's date as text, Get reads the
 * first row back and parses that date, and Clear runs a delete with no conditions. Add does not
 * clear first, so callers decide whether to call Clear beforehand.
 */
using Beltato.Backend.DAO;
using Albeza.DataGateway;
namespace Beltato.Backend.DAO
{
    public class BeltatoBundleVersionDAO : BaseDAO{

        public BeltatoBundleVersionDAO(string p_tableName) : base(p_tableName) { }

        public BeltatoBundleVersionVO Get() {

            var __result = SelectDataFromTable(new SqliteSelect(_tableName));

            // An empty table yields null instead of a record.
            if (__result.Count == 0) { return null; }

            return new BeltatoBundleVersionVO() {
            
                bundleVersion = __result[0]["bundleVersion"],
                saveDate = System.DateTime.Parse(__result[0]["saveDate"])
            };
        }

        public void Add(string p_bundleVersion) {
            var __dictData = new System.Collections.Generic.Dictionary<string, string> { };
            __dictData.Add("bundleVersion", p_bundleVersion);
            // DateTime.Today.ToString uses the current culture's format, and Get reads it back
            // with DateTime.Parse under the current culture.
            __dictData.Add("saveDate", System.DateTime.Today.ToString());

            InsertData(new SqliteInsert(_tableName, __dictData));
        }

        public void Clear() {

            DeleteDataFromTable( new SqliteDelete(_tableName));
        }


    }
}
