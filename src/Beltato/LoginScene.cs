/*
 * Sets up the login scene. Awake builds and enables an input controller from mouse and keyboard
 * listener components added to this object, then starts a 1.5 linear fade in from black. Start
 * initializes the camera, makes sure a DataManager exists and is polling for internet
 * connectivity, and then initializes the login window. Late update drives the login window, and
 * OnGUI drives the camera.
 */
using UnityEngine;
using Albeza;
using Beltato.Optimization.Render;
using Albeza.Utilities;

namespace Beltato
{
    public class LoginScene : Scene
    {
        [SerializeField]
        private LoginWindow _loginCanvas;

        [SerializeField]
        private CameraManager _cameraManager;

        private RenderFrameRateScreenFadeService _fadeScreenService;

        /// <summary>
        /// The mouse and keyboard listeners are added as components of this scene object and handed
        /// to the controller together with the shared render frame rate controller.
        /// </summary>
        public override void SceneAwake(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null)
        {
            // Input controller.
            IInputRenderFrameRateController inputController =
                 new InputRenderFrameRateController(RenderFrameRateServiceLocator.instance.renderFrameRateController,
                                                            gameObject.AddComponent<Albeza.Utilities.MouseClickEventListener>(),
                                                            gameObject.AddComponent<Albeza.Utilities.KeyboardInputDetector>());
            inputController.Enable();

            // Screen fade backrgound
            _fadeScreenService = new RenderFrameRateScreenFadeService(new ScreenFadeService(),
                                                                      RenderFrameRateServiceLocator.instance.renderFrameRateController,
                                                                      new CoroutineService());

            //Screen fade of the login scene
            _fadeScreenService.FadeScreen(FadeScreenType.FADE_IN_BLACK, 1.5f, EaseType.LINEAR);
        }

        // Use this for initialization
        public override void SceneStart(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null)
        {
            // The data manager is prepared before the login window initializes.
            _cameraManager.Initialize();
            InitializeDataManager();
            _loginCanvas.AInitialize(LoginWindow.LoginFromType.LOGIN_SCENE);
        }

        public override void SceneLateUpdate()
        {
            _loginCanvas.AUpdate();
        }

        public override void SceneOnGUI()
        {
            _cameraManager.UpdateOnGUI();
        }

        /// <summary>
        /// When no DataManager exists, creates one on a new GameObject named after the type and
        /// initializes it. The polling call then runs in both cases, so DataManager.instance must
        /// be set by that point.
        /// </summary>
        private void InitializeDataManager()
        {
            if (DataManager.instance == null)
            {
                var container = new GameObject(typeof(DataManager).Name, typeof(DataManager));
                DataManager createdManager = container.GetComponent<DataManager>();

                createdManager.AInitialize();
            }

            DataManager.instance.External.StartPoolingForInternetConnection();
        }
    }
}
