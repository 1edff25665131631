/*
 * Shows or hides the subscription banner for a feature key. If the description provider has a
 * description for the key, it shows the banner and its spacing and sets the header icon, title and
 * body. It then rebuilds the layout. Otherwise it hides the banner and its spacing.
 */
using Beltato.Backend.Internal;
using Albeza.Utilities;

namespace Beltato.Hub
{
	public class SubscriptionScreenBannerController : ISubscriptionScreenInfoController
	{
		private readonly ISubscriptionBannerIconProvider _iconProvider;
		private readonly IIAPFeatureDescriptionProvider _descriptionProvider;
		private readonly IGameObject _parentGO;
		private readonly IGameObject _spacingGO;
		private readonly IUIImage _headerIcon;
		private readonly IUIText _headerText;
		private readonly IUIText _bodyText;
		private readonly IUILayout _verticalLayout;

		public SubscriptionScreenBannerController(
			ISubscriptionBannerIconProvider p_iconProvider,
			IIAPFeatureDescriptionProvider p_descriptionProvider,
			IGameObject p_parentGO,
			IGameObject p_spacingGO,
			IUIImage p_headerIcon,
			IUIText p_headerText,
			IUIText p_bodyText,
			IUILayout p_verticalLayout)
		{
			_iconProvider = p_iconProvider;
			_descriptionProvider = p_descriptionProvider;
			_parentGO = p_parentGO;
			_spacingGO = p_spacingGO;
			_headerIcon = p_headerIcon;
			_headerText = p_headerText;
			_bodyText = p_bodyText;
			_verticalLayout = p_verticalLayout;
		}

		public void Update(string p_feature)
		{
			if (_descriptionProvider.HasDescription(p_feature))
			{
				Show(p_feature);
				return;
			}

			Hide();
		}

		private void Show(string p_feature)
		{
			_parentGO.SetActive(true);
			_spacingGO.SetActive(true);
			// The sprite is null when the provider has no icon for the feature, and the next line
			// hides the icon whenever the sprite is null.
			_headerIcon.sprite = _iconProvider.HasIconForFeature(p_feature) ? _iconProvider.GetIconForFeature(p_feature).icon : null;
			_headerIcon.SetActive(_headerIcon.sprite != null);
			_headerText.text = _descriptionProvider.GetDescriptionData(p_feature).bannerTitle;
			// The body passes through ConvertHTMLToRichText before it is displayed.
			_bodyText.text = _descriptionProvider.GetDescriptionData(p_feature).bannerBody.ConvertHTMLToRichText();
			// Rebuilds after the texts change so the layout matches their new sizes.
			_verticalLayout.ForceRebuildLayoutImmediate();
		}

		private void Hide()
		{
			// Hide leaves the texts and icon as they were, and the next Show overwrites them.
			_parentGO.SetActive(false);
			_spacingGO.SetActive(false);
		}
	}
}
