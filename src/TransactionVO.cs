/*
 * Records one transaction in a portfolio for a CUSIP, with its price and value, and derives its
 * share count.
 */
using UnityEngine;
using Beltato;
using System;

[System.Serializable()]
public class TransactionVO : ICloneable{
	public int ID;
	public TransactionType type;
	public DateTime dateCreated;
	public float price;
	public float txnValue;
	public string cusip;
	public int portfolioID, numberOfOpenTiles;
	#region ICloneable implementation

	public object Clone ()
	{
		var txn = new TransactionVO ();
		txn.ID = this.ID;
		txn.type = this.type;
		txn.dateCreated = this.dateCreated;
		txn.price = this.price;
		txn.txnValue = this.txnValue;
		txn.cusip = this.cusip;
		txn.portfolioID = this.portfolioID;

		return txn;
	}

	#endregion

	/// <summary>
	/// Shares are value divided by price; for example, 500 / 25 = 20. A zero price gives infinity
	/// or NaN under float division.
	/// </summary>
	public float getNumberOfShares(){
		return this.txnValue / this.price;
	}
}
