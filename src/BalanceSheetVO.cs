/*
 * Holds one balance-sheet report for a symbol as plain public fields, marked serializable, with a
 * Clone that builds a new instance and copies every field across.
 */
using UnityEngine;
using System;

[System.Serializable()]
public class BalanceSheetVO: ICloneable {
	public string symbol;
	public DateTime reportDate;
	public string reportType;
	public DateTime asOfDate;
	public string YYYYQ;
	public int fiscalQuarter;
	public float cashAndEquivalent;
	public float totalCurrentAssets;
	public float totalAssets;
	public float totalCurrentLiabilities;
	public float shortTermDebt;
	public float currentDefaultTaxLiabilities;
	public float totalEquity;
	public float totalNonCurrentLiabilities;

	#region ICloneable implementation

	/// <summary>
	/// Copies each of the fourteen fields one by one into a fresh instance. Strings are shared
	/// references but are immutable, and DateTime values are copied, so assigning to the clone's
	/// fields leaves the source unchanged.
	/// </summary>
	public object Clone ()
	{
		var balanceSheet = new BalanceSheetVO();
		balanceSheet.symbol = this.symbol;
		balanceSheet.reportDate = this.reportDate;
		balanceSheet.reportType = this.reportType;
		balanceSheet.asOfDate = this.asOfDate;
		balanceSheet.fiscalQuarter = this.fiscalQuarter;
		balanceSheet.cashAndEquivalent = this.cashAndEquivalent;

		balanceSheet.currentDefaultTaxLiabilities = this.currentDefaultTaxLiabilities;
		balanceSheet.shortTermDebt = this.shortTermDebt;
		balanceSheet.totalAssets = this.totalAssets;
		balanceSheet.totalCurrentAssets = this.totalCurrentAssets;
		balanceSheet.totalCurrentLiabilities = this.totalCurrentLiabilities;
		balanceSheet.totalEquity = this.totalEquity;
		balanceSheet.totalNonCurrentLiabilities = this.totalNonCurrentLiabilities;
		balanceSheet.YYYYQ = this.YYYYQ;
		return balanceSheet;
	}

	#endregion
}
