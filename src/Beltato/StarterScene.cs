/*
 * Runs startup setup and sends the user on to the game or login scene. SceneAwake configures
 * render frame-rate services and the window; SceneStart then waits 10 frames, creates the pool
 * manager, initializes the backend and data manager in that order, and one second later optionally
 * checks the target environment before trying to log in the last user. The data manager has to
 * exist before the environment check, and the backend before the auto-login, and this order keeps
 * both.
 */
using UnityEngine;
using System;
using Albeza;
using Albeza.Utilities.Unity;
using Beltato.Optimization.Render;

namespace Beltato
{
    public class StarterScene : Scene
    {
        [SerializeField] private RectTransform _splashScreenBackground;
        [SerializeField] private Canvas _canvas;
        [SerializeField] private GameObject _poolManager;

        public override void SceneAwake(object[] p_argsToReceive, GameObject[] p_objectsToReceive)
        {
            base.SceneAwake(p_argsToReceive, p_objectsToReceive);
            
            // Render pacing: the idle render frame rate is set to 1, and the locator wraps the
            // controller together with a tween factory built on it.
            var __frameRateController = new RenderFrameRateController(new OnDemandRenderingService(), new FrameRateService(), new Albeza.TimerService.TimerService());
            __frameRateController.SetIdleRenderFrameRate(1);
            var __renderFrameRateServiceLocator = new RenderFrameRateServiceLocator(new RenderFrameRateTweenServiceFactory(__frameRateController), __frameRateController);

            Screen.fullScreen = false;
            // Leaves full screen and opens a window at the display's current width and height; the
            // app then targets 60 frames per second.
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, false);
            Application.targetFrameRate = 60;
        }

        public override void SceneStart(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null)
        {
            // All startup work is delayed by 10 frames after SceneStart.
            Timer.WaitFrames(10, () => 
            {
                Instantiate(_poolManager);

                BeltatoBackend.instance.Initialize();

                InitializeDataManager();

                if (EnvironmentVariables.ConnectionTestInterface)
                {
                    ConnectionTestInterface.Instance.Initialize();
                }

                // The environment check and the login attempt start only one second after the
                // managers are initialized.
                Timer.WaitSeconds(1, () =>
                {
                    if (EnvironmentVariables.VersionVerificationEnabled)
                    {
                        RequestTargetEnvironment((EnvironmentManager.EnvironmentTarget p_targetEnvironment) =>
                        {
                            // SEND_TO_PROD pins PROD and SEND_TO_RC pins RC before going on.
                            // SEND_TO_STORE calls ForceAppUpdate and never goes on to sign-in. Any
                            // other result goes on without changing the environment.
                            if (p_targetEnvironment == EnvironmentManager.EnvironmentTarget.SEND_TO_PROD)
                            {
                                EnvironmentVariables.ForceSetCurrentEnvironment(EnvironmentType.PROD);
                                HandleWhereWillUserGo();
                            }
                            else if (p_targetEnvironment == EnvironmentManager.EnvironmentTarget.SEND_TO_RC)
                            {
                                EnvironmentVariables.ForceSetCurrentEnvironment(EnvironmentType.RC);
                                HandleWhereWillUserGo();
                            }
                            else if (p_targetEnvironment == EnvironmentManager.EnvironmentTarget.SEND_TO_STORE)
                            {
                                BeltatoBackend.instance.ForceAppUpdate();
                            }
                            else
                            {
                                HandleWhereWillUserGo();
                            }
                        });
                    }
                    else
                    {
                        HandleWhereWillUserGo();
                    }
                });
            });
        }

        private void RequestTargetEnvironment(Action<EnvironmentManager.EnvironmentTarget> p_callbackFinish)
        {
            // Needs DataManager.instance, which InitializeDataManager creates earlier in
            // SceneStart when none exists.
            DataManager.instance.External.EnvironmentManager.CheckCurrentApplicationEnviromentTarget(p_callbackFinish);
        }

        private void HandleWhereWillUserGo()
        {
            BeltatoBackend.instance.UserManager.LogInLastLoggedInUser((p_autoLoginResponse) =>
            {
                // Only SUCCESS logs an analytics login event and loads the game scene with the
                // LOGO transition; any other response loads the login scene.
                if (p_autoLoginResponse == Backend.Connector.AutoLogInResponseType.SUCCESS)
                {
                    var __loggedUser = BeltatoBackend.instance.UserManager.User;
                    Analytics.AnalyticsManager.LoginEvent(__loggedUser.email, __loggedUser.userGroup, __loggedUser.userTeam);
                    
                    SceneManager.LoadScene("game", LoadSceneMode.SINGLE, true, true, "DontClear", ReceiveArgsMethodType.START, new object[]{ TransitionType.LOGO }, null, null);
                }
                else
                {
                    SceneManager.LoadScene("login", true);
                }
            });
        }

        private void InitializeDataManager()
        {
            // A DataManager is created and AInitialize called only when none exists; an existing
            // one is reused as is, but the internet-connection polling below starts in both cases.
            if (DataManager.instance == null)
            {
                var __dataManagerGameObject = new GameObject("DataManager", typeof(DataManager));
                var __dataManagerComponent = __dataManagerGameObject.GetComponent<DataManager>();
                __dataManagerComponent.AInitialize();
            }

            DataManager.instance.External.StartPoolingForInternetConnection();
        }
    }
}
