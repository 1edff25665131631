/*
 * ProductData holds one product's iOS, Mac and Android store IDs, its billing period and interval,
 * and its price, discount and currency code; IProductConnector answers through callbacks, and
 * GetSubscriptionPageID yields the int that GetSubscriptionProductsData takes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;

namespace Beltato.Backend.Connector
{
    public struct ProductData
    {
       public string id;
       public string productName;
       public string label;
       public string description;

       public string iosStoreId;
       public string macStoreId;
       public string androidStoreId;

       public SubscriptionPeriodType periodType;
       public int interval;

       /// <summary>
       /// decimal keeps currency amounts exact in base ten, whereas float would round values such
       /// as 0.1.
       /// </summary>
       public decimal localizedPrice;
       public decimal discount;
       public string isoCurrencyCode;
    }

    public interface IProductConnector
    {
       void GetAllProducts(EventHandler<AllProductsRetrieveData> p_callback);
       void GetProductInfo(string p_productId, EventHandler<ProductRetrieveData> p_callback);
       void GetSubscriptionPageID(Action<bool, int> p_callback);
       void GetSubscriptionProductsData(int __subscriptionPageID, Action<bool, List<ProductData>> p_callback);
    }
}
