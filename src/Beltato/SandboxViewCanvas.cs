/*
 * A canvas screen that fades itself in and out through a tween service and shows a date-time
 * label. AInitialize must run before Show or Hide, because it creates the tween service and
 * fetches the CanvasGroup whose alpha both fades write. Hide stops the current fade, then either
 * animates or snaps alpha to zero, deactivating the object and invoking the callback on both
 * paths.
 */
using Albeza.TweenService;
using UnityEngine.UI;
using System;

namespace Beltato
{
    public class SandboxViewCanvas : CanvasScreen
    {
        [UnityEngine.SerializeField]
        private Text _dateTimeText;

        private ITweenService _alphaCanvasTweenService;

        public override void AInitialize(params object[] p_args)
        {
            _alphaCanvasTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            base.AInitialize();

            _canvasGroup = GetComponent<UnityEngine.CanvasGroup>();
        }

        public override void Show(params object[] p_args)
        {
            // The label color is reapplied on every Show, not once at initialization.
            _dateTimeText.color = SandboxViewColors.TopPanelElementAdjustedColor.ColorByMode();

            gameObject.SetActive(true);

            // Fades alpha from 0 to 1 over one second with cubic ease-out, with no completion
            // action.
            _alphaCanvasTweenService.StartNewTween(0F, 1F, 1F, EaseType.CUBIC_OUT, (p_value) =>
            {
                _canvasGroup.alpha = p_value;
            }, null, Albeza.TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);
        }

        public override void Hide (bool p_animated = true, Action p_callbackFinish = null)
        {
            _alphaCanvasTweenService.CancelTween();

            if (p_animated)
            {
                // Fades out in 0.2 seconds; deactivation and the callback wait until the tween
                // completes.
                _alphaCanvasTweenService.StartNewTween(1F, 0F, 0.2F, EaseType.CUBIC_OUT, (p_value) =>
                {
                    _canvasGroup.alpha = p_value;
                }, () =>
                {
                    gameObject.SetActive(false);

                    if (p_callbackFinish != null) p_callbackFinish();
                }, Albeza.TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);
            }
            else
            {
                _canvasGroup.alpha = 0F;

                gameObject.SetActive(false);

                if (p_callbackFinish != null) p_callbackFinish();
            }
        }

        /// <summary>
        /// Only the label's object is toggled, so text set through UpdateDateTimeText is kept while
        /// hidden.
        /// </summary>
        public void ShowDateTimeText(bool p_value)
        {
            _dateTimeText.gameObject.SetActive(p_value);
        }

        public void UpdateDateTimeText(string p_value)
        {
            _dateTimeText.text = p_value;
        }
    }
}
