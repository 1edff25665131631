/*
 * Runs a card in a Unity scene: a background quad with interchangeable materials, a date label and
 * four child forms (spatial tile, spatial point, stacked tile, table), of which one is active at a
 * time. Most object, connector and scaling calls are passed on to the active form, and the form
 * and gesture events come back out as the card's own events. The shared state is _cardData, which
 * holds the date, step, scaling, sizes, axis types and current form; it goes by ref into the
 * active form's Activate. AInitialize must run first, because it builds the tween services, date
 * label, input, backgrounds and forms before any data is applied. ChangeForm then swaps forms,
 * with input detached until the new form runs its finish callback. Backgrounds can change
 * instantly, by an alpha cross-fade, or by a tween-driven circle cut out of the old background.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// The GameObject needs a FingerGestureListener and a BoxCollider as well: initialization
    /// subscribes to the listener fetched with GetComponent, and SetCardSize casts the collider to
    /// BoxCollider. The small and large date meshes, the strips and the background list are
    /// assigned in the Inspector.
    /// </summary>
    public class Card : MonoBehaviour
    {
        /// <summary>
        /// Keys of the background dictionary. NONE (-1) serves as the "no pending circular fade"
        /// value of _lastBackgroundType, and ContainsKey checks guard the lookups made with it.
        /// </summary>
        public enum CardBackgroundType
        {
            NONE = -1,

            DEFAULT,

            SANDBOX,

            REALM,

            INFO
        };

        /// <summary>
        /// Returned by GetCardType; this class reports DEFAULT, and because the method is virtual a
        /// subclass can report another kind.
        /// </summary>
        public enum CardType
        {
            DEFAULT,
            SECURITY_INFO,
            SECURITY_GROUP_INFO,
            SECURITY_PAIR_INFO,
            PORTFOLIO_INFO,
            COMPETE_MASTER_PORTFOLIO,
            SIMULATE_PORTFOLIO_INFO,
            COMPETE_CREATE_STRATEGY_PORTFOLIO_INFO,
            COMPETE_STRATEGY_PORTFOLIO_INFO,
            COMPETE_SUBPORTFOLIO_INFO,
            INTRO_MODULE_INFO
        }

        /// <summary>
        /// Drives UpdateDateText. NONE is the starting value of _previousType, so the first DATE,
        /// STEP or HIDDEN seen counts as a change and fades; as a show type, NONE leaves the label
        /// as it is.
        /// </summary>
        public enum DateShowType
        {
            /// <summary>
            /// Show date in the date text.
            /// </summary>
            DATE,

            /// <summary>
            /// Show step in the date text.
            /// </summary>
            STEP,

            /// <summary>
            /// Hide the date text.
            /// </summary>
            HIDDEN,

            NONE
        }

        /// <summary>
        /// Chooses the TextMesh that SetDateSizeType makes dateText; NONE keeps the small mesh as
        /// the reference but hides both.
        /// </summary>
        public enum DateSizeType
        {
            SMALL,
            LARGE,
            NONE
        }

        /// <summary>
        /// Stored on the card and given to the spatial forms when they activate, or later through
        /// ChangeBusinessObjectTextsState.
        /// </summary>
        public enum BusinessObjectTextsShowType
        {
            HIDDEN,
            PERCENTAGE,
            TICKER
        }

        /// <summary>
        /// The numbers are fixed explicitly. A new card defaults to RISK on x and RETURN on y
        /// unless AInitialize receives boxed values of this type at argument indexes 7 and 8.
        /// </summary>
        public enum AxisValueType
        {
            RISK = 0,
            RETURN = 1,
            BOOK_TO_MARKET = 2,
            EARNINGS_TO_PRICE = 3,
            SLOPE = 4,
            CORRELATION = 5,
            ACCRUAL = 6,
            ALPHA = 7,
            BETA = 8,
            ABSOLUTE = 9,
            POSITIVE = 10,
        };

        /// <summary>
        /// Stored in the card data and passed to the current spatial form by
        /// ChangeEquityGraphicComplementState; a new card starts at NONE unless argument index 6
        /// says otherwise.
        /// </summary>
        public enum EquityGraphicComplementType
        {
            NONE,
            SLOPE,
            RATIO_BOX_BOOK_TO_MARKET,
            RATIO_BOX_EARNINGS_TO_PRICE,
            RATIO_BOX_ACCRUAL
        }

        /// <summary>
        /// Which pages a data request covers.
        /// </summary>
        public enum RequestDataScope
        {
            VISIBLE_PAGE
        }

        #region Class Vars
        /// <summary>
        /// Inspector-set backgrounds. InitializeBackgroundDictionary copies them into
        /// _dictBackgroundStructs by their backgroundType, so each type may appear only once, or
        /// Dictionary.Add throws.
        /// </summary>
        public List<BackgroundStruct> listBackgroundStructs;
        /// <summary>
        /// Points at whichever of _smallMesh or _largeMesh SetDateSizeType chose; every date text,
        /// colour and fade update writes through this reference.
        /// </summary>
        public TextMesh dateText;
        /// <summary>
        /// Strips that shade the part of the card left of x = 0 when the x axis is RISK and the
        /// minimum x scaling is negative. Either may be unassigned, and the strip code then skips
        /// its work.
        /// </summary>
        public GameObject filledBackgroundMinScalingUnderZero;
        public GameObject stripedBackgroundMinScalingUnderZero;

        /// <summary>
        /// Live card state, created or cloned in AInitialize. ChangeForm passes it by ref to the
        /// active form, and GetCardData hands out this same instance.
        /// </summary>
        protected CardSerializedData _cardData;

        /// <summary>
        /// Committed background. During a fade it keeps naming the old background until the tween's
        /// finish callback, and the per-step lambdas depend on that.
        /// </summary>
        protected CardBackgroundType _backgroundType;
        protected DateShowType _dateShowType;
        protected BusinessObjectTextsShowType _businessObjectTextsShowType;

        /// <summary>
        /// These three flags are stored here and handed to the spatial forms on activation, so
        /// changes reach a form that is activated later.
        /// </summary>
        protected bool _hideObjectsOutOfCard;
        protected bool _businessObjectCollidersEnabled;
        protected bool _connectorCollidersEnabled;

        /// <summary>
        /// Fetched from this GameObject in InitializeInputListener; the gesture handlers are
        /// attached to it and detached from it as forms change or twists run.
        /// </summary>
        protected FingerGestureListener _inputListener;
        /// <summary>
        /// Latch that lets one twist gesture raise at most one direction event: it is set when the
        /// twist starts and cleared when an event fires.
        /// </summary>
        protected bool _canListenToTwistInput;

        /// <summary>
        /// Show type seen by the previous UpdateDateText; when it differs from the current one, the
        /// label fades instead of snapping on or off.
        /// </summary>
        protected DateShowType _previousType = DateShowType.NONE;

        protected Dictionary<CardBackgroundType, BackgroundStruct> _dictBackgroundStructs;
        /// <summary>
        /// Built once by InitializeForms with only the keys SPATIAL_TILE, SPATIAL_POINT,
        /// STACKED_TILE and TABLE. Indexing with FormType.NONE throws, so every call that uses
        /// _cardData.currentForm needs a form to have been chosen.
        /// </summary>
        protected Dictionary<FormType, Form> _dictForms;

        /// <summary>
        /// The two date label meshes; only one is referenced as dateText at a time.
        /// </summary>
        [SerializeField] private TextMesh _smallMesh;
        [SerializeField] private TextMesh _largeMesh;

        // Last background for circular fade effect
        private CardBackgroundType _lastBackgroundType = CardBackgroundType.NONE;

        /// <summary>
        /// Renderers of the two strips, cached in AInitialize for SetAlpha, which switches them on
        /// and off and sets their colour alpha.
        /// </summary>
        private Renderer _stripedBackgroundRenderer;
        private Renderer _filledBackgroundRenderer;

        /// <summary>
        /// One service runs date-label fades and the other runs background changes, so each kind is
        /// started and cancelled on its own service.
        /// </summary>
        private Albeza.TweenService.ITweenService _fadeTextTweenService;
        private Albeza.TweenService.ITweenService _changeBackgroundTweenService;
        #endregion

        #region Events
        /// <summary>
        /// Raw gestures relayed from the FingerGestureListener while the handlers are attached;
        /// ChangeForm, twists and form requests detach some or all of them.
        /// </summary>
        public event System.Action<TapGesture> onTap;
        public event System.Action<FingerDownEvent> onFingerDown;
        public event System.Action<PinchGesture> onPinch;
        public event System.Action<DragGesture> onDrag;
        /// <summary>
        /// Raised at most once per twist gesture: a positive total rotation raises left and a
        /// negative one raises right.
        /// </summary>
        public event System.Action onTwistToLeft;
        public event System.Action onTwistToRight;

        /// <summary>
        /// Relayed from the forms. The business object and connector events add the FormType of the
        /// form that raised them.
        /// </summary>
        public event System.Action<FingerUpEvent, List<BusinessObject>> onRequestBusinessObjectSelector;
        public event System.Action<float> onChangeAxisRulerTransition;
        public event System.Action<AxisValueType, AxisValueType> onChangeAxisRulerText;

        public event System.Action<BusinessObject, FormType> onPressBusinessObject;
        public event System.Action<BusinessObject, FormType> onReleaseBusinessObject;
        public event System.Action<BusinessObject, FormType> onTapBusinessObject;
        public event System.Action<object> onFingerDownBusinessObject;
        public event System.Action<object> onSwipeDownBusinessObject;

        public event System.Action<Connector, FormType> onTapConnector;

        public event System.Action onRequestCompositeIndexesToAdd;
        public event System.Action<List<string>> onRequestSecuritiesToAdd;
        /// <summary>
        /// Raised only by ChangeBackgroundWithFade, once its tween has committed the new type.
        /// </summary>
        public event System.Action<CardBackgroundType> onFinishedBackgroundChangeAnimation;
        /// <summary>
        /// Raised at the end of SetMinMaxScaling with the new minimum and maximum.
        /// </summary>
        public event System.Action<Vector2, Vector2> onChangeScale;

        /// <summary>
        /// Argument order differs: finished gets (new form, previous form), started gets (previous,
        /// new), and the step event gets (to, from, step).
        /// </summary>
        public event System.Action<FormType, FormType> onFinishedTransitionToCurrentForm;
        public event System.Action<FormType, FormType> onStartedTransitionToCurrentForm;
        public event System.Action<FormType, FormType, float> onFormTransitionStep;

        public event System.Action<bool> onRequestEnableFormInputs;
        /// <summary>
        /// Forwarded from the stacked tile form with its current and available securities counts.
        /// </summary>
        public event System.Action<int, int> onStackedTileFormChangeSecuritiesCount;
        public event System.Action<bool> onRequestStackedTileIsInteractable;
        public event System.Action<bool> onRequestStackedTileEnableDropdowns;

        #endregion

        /// <summary>
        /// Sets up the card and applies data in one of three layouts chosen by the type of
        /// p_dataArgs[0]. CardSerializedData restores a saved card. TimePeriodVO starts a dated
        /// card from [1] date, [2] min scaling, [3] max scaling, [4] size and [5] FormType.
        /// Anything else starts an undated card from [0] size, [1] min scaling and [2] max scaling.
        /// In the last two layouts, indexes 6 to 8 may carry the graphic complement and the x and y
        /// axis types. p_dataArgs must hold at least one element.
        /// </summary>
        public virtual void AInitialize(CardBackgroundType p_backgroundType, BusinessObjectTextsShowType p_businessObjectTextsShowType, DateShowType p_dateShowType, DateSizeType p_dateSizeType, bool p_hideObjectsOutsideCard, bool p_businessObjectCollidersEnabled, bool p_connectorCollidersEnabled, params object[] p_dataArgs)
        {
            // Init variables for fade effect
            _fadeTextTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _changeBackgroundTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            // Chooses dateText first, because the date updates further down write to it.
            SetDateSizeType(p_dateSizeType);

            // Input, backgrounds and forms must exist before data is applied: SetCardSize,
            // SetMinMaxScaling and SetAlpha read the current background entry, and ChangeForm
            // indexes the form dictionary.
            InitializeInputListener();
            InitializeBackgroundDictionary(p_backgroundType);
            InitializeForms();
            // Uses the _backgroundType that InitializeBackgroundDictionary just stored to pick the
            // sandbox or the regular strip palette.
            UpdateStripedBackgroundColor();

            _businessObjectTextsShowType = p_businessObjectTextsShowType;
            _hideObjectsOutOfCard = p_hideObjectsOutsideCard;

            _businessObjectCollidersEnabled = p_businessObjectCollidersEnabled;
            _connectorCollidersEnabled = p_connectorCollidersEnabled;
            // Cached here because SetAlpha at the end of this method switches these renderers.
            if (stripedBackgroundMinScalingUnderZero != null)
                _stripedBackgroundRenderer = stripedBackgroundMinScalingUnderZero.GetComponent<Renderer>();
            if (filledBackgroundMinScalingUnderZero != null)
                _filledBackgroundRenderer = filledBackgroundMinScalingUnderZero.GetComponent<Renderer>();
                
            if (p_dataArgs[0] is CardSerializedData)    // Exist a previus Card data to deserialize
            {
                _cardData = (CardSerializedData)((CardSerializedData)p_dataArgs[0]).Clone();
                // The saved form is set aside and currentForm is reset to NONE; otherwise
                // ChangeForm below would find equal forms and return without activating anything.
                FormType currentForm = _cardData.currentForm;
                _cardData.currentForm = FormType.NONE;

                // Size, position and date go into _cardData before ChangeForm, so the form's
                // Activate receives them.
                SetOriginalCardSize(_cardData.originalCardSize);
                SetOriginalCardPosition(_cardData.originalCardPosition);
                SetCardDate(_cardData.date);

                ChangeForm(currentForm, null);
                // Scaling is applied once the restored form is active, so the representation
                // refresh inside SetMinMaxScaling reaches its objects; the axis minimums and
                // maximums are then recomputed for the rounded page step.
                SetMinMaxScaling(_cardData.minScaling, _cardData.maxScaling);
                _cardData.RecalculateMinMaxAxisValuesForStep(_cardData.roundedCurrentStepInPage);
                SetDateShowType(p_dateShowType);
            }
            else
            {
                _cardData = new CardSerializedData();
                // Optional trailing arguments: 6 is the graphic complement, 7 the x type and 8 the
                // y type. A six-element array, for example, falls back to NONE, RISK and RETURN.
                _cardData.equityGraphicComplementState = p_dataArgs.Length > 6 ? (EquityGraphicComplementType)p_dataArgs[6] : EquityGraphicComplementType.NONE;
                _cardData.xAxisValueType = p_dataArgs.Length > 7 ? (AxisValueType)p_dataArgs[7] : AxisValueType.RISK;
                _cardData.yAxisValueType = p_dataArgs.Length > 8 ? (AxisValueType)p_dataArgs[8] : AxisValueType.RETURN;
                _cardData.currentForm = FormType.NONE;
                // Resets the risk and return extremes held by the card data before any object is
                // added.
                _cardData.ResetMinMaxRiskReturn();

                if (p_dataArgs[0] is TimePeriodVO)
                {
                    _cardData.timePeriodVO = (TimePeriodVO)((TimePeriodVO)p_dataArgs[0]).Clone();
                    // A current period with no start date (MinValue) is collapsed onto its end
                    // date and step, and one with no end date onto its start, so both ends hold a
                    // value. The page bounds pass through unchanged, and the frequency comes from
                    // the card data.
                    if (_cardData.timePeriodVO.currentPeriod.startDate == System.DateTime.MinValue)
                    {
                        _cardData.timePeriodVO.SetCurrentPeriod(_cardData.timePeriodVO.currentPeriod.endDate, _cardData.timePeriodVO.currentPeriod.endStep, _cardData.timePeriodVO.currentPeriod.endDate, _cardData.timePeriodVO.currentPeriod.endStep, _cardData.timePeriodVO.currentPeriod.timePeriodType, _cardData.analysisFrequency, _cardData.timePeriodVO.currentPeriod.currentPage.startPageDate, _cardData.timePeriodVO.currentPeriod.currentPage.startPageStep, _cardData.timePeriodVO.currentPeriod.currentPage.endPageDate, _cardData.timePeriodVO.currentPeriod.currentPage.endPageStep);
                    }
                    else if (_cardData.timePeriodVO.currentPeriod.endDate == System.DateTime.MinValue)
                    {
                        _cardData.timePeriodVO.SetCurrentPeriod(_cardData.timePeriodVO.currentPeriod.startDate, _cardData.timePeriodVO.currentPeriod.startStep, _cardData.timePeriodVO.currentPeriod.startDate, _cardData.timePeriodVO.currentPeriod.startStep, _cardData.timePeriodVO.currentPeriod.timePeriodType, _cardData.analysisFrequency, _cardData.timePeriodVO.currentPeriod.currentPage.startPageDate, _cardData.timePeriodVO.currentPeriod.currentPage.startPageStep, _cardData.timePeriodVO.currentPeriod.currentPage.endPageDate, _cardData.timePeriodVO.currentPeriod.currentPage.endPageStep);
                    }

                    // Here the form is activated before the date is set. The time period is
                    // already stored, and SetCardDate needs it to derive the step.
                    ChangeForm((FormType)p_dataArgs[5], null);
                    SetCardDate((System.DateTime)p_dataArgs[1]);
                    SetMinMaxScaling((Vector2)p_dataArgs[2], (Vector2)p_dataArgs[3]);
                    SetOriginalCardSize((Vector2)p_dataArgs[4]);
                    SetDateShowType(p_dateShowType);
                }
                else
                {
                    // SetOriginalCardSize runs first because SetMinMaxScaling sizes the strips
                    // from the card width. With currentForm still NONE, the representation refresh
                    // inside SetMinMaxScaling does nothing.
                    SetOriginalCardSize((Vector2)p_dataArgs[0]);
                    SetMinMaxScaling((Vector2) p_dataArgs[1], (Vector2) p_dataArgs[2]);
                    // Cards built this way open in the spatial tile form with the date label faded
                    // out.
                    ChangeForm(FormType.SPATIAL_TILE, null);
                    SetDateShowType(p_dateShowType);
                    SetDateTextActive(false);
                }
            }

            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).RecalculateFormSize(_cardData.cardSize);

            // Makes the form, background and date fully visible and switches the strip renderers
            // on.
            SetAlpha(1f);
        }

        #region Initialization
        /// <summary>
        /// Loads the four form prefabs from Resources, parents each at the card's local origin,
        /// subscribes the card to its events and initializes it. A second call returns at once,
        /// which also keeps the event subscriptions from being added twice.
        /// </summary>
        protected void InitializeForms()
        {
            if (_dictForms != null)
            {
                return;
            }
            _dictForms = new Dictionary<FormType, Form>();
            _dictForms.Add(FormType.SPATIAL_TILE, ((GameObject)Instantiate(Resources.Load("Card/SpatialTileForm"))).GetComponent<SpatialTileForm>());
            _dictForms.Add(FormType.SPATIAL_POINT, ((GameObject)Instantiate(Resources.Load("Card/SpatialPointForm"))).GetComponent<SpatialPointForm>());
            _dictForms.Add(FormType.STACKED_TILE, ((GameObject)Instantiate(Resources.Load("Card/StackedTileForm"))).GetComponent<StackedTileForm>());
            _dictForms.Add(FormType.TABLE, ((GameObject)Instantiate(Resources.Load("Card/TableForm"))).GetComponent<TableForm>());

            foreach (KeyValuePair<FormType, Form> __iteratedForm in _dictForms)
            {
                FormType __iteratedFormType = __iteratedForm.Key;
                Form __iteratedFormInstance = __iteratedForm.Value;
                __iteratedFormInstance.transform.SetParent(transform);
                __iteratedFormInstance.transform.localPosition = Vector3.zero;

                ListenFormEvents(__iteratedFormType, __iteratedFormInstance);

                __iteratedFormInstance.AInitialize();
            }
        }

        /// <summary>
        /// Subscribes the card to one form's events. Generic requests are forwarded as they are,
        /// business object events gain the captured p_formType, and the form's disable and enable
        /// requests detach or reattach the gesture handlers. Spatial forms also report selector
        /// requests, and the tile one reports connector taps; the stacked tile form adds its count,
        /// input, interactable and dropdown requests.
        /// </summary>
        protected void ListenFormEvents(FormType p_formType, Form p_form)
        {
            p_form.onRequestCompositeIndexesToAdd += () =>
            {
                if (onRequestCompositeIndexesToAdd != null)
                {
                    onRequestCompositeIndexesToAdd();
                }
            };

            // Disable and enable requests are expected in pairs, because the enable path adds the
            // handlers without removing them first.
            p_form.onRequestDisableInput += () =>
            {
                DisableInputListenerEvents();
            };

            p_form.onRequestEnableInput += () =>
            {
                EnableInputListenerEvents();
            };

            p_form.onRequestSecuritiesToAdd += (List<string> p_listCompositeIndexCodes) => {
                if (onRequestSecuritiesToAdd != null)
                {
                    onRequestSecuritiesToAdd(p_listCompositeIndexCodes);
                }
            };

            // p_formType is captured per subscription, so each event names the form that raised
            // it, not the card's current form.
            p_form.onPressBusinessObject += (p_businessObject) => {
                if (onPressBusinessObject != null)
                {
                    onPressBusinessObject(p_businessObject, p_formType);
                }
            };

            p_form.onReleaseBusinessObject += (p_businessObject) => {
                if (onReleaseBusinessObject != null)
                {
                    onReleaseBusinessObject(p_businessObject, p_formType);
                }
            };

            p_form.onTapBusinessObject += (p_businessObject) => {
                if (onTapBusinessObject != null)
                {
                    onTapBusinessObject(p_businessObject, p_formType);
                }
            };

            // A form can set the card scaling; this runs the whole SetMinMaxScaling, including
            // background retiling, strip layout and onChangeScale.
            p_form.onRequestCardSetMinMaxScaling += (p_minScaling, p_maxScaling) => {
                SetMinMaxScaling(p_minScaling, p_maxScaling);
            };

            // Fades the date label with form transitions. Going from a spatial form to stacked
            // tile or table sets alpha to 1 - step; going the other way sets it to step. At step
            // 0.25 from SPATIAL_POINT to TABLE the label sits at 0.75. Transitions inside either
            // group leave the label alone.
            p_form.onTransitionStep += (p_toForm, p_fromForm, p_step) => {
                if (p_toForm == FormType.STACKED_TILE || p_toForm == FormType.TABLE)
                {
                    if (p_fromForm == FormType.SPATIAL_TILE || p_fromForm == FormType.SPATIAL_POINT)
                    {
                        SetDateTextAlpha(1-p_step);
                    }
                }
                else if (p_toForm == FormType.SPATIAL_TILE || p_toForm == FormType.SPATIAL_POINT)
                {
                    if (p_fromForm == FormType.STACKED_TILE || p_fromForm == FormType.TABLE)
                    {
                        SetDateTextAlpha(p_step);
                    }
                }

                if (onFormTransitionStep != null)
                {
                    onFormTransitionStep(p_toForm, p_fromForm, p_step);
                }
            };

            if (p_formType == FormType.SPATIAL_TILE || p_formType == FormType.SPATIAL_POINT)
            {
                ((AxisForm)p_form).onRequestBusinessObjectSelector += (FingerUpEvent p_fingerUpEvent, List<BusinessObject> p_listSelectedBusinessObject) => {
                    if (onRequestBusinessObjectSelector != null)
                    {
                        onRequestBusinessObjectSelector(p_fingerUpEvent, p_listSelectedBusinessObject);
                    }
                };
                if (p_formType == FormType.SPATIAL_TILE)
                {
                    ((SpatialTileForm)p_form).onTapConnector += (TapGesture p_tapGesture, Connector p_connectorInstance) => {
                        // A connector tap is forwarded only when the raycast's 3D hit point lies
                        // inside the card background, as IsPointInsideCard judges it.
                        ScreenRaycastData __raycastData = p_tapGesture.Raycast;
                        if (IsPointInsideCard(__raycastData.Hit3D.point))   // The click is inside the card
                        {
                            if (onTapConnector != null)
                            {
                                onTapConnector(p_connectorInstance, p_formType);
                            }
                        }
                    };
                }
            }

            if (p_formType == FormType.STACKED_TILE)
            {
                StackedTileForm __stackedTileForm = (StackedTileForm) p_form;
                // Count changes pass the current and available securities counts through in the
                // same order.
                __stackedTileForm.onChangeSecuritiesCount += (p_securitiesCount, p_avaliableSecuritiesCount) => {
                    if (onStackedTileFormChangeSecuritiesCount != null)
                    {
                        onStackedTileFormChangeSecuritiesCount(p_securitiesCount, p_avaliableSecuritiesCount);
                    }
                };

                __stackedTileForm.onRequestEnableStackedTileInput += (isEnabled) => {
                    if (onRequestEnableFormInputs != null)
                    {
                        onRequestEnableFormInputs(isEnabled);
                    }
                };
                __stackedTileForm.onRequestChangeIsInteractable += (p_isInteractable) => {
                    if (onRequestStackedTileIsInteractable != null)
                    {
                        onRequestStackedTileIsInteractable(p_isInteractable);
                    }
                }; 

                __stackedTileForm.onRequestEnableDropdown += (p_isEnabled) =>
                {
                    if (null != onRequestStackedTileEnableDropdowns)
                        onRequestStackedTileEnableDropdowns(p_isEnabled);
                };
            }
        }
        #endregion

        #region Inner Components (Background, Input, and Forms)

        /// <summary>
        /// Initializes the dictionary by background types to manage enabling/disabling card backgrounds. And sets the received background type as the current one.
        /// </summary>
        /// <param name="p_backgroundType"></param>
        protected void InitializeBackgroundDictionary(CardBackgroundType p_backgroundType)
        {
            // Builds the lookup by background type. Only the renderer of p_backgroundType stays
            // enabled, and it starts on its opaque material: the mode-matched one for INFO and
            // DEFAULT, the plain one for the other types.
            _backgroundType = p_backgroundType;
            _dictBackgroundStructs = new Dictionary<CardBackgroundType, BackgroundStruct>();
            for (int __i = 0; __i < listBackgroundStructs.Count; __i++)
            {
                if (listBackgroundStructs[__i].backgroundType == _backgroundType)
                {
                    listBackgroundStructs[__i].backgroundRenderer.enabled = true;
                    if (p_backgroundType == CardBackgroundType.INFO || p_backgroundType == CardBackgroundType.DEFAULT)
                    {
                        listBackgroundStructs[__i].backgroundRenderer.material = listBackgroundStructs[__i].backgroundModeMaterialsWithoutAlpha.MaterialByMode();
                    }
                    else
                    {
                        listBackgroundStructs[__i].backgroundRenderer.material = listBackgroundStructs[__i].backgroundMaterialWithoutAlpha;
                    }
                }
                else
                {
                    listBackgroundStructs[__i].backgroundRenderer.enabled = false;
                }
                // Every entry is added, enabled or not, so later background changes can find any
                // type.
                _dictBackgroundStructs.Add(listBackgroundStructs[__i].backgroundType, listBackgroundStructs[__i]);
            }
        }

        /// <summary>
        /// Fetches the listener from this GameObject; without one, the subscription that follows
        /// throws.
        /// </summary>
        protected void InitializeInputListener()
        {
            _inputListener = GetComponent<FingerGestureListener>();
            ListenInputListenerEvents();
        }

        /// <summary>
        /// Removing each handler before adding it leaves exactly one subscription per event,
        /// however many times this runs.
        /// </summary>
        private void ListenInputListenerEvents()
        {
            _inputListener.onTap -= HandleTap;
            _inputListener.onTap += HandleTap;
            _inputListener.onFingerDown -= HandleFingerDown;
            _inputListener.onFingerDown += HandleFingerDown;
            _inputListener.onPinch -= HandlePinch;
            _inputListener.onPinch += HandlePinch;
            _inputListener.onDrag -= HandleDrag;
            _inputListener.onDrag += HandleDrag;
            _inputListener.onTwist -= HandleTwist;
            _inputListener.onTwist += HandleTwist;
        }

        /// <summary>
        /// Detaches all five handlers. Removing a delegate that is not attached has no effect, so
        /// repeated calls change nothing further.
        /// </summary>
        private void DisableInputListenerEvents()
        {
            _inputListener.onTap -= HandleTap;
            _inputListener.onFingerDown -= HandleFingerDown;
            _inputListener.onPinch -= HandlePinch;
            _inputListener.onDrag -= HandleDrag;
            _inputListener.onTwist -= HandleTwist;
        }

        /// <summary>
        /// Turns the ButtonFingerGesture on or off on every portfolio, position and security of the
        /// current form. Each of those objects needs the component, since GetComponent otherwise
        /// returns null.
        /// </summary>
        public void SetReactionState(bool p_enabledTorF)
        {
            List<BusinessObject> __portfolioObjects = GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.PORTFOLIO);
            for (int __i = 0; __i < __portfolioObjects.Count; __i++)
            {
                __portfolioObjects[__i].gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = p_enabledTorF;
            }

            List<BusinessObject> __positionObjects = GetBusinessObjectListByType <BusinessObject>(BusinessObject.BusinessObjectType.POSITION);
            for(int __postion = 0; __postion < __positionObjects.Count; __postion++)
            {
                __positionObjects[__postion].gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = p_enabledTorF;
            }

            List<BusinessObject> __securityObjects = GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.SECURITY);
            for (int __security = 0; __security < __securityObjects.Count; __security++)
            {
                __securityObjects[__security].gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = p_enabledTorF;
            }
        }

        /// <summary>
        /// Same as SetReactionState for a single type. Any type other than SECURITY, PORTFOLIO or
        /// POSITION gives an empty list and changes nothing.
        /// </summary>
        public void SetReactionStatePerBOType(BusinessObject.BusinessObjectType p_whichType, bool p_enabledTorF)
        {
            List<BusinessObject> __ListOfObjects;
            switch (p_whichType)
            {
                case BusinessObject.BusinessObjectType.SECURITY:
                    __ListOfObjects = GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.SECURITY);
                    break;
                case BusinessObject.BusinessObjectType.PORTFOLIO:
                    __ListOfObjects = GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.PORTFOLIO);
                    break;
                case BusinessObject.BusinessObjectType.POSITION:
                    __ListOfObjects = GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.POSITION);
                    break;
                default:
                    __ListOfObjects = new List<BusinessObject>();
                    break;
            }

            for (int __i = 0; __i < __ListOfObjects.Count; __i++)
            {
                __ListOfObjects[__i].gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = p_enabledTorF;
            }
        }

        /// <summary>
        /// Filters the current form's securities by security type before switching their button
        /// component.
        /// </summary>
        public void SetReactionStatePerSecurityType(Security.SecurityType p_whichSecurityType, bool p_enabledTorF)
        {
            List<Security> __AllSecurityTypesList = GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);

            for (int __i = 0; __i < __AllSecurityTypesList.Count; __i++)
            {
                if (__AllSecurityTypesList[__i].GetSecurityType() == p_whichSecurityType)
                {
                    __AllSecurityTypesList[__i].gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = p_enabledTorF;
                }
            }
        }

        /// <summary>
        /// Adds without removing first, so it has to follow a DisableInputListenerEvents, as it
        /// does in ChangeForm and for form requests. Two calls in a row would raise each card
        /// gesture event twice.
        /// </summary>
        private void EnableInputListenerEvents()
        {
            _inputListener.onTap += HandleTap;
            _inputListener.onFingerDown += HandleFingerDown;
            _inputListener.onPinch += HandlePinch;
            _inputListener.onDrag += HandleDrag;
            _inputListener.onTwist += HandleTwist;
        }

        #endregion

        #region Input Handling
        /// <summary>
        /// Tap, finger-down, pinch and drag are passed straight to the card's events when anyone
        /// subscribes.
        /// </summary>
        private void HandleTap(TapGesture p_tapEvent)
        {
            if (onTap != null)
            {
                onTap(p_tapEvent);
            }
        }
        private void HandleFingerDown(FingerDownEvent p_fingerDownEvent)
        {
            if (onFingerDown != null)
            {
                onFingerDown(p_fingerDownEvent);
            }
        }
        private void HandlePinch(PinchGesture p_pinchEvent)
        {
            if (onPinch != null)
            {
                onPinch(p_pinchEvent);
            }
        }
        private void HandleDrag(DragGesture p_dragGesture)
        {
            if (onDrag != null)
            {
                onDrag(p_dragGesture);
            }
        }

        /// <summary>
        /// While a twist runs, finger-down, pinch and drag are detached so the twist cannot also
        /// move or zoom the card. One direction event is raised per gesture: the first update with
        /// nonzero total rotation fires and clears the latch. With a rotation of 0 on every update,
        /// nothing fires. Ended adds the three handlers back, which relies on Started having
        /// removed them.
        /// </summary>
        private void HandleTwist(TwistGesture p_twistGesture)
        {
            if (p_twistGesture.Phase == ContinuousGesturePhase.Started)
            {
                _inputListener.onFingerDown -= HandleFingerDown;
                _inputListener.onPinch -= HandlePinch;
                _inputListener.onDrag -= HandleDrag;
                _canListenToTwistInput = true;
            }

            if (p_twistGesture.Phase == ContinuousGesturePhase.Updated && _canListenToTwistInput)
            {
                if (p_twistGesture.TotalRotation > 0)
                {
                    _canListenToTwistInput = false;
                    if (onTwistToLeft != null)
                    {
                        onTwistToLeft();
                    }
                }
                else if (p_twistGesture.TotalRotation < 0)
                {
                    _canListenToTwistInput = false;
                    if (onTwistToRight != null)
                    {
                        onTwistToRight();
                    }
                }
            }
            if (p_twistGesture.Phase == ContinuousGesturePhase.Ended)
            {
                _inputListener.onFingerDown += HandleFingerDown;
                _inputListener.onPinch += HandlePinch;
                _inputListener.onDrag += HandleDrag;
            }
        }

        #endregion

        #region Set Card
        /// <summary>
        /// Sets date and updates the new step.
        /// </summary>
        /// <param name="p_date"></param>
        public void SetCardDate(System.DateTime p_date)
        {
            // Needs timePeriodVO, which converts the date into a step. The date is also written to
            // the current game's strategy, then the label is refreshed.
            _cardData.date = p_date;
            _cardData.currentStep = _cardData.timePeriodVO.getStepForDate(_cardData.date);
            BeltatoBackend.instance.CurrentGame.Strategy.cardDate = _cardData.date;
            UpdateDateText();
        }

        /// <summary>
        /// Sets the new card step relative to the period and updates the new date according to that step.
        /// </summary>
        /// <param name="p_newStep"></param>
        public void SetCardCurrentStepInPeriod(float p_newStep)
        {
            // The fractional step is stored every time, but the date, the strategy's date and the
            // label change only when the floored new step differs from the rounded step the card
            // data reported before this update.
            int previousRoundedStep = _cardData.roundedCurrentStepInPeriod;
            int newRoundedStep = Mathf.FloorToInt(p_newStep);

            // With no time period nothing changes, not even the stored step.
            if (_cardData.timePeriodVO != null)
            {
                _cardData.currentStep = p_newStep;

                // Only update when the new step different
                if (previousRoundedStep != newRoundedStep)
                {
                    _cardData.date = _cardData.timePeriodVO.getDateForStepInPeriod(newRoundedStep);

                    BeltatoBackend.instance.CurrentGame.Strategy.cardDate = _cardData.date;
                    UpdateDateText();
                }
            }
        }

        /// <summary>
        /// Sets the new card step relative to the page and updates the new date according to that step.
        /// </summary>
        public void SetCardCurrentStepInPage(float p_newStep)
        {
            // p_newStep counts from the start of the visible page and is stored as a period step
            // by adding startPageStep. With a page starting at 20 and p_newStep 2.5, currentStep
            // becomes 22.5 and the date is looked up for page step 2.
            int previousRoundedStep = _cardData.roundedCurrentStepInPage;
            int newRoundedStep = Mathf.FloorToInt(p_newStep);

            if (_cardData.timePeriodVO != null)
            {
                _cardData.currentStep = p_newStep + _cardData.timePeriodVO.currentPeriod.currentPage.startPageStep;

                // Only update when the new step different
                if (previousRoundedStep != newRoundedStep)
                {
                    _cardData.date = _cardData.timePeriodVO.getDateForStepInPage(newRoundedStep);
                    
                    BeltatoBackend.instance.CurrentGame.Strategy.cardDate = _cardData.date;
                    UpdateDateText();
                }
            }
        }

        /// <summary>
        /// Stores a clone of the period and fills a missing start or end of its current period from
        /// the other end, as AInitialize does for new dated cards. The card date and step are not
        /// recomputed here.
        /// </summary>
        public void SetTimePeriod(TimePeriodVO p_timePeriodData)
        {
            _cardData.timePeriodVO = (TimePeriodVO) p_timePeriodData.Clone();
            if (_cardData.timePeriodVO.currentPeriod.startDate == System.DateTime.MinValue)
            {
                _cardData.timePeriodVO.SetCurrentPeriod(_cardData.timePeriodVO.currentPeriod.endDate, _cardData.timePeriodVO.currentPeriod.endStep, _cardData.timePeriodVO.currentPeriod.endDate, _cardData.timePeriodVO.currentPeriod.endStep, _cardData.timePeriodVO.currentPeriod.timePeriodType, _cardData.analysisFrequency, _cardData.timePeriodVO.currentPeriod.currentPage.startPageDate, _cardData.timePeriodVO.currentPeriod.currentPage.startPageStep, _cardData.timePeriodVO.currentPeriod.currentPage.endPageDate, _cardData.timePeriodVO.currentPeriod.currentPage.endPageStep);
            }
            else if (_cardData.timePeriodVO.currentPeriod.endDate == System.DateTime.MinValue)
            {
                _cardData.timePeriodVO.SetCurrentPeriod(_cardData.timePeriodVO.currentPeriod.startDate, _cardData.timePeriodVO.currentPeriod.startStep, _cardData.timePeriodVO.currentPeriod.startDate, _cardData.timePeriodVO.currentPeriod.startStep, _cardData.timePeriodVO.currentPeriod.timePeriodType, _cardData.analysisFrequency, _cardData.timePeriodVO.currentPeriod.currentPage.startPageDate, _cardData.timePeriodVO.currentPeriod.currentPage.startPageStep, _cardData.timePeriodVO.currentPeriod.currentPage.endPageDate, _cardData.timePeriodVO.currentPeriod.currentPage.endPageStep);
            }
        }

        /// <summary>
        /// Sets the current card scaling and updates the card background if needed.
        /// </summary>
        /// <param name="p_minScaling"></param>
        /// <param name="p_maxScaling"></param>
        public void SetMinMaxScaling(Vector2 p_minScaling, Vector2 p_maxScaling)
        {
            _cardData.minScaling = p_minScaling;
            _cardData.maxScaling = p_maxScaling;
            // scaleRange is the width and height of the visible value window: min (-2, 0) and max
            // (8, 5) give (10, 5).
            _cardData.scaleRange = p_maxScaling - p_minScaling;

            // INFO backgrounds keep their texture tiling. Others are retiled with half the x range
            // as the range and the minimum x as the offset.
            if (_backgroundType != CardBackgroundType.INFO)
            {
                // According the neww scaling change the textures over spots
                FitTextureToCardScale(_cardData.scaleRange.x / 2, _cardData.minScaling.x);
            }

            if (stripedBackgroundMinScalingUnderZero != null && filledBackgroundMinScalingUnderZero != null)
            {
                // The strips show only for a RISK x axis with a negative minimum; in every other
                // case both are hidden.
                if (_cardData.xAxisValueType == AxisValueType.RISK)
                {
                    if (p_minScaling.x < 0)
                    {
                        // Width is the share of the card that lies left of x = 0, centred on that
                        // share. A 10-wide card with min x -2 and range 10 gives width 2 at x =
                        // -4, covering -5 to -3, where 0 falls.
                        float __xRange = _cardData.cardSize.x / _cardData.scaleRange.x * -p_minScaling.x;
                        float __xPos = -(_cardData.cardSize.x / 2) + (__xRange / 2);

                        // SetActive mirrors the card's own active flag instead of forcing the
                        // strips on.
                        stripedBackgroundMinScalingUnderZero.SetActive(gameObject.activeSelf);
                        stripedBackgroundMinScalingUnderZero.transform.localScale = new Vector3(Mathf.Abs(__xRange), stripedBackgroundMinScalingUnderZero.transform.localScale.y, stripedBackgroundMinScalingUnderZero.transform.localScale.z);
                        stripedBackgroundMinScalingUnderZero.transform.localPosition = new Vector3(__xPos, stripedBackgroundMinScalingUnderZero.transform.localPosition.y, stripedBackgroundMinScalingUnderZero.transform.localPosition.z);
                        // Texture scale equals the strip's size, so the stripes repeat once per
                        // local unit whatever the strip's width.
                        stripedBackgroundMinScalingUnderZero.GetComponent<Renderer>().material.mainTextureScale = stripedBackgroundMinScalingUnderZero.transform.localScale;

                        filledBackgroundMinScalingUnderZero.SetActive(gameObject.activeSelf);
                        filledBackgroundMinScalingUnderZero.transform.localScale = new Vector3(Mathf.Abs(__xRange), filledBackgroundMinScalingUnderZero.transform.localScale.y, filledBackgroundMinScalingUnderZero.transform.localScale.z);
                        filledBackgroundMinScalingUnderZero.transform.localPosition = new Vector3(__xPos, filledBackgroundMinScalingUnderZero.transform.localPosition.y, filledBackgroundMinScalingUnderZero.transform.localPosition.z);
                        filledBackgroundMinScalingUnderZero.GetComponent<Renderer>().material.mainTextureScale = filledBackgroundMinScalingUnderZero.transform.localScale;
                    }
                    else
                    {
                        stripedBackgroundMinScalingUnderZero.SetActive(false);
                        filledBackgroundMinScalingUnderZero.SetActive(false);
                    }
                }
                else
                {
                    stripedBackgroundMinScalingUnderZero.SetActive(false);
                    filledBackgroundMinScalingUnderZero.SetActive(false);
                }
            }
            // Repositions the current spatial form's objects and connectors for the new window
            // before listeners hear about the change.
            UpdateCardObjectsRepresentation();

            if (onChangeScale != null)
            {
                onChangeScale(p_minScaling, p_maxScaling);
            }
        }

        public void SetOriginalCardPosition(Vector3 p_position)
        {
            _cardData.originalCardPosition = p_position;
            SetCardPosition(p_position);
        }

        public void SetCardPosition(Vector3 p_position)
        {
            _cardData.cardPosition = p_position;
            transform.localPosition = p_position;
        }

        /// <summary>
        /// Sets the current background's horizontal tiling to range / factor and its offset to
        /// (offset / 2) / factor; the vertical values are kept. A p_range of 40 gives factor 16 and
        /// tiling 2.5, and a p_offset of -8 then gives offset -0.25.
        /// </summary>
        private void FitTextureToCardScale(float p_range, float p_offset)
        {
            Vector2 __textureScale = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureScale;
            Vector2 __textureOffset = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureOffset;

            float __tilingFactor = CalculateTilingFactor(p_range);

            __textureScale.x = p_range / __tilingFactor;
            __textureOffset.x = (p_offset / 2) / __tilingFactor;

            _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureScale = __textureScale;
            _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureOffset = __textureOffset;
        }

        /// <summary>
        /// Multiplies the factor by 4 until range / factor drops below 8, then returns it. A range
        /// of 5 gives 1, 20 gives 4, and 40 gives 16 (ratios 40, 10, 2.5). A range of zero or less
        /// returns 1 at once.
        /// </summary>
        private float CalculateTilingFactor(float p_range, float p_factor = 1)
        {
            if ((p_range / p_factor) >= 8)
            {
                p_factor *= 4;
                return CalculateTilingFactor(p_range, p_factor);
            }
            return p_factor;
        }

        /// <summary>
        /// Resizes the visible parts to p_cardSize. The background quad takes the size as its
        /// scale; the strips take its height and the background's z scale. The date label moves to
        /// 0.3 in from the left and 0.25 down from the top, and the BoxCollider takes the same
        /// width and height. On a 10 by 6 card the label sits at (-4.7, 2.75). The original size is
        /// left unchanged.
        /// </summary>
        public virtual void SetCardSize(Vector2 p_cardSize)
        {
            _cardData.cardSize = p_cardSize;
            _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale = new Vector3(_cardData.cardSize.x, _cardData.cardSize.y, _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale.z);

            if (stripedBackgroundMinScalingUnderZero != null)
            {
                stripedBackgroundMinScalingUnderZero.transform.localScale = new Vector3(stripedBackgroundMinScalingUnderZero.transform.localScale.x, _cardData.cardSize.y, _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale.z);
            }
            if (filledBackgroundMinScalingUnderZero != null)
            {
                filledBackgroundMinScalingUnderZero.transform.localScale = new Vector3(filledBackgroundMinScalingUnderZero.transform.localScale.x, _cardData.cardSize.y, _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale.z);
            }
            if (dateText != null)
            {
                dateText.transform.localPosition = new Vector3(-_cardData.cardSize.x / 2 + 0.3f, _cardData.cardSize.y / 2 - 0.25f, dateText.transform.localPosition.z);
            }
            ((BoxCollider)GetComponent<Collider>()).size = new Vector3(_cardData.cardSize.x, _cardData.cardSize.y, ((BoxCollider)GetComponent<Collider>()).size.z);
        }
        /// <summary>
        /// Records the size as the original one and applies it through SetCardSize.
        /// </summary>
        public void SetOriginalCardSize(Vector2 p_cardSize)
        {
            _cardData.originalCardSize = p_cardSize;
            SetCardSize(_cardData.originalCardSize);
        }

        /// <summary>
        /// The type is stored before UpdateDateText so the label reflects it at once.
        /// </summary>
        public void SetDateShowType(DateShowType p_dateShowType)
        {
            _dateShowType = p_dateShowType;
            UpdateDateText();
        }

        /// <summary>
        /// SMALL and LARGE hide the other mesh and leave the chosen one's active state to
        /// UpdateDateText. NONE keeps the small mesh as dateText but hides both.
        /// </summary>
        public void SetDateSizeType(DateSizeType p_dateSizeType)
        {
            switch (p_dateSizeType)
            {
                case DateSizeType.SMALL:
                    dateText = _smallMesh;
                    _largeMesh.gameObject.SetActive(false);
                    break;
                case DateSizeType.LARGE:
                    dateText = _largeMesh;
                    _smallMesh.gameObject.SetActive(false);
                    break;
                case DateSizeType.NONE:
                    dateText = _smallMesh;
                    if (_largeMesh != null)
                        _largeMesh.gameObject.SetActive(false);
                    if (_smallMesh != null)
                        _smallMesh.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }

        public void SetHideObjectsOutOfCard(bool p_hideObjectsOutOfCard)
        {
            _hideObjectsOutOfCard = p_hideObjectsOutOfCard;
        }

        /// <summary>
        /// This and the following card-level calls act on the current form, which must be one of
        /// the four dictionary keys.
        /// </summary>
        public void AddSecuritiesForActiveCompositeIndexes()
        {
            _dictForms[_cardData.currentForm].RequestSecuritiesToAdd();
        }

        public void RemoveSecuritiesForInactiveCompositeIndexes()
        {
            _dictForms[_cardData.currentForm].RequestSecuritiesToRemove();
        }

        public void ChangeCardMinMaxAxisValueForStep(float p_step)
        {
            _dictForms[_cardData.currentForm].ChangeAxisMinMaxForStep(p_step);
        }

        /// <summary>
        /// By default the rescale lasts 1.5 seconds with a linear ease; p_callBackTransitionFinish
        /// is passed through to the form.
        /// </summary>
        public void ScaleCardToShowAllBusinessObjects(bool p_playTransition, float p_duration = 1.5f, EaseType p_ease = EaseType.LINEAR, System.Action p_callBackTransitionFinish = null)
        {
            _dictForms[_cardData.currentForm].ScaleCardToShowAllBusinessObjects(p_playTransition, p_duration, p_ease, p_callBackTransitionFinish);
        }

        public void SetCardScaleAndRecalculateObjectsPositions(Vector2 p_minScale, Vector2 p_maxScale, bool p_playTransition, float p_duration, System.Action p_callbackTransitionFinish = null)
        {
            _dictForms[_cardData.currentForm].SetCardScaleAndRecalculateObjectsPositions(p_minScale, p_maxScale, p_playTransition, p_duration, p_callbackTransitionFinish);
        }

        public void StopCardScaling()
        {
            _dictForms[_cardData.currentForm].StopCardScaling();
        }

        public void SetActivePortfolioID(string p_portfolioID)
        {
            _cardData.activePortfolioID = p_portfolioID;
        }

        /// <summary>
        /// Writes the state straight into the card data with no visual change;
        /// ChangeEquityGraphicComplementState is the call that drives the form.
        /// </summary>
        public void SetEquityGraphicComplementStateDirectly(EquityGraphicComplementType p_equityGraphicComplementState)
        {
            _cardData.equityGraphicComplementState = p_equityGraphicComplementState;
        }

        /// <summary>
        /// Only the stored types change here; ChangeAxisValueTypes is the call that animates the
        /// form.
        /// </summary>
        public void SetAxisValueTypesDirectly(AxisValueType p_xAxisValueType, AxisValueType p_yAxisValueType)
        {
            _cardData.xAxisValueType = p_xAxisValueType;
            _cardData.yAxisValueType = p_yAxisValueType;
        }

        #endregion Set Card

        #region Get Card
        /// <summary>
        /// By default the current form first writes its state into the card data. The object
        /// returned is the card's own instance, so later card changes show through it and edits to
        /// it change the card.
        /// </summary>
        public CardSerializedData GetCardData(bool p_updateCardData = true)
        {
            if (p_updateCardData)
            {
                _dictForms[_cardData.currentForm].UpdateCardData();
            }
            return _cardData;
        }

        public System.DateTime GetCardDate()
        {
            return _cardData.date;
        }

        public float GetCardCurrentStepInPeriod()
        {
            return _cardData.currentStepInPeriod;
        }

        public float GetCardCurrentStepInPage()
        {
            return _cardData.currentStepInPage;
        }

        public int GetCardRoundedCurrentStepInPeriod()
        {
            return _cardData.roundedCurrentStepInPeriod;
        }

        public int GetCardRoundedCurrentStepInPage()
        {
            return _cardData.roundedCurrentStepInPage;
        }

        public Vector2 GetCardSize()
        {
            return _cardData.cardSize;
        }

        public Vector2 GetOriginalCardSize()
        {
            return _cardData.originalCardSize;
        }

        public Vector2 GetMinScaling()
        {
            return _cardData.minScaling;
        }

        public Vector2 GetMaxScaling()
        {
            return _cardData.maxScaling;
        }

        /// <summary>
        /// Pairs the x and y axis minimums or maximums held in the card data. GetCardAxisRange
        /// subtracts one from the other: x from -1 to 3 and y from 0 to 2 give (4, 2).
        /// </summary>
        public Vector2 GetCardMinAxisValues()
        {
            return new Vector2(_cardData.minXAxisValue, _cardData.minYAxisValue);
        }

        public Vector2 GetCardMaxAxisValues()
        {
            return new Vector2(_cardData.maxXAxisValue, _cardData.maxYAxisValue);
        }

        public Vector2 GetCardAxisRange()
        {
            return GetCardMaxAxisValues() - GetCardMinAxisValues();
        }

        public AnalysisFrequencyType GetAnalysisFrequency()
        {
            return _cardData.analysisFrequency;
        }

        public List<DataRequestType> GetListDataRequest()
        {
            return _cardData.listDataRequest;
        }

        public float GetMinXAxisValue()
        {
            return _cardData.minXAxisValue;
        }

        public float GetMaxXAxisValue()
        {
            return _cardData.maxXAxisValue;
        }

        public float GetMinYAxisValue()
        {
            return _cardData.minYAxisValue;
        }

        public float GetMaxYAxisValue()
        {
            return _cardData.maxYAxisValue;
        }

        public virtual CardType GetCardType()
        {
            return CardType.DEFAULT;
        }

        /// <summary>
        /// After SetCardSize this equals the card size in x and y.
        /// </summary>
        public Vector3 GetBackgroundLocalScale()
        {
            return _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale;
        }

        /// <summary>
        /// Reads the background renderer's world-space bounds, so the card's transform affects the
        /// result.
        /// </summary>
        public Vector2 GetBackgroundMinXAndMaxX()
        {
            float __xMin = _dictBackgroundStructs[_backgroundType].backgroundRenderer.bounds.min.x;
            float __xMax = _dictBackgroundStructs[_backgroundType].backgroundRenderer.bounds.max.x;
            return new Vector2(__xMin, __xMax);
        }

        public Vector2 GetBackgroundMinYAndMaxY()
        {
            float __yMin = _dictBackgroundStructs[_backgroundType].backgroundRenderer.bounds.min.y;
            float __yMax = _dictBackgroundStructs[_backgroundType].backgroundRenderer.bounds.max.y;
            return new Vector2(__yMin, __yMax);
        }

        public TimePeriodVO GetTimePeriodData()
        {
            return _cardData.timePeriodVO;
        }

        public EquityGraphicComplementType GetEquityGraphicComplementState()
        {
            return _cardData.equityGraphicComplementState;
        }

        public AxisValueType GetXAxisValueType()
        {
            return _cardData.xAxisValueType;
        }

        public AxisValueType GetYAxisValueType()
        {
            return _cardData.yAxisValueType;
        }

        public void GetMinMaxAxisValueForAllSteps(out Vector2 p_minAxisValue, out Vector2 p_maxAxisValue)
        {
            _cardData.GetMinMaxAxisValuesForAllSteps(out p_minAxisValue, out p_maxAxisValue);
        }

        public void GetMinMaxScalingToFitBOsForStep(int p_step, out Vector2 p_minScaling, out Vector2 p_maxScaling)
        {
            _cardData.GetMinMaxScalingToFitBOsForStep(p_step, out p_minScaling, out p_maxScaling);
        }

        public void GetMinMaxScalingToFitBOsForAllSteps(out Vector2 p_minScaling, out Vector2 p_maxScaling)
        {
            _cardData.GetMinMaxScalingToFitBOsForAllSteps(out p_minScaling, out p_maxScaling);
        }
        #endregion Get Card

        #region Manage Cards Representations
        /// <summary>
        /// Refreshes objects, then connectors; both steps act only in spatial forms.
        /// </summary>
        public void UpdateCardObjectsRepresentation()
        {
            UpdateAllBusinessObjectsRepresentation();
            UpdateConnectorsRepresentation();
        }

        // For change form transitions
        public FormType GetCurrentForm()
        {
            return _cardData.currentForm;
        }

        public Form GetCurrentFormData()
        {
            return _dictForms[_cardData.currentForm];
        }

        /// <summary>
        /// Switches the active form. The old form is deactivated, and what it returns is handed to
        /// the new form's Activate together with a finish callback. That callback raises
        /// onFinishedTransitionToCurrentForm, reattaches gestures, enables the inputs of stacked
        /// tile or table forms and then runs p_callback. When the previous form is NONE, as on
        /// first activation, neither transition event is raised and nothing is deactivated.
        /// </summary>
        public virtual void ChangeForm(FormType p_nextFormType, System.Action p_callback = null)
        {
            AlbezaDebug.Log(DebugTagType.CARD, "ChangeForm: " + p_nextFormType);
            FormType __previousForm = _cardData.currentForm;
            // Asking for the current form returns here, and p_callback is then never called.
            if (__previousForm == p_nextFormType)
            {
                return;
            }
            // currentForm changes first, so the started event, Deactivate and Activate all see the
            // new form.
            _cardData.currentForm = p_nextFormType;

            // Gestures stay detached until the new form runs the finish callback it receives in
            // Activate.
            DisableInputListenerEvents();

            object[] __removeObjectsArgs = null;
            if (__previousForm != FormType.NONE)
            {
                if (onStartedTransitionToCurrentForm != null)
                {
                    onStartedTransitionToCurrentForm(__previousForm, _cardData.currentForm);
                }

                __removeObjectsArgs = _dictForms[__previousForm].Deactivate(_cardData.currentForm);

                // Leaving the stacked tile form resets the scaling to fit the objects at the last
                // step of the page, counted from the page start: a page from step 40 to 52 uses
                // step 12. This needs a time period.
                if (__previousForm == FormType.STACKED_TILE)
                {
                    int __endPageStep = _cardData.timePeriodVO.currentPeriod.currentPage.endPageStep - _cardData.timePeriodVO.currentPeriod.currentPage.startPageStep;

                    Vector2 __minScaling;
                    Vector2 __maxScaling;
                    _cardData.GetMinMaxScalingToFitBOsForStep(__endPageStep, out __minScaling, out __maxScaling);
                    SetMinMaxScaling(__minScaling, __maxScaling);
                }
            }

            System.Action __callbackTransitionFinished = () => {
                if (__previousForm != FormType.NONE)
                {
                    if (onFinishedTransitionToCurrentForm != null)
                    {
                        onFinishedTransitionToCurrentForm(_cardData.currentForm, __previousForm);
                    }
                }

                EnableInputListenerEvents();

                if (_cardData.currentForm == FormType.STACKED_TILE)
                {
                    _dictForms[_cardData.currentForm].EnableAllFormInputs();
                    // The stacked tile form is left non-interactable when the active portfolio is
                    // automatic, traded or closed, and made interactable otherwise.
                    if (_cardData.GetActivePortfolioData().isAutomatic || _cardData.GetActivePortfolioData().isTradedFlag || _cardData.GetActivePortfolioData().isClosed)
                    {
                        ((StackedTileForm)_dictForms[_cardData.currentForm]).ChangeStackedTileFormIsInteractable(false);
                    }
                    else
                    {
                        ((StackedTileForm)_dictForms[_cardData.currentForm]).ChangeStackedTileFormIsInteractable(true);
                    }
                }
                else if (_cardData.currentForm == FormType.TABLE)
                {
                    _dictForms[_cardData.currentForm].EnableAllFormInputs();
                }

                if (p_callback != null)
                {
                    p_callback();
                }
            };

            // Only the new form's GameObject stays active.
            foreach (KeyValuePair<FormType, Form> _iteratedForm in _dictForms)
            {
                if (_iteratedForm.Key != FormType.NONE)
                {
                    _iteratedForm.Value.gameObject.SetActive(_iteratedForm.Key == _cardData.currentForm);
                }
            }


            // Spatial forms also receive the card's text mode, hide flag, collider flags and
            // background type; the other two get only the card data, previous form, carried
            // objects and callback.
            switch (_cardData.currentForm)
            {
                case FormType.SPATIAL_TILE:
                    {
                        _dictForms[_cardData.currentForm].Activate(ref _cardData, __previousForm, __removeObjectsArgs, __callbackTransitionFinished, _businessObjectTextsShowType, _hideObjectsOutOfCard, _businessObjectCollidersEnabled, _connectorCollidersEnabled, _backgroundType);
                    }
                    break;
                case FormType.SPATIAL_POINT:
                    {
                        _dictForms[_cardData.currentForm].Activate(ref _cardData, __previousForm, __removeObjectsArgs, __callbackTransitionFinished, _businessObjectTextsShowType, _hideObjectsOutOfCard, _businessObjectCollidersEnabled, _connectorCollidersEnabled, _backgroundType);
                    }
                    break;
                case FormType.STACKED_TILE:
                    {
                        _dictForms[_cardData.currentForm].Activate(ref _cardData, __previousForm, __removeObjectsArgs, __callbackTransitionFinished);
                    }
                    break;
                case FormType.TABLE:
                    {
                        _dictForms[_cardData.currentForm].Activate(ref _cardData, __previousForm, __removeObjectsArgs, __callbackTransitionFinished);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds or takes the serialized data for a new object, applies the position dimming
        /// rules, then adds it to the current form with the background type as an extra argument
        /// and returns what the form returns. When p_dataArgs[0] is already
        /// BusinessObjectSerializedData it is used as it is. Otherwise the data class follows from
        /// the object type and, for securities, from the container type and the first argument's
        /// class.
        /// </summary>
        public virtual BusinessObject AddBusinessObject(BusinessObject.BusinessObjectType p_businessObjectType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            BusinessObjectSerializedData __businessObjectData = null;
            if (p_dataArgs.Length == 0 || !(p_dataArgs[0] is BusinessObjectSerializedData))
            {
                switch (p_businessObjectType)
                {
                    case BusinessObject.BusinessObjectType.SECURITY:
                        switch (p_dataContainerType)
                        {
                            case DataContainerType.VALUE_OBJECT:
                                if (p_dataArgs[0] is EquityVO)
                                    __businessObjectData = new EquitySerializedData();
                                else if (p_dataArgs[0] is Backend.VO.ETFVO)
                                    __businessObjectData = new ETFSerializedData();
                                else if (p_dataArgs[0] is SecurityGroupVO)
                                    __businessObjectData = new SecurityGroupSerializedData();
                                break;
                            case DataContainerType.PAGE_DATA:
                                if (p_dataArgs[0] is PredefinedSecurityPaginationObject)
                                {
                                    // Pagination objects name their kind by string: exactly
                                    // "EQUITY" gives equity data, and any other value gives ETF
                                    // data.
                                    if (((PredefinedSecurityPaginationObject)p_dataArgs[0]).securityType == "EQUITY")
                                    {
                                        __businessObjectData = new EquitySerializedData();
                                    }
                                    else
                                    {
                                        __businessObjectData = new ETFSerializedData();
                                    }
                                }
                                else if (p_dataArgs[0] is SecurityGroupPaginationObject)
                                {
                                    __businessObjectData = new SecurityGroupSerializedData();
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        __businessObjectData = new PortfolioSerializedData();
                        break;
                    case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                        __businessObjectData = new CompositeIndexSerializedData();
                        break;
                    case BusinessObject.BusinessObjectType.POSITION:
                        __businessObjectData = new PositionSerializedData();
                        break;
                    case BusinessObject.BusinessObjectType.CASH:
                        __businessObjectData = new CashSerializedData();
                        break;
                    default:
                        break;
                }
                // New data is initialized from the card's time period and data request list
                // together with the original arguments.
                __businessObjectData.InitializeData(_cardData.timePeriodVO, _cardData.listDataRequest, p_dataContainerType, p_dataArgs);
            }
            else if (p_dataArgs[0] is BusinessObjectSerializedData)
            {
                __businessObjectData = (BusinessObjectSerializedData)p_dataArgs[0];
            }

            // The position rules run before the form adds the object, so the counts they read do
            // not include the new position.
            TreatAddNewBusinessObject(p_businessObjectType, __businessObjectData);

            return _dictForms[_cardData.currentForm].AddBusinessObject(__businessObjectData, new object[] { _backgroundType });

        }

        public void RemoveBusinessObject(BusinessObject p_businessObject)
        {
            // The dimming rules run before removal, so the position count still includes the one
            // being removed.
            TreatRemoveBusinessObject(p_businessObject.GetBusinessObjectType(), p_businessObject.GetBusinessObjectData());
            _dictForms[_cardData.currentForm].RemoveBusinessObject(p_businessObject, true);
        }

        /// <summary>
        /// Only positions are handled; other object types leave the security shading as it is.
        /// </summary>
        private void TreatAddNewBusinessObject(BusinessObject.BusinessObjectType p_businessObjectType, BusinessObjectSerializedData p_businessObjectSerializedData)
        {
            if (p_businessObjectType == BusinessObject.BusinessObjectType.POSITION)
            {
                PositionSerializedData __positionData = (PositionSerializedData) p_businessObjectSerializedData;
                Security __securityAssociatedPosition = (Security) GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, __positionData.cusip);

                // When this is the first position on the card, every security is dimmed before the
                // checks below.
                if (GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0)
                {
                    List<Security> __listSecurities = GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                    foreach (Security __security in __listSecurities)
                    {
                        __security.SetVisualIntensityType(VisualIntensityType.SEMI_TRANSPARENT);
                    }
                }

                System.Action paintOpaqueAllSecurities = () => {
                    List<Security> __listSecurities = GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                    foreach (Security __security in __listSecurities)
                    {
                        __security.SetVisualIntensityType(VisualIntensityType.OPAQUE);
                    }
                };

                if (__positionData.listExistInStep != null)
                {
                    if (__securityAssociatedPosition != null)
                    {
                        // The index is the page step truncated, with negatives read as 0: 3.7
                        // reads entry 3 and -0.5 reads entry 0. If the position exists at that
                        // step, its security and, for a group, each member become opaque. In every
                        // other case all securities are made opaque again.
                        if (__positionData.listExistInStep[GetCardCurrentStepInPage() < 0 ? 0 : (int)GetCardCurrentStepInPage()])
                        {
                            __securityAssociatedPosition.SetVisualIntensityType(VisualIntensityType.OPAQUE);

                            if(__securityAssociatedPosition.GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                            {
                                foreach (string __cusip in ((SecurityGroupSerializedData)__securityAssociatedPosition.GetSecurityData()).listSecurityIDs)
                                {
                                    ((Security)GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, __cusip)).SetVisualIntensityType(VisualIntensityType.OPAQUE);
                                }
                            }
                        }
                        else
                        {
                            paintOpaqueAllSecurities();
                        }
                    }
                    else
                    {
                        paintOpaqueAllSecurities();
                    }
                }
                else
                {
                    paintOpaqueAllSecurities();
                }
            }
        }

        /// <summary>
        /// With two or more positions, the removed position's security and its group members are
        /// dimmed. Removing the last one makes every security opaque again. Other object types are
        /// ignored.
        /// </summary>
        private void TreatRemoveBusinessObject(BusinessObject.BusinessObjectType p_businessObjectType, BusinessObjectSerializedData p_businessObjectSerializedData)
        {
            if (p_businessObjectType == BusinessObject.BusinessObjectType.POSITION)
            {
                if (GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count > 1)
                {
                    PositionSerializedData __positionData = (PositionSerializedData)p_businessObjectSerializedData;
                    Security __securityAssociatedPosition = (Security)GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, __positionData.cusip);

                    if (__securityAssociatedPosition != null)
                    {
                        __securityAssociatedPosition.SetVisualIntensityType(VisualIntensityType.SEMI_TRANSPARENT);
                        if (__securityAssociatedPosition.GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                        {
                            foreach (string listOfCusipsToReactivateState in ((SecurityGroupSerializedData)__securityAssociatedPosition.GetSecurityData()).listSecurityIDs)
                            {
                                ((Security)GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, listOfCusipsToReactivateState)).SetVisualIntensityType(VisualIntensityType.SEMI_TRANSPARENT);
                            }
                        }
                    }
                }
                else
                {
                    List<Security> __listSecurities = GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                    foreach (Security __security in __listSecurities)
                    {
                        __security.SetVisualIntensityType(VisualIntensityType.OPAQUE);
                    }
                }
            }
        }

        /// <summary>
        /// Object lookups go to the current form.
        /// </summary>
        public List<T> GetBusinessObjectListByType<T>(BusinessObject.BusinessObjectType p_businessObjectType)
        {
            return _dictForms[_cardData.currentForm].GetBusinessObjectListByType<T>(p_businessObjectType);
        }

        public List<T> GetListOfAllBusinessObjects<T>()
        {
            return _dictForms[_cardData.currentForm].GetListOfAllBusinessObjects<T>();
        }

        public BusinessObject GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType p_businessObjectType, string p_uniqueID)
        {
            return _dictForms[_cardData.currentForm].GetBusinessObjectByUniqueID(p_businessObjectType, p_uniqueID);
        }

        /// <summary>
        /// Looks in the named form, which need not be the current one; the overload without
        /// arguments uses the current form.
        /// </summary>
        public object GetActivePortfolioObject(FormType __formType)
        {
            return _dictForms[__formType].GetActivePortfolioObject();
        }

        public object GetActivePortfolioObject()
        {
            return GetActivePortfolioObject(_cardData.currentForm);
        }

        public void RecalculateBusinessObjectDataForType(BusinessObject.BusinessObjectType p_businessObjectType, DataContainerType p_dataContainerType, List<object> p_listBusinessObjectVO)
        {
            _dictForms[_cardData.currentForm].RecalculateBusinessObjectDataForType(p_businessObjectType, p_listBusinessObjectVO, p_dataContainerType);
        }

        public void RecalculateBusinessObjectData(object p_businessObject, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            _dictForms[_cardData.currentForm].RecalculateBusinessObjectData(p_businessObject, p_dataContainerType, p_dataArgs);
        }

        public void SetCurrentFormAlpha(float p_alpha)
        {
            _dictForms[_cardData.currentForm].SetAlpha(p_alpha);
        }

        /// <summary>
        /// These two always address the stacked tile form, whichever form is current.
        /// </summary>
        public void DeactivateAllActiveTiles()
        {
            _dictForms[FormType.STACKED_TILE].DeactivateAllActiveTiles();
        }

        public int GetNumberOfActivatedTiles()
        {
            return _dictForms[FormType.STACKED_TILE].GetNumberOfActivatedTiles();
        }

        public void ClearCurrentFormObjects()
        {
            _dictForms[_cardData.currentForm].ClearFormObjects();
        }

        /// <summary>
        /// Maps each axis value from the scaling window onto the card's local extent, -size/2 to
        /// size/2, and returns it with z at 0.
        /// </summary>
        public Vector3 GetPositionForAxisCoordinates(float p_xAxisValue, float p_yAxisValue)
        {
            // Gets the correct position according to the card scaling
            float __xPos = AUtilities.GetRelativeNewPosition(p_xAxisValue, _cardData.minScaling.x, _cardData.maxScaling.x, -(_cardData.cardSize.x / 2), _cardData.cardSize.x / 2);
            float __yPos = AUtilities.GetRelativeNewPosition(p_yAxisValue, _cardData.minScaling.y, _cardData.maxScaling.y, -(_cardData.cardSize.y / 2), _cardData.cardSize.y / 2);

            return new Vector3(__xPos, __yPos, 0);
        }

        public void UpdateAllBusinessObjectsRepresentation()
        {
            // Only spatial forms draw objects on axes; after redrawing, the security shading is
            // recomputed for the current step.
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).UpdateAllBusinessObjectsRepresentation();

                UpdateBusinessObjectVisualIntensity();
            }
        }

        public void UpdateBusinessObjectRepresentation(object p_businessObject)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).UpdateBusinessObjectRepresentation(p_businessObject);
                
                UpdateBusinessObjectVisualIntensity();
            }
        }

        /// <summary>
        /// Recomputes security shading from scratch. Each position is paired with the security that
        /// has the same unique ID. If it exists at the truncated page step, that security (and any
        /// group members) becomes opaque and leaves the working list. Securities left over are
        /// dimmed if anything became opaque, and kept opaque otherwise; with no positions, every
        /// security is opaque.
        /// </summary>
        public void UpdateBusinessObjectVisualIntensity()
        {
            bool __thereArePositions = GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count > 0;
            bool __anySecurityOpaqued = false;

            if (__thereArePositions)
            {
                List<Position> __listPositions = GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
                List<Security> __tempListSecurities = GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);

                foreach (Position __iteratedPosition in __listPositions)
                {
                    int __positionIndex = __tempListSecurities.FindIndex(x => x.GetUniqueID() == __iteratedPosition.GetUniqueID());

                    if (__positionIndex != -1)
                    {
                        Security __securityInstance = __tempListSecurities[__positionIndex];

                        if (__iteratedPosition.DoesExistInStep((int)GetCardCurrentStepInPage()))
                        {
                            __anySecurityOpaqued = true;
                            __securityInstance.SetVisualIntensityType(VisualIntensityType.OPAQUE);
                            // Handled securities leave the working list so the final pass does not
                            // touch them again.
                            __tempListSecurities.RemoveAt(__positionIndex);

                            if (__securityInstance.GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                            {
                                foreach (string __cusip in ((SecurityGroupSerializedData)__securityInstance.GetSecurityData()).listSecurityIDs)
                                {
                                    int __cusipIndex = __tempListSecurities.FindIndex(x => x.GetUniqueID() == __cusip);
                                    if (__cusipIndex != -1)
                                    {
                                        __tempListSecurities[__cusipIndex].SetVisualIntensityType(VisualIntensityType.OPAQUE);
                                        __tempListSecurities.RemoveAt(__cusipIndex);
                                    }
                                }
                            }
                        }
                    }
                }

                // Positions A (existing now) and B (not) with securities A, B and C: A is opaque,
                // and B and C are semi-transparent. If neither position exists now, all three stay
                // opaque.
                foreach (Security __iteratedSecurity in __tempListSecurities)
                {
                    __iteratedSecurity.SetVisualIntensityType(__anySecurityOpaqued ? VisualIntensityType.SEMI_TRANSPARENT : VisualIntensityType.OPAQUE);
                }
            }
            else
            {
                foreach (Security __iteratedSecurity in GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY))
                {
                    __iteratedSecurity.SetVisualIntensityType(VisualIntensityType.OPAQUE);
                }
            }
        }

        public Vector3 GetBusinessObjectPositionInsideCard(object p_businessObject)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                return ((AxisForm)_dictForms[_cardData.currentForm]).GetBusinessObjectPositionInsideCard(p_businessObject);
            }
            // Non-spatial forms report the origin.
            return Vector3.zero;
        }

        public void SetBusinessObjectCollidersEnabled(bool p_enabled)
        {
            // The flag is stored even when the form is not spatial, so it applies when a spatial
            // form is activated later.
            _businessObjectCollidersEnabled = p_enabled;
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).SetBusinessObjectCollidersEnabled(_businessObjectCollidersEnabled, _cardData.currentForm);
            }
        }

        public void ChangeBusinessObjectTextsState(BusinessObjectTextsShowType p_businessObjectTextsShowType)
        {
            // The mode is stored in any form; only a spatial form applies it now, either at once
            // or with a fade in the next method.
            _businessObjectTextsShowType = p_businessObjectTextsShowType;
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).ChangeBusinessObjectTextsState(_businessObjectTextsShowType);
            }
        }

        public void ChangeBusinessObjectTextsStateWithFade(BusinessObjectTextsShowType p_businessObjectTextsShowType)
        {
            _businessObjectTextsShowType = p_businessObjectTextsShowType;
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).ChangeBusinessObjectTextsStateWithFade(_businessObjectTextsShowType);
            }
        }

        public void SetAllBusinessObjectsAlpha(float p_alpha)
        {
            // The alpha setters below do nothing outside the spatial forms.
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).SetAllBusinessObjectsAlpha(p_alpha);
            }
        }

        public void SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType p_businessObjectType, float p_alpha)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).SetBusinessObjectsAlphaForType(p_businessObjectType, p_alpha);
            }
        }

        public void SetSecuritiesAlphaForType(Security.SecurityType p_securityType, float p_alpha)
        {

            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).SetSecuritiesAlphaForType(p_securityType, p_alpha);
            }
        }

        // If p_dataArgs is empty or does not have a connectorSerializedData, must be provided
        public Connector AddConnector(Connector.ConnectorType p_connectorType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            // Connectors exist only in spatial forms. With any other form this returns null even
            // after new data is built, and an empty argument array returns null at once.
            if (p_dataArgs.Length == 0)
            {
                return null;
            }

            ConnectorSerializedData __connectorSerializedData = null;

            // For new data, the class comes from the connector type and is initialized from the
            // card's time period. An existing ConnectorSerializedData is added without
            // recalculation.
            if (!(p_dataArgs[0] is ConnectorSerializedData))
            {
                switch (p_connectorType)
                {
                    case Connector.ConnectorType.EQUITY_PAIR_CONNECTOR:
                        __connectorSerializedData = new EquityPairConnectorSerializedData();
                        break;
                    case Connector.ConnectorType.GROUP_CONNECTOR:
                        __connectorSerializedData = new GroupConnectorSerializedData();
                        break;
                    case Connector.ConnectorType.TRANSACTION_CONNECTOR:
                        __connectorSerializedData = new TransactionConnectorSerializedData();
                        break;
                }

                __connectorSerializedData.InitializeData(_cardData.timePeriodVO, p_dataContainerType, p_dataArgs);

                if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
                {
                    AxisForm __formInstance = (AxisForm)_dictForms[_cardData.currentForm];

                    Connector __newConnectorInstance = __formInstance.AddConnector(__connectorSerializedData, p_dataArgs);

                    // VALUE_OBJECT connectors are recalculated from their own data, PAGE_DATA ones
                    // from the first argument.
                    switch (p_dataContainerType)
                    {
                        case DataContainerType.VALUE_OBJECT:
                            {
                                __formInstance.RecalculateIndividualConnectorData(__newConnectorInstance, p_dataContainerType);
                            }
                            break;
                        case DataContainerType.PAGE_DATA:
                            {
                                __formInstance.RecalculateIndividualConnectorData(__newConnectorInstance, p_dataContainerType, p_dataArgs[0]);
                            }
                            break;
                    }

                    // An activated equity pair shows its sigma variance for the current page step
                    // at once.
                    if (__newConnectorInstance.GetConnectorType() == Connector.ConnectorType.EQUITY_PAIR_CONNECTOR)
                    {
                        if(((EquityPairConnector)(__newConnectorInstance)).GetEquityPairConnectorSerializedData().pairActivated)
                        {
                            ((EquityPairConnector)__newConnectorInstance).UpdateSigmaVarianceText(GetCardCurrentStepInPage());
                        }
                    }

                    return __newConnectorInstance;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                __connectorSerializedData = (ConnectorSerializedData)p_dataArgs[0];
                if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
                {
                    Connector __newConnectorInstance = ((AxisForm)_dictForms[_cardData.currentForm]).AddConnector(__connectorSerializedData, p_dataArgs);
                    if (__newConnectorInstance.GetConnectorType() == Connector.ConnectorType.EQUITY_PAIR_CONNECTOR)
                    {
                        if (((EquityPairConnector)(__newConnectorInstance)).GetEquityPairConnectorSerializedData().pairActivated)
                        {
                            ((EquityPairConnector)__newConnectorInstance).UpdateSigmaVarianceText(GetCardCurrentStepInPage());
                        }
                    }
                    return __newConnectorInstance;
                }
                else
                {
                    return null;
                }
            }
        }

        public void RemoveConnector(Connector p_connector)
        {
            // Connector calls below act only in spatial forms; otherwise they do nothing or return
            // an empty list or null.
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).RemoveConnector(p_connector);
            }
        }

        public void RecalculateConnectorsDataForType(Connector.ConnectorType p_connectorType, List<object> p_listDataContainer, DataContainerType p_dataContainerType)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).RecalculateConnectorsDataForType(p_connectorType, p_listDataContainer, p_dataContainerType);
            }
        }

        public void UpdateConnectorsRepresentation()
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).UpdateAllConnectorsRepresentation();
            }
        }

        public void UpdateConnectorRepresentation(Connector p_connector)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).UpdateConnectorRepresentation(p_connector);
            }
        }

        public void SetConnectorCollidersEnabled(bool p_enabled)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).SetConnectorCollidersEnabled(p_enabled);
            }
        }

        public List<T> GetListOfAllConnectors<T>()
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                return ((AxisForm)_dictForms[_cardData.currentForm]).GetListOfAllConnectors<T>();
            }

            return new List<T>();
        }

        public List<T> GetConnectorListByType<T>(Connector.ConnectorType p_connectorType)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                return ((AxisForm)_dictForms[_cardData.currentForm]).GetConnectorListByType<T>(p_connectorType);
            }

            return new List<T>();
        }

        public Connector GetConnectorByUniqueID(Connector.ConnectorType p_connectorType, string p_uniqueID)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                return ((AxisForm)_dictForms[_cardData.currentForm]).GetConnectorByUniqueID(p_connectorType, p_uniqueID);
            }
            return null;
        }

        public void UpdateConnectorsConnections()
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).UpdateConnectorsConnections();
            }
        }

        public void UpdateConnectorConnectedBusinessObjects(Connector p_connector)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).UpdateConnectorConnectedBusinessObjects(p_connector);
            }
        }

        public void SetAllConnectorsAlpha(float p_alpha)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).SetAllConnectorsAlpha(p_alpha);
            }
        }

        public void SetConnectorsAlphaForType(Connector.ConnectorType p_connectorType, float p_alpha)
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).SetConnectorsAlphaForType(p_connectorType, p_alpha);
            }
        }

        /// <summary>
        /// Sigma display is shown or hidden only when a spatial form is current.
        /// </summary>
        public void ShowSigma()
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).ShowSigma();
            }
        }

        public void HideSigma()
        {
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                ((AxisForm)_dictForms[_cardData.currentForm]).HideSigma();
            }
        }

        #endregion Manage Cards Representations

        #region Animations

        /// <summary>
        /// Acts on the stacked tile form whether or not it is current.
        /// </summary>
        public void EnableStackedTileFormInput(bool p_isEnabled)
        {
            if (p_isEnabled) _dictForms[FormType.STACKED_TILE].EnableAllFormInputs();
            else _dictForms[FormType.STACKED_TILE].DisableFormAllInputs();
        }

        /// <summary>
        /// Switches the TABLE form's inputs, whether or not it is current.
        /// </summary>
        public void EnableExpandTileFormInput(bool p_isEnabled)
        {
            if (p_isEnabled) _dictForms[FormType.TABLE].EnableAllFormInputs();
            else _dictForms[FormType.TABLE].DisableFormAllInputs();
        }

        // Transitions
        public void ChangeEquityGraphicComplementState(EquityGraphicComplementType p_equityGraphicComplementState, bool p_playShowAnimation, params object[] p_graphicComponentArgs)
        {
            // Only spatial forms take the change. With any other form the call does nothing, and
            // the stored state is left as it was.
            if (_cardData.currentForm == FormType.SPATIAL_TILE || _cardData.currentForm == FormType.SPATIAL_POINT)
            {
                _dictForms[_cardData.currentForm].ChangeEquityGraphicComplementState(p_equityGraphicComplementState, p_playShowAnimation, p_graphicComponentArgs);
            }
        }

        public void ChangeAxisValueTypes(AxisValueType p_xAxisValueType, AxisValueType p_yAxisValueType, System.Action p_callbackFinish)
        {
            AlbezaDebug.LogFormat(DebugTagType.CARD, "ChangeAxisValueTypes -> xAxis: {0} | yAxis: {1}", p_xAxisValueType, p_yAxisValueType);
            // Strip visibility follows the new x type at once: shown, mirroring the card's active
            // flag, for RISK, and hidden otherwise. The minimum scaling is not checked here as it
            // is in SetMinMaxScaling.
            if (stripedBackgroundMinScalingUnderZero != null && filledBackgroundMinScalingUnderZero != null)
            {
                if (p_xAxisValueType == AxisValueType.RISK)
                {
                    stripedBackgroundMinScalingUnderZero.SetActive(gameObject.activeSelf);
                    filledBackgroundMinScalingUnderZero.SetActive(gameObject.activeSelf);
                }
                else
                {
                    stripedBackgroundMinScalingUnderZero.SetActive(false);
                    filledBackgroundMinScalingUnderZero.SetActive(false);
                }
            }

            // Only a real change goes to the form, which receives callbacks that raise
            // onChangeAxisRulerTransition with progress values and onChangeAxisRulerText with the
            // new types. With both types unchanged, p_callbackFinish runs at once.
            if (_cardData.xAxisValueType != p_xAxisValueType ||  _cardData.yAxisValueType != p_yAxisValueType)
            {
                _dictForms[_cardData.currentForm].ChangeAxisValueTypes(p_xAxisValueType, p_yAxisValueType,
                    (p_value) => {
                        if (onChangeAxisRulerTransition != null)
                        {
                            onChangeAxisRulerTransition(p_value);
                        }
                    },
                    () => {
                        if (onChangeAxisRulerText != null)
                        {
                            onChangeAxisRulerText(p_xAxisValueType, p_yAxisValueType);
                        }
                    },
                    p_callbackFinish);
            }
            else if(p_callbackFinish != null)
            {
                p_callbackFinish();
            }
        }

        /// <summary>
        /// These stacked tile calls act on that form directly, whichever form is current.
        /// </summary>
        public void StackedTileSelectAll()
        {
            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).HandleSelectAllClick();
        }

        public void StackedTileSelectNone()
        {
            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).HandleSelectNoneClick();
        }

        /// <summary>
        /// p_callback runs synchronously with the tile count for the sector.
        /// </summary>
        public void StackedTileGetSecuritiesBySector(string p_sector, System.Action<int> p_callback)
        {
            p_callback(((StackedTileForm)_dictForms[FormType.STACKED_TILE]).GetTilesBySector(p_sector));
        }

        public bool StackedTileIsAllTilesActive()
        {
            return ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).IsAllTilesActive();
        }

        public int StackedTileGetNumberOfEquitiesBySector(string p_sector)
        {
            return ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).GetTilesBySector(p_sector);
        }

        public void StackedTileSelectDropdown(bool p_value)
        {
            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).HadleSelectDropdown(p_value);
        }

        public void StackedTileFilterBySectorAndMarketCap()
        {
            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).FilterBySectorAndMarketCap();
        }

        public void StackedTileFilterByObjectType()
        {
            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).FilterByType();
        }

        public void StackedTileUpdateListCurrentMarketCaps(List<Security.MarketCapType> p_listCurrentMarketCaps)
        {
            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).UpdateListCurrentMarketCaps(p_listCurrentMarketCaps);
        }

        public void StackedTileUpdateListCurrentSectors(List<string> p_listCurrentSectors)
        {
            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).UpdateListCurrentSectors(p_listCurrentSectors);
        }

        public void StackedTileUpdateListCurrentTypes(List<string> p_listCurrentTypes)
        {
            ((StackedTileForm)_dictForms[FormType.STACKED_TILE]).UpdateListCurrentTypes(p_listCurrentTypes);
        }
        #endregion Animations

        #region Background
        /// <summary>
        /// Hides whichever strips are assigned.
        /// </summary>
        public void DisableStripedBackground()
        {
            if (stripedBackgroundMinScalingUnderZero != null)
            {
                stripedBackgroundMinScalingUnderZero.SetActive(false);
            }
            if (filledBackgroundMinScalingUnderZero != null)
            {
                filledBackgroundMinScalingUnderZero.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the assigned strips only if the card itself is active.
        /// </summary>
        public void EnableStripedBackground()
        {
            if (stripedBackgroundMinScalingUnderZero != null)
            {
                stripedBackgroundMinScalingUnderZero.SetActive(gameObject.activeSelf);
            }
            if (filledBackgroundMinScalingUnderZero != null)
            {
                filledBackgroundMinScalingUnderZero.SetActive(gameObject.activeSelf);
            }
        }

        /// <summary>
        /// Sets the strips to the sandbox palette on SANDBOX backgrounds and to the regular palette
        /// otherwise; the white and black starting values are replaced by the out arguments.
        /// </summary>
        private void UpdateStripedBackgroundColor()
        {
            if (stripedBackgroundMinScalingUnderZero == null || filledBackgroundMinScalingUnderZero == null)
            {
                return;
            }
            Color __oldFilledColor = Color.white;
            Color __oldStrippedColor = Color.black;
            if (_backgroundType == CardBackgroundType.SANDBOX)
            {
                CardColors.GetStrippedBackgroundColorsSandbox(out __oldStrippedColor, out __oldFilledColor);
            }
            else
            {
                CardColors.GetStrippedBackgroundColors(out __oldStrippedColor, out __oldFilledColor);
            }

            stripedBackgroundMinScalingUnderZero.GetComponent<Renderer>().material.color = __oldStrippedColor;
            filledBackgroundMinScalingUnderZero.GetComponent<Renderer>().material.color = __oldFilledColor;
        }

        /// <summary>
        /// Blends the strip colours between the regular and the sandbox palettes during a
        /// background change. Toward SANDBOX, a p_percentage of 0.25 gives 75% regular and 25%
        /// sandbox; toward any other type the blend runs from sandbox to regular. All four
        /// channels, alpha included, are blended.
        /// </summary>
        private void UpdateStripedBackgroundByPercentage(CardBackgroundType p_backgroundType, float p_percentage)
        {
            if (stripedBackgroundMinScalingUnderZero == null || filledBackgroundMinScalingUnderZero == null)
            {
                return;
            }
            Color __oldFilledColor = Color.white;
            Color __oldStrippedColor = Color.black;
            CardColors.GetStrippedBackgroundColors(out __oldFilledColor, out __oldStrippedColor);
            Color __newFilledColor = Color.white;
            Color __newStrippedColor = Color.black;
            CardColors.GetStrippedBackgroundColorsSandbox(out __newFilledColor, out __newStrippedColor);

            if (p_backgroundType == CardBackgroundType.SANDBOX)
            {
                stripedBackgroundMinScalingUnderZero.GetComponent<Renderer>().material.color = __oldFilledColor * (1f - p_percentage) + __newFilledColor * p_percentage;
                filledBackgroundMinScalingUnderZero.GetComponent<Renderer>().material.color = __oldStrippedColor * (1f - p_percentage) + __newStrippedColor * p_percentage;
            }
            else
            {
                stripedBackgroundMinScalingUnderZero.GetComponent<Renderer>().material.color = __newFilledColor * (1f - p_percentage) + __oldFilledColor * p_percentage;
                filledBackgroundMinScalingUnderZero.GetComponent<Renderer>().material.color = __newStrippedColor * (1f - p_percentage) + __oldStrippedColor * p_percentage;
            }
        }

        /// <summary>
        /// Instant swap. The old background's _Alpha, or 1 when its shader lacks that property,
        /// goes to the new background, which also takes the old scale. The old one is hidden. The
        /// date turns black on SANDBOX and white otherwise.
        /// </summary>
        public void ChangeBackground(CardBackgroundType p_backgroundType)
        {
            float __alpha = 1f;
            if (_dictBackgroundStructs[_backgroundType].backgroundRenderer.material.HasProperty("_Alpha"))
            {
                __alpha = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.GetFloat("_Alpha");
            }

            SetBackgroundRendererAlpha(_backgroundType, 0);
            _dictBackgroundStructs[_backgroundType].backgroundRenderer.enabled = false;
            SetBackgroundRendererAlpha(p_backgroundType, __alpha);

            _dictBackgroundStructs[p_backgroundType].backgroundRenderer.enabled = true;
            _dictBackgroundStructs[p_backgroundType].backgroundRenderer.transform.localScale = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale;

            _backgroundType = p_backgroundType;

            if (_backgroundType == CardBackgroundType.SANDBOX)
            {
                dateText.color = Color.black;
            }
            else
            {
                dateText.color = Color.white;
            }

            UpdateStripedBackgroundColor();
        }

        public void ChangeBackgroundWithFade(CardBackgroundType p_backgroundType)
        {
            // Fading to the committed type does nothing.
            if (p_backgroundType == _backgroundType)
            {
                return;
            }

            _dictBackgroundStructs[p_backgroundType].backgroundRenderer.enabled = true;
            _dictBackgroundStructs[p_backgroundType].backgroundRenderer.transform.localScale = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale;

            // The new background must be over the old one in order to make the circular fade to work
            _dictBackgroundStructs[p_backgroundType].backgroundRenderer.transform.localPosition = _dictBackgroundStructs[p_backgroundType].backgroundRenderer.transform.localPosition + (Vector3.forward * 0.001f);

            // In order to get the texture when change materials
            Vector2 __textureOffset = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureOffset;
            Vector2 __textureTiling = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureScale;

            // To change the shader of the material we must change the materials of the current background and the new one
            float __alpha = 1f;
            // The outgoing background moves to its alpha material if it lacks _Alpha, with its
            // offset and tiling copied over; otherwise its current _Alpha becomes the target
            // level.
            if (!_dictBackgroundStructs[_backgroundType].backgroundRenderer.material.HasProperty("_Alpha"))
            {
                if (_backgroundType == CardBackgroundType.INFO || _backgroundType == CardBackgroundType.DEFAULT)
                {
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundModeMaterialsWithAlpha.MaterialByMode();
                }
                else
                {
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundMaterialWithAlpha;
                }
                _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureOffset = __textureOffset;
                _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureScale = __textureTiling;
            }
            else
            {
                __alpha = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.GetFloat("_Alpha");
            }


            if (p_backgroundType == CardBackgroundType.INFO || p_backgroundType == CardBackgroundType.DEFAULT)
            {
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[p_backgroundType].backgroundModeMaterialsWithAlpha.MaterialByMode();
            }
            else
            {
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[p_backgroundType].backgroundMaterialWithAlpha;
            }
            _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureOffset = __textureOffset;
            _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureScale = __textureTiling;
            // The incoming background starts fully transparent on its alpha material.
            _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.SetFloat("_Alpha", 0f);

            // Tweens from 0 to the old alpha over 0.75 s per unit of alpha, so alpha 1 takes 0.75
            // s and 0.4 takes 0.3 s. At each step the old background gets alpha minus v and the
            // new one gets v, so their sum stays at the old alpha.
            _changeBackgroundTweenService.StartNewTween(0f, __alpha, __alpha * 0.75f, EaseType.LINEAR, (p_value) => {
                SetBackgroundRendererAlpha(_backgroundType, __alpha - p_value);
                SetBackgroundRendererAlpha(p_backgroundType, p_value);
                UpdateStripedBackgroundByPercentage(p_backgroundType, p_value);
            }, () => {
                // On finish, the old background is hidden and the type is committed; only then do
                // the strip palette, depth offset, event and date colour follow the new
                // background.
                _dictBackgroundStructs[_backgroundType].backgroundRenderer.enabled = false;
                _backgroundType = p_backgroundType;
                UpdateStripedBackgroundColor();

                // Takes back the small forward offset added when the fade began.
                _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localPosition = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localPosition + (Vector3.back * 0.001f);
               
                if (onFinishedBackgroundChangeAnimation != null)
                {
                    onFinishedBackgroundChangeAnimation(p_backgroundType);
                }

                if (_backgroundType == CardBackgroundType.SANDBOX)
                {
                    dateText.color = Color.black;
                }
                else
                {
                    dateText.color = Color.white;
                }
            });
        }

        /// <summary>
        /// Reveals p_backgroundType by cutting a growing circle, centred on p_spotCenterPosition,
        /// out of the current background. Asking for the committed type instead closes the circle
        /// again, reversing a fade in progress. The target is kept in _lastBackgroundType until the
        /// fade ends, and _backgroundType changes only when a forward fade finishes.
        /// </summary>
        public void ChangeBackgroundWithCircularFade(CardBackgroundType p_backgroundType, Vector3 p_spotCenterPosition = default(Vector3), System.Action p_finishCallback = null)
        {
            Vector2 __textureOffset = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureOffset;
            Vector2 __textureTiling = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureScale;

            // Cancelling first lets a new request take over from a running fade.
            _changeBackgroundTweenService.CancelTween();

            // The previous target, if any, is shown again with the current scale, 0.001 forward,
            // while the circle in the current background shrinks from its radius back to 0.
            if (_backgroundType == p_backgroundType)
            {
                if (_dictBackgroundStructs.ContainsKey(_lastBackgroundType))
                {
                    _dictBackgroundStructs[_lastBackgroundType].backgroundRenderer.enabled = true;
                    _dictBackgroundStructs[_lastBackgroundType].backgroundRenderer.transform.localScale = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale;
                    _dictBackgroundStructs[_lastBackgroundType].backgroundRenderer.transform.localPosition = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localPosition + (Vector3.forward * 0.001f);
                }


                float __startRadius;
                if (_dictBackgroundStructs[_backgroundType].backgroundRenderer.material.HasProperty("_RadiusToCut"))
                {
                    __startRadius = _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.GetFloat("_RadiusToCut");
                }
                else
                {
                    __startRadius = 16f;
                }

                float __endRadius = 0f;
                // Duration scales with the remaining radius, 0.5 s for the full 16: a radius of 8
                // takes 0.25 s.
                float __duration = ((__startRadius - __endRadius) / 16f) * 0.5f;

                _changeBackgroundTweenService.StartNewTween(__startRadius, __endRadius, __duration, EaseType.QUAD_OUT, (p_value) => {

                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.SetFloat("_RadiusToCut", p_value);

                    // The percentage runs from 0 to 1 as the radius shrinks: radius 12, starting
                    // from 16, gives 0.25.
                    float __percentage = (p_value - __startRadius) / (__endRadius - __startRadius);
                    UpdateStripedBackgroundByPercentage(p_backgroundType, __percentage);
                }, () => {
                    // The current background returns to its opaque material with the saved texture
                    // settings, the former target is moved back and hidden, and no fade is pending
                    // any more. p_finishCallback is not called in this branch.
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.enabled = true;

                    if (_backgroundType == CardBackgroundType.DEFAULT || _backgroundType == CardBackgroundType.INFO)
                    {
                        _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundModeMaterialsWithoutAlpha.MaterialByMode();
                    }
                    else
                    {
                        _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundMaterialWithoutAlpha;
                    }

                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureOffset = __textureOffset;
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureScale = __textureTiling;
                    if (_dictBackgroundStructs.ContainsKey(_lastBackgroundType))
                    {
                        _dictBackgroundStructs[_lastBackgroundType].backgroundRenderer.transform.localPosition = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localPosition;
                        _dictBackgroundStructs[_lastBackgroundType].backgroundRenderer.enabled = false;
                    }

                    _lastBackgroundType = CardBackgroundType.NONE;

                    UpdateStripedBackgroundColor();
                });
            }
            else
            {
                // The target gets its opaque material with the current offset and tiling, the same
                // scale and a 0.001 forward offset.
                if (p_backgroundType == CardBackgroundType.DEFAULT || p_backgroundType == CardBackgroundType.INFO)
                {
                    _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[p_backgroundType].backgroundModeMaterialsWithoutAlpha.MaterialByMode();
                }
                else
                {
                    _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[p_backgroundType].backgroundMaterialWithoutAlpha;
                }
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureOffset = __textureOffset;
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureScale = __textureTiling;

                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.enabled = true;
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.transform.localScale = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale;

                // The new background must be over the old one in order to make the circular fade to work
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.transform.localPosition = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localPosition + (Vector3.forward * 0.001f);

                // The current background switches to its radius-transparent material at radius 0,
                // so the tween can cut a growing circle out of it.
                if (_backgroundType == CardBackgroundType.DEFAULT || _backgroundType == CardBackgroundType.INFO)
                {
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundModeMaterialsRadiusTransparent.MaterialByMode();
                }
                else
                {
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundMaterialRadiusTransparent;
                }

                _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureOffset = __textureOffset;
                _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.mainTextureScale = __textureTiling;

                _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.SetVector("_PositionCenter", new Vector4(p_spotCenterPosition.x, p_spotCenterPosition.y, p_spotCenterPosition.z, 1f));
                _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.SetFloat("_RadiusToCut", 0f);

                // Recorded so that a reverse request or StopChangeBackgroundWithCircularFade can
                // find the target.
                _lastBackgroundType = p_backgroundType;

                float __startRadius = 0f;
                float __endRadius = 16f;
                float __duration = 0.5f;
                // The radius grows from 0 to 16 over 0.5 s; at radius 4 the strips are blended by
                // 0.25.
                _changeBackgroundTweenService.StartNewTween(__startRadius, __endRadius, __duration, EaseType.QUAD_IN, (p_value) => {

                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.SetFloat("_RadiusToCut", p_value);

                    float __percentage = (p_value - __startRadius) / (__endRadius - __startRadius);

                    UpdateStripedBackgroundByPercentage(p_backgroundType, __percentage);
                }, () => {
                    // Hides the old background and restores its opaque material, moves the target
                    // to the old position (dropping the offset), commits the type, and runs
                    // p_finishCallback before the date colour is set.
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.enabled = false;

                    if (_backgroundType == CardBackgroundType.DEFAULT || _backgroundType == CardBackgroundType.INFO)
                    {
                        _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundModeMaterialsWithoutAlpha.MaterialByMode();
                    }
                    else
                    {
                        _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundMaterialWithoutAlpha;
                    }

                    _dictBackgroundStructs[p_backgroundType].backgroundRenderer.transform.localPosition = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localPosition;

                    _backgroundType = p_backgroundType;
                    UpdateStripedBackgroundColor();

                    _lastBackgroundType = CardBackgroundType.NONE;

                    if (p_finishCallback != null)
                    {
                        p_finishCallback();
                    }

                    if (_backgroundType == CardBackgroundType.SANDBOX)
                    {
                        dateText.color = Color.black;
                    }
                    else
                    {
                        dateText.color = Color.white;
                    }
                });
            }
        }

        /// <summary>
        /// Abandons a pending circular fade: the tween is cancelled, the target hidden and the
        /// committed background put back on its opaque material, so the card shows its old
        /// background. Nothing happens when no fade is pending.
        /// </summary>
        public void StopChangeBackgroundWithCircularFade()
        {
            if (_lastBackgroundType != CardBackgroundType.NONE)
            {
                _changeBackgroundTweenService.CancelTween();
                _dictBackgroundStructs[_lastBackgroundType].backgroundRenderer.enabled = false;
                if (_backgroundType == CardBackgroundType.DEFAULT || _backgroundType == CardBackgroundType.INFO)
                {
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundModeMaterialsWithoutAlpha.MaterialByMode();
                }
                else
                {
                    _dictBackgroundStructs[_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[_backgroundType].backgroundMaterialWithoutAlpha;
                }
            }
        }
        #endregion Background

        #region Alpha methods
        /// <summary>
        /// Applies one alpha to the current form, the committed background and the date label, then
        /// to the strips if both are assigned.
        /// </summary>
        public virtual void SetAlpha(float p_alpha)
        {
            SetCurrentFormAlpha(p_alpha);
            SetBackgroundRendererAlpha(_backgroundType, p_alpha);
            SetDateTextAlpha(p_alpha);

            if (stripedBackgroundMinScalingUnderZero == null || filledBackgroundMinScalingUnderZero == null)
            {
                return;
            }

            // The strip renderers are on only for alpha above 0, and then take the alpha as their
            // colour's a.
            if (p_alpha > 0)
            {
                if (!_stripedBackgroundRenderer.enabled)
                {
                    _stripedBackgroundRenderer.enabled = true;
                }
                if (!_filledBackgroundRenderer.enabled)
                {
                    _filledBackgroundRenderer.enabled = true;
                }

                Color __alphaStrippedColor = _stripedBackgroundRenderer.material.color;
                __alphaStrippedColor.a = p_alpha;
                _stripedBackgroundRenderer.material.color = __alphaStrippedColor;

                Color __alphaFilledColor = _filledBackgroundRenderer.material.color;
                __alphaFilledColor.a = p_alpha;
                _filledBackgroundRenderer.material.color = __alphaFilledColor;
            }
            else
            {
                if (_stripedBackgroundRenderer.enabled)
                {
                    _stripedBackgroundRenderer.enabled = false;
                }
                if (_filledBackgroundRenderer.enabled)
                {
                    _filledBackgroundRenderer.enabled = false;
                }
            }
        }

        public void EnableDisableCard(bool p_enable)
        {
            gameObject.SetActive(p_enable);
        }

        /// <summary>
        /// An alpha of exactly 1 uses the opaque material and any other value the alpha material,
        /// so 0.999 stays on the alpha material with _Alpha at 0.999. The renderer is shown only
        /// above 0.
        /// </summary>
        public void SetBackgroundRendererAlpha(CardBackgroundType p_backgroundType, float p_alpha)
        {
            // In order to get the texture when change materials
            Vector2 __textureOffset = _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureOffset;
            Vector2 __textureTiling = _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureScale;

            if (p_backgroundType == CardBackgroundType.INFO || p_backgroundType == CardBackgroundType.DEFAULT)
            {
                if (p_alpha == 1)
                {
                    // Shader names are compared rather than materials, and the material is
                    // replaced only when the shader differs, so repeated calls keep the current
                    // material.
                    if ((_dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.shader).name != _dictBackgroundStructs[p_backgroundType].backgroundModeMaterialsWithoutAlpha.MaterialByMode().shader.name)
                    {
                        _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[p_backgroundType].backgroundModeMaterialsWithoutAlpha.MaterialByMode();
                    }
                }
                else
                {
                    if ((_dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.shader).name != _dictBackgroundStructs[p_backgroundType].backgroundModeMaterialsWithAlpha.MaterialByMode().shader.name)
                    {
                        _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[p_backgroundType].backgroundModeMaterialsWithAlpha.MaterialByMode();
                    }

                }

                // Offset and tiling are reapplied because a newly assigned material brings its
                // own.
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureOffset = __textureOffset;
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureScale = __textureTiling;

                if ((_dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.shader).name == _dictBackgroundStructs[p_backgroundType].backgroundModeMaterialsWithAlpha.MaterialByMode().shader.name)
                {
                    _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.SetFloat("_Alpha", p_alpha);
                }
            }
            else
            {
                if (p_alpha == 1)
                {
                    if ((_dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.shader).name != _dictBackgroundStructs[p_backgroundType].backgroundMaterialWithoutAlpha.shader.name)
                    {
                        _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[p_backgroundType].backgroundMaterialWithoutAlpha;
                    }
                }
                else
                {
                    if ((_dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.shader).name != _dictBackgroundStructs[p_backgroundType].backgroundMaterialWithAlpha.shader.name)
                    {
                        _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material = _dictBackgroundStructs[p_backgroundType].backgroundMaterialWithAlpha;
                    }

                }
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureOffset = __textureOffset;
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.mainTextureScale = __textureTiling;

                if ((_dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.shader).name == _dictBackgroundStructs[p_backgroundType].backgroundMaterialWithAlpha.shader.name)
                {
                    _dictBackgroundStructs[p_backgroundType].backgroundRenderer.material.SetFloat("_Alpha", p_alpha);
                }
            }


            if (p_alpha > 0)
            {
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.enabled = true;
            }
            else
            {
                _dictBackgroundStructs[p_backgroundType].backgroundRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Changes only the alpha and keeps the label's colour; an unassigned label is skipped.
        /// </summary>
        public void SetDateTextAlpha(float p_alpha)
        {
            if (dateText == null)
            {
                return;
            }
            dateText.color = new Color(dateText.color.r, dateText.color.g, dateText.color.b, p_alpha);
        }

        /// <summary>
        /// Reports _Alpha when the background's material has it; otherwise 1 for an enabled
        /// renderer and 0 for a disabled one.
        /// </summary>
        public float GetAlpha()
        {
            if (_dictBackgroundStructs[_backgroundType].backgroundRenderer.material.HasProperty("_Alpha"))
            {
                return _dictBackgroundStructs[_backgroundType].backgroundRenderer.material.GetFloat("_Alpha");
            }
            else
            {
                if (_dictBackgroundStructs[_backgroundType].backgroundRenderer.enabled)
                {
                    return 1f;
                }
                else
                {
                    return 0f;
                }
            }
        }

        /// <summary>
        /// Writes the label for the current show type. DATE shows the formatted card date in the
        /// mode colour, keeping the current alpha. STEP shows the frequency word and the whole
        /// step. HIDDEN hides it. On a change of type the label fades in or out through
        /// SetDateTextActive; otherwise it is switched on or off directly.
        /// </summary>
        private void UpdateDateText()
        {
            if (dateText == null)
            {
                return;
            }

            if (_dateShowType == DateShowType.DATE)
            {
                Color __modeCardDateTextColor = CardColors.CardDateTextModeAdjustedColor.ColorByMode();
                dateText.color = new Color(__modeCardDateTextColor.r, __modeCardDateTextColor.g, __modeCardDateTextColor.b, dateText.color.a);
                // Month abbreviation, two-digit day and four-digit year, formatted in the thread's
                // current culture.
                dateText.text = _cardData.date.ToString("MMM dd, yyyy");

                if (_previousType != _dateShowType)
                {

                    SetDateTextActive(true);
                }
                else
                {
                    dateText.gameObject.SetActive(true);
                }
            }
            else if (_dateShowType == DateShowType.STEP)
            {
                if (_previousType != _dateShowType)
                {
                    dateText.color = CardColors.CardDateTextModeAdjustedColor.ColorByMode();
                    SetDateTextActive(true);
                }
                else
                {
                    dateText.gameObject.SetActive(true);
                }

                // The frequency word is followed by the truncated step: WEEKLY at step 12.7 reads
                // "Week 12".
                switch (_cardData.analysisFrequency)
                {
                    case AnalysisFrequencyType.DAILY:
                        dateText.text = "Day ";
                        break;
                    case AnalysisFrequencyType.WEEKLY:
                        dateText.text = "Week ";
                        break;
                    case AnalysisFrequencyType.MONTHLY:
                        dateText.text = "Month ";
                        break;
                    case AnalysisFrequencyType.YEARLY:
                        dateText.text = "Year ";
                        break;
                    default:
                        break;
                }
                dateText.text += Mathf.FloorToInt(_cardData.currentStep);
            }
            else if (_dateShowType == DateShowType.HIDDEN)
            {
                dateText.color = CardColors.CardDateTextModeAdjustedColor.ColorByMode();

                if (_previousType != _dateShowType)
                {
                    SetDateTextActive(false);
                }
                else
                {
                    dateText.gameObject.SetActive(false);
                }
            }

            _previousType = _dateShowType;
        }
        #endregion Alpha methods

        #region Getters/Setters
        /// <summary>
        /// Only spatial forms keep per-type activation; otherwise the setter does nothing and the
        /// getter returns false.
        /// </summary>
        public void SetActivatedBusinessObject(BusinessObject.BusinessObjectType p_businessObjectType, bool p_activated)
        {
            FormType __currentForm = GetCurrentForm();
            if (__currentForm == FormType.SPATIAL_POINT || __currentForm == FormType.SPATIAL_TILE)
            {
                AxisForm __axisFormInstace = (AxisForm)GetCurrentFormData();
                __axisFormInstace.SetActivatedBusinessObject(p_businessObjectType, p_activated);
            }
        }

        public bool GetBusinessObjectTypeActivated(BusinessObject.BusinessObjectType p_businessObjectType)
        {
            FormType __currentForm = GetCurrentForm();
            if (__currentForm == FormType.SPATIAL_POINT || __currentForm == FormType.SPATIAL_TILE)
            {
                AxisForm __axisFormInstace = (AxisForm)GetCurrentFormData();
                return __axisFormInstace.GetBusinessObjectTypeActivated(p_businessObjectType);
            }
            return false;
        }

        #endregion Getters/Setters

        #region Utilities
        /// <summary>
        /// Both overloads defer to the card data; a call without arguments resolves to the scope
        /// overload with VISIBLE_PAGE.
        /// </summary>
        public int GetPageIndex(int p_datesPerPage)
        {
            return _cardData.GetPageIndex(p_datesPerPage);
        }

        /// <summary>
        /// VISIBLE_PAGE: the page the card shows, at the card's own page size.
        /// </summary>
        public int GetPageIndex(RequestDataScope p_scope = RequestDataScope.VISIBLE_PAGE)
        {
            return _cardData.GetPageIndex(p_scope);
        }

        /// <summary>
        /// Converts the world point into the background's local space, where the quad spans -0.5 to
        /// 0.5 on x and y whatever the card size; z is ignored and the edges count as outside. On a
        /// 10-wide card a point 4.9 from the centre maps to 0.49 and is inside, while one at 5 maps
        /// to 0.5 and is not.
        /// </summary>
        public bool IsPointInsideCard(Vector3 p_worldHitPoint)
        {
            Vector3 __localPosition = _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.InverseTransformPoint(p_worldHitPoint);

            if ((__localPosition.x < 0.5f) && (__localPosition.x > -0.5f) && (__localPosition.y > -0.5f) && (__localPosition.y < 0.5f))
            {
                return true;
            }
            return false;
        }
        #endregion Utilities

        /// <summary>
        /// Drops the subscribers of the listed events. onPressBusinessObject,
        /// onReleaseBusinessObject and onRequestStackedTileIsInteractable are not in the list and
        /// keep theirs.
        /// </summary>
        public virtual void ClearEvents()
        {
            onTap = null;
            onFingerDown = null;
            onPinch = null;
            onDrag = null;
            onTwistToLeft = null;
            onTwistToRight = null;
            onRequestBusinessObjectSelector = null;
            onChangeAxisRulerTransition = null;
            onChangeAxisRulerText = null;

            onTapBusinessObject = null;
            onFingerDownBusinessObject = null;
            onSwipeDownBusinessObject = null;

            onTapConnector = null;

            onRequestCompositeIndexesToAdd = null;
            onRequestSecuritiesToAdd = null;
            onFinishedBackgroundChangeAnimation = null;
            onChangeScale = null;
            onFinishedTransitionToCurrentForm = null;
            onStartedTransitionToCurrentForm = null;
            onFormTransitionStep = null;
            onStackedTileFormChangeSecuritiesCount = null;
            onRequestEnableFormInputs = null;
            onRequestStackedTileEnableDropdowns = null;
        }

        /// <summary>
        /// Fading in switches the label on, starts it clear and tweens to the mode colour over 0.1
        /// s. Fading out tweens to clear over 0.1 s and then switches it off, and returns at once
        /// if the label is already hidden in the hierarchy.
        /// </summary>
        public void SetDateTextActive(bool p_value)
        {
            if (p_value)
            {
                dateText.gameObject.SetActive(true);
                dateText.color = Color.clear;
                _fadeTextTweenService.StartNewTween(Color.clear, CardColors.CardDateTextModeAdjustedColor.ColorByMode(), 0.1f, EaseType.LINEAR, (p_color) => {
                    dateText.color = p_color;
                }, null);
            }
            else
            {
                if (!dateText.gameObject.activeInHierarchy)
                {
                    return;
                }

                _fadeTextTweenService.StartNewTween(CardColors.CardDateTextModeAdjustedColor.ColorByMode(), Color.clear, 0.1f, EaseType.LINEAR, (p_color) => {
                    dateText.color = p_color;
                }, () => {
                    dateText.gameObject.SetActive(false);
                });
            }

            // DateTime.MinValue formatted as "MMM dd, yyyy" in an English culture reads as this
            // text; such a label is hidden at once, even just after a fade-in began.
            if (dateText.text == "Jan 01, 0001")
            {
                dateText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the current form's objects before dropping event subscribers, so a form must be
        /// current.
        /// </summary>
        public virtual void Clean()
        {
            ClearCurrentFormObjects();
            ClearEvents();
        }

        public void UpdateStackedTileFormView(View.ViewType p_currentViewType)
        {
            // Checks the dictionary, key and entry before casting, and only logs when the stacked
            // tile form is missing.
            if(_dictForms != null && _dictForms.ContainsKey(FormType.STACKED_TILE) && _dictForms[FormType.STACKED_TILE] != null)
            {
                (_dictForms[FormType.STACKED_TILE] as StackedTileForm).UpdateCurrentView(p_currentViewType);
            }
            else
            {
                Debug.Log("STACKED TILE FORM IS NULL");
            }
        }

        #region Used to be Nested Classes
        /// <summary>
        /// Pairs an object's serialized data with its scene instance.
        /// </summary>
        public class BusinessObjectStruct
        {
            public BusinessObjectSerializedData businessObjectData;
            public BusinessObject businessObjectInstance;
        }

        /// <summary>
        /// One Inspector entry per background type. Each has three material roles: opaque, alpha
        /// (with _Alpha) and radius-transparent (with _RadiusToCut and _PositionCenter). INFO and
        /// DEFAULT take the mode-matched sets through MaterialByMode, and the other types use the
        /// plain materials.
        /// </summary>
        [System.Serializable]
        public class BackgroundStruct
        {
            public CardBackgroundType backgroundType;
            public MeshRenderer backgroundRenderer;
            public Material backgroundMaterialWithoutAlpha;
            public Material backgroundMaterialWithAlpha;
            public Material backgroundMaterialRadiusTransparent;
            public MaterialMatchedToMode backgroundModeMaterialsWithoutAlpha;
            public MaterialMatchedToMode backgroundModeMaterialsWithAlpha;
            public MaterialMatchedToMode backgroundModeMaterialsRadiusTransparent;
        }
        #endregion Used to be Nested Classes

        // Only for PortfolioViewerApplyStrategy.6's HandleHoldFingerToFrontView, which nothing
        // subscribes (its step subscribes .7's HoldFingerToFrontView), so they are kept as small as
        // that call needs: it fills every field of the new collection itself. The slider is the one
        // the card's prefab sets.
        public TimePerspectiveSlider timePerspectiveSlider;
        public Backend.Connector.ResponseObject.CardSerializedCollectionData GetSerializedCollectionData() { return new Backend.Connector.ResponseObject.CardSerializedCollectionData(); }
        public object ExtractPortfolioFilterState() { return new Backend.Connector.ResponseObject.PortfolioFilterState(); }
        public object GetSerializedCompareState() { return new Backend.Connector.ResponseObject.CompareSandboxCollectionState(); }
    }
}
