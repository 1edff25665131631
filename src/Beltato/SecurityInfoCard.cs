/*
 * Drives the card for one security: it spawns two pooled tile grids (long above, short below),
 * prefills the grid that matches the existing position from SecurityInfoCardAttributes, and turns
 * each tile change into position text, gain/loss text, sounds, hint events and a credits-left
 * line. AInitialize must run before OpenInfoCard, because it creates the grids, tween services and
 * confirm-button wiring that the later calls use. OpenInfoCard runs UpdateGridInformation to
 * record the starting state. After that, each onTilesChanged event runs CheckCreditsAndLeverage,
 * which gates the confirm button and fades the leverage warning, and tiles owned on one grid lock
 * input on the other. Closing packs the tile counts into SecurityInfoCardLeaveAttributes, and
 * Clean returns both grids to the pool.
 */
using System;
using Beltato.Optimization.Render;
using System.Collections.Generic;
using Beltato.Static;
using UnityEngine;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// Class used to represent the information card for securities
    /// </summary>
    public class SecurityInfoCard : InfoCard
    {
        /// <summary>
        /// Direction of a trade on this card. _startTransactionType takes NONE when neither grid
        /// owns tiles after UpdateGridInformation, and GetTargetTransactionOwnedTiles returns 0 for
        /// NONE.
        /// </summary>
        public enum TypeOfTransaction
        {
            LONG,
            SHORT,
            NONE
        };

        /// <summary>
        /// Raised by HandleOnConfirmButtonPressed when the confirm button is pressed. CleanEvents
        /// sets it to null, so subscribers have to attach again after a clean.
        /// </summary>
        public Action onButtonConfirm;

        protected Vector2 _SimpleCardSize = new Vector2(6.06f, 3.26f);

        /// <summary>
        /// Cash value of one grid tile. All position, credits and gain/loss math multiplies or
        /// divides tile counts by it; for example 3 tiles are shown as 60,000 and an unrealized
        /// gain of 30,000 maps to 1.5 tiles of delta.
        /// </summary>
        public const float GridTileValue = 20000;

        #region MANAGEMENT
        [Header("Info Card Texts")]
        [SerializeField]
        protected TextMesh _marketCapText;

        [SerializeField]
        protected TextMesh _returnText;

        [Header("Tile Grid Texts")]
        [SerializeField]
        protected TextMesh _longOpenTilesValueText;

        [SerializeField]
        protected TextMesh _shortOpenTilesValueText;

        [SerializeField]
        protected TextMesh _openTilesValueText;

        [SerializeField]
        protected TextMesh _unrealizedGainLossText;

        [SerializeField]
        protected TextMesh _longText;

        [SerializeField]
        protected TextMesh _shortText;

        [SerializeField]
        protected TextMesh _leveragedTradeHeaderText;

        [SerializeField]
        protected TextMesh _creditsLeftText;

        [Header("Renderers")]
        [SerializeField]
        protected Renderer _confirmRenderer;

        [SerializeField]
        protected Renderer _returnIndicatorRenderer;

        [SerializeField]
        protected SpriteRenderer _leveragedTradeWarningSign;

        [SerializeField]
        protected MeshRenderer _cardBordersRenderer;

        [SerializeField]
        protected Renderer _shortGridHider;

        [SerializeField]
        protected Renderer _longGridHider;

        [SerializeField]
        protected MaterialMatchedToMode _cancelButtonMaterialColorByMode;

        [Header("Buttons")]
        [SerializeField]
        protected ButtonFingerGesture _confirmButton;

        [Header("Restriction Triggers")]
        [SerializeField]
        protected FingerGestureListener _longRestrictionTrigger;

        [SerializeField]
        protected FingerGestureListener _shortRestrictionTrigger;

        [Header("Background Materials")]
        [SerializeField]
        protected MaterialMatchedToMode _backgroundMaterialColorByMode;

        /// <summary>
        /// Null when the analysed business object is not a Security, and then the return and market
        /// cap text methods throw when they read it.
        /// </summary>
        protected Security _analysedSecurity
        {
            get { return _analysedBusinessObject as Security; }
        }

        /// <summary>
        /// Most methods here read their inputs from this cast. If the attributes passed to
        /// OpenInfoCard are not SecurityInfoCardAttributes, it yields null and the first member
        /// access throws.
        /// </summary>
        protected SecurityInfoCardAttributes _securityInfoAttributes
        {
            get { return _infoAttributes as SecurityInfoCardAttributes; }
        }

        /// <summary>
        /// Both grids come from the GRID pool in InitializeGridLong/InitializeGridShort and are
        /// handed back in DespawnGrids.
        /// </summary>
        protected GridManager _gridShort;
        protected GridManager _gridLong;
        /// <summary>
        /// Position direction the card was opened with, derived from the grid tile counts at the
        /// end of UpdateGridInformation. Each grid's tile listener reads it to decide whether
        /// emptying that grid may unlock the other one.
        /// </summary>
        protected TypeOfTransaction _startTransactionType;
        /// <summary>
        /// Written in UpdateGridInformation only when leverage is at least 1. The credits math
        /// reads leverage straight from the attributes instead of this field.
        /// </summary>
        protected float _leverage = 1;
        /// <summary>
        /// Set in UpdateGridInformation to leverage &gt;= 1. When true, tile changes use the
        /// leveraged credits formula and drive the confirm button and warning. When false, only the
        /// net-position credits text is updated.
        /// </summary>
        protected bool _doesCheckCreditsAndLeverage = false;
        /// <summary>
        /// Lets EnableConfirmButton refuse to activate the button while the current tiles would
        /// push credits below zero.
        /// </summary>
        protected bool _isOutOfCredits = false;
        protected bool _canShowGainLoss = false;
        /// <summary>
        /// Tile count of the existing position when the card opened, reported back in the leave
        /// attributes next to the final counts.
        /// </summary>
        protected int _startOpenTiles = 0;
        /// <summary>
        /// Taken from attributes.marketCap in UpdateGridInformation, not from the per-step market
        /// cap list. It is the base of both credits formulas and the threshold for the leverage
        /// warning.
        /// </summary>
        protected float _currentMarketCap = 0;
        /// <summary>
        /// Shadowed by a local of the same name inside UpdateGridInformation, where the field is
        /// written through this._unrealizedGain. Its sign chooses the gain/loss text format and the
        /// return indicator colour.
        /// </summary>
        protected float _unrealizedGain = 0;
        /// <summary>
        /// Written only when the card opens with no tiles on this security, holding the credits
        /// left computed from the other trades.
        /// </summary>
        protected float _totalFromOtherTrades = 0;

        protected Vector3 _analysedSecurityOriginalPosition;

        /// <summary>
        /// Each card owns three separate tween services, so a confirm button fade, a leverage
        /// warning fade and a label fade can run at the same time without cancelling each other.
        /// </summary>
        protected ITweenService _confirmButtonColorTweenService;

        protected ITweenService _portfolioLeverageTweenService;

        protected ITweenService _showHideInfoLabelsTweenService;

        /// <summary>
        /// Order matters here. The tween services have to exist before any fade starts,
        /// InitializeInformationRendering zeroes the text alphas before the grids are built, and
        /// the grids are spawned before base.AInitialize runs.
        /// </summary>
        public override void AInitialize()
        {
            _confirmButtonColorTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _portfolioLeverageTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _showHideInfoLabelsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            
            // MaterialByMode picks the background material for the current mode, and the close
            // button background gets the same one.
            _backgroundRenderer.material = _backgroundMaterialColorByMode.MaterialByMode();
            _closeButtonBackgroundMaterial.material = _backgroundMaterialColorByMode.MaterialByMode();
            
            // The hiders are optional. Their colour is set on sharedMaterial, so every renderer
            // using that material changes. SetAlpha later writes to .material, which in Unity
            // makes a per-renderer copy.
            if (_longGridHider)
                _longGridHider.sharedMaterial.SetColor("_Color", InfoCardColors.GetBackgroundColorByMode());

            if (_shortGridHider)
                _shortGridHider.sharedMaterial.SetColor("_Color", InfoCardColors.GetBackgroundColorByMode());
            
            InitializeInformationRendering();
            InitializeGrids();
            InitializeConfirmButton();
            base.AInitialize();
        }

        /// <summary>
        /// base.OpenInfoCard runs first because the updates below read _securityInfoAttributes,
        /// which is cast from the attributes the base stores. The leverage warning starts hidden
        /// and UpdateGridInformation runs before HideSecurityInformationInstant, which reads the
        /// _unrealizedGain it sets. The subclass animation hook comes last.
        /// </summary>
        public override void OpenInfoCard(InfoCardAttributes p_infoCardAttributes)
        {
            base.OpenInfoCard(p_infoCardAttributes);
            ToggleCashText(true);

            _leveragedTradeHeaderText.gameObject.SetActive(false);
            _leveragedTradeWarningSign.gameObject.SetActive(false);

            onRequestSetInfoCardExitTriggerAlpha?.Invoke(0);
            UpdateInformationForAnalysedSecurity();
            UpdateGridInformation(_securityInfoAttributes, true);
            _simpleCard.EnableDisableCardRenderer(false);
            HideSecurityInformationInstant();
            ShowSecurityInfoCardAnimation(_securityInfoAttributes.canDoTransactions,
                                          _securityInfoAttributes.usePortfolioLeverage);
        }

        /// <summary>
        /// Empty here. Subclasses override it to fade the card in, given whether trades are allowed
        /// and whether portfolio leverage applies.
        /// </summary>
        protected virtual void ShowSecurityInfoCardAnimation(bool p_canDoTransactions, bool p_usePortfolioLeverage)
        {
        }

        protected virtual void UpdateInformationForAnalysedSecurity()
        {
            UpdateReturnTextForAnalysedSecurity();
            UpdateMarketCapTextForAnalysedSecurity();
        }

        protected virtual void UpdateReturnTextForAnalysedSecurity()
        {
            // The step is floored into an index, so a currentStep of 3.7 reads entry 3. The step
            // has to fall inside the list.
            float returnValue =
                _analysedSecurity.GetSecurityData().listReturn[Mathf.FloorToInt(_securityInfoAttributes.currentStep)];
            // The return is stored as a fraction. For example 0.0345 becomes "3.45%", and a
            // negative return keeps its minus sign.
            _returnText.text = (returnValue * 100).ToString("0.00") + "%";
        }

        protected virtual void UpdateMarketCapTextForAnalysedSecurity()
        {
            // Reads the same floored step index as the return text.
            float marketCapValue =
                _analysedSecurity.GetSecurityData().listMarketCap[Mathf.FloorToInt(_securityInfoAttributes.currentStep)];
            // Shown in billions. For example 12,400,000,000 divided by 1e9 gives 12.4, which this
            // all-'#' format rounds to "12", giving the currency symbol plus "12B". Values under
            // half a billion format as an empty string, because '#' digits print nothing for a
            // zero result.
            _marketCapText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + (marketCapValue / 1000000000f).ToString("###,###,###,###") + "B";
        }

        /// <summary>
        /// Zeroes the alpha of every label, both grids and the buttons without changing their
        /// colours, so a show animation can fade them in from nothing. Unlike SetAlpha, this also
        /// sets the grid alphas and deactivates the close and confirm buttons.
        /// </summary>
        protected virtual void HideSecurityInformationInstant()
        {
            _longText.color = new Color(_longText.color.r,
                     _longText.color.g,
                     _longText.color.b,
                     0);
            _shortText.color = new Color(_shortText.color.r,
                    _shortText.color.g,
                    _shortText.color.b,
                    0);

            _marketCapText.color = new Color(_marketCapText.color.r,
                            _marketCapText.color.g,
                            _marketCapText.color.b,
                            0);

            _returnText.color = new Color(_returnText.color.r,
                            _returnText.color.g,
                            _returnText.color.b,
                            0);

            _openTilesValueText.color = new Color(_openTilesValueText.color.r,
                         _openTilesValueText.color.g,
                         _openTilesValueText.color.b,
                         0);

            _unrealizedGainLossText.color = new Color(_unrealizedGainLossText.color.r,
                         _unrealizedGainLossText.color.g,
                         _unrealizedGainLossText.color.b,
                         0);

            _shortOpenTilesValueText.color = new Color(_shortOpenTilesValueText.color.r,
                         _shortOpenTilesValueText.color.g,
                         _shortOpenTilesValueText.color.b,
                         0);

            _longOpenTilesValueText.color = new Color(_longOpenTilesValueText.color.r,
                         _longOpenTilesValueText.color.g,
                         _longOpenTilesValueText.color.b,
                         0);

            _gridLong.SetAlpha(0);
            _gridShort.SetAlpha(0);

            _closeButton.gameObject.SetActive(false);
            _confirmButton.gameObject.SetActive(false);

            // The return indicator is faded only when there is a gain or loss to show. The value
            // comes from the UpdateGridInformation call that OpenInfoCard makes just before this.
            if (_unrealizedGain != 0)
                _returnIndicatorRenderer.material.color = new Color(_returnIndicatorRenderer.material.color.r,
                         _returnIndicatorRenderer.material.color.g,
                         _returnIndicatorRenderer.material.color.b,
                         0);
        }

        /// <summary>
        /// base.CloseInfoCard always receives false. The real cancel flag goes only to the subclass
        /// hide animation, and the static current button is cleared before that animation starts.
        /// </summary>
        public override void CloseInfoCard(bool p_isCancel = false)
        {
            base.CloseInfoCard(false);
            ButtonFingerGesture.currentButton = null;
            HideSecurityInfoCardAnimation(p_isCancel);
        }

        protected virtual void HideSecurityInfoCardAnimation(bool p_isCancel)
        {
        }

        /// <summary>
        /// Snapshots the card's result for the caller: the starting direction and tile count from
        /// UpdateGridInformation, plus each grid's current owned tiles.
        /// </summary>
        protected override InfoCardLeaveAttributes CreateInfoCardLeaveAttributes(bool p_isCancel)
        {
            return new SecurityInfoCardLeaveAttributes
            {
                businessObject = _analysedBusinessObject,
                isCancel = p_isCancel,
                typeOfTransaction = _startTransactionType,
                numberLongOpenTiles = _gridLong.CurrentOwnedTiles,
                numberShortOpenTiles = _gridShort.CurrentOwnedTiles,
                startOpenTiles = _startOpenTiles
            };
        }
        
        /// <summary>
        /// One-time setup called from AInitialize. It makes every label, the return indicator, the
        /// close button and the confirm button fully transparent, and gives the return text the
        /// mode-adjusted info label colour.
        /// </summary>
        protected virtual void InitializeInformationRendering()
        {
            SetLeverageWarningAlpha(0);
            SetCreditsLeftTextAlpha(0);
            _returnIndicatorRenderer.material.color = new Color(1, 1, 1, 0);
            _longText.color = new Color(_longText.color.r,
                                        _longText.color.g,
                                        _longText.color.b,
                                        0);
            _shortText.color = new Color(_shortText.color.r,
                                         _shortText.color.g,
                                         _shortText.color.b,
                                         0);
            // The close button gets the material for the current mode before its _Alpha is set, so
            // the alpha lands on the material it will actually render with.
            _closeButton.gameObject.GetComponent<MeshRenderer>().material = _cancelButtonMaterialColorByMode.MaterialByMode();
            _closeButton.gameObject.GetComponent<Renderer>().material.SetFloat("_Alpha", 0);

            // Only the return text takes this colour's RGB. The other texts keep their own RGB and
            // just lose their alpha.
            var infoLabelColor = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode();

            _marketCapText.color = new Color(_marketCapText.color.r,
                _marketCapText.color.g, _marketCapText.color.b, 0);
            _returnText.color = new Color(infoLabelColor.r, infoLabelColor.g, infoLabelColor.b, 0);
            _shortOpenTilesValueText.color = new Color(_shortOpenTilesValueText.color.r,
                         _shortOpenTilesValueText.color.g,
                         _shortOpenTilesValueText.color.b,
                         0);

            _longOpenTilesValueText.color = new Color(_longOpenTilesValueText.color.r,
                         _longOpenTilesValueText.color.g,
                         _longOpenTilesValueText.color.b,
                         0);
            _confirmButton.gameObject.GetComponent<Renderer>().material.SetFloat("_Alpha", 0);
            _openTilesValueText.color = new Color(_openTilesValueText.color.r,
                    _openTilesValueText.color.g,
                    _openTilesValueText.color.b,
                    0);
            _unrealizedGainLossText.color = new Color(_unrealizedGainLossText.color.r,
                            _unrealizedGainLossText.color.g,
                            _unrealizedGainLossText.color.b,
                            0);
        }

        /// <summary>
        /// Applies one alpha to every label, the credits and leverage texts, the confirm renderer,
        /// the background, the optional grid hiders and the borders. The grids and the return
        /// indicator are not changed here. Shader-driven parts take the alpha through their _Alpha
        /// float, and the rest take it through colour.
        /// </summary>
        public override void SetAlpha(float p_alpha)
        {
            base.SetAlpha(p_alpha);
            _marketCapText.color = new Color(_marketCapText.color.r,
                                             _marketCapText.color.g,
                                             _marketCapText.color.b,
                                             p_alpha);

            _returnText.color = new Color(_returnText.color.r,
                                          _returnText.color.g,
                                          _returnText.color.b,
                                          p_alpha);

            _longOpenTilesValueText.color = new Color(_longOpenTilesValueText.color.r,
                                                      _longOpenTilesValueText.color.g,
                                                      _longOpenTilesValueText.color.b,
                                                      p_alpha);

            _shortOpenTilesValueText.color = new Color(_shortOpenTilesValueText.color.r,
                                                       _shortOpenTilesValueText.color.g,
                                                       _shortOpenTilesValueText.color.b,
                                                       p_alpha);

            _openTilesValueText.color = new Color(_openTilesValueText.color.r,
                                                  _openTilesValueText.color.g,
                                                  _openTilesValueText.color.b,
                                                  p_alpha);

            _unrealizedGainLossText.color = new Color(_unrealizedGainLossText.color.r,
                                                      _unrealizedGainLossText.color.g,
                                                      _unrealizedGainLossText.color.b,
                                                      p_alpha);

            _longText.color = new Color(_longText.color.r,
                                        _longText.color.g,
                                        _longText.color.b,
                                        p_alpha);

            _shortText.color = new Color(_shortText.color.r,
                                         _shortText.color.g,
                                         _shortText.color.b,
                                         p_alpha);

            // Both helpers rebuild their colour from the current mode, so calling them here also
            // re-applies the mode's black or white tint.
            SetCreditsLeftTextAlpha(p_alpha);
            SetLeverageWarningAlpha(p_alpha);

            _confirmRenderer.material.color = new Color(_confirmRenderer.material.color.r,
                                                        _confirmRenderer.material.color.g,
                                                        _confirmRenderer.material.color.b,
                                                        p_alpha);

            _backgroundRenderer.material.SetFloat("_Alpha", p_alpha);

            if (_longGridHider)
                _longGridHider.material.SetFloat("_Alpha", p_alpha);

            if (_shortGridHider)
                _shortGridHider.material.SetFloat("_Alpha", p_alpha);

            _cardBordersRenderer.material.SetFloat("_Alpha", p_alpha);
        }

        /// <summary>
        /// Reports owned tiles for one direction. A missing grid or NONE gives 0.
        /// </summary>
        public int GetTargetTransactionOwnedTiles(TypeOfTransaction p_typeOfTransaction)
        {
            switch (p_typeOfTransaction)
            {
                case TypeOfTransaction.LONG:
                    return _gridLong == null ? 0 : _gridLong.CurrentOwnedTiles;
                case TypeOfTransaction.SHORT:
                    return _gridShort == null ? 0 : _gridShort.CurrentOwnedTiles;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Going through object lets the generic cast compile. If the grid is not a T at runtime,
        /// the cast throws InvalidCastException.
        /// </summary>
        public T GetLongGridManager<T>() where T : IGridManager
        {
            return (T) (object) _gridLong;
        }

        public T GetShortGridManager<T>() where T : IGridManager
        {
            return (T) (object) _gridShort;
        }

        /// <summary>
        /// ClearTileEvents runs on each grid while the references are still held, before the grid
        /// goes back to the GRID pool. The null-conditional calls and null checks let this run when
        /// a grid was never spawned.
        /// </summary>
        protected virtual void DespawnGrids()
        {
            _gridLong?.ClearTileEvents();
            _gridShort?.ClearTileEvents();

            if (_gridLong != null)
                PoolManager.Instance.Despawn(PoolManager.PoolType.GRID, _gridLong.gameObject);

            if (_gridShort != null)
                PoolManager.Instance.Despawn(PoolManager.PoolType.GRID,  _gridShort.gameObject);
         
        }

        /// <summary>
        /// The hider renderer covers the grid, so making the grid visible disables the hider and
        /// hiding the grid enables it.
        /// </summary>
        public void SetShortGridVisibility(bool p_visibility)
        {
            _shortGridHider.enabled = !p_visibility;
        }

        public void SetLongGridVisibility(bool p_visibility)
        {
            _longGridHider.enabled = !p_visibility;
        }

        /// <summary>
        /// Toggles the credits line's object and snaps its alpha to fully shown or fully
        /// transparent to match.
        /// </summary>
        public void ToggleCashText(bool p_enabled)
        {
            _creditsLeftText.gameObject.SetActive(p_enabled);
            SetCreditsLeftTextAlpha(p_enabled ? 1 : 0);
        }

        /// <summary>
        /// The credits text is white in COMPETE mode and black otherwise, with the requested alpha.
        /// </summary>
        public void SetCreditsLeftTextAlpha(float p_alpha)
        {
            Color textColor = BeltatoBackend.instance.CurrentMode ==  ModeType.COMPETE ? Color.white : Color.black;
            textColor.a = p_alpha;
            _creditsLeftText.color = textColor;
        }

        /// <summary>
        /// Zero gets its own branch because the all-'#' format prints nothing for 0, which would
        /// leave the currency symbol followed directly by " left...". Other values are rounded to
        /// whole units with group separators. For example 190000 gives "190,000", and a negative
        /// amount puts its minus sign after the currency symbol.
        /// </summary>
        public void UpdateCreditsLeftText(float p_availableCash)
        {
            if(p_availableCash == 0)
            {
                _creditsLeftText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() +"0 left after this trade";
            }

            else
            {
                _creditsLeftText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol()+ p_availableCash.ToString("###,###,###,###") + " left after this trade";
            }
        }

        /// <summary>
        /// Uses the opposite tint from the credits text: black in COMPETE mode and white otherwise.
        /// The warning sprite gets it through its material _Color, and the header text gets it
        /// directly.
        /// </summary>
        public void SetLeverageWarningAlpha(float p_alpha)
        {
            Color _modeBased = BeltatoBackend.instance.CurrentMode == ModeType.COMPETE ? Color.black : Color.white;
            _modeBased.a = p_alpha;

            _leveragedTradeWarningSign.material.SetColor("_Color", _modeBased);
            _leveragedTradeHeaderText.color = _modeBased ;
        }
        /// <summary>
        /// Calculates the number of credits the player has left using the formula:
        /// [credits left after this trade] = ([market cap] * [leverage]) - [total position]
        /// </summary>
        /// <param name="p_totalPosition">The cash value of the total position</param>
        /// <returns>The number of credits the player has left after the trade</returns>
        private float CalculateCreditsLeft(float p_totalPosition)
        {
            // This local shadows the _leverage field and reads the leverage from the attributes
            // instead. For example, a market cap of 200000 with leverage 2 and a total position of
            // 210000 leaves 400000 - 210000 = 190000. The result goes below zero once the position
            // exceeds the leveraged allowance.
            float _leverage = _securityInfoAttributes.leverage;

            return _currentMarketCap * _leverage - p_totalPosition;
        }

        /// <summary>
        /// Used when leverage is below 1. It subtracts the net position, long minus short with the
        /// extra amounts added, from the market cap. For example, long 100000 plus 60000 extra,
        /// minus short 50000, gives a net of 110000, so 200000 - 110000 = 90000 is left. A large
        /// short can push the result above the market cap.
        /// </summary>
        private float CalculateCreditsLeftNoLeverage(float p_extraLong, float p_extraShort)
        {
            float _netPosition = (_securityInfoAttributes.totalLong + p_extraLong) - (_securityInfoAttributes.totalShort + p_extraShort);
            return _currentMarketCap - _netPosition;
        }

        /// <summary>
        /// Calculates the total position held on a security using the formula:
        /// [total position] = absolute of [total long position] + absolute of [total short position]
        /// </summary>
        /// <param name="p_totalLongPosition">Cash value of the long position</param>
        /// <param name="p_totalShortPosition">Cash value of the short position</param>
        /// <returns></returns>
        private float CalculateTotalPosition(float p_totalLongPosition ,float p_totalShortPosition)
        {
            // Adds absolute values so long and short exposure never cancel. For example, 100000
            // long and -50000 short count as 150000.
            return Mathf.Abs(p_totalLongPosition) + Math.Abs(p_totalShortPosition);
        }

        /// <summary>
        /// Condition to determine whether the player has any leveraged trade not yet confirmed
        /// </summary>
        /// <returns>A bool indicating whether the player has leveraged unconfirmed trades</returns>
        private bool CheckLeveragedTrade(float p_totalPosition)
        {
            // Both conditions must hold, so a leverage of exactly 1 never counts as a leveraged
            // trade, however large the position.
            return _securityInfoAttributes.leverage > 1 && p_totalPosition > _currentMarketCap;
        }

        /// <summary>
        /// Runs the same position math as CheckCreditsAndLeverage without touching the UI. Only
        /// tiles beyond the opening count add to the position. For example, with 2 open tiles, 5
        /// owned and type LONG, the 3 new tiles give 60000, which goes into the first total as
        /// _playerShortTiles. With totalLong 100000 and totalShort 50000 the total becomes 210000.
        /// Against a market cap of 200000 with leverage 2, that counts as leveraged.
        /// </summary>
        public bool CheckLeveragedTrade(int p_currentOwnedTiles, TypeOfTransaction p_type = TypeOfTransaction.LONG)
        {
            float _thisSecurityPosition = (p_currentOwnedTiles - _securityInfoAttributes.numberOfOpenTiles) * GridTileValue;

            // The delta goes into whichever variable is not named after p_type, and that variable
            // is then added to the opposite total below. The net effect is that a LONG delta is
            // added to totalLong and a SHORT delta to totalShort.
            float _playerLongTiles = p_type == TypeOfTransaction.LONG ? 0 : _thisSecurityPosition;
            float _playerShortTiles = p_type == TypeOfTransaction.SHORT ? 0 : _thisSecurityPosition;

            float _totalPosition = CalculateTotalPosition(_securityInfoAttributes.totalLong + _playerShortTiles,
                                                                _securityInfoAttributes.totalShort + _playerLongTiles);

            return CheckLeveragedTrade(_totalPosition);
        }

        /// <summary>
        /// Updates the credits left and, when credits and leverage are checked, the confirm button state and the leverage warning
        /// </summary>
        /// <param name="p_currentOwnedTiles">Number of tiles currently in grid</param>
        /// <param name="p_type">Security transaction type (long or short)</param>
        protected void CheckCreditsAndLeverage(int p_currentOwnedTiles, TypeOfTransaction p_type)
        {
            // Positive when tiles were added beyond the count the card opened with, and negative
            // when tiles were removed. Removed tiles shrink the total in the call below.
            float _thisSecurityPosition = (p_currentOwnedTiles - _securityInfoAttributes.numberOfOpenTiles) * GridTileValue;

            float _playerLongTiles = p_type == TypeOfTransaction.LONG ? 0 : _thisSecurityPosition;
            float _playerShortTiles = p_type == TypeOfTransaction.SHORT ? 0 : _thisSecurityPosition;

            // Runs on every tile change from either grid's listener. In the leveraged case it
            // refreshes the credits line, the out-of-credits flag, the confirm button and the
            // warning. Otherwise it only refreshes the credits line.
            if (_doesCheckCreditsAndLeverage)
            {
                float _totalPosition = CalculateTotalPosition(_securityInfoAttributes.totalLong + _playerShortTiles,
                                                                 _securityInfoAttributes.totalShort + _playerLongTiles);
                float _creditsLeft = CalculateCreditsLeft(_totalPosition);

                UpdateCreditsLeftText(_creditsLeft);

                // An empty grid keeps the button active even when the other trades alone leave
                // credits below zero, so the user can still confirm with no tiles. The else-if is
                // always true when it is reached.
                if (_creditsLeft >= 0 || p_currentOwnedTiles == 0)
                {
                    _isOutOfCredits = false;
                    ActivateConfirmButton();
                }
                else if (_creditsLeft < 0)
                {
                    _isOutOfCredits = true;
                    DisableConfirmButton();
                }

                // The warning fades over 0.25 seconds, and each call cancels any warning fade
                // still running.
                if (CheckLeveragedTrade(_totalPosition))
                {
                    ShowLeverageWarningAnimation(0.25f);
                }
                else
                {
                    HideLeverageWarningAnimation(0.25f);
                }
            }
            else
            {
                // The arguments go in the same swapped order as the leveraged branch, so
                // p_extraLong receives the long delta.
                float _creditsRatio = CalculateCreditsLeftNoLeverage(_playerShortTiles, _playerLongTiles);
                UpdateCreditsLeftText(_creditsRatio);
            }
        }

        #region GRID MANAGER

        /// <summary>
        /// Long is spawned first. ListenGridShortEvents, called inside InitializeGridShort,
        /// captures _gridLong, and both listeners use both grid fields.
        /// </summary>
        private void InitializeGrids()
        {
            InitializeGridLong();
            InitializeGridShort();
        }

        /// <summary>
        /// Initializes the long grid using the grid object pool and configures it
        /// </summary>
        private void InitializeGridLong()
        {
            // The grid comes from the pool and is parented to the card, so it moves and fades with
            // the card.
            _gridLong = PoolManager.Instance.Spawn(PoolManager.PoolType.GRID).GetComponent<GridManager>();
            _gridLong.name = "GridLong";
            _gridLong.transform.SetParent(gameObject.transform);
            _gridLong.transform.localPosition = Vector3.back;

            Color _longAdjustedColor = GridColors.LongPositionColor;

            // The grid is configured and built while inactive in the scene, then placed in the
            // card's upper slot at y 1.128, which is above the short grid's slot at y -0.788.
            _gridLong.Initialize(0, _longAdjustedColor, true, 0);
            _gridLong.WorldSideLength = 2.75f;
            _gridLong.LockOutOtherTouchReacts = false;
            _gridLong.BuildGrid();
            _gridLong.gameObject.SetActive(false);
            _gridLong.transform.localPosition = new Vector3(1.66f, 1.128f, -0.1f);
            ListenGridLongEvents();
            // The long restriction trigger is initialised along with its grid. It stays inactive
            // until ActivateRestrictionTriggers.
            _longRestrictionTrigger.AInitialize();
        }

        /// <summary>
        /// Listener for gridLong events
        /// </summary>
        private void ListenGridLongEvents()
        {
            // Each time the long grid's tile count changes, this handler receives the new and
            // previous counts.
            _gridLong.onTilesChanged += (p_currentOwnedTiles, p_previousOwnedTiles) =>
            {
                if (p_currentOwnedTiles > 0)
                {
                    // The hint fires only on the change that locks the short grid. While the short
                    // grid is already locked, adding more tiles does not repeat it.
                    if (_gridShort.AllowInput)
                    {
                        onHintEvent?.Invoke(HintEventType.OPEN_LONG);
                    }

                    _gridShort.AllowInput = false;
                    // The shared _openTilesValueText field is repointed to the long label, so
                    // later code that uses it, including hiding it when the count returns to 0,
                    // works on this grid's text.
                    _openTilesValueText = _longOpenTilesValueText;
                    _openTilesValueText.gameObject.SetActive(true);
                    // Shows the cash value of all owned tiles. For example, 4 tiles become the
                    // currency symbol plus "80,000".
                    _openTilesValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + (p_currentOwnedTiles * GridTileValue).ToString("###,###,###,###");
                    // The gain/loss line shows only for a non-zero gain and when the card was
                    // opened with gain/loss allowed. The indicator uses the long colour for a gain
                    // and the short colour for a loss, whichever grid holds the tiles.
                    if (_unrealizedGain != 0 && _canShowGainLoss)
                    {
                        _unrealizedGainLossText.gameObject.SetActive(true);
                        SetUnrealizedGainLossText();
                        if (_unrealizedGain > 0)
                        {
                            _returnIndicatorRenderer.material.color = GridColors.LongPositionColor;
                        }
                        else if (_unrealizedGain < 0)
                        {
                            _returnIndicatorRenderer.material.color = GridColors.ShortPositionColor;
                        }
                    }
                    else
                    {
                        _unrealizedGainLossText.gameObject.SetActive(false);
                    }
                    // The sound follows the direction of the change: opening a tile when the count
                    // rose and closing a tile when it fell.
                    if (p_currentOwnedTiles > p_previousOwnedTiles)
                    {
                        AudioManager.instance.PlayOpenTile();
                    }
                    else if (p_currentOwnedTiles < p_previousOwnedTiles)
                    {
                        AudioManager.instance.PlayCloseTile();
                    }
                }
                else
                {
                    // Emptying the long grid unlocks the short grid, except when the card opened
                    // with a long position. In that case the short grid stays locked for the whole
                    // session.
                    if (_startTransactionType != TypeOfTransaction.LONG)
                    {
                        _gridShort.AllowInput = true;
                    }
                    _openTilesValueText.gameObject.SetActive(false);
                    _unrealizedGainLossText.gameObject.SetActive(false);
                    onHintEvent?.Invoke(HintEventType.CLOSE_LONG);
                }
                // Runs after the UI updates above, including when the grid empties.
                CheckCreditsAndLeverage(p_currentOwnedTiles, TypeOfTransaction.LONG);
            };
        }

        /// <summary>
        /// Initializes the short grid using the grid object pool and configures it
        /// </summary>
        private void InitializeGridShort()
        {
            // Mirrors InitializeGridLong with the short colour, in the lower slot at y -0.788.
            _gridShort = PoolManager.Instance.Spawn(PoolManager.PoolType.GRID).GetComponent<GridManager>();
            _gridShort.name = "GridShort";
            _gridShort.transform.parent = gameObject.transform;
            _gridShort.transform.localPosition = Vector3.back;

            Color _shortAdjustedColor = GridColors.ShortPositionColor;
            // Apart from the colour, the third Initialize argument is the only setting that
            // differs from the long grid, where it is true.
            _gridShort.Initialize(0, _shortAdjustedColor, false, 0);
            _gridShort.WorldSideLength = 2.75f;
            _gridLong.LockOutOtherTouchReacts = false;
            _gridShort.BuildGrid();
            _gridShort.gameObject.SetActive(false);
            _gridShort.transform.localPosition = new Vector3(1.66f, -0.788f, -0.1f);
            // The short restriction trigger is initialised along with its grid. It stays inactive
            // until ActivateRestrictionTriggers.
            ListenGridShortEvents();
            _shortRestrictionTrigger.AInitialize();
        }

        /// <summary>
        /// Listener for gridShort events
        /// </summary>
        private void ListenGridShortEvents()
        {
            // Mirror of the long listener. Owning short tiles locks long input, fires OPEN_SHORT
            // once, and repoints _openTilesValueText to the short label.
            _gridShort.onTilesChanged += (p_currentOwnedTiles, p_previousOwnedTiles) =>
            {
                if (p_currentOwnedTiles > 0)
                {
                    // The hint fires only on the change that locks the long grid.
                    if (_gridLong.AllowInput)
                    {
                        onHintEvent?.Invoke(HintEventType.OPEN_SHORT);
                    }

                    _gridLong.AllowInput = false;
                    _openTilesValueText = _shortOpenTilesValueText;
                    _openTilesValueText.gameObject.SetActive(true);
                    // Same cash display as the long grid. For example, 2 tiles become the currency
                    // symbol plus "40,000".
                    _openTilesValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + (p_currentOwnedTiles * GridTileValue).ToString("###,###,###,###");
                    // The indicator colour depends on the sign of the gain, not on the grid: a
                    // gain shows the long colour even on the short grid.
                    if (_unrealizedGain != 0 && _canShowGainLoss)
                    {
                        _unrealizedGainLossText.gameObject.SetActive(true);
                        SetUnrealizedGainLossText();
                        if (_unrealizedGain > 0)
                        {
                            _returnIndicatorRenderer.material.color = GridColors.LongPositionColor;
                        }
                        else if (_unrealizedGain < 0)
                        {
                            _returnIndicatorRenderer.material.color = GridColors.ShortPositionColor;
                        }
                    }
                    else
                    {
                        _unrealizedGainLossText.gameObject.SetActive(false);
                    }
                    // The sound follows the direction of the change, as in the long listener.
                    if (p_currentOwnedTiles > p_previousOwnedTiles)
                    {
                        AudioManager.instance.PlayOpenTile();
                    }
                    else if (p_currentOwnedTiles < p_previousOwnedTiles)
                    {
                        AudioManager.instance.PlayCloseTile();
                    }
                }
                else
                {
                    // Emptying the short grid unlocks the long grid, except when the card opened
                    // with a short position.
                    if (_startTransactionType != TypeOfTransaction.SHORT)
                    {
                        _gridLong.AllowInput = true;
                    }
                    _openTilesValueText.gameObject.SetActive(false);
                    _unrealizedGainLossText.gameObject.SetActive(false);
                    onHintEvent?.Invoke(HintEventType.CLOSE_SHORT);
                }
                // Runs after the UI updates above, including when the grid empties.
                CheckCreditsAndLeverage(p_currentOwnedTiles, TypeOfTransaction.SHORT);
            };
        }

        /// <summary>
        /// Update grid according to information received
        /// </summary>
        /// <param name="p_securityAttributes"></param>
        /// <param name="p_canShowGainLoss"></param>
        public void UpdateGridInformation(SecurityInfoCardAttributes p_securityAttributes, bool p_canShowGainLoss)
        {
            // All inputs come from _securityInfoAttributes and not from p_securityAttributes. The
            // locals _unrealizedGain and _leverage shadow the fields, which are written through
            // this.
            int _numberOfOpenTiles = _securityInfoAttributes.numberOfOpenTiles;
            float _unrealizedGain = _securityInfoAttributes.unrealizedGain;
            bool _canDoTransactions = _securityInfoAttributes.canDoTransactions;
            DirectionType _positionType = _securityInfoAttributes.positionType;
            float _leverage = _securityInfoAttributes.leverage;
            float _marketCap = _securityInfoAttributes.marketCap;
            float _totalLong = _securityInfoAttributes.totalLong;
            float _totalShort = _securityInfoAttributes.totalShort;

            // Both grids lose their delta overlays and drop to zero active tiles, so a reused card
            // does not keep the previous security's tiles.
            _gridLong.DeltaTileValues = null;
            _gridLong.EvaluateDeltas();
            _gridLong.ActivateTiles(0);

            _gridShort.DeltaTileValues = null;
            _gridShort.EvaluateDeltas();
            _gridShort.ActivateTiles(0);

            // Leverage 1 or more uses the leveraged credits formula, and anything lower uses the
            // net-position formula.
            _doesCheckCreditsAndLeverage = _leverage >= 1 ? true : false;
            _currentMarketCap = _marketCap;

            //calculate the "cash" of this security position
            float thisSecurityPosition = _numberOfOpenTiles * GridTileValue;

            //calculate totals for long and short, adding the current security postion
            float playerLongTiles = _positionType == DirectionType.LONG ? 0 : thisSecurityPosition;
            // The existing position's value goes into the variable named for the other direction,
            // the same pattern as CheckCreditsAndLeverage.
            float playerShortTiles =_positionType == DirectionType.SHORT ? 0 : thisSecurityPosition;

            if (_doesCheckCreditsAndLeverage)
            {
                // The field is updated only on this branch. A card opened with leverage below 1
                // keeps the value from an earlier call.
                this._leverage = _securityInfoAttributes.leverage;
                //calculates the remaining credits the user has to trade
                float _totalPosition = CalculateTotalPosition(_totalLong - playerShortTiles , _totalShort - playerLongTiles);
                float _creditsLeft = CalculateCreditsLeft(_totalPosition);

                // With an existing position, the result only sets _isOutOfCredits. Without one,
                // the figure is stored in _totalFromOtherTrades.
                if (_numberOfOpenTiles != 0)
                {
                    //if the security already has owned tiles, check if remaining credits are low (negative)
                    if (_creditsLeft < 0)
                    {
                        //set flag for checking if the user is out of credits
                        _isOutOfCredits = true;
                    }
                    else
                    {
                        //this flag will forbid the user to exceed the remaining credits
                        _isOutOfCredits = false;
                    }
                }
                else
                {
                    //save the available credits so when the user opens a security already opened,
                    //we don't need to calculate the available credits again 
                    _totalFromOtherTrades = _creditsLeft;
                }

                // The credits line is refreshed whether or not a position already exists.
                UpdateCreditsLeftText(_creditsLeft);
            }
            else
            {
                // The arguments go in swapped order, so p_extraLong receives playerShortTiles.
                float _creditsRatio = CalculateCreditsLeftNoLeverage(playerShortTiles, playerLongTiles);
                UpdateCreditsLeftText(_creditsRatio);
            }

            //restriction triggers only catch taps when transactions are not allowed
            if (_canDoTransactions)
            {
                // When trades are allowed the triggers are switched off. Otherwise they are
                // switched on, so taps on a locked grid raise onTapRestrictionTrigger.
                DeactivateRestrictionTriggers();
            }
            else
            {
                ActivateRestrictionTriggers();
            }

            // Both grids start with the same input state. The tile listeners lock one grid as soon
            // as the other owns tiles.
            _gridLong.AllowInput = _canDoTransactions;
            _gridShort.AllowInput = _canDoTransactions;

            // Read by both tile listeners, so every later tile change follows this same gain/loss
            // visibility choice.
            _canShowGainLoss = p_canShowGainLoss;

            //config grid using attributes received in this info card attributes
            _startOpenTiles = _numberOfOpenTiles;
            this._unrealizedGain = _unrealizedGain;

            var _deltaTileValuesPos = new List<KeyValuePair<Color, float> >();

            // Gain converted to tiles. For example, 30000 gives 1.5, and the short branch negates
            // it to -1.5 before handing it to the grid.
            float returnValueTiles = _unrealizedGain / GridTileValue;

            // Only the grid matching the existing position is filled. A NONE direction skips both
            // branches and leaves both grids empty.
            if (_positionType == DirectionType.LONG)
            {
                _gridShort.DeltaTileValues = null;
                _gridShort.EvaluateDeltas();
                
                // The tile count is passed with one added. The code below reads CurrentOwnedTiles
                // back instead of assuming the count it passed.
                _gridLong.ActivateTiles(_startOpenTiles + 1);

                if (_gridLong.CurrentOwnedTiles > 0)
                {
                    this._unrealizedGain = _unrealizedGain;
                    _openTilesValueText = _longOpenTilesValueText;
                    _openTilesValueText.gameObject.SetActive(true);
                    _openTilesValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + (_gridLong.CurrentOwnedTiles * GridTileValue).ToString("###,###,###,###");
                    // The delta overlay and the gain/loss text appear together. When either
                    // condition fails, the overlay is cleared so a previous security's delta does
                    // not stay on the grid.
                    if (_unrealizedGain != 0 && _canShowGainLoss)
                    {
                        var c = GridColors.LongPositionUnrealizedGainColor;
                        _deltaTileValuesPos.Add(new KeyValuePair<Color, float>(c, returnValueTiles));
                        _gridLong.DeltaTileValues = _deltaTileValuesPos;
                        _gridLong.EvaluateDeltas();
                        
                        _unrealizedGainLossText.gameObject.SetActive(true);
                        SetUnrealizedGainLossText();
                        if (_unrealizedGain > 0)
                        {
                            _returnIndicatorRenderer.material.color = GridColors.LongPositionColor;
                        }
                        else if (_unrealizedGain < 0)
                        {
                            _returnIndicatorRenderer.material.color = GridColors.ShortPositionColor;
                        }
                    }
                    else
                    {
                        _gridLong.DeltaTileValues = null;
                        _gridLong.EvaluateDeltas();
                        
                        _unrealizedGainLossText.gameObject.SetActive(false);
                    }
                }
                else
                {
                    _openTilesValueText.gameObject.SetActive(false);
                    _unrealizedGainLossText.gameObject.SetActive(false);
                }
            }
            else if (_positionType == DirectionType.SHORT)
            {
                _gridLong.DeltaTileValues = null;
                _gridLong.EvaluateDeltas();
                
                _gridShort.ActivateTiles(_startOpenTiles + 1);

                // Mirror of the long branch for an existing short position.
                if (_gridShort.CurrentOwnedTiles > 0)
                {
                    this._unrealizedGain = _unrealizedGain;
                    _openTilesValueText = _shortOpenTilesValueText;
                    _openTilesValueText.gameObject.SetActive(true);
                    _openTilesValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + (_gridShort.CurrentOwnedTiles * GridTileValue).ToString("###,###,###,###");
                    if (_unrealizedGain != 0 && _canShowGainLoss)
                    {
                        var c = GridColors.ShortPositionUnrealizedGainColor;
                        // The short grid receives the negated tile delta, so the sign is flipped
                        // compared with the long grid.
                        _deltaTileValuesPos.Add(new KeyValuePair<Color, float>(c, -returnValueTiles));
                        _gridShort.DeltaTileValues = _deltaTileValuesPos;
                        _gridShort.EvaluateDeltas();
                        
                        _unrealizedGainLossText.gameObject.SetActive(true);
                        SetUnrealizedGainLossText();
                        if (_unrealizedGain > 0)
                        {
                            _returnIndicatorRenderer.material.color = GridColors.LongPositionColor;
                        }
                        else if (_unrealizedGain < 0)
                        {
                            _returnIndicatorRenderer.material.color = GridColors.ShortPositionColor;
                        }
                    }
                    else
                    {
                        _gridShort.DeltaTileValues = null;
                        _gridShort.EvaluateDeltas();
                        
                        _unrealizedGainLossText.gameObject.SetActive(false);
                    }
                }
                else
                {
                    _openTilesValueText.gameObject.SetActive(false);
                    _unrealizedGainLossText.gameObject.SetActive(false);
                }
            }

            // Short is tested before long. After the resets above, at most one grid can hold
            // tiles, so the order only decides which direction wins if both ever did.
            if (_gridShort.CurrentOwnedTiles == 0 && _gridLong.CurrentOwnedTiles == 0)
            {
                _startTransactionType = TypeOfTransaction.NONE;
            }
            else if (_gridShort.CurrentOwnedTiles > 0)
            {
                _startTransactionType = TypeOfTransaction.SHORT;
            }
            else if (_gridLong.CurrentOwnedTiles > 0)
            {
                _startTransactionType = TypeOfTransaction.LONG;
            }
        }

        /// <summary>
        /// Method used to set the unrealized gain/loss that is shown next to the position tiles value
        /// </summary>
        private void SetUnrealizedGainLossText()
        {
            // Losses appear in parentheses without a minus sign. For example, -12500 shows as "("
            // + symbol + "12,500)", and a gain of 12500 shows as symbol + "12,500". All callers
            // shown check for a non-zero gain first.
            if (_unrealizedGain < 0)
            {
                _unrealizedGainLossText.text = "(" + BeltatoBackend.instance.UserManager.GetCurrencySymbol() + Mathf.Abs(_unrealizedGain).ToString("###,###,###,###") + ")";
            }
            else
            {
                _unrealizedGainLossText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + _unrealizedGain.ToString("###,###,###,###");
            }
        }

        #endregion GRID MANAGER

        #region RESTRICTION TRIGGERS
        /// <summary>
        /// Forwards taps on the restriction triggers
        /// </summary>
        private void HandleTapRestrictionTrigger(FingerDownEvent p_fingerDownEvent)
        {
            // Both restriction triggers share this handler, so the event does not say which grid
            // was tapped.
            onTapRestrictionTrigger?.Invoke();
        }


        /// <summary>
        /// Activate restriction triggers tap events
        /// </summary>
        /// <param name="p_long">long grid</param>
        /// <param name="p_short">short grid</param>
        public void ActivateRestrictionTriggers(bool p_long = true, bool p_short = true)
        {
            // Removing the handler before adding it keeps exactly one subscription when this is
            // called repeatedly, so a single tap never raises the event twice.
            if (p_long)
            {
                _longRestrictionTrigger.gameObject.SetActive(true);
                _longRestrictionTrigger.onFingerDown -= HandleTapRestrictionTrigger;
                _longRestrictionTrigger.onFingerDown += HandleTapRestrictionTrigger;
            }

            if (p_short)
            {
                _shortRestrictionTrigger.gameObject.SetActive(true);
                _shortRestrictionTrigger.onFingerDown -= HandleTapRestrictionTrigger;
                _shortRestrictionTrigger.onFingerDown += HandleTapRestrictionTrigger;
            }
        }

        /// <summary>
        /// Deactivated restriction triggers tap events
        /// </summary>
        ///  <param name="p_long">long grid</param>
        /// <param name="p_short">short grid</param>
        public void DeactivateRestrictionTriggers(bool p_long = true, bool p_short = true)
        {
            // Hides each selected trigger and drops its handler. Removing a handler that is not
            // subscribed does nothing, so repeated calls are harmless.
            if (p_long)
            {
                _longRestrictionTrigger.gameObject.SetActive(false);
                _longRestrictionTrigger.onFingerDown -= HandleTapRestrictionTrigger;
            }
            if (p_short)
            {
                _shortRestrictionTrigger.gameObject.SetActive(false);
                _shortRestrictionTrigger.onFingerDown -= HandleTapRestrictionTrigger;
            }
        }
        #endregion RESTRICTION TRIGGERS

        #region ANIMATIONS

        /// <summary>
        /// Animation to show that the trade was leveraged
        /// </summary>
        private void ShowLeverageWarningAnimation(float p_duration)
        {
            // The objects are activated before the fade so it is visible. Any running warning fade
            // is cancelled so two tweens never write the alpha at once.
            _leveragedTradeHeaderText.gameObject.SetActive(true);
            _leveragedTradeWarningSign.gameObject.SetActive(true);

            _portfolioLeverageTweenService.CancelTween();

            // A zero duration snaps to fully visible without tweening.
            if (p_duration == 0f)
            {
                SetLeverageWarningAlpha(1);
                return;
            }

            // The fade starts from the header's current alpha, so an interrupted hide turns back
            // smoothly instead of jumping.
            var _initialAlpha = _leveragedTradeHeaderText.color.a;

            _portfolioLeverageTweenService.StartNewTween(_initialAlpha,
                                                               1,
                                                               p_duration,
                                                               EaseType.CUBIC_OUT,
                                                               (p_value) => { SetLeverageWarningAlpha(p_value); });
        }

        /// <summary>
        /// Uses the same tween service as the show fade, which it cancels first. A zero duration
        /// snaps the alpha to 0 without deactivating the objects.
        /// </summary>
        private void HideLeverageWarningAnimation(float p_duration)
        {
            _portfolioLeverageTweenService.CancelTween();

            if (p_duration == 0f)
            {
                SetLeverageWarningAlpha(0);
                return;
            }

            var _initialAlpha = _leveragedTradeHeaderText.color.a;

            _portfolioLeverageTweenService.StartNewTween(_initialAlpha,
                                                               0,
                                                               p_duration,
                                                               EaseType.CUBIC_OUT,
                                                               (p_value) => { SetLeverageWarningAlpha(p_value); },
                                                               () =>
                                                               {
                                                                   // The warning objects are deactivated only in the
                                                                   // completion callback, once the fade has finished,
                                                                   // so they stay visible while fading out.
                                                                   _leveragedTradeHeaderText.gameObject.SetActive(false);
                                                                   _leveragedTradeWarningSign.gameObject.SetActive(false);
                                                               });
        }
        #endregion ANIMATIONS

        #region CONFIRM BUTTON

        
        /// <summary>
        /// The press handler is removed before being added, so calling this again does not stack
        /// subscriptions.
        /// </summary>
        private void InitializeConfirmButton()
        {
            _confirmButton.AInitialize();
            _confirmButton.EnableInputCollider();
            
            _confirmButton.onButtonPress -= HandleOnConfirmButtonPressed;
            _confirmButton.onButtonPress += HandleOnConfirmButtonPressed;
        }

        /// <summary>
        /// Forwards the press to onButtonConfirm. Nothing happens when no one is subscribed.
        /// </summary>
        private void HandleOnConfirmButtonPressed(FingerUpEvent p_fingerUpEvent)
        {
            onButtonConfirm?.Invoke();
        }

        /// <summary>
        /// Enable confirm button based on certain conditions
        /// </summary>
        public void EnableConfirmButton(bool p_ignoreLeverage = false)
        {
            // An out-of-credits state blocks activation unless the caller explicitly ignores it.
            if (_isOutOfCredits == false || p_ignoreLeverage == true )
            {
                ActivateConfirmButton();
            }
        }

        /// <summary>
        /// Activate confirm button
        /// </summary>
        private void ActivateConfirmButton()
        {
            // The colour is captured once and only its alpha is tweened, from the current alpha to
            // 1 over 0.25 seconds. The input collider is enabled right away rather than when the
            // fade ends.
            var _initialColorAlpha = _confirmButton.gameObject.GetComponent<Renderer>().material.GetColor("_Color").a;
            Color __color = _confirmButton.gameObject.GetComponent<Renderer>().material.GetColor("_Color");
            _confirmButtonColorTweenService.StartNewTween(_initialColorAlpha,
                1f,
                0.25f,
                EaseType.CUBIC_OUT,
                (p_value) =>
                {
                    __color.a = p_value;
                    _confirmButton.gameObject.GetComponent<Renderer>().material.SetColor("_Color", __color);
                });
            _confirmButton.EnableInputCollider();
        }

        /// <summary>
        /// Deactivate confirm button
        /// </summary>
        public void DisableConfirmButton()
        {
            // Fades the button to 0.3 alpha so it stays visible as disabled. The collider is
            // turned off at once, so presses are refused during the fade.
            var _initialColorAlpha = _confirmButton.gameObject.GetComponent<Renderer>().material.GetColor("_Color").a;
            Color __color = _confirmButton.gameObject.GetComponent<Renderer>().material.GetColor("_Color");

            _confirmButtonColorTweenService.StartNewTween(_initialColorAlpha,
                0.3f,
                0.25f,
                EaseType.CUBIC_OUT,
                (p_value) =>
                {
                    __color.a = p_value;
                    _confirmButton.gameObject.GetComponent<Renderer>().material.SetColor("_Color", __color);
                });
            _confirmButton.DisableInputCollider();
        }

        #endregion CONFIRM BUTTON

        /// <summary>
        /// Get reference data for grid events with trackpad
        /// </summary>
        /// <param name="p_longGridBackdrop"></param>
        /// <param name="p_longGridDrag"></param>
        /// <param name="p_shortGridBackdrop"></param>
        /// <param name="p_shortGridDrag"></param>
        public void GetReferenceForGridEventsWithTrackpad(ref Transform p_longGridBackdrop, ref Action<DragInfo> p_longGridDrag, ref Transform p_shortGridBackdrop, ref Action<DragInfo> p_shortGridDrag)
        {
            // Both backdrops are written through ref. The drag handlers are combined with += into
            // the caller's delegates, so handlers the caller already holds stay attached.
            p_longGridBackdrop =  _gridLong.gridBackdrop.transform;
            p_shortGridBackdrop = _gridShort.gridBackdrop.transform;

            p_longGridDrag += _gridLong.GridManagerTrackpadDrag;
            p_shortGridDrag += _gridShort.GridManagerTrackpadDrag;
        }

        /// <summary>
        /// Returns both grids to the pool and switches off the restriction triggers. Setting both
        /// visibilities to true disables the grid hiders before the base clean.
        /// </summary>
        public override void Clean()
        {
            DespawnGrids();
            DeactivateRestrictionTriggers();
            SetLongGridVisibility(true);
            SetShortGridVisibility(true);
            base.Clean();
        }

        protected override void CleanEvents()
        {
            // The confirm subscribers are dropped before the base clears its own events.
            onButtonConfirm = null;
            base.CleanEvents();
        }

        protected override void CleanTweensAndTimers()
        {
            // Cancels all three fades, so no tween callback writes to a material or text after the
            // card is cleaned.
            _confirmButtonColorTweenService.CancelTween();
            _portfolioLeverageTweenService.CancelTween();
            _showHideInfoLabelsTweenService.CancelTween();
            base.CleanTweensAndTimers();
        }
        #endregion MANAGEMENT
    }
}
