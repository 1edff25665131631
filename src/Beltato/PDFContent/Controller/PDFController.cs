/*
 * Runs the PDF viewer as a state machine. It starts in a loading state, moves to page reading, and
 * then switches between page and thumbnail views. Each state is built by the shared factory, does
 * its setup in its constructor, and requests the next state through ChangeState. The loading state
 * fetches the document, caches page textures and then switches to paging. The page state handles
 * page flips and reports reaching the last page to the bottom panel controller, which either shows
 * a continue panel or moves on to the next lesson.
 */
using System;

using Albeza;
using Albeza.TweenService;
using Albeza.StateMachine;

using Beltato.PDFContent.View;

namespace Beltato.PDFContent.Controller
{
	public class PDFController : StateMachine
	{
        private Factory _factory;

		public PDFController(PDFView p_view, Model.PDFModel p_model, PDFBottomPanelController p_bottomController)
		{
            _factory = new Factory(p_view, p_model, p_bottomController);
		}

        /// <summary>
        /// Always restarts at the loading state, so each activation fetches the document again.
        /// </summary>
        public void Activate()
        {
            ChangeState(() => _factory.GetState<PDFLoadingControllerState>());
        }

        /// <summary>
        /// Delegates to the current state, which runs its own cleanup and then deactivates the
        /// view.
        /// </summary>
        public void Deactivate()
        {
            ((PDFControllerState)_currentState).Deactivate();
        }
	}

    public class Factory
    {
		private readonly PDFView _view;
		private readonly Model.PDFModel _model;
        private readonly PDFBottomPanelController _bottomController;

		public Factory(PDFView p_view, Model.PDFModel p_model, PDFBottomPanelController p_bottomController)
		{
			_view = p_view;
			_model = p_model;
			_bottomController = p_bottomController;
		}

        /// <summary>
        /// Only the page state takes the bottom panel controller, so it gets a four-argument
        /// constructor; the loading and thumbnail states take view, model and factory. Activator
        /// matches the constructor by the argument types given, so any new state needs a
        /// constructor with one of these exact signatures.
        /// </summary>
        public T GetState<T>() where T : PDFControllerState
        {
            if (typeof(T) == typeof(PDFPageControllerState))
                return (T)Activator.CreateInstance(typeof(T), _view, _model, _bottomController, this);
            
            return (T)Activator.CreateInstance(typeof(T), _view, _model, this);
        }
    }
    public abstract class PDFControllerState : State
    {
		protected PDFView _view;
		protected Model.PDFModel _model;
		protected Factory _factory;

		public PDFControllerState(PDFView p_view, Model.PDFModel p_model, Factory p_factory)
		{
			_view = p_view;
			_model = p_model;
			_factory = p_factory;
		}

        public override void OnDisable()
        {
        }

        /// <summary>
        /// Cleanup runs before the view is deactivated; with a null view, only the cleanup runs.
        /// </summary>
        public virtual void Deactivate()
        {
            OnDisable();
            _view?.Deactivate();
        }
    }

    public class PDFLoadingControllerState : PDFControllerState
    {
		/// <summary>
		/// All work starts in the constructor: the view is activated, shows the title and the
		/// loading screen, and then the load begins.
		/// </summary>
		public PDFLoadingControllerState(PDFView p_view, Model.PDFModel p_model, Factory p_factory) : base(p_view, p_model, p_factory)
        {
            _view.gameObject.SetActive(true);

            _view.ShowTitle(_model.pdfTitle);
			_view.TransitToLoadingView();

            // On success, page textures are cached before the switch to the page state, and the
            // loading indicator stops only at that point. On failure, the indicator stops and the
            // machine stays in the loading state.
            _model.LoadPDFDocument((p_isSuccess) =>
            {
                if (p_isSuccess)
                {
                    _view.CachePDFTextures(_model.pdfAllPages, () =>
                    {
                        PersistentStaticCanvas.instance.StopLoadingIndicator(true);
                        ChangeState(() => _factory.GetState<PDFPageControllerState>());
                    });
                }
                else
                {
                    PersistentStaticCanvas.instance.StopLoadingIndicator(true);
                }

            });
        }

        /// <summary>
        /// Leaving the loading state aborts all pending file stream requests and stops the loading
        /// indicator.
        /// </summary>
        public override void OnDisable()
        {
            Backend.Connector.ConnectorManager.Beltato.fileStreamConnector.AbortAllRequests();
            PersistentStaticCanvas.instance.StopLoadingIndicator(true);
        }
    }

    public class PDFPageControllerState : PDFControllerState
    {
        private PDFViewPageState _state;
        private PDFBottomPanelController _bottomPanelController;

		public PDFPageControllerState(PDFView p_view, Model.PDFModel p_model, PDFBottomPanelController p_bottomController, Factory p_factory) : base(p_view, p_model, p_factory)
        {
            _bottomPanelController = p_bottomController;

            // The page count text is 1-based: index 0 of a 12-page document shows as 1 of 12.
            _view.UpdatePageCountText(_model.pdfCurrentPageIndex + 1, _model.pdfDocument.GetPageCount());

            // The view hands back its page state through this callback, and _state stays null
            // until then, which is why OnDisable checks it. The false argument means that opening
            // directly on the last page shows the bottom panel rather than moving on.
            _view.TransitToPageState(_model.pdfCurrentPage, _model.pdfNextPage, (p_state) =>
            {
                _state = p_state;
                p_state.EnablePageSwitchButtons(HandleOnClickPageSwitchButton);
                HandlePDFLastPage(false);
            });

            // Subscribed on every construction and removed when this state is left or disabled.
            _view.onSwitchToThumbnailTapped += HandleSwitchToThumbnail;
        }

        public override void OnDisable()
        {
            _view.onSwitchToThumbnailTapped -= HandleSwitchToThumbnail;
            _state?.DisableInteractions();
        }

		private void HandleOnClickPageSwitchButton(PageSwitchType p_pageSwitchButton)
		{
			// The button's enum value is used as the offset added to the current index. A rejected
			// index, from stepping before the first page or past the last one, calls
			// HandlePDFLastPage with true. That call only acts when the current page is the last
			// one.
			if (_model.LoadPDFPage(_model.pdfCurrentPageIndex + (int)p_pageSwitchButton))
			{
				// The buttons are re-enabled only in the innermost callback, after the scroll
				// reset and the page animation have both finished.
				_state.DisableInteractions();

				_state.ResetScrollPosition(() =>
				{
					_state.SwitchPageAnimated(_model.pdfCurrentPage, _model.pdfNextPage, p_pageSwitchButton, _view.GetBackgroundBounds(), _view.pdfRenderer, _view.dictPageTextureCache, () =>
					{
						_view.UpdatePageCountText(_model.pdfCurrentPageIndex + 1, _model.pdfDocument.GetPageCount());
						_state.EnablePageSwitchButtons(HandleOnClickPageSwitchButton);
						HandlePDFLastPage(false);
					});
				});
			}
            else
            {
                HandlePDFLastPage(true);
            }
        }

        /// <summary>
        /// Acts only on the last page. With false, the bottom panel is shown; with true, the
        /// controller continues straight to the next lesson. Both cases also require a next element
        /// to be available.
        /// </summary>
        private void HandlePDFLastPage(bool p_switchInLastPage = false)
        {
            if (_model.isPDFLastPage)
                _bottomPanelController.OnLastPageOfPDF(p_switchInLastPage);
        }

        private void HandleSwitchToThumbnail()
        {
			ChangeState(() => _factory.GetState<PDFThumbnailControllerState>());
        }
    }

    public class PDFThumbnailControllerState : PDFControllerState
    {
        public PDFThumbnailControllerState(PDFView p_view, Model.PDFModel p_model, Factory p_factory) : base(p_view, p_model, p_factory)
        {
            _view.TransitToThumbnailState(_model.pdfAllPages, _model.pdfCurrentPageIndex, (p_state) =>
            {
                p_state.ListenToThumbnailEvents(HandleOnThumbnailClick);
            });
        }

        public override void OnDisable()
        {
        }

		/// <summary>
		/// The thumbnail number is used as a page index. If it is out of range, the model keeps the
		/// current page and the page state still opens on that page.
		/// </summary>
		private void HandleOnThumbnailClick(int p_thumbnailNumber)
		{
            _model.LoadPDFPage(p_thumbnailNumber);
			ChangeState(() => _factory.GetState<PDFPageControllerState>());
        }
    }

    public class PDFBottomPanelController
    {
        private PDFBottomPanelView _view;
        private TimerNode _waitToShow;

        /// <summary>
        /// The finish callback runs whenever the view raises its continue-to-next-lesson event.
        /// </summary>
        public PDFBottomPanelController(PDFBottomPanelView p_view, Action p_callbackOnFinish)
        {
            _view = p_view;

            _view.onContinueToNextLesson += p_callbackOnFinish;
        }

		public void OnLastPageOfPDF(bool p_nextPage)
		{
			// Nothing happens when IsNextTOCElementAvailable is false for the current content.
			if (BeltatoBackend.instance.TOCDataService.IsNextTOCElementAvailable(BeltatoBackend.instance.CurrentGame.contentID))
			{
                if (p_nextPage)
                {
                    _view.HandleOnContinueToNextLesson();
                }
                else
                {
					Show();         
                }
			}
		}
        /// <summary>
        /// Activation starts with the panel hidden instantly, using zero duration.
        /// </summary>
        public void Activate()
        {
            Hide();
            _view.Activate();
        }

        public void Deactivate()
        {
            // Cancels a pending delayed show so the panel does not appear after deactivation.
            _waitToShow?.Cancel();
            _view.Deactivate();
        }

        private void Hide(float p_duration = 0f)
        {
			_view.EnablePanel(false, p_duration);
        }

        /// <summary>
        /// Shows the panel one second after the first call, fades it in over p_duration, and
        /// attaches its event listeners once it is visible. The timer is created only on the first
        /// call for each controller, so later calls do nothing.
        /// </summary>
        private void Show(float p_duration = 0.5f)
        {
			if (_waitToShow == null)
			{
				_waitToShow = Albeza.Timer.WaitSeconds(1, () =>
				{
					_view.EnablePanel(true, p_duration, () =>
					{
						_view.ListenEvents();
					});
				});
			}
        }
    }
}
