/*
 * Holds the profile screen's scene references and starts it hidden. Start parks the panel one full
 * width to its left and makes its canvas group transparent, non-interactive and not blocking
 * raycasts, so nothing shows or takes input until a controller shows it.
 */
using UnityEngine;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class UserProfileScreenContainer : MonoBehaviour
    {
        /// <summary>
        /// Read from the RectTransform on each access, so it follows layout changes.
        /// </summary>
        public float screenWidth => GetComponent<RectTransform>().rect.width;

        /// <summary>
        /// A tunable value kept on the component; nothing in this class reads it.
        /// </summary>
        public float animationDuration = 0.25f;

        public CanvasGroupComponent canvasGroup;
        public RectTransformOffsetPosition2D screenRectTransformPosition;
        public DefaultUIButton saveButton;
        public BeltatoInputField nameInputField;
        public SelectableComponent nameSelectable;
        public BeltatoInputField loginIDInputField;
        public SelectableComponent loginIDSelectable;
        public BeltatoInputField mobileNumberInputField;
        public SelectableComponent mobileNumberSelectable;
        public BeltatoInputField linkedInProfileInputField;
        public SelectableComponent linkedInProfileSelectable;
        public BeltatoInputField cityInputField;
        public SelectableComponent citySelectable;
        public BeltatoInputField bioInputField;
        public SelectableComponent bioSelectable;
        public GameObjectComponent inputBlocker;

        public ModeColorSkinSchemeProvider colorSchemeProvider;

        private void Start()
        {
            // Negative width puts the panel entirely off-screen to the left, ready to slide in.
            screenRectTransformPosition.x = -screenWidth;
            canvasGroup.blockRaycasts = false;
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
        }
    }
}
