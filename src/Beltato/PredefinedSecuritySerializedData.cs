/*
 * Fills a predefined security's per-step data from either a full SecurityVO or one page of
 * pagination data. It keeps that data in seven parallel lists: existence flag, risk, return,
 * shares outstanding, adjusted price, close price and market cap. It also holds scalar fit and
 * financial figures. Each initialize path copies the identity fields, resolves the security and
 * market cap types, then calls RecalculateData. RecalculateData sends the work to the value-object
 * filler or the page-data filler according to the container type. Clone and
 * CopySecuritySerializedData carry this subclass's extra fields across copies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Backend.VO;
using Beltato.Static;
using Security = Beltato.Security;

namespace Beltato
{
	public class PredefinedSecuritySerializedData : SecuritySerializedData
	{
		/// <summary>
		/// Parsed by name from the source text in ParseMarketCapType, falling back to SMALL.
		/// </summary>
		public Security.MarketCapType marketCapType;
		/// <summary>
		/// Taken straight from page data on that path; on the value-object path it is overwritten
		/// with the last market cap appended to listMarketCap.
		/// </summary>
		public float latestMarketCap;
		public MarketType marketType;
		public string displaySymbol;

		public PredefinedSecuritySerializedData() { }

		/// <summary>
		/// Sets only the identity fields; lists and type fields stay unset until an initialize call
		/// runs.
		/// </summary>
		public PredefinedSecuritySerializedData(PredefinedSecurityPaginationObject p_pageData) : base()
		{
			this.cusip = p_pageData.cusip;
			this.symbol = p_pageData.symbol;
			this.displaySymbol = p_pageData.displayedSymbol;
		}

		/// <summary>
		/// Only forwards to the base, which picks the VO or page-data initializer below.
		/// </summary>
		public override void InitializeData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			base.InitializeData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
		}

		protected override object[] InitializeDataWithVO(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			// The base's result is written over p_dataArgs from index 0, so the SecurityVO read
			// next is whatever the base left in the first slot.
			base.InitializeDataWithVO(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs).CopyTo(p_dataArgs, 0);

			this._securityVO = (SecurityVO)p_dataArgs[0];
			this.symbol = this._securityVO.symbol;
			this.displaySymbol = this._securityVO.displaySymbol;
			this.companyName = this._securityVO.companyName;
			this.sector = this._securityVO.sector;
			// The VO's type text is read as the page data's is, and one that names no type gives
			// EQUITY. securityType must be set before ParseMarketCapType reads it on the next lines.
			Enum.TryParse(SecurityUtils.SnakeCaseAllCaps(this._securityVO.securityType ?? ""), out this.securityType);
			this.securityColor = this.ConvertHexToColor(this._securityVO.colorHex);
			this.marketCapType = this.ParseMarketCapType(this._securityVO.marketCapType);
			this.marketType = this._securityVO.marketType;
			// Only the VO is passed on, because RecalculateDataWithValueObject reads its dates and
			// prices from _securityVO rather than from the arguments.
			this.RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, new object[] { this._securityVO });

			return p_dataArgs;
		}

		/// <summary>
		/// Expects the page object in p_dataArgs[0] and a second argument in p_dataArgs[1], which
		/// is passed through to the base recalculation unchanged.
		/// </summary>
		protected override object[] InitializeDataWithPageData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			PredefinedSecurityPaginationObject t_pageData = (PredefinedSecurityPaginationObject)p_dataArgs[0];

			this.cusip = t_pageData.cusip;
			this.symbol = t_pageData.symbol;
			this.displaySymbol = t_pageData.displayedSymbol;
			this.companyName = t_pageData.companyName;
			this.sector = t_pageData.sector;
			this.latestMarketCap = t_pageData.latestMarketCap;

			// The page's type text is normalised to the enum's all-caps naming before parsing.
			string t_securityType = SecurityUtils.SnakeCaseAllCaps(t_pageData.securityType);

			if (Enum.TryParse(t_securityType, out Security.SecurityType t_securityTypeEnum))
			{
				this.securityType = t_securityTypeEnum;
			}
			else
			{
				Debug.LogError("NO SECURITY TYPE FOUND: " + t_pageData.securityType);
				this.securityType = Security.SecurityType.EQUITY; // default
			}

			this.securityColor = this.ConvertHexToColor(t_pageData.securityColorHex);
			this.marketCapType = this.ParseMarketCapType(t_pageData.marketCapType);

			this.RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, new object[] { t_pageData, p_dataArgs[1] });

			return p_dataArgs;
		}

		/// <summary>
		/// Enum.TryParse matches names case-sensitively, so "LARGE" gives LARGE while "Large"
		/// fails. Any failure or null returns SMALL. A failed parse is logged only for types other
		/// than ETF and MUTUAL_FUNDS, so securityType must already hold its final value. A null
		/// value is always logged as an error.
		/// </summary>
		private Security.MarketCapType ParseMarketCapType(string p_value)
		{
			if (p_value != null)
			{
				if (Enum.TryParse(p_value, out Security.MarketCapType output))
				{
					return output;
				}
				else if (securityType != Security.SecurityType.ETF && securityType != Security.SecurityType.MUTUAL_FUNDS)
				{
					Debug.Log("ERROR PARSING MARKET TYPE:" + symbol + " - " + p_value);
				}
			}
			else
			{
				Debug.LogError("NULL MARKET TYPE FOR:" + cusip + " - " + symbol);
			}
			return Security.MarketCapType.SMALL;
		}

		public override void RecalculateData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			// Container types other than these two do nothing.
			switch (p_dataContainerType)
			{
				case DataContainerType.VALUE_OBJECT:

					// If the requested period has the same start and end ticks as the last
					// recalculated one, neither the base nor the value-object recalculation runs.
					// The page-data branch has no such check.
					if (this.lastRecalculatedPeriod != null && p_timePeriod.currentPeriod.endDate.Ticks == this.lastRecalculatedPeriod.currentPeriod.endDate.Ticks &&
                        p_timePeriod.currentPeriod.startDate.Ticks == this.lastRecalculatedPeriod.currentPeriod.startDate.Ticks)
					{
						return;
					}
					base.RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
					this.RecalculateDataWithValueObject(p_timePeriod, p_listDataRequestType);
					break;
				case DataContainerType.PAGE_DATA:
					base.RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
					this.RecalculateDataWithPageData(p_timePeriod, p_listDataRequestType, (PredefinedSecurityPaginationObject)p_dataArgs[0]);
					break;
			}
		}

		/// <summary>
		/// Walks the steps from startStep to endStep inclusive and appends one entry per step to
		/// every list. For example, steps 3 to 5 add three entries. It does not clear the lists, so
		/// earlier contents stay in front.
		/// </summary>
		protected virtual void RecalculateDataWithValueObject(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType)
		{
			PredefinedSecurityVO t_predefinedSecurityVO = (PredefinedSecurityVO)this._securityVO;

			for (int i = p_timePeriod.currentPeriod.startStep; i <= p_timePeriod.currentPeriod.endStep; i++)
			{
				// Steps index the environment dates directly, so step i is the i-th date of the
				// current frequency.
				List<DateTime> t_environmentDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];
				DateTime t_currentDate = t_environmentDates[i];
				Boolean t_exist = true;

				List<SecurityVO.SecurityRiskReturn> t_listSecurityRiskReturn = t_predefinedSecurityVO.listSecurityRiskReturn;
				SecurityVO.SecurityRiskReturn t_riskReturnData = null;
				// Searched from the end for an exact DateTime match, time of day included; the
				// last matching entry wins.
				for (int j = t_listSecurityRiskReturn.Count - 1; j >= 0; j--)
				{
					if (t_listSecurityRiskReturn[j].asOfDate == t_currentDate)
					{
						t_riskReturnData = t_listSecurityRiskReturn[j];
						break;
					}
				}

				List<SecurityVO.PriceData> t_listPriceData = t_predefinedSecurityVO.priceDataHistory;
				SecurityVO.PriceData t_priceData = null;
				for (int j = t_listPriceData.Count - 1; j >= 0; j--)
				{
					if (t_listPriceData[j].date == t_currentDate)
					{
						t_priceData = t_listPriceData[j];
						break;
					}
				}

				// Outside the effective period, zeros are stored and the step is marked missing
				// even when data exists. Logging happens only inside the period.
				if (isOnEffectivePeriod && t_riskReturnData != null && t_priceData != null)
				{
					this.listRisk.Add((float)t_riskReturnData.risk);
					this.listReturn.Add(t_riskReturnData.cumulativeReturn);
					this.listSharesOutstanding.Add(t_priceData.sharesOutstanding);
					this.listAdjustedPrice.Add(t_priceData.adjustedPrice);
					this.listClosePrice.Add(t_priceData.closePrice);
					this.listMarketCap.Add(t_priceData.marketCap);
				}
				else
				{
					if (isOnEffectivePeriod)
					{
						if (t_riskReturnData == null)
						{
							AlbezaDebug.Log(DebugTagType.DATA_TESTS, securityType + " " + t_predefinedSecurityVO.symbol + " MISSING RISK RETURN DATA FOR " + t_currentDate);
						}
						if (t_priceData == null)
						{
							AlbezaDebug.Log(DebugTagType.DATA_TESTS, securityType + " " + t_predefinedSecurityVO.symbol + " MISSING PRICE DATA FOR " + t_currentDate);
						}
					}
					// A missing step still appends a zero to every list so all seven stay the same
					// length.
					t_exist = false;
					this.listRisk.Add(0);
					this.listReturn.Add(0);
					this.listSharesOutstanding.Add(0);
					this.listAdjustedPrice.Add(0);
					this.listClosePrice.Add(0);
					this.listMarketCap.Add(0);
				}

				this.listExistInStep.Add(t_exist);
			}

			if (p_listDataRequestType.Contains(DataRequestType.BESTFIT_DATA))
			{
				// The fit runs over the whole return list, including zero placeholders for missing
				// steps.
				StatsCalculator.BestFit t_bestFit = DataManager.instance.getBestFitforReturn(this.listReturn);
				this.slope = t_bestFit.slope;
				this.correlation = t_bestFit.rSquare;
			}
			else
			{
				this.slope = 0;
				this.correlation = 0;
			}

			if (p_listDataRequestType.Contains(DataRequestType.FINALCIAL_DATA))
			{
				BalanceSheetVO t_balanceSheet = t_predefinedSecurityVO.getBalanceSheet(p_timePeriod.currentPeriod.endDate);
				IncomeStatementVO t_incomeStatement = t_predefinedSecurityVO.getIncomeStatement(p_timePeriod.currentPeriod.endDate);

				// Financials are used only if the last step's data exists, which relies on the
				// loop having appended at least one step. Example: equity 50 with last market cap
				// 200 gives book-to-market 0.25.
				if (t_balanceSheet != null && t_incomeStatement != null && this.listExistInStep[this.listExistInStep.Count - 1])
				{
					this.bookToMarket = t_balanceSheet.totalEquity / this.listMarketCap[this.listMarketCap.Count - 1];
					this.bookValue = t_balanceSheet.totalEquity;
					this.totalAssets = t_balanceSheet.totalAssets;
					this.totalEarnings = t_predefinedSecurityVO.getTotaleEarnings(p_timePeriod.currentPeriod.endDate);
					this.earningsToPrice = t_predefinedSecurityVO.getEPRatio(p_timePeriod.currentPeriod.endDate);
				}
				else
				{
					if (this.listExistInStep[this.listExistInStep.Count - 1])
					{
						if (t_balanceSheet == null)
						{
							AlbezaDebug.Log(DebugTagType.DATA_TESTS, securityType + " " + t_predefinedSecurityVO.symbol + " MISSING BALANCE SHEET DATA FOR END DATE " + p_timePeriod.currentPeriod.endDate);
						}
						if (t_incomeStatement == null)
						{
							AlbezaDebug.Log(DebugTagType.DATA_TESTS, securityType + " " + t_predefinedSecurityVO.symbol + " MISSING INCOME STATEMENT DATA FOR END DATE" + p_timePeriod.currentPeriod.endDate);
						}
					}
					this.bookToMarket = 0;
					this.bookValue = 0;
					this.earningsToPrice = 0;
					this.totalEarnings = 0;
					this.totalAssets = 0;
				}
			}

			// The latest market cap follows the last list entry, so it becomes 0 when the last
			// step has no data.
			if (this.listMarketCap != null && this.listMarketCap.Count > 0)
			{
				this.latestMarketCap = this.listMarketCap[this.listMarketCap.Count - 1];
			}
		}

		/// <summary>
		/// Unlike the value-object path, page steps are relative to the period start. With
		/// startStep 10, startPageStep 5 and endPageStep 7, this reads dates 15, 16 and 17 and
		/// appends three entries. Accrual is filled only here.
		/// </summary>
		protected void RecalculateDataWithPageData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, PredefinedSecurityPaginationObject p_equityPageData)
		{
			if (p_listDataRequestType.Contains(DataRequestType.BESTFIT_DATA))
			{
				this.slope = p_equityPageData.slope;
				this.correlation = p_equityPageData.correlation;
			}

			if (p_listDataRequestType.Contains(DataRequestType.ACCRUAL_DATA))
			{
				this.accrualRatio = p_equityPageData.accrual;
			}

			for (Int32 i = 0; i <= p_timePeriod.currentPeriod.currentPage.endPageStep - p_timePeriod.currentPeriod.currentPage.startPageStep; i += 1)
			{
				DateTime t_currentDate = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType][p_timePeriod.currentPeriod.startStep + p_timePeriod.currentPeriod.currentPage.startPageStep + i];
				SecurityPaginationObject.PerDateData t_dateData = new SecurityPaginationObject.PerDateData();

				// Dates are looked up by exact key; a null dictionary marks every step missing
				// with zero values.
				if (p_equityPageData.dictDataPerDate != null && p_equityPageData.dictDataPerDate.TryGetValue(t_currentDate, out t_dateData))
				{
					this.listExistInStep.Add(true);
					this.listRisk.Add(t_dateData.cumulativeRisk);
					this.listReturn.Add(t_dateData.cumulativeReturn);
					this.listSharesOutstanding.Add(t_dateData.sharesOutstanding);
					this.listAdjustedPrice.Add(t_dateData.adjustedPrice);
					this.listClosePrice.Add(t_dateData.closePrice);
					this.listMarketCap.Add(t_dateData.marketCap);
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
				// The ratios come from the page object's totals, while book value, earnings and
				// assets come from the entry for the page's end date, or zero if it has none.
				this.bookToMarket = p_equityPageData.bookToMarket;
				this.earningsToPrice = p_equityPageData.earningsToPrice;
				SecurityPaginationObject.PerDateData t_dateData = new SecurityPaginationObject.PerDateData();

				if (p_equityPageData.dictDataPerDate != null && p_equityPageData.dictDataPerDate.TryGetValue(p_timePeriod.currentPeriod.currentPage.endPageDate, out t_dateData))
				{
					this.bookValue = t_dateData.bookValue;
					this.totalEarnings = t_dateData.totalEarnings;
					this.totalAssets = t_dateData.totalAssets;
				}
				else
				{
					this.bookValue = 0;
					this.totalEarnings = 0;
					this.totalAssets = 0;
				}
			}
		}

		#region MultipleTimePeriodSupport

		/// <summary>
		/// Replaces every list with a fresh one holding one zeroed, missing entry per page step.
		/// That is the same count the page-data loop uses: endPageStep minus startPageStep plus
		/// one. It also clears the selection flag.
		/// </summary>
		public virtual void ZeroAllDataLists(TimePeriodVO p_timePeriodVO, List<DataRequestType> p_listDataRequestType)
		{
			this.isSelected = false;

			this.listExistInStep = new List<Boolean>();
			this.listReturn = new List<Single>();
			this.listRisk = new List<Single>();
			this.listAdjustedPrice = new List<Single>();
			this.listClosePrice = new List<Single>();
			this.listSharesOutstanding = new List<Single>();
			this.listMarketCap = new List<Single>();

			for (Int32 i = 0; i <= (p_timePeriodVO.currentPeriod.currentPage.endPageStep - p_timePeriodVO.currentPeriod.currentPage.startPageStep); i += 1)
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
		#endregion

		public override void CopySecuritySerializedData(SecuritySerializedData p_securitySerializedData)
		{
			base.CopySecuritySerializedData(p_securitySerializedData);

			// The argument must be a PredefinedSecuritySerializedData; otherwise `as` gives null
			// and the next line throws. latestMarketCap is not copied here.
			PredefinedSecuritySerializedData t_predefinedSecuritySerializedData = p_securitySerializedData as PredefinedSecuritySerializedData;
			this.marketCapType = t_predefinedSecuritySerializedData.marketCapType;
			this.marketType = t_predefinedSecuritySerializedData.marketType;
			this.displaySymbol = t_predefinedSecuritySerializedData.displaySymbol;
		}

		public override object Clone()
		{
			// latestMarketCap is set only in this initializer, since CopySecuritySerializedData
			// below copies the base fields and the other three subclass fields again.
			PredefinedSecuritySerializedData t_predefinedSecuritySerializedData = new PredefinedSecuritySerializedData()
			{
				latestMarketCap = this.latestMarketCap,
				marketCapType = this.marketCapType,
				marketType = this.marketType,
				displaySymbol = this.displaySymbol
			};

			t_predefinedSecuritySerializedData.CopySecuritySerializedData(this);

			return t_predefinedSecuritySerializedData;
		}
	}
}
