/*
 * Shows and hides a bottom panel, with or without an alpha fade, and passes a tap on its continue
 * button on as a one-shot event. Activate must run first, because it creates the tween service
 * that EnablePanel and Deactivate use. ListenEvents wires the button, and ClearEvents and
 * Deactivate unwire it. EnablePanel acts only when the requested state differs from the state it
 * last recorded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Beltato.Optimization.Render;
using Albeza.TweenService;

namespace Beltato.PDFContent.View
{
    public class PDFBottomPanelView : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup  _bottomPanelCanvasGroup;

        [SerializeField]
        private Button       _continueToNextLessonButton;
        
        /// <summary>
        /// The last state requested through EnablePanel. A request for the state already recorded
        /// changes nothing.
        /// </summary>
        private bool _isEnabled;

        public event Action onContinueToNextLesson;

        private ITweenService _canvasGroupFadeTweenService;

        public void Activate()
        {
            _canvasGroupFadeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }

        public void Deactivate()
        {
            onContinueToNextLesson = null;
            _canvasGroupFadeTweenService.CancelTween();
            ClearEvents();
        }

        public void ListenEvents()
        {
            // Removing the handler first keeps it registered only once, however often ListenEvents
            // is called.
            _continueToNextLessonButton.onClick.RemoveListener(HandleOnContinueToNextLesson);
            _continueToNextLessonButton.onClick.AddListener(HandleOnContinueToNextLesson);
        }

        public void ClearEvents()
        {
            _continueToNextLessonButton.onClick.RemoveAllListeners();
        }

        public void HandleOnContinueToNextLesson()
        {
            onContinueToNextLesson?.Invoke();
            // The event is cleared after it fires, so each subscription gets one call and must be
            // made again for the next tap.
            onContinueToNextLesson = null;
        }

        /// <summary>
        /// Can turn the panel on and off, with an alpha fade tween or not.
        /// </summary>
        public void EnablePanel(bool p_enable, float p_duration, Action p_onFinished = null)
        {
            if (p_enable && !_isEnabled)
            {
                gameObject.SetActive(true);
                // Interaction is switched on before the fade starts, so the panel takes taps while
                // it is still fading in.
                _bottomPanelCanvasGroup.interactable   = true;
                _bottomPanelCanvasGroup.blocksRaycasts = true;

                if (p_duration > 0)
                {
                    _canvasGroupFadeTweenService.StartNewTween(0f, 1f, p_duration, EaseType.LINEAR,
                    (float p_value) =>
                    {
                        _bottomPanelCanvasGroup.alpha = p_value;
                    }, p_onFinished);
                }
                else
                {
                    // Cancelling stops a running fade from later overwriting the alpha set on the
                    // next line.
                    _canvasGroupFadeTweenService.CancelTween();
                    _bottomPanelCanvasGroup.alpha = 1f;
                    p_onFinished?.Invoke();
                }
            }
            else if (!p_enable && _isEnabled)
            {
                // Raycasts stop at once, so taps pass through during the fade-out. Interactable is
                // cleared only when the fade ends. On this timed path the game object stays active
                // after the fade, while the instant path deactivates it.
                _bottomPanelCanvasGroup.blocksRaycasts = false;

                if (p_duration > 0)
                {
                    _canvasGroupFadeTweenService.StartNewTween(1f, 0f, p_duration, EaseType.LINEAR,
                    (float p_value) =>
                    {
                        _bottomPanelCanvasGroup.alpha = p_value;
                    },
                    () =>
                    {
                        _bottomPanelCanvasGroup.alpha          = 0f;
                        _bottomPanelCanvasGroup.interactable   = false;
                    });
                }
                else
                {
                    _bottomPanelCanvasGroup.alpha          = 0f;
                    _bottomPanelCanvasGroup.interactable   = false;
                    gameObject.SetActive(false);
                }
            }
            // The state is recorded even when nothing changed; enabling an already enabled panel
            // leaves everything as it was.
            _isEnabled = p_enable;
        }
    }
}
