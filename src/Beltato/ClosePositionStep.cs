/*
 * Guides the user through closing every position on the main card, as a trading step. Start runs
 * the basic setup, registers securities and queues two substeps: a green hint first, then the
 * transaction substep with a yellow hint. Tapping a business object enables transactions, which
 * can be edited only when that object holds a position. Closing an info card advances once no
 * positions remain and otherwise re-shows the yellow hint. Finish detaches both info-card handlers
 * and disables transactions.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    public class ClosePositionStep : ExperimentStrategy.ADHOCTradingStep
    {
        /// <summary>
        /// Defaults to END until SetNextStep overrides it, and GetNextStep returns it.
        /// </summary>
        private Strategy.StepType _nextStepType = Strategy.StepType.END;

        /// <summary>
        /// The condition passed to the base always returns false.
        /// </summary>
        public ClosePositionStep(int p_hintOffset) : base(p_hintOffset, () => { return false; }) { }

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            BasicStart(p_strategy, p_view, p_args);
            SetupClosePositionSubsteps();
            StartSubSteps(null, 0f);
        }

        protected void SetupClosePositionSubsteps()
        {
            RegisterSecuritiesWithTransactionGains();

            AddSubStep(() => {

                ShowHint(HintSettings.DefaultHintGreen());

            });

            AddSubStep(() => { 

                TransactionSubstep();
                ShowHint(HintSettings.DefaultHintYellow());

            }, null);
        }

        protected override void HandleTapOnBusinessObject(BusinessObject p_businessObject)
        {
            // The lambda captures the tapped object, so the edit condition checks that object's
            // unique ID against the card's positions.
            SetTransactionEnabled(TransactionSecuritySettings.DefaultTransactionSecuritySettings.SetTransactionEditConditionFunc(() => { return HasPositionsInObject(p_businessObject); }));

            base.HandleTapOnBusinessObject(p_businessObject);
        }

        protected override void HandleFinishOpenInfoCard(InfoCard.InfoCardType p_infoCardType)
        {
            base.HandleFinishOpenInfoCard(p_infoCardType);

            HideAllHints();
        }

        protected override void HandleCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
        {
            // The step advances only when the position list is empty; otherwise the yellow hint
            // returns with auto-increment turned off.
            if (ClosedAllPositions())
            {
                NextSubstep();
            }
            else
            {
                ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
            }
        }

        public override void Finish()
        {
            base.Finish();

            _view.onFinishedCloseInfoCard -= HandleCloseInfoCard;
            _view.onFinishedOpenInfoCard -= HandleFinishOpenInfoCard;
            // Transactions enabled by earlier taps are turned off when the step ends.
            SetTransactionDisabled();
        }
        protected bool ClosedAllPositions()
        {
            CardSerializedData data = _mainCard.GetCardData(true);
            List<PositionSerializedData> positions = data.GetListBusinessObjectDataForType<PositionSerializedData>(BusinessObject.BusinessObjectType.POSITION);
            // With three open positions, this becomes true only after the third is closed.
            return positions.Count == 0;
        }

        protected bool HasPositionsInObject(BusinessObject p_businessObject)
        {
            CardSerializedData data = _mainCard.GetCardData(true);
            // Find yields null when no position shares the object's unique ID, giving false.
            return data.GetListBusinessObjectDataForType<PositionSerializedData>(BusinessObject.BusinessObjectType.POSITION).Find(x => x.GetUniqueID() == p_businessObject.GetUniqueID()) != null;
        }

        public ClosePositionStep SetNextStep(Strategy.StepType p_type)
        {
            _nextStepType = p_type;
            return this;
        }

        protected override Strategy.StepType GetNextStep()
        {
            return _nextStepType;
        }

    }
}
