/*
 * Reads and writes rows of a SQLite table named Transaction through a connection supplied by the
 * caller, which this class neither opens nor closes. Each method creates a fresh command in a
 * shared field, binds values through addParameter, and disposes the command in a finally block.
 * Writes run inside a transaction begun on the same connection. createTransaction inserts a row
 * and then reads the highest ID back into the value object, getTransaction assembles a SELECT from
 * fragments chosen by list position, and the two clear methods delete rows for one portfolio or
 * for all of them.
 */
using UnityEngine;
using Beltato;
using System;
using Mono.Data.Sqlite;
using System.Data;


public class TransactionDAO  {
	
		/// <summary>
		/// Every call overwrites these fields, so they hold only the state of the most recent call.
		/// </summary>
		IDbConnection _dbcon;
		private IDbTransaction _dbTrans;
		private IDbCommand _dbcmd;
		private IDataReader _reader;

		public TransactionDAO(IDbConnection p_dbConnection)
		{
				this._dbcon = p_dbConnection;
				
				
		}

		/// <summary>
		/// Values are bound as named parameters instead of being spliced into the SQL text.
		/// </summary>
		private void addParameter(IDbCommand p_command, string p_name, object p_value)
		{
				IDbDataParameter parameter = p_command.CreateParameter();
				parameter.ParameterName = p_name;
				parameter.Value = p_value;
				p_command.Parameters.Add(parameter);
		}
		
		public void createTransaction( TransactionVO p_transactionVO, int p_portfolioID ){
				
			float txnValue = p_transactionVO.txnValue;
			// OL and CL rows are stored negated, so a txnValue of 250 is written as -250. The
			// value object itself keeps the unsigned amount.
			if( p_transactionVO.type ==  TransactionType.OL || p_transactionVO.type ==  TransactionType.CL){
				//from seller perspective
				txnValue = p_transactionVO.txnValue * -1;

			}

			try{
				this._dbcmd = _dbcon.CreateCommand();
				// Only the date is written; the time of day is dropped.
				string dtStr = p_transactionVO.dateCreated.ToString("yyyy-MM-dd");

				string sqlQuery = "INSERT INTO 'Transaction' (portfolioID, type, dateCreated, price, txnValue, cusip)  VALUES (@portfolioID, @type, @dateCreated, @price, @txnValue, @cusip);";

				this._dbcmd.CommandText = sqlQuery;
				addParameter(this._dbcmd, "@portfolioID", p_portfolioID);
				addParameter(this._dbcmd, "@type", p_transactionVO.type.ToString());
				addParameter(this._dbcmd, "@dateCreated", dtStr);
				addParameter(this._dbcmd, "@price", p_transactionVO.price);
				addParameter(this._dbcmd, "@txnValue", txnValue);
				addParameter(this._dbcmd, "@cusip", p_transactionVO.cusip);
				this._dbTrans = _dbcon.BeginTransaction();
				int rowsInserted = this._dbcmd.ExecuteNonQuery();
				// Any row count other than 1 is only logged, and the commit still happens.
				if( rowsInserted != 1)
				{
					Debug.Log("***** Transaction Table Row NOT inserted!! *****");
				}
				this._dbTrans.Commit();
			}
			catch(SqliteException e){
				// On failure the method returns after the rollback and skips the ID read-back, so
				// p_transactionVO.ID keeps its earlier value.
				this._dbTrans.Rollback();
				Debug.Log("Sql exception " + e);
				return;
			}
			finally{
				this._dbcmd.Dispose();
			}

			

			try{
				this._dbcmd = _dbcon.CreateCommand();
				// The insert is assumed to hold the portfolio's highest ID. If the portfolio now
				// has rows with IDs 3, 8 and 12, the value object gets 12.
				string sqlQuery = "SELECT MAX(ID)  FROM 'Transaction' where portfolioID = @portfolioID;";

				
				
				
				this._dbcmd.CommandText = sqlQuery;
				addParameter(this._dbcmd, "@portfolioID", p_portfolioID);
				this._reader = this._dbcmd.ExecuteReader();
				
				while (this._reader.Read())
				{
					p_transactionVO.ID = _reader.GetInt32(0);

				}
			}
			catch(SqliteException e){
				Debug.Log("Sql exception " + e);
			}
			finally{
				this._reader?.Close();
				this._dbcmd.Dispose();
				
			}
		}


		/// <summary>
		/// The result starts with the portfolio and CUSIP filled in. When PREVIOUS or NEXT matches
		/// no row, nothing else is set; a SqliteException is logged and the partly filled object is
		/// still returned.
		/// </summary>
		public TransactionVO getTransaction( int p_portfolioID, string p_cusip, ListPosition p_position, DateTime p_date )
		{	
				TransactionVO _transactionVO = new TransactionVO();
				_transactionVO.portfolioID =  p_portfolioID;
				_transactionVO.cusip =  p_cusip;

				// "HH" is the 24-hour clock, so afternoon times sort after morning ones.
				string dtStr = p_date.ToString("yyyy-MM-dd") + " " + p_date.ToString("HH:mm:ss.F");

				this._dbcmd = this._dbcon.CreateCommand();
				
				try{
					// This shared WHERE fragment is joined between the SELECT chosen below and the
					// tail, and the @cusip and @portfolioID values are bound after the switch.
					// Named binding makes their order irrelevant.
					string _sqlQuery2 = " FROM 'Transaction'  WHERE " + "cusip = @cusip AND " + "portfolioID = @portfolioID" ;
					string _sqlQuery1 ="";
					string _sqlQuery3 ="";
					
					switch(p_position){
						case  ListPosition.FIRST:
						{
							// SQLite fills bare columns next to a lone min() or max() from the row
							// that holds that extreme. With no matching rows, the aggregate still
							// yields one row of NULLs, which the empty-type check below turns into
							// a null result.
							_sqlQuery1 = "SELECT type,min(lastUpdated),price,txnValue,ID ";

							_sqlQuery3 = " ;";
							break;
						}
						case  ListPosition.LAST:
						{
							_sqlQuery1 = "SELECT type,max(lastUpdated),price,txnValue,ID ";


							_sqlQuery3 = " ;";
							break;
						}
						case  ListPosition.PREVIOUS:
						{
							// PREVIOUS and NEXT add no LIMIT, so every matching row is read and the
							// last one read wins; NEXT reads the latest first, so the earliest wins.
							_sqlQuery1 = "SELECT type,lastUpdate,price,txnValue,ID ";

							_sqlQuery3 = " AND lastUpdate <= @date" +  ";";
							addParameter(this._dbcmd, "@date", dtStr);
							break;
						}
						case  ListPosition.NEXT:
						{
							_sqlQuery1 = "SELECT type,lastUpdate,price,txnValue,ID ";

							 _sqlQuery3 = " AND lastUpdate >= @date ORDER BY lastUpdate DESC, ID DESC" +  ";";
							addParameter(this._dbcmd, "@date", dtStr);
							break;
						}
						// Any other position behaves like FIRST.
						default:
						{
							
							_sqlQuery1 = "SELECT type,min(lastUpdate),price,txnValue,ID ";

							_sqlQuery3 = " ;";
							break;
						}

					}



					string _sqlQuery = _sqlQuery1 + _sqlQuery2 + _sqlQuery3   ;
					this._dbcmd.CommandText = _sqlQuery;
					addParameter(this._dbcmd, "@cusip", p_cusip);
					addParameter(this._dbcmd, "@portfolioID", p_portfolioID);
					this._reader = this._dbcmd.ExecuteReader();

					

					while (this._reader.Read())
					{
						
						
						// DBNull prints as an empty string, so an all-NULL aggregate row ends the
						// method with null.
						if(this._reader.GetValue(0).ToString() != ""){
							string type = this._reader.GetValue(0).ToString();
							// If the stored type text is not a TransactionType name, Enum.Parse
							// throws ArgumentException, which this catch does not handle; it
							// reaches the caller after the reader is closed.
							_transactionVO.type =  (TransactionType)Enum.Parse(typeof(TransactionType), type);
							_transactionVO.dateCreated = _reader.GetDateTime(1);
							_transactionVO.price = _reader.GetFloat(2);
							_transactionVO.txnValue = _reader.GetFloat(3);
							_transactionVO.ID = _reader.GetInt32(4);
						}else{
							return null;
						}
						
						
						
						

					}
				}
				catch(SqliteException e){
					Debug.Log("Sql exception " + e);
				}
				finally
				{
					this._reader?.Close();
					this._dbcmd.Dispose();

				}
				return _transactionVO;

		}

		public void clearTransactionTable(int p_portfolioID)
		{
				try{
					this._dbcmd = _dbcon.CreateCommand();
					string sqlQuery = "DELETE FROM 'Transaction' WHERE portfolioID=@portfolioID;";

					
					this._dbcmd.CommandText = sqlQuery;
					addParameter(this._dbcmd, "@portfolioID", p_portfolioID);
					this._dbTrans = _dbcon.BeginTransaction();
					int rowsDeleted = this._dbcmd.ExecuteNonQuery();
					
					// Deleting zero rows is not logged, and the commit still runs.
					if( rowsDeleted < 0)
					{
						Debug.Log("***** Transaction Table Row NOT cleared for portfolio !! ***** " + p_portfolioID);
					}
					this._dbTrans.Commit();
				}
				catch(SqliteException e){
					this._dbTrans.Rollback();
					Debug.Log("Sql exception " + e);
				}
				finally{
					this._dbcmd.Dispose();
				}

		}

		public void clearTransactionTable()
		{

				try{
					this._dbcmd = _dbcon.CreateCommand();
					// "WHERE 1" is true for every row, so rows of all portfolios are removed.
					string sqlQuery = "DELETE FROM 'Transaction' WHERE 1";

				
					this._dbcmd.CommandText = sqlQuery;
					
					this._dbTrans = _dbcon.BeginTransaction();
					int rowsDeleted = this._dbcmd.ExecuteNonQuery();
				
				
					if( rowsDeleted < 0)
					{
						Debug.Log("***** Transaction Table Row NOT icleared!! *****");

					}
					this._dbTrans.Commit();
				}
				catch(SqliteException e){
					this._dbTrans.Rollback();
					Debug.Log("Sql exception " + e);
				}
				finally{
					this._dbcmd.Dispose();
				}
		}
}
