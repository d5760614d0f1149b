/*
 * Handles Google Play in-app billing for the items list. Awake subscribes to the billing events
 * and initialises billing. When billing is supported, the inventory is queried by lower-cased
 * product IDs, matching store listings are cached on items, and purchases already owned are
 * replayed. Non-consumable items grant goods at once, while consumables are consumed first and
 * grant goods only when consumption succeeds. Granting goods refreshes the credits menu, closes
 * the processing popup and saves preferences.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PurchaseManager : MonoBehaviour {
    private static PurchaseManager instance;
    public List<Purchase> items;

    /// <summary>
    /// Found lazily with FindObjectOfType on first use, so it returns null if no PurchaseManager
    /// exists in the scene.
    /// </summary>
    public static PurchaseManager Instance {
        get {
            if(instance == null) {
                instance = (PurchaseManager)FindObjectOfType(typeof(PurchaseManager));
            }
            return instance;
        }
    }

    void AssignPurchasedGoods(Purchase item) {
        switch (item.goodsType) {
        case Purchase.GoodsType.credits:
            // The coroutine is started by name, so it must remain an IEnumerator method on this
            // component called BuyCashAudioSequence.
            StartCoroutine("BuyCashAudioSequence");
            Manager.Instance.AddCredits(item.goodsQuantity);
            break;
            
        case Purchase.GoodsType.unlockEverything:
            Manager.Instance.UnlockEverything(); 
            break;

        case Purchase.GoodsType.removeAds:
            Manager.Instance.removeAdsPurchased = true;
            BannerAds.DeactivateAllAdvertisements(); 
            break;

        }

        UIController.Instance.buyCreditsMenu.OnProductDataLoaded();
        UIController.Instance.processingPurchasePopup.Close();
        Manager.Instance.savePrefs("purchase manager");
    }

    IEnumerator BuyCashAudioSequence() {
        AudioController.Play("Coins27");
        yield return new WaitForSeconds(2f);
        AudioController.Stop("Coins27");
        AudioController.Play("Cash Register");
    }

    public Purchase GetItemFromProductId(string Id) {
        // IDs are compared lower-cased on both sides, and FindLast means the last matching entry
        // wins when two share an ID; returns null when nothing matches.
        return items.FindLast((Purchase iap) => iap.productIdentifier.ToLower() == Id.ToLower());
    }

    public void Awake() {
        // Kept across scene loads so the billing event handlers stay attached.
        DontDestroyOnLoad(gameObject);

        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;

        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;

        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

        Init();
    }

    void Init() {
        GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY");
    }

    public void RequestRestorePurchases() {
        Debug.Log("RequestRestorePurchases()");
        // Re-initialising leads back through billingSupportedEvent to a fresh inventory query,
        // which replays owned purchases.
        Init();
    }

    public void RequestInAppPurchase(int Id) {
        Debug.Log("PurchaseManager.RequestInAppPurchase (" + Id + ")");
        // Id is an index into items, not a product ID. With no store listing cached, the request
        // is cancelled and billing is re-initialised so listings can load for a later try.
        Purchase item = items[Id];
        if(item.cachedProduct == null) {
            Debug.Log("RequestInAppPurchase() ignored because requested product is null");
            UIController.Instance.processingPurchasePopup.SetAsCancelled(2f);
            Init();
            return;
        }

        UIController.Instance.processingPurchasePopup.Open();
        GoogleIAB.purchaseProduct(item.cachedProduct.productId.ToLower());
    }
    
    void ProcessPurchase(GooglePurchase purchase) {
        Purchase item = GetItemFromProductId(purchase.productId.ToLower());
        // Non-consumables are granted directly. Consumables are granted in
        // consumePurchaseSucceededEvent after consumption is confirmed, so a failed consume grants
        // nothing.
        if(item.type == Purchase.iapType.nonConsumable) {
            AssignPurchasedGoods(item);
        } else {
            ConsumePurchase(purchase);
        }
    }

    void ConsumePurchase(GooglePurchase purchase) {
        GoogleIAB.consumeProduct(purchase.productId.ToLower());
    }

    void billingSupportedEvent() {
        Debug.Log("Android InApp Billing is supported. Querying inventory... ");
        List<string> productIds = new List<string>();
        foreach (var item in items) {
            productIds.Add(item.productIdentifier.ToLower());
        }

        GoogleIAB.queryInventory(productIds.ToArray());
    }

    void billingNotSupportedEvent(string error) {
        Debug.Log("billingNotSupportedEvent: " + error);
    }

    void queryInventorySucceededEvent(List<GooglePurchase> googlePurchases, List<GoogleSkuInfo> products) {
        Debug.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", googlePurchases.Count, products.Count));

        foreach (var item in items) {
            var playerItem = item;

            // Items with no matching store listing keep whatever cachedProduct they already had.
            var sku = products.Find(x => playerItem.productIdentifier.ToLower() == x.productId.ToLower());
            if(sku != null) {
                playerItem.cachedProduct = sku;
            }
        }

        // Owned purchases from the query take the same path as new ones, so non-consumables are
        // granted again each time the inventory is queried.
        foreach (var purchase in googlePurchases) {
            ProcessPurchase(purchase);
        }

        UIController.Instance.buyCreditsMenu.OnProductDataLoaded();
    }

    void queryInventoryFailedEvent(string error) {
        Debug.Log("queryInventoryFailedEvent: " + error);
    }

    void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature) {
        Debug.Log("purchaseCompleteAwaitingVerificationEvent");
    }

    void purchaseSucceededEvent(GooglePurchase purchase) {
        Debug.Log("purchaseSucceededEvent: " + purchase.productId.ToLower());
        ProcessPurchase(purchase);
    }

    void purchaseFailedEvent(string error, int response) {
        Debug.Log("purchaseFailedEvent: " + error + ", response: " + response);
        // A failed purchase only marks the popup as cancelled for 2 seconds and changes no goods.
        UIController.Instance.processingPurchasePopup.SetAsCancelled(2f);
    }

    void consumePurchaseSucceededEvent(GooglePurchase googlePurchase) {
        Debug.Log("consumePurchaseSucceededEvent: " + googlePurchase.productId.ToLower());
        Purchase item = GetItemFromProductId(googlePurchase.productId.ToLower());
        AssignPurchasedGoods(item);
    }

    void consumePurchaseFailedEvent(string error) {
        Debug.Log("consumePurchaseFailedEvent: " + error);
    }
}
