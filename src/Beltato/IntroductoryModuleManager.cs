/*
 * Hosts the tutorial flow. Initialize stores the views, sets up the canvas and login popup, then
 * creates an IntroductoryModuleStrategy, subscribes to its request callbacks and activates it.
 * From then on the strategy drives the visuals through those callbacks (card animation, fade
 * alpha, highlight shader, login option state), and this class turns them into Unity calls. It
 * re-raises the strategy's enter, view-change and finish events through its own public Actions.
 * Initialize must run before AUpdate, EnableInputs or Deactivate, because _introStrategy is
 * created there.
 */
using System;
using System.Collections.Generic;
using Beltato.Optimization.Render;
using Beltato.Static.Popup;
using UnityEngine;
using Albeza.TweenService;

namespace Beltato
{
	public class IntroductoryModuleManager : MonoBehaviour
	{
		public Action onCloseTutorial;
		public Action onFinishTutorial;
		public Action onFinishTutorialFromHub;
		public Action onFailedTutorial;
		public Action onStartTutorialFirstTime;
		public Action onEnterTutorial;
		public Action<View.ViewType> onChangeView;
		public Action onDIMBackgroundShow;

		[SerializeField] LoginPopup _loginPopup;
		[SerializeField] GenericCanvas _genericCanvas;

		[SerializeField] GameObject _transparentHighlight;
		[SerializeField] IntroModuleAnimation _introModuleAnimation;
		[SerializeField] UnityEngine.UI.Image _fadeBackgroundImage;

		IntroductoryModuleStrategy _introStrategy;
		Albeza.TweenService.ITweenService _tweenService;

		Dictionary<View.ViewType, View> _dictViews;

		PortfolioVO _masterPortfolioVO;

		bool _fromHUB;

		/// <summary>
		/// Hub mode destroys the generic canvas, hides the popup's user text and skips the
		/// first-time hook. The login window handlers reference _introStrategy before
		/// StartIntroModule creates it, which works only because they run later. The dim handler is
		/// attached after Activate, so a dim signal raised during activation would not reach the
		/// popup.
		/// </summary>
		public void Initialize(Dictionary<View.ViewType, View> p_dictViews, Transform p_viewParent, PortfolioVO p_masterPortfolioVO, bool p_fromHUB = false)
		{
			_tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			_dictViews = p_dictViews;
			// Reparenting the views under this object means destroying this GameObject also
			// destroys them.
			p_viewParent.parent = transform;
			_masterPortfolioVO = p_masterPortfolioVO;
			_fromHUB = p_fromHUB;

			if (_fromHUB)
			{
				if (_genericCanvas != null)
				{
					Destroy(_genericCanvas.gameObject);
				}
			}
			else
			{
				_genericCanvas.Initialize();
			}

			InitializeLoginPopup();

			if (_fromHUB)
			{
				_loginPopup.EnableDisableUserText(p_value: false);
			}

			// This uses plain assignment, so it replaces any earlier handler, while the other
			// popup events are added with +=.
			_loginPopup.onUserLogin = delegate
			{
				((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).EnableInputs(p_value: true);
			};

			_loginPopup.onLoginSuccess += delegate
			{
				((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).EnableInputs(p_value: false);
			};

			// While the login window is open, the current tutorial step is paused and front view
			// input is blocked; closing the window resumes both.
			_loginPopup.onLoginWindowOpened += delegate
			{
				_introStrategy.PauseCurrentStep();
				((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).EnableInputs(p_value: false);
			};

			_loginPopup.onLoginWindowClosed += delegate
			{
				_introStrategy.ResumeCurrentStep();
				((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).EnableInputs(p_value: true);
			};

			StartIntroModule();

			_transparentHighlight.SetActive(value: false);

			_introStrategy.onDIMBackgroundShow += delegate (bool p_value)
			{
				_loginPopup.SetLoginPopupButtonInteraction(p_value);
			};
		}

		public void Deactivate()
		{
			_introModuleAnimation.Stop();

			_introStrategy.Deactivate();
		}

		/// <summary>
		/// This class has no Update of its own, so the owner must call this every frame; it ticks
		/// the strategy first, then the popup.
		/// </summary>
		public void AUpdate()
		{
			_introStrategy.AUpdate();

			_loginPopup.AUpdate();
		}

		public void EnableInputs(bool p_value)
		{
			_introStrategy.EnableInputs(p_value);
		}

		void InitializeLoginPopup()
		{
			if (BeltatoBackend.instance.UserManager.IsLogged)
			{
				_loginPopup.SetLoginPopupState(LoginPopup.LoginPopupStateType.LOGGED_IN, _fromHUB);
				_loginPopup.SetUserEmailText(BeltatoBackend.instance.UserManager.User.email);
			}
			else
			{
				_loginPopup.SetLoginPopupState(LoginPopup.LoginPopupStateType.NOT_LOGGED_IN, _fromHUB);
				_loginPopup.SetUserEmailText(string.Empty);
			}

			// The first callback handles closing or skipping: it stores TUTORIAL_SKIPPED as 1 in
			// PlayerPrefs and raises onCloseTutorial. The second runs after a login and switches
			// the popup to LOGGED_IN with the user's email.
			_loginPopup.ListenLoginWindowEvents(delegate
			{
				PlayerPrefs.SetInt("TUTORIAL_SKIPPED", 1);

				((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).EnableInputs(p_value: true);

				if (onCloseTutorial != null)
				{
					onCloseTutorial();
				}
			}, delegate
			{
				_loginPopup.SetLoginPopupState(LoginPopup.LoginPopupStateType.LOGGED_IN, _fromHUB);
				_loginPopup.SetUserEmailText(BeltatoBackend.instance.UserManager.User.email);

				((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).EnableInputs(p_value: true);
			}
			);

			// Runs after the state, email text and window listeners are set.
			_loginPopup.AInitialize();
		}

		void StartIntroModule()
		{
			// Listeners are attached before AInitialize and Activate so callbacks raised during
			// those calls are handled. Activate receives its arguments as an array ordered
			// portfolio first, then the hub flag.
			_introStrategy = new IntroductoryModuleStrategy();

			ListenIntroductoryModuleEvents();

			_introStrategy.AInitialize();

			if (!_fromHUB)
			{
				_introStrategy.onStartTutorialFirstTime = onStartTutorialFirstTime;
			}

			_introStrategy.Activate(_dictViews, _genericCanvas, new object[]
			{
				_masterPortfolioVO,
				_fromHUB
			});
		}

		/// <summary>
		/// Confirming resumes the paused step and re-enables front view input; the other choice
		/// exits the tutorial as not completed.
		/// </summary>
		void GenericCanvasShowAskPopup()
		{
			AskPopupOpenOptions popupOptions = new AskPopupOpenOptions(
				AskType.CONTINUE_ON_STRATEGY,
				delegate
				{
					_introStrategy.ResumeCurrentStep();

					((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).EnableInputs(p_value: true);
				}
			);

			AskPopup.Instance.Show(
				popupOptions,
				delegate
				{
					HandleExitIntroductoryModule(p_completed: false);
				}
			);
		}

		void ListenIntroductoryModuleEvents()
		{
			_introStrategy.onRequestIntroModuleAnimation += delegate (Card p_card, Action p_callbackFinish)
			{
				_introModuleAnimation.Animate(p_card, p_callbackFinish);
			};

			_introStrategy.onRequestEnableLoginOption = delegate (bool p_enable)
			{
				if (p_enable)
				{
					EnableLoginOption();
				}
				else
				{
					DisableLoginOption();
				}
			};

			_introStrategy.onRequestSetFadeBackgroundAlpha = delegate (float p_alpha)
			{
				SetFadeBackgroundAlpha(p_alpha);
			};

			_introStrategy.onRequestTransparentHighlight = delegate (bool p_showOrHide)
			{
				_transparentHighlight.SetActive(p_showOrHide);
			};

			_introStrategy.onRequestFocusWithCircularTransition = delegate (Vector3 p_highlightPosition, float p_radiusStart, float p_radiusEnd, Action p_callbackFinish)
			{
				// Copies the target x/y into the shader's _PositionCenter, keeping the highlight's
				// own z. Then the cut radius tweens linearly from start to end over 0.5 s. For
				// example, 0 to 2 passes through about 1 at 0.25 s; p_callbackFinish runs at the
				// end.
				_transparentHighlight.GetComponent<Renderer>().material.SetVector("_PositionCenter", new Vector4(p_highlightPosition.x, p_highlightPosition.y, _transparentHighlight.transform.position.z, 1f));

				_tweenService.StartNewTween(
					p_radiusStart,
					p_radiusEnd,
					0.5f,
					EaseType.LINEAR,
					delegate (float p_value)
					{
						_transparentHighlight.GetComponent<Renderer>().material.SetFloat("_RadiusToCut", p_value);
					},
					p_callbackFinish,
					Albeza.TweenLoopType.NONE,
					Albeza.UpdateTimeType.UPDATE
				);
			};

			// The login button is not interactable during play-forward and becomes interactable
			// again on exit or stop.
			_introStrategy.onEnterPlayfoward = delegate
			{
				_introStrategy.onRequestInteractibleLoginOption.Invoke(obj: false);
			};

			_introStrategy.onExitPlayfoward = delegate
			{
				_introStrategy.onRequestInteractibleLoginOption.Invoke(obj: true);
			};

			_introStrategy.onStopPlayForward = delegate
			{
				_introStrategy.onRequestInteractibleLoginOption.Invoke(obj: true);
			};

			_introStrategy.onRequestInteractibleLoginOption = delegate (bool p_enable)
			{
				SetLoginOptionInteraction(p_enable);
			};

			_introStrategy.onRequestEnableLoginOption = delegate (bool p_value)
			{
				if (p_value)
				{
					EnableLoginOption();
				}
				else
				{
					DisableLoginOption();
				}
			};

			_introStrategy.onEnterStrategy = delegate
			{
				if (onEnterTutorial != null)
				{
					onEnterTutorial();
				}
			};

			_introStrategy.onChangeView = delegate (View.ViewType p_view)
			{
				if (onChangeView != null)
				{
					onChangeView(p_view);
				}
			};

			// The strategy passes a completion flag that picks which public event is raised.
			_introStrategy.onFinishStrategy += HandleExitIntroductoryModule;

			_introStrategy.onFinishedTutorialFromHub = delegate
			{
				if (onFinishTutorialFromHub != null)
				{
					onFinishTutorialFromHub();
				}
			};
		}

		/// <summary>
		/// Only hub mode deactivates the strategy here; otherwise that is left to Deactivate. true
		/// raises onFinishTutorial, false raises onCloseTutorial.
		/// </summary>
		void HandleExitIntroductoryModule(bool p_completed)
		{
			if (_fromHUB)
			{
				_introStrategy.Deactivate();
			}

			if (p_completed)
			{
				if (onFinishTutorial != null)
				{
					onFinishTutorial();
				}
			}
			else if (onCloseTutorial != null)
			{
				onCloseTutorial();
			}
		}

		void DisableLoginOption()
		{
			// HIDDEN removes the login option, whatever the user's login state.
			_loginPopup.SetLoginPopupState(LoginPopup.LoginPopupStateType.HIDDEN, _fromHUB);
		}

		void SetLoginOptionInteraction(bool p_value)
		{
			_loginPopup.SetLoginPopupButtonInteraction(p_value);
		}

		/// <summary>
		/// Uses the same logged-in / not-logged-in choice as InitializeLoginPopup.
		/// </summary>
		void EnableLoginOption()
		{
			if (BeltatoBackend.instance.UserManager.IsLogged)
			{
				_loginPopup.SetLoginPopupState(LoginPopup.LoginPopupStateType.LOGGED_IN, _fromHUB);
				_loginPopup.SetUserEmailText(BeltatoBackend.instance.UserManager.User.email);
			}
			else
			{
				_loginPopup.SetLoginPopupState(LoginPopup.LoginPopupStateType.NOT_LOGGED_IN, _fromHUB);
				_loginPopup.SetUserEmailText(string.Empty);
			}
		}

		void SetFadeBackgroundAlpha(float p_alpha)
		{
			// Scales every channel, not just alpha. For example, 0.5 gives (0.5, 0.5, 0.5, 0.5),
			// so the overlay turns greyer as well as more transparent.
			_fadeBackgroundImage.material.color = Color.white * p_alpha;
		}
	}
}
