/*
 * Runs the game's play modes and strategies as a MonoBehaviour. Initialize must run before any
 * other member: it sets up the shared canvas, loads or creates the user's master portfolio, spawns
 * the views, builds one strategy object per mode and strategy type, and prepares the
 * past-performance screen. StartStrategy records _currentMode and _currentStrategy, attaches the
 * caller's callbacks and activates that table entry. OnUpdate, EnableInputs and
 * DeactivateCurrentStrategy then act on the same pair. The LEARN/BASIC_KNOWLEDGE tutorial has no
 * table entry; it runs as an instantiated IntroductoryModuleManager, which
 * DeactivateCurrentStrategy destroys.
 */
using Beltato.Hub;
using Beltato.Static;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Re-raised from the generic canvas events that InitializeGenericCanvas subscribes to.
        /// </summary>
        public Action onShowGridDisplay;
        public Action onHideGridDisplay;
        /// <summary>
        /// These two events are raised only by the COMPETE portfolio viewer's level-change
        /// callbacks, which are wired in StartStrategy.
        /// </summary>
        public Action onCompeteStartChangePortfolioLevel;
        public Action onCompeteFinishChangePortfolioLevel;
        /// <summary>
        /// Raised whenever the active strategy's onChangeView fires.
        /// </summary>
        public Action<View.ViewType> onStrategyChangeView;

        [Header("Prefabs")]
        [SerializeField] private GameObject introductoryModePrefab;

        [Header("References")]
        [SerializeField] private GenericCanvas _genericCanvas;
        [SerializeField] private PastPerformanceScreen _pastPerformance;
        [SerializeField] private SubscriptionScreenContainer _competeSubscriptionScreenContainer;

        /// <summary>
        /// Sets the spawn order and the keys of _dictViews. A view type without a case in
        /// InitializeViews falls back to the FRONT_VIEW pool.
        /// </summary>
        private static readonly View.ViewType[]                                             _arrayViews = new View.ViewType[] { View.ViewType.FRONT_VIEW, View.ViewType.SANDBOX_VIEW, View.ViewType.TIME_PERSPECTIVE_VIEW, View.ViewType.GRAPH_VIEW};
        private                 GameObject                                                  _viewParent;
        private                 Dictionary<View.ViewType, View>                             _dictViews;
        /// <summary>
        /// A two-level table from mode to strategy type to instance, built once. LEARN keeps its
        /// ExperimentStrategy under StrategyType.NONE, and no mode has a BASIC_KNOWLEDGE entry.
        /// </summary>
        private                 Dictionary<ModeType, Dictionary<StrategyType, Strategy>>    _dictStrategies;
        /// <summary>
        /// Both fields are NONE until the first start. DeactivateCurrentStrategy does not reset
        /// them, so they keep naming the last started pair.
        /// </summary>
        private                 ModeType                                                    _currentMode     = ModeType.NONE;
        private                 StrategyType                                                _currentStrategy = StrategyType.NONE;
        /// <summary>
        /// Non-null only between StartTutorialStrategy and the next DeactivateCurrentStrategy.
        /// </summary>
        private                 IntroductoryModuleManager                                   _introductoryModule;
        /// <summary>
        /// Passed to the LEARN and SIMULATE strategies when they activate.
        /// </summary>
        private                 PortfolioVO                                                 _masterPortfolioVO;

        public void Initialize(IGameStateController p_gameStateController)
        {
            InitializeGenericCanvas();
            InitializeMasterPortfolioVO();
            InitializeViews(p_gameStateController);
            InitializeStrategies();
            InitializePastPerformance();
        }

        public void OnUpdate()
        {
            // BASIC_KNOWLEDGE has no table entry, so indexing it would throw KeyNotFoundException;
            // the tutorial is updated through _introductoryModule on the next line instead.
            if(_currentMode != ModeType.NONE && _currentStrategy != StrategyType.BASIC_KNOWLEDGE) 
            {
                _dictStrategies[_currentMode][_currentStrategy].AUpdate();
            }
            
            _introductoryModule?.AUpdate();

            if(_pastPerformance.gameObject.activeSelf) 
            {
                _pastPerformance.AUpdate();
            }
        }

        public void DeactivateCurrentStrategy(ContentType? p_contentType = null)
        {
            _genericCanvas.HideGridDisplay();
            _genericCanvas.ActivateSwitchFormButton(false);
            _genericCanvas.HideLabExperimentTitle();

            // The shared view parent is handed to the module in StartTutorialStrategy, so it is
            // moved back under this object first. Destroying a GameObject also destroys its
            // children, so the views would be lost if they were still under the module.
            if (_introductoryModule != null)
            {
                _viewParent.transform.parent = transform;
                _introductoryModule.Deactivate();
                Destroy(_introductoryModule.gameObject);
                _introductoryModule = null;
            }

            var l_deactivateCurrentStrategy = false;
            // For EXPERIMENT, only the LEARN experiment entry (strategy NONE) is deactivated.
            // Otherwise any table strategy is deactivated except NONE and BASIC_KNOWLEDGE. For
            // example, LEARN/MOMENTUM is deactivated with no content type but not when the content
            // type is EXPERIMENT.
            if (p_contentType != null && p_contentType == ContentType.EXPERIMENT)
            {
                if (_currentMode != ModeType.NONE && _currentStrategy == StrategyType.NONE)
                {
                    l_deactivateCurrentStrategy = true;
                }
            }
            else
            {
                if (_currentMode != ModeType.NONE && _currentStrategy != StrategyType.NONE && _currentStrategy != StrategyType.BASIC_KNOWLEDGE)
                {
                    l_deactivateCurrentStrategy = true;
                }
            }


            if (l_deactivateCurrentStrategy)
            {
                _dictStrategies[_currentMode][_currentStrategy].Deactivate();
            }
        }

        public bool IsStrategyActive(ModeType p_modeType, StrategyType p_strategyType)
        {
            if(p_modeType != ModeType.NONE && p_strategyType != StrategyType.NONE)
            {
                // The tutorial is reported active without checking the module. A NONE strategy
                // returns false even for the experiment entry. A pair missing from the table, such
                // as COMPETE/MOMENTUM, throws KeyNotFoundException.
                if(p_modeType == ModeType.LEARN && p_strategyType == StrategyType.BASIC_KNOWLEDGE)
                {
                    return true;
                }
                                
                return _dictStrategies[p_modeType][p_strategyType].isActive;
            }
            return false;
        }

        public void StartStrategy(ModeType p_modeType, StrategyType p_strategyType, int p_level = 0, bool p_inputsEnabled = true, Action p_callbackOnEnter = null, Action<bool> p_callbackOnFinish = null, Action p_callbackNextContent = null, bool p_animated = true, Action p_onStartStrategyFinish = null)
        {
            // The loading indicator is started here; nothing in this method stops it.
            PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO);
            
            // Started in sight (p_animated), the background fades to the mode's colour; at the
            // game's start it is set at once.
            CameraManager.instance.SetBackgroundColorByMode(p_modeType, p_animated);

            // Both fields are set before the lookups below, which index the table through them,
            // and later calls act on this pair.
            _currentMode     = p_modeType;
            _currentStrategy = p_strategyType;

            object[] l_arrayInitArgs = null;

            // LEARN receives the master portfolio and p_level, SIMULATE receives only the
            // portfolio, and COMPETE receives null arguments; p_level matters only for LEARN.
            switch (p_modeType)
            {
                case ModeType.LEARN:
                    l_arrayInitArgs = new object[] { _masterPortfolioVO, p_level };
                    break;
                case ModeType.SIMULATE:
                    l_arrayInitArgs = new object[] { _masterPortfolioVO };
                    break;
                case ModeType.COMPETE:
                    break;
            }

            // The handlers are assigned with =, so each start replaces the callbacks left on this
            // instance by an earlier start. On entering, p_callbackOnEnter runs before
            // p_onStartStrategyFinish.
            _dictStrategies[_currentMode][_currentStrategy].onChangeView      = (View.ViewType p_view) => { onStrategyChangeView?.Invoke(p_view); };
            _dictStrategies[_currentMode][_currentStrategy].onEnterStrategy   = () =>
            {
                p_callbackOnEnter?.Invoke();
                p_onStartStrategyFinish?.Invoke();
            };
            _dictStrategies[_currentMode][_currentStrategy].onFinishStrategy  = (bool p_completed) =>
            {
                p_callbackOnFinish?.Invoke(p_completed);
            };
            _dictStrategies[_currentMode][_currentStrategy].onNextContent     = p_callbackNextContent;
            if (_currentMode == ModeType.COMPETE && _currentStrategy == StrategyType.PORTFOLIO_VIEWER)
            {
                (_dictStrategies[_currentMode][_currentStrategy] as PortfolioViewerApplyStrategy).onStartChangePortfolioLevel  = () =>
                {
                    onCompeteStartChangePortfolioLevel?.Invoke();
                };
                (_dictStrategies[_currentMode][_currentStrategy] as PortfolioViewerApplyStrategy).onFinishChangePortfolioLevel = () =>
                {
                    onCompeteFinishChangePortfolioLevel?.Invoke();
                };
            }

            // All callbacks are attached before Activate, so they are in place as soon as the
            // strategy runs; inputs are set only after activation.
            _dictStrategies[_currentMode][_currentStrategy].Activate(_dictViews, _genericCanvas, l_arrayInitArgs);
            _dictStrategies[_currentMode][_currentStrategy].EnableInputs(p_inputsEnabled);
        }

        public void StartTutorialStrategy(bool p_inputsEnabled, Action p_callbackOnEnter = null, Action p_callbackOnFinish = null)
        {
            _currentMode = ModeType.LEARN;
            _currentStrategy = StrategyType.BASIC_KNOWLEDGE;

            // The tutorial module is created from the prefab on each start and parented to this
            // object.
            _introductoryModule                         = Instantiate(introductoryModePrefab, Vector3.zero, new Quaternion(0, 0, 0, 0)).GetComponent<IntroductoryModuleManager>();
            _introductoryModule.transform.parent        = transform;
            // Closing or finishing the tutorial clears both onFinishTutorial and onCloseTutorial;
            // onFinishTutorialFromHub is left in place.
            _introductoryModule.onCloseTutorial         += () =>
            {
                _introductoryModule.onFinishTutorial    = null;
                _introductoryModule.onCloseTutorial     = null;
            };
            _introductoryModule.onEnterTutorial         = () =>
            {
                p_callbackOnEnter?.Invoke();
            };
            _introductoryModule.onFinishTutorial        += () =>
            {
                _introductoryModule.onFinishTutorial    = null;
                _introductoryModule.onCloseTutorial     = null;
            };
            // Only the hub-finish route reaches the caller's finish callback.
            _introductoryModule.onFinishTutorialFromHub += () =>
            {
                p_callbackOnFinish?.Invoke();
            };

            // The module stays inactive while it is initialized and its inputs are set, and
            // becomes active only after that. The background colour is set instantly.
            _introductoryModule.gameObject.SetActive(false);

            CameraManager.instance.SetBackgroundColorByMode(ModeType.LEARN, false);
            // The shared views and their parent are lent to the module; DeactivateCurrentStrategy
            // takes the parent back.
            _introductoryModule.Initialize(_dictViews, _viewParent.transform, null, true);
            _introductoryModule.EnableInputs(p_inputsEnabled);

            _introductoryModule.gameObject.SetActive(true);
            CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in);
        }

        public void StartExperimentStrategy(int p_level = 0, bool p_inputsEnabled = true, Action p_callbackOnEnter = null, Action<bool> p_callbackOnFinish = null, Action p_callbackNextContent = null)
        {
            // Runs the LEARN entry stored under StrategyType.NONE, which is the
            // ExperimentStrategy.
            StartStrategy(ModeType.LEARN, StrategyType.NONE, p_level, true, p_callbackOnEnter, p_callbackOnFinish, p_callbackNextContent);
        }

        public void ShowLabExperimentTitle(string p_title)
        {
            _genericCanvas.ShowLabExperimentTitle(p_title);
        }

        public void ChangeCompetePortfolioLevel(string p_portfolioId, Action p_callbackFinish = null, Action p_callbackFailed = null)
        {
            // The request works only in COMPETE and always goes to the PORTFOLIO_VIEWER entry. In
            // any other mode the failure callback runs at once.
            if (_currentMode == ModeType.COMPETE)
            {
                (_dictStrategies[_currentMode][StrategyType.PORTFOLIO_VIEWER] as PortfolioViewerApplyStrategy).ChangePortfolioLevel(p_portfolioId, p_callbackFinish, p_callbackFailed);
            }
            else
            {
                p_callbackFailed?.Invoke();
            }
        }

        public void CreateNewPortfolioLevel(StrategyType p_strategyType)
        {
            // Outside COMPETE the request is ignored without any callback; CreateNewStrategyLevel
            // below behaves the same way.
            if (_currentMode != ModeType.COMPETE)
            {
                return;
            }

            (_dictStrategies[_currentMode][StrategyType.PORTFOLIO_VIEWER] as PortfolioViewerApplyStrategy).CreateNewSubPortfolioLevel(p_strategyType);
        }

        public void CreateNewStrategyLevel()
        {
            if(_currentMode != ModeType.COMPETE)
            {
                return;
            }

            (_dictStrategies[_currentMode][StrategyType.PORTFOLIO_VIEWER] as PortfolioViewerApplyStrategy).CreateNewStrategyLevel();
        }

        public void EnableInputs(bool p_value)
        {
            // The tutorial is routed to the module. A NONE strategy falls through, so the
            // experiment strategy's inputs are not toggled here.
            if(_currentMode != ModeType.NONE && _currentStrategy != StrategyType.NONE)
            {
                if (_currentMode == ModeType.LEARN && _currentStrategy == StrategyType.BASIC_KNOWLEDGE)
                {
                    _introductoryModule?.EnableInputs(p_value);
                }
                else
                {
                    _dictStrategies[_currentMode][_currentStrategy].EnableInputs(p_value);
                }
            }
        }

        private void ActivatePastPerformanceScreen(StrategyType p_strategy, int p_riskTolerance, Action p_callbackFinish)
        {
            // The current strategy's view is hidden while the screen is open.
            // PastPerformance_OnFinishClose shows the view again for whatever pair is current when
            // the screen closes.
            _dictStrategies[_currentMode][_currentStrategy].EnableCurrentView(false);

            _pastPerformance.onFinishOpenPastPerformanceScreen  = p_callbackFinish;
            _pastPerformance.onFinishClosePastPerformanceScreen = PastPerformance_OnFinishClose;
            _pastPerformance.Activate(p_strategy);
        }

        private void InitializePastPerformance()
        {
            _pastPerformance.Initialize();
            _pastPerformance.onDone += PastPerformance_OnDone;
        }

        private void InitializeViews(IGameStateController p_gameStateController)
        {
            // All views are spawned under a dedicated "View" object at the local origin, so the
            // tutorial can borrow them as one subtree.
            _viewParent = new GameObject("View");
            _viewParent.transform.SetParent(transform);
            _viewParent.transform.localPosition = Vector3.zero;

            _dictViews = new Dictionary<View.ViewType, View>();
            for (int i = 0; i < _arrayViews.Length; i++)
            {
                PoolManager.PoolType l_poolType = PoolManager.PoolType.FRONT_VIEW;
                switch (_arrayViews[i])
                {
                    case View.ViewType.FRONT_VIEW:
                        break;
                    case View.ViewType.SANDBOX_VIEW:
                        l_poolType = PoolManager.PoolType.SANDBOX_VIEW;
                        break;
                    case View.ViewType.TIME_PERSPECTIVE_VIEW:
                        l_poolType = PoolManager.PoolType.TIMEPERSPECTIVE_VIEW;
                        break;
                    case View.ViewType.GRAPH_VIEW:
                        l_poolType = PoolManager.PoolType.GRAPH_VIEW;
                        break;
                }

                var l_view = PoolManager.Instance.Spawn<View>(l_poolType, _viewParent.transform, false);

            
                // Only the front view gets the subscription container and the game state
                // controller; the other views use the parameterless AInitialize.
                if (l_poolType == PoolManager.PoolType.FRONT_VIEW)
                {
                    (l_view as FrontView).AInitialize(_competeSubscriptionScreenContainer, p_gameStateController);
                }
                else
                {
                    l_view.AInitialize();
                }

                _dictViews.Add(_arrayViews[i], l_view);
            }
        }

        private void InitializeStrategies()
        {
            _dictStrategies = new Dictionary<ModeType, Dictionary<StrategyType, Strategy>>();

            InitLearnStrategies();
            InitSimulateStrategies();
            InitCompeteStrategies();

            // Subscriptions are made only after all three modes are built, because the loop walks
            // the whole table.
            ListenStrategyEvents();
        }

        private void InitializeGenericCanvas()
        {
            _genericCanvas.Initialize();

            _genericCanvas.onShowGridDisplay += () =>
            {
                onShowGridDisplay?.Invoke();
            };

            _genericCanvas.onHideGridDisplay += () =>
            {
                onHideGridDisplay?.Invoke();
            };
        }

        private void InitializeMasterPortfolioVO()
        {
            // The master portfolio is looked up by the user's email. If none exists, a new
            // COMPETE-mode master portfolio is created with inception date CurrentDate and close
            // date DateTime.MinValue, and stored through createPortfolio.
            _masterPortfolioVO = DataManager.instance.getMasterPortfolio(BeltatoBackend.instance.UserManager.User.email);
            if (_masterPortfolioVO == null)
            {
                _masterPortfolioVO                 = new PortfolioVO();
                _masterPortfolioVO.description     = BeltatoBackend.instance.UserManager.User.email + " Master Portfolio";
                _masterPortfolioVO.inceptionDate   = BeltatoBackend.instance.CurrentDate;
                _masterPortfolioVO.closeDate       = DateTime.MinValue;
                _masterPortfolioVO.portfolioType   = PortfolioType.MASTER;
                _masterPortfolioVO.userID          = BeltatoBackend.instance.UserManager.User.email;
                _masterPortfolioVO.playMode        = ModeType.COMPETE;
                DataManager.instance.createPortfolio(_masterPortfolioVO);
            }
        }

        private void InitLearnStrategies()
        {
            _dictStrategies.Add(ModeType.LEARN, new Dictionary<StrategyType, Strategy>());

            Strategy l_strategy = new MomentumLearnStrategy();
            l_strategy.AInitialize();
            _dictStrategies[ModeType.LEARN].Add(StrategyType.MOMENTUM, l_strategy);

            l_strategy = new PairsTradingLearnStrategy();
            l_strategy.AInitialize();
            _dictStrategies[ModeType.LEARN].Add(StrategyType.PAIRS_TRADING, l_strategy);

            l_strategy = new ValueInvestingLearnStrategy();
            l_strategy.AInitialize();
            _dictStrategies[ModeType.LEARN].Add(StrategyType.VALUE_INVESTING, l_strategy);

            l_strategy = new AccrualInvestingLearnStrategy();
            l_strategy.AInitialize();
            _dictStrategies[ModeType.LEARN].Add(StrategyType.ACCRUAL, l_strategy);

            // This is the only LEARN entry under the NONE key, which StartExperimentStrategy
            // relies on.
            l_strategy = new ExperimentStrategy();
            l_strategy.AInitialize();
            _dictStrategies[ModeType.LEARN].Add(StrategyType.NONE, l_strategy);
        }

        private void InitSimulateStrategies()
        {
            _dictStrategies.Add(ModeType.SIMULATE, new Dictionary<StrategyType, Strategy>());

            // The local is typed SimulateStrategy, so every SIMULATE entry can be cast back in
            // ListenStrategyEvents.
            SimulateStrategy l_stratregy = new MomentumSimulateStrategy();
            l_stratregy.AInitialize();
            _dictStrategies[ModeType.SIMULATE].Add(StrategyType.MOMENTUM, l_stratregy);

            l_stratregy = new PairsTradingSimulateStrategy();
            l_stratregy.AInitialize();
            _dictStrategies[ModeType.SIMULATE].Add(StrategyType.PAIRS_TRADING, l_stratregy);

            l_stratregy = new ValueInvestingSimulateStrategy();
            l_stratregy.AInitialize();
            _dictStrategies[ModeType.SIMULATE].Add(StrategyType.VALUE_INVESTING, l_stratregy);
            
            l_stratregy = new AccrualInvestingSimulateStrategy();
            l_stratregy.AInitialize();
            _dictStrategies[ModeType.SIMULATE].Add(StrategyType.ACCRUAL, l_stratregy);

            l_stratregy = new FreeformSimulateStrategy();
            l_stratregy.AInitialize();
            _dictStrategies[ModeType.SIMULATE].Add(StrategyType.AD_HOC, l_stratregy);
        }

        private void InitCompeteStrategies()
        {
            _dictStrategies.Add(ModeType.COMPETE, new Dictionary<StrategyType, Strategy>());

            // COMPETE holds only PORTFOLIO_VIEWER, the entry that every compete portfolio method
            // indexes.
            Strategy l_stratregy = new PortfolioViewerApplyStrategy();
            l_stratregy.AInitialize();
            _dictStrategies[ModeType.COMPETE].Add(StrategyType.PORTFOLIO_VIEWER, l_stratregy);
        }

        private void ListenStrategyEvents()
        {
            foreach(KeyValuePair<ModeType, Dictionary<StrategyType, Strategy>> l_modePair in _dictStrategies)
            {
                foreach(KeyValuePair<StrategyType, Strategy> l_strategyPair in l_modePair.Value)
                {
                    // Only SIMULATE strategies are subscribed, to their reset event.
                    if (l_modePair.Key == ModeType.SIMULATE)
                    {
                        (l_strategyPair.Value as SimulateStrategy).onResetStrategy += SimulateStrategy_OnResetStrategy;
                    }
                }
            }
        }

        private void SimulateStrategy_OnResetStrategy(StrategyType p_strategyType)
        {
            // A reset restarts the strategy at level 0 with inputs enabled and no caller
            // callbacks. The enter and finish handlers from the earlier start are replaced by ones
            // that call nothing, and onNextContent becomes null.
            StartStrategy(ModeType.SIMULATE, p_strategyType, 0, true);
        }

        private void FrontView_OnRequestShowPastPerformance(StrategyType p_strategy, int p_riskTolerance, Action p_callbackFinish)
        {
            ActivatePastPerformanceScreen(p_strategy, p_riskTolerance, p_callbackFinish);
        }

        /// <summary>
        /// The normalized risk tolerance from the screen is passed to the front view's compete
        /// portfolio card.
        /// </summary>
        private void PastPerformance_OnDone(float p_normalizedRiskTolerance)
        {
            (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetCompeteCreatePortfolioInfoCardToleranceRisk(p_normalizedRiskTolerance);
        }

        private void PastPerformance_OnFinishClose()
        {
            _dictStrategies[_currentMode][_currentStrategy].EnableCurrentView();
        }
    }
}
