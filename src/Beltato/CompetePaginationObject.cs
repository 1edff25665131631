using System;
using System.Collections.Generic;

namespace Beltato
{
    /// <summary>
    /// A paging request and its reply. The period fields give the whole date range, and the page
    /// fields give the slice returned.
    /// </summary>
    public class CompetePaginationObject
    {
        public string portfolioOrUserID; /// Reference to Which User OR Guest Portfolio ID are the low-level data for

        public AnalysisFrequencyType analysisFrequencyType;
        public int datesPerPage;
        public int periodNumberOfDates;
        public DateTime startPeriodDate;
        public DateTime endPeriodDate;
        public int startPeriodIndex;
        public int endPeriodIndex;

        /// <summary>
        /// -1 marks a page that has not been assigned or computed yet.
        /// </summary>
        public int pageIndex = -1;
        public int totalPages = -1;
        public DateTime startPageRangeDate;
        public DateTime endPageRangeDate;
        public int startPageRangeStep;
        public int endPageRangeStep;

        /// <summary>
        /// True when the server already holds the results of every portfolio of the page, so no
        /// snapshot has to be requested.
        /// </summary>
        public bool calculated;

        public List<PortfolioPaginationObject> listPortfolioPageData;
        public List<CompositeIndexPaginationObject> listCompositeIndexPageData;
        public List<PredefinedSecurityPaginationObject> listSecurityPageData;
        public List<SecurityGroupPaginationObject> listSecurityGroupPageData;
        public List<EquityPairPaginationObject> listEquityPairPageData;
        public List<PositionPaginationObject> listPositionPageData;
    }
}
