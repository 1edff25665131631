/*
 * Shows simulated past-performance portfolios for a strategy as a risk-versus-return plot and lets
 * the player choose a risk tolerance. Initialize runs once: it hides the screen, wires the Done
 * button and the slider, and spawns the pooled info card. Activate resets the slider to Medium and
 * requests the simulation from the backend. Each returned portfolio becomes a pooled
 * PastPerformanceBO shown in a SimpleView. The slider picks which risk band is highlighted,
 * tapping a portfolio moves the slider to its band and opens its card, and Done tears everything
 * down and reports the slider's normalized value.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;
using Beltato.Static;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    public class PastPerformanceScreen : MonoBehaviour
    {
        [Header("Slide In / Out")]
        [SerializeField]
        private Image _dimmedBackground;

        [Header("UI Elements")]
        [SerializeField]
        private RectTransform _pastPerformancePanel;
        [SerializeField]
        private Button _doneButton;
        [Header("Risk Slider")]
        [SerializeField]
        private Slider _riskSlider;

        [Space(10)]
        [SerializeField]
        private Text _riskText;

        /// <summary>
        /// Together with _maxMediumValue, this bound splits a portfolio's riskValue into Low,
        /// Medium and High bands, used both for highlighting and for choosing the slider value on
        /// tap.
        /// </summary>
        [SerializeField]
        private float _minMediumValue = 0.25f;
        [SerializeField]
        private float _maxMediumValue = 0.75f;
        /// <summary>
        /// Indexed by the slider's whole-number value, so the slider's range must stay within this
        /// array's length; the same holds for _explanationValues.
        /// </summary>
        [SerializeField]
        private string[] _riskValues = new []{"Low", "Medium", "High"};

        [Space(10)]
        [SerializeField]
        private Text _explanationText;
        [SerializeField, Multiline]
        private string[] _explanationValues = new []{"Low Explanation", "Medium Explanation", "High Explanation"};

        [Header("Portfolios")]
        [SerializeField]
        private float _defaultScale = 0.8f;
        [SerializeField]
        private Color _defaultColor = new Color(0.733f, 0.815f, 0.917f, 0.25f);

        [Space(10)]
        [SerializeField]
        private float _highligthedScale = 0.8f;
        [SerializeField]
        private Color _highlightedColor = new Color(0.733f, 0.815f, 0.917f);

        [Space(10)]
        [SerializeField]
        private float _selectedScale = 1.6f;
        [SerializeField]
        private Color _selectedColor = Color.white;

        private List<Canvas> _canvasObjectsToSlide;
        /// <summary>
        /// Pooled plot objects for the current simulation: filled by CreateBusinessObjects, emptied
        /// on despawn and set to null on Deactivate.
        /// </summary>
        private List<SimpleBusinessObject> _listPastPerformanceBO;
        private StrategyType _currentStrategy;
        private SimplePastPerformanceInfoCard _simplePastPerformanceInfoCard;
        private SimpleView _simpleView;

        /// <summary>
        /// Receives the slider's normalized value when the screen closes.
        /// </summary>
        public Action<float> onDone;
        public Action onFinishOpenPastPerformanceScreen;
        public Action onFinishClosePastPerformanceScreen;

        #region Initialization
        public void Initialize()
        {           
            // The screen starts hidden until Activate shows it.
            gameObject.SetActive(false);

            _doneButton.onClick.AddListener(HandlerDoneButtonClick);
            _riskSlider.onValueChanged.AddListener(HandlerRiskSliderValueChanged);
            _dimmedBackground.gameObject.SetActive(false);

            // The info card is spawned once here and kept for the screen's lifetime, unlike the
            // plot, which is rebuilt on every Activate.
            InitializePastPerformanceInfoCard();
        }

        public void Activate(StrategyType p_currentStrategy)
        {            
            gameObject.SetActive(true);

            _currentStrategy = p_currentStrategy;
            // Resetting through SetRiskToleranceSliderValue also refreshes the texts when the
            // slider already sits at Medium.
            SetRiskToleranceSliderValue((int)PostLoginGameScene.RiskTolerance.Medium);

            // Clears any plot left from an earlier activation before the new request starts.
            DespawnSimpleView();
            RefreshStart(delegate(List<UserPerformanceVO> p_listUserPerformanceVO) 
            {
                // The response can arrive after Done has closed the screen; then nothing is built,
                // and Deactivate has already stopped the loading indicator.
                if (!gameObject.activeSelf)
                    return;
                InitializeSimpleView(p_listUserPerformanceVO);
                // Applied once the objects exist, because the slider reset earlier in Activate
                // found no objects to colour.
                UpdateBusinessObjectsVizualization();
                RefreshStop();
                onFinishOpenPastPerformanceScreen?.Invoke();
            });
        }

        /// <summary>
        /// This is not a Unity message, so the owner must call it each frame to drive the plot's
        /// OnUpdate.
        /// </summary>
        public void AUpdate()
        {
            if(_simpleView != null)
                _simpleView.OnUpdate();
        }

        private void Deactivate()
        {
            // The loading indicator stops and the pooled objects return before onDone and
            // onFinishClosePastPerformanceScreen run.
            gameObject.SetActive(false);

            RefreshStop();
            DespawnSimpleView();
            // With the list null, later slider changes skip the loop in
            // UpdateBusinessObjectsVizualization.
            _listPastPerformanceBO = null;
            // normalizedValue maps the slider into 0 to 1; for example, a slider spanning 0 to 2
            // set to 1 reports 0.5.
            onDone?.Invoke(_riskSlider.normalizedValue);
            onFinishClosePastPerformanceScreen?.Invoke();
        }

        private void EnableSimpleCardInputEvents(bool p_enabled)
        {
            // Needs a spawned view; it is only called from the info card's open and close events.
            _simpleView.EnableSimpleCardInputEvents(p_enabled);
        }

        private void InitializeSimpleView(List<UserPerformanceVO> p_listUserPerformanceVO)
        {
            DespawnSimpleView();
            // The objects must exist before CreateSimpleView, which hands _listPastPerformanceBO
            // to the view.
            CreateBusinessObjects(p_listUserPerformanceVO);
            CreateSimpleView();
            InitializeDimmedBackground();
        }

        private void CreateSimpleView()
        {
            _simpleView = PoolManager.Instance.Spawn<SimpleView>(PoolManager.PoolType.SIMPLE_VIEW, null);
            _simpleView.gameObject.SetActive(true);

            // Risk is plotted on the x axis and return on the y axis.
            _simpleView.Initialize(
                p_listSimpleBO: _listPastPerformanceBO,
                p_cardOffsetLeftTop: new Vector2(0, 0.1f),
                p_cardOffsetRightBottom: new Vector2(0, 0.1f),
                p_xAxisValueType: Card.AxisValueType.RISK,
                p_yAxisValueType: Card.AxisValueType.RETURN
            );

            ListenSimpleViewEvents();
        }

        private void ListenSimpleViewEvents()
        {
            // A direct tap and a pick through the view's object selector both go to the same
            // handler.
            _simpleView.onTapSimpleBusinessObject += (p_simpleBO) => HandlerBusinessObjectButtonPress(p_simpleBO);
            _simpleView.onBusinessObjectSelectorSelectBusinessObject += (p_simpleBOType, p_selectedSimpleBO, p_listBusinessObjectInstances) => HandlerBusinessObjectButtonPress(p_selectedSimpleBO);
        }

        private void HandlerBusinessObjectButtonPress(SimpleBusinessObject p_businessObject)
        {
            // The cast relies on every plotted object being a PastPerformanceBO, as
            // CreateBusinessObjects spawns them. The checks are strict, so with bounds 0.25 and
            // 0.75 a riskValue of 0.2 selects Low, 0.8 selects High, and 0.25 itself gives Medium.
            PastPerformanceBO bo = p_businessObject as PastPerformanceBO;

            //Portfolio is Low Risk
            if(bo.riskValue < _minMediumValue)
            {    
                SetRiskToleranceSliderValue((int)PostLoginGameScene.RiskTolerance.Low);
            }
            //Portfolio is High Risk
            else if(bo.riskValue > _maxMediumValue)
            {
                SetRiskToleranceSliderValue((int)PostLoginGameScene.RiskTolerance.High);
            }
            //Portfolio is Medium Risk
            else
            {
                SetRiskToleranceSliderValue((int)PostLoginGameScene.RiskTolerance.Medium);
            }

            // The selected look is applied after the slider change, because that change recolours
            // every object through UpdateBusinessObjectsVizualization and would otherwise
            // overwrite it.
            bo.GetShapeRenderer().material.color = _selectedColor;
            bo.SetShapeSize(Vector3.one * _selectedScale);

            // Has no effect while a card is already open.
            OpenPastPerformanceInfoCard((PastPerformanceBO)p_businessObject, _currentStrategy);
        }

        private void InitializeDimmedBackground()
        {
            // The overlay starts fully transparent and hidden until the info card's onAnimate
            // fades it in.
            Color canvasBaseColor = Color.black;
            canvasBaseColor.a = 0.0f;

            _dimmedBackground.color = canvasBaseColor;
            _dimmedBackground.gameObject.SetActive(false);
        }

        private void CreateBusinessObjects(List<UserPerformanceVO> p_statsInfoList)
        {
            _listPastPerformanceBO = new List<SimpleBusinessObject>();
            PastPerformanceBO pastPerformanceBO;
            for (int i = 0; i < p_statsInfoList.Count; ++i)
            {
                // Each object receives its performance record and a 1-based position, so the first
                // returned portfolio is 1.
                pastPerformanceBO = PoolManager.Instance.Spawn(PoolManager.PoolType.PAST_PERFORMANCE_BO, null, false, true).GetComponent<PastPerformanceBO>();
                pastPerformanceBO.AInitialize(new object[] { p_statsInfoList[i], (i + 1) });
                pastPerformanceBO.GetShapeRenderer().material.color = _defaultColor;
                pastPerformanceBO.transform.localScale = Vector3.one * _defaultScale;

                // Only z is forced to 0.9; x and y stay as spawned.
                Vector3 positionZ = pastPerformanceBO.transform.position;
                positionZ.z = 0.9f;
                pastPerformanceBO.transform.position = positionZ;

                _listPastPerformanceBO.Add(pastPerformanceBO);
            }
        }
        #endregion

        #region Despawning
        private void DespawnSimpleView()
        {
            // ClearSimpleView runs before the view goes back to the pool.
            if (_simpleView != null)
            {
                _simpleView.ClearSimpleView();
                PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_VIEW, _simpleView.gameObject);
            }

            // Skipped when the list is null, as after Deactivate, or already empty.
            if(_listPastPerformanceBO != null && _listPastPerformanceBO.Count > 0)
                DespawnBusinessObjects();

            _simpleView = null;
        }

        private void DespawnBusinessObjects()
        {
            for (int i = 0; i < _listPastPerformanceBO.Count; ++i)
            {
                _listPastPerformanceBO[i].Clear();
                PoolManager.Instance.Despawn(PoolManager.PoolType.PAST_PERFORMANCE_BO, _listPastPerformanceBO[i].gameObject);
            }
            // The list object is kept and emptied, not replaced.
            _listPastPerformanceBO.Clear();
        }
        #endregion

        #region Refresh
        private void RefreshStart(Action<List<UserPerformanceVO>> p_callbackFinish = null)
        {
            // The indicator is stopped by RefreshStop on success or by Deactivate on failure.
            PersistentStaticCanvas.instance.StartLoadingIndicator();
            // The request uses the current strategy and the signed-in user's region.
            BeltatoBackend.instance.CompeteManager.GetPastPerformanceSimulation(
                _currentStrategy,
                BeltatoBackend.instance.UserManager.User.region,
                (p_src, p_args) =>
                {
                    if (p_args.IsSuccess)
                    {
                        List<UserPerformanceVO> listUserPerformanceVO = new List<UserPerformanceVO>();
                        // Portfolios are converted in the order returned, which sets their 1-based
                        // positions in CreateBusinessObjects; userEmail is left unset here.
                        for (int i = 0; i < p_args.PastPerformanceSimulation.ListPastPerformancePortfolio.Count; i++)
                        {
                            PastPerformancePortfolioObject pastPerformancePortfolioObject = p_args.PastPerformanceSimulation.ListPastPerformancePortfolio[i];
                            UserPerformanceVO userPerformanceVO = new UserPerformanceVO();

                            //Performance
                            userPerformanceVO.portfolioMarketValue = pastPerformancePortfolioObject.Performance.MarketCap;
                            userPerformanceVO.portfolioRisk = pastPerformancePortfolioObject.Performance.Risk;
                            userPerformanceVO.portfolioCumulativeReturn = pastPerformancePortfolioObject.Performance.CumulativeReturn;
                            userPerformanceVO.portfolioPeriodicReturn = pastPerformancePortfolioObject.Performance.PeriodicReturn;
                            userPerformanceVO.portfolioGain = pastPerformancePortfolioObject.Performance.Gain;
                            userPerformanceVO.portfolioSharpeRatio = pastPerformancePortfolioObject.Performance.SharpeRatio;

                            //Benchmark
                            userPerformanceVO.benchmarkRisk = pastPerformancePortfolioObject.Benchmark.Risk;
                            userPerformanceVO.benchmarkCumulativeReturn = pastPerformancePortfolioObject.Benchmark.CumulativeReturn;
                            userPerformanceVO.benchmarkPeriodicReturn = pastPerformancePortfolioObject.Benchmark.PeriodicReturn;
                            userPerformanceVO.benchmarkGain = pastPerformancePortfolioObject.Benchmark.Gain;
                            userPerformanceVO.benchmarkSharpeRatio = pastPerformancePortfolioObject.Benchmark.SharpeRatio;
                            // The analysis end date becomes datePlayed.
                            userPerformanceVO.datePlayed = pastPerformancePortfolioObject.AnalysisEndDate;

                            listUserPerformanceVO.Add(userPerformanceVO);
                        }

                        // The callback is optional; without one, the converted list is discarded.
                        p_callbackFinish?.Invoke(listUserPerformanceVO);
                    }else{
                        // On failure the open screen is closed, which stops the loading indicator
                        // and reports onDone.
                        if (gameObject.activeSelf)
                            Deactivate();
                    }
                }
            );
        }

        private void RefreshStop()
        {
            PersistentStaticCanvas.instance.StopLoadingIndicator();
        }
        #endregion

        #region Update UI Elements
        public void SetRiskToleranceSliderValue(int p_value)
        {
            //Subscribed event wont be called
            if(_riskSlider.value == p_value)
            {
                HandlerRiskSliderValueChanged(p_value);
                return;
            }

            _riskSlider.value = p_value;
        }

        private void UpdateBusinessObjectsVizualization()
        {
            if(_listPastPerformanceBO == null)
                return;

            // The float slider value is truncated to an int and compared with the RiskTolerance
            // values.
            int selectedRisk = (int)_riskSlider.value;
            // Each object falls into one band by riskValue: at or below _minMediumValue is Low, at
            // or above _maxMediumValue is High, and anything between is Medium. Only objects whose
            // band matches the slider get the highlighted colour and scale; all others return to
            // the default. For example, with bounds 0.25 and 0.75 and the slider on High,
            // riskValue 0.9 is highlighted and 0.5 is reset.
            foreach (PastPerformanceBO pastPerformanceBO in _listPastPerformanceBO)
            {                
                //Performance is Low Risk
                if (pastPerformanceBO.riskValue <= _minMediumValue)
                {
                    if(selectedRisk == (int)PostLoginGameScene.RiskTolerance.Low)
                    {
                        pastPerformanceBO.GetShapeRenderer().material.color = _highlightedColor;
                        pastPerformanceBO.SetShapeSize(Vector3.one * _highligthedScale);
                    }else{
                        pastPerformanceBO.GetShapeRenderer().material.color = _defaultColor;
                        pastPerformanceBO.SetShapeSize(Vector3.one * _defaultScale);
                    }                    
                }
                //Performance is High Risk
                else if (pastPerformanceBO.riskValue >= _maxMediumValue)
                {
                    if(selectedRisk == (int)PostLoginGameScene.RiskTolerance.High)
                    {
                        pastPerformanceBO.GetShapeRenderer().material.color = _highlightedColor;
                        pastPerformanceBO.SetShapeSize(Vector3.one * _highligthedScale);
                    }else{
                        pastPerformanceBO.GetShapeRenderer().material.color = _defaultColor;
                        pastPerformanceBO.SetShapeSize(Vector3.one * _defaultScale);
                    }
                }
                //Performance is Medium Risk
                else
                {
                    if (selectedRisk == (int)PostLoginGameScene.RiskTolerance.Medium)
                    {
                        pastPerformanceBO.GetShapeRenderer().material.color = _highlightedColor;
                        pastPerformanceBO.SetShapeSize(Vector3.one * _highligthedScale);
                    }else{
                        pastPerformanceBO.GetShapeRenderer().material.color = _defaultColor;
                        pastPerformanceBO.SetShapeSize(Vector3.one * _defaultScale);
                    }
                }
            }
        }
        #endregion

        #region PastPerformanceInfoCard
        private void InitializePastPerformanceInfoCard()
        {
            // Spawned hidden; OpenPastPerformanceInfoCard shows it later.
            _simplePastPerformanceInfoCard = PoolManager.Instance.Spawn<SimplePastPerformanceInfoCard>(PoolManager.PoolType.SIMPLE_PAST_PERFORMANCE_INFO_CARD, null);
            _simplePastPerformanceInfoCard.EnableInfoCard(false);

            ListenPastPerformanceInfoCardEvents();
        }

        private void OpenPastPerformanceInfoCard(PastPerformanceBO p_simpleBO, StrategyType p_strategyType)
        {
            if(!_simplePastPerformanceInfoCard.GetIsOpened())
                _simplePastPerformanceInfoCard.OpenSimpleInfoCard(p_simpleBO, p_strategyType);
        }

        private void ListenPastPerformanceInfoCardEvents()
        {
            _simplePastPerformanceInfoCard.onButtonCancel += HandleOnCloseInfoCard;
            _simplePastPerformanceInfoCard.onStartOpenInfoCard += HandleOnStartOpenInfoCard;
            _simplePastPerformanceInfoCard.onFinishCloseInfoCard += HandleOnFinishCloseInfoCard;

            // Assigned with = rather than +=, so this replaces any earlier onAnimate handler.
            _simplePastPerformanceInfoCard.onAnimate = delegate(float p_value)
            {
                //Animation finished - Deactivate the dimmed background
                if(p_value == 0)
                {
                    // At 0 the overlay is hidden entirely.
                    _dimmedBackground.gameObject.SetActive(false);
                }else{
                    _dimmedBackground.gameObject.SetActive(true);
                    Color canvasBaseColor = Color.black;
                    // Alpha scales with the animation value up to 0.75: p_value 1 gives 0.75 and
                    // 0.5 gives 0.375.
                    canvasBaseColor.a = p_value * 0.75f;
                    _dimmedBackground.color = canvasBaseColor;
                }
            };
        }

        private void HandleOnCloseInfoCard()
        {
            _simplePastPerformanceInfoCard.CloseInfoCard();
        }

        private void HandleOnStartOpenInfoCard()
        {
            // The plot ignores taps while the card is open.
            EnableSimpleCardInputEvents(false);
        }

        private void HandleOnFinishCloseInfoCard()
        {
            // Plot inputs return only after the close animation finishes, not when cancel is
            // pressed.
            EnableSimpleCardInputEvents(true);
        }
        #endregion

        #region Handlers
        private void HandlerDoneButtonClick()
        {
            // Deactivate is private, so this button is the screen's own way to close.
            Deactivate();
        }

        private void HandlerRefreshSuccess(List<UserPerformanceVO> p_listUserPerformanceVO, Action p_callbackFinish)
        {
            if (p_callbackFinish != null)
            {
                p_callbackFinish();
            }
        }

        private void HandlerRiskSliderValueChanged(float p_value)
        {
            // The truncated value indexes both text arrays, so it must stay within their bounds.
            int selectedRisk = (int)p_value;
            _riskText.text = _riskValues[(int)selectedRisk];
            _explanationText.text = _explanationValues[(int)selectedRisk];
            UpdateBusinessObjectsVizualization();
        }
        #endregion

        // Adjust group panel -> SimpleView
        public void Set3DSpatialViewPositionX(float p_positionX)
        {
            // Only x changes; this needs a spawned SimpleView, so it applies only after Activate's
            // callback has built one.
            _simpleView.transform.localPosition = new Vector3(p_positionX, _simpleView.transform.localPosition.y, _simpleView.transform.localPosition.z);
        }
    }
}
