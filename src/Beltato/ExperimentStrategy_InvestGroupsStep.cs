/*
 * Front-view step that walks the user through a first investment. Tapping a security either
 * advances past the open-popup hint or shows the position hint, and the first security card opened
 * gets a circle hint on its long grid. Closing a card advances once the card holds any position;
 * otherwise it points back to the popup. The substeps start through StartSubSteps(), which first
 * moves the card to the spatial point form; Start alone shows the canvas but runs no substep.
 */
namespace Beltato
{
    public partial class ExperimentStrategy
    {
        public class InvestGroupsStep : FrontViewExperimentStep
        {
            /// <summary>
            /// Hint ids compared with _currentHintId and shown through ShowHintButKeepCurrentID, so
            /// showing them does not move the current id.
            /// </summary>
            protected int _openPopupHintID;
            protected int _openPositionHintID;
            /// <summary>
            /// Makes the circle hint appear only on the first non-portfolio info card.
            /// </summary>
            private bool _openedCardFirstTime = false;

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view);
                _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
                _view.SetToggleButtonsVisibility(true);
                _canvas.SetPlaybackButtonVisibility(true);
                _canvas.SetPeriodSlideBarVisibility(true);
                _canvas.SetTimePeriodHUDVisibility(true);

                //blocks all non relevant inputs
                SetAllInputs(p_cardinput: true, p_frontView: true);
            }

            /// <summary>
            /// Substeps begin once the form change finishes, with a zero-length alpha fade.
            /// </summary>
            protected void StartSubSteps()
            {
                //to center the groups on the card center.
                _mainCard.ChangeForm(FormType.SPATIAL_POINT, () =>
                {
                    StartSubSteps(null, 0f);
                });
            }

            public override void Finish()
            {
                base.Finish();
                HintManager.instance.HideAndDestroyAllHints();
            }

            #region Event Handling 
            protected override void HandleTapOnBusinessObject(BusinessObject p_businessObj)
            {
                // The base opens the card and subscribes the info card handlers first; hints are
                // then cleared before any new one is shown.
                base.HandleTapOnBusinessObject(p_businessObj);

                // Open security
                // Hide popup hint
                // Show long / position hint
                HideAllHints();
                if (p_businessObj.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
                {
                    // Tapping a security while the open-popup hint is current advances the
                    // substeps; otherwise only the position hint shows, at the bottom, without
                    // changing the current id.
                    if (_currentHintId == _openPopupHintID)
                    {
                        NextSubstep();
                    }
                    else
                    {
                        ShowHintButKeepCurrentID(_openPositionHintID, HintSettings.DefaultHintYellowBottom());
                    }
                }
            }

            protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
            {
                if (_openedCardFirstTime == false && p_cardType != InfoCard.InfoCardType.PORTFOLIO_INFO)
                {
                    ShowCircleHintForGrid(DirectionType.LONG);
                    _openedCardFirstTime = true;
                }
                base.HandleFinishedOpenInfoCard(p_cardType);
            }

            protected override void HandleStartCloseInfoCard(InfoCard.InfoCardType type)
            {
                HideCircleHint();
                base.HandleStartCloseInfoCard(type);
            }

            protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
            {
                HideCircleHint();
                base.HandleTilesChanged(p_currentOwnedTiles, p_previousOwnedTiles);
            }

            protected override void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
            {
                base.HandleFinishCloseInfoCard(p_cardType);

                // Clears any hint the base just showed, so the position check below decides the
                // only hint left.
                HideAllHints();

                // If the card now holds positions, go on to the timeline, otherwise hint the investment popup
                if (_mainCard.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION) is {Count: > 0})
                {
                    NextSubstep();

                }
                else
                {
                    ShowHintButKeepCurrentID(_openPopupHintID, HintSettings.DefaultHintYellow());
                }
            }

            protected override StepType GetNextStep()
            {
                return StepType.FRONTVIEW_PLAYBACK;
            }
            #endregion
        }
    }
}
