/*
 * Keeps the TaxLot and Gain tables in step with portfolio transactions, over a SQLite connection
 * supplied by the caller. createTaxLot inserts an open lot for a transaction and reads back the
 * highest lot number stored for it. updateTaxLot walks a caller-ordered list of lots and drains
 * the transaction amount across matching open lots. For each lot it touches, it updates the row,
 * records a Gain row, and adds to the realized gain it returns. restoreTaxLot rebuilds a
 * portfolio's in-memory list of open lots as of a date, and the delete methods clear lots or gains
 * by portfolio or for the whole table. Each write is committed in finally unless its catch block
 * rolled back and cleared the transaction field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;
using Mono.Data.Sqlite;

namespace Beltato
{
    // This class handles all db calls to the TaxLot Table
    public class TaxLotDAO
    {
        /// <summary>
        /// Supplied by the caller and never opened or closed here.
        /// </summary>
        private IDbConnection _dbcon;
        private IDbCommand _dbcmd;
        private IDbCommand _dbcmd2;
        private IDbCommand _dbcmd3;
        private IDataReader _reader;
        private IDataReader _reader2;
        private IDataReader _reader3;
        /// <summary>
        /// Set by each write method. The finally blocks commit only while this is non-null, so each
        /// catch block nulls it after rolling back to skip that commit.
        /// </summary>
        private IDbTransaction _dbTrans = null;

        public TaxLotDAO(IDbConnection p_dbConnection)
        {
            _dbcon = p_dbConnection;
        }

        private static void addParameter(IDbCommand p_dbcmd, string p_name, object p_value)
        {
            IDbDataParameter l_parameter = p_dbcmd.CreateParameter();
            l_parameter.ParameterName = p_name;
            l_parameter.Value = p_value;
            p_dbcmd.Parameters.Add(l_parameter);
        }

        //Create a TaxLot that is based on the Transaction
        public TaxLotVO createTaxLot(TransactionVO p_transactionVO)
        {
            // The value object is filled from the transaction before any database work. It is
            // returned even when the insert fails, with lotNumber left at its default.
            TaxLotVO l_taxLotVO = new TaxLotVO();
            l_taxLotVO.cusip = p_transactionVO.cusip;
            l_taxLotVO.openDate = p_transactionVO.dateCreated;
            l_taxLotVO.shares = p_transactionVO.getNumberOfShares();
            l_taxLotVO.transactionID = p_transactionVO.ID;
            l_taxLotVO.status = TaxLotStatus.OPEN;
            l_taxLotVO.bookPrice = p_transactionVO.price;
            l_taxLotVO.portfolioID = p_transactionVO.portfolioID;
            // Only transaction type OS opens a SHORT lot; every other type opens a LONG one.
            l_taxLotVO.directionType = p_transactionVO.type == TransactionType.OS ? DirectionType.SHORT : DirectionType.LONG;

            try
            {
                string openDate = p_transactionVO.dateCreated.ToString("yyyy-MM-dd");

                string l_status = TaxLotStatus.OPEN.ToString();
                string l_direction = p_transactionVO.type == TransactionType.OS ? DirectionType.SHORT.ToString() : DirectionType.LONG.ToString();
                // The stored tax type is LONGTERM for OS and SHORTTERM for every other type.
                string l_taxType = p_transactionVO.type == TransactionType.OS ? TaxType.LONGTERM.ToString() : TaxType.SHORTTERM.ToString();

                //Calculate and round it to 0 decimal places
                float l_bookValue = 0.0f;
                // Example: 100 shares at a book price of 12.34 give 1234 after rounding to whole
                // units, and a SHORT lot stores -1234. Math.Round with no mode rounds exact halves
                // to the even neighbour.
                l_bookValue = (float)(System.Math.Round(l_taxLotVO.shares * l_taxLotVO.bookPrice, 0));
                l_bookValue = l_taxLotVO.directionType.Equals(DirectionType.SHORT) ? l_bookValue * -1 : l_bookValue;
                String sqlQuery = "INSERT INTO TaxLot (transactionID, cusip, status, direction, taxType, bookPrice, bookValue, portfolioID, shares, " +
                   " openDate)  " +
                    "VALUES (@transactionID, @cusip, @status, @direction, @taxType, @bookPrice, @bookValue, @portfolioID, @shares, @openDate);";

                _dbcmd = _dbcon.CreateCommand();
                _dbcmd.CommandText = sqlQuery;
                addParameter(_dbcmd, "@transactionID", p_transactionVO.ID);
                addParameter(_dbcmd, "@cusip", p_transactionVO.cusip);
                addParameter(_dbcmd, "@status", l_status);
                addParameter(_dbcmd, "@direction", l_direction);
                addParameter(_dbcmd, "@taxType", l_taxType);
                addParameter(_dbcmd, "@bookPrice", p_transactionVO.price);
                addParameter(_dbcmd, "@bookValue", l_bookValue);
                addParameter(_dbcmd, "@portfolioID", p_transactionVO.portfolioID);
                addParameter(_dbcmd, "@shares", l_taxLotVO.shares);
                addParameter(_dbcmd, "@openDate", openDate);
                // The transaction begins after the command is built. The finally block commits it
                // when no SqliteException was caught.
                _dbTrans = _dbcon.BeginTransaction();
                if (_dbcmd.ExecuteNonQuery() != 1)
                {
                    Debug.Log("***** TaxLotn Table Row NOT inserted!! *****");
                }
            }
            catch (SqliteException sqlex)
            {
                // Rolling back and nulling the field stops finally from committing. The return
                // still passes through finally, which disposes the command.
                _dbTrans.Rollback();
                _dbTrans = null;
                Debug.Log("Sql exception " + sqlex);
                return l_taxLotVO;
            }
            finally
            {
                if (_dbTrans != null)
                    _dbTrans.Commit();
                _dbcmd.Dispose();
            }

            //get the lotNumber of the TaxLot being created
            try
            {
                _dbcmd = _dbcon.CreateCommand();
                // The highest lotNumber stored for this transaction and cusip is taken as the
                // number of the lot just inserted.
                string sqlQuery = "SELECT MAX(lotNumber) " +
                    " FROM TaxLot where transactionID = @transactionID AND " +
                    " cusip= @cusip;";

                _dbcmd.CommandText = sqlQuery;
                addParameter(_dbcmd, "@transactionID", p_transactionVO.ID);
                addParameter(_dbcmd, "@cusip", p_transactionVO.cusip);
                _reader = _dbcmd.ExecuteReader();

                // An aggregate query yields one row, so this loop body runs once.
                while (_reader.Read())
                {
                    l_taxLotVO.lotNumber = _reader.GetInt32(0);
                }
            }
            catch (SqliteException sqlex)
            {
                Debug.Log("Sql exception " + sqlex);
            }
            finally
            {
                // Close is skipped when the reader field holds nothing.
                _reader?.Close();
                _dbcmd.Dispose();
            }

            return l_taxLotVO;
        }

        //When a new transaction is done, we need to "close" all the relevant TaxLot
        public float updateTaxLot(TransactionVO p_transactionVO, List<TaxLotVO> p_listTaxLot)
        {
            int i = 0;
            string sqlQuery, l_status;
            float l_updatedShares = 0.0f; //remaining shares after "SELL", reaches 0 if "SELL" is full.
            // Lots are matched as SHORT for a CS transaction and as LONG for every other type.
            string l_dirType = p_transactionVO.type == TransactionType.CS ? DirectionType.SHORT.ToString() : DirectionType.LONG.ToString();


            // The negated txnValue is the amount still to be matched against lots. Despite the
            // name, it is compared with shares * bookPrice, not with a share count.
            float l_txnShares = p_transactionVO.txnValue * (-1.0f); //Cash or CS has negative shares
            float l_totalRealizedGain = 0.0f;
            float l_sharesClosed = 0.0f; //used to calculate the "Realize GAIN" in percentage
            float l_updatedBookValue = 0.0f;
            string l_sellDate = p_transactionVO.dateCreated.ToString("yyyy-MM-dd");
            string l_closeDate = "";

            try
            {
                _dbcmd = _dbcon.CreateCommand();
                _dbTrans = _dbcon.BeginTransaction();

                // Stops at the end of the list, or once less than one unit of the amount remains
                // because Truncate drops the fraction. Lots are consumed in the order the caller
                // supplies them.
                while ((i < p_listTaxLot.Count) && (Math.Abs(Math.Truncate(l_txnShares)) > 0)
                    )
                {
                    // Lots with another cusip, the other direction, or a CLOSED status are skipped
                    // and leave the amount unchanged.
                    TaxLotVO l_taxLotVO = p_listTaxLot[i];

                    //Update in the DB
                    if (l_taxLotVO.cusip == p_transactionVO.cusip && l_taxLotVO.directionType.ToString() == l_dirType && l_taxLotVO.status.Equals(TaxLotStatus.OPEN)
                        )
                    {
                        //Case when proceeds is higher than Value of all open shares, 
                        //ex) 1000 EXBUX shares at $110, 1500 shares at $110 with $165,000 proceeds, status -> CLOSED, updated shares = 0
                        if (Math.Abs(l_txnShares) > Math.Abs(p_listTaxLot[i].shares * p_listTaxLot[i].bookPrice))
                        {
                            l_updatedShares = 0;
                            l_closeDate = l_sellDate;
                            l_status = TaxLotStatus.CLOSED.ToString();
                            //update TaxLot object
                            p_listTaxLot[i].status = TaxLotStatus.CLOSED;
                            // Example: a txnValue of 165000 makes the amount -165000. A 1000-share
                            // lot at 110 is worth 110000, so the lot closes, the amount becomes
                            // -55000 and sharesClosed is -1000.
                            l_txnShares = l_txnShares + p_listTaxLot[i].shares * p_listTaxLot[i].bookPrice;
                            l_sharesClosed = p_listTaxLot[i].shares * (-1);
                        }
                        else
                        {
                            l_status = TaxLotStatus.OPEN.ToString();
                            // Continuing the example: -55000 / 110 gives -500 shares closed from a
                            // 1500-share lot at 110. That leaves 1000 shares open and the amount
                            // at zero, which ends the loop.
                            l_sharesClosed = (float)(l_txnShares / p_listTaxLot[i].bookPrice);
                            l_updatedShares = p_listTaxLot[i].shares + l_sharesClosed;
                            l_txnShares = 0;
                            // A partly matched lot is marked CLOSED here only when its remaining
                            // shares are exactly zero as a float.
                            if (l_updatedShares == 0)
                            {
                                l_status = TaxLotStatus.CLOSED.ToString();
                                l_closeDate = l_sellDate;
                            }
                        }
                        //Calculate and round it to 0 decimal places
                        l_updatedBookValue = (float)(System.Math.Round(l_updatedShares * p_listTaxLot[i].bookPrice, 0));
                        // Book value is recomputed from the remaining shares and rounded as in
                        // createTaxLot, so a fully closed lot gets 0.
                        l_updatedBookValue = l_taxLotVO.directionType.Equals(DirectionType.SHORT) ? l_updatedBookValue * -1 : l_updatedBookValue;

                        sqlQuery = "UPDATE TaxLot SET " +
                            "  shares = @shares , " +
                            "  bookValue = @bookValue , " +
                            "  status = @status, " +
                            "  closeDate = @closeDate " +
                            "where lotNumber = @lotNumber;";

                        _dbcmd.CommandText = sqlQuery;
                        _dbcmd.Parameters.Clear();
                        addParameter(_dbcmd, "@shares", l_updatedShares);
                        addParameter(_dbcmd, "@bookValue", l_updatedBookValue);
                        addParameter(_dbcmd, "@status", l_status);
                        addParameter(_dbcmd, "@closeDate", l_closeDate);
                        addParameter(_dbcmd, "@lotNumber", p_listTaxLot[i].lotNumber);

                        // The in-memory share count and the gain change only when exactly one row
                        // was updated. A CLOSED status set above stays on the object either way.
                        if (_dbcmd.ExecuteNonQuery() == 1)
                        {
                            p_listTaxLot[i].shares = l_updatedShares;
                            // The gain is the shares closed times the move from book price to
                            // transaction price, with the sign flipped for SHORT lots. For
                            // example, closing 500 long shares booked at 110 at a price of 120
                            // adds 5000.
                            float l_realizedGain = System.Math.Abs(l_sharesClosed) * (p_transactionVO.price - p_listTaxLot[i].bookPrice);
                            l_realizedGain = p_listTaxLot[i].directionType.Equals(DirectionType.SHORT) ? l_realizedGain * -1 : l_realizedGain;
                            l_totalRealizedGain = l_totalRealizedGain + l_realizedGain;

                            //Enter Gain records as well
                            string l_asOfDate = p_transactionVO.dateCreated.ToString("yyyy-MM-dd");
                            // Every Gain row is written as SHORTTERM, whatever the lot's own tax
                            // type.
                            string l_gainType = Beltato.TaxType.SHORTTERM.ToString();
                            // seqNumber is one more than the largest value in the whole Gain
                            // table, starting at 1 when the table is empty. It is computed inside
                            // the same statement.
                            string sqlQuery2 = "INSERT INTO Gain (lotNumber, asOfDate, seqNumber, gainType, priceGain, sharesClosed)  " +
                                    "VALUES (@lotNumber, @asOfDate, " +
                                        "(SELECT IFNULL(MAX(seqNumber), 0) + 1 FROM Gain) , @gainType, " +
                                        "@priceGain, " +
                                        "@sharesClosed );";
                            _dbcmd.CommandText = sqlQuery2;
                            _dbcmd.Parameters.Clear();
                            addParameter(_dbcmd, "@lotNumber", p_listTaxLot[i].lotNumber);
                            addParameter(_dbcmd, "@asOfDate", l_asOfDate);
                            addParameter(_dbcmd, "@gainType", l_gainType);
                            addParameter(_dbcmd, "@priceGain", l_realizedGain);
                            addParameter(_dbcmd, "@sharesClosed", System.Math.Abs(l_sharesClosed));
                            // The row count of this insert is not checked.
                            _dbcmd.ExecuteNonQuery();

                        }
                        else
                        {
                            Debug.Log("***** TaxLot Table NOT Updated!!");
                        }
                    }
                    i++;
                }
            }
            catch (SqliteException sqlex)
            {
                // Rolls back every lot update and gain row written in this call. Objects in
                // p_listTaxLot that were already changed keep their new values, and the returned
                // total still includes gains counted before the failure.
                _dbTrans.Rollback();
                _dbTrans = null;
                Debug.Log("Sql exception " + sqlex);
            }
            finally
            {
                // Commit runs only when the catch block did not roll back.
                if (_dbTrans != null)
                    _dbTrans.Commit();
                _dbcmd.Dispose();
            }

            // The sum of the per-lot gains, or 0 when no lot matched.
            return l_totalRealizedGain;
        }

        //This is used to clear the table for particular level
        public void deleteTaxlotForLevel(PortfolioVO p_pVO)
        {
            if (p_pVO == null)
                Debug.Log("Null");
            // Actual and competition portfolios are left untouched; only other portfolios have
            // their lots deleted.
            if (p_pVO.portfolioType == PortfolioType.ACTUAL || p_pVO.portfolioType == PortfolioType.COMPETITION)
            {
                return;
            }

            try
            {
                _dbcmd = _dbcon.CreateCommand();
                // Deletes every lot of the portfolio regardless of status. Gain rows for those
                // lots are handled separately by clearGainTable(int).
                String sqlQuery = "DELETE FROM TaxLot WHERE portfolioID  = @portfolioID;";

                _dbcmd.CommandText = sqlQuery;
                addParameter(_dbcmd, "@portfolioID", p_pVO.portfolioID);
                _dbTrans = _dbcon.BeginTransaction();
                if (_dbcmd.ExecuteNonQuery() < 0)
                {
                    Debug.Log("***** TaxLot Table Row NOT deleted !! *****");
                }
            }
            catch (SqliteException sqlex)
            {
                _dbTrans.Rollback();
                _dbTrans = null;
                Debug.Log("Sql exception " + sqlex);
            }
            finally
            {
                if (_dbTrans != null)
                    _dbTrans.Commit();
                _dbcmd.Dispose();
            }
        }
        //This is used to clear the table
        public void clearTaxlotTable()
        {
            try
            {
                _dbcmd = _dbcon.CreateCommand();

                // WHERE 1 matches every row, so lots of all portfolios are removed.
                String sqlQuery = "DELETE FROM TaxLot WHERE 1";

                _dbcmd.CommandText = sqlQuery;
                _dbTrans = _dbcon.BeginTransaction();
                if (_dbcmd.ExecuteNonQuery() < 0)
                {
                    Debug.Log("***** TaxLot Table Row NOT icleared!! *****");
                }
            }
            catch (SqliteException sqlex)
            {
                _dbTrans.Rollback();
                _dbTrans = null;
                Debug.Log("Sql exception " + sqlex);
            }
            finally
            {
                if (_dbTrans != null)
                    _dbTrans.Commit();
                _dbcmd.Dispose();
            }
        }

        //Single lot now includes both Long and ShortTerm type
        public void restoreTaxLot(PortfolioVO p_portfolioVO, System.DateTime p_asOfDate)
        {
            _dbcmd = _dbcon.CreateCommand();

            string asOfDate = p_asOfDate.ToString("yyyy-MM-dd");
            string status = TaxLotStatus.OPEN.ToString();

            // Collects the indices of this portfolio's in-memory lots opened on or before the
            // date, whatever their status. Lots opened later stay in the list.
            List<int> indexList = Enumerable.Range(0, p_portfolioVO.listTaxLot.Count).Where(i => p_portfolioVO.listTaxLot[i].portfolioID == p_portfolioVO.portfolioID && p_portfolioVO.listTaxLot[i].openDate <= p_asOfDate).ToList();
            indexList.Sort();
            // Range already yields ascending indices. Reversing lets RemoveAt work from the end so
            // the earlier indices stay valid; for indices 1 and 3, removing 3 first leaves index 1
            // pointing at the same lot.
            indexList.Reverse();
            foreach (var k in indexList)
            {
                Debug.Log("k: " + k);
                p_portfolioVO.listTaxLot.RemoveAt(k);
            }

            try
            {
                // add to the TaxLot
                string sqlQuery = "SELECT cusip,lotNumber, transactionID, status, direction, " +
                    " taxType, " +
                    " shares, openDate, bookPrice, bookValue " +
                    " FROM TaxLot " +
                    " WHERE portfolioID =  @portfolioID AND openDate <= @asOfDate" +
                    " AND status= @status order by cusip,openDate ASC;";

                _dbcmd.CommandText = sqlQuery;
                _dbcmd.Parameters.Clear();
                addParameter(_dbcmd, "@portfolioID", p_portfolioVO.portfolioID);
                addParameter(_dbcmd, "@asOfDate", asOfDate);
                addParameter(_dbcmd, "@status", status);
                _reader = _dbcmd.ExecuteReader();

                while (_reader.Read())
                {
                    TaxLotVO l_tlVO = new TaxLotVO();
                    l_tlVO.cusip = _reader.GetString(0);
                    l_tlVO.lotNumber = _reader.GetInt32(1);
                    l_tlVO.transactionID = _reader.GetInt32(2);
                    // Set directly because the query returns only OPEN rows.
                    l_tlVO.status = TaxLotStatus.OPEN;
                    string dir = _reader.GetValue(4).ToString();
                    // Enum.Parse throws ArgumentException for text that names no member. That is
                    // not a SqliteException, so the catch below does not handle it.
                    l_tlVO.directionType = (DirectionType)Enum.Parse(typeof(DirectionType), dir);
                    string type = _reader.GetValue(5).ToString();
                    l_tlVO.taxType = (TaxType)Enum.Parse(typeof(TaxType), type);
                    l_tlVO.shares = _reader.GetFloat(6);
                    l_tlVO.openDate = _reader.GetDateTime(7);
                    l_tlVO.bookPrice = _reader.GetFloat(8);
                    l_tlVO.bookValue = _reader.GetFloat(9);
                    l_tlVO.portfolioID = p_portfolioVO.portfolioID;

                    p_portfolioVO.listTaxLot.Add(l_tlVO);
                }

            }
            catch (SqliteException sqlex)
            {
                // The error is only logged. Lots removed from the list above are not put back.
                Debug.Log("Sql exception " + sqlex);
            }
            finally
            {
                _reader?.Close();
                _dbcmd.Dispose();
            }
        }

        //This is used to clear the Gain table for particular portfolioID
        public void clearGainTable(int p_portfolioID)
        {
            try
            {
                _dbcmd = _dbcon.CreateCommand();

                // Removes Gain rows whose lotNumber belongs to a TaxLot of the portfolio. It has
                // to run before that portfolio's lots are deleted, because afterwards the subquery
                // finds none.
                String sqlQuery = "DELETE FROM Gain " +
                                " WHERE lotNumber IN (SELECT DISTINCT lotNumber from Taxlot A where A.lotNumber = lotNumber AND portfolioID = @portfolioID);";

                _dbcmd.CommandText = sqlQuery;
                addParameter(_dbcmd, "@portfolioID", p_portfolioID);
                _dbTrans = _dbcon.BeginTransaction();
                if (_dbcmd.ExecuteNonQuery() < 0)
                {
                    Debug.Log("***** Gain Table Row NOT icleared!! *****");
                }
            }
            catch (SqliteException sqlex)
            {
                _dbTrans.Rollback();
                _dbTrans = null;
                Debug.Log("Sql exception " + sqlex);
            }
            finally
            {
                if (_dbTrans != null)
                    _dbTrans.Commit();
                _dbcmd.Dispose();
            }
        }

        //This is used to clear the Gain table
        public void clearGainTable()
        {
            try
            {
                _dbcmd = _dbcon.CreateCommand();

                // Empties the Gain table for every portfolio.
                String sqlQuery = "DELETE FROM Gain WHERE 1";

                _dbcmd.CommandText = sqlQuery;
                _dbTrans = _dbcon.BeginTransaction();
                if (_dbcmd.ExecuteNonQuery() < 0)
                {
                    Debug.Log("***** Gain Table Row NOT icleared!! *****");
                }
            }
            catch (SqliteException sqlex)
            {
                _dbTrans.Rollback();
                _dbTrans = null;
                Debug.Log("Sql exception " + sqlex);
            }
            finally
            {
                if (_dbTrans != null)
                    _dbTrans.Commit();
                _dbcmd.Dispose();
            }
        }
    }
}
