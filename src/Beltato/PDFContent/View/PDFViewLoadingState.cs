/*
 * The loading state of the PDF view's state machine. It reports the LOADING type and adds nothing
 * on enable or disable, so the empty input hooks it inherits ignore taps and drags while it is
 * current.
 */
using UnityEngine;
using UnityEngine.UI;
using Albeza;

using Beltato;
using Beltato.Optimization.Render;
using Paroxe.PdfRenderer;

namespace Beltato.PDFContent.View
{
    public class PDFViewLoadingState : PDFViewBaseState
    {
        public override void StateInitialize()
        {
            base.StateInitialize();
        }

        public override void StateOnEnable(PDFViewStateType p_fromStateType, params object[] p_enableParameter)
        {
        }

        public override void StateOnDisable()
        {
        }

        public override PDFViewStateType GetStateType() { return PDFViewStateType.LOADING; }
    }
}
