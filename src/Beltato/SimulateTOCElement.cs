/*
 * Builds the click arguments for a simulate-mode menu entry from the element's strategy type.
 */
namespace Beltato
{
    public class SimulateTOCElement : BaseTOCElement
    {
        protected override OnClickTOCElementArgs GenerateOnClickTOCElementArgs()
        {
            return new OnClickTOCElementArgs(CurrentMenuTab, new ClickedSimulateResponse((Data as StrategyTOCElementData).strategyType));
        }
    }
}
