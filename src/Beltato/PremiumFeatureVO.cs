/*
 * Holds one premium feature tied to a product, with its expiration date.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
	public class PremiumFeatureVO
	{
		public string ID;
		public string relationID;
		public string productID;
		public string productName;
		public string featureName;
		public DateTime expirationDate;
		public PremiumFeatureVO()
		{
		}
	}
}
