/*
 * Drives a PDF viewer through its loading, page and thumbnail states. It fades the background in
 * before entering loading, pre-renders textures for the thumbnail grid and the first two pages,
 * and runs the animated switches between page and thumbnail views. Each transition unhooks all
 * input first and hooks it again only when its animation finishes. Pointer input goes to whichever
 * state is current when the input arrives. Initialize must run before anything else, because it
 * creates the tween services, renderer and caches. Deactivate tears all of this down and destroys
 * the cached textures. Delays are counted in frames through timers, and a pending fade timer is
 * replaced rather than stacked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using Albeza;
using Beltato.Optimization.Render;
using Albeza.TweenService;
namespace Beltato.PDFContent.View
{
    public class PDFView : MonoBehaviour
    {
        /// <summary>
        /// Length in seconds of the page fade and of the page/thumbnail animation. The thumbnail
        /// grid fade uses its own 0.3.
        /// </summary>
        private const float __FADE_PAGE_VIEW_DURATION  = 0.4f;
        private const float __FADE_BACKGROUND_DURATION = 0.4f;

        [Header("PDFView Properties")]
        [SerializeField]
        private PDFViewStateMachine _pdfViewStateMachine;

        [SerializeField]
        private Image        _imageViewportBackground;

        [SerializeField]
        private Text         _textPageCount;

        [SerializeField]
        private Text         _textTitle;

        [SerializeField]
        private Button       _buttonPageCount;

        [SerializeField]
        private Canvas       _canvas;

        [SerializeField]
        private RectTransform _foregroundAnimation;

        [SerializeField]
        private PDFPointerHandler  _pointerHandler;

        public event Action onSwitchToThumbnailTapped;

        /// <summary>
        /// Keyed by page index. Each render pass swaps in a newly built dictionary instead of
        /// filling this one.
        /// </summary>
        public Dictionary<int, Texture2D> dictPageTextureCache { get; private set; }
        public Dictionary<int, Texture2D> dictThumbnailTextureCache { get; private set; }

        public PDFRenderer pdfRenderer { get; private set; } = null;

        private ITweenService _fadeBackgroundTweenService;
        private ITweenService _fadePageViewTweenService;

        /// <summary>
        /// Frame-delayed actions still pending, kept so that Deactivate can cancel them.
        /// </summary>
        private TimerNode     _timerFadePageView;
        private TimerNode     _timerThumbnailRender;
        private TimerNode     _timerPageRender;

        private ViewTransitionAnimation _animationManager;

        public void Initialize()
        {

            _animationManager            = new ViewTransitionAnimation();
            _fadeBackgroundTweenService  = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _fadePageViewTweenService    = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            pdfRenderer                  = new PDFRenderer();
            dictPageTextureCache         = new Dictionary<int, Texture2D>();
            dictThumbnailTextureCache    = new Dictionary<int, Texture2D>();

            _pdfViewStateMachine.StateMachineInitialize();

            // Input is hooked here without clearing first. Later hooks always come after
            // ClearInputEvents, so the button listener is never added twice.
            ListenToInputEvents();
            SetViewportBackgroundAlpha(0f);
            SetPageCountPanelAlpha(0f);
            SetTitleAlpha(0f);

            // The view starts hidden, with the title, background and page count at zero alpha.
            gameObject.SetActive(false);
        }

        public void ShowTitle(string p_title)
        {
            _textTitle.text = p_title;
            SetTitleAlpha(1f);
        }

        #region FADE FUNCTIONS

        public void SetTitleAlpha(float p_value)
        {
            // Only the alpha changes; the existing RGB is kept.
            _textTitle.color = new Color(_textTitle.color.r, _textTitle.color.g, _textTitle.color.b, p_value);
        }

        public void SetViewportBackgroundAlpha(float p_value)
        {
            _imageViewportBackground.color = new Color(_imageViewportBackground.color.r, _imageViewportBackground.color.g, _imageViewportBackground.color.b, p_value);
        }

        public void UpdatePageCountText(int p_currentPage, int p_pageCount)
        {
            // For example, 3 and 10 show "3 / 10". The numbers are shown exactly as passed in.
            _textPageCount.text = $"{p_currentPage} / {p_pageCount}";
        }

        public void SetPageCountPanelAlpha(float p_value)
        {
            // The button image and its label fade together, so the page count panel appears as one
            // piece.
            _buttonPageCount.image.color  = new Color(_buttonPageCount.image.color.r, _buttonPageCount.image.color.g, _buttonPageCount.image.color.b, p_value);
            _textPageCount.color          = new Color(_textPageCount.color.r, _textPageCount.color.g, _textPageCount.color.b, p_value);
        }

        #endregion        

        #region STATE TRANSITIONING

        private void FadeToPageViewState(FadeType p_fadeType, PDFViewPageState p_nextState, Action p_callbackFinish)
        {
            // A fade still waiting to start is cancelled, so only the latest request starts a
            // tween, three frames later.
            _timerFadePageView?.Cancel();
            _timerFadePageView = Timer.WaitFrames(3, () =>
            {
                // The tween runs from one minus the enum's integer value to that value, so the
                // fade type alone sets the direction. The page image and the page count panel
                // share each step.
                _fadePageViewTweenService.StartNewTween(1 - (int)p_fadeType, (int)p_fadeType, __FADE_PAGE_VIEW_DURATION, EaseType.LINEAR,
                p_value =>
                {
                    p_nextState.SetPDFImageAlpha(p_value);
                    SetPageCountPanelAlpha(p_value);
                }, p_callbackFinish);
            });
        }

        public void TransitToLoadingView()
        {
            // The loading state is entered only after the background is fully opaque.
            _fadeBackgroundTweenService.StartNewTween(0f, 1f, __FADE_BACKGROUND_DURATION, EaseType.LINEAR, 
            p_value =>
            {
                SetViewportBackgroundAlpha(p_value);
            },
            () =>
            {
                _pdfViewStateMachine.ChangeToState(PDFViewStateType.LOADING);
            });
        }

        public void CachePDFTextures(PDFPage[] p_pdfPages, Action p_callback)
        {
            // Stops any render coroutine still running on this component before a new pass starts.
            StopAllCoroutines();

            // Thumbnails render first, and pages start only after they finish. The callback fires
            // once both caches have been swapped in.
            GeneratePDFThumbnailTexturesAsync(p_pdfPages, () =>
            {
                GeneratePDFPageTexturesAsync(p_pdfPages, () =>
                {
                    p_callback?.Invoke();
                });
            });
        }

        public void Deactivate()
        {
            // Input is cleared first, so no handler reaches a state while states are being
            // cleared. Coroutines and timers stop before the textures are destroyed, so no render
            // callback can swap new textures in afterwards.
            ClearInputEvents();
            SetViewportBackgroundAlpha(0f);
            SetPageCountPanelAlpha(0f);
            SetTitleAlpha(0f);
            gameObject.SetActive(false);
            _pdfViewStateMachine.ClearStates();
            StopAllCoroutines();
            CancelAllTweenAndTimers();
            CleanTextureCache();
        }

        #endregion

        #region UPDATE AND RENDER VIEW 

        private void CleanTextureCache()
        {
            // The null checks let this run even if Initialize never created the caches.
            if (dictPageTextureCache != null)
            {
                foreach (Texture2D pageTexture in dictPageTextureCache.Values)
                {
                    // Each texture is destroyed explicitly, because clearing the dictionary alone
                    // would not free it.
                    Destroy(pageTexture);
                }
                dictPageTextureCache.Clear();
            }
            if (dictThumbnailTextureCache != null)
            {
                foreach (Texture2D thumbnailTexture in dictThumbnailTextureCache.Values)
                {
                    Destroy(thumbnailTexture);
                }
                dictThumbnailTextureCache.Clear();
            }
        }

        private void CancelAllTweenAndTimers()
        {
            _fadeBackgroundTweenService.CancelTween();
            _fadePageViewTweenService.CancelTween();
            _timerFadePageView?.Cancel();
            _timerPageRender?.Cancel();
            _timerThumbnailRender?.Cancel();
        }

        public void TransitToPageState(PDFPage p_currentPage, PDFPage p_nextPage, Action<PDFViewPageState> p_onFinishStateTransition)
        {
            // The previous state is read before anything changes, because it selects which
            // transition runs.
            var __previousState = _pdfViewStateMachine.CurrentState;
            var __pageState = (PDFViewPageState)_pdfViewStateMachine.GetState(PDFViewStateType.PAGE);
            // Input stays unhooked for the whole transition and is hooked again only in the
            // completion callbacks below. From a previous state other than loading or thumbnails,
            // only the render and scroll reset happen.
            ClearInputEvents();
            // The page is rendered and its scroll reset before any fade, so it is already in place
            // when it appears.
            __pageState.HandleRender(p_currentPage, p_nextPage, pdfRenderer, dictPageTextureCache);
            __pageState.ResetScrollPosition();

            if (__previousState.GetStateType() == PDFViewStateType.LOADING)
            {
                FadeToPageViewState(FadeType.FADE_IN, __pageState, () =>
                {
                    p_onFinishStateTransition.Invoke((PDFViewPageState)_pdfViewStateMachine.ChangeToState(PDFViewStateType.PAGE));
                    ListenToInputEvents();
                });
            }
            else if (__previousState.GetStateType() == PDFViewStateType.THUMBNAILS)
            {
                var __thumbnailState = (PDFViewThumbnailState)_pdfViewStateMachine.GetState(PDFViewStateType.THUMBNAILS);
                var __pdfPageState   = (PDFViewPageState)_pdfViewStateMachine.GetState(PDFViewStateType.PAGE);
                __thumbnailState.HideThumbnail(p_currentPage.PageIndex);
                _timerFadePageView?.Cancel();
                // Waits four frames before starting the grid fade-out and the animation from the
                // selected thumbnail image to the page image.
                _timerFadePageView = Timer.WaitFrames(4, () =>
                {
                    __thumbnailState.FadeGrid(FadeType.FADE_OUT, 0.3f);
                    _animationManager.ThumbnailTransitionToPage(__thumbnailState.GetSelectedThumbnailImage(), __pdfPageState.GetPDFPageImage(),
                                                               FadeType.FADE_IN, __FADE_PAGE_VIEW_DURATION, _foregroundAnimation, ThumbnailToPageFade, () =>
                    {
                        // The page image alpha is forced to 1 at the end, whatever alpha the
                        // animation left it at.
                        __pdfPageState.SetPDFImageAlpha(1f);
                        p_onFinishStateTransition.Invoke((PDFViewPageState)_pdfViewStateMachine.ChangeToState(PDFViewStateType.PAGE));
                        ListenToInputEvents();
                    });
                });
            }
        }

        /// <summary>
        /// The page count panel follows the animation progress directly. PageToThumbnailFade
        /// inverts it, so progress 0.25 gives alpha 0.75 there.
        /// </summary>
        private void ThumbnailToPageFade(float p_value)
        {
            SetPageCountPanelAlpha(p_value);
        }

        private void PageToThumbnailFade(float p_value)
        {
            SetPageCountPanelAlpha(1 - p_value);
        }

        public void TransitToThumbnailState(PDFPage[] p_pdfPages, int p_currentPageIndex, Action<PDFViewThumbnailState> p_onFinishStateTransition)
        {
            var __previousState = _pdfViewStateMachine.CurrentState;
            var __pdfThumbnailView = (PDFViewThumbnailState)_pdfViewStateMachine.GetState(PDFViewStateType.THUMBNAILS);
            ClearInputEvents();
            // The grid is rendered from the thumbnail cache and the current page selected before
            // any animation, because the animation starts from the selected thumbnail's image.
            __pdfThumbnailView.HandleRender(p_pdfPages, p_currentPageIndex, pdfRenderer, dictThumbnailTextureCache);
            __pdfThumbnailView.SelectThumbnail(p_currentPageIndex);

            // Only a switch from the page state animates. From any other state, nothing more
            // happens after rendering and selection.
            if (__previousState.GetStateType() == PDFViewStateType.PAGE)
            {
                _timerFadePageView?.Cancel();
                _timerFadePageView = Timer.WaitFrames(4, () =>
                {
                    var __thumbnailState = (PDFViewThumbnailState)_pdfViewStateMachine.GetState(PDFViewStateType.THUMBNAILS);
                    var __pageState      = (PDFViewPageState)_pdfViewStateMachine.GetState(PDFViewStateType.PAGE);
                    __thumbnailState.FadeGrid(FadeType.FADE_IN, 0.3f);
                    _animationManager.ThumbnailTransitionToPage(__thumbnailState.GetSelectedThumbnailImage(), __pageState.GetPDFPageImage(),
                                                               FadeType.FADE_OUT, __FADE_PAGE_VIEW_DURATION, _foregroundAnimation, PageToThumbnailFade, () =>
                    {
                        p_onFinishStateTransition.Invoke((PDFViewThumbnailState)_pdfViewStateMachine.ChangeToState(PDFViewStateType.THUMBNAILS));
                        ListenToInputEvents();
                    });
                    // The page image is hidden as soon as the animation starts. Input stays off
                    // until the animation completes.
                    __pageState.SetPDFImageAlpha(0f);
                });
            }
        }
        
        public void GeneratePDFThumbnailTexturesAsync(PDFPage[] p_pdfPages, Action p_callback)
        {
            _timerThumbnailRender = Timer.WaitFrames(3, () =>
            {
                var __previewState = (PDFViewBaseState)_pdfViewStateMachine.GetState(PDFViewStateType.THUMBNAILS);
                StartCoroutine(RenderPagesCoroutine(p_pdfPages, __previewState, (p_dictThumbnailsTextureCache) =>
                {
                    dictThumbnailTextureCache = p_dictThumbnailsTextureCache;
                    p_callback?.Invoke();
                }));
            });
        }

        public void GeneratePDFPageTexturesAsync(PDFPage[] p_pdfPages, Action p_callback)
        {
            _timerPageRender = Timer.WaitFrames(3, () =>
            {
                var __pageState = (PDFViewBaseState)_pdfViewStateMachine.GetState(PDFViewStateType.PAGE);
                // Only the first two pages are pre-rendered. In a one-page document the second
                // slot stays null, and the coroutine skips it.
                PDFPage[] __pagesToBeCached = new PDFPage[2];
                for (int i = 0; i < __pagesToBeCached.Length; ++i)
                {
                    if(i < p_pdfPages.Length) { __pagesToBeCached[i] = p_pdfPages[i]; }
                }
                StartCoroutine(RenderPagesCoroutine(__pagesToBeCached, __pageState, (p_dictPageTextureCache) =>
                {
                    dictPageTextureCache = p_dictPageTextureCache;
                    p_callback?.Invoke();
                }));
            });
        }

        private IEnumerator RenderPagesCoroutine(PDFPage[] p_pdfPages, PDFViewBaseState p_pdfState, Action<Dictionary<int, Texture2D>> p_callback)
        {
            bool __generateTexture;
            Dictionary<int, Texture2D> __dictPageTextureCache = new Dictionary<int, Texture2D>();
            for (int i = 0; i < p_pdfPages.Length; ++i)
            {
                __generateTexture = false;
                // The coroutine yields until this frame-delayed callback sets the flag. That means
                // the shared loop variable i cannot advance before the callback reads it, and
                // pages render one at a time, three frames apart.
                Timer.WaitFrames(3, () =>
                {
                    // Null slots, and indices already rendered in this pass, are skipped. The flag
                    // is still set, so the loop moves on.
                    if (p_pdfPages[i] != null && !__dictPageTextureCache.ContainsKey(p_pdfPages[i].PageIndex))
                    {
                        Vector2 __size = p_pdfState.GetImageSizeForPDFPage(p_pdfPages[i]);
                        p_pdfState.GeneratePDFTexture(p_pdfPages[i], __size, __dictPageTextureCache, pdfRenderer);
                    }
                    __generateTexture = true;
                });

                yield return new WaitUntil(() => __generateTexture);
            }

            // The callback receives only the textures built in this pass, and the caller swaps
            // them in as its cache.
            p_callback?.Invoke(__dictPageTextureCache);
        }

        #endregion

        #region INPUT FUNCTIONS

        private void ListenToInputEvents()
        {
            // A new lambda is added on each call, so only RemoveAllListeners in ClearInputEvents
            // can take it off again.
            _buttonPageCount.onClick.AddListener(() => { onSwitchToThumbnailTapped?.Invoke(); });
            
            // Pointer handlers are assigned rather than added, and look up the current state at
            // the moment of input, so they follow state changes without being hooked again.
            _pointerHandler.onClick      = p_position           => { _pdfViewStateMachine.CurrentState.HandleClick(p_position, _canvas); };
            _pointerHandler.onDrag       = (p_start, p_current) => { _pdfViewStateMachine.CurrentState.HandleDrag(p_start, p_current, _canvas); };
            _pointerHandler.onStartDrag  = p_startingPos        => { _pdfViewStateMachine.CurrentState.HandleStartDrag(p_startingPos, _canvas); };
        }

        public void ClearInputEvents()
        {
            // The thumbnail-tap event is cleared too, so its subscribers are dropped on every
            // transition and on Deactivate.
            onSwitchToThumbnailTapped = null;
            _pointerHandler.ClearEvents();
            _buttonPageCount.onClick.RemoveAllListeners();
        }

        public Rect GetBackgroundBounds()
        {
            // Returns the background image's local rect, not screen coordinates.
            return _imageViewportBackground.rectTransform.rect;
        }

        #endregion
    }
}
