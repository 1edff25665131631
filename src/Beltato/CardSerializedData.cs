/*
 * Holds the state of one chart card: the axis types, the time period and step, the card geometry,
 * and serialized business objects and connectors grouped by type. AddBusinessObject creates or
 * stores objects, the typed getters read them back, and the removal methods prune them by type or
 * by connection. The axis bounds are running extremes: ResetMinMaxRiskReturn seeds them with
 * sentinels, UpdateMinMaxAxisValues widens them for each selected object, and
 * GetMinMaxScalingToFitBOs pads them into view ranges. When nothing was measured, it falls back to
 * fixed ranges. Clone yields a copy whose object and connector lists hold cloned entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Beltato {
    public class CardSerializedData : ICloneable{
        /// <summary>
        /// These are the fallback view ranges, used when an axis has no data or zero spread: X runs
        /// from -1 to 10 and Y from -10 to 10.
        /// </summary>
        private const float _constOffsetMaxX = 10f;
        private const float _constOffsetMinX = -1f;
        private const float _constOffsetMinY = -10f;
        private const float _constOffsetMaxY = 10f;

        public FormType currentForm;
        Card.EquityGraphicComplementType _equityGraphicComplementState;
        public Card.EquityGraphicComplementType equityGraphicComplementState { get { return _equityGraphicComplementState; } set { _equityGraphicComplementState = value; } }

        public Card.AxisValueType xAxisValueType;
        public Card.AxisValueType yAxisValueType;

        public List<DataRequestType> listDataRequest;

        public TimePeriodVO timePeriodVO;

        public DateTime date;

        public float currentStep = -9999; //This value is used to calculate MinMaxValues On the spot instead of cacheing, improving memory but slowing down the transitions

        //Yield
        public float maxXAxisValue;
        public float minXAxisValue;
        //Duration in years;
        public float maxYAxisValue;
        public float minYAxisValue;

        public Vector2 cardSize;
        public Vector2 originalCardSize;
        //For Transitions
        public Vector3 cardPosition;
        public Vector3 originalCardPosition;

        //For Transitions
        public Vector2 maxScaling;
        //For Transitions
        public Vector2 minScaling;

        /// <summary>
        /// Clone sets this to maxScaling minus minScaling instead of copying the stored value.
        /// </summary>
        public Vector2 scaleRange;

        /// <summary>
        /// GetListBusinessObjectDataForType overwrites this with the count of whichever type was
        /// requested last.
        /// </summary>
        public int numberOfActiveEquities;

        public string activePortfolioID;

        /// <summary>
        /// This is null until the first AddBusinessObject; the readers here check for null before
        /// indexing it.
        /// </summary>
        public Dictionary<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>> dictBusinessObjectsData;

        public Dictionary<Connector.ConnectorType, List<ConnectorSerializedData>> dictConnectorsData;

        public Dictionary<BusinessObject.BusinessObjectType, bool> dictFilteredBusinessObjectTypes;

        public float currentStepInPeriod {
            get {
                return currentStep;
            }
        }

        /// <summary>
        /// The value is floored, so 3.7 gives 3 and -0.5 gives -1.
        /// </summary>
        public int roundedCurrentStepInPeriod {
            get {
                return Mathf.FloorToInt(currentStep);
            }
        }
        /// <summary>
        /// This is the step relative to the start of the current page; for example, step 45.5 on a
        /// page starting at 40 gives 5.5.
        /// </summary>
        public float currentStepInPage {
            get {
                return currentStep - timePeriodVO.currentPeriod.currentPage.startPageStep;
            }
        }

        public int roundedCurrentStepInPage {
            get {
                return Mathf.FloorToInt(currentStepInPage);
            }
        }

        public AnalysisFrequencyType analysisFrequency {
            get {
                return timePeriodVO.currentPeriod.analysisFrequencyType;
            }
        }

        /// <summary>
        /// Returns null when the dictionary is absent, the type has no list, the ID is null, or no
        /// entry's GetUniqueID matches. When IDs are duplicated, the first match wins.
        /// </summary>
        public BusinessObjectSerializedData GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType p_businessObjectType, string p_uniqueID) {

            if (dictBusinessObjectsData == null) {
                return null;
            }

            if (!dictBusinessObjectsData.ContainsKey(p_businessObjectType)) {
                return null;
            }

            BusinessObjectSerializedData __businessObject = null;
            if (p_uniqueID != null) {
                __businessObject = dictBusinessObjectsData[p_businessObjectType].Find(x => x.GetUniqueID() == p_uniqueID);
            }

            return __businessObject;
        }

        /// <summary>
        /// If the first argument is already serialized data, it is stored as is. Otherwise a
        /// concrete subclass is picked from the type and initialized with the card's time period
        /// and data requests. For SECURITY, the subclass depends on the container type and on the
        /// runtime type of the first argument.
        /// </summary>
        public BusinessObjectSerializedData AddBusinessObject(BusinessObject.BusinessObjectType p_businessObjectType, DataContainerType p_dataContainerType, params object[] p_dataArgs) {

            BusinessObjectSerializedData __businessObject = null;

            if (p_dataArgs.Length == 0 || !(p_dataArgs[0] is BusinessObjectSerializedData)) {

                switch (p_businessObjectType) {
                    case BusinessObject.BusinessObjectType.SECURITY:

                        if (p_dataContainerType == DataContainerType.VOLATILE_DATA) {

                            //Equity
                            if (p_dataArgs[0] is EquityVO) {
                                __businessObject = new EquitySerializedData();
                            }
                            //ETF
                            else if (p_dataArgs[0] is Backend.VO.ETFVO) {
                                __businessObject = new ETFSerializedData();
                            }
                            //Mutual Fun
                            else if (p_dataArgs[0] is MutualFundVO) {
                                __businessObject = new MutualFundSerializedData();
                            }
                            //Group
                            else if (p_dataArgs[0] is SecurityGroupVO) {
                                __businessObject = new SecurityGroupSerializedData();
                            }
                        }
                        else if (p_dataContainerType == DataContainerType.PAGE_DATA) {
                            //Equity
                            if (p_dataArgs[0] is PredefinedSecurityPaginationObject) {
                                // Page objects whose security type is EQUITY become equities; any
                                // other value is treated as an ETF.
                                if (((PredefinedSecurityPaginationObject)p_dataArgs[0]).securityType == "EQUITY") {
                                    __businessObject = new EquitySerializedData();
                                }
                                else {
                                    __businessObject = new ETFSerializedData();
                                }
                            }
                            else if (p_dataArgs[0] is SecurityGroupPaginationObject) {
                                __businessObject = new SecurityGroupSerializedData();
                            }
                        }

                        break;
                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        __businessObject = new PortfolioSerializedData();
                        break;
                    case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                        __businessObject = new CompositeIndexSerializedData();
                        break;
                    case BusinessObject.BusinessObjectType.POSITION:
                        __businessObject = new PositionSerializedData();
                        break;
                    case BusinessObject.BusinessObjectType.CASH:
                        __businessObject = new CashSerializedData();
                        break;
                }

                __businessObject.InitializeData(timePeriodVO, listDataRequest, p_dataContainerType, p_dataArgs);

            }
            else {
                __businessObject = (BusinessObjectSerializedData)p_dataArgs[0];
            }

            if (dictBusinessObjectsData == null) {
                dictBusinessObjectsData = new Dictionary<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>>();
            }

            if (!dictBusinessObjectsData.ContainsKey(p_businessObjectType)) {
                dictBusinessObjectsData.Add(p_businessObjectType, new List<BusinessObjectSerializedData>());
            }

            // The portfolio list is checked before the add, so only the first portfolio stored
            // becomes the active one; later portfolios leave activePortfolioID unchanged.
            if (__businessObject.businessObjectType == BusinessObject.BusinessObjectType.PORTFOLIO) {
                if (dictBusinessObjectsData[BusinessObject.BusinessObjectType.PORTFOLIO].Count == 0) {
                    activePortfolioID = ((PortfolioSerializedData)__businessObject).id;
                }
            }

            dictBusinessObjectsData[p_businessObjectType].Add(__businessObject);

            return __businessObject;

        }

        /// <summary>
        /// Drops every connector of the given type that links to at least one object whose unique
        /// ID is in the set. The type must already be a key in dictConnectorsData.
        /// </summary>
        public void RemoveListBusinessObjectConnectionsOfType(Connector.ConnectorType p_connectorType, HashSet<string> p_hashCusips) {

            List<int> __indicesToRemove = new List<int>();
            for (int __i = 0; __i < dictConnectorsData[p_connectorType].Count; __i++) {
                var __listInfo = dictConnectorsData[p_connectorType][__i].listConnectedBusinessObjectsInformation;
                for(int __j = 0; __j < __listInfo.Count; __j++) {
                    if(p_hashCusips.Contains(__listInfo[__j].businessObjectUniqueID)) {
                        __indicesToRemove.Add(__i);
                        // Breaking here records each connector index once, even when several of
                        // its objects match.
                        break;
                    }
                }
            }

            // Removing from the highest index down keeps the lower recorded indices pointing at
            // the same items.
            for (int __i = __indicesToRemove.Count - 1; __i >= 0; __i--) {
                dictConnectorsData[p_connectorType].RemoveAt(__indicesToRemove[__i]);
            }
        }

        /// <summary>
        /// Removes the whole list for the type, so later lookups of that type return null or an
        /// empty list.
        /// </summary>
        public void RemoveAllBusinessObjectsOfType(BusinessObject.BusinessObjectType p_type) {
            if (dictBusinessObjectsData == null) {
                return;
            }

            if (dictBusinessObjectsData.ContainsKey(p_type)) {
                dictBusinessObjectsData.Remove(p_type);
            }
        }

        /// <summary>
        /// Flattens every type's list into one and measures all of them together at the given step.
        /// </summary>
        public void RecalculateMinMaxAxisValuesForStep(int p_step) {
            List<BusinessObjectSerializedData> __listData = new List<BusinessObjectSerializedData>();

            if (dictBusinessObjectsData != null) {
                foreach (BusinessObject.BusinessObjectType __type in dictBusinessObjectsData.Keys) {
                    __listData.AddRange(dictBusinessObjectsData[__type]);
                }
            }

            RecalculateMinMaxAxisValuesForStep(p_step, __listData);
        }

        /// <summary>
        /// The bounds are reset first, so the result covers only the selected objects in the given
        /// list at this step; if none is selected, the sentinels remain.
        /// </summary>
        public void RecalculateMinMaxAxisValuesForStep(int p_step, List<BusinessObjectSerializedData> p_listBusinessObject) {

            ResetMinMaxRiskReturn();

            AlbezaDebug.Log(DebugTagType.CARD, "RecalculateMinMaxAxisValuesForStep: " + p_step);

            for (int __j = 0; __j < p_listBusinessObject.Count; __j++) {
                if (p_listBusinessObject[__j].isSelected) {
                    float __xValue = p_listBusinessObject[__j].GetAxisValueByStep(xAxisValueType, p_step);
                    float __yValue = p_listBusinessObject[__j].GetAxisValueByStep(yAxisValueType, p_step);

                    UpdateMinMaxAxisValues(__xValue, __yValue);
                }
            }
        }

        public void RecalculateMinMaxAxisValuesForAllSteps() {
            //Sets the max and minimum risk return in a card;
            ResetMinMaxRiskReturn();

            AlbezaDebug.Log(DebugTagType.CARD, "RecalculateMinMaxAxisValuesForAllSteps");

            if (dictBusinessObjectsData == null) {
                return;
            }

            foreach (BusinessObject.BusinessObjectType __key in dictBusinessObjectsData.Keys) {

                List<BusinessObjectSerializedData> __listData = dictBusinessObjectsData[__key];

                // Steps are passed from 0 to endStep minus startStep, inclusive; a period with
                // startStep 10 and endStep 14 visits steps 0 through 4.
                int __numDatesForPeriod = (timePeriodVO.currentPeriod.endStep) - (timePeriodVO.currentPeriod.startStep);

                for (int i = 0; i <= __numDatesForPeriod; i++) {

                    for (int __j = 0; __j < __listData.Count; __j++) {
                        if (__listData[__j].isSelected) {
                            float __xValue = __listData[__j].GetAxisValueByStep(xAxisValueType, i);
                            float __yValue = __listData[__j].GetAxisValueByStep(yAxisValueType, i);

                            UpdateMinMaxAxisValues(__xValue, __yValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Averages x divided by y across every selected object and step, counting only pairs where
        /// y is positive. For example, the pairs (2,4) and (3,1) give (0.5 + 3) / 2 = 1.75.
        /// </summary>
        public float GetAxisValueAspectRatioForAllSteps() {

            float __totalAspectRatio = 0;
            float __count = 0;
            if (dictBusinessObjectsData == null) {
                return __totalAspectRatio / __count;
            }
            foreach (BusinessObject.BusinessObjectType __key in dictBusinessObjectsData.Keys) {

                List<BusinessObjectSerializedData> __listData = dictBusinessObjectsData[__key];

                int __numDatesForPeriod = (timePeriodVO.currentPeriod.endStep) - (timePeriodVO.currentPeriod.startStep);

                for (int i = 0; i <= __numDatesForPeriod; i++) {

                    for (int __j = 0; __j < __listData.Count; __j++) {
                        if (__listData[__j].isSelected) {
                            float __xValue = __listData[__j].GetAxisValueByStep(xAxisValueType, i);
                            float __yValue = __listData[__j].GetAxisValueByStep(yAxisValueType, i);

                            //Use % values to compare them independently from the specific unit that they represent
                            if (__yValue > 0) {
                                __totalAspectRatio += __xValue / __yValue;
                                __count++;
                            }
                        }
                    }
                }
            }

            return __totalAspectRatio / __count;
        }

        /// <summary>
        /// This only widens the bounds, and a point inside them changes nothing, so
        /// ResetMinMaxRiskReturn must run before a fresh measurement.
        /// </summary>
        public void UpdateMinMaxAxisValues(float p_xValue, float p_yValue) {
            if (p_xValue < minXAxisValue) {
                minXAxisValue = p_xValue;
            }
            if (p_xValue > maxXAxisValue) {
                maxXAxisValue = p_xValue;
            }
            if (p_yValue < minYAxisValue) {
                minYAxisValue = p_yValue;
            }
            if (p_yValue > maxYAxisValue) {
                maxYAxisValue = p_yValue;
            }
        }

        /// <summary>
        /// The bounds are seeded inverted, so the first point overwrites both of them.
        /// GetMinMaxScalingToFitBOs tests for these exact values to detect that no point was seen.
        /// </summary>
        public void ResetMinMaxRiskReturn() {
            minXAxisValue = 9999f;
            maxXAxisValue = -9999f;
            minYAxisValue = 9999f;
            maxYAxisValue = -9999f;
        }

        /// <summary>
        /// Unlike the ScalingToFit variants, this returns the raw bounds without padding.
        /// </summary>
        public void GetMinMaxAxisValuesForAllSteps(out Vector2 p_minScaling, out Vector2 p_maxScaling) {
            RecalculateMinMaxAxisValuesForAllSteps();

            p_minScaling = new Vector2(minXAxisValue, minYAxisValue);
            p_maxScaling = new Vector2(maxXAxisValue, maxYAxisValue);
        }

        public void GetMinMaxScalingToFitBOsForStep(int p_step, out Vector2 p_minScaling, out Vector2 p_maxScaling) {
            RecalculateMinMaxAxisValuesForStep(p_step);
            GetMinMaxScalingToFitBOs(out p_minScaling, out p_maxScaling);
        }

        public void GetMinMaxScalingToFitBOsForStep(int p_step, List<BusinessObject> p_listBusinessObject, out Vector2 p_minScaling, out Vector2 p_maxScaling) {

            List<BusinessObjectSerializedData> __listData = new List<BusinessObjectSerializedData>();

            foreach (BusinessObject __businessObject in p_listBusinessObject) {
                __listData.Add(__businessObject.GetBusinessObjectData());
            }

            RecalculateMinMaxAxisValuesForStep(p_step, __listData);

            GetMinMaxScalingToFitBOs(out p_minScaling, out p_maxScaling);
        }

        public void GetMinMaxScalingToFitBOsForStep(int p_step, List<BusinessObjectSerializedData> p_listBusinessObjectData, out Vector2 p_minScaling, out Vector2 p_maxScaling) {
            RecalculateMinMaxAxisValuesForStep(p_step, p_listBusinessObjectData);
            GetMinMaxScalingToFitBOs(out p_minScaling, out p_maxScaling);
        }

        public void GetMinMaxScalingToFitBOsForAllSteps(out Vector2 p_minScaling, out Vector2 p_maxScaling) {
            RecalculateMinMaxAxisValuesForAllSteps();
            GetMinMaxScalingToFitBOs(out p_minScaling, out p_maxScaling);
        }

        /// <summary>
        /// Pads each axis by a share of its spread: 10% for X and 25% for Y. With Y from 0 to 8 the
        /// pad is 2, giving -2 to 10. Zero spread or untouched sentinels fall back to the constant
        /// ranges.
        /// </summary>
        void GetMinMaxScalingToFitBOs(out Vector2 p_minScaling, out Vector2 p_maxScaling) {

            /*
            We take a little more than the absolute max value to make sure everything fits nicely.
            We also use a min value slightly smaller than the actual min, because of how the grid moves
            relative to the range that is provided to it.
           */

            float __xRangePad = (maxXAxisValue - minXAxisValue) * 0.1f;
            float __yRangePad = (maxYAxisValue - minYAxisValue) * 0.25f;

            if (__xRangePad == 0 || maxXAxisValue == -9999 || minXAxisValue == 9999) {
                p_minScaling.x = _constOffsetMinX;
                p_maxScaling.x = _constOffsetMaxX;
            }
            else {
                // The clamp limits how far below zero the X minimum may go: the result is the
                // larger of minimum minus pad and minus pad. With X from -5 to 5 the pad is 1, so
                // the minimum becomes -1 rather than -6; with X from 2 to 12 it becomes 1.
                var __minXValue = Mathf.Clamp(minXAxisValue - __xRangePad, -__xRangePad, minXAxisValue - __xRangePad);
                var __maxXValue = maxXAxisValue + __xRangePad;

                //If they are really close to 0, we make them even closer to zero. We dont want to have a large minimum scale
                __minXValue = Math.Abs(__minXValue) < 0.001f ? -0.1f : __minXValue;
                __maxXValue = Math.Abs(__maxXValue) < 0.001f ? 1f : __maxXValue;

                p_minScaling.x = __minXValue;
                p_maxScaling.x = __maxXValue;
            }

            if (__yRangePad == 0 || maxYAxisValue == -9999 || minYAxisValue == 9999) {
                p_minScaling.y = _constOffsetMinY;
                p_maxScaling.y = _constOffsetMaxY;
            }
            else {
                var __minYValue = minYAxisValue - __yRangePad;
                var __maxYValue = maxYAxisValue + __yRangePad;

                //If they are really close to 0, we make them even closer to zero. We dont want to have a large minimum scale
                __minYValue = Math.Abs(__minYValue) < 0.001f ? -1f : __minYValue;
                __maxYValue = Math.Abs(__maxYValue) < 0.001f ? 1f : __maxYValue;

                p_minScaling.y = __minYValue;
                p_maxScaling.y = __maxYValue;
            }
        }

        /// <summary>
        /// Converts the main camera's orthographic size into the visible world width and height,
        /// minus fixed margins of 0.5 and 1.5. For example, size 5 on a 1920x1080 screen gives
        /// about 17.78 by 10, returned as about 17.28 by 8.5.
        /// </summary>
        public Vector2 GetCalculatedScaleToFitScreen() {
            //Orthographic size is HALF the vertical Height. Size defined in World Units
            float __xAxisSize = (Camera.main.orthographicSize * ((float) CameraManager.instance.screenWidth / (float) CameraManager.instance.screenHeight) * 2f);
            float __yAxisSize = (Camera.main.orthographicSize * 2f);

            float __x = __xAxisSize - 0.5f;
            float __y = __yAxisSize - 1.5f;

            return new Vector2(__x, __y);
        }

        #region Data Getters

        /// <summary>
        /// Returns a new list holding the same references, cast through object, so T must match
        /// each entry's runtime type or the cast throws. A missing dictionary or type yields an
        /// empty list.
        /// </summary>
        public List<T> GetListBusinessObjectDataForType<T>(BusinessObject.BusinessObjectType p_businessObjectType) {

            List<T> __list = new List<T>();

            if (dictBusinessObjectsData == null) {
                return new List<T>();
            }

            if (!dictBusinessObjectsData.ContainsKey(p_businessObjectType)) {
                return new List<T>();
            }

            for (int i = 0; i < dictBusinessObjectsData[p_businessObjectType].Count; i++) {
                __list.Add((T)(object)dictBusinessObjectsData[p_businessObjectType][i]);
            }

            numberOfActiveEquities = __list.Count;

            numberOfActiveEquities = dictBusinessObjectsData[p_businessObjectType].Count;

            return __list;

        }

        /// <summary>
        /// Follows the same contract as the business object getter, applied to connectors; it does
        /// not touch numberOfActiveEquities.
        /// </summary>
        public List<T> GetListConnectorDataForType<T>(Connector.ConnectorType p_connectorType) {

            List<T> __list = new List<T>();

            if (dictConnectorsData == null) {
                return new List<T>();
            }

            if (!dictConnectorsData.ContainsKey(p_connectorType)) {
                return new List<T>();
            }

            for (int i = 0; i < dictConnectorsData[p_connectorType].Count; i++) {
                __list.Add((T)(object)dictConnectorsData[p_connectorType][i]);
            }

            return __list;

        }

        /// <summary>
        /// Finds the portfolio whose id equals activePortfolioID. Returns null when there are no
        /// portfolios or none of them matches.
        /// </summary>
        public PortfolioSerializedData GetActivePortfolioData() {

            if (dictBusinessObjectsData == null) {
                return null;
            }

            if (!dictBusinessObjectsData.ContainsKey(BusinessObject.BusinessObjectType.PORTFOLIO)) {
                return null;
            }

            List<BusinessObjectSerializedData> __listData = dictBusinessObjectsData[BusinessObject.BusinessObjectType.PORTFOLIO];

            for (int i = 0; i < __listData.Count; i++) {
                if (((PortfolioSerializedData)__listData[i]).id == activePortfolioID) {
                    return (PortfolioSerializedData)__listData[i];
                }
            }

            return null;
        }

        /// <summary>
        /// VISIBLE_PAGE: the page shown, at the current page's own size.
        /// </summary>
        public int GetPageIndex(Card.RequestDataScope p_scope) {
            return GetPageIndex(timePeriodVO.currentPeriod.currentPage.datesPerPage);
        }

        /// <summary>
        /// Counts pages back from the end of the period. With endStep minus startStep equal to 99,
        /// a current step of 10.6 and 30 dates per page, (99 - 10) / 30 floors to 2.
        /// </summary>
        public int GetPageIndex(int p_datesPerPage) {
            int __currentStep = roundedCurrentStepInPeriod;
            return Mathf.FloorToInt(((timePeriodVO.currentPeriod.endStep - timePeriodVO.currentPeriod.startStep) - __currentStep) / (float) p_datesPerPage);
        }

        #endregion Data Getters

        /// <summary>
        /// The time period and every business object and connector are cloned, and the filter
        /// dictionary is copied, so edits to the copy's lists leave this card alone. The
        /// listDataRequest list is shared by reference.
        /// </summary>
        public object Clone() {
            CardSerializedData __card = new CardSerializedData();

            __card.currentForm = currentForm;
            __card.equityGraphicComplementState = equityGraphicComplementState;
            __card.listDataRequest = listDataRequest;
            __card.timePeriodVO = (TimePeriodVO) timePeriodVO.Clone();
            __card.date = date;
            __card.currentStep = currentStep;
            __card.maxXAxisValue = maxXAxisValue;
            __card.minXAxisValue = minXAxisValue;
            __card.maxYAxisValue = maxYAxisValue;
            __card.minYAxisValue = minYAxisValue;
            __card.cardSize = cardSize;
            __card.originalCardSize = originalCardSize;
            __card.cardPosition = cardPosition;
            __card.originalCardPosition = originalCardPosition;
            __card.maxScaling = maxScaling;
            __card.minScaling = minScaling;
            __card.scaleRange = maxScaling - minScaling;
            __card.xAxisValueType = xAxisValueType;
            __card.yAxisValueType = yAxisValueType;
            __card.numberOfActiveEquities = numberOfActiveEquities;
            __card.activePortfolioID = activePortfolioID;

            if (dictBusinessObjectsData != null) {
                __card.dictBusinessObjectsData = new Dictionary<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>>();
                foreach (var __kvp in dictBusinessObjectsData) {

                    BusinessObject.BusinessObjectType __type = __kvp.Key;
                    __card.dictBusinessObjectsData.Add(__type, new List<BusinessObjectSerializedData>());

                    List<BusinessObjectSerializedData> __list = __kvp.Value;
                    for (int i = 0; i < __list.Count; i++) {
                        __card.dictBusinessObjectsData[__type].Add((BusinessObjectSerializedData)__list[i].Clone());
                    }
                }
            }

            if (dictConnectorsData != null) {
                __card.dictConnectorsData = new Dictionary<Connector.ConnectorType, List<ConnectorSerializedData>>();

                foreach (var __kvp in dictConnectorsData) {

                    Connector.ConnectorType __type = __kvp.Key;
                    __card.dictConnectorsData.Add(__type, new List<ConnectorSerializedData>());

                    List<ConnectorSerializedData> __list = __kvp.Value;
                    for (int i = 0; i < __list.Count; i++) {
                        __card.dictConnectorsData[__type].Add((ConnectorSerializedData)__list[i].Clone());
                    }
                }
            }

            if (dictFilteredBusinessObjectTypes != null) {
                __card.dictFilteredBusinessObjectTypes = new Dictionary<BusinessObject.BusinessObjectType, bool>(dictFilteredBusinessObjectTypes);
            }

            return __card;
        }
    }
}
