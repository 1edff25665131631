/*
 * Static statistics helpers for portfolio and pair analysis. They cover sample and population
 * standard deviations, splitting points into sorted groups of nearly equal size, and a
 * least-squares line fit with R-squared. They also give centroids, all unordered pairs of a list,
 * fixed regional conversion factors and month counts for subscription periods. The methods share
 * no state beyond a constant graph multiplier. calculateBestFit calls calculateSigma for its
 * sigma, and GetMRAPPercentageAsText builds on CalculateMRAP.
 */
using System;
using Beltato;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public static class StatsCalculator
{

    /// <summary>
    /// This value is exposed read-only through slopeGraphicMultiplier, and nothing in this class
    /// assigns it.
    /// </summary>
    private static float _slopeGraphicMultiplier = 100;

    /// <summary>
    /// Computes the sample standard deviation, dividing by n-1. Sums are kept in float, but the
    /// result is a double. For example, 2, 4 and 6 have mean 4 and squared deviations 4 + 0 + 4 =
    /// 8, so the variance is 8/2 = 4 and the result is 2.
    /// </summary>
    public static double computeSD(List<float> p_listReturns)
    {
        float mean = 0f;
        float sum = 0f;
        float sumOfSquares = 0f;
        float variance = 0f;
        float deviation = 0f;
        // A null, empty or single-item list returns 0 instead of reaching a division by zero.
        if (p_listReturns == null || p_listReturns.Count <= 1)
        {
            return 0.0;
        }

        for (int i = 0; i < p_listReturns.Count; i++)
        {
            sum += p_listReturns[i];
        }

        mean = sum / p_listReturns.Count;
        foreach (float current in p_listReturns)
        {
            deviation = current - mean;
            sumOfSquares += deviation * deviation;
        }

        if (p_listReturns.Count > 1)
        {
            variance = sumOfSquares / (p_listReturns.Count - 1);
        }
        else
        {
            variance = sumOfSquares / p_listReturns.Count;
        }

        return Math.Sqrt(variance);
    }

    /// <summary>
    /// Computes the population standard deviation, dividing by n. For example, 2, 4 and 6 give
    /// sqrt(8/3), about 1.633. Lists with fewer than two items return 0.
    /// </summary>
    public static double ComputeSTDEVP(List<float> p_listReturns)
    {
        if(p_listReturns == null || p_listReturns.Count <= 1)
        {
            return 0.0;
        }
        float __sum = 0.0f;

        for(int i = 0; i < p_listReturns.Count; i++)
        {
            __sum += p_listReturns[i];
        }

        float __mean = __sum / p_listReturns.Count;

        float __subSum = 0.0f;

        for(int i = 0; i < p_listReturns.Count; i++)
        {
            float __value = p_listReturns[i] - __mean;

            __subSum += __value * __value;
        }

        return Mathf.Sqrt(__subSum / p_listReturns.Count); 
    }

    public static Quantile getMaxNumberOfClusters<T>(List<T> __anyList)
    {
        //number of possible cluster that will make sense
        Quantile __Q = Quantile.UNO;
        // Picks the largest quantile the list size supports: 10 or more items give DECILE, 5 to 9
        // give QUINTILE, 4 gives QUARTILE, 3 gives TERCILE, 2 gives MEDIAN, and fewer give UNO.
        if (__anyList.Count > 9)
            __Q = Quantile.DECILE;
        else if (__anyList.Count > 4)
            __Q = Quantile.QUINTILE;
        else if (__anyList.Count > 3)
            __Q = Quantile.QUARTILE;
        else if (__anyList.Count > 2)
            __Q = Quantile.TERCILE;
        else if (__anyList.Count > 1)
            __Q = Quantile.MEDIAN;

        return __Q;
    }

    /// <summary>
    /// Orders the points by the chosen coordinate, where any order other than X uses y. It then
    /// splits them into (int)p_Clusters consecutive groups whose sizes differ by at most one, with
    /// the larger groups placed last.
    /// </summary>
    public static List<List<sPoint>> getClusters(List<sPoint> p_secPointList, Quantile p_Clusters, GroupSortOrder p_sortOrder)
    {
        List<sPoint> __nc_allPoints = new List<sPoint>();
        double[] __tempArray = new double[p_secPointList.Count];
        double[] __yArray = new double[p_secPointList.Count];
        switch (p_sortOrder)
        {
            case GroupSortOrder.X:
                for (int i = 0; i < p_secPointList.Count; i++)
                    __yArray[i] = p_secPointList[i].x;

                Array.Sort(__yArray);
                // The outer loop walks the distinct sorted values, so points that share a
                // coordinate are each added once, side by side, in their input order.
                __tempArray = __yArray.Distinct().ToArray();
                for (int i = 0; i < __tempArray.ToList().Count; i++)
                    for (int j = 0; j < p_secPointList.Count; j++)
                        if (p_secPointList[j].x == __tempArray[i])
                            __nc_allPoints.Add(p_secPointList[j]);
                break;
            case GroupSortOrder.Y:
                for (int i = 0; i < p_secPointList.Count; i++)
                    __yArray[i] = p_secPointList[i].y;

                Array.Sort(__yArray);
                __tempArray = __yArray.Distinct().ToArray();
                for (int i = 0; i < __tempArray.ToList().Count; i++)
                    for (int j = 0; j < p_secPointList.Count; j++)
                        if (p_secPointList[j].y == __tempArray[i])
                            __nc_allPoints.Add(p_secPointList[j]);
                break;
            default:
                for (int i = 0; i < p_secPointList.Count; i++)
                    __yArray[i] = p_secPointList[i].y;
                Array.Sort(__yArray);
                __tempArray = __yArray.Distinct().ToArray();
                for (int i = 0; i < __tempArray.ToList().Count; i++)
                    for (int j = 0; j < p_secPointList.Count; j++)
                        if (p_secPointList[j].y == __tempArray[i])
                            __nc_allPoints.Add(p_secPointList[j]);
                break;
        }

        // The quantile's numeric value is used directly as the number of groups.
        int __tam = (int)p_Clusters;
        int __elementsRound = __nc_allPoints.Count / __tam;
        int __elementsRest = __nc_allPoints.Count % __tam;

        List<List<sPoint>> newClusters = new List<List<sPoint>>();
        // For example, 11 points in 3 groups give a base size of 3, a remainder of 2 and yOffset
        // 1. Group 0 takes points 0 to 2, group 1 takes 3 to 6 and group 2 takes 7 to 10. With
        // fewer points than groups, the first groups come out empty.
        int yOffset = __tam - __elementsRest;

        for (int i = 0; i < __tam; i++)
        {
            List<sPoint> tempClusters = new List<sPoint>();
            if (i >= yOffset)
            {
                tempClusters = __nc_allPoints.Skip(yOffset * __elementsRound + (i - yOffset) * (__elementsRound + 1)).Take(__elementsRound + 1).ToList();
            }
            else
            {
                tempClusters = __nc_allPoints.Skip(i * __elementsRound).Take(__elementsRound).ToList();
            }
            newClusters.Add(tempClusters);
        }
        return newClusters;
    }

    /// <summary>
    /// Fits x1 as a straight line of x2 by least squares. The slope is (nΣx1x2 - Σx2Σx1) / (nΣx2² -
    /// (Σx2)²), and the intercept is (Σx1 - slope·Σx2) / n. rSquare is 1 minus the residual sum of
    /// squares over the total sum of squares of x1.
    /// </summary>
    public static BestFit calculateBestFit(List<rPoint> p_Var)
    {

        float x1Sum = 0, x2Sum = 0;
        double x1xx1 = 0, x2xy2 = 0;
        float x1TSx2 = 0;
        float YMean = 0, slope = 0, intercept = 0;
        float x1MinusMean = 0;
        double regressionSqr = 0, diffYYestSqr = 0;
        float diffYYestavg = 0;
        float x1 = 0, x2 = 0;
        int n = p_Var.Count;
        List<float> yEstimate = new List<float>();
        List<float> diffX1X2 = new List<float>();
        for (int i = 0; i < n; i++)
        {
            x1 = p_Var[i].x1;
            x2 = p_Var[i].x2;
            x1Sum += x1;
            x1xx1 += Math.Pow(x1, 2);
            x2Sum += x2;
            x2xy2 += Math.Pow(x2, 2);
            x1TSx2 += x1 * x2;

            // The x1 - x2 differences feed sigma, so sigma measures the spread between the two
            // series, not the spread of the fit residuals.
            diffX1X2.Add(x1 - x2);
        }

        x1 = 0;
        x2 = 0;
        // Despite its name, YMean is the mean of x1, the response variable.
        YMean = (x1Sum / n);

        // If every x2 is equal, the denominator is zero, so the slope stays 0 and the intercept
        // becomes the mean of x1.
        if ((n * (float)x2xy2 - x2Sum * x2Sum) != 0)
        {
            // For example, the (x1, x2) points (2, 1), (4, 2) and (6, 3) give (3·28 - 6·12) /
            // (3·14 - 36) = 12/6 = 2, an intercept of (12 - 12)/3 = 0 and an rSquare of 1.
            slope = (n * x1TSx2 - x2Sum * x1Sum) / ((n * (float)x2xy2) - (x2Sum * x2Sum));
        }
        else
        {
            slope = 0;
        }

        intercept = (float)(x1Sum - slope * x2Sum) / n;

        for (int j = 0; j < n; j++)
        {
            x1 = p_Var[j].x1;
            x2 = p_Var[j].x2;

            yEstimate.Add((slope * x2) + intercept);

            x1MinusMean = x1 - YMean;

            regressionSqr += Math.Pow(x1MinusMean, 2);

            diffYYestavg = x1 - yEstimate[j];

            diffYYestSqr += Math.Pow(diffYYestavg, 2);
        }
        x1 = 0;
        x2 = 0;

        BestFit newCalc = new BestFit();
        newCalc.slope = slope;
        // A perfect fit gives 1. If every x1 is equal, both sums of squares are 0, and the float
        // division gives NaN.
        newCalc.rSquare = 1 - (float)diffYYestSqr / (float)regressionSqr;
        newCalc.sigma = calculateSigma(diffX1X2);
        newCalc.intercept = intercept;
        return newCalc;

    }

    /// <summary>
    /// Computes the sample standard deviation with an n-1 divisor. The differences 1 and 3 have
    /// mean 2 and squared deviations 1 + 1 = 2, giving sqrt(2/1), about 1.414. A single item gives
    /// 0/0, which is NaN.
    /// </summary>
    public static float calculateSigma(List<float> p_diffX1X2)
    {
        double __yMean = 0;

        __yMean = p_diffX1X2.Sum() / p_diffX1X2.Count;

        float sumOrdered = (float)Math.Sqrt(p_diffX1X2.Sum(x => Math.Pow((x - __yMean), 2)) / (p_diffX1X2.Count - 1));

        return sumOrdered;
    }

    public static float slopeGraphicMultiplier
    {
        get
        {
            return _slopeGraphicMultiplier;
        }
    }

    /// <summary>
    /// A labelled point that getClusters orders and groups by x or y.
    /// </summary>
    public class sPoint
    {
        public string ID;
        public double x;
        public double y;

        public override string ToString()
        {
            return string.Format("ID: {0}\tx: {1}\ty: {2}", ID, x, y);
        }
    }

    /// <summary>
    /// A pair of values: calculateBestFit treats x1 as the response and x2 as the predictor, and
    /// getCentroid averages both.
    /// </summary>
    public class rPoint
    {
        public float x1;
        public float x2;
    }

    /// <summary>
    /// Holds one pair of list values produced by makePairs, with i taken from the earlier position.
    /// </summary>
    public class aPair
    {
        public int i;
        public int j;
    }

    /// <summary>
    /// Holds the result of calculateBestFit. R is the square root of rSquare, so it carries no
    /// slope sign, and a negative rSquare makes R NaN.
    /// </summary>
    public class BestFit
    {
        /// <summary>
        /// A new straight-line fit with every term zero, the starting value of a model.
        /// </summary>
        public static BestFit linear
        {
            get { return new BestFit(); }
        }

        public float slope = 0;
        public float rSquare = 0;
        public float sigma = 0;
        public float intercept = 0;
        public float R
        {
            get
            {
                return (float)Math.Sqrt(rSquare);
            }
        }
    }

    /// <summary>
    /// Returns the component-wise mean. An empty list divides 0 by 0 and gives NaN coordinates.
    /// </summary>
    public static rPoint getCentroid(List<rPoint> p_listPoint)
    {
        float x1Sum = 0, x2Sum = 0;
        foreach (rPoint item in p_listPoint)
        {
            x1Sum += item.x1;
            x2Sum += item.x2;
        }
        rPoint __centroid = new rPoint();
        __centroid.x1 = x1Sum / p_listPoint.Count;
        __centroid.x2 = x2Sum / p_listPoint.Count;

        return __centroid;
    }

    /// <summary>
    /// In each of these three regional lookups, only IN has a factor other than 1 (0.03 here, 2 for
    /// shares, 0.25 for squares). Every other region, including NA, gets 1.
    /// </summary>
    public static float GetPriceConversionFactorForRegion(CountryCode p_region)
    {
        switch (p_region)
        {
            case CountryCode.NA:
                return 1.0f;

            case CountryCode.IN:
                return 0.03f;

            default:
                return 1.0f;
        }
    }

    public static float GetSharesConversionFactorForRegion(CountryCode p_region)
    {
        switch (p_region)
        {
            case CountryCode.NA:
                return 1.0f; 

            case CountryCode.IN:
                return 2.0f; 

            default:
                return 1.0f;
        }
    } 

    public static float GetSquareConversionFactorForRegion(CountryCode p_region)
    {
        switch (p_region)
        {
            case CountryCode.NA:
                return 1.0f;

            case CountryCode.IN:
                return 0.25f;

            default:
                return 1.0f;
        }
    } 
    
    /// <summary>
    /// Converts an interval to months with fixed ratios, so 45 days give 1.5, 6 weeks give 1.5 and
    /// 2 years give 24. An unlisted period type returns 1 whatever the interval.
    /// </summary>
    public static decimal GetNumberOfMonthsForPeriod(SubscriptionPeriodType p_periodType, int p_interval)
    {
        switch (p_periodType)
        {
            case SubscriptionPeriodType.DAILY:
                return (decimal)p_interval / 30; //Just a guess. Avarage days in a month
                
            case SubscriptionPeriodType.WEEKLY:
                return (decimal)p_interval / 4;
                
            case SubscriptionPeriodType.MONTHLY:
                return (decimal)p_interval;
                
            case SubscriptionPeriodType.YEARLY:
                return (decimal)p_interval * 12;

            default:
                return 1;
        }
        
    }

    /// <summary>
    /// Calculate the Mean Risk Adjusted Performance(MRAP) from a portfolio
    /// </summary>
    public static float CalculateMRAP(float p_portfolioSharpRatio, float p_benchmarkSharpRatio, float p_benchmarkRisk)
    {
        // For example, Sharpe ratios of 0.8 and 0.5 with a benchmark risk of 0.2 give 0.3 × 0.2 =
        // 0.06.
        return (p_portfolioSharpRatio - p_benchmarkSharpRatio) * p_benchmarkRisk;
    }

    /// <summary>
    /// Gets the MRAP as a text to be shown in screen.
    /// </summary>
    public static string GetMRAPPercentageAsText(float p_portfolioSharpRatio, float p_benchmarkSharpRatio, float p_benchmarkRisk)
    {
        // Scaled to a percentage with no % sign, so 0.06 shows as 6.00, with the decimal separator
        // of the current culture.
        float __returnPercentage = CalculateMRAP(p_portfolioSharpRatio, p_benchmarkSharpRatio, p_benchmarkRisk) * 100;

        return __returnPercentage.ToString("0.00");
    }

    /// <summary>
    /// Pairs each element with every later one, so [1, 2, 3] gives (1,2), (1,3) and (2,3), which is
    /// n(n-1)/2 pairs in list order. The pairs hold values, not indices.
    /// </summary>
    public static List<aPair> makePairs(List<int> p_list)
    {
        var pairs = p_list.SelectMany((value, index) => p_list.Skip(index + 1), (first, second) => new
                    {
                        First = first,
                        Second = second
                    }).ToList();

        List<aPair> returnList = new List<aPair>();
        foreach (var entry in pairs)
        {
            aPair __entry = new aPair();
            __entry.i = entry.First;
            __entry.j = entry.Second;
            returnList.Add(__entry);
        }

        return returnList;
    }

    /// <summary>
    /// Computes the population standard deviation in float, dividing by n. For example, 1 and 3
    /// give sqrt(2/2) = 1. Unlike ComputeSTDEVP it has no size guard, so an empty list gives NaN.
    /// </summary>
    public static float calculateSigmaDiffCumulativeReturn(List<float> p_diffCumulativeReturn)
    {
        float mean = 0f;
        float sum = 0f;
        float sumOfSquares = 0f;

        for (int i = 0; i < p_diffCumulativeReturn.Count; i++)
        {
            sum += p_diffCumulativeReturn[i];
        }
        mean = sum / (float)p_diffCumulativeReturn.Count;
        for (int i = 0; i < p_diffCumulativeReturn.Count; i++)
        {
            sumOfSquares += (p_diffCumulativeReturn[i] - mean) * (p_diffCumulativeReturn[i] - mean);
        }

        return Mathf.Sqrt(sumOfSquares / (float)p_diffCumulativeReturn.Count);
    }
   
}
