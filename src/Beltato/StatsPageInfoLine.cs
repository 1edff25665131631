/*
 * Writes one performance record into its text fields. Returns, risk and alpha are shown as
 * percentages; beta and Sharpe ratio are shown as plain two-decimal numbers. The cumulative and
 * periodic returns are each colored independently by their sign: positive, negative or exactly
 * zero. userPerformanceVO must be set before SetUpTexts is called.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using Yield = System.Collections.IEnumerator;

namespace Beltato
{
    public class StatsPageInfoLine : MonoBehaviour
    {
        public Image backgroungBox;

        public Text dateText;

        public Text returnText;
        public Text periodicReturnText;

        public Text riskText;

        public Text alphaText;
        public Text betaText;
        public Text sharpeText;

        public UserPerformanceVO userPerformanceVO;

        public void SetUpTexts()
        {
            // ToShortDateString follows the current culture, so the date layout changes with the
            // device locale.
            this.dateText.text = this.userPerformanceVO.datePlayed.ToShortDateString();

            // The "0.00%" format multiplies by 100 before rounding, so 0.0523 displays as "5.23%"
            // and -0.1 as "-10.00%".
            this.returnText.text = this.userPerformanceVO.portfolioCumulativeReturn.ToString("0.00%");
            this.periodicReturnText.text = this.userPerformanceVO.portfolioPeriodicReturn.ToString("0.00%");

            this.riskText.text = this.userPerformanceVO.portfolioRisk.ToString("0.00%");

            this.alphaText.text = this.userPerformanceVO.alpha.ToString("0.00%");
            // Beta and Sharpe ratio are plain ratios, so they use no percent scaling: 1.2 shows as
            // "1.20".
            this.betaText.text = this.userPerformanceVO.beta.ToString("0.00");
            this.sharpeText.text = this.userPerformanceVO.portfolioSharpeRatio.ToString("0.00");

            // Only a value of exactly zero falls through to the neutral color. A tiny positive
            // value such as 0.00001 still gets the positive color even though it displays as
            // "0.00%".
            if (this.userPerformanceVO.portfolioCumulativeReturn > 0)
            {
                this.returnText.color = GridColors.PositiveUnrealizedGainTextColor;
            }
            else if(this.userPerformanceVO.portfolioCumulativeReturn < 0)
            {
                this.returnText.color = GridColors.NegativeUnrealizedGainTextColor;
            }
            else
            {
                // The channels are divided by 255 because Unity's Color expects values from 0 to
                // 1. Alpha defaults to fully opaque.
                this.returnText.color = new Color(184f/255f, 209f/255f, 234f/255f);
            }

            if (this.userPerformanceVO.portfolioPeriodicReturn > 0)
            {
                this.periodicReturnText.color = GridColors.PositiveUnrealizedGainTextColor;
            }
            else if(this.userPerformanceVO.portfolioPeriodicReturn < 0)
            {
                this.periodicReturnText.color = GridColors.NegativeUnrealizedGainTextColor;
            }
            else
            {
                this.periodicReturnText.color = new Color(184f/255f, 209f/255f, 234f/255f);
            }
        }
    }
}
