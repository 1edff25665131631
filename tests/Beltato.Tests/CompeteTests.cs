using System;
using System.Collections.Generic;
using Beltato.Backend.Internal;
using UnityEngine;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>The compete level change's snapshot of each portfolio (CompeteManager), as AttemptToChangePortfolioLevel asks it.</summary>
    public class CompeteTests
    {
        // A weekly card: the page's end step is a week, and the snapshot walks the period's visible daily dates through that week's date.
        [Fact]
        public void ALevelSnapshotOfAWeeklyCardCoversTheDailyDatesThroughThePageEndWeek()
        {
            var __compete = new CompeteManager();
            var __daily = new List<DateTime>();
            for (int i = 0; i < 15; i++) __daily.Add(new DateTime(2024, 1, 1).AddDays(i));
            __compete.competeTradeDates[AnalysisFrequencyType.DAILY] = __daily;
            __compete.competeTradeDates[AnalysisFrequencyType.WEEKLY] = __daily.FindAll(x => x.DayOfWeek == DayOfWeek.Friday);
            __compete.competeVisibleTradeDates = __daily.GetRange(2, 12);
            var __page = new PortfolioPaginationObject { portfolioID = "p1", dictDataPerDate = new Dictionary<DateTime, PortfolioPaginationObject.PerDateData>() };
            foreach (DateTime __date in __compete.competeVisibleTradeDates)
                __page.dictDataPerDate[__date] = new PortfolioPaginationObject.PerDateData { asOfDate = __date, marketValue = __date.Day };

            List<float> __chart = null;
            Vector2Int __range = __compete.GetFrequenceCompetitionRange(AnalysisFrequencyType.WEEKLY, 0);
            __compete.GetPortfolioSnapshotForChartData(new Color[0], new List<PortfolioPaginationObject> { __page }, __range, null, (p_id, p_requestType, p_data) => __chart = p_data, null, null);

            Assert.Equal(new[] { 3f, 4f, 5f }, __chart);
        }
    }
}
