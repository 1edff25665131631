/*
 * Turns JSON nodes from backend replies into pagination objects for portfolios, single securities,
 * security pairs, security groups and positions, for the connector classes that derive from this
 * abstract base. Each converter builds a new object and copies scalar fields. When the node has a
 * perDateData array, the converter also fills a dictionary keyed by the parsed date of each entry.
 * The converters share no state. Only the security converter reads outside its input: it takes the
 * region from the current user held by BeltatoBackend.instance. Several steps use DateTime.Parse,
 * float.Parse or Enum.Parse, so a malformed field throws instead of falling back to a default.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Beltato.Backend.Request;
using SimpleJSON;
using UnityEngine;
using Beltato.Static;

namespace Beltato.Backend.Connector
{
    public abstract class CompeteConnector : BaseBeltatoAPIConnector
    {
        public enum TagType
        {
            COMPETE,
            COMPETE_TEST,
            COMPETE_PREVIEW,
            COMPETE_PRELOAD
        }

        public CompeteConnector() : base()
        {
        }

        /// <summary>
        /// Builds portfolio figures from a node. Each cash and value field is written only when its
        /// key is present, so an absent key leaves the object's default in place instead of
        /// overwriting it.
        /// </summary>
        protected PortfolioModifyPaginationObject ConvertJSONNodeToPortfolioModifyPageData(JSONNode p_node)
        {
            PortfolioModifyPaginationObject portfolioModifyPageData = new PortfolioModifyPaginationObject();
            // The portfolio starts as open, and only a parseable closeDate other than
            // DateTime.MinValue marks it closed below.
            portfolioModifyPageData.isClosed = false;
            
            portfolioModifyPageData.portfolioID = (string)p_node["portfolioID"];

            //BASIC VALUE
            if (p_node.Keys.Contains("cash"))
                portfolioModifyPageData.currentCash = p_node["cash"].AsFloat;
            if (p_node.Keys.Contains("initialCash"))
                portfolioModifyPageData.initialCash = p_node["initialCash"].AsFloat;
            if (p_node.Keys.Contains("unallocatedCash"))
                portfolioModifyPageData.unallocatedCash = p_node["unallocatedCash"].AsFloat;
            if (p_node.Keys.Contains("cumulativeRealizedGain"))
                portfolioModifyPageData.cumulativeRealizedGain = p_node["cumulativeRealizedGain"].AsFloat;
            if (p_node.Keys.Contains("bookValue"))
                portfolioModifyPageData.bookValue = p_node["bookValue"].AsFloat;
            if (p_node.Keys.Contains("totalLong"))
                portfolioModifyPageData.totalLong = p_node["totalLong"].AsFloat;
            if (p_node.Keys.Contains("totalShort"))
                portfolioModifyPageData.totalShort = p_node["totalShort"].AsFloat;
            if (p_node.Keys.Contains("marketCap"))
                portfolioModifyPageData.marketCap = p_node["marketCap"].AsFloat;
            
            DateTime closeDateValue;

            // A missing closeDate and an unparseable one both leave isClosed false. A closeDate
            // that parses to DateTime.MinValue, midnight of year one, also counts as open; any
            // later parsed value sets isClosed true.
            if (p_node.Keys.Contains("closeDate") &&
                DateTime.TryParse((string)p_node["closeDate"], out closeDateValue))
                portfolioModifyPageData.isClosed = closeDateValue != DateTime.MinValue;

            return portfolioModifyPageData;
        }

        /// <summary>
        /// Builds one security's data. Most scalars are copied without a key check, while market,
        /// region and perDateData each have a fallback or a guard.
        /// </summary>
        protected PredefinedSecurityPaginationObject ConvertJSONNodeToEquityPageData(JSONNode p_node)
        {
            PredefinedSecurityPaginationObject securityPageData = new PredefinedSecurityPaginationObject();
            securityPageData.cusip = (string)p_node["cusip"];
            securityPageData.sector = (string)p_node["sector"];
            securityPageData.symbol = (string)p_node["symbol"];
            securityPageData.displayedSymbol = (string) p_node["displayedSymbol"];
            securityPageData.companyName = (string)p_node["companyName"];
            securityPageData.securityColorHex = (string)p_node["securityColor"];
            securityPageData.slope = p_node["slope"].AsFloat;
            securityPageData.correlation = p_node["correlation"].AsFloat;
            securityPageData.accrual = p_node["accrual"].AsFloat;
            securityPageData.bookToMarket = p_node["bookToMarket"].AsFloat;
            securityPageData.earningsToPrice = p_node["earningsToPrice"].AsFloat;
            securityPageData.latestMarketCap = p_node["latestMarketCap"].AsFloat;
            securityPageData.marketCapType = (string)p_node["marketCapType"];
            // When a parse fails, TryParse writes DateTime.MinValue into its out argument. A
            // missing or malformed effective date therefore ends as MinValue instead of throwing,
            // and the initial values here are overwritten either way.
            DateTime effectiveStartDate = DateTime.MinValue;
            DateTime effectiveEndDate = DateTime.MinValue;
            DateTime.TryParse((string)p_node["effectiveStartDate"], out effectiveStartDate);
            DateTime.TryParse((string)p_node["effectiveEndDate"], out effectiveEndDate);
            securityPageData.effectiveStartDate = effectiveStartDate;
            securityPageData.effectiveEndDate = effectiveEndDate;
            // A node with no market value is treated as an equity. Otherwise the name goes through
            // SecurityUtils.SnakeCaseAllCaps first, because Enum.TryParse here compares names
            // case-sensitively and must match a MarketType member exactly.
            if (p_node["market"] == null)
            {
                securityPageData.marketType = MarketType.EQUITY;
            }
            else
            {
                string marketName = SecurityUtils.SnakeCaseAllCaps((string)p_node["market"]);
                MarketType tempMarketType = MarketType.EQUITY;
                if (Enum.TryParse<MarketType>(marketName, out tempMarketType))
                {
                    securityPageData.marketType = tempMarketType;
                }
                else
                {
                    // An unknown market is logged and falls back to EQUITY instead of failing the
                    // whole conversion.
                    Debug.LogError("NO MARKET TYPE FOUND: " + marketName);
                    securityPageData.marketType = MarketType.EQUITY;
                }
            }

            securityPageData.securityType = (string)p_node["type"];

            // The region comes from the region string of UserManager's current user, not from the
            // node, so all securities converted for the same user get the same region.
            // BeltatoBackend.instance.UserManager.User must be set before this runs, and an
            // unmatched region is logged and stored as NA.
            CountryCode countryCode = CountryCode.NA;
            if (Enum.TryParse<CountryCode>(BeltatoBackend.instance.UserManager.User.region, out countryCode))
            {
                securityPageData.region = countryCode;
            }
            else
            {
                Debug.LogError("NO COUNTRY CODE FOUND: " + BeltatoBackend.instance.UserManager.User.region);
                securityPageData.region = CountryCode.NA;
            }

            // Each per-date entry is keyed by its parsed date. DateTime.Parse throws on a missing
            // or malformed date, and Dictionary.Add throws on a second entry with the same date,
            // so one bad entry fails the whole conversion.
            if (p_node.Keys.ToArray().Contains("perDateData"))
            {
                securityPageData.dictDataPerDate = new Dictionary<DateTime, SecurityPaginationObject.PerDateData>();
                for (int i = 0; i < p_node["perDateData"].Count; i++)
                {
                    JSONNode perDateNode = p_node["perDateData"][i];

                    SecurityPaginationObject.PerDateData perDateData = new SecurityPaginationObject.PerDateData();
                    perDateData.stepInPeriod = perDateNode["stepInPeriod"].AsInt;
                    perDateData.cumulativeReturn = perDateNode["cumulativeReturn"].AsFloat;
                    // The payload's risk field fills cumulativeRisk, and further down its
                    // marketValue field fills marketCap, so field names differ between the JSON
                    // and the object.
                    perDateData.cumulativeRisk = perDateNode["risk"].AsFloat;
                    perDateData.sharesOutstanding = perDateNode["sharesOutstanding"].AsFloat;
                    perDateData.adjustedPrice = perDateNode["adjustedPrice"].AsFloat;
                    perDateData.closePrice = perDateNode["closePrice"].AsFloat;
                    perDateData.bookValue = perDateNode["bookValue"].AsFloat;
                    perDateData.marketCap = perDateNode["marketValue"].AsFloat;
                    perDateData.totalEarnings = perDateNode["totalEarnings"].AsFloat;
                    perDateData.totalAssets = perDateNode["totalAssets"].AsFloat;

                    securityPageData.dictDataPerDate.Add(DateTime.Parse((string)perDateNode["date"]), perDateData);
                }
            }

            return securityPageData;
        }

        /// <summary>
        /// Builds a security pair's data. The two CUSIPs are accepted under either naming scheme.
        /// </summary>
        protected EquityPairPaginationObject ConvertJSONNodeToEquityPairPageData(JSONNode p_node)
        {
            EquityPairPaginationObject securityPairDataObject = new EquityPairPaginationObject();


            if (p_node.Keys.Contains("predictorEquityCUSIP"))
            {
                securityPairDataObject.predictorEquityCUSIP = (string)p_node["predictorEquityCUSIP"];
            }
            // The cusip1 and cusip2 checks run after the long-named keys and therefore win when
            // both schemes are present. For example, a node with predictorEquityCUSIP A and cusip1
            // B yields predictor B.
            if (p_node.Keys.Contains("cusip1"))
            {
                securityPairDataObject.predictorEquityCUSIP = (string)p_node["cusip1"];
            }
            if (p_node.Keys.Contains("predictedEquityCUSIP"))
            {
                securityPairDataObject.predictedEquityCUSIP = (string)p_node["predictedEquityCUSIP"];
            }
            if (p_node.Keys.Contains("cusip2"))
            {
                securityPairDataObject.predictedEquityCUSIP = (string)p_node["cusip2"];
            }

            // float.Parse throws when rSquared or reliability is missing or not a number, and it
            // reads the dot as the decimal separator whatever the current culture.
            securityPairDataObject.rSquared = float.Parse((string)p_node["rSquared"], CultureInfo.InvariantCulture);
            securityPairDataObject.reliability = float.Parse((string)p_node["reliability"], CultureInfo.InvariantCulture);

            // The date is parsed once for asOfDate and again for the dictionary key. A repeated
            // date makes Add throw.
            if (p_node.Keys.Contains("perDateData"))
            {
                securityPairDataObject.dictDataPerDate = new Dictionary<DateTime, EquityPairPaginationObject.PerDateData>();

                for (int i = 0; i < p_node["perDateData"].Count; i++)
                {
                    JSONNode perDateNode = p_node["perDateData"][i];

                    EquityPairPaginationObject.PerDateData perDateData = new EquityPairPaginationObject.PerDateData();
                    perDateData.asOfDate = DateTime.Parse((string)perDateNode["date"]);
                    perDateData.stepInPeriod = perDateNode["stepInPeriod"].AsInt;
                    perDateData.sigmaVariance = perDateNode["sigmaVariance"].AsFloat;

                    securityPairDataObject.dictDataPerDate.Add(DateTime.Parse((string)perDateNode["date"]), perDateData);
                }
            }

            return securityPairDataObject;
        }

        /// <summary>
        /// Builds a group's data. creationDate goes through DateTime.Parse, so a missing or
        /// malformed value throws.
        /// </summary>
        protected SecurityGroupPaginationObject ConvertJSONNodeToSecurityGroupPageData(JSONNode p_node)
        {
            SecurityGroupPaginationObject groupPageData = new SecurityGroupPaginationObject();
            groupPageData.groupNumber = (string)p_node["groupNumber"];
            groupPageData.cusip = (string)p_node["cusip"];
            groupPageData.creationDate = DateTime.Parse((string)p_node["creationDate"]);
            groupPageData.slope = p_node["slope"].AsFloat;
            groupPageData.correlation = p_node["correlation"].AsFloat;
            groupPageData.accrual = p_node["accrual"].AsFloat;
            groupPageData.bookToMarket = p_node["bookToMarket"].AsFloat;
            groupPageData.earningsToPrice = p_node["earningsToPrice"].AsFloat;

            // Member CUSIPs are copied from listEquityIDs in array order.
            groupPageData.listSecurityCUSIPs = new List<string>();
            for (int i = 0; i < p_node["listEquityIDs"].Count; i++)
            {
                JSONNode securityCUSIPNode = p_node["listEquityIDs"][i];
                groupPageData.listSecurityCUSIPs.Add((string)securityCUSIPNode);
            }

            if (p_node.Keys.Contains("perDateData"))
            {
                groupPageData.dictDataPerDate = new Dictionary<DateTime, SecurityPaginationObject.PerDateData>();
                for (int i = 0; i < p_node["perDateData"].Count; i++)
                {
                    JSONNode perDateNode = p_node["perDateData"][i];
                    // Entries without a date are skipped before parsing, so they do not throw.
                    // Entries whose date repeats still throw on Add.
                    if (perDateNode["date"] == null)
                        continue;

                    // Only the return, risk, shares, price and market value fields are filled
                    // here. Unlike in the single-security converter, book value, earnings and
                    // assets keep the object's defaults.
                    SecurityPaginationObject.PerDateData perDateData = new SecurityPaginationObject.PerDateData();
                    perDateData.stepInPeriod = perDateNode["stepInPeriod"].AsInt;
                    perDateData.cumulativeReturn = perDateNode["cumulativeReturn"].AsFloat;
                    perDateData.cumulativeRisk = perDateNode["risk"].AsFloat;
                    perDateData.sharesOutstanding = perDateNode["sharesOutstanding"].AsFloat;
                    perDateData.adjustedPrice = perDateNode["adjustedPrice"].AsFloat;
                    perDateData.closePrice = perDateNode["closePrice"].AsFloat;
                    perDateData.marketCap = perDateNode["marketValue"].AsFloat;

                    groupPageData.dictDataPerDate.Add(DateTime.Parse((string)perDateNode["date"]), perDateData);
                }
            }

            return groupPageData;
        }

        /// <summary>
        /// Builds a position's data. portfolioID is optional. creationDate and positionType are
        /// read without a key check and throw if missing or malformed.
        /// </summary>
        protected PositionPaginationObject ConvertJSONNodeToPositionPageData(JSONNode p_node)
        {
            PositionPaginationObject positionPageData = new PositionPaginationObject();
            if (p_node.Keys.Contains("portfolioID"))
            {
                positionPageData.portfolioID = (string)p_node["portfolioID"];
            }

            positionPageData.cusip = (string)p_node["cusip"];
            positionPageData.symbol = (string)p_node["symbol"];
            positionPageData.creationDate = DateTime.Parse((string)p_node["creationDate"]);
            // Enum.Parse is case-sensitive and throws on any name that is not a DirectionType
            // member.
            positionPageData.inceptionPositionType = (DirectionType)Enum.Parse(typeof(DirectionType), (string)p_node["positionType"]);
            // cumulativeReturn is optional. When present, it is parsed with the invariant culture
            // and throws if it is not a number.
            if (p_node["cumulativeReturn"] != null)
            {
                positionPageData.cumulativeReturn = float.Parse((string)p_node["cumulativeReturn"], CultureInfo.InvariantCulture);
            }

            if (p_node.Keys.Contains("perDateData"))
            {
                positionPageData.dictDataPerDate = new Dictionary<DateTime, PositionPaginationObject.PerDateData>();
                for (int i = 0; i < p_node["perDateData"].Count; i++)
                {
                    JSONNode perDateNode = p_node["perDateData"][i];

                    PositionPaginationObject.PerDateData perDateData = new PositionPaginationObject.PerDateData();
                    perDateData.asOfDate = DateTime.Parse((string)perDateNode["date"]);
                    perDateData.stepInPeriod = perDateNode["stepInPeriod"].AsInt;
                    perDateData.cumulativeReturn = perDateNode["cumulativeReturn"].AsFloat;
                    perDateData.cumulativeRisk = perDateNode["risk"].AsFloat;
                    perDateData.unrealizedGain = perDateNode["unrealizedGain"].AsFloat;
                    perDateData.bookValue = perDateNode["bookValue"].AsFloat;
                    perDateData.cumulativeTotalGain = perDateNode["cumulativeTotalGain"].AsFloat;
                    perDateData.positionType = (DirectionType)Enum.Parse(typeof(DirectionType), (string)perDateNode["positionType"]);
                    // Only the exact status string CLOSED marks an entry closed; every other value
                    // counts as open.
                    perDateData.isClosed = perDateNode["status"].Value == "CLOSED";

                    // Unlike the other converters, a repeated date here keeps the first entry and
                    // drops the later ones instead of throwing.
                    if (!positionPageData.dictDataPerDate.ContainsKey(perDateData.asOfDate))
                        positionPageData.dictDataPerDate.Add(perDateData.asOfDate, perDateData);
                }
            }
            else if (p_node.Keys.Contains("unrealizedGain"))
            {
                positionPageData.unrealizedGain = float.Parse((string)p_node["unrealizedGain"], CultureInfo.InvariantCulture);
            }

            return positionPageData;
        }
    }
}
