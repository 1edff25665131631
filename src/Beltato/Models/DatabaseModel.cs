/*
 * Shared table logic for the server-synced models. It holds the table name, match keys and
 * composite index list. It writes rows to the LastRefreshDate table and deletes rows the server
 * reports as wrong. Subclasses set the table fields in their own AInitialize and override
 * CheckForDeletedData and DataRequest.
 */
using System;
using System.Collections.Generic;
using DBConnectionClasses;
using SimpleJSON;
using UnityEngine;
using Albeza;
using Albeza.DataGateway;

namespace Beltato.Models
{
    public class DatabaseModel : ConnectionModel
    {
        protected string _tableName;
        protected string[] _arrayWhereKeys;     // How to find the correct result on the database
        protected string[] _arrayCompositeIndex;

        public string tableName
        {
            get
            {
                return _tableName;
            }
        }

        public override void AInitialize()
        {
            // Set before the base call and before subclasses fill in their fields.
            // SetArrayCompositeIndex can replace this default afterwards.
            _arrayCompositeIndex = new string[] { "DOW", "NIFTY50" };

            base.AInitialize();
        }

        #region Public Functions

        /// <summary>
        /// Used from the outside to change the refresh date on the table and be able to call the database refresh process on this specific data once again to get new results
        /// </summary>
        public void UpdateTableLastRefreshDateTo(DateTime p_date, Action p_finishCallback = null)
        {
            Debug.Log("UpdateTableLastRefreshDateTo: " + p_date);

            // Writes a single LastRefreshDate row with a date-only value, matched on tableName
            // alone.
            List<Dictionary<string, string>> listInsertedClean = new List<Dictionary<string, string>>();
            Dictionary<string, string> __dataClean = new Dictionary<string, string>();
            __dataClean.Add("tableName", _tableName);
            __dataClean.Add("refreshDate", p_date.ToString("yyyy-MM-dd"));
            listInsertedClean.Add(__dataClean);

            InsertAndUpdateListOfDataAsync(listInsertedClean, "LastRefreshDate", new string[] { "tableName" },
                (p_hadUpdate) =>
                {
                    if (p_finishCallback != null)
                    {
                        p_finishCallback();
                    }
                });
        }
        #endregion

        public virtual void SetArrayCompositeIndex(string[] p_arrayCompositeIndex)
        {

        }

        #region Private Functions
        /// <summary>
        /// Default does nothing and never calls p_callbackFinish, so a subclass that starts its
        /// download from this callback must override it.
        /// </summary>
        protected virtual void CheckForDeletedData(string p_region, string p_lastRefreshDateString, Action p_callbackFinish = null)
        {

        }

        protected void UpdateLastRefreshDateForTable(DateTime p_serverCurrentTime, Action p_finishCallback)
        {
            // Insert Clean Data
            List<Dictionary<string, string>> listInsertedClean = new List<Dictionary<string, string>>();
            Dictionary<string, string> __dataClean = new Dictionary<string, string>();
            __dataClean.Add("tableName", _tableName);
            // Stored in hour format so GetLastRefreshDateAndHour can parse it back, and matched on
            // table and region so each region keeps its own refresh time.
            __dataClean.Add("refreshDate", p_serverCurrentTime.ToString(_dateHourFormat));
            __dataClean.Add("region", BeltatoBackend.instance.UserManager.User.region);
            listInsertedClean.Add(__dataClean);
            InsertAndUpdateListOfDataAsync(listInsertedClean, "LastRefreshDate", new string[] { "tableName", "region" },
                (p_hadUpdate) =>
                {
                    if (p_finishCallback != null)
                    {
                        p_finishCallback();
                    }
                }
            );
        }

        protected void DeleteWrongTableData(List<Dictionary<string, string>> p_listDataToDelete, Action p_callbackFinish)
        {
            // A null or empty list skips the async delete and calls back directly, so the download
            // still starts when nothing needs removing.
            if (p_listDataToDelete != null && p_listDataToDelete.Count > 0)
            {
                DeleteListOfDataFromTableAsync(p_listDataToDelete, _tableName, () =>
                {
                    if (p_callbackFinish != null)
                    {
                        p_callbackFinish();
                    }
                });
            }
            else
            {
                if (p_callbackFinish != null)
                {
                    p_callbackFinish();
                }
            }
        }
        #endregion
    }
}
