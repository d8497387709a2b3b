/*
 * Shows one in-app pack's amount at once, fills in its localized price after the purchaser reports
 * it is initialized, and starts a purchase on click.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopItem : MonoBehaviour
{
    const string PriceFormat = "<color=#FFFF00><voffset=-8><size=130%>{0}</voffset></color> <size=100%>{1}";
    public string pack_id;
    public TextMeshProUGUI lbl_price;
    public TextMeshProUGUI lbl_amount;
    public TextMeshProUGUI lbl_name;

    public void Init()
    {
        InitInfo();
        // The price lookup needs an initialized purchaser, so InitPrice runs only once that check
        // passes.
        DeferredRun.Run(() => { return Purchaser.I.IsInitialized(); }, InitPrice);
    }

    public void InitInfo()
    {
        var info = Purchaser.GetInApp(pack_id);

        lbl_amount.text = info.magicAmount.ToString();
    }

    public void InitPrice()
    {
        Product product = Purchaser.I.GetProductById(pack_id);
        // A pack id the purchaser does not know shows N/A instead of a price.
        if (product == null)
        {
            lbl_price.text = "N/A";
            return;
        }
        // The price is shown enlarged and yellow, followed by the upper-cased currency code.
        lbl_price.text = string.Format(PriceFormat, product.metadata.localizedPrice, product.metadata.isoCurrencyCode.ToUpper());
    }

    #region UI_Handling

    public void Btn_Buy()
    {
        // The waiting popup opens before the purchase request is sent.
        Popup.ShowPopup(PopupType.PurchaseWaiting, null);
        Purchaser.I.BuyProduct(pack_id);
    }

    #endregion UI_Handling
}
