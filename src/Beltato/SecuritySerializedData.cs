/*
 * Stores one security's plotted data and fills it from one of two sources. InitializeData sends a
 * SecurityVO or a SecurityGroupPaginationObject through the matching InitializeDataWith... hook,
 * and the array that hook returns is what RecalculateData then reads. RecalculateData refreshes
 * the effective-period flag, either straight from the VO or, for non-group securities, by checking
 * pagination dates against the time period. It then resets the price and share lists.
 * GetAxisValueByStep scales the stored ratios by 100 for plotting, and CopySecuritySerializedData
 * clones another instance's fields.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.VO;
using UnityEngine;

namespace Beltato
{
    public abstract class SecuritySerializedData : BusinessObjectSerializedData
    {
        public SecurityVO _securityVO;

        public Security.SecurityType securityType;
        public string cusip;

        public Vector3 shapeSize;
        public Color securityColor;

        public string symbol;
        public string companyName;
        public string sector;

        public List<float> listSharesOutstanding;
        public List<float> listAdjustedPrice;
        public List<float> listClosePrice;
        public List<float> listMarketCap;

        public float bookToMarket;
        public float bookValue;
        public float earningsToPrice;
        public float totalEarnings;
        public float totalAssets;

        public double slope;
        public double correlation;
        public double accrual;
        public double accrualRatio;

        public DateTime effectiveStartDate;
        public DateTime effectiveEndDate;
        /// <summary>
        /// Starts as true, so a new instance counts as in period until RecalculateData,
        /// UpdateIsOnPeriodEffectivePeriod or a copy sets it.
        /// </summary>
        public bool isOnEffectivePeriod = true;

        protected VisualIntensityType _visualIntensityType;
        public VisualIntensityType visualIntensityType => _visualIntensityType;

        /// <summary>
        /// Only stores the two dates; isOnEffectivePeriod is not recomputed until
        /// UpdateIsOnPeriodEffectivePeriod runs.
        /// </summary>
        public void SetEffectiveDates(DateTime p_effectiveStartDate, DateTime p_effectiveEndDate)
        {
            effectiveStartDate = p_effectiveStartDate;
            effectiveEndDate = p_effectiveEndDate;
        }

        public override void InitializeData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            base.InitializeData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);

            isSelected = true;
            businessObjectType = BusinessObject.BusinessObjectType.SECURITY;

            // Stays null for any container type other than VO or PAGE_DATA, and that null is then
            // passed on to RecalculateData.
            object[] recalculationData = null;

            switch (p_dataContainerType)
            {
                case DataContainerType.VO:
                    recalculationData = InitializeDataWithVO(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
                    break;
                case DataContainerType.PAGE_DATA:
                    recalculationData = InitializeDataWithPageData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
                    break;
            }

            // Runs the recalculation as part of first initialization, so the effective-period flag
            // and the emptied lists are set from the start.
            RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, recalculationData);
        }

        protected virtual object[] InitializeDataWithVO(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            // The VO arguments go on unchanged, so RecalculateData finds the same SecurityVO at
            // index 0.
            var argsForRecalculateData = p_dataArgs;

            _securityVO = (SecurityVO)p_dataArgs[0];
            cusip = _securityVO.cusip;

            return argsForRecalculateData;
        }

        protected virtual object[] InitializeDataWithPageData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            var _securityPageObject = (SecurityGroupPaginationObject)p_dataArgs[0];
            cusip = _securityPageObject.cusip;

            // Only the page object is forwarded, wrapped in a new one-element array.
            return new object[] { _securityPageObject };
        }

        public override void RecalculateData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            base.RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);

            switch (p_dataContainerType)
            {
                case DataContainerType.VO:
                    _securityVO = ((SecurityVO)p_dataArgs[0]);
                    isOnEffectivePeriod = _securityVO.isOnEffectivePeriod;
                    break;
                // Every container type other than VO lands here; security groups skip the date
                // handling and keep their current isOnEffectivePeriod.
                default:
                    {
                        if (securityType != Security.SecurityType.SECURITY_GROUP)
                        {
                            var _predefinedSecurityPaginationObject = (PredefinedSecurityPaginationObject)p_dataArgs[0];
                            var _strategyType = (StrategyType)p_dataArgs[1];

                            // A default DateTime (MinValue ticks) in the page object means the
                            // date is absent, so the stored date is kept instead of being
                            // overwritten.
                            if (_predefinedSecurityPaginationObject.effectiveEndDate.Ticks != DateTime.MinValue.Ticks)
                            {
                                effectiveEndDate = _predefinedSecurityPaginationObject.effectiveEndDate;
                            }

                            if (_predefinedSecurityPaginationObject.effectiveStartDate.Ticks != DateTime.MinValue.Ticks)
                            {
                                effectiveStartDate = _predefinedSecurityPaginationObject.effectiveStartDate;
                            }

                            UpdateIsOnPeriodEffectivePeriod(p_timePeriod, _strategyType);
                        }
                    }
                    break;
            }

            // The four series lists are replaced with new empty lists on every recalculation,
            // which drops any earlier values.
            listAdjustedPrice = new List<float>();
            listClosePrice = new List<float>();
            listSharesOutstanding = new List<float>();
            listMarketCap = new List<float>();
        }

        public void UpdateIsOnPeriodEffectivePeriod(TimePeriodVO p_timePeriod, StrategyType p_strategyType)
        {
            //required by accrual and value investing strategies, because they have a lag in the calculation.
            var _doesRequiredLagAccountForEffectiveStartDate =
                p_strategyType == StrategyType.ACCRUAL || p_strategyType == StrategyType.VALUE_INVESTING;
            // The security must start strictly more than one year before the current period's end,
            // or eighteen months for accrual and value investing because of their lag. For
            // example, with a value-investing strategy, a start exactly eighteen months before the
            // period end fails the strict less-than and the security is out of period.
            var _doesSecurityStartOnEffectiveDate = _doesRequiredLagAccountForEffectiveStartDate ?
                (effectiveStartDate.Ticks < p_timePeriod.currentPeriod.endDate.AddYears(-1).AddMonths(-6).Ticks)
                : effectiveStartDate.Ticks < p_timePeriod.currentPeriod.endDate.AddYears(-1).Ticks;

            // The end check only matters if the start check passed. The security then stays in
            // period if it has no end date (MinValue) or ends strictly after the period's end; an
            // end equal to the period end counts as out.
            var _doesSecurityEndOnEffectiveDate = _doesSecurityStartOnEffectiveDate
                && (effectiveEndDate.Ticks == DateTime.MinValue.Ticks
                || effectiveEndDate.Ticks > p_timePeriod.currentPeriod.endDate.Ticks);

            isOnEffectivePeriod = _doesSecurityEndOnEffectiveDate;
        }

        /// <summary>
        /// Stored fractions become percentages. For example, a slope of 0.35 returns 35, and
        /// accrualRatio is multiplied in double before the cast. Any other axis type falls back to
        /// the base implementation.
        /// </summary>
        public override float GetAxisValueByStep(Card.AxisValueType p_axisValueType, int p_step)
        {
            switch (p_axisValueType)
            {
                case Card.AxisValueType.SLOPE:
                    return (float)slope * 100.0f;
                case Card.AxisValueType.CORRELATION:
                    return (float)correlation * 100.0f;
                case Card.AxisValueType.BOOK_TO_MARKET:
                    return bookToMarket * 100.0f;
                case Card.AxisValueType.EARNINGS_TO_PRICE:
                    return earningsToPrice * 100.0f;
                case Card.AxisValueType.ACCRUAL:
                    return (float)(accrualRatio * 100);
                default:
                    return base.GetAxisValueByStep(p_axisValueType, p_step);
            }
        }

        /// <summary>
        /// The cusip is the identity, so instances with the same cusip report the same ID.
        /// </summary>
        public override string GetUniqueID()
        {
            return cusip;
        }
        public void SetVisualIntensityType(VisualIntensityType p_visualIntensityType)
        {
            _visualIntensityType = p_visualIntensityType;
        }

        /// <summary>
        /// Overwrites this instance with the source's values. The four lists are copied into new
        /// lists, so later edits to one instance's lists leave the other's alone, and each source
        /// list must be non-null or the List constructor throws. shapeSize and the visual intensity
        /// type are not assigned here.
        /// </summary>
        public virtual void CopySecuritySerializedData(SecuritySerializedData p_securitySerializedData)
        {
            CopyBusinessObjectSerializedData(p_securitySerializedData);

            _securityVO = p_securitySerializedData._securityVO;
            securityType = p_securitySerializedData.securityType;
            cusip = p_securitySerializedData.cusip;
            securityColor = p_securitySerializedData.securityColor;

            symbol = p_securitySerializedData.symbol;
            companyName = p_securitySerializedData.companyName;
            sector = p_securitySerializedData.sector;

            listSharesOutstanding = new List<float>(p_securitySerializedData.listSharesOutstanding);
            listAdjustedPrice = new List<float>(p_securitySerializedData.listAdjustedPrice);
            listClosePrice = new List<float>(p_securitySerializedData.listClosePrice);
            listMarketCap = new List<float>(p_securitySerializedData.listMarketCap);

            bookToMarket = p_securitySerializedData.bookToMarket;
            bookValue = p_securitySerializedData.bookValue;
            earningsToPrice = p_securitySerializedData.earningsToPrice;
            totalEarnings = p_securitySerializedData.totalEarnings;
            totalAssets = p_securitySerializedData.totalAssets;

            slope = p_securitySerializedData.slope;
            correlation = p_securitySerializedData.correlation;
            accrual = p_securitySerializedData.accrual;
            accrualRatio = p_securitySerializedData.accrualRatio;

            isOnEffectivePeriod = p_securitySerializedData.isOnEffectivePeriod;
            effectiveStartDate = p_securitySerializedData.effectiveStartDate;
            effectiveEndDate = p_securitySerializedData.effectiveEndDate;
        }

        /// <summary>
        /// Accepts any string ColorUtility can parse as an HTML color. On failure the color falls
        /// back to magenta, and the failure is logged for every security type except ETFs and
        /// mutual funds.
        /// </summary>
        protected Color ConvertHexToColor(string p_colorHex)
        {
            Color _color;
            if (!ColorUtility.TryParseHtmlString(p_colorHex, out _color))
            {
                if(securityType != Security.SecurityType.ETF && securityType != Security.SecurityType.MUTUAL_FUNDS)
                {
                    Debug.Log("ERROR - COULDN'T PARSE COLOR HEX FOR SECURITY: " + cusip + " - " + symbol);
                }
                
                _color = Color.magenta;
            }

            return _color;
        }
    }
}
