/*
 * Runs a hedging lab experiment: a table maps each step type to a factory for its step, and the
 * start step teaches the player to open one short and one long position before playback. StartStep
 * queues eight substeps in Start. Handlers subscribed to the view's tap, info-card and tile events
 * move through them with NextSubstep, or re-show the current hint when the player has not yet done
 * what was asked. The two securities with the smallest world y become the short-only and long-only
 * targets. Playback stays gated by CheckLongAndShort until the portfolio holds both sides.
 */
#region

using System;
using System.Collections.Generic;
using Beltato;
using static Beltato.ExperimentStrategy;
using Beltato.Experiments.Steps;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

/// <summary>
/// Each dictionary entry is a lambda, so a new step object is built every time the experiment
/// reaches that step type.
/// </summary>
public class LabHedging : LabExperimentBase
{
    
     protected override void InitializeSteps()
    {
        // StartStep.GetNextStep returns GRAPH_WAITING_FOR_SWIPE, so that entry must stay
        // registered for the start step to hand over.
        _dictSteps.Add(Strategy.StepType.START, () => new StartStep(0));
        _dictSteps.Add(Strategy.StepType.GRAPH_WAITING_FOR_SWIPE, () => new GraphViewSwipeAnimationStep(8));
        _dictSteps.Add(Strategy.StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH, () => new TimePerspectiveViewExperimentStep());
        _dictSteps.Add(Strategy.StepType.GRAPH, () => new GraphViewExperimentStep(9));
    }
    
    #region StartStep
    
        /// <summary>
        /// Hint- and substep-driven start step: the checks on _currentAction below assume it
        /// indexes the substeps in the order Start adds them, e.g. 1 and 2 for the short position
        /// and 4 and 5 for the long one.
        /// </summary>
        private class StartStep : ADHOCTradingStep
    {
        public StartStep(int p_hintOffset) : base(p_hintOffset)
        {
        }

        #region Values
            /// <summary>
            /// Unique IDs of the short and long targets, set in Start from the y-sorted list and
            /// compared by GetTransactionSettingsForCUSIP, HandleTapBusinessObject and the tile
            /// checks.
            /// </summary>
            private string _cusipShort;
            private string _cusipLong;
            
            /// <summary>
            /// Hint IDs captured in the substeps that ask for each position, so HandleInfoCardClose
            /// can re-show that same hint without moving the hint counter when the card is closed
            /// before the position exists.
            /// </summary>
            int _openFirstPopupHintID;
            int _openSecondPopupHintID;
            
            /// <summary>
            /// One-shot flags raised by a qualifying tap and consumed in
            /// HandleOnFinishedOpenInfoCard, so the grid circle hint appears only after the card
            /// has finished opening.
            /// </summary>
            private bool _showShortCircleHint;
            private bool _showLongCircleHint;
        #endregion

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            BasicStart(p_strategy, p_view, p_args);

            // The play button works only while this returns true, i.e. while both a long and a
            // short total exist at the card's current step.
            _allowPlayConditional = CheckLongAndShort;

            AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE);
            
            _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
            
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            _view.SetToggleButtonsVisibility(true);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetTimePeriodHUDVisibility(true);
            
            // Every security starts fully transparent.
            _securities.ForEach(x => x.SetAlpha(0));
            
            _view.InitializeCurrentPeriodType();
            _mainCard.UpdateCardObjectsRepresentation();
            AdjustMinMaxScalingForMainCard(0.14f);

            // The main card scrolls and drags; the period slide bar stays off. The play button is
            // the canvas's (see _allowPlayConditional): the substeps that ask for a position turn
            // on the taps on the card's securities instead.
            SetAllInputs(
                p_cardinput: true,
                p_frontView: true,
                p_periodSlider: false,

                p_cardBusinessObjects: false
            );
            _view.EnableToggleButtonsInputs(true);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            
            // Sorting by world y ascending fixes the roles: index 0 becomes the short target and
            // index 1 the long target. Start therefore needs at least two securities in the list.
            _securities.Sort((x, y) => x.transform.position.y.CompareTo(y.transform.position.y));
            
            _cusipShort = _securities[0].GetUniqueID();
            _cusipLong = _securities[1].GetUniqueID();
          

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen());
            });
            
            // Substep 1 asks for the short position and opens taps on the card's objects while
            // transactions stay disabled.
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                
                 _openFirstPopupHintID = _currentHintId;
                
                SetAllInputs(
                    p_cardinput: true,
                    p_frontView: true,
                    p_periodSlider: false,

                    p_cardBusinessObjects: true
                );
                
                SetTransactionDisabled();
                
                // Removing both tap handlers before adding one back leaves a single subscription,
                // however often this substep runs.
                _view.onTapMainCardBusinessObject -= HandleTapOnBusinessObject;
                _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
                _view.onTapMainCardBusinessObject += HandleTapBusinessObject;
            });
            
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellowBottom());
            });
            
            // Reached from HandleInfoCardClose once one position exists; object taps go off until
            // substep 4 asks for the long position.
            AddSubStep(() =>
            {
                SetAllInputs(
                    p_cardinput: true,
                    p_frontView: true,
                    p_periodSlider: false,

                    p_cardBusinessObjects: false
                );

                _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
                
                ShowHint(HintSettings.DefaultHintGreen());
            });
            
            AddSubStep(() =>
            {
                // Same pattern as substep 1, now for the long target, with its own hint ID saved
                // for re-showing.
                ShowHint(HintSettings.DefaultHintYellow());
                
                _openSecondPopupHintID = _currentHintId;
                
                SetAllInputs(
                    p_cardinput: true,
                    p_frontView: true,
                    p_periodSlider: false,

                    p_cardBusinessObjects: true
                );
                
                _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
                _view.onTapMainCardBusinessObject += HandleTapBusinessObject;
                
            });
            
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellowBottom());
            });
            
            AddSubStep(() =>
            {
                // From here any tap hides the hints, and every closed info card re-shows the
                // yellow hint without advancing the hint counter.
                _view.onTapMainCardBusinessObject += ExtraHandleTapBusinessObject;
                _view.onFinishedCloseInfoCard += ExtraHandleCloseInfoCard;
                _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
                
                ShowHint(HintSettings.DefaultHintYellow());
                
                TransactionPlaySubstep();
            });
            
            AddSubStep(() =>
            {
                // ExtraHandleCloseInfoCard stays subscribed past this point;
                // OnStartPlayingTimeline removes it.
                _view.onTapMainCardBusinessObject -= ExtraHandleTapBusinessObject;
                SubstepFinalHint();
            });
            
            StartSubSteps();
        }

        protected void ExtraHandleTapBusinessObject(BusinessObject p_businessObject)
        {
            HideAllHints();
        }

        protected void ExtraHandleCloseInfoCard(InfoCard.InfoCardType p_type)
        {
            ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
        }

        #region Transactions disable / enable area

        /// <summary>
        /// Locks each target to its side: the short target gets default settings with long
        /// disallowed, the long target the reverse, and any other ID keeps the defaults.
        /// </summary>
        private FrontViewExperimentStep.TransactionSecuritySettings GetTransactionSettingsForCUSIP(string p_cusip)
            {
                if (p_cusip == _cusipShort)
                {
                    return FrontViewExperimentStep.TransactionSecuritySettings.DefaultTransactionSecuritySettings.SetAllowLongTransaction(false);
                }

                if (p_cusip == _cusipLong)
                {
                    return FrontViewExperimentStep.TransactionSecuritySettings.DefaultTransactionSecuritySettings.SetAllowShortTransaction(false);
                }
                
                return FrontViewExperimentStep.TransactionSecuritySettings.DefaultTransactionSecuritySettings;
            }

            /// <summary>
            /// Before playback starts, tapping an object enables its transaction with the side
            /// lock, close and confirm-without-investing allowed. Editing stays possible only while
            /// playback has not started, because the condition is rechecked each time. Once
            /// playback runs, the base handling is used alone.
            /// </summary>
            protected override void HandleTapOnBusinessObject(BusinessObject p_businessObj)
            {
                if (!_isPlaybackStarted)
                {
                    SetTransactionEnabled(
                        GetTransactionSettingsForCUSIP(p_businessObj.GetUniqueID())
                            .SetAllowCloseButtonTransaction(true)
                            .SetAllowConfirmWithoutInvesting(true)
                            .SetTransactionEditConditionFunc(() => !_isPlaybackStarted)
                        );
                }
                
                base.HandleTapOnBusinessObject(p_businessObj);
            }
            #endregion
            
            /// <summary>
            /// Step-specific tap handler. It unsubscribes itself so a second tap cannot reopen the
            /// card, and HandleInfoCardClose re-adds it. It then wires the open, close and
            /// start-close handlers and opens the info card with the side and circle that fit the
            /// current substep.
            /// </summary>
            private void HandleTapBusinessObject(BusinessObject p_businessObject)
            {
                HideAllHints();
                
                _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;

                // Info-card input is switched off here and switched back on in
                // HandleOnFinishedOpenInfoCard once the card has opened.
                _view.SetInfoCardInput(false, true);
                _view.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
                _view.onFinishedOpenInfoCard += HandleOnFinishedOpenInfoCard;
                _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
                _view.onFinishedCloseInfoCard += HandleInfoCardClose;

                _view.onStartCloseInfoCard -= HandleStartCloseInfoCard;
                _view.onStartCloseInfoCard += HandleStartCloseInfoCard;
                
                if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
                {
                    bool longSettings = false;
                    bool shortSettings = false;
                    bool shouldCircle = false;
                    
                    if ((p_businessObject as Security).GetSecurityData().cusip == _cusipShort)
                    {
                        shortSettings = true;
                        // Tile changes are watched only for the side whose card is open;
                        // HandleStartCloseInfoCard removes this subscription again.
                        _view.onShortTilesChanged -= HandleTilesChanged;
                        _view.onShortTilesChanged += HandleTilesChanged;
                        
                        // At action 1 the tap moves on to substep 2. At action 2 the card is being
                        // reopened, so the bottom hint is shown again without incrementing.
                        if (_currentAction >= 1 && _currentAction <= 2)
                        {
                            shouldCircle = true;
                            if (!_showShortCircleHint)
                            {
                                _showShortCircleHint = true;
                            }

                            if (_currentAction == 1)
                            {
                                NextSubstep();
                            }
                            else
                            {
                                ShowHint(HintSettings.DefaultHintYellowBottom().AutoIncrementOnShow(false));
                            }
                        }
                    }
                    else if ((p_businessObject as Security).GetSecurityData().cusip == _cusipLong)
                    {
                        longSettings = true;
                        _view.onLongTilesChanged -= HandleTilesChanged;
                        _view.onLongTilesChanged += HandleTilesChanged;
                        
                        // The long target only reacts from action 4 on. A tap at actions 1–3 opens
                        // its card without a circle and without advancing.
                        if (_currentAction >= 4)
                        {
                            if (!_showLongCircleHint)
                            {
                                _showLongCircleHint = true;
                            }
                            shouldCircle = true;
                            if (_currentAction == 4)
                            {
                                NextSubstep();
                            }
                            else
                            {
                                ShowHint(HintSettings.DefaultHintYellowBottom().AutoIncrementOnShow(false));
                            }
                        }
                    }
                   
                    OpenInfoCardForBusinessObject(p_businessObject, shouldCircle);
                    // The card opens with both restriction triggers active. Only the target's grid
                    // is then shown and its triggers released, and confirm starts disabled;
                    // HandleTilesChanged may enable it.
                    _view.GetCurrentInfoCard().EnableInputs(true,true);
                    
                    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.ActivateRestrictionTriggers(true, true);
                    
                    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.SetLongGridVisibility(longSettings);
                    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.SetShortGridVisibility(shortSettings);

                    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.DeactivateRestrictionTriggers(longSettings, shortSettings);

                    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.DisableConfirmButton();
                }
                else
                {
                    // Non-security objects open their card plainly, with no circle and no grid
                    // setup.
                    OpenInfoCardForBusinessObject(p_businessObject, false);
                }
            }
            
            protected bool CheckLongAndShort()
            {
                // Both totals are read at the main card's rounded current step, so positions
                // opened at another step do not count.
                var hasLong = _portfolioBO.GetPortfolioData().listTotalLong[_mainCard.GetCardRoundedCurrentStepInPage()] > 0;
                var hasShort = _portfolioBO.GetPortfolioData().listTotalShort[_mainCard.GetCardRoundedCurrentStepInPage()] > 0;

                return hasLong && hasShort;
            }
            
            private void HandleOnFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
            {
                // One-shot: removes itself and restores card input. The long flag wins if both are
                // set, and each flag is cleared after showing its circle.
                _view.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
                _view.SetInfoCardInput(true, true);
                if (_showLongCircleHint)
                {
                    ShowCircleHintForGrid(DirectionType.LONG);
                    _showLongCircleHint = false;
                }
                else if (_showShortCircleHint)
                {
                    ShowCircleHintForGrid(DirectionType.SHORT);
                    _showShortCircleHint = false;
                }
            }
            
         /// <summary>
         /// Any tile change hides the circle. Only at action 2 (the short position) is confirm
         /// gated against the latest portfolio market value.
         /// </summary>
         protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
            {
                HideCircleHint();

                if (_currentAction == 2)
                {
                    var portfolioMarketValue = _portfolioBO.GetPortfolioData().listMarketValue;
                    
                    // The test is inclusive: e.g. 5 tiles at a tile value of 10 give 50; against a
                    // last market value of 50 confirm stays disabled, and against 60 it is
                    // enabled.
                    if (p_currentOwnedTiles * SecurityInfoCard.GridTileValue >= portfolioMarketValue[portfolioMarketValue.Count - 1])
                    {
                        (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard).DisableConfirmButton();
                        return;
                    }

                    (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard).EnableConfirmButton(false);
                }
            }
            
            /// <summary>
            /// Closing removes the circle and the tile subscriptions, so tile events from a later
            /// card for the other side are not handled twice.
            /// </summary>
            protected override void HandleStartCloseInfoCard(InfoCard.InfoCardType p_cardType)
            {
                HideCircleHint();
                _view.onStartCloseInfoCard -= HandleStartCloseInfoCard;
                _view.onLongTilesChanged -= HandleTilesChanged;
                _view.onShortTilesChanged -= HandleTilesChanged;
            }

            protected override void OnStartPlayingTimeline()
            {
                // During playback a closed info card no longer re-shows the yellow hint.
                _view.onFinishedCloseInfoCard -= ExtraHandleCloseInfoCard;
                base.OnStartPlayingTimeline();
            }
            
            /// <summary>
            /// One-shot close handler. It re-arms the step tap handler, then counts positions on
            /// the main card to decide whether the requested position now exists.
            /// </summary>
            private void HandleInfoCardClose(InfoCard.InfoCardType p_cardType)
            {
                _view.onFinishedCloseInfoCard -= HandleInfoCardClose;

                _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
                _view.onTapMainCardBusinessObject += HandleTapBusinessObject;
                
                HideAllHints();
                
                List<Position> positions =
                    _mainCard.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);

                // A null list counts as zero positions.
                int count = positions?.Count ?? 0;
                
                // Actions 0–2 expect one position and actions 3–5 expect two. On success the step
                // advances to substep 3 or 6; otherwise the saved hint is re-shown under its
                // original ID. Later actions just repeat the bottom hint.
                if (_currentAction <= 2)
                {
                    if (count == 1)
                    {
                        NextSubstep();
                    }
                    else
                    {
                        ShowHintButKeepCurrentID(_openFirstPopupHintID, HintSettings.DefaultHintYellow());
                    }
                }
                else if (_currentAction <= 5)
                {
                    if (count == 2)
                    {
                        NextSubstep();
                    }
                    else
                    {
                        ShowHintButKeepCurrentID(_openSecondPopupHintID, HintSettings.DefaultHintYellow());
                    }
                }
                
                else
                {
                    ShowHint(HintSettings.DefaultHintYellowBottom().AutoIncrementOnShow(false));
                }

            }
            
            /// <summary>
            /// Adds the step-specific handlers to the base cleanup so no callback reaches this step
            /// after it stops.
            /// </summary>
            protected override void DisableAllInteractionsAndTimers()
            {
                base.DisableAllInteractionsAndTimers();
                _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
                _view.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
                _view.onFinishedCloseInfoCard -= HandleInfoCardClose;

                ClearViewTaps();
            }

            protected override void OnFinishedAllSubSteps()
            {
                HideAllHints();
                base.OnFinishedAllSubSteps();
            }
            
        /// <summary>
        /// The base finish runs first; interactions and view subscriptions are torn down
        /// afterwards.
        /// </summary>
        public override void Finish()
            {
                base.Finish();

                DisableAllInteractionsAndTimers();
            }

            public override Strategy.StepType GetStepType()
            {
                return Strategy.StepType.START;
            }

            protected override Strategy.StepType GetNextStep()
            {
                return Strategy.StepType.GRAPH_WAITING_FOR_SWIPE;
            }
    }
    #endregion
}
