/*
 * Sets up Unity IAP with seven consumable gold-medal products, shows their localized store prices,
 * and starts purchases from UI buttons. The store controller and extension provider are static, so
 * initialization runs once per app run and later Purchaser instances reuse it. After
 * InitializePurchasing, Unity IAP calls either OnInitialized or OnInitializeFailed, and it calls
 * ProcessPurchase for each completed purchase. ProcessPurchase sends the cleaned receipt to the
 * server. On a "success" answer it shows the credited amount, refreshes the menu and inventory,
 * and reports the purchase to Tapjoy, analytics and OneSignal.
 */
using System;
using System.Collections.Generic;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static, so it outlives scene reloads. Only the instance that ran initialization gets its
    /// price labels filled in OnInitialized.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    public static string starterPackageID = "starter_package";
    public static string smallGoldID = "small_gold_medals";
    public static string mediumGoldID = "medium_gold_medals";
    public static string bigGoldID = "big_gold_medals";
    public static string giantGoldID = "giant_gold_medals";
    public static string royaleGoldID = "royale_gold_medals";
    public static string epicGoldID = "epic_gold_medals";

    public Button bStarterPackage;

    public Text starterPackagePrice;
    public Text smallGoldPrice;
    public Text mediumGoldPrice;
    public Text bigGoldPrice;
    public Text giantGoldPrice;
    public Text royaleGoldPrice;
    public Text epicGoldPrice;

    public GameObject broughtStarter;

    public GameObject iapConfirmation;
    public Text iapConfirmationText;

    void Start()
    {
        // A later instance finds the controller already set and skips setup, leaving its own price
        // texts unchanged.
        if (m_StoreController == null)
        {        
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        // Every ID added here must also exist in the store console, or OnInitialized reads
        // metadata for a product the store does not return.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct(starterPackageID, ProductType.Consumable);

        builder.AddProduct(smallGoldID, ProductType.Consumable);
        builder.AddProduct(mediumGoldID, ProductType.Consumable);
        builder.AddProduct(bigGoldID, ProductType.Consumable);
        builder.AddProduct(giantGoldID, ProductType.Consumable);
        builder.AddProduct(royaleGoldID, ProductType.Consumable);
        builder.AddProduct(epicGoldID, ProductType.Consumable);
        
        // Asynchronous. The result arrives through OnInitialized or OnInitializeFailed on this
        // instance.
        UnityPurchasing.Initialize(this, builder);
    }


    bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Maps button size names to product IDs. An unknown name matches no case and does nothing.
    /// </summary>
    public void BuyGold(string size)
    {
        switch (size)
        {
            case "starter":
                BuyProductID(starterPackageID);
                break;
            case "small":
                BuyProductID(smallGoldID);
                break;
            case "medium":
                BuyProductID(mediumGoldID);
                break;
            case "big":
                BuyProductID(bigGoldID);
                break;
            case "giant":
                BuyProductID(giantGoldID);
                break;
            case "royale":
                BuyProductID(royaleGoldID);
                break;
            case "epic":
                BuyProductID(epicGoldID);
                break;
        }
    }

    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            // The product must be known to the store and currently purchasable. Otherwise the
            // request is only logged and nothing is bought.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }
        
        // Transaction restore runs only on iOS and macOS. Every other platform just logs.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");
            
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            
            apple.RestoreTransactions((result) => {
                
                // The callback reports only whether restoring started. Restored purchases come
                // back through ProcessPurchase.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // Labels show the store's localized price string, so currency and format come from the
        // player's store account.
        starterPackagePrice.text = m_StoreController.products.WithID(starterPackageID).metadata.localizedPriceString;

        smallGoldPrice.text = m_StoreController.products.WithID(smallGoldID).metadata.localizedPriceString;

        mediumGoldPrice.text = m_StoreController.products.WithID(mediumGoldID).metadata.localizedPriceString;

        bigGoldPrice.text = m_StoreController.products.WithID(bigGoldID).metadata.localizedPriceString;

        giantGoldPrice.text = m_StoreController.products.WithID(giantGoldID).metadata.localizedPriceString;

        royaleGoldPrice.text = m_StoreController.products.WithID(royaleGoldID).metadata.localizedPriceString;

        epicGoldPrice.text = m_StoreController.products.WithID(epicGoldID).metadata.localizedPriceString;


        // A positive count for a4 marks the starter package as already bought: its marker is shown
        // and its button disabled.
        if (MenuUtil.GetObjectCount("a4") > 0)
        {
            broughtStarter.SetActive(true);
            bStarterPackage.enabled = false;
        }

        // Called on every initialization. It does real work only on Apple platforms.
        RestorePurchases();
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log("PurchaseProcessingResult: " + args.purchasedProduct.definition.id);
        
        // Strips backslashes and removes the quotes around nested JSON objects, so a
        // string-encoded "Payload":"{...}" becomes an object that SimpleJSON can index below as
        // json["Payload"]["json"].
        string cleanReceipt = args.purchasedProduct.receipt.Replace("\\", string.Empty)
                                                            .Replace("\"{", "{")
                                                            .Replace("}\"}", "}}")
                                                            .Replace("}\",", "},");

        ServerRequest.VerifyIAP(cleanReceipt).Success((string resp) =>
        {

            // Any body other than exactly "success" leaves the purchase unconfirmed here, and
            // nothing is shown or tracked.
            if (resp.Equals("success"))
            {

                iapConfirmation.SetActive(true);
                // The credited amount comes from IAP_VALUE_ values that Login stored from the
                // controlling response. N0 groups thousands, e.g. 12000 prints as 12,000 in
                // English cultures.
                iapConfirmationText.text = "+ " + PlayerPrefs.GetInt("IAP_VALUE_" + args.purchasedProduct.definition.id).ToString("N0");

                UpdateDatabase();

                // The fragments are joined by hand into one JSON object. Each fragment starts by
                // closing the quote of the previous value.
                string productId = "{\"productId\": \"" + args.purchasedProduct.definition.id;
                string type = "\", \"type\": \"inapp\"";
                string price = ", \"price\": \"" + args.purchasedProduct.metadata.localizedPriceString;
                // Price in millionths: 0.99 becomes 990000. Convert.ToInt32 throws
                // OverflowException once the price passes about 2147.48.
                string priceMicro = "\", \"price_amount_micros\": \"" + Convert.ToInt32(args.purchasedProduct.metadata.localizedPrice * 1000000);
                string priceCC = "\", \"price_currency_code\": \"" + args.purchasedProduct.metadata.isoCurrencyCode;
                string title = "\", \"title\": \"" + args.purchasedProduct.metadata.localizedTitle;
                string description = "\", \"description\": \"" + args.purchasedProduct.metadata.localizedDescription + "\"}";

                string purchaseData = productId + type + price + priceMicro + priceCC + title + description;

                var json = SimpleJSON.JSON.Parse(cleanReceipt);

                // ToString keeps the JSON quotes around both strings, and they are passed to
                // Tapjoy as they are.
                string signedData = json["Payload"]["json"].ToString();
                string signature = json["Payload"]["signature"].ToString();

                Tapjoy.TrackPurchaseInGooglePlayStore(purchaseData, signedData, signature, null);
                
                
				string eventName = "in-app-purchase";
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("product_id", args.purchasedProduct.definition.id);
				data.Add("product_value", args.purchasedProduct.metadata.localizedPriceString);
				AnalyticsManager.Track(eventName,data);

				OneSignal.SendTag("user_paid", "true");
            }

        }).Start(this);
        
        // Returned without waiting for the verification request, so the store finishes the
        // transaction at once.
        return PurchaseProcessingResult.Complete;
    }

    private void UpdateDatabase()
    {
        // Needs a MainMenu in the loaded scene, since its header is refreshed straight away.
        MainMenu mainMenu = FindObjectOfType(typeof(MainMenu)) as MainMenu;
        mainMenu.UpdateMenuHeader();

        // Reloads the inventory from the server, then checks the starter-package ownership again.
        MenuUtil.UpdateUserInventory(this, (success) =>
        {
            if (MenuUtil.GetObjectCount("a4") > 0)
            {
                broughtStarter.SetActive(true);
                bStarterPackage.enabled = false;
            }
        });
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
