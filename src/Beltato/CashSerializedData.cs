/*
 * Data record for cash: marked selected, typed CASH, and filled with one entry per step of the
 * current page or whole period, each with existence true and zero risk and return. It has the
 * fixed unique ID "CASH", and Clone copies the shared base state.
 */
using UnityEngine;
using System.Collections.Generic;
using Beltato;

namespace Beltato
{
    public class CashSerializedData : BusinessObjectSerializedData
    {
        #region HELPER METHODS
        public override void InitializeData(TimePeriodVO p_timePeriodVO, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            isSelected = true;
            businessObjectType = BusinessObject.BusinessObjectType.CASH;
            RecalculateData(p_timePeriodVO, p_listDataRequestType, p_dataContainerType);
        }

        public override void RecalculateData(TimePeriodVO p_timePeriodVO, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            base.RecalculateData(p_timePeriodVO, p_listDataRequestType, p_dataContainerType);
            // PAGE_DATA takes the current page's step bounds; any other container type takes the
            // whole current period's bounds.
            int l_startStep = (p_dataContainerType == DataContainerType.PAGE_DATA) ? p_timePeriodVO.currentPeriod.currentPage.startPageStep : p_timePeriodVO.currentPeriod.startStep;
            int l_endStep = (p_dataContainerType == DataContainerType.PAGE_DATA) ? p_timePeriodVO.currentPeriod.currentPage.endPageStep : p_timePeriodVO.currentPeriod.endStep;

            // The range is inclusive, so start 3 and end 7 give 5 entries; if end is below start,
            // the lists stay empty.
            for (int l_i = 0; l_i <= l_endStep - l_startStep; l_i++)
            {
                listExistInStep.Add(true);
                listRisk.Add(0);
                listReturn.Add(0);
            }
        }
        #endregion

        public override string GetUniqueID()
        {
            return "CASH";
        }

        /// <summary>
        /// Builds a new instance and fills it with copies of this record's shared state.
        /// </summary>
        public override object Clone()
        {
            CashSerializedData l_cashSerializedData = new CashSerializedData();
            l_cashSerializedData.CopyBusinessObjectSerializedData(this);
            return l_cashSerializedData;
        }
    }
}
