/*
 * Implements three steps of the portfolio viewer strategy: leaving the group-creation sandbox,
 * working in and leaving the pair-creation sandbox, and settling the front view after either one.
 * Both sandbox steps start a circular transition when the finger is held on the main card, and
 * pass their save logic to it as a callback. That callback compares the card's current groups or
 * pairs with a snapshot taken when the step started, calls CompeteManager to commit only when
 * something differs, and rebuilds the card's objects from the page data returned. It then changes
 * to the front view and to SANDBOX_TO_FRONTVIEW. That step picks the card form and then moves on
 * to the earlier-date or latest-date step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization;

namespace Beltato
{
    public partial class PortfolioViewerApplyStrategy : ApplyStrategy
    {
        private partial class StepSelectEquities : Strategy.StrategyStep
        {
            private CardView _cardView;
            private PortfolioSerializedData _portfolioSerializedData;
            private PortfolioViewerApplyStrategy _strategy;
            private StackedTileForm _stackedTileForm;
            private SandboxCreateGroupsState _sandboxCreateGroupsState;
            private CompetitionHUDManager.TimeRangeType _previousTimeRangeType;
            private Dictionary<string, bool> _dictStartingSelectedEquities;
        }

        private partial class StepSandboxCreateGroups : Strategy.StrategyStep
        {
            /// <summary>
            /// If the user clicks on the main card in sandbox -> create groups, go back to main view and save the whole list of its groups
            /// </summary>
            /// <param name="p_card"></param>
            /// <param name="p_fingerDownEvent"></param>
            private void HoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                // The save logic is handed to the sandbox view as a callback, so none of the code
                // below runs until the view invokes it. On a failed commit the callback cancels
                // the pending transition, so it can be called while the transition is still open.
                _sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, new Action(() =>
                {
                    // The card date, the current period bounds and the page size are read here,
                    // before any object on the card is changed, and are passed unchanged to the
                    // commit call.
                    DateTime __cardDate = p_card.GetCardDate();
                    DateTime __timePeriodStartDate = p_card.GetTimePeriodData().currentPeriod.startDate;
                    DateTime __timePeriodEndDate = p_card.GetTimePeriodData().currentPeriod.endDate;
                    int __pageViewCount = p_card.GetTimePeriodData().currentPeriod.currentPage.datesPerPage;

                    // The cast throws InvalidCastException if the card's active portfolio object
                    // is not a Portfolio.
                    string portfolioUniqueID = ((Portfolio)p_card.GetActivePortfolioObject()).GetUniqueID();

                    // Maps each group's visible number text to its member IDs. Dictionary.Add at
                    // the fill step throws ArgumentException if two groups show the same number
                    // text.
                    Dictionary<string, List<string>> dictGroupNumberWithListSecurityIDs = new Dictionary<string, List<string>>();

                    List<Security> __listCurrentRetrievedSecurities = p_card.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                    // Groups found now are kept so they can be removed from the card after a
                    // successful commit, before the groups from the returned page data are added.
                    List<SecurityGroup> __listSecurityGroupsToDelete = new List<SecurityGroup>();
                    for (int i = 0; i < __listCurrentRetrievedSecurities.Count; i++)
                    {
                        if (__listCurrentRetrievedSecurities[i].GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                        {
                            SecurityGroup __securityGroup = (SecurityGroup)__listCurrentRetrievedSecurities[i];
                            // The member IDs are copied into a new list, so later edits to the
                            // group's data do not change what is compared or committed.
                            dictGroupNumberWithListSecurityIDs.Add(__securityGroup.groupNumberText.text, new List<string>(__securityGroup.GetSecurityGroupData().listSecurityIDs));
                            __listSecurityGroupsToDelete.Add(__securityGroup);
                        }
                    }

                    // Saved so the failure branch can put the card back in the state it had before
                    // the commit.
                    Card.EquityGraphicComplementType __previousEquityGraphComplementState = p_card.GetEquityGraphicComplementState();
                    p_card.ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.NONE, true); // Problem: Bug #PFPCB-612 -> "when you drag with the finger a leftover empty graphic points appear"
                    // Sandbox inputs stay off while the commit is pending. The failure branch
                    // turns them back on from the strategy's inputsEnabled flag; the success
                    // branch leaves the view instead.
                    _sandboxView.EnableInputs(false);

                    bool __hasGroupChanges = false;
                    // With equal counts, a missing group number, a group whose members differ or a
                    // shifted creation date marks a change.
                    if (dictGroupNumberWithListSecurityIDs.Count == _listStartingSecurityGroups.Count)
                    {
                        // Example: starting groups "1"={A,B} and "2"={C}, and now "1"={B,A} and
                        // "2"={C}, gives equal counts and equal sets, so no change unless the date
                        // check below trips. If "2" is now {C,D}, SetEquals fails and the loop
                        // stops.
                        for (int i = 0; i < _listStartingSecurityGroups.Count; i++)
                        {
                            // TryGetValue fails when a starting group number no longer exists.
                            // SetEquals ignores order and duplicate IDs, so only membership is
                            // compared.
                            if (dictGroupNumberWithListSecurityIDs.TryGetValue(_listStartingSecurityGroups[i].groupNumberText.text, out List<string> __listSecurityIDs) == false
                                || new HashSet<string>(__listSecurityIDs).SetEquals(_listStartingSecurityGroups[i].GetSecurityGroupData().listSecurityIDs) == false)
                            {
                                __hasGroupChanges = true;
                                break;
                            }

                            // The card's current date is compared with each starting group's
                            // serialized creation date, so moving the card to another date forces
                            // a commit even when membership is identical.
                            if (p_card.GetCardDate().Ticks != (_listStartingSecurityGroups[i].GetSecurityData() as SecurityGroupSerializedData).creationDate.Ticks)
                            {
                                __hasGroupChanges = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        __hasGroupChanges = true;
                    }

                    if (__hasGroupChanges == true)
                    {
                        // The switch-form button is disabled while waiting on the backend. Only
                        // the failure branch enables it again.
                        _strategy._genericCanvas.EnableSwitchFormButtonInputs(false);

                        // The card date is passed twice: once as read now and once as captured
                        // before the commit, followed by the period bounds, page size and analysis
                        // frequency.
                        BeltatoBackend.instance.CompeteManager.CommitSecurityGroupsToPortfolio(portfolioUniqueID,
                                                                                                 dictGroupNumberWithListSecurityIDs,
                                                                                                 p_card.GetCardDate(),
                                                                                                 __cardDate,
                                                                                                 __timePeriodStartDate,
                                                                                                 __timePeriodEndDate,
                                                                                                 __pageViewCount,
                                                                                                 p_card.GetAnalysisFrequency(),
                                                                                                 new EventHandler<Backend.Connector.OnSaveSecurityGroupFinishEventArgs>((object show_hide_serucitGroup_p_src, Backend.Connector.OnSaveSecurityGroupFinishEventArgs show_hide_serucitGroup_p_eventArgs) =>
                                                                                                 {
                                                                                                     // On success, the old group objects and group
                                                                                                     // connectors are removed before the returned page
                                                                                                     // data is added. That order stops the old group
                                                                                                     // objects and connectors from staying on the card
                                                                                                     // beside the new ones.
                                                                                                     if (show_hide_serucitGroup_p_eventArgs.IsSuccess)
                                                                                                     {
                                                                                                         for (int i = 0; i < __listSecurityGroupsToDelete.Count; i++)
                                                                                                         {
                                                                                                             p_card.RemoveBusinessObject(__listSecurityGroupsToDelete[i]);
                                                                                                         }

                                                                                                         // Remove super group connectors
                                                                                                         List<GroupConnector> __listGroupConnectors = new List<GroupConnector>(p_card.GetConnectorListByType<GroupConnector>(Connector.ConnectorType.GROUP_CONNECTOR));
                                                                                                         // The connectors were copied into a new list first,
                                                                                                         // so removing them from the card cannot shift the
                                                                                                         // indices of this loop.
                                                                                                         for (int i = 0; i < __listGroupConnectors.Count; i++)
                                                                                                         {
                                                                                                             p_card.RemoveConnector(__listGroupConnectors[i]);
                                                                                                         }


                                                                                                         _strategy.AddListSecurityGroupPageDataToCard(p_card, show_hide_serucitGroup_p_eventArgs.ListSecurityGroupPageData, true);
                                                                                                         p_card.UpdateCardObjectsRepresentation();
                                                                                                         // The step change is passed as the view-change
                                                                                                         // callback, so SANDBOX_TO_FRONTVIEW starts only
                                                                                                         // after the front view is in place.
                                                                                                         ChangeView(View.ViewType.FRONT_VIEW, () => { ChangeStep(StepType.SANDBOX_TO_FRONTVIEW); });
                                                                                                     }
                                                                                                     else
                                                                                                     {
                                                                                                         (_sandboxView.currentSandboxStateInstance as SandboxCreateGroupsState).CancelAttemptToCircularTransitionToFrontView();
                                                                                                         // On failure, the transition was cancelled on the
                                                                                                         // line above, and the inputs, the switch-form button
                                                                                                         // and the graphic complement state are restored,
                                                                                                         // leaving the user in the sandbox.
                                                                                                         _sandboxView.EnableInputs(_strategy.inputsEnabled);

                                                                                                         _strategy._genericCanvas.EnableSwitchFormButtonInputs(true);

                                                                                                         // Return state to normal
                                                                                                         p_card.ChangeEquityGraphicComplementState(__previousEquityGraphComplementState, true);
                                                                                                         p_card.UpdateCardObjectsRepresentation();
                                                                                                     }
                                                                                                 }));
                    }
                    else
                    {
                        List<DateTime> __listDaysFromBaseForm = p_card.GetTimePeriodData().dictListEnvironmentDates[AnalysisFrequencyType.DAILY];

                        // No change was found, so there is no backend call. Each group is
                        // recalculated from its own serialized data for the card's current period.
                        List<Security> __listBusinessObjects = p_card.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                        for (int i = 0; i < __listBusinessObjects.Count; i++)
                        {
                            if (__listBusinessObjects[i].GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                            {
                                SecurityGroup __securityGroup = __listBusinessObjects[i] as SecurityGroup;

                                // The pagination object is built from the group's data. The group
                                // number comes from groupNumberNameOverride, and the member list
                                // comes from listSecurityIDs.
                                SecurityGroupPaginationObject __securityGroupPageData = new SecurityGroupPaginationObject();
                                
                                __securityGroupPageData.cusip = __securityGroup.GetSecurityGroupData().cusip;
                                __securityGroupPageData.groupNumber = __securityGroup.GetSecurityGroupData().groupNumberNameOverride;
                                __securityGroupPageData.creationDate = __securityGroup.GetSecurityGroupData().creationDate;
                                __securityGroupPageData.listSecurityCUSIPs = __securityGroup.GetSecurityGroupData().listSecurityIDs;

                                // Fill missing data on creation date
                                __securityGroupPageData = _strategy.FillMissingDataOnCreationDateForSecurityGroupPageData(p_card, __securityGroupPageData);

                                // Recalculates the group as PAGE_DATA, using the card's time
                                // period, its data requests and the active portfolio's investment
                                // strategy. The cast throws if the active object is not a
                                // Portfolio.
                                __securityGroup.RecalculateData(p_card.GetTimePeriodData(), p_card.GetListDataRequest(), DataContainerType.PAGE_DATA, __securityGroupPageData, ((Portfolio)p_card.GetActivePortfolioObject()).GetPortfolioInvestmentStrategy());

                            }
                        }

                        // The representation is refreshed once, after all groups are recalculated,
                        // and only then does the view change.
                        p_card.UpdateCardObjectsRepresentation();

                        ChangeView(View.ViewType.FRONT_VIEW, () => { ChangeStep(StepType.SANDBOX_TO_FRONTVIEW); });
                    }
                }));
            }
        }

        /// <summary>
        /// Create pairs inside sandbox equivalent to group creation
        /// </summary>
        private class StepSandboxCreatePairs : Strategy.StrategyStep
        {
            /// <summary>
            /// Created in Start and used only to fade out pairless securities when leaving. Finish
            /// cancels any fade still running.
            /// </summary>
            private Albeza.TweenService.ITweenService _showSecuritiesTweenService;

            private PortfolioViewerApplyStrategy _strategy;
            private SandboxView _sandboxView;
            private SandboxCreatePairsState _sandboxCreatePairs;
            /// <summary>
            /// Snapshot of the pair connectors that were activated when inputs were enabled.
            /// Leaving the sandbox compares the card against this list to decide whether pairs must
            /// be committed.
            /// </summary>
            private List<EquityPairConnector> _listStartingEquityPairConnectors;
            /// <summary>
            /// Taken from the second start argument and passed back to SELECT_EQUITIES when the
            /// switch-form button is pressed. It keeps its earlier value when Start gets no
            /// arguments.
            /// </summary>
            private CompetitionHUDManager.TimeRangeType _previousTimeRangeType;

            /// <summary>
            /// Expects p_args as [bool hasLoadedNewEquities, TimeRangeType]. A non-empty array with
            /// one element throws IndexOutOfRangeException, and non-matching types throw
            /// InvalidCastException.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                _showSecuritiesTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                _strategy = (PortfolioViewerApplyStrategy)p_strategy;

                _sandboxView = (SandboxView)p_view;
                // The cast throws if the sandbox is not currently in its create-pairs state.
                _sandboxCreatePairs = (SandboxCreatePairsState)_sandboxView.currentSandboxStateInstance;
                _sandboxView.GetMainCard().HideSigma();

                List<Security> __listSecurities = _sandboxView.GetCardListBusinessObjectByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                List<string> __listSecurityCUSIPs = new List<string>();

                // Only activated predefined securities are kept. Groups and deactivated securities
                // are skipped, so only the kept IDs are sent to the possible-pairs request.
                for (int __i = 0; __i < __listSecurities.Count; __i++)
                {
                    if (__listSecurities[__i].GetSecurityType() != Security.SecurityType.PREDEFINED || __listSecurities[__i].IsActivated() == false)
                        continue;

                    __listSecurityCUSIPs.Add(__listSecurities[__i].GetUniqueID());
                }

                // Wiring of input handlers and the connector snapshot are kept in one callback. It
                // runs either at once or after the possible pairs load, so the snapshot always
                // includes connectors built from that page data.
                Action __callbackEnableInputsAndSaveStartingEquities = new Action(() =>
                {
                    // Removing before adding keeps exactly one subscription, even if the handler
                    // was already attached through EnableHoldFingerToFrontview.
                    _sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;
                    _sandboxView.onHoldFingerOnMainCard += HoldFingerToFrontView;

                    _strategy._genericCanvas.SetSwitchFormButtonCallback(HandleOnClickSwitchFormButton);
                    _strategy._genericCanvas.ActivateSwitchFormButton(true);
                    _strategy._genericCanvas.EnableSwitchFormButtonInputs(true);

                    // Save connectors because we need to save the connections when going back to front view
                    // so we need a check to see if all == the perviously clicked, if so go back, else commit changes then go back
                    List<EquityPairConnector> __listEquityPairConnector = _sandboxView.GetMainCard().GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
                    _listStartingEquityPairConnectors = new List<EquityPairConnector>();

                    for (int __i = 0; __i < __listEquityPairConnector.Count; __i++)
                    {
                        // Only activated pairs go into the snapshot. The leave check compares this
                        // count against all pair connectors on the card, activated or not.
                        if (__listEquityPairConnector[__i].GetEquityPairConnectorSerializedData().pairActivated == true)
                            _listStartingEquityPairConnectors.Add(__listEquityPairConnector[__i]);
                    }
                });

                // With no arguments, no pairs are requested and the snapshot is taken from the
                // connectors already on the card.
                bool __hasLoadedNewEquities = false;
                if (p_args != null && p_args.Length > 0)
                {
                    __hasLoadedNewEquities = (bool)p_args[0];
                    _previousTimeRangeType = (CompetitionHUDManager.TimeRangeType)p_args[1];
                }

                if (__hasLoadedNewEquities == true)
                {
                    // Requests every possible pair among the collected IDs for the card's current
                    // period.
                    BeltatoBackend.instance.CompeteManager.GetAllPossibleSecurityPairs(_sandboxView.GetCardTimePeriodData().currentPeriod.startDate, _sandboxView.GetCardTimePeriodData().currentPeriod.endDate, __listSecurityCUSIPs, new EventHandler<Backend.Connector.OnCheckAllPossibleFinishEventArgs>((object p_src, Backend.Connector.OnCheckAllPossibleFinishEventArgs p_eventArgs) =>
                                {
                                    if (p_eventArgs.IsSuccess)
                                    {
                                        _sandboxCreatePairs.InitializeEquityPairConnectorsWithPageData(p_eventArgs.ListSecurityPairsPageData, true);
                                        __callbackEnableInputsAndSaveStartingEquities();
                                    }
                                    else
                                    {
                                        // If the request fails, the sandbox is left at once. The
                                        // hold-finger handler, the switch-form callback and the
                                        // snapshot are then never set up for this run.
                                        ChangeView(View.ViewType.FRONT_VIEW, () => { ChangeStep(StepType.SANDBOX_TO_FRONTVIEW); } );
                                    }
                                }));
                }
                else
                {
                    __callbackEnableInputsAndSaveStartingEquities();
                }
            }

            /// <summary>
            /// The button is disabled before the step change, so further clicks have no effect
            /// while SELECT_EQUITIES starts with the saved time range.
            /// </summary>
            private void HandleOnClickSwitchFormButton()
            {
                _strategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                ChangeStep(StepType.SELECT_EQUITIES, _previousTimeRangeType);
            }

            /// <summary>
            /// Undoes what Start set up: the grid display and switch-form button are hidden, the
            /// hold handler is detached, and any fade tween in progress is cancelled.
            /// </summary>
            public override void Finish()
            {
                _strategy._genericCanvas.HideGridDisplay();
                _strategy._genericCanvas.ActivateSwitchFormButton(false);
                _sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;
                _showSecuritiesTweenService.CancelTween();
            }

            /// <summary>
            /// Detaching first means a call with true leaves one subscription however often it is
            /// repeated, and a call with false leaves none.
            /// </summary>
            public void EnableHoldFingerToFrontview(bool p_value)
            {
                _sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;

                if (p_value == true)
                    _sandboxView.onHoldFingerOnMainCard += HoldFingerToFrontView;
            }

            private void HoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                // When leaving sandbox, set activated selected pairs to pair connector
                _sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, new Action(() => 
                {
                    bool __hasChanges = false;
                    List<EquityPairConnector> __listEquityPairConnectorMainCard = _sandboxView.GetMainCard().GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
                    // Example: if the card holds three pair connectors and two were activated at
                    // start, the counts 2 and 3 differ and a pair commit is forced without
                    // comparing endpoints.
                    if (_listStartingEquityPairConnectors.Count == __listEquityPairConnectorMainCard.Count)
                    {
                        // Compare first equity pair connectors
                        for (int __startingIndex = 0; __startingIndex < _listStartingEquityPairConnectors.Count; __startingIndex++)
                        {
                            EquityPairConnector __startingConnector = _listStartingEquityPairConnectors[__startingIndex];
                            // Matches when each endpoint of x equals one of the starting
                            // connector's two endpoints, so A–B on the card matches a starting
                            // B–A. Find returns null when nothing matches.
                            EquityPairConnector __matchingConnectorInMainCard = __listEquityPairConnectorMainCard.Find(x => 
                            { 
                                return (x.GetListConnectedBOInfo()[0].businessObjectUniqueID == __startingConnector.GetListConnectedBOInfo()[0].businessObjectUniqueID ||
                                        x.GetListConnectedBOInfo()[0].businessObjectUniqueID == __startingConnector.GetListConnectedBOInfo()[1].businessObjectUniqueID) &&
                                       (x.GetListConnectedBOInfo()[1].businessObjectUniqueID == __startingConnector.GetListConnectedBOInfo()[0].businessObjectUniqueID ||
                                        x.GetListConnectedBOInfo()[1].businessObjectUniqueID == __startingConnector.GetListConnectedBOInfo()[1].businessObjectUniqueID);
                            });

                            if (__matchingConnectorInMainCard != null)
                            {
                                // A matching connector that is no longer activated counts as a
                                // change, and the first change found ends the loop.
                                if (__matchingConnectorInMainCard.GetEquityPairConnectorSerializedData().pairActivated != true)
                                {
                                    __hasChanges = true;
                                    break;
                                }
                            }
                            else
                            {
                                __hasChanges = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        __hasChanges = true;
                    }

                    bool __hasEquitySelectionChanges = false;
                    // Any security with no pair connector means the equity selection changed.
                    // Those securities are faded out and deactivated, and the paired ones are
                    // committed as the new selection.
                    List<string> __listPairlessSecurities = _sandboxView.GetAllUnpairedSecuritiesByConnector(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);

                    if (__listPairlessSecurities.Count > 0)
                    {
                        __hasEquitySelectionChanges = true;
                    }

                    // Hide all pairless securities
                    List<Security> __listSecuritiesToHide = new List<Security>();
                    for (int __i = 0; __i < __listPairlessSecurities.Count; __i++)
                    {
                        // Each pairless ID is resolved to its Security on the card, so the tween
                        // can set alpha on the objects themselves.
                        __listSecuritiesToHide.Add(_sandboxView.GetCardBusinessObjectByUniqueID<Security>(BusinessObject.BusinessObjectType.SECURITY, __listPairlessSecurities[__i]));
                    }

                    // Fades alpha from 1 to 0 over 0.45 with linear easing, applying each value to
                    // every security being hidden. All deactivation and backend work waits for the
                    // completion callback.
                    _showSecuritiesTweenService.StartNewTween(1f, 0f, 0.45f, EaseType.LINEAR, new Action<float>((p_value) => 
                    {
                        for (int __j = 0; __j < __listSecuritiesToHide.Count; __j++)
                        {
                            __listSecuritiesToHide[__j].SetAlpha(p_value);
                        }
                    }), () => 
                    {
                        for (int __j = 0; __j < __listSecuritiesToHide.Count; __j++)
                        {
                            // Once fully faded, each security is deactivated and its data is
                            // marked unselected, so the connector refresh below no longer draws
                            // it.
                            __listSecuritiesToHide[__j].SetActivated(false);
                            __listSecuritiesToHide[__j].GetSecurityData().isSelected = false;
                        }

                        _sandboxView.UpdateCardConnectorsRepresentation();
                    
                        // Commits activated pairs when the pair check found a change, otherwise it
                        // just leaves. When the selection also changed, this runs only after the
                        // equity commit returns, so pairs are committed after equities.
                        Action __callbackChangeForm = new Action(() =>
                        {
                            if (__hasChanges == true)
                            {
                                // The ID sent with the pair commit is the active portfolio's
                                // unique ID.
                                string __securityGroupUniqueID = _sandboxView.GetCardActivePortfolio().GetUniqueID();
                                List<List<string>> __listOfListActivatedSecurityPairIDs = new List<List<string>>();
                                // Iterates the connector list read before the fade and keeps only
                                // activated pairs, each as a two-element list of security IDs.
                                foreach (EquityPairConnector __pair in __listEquityPairConnectorMainCard)
                                {
                                    if (__pair.GetEquityPairConnectorSerializedData().pairActivated == true)
                                    {
                                        List<string> __securityIDs = new List<string>();
                                        // Get cusip id, not unique id
                                        __securityIDs.Add(_sandboxView.GetCardBusinessObjectByUniqueID<Security>(BusinessObject.BusinessObjectType.SECURITY, __pair.GetListConnectedBOInfo()[0].businessObjectUniqueID).GetUniqueID());
                                        __securityIDs.Add(_sandboxView.GetCardBusinessObjectByUniqueID<Security>(BusinessObject.BusinessObjectType.SECURITY, __pair.GetListConnectedBOInfo()[1].businessObjectUniqueID).GetUniqueID());
                                        __listOfListActivatedSecurityPairIDs.Add(__securityIDs);
                                    }
                                }

                                // Sends the card's analysis frequency and the start of its current
                                // period, plus the list of activated pairs.
                                BeltatoBackend.instance.CompeteManager.CommitSecurityPairsToPortfolio(__securityGroupUniqueID, 
                                                                                                        p_card.GetAnalysisFrequency(), 
                                                                                                        p_card.GetTimePeriodData().currentPeriod.startDate,
                                                                                                        __listOfListActivatedSecurityPairIDs,
                                                                                                        new EventHandler<Backend.Connector.OnSaveSecurityPairsFinishEventArgs>((object p_src, Backend.Connector.OnSaveSecurityPairsFinishEventArgs p_args) =>
                                                                                                        {
                                                                                                            // On success, the activated connectors are read
                                                                                                            // again from the view, filtered and copied before
                                                                                                            // removal, so removing them does not disturb the
                                                                                                            // loop. They are replaced by the returned pair page
                                                                                                            // data.
                                                                                                            if (p_args.IsSuccess)
                                                                                                            {
                                                                                                                List<EquityPairConnector> __listEquityPairConnectorsForCommitedPairs = new List<EquityPairConnector>((_sandboxView.GetCardListConnectorByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR).Where(x => x.GetEquityPairConnectorSerializedData().pairActivated == true)));
                                                                                                                for(int i = 0; i < __listEquityPairConnectorsForCommitedPairs.Count; i++)
                                                                                                                {
                                                                                                                    _sandboxView.GetMainCard().RemoveConnector(__listEquityPairConnectorsForCommitedPairs[i]);
                                                                                                                }
                                                                                                                _strategy.AddListEquityPairPageDataToCard(p_card, p_args.ListSecurityPairsPageData);
                                                                                                                p_card.UpdateCardObjectsRepresentation();
                                                                                                            }
                                                                                                            // The front view is entered whether or not the pair
                                                                                                            // commit succeeded. This differs from the group
                                                                                                            // step, which stays in the sandbox on failure.
                                                                                                            ChangeView(View.ViewType.FRONT_VIEW, () => { ChangeStep(StepType.SANDBOX_TO_FRONTVIEW); });
                                                                                                        }));
                            }
                            else
                            {
                                ChangeView(View.ViewType.FRONT_VIEW, () => { ChangeStep(StepType.SANDBOX_TO_FRONTVIEW); });
                            }
                        });

                        if (__hasEquitySelectionChanges == true)
                        {
                            // The card date, period bounds and page size are read after the fade,
                            // so they reflect the card as it is when committing.
                            DateTime __startDate = _sandboxView.GetCardDate();
                            DateTime __timePeriodStartDate = _sandboxView.GetCardTimePeriodData().currentPeriod.startDate;
                            DateTime __timePeriodEndDate = _sandboxView.GetCardTimePeriodData().currentPeriod.endDate;
                            int __pageViewCount = _sandboxView.GetCardTimePeriodData().currentPeriod.currentPage.datesPerPage;

                            // Only securities that still have a pair connector are sent as the
                            // portfolio's selected equities.
                            BeltatoBackend.instance.CompeteManager.CommitEquitiesSelectionToPortfolio(_sandboxView.GetCardActivePortfolio().GetUniqueID(), 
                                                                                                        _sandboxView.GetAllPairedSecuritiesByConnector(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR),
                                                                                                        __startDate,
                                                                                                        __timePeriodStartDate, __timePeriodEndDate, 
                                                                                                        __pageViewCount,
                                                                                                        _sandboxView.GetCardAnalysisFrequency(),
                                                                                                        new EventHandler<Backend.Connector.OnSaveSecurityFinishEventArgs>((object p_src, Backend.Connector.OnSaveSecurityFinishEventArgs p_args) =>
                                                                                                        {
                                                                                                            if (p_args.IsSuccess)
                                                                                                            {
                                                                                                                // Each returned entry is matched to a card security
                                                                                                                // by its cusip. Entries with no match, or whose
                                                                                                                // match is not a PredefinedSecurity, give null from
                                                                                                                // the as cast and are skipped.
                                                                                                                for (int i = 0; i < p_args.ListSecurityPageData.Count; i++)
                                                                                                                {
                                                                                                                    PredefinedSecurity __predefinedSecurityFromRetrieve = (_sandboxView.GetCardBusinessObjectByUniqueID<Security>(BusinessObject.BusinessObjectType.SECURITY, p_args.ListSecurityPageData[i].cusip) as PredefinedSecurity);
                                                                                                                    if(__predefinedSecurityFromRetrieve != null)
                                                                                                                    {
                                                                                                                        __predefinedSecurityFromRetrieve.RecalculateData(_sandboxView.GetCardTimePeriodData(), _sandboxView.GetCardData().listDataRequest, DataContainerType.PAGE_DATA, p_args.ListSecurityPageData[i], _sandboxView.GetCardActivePortfolio().GetPortfolioInvestmentStrategy());
                                                                                                                    }
                                                                                                                }
                                                                                                            }

                                                                                                            // Runs after success or failure, so the pair commit
                                                                                                            // and the view change still happen when the equity
                                                                                                            // commit fails.
                                                                                                            __callbackChangeForm();
                                                                                                        }));
                        }
                        else
                        {
                            __callbackChangeForm();
                        }
                    });
                }));
            }

            public override Strategy.StepType GetStepType()
            {
                // Identifies this step as SANDBOX_CREATE_PAIRS to the strategy.
                return Strategy.StepType.SANDBOX_CREATE_PAIRS;
            }
        }
        /// <summary>
        /// Chooses the front-view form from the card's contents, then hands control to the date
        /// step that fits the card's current date.
        /// </summary>
        private class StepSandboxToFrontView : Strategy.StrategyStep
        {
            private FrontView _frontView;
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                _frontView = (FrontView)p_view;

                FormType __formType = FormType.NONE;

                // Example: a card holding any SECURITY_GROUP gets SPATIAL_POINT, while a card
                // holding only other securities gets SPATIAL_TILE.
                if (_frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY).Find(new Predicate<Security>((Security x) => x.GetSecurityType() == Security.SecurityType.SECURITY_GROUP)) != null)
                {
                    __formType = FormType.SPATIAL_POINT;
                }
                else
                {
                    __formType = FormType.SPATIAL_TILE;
                }

                // Shared continuation, run after a form change or immediately. It refreshes the
                // card and picks the next step by comparing the card date with the last DAILY
                // environment date.
                Action __onChangeFormOrEnterViewFinish = new Action(() =>
                    {
                       _frontView.UpdateCardObjectsRepresentation();
                       //Check if we should enable the earlier date transition
                       DateTime __maxDateInCard = _frontView.GetMainCard().GetCardDate();
                        List<DateTime> __listDates = _frontView.GetMainCard().GetTimePeriodData().dictListEnvironmentDates[AnalysisFrequencyType.DAILY];
                       // Example: if the card date is two days before the last daily date, the
                       // ticks are smaller and FRONTVIEW_EARLIER_DATE follows. An equal date
                       // selects FRONTVIEW_LATEST_DATE. An empty date list makes the index -1 and
                       // throws ArgumentOutOfRangeException.
                       if(__maxDateInCard.Ticks < __listDates[__listDates.Count - 1].Ticks)
                       {
                           ChangeStep(StepType.FRONTVIEW_EARLIER_DATE);
                       }
                       else
                       {
                           ChangeStep(StepType.FRONTVIEW_LATEST_DATE);
                       }
                });

                // ChangeForm is called only when the form differs. Otherwise the continuation is
                // invoked directly, so both paths reach the same date check.
                if (_frontView.GetMainCard().GetCurrentForm() != __formType)
                {
                    _frontView.GetMainCard().ChangeForm(__formType, __onChangeFormOrEnterViewFinish);
                }
                else
                {
                    __onChangeFormOrEnterViewFinish();
                }
            }

            public override void Finish()
            {
                // Leaving this step turns the main card's business-object colliders on, whichever
                // date step follows.
                _frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);
            }


            public override Strategy.StepType GetStepType()
            {
                // Identifies this step as SANDBOX_TO_FRONTVIEW, the step both sandbox steps change
                // to after entering the front view.
                return Strategy.StepType.SANDBOX_TO_FRONTVIEW;
            }
        }
    }
}
