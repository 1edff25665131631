/*
 * Ties in-app purchasing to the backend. Product definitions and metadata live in the
 * IAPConnector, premium features come from BeltatoModel.PremiumFeatures, and each competition
 * strategy maps to the feature that unlocks it. A purchase runs BuyProduct, then the connector's
 * success or duplicate-transaction callback, then HandleSuccessfullProductPurchase. That method
 * reads the store receipt, saves it to the server, updates content lock status and the user
 * subscription, and only then answers the caller. Product setup goes the other way:
 * InitIAPProducts fills the connector's definitions, and InitIAP registers
 * IAP_OnInitializeCallback so store titles, prices and currency are copied into them once the
 * connector is ready.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Beltato.Backend.Connector;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Beltato.Backend.Internal
{
    public class IAPManager: IPremiumFeaturesController, IInAppPurchaseController, IIAPProductsProvider, IDataStructProvider<IAPConnector.StoreSpecificDefinition>
    {
        IAPConnector _iapConnector; 
        ProductConnector _productConnector;
        #region Data Connectivity
        
        #region Compete_Feature

        /// <summary>
        /// Builds a new dictionary on every read. It maps each competition strategy to the premium
        /// feature that unlocks it plus a second name; a strategy without an entry counts as
        /// unlocked in IsPremiumFeatureEnabled.
        /// </summary>
        private Dictionary<StrategyType, CompeteFeatureProduct> _dictCompeteFeatures
        {
            get
            {
                var dict = new Dictionary<StrategyType, CompeteFeatureProduct>();
                dict.Add(StrategyType.AD_HOC, new CompeteFeatureProduct("APPLY_AD_HOC", ""));
                dict.Add(StrategyType.MOMENTUM, new CompeteFeatureProduct("COMPETE_MOMENTUM", "momentum_learn_simulate"));
                dict.Add(StrategyType.ACCRUAL, new CompeteFeatureProduct("COMPETE_ACCRUAL", "accrual_learn_simulate"));
                dict.Add(StrategyType.PAIRS_TRADING, new CompeteFeatureProduct("COMPETE_PAIRS_TRADING", "pairs_trading_learn_simulate"));
                dict.Add(StrategyType.VALUE_INVESTING, new CompeteFeatureProduct("COMPETE_VALUE_INVESTING", "value_investing_learn_simulate"));
                return dict;
            }
        }

#endregion

        /// <summary>
        /// Read from BeltatoModel.PremiumFeatures on each access; IsPremiumFeatureEnabled(string)
        /// looks the lowercased feature up in it.
        /// </summary>
        public List<string> listPremiumFeatures => BeltatoModel.PremiumFeatures.GetPremiumFeaturesList();

        /// <summary>
        /// A read-only wrapper over the connector's current list; if InitIAPProducts later assigns
        /// a new list, earlier wrappers still show the old one.
        /// </summary>
        public ReadOnlyCollection<IAPConnector.StoreSpecificDefinition> products => _iapConnector.products.AsReadOnly();

        public IAPManager(IAPConnector p_inAppPurchaseConnector)
        {
            _iapConnector = p_inAppPurchaseConnector;
        }

        public bool Initialize(ProductData[] p_products)
        {
            return true;

        }

        public void GetProductData(string p_productId, Action<ProductData?> p_succesCallback)
        {
        }

        public void AbortProductRequests()
        {
            _productConnector.AbortAllRequests();
        }

        /// <summary>
        /// Logs and shows an error popup when the connector is not ready, so BuyProduct shows the
        /// popup before failing with OnBuyProductFinish(false).
        /// </summary>
        public bool Initialized()
        {
            if (IsConnectorInitialized())
                return true;
            
            Debug.LogError("IAP NOT INITIALIZED");
            Static.Popup.ErrorPopup.Instance.Show("Could not load products from the server. Try again in a few seconds.");
            return false;
        }

        public bool IsConnectorInitialized()
        {
            // False when no connector was given as well as when it reports not initialized.
            return _iapConnector != null && _iapConnector.IsInitialized();
        }

        public void BuyProduct( string p_userEmail, string p_productId, EventHandler<OnBuyProductFinish> p_callbackFinish)
        {
            if (Initialized())
            {
                // Assigns both connector callbacks for this purchase, replacing those of any
                // earlier call, so the handlers capture this call's user, product id and
                // p_callbackFinish.
                _iapConnector.onProcessPurchaseCallback = (PurchaseEventArgs p_eventArgs) =>
                {
                    HandleSuccessfullProductPurchase(p_userEmail,
                        p_productId,
                        p_eventArgs.purchasedProduct,
                        p_callbackFinish);
                };
                // Any other failure reason, or a duplicate with no product object, finishes with
                // OnBuyProductFinish(false).
                _iapConnector.onPurchaseFailedCallback = (p_product,p_purchaseFailureReason) =>
                {
                    
                    //If the reason we arrive here is because the product was already purchased we do treat it like a success case
                    if (p_purchaseFailureReason == PurchaseFailureReason.DuplicateTransaction && p_product != null) 
                        HandleSuccessfullProductPurchase(p_userEmail,
                                                         p_productId,
                                                         p_product,
                                                         p_callbackFinish);
                    else
                        p_callbackFinish?.Invoke(null, new OnBuyProductFinish(false));
                };
                _iapConnector.BuyProduct(p_productId);
            }
            else
                p_callbackFinish?.Invoke(null, new OnBuyProductFinish(false));
        }
        
#region Premium_Features        
        
        public void StartRefresh(string p_userEmail, Action<float> p_callbackProgress, Action p_callbackFinish, Action p_callbackFail)
        {
            BeltatoModel.PremiumFeatures.StartPremiumFeaturesRefresh(p_userEmail,
                p_callbackProgress,
                p_callbackFinish,
                p_callbackFail);
        }

        public void StopRefresh()
        {
            BeltatoModel.PremiumFeatures.StopPremiumFeaturesRefresh();
        }
        
        public void CacheLocalValidatedPremiumFeatures(string p_userEmail, Action p_callbackFinish)
        {
            BeltatoModel.PremiumFeatures.CacheValidatedLocalPremiumFeatures(p_userEmail, p_callbackFinish);
        }
        
        public void ClearPremiumFeatures()
        {
            BeltatoModel.PremiumFeatures.ClearCache();
        }
#endregion       

        public bool IsPremiumFeatureEnabled(StrategyType p_strategyType)
        {
            CompeteFeatureProduct? competeFeatureProducts;
            // The found feature is discarded; only the yes/no answer is returned.
            return IsPremiumFeatureEnabled(p_strategyType, out competeFeatureProducts);
        }

        public bool IsPremiumFeatureEnabled(StrategyType p_strategyType, out CompeteFeatureProduct? out_competeFeature)
        {
            CompeteFeatureProduct? competeFeatureProducts = GetCompeteFeatureFromStrategyType(p_strategyType);
            out_competeFeature = competeFeatureProducts;
            // No table entry means no feature is required, so the strategy is enabled.
            if (!competeFeatureProducts.HasValue)
                return true;
            return IsPremiumFeatureEnabled(competeFeatureProducts.Value.feature);
        }

        private CompeteFeatureProduct? GetCompeteFeatureFromStrategyType(StrategyType p_type)
        {
            CompeteFeatureProduct competeFeatureProduct;
            if (_dictCompeteFeatures.TryGetValue(p_type, out competeFeatureProduct))
                return competeFeatureProduct;
            return null;
        }
        public bool IsAnyCompeteFeatureEnabled()
        {
            foreach (var strategy in _dictCompeteFeatures.Keys)
            {
                // AD_HOC is left out, so only the four strategies MOMENTUM, ACCRUAL, PAIRS_TRADING
                // and VALUE_INVESTING can make this true.
                if (strategy != StrategyType.AD_HOC)
                    if (IsPremiumFeatureEnabled(strategy))
                        return true;
            }

            return false;
        }
        
        public bool IsPremiumFeatureEnabled(string p_requiredFeature)
        {
            string requiredFeature = p_requiredFeature.ToLower();
            // The "null" check uses the original text, so only exactly "null" counts as always
            // enabled. Any other name is enabled when its lowercase form is in
            // listPremiumFeatures. Example: "COMPETE_MOMENTUM" is looked up as "compete_momentum".
            return p_requiredFeature == "null" ||  listPremiumFeatures.Contains(requiredFeature);
        }

        #endregion Data Connectivity

        public bool  ProductHasMetadata(string p_storeIndependentId)
        {
            // We directly request to Unity because its the easy way to see if a product exists on unity store, 
            //identified by an ProductID and is linked to the given store.
            var product = _iapConnector.GetProduct(p_storeIndependentId);
            
            return product != null;
        }

        public string GetProductLocalizedPrice(string p_storeIndependentID)
        {
            // Three outcomes: null with no connector, an empty string when the store has no such
            // product, and otherwise the store's localized price text.
            if (_iapConnector == null)
                return null;
            
            if (_iapConnector.GetProduct(p_storeIndependentID) == null)
                return string.Empty;
            
            return _iapConnector.GetProduct(p_storeIndependentID).metadata.localizedPriceString;
        }

        private void InitIAPProducts(ProductData[] p_data)
        {
            Debug.Log("InitiIAPProducts");
            // Each call starts a new list, dropping earlier definitions.
            _iapConnector.products = new List<IAPConnector.StoreSpecificDefinition>();
            for (int i = 0; i < p_data.Length; i++)
            {
                var product = new IAPConnector.StoreSpecificDefinition();
                product.storeIndependentID = p_data[i].productName;
                // Every definition is registered as NonConsumable, whatever its period type or
                // interval.
                product.productType = global::UnityEngine.Purchasing.ProductType.NonConsumable;
                product.googlePlayStoreID = p_data[i].androidStoreId;
                product.appleAppStoreID = p_data[i].iosStoreId;
                product.macStoreID = p_data[i].macStoreId;
                product.subscriptionPeriod = p_data[i].periodType;
                product.interval = p_data[i].interval;
                product.label = p_data[i].label;

                // A definition is added only if no existing one matches it under CompareStoreData,
                // so the first of two clashing entries wins.
                if (_iapConnector.products.Find(p => CompareStoreData(p, product)) == null)
                {
                    _iapConnector.products.Add(product);
                }
            }
        }

        private bool CompareStoreData(IAPConnector.StoreSpecificDefinition p1, IAPConnector.StoreSpecificDefinition p2)
        {
            // Any single matching ID counts. Example: two products with different names but the
            // same Google Play ID are treated as one, and the clash is logged.
            var equal = p1.storeIndependentID == p2.storeIndependentID ||
                   p1.appleAppStoreID == p2.appleAppStoreID ||
                   p1.googlePlayStoreID == p2.googlePlayStoreID ||
                   p1.macStoreID == p2.macStoreID;
            if (equal)
            {
                Debug.LogError("DUPLICATED PRODUCTS:" + p1.storeIndependentID + " = " + p2.storeIndependentID);
            }

            return equal;
        }

        private void InitIAP()
        {
            // The callback is set before Initialize so it is in place when the connector reports
            // readiness.
            _iapConnector.onInitializeCallback = IAP_OnInitializeCallback;
            _iapConnector.Initialize();
        }

        private void PopulateProductsMetadata()
        {
            for (int i = 0; i < _iapConnector.products.Count; i++)
            {
                var lowLvlProduct = _iapConnector.products[i];
                var product = _iapConnector.GetProduct(lowLvlProduct.storeIndependentID);
                // Stops at the first product the store does not know, so it and every later
                // definition keep no localized metadata.
                if (product == null)
                {
                    return;
                }

                lowLvlProduct.localizedTitle = product.metadata.localizedTitle;
                lowLvlProduct.localizedDescription = product.metadata.localizedDescription;
                lowLvlProduct.localizedPriceString = product.metadata.localizedPriceString;
                lowLvlProduct.localizedPrice = product.metadata.localizedPrice;
                lowLvlProduct.isoCurrencyCode = product.metadata.isoCurrencyCode;
                _iapConnector.products[i] = lowLvlProduct;
            }
        }

        private void HandleSuccessfullProductPurchase(string p_userEmail , string p_productId, Product p_product,
                                                      EventHandler<OnBuyProductFinish> p_callbackFinish)
        {
            // The receipt's Store field decides how the purchase data is read and which short
            // store name is sent to the server.
            var json = SimpleJSON.JSON.Parse(p_product.receipt);
            string store = (string) json["Store"];
            string purchaseData = string.Empty;

            switch (store)
            {
                case "GooglePlay":
                    store = "google";
                    // For Google Play the backslashes are removed, the Payload is parsed again,
                    // and purchaseToken is taken from it.
                    json = SimpleJSON.JSON.Parse(p_product.receipt.Replace("\\", ""));
                    var str = SimpleJSON.JSON.Parse(json["Payload"].ToString());
                    purchaseData = str["purchaseToken"];
                    break;
                case "AppleAppStore":
                    store = "apple";
                    // Apple and Mac receipts send the Payload itself as purchase data.
                    purchaseData = (string) json["Payload"];
                    break;
                case "MacAppStore":
                    store = "mac";
                    purchaseData = (string) json["Payload"];
                    break;
                default:
                    // Any other store throws here, before anything is saved and without calling
                    // p_callbackFinish.
                    throw new ArgumentOutOfRangeException("Unknown Store Type");

            }


            //Firts Save the Purchased product to server
            BeltatoModel.PremiumFeatures.SavePurchasedProduct(p_userEmail, p_productId, store, purchaseData, (sender, productPurchase) =>
            {           
                //Update the status of all the allowed content for this user
                BeltatoBackend.instance.TOCDataService.UpdateTOCElementsLockStatus();                

                //Update the user subscription
                BeltatoBackend.instance.UserManager.UpdateCurrentUserSubscription((bool p_success) =>
                {                    
                    // The caller gets the save call's sender and result; the subscription update's
                    // p_success is not passed on, and this runs only inside that update's
                    // callback.
                    p_callbackFinish?.Invoke(sender, productPurchase);
                });
                        
            });
            
        }

        void IAP_OnInitializeCallback ()
        {
            // Runs once the connector reports initialization, which is when store metadata can be
            // copied into the definitions.
            PopulateProductsMetadata(); 
        }
    }
}
