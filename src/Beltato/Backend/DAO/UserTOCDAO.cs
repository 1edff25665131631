/*
 * Stores per-user TOC progress rows in a SQLite table, each identified by the pair of user email
 * and toc_id. Values are flattened to strings on write and parsed back with int.Parse,
 * DateTime.Parse and Enum.Parse on read, so the ToString formats used here must stay readable by
 * those parsers. The sentToServer column tracks whether a row has been synced: GetUnsentUserTOC
 * reads rows still at "0", Update can change the flag, and the UserTOCObject overload always
 * writes "1". All operations are asynchronous and report through optional callbacks.
 */
using System;
using System.Collections.Generic;
using Albeza.DataGateway;
using Beltato.Backend.Connector;

namespace Beltato.Backend.DAO
{
    public class UserTOCDAO : BaseDAO {
        public UserTOCDAO (string p_tableName) : base (p_tableName) {
        }

        public void Add (UserTOCVO p_userTOCVO, Action p_callbackFinish) {
            // Inserts or updates one row matched on both userEmail and toc_id, so saving the same
            // pair twice leaves a single row.
            InsertOrUpdateDataAsync(ConvertUserTOCVOToUserTOCData(p_userTOCVO), _tableName, new string[] { "userEmail", "toc_id" }, (bool p_updated) => {
                if (p_callbackFinish != null) {
                    p_callbackFinish();
                }
            });
        }

        public void Add (List<UserTOCVO> p_listUserTOCVO, Action p_callbackFinish) {
            List<Dictionary<string, string>> l_listOfUserTOCData = new List<Dictionary<string, string>>();
            // Builds the same columns as ConvertUserTOCVOToUserTOCData for each item and saves
            // them in one list call.
            for (int i = 0; i < p_listUserTOCVO.Count; i++) {
                Dictionary<string, string> l_dicUserTOC = new Dictionary<string, string>();
                l_dicUserTOC.Add("userEmail", p_listUserTOCVO[i].userEmail);
                // tocID is stored as its decimal string, which int.Parse reads back when loading.
                l_dicUserTOC.Add("toc_id", p_listUserTOCVO[i].tocID.ToString());
                l_dicUserTOC.Add("lastUpdated", p_listUserTOCVO[i].lastUpdated.ToString());
                l_dicUserTOC.Add("sentToServer", p_listUserTOCVO[i].sentToServer.ToString());
                l_dicUserTOC.Add("completionState", p_listUserTOCVO[i].completionState.ToString());
                l_listOfUserTOCData.Add(l_dicUserTOC);
            }
            InsertAndUpdateListOfDataAsync(l_listOfUserTOCData, _tableName, new string[] { "userEmail", "toc_id" }, (bool p_updated) => {
                if (p_callbackFinish != null) {
                    p_callbackFinish();
                }
            });
        }

        public void Add (List<UserTOCObject> p_listUserTOCObject, Action p_callbackFinish) {
            List<Dictionary<string, string>> l_listOfUserTOCData = new List<Dictionary<string, string>>();
            for (int i = 0; i < p_listUserTOCObject.Count; i++) {
                Dictionary<string, string> l_dicUserTOC = new Dictionary<string, string>();
                l_dicUserTOC.Add("userEmail", p_listUserTOCObject[i].userEmail);
                l_dicUserTOC.Add("toc_id", p_listUserTOCObject[i].tocID.ToString());
                l_dicUserTOC.Add("lastUpdated", p_listUserTOCObject[i].lastUpdated.ToString());
                // Rows from this overload are always marked as already sent, whatever the source
                // object holds.
                l_dicUserTOC.Add("sentToServer", "1");
                l_dicUserTOC.Add("completionState", p_listUserTOCObject[i].completionState.ToString());
                l_listOfUserTOCData.Add(l_dicUserTOC);
            }
            InsertAndUpdateListOfDataAsync(l_listOfUserTOCData, _tableName, new string[] { "userEmail", "toc_id" }, (bool p_updated) => {
                if (p_callbackFinish != null) {
                    p_callbackFinish();
                }
            });
        }

        public void Update (UserTOCVO p_userTOCVO, Action p_callbackFinish) {
            Dictionary<string, string> l_dicData = new Dictionary<string, string>();
            // Only the sync flag, completion state and timestamp change; the email and toc_id pair
            // selects the row.
            l_dicData.Add("sentToServer", p_userTOCVO.sentToServer.ToString());
            l_dicData.Add("completionState", p_userTOCVO.completionState.ToString());
            l_dicData.Add("lastUpdated", p_userTOCVO.lastUpdated.ToString());

            SqliteUpdate l_sqliteUpdate = new SqliteUpdate(_tableName, l_dicData);
            l_sqliteUpdate.AddSqliteWhere("userEmail", p_userTOCVO.userEmail, WhereType.EQUAL);
            l_sqliteUpdate.AddSqliteWhere("toc_id", p_userTOCVO.tocID.ToString(), WhereType.EQUAL);

            UpdateDataAsync(l_sqliteUpdate, p_callbackFinish);
        }

        public void GetUnsentUserTOC (string p_userEmail, Action<List<UserTOCVO>> p_callbackFinish) {
            SqliteSelect l_sqliteSelect = new SqliteSelect(_tableName);
            l_sqliteSelect.AddSqliteWhere("userEmail", p_userEmail, WhereType.EQUAL);
            // "0" matches the string form written for an unsent sentToServer value of 0.
            l_sqliteSelect.AddSqliteWhere("sentToServer", "0", WhereType.EQUAL);

            SelectDataFromTableAsync(l_sqliteSelect, (List<Dictionary<string, string>> p_listUserTOC) => {
                if (p_callbackFinish != null) {
                    p_callbackFinish(ConvertUserTOCDataToUserTOCVO(p_listUserTOC));
                }
            });
        }
        
        public void GetNearestLastUpdatedUserTOC (string p_userEmail, Action<DateTime> p_callbackFinish) {
            SqliteSelect l_sqliteSelect = new SqliteSelect(_tableName);
            l_sqliteSelect.AddSqliteWhere("userEmail", p_userEmail, WhereType.EQUAL);

            SelectDataFromTableAsync(l_sqliteSelect, (List<Dictionary<string, string>> p_listDictData) => {
                // Starts at DateTime.MinValue, which is what the callback receives when the user
                // has no rows or none parse.
                DateTime l_lastUserTOCUpdated = DateTime.MinValue;
                for (int i = 0; i < p_listDictData.Count; i++) {
                    DateTime l_date;
                    // Rows whose lastUpdated fails to parse are skipped instead of throwing. For
                    // rows holding one unreadable value and two valid timestamps, the later
                    // timestamp is returned.
                    if (DateTime.TryParse(p_listDictData[i]["lastUpdated"], out l_date) && l_date > l_lastUserTOCUpdated) {
                        l_lastUserTOCUpdated = l_date;
                    }
                }

                if (p_callbackFinish != null) {
                    p_callbackFinish(l_lastUserTOCUpdated);
                }
            });
        }

        private Dictionary<string, string> ConvertUserTOCVOToUserTOCData (UserTOCVO p_userTOCVO) {
            Dictionary<string, string> l_dictData = new Dictionary<string, string>();
            l_dictData.Add("userEmail", p_userTOCVO.userEmail);
            l_dictData.Add("toc_id", p_userTOCVO.tocID.ToString());
            l_dictData.Add("lastUpdated", p_userTOCVO.lastUpdated.ToString());
            l_dictData.Add("sentToServer", p_userTOCVO.sentToServer.ToString());
            l_dictData.Add("completionState", p_userTOCVO.completionState.ToString());
            return l_dictData;
        }

        /// <summary>
        /// Converts every row; one row with a malformed number, date or state makes the whole
        /// conversion throw.
        /// </summary>
        private List<UserTOCVO> ConvertUserTOCDataToUserTOCVO (List<Dictionary<string, string>> p_listUserTOC) {
            List<UserTOCVO> l_listUserTOC = new List<UserTOCVO>();
            for (int i = 0; i < p_listUserTOC.Count; i++) {
                l_listUserTOC.Add (
                    new UserTOCVO {
                        userEmail = p_listUserTOC[i]["userEmail"],
                        tocID = int.Parse(p_listUserTOC[i]["toc_id"]),
                        lastUpdated = DateTime.Parse(p_listUserTOC[i]["lastUpdated"]),
                        sentToServer = int.Parse(p_listUserTOC[i]["sentToServer"]),
                        completionState = (TOCVO.TOCVOStateType) Enum.Parse(typeof(TOCVO.TOCVOStateType), p_listUserTOC[i]["completionState"])
                    }
                );
            }
            return l_listUserTOC;
        }
    }
}
