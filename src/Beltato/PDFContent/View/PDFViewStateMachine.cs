/*
 * Wraps the generic state machine for the PDF view. It records the last requested state so
 * CurrentState can return it, runs base initialisation only once, and resets or clears the page
 * and thumbnail states on demand.
 */
using Albeza;

namespace Beltato.PDFContent.View
{
	public class PDFViewStateMachine : MonoBehaviourStateMachine<PDFViewStateType>
	{
		private PDFViewStateType _currentState;
		private bool _initialized;

		public override void StateMachineInitialize()
		{
			if (!_initialized)
			{
				base.StateMachineInitialize();
				_initialized = true;
			}
		}

		public void StateMachineDisable()
		{
			// Re-runs StateInitialize on each of the three states, which resets their visuals and
			// recreates their tween services.
			GetState(PDFViewStateType.LOADING).StateInitialize();
			GetState(PDFViewStateType.PAGE).StateInitialize();
			GetState(PDFViewStateType.THUMBNAILS).StateInitialize();
		}

		public PDFViewBaseState ChangeToState(PDFViewStateType p_toState, params object[] p_args)
		{
			_currentState = p_toState;
			return (PDFViewBaseState) base.ChangeToState(p_toState, p_args);
		}

		public PDFViewBaseState CurrentState => (PDFViewBaseState)GetState(_currentState);

		public void ClearStates()
		{
			((PDFViewBaseState)GetState(PDFViewStateType.PAGE)).ClearState();
			((PDFViewBaseState)GetState(PDFViewStateType.THUMBNAILS)).ClearState();
		}
	}
}
