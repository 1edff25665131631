using System.Collections.Generic;

namespace Beltato
{
	/// <summary>
	/// Information Card CREATE STRATEGY Portfolio attributes.
	/// </summary>
	public class CompeteCreateStrategyPortfolioInfoCardAttributes : BaseCompetePortfolioInfoCardAttributes
	{
		/// <summary>
		/// Strategy Type to be created.
		/// </summary>
		public StrategyType StrategyType;
		
		/// <summary>
		/// Actual amount of this type of portfolio.
		/// </summary>
		public Dictionary<StrategyType, int> dictPortfoliosAmount;
	}
}
