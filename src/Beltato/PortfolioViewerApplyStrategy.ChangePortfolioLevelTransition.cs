/*
 * Replaces the main card's contents with a freshly fetched page of portfolio data and animates the
 * change in stages. ApplyPortfolioPageData records what to keep: the selected portfolio and its
 * ancestor chain up to the MASTER. It also records which old objects and connectors to remove,
 * loads the new page onto the card, sets the trading period and the competition HUD, and starts a
 * linear tween that rescales the card and fades out old objects. That tween's completion removes
 * them and starts a QUAD_OUT tween that fades in new objects and slides kept portfolios to their
 * new positions. Its completion may fetch equity ratios and change the axes before
 * OnTransitionFinished sets the card form. State passes through chained context objects, each
 * holding the one before.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;
using Beltato.Backend;

namespace Beltato
{
    public partial class PortfolioViewerApplyStrategy : ApplyStrategy
    {
        private sealed partial class PageDataContext
        {
            /// <summary>
            /// Shared by every stage through the context chain: the card, the front view, the
            /// requested ID, the flags and the callbacks all come from here.
            /// </summary>
            public ChangePortfolioLevelContext changeLevelContext;
            /// <summary>
            /// The fetched page. The order of its portfolio list matters, because
            /// IsFirstPagePortfolio compares against entry 0.
            /// </summary>
            public CompetePaginationObject p_pageData;
            /// <summary>
            /// Built on first use inside ApplyPortfolioPageData and reused on later calls through
            /// this same context.
            /// </summary>
            public Predicate<Portfolio> firstPagePortfolioPredicate;
            /// <summary>
            /// Cached delegate to OnTransitionFinished, created in OnFadeInTweenComplete so
            /// repeated runs reuse one instance.
            /// </summary>
            public Action transitionFinishedCallback;

            /// <summary>
            /// Everything collected into the fade-out context here is read by the later stages. The
            /// removal lists are built from the old card contents before the new page is added, so
            /// newly added objects are not scheduled for removal. The method ends by starting the
            /// first tween and returns before any object is actually removed.
            /// </summary>
            internal void ApplyPortfolioPageData()
            {
                // Root of the context chain. Later stages reach this page context, and through it
                // the change-level context, only via this object.
                FadeOutContext fadeOut = new FadeOutContext();
                fadeOut.pageContext = this;
                fadeOut.__listPortfoliosToKeep = new List<Portfolio>();
                // Seeds the kept list with the explicitly selected portfolio, or with the card's
                // active object when none was given. That fallback is cast straight to Portfolio.
                if (changeLevelContext.__mainCardSelectedPortfolio != null)
                {
                    fadeOut.__listPortfoliosToKeep.Add(changeLevelContext.__mainCardSelectedPortfolio);
                }
                else
                {
                    fadeOut.__listPortfoliosToKeep.Add((Portfolio)changeLevelContext.__mainCard.GetActivePortfolioObject());
                }

                // Appends the parent of the last kept portfolio until a MASTER has been appended.
                // The loop ends only at a MASTER.
                bool hasParent;
                do
                {
                    Portfolio lastPortfolio = fadeOut.__listPortfoliosToKeep[fadeOut.__listPortfoliosToKeep.Count - 1];
                    if (lastPortfolio.GetPortfolioData().portfolioType != PortfolioType.MASTER)
                    {
                        Portfolio parentPortfolio = (Portfolio)changeLevelContext.__mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, lastPortfolio.GetPortfolioData().parentPortfolioID);
                        // A portfolio flagged showAsStrategyPortfolio skips one level and keeps
                        // its grandparent. For example, sub S1 flagged, with parent S0 and
                        // grandparent M (MASTER), gives [S1, M]. Without the flag the result is
                        // [S1, S0, M], provided S0 is not MASTER.
                        if (lastPortfolio.GetPortfolioData().showAsStrategyPortfolio)
                        {
                            parentPortfolio = (Portfolio)changeLevelContext.__mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, parentPortfolio.GetPortfolioData().parentPortfolioID);
                        }
                        fadeOut.__listPortfoliosToKeep.Add(parentPortfolio);
                        hasParent = true;
                    }
                    else
                    {
                        hasParent = false;
                    }
                } while (hasParent);

                // Sorts every object now on the card. Composite indexes, cash and portfolios are
                // not scheduled here; stale portfolios are found after the new page is added.
                // Non-group securities stay on the card. Everything else goes to the removal list.
                List<BusinessObject> listAllBusinessObjects = changeLevelContext.__mainCard.GetListOfAllBusinessObjects<BusinessObject>();
                fadeOut.__listOfAllBusinessObjectsToRemove = new List<BusinessObject>();
                fadeOut.__listOfAllSecuritiesToFadeOut = new List<BusinessObject>();
                for (int i = 0; i < listAllBusinessObjects.Count; i++)
                {
                    BusinessObject businessObject = listAllBusinessObjects[i];
                    switch (businessObject.GetBusinessObjectType())
                    {
                        case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                        case BusinessObject.BusinessObjectType.CASH:
                        case BusinessObject.BusinessObjectType.PORTFOLIO:
                            continue;
                        case BusinessObject.BusinessObjectType.SECURITY:
                            // A non-group security stays on the card with its data zeroed for the
                            // new period. Only an activated one also gets a copy that fades out in
                            // its place. The cast assumes every non-group security is a
                            // PredefinedSecurity.
                            if (((Security)businessObject).GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                            {
                                if (businessObject.IsActivated())
                                {
                                    fadeOut.__listOfAllSecuritiesToFadeOut.Add(changeLevelContext.portfolioViewerApplyStrategy.CreateBusinessObjectCopy(businessObject, changeLevelContext.__mainCard, false));
                                }
                                ((PredefinedSecurity)businessObject).GetPredefinedSecurityData().ZeroAllDataLists(changeLevelContext.__mainCard.GetTimePeriodData(), changeLevelContext.__mainCard.GetListDataRequest());
                                // Skips the removal list, so the security object itself survives
                                // the transition.
                                continue;
                            }
                            // Security groups fall out of the switch here and are removed like any
                            // unlisted type, such as positions.
                            break;
                    }
                    fadeOut.__listOfAllBusinessObjectsToRemove.Add(businessObject);
                }
                // Copies the card's current connector list. Connectors that still link a pair in
                // the new page are taken out of this copy below, so only the others fade and are
                // removed.
                fadeOut.__listOfAllConnectorsToRemove = new List<Connector>(changeLevelContext.__mainCard.GetListOfAllConnectors<Connector>());

                PortfolioPaginationObject viewedPortfolioPageData = default(PortfolioPaginationObject);
                // Picks the page entry for the level being viewed. When the requested ID is the
                // user's own ID, the MASTER entry is used; otherwise the entry whose portfolioID
                // equals the requested ID. The loop never breaks, so the last match wins.
                for (int i = 0; i < p_pageData.listPortfolioPageData.Count; i++)
                {
                    if (changeLevelContext.p_portfolioOrUserID == BeltatoBackend.instance.UserManager.User.userID)
                    {
                        if (p_pageData.listPortfolioPageData[i].portfolioType == PortfolioType.MASTER)
                        {
                            viewedPortfolioPageData = p_pageData.listPortfolioPageData[i];
                        }
                    }
                    else if (p_pageData.listPortfolioPageData[i].portfolioID == changeLevelContext.p_portfolioOrUserID)
                    {
                        viewedPortfolioPageData = p_pageData.listPortfolioPageData[i];
                    }
                }

                // A new list replaces the old one, so data requests from the previous level never
                // carry over to this one.
                changeLevelContext.__mainCard.GetCardData(true).listDataRequest = new List<DataRequestType>();
                changeLevelContext.__mainCard.GetCardData(true).listDataRequest.Add(DataRequestType.PRICE_DATA);
                // Price data is always requested. Strategy sub-portfolios add the data their axes
                // need later: momentum adds best-fit data, value investing adds cyrivexl data,
                // and accrual adds cyrivexl plus accrual data.
                if (viewedPortfolioPageData.portfolioType == PortfolioType.STRATEGY_SUB)
                {
                    // Strategies not listed here add nothing beyond price data.
                    switch (viewedPortfolioPageData.investmentStrategy)
                    {
                        case StrategyType.MOMENTUM:
                            changeLevelContext.__mainCard.GetCardData(true).listDataRequest.Add(DataRequestType.BESTFIT_DATA);
                            break;
                        case StrategyType.VALUE_INVESTING:
                            changeLevelContext.__mainCard.GetCardData(true).listDataRequest.Add(DataRequestType.FINALCIAL_DATA);
                            break;
                        case StrategyType.ACCRUAL:
                            changeLevelContext.__mainCard.GetCardData(true).listDataRequest.Add(DataRequestType.FINALCIAL_DATA);
                            changeLevelContext.__mainCard.GetCardData(true).listDataRequest.Add(DataRequestType.ACCRUAL_DATA);
                            break;
                    }
                }

                // Clones the card's current period, then applies the page's period range and the
                // card's analysis frequency. The clone is stored under TRADING in the front view's
                // period dictionary.
                Dictionary<TimePeriodType, TimePeriodVO> dictTimePeriods = changeLevelContext.p_frontView.GetTimePeriodsDictionary();
                TimePeriodVO tradingTimePeriod = (TimePeriodVO)changeLevelContext.__mainCard.GetTimePeriodData().Clone();
                tradingTimePeriod.SetCurrentPeriod(p_pageData.startPeriodDate, p_pageData.endPeriodDate, TimePeriodType.TRADING, changeLevelContext.__mainCard.GetAnalysisFrequency());
                dictTimePeriods[TimePeriodType.TRADING] = tradingTimePeriod;
                // Copies the page window from the fetch: dates per page, start and end dates, and
                // start and end steps.
                dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.datesPerPage = p_pageData.datesPerPage;
                dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.startPageDate = p_pageData.startPageRangeDate;
                dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.endPageDate = p_pageData.endPageRangeDate;
                dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.startPageStep = p_pageData.startPageRangeStep;
                dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.endPageStep = p_pageData.endPageRangeStep;
                // The card's period changes first, so the date pushed to the front view next is
                // the card's date under the new period.
                changeLevelContext.__mainCard.SetTimePeriod(dictTimePeriods[TimePeriodType.TRADING]);
                changeLevelContext.p_frontView.UpdateCardDate(changeLevelContext.__mainCard.GetCardDate());

                // Composite indexes and portfolios are added before the stale-portfolio pass and
                // the first-page lookup, which both read the card's portfolio list.
                changeLevelContext.portfolioViewerApplyStrategy.AddListCompositeIndexPageDataToCard(changeLevelContext.__mainCard, p_pageData.listCompositeIndexPageData);
                changeLevelContext.portfolioViewerApplyStrategy.AddListPortfolioPageDataToCard(changeLevelContext.__mainCard, p_pageData.listPortfolioPageData);

                // Starts from every portfolio now on the card, old and new, and strikes out each
                // one named in the page. Whatever is left is faded out and removed. For example,
                // the card holds A, B and C, and the page lists A and B with B having one child C:
                // nothing is left. If B had two children, C would remain.
                List<BusinessObject> listPortfolioObjects = changeLevelContext.__mainCard.GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.PORTFOLIO);
                PortfolioIdMatcher portfolioMatcher = new PortfolioIdMatcher();
                portfolioMatcher.fadeOutContext = fadeOut;
                // The predicate reads the loop index from the matcher object, so the index must
                // advance on the matcher itself, not on a local copy.
                portfolioMatcher.i = 0;
                while (portfolioMatcher.i < p_pageData.listPortfolioPageData.Count)
                {
                    // FindIndex removes only the first object with this ID on each pass.
                    int portfolioIndex = listPortfolioObjects.FindIndex(new Predicate<BusinessObject>(portfolioMatcher.MatchesPortfolio));
                    if (portfolioIndex != -1)
                    {
                        listPortfolioObjects.RemoveAt(portfolioIndex);
                    }
                    // Child IDs are struck out only when an entry has exactly one child entry.
                    // With zero, two or more children, the children are left in the list.
                    if (p_pageData.listPortfolioPageData[portfolioMatcher.i].listChildPortfoliosPageData != null && p_pageData.listPortfolioPageData[portfolioMatcher.i].listChildPortfoliosPageData.Count == 1)
                    {
                        ChildPortfolioIdMatcher childMatcher = new ChildPortfolioIdMatcher();
                        childMatcher.parentMatcher = portfolioMatcher;
                        childMatcher.j = 0;
                        while (childMatcher.j < p_pageData.listPortfolioPageData[childMatcher.parentMatcher.i].listChildPortfoliosPageData.Count)
                        {
                            int childIndex = listPortfolioObjects.FindIndex(new Predicate<BusinessObject>(childMatcher.MatchesChildPortfolio));
                            if (childIndex != -1)
                            {
                                listPortfolioObjects.RemoveAt(childIndex);
                            }
                            childMatcher.j++;
                        }
                    }
                    portfolioMatcher.i++;
                }
                fadeOut.__listOfAllBusinessObjectsToRemove.AddRange(listPortfolioObjects);

                // Finds the portfolio whose ID equals the first page entry, or null if none. The
                // security page data is attached to that portfolio.
                Portfolio firstPagePortfolio = changeLevelContext.__mainCard.GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(firstPagePortfolioPredicate ?? (firstPagePortfolioPredicate = new Predicate<Portfolio>(IsFirstPagePortfolio)));
                changeLevelContext.portfolioViewerApplyStrategy.AddListPredefinedSecurityPageDataToCard(changeLevelContext.__mainCard, firstPagePortfolio, p_pageData.listSecurityPageData);
                changeLevelContext.portfolioViewerApplyStrategy.AddListSecurityGroupPageDataToCard(changeLevelContext.__mainCard, p_pageData.listSecurityGroupPageData, false);
                changeLevelContext.portfolioViewerApplyStrategy.AddListPositionPageDataToCard(changeLevelContext.__mainCard, p_pageData.listPositionPageData);
                changeLevelContext.portfolioViewerApplyStrategy.AddListEquityPairPageDataToCard(changeLevelContext.__mainCard, p_pageData.listEquityPairPageData);

                // Saves one connector per equity pair still on the page. A connector matches when
                // its two endpoints hold both the predicted and the predictor CUSIP, in either
                // order. For example, pair (X predicted, Y predictor) matches a connector with
                // endpoints [Y, X].
                if (p_pageData.listEquityPairPageData != null)
                {
                    for (int i = 0; i < p_pageData.listEquityPairPageData.Count; i++)
                    {
                        EquityPairPaginationObject equityPairPageData = p_pageData.listEquityPairPageData[i];
                        for (int k = 0; k < fadeOut.__listOfAllConnectorsToRemove.Count; k++)
                        {
                            Connector connector = fadeOut.__listOfAllConnectorsToRemove[k];
                            // Reads endpoint entries 0 and 1, so each connector is expected to
                            // have at least two connected entries.
                            if (equityPairPageData.predictedEquityCUSIP == connector.GetListConnectedBOInfo()[0].businessObjectUniqueID || equityPairPageData.predictedEquityCUSIP == connector.GetListConnectedBOInfo()[1].businessObjectUniqueID)
                            {
                                if (equityPairPageData.predictorEquityCUSIP == connector.GetListConnectedBOInfo()[0].businessObjectUniqueID || equityPairPageData.predictorEquityCUSIP == connector.GetListConnectedBOInfo()[1].businessObjectUniqueID)
                                {
                                    // Removing inside the loop is followed at once by break, so
                                    // the shifted indexes are never read.
                                    fadeOut.__listOfAllConnectorsToRemove.RemoveAt(k);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Chooses ONE_YEAR when the flag is set, otherwise ONE_MONTH. The same value is
                // reapplied in both branches below after their dropdown options are set.
                CompetitionHUDManager.TimeRangeType selectedTimeRange = changeLevelContext.__setPeriodToOneYear ? CompetitionHUDManager.TimeRangeType.ONE_YEAR : CompetitionHUDManager.TimeRangeType.ONE_MONTH;
                changeLevelContext.p_frontView.SetPeriodDropdownSelectedTimeRange(selectedTimeRange);
                ((FrontViewCanvas)changeLevelContext.p_frontView.canvas).ShowCompetitionHUDPortfolioInceptionText(changeLevelContext.p_frontView.GetMainCardPlayedSteps(), changeLevelContext.__mainCard.GetAnalysisFrequency(), false);
                // Connectors are refreshed only after the new pairs and positions exist on the
                // card.
                changeLevelContext.__mainCard.UpdateConnectorsConnections();
                changeLevelContext.__mainCard.UpdateConnectorsRepresentation();
                changeLevelContext.p_frontView.UpdatePortfolioInceptionCurrentStep(changeLevelContext.p_frontView.GetMainCardPlayedSteps());
                changeLevelContext.p_frontView.UpdatePeriodSliderPeriodAndStep();
                changeLevelContext.p_frontView.CreateZoomKeyStepsForPeriod(false, true, null);
                ((FrontView)changeLevelContext.portfolioViewerApplyStrategy._dictViews[View.ViewType.FRONT_VIEW]).ClearLevelInCompetition();

                // The competition levels were cleared just above, so this branch rebuilds them
                // from scratch, adding them right to left. When the requested ID is not the user's
                // own ID, it is treated as a portfolio ID: that portfolio becomes active and
                // selected, and its collider is turned on.
                if (changeLevelContext.p_portfolioOrUserID != BeltatoBackend.instance.UserManager.User.userID)
                {
                    AlbezaDebug.Log(DebugTagType.PORTFOLIO_VIEWER, "p_portfolioOrUserID: " + changeLevelContext.p_portfolioOrUserID);
                    changeLevelContext.__mainCard.SetActivePortfolioID(changeLevelContext.p_portfolioOrUserID);
                    Portfolio portfolio = (Portfolio)changeLevelContext.__mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, changeLevelContext.p_portfolioOrUserID);
                    FrontView frontView = (FrontView)changeLevelContext.portfolioViewerApplyStrategy._dictViews[View.ViewType.FRONT_VIEW];
                    portfolio.SetPortfolioState(Portfolio.PortfolioState.SELECTED);
                    portfolio.SetColliderEnabled(true);
                    changeLevelContext.portfolioViewerApplyStrategy.TryShowGridViewButton(frontView);
                    DateTime cardDate = changeLevelContext.__mainCard.GetCardDate();
                    CompetitionHUDManager.TimeRangeType minorTimeRange = changeLevelContext.portfolioViewerApplyStrategy.GetMinorTimeRangeForDate(cardDate, changeLevelContext.__mainCard.GetTimePeriodData().currentPeriod.endDate);
                    // True when the card date is at or after the creation date and the period end
                    // is strictly after it. For example, creation on the 1st, card date on the 5th
                    // and end on the 31st gives true. Creation on the 31st with the end on the
                    // 31st gives false.
                    bool isCreationDateInPeriod = changeLevelContext.__mainCard.GetCardDate().Ticks >= portfolio.GetPortfolioData().creationDate.Ticks && changeLevelContext.__mainCard.GetTimePeriodData().currentPeriod.endDate.Ticks > portfolio.GetPortfolioData().creationDate.Ticks;
                    frontView.SetPeriodDropdownAvailableOptions(minorTimeRange, isCreationDateInPeriod);
                    frontView.SetCompetitionHUDNewPortfolioPeriodDates(p_pageData.startPeriodDate, p_pageData.endPeriodDate);
                    frontView.SetPeriodDropdownSelectedTimeRange(selectedTimeRange);

                    // The viewed portfolio gets its own level unless it is a STRATEGY_SUB shown as
                    // a strategy portfolio. That case gets its level in the parent walk below,
                    // using its own ID.
                    if (portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
                    {
                        if (!portfolio.GetPortfolioData().showAsStrategyPortfolio)
                        {
                            // The sub-portfolio number comes from listSubPortfolioNumber, indexed
                            // by the card's rounded current step in the page.
                            changeLevelContext.portfolioViewerApplyStrategy.AddLevelToCompetitionRightToLeft(portfolio.GetPortfolioData().id, portfolio.GetPortfolioData().listSubPortfolioNumber[changeLevelContext.__mainCard.GetCardRoundedCurrentStepInPage()], true);
                        }
                    }
                    else
                    {
                        changeLevelContext.portfolioViewerApplyStrategy.AddLevelToCompetitionRightToLeft(portfolio.GetPortfolioData().id, portfolio.GetPortfolioData().portfolioType, portfolio.GetPortfolioData().investmentStrategy, true);
                    }

                    // Walks up to the MASTER, and the MASTER itself is handled as the last parent.
                    // Each parent is deactivated and its collider disabled.
                    while (portfolio.GetPortfolioData().portfolioType != PortfolioType.MASTER)
                    {
                        bool showAsStrategyPortfolio = portfolio.GetPortfolioData().showAsStrategyPortfolio;
                        string childPortfolioID = portfolio.GetPortfolioData().id;
                        portfolio = (Portfolio)changeLevelContext.__mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, portfolio.GetPortfolioData().parentPortfolioID);
                        portfolio.SetPortfolioState(Portfolio.PortfolioState.DEACTIVATED);
                        portfolio.SetColliderEnabled(false);
                        // A child shown as a strategy portfolio is recorded under the child's own
                        // ID, using the parent's type and strategy, and the parent is not
                        // activated. Otherwise the parent's own level is added and the parent is
                        // activated.
                        if (showAsStrategyPortfolio)
                        {
                            changeLevelContext.portfolioViewerApplyStrategy.AddLevelToCompetitionRightToLeft(childPortfolioID, portfolio.GetPortfolioData().portfolioType, portfolio.GetPortfolioData().investmentStrategy, true);
                        }
                        else
                        {
                            changeLevelContext.portfolioViewerApplyStrategy.AddLevelToCompetitionRightToLeft(portfolio.GetPortfolioData().id, portfolio.GetPortfolioData().portfolioType, portfolio.GetPortfolioData().investmentStrategy, false);
                            portfolio.SetActivated(true);
                        }
                    }
                }
                else
                {
                    // Viewing by the user's own ID: the MASTER portfolio, found through the shared
                    // cached predicate, becomes active. No selection or level-building is done in
                    // this branch.
                    Portfolio masterPortfolio = changeLevelContext.__mainCard.GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(PortfolioViewerApplyStrategy.MasterPortfolioMatcher.cachedPredicate ?? (PortfolioViewerApplyStrategy.MasterPortfolioMatcher.cachedPredicate = new Predicate<Portfolio>(PortfolioViewerApplyStrategy.MasterPortfolioMatcher.singleton.MatchesMasterPortfolio)));
                    FrontView frontView = (FrontView)changeLevelContext.portfolioViewerApplyStrategy._dictViews[View.ViewType.FRONT_VIEW];
                    string masterPortfolioID = masterPortfolio.GetUniqueID();
                    changeLevelContext.__mainCard.SetActivePortfolioID(masterPortfolioID);
                    DateTime cardDate = changeLevelContext.__mainCard.GetCardDate();
                    CompetitionHUDManager.TimeRangeType minorTimeRange = changeLevelContext.portfolioViewerApplyStrategy.GetMinorTimeRangeForDate(cardDate, changeLevelContext.__mainCard.GetTimePeriodData().currentPeriod.endDate);
                    bool isCreationDateInPeriod = changeLevelContext.__mainCard.GetCardDate().Ticks >= masterPortfolio.GetPortfolioData().creationDate.Ticks && changeLevelContext.__mainCard.GetTimePeriodData().currentPeriod.endDate.Ticks > masterPortfolio.GetPortfolioData().creationDate.Ticks;
                    frontView.SetPeriodDropdownAvailableOptions(minorTimeRange, isCreationDateInPeriod);
                    frontView.SetCompetitionHUDNewPortfolioPeriodDates(p_pageData.startPeriodDate, p_pageData.endPeriodDate);
                    frontView.SetPeriodDropdownSelectedTimeRange(selectedTimeRange);
                }

                // Every non-portfolio object and every connector starts hidden at alpha 0. The
                // fade-out tween then sets the alpha of its own lists each frame, so only those
                // lists visibly fade from full. The fade-in tween brings the rest back.
                changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.CASH, 0f);
                changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, 0f);
                changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.SECURITY, 0f);
                changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.POSITION, 0f);
                changeLevelContext.__mainCard.SetAllConnectorsAlpha(0f);

                // The scale tween runs from the card's current min/max scaling to the scaling that
                // fits the objects at the rounded current step. The zero values are overwritten by
                // the out parameters.
                fadeOut.__initialMinScaling = changeLevelContext.__mainCard.GetMinScaling();
                fadeOut.__initialMaxScaling = changeLevelContext.__mainCard.GetMaxScaling();
                fadeOut.__finalMinScaling = Vector2.zero;
                fadeOut.__finalMaxScaling = Vector2.zero;
                changeLevelContext.__mainCard.GetCardData(true).GetMinMaxScalingToFitBOsForStep(changeLevelContext.__mainCard.GetCardRoundedCurrentStepInPage(), out fadeOut.__finalMinScaling, out fadeOut.__finalMaxScaling);
                // First tween: a linear value from 0 to 1 over 0.75. Each update interpolates the
                // scale and fades the old objects, and completion hands over to the fade-in stage.
                changeLevelContext.portfolioViewerApplyStrategy._changePortfolioLevelTweenService.StartNewTween(0f, 1f, 0.75f, EaseType.LINEAR, new Action<float>(fadeOut.OnFadeOutTweenUpdate), new Action(fadeOut.OnFadeOutTweenComplete), TweenLoopType.NONE, UpdateTimeType.UPDATE);
            }

            /// <summary>
            /// Compares against the first page entry only. An empty portfolio list makes the list
            /// indexer throw.
            /// </summary>
            internal bool IsFirstPagePortfolio(Portfolio x)
            {
                return x.GetUniqueID() == p_pageData.listPortfolioPageData[0].GetUniqueID();
            }

            /// <summary>
            /// Picks the final form: SPATIAL_POINT when any security group is on the card, and
            /// SPATIAL_TILE otherwise, including when the security list is null. The callback goes
            /// to ChangeForm only when the form must change. When the form already matches, the
            /// callback runs at once, before the HUD dates and playback button below are set.
            /// </summary>
            internal void OnTransitionFinished()
            {
                // Created once per change-level context and reused for every form branch.
                Action callback = changeLevelContext.cachedCallbackGetPaginationSuccess ?? (changeLevelContext.cachedCallbackGetPaginationSuccess = new Action(changeLevelContext.callbackGetPaginationSuccess));
                if (changeLevelContext.__mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY) != null)
                {
                    if (changeLevelContext.__mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY).Find((Security x) => x.GetSecurityType() == Security.SecurityType.SECURITY_GROUP) != null)
                    {
                        if (changeLevelContext.__mainCard.GetCurrentForm() != FormType.SPATIAL_POINT)
                        {
                            changeLevelContext.__mainCard.ChangeForm(FormType.SPATIAL_POINT, callback);
                        }
                        else
                        {
                            callback();
                        }
                    }
                    else if (changeLevelContext.__mainCard.GetCurrentForm() != FormType.SPATIAL_TILE)
                    {
                        changeLevelContext.__mainCard.ChangeForm(FormType.SPATIAL_TILE, callback);
                    }
                    else
                    {
                        callback();
                    }
                }
                else if (changeLevelContext.__mainCard.GetCurrentForm() != FormType.SPATIAL_TILE)
                {
                    changeLevelContext.__mainCard.ChangeForm(FormType.SPATIAL_TILE, callback);
                }
                else
                {
                    callback();
                }

                changeLevelContext.p_frontView.SetCompetitionHUDNewPortfolioPeriodDates(p_pageData.startPeriodDate, p_pageData.endPeriodDate);
                // Playback is enabled unless the current strategy step is FRONTVIEW_LATEST_DATE.
                if (changeLevelContext.portfolioViewerApplyStrategy._currentStep.GetStepType() != Strategy.StepType.FRONTVIEW_LATEST_DATE)
                {
                    (changeLevelContext.p_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
                }
            }
        }

        /// <summary>
        /// What AttemptToChangePortfolioLevel hands to the page data it applies; callbackGetPaginationSuccess runs once the
        /// card has taken the new page (cachedCallbackGetPaginationSuccess caches it).
        /// </summary>
        private sealed class ChangePortfolioLevelContext
        {
            public PortfolioViewerApplyStrategy portfolioViewerApplyStrategy;
            public FrontView p_frontView;
            /// <summary>
            /// When equal to the current user's ID, the MASTER level is shown. Any other value is
            /// looked up as a portfolio ID and made active.
            /// </summary>
            public string p_portfolioOrUserID;
            /// <summary>
            /// When true, sigma stays hidden and the equity ratio request is skipped.
            /// </summary>
            public bool p_isPortfolioCreation;
            public Card __mainCard;
            /// <summary>
            /// May be null. The card's active portfolio object is then used as the start of the
            /// kept chain.
            /// </summary>
            public Portfolio __mainCardSelectedPortfolio;
            public bool __setPeriodToOneYear;
            /// <summary>
            /// Passed as the failure callback of the equity ratio request.
            /// </summary>
            public Action __callbackRequestFailed;
            public Action cachedCallbackGetPaginationSuccess;
            public Action callbackGetPaginationSuccess;
        }

        /// <summary>
        /// The cached predicate that finds the MASTER portfolio.
        /// </summary>
        private sealed class MasterPortfolioMatcher
        {
            /// <summary>
            /// Instance whose method backs the static cached predicate. That predicate is built on
            /// first use and shared by every caller.
            /// </summary>
            public static readonly MasterPortfolioMatcher singleton = new MasterPortfolioMatcher();
            public static Predicate<Portfolio> cachedPredicate;

            internal bool MatchesMasterPortfolio(Portfolio x)
            {
                return x.GetPortfolioData().portfolioType == PortfolioType.MASTER;
            }
        }

        /// <summary>
        /// Holds the kept, removed and faded lists and the scaling endpoints built before the first
        /// tween. Its update reads them each frame, and its completion consumes them.
        /// </summary>
        private sealed class FadeOutContext
        {
            public Vector2 __initialMinScaling;
            public Vector2 __finalMinScaling;
            public Vector2 __initialMaxScaling;
            public Vector2 __finalMaxScaling;
            /// <summary>
            /// Copies made before the originals' data was zeroed. The copies fade out and are
            /// removed, while the originals remain on the card.
            /// </summary>
            public List<BusinessObject> __listOfAllSecuritiesToFadeOut;
            public List<BusinessObject> __listOfAllBusinessObjectsToRemove;
            public List<Connector> __listOfAllConnectorsToRemove;
            /// <summary>
            /// The selected portfolio followed by its ancestors. Pruned at fade-out completion to
            /// the portfolios the new page still contains.
            /// </summary>
            public List<Portfolio> __listPortfoliosToKeep;
            public PageDataContext pageContext;

            /// <summary>
            /// Linear interpolation: a value v gives initial + (final - initial) * v. For example,
            /// initial min (0,0), final min (2,4) and v = 0.25 give (0.5,1). Old objects and
            /// connectors get alpha 1 - v.
            /// </summary>
            internal void OnFadeOutTweenUpdate(float p_value)
            {
                Vector2 minScaling = __initialMinScaling + (__finalMinScaling - __initialMinScaling) * p_value;
                Vector2 maxScaling = __initialMaxScaling + (__finalMaxScaling - __initialMaxScaling) * p_value;
                pageContext.changeLevelContext.__mainCard.SetCardScaleAndRecalculateObjectsPositions(minScaling, maxScaling, false, 0f, null);
                foreach (BusinessObject security in __listOfAllSecuritiesToFadeOut)
                {
                    security.SetAlpha(1f - p_value);
                    pageContext.changeLevelContext.__mainCard.UpdateBusinessObjectRepresentation(security);
                }
                foreach (BusinessObject businessObject in __listOfAllBusinessObjectsToRemove)
                {
                    businessObject.SetAlpha(1f - p_value);
                    pageContext.changeLevelContext.__mainCard.UpdateBusinessObjectRepresentation(businessObject);
                }
                foreach (Connector connector in __listOfAllConnectorsToRemove)
                {
                    connector.SetAlpha(1f - p_value);
                }
            }

            /// <summary>
            /// Removes the security copies, the scheduled objects and the connectors, and refreshes
            /// the card before measuring positions. The portfolios measured next therefore sit
            /// where the new layout places them.
            /// </summary>
            internal void OnFadeOutTweenComplete()
            {
                FadeInContext fadeIn = new FadeInContext();
                fadeIn.fadeOutContext = this;
                pageContext.changeLevelContext.portfolioViewerApplyStrategy.RemoveBusinessObjectCopies(__listOfAllSecuritiesToFadeOut);
                for (int i = 0; i < __listOfAllBusinessObjectsToRemove.Count; i++)
                {
                    pageContext.changeLevelContext.__mainCard.RemoveBusinessObject(__listOfAllBusinessObjectsToRemove[i]);
                }
                for (int i = 0; i < __listOfAllConnectorsToRemove.Count; i++)
                {
                    pageContext.changeLevelContext.__mainCard.RemoveConnector(__listOfAllConnectorsToRemove[i]);
                }
                pageContext.changeLevelContext.__mainCard.UpdateCardObjectsRepresentation();

                fadeIn.__dictPortfoliosInitialPosition = new Dictionary<string, Vector3>();
                fadeIn.__dictPortfoliosDistanceToFinalPosition = new Dictionary<string, Vector3>();
                fadeIn.__listPortfoliosToFadeOut = new List<Portfolio>();
                // Each kept portfolio whose ID is still on the card records its current position
                // and the offset to the card object with that ID. Portfolios not found are moved
                // to the fade-out list instead.
                for (int i = 0; i < __listPortfoliosToKeep.Count; i++)
                {
                    Portfolio keptPortfolio = __listPortfoliosToKeep[i];
                    Portfolio newPortfolio = (Portfolio)pageContext.changeLevelContext.__mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, keptPortfolio.GetUniqueID());
                    if (newPortfolio != null)
                    {
                        fadeIn.__dictPortfoliosInitialPosition.Add(keptPortfolio.GetUniqueID(), keptPortfolio.transform.position);
                        fadeIn.__dictPortfoliosDistanceToFinalPosition.Add(keptPortfolio.GetUniqueID(), newPortfolio.transform.position - keptPortfolio.transform.position);
                    }
                    else
                    {
                        __listPortfoliosToKeep.RemoveAt(i);
                        // Stepping the index back after RemoveAt stops the next entry from being
                        // skipped. For example, with [A, B, C] and B missing at i = 1, B is
                        // removed, i returns to 0, and the next pass reads C at 1.
                        i--;
                        fadeIn.__listPortfoliosToFadeOut.Add(keptPortfolio);
                    }
                }

                // The portfolios to fade in are every portfolio on the card minus the first match
                // for each kept portfolio's ID.
                fadeIn.__listPortfoliosToFadeIn = pageContext.changeLevelContext.__mainCard.GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);
                KeptPortfolioMatcher keptMatcher = new KeptPortfolioMatcher();
                keptMatcher.fadeInContext = fadeIn;
                keptMatcher.i = 0;
                while (keptMatcher.i < __listPortfoliosToKeep.Count)
                {
                    int index = keptMatcher.fadeInContext.__listPortfoliosToFadeIn.FindIndex(new Predicate<Portfolio>(keptMatcher.MatchesKeptPortfolio));
                    if (index != -1)
                    {
                        keptMatcher.fadeInContext.__listPortfoliosToFadeIn.RemoveAt(index);
                    }
                    keptMatcher.i++;
                }
                // Second tween: a value from 0 to 1 over 0.75 with QUAD_OUT easing, so the
                // movement slows toward the end.
                pageContext.changeLevelContext.portfolioViewerApplyStrategy._changePortfolioLevelTweenService.StartNewTween(0f, 1f, 0.75f, EaseType.QUAD_OUT, new Action<float>(fadeIn.OnFadeInTweenUpdate), new Action(fadeIn.OnFadeInTweenComplete), TweenLoopType.NONE, UpdateTimeType.UPDATE);
            }
        }

        private sealed class PortfolioIdMatcher
        {
            /// <summary>
            /// Loop index shared with the predicate; ApplyPortfolioPageData advances it between
            /// FindIndex calls.
            /// </summary>
            public int i;
            public FadeOutContext fadeOutContext;

            internal bool MatchesPortfolio(BusinessObject x)
            {
                return x.GetUniqueID() == fadeOutContext.pageContext.p_pageData.listPortfolioPageData[i].portfolioID;
            }
        }

        private sealed class ChildPortfolioIdMatcher
        {
            public int j;
            public PortfolioIdMatcher parentMatcher;

            /// <summary>
            /// Reads the parent matcher's current page entry and this matcher's child index.
            /// </summary>
            internal bool MatchesChildPortfolio(BusinessObject x)
            {
                return x.GetUniqueID() == parentMatcher.fadeOutContext.pageContext.p_pageData.listPortfolioPageData[parentMatcher.i].listChildPortfoliosPageData[j].portfolioID;
            }
        }

        private sealed class FadeInContext
        {
            public List<Portfolio> __listPortfoliosToFadeIn;
            public Dictionary<string, Vector3> __dictPortfoliosInitialPosition;
            public Dictionary<string, Vector3> __dictPortfoliosDistanceToFinalPosition;
            public List<Portfolio> __listPortfoliosToFadeOut;
            public FadeOutContext fadeOutContext;

            /// <summary>
            /// Per frame, the non-portfolio objects, the new portfolios, and the equity pair and
            /// transaction connectors rise to alpha v. Kept portfolios move along their recorded
            /// offset, and missing ones fade to 1 - v. For example, an offset of (4,0,0) at v = 0.5
            /// moves a portfolio 2 units. Other connector types stay at the alpha 0 set before the
            /// fade-out.
            /// </summary>
            internal void OnFadeInTweenUpdate(float p_value)
            {
                fadeOutContext.pageContext.changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.CASH, p_value);
                fadeOutContext.pageContext.changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, p_value);
                fadeOutContext.pageContext.changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.SECURITY, p_value);
                fadeOutContext.pageContext.changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.POSITION, p_value);
                fadeOutContext.pageContext.changeLevelContext.__mainCard.SetConnectorsAlphaForType(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, p_value);
                fadeOutContext.pageContext.changeLevelContext.__mainCard.SetConnectorsAlphaForType(Connector.ConnectorType.TRANSACTION_CONNECTOR, p_value);
                for (int i = 0; i < __listPortfoliosToFadeIn.Count; i++)
                {
                    __listPortfoliosToFadeIn[i].SetAlpha(p_value);
                }
                for (int i = 0; i < fadeOutContext.__listPortfoliosToKeep.Count; i++)
                {
                    Portfolio keptPortfolio = fadeOutContext.__listPortfoliosToKeep[i];
                    keptPortfolio.transform.position = __dictPortfoliosInitialPosition[keptPortfolio.GetUniqueID()] + __dictPortfoliosDistanceToFinalPosition[keptPortfolio.GetUniqueID()] * p_value;
                }
                for (int i = 0; i < __listPortfoliosToFadeOut.Count; i++)
                {
                    __listPortfoliosToFadeOut[i].SetAlpha(1f - p_value);
                }
            }

            /// <summary>
            /// Forces every portfolio to full alpha, removes the faded-out portfolios, and rebuilds
            /// the zoom key steps and connectors. Sigma is shown only for a PAIRS_TRADING active
            /// portfolio outside portfolio creation.
            /// </summary>
            internal void OnFadeInTweenComplete()
            {
                EquityRatiosContext equityRatios = new EquityRatiosContext();
                equityRatios.fadeInContext = this;
                fadeOutContext.pageContext.changeLevelContext.__mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, 1f);
                for (int i = 0; i < __listPortfoliosToFadeOut.Count; i++)
                {
                    fadeOutContext.pageContext.changeLevelContext.__mainCard.RemoveBusinessObject(__listPortfoliosToFadeOut[i]);
                }
                fadeOutContext.pageContext.changeLevelContext.p_frontView.CreateZoomKeyStepsForPeriod(false, true, null);
                fadeOutContext.pageContext.changeLevelContext.__mainCard.UpdateConnectorsConnections();
                fadeOutContext.pageContext.changeLevelContext.__mainCard.UpdateConnectorsRepresentation();
                if ((fadeOutContext.pageContext.changeLevelContext.__mainCard.GetActivePortfolioObject() as Portfolio).GetPortfolioData().investmentStrategy == StrategyType.PAIRS_TRADING && !fadeOutContext.pageContext.changeLevelContext.p_isPortfolioCreation)
                {
                    fadeOutContext.pageContext.changeLevelContext.__mainCard.ShowSigma();
                }
                else
                {
                    fadeOutContext.pageContext.changeLevelContext.__mainCard.HideSigma();
                }

                equityRatios.__callbackChangeAxisFinish = fadeOutContext.pageContext.transitionFinishedCallback ?? (fadeOutContext.pageContext.transitionFinishedCallback = new Action(fadeOutContext.pageContext.OnTransitionFinished));
                // Equity ratios are fetched only outside portfolio creation, for an active
                // STRATEGY_SUB whose creation date equals the latest environment date. Only then
                // does finishing wait for the request and an axis change.
                if (!fadeOutContext.pageContext.changeLevelContext.p_isPortfolioCreation && fadeOutContext.pageContext.changeLevelContext.p_frontView.GetCardActivePortfolio().GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB && fadeOutContext.pageContext.changeLevelContext.p_frontView.GetCardActivePortfolio().GetPortfolioData().creationDate == fadeOutContext.pageContext.changeLevelContext.__mainCard.GetTimePeriodData().GetLatestEnvironmentDate())
                {
                    // On success, OnEquityRatiosReceived changes the axes and passes the finish
                    // callback along. On failure, only the change-level failure callback is given
                    // to the request.
                    BeltatoBackend.instance.CompeteManager.GetEquityRatiosForPortfolio(Beltato.Backend.Connector.RequestProcessType.USER_GET, fadeOutContext.pageContext.changeLevelContext.p_frontView.GetCardActivePortfolio().GetUniqueID(), fadeOutContext.pageContext.changeLevelContext.p_frontView.GetCardActivePortfolio().GetPortfolioData().investmentStrategy, new Action<List<EquityRatioPaginationObject>>(equityRatios.OnEquityRatiosReceived), fadeOutContext.pageContext.changeLevelContext.__callbackRequestFailed);
                    return;
                }
                // Every other case finishes at once with OnTransitionFinished.
                equityRatios.__callbackChangeAxisFinish();
            }
        }

        private sealed class KeptPortfolioMatcher
        {
            public int i;
            public FadeInContext fadeInContext;

            internal bool MatchesKeptPortfolio(Portfolio x)
            {
                // Compares against the kept portfolio at the shared index, which
                // OnFadeOutTweenComplete advances.
                return x.GetUniqueID() == fadeInContext.fadeOutContext.__listPortfoliosToKeep[i].GetUniqueID();
            }
        }

        private sealed class EquityRatiosContext
        {
            public Action __callbackChangeAxisFinish;
            public FadeInContext fadeInContext;

            /// <summary>
            /// Applies the ratios to the main card, then picks the axes. The default is risk
            /// against return. MOMENTUM uses correlation against slope, VALUE_INVESTING uses
            /// earnings-to-price against book-to-market, and ACCRUAL uses earnings-to-price against
            /// accrual. The axis change receives the finish callback, so OnTransitionFinished
            /// follows it.
            /// </summary>
            internal void OnEquityRatiosReceived(List<EquityRatioPaginationObject> p_listEquityRatioPageData)
            {
                fadeInContext.fadeOutContext.pageContext.changeLevelContext.portfolioViewerApplyStrategy.UpdateEquitiesRatios(fadeInContext.fadeOutContext.pageContext.changeLevelContext.p_frontView.GetMainCard(), p_listEquityRatioPageData, fadeInContext.fadeOutContext.pageContext.changeLevelContext.p_frontView.GetCardActivePortfolio().GetPortfolioData().investmentStrategy);
                Card.AxisValueType xAxisValueType = Card.AxisValueType.RISK;
                Card.AxisValueType yAxisValueType = Card.AxisValueType.RETURN;
                switch (fadeInContext.fadeOutContext.pageContext.changeLevelContext.p_frontView.GetCardActivePortfolio().GetPortfolioData().investmentStrategy)
                {
                    case StrategyType.MOMENTUM:
                        xAxisValueType = Card.AxisValueType.CORRELATION;
                        yAxisValueType = Card.AxisValueType.SLOPE;
                        break;
                    case StrategyType.VALUE_INVESTING:
                        xAxisValueType = Card.AxisValueType.EARNINGS_TO_PRICE;
                        yAxisValueType = Card.AxisValueType.BOOK_TO_MARKET;
                        break;
                    case StrategyType.ACCRUAL:
                        xAxisValueType = Card.AxisValueType.EARNINGS_TO_PRICE;
                        yAxisValueType = Card.AxisValueType.ACCRUAL;
                        break;
                }
                fadeInContext.fadeOutContext.pageContext.changeLevelContext.__mainCard.ChangeAxisValueTypes(xAxisValueType, yAxisValueType, __callbackChangeAxisFinish);
            }
        }
    }
}
