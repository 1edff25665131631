using System;
using System.Collections.Generic;
using System.IO;
using Beltato.Backend;
using Beltato.Backend.VO;
using UnityEngine;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>The local database as the start builds and opens it, and a portfolio's trades kept in it by the game's DAOs.</summary>
    public class DataTests
    {
        private const string ALFA = "000000A01";

        [Fact]
        public void TheLocalDatabaseIsKeptForTheSameBundleVersionAndReplacedForAnother()
        {
            TestSupport.FreshEngine();
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                DataManager data = Start();
                Assert.Equal("ALFA", data.getSecurity(ALFA).symbol);
                data.createPortfolio(NewPortfolio());

                data = Restart();
                Assert.True(data.HavePortfolio("player@example.com", StrategyType.MOMENTUM, PortfolioType.GAME));

                // The local copy now carries another bundle's version, as one written by an earlier build.
                using (var command = data.localDB.GetPersistentSqliteConnection().CreateCommand())
                {
                    command.CommandText = "INSERT INTO BeltatoBundleVersionTable (bundleVersion, saveDate) VALUES (@version, @date)";
                    command.Parameters.Add(new Mono.Data.Sqlite.SqliteParameter("@version", "0.9.0.earlier"));
                    command.Parameters.Add(new Mono.Data.Sqlite.SqliteParameter("@date", "2024-01-01"));
                    command.ExecuteNonQuery();
                }
                data = Restart();
                Assert.False(data.HavePortfolio("player@example.com", StrategyType.MOMENTUM, PortfolioType.GAME));
                Assert.Equal("ALFA", data.getSecurity(ALFA).symbol);
            }
            finally { Console.SetOut(console); }
            Assert.DoesNotContain("SqliteException", log.ToString());
        }

        [Fact]
        public void ALongPositionOpenedAndPartlyClosedIsStoredAndReadBackAsTheGameComputesIt()
        {
            DateTime open = new DateTime(2024, 1, 11), close = new DateTime(2024, 1, 19), end = new DateTime(2024, 1, 22);
            var (data, time, portfolio, alfa) = StartTrading(open, end);
            float openPrice = Price(alfa, open), closePrice = Price(alfa, close);

            TransactionVO opening = Trade(data, portfolio, alfa, time, TransactionType.OL, open, 40000f);
            Trade(data, portfolio, alfa, time, TransactionType.CL, close, 20000f);
            data.savePosition(portfolio, open);

            // Half of the lot's book value is closed: its shares at book price, its gain at the closing price.
            float closedShares = 20000f / openPrice, gain = closedShares * (closePrice - openPrice);
            Assert.Equal(gain, data.getPriceGain(portfolio), 1);
            Assert.Equal(100000f - 40000f + 20000f + gain, portfolio.getCurrentCash(), 1);

            var restored = new PortfolioVO { portfolioID = portfolio.portfolioID };
            data.restorePortfolioPosition(restored, end);
            TaxLotVO lot = Assert.Single(restored.listTaxLot);
            Assert.Equal((opening.ID, DirectionType.LONG, openPrice), (lot.transactionID, lot.directionType, lot.bookPrice));
            Assert.Equal(40000f / openPrice - closedShares, lot.shares, 2);
            Assert.Contains(ALFA, restored.securityList.Keys);
            PortfolioVO.PositionRiskReturn position = restored.listPositionReturn.FindLast(p => p.asOfDate == end);
            float unrealized = lot.shares * (Price(alfa, end) - openPrice);
            Assert.Equal(20000f, position.bookValue);
            Assert.Equal(gain, position.cumulativeRealizedGain, 1);
            Assert.Equal(unrealized, position.unrealizedGain, 1);
            Assert.Equal(unrealized / 20000f, position.cumulativeTotalReturn, 4);
        }

        // Two portfolios traded in a period that then runs on to a later end and is recalculated, as the front view
        // recalculates its card's portfolios through BackendBusinessObjectData: each gets a return for every date
        // of the new period, with its own trade's gain.
        [Fact]
        public void EachPortfolioRecalculatedForAPeriodRunOnToALaterEndGetsItsOwnReturns()
        {
            TestSupport.FreshEngine();
            DataManager data = Start();
            DateTime open = new DateTime(2024, 1, 11), traded = new DateTime(2024, 1, 16), end = new DateTime(2024, 1, 22);
            TimePeriodVO time = data.GetDefaultTimePeriod(ModeType.LEARN, StrategyType.MOMENTUM, new List<AnalysisFrequencyType> { AnalysisFrequencyType.DAILY }, "NA", 1, 1);
            time.SetEarliestAndLatestDates(open, end, AnalysisFrequencyType.DAILY);
            time.SetCurrentPeriod(open, end, TimePeriodType.ANALYSIS, AnalysisFrequencyType.DAILY);
            var alfa = (PredefinedSecurityVO)data.getSecurity(ALFA);
            data.loadPriceData(new List<PredefinedSecurityVO> { alfa }, time);
            time.SetCurrentPeriod(open, traded, TimePeriodType.ANALYSIS, AnalysisFrequencyType.DAILY);

            var backend = new BackendBusinessObjectData();
            backend.AInitialize();
            var earliest = new Dictionary<string, DateTime>();
            var portfolios = new List<PortfolioVO> { NewPortfolio(), NewPortfolio() };
            float[] values = { 40000f, 20000f };
            for (int i = 0; i < portfolios.Count; i++)
            {
                data.createPortfolio(portfolios[i]);
                Trade(data, portfolios[i], alfa, time, TransactionType.OL, open, values[i]);
                data.savePosition(portfolios[i], open);
                earliest.Add(portfolios[i].portfolioID.ToString(), open);
                backend.AddBusinessObjectVO(BusinessObject.BusinessObjectType.PORTFOLIO, portfolios[i]);
            }
            time.SetCurrentPeriod(open, end, TimePeriodType.ANALYSIS, AnalysisFrequencyType.DAILY);
            bool done = false;
            backend.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, new Dictionary<TimePeriodType, TimePeriodVO> { { TimePeriodType.ANALYSIS, time } }, new List<DataRequestType>(), () => done = true, earliest);

            Assert.True(done);
            int dates = time.dictListEnvironmentDates[AnalysisFrequencyType.DAILY].Count;
            for (int i = 0; i < portfolios.Count; i++)
            {
                Assert.Equal(dates, portfolios[i].listReturn.Count);
                float gain = values[i] / Price(alfa, open) * (Price(alfa, end) - Price(alfa, open));
                Assert.Equal(gain / 100000f, portfolios[i].listReturn[dates - 1].cumulativeTotalReturn, 4);
            }
        }

        // A long position of two shares closed down to its last share: the share is still open, so the security stays in the portfolio.
        [Fact]
        public void APositionClosedDownToItsLastShareStaysInThePortfolio()
        {
            DateTime open = new DateTime(2024, 1, 11), close = new DateTime(2024, 1, 19), end = new DateTime(2024, 1, 22);
            var (data, time, portfolio, alfa) = StartTrading(open, end);
            float openPrice = Price(alfa, open);

            Trade(data, portfolio, alfa, time, TransactionType.OL, open, 2 * openPrice);
            Trade(data, portfolio, alfa, time, TransactionType.CL, close, openPrice);

            Assert.Contains(ALFA, portfolio.securityList.Keys);
        }

        // 40000 of the 100000 put in ALFA: the portfolio is still worth its cash, the position's cost and the position's gain.
        [Fact]
        public void APortfolioWithCashInAPositionIsWorthItsCashThePositionsCostAndItsGain()
        {
            DateTime open = new DateTime(2024, 1, 11), end = new DateTime(2024, 1, 22);
            var (data, time, portfolio, alfa) = StartTrading(open, end);

            Trade(data, portfolio, alfa, time, TransactionType.OL, open, 40000f);

            float gain = 40000f / Price(alfa, open) * (Price(alfa, end) - Price(alfa, open));
            Assert.Equal(100000f + gain, portfolio.getCurrentMarketCap(), 1);
        }

        [Fact]
        public void AnEquityInitializedFromItsValueObjectIsAnEquity()
        {
            DateTime open = new DateTime(2024, 1, 11), end = new DateTime(2024, 1, 22);
            var (_, time, _, alfa) = StartTrading(open, end);
            var security = new PredefinedSecuritySerializedData();

            security.InitializeData(time, new List<DataRequestType>(), DataContainerType.VALUE_OBJECT, alfa);

            Assert.Equal(Security.SecurityType.EQUITY, security.securityType);
        }

        // A period set to start on a Saturday, which has no trade date, starts on the Monday after it.
        [Fact]
        public void APeriodStartingOnADayWithoutTradesStartsOnTheNextTradeDate()
        {
            TestSupport.FreshEngine();
            DataManager data = Start();
            TimePeriodVO time = data.GetDefaultTimePeriod(ModeType.LEARN, StrategyType.MOMENTUM, new List<AnalysisFrequencyType> { AnalysisFrequencyType.DAILY }, "NA", 1, 1);
            time.SetEarliestAndLatestDates(new DateTime(2024, 1, 11), new DateTime(2024, 1, 22), AnalysisFrequencyType.DAILY);

            time.SetCurrentPeriod(new DateTime(2024, 1, 13), new DateTime(2024, 1, 22), TimePeriodType.ANALYSIS, AnalysisFrequencyType.DAILY);

            Assert.Equal(new DateTime(2024, 1, 15), time.getDateForStepInPeriod(0));
        }

        // A period set to end on a Saturday ends on the Friday before it: a security's data for it has a step for each trade date from Thursday 11 to Friday 19.
        [Fact]
        public void APeriodEndingOnADayWithoutTradesEndsOnTheTradeDateBeforeIt()
        {
            var (_, time, _, alfa) = StartTrading(new DateTime(2024, 1, 11), new DateTime(2024, 1, 22));
            time.SetCurrentPeriod(new DateTime(2024, 1, 11), new DateTime(2024, 1, 20), TimePeriodType.ANALYSIS, AnalysisFrequencyType.DAILY);
            var security = new PredefinedSecuritySerializedData();

            security.InitializeData(time, new List<DataRequestType>(), DataContainerType.VALUE_OBJECT, alfa);

            Assert.Equal(7, security.listExistInStep.Count);
        }

        // 40000 long in ALFA, then 40000 short in it: on the short's day the long and short book values cancel, and the
        // position's cumulative return is zero rather than a division by that zero book value.
        [Fact]
        public void APositionWhoseLongAndShortBookValuesCancelHasACumulativeReturnOfZero()
        {
            DateTime open = new DateTime(2024, 1, 11), shorted = new DateTime(2024, 1, 19), end = new DateTime(2024, 1, 22);
            var (data, time, portfolio, alfa) = StartTrading(open, end);

            Trade(data, portfolio, alfa, time, TransactionType.OL, open, 40000f);
            Trade(data, portfolio, alfa, time, TransactionType.OS, shorted, 40000f);

            PortfolioVO.PositionRiskReturn position = portfolio.listPositionReturn.FindLast(p => p.asOfDate == shorted);
            Assert.Equal((0f, 0f), (position.bookValue, position.cumulativeTotalReturn));
        }

        // A portfolio whose returns do not move with the benchmark (a fit with a slope of zero) has a Treynor ratio of zero, as
        // a Sharpe ratio with no risk is zero, rather than a division by that zero slope.
        [Fact]
        public void APortfolioWithAZeroBetaHasATreynorRatioOfZero()
        {
            DateTime open = new DateTime(2024, 1, 11), end = new DateTime(2024, 1, 22);
            var (data, time, portfolio, alfa) = StartTrading(open, end);
            Trade(data, portfolio, alfa, time, TransactionType.OL, open, 40000f);

            Assert.Equal(0f, portfolio.getTreynorRatio(StatsCalculator.BestFit.linear, time, 3));
        }

        // Three trades recorded a day apart: the one next from a day before them all is the first one recorded.
        [Fact]
        public void TheNextTransactionFromADateIsTheFirstOneRecordedFromIt()
        {
            TestSupport.FreshEngine();
            var connection = Start().localDB.GetPersistentSqliteConnection();
            var transactions = new TransactionDAO(connection);
            foreach (TransactionType type in new[] { TransactionType.OL, TransactionType.CL, TransactionType.OS })
                transactions.createTransaction(new TransactionVO { type = type, cusip = ALFA, dateCreated = new DateTime(2024, 1, 11), price = 10f, txnValue = 100f }, 77);
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE 'Transaction' SET lastUpdate = datetime('2024-01-01 10:00:00', '+' || ID || ' days') WHERE portfolioID = 77";
                command.ExecuteNonQuery();
            }

            Assert.Equal(TransactionType.OL, transactions.getTransaction(77, ALFA, ListPosition.NEXT, new DateTime(2024, 1, 1)).type);
        }

        /// <summary>The start's own steps: the shipped database built from the dump and encrypted (player/Program.cs), then DataManager as StarterScene makes it.</summary>
        private static DataManager Start()
        {
            if (!File.Exists(DatabaseUtils.DB_STREAMING_ASSETS))
            {
                Assert.Equal("", LocalConnector.CreateStreamingAssetsDB());
                SecureFile.Encrypt(DatabaseUtils.DB_STREAMING_ASSETS, DatabaseUtils.DB_STREAMING_ASSETS);
            }
            var data = new GameObject("DataManager", typeof(DataManager)).GetComponent<DataManager>();
            data.AInitialize();
            return data;
        }

        /// <summary>Quits the game (OnApplicationQuit encrypts the local copy) and starts it again in the same folders.</summary>
        private static DataManager Restart()
        {
            Application.Quit();
            EngineLoop.RunFrame();
            EngineLoop.Reset();
            return Start();
        }

        /// <summary>The start, a LEARN Momentum trading period from p_open to p_end, a new portfolio and ALFA's prices loaded for the period.</summary>
        private static (DataManager data, TimePeriodVO time, PortfolioVO portfolio, PredefinedSecurityVO alfa) StartTrading(DateTime p_open, DateTime p_end)
        {
            TestSupport.FreshEngine();
            DataManager data = Start();
            TimePeriodVO time = data.GetDefaultTimePeriod(ModeType.LEARN, StrategyType.MOMENTUM, new List<AnalysisFrequencyType> { AnalysisFrequencyType.DAILY }, "NA", 1, 1);
            time.SetEarliestAndLatestDates(p_open, p_end, AnalysisFrequencyType.DAILY);
            time.SetCurrentPeriod(p_open, p_end, TimePeriodType.TRADING, AnalysisFrequencyType.DAILY);
            PortfolioVO portfolio = NewPortfolio();
            data.createPortfolio(portfolio);
            var alfa = (PredefinedSecurityVO)data.getSecurity(ALFA);
            data.loadPriceData(new List<PredefinedSecurityVO> { alfa }, time);
            return (data, time, portfolio, alfa);
        }

        private static PortfolioVO NewPortfolio()
        {
            var portfolio = new PortfolioVO { userID = "player@example.com", portfolioType = PortfolioType.GAME, investmentStrategy = StrategyType.MOMENTUM, playMode = ModeType.LEARN, initialCash = 100000f };
            portfolio.setCurrentCash(portfolio.initialCash);
            return portfolio;
        }

        private static float Price(SecurityVO p_security, DateTime p_date)
        {
            return p_security.priceDataHistory.Find(p => p.date == p_date).adjustedPrice;
        }

        /// <summary>A trade as the front view records it (FrontView's old-api branch): the value in book terms, the day's price.</summary>
        private static TransactionVO Trade(DataManager p_data, PortfolioVO p_portfolio, SecurityVO p_security, TimePeriodVO p_time, TransactionType p_type, DateTime p_date, float p_value)
        {
            var transaction = new TransactionVO { type = p_type, cusip = p_security.cusip, dateCreated = p_date, price = Price(p_security, p_date), txnValue = p_value, portfolioID = p_portfolio.portfolioID };
            p_data.createTransaction(transaction, p_portfolio, p_security, p_time, p_time.currentPeriod.startDate);
            return transaction;
        }
    }
}
