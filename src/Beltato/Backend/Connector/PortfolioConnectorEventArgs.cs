/*
 * Defines the result objects that portfolio connector operations pass to their completion
 * handlers. Each one adds its payload to the request error handed to the OnConnectFinishEventArgs
 * base.
 */
using System.Collections.Generic;
using Beltato.Backend.Request;

namespace Beltato.Backend.Connector
{
    public class OnCloseFinishEventArgs : OnConnectFinishEventArgs
    {
        /// <summary>
        /// A close-specific outcome carried in addition to the general request error; NONE means no
        /// close-specific error.
        /// </summary>
        public enum CloseTransactionErrorType
        {
            NONE,
            ERROR_MARKET_OPEN,
            PORTFOLIO_DATE_MISMATCH
        }

        public CloseTransactionErrorType _closeTransactionErrorType;

        /// <summary>
        /// Holds the portfolio figures returned by the close, as given to the constructor.
        /// </summary>
        public List<PortfolioModifyPaginationObject> ListPortfolioModifyPageData { get; private set; }

        public OnCloseFinishEventArgs(RequestErrorType p_requestError, CloseTransactionErrorType p_closeErrorType, List<PortfolioModifyPaginationObject> p_listPortfolioModifyPageData) : base(p_requestError)
        {
            ListPortfolioModifyPageData = p_listPortfolioModifyPageData;
            _closeTransactionErrorType = p_closeErrorType;
        }
    }

    public class OnCreateFinishEventArgs : OnConnectFinishEventArgs
    {
        /// <summary>
        /// Holds the identifier of the new portfolio as passed in by the caller that completes the
        /// create request.
        /// </summary>
        public string CreatedPortfolioID { get; private set; }

        public OnCreateFinishEventArgs(RequestErrorType p_requestError, string p_createdPortfolioID) : base(p_requestError)
        {
            CreatedPortfolioID = p_createdPortfolioID;
        }
    }

    public class OnEnterFinishEventArgs : OnConnectFinishEventArgs
    {
        public CompeteEntrancePaginationObject CompeteEntranceData { get; private set; }

        public OnEnterFinishEventArgs(RequestErrorType p_requestError, CompeteEntrancePaginationObject p_competeEntranceData) : base(p_requestError)
        {
            CompeteEntranceData = p_competeEntranceData;
        }
    }

    public class OnModifyFinishEventArgs : OnConnectFinishEventArgs
    {
        public List<PortfolioModifyPaginationObject> ListPortfolioModifyPageData { get; private set; }

        public OnModifyFinishEventArgs(RequestErrorType p_requestError, List<PortfolioModifyPaginationObject> p_listPortfolioModifyPageData) : base(p_requestError)
        {
            ListPortfolioModifyPageData = p_listPortfolioModifyPageData;
        }
    }

    /// <summary>
    /// Wraps the page data returned by a pagination request, exposed read-only after construction.
    /// </summary>
    public class OnPaginateFinishEventArgs : OnConnectFinishEventArgs
    {
        public CompetePaginationObject Pagination { get; private set; }

        public OnPaginateFinishEventArgs(RequestErrorType p_requestError, CompetePaginationObject p_pageData) : base(p_requestError)
        {
            Pagination = p_pageData;
        }
    }
}
