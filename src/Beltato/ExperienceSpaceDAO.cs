/*
 * Reads the ExperienceSpace table over a connection passed to the constructor. It returns the
 * settings of one scenario level, the scenarios offered in a region, or the number of levels in a
 * scenario. Each public method creates a command in the shared _dbcmd field, binds values through
 * SetParameter and reads through the shared _reader field. Each one logs a SqliteException instead
 * of throwing it, and its finally block closes the reader and disposes the command. Because the
 * command and reader live in fields, calls on one instance must not overlap. When a query fails,
 * the caller gets a newly constructed value object, an empty list or zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mono.Data.Sqlite;
using System.Data;
using System.Linq;

namespace Beltato
{
    // class for Experience Space table SQLite operations
    public class ExperienceSpaceDAO
    {
        // SQLite class objects
        private IDbConnection _dbcon;
        private IDbCommand _dbcmd;
        private IDataReader _reader;

        // class constructor
        public ExperienceSpaceDAO(IDbConnection p_dbConnection)
        {
            _dbcon = p_dbConnection;
        }

        // adds the named parameter to the command or replaces its value
        private static void SetParameter(IDbCommand p_command, string p_name, object p_value)
        {
            IDbDataParameter parameter;
            // Looking the name up first means binding the same name again on a command changes its
            // value instead of adding a second parameter.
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
            // A null value is bound as an empty string, not as database NULL, so a null region
            // matches only rows whose region is the empty string.
            parameter.Value = p_value ?? string.Empty;
        }

        public ExperienceSpaceVO getExperienceSpace(int p_scenario, int p_level, string p_userRegion)
        {
            ExperienceSpaceVO expSpaceData = new ExperienceSpaceVO();
            try
            {
                _dbcmd = _dbcon.CreateCommand();
                string sqlQuery = "SELECT scenario, level, analysisStartDate, analysisEndDate, tradingStartDate, tradingEndDate, analysisTimer, tradingTimer, " 
                                + "tileMultiplier, analysisFrequency, initialCash, region, compositeIndex FROM ExperienceSpace where scenario = @scenario" 
                                + " AND level = @level" 
                                + " AND region = @region;";
                SetParameter(_dbcmd, "@scenario", p_scenario);
                SetParameter(_dbcmd, "@level", p_level);
                SetParameter(_dbcmd, "@region", p_userRegion);

                _dbcmd.CommandText = sqlQuery;
                _reader = _dbcmd.ExecuteReader();

                // If several rows match, each pass overwrites every field and the last row read
                // wins. With no match, the object keeps its constructed defaults.
                while (_reader.Read())
                {
                    expSpaceData.scenario = _reader.GetInt32(0);
                    expSpaceData.level = _reader.GetInt32(1);
                    expSpaceData.analysisStartDate = _reader.GetDateTime(2);
                    expSpaceData.analysisEndDate = _reader.GetDateTime(3);
                    expSpaceData.tradingStartDate = _reader.GetDateTime(4);
                    expSpaceData.tradingEndDate = _reader.GetDateTime(5);
                    expSpaceData.analysisTimer = _reader.GetInt32(6);
                    expSpaceData.tradingTimer = _reader.GetInt32(7);
                    // The stored numeric value (float or double) is converted to float.
                    expSpaceData.tileMultiplier = Convert.ToSingle(_reader.GetValue(8));
                    // These two columns are parsed from their text form, so a stored 5000 or
                    // "5000" both give 5000. Text such as "5000.5" makes int.Parse throw a
                    // FormatException, which is not a SqliteException, so it leaves the method
                    // after the finally block runs.
                    expSpaceData.analysisFrequency = int.Parse(_reader.GetValue(9).ToString());
                    expSpaceData.initialCash = int.Parse(_reader.GetValue(10).ToString());
                    expSpaceData.region = _reader.GetValue(11).ToString();
                    // if composite index is blank, set string to "null".
                    expSpaceData.compositeIndex = string.IsNullOrEmpty(_reader.GetValue(12).ToString()) ? "null" : _reader.GetValue(12).ToString();
                }
            }
			catch (SqliteException ex)
			{
				Debug.Log ("Sql exception " + ex);
			}

            finally
            {
                if (_reader != null)
                {
                    _reader.Close ();
                }
                _dbcmd.Dispose ();
            }
            return expSpaceData;
        }

        // Allows front-end to get the list of scenarios currently available from the DB
        public List<StrategyType> getScenarioList(UserProfileVO p_userVO)
        {
            List<StrategyType> scenarioList = new List<StrategyType>();
            try
            {
                _dbcmd = _dbcon.CreateCommand();
                string sqlQuery = "SELECT DISTINCT scenario FROM ExperienceSpace "
                                + "WHERE region = @region";
                SetParameter(_dbcmd, "@region", p_userVO.region);
                _dbcmd.CommandText = sqlQuery;
                _reader = _dbcmd.ExecuteReader();

                while (_reader.Read())
                {
                    // Scenario numbers 1 to 5 map to the five named strategies. Any other number,
                    // for example 0 or 7, becomes AD_HOC, so two different unknown numbers add
                    // AD_HOC twice even though the query uses DISTINCT.
                    switch (_reader.GetInt32(0))
                    {
                        case 1:
                            scenarioList.Add(StrategyType.MOMENTUM);
                            break;
                        case 2:
                            scenarioList.Add(StrategyType.PAIRS_TRADING);
                            break;
                        case 3:
                            scenarioList.Add(StrategyType.VALUE_INVESTING);
                            break;
                        case 4:
                            scenarioList.Add(StrategyType.ACCRUAL);
                            break;
                        case 5:
                            scenarioList.Add(StrategyType.F_SCORE);
                            break;
                        default:
                            scenarioList.Add(StrategyType.AD_HOC);
                            break;
                    }
                }
            }
			catch (SqliteException ex)
			{
				Debug.Log ("Sql exception " + ex);
			}

            finally
            {
                _reader?.Close ();
                _dbcmd.Dispose ();
            }
            return scenarioList;
        }
        
        // Allows front-end to get total number of levels for given scenario for user's region
        public int getNumberOfLevels(int p_scenario, UserProfileVO p_userVO)
        {
            int totalLevels = 0;
            try
            {
                _dbcmd = _dbcon.CreateCommand();
                string sqlQuery = "SELECT COUNT(level) FROM ExperienceSpace WHERE scenario = @scenario AND region = @region;";
                SetParameter(_dbcmd, "@scenario", p_scenario.ToString());
                SetParameter(_dbcmd, "@region", p_userVO.region);
                _dbcmd.CommandText = sqlQuery;
                _reader = _dbcmd.ExecuteReader();

                // COUNT without GROUP BY always returns exactly one row, so the loop runs once and
                // totalLevels equals that count. COUNT(level) skips rows whose level is NULL but
                // counts repeated level numbers each time.
                while (_reader.Read())
                {
                    // When no row matches the scenario and region, COUNT returns 0 and the method
                    // returns 0, the same value as a failed query.
                    totalLevels += _reader.GetInt32(0);
                }
            }
			catch (SqliteException ex)
			{
				Debug.Log ("Sql exception " + ex);
			}

            finally
            {
                _reader?.Close ();
                _dbcmd.Dispose ();
            }
            return totalLevels;
        }
    }
}
