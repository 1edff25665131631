/*
 * Base for UI screens drawn on a camera-space canvas with an optional done button; subclasses
 * supply Show and Hide. AInitialize points the canvas at the game UI camera, hides the done button
 * and routes its clicks to onDoneButtonClick. The done button fades through a tween service that
 * AInitialize creates, so AInitialize must run before any timed visibility change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Beltato.Optimization.Render;
using Albeza.TweenService;

namespace Beltato {
    public abstract class CanvasScreen : MonoBehaviour {

        #region Events

        /// <summary>
        /// Raised on each click of the done button once ListenEvents has run; CleanEvents detaches
        /// the button so it stops firing.
        /// </summary>
        public event Action onDoneButtonClick;

        #endregion Events

        #region Attributes

        private ITweenService _doneButtonTweenService;

        [Header("Canvas")]
        [SerializeField]
        protected Camera _canvasUICamera;

        [SerializeField]
        protected CanvasGroup _canvasGroup;

        [Header("Done Button")]
        [SerializeField]
        protected Button _buttonDone;
        #endregion Attributes

        public Camera canvasUICamera => _canvasUICamera;

        #region Public methods

        /// <summary>
        /// Replaces the serialized camera and canvas group with the game UI camera and this
        /// object's own CanvasGroup, so inspector values for them do not survive. The GameObject
        /// needs both a Canvas and a CanvasGroup component.
        /// </summary>
        public virtual void AInitialize(params object[] p_args) {
            _doneButtonTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            _canvasUICamera = CameraManager.instance.cameraGameUI;
            _canvasGroup = GetComponent<CanvasGroup>();

            GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            GetComponent<Canvas>().worldCamera = _canvasUICamera;

            SetDoneButtonVisibility(false);

            ListenEvents();
        }

        public abstract void Hide(bool p_animated = true, Action p_callbackFinish = null);

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Clearing the button's listeners before adding one keeps repeated initialization from
        /// stacking handlers; a missing button is skipped.
        /// </summary>
        protected virtual void ListenEvents() {

            _buttonDone?.onClick.RemoveAllListeners();
            _buttonDone?.onClick.AddListener(() => {
                onDoneButtonClick?.Invoke();
            });
        }

        public virtual void EnableInputs(bool p_value = true) {
            _canvasGroup.interactable = p_value;
        }

        #region Done Button

        /// <summary>
        /// Without a button nothing happens. Showing activates the object first so that a fade-in
        /// can be seen. With a positive duration, the tween's value is the interpolation factor
        /// from the current alpha toward 1 or 0; otherwise the alpha is set at once.
        /// </summary>
        public void SetDoneButtonVisibility(bool p_enabled, float p_duration = 0) {

            if (_buttonDone == null)
                return;

            Color __imageColor = _buttonDone.image.color;
            float __startValue = __imageColor.a;
            float __endValue = p_enabled ? 1f : 0f;
            if (p_enabled) {
                _buttonDone.gameObject.SetActive(true);
            }

            if (p_duration > 0f) {
                _doneButtonTweenService.StartNewTween(__startValue, __endValue, p_duration, EaseType.LINEAR, (__value) => {
                    __imageColor.a = Mathf.Lerp(__startValue, __endValue, __value);
                    _buttonDone.image.color = __imageColor;
                });
            }
            else {
                __imageColor.a = __endValue;
                _buttonDone.image.color = __imageColor;
            }

            if (!p_enabled) {
                _buttonDone.gameObject.SetActive(false);
            }
        }

        #endregion Done Button

        public abstract void Show(params object[] p_args);

        /// <summary>
        /// Removes every listener on the done button, including any added outside ListenEvents.
        /// </summary>
        public void CleanEvents() {
            _buttonDone?.onClick.RemoveAllListeners();
        }

        #endregion Protected methods

    }
}
