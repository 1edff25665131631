/*
 * Asks the view's current info card, which must be a SecurityInfoCard, whether a long position of
 * p_tilesOwned tiles is leveraged.
 */
namespace Beltato.Experiments.Steps
{
    public class LeveragedStepUtility : ILeverageChecker
    {
        public bool IsPositionLeveraged(FrontView p_view, int p_tilesOwned)
        {
            return	(p_view.GetCurrentInfoCard() as SecurityInfoCard).CheckLeveragedTrade(p_tilesOwned, SecurityInfoCard.TypeOfTransaction.LONG);
        }
    }
}
