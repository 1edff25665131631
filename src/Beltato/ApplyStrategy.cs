/*
 * Puts the card views into page-data mode and answers their page requests by fetching one page of
 * portfolio data from the compete backend and rebuilding the card's business objects and
 * connectors from it. Activate subscribes the three page-request view events and Deactivate
 * removes them; ListenViewEvents wires the stacked-tile events, whose handlers forward to the
 * generic canvas. Each request method picks a portfolio-or-user ID and a date range, then calls
 * GetPagination. Its success callback updates the time periods and passes the page to
 * GetPortfolioContentsPaginatedData. That method clears old objects, adds new ones in dependency
 * order, sets portfolio states and chooses the card form.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Beltato
{
	public abstract class ApplyStrategy : Strategy
	{
		/// <summary>
		/// Used as the query ID instead of a portfolio ID when the card has no active portfolio, or
		/// when it shows a master portfolio that is not selected.
		/// </summary>
		protected string _userID;
		protected string _userRegion;

		/// <summary>
		/// Holds the switch-form button's interactable state, captured when the button is disabled
		/// and restored when it is enabled again. It starts true, so an enable with no earlier
		/// disable makes the button interactable.
		/// </summary>
		private bool _switchFormButtonLastState = true;

		protected const int PortfoltioViewerMinSecurities = 2;

		public override void AInitialize()
		{
			base.AInitialize();
			// Assigned after the base call, so COMPETE is the mode left in place whatever the base
			// initialisation sets.
			ModeType = Beltato.ModeType.COMPETE;
		}

		public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
		{
			base.Activate(p_dictViews, p_genericCanvas, p_args);

			_leverageMultiplier = 3f;

			// Views are switched to PAGE_DATA containers, matching the DataContainerType.PAGE_DATA
			// used for every object and connector this class adds to a card.
			SetDataContainerTypeToViews(DataContainerType.PAGE_DATA);

			(_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetAnalysisPlayforwardStepDuration(2f);
			(_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetTradingPlayforwardStepDuration(2f);
			(_dictViews[View.ViewType.FRONT_VIEW].canvas as FrontViewCanvas).SetTimePeriodHUDVisibility(true);

			// Deactivate removes exactly these three handlers. The FRONT_VIEW casts above require
			// the dictionary to hold that key with a FrontView and its FrontViewCanvas.
			foreach (View l_view in _dictViews.Values)
			{
				l_view.onStrategyRequestPageDataForPeriod += RequestPageDataForPeriod;
				l_view.onStrategyRequestPageDataForDate += RequestPageDataForDate;
				l_view.onStrategyRequestPageDataForPage += RequestPageDataForPage;
			}
		}

		public override void Deactivate()
		{
			// Runs the base teardown first, then detaches the three page-request handlers added in
			// Activate. Removing a handler that is not attached to a C# event is a no-op.
			base.Deactivate();

			foreach (View l_view in _dictViews.Values)
			{
				l_view.onStrategyRequestPageDataForPeriod -= RequestPageDataForPeriod;
				l_view.onStrategyRequestPageDataForDate -= RequestPageDataForDate;
				l_view.onStrategyRequestPageDataForPage -= RequestPageDataForPage;
			}
		}

		/* Unsubscribes and subscribe to required view events.
		 * Subscriptions to base class events should be made on AfterDeactivate*/
		protected override void ListenViewEvents()
		{
			// Every handler is removed before it is added, so repeated calls leave one
			// subscription per handler per view instead of stacking duplicates.
			base.ListenViewEvents();
			foreach (KeyValuePair<View.ViewType, View> l_view in _dictViews)
			{
				// Only the front and sandbox views raise stacked-tile events that this class
				// handles; other views are skipped.
				if (l_view.Key == View.ViewType.FRONT_VIEW || l_view.Key == View.ViewType.SANDBOX_VIEW)
				{
					l_view.Value.onStackedTileUpdateSecuritiesCount -= HandleStackedTileUpdateSecuritiesCount;
					l_view.Value.onStackedTileFormEnableInputs -= HandleEnableStackedTileFormInputs;
					l_view.Value.onStackedTileFormDisableInputs -= HandleDisableStackedTileFormInputs;
					l_view.Value.onStackedTileFormChangeIsInteractable -= HandleStackedTileChangeIfInteractable;
					l_view.Value.onCardChangeFormToStackedTileForm -= HandleCardChangeFormToStackedTileForm;
					l_view.Value.onRequestEnableSwitchFormButton -= HandleEnableSwitchFormButton;
					l_view.Value.onRequestActivateSwitchFormButton -= HandleActivateSwitchFormButton;
					l_view.Value.onStackedTileEnableDropdowns -= HandleStackedTileEnableDropdowns;

					l_view.Value.onStackedTileUpdateSecuritiesCount += HandleStackedTileUpdateSecuritiesCount;
					l_view.Value.onStackedTileFormEnableInputs += HandleEnableStackedTileFormInputs;
					l_view.Value.onStackedTileFormDisableInputs += HandleDisableStackedTileFormInputs;
					l_view.Value.onStackedTileFormChangeIsInteractable += HandleStackedTileChangeIfInteractable;
					l_view.Value.onCardChangeFormToStackedTileForm += HandleCardChangeFormToStackedTileForm;
					l_view.Value.onRequestEnableSwitchFormButton += HandleEnableSwitchFormButton;
					l_view.Value.onRequestActivateSwitchFormButton += HandleActivateSwitchFormButton;
					l_view.Value.onStackedTileEnableDropdowns += HandleStackedTileEnableDropdowns;
				}
			}
		}

		/// <summary>
		/// A false request records the current interactable state and then disables the button. A
		/// true request restores that recorded state instead of forcing it on, so a button that was
		/// off before the disable stays off. Two disables in a row record false on the second call,
		/// so the next enable leaves the button off.
		/// </summary>
		private void HandleEnableSwitchFormButton(bool p_value)
		{
			if (p_value == false)
			{
				_switchFormButtonLastState = _genericCanvas.GetSwitchFormInteractable();
				_genericCanvas.EnableSwitchFormButtonInputs(false);
			}
			else
				_genericCanvas.EnableSwitchFormButtonInputs(_switchFormButtonLastState);
		}

		private void HandleStackedTileEnableDropdowns(bool p_enabled)
		{
			_genericCanvas.GridDisplayEnableDropdowns(p_enabled);
		}

		private void HandleActivateSwitchFormButton(bool p_value)
		{
			_genericCanvas.ActivateSwitchFormButton(p_value);
		}

		/// <summary>
		/// Passes both counts unchanged to the canvas grid display.
		/// </summary>
		private void HandleStackedTileUpdateSecuritiesCount(int p_securitiesCount, int p_avaliableSecuritiesCount)
		{
			_genericCanvas.GridDisplayUpdateSecuritiesCount(p_securitiesCount, p_avaliableSecuritiesCount);
		}

		/// <summary>
		/// The main card's striped background is cleared while inputs are enabled. For views other
		/// than front and sandbox, only the canvas inputs change.
		/// </summary>
		private void HandleEnableStackedTileFormInputs()
		{
			if (_currentView == View.ViewType.FRONT_VIEW)
			{
				(_dictViews[_currentView] as FrontView).GetMainCard().DisableStripedBackground();
			}
			else if (_currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as SandboxView).GetMainCard().DisableStripedBackground();
			}
			_genericCanvas.EnableGridDisplayInputs(true);
		}

		/// <summary>
		/// The reverse of enabling: the main card turns striped while the grid inputs are disabled.
		/// </summary>
		private void HandleDisableStackedTileFormInputs()
		{
			if (_currentView == View.ViewType.FRONT_VIEW)
			{
				(_dictViews[_currentView] as FrontView).GetMainCard().EnableStripedBackground();
			}
			else if (_currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as SandboxView).GetMainCard().EnableStripedBackground();
			}
			_genericCanvas.EnableGridDisplayInputs(false);
		}

		private void HandleStackedTileChangeIfInteractable(bool p_isInteractable)
		{
			_genericCanvas.EnableGridDisplaySelectionButtons(p_isInteractable);
		}

		/// <summary>
		/// Fills the grid display's sector dropdown and object-type options from the lists the card
		/// sends.
		/// </summary>
		private void HandleCardChangeFormToStackedTileForm(List<string> p_listSector, List<string> p_listTypes)
		{
			_genericCanvas.GridDisplaySetUpSectorsDropdown(p_listSector);
			_genericCanvas.GridDisplaySetUpObjectTypes(p_listTypes);
		}

		/// <summary>
		/// Picks the card form from its date. On or after the active portfolio's creation date, the
		/// card shows its correct form. Before that date, it shows SPATIAL_TILE because no
		/// portfolio exists yet. The callback goes to ChangeCardForm when a change is needed and is
		/// called directly otherwise, so callers can chain on it either way.
		/// </summary>
		protected void UpdateCardFormToCurrentPortfolio(CardView p_cardView, System.Action p_callbackFinish = null)
		{
			System.DateTime l_portfolioCreationDate = p_cardView.GetCardActivePortfolio().GetPortfolioData().creationDate;

			//If the portfolio is formed at this date, display correct form.
			if (p_cardView.GetCardDate().Ticks >= l_portfolioCreationDate.Ticks)
			{
				FormType l_correctForm = p_cardView.GetCardCorrectForm();

				if (p_cardView.GetCardCurrentForm() != l_correctForm)
				{
					p_cardView.ChangeCardForm(l_correctForm, p_callbackFinish);
				}
				else
				{
					if (p_callbackFinish != null)
						p_callbackFinish();
				}
			}
			else
			{
				//Display tile form.
				if (p_cardView.GetCardCurrentForm() != FormType.SPATIAL_TILE)
				{
					p_cardView.ChangeCardForm(FormType.SPATIAL_TILE, p_callbackFinish);
				}
				else
				{
					if (p_callbackFinish != null)
						p_callbackFinish();
				}
			}
		}

		/// <summary>
		/// Builds a date range from a HUD time-range choice and a frequency, then requests the page
		/// holding the card's date. The page ends at the latest environment date for that
		/// frequency.
		/// </summary>
		protected void RequestPageDataForFrequency(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, AnalysisFrequencyType p_analysisFrequencyType, CompetitionHUDManager.TimeRangeType p_timeRangeType,
			System.Action p_callbackSuccess, System.Action p_callbackFailure, bool p_resetCache = false)
		{
			Portfolio l_portfolio = (Portfolio)p_card.GetActivePortfolioObject();
			TimePeriodVO l_timePeriodVO = p_card.GetTimePeriodData();

			string l_portfolioID;
			// If there is no portfolio, or the card holds an unselected master portfolio, the user
			// ID is queried. Otherwise the portfolio's own unique ID is used. All four request
			// methods apply this same rule.
			if (l_portfolio == null || (l_portfolio.GetPortfolioData().portfolioType == PortfolioType.MASTER && l_portfolio.GetPortfolioData().currentState != Portfolio.PortfolioState.SELECTED))
			{
				l_portfolioID = _userID;
			}
			else
			{
				l_portfolioID = l_portfolio.GetUniqueID();
			}

			// Ten dates per page requested.
			int l_pageSize = 10;

			//Set Date env
			System.DateTime endDateGlobalEnv = l_timePeriodVO.GetLatestEnvironmentDate(p_analysisFrequencyType);
			// MinValue stays as the begin date when no case matches, when PORTFOLIO_INCEPTION has
			// no portfolio, or when the frequency is neither DAILY nor WEEKLY in the fixed-range
			// cases.
			System.DateTime beginDate = System.DateTime.MinValue;
			switch (p_timeRangeType)
			{
				case CompetitionHUDManager.TimeRangeType.PORTFOLIO_INCEPTION:
					if (l_portfolio == null)
						break;
					// Daily data starts exactly at the portfolio creation date. Any other
					// frequency snaps the creation date to a trade date with WEEKLY passed
					// explicitly, whatever frequency was requested.
					if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
					{
						beginDate = (p_card.GetActivePortfolioObject() as Portfolio).GetPortfolioData().creationDate;
					}
					else
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateAscending((p_card.GetActivePortfolioObject() as Portfolio).GetPortfolioData().creationDate, AnalysisFrequencyType.WEEKLY);
					}
					break;
				// Each fixed range subtracts its span from the end date. Daily then snaps with
				// GetClosestTradeDateDescending and weekly with GetClosestTradeDateAscending.
				// AddMonths clamps the day to the target month's length, so the 31st minus one
				// month in a 30-day month gives the 30th before snapping.
				case CompetitionHUDManager.TimeRangeType.ONE_MONTH:
					if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateDescending(endDateGlobalEnv.AddMonths(-1), p_analysisFrequencyType);
					}
					if (p_analysisFrequencyType == AnalysisFrequencyType.WEEKLY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateAscending(endDateGlobalEnv.AddMonths(-1), p_analysisFrequencyType);
					}
					break;
				case CompetitionHUDManager.TimeRangeType.THREE_MONTHS:
					if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateDescending(endDateGlobalEnv.AddMonths(-3), p_analysisFrequencyType);
					}
					if (p_analysisFrequencyType == AnalysisFrequencyType.WEEKLY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateAscending(endDateGlobalEnv.AddMonths(-3), p_analysisFrequencyType);
					}
					break;
				case CompetitionHUDManager.TimeRangeType.SIX_MONTHS:
					if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateDescending(endDateGlobalEnv.AddMonths(-6), p_analysisFrequencyType);
					}
					if (p_analysisFrequencyType == AnalysisFrequencyType.WEEKLY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateAscending(endDateGlobalEnv.AddMonths(-6), p_analysisFrequencyType);
					}
					break;
				case CompetitionHUDManager.TimeRangeType.ONE_YEAR:
					if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateDescending(endDateGlobalEnv.AddYears(-1), p_analysisFrequencyType);
					}
					if (p_analysisFrequencyType == AnalysisFrequencyType.WEEKLY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateAscending(endDateGlobalEnv.AddYears(-1), p_analysisFrequencyType);
					}
					break;
				case CompetitionHUDManager.TimeRangeType.FIVE_YEARS:
					if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateDescending(endDateGlobalEnv.AddYears(-5), p_analysisFrequencyType);
					}
					if (p_analysisFrequencyType == AnalysisFrequencyType.WEEKLY)
					{
						beginDate = l_timePeriodVO.GetClosestTradeDateAscending(endDateGlobalEnv.AddYears(-5), p_analysisFrequencyType);
					}
					break;
			}

			// The page index is the page that holds the card's current date at the chosen
			// frequency, so the response contains the date being shown.
			BeltatoBackend.instance.CompeteManager.GetPagination(
				Backend.Connector.RequestProcessType.USER_GET,
				Backend.Connector.CompeteConnector.TagType.COMPETE,
				l_portfolioID,
				beginDate,
				endDateGlobalEnv,
				l_pageSize,
				l_timePeriodVO.GetPageIndexForDate(p_card.GetCardDate(), p_analysisFrequencyType),
				p_analysisFrequencyType,
				(CompetePaginationObject p_pageData) =>
				{
					// Finds the dictionary entry whose current period has the same start and end
					// dates as the card's period. It defaults to TRADING when none match, and when
					// several match, the last one enumerated wins.
					TimePeriodType l_currentTimePeriodType = TimePeriodType.TRADING;
					foreach (KeyValuePair<TimePeriodType, TimePeriodVO> l_timePeriodPair in p_dictTimePeriods)
					{
						if (l_timePeriodPair.Value.currentPeriod.startDate == p_card.GetTimePeriodData().currentPeriod.startDate && l_timePeriodPair.Value.currentPeriod.endDate == p_card.GetTimePeriodData().currentPeriod.endDate)
						{
							l_currentTimePeriodType = l_timePeriodPair.Key;
						}
					}

					// That entry's period is replaced by the range the backend returned, then
					// installed as the card's time period before the page contents are applied.
					p_dictTimePeriods[l_currentTimePeriodType].SetCurrentPeriod(p_pageData.startPeriodDate, p_pageData.endPeriodDate, TimePeriodType.TRADING, p_analysisFrequencyType);

					p_card.SetTimePeriod(p_dictTimePeriods[l_currentTimePeriodType]);

					GetPortfolioContentsPaginatedData(p_card, p_dictTimePeriods, p_pageData);

					if (p_callbackSuccess != null)
						p_callbackSuccess();
				},
				p_callbackFailure,
				p_resetCache
			);
		}

		/// <summary>
		/// Like the frequency variant, but the caller gives the exact start and end dates. The page
		/// index uses the GetPageIndexForDate overload without a frequency, and SetCurrentPeriod
		/// takes the card's own analysis frequency.
		/// </summary>
		protected void RequestPageDataForPeriod(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, System.DateTime p_periodStartDate, System.DateTime p_periodEndDate,
			System.Action p_callbackSuccess, System.Action p_callbackFailure, bool p_resetCache = false)
		{
			Portfolio l_portfolio = (Portfolio)p_card.GetActivePortfolioObject();

			string l_portfolioID;
			if (l_portfolio == null || (l_portfolio.GetPortfolioData().portfolioType == PortfolioType.MASTER && l_portfolio.GetPortfolioData().currentState != Portfolio.PortfolioState.SELECTED))
			{
				l_portfolioID = _userID;
			}
			else
			{
				l_portfolioID = l_portfolio.GetUniqueID();
			}

			int l_pageSize = 10;

			BeltatoBackend.instance.CompeteManager.GetPagination(
				Backend.Connector.RequestProcessType.USER_GET,
				Backend.Connector.CompeteConnector.TagType.COMPETE,
				l_portfolioID,
				p_periodStartDate,
				p_periodEndDate,
				l_pageSize,
				p_card.GetTimePeriodData().GetPageIndexForDate(p_card.GetCardDate()),
				p_card.GetAnalysisFrequency(),
				(CompetePaginationObject p_pageData) =>
				{
					// Same matching as in the frequency variant: the entry whose current period
					// matches the card's current period, or TRADING if none does.
					TimePeriodType l_currentTimePeriodType = TimePeriodType.TRADING;
					foreach (KeyValuePair<TimePeriodType, TimePeriodVO> l_timePeriodPair in p_dictTimePeriods)
					{
						if (l_timePeriodPair.Value.currentPeriod.startDate == p_card.GetTimePeriodData().currentPeriod.startDate && l_timePeriodPair.Value.currentPeriod.endDate == p_card.GetTimePeriodData().currentPeriod.endDate)
						{
							l_currentTimePeriodType = l_timePeriodPair.Key;
						}
					}

					p_dictTimePeriods[l_currentTimePeriodType].SetCurrentPeriod(p_pageData.startPeriodDate, p_pageData.endPeriodDate, TimePeriodType.TRADING, p_card.GetAnalysisFrequency());

					p_card.SetTimePeriod(p_dictTimePeriods[l_currentTimePeriodType]);

					GetPortfolioContentsPaginatedData(p_card, p_dictTimePeriods, p_pageData);

					if (p_callbackSuccess != null)
						p_callbackSuccess();
				},
				p_callbackFailure,
				p_resetCache
			);
		}

		/// <summary>
		/// Requests the page that contains a given date. The date range depends on whether an
		/// analysis period exists and whether the trading period is forced. The page index comes
		/// from the card's current time period data, computed before any period switch.
		/// </summary>
		protected void RequestPageDataForDate(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, System.DateTime p_date, System.Action p_callbackSuccess, System.Action p_callbackFailure, bool p_forceTradingPeriod = false, bool p_resetCache = false)
		{
			Portfolio l_portfolio = (Portfolio)p_card.GetActivePortfolioObject();

			string l_portfolioID;
			if (l_portfolio == null || (l_portfolio.GetPortfolioData().portfolioType == PortfolioType.MASTER && l_portfolio.GetPortfolioData().currentState != Portfolio.PortfolioState.SELECTED))
			{
				l_portfolioID = _userID;
			}
			else
			{
				l_portfolioID = l_portfolio.GetUniqueID();
			}

			System.DateTime l_periodStartDate = p_card.GetTimePeriodData().currentPeriod.startDate;
			System.DateTime l_periodEndDate = p_card.GetTimePeriodData().currentPeriod.endDate;
			int l_pageSize = 10;

			// With an analysis period and no forced trading, the range runs from the analysis
			// start. It normally extends to the trading end, so one request covers both periods.
			if (!p_forceTradingPeriod && p_dictTimePeriods.ContainsKey(TimePeriodType.ANALYSIS))
			{
				// Special case for the inception HUD range when the date is exactly the analysis
				// end: the analysis period alone is requested with a page size of 1. This requires
				// a FrontView under FRONT_VIEW.
				if ((_dictViews[View.ViewType.FRONT_VIEW] as FrontView).GetCompetitionTimeRangeType() == CompetitionHUDManager.TimeRangeType.PORTFOLIO_INCEPTION &&
					p_date.Ticks == p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate.Ticks)
				{
					l_periodStartDate = p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate;
					l_periodEndDate = p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;
					l_pageSize = 1;
				}
				else
				{
					l_periodStartDate = p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate;
					l_periodEndDate = p_dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate;
				}
			}
			else
			{
				// A forced trading request, or no analysis entry, uses only the trading period.
				// This branch needs a TRADING key in the dictionary.
				l_periodStartDate = p_dictTimePeriods[TimePeriodType.TRADING].currentPeriod.startDate;
				l_periodEndDate = p_dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate;
			}
			BeltatoBackend.instance.CompeteManager.GetPagination(
				Backend.Connector.RequestProcessType.USER_GET,
				Backend.Connector.CompeteConnector.TagType.COMPETE,
				l_portfolioID,
				l_periodStartDate,
				l_periodEndDate,
				l_pageSize,
				p_card.GetTimePeriodData().GetPageIndexForDate(p_date),
				p_card.GetAnalysisFrequency(),
				(CompetePaginationObject p_pageData) =>
				{
					// The card switches to the analysis period only if the date is at or before
					// the analysis end. A later date leaves the card's current time period
					// unchanged in this branch.
					if (!p_forceTradingPeriod && p_dictTimePeriods.ContainsKey(TimePeriodType.ANALYSIS))
					{
						if (p_date.Ticks <= p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate.Ticks)
						{
							p_card.SetTimePeriod(p_dictTimePeriods[TimePeriodType.ANALYSIS]);
						}
					}
					else
					{
						p_card.SetTimePeriod(p_dictTimePeriods[TimePeriodType.TRADING]);
					}

					GetPortfolioContentsPaginatedData(p_card, p_dictTimePeriods, p_pageData);

					if (p_callbackSuccess != null)
						p_callbackSuccess();
				},
				p_callbackFailure,
				p_resetCache
			);
		}

		/// <summary>
		/// Requests an explicit page index within the card's current period. Unlike the other
		/// request methods, the success path does not touch any time period; it only applies the
		/// page contents.
		/// </summary>
		protected void RequestPageDataForPage(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, int p_page, System.Action p_callbackSuccess, System.Action p_callbackFailure, bool p_resetCache = false)
		{
			Portfolio l_portfolio = (Portfolio)p_card.GetActivePortfolioObject();
			string l_portfolioID;
			if (l_portfolio == null || (l_portfolio.GetPortfolioData().portfolioType == PortfolioType.MASTER && l_portfolio.GetPortfolioData().currentState != Portfolio.PortfolioState.SELECTED))
			{
				l_portfolioID = _userID;
			}
			else
			{
				l_portfolioID = l_portfolio.GetUniqueID();
			}

			System.DateTime l_periodStartDate = p_card.GetTimePeriodData().currentPeriod.startDate;
			System.DateTime l_periodEndDate = p_card.GetTimePeriodData().currentPeriod.endDate;
			int l_pageSize = 10;

			BeltatoBackend.instance.CompeteManager.GetPagination(
				Backend.Connector.RequestProcessType.USER_GET,
				Backend.Connector.CompeteConnector.TagType.COMPETE,
				l_portfolioID,
				l_periodStartDate,
				l_periodEndDate,
				l_pageSize,
				p_page,
				p_card.GetAnalysisFrequency(),
				(CompetePaginationObject p_pageData) =>
				{
					GetPortfolioContentsPaginatedData(p_card, p_dictTimePeriods, p_pageData);

					if (p_callbackSuccess != null)
						p_callbackSuccess();
				},
				p_callbackFailure,
				p_resetCache
			);
		}

		/// <summary>
		/// Replaces the card contents with one backend page and then chooses the form. The order
		/// matters: page metadata first, then removal of stale objects, then creation in dependency
		/// order, then portfolio states, then the form change whose callback refreshes the display.
		/// </summary>
		private void GetPortfolioContentsPaginatedData(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, CompetePaginationObject p_pageData)
		{
			//Set data about current page
			p_card.GetTimePeriodData().currentPeriod.currentPage.datesPerPage = p_pageData.datesPerPage;
			// Stores the page's date span and step bounds on the card's current period, which the
			// loop below copies on.
			p_card.GetTimePeriodData().currentPeriod.currentPage.startPageStep = p_pageData.startPageRangeStep;
			p_card.GetTimePeriodData().currentPeriod.currentPage.startPageDate = p_pageData.startPageRangeDate;
			p_card.GetTimePeriodData().currentPeriod.currentPage.endPageStep = p_pageData.endPageRangeStep;
			p_card.GetTimePeriodData().currentPeriod.currentPage.endPageDate = p_pageData.endPageRangeDate;

			//Propagate data to stopped timeperiods
			foreach (KeyValuePair<TimePeriodType, TimePeriodVO> l_timePeriodPair in p_dictTimePeriods)
			{
				TimePeriodVO l_timePeriodVO = l_timePeriodPair.Value;
				// Every time period entry whose current period has the card period's start and end
				// dates receives the same page bounds, so matching entries agree on the current
				// page.
				if (l_timePeriodVO.currentPeriod.startDate == p_card.GetTimePeriodData().currentPeriod.startDate && l_timePeriodVO.currentPeriod.endDate == p_card.GetTimePeriodData().currentPeriod.endDate)
				{
					l_timePeriodVO.currentPeriod.currentPage.datesPerPage = p_card.GetTimePeriodData().currentPeriod.currentPage.datesPerPage;
					l_timePeriodVO.currentPeriod.currentPage.startPageStep = p_card.GetTimePeriodData().currentPeriod.currentPage.startPageStep;
					l_timePeriodVO.currentPeriod.currentPage.startPageDate = p_card.GetTimePeriodData().currentPeriod.currentPage.startPageDate;
					l_timePeriodVO.currentPeriod.currentPage.endPageStep = p_card.GetTimePeriodData().currentPeriod.currentPage.endPageStep;
					l_timePeriodVO.currentPeriod.currentPage.endPageDate = p_card.GetTimePeriodData().currentPeriod.currentPage.endPageDate;
				}
			}

			// Re-applies the card's current date after the page bounds have changed.
			p_card.SetCardDate(p_card.GetCardDate());

			//Remove old data
			List<BusinessObject> l_listPreviousBO = new List<BusinessObject>(p_card.GetListOfAllBusinessObjects<BusinessObject>());
			for (int i = 0; i < l_listPreviousBO.Count; i++)
			{
				// Security groups are removed and rebuilt from the page. Other securities are kept
				// with their data lists zeroed for the new period, and cash is kept untouched.
				// Every other object type falls through to removal.
				if (l_listPreviousBO[i].GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
				{
					if ((l_listPreviousBO[i] as Security).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
					{
						//Security group; will be removed
					}
					else
					{
						(l_listPreviousBO[i] as PredefinedSecurity).GetPredefinedSecurityData().ZeroAllDataLists(p_card.GetTimePeriodData(), p_card.GetListDataRequest());
						continue;
					}
				}
				else if (l_listPreviousBO[i].GetBusinessObjectType() == BusinessObject.BusinessObjectType.CASH)
				{
					continue;
				}

				p_card.RemoveBusinessObject(l_listPreviousBO[i]);
			}

			// Every connector is removed; group, transaction and equity-pair connectors are all
			// rebuilt below from the page.
			List<Connector> l_listPreviousConnectors = new List<Connector>(p_card.GetListOfAllConnectors<Connector>());
			for (int i = 0; i < l_listPreviousConnectors.Count; i++)
			{
				p_card.RemoveConnector(l_listPreviousConnectors[i]);
			}

			//Create data serialized objects
			AddListCompositeIndexPageDataToCard(p_card, p_pageData.listCompositeIndexPageData);
			AddListPortfolioPageDataToCard(p_card, p_pageData.listPortfolioPageData);
			Portfolio l_thisPortfolio = p_card.GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(x => x.GetUniqueID() == p_pageData.listPortfolioPageData[0].GetUniqueID());
			AddListPredefinedSecurityPageDataToCard(p_card, l_thisPortfolio, p_pageData.listSecurityPageData);
			bool l_createdSecurityGroups = AddListSecurityGroupPageDataToCard(p_card, p_pageData.listSecurityGroupPageData);
			AddListPositionPageDataToCard(p_card, p_pageData.listPositionPageData);
			AddListEquityPairPageDataToCard(p_card, p_pageData.listEquityPairPageData);

			Portfolio l_portfolio = (Portfolio)p_card.GetActivePortfolioObject();

			// A page fetched for any ID other than the logged-in user's marks the active portfolio
			// SELECTED; a user-ID fetch marks it ACTIVATED. This mirrors the ID choice in the
			// request methods, which query the user ID when no portfolio is selected.
			if (p_pageData.portfolioOrUserID != BeltatoBackend.instance.UserManager.User.userID)
			{
				l_portfolio.SetPortfolioState(Portfolio.PortfolioState.SELECTED);
			}
			else
			{
				l_portfolio.SetPortfolioState(Portfolio.PortfolioState.ACTIVATED);
			}

			// Walks up the parent chain from the active portfolio, deactivating each ancestor,
			// including the master where the walk stops. Each parent ID must resolve to a
			// portfolio on the card.
			while (l_portfolio.GetPortfolioData().portfolioType != PortfolioType.MASTER)
			{
				l_portfolio = (Portfolio)p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, l_portfolio.GetPortfolioData().parentPortfolioID);
				l_portfolio.SetPortfolioState(Portfolio.PortfolioState.DEACTIVATED);
			}

			// Runs after the form settles: it shows the sigma display only for pairs-trading
			// portfolios and then redraws every business object.
			System.Action l_callback = delegate ()
			{
				if ((p_card.GetActivePortfolioObject() as Portfolio).GetPortfolioData().investmentStrategy == StrategyType.PAIRS_TRADING)
				{
					p_card.ShowSigma();
				}
				else
				{
					p_card.HideSigma();
				}

				p_card.UpdateAllBusinessObjectsRepresentation();
			};

			// A page with at least one security group uses SPATIAL_POINT; otherwise SPATIAL_TILE.
			// The callback runs through ChangeForm, or at once if the form already matches.
			if (l_createdSecurityGroups)
			{
				if (p_card.GetCurrentForm() != FormType.SPATIAL_POINT)
				{
					p_card.ChangeForm(FormType.SPATIAL_POINT, l_callback);
				}
				else
				{
					if (l_callback != null)
						l_callback();
				}
			}
			else
			{
				if (p_card.GetCurrentForm() != FormType.SPATIAL_TILE)
				{
					p_card.ChangeForm(FormType.SPATIAL_TILE, l_callback);
				}
				else
				{
					if (l_callback != null)
						l_callback();
				}
			}
		}


		/// <summary>
		/// Updates existing composite indices in place and adds the missing ones. It returns true
		/// whenever the list is non-null and non-empty, whether the entries were updated or added.
		/// </summary>
		protected bool AddListCompositeIndexPageDataToCard(Card p_card, List<CompositeIndexPaginationObject> p_listCompositeIndexPageData)
		{
			bool l_createdCompositeIndices = false;
			if (p_listCompositeIndexPageData != null)
			{
				//Create Composite Indices
				for (int i = 0; i < p_listCompositeIndexPageData.Count; i++)
				{
					l_createdCompositeIndices = true;
					CompositeIndex l_compositeIndex = (CompositeIndex)p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, p_listCompositeIndexPageData[i].GetUniqueID());
					if (l_compositeIndex != null)
					{
						l_compositeIndex.RecalculateData(p_card.GetTimePeriodData(), p_card.GetListDataRequest(), DataContainerType.PAGE_DATA, p_listCompositeIndexPageData[i]);
					}
					else
					{
						p_card.AddBusinessObject(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, DataContainerType.PAGE_DATA, p_listCompositeIndexPageData[i]);
					}
				}
			}

			return l_createdCompositeIndices;
		}

		/// <summary>
		/// Adds or refreshes each portfolio entry; refreshed ones are set ACTIVATED. It returns
		/// true when the list has at least one entry.
		/// </summary>
		protected bool AddListPortfolioPageDataToCard(Card p_card, List<PortfolioPaginationObject> p_listPortfolioPageData)
		{
			bool l_createdPortfolio = false;
			if (p_listPortfolioPageData != null)
			{
				//Create portfolios
				for (int i = 0; i < p_listPortfolioPageData.Count; i++)
				{
					Portfolio l_thisPortfolio = (Portfolio)p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, p_listPortfolioPageData[i].portfolioID);
					l_createdPortfolio = true;
					if (l_thisPortfolio != null)
					{
						l_thisPortfolio.RecalculateData(p_card.GetTimePeriodData(), p_card.GetListDataRequest(), DataContainerType.PAGE_DATA, p_listPortfolioPageData[i]);
						l_thisPortfolio.SetPortfolioState(Portfolio.PortfolioState.ACTIVATED);
					}
					else
					{
						l_thisPortfolio = (Portfolio)p_card.AddBusinessObject(BusinessObject.BusinessObjectType.PORTFOLIO, DataContainerType.PAGE_DATA, p_listPortfolioPageData[i]);
					}

					// For an entry shown as sub-portfolios, each child is added or refreshed and
					// activated, flagged as a strategy portfolio and adjusted for its type. The
					// parent itself is then deactivated, so only the children are active.
					if (p_listPortfolioPageData[i].showAsSub)
					{
						if (p_listPortfolioPageData[i].listChildPortfoliosPageData != null)
						{
							for (int j = 0; j < p_listPortfolioPageData[i].listChildPortfoliosPageData.Count; j++)
							{
								string l_childPortfolioID = p_listPortfolioPageData[i].listChildPortfoliosPageData[j].portfolioID;
								Portfolio l_childPortfolioFront = (Portfolio)p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, l_childPortfolioID);
								if (l_childPortfolioFront == null)
								{
									l_childPortfolioFront = (Portfolio)p_card.AddBusinessObject(BusinessObject.BusinessObjectType.PORTFOLIO, DataContainerType.PAGE_DATA, p_listPortfolioPageData[i].listChildPortfoliosPageData[j]);
								}
								else
								{
									l_childPortfolioFront.RecalculateData(p_card.GetTimePeriodData(), p_card.GetListDataRequest(), DataContainerType.PAGE_DATA, p_listPortfolioPageData[i].listChildPortfoliosPageData[j]);
									l_childPortfolioFront.SetPortfolioState(Portfolio.PortfolioState.ACTIVATED);
								}
								l_childPortfolioFront.GetPortfolioData().showAsStrategyPortfolio = p_listPortfolioPageData[i].showAsSub;
								l_childPortfolioFront.AdjustPortfolioByType(l_childPortfolioFront.GetPortfolioData().portfolioType);
							}
						}
						l_thisPortfolio.SetActivated(false);
					}

					// A strategy-sub portfolio looks its parent up in this same page list, not on
					// the card. It takes the strategy-portfolio flag only when that parent entry
					// is shown as sub.
					if (l_thisPortfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
					{
						PortfolioPaginationObject l_parentPortfolioFront = p_listPortfolioPageData.Find(x => x.portfolioID == l_thisPortfolio.GetPortfolioData().parentPortfolioID);
						if (l_parentPortfolioFront.showAsSub)
						{
							l_thisPortfolio.GetPortfolioData().showAsStrategyPortfolio = l_parentPortfolioFront.showAsSub;
							l_thisPortfolio.AdjustPortfolioByType(l_thisPortfolio.GetPortfolioData().portfolioType);
						}
					}
				}
			}

			return l_createdPortfolio;
		}

		/// <summary>
		/// Never creates securities; securities already on the card are only refreshed. A non-group
		/// security found in the page gets its data recalculated under the portfolio's strategy and
		/// is activated. One absent from the page only refreshes its on-period flag. It returns
		/// true if at least one security was updated.
		/// </summary>
		protected bool AddListPredefinedSecurityPageDataToCard(Card p_card, Portfolio p_thisPortfolio, List<PredefinedSecurityPaginationObject> p_listSecurityPageData)
		{
			bool l_updatedSecurityData = false;
			if (p_listSecurityPageData != null)
			{
				//Update firm securities
				foreach (Security l_preExistingSecurity in p_card.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY))
				{
					if (l_preExistingSecurity.GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
					{
						PredefinedSecurityPaginationObject l_predefinedObject = p_listSecurityPageData.Find(x => x.GetUniqueID() == l_preExistingSecurity.GetUniqueID());

						if (l_predefinedObject != null)
						{
							if (l_updatedSecurityData == false)
							{
								l_updatedSecurityData = true;
							}

							p_card.RecalculateBusinessObjectData(l_preExistingSecurity, DataContainerType.PAGE_DATA, l_predefinedObject, p_thisPortfolio.GetPortfolioInvestmentStrategy());
							(l_preExistingSecurity as BusinessObject)?.SetActivated(true);
						}
						else
						{
							l_preExistingSecurity.GetSecurityData().UpdateIsOnPeriodEffectivePeriod(p_card.GetTimePeriodData(), p_thisPortfolio.GetPortfolioInvestmentStrategy());
						}
					}
				}
			}

			return l_updatedSecurityData;
		}

		protected SecurityGroupPaginationObject FillMissingDataOnCreationDateForSecurityGroupPageData(Card p_card, SecurityGroupPaginationObject p_securityGroupPageData)
		{
			//Get all previous creation date data
			SecurityPaginationObject.PerDateData l_previousPerDateData = new SecurityPaginationObject.PerDateData();
			// Each member CUSIP must resolve to a security on the card, and each of its data lists
			// must be non-empty, because the last element of each list is read.
			for (int i = 0; i < p_securityGroupPageData.listSecurityCUSIPs.Count; i++)
			{
				SecuritySerializedData l_security = (p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, p_securityGroupPageData.listSecurityCUSIPs[i]) as Security).GetSecurityData();

				// The group's ratios accumulate onto the entry's current values and the per-date
				// fields onto a fresh PerDateData, then all are divided by the member count. For
				// example, with the entry's slope at 0 and two members with slopes 0.2 and 0.4,
				// the group slope becomes 0.3.
				p_securityGroupPageData.slope += (float)l_security.slope;
				p_securityGroupPageData.accrual += (float)l_security.accrualRatio;
				p_securityGroupPageData.correlation += (float)l_security.correlation;
				p_securityGroupPageData.bookToMarket += l_security.bookToMarket;
				p_securityGroupPageData.earningsToPrice += l_security.earningsToPrice;
				l_previousPerDateData.adjustedPrice += l_security.listAdjustedPrice[l_security.listAdjustedPrice.Count - 1];
				l_previousPerDateData.closePrice += l_security.listClosePrice[l_security.listClosePrice.Count - 1];
				l_previousPerDateData.cumulativeReturn += l_security.listReturn[l_security.listReturn.Count - 1];
				l_previousPerDateData.cumulativeRisk += l_security.listRisk[l_security.listRisk.Count - 1];
				l_previousPerDateData.marketCap += l_security.listMarketCap[l_security.listMarketCap.Count - 1];
				l_previousPerDateData.sharesOutstanding += l_security.listSharesOutstanding[l_security.listSharesOutstanding.Count - 1];
			}

			// The synthesized per-date entry is stamped with the card's current date and rounded
			// step in period.
			l_previousPerDateData.asOfDate = p_card.GetCardDate();
			l_previousPerDateData.stepInPeriod = p_card.GetCardRoundedCurrentStepInPeriod();

			int l_securityCount = p_securityGroupPageData.listSecurityCUSIPs.Count;
			p_securityGroupPageData.slope /= l_securityCount;
			p_securityGroupPageData.accrual /= l_securityCount;
			p_securityGroupPageData.correlation /= l_securityCount;
			p_securityGroupPageData.bookToMarket /= l_securityCount;
			p_securityGroupPageData.earningsToPrice /= l_securityCount;
			l_previousPerDateData.adjustedPrice /= l_securityCount;
			l_previousPerDateData.closePrice /= l_securityCount;
			l_previousPerDateData.cumulativeReturn /= l_securityCount;
			l_previousPerDateData.cumulativeRisk /= l_securityCount;
			l_previousPerDateData.marketCap /= l_securityCount;
			l_previousPerDateData.sharesOutstanding /= l_securityCount;

			// Any per-date data the entry carried is replaced by this single averaged entry keyed
			// by the card date.
			p_securityGroupPageData.dictDataPerDate = new Dictionary<System.DateTime, SecurityPaginationObject.PerDateData>();
			p_securityGroupPageData.dictDataPerDate.Add(p_card.GetCardDate(), l_previousPerDateData);
			return p_securityGroupPageData;
		}

		/// <summary>
		/// Adds every group entry as a new object; the old groups were removed earlier by
		/// GetPortfolioContentsPaginatedData. It returns true when the list has at least one entry.
		/// </summary>
		protected bool AddListSecurityGroupPageDataToCard(Card p_card, List<SecurityGroupPaginationObject> p_listSecurityGroupPageData, bool p_isCreationDate = false)
		{
			bool l_createdSecurityGroups = false;
			if (p_listSecurityGroupPageData != null)
			{
				for (int i = 0; i < p_listSecurityGroupPageData.Count; i++)
				{
					l_createdSecurityGroups = true;
					SecurityGroupPaginationObject l_securityGroup = p_listSecurityGroupPageData[i];
					// On a creation date, or when the group was created at the latest environment
					// date, the entry's data is synthesized from its member securities before the
					// group is added.
					if (p_isCreationDate || (p_listSecurityGroupPageData[i].creationDate == p_card.GetTimePeriodData().GetLatestEnvironmentDate()))
					{
						l_securityGroup = FillMissingDataOnCreationDateForSecurityGroupPageData(p_card, l_securityGroup);
					}

					SecurityGroup l_securityGroupObject = (SecurityGroup)p_card.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.PAGE_DATA, l_securityGroup);

					//Creates connections between firm securities and security group
					for (int j = 0; j < l_securityGroupObject.GetSecurityGroupData().listSecurityIDs.Count; j++)
					{
						Security l_securityObject = (Security)p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, p_listSecurityGroupPageData[i].listSecurityCUSIPs[j]);
						List<ConnectedBusinessObjectInfo> l_listSecurityBusinessObjectInfo = new List<ConnectedBusinessObjectInfo>();
						ConnectedBusinessObjectInfo l_securityBObjInfo = new ConnectedBusinessObjectInfo();
						l_securityBObjInfo.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
						l_securityBObjInfo.businessObjectUniqueID = l_securityGroupObject.GetUniqueID();
						l_listSecurityBusinessObjectInfo.Add(l_securityBObjInfo);

						ConnectedBusinessObjectInfo l_firmSecurityBObj = new ConnectedBusinessObjectInfo();
						l_firmSecurityBObj.businessObjectType = BusinessObject.BusinessObjectType.SECURITY;
						l_firmSecurityBObj.businessObjectUniqueID = l_securityObject.GetUniqueID();
						l_listSecurityBusinessObjectInfo.Add(l_firmSecurityBObj);

						// The connector's unique ID is the group ID followed by the security ID.
						// An existing connector with that ID is kept and only logged, so each
						// group-member pair gets at most one group connector.
						if (p_card.GetConnectorByUniqueID(Connector.ConnectorType.GROUP_CONNECTOR, l_securityBObjInfo.businessObjectUniqueID + l_firmSecurityBObj.businessObjectUniqueID) == null)
						{
							Connector l_connector = p_card.AddConnector(Connector.ConnectorType.GROUP_CONNECTOR, DataContainerType.PAGE_DATA, l_listSecurityBusinessObjectInfo, new Color(0.65f, 0.65f, 0.65f, 0.75f), 0.03f);
							// New group connectors start fully transparent.
							l_connector.SetAlpha(0f);
						}
						else
						{
							UnityEngine.Debug.Log("Connector " + l_securityBObjInfo.businessObjectUniqueID + l_firmSecurityBObj.businessObjectUniqueID + "already exists!");
						}
					}
				}
			}
			return l_createdSecurityGroups;
		}

        /// <summary>
        /// Adds every position as a new object and links it to its security, looked up by CUSIP,
        /// through a transaction connector. The connector uses the position's interior colour at
        /// full opacity. The security must already be on the card. It returns true when the list
        /// has at least one entry.
        /// </summary>
        protected bool AddListPositionPageDataToCard(Card p_card, List<PositionPaginationObject> p_listPositionPageData)
        {
            bool l_createdPositions = false;
			if (p_listPositionPageData != null)
			{
				//Create positions
				for (int i = 0; i < p_listPositionPageData.Count; i++)
				{
					l_createdPositions = true;
					string l_cusip = p_listPositionPageData[i].cusip;
					Security l_securityObject = (Security)p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, l_cusip);
					Position l_position = (Position)p_card.AddBusinessObject(BusinessObject.BusinessObjectType.POSITION, DataContainerType.PAGE_DATA, p_listPositionPageData[i]);

					List<ConnectedBusinessObjectInfo> l_listPositionBusinessObjectInfo = new List<ConnectedBusinessObjectInfo>();
					ConnectedBusinessObjectInfo l_businessObjectInfoPosition = new ConnectedBusinessObjectInfo();
					l_businessObjectInfoPosition.businessObjectType = l_position.GetBusinessObjectType();
					l_businessObjectInfoPosition.businessObjectUniqueID = l_position.GetUniqueID();
					l_listPositionBusinessObjectInfo.Add(l_businessObjectInfoPosition);

					ConnectedBusinessObjectInfo l_businessObjectInfoSecurity = new ConnectedBusinessObjectInfo();
					l_businessObjectInfoSecurity.businessObjectType = l_securityObject.GetBusinessObjectType();
					l_businessObjectInfoSecurity.businessObjectUniqueID = l_securityObject.GetUniqueID();
					l_listPositionBusinessObjectInfo.Add(l_businessObjectInfoSecurity);

					p_card.AddConnector(Connector.ConnectorType.TRANSACTION_CONNECTOR, DataContainerType.PAGE_DATA, l_listPositionBusinessObjectInfo, new Color(l_position.GetShapeInteriorColor().r, l_position.GetShapeInteriorColor().g, l_position.GetShapeInteriorColor().b, 1f), 0.02f);
				}
			}

			return l_createdPositions;
		}

		protected bool AddListEquityPairPageDataToCard(Card p_card, List<EquityPairPaginationObject> p_listEquityPairPageData)
		{
			bool l_createdPairs = false;
			// The list of active pair connectors is read once before the loop, so connectors added
			// inside the loop are not searched.
			List<EquityPairConnector> l_listActiveEquityPairConnectors = p_card.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);


			if (p_listEquityPairPageData != null)
			{
				for (int i = 0; i < p_listEquityPairPageData.Count; i++)
				{
					Connector l_activeConnector = null;

					for (int k = 0; k < l_listActiveEquityPairConnectors.Count; k++)
					{
						Connector l_activeEquityPairConnector = l_listActiveEquityPairConnectors[k];

						// A connector matches when both the predicted and predictor CUSIPs are
						// among its first two connected objects, in either order.
						if (p_listEquityPairPageData[i].predictedEquityCUSIP == l_activeEquityPairConnector.GetListConnectedBOInfo()[0].businessObjectUniqueID ||
							p_listEquityPairPageData[i].predictedEquityCUSIP == l_activeEquityPairConnector.GetListConnectedBOInfo()[1].businessObjectUniqueID)
						{
							if (p_listEquityPairPageData[i].predictorEquityCUSIP == l_activeEquityPairConnector.GetListConnectedBOInfo()[0].businessObjectUniqueID ||
								p_listEquityPairPageData[i].predictorEquityCUSIP == l_activeEquityPairConnector.GetListConnectedBOInfo()[1].businessObjectUniqueID)
							{
								l_activeConnector = l_activeEquityPairConnector;
								break;
							}
						}
					}

					if (l_activeConnector != null)
					{
						// A matching old connector is removed, so each pair is represented by the
						// newly added connector only.
						p_card.RemoveConnector(l_activeConnector);
						l_activeConnector = null;
					}

					float l_reliabilityValue = p_listEquityPairPageData[i].reliability;
					// Reliability above 0.5 lowers the first colour term; below 0.5 it lowers the
					// second. At 0.8 the terms are 0.78/0.8 - 0.78 = 0.195 and 0.78, giving colour
					// (0.545, 1.13, 0.35). At 0.25 they are 0.78 and 0.39, giving (1.13, 0.74,
					// 0.35). At exactly 0.5 both terms are 0.78.
					float l_redVariation = l_reliabilityValue > 0.5f ? 0.78f / l_reliabilityValue - 0.78f : 0.78f;
					float l_blueVariation = l_reliabilityValue < 0.5f ? l_reliabilityValue * 0.78f / 0.5f : 0.78f;

					Color l_color = new Color(l_redVariation + 0.35f, l_blueVariation + 0.35f, 0.35f, 1f);

					l_activeConnector = p_card.AddConnector(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, DataContainerType.PAGE_DATA, p_listEquityPairPageData[i], l_color, 0.05f);
					l_createdPairs = true;
					(l_activeConnector as EquityPairConnector).GetEquityPairConnectorSerializedData().pairActivated = true;
				}
			}
			return l_createdPairs;
		}

		/// <summary>
		/// Writes two strategy-specific ratios onto each listed security, then recomputes every
		/// security group's pair of ratios as the mean over its members. Momentum uses slope and
		/// correlation, value investing uses book-to-market and earnings-to-price, and accrual uses
		/// earnings-to-price and the accrual ratio. Any other strategy type writes nothing. Each
		/// listed CUSIP must resolve to a security on the card.
		/// </summary>
		protected void UpdateEquitiesRatios(Card p_card, List<EquityRatioPaginationObject> p_listEquitiesRatios, StrategyType p_strategyType)
		{
			for (int i = 0; i < p_listEquitiesRatios.Count; i++)
			{
				Security l_security = (Security)p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, p_listEquitiesRatios[i].cusip);
				switch (p_strategyType)
				{
					case StrategyType.MOMENTUM:
						l_security.GetSecurityData().slope = p_listEquitiesRatios[i].slope;
						l_security.GetSecurityData().correlation = p_listEquitiesRatios[i].correlation;
						break;
					case StrategyType.VALUE_INVESTING:
						l_security.GetSecurityData().bookToMarket = p_listEquitiesRatios[i].bookToMarket;
						l_security.GetSecurityData().earningsToPrice = p_listEquitiesRatios[i].earningsToPrice;
						break;
					case StrategyType.ACCRUAL:
						l_security.GetSecurityData().earningsToPrice = p_listEquitiesRatios[i].earningsToPrice;
						l_security.GetSecurityData().accrualRatio = p_listEquitiesRatios[i].accrual;
						break;
				}
			}

			List<Security> l_listSecurityPredefined = p_card.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
			for (int i = 0; i < l_listSecurityPredefined.Count; i++)
			{
				// Groups are recomputed after all members are updated. For example, a momentum
				// group whose two members have correlations 0.4 and 0.6 gets a correlation of 0.5.
				if (l_listSecurityPredefined[i].GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
				{
					//Update security data
					SecurityGroup l_securityGroup = (SecurityGroup)l_listSecurityPredefined[i];
					float l_param_1 = 0f;
					float l_param_2 = 0f;
					for (int j = 0; j < l_securityGroup.GetSecurityGroupData().listSecurityIDs.Count; j++)
					{
						string l_securityID = l_securityGroup.GetSecurityGroupData().listSecurityIDs[j];
						Security l_security = (Security)p_card.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, l_securityID);
						switch (p_strategyType)
						{
							case StrategyType.MOMENTUM:
								l_param_1 += (float)l_security.GetSecurityData().correlation;
								l_param_2 += (float)l_security.GetSecurityData().slope;
								break;
							case StrategyType.VALUE_INVESTING:
								l_param_1 += l_security.GetSecurityData().earningsToPrice;
								l_param_2 += l_security.GetSecurityData().bookToMarket;
								break;
							case StrategyType.ACCRUAL:
								l_param_1 += l_security.GetSecurityData().earningsToPrice;
								l_param_2 += (float)l_security.GetSecurityData().accrualRatio;
								break;
						}
					}

					// The sums are divided by the member count, so each group value is the plain
					// mean of its members' values for the strategy.
					l_param_1 /= l_securityGroup.GetSecurityGroupData().listSecurityIDs.Count;
					l_param_2 /= l_securityGroup.GetSecurityGroupData().listSecurityIDs.Count;
					switch (p_strategyType)
					{
						case StrategyType.MOMENTUM:
							l_securityGroup.GetSecurityGroupData().correlation = l_param_1;
							l_securityGroup.GetSecurityGroupData().slope = l_param_2;
							break;
						case StrategyType.VALUE_INVESTING:
							l_securityGroup.GetSecurityGroupData().earningsToPrice = l_param_1;
							l_securityGroup.GetSecurityGroupData().bookToMarket = l_param_2;
							break;
						case StrategyType.ACCRUAL:
							l_securityGroup.GetSecurityGroupData().earningsToPrice = l_param_1;
							l_securityGroup.GetSecurityGroupData().accrualRatio = l_param_2;
							break;
					}
				}
			}
		}
	}
}
