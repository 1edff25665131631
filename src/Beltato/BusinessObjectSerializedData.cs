/*
 * Abstract data record for one business item: its type, selection flag, last recalculated period
 * and three parallel per-step lists for existence, risk and return. The base RecalculateData only
 * records the period and replaces the lists with empty ones; subclasses call it first and then
 * fill them. GetAxisValueByStep reads the lists as percentages. CopyBusinessObjectSerializedData
 * gives Clone overrides an independent copy of the shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Beltato;

namespace Beltato
{
    public abstract class BusinessObjectSerializedData : ICloneable
    {
        public BusinessObject.BusinessObjectType businessObjectType;
        public bool isSelected;
        public TimePeriodVO lastRecalculatedPeriod;
        public List<float> listRisk;
        public List<float> listReturn;
        public List<bool> listExistInStep;

        #region HELPER METHODS
        public virtual void InitializeData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {

        }

        /// <summary>
        /// New list instances, so references handed out earlier through the getters keep the old
        /// values.
        /// </summary>
        public virtual void RecalculateData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            lastRecalculatedPeriod = p_timePeriod;
            listExistInStep = new List<bool>();
            listReturn = new List<float>();
            listRisk = new List<float>();

        }

        /// <summary>
        /// Values are scaled by 100, and steps past the end take the last entry. For example,
        /// listRisk {0.02, 0.05} at step 3 gives 5. A negative step, an empty risk list or any
        /// other axis type gives 0. An empty return list or a null list throws, and the exception
        /// is logged and 0 returned.
        /// </summary>
        public virtual float GetAxisValueByStep(Card.AxisValueType p_axisValueType, int p_step)
        {
            try
            {
                if (p_step >= 0 && listRisk.Count() > 0)
                {
                    switch (p_axisValueType)
                    {
                        case Card.AxisValueType.RISK:
                            {
                                if (p_step < listRisk.Count)
                                {
                                    return listRisk[p_step] * 100.0f;
                                }
                                return listRisk[listRisk.Count - 1] * 100.0f;
                            }
                        case Card.AxisValueType.RETURN:
                            {
                                if (p_step < listReturn.Count)
                                {
                                    return listReturn[p_step] * 100.0f;
                                }
                                return listReturn[listReturn.Count - 1] * 100.0f;
                            }
                    }
                }
            }
            catch (Exception l_e)
            {
                Debug.Log("GetAis Exception " + l_e);
            }
            return 0;
        }
        #endregion
        /// <summary>
        /// Base defaults are an empty ID and a null clone; subclasses supply real ones.
        /// </summary>
        public virtual string GetUniqueID()
        {
            return "";
        }

        public virtual object Clone()
        {
            return null;
        }

        /// <summary>
        /// Lists are copied into new instances and the period is cloned, so later changes do not
        /// reach the source. A null period or list in the source throws.
        /// </summary>
        public void CopyBusinessObjectSerializedData(BusinessObjectSerializedData p_businessObjectSerializedData)
        {
            businessObjectType = p_businessObjectSerializedData.businessObjectType;
            isSelected = p_businessObjectSerializedData.isSelected;
            lastRecalculatedPeriod = (TimePeriodVO)p_businessObjectSerializedData.lastRecalculatedPeriod.Clone();
            listRisk = new List<float>(p_businessObjectSerializedData.listRisk);
            listReturn = new List<float>(p_businessObjectSerializedData.listReturn);
            listExistInStep = new List<bool>(p_businessObjectSerializedData.listExistInStep);
        }
    }
}
