/*
 * Wraps the OpenIAB billing plugin for the Google store. The constructor subscribes to OpenIAB's
 * events, and Init stores the game's IIAP callback and product IDs once and starts the plugin.
 * RequestProductListings queries the inventory; the price, ownership and consume methods then read
 * that cached inventory and throw until the query has succeeded. Requesting, Success and
 * ErrorMessage hold the state of the latest query or purchase for callers to poll. Each successful
 * query or purchase hands control back to the IIAP so it can grant and consume goods.
 */
using OnePF;
using System;
using UnityEngine;

namespace OwnPlugin.IAP
{
    public class IAPManager
    {
        string[] skus;
        Inventory inventory;
        /// <summary>
        /// Only OnQueryInventorySucceeded sets this, and nothing resets it, so later
        /// RequestProductListings calls return at once without querying again.
        /// </summary>
        bool listInitialized = false;
        
        public bool Requesting { get; private set; }
        public bool Success { get; private set; }
        public string ErrorMessage { get; private set; }
        public bool BillingSupported { get; private set; }

        IIAP iap;

        public IAPManager()
        {
            BillingSupported = false;
            // Each instance adds its own handlers to the static OpenIAB events.
            EnableIAB();
        }

        public void Init(IIAP iap, string[] skus, string[] storeSkus)
        {
            // Once skus is set, any later Init is ignored, including its callback and IDs.
            if (this.skus == null)
            {
                if (iap == null)
                {
                    // The null check runs before anything is stored, so a call that fails here
                    // leaves the manager uninitialised.
                    throw new ArgumentNullException();
                }

                this.iap = iap;

                this.skus = skus;
                MapSKU(skus, storeSkus);

                // Only the Google store is preferred, and signature verification is skipped.
                OpenIAB.init(new Options
                {
                    prefferedStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE },
                    verifyMode = OptionsVerifyMode.VERIFY_SKIP,
                });
            }
        }

        void MapSKU(string[] skus, string[] storeSkus)
        {
            // skus[i] is mapped to storeSkus[i], so both arrays must line up by index.
            if (skus.Length != storeSkus.Length)
            {
                throw new ArgumentException("skus length must be same as skustores length");
            }

            for (int i = 0; i < skus.Length; i++)
            {
                OpenIAB.mapSku(skus[i], OpenIAB_Android.STORE_GOOGLE, storeSkus[i]);
            }
        }

        void EnableIAB()
        {
            OpenIABEventManager.billingSupportedEvent += OnBillingSupported;

            OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
            OpenIABEventManager.queryInventoryFailedEvent += OnQueryInventoryFailed;

            OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceeded;
            OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;
        }

        public string GetPrice(string sku)
        {
            if (!listInitialized)
            {
                throw new AccessViolationException("Product listings hasn't been initialized");
            }

            return inventory.GetSkuDetails(sku).Price;
        }

        public bool HasPurchase(string sku)
        {
            if (!listInitialized)
            {
                throw new AccessViolationException("Product listings hasn't been initialized");
            }

            return inventory.HasPurchase(sku);
        }

        public void ConsumeProduct(string sku)
        {
            if (!listInitialized)
            {
                throw new AccessViolationException("Product listings hasn't been initialized");
            }

            Purchase p = inventory.GetPurchase(sku);

            if (p != null)
            {
                // The purchase is also erased from the local cache, so a later fulfillment check
                // will not grant it again.
                OpenIAB.consumeProduct(p);
                inventory.ErasePurchase(p.Sku);
            }
        }

        public void PurchaseProduct(string sku)
        {
            StartRequest();
            // The result arrives through OnPurchaseSucceeded or OnPurchaseFailed, which clear
            // Requesting.
            OpenIAB.purchaseProduct(sku, string.Empty);
        }

        public void RequestProductListings()
        {
            if (listInitialized)
            {
                // The inventory is already loaded, so success is reported without contacting the
                // store.
                SetRequestResult(true);
            }
            else
            {
                Debug.Log("Querying inventory...");

                StartRequest();
                OpenIAB.queryInventory(skus);
            }
        }

        #region Requests

        void StartRequest()
        {
            ErrorMessage = string.Empty;
            Success = false;
            Requesting = true;
        }

        void SetRequestResult(bool success)
        {
            // On failure this keeps the message set by the failing handler; ErrorMessage is
            // cleared only on success.
            if (success)
            {
                ErrorMessage = string.Empty;
            }

            Requesting = false;
            Success = success;
        }

        #endregion

        #region Event Handlers

        void OnBillingSupported()
        {
            Log("billingSupportedEvent");

            BillingSupported = true;
        }

        void OnQueryInventorySucceeded(Inventory inven)
        {
            Log("queryInventorySucceededEvent: " + inven);

            inventory = inven;
            listInitialized = true;
            SetRequestResult(true);

            iap.CheckProductFulfillment();
        }

        void OnQueryInventoryFailed(string errorMessage)
        {
            Log("queryInventoryFailedEvent: " + errorMessage);

            ErrorMessage = errorMessage;
            SetRequestResult(false);
        }

        void OnPurchaseSucceeded(Purchase p)
        {
            Log("purchaseSucceededEvent: " + p);

            SkuDetails skuDetails = inventory.GetSkuDetails(p.Sku);

            // A purchase of an ID missing from the queried inventory is neither recorded nor
            // fulfilled, yet the request still counts as successful.
            if (skuDetails != null)
            {
                inventory.AddPurchase(p);
                iap.CheckProductFulfillment();
            }

            SetRequestResult(true);
        }

        void OnPurchaseFailed(int errorCode, string errorMessage)
        {
            Log("purchaseFailedEvent: " + errorMessage);

            ErrorMessage = errorMessage;
            SetRequestResult(false);
        }

        #endregion

        void Log(string msg)
        {
            DateTime now = DateTime.Now;
            // Argument 0 is the message and 1 to 4 are the time parts, giving output such as
            // "09:05:03.042 - billingSupportedEvent".
            Debug.Log(string.Format("{1:D2}:{2:D2}:{3:D2}.{4:D3} - {0}", msg, now.Hour, now.Minute, now.Second, now.Millisecond));
        }
    }
}
