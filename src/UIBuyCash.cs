/*
 * Cash shop panel. When product data loads, it copies prices from the purchase manager into six
 * item slots. Each item button sends a purchase request with its fixed index, so slot n here
 * matches store item n.
 */
using UnityEngine;

public class UIBuyCash : MonoBehaviour
{
    public UIIAPitem[] items;

    public void Open()
    {
        gameObject.SetActive(true);
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
    public void OnProductDataLoaded()  
    {
        items[0].setPrice(PurchaseManager.Instance.items[0].price);
        items[1].setPrice(PurchaseManager.Instance.items[1].price);
        items[2].setPrice(PurchaseManager.Instance.items[2].price);
        items[3].setPrice(PurchaseManager.Instance.items[3].price);

        // Slots 4 and 5 show PURCHASED and disable their button when the manager's flag is set;
        // otherwise they show the store price. Both arrays need at least six entries.
        if (Manager.Instance.removeAdsPurchased == true)
        {
            items[4].setPrice("PURCHASED");
            items[4].button.isEnabled = false;
        }
        else
        {
            items[4].setPrice(PurchaseManager.Instance.items[4].price);
        }
        if (Manager.Instance.EverythingUnlockedPurchased == true)
        {
            items[5].setPrice("PURCHASED");
            items[5].button.isEnabled = false;
        }
        else
        {
            items[5].setPrice(PurchaseManager.Instance.items[5].price);
        }
    }
    public void onItem00()
    {
        PurchaseManager.Instance.RequestInAppPurchase(0);
    }
    public void onItem01()
    {
        PurchaseManager.Instance.RequestInAppPurchase(1);
    }
    public void onItem02()
    {
        PurchaseManager.Instance.RequestInAppPurchase(2);
    }
    public void onItem03()
    {
        PurchaseManager.Instance.RequestInAppPurchase(3);
    }
    public void onItem04()
    {
        PurchaseManager.Instance.RequestInAppPurchase(4);
    }
    public void onItem05()
    {
        PurchaseManager.Instance.RequestInAppPurchase(5);
    }
    public void OnRestorePurchases()
    {
        PurchaseManager.Instance.RequestRestorePurchases();
    }
}
