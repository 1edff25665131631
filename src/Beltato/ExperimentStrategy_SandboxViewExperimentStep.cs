/*
 * Base for steps shown in the sandbox view, with typed view and canvas accessors and cached
 * portfolio and securities for the substep fade. A hold-finger gesture runs a circular transition
 * back to the front view, then finishes the current substep and changes to the next step.
 */
namespace Beltato
{
    public partial class ExperimentStrategy
    {
        /// <summary>
        /// Simulate layer for SandboxView based steps
        /// </summary>
        public class SandboxViewExperimentStep : ViewStrategyStep
        {
            protected SandboxView _view => base._view as SandboxView;
            protected SandboxViewCanvas _canvas => base._canvas as SandboxViewCanvas;
            /// <summary>
            /// Null whenever the sandbox is in any state other than SandboxCreateGroupsState.
            /// </summary>
            protected SandboxCreateGroupsState _createGroupStateInstance
            {
                get
                {
                    if(_view.currentSandboxStateInstance is SandboxCreateGroupsState)
                    {
                        return (SandboxCreateGroupsState)_view.currentSandboxStateInstance;
                    }
                    else
                    {
                        return null;
                    }
                }
                
            }

            public SandboxViewExperimentStep()
            {
            }

            public SandboxViewExperimentStep(int p_hintOffest) : base(p_hintOffest)
            {

            }

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view);
                // Caches the securities that StartSubSteps fades in.
                _portfolioBO = _view.GetCardActivePortfolio();
                _securities = _view.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
            }

            protected void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                _view.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, () =>
                {
                    ChangeView(View.ViewType.FRONT_VIEW, () =>
                    {
                        // The hold handler is removed only after the front view is active, so it
                        // stays subscribed during the transition.
                        _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
                        FinishSubStep();
                        ChangeStep(GetNextStep());
                    });
                });
            }
        }
    }
}
