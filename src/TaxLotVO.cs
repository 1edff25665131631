/*
 * Records one tax lot: shares of a CUSIP opened in a portfolio at a book price, with status,
 * direction and tax type. It can also copy itself.
 */
using UnityEngine;
using Beltato;
using System;

[System.Serializable()]
public class TaxLotVO : ICloneable{
	public int lotNumber,transactionID;
	public string cusip;
	public TaxLotStatus status;
	public DirectionType directionType;
	public TaxType taxType;
	public float shares;
	public DateTime openDate;
	public int portfolioID;
	public float bookPrice, bookValue;

	#region ICloneable implementation

	/// <summary>
	/// Builds a new lot and copies each of the eleven fields one by one.
	/// </summary>
	public object Clone ()
	{
		var taxlot = new TaxLotVO ();
		taxlot.lotNumber = this.lotNumber;
		taxlot.transactionID = this.transactionID;
		taxlot.cusip = this.cusip;
		taxlot.status = this.status;
		taxlot.directionType = this.directionType;
		taxlot.taxType = this.taxType;
		taxlot.shares = this.shares;
		taxlot.openDate = this.openDate;
		taxlot.portfolioID = this.portfolioID;
		taxlot.bookPrice = this.bookPrice;
		taxlot.bookValue = this.bookValue;
		return taxlot;
	}

	#endregion
}
