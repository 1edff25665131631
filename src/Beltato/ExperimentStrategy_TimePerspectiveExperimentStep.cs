/*
 * Step in the time perspective view that hides the time slider. Once the view reports its
 * activation finished, it switches to the graph view with the securities registered on the front
 * view and changes to the GRAPH step.
 */
using UnityEngine;

namespace Beltato
{
    public partial class ExperimentStrategy
    {
        /// <summary>
        ///     Simulate strategy substep for the state <see cref="StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH" />.
        /// </summary>
        public class TimePerspectiveViewExperimentStep : ViewStrategyStep
        {
            TimePerspectiveView _view => base._view as TimePerspectiveView;
    
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view);

                Debug.Log("EXPERIMEBT STRATEGY HandlerFinishTimeToGraphTransition");
                _view.HideTimeSlider(true);
                // Subscribed in Start and removed in Finish, so the transition fires only while
                // this step is current.
                _view.onFinishActivation += HandlerFinishTimeToGraphTransition;

            }

            public override void Finish()
            {
                base.Finish();
                _view.onFinishActivation -= HandlerFinishTimeToGraphTransition;

            }

            private void HandlerFinishTimeToGraphTransition()
            {
                // The step changes only after the graph view is active.
                ChangeView(View.ViewType.GRAPH_VIEW, () =>
                {
                    ChangeStep(StepType.GRAPH);
                }, _strategy._listOfSecuritiesWithTransactionsGains);
            }

            public override StepType GetStepType()
            {
                return StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH;
            }
        }
    }
}
