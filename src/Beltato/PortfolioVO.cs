/*
 * Models one simulated portfolio: cash, tax lots, held securities, and two growing histories of
 * results, one row per security per date and one row per date for the whole portfolio. For a date,
 * generatePositionRiskReturn must run for each security before calculatePortfolioRiskReturn,
 * because the portfolio pass sums the position rows stored for that same date. Each pass appends
 * its row, then sets its risk from StatsCalculator.ComputeSTDEVP over periodic total returns up to
 * that date. The getters read these lists back for market cap, averages, sigma and ratios.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Beltato
{
	[Serializable]
	public class PortfolioVO
	{
		#region PortfolioRiskReturn
		/// <summary>
		/// Portfolio row for one date, appended by calculatePortfolioRiskReturn; there marketCap is
		/// totalBookValue plus totalUnrealizedGain, and capitalAppreciation comes to initialCash
		/// plus realized gain.
		/// </summary>
		public class PortfolioRiskReturn
		{
	        public float cash; // the investor's performance cash at the start of the day
			public float capitalAppreciation; // net profit made at the start of day on a particular day
			public float income;    // net profit achieved at the end of a particular day
			public DateTime asOfDate; // the date to which the data pertains
			public float cumulativeTotalReturn; // relative return over the initial cash at inception of game
			public float periodicTotalReturn; // current day's net profit (capital gain + income)/ g/l dollars opportunity
			public float marketCap; // number of shares outstanding x current stock price
			/// <summary>
			/// Filled after the row is appended, so it covers this row's periodic return along with
			/// all earlier rows up to the date.
			/// </summary>
			public double risk;
			public float cumulativeRealizedGain;
			public float cumulativeTotalGain;
			public float totalBookValue;
			public float totalUnrealizedGain;
			public int totalLong;
			public int totalShort;
		}
		#endregion

		#region PositionRiskReturn
		/// <summary>
		/// Position row for one security and date, written by generatePositionRiskReturn; bookValue
		/// is long cost minus short cost, so it is negative for a net short position.
		/// </summary>
		public class PositionRiskReturn
		{
			public string cusip;
			public DateTime asOfDate;
			public float cumulativeUnrealizedReturn;
			public float cumulativeTotalReturn;
			public float periodicUnrealizedReturn;
			public float periodicTotalReturn;
			public double riskByUnrealizedReturn;
			public double riskByTotalReturn;
			public float bookValue;
			public float cumulativeRealizedGain;
			public float cumulativeTotalGain;
			public float unrealizedGain;
		}
        #endregion

        #region ListReturns

        protected List<PortfolioRiskReturn> _listPortfolioRiskReturn;

		public List<PortfolioRiskReturn> listReturn
		{
			get { return _listPortfolioRiskReturn; }
			set { _listPortfolioRiskReturn = value; }
		}
		#endregion

		#region ListReturns

		private List<PositionRiskReturn> _listPositionReturn;

		public List<PositionRiskReturn> listPositionReturn
		{
			get { return _listPositionReturn; }
			set { _listPositionReturn = value; }
		}
		#endregion

		#region listTaxLot
		private List<TaxLotVO> _listTaxLot;
		public List<TaxLotVO>   listTaxLot
		{
			get 
			{ 
				return _listTaxLot; 
			}
			set 
			{ 
				_listTaxLot = value; 
			}
		}
        #endregion

        #region securityList
		private Dictionary<string, Backend.VO.SecurityVO> _securityList;
        public Dictionary<string, Backend.VO.SecurityVO> securityList
		{
			get
			{
				return _securityList;
			}
			set
			{
				_securityList = value;
			}
		}

		#endregion

		public List<int> listTotalShortPositions;
		public List<int> listTotalLongPositions;

		public int portfolioID;
		public int parentPortfolioID;
		public string userID;
		public string description;
		public ModeType playMode;
		public DateTime analysisStartDate;
		public DateTime analysisEndDate;
		public DateTime tradingStartDate;
		public DateTime tradingEndDate;
		public StrategyType investmentStrategy;
		public PortfolioType portfolioType;

		public CurrencyType baseCurrency;
		public CurrencyType localCurrency;

		public DateTime inceptionDate;
		public DateTime closeDate;
        /// <summary>
        /// Changed only by setCurrentCash, updateCashPosition and addGainToCash;
        /// ClearPortfolioDataLists does not reset it.
        /// </summary>
        private float _currentCash;

        public float getCurrentCash()
        {
            return _currentCash;
        }

        public void setCurrentCash(float p_cash)
        {
            _currentCash = p_cash;
        }

		public float initialCash;

		public bool activeFlag = true;
		
		public DateTime asOfDate;

		public PortfolioVO()
		{
			_listTaxLot = new List<TaxLotVO>();
			_listPortfolioRiskReturn = new List<PortfolioRiskReturn>();
			_securityList = new Dictionary<string, Backend.VO.SecurityVO>();
			_listPositionReturn = new List<PositionRiskReturn>();

			listTotalShortPositions = new List<int>();
			listTotalLongPositions = new List<int>();
		}

		#region AddATaxLot
		public void addATaxLot(TaxLotVO p_taxLotVO)
		{
			_listTaxLot.Add(p_taxLotVO);
		}
		#endregion
		
		#region updateCashPosition
		public void updateCashPosition(TransactionVO p_transactionVO)
		{
            // OL and CS subtract txnValue from cash, OS and CL add it, and any other type leaves
            // cash unchanged; there is no floor, so cash can go negative. Example: cash 1000 after
            // an OL of 200 is 800, and a CL of 250 then makes it 1050.
            if (p_transactionVO.type.Equals(TransactionType.OL) || p_transactionVO.type.Equals(TransactionType.CS))
			{ //for we are opening and closing long, hence would have been debitted from cash
                _currentCash -= p_transactionVO.txnValue;
            }
			if (p_transactionVO.type.Equals(TransactionType.OS) || p_transactionVO.type.Equals(TransactionType.CL))
			{ //for we are opening and closing short, hence would have been credited from cash
                _currentCash += p_transactionVO.txnValue; 
			}
		}
        #endregion

        #region addGainToCash

        public void addGainToCash(float p_gain)
        {
            _currentCash += p_gain;
        }

        #endregion

        #region addSecurityToPortfolio
		public void addSecurityToPortfolio(Backend.VO.SecurityVO p_securityVO)
		{
				// A later security whose cusip is already stored is ignored, not merged or
				// replaced.
				if(! _securityList.ContainsKey(p_securityVO.cusip))
				{
					_securityList.Add(p_securityVO.cusip,p_securityVO);
				}
		}		
		#endregion

		#region removeSecurityFromPortfolio
		public void removeSecurityFromPortfolio(string p_cusip)
		{
            try
            {
                _securityList.Remove(p_cusip);
                // Position rows are touched only when at least one portfolio row exists: the last
                // position row for the cusip has its unrealized gain and book value taken off the
                // latest portfolio row, then every position row for the cusip is deleted. With no
                // portfolio rows, they stay.
                if (_listPortfolioRiskReturn.Count > 0)
				{
					PositionRiskReturn positionRiskReturn = _listPositionReturn.FindLast(
						x => x.cusip == p_cusip);

					if (positionRiskReturn != null)
					{
						_listPortfolioRiskReturn[_listPortfolioRiskReturn.Count - 1].totalUnrealizedGain -= positionRiskReturn.unrealizedGain;
						_listPortfolioRiskReturn[_listPortfolioRiskReturn.Count - 1].totalBookValue 	-= positionRiskReturn.bookValue;
					}
				
					_listPositionReturn.RemoveAll(x => x.cusip == p_cusip);//removes position completely
				}
            } catch (ArgumentException)
            {
                throw new CUSIPDoesNotExistInPortfolio("CUSIP does not exist in the portfolio");
            }
        
		}
		#endregion

		#region generateRiskReturn
		/// <summary>
		/// Builds the position row for one security and date from its open tax lots and that date's
		/// price, appends it and sets its risk. Returns are measured against the latest earlier row
		/// for the cusip; regenerating an earlier date does not recompute later rows.
		/// </summary>
		public void generatePositionRiskReturn(Backend.VO.SecurityVO p_securityVO, DateTime p_asOfDate, float p_realizedGain)
		{

			PositionRiskReturn positionRiskReturn = new PositionRiskReturn();
			Backend.VO.SecurityVO.PriceData priceData = new Backend.VO.SecurityVO.PriceData();
			float totalUnrealizedGain = 0;
			float totalBookValue = 0;
			float previousBookValue = 0;
			float longPurchaseBookValue = 0;
			float shortPurchaseBookValue = 0;
			float previousCumulativeTotalGain = 0;
			List<int> taxLotReferenceList = new List<int>();
			float periodicUnrealizedGain = 0;
			float periodicTotalGain = 0;
			float previousMarketValue = 0;

			// Ends as the direction of the last open lot in list order and is used only to sign
			// cumulativeTotalReturn.
			DirectionType positionDirection = DirectionType.LONG; //this is valid only for 1 or more taxlots of the same cusip and same direction
			//remove any entries of the same day with the same cusip from _listPositionReturn
			List<int> removeList = new List<int>();
			// Removing rows with the same cusip and date first makes a rerun replace that row
			// instead of adding another, which would also make GetPositionRiskReturnAsDictionary
			// throw on the duplicate key.
			for (int index = 0; index < _listPositionReturn.Count; index++)
			{
				if (_listPositionReturn[index].cusip == p_securityVO.cusip &&
				    _listPositionReturn[index].asOfDate == p_asOfDate)
				{
					removeList.Add(index);
				}
			}
			if(removeList.Count > 0)
			{
				removeList.Sort();
				removeList.Reverse();
				foreach(int entryToRemove in removeList)
				{
					_listPositionReturn.RemoveAt(entryToRemove);
				}
			}

			// A SecurityGroupVO is priced from the group, with close price set to adjusted price;
			// any other security uses the history entry whose date matches exactly, the last if
			// several do. With no match priceData stays as newly constructed.
			if(p_securityVO is SecurityGroupVO)
			{
				SecurityGroupVO securityGroupVO = (SecurityGroupVO)p_securityVO;
				priceData.adjustedPrice = securityGroupVO.getPrice(p_asOfDate);
				priceData.date = p_asOfDate;
				priceData.marketCap = securityGroupVO.getMarketCap(p_asOfDate);
				priceData.sharesOutstanding = securityGroupVO.getNumberOfShares(p_asOfDate);
				priceData.closePrice = priceData.adjustedPrice;									
			} else {
				for (int sp = 0; sp <p_securityVO.priceDataHistory.Count; sp++)
				{
					if (p_securityVO.priceDataHistory[sp].date == p_asOfDate)
					{
						priceData = p_securityVO.priceDataHistory[sp];
					}
				}
			}

			//identify the tax lots to be considered
			for (int taxLotIndex = 0; taxLotIndex < _listTaxLot.Count; taxLotIndex++)
			{
				// Lots for the cusip opened on or before the date are gathered; of those only OPEN
				// lots contribute, so closed lots add nothing to book value or unrealized gain.
				if (_listTaxLot[taxLotIndex].cusip == p_securityVO.cusip && 
				    _listTaxLot[taxLotIndex].openDate <= p_asOfDate)
				{
					taxLotReferenceList.Add(taxLotIndex);
				}
			}

			foreach(int taxLotIndexValue in taxLotReferenceList)
			{
				if (_listTaxLot[taxLotIndexValue]	.status.Equals(TaxLotStatus.OPEN))
				{
                    // Example at price 55: a long lot of 10 shares booked at 50 adds 500 to long
                    // book value and 50 to unrealized gain; a short lot with the same numbers adds
                    // 500 to short book value and -50 to unrealized gain.
                    if (_listTaxLot[taxLotIndexValue].directionType.Equals(DirectionType.LONG))
					{
						positionDirection = DirectionType.LONG;
						longPurchaseBookValue = longPurchaseBookValue +
							(_listTaxLot[taxLotIndexValue].shares) * (_listTaxLot[taxLotIndexValue].bookPrice);
						// has to add to the unrealized gain
						totalUnrealizedGain = totalUnrealizedGain +
							(_listTaxLot[taxLotIndexValue].shares) * (priceData.adjustedPrice -
							 								_listTaxLot[taxLotIndexValue].bookPrice);
					} else {
						positionDirection = DirectionType.SHORT;
						shortPurchaseBookValue = shortPurchaseBookValue +
							(_listTaxLot[taxLotIndexValue].shares) * (_listTaxLot[taxLotIndexValue].bookPrice);
						totalUnrealizedGain = totalUnrealizedGain +
							(_listTaxLot[taxLotIndexValue].shares) * (_listTaxLot[taxLotIndexValue].bookPrice - priceData.adjustedPrice);
					}
				}
			}
			
			totalBookValue = longPurchaseBookValue;
			totalBookValue = totalBookValue - shortPurchaseBookValue;
			
			positionRiskReturn.cusip = p_securityVO.cusip;
			positionRiskReturn.asOfDate = p_asOfDate;
            // Rounded to a whole number, which lets calculatePortfolioRiskReturn cast it to int
            // without losing anything.
            positionRiskReturn.bookValue = (float)System.Math.Round(totalBookValue,0);
			positionRiskReturn.cumulativeRealizedGain = p_realizedGain;
			positionRiskReturn.unrealizedGain = totalUnrealizedGain;
			positionRiskReturn.cumulativeTotalGain = positionRiskReturn.unrealizedGain + positionRiskReturn.cumulativeRealizedGain;
			positionRiskReturn.cumulativeUnrealizedReturn = 0;
			positionRiskReturn.cumulativeTotalReturn = 0;
			positionRiskReturn.periodicUnrealizedReturn = 0;
			positionRiskReturn.periodicTotalReturn = 0;

            //gets us the position of the latest return value that existed before the given date
            int latestPositionRiskReturnIndex = _listPositionReturn.FindLastIndex(
                x => x.cusip == p_securityVO.cusip && x.asOfDate < p_asOfDate);

			// Same-date rows were removed above, so this is the latest earlier row for the cusip;
			// previousMarketValue takes that row's unrealizedGain.
			if (latestPositionRiskReturnIndex >= 0)
			{
				previousBookValue			= _listPositionReturn[latestPositionRiskReturnIndex].bookValue;
				previousCumulativeTotalGain		= listPositionReturn[latestPositionRiskReturnIndex].cumulativeTotalGain;
				previousMarketValue		= listPositionReturn[latestPositionRiskReturnIndex].unrealizedGain;
			}

			// With no earlier row, or one with zero book value, all four return fields stay 0, so
			// the first row for a security has zero returns.
			if (previousBookValue != 0f)
			{
				// The sign follows the gain rather than the book value, so a negative short book
				// value does not flip it. Example: gain -50 over a previous book value of 1000
				// gives -0.05.
				positionRiskReturn.cumulativeUnrealizedReturn = System.Math.Abs( positionRiskReturn.unrealizedGain) / 
					System.Math.Abs( previousBookValue);
				if (positionRiskReturn.unrealizedGain < 0)
				{
					positionRiskReturn.cumulativeUnrealizedReturn = positionRiskReturn.cumulativeUnrealizedReturn * -1;
				}

				// The change in unrealized gain since the earlier row, rounded to two decimals, is
				// divided by previous book value plus previous unrealized gain and given the sign
				// of the change. Example: book 1000, unrealized 40 before and 50 now: 10 / 1040 ≈
				// 0.0096.
				periodicUnrealizedGain = (float)System.Math.Round((double)(positionRiskReturn.unrealizedGain
                    - previousMarketValue), 2);
				if(System.Math.Round((double)(previousBookValue
                    + previousMarketValue), 2) == 0)
				{
					positionRiskReturn.periodicUnrealizedReturn = 0;
				} else {
					positionRiskReturn.periodicUnrealizedReturn = System.Math.Abs(
						periodicUnrealizedGain / (previousBookValue + previousMarketValue));
					
					if(periodicUnrealizedGain < 0)
					{
						positionRiskReturn.periodicUnrealizedReturn 
							= positionRiskReturn.periodicUnrealizedReturn * -1;
					}
				}
				
				
				// Same pattern on cumulative total gain, so realized gain booked between the two
				// rows counts toward the periodic total return; the divisor is again previous book
				// value plus previous unrealized gain.
				periodicTotalGain = (float)System.Math.Round((double)(positionRiskReturn.cumulativeTotalGain
                    - previousCumulativeTotalGain), 2);
				if(System.Math.Round((double)(previousBookValue
					+ previousCumulativeTotalGain), 2) == 0)
				{
					positionRiskReturn.periodicTotalReturn = 0;

				} else {
					float totalInitialCash = previousBookValue + previousMarketValue;
					positionRiskReturn.periodicTotalReturn = System.Math.Abs(
						periodicTotalGain / (totalInitialCash));
					
					if(periodicTotalGain < 0)
					{
						positionRiskReturn.periodicTotalReturn = positionRiskReturn.periodicTotalReturn * -1;
					}
				}

				//Need to use book value(initial investment) here rather than market value, since risk is based on initial cash
				float cumulativeTotalReturn = positionRiskReturn.bookValue != 0f ? totalUnrealizedGain/totalBookValue : 0;
				// The ratio above is unrealized gain over current net book value, negated here
				// when the last open lot is short. Example: 10 shares shorted at 50, price 45: 50
				// over -500 is -0.1, negated to 0.1.
				if (positionDirection == DirectionType.SHORT)
				{
					cumulativeTotalReturn = cumulativeTotalReturn * (-1);
				}
				positionRiskReturn.cumulativeTotalReturn = cumulativeTotalReturn;
			}

			// Stored before its risk is computed so that its own periodic total return is part of
			// the ComputeSTDEVP input.
			_listPositionReturn.Add(positionRiskReturn);
			
			positionRiskReturn.riskByTotalReturn = calculatePositionRiskForDate(p_securityVO.cusip, p_asOfDate);
		}
		#endregion

		#region calculatePortfolioRiskReturn
        /// <summary>
        /// Builds the portfolio row for a date from the position rows already stored for that date,
        /// appends it and sets its risk. Long and short totals are gathered for every date; gains
        /// and returns only when the date is after p_earliestTransactionDate.
        /// </summary>
        public void calculatePortfolioRiskReturn(DateTime p_asOfDate, DateTime p_earliestTransactionDate, float p_cumulativeRealizedGain)
		{
			float previousCumulativeTotalGain = 0;
			float previousPeriodicTotalGain = 0;
			
			PortfolioRiskReturn portfolioReturn = new PortfolioRiskReturn();
		
			portfolioReturn.asOfDate = p_asOfDate;
			portfolioReturn.cumulativeRealizedGain = p_cumulativeRealizedGain;
			portfolioReturn.capitalAppreciation = 0;
			portfolioReturn.cumulativeTotalGain = 0;
			portfolioReturn.cumulativeTotalReturn = 0;
			portfolioReturn.periodicTotalReturn = 0;
			portfolioReturn.risk = 0;
            portfolioReturn.totalBookValue = initialCash + p_cumulativeRealizedGain;// totalBookValue set only to make sure it is defaulted properly
			portfolioReturn.totalUnrealizedGain = 0;
			portfolioReturn.totalLong = 0;
			portfolioReturn.totalShort = 0;
			
			List<int> indexListForCurrentDate = new List<int>();
			for (int index = 0; index < _listPositionReturn.Count; index++)
			{
				if (_listPositionReturn[index].asOfDate == p_asOfDate)
				{
					indexListForCurrentDate.Add(index);
				}
			}

			foreach (var indexValue in indexListForCurrentDate)
			{
				// gather total long and short positions for the day
				if (_listPositionReturn[indexValue].bookValue > 0)
				{
					// bookValue is already a whole number when written by
					// generatePositionRiskReturn, so the int cast drops nothing; a zero book value
					// counts in neither total.
					portfolioReturn.totalLong += (int)_listPositionReturn[indexValue].bookValue;
				}
				if (_listPositionReturn[indexValue].bookValue < 0)
				{
					portfolioReturn.totalShort += (int)System.Math.Abs(_listPositionReturn[indexValue].bookValue);
				}
			}

			if (p_asOfDate > p_earliestTransactionDate)
			{//the as of date should be a date following a buy or a short
				foreach (var indexValue in indexListForCurrentDate)
				{
					// Gather up the position unrealized gains for the day
					portfolioReturn.totalUnrealizedGain = 
							portfolioReturn.totalUnrealizedGain + _listPositionReturn[indexValue].unrealizedGain;
				}
				portfolioReturn.cumulativeTotalGain = 
					portfolioReturn.cumulativeRealizedGain + portfolioReturn.totalUnrealizedGain;
				// Needed inside the block as well as after it, because a first row uses its own
				// marketCap as the divisor below.
				portfolioReturn.marketCap = 
                    portfolioReturn.totalBookValue + portfolioReturn.totalUnrealizedGain;
				// Cumulative total gain minus unrealized gain is the realized gain, so this is
				// initial cash plus realized gain.
				portfolioReturn.capitalAppreciation = 
                    initialCash + (portfolioReturn.cumulativeTotalGain - portfolioReturn.totalUnrealizedGain);

				// Periodic total return is the change in cumulative total gain since the last
				// stored row, over that row's marketCap. Example: previous gain 200, marketCap
				// 10200, current gain 302: 102 / 10200 = 0.01. A first row uses 0 and its own
				// marketCap.
				if(_listPortfolioRiskReturn.Count > 0)
				{
					previousCumulativeTotalGain = _listPortfolioRiskReturn[_listPortfolioRiskReturn.Count - 1]
						.cumulativeTotalGain;
					previousPeriodicTotalGain   = _listPortfolioRiskReturn[_listPortfolioRiskReturn.Count - 1]
						.marketCap;
				} else {
					previousPeriodicTotalGain   = portfolioReturn.marketCap;
				}
				float periodicTotalGain = (float)System.Math.Round((double)(portfolioReturn.cumulativeTotalGain
                    - previousCumulativeTotalGain), 2);
				if(System.Math.Round((double)periodicTotalGain, 2) == 0)
				{
					portfolioReturn.periodicTotalReturn = 0;

				} else {
					portfolioReturn.periodicTotalReturn = periodicTotalGain  / previousPeriodicTotalGain;
				}
					
				// cumulative total return calculated in here
				portfolioReturn.cumulativeTotalReturn =
					(initialCash + portfolioReturn.cumulativeTotalGain) / initialCash - 1;
			}
            // Set for every date; on dates not after the earliest transaction unrealized gain is
            // 0, so marketCap is initial cash plus realized gain.
            portfolioReturn.marketCap = portfolioReturn.totalBookValue + portfolioReturn.totalUnrealizedGain;
			// Appended before risk so the risk covers this row; a rerun for the same date adds a
			// second row, and the Find-based getters return the first one.
			_listPortfolioRiskReturn.Add(portfolioReturn);
			portfolioReturn.risk = calculatePortfolioRiskForDate(p_asOfDate);
		}

		#endregion

		#region calculateRiskForDate
		/// <summary>
		/// Takes the periodic total return of every portfolio row dated on or before the date, and
		/// returns 0 when there is none.
		/// </summary>
		private double calculatePortfolioRiskForDate(DateTime p_asOfDate)
		{
			List<float> periodicTotalReturnList = new List<float>();
			for(int index = 0; index <  _listPortfolioRiskReturn.Count; index ++)
			{
				if(DateTime.Compare(_listPortfolioRiskReturn[index].asOfDate, p_asOfDate) <= 0)
				{
					periodicTotalReturnList.Add(_listPortfolioRiskReturn[index].periodicTotalReturn);	
				}	
			}
			if(periodicTotalReturnList.Count < 1)
			{
				return 0;
			}
			return StatsCalculator.ComputeSTDEVP(periodicTotalReturnList);
		}
		
		private double calculatePositionRiskForDate(string p_cusip, DateTime p_asOfDate)
		{

			List<PositionRiskReturn> list = new List<PositionRiskReturn>();
			list = _listPositionReturn.FindAll(x => x.cusip == p_cusip);
			list.Sort( (a,b) => DateTime.Compare(a.asOfDate, b.asOfDate));
			List<float> periodicTotalReturnList = new List<float>();
			for(int index = 0; index < list.Count; index ++)
			{
				if(DateTime.Compare(list[index].asOfDate, p_asOfDate) <= 0)
				{
					periodicTotalReturnList.Add(list[index].periodicTotalReturn);	
				}
			}
			if(periodicTotalReturnList.Count < 1)
			{
				return 0;
			}
			return StatsCalculator.ComputeSTDEVP(periodicTotalReturnList);
		}
		#endregion

		#region getPortfolioRiskReturn
		/// <summary>
		/// Returns a new empty row when the list is empty, but null when rows exist and none has
		/// this date, so callers see both cases.
		/// </summary>
		public PortfolioRiskReturn getPortfolioRiskReturn(DateTime p_asOfDate)
		{
			PortfolioRiskReturn portfolioRiskReturn = new PortfolioRiskReturn();
			if(_listPortfolioRiskReturn.Count > 0)
			{
				portfolioRiskReturn = _listPortfolioRiskReturn.Find(x => x.asOfDate == p_asOfDate);
			} else {
				Debug.Log("No positions exist in this portfolio yet: " + portfolioID);
			}
			return portfolioRiskReturn;
		}
		#endregion

		/// <summary>
		/// Groups position rows by cusip and then by date; Dictionary.Add throws on two rows with
		/// the same cusip and date, which generatePositionRiskReturn avoids for the rows it writes.
		/// </summary>
		public Dictionary<string, Dictionary<DateTime, PositionRiskReturn>> GetPositionRiskReturnAsDictionary()
		{
			Dictionary<string, Dictionary<DateTime, PositionRiskReturn>> dictionary =
				new Dictionary<string, Dictionary<DateTime, PositionRiskReturn>>();

			for (int index = 0; index < _listPositionReturn.Count; index ++)
			{
				string symbol = _listPositionReturn[index].cusip;
				if ( !dictionary.ContainsKey(symbol))
				{
					dictionary.Add(symbol, new Dictionary<DateTime, PositionRiskReturn>());
				}
				dictionary[symbol].Add(_listPositionReturn[index].asOfDate, _listPositionReturn[index]);
			}
			return dictionary;
		}

		public double getCurrentMarketCap()
		{
			double currentMarketCap = 0;
            if (_listPortfolioRiskReturn.Count > 0)
            {
                // Example: a latest row with 5000 long, 1000 short and 200 unrealized gain, plus
                // 4000 cash, gives 8200; with no row yet the value is cash alone.
                PortfolioRiskReturn retCurrent = _listPortfolioRiskReturn[_listPortfolioRiskReturn.Count - 1];
                // totalBookValue is initial cash plus realized gain, which cash already holds, so
                // the positions' cost is taken from their long and short book values.
                currentMarketCap = retCurrent.totalLong - retCurrent.totalShort + retCurrent.totalUnrealizedGain
                        + _currentCash;
            }
            else
			{
				currentMarketCap = _currentCash;
            }
			return currentMarketCap;
		}



		public void ClearPortfolioDataLists()
		{
			// Only these four collections are emptied; cash, initialCash and the long and short
			// position count lists stay as they are.
			_listPositionReturn = new List<PositionRiskReturn>();
			_listPortfolioRiskReturn = new List<PortfolioRiskReturn>();
			_listTaxLot = new List<TaxLotVO>();
			_securityList = new Dictionary<string, Backend.VO.SecurityVO>();
		}

		/// <summary>
		/// Averages periodic total return over steps from the current period's start step through
		/// p_currentStep inclusive, using the dates for the period's analysis frequency. A date
		/// without a row adds 0 but still counts. Example: start 2, step 4, returns 0.01, none,
		/// 0.04: 0.05 / 3 ≈ 0.0167.
		/// </summary>
		public float getAveragePeriodicReturn(TimePeriodVO p_timePeriod, int p_currentStep)
		{
			List<DateTime> listDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];
			float periodicTotalReturn = 0.0f;
			for(int environmentStepIndex = p_timePeriod.currentPeriod.startStep; environmentStepIndex <= p_currentStep; environmentStepIndex++)
			{
				DateTime currentDate = listDates[environmentStepIndex];
				PortfolioVO.PortfolioRiskReturn retCurrent = listReturn.Find(x => x.asOfDate == currentDate);
				if(retCurrent != null)
				{
					periodicTotalReturn += retCurrent.periodicTotalReturn;
				}
			}
			periodicTotalReturn /= p_currentStep - p_timePeriod.currentPeriod.startStep + 1;
			return periodicTotalReturn;
		}

		public float getAveragePeriodicReturn(List<float> p_listPeriodicTotalReturn, int p_currentStep)
		{			
			// An empty list gives 0; otherwise entries 0 through p_currentStep are averaged, so
			// the list must hold more than p_currentStep entries or the indexer throws.
			if(p_listPeriodicTotalReturn.Count < 1)
			{
				return 0.0f;
			}
			float periodicTotalReturn = 0.0f;
			for(int environmentStepIndex = 0; environmentStepIndex <= p_currentStep; environmentStepIndex++)
			{
				periodicTotalReturn += p_listPeriodicTotalReturn[environmentStepIndex];
			}
			periodicTotalReturn /= p_currentStep + 1;
			return periodicTotalReturn;
		}

		/// <summary>
		/// Returns the row's unrealized plus cumulative realized gain for the date, or 0 when no
		/// row has that date; after the earliest transaction date this equals the stored
		/// cumulativeTotalGain.
		/// </summary>
		public float getPeriodicTotalGain(DateTime p_asOfDate)
		{
			float periodicTotalGain = 0.0f;
			PortfolioVO.PortfolioRiskReturn portfolioRiskReturn = 
				listReturn.Find(x => x.asOfDate == p_asOfDate);
			if(portfolioRiskReturn != null)
			{
				periodicTotalGain = portfolioRiskReturn.totalUnrealizedGain 
					+ portfolioRiskReturn.cumulativeRealizedGain;
			}
			return periodicTotalGain;
		}

		/// <summary>
		/// Initial cash plus the date's cumulative total gain, or initial cash alone with no row.
		/// Example: 10000 and 302 give 10302.
		/// </summary>
		public float getValue(DateTime p_asOfDate)
		{
			float portfolioValue = initialCash;
			PortfolioVO.PortfolioRiskReturn portfolioRiskReturn = 
				listReturn.Find(x => x.asOfDate == p_asOfDate);
			if(portfolioRiskReturn != null)
			{
				portfolioValue += portfolioRiskReturn.cumulativeTotalGain;
			}
			return portfolioValue;
		}

		/// <summary>
		/// Gathers the period's returns like getAveragePeriodicReturn, inserting 0 for a date with
		/// no row, and applies ComputeSTDEVP; this is separate from the stored risk that
		/// getSharpeRatio uses.
		/// </summary>
		public float getSigma(TimePeriodVO p_timePeriod, int p_currentEnvironmentStep)
		{
			List<DateTime> listDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];
			List<float> listPeriodicTotalReturn = new List<float>();
			for(int environmentStepIndex = p_timePeriod.currentPeriod.startStep; environmentStepIndex <= p_currentEnvironmentStep; environmentStepIndex++)
			{
				DateTime currentDate = listDates[environmentStepIndex];
				PortfolioVO.PortfolioRiskReturn portfolioRiskReturn = 
					listReturn.Find(x => x.asOfDate == currentDate);
				if(portfolioRiskReturn != null)
				{
					listPeriodicTotalReturn.Add(portfolioRiskReturn.periodicTotalReturn);
				} else {
					listPeriodicTotalReturn.Add(0);
				}
			}
			float stDev = 0.0f;
			if(listPeriodicTotalReturn.Count > 0)
			{
				stDev = (float)StatsCalculator.ComputeSTDEVP(listPeriodicTotalReturn);
			}
			return stDev;
		}



		public float getSharpeRatio(TimePeriodVO p_timePeriod, int p_currentEnvironmentStep)
		{ //THIS DEPENDS SIGMA AND AVG RETURN ALREADY ESTABLISHED!!
			PortfolioRiskReturn portfolioRiskReturn =
				_listPortfolioRiskReturn.Find(x => x.asOfDate == p_timePeriod.dictListEnvironmentDates
				[p_timePeriod.currentPeriod.analysisFrequencyType][p_currentEnvironmentStep]);
			if (portfolioRiskReturn == null)
			{
				return 0;
			}
			// The stored risk covers every portfolio row up to the date, not only the current
			// period, while the average covers only the period.
			float sigma = (float) portfolioRiskReturn.risk;
			if(sigma == 0)
			{
				return 0.0f;
			}
			float averageReturns = getAveragePeriodicReturn(p_timePeriod, p_currentEnvironmentStep);
			float sharpeRatio = averageReturns / sigma;
			return sharpeRatio;
		}

		public float getTreynorRatio(StatsCalculator.BestFit p_bf, TimePeriodVO p_timePeriod, int p_currentStep)
		{
			float averageReturns = getAveragePeriodicReturn(p_timePeriod, p_currentStep);
			// Uses the absolute slope of the fit as beta. A slope of zero gives a ratio of zero.
			if(p_bf.slope == 0)
			{
				return 0.0f;
			}
			float treynorRatio = averageReturns / (float)Math.Abs(p_bf.slope);
			return treynorRatio;
		}

		public float getInformationRatio()
		{
			return 0.0f;
		}

        public bool HasInvestedAllCash()
        {
            return getCurrentCash() <= 0;
        }
    }
}
