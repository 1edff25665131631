/*
 * Holds the Inspector references the subscription screen needs. These are the canvas group,
 * layouts, skin providers, product prefab and parent, banner parts, feature description text,
 * buttons, purchase input blocker and blur. It also holds an animation duration that defaults to
 * 0.25 seconds. Its only logic is screenWidth.
 */
using Albeza.Utilities;
using Albeza.Utilities.TextMeshPro;
using UnityEngine;

namespace Beltato.Hub
{
	public class SubscriptionScreenContainer : MonoBehaviour
	{
		public CanvasGroupComponent canvasGroup;
		public UILayoutComponent verticalLayout;
		public RectTransformOffsetPosition2D screenRectTransformPosition;
		public SubscriptionBannerInfoProvider bannerInfoProvider;
		public ModeColorSkinSchemeProvider colorSchemeProvider;
		public ModeSpriteSkinSchemeProvider spriteSchemeProvider;

		public SubscriptionProductView prefabSubscriptionProduct;
		public Transform parentProducts;

		[Header("Banner")]
		public UILayoutComponent verticalLayoutBanner;
		public GameObjectComponent gameObjectBannerParent;
		public GameObjectComponent gameObjectBannerSpacing;
		public UIImageComponent imageBannerIcon;
		public TextMeshProUIText textBannerHeader;
		public TextMeshProUIText textBannerBody;

		[Header("Feature Description")]
		public TextMeshProUIText textFeatureDescription;

		[Header("Interactables")]
		public DefaultUIButton buttonPremiumSubscription;

		[Header("Purchase")]
		public GameObjectComponent purchaseInputBlocker;

		[Header("Compete-Only")]
		public DefaultUIButton buttonInputBlocker;

		public BlurRadiusSet blur;

		public float screenWidth
		{
			// Looks up the RectTransform on every read and returns its current rect width, so the
			// object must carry a RectTransform.
			get { return GetComponent<RectTransform>().rect.width; }
		}
		public float animationDuration = 0.25f;
	}
}
