/*
 * Tests the billing handler against the OpenIAB stub. Each test builds a shop with two prices and
 * a handler, and runs one frame so both start. The console is captured because the handler's
 * billing events are checked through its log lines. Dispose resets the static state the tests
 * share: the paid flag, the success event and both objects.
 */
using System;
using System.IO;
using OnePF;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>
/// Each test has a shop and a billing handler started by the engine, and leaves neither behind.
/// </summary>
public class PurchaseTests : IDisposable
{
    readonly ShopCoinPref shop = new GameObject("Shop").AddComponent<ShopCoinPref>();
    readonly PurchaseInappHandler handler = new GameObject("Purchase").AddComponent<PurchaseInappHandler>();
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;
    string soldSku;

    public PurchaseTests()
    {
        shop.items = new[] { new ShopCoinPref.ShopItem { price = "$0.99" }, new ShopCoinPref.ShopItem { price = "$4.99" } };
        Console.SetOut(log);
        Engine.Frame();
        // Records the SKU of each successful purchase. Dispose sets the event to null, which drops
        // this listener along with any other.
        OpenIABEventManager.purchaseSucceededEvent += purchase => soldSku = purchase.Sku;
    }

    public void Dispose()
    {
        // paid is static in the stub, so a test that sets it would leak into the next one without
        // this reset.
        OpenIAB.paid = false;
        OpenIABEventManager.purchaseSucceededEvent = null;
        UnityEngine.Object.Destroy(handler.gameObject);
        UnityEngine.Object.Destroy(shop.gameObject);
        Console.SetOut(console);
    }

    [Fact]
    public void FirstHandlerSetsUpBillingAndADuplicateDestroysItself()
    {
        Assert.Same(handler, PurchaseInappHandler.mInstance);
        Assert.Contains("billingSupportedEvent", log.ToString());
        Assert.Equal(70, OpenIAB.skus.Count);
        Assert.Equal("archerfight_pack_jdi_5999", OpenIAB.skus["archerfight_pack_jdi_5999"]);

        var duplicate = new GameObject("Purchase").AddComponent<PurchaseInappHandler>();
        Engine.Frame();
        // An Object converts to false once destroyed. So this shows that the second handler
        // destroyed itself when it started.
        Assert.False(duplicate);
        Assert.Same(handler, PurchaseInappHandler.mInstance);
        // The consume-failure listener still targets the first handler, so the duplicate did not
        // register its own.
        Assert.Same(handler, OpenIABEventManager.consumePurchaseFailedEvent.Target);

        UnityEngine.Object.Destroy(handler);
        // In the stub, destroying the component runs its OnDisable. These nulls show that its
        // listeners were removed there.
        Assert.Null(OpenIABEventManager.billingSupportedEvent);
        Assert.Null(OpenIABEventManager.purchaseFailedEvent);
    }

    [Fact]
    public void CoinsByShopIndexAreGrantedOnlyWhenPaid()
    {
        int granted = 0;
        var coins = new UnityEvent();
        coins.AddListener(() => granted++);
        handler.Purchase(coins, 1);
        Assert.Equal(0, granted);
        // Index 1 picks "$4.99" and so the SKU archerfight_product_jdi_499. While unpaid, the stub
        // fails it as user canceled.
        Assert.Contains("purchaseFailedEvent: user canceled: archerfight_product_jdi_499", log.ToString());

        OpenIAB.paid = true;
        handler.Purchase(coins, 1);
        Assert.Equal(1, granted);
        Assert.Equal("archerfight_product_jdi_499", soldSku);
        Assert.Contains("consumePurchaseSucceededEvent", log.ToString());
    }

    [Fact]
    public void AnIndexOutsideTheShopThrowsBeforeTheStoreIsAsked()
    {
        OpenIAB.paid = true;
        Assert.Throws<IndexOutOfRangeException>(() => handler.Purchase(new UnityEvent(), 2));
        // The handler's events log their own names, so no line with "purchase" means the store was
        // never asked.
        Assert.DoesNotContain("purchase", log.ToString());
    }

    [Fact]
    public void PacksByPriceAreGrantedOnlyWhenPaidAndMapped()
    {
        bool? granted = null;
        handler.Purchase(paid => granted = paid, 4.99f);
        Assert.Null(granted);

        OpenIAB.paid = true;
        // 5f gives archerfight_pack_jdi_5, which is not mapped. The stub fails it with -1 and the
        // callback never runs.
        handler.Purchase(paid => granted = paid, 5f);
        Assert.Null(granted);
        Assert.Contains("purchaseFailedEvent: unknown SKU: archerfight_pack_jdi_5", log.ToString());

        handler.Purchase(paid => granted = paid, 4.99f);
        Assert.True(granted);
        Assert.Equal("archerfight_pack_jdi_499", soldSku);
        // An empty sold list shows that the pack was consumed after it was granted.
        Assert.Empty(OpenIAB.sold);
    }
}
