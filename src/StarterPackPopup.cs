/*
 * Shows a discount offer for either the default starter pack or, while a remote sale is active,
 * that sale's product, with the sale's own title, percent and tag icon. ShowPopup picks the
 * current and reference product ids, fills the reward counts and sizes the layout, then hides the
 * price labels. Update polls the store every frame until both products are known, and InitPrices
 * then fills the labels once per showing. BuyBtn hands the close callback to the waiting popup and
 * starts the purchase. The success handler later records which offer was bought.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class StarterPackPopup : Popup
{
    private const string OldStarterPackId = "starter_pack_old";
    private const string StarterPackId    = "starter_pack";
    [SerializeField] private TextMeshProUGUI lbl_oldPrice;
    [SerializeField] private TextMeshProUGUI lbl_newPrice;
    [SerializeField] private TextMeshProUGUI lbl_magicAmount;
    [SerializeField] private TextMeshProUGUI lbl_hintsAmount;
    [SerializeField] private TextMeshProUGUI lbl_freeUnlocksAmount;
    [SerializeField] private RectTransform content;
    [SerializeField] private GameObject      slot_Magic;
    [SerializeField] private GameObject      slot_Hints;
    [SerializeField] private GameObject      slot_FreeUnlocks;
    [SerializeField] private float[]         contentWidthByActiveElements;
    [SerializeField] private TextMeshProUGUI lbl_header;
    [SerializeField] private TextMeshProUGUI lbl_offPercents;
    [SerializeField] private Image           img_saleTag;
    private                  Action          closeCallback;
    private                  string          curPackId;
    private                  string          curOldPackId;
    private                  bool            isPricesInitied;
    /// <summary>
    /// True when no start date is saved or less than one day has passed since it, and the pack is
    /// not yet bought; for example, a start 30 hours ago gives TotalDays 1.25 and hides the offer.
    /// </summary>
    public static            bool CanOpen => (!SaveManager.GetStarterPackStartDate(out System.DateTime startDate) || System.DateTime.UtcNow.Subtract(startDate).TotalDays < 1d) && !SaveManager.GetStarterPackBought();
    [SerializeField] private GameObject      go_timer;
    protected override void InitPopup()
    {
        base.InitPopup();
        Purchaser.event_PurchaseSuccess += OnPurchaseSuccess;
    }

    public override void ShowPopup(object param)
    {
        base.ShowPopup(param);
        // The parameter must be an Action or null, because any other type makes the cast throw.
        closeCallback = (Action) param;
        curPackId     = StarterPackId;
        curOldPackId  = OldStarterPackId;
        if (PlayfabTitleDataSalesContainer.SaleIsActive_s())
        {
            curPackId    = PlayfabTitleDataSalesContainer.Sale.productId;
            curOldPackId = PlayfabTitleDataSalesContainer.Sale.oldProductId;
        }

        Purchaser.InApp inApp = Purchaser.GetInApp(curPackId);
        lbl_magicAmount.text          = inApp.magicAmount.ToString();
        lbl_hintsAmount.text          = inApp.hintsAmount.ToString();
        lbl_freeUnlocksAmount.text    = inApp.freeTournamentUnlocksAmount.ToString();
        // Icon index 2 is the default tag and is replaced only by a sale icon whose name matches.
        SaleStateUpdater.IconSprite curIcon = SaleStateUpdater.I.icons[2];
        if (curPackId == StarterPackId)
        {
            lbl_header.text      = Localization.Value("starterpack_popup.title");
            lbl_offPercents.text = "75%";
        }
        else
        {
            SaleInfo sale = PlayfabTitleDataSalesContainer.Sale;
            lbl_header.text      = Localization.Value(PlayfabTitleDataSalesContainer.Sale.nameKey);
            lbl_offPercents.text = PlayfabTitleDataSalesContainer.Sale.savePercent;
            // Checking Any first means FirstOrDefault cannot return a missing entry that would
            // overwrite the default icon.
            if (!string.IsNullOrEmpty(sale.saleTagFileName) && SaleStateUpdater.I.icons.Any(a => a.name == sale.saleTagFileName))
            {
                curIcon = SaleStateUpdater.I.icons.FirstOrDefault(a => a.name == sale.saleTagFileName);
            }
        }

        img_saleTag.sprite = curIcon.sprite;
        slot_Magic.SetActive(inApp.magicAmount    > 0);
        slot_Hints.SetActive(inApp.hintsAmount    > 0);
        slot_FreeUnlocks.SetActive(inApp.freeTournamentUnlocksAmount > 0);
        int activeElementCount = 0;
        if (slot_Magic.activeSelf)
        {
            activeElementCount++;
        }

        if (slot_Hints.activeSelf)
        {
            activeElementCount++;
        }

        if (slot_FreeUnlocks.activeSelf)
        {
            activeElementCount++;
        }

        // The count of visible slots (0 to 3) indexes the width table, so it needs at least four
        // entries; magic and hints alone give index 2.
        content.sizeDelta       = new Vector2(contentWidthByActiveElements[activeElementCount], content.sizeDelta.y);
        // Clearing the flag makes Update fetch fresh prices for this showing, and the labels stay
        // hidden until it does.
        isPricesInitied         = false;
        lbl_newPrice.gameObject.SetActive(false);
        lbl_oldPrice.gameObject.SetActive(false);
    }

    private void InitPrices()
    {
        lbl_newPrice.gameObject.SetActive(true);
        lbl_oldPrice.gameObject.SetActive(true);
        Product product    = SSingleton<Purchaser>.I.GetProductById(curPackId);
        Product oldProduct = SSingleton<Purchaser>.I.GetProductById(curOldPackId);
        // "N/A" is shown when the store returns no product for the id.
        string  priceStr   = "N/A";
        if (product != null)
        {
            priceStr = product.metadata.localizedPrice + " " + product.metadata.isoCurrencyCode.ToUpper();
        }
        string oldPriceStr = "N/A";
        if (oldProduct != null)
        {
            oldPriceStr = oldProduct.metadata.localizedPrice + " " + oldProduct.metadata.isoCurrencyCode.ToUpper();
        }
        // The localized templates receive the price followed by the upper-cased currency code.
        lbl_newPrice.text = string.Format(Localization.Value("starterpack_popup.new_price"), priceStr);
        lbl_oldPrice.text = string.Format(Localization.Value("starterpack_popup.old_price"), oldPriceStr);
        isPricesInitied   = true;
    }

    public void BuyBtn()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        // The callback is taken off the field before closing, so ClosePopup does not run it here;
        // the waiting popup receives it instead.
        Action callback = closeCallback;
        closeCallback = null;
        ClosePopup();
        Popup.ShowPopup(PopupType.PurchaseWaiting, callback);
        SSingleton<Purchaser>.I.BuyProduct(curPackId);
    }

    public override void ClosePopup()
    {
        base.ClosePopup();
        closeCallback.Call();
    }

    private void OnPurchaseSuccess(Product product)
    {
        // The bookkeeping runs after a 0.5 second delay and ignores products with no definition.
        DeferredRun.Run(0.5f, () =>
        {
            if (product == null || product.definition == null)
            {
                return;
            }

            // A purchase of the reference product matches neither branch and records nothing.
            if (product.definition.id == StarterPackId)
            {
                SaveManager.SetStarterPackBought(true);
            }
            else
            {
                // A sale purchase is recorded by sale id only if it matches the sale that is
                // current when the delay ends.
                if (PlayfabTitleDataSalesContainer.Sale != null && product.definition.id == PlayfabTitleDataSalesContainer.Sale.productId)
                {
                    SaveManager.SaveSaleBought(PlayfabTitleDataSalesContainer.Sale.saleId, true);
                }
            }
        });
    }

    private void Update()
    {
        // Prices load on the first frame where the store is initialized and both ids exist; if
        // either product never appears, the labels stay hidden.
        if (!isPricesInitied                         &&
            SSingleton<Purchaser>.Exists                 &&
            SSingleton<Purchaser>.I.IsInitialized()      &&
            SSingleton<Purchaser>.I.IsProductExists(curPackId) &&
            SSingleton<Purchaser>.I.IsProductExists(curOldPackId))
        {
            InitPrices();
        }
    }

    private void LateUpdate()
    {
        // The two checks are exclusive: a sale pack shows the timer only while the sale runs, and
        // the default pack only while no sale runs.
        if (curPackId != StarterPackId)
        {
            go_timer.SetActive(PlayfabTitleDataSalesContainer.SaleIsActive_s());
        }
        if (curPackId == StarterPackId)
        {
            go_timer.SetActive(!PlayfabTitleDataSalesContainer.SaleIsActive_s());
        }
    }
}
