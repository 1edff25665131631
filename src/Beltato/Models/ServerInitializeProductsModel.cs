/*
 * Loads subscription products from the server into the injected products bucket through three
 * chained connector calls: all products, then the subscription page ID, then that page's products.
 * Each step runs only if the one before succeeded, and any failure calls onFailed with null. The
 * bucket is cleared and refilled only once the last call succeeds; if the page ID is -1, the
 * request completes without touching the bucket. Stopping also stops the in-app purchase manager
 * refresh.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;
using DBConnectionClasses;
using UnityEngine.Purchasing;

namespace Beltato.Models
{
    public class ServerInitializeProductsModel : ConnectionModel
    {
        private readonly IIAPProductsBucket _productsBucket;
        private readonly IProductConnector _connector;
        
        public ServerInitializeProductsModel(IIAPProductsBucket p_productsBucket, IProductConnector p_connector)
        {
            _productsBucket = p_productsBucket;
            _connector = p_connector;
        }
        
        public override void AInitialize()
        {
        }

        public override void DataRequest(object[] p_params)
        {
            _connector.GetAllProducts((p_sender, p_productsResponse) =>
            {
                // A null response counts as failure, the same as an unsuccessful one.
                if (p_productsResponse != null && p_productsResponse.IsSuccess)
                {
                    _connector.GetSubscriptionPageID((p_subscriptionPageSuccess, p_subscriptionPageID) =>
                    {
                        if (p_subscriptionPageSuccess)
                        {
                            // -1 means no subscription page, so completion is reported with the
                            // bucket left as it was.
                            if (p_subscriptionPageID != -1)
                            {
                                _connector.GetSubscriptionProductsData(p_subscriptionPageID, (p_productsSuccess, p_products) =>
                                {
                                    if (p_productsSuccess)
                                    {
                                        // Clearing only after a successful fetch keeps the old
                                        // products if this call fails.
                                        _productsBucket.Clear();
                                        AddProductsToBucket(p_products);
                                        onUpdate?.Invoke(1);
                                        onCompleted?.Invoke(1, DateTime.Now);
                                    }
                                    else
                                    {
                                        onFailed?.Invoke((object[]) null);
                                    }
                                });
                            }
                            else
                            {
                                onUpdate?.Invoke(1);
                                onCompleted?.Invoke(1, DateTime.Now);
                            }
                            
                        }
                        else
                        {
                            onFailed?.Invoke((object[]) null);
                        }
                    });
                    
                }
                else
                {
                    onFailed?.Invoke((object[]) null);
                }
            });
        }
        
        /// <summary>
        /// Maps each ProductData to a subscription store definition in list order; a null list
        /// throws on Count, and an empty list leaves the bucket empty.
        /// </summary>
        private void AddProductsToBucket(List<ProductData> p_products)
        {
            for (int i = 0; i < p_products.Count; i++)
            {
                // Every entry is typed Subscription, with the product id as its store-independent
                // ID.
                _productsBucket.Add(new IAPConnector.StoreSpecificDefinition()
                {
                    productType = ProductType.Subscription,
                    storeIndependentID = p_products[i].id,
                    subscriptionPeriod = p_products[i].periodType,
                    interval = p_products[i].interval,
                    label = p_products[i].label,
                    localizedPrice = p_products[i].localizedPrice,
                    discount = p_products[i].discount,
                    isoCurrencyCode = p_products[i].isoCurrencyCode
                });
            }
        }
        
        public override void StopDataRequest()
        {
            BeltatoBackend.instance.InAppPurchaseManager.StopRefresh();
            base.StopDataRequest();
        }
    }
}
