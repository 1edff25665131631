/*
 * Step shown in the graph view after the timeline. On start, it tells the canvas whether any
 * security gained from transactions and whether the user leveraged, both gathered on the front
 * view before the swipe. When the graph transition finishes, it enables inputs and reports the
 * strategy finished. If a next table of contents element exists, it offers a Done button that
 * saves performance and moves to the next content. Hints hide while an info window is open and
 * return when it closes, unless no next element exists.
 */
namespace Beltato
{
    public partial class ExperimentStrategy
    {
        /// <summary>
        ///     Simulate strategy substep for the state <see cref="StepType.GRAPH" />.
        /// </summary>
        public class GraphViewExperimentStep : ViewStrategyStep
        {
            protected GraphView _view => base._view as GraphView;
            protected GraphViewCanvas _canvas => base._canvas as GraphViewCanvas;

            /// <summary>
            /// Vertical hint position as a fraction of screen height, since ShowHint multiplies it
            /// by screenHeight.
            /// </summary>
            protected float _hintPositionY = 0.47f;

            bool _showHintAfterInfoPopup = true;

            public GraphViewExperimentStep(int p_offset)
            {
                _hintOffset = p_offset;
            }

            public GraphViewExperimentStep()
            {
            }

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view);

                // False when the list is null or empty.
                bool hasTransactions = _strategy._listOfSecuritiesWithTransactionsGains != null && _strategy._listOfSecuritiesWithTransactionsGains.Count > 0;
                _view.InitializeCanvasData(hasTransactions, _strategy._hasLeveraged);

                _view.onFinishStartTransition += HandleFinishShowGraph;
                _canvas.onCloseInfoWindow += HandlePopupClose;
                _canvas.onOpenInfoWindow += HandlePopupOpen;

                // Inputs stay off until HandleFinishShowGraph turns them on after the start
                // transition.
                _view.EnableInputs(false);
            }

            public override void Finish()
            {
                base.Finish();
                _view.onFinishStartTransition -= HandleFinishShowGraph;
                _canvas.onDoneButtonClick -= HandleDoneButton;
                
                _canvas.onCloseInfoWindow -= HandlePopupClose;
                _canvas.onOpenInfoWindow -= HandlePopupOpen;
            }

            protected virtual void HandleFinishShowGraph()
            {
                OnShowDoneButton();
            }

            protected virtual void OnShowDoneButton()
            {
                _view.EnableInputs(true);
                _strategy.onFinishStrategy?.Invoke(true);
                
                if (BeltatoBackend.instance.TOCDataService.IsNextTOCElementAvailable(BeltatoBackend.instance.CurrentGame.contentID) == true)
                {
                    _canvas.SetDoneButtonVisibility(true, 0f);
                    _canvas.onDoneButtonClick += HandleDoneButton;
                    ShowHint(HintSettings.DefaultHintYellow().SetPosY(_hintPositionY));
                }
                else
                {
                    _showHintAfterInfoPopup = false;
                }
            }

            protected void HandleDoneButton()
            {
                // Ignored once the strategy is no longer active.
                if (_strategy.isActive)
                {
                    SaveUserPortfolioPerformance();
                    _canvas.onDoneButtonClick -= HandleDoneButton;
                    // Hints are destroyed first, then the canvas hides, and onNextContent runs
                    // only after both callbacks.
                    HintManager.instance.HideAndDestroyAllHints(p_callbackFinish: () =>
                    {
                        _canvas.Hide(false, () =>
                        {
                            _canvas.SetDoneButtonVisibility(false, 0f);
                            _strategy.onNextContent?.Invoke();
                        });
                    });
                }
            }

            protected virtual void HandlePopupOpen()
            {
                HideAllHints();
            }

            protected virtual void HandlePopupClose()
            {
                if (_showHintAfterInfoPopup == true)
                {
                    HintSettings settings = HintSettings.DefaultHintYellow();
                    settings = settings.AutoIncrementOnShow(false);
                    settings = settings.SetPosY(_hintPositionY);

                    // Wider than the 1180 default width.
                    ShowHint(settings.SetWidth(1220));
                }
            }

            public override StepType GetStepType()
            {
                return StepType.GRAPH;
            }
        }
    }
}
