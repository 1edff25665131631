using System;
using UnityEngine;

/// <summary>
/// Plain data record for one reported period of a company's income statement. Clone copies every
/// field; strings are shared, and DateTime and numbers are value types, so the copy is independent
/// of the source.
/// </summary>
[System.Serializable]
public class IncomeStatementVO : System.ICloneable
{
    public string                                                                   symbol;
    public System.DateTime                                                          reportDate; //  Report Date – In YYYY-MM-DD format.
    public System.DateTime                                                          asOfDate;
    /// <summary>
    /// Set by whoever fills the record; Clone copies it along with the other fields.
    /// </summary>
    public string                                                                   YYYYQ;
    public int fiscalQuarter;//     Fiscal Quarter – Indicates the quarter reported (Q1, Q2, Q3, Q4) relative to the fiscal year end month.
    public float totalRevenue;// Total Revenue – Total amount of sales attributed to the company for the reporting period.
    public float costOfSales;//     Cost of Sales – Accumulated costs directly attributed to the production of the goods or services sold by the company in the reporting period.
    public float operatingIncome;// Operating Income (Profit) – Earnings (numerically negative for losses) attributed to the company for the reporting period.
    public float RandDExpenses;// Research and Development (R&D) Expenses – The amount the company has invested in the research and development of new products or services for the reporting period
    public float depreciation;// Depreciation – Non-cash accounting charge against reported earnings for the portion of the cost of a capital asset expensed for the reporting period.
    public float amortization;// Amortization – Depreciation of intangible assets.
    public float SGandAExpenses;// Selling, General and Administrative (SG&A) Expenses – Combined expenses incurred for the reporting period for the selling, general and administrative functions of the company.
    public float totalNetIncome;// Total Net Income – Bottom-line earnings for the company after subtracting all expenses, interest and taxes.

    /// <summary>
    /// Returns object to satisfy ICloneable, so callers must cast the result back to
    /// IncomeStatementVO.
    /// </summary>
    public object Clone()
    {
        IncomeStatementVO newVO = new IncomeStatementVO();

        newVO.symbol                = symbol;
        newVO.reportDate            = reportDate;
        newVO.asOfDate              = asOfDate;
        newVO.fiscalQuarter         = fiscalQuarter;
        newVO.totalRevenue          = totalRevenue;
        newVO.costOfSales           = costOfSales;
        newVO.operatingIncome       = operatingIncome;
        newVO.RandDExpenses         = RandDExpenses;
        newVO.depreciation          = depreciation;
        newVO.amortization          = amortization;
        newVO.SGandAExpenses        = SGandAExpenses;
        newVO.totalNetIncome        = this.totalNetIncome;
        newVO.YYYYQ                 = YYYYQ;

        return newVO;
    }
}
