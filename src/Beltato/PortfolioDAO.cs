/*
 * Reads and writes portfolio data in a SQLite database through one IDbConnection supplied by the
 * caller. It covers Portfolio rows, PortfolioTree parent/child links, PortfolioSecurity filter
 * lists and PortfolioPerformance history, and sums priceGain over Gain joined with TaxLot. Each
 * method that uses _dbcmd creates a fresh command in that shared field and disposes it in a
 * finally block, and readers go into the shared _reader field, so one instance must not run two
 * methods at the same time. Write methods run inside a transaction kept in _dbTrans, committing on
 * success and rolling back on SqliteException; SQL errors are logged with Unity's Debug.Log rather
 * than rethrown. Performance history flows through _insertList and _updateList: selectList sorts
 * entries into them, and insertList and updatePortfolioPerformance write them out.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using Mono.Data.Sqlite;
using Albeza;
using Albeza.DataGateway;
using UnityEngine;
using System.Linq;

namespace Beltato
{
	public class PortfolioDAO
	{
		/// <summary>
		/// Owned by the caller: no method here opens or closes it, and every command is created
		/// from it, so it must already be open before any method runs.
		/// </summary>
		private IDbConnection _dbcon;
		/// <summary>
		/// Holds the transaction begun by the latest write method; each write method overwrites it
		/// before using it.
		/// </summary>
		private IDbTransaction _dbTrans;
		/// <summary>
		/// Scratch command shared by all methods; addParameter attaches parameters to whatever
		/// command is stored here at the time.
		/// </summary>
		private IDbCommand _dbcmd;
		/// <summary>
		/// Scratch reader shared by the query methods; each one closes it before disposing the
		/// command that produced it.
		/// </summary>
		private IDataReader _reader;

		/// <summary>
		/// Filled by selectList with listReturn entries whose asOfDate has no PortfolioPerformance
		/// row yet; insertList writes every entry in it.
		/// </summary>
		private List <PortfolioVO.PortfolioRiskReturn> _insertList;
		/// <summary>
		/// Filled by selectList with the final listReturn entry when its date is already stored;
		/// updatePortfolioPerformance writes only the last element.
		/// </summary>
		private List <PortfolioVO.PortfolioRiskReturn> _updateList;

		public PortfolioDAO (IDbConnection p_dbConnection)
		{
			_dbcon = p_dbConnection;
		}


		/// <summary>
		/// Binds one named value to the current _dbcmd, so it must be called after the command for
		/// the statement is created. A null value is stored as an empty string, so a null userID
		/// matches rows whose userID is '' rather than NULL. Parameters stay on the command until
		/// cleared.
		/// </summary>
		private void addParameter (string p_name, string p_value)
		{
			IDbDataParameter param = _dbcmd.CreateParameter ();
			param.ParameterName = p_name;
			param.Value = p_value ?? "";
			_dbcmd.Parameters.Add (param);
		}


		/// <summary>
		/// Works in two steps: inserts the Portfolio row, then queries the new portfolioID back and
		/// writes it into p_portfolioVO. If the insert throws a SqliteException the method returns
		/// early, so the lookup is skipped and the caller's portfolioID keeps its previous value.
		/// </summary>
		public void createPortfolio(PortfolioVO p_portfolioVO)
		{



			try {

				_dbcmd = _dbcon.CreateCommand();

				// All six dates are stored as text in this year-first format, so a plain string
				// comparison orders them the same way as the dates themselves.
				string as1 = p_portfolioVO.analysisStartDate.ToString("yyyy-MM-dd HH:mm:ss");
				string ae = p_portfolioVO.analysisEndDate.ToString("yyyy-MM-dd HH:mm:ss");

				string ts = p_portfolioVO.tradingStartDate.ToString("yyyy-MM-dd HH:mm:ss");
				string te = p_portfolioVO.tradingEndDate.ToString("yyyy-MM-dd HH:mm:ss");

				string ti = p_portfolioVO.inceptionDate.ToString("yyyy-MM-dd HH:mm:ss");
				string tc = p_portfolioVO.closeDate.ToString("yyyy-MM-dd HH:mm:ss");

				// New portfolios start active; the lookup queries here filter on activeFlag = 1,
				// and deActivatePortfolio sets it back to 0.
				Int32 active = 1;
				// initialCash is written into both the initialCash and cash columns, so a new
				// portfolio starts with its current cash equal to its starting cash. Enums go in
				// as their names and are read back with Enum.Parse; InvariantCulture keeps a '.'
				// decimal point, so 1000.5 is written as 1000.5 and never as 1000,5 under a comma
				// locale.
				string sql = "INSERT INTO Portfolio (userid, type, investmentStrategy, baseCurrency, localCurrency, initialCash, cash,  playMode, analysisStartDate, analysisEndDate, tradingStartDate, tradingEndDate, description, activeFlag, inceptionDate, closeDate) " +
					" VALUES (@userID,'" + p_portfolioVO.portfolioType.ToString () + "','" + p_portfolioVO.investmentStrategy.ToString () + "','" + p_portfolioVO.baseCurrency.ToString () + "','" + p_portfolioVO.localCurrency.ToString () + "'" + "," + p_portfolioVO.initialCash.ToString(CultureInfo.InvariantCulture) + "," + p_portfolioVO.initialCash.ToString(CultureInfo.InvariantCulture) + ",'" + p_portfolioVO.playMode + "','" +
					as1 + "','" + ae + "','" + ts + "','" + te + "',@description," + active + ",'" + ti + "','" + tc + "');";
				_dbcmd.CommandText = sql;
				addParameter ("@userID", p_portfolioVO.userID);
				addParameter ("@description", p_portfolioVO.description);

				_dbTrans = _dbcon.BeginTransaction();
				// ExecuteNonQuery returns the number of affected rows; any count other than 1 is
				// only logged, and the transaction is still committed.
				if (_dbcmd.ExecuteNonQuery () != 1) {
					Debug.Log("***** Portfolio Table Row NOT inserted!! *****");
				}
				_dbTrans.Commit ();
			}
			catch (SqliteException e) {
				// Undoes the insert and returns before the ID lookup below.
				_dbTrans.Rollback();
				Debug.Log("Sql exception " + e);
				return;
			}
			finally
			{
				_dbcmd.Dispose();
			}


			try {

				Int32 portfolioID;
				_dbcmd = _dbcon.CreateCommand();


				// Takes the largest portfolioID for this user, type, strategy and mode, which is
				// the row just inserted when IDs grow with each insert. userID is bound as a
				// parameter, while the enum names are written into the SQL text.
				string sql_query = "SELECT MAX (portfolioID) FROM Portfolio WHERE userID = @userID AND type = '" +
					p_portfolioVO.portfolioType.ToString () + "'" + "AND investmentStrategy = '" + p_portfolioVO.investmentStrategy.ToString () + "' AND playMode = '" +
					p_portfolioVO.playMode.ToString () + "'";
				_dbcmd.CommandText = sql_query;
				addParameter ("@userID", p_portfolioVO.userID);

				_reader = _dbcmd.ExecuteReader();

				// An aggregate with no GROUP BY yields exactly one row, so this loop body runs
				// once.
				while(_reader.Read())
				{
					portfolioID = _reader.GetInt32(0);
					p_portfolioVO.portfolioID = portfolioID;
				}
			}

			catch (SqliteException e) {
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_reader?.Close();
				_dbcmd.Dispose();
			}

		}


		/// <summary>
		/// Links a child to its parent in PortfolioTree. The argument order is reversed in the row:
		/// p_subPortfolioID goes in portfolioID and p_portfolioID goes in parentPortfolioID, which
		/// is the column getSubPortfolios(Int32) and getAggregateRiskReturn search on. Failures are
		/// logged and rolled back, and the caller is not told.
		/// </summary>
		public void createSubPortfolio (Int32 p_portfolioID, Int32 p_subPortfolioID ,float p_initialCash, float p_allocationPct)
		{

			try {

				_dbcmd = _dbcon.CreateCommand();

				string sql = "INSERT INTO PortfolioTree (portfolioID, parentPortfolioID, initialCash, allocationPercentage) " +
					" VALUES (" + p_subPortfolioID + "," + p_portfolioID + "," + p_initialCash.ToString(CultureInfo.InvariantCulture) + "," + p_allocationPct.ToString(CultureInfo.InvariantCulture) +  ");";
				_dbcmd.CommandText = sql;

				_dbTrans = _dbcon.BeginTransaction();
				if (_dbcmd.ExecuteNonQuery () != 1) {
					Debug.Log("***** Portfolio Table Row NOT inserted!! *****");
				}
				_dbTrans.Commit ();
			}
			catch (SqliteException e) {
				_dbTrans.Rollback();
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_dbcmd.Dispose();
			}

		}

		/// <summary>
		/// Replaces the whole security list for one portfolio and security type. It deletes the old
		/// rows and then inserts the new IDs, all under the one transaction begun at the top, so a
		/// failure during the inserts also rolls back the delete and the old list remains. An empty
		/// p_listID only clears the list, because the second block commits even when the loop never
		/// runs.
		/// </summary>
		public void createSecurityFilter (Int32 p_portfolioID, BusinessObjectType p_type, List<String> p_listID)
		{
			// The transaction starts before the delete so that the delete and the inserts commit
			// or roll back together.
			_dbTrans = _dbcon.BeginTransaction();
			_dbcmd = _dbcon.CreateCommand();
			string type = p_type.ToString ();
			try{
				string sql = "DELETE FROM PortfolioSecurity WHERE portfolioID  = " + p_portfolioID + " AND securityType = '"+ type + "';";
				_dbcmd.CommandText = sql;
				// Deleting zero rows is normal when a list is first saved, so only a negative
				// count is treated as a problem.
				if (_dbcmd.ExecuteNonQuery () < 0) {
					Debug.Log("***** PortfolioSecurity Table Row NOT deleted !! *****");
				}
			}

			catch (SqliteException e) {
				// A failed delete rolls back and returns before any insert runs.
				_dbTrans.Rollback();
				Debug.Log("Sql exception " + e);
				return;
			}
			// Distinct keeps the first occurrence of each ID in its original order; for example,
			// A, B, A becomes A, B, which means two inserts.
			var listUnique= p_listID.Distinct ().ToList<String> ();




			try {
				string sql = "";
				foreach(string id in listUnique) {


					sql = "INSERT INTO PortfolioSecurity (portfolioID, securityType, securityID) " +
						" VALUES (" + p_portfolioID + ",'" + type + "',@securityID);";
					// The same command is reused for every ID. Clearing the parameters first
					// leaves exactly one @securityID per execution; without the clear, parameters
					// would keep piling up on the command.
					_dbcmd.CommandText = sql;
					_dbcmd.Parameters.Clear ();
					addParameter ("@securityID", id);
					// Logs the SQL text with the @securityID placeholder, not the bound ID.
					Debug.Log ("insert Portfolio Security sql = " + sql);
					if (_dbcmd.ExecuteNonQuery () != 1) {
						Debug.Log("***** Portfolio  Security Row NOT inserted!! *****");
					}
				}
				// This one commit covers the delete and every insert.
				_dbTrans.Commit ();
			}
			catch (SqliteException e) {
				_dbTrans.Rollback();
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_dbcmd.Dispose();
			}

		}


		/// <summary>
		/// Returns the IDs saved by createSecurityFilter for this portfolio and type, each turned
		/// into a string. The list is empty when there are no rows or when the query throws a
		/// SqliteException.
		/// </summary>
		public List <String> getSecurityFilter (Int32 p_portfolioID, BusinessObjectType p_type)
		{
			List <String> listSecurityFilter = new List<String>();
			string type = p_type.ToString ();
			_dbcmd = _dbcon.CreateCommand();
			try{
				 string sql = "SELECT SecurityID FROM PortfolioSecurity where portfolioID = " + p_portfolioID + " AND  SecurityType = '" + type + "';";
				_dbcmd.CommandText = sql;

				_reader = _dbcmd.ExecuteReader ();

				while (_reader.Read()) {
					listSecurityFilter.Add (_reader.GetValue (0).ToString ());
				}
				_reader.Close();
			}

			catch (SqliteException e) {
				Debug.Log("Sql exception " + e);

			}
			finally
			{
				_dbcmd.Dispose();
			}
			return listSecurityFilter;
		}


		/// <summary>
		/// ExecuteScalar returns the portfolioID from the first matching active row. When nothing
		/// matches it returns null, Convert.ToInt32 turns that into 0, and the method returns
		/// false. A SQL error also leaves the result false.
		/// </summary>
		public bool HavePortfolio (string p_userID, StrategyType p_strategy, PortfolioType p_type)
		{

			bool exists = false;
			try {
				String str = p_strategy.ToString ();
				String typ = p_type.ToString ();
				_dbcmd = _dbcon.CreateCommand();


				String sql_query = "SELECT portfolioID  FROM Portfolio where userID = @userID AND  investmentStrategy = '" + str + "' AND  type = '" + typ + "' AND activeFlag = 1 ;";
				_dbcmd.CommandText = sql_query;
				addParameter ("@userID", p_userID);
				if(Convert.ToInt32(_dbcmd.ExecuteScalar())>0) {
					exists = true;

				}
			
			}

			catch (SqliteException e) {
				Debug.Log("Sql exception " + e);

			}
			finally
			{
				_dbcmd.Dispose();
			}
			return exists;
		}


		/// <summary>
		/// Loads the active portfolio for a user, strategy and type. It first counts the matches;
		/// with none, it throws PortfolioDoesNotExist, which is not a SqliteException, so it
		/// reaches the caller once the finally block has disposed the command. Only the ID,
		/// description, cash, inception date, userID and initialCash are filled in; every other
		/// field keeps its PortfolioVO default.
		/// </summary>
		public PortfolioVO getPortfolio (string p_userID, StrategyType p_strategy, PortfolioType p_type)
		{



			PortfolioVO portfolioVO = new PortfolioVO();
			try {


				String str = p_strategy.ToString ();
				String typ = p_type.ToString ();
				_dbcmd = _dbcon.CreateCommand();
				// The parameter is added before any CommandText is set, and it stays on the
				// command, so it serves both queries that reuse this command.
				addParameter ("@userID", p_userID);
			
				string sql_query = "SELECT count(*)  FROM Portfolio where userID = @userID AND  investmentStrategy = '" + str + "' AND  type = '" + typ + "' AND activeFlag = 1 ;";
				_dbcmd.CommandText = sql_query;
				if(Convert.ToInt32(_dbcmd.ExecuteScalar())>0) {
					// In SQLite, a query whose only aggregate is a single max() takes its other
					// bare columns from the row that holds the maximum. This returns the most
					// recently started of several matching portfolios.
					sql_query = "SELECT portfolioID, description, cash, MAX(inceptionDate), userID, initialCash  FROM Portfolio where userID = @userID AND  investmentStrategy = '" + str + "' AND  type = '" + typ + "' AND activeFlag = 1 ;";
					_dbcmd.CommandText = sql_query;
					_reader = _dbcmd.ExecuteReader();

					while(_reader.Read())
					{

						if (_reader.GetValue (0).ToString () != " ") {

							portfolioVO.portfolioID = _reader.GetInt32 (0);

							portfolioVO.investmentStrategy = p_strategy;
							portfolioVO.portfolioType = p_type;

							portfolioVO.description = _reader.GetValue (1).ToString ();
							portfolioVO.setCurrentCash (_reader.GetFloat (2));
							portfolioVO.inceptionDate = _reader.GetDateTime (3);
							portfolioVO.userID = _reader.GetValue (4).ToString();

							portfolioVO.initialCash = _reader.GetFloat (5);
						}
					}
					_reader.Close();
				} else {

					Debug.Log ("ERROR:: Portfolio does not exist for user" + p_userID + " " + p_strategy + " " + p_type);
					throw new PortfolioDoesNotExist ("Portfolio does not exist for user "  + p_userID + " " + p_strategy + " " + p_type);
				}
			}		
			catch(SqliteException e) {
				Debug.Log("Sql exception " + e);

			}
			finally
			{

				_dbcmd.Dispose();
			}


			return portfolioVO;
		}



		/// <summary>
		/// Like the three-argument overload, but it also filters on playMode and joins
		/// PortfolioTree to read parentPortfolioID. It returns null instead of throwing when no
		/// active portfolio matches.
		/// </summary>
		public PortfolioVO getPortfolio (string p_userID, StrategyType p_strategy, PortfolioType p_type, ModeType p_mode)
		{



			PortfolioVO portfolioVO = new PortfolioVO();
			try {


				String str = p_strategy.ToString ();
				String typ = p_type.ToString ();
				String mod = p_mode.ToString ();
				_dbcmd = _dbcon.CreateCommand();
				addParameter ("@userID", p_userID);

				string sql_query = "SELECT count(*)  FROM Portfolio where userID = @userID AND  investmentStrategy = '" + str + "' AND  playMode = '" + mod + "' AND  type = '" + typ + "' AND activeFlag = 1 ;";
				_dbcmd.CommandText = sql_query;
				if(Convert.ToInt32(_dbcmd.ExecuteScalar())>0) {
					// The inner join drops portfolios that have no PortfolioTree row. Because MAX
					// makes this an aggregate, the query still returns one row, with every column
					// NULL, when the join finds nothing.
					sql_query = "SELECT A.portfolioID, A.description, A.cash, MAX(A.inceptionDate), A.userID, B.ParentPortfolioID, A.initialCash, A.playMode  FROM Portfolio A, PortfolioTree B where userID = @userID AND  investmentStrategy = '" + str + "' AND  playMode = '" + mod + "' AND  type = '" + typ + "' AND activeFlag = 1  AND A.portfolioID = B.portfolioID ;";
					_dbcmd.CommandText = sql_query;
					_reader = _dbcmd.ExecuteReader();

					while(_reader.Read())
					{

						// That all-NULL row fails the IsDBNull check, so the method then returns a
						// blank PortfolioVO rather than null.
						if (!_reader.IsDBNull (0) && _reader.GetValue (0).ToString () != " ") {

							portfolioVO.portfolioID = _reader.GetInt32 (0);

							portfolioVO.investmentStrategy = p_strategy;
							portfolioVO.portfolioType = p_type;

							portfolioVO.description = _reader.GetValue (1).ToString ();
							portfolioVO.setCurrentCash (_reader.GetFloat (2));
							portfolioVO.initialCash = portfolioVO.getCurrentCash();
							portfolioVO.inceptionDate = _reader.GetDateTime (3);
							portfolioVO.userID = _reader.GetValue (4).ToString();
							portfolioVO.parentPortfolioID = _reader.GetInt32 (5);
							portfolioVO.initialCash = _reader.GetFloat (6);
							string pmode  = _reader.GetValue (7).ToString();
							// Turns the stored mode name back into ModeType; an unknown name
							// throws ArgumentException, which this method does not catch.
							portfolioVO.playMode = (ModeType)Enum.Parse (typeof(ModeType), pmode);
						}
					}
					_reader.Close();
				} else {

					return null ;
				}
			}		
			catch(SqliteException e) {
				Debug.Log("Sql exception " + e);

			}
			finally
			{

				_dbcmd.Dispose();
			}


			return portfolioVO;
		}

		/// <summary>
		/// Uses the SqliteGateway helper instead of _dbcmd, with equality filters on userID,
		/// activeFlag = 1 and type MASTER. It returns null when no row comes back. Otherwise it
		/// builds the PortfolioVO from the first row only, parsing each string column value with
		/// Int32.Parse, float.Parse or DateTime.Parse.
		/// </summary>
		public PortfolioVO GetMasterPortfolio(string p_userID)
		{
			PortfolioVO objPortfolio = null;

			SqliteSelect sqlPortfolio = new SqliteSelect("Portfolio");
			sqlPortfolio.AddSqliteWhere("userID", p_userID, WhereType.EQUAL);
			sqlPortfolio.AddSqliteWhere("activeFlag", "1", WhereType.EQUAL);
			sqlPortfolio.AddSqliteWhere("type", PortfolioType.MASTER.ToString(), WhereType.EQUAL);

			var resultList = SqliteGateway.SelectDataFromTable(sqlPortfolio);
			if (resultList != null && resultList.Count > 0)
			{
				objPortfolio = new PortfolioVO();
				objPortfolio.portfolioID = Int32.Parse(resultList[0]["portfolioID"]);
				objPortfolio.portfolioType = PortfolioType.MASTER;
				objPortfolio.description = resultList[0]["description"];
				objPortfolio.setCurrentCash(float.Parse (resultList[0]["cash"]));
				objPortfolio.initialCash = float.Parse (resultList[0]["initialCash"]);
								
				objPortfolio.inceptionDate = DateTime.Parse(resultList[0]["inceptionDate"]);
				objPortfolio.analysisStartDate = DateTime.Parse(resultList[0]["analysisStartDate"]);
				objPortfolio.analysisEndDate = DateTime.Parse(resultList[0]["analysisEndDate"]);
				objPortfolio.tradingStartDate = DateTime.Parse(resultList[0]["tradingStartDate"]);
				objPortfolio.tradingEndDate = DateTime.Parse(resultList[0]["tradingEndDate"]);
				objPortfolio.closeDate = DateTime.Parse(resultList[0]["closeDate"]);
								
				objPortfolio.userID = resultList[0]["userID"];
			}

			return objPortfolio;
		}

		/// <summary>
		/// Returns one PortfolioVO per active portfolio of the user. A row whose ID is 0 throws
		/// PortfolioDoesNotExist, which is not caught here, so the caller gets the exception
		/// instead of the partly filled list. With no rows, the list comes back empty.
		/// </summary>
		public List <PortfolioVO> getPortfolio (string p_userID)
		{

			String strategy;
			String type;
			List <PortfolioVO> listPortfolioVO = new List <PortfolioVO>();
			PortfolioVO portfolioVO;



			try {


				_dbcmd = _dbcon.CreateCommand();

				string sql_query = "SELECT portfolioID, investmentStrategy, type, description, cash, inceptionDate, initialCash  FROM Portfolio where userID = @userID AND activeFlag = 1 ;";
				_dbcmd.CommandText = sql_query;
				addParameter ("@userID", p_userID);

				_reader = _dbcmd.ExecuteReader();

				while(_reader.Read())
				{
					if (_reader.GetInt32 (0) != 0) {
						
						portfolioVO = new PortfolioVO();
						portfolioVO.portfolioID = _reader.GetInt32 (0);

						strategy = _reader.GetValue (1).ToString();
						portfolioVO.investmentStrategy =	(StrategyType)Enum.Parse (typeof(StrategyType), strategy);

						type = _reader.GetValue (2).ToString();
						portfolioVO.portfolioType =	(PortfolioType)Enum.Parse (typeof(PortfolioType), type);
						portfolioVO.description = _reader.GetValue (3).ToString ();
						portfolioVO.setCurrentCash (_reader.GetFloat (4));
						portfolioVO.initialCash = portfolioVO.getCurrentCash();
						portfolioVO.inceptionDate = _reader.GetDateTime (5);
						portfolioVO.initialCash = _reader.GetFloat (6);
						listPortfolioVO.Add (portfolioVO);
					} else {

						throw new PortfolioDoesNotExist ("Portfolio does not exist for user "  + p_userID);
					}

				}
			}
			catch (SqliteException e) {
				Debug.Log ("Sql exception " + e);
			} finally {
				_reader?.Close ();
				_dbcmd.Dispose ();
			}
			return listPortfolioVO;
		}






		/// <summary>
		/// Returns the children linked to p_portfolioID through PortfolioTree.ParentPortfolioID,
		/// with parentPortfolioID copied from the argument. It does not filter on activeFlag, so
		/// children closed by deActivatePortfolio are included. Rows with ID 0 are logged and
		/// skipped.
		/// </summary>
		public List <PortfolioVO> getSubPortfolios (Int32 p_portfolioID)
		{

			String strategy;
			String type;
			List <PortfolioVO> listPortfolioVO = new List <PortfolioVO>();
			PortfolioVO portfolioVO;

			try {


				_dbcmd = _dbcon.CreateCommand();
				string sql_query = "SELECT A.portfolioID, A.investmentStrategy, A.type, A.description, A.cash, A.inceptionDate, A.analysisStartDate, A.analysisEndDate, " +
								   " A.tradingStartDate, A.tradingEndDate, A.playMode, " +
								   " A.activeFlag, A.initialCash " +
								   "  FROM Portfolio A, PortfolioTree B " +
								   " WHERE " +
					               " A.portfolioID = B.portfolioID AND B.ParentPortfolioID = " + p_portfolioID + ";";
				_dbcmd.CommandText = sql_query;

				_reader = _dbcmd.ExecuteReader();


				while(_reader.Read())
				{
					if (_reader.GetInt32 (0) != 0) {


						portfolioVO = new PortfolioVO();
						portfolioVO.parentPortfolioID = p_portfolioID;
						portfolioVO.portfolioID = _reader.GetInt32 (0);

						strategy = _reader.GetValue (1).ToString();
						portfolioVO.investmentStrategy =	(StrategyType)Enum.Parse (typeof(StrategyType), strategy);

						type = _reader.GetValue (2).ToString();
						portfolioVO.portfolioType =	(PortfolioType)Enum.Parse (typeof(PortfolioType), type);
						portfolioVO.description = _reader.GetValue (3).ToString ();
						portfolioVO.setCurrentCash (_reader.GetFloat (4));
						portfolioVO.initialCash = portfolioVO.getCurrentCash();
						portfolioVO.inceptionDate = _reader.GetDateTime (5);
						portfolioVO.analysisStartDate = _reader.GetDateTime (6);
						portfolioVO.analysisEndDate = _reader.GetDateTime (7);
						portfolioVO.tradingStartDate= _reader.GetDateTime (8);
						portfolioVO.tradingEndDate= _reader.GetDateTime (9);
						string pmode  = _reader.GetValue (10).ToString();
						portfolioVO.playMode = (ModeType)Enum.Parse (typeof(ModeType), pmode);

						// activeFlag is stored as 1 or 0 and read back as a bool.
						portfolioVO.activeFlag = _reader.GetBoolean (11);
						portfolioVO.initialCash = _reader.GetFloat (12);

						listPortfolioVO.Add (portfolioVO);
					}
					else {
						Debug.Log ("ERROR:: Sub Portfolios does not exist for this protfolio ID " + p_portfolioID);
					}


				}
			}

			catch (SqliteException e) {
				Debug.Log ("Sql exception " + e);
			} finally {
				_reader?.Close ();
				_dbcmd.Dispose ();
			}
			return listPortfolioVO;
		}



		/// <summary>
		/// Returns every active portfolio of the user in the given play mode that has a
		/// PortfolioTree row, which means every one linked to some parent. The parent ID comes from
		/// column 12 of each row.
		/// </summary>
		public List <PortfolioVO> getSubPortfolios (string p_userid, ModeType p_mode)
		{

			String strategy;
			String type;
			string mode = p_mode.ToString ();
			int activeFlag = 1;
			List <PortfolioVO> listPortfolioVO = new List <PortfolioVO>();
			PortfolioVO portfolioVO;

			try {


				_dbcmd = _dbcon.CreateCommand();
				string sql_query = "SELECT A.portfolioID, A.investmentStrategy, A.type, A.description, A.cash, A.inceptionDate, A.analysisStartDate, A.analysisEndDate, " +
					" A.tradingStartDate, A.tradingEndDate, A.playMode, " +
					" A.activeFlag, B.ParentPortfolioID, A.initialCash " +
					" FROM Portfolio A, PortfolioTree B " +
					" WHERE " +
					" A.userID = @userID AND A.playMode = '" + p_mode.ToString() + "' AND A.activeFlag = " + activeFlag +
					" AND A.portfolioID = B.portfolioID;";

				_dbcmd.CommandText = sql_query;
				addParameter ("@userID", p_userid);

				_reader = _dbcmd.ExecuteReader();


				while(_reader.Read())
				{
					if (_reader.GetInt32 (0) != 0) {


						portfolioVO = new PortfolioVO();
						portfolioVO.portfolioID = _reader.GetInt32 (0);

						strategy = _reader.GetValue (1).ToString();
						portfolioVO.investmentStrategy =	(StrategyType)Enum.Parse (typeof(StrategyType), strategy);

						type = _reader.GetValue (2).ToString();
						portfolioVO.portfolioType =	(PortfolioType)Enum.Parse (typeof(PortfolioType), type);
						portfolioVO.description = _reader.GetValue (3).ToString ();
						portfolioVO.setCurrentCash (_reader.GetFloat (4));
						portfolioVO.initialCash = portfolioVO.getCurrentCash();
						portfolioVO.inceptionDate = _reader.GetDateTime (5);
						portfolioVO.analysisStartDate = _reader.GetDateTime (6);
						portfolioVO.analysisEndDate = _reader.GetDateTime (7);
						portfolioVO.tradingStartDate= _reader.GetDateTime (8);
						portfolioVO.tradingEndDate= _reader.GetDateTime (9);
						string pmode  = _reader.GetValue (10).ToString();
						portfolioVO.playMode = (ModeType)Enum.Parse (typeof(ModeType), pmode);

						portfolioVO.activeFlag = _reader.GetBoolean (11);
						portfolioVO.parentPortfolioID = _reader.GetInt32 (12);
						portfolioVO.initialCash = _reader.GetFloat (13);
						listPortfolioVO.Add (portfolioVO);
					}
					else {
						Debug.Log ("ERROR:: Sub Portfolios does not exist for this user ID " + p_userid + " and mode " + p_mode);
					}
				}
			}

			catch (SqliteException e) {
				Debug.Log ("Sql exception " + e);
			} finally {
				_reader?.Close ();
				_dbcmd.Dispose ();
			}
			return listPortfolioVO;
		}


		/// <summary>
		/// Saves the current cash, the latest capital appreciation and the four analysis and
		/// trading dates for one portfolio. Dates are written as date-only text, unlike the
		/// date-and-time text createPortfolio stores. It commits only when at least one row was
		/// updated; otherwise it logs a failure.
		/// </summary>
		public void updatePortfolio(PortfolioVO p_portfolioVO)
		{
			float capitalAppreciation = 0;
			String sd = p_portfolioVO.analysisStartDate.ToString("yyyy-MM-dd");
			String ed = p_portfolioVO.analysisEndDate.ToString("yyyy-MM-dd");
			String ts = p_portfolioVO.tradingStartDate.ToString("yyyy-MM-dd");
			String te = p_portfolioVO.tradingEndDate.ToString("yyyy-MM-dd");

			try {

				// The latest value is the last listReturn entry; with three entries, index 2 is
				// used. An empty list writes 0.
				if (p_portfolioVO.listReturn.Count > 0) {
					capitalAppreciation = p_portfolioVO.listReturn[p_portfolioVO.listReturn.Count - 1].capitalAppreciation;
				}

				_dbcmd = _dbcon.CreateCommand();
				_dbTrans = _dbcon.BeginTransaction();
				string sql_query = "Update Portfolio " +
					" SET cash = " + p_portfolioVO.getCurrentCash().ToString(CultureInfo.InvariantCulture)+ " , " +
					" capitalAppreciation = " + capitalAppreciation.ToString(CultureInfo.InvariantCulture) + " , " +
					" analysisStartDate = '" + sd + "', analysisEndDate = '" + ed + "', tradingStartDate = '" + ts + "', tradingEndDate = '" + te + "' " +
					"  where portfolioID = " + p_portfolioVO.portfolioID + " ;"; 
				_dbcmd.CommandText = sql_query;

				if (_dbcmd.ExecuteNonQuery() > 0) {
					_dbTrans.Commit();
				} else {
					Debug.Log ("Update Portfolio Failure");
				}
			}
			catch(SqliteException e) {
				Debug.Log ("Sql exception " + e);
				_dbTrans.Rollback ();
			}

			finally
			{
				_dbcmd.Dispose();
			}
		}


		/// <summary>
		/// Soft-deletes a portfolio by setting activeFlag to 0 and recording closeDate. The row
		/// stays in the table: queries filtering on activeFlag = 1 stop returning it, but
		/// getSubPortfolios(Int32) still does.
		/// </summary>
		public void deActivatePortfolio(PortfolioVO p_portfolioVO)
		{
			try {
				int activeFlag = 0;
				String cd = p_portfolioVO.closeDate.ToString("yyyy-MM-dd");

				_dbcmd = _dbcon.CreateCommand();
				_dbTrans = _dbcon.BeginTransaction();
				string sql_query = "Update Portfolio " +
					" SET activeFlag = " + activeFlag + " ," +
					" closeDate = '" + cd + "' where portfolioID = " + p_portfolioVO.portfolioID + " ;"; 
				_dbcmd.CommandText = sql_query;

				if (_dbcmd.ExecuteNonQuery() > 0) {
					_dbTrans.Commit();
				} else {
					Debug.Log ("Delete Portfolio Failure");
				}
			}
			catch(SqliteException e) {
				Debug.Log ("Sql exception " + e);
				_dbTrans.Rollback ();
			}

			finally
			{
				_dbcmd.Dispose();
			}
		}


		/// <summary>
		/// Sums priceGain over every Gain row whose tax lot belongs to the portfolio. SQLite's
		/// TOTAL returns 0.0 instead of NULL when there are no rows, so GetFloat always has a
		/// number to read.
		/// </summary>
		public float getPriceGain(PortfolioVO p_portfolioVO)
		{
			float priceGain = 0;
			try {


				_dbcmd = _dbcon.CreateCommand();
				string sql_query = "SELECT TOTAL(priceGain)  FROM Gain A, TaxLot B where A.lotNumber = B.lotNumber  AND " +
					" portfolioID = " + p_portfolioVO.portfolioID + " ;";
				_dbcmd.CommandText = sql_query;
				Debug.Log (" SQL " + sql_query);
				_reader = _dbcmd.ExecuteReader();


				while(_reader.Read())
				{
					priceGain = _reader.GetFloat (0);
					Debug.Log (" SQL price Gain " +priceGain);
				}
			}

			catch(SqliteException e) {
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_reader?.Close();
				_dbcmd.Dispose();
			}
			return priceGain;
		}

		/// <summary>
		/// Like the one-argument overload, but it counts only lots whose openDate is on or before
		/// p_date, compared as text against the yyyy-MM-dd form.
		/// </summary>
		public float getPriceGain(PortfolioVO p_portfolioVO, DateTime p_date)
		{
			float priceGain = 0;
			string dt = p_date.ToString("yyyy-MM-dd");
			try {


				_dbcmd = _dbcon.CreateCommand();
				string sql_query = "SELECT TOTAL(priceGain)  FROM Gain A, TaxLot B where A.lotNumber = B.lotNumber  AND " +
					" B.openDate <= '" + dt + "' AND  portfolioID = " + p_portfolioVO.portfolioID + " ;";
				_dbcmd.CommandText = sql_query;
				_reader = _dbcmd.ExecuteReader();


				while(_reader.Read())
				{
					priceGain = _reader.GetFloat (0);
				}
			}

			catch(SqliteException e) {
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_reader?.Close();
				_dbcmd.Dispose();
			}
			return priceGain;
		}

		/// <summary>
		/// Limits the sum to the tax lots of one cusip, which is bound as a parameter.
		/// </summary>
		public float getPriceGain(PortfolioVO p_portfolioVO, string p_cusip)
		{
			float priceGain = 0;
			try {


				_dbcmd = _dbcon.CreateCommand();
				string sql_query = "SELECT TOTAL(priceGain)   FROM Gain A, TaxLot B where A.lotNumber = B.lotNumber  AND " +
					" B.cusip = @cusip AND  B.portfolioID = " + p_portfolioVO.portfolioID + " ;";
				_dbcmd.CommandText = sql_query;
				addParameter ("@cusip", p_cusip);
				_reader = _dbcmd.ExecuteReader();


				while(_reader.Read())
				{
					priceGain = _reader.GetFloat (0);
				}
			}

			catch(SqliteException e) {
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_reader?.Close();
				_dbcmd.Dispose();
			}
			return priceGain;
		}

		/// <summary>
		/// Filters on the gain's own asOfDate rather than the lot's openDate, and adds the rows up
		/// in C# instead of using TOTAL. For example, rows of 1.5 and -0.5 return 1.0, and no rows
		/// return 0.
		/// </summary>
		public float getPriceGain(PortfolioVO p_portfolioVO, string p_cusip, DateTime p_date)
		{
			float priceGain = 0;

			string dt = p_date.ToString("yyyy-MM-dd");
			try {


				_dbcmd = _dbcon.CreateCommand();
				string sql_query = "SELECT A.priceGain FROM Gain A, TaxLot B where A.lotNumber = B.lotNumber  AND " +
					" B.cusip = @cusip AND  A.asOfDate <= '" + dt + "' AND  B.portfolioID = " + p_portfolioVO.portfolioID + " ;";
				_dbcmd.CommandText = sql_query;
				addParameter ("@cusip", p_cusip);
				_reader = _dbcmd.ExecuteReader();



				priceGain = 0;
				while(_reader.Read())
				{
					priceGain +=  _reader.GetFloat (0);
				} 
			}

			catch(SqliteException e) {
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_reader?.Close();
				_dbcmd.Dispose();
			}
			return priceGain;
		}



		/// <summary>
		/// Averages the PortfolioPerformance rows of every child of p_portfolioID on exactly
		/// p_asOfDate; two children with cumulativeTotalReturn 0.10 and 0.20 give 0.15. COALESCE
		/// turns the NULL average of an empty set into 0.0. asOfDate is set before the query, so it
		/// is present even when the query fails; the other fields keep their defaults.
		/// </summary>
		public PortfolioVO.PortfolioRiskReturn getAggregateRiskReturn (Int32 p_portfolioID, DateTime p_asOfDate)
		{
			string asOfDate = p_asOfDate.ToString("yyyy-MM-dd");

			PortfolioVO.PortfolioRiskReturn rr = new PortfolioVO.PortfolioRiskReturn();

			rr.asOfDate = p_asOfDate;

			try {

				_dbcmd = _dbcon.CreateCommand();
				string sql_query = "SELECT COALESCE (AVG(cumulativeTotalReturn),0.0), COALESCE (AVG(risk),0.0)," +
									"COALESCE (AVG(capitalAppreciation),0.0) " +
									" FROM PortfolioPerformance WHERE asOfDate = '" + asOfDate + "' AND " +
									" portfolioID in (select portfolioID from PortfolioTree where ParentPortfolioID = " + p_portfolioID + ");";
				_dbcmd.CommandText = sql_query;
				_reader = _dbcmd.ExecuteReader();


				while(_reader.Read())
				{
					rr.cumulativeTotalReturn = _reader.GetFloat (0);
					rr.risk = _reader.GetFloat (1);
					rr.capitalAppreciation = _reader.GetFloat (2);
				}
			}
			catch(SqliteException e) {
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_reader?.Close();
				_dbcmd.Dispose();
			}
			return rr;
		}


		public bool doesTransactionExist (Int32 p_portfolioID)
		{
			int rowCount = 0;

			try {


				_dbcmd = _dbcon.CreateCommand();

				// Transaction is an SQL keyword, so the table name is quoted.
				string sql_query = "SELECT count(*)  FROM 'Transaction' WHERE portfolioID =" + p_portfolioID + ";";
								
				_dbcmd.CommandText = sql_query;

				_reader = _dbcmd.ExecuteReader();


				while(_reader.Read())
				{
					rowCount = _reader.GetInt32 (0);
				}
				
			}

			catch(SqliteException e) {
				Debug.Log("Sql exception " + e);
			}
			finally
			{
				_reader?.Close();
				_dbcmd.Dispose();
			}

			// A SQL error leaves rowCount at 0, so the method returns false.
			if (rowCount > 0) {
				return true;
			} else {
				return false;
			}
		}
		

		/// <summary>
		/// Sorts listReturn by whether each date already has a PortfolioPerformance row. Missing
		/// dates go to _insertList, while a stored date goes to _updateList only when it is the
		/// final entry, so earlier stored rows are never rewritten. For example, with first, second
		/// and third dates where the first and third are stored, the second is inserted, the third
		/// is updated and the first is left alone. This method only appends to the lists.
		/// </summary>
		private void selectList(PortfolioVO p_portfolioVO)
		{
			_dbcmd = _dbcon.CreateCommand();

			for (int i=0; i<p_portfolioVO.listReturn.Count; i++) {
				PortfolioVO.PortfolioRiskReturn rr = p_portfolioVO.listReturn [i];
				string ad = p_portfolioVO.listReturn [i].asOfDate.ToString ("yyyy-MM-dd");
				try {
					string sql_query = "SELECT count(*)  FROM PortfolioPerformance WHERE portfolioID=" + p_portfolioVO.portfolioID + " AND asOfDate = '" +
						ad + "';";
					_dbcmd.CommandText = sql_query;
					if (Convert.ToInt32 (_dbcmd.ExecuteScalar ()) > 0) {
						
						if (i == p_portfolioVO.listReturn.Count - 1) {
						
							_updateList.Add (rr);

						}

					} else {

						_insertList.Add (rr);
					}

				} catch (SqliteException e) {
					Debug.Log ("Sql exception " + e);
					// A SQL error stops the scan, so entries after the failing one are neither
					// inserted nor updated.
					break;
				}
			}
			_dbcmd.Dispose ();


		}



		/// <summary>
		/// Writes every _insertList entry under one transaction, so a failure on any row rolls back
		/// all of them. Numbers use InvariantCulture so the SQL literals keep a '.' decimal point.
		/// </summary>
		private void insertList(int p_portfolioID)
		{

			_dbcmd = _dbcon.CreateCommand();

			_dbTrans = _dbcon.BeginTransaction();
			try {
				for(int i= 0; i< _insertList.Count ; i++) {
					PortfolioVO.PortfolioRiskReturn rr = _insertList [i];

					string ad = rr.asOfDate.ToString ("yyyy-MM-dd");
					string sql = "INSERT INTO PortfolioPerformance (portfolioID,asOfDate,cumulativeTotalReturn,periodicTotalReturn,capitalAppreciation,cumulativeRealizedGain,totalBookValue,risk,marketCap) " +
						" VALUES (" + p_portfolioID + ",'" + ad + "'," + rr.cumulativeTotalReturn.ToString(CultureInfo.InvariantCulture) + "," + rr.periodicTotalReturn.ToString(CultureInfo.InvariantCulture) + "," + rr.capitalAppreciation.ToString(CultureInfo.InvariantCulture) + "," +
						rr.cumulativeRealizedGain.ToString(CultureInfo.InvariantCulture) + "," + rr.totalBookValue.ToString(CultureInfo.InvariantCulture) + "," + rr.risk.ToString(CultureInfo.InvariantCulture) + "," + rr.marketCap.ToString(CultureInfo.InvariantCulture) + ");";
					_dbcmd.CommandText = sql;
					_dbcmd.ExecuteNonQuery ();
				}
				_dbTrans.Commit ();
			}
			catch (SqliteException e) {
				Debug.Log ("Sql exception " + e);
				_dbTrans.Rollback ();
				return;
			}
			finally
			{
				_dbcmd.Dispose ();
			}
		}

		/// <summary>
		/// Overwrites the stored performance row for the last _updateList entry's date. The list
		/// must hold at least one entry: with none, the index is -1 and an
		/// ArgumentOutOfRangeException is thrown before any command is created.
		/// </summary>
		private void updatePortfolioPerformance(int p_portfolioID)
		{
			string sql;
			PortfolioVO.PortfolioRiskReturn rr =  _updateList[_updateList.Count - 1];

			string ad = rr.asOfDate.ToString ("yyyy-MM-dd");
			_dbcmd = _dbcon.CreateCommand();
			_dbTrans = _dbcon.BeginTransaction();
			try {
				sql = "UPDATE  PortfolioPerformance SET cumulativeTotalReturn =" + rr.cumulativeTotalReturn.ToString(CultureInfo.InvariantCulture) + 
					",periodicTotalReturn =" + rr.periodicTotalReturn.ToString(CultureInfo.InvariantCulture) +
					",capitalAppreciation =" + rr.capitalAppreciation.ToString(CultureInfo.InvariantCulture) +
					",cumulativeRealizedGain =" + rr.cumulativeRealizedGain.ToString(CultureInfo.InvariantCulture) + 
					",totalBookValue =" + rr.totalBookValue.ToString(CultureInfo.InvariantCulture) +
					",risk =" + rr.risk.ToString(CultureInfo.InvariantCulture) +
					",marketCap =" + rr.marketCap.ToString(CultureInfo.InvariantCulture) +
					" WHERE portfolioID = " + p_portfolioID + " AND asOfDate = '" + ad + "';";
				_dbcmd.CommandText = sql;
				_dbcmd.ExecuteNonQuery ();
				_dbTrans.Commit ();
			}

			catch (SqliteException e) {
				Debug.Log ("Sql exception " + e);
				_dbTrans.Rollback ();
				return;
			}
			finally
			{
				_dbcmd.Dispose ();
			}
		}
	}
}
