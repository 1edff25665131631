/*
 * A security whose price, balance sheet and income statement histories are filled from outside,
 * plus weekly return and risk calculation. Statements are kept as one per YYYYQ quarter, holding
 * the latest report. The date lookups walk the lists in stored order and treat that order as
 * ascending asOfDate. calculateReturns rebuilds the inherited listSecurityRiskReturn and
 * _listPeriodicReturn, which SecurityVO's min/max scan and date lookups then read.
 */
using System;
using System.Collections.Generic;

namespace Beltato.Backend.VO
{
    [System.Serializable]
    public class PredefinedSecurityVO : SecurityVO
    {
        /// <summary>
        /// The base constructor creates only the risk/return list, so the history lists and the
        /// periodic-return buffer are created here; the add and lookup methods would otherwise hit
        /// null.
        /// </summary>
        public PredefinedSecurityVO() 
        {
            priceDataHistory = new List<PriceData>();
            balanceSheetHistory = new List<BalanceSheetVO>();
            incomeStatementHistory = new List<IncomeStatementVO>();
            _listPeriodicReturn = new List<float>();
        }

        /// <summary>
        /// Keeps at most one balance sheet per YYYYQ. A new quarter is appended to the end. A
        /// repeat quarter replaces the stored entry in place only if its reportDate is strictly
        /// later; an equal or earlier report is dropped. Appending keeps insertion order, which
        /// getBalanceSheet relies on being ascending by asOfDate.
        /// </summary>
        public void addBalanceSheet(BalanceSheetVO p_balVO)
        {
            BalanceSheetVO bal = balanceSheetHistory.Find(delegate (BalanceSheetVO x) { return x.YYYYQ == p_balVO.YYYYQ; });

            if (bal == null)
            {
                balanceSheetHistory.Add(p_balVO);
            }
            else if (bal.reportDate.Ticks < p_balVO.reportDate.Ticks)
            {
                //Update it since we keep latest
                balanceSheetHistory[(balanceSheetHistory.IndexOf(bal))] = p_balVO;
            }
        }

        /// <summary>
        /// Same one-per-quarter rule as addBalanceSheet, applied to income statements: a strictly
        /// later reportDate replaces the entry in place, and anything else for an existing quarter
        /// is ignored.
        /// </summary>
        public void addIncomeStatement(IncomeStatementVO p_incVO)
        {
            IncomeStatementVO inc = incomeStatementHistory.Find(delegate (IncomeStatementVO x) { return x.YYYYQ == p_incVO.YYYYQ; });

            if (inc == null)
            {
                incomeStatementHistory.Add(p_incVO);
            }
            else if (inc.reportDate.Ticks < p_incVO.reportDate.Ticks)
            {
                //Update it since its latest report.
                incomeStatementHistory[(incomeStatementHistory.IndexOf(inc))] = p_incVO;
            }
        }

        /// <summary>
        /// Market cap is derived as shares outstanding times close price, e.g. 1,000,000 shares at
        /// 25.5 gives 25,500,000. adjustedReturn stays 0.
        /// </summary>
        public void addPriceData(DateTime p_date, float p_closePrice, float p_sharesOutstanding, float p_adjustedPrice, float p_volume)
        {
            SecurityVO.PriceData priceData = new SecurityVO.PriceData();
            priceData.closePrice = p_closePrice;
            priceData.sharesOutstanding = p_sharesOutstanding;
            priceData.date = p_date;
            priceData.adjustedPrice = p_adjustedPrice;
            priceData.volume = p_volume;
            priceData.marketCap = p_sharesOutstanding * p_closePrice;

            priceDataHistory.Add(priceData);
        }

        /// <summary>
        /// This overload sets no shares, adjusted price or market cap, so these stay 0.
        /// getMarketCap and getEPRatio therefore yield 0 for rows added this way.
        /// </summary>
        public void addPriceData(DateTime p_date, float p_closePrice, float p_adjustedReturn, float p_volume)
        {
            SecurityVO.PriceData priceData = new SecurityVO.PriceData();
            priceData.closePrice = p_closePrice;
            priceData.date = p_date;
            priceData.adjustedReturn = p_adjustedReturn;
            priceData.volume = p_volume;

            priceDataHistory.Add(priceData);
        }

        /// <summary>
        /// Start and end are matched by exact DateTime equality, time of day included. If neither
        /// is found, the method returns and leaves the previous results in place. A missing start
        /// falls back to the first row, and a missing end to the last. Only WEEKLY produces
        /// results; any other frequency only logs, leaving the lists as they were.
        /// </summary>
        public override void calculateReturns(DateTime p_startDate, DateTime p_endDate, AnalysisFrequencyType p_analysisFrequency)
        {
            int baseDateStep = priceDataHistory.FindIndex(delegate (SecurityVO.PriceData x) { return x.date == p_startDate; });
            int endDateStep = priceDataHistory.FindIndex(delegate (SecurityVO.PriceData x) { return x.date == p_endDate; });

            if (baseDateStep < 0 && endDateStep < 0)
            {
                return;
            }

            if (baseDateStep < 0)
            {
                baseDateStep = 0;
            }

            if (endDateStep < 0)
            {
                endDateStep = priceDataHistory.Count - 1;
            }

            //We will only have a weekly analysis frequency, since ETFs, etc. we add will not have data daily.
            if (p_analysisFrequency == AnalysisFrequencyType.WEEKLY)
			{
                float cumulativeReturn = 0f;
                // Both lists are cleared so that index i - baseDateStep - 1 in
                // listSecurityRiskReturn is the previous row of this run.
                _listPeriodicReturn.Clear();
                listSecurityRiskReturn.Clear();
                int j = 0;

                //(Adjusted Price - Base Adjusted Price)/ Base Adjusted Price
                for (int i = baseDateStep; i <= endDateStep; i++)
                {
                    SecurityVO.SecurityRiskReturn secRiskReturn = new SecurityVO.SecurityRiskReturn();

                    secRiskReturn.asOfDate = priceDataHistory[i].date;
                    if (i > baseDateStep)
                    {
                        // Cumulative return is measured against the base row's adjusted price:
                        // base 50 and current 55 give (55 - 50) / 50 = 0.1.
                        cumulativeReturn = priceDataHistory[i].adjustedPrice - priceDataHistory[baseDateStep].adjustedPrice;
                        secRiskReturn.cumulativeReturn = cumulativeReturn / priceDataHistory[baseDateStep].adjustedPrice;

                        //We must also calculate the periodic return of the security
                        //So, substraction that which was calculated previously
                        secRiskReturn.periodicReturn = (1 + secRiskReturn.cumulativeReturn)/(1 + listSecurityRiskReturn[i - baseDateStep - 1].cumulativeReturn) - 1;
                    }
                    else
                    {
                        // The base row starts both series at zero.
                        secRiskReturn.cumulativeReturn = 0f;
                        secRiskReturn.periodicReturn = 0f;
                    }
                    j++;
                    double riskStandardDev = 0;
                    // Risk is StatsCalculator.ComputeSTDEVP over every periodic return in this run
                    // so far, the base row's zero included. Only a run that starts at history
                    // index 0 takes the else branch. There, risk for that first row is set to 0
                    // directly instead of being computed.
                    if (i > 0)
                    {
                        _listPeriodicReturn.Add(secRiskReturn.periodicReturn);
                        riskStandardDev = StatsCalculator.ComputeSTDEVP(_listPeriodicReturn);
                    }
                    else
                    {
                        _listPeriodicReturn.Add(secRiskReturn.periodicReturn);
                        riskStandardDev = 0;
                    }

                    secRiskReturn.risk = riskStandardDev;

                    listSecurityRiskReturn.Add(secRiskReturn);
                }
			}
			else
			{
                UnityEngine.Debug.Log("EquityVO:;calculateReturns incorrect analysis frequencyType");
			}
        }


        //Gets the balance sheet as of the input date -- the latest balance sheet value reported in the database as of the input date (price data).
        public BalanceSheetVO getBalanceSheet(DateTime p_date)
        {
            // Walks forward while p_date is on or after each asOfDate, then steps back one. This
            // returns the latest sheet dated on or before p_date, e.g. asOfDates A < B < C with
            // p_date between B and C stops at position 2 and returns B. It returns null when the
            // list is empty or p_date precedes the first sheet. The result is only correct if the
            // list is ascending by asOfDate.
            int position = 0;
            BalanceSheetVO balanceSheet = null;

            if (balanceSheetHistory.Count > 0 && p_date >= balanceSheetHistory[position].asOfDate)
            {
                position++;
                while (position < balanceSheetHistory.Count && p_date >= balanceSheetHistory[position].asOfDate)
                {
                    position++;
                }

                balanceSheet = balanceSheetHistory[position - 1];
            }

            return balanceSheet;
        }

        //Gets the income statement as of the input date -- the latest income statement value reported in the database.
        public IncomeStatementVO getIncomeStatement(DateTime p_date)
        {
            // Same forward walk as getBalanceSheet: the latest statement dated on or before
            // p_date, or null when the list is empty or p_date is earlier than all of them.
            int position = 0;
            IncomeStatementVO incomeStatement = null;

            if (incomeStatementHistory.Count > 0 && p_date >= incomeStatementHistory[position].asOfDate)
            {
                position++;
                while (position < incomeStatementHistory.Count && p_date >= incomeStatementHistory[position].asOfDate)
                {
                    position++;
                }

                incomeStatement = incomeStatementHistory[position - 1];
            }

            return incomeStatement;
        }

        //Use when date is sunday
        public float getEPRatio(DateTime p_asOfDate)
        {
            // Sums totalNetIncome over the latest statement dated on or before p_asOfDate and up
            // to three statements stored before it. It then divides by the market cap of the last
            // price row dated on or before that date. For example, incomes 10, 12, 11 and 13 total
            // 46, and a market cap of 920 gives 0.05. The ratio stays 0 with no statements, no
            // matching price row, or a market cap that is not positive.
            float totalEarnings = 0f;
            float epratio = 0f;

            if (incomeStatementHistory.Count > 0)
            {
                int lastReportedIncomeStatementIndex = incomeStatementHistory.FindLastIndex(delegate (IncomeStatementVO c) { return c.asOfDate <= p_asOfDate; });
                int priceDataMonday = priceDataHistory.FindLastIndex(delegate (SecurityVO.PriceData c) { return c.date <= p_asOfDate; });

                //We want to get total earnigns based on the last trailing 4 quarters as reported.
                if (lastReportedIncomeStatementIndex >= 0)
                {
                    // The i >= 0 bound means that with fewer than four earlier statements, only
                    // the ones that exist are summed.
                    for (int i = lastReportedIncomeStatementIndex; i >= 0 && i >= (lastReportedIncomeStatementIndex - 3); i--)
                    {
                        totalEarnings = totalEarnings + incomeStatementHistory[i].totalNetIncome;
                    }
                }

                if (priceDataMonday >= 0 && priceDataHistory[priceDataMonday].marketCap > 0)
                {
                    epratio = totalEarnings / priceDataHistory[priceDataMonday].marketCap;
                }
            }

            return epratio;
        }

        //Use when date is sunday
        public float getTotaleEarnings(DateTime p_asOfDate)
        {
            // The same trailing sum as getEPRatio without dividing by market cap; 0 when no
            // statement is dated on or before p_asOfDate.
            float totaleEarnings = 0f;

            if (incomeStatementHistory.Count > 0)
            {
                int lastReportedIncomeStatementIndex = incomeStatementHistory.FindLastIndex(delegate (IncomeStatementVO c) { return c.asOfDate <= p_asOfDate; });

                //We want to get total earnigns based on the last trailing 4 quarters as reported.
                if (lastReportedIncomeStatementIndex >= 0)
                {
                    for (int i = lastReportedIncomeStatementIndex; i >= 0 && i >= (lastReportedIncomeStatementIndex - 3); i--)
                    {
                        totaleEarnings = totaleEarnings + incomeStatementHistory[i].totalNetIncome;
                    }
                }
            }

            return totaleEarnings;
        }

        public override float getMarketCap(DateTime p_date)
        {
            // Needs an exact date match in priceDataHistory; with none, or when the row was added
            // without shares outstanding, the result is 0.
            float marketCap = 0f;
            int foundDate = getStepForDateInPriceData(p_date);
            if (foundDate >= 0)
            {
                marketCap = priceDataHistory[foundDate].marketCap;
            }

            return marketCap;
        }
    }
}
