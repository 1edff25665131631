/*
 * Stores one login record with both fields encrypted by SecureFile. Set clears the table and
 * inserts the encrypted email and login type. Get decrypts the first row and parses the type back
 * into LoginWindow.LogInType. Both run synchronously on the calling thread.
 */
using System.Collections.Generic;
using Albeza.DataGateway;

namespace Beltato.Backend.DAO
{
    public class EncryptedDataDAO : BaseDAO
    {
        public EncryptedDataDAO(string p_tableName) : base(p_tableName) { }

        public void Set(EncryptedDataVO p_valueObject) {

            // Clearing first means Set leaves only its own row in the table, so Get's first row is
            // the most recent Set.
            Clear();

            string __table = _tableName;

            Dictionary<string, string> __dataList = new Dictionary<string, string> { };
            __dataList.Add("logInEmail", SecureFile.EncryptString(p_valueObject.logInEmail));
            // The enum is stored by its member name, which Get later parses back.
            __dataList.Add("logInType", SecureFile.EncryptString(p_valueObject.logInType.ToString()));
            
            SqliteInsert __insertSql = new SqliteInsert(__table, __dataList);

            InsertData(__insertSql);
        }

        public void Clear() {

            DeleteDataFromTable(new SqliteDelete(_tableName));
        }

        public EncryptedDataVO Get() {
            
            List<Dictionary<string, string>> __result = SelectDataFromTable(new SqliteSelect(_tableName));

            if (__result.Count == 0) { return null; }

            // Enum.Parse needs the decrypted text to still match a LogInType member name; text
            // that does not match throws.
            EncryptedDataVO __valueObject = new EncryptedDataVO {
                logInEmail = SecureFile.DecryptString(__result[0]["logInEmail"]),
                logInType = (LoginWindow.LogInType)System.Enum.Parse(typeof(LoginWindow.LogInType), SecureFile.DecryptString(__result[0]["logInType"])),
            };

            return __valueObject;

        }

    }
}
