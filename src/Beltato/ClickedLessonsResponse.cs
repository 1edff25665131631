/*
 * Click result for a lessons entry: the strategy type from its base, plus a level and the TOCVO.
 */
namespace Beltato {
	public class ClickedLessonsResponse : ClickedStrategyTOCResponse {
		#region Properties
		public int Level { get; private set; }
		public TOCVO TOCVO { get; private set; }

		#endregion
		#region Constructors
		public ClickedLessonsResponse (StrategyType p_strategyType, int p_level, TOCVO p_TOCVO) : base(p_strategyType) {
			Level = p_level;
			TOCVO = p_TOCVO;
		}
		#endregion
	}
}
