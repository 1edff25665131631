/*
 * Provides the shared base for login-window screens: two events through which a screen asks its
 * owner to change screen or reports a successful login, empty virtual hooks for enabling, input
 * and button handling, and helpers that fade or dim Unity CanvasGroups. AInitialize creates the
 * one tween service used for dimming, so it must run before DisableCanvasGroupFields or
 * ClearEvents. Showing, hiding and enabling create a fresh tween service on each call. Failed
 * requests are turned into error popups, and each popup first stops the loading indicator and
 * disables the screen's inputs.
 */
using System;
using UnityEngine;
using Albeza.Utilities;
using Beltato.Backend.Request;
using Beltato.Static.Popup;
using Beltato.Hub;
using Albeza.TweenService;
using Beltato.Optimization.Render;
using Beltato.Backend;

namespace Beltato
{
    public abstract class LoginScreen : MonoBehaviour
    {
        /// <summary>
        /// Raised by subclasses to ask the owner for another screen, passing the target screen, the
        /// transition kind and arguments that the target's Enable receives.
        /// </summary>
        public virtual event Action<LoginWindow.LoginScreenType, LoginWindow.ScreenTransitionType, object[]> onChangeScreenRequest;
        public virtual event Action onLoginSuccessfull;

        /// <summary>
        /// Only DisableCanvasGroupFields uses this tween, so ClearEvents can cancel a dim that is
        /// still running; it stays null until AInitialize runs.
        /// </summary>
        ITweenService _disableFieldsTweenService;

        /// <summary>
        /// Subclasses that override this must call the base, or DisableCanvasGroupFields and
        /// ClearEvents will find no tween service.
        /// </summary>
        public virtual void AInitialize()
        {
            _disableFieldsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }

        public virtual void AUpdate()
        {

        }

        public virtual void Enable(LoginWindow.LoginScreenType p_previousLoginScreen, params object[] p_args)
        {

        }

        public virtual void Disable()
        {
        }

        public virtual void EnableInputs()
        {

        }

        public virtual void DisableInputs()
        {

        }
        
        public virtual void HandleButtonClick(string p_buttonName)
        {

        }

        public virtual void HandleOnTypedTextField(string p_fieldName)
        {

        }

        /// <summary>
        /// Receives the arguments given to Enable; what each slot holds depends on the previous
        /// screen and on the subclass.
        /// </summary>
        protected virtual void HandleParamsInitialization(LoginWindow.LoginScreenType p_previousLoginScreen, object[] p_params)
        {
        }

        /// <summary>
        /// CONNECTION_TIMED_OUT, ERROR, TIMED_OUT and INTERNAL_SERVER_ERROR each show a popup that
        /// runs the callback when it closes; ABORTED and any other value skip the popup and run the
        /// callback at once, if one was given.
        /// </summary>
        protected void HandleRequestFailedCases(RequestErrorType p_errorType, Action p_callbackFinish = null)
        {
            switch (p_errorType)
            {
                case RequestErrorType.CONNECTION_TIMED_OUT:
                    ShowErrorPopup(ErrorType.CONNECTION_TIMED_OUT, p_callbackFinish);
                    break;
                case RequestErrorType.ERROR:
                case RequestErrorType.TIMED_OUT:
                    ShowErrorPopup(ErrorType.SERVER_NOT_FOUND, p_callbackFinish);
                    break;
                case RequestErrorType.INTERNAL_SERVER_ERROR:
                    ShowErrorPopup(ErrorType.CONNECTION_REFUSED, p_callbackFinish);
                    break;
                case RequestErrorType.ABORTED:
                default:
                    p_callbackFinish?.Invoke();
                    break;
            }
        }

        protected bool IsEmailValid(string p_emailAddress)
        {
            return (BeltatoBackend.instance.UserManager.IsValidEmail(p_emailAddress));
        }

        /// <summary>
        /// The loader stops and inputs are disabled before the popup opens, so callers usually pass
        /// EnableInputs as the finish callback to give control back.
        /// </summary>
        public void ShowErrorPopup(ErrorType p_errorType, Action p_finishCallback)
        {
            PersistentStaticCanvas.instance.StopLoadingIndicator();

            DisableInputs();

            ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(p_errorType), p_finishCallback);
        }

        /// <summary>
        /// Does nothing if the group is already active. A smooth show fades alpha from 0 to 1 over
        /// 0.35 s and makes the group interactable only when the fade ends, so it cannot be clicked
        /// while still fading in.
        /// </summary>
        public void ShowCanvasGroupFields(CanvasGroup p_canvasGroup, bool p_smoothTransition = true)
        {
            if (!p_canvasGroup.gameObject.activeSelf)
            {
                p_canvasGroup.gameObject.SetActive(true);

                if (p_smoothTransition)
                {
                    RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(0, 1, 0.35f, EaseType.LINEAR, p_callbackUpdate: (float p_value) =>
                    {
                        p_canvasGroup.alpha = p_value;
                    }, p_callbackFinish: () =>
                    {
                        p_canvasGroup.interactable = true;
                    });
                }
                else
                {
                    p_canvasGroup.alpha = 1.0f;
                    p_canvasGroup.interactable = true;
                }
            }
        }

        /// <summary>
        /// Does nothing if the group is already inactive. Interactivity is turned off at once, and
        /// the object is deactivated only after the 0.35 s fade to 0 ends.
        /// </summary>
        public void HideCanvasGroupFields(CanvasGroup p_canvasGroup, bool p_smoothTransition = true)
        {
            if (p_canvasGroup.gameObject.activeSelf)
            {
                p_canvasGroup.interactable = false;

                if (p_smoothTransition)
                {
                    RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(1, 0, 0.35f, EaseType.LINEAR, p_callbackUpdate: (float p_value) =>
                    {
                        p_canvasGroup.alpha = p_value;
                    }, p_callbackFinish: () =>
                    {
                        p_canvasGroup.gameObject.SetActive(false);
                    });
                }
                else
                {
                    p_canvasGroup.alpha = 0.0f;
                    p_canvasGroup.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The duration grows with the distance to full opacity, at 0.35 s per 0.5 of alpha: from
        /// 0.5 it takes 0.35 s, from 0 it takes 0.7 s, and from 1 it takes 0 s.
        /// </summary>
        public void EnableCanvasGroupFields(CanvasGroup p_canvasGroup, bool p_smoothTransition = true)
        {
            p_canvasGroup.interactable = true;

            if (p_smoothTransition)
            {
                RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(p_canvasGroup.alpha, 1, (1 - p_canvasGroup.alpha) / 0.5f * 0.35f, EaseType.LINEAR, p_callbackUpdate: (float p_value) =>
                {
                    p_canvasGroup.alpha = p_value;
                });
            }
            else
            {
                p_canvasGroup.alpha = 1.0f;
            }
        }

        /// <summary>
        /// Dims to 0.5 alpha rather than hiding. The duration is (0.5 - alpha) / -0.5 * 0.35: from
        /// alpha 1 it is 0.35 s, and from 0.5 it is 0 s.
        /// </summary>
        public void DisableCanvasGroupFields(CanvasGroup p_canvasGroup, bool p_smoothTransition = true)
        {
            p_canvasGroup.interactable = false;

            if (p_smoothTransition)
            {
                _disableFieldsTweenService
                    .StartNewTween(p_canvasGroup.alpha, 0.5f, (0.5f - p_canvasGroup.alpha) / -0.5f * 0.35f, 
                        EaseType.LINEAR, p_callbackUpdate: p_value =>
                        {
                            // Unity's overloaded null check skips the write if the group was
                            // destroyed while the tween was still running.
                            if (p_canvasGroup != null)
                            {
                                p_canvasGroup.alpha = p_value;
                            }
                        });
            }
            else
            {
                p_canvasGroup.alpha = 0.5f;
            }
        }

        /// <summary>
        /// Cancels any running dim before dropping the handlers, so no callback writes to a screen
        /// whose events were cleared.
        /// </summary>
        public virtual void ClearEvents()
        {
            _disableFieldsTweenService.CancelTween();

            onChangeScreenRequest = null;
            onLoginSuccessfull = null;
        }

        /// <summary>
        /// One UI state of a screen: Start receives the owning screen and applies its visuals, and
        /// Finish runs before the next state replaces it.
        /// </summary>
        protected abstract class ScreenState<T>
        {
            public abstract void Start(LoginScreen p_loginScreen);
            
            public abstract void Finish();
        }
    }
}
