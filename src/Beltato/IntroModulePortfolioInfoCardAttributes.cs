/*
 * Attributes for the intro card; isFromHUB selects its button layout.
 */
namespace Beltato
{
    public class IntroModulePortfolioInfoCardAttributes : PortfolioInfoCardAttributes
    {
        public bool isFromHUB;

    }
}
