// Stand-in for the OpenIAB Unity plugin (OnePF): a local store that supports billing, lists SKUs, takes no payment (every purchase fails) and holds only purchases a test puts there.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OnePF {
	public enum OptionsVerifyMode { VERIFY_SKIP }

	public class Options {
		public string[] prefferedStoreNames;
		public OptionsVerifyMode verifyMode;
	}

	public static class OpenIAB_Android {
		public const string STORE_GOOGLE = "com.google.play";
	}

	public static class OpenIAB {
		internal const string PlaceholderPrice = "$0.99";
		static bool initialized;
		static readonly Dictionary<string, string> storeSkus = new Dictionary<string, string>();
		static readonly List<string> held = new List<string>();

		/// <summary>
		/// Options are ignored and billing is reported supported at once, with no store connection,
		/// unlike the plugin, which connects to a store first.
		/// </summary>
		public static void init(Options options) {
			initialized = true;
			OpenIABEventManager.RaiseBillingSupported();
		}

		public static void mapSku(string sku, string storeName, string storeSku) {
			if (string.IsNullOrEmpty(sku) || string.IsNullOrEmpty(storeName) || string.IsNullOrEmpty(storeSku)) throw new ArgumentException("sku, storeName and storeSku must not be empty");
			if (storeName == OpenIAB_Android.STORE_GOOGLE) storeSkus[sku] = storeSku;
		}

		public static void queryInventory(string[] skus) {
			if (!initialized) { OpenIABEventManager.RaiseQueryInventoryFailed("Billing service is not initialized"); return; }
			var inventory = new Inventory();
			// Every SKU, asked for or held, gets the same placeholder price here, where the plugin
			// reports the store's own details.
			foreach (var sku in (skus ?? new string[0]).Concat(held).Distinct()) inventory.AddSkuDetails(new SkuDetails(sku, PlaceholderPrice));
			foreach (var sku in held) inventory.AddPurchase(new Purchase(sku));
			OpenIABEventManager.RaiseQueryInventorySucceeded(inventory);
		}

		public static void purchaseProduct(string sku, string developerPayload = "") {
			if (!initialized) OpenIABEventManager.RaisePurchaseFailed(-1008, "Billing service is not initialized");
			else if (held.Contains(sku)) OpenIABEventManager.RaisePurchaseFailed(7, "Item already owned: " + sku);
			else OpenIABEventManager.RaisePurchaseFailed(-1005, "Not paid: this store takes no payment (" + StoreSku(sku) + ")");
		}

		/// <summary>
		/// Removes the SKU from the held list without raising any event, whereas the plugin reports
		/// consumption through its event manager.
		/// </summary>
		public static void consumeProduct(Purchase purchase) {
			if (purchase != null) held.Remove(purchase.Sku);
		}

		internal static void HoldPurchaseForTest(string sku) {
			if (!held.Contains(sku)) held.Add(sku);
		}

		internal static void ResetForTest() {
			initialized = false;
			storeSkus.Clear();
			held.Clear();
			OpenIABEventManager.ClearForTest();
		}

		static string StoreSku(string sku) {
			string s;
			return sku != null && storeSkus.TryGetValue(sku, out s) ? s : sku;
		}
	}

	public class OpenIABEventManager : MonoBehaviour {
		public static event Action billingSupportedEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;

		internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
		internal static void RaiseQueryInventorySucceeded(Inventory inventory) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory); }
		internal static void RaiseQueryInventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
		internal static void RaisePurchaseFailed(int errorCode, string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(errorCode, error); }

		internal static void ClearForTest() {
			billingSupportedEvent = null;
			queryInventorySucceededEvent = null;
			queryInventoryFailedEvent = null;
			purchaseSucceededEvent = null;
			purchaseFailedEvent = null;
		}
	}

	public class Inventory {
		readonly Dictionary<string, SkuDetails> details = new Dictionary<string, SkuDetails>();
		readonly Dictionary<string, Purchase> purchases = new Dictionary<string, Purchase>();

		internal Inventory() { }
		public SkuDetails GetSkuDetails(string sku) { SkuDetails d; return details.TryGetValue(sku, out d) ? d : null; }
		public Purchase GetPurchase(string sku) { Purchase p; return purchases.TryGetValue(sku, out p) ? p : null; }
		public bool HasPurchase(string sku) { return purchases.ContainsKey(sku); }
		public void AddPurchase(Purchase p) { purchases[p.Sku] = p; }
		public void ErasePurchase(string sku) { purchases.Remove(sku); }
		internal void AddSkuDetails(SkuDetails d) { details[d.Sku] = d; }
		public override string ToString() { return "{purchases: [" + string.Join(", ", purchases.Keys) + "], skus: [" + string.Join(", ", details.Values) + "]}"; }
	}

	public class Purchase {
		internal Purchase(string sku) { Sku = sku; }
		public string Sku { get; private set; }
		public override string ToString() { return "{sku: " + Sku + "}"; }
	}

	public class SkuDetails {
		internal SkuDetails(string sku, string price) { Sku = sku; Price = price; }
		internal string Sku { get; private set; }
		public string Price { get; private set; }
		public override string ToString() { return Sku + " " + Price; }
	}
}
