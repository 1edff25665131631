/*
 * Sets up and runs the introductory tutorial scene. It initializes the camera, then builds the
 * views and the hint manager one frame later. Once the hint manager calls back, it starts the
 * tutorial module. The module's close and finish events clear hints and timing nodes, destroy the
 * module, and load the next scene.
 */
using Beltato;
using UnityEngine;
using Albeza;

public class TutorialScene : Scene {

    #region SERIALIZED FIELDS

    [SerializeField]
    GameObject[] _prefabViews;

    [SerializeField]
    GameObject _introductoryModePrefab;

    [SerializeField]
    Transform _viewParent;
    [SerializeField]
	CameraManager _cameraManager;
	#endregion

	#region PRIVATE FIELDS
	System.Collections.Generic.Dictionary<View.ViewType, View> _dictViews;
    IntroductoryModuleManager _introModuleManager;
	#endregion

	#region PUBLIC METHODS
	/// <summary>
	/// The tutorial starts only from the hint manager's callback, because it needs the views
	/// dictionary and an initialized HintManager.
	/// </summary>
	public override void SceneStart(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null)
	{
		_cameraManager.Initialize();
		_cameraManager.SetBackgroundColorByMode(ModeType.LEARN);
        Timer.WaitFrames(1, () =>
        {
            // Initialization of Views
            InitializeViews();
            // Initialization of HintManager
            InitializeHintManager(p_callbackFinish: () =>
            {
                // Initialization of Introddutory Tutorial Manager
                StartTutorial();
            });
        });
	}

    public override void SceneUpdate()
    {
        _introModuleManager?.AUpdate();
    }

    public override void SceneOnGUI()
    {
        _cameraManager.UpdateOnGUI();
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// The region defaults to "NA", and the callback is passed through to HintManager.
    /// </summary>
    void InitializeHintManager(string p_userRegion = "NA", System.Action p_callbackFinish = null)
    {
        HintManager.instance.Initialize(p_userRegion, p_callbackFinish);
    }

    /// <summary>
    /// Instantiates each prefab under _viewParent, initializes it, and keys it by view type.
    /// Dictionary.Add throws if two prefabs report the same ViewType.
    /// </summary>
    void InitializeViews()
    {
        _dictViews = new System.Collections.Generic.Dictionary<View.ViewType, View>();
        for (int i = 0; i < _prefabViews.Length; i++)
        {
            GameObject viewInstance;
            viewInstance = Instantiate(_prefabViews[i], Vector3.zero, Quaternion.identity) as GameObject;
            viewInstance.transform.parent = _viewParent;
            View v = viewInstance.GetComponent<View>();
            v.AInitialize();
            _dictViews.Add(v.GetViewType(), v);
        }
    }

    void StartTutorial()
    {
        // Sets the current game info to LEARN lesson 0 with the MOMENTUM strategy before the
        // module is created.
        LessonsInfo lessonInfo = new LessonsInfo(ContentType.LESSON, 0);
        lessonInfo.currentStrategy = StrategyType.MOMENTUM;
        BeltatoBackend.instance.SetCurrentGameInfo(ModeType.LEARN, lessonInfo);

        GameObject introModePrefabInstance = Instantiate(_introductoryModePrefab, Vector3.zero, new Quaternion(0, 0, 0, 0));
        IntroductoryModuleManager introModeManager = introModePrefabInstance.GetComponent<IntroductoryModuleManager>();
        _introModuleManager = introModeManager;
        _introModuleManager.transform.parent = this.transform;

        // Passes in the views built by InitializeViews, which must already have run.
        _introModuleManager.Initialize(_dictViews, _viewParent, null, false);

        // Closing clears hints and all Tween and Timer nodes, then loads "game" with a black
        // transition.
        _introModuleManager.onCloseTutorial += () =>
        {
            HintManager.instance.HideAndDestroyAllHints();
            Destroy(introModePrefabInstance.gameObject);
            Tween.ClearAllNodes();
            Timer.ClearAllNodes();
            SceneManager.LoadScene("game", LoadSceneMode.SINGLE, true, true, "DontClear", ReceiveArgsMethodType.START, new object[] { TransitionType.BLACK });
        };

        // Finishing clears the tween module's nodes and hides hints (with false passed), then
        // loads "game" for a logged-in user and "login" otherwise.
        _introModuleManager.onFinishTutorial += () =>
        {
            CalraRia.TweenModule.instance.ClearAllNodes();
            HintManager.instance.HideAndDestroyAllHints(false);
            Destroy(introModePrefabInstance.gameObject);
            SceneManager.LoadScene(BeltatoBackend.instance.UserManager.IsLogged ? "game" : "login", LoadSceneMode.SINGLE, true, true, "DontClear", ReceiveArgsMethodType.START, new object[] { TransitionType.BLACK });
        };

        // Activated only after both handlers are attached.
        _introModuleManager.gameObject.SetActive(true);
    }
    #endregion

}
