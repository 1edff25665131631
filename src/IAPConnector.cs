/*
 * Wraps Unity IAP: Initialize registers each configured product with its per-store IDs, Unity IAP
 * answers asynchronously through the IStoreListener methods, and the results are passed on through
 * the public Action callbacks. The store controller and extension provider are static, so once any
 * instance initializes, every instance counts as initialized and shares the same product list.
 * BuyProduct, GetProduct, GetProductCollection and RestorePurchases require that state and log
 * instead of acting when it is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPConnector : MonoBehaviour, IStoreListener {

    #region MEMBERS

    /// <summary>
    /// Filled in the inspector; each entry becomes one product in Initialize.
    /// </summary>
    public List<StoreSpecificDefinition> products;

    string _data = "active_management_learn_mac_n";
    string old = "pairs_trading_learn_simulate_mac_n";

    /// <summary>
    /// Static and set only in OnInitialized; IsInitialized needs both to be non-null.
    /// </summary>
    private static IStoreController _storeController;
    private static IExtensionProvider _storeExtensionProvider;

    #endregion

    #region CALLBACKS

    /// <summary>
    /// Plain delegate fields, so assigning one replaces any earlier handler; most are checked for
    /// null before use.
    /// </summary>
    public Action onInitializeCallback;
    public Action<InitializationFailureReason> onInitializeFailedCallback;
    public Action<PurchaseEventArgs> onProcessPurchaseCallback;
    public Action<bool> onRestorePurchasesCallback;
    public Action<Product, PurchaseFailureReason> onPurchaseFailedCallback;

    #endregion

    #region INITIALIZATION

    public void Initialize() {
        // The guard skips a second registration when the shared controller already exists.
        if(!IsInitialized())
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            //add all products
            foreach(StoreSpecificDefinition storeSpecificDefinition in products) {
                IDs ids = new IDs();
                // Empty IDs are skipped, so a product can be mapped for some stores and not
                // others.
                if(!string.IsNullOrEmpty(storeSpecificDefinition.appleAppStoreID))
                    ids.Add(storeSpecificDefinition.appleAppStoreID, AppleAppStore.Name);
                if(!string.IsNullOrEmpty(storeSpecificDefinition.macStoreID))
                    ids.Add(storeSpecificDefinition.macStoreID, MacAppStore.Name);
                if(!string.IsNullOrEmpty(storeSpecificDefinition.googlePlayStoreID))
                    ids.Add(storeSpecificDefinition.googlePlayStoreID, GooglePlay.Name);

                builder.AddProduct(storeSpecificDefinition.storeIndependentID, storeSpecificDefinition.productType, ids);
            }
            // Returns at once; Unity IAP later calls OnInitialized or OnInitializeFailed on this
            // object.
            UnityPurchasing.Initialize(this, builder);
        }
    }

    #endregion
        
    #region INITIALIZED CALLBACKS

    public bool IsInitialized() {
        return _storeController != null && _storeExtensionProvider != null;
    }

    /// <summary>
    /// Called by Unity IAP after Initialize succeeds; both objects are stored before the callback
    /// so the callback can already buy or query products.
    /// </summary>
    public void OnInitialized(IStoreController p_controller, IExtensionProvider p_extensions)
    {
        _storeController = p_controller;
        _storeExtensionProvider = p_extensions;

        if(onInitializeCallback != null)
            onInitializeCallback();
    }

    public void OnInitializeFailed(InitializationFailureReason p_error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + p_error);
        if(onInitializeFailedCallback != null) onInitializeFailedCallback(p_error);
    }

    #endregion

    #region PROCESS PURCHASE

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs p_args)
    {
        // Returning Complete tells Unity IAP the purchase is finished once the callback returns,
        // so content must be granted inside onProcessPurchaseCallback; it is not delivered again
        // as pending.
        if(onProcessPurchaseCallback != null) onProcessPurchaseCallback(p_args); 
        return PurchaseProcessingResult.Complete;
    }

    #endregion

    #region PURCHASE CALLBACKS

    public void OnPurchaseFailed(Product p_product, PurchaseFailureReason p_failureReason)
    {
        onPurchaseFailedCallback?.Invoke(p_product, p_failureReason);
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", p_product.definition.storeSpecificId, p_failureReason));
    }

    #endregion

    #region REFRESH RECEIPT

    public void RefreshAppleAppStoreReceipt(Action<string> p_successCallback, Action p_errorCallback) {
        if (IsInitialized()) {
            Debug.LogWarning("Error! This method works on Apple's platforms only!");
            return;
        }
        Debug.LogWarning("Error! IAP Connector is not initialized!");
	}	

    #endregion

    #region VALIDATE RECEIPT

    public AppleReceipt ValidateReceiptAsAppleReceipt(string p_productReceipt) {
        return null;
	}

    public GooglePlayReceipt ValidateReceiptAsGooglePlayReceipt(string p_productReceipt) {
        return null;
	}

	protected IPurchaseReceipt[] ValidateReceipt(string p_productReceipt) {
        return null;
	}

    #endregion

    #region BUY PRODUCT

    public void BuyProduct(string p_productID) {
        try {
            if(IsInitialized()) {
                // WithID returns null for an unknown ID, which falls into the failure branch
                // below.
                Product product = _storeController.products.WithID(p_productID);
                if (product != null && product.availableToPurchase) {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    _storeController.InitiatePurchase(product);
                } else {
                    Debug.Log("BuyProduct: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    // The product argument is null here and in the exception path, so failure
                    // handlers must not dereference it.
                    onPurchaseFailedCallback?.Invoke(null, PurchaseFailureReason.ProductUnavailable);
                }
            } else {
                // Unlike the other failures, this path calls no callback, so a caller waiting on
                // one gets nothing.
                Debug.Log("BuyProduct FAIL. Not initialized.");
            }
        } catch (Exception e) {
            onPurchaseFailedCallback?.Invoke(null, PurchaseFailureReason.Unknown);
            Debug.Log("BuyProduct: FAIL. Exception during purchase. " + e);
        }
        
    }

    #endregion

    #region GET PRODUCT

    public Product GetProduct(string p_productID) {
        if (IsInitialized()) {
            // Null both for an unknown ID and, below, when not initialized.
            return _storeController.products.WithID(p_productID);
        }
        Debug.LogWarning("Error! IAP Connector is not initialized!");
        return null;
    }

    public ProductCollection GetProductCollection() {
        if (IsInitialized()) {
            return _storeController.products;
        }
        Debug.LogWarning("Error! IAP Connector is not initialized!");
        return null;
    }

    #endregion
    
    #region RESTORE PRODUCT

    /// <summary>
    /// Protected, so only this class or a subclass can start a restore; the outcome arrives through
    /// onRestorePurchasesCallback.
    /// </summary>
    protected void RestorePurchases() {
        if (IsInitialized() == false) {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            if(onRestorePurchasesCallback != null) onRestorePurchasesCallback(false);
            return;
        }

        // Restoring is only attempted on iOS and macOS players through the Apple extension; every
        // other platform reports false at once.
        if (Application.platform == RuntimePlatform.IPhonePlayer
            || Application.platform == RuntimePlatform.OSXPlayer) {
            var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();
            Debug.Log("RestorePurchases started ...");
            // The handler logs p_result and then reports true to onRestorePurchasesCallback.
            apple.RestoreTransactions((bool p_result) => {
                Debug.Log("RestorePurchases continuing: " + p_result +". If no further messages, no purchases available to restore.");
                if(onRestorePurchasesCallback != null) onRestorePurchasesCallback(true);
            });
        } else {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            if(onRestorePurchasesCallback != null) onRestorePurchasesCallback(false);
        }
    }   

    #endregion

    #region CLASS DEFINITIONS

    public enum StoreType
    {
        APPLE_APP_STORE,
        GOOGLE_PLAY_STORE
    }
    
    /// <summary>
    /// Serializable so the products list can be edited in the Unity inspector.
    /// </summary>
    [Serializable]
    public class StoreSpecificDefinition {

        public ProductType productType;
        /// <summary>
        /// Key passed to AddProduct; WithID in BuyProduct and GetProduct can find the product by
        /// it.
        /// </summary>
        public string storeIndependentID;

        public string appleAppStoreID;
        public string macStoreID;
        public string googlePlayStoreID;
        public string windowsStoreID;

        public string localizedTitle;
        public string localizedDescription;
        public string localizedPriceString;
        public decimal localizedPrice;
        public string isoCurrencyCode;
        public SubscriptionPeriodType subscriptionPeriod;
        public int interval;
        public string label;
        public decimal discount;
    }

    #endregion
}
