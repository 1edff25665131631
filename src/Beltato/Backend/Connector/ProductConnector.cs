/*
 * Reads product catalogue and subscription pricing data into ProductData objects.
 * ProductRetrieveData carries one product plus the original HTTPRequest, and
 * AllProductsRetrieveData carries an array. Each public method calls StartRequest with a path
 * under GetBaseURL() and a lambda that parses response.data. GetSubscriptionPageID resolves a
 * subscription page id from the current user's region. GetSubscriptionProductsData takes such a
 * page id and loads that page's priced products. Failures reach the caller as null arguments or a
 * false flag rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Request;
using BestHTTP;
using SimpleJSON;
using UnityEngine;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Extends the request-level args rather than OnConnectFinishEventArgs, so a handler also gets
    /// the HTTPRequest.
    /// </summary>
    public class ProductRetrieveData: OnRequestFinishEventArgs
    {
        public ProductData product;

        public ProductRetrieveData(RequestErrorType p_requestError, HTTPRequest p_request, ProductData p_product) : base(p_requestError, p_request)
        {
            this.product = p_product;
        }
    }
    
    public class AllProductsRetrieveData: OnConnectFinishEventArgs
    {
        public ProductData[] products;

        public AllProductsRetrieveData(RequestErrorType p_requestError, ProductData[] p_product) : base(p_requestError)
        {
            this.products = p_product;
        }
    }
    
    public class ProductConnector : BaseBeltatoAPIConnector, IProductConnector
    {
        public ProductConnector()
        {
            // The endpoint is empty, so paths such as "/products/get/" follow the base URL
            // directly.
            _urlEndpoint = "";
        }

        public void GetProductInfo(string p_productId, EventHandler<ProductRetrieveData> p_callback)
        {
            // Uses PARALLEL with tag 0. The other three methods use REQUIRED with tag 1.
            this.StartRequest(HTTPMethods.Get, RequestProcessType.PARALLEL, 0, GetBaseURL() + "/products/get/" + p_productId, null,
               
                (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    // On error the handler receives null args, not args holding the error, so it
                    // must null-check and cannot tell which error happened.
                    if (p_eventArgs.Error != RequestErrorType.NONE)
                    {
                        p_callback?.Invoke(null, null);
                        return;
                    }

                    JSONNode __data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];

                    // A product is built only when "results" is present and not false. Otherwise
                    // the handler gets null, just as on a request error.
                    if (__data["results"] != false)
                    {
                        ProductData __productData = new ProductData
                        {
                            id = __data["results"]["id"],
                            productName = __data["results"]["productName"],
                            label = __data["results"]["label"],
                            description = __data["results"]["description"],
                            iosStoreId = __data["results"]["iosStoreId"],
                            macStoreId = __data["results"]["macStoreId"],
                            androidStoreId = __data["results"]["androidStoreId"]
                        };

                        // Passes the original request through so the handler can inspect it.
                        p_callback?.Invoke(null, new ProductRetrieveData(p_eventArgs.Error, p_eventArgs.OriginalRequest, __productData));
                        return;
                    }

                    p_callback?.Invoke(null, null);
                });
        }

        public void GetAllProducts(EventHandler<AllProductsRetrieveData> p_callback)
        {
            this.StartRequest(HTTPMethods.Get, RequestProcessType.REQUIRED, 1, GetBaseURL() + "/products/getAll/1", null,
                (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    if (p_eventArgs.Error != RequestErrorType.NONE)
                    {
                        p_callback?.Invoke(null, null);
                        return;
                    }

                    JSONNode __data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                    List<ProductData> __result = new List<ProductData>();
                    // Builds one ProductData per element of the data array, in order.
                    for (int i = 0; i < __data.Count; ++i)
                    {
                        SubscriptionPeriodType v;
                        // The parse ignores case, so "MONTH" and "month" parse the same. On
                        // failure TryParse leaves v at the enum's default value, and the product
                        // is still added with that period after the error is logged.
                        if (!Enum.TryParse((string)__data[i]["period"], true, out v))
                        {
                            Debug.LogError("COULDNT PARSE: " + (string)__data[i]["period"] + " TO SubscriptionPeriodType");
                        }
                        ProductData __productData = new ProductData
                        {
                            id = __data[i]["id"],
                            productName = __data[i]["productName"],
                            label = __data[i]["label"],
                            description = __data[i]["description"],
                            iosStoreId = __data[i]["iosStoreId"],
                            macStoreId = __data[i]["macStoreId"],
                            androidStoreId = __data[i]["androidStoreId"],
                            periodType = v,
                            interval = __data[i]["interval"].AsInt
                        };
                        __result.Add(__productData);
                    }

                    // On success an empty data array yields an empty array, not null.
                    p_callback?.Invoke(null, new AllProductsRetrieveData(p_eventArgs.Error, __result.ToArray()));
                });
        }

        
        public void GetSubscriptionPageID(Action<bool, int> p_callback)
        {
            // Reads the region from the current user through the BeltatoBackend singleton.
            // UserManager.User must therefore be set when this is called, or the access throws
            // before any request starts.
            string u = GetBaseURL() + "/subscriptionPage/region/" + BeltatoBackend.instance.UserManager.User.region;
            this.StartRequest(HTTPMethods.Get, RequestProcessType.REQUIRED, 1, u, null,
                (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    // The error body is still parsed. A data value of "NO_CONTENT_FOUND" is
                    // reported as (true, -1), meaning the call worked but the region has no page.
                    // Any other error gives (false, -1).
                    if (p_eventArgs.Error != RequestErrorType.NONE)
                    {
                        
                        JSONNode __getNoContent = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                        
                        if ((string)__getNoContent == "NO_CONTENT_FOUND")
                        {
                            p_callback?.Invoke(true, -1);
                            return;
                        }
                        else
                        {
                            p_callback?.Invoke(false, -1);
                            return;
                        }
                    }
                    JSONNode __data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                    // On success the page id comes from data.id, so a handler sees (true, id).
                    p_callback?.Invoke(true, __data["id"].AsInt);
                });
        }
        
        public void GetSubscriptionProductsData(int __subscriptionPageID, Action<bool, List<ProductData>> p_callback)
        {
            // For page id 7 the path ends "/productSubscriptionPage/7/windows".
            string u = $"{GetBaseURL()}/productSubscriptionPage/{__subscriptionPageID}/windows";
            this.StartRequest(HTTPMethods.Get, RequestProcessType.REQUIRED, 1, u, null,
                (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    if (p_eventArgs.Error != RequestErrorType.NONE)
                    {
                        // Failure is signalled by false with a null list.
                        p_callback?.Invoke(false, null);
                        return;
                    }
                    JSONNode __data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                    List<ProductData> __result = new List<ProductData>();
                    for (int i = 0; i < __data.Count; i++)
                    {
                        SubscriptionPeriodType v;
                        if (!Enum.TryParse((string)__data[i]["period"], true, out v))
                        {
                            Debug.LogError("COULDNT PARSE: " + (string)__data[i]["period"] + " TO SubscriptionPeriodType");
                        }

                        // Here id comes from product_price_id and label from price_button_text,
                        // not the id and label keys that GetAllProducts reads. The store ids stay
                        // unset.
                        ProductData __productData = new ProductData
                        {
                            id = __data[i]["product_price_id"],
                            productName = __data[i]["productName"],
                            label = __data[i]["price_button_text"],
                            periodType = v,
                            interval = __data[i]["interval"].AsInt,
                            isoCurrencyCode = __data[i]["currency"],
                            localizedPrice = (decimal)__data[i]["full_price"].AsDouble,
                            discount = (decimal)__data[i]["discount"].AsDouble
                        };
                        __result.Add(__productData);
                    }
                    // Unlike GetAllProducts, the result is a List, and success is also flagged
                    // with true.
                    p_callback?.Invoke(true, __result);
                });
        }
    }
}
