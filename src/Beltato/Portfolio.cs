/*
 * Draws one portfolio as a flat shape with text, a symbol and an optional results hint, and keeps
 * these visuals in step with per-step lists in the PortfolioSerializedData that GetPortfolioData
 * casts from the inherited _businessObjectData. AInitialize must run before the other methods. It
 * creates the tween services, clears leftover hint objects, initializes the PortfolioShape, then
 * applies colors, collider radius and type-specific layout. During playback, callers pass a step
 * index or a fractional step to ChangeShapeForStep, ChangeReturnTextByStep and UpdateToStep, which
 * index those lists. The display state is stored on the data object and SetPortfolioState turns it
 * into colors. The shader vectors _CardLocalScale, _TransformLocalPosition and
 * _TransformLocalScale are copied to the shape, its return text and any hint objects so they all
 * render with the same parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Albeza.TweenService;
using Random = UnityEngine.Random;

namespace Beltato
{
    /// <summary>
    /// Overrides the BusinessObject alpha, size, rendering and step hooks so they also reach the
    /// PortfolioShape child and the results hint objects.
    /// </summary>
    public class Portfolio : BusinessObject
    {
        /// <summary>
        /// Pairs a strategy type with the texture AdjustPortfolioByType shows as the portfolio
        /// symbol; that list is searched in order and the first matching entry wins.
        /// </summary>
        [Serializable]
        public class PortfolioStrategySymbolStruct
        {
            public StrategyType strategyType;
            public Texture strategySymbol;
        }
        /// <summary>
        /// The two _CLOSED values are not usually passed in directly: SetPortfolioState swaps
        /// ACTIVATED and SELECTED for them whenever the data's isClosed flag is set.
        /// </summary>
        public enum PortfolioState { ACTIVATED, SELECTED, DEACTIVATED, ACTIVATED_CLOSED, SELECTED_CLOSED }
        
        /// <summary>
        /// Local z offset of the results hint relative to this portfolio, applied in
        /// ShowResultHintPortfolio.
        /// </summary>
        private const float RESULTS_HINT_PORTFOLIO_OFFSET = 0.003f;
        
        [SerializeField] private GameObject _resultsHintPrefab;
        [SerializeField] private GameObject _resultsImagePrefab;
        [SerializeField] protected PortfolioShape _portfolioShape;
        [SerializeField] protected List<PortfolioStrategySymbolStruct> _listPortfolioStrategySymbols;
        [SerializeField] protected TextMesh _cashText;
        /// <summary>
        /// Gate for UpdateCacheText: while false the cash text keeps its last value, and
        /// ToggleShowCashText hides it.
        /// </summary>
        public bool showCashText { get; protected set; }
        /// <summary>
        /// Gate for UpdateSize; AInitialize resets it to false, so market-value scaling stays off
        /// until ToggleScaleWithMarketValue(true) is called.
        /// </summary>
        public bool _scaleWithMarketValue { get; protected set; }

        private ResultsHintPortfolio _resultsHintPortfolio;
        private MeshRenderer _resultsImageRenderer;
        /// <summary>
        /// Holds the whole local position, not just z. Only ShowResultHintPortfolio writes it, and
        /// HideResultHintPortfolio restores whatever was last captured.
        /// </summary>
        private Vector3 _originalZPosition;
        /// <summary>
        /// The two endpoints that SetObjectScale(float) blends between. Both are written together
        /// by SetObjectScale(Vector3).
        /// </summary>
        private Vector3 _startingScale;
        private Vector3 _overridenScale;

        /// <summary>
        /// Resting y of the cash text captured by ToggleScaleWithMarketValue; UpdateSize multiplies
        /// it by the market-value ratio.
        /// </summary>
        private float _textDistance;
        private float _textStartY;

        private ITweenService _colorTweenService;
        /// <summary>
        /// Runs the grow and shrink animations of the results hint. Each show or hide starts a new
        /// tween on it, and DestroyResultHintPortfolio cancels it.
        /// </summary>
        private ITweenService _resultsHintTweenService = null;

        public override void AInitialize(BusinessObjectSerializedData p_businessObjectData)
        {
            // Runs first so _businessObjectData is set before GetPortfolioData is used below.
            base.AInitialize(p_businessObjectData);

            _colorTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _resultsHintTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            // Must come after the hint tween service is created, because
            // DestroyResultHintPortfolio cancels that tween before removing any leftover hint and
            // image objects.
            DestroyResultHintPortfolio();
            _colorTweenService.CancelTween();
            // The shape is initialized before the calls below set its colors, renderers, texts and
            // symbol.
            _portfolioShape.Initialize();
            InitializePortfolioColorsAndRenderers();
            ChangeColliderByType();
            // Runs after the mode color is set. For MASTER, STRATEGY and STRATEGY_SUB it calls
            // SetPortfolioState, so the state color replaces the mode color on shapeRenderer.
            AdjustPortfolioByType((GetPortfolioData()).portfolioType);
            _scaleWithMarketValue = false;

            // Flattens the shape on z. UpdateSize later keeps this z scale and only changes x and
            // y.
            _portfolioShape.transform.localScale = new Vector3(1, 1, 0.001f);
            transform.localScale = new Vector3(1, 1, 1);
            // Hides the cash text and clears showCashText, so UpdateToStep leaves the text alone
            // until it is turned on again.
            ToggleShowCashText(false);
        }

        /// <summary>
        /// MASTER and other non-BLANK types enable every shape renderer. STRATEGY_SUB only shows
        /// the selection at full alpha with black number text, and BLANK enables nothing here.
        /// </summary>
        private void InitializePortfolioColorsAndRenderers()
        {
            shapeRenderer.enabled = true;
            InitializeTextsColorsAndRenderers();

            //Enable Renderers
            if ((GetPortfolioData()).portfolioType == PortfolioType.MASTER)
                _portfolioShape.EnableAllRenderers(true);
            else if ((GetPortfolioData()).portfolioType == PortfolioType.STRATEGY_SUB)
            {
                _portfolioShape.SetPortfolioSelectionAlpha(1);
                _portfolioShape.EnablePortfolioSelectionRenderer(true);
                _portfolioShape.SetNumberTextColor(new Color(0, 0, 0, 1));
            }
            else if ((GetPortfolioData()).portfolioType != PortfolioType.BLANK)
                _portfolioShape.EnableAllRenderers(true);

            //GUI Color
            switch ((GetPortfolioData()).portfolioType)
            {
                // GAME takes the LEARN mode color and SIMULATION the SIMULATE color. Every other
                // type, including MASTER and STRATEGY, takes the COMPETE color.
                case PortfolioType.GAME:
                    shapeRenderer.material.color = PortfolioColors.GetColorByMode(ModeType.LEARN);
                    break;
                case PortfolioType.SIMULATION:
                    shapeRenderer.material.color = PortfolioColors.GetColorByMode(ModeType.SIMULATE);
                    break;
                default:
                    shapeRenderer.material.color = PortfolioColors.GetColorByMode(ModeType.COMPETE);
                    break;
            }
        }

        /// <summary>
        /// The return text gets its mode-adjusted color but starts hidden.
        /// </summary>
        protected void InitializeTextsColorsAndRenderers()
        {
            Color portfolioTextColor;
            portfolioTextColor = PortfolioColors.PortfolioTextModeAdjustedColor.ColorByMode();

            //Set Colors
            _portfolioShape.SetReturnTextColor(portfolioTextColor);
            
            //Enable/Disable renderers
            _portfolioShape.EnableReturnTextRenderer(false);
        }
        
        #region Public methods
        /// <summary>
        /// The return text alpha is the product of both faders. For example, p_alpha 0.8 with
        /// _percentageTextAlpha 0.5 gives 0.4, while the shape renderers get 0.8.
        /// </summary>
        public override void SetAlpha(float p_alpha)
        {
            _portfolioShape.SetReturnTextAlpha(p_alpha * _percentageTextAlpha);
            SetShapeRendererAlpha(p_alpha);
        }

        public override void SetShapeRendererAlpha(float p_alpha)
        {
            _portfolioShape.SetAllRenderersAlpha(p_alpha);
            base.SetShapeRendererAlpha(p_alpha);
        }

        public override void SetTickerTextAlpha(float p_alpha)
        {
            base.SetTickerTextAlpha(p_alpha);
        }

        /// <summary>
        /// Overwrites every entry of listCurrentCash with the same current cash value from
        /// portfolioVO. The list length does not change, so an empty list stays empty.
        /// </summary>
        public void UpdateCurrentCash()
        {
            PortfolioSerializedData portfolioData = GetPortfolioData();
            for (int i = 0; i < portfolioData.listCurrentCash.Count; i++)
                portfolioData.listCurrentCash[i] = portfolioData.portfolioVO.getCurrentCash();
        }
        /// <summary>
        /// Shows the step's return as a whole percent: 0.1234 becomes 12.34 and displays as "12%".
        /// A negative or out-of-range step displays "0%".
        /// </summary>
        public void ChangeReturnTextByStep(int p_step)
        {
            PortfolioSerializedData portfolioData = GetPortfolioData();

            if (p_step >= 0 && p_step < portfolioData.listReturn.Count)
                _portfolioShape.SetReturnText(Mathf.RoundToInt(portfolioData.listReturn[p_step] * 100) + "%");
            else
                _portfolioShape.SetReturnText(0 + "%");
        }
        /// <summary>
        /// The generic percentage text of a business object is the return text for a portfolio.
        /// </summary>
        public override void ChangePercentageTextByStep(int p_step)
        {
            ChangeReturnTextByStep(p_step);
        }

        /// <summary>
        /// This mirrors SetAlpha: the percentage fader is multiplied by the current shape alpha.
        /// For example, 0.5 with a shape alpha of 0.8 displays 0.4.
        /// </summary>
        public override void SetPercentageTextAlpha(float p_alpha)
        {
            base.SetPercentageTextAlpha(p_alpha);
            _portfolioShape.SetReturnTextAlpha(p_alpha * GetShapeRendererAlpha());
        }

        /// <summary>
        /// Goes through SetShapeSize rather than setting the scale directly, so the return text is
        /// moved back to its unit-size position as well.
        /// </summary>
        public void ResetShapeSize()
        {
            Vector3 shapeSize = new Vector3(1, 1, shapeRenderer.transform.localScale.z);
            SetShapeSize(shapeSize, true);
        }

        /// <summary>
        /// Splits a fractional step into its two neighbouring whole steps and the fraction between
        /// them. For example, 2.25 gives 2, 3 and 0.25. A whole 3.0 gives 3, 3 and 0, and -0.5
        /// gives -1, 0 and 0.5.
        /// </summary>
        public void ChangeShapeForStep(float p_currentStep)
        {
            //Get floor and ceiled current step
            int roundedCurrentStep = Mathf.FloorToInt(p_currentStep);
            int roundedNextStep = Mathf.CeilToInt(p_currentStep);
            //Get interval
            float stepInterval = (p_currentStep - roundedCurrentStep);

            ChangeShapeForStep(roundedCurrentStep, roundedNextStep, stepInterval);
        }

        /// <summary>
        /// Size is book value divided by initial cash at the same step, blended linearly. For
        /// example, 1200/1000 = 1.2 at step 2 and 1500/1000 = 1.5 at step 3, with interval 0.25,
        /// give 1.2 + 0.3 × 0.25 = 1.275 on x and y.
        /// </summary>
        public void ChangeShapeForStep(int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
        {
            PortfolioSerializedData portfolio = GetPortfolioData();
            Vector3 finalShapeSize;

            // Only the next step is bounded here. The float overload never gives a current step
            // above the next one, so that index is covered too. Past the end of the list, the
            // shape falls back to unit tile size.
            if (portfolio.listBookValue.Count > p_roundedNextStep)
            {
                // A negative current step counts as size 0, so before the first step the shape
                // grows from nothing toward the first step's ratio.
                float bookValue = (p_roundedCurrentStep >= 0) ? portfolio.listBookValue[p_roundedCurrentStep] / GetPortfolioData().listInitialCash[p_roundedCurrentStep] : 0;
                float bookValueNext = portfolio.listBookValue[p_roundedNextStep] / GetPortfolioData().listInitialCash[p_roundedNextStep];
                float bookValueCurrentNext = bookValue + (bookValueNext - bookValue) * p_stepInterval;
                finalShapeSize = new Vector3(bookValueCurrentNext, bookValueCurrentNext, shapeRenderer.transform.localScale.z);
            }
            else
            {
                finalShapeSize = GetShapeSizeForSpatialTileForm();
            }

            SetShapeSize(finalShapeSize, true);
        }

        public void ShowResultHintPortfolio(bool p_toTheRight = true)
        {
            // Saves the full local position so HideResultHintPortfolio can put the portfolio back,
            // then moves it to local z -0.1 while the hint is open.
            _originalZPosition = transform.localPosition;
            Vector3 localPosition = transform.localPosition;
            localPosition.z = -0.1f;
            transform.localPosition = localPosition;
            
            // Each call creates fresh hint and image instances. They are parented to this
            // portfolio so they follow its transform, and DestroyResultHintPortfolio removes them.
            _resultsHintPortfolio = Instantiate(_resultsHintPrefab).GetComponent<ResultsHintPortfolio>();
            _resultsImageRenderer = Instantiate(_resultsImagePrefab).GetComponent<MeshRenderer>();
            _resultsHintPortfolio.Initialize(p_toTheRight);
            
            _resultsHintPortfolio.transform.SetParent(transform);
            _resultsImageRenderer.transform.SetParent(transform);
            
            // The hint sits slightly behind on +z, and the image sits 0.035 in front on -z.
            _resultsHintPortfolio.transform.localPosition = new Vector3(0, 0, RESULTS_HINT_PORTFOLIO_OFFSET);
            _resultsImageRenderer.transform.localPosition = Vector3.zero - Vector3.forward * 0.035f;

            // Both start invisible, with the hint scaled to 0 on x and y and the image alpha at 0,
            // so the tween below grows them from nothing.
            _resultsHintPortfolio.transform.localScale = new Vector3(0, 0, 1);
            _resultsImageRenderer.material.color = new Color(_resultsImageRenderer.material.color.r, _resultsImageRenderer.material.color.g, _resultsImageRenderer.material.color.b, 0);

            _resultsHintPortfolio.textRenderer.material.color = Color.black;
            
            // The strategy symbol is hidden while the hint is shown; HideResultHintPortfolio turns
            // it back on.
            _portfolioShape.EnablePortfolioSymbolImageRenderer(false);

            if (_resultsHintPortfolio != null)
            {
                // Copies the shape's current shader scale and this transform's position onto the
                // new objects, so they match the shape from their first rendered frame.
                _resultsHintPortfolio.UpdateGraphicsRenderingTransformLocalPosition(transform.localPosition);
                _resultsHintPortfolio.UpdateGraphicsRenderingCardLocalScale(shapeRenderer.material.GetVector("_CardLocalScale"));
            }
            _resultsImageRenderer.material.SetVector("_CardLocalScale", shapeRenderer.material.GetVector("_CardLocalScale"));
            _resultsImageRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, 1));
            _resultsImageRenderer.material.SetVector("_TransformLocalScale", new Vector4(_resultsImageRenderer.transform.localScale.x, _resultsImageRenderer.transform.localScale.y, _resultsImageRenderer.transform.localScale.z, 1));
            
            // The elastic tween scales the hint from 0 to 1 over 0.6 seconds. Image alpha rises
            // 1.6 times faster and is clamped, so v = 0.5 gives 0.8, full opacity is reached at v
            // = 0.625, and elastic overshoot above 1 only affects the scale.
            _resultsHintTweenService.StartNewTween(0, 1, 0.6f,
                EaseType.ELASTIC_OUT,
                (float p_value)=>
                {
                    _resultsHintPortfolio.transform.localScale = new Vector3(p_value, p_value, 1);
                    _resultsImageRenderer.material.color = new Color(_resultsImageRenderer.material.color.r,
                        _resultsImageRenderer.material.color.g, _resultsImageRenderer.material.color.b,
                        Mathf.Clamp(p_value * 1.6f, 0, 1));
                });
        }
        
        /// <summary>
        /// Hiding does not destroy anything. The image is switched off at once, while the hint
        /// shrinks from 1 to 0 over 0.6 seconds. The selection alpha follows the same curve and
        /// ends at 0.
        /// </summary>
        public void HideResultHintPortfolio()
        {
            transform.localPosition = _originalZPosition;
            
            _portfolioShape.EnablePortfolioSymbolImageRenderer(true);
            if (_resultsImageRenderer != null)
            {
                _resultsImageRenderer.enabled = false;
            }

            _resultsHintTweenService.StartNewTween(1, 0, 0.6f,
                EaseType.QUAD_IN,
                (float p_value) =>
                {
                    // Guarded because DestroyResultHintPortfolio can null the hint while this
                    // tween is still running.
                    if (_resultsHintPortfolio != null)
                        _resultsHintPortfolio.transform.localScale = new Vector3(p_value, p_value, 1);
                    _portfolioShape.SetPortfolioSelectionAlpha(p_value);
                });
        }

        public void DestroyResultHintPortfolio()
        {
            // The tween is cancelled first so a running show or hide callback stops writing to
            // objects about to be destroyed. Afterwards the fields are nulled, so the null checks
            // elsewhere skip them.
            _resultsHintTweenService.CancelTween();
            if (_resultsHintPortfolio != null)
            {
                Destroy(_resultsHintPortfolio.gameObject);
                _resultsHintPortfolio = null;
            }

            if (_resultsImageRenderer != null)
            {
                Destroy(_resultsImageRenderer.gameObject);
                _resultsImageRenderer = null;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Needs a SphereCollider on this GameObject. STRATEGY_SUB gets the largest radius (0.55),
        /// MASTER the smallest (0.45), and every other type 0.5.
        /// </summary>
        private void ChangeColliderByType()
        {
            switch (GetPortfolioData().portfolioType)
            {
                case PortfolioType.STRATEGY_SUB:
                    GetComponent<SphereCollider>().radius = 0.55f;
                    break;
                case PortfolioType.MASTER:
                    GetComponent<SphereCollider>().radius = 0.45f;
                    break;
                default:
                    GetComponent<SphereCollider>().radius = 0.5f; 
                    break;
            }
           
        }

        #endregion

        #region GraphicsRendering

        
        public override void ResetGraphicsRendering()
        {
            base.ResetGraphicsRendering();

            // Resets propagate to the shape and to the hint if one exists.
            _portfolioShape.ResetGraphicsRendering();

            if (_resultsHintPortfolio != null)
                _resultsHintPortfolio.ResetGraphicsRendering();
            
            // The results image has no reset method of its own, so its _CardLocalScale vector is
            // overwritten directly with a fixed large value.
            if (_resultsImageRenderer != null)
                _resultsImageRenderer.material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
        }

        /// <summary>
        /// With no position given, the current transform.localPosition is sent to every part.
        /// </summary>
        public override void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
        {
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            UpdateGraphicsRenderingTransformLocalPosition();
        }

        public override void UpdateGraphicsRendering(Vector3 p_localPosition, Vector3 p_cardLocalScale)
        {
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
        }

        public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            // All work is skipped when the value matches what the shape's material already holds,
            // and Unity's Vector4 equality is approximate. Because of this, the sub-parts are only
            // refreshed when the shape itself changes.
            if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1) != shapeRenderer.material.GetVector("_CardLocalScale"))
            {
                base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);

                _portfolioShape.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
                _portfolioShape.UpdateReturnTextGraphicsRenderingCardLocalScale(p_cardLocalScale);

                if (_resultsHintPortfolio != null)
                    _resultsHintPortfolio.UpdateGraphicsRenderingCardLocalScale(new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
                
                if (_resultsImageRenderer != null)
                    _resultsImageRenderer.material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
            }
        }

        /// <summary>
        /// The image receives both this portfolio's local position and its own local scale, since
        /// both are shader parameters on its material.
        /// </summary>
        public override void UpdateGraphicsRenderingTransformLocalPosition()
        {
            base.UpdateGraphicsRenderingTransformLocalPosition();

            _portfolioShape.UpdateGraphicsRenderingLocalPosition(transform.localPosition);
            _portfolioShape.UpdateReturnTextGraphicsRenderingLocalPosition(transform.localPosition);
            
            if (_resultsHintPortfolio != null)
                _resultsHintPortfolio.UpdateGraphicsRenderingTransformLocalPosition(transform.localPosition);
            if (_resultsImageRenderer != null)
            {
                _resultsImageRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, 1));
                _resultsImageRenderer.material.SetVector("_TransformLocalScale", new Vector4(_resultsImageRenderer.transform.localScale.x, _resultsImageRenderer.transform.localScale.y, _resultsImageRenderer.transform.localScale.z, 1));
            }
        }

        public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
        {
            // p_localPosition is treated as an offset added to this transform's position. For
            // example, position (1,0,0) plus offset (0,0.5,0) sends (1,0.5,0) to the base, shape,
            // return text and image. The hint receives the position without the offset.
            base.UpdateGraphicsRenderingTransformLocalPosition(transform.localPosition + p_localPosition);
            
            _portfolioShape.UpdateGraphicsRenderingLocalPosition(transform.localPosition + p_localPosition);
            _portfolioShape.UpdateReturnTextGraphicsRenderingLocalPosition(transform.localPosition + p_localPosition);
            
            if (_resultsHintPortfolio != null)
                _resultsHintPortfolio.UpdateGraphicsRenderingTransformLocalPosition(transform.localPosition);
            if (_resultsImageRenderer != null)
            {
                _resultsImageRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + p_localPosition.x, transform.localPosition.y + p_localPosition.y, transform.localPosition.z + p_localPosition.z, 1));
                _resultsImageRenderer.material.SetVector("_TransformLocalScale", new Vector4(_resultsImageRenderer.transform.localScale.x, _resultsImageRenderer.transform.localScale.y, _resultsImageRenderer.transform.localScale.z, 1));
            }
        }
        
        #endregion

        #region Override

        /// <summary>
        /// Sets a uniform x and y size and keeps z. It needs a BoxCollider when p_updateColliders
        /// is true. Unlike SetShapeSize, it does not move the return text.
        /// </summary>
        public void SetCompeteShapeSize(float p_size, bool p_updateColliders)
        {
            shapeRenderer.transform.localScale = new Vector3(p_size, p_size, shapeRenderer.transform.localScale.z);;

            if (p_updateColliders)
            {
                GetComponent<BoxCollider>().size = new Vector3(p_size, p_size, shapeRenderer.transform.localScale.z);
            }
        }

        /// <summary>
        /// The return text is placed at a fixed fraction of the shape's size. For example, scale
        /// (2,2,z) puts it at local (0.68,0.52,0).
        /// </summary>
        public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders)
        {
            shapeRenderer.transform.localScale = p_shapeSize;

            _portfolioShape.SetReturnLocalPosition(new Vector3(0.34f * shapeRenderer.transform.localScale.x, 0.26f * shapeRenderer.transform.localScale.y, 0));
        }

        /// <summary>
        /// This is the same ratio as ChangeShapeForStep but without blending or bounds checks.
        /// p_currentStep must be a valid index into both listBookValue and listInitialCash.
        /// </summary>
        public Vector3 GetShapeSizeForSpatialPointForm(int p_currentStep)
        {
            PortfolioSerializedData portfolio = GetPortfolioData();

            float bookValue = portfolio.listBookValue[p_currentStep] / portfolio.listInitialCash[p_currentStep];
            return new Vector3(bookValue, bookValue, shapeRenderer.transform.localScale.z);
        }

        /// <summary>
        /// The tile form always has unit x and y and keeps the current z.
        /// </summary>
        public Vector3 GetShapeSizeForSpatialTileForm()
        {
            return new Vector3(1, 1, shapeRenderer.transform.localScale.z);
        }

        public void UpdatePortfolioNumber(int p_number)
        {
            _portfolioShape.SetNumberText(p_number.ToString());
        }
        /// <summary>
        /// A negative step leaves the number text unchanged. Any other step must be inside
        /// listSubPortfolioNumber.
        /// </summary>
        public void UpdatePortfolioNumberForStep(int p_step)
        {
            if (p_step < 0)
                return;
            
            _portfolioShape.SetNumberText(GetPortfolioData().listSubPortfolioNumber[p_step].ToString());
        }

        private void Update()
        {
        }

        #endregion
        
        public void AdjustPortfolioByType(PortfolioType p_type)
        {
            // A STRATEGY_SUB flagged showAsStrategyPortfolio is laid out as a STRATEGY. GetZOffset
            // applies the same substitution.
            PortfolioType type = p_type;
            if (type == PortfolioType.STRATEGY_SUB && GetPortfolioData().showAsStrategyPortfolio)
                type = PortfolioType.STRATEGY;

            //Strategy Symbol
            if (GetPortfolioData().showAsStrategyPortfolio || GetPortfolioData().portfolioType == PortfolioType.STRATEGY || GetPortfolioData().portfolioType == PortfolioType.SIMULATION 
                || GetPortfolioData().portfolioType == PortfolioType.GAME || GetPortfolioData().portfolioType == PortfolioType.COMPETITION)
            {
                var invest = GetPortfolioData().investmentStrategy;
                for (int i = 0; i < _listPortfolioStrategySymbols.Count; ++i)
                {
                    if (_listPortfolioStrategySymbols[i].strategyType == invest)
                    {
                        _portfolioShape.SetPortfolioSymbolImageTexture(_listPortfolioStrategySymbols[i].strategySymbol);
                        break;
                    }
                }

            }

            switch (type)
            {
                case PortfolioType.MASTER:
                    _portfolioShape.SetPortfolioNameText("MASTER");
                    _portfolioShape.SetPortfolioNameTextActive(true);
                    _portfolioShape.SetNumberTextActive(false);
                    _portfolioShape.SetPortfolioSymbolImageActive(false);
                    SetCompeteShapeSize(1, true);
                    // Reapplies the stored state so its colors and selection override the mode
                    // color set during initialization.
                    SetPortfolioState(GetPortfolioData().currentState);
                    break;
                case PortfolioType.STRATEGY:
                    _portfolioShape.SetPortfolioSymbolImageActive(GetPortfolioData().investmentStrategy != StrategyType.NONE);
                    _portfolioShape.SetPortfolioNameTextActive(false);
                    _portfolioShape.SetNumberTextActive(false);
                    SetCompeteShapeSize(1, true);
                    SetPortfolioState(GetPortfolioData().currentState);
                    break;
                case PortfolioType.STRATEGY_SUB:
                    _portfolioShape.SetNumberTextActive(true);
                    _portfolioShape.SetPortfolioNameTextActive(false);
                    _portfolioShape.SetPortfolioSymbolImageActive(false);
                    SetCompeteShapeSize(1, true);
                    SetPortfolioState(GetPortfolioData().currentState);
                    break;
                // COMPETITION always shows the symbol. It does not change size or state.
                case PortfolioType.COMPETITION:
                    _portfolioShape.SetPortfolioSymbolImageActive(true);
                    _portfolioShape.SetPortfolioSymbolImageColor(CompetePortfolioColors.ActivatedInfoColor);
                    break;
                case PortfolioType.BLANK:
                    break;
                // Reached by GAME, SIMULATION and any other type not listed. It hides the name,
                // number and selection and uses activated colors.
                default:
                    _portfolioShape.SetPortfolioSymbolImageActive(GetPortfolioData().investmentStrategy != StrategyType.NONE);
                    _portfolioShape.SetPortfolioSymbolImageColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioNameTextActive(false);
                    _portfolioShape.SetPortfolioNameTextColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetNumberTextActive(false);
                    _portfolioShape.SetNumberTextColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioSelectionActive(false);
                    break;
            }
        }

        /// <summary>
        /// The state is stored before the closed check. When the data is closed, ACTIVATED becomes
        /// ACTIVATED_CLOSED and SELECTED becomes SELECTED_CLOSED, while DEACTIVATED and the _CLOSED
        /// values are kept. GetPortfolioState then returns the substituted value.
        /// </summary>
        public void SetPortfolioState(PortfolioState p_state)
        {
            GetPortfolioData().currentState = p_state;

            if (GetPortfolioData().isClosed)
            {
                switch (p_state)
                {
                    case PortfolioState.ACTIVATED:
                        GetPortfolioData().currentState = PortfolioState.ACTIVATED_CLOSED;
                        break;
                    case PortfolioState.SELECTED:
                        GetPortfolioData().currentState = PortfolioState.SELECTED_CLOSED;
                        break;
                }
            }

            switch (GetPortfolioData().currentState)
            {
                case PortfolioState.ACTIVATED:
                    shapeRenderer.material.color = CompetePortfolioColors.ActivatedShapeColor;
                    _portfolioShape.SetNumberTextColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioNameTextColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioSymbolImageColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioSelectionActive(false);
                    break;
                case PortfolioState.SELECTED:
                    shapeRenderer.material.color = CompetePortfolioColors.SelectedShapeColor;
                    _portfolioShape.SetNumberTextColor(CompetePortfolioColors.SelectedInfoColor);
                    _portfolioShape.SetPortfolioNameTextColor(CompetePortfolioColors.SelectedInfoColor);
                    _portfolioShape.SetPortfolioSymbolImageColor(CompetePortfolioColors.SelectedInfoColor);
                    _portfolioShape.SetPortfolioSelectionActive(true);
                    break;
                // DEACTIVATED also turns the selection renderer on.
                case PortfolioState.DEACTIVATED:
                    shapeRenderer.material.color = CompetePortfolioColors.DeactivatedShapeColor;
                    _portfolioShape.SetNumberTextColor(CompetePortfolioColors.DeactivatedInfoColor);
                    _portfolioShape.SetPortfolioNameTextColor(CompetePortfolioColors.DeactivatedInfoColor);
                    _portfolioShape.SetPortfolioSymbolImageColor(CompetePortfolioColors.DeactivatedInfoColor);
                    _portfolioShape.SetPortfolioSelectionActive(true);
                    break;
                    // Both closed states use the deactivated shape color with activated info
                    // colors. They differ only in whether the selection is shown.
                    case PortfolioState.ACTIVATED_CLOSED:
                        shapeRenderer.material.color = CompetePortfolioColors.DeactivatedShapeColor;
                    _portfolioShape.SetNumberTextColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioNameTextColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioSymbolImageColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioSelectionActive(false);
                    break;
                case PortfolioState.SELECTED_CLOSED:
                    shapeRenderer.material.color = CompetePortfolioColors.DeactivatedShapeColor;
                    _portfolioShape.SetNumberTextColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioNameTextColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioSymbolImageColor(CompetePortfolioColors.ActivatedInfoColor);
                    _portfolioShape.SetPortfolioSelectionActive(true);
                    break;
            }
        }

        /// <summary>
        /// Keeps only the earliest date. A later or equal date is ignored, and the comparison uses
        /// raw ticks.
        /// </summary>
        public void UpdateEarliestTransactionDate(DateTime p_earliestTransactionDate)
        {
            PortfolioSerializedData port = (GetPortfolioData());
            if (p_earliestTransactionDate.Ticks < port.earliestTransactionDate.Ticks)
            {
                port.earliestTransactionDate = p_earliestTransactionDate;
            }
        }

        public List<float> GetListTotalGains()
        {
            return (GetPortfolioData()).listTotalGains;
        }
        /// <summary>
        /// Out-of-range steps, including negative ones, count as 0 gain.
        /// </summary>
        public float GetTotalGainByStep(int p_step)
        {
            var gains = GetListTotalGains();
            
            if (p_step < 0 || p_step >= gains.Count)
                return 0;

            return gains[p_step];
        }

        /// <summary>
        /// GAME and SIMULATION portfolios exist at every step. Other types defer to the base rule.
        /// </summary>
        public override bool DoesExistInStep(int p_step)
        {
            if (GetPortfolioData().portfolioType == PortfolioType.GAME || GetPortfolioData().portfolioType == PortfolioType.SIMULATION)
                return true;

            return base.DoesExistInStep(p_step);
        }

        public void ModifyData(PortfolioModifyPaginationObject p_portfolioPageData)
        {
            (_businessObjectData as PortfolioSerializedData).ModifyPortfolio(p_portfolioPageData);
        }

        public List<float> GetListRealizedGains()
        {
            return (GetPortfolioData()).listRealizedGains;
        }

        #region GetSet methods


        /// <summary>
        /// A direct cast, so it throws InvalidCastException if the data object is of another type.
        /// </summary>
        public PortfolioSerializedData GetPortfolioData()
        {
            return (PortfolioSerializedData)_businessObjectData;
        }

        public PortfolioVO GetPortfolioVO()
        {
            return GetPortfolioData().portfolioVO;
        }

        public StrategyType GetPortfolioInvestmentStrategy()
        {
            return GetPortfolioData().investmentStrategy;
        }

        public PortfolioType GetPortfolioType()
        {
            return GetPortfolioData().portfolioType;
        }

        public PortfolioState GetPortfolioState()
        {
            return GetPortfolioData().currentState;
        }

        /// <summary>
        /// Returns -0.015 minus an extra offset. SELECTED always gives -0.055. A STRATEGY with enum
        /// value 3 gives -0.015 - 0.003 = -0.018. A STRATEGY_SUB numbered 4 gives -0.015 - 0.013 =
        /// -0.028.
        /// </summary>
        public override float GetZOffset()
        {
            float offsetZ = 0;
            var portfolioType = GetPortfolioData().portfolioType;
            if (portfolioType == PortfolioType.STRATEGY_SUB && GetPortfolioData().showAsStrategyPortfolio)
                portfolioType = PortfolioType.STRATEGY;

            if (GetPortfolioData().currentState == PortfolioState.SELECTED)
            {
                offsetZ = 0.04f;
            }
            else
            {
                switch (portfolioType)
                {
                    case PortfolioType.STRATEGY:
                        offsetZ = (int) GetPortfolioData().investmentStrategy / 10.0f * 0.01f;
                        break;
                    case PortfolioType.STRATEGY_SUB:
                        // Reads the number back from the displayed text. Convert.ToInt32 throws
                        // FormatException if that text is not an integer.
                        offsetZ = 0.01f + (Convert.ToInt32(_portfolioShape.GetPortfolioNumberText()) - 1) * 0.001f;
                        break;
                    default:
                        offsetZ = 0;
                        break;
                }
            }

            return -0.015f - offsetZ;
        }
        #endregion

        protected override void SendAnalyticsEvent()
        {
            if (_businessObjectData != null)
            {
                PortfolioSerializedData data = (PortfolioSerializedData)_businessObjectData;

                // NONE is reported as "MASTER" and AD_HOC as "FREEFORM". Any other strategy is
                // reported by its enum name.
                string builtStrategy = "MASTER";
                StrategyType strat = data.GetPortfolioStrategy();
                if (strat != StrategyType.NONE)
                {
                    builtStrategy = (strat == StrategyType.AD_HOC) ? "FREEFORM" : strat.ToString();
                }
                
                Beltato.Analytics.AnalyticsManager.PortfolioSelectedEvent(builtStrategy);
            }
        }

        /// <summary>
        /// The flag is stored first. When enabling, the text takes the mode color and immediately
        /// shows the step 0 value.
        /// </summary>
        public void ToggleShowCashText(bool p_enable)
        {
            showCashText = p_enable;
            if (_cashText != null)
                _cashText.gameObject.SetActive(p_enable);
            if (_cashText == null || !showCashText)
                return;
            _cashText.GetComponent<Renderer>().material.color = PortfolioColors.GetColorByMode();
            UpdateCacheText(0);
        }

        /// <summary>
        /// A step outside listMarketValue leaves the text unchanged. With "###,###", 12345.6 shows
        /// as "12,346", while 0 formats as an empty string, leaving only the currency symbol.
        /// </summary>
        private void UpdateCacheText(int p_step)
        {
            if (!showCashText || _cashText == null)
                return;
            if (p_step >= 0 && p_step < GetPortfolioData().listMarketValue.Count)
            {
                _cashText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() +
                                 GetPortfolioData().listMarketValue[p_step].ToString("###,###");
            }
        }

        private void UpdateSize(int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
        {
            if (!_scaleWithMarketValue)
                return;
            // Step 0 is the reference value, so listMarketValue must not be empty while scaling is
            // on. With values [1000, 1200, 1500], step 1 gives a ratio of 1.2.
            float originalCash = GetPortfolioData().listMarketValue[0];
            int lastStep = GetPortfolioData().listMarketValue.Count;
            // A negative or too-large current step uses the last market value.
            float currentMarketValue = p_roundedCurrentStep >= 0 && p_roundedCurrentStep < lastStep ?
                GetPortfolioData().listMarketValue[p_roundedCurrentStep] :
                GetPortfolioData().listMarketValue[lastStep - 1];
            // A next step past the end reuses the current value, so the size holds steady after
            // the final step.
            float nextMarketValue = p_roundedNextStep < lastStep ? 
                GetPortfolioData().listMarketValue[p_roundedNextStep] :
                currentMarketValue;
            
            // Ratios are clamped to at least 1, so the shape only grows. For example, a drop to
            // 800 against 1000 gives 0.8, which is clamped to 1.
            float percentageOriginalCash = Mathf.Clamp(currentMarketValue / originalCash, 1, Single.PositiveInfinity);
            float percentageNextCash = Mathf.Clamp(nextMarketValue / originalCash, 1, Single.PositiveInfinity);
            // For example, ratios 1.2 and 1.5 with an interval of 0.5 give a multiplier of 1.35 on
            // the shape's x and y scale, while its flat z scale is kept.
            float sizeMultiplier = Mathf.Lerp(percentageOriginalCash, percentageNextCash, p_stepInterval);
            _portfolioShape.transform.localScale = new Vector3(sizeMultiplier, sizeMultiplier, _portfolioShape.transform.localScale.z);
            if (_cashText == null)
                return;
            // The text's y tracks the ratio the same way the size does. For example, a resting y
            // of 0.6 with ratio 1.5 gives 0.9, blended between the two steps by the interval.
            Vector3 positionA = new Vector3(_cashText.transform.localPosition.x, percentageOriginalCash * _textDistance, _cashText.transform.localPosition.z);
            Vector3 positionB = new Vector3(_cashText.transform.localPosition.x, percentageNextCash * _textDistance, _cashText.transform.localPosition.z);
            _cashText.transform.localPosition = Vector3.Lerp(positionA, positionB, p_stepInterval);
        }

        public void SetObjectScale(Vector3 p_newScale)
        {
            // The current scale is saved before the override is applied. SetObjectScale(float)
            // then blends from the override at 0 back to this saved scale at 1.
            _startingScale = transform.localScale;
            _overridenScale = p_newScale;
            transform.localScale = p_newScale;
        }

        /// <summary>
        /// Vector3.Lerp clamps p_value, so 0 gives the override scale, 1 gives the saved scale, and
        /// values outside that range stop at those ends.
        /// </summary>
        public void SetObjectScale(float p_value)
        {
            transform.localScale = Vector3.Lerp(_overridenScale, _startingScale, p_value);
        }

        /// <summary>
        /// The cash text's y is captured at the moment of the call, so UpdateSize scales from
        /// wherever the text sits then.
        /// </summary>
        public void ToggleScaleWithMarketValue(bool p_enable)
        {
            _scaleWithMarketValue = p_enable;
            if (_cashText == null)
                return;
            _textDistance = _cashText.transform.localPosition.y;
            _textStartY = _cashText.transform.localPosition.y;
        }
        
        /// <summary>
        /// The cash text shows the current whole step only, while the size blends toward the next
        /// step by the interval.
        /// </summary>
        public void UpdateToStep(int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
        {
            UpdateCacheText(p_roundedCurrentStep);
            UpdateSize(p_roundedCurrentStep, p_roundedNextStep, p_stepInterval);
        }
    }
}
