/*
 * Hosts a set of login screens, shows one at a time and slides between them on request.
 * AInitialize maps each inspector-listed screen to a LoginScreenType by its exact runtime type,
 * initializes and subscribes to each, then shows the sign-in screen; it must run before AUpdate or
 * any screen change. Screens ask for a switch through onChangeScreenRequest, which ChangeScreen
 * answers by placing the next screen beside the current one and tweening both across by the
 * window's width. A successful sign-in either closes the window and raises onLoginSuccessfull or
 * loads the game scene, depending on where the window was opened from.
 */
using System;
using Albeza;
using System.Collections.Generic;
using UnityEngine;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato
{
	public class LoginWindow : MonoBehaviour
	{
		public enum LogInType
        {
            NONE,
            EMAIL,
            FACEBOOK,           
			APPLE
		}

        public enum LoginScreenType
        {
            NONE,
            SIGN_IN_UP,
            MAIL_SIGN_UP,
            DEFINE_PASSWORD
        }

        public enum ScreenTransitionType
        {
            FORWARD,
            BACK
        }

		public enum LoginFromType
		{
			INTRODUCTORY_MODULE,
			LOGIN_SCENE
		}

		public event Action onLoginWindowOpened;
        public event Action onLoginWindowClosed;
        public event Action onLoginSuccessfull;

		public List<LoginScreen> listInspectorLoginScreens;

        private Dictionary<LoginScreenType, LoginScreen> _dictLoginScreens;

        [SerializeField] private LoginScreenType _currentLoginScreenType;

        private ITweenService _animationNodule;

		private LoginFromType _loginFromType;
		
		public void AInitialize(LoginFromType p_loginFromType = LoginFromType.LOGIN_SCENE)
		{
            // onLoginWindowOpened is raised before the dictionary is built, so its handlers run
            // before any screen is set up.
            if (this.onLoginWindowOpened != null)
            {
                this.onLoginWindowOpened();
            }

			this._loginFromType = p_loginFromType;

            this.InitializeLoginScreensDictionary();

            _currentLoginScreenType = LoginScreenType.SIGN_IN_UP;
            object[] __argsToPass = { "", true };
            // This must follow InitializeLoginScreensDictionary because it iterates the
            // dictionary; it also returns every screen to the origin before the sign-in screen is
            // enabled with NONE as its previous screen.
            this.DisableAllLoginScreen();
            // Throws KeyNotFoundException if listInspectorLoginScreens holds no SignInUpScreen.
            _dictLoginScreens[_currentLoginScreenType].Enable(LoginScreenType.NONE, __argsToPass);
		}

        private void DisableAllLoginScreen()
        {
            foreach (KeyValuePair<LoginScreenType, LoginScreen> __loginScreenPair in _dictLoginScreens)
            {
                _dictLoginScreens[__loginScreenPair.Key].transform.localPosition = new Vector2(0, 0);
                _dictLoginScreens[__loginScreenPair.Key].Disable();
            }
        }

        public void AUpdate()
        {
            // Only the current screen is updated; during a slide that is still the outgoing screen
            // until the tween finishes.
            _dictLoginScreens[_currentLoginScreenType].AUpdate();
        }

        public void CloseLoginWindow()
        {
            this.DisableAllLoginScreen();

            if (this.onLoginWindowClosed != null)
            {
                onLoginWindowClosed();
            }
        }        

        private void InitializeLoginScreensDictionary()
        {
            _dictLoginScreens = new Dictionary<LoginScreenType, LoginScreen>();

            for (int i = 0; i < listInspectorLoginScreens.Count; i++)
            {
                // Uses exact GetType() equality, so subclasses and other LoginScreen types are
                // skipped; two screens of the same type make Dictionary.Add throw
                // ArgumentException.
                if (listInspectorLoginScreens[i].GetType() == typeof(SignInUpScreen))
                    _dictLoginScreens.Add(LoginScreenType.SIGN_IN_UP, listInspectorLoginScreens[i]);
                if (listInspectorLoginScreens[i].GetType() == typeof(MailSignUpScreen))
                    _dictLoginScreens.Add(LoginScreenType.MAIL_SIGN_UP, listInspectorLoginScreens[i]);
                if (listInspectorLoginScreens[i].GetType() == typeof(ResetPasswordScreen))
                    _dictLoginScreens.Add(LoginScreenType.DEFINE_PASSWORD, listInspectorLoginScreens[i]);
            }

            foreach (KeyValuePair<LoginScreenType, LoginScreen> __loginScreenPair in _dictLoginScreens)
            {
                LoginScreen __loginScreenChanger = __loginScreenPair.Value;
                __loginScreenChanger.AInitialize();
                __loginScreenChanger.ClearEvents();
                __loginScreenChanger.onChangeScreenRequest += (p_loginScreenType, p_transitionType, p_args) =>
                {
                    ChangeScreen(p_loginScreenType, p_transitionType, p_args);
                };

                if (__loginScreenPair.Key == LoginScreenType.SIGN_IN_UP)
                {
                    _dictLoginScreens[__loginScreenPair.Key].onLoginSuccessfull += () =>
                    {
						// LOGIN_SCENE only loads the game scene and neither closes the window nor
						// raises onLoginSuccessfull; INTRODUCTORY_MODULE does both, closing first.
						switch(this._loginFromType)
						{
							case LoginFromType.INTRODUCTORY_MODULE:
							this.CloseLoginWindow();
							if(this.onLoginSuccessfull != null)
							{
								this.onLoginSuccessfull();
							}
							break;

							case LoginFromType.LOGIN_SCENE:
                            SceneManager.LoadScene ("game", LoadSceneMode.SINGLE, true, true, "DontClear", ReceiveArgsMethodType.START, new object[]{ TransitionType.BLACK }, null, null);
							break;
						}
                    };
                }
                // Every screen is left disabled here; AInitialize enables the sign-in screen
                // afterwards.
                __loginScreenChanger.Disable();
            }
        }

        private void ChangeScreen(LoginScreenType p_loginScreenType, ScreenTransitionType p_transitionType, object[] p_params)
        {
            LoginScreenType __previousLoginScreen = this._currentLoginScreenType;

            // The incoming screen starts one window width to the right, e.g. x = 1080 for a
            // 1080-wide rect, and is enabled with the outgoing type and the caller's params.
            _dictLoginScreens[p_loginScreenType].transform.localPosition = new Vector2(GetComponent<RectTransform>().rect.width, 0);
            _dictLoginScreens[p_loginScreenType].Enable(__previousLoginScreen, p_params);

            // Both screens ignore input until the tween ends. _currentLoginScreenType changes only
            // in the finish callback, so during the slide it still names the outgoing screen,
            // which PlayAnimation uses to move that screen.
            _dictLoginScreens[__previousLoginScreen].DisableInputs();
            _dictLoginScreens[p_loginScreenType].DisableInputs();

            Timer.WaitFrames(1, () =>
            {
                this.PlayAnimation(p_loginScreenType, p_transitionType, 0.5f, () =>
                {
                    this._dictLoginScreens[__previousLoginScreen].Disable();
                    this._dictLoginScreens[p_loginScreenType].EnableInputs();
                    this._currentLoginScreenType = p_loginScreenType;
                    this._animationNodule = null;
                });
            });
        }

        private void PlayAnimation(LoginScreenType p_nextLoginScreenType, ScreenTransitionType p_transitionType, float p_duration, Action p_finishCallback)
        {
            // While a tween is stored, a further request returns without starting one or calling
            // p_finishCallback; the field is cleared only in ChangeScreen's finish callback.
            if (this._animationNodule != null)
            {
                return;
            }

            var __widthBetweenScreens = new Vector2(GetComponent<RectTransform>().rect.width, 0);

            switch (p_transitionType)
            {
                case ScreenTransitionType.FORWARD:
                        _animationNodule = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                        // FORWARD tweens from the width to 0: with width 1080, at value 540 the
                        // next screen is at x = 540 and the current one at 540 - 1080 = -540, so
                        // it leaves to the left.
                        _animationNodule.StartNewTween(__widthBetweenScreens.x, 0, p_duration, EaseType.QUAD_IN_OUT, (p_value) =>
                        {
                            var __nextScreenPosition = new Vector2(p_value, 0);
                            this._dictLoginScreens[p_nextLoginScreenType].transform.localPosition = __nextScreenPosition;
                            this._dictLoginScreens[this._currentLoginScreenType].transform.localPosition = __nextScreenPosition - __widthBetweenScreens;
                        },
                        p_finishCallback);
                break;

                case ScreenTransitionType.BACK:
                        _animationNodule = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                        // BACK mirrors it from -width to 0: at -540 the next screen is at -540 and
                        // the current one at -540 + 1080 = 540, so it leaves to the right.
                        _animationNodule.StartNewTween(-__widthBetweenScreens.x, 0, p_duration, EaseType.QUAD_IN_OUT, (p_value) =>
                        {
                            var __nextScreenPosition = new Vector2(p_value, 0);
                            this._dictLoginScreens[p_nextLoginScreenType].transform.localPosition = __nextScreenPosition;
                            this._dictLoginScreens[this._currentLoginScreenType].transform.localPosition = __nextScreenPosition + __widthBetweenScreens;
                        },
                        p_finishCallback);
                break;
            }
        }
    }
}
