/*
 * Keeps backup copies of store purchase receipts per user in a SQLite table and exposes
 * asynchronous add, delete and lookup. Rows hold email, product, store type and receipt payload as
 * strings. The receipt payload is the key used when saving, while deletion matches on email, store
 * type and payload together.
 */
using System;
using System.Collections.Generic;
using Albeza.DataGateway;
using Beltato.Backend.Connector;

namespace Beltato.Backend.DAO
{
    public class UserPurchaseBackupDAO : BaseDAO {
        public UserPurchaseBackupDAO (string p_tableName) : base (p_tableName) {
        }

        public void Add (UserPurchasesBackupVO p_purchaseBackup, Action p_callbackFinish) {
            Dictionary<string, string> l_purchaseBackup = new Dictionary<string, string>();
            l_purchaseBackup.Add("email", p_purchaseBackup.email);
            l_purchaseBackup.Add("product", p_purchaseBackup.product);
            l_purchaseBackup.Add("storeType", p_purchaseBackup.storeType);
            l_purchaseBackup.Add("receiptPayload", p_purchaseBackup.receiptPayload);

            List<Dictionary<string, string>> l_lstTransactionsData = new List<Dictionary<string, string>>();
            // The single row is wrapped in a list so the shared list insert-or-update helper can
            // be used, keyed on receiptPayload; the change flag it reports is ignored.
            l_lstTransactionsData.Add(l_purchaseBackup);
            InsertAndUpdateListOfDataAsync(l_lstTransactionsData, _tableName, new string[] { "receiptPayload" }, (bool p_hasChanges) => {
                if (p_callbackFinish != null) {
                    p_callbackFinish();
                }
            });
        }

        public void Delete (UserPurchasesBackupVO p_userPurchaseBackupVO, Action p_callbackFinish) {
            SqliteDelete l_sqliteDelete = new SqliteDelete(_tableName);
            l_sqliteDelete.AddSqliteWhere("email", p_userPurchaseBackupVO.email, WhereType.EQUAL);
            l_sqliteDelete.AddSqliteWhere("storeType", p_userPurchaseBackupVO.storeType, WhereType.EQUAL);
            // All three conditions must match, so a row with the same payload but a different
            // email or store type is kept.
            l_sqliteDelete.AddSqliteWhere("receiptPayload", p_userPurchaseBackupVO.receiptPayload, WhereType.EQUAL);

            DeleteDataFromTableAsync(l_sqliteDelete, p_callbackFinish);
        }

        public void Get (string p_userEmail, Action<List<UserPurchasesBackupVO>> p_callbackFinish) {
            SqliteSelect l_sqliteSelect = new SqliteSelect(_tableName);
            l_sqliteSelect.AddSqliteWhere("email", p_userEmail, WhereType.EQUAL);

            // Each returned row becomes one value object; no rows yield an empty list, and the
            // callback is skipped when it is null.
            SelectDataFromTableAsync(l_sqliteSelect, (List<Dictionary<string, string>> p_listPurchaseBackup) => {
                List<UserPurchasesBackupVO> l_listPurchaseBackup = new List<UserPurchasesBackupVO>();
                for (int i = 0; i < p_listPurchaseBackup.Count; i++) {
                    l_listPurchaseBackup.Add(new UserPurchasesBackupVO {
                        email = p_listPurchaseBackup[i]["email"], 
                        product = p_listPurchaseBackup[i]["product"],
                        receiptPayload = p_listPurchaseBackup[i]["receiptPayload"],
                        storeType = p_listPurchaseBackup[i]["storeType"]
                    });
                }

                if (p_callbackFinish != null) {
                    p_callbackFinish(l_listPurchaseBackup);
                }
            });
        }
    }
}
