/*
 * Holds one lazily created instance of each data connector type and hands it out through a
 * property. On first read, a property constructs its connector and passes it to AddConnector from
 * the base provider, so a connector nobody reads is never created. Later reads return the cached
 * instance, and nothing here resets the backing fields. Each property therefore yields the same
 * object for the provider's lifetime. The backing fields are the only state this class keeps.
 */
using Beltato.Backend.Request;
using UnityEngine;

namespace Beltato.Backend.Connector
{
    public class DataProvider : BaseConnectorProvider
    {
        /// <summary>
        /// Stays null until BalanceSheet is first read.
        /// </summary>
        BalanceSheetConnector _balanceSheet;
        public BalanceSheetConnector BalanceSheet 
        { 
            get 
            { 
                // Construction and registration happen together in this branch, so a connector
                // only enters the base provider once something asks for it.
                if(_balanceSheet == null)
                {
                    _balanceSheet = new BalanceSheetConnector();
                    AddConnector(_balanceSheet);
                }
                return _balanceSheet; 
            } 
        }

        CompositeIndexConnector _compositeIndex;
        public CompositeIndexConnector CompositeIndex
        {
            get 
            { 
                if(_compositeIndex == null)
                {
                    // The constructor has already set the compositeIndex endpoint by the time
                    // AddConnector receives the connector.
                    _compositeIndex = new CompositeIndexConnector();
                    AddConnector(_compositeIndex);
                }
                return _compositeIndex; 
            }
        }

        CompositeIndexPerRegionConnector _compositeIndexPerRegion;
        public CompositeIndexPerRegionConnector CompositeIndexPerRegion
        {
            get
            {
                if(_compositeIndexPerRegion == null)
                {
                    // This connector adds GetDataByRegion on top of the inherited deleted-data
                    // check.
                    _compositeIndexPerRegion = new CompositeIndexPerRegionConnector();
                    AddConnector(_compositeIndexPerRegion);
                }
                return _compositeIndexPerRegion;
            }
        }

        /// <summary>
        /// Cached connector for paged weekly equity history per composite index.
        /// </summary>
        EquityHistoryConnector _equityHistory;
        public EquityHistoryConnector EquityHistory
        {
            get 
            {
                if(_equityHistory == null)
                {
                    _equityHistory = new EquityHistoryConnector();
                    AddConnector(_equityHistory);
                }
                return _equityHistory; 
            }
        }

        ExperienceSpaceConnector _experienceSpace;
        public ExperienceSpaceConnector ExperienceSpace
        {
            get 
            { 
                // Created on first use; its single request takes no arguments beyond the callback.
                if(_experienceSpace == null)
                {
                    _experienceSpace = new ExperienceSpaceConnector();
                    AddConnector(_experienceSpace);
                }
                return _experienceSpace; 
            }
        }

        IncomeStatementConnector _incomeStatement;
        public IncomeStatementConnector IncomeStatement
        {
            get 
            { 
                // The income statement connector built here pages its results like equity history
                // but under a v3_3 path prefix.
                if(_incomeStatement == null)
                {
                    _incomeStatement = new IncomeStatementConnector();
                    AddConnector(_incomeStatement);
                }
                return _incomeStatement; 
            }
        }

        SecurityConnector _security;
        public SecurityConnector Security
        {
            get 
            { 
                // SecurityConnector pages by page number and a refresh date window, without a
                // composite index.
                if(_security == null)
                {
                    _security = new SecurityConnector();
                    AddConnector(_security);
                }
                return _security; 
            }
        }

        SecurityFilterConnector _securityFilter;
        public SecurityFilterConnector SecurityFilter
        {
            get
            { 
                // Filter and index connectors take only a page number.
                if(_securityFilter == null)
                {
                    _securityFilter = new SecurityFilterConnector();
                    AddConnector(_securityFilter);
                }
                return _securityFilter; 
            }
        }

        SecurityIndexConnector _securityIndex;
        public SecurityIndexConnector SecurityIndex
        {
            get
            { 
                if(_securityIndex == null)
                {
                    _securityIndex = new SecurityIndexConnector();
                    AddConnector(_securityIndex);
                }
                return _securityIndex; 
            }
        }

        SecuritySimulateConnector _securitySimulate;
        public SecuritySimulateConnector SecuritySimulate 
        {
            get 
            {
                // The simulate connector fetches per-region data through one composite index path
                // segment and is not paged.
                if(_securitySimulate == null)
                {
                    _securitySimulate = new SecuritySimulateConnector();
                    AddConnector(_securitySimulate);
                }
                return _securitySimulate; 
            }
        }

        TOCConnector _toc;
        public TOCConnector TOC
        {
            get 
            { 
                // The table-of-contents connector returns data for one region per request.
                if(_toc == null)
                {
                    _toc = new TOCConnector();
                    AddConnector(_toc);
                }
                return _toc; 
            }
        }

        TotalPagesRefreshConnector _totalPagesRefresh;
        public TotalPagesRefreshConnector TotalPagesRefresh
        {
            get 
            { 
                // This is the only connector here that sends a POST body; it returns a summed page
                // count.
                if(_totalPagesRefresh == null)
                {
                    _totalPagesRefresh = new TotalPagesRefreshConnector();
                    AddConnector(_totalPagesRefresh);
                }
                return _totalPagesRefresh; 
            }
        }

        XigniteCyrivexlRangeConnector _xigniteCyrivexlRange;
        public XigniteCyrivexlRangeConnector XigniteCyrivexlRange
        {
            get
            {
                // Same lazy create-then-register pattern as the other properties, with the brace
                // on the if line.
                if (_xigniteCyrivexlRange == null) { 
                    _xigniteCyrivexlRange = new XigniteCyrivexlRangeConnector();
                    AddConnector(_xigniteCyrivexlRange);
                }
                return _xigniteCyrivexlRange;
            }
        }

        SharesOutstandingConnector _sharesOutstanding;
        public SharesOutstandingConnector SharesOutstanding
        {
            get
            {
                // The instance is created only when the field is null, so every read returns the
                // same connector.
                if(_sharesOutstanding == null)
                {
                    _sharesOutstanding = new SharesOutstandingConnector();
                }
                AddConnector(_sharesOutstanding);

                return _sharesOutstanding;
            }
        }
    }
}
