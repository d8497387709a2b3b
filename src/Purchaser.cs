/*
 * Sells the products listed in InApps through Unity IAP and grants their contents to the player
 * profile. Awake registers each product and starts store initialization. Until OnInitialized
 * stores the controller, lookups return null and BuyProduct reports failure. A completed purchase
 * either turns the subscription on or adds magic, hints and tournament unlocks. It is then logged
 * to Facebook and analytics and raises event_PurchaseSuccess. CheckSubscription sets
 * SubscriptionMagicOn from whether the subscription product holds a receipt, and also runs at
 * initialization once the profile is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : SSingleton<Purchaser>, IStoreListener
{
    /// <summary>
    /// An amount of zero means the pack grants none of that item; the product type defaults to
    /// consumable.
    /// </summary>
    public class InApp
    {
        public string id;
        public ProductType type = ProductType.Consumable;
        public int magicAmount;
        public int hintsAmount;
        public int freeTournamentUnlocksAmount;
    }

    public const string SUBSCRIPTION_ID = "subscription_magic";

    /// <summary>
    /// The three starter pack ids each grant the same bundle.
    /// </summary>
    public static readonly List<InApp> InApps = new List<InApp>
    {
        new InApp { id = "magic_pack_1", magicAmount = 10 },
        new InApp { id = "magic_pack_2", magicAmount = 25 },
        new InApp { id = "magic_pack_3", magicAmount = 60 },
        new InApp { id = "magic_pack_4", magicAmount = 130 },
        new InApp { id = "magic_pack_5", magicAmount = 280 },
        new InApp { id = "starter_pack_sale", magicAmount = 10, hintsAmount = 10, freeTournamentUnlocksAmount = 3 },
        new InApp { id = "starter_pack", magicAmount = 10, hintsAmount = 10, freeTournamentUnlocksAmount = 3 },
        new InApp { id = "starter_pack_old", magicAmount = 10, hintsAmount = 10, freeTournamentUnlocksAmount = 3 },
        new InApp { id = SUBSCRIPTION_ID, type = ProductType.Subscription, magicAmount = PlayerProfile.SUBSCRIPTION_MAGIC_COUNT },
    };

    /// <summary>
    /// Empty delegates let the events be raised with no subscribers.
    /// </summary>
    public static event Action<Product> event_PurchaseSuccess = delegate { };
    public static event Action<Product> event_PurchaseFail = delegate { };

    private IStoreController controller;

    public static InApp GetInApp(string id)
    {
        return InApps.FirstOrDefault(a => a.id == id);
    }

    void Awake()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        InApps.ForEach(a => builder.AddProduct(a.id, a.type));
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        return controller != null;
    }

    public Product GetProductById(string id)
    {
        // Returns null before initialization, or for an id the store does not know.
        return IsInitialized() ? controller.products.WithID(id) : null;
    }

    public bool IsProductExists(string id)
    {
        return GetProductById(id) != null;
    }

    public void BuyProduct(string id)
    {
        Product product = GetProductById(id);
        // A missing or unavailable product goes straight to event_PurchaseFail, which may receive
        // null.
        if (product != null && product.availableToPurchase)
        {
            controller.InitiatePurchase(product);
        }
        else
        {
            event_PurchaseFail(product);
        }
    }

    public void CheckSubscription()
    {
        if (!IsInitialized())
            return;
        // Relies on the subscription product being registered and the store being ready; a receipt
        // means the subscription is active.
        bool isOn = GetProductById(SUBSCRIPTION_ID).hasReceipt;
        if (PlayerProfile.SubscriptionMagicOn != isOn)
            PlayerProfile.SubscriptionMagicOn = isOn;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        // If the profile is not loaded yet, the subscription check is left for a later call.
        if (PlayerProfile.ProfileLoaded)
            CheckSubscription();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("Purchasing initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;
        InApp inApp = GetInApp(product.definition.id);
        if (inApp.type == ProductType.Subscription)
        {
            PlayerProfile.SubscriptionMagicOn = true;
        }
        else
        {
            // For example, starter_pack adds 10 magic, 10 hints and 3 tournament unlocks.
            if (inApp.magicAmount > 0) PlayerProfile.ChangeMagic(inApp.magicAmount, true);
            if (inApp.hintsAmount > 0) PlayerProfile.AddHints(inApp.hintsAmount);
            if (inApp.freeTournamentUnlocksAmount > 0) PlayerProfile.FreeTournamentUnlocks += inApp.freeTournamentUnlocksAmount;
        }
        FBManager.Purchased(product);
        AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.Purchase, new Dictionary<string, object> { { "InAppId", product.definition.id } });
        event_PurchaseSuccess(product);
        // Complete tells Unity IAP the purchase has been granted, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        event_PurchaseFail(product);
    }
}
