/*
 * Holds a security group's serialized data, filled from either a value object or paginated page
 * data. InitializeData resets the group fields before passing control to the base class. The two
 * InitializeDataWith overrides derive groupNumber and the name override from a label string in
 * their source. RecalculateData routes by container type and appends one entry per time step to
 * the inherited per-step lists (risk, return, market cap and so on), then sets the period-level
 * ratios. SecurityGroup reads listMarketCap by step to size its shape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Backend.VO;

namespace Beltato
{
	public class SecurityGroupSerializedData : SecuritySerializedData
	{
		public int groupNumber;

		public string groupNumberNameOverride;
		public float baseAverageMarketCap;
		public List<string> listSecurityIDs;

		public DateTime creationDate;

		/// <summary>
		/// Returns null when no VO is attached; otherwise it casts, which throws if the VO is not a
		/// SecurityGroupVO.
		/// </summary>
		public SecurityGroupVO securityGroupVO
		{
			get
			{
				if (_securityVO == null)
					return null;

				return (SecurityGroupVO)_securityVO;
			}
		}

		/// <summary>
		/// The defaults are set before the base call so the empty listSecurityIDs exists when
		/// member cusips are added to it.
		/// </summary>
		public override void InitializeData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			baseAverageMarketCap = 0f;

			securityColor = Color.white;

			securityType = Security.SecurityType.SECURITY_GROUP;

			listSecurityIDs = new List<string>();

			base.InitializeData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
		}

		protected override object[] InitializeDataWithVO(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			base.InitializeDataWithVO(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);

			// Member cusips are added in securityList order.
			for (int i = 0; i < securityGroupVO.securityList.Count; i++)
			{
				listSecurityIDs.Add(securityGroupVO.securityList[i].cusip);
			}

			// A one-character groupName is parsed as the number; a longer one gives number 0 and
			// becomes the name override below. So "7" gives 7 with override "", and "Tech" gives 0
			// with override "Tech".
			if (securityGroupVO.groupName != null)
			{
				groupNumber = securityGroupVO.groupName.Length < 2 ?
				int.Parse(securityGroupVO.groupName) : 0;
			}

			// A second data argument replaces the number derived above. It must be a boxed int, or
			// the cast throws.
			groupNumber = p_dataArgs.Length >= 2 ? (int)p_dataArgs[1] : groupNumber;

			if (securityGroupVO.groupName != null)
			{
				groupNumberNameOverride = securityGroupVO.groupName.Length > 1 ? securityGroupVO.groupName : "";
			}

			// DateTime.MinValue counts as "no date", and in that case creationDate keeps its
			// current value.
			if (securityGroupVO.createDate != DateTime.MinValue)
			{
				creationDate = securityGroupVO.createDate;
			}

			// A third data argument replaces the override taken from groupName above; with fewer
			// than three, the override from groupName is kept.
			groupNumberNameOverride = p_dataArgs.Length >= 3 ? (string)p_dataArgs[2] : groupNumberNameOverride;

			return new object[] { securityGroupVO };
		}

		protected override object[] InitializeDataWithPageData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{

			base.InitializeDataWithPageData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);

			// The first data argument must be a SecurityGroupPaginationObject. Its cusip list is
			// assigned by reference, so both objects share one list.
			SecurityGroupPaginationObject paginationObject = (SecurityGroupPaginationObject)p_dataArgs[0];

			listSecurityIDs = paginationObject.listSecurityCUSIPs;

			if (paginationObject.groupNumber != null)
			{
				// Same label rule as the VO path: one character is parsed as the number, while a
				// longer label gives 0 and becomes the override.
				groupNumber = paginationObject.groupNumber.Length < 2 ?
				int.Parse(paginationObject.groupNumber) : 0;
			}

			if (paginationObject.groupNumber != null)
			{
				groupNumberNameOverride = paginationObject.groupNumber.Length > 1 ? paginationObject.groupNumber : "";
			}

			return new object[] { paginationObject };
		}

		public override void RecalculateData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			switch (p_dataContainerType)
			{
				case DataContainerType.VALUE_OBJECT:
				{
					// The VO path returns early when the period's start and end ticks match the
					// last recalculated period. The page path below has no such check and
					// recalculates every time.
					if (lastRecalculatedPeriod != null && p_timePeriod.currentPeriod.endDate.Ticks == lastRecalculatedPeriod.currentPeriod.endDate.Ticks && p_timePeriod.currentPeriod.startDate.Ticks == lastRecalculatedPeriod.currentPeriod.startDate.Ticks)
						return;

					base.RecalculateData(p_timePeriod, p_listDataRequestType, DataContainerType.VALUE_OBJECT, p_dataArgs);

					RecalculateDataWithValueObject(p_timePeriod, p_listDataRequestType);
					break;
				}

				case DataContainerType.PAGE_DATA:
				{
					base.RecalculateData(p_timePeriod, p_listDataRequestType, DataContainerType.PAGE_DATA, p_dataArgs);

					RecalculateDataWithPageData(p_timePeriod, p_listDataRequestType, (SecurityGroupPaginationObject)p_dataArgs[0]);
					break;
				}
			}
		}

		/// <summary>
		/// Walks steps startStep to endStep inclusive. A step exists only if its date is on or
		/// after the group's createDate, the group has price data for that date, and every member
		/// security does too. Shares outstanding and market cap are averaged over members: caps 100
		/// and 300 give 200. Risk, return and the prices come from the group's own data.
		/// </summary>
		private void RecalculateDataWithValueObject(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType)
		{

			SecurityGroupVO _securityGroupVO = (SecurityGroupVO)_securityVO;

			List<float> returnList = p_listDataRequestType.Contains(DataRequestType.BESTFIT_DATA) ? new List<float>() : null;

			for (int i = p_timePeriod.currentPeriod.startStep; i <= p_timePeriod.currentPeriod.endStep; i++)
			{

				// Step i indexes the whole list of environment dates for the period's frequency,
				// not an offset within the period.
				List<DateTime> envDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];

				var currentDate = envDates[i];

				List<SecurityVO.PriceData> listGroupPriceData = new List<SecurityVO.PriceData>();
				SecurityVO.PriceData groupPriceData = null;
				bool groupPriceDataExist = true;

				//If the group didn't exist yet at this date then it has nothing
				if (currentDate.Ticks >= _securityGroupVO.createDate.Ticks)
				{
					groupPriceData = _securityGroupVO.priceDataHistory.Find(x => x.date == currentDate);

					//If every security in a group has price data then we can increment the marketcap
					//otherwise no such price data exists and the group doesnt exist at that date
					if (groupPriceData != null)
					{
						for (int j = 0; j < _securityGroupVO.securityList.Count; j++)
						{

							var priceData = _securityGroupVO.securityList[j].priceDataHistory.Find(x => x.date == currentDate);
							if (priceData != null)
							{
								listGroupPriceData.Add(priceData);
							}
							else
							{
								groupPriceDataExist = false;
								break;
							}
						}
					}
					else
					{
						groupPriceDataExist = false;
					}
				}
				else
				{
					groupPriceDataExist = false;
				}

				//Only add the data if the whole security group has an existing data
				if (groupPriceDataExist)
				{
					float groupSharesOutstanding = 0f;
					float groupMarketCap = 0f;

					// listGroupPriceData[j] matches securityList[j] because the loop above adds
					// entries in the same order, and this point is only reached when no member was
					// missing.
					for (int j = 0; j < _securityGroupVO.securityList.Count; j++)
					{
						groupSharesOutstanding += listGroupPriceData[j].sharesOutstanding;
						groupMarketCap += listGroupPriceData[j].marketCap;
					}

					groupSharesOutstanding = groupSharesOutstanding / _securityGroupVO.securityList.Count;
					groupMarketCap = groupMarketCap / _securityGroupVO.securityList.Count;


					listRisk.Add((float)_securityGroupVO.getRiskByDate(currentDate));
					float averageReturn = _securityGroupVO.getAverageReturnByDate(currentDate);
					listReturn.Add(averageReturn);

					if (p_listDataRequestType.Contains(DataRequestType.BESTFIT_DATA))
					{
						returnList.Add(averageReturn);
					}

					listMarketCap.Add(groupMarketCap);
					listSharesOutstanding.Add(groupSharesOutstanding);
					listAdjustedPrice.Add(groupPriceData.adjustedPrice);
					listClosePrice.Add(groupPriceData.closePrice);

				}
				else
				{

					// Zeros keep every per-step list the same length as listExistInStep, so step
					// indexes stay aligned.
					listRisk.Add(0f);
					listReturn.Add(0f);
					listMarketCap.Add(0f);
					listSharesOutstanding.Add(0f);
					listAdjustedPrice.Add(0f);
					listClosePrice.Add(0f);

					if (p_listDataRequestType.Contains(DataRequestType.BESTFIT_DATA))
					{
						// The best-fit input still gets the group's average return for steps where
						// the group does not exist.
						returnList.Add(_securityGroupVO.getAverageReturnByDate(currentDate));
					}
				}

				listExistInStep.Add(groupPriceDataExist);
			}

			// The best fit is computed only for an ANALYSIS period with BESTFIT_DATA requested;
			// otherwise slope and correlation are reset to 0.
			if (p_timePeriod.currentPeriod.timePeriodType == TimePeriodType.ANALYSIS && p_listDataRequestType.Contains(DataRequestType.BESTFIT_DATA))
			{
				//Property bestfit
				StatsCalculator.BestFit bestFitLine = DataManager.instance.getBestFitforReturn(returnList, null);
				this.slope = bestFitLine.slope;
				this.correlation = bestFitLine.rSquare;
			}
			else
			{
				this.slope = 0;
				this.correlation = 0;

			}

			// Values are taken at the period's end date. Unlike slope and accrual, these fields
			// are not reset when the condition fails; they keep their previous values.
			if (p_timePeriod.currentPeriod.timePeriodType == TimePeriodType.ANALYSIS && p_listDataRequestType.Contains(DataRequestType.FINALCIAL_DATA))
			{
				//Property bookToMarket
				this.bookToMarket = _securityGroupVO.getBookToMarket(p_timePeriod.currentPeriod.endDate);

				//Property bookValue
				this.bookValue = _securityGroupVO.getBookValue(p_timePeriod.currentPeriod.endDate);

				//Property totalAssets
				this.totalAssets = _securityGroupVO.getTotalAssets(p_timePeriod.currentPeriod.endDate);

				//Property earningsToPrice
				this.earningsToPrice = _securityGroupVO.getEarningsToPrice(p_timePeriod.currentPeriod.endDate);

				//Property totalEarnings
				this.totalEarnings = _securityGroupVO.getTotalEarnings(p_timePeriod.currentPeriod.endDate);
			}

			// Averages only over members that have a balance sheet at the end date, reducing the
			// divisor for each member without one. With three members, one missing and accruals 10
			// and 20, accrual is 15. Each member must be a PredefinedSecurityVO and an EquityVO
			// for the casts to succeed.
			if (p_timePeriod.currentPeriod.timePeriodType == TimePeriodType.ANALYSIS && p_listDataRequestType.Contains(DataRequestType.ACCRUAL_DATA))
			{
				//Property accrual
				float accTotal = 0;
				float accRatioTotal = 0;
				int avgLength = _securityGroupVO.securityList.Count;
				for (int i = 0; i < _securityGroupVO.securityList.Count; i++)
				{
					PredefinedSecurityVO pVO = (PredefinedSecurityVO)_securityGroupVO.securityList[i];
					BalanceSheetVO bVO = pVO.getBalanceSheet(p_timePeriod.currentPeriod.endDate);
					if (bVO != null)
					{
						float currentAccrual = DataManager.instance.getAccrual((EquityVO)_securityGroupVO.securityList[i], p_timePeriod.currentPeriod.endDate);
						accTotal += currentAccrual;
						accRatioTotal += currentAccrual / bVO.totalAssets;
					}
					else
					{
						avgLength--;
					}
				}

				this.accrual = accTotal / avgLength;
				//Property accrualRatio
				this.accrualRatio = accRatioTotal / avgLength;
			}
			else
			{
				this.accrual = 0;
				this.accrualRatio = 0;
			}
		}

		/// <summary>
		/// Copies precomputed values from the page object. The page's accrual field goes into
		/// accrualRatio, and accrual itself is not set here.
		/// </summary>
		private void RecalculateDataWithPageData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, SecurityGroupPaginationObject p_securityGroupPageData)
		{
			this.creationDate = p_securityGroupPageData.creationDate;

			if (p_listDataRequestType.Contains(DataRequestType.BESTFIT_DATA))
			{
				this.slope = p_securityGroupPageData.slope;
				this.correlation = p_securityGroupPageData.correlation;
			}

			if (p_listDataRequestType.Contains(DataRequestType.ACCRUAL_DATA))
			{
				this.accrualRatio = p_securityGroupPageData.accrual;
			}

			// Makes endPageStep - startPageStep + 1 entries. With startStep 10, startPageStep 5
			// and endPageStep 7, it reads dates at indexes 15, 16 and 17.
			for (int i = 0; i <= p_timePeriod.currentPeriod.currentPage.endPageStep - p_timePeriod.currentPeriod.currentPage.startPageStep; i++)
			{
				var date = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType][p_timePeriod.currentPeriod.startStep + p_timePeriod.currentPeriod.currentPage.startPageStep + i];

				SecurityPaginationObject.PerDateData pageData = new SecurityPaginationObject.PerDateData();
				// Dates missing from the page dictionary, or a null dictionary, are added as not
				// existing, with zeros in every list.
				if (p_securityGroupPageData.dictDataPerDate != null && p_securityGroupPageData.dictDataPerDate.TryGetValue(date, out pageData))
				{
					this.listExistInStep.Add(true);
					this.listRisk.Add(pageData.cumulativeRisk);
					this.listReturn.Add(pageData.cumulativeReturn);
					this.listSharesOutstanding.Add(pageData.sharesOutstanding);
					this.listAdjustedPrice.Add(pageData.adjustedPrice);
					this.listClosePrice.Add(pageData.closePrice);
					this.listMarketCap.Add(pageData.marketCap);
				}
				else
				{
					this.listExistInStep.Add(false);
					this.listRisk.Add(0);
					this.listReturn.Add(0);
					this.listSharesOutstanding.Add(0);
					this.listAdjustedPrice.Add(0);
					this.listClosePrice.Add(0);
					this.listMarketCap.Add(0);
				}
			}

			if (p_listDataRequestType.Contains(DataRequestType.FINALCIAL_DATA))
			{
				this.bookToMarket = p_securityGroupPageData.bookToMarket;
				this.earningsToPrice = p_securityGroupPageData.earningsToPrice;

				// Book value, earnings and assets come from the entry for the page's end date; the
				// two ratios come from the page object itself.
				SecurityPaginationObject.PerDateData pageData = new SecurityPaginationObject.PerDateData();
				if (p_securityGroupPageData.dictDataPerDate != null && p_securityGroupPageData.dictDataPerDate.TryGetValue(p_timePeriod.currentPeriod.currentPage.endPageDate, out pageData))
				{
					this.bookValue = pageData.bookValue;
					this.totalEarnings = pageData.totalEarnings;
					this.totalAssets = pageData.totalAssets;
				}
				else
				{
					this.bookValue = 0;
					this.totalEarnings = 0;
					this.totalAssets = 0;
				}
			}
		}

		public override string GetUniqueID()
		{
			return cusip;
		}

		/// <summary>
		/// Base fields are copied by CopySecuritySerializedData. The cusip list is copied into a
		/// new list, so changes to the clone's list do not reach this instance.
		/// </summary>
		public override object Clone()
		{
			var serializedData = new SecurityGroupSerializedData();
			serializedData.CopySecuritySerializedData(this);

			serializedData.groupNumber = groupNumber;
			serializedData.groupNumberNameOverride = groupNumberNameOverride;
			serializedData.baseAverageMarketCap = baseAverageMarketCap;
			serializedData.listSecurityIDs = new List<string>(this.listSecurityIDs);
			serializedData.creationDate = this.creationDate;

			return serializedData;
		}
	}
}
