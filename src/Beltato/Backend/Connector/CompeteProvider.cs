/*
 * Hands out the compete-related connectors and defines the test-user connector with its result
 * types. Each CompeteProvider property creates its connector on first access, registers it through
 * AddConnector, and returns that same instance on every later access. CompeteTestConnector reads
 * and writes one test user's dates and flags on the competeTest endpoint and converts the reply's
 * response.data node. It reports back through an event handler whose sender is always null.
 */
using UnityEngine;
using System;
using Beltato.Backend.Request;
using BestHTTP;
using SimpleJSON;

namespace Beltato.Backend.Connector
{
    public class CompeteProvider : BaseConnectorProvider
    {
        private PortfolioConnector _portfolio;
        public PortfolioConnector Portfolio
        {
            get
            {
                // The null check runs AddConnector once per connector, so later reads reuse the
                // registered instance. The other properties below follow the same pattern.
                if (_portfolio == null)
                {
                    _portfolio = new PortfolioConnector();
                    AddConnector(_portfolio);
                }
                return _portfolio;
            }
        }

        private CompeteTestConnector _competeTest;
        public CompeteTestConnector CompeteTest
        {
            get
            {
                if (_competeTest == null)
                {
                    _competeTest = new CompeteTestConnector();
                    AddConnector(_competeTest);
                }
                return _competeTest;
            }
        }

        private PastPerformanceSimulationConnector _pastPerformance;
        public PastPerformanceSimulationConnector PastPerformance
        {
            get
            {
                if (_pastPerformance == null)
                {
                    _pastPerformance = new PastPerformanceSimulationConnector();
                    AddConnector(_pastPerformance);
                }
                return _pastPerformance;
            }
        }

        private PortfolioSecurityConnector _security;
        public PortfolioSecurityConnector Security
        {
            get
            {
                if (_security == null)
                {
                    _security = new PortfolioSecurityConnector();
                    AddConnector(_security);
                }
                return _security;
            }
        }

        private PortfolioSecurityGroupConnector _securityGroup;
        public PortfolioSecurityGroupConnector SecurityGroup
        {
            get
            {
                if (_securityGroup == null)
                {
                    _securityGroup = new PortfolioSecurityGroupConnector();
                    AddConnector(_securityGroup);
                }
                return _securityGroup;
            }
        }

        private PortfolioSecurityPairsConnector _securityPairs;
        public PortfolioSecurityPairsConnector SecurityPairs
        {
            get
            {
                if (_securityPairs == null)
                {
                    _securityPairs = new PortfolioSecurityPairsConnector();
                    AddConnector(_securityPairs);
                }
                return _securityPairs;
            }
        }

        private PortfolioTransactionConnector _transaction;
        public PortfolioTransactionConnector Transaction
        {
            get
            {
                if (_transaction == null)
                {
                    _transaction = new PortfolioTransactionConnector();
                    AddConnector(_transaction);
                }
                return _transaction;
            }
        }
    }

    public class OnAddCompeteTestDataFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnAddCompeteTestDataFinishEventArgs(RequestErrorType p_requestError)
            : base(p_requestError)
        {

        }
    }

    /// <summary>
    /// Carries the fetched test user, which is null when the request failed or the server reported
    /// no data.
    /// </summary>
    public class OnGetCompeteTestDataFinishEventArgs : OnConnectFinishEventArgs
    {
        public CompeteTestUserObject CompeteTestUser { get; private set; }

        public OnGetCompeteTestDataFinishEventArgs(RequestErrorType p_requestError, CompeteTestUserObject p_competeTestUser) : base(p_requestError)
        {
            CompeteTestUser = p_competeTestUser;
        }
    }

    public class CompeteTestConnector : CompeteConnector
    {
        public CompeteTestConnector()
            : base()
        {
            // Requests from this connector go to the competeTest endpoint under the base URL.
            _urlEndpoint = "competeTest";
        }

        /// <summary>
        /// Fetches the test user for an email by appending the email to the endpoint path. The
        /// handler runs whether or not the request succeeded and receives the request error as
        /// given.
        /// </summary>
        public void GetCompeteTestData(string p_userEmail, EventHandler<OnGetCompeteTestDataFinishEventArgs> p_callbackFinish)
        {
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.USER_GET, 1, GetBaseURL(false) + "/" + p_userEmail, null, (p_source, p_eventArgs) =>
            {
                CompeteTestUserObject competeTestUser = null;
                if (p_eventArgs.Error == RequestErrorType.NONE)
                {
                    JSONNode responseJSON = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                    // A data value of NO_DATA means there is no stored test user, so the callback
                    // receives a null user together with the request's NONE error.
                    if ((string)responseJSON != "NO_DATA")
                    {
                        competeTestUser = ConvertJSONNodeToCompeteTestUserObject(responseJSON);
                    }
                }
                if (p_callbackFinish != null)
                {
                    p_callbackFinish(null, new OnGetCompeteTestDataFinishEventArgs(p_eventArgs.Error, competeTestUser));
                }
            });
        }

        /// <summary>
        /// Request body for AddCompeteTestData. Its dates are strings already formatted with
        /// FORMAT_DATE, and its flags stay booleans.
        /// </summary>
        internal struct CompeteTestUserProperties
        {
            public string email;
            public string currentDate;
            public string startDate;
            public string latestDate;
            public bool testMode;
            public bool firstPlayAttempt;
        }

        /// <summary>
        /// Posts a test user's dates and flags. The reply body is not read; the handler receives
        /// only the request error.
        /// </summary>
        public void AddCompeteTestData(string p_email, DateTime p_currentDate, DateTime p_startDate, DateTime p_latestDate, bool p_testMode, bool p_firstPlayAttempt, EventHandler<OnAddCompeteTestDataFinishEventArgs> p_callbackFinish)
        {
            CompeteTestUserProperties addProperties = new CompeteTestUserProperties() { email = p_email, currentDate = p_currentDate.ToString(FORMAT_DATE), startDate = p_startDate.ToString(FORMAT_DATE), latestDate = p_latestDate.ToString(FORMAT_DATE), testMode = p_testMode, firstPlayAttempt = p_firstPlayAttempt };
            
            StartRequest(BestHTTP.HTTPMethods.Post, RequestProcessType.PARALLEL, 1, GetBaseURL(false) + "/", addProperties, (p_source, p_eventArgs) =>
            {
                if (p_callbackFinish != null)
                {
                    p_callbackFinish(null, new OnAddCompeteTestDataFinishEventArgs(p_eventArgs.Error));
                }
            });
        }

        /// <summary>
        /// Expects all three dates to parse, and DateTime.Parse throws on a missing or malformed
        /// one. Both flags are read as integers, where 1 means true and any other value means
        /// false.
        /// </summary>
        private CompeteTestUserObject ConvertJSONNodeToCompeteTestUserObject(JSONNode p_node)
        {
            return new CompeteTestUserObject((string)p_node["email"], DateTime.Parse((string)p_node["currentDate"]), DateTime.Parse((string)p_node["startDate"]), DateTime.Parse((string)p_node["latestDate"]), p_node["testMode"].AsInt == 1, p_node["firstPlayAttempt"].AsInt == 1);
        }
    }
}
