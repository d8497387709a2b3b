/*
 * Shows the subscription offer: it points the shop item at the subscription product, fills the
 * store price into the payment text and opens the policy and terms pages.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

public class SubscriptionPopup : Popup
{
    [SerializeField]
    private TextMeshProUGUI paymentInfoText;
    
    [SerializeField]
    private ShopItem shopItem;

    public override void ShowPopup(object param)
    {
        base.ShowPopup(param);
        shopItem.pack_id = Purchaser.SUBSCRIPTION_ID;
        Product product = SSingleton<Purchaser>.I.GetProductById(Purchaser.SUBSCRIPTION_ID);
        string priceStr = "N/A";
        if (product != null)
        {
            priceStr = product.metadata.localizedPrice + " " + product.metadata.isoCurrencyCode.ToUpper();
        }
        // The label's current text is used as the format template, with the price string in its
        // first placeholder.
        paymentInfoText.text = string.Format(paymentInfoText.text, 
            priceStr);
    }

    public void GoToPrivacyPolicy()
    {
        Application.OpenURL("http://studio.example/rollingyarn/policy.txt");
    }

    public void GoToTermsOfUseButton()
    {
        Application.OpenURL("http://studio.example/rollingyarn/terms.txt");
    }
    
    public override void ClosePopup()
    {
        base.ClosePopup();
        // Closing this popup allows the quests popup to open again.
        QuestsPopup.CanOpen = true;
    }
}
