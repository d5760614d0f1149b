// Stand-in for the Google Play billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo): a local
// billing service with its own price list; purchases answer unpaid unless a test sets GoogleIAB.paid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase {
	public string productId;
}

public class GoogleSkuInfo {
	public string productId;
	public string price;
}

public static class GoogleIABManager {
	public static event Action billingSupportedEvent;
	/// <summary>
	/// Never raised in this stub, because init always reports billing as supported. The plugin
	/// raises it when billing is unavailable.
	/// </summary>
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	/// <summary>
	/// Never raised in this stub. The plugin raises it for a completed purchase, passing the
	/// purchase data and its signature.
	/// </summary>
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void QuerySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
	internal static void QueryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
	internal static void PurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
	internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
	internal static void ConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
	internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }

	internal static void Reset() {
		billingSupportedEvent = null; billingNotSupportedEvent = null;
		queryInventorySucceededEvent = null; queryInventoryFailedEvent = null;
		purchaseCompleteAwaitingVerificationEvent = null; purchaseSucceededEvent = null; purchaseFailedEvent = null;
		consumePurchaseSucceededEvent = null; consumePurchaseFailedEvent = null;
	}
}

public static class GoogleIAB {
	// Only tests set this; when false every purchase answers "cancelled".
	public static bool paid;
	public static bool initialized;
	// Bought and not yet consumed.
	public static List<string> owned = new List<string>();

	/// <summary>
	/// publicKey is ignored here, while the plugin uses it to verify purchase signatures.
	/// </summary>
	public static void init(string publicKey) {
		Debug.Log("GoogleIAB: init");
		StandInScheduler.NextFrame(() => { initialized = true; GoogleIABManager.BillingSupported(); });
	}

	public static void queryInventory(string[] skus) {
		Debug.Log("GoogleIAB: queryInventory (" + skus.Length + " skus)");
		StandInScheduler.NextFrame(() => {
			if (!initialized) { GoogleIABManager.QueryFailed("Billing service not set up"); return; }
			List<GooglePurchase> purchases = new List<GooglePurchase>();
			foreach (string id in owned) purchases.Add(new GooglePurchase { productId = id });
			List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
			foreach (string sku in skus) {
				string price = PriceOf(sku);
				if (price != null) infos.Add(new GoogleSkuInfo { productId = sku, price = price });
			}
			GoogleIABManager.QuerySucceeded(purchases, infos);
		});
	}

	public static void purchaseProduct(string sku) {
		Debug.Log("GoogleIAB: purchaseProduct " + sku + (paid ? " (paid)" : " (unpaid)"));
		StandInScheduler.NextFrame(() => {
			if (!initialized) GoogleIABManager.PurchaseFailed("Billing service not set up", 3);
			else if (!paid) GoogleIABManager.PurchaseFailed("User canceled: the payment was not made", 1);
			else if (owned.Contains(sku)) GoogleIABManager.PurchaseFailed("Item already owned", 7);
			else { owned.Add(sku); GoogleIABManager.PurchaseSucceeded(new GooglePurchase { productId = sku }); }
		});
	}

	public static void consumeProduct(string sku) {
		Debug.Log("GoogleIAB: consumeProduct " + sku);
		StandInScheduler.NextFrame(() => {
			if (owned.Remove(sku)) GoogleIABManager.ConsumeSucceeded(new GooglePurchase { productId = sku });
			else GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
		});
	}

	// Catalogue from BILLING_PRICES, e.g. "default=$0.99;credits_1=$1.99" (ids case-insensitive); unset: all "$0.99".
	// Without a default entry, ids not listed are unknown to the store (null).
	static string PriceOf(string sku) {
		string price = null;
		string setting = Environment.GetEnvironmentVariable("BILLING_PRICES");
		if (string.IsNullOrEmpty(setting)) return "$0.99";
		foreach (string entry in setting.Split(';')) {
			int eq = entry.IndexOf('=');
			if (eq < 0) continue;
			string id = entry.Substring(0, eq).Trim();
			if (string.Equals(id, sku, StringComparison.OrdinalIgnoreCase)) return entry.Substring(eq + 1).Trim();
			if (id == "default") price = entry.Substring(eq + 1).Trim();
		}
		return price;
	}

	internal static void Reset() {
		paid = false;
		initialized = false;
		owned.Clear();
	}
}
