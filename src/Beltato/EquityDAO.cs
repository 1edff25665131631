using System;
using System.Collections.Generic;
using UnityEngine;
using Mono.Data.Sqlite;
using System.Data;

namespace Beltato
{
    /// <summary>
    /// Data access for the EarliestLatestDate, EquityHistory, LastRefreshDate and Pair tables on a
    /// connection the caller owns and never closes here.
    /// </summary>
    public class EquityDAO
    {
        public class EquityHistoryDates
        {
            public DateTime earliestDate;
            public DateTime latestDate;
        }

        // SQLite class objects
		private IDbConnection _dbConnection;
		/// <summary>
		/// Commands and readers are shared fields, so two calls on one instance must not overlap or
		/// they overwrite each other's command and reader.
		/// </summary>
		private IDbCommand _dbCommand;
		private IDataReader _dbReader;
        private IDbTransaction _dbTransaction;

		// class constructor
		public EquityDAO(IDbConnection p_dbConnection)
		{
			_dbConnection = p_dbConnection;
		}

        // adds the named parameter to the command or replaces its value
        private static void SetParameter(IDbCommand p_command, string p_name, object p_value)
        {
            IDbDataParameter parameter;
            if (p_command.Parameters.Contains(p_name))
            {
                parameter = (IDbDataParameter)p_command.Parameters[p_name];
            }
            else
            {
                parameter = p_command.CreateParameter();
                parameter.ParameterName = p_name;
                p_command.Parameters.Add(parameter);
            }
            // A null value is stored as an empty string, not as a database NULL, so such a
            // parameter never matches NULL in a WHERE clause.
            parameter.Value = p_value ?? string.Empty;
        }

        /// <summary>
        /// Refreshes the DAILY and WEEKLY rows of EarliestLatestDate for the user's region in one
        /// transaction, so either all four updates land or none do.
        /// </summary>
        public void InsertDataOnEarliestLatestDate()
        {
            // The field and the local both point at one transaction, and the local is disposed at
            // the end of this block.
            using (IDbTransaction dbTransaction = _dbTransaction = _dbConnection.BeginTransaction())
            {
                using (IDbCommand dbCommand = _dbCommand = _dbConnection.CreateCommand())
                {
                    _dbCommand.Connection = _dbConnection;
                    _dbCommand.Transaction = _dbTransaction;
                    DateTime earliestDate = new DateTime();
                    DateTime latestValueDate = new DateTime();
                    DateTime earliestDate_ignoringStateBank = new DateTime();
                    string userRegion = BeltatoBackend.instance.UserManager.User.region;
                    // The region parameter is added once and reused by every query below, because
                    // the same command object is used throughout.
                    SetParameter(_dbCommand, "@region", userRegion);
                    try
                    {
                        string sqlQuery = "SELECT MIN(date) FROM EquityHistory WHERE countryCode = @region";
                        _dbCommand.CommandText = sqlQuery;
                        _dbReader = _dbCommand.ExecuteReader();
                        // MIN over an empty region returns one NULL row, and then there is
                        // nothing to refresh, so the transaction ends without a commit.
                        _dbReader.Read();
                        if (_dbReader.IsDBNull(0))
                        {
                            _dbReader.Close();
                            return;
                        }
                        earliestDate = _dbReader.GetDateTime(0);
                        _dbReader.Close();

                        // The daily latest date comes from the last refresh of the whole database,
                        // not from the region's own price rows.
                        sqlQuery = "SELECT MAX(refreshDate) FROM LastRefreshDate";
                        _dbCommand.CommandText = sqlQuery;
                        _dbReader = _dbCommand.ExecuteReader();
                        _dbReader.Read();
                        latestValueDate = _dbReader.GetDateTime(0);
                        _dbReader.Close();

                        // SetParameter replaces these values on later calls, so the weekly step
                        // can reuse the same parameter names without duplicates.
                        SetParameter(_dbCommand, "@earliestDate", earliestDate.ToString("yyyy-MM-dd"));
                        SetParameter(_dbCommand, "@latestDate", latestValueDate.ToString("yyyy-MM-dd"));
                        // Only rows that already exist are updated; if no DAILY/NONE row exists
                        // for the region, nothing is inserted.
                        sqlQuery = "UPDATE EarliestLatestDate SET earliestDate = @earliestDate, latestDate = @latestDate, analysisFrequencyType = '" + AnalysisFrequencyType.DAILY.ToString() + "', strategy = 'NONE', countryCode = @region WHERE analysisFrequencyType = '" + AnalysisFrequencyType.DAILY.ToString() + "' AND strategy = 'NONE' AND countryCode = @region";
                        _dbCommand.CommandText = sqlQuery;
                        _dbCommand.ExecuteNonQuery();

                        // update all the strategies for the latest date only
                        sqlQuery = "UPDATE EarliestLatestDate SET latestDate = @latestDate WHERE analysisFrequencyType = '" + AnalysisFrequencyType.DAILY.ToString() + "'  AND strategy != 'NONE' AND countryCode = @region";
                        // Strategy rows keep their own earliest date, because it depends on when
                        // their price changes start, and only their latest date moves forward.
                        _dbCommand.CommandText = sqlQuery;
                        _dbCommand.ExecuteNonQuery();

                        // WEEKLY
                        // Holidays are different between India and US so we need to ignore if there are weird dates inbetween.
                        sqlQuery = "SELECT MIN(date) FROM EquityHistory WHERE countryCode = @region";
                        _dbCommand.CommandText = sqlQuery;
                        _dbReader = _dbCommand.ExecuteReader();
                        _dbReader.Read();
                        earliestDate = _dbReader.GetDateTime(0);
                        _dbReader.Close();

                        // The weekly latest date is the region's newest price date with the
                        // STATEBANKFD rows left out, even though the variable name says earliest.
                        sqlQuery = "SELECT MAX(date) FROM EquityHistory WHERE countryCode = @region AND cusip != 'STATEBANKFD'";
                        _dbCommand.CommandText = sqlQuery;
                        _dbReader = _dbCommand.ExecuteReader();
                        _dbReader.Read();
                        earliestDate_ignoringStateBank = _dbReader.GetDateTime(0);
                        _dbReader.Close();

                        SetParameter(_dbCommand, "@earliestDate", earliestDate.ToString("yyyy-MM-dd"));
                        SetParameter(_dbCommand, "@latestDate", earliestDate_ignoringStateBank.ToString("yyyy-MM-dd"));
                        sqlQuery = "UPDATE EarliestLatestDate SET earliestDate = @earliestDate, latestDate = @latestDate, analysisFrequencyType = '" + AnalysisFrequencyType.WEEKLY.ToString() + "', strategy = 'NONE' , countryCode = @region WHERE analysisFrequencyType = '" + AnalysisFrequencyType.WEEKLY.ToString() + "' AND strategy = 'NONE' AND countryCode = @region";
                        _dbCommand.CommandText = sqlQuery;
                        _dbCommand.ExecuteNonQuery();

                        // update all strategies for the latest date with weekly
                        sqlQuery = "UPDATE EarliestLatestDate SET latestDate = @latestDate WHERE analysisFrequencyType = '" + AnalysisFrequencyType.WEEKLY.ToString() + "' AND strategy != 'NONE' AND countryCode = @region";
                        _dbCommand.CommandText = sqlQuery;
                        _dbCommand.ExecuteNonQuery();

                        // Commit runs only after all four updates succeed; a SqliteException
                        // before this point rolls back everything.
                        dbTransaction.Commit();
                    }
                    catch (SqliteException ex)
                    {
                        Debug.Log("Sqlite Exception: " + ex);
                        dbTransaction.Rollback();
                    }
                }
            }   
        }
        // get the earliest date we ever have for the data
        public DateTime GetEarliestDateUpdated(StrategyType p_strategyType, string p_region)
		{
			// MinValue marks that nothing was found, and it is what the caller gets if both
			// lookups come back empty.
			DateTime earliestDate = DateTime.MinValue;
			using (_dbCommand = _dbConnection.CreateCommand ())
			{
				_dbCommand.Connection = _dbConnection;
				SetParameter(_dbCommand, "@region", p_region);
				try
				{
					// get the earliest for that strategy in the earliest latest won't work because we haven't updated it so far for price change
					string sqlQuery = "SELECT MIN(earliestDate) FROM EarliestLatestDate WHERE strategy = \"" + p_strategyType.ToString() +"\" AND countryCode = @region;";
					_dbCommand.CommandText = sqlQuery;
					_dbReader = _dbCommand.ExecuteReader ();
					while (_dbReader.Read()) 
					{
						if (!_dbReader.IsDBNull (0)) 
						{
							// A value that fails to parse leaves earliestDate at MinValue, which
							// then triggers the NONE fallback below.
							DateTime.TryParse (_dbReader.GetValue(0).ToString(), out earliestDate);
						}
					}
					_dbReader.Close ();

					// get the the earliest for strategy none since price change are not calculated for these just that we have updated to this date.
					if(earliestDate == DateTime.MinValue)
					{
						sqlQuery = "SELECT MIN(earliestDate) FROM EarliestLatestDate WHERE strategy = \"NONE\" AND countryCode = @region;";
						_dbCommand.CommandText = sqlQuery;
						_dbReader = _dbCommand.ExecuteReader ();
						while (_dbReader.Read()) 
						{
							// Going through a yyyy-MM-dd string drops the time of day, so
							// 2020-03-05 14:30 becomes 2020-03-05 00:00.
							if (!_dbReader.IsDBNull (0))
								earliestDate = DateTime.Parse(_dbReader.GetDateTime(0).ToString("yyyy-MM-dd"));
						}
						_dbReader.Close ();
					}
				}
				catch (SqliteException ex)
				{
					Debug.Log ("Sqlite Exception: " + ex);
				}
			}
			return earliestDate;
		}

        // get the EquityHistory date.
        public DateTime GetLatestDateUpdated(string p_region, AnalysisFrequencyType p_analysisFrequency)
        {
            // If the query fails with a SqliteException, the default DateTime (0001-01-01) is
            // returned.
            DateTime latestPositionDate = new DateTime();
            using (_dbCommand = _dbConnection.CreateCommand())
            {
                _dbCommand.Connection = _dbConnection;
                SetParameter(_dbCommand, "@region", p_region);

                // get latest date for strategy type none which represents the latest date in EquityHistory table
                string sqlQuery = "SELECT MAX(latestDate) FROM EarliestLatestDate WHERE strategy = \"NONE\" AND countryCode = @region AND analysisFrequencyType = \"" + p_analysisFrequency.ToString() + "\"";

                _dbCommand.CommandText = sqlQuery;
                try
                {
                    _dbReader = _dbCommand.ExecuteReader();
                    _dbReader.Read();
                    if (!_dbReader.IsDBNull(0))
                        latestPositionDate = DateTime.Parse(_dbReader.GetDateTime(0).ToString("yyyy-MM-dd"));
                    _dbReader.Close();
                }
				catch (SqliteException ex)
				{
					Debug.Log ("Sqlite Exception: " + ex);
				}
            }
            return latestPositionDate;
        }

        /// <summary>
        /// Lists the pairs valid for the whole calendar month that contains the given date.
        /// </summary>
        public List<EquityPairVO.symbolPair> getSymbolPairs(DateTime p_effectiveDate)
        {
            // create first day of the month and last day of the month of the given date
            DateTime beginningOfMonth = new DateTime(p_effectiveDate.Year, p_effectiveDate.Month, 1);
            // DaysInMonth handles leap years, so February 2024 ends on the 29th and February 2023
            // on the 28th.
            DateTime endingOfMonth = new DateTime(p_effectiveDate.Year, p_effectiveDate.Month, DateTime.DaysInMonth(p_effectiveDate.Year, p_effectiveDate.Month));

            // convert the start & end dates to a SQLite friendly string
            string beginDate = beginningOfMonth.ToString("yyyy-MM-dd");
            string endDate = endingOfMonth.ToString("yyyy-MM-dd"); 

            _dbCommand = _dbConnection.CreateCommand();
            SetParameter(_dbCommand, "@beginDate", beginDate);
            SetParameter(_dbCommand, "@endDate", endDate);
            List<EquityPairVO.symbolPair> symbolPairs = new List<EquityPairVO.symbolPair>(); // the data we are trying to build

            // get the appropriate symbol pairs for the supplied date
            // find pairs that start before/on and end after/on the start/end dates respectively. We know we have valid pair for that month. The overlap logic, 
            // if a pair has been removed during the month, will be checked over and over.
          string sqlQuery = "SELECT DISTINCT symbol1, symbol2 " 
                         + " FROM Pair where effectiveDate <= @beginDate"
                         + " AND endDate >= @endDate"
                         + " ORDER BY effectiveDate ASC;";
            _dbCommand.CommandText = sqlQuery;
            try
            {
                _dbReader = _dbCommand.ExecuteReader();
                while (_dbReader.Read())
                {
                    EquityPairVO.symbolPair sPair = new EquityPairVO.symbolPair();
                    sPair.symbol1 = _dbReader.GetString(0);
                    sPair.symbol2 = _dbReader.GetString(1);
                    symbolPairs.Add(sPair);
                }
            }
			catch (SqliteException ex)
			{
				Debug.Log ("Sql exception " + ex);
			}

            finally
            {
                // If CreateCommand or the reader fails before this point, _dbReader may be null or
                // may still hold an older, closed reader.
                _dbReader?.Close();
                _dbCommand.Dispose();
            }
            return symbolPairs;
        }
    }
}
