/*
 * Base class for views that show and hide their GameObject and keep the data handed to them when
 * activated. AInitialize hides the object and ActivateView shows it again. ActivateView reads
 * p_args[0] as card data, p_args[1] as the time-period dictionary, and p_args[2] as backend data
 * only when the data container type is BACK, so SetDataContainerType must run before it.
 * DeactivateView hides the object, drops tap subscriptions and returns null. The
 * RecalculateDataForPage overloads pass page-data requests out to whoever subscribed to the
 * matching event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    public abstract partial class View : AView
    {
        #region Private Members
        protected const float _rulersLenght = .5775f;

        /// <summary>
        /// Set from p_args[0] on every activation and returned as is by GetMainCardData.
        /// </summary>
        protected CardSerializedData _mainCardData;
        /// <summary>
        /// Written only when the container type is BACK, so on other activations it keeps its
        /// earlier value, or null if never set.
        /// </summary>
        protected BackendBusinessObjectData _backendBusinessObjectData;
        protected Dictionary<TimePeriodType, TimePeriodVO> _dictTimePeriods;
        protected DataContainerType _dataContainerType;
        /// <summary>
        /// Starts false, and only EnableInputs reads or writes it here.
        /// </summary>
        private bool _inputsEnabled = false;
        #endregion

        #region Getters / Setters
        /// <summary>
        /// A public field rather than an event, so any holder can invoke it or replace all its
        /// handlers.
        /// </summary>
        public Action onRequestHideExplanationPanel;
        #endregion

        #region Public Members
        public CanvasScreen canvas;
        #endregion

        #region Serialized Variables
        /// <summary>
        /// Serialized so it can be set in the inspector; GetViewType returns it and it stays NONE
        /// otherwise.
        /// </summary>
        [SerializeField] protected ViewType _currentViewType = ViewType.NONE;
        #endregion
        //--------------------------------------
        // Events
        //--------------------------------------
        #region Events

        public event DelegateStrategyRequestPageDataForPeriod onStrategyRequestPageDataForPeriod;
        public event DelegateStrategyRequestPageDataForDate onStrategyRequestPageDataForDate;
        public event DelegateStrategyRequestPageDataForPage onStrategyRequestPageDataForPage;
        public virtual event DelegateStackedTileUpdateSecuritiesCount onStackedTileUpdateSecuritiesCount;
        public virtual event Action onStackedTileFormEnableInputs;
        public virtual event Action onStackedTileFormDisableInputs;
        public virtual event Action<bool> onStackedTileEnableDropdowns;
        public virtual event DelegateStackedTileFormChangeIsInteractable onStackedTileFormChangeIsInteractable;
        public virtual event Action<bool> onRequestEnableSwitchFormButton;
        public virtual event Action<bool> onRequestActivateSwitchFormButton;

        public delegate void DelegateChangeCardForm(List<string> p_listSector, List<string> p_listObjectType);
        public delegate void DelegateStackedTileFormChangeIsInteractable(bool p_isInteractable);
        public delegate void DelegateStackedTileUpdateSecuritiesCount(int p_securitiesCount, int p_avaiableSecuritiesCount);
        /// <summary>
        /// Uses DelegateChangeCardForm, which passes the sector list and the object-type list.
        /// </summary>
        public virtual event DelegateChangeCardForm onCardChangeFormToStackedTileForm;

        #endregion
        //--------------------------------------
        // Initialization
        //--------------------------------------
        #region Initialization
        public delegate void DelegateStrategyRequestPageDataForDate(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, DateTime p_date, Action p_callbackSuccess, Action p_callbackFinish, bool p_forceTradingPeriod = false, bool p_resetCache = false);
        /// <summary>
        /// Unlike the date delegate, this has no p_forceTradingPeriod flag.
        /// </summary>
        public delegate void DelegateStrategyRequestPageDataForPage(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, int p_page, Action p_callbackSuccess, Action p_callbackFinish, bool p_resetCache = false);
        /// <summary>
        /// This one takes a failure callback rather than a finish callback, and no helper in this
        /// class raises its event.
        /// </summary>
        public delegate void DelegateStrategyRequestPageDataForPeriod(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, DateTime p_periodStartDate, DateTime p_periodEndDate, Action p_callbackSuccess, Action p_callbackFailure, bool p_resetCache = false);
        public virtual void AInitialize()
        {
            // Views start hidden until ActivateView shows them.
            gameObject.SetActive(false);
        }
        #endregion

        //--------------------------------------
        // Update
        //--------------------------------------
        #region Update

        public virtual void AUpdate()
        {
            // Runs tap handling on each update call.
            OnTap();
        }

        protected void EnableTrackpadGesturesEvents(bool p_enabled)
        {
        }

        protected virtual void HandleTrackpadDragGesture(DragInfo p_dragInfo)
        {

        }

        protected virtual void HandleTrackpadPinchGesture(PinchInfo p_pinchInfo)
        {

        }
        #endregion

        //--------------------------------------
        // Main Functions
        //--------------------------------------
        #region Functions
        public virtual void ActivateView(ViewType p_previousView, params object[] p_args)
        {
            // The casts below throw if the arguments come in another order, and indexing throws if
            // fewer than two are passed, or fewer than three for BACK.
            gameObject.SetActive(true);
            // store common vars
            _mainCardData = (CardSerializedData)p_args[0];
            _dictTimePeriods = (Dictionary<TimePeriodType, TimePeriodVO>)p_args[1];
            // With any other container type a third argument is ignored.
            if (_dataContainerType == DataContainerType.BACK)
            {
                _backendBusinessObjectData = (BackendBusinessObjectData)p_args[2];
            }
        }

        public virtual object[] DeactivateView(ViewType p_nextView)
        {
            // Starts Unity's unloading of assets no longer referenced, without waiting for the
            // returned operation.
            Resources.UnloadUnusedAssets();
            gameObject.SetActive(false);
            // Removes tap subscriptions so a hidden view stops reacting to taps.
            UnSubscribeAllOnTap();
            // The base view hands nothing on to the next view, while overrides may return an array
            // for it.
            return null;
        }

        public virtual void ChangeToView(ViewType p_nextView, Action p_callbackFinish)
        {
        }

        public virtual bool EnableInputs(bool p_value)
        {
            // Returning the old state lets a caller restore it: with inputs on,
            // EnableInputs(false) returns true, and passing that true back later turns them on
            // again.
            bool _previousState = _inputsEnabled;
            _inputsEnabled = p_value;
            return _previousState;
        }

        public virtual void SetDataContainerType(DataContainerType p_dataContainerType)
        {
            _dataContainerType = p_dataContainerType;
        }
        #endregion

        //--------------------------------------
        // Utils
        //--------------------------------------
        #region Utils
        public ViewType GetViewType()
        {
            return _currentViewType;
        }

        /// <summary>
        /// p_updateData is ignored here, and only overrides can act on it.
        /// </summary>
        public virtual CardSerializedData GetMainCardData(bool p_updateData = false)
        {
            return _mainCardData;
        }

        public BackendBusinessObjectData GetBackendBusinessObjectData()
        {
            return _backendBusinessObjectData;
        }

        public Dictionary<TimePeriodType, TimePeriodVO> GetTimePeriodsDictionary()
        {
            return _dictTimePeriods;
        }

        public void ShowCanvas(params object[] p_args)
        {
            // With no canvas assigned, this and both HideCanvas overloads do nothing.
            canvas?.Show(p_args);
        }

        public void HideCanvas()
        {
            canvas?.Hide(true, null);
        }

        public void HideCanvas(Action p_callbackFinish)
        {
            canvas?.Hide(true, p_callbackFinish);
        }
        #endregion

        //--------------------------------------
        // Getters / Setters
        //--------------------------------------
        #region Getters / Setters
        public virtual void SetCameraToStartPosition() { }
        public Camera GetCanvasCamera()
        {
            // Unlike the show and hide helpers, this has no null check and throws if canvas is
            // unassigned.
            return canvas.canvasUICamera;
        }
        public virtual void ClearHintEvent()
        {
        }
        public virtual List<Delegate> GetEventListeners()
        {
            // Returns null rather than an empty list, so callers must check for null.
            return null;
        }
        #endregion
        //--------------------------------------
        // Handlers
        //--------------------------------------
        #region Handlers
        protected void RecalculateDataForPage(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, DateTime p_date, Action p_callbackSuccess, Action p_callbackFailed, bool p_forceTradingPeriod = false, bool p_resetCache = false)
        {
            // With no subscriber the request is dropped and neither callback runs, so a caller
            // waiting on them never continues.
            if (onStrategyRequestPageDataForDate != null)
            {
                onStrategyRequestPageDataForDate(p_card, p_dictTimePeriods, p_date, p_callbackSuccess, p_callbackFailed, p_forceTradingPeriod, p_resetCache);
            }
        }
        protected void RecalculateDataForPage(Card p_card, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, int p_pageIndex, Action p_callbackSuccess, Action p_callbackFailed, bool p_resetCache = false)
        {
            if (onStrategyRequestPageDataForPage != null)
            {
                // Same forwarding as the date overload, keyed by page index instead of date.
                onStrategyRequestPageDataForPage(p_card, p_dictTimePeriods, p_pageIndex, p_callbackSuccess, p_callbackFailed, p_resetCache);
            }
        }
        #endregion
    }
}
