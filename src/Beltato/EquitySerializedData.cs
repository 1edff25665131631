/*
 * Adds three scale factors that Equity uses to size its shape, and fills accrual and accrualRatio
 * when accrual data is requested. The factors come from the value object when the data is built
 * from one, or from per-region values in StatsCalculator when it is built from page data. Clone
 * carries the factors into the copy. Accrual is computed when the data is initialised from a value
 * object and again on each recalculation.
 */
using System.Collections.Generic;

namespace Beltato
{
    public class EquitySerializedData : PredefinedSecuritySerializedData
    {
        public float priceConversionFactor = 1, sharesConversionFactor = 1, squareConversionFactor = 1;
        
        public override object Clone()
        {
            PredefinedSecuritySerializedData results = (PredefinedSecuritySerializedData)base.Clone();

            // The base clone is copied into a new EquitySerializedData so the result has this
            // type, and the three factors are then copied explicitly.
            var __equitySerializedData = new EquitySerializedData();
            __equitySerializedData.CopySecuritySerializedData(results);
            __equitySerializedData.priceConversionFactor = priceConversionFactor;
            __equitySerializedData.sharesConversionFactor = sharesConversionFactor;
            __equitySerializedData.squareConversionFactor = squareConversionFactor;

            return __equitySerializedData;
        }

        protected override void RecalculateDataWithValueObject(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType)
        {
            base.RecalculateDataWithValueObject(p_timePeriod, p_listDataRequestType);
            
            var equityVO = (EquityVO) _securityVO;
            
            CalculateAccrual(p_listDataRequestType, equityVO, p_timePeriod);
        }

        protected override object[] InitializeDataWithVO(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            base.InitializeDataWithVO(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);

            // p_dataArgs[0] must be an EquityVO, or the cast throws.
            var equityVO = (EquityVO) p_dataArgs[0];

            priceConversionFactor = equityVO.priceConversionFactor;
            sharesConversionFactor = equityVO.sharesConversionFactor;
            squareConversionFactor = equityVO.squareConversionFactor;
            
            securityType = Security.SecurityType.EQUITY;
            
            CalculateAccrual(p_listDataRequestType, equityVO, p_timePeriod);

            return p_dataArgs;
        }

        protected void CalculateAccrual(List<DataRequestType> p_listDataRequestType, EquityVO p_equityVO, TimePeriodVO p_timePeriod)
        {
            // Without ACCRUAL_DATA both values are set to zero. With it, but with no balance sheet
            // for the period's end date, both keep whatever they held before.
            if (p_listDataRequestType.Contains(DataRequestType.ACCRUAL_DATA))
            {
                BalanceSheetVO equityBalanceSheetVO = p_equityVO.getBalanceSheet(p_timePeriod.currentPeriod.endDate);
                if (equityBalanceSheetVO != null)
                {
                    accrual = DataManager.instance.getAccrual(p_equityVO, p_timePeriod.currentPeriod.endDate);
                    // The ratio is accrual divided by total assets, both taken at the same end
                    // date.
                    accrualRatio = accrual / equityBalanceSheetVO.totalAssets;
                    
                    AlbezaDebug.Log(DebugTagType.DATA_TESTS, symbol + ": accrualRatio: " + accrualRatio + " | accrual: " + accrual + " | __endDateBalanceSheet.totalAssets: " + equityBalanceSheetVO.totalAssets);
                }
            }
            else
            {
                accrual = 0;
                accrualRatio = 0;
            }
        }
        
        protected override object[] InitializeDataWithPageData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            base.InitializeDataWithPageData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);

            var pageSecurityObject = (PredefinedSecurityPaginationObject) p_dataArgs[0];

            // On this path the factors depend only on the region, and accrual is not computed.
            priceConversionFactor = StatsCalculator.GetPriceConversionFactorForRegion(pageSecurityObject.region);
            sharesConversionFactor = StatsCalculator.GetSharesConversionFactorForRegion(pageSecurityObject.region);
            squareConversionFactor = StatsCalculator.GetSquareConversionFactorForRegion(pageSecurityObject.region);
            
            return p_dataArgs;
        }
    }
}
