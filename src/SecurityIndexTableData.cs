/*
 * Serializable record of three strings and two floats. Clone builds a new instance with every
 * field copied, so setting a field on the copy leaves the original as it was.
 */
using System;
using UnityEngine;

[Serializable]
public class SecurityIndexTableData : ICloneable
{
    public string compositeCode;
    public string cusip;
    public float percentage;
    public float weight;
    public string symbol;

    public object Clone()
    {
        return new SecurityIndexTableData()
        {
            compositeCode = this.compositeCode,
            cusip = this.cusip,
            percentage = this.percentage,
            weight = this.weight,
            symbol = this.symbol
        };
    }
}
