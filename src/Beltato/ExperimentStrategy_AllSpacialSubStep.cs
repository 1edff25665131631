/*
 * Front-view step that first lets the user trade on the main card and then play the timeline,
 * locking trades once playback begins. Start queues a transaction substep with a yellow hint and a
 * playback substep. Closing an info card re-checks the play condition, which by default needs at
 * least one position, and enables or disables playback. Two flags carry the state: the first play
 * switches the card to view-only, and reaching the end of the slider marks playback finished,
 * disables playback and advances the substeps.
 */
using System;

namespace Beltato
{
    public partial class ExperimentStrategy
    {
        /// <summary>
        /// Front view step that lets the user trade on the main card and then
        /// play back the timeline.
        /// </summary>
        public class ADHOCTradingStep : FrontViewExperimentStep
        {
            /// <summary>
            /// Checked before playback may start and after each info card closes; the default needs
            /// at least one position on the card.
            /// </summary>
            protected Func<bool> _allowPlayConditional;

            /// <summary>
            /// Set on the first play that passes the condition; while it is true, the view-only
            /// settings forbid editing.
            /// </summary>
            protected bool _isPlaybackStarted;

            /// <summary>
            /// Set by FinishedSliderBar; once true, PlaybackSubstep no longer resets
            /// _isPlaybackStarted.
            /// </summary>
            protected bool _isPlaybackFinished;

            /// <summary>
            /// Built anew on every read. It allows long trades, the close button and confirming
            /// without investing, but not short trades.
            /// </summary>
            protected virtual TransactionSecuritySettings _transactionSettings =>
               TransactionSecuritySettings.DefaultTransactionSecuritySettings
               .SetAllowShortTransaction(false)
               .SetAllowConfirmWithoutInvesting(true)
               .SetAllowCloseButtonTransaction(true); //buy close button

            /// <summary>
            /// True from the first play until the slider reaches the end.
            /// </summary>
            protected bool _isCurrentInPlayback => _isPlaybackStarted && _isPlaybackFinished == false;

            public ADHOCTradingStep(int p_hintOffset, Func<bool> p_playConditional = null) : base(p_hintOffset)
            {
                if (p_playConditional != null)
                {
                    _allowPlayConditional = p_playConditional;
                }
                else
                {
                    // The lambda reads the view when it is called, so it needs _view set by Start.
                    // For example, zero positions gives false and keeps playback disabled.
                    _allowPlayConditional = () => _view.GetMainCard().GetCardData(true).GetListBusinessObjectDataForType<PositionSerializedData>(BusinessObject.BusinessObjectType.POSITION).Count > 0;
                }
            }

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                // Both substeps pass a null setting, so ExecuteSubStep does not listen for taps;
                // the step advances only through code such as FinishedSliderBar calling
                // NextSubstep.
                AddSubStep(() =>
                {
                    ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
                    TransactionSubstep();
                }, null);
                AddSubStep(() =>
                {
                    PlaybackSubstep();
                }, null);
                // With zero duration the alpha fade ends at once, after which NextSubstep runs the
                // transaction substep.
                StartSubSteps(null, 0f);
            }

            /// <summary>
            /// Runs the base Start without queuing the two default substeps, for subclasses that
            /// queue their own.
            /// </summary>
            protected void BasicStart(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
            }

            #region HelperMethods

            /// <summary>
            /// A card with any SECURITY_GROUP security yields SPATIAL_POINT; otherwise, including
            /// when no security exists, it yields SPATIAL_TILE.
            /// </summary>
            protected FormType GetFormType()
            {
                //main card has a security group, then its type is spatial point
                if (_mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY).Find(x => x.GetSecurityType() == Security.SecurityType.SECURITY_GROUP) != null)
                {
                    return FormType.SPATIAL_POINT;
                }
                else
                {
                    return FormType.SPATIAL_TILE;
                }
            }


            /// <summary>
            /// Lets trading resume and, when the play condition already holds, also offers playback
            /// without waiting for an info card to close.
            /// </summary>
            protected void TransactionPlaySubstep()
            {
                TransactionSubstep();
                if (_allowPlayConditional() == true) PlaybackSubstep();
            }

            protected virtual void PlaybackSubstep()
            {
                // Reset before the end of playback, so that the next play start runs
                // OnStartPlayingTimeline again; once playback has finished, trading stays locked.
                if (_isPlaybackFinished == false) _isPlaybackStarted = false;
                // The play button is offered while the slider stays locked; OnStartPlayingTimeline
                // unlocks the slider once playback begins.
                ListenPlaybackButton(true);
                _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
                _view.EnablePeriodSliderBarInputs(false);
            }

            /// <summary>
            /// Stops taps from opening info cards and stops card closing from re-checking playback;
            /// the open-card handler stays subscribed.
            /// </summary>
            protected void CleanTransaction()
            {
                _view.onFinishedCloseInfoCard -= HandleCloseInfoCard;
                _view.onTapMainCardBusinessObject -= HandleTapOnBusinessObject;
            }

            protected void TransactionSubstep()
            {
                // Each handler is removed before being added, so repeated calls (from the substep
                // and from TransactionPlaySubstep) leave a single subscription.
                SetTransactionEnabled(_transactionSettings);
                _view.onFinishedOpenInfoCard -= HandleFinishOpenInfoCard;
                _view.onFinishedCloseInfoCard -= HandleCloseInfoCard;
                _view.onTapMainCardBusinessObject -= HandleTapOnBusinessObject;

                _view.onFinishedOpenInfoCard += HandleFinishOpenInfoCard;
                _view.onFinishedCloseInfoCard += HandleCloseInfoCard;
                _view.onTapMainCardBusinessObject += HandleTapOnBusinessObject;
                _view.EnableCardBusinessObjectColliders(true);
            }

            protected virtual void OnStartPlayingTimeline()
            {
                _canvas.onPeriodSliderStartDragging -= HandlePeriodBarStartDragging;
                _canvas.onPeriodSliderStartDragging += HandlePeriodBarStartDragging;
                _canvas.onPeriodSliderStopDragging -= HandlePeriodBarStopDragging;
                _canvas.onPeriodSliderStopDragging += HandlePeriodBarStopDragging;

                _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.DEACTIVATED);
                _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.SELECTED);
                _view.EnablePeriodSliderBarInputs(true);
                // CleanTransaction drops the tap handler and EnableViewOnlyViewCard subscribes it
                // again through SetTransactionEnabled. Taps therefore keep opening info cards, but
                // read-only, since _isPlaybackStarted is now true.
                CleanTransaction();
                EnableViewOnlyViewCard();
                HideAllHints();
            }

            public override void Finish()
            {
                base.Finish();
                // Removes every handler this class may have attached, including both slider change
                // handlers, in addition to what the base removes.
                _canvas.onPeriodSliderStartDragging -= HandlePeriodBarStartDragging;
                _canvas.onPeriodSliderStopDragging -= HandlePeriodBarStopDragging;
                _view.onFinishedCloseInfoCard -= HandleCloseInfoCard;
                _view.onFinishedOpenInfoCard -= HandleFinishOpenInfoCard;
                _view.onTapMainCardBusinessObject -= HandleTapOnBusinessObject;
                _canvas.onPeriodSliderChange -= HandlePeriodBarChange;
                _canvas.onPeriodSliderChange -= HandlePeriodBarDragging;
            }

            protected override void OnTimelinePlayStart()
            {
                // Only the first play that meets the condition locks trading; later plays after a
                // pause skip this block.
                if (_isPlaybackStarted == false && _allowPlayConditional() == true)
                {
                    _isPlaybackStarted = true;
                    OnStartPlayingTimeline();
                }

                // Re-subscribed on every play, because stopping and dragging unsubscribe it.
                _canvas.onPeriodSliderChange -= HandlePeriodBarChange;
                _canvas.onPeriodSliderChange += HandlePeriodBarChange;

                base.OnTimelinePlayStart();
            }

            protected override void OnTimelinePlayFinish()
            {
                // FinishedSliderBar runs before the base resets the button, and it also advances
                // to the next substep.
                _canvas.onPeriodSliderChange -= HandlePeriodBarChange;
                FinishedSliderBar();
                base.OnTimelinePlayFinish();
            }

            protected override void OnTimelinePlayStopped(bool p_finishedSlider = false)
            {
                base.OnTimelinePlayStopped(p_finishedSlider);
                // While paused, slider changes no longer update progress or hints.
                _canvas.onPeriodSliderChange -= HandlePeriodBarChange;
            }

            protected void EnableTransactionViewCard(TransactionSecuritySettings p_settings = null)
            {
                // Without settings, long trades, the close button and confirming without investing
                // are allowed, but short trades are not. Unlike TransactionSubstep, this also
                // turns on card, front view and business object inputs.
                TransactionSecuritySettings settings = p_settings ??
                   TransactionSecuritySettings.DefaultTransactionSecuritySettings
                   .SetAllowLongTransaction(true)
                   .SetAllowShortTransaction(false)
                   .SetAllowCloseButtonTransaction(true)
                   .SetAllowConfirmWithoutInvesting(true);


                SetAllInputs(p_cardinput: true, p_frontView: true, p_cardBusinessObjects: true);
                _view.EnableCardBusinessObjectColliders(true);

                SetTransactionEnabled(settings);
            }

            protected void EnableViewOnlyViewCard()
            {
                // Both directions are allowed, but the edit condition is evaluated on each use and
                // turns false once playback has started, so info cards open read-only.
                TransactionSecuritySettings settings = TransactionSecuritySettings.DefaultTransactionSecuritySettings
                .SetAllowLongTransaction(true)
                .SetAllowShortTransaction(true)
                .SetAllowCloseButtonTransaction(true)
                .SetAllowConfirmWithoutInvesting(true)
                .SetTransactionEditConditionFunc(() => !_isPlaybackStarted);

                _view.EnableCardBusinessObjectColliders(true);

                SetTransactionEnabled(settings);
            }

            /// <summary>
            /// Empty hook that TransactionSubstep subscribes to the view's open-card event.
            /// </summary>
            protected virtual void HandleFinishOpenInfoCard(InfoCard.InfoCardType p_infoCardType)
            {

            }

            protected virtual void HandleCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
            {
                // Waits three frames before checking the condition; OnSafe guards the work.
                // Without positions, the play button is disabled and all playback handlers are
                // removed, so the user must trade again before playing.
                Albeza.Timer.WaitFrames(3, () =>
                {
                    OnSafe(() =>
                    {
                        if (_allowPlayConditional() == true)
                            PlaybackSubstep();
                        else
                        {
                            _view.EnablePeriodSliderBarInputs(false);
                            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                            _canvas.onPlaybackButtonClick -= TapPlayButtonHandler;
                            _canvas.onPeriodSliderStartDragging -= HandlePeriodBarStartDragging;
                            _canvas.onPeriodSliderChange -= HandlePeriodBarChange;
                            _canvas.onPeriodSliderStopDragging -= HandlePeriodBarStopDragging;
                        }
                        OnFinishedCloseInfoCard();
                    });
                });
                // Runs immediately, before the delayed check above.
                _canvas.EnablePeriodSliderInputs(false);
            }

            protected virtual void OnFinishedCloseInfoCard()
            {
                // The yellow hint repeats the current hint id, and only while playback has not
                // started.
                if (_isPlaybackStarted == false)
                {
                    ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
                }
            }

            private void FinishedSliderBar()
            {
                // Marks the end of playback, stops the view, locks the slider and play button,
                // removes the slider and pause-on-tap handlers, then advances to the next substep.
                _isPlaybackFinished = true;
                _view.StopPlayforward();
                _canvas.EnablePeriodSliderInputs(false);
                _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);

                _canvas.onPeriodSliderStartDragging -= HandlePeriodBarStartDragging;
                _canvas.onPeriodSliderStopDragging -= HandlePeriodBarStopDragging;
                _canvas.onPeriodSliderChange -= HandlePeriodBarChange;
                _canvas.onPeriodSliderChange -= HandlePeriodBarDragging;

                _view.onTapMainCard -= PauseOnTapHandler;

                NextSubstep();
            }

            /// <summary>
            /// Updates the timeline progress and the hints while the timeline plays.
            /// </summary>
            protected virtual void HandlePeriodBarChange(float p_value, TimePeriodType p_periodType)
            {
                // Progress runs from 0 to 1; any value of 1 or more ends playback.
                _timelineProgress = p_value;

                ShowHintForStepValue(p_value);

                if (p_value >= 1)
                {
                    FinishedSliderBar();
                }
            }

            private void HandlePeriodBarStopDragging(float p_value, TimePeriodType p_timePeriod)
            {
                // When dragging ends, hint updates from dragging stop, the play button listens for
                // play again, and a drag to the end also finishes playback.
                _canvas.onPeriodSliderChange -= HandlePeriodBarDragging;
                ListenPlaybackButton(true);

                _timelineProgress = p_value;
                if (p_value >= 1)
                {
                    FinishedSliderBar();
                }
            }

            private void HandlePeriodBarDragging(float p_value, TimePeriodType p_periodType)
            {
                ShowHintForStepValue(p_value);
            }

            private void HandlePeriodBarStartDragging(float p_value, TimePeriodType p_timePeriod)
            {
                // A drag pauses playback and swaps the change handler for one that only updates
                // hints, so dragging reaches FinishedSliderBar only when the drag stops.
                _view.StopPlayforward(null, p_isDragging: true);
                _canvas.onPeriodSliderChange -= HandlePeriodBarChange;
                _canvas.onPeriodSliderChange -= HandlePeriodBarDragging;
                _canvas.onPeriodSliderChange += HandlePeriodBarDragging;

                _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

                _view.EnableCardBusinessObjectColliders(true);
            }
            #endregion


            protected void SubstepFinalHint()
            {
                // Green hints auto-increment, so this shows the hint after the current one.
                ShowHint(HintSettings.DefaultHintGreen());
            }

            public override StepType GetStepType()
            {
                return StepType.FRONTVIEW_TRADING;
            }
        }
    }
}
