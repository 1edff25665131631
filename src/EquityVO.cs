/*
 * Adds three scaling factors to the predefined security; they take fixed values when countryCode
 * is CountryCode.IN and equal 1 for any other country.
 */
using UnityEngine;
using Beltato;
using System;
using Beltato.Backend.VO;

[System.Serializable()]
public class EquityVO : PredefinedSecurityVO {
	public float priceConversionFactor{ get { if (countryCode == CountryCode.IN) { return 0.030f / 1f; } return 1; } } 
	public float sharesConversionFactor { get { if (countryCode == CountryCode.IN) { return 2f; } return 1; } }
	public float squareConversionFactor { get { if (countryCode == CountryCode.IN) { return .25f; } return 1; } } 

}
