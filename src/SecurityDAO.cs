/*
 * Reads and writes security data in a SQLite database through a connection handed in by the
 * caller. It loads securities by scenario, region or cusip into value objects whose concrete class
 * follows the stored security type, fills price, balance sheet and income statement histories onto
 * an existing security, and saves or reads security groups and regression pairs. Commands and
 * readers live in instance fields, not locals, so two methods that use the same field must not run
 * at the same time or nest on one instance. Most methods catch SqliteException, log it and return
 * what they gathered so far or a default object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using UnityEngine;
using Beltato;
using Beltato.Backend;
using Beltato.Backend.VO;
using Beltato.Static;

public class SecurityDAO{
	
	/// <summary>
	/// Supplied by the caller and never opened, closed or disposed here, so the caller owns its
	/// lifetime.
	/// </summary>
	IDbConnection _dbConnection;
	/// <summary>
	/// Each method stores a fresh command here and disposes it before leaving. _dbCommand serves
	/// most methods. _dbcmd2 serves getPrices and the group reads. _dbcmd3 serves only the per-row
	/// shares query in getPrices.
	/// </summary>
	IDbCommand _dbCommand,_dbcmd2,_dbcmd3;
	/// <summary>
	/// Paired with the command fields above. The finally blocks close them with ?. so that a field
	/// that was never assigned does not throw.
	/// </summary>
	IDataReader _dbReader, _reader2,_reader3;
	/// <summary>
	/// Set by the write methods and committed or rolled back within the same method call.
	/// </summary>
	IDbTransaction _dbTransaction;
	
	
	public SecurityDAO (IDbConnection p_dbConnection){
		_dbConnection = p_dbConnection;
	}

	/// <summary>
	/// Every value passes through Convert.ToString before binding, so ids and numbers reach SQLite
	/// as text whatever their CLR type. A null value becomes an empty string, not a database NULL.
	/// </summary>
	private static void AddParameter(IDbCommand p_command, string p_name, object p_value)
	{
		IDbDataParameter l_parameter = p_command.CreateParameter();
		l_parameter.ParameterName = p_name;
		l_parameter.Value = Convert.ToString(p_value);
		p_command.Parameters.Add(l_parameter);
	}

	/// <summary>
	/// Replaces the caller's object through ref, so whatever was passed in is dropped. The as-cast
	/// cannot fail because the object was just created as an ETFVO.
	/// </summary>
	private void ETFSpecificSetup(
		ref PredefinedSecurityVO p_VO,
		ETFRenderMode p_etfMode = ETFRenderMode.GENERAL)
	{
		p_VO = new ETFVO();
		p_VO.businessObjectType = BusinessObjectType.ETF;
		(p_VO as ETFVO).renderMode = p_etfMode;
	}

	private void EquitySpecificSetup(
		ref PredefinedSecurityVO p_VO)
	{
		p_VO = new EquityVO();
		p_VO.businessObjectType = BusinessObjectType.EQUITY;
	}

	private void MFSpecificSetup(ref PredefinedSecurityVO p_VO)
	{
		p_VO = new MutualFundVO();
		p_VO.businessObjectType = BusinessObjectType.MUTUAL_FUNDS;
	}

	/// <summary>
	/// Starts from a plain EquityVO. Only the three matched type strings replace it with a typed
	/// object whose businessObjectType is set. Any other type string returns that first EquityVO
	/// with no businessObjectType assigned here.
	/// </summary>
	private PredefinedSecurityVO CreateVO(
		string p_securityType,
		ETFRenderMode p_etfRenderMode = ETFRenderMode.GENERAL)
	{
		PredefinedSecurityVO l_VO = new EquityVO();

		// Only the matching uses the normalised text. Callers still store the original column text
		// in securityType.
		p_securityType = SecurityUtils.SnakeCaseAllCaps(p_securityType);

		switch (p_securityType)
		{
		case ("EQUITY"):
			EquitySpecificSetup(ref l_VO);
			break;
		case ("ETF"):
			ETFSpecificSetup(ref l_VO, p_etfRenderMode);
			break;
		case ("MUTUAL_FUNDS"):
			MFSpecificSetup(ref l_VO);
			break;
		}
		return l_VO;
	}

	/// <summary>
	/// Joins Security to SecurityFilter on cusip for one scenario, level and region, and builds one
	/// typed value object per row. On a SqliteException it returns the rows read before the failure
	/// rather than throwing.
	/// </summary>
	public List<SecurityVO> securityByScenario(ExperienceSpaceVO p_xsVO, ETFRenderMode p_etfMode)
	{
		List<SecurityVO> l_securityVOList = new List<SecurityVO>();
		try
		{
			_dbCommand = _dbConnection.CreateCommand();
			string sql;

			// The reads below use positions in this select list, so adding or reordering a column
			// means shifting every GetValue index. The region is bound as a parameter, while
			// scenario and level are joined into the text.
			sql =  "SELECT A.securityType, A.cusip, A.symbol, A.color, A.companyName, A.localCurrency, A.securityClass, A.countryCode, A.market, A.sector, A.marketCap, A.displayedSymbol  FROM Security A, SecurityFilter B where B.scenario = "+p_xsVO.scenario+ " AND B.level = "+p_xsVO.level+"  AND A.countryCode = @region  AND A.cusip =  B.cusip ;";
			_dbCommand.CommandText = sql;
			AddParameter(_dbCommand, "@region", p_xsVO.region);
			_dbReader = _dbCommand.ExecuteReader();
			while (_dbReader.Read())
			{
				string 
				l_securityTypeString = _dbReader.GetValue(0).ToString(),
				l_colorHex, 
				l_countryString;

				PredefinedSecurityVO l_securityVO = CreateVO(
					l_securityTypeString, 
					p_etfMode);
				l_securityVO.cusip = _dbReader.GetValue(1).ToString();
				l_securityVO.symbol = _dbReader.GetValue(2).ToString();
				// displayedSymbol is the last column, index 11, so it is read out of order.
				l_securityVO.displaySymbol = _dbReader.GetValue(11).ToString();
				l_colorHex = _dbReader.GetValue(3).ToString();
				l_securityVO.securityType = l_securityTypeString;
				l_securityVO.colorHex = l_colorHex;
				l_securityVO.companyName = _dbReader.GetValue(4).ToString();
				l_countryString = _dbReader.GetValue(7).ToString();
				// Enum.Parse is case-sensitive and throws ArgumentException for text that names no
				// CountryCode member. That is not a SqliteException, so it leaves the method after
				// the finally block closes the reader.
				l_securityVO.countryCode = (CountryCode)Enum.Parse(typeof(CountryCode), l_countryString);
				// Unlike the country code, a market text that does not parse does not throw. The
				// field is then set to the enum's default value.
				MarketType.TryParse(
					SecurityUtils.SnakeCaseAllCaps(_dbReader.GetValue(8).ToString()),
					out l_securityVO.marketType);
				l_securityVO.sector = _dbReader.GetValue(9).ToString();
				l_securityVO.marketCapType = _dbReader.GetValue(10).ToString();
				l_securityVOList.Add(l_securityVO);
			}
			return l_securityVOList;
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
			return l_securityVOList;
		}
		finally
		{
			_dbReader?.Close();
			_dbCommand.Dispose();
		}
	}
	
	/// <summary>
	/// Returns the cusip of every SecurityFilter row for the scenario, level and region, in the
	/// order the database yields them. It returns an empty or partial list on a SqliteException.
	/// </summary>
	public List<string> GetListCusipsByScenario(int p_scenario, int p_level, string p_userRegion) {
		List<string> returnValue = new List<string>();

		try {
			_dbCommand = _dbConnection.CreateCommand();
			string sql = String.Format(
					"SELECT cusip FROM SecurityFilter WHERE scenario = \"{0}\" AND level = \"{1}\" AND region = @region;"
					, p_scenario.ToString()
					, p_level.ToString());
			// The logged text shows the @region placeholder, not the bound region value.
			Debug.Log(sql);
			_dbCommand.CommandText = sql;
			AddParameter(_dbCommand, "@region", p_userRegion);

			_dbReader = _dbCommand.ExecuteReader();
			while (_dbReader.Read()) {
				returnValue.Add(_dbReader.GetValue(0).ToString());
			}
			return returnValue;
		} catch (Mono.Data.Sqlite.SqliteException l_e) {
			Debug.Log("SqliteException: " + l_e);
			return returnValue;
		} finally {
			_dbReader?.Close();
			_dbCommand.Dispose();
		}
	}
	
	/// <summary>
	/// Rebuilds the security's price history for an inclusive date range. It adds one entry per
	/// EquityHistory row, and each entry carries the shares outstanding from the latest quarterly
	/// report before that row's quarter. Uses _dbcmd2 and _dbcmd3, so it must not overlap with the
	/// group reads that also use _dbcmd2.
	/// </summary>
	public void getPrices(PredefinedSecurityVO p_securityVO, DateTime p_startDate, DateTime p_endDate)
	{
		_dbcmd2 = _dbConnection.CreateCommand();
		_dbcmd3 = _dbConnection.CreateCommand();

		string
			l_startDate = p_startDate.ToString("yyyy-MM-dd"),
			l_endDate = p_endDate.ToString("yyyy-MM-dd"),
			l_SQL_1,
			l_SQL_2;

		DateTime l_nowDT;
		// sharesOutstanding is declared outside the row loop and is not reset per row. When the
		// inner query finds nothing or fails, a row reuses the previous row's value, which starts
		// at 0 for the first row.
		float
			closingPrice,
			adjustedPrice,
			sharesOutstanding = 0,
			volume = 0;

		try
		{
			//Setup SQL and run query
			l_SQL_1 = "SELECT date, closingPrice, adjustedPrice, volume FROM EquityHistory where cusip = @cusip AND date BETWEEN  '" + l_startDate + "' AND '" + l_endDate + "';";
			_dbcmd2.CommandText = l_SQL_1;
			AddParameter(_dbcmd2, "@cusip", p_securityVO.cusip);
			// The list is replaced before the query runs, so a failed query leaves an empty
			// history rather than the old one.
			p_securityVO.priceDataHistory = new List<SecurityVO.PriceData>();
			_reader2 = _dbcmd2.ExecuteReader();

			//Iterate through the returned rows
			while(_reader2.Read())
			{
				l_nowDT = _reader2.GetDateTime(0);
				closingPrice = _reader2.GetFloat(1);
				adjustedPrice = _reader2.GetFloat(2);
				int l_year = l_nowDT.Year;
				// Maps the row's month to the previous calendar quarter. May gives 5/3 = 1.67,
				// ceiling 2, minus one, so quarter 1 of the same year. February gives
				// ceiling(0.67) = 1, which becomes quarter 4 of the year before.
				int l_quarter = Mathf.CeilToInt((float)l_nowDT.Month / 3);
				if (l_quarter == 1)
				{
					l_quarter = 4;
					l_year--;
				}
				else
				{
					l_quarter--;
				}

				//Open a new reader for sharesOutstanding 
				try
				{
					// The key is the year digits followed by one quarter digit, for example year Y
					// and quarter 3 give "Y3". The query compares it as text with <= and takes the
					// newest match through ORDER BY DESC LIMIT 1.
					string l_YYYYQ = l_year.ToString() + l_quarter.ToString();
					l_SQL_2 = "SELECT date, sharesOutstanding FROM Xignite_CyrivexlRange   WHERE symbol= @symbol AND YYYYQ <= '" + l_YYYYQ +
						"' AND UPPER(reportType) = 'QUARTERLY' ORDER BY YYYYQ DESC LIMIT 1;";
					_dbcmd3.CommandText = l_SQL_2;
					// _dbcmd3 is reused for every price row. Without the clear, each row would add
					// another @symbol parameter to the ones already bound.
					_dbcmd3.Parameters.Clear();
					AddParameter(_dbcmd3, "@symbol", p_securityVO.symbol);
					_reader3 = _dbcmd3.ExecuteReader();
					if (_reader3.Read())
					{
						sharesOutstanding = _reader3.GetFloat(1);
					}
				}
				catch (Mono.Data.Sqlite.SqliteException l_e)
				{
					// An inner failure is only logged. The price row is still added below with the
					// carried-over shares value.
					Debug.Log("Sql exception " + l_e);
				}
				finally
				{
					_reader3?.Close();
				}

				// volume is passed as it stands: it is set to 0 before the loop and nothing in the
				// method changes it.
				p_securityVO.addPriceData(l_nowDT, closingPrice, sharesOutstanding, adjustedPrice, volume);
			}
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_reader2?.Close();
			// _reader3 is closed in finally block above
			_dbcmd2.Dispose();
			_dbcmd3.Dispose();
		}
	}

	/// <summary>
	/// Returns the first matching row as a typed value object. With no row, or on a
	/// SqliteException, it returns a new EquityVO with none of these fields set.
	/// </summary>
	public SecurityVO getSecurity(string p_cusip)
	{
		try
		{
			_dbCommand = _dbConnection.CreateCommand();
			string sql;

			sql =
				"SELECT A.securityType, A.cusip, A.symbol, A.localCurrency, A.securityClass, A.countryCode, A.market, A.sector, A.displayedSymbol FROM Security A where A.cusip =  @cusip;";
			_dbCommand.CommandText = sql;
			AddParameter(_dbCommand, "@cusip", p_cusip);

			_dbReader = _dbCommand.ExecuteReader();
			// Every path inside the loop returns, so the loop acts as an if on the first row only.
			while (_dbReader.Read())
			{
				var securityType = _dbReader.GetValue(0).ToString();
				var l_security = CreateVO(securityType);

				l_security.securityType = securityType;
				l_security.cusip = _dbReader.GetValue(1).ToString();
				l_security.symbol = _dbReader.GetValue(2).ToString();
				l_security.displaySymbol = _dbReader.GetValue(8).ToString();

				var l_countryCodeString = _dbReader.GetValue(5).ToString();
				l_security.countryCode = (CountryCode)Enum.Parse(typeof(CountryCode), l_countryCodeString);
				l_security.sector = _dbReader.GetValue(7).ToString();
				MarketType.TryParse(
					SecurityUtils.SnakeCaseAllCaps(_dbReader.GetValue(6).ToString()),
					out l_security.marketType);
				return l_security;
			}
			return new EquityVO();
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
			return new EquityVO();
		}
		finally
		{
			_dbReader?.Close();
			_dbCommand.Dispose();
		}
	}

	/// <summary>
	/// Sums the shares of OPEN tax lots for one cusip in one portfolio. On a SqliteException the
	/// sum stays 0, so the method reports false.
	/// </summary>
	public bool checkAnyMoreOpen(string p_cusip, int p_portfolioID)
	{
		// The enum name text, OPEN, is compared against the status column.
		string l_taxlotStatus = TaxLotStatus.OPEN.ToString();
		float l_sum = 0;

		try
		{
			_dbCommand = _dbConnection.CreateCommand();
			string sql;

			sql = "SELECT TOTAL(shares)  FROM TaxLot where portfolioID = " + p_portfolioID + " AND  cusip= @cusip AND  status= '" + l_taxlotStatus +
			      "';";
			_dbCommand.CommandText = sql;
			AddParameter(_dbCommand, "@cusip", p_cusip);

			_dbReader = _dbCommand.ExecuteReader();
			// An aggregate with no GROUP BY always yields exactly one row, so this loop runs once.
			while (_dbReader.Read())
			{
				l_sum = _dbReader.GetFloat(0);
			}
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_dbReader?.Close();
			_dbCommand.Dispose();
		}

		// A TOTAL of 0 or below counts as nothing open, so any remaining share or fraction reports
		// true. TOTAL returns 0.0 rather than NULL when no lots match, so the read never sees a
		// null.
		if (l_sum > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The inner joins mean a security is listed only when it has a SimulateSecurities row for the
	/// region, a SecurityIndex entry and at least one EquityHistory row. GROUP BY cusip then
	/// collapses the history rows to one result per security.
	/// </summary>
	public List<SecurityVO> getLatestSimulateSecurities(string p_region, bool p_getETFs, ETFRenderMode p_etfMode)
	{
		List<Beltato.Backend.VO.SecurityVO> l_securityVOList = new List<SecurityVO>();
		try
		{
			_dbCommand = _dbConnection.CreateCommand();

			string sql =
				"SELECT B.securityType, B.cusip, B.symbol, B.localCurrency, B.securityClass, B.countryCode, B.market,B.sector, B.companyName, MAX(A.date), B.color, D.effectiveStartDate, D.effectiveEndDate, B.marketCap, B.displayedSymbol FROM EquityHistory A, Security B, SecurityIndex C, SimulateSecurities D  WHERE D.region = @region AND B.cusip = C.cusip AND C.cusip = A.cusip AND B.cusip = D.cusip GROUP BY B.cusip;";
			_dbCommand.CommandText = sql;
			AddParameter(_dbCommand, "@region", p_region);
			_dbReader = _dbCommand.ExecuteReader();
			while (_dbReader.Read())
			{
				string
					l_securityTypeString,
					l_colorHex,
					l_countryString;

				l_securityTypeString = _dbReader.GetValue(0).ToString();
				var l_security = CreateVO(l_securityTypeString);

				bool l_isETF = l_security.businessObjectType == BusinessObjectType.ETF;
				bool l_isMF = l_security.businessObjectType == BusinessObjectType.MUTUAL_FUNDS;
				// When ETFs are not wanted, ETF and mutual fund rows are dropped. For example,
				// with p_getETFs false an ETF row becomes null and is skipped, while an EQUITY row
				// is kept.
				if (!p_getETFs && (l_isETF || l_isMF))
					l_security = null;

				if (l_security != null)
				{
					l_security.cusip = _dbReader.GetValue(1).ToString();
					l_security.symbol = _dbReader.GetValue(2).ToString();
					l_security.displaySymbol = _dbReader.GetValue(14).ToString();
					l_security.companyName = _dbReader.GetValue(8).ToString();
					l_security.securityType = l_securityTypeString;
					l_countryString = _dbReader.GetValue(5).ToString();
					l_security.countryCode = (CountryCode)Enum.Parse(typeof(CountryCode), l_countryString);
					l_colorHex = _dbReader.GetValue(10).ToString();
					l_security.colorHex = l_colorHex;
					// DateTime.TryParse uses the current culture. Text it cannot parse yields
					// DateTime.MinValue, so a missing or malformed effective date ends up as
					// MinValue rather than an error.
					DateTime
						l_effectiveStartDate = DateTime.MinValue,
						l_effectiveEndDate = DateTime.MinValue;
					String
						l_effectiveStartString = _dbReader.GetValue(11).ToString(),
						l_effectiveEndString = _dbReader.GetValue(12).ToString();

					DateTime.TryParse(l_effectiveStartString, out l_effectiveStartDate);
					l_security.effectiveStartDate = l_effectiveStartDate;

					DateTime.TryParse(l_effectiveEndString, out l_effectiveEndDate);
					l_security.effectiveEndDate = l_effectiveEndDate;
					
					l_security.sector = _dbReader.GetValue(7).ToString();
					MarketType.TryParse(
						SecurityUtils.SnakeCaseAllCaps(_dbReader.GetValue(6).ToString()),
						out l_security.marketType);
					l_security.marketCapType = _dbReader.GetValue(13).ToString();

					l_securityVOList.Add(l_security);
				}
			}
			return l_securityVOList;
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
			return l_securityVOList;
		}
		finally
		{
			_dbReader?.Close();
			_dbCommand.Dispose();
		}
	}

	/// <summary>
	/// Replaces the portfolio's group rows in one transaction: first it deletes every row for
	/// p_portfolioID, then inserts one row per security in each group. A group with no securities
	/// writes no row, so it will not come back from getSecurityGroupList.
	/// </summary>
	public void saveSecurityGroup(int p_portfolioID, List<SecurityGroupVO> p_listSecGroupVO)
	{
		_dbCommand = _dbConnection.CreateCommand();
		_dbTransaction = _dbConnection.BeginTransaction();

		//Operations Order:  1. Delete row. 2.  Create new row or new row layout for all securityVO in a Group.
		try
		{
			string l_dbSql = "DELETE FROM SecurityGroup WHERE portfolioID  = " + p_portfolioID + ";";
			_dbCommand.CommandText = l_dbSql;
			// ExecuteNonQuery returns the number of rows affected, so deleting zero rows returns 0
			// and does not log. Only a negative count logs.
			if (_dbCommand.ExecuteNonQuery() < 0)
			{
				Debug.Log("***** SecurityGroup Row NOT deleted !! *****");
			}
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			_dbTransaction.Rollback();
			Debug.Log("Sql exception " + l_e);
			return;
		}

		foreach (var l_securityGroupVO in p_listSecGroupVO)
		{
			var l_dateCreatedS = l_securityGroupVO.createDate.ToString("yyyy-MM-dd");

			foreach (SecurityVO l_SecurityVO in l_securityGroupVO.securityList)
			{
				//Create updated layout row
				try
				{
					// The inserted portfolioID comes from each group object, not from
					// p_portfolioID. The rows land under the deleted portfolio only when the
					// groups carry that same id.
					var l_sqlComand = "INSERT INTO SecurityGroup (groupID, cusip, groupName, portfolioID, dateCreated)  VALUES (@groupID, @cusip, @groupName," + l_securityGroupVO.portfolioID +
				                  ",'" + l_dateCreatedS + "');";
					_dbCommand.CommandText = l_sqlComand;
					// The command is reused for every row, so its parameters are cleared before
					// rebinding. Otherwise the names would repeat.
					_dbCommand.Parameters.Clear();
					AddParameter(_dbCommand, "@groupID", l_securityGroupVO.groupID);
					AddParameter(_dbCommand, "@cusip", l_SecurityVO.cusip);
					AddParameter(_dbCommand, "@groupName", l_securityGroupVO.groupName);
					// A count other than 1 is only logged. The loop goes on and the transaction is
					// still committed.
					if (_dbCommand.ExecuteNonQuery() != 1)
					{
						Debug.Log("***** Security Group Row NOT inserted!! *****");
					}
				}
				catch (Mono.Data.Sqlite.SqliteException l_e)
				{
					_dbTransaction.Rollback();
					Debug.Log("Sql exception " + l_e);
					_dbCommand.Dispose();
					return;
				}
			}
		}
		// Reached only when every insert ran without a SqliteException. Any failure rolled back
		// the delete as well.
		_dbTransaction.Commit();
		_dbCommand.Dispose();
	}

	/// <summary>
	/// Inserts one group row. Only when exactly one row is inserted does it also add the security
	/// to the in-memory group, which keeps the object in step with the table.
	/// </summary>
	public void addSecurityToGroup(SecurityVO p_securityVO, SecurityGroupVO p_securityGroupVO)
	{
		var l_dateCreatedS = p_securityGroupVO.createDate.ToString("yyyy-MM-dd");

		_dbCommand = _dbConnection.CreateCommand();
		try
		{
			string l_dbSql = "INSERT INTO SecurityGroup (groupID, cusip, groupName, portfolioID, dateCreated)  VALUES (@groupID, @cusip, @groupName," + p_securityGroupVO.portfolioID +
			                 ",'" + l_dateCreatedS + "');";
			_dbCommand.CommandText = l_dbSql;
			AddParameter(_dbCommand, "@groupID", p_securityGroupVO.groupID);
			AddParameter(_dbCommand, "@cusip", p_securityVO.cusip);
			AddParameter(_dbCommand, "@groupName", p_securityGroupVO.groupName);
			Debug.Log("add Security To Group sql = " + l_dbSql);
			_dbTransaction = _dbConnection.BeginTransaction();

			if (_dbCommand.ExecuteNonQuery() == 1)
			{
				Debug.Log("***** Security Group Table Row inserted!! *****");
				p_securityGroupVO.addSecurityToGroup(p_securityVO);
			}
			else
			{
				Debug.Log("***** Security Group Row NOT inserted!! *****");
			}
			_dbTransaction.Commit();
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			_dbTransaction.Rollback();
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_dbCommand.Dispose();
		}
	}

	/// <summary>
	/// Removes the group row for this cusip. The in-memory group changes only when exactly one row
	/// was deleted. If the group held duplicate rows for the cusip, the count exceeds 1, so the
	/// rows are gone but the object keeps the security.
	/// </summary>
	public void removeSecurityFromGroup(SecurityVO p_securityVO, SecurityGroupVO p_securityGroupVO)
	{
		_dbCommand = _dbConnection.CreateCommand();

		try
		{
			string l_dbSql = "DELETE FROM SecurityGroup WHERE  groupID = @groupID AND cusip = @cusip ;";

			_dbCommand.CommandText = l_dbSql;
			AddParameter(_dbCommand, "@groupID", p_securityGroupVO.groupID);
			AddParameter(_dbCommand, "@cusip", p_securityVO.cusip);
			Debug.Log("delete Security from Group sql = " + l_dbSql);
			_dbTransaction = _dbConnection.BeginTransaction();

			if (_dbCommand.ExecuteNonQuery() == 1)
			{
				Debug.Log("***** Security Group Table Row deleted!! *****");
				p_securityGroupVO.removeSecurityFromGroup(p_securityVO);
			}
			else
			{
				Debug.Log("***** Security Group Row NOT deleted!! *****");
			}
			_dbTransaction.Commit();
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			_dbTransaction.Rollback();
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_dbCommand.Dispose();
		}
	}

	/// <summary>
	/// Builds one group object per distinct (groupID, dateCreated, groupName) combination, so a
	/// group whose rows differ in name or date appears more than once. Member securities are not
	/// loaded here; getSecuritiesInGroup supplies their cusips.
	/// </summary>
	public List<SecurityGroupVO> getSecurityGroupList(int p_portfolioID)
	{
		List<SecurityGroupVO> l_SecurityGroupList = new List<SecurityGroupVO>();

		_dbCommand = _dbConnection.CreateCommand();
		try
		{
			string sql = "SELECT DISTINCT groupID, dateCreated, groupName FROM SecurityGroup where portfolioID = " +
			             p_portfolioID + ";";
			_dbCommand.CommandText = sql;
			_dbReader = _dbCommand.ExecuteReader();
			while (_dbReader.Read())
			{
				SecurityGroupVO l_securityGroupVO = new SecurityGroupVO();
				l_securityGroupVO.groupID = _dbReader.GetValue(0).ToString();
				// Rows written by this class store dateCreated as yyyy-MM-dd text.
				l_securityGroupVO.createDate = _dbReader.GetDateTime(1);
				l_securityGroupVO.groupName = _dbReader.GetValue(2).ToString();
				// cusip is filled with the group id, so code keyed on cusip sees the group under
				// its id.
				l_securityGroupVO.cusip = l_securityGroupVO.groupID;
				l_securityGroupVO.portfolioID = p_portfolioID;
				l_securityGroupVO.businessObjectType = BusinessObjectType.SECURITY_GROUP;
				l_SecurityGroupList.Add(l_securityGroupVO);
			}

			return l_SecurityGroupList;
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
			//Return empty list
			return l_SecurityGroupList;
		}
		finally
		{
			_dbReader?.Close();
			_dbCommand.Dispose();
		}
	}

	/// <summary>
	/// Returns a SecurityGroupVO typed as SecurityVO. Each row overwrites the same object, so the
	/// last row wins. With no rows the result is a new group whose fields, including groupID, are
	/// left unset.
	/// </summary>
	public SecurityVO getSecurityGroup(string p_groupID)
	{
		_dbcmd2 = _dbConnection.CreateCommand();
		SecurityGroupVO l_securityGroup = new SecurityGroupVO();
		try
		{
			string sql =
				"SELECT DISTINCT groupID, portfolioID, dateCreated, groupName FROM SecurityGroup where groupID = @groupID;";
			_dbcmd2.CommandText = sql;
			AddParameter(_dbcmd2, "@groupID", p_groupID);
			_reader2 = _dbcmd2.ExecuteReader();
			while (_reader2.Read())
			{
				l_securityGroup.groupID = p_groupID;
				l_securityGroup.cusip = l_securityGroup.groupID;
				l_securityGroup.portfolioID = _reader2.GetInt32(1);
				l_securityGroup.createDate = _reader2.GetDateTime(2);
				l_securityGroup.groupName = _reader2.GetString(3);
				l_securityGroup.businessObjectType = BusinessObjectType.SECURITY_GROUP;
			}
			// This return still runs the finally block. The return after the try block is reached
			// only through the catch.
			return l_securityGroup;
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_reader2?.Close();
			_dbcmd2.Dispose();
		}
		return l_securityGroup;
	}

	/// <summary>
	/// Returns each distinct cusip stored for the group id. On no rows or a SqliteException the
	/// list is empty or partial.
	/// </summary>
	public List<string> getSecuritiesInGroup(SecurityGroupVO p_securityGroupVO)
	{
		_dbcmd2= _dbConnection.CreateCommand();
		List<string> l_listCusip = new List<string>();
		try
		{
			string l_cusip;
			string sql =
				"SELECT DISTINCT cusip FROM SecurityGroup where groupID = @groupID;";
			_dbcmd2.CommandText = sql;
			AddParameter(_dbcmd2, "@groupID", p_securityGroupVO.groupID);
			_reader2 = _dbcmd2.ExecuteReader();
			while (_reader2.Read())
			{
				l_cusip = _reader2.GetValue(0).ToString();
				l_listCusip.Add(l_cusip);
			}

			return l_listCusip;
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_reader2?.Close();
			_dbcmd2.Dispose();
		}
		return l_listCusip;
	}

	/// <summary>
	/// Uses the same delete-then-insert pattern as saveSecurityGroup, but for Model rows, with one
	/// row per pair in a single transaction. The first SqliteException rolls back every change,
	/// including the delete.
	/// </summary>
	public void saveEquityPair(int p_portfolioID, List<EquityPairVO> p_listEPVO)
	{

		_dbCommand = _dbConnection.CreateCommand();

		//Save EquityPair - Regression Model.

		//Start Transaction
		_dbTransaction = _dbConnection.BeginTransaction();

		//First Remove exiting Model records unique to this Portfolio.
		string l_sql;
		try
		{
			// Removes every stored model for the portfolio, so the saved set always equals the
			// list passed in.
			l_sql = "DELETE FROM Model WHERE portfolioID  = " + p_portfolioID + ";";
			Debug.Log("delete Sql for Model " + l_sql);
			_dbCommand.CommandText = l_sql;
			if (_dbCommand.ExecuteNonQuery() < 0)
			{
				Debug.Log("***** Model Table Row NOT deleted !! *****");
			}
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			_dbTransaction.Rollback();
			Debug.Log("Sql exception " + l_e);
			return;
		}


		foreach (EquityPairVO l_ePVO in p_listEPVO)
		{
			//Next Create Save Model
			EquityPairVO.regressionModel l_model = l_ePVO.model;

			//pull string dates from regression models
			var l_sqlRegressionStartS = l_model.regressionStart.ToString("yyyy-MM-dd");
			var l_sqlRegressionEndS = l_model.regressionEnd.ToString("yyyy-MM-dd");

			try
			{
				// Numbers are joined into the SQL with the invariant culture, so the decimal
				// separator is always a point.
				l_sql = "INSERT INTO Model (portfolioID, regressionStartDate, regressionEndDate, predictedCUSIP, predictorCUSIP, slope, intercept, rSquare, sigma, xCoefficient, zCoefficient)  VALUES (" +
				        p_portfolioID + ",'" + l_sqlRegressionStartS + "','" + l_sqlRegressionEndS + "',@predictedCUSIP,@predictorCUSIP," + l_model.slope.ToString(CultureInfo.InvariantCulture) +
				        "," + l_model.yIntercept.ToString(CultureInfo.InvariantCulture) + "," + l_model.bestFit.rSquare.ToString(CultureInfo.InvariantCulture) + "," + l_model.bestFit.sigma.ToString(CultureInfo.InvariantCulture) + "," + l_model.xCoefficient.ToString(CultureInfo.InvariantCulture) + "," + l_model.zCoefficient.ToString(CultureInfo.InvariantCulture) + " );";
				_dbCommand.CommandText = l_sql;
				_dbCommand.Parameters.Clear();
				AddParameter(_dbCommand, "@predictedCUSIP", l_model.predictedCUSIP);
				AddParameter(_dbCommand, "@predictorCUSIP", l_model.predictorCUSIP);
				Debug.Log("add model sql = " + l_sql);
				// A count other than 1 is only logged, and the remaining pairs are still inserted.
				if (_dbCommand.ExecuteNonQuery() == 1)
				{
					Debug.Log("***** Model Table Row inserted!! *****");
				}
				else
				{
					Debug.Log("***** Model Row NOT inserted!! *****");
				}
			}
			catch (Mono.Data.Sqlite.SqliteException l_e)
			{
				_dbTransaction.Rollback();
				Debug.Log("Sql exception " + l_e);
				_dbCommand.Dispose();
				return;
			}
		}
		_dbTransaction.Commit();
		_dbCommand.Dispose();
	}

	/// <summary>
	/// Works in two phases. It reads every model and closes the reader, and only then calls
	/// getSecurity for each cusip. getSecurity replaces _dbCommand and _dbReader, so calling it
	/// inside the read loop would swap out the reader being read. On a SqliteException the models
	/// read so far are still paired.
	/// </summary>
	public List<EquityPairVO> getEquityPairs(int p_portfolioID)
	{
		List<EquityPairVO> l_listEquityPair = new List<EquityPairVO>();
		List<EquityPairVO.regressionModel> l_listRegressionModel = new List<EquityPairVO.regressionModel>();

		try
		{
			_dbCommand = _dbConnection.CreateCommand();
			string sql =
				"SELECT predictorCUSIP, predictedCUSIP,regressionStartDate, regressionEndDate, intercept, rSquare, xCoefficient, zCoefficient, slope, sigma FROM Model WHERE portfolioID = " +
				p_portfolioID + " ORDER BY dateCreated ASC ;";
			_dbCommand.CommandText = sql;
			Debug.Log("get model  sql " + sql);
			_dbReader = _dbCommand.ExecuteReader();

			while (_dbReader.Read())
			{	
				EquityPairVO.regressionModel l_model = new EquityPairVO.regressionModel();

				l_model.predictorCUSIP = _dbReader.GetString(0);
				l_model.predictedCUSIP = _dbReader.GetString(1);
				l_model.regressionStart = _dbReader.GetDateTime(2);
				l_model.regressionEnd = _dbReader.GetDateTime(3);
				// The column positions do not follow the field order: slope is index 8 and sigma
				// is index 9.
				l_model.yIntercept = _dbReader.GetFloat(4);
				l_model.slope = _dbReader.GetFloat(8);
				l_model.xCoefficient = _dbReader.GetFloat(6);
				l_model.zCoefficient = _dbReader.GetFloat(7);

				// Only one slope and intercept are stored, so the best fit copies them from the
				// model.
				l_model.bestFit = new StatsCalculator.BestFit();
				l_model.bestFit.rSquare = _dbReader.GetFloat(5);
				l_model.bestFit.sigma = _dbReader.GetFloat(9);
				l_model.bestFit.slope = l_model.slope;
				l_model.bestFit.intercept = l_model.yIntercept;
				l_listRegressionModel.Add(l_model);
			}
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_dbReader?.Close();
			_dbCommand.Dispose();
		}

		foreach (EquityPairVO.regressionModel l_model in l_listRegressionModel)
		{
			// The direct cast needs getSecurity to return an EquityVO or a subclass of it. For a
			// cusip with no row, getSecurity's fallback is a new EquityVO, which passes the cast.
			EquityVO l_predictor = (EquityVO) getSecurity(l_model.predictorCUSIP);
			EquityVO l_predicted = (EquityVO) getSecurity(l_model.predictedCUSIP);
			EquityPairVO l_equityPairVO = new EquityPairVO(l_predictor, l_predicted);
			l_equityPairVO.model = l_model;
			l_listEquityPair.Add(l_equityPairVO);
		}

		return l_listEquityPair;
	}

	/// <summary>
	/// Rebuilds the balance sheet history from rows whose YYYYQ exactly equals this quarter's key
	/// or the same quarter a year earlier, so at most two quarters match. GROUP BY asOfDate keeps
	/// one row per date, and the rows are added oldest first.
	/// </summary>
	public void getBalanceSheet(PredefinedSecurityVO p_securityVO, ReportType p_reportType, int p_quarter, int p_year)
	{
		p_securityVO.balanceSheetHistory = new List<BalanceSheetVO>();

		// For year Y and quarter 2, the keys are Y followed by 2 and Y-1 followed by 2.
		string
		l_YYYYQ = p_year.ToString() + p_quarter.ToString(),
		l_YYYYQLast = (p_year - 1).ToString() + p_quarter.ToString();

		try
		{
			_dbCommand = _dbConnection.CreateCommand();
			// The report type enum's text is compared against the upper-cased column, so a row
			// matches only when that text equals it exactly.
			string sql =
				"SELECT A.reportDate, A.fiscalQuarter, A.cashAndEquivalent, A.totalCurrentAssets, A.totalAssets, A.totalCurrentLiabilities,  " +
				"A.shortTermDebt, A.currentDefaultTaxLiabilities, A.totalEquity, A.totalNonCurrentLiabilities, A.asOfDate, A.YYYYQ " +
				"FROM BalanceSheet A, Security B WHERE (A.YYYYQ = '" + l_YYYYQLast + "' OR A.YYYYQ = '" + l_YYYYQ + "') AND B.cusip = " +
				" @cusip" +
				" AND A.symbol=B.symbol" +
				" AND UPPER(reportType) = " +
					"'" + p_reportType + "' " +
				"GROUP BY A.asOfDate "+
				"ORDER BY A.asOfDate ASC ;";

			_dbCommand.CommandText = sql;
			AddParameter(_dbCommand, "@cusip", p_securityVO.cusip);
			_dbReader = _dbCommand.ExecuteReader();

			while (_dbReader.Read())
			{
				BalanceSheetVO l_balanceSheetVO = new BalanceSheetVO();
				l_balanceSheetVO.reportDate = _dbReader.GetDateTime(0);
				l_balanceSheetVO.fiscalQuarter = _dbReader.GetInt32(1);
				l_balanceSheetVO.cashAndEquivalent = _dbReader.GetFloat(2);
				l_balanceSheetVO.totalCurrentAssets = _dbReader.GetFloat(3);
				l_balanceSheetVO.totalAssets = _dbReader.GetFloat(4);
				l_balanceSheetVO.totalCurrentLiabilities = _dbReader.GetFloat(5);
				l_balanceSheetVO.shortTermDebt = _dbReader.GetFloat(6);
				l_balanceSheetVO.currentDefaultTaxLiabilities = _dbReader.GetFloat(7);
				l_balanceSheetVO.totalEquity = _dbReader.GetFloat(8);
				l_balanceSheetVO.totalNonCurrentLiabilities = _dbReader.GetFloat(9);
				l_balanceSheetVO.asOfDate = _dbReader.GetDateTime(10);
				l_balanceSheetVO.YYYYQ = _dbReader.GetValue(11).ToString();

				p_securityVO.addBalanceSheet(l_balanceSheetVO);
			}
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_dbReader?.Close();
			_dbCommand.Dispose();
		}
	}

	/// <summary>
	/// Rebuilds the income statement history from the four quarters up to and including the given
	/// one, not just two exact quarters as in getBalanceSheet.
	/// </summary>
	public void getIncomeStatement(PredefinedSecurityVO p_securityVO, ReportType p_reportType, int p_quarter, int p_year)
	{
		p_securityVO.incomeStatementHistory = new List<IncomeStatementVO>();

		// For year Y and quarter 2, the text range is greater than (Y-1)2 and at most Y2. That
		// takes (Y-1)3, (Y-1)4, Y1 and Y2, because keys of equal length compare in numeric order.
		string
		l_YYYYQ = p_year.ToString() + p_quarter.ToString(),
		l_YYYYQLast = (p_year - 1).ToString() + p_quarter.ToString();

		try
		{
			_dbCommand = _dbConnection.CreateCommand();
			string sql =
				"SELECT A.reportDate, A.fiscalQuarter, A.totalRevenue, A.costOfSales, A.operatingIncome, A.RandDExpenses,  " +
				"A.depreciation, A.amortization, A.SGandAExpenses, A.totalNetIncome, A.asOfDate, A.YYYYQ " +
				"FROM IncomeStatement A, Security B WHERE A.YYYYQ > '" + l_YYYYQLast + "'" +
				" AND A.YYYYQ <= '" + l_YYYYQ + "'" +
				" AND  B.cusip = @cusip" +
				string.Format(" AND A.symbol=B.symbol " +
					" AND UPPER(reportType) = '{0}'", p_reportType) +
				" GROUP BY A.asOfDate " +
				"ORDER BY A.asOfDate ASC ;";

			_dbCommand.CommandText = sql;
			AddParameter(_dbCommand, "@cusip", p_securityVO.cusip);
			_dbReader = _dbCommand.ExecuteReader();

			while (_dbReader.Read())
			{
				IncomeStatementVO l_incomeStatementVO = new IncomeStatementVO();
				l_incomeStatementVO.reportDate = _dbReader.GetDateTime(0);
				l_incomeStatementVO.fiscalQuarter = _dbReader.GetInt32(1);
				l_incomeStatementVO.totalRevenue = _dbReader.GetFloat(2);
				l_incomeStatementVO.costOfSales = _dbReader.GetFloat(3);
				l_incomeStatementVO.operatingIncome = _dbReader.GetFloat(4);
				l_incomeStatementVO.RandDExpenses = _dbReader.GetFloat(5);
				l_incomeStatementVO.depreciation = _dbReader.GetFloat(6);
				l_incomeStatementVO.amortization = _dbReader.GetFloat(7);
				l_incomeStatementVO.SGandAExpenses = _dbReader.GetFloat(8);
				l_incomeStatementVO.totalNetIncome = _dbReader.GetFloat(9);
				l_incomeStatementVO.asOfDate = _dbReader.GetDateTime(10);
				l_incomeStatementVO.YYYYQ = _dbReader.GetValue(11).ToString();

				p_securityVO.addIncomeStatement(l_incomeStatementVO);
			}
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_dbReader?.Close();
			_dbCommand.Dispose();
		}
	}

	/// <summary>
	/// Deletes every SecurityGroup row for all portfolios in one transaction. WHERE 1 is always
	/// true in SQLite.
	/// </summary>
	public void clearSecurityGroupTable()
	{
		try
		{
			_dbCommand = _dbConnection.CreateCommand();
			string sql = "DELETE FROM SecurityGroup WHERE 1";
			_dbCommand.CommandText = sql;
			_dbTransaction = _dbConnection.BeginTransaction();

			// Clearing an empty table returns 0, which does not log. Only a negative count does.
			if (_dbCommand.ExecuteNonQuery() < 0)
			{
				Debug.Log("***** SecurityGroup Table Row NOT icleared!! *****");
			}
			_dbTransaction.Commit();
		}
		catch (Mono.Data.Sqlite.SqliteException l_e)
		{
			_dbTransaction.Rollback();
			Debug.Log("Sql exception " + l_e);
		}
		finally
		{
			_dbCommand.Dispose();
		}
	}
}
