namespace Beltato
{
	/// <summary>
	/// Analytics Information card leave attributes.
	/// </summary>
	public class CompeteCreateStrategyPortfolioInfoCardLeaveAttributes : CompetePortfolioInfoCardLeaveAttributes
	{
		/// <summary>
		/// Flag to indicate if user created a portfolio.
		/// </summary>
		public bool createdPortfolio;
	}
}
