/*
 * Shows one strategy's performance records as business objects in a pooled SimpleView laid out on
 * risk and return axes, and slides in and out horizontally with a tween. SetupData spawns one
 * business object per record, resets the dimmed background and spawns the SimpleView. Activate
 * resets the object list and positions or animates the panel, while Deactivate closes the info
 * card and ends in CleanAndDisable, which returns the objects and the view to their pools. A
 * pooled info card opens when an object is tapped or picked from the selector. Its open and close
 * events toggle SimpleView input, and its animation drives the dimmed background's transparency.
 */
using System.Collections.Generic;
using Beltato.Optimization.Render;
using Beltato.Static;
using TMPro;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;
using System;
using System.Globalization;

namespace Beltato
{
    public class StatsPageSpatialView : StatsPageState
    {
        [Header("Canvas References")]
        [SerializeField]
        private Text _titleText;

        [SerializeField]
        private Button _tableViewLowerButton;

        [SerializeField]
        private Image _dimmedBackground;

        public Action onButtonTableViewClick;

        //Data
        private List<SimpleBusinessObject> _listStatsPageBusinessObject;

        // Variables
        private SimpleStatsPageInfoCard _simpleStatsPageInfoCard;

        /// <summary>
        /// This is null between CleanAndDisable and the next SetupData, which is why the input
        /// toggles and OnUpdate use null-conditional calls.
        /// </summary>
        private SimpleView _simpleView;

        private RectTransform _rectTransform;
        private StrategyType _currentStrategy;

        /// <summary>
        /// A single tween service drives both the slide-in and the slide-out.
        /// </summary>
        private ITweenService _animationTweenService;

        // Methods
        public override void Initialize()
        {
            // Runs once per view. The info card spawned here is kept across activations and is
            // only opened and closed, never returned to the pool by this class.
            this._animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            this._rectTransform = this.GetComponent<RectTransform>();

            InitializeSimpleStatsPageInfoCard();
        }

        public override void OnUpdate()
        {
            this._simpleView?.OnUpdate();
        }

        public override void Activate(bool p_immediately)
        {
            CameraManager.instance.SetAnimationToEndFrame(CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_out));
            
            this.gameObject.SetActive(true);

            // A fresh empty list is created on every activation, so SetupData must be called after
            // Activate to fill it.
            this._listStatsPageBusinessObject = new List<SimpleBusinessObject>();
            
            if (p_immediately)
            {
                // When shown immediately, the table button listener is added at once; otherwise it
                // is added only when the slide finishes, so clicks during the slide do nothing.
                this._tableViewLowerButton.onClick.AddListener(HandleButtonTableViewClick);

                this._rectTransform.anchoredPosition = new Vector2(0, _rectTransform.anchoredPosition.y);
                this._simpleView.transform.position = new Vector3(0,0,0);
            }
            else
            {
                this._animationTweenService.StartNewTween(1, 0, 0.5f, EaseType.LINEAR, (float p_value) =>
                {
                    // p_value goes from 1 to 0. With a 800-unit-wide rect, a value of 0.5 puts the
                    // panel at x 400 and the view at x 8, and both reach 0 at the end. Each step
                    // reads _simpleView, which SetupData creates right after this call.
                    this._rectTransform.anchoredPosition = new Vector2(this._rectTransform.rect.width * p_value, this._rectTransform.anchoredPosition.y);
                    this._simpleView.transform.position = new Vector3(p_value * 16.0f, 0, 0);
                }, () =>
                {
                    this._tableViewLowerButton.onClick.AddListener(HandleButtonTableViewClick);
                });
            }
        }

        public override void Deactivate(bool p_immediately)
        {
            // Removes the runtime listener Activate added, so each activation leaves exactly one
            // listener on the button.
            this._tableViewLowerButton.onClick.RemoveAllListeners();

            // Closes an open info card before sliding out so it does not stay on screen over the
            // next view.
            if (this._simpleStatsPageInfoCard.GetIsOpened())
            {
                this._simpleStatsPageInfoCard.CloseInfoCard();
            }

            if (p_immediately)
            {
                // Snaps to the same end position that the slide-out tween reaches at value 1: one
                // rect width to the side and x 16 for the view.
                this._rectTransform.anchoredPosition = new Vector2(this._rectTransform.rect.width, _rectTransform.anchoredPosition.y);
                this._simpleView.transform.position = new Vector3(16.0f, 0.0f, 0.0f);

                CleanAndDisable();
            }
            else
            {
                // Mirrors Activate, with p_value going from 0 to 1. CleanAndDisable runs only
                // after the slide-out ends, so _simpleView stays valid while it moves.
                this._animationTweenService.StartNewTween(0, 1, 0.5f, EaseType.LINEAR, (float p_value) =>
                {
                    this._rectTransform.anchoredPosition = new Vector2(this._rectTransform.rect.width * p_value, this._rectTransform.anchoredPosition.y);
                    this._simpleView.transform.position = new Vector3(p_value * 16.0f, 0.0f, 0.0f);
                }, CleanAndDisable);
            }
        }

        private void CleanAndDisable()
        {
            // Stops any slide still running, for example in the immediate path, before the view is
            // pooled.
            this._animationTweenService.CancelTween();

            DespawnBusinessObjects();

            this._simpleView.gameObject.SetActive(false);
            // Clearing happens before the despawn, so the lambda handlers added in
            // ListenSimpleViewEvents are gone before the pooled view can be reused.
            this._simpleView.ClearSimpleView();
            
            PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_VIEW, this._simpleView.gameObject);
            this._simpleView = null;

            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// The manager handles the event first by starting an animated Deactivate. That keeps
        /// _simpleView alive until the tween ends, so the next line still has a view to call.
        /// </summary>
        public void HandleButtonTableViewClick()
        {
            this.onButtonTableViewClick?.Invoke();
            this._simpleView.HandleOnBusinessObjectSelectorHide();
        }

        // SimpleView 
        private void EnableSimpleCardInputEvents()
        {
            AlbezaDebug.Log(DebugTagType.SIMPLE_CARD, "EnableSimpleCardInputEvents");
            this._simpleView?.EnableSimpleCardInputEvents(true);
        }

        private void DisableSimpleCardInputEvents()
        {
            AlbezaDebug.Log(DebugTagType.SIMPLE_CARD, "DisableSimpleCardInputEvents");
            this._simpleView?.EnableSimpleCardInputEvents(false);
        }

        // SimpleStatsPageInfoCard
        private void InitializeSimpleStatsPageInfoCard()
        {
            this._simpleStatsPageInfoCard = PoolManager.Instance.Spawn<SimpleStatsPageInfoCard>(PoolManager.PoolType.SIMPLE_STATS_PAGE_INFO_CARD, null, false);
            this._simpleStatsPageInfoCard.EnableInfoCard(false);

            ListenSimpleStatsPageInfoCardEvents();
        }

        private void OpenSimpleStatsPageInfoCard(StatsPageBusinessObject p_simpleBO, StrategyType p_strategyType)
        {
            // A second tap while the card is already open is ignored.
            if (!this._simpleStatsPageInfoCard.GetIsOpened())
            {
                this._simpleStatsPageInfoCard.OpenSimpleInfoCard(p_simpleBO, p_strategyType);
            }
        }

        private void ListenSimpleStatsPageInfoCardEvents()
        {
            this._simpleStatsPageInfoCard.onButtonCancel += HandleOnCloseSimpleInfoCard;
            this._simpleStatsPageInfoCard.onStartOpenInfoCard += HandleOnStartOpenInfoCard;
            this._simpleStatsPageInfoCard.onFinishCloseInfoCard += HandleOnFinishCloseInfoCard;
            // Assigning with = replaces any earlier handler instead of adding one. A value of 0
            // hides the dim layer entirely; otherwise alpha scales up to 0.75, so 0.5 gives 0.375.
            this._simpleStatsPageInfoCard.onAnimate = (float p_value) =>
            {
                if (p_value == 0)
                {
                    this._dimmedBackground.gameObject.SetActive(false);
                }
                else
                {
                    this._dimmedBackground.gameObject.SetActive(true);
                    Color dimColor = Color.black;
                    dimColor.a = p_value * 0.75f;
                    this._dimmedBackground.color = dimColor;
                }
            };
        }

        /// <summary>
        /// The table button is disabled while the business object selector is closing and
        /// re-enabled once it has finished closing.
        /// </summary>
        private void HandleBusinessObjectSeletorStartClose()
        {
            SetButtonsInteractable(false);
        }

        private void HandleBusinessObjectSeletorFinishClose()
        {
            SetButtonsInteractable(true);
        }

        /// <summary>
        /// Restores the table button before closing the card.
        /// </summary>
        private void HandleOnCloseSimpleInfoCard()
        {
            SetButtonsInteractable(true);
            this._simpleStatsPageInfoCard.CloseInfoCard();
        }

        /// <summary>
        /// Turns off card input while the info card is opening and turns it back on only after the
        /// card has fully closed, so taps do not reach objects behind the card.
        /// </summary>
        private void HandleOnStartOpenInfoCard()
        {
            DisableSimpleCardInputEvents();
        }

        private void HandleOnFinishCloseInfoCard()
        {
            EnableSimpleCardInputEvents();
        }

        private void SetButtonsInteractable(bool p_interactable = true)
        {
            this._tableViewLowerButton.interactable = p_interactable;
        }

        public void SetupData(List<UserPerformanceVO> p_listUserPerformanceVO, string p_strategyText, StrategyType p_strategyType)
        {
            string strategyString = string.Empty;

            // ToTitleCase leaves all-caps words unchanged, so the text is lowercased first: "BUY
            // AND\nHOLD" becomes "Buy And\nHold", and the newline then becomes a space.
            var arrayString = p_strategyText.ToLower();
            // A fixed culture keeps the casing rules the same on every device locale.
            var cultureInfo = new CultureInfo("en-US", false);
            var tInfo       = cultureInfo.TextInfo;
            strategyString  = tInfo.ToTitleCase(arrayString);

            this._titleText.text = strategyString.Replace("\n", " ");
            this._currentStrategy = p_strategyType;

            // Business objects are created before the SimpleView because the SimpleView is
            // initialized with this list.
            CreateBusinessObjects(p_listUserPerformanceVO, this._currentStrategy);
            InitializeDimmedBackground();

            InitializeSimpleView();
        }

        private void InitializeSimpleView()
        {
            this._simpleView = PoolManager.Instance.Spawn<SimpleView>(PoolManager.PoolType.SIMPLE_VIEW, null, false);

            this._simpleView.gameObject.SetActive(true);
            // Risk and return are passed as the two axis value types.
            this._simpleView.Initialize(this._listStatsPageBusinessObject, new Vector2(0f, 0.1f), new Vector2(0f, 0.1f), Card.AxisValueType.RISK, Card.AxisValueType.RETURN);

            ListenSimpleViewEvents();
        }

        private void ListenSimpleViewEvents()
        {
            // Removing each handler before adding it keeps a single subscription even if a reused
            // pooled view still holds one.
            this._simpleView.onSimpleBusinessSelectorObjectStartClose -= HandleBusinessObjectSeletorStartClose;
            this._simpleView.onSimpleBusinessSelectorObjectStartClose += HandleBusinessObjectSeletorStartClose;

            this._simpleView.onSimpleBusinessObjectFinishClose -= HandleBusinessObjectSeletorFinishClose;
            this._simpleView.onSimpleBusinessObjectFinishClose += HandleBusinessObjectSeletorFinishClose;

            // The lambdas cannot be unsubscribed; CleanAndDisable clears them through
            // ClearSimpleView before the SimpleView goes back to the pool.
            this._simpleView.onTapSimpleBusinessObject += (SimpleBusinessObject p_simpleBO) =>
            {
                HandleOnTapSimpleBusinessObject(p_simpleBO, this._currentStrategy);
            };

            this._simpleView.onBusinessObjectSelectorSelectBusinessObject += (SimpleBusinessObject.SimpleBusinessObjectType p_simpleBOType, SimpleBusinessObject p_selectedSimpleBO, List<SimpleBusinessObject> p_listBusinessObjectInstances) =>
            {
                // The cast holds for every object CreateBusinessObjects spawned; an object of any
                // other type would throw InvalidCastException.
                OpenSimpleStatsPageInfoCard((StatsPageBusinessObject)p_selectedSimpleBO, this._currentStrategy);
            };
        }

        private void CreateBusinessObjects(List<UserPerformanceVO> p_listUserPerformanceVO, StrategyType p_strategyType)
        {
            // An empty record list spawns no objects and leaves the SimpleView with nothing to
            // show.
            for (var i = 0; i < p_listUserPerformanceVO.Count; i++)
            {
                var bo = PoolManager.Instance.Spawn(PoolManager.PoolType.STATS_PAGE_BUSINESS_OBJECT, null, false, true).GetComponent<StatsPageBusinessObject>();
                bo.AInitialize(p_listUserPerformanceVO[i]);

                this._listStatsPageBusinessObject.Add(bo);
            }
        }

        private void HandleOnTapSimpleBusinessObject(SimpleBusinessObject p_simpleBO, StrategyType p_strategyType)
        {
            OpenSimpleStatsPageInfoCard((StatsPageBusinessObject)p_simpleBO, p_strategyType);
        }

        private void DespawnBusinessObjects()
        {
            for (var i = 0; i < this._listStatsPageBusinessObject.Count; i++)
            {
                // Each object is cleared before going back to the pool so no record data carries
                // over to its next use.
                this._listStatsPageBusinessObject[i].Clear();
                PoolManager.Instance.Despawn(PoolManager.PoolType.STATS_PAGE_BUSINESS_OBJECT, this._listStatsPageBusinessObject[i].gameObject);
            }

            this._listStatsPageBusinessObject.Clear();
        }

        private void InitializeDimmedBackground()
        {
            // Starts fully transparent and hidden, which matches the state that onAnimate produces
            // at value 0.
            Color temp = Color.black;
            temp.a = 0.0f;
            this._dimmedBackground.color = temp;
            this._dimmedBackground.gameObject.SetActive(false);
        }
    }
}
