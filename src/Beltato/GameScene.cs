/*
 * Runs the main game scene. SceneAwake initializes skin providers and builds the sign-out service
 * and Apple revoke controller. SceneStart then waits one frame and runs a boot sequence:
 * transition fade, data manager, version validation, manager setup, hints, backend sync and the
 * first compete portfolio view. After that, table-of-contents clicks from the HUB pass through
 * confirmation popups into ChangeGameState, which tears down the current content and a few frames
 * later activates the new content. The current mode and game info on BeltatoBackend.instance are
 * the shared state: each Activate method overwrites them, and the deactivation and input-routing
 * switches read them.
 */
using Beltato.Analytics;
using UnityEngine;

using Beltato.VideoPlayer;
using Albeza;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using System;
using Beltato.Optimization.Render;
using Albeza.Utilities;
using Beltato.Backend;
using Beltato.Backend.Connector.External;
using Beltato.Hub;
using Beltato.Static.Popup;

namespace Beltato
{
    /// <summary>
    /// The scene passes itself as IGameStateController to the sign-out service, the game manager
    /// and the HUB manager. As IAppSuspendEventListener it hands itself to the revoke controller
    /// and raises onAppSuspend and onAppResume from SceneOnApplicationPaused.
    /// </summary>
    public class GameScene : Scene, IGameStateController, IAppSuspendEventListener
    {
        /// <summary>
        /// These eight inspector-assigned managers are scanned for canvases in
        /// InitializeScreenRaycaster. Five of them are ticked every frame in SceneUpdate.
        /// </summary>
        [SerializeField] private HUBManager _hubManager;
        [SerializeField] private GameManager _gameManager;
        [SerializeField] private VideoPlayerManager _videoPlayerManager;
        [SerializeField] private BeltatoLogoCanvas _beltatoLogoCanvas;
        [SerializeField] private CameraManager _cameraManager;
        [SerializeField] private PDFContentManager _pdfContentManager;
        [SerializeField] private StatsPageManager _statsPageManager;
        [SerializeField] private LeaderboardsManager _leaderboardsManager;

        /// <summary>
        /// Receives every collected canvas once version validation has passed in SceneStart; until
        /// then it is never initialized.
        /// </summary>
        [SerializeField] private ScreenRaycaster _screenRaycaster;

        /// <summary>
        /// Built at the top of SceneStart, not in SceneAwake, so it stays null until SceneStart
        /// runs. Only the BLACK transition path uses it.
        /// </summary>
        private RenderFrameRateScreenFadeService _fadeScreenService;

        /// <summary>
        /// Created in SceneAwake and handed to the HUB manager in InitializeHUBManager. The HUB
        /// only receives a non-null service because SceneAwake runs before SceneStart.
        /// </summary>
        private SignOutService _signOutService;

        private IAppleLoginRevokeController _appleLoginRevokeController;


        /// <summary>
        /// Both events are raised only from SceneOnApplicationPaused, which picks one by the paused
        /// flag.
        /// </summary>
        public event Action onAppSuspend;
        public event Action onAppResume;


        /// <summary>
        /// Passing true to GetComponentsInChildren includes inactive children, so providers on
        /// disabled objects are initialized as well. Colour providers are initialized before sprite
        /// providers.
        /// </summary>
        public override void SceneAwake(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null)
        {
            ModeColorSkinSchemeProvider[] __colorProviders = GetComponentsInChildren<ModeColorSkinSchemeProvider>(true);

            foreach (ModeColorSkinSchemeProvider __provider in __colorProviders)
            {
                __provider.Initialize();
            }

            ModeSpriteSkinSchemeProvider[] __spriteProviders = GetComponentsInChildren<ModeSpriteSkinSchemeProvider>(true);

            foreach (ModeSpriteSkinSchemeProvider __provider in __spriteProviders)
            {
                __provider.Initialize();
            }

            // DataManager.instance.External is passed for two separate parameters. The call
            // dereferences DataManager.instance, so a DataManager must already exist when
            // SceneAwake runs; InitializeDataManager in SceneStart only creates one when none
            // exists.
            _signOutService = new SignOutService(ConnectorManager.BeltatoAPI, BeltatoBackend.instance.UserManager, BeltatoBackend.instance.InAppPurchaseManager, BeltatoBackend.instance.CompeteManager, DataManager.instance.External, DataManager.instance.External, (IGameStateController)this, new SceneService(), BeltatoBackend.instance.featureDescriptionBucket, BeltatoBackend.instance.productsBucket);

            // The revoke controller signs out on Apple's revoke event and on a revoked credential
            // at resume; its Enable subscribes once even if SceneAwake runs again, and sign-out
            // disables it.
            _appleLoginRevokeController = new AppleLoginRevokeController(AppleSignInConnector.instance, _signOutService, this, BeltatoBackend.instance.UserManager);
            // The controller is enabled before the sign-out service gets a reference to it, so it
            // is already listening when the service stores it.
            _appleLoginRevokeController.Enable();
            _signOutService.SetAppleRevokeController(_appleLoginRevokeController);
        }

        /// <summary>
        /// SceneStart itself only prepares input, camera and logo and shows the first transition
        /// frame. Everything that needs the backend waits one frame and then waits for version
        /// validation.
        /// </summary>
        public override void SceneStart(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null)
        {
            _fadeScreenService = new RenderFrameRateScreenFadeService(new ScreenFadeService(), RenderFrameRateServiceLocator.instance.renderFrameRateController, new CoroutineService());

            // The controller is created, enabled and not stored. Each call adds a new
            // MouseClickEventListener and KeyboardInputDetector component to this GameObject.
            new InputRenderFrameRateController(RenderFrameRateServiceLocator.instance.renderFrameRateController, gameObject.AddComponent<MouseClickEventListener>(), gameObject.AddComponent<KeyboardInputDetector>()).Enable();

            // The camera and logo canvas are initialized before the transition switch because the
            // LOGO branch shows the logo right away.
            _cameraManager.Initialize();
            _beltatoLogoCanvas.Initialize();

            TransitionType __transitionType = TransitionType.BLACK;

            // A null or empty argument array gives a length of 0 and keeps BLACK. Otherwise the
            // first element is unboxed as a TransitionType, so it must hold a value of that enum.
            if ((p_argsToReceive?.Length ?? 0) != 0)
            {
                __transitionType = (TransitionType)p_argsToReceive[0];
            }

            // The immediate branch sets the first visible frame. Any transition value other than
            // LOGO or BLACK does nothing here or in the delayed switch.
            switch (__transitionType)
            {
                case TransitionType.LOGO:
                    _beltatoLogoCanvas.ShowBeltatoLogo();
                    break;
                case TransitionType.BLACK:
                    // The zero duration applies the fade state at once instead of animating it.
                    _fadeScreenService.FadeScreen(FadeScreenType.FADE_OUT_BLACK, 0f);
                    break;
            }

            // Everything below runs one frame after SceneStart, so the first transition frame is
            // drawn before the heavier boot work starts.
            Timer.WaitFrames(1, () =>
            {
                switch (__transitionType)
                {
                    case TransitionType.LOGO:
                        // LOGO path: the logo shown in the immediate branch is faded out with the
                        // arguments 10 and 0.75f.
                        _beltatoLogoCanvas.FadeOutBeltatoLogo(10, 0.75f);
                        break;
                    case TransitionType.BLACK:
                        _fadeScreenService.FadeScreen(FadeScreenType.FADE_OUT_BLACK, 0f);
                        // BLACK path: the zero-duration fade is reapplied, and ten frames later
                        // FADE_IN_BLACK runs over 0.75 seconds.
                        Timer.WaitFrames(10, () => _fadeScreenService.FadeScreen(FadeScreenType.FADE_IN_BLACK, 0.75f));
                        break;
                }

                // This must run before the next line, which dereferences DataManager.instance.
                this.InitializeDataManager();

                DataManager.instance.External.StartPoolingForInternetConnection();

                // The rest of the boot sits in this continuation. If validation shows the
                // environment-changed popup or forces an app update, the continuation never runs
                // and no manager is initialized.
                this.ValidateBeltatoVersion(() =>
                {
                    this.InitializeCompeteTestPanel();

                    // The scene starts in compete mode with content ID 0 and the portfolio viewer
                    // strategy. StartStrategy reads this back through CurrentMode and CurrentGame
                    // after the sync.
                    CompeteInfo __competeGameInfo = new CompeteInfo(ContentType.COMPETITION, 0)
                    {
                        currentStrategy = StrategyType.PORTFOLIO_VIEWER
                    };
                    BeltatoBackend.instance.SetCurrentGameInfo(ModeType.COMPETE, __competeGameInfo);

                    // Every manager is initialized after SetCurrentGameInfo, so CurrentGame is
                    // already set when they start. The HUB begins on the COMPETE tab.
                    this.InitializeGameManager();
                    this.InitializeVideoPlayerManager();
                    this.InitializeHUBManager(ModeType.COMPETE);
                    this.InitializePDFContentManager();
                    this.InitializeStatsPageManager();
                    this.InitializeLeaderboardsPage();
                    this.InitializeAudioManager();
                    // Starts the lost/success alternation: OnConnectionLost swaps itself for
                    // OnConnectionSuccess, and OnConnectionSuccess swaps back.
                    DataManager.instance.External.onInternetConnectionLost += this.OnConnectionLost;

                    // The backend sync starts only after the hint manager reports that it is
                    // initialized.
                    HintManager.instance.Initialize("NA", () =>
                    {
                        SyncData(() =>
                        {
                            DataManager.instance.StartDataRefreshAsync();

                            // On a successful sync the placeholder and menu are hidden. Compete
                            // TOC input stays blocked while the portfolio viewer starts without
                            // animation, then it is unblocked and the compete tab is reloaded.
                            this._hubManager.ShowPlaceholder(false);
                            this._hubManager.HideMenu(null);

                            this._hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).BlockCompeteTOCInputs(true);

                            this._gameManager.StartStrategy(BeltatoBackend.instance.CurrentMode, BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy, p_animated: false, p_onStartStrategyFinish: () =>
                                                                                                                                                                       {
                                                                                                                                                                           this._hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).BlockCompeteTOCInputs(false);
                                                                                                                                                                           this._hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).TryReloadForMenuTab(ModeType.COMPETE);
                                                                                                                                                                       }
                                                           );
                        }, () =>
                        {
                            // On a failed sync no strategy is started and only TOC element input
                            // is re-enabled. SyncData's own failure path has already restored the
                            // TOC menu state.
                            this._hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).EnableTOCElementsInput(true);
                        });

                    });

                    // This runs as soon as HintManager.Initialize has been called, not in its
                    // callback. It needs the hint and popup canvases to be available at that
                    // point.
                    InitializeScreenRaycaster();
                });
            });

           
        }

        /// <summary>
        /// Applies the stored mute preference. Both branches call the audio manager, so the audio
        /// state follows the preference whichever way it was left before.
        /// </summary>
        private void InitializeAudioManager()
        {
            if (PlayerPreferencesManager.MusicMuted)
            {
                AudioManager.instance.MuteAllSounds();
            }
            else
            {
                AudioManager.instance.UnmuteAllSounds();
            }
        }


        /// <summary>
        /// The five managers are ticked in a fixed order every frame: HUB, game, video, stats,
        /// leaderboards.
        /// </summary>
        public override void SceneUpdate()
        {
            this._hubManager.OnUpdate();
            this._gameManager.OnUpdate();
            this._videoPlayerManager.OnUpdate();
            _statsPageManager.OnUpdate();
            _leaderboardsManager.OnUpdate();
        }

        public override void SceneOnGUI()
        {
            this._cameraManager.UpdateOnGUI();
            DrawVersionLabel();
        }

        /// <summary>
        /// Draws a build label at the bottom of the screen in every environment except PROD.
        /// FlexibleSpace pushes the horizontal row to the bottom of the GUILayout area.
        /// </summary>
        private void DrawVersionLabel()
        {
            if (EnvironmentVariables.currentEnvironment == EnvironmentType.PROD)
                return;

            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();

            // The label joins the lower-cased environment name, the word "cloudbuild", the
            // platform, the common version and the short hash, separated by spaces. An RC build
            // starts with "rc cloudbuild".
            GUILayout.Label(EnvironmentVariables.currentEnvironment.ToString().ToLower() + " cloudbuild " + CurrentPlataformVersionManager.GetCurrentPlatform() + " " + CurrentPlataformVersionManager.GetCommonVersion() + " " + CurrentPlataformVersionManager.GetShortHash());
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Calling this more than once is harmless: it returns when a DataManager already exists.
        /// Otherwise it creates a GameObject carrying the component and calls AInitialize on it.
        /// </summary>
        private void InitializeDataManager()
        {
            if (DataManager.instance != null)
                return;

            GameObject __dataManagerGO = new GameObject("DataManager", typeof(DataManager));
            __dataManagerGO.GetComponent<DataManager>().AInitialize();
        }

        private void InitializeScreenRaycaster()
        {
            // Canvases are gathered from every manager's hierarchy, including inactive children.
            // The hint and popup canvases are then added one by one, and the whole list goes to
            // the raycaster in a single Initialize call.
            List<Canvas> __canvasList = new List<Canvas>();
            __canvasList.AddRange(_hubManager.GetComponentsInChildren<Canvas>(true));
            __canvasList.AddRange(_gameManager.GetComponentsInChildren<Canvas>(true));
            __canvasList.AddRange(_videoPlayerManager.GetComponentsInChildren<Canvas>(true));
            __canvasList.AddRange(_beltatoLogoCanvas.GetComponentsInChildren<Canvas>(true));
            __canvasList.AddRange(_cameraManager.GetComponentsInChildren<Canvas>(true));
            __canvasList.AddRange(_pdfContentManager.GetComponentsInChildren<Canvas>(true));
            __canvasList.AddRange(_statsPageManager.GetComponentsInChildren<Canvas>(true));
            __canvasList.AddRange(_leaderboardsManager.GetComponentsInChildren<Canvas>(true));
            __canvasList.Add(HintManager.instance.GetHintsCanvas());
            __canvasList.Add(PopupManager.instance.GetPopupCanvas());

            _screenRaycaster.Initialize(__canvasList);
        }

        private void InitializeStatsPageManager()
        {
            _statsPageManager.Init();
        }

        private void InitializeLeaderboardsPage()
        {
            _leaderboardsManager.Init();
        }

        /// <summary>
        /// Does nothing unless EnvironmentVariables.CompeteSelectionPanelActivated is set. Resync
        /// calls it again after every successful resync.
        /// </summary>
        private void InitializeCompeteTestPanel()
        {
            if (!EnvironmentVariables.CompeteSelectionPanelActivated)
                return;

            CanvasSelectionDate.instance.AInitialize();

            // The callbacks are assigned with =, not +=, so repeated calls replace the handlers
            // instead of stacking them.
            CanvasSelectionDate.instance.onResetCompetition = CanvasSelectionDate_OnResetCompetition;
            CanvasSelectionDate.instance.onClickApply = ForceGameStateToCompete;
        }

        private void InitializeHUBManager(ModeType p_initialMode)
        {
            // All four HUB callbacks are assigned before Initialize receives the initial mode,
            // this scene and the sign-out service.
            _hubManager.callbackShowMenu = this.HUB_CallbackShowMenu;
            _hubManager.callbackHideMenu = this.HUB_CallbackHideMenu;
            _hubManager.onClickTOCElement = this.HUB_OnClickTOCElement;
            _hubManager.onClickInvalidTOCElement = this.HUB_OnClickInvalidTOCElement;
            _hubManager.Initialize(p_initialMode, this, _signOutService);
        }

        private void InitializeGameManager()
        {
            // The game manager is initialized first and its callbacks are assigned afterwards.
            // Every callback routes view, grid and portfolio-level changes into blocking or
            // reloading the compete TOC.
            _gameManager.Initialize(this);
            _gameManager.onStrategyChangeView = Game_OnChangeView;
            _gameManager.onShowGridDisplay = Game_OnShowGridDisplay;
            _gameManager.onHideGridDisplay = Game_OnHideGridDisplay;
            _gameManager.onCompeteStartChangePortfolioLevel = Game_OnCompeteStartChangePortfolioLevel;
            _gameManager.onCompeteFinishChangePortfolioLevel = Game_OnCompeteFinishChangePortfolioLevel;
        }

        private void InitializeVideoPlayerManager()
        {
            _videoPlayerManager.Initialize();
        }

        private void InitializePDFContentManager()
        {
            _pdfContentManager.Initialize();
        }

        /// <summary>
        /// Runs a backend sync behind the HUB loading state. If the menu is hidden it is shown
        /// first and the sync starts in ShowMenu's completion callback; otherwise the sync starts
        /// at once. Both outcomes return the menu to the table of contents and re-enable its
        /// inputs.
        /// </summary>
        private void SyncData(Action p_callbackFinish, Action p_callbackFail = null)
        {
            void __Sync()
            {
                // Menu inputs are disabled while the loading state is shown. The success and
                // failure callbacks below re-enable them.
                _hubManager.SetMenuState(MenuStateType.LOADING, new MenuLoadingArgs("Connecting..."));
                _hubManager.EnableMenuInputs(false);

                BeltatoBackend.instance.SyncDataService.Sync((float p_progress) =>
                                                               {
                                                                   // Progress values from the sync service go straight
                                                                   // to the loading state's progress display.
                                                                   _hubManager.GetMenuState<MenuLoadingState>(MenuStateType.LOADING).UpdateProgress(p_progress);
                                                               }, () =>
                                                                   {
                                                                       _hubManager.EnableMenuInputs(true);
                                                                       _hubManager.SetMenuState(MenuStateType.TABLE_OF_CONTENTS, null);
                                                                       p_callbackFinish?.Invoke();
                                                                   }, () =>
                                                                      {
                                                                          _hubManager.SetMenuState(MenuStateType.TABLE_OF_CONTENTS, null);
                                                                          _hubManager.EnableMenuInputs(true);
                                                                          _hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).TryReloadForMenuTab(ModeType.COMPETE);
                                                                          p_callbackFail?.Invoke();
                                                                      }
                                                              );

                // Removing Resync and then adding it keeps exactly one Resync subscription from
                // this scene, however many times a sync runs. The subscription is made right after
                // Sync is called, without waiting for its result.
                BeltatoBackend.instance.SyncDataService.onRequestResync -= Resync;
                BeltatoBackend.instance.SyncDataService.onRequestResync += Resync;
            }

            if (!_hubManager.IsShowingMenu())
            {
                _hubManager.ShowMenu(() =>
                                     {
                                         __Sync();
                                     });
            }
            else
            {
                __Sync();
            }
        }

        /// <summary>
        /// Handles a resync request from the sync service. It unsubscribes itself first, and
        /// SyncData adds the subscription back once the new sync has started.
        /// </summary>
        private void Resync()
        {
            BeltatoBackend.instance.SyncDataService.onRequestResync -= Resync;

            SyncData(() =>
                     {
                         // After a resync succeeds, data refresh restarts, the compete test panel
                         // is rebuilt when enabled, and the TOC is fully reloaded. A failed resync
                         // passes no failure callback, so only SyncData's own failure handling
                         // runs.
                         DataManager.instance.StartDataRefreshAsync();

                         InitializeCompeteTestPanel();
                         _hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).Reload();
                     }, null);
        }

        /// <summary>
        /// Stops background audio and asks the engine to unload unused assets before playback. Any
        /// video still open is closed before the new one is set up.
        /// </summary>
        private void PlayVideo(string p_videoLink, Action p_callbackFinish)
        {
            AudioManager.instance.StopPlayBackground();
            Resources.UnloadUnusedAssets();
            
            // The finish callback is wrapped so a null p_callbackFinish is simply skipped when
            // playback ends.
            Action __callbackFinish = () => p_callbackFinish?.Invoke();
            _videoPlayerManager.CloseVideo();
            _videoPlayerManager.SetupAndPlay(p_videoLink, __callbackFinish);
        }

        private void OpenDOC(string p_docLink)
        {
            Application.OpenURL(p_docLink);
        }

        /// <summary>
        /// Calls p_callbackFinish only when the build may continue. With verification disabled, or
        /// with a target already known, it continues at once. Otherwise it asks the environment
        /// manager and decides in the reply. Example: the reply is SEND_TO_RC while the build is
        /// PROD, so the environment-changed popup is shown, quitting follows when it completes, and
        /// the callback never runs.
        /// </summary>
        private void ValidateBeltatoVersion(Action p_callbackFinish)
        {
            if (EnvironmentVariables.VersionVerificationEnabled == true)
            {
                // A target other than UNDEFINED means a check has already run, so no new request
                // is made.
                if (DataManager.instance.External.EnvironmentManager.Target != EnvironmentManager.EnvironmentTarget.UNDEFINED)
                {
                    p_callbackFinish?.Invoke();
                    return;
                }

                // SEND_TO_PROD and SEND_TO_RC continue only when the build's environment matches.
                // SEND_TO_STORE forces an app update and never continues. Any other target reaches
                // the callback after the switch.
                DataManager.instance.External.EnvironmentManager.CheckCurrentApplicationEnviromentTarget((EnvironmentManager.EnvironmentTarget p_aplicationTarget) =>
                                                                                                         {
                                                                                                             switch (p_aplicationTarget)
                                                                                                             {
                                                                                                                 case EnvironmentManager.EnvironmentTarget.SEND_TO_PROD:

                                                                                                                     if (EnvironmentVariables.currentEnvironment != EnvironmentType.PROD)
                                                                                                                     {
                                                                                                                         AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.ENVIRONMENT_CHANGED),
                                                                                                                                                       Application.Quit);
                                                                                                                         return;
                                                                                                                     }

                                                                                                                     p_callbackFinish?.Invoke();
                                                                                                                     return;
                                                                                                                 case EnvironmentManager.EnvironmentTarget.SEND_TO_RC:

                                                                                                                     if (EnvironmentVariables.currentEnvironment != EnvironmentType.RC)
                                                                                                                     {
                                                                                                                         AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.ENVIRONMENT_CHANGED),
                                                                                                                                                       Application.Quit);
                                                                                                                         return;
                                                                                                                     }

                                                                                                                     p_callbackFinish?.Invoke();
                                                                                                                     return;
                                                                                                                 case EnvironmentManager.EnvironmentTarget.SEND_TO_STORE:

                                                                                                                     BeltatoBackend.instance.ForceAppUpdate();

                                                                                                                     return;
                                                                                                             }

                                                                                                             p_callbackFinish?.Invoke();
                                                                                                         });
                // Returns here so the callback is not also called synchronously. It runs only from
                // inside the environment check.
                return;
            }

            p_callbackFinish?.Invoke();
        }

        /// <summary>
        /// Sets LEARN game info from the TOC item, records progress, then starts the content for
        /// the item's type. Every player is passed "animated" as the inverse of IsShowingMenu. Most
        /// finish callbacks mark the item FINISHED, and lessons, PDFs and experiments then chain
        /// into the next TOC element.
        /// </summary>
        private void ActivateLessonsContent(TOCVO p_TOCItem)
        {
            LessonsTOCElementData __TOCData = new LessonsTOCElementData(p_TOCItem);

            // int.Parse throws on a content ID that is not numeric, so the ID string must hold a
            // plain integer.
            LessonsInfo __lessonInfo = new LessonsInfo(__TOCData.contentType, int.Parse(__TOCData.contentID))
            {
                currentStrategy = __TOCData.strategyType
            };
            BeltatoBackend.instance.SetCurrentGameInfo(ModeType.LEARN, __lessonInfo);

            // Opening an item marks it HALF_FINISHED unless it is a web link or already FINISHED,
            // so a finished item is never downgraded. Web links are marked FINISHED right after
            // opening.
            if (p_TOCItem.type != ContentType.WEBLINK && p_TOCItem.completionState != TOCVO.TOCVOStateType.FINISHED)
            {
                BeltatoBackend.instance.UserManager.AddUserTOC(BeltatoBackend.instance.UserManager.User.email, BeltatoBackend.instance.CurrentGame.contentID, TOCVO.TOCVOStateType.HALF_FINISHED);
            }

            switch (p_TOCItem.type)
            {
                case ContentType.TUTORIAL:

                        // Tutorials are marked FINISHED when they end but do not advance to the
                        // next element.
                        this._gameManager.StartTutorialStrategy(this._hubManager.IsShowingMenu() == false, null, () =>
                        {
                            BeltatoBackend.instance.UserManager.AddUserTOC(BeltatoBackend.instance.UserManager.User.email, BeltatoBackend.instance.CurrentGame.contentID, TOCVO.TOCVOStateType.FINISHED);
                        });

                    break;
                case ContentType.LESSON:

                    // The lesson's completion callback marks it FINISHED whatever p_completed
                    // holds. The last callback starts the next TOC element.
                    _gameManager.StartStrategy(ModeType.LEARN, __TOCData.strategyType, __TOCData.level, this._hubManager.IsShowingMenu() == false, null, (bool p_completed) =>
                                                                                                                                            {
                                                                                                                                                BeltatoBackend.instance.UserManager.AddUserTOC(BeltatoBackend.instance.UserManager.User.email, BeltatoBackend.instance.CurrentGame.contentID, TOCVO.TOCVOStateType.FINISHED);
                                                                                                                                            }, () =>
                                                                                                                                               {
                                                                                                                                                   StartNextLesson(p_TOCItem.id, ModeType.LEARN);
                                                                                                                                               }
                                               );

                    break;
                case ContentType.VIDEO:

                    // Videos are marked FINISHED when playback finishes and do not advance to the
                    // next element.
                    this.PlayVideo(p_TOCItem.content, () =>
                    {
                        BeltatoBackend.instance.UserManager.AddUserTOC(BeltatoBackend.instance.UserManager.User.email, BeltatoBackend.instance.CurrentGame.contentID, TOCVO.TOCVOStateType.FINISHED);
                    });

                    break;
                case ContentType.WEBLINK:

                        OpenDOC(p_TOCItem.content);
                        BeltatoBackend.instance.UserManager.AddUserTOC(BeltatoBackend.instance.UserManager.User.email, BeltatoBackend.instance.CurrentGame.contentID, TOCVO.TOCVOStateType.FINISHED);

                    break;
                case ContentType.PDF:

                    // When the PDF view reports completion, the item is marked FINISHED and the
                    // next element is started.
                    this._pdfContentManager.Activate(p_TOCItem.title, p_TOCItem.content, () =>
                    {
                        BeltatoBackend.instance.UserManager.AddUserTOC(BeltatoBackend.instance.UserManager.User.email, BeltatoBackend.instance.CurrentGame.contentID, TOCVO.TOCVOStateType.FINISHED);
                        StartNextLesson(p_TOCItem.id, ModeType.LEARN);
                    });

                    break;
                case ContentType.EXPERIMENT:

                        // The first callback shows the experiment title. Completion and
                        // next-element handling work as they do for lessons.
                        this._gameManager.StartExperimentStrategy(p_TOCItem.level, this._hubManager.IsShowingMenu() == false, () =>
                                                                                                                             {
                                                                                                                                 this._gameManager.ShowLabExperimentTitle(p_TOCItem.title);
                                                                                                                             }, (bool p_completed) =>
                                                                                                                                {
                                                                                                                                    BeltatoBackend.instance.UserManager.AddUserTOC(BeltatoBackend.instance.UserManager.User.email, BeltatoBackend.instance.CurrentGame.contentID, TOCVO.TOCVOStateType.FINISHED);
                                                                                                                                }, () =>
                                                                                                                                   {
                                                                                                                                       StartNextLesson(p_TOCItem.id, ModeType.LEARN);
                                                                                                                                   }
                                                           );

                    break;
                case ContentType.STATS:

                    // Stats items get only the HALF_FINISHED record above and are never marked
                    // FINISHED here.
                    this._statsPageManager.Show(ModeType.LEARN);

                    break;


            }
        }

        /// <summary>
        /// Advances past a TOC ID by feeding the following element into ChangeGameState as a
        /// synthetic lessons click with StrategyType.NONE. The current content is torn down and the
        /// menu hidden as for a real click, but no popup or analytics event is involved.
        /// </summary>
        private void StartNextLesson(int p_tocID, ModeType p_modeType)
        {
            var __nextTocElementData = BeltatoBackend.instance.TOCDataService.GetNextTocElementDataFromID(p_tocID);
            var __tocElementData = new LessonsTOCElementData(__nextTocElementData.tocVO);
            var __clickedLessonsResponse = new ClickedLessonsResponse(StrategyType.NONE, __nextTocElementData.tocVO.level, __nextTocElementData.tocVO);
            ChangeGameState(__tocElementData, p_modeType, __clickedLessonsResponse);
        }

        /// <summary>
        /// Sets SIMULATE game info with the strategy from the click response. Stats items open the
        /// stats page; every other content type starts that strategy at level 0.
        /// </summary>
        private void ActivateSimulateContent(BaseTOCElementData p_tocData, ClickedSimulateResponse p_response)
        {
            SimulateInfo __contentGameInfo = new SimulateInfo(p_tocData.contentType, int.Parse(p_tocData.contentID))
            {
                currentStrategy = p_response.StrategyType
            };
            BeltatoBackend.instance.SetCurrentGameInfo(ModeType.SIMULATE, __contentGameInfo);

            switch (p_tocData.contentType)
            {
                case ContentType.STATS:

                    this._statsPageManager.Show(ModeType.SIMULATE);

                    break;
                default:

                    this._gameManager.StartStrategy(ModeType.SIMULATE, p_response.StrategyType, p_level: 0);

                    break;
            }
        }

        /// <summary>
        /// Handles compete clicks in three ways: add-portfolio entries create a level, clicks while
        /// the portfolio viewer is active only switch portfolios, and anything else starts the
        /// viewer. Game info is overwritten only in the third case.
        /// </summary>
        private void ActivateCompeteContent(CompeteTOCElementData p_tocData, string p_portfolioID)
        {
            if (p_tocData.isAddPortfolio)
            {
                // A STRATEGY_SUB entry creates a portfolio level for its strategy type; any other
                // portfolio type creates a strategy level.
                if (p_tocData.portfolioType == PortfolioType.STRATEGY_SUB)
                {
                    this._gameManager.CreateNewPortfolioLevel(p_tocData.strategyType);
                }
                else
                {
                    this._gameManager.CreateNewStrategyLevel();
                }

                return;
            }

            // When the viewer is already running, the portfolio switches only if the ID differs.
            // Clicking the current portfolio again changes nothing.
            if (_gameManager.IsStrategyActive(ModeType.COMPETE, StrategyType.PORTFOLIO_VIEWER) == true)
            {
                if (BeltatoBackend.instance.CurrentGame.Compete.currentPortfolioID != p_portfolioID)
                    this._gameManager.ChangeCompetePortfolioLevel(p_portfolioID);
                return;
            }

            // This CompeteInfo is built without the content ID that SceneStart passes.
            CompeteInfo __contentGameInfo = new CompeteInfo(p_tocData.contentType)
            {
                currentStrategy = StrategyType.PORTFOLIO_VIEWER
            };

            BeltatoBackend.instance.SetCurrentGameInfo(ModeType.COMPETE, __contentGameInfo);

            this._gameManager.StartStrategy(ModeType.COMPETE, StrategyType.PORTFOLIO_VIEWER, p_level: 0, p_animated: this._hubManager.IsShowingMenu() == false
                                            , p_onStartStrategyFinish: () =>
                                                                       {
                                                                           this._hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).TryReloadForMenuTab(ModeType.COMPETE);

                                                                           // After the viewer starts, the portfolio switches
                                                                           // only when the element's contentID differs from the
                                                                           // user's own userID. Clicking the user's own entry
                                                                           // leaves the viewer on the level it started with.
                                                                           if (p_tocData.contentID != BeltatoBackend.instance.UserManager.User.userID)
                                                                               this._gameManager.ChangeCompetePortfolioLevel(p_portfolioID);
                                                                       });
        }

        /// <summary>
        /// Sets ACTIVITY game info with the clicked activity. Only LEADERBOARDS opens anything;
        /// other activity content types only update the game info.
        /// </summary>
        private void ActivateActivityContent(BaseTOCElementData p_tocData, ClickedActivityResponse p_response)
        {
            ActivityInfo __contentGameInfo = new ActivityInfo(p_tocData.contentType, int.Parse(p_tocData.contentID))
            {
                currentActivityType = p_response.ClickedActivity
            };
            BeltatoBackend.instance.SetCurrentGameInfo(ModeType.ACTIVITY, __contentGameInfo);

            switch (p_tocData.contentType)
            {
                case ContentType.LEADERBOARDS:

                    this._leaderboardsManager.Show();

                    break;
            }
        }

        /// <summary>
        /// Marks TOC elements invalid, swaps this handler for OnConnectionSuccess and tells the
        /// video player it is disconnected.
        /// </summary>
        private void OnConnectionLost()
        {
            _hubManager.SetTOCElementIsValidState(false);

            DataManager.instance.External.onInternetConnectionLost -= this.OnConnectionLost;

            DataManager.instance.External.onInternetConnectionSuccess += this.OnConnectionSuccess;

            this._videoPlayerManager.Disconnected();
        }

        /// <summary>
        /// Reverses OnConnectionLost: elements become valid again, the lost handler is subscribed
        /// again and the video player is told it has reconnected.
        /// </summary>
        private void OnConnectionSuccess()
        {
            _hubManager.SetTOCElementIsValidState(true);

            DataManager.instance.External.onInternetConnectionSuccess -= this.OnConnectionSuccess;

            DataManager.instance.External.onInternetConnectionLost += this.OnConnectionLost;

            this._videoPlayerManager.Reconnected();
        }

        /// <summary>
        /// Content below the menu stops taking input while the menu is shown.
        /// </summary>
        private void HUB_CallbackShowMenu()
        {
            EnableCurrentManagerInputs(false);
        }

        private void HUB_CallbackHideMenu()
        {
            EnableCurrentManagerInputs(true);
        }

        /// <summary>
        /// Routes input enabling by the current content type. Lesson, simulation, competition and
        /// tutorial go to the game manager, video goes to the video player, and every other type,
        /// experiments included, is left unchanged.
        /// </summary>
        private void EnableCurrentManagerInputs(bool p_enable)
        {
            switch (BeltatoBackend.instance.CurrentGame.currentContentType)
            {
                case ContentType.LESSON:
                case ContentType.SIMULATION:
                case ContentType.COMPETITION:
                case ContentType.TUTORIAL:

                    _gameManager.EnableInputs(p_enable);

                    break;
                case ContentType.VIDEO:

                    _videoPlayerManager.EnableInputs(p_enable);

                    break;
                default:

                    break;
            }
        }

        /// <summary>
        /// Disables menu inputs at once and decides three frames later whether to change state. The
        /// popups' option callbacks re-enable menu inputs; the callbacks passed to Show continue to
        /// NextGameState.
        /// </summary>
        private void HUB_OnClickTOCElement(object p_source, OnClickTOCElementArgs p_args)
        {
            _hubManager.EnableMenuInputs(false);

            Timer.WaitFrames(3, () =>
                                {
                                    // Every hint is hidden and destroyed before any decision is
                                    // made.
                                    HintManager.instance.HideAndDestroyAllHints(true, null, false);

                                    BaseTOCElement __tocElement = (BaseTOCElement)p_source;

                                    // The content type is read once, before any popup opens, so
                                    // later changes to the current game do not affect the choice.
                                    var __currentContentType = BeltatoBackend.instance.CurrentGame.currentContentType;

                                    Action __onNextGameState = () =>
                                                               {
                                                                   NextGameState(p_source, p_args);
                                                               };

                                    switch (BeltatoBackend.instance.CurrentMode)
                                    {
                                        // In LEARN, a web link switches at once with no popup.
                                        // Stats switches only for a different item. Any other
                                        // content asks before losing progress.
                                        case ModeType.LEARN:
                                            switch (__currentContentType)
                                            {
                                                case ContentType.WEBLINK:
                                                    __onNextGameState?.Invoke();
                                                    break;
                                                case ContentType.STATS:

                                                    // IDs are compared as strings: a current contentID
                                                    // of 12 against an element ID of "12" counts as the
                                                    // same item, so only the menu is hidden, after three
                                                    // more frames.
                                                    if (BeltatoBackend.instance.CurrentGame.contentID.ToString() != __tocElement.Data.contentID)
                                                    {
                                                        __onNextGameState?.Invoke();
                                                    }
                                                    else
                                                    {
                                                        Timer.WaitFrames(3, () =>
                                                                            {
                                                                                _hubManager.HideMenu();
                                                                            });
                                                    }

                                                    break;
                                                default:

                                                    AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.CONTINUE_ON_LOST_PROGRESS, () =>
                                                                           {
                                                                               this._hubManager.EnableMenuInputs(true);
                                                                           }), () =>
                                                                               {
                                                                                   __onNextGameState?.Invoke();
                                                                               });

                                                    break;
                                            }
                                            break;
                                        case ModeType.SIMULATE:

                                            // SIMULATE works like LEARN but has no web-link case,
                                            // so everything except stats asks before losing
                                            // progress.
                                            switch (__currentContentType)
                                            {
                                                case ContentType.STATS:

                                                    if (BeltatoBackend.instance.CurrentGame.contentID.ToString() != __tocElement.Data.contentID)
                                                    {
                                                        __onNextGameState?.Invoke();
                                                    }
                                                    else
                                                    {
                                                        Timer.WaitFrames(3, () =>
                                                                            {
                                                                                _hubManager.HideMenu();
                                                                            });
                                                    }

                                                    break;
                                                default:

                                                    AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.CONTINUE_ON_LOST_PROGRESS, () =>
                                                                           {
                                                                               this._hubManager.EnableMenuInputs(true);
                                                                           }), () =>
                                                                               {
                                                                                   __onNextGameState?.Invoke();
                                                                               });

                                                    break;
                                            }
                                            break;
                                        case ModeType.COMPETE:

                                            // Inside COMPETE, the exit popup appears only when the
                                            // click targets another mode. A compete-to-compete
                                            // click switches directly.
                                            if (p_args.modeType != ModeType.COMPETE)
                                            {
                                                AskPopup.Instance.Show(new AskPopupOpenOptions(AskType.EXIT_COMPETE, () =>
                                                                       {
                                                                           this._hubManager.EnableMenuInputs(true);
                                                                       }), () =>
                                                                           {
                                                                               __onNextGameState?.Invoke();
                                                                           });
                                            }
                                            else
                                            {
                                                __onNextGameState?.Invoke();
                                            }

                                            break;
                                        case ModeType.ACTIVITY:

                                            // ACTIVITY compares the current item with the clicked
                                            // one exactly as the stats cases do, and never shows a
                                            // popup.
                                            if (BeltatoBackend.instance.CurrentGame.contentID.ToString() != __tocElement.Data.contentID)
                                            {
                                                __onNextGameState?.Invoke();
                                            }
                                            else
                                            {
                                                Timer.WaitFrames(3, () =>
                                                                    {
                                                                        _hubManager.HideMenu();
                                                                    });
                                            }

                                            break;
                                    }
                                });
        }

        /// <summary>
        /// Casts the source to BaseTOCElement and passes its data, the mode and the response to
        /// ChangeGameState. Every caller in this file leaves p_sendEvent at true.
        /// </summary>
        private void NextGameState(object p_source, OnClickTOCElementArgs p_args, bool p_sendEvent = true)
        {
            if (p_sendEvent)
                SendAnalyticsEvent(p_source as BaseTOCElement);

            ChangeGameState((p_source as BaseTOCElement).Data, p_args.modeType, p_args.response);
        }

        private void SendAnalyticsEvent(BaseTOCElement p_tocElement)
        {
            // Only leaderboard elements of the activity type send an analytics event. A null
            // element fails the type check and sends nothing.
            if(p_tocElement is ActivityTOCElement && p_tocElement.Data.contentType == ContentType.LEADERBOARDS)
            {
                AnalyticsManager.EnterLeaderboardEvent();
            }
        }

        /// <summary>
        /// Tears down the current content, then after three frames clears any placeholder and
        /// activates the new content. Non-compete content is activated while the menu is still up
        /// and the menu is hidden three frames later. Compete content is activated only in
        /// HideMenu's completion callback.
        /// </summary>
        private void ChangeGameState(BaseTOCElementData p_tocData, ModeType p_modeType, ClickedTOCResponse p_response)
        {
            // The target mode and response are passed so that a compete-to-compete switch keeps
            // the portfolio viewer running; see DeactivateCurrentGameState.
            DeactivateCurrentGameState(p_modeType, p_response);

            if(p_modeType == ModeType.COMPETE)
            {
                AnalyticsManager.EnterMarketEvent();
            }

            Timer.WaitFrames(3, () =>
                                {
                                    if (this._hubManager.IsPlaceholderActive() == true)
                                        this._hubManager.ShowPlaceholder(false);

                                    if (p_modeType != ModeType.COMPETE)
                                    {
                                        switch (p_modeType)
                                        {
                                            case ModeType.LEARN:

                                                // The response is cast with "as", so for LEARN it
                                                // must be a ClickedLessonsResponse, because its
                                                // TOCVO is read straight away.
                                                this.ActivateLessonsContent((p_response as ClickedLessonsResponse).TOCVO);

                                                break;
                                            case ModeType.SIMULATE:

                                                ActivateSimulateContent(p_tocData, p_response as ClickedSimulateResponse);

                                                break;
                                            case ModeType.ACTIVITY:

                                                ActivateActivityContent(p_tocData, p_response as ClickedActivityResponse);

                                                break;
                                        }

                                        Timer.WaitFrames(3, () =>
                                                            {
                                                                this._hubManager.HideMenu();
                                                            });
                                    }
                                    else
                                    {
                                        this._hubManager.HideMenu(() =>
                                                                  {
                                                                      // The compete path casts the response directly to
                                                                      // ClickedCompeteResponse to read the portfolio ID.
                                                                      ActivateCompeteContent(p_tocData as CompeteTOCElementData, ((ClickedCompeteResponse)p_response).PortfolioId);
                                                                  });
                                    }
                                });
        }

        /// <summary>
        /// Shows a compete-specific no-connection error for compete clicks and the general one for
        /// every other mode.
        /// </summary>
        private void HUB_OnClickInvalidTOCElement(ModeType p_mode)
        {
            if (p_mode == ModeType.COMPETE)
            {
                ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.COMPETE_NO_CONNECTION));
            }
            else
            {
                ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.NO_CONNECTION));
            }
        }

        /// <summary>
        /// Passes NONE and a null response, so competition content is always deactivated on this
        /// path.
        /// </summary>
        public void DeactivateCurrentGameState()
        {
            DeactivateCurrentGameState(ModeType.NONE, null);
        }

        /// <summary>
        /// Stops or hides whatever the current content type owns. Lesson, simulation, tutorial and
        /// experiment pass the type to the game manager. Types not listed here are left unchanged.
        /// </summary>
        private void DeactivateCurrentGameState(ModeType p_modeType, ClickedTOCResponse p_response)
        {
            var __contentType = BeltatoBackend.instance.CurrentGame.currentContentType;

            switch (__contentType)
            {
                case ContentType.LESSON:
                case ContentType.SIMULATION:
                case ContentType.TUTORIAL:

                    _gameManager.DeactivateCurrentStrategy(__contentType);

                    break;
                case ContentType.EXPERIMENT:

                    _gameManager.DeactivateCurrentStrategy(__contentType);

                    break;
                case ContentType.COMPETITION:

                    // Competition survives only a click that carries a response and targets
                    // COMPETE mode. The viewer keeps running so ActivateCompeteContent can switch
                    // portfolios. Example: a compete click with a response while COMPETITION is
                    // active skips the deactivation.
                    if (p_response == null || p_modeType != ModeType.COMPETE)
                        _gameManager.DeactivateCurrentStrategy(null);

                    break;
                case ContentType.STATS:

                    this._statsPageManager.Hide();

                    break;
                case ContentType.LEADERBOARDS:

                    this._leaderboardsManager.Hide();

                    break;
                case ContentType.PDF:

                    this._pdfContentManager.Deactivate();

                    break;
                case ContentType.VIDEO:

                    _videoPlayerManager.CloseVideo();

                    break;
            }
        }

        /// <summary>
        /// In compete mode, TOC input is blocked in every view except the front view.
        /// </summary>
        private void Game_OnChangeView(View.ViewType p_nextView)
        {
            var currentMode = BeltatoBackend.instance.CurrentMode;

            if (currentMode == ModeType.COMPETE)
                _hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).BlockCompeteTOCInputs(p_nextView != View.ViewType.FRONT_VIEW);
        }

        /// <summary>
        /// Compete TOC input is blocked while the grid display is showing, and only in compete
        /// mode.
        /// </summary>
        private void Game_OnShowGridDisplay()
        {
            var currentMode = BeltatoBackend.instance.CurrentMode;

            if (currentMode == ModeType.COMPETE)
                _hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).BlockCompeteTOCInputs(true);
        }

        /// <summary>
        /// Reverses the grid block above when the grid display hides, again only in compete mode.
        /// </summary>
        private void Game_OnHideGridDisplay()
        {
            var currentMode = BeltatoBackend.instance.CurrentMode;

            if (currentMode == ModeType.COMPETE)
                _hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).BlockCompeteTOCInputs(false);
        }

        /// <summary>
        /// Blocks the compete TOC while the portfolio level changes. Unlike the view and grid
        /// handlers, it does not check the mode.
        /// </summary>
        private void Game_OnCompeteStartChangePortfolioLevel()
        {
            _hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).BlockCompeteTOCInputs(true);
        }

        /// <summary>
        /// After a portfolio level change the compete tab is reloaded before its inputs are
        /// unblocked.
        /// </summary>
        private void Game_OnCompeteFinishChangePortfolioLevel()
        {
            _hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).TryReloadForMenuTab(ModeType.COMPETE);
            _hubManager.GetMenuState<MenuTOCState>(MenuStateType.TABLE_OF_CONTENTS).BlockCompeteTOCInputs(false);
        }

        /// <summary>
        /// Called by the compete test panel's reset. The cache is cleared in every mode; the
        /// strategy is torn down and the placeholder shown only while in compete mode.
        /// </summary>
        private void CanvasSelectionDate_OnResetCompetition()
        {
            ClearCompeteTOC();

            if (BeltatoBackend.instance.CurrentMode == ModeType.COMPETE)
            {
                _gameManager.DeactivateCurrentStrategy(null);
                _hubManager.ShowPlaceholder(true);
            }
        }

        /// <summary>
        /// When competition content is active, compete is rebuilt through ForceGameStateToCompete,
        /// whose ClearCompeteTOC clears the cache. Otherwise only the cache is cleared. The
        /// created-portfolio preview cache is cleared in both cases.
        /// </summary>
        public void ResetCompete()
        {
            if (BeltatoBackend.instance.CurrentGame.currentContentType == ContentType.COMPETITION)
                ForceGameStateToCompete();
            else
                BeltatoBackend.instance.CompeteManager.ClearCache();

            BeltatoBackend.instance.CompeteManager.ClearCachedCreatedPortfolioPreview();
        }

        /// <summary>
        /// Restarts the compete portfolio viewer from any state. Menu inputs stay disabled until
        /// the viewer reports that it has started, then the menu moves to the compete tab and
        /// accepts input again.
        /// </summary>
        public void ForceGameStateToCompete()
        {
            // An active placeholder means the reset path has already cleared the cache and torn
            // the content down, so only the placeholder is removed. Otherwise both steps run here.
            if (!_hubManager.IsPlaceholderActive())
            {
                ClearCompeteTOC();
                DeactivateCurrentGameState();
            }
            else
            {
                _hubManager.ShowPlaceholder(false);
            }

            CompeteInfo __competeInfo = new CompeteInfo(ContentType.COMPETITION);
            __competeInfo.currentStrategy = StrategyType.PORTFOLIO_VIEWER;

            BeltatoBackend.instance.SetCurrentGameInfo(ModeType.COMPETE, __competeInfo);

            _hubManager.EnableMenuInputs(false);

            // CurrentMode was just set to COMPETE, so the viewer starts in compete mode. It
            // animates only when the menu is not showing.
            _gameManager.StartStrategy(BeltatoBackend.instance.CurrentMode, BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy,
                                       p_animated: this._hubManager.IsShowingMenu() == false, p_onStartStrategyFinish: () =>
                                                                                                                       {
                                                                                                                           _hubManager.menu.ChangeMenuTab(ModeType.COMPETE);
                                                                                                                           _hubManager.EnableMenuInputs(true);
                                                                                                                       }
                                       );
        }

        /// <summary>
        /// Clears the compete cache before switching the menu to the compete tab, so the tab is
        /// shown after the cache is emptied.
        /// </summary>
        private void ClearCompeteTOC()
        {
            BeltatoBackend.instance.CompeteManager.ClearCache();
            this._hubManager.menu.ChangeMenuTab(ModeType.COMPETE);
        }

        /// <summary>
        /// DataManager cleanup runs when the scene unloads. The instance itself is not removed
        /// here.
        /// </summary>
        public override void OnUnloadedScene()
        {
            DataManager.instance.CleanUp();
        }

        /// <summary>
        /// A paused flag of true raises onAppSuspend and false raises onAppResume. An event with no
        /// subscribers is skipped.
        /// </summary>
        public override void SceneOnApplicationPaused(bool p_paused)
        {
            if (p_paused)
            {
                onAppSuspend?.Invoke();
            }
            else
            {
                onAppResume?.Invoke();
            }
        }
    }
}
