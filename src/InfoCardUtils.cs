/*
 * Formats floats as text: values use a format string, and fractions become two-decimal
 * percentages, so 0.1234 gives 12.34%.
 */
using UnityEngine;

public static class InfoCardUtils
{
	public static string ResolveValue(float p_value, string p_format = "0.00")
	{
		return p_value.ToString(p_format);
	}

	public static string ResolvePercentage(float p_value)
	{
		return (p_value * 100).ToString("0.00") + "%";
	}
}
