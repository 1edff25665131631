/*
 * Stores a regression for a portfolio: intercept, slope, two coefficients, two lags, r-square and
 * sigma. It also holds the CUSIPs and exposed asset properties of the predicted security and of
 * two predictor securities.
 */
using System;

namespace DBConnectionClasses
{
    public class Model
    {
        public int portfolioID { get; set; }
        public int frequency { get; set; }
        public float intercept { get; set; }
        public float rSquare { get; set; }
        public float YXLag { get; set; }
        public float YZLag { get; set; }
        public float xCoefficient { get; set; }
        public float zCoefficient { get; set; }
        public float slope { get; set; }
        public float sigma { get; set; }
        /// <summary>
        /// The regression window is held as two strings, while dateCreated is a DateTime, so these
        /// must be parsed before any date arithmetic.
        /// </summary>
        public string regressionStartDate { get; set; }
        public string regressionEndDate { get; set; }
        public string predictedCUSIP { get; set; }
        public string predictorCUSIP { get; set; }
        public string predictor2CUSIP { get; set; }
        public string assetPropertyExposedPredicted { get; set; }
        public string assetPropertyExposedPredictor1 { get; set; }
        public string assetPropertyExposedPredictor2 { get; set; }
        public DateTime dateCreated { get; set; }
    }
}
