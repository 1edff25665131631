/*
 * Formats a decimal as money in a culture whose region uses the given ISO currency code, compared
 * case-insensitively, and falls back to a plain "0.00" number when no culture matches. Whole
 * amounts drop the fraction: 12 uses C0, 12.5 uses C.
 */
using System.Globalization;

public static class CurrencyExtensionMethods
{
    public static string FormatCurrency(this decimal p_amount, string p_currencyCode)
    {
        CultureInfo culture = null;
        var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
        // The loop keeps the last matching culture rather than the first, which matters when
        // several regions share a currency.
        for (int i = 0; i < cultures.Length; i++)
        {
            if (new RegionInfo(cultures[i].Name).ISOCurrencySymbol?.ToUpper() == p_currencyCode?.ToUpper())
            {
                culture = cultures[i];
            }
        }

        if (culture == null)
        {
            return p_amount.ToString("0.00");
        }

        //If the amount has no fraction, don't show it.
        if ((p_amount % 1) == 0)
        {
            return string.Format(culture, "{0:C0}", p_amount);
        }
        else
        {
            return string.Format(culture, "{0:C}", p_amount);
        }
    }
}
