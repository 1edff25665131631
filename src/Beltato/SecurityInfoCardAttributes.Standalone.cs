/*
 * Holds info-card settings: a float current step, transaction and leverage flags, card size and
 * the two plotted axis types.
 */
namespace Beltato
{
using UnityEngine;

	public class SecurityInfoCardAttributes
	{
		public float currentStep;
		public bool canDoTransactions;
		public bool usePortfolioLeverage;
        public Vector2 cardSize;
        public Card.AxisValueType XAxisValueType;
        public Card.AxisValueType YAxisValueType;
    }
}
