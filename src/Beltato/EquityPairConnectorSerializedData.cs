/*
 * Holds the data of a connector that links two securities, a predictor and a predicted equity.
 * InitializeData takes the two CUSIPs either from an EquityPairVO or from a pagination object and
 * hands them to the base class as connected business objects. RecalculateData rebuilds
 * listSigmaVariance on every call. With value objects it pairs the two return series step by step,
 * computes one sigma variance per step and stores a best fit over the points. With page data it
 * copies the reliability into rSquared and reads one sigma variance for each date of the current
 * page.
 */
using System;
using System.Collections.Generic;

namespace Beltato
{
    public class EquityPairConnectorSerializedData : ConnectorSerializedData
    {
        public float          rSquared;
        public List<float>    listSigmaVariance;

        public EquityPairVO equityPairVO;
        public bool         pairActivated;

        public override void InitializeData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            connectorType = Connector.ConnectorType.EQUITY_PAIR_CONNECTOR;
            // Each initialization starts the pair as not activated, whatever the previous state
            // was.
            pairActivated = false;

            var l_listConnectedBusinessObjectsInformation = new List<ConnectedBusinessObjectInfo>();

            switch (p_dataContainerType)
            {
                case DataContainerType.VALUE_OBJECT:
                    // For VALUE_OBJECT the first argument must be an EquityPairVO; any other type
                    // makes the cast throw InvalidCastException.
                    equityPairVO = (EquityPairVO)p_dataArgs[0];

                    // The predictor is added first and the predicted second, so the
                    // connected-object list keeps that order on both paths.
                    l_listConnectedBusinessObjectsInformation.Add(new ConnectedBusinessObjectInfo(BusinessObject.BusinessObjectType.SECURITY, equityPairVO.predictorVO.cusip));
                    l_listConnectedBusinessObjectsInformation.Add(new ConnectedBusinessObjectInfo(BusinessObject.BusinessObjectType.SECURITY, equityPairVO.predictedVO.cusip));

                    // The sigma is set up over the current period's dates; only this path does it,
                    // and RecalculateDataWithValueObject later calls getSigmaVariance on this same
                    // VO.
                    equityPairVO.initializeSigma(p_timePeriodVO.currentPeriod.startDate, p_timePeriodVO.currentPeriod.endDate);
                    break;
                // equityPairVO is not assigned on this path, so it keeps whatever value it already
                // had.
                case DataContainerType.PAGE_DATA:
                    var l_data = (EquityPairPaginationObject)p_dataArgs[0];

                    l_listConnectedBusinessObjectsInformation.Add(new ConnectedBusinessObjectInfo(BusinessObject.BusinessObjectType.SECURITY, l_data.predictorEquityCUSIP));
                    l_listConnectedBusinessObjectsInformation.Add(new ConnectedBusinessObjectInfo(BusinessObject.BusinessObjectType.SECURITY, l_data.predictedEquityCUSIP));
                    break;
            }

            // The built list replaces p_dataArgs[0] in the base call, and p_dataArgs[1] and [2]
            // are passed through. Callers must therefore supply at least three arguments for
            // either container type. Any other container type sends an empty list.
            base.InitializeData(p_timePeriodVO, p_dataContainerType, l_listConnectedBusinessObjectsInformation, p_dataArgs[1], p_dataArgs[2]);
        }

        public override void RecalculateData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            // A fresh list on each call stops values from the previous period from piling up. It
            // also leaves untouched any clone that still holds the old list.
            listSigmaVariance = new List<float>();

            switch (p_dataContainerType)
            {
                case DataContainerType.VALUE_OBJECT:
                    // The two arguments are the predictor returns and then the predicted returns,
                    // and either may be null.
                    RecalculateDataWithValueObject(p_timePeriodVO, p_dataContainerType, (List<float>)p_dataArgs[0], (List<float>)p_dataArgs[1]);
                    break;
                case DataContainerType.PAGE_DATA:
                    RecalculateDataWithPageData(p_timePeriodVO, p_dataContainerType, (EquityPairPaginationObject)p_dataArgs[0]);
                    break;
            }
        }

        private void RecalculateDataWithValueObject(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, List<float> p_listPredictorReturns, List<float> p_listPredictedReturns)
        {
            var l_listRPoints = new List<StatsCalculator.rPoint>();

            // The step range is inclusive, and l_index shifts it to start at 0. For example,
            // startStep 10 and endStep 14 give 5 points at indices 0 to 4, so each non-null list
            // needs at least 5 entries.
            for (int i = p_timePeriodVO.currentPeriod.startStep; i <= p_timePeriodVO.currentPeriod.endStep; i++)
            {
                var l_index = i - p_timePeriodVO.currentPeriod.startStep;
                var l_rPoint = new StatsCalculator.rPoint();

                // On pass 0 x1 is filled from the predictor list, and on pass 1 x2 is filled from
                // the predicted list. A null list gives 0 for that coordinate on every step.
                for (int j = 0; j < 2; j++)
                {
                    var l_listReturns = j == 0 ? p_listPredictorReturns : p_listPredictedReturns;

                    if (l_listReturns != null)
                    {
                        if (j == 0)
                        {
                            l_rPoint.x1 = l_listReturns[l_index];
                        }
                        else
                        {
                            l_rPoint.x2 = l_listReturns[l_index];
                        }
                    }
                    else if (j == 0)
                    {
                        l_rPoint.x1 = 0;
                    }
                    else
                    {
                        l_rPoint.x2 = 0;
                    }
                }

                l_listRPoints.Add(l_rPoint);

                // One sigma variance is added per step, so listSigmaVariance ends with exactly as
                // many entries as there are points.
                var l_sigmaVariance = equityPairVO.getSigmaVariance(l_rPoint.x1, l_rPoint.x2);
                listSigmaVariance.Add(l_sigmaVariance);
            }

            // The best fit over all points of the period overwrites any earlier fit in the VO's
            // model.
            equityPairVO.model.bestFit = StatsCalculator.calculateBestFit(l_listRPoints);
        }

        private void RecalculateDataWithPageData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, EquityPairPaginationObject p_equityPairPageData)
        {
            rSquared = p_equityPairPageData.reliability;

            // The page range is inclusive, so the loop runs endPageStep - startPageStep + 1 times.
            // For example, page steps 20 to 29 give 10 entries.
            for (int i = 0; i <= p_timePeriodVO.currentPeriod.currentPage.endPageStep - p_timePeriodVO.currentPeriod.currentPage.startPageStep; i++)
            {
                // Page steps count from the period start. With startStep 100, startPageStep 20 and
                // i = 3, the date comes from index 123 of the date list for the period's analysis
                // frequency.
                var l_currentDate             = p_timePeriodVO.dictListEnvironmentDates[p_timePeriodVO.currentPeriod.analysisFrequencyType][p_timePeriodVO.currentPeriod.startStep + p_timePeriodVO.currentPeriod.currentPage.startPageStep + i];
                var l_equityPairPageData = default(EquityPairPaginationObject.PerDateData);

                // A date with no entry gets 0, so the list stays aligned with the page's dates,
                // one value per date.
                if (p_equityPairPageData.dictDataPerDate.TryGetValue(l_currentDate, out l_equityPairPageData))
                {
                    listSigmaVariance.Add(p_equityPairPageData.dictDataPerDate[l_currentDate].sigmaVariance);
                }
                else
                {
                    listSigmaVariance.Add(0);
                }
            }
        }

        /// <summary>
        /// Base fields are copied through CopyConnectorSerializedData. listSigmaVariance is the
        /// same List instance, so changes to its contents show in both objects until a
        /// RecalculateData call assigns a new list.
        /// </summary>
        public override System.Object Clone()
        {
            var l_return = new EquityPairConnectorSerializedData();
            l_return.CopyConnectorSerializedData(this);
            l_return.equityPairVO     = equityPairVO;
            l_return.pairActivated    = pairActivated;
            l_return.listSigmaVariance = listSigmaVariance;
            l_return.rSquared         = rSquared;
            return l_return;
        }
    }
}
