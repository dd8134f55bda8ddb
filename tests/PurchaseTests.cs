/*
 * Tests drive the purchase manager from a loaded Menu scene, then check the captured log text, the
 * "noads" PlayerPrefs key and whether AdsBanner is shown. Each test loads Menu before it buys, and
 * setting StoreStandIn.Paid decides whether a purchase is declined or goes through.
 */
using CompleteProject;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Play;

public class PurchaseTests
{
    /// <summary>
    /// Evaluated on every access, so it is resolved after Load has run.
    /// </summary>
    static PurchaseManager Purchase => Get<PurchaseManager>("PurchaseManager");

    [Fact]
    public void StartInitializesTheStoreWithNoAds()
    {
        string log = Log(() => Load("Menu"));
        Assert.Contains("OnInitialized: PASS", log);
        log = Log(() => Purchase.BuyNonConsumable());
        Assert.Contains("Purchasing product asychronously: 'noads'", log);
    }

    [Fact]
    public void TheUnpaidStoreEndsInPurchaseFailedAndAdsStay()
    {
        Load("Menu");
        string log = Log(() => Purchase.BuyNonConsumable());
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'noads', PurchaseFailureReason: PaymentDeclined", log);
        // GetInt returns 0 both for an unwritten key and a stored 0.
        Assert.Equal(0, PlayerPrefs.GetInt("noads"));
        Assert.True(Shown("AdsBanner"));
    }

    [Fact]
    public void APaidPurchaseTurnsAdsOffAndHidesTheBanner()
    {
        Load("Menu");
        // Must be set before buying.
        StoreStandIn.Paid = true;
        Purchase.BuyNonConsumable();
        Assert.Equal(1, PlayerPrefs.GetInt("noads"));
        Assert.False(Shown("AdsBanner"));
    }

    [Fact]
    public void AnUnknownProductLeavesNoAdsAlone()
    {
        Load("Menu");
        // Starts as Pending so the Complete check below shows ProcessPurchase itself returned
        // Complete.
        PurchaseProcessingResult result = PurchaseProcessingResult.Pending;
        string log = Log(() => result = Purchase.ProcessPurchase(new PurchaseEventArgs(new Product(new ProductDefinition("coins", ProductType.Consumable)))));
        Assert.Contains("Unrecognized product: 'coins'", log);
        Assert.Equal(PurchaseProcessingResult.Complete, result);
        Assert.Equal(0, PlayerPrefs.GetInt("noads"));
        Assert.True(Shown("AdsBanner"));
    }
}
