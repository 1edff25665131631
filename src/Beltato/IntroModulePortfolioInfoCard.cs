/*
 * Extends the portfolio info card with Retry and Continue buttons whose finger-down gestures are
 * re-raised as events. AInitialize wires the handlers, gives the buttons their colors at zero
 * alpha and disables the close button. OpenInfoCard reads isFromHUB from the attributes to lay out
 * the buttons and hide Continue. SetAlpha fades the button visuals along with the base card, and
 * Clean and CleanEvents detach the handlers and drop the subscribers.
 */
using UnityEngine;

namespace Beltato {

    public class IntroModulePortfolioInfoCard : PortfolioInfoCard {

        #region Events

        public event System.Action onRetryButtonTap;

        public event System.Action onContinueButtonTap;

        #endregion

        [SerializeField]
        private MeshRenderer      _lowerButtonLineRenderer;

        [Header("Retry Button")]
        [SerializeField]
        private FingerGestureListener _retryButton;

        [SerializeField]
        private TextMesh        _retryButtonTextRenderer;

        [SerializeField]
        private MeshRenderer    _retryButtonFrameMesh;

        [Header("Continue Button")]
        [SerializeField]
        private FingerGestureListener _continueButton;

        [SerializeField]
        private TextMesh        _continueButtonTextRenderer;

        [SerializeField]
        private MeshRenderer    _continueButtonFrameMesh;

        [SerializeField]
        private MeshRenderer    _continueButtonFillerMesh;

        #region Public methods

        /// <summary>
        /// The base card is initialized before the buttons are wired and colored.
        /// </summary>
        public override void AInitialize() {
            base.AInitialize();

            InitializeRetryButton();
            InitializeContinueButton();

            EnableCloseButton(false);
        }

        public override void OpenInfoCard(InfoCardAttributes p_attributes) {
            base.OpenInfoCard(p_attributes);

            // Requires attributes of type IntroModulePortfolioInfoCardAttributes; with any other
            // type the as-cast yields null and reading isFromHUB throws.
            SetButtonsPosition((_portfolioInfoAttributes as IntroModulePortfolioInfoCardAttributes).isFromHUB);
            DeactivateContinueButtonIfFromHUB((_portfolioInfoAttributes as IntroModulePortfolioInfoCardAttributes).isFromHUB);
        }

        public override void SetAlpha(float p_alpha) {
            base.SetAlpha(p_alpha);

            // Keeps the RGB set during initialization and replaces only alpha, so colors chosen
            // per mode survive fading.
            _retryButtonTextRenderer.color =    new Color(_retryButtonTextRenderer.color.r,     _retryButtonTextRenderer.color.g,       _retryButtonTextRenderer.color.b,       p_alpha);

            // Renderer.material gives this renderer its own material instance, so the fade does
            // not touch other objects sharing the material.
            _retryButtonFrameMesh.material.color =    new Color(_retryButtonFrameMesh.material.color.r,   _retryButtonFrameMesh.material.color.g, _retryButtonFrameMesh.material.color.b, p_alpha);

            _continueButtonTextRenderer.color = new Color(_continueButtonTextRenderer.color.r,  _continueButtonTextRenderer.color.g,   _continueButtonTextRenderer.color.b,   p_alpha);

            _continueButtonFrameMesh.material.color = new Color(_continueButtonFrameMesh.material.color.r, _continueButtonFrameMesh.material.color.g, _continueButtonFrameMesh.material.color.b, p_alpha);
            _continueButtonFillerMesh.material.color = new Color(_continueButtonFillerMesh.material.color.r, _continueButtonFillerMesh.material.color.g, _continueButtonFillerMesh.material.color.b, p_alpha);

            // The line under the buttons fades together with them.
            _lowerButtonLineRenderer.material.color = new Color(_lowerButtonLineRenderer.material.color.r, _lowerButtonLineRenderer.material.color.g, _lowerButtonLineRenderer.material.color.b, p_alpha);
        }

        public override void Clean() {
            base.Clean();

            CleanButtonEvents();
        }

        #endregion

        #region Private methods

        private void InitializeRetryButton() {
            _retryButton.AInitialize();
            // Removing before adding keeps a repeated AInitialize from subscribing the handler
            // twice.
            _retryButton.onFingerDown -= HandleRetryButtonTap;
            _retryButton.onFingerDown += HandleRetryButtonTap;

            // Retry takes its color from the backend's current mode and starts at alpha 0 until
            // SetAlpha raises it.
            Color infoModeColor = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode(BeltatoBackend.instance.CurrentMode);

            _retryButtonTextRenderer.color = new Color(infoModeColor.r,
                                                        infoModeColor.g,
                                                        infoModeColor.b,
                                                        0);

            _retryButtonFrameMesh.material.color = new Color(infoModeColor.r,
                                                            infoModeColor.g,
                                                            infoModeColor.b,
                                                            0);
        }

        private void InitializeContinueButton() {
            _continueButton.AInitialize();
            _continueButton.onFingerDown -= HandleContinueButtonTap;
            _continueButton.onFingerDown += HandleContinueButtonTap;

            // Continue uses fixed colors rather than mode colors, also starting fully transparent.
            _continueButtonTextRenderer.color = new Color(245f / 255f, 249f / 255f, 251f / 255f, 0);

            Color greenColor = new Color(2f / 255f, 196f / 255f, 61f / 255f);

            _continueButtonFrameMesh.material.color = new Color(greenColor.r,
                                                                greenColor.g,
                                                                greenColor.b,
                                                                0);
            _continueButtonFillerMesh.material.color = new Color(greenColor.r,
                                                                greenColor.g,
                                                                greenColor.b,
                                                                0);
        }

        private void SetButtonsPosition(bool p_isFromHUB) {
            // From the HUB both buttons sit at x = 0, and Continue is hidden, leaving Retry
            // centered; otherwise Retry is at x = -2 and Continue at x = 2.
            var positionX_Retry_Button = p_isFromHUB ? 0 : -2;
            var positionX_Continue_Button = p_isFromHUB ? 0 : 2;

            _retryButton.transform.localPosition = new Vector3(positionX_Retry_Button, _retryButton.transform.localPosition.y, _retryButton.transform.localPosition.z);
            _continueButton.transform.localPosition = new Vector3(positionX_Continue_Button, _continueButton.transform.localPosition.y, _continueButton.transform.localPosition.z);
        }

        private void DeactivateContinueButtonIfFromHUB(bool p_isFromHUB) {
            _continueButton.gameObject.SetActive(!p_isFromHUB);
        }

        private void HandleRetryButtonTap(FingerDownEvent p_fingerDownEvent) {
            // Null-conditional invoke makes a tap with no subscribers do nothing.
            onRetryButtonTap?.Invoke();
        }

        private void HandleContinueButtonTap(FingerDownEvent p_fingerDownEvent) {
            onContinueButtonTap?.Invoke();
        }

        /// <summary>
        /// Drops all external subscribers of both button events on top of the base cleanup.
        /// </summary>
        protected override void CleanEvents() {
            base.CleanEvents();

            onRetryButtonTap = null;
            onContinueButtonTap = null;
        }

        /// <summary>
        /// Detaches the gesture handlers; AInitialize attaches them again.
        /// </summary>
        private void CleanButtonEvents() {
            _retryButton.onFingerDown -= HandleRetryButtonTap;
            _continueButton.onFingerDown -= HandleContinueButtonTap;
        }
        #endregion
    }
}
