/*
 * Acts as the single data-access entry point for the game. AInitialize opens the local SQLite
 * connector, builds one DAO per area on its persistent connection, adds an ExternalDataManager
 * component, and publishes this object through the static instance property. Most public methods
 * forward straight to one DAO. The fundamentals methods work out the last reporting period before
 * a date, load balance sheets and income statements, and derive an accrual figure from them. The
 * transaction path writes the trade and its tax lot, then rebuilds the portfolio's returns from
 * the trade date to the end of the current period. Helpers also turn securities into points for
 * clustering, pairing and best-fit calculations, and map strategy and mode values to product and
 * feature names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;

#region - External classes import statements


#endregion

namespace Beltato
{
    /// <summary>
    /// This class represents the data access entity for both investlabs and alpha challenge. As of
    /// now this implementation is only connected to the investlabs database
    /// </summary>
    public class DataManager : MonoBehaviour 
    {	    
        #region - public instance varibles   ====================================
        


		#region - data access component - connector and externaldatamanager, and different data access objects - experiencespace, security, equity etc
		/// <summary>
		/// Created and initialized in AInitialize. Every DAO below gets its SQLite connection from
		/// it, and OnApplicationQuit shuts it down after External.
		/// </summary>
		public LocalConnector localDB { get; private set; }
		/// <summary>
		/// Added as a component on this GameObject during AInitialize and initialized there with
		/// the equity DAO. Refresh, cancel, quit and cleanup calls are forwarded to it.
		/// </summary>
		public ExternalDataManager External;

		/// <summary>
		/// Seeded once in AInitialize. createSecurityGroup uses it for the numeric suffix of group
		/// IDs.
		/// </summary>
		private  System.Random _randomID;
		private  ExperienceSpaceDAO _experienceSpaceDAO;
	    private  SecurityDAO _securityDAO;
	    private  EquityDAO _equityDAO;
	    private  PortfolioDAO _portfolioDAO;
	    private  TransactionDAO _transactionDAO;
	    private  TaxLotDAO _taxLotDAO;
	    private  DBUtilityDAO _dbUtilityDAO;
	    private  PositionDAO _positionDAO;
		private  CompositeIndexDAO _compositeIndexDAO;

		#endregion

		/// <summary>
		/// Stays null until AInitialize has run, so any caller of instance must come after that
		/// call.
		/// </summary>
		private static DataManager _instance;
		public static DataManager instance { get { return _instance; } }
        #endregion
        //========================================================================


        #region - public static void singleton method    =========================

        public void AInitialize()
        {
		#region - initialize connector, and then all data access objects with the connector object's sqliteconnection
	        // The connector must be created and initialized before the DAOs below, because each
	        // DAO takes its connection from it.
	        localDB = new LocalConnector();
	        localDB.AInitialize();
            AlbezaDebug.AInitialize();

		    // InputSimulator library for keyboard, mouse and keycode inputs
	        InputSimulatorCore.Initialize();

	        // Each DAO is built on a connection from GetPersistentSqliteConnection, and every
	        // query made through this class goes through these objects.
	        _experienceSpaceDAO = new ExperienceSpaceDAO(localDB.GetPersistentSqliteConnection());
	        _securityDAO = new SecurityDAO(localDB.GetPersistentSqliteConnection());
	        _equityDAO = new EquityDAO(localDB.GetPersistentSqliteConnection());
	        _portfolioDAO = new PortfolioDAO(localDB.GetPersistentSqliteConnection());  
	        _transactionDAO = new TransactionDAO(localDB.GetPersistentSqliteConnection());
	        _taxLotDAO = new TaxLotDAO(localDB.GetPersistentSqliteConnection());
	        _compositeIndexDAO = new CompositeIndexDAO(localDB.GetPersistentSqliteConnection());
	        _dbUtilityDAO = new DBUtilityDAO(localDB.GetPersistentSqliteConnection());
		    _positionDAO = new PositionDAO(localDB.GetPersistentSqliteConnection());
			
	        // ExternalDataManager is added at runtime rather than wired in the scene. It must
	        // exist before InitializeExternalDataManager runs at the end of this method.
	        External = gameObject.AddComponent(typeof(ExternalDataManager)) as ExternalDataManager;
	        // Keeps this GameObject, and with it External and the database connector, alive across
	        // scene loads.
	        DontDestroyOnLoad(gameObject);
	        _instance = this;
	        _randomID = new System.Random();
	        _randomID.Next(0, 1000000);
	        // Runs last because it needs both External and _equityDAO to be assigned.
	        InitializeExternalDataManager();
        #endregion
        }

        /// <summary>
        /// Unity message sent on quit. External is shut down before the local connector it may
        /// depend on.
        /// </summary>
        void OnApplicationQuit()
        {
            External.ApplicationQuitHandler();
            localDB.ApplicationQuitHandler(); 
        }
        #endregion        //========================================================================

        #region - Market data and transformative methods - 1) reading from db, 2) Transforming from lists to points and cluster ='''
		/*
		* Pulls all the data for fundamental values of a security. In conjunction with its sub methods,
		* it will populate the security's list of share holder equity and cash flows and its 
		* return it
		*/
		public void getEquityCyrivexls(List<Beltato.Backend.VO.PredefinedSecurityVO> p_listEquityVO,
			                            DateTime p_asOfDate, DateTime p_previousDate)
		{
			// For each security, works out the last completed reporting period before p_asOfDate
			// and loads the balance sheet for it. Equities also get the last completed quarterly
			// income statement.
			int year = p_asOfDate.Year;
			foreach (var equity in p_listEquityVO)
			{
				// Securities with country code "IN" report semiannually, so their balance-sheet
				// periods are halves; every other code uses quarters.
				ReportType type = (equity.countryCode.ToString() == "IN") ? ReportType.SEMIANNUAL : ReportType.QUARTERLY;
				float increment = type == ReportType.SEMIANNUAL ? 6 : 3;
				int lastyear = year;
				// Month is divided as a float, so the result is rounded up to the current period.
				// For quarterly reports, May gives ceil(5/3)=2, so the last completed quarter is 1
				// of the same year. February gives ceil(2/3)=1, which wraps to quarter 4 of the
				// previous year. For semiannual reports, August gives ceil(8/6)=2, so the last
				// period is 1.
				int lastquarter = Mathf.CeilToInt((float)(p_asOfDate.Month / increment));
				if (lastquarter == 1)
				{
					switch (type)
					{
						case ReportType.QUARTERLY:
							lastquarter = 4;
							break;
						case ReportType.SEMIANNUAL:
							lastquarter = 2;
							break;
					}
					// The wrap to the final period of a year belongs to the previous year, so the
					// year is decremented only on this branch.
					lastyear--;
				}
				else
				{
					lastquarter -= 1;
				}
				_securityDAO.getBalanceSheet(equity, type, lastquarter, lastyear);


				// Income statements are always taken quarterly, even for semiannual balance-sheet
				// reporters. For example, an as-of month of March gives ceil(3/3)=1, so quarter 4
				// of the previous year is used.
				var incomeType = ReportType.QUARTERLY;
				var incomeYear = p_asOfDate.Year;
				var incomeQuarter = Mathf.CeilToInt((float)(p_asOfDate.Month / 3.0));
				if (incomeQuarter == 1)
				{
					incomeQuarter = 4;
					incomeYear--;
				}
				else
				{
					incomeQuarter -= 1;
				}

				// Only EquityVO instances get an income statement here. Other predefined
				// securities get only the balance sheet.
				if (equity is EquityVO)
					_securityDAO.getIncomeStatement((EquityVO)equity, incomeType, incomeQuarter, incomeYear);
			}
		}
		
		//NOTE: this used for estimating accrual value for cash flow
		public float getAccrual(Beltato.Backend.VO.PredefinedSecurityVO p_securityVO, DateTime p_asOfDate)
		{
			// If the balance sheet history stays empty, this instance is used for both sides of
			// the comparison, so every change computed below is zero.
			BalanceSheetVO __currentBVO = new BalanceSheetVO(); // equivalent to CA_annual
			BalanceSheetVO __previousBVO = new BalanceSheetVO(); // equivalent to CA_anniversary

			// The period arithmetic below matches getEquityCyrivexls. It must stay in sync so
			// both paths load the same periods.
			if (p_securityVO.balanceSheetHistory.Count <= 0
				|| p_securityVO.incomeStatementHistory.Count <= 0)
			{
				// Loads data only for a history that is still empty, so a history that is already
				// filled is reused as it stands and never reloaded.
				ReportType type = (p_securityVO.countryCode.ToString() == "IN") ? ReportType.SEMIANNUAL : ReportType.QUARTERLY;
				float increment = type == ReportType.SEMIANNUAL ? 6 : 3;
				int lastyear = p_asOfDate.Year;
				int lastquarter = Mathf.CeilToInt((float)(p_asOfDate.Month / increment));
				if (lastquarter == 1)
				{
					switch (type)
					{
						case ReportType.QUARTERLY:
							lastquarter = 4;
							break;
						case ReportType.SEMIANNUAL:
							lastquarter = 2;
							break;
					}
					lastyear--;
				}
				else
				{
					lastquarter -= 1;
				}

				if (p_securityVO.balanceSheetHistory.Count <= 0)
				{
					_securityDAO.getBalanceSheet(p_securityVO, type, lastquarter, lastyear);
				}

				var incomeType = ReportType.QUARTERLY;
				var incomeYear = p_asOfDate.Year;
				var incomeQuarter = Mathf.CeilToInt((float)(p_asOfDate.Month / 3.0));
				if (incomeQuarter == 1)
				{
					incomeQuarter = 4;
					incomeYear--;
				}
				else
				{
					incomeQuarter -= 1;
				}

				if (p_securityVO.incomeStatementHistory.Count <= 0)
				{
					_securityDAO.getIncomeStatement(p_securityVO, incomeType, incomeQuarter, incomeYear);
				}
			}

			// The newest balance sheet is taken as the last element, so the history is expected in
			// ascending date order.
			__currentBVO = (p_securityVO.balanceSheetHistory.Count >= 1)
						  ? p_securityVO.balanceSheetHistory[p_securityVO.balanceSheetHistory.Count - 1]
						  : __currentBVO;
			// For country code "NA" the comparison sheet is five entries back, and for all other
			// codes it is three entries back. When the history is shorter than that, the oldest
			// sheet is used, and with no history at all the current sheet is compared with itself.
			if (p_securityVO.countryCode.ToString() == "NA")
			{
				if (p_securityVO.balanceSheetHistory.Count >= 5)
					__previousBVO = p_securityVO.balanceSheetHistory[p_securityVO.balanceSheetHistory.Count - 5];
				else if (p_securityVO.balanceSheetHistory.Count > 0)
					__previousBVO = p_securityVO.balanceSheetHistory[0];
				else
					__previousBVO = __currentBVO;
			}
			else if (p_securityVO.balanceSheetHistory.Count >= 3)
				__previousBVO = p_securityVO.balanceSheetHistory[p_securityVO.balanceSheetHistory.Count - 3];
			else if (p_securityVO.balanceSheetHistory.Count > 0)
				__previousBVO = p_securityVO.balanceSheetHistory[0];
			else
				__previousBVO = __currentBVO;
			// Each change is the current value minus the earlier one, field by field, on the two
			// sheets chosen above.
			float __changeInCurrentAssets = __currentBVO.totalCurrentAssets - __previousBVO.totalCurrentAssets;
			float __changeInCash = __currentBVO.cashAndEquivalent - __previousBVO.cashAndEquivalent;
			float __changeInCurrentLiabilities =
			__currentBVO.totalCurrentLiabilities - __previousBVO.totalCurrentLiabilities;
			float __changeInShortTermDebt = __currentBVO.shortTermDebt - __previousBVO.shortTermDebt;
			float __changeInTaxesPayable = __currentBVO.currentDefaultTaxLiabilities - __previousBVO.currentDefaultTaxLiabilities;
			AlbezaDebug.Log(DebugTagType.DATA_TESTS, p_securityVO.symbol +
				" | __currentBVO.asOfDate: " + __currentBVO.asOfDate +
				" | __previousBVO.asOfDate: " + __previousBVO.asOfDate);
			AlbezaDebug.Log(DebugTagType.DATA_TESTS, p_securityVO.symbol +
				" | __currentBVO.totalCurrentAssets: " + __currentBVO.totalCurrentAssets +
				" | __previousBVO.totalCurrentAssets: " + __previousBVO.totalCurrentAssets);
			AlbezaDebug.Log(DebugTagType.DATA_TESTS, p_securityVO.symbol +
				" | __currentBVO.cashAndEquivalent: " + __currentBVO.cashAndEquivalent +
				" | __previousBVO.cashAndEquivalent: " + __previousBVO.cashAndEquivalent);
			AlbezaDebug.Log(DebugTagType.DATA_TESTS, p_securityVO.symbol +
				" | __currentBVO.totalCurrentLiabilities: " + __currentBVO.totalCurrentLiabilities +
				" | __previousBVO.totalCurrentLiabilities: " + __previousBVO.totalCurrentLiabilities);
			AlbezaDebug.Log(DebugTagType.DATA_TESTS, p_securityVO.symbol +
				" | __currentBVO.shortTermDebt: " + __currentBVO.shortTermDebt +
				" | __currentBVO.shortTermDebt: " + __previousBVO.shortTermDebt);
			AlbezaDebug.Log(DebugTagType.DATA_TESTS, p_securityVO.symbol +
				" | __currentBVO.currentDefaultTaxLiabilities: " + __currentBVO.currentDefaultTaxLiabilities +
				" | __previousBVO.currentDefaultTaxLiabilities: " + __previousBVO.currentDefaultTaxLiabilities);
			// Depreciation and amortization are summed across every income statement in the
			// history, not only across the two compared periods.
			float __totalDepreciationAmortization = 0f;
			for (int i = p_securityVO.incomeStatementHistory.Count - 1; i >= 0; i--)
			{
				AlbezaDebug.Log(DebugTagType.DATA_TESTS, p_securityVO.symbol +
					" | p_equityVO.incomeStatementHistory[" + i + "].depreciation: " +
					p_securityVO.incomeStatementHistory[i].depreciation +
					" | p_equityVO.incomeStatementHistory[" + i + "].amortization: " +
					p_securityVO.incomeStatementHistory[i].amortization);

				__totalDepreciationAmortization += p_securityVO.incomeStatementHistory[i].depreciation
												+ p_securityVO.incomeStatementHistory[i].amortization;
			}
			AlbezaDebug.Log(DebugTagType.DATA_TESTS, p_securityVO.symbol +
				" | __changeInCurrentAssets: " + __changeInCurrentAssets +
				" | __changeInCash: " + __changeInCash +
				" | __changeInCurrentLiabilities: " + __changeInCurrentLiabilities +
				" | __changeInShortTermDebt: " + __changeInShortTermDebt +
				" | __changeInTaxesPayable: " + __changeInTaxesPayable +
				" | __totalDepreciationAmortization: " + __totalDepreciationAmortization);
			// Accrual = (change in current assets − change in cash) − (change in current
			// liabilities − change in short-term debt − change in taxes payable) − depreciation
			// and amortization. For example, with changes 100, 20, 50, 10 and 5 and D&A of 15, the
			// result is 80 − 35 − 15 = 30.
			return (__changeInCurrentAssets - __changeInCash) -
				(__changeInCurrentLiabilities - __changeInShortTermDebt - __changeInTaxesPayable)
				- __totalDepreciationAmortization;
		}

		/// <summary>
		/// Loads the security prices.
		/// </summary>
		/// <param name="p_listSecurityVO">P list security VO.</param>
		public void loadPriceData(List<Beltato.Backend.VO.PredefinedSecurityVO> p_listSecurityVO, TimePeriodVO p_timeVO)
		{
			// Prices are loaded into each security object for the current period's start and end
			// dates only.
			foreach (Beltato.Backend.VO.PredefinedSecurityVO __securityVO in p_listSecurityVO)
			{
				_securityDAO.getPrices(__securityVO, p_timeVO.currentPeriod.startDate, p_timeVO.currentPeriod.endDate);
			}
		}

		#region - method - Experiencespace related method - get ExperienceSpace time, level, scenario data

		public ExperienceSpaceVO getExperienceSpace(int p_scenario, int p_level, string p_userRegion)
		{
			return _experienceSpaceDAO.getExperienceSpace(p_scenario, p_level, p_userRegion);
		}		

		public List<string> GetListCusipForScenario(int p_scenario, int p_level, string p_userRegion)
		{
			return _securityDAO.GetListCusipsByScenario(p_scenario,p_level, p_userRegion);
		}

		#endregion Experiencespace

		/// <summary>
		/// The ETF render mode defaults to SPECIALIZED here, while GetLatestSimulateSecurities
		/// defaults to GENERAL.
		/// </summary>
		public List<Beltato.Backend.VO.SecurityVO> securityByScenario(ExperienceSpaceVO p_xsVO, ETFRenderMode p_etfMode = ETFRenderMode.SPECIALIZED)
		{
			return _securityDAO.securityByScenario(p_xsVO, p_etfMode);
		}
		
		public List<Beltato.Backend.VO.SecurityVO> GetLatestSimulateSecurities(string p_region,
									   bool p_getETFs = false,
									   ETFRenderMode p_etfMode = ETFRenderMode.GENERAL)
		{
			return _securityDAO.getLatestSimulateSecurities(p_region, p_getETFs, p_etfMode);
		}
		#region - timeperiod profile (TimeVO) = GetDefaultTimePeriod and required subroutines

		public TimePeriodVO GetDefaultTimePeriod(ModeType           p_mode,
												 StrategyType       p_strategyType,
												 List<AnalysisFrequencyType> p_listAnalysisFrequencies,
												 string             p_region,
												 int                p_scenario = 0,
												 int                p_level = 0)
		{
			DateTime __earliestDateUpdated, __latestDateUpdated;
			TimePeriodVO __timeVO = new TimePeriodVO();

			// The earliest date depends on strategy and region only, so it is fetched once for all
			// frequencies.
			__earliestDateUpdated = GetEarliestDateUpdated(p_strategyType, p_region);

			// For each requested frequency, the trade dates between the earliest and latest update
			// dates are loaded and stored in the time profile under that frequency.
			for (int i = 0; i < p_listAnalysisFrequencies.Count; i++)
			{
				__latestDateUpdated = GetLatestDateUpdated(p_region, AnalysisFrequencyType.WEEKLY);

				List<DateTime> __listTradeDates = _dbUtilityDAO.getTradeDates(p_mode,
																			  __earliestDateUpdated,
																			  __latestDateUpdated,
																			  p_listAnalysisFrequencies[i],
																			  p_region,
																			  p_scenario,
																			  p_level);

				__timeVO.InitializeTradeDatesForFrequency(p_listAnalysisFrequencies[i], __listTradeDates);
			}

			return __timeVO;

		}
		public int getNumberOfLevels(int p_scenario, UserProfileVO p_userVO)
		{
			return _experienceSpaceDAO.getNumberOfLevels(p_scenario, p_userVO);
		}

		#endregion // TimePeriod profile

		#region - CRUD + multiCRUD method for portfolio, securityGroup, transaction, taxlot

		#region - portfolio - CRUD + muliCRUD method 
		/// <summary>
		/// Has portfolio or subportfolio created.
		/// </summary>
		/// <returns><c>true</c>, if portfolio was haved, <c>false</c> otherwise.</returns>
		/// <param name="p_userID">P user ID.</param>
		/// <param name="p_strategy">P strategy.</param>
		/// <param name="p_type">P type.</param>
		public bool HavePortfolio(string p_userID, StrategyType p_strategy, PortfolioType p_type)
		{
			return _portfolioDAO.HavePortfolio(p_userID, p_strategy, p_type);
		}

		/// <summary>
		/// Gets the master portfolio.
		/// </summary>
		/// <returns>The master portfolio.</returns>
		/// <param name="p_userID">P user ID.</param>
		public PortfolioVO getMasterPortfolio(string p_userID)
		{
			return _portfolioDAO.GetMasterPortfolio(p_userID);
		}

		/// <summary>
		/// Gets the portfolio.
		/// </summary>
		/// <returns>The portfolio.</returns>
		/// <param name="p_userID">P user ID.</param>
		/// <param name="p_strategy">P strategy.</param>
		/// <param name="p_type">P type.</param>
		public PortfolioVO getPortfolio(string p_userID, StrategyType p_strategy, PortfolioType p_type)
		{
			return _portfolioDAO.getPortfolio(p_userID, p_strategy, p_type);
		}
		
		public PortfolioVO getPortfolio(string p_userID, StrategyType p_strategy, PortfolioType p_type, ModeType p_mode)
		{
			return _portfolioDAO.getPortfolio(p_userID, p_strategy, p_type, p_mode);
		}

		/// <summary>
		/// Gets the sub portfolios.
		/// </summary>
		/// <returns>The sub portfolios.</returns>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		public List<PortfolioVO> getSubPortfolios(int p_portfolioID)
		{
			return _portfolioDAO.getSubPortfolios(p_portfolioID);
		}

		public List<PortfolioVO> getSubPortfolios(string p_userID, ModeType p_mode)
		{
			return _portfolioDAO.getSubPortfolios(p_userID, p_mode);
		}

		/// <summary>
		/// Creates the sub portfolio.
		/// </summary>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		/// <param name="p_subPortfolioID">P sub portfolio ID.</param>
		/// <param name="p_initialCash">P initial cash.</param>
		/// <param name="p_allocationPct">P allocation pct.</param>
		public void createSubPortfolio(int p_portfolioID, int p_subPortfolioID, float p_initialCash, float p_allocationPct)
		{
			_portfolioDAO.createSubPortfolio(p_portfolioID, p_subPortfolioID, p_initialCash, p_allocationPct);
		}

		/// <summary>
		/// Creates the portfolio.
		/// </summary>
		/// <param name="p_portfolioVO">P portfolio V.</param>
		public void createPortfolio(PortfolioVO p_portfolioVO)
		{
			_portfolioDAO.createPortfolio(p_portfolioVO);
		}
		
		/// <summary>
		/// Switches the active columne in Portfolio Table (and sets to "Activate = False")
		/// </summary>
		/// <param name="p_portfolioVO"></param>
		public void deActivatePortfolio(PortfolioVO p_portfolioVO)
		{
			_portfolioDAO.deActivatePortfolio(p_portfolioVO);
		}

		/// <summary>
		/// Updates the portfolio.
		/// </summary>
		/// <param name="p_portfolioVO">P portfolio V.</param>
		public void updatePortfolio(PortfolioVO p_portfolioVO)
		{
			_portfolioDAO.updatePortfolio(p_portfolioVO);
		}

		public float getPriceGain(PortfolioVO p_portfolioVO)
		{
			return _portfolioDAO.getPriceGain(p_portfolioVO);
		}

		public float getPriceGain(PortfolioVO p_portfolioVO, string p_cusip)
		{
			return _portfolioDAO.getPriceGain(p_portfolioVO, p_cusip);
		}
		#endregion // portfolio - CRUD + multiCRUD method 

		#region - security Group - CRUD + multiCRUD method (related to pairs trading)

		/// <summary>
		/// Creates the security filter.
		/// </summary>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		/// <param name="p_type">P type.</param>
		/// <param name="p_listID">P list ID.</param>
		public void createSecurityFilter(int p_portfolioID, BusinessObjectType p_type, List<string> p_listID)
		{
			_portfolioDAO.createSecurityFilter(p_portfolioID, p_type, p_listID);
		}

		/// <summary>
		/// Gets the security filter.
		/// </summary>
		/// <returns>The security filter.</returns>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		/// <param name="p_type">P type.</param>
		public List<string> getSecurityFilter(int p_portfolioID, BusinessObjectType p_type)
		{
			return _portfolioDAO.getSecurityFilter(p_portfolioID, p_type);
		}

		/// <summary>
		/// Creates the equity pair.
		/// </summary>
		/// <returns>The equity pair.</returns>
		/// <param name="p_predictorVO">P predictor V.</param>
		/// <param name="p_predictedVO">P predicted V.</param>
		public EquityPairVO createEquityPair(EquityVO p_predictorVO, EquityVO p_predictedVO)
		{
			return new EquityPairVO(p_predictorVO, p_predictedVO);
		}

		/// <summary>
		/// Saves the equity pair.
		/// </summary>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		/// <param name="p_listEPVO">P list EP V.</param>
		public void saveEquityPair(int p_portfolioID, List<EquityPairVO> p_listEPVO)
		{
			_securityDAO.saveEquityPair(p_portfolioID, p_listEPVO);
		}

		public void saveEquityPair(int p_portfolioID, EquityPairVO p_epVO)
		{
			Debug.Log("DO NOT CALL THIS METHOD!!");
		}

		/// <summary>
		/// Gets the equity pair list.
		/// </summary>
		/// <returns>The equity pair list.</returns>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		public List<EquityPairVO> getEquityPairList(int p_portfolioID)
		{
			return _securityDAO.getEquityPairs(p_portfolioID);
		}

		/// <summary>
		/// Gets the aggregate risk return.
		/// </summary>
		/// <returns>The aggregate risk return.</returns>
		/// <param name="p_parentPortfolioID">P parent portfolio ID.</param>
		/// <param name="p_asOfDate">P as of date.</param>
		public PortfolioVO.PortfolioRiskReturn getAggregateRiskReturn(int p_parentPortfolioID, DateTime p_asOfDate)
		{
			return _portfolioDAO.getAggregateRiskReturn(p_parentPortfolioID, p_asOfDate);
		}
		#endregion // security Group - CRUD + multiCRUD method (related to pairs trading)

		#region - transaction + taxlot (pairs trading / cyrivexl calcuation) - CRUD+ moultiCRUD

		/// <summary>
		/// Does the transaction exist for a particular portfolio?
		/// </summary>
		/// <returns><c>true</c>, if transaction exist was doesed, <c>false</c> otherwise.</returns>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		public bool doesTransactionExist(int p_portfolioID)
		{
			return _portfolioDAO.doesTransactionExist(p_portfolioID);
		}

		/// <summary>
		/// Savings the position.
		/// </summary>
		/// <param name="p_portfolioVO">P portfolio V.</param>
		/// <param name="p_cumulativeStartDate">P cumulative start date.</param>
		public void savePosition(PortfolioVO p_portfolioVO, DateTime p_cumulativeStartDate)
		{
			_positionDAO.savePosition(p_portfolioVO, p_cumulativeStartDate);
		}

			#region - subroutines for restoring transaction

		/// <summary>
		/// Restores positions, then tax lots, then the security list, all as of p_asOfDate. The
		/// security list is built from the position returns that restorePosition puts on the
		/// portfolio.
		/// </summary>
		public void restorePortfolioPosition(PortfolioVO p_pvo, DateTime p_asOfDate)
		{
			restorePosition(p_pvo, p_asOfDate);
			restoreTaxLot(p_pvo, p_asOfDate);
			restoreSecurityList(p_pvo, p_asOfDate);
		}

		private void restorePosition(PortfolioVO p_portfolioVO, DateTime p_asOfDate)
		{
			_positionDAO.restorePosition(p_portfolioVO, p_asOfDate);
		}

		private void restoreTaxLot(PortfolioVO p_portfolioVO, DateTime p_asOfDate)
		{
			_taxLotDAO.restoreTaxLot(p_portfolioVO, p_asOfDate);
		}

		public Beltato.Backend.VO.SecurityVO getSecurity(string p_cusip)
		{
			return _securityDAO.getSecurity(p_cusip);
		}

		public DateTime GetEarliestDateUpdated(StrategyType p_strategyType, string p_region)
		{
			return _equityDAO.GetEarliestDateUpdated(p_strategyType, p_region);
		}

		public DateTime GetLatestDateUpdated(string p_region, AnalysisFrequencyType p_analysisFrequency)
		{
			return _equityDAO.GetLatestDateUpdated(p_region, p_analysisFrequency);
		}

		private void restoreSecurityList(PortfolioVO p_portfolioVO, DateTime p_asOfDate)
		{
			// Only position-return entries dated on or before p_asOfDate are used, and each
			// entry's cusip is looked up again from the database.
			foreach (int i in Enumerable.Range(0, p_portfolioVO.listPositionReturn.Count)
								.Where(i => p_portfolioVO.listPositionReturn[i].asOfDate <= p_asOfDate).ToList())
			{
				Beltato.Backend.VO.SecurityVO __securityVO =
					_securityDAO.getSecurity(p_portfolioVO.listPositionReturn[i].cusip);

				// A result that is not null but has no cusip is taken to mean the ID belongs to a
				// security group, which createSecurityGroup stores with its group ID as the cusip.
				// The group lookup is tried instead.
				if (__securityVO != null && __securityVO.cusip == null)
				{
					__securityVO = _securityDAO.getSecurityGroup(p_portfolioVO.listPositionReturn[i].cusip);
				}
				p_portfolioVO.addSecurityToPortfolio(__securityVO);
			}
		}
		#endregion //- subroutines

		#region - security Group - due to pairs trading
		/// <summary>
		/// Creates the security group.
		/// </summary>
		/// <returns>The security group.</returns>
		/// <param name="p_listSecurityVO">P list security V.</param>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		/// <param name="p_startDate">P start date.</param>
		public SecurityGroupVO createSecurityGroup(List<Beltato.Backend.VO.SecurityVO> p_listSecurityVO,
												   int p_portfolioID,
												   DateTime p_startDate)
		{
			// Group IDs have the form "<portfolioID>-<random non-negative int>", for example
			// "12-483920".
			int __randomNumber = _randomID.Next();
			SecurityGroupVO __securityGroupVO = new SecurityGroupVO();
			string __groupID = p_portfolioID.ToString() + "-" + __randomNumber.ToString();
			__securityGroupVO.groupID = __groupID;
			__securityGroupVO.portfolioID = p_portfolioID;
			// The cusip is set to the group ID so that the group can be looked up and held in
			// portfolio lists the same way a single security is.
			__securityGroupVO.cusip = __groupID;
			__securityGroupVO.businessObjectType = BusinessObjectType.SECURITY_GROUP;
			__securityGroupVO.createDate = p_startDate;

			foreach (Beltato.Backend.VO.SecurityVO __securityVO in p_listSecurityVO)
			{
				__securityGroupVO.addSecurityToGroup(__securityVO);
			}
			return __securityGroupVO;
		}

		/// <summary>
		/// Saves the security group to DB.
		/// </summary>
		/// <param name="p_portfolioID">P portfolio ID.</param>
		/// <param name="p_listSecurityGroupVO">P list security group V.</param>
		public void saveSecurityGroupToDB(int p_portfolioID, List<SecurityGroupVO> p_listSecurityGroupVO)
		{
			_securityDAO.saveSecurityGroup(p_portfolioID, p_listSecurityGroupVO);
		}

		/*
		 * Add the transaction to the transaction table
		 * add the new created taxlot or update an existing taxlot based on the transaction type
		 * add the security to the list to portfolio. Prepare this for the switch in portfolio
		 * Cycle from transaction date to end date adding new data points for each type of data available
		 */
		public void createTransaction(TransactionVO p_transactionVO,
									  PortfolioVO p_portfolioVO,
									  Beltato.Backend.VO.SecurityVO p_securityVO,
									  TimePeriodVO p_timePeriodVO,
									  DateTime p_earliestTransactionDate)
		{
			// The transaction row is written before any tax lot work, keyed by the portfolio's ID.
			_transactionDAO.createTransaction(p_transactionVO, p_portfolioVO.portfolioID);
			TaxLotVO __taxLotVO;
			DateTime __transactionDate = p_transactionVO.dateCreated;
			// Opening trades (OS, OL) create a new tax lot, adjust cash and add the security to
			// the portfolio.
			if ((p_transactionVO.type == TransactionType.OS)
				|| (p_transactionVO.type == TransactionType.OL))
			{
				__taxLotVO = _taxLotDAO.createTaxLot(p_transactionVO);
				p_portfolioVO.addATaxLot(__taxLotVO);
				p_portfolioVO.updateCashPosition(p_transactionVO);
				p_portfolioVO.addSecurityToPortfolio(p_securityVO);
			}
			else
			{
				// Long Close and Short Close
				float __gain = _taxLotDAO.updateTaxLot(p_transactionVO, p_portfolioVO.listTaxLot);
				p_portfolioVO.updateCashPosition(p_transactionVO);
				p_portfolioVO.addGainToCash(__gain);
				// The security leaves the portfolio only when the database shows no open position
				// left for this cusip in this portfolio.
				if (!(_securityDAO.checkAnyMoreOpen(p_transactionVO.cusip, p_portfolioVO.portfolioID)))
				{
					p_portfolioVO.removeSecurityFromPortfolio(p_securityVO.cusip);
				}
			}

			// Finds the first portfolio return dated on or after the transaction, because every
			// return from that point on must be recomputed.
			int index = -1;
			for (int i = 0; i < p_portfolioVO.listReturn.Count; i++)
			{
				if (p_portfolioVO.listReturn[i].asOfDate.Ticks >= p_transactionVO.dateCreated.Ticks)
				{
					index = i;
					break;
				}
			}
			if (index > -1)
			{
				// The paired decrement and increment leave i at index, so each pass removes the
				// entry at index until the list ends just before it.
				for (int i = index; i < p_portfolioVO.listReturn.Count; i--, i++)
				{
					p_portfolioVO.listReturn.RemoveAt(i);
				}
			}

			// If the transaction falls after the period end, no returns are generated. Otherwise
			// the loop runs through each environment date from the transaction date, and the flag
			// is set on the first date at or past the end, so that date is processed once before
			// the loop stops.
			bool __loopBreaker = __transactionDate.Ticks > p_timePeriodVO.currentPeriod.endDate.Ticks;
			while (!__loopBreaker)
			{
				__loopBreaker = __transactionDate.Ticks >= p_timePeriodVO.currentPeriod.endDate.Ticks;
				generatePositionReturn(p_portfolioVO, __transactionDate,
									   p_earliestTransactionDate, p_transactionVO.cusip);
				__transactionDate = p_timePeriodVO.getNextEnvironmentDate(__transactionDate,
																		  p_timePeriodVO.currentPeriod.analysisFrequencyType);
			}
		}

		/*
		 * First generate the Position for the specific date. This process is limited by frequency
		 * Second, generate the portfolio Return for every day
		 */
		public void generatePositionReturn(PortfolioVO p_portfolioVO, DateTime p_asOfDate,
										   DateTime p_earliestTransactionDate, string p_cusip)
		{
			// A position return is generated only while the security is still in the portfolio,
			// which a full close in createTransaction may have undone. The portfolio-level return
			// is computed in every case.
			if (p_portfolioVO.securityList.ContainsKey(p_cusip))
			{
				Beltato.Backend.VO.SecurityVO __securityVO = p_portfolioVO.securityList[p_cusip];
				float __priceGain = _portfolioDAO.getPriceGain(p_portfolioVO, __securityVO.cusip, p_asOfDate);
				p_portfolioVO.generatePositionRiskReturn(__securityVO, p_asOfDate, __priceGain);
			}
			float __priceGainPF = _portfolioDAO.getPriceGain(p_portfolioVO, p_asOfDate);
			p_portfolioVO.calculatePortfolioRiskReturn(p_asOfDate, p_earliestTransactionDate, __priceGainPF);
		}

		/// <summary>
		/// Unlike generatePositionReturn, this recomputes position returns for every security
		/// currently held, unless p_generatePositionReturn is false. The portfolio-level return is
		/// computed in both cases.
		/// </summary>
		public void generatePortfolioRiskReturn(PortfolioVO p_portfolioVO, DateTime p_asOfDate,
												DateTime p_earliestTransactionDate, bool p_generatePositionReturn = true)
		{
			float __priceGain = 0f;
			float __priceGainPF = 0f;
			if (p_generatePositionReturn)
			{
				foreach (Beltato.Backend.VO.SecurityVO _securityVO in p_portfolioVO.securityList.Values)
				{
					__priceGain = _portfolioDAO.getPriceGain(p_portfolioVO, _securityVO.cusip, p_asOfDate);
					p_portfolioVO.generatePositionRiskReturn(_securityVO, p_asOfDate, __priceGain);
				}
			}
			__priceGainPF = _portfolioDAO.getPriceGain(p_portfolioVO, p_asOfDate);
			p_portfolioVO.calculatePortfolioRiskReturn(p_asOfDate, p_earliestTransactionDate, __priceGainPF);
		}
		#region - tax lot - delete pairs trading
		public void deleteTaxLotForLevel(PortfolioVO p_pPVO)
		{
			_taxLotDAO.deleteTaxlotForLevel(p_pPVO);
		}
		#endregion
		#endregion // security Group - due to pairs trading
		#endregion // transaction + taxlot
		#endregion // CRUD + multiCRUD method
		#region - Composite in deciding the target index


		public List<CompositeIndexVO> getCompositeIndexes()
		{
			return _compositeIndexDAO.getCompositeIndexes();
		}

		public void loadCIWeeklyPrices(CompositeIndexVO p_CIVO, DateTime p_start, DateTime p_end)
		{
			_compositeIndexDAO.loadCIWeeklyPrices(p_CIVO, p_start, p_end);
		}
		#endregion // Composite in deciding the target index

		#region - BarChartData which need market data as gainology

		#region // risk & return Clustering

		/// <summary>
		/// Each security becomes a point with risk as x and cumulative return as y, taken from its
		/// risk-return entry at the step that matches p_date.
		/// </summary>
		public List<List<StatsCalculator.sPoint>> getClusters(List<Beltato.Backend.VO.SecurityVO> p_listSecurityVO, DateTime p_date,
												Quantile p_numberOfClusters, GroupSortOrder p_sortOrder)
		{
			int step = 0;
			List<StatsCalculator.sPoint> _points = new List<StatsCalculator.sPoint>();
			for (int i = 0; i < p_listSecurityVO.Count; i++)
			{
				StatsCalculator.sPoint _point = new StatsCalculator.sPoint();
				_point.ID = p_listSecurityVO[i].cusip;
				step = p_listSecurityVO[i].getStepForDateInRiskReturn(p_date);
				_point.x = p_listSecurityVO[i].listSecurityRiskReturn[step].risk;
				_point.y = p_listSecurityVO[i].listSecurityRiskReturn[step].cumulativeReturn;
				_points.Add(_point);
			}
			return StatsCalculator.getClusters(_points, p_numberOfClusters, p_sortOrder);
		}

		/// <summary>
		/// The cusip list sets the number of points, and x and y values are matched to it by index,
		/// so both value lists must be at least as long.
		/// </summary>
		public List<StatsCalculator.sPoint> CreateListsPoints(List<string> p_listSecurityCUSIPs, List<double> p_xValues,
											  List<double> p_yValues)
		{
			List<StatsCalculator.sPoint> _points = new List<StatsCalculator.sPoint>();
			for (int i = 0; i < p_listSecurityCUSIPs.Count; i++)
			{
				StatsCalculator.sPoint _point = new StatsCalculator.sPoint();
				_point.ID = p_listSecurityCUSIPs[i];
				_point.x = p_xValues[i];
				_point.y = p_yValues[i];
				_points.Add(_point);
			}
			return _points;
		}
		#endregion

		/// <summary>
		/// Makes the pairs.
		/// </summary>
		/// <returns>The pairs.</returns>
		/// <param name="p_listSecurityVO">P list security V.</param>
		public List<StatsCalculator.aPair> makePairs(List<Beltato.Backend.VO.SecurityVO> p_listSecurityVO)
		{
			List<int> _indexes = new List<int>();
			for (int i = 0; i < p_listSecurityVO.Count; i++)
			{
				_indexes.Add(i);
			}
			return StatsCalculator.makePairs(_indexes);
		}

		public List<StatsCalculator.aPair> makePairs(List<string> p_listSecurityCUSIPs)
		{
			List<int> _indexes = new List<int>();
			for (int i = 0; i < p_listSecurityCUSIPs.Count; i++)
			{
				_indexes.Add(i);
			}
			return StatsCalculator.makePairs(_indexes);
		}

		public List<StatsCalculator.aPair> makePairs(int p_numberOfEquities)
		{
			List<int> _indexes = new List<int>();
			for (int i = 0; i < p_numberOfEquities; i++)
			{
				_indexes.Add(i);
			}
			return StatsCalculator.makePairs(_indexes);
		}

		/// <summary>
		/// Calculates the pair opening.
		/// </summary>
		/// <returns>The pair opening.</returns>
		/// <param name="p_pairVO">P pair V.</param>
		public float calculatePairOpening(EquityPairVO p_pairVO, TimePeriodVO p_timePeriod, DateTime p_asOfDate)
		{
			float __predictorCR = p_pairVO.predictorVO.listSecurityRiskReturn
											.Find(x => x.asOfDate == p_asOfDate).cumulativeReturn;
			float __predictedCR = p_pairVO.predictedVO.listSecurityRiskReturn
											.Find(x => x.asOfDate == p_asOfDate).cumulativeReturn;
			p_pairVO.initializeSigma(p_timePeriod.currentPeriod.startDate, p_timePeriod.currentPeriod.endDate);
			return p_pairVO.getSigmaVariance(__predictorCR, __predictedCR);
		}

		/// <summary>
		/// Gets the bestf it for return.
		/// </summary>
		/// <returns>The bestf it for return.</returns>
		/// <param name="p_listReturn1">P list return1.</param>
		/// <param name="p_listReturn2">P list return2.</param>
		public StatsCalculator.BestFit getBestFitforReturn(List<float> p_listReturn1, List<float> p_listReturn2 = null)
		{
			// Without a second list, x2 is the position 1, 2, 3…, so the fit is return against
			// time. With a second list shorter than the first, its last value is repeated for the
			// remaining points.
			List<StatsCalculator.rPoint> _returnPoints = new List<StatsCalculator.rPoint>();
			float _index2 = 1f;
			for (int i = 0; i < p_listReturn1.Count; i++)
			{
				StatsCalculator.rPoint _point = new StatsCalculator.rPoint();
				_point.x1 = p_listReturn1[i];
				if (p_listReturn2 != null)
				{
					if (i >= p_listReturn2.Count)
					{
						Debug.Log("THIS IS A SOLUTION FOR MISSING COMPOSITE INDEX ERROR WHILE COMPOSITE INDEX IS NOT IMPLEMENTED");
						_point.x2 = p_listReturn2[p_listReturn2.Count - 1];
					}
					else
					{
						_point.x2 = p_listReturn2[i];
					}
				}
				else
				{
					_point.x2 = _index2;
					_index2++;
				}
				_returnPoints.Add(_point);
			}
			return StatsCalculator.calculateBestFit(_returnPoints);
		}
		#endregion // BarChartData which need market data as gainology

		#region - Additional Method regarding database access (login, refresh, productName)
		/// <summary>
		/// Hands the equity DAO to External so that refreshes run against the same database access.
		/// </summary>
		private void InitializeExternalDataManager()
		{
			External.AInitialize(_equityDAO);
		}
		
		public void StartDataRefreshAsync()
		{
			External.StartDataRefreshAsync();
		}
		
		public void CancelDatabaseRefresh()
		{
			External.CancelDatabaseRefresh();
		}

		/// <summary>
		/// Only MOMENTUM, PAIRS_TRADING, VALUE_INVESTING and ACCRUAL have product names; any other
		/// strategy, AD_HOC included, throws ArgumentOutOfRangeException.
		/// </summary>
		public string GetProductsName(StrategyType p_strategyType)
		{
			switch (p_strategyType)
			{
				case StrategyType.MOMENTUM:
					return "momentum_learn_simulate";
				case StrategyType.PAIRS_TRADING:
					return "pairs_trading_learn_simulate";
				case StrategyType.VALUE_INVESTING:
					return "value_investing_learn_simulate";
				case StrategyType.ACCRUAL:	
					return "accrual_learn_simulate";
				default:
					throw new ArgumentOutOfRangeException("p_strategyType", p_strategyType, null);
			}
		}

		/// <summary>
		/// Returns an empty string for any mode and strategy pair with no feature name. LEARN
		/// covers four strategies, SIMULATE adds AD_HOC, and COMPETE maps only AD_HOC.
		/// </summary>
		public string GetPremiumFeatureName(ModeType p_modeType, StrategyType p_strategyType) 
		{
			if (p_modeType == ModeType.LEARN) 
			{
				switch (p_strategyType) {
				case StrategyType.MOMENTUM:
					return "LEARN_MOMENTUM";
				case StrategyType.PAIRS_TRADING:
					return "LEARN_PAIRS_TRADING";
				case StrategyType.VALUE_INVESTING:
					return "LEARN_VALUE_INVESTING";
				case StrategyType.ACCRUAL:
					return "LEARN_ACCRUAL";
				default:
					break;
				}
			}
			else if (p_modeType == ModeType.SIMULATE) 
			{
				switch (p_strategyType) {
				case StrategyType.AD_HOC:
					return "SIMULATE_AD_HOC";
				case StrategyType.MOMENTUM:
					return "SIMULATE_MOMENTUM";
				case StrategyType.PAIRS_TRADING:
					return "SIMULATE_PAIRS_TRADING";
				case StrategyType.VALUE_INVESTING:
					return "SIMULATE_VALUE_INVESTING";
				case StrategyType.ACCRUAL:
					return "SIMULATE_ACCRUAL";
				default:
					break;
				}
			}
			else if (p_modeType == ModeType.COMPETE) 
			{
				switch (p_strategyType) {
				case StrategyType.AD_HOC:
					return "APPLY_AD_HOC";
				}
			}
			return string.Empty;
		}
		#endregion - Additional Method regarding database access (login, refresh, productName)

		#region - clean up and reset (back up method which can be used to directly clean up)
		/// <summary>
		/// Removes the gain records for this portfolio through the tax lot DAO.
		/// </summary>
		public void clearGainTable(int p_portfolioID)
		{
			_taxLotDAO.clearGainTable(p_portfolioID);
		}

		public void clearTransactionTable(int p_portfolioID)
		{
			_transactionDAO.clearTransactionTable(p_portfolioID);
		}
		#endregion

		/// <summary>
		/// Passes cleanup on to External only; the local connector is closed in OnApplicationQuit.
		/// </summary>
		public void CleanUp()
		{
			External.CleanUp();
		}
		#endregion - Market data and transformative methods - 1) reading from db, 2) Transforming from lists to points and cluster =
	}
}
