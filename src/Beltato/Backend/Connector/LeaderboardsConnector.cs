/*
 * Queries the rank endpoint for two things: one user's rank in a region and the full leaderboard
 * for a region or group and a period. Each request's callback parses response.data with private
 * converters into LeaderboardUserRank or LeaderboardMember objects. A member is assembled from
 * several parts: profile fields, a portfolio block under additionalInfo, a benchmark block and
 * nine ranked metrics. The two event-args classes carry the parsed results together with the
 * request error code.
 */
using Beltato.Backend.Request;
using SimpleJSON;
using System;
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Pairs a request error code with the parsed user rank.
    /// </summary>
    public class OnGetUserRankOnLeaderboardFinishEventArgs : OnConnectFinishEventArgs
    {
        public LeaderboardUserRank LeaderboardUserRank { get; private set; }

        public OnGetUserRankOnLeaderboardFinishEventArgs(RequestErrorType p_requestError, LeaderboardUserRank p_leaderboardUserRank) : base(p_requestError)
        {
            this.LeaderboardUserRank = p_leaderboardUserRank;
        }
    }

    /// <summary>
    /// Pairs a request error code with the parsed list of leaderboard members.
    /// </summary>
    public class OnGetLeaderboardsFinishEventArgs : OnConnectFinishEventArgs
    {
        public List<LeaderboardMember> ListLeaderboardMembers { get; private set; }

        public OnGetLeaderboardsFinishEventArgs(RequestErrorType p_requestError, List<LeaderboardMember> p_listLeaderboardMember) : base(p_requestError)
        {
            ListLeaderboardMembers = p_listLeaderboardMember;
        }
    }

    public class LeaderboardsConnector : BaseBeltatoAPIConnector
    {
        public enum TagType
        {
            LEADERBOARD
        }

        public LeaderboardsConnector() : base() 
        {
            _urlEndpoint = "rank";
        }

        /// <summary>
        /// The URL is base/userRank/{email}/{region}. The callback receives only the rank, which is
        /// null when the request failed; no error code is passed.
        /// </summary>
        public void GetUserRank(string p_userEmail, string p_region, Action<LeaderboardUserRank> p_callbackFinish)
        {
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, GetBaseURL(false) + "/userRank/" + p_userEmail + "/" + p_region, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                LeaderboardUserRank userRank = null;
                if(p_eventArgs.Error == RequestErrorType.None)
                {
                    // The rank data sits at response.data in the reply.
                    userRank = ConvertJsonNodeToLeaderboardUserRank(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                }

                p_callbackFinish?.Invoke(userRank);
            });
        }
        
        /// <summary>
        /// Uses the USER_GET process type, where the user rank request uses PARALLEL. The member
        /// list is empty rather than null on error, and the error code travels in the event args.
        /// </summary>
        public void Get(string p_regionOrGroup, string p_leaderboardsPeriod, EventHandler<OnGetLeaderboardsFinishEventArgs> p_callbackFinish)
        {
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.USER_GET, 0, GetBaseURL(false) + "/leaderboard/" + p_regionOrGroup + "/" + p_leaderboardsPeriod, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                List<LeaderboardMember> listLeaderboardMembers = new List<LeaderboardMember>();

                if(p_eventArgs.Error == RequestErrorType.None)
                {
                    JSONNode leaderboardUsersNode = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                    
                    // Members are added in the order the reply lists them.
                    for(int i = 0; i < leaderboardUsersNode.Count; i++)
                    {
                        listLeaderboardMembers.Add(ConvertJSONNodeToLeaderboardMember(leaderboardUsersNode[i]));
                    }
                }

                p_callbackFinish?.Invoke(null, new OnGetLeaderboardsFinishEventArgs(p_eventArgs.Error, listLeaderboardMembers));
            });
        }

        /// <summary>
        /// The reply's keys differ from the field names here: todayBeltatoNumber feeds
        /// beltatoNumber, userRank feeds rank and lastRank feeds totalUsersAmount.
        /// </summary>
        LeaderboardUserRank ConvertJsonNodeToLeaderboardUserRank(JSONNode p_jsonData)
        {
            return new LeaderboardUserRank()
            {
                beltatoNumber = p_jsonData["todayBeltatoNumber"].AsFloat,
                lastWeekBeltatoNumber = p_jsonData["lastWeekBeltatoNumber"].AsFloat,
                lastYearBeltatoNumber = p_jsonData["lastMonthBeltatoNumber"].AsFloat,
                rank = p_jsonData["userRank"].AsInt,
                totalUsersAmount = p_jsonData["lastRank"].AsInt
            };
        }
        

        /// <summary>
        /// Builds a member from one leaderboard node in this order: profile fields, portfolio data,
        /// benchmark data, then nine metric entries keyed by LeaderboardValue. Dictionary.Add
        /// throws on a repeated key, so each LeaderboardValue may appear only once below.
        /// </summary>
        LeaderboardMember ConvertJSONNodeToLeaderboardMember(JSONNode p_node)
        {
            LeaderboardMember newLeaderboardMember = new LeaderboardMember()
            {
                dictLeaderboardsValues = new Dictionary<LeaderboardValue, LeaderboardMemberValue>()
            };

            newLeaderboardMember.SetLeaderboardMemberInfo(ConvertJSONNodeToLeaderboardMemberInfo(p_node));

            newLeaderboardMember.SetLeaderboardPortfolioData(ConvertJSONNodeToLeaderboardPortfolioData(p_node));

            newLeaderboardMember.SetLeaderboardBenchmarkData(ConvertJSONNodeToLeaderboardBenchmarkData(p_node));

            // Each metric node is an object with value, ranking and percentile; for example,
            // beltato:{value:1.2,ranking:5,percentile:0.9} gives value 1.2, rank 5 and percentile
            // 0.9.
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.BeltatoNumber, ConvertJsonNodeToLeaderboardMemberValue(p_node["beltato"]));
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.Alpha, ConvertJsonNodeToLeaderboardMemberValue(p_node["alpha"]));
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.Beta, ConvertJsonNodeToLeaderboardMemberValue(p_node["beta"]));
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.Risk, ConvertJsonNodeToLeaderboardMemberValue(p_node["risk"]));
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.Return, ConvertJsonNodeToLeaderboardMemberValue(p_node["return"]));
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.SharpeRatio, ConvertJsonNodeToLeaderboardMemberValue(p_node["sharperatio"]));
            // JSON keys are case-sensitive, so this key must stay upper case MRAP, while the
            // neighbouring keys are lower or camel case.
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.MRAP, ConvertJsonNodeToLeaderboardMemberValue(p_node["MRAP"]));
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.Gain, ConvertJsonNodeToLeaderboardMemberValue(p_node["gain"]));
            newLeaderboardMember.dictLeaderboardsValues.Add(LeaderboardValue.AveragePeriodicReturn, ConvertJsonNodeToLeaderboardMemberValue(p_node["averagePeriodicReturn"]));

            return newLeaderboardMember;
        }

        LeaderboardMemberInfo ConvertJSONNodeToLeaderboardMemberInfo(JSONNode p_node)
        {
           // Each string field takes the node's value through SimpleJSON's implicit string
           // conversion.
           return new LeaderboardMemberInfo()
            {
                email = p_node["email"],
                name = p_node["name"],
                bio = p_node["bio"],
                userGroup = p_node["userGroup"],
                userGroupName = p_node["userGroupName"],
                contactEmail = p_node["contactEmail"]
            };
        }

        LeaderboardPortfolioData ConvertJSONNodeToLeaderboardPortfolioData(JSONNode p_node)
        {
            // The portfolio figures are read from the nested additionalInfo object, where the cash
            // key fills currentCash.
            return new LeaderboardPortfolioData()
            {
                initialCash = p_node["additionalInfo"]["initialCash"].AsFloat,
                currentCash = p_node["additionalInfo"]["cash"].AsFloat,
                marketCap = p_node["additionalInfo"]["marketCap"].AsFloat,
                totalBookValue = p_node["additionalInfo"]["totalBookValue"].AsFloat
            };
        }

        LeaderboardBenchmarkData ConvertJSONNodeToLeaderboardBenchmarkData(JSONNode p_node)
        {
            // The benchmark figures come from the nested benchmark object, read as floats.
            return new LeaderboardBenchmarkData()
            {
                risk = p_node["benchmark"]["risk"].AsFloat,
                cumulativeReturn = p_node["benchmark"]["cumulativeReturn"].AsFloat,
                averagePeriodicReturn = p_node["benchmark"]["averagePeriodicReturn"].AsFloat,
                sharpeRatio = p_node["benchmark"]["sharpeRatio"].AsFloat
            };
        }

        LeaderboardMemberValue ConvertJsonNodeToLeaderboardMemberValue(JSONNode p_node)
        {
            // The ranking key fills rank as an int, while value and percentile are floats.
            return new LeaderboardMemberValue()
            {
                value = p_node["value"].AsFloat,
                rank = p_node["ranking"].AsInt,
                percentile = p_node["percentile"].AsFloat
            };
        }
    }
}
