/*
 * Drives the portfolio viewer's front view while the main card sits before the last step of its
 * period, and moves on to the latest-date step once the period slider reaches that last step.
 * Start sets the earlier-date flag on the outer strategy, prepares the buttons, shows any pending
 * hints, fills the period dropdown and subscribes the handlers; Finish removes those handlers and
 * turns the viewer's inputs back off. As the user scrubs the slider, a current page index and a
 * requested page index decide when to download, cancel or ignore page data. The outer strategy's
 * _isDownloadingDataForDate flag and its _onFinishDownloadDataForDate callback let a play request
 * wait for a download that is still running.
 */
using System;
using UnityEngine;
using Beltato.Backend.Connector;
using Beltato.Backend;
using Beltato.Static;
using Beltato.Static.Popup;

namespace Beltato
{
	public partial class PortfolioViewerApplyStrategy : ApplyStrategy
	{
		#region StepFrontViewEarlierDate

		private partial class StepFrontViewEarlierDate : Strategy.FrontViewStrategyStep
		{
			/// <summary>
			/// Sets up the step. Each hint block turns inputs off until its hints close, but the
			/// call at the end of Start turns inputs back on to p_strategy.inputsEnabled right
			/// after the hints are started.
			/// </summary>
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);
				// Set before any handler is subscribed, so the outer strategy is already in
				// earlier-date mode when the first event arrives.
				_portfolioViewerApplyStrategy._isEarlierDate = true;

				var mainCard = _frontView.GetMainCard();
				var activePortfolio = (Portfolio)mainCard.GetActivePortfolioObject();

				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
				_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
				// Saved so that HandleSwitchToOriginalForm can bring the card back to this form
				// later.
				_originalFormType = _frontView.GetMainCard().GetCurrentForm();
				_portfolioViewerApplyStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleSwitchToStackedTileForm);
				Portfolio activePortfolioObject = (Portfolio)_frontView.GetMainCard().GetActivePortfolioObject();
				// Sub-portfolio hints appear only when no grid-view hint is pending and the
				// sub-portfolio hint flag is still set. When they close, inputs go back to the
				// strategy's inputsEnabled value.
				if (activePortfolioObject.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
				{
					_frontView.EnableToggleButtonsInputs(true);
					if (!_portfolioViewerApplyStrategy.GetShowGridViewHint() && _portfolioViewerApplyStrategy.GetShowSubPortfolioHint())
					{
						_frontView.EnableInputs(false);
						_portfolioViewerApplyStrategy.ShowSubPortfolioHints(() =>
						{
							_frontView.EnableInputs(p_strategy.inputsEnabled);
							// The sub-portfolio hints are blocked inside the close callback, while
							// the master and freeform hints are blocked right after they are
							// shown.
							_portfolioViewerApplyStrategy.BlockCompeteSubPortfolioHints();
						});
					}
				}
				if (activePortfolioObject.GetPortfolioData().portfolioType == PortfolioType.MASTER)
				{
					_frontView.EnableToggleButtonsInputs(false);

					// Master hints are placed at the active portfolio object's world position.
					if (_portfolioViewerApplyStrategy.GetShowCompeteMasterHints())
					{
						_frontView.EnableInputs(false);
						_portfolioViewerApplyStrategy.ShowCompeteMasterHints(activePortfolioObject.transform.position, () =>
						{
							_frontView.EnableInputs(p_strategy.inputsEnabled);
						});
						_portfolioViewerApplyStrategy.BlockCompeteMasterHints();
					}
				}

				// This check uses the investment strategy, not the portfolio type, so AD_HOC
				// freeform hints can be shown after the master or sub-portfolio hints above.
				if (activePortfolioObject.GetPortfolioData().investmentStrategy == StrategyType.AD_HOC)
				{
					if (_portfolioViewerApplyStrategy.GetShowCompeteFreeformHints())
					{
						_frontView.EnableInputs(false);
						_portfolioViewerApplyStrategy.ShowFreeformHints(() =>
						{
							_frontView.EnableInputs(p_strategy.inputsEnabled);
						});
						_portfolioViewerApplyStrategy.BlockCompeteFreeformHints();
					}
				}

				// Sets the toggle buttons again after the hint blocks. A sub portfolio also gets
				// the chance to show the grid-view button; every other type ends with its toggles
				// off.
				if (activePortfolioObject.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
				{
					_frontView.EnableToggleButtonsInputs(true);
					_portfolioViewerApplyStrategy.TryShowGridViewButton(_frontView);
				}
				else
				{
					_frontView.EnableToggleButtonsInputs(false);
				}

				_frontView.EnableInputs(p_strategy.inputsEnabled);

				// While a page download is still running, the hierarchy inputs, lateral gestures
				// and switch-form button stay off. The download's completion callback in
				// HandleOnPeriodSliderValueChange turns them back on.
				if (!_portfolioViewerApplyStrategy._isDownloadingDataForDate)
				{
					_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
					_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, true);
					EnablePortfolioViewerInputs(true);
				}
				else
				{
					EnablePortfolioViewerInputs(true, false);
				}
				_frontView.EnableCardConnectorColliders(false);
				var currentCardDate = mainCard.GetCardDate();
				var minorTimeRange = _portfolioViewerApplyStrategy.GetMinorTimeRangeForDate(currentCardDate,
					_frontView.GetMainCard().GetTimePeriodData().GetLatestEnvironmentDate());
				_frontViewCanvas.UpdatePortfolioInceptionCurrentStep(_frontView.GetMainCardPlayedSteps());
				// Both tests must pass. If the card date equals the creation date, the first test
				// passes (>=). If the period's end date also equals the creation date, the second
				// test fails (strict >), so the flag is false.
				var dateIsAfterCreationDate = mainCard.GetCardDate().Ticks >= activePortfolio.GetPortfolioData().creationDate.Ticks &&
																			mainCard.GetTimePeriodData().currentPeriod.endDate.Ticks > activePortfolio.GetPortfolioData().creationDate.Ticks;
				_frontView.SetPeriodDropdownAvailableOptions(minorTimeRange, dateIsAfterCreationDate);

				// Both indices start at the FULL page index, so HandleOnPeriodSliderValueChange
				// does nothing until the card moves to a different page.
				_currentPageIndex = _frontView.GetMainCard().GetPageIndex((int)TimePeriodType.FULL);
				_requestedPageIndex = _frontView.GetMainCard().GetPageIndex((int)TimePeriodType.FULL);

				_frontView.EnableRulersBenchmarkMarkers();

				// The sigma display is shown only for PAIRS_TRADING; every other strategy hides
				// it.
				if (activePortfolio.GetPortfolioData().investmentStrategy == StrategyType.PAIRS_TRADING)
				{
					_frontView.GetMainCard().ShowSigma();
				}
				else
				{
					_frontView.GetMainCard().HideSigma();
				}

				_frontView.CreateZoomKeyStepsForPeriod(false, true);
				// Every subscription made here is removed in Finish. The right swipe is added only
				// when the period's start and end dates differ. Removing a delegate that was never
				// added does nothing, so Finish can always remove it.
				_frontView.onTapMainCardBusinessObject += HandleonStrategyTapMainCardBusinessObjectWithoutTransations;
				_frontView.onStrategyPortfolioShowContents += HandlePortfolioShowContents;
				_frontView.onStrategyClickButtonPlay += HandleonStrategyPlayforward;
				_frontView.onFinishedCloseInfoCard += HandleFinishCloseInfoCard;
				_frontView.onInfoCardTapRestrictionTrigger += HandleInfoCardTapRestrictionTrigger;
				if (_frontView.GetMainCard().GetTimePeriodData().currentPeriod.startDate != _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endDate)
				{
					_frontView.onRightSwipeMainCard += HandlerStrategyRightSwipe;
				}
				_frontView.onCompetitionTimeRangeTypeChanged += HandleTimeRangeTypeChanged;
				_frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
				_frontView.onPeriodSliderValueChange += HandleOnPeriodSliderValueChange;
				_frontView.onHoldFingerOnMainCard += HandleOnHoldFingerOnMainCard;
			}

			/// <summary>
			/// Undoes what Start did: it removes the handlers and turns off the viewer inputs,
			/// lateral gestures, grid display and switch-form button.
			/// </summary>
			public override void Finish()
			{
				_frontView.onTapMainCardBusinessObject -= HandleonStrategyTapMainCardBusinessObjectWithoutTransations;
				_frontView.onStrategyPortfolioShowContents -= HandlePortfolioShowContents;
				_frontView.onStrategyClickButtonPlay -= HandleonStrategyPlayforward;
				_frontView.onRightSwipeMainCard -= HandlerStrategyRightSwipe;
				_frontView.onCompetitionTimeRangeTypeChanged -= HandleTimeRangeTypeChanged;
				_frontView.onFinishedCloseInfoCard -= HandleFinishCloseInfoCard;
				_frontView.onInfoCardTapRestrictionTrigger -= HandleInfoCardTapRestrictionTrigger;
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
				_frontView.onPeriodSliderValueChange -= HandleOnPeriodSliderValueChange;
				_frontView.onCancelExitStrategy -= HandleExitStrategyCancel;
				EnablePortfolioViewerInputs(false);
				_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, false);
				_portfolioViewerApplyStrategy._genericCanvas.HideGridDisplay();
				_portfolioViewerApplyStrategy._genericCanvas.ActivateSwitchFormButton(false);
				_frontView.onHoldFingerOnMainCard -= HandleOnHoldFingerOnMainCard;
				// A pending timer node is cancelled if one exists.
				_timerNode?.Cancel();
			}

			/// <summary>
			/// Does nothing unless the active portfolio is a sub portfolio. When the circular
			/// transition to the sandbox starts, it opens the historical-data restriction popup.
			/// That popup's callback cancels the transition and turns the switch-form button back
			/// on.
			/// </summary>
			private void HandleOnHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
			{
				if (((Portfolio)_frontView.GetMainCard().GetActivePortfolioObject()).GetPortfolioData().portfolioType != PortfolioType.STRATEGY_SUB)
				{
					return;
				}

				_frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () =>
				{
					_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
					_portfolioViewerApplyStrategy.OpenRestrictionPopup(AskType.EDIT_HISTORICAL_DATA, () =>
					{
						_frontView.CancelCircularTransitionToSandbox();
						_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
					}, null, false);
				});
			}

			/// <summary>
			/// Recomputes the dropdown options for the new card date, using the same creation-date
			/// rule as Start.
			/// </summary>
			private void HandleOnPeriodSliderStopDragging(float p_currentStep, TimePeriodType p_timePeriodType)
			{
				var mainCard = _frontView.GetMainCard();
				var currentStepInPeriod = mainCard.GetCardCurrentStepInPeriod();
				var maxStepInPeriod = mainCard.GetTimePeriodData().currentPeriod.endStep - mainCard.GetTimePeriodData().currentPeriod.startStep;
				var activePortfolio = (Portfolio) mainCard.GetActivePortfolioObject();
				var currentCardDate = mainCard.GetCardDate();
				var minorTimeRange = _portfolioViewerApplyStrategy.GetMinorTimeRangeForDate(currentCardDate,
					mainCard.GetTimePeriodData().GetLatestEnvironmentDate());
				var dateIsAfterCreationDate = mainCard.GetCardDate().Ticks >= activePortfolio.GetPortfolioData().creationDate.Ticks &&
				                              mainCard.GetTimePeriodData().currentPeriod.endDate.Ticks > activePortfolio.GetPortfolioData().creationDate.Ticks;
				_frontView.SetPeriodDropdownAvailableOptions(minorTimeRange, dateIsAfterCreationDate);
				_frontView.ForceRulersUpdate();
				// The last step of a period is endStep - startStep. For example, startStep 10 and
				// endStep 30 give a maximum of 20, so a card at step 20 of the period moves to the
				// latest-date step.
				if (currentStepInPeriod == maxStepInPeriod)
				{
					ChangeStep(StepType.FRONTVIEW_LATEST_DATE);
				}
			}

			/// <summary>
			/// Handles three cases. First, a page that is neither loaded nor requested starts a new
			/// download. Second, a page already requested but not yet loaded waits for that
			/// download. Third, going back to the loaded page while a download is pending cancels
			/// the download. For example, with current = requested = 3, sliding to page 4 requests
			/// page 4; sliding back to 3 before it arrives cancels the request and sets requested
			/// back to 3.
			/// </summary>
			private void HandleOnPeriodSliderValueChange(float p_currentStep, TimePeriodType p_timePeriodType)
			{
				var mainCard = _frontView.GetMainCard();
				var cardIndex = mainCard.GetPageIndex((int)TimePeriodType.FULL);
				if (cardIndex != _currentPageIndex)
				{
					if (cardIndex != _requestedPageIndex)
					{
						// Recorded before the request starts, so further slider moves on the same
						// page do not ask for it again.
						_requestedPageIndex = cardIndex;
						_portfolioViewerApplyStrategy._isDownloadingDataForDate = true;
						_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, false);
						_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
						_frontView.SetCompetitionPeriodDropdownInteractable(false);
						_portfolioViewerApplyStrategy.RequestPageDataForPage(mainCard,
							_frontView.GetTimePeriodsDictionary(),
							mainCard.GetPageIndex((int)TimePeriodType.FULL),
							() =>
							{
								// cardIndex is the value captured when the request began, so the
								// loaded page is recorded even if the slider has moved since then.
								_currentPageIndex = cardIndex;
								_portfolioViewerApplyStrategy._isDownloadingDataForDate = false;
								_frontView.CreateZoomKeyStepsForPeriod(false, true);
								_frontView.UpdateCardObjectsRepresentation();
								_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, true);
								_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
								_frontView.SetCompetitionPeriodDropdownInteractable(true);
								_frontView.EnablePortfolioHierarchyInputs(true);
								// Sends true to any play request that is waiting, which then goes
								// on to the playback step.
								_portfolioViewerApplyStrategy._onFinishDownloadDataForDate?.Invoke(true);
							},
							() =>
							{
								// On failure _currentPageIndex does not change. Inputs are
								// restored and false is sent to anyone waiting.
								_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
								_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, true);
								_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
								_frontView.SetCompetitionPeriodDropdownInteractable(true);
								_frontView.EnablePortfolioHierarchyInputs(true);
								_portfolioViewerApplyStrategy._isDownloadingDataForDate = false;
								_portfolioViewerApplyStrategy._onFinishDownloadDataForDate?.Invoke(false);
							}, false);
					}
				}
				else if (cardIndex != _requestedPageIndex)
				{
					// All async COMPETE requests are stopped here, not only the page request made
					// by this step.
					BeltatoBackend.instance.CompeteManager.StopAllAsyncRequest(CompeteConnector.TagType.COMPETE);
					PersistentStaticCanvas.instance.StopLoadingIndicator(false);
					_requestedPageIndex = cardIndex;
					_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, true);
					_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
					_frontView.SetCompetitionPeriodDropdownInteractable(true);
					_frontView.EnablePortfolioHierarchyInputs(true);
					_portfolioViewerApplyStrategy._isDownloadingDataForDate = false;
					_portfolioViewerApplyStrategy._onFinishDownloadDataForDate?.Invoke(false);
				}
				// Runs whatever the page outcome was, so the card's form and objects follow each
				// slider move.
				_portfolioViewerApplyStrategy.UpdateCardFormToCurrentPortfolio(_frontView);
				_frontView.UpdateCardObjectsRepresentation();
			}

			/// <summary>
			/// Closed portfolios get the closed-portfolio prompt; all others get the
			/// historical-data prompt.
			/// </summary>
			private void HandleInfoCardTapRestrictionTrigger()
			{
				if (((Portfolio)_frontView.GetMainCard().GetActivePortfolioObject()).GetPortfolioData().isClosed)
				{
					AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.EDIT_CLOSED_PORTFOLIO));
					return;
				}

				AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.EDIT_HISTORICAL_DATA));
			}

			/// <summary>
			/// Restores inputs after any info card closes. Only the four listed info card types may
			/// bring back the grid-view button.
			/// </summary>
			private void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
				_frontView.EnablePortfolioHierarchyInputs(true);
				_frontView.EnablePeriodSliderBarInputs(true);
				_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
				if (p_infoCardType == InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO ||
					p_infoCardType == InfoCard.InfoCardType.EQUITY_INFO ||
					p_infoCardType == InfoCard.InfoCardType.GROUP_INFO ||
					p_infoCardType == InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO)
				{
					_portfolioViewerApplyStrategy.TryShowGridViewButton(_frontView);
				}
			}

			private void HandleonStrategyTapMainCardBusinessObjectWithoutTransations(BusinessObject p_businessObject)
			{
				OpenInfoCardForBusinessObject(p_businessObject, false);
			}
			
			/// <summary>
			/// Plays the swipe sound and opens the time perspective view, then switches to the
			/// card-selection step once that view is ready.
			/// </summary>
			private void HandlerStrategyRightSwipe()
			{
				AudioManager.instance.PlaySwipe();
				ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () =>
					 {
						 ChangeStep(StepType.TIMEVIEW_SELECT_CARD);
					 },
					 TimePerspectiveViewRules.CardSelectionRules.SELECT_AS_AE_TE,
					 TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
			}
			
			/// <summary>
			/// The level button handler is removed before it is added, so calling this again with
			/// true never adds it twice. Hierarchy inputs are on only when both flags are true.
			/// </summary>
			private void EnablePortfolioViewerInputs(bool p_enable, bool p_enablePortfolioHierarchy = true)
			{
				if (p_enable)
				{
					_frontView.onCompeteLevelButtonClick -= HandlerCompeteLevelButtonClick;
					_frontView.onCompeteLevelButtonClick += HandlerCompeteLevelButtonClick;
				}
				else
				{
					_frontView.onCompeteLevelButtonClick -= HandlerCompeteLevelButtonClick;
				}
				_frontView.EnablePortfolioHierarchyInputs(p_enable && p_enablePortfolioHierarchy);
				_frontView.EnablePeriodSliderBarInputs(p_enable);
				// Colliders are changed only when enabling. Non-group securities get a collider
				// only in SPATIAL_TILE form; group securities are left as they are. Disabling
				// leaves every collider unchanged.
				if (p_enable)
				{
					var mainCardSecurityListObject = _frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
					var enableSecurityGroupsCollider = _frontView.GetMainCard().GetCurrentForm() == FormType.SPATIAL_TILE ? p_enable : false;
					for (var i = 0; i < mainCardSecurityListObject.Count; i++)
					{
						if (mainCardSecurityListObject[i].GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
						{
							mainCardSecurityListObject[i].SetColliderEnabled(enableSecurityGroupsCollider);
						}
					}
				}
			}
			
			/// <summary>
			/// For master, strategy and sub portfolios, this adds a close handler that removes
			/// itself and then closes the info card. Each handler reacts only to its own info card
			/// type, so closing a card of another type leaves it subscribed. Other portfolio types
			/// do nothing.
			/// </summary>
			private void HandlePortfolioShowContents(Portfolio p_portfolio)
			{
				if (p_portfolio.GetPortfolioData().portfolioType == PortfolioType.MASTER)
				{
					// The variable is declared as null first so the lambda can refer to itself
					// when it unsubscribes.
					Action<InfoCard.InfoCardType> __handleCloseMasterPortfolioInfoCard = null;
					__handleCloseMasterPortfolioInfoCard = (p_infoCardType) =>
					{
						if (p_infoCardType == InfoCard.InfoCardType.MASTER_PORTFOLIO_INFO)
						{
							_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
							_frontView.SetCompetitionPeriodDropdownInteractable(true);
							EnablePortfolioViewerInputs(true);
							// Master and sub-portfolio closes turn off the switch-form button; the
							// strategy branch below does not.
							_portfolioViewerApplyStrategy._genericCanvas.ActivateSwitchFormButton(false);
							_frontView.onFinishedCloseInfoCard -= __handleCloseMasterPortfolioInfoCard;
						}
					};
					_frontView.onFinishedCloseInfoCard += __handleCloseMasterPortfolioInfoCard;
					_frontView.CloseInfoCard();
				}
				else if (p_portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY)
				{
					Action<InfoCard.InfoCardType> __handlCloseStrategyPortfolioInfoCard = null;
					__handlCloseStrategyPortfolioInfoCard = (p_infoCardType) =>
					{
						if (p_infoCardType == InfoCard.InfoCardType.STRATEGY_PORTFOLIO_INFO)
						{
							_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
							_frontView.SetCompetitionPeriodDropdownInteractable(true);
							EnablePortfolioViewerInputs(true);
							_frontView.onFinishedCloseInfoCard -= __handlCloseStrategyPortfolioInfoCard;
						}
					};
					_frontView.onFinishedCloseInfoCard += __handlCloseStrategyPortfolioInfoCard;
					_frontView.CloseInfoCard();
				}
				else if(p_portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
				{
					Action<InfoCard.InfoCardType> __handleCloseSubPortfolioInfoCard = null;
					__handleCloseSubPortfolioInfoCard = (p_infoCardType) =>
					{
						if (p_infoCardType == InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO)
						{
							_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
							_frontView.SetCompetitionPeriodDropdownInteractable(true);
							EnablePortfolioViewerInputs(true);
							_portfolioViewerApplyStrategy._genericCanvas.ActivateSwitchFormButton(false);
							_frontView.onFinishedCloseInfoCard -= __handleCloseSubPortfolioInfoCard;
						}
					};
					
					_frontView.onFinishedCloseInfoCard += __handleCloseSubPortfolioInfoCard;
					_frontView.CloseInfoCard();
				}
			}

			/// <summary>
			/// Moves to playback straight away unless a page download is still running.
			/// </summary>
			private void HandleonStrategyPlayforward()
			{
				if (_portfolioViewerApplyStrategy._isDownloadingDataForDate)
				{
					// lastState is whatever EnableInputs(false) returns, and it is passed back to
					// EnableInputs if the download fails.
					var lastState = _frontView.EnableInputs(false);
					_frontView.EnablePeriodSliderBarInputs(false);
					_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, false);
					(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
					// Appends a one-shot callback. Its first action sets the whole delegate to
					// null, removing any other subscribers too. Success goes to playback; failure
					// restores inputs and the playback button.
					_portfolioViewerApplyStrategy._onFinishDownloadDataForDate += (p_requestSuccess) =>
					{
						_portfolioViewerApplyStrategy._onFinishDownloadDataForDate = null;
						if (p_requestSuccess)
						{
							ChangeStep(StepType.FRONTVIEW_PLAYBACK);
							return;
						}
						_frontView.EnableInputs(lastState);
						_frontView.EnablePeriodSliderBarInputs(true);
						_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, true);
						(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
					};
					return;
				}
				ChangeStep(StepType.FRONTVIEW_PLAYBACK);
			}
			
			/// <summary>
			/// Does nothing when the portfolio is already the competition's level. Inputs stay off
			/// during the load and come back on whether it succeeds or fails, but the level is set
			/// only on success.
			/// </summary>
			private void HandlerCompeteLevelButtonClick(string p_portfolioId)
			{
				if (_frontView.GetLevelPortfolioIdFromCompetition() != p_portfolioId)
				{
					Action onLoadFinished = () =>
					{
						_frontView.SetLevelInCompetition(p_portfolioId);
						_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
						EnablePortfolioViewerInputs(true);
					};
					Action onLoadFailedCallback = () =>
					{
						_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
						EnablePortfolioViewerInputs(true);
					};
					EnablePortfolioViewerInputs(false);
					_frontView.EnableInputs(false);
					_portfolioViewerApplyStrategy.AttemptToChangePortfolioLevel(_frontView, p_portfolioId, onLoadFinished, onLoadFailedCallback, false);
				}
			}
			
			private void HandleExitButtonStrategyClick(Action p_callbackOk, Action p_callbackCancel)
			{
				if (_stackedTileForm != null)
				{
					_stackedTileForm.DeactivateRestrictionTrigger();
				}
			}
		   
			/// <summary>
			/// Turns the stacked tile form's restriction trigger back on, if that form exists.
			/// </summary>
			private void HandleExitStrategyCancel()
			{
				if (_stackedTileForm != null)
				{
					_stackedTileForm.ActivateRestrictionTrigger();
				}
			}

			/// <summary>
			/// The button is turned off first so a second tap cannot start the step change twice.
			/// The current time range type is passed on to the SELECT_EQUITIES step.
			/// </summary>
			private void HandleSwitchToStackedTileForm()
			{
				_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
				ChangeStep(StepType.SELECT_EQUITIES, _frontView.GetCompetitionTimeRangeType());
			}

			/// <summary>
			/// Brings back the form saved in Start. Inputs stay off until the form change finishes.
			/// The canvas state goes to NONE before COMPETITION_HUD, and the switch-form button is
			/// bound again to the stacked-tile handler.
			/// </summary>
			private void HandleSwitchToOriginalForm()
			{
				_frontView.onCancelExitStrategy -= HandleExitStrategyCancel;
				_frontView.EnableInputs(false);
				_portfolioViewerApplyStrategy._genericCanvas.HideGridDisplay();
				_frontView.GetMainCard().ChangeForm(_originalFormType, () =>
				{
					_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
					_frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
					_frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.COMPETITION_HUD);
					_portfolioViewerApplyStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleSwitchToStackedTileForm);
					_portfolioViewerApplyStrategy._genericCanvas.ActivateSwitchFormButton(true);
				});
			}

			/// <summary>
			/// Works out a start date for the chosen range, ending at the latest daily environment
			/// date, and asks for the data for that period.
			/// </summary>
			private void HandleTimeRangeTypeChanged(CompetitionHUDManager.TimeRangeType p_timeRange)
			{
				var mainCard = _frontView.GetMainCard();
				var startDate = DateTime.MinValue;
				var latestIndexAvailableDate = mainCard.GetTimePeriodData().GetLatestEnvironmentDate(AnalysisFrequencyType.DAILY);
				// INCEPTION uses the creation date unless it equals the latest daily date. In that
				// case it falls back to ONE_YEAR, which the switch then handles.
				if (p_timeRange == CompetitionHUDManager.TimeRangeType.INCEPTION)
				{
					if (((Portfolio)mainCard.GetActivePortfolioObject()).GetPortfolioData().creationDate != latestIndexAvailableDate)
					{
						startDate = ((Portfolio)mainCard.GetActivePortfolioObject()).GetPortfolioData().creationDate;
					}
					else
					{
						p_timeRange = CompetitionHUDManager.TimeRangeType.ONE_YEAR;
					}
				}
				// Each offset is counted back from the latest date and passed through
				// GetClosestTradeDateDescending. AddMonths clamps the day, so day 31 becomes the
				// last day of a shorter target month. A range with no matching case keeps its
				// current startDate: the creation date for INCEPTION, DateTime.MinValue for any
				// other.
				switch (p_timeRange)
				{
					case CompetitionHUDManager.TimeRangeType.ONE_MONTH:
						startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(latestIndexAvailableDate.AddMonths(-1));
						break;
					case CompetitionHUDManager.TimeRangeType.THREE_MONTHS:
						startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(latestIndexAvailableDate.AddMonths(-3));
						break;
					case CompetitionHUDManager.TimeRangeType.SIX_MONTHS:
						startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(latestIndexAvailableDate.AddMonths(-6));
						break;
					case CompetitionHUDManager.TimeRangeType.ONE_YEAR:
						startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(latestIndexAvailableDate.AddYears(-1));
						break;
					case CompetitionHUDManager.TimeRangeType.FIVE_YEARS:
						startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(latestIndexAvailableDate.AddYears(-5));
						break;
				}
				// All inputs stay off until the period request finishes or fails.
				EnablePortfolioViewerInputs(false);
				_frontView.EnableInputs(false);
				_frontView.EnableLateralTriggersGestures(false);
				_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
				_frontView.SetCompetitionHUDNewPortfolioPeriodDates(startDate, latestIndexAvailableDate);
				_portfolioViewerApplyStrategy.RequestPageDataForPeriod(_frontView.GetMainCard(), _frontView.GetTimePeriodsDictionary(), startDate,
					latestIndexAvailableDate, 
					() =>
				{
					_frontView.UpdatePortfolioInceptionCurrentStep(_frontView.GetMainCardPlayedSteps());
					_frontView.UpdatePeriodSliderPeriodAndStep();
					// Inputs come back only after the card finishes scaling, over 1.25 with
					// QUAD_OUT easing, to show all business objects.
					mainCard.ScaleCardToShowAllBusinessObjects(true, 1.25f, EaseType.QUAD_OUT, () =>
					{
						_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
						_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, true);
						_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
						EnablePortfolioViewerInputs(true);
						_frontView.GetMainCard().UpdateCardObjectsRepresentation();
						// After the new period loads, the right swipe is added again (removed
						// first, so never twice) when the period now covers more than one date.
						if (_frontView.GetMainCard().GetTimePeriodData().currentPeriod.startDate != _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endDate)
						{
							_frontView.onRightSwipeMainCard -= HandlerStrategyRightSwipe;
							_frontView.onRightSwipeMainCard += HandlerStrategyRightSwipe;
						}
					});
				}, () =>
				{
					// Failure restores inputs but leaves the right-swipe subscription as it was.
					_frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
					_portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, true);
					_portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
					EnablePortfolioViewerInputs(true);
				}, false);
			}

			/// <summary>
			/// The step type reported for this step.
			/// </summary>
			public override Strategy.StepType GetStepType()
			{
				return Strategy.StepType.FRONTVIEW_EARLIER_DATE;
			}
		}

		#endregion StepFrontViewEarlierDate
	}
}
