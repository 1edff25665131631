/*
 * Records store purchases and lists a user's premium features through the "productsPurchase"
 * endpoint. Both public methods hand StartRequest a URL, HTTP method, body and tag. Each also
 * passes a delegate that builds the result list only when the request error is NONE, parsing
 * response.data as an array and mapping each element with ConvertJsonNodeToProductVO. The caller's
 * handler gets null as sender, the error, and that list, which stays null on failure.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Request;
using BestHTTP;
using SimpleJSON;

namespace Beltato.Backend.Connector
{
    public class PremiumFeaturesConnector : BaseBeltatoAPIConnector
    {
        public enum TagType
        {
            PREMIUM_FEATURE,
        }

        public PremiumFeaturesConnector() : base()
        {
            // Paths below are GetBaseURL() plus a sub-path such as "/buy" or "/check/".
            this._urlEndpoint = "productsPurchase";
        }

        public void AddPurchase(string p_userEmail, string p_productID, 
            string p_storeType, string p_payload, EventHandler<OnAddPurchaseFinishEventArgs> p_callbackFinish)
        {
            // The struct is handed to StartRequest as the request body, and the base connector
            // turns it into the payload.
            ProductBuyParams prdBody = new ProductBuyParams();
            {
                prdBody.email = p_userEmail;
                prdBody.product = p_productID;
                prdBody.storeType = p_storeType;
                prdBody.receiptPayload = p_payload;
            }
            // The tag is PREMIUM_FEATURE cast to int, which is 0 as the enum's first member.
            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 
                (int)TagType.PREMIUM_FEATURE, GetBaseURL() + "/buy", prdBody,
                delegate (object p_source, OnRequestFinishEventArgs p_eventArgs)
                {
                    // Left null on any error, so a handler must check Error before reading the
                    // list.
                    List<PremiumFeatureVO> results = null;

                    if(p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        results = new List<PremiumFeatureVO>();
                        // Expects a body shaped {"response":{"data":[...]}}. An empty array gives
                        // an empty list, not null.
                        JSONNode data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                        for(int i = 0; i < data.Count; i++)
                        {
                            results.Add(ConvertJsonNodeToProductVO(data[i]));
                        }
                    }

                    if(p_callbackFinish != null)
                    {
                        p_callbackFinish(null, new OnAddPurchaseFinishEventArgs(p_eventArgs.Error, results));
                    }

                });
        }

        // a userID can have many product VOs
        public void CheckUserProducts(string p_userEmail, EventHandler<OnCheckFinishEventArgs> p_callbackFinish)
        {
            // The email is appended as the last path segment exactly as passed.
            StartRequest(HTTPMethods.Get, RequestProcessType.REQUIRED, (int)TagType.PREMIUM_FEATURE, GetBaseURL() + "/check/" + p_userEmail, null,
                delegate (object p_source, OnRequestFinishEventArgs p_eventArgs)
                {
                    // Same contract as AddPurchase: null list on error, and a possibly empty list
                    // on success.
                    List<PremiumFeatureVO> results = null;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        results = new List<PremiumFeatureVO>();
                        JSONNode data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                        for(int i = 0; i < data.Count; i++)
                        {
                            results.Add(ConvertJsonNodeToProductVO(data[i]));
                        }
                    }

                    if(p_callbackFinish != null)
                    {
                        p_callbackFinish(null, new OnCheckFinishEventArgs(p_eventArgs.Error, results));
                    }

                });
        }

        /// <summary>
        /// Maps one JSON object. String fields come through SimpleJSON's implicit string
        /// conversion. If expirationDate can't be parsed, DateTime.Parse throws, which stops the
        /// loop in the calling delegate before the handler is reached.
        /// </summary>
        private PremiumFeatureVO ConvertJsonNodeToProductVO(JSONNode p_node)
        {
            PremiumFeatureVO __productVO = new PremiumFeatureVO();
            __productVO.ID = p_node["id"];
            __productVO.relationID = p_node["relationId"];
            __productVO.productID = p_node["productId"];
            __productVO.productName = p_node["productName"];
            __productVO.featureName = p_node["featureName"];
            __productVO.expirationDate = DateTime.Parse(p_node["expirationDate"]);

            return __productVO;
        }

        /// <summary>
        /// Holds the four values AddPurchase sends with the /buy request.
        /// </summary>
        internal struct ProductBuyParams
        {
            public string email;
            public string product;
            public string storeType;
            public string receiptPayload;
        }
    }
}
