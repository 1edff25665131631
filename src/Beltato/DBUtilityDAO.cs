/*
 * Returns each date that has rows for a region's securities between two dates, once each and in
 * ascending order. It picks one of two date tables by frequency and one of two security tables by
 * mode, then runs one parameterized SQLite query. The connection comes from the caller and must
 * already be open, because this class never opens or closes it. The reader and command are kept in
 * fields and released in the finally block after each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using UnityEngine;

namespace Beltato
{
    public class DBUtilityDAO
    {
        IDataReader _reader;
        IDbCommand _dbcmd;
        IDbConnection _dbcon;

        public DBUtilityDAO(IDbConnection p_dbConnection)
        {
            _dbcon = p_dbConnection;
        }

        /**
         * Function Name: getTradeDates
         * Purpose: To get a list of dates given a specific date range depending on the frequency
         *        : (provided a region too)
         * Inputs: Start Date, End Date, Frequency Type
         * Returns: List<DateTime>
         */
        public List<DateTime> getTradeDates(ModeType p_mode, DateTime p_startDate, DateTime p_endDate, AnalysisFrequencyType p_frequency, string p_region, int p_scenario, int p_level)
        {
            string query;
            DateTime date;
            string sqlStartDate = p_startDate.ToString("yyyy-MM-dd");
            string sqlEndDate = p_endDate.ToString("yyyy-MM-dd");
            List<DateTime> dateList = new List<DateTime>();

            _dbcmd = _dbcon.CreateCommand();

            // Quarterly analysis reads its dates from TradeDate, and every other frequency reads
            // them from EquityHistory.
            string whichTableUsed = (p_frequency == AnalysisFrequencyType.QUARTERLY) ? "TradeDate" : "EquityHistory";
            string whichSecTableToJoin = (p_mode == ModeType.SIMULATE) ? "SimulateSecurities" : "SecurityFilter";

            string conditions = "countryCode = @region AND date BETWEEN @startDate AND @endDate";

            // Rows are narrowed to one scenario and level only when p_mode equals the enum's
            // default value. The two ints are formatted straight into the text, so scenario 3 and
            // level 2 add "B.scenario = '3' AND B.level = '2'".
            if (p_mode == default(ModeType))
            {
                conditions += string.Format(" AND B.scenario = '{0}' AND B.level = '{1}'", p_scenario, p_level);
            }
            query = "SELECT DISTINCT date FROM " + whichTableUsed + " A JOIN " + whichSecTableToJoin + " B on B.cusip = A.cusip WHERE " + conditions + " ORDER BY date ASC;";

            _dbcmd.CommandText = query;

            IDbDataParameter regionParam = _dbcmd.CreateParameter();
            regionParam.ParameterName = "@region";
            // A null region binds as an empty string, so only rows whose countryCode is empty can
            // match.
            regionParam.Value = p_region ?? string.Empty;
            _dbcmd.Parameters.Add(regionParam);

            IDbDataParameter startDateParam = _dbcmd.CreateParameter();
            startDateParam.ParameterName = "@startDate";
            // Both bounds are bound as yyyy-MM-dd text, and BETWEEN includes both ends, so a range
            // from 2015-01-01 to 2015-03-31 keeps both of those days.
            startDateParam.Value = sqlStartDate;
            _dbcmd.Parameters.Add(startDateParam);

            IDbDataParameter endDateParam = _dbcmd.CreateParameter();
            endDateParam.ParameterName = "@endDate";
            endDateParam.Value = sqlEndDate;
            _dbcmd.Parameters.Add(endDateParam);

            try
            {
                _reader = _dbcmd.ExecuteReader();

                while (_reader.Read())
                {
                    date = _reader.GetDateTime(0);
                    dateList.Add(date);
                }
            }
            catch (SqliteException ex)
            {
                // A SQLite error is only logged, so the caller gets whatever dates were read
                // before it, which may be an empty list. Other exceptions propagate after the
                // finally block runs.
                Debug.Log("Sql exception " + ex);
            }
            finally
            {
                _reader?.Close();
                _dbcmd.Dispose();
            }

            return dateList;
        }
    
    }
}
