/*
 * Wraps SqliteGateway calls for table-specific subclasses. The synchronous helpers return the
 * gateway's results directly, while the Async helpers run the same gateway calls through
 * ExecuteAsync and hand results to a finish callback. Each async job is registered in
 * _dictAsyncNodes under a random unused id, and its completion wrapper removes that id;
 * _asyncNodesLock guards the add, remove and lookup steps. AInitialize must run before any query
 * so the gateway has a database path and name. CancelDataRequest sets a stop flag that each job
 * checks after its work returns, and UncancelDataRequest clears it again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Albeza.DataGateway;

namespace Beltato.Backend.DAO
{
    public abstract class BaseDAO
    {
        /// <summary>
        /// Table this instance reads and writes. The constructor sets it once, and the subclasses
        /// use it for their selects, inserts and deletes.
        /// </summary>
        protected string                                    _tableName                          = null;
        /// <summary>
        /// Patterns for DateTime.ToString. The date-only one writes a zero-padded year-month-day
        /// text, so month 3 comes out as 03, and any time of day is dropped.
        /// </summary>
        protected string                                    _dateFormat                         = "yyyy-MM-dd";
        protected string                                    _dateHourFormat                     = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Set by CancelDataRequest and cleared by UncancelDataRequest. It is read inside each
        /// job's work wrapper only after the job's own work has returned.
        /// </summary>
        private bool                                        _forceStopAllAsyncConnections       = false;
        /// <summary>
        /// Maps a random int id to a job's node. StartAsyncProcess adds entries; they are removed
        /// when the job completes or when CancelAsyncProcess runs for that id.
        /// </summary>
        private Dictionary<int, Albeza.ThreadNode>             _dictAsyncNodes                     = new Dictionary<int, Albeza.ThreadNode>();
        /// <summary>
        /// Lock object for adding, removing and looking up entries in _dictAsyncNodes, since the
        /// completion wrappers also touch the dictionary.
        /// </summary>
        private readonly object                             _asyncNodesLock                     = new object();

        /// <summary>
        /// Only stores the table name. No database setup happens until AInitialize is called.
        /// </summary>
        public BaseDAO(string p_tableName) { 

            _tableName                                      = p_tableName;

        }

        /// <summary>
        /// The path and file name are set on SqliteGateway, not on this object, so they apply to
        /// whatever the gateway serves next.
        /// </summary>
        public virtual void AInitialize() {

            SqliteGateway.SetDatabasePath(GetDatabasePath());
            SqliteGateway.SetDatabaseName(GetDatabaseName());
        }

        #region Public Methods - Sqlite Methods

        /// <summary>
        /// This and the synchronous helpers below call SqliteGateway on the calling thread. They
        /// return its row counts, rows or flags unchanged.
        /// </summary>
        protected int DeleteDataFromTable(SqliteDelete p_sqliteDelete) {

            return SqliteGateway.DeleteDataFromTable(p_sqliteDelete);
        }

        protected List<Dictionary<string, string>> SelectDataFromTable(SqliteSelect p_sqliteSelect) {
          
            return SqliteGateway.SelectDataFromTable(p_sqliteSelect);
        }

        protected int UpdateDataOnTable(SqliteUpdate p_sqliteUpdate) {

            return SqliteGateway.UpdateDataOnTable(p_sqliteUpdate);
        }

        /// <summary>
        /// Takes an explicit table name instead of _tableName, so it can count any table.
        /// </summary>
        protected int SelectDataCountFromTable(string p_tableName) {

            return     SqliteGateway.SelectDataCountFromTable(p_tableName);
        }

        /// <summary>
        /// Makes the same gateway call as UpdateDataOnTable.
        /// </summary>
        protected int UpdateData(SqliteUpdate p_sqliteUpdate) {

            return      SqliteGateway.UpdateDataOnTable(p_sqliteUpdate);  

        }

        protected int InsertData(SqliteInsert p_sqliteInsert) {               

            return SqliteGateway.InsertDataOnTable(p_sqliteInsert);
        }

        /// <summary>
        /// p_arrayWhere lists column names. The callers in this document pass keys that also appear
        /// in p_dictData, such as email and featureName.
        /// </summary>
        protected bool InsertOrUpdateData(Dictionary<string, string> p_dictData, string p_tableName, string[] p_arrayWhere) {

            return SqliteGateway.InsertOrUpdateData(p_dictData, p_tableName, p_arrayWhere);
        }

        protected int UpdateListOfData(List<SqliteUpdate> p_listSqliteUpdate) {

            return SqliteGateway.UpdateListOfDataOnTable(p_listSqliteUpdate);
        }

        protected bool InsertAndUpdateListOfData(List<Dictionary<string, string>> p_listDictData, string p_tableName, string[] p_arrayWhereKeys) {
            
            return SqliteGateway.InsertOrUpdateListOfDataOnTable(p_listDictData, p_tableName, p_arrayWhereKeys);
        }

        /// <summary>
        /// The result list is a captured local: the work lambda fills it and the finish lambda
        /// passes it on. If the work never assigns it, the callback receives null.
        /// </summary>
        protected void SelectDataFromTableAsync(SqliteSelect p_sqliteSelect, Action<List<Dictionary<string, string>>> p_callbackFinish) {

            List<Dictionary<string, string>> __listDictDataSelected = null;

            ExecuteAsync(() => {

                __listDictDataSelected                          = SqliteGateway.SelectDataFromTable(p_sqliteSelect);

            }, () => {

                p_callbackFinish?.Invoke(__listDictDataSelected);

            });

        }

        /// <summary>
        /// Same pattern as SelectDataFromTableAsync, but with one multi-table select.
        /// </summary>
        protected void SelectDataFromTablesAsync(SqliteMultipleSelect p_sqliteSelects, Action<List<Dictionary<string, string>>> p_callbackFinish) {

            List<Dictionary<string, string>> __listDictDataSelected                    = null;

            ExecuteAsync(()                                                             => {

                __listDictDataSelected                          = SqliteGateway.SelectDataFromTables(p_sqliteSelects);
            }, ()                                                                      => {

                p_callbackFinish?.Invoke(__listDictDataSelected);

            });
        }

        /// <summary>
        /// Work-only wrappers like this one drop the gateway's return value and pass
        /// p_callbackFinish straight through as the finish action.
        /// </summary>
        protected void InsertDataAsync(SqliteInsert p_sqliteInsert, Action p_callbackFinish) {
            ExecuteAsync(() => {
                SqliteGateway.InsertDataOnTable(p_sqliteInsert);

            }, p_callbackFinish);
        }

        protected void InsertListOfDataAsync(List<SqliteInsert> p_listSqliteInsert, Action p_callbackFinish) {
            ExecuteAsync(() => {
                SqliteGateway.InsertListOfDataOnTable(p_listSqliteInsert);

            }, p_callbackFinish);
        }

        protected void UpdateListOfDataAsync<T>(List<SqliteUpdate> p_listSqliteUpdate , Action p_callbackFinish ) where T : class {
            ExecuteAsync(() => {

                SqliteGateway.UpdateListOfDataOnTable(p_listSqliteUpdate);

            }, p_callbackFinish);
        }

        protected void UpdateDataAsync(SqliteUpdate p_sqliteUpdate , Action p_callbackFinish) {

            ExecuteAsync(()=>{

                SqliteGateway.UpdateDataOnTable(p_sqliteUpdate);

            } , p_callbackFinish );
        }

        protected void InsertOrUpdateDataAsync(Dictionary<string, string> p_dictData, string p_tableName, string[] p_arrayWhere, Action<bool> p_callbackFinish) {

            // Starts as false, so the callback reports false if the gateway's result was never
            // stored.
            bool                    __updated       = false;

            ExecuteAsync(()         => {

                __updated           = SqliteGateway.InsertOrUpdateData(p_dictData, p_tableName, p_arrayWhere);

            }, ()                   => {

                p_callbackFinish?.Invoke(__updated);

            });
        }

        protected void InsertAndUpdateListOfDataAsync(List<Dictionary<string, string>> p_listDictData, string p_tableName , string[] p_arrayWhereKeys , Action<bool> p_callbackFinish ) {

            bool                __dataChanged                               = false;

            ExecuteAsync(()     => {

                __dataChanged   = SqliteGateway.InsertOrUpdateListOfDataOnTable(p_listDictData , p_tableName , p_arrayWhereKeys);

            } , () => {

                p_callbackFinish?.Invoke( __dataChanged );

            } );
        }

        /// <summary>
        /// Turns a JSON array of objects into one string dictionary per element, using each field's
        /// Value text. For example, an element with id 5 and name a becomes {id:"5", name:"a"}. All
        /// rows are then upserted in one gateway call. The conversion runs inside the work lambda,
        /// not before ExecuteAsync.
        /// </summary>
        protected void InsertAndUpdatePageDataAsync<T>(SimpleJSON.JSONNode p_pageDataJSON, string p_tableName, string[] p_arrayWhereKeys, Action<bool> p_callbackFinish) {

            bool __dataChanged = false;

            ExecuteAsync(() => {
                
                List<Dictionary<string, string>> __listDictData = new List<Dictionary<string, string>>();
                for (int i = 0; i < p_pageDataJSON.Count; i++) {
                   
                    Dictionary<string, string> __dictData = new Dictionary<string, string>();

                    foreach(string __key in p_pageDataJSON[i].Keys) {
                        __dictData.Add(__key, p_pageDataJSON[i][__key].Value);
                    }

                    __listDictData.Add(__dictData);

                }

                __dataChanged = SqliteGateway.InsertOrUpdateListOfDataOnTable(__listDictData, p_tableName, p_arrayWhereKeys);
                      


            } , () => {

                p_callbackFinish?.Invoke(__dataChanged);

            } );
        }

        /// <summary>
        /// Builds one SqliteDelete per dictionary, and every pair becomes an equality condition.
        /// For example, {email:a, level:2} gives conditions email = a and level = 2. An empty
        /// dictionary yields a delete with no conditions.
        /// </summary>
        protected void DeleteListOfDataFromTableAsync(List<Dictionary<string, string>> p_listDataToDelete, string p_tableName, Action p_callbackFinish) {

            ExecuteAsync(() => {

                List<SqliteDelete> __listSqliteDelete = new List<SqliteDelete>();
                for (int i = 0; i < p_listDataToDelete.Count; i++) {

                    SqliteDelete __sqliteDelete = new SqliteDelete(p_tableName);

                    foreach (KeyValuePair<string, string> __pairs in p_listDataToDelete[i]) {
                        __sqliteDelete.AddSqliteWhere(__pairs.Key, __pairs.Value, WhereType.EQUAL);
                    }

                    __listSqliteDelete.Add(__sqliteDelete);

                }

                SqliteGateway.DeleteListOfDataOnTable(__listSqliteDelete);

            } , p_callbackFinish );
        }

        protected void DeleteDataFromTableAsync(SqliteDelete p_sqliteDelete, Action p_callbackFinish) {
            ExecuteAsync(() => {

                SqliteGateway.DeleteDataFromTable(p_sqliteDelete);

            },p_callbackFinish);
        }

        #endregion

        #region Private Methods - Backend operations

        /// <summary>
        /// Draws random ints until one is not already a key in _dictAsyncNodes.
        /// UnityEngine.Random.Range with int arguments excludes the upper bound, so Int32.MaxValue
        /// is never drawn.
        /// </summary>
        private int GenerateUniqueAsyncProcessIndex() {

            int __index                                     = 0;

            lock (_asyncNodesLock) do {

                __index                                     = UnityEngine.Random.Range(Int32.MinValue , Int32.MaxValue);

            } while (_dictAsyncNodes.ContainsKey(__index));

            return __index;         
        }

        #endregion

        #region Public Methods - Async Operations

        /// <summary>
        /// Wraps p_actionMethod so that, once it returns, a pending stop request cancels this job's
        /// entry by id. The work lambda reads __index through the closure.
        /// </summary>
        protected void ExecuteAsync(Action p_actionMethod, Action p_actionFinish) {

            int __index                                     = 0;

            __index                                         = StartAsyncProcess(()=> {

                p_actionMethod?.Invoke();

                if (_forceStopAllAsyncConnections){
                    CancelAsyncProcess(__index);
                }
                    
            } , p_actionFinish);
        }

        private int StartAsyncProcess(Action p_callbackUpdate , Action p_callbackFinish) {

            // Gets a fresh id, then starts the work with a finish wrapper. The wrapper first
            // removes the id from _dictAsyncNodes and then runs p_callbackFinish, and the id is
            // recorded after the start call.
            int __id                                        = GenerateUniqueAsyncProcessIndex();
            Albeza.ThreadNode __node                           = null;

            Albeza.Thread.StartThread(        p_callbackUpdate , () => {
                // The ContainsKey check skips ids already removed by CancelAsyncProcess, so
                // cancellation and completion do not both try to remove the same id.
                lock (_asyncNodesLock) if (_dictAsyncNodes.ContainsKey(__id)){
                    _dictAsyncNodes.Remove(__id);
                }                

                p_callbackFinish?.Invoke();
            });
            lock (_asyncNodesLock) _dictAsyncNodes.Add(__id, __node);
            return __id;
        }

        //If you're not sure if there's task still executing. Provide callback.
        private void CancelAsyncProcess(int p_index , Action p_callbackFinish = null) {

            // Cancels the stored node if the id is present and removes the id. An unknown id is
            // ignored, but p_callbackFinish still runs in either case.
            lock (_asyncNodesLock) if(_dictAsyncNodes.ContainsKey(p_index)) {

                // The null-conditional skips Cancel when the stored node is null.
                _dictAsyncNodes[p_index]?.Cancel();
                _dictAsyncNodes.Remove(p_index);
            }


            //Callback after cancelling the process.
            p_callbackFinish?.Invoke();
        }

        /// <summary>
        /// When any jobs are registered, this cancels each stored node and returns without clearing
        /// the dictionary or running the callback. Only when no jobs are registered does it clear
        /// the dictionary and call p_callbackFinish.
        /// </summary>
        private void CancelAllAsyncProcess(Action p_callbackFinish = null) {

            int __count = _dictAsyncNodes.Count;
            lock (_asyncNodesLock) if (_dictAsyncNodes.Count > 0) { 
            
                foreach (Albeza.ThreadNode __node in _dictAsyncNodes.Values) {
                    __node?.Cancel();
                }

                return;
            }

            lock (_asyncNodesLock) _dictAsyncNodes.Clear();

            //Callback after cancelling the process.
            p_callbackFinish?.Invoke();
        }

        public void CancelDataRequest() {

            // Affects only this instance's jobs, and only after each job's work has returned; the
            // gateway stop call is separate and applies to the gateway.
            _forceStopAllAsyncConnections                   = true;
            SqliteGateway.ForceStopAllConnections();
        }

        //once set force stop to false it can access new connections.
        public void UncancelDataRequest() {

            _forceStopAllAsyncConnections                   = false;
        }

        #endregion

        #region Event Handlers

        public void ApplicationQuitHandler() {

            // Application-quit handler that performs the same steps as CancelDataRequest.
            CancelDataRequest();
        }

        #endregion

        #region Private Methods


        private string GetDatabaseName() { 

            // Fixed file name that AInitialize passes to SqliteGateway separately from the path.
            return                                          "temp.sqdb";
        }

        private string GetDatabasePath() {

            // Environment.SpecialFolder.MyDocuments resolves per user and platform; the subfolders
            // are appended with forward slashes.
            string __path                                   = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Briratix/Beltato/DBData";
            // Returns a connection-style prefix, URI=file: plus the folder and a trailing slash,
            // so that the gateway can append the file name.
            return                                          "URI=file:" + __path + "/";
           


        }
        #endregion

    }

}
