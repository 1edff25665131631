/*
 * Per-position data behind a Position: identity fields plus per-step lists of book value, gains
 * and direction. These lists stay index-aligned with the inherited listExistInStep, listRisk and
 * listReturn. InitializeData fills the identity from either a value-object argument array or a
 * pagination object. RecalculateData rebuilds the lists from a risk-return dictionary over the
 * whole period, or from page data over the current page. ModifyData and CloseLatestDate then edit
 * only the last step in place, and Clone copies the lists so a copy doesn't share them.
 */
using System;
using System.Collections.Generic;

namespace Beltato
{
    public class PositionSerializedData : BusinessObjectSerializedData
    {
        public string portfolioID;
        public string cusip;
        public string symbol;

        public DirectionType inceptionPositionType;
        public Dictionary<DateTime, PortfolioVO.PositionRiskReturn> dictPositionRiskReturn;

        public List<float> listCumulativeTotalGain;
        public List<float> listUnrealizedGain;
        public List<float> listBookValue;

        public List<DirectionType> listPositionType;

        /// <summary>
        /// For VALUE_OBJECT the arguments are read by position: cusip at 0, direction at 1, symbol
        /// at 3 and portfolio ID at 4. That path builds no per-step lists, so a RecalculateData
        /// call has to follow. PAGE_DATA takes every field from the pagination object and
        /// recalculates at once.
        /// </summary>
        public override void InitializeData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            isSelected = true;
            businessObjectType = BusinessObject.BusinessObjectType.POSITION;
            switch (p_dataContainerType)
            {
                case DataContainerType.VALUE_OBJECT:
                    cusip = (string)p_dataArgs[0];
                    inceptionPositionType = (DirectionType)p_dataArgs[1];
                    symbol = (string)p_dataArgs[3];
                    portfolioID = (string)p_dataArgs[4];
                    break;
                case DataContainerType.PAGE_DATA:
                    PositionPaginationObject __pageData = (PositionPaginationObject)p_dataArgs[0];
                    cusip = __pageData.cusip;
                    symbol = __pageData.symbol;
                    portfolioID = __pageData.portfolioID;
                    inceptionPositionType = __pageData.inceptionPositionType;
                    break;
            }

            switch (p_dataContainerType)
            {
                case DataContainerType.PAGE_DATA:
                    RecalculateData(p_timePeriod, p_listDataRequestType, DataContainerType.PAGE_DATA, ((PositionPaginationObject)p_dataArgs[0]));
                    break;
            }
        }

        /// <summary>
        /// Works on the last index of each list, so the lists must be non-empty. With transaction
        /// data, the per-date entry for the transaction date must exist, or the dictionary indexer
        /// throws. When the previous book value was zero, direction, cumulative gain and risk are
        /// also taken from that entry.
        /// </summary>
        public void ModifyData(float p_bookValue, TransactionPaginationObject? p_transactionData = null)
        {
            listExistInStep[listExistInStep.Count - 1] = true;
            var __oldBookValue = listBookValue[listBookValue.Count - 1];
            listBookValue[listBookValue.Count - 1] = p_bookValue;

            if (p_transactionData != null)
            {
                var __transactionData = p_transactionData.Value;
                var __perDateData = __transactionData.positionPageData.dictDataPerDate[__transactionData.transactionDate];
                listUnrealizedGain[listUnrealizedGain.Count - 1] = __transactionData.positionPageData.unrealizedGain;
                if (Math.Abs(__oldBookValue) <= 0)
                {
                    listPositionType[listPositionType.Count - 1] = __perDateData.positionType;
                    listCumulativeTotalGain[listCumulativeTotalGain.Count - 1] = __perDateData.cumulativeTotalGain;
                    listRisk[listRisk.Count - 1] = __perDateData.cumulativeRisk;
                    listReturn[listReturn.Count - 1] = __perDateData.cumulativeReturn;
                }
                listReturn[listReturn.Count - 1] = __perDateData.cumulativeReturn;
            }
        }

        /// <summary>
        /// The base recalculation runs first. The helpers then replace this class's own lists and
        /// append to the inherited step lists rather than creating them.
        /// </summary>
        public override void RecalculateData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            switch (p_dataContainerType)
            {
                case DataContainerType.VALUE_OBJECT:
                    base.RecalculateData(p_timePeriod, p_listDataRequestType, DataContainerType.VALUE_OBJECT);
                    RecalculateDataWithValueObject(p_timePeriod, (Dictionary<DateTime, PortfolioVO.PositionRiskReturn>)p_dataArgs[0]);
                    break;
                case DataContainerType.PAGE_DATA:
                    base.RecalculateData(p_timePeriod, p_listDataRequestType, DataContainerType.PAGE_DATA);
                    RecalculateDataWithPageData(p_timePeriod, (PositionPaginationObject)p_dataArgs[0]);
                    break;
            }
        }

        /// <summary>
        /// Adds one entry per step from startStep to endStep inclusive, so steps 2 to 5 give four
        /// entries and step i lands at index i - startStep. A date missing from the dictionary, or
        /// a null dictionary, yields zeros and a false existence flag. Direction is always the
        /// inception direction on this path.
        /// </summary>
        private void RecalculateDataWithValueObject(TimePeriodVO p_timePeriodVO, Dictionary<DateTime, PortfolioVO.PositionRiskReturn> p_dictPositionRiskReturn)
        {
            listBookValue = new List<float>();
            listCumulativeTotalGain = new List<float>();
            listUnrealizedGain = new List<float>();
            listPositionType = new List<DirectionType>();
            dictPositionRiskReturn = p_dictPositionRiskReturn;

            for (int i = p_timePeriodVO.currentPeriod.startStep; i <= p_timePeriodVO.currentPeriod.endStep; i++)
            {
                var __date = p_timePeriodVO.dictListEnvironmentDates[p_timePeriodVO.currentPeriod.analysisFrequencyType][i];
                PortfolioVO.PositionRiskReturn __positionRiskReturn = null;
                if (dictPositionRiskReturn != null)
                {
                    dictPositionRiskReturn.TryGetValue(__date, out __positionRiskReturn);
                }
                
                listPositionType.Add(inceptionPositionType);

                if (__positionRiskReturn != null)
                {
                    listExistInStep.Add(true);
                    listRisk.Add((float)__positionRiskReturn.riskByTotalReturn);
                    listReturn.Add(__positionRiskReturn.cumulativeTotalReturn);
                    listBookValue.Add(__positionRiskReturn.bookValue);
                    listCumulativeTotalGain.Add(__positionRiskReturn.cumulativeTotalGain);
                    listUnrealizedGain.Add(__positionRiskReturn.unrealizedGain);
                }
                else
                {
                    listExistInStep.Add(false);
                    listRisk.Add(0);
                    listReturn.Add(0);
                    listBookValue.Add(0);
                    listCumulativeTotalGain.Add(0);
                    listUnrealizedGain.Add(0);

                }
            }
        }

        /// <summary>
        /// Covers only the current page, whose length is endPageStep - startPageStep + 1. Entry i
        /// reads the date at startStep + startPageStep + i, so startStep 10 with page steps 3 to 5
        /// reads dates 13, 14 and 15. dictPositionRiskReturn is emptied but not filled here.
        /// </summary>
        private void RecalculateDataWithPageData(TimePeriodVO p_timePeriodVO, PositionPaginationObject p_portfolioPageData)
        {
            listBookValue = new List<float>();
            listCumulativeTotalGain = new List<float>();
            listUnrealizedGain = new List<float>();
            listPositionType = new List<DirectionType>();
            dictPositionRiskReturn = new Dictionary<DateTime, PortfolioVO.PositionRiskReturn>();

            for (int i = 0; i <= (p_timePeriodVO.currentPeriod.currentPage.endPageStep - p_timePeriodVO.currentPeriod.currentPage.startPageStep); i++)
            {
                DateTime __date = p_timePeriodVO.dictListEnvironmentDates[p_timePeriodVO.currentPeriod.analysisFrequencyType][p_timePeriodVO.currentPeriod.startStep + p_timePeriodVO.currentPeriod.currentPage.startPageStep + i];
                PositionPaginationObject.PerDateData __perDateData = new PositionPaginationObject.PerDateData();

                // A null page dictionary or a missing date gives an absent step with zeros and the
                // inception direction.
                if (p_portfolioPageData.dictDataPerDate == null || !p_portfolioPageData.dictDataPerDate.TryGetValue(__date, out __perDateData))
                {
                    listExistInStep.Add(false);
                    listRisk.Add(0);
                    listReturn.Add(0);
                    listBookValue.Add(0);
                    listCumulativeTotalGain.Add(0);
                    listUnrealizedGain.Add(0);
                    listPositionType.Add(inceptionPositionType);
                }
                else
                {
                    if (this.symbol == "AAPL")
                    {
                        UnityEngine.Debug.LogFormat("__perDateData.isClosed: {0} | __perDateData.asOfDate: {1} | p_timePeriodVO.currentPeriod.endDate: {2}",
                                __perDateData.isClosed, __perDateData.asOfDate, p_timePeriodVO.currentPeriod.endDate);
                    }

                    // A step counts as absent only when the position is closed and its as-of date
                    // equals the period's end date. In that case book value and gains are zero,
                    // while direction, risk and return are still recorded.
                    bool __hasDataInStep = !(__perDateData.isClosed && __perDateData.asOfDate == p_timePeriodVO.currentPeriod.endDate);
                    listExistInStep.Add(__hasDataInStep);
                    listPositionType.Add(__perDateData.positionType);
                    listRisk.Add(__perDateData.cumulativeRisk);
                    listReturn.Add(__perDateData.cumulativeReturn);
                    if (__hasDataInStep)
                    {
                        listBookValue.Add(__perDateData.bookValue);
                        listCumulativeTotalGain.Add(__perDateData.cumulativeTotalGain);
                        listUnrealizedGain.Add(__perDateData.unrealizedGain);
                    }
                    else
                    {
                        listBookValue.Add(0);
                        listCumulativeTotalGain.Add(0);
                        listUnrealizedGain.Add(0);
                    }
                }
            }
        }

        public override string GetUniqueID()
        {
            return cusip;
        }

        /// <summary>
        /// The lists and the dictionary get new containers, but the dictionary values stay the same
        /// PositionRiskReturn objects. The List copy constructor throws on null, so only the
        /// dictionary may be null here.
        /// </summary>
        public override object Clone()
        {
            PositionSerializedData __clone = new PositionSerializedData();
            __clone.CopyBusinessObjectSerializedData(this);
            __clone.cusip = cusip;
            __clone.symbol = symbol;
            __clone.inceptionPositionType = inceptionPositionType;
            __clone.portfolioID = portfolioID;
            __clone.listBookValue = new List<float>(listBookValue);
            __clone.listCumulativeTotalGain = new List<float>(listCumulativeTotalGain);
            __clone.listUnrealizedGain = new List<float>(listUnrealizedGain);
            __clone.listPositionType = new List<DirectionType>(listPositionType);
            __clone.dictPositionRiskReturn = dictPositionRiskReturn != null ? new Dictionary<DateTime, PortfolioVO.PositionRiskReturn>(dictPositionRiskReturn) : null;

            return __clone;
        }

        /// <summary>
        /// Marks the last step absent and zeroes its book value and gains; its direction, risk and
        /// return keep their values.
        /// </summary>
        public void CloseLatestDate()
        {
            listExistInStep[listExistInStep.Count - 1] = false;
            listBookValue[listBookValue.Count - 1] = 0;
            listCumulativeTotalGain[listCumulativeTotalGain.Count - 1] = 0;
            listUnrealizedGain[listUnrealizedGain.Count - 1] = 0;
        }
    }
}
