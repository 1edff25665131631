/*
 * Persists per-play performance results in a local table and forwards results to
 * ConnectorManager.BeltatoAPI. A single result is inserted asynchronously, and then the largest ID
 * is read back to set the object's Id. Server records are upserted in bulk and marked as sent, and
 * Update rewrites the sync fields of one row by Id. The readers filter by user, mode or sent flag
 * and rebuild objects through ConvertDataToUserPerformanceVO; GetLastLevelPlayed is the only
 * synchronous query.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza.DataGateway;

namespace Beltato.Backend.DAO {

    public class UserPerformanceDAO : BaseDAO{

        public UserPerformanceDAO(string p_tableName) : base(p_tableName) { }

        public void GetListUserPerformanceVO(string p_userEmail, ModeType p_modeType, Action<List<UserPerformanceVO>> p_callbackFinish) {
            // Uses the literal table name UserPerformance instead of _tableName, so it reads that
            // table whatever name was given to the constructor.
            SqliteSelect __sqliteSelect                 = new SqliteSelect("UserPerformance");
            __sqliteSelect.AddSqliteWhere("userEmail", p_userEmail, WhereType.EQUAL);
            // Matches rows only when playMode holds the same text as p_modeType.ToString(); Add
            // stores playMode exactly as the object carries it.
            __sqliteSelect.AddSqliteWhere("playMode", p_modeType.ToString(), WhereType.EQUAL);
            SelectDataFromTableAsync(__sqliteSelect, (p_listResults) => {

                List<UserPerformanceVO> __listUserPerformanceVO = new List<UserPerformanceVO>();
                for (int i = 0; i < p_listResults.Count; i++) {

                    __listUserPerformanceVO.Add(ConvertDataToUserPerformanceVO(p_listResults[i]));
                }

                p_callbackFinish?.Invoke(__listUserPerformanceVO);

            });
        }
        
        /// <summary>
        /// Numbers are written with ToString() under the current culture, and
        /// ConvertDataToUserPerformanceVO reads them back with int.Parse and float.Parse under the
        /// same culture. portfolioMarketValue goes into the portfolioMarketCap column. sentToServer
        /// and lastUpdated are not written here.
        /// </summary>
        public void Add(UserPerformanceVO p_userPerformanceVO, Action p_callbackFinish) {

            Dictionary<string, string> __sqliteData     = new Dictionary<string, string>();
            __sqliteData.Add("userEmail", p_userPerformanceVO.userEmail);
            __sqliteData.Add("scenario", p_userPerformanceVO.scenario.ToString());
            __sqliteData.Add("level", p_userPerformanceVO.level.ToString());
            // Only the date is kept, so a time of day on datePlayed is lost and reads back as
            // midnight.
            __sqliteData.Add("datePlayed", p_userPerformanceVO.datePlayed.ToString(this._dateFormat));
            __sqliteData.Add("playAttempt", p_userPerformanceVO.playAttempt.ToString());
            __sqliteData.Add("portfolioID", p_userPerformanceVO.portfolioID.ToString());
            __sqliteData.Add("portfolioMarketCap", p_userPerformanceVO.portfolioMarketValue.ToString());
            __sqliteData.Add("portfolioInitialCash", p_userPerformanceVO.portfolioInitialCash.ToString());
            __sqliteData.Add("portfolioCumulativeReturn", p_userPerformanceVO.portfolioCumulativeReturn.ToString());
            __sqliteData.Add("portfolioGain", p_userPerformanceVO.portfolioGain.ToString());
            __sqliteData.Add("portfolioPeriodicReturn", p_userPerformanceVO.portfolioPeriodicReturn.ToString());
            __sqliteData.Add("portfolioRisk", p_userPerformanceVO.portfolioRisk.ToString());
            __sqliteData.Add("portfolioSharpeRatio", p_userPerformanceVO.portfolioSharpeRatio.ToString());
            __sqliteData.Add("benchmarkCumulativeReturn", p_userPerformanceVO.benchmarkCumulativeReturn.ToString());
            __sqliteData.Add("benchmarkGain", p_userPerformanceVO.benchmarkGain.ToString());
            __sqliteData.Add("benchmarkPeriodicReturn", p_userPerformanceVO.benchmarkPeriodicReturn.ToString());
            __sqliteData.Add("benchmarkRisk", p_userPerformanceVO.benchmarkRisk.ToString());
            __sqliteData.Add("benchmarkSharpeRatio", p_userPerformanceVO.benchmarkSharpeRatio.ToString());
            __sqliteData.Add("alpha", p_userPerformanceVO.alpha.ToString());
            __sqliteData.Add("beta", p_userPerformanceVO.beta.ToString());
            __sqliteData.Add("playMode", p_userPerformanceVO.playMode);
            __sqliteData.Add("compositeIndex", p_userPerformanceVO.compositeIndex);

            // Once the insert completes, a MAX(ID) select runs, and its value is stored as
            // p_userPerformanceVO.Id before p_callbackFinish runs.
            InsertDataAsync(new SqliteInsert(_tableName, __sqliteData), () => {

                string[] __keys = new string[] { "ID" };
                SqliteSelect __sqliteSelect = new SqliteSelect(_tableName);
                __sqliteSelect.AddSqliteKey(SelectType.MAX, __keys);

                SelectDataFromTableAsync(__sqliteSelect, (p_listDictData) => {

                    // Indexes the first row directly, so a select that returns no rows throws here
                    // and the callback does not run.
                    p_userPerformanceVO.Id = Convert.ToInt32(p_listDictData[0]["ID"]);

                    p_callbackFinish?.Invoke();
                });

            });
        }

        /// <summary>
        /// Upserts records matched on userEmail, scenario, level and playAttempt, so a stored row
        /// with the same four values goes through the upsert as an existing match. Every row is
        /// written with sentToServer 1, so GetUnsentUserPerformance, which filters on 0, does not
        /// return them.
        /// </summary>
        public void Add(List<Connector.UserPerformanceObject> p_listUserPerformanceObject, Action p_callbackFinish) {

            List<Dictionary<string,string>> __listDictData = new List<Dictionary<string, string>>();
            for (int i = 0; i < p_listUserPerformanceObject.Count; i++) {
                Dictionary<string, string> __sqliteData             = new Dictionary<string, string>();
                __sqliteData.Add("userEmail", p_listUserPerformanceObject[i].UserEmail);
                __sqliteData.Add("scenario", p_listUserPerformanceObject[i].Scenario.ToString());
                __sqliteData.Add("level", p_listUserPerformanceObject[i].Level.ToString());
                __sqliteData.Add("datePlayed", p_listUserPerformanceObject[i].DatePlayed.ToString(_dateFormat));
                __sqliteData.Add("playAttempt", p_listUserPerformanceObject[i].PlayAttempt.ToString());
                __sqliteData.Add("portfolioID", p_listUserPerformanceObject[i].PortfolioID.ToString());
                __sqliteData.Add("portfolioMarketCap", p_listUserPerformanceObject[i].PortfolioPerformance.MarketCap.ToString());
                __sqliteData.Add("portfolioInitialCash", p_listUserPerformanceObject[i].PortfolioPerformance.InitialCash.ToString());
                __sqliteData.Add("portfolioCumulativeReturn", p_listUserPerformanceObject[i].PortfolioPerformance.CumulativeReturn.ToString());
                __sqliteData.Add("portfolioGain", p_listUserPerformanceObject[i].PortfolioPerformance.Gain.ToString());
                __sqliteData.Add("portfolioPeriodicReturn", p_listUserPerformanceObject[i].PortfolioPerformance.PeriodicReturn.ToString());
                __sqliteData.Add("portfolioRisk", p_listUserPerformanceObject[i].PortfolioPerformance.Risk.ToString());
                __sqliteData.Add("portfolioSharpeRatio", p_listUserPerformanceObject[i].PortfolioPerformance.SharpeRatio.ToString());
                __sqliteData.Add("benchmarkCumulativeReturn", p_listUserPerformanceObject[i].Benchmark.CumulativeReturn.ToString());
                __sqliteData.Add("benchmarkGain", p_listUserPerformanceObject[i].Benchmark.Gain.ToString());
                __sqliteData.Add("benchmarkPeriodicReturn", p_listUserPerformanceObject[i].Benchmark.PeriodicReturn.ToString());
                __sqliteData.Add("benchmarkRisk", p_listUserPerformanceObject[i].Benchmark.Risk.ToString());
                __sqliteData.Add("benchmarkSharpeRatio", p_listUserPerformanceObject[i].Benchmark.SharpeRatio.ToString());
                __sqliteData.Add("alpha", p_listUserPerformanceObject[i].Alpha.ToString());
                __sqliteData.Add("beta", p_listUserPerformanceObject[i].Beta.ToString());
                __sqliteData.Add("compositeIndex", p_listUserPerformanceObject[i].CompositeIndex);
                // Written with the default ToString() format, which
                // GetNearestLastUpdatedUserPerformance parses back with DateTime.TryParse.
                __sqliteData.Add("lastUpdated", p_listUserPerformanceObject[i].LastUpdated.ToString());
                __sqliteData.Add("playMode", p_listUserPerformanceObject[i].PlayMode.ToString());
                __sqliteData.Add("sentToServer", "1");

                __listDictData.Add(__sqliteData);
            }

            InsertAndUpdateListOfDataAsync(__listDictData, _tableName, new string[] { "userEmail", "scenario", "level", "playAttempt" }, (p_updated) => {

                p_callbackFinish?.Invoke();
            });

        }

        public void SendPortfolioPerformanceToServer( UserPerformanceVO p_userPerformance , List<PortfolioVO.PortfolioRiskReturn> p_listPortfolioRiskReturn , Action p_callbackSuccess , Action p_callbackFailed ) {

            // Routes the remote call's completion: IsSuccess runs p_callbackSuccess, and any other
            // outcome runs p_callbackFailed, never both. The local table is not touched; Update is
            // the method here that writes sentToServer.
            Beltato.Backend.Connector.ConnectorManager.BeltatoAPI.UserPerformance.AddPortfolioPerformance(p_userPerformance , p_listPortfolioRiskReturn , (p_source, p_eventArgs) => {

                if (p_eventArgs.IsSuccess) {
                    p_callbackSuccess?.Invoke();
                    return;
                }

                p_callbackFailed?.Invoke();

            });
        }

        /// <summary>
        /// Updates the row matching p_userPerformanceVO.Id.
        /// </summary>
        public void Update(UserPerformanceVO p_userPerformanceVO, Action p_callbackFinish) {

            // Only sentToServer, playAttempt and lastUpdated are rewritten; all other columns of
            // the row keep their values.
            Dictionary<string, string> __sqliteLogData              = new Dictionary<string, string>();
            // GetUnsentUserPerformance matches the text 0, so this ToString() result decides
            // whether the row is still seen as unsent.
            __sqliteLogData.Add("sentToServer", p_userPerformanceVO.sentToServer.ToString());
            __sqliteLogData.Add("playAttempt", p_userPerformanceVO.playAttempt.ToString());
            __sqliteLogData.Add("lastUpdated", p_userPerformanceVO.lastUpdated.ToString() );

            SqliteUpdate __sqliteUpdate                             = new SqliteUpdate(_tableName, __sqliteLogData);
            // The where list is taken from the update object and appended to directly, so the ID
            // condition becomes part of __sqliteUpdate.
            List<SqliteWhere> __listSqliteWhere                     = __sqliteUpdate.listSqliteWhere;
            __listSqliteWhere.Add(new SqliteWhere("ID", p_userPerformanceVO.Id.ToString(), WhereType.EQUAL));

            UpdateDataAsync( __sqliteUpdate, p_callbackFinish);
        }

        public void GetUnsentUserPerformance(string p_userEmail, Action<List<UserPerformanceVO>> p_callbackFinish) {

            // Selects the user's rows whose sentToServer text is exactly 0; rows from the bulk Add
            // carry 1 and are left out.
            SqliteSelect sqliteSelect                       = new SqliteSelect(_tableName);
            sqliteSelect.AddSqliteWhere("userEmail", p_userEmail, WhereType.EQUAL);
            sqliteSelect.AddSqliteWhere("sentToServer", "0", WhereType.EQUAL);

            SelectDataFromTableAsync(sqliteSelect, (__listDictData)=> {

                List<UserPerformanceVO> __listUserStats     = new List<UserPerformanceVO>();

                for (int i = 0; i < __listDictData.Count; i++) {
                    __listUserStats.Add(ConvertDataToUserPerformanceVO(__listDictData[i]));
                }

                p_callbackFinish?.Invoke(__listUserStats);

            } );
        }

        public int GetLastLevelPlayed(string p_userEmail, int p_scenario ) {

            // Synchronous MAX(level) over the user's rows in one scenario. If the select returns
            // one row with an empty or unparsable level, TryParse fails, sets its out value to 0,
            // and 0 is returned, the same as for no rows.
            var __sqliteSelect                              = new SqliteSelect(_tableName);
            //Assign the key and where
            __sqliteSelect.AddSqliteKey(SelectType.MAX, new string[] { "level" });
            __sqliteSelect.AddSqliteWhere("userEmail", p_userEmail, WhereType.EQUAL);
            __sqliteSelect.AddSqliteWhere("scenario", p_scenario.ToString(), WhereType.EQUAL);

            //Select and get results
            var __result                                    = SelectDataFromTable(__sqliteSelect);

            //Invalid or no results
            if (__result.Count == 0) { return 0; }

            //Convert to int.
            int __lastLevelPlayed                           = 0;
            int.TryParse(__result[0]["level"], out __lastLevelPlayed);

            return __lastLevelPlayed;
        }

        /// <summary>
        /// Reports DateTime.MinValue when nothing is found or no value can be parsed. The stored
        /// texts are parsed and compared as dates.
        /// </summary>
        public void GetNearestLastUpdatedUserPerformance( string p_userEmail , Action<DateTime> p_callbackFinished ) {
            // Loads every row for the user and keeps the latest parsable lastUpdated. For example,
            // texts for day 3 and day 7 of a month plus one empty value report day 7, because the
            // empty value fails TryParse and is skipped.
            var __sqliteSelect                              = new SqliteSelect(_tableName);
            //Assign the where
            __sqliteSelect.AddSqliteWhere("userEmail", p_userEmail, WhereType.EQUAL);

            //Select and get results
            SelectDataFromTableAsync(__sqliteSelect , (p_listDictData) => {

                DateTime        __lastUpdated                           = DateTime.MinValue;
                for (int i = 0; i < p_listDictData.Count; i++) {
                    DateTime    __date;
                    // Parsing uses the current culture, the same culture that ToString() used when
                    // Update and the bulk Add wrote the value.
                    if (DateTime.TryParse(p_listDictData[i]["lastUpdated"], out __date) && __date > __lastUpdated) {
                        __lastUpdated                                   = __date;
                    }
                }

                p_callbackFinished?.Invoke( __lastUpdated);
            });

           
        }

        /// <summary>
        /// Rebuilds one object from a row. A missing column or text that does not parse throws, and
        /// the reader methods that call this do not catch it, so one bad row stops the whole list.
        /// portfolioMarketCap fills portfolioMarketValue, mirroring Add, and sentToServer and
        /// lastUpdated are not read back.
        /// </summary>
        private UserPerformanceVO ConvertDataToUserPerformanceVO(Dictionary<string, string> p_dictData) {

            UserPerformanceVO           __userPerformanceVO             = new UserPerformanceVO();
            __userPerformanceVO.Id                                      = int.Parse(p_dictData["ID"]);
            __userPerformanceVO.userEmail                               = p_dictData["userEmail"];
            __userPerformanceVO.scenario                                = int.Parse(p_dictData["scenario"]);
            __userPerformanceVO.level                                   = int.Parse(p_dictData["level"]);
            string __datePlayed = p_dictData["datePlayed"];

            // datePlayed was stored with _dateFormat, so the parsed value has midnight as its
            // time.
            __userPerformanceVO.datePlayed                              = DateTime.Parse(__datePlayed);
            __userPerformanceVO.playAttempt                             = int.Parse(p_dictData["playAttempt"]);
            __userPerformanceVO.portfolioID                             = int.Parse(p_dictData["portfolioID"]);
            __userPerformanceVO.portfolioMarketValue                    = float.Parse(p_dictData["portfolioMarketCap"]);
            __userPerformanceVO.portfolioInitialCash                    = float.Parse(p_dictData["portfolioInitialCash"]);
            __userPerformanceVO.portfolioCumulativeReturn               = float.Parse(p_dictData["portfolioCumulativeReturn"]);
            __userPerformanceVO.portfolioGain                           = float.Parse(p_dictData["portfolioGain"]);
            __userPerformanceVO.portfolioPeriodicReturn                 = float.Parse(p_dictData["portfolioPeriodicReturn"]);
            __userPerformanceVO.portfolioRisk                           = float.Parse(p_dictData["portfolioRisk"]);
            __userPerformanceVO.portfolioSharpeRatio                    = float.Parse(p_dictData["portfolioSharpeRatio"]);
            __userPerformanceVO.benchmarkCumulativeReturn               = float.Parse(p_dictData["benchmarkCumulativeReturn"]);
            __userPerformanceVO.benchmarkGain                           = float.Parse(p_dictData["benchmarkGain"]);
            __userPerformanceVO.benchmarkPeriodicReturn                 = float.Parse(p_dictData["benchmarkPeriodicReturn"]);
            __userPerformanceVO.benchmarkRisk                           = float.Parse(p_dictData["benchmarkRisk"]);
            __userPerformanceVO.benchmarkSharpeRatio                    = float.Parse(p_dictData["benchmarkSharpeRatio"]);
            __userPerformanceVO.alpha                                   = float.Parse(p_dictData["alpha"]);
            __userPerformanceVO.beta                                    = float.Parse(p_dictData["beta"]);
            __userPerformanceVO.compositeIndex                          = p_dictData["compositeIndex"];        
            __userPerformanceVO.playMode                                = p_dictData["playMode"];

            return __userPerformanceVO;

        }
    }

}
