/*
 * Abstract base for a security: its descriptive fields, the history lists, and the per-date
 * risk/return series that subclasses build in calculateReturns. getMinMaxRiskReturn scans that
 * series into a private _minMaxRiskReturn, so it reflects only the most recent calculateReturns
 * run. Every min/max helper returns -1 for an empty series. The constructor creates only the
 * risk/return list and the min/max holder; subclasses must create the history lists and
 * _listPeriodicReturn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato.Backend.VO
{
    [System.Serializable]
    public abstract class SecurityVO
    {
        public string cusip;
        public string symbol;
        public string companyName;
        public string displaySymbol;
        public string colorHex;
        public string assetClass;
        public string sector;
        public int maxAnalysisFrequency;
        public string securityType;
        public DateTime effectiveStartDate;
        public DateTime effectiveEndDate;
        public string marketCapType; //market cap from imported exchanges

        public MarketType marketType;

        /// <summary>
        /// Filled only by getMinMaxRiskReturn.
        /// </summary>
        private MinMaxRiskReturn _minMaxRiskReturn;
        public List<SecurityRiskReturn> listSecurityRiskReturn;
        /// <summary>
        /// Periodic returns of the current calculation, in row order; the risk standard deviation
        /// for each row is computed over it.
        /// </summary>
        protected List<float> _listPeriodicReturn;
        public List<BalanceSheetVO> balanceSheetHistory;
        public List<IncomeStatementVO> incomeStatementHistory;
        public List<PriceData> priceDataHistory;
        public BusinessObjectType businessObjectType;
        public CurrencyType localCurrency;
        public CountryCode countryCode;
        /// <summary>
        /// Starts true for every new instance.
        /// </summary>
        public bool isOnEffectivePeriod = true;

        /// <summary>
        /// The history lists stay null here, which is why getStepForDateInPriceData checks
        /// priceDataHistory for null.
        /// </summary>
        public SecurityVO()
        {
            listSecurityRiskReturn = new List<SecurityRiskReturn>();
            _minMaxRiskReturn = new MinMaxRiskReturn();
        }

        /// <summary>
        /// One dated price row. Which fields are filled depends on the PredefinedSecurityVO
        /// overload that built it; marketCap is set only by the overload that receives shares
        /// outstanding.
        /// </summary>
        public class PriceData
        {
            public string cusip;
            public string symbol;
            public float closePrice;
            public float sharesOutstanding;
            public DateTime date;
            public float adjustedPrice;
            public float volume;
            public float marketCap;
            public float adjustedReturn;
            public double adjustedVolume;
            public string countryCode;
        }

        /// <summary>
        /// One row of calculateReturns output: cumulativeReturn since the base date, periodicReturn
        /// against the previous row, and risk as the population standard deviation of periodic
        /// returns up to this row.
        /// </summary>
        public class SecurityRiskReturn
        {
            public DateTime asOfDate;
            public float cumulativeReturn;
            public float periodicReturn;
            public double risk;

            public void DebugValues()
            {
                UnityEngine.Debug.Log("asOfDate: " + asOfDate);
                UnityEngine.Debug.Log("cumulativeReturn: " + cumulativeReturn);
                UnityEngine.Debug.Log("periodicReturn: " + periodicReturn);
                UnityEngine.Debug.Log("risk: " + risk);
            }
        }

        public class MinMaxRiskReturn
        {
            public float minCumulativeReturn;
            public float maxCumulativeReturn;
            public float minPeriodicReturn;
            public float maxPeriodicReturn;
            public double maxRisk;
            public double minRisk;
        }

        /// <summary>
        /// Joins the descriptive fields with "/ " separators.
        /// </summary>
        public override string ToString()
        {
            return string.Format("cusip: " + cusip + "/ symbol: " + symbol + "/ companyName: " + companyName + "/ assetClass: " + assetClass + "/ sector: " + sector + "/ maxAnalysisFrequency: " + maxAnalysisFrequency);
        }

        public abstract void calculateReturns(DateTime p_startDate, DateTime p_endDate, AnalysisFrequencyType p_analysisFrequency);
        public abstract float getMarketCap(DateTime p_startDate);

        /// <summary>
        /// Exact DateTime equality against asOfDate; -1 when no row has that date.
        /// </summary>
        public int getStepForDateInRiskReturn(DateTime p_date)
        {
            return listSecurityRiskReturn.FindIndex(delegate (SecurityVO.SecurityRiskReturn x) { return x.asOfDate == p_date; });
        }

        /// <summary>
        /// Runs six full scans of listSecurityRiskReturn. With an empty list every bound is -1,
        /// which cannot be told apart from a real -1 value such as a -100% cumulative return.
        /// </summary>
        public void getMinMaxRiskReturn()
        {
            _minMaxRiskReturn.maxRisk = GetMaxRiskFromListSecurityRiskReturn();
            _minMaxRiskReturn.minRisk = GetMinRiskFromListSecurityRiskReturn();
            _minMaxRiskReturn.maxCumulativeReturn = GetMaxCumulativeReturnFromListSecurityRiskReturn();
            _minMaxRiskReturn.minCumulativeReturn = GetMinCumulativeReturnFromListSecurityRiskReturn();
            _minMaxRiskReturn.maxPeriodicReturn = GetMaxPeriodicReturnFromListSecurityRiskReturn();
            _minMaxRiskReturn.minPeriodicReturn = GetMinPeriodicReturnFromListSecurityRiskReturn();
        }

        /// <summary>
        /// Starts from the first row's risk and keeps the larger value on each later row; -1 for an
        /// empty list.
        /// </summary>
        private double GetMaxRiskFromListSecurityRiskReturn()
        {
            if (listSecurityRiskReturn.Count > 0)
            {
                double ultimaRiskReturn = listSecurityRiskReturn[0].risk;
                for (int i = 1; i < listSecurityRiskReturn.Count; i++)
                {
                    if (listSecurityRiskReturn[i].risk > ultimaRiskReturn)
                    {
                        ultimaRiskReturn = listSecurityRiskReturn[i].risk;
                    }
                }
                return ultimaRiskReturn;
            }

            return -1;
        }

        private double GetMinRiskFromListSecurityRiskReturn()
        {
            if (listSecurityRiskReturn.Count > 0)
            {
                double ultimaRiskReturn = listSecurityRiskReturn[0].risk;
                for (int i = 1; i < listSecurityRiskReturn.Count; i++)
                {
                    if (listSecurityRiskReturn[i].risk < ultimaRiskReturn)
                    {
                        ultimaRiskReturn = listSecurityRiskReturn[i].risk;
                    }
                }
                return ultimaRiskReturn;
            }

            return -1;
        }

        /// <summary>
        /// Both sign branches make the same comparison, so the result is the ordinary maximum:
        /// 0.02, -0.05, 0.1 gives 0.1.
        /// </summary>
        private float GetMaxCumulativeReturnFromListSecurityRiskReturn()
        {
            if (listSecurityRiskReturn.Count > 0)
            {
                float ultimaRiskReturn = listSecurityRiskReturn[0].cumulativeReturn;
                for (int i = 1; i < listSecurityRiskReturn.Count; i++)
                {
                    if (listSecurityRiskReturn[i].cumulativeReturn >= 0)
                    {
                        if(listSecurityRiskReturn[i].cumulativeReturn > ultimaRiskReturn)
                        {
                            ultimaRiskReturn = listSecurityRiskReturn[i].cumulativeReturn;
                        }
                    }
                    else
                    {
                        if (listSecurityRiskReturn[i].cumulativeReturn > ultimaRiskReturn)
                        {
                            ultimaRiskReturn = listSecurityRiskReturn[i].cumulativeReturn;
                        }
                    }
                }
                return ultimaRiskReturn;
            }

            return -1;
        }

        private float GetMinCumulativeReturnFromListSecurityRiskReturn()
        {
            if (listSecurityRiskReturn.Count > 0)
            {
                float ultimaRiskReturn = listSecurityRiskReturn[0].cumulativeReturn;
                for (int i = 1; i < listSecurityRiskReturn.Count; i++)
                {
                    if (listSecurityRiskReturn[i].cumulativeReturn < ultimaRiskReturn)
                    {
                        ultimaRiskReturn = listSecurityRiskReturn[i].cumulativeReturn;
                    }
                }
                return ultimaRiskReturn;
            }

            return -1;
        }

        /// <summary>
        /// As with the cumulative maximum, both branches compare the same way and the plain maximum
        /// periodic return is returned.
        /// </summary>
        private float GetMaxPeriodicReturnFromListSecurityRiskReturn()
        {
            if (listSecurityRiskReturn.Count > 0)
            {
                float ultimaRiskReturn = listSecurityRiskReturn[0].periodicReturn;
                for (int i = 1; i < listSecurityRiskReturn.Count; i++)
                {
                    if (listSecurityRiskReturn[i].periodicReturn >= 0)
                    {
                        if (listSecurityRiskReturn[i].periodicReturn > ultimaRiskReturn)
                        {
                            ultimaRiskReturn = listSecurityRiskReturn[i].periodicReturn;
                        }
                    }
                    else
                    {
                        if (listSecurityRiskReturn[i].periodicReturn > ultimaRiskReturn)
                        {
                            ultimaRiskReturn = listSecurityRiskReturn[i].periodicReturn;
                        }
                    }
                }
                return ultimaRiskReturn;
            }

            return -1;
        }

        /// <summary>
        /// Returns -1 both when the history list is null and when no row has exactly p_date.
        /// </summary>
        public int getStepForDateInPriceData(DateTime p_date)
        {
            int step = -1;
            if(priceDataHistory != null)
            {
                step = priceDataHistory.FindIndex(delegate (SecurityVO.PriceData x) { return x.date == p_date; });
            }

            return step;
        }

        /// <summary>
        /// Linear scan for the smallest periodic return, seeded from the first row; -1 for an empty
        /// list.
        /// </summary>
        private float GetMinPeriodicReturnFromListSecurityRiskReturn()
        {
            if (listSecurityRiskReturn.Count > 0)
            {
                float ultimaRiskReturn = listSecurityRiskReturn[0].periodicReturn;
                for (int i = 1; i < listSecurityRiskReturn.Count; i++)
                {
                    if (listSecurityRiskReturn[i].periodicReturn < ultimaRiskReturn)
                    {
                        ultimaRiskReturn = listSecurityRiskReturn[i].periodicReturn;
                    }
                }
                return ultimaRiskReturn;
            }

            return -1;
        }
    }
}
