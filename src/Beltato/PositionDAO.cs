/*
 * Stores and reloads per-position cumulative return, gain and risk figures of a portfolio in the
 * SQLite Position table, through a connection passed in by the caller. savePosition replaces the
 * rows for one portfolio and cumulative start date: it deletes them and inserts one row per entry
 * of listPositionReturn, inside a single transaction that is committed only after the last insert.
 * restorePosition appends the stored rows dated on or before a given day to the portfolio's list.
 * Dates are written as yyyy-MM-dd text, and because the format has fixed width, SQL string
 * comparison orders them by date. The command, transaction and reader fields are reassigned by
 * each call rather than carried between calls.
 */
using System;
using System.Data;
using UnityEngine;
using Mono.Data.Sqlite;

namespace Beltato
{
    //This class handles all db calls to the Position Table
    public class PositionDAO
    {
        /// <summary>
        /// Owned by the caller; this class never opens or closes it.
        /// </summary>
        private IDbConnection _dbcon;
        private IDbTransaction _dbTrans = null;
        private IDbCommand _dbcmd;
        /// <summary>
        /// Kept as a field so that the finally block in restorePosition can close it.
        /// </summary>
        private IDataReader _reader;

        public PositionDAO(IDbConnection p_dbConnection)
        {
            _dbcon = p_dbConnection;
        }

        /// <summary>
        /// Appends one named parameter to the command. Methods that reuse a command clear
        /// Parameters first, so each statement carries only its own values.
        /// </summary>
        private static void addParameter(IDbCommand p_dbcmd, string p_name, object p_value)
        {
            IDbDataParameter l_parameter = p_dbcmd.CreateParameter();
            l_parameter.ParameterName = p_name;
            l_parameter.Value = p_value;
            p_dbcmd.Parameters.Add(l_parameter);
        }

        //save the Position data in PortfolioVO class to the db.
        //this is usually called a daily basis to save back to db the cumulative values
        public void savePosition(PortfolioVO p_portfolioVO, System.DateTime p_cumulativeStartDate)
        {
            PortfolioVO.PositionRiskReturn l_positionReturnVO = new PortfolioVO.PositionRiskReturn();
            // Formatted once and used both to delete the old rows and to tag the new ones. A later
            // save with the same date therefore replaces exactly these rows.
            String l_cumulativeStartDate = p_cumulativeStartDate.ToString("yyyy-MM-dd");

            _dbcmd = _dbcon.CreateCommand();
            // The transaction starts before the delete, so the delete and all inserts commit or
            // roll back together.
            _dbTrans = _dbcon.BeginTransaction();
            try
            {
                // clean up the portfolio table
                String sqlQuery = "DELETE FROM Position WHERE portfolioID  = @portfolioID AND cumulativeStartDate = @cumulativeStartDate;";

                _dbcmd.CommandText = sqlQuery;
                _dbcmd.Parameters.Clear();
                addParameter(_dbcmd, "@portfolioID", p_portfolioVO.portfolioID);
                addParameter(_dbcmd, "@cumulativeStartDate", l_cumulativeStartDate);
                // ExecuteNonQuery returns the number of rows deleted. Zero is normal for a first
                // save and is not logged.
                if (_dbcmd.ExecuteNonQuery() < 0)
                {
                    Debug.Log("***** Position Table Row NOT deleted !! *****");
                }

            }
            catch (SqliteException sqlex)
            {
                // A failed delete rolls back and returns without inserting anything.
                _dbTrans.Rollback();
                Debug.Log("Sql exception " + sqlex);
                return;
            }


            try
            {
                Debug.Log("p_portfolioVO.listPositionReturn.Count: " + p_portfolioVO.listPositionReturn.Count);
                // An empty list still commits, which leaves the portfolio with no rows for this
                // start date.
                for (int i = 0; i < p_portfolioVO.listPositionReturn.Count; i++)
                {
                    l_positionReturnVO = p_portfolioVO.listPositionReturn[i];
                    String asOfDate = p_portfolioVO.listPositionReturn[i].asOfDate.ToString("yyyy-MM-dd");

                    String sqlQuery = "INSERT INTO Position (portfolioID, cusip, cumulativeStartDate, asOfDate, cumulativeUnrealizedReturn, " +
                        " cumulativeTotalReturn, " +
                         " riskByUnrealizedReturn, riskByTotalReturn, bookValue, cumulativeRealizedGain, cumulativeTotalGain, unrealizedGain)  " +
                        "VALUES (@portfolioID, @cusip, @cumulativeStartDate, @asOfDate, @cumulativeUnrealizedReturn, @cumulativeTotalReturn, " +
                        "@riskByUnrealizedReturn, @riskByTotalReturn, @bookValue, @cumulativeRealizedGain, @cumulativeTotalGain, @unrealizedGain);";
                    _dbcmd.CommandText = sqlQuery;
                    _dbcmd.Parameters.Clear();
                    addParameter(_dbcmd, "@portfolioID", p_portfolioVO.portfolioID);
                    addParameter(_dbcmd, "@cusip", l_positionReturnVO.cusip);
                    addParameter(_dbcmd, "@cumulativeStartDate", l_cumulativeStartDate);
                    addParameter(_dbcmd, "@asOfDate", asOfDate);
                    addParameter(_dbcmd, "@cumulativeUnrealizedReturn", l_positionReturnVO.cumulativeUnrealizedReturn);
                    addParameter(_dbcmd, "@cumulativeTotalReturn", l_positionReturnVO.cumulativeTotalReturn);
                    addParameter(_dbcmd, "@riskByUnrealizedReturn", l_positionReturnVO.riskByUnrealizedReturn);
                    addParameter(_dbcmd, "@riskByTotalReturn", l_positionReturnVO.riskByTotalReturn);
                    addParameter(_dbcmd, "@bookValue", l_positionReturnVO.bookValue);
                    addParameter(_dbcmd, "@cumulativeRealizedGain", l_positionReturnVO.cumulativeRealizedGain);
                    addParameter(_dbcmd, "@cumulativeTotalGain", l_positionReturnVO.cumulativeTotalGain);
                    addParameter(_dbcmd, "@unrealizedGain", l_positionReturnVO.unrealizedGain);
                    Debug.Log(" insert position sql " + sqlQuery);
                    // A row count other than one is only logged. The loop goes on and the
                    // transaction still commits.
                    if (_dbcmd.ExecuteNonQuery() != 1)
                    {
                        Debug.Log("***** Transaction Table Row NOT inserted!! *****");
                    }

                }
                // Commit runs once, after every insert. A SqliteException on any row therefore
                // also undoes the delete.
                _dbTrans.Commit();
            }
            catch (SqliteException sqlex)
            {
                _dbTrans.Rollback();
                Debug.Log("Sql exception " + sqlex);
                return;
            }
            finally
            {
                // Disposed whether the inserts committed or rolled back.
                _dbcmd.Dispose();
            }
        }

        //This function restroe all the Position records as of the AsOfDate
        public void restorePosition(PortfolioVO p_portfolioVO, System.DateTime p_asOfDate)
        {
            _dbcmd = _dbcon.CreateCommand();

            string asOfDate = p_asOfDate.ToString("yyyy-MM-dd");
            _reader = null;

            try
            {
                // Returns every row of the portfolio with asOfDate on or before the given day,
                // across all cumulative start dates, sorted by cusip. Columns 0 (portfolioID) and
                // 2 (cumulativeStartDate) are selected but not read below.
                string sqlQuery = "SELECT portfolioID, cusip, cumulativeStartDate, asOfDate, cumulativeUnrealizedReturn, " +
                    " cumulativeTotalReturn, " +
                     " riskByUnrealizedReturn, riskByTotalReturn, bookValue, cumulativeRealizedGain, cumulativeTotalGain, unrealizedGain " +
                    " FROM Position " +
                    " WHERE portfolioID =  @portfolioID AND asOfDate <= @asOfDate order by cusip ASC;";

                _dbcmd.CommandText = sqlQuery;
                _dbcmd.Parameters.Clear();
                addParameter(_dbcmd, "@portfolioID", p_portfolioVO.portfolioID);
                addParameter(_dbcmd, "@asOfDate", asOfDate);
                _reader = _dbcmd.ExecuteReader();

                // Rows are appended without clearing listPositionReturn first, so entries already
                // in the list stay.
                while (_reader.Read())
                {
                    PortfolioVO.PositionRiskReturn l_position = new PortfolioVO.PositionRiskReturn();
                    l_position.cusip = _reader.GetString(1);
                    l_position.asOfDate = _reader.GetDateTime(3);
                    l_position.cumulativeUnrealizedReturn = _reader.GetFloat(4);
                    l_position.cumulativeTotalReturn = _reader.GetFloat(5);
                    l_position.riskByUnrealizedReturn = _reader.GetFloat(6);
                    l_position.riskByTotalReturn = _reader.GetFloat(7);
                    l_position.bookValue = _reader.GetFloat(8);
                    l_position.cumulativeRealizedGain = _reader.GetFloat(9);
                    l_position.cumulativeTotalGain = _reader.GetFloat(10);
                    l_position.unrealizedGain = _reader.GetFloat(11);
                    p_portfolioVO.listPositionReturn.Add(l_position);

                }
            }
            catch (SqliteException sqlex)
            {
                // The error is only logged. Positions read before the failure remain in the list.
                Debug.Log("Sql exception " + sqlex);
                return;
            }
            finally
            {
                // Runs even when ExecuteReader threw, in which case _reader is still null.
                if (_reader != null)
                {
                    _reader.Close();
                }
                _dbcmd.Dispose();
            }

        }

        //This is used to clear the table. For TESING ONLY !
        public void clearPositionTable()
        {
            try
            {
                _dbcmd = _dbcon.CreateCommand();

                // WHERE 1 is always true in SQLite, so every row of every portfolio is removed.
                String sqlQuery = "DELETE FROM Position WHERE 1";

                _dbcmd.CommandText = sqlQuery;
                _dbTrans = _dbcon.BeginTransaction();
                if (_dbcmd.ExecuteNonQuery() < 0)
                {
                    Debug.Log("***** Position Table Row NOT icleared!! *****");
                }
                _dbTrans.Commit();
            }
            catch (SqliteException sqlex)
            {
                _dbTrans.Rollback();
                Debug.Log("Sql exception " + sqlex);
                return;
            }
            finally
            {
                _dbcmd.Dispose();
            }
        }
    }
}
