/*
 * Holds one composite index's per-step series and fills them either from a full value object or
 * from one page of per-date data. InitializeData sets the flags and type, records the code (and
 * the value object on that path), then hands off to RecalculateData. RecalculateData runs the base
 * recalculation, replaces this class's four lists and appends one entry per step to them and to
 * listExistInStep, listRisk and listReturn, keeping all seven aligned by position. The code serves
 * as the unique ID, and Clone copies the lists but shares the value object.
 */
using System;
using System.Collections.Generic;

/**
	* Serialized data for Composit Index object
	*/

namespace Beltato
{
	public class CompositeIndexSerializedData : BusinessObjectSerializedData
	{
		public CompositeIndexVO compositeIndexVO;
		public String code;
		
		public List<float> listAveragePeriodicReturn;
		public List<float> listSharpeRatio;
		public List<float> listGain;
		public List<float> listPeriodReturn;
		
		public bool isAvailable;
		
		/// <summary>
		/// Both handled paths read only p_dataArgs[0], cast to the type that matches the container,
		/// so a mismatched argument throws InvalidCastException. Any other container type still
		/// sets the flags but leaves code null and computes nothing.
		/// </summary>
		public override void InitializeData (TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			isSelected = true;
			isAvailable = true;
			businessObjectType = BusinessObject.BusinessObjectType.COMPOSITE_INDEX;

			switch (p_dataContainerType)
			{
				case DataContainerType.VALUE_OBJECT:
					CompositeIndexVO currentCompositeIndexVO = (CompositeIndexVO)p_dataArgs[0];
					
					compositeIndexVO = currentCompositeIndexVO;
					code = currentCompositeIndexVO.code;
					RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, new object[] {currentCompositeIndexVO});
					break;
				case DataContainerType.PAGE_DATA:
					CompositeIndexPaginationObject comPageData = (CompositeIndexPaginationObject)p_dataArgs[0];
					
					code = comPageData.code;
					RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, new object[] {comPageData});
					break;
			}
		}
		
		public override void RecalculateData (TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			switch(p_dataContainerType)
			{
				case DataContainerType.VALUE_OBJECT:
					
					// A value-object recalculation returns early when the period's start and end
					// dates equal lastRecalculatedPeriod's to the tick. The page path has no such
					// check and rebuilds every time.
					if(lastRecalculatedPeriod != null && p_timePeriod.currentPeriod.endDate.Ticks == lastRecalculatedPeriod.currentPeriod.endDate.Ticks && p_timePeriod.currentPeriod.startDate.Ticks == lastRecalculatedPeriod.currentPeriod.startDate.Ticks)
					{
						return;
					}
					
					base.RecalculateData(p_timePeriod, p_listDataRequestType, DataContainerType.VALUE_OBJECT);

					// The lists are replaced with new instances rather than cleared, so lists
					// handed out earlier keep their old values.
					listAveragePeriodicReturn = new List<float>();
					listSharpeRatio = new List<float>();
					listGain = new List<float>();
					listPeriodReturn = new List<float>();
					
					RecalculateDateWithValueObject(p_timePeriod, (CompositeIndexVO)p_dataArgs[0]);
					break;

				case DataContainerType.PAGE_DATA:
					base.RecalculateData(p_timePeriod, p_listDataRequestType, DataContainerType.PAGE_DATA);

					listAveragePeriodicReturn = new List<float>();
					listSharpeRatio = new List<float>();
					listGain = new List<float>();
					listPeriodReturn = new List<float>();
					
					RecalculateDateWithPageData(p_timePeriod, (CompositeIndexPaginationObject)p_dataArgs[0]);
					break;
			}
		}

		private void RecalculateDateWithValueObject (TimePeriodVO p_timePeriod, CompositeIndexVO p_compositeIndexVO)
		{
			compositeIndexVO = p_compositeIndexVO;

			// Steps run from startStep to endStep inclusive over the date list for the current
			// analysis frequency; for example, steps 3 to 5 add three entries to each list. Each
			// date is matched to the value object's rows by exact DateTime equality, and Find
			// keeps the first match.
			List<DateTime> listCurrentStepDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];
			for(int i=p_timePeriod.currentPeriod.startStep; i<=p_timePeriod.currentPeriod.endStep; i++)
			{
				DateTime __currentDate = listCurrentStepDates[i];

				CompositeIndexVO.IndexRiskReturn currentIndex = compositeIndexVO.listIndexRiskReturn.Find(x => x.asOfDate == __currentDate);
				
				if(currentIndex != null)
				{
					listExistInStep.Add(true);
					
					listRisk.Add((float)currentIndex.riskByTotalReturn);
					listReturn.Add(currentIndex.cumulativeTotalReturn);
					
					listAveragePeriodicReturn.Add(compositeIndexVO.getAveragePeriodicReturn(p_timePeriod, __currentDate));
					// The Sharpe ratio is looked up by step index i, while the average and weekly
					// returns are looked up by date.
					listSharpeRatio.Add(compositeIndexVO.getSharpeRatio(p_timePeriod, i));
					
					listGain.Add(currentIndex.gain);
					
					listPeriodReturn.Add(compositeIndexVO.getIndividualWeeklyPeriodicReturn(p_timePeriod, __currentDate));
				}
				else
				{
					// A date with no row is padded with zeros and flagged false, so positions stay
					// aligned across all seven lists.
					listExistInStep.Add(false);
					
					listRisk.Add(0f);
					listReturn.Add(0f);
					
					listAveragePeriodicReturn.Add(0f);
					listSharpeRatio.Add(0f);
					
					listGain.Add(0f);
					
					listPeriodReturn.Add(0f);
				}
			}
		}

		private void RecalculateDateWithPageData (TimePeriodVO p_timePeriod, CompositeIndexPaginationObject p_compositeIndexPageData)
		{
			// The page covers endPageStep - startPageStep + 1 steps, with page steps counted from
			// the period's startStep. For example, startStep 10 and page steps 4 to 6 read dates
			// 14, 15 and 16.
			for(int i=0; i<=p_timePeriod.currentPeriod.currentPage.endPageStep - p_timePeriod.currentPeriod.currentPage.startPageStep; i++)
			{
				DateTime __currentDate = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType][p_timePeriod.currentPeriod.startStep + p_timePeriod.currentPeriod.currentPage.startPageStep + i];
				
				CompositeIndexPaginationObject.PerDateData currentStepData;

				// Lookup is by exact DateTime key, so a date with a different time component
				// counts as missing.
				if(p_compositeIndexPageData.dictDataPerDate.TryGetValue(__currentDate, out currentStepData))
				{
					listExistInStep.Add(true);

					listRisk.Add(currentStepData.cumulativeRisk);
					listReturn.Add(currentStepData.cumulativeReturn);

					listAveragePeriodicReturn.Add(currentStepData.averagePeriodicReturn);
					listSharpeRatio.Add(currentStepData.sharpeRatio);

					listGain.Add(currentStepData.gain);
					
					// Page data supplies no period return, so listPeriodReturn holds only zeros on
					// this path.
					listPeriodReturn.Add(0f);
				}
				else
				{
					listExistInStep.Add(false);
					
					listRisk.Add(0f);
					listReturn.Add(0f);
					
					listAveragePeriodicReturn.Add(0f);
					listSharpeRatio.Add(0f);
					
					listGain.Add(0f);
					
					listPeriodReturn.Add(0f);
				}
			}
		}
		
		/// <summary>
		/// The code is the ID, so two objects with the same code report the same ID.
		/// </summary>
		public override string GetUniqueID ()
		{
			return code;
		}

		/// <summary>
		/// The four lists are copied into new instances so the clone can be recalculated
		/// independently, while compositeIndexVO is shared by reference. The lists must already
		/// exist, which means RecalculateData must have run through a handled path, or new List
		/// throws ArgumentNullException.
		/// </summary>
		public override object Clone ()
		{
			CompositeIndexSerializedData copyInstance = new CompositeIndexSerializedData();
			copyInstance.CopyBusinessObjectSerializedData (this);
			copyInstance.compositeIndexVO = compositeIndexVO;
			copyInstance.code = code;
			copyInstance.isAvailable = isAvailable;
			copyInstance.listAveragePeriodicReturn = new List<float> (listAveragePeriodicReturn);
			copyInstance.listSharpeRatio = new List<float> (listSharpeRatio);
			copyInstance.listGain = new List<float> (listGain);
			copyInstance.listPeriodReturn = new List<float> (listPeriodReturn);
			return copyInstance;
		}
	}
}
