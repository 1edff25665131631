/*
 * Base for the local data models. It points the SQLite gateway at a database in the user's
 * documents folder and wraps gateway calls. Each async wrapper runs its gateway call through
 * StartAsyncProcess. That method tracks the work under a random id in _dictAsyncNodes and runs a
 * finish action that drops the id and calls the caller's callback. A shared stop flag, set by
 * StopDataRequest and cleared by ResumeDataRequest, is checked after each gateway call to drop
 * that process's entry.
 */
using System;
using System.Collections.Generic;
using DBConnectionClasses;
using SimpleJSON;
using Albeza;
using Albeza.DataGateway;

namespace Beltato.Models
{
    public abstract class BaseModelProvider
    {
        /// <summary>
        /// Date-only format. CompositeIndexModel uses it for its server request dates.
        /// </summary>
        protected string _dateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Hour-precision format. LastRefreshDate rows are written with it, and the balance sheet
        /// model builds its request strings from it.
        /// </summary>
        protected string _dateHourFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Set by StopDataRequest and cleared only by ResumeDataRequest. While set, each async
        /// process removes its own entry once its gateway call returns.
        /// </summary>
        bool _forceStopAllAsyncConnections;

        /// <summary>
        /// Async processes currently in flight, keyed by the random ids from
        /// GenerateUniqueAsyncProcessIndex.
        /// </summary>
        Dictionary<int, ThreadNode> _dictAsyncNodes = new Dictionary<int, ThreadNode>();

        /// <summary>
        /// Subclasses call this before setting their own table fields, so the gateway's path and
        /// name are set before any query.
        /// </summary>
        public virtual void AInitialize()
        {
			GetDatabasePath();
            SqliteGateway.SetDatabasePath(GetDatabasePath());
            SqliteGateway.SetDatabaseName(GetDatabaseName());
        }

        /// <summary>
        /// Reads the single refreshDate of the row matching both this table name and the current
        /// user's region. Only the first row found is used.
        /// </summary>
        protected DateTime GetLastRefreshDateAndHour(string p_tableName)
        {
            DateTime result = DateTime.MinValue;

            SqliteSelect selectLastRefreshDateFromTable = new SqliteSelect("LastRefreshDate");
            selectLastRefreshDateFromTable.AddSqliteKey(SelectType.NONE, new string[] { "refreshDate" });
            selectLastRefreshDateFromTable.AddSqliteWhere("tableName", p_tableName, WhereType.EQUAL);
            selectLastRefreshDateFromTable.AddSqliteWhere("region", BeltatoBackend.instance.UserManager.User.region, WhereType.EQUAL);

            List<Dictionary<string, string>> listDataFound = SqliteGateway.SelectDataFromTable(selectLastRefreshDateFromTable);

            if (listDataFound != null && listDataFound.Count > 0)
            {
                // DateTime.Parse throws a FormatException if the stored text is not a date. Rows
                // written by UpdateLastRefreshDateForTable use _dateHourFormat, which it parses.
                result = DateTime.Parse(listDataFound[0]["refreshDate"]);
            }

            return result;
        }

        protected int DeleteDataFromTable(SqliteDelete p_sqliteDelete)
        {
            return SqliteGateway.DeleteDataFromTable(p_sqliteDelete);
        }

        protected List<Dictionary<string, string>> SelectDataFromTable(SqliteSelect p_sqliteSelect)
        {
            return SqliteGateway.SelectDataFromTable(p_sqliteSelect);
        }

        protected int UpdateDataOnTable(SqliteUpdate p_sqliteUpdate)
        {
            return SqliteGateway.UpdateDataOnTable(p_sqliteUpdate);
        }

        protected int SelectDataCountFromTable(string p_tableName)
        {
            return SqliteGateway.SelectDataCountFromTable(p_tableName);
        }

        protected int UpdateData(SqliteUpdate p_sqliteUpdate)
        {
            return SqliteGateway.UpdateDataOnTable(p_sqliteUpdate);
        }

        protected int InsertData(SqliteInsert p_sqliteInsert)
        {
            return SqliteGateway.InsertDataOnTable(p_sqliteInsert);
        }

        protected int UpdateListOfData(List<SqliteUpdate> p_listSqliteUpdate)
        {
            return SqliteGateway.UpdateListOfDataOnTable(p_listSqliteUpdate);
        }

        /// <summary>
        /// Returns the gateway's bool unchanged. The page-saving wrappers pass the same value on to
        /// their callbacks as dataChanged.
        /// </summary>
        protected bool InsertAndUpdateListOfData(List<Dictionary<string, string>> p_listDictData, string p_tableName, string[] p_arrayWhereKeys)
        {
            return SqliteGateway.InsertOrUpdateListOfDataOnTable(p_listDictData, p_tableName, p_arrayWhereKeys);
        }

        /// <summary>
        /// The select runs inside the async process, and the finish action hands its result to the
        /// callback. A null callback is skipped.
        /// </summary>
        protected void SelectDataFromTableAsync(SqliteSelect p_sqliteSelect, Action<List<Dictionary<string, string>>> p_callbackFinish)
        {
            List<Dictionary<string, string>> __listDictDataSelected = null;

            int __index = 0;

            __index = StartAsyncProcess(

                     () => {
                         //call gateway select
                         __listDictDataSelected = SqliteGateway.SelectDataFromTable(p_sqliteSelect);

                         //after done, check whether to cancel this process
                        if (ShouldStopConnections())
                         {
                             CancelAsyncProcess(__index);
                         }
                     },
                     () => {

                         if (p_callbackFinish != null)
                         {
                             p_callbackFinish(__listDictDataSelected);
                         }

                     }
                 );
        }

        protected void SelectDataFromTablesAsync(SqliteMultipleSelect p_sqliteSelects, Action<List<Dictionary<string, string>>> p_callbackFinish)
        {
            List<Dictionary<string, string>> __listDictDataSelected = null;

            int __index = 0;

            __index = StartAsyncProcess(

                     () => {
                         //call gateway select
                         __listDictDataSelected = SqliteGateway.SelectDataFromTables(p_sqliteSelects);

                         //after done, check whether to cancel this process
                        if (ShouldStopConnections())
                         {
                             CancelAsyncProcess(__index);
                         }
                     },
                     () => {

                         if (p_callbackFinish != null)
                         {
                             p_callbackFinish(__listDictDataSelected);
                         }

                     }
                 );
        }

        protected void InsertDataAsync(SqliteInsert p_sqliteInsert, Action p_callbackFinish)
        {
            int __index = 0;

            __index = StartAsyncProcess(

                     () => {
                         //call gateway insert
                         SqliteGateway.InsertDataOnTable(p_sqliteInsert);

                         //after done, check whether to cancel this process
                     if (ShouldStopConnections())
                         {
                             CancelAsyncProcess(__index);
                         }
                     },
                     p_callbackFinish
                 );
        }

        protected void InsertListOfDataAsync(List<SqliteInsert> p_listSqliteInsert, Action p_callbackFinish)
        {
            int __index = 0;

            __index = StartAsyncProcess(

                     () => {
                         //call gateway insert
                         SqliteGateway.InsertListOfDataOnTable(p_listSqliteInsert);

                         //after done, check whether to cancel this process
                     if (ShouldStopConnections())
                         {
                             CancelAsyncProcess(__index);
                         }
                     },
                     p_callbackFinish
                 );
        }

        protected void UpdateListOfDataAsync<T>(List<SqliteUpdate> p_listSqliteUpdate, Action p_callbackFinish) where T : class
        {
            int __index = 0;

            __index = StartAsyncProcess(

                     () => {
                         //call gateway update
                         SqliteGateway.UpdateListOfDataOnTable(p_listSqliteUpdate);

                         //after done, check whether to cancel this process
                     if (ShouldStopConnections())
                         {
                             CancelAsyncProcess(__index);
                         }
                     },
                     p_callbackFinish
                 );
        }

        protected void UpdateDataAsync(SqliteUpdate p_sqliteUpdate, Action p_callbackFinish)
        {
            int __index = 0;

            __index = StartAsyncProcess(

                     () => {
                         //call gateway update
                         SqliteGateway.UpdateDataOnTable(p_sqliteUpdate);

                         //after done, check whether to cancel this process
                     if (ShouldStopConnections())
                         {
                             CancelAsyncProcess(__index);
                         }
                     },
                     p_callbackFinish
                 );
        }

        /// <summary>
        /// Same pattern as the select wrapper, but the callback gets the gateway's changed flag
        /// instead of rows.
        /// </summary>
        protected void InsertAndUpdateListOfDataAsync(List<Dictionary<string, string>> p_listDictData, string p_tableName, string[] p_arrayWhereKeys, Action<bool> p_callbackFinish)
        {
            bool __dataChanged = false;

            int __index = 0;

            __index = StartAsyncProcess(

                     () => {
                         //call gateway insert
                         __dataChanged = SqliteGateway.InsertOrUpdateListOfDataOnTable(p_listDictData, p_tableName, p_arrayWhereKeys);

                         //after done, check whether to cancel this process
                     if (ShouldStopConnections())
                         {
                             CancelAsyncProcess(__index);
                         }
                     },
                     () => {

						if (p_callbackFinish != null)
						{
							p_callbackFinish(__dataChanged);
						}

                     }
                 );
        }

        /// <summary>
        /// JSON is turned into rows inside the async work, so the parsing cost stays off the
        /// calling path along with the database write.
        /// </summary>
        protected void InsertAndUpdatePageDataAsync<T>(JSONNode p_pageDataJSON, string p_tableName, string[] p_arrayWhereKeys, Action<bool> p_callbackFinish)
        {
            bool __dataChanged = false;

            int __index = 0;

            __index = StartAsyncProcess(

                () =>
                {
                    // Convert JSON into list of dictionary
                    List<Dictionary<string, string>> __listDataInserted = TreatPageDataDict(p_pageDataJSON);

                    //call gateway insert
                    __dataChanged = SqliteGateway.InsertOrUpdateListOfDataOnTable(__listDataInserted, p_tableName, p_arrayWhereKeys);

                    //after done, check whether to cancel this process
                    if (ShouldStopConnections())
                    {
                        CancelAsyncProcess(__index);
                    }
                },
                () =>
                {
                    if (p_callbackFinish != null)
                    {
                        p_callbackFinish(__dataChanged);
                    }
                }
            );
        }

        /// <summary>
        /// Each element of the page array becomes one row. Its keys become column names and its
        /// values become text. Subclasses can override this to reshape rows before they are saved.
        /// </summary>
        protected virtual List<Dictionary<string, string>> TreatPageDataDict(JSONNode p_pageDataJSON)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            for (int i = 0; i < p_pageDataJSON.Count; i++)
            {
                Dictionary<string, string> __dictDataInserted = new Dictionary<string, string>();
                foreach (string key in p_pageDataJSON[i].Keys)
                {
                    // The SimpleJSON node is converted to its string value through the library's
                    // implicit string conversion.
                    __dictDataInserted.Add(key, p_pageDataJSON[i][key]);
                }
                result.Add(__dictDataInserted);
            }
            return result;
        }

        /// <summary>
        /// Each dictionary becomes one delete, with one equality condition per key. All the deletes
        /// are sent to the gateway in a single call.
        /// </summary>
        protected void DeleteListOfDataFromTableAsync(List<Dictionary<string, string>> p_listDataToDelete, string p_tableName, Action p_callbackFinish)
        {
            List<SqliteDelete> __listSqlDelete = new List<SqliteDelete>();

            int __index = 0;

            __index = StartAsyncProcess(
                 () =>
                 {
                    // Converting List of dictionaries to Delete classes
                    for (int i = 0; i < p_listDataToDelete.Count; i++)
                     {
                         // DeleteWrongTableData sends only non-empty lists here, but an empty list
                         // would still start a process and call back.
                         SqliteDelete sqlDelete = new SqliteDelete(p_tableName);
                         foreach (string key in p_listDataToDelete[i].Keys)
                         {
                             sqlDelete.AddSqliteWhere(key, p_listDataToDelete[i][key], WhereType.EQUAL);
                         }
                         __listSqlDelete.Add(sqlDelete);
                     }

                    // adding delete classes to array and calling it all at the same time in the gateway
                    SqliteGateway.DeleteListOfDataOnTable(__listSqlDelete);

                     //after done, check whether to cancel this process
                    if (ShouldStopConnections())
                     {
                         CancelAsyncProcess(__index);
                     }
                 },
                 () =>
                 {
                     if (p_callbackFinish != null)
                         p_callbackFinish();
                 }
             );
        }

        protected void DeleteDataFromTableAsync(SqliteDelete p_sqliteDelete, Action p_callbackFinish)
        {
            int __index = 0;

            __index = StartAsyncProcess(

                     () => {
                         //call gateway delete
                         SqliteGateway.DeleteDataFromTable(p_sqliteDelete);

                         //after done, check whether to cancel this process
                     if (ShouldStopConnections())
                         {
                             CancelAsyncProcess(__index);
                         }
                     },
                     p_callbackFinish
                 );
        }

        /// <summary>
        /// Draws ids until one is not in use, so two live processes never share a key.
        /// </summary>
        private int GenerateUniqueAsyncProcessIndex()
        {
            int __newIndex;

            do
            {
                // The int overload of Unity's Random.Range excludes the maximum, so int.MaxValue
                // is never drawn.
                __newIndex = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            } while (_dictAsyncNodes.ContainsKey(__newIndex));

            return __newIndex;
        }

        /// <summary>
        /// Creates a new thread running p_callbackUpdate and then p_callbackFinish. The index will be added to the ongoing list and then removed after finish
        /// </summary>
        /// <param name="p_callbackUpdate">the main thread function</param>
        /// <param name="p_callbackFinish">the callback to finish the thread on the main thread</param>
        /// <returns>the index of the async process</returns>
        private int StartAsyncProcess(Action p_callbackUpdate, Action p_callbackFinish)
        {
            // This id is returned to the wrapper, whose work lambda passes it to
            // CancelAsyncProcess when a stop is requested.
            int __id = GenerateUniqueAsyncProcessIndex();

            ThreadNode __node = null;

        Thread.StartThread(

                         p_callbackUpdate,
            () =>
            {
                // The id may already be gone because CancelAsyncProcess removed it, so it is
                // checked before removal.
                if (_dictAsyncNodes.ContainsKey(__id))
                {
                    _dictAsyncNodes.Remove(__id);
                }

                if (p_callbackFinish != null)
                {
                    p_callbackFinish();
                }
            }
            );
            _dictAsyncNodes.Add(__id, __node);

            return __id;
        }

        /// <summary>
        /// Cancel a specific async process based on the id and the callback in case thread wasn't already finished
        /// </summary>
        private void CancelAsyncProcess(int p_index, Action p_callbackFinish = null)
        {
            // An unknown id is ignored, but the optional callback still runs.
            if (_dictAsyncNodes.ContainsKey(p_index))
            {
                _dictAsyncNodes[p_index]?.Cancel();
                _dictAsyncNodes?.Remove(p_index);
            }

            if (p_callbackFinish != null)
            {
                p_callbackFinish();
            }
        }

        /// <summary>
        /// Cancel all async processed on the active dictionary and also runs a callback in the end
        /// </summary>
        private void CancelAllAsyncProcess(Action p_callbackFinish = null)
        {
            int __amountAsyncProcess = _dictAsyncNodes.Count;

            if (_dictAsyncNodes.Count > 0)
            {
                foreach (ThreadNode __node in _dictAsyncNodes.Values)
                {
                    if (__node != null)
                    {
                        __node.Cancel();
                    }
                }
            }
            else
            {
                _dictAsyncNodes.Clear();

                if (p_callbackFinish != null)
                {
                    p_callbackFinish();
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can add its own stop conditions to the shared flag.
        /// </summary>
        protected virtual bool ShouldStopConnections()
        {
            return _forceStopAllAsyncConnections;
        }

        /// <summary>
        /// The flag stops only follow-up bookkeeping after a gateway call returns. Interrupting
        /// work in progress is left to the gateway's ForceStopAllConnections.
        /// </summary>
        public virtual void StopDataRequest()
        {
            // Basically any connection started or any data request being processed will be cancelled
            _forceStopAllAsyncConnections = true;
            SqliteGateway.ForceStopAllConnections();
        }

        /// <summary>
        /// Clears only the flag. A request stopped earlier must be started again through
        /// DataRequest, with its failure position if needed.
        /// </summary>
        public void ResumeDataRequest()
        {
            _forceStopAllAsyncConnections = false;
        }

        public void ApplicationQuitHandler()
        {
            StopDataRequest();
        }

		string GetDatabaseName()
		{
			return "temp.sqdb";
		}

		string GetDatabasePath()
		{
			// The documents folder is joined with "/" separators and then prefixed with
			// "URI=file:" to form the connection path given to the gateway.
			string realPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) +
					"/Briratix/Beltato/DBData";
			return "URI=file:" + realPath + "/";
		}
    }
}
