/*
 * Fills a UI text with a subscription feature's description. Update looks the feature up through
 * the injected provider and converts the HTML description into rich text before assigning it.
 */
namespace Beltato.Hub
{
    using Albeza.Utilities;
    using Beltato.Backend.Internal;

    public class SubscriptionScreenDescriptionController : ISubscriptionScreenInfoController
    {
        private readonly IIAPFeatureDescriptionProvider _descriptionProvider;
        private readonly IUIText _descriptionText;

        public SubscriptionScreenDescriptionController(IIAPFeatureDescriptionProvider p_descriptionProvider, IUIText p_descriptionText)
        {
            _descriptionProvider = p_descriptionProvider;
            _descriptionText = p_descriptionText;
        }

        public void Update(string p_feature)
        {
             _descriptionText.text = _descriptionProvider.GetDescriptionData(p_feature).description.ConvertHTMLToRichText();
        }
    }
}
