/*
 * Final step of a lab. It reports the strategy finished and makes the card read-only. When the
 * table of contents has a next element, it shows a hint and a Done button; pressing Done saves the
 * user's portfolio performance, plays the camera out, returns the card to its pool and requests
 * the next content. Without a next element, no Done button appears and hints no longer return
 * after info cards close.
 */
using UnityEngine;

namespace Beltato
{
    public partial class ExperimentStrategy
    {
        public class EndExperimentStep : FrontViewExperimentStep
        {
            public EndExperimentStep()
            {
            }

            public EndExperimentStep(int p_hintOffset) : base(p_hintOffset)
            {

            }

            /// <summary>
            /// The edit condition is constantly false, so tapped business objects open their info
            /// cards without edit mode.
            /// </summary>
            protected TransactionSecuritySettings _transactionSettings =>
                TransactionSecuritySettings.DefaultTransactionSecuritySettings
                .SetTransactionEditConditionFunc(() => false);

            /// <summary>
            /// Cleared when there is no next element, which stops the yellow hint from showing
            /// after info cards close.
            /// </summary>
            bool _showHintAfterInfoPopup = true;

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                BasicStart(p_strategy, p_view, p_args);
                // AddSubStep without a setting uses the default 0.25 s input delay, so a later tap
                // calls NextSubstep. OnFinishedAllSubSteps is empty, so that tap leaves the step
                // in place.
                AddSubStep(() =>
                {
                    EndSubStep();
                });
                StartSubSteps(null, 0f);
            }

            public void BasicStart(Strategy p_strategy, View p_view, params object[] p_args)
            {
                // The arguments are not passed on to the base Start.
                base.Start(p_strategy, p_view);
                SetAllInputs(p_cardinput: true, p_frontView: true);
                _view.EnableInputs(true);
                _view.EnablePeriodSliderBarInputs(false);
            }

            //This actually mirrors the graph view behavior
            protected virtual void EndSubStep()
            {
                _strategy.onFinishStrategy?.Invoke(true);
          
                _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                SetTransactionEnabled(_transactionSettings);

                if (BeltatoBackend.instance.TOCDataService.IsNextTOCElementAvailable(BeltatoBackend.instance.CurrentGame.contentID) == true)
                {
                    ShowHint(HintSettings.DefaultHintYellow());
                    _canvas.SetDoneButtonVisibility(true, 0f);
                    _canvas.onDoneButtonClick += HandleDoneButton;
                }
                else
                {
                    _showHintAfterInfoPopup = false;
                }
            }

            public override void Finish()
            {
                base.Finish();

                _canvas.onDoneButtonClick -= HandleDoneButton;
            }

            public override StepType GetStepType()
            {
                return StepType.END;
            }

            private void HandleDoneButton()
            {
                SaveUserPortfolioPerformance();
                // Unsubscribed first, so repeated taps during the camera animation do not save
                // twice.
                _canvas.onDoneButtonClick -= HandleDoneButton;
                HintManager.instance.HideAndDestroyAllHints();
                _canvas.Hide(true);
                CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_out, () =>
                {
                    // Runs after the camera animation: the card is cleaned and despawned, and
                    // onNextContent comes last.
                    _mainCard.Clean();
                    Beltato.Static.PoolManager.Instance.Despawn(Beltato.Static.PoolManager.PoolType.CARD, _mainCard.gameObject);
                    _view.SetCardRulersVerticalOffset(true);
                    _canvas.SetDoneButtonVisibility(false, 0f);
                    _strategy.onNextContent?.Invoke();
                });
            }

            protected override void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
            {
                if(_showHintAfterInfoPopup == true)
                    ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));

                base.HandleFinishCloseInfoCard(p_cardType);
            }

            protected override void OpenInfoCardForBusinessObject(BusinessObject p_businessObject, bool p_editMode)
            {
                HideAllHints();
                base.OpenInfoCardForBusinessObject(p_businessObject, p_editMode);
            }

            protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
            {
                // Replaces the base behaviour entirely: settings are not reapplied here and only
                // hints are hidden.
                HideAllHints();
            }

            protected override void OnFinishedAllSubSteps() { }
        }
    }
}
