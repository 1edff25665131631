/*
 * Defines the payloads sent when table-of-contents entries are clicked, and the entry used in
 * compete mode. CompeteTOCElement reads its Data as CompeteTOCElementData. Each update in compete
 * mode sets whether it accepts input, based on portfolio type and the current strategy card date.
 * It chooses its icon shape from the portfolio type. A click wraps the content ID and strategy
 * type in a ClickedCompeteResponse.
 */
namespace Beltato {
    using UnityEngine;

    public class ClickedSimulateResponse : ClickedStrategyTOCResponse {

        public ClickedSimulateResponse(StrategyType p_strategyType) : base(p_strategyType) { }
    }

    public class ClickedCompeteResponse : ClickedStrategyTOCResponse {

        public string PortfolioId { get; private set; }

        public ClickedCompeteResponse(string p_portfolioID, StrategyType p_strategyType) : base(p_strategyType) {
            this.PortfolioId = p_portfolioID;
        }
    }

    public class ClickedActivityResponse : ClickedTOCResponse {

        public ActivityType ClickedActivity { get; private set; }

        public ClickedActivityResponse(ActivityType p_activityType) {
            this.ClickedActivity = p_activityType;
        }
    }

    public class CompeteTOCElement : BaseTOCElement {

        public override void OnUpdate() {
            base.OnUpdate();
            // Outside compete mode, and for BLANK portfolios, this method leaves the input state
            // as it is.
            if (BeltatoBackend.instance.CurrentMode == ModeType.COMPETE) {
                CompeteTOCElementData data = this.Data as CompeteTOCElementData;
                if (data.portfolioType != PortfolioType.BLANK) {
                    // Only a MASTER portfolio created on or before the card date accepts input. A
                    // MASTER created exactly on the card date qualifies, because the tick counts
                    // are equal. A STRATEGY portfolio is disabled whatever its date.
                    if (data.creationDate.Ticks <= BeltatoBackend.instance.CurrentGame.Strategy.cardDate.Ticks &&
                        data.portfolioType == PortfolioType.MASTER) {
                        this.EnableInputs(true);
                    } else {
                        this.EnableInputs(false);
                    }
                }
            }

        }

        protected override OnClickTOCElementArgs GenerateOnClickTOCElementArgs() {
            return new OnClickTOCElementArgs(this.CurrentMenuTab, new ClickedCompeteResponse(this.Data.contentID, (this.Data as CompeteTOCElementData).strategyType));
        }

        protected override TOCElementType GetSpecificTOCElementState() {
            CompeteTOCElementData data = this.Data as CompeteTOCElementData;
            // The add-portfolio flag is checked before the type, so it overrides any portfolio
            // type.
            if (data.isAddPortfolio) {
                return TOCElementType.ADD_PORTFOLIO;
            } else {
                switch (data.portfolioType) {
                    case PortfolioType.MASTER:
                    case PortfolioType.STRATEGY: {
                        return TOCElementType.DIAMOND;
                    }
                    case PortfolioType.STRATEGY_SUB: {
                        return TOCElementType.SQUARE;
                    }
                    // Other types, such as BLANK, use the base element's state.
                    default: {
                        return base.GetSpecificTOCElementState();
                    }
                }
            }
        }
    }
}
