/*
 * Reads and writes composite index rows and their security links in an SQLite database through one
 * connection supplied by the caller. Each public method creates a fresh command, binds values
 * through AddParameter, and disposes the command in finally. SqliteException is caught and only
 * logged, so callers get whatever was read before the failure, or an empty or partly filled
 * object. Results are returned as a new list or added into lists on the CompositeIndexVO passed
 * in. The weekly price loaders use a second command and reader pair, so they leave the first
 * pair's fields alone.
 */
using Beltato;
using System.Data;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompositeIndexDAO
{
    /// <summary>
    /// Connection owned by the caller; this class never opens or closes it.
    /// </summary>
    private IDbConnection _dbcon;
    private IDbCommand _dbcmd;
    private IDbCommand _dbcmd2;
    /// <summary>
    /// Readers live in fields, so a reader from an earlier call stays referenced until the next
    /// call replaces it.
    /// </summary>
    private IDataReader _reader;
    private IDataReader _reader2;
    private IDbTransaction _dbTrans;
    private List<CompositeIndexVO> _listCIVO;

    public CompositeIndexDAO(IDbConnection p_dbConnection)
    {
        _dbcon = p_dbConnection;
    }

    /// <summary>
    /// A null value is stored as an empty string, so a null code binds as "" rather than as SQL
    /// NULL.
    /// </summary>
    private static void AddParameter(IDbCommand p_command, string p_name, object p_value)
    {
        IDbDataParameter _parameter = p_command.CreateParameter();
        _parameter.ParameterName = p_name;
        _parameter.Value = p_value ?? string.Empty;
        p_command.Parameters.Add(_parameter);
    }

    /// <summary>
    /// Returns one entry per distinct code; the list is created before the query, so a failure
    /// yields an empty or partial list, never null.
    /// </summary>
    public List<CompositeIndexVO> getCompositeIndexes(){
        _dbcmd = _dbcon.CreateCommand();
        _listCIVO = new List<CompositeIndexVO> ();
        try
        {
            // With GROUP BY code and MAX(date), SQLite takes the bare columns from the row holding
            // the latest date, so each code comes back with its most recent price.
            string query = "SELECT MAX(date), code, price, volume, changeFromYesterday, percentageChange " +
                " FROM CompositeIndex " +
                " GROUP by code;";
            _dbcmd.CommandText = query;
            _reader = _dbcmd.ExecuteReader();
            while (_reader.Read())
            {
                CompositeIndexVO _compositeIndexVO = new CompositeIndexVO();
                // Only the date, code and price columns are copied into the value object.
                _compositeIndexVO.asOfDate = _reader.GetDateTime(0);
                _compositeIndexVO.code = _reader.GetString(1);
                _compositeIndexVO.price = _reader.GetFloat(2);
                _listCIVO.Add(_compositeIndexVO);
            }

        }
        catch (SqliteException e)
        {
            Debug.Log("Sql exception " + e);
        }
        finally
        {
            if (_reader != null) _reader.Close();
            _dbcmd.Dispose();
        }
        return _listCIVO;
    }
    public void insertCompositeIndex(CompositeIndexVO p_CIVO)
    {
        try
        {
            _dbcmd = _dbcon.CreateCommand();
            // Stored as yyyy-MM-dd text, for example 5 March 2021 becomes 2021-03-05, which sorts
            // and compares in date order.
            string _asOfDate = p_CIVO.asOfDate.ToString("yyyy-MM-dd");
            string query = "INSERT INTO CompositeIndex " +
                "(code, date, changeFromYesterday, percentageChange, price) " +
                " VALUES (@code, @date, @changeFromYesterday, @percentageChange, @price);";
            _dbcmd.CommandText = query;
            AddParameter(_dbcmd, "@code", p_CIVO.code);
            AddParameter(_dbcmd, "@date", _asOfDate);
            AddParameter(_dbcmd, "@changeFromYesterday", p_CIVO.changeFromYesterday);
            AddParameter(_dbcmd, "@percentageChange", p_CIVO.percentageChange);
            AddParameter(_dbcmd, "@price", p_CIVO.price);

            // The commit happens only when exactly one row was affected; otherwise the code just
            // logs.
            _dbTrans = _dbcon.BeginTransaction();
            if (_dbcmd.ExecuteNonQuery() == 1)
                _dbTrans.Commit();
            else
                Debug.Log("***** CompositeIndex Table Row NOT inserted!! *****");

        }
        catch (SqliteException e)
        {
            Debug.Log("Sql exception " + e);
            _dbTrans.Rollback();
        }
        finally
        {
            _dbcmd.Dispose();
        }
    }
    /// <summary>
    /// Appends the cusip of each SecurityIndex row linked to the composite's code; the list must
    /// already exist and is not cleared, so a second call adds the same cusips again.
    /// </summary>
    public void getEquities(CompositeIndexVO p_CompositeVO)
    {
        _dbcmd = _dbcon.CreateCommand();
        try
        {
            string query = "SELECT cusip " +
                          " FROM SecurityIndex " +
                           "WHERE " +
                           "compositeCode = @code ;";
            _dbcmd.CommandText = query;
            AddParameter(_dbcmd, "@code", p_CompositeVO.code);
            _reader = _dbcmd.ExecuteReader();

            while (_reader.Read())
            {
                p_CompositeVO.listSecurityCUSIP.Add(_reader.GetString(0));
            }

        }
        catch (SqliteException e)
        {
            Debug.Log("Sql exception " + e);
        }
        finally
        {
            if (_reader != null) _reader.Close();
            _dbcmd.Dispose();
        }
    }
    /// <summary>
    /// Appends weekly date and price pairs for the composite's code, oldest first, to its
    /// listIndexRiskReturn.
    /// </summary>
    private void loadCIReturns(CompositeIndexVO p_compositeIndexVO)
    {
        _dbcmd2 = _dbcon.CreateCommand();
        // Frequency is matched by the enum's name text.
        string _frequency = AnalysisFrequencyType.WEEKLY.ToString();
        try
        {
            string query = "SELECT DISTINCT  date, price " +
                          " FROM CompositeIndex " +
                           "WHERE " +
                           "code = @code" +
                           " AND frequency = @frequency" +
                           " ORDER BY date ASC;";
            _dbcmd2.CommandText = query;
            AddParameter(_dbcmd2, "@code", p_compositeIndexVO.code);
            AddParameter(_dbcmd2, "@frequency", _frequency);
            _reader2 = _dbcmd2.ExecuteReader();

            while (_reader2.Read())
            {
                CompositeIndexVO.IndexRiskReturn _indexRiskReturn = new CompositeIndexVO.IndexRiskReturn();
                _indexRiskReturn.asOfDate = _reader2.GetDateTime(0);
                _indexRiskReturn.price = _reader2.GetFloat(1);
                p_compositeIndexVO.listIndexRiskReturn.Add(_indexRiskReturn);
            }

        }
        catch (SqliteException e)
        {
            Debug.Log("Sql exception " + e);
        }
        finally
        {
            if (_reader2 != null) _reader2.Close();
            _dbcmd2.Dispose();
        }
    }
    /// <summary>
    /// Fills listIndexWeeklyPrice with weekly prices for the code between two dates, oldest first.
    /// </summary>
    public void loadCIWeeklyPrices(CompositeIndexVO p_CIVO, DateTime p_start, DateTime p_end)
    {
        string _weeklyFrequency = AnalysisFrequencyType.WEEKLY.ToString();
        string _startDate = p_start.ToString("yyyy-MM-dd");
        string _endDate = p_end.ToString("yyyy-MM-dd");

        // Called before the query so the loaded prices are added to the state reinitialize leaves.
        p_CIVO.reinitialize();
        _dbcmd2 = _dbcon.CreateCommand();
        try
        {
            // BETWEEN includes both ends: start 2021-01-04 and end 2021-01-29 return rows dated on
            // either day; the dates use the same yyyy-MM-dd text written by insertCompositeIndex.
            string query = "SELECT DISTINCT  date, price " +
                          " FROM CompositeIndex " +
                           "WHERE " +
                           "code = @code" +
                          " AND date " + " BETWEEN " + "'" + _startDate + "'" + " AND " + "'" + _endDate + "'" +
                          " AND frequency = '" + _weeklyFrequency
                            + "' ORDER BY date ASC;";
            _dbcmd2.CommandText = query;
            AddParameter(_dbcmd2, "@code", p_CIVO.code);
            // Only @code is bound here; the dates and frequency are already in the query text.
            _reader2 = _dbcmd2.ExecuteReader();

            while (_reader2.Read())
            {
                CompositeIndexVO.IndexWeeklyPrice _indexWeeklyPrice = new CompositeIndexVO.IndexWeeklyPrice();
                _indexWeeklyPrice.asOfDate = _reader2.GetDateTime(0);
                _indexWeeklyPrice.price = _reader2.GetFloat(1);
                p_CIVO.listIndexWeeklyPrice.Add(_indexWeeklyPrice);
            }

        }
        catch (SqliteException e)
        {
            Debug.Log("Sql exception " + e);
        }
        finally
        {
            if (_reader2 != null) _reader2.Close();
            _dbcmd2.Dispose();
        }
    }



};
