/*
 * Abstract click result holding a strategy type, set once in the constructor and read-only
 * afterwards.
 */
namespace Beltato {
	public abstract class ClickedStrategyTOCResponse : ClickedTOCResponse {
		#region Properties
		public StrategyType StrategyType { get; private set; }
		#endregion
		#region Constructors
		protected ClickedStrategyTOCResponse (StrategyType p_strategyType) {
			StrategyType = p_strategyType;
		}
		#endregion
	}
}
