/*
 * Checks shop prices, the sale popup, paid and unpaid purchases and the split of magic counts.
 * Host runs cover the unpaid paths, which end in the fail state with magic unchanged at 10.
 * APaidBuyAddsThePackAndTurnsTheSubscriptionOn runs a Session in process so it can arm one payment
 * with StoreStandIn.PayNextPurchase before each click. It stops the mLab server before a new host
 * run reads back the saved magic. The last two tests check how spent magic is taken from the free
 * and paid counts, and the one-day window of the starter pack.
 */
using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    [Fact]
    public void ShopShowsPricesAndAnUnpaidBuyFailsWithTheMagicUnchanged()
    {
        var output = HostRun.Run(HostRun.NewData(), "wait 2; click StartScreenUI.ShowShopScreen; wait 1; show; click ShopItem#1.Btn_Buy; show; "
            + "click PurchaseWaitingPopup.ClosePopup; click ShopScreenUI.Btn_Back; show");
        // parts[1] is the shop, parts[2] the popup after the buy, and parts[3] the start screen
        // after Back.
        var parts = output.Split("> show");
        Assert.Contains("ShopScreenUI/items1/lbl_amount: 25", parts[1]);
        // The price is wrapped in rich-text tags, so only the end of the amount and the currency
        // after the tags are matched.
        Assert.Contains("1.99</voffset></color> <size=100%>USD", parts[1]);
        Assert.Contains("popup: PurchaseWaitingPopup [state_Fail]", parts[2]);
        Assert.Contains("screen: StartScreenUI", parts[3]);
        Assert.Contains("StartScreenUI/magicCount: 10", parts[3]);
    }

    // The sale as the title data ships it: a player past the tutorial is offered it at the start, and an unpaid buy is declined.
    [Fact]
    public void TheSaleInDateOpensAtTheStartAndAnUnpaidBuyIsDeclined()
    {
        // The prefs mark the tutorial as done, which is when the sale popup opens at the start.
        var shows = HostRun.Run(WorldTourTests.Data(WorldTourTests.TutorialDone), "wait 2; show; click StarterPackPopup.BuyBtn; wait 1; show").Split("> show");
        Assert.Contains("popup: StarterPackPopup", shows[1]);
        Assert.Contains("lbl_header: Spring sale", shows[1]);
        Assert.Contains("lbl_newPrice: Now 5.99 USD", shows[1]);
        Assert.Contains("popup: PurchaseWaitingPopup [state_Fail]", shows[2]);
        Assert.Contains("StartScreenUI/magicCount: 10", shows[2]);
    }

    // The store pays only on the test's own call: the pack's magic is added and saved, the buy logged, the subscription turned on.
    [Fact]
    public void APaidBuyAddsThePackAndTurnsTheSubscriptionOn()
    {
        var data = HostRun.NewData();
        EngineLoop.Reset();
        var session = new Session();
        session.StartBackend(data, "payer");
        try
        {
            session.StartScene(false);
            session.Run("wait 2");
            session.Run("click StartScreenUI.ShowShopScreen");
            Assert.False(PlayerProfile.SubscriptionMagicOn);
            // Each PayNextPurchase arms a single payment: the second buy below is not armed and
            // fails.
            StoreStandIn.PayNextPurchase();
            session.Run("click ShopItem.Btn_Buy");
            Assert.Contains("popup: PurchaseWaitingPopup [state_Success]", Session.Show());
            // Magic goes from 10 to 20, so this pack adds 10. The Facebook event carries its
            // InAppId.
            Assert.Equal(20, PlayerProfile.Magic);
            Assert.Contains(FBStandIn.AppEvents, e => e.Item3 != null && e.Item3.TryGetValue("InAppId", out var id) && "magic_pack_1".Equals(id));

            session.Run("click ShopItem.Btn_Buy");
            Assert.Contains("[state_Fail]", Session.Show());
            Assert.Equal(20, PlayerProfile.Magic);

            session.Run("click PurchaseWaitingPopup.ClosePopup");
            session.Run("click ShopScreenUI.Btn_Back");
            // The subscription popup is opened directly from code.
            Popup.ShowPopup(PopupType.Subscription);
            Assert.Contains("Magic after each city for 8.99 USD a month", Session.Show());
            StoreStandIn.PayNextPurchase();
            session.Run("click ShopItem.Btn_Buy");
            Assert.True(PlayerProfile.SubscriptionMagicOn);

            Popup.ShowPopup(PopupType.StarterPack);
            session.Run("wait 1");
            var show = Session.Show();
            Assert.Contains("lbl_header: Spring sale", show);
            Assert.Contains("lbl_newPrice: Now 5.99 USD", show);
            Assert.Contains("lbl_oldPrice: Was 7.99 USD", show);
            StoreStandIn.PayNextPurchase();
            session.Run("click StarterPackPopup.BuyBtn");
            session.Run("wait 1");
            // The starter pack adds 10 more, going from 20 to 30, and the sale is no longer active
            // once it is bought.
            Assert.Equal(30, PlayerProfile.Magic);
            Assert.False(PlayfabTitleDataSalesContainer.SaleIsActive_s());
            session.Run("wait 2");
        }
        finally
        {
            session.MLab.Stop();
        }
        // A new host run with the same player name reads back the 30 saved during the session.
        var saved = HostRun.Run(data, "wait 2; show", "payer");
        Assert.Contains("StartScreenUI/magicCount: 30", saved);
    }

    // Magic spent past the free count comes off the stored paid count (`magic N`: the test's own change, paid when added, as a bought pack).
    [Fact]
    public void MagicSpentPastTheFreeCountComesOffTheStoredPaidCount()
    {
        var data = HostRun.NewData();
        // Worked through from 10 free magic: adding 10 paid gives 10 free and 10 paid, spending 10
        // takes the free ones first and leaves 0 and 10, and spending 1 more leaves 0 and 9.
        // Returning true marks the line as handled by the test.
        HostRun.InProcess(data, "wait 2; magic 10; wait 1; magic -10; wait 1; magic -1; wait 1", line =>
        {
            if (line.StartsWith("magic "))
                PlayerProfile.ChangeMagic(int.Parse(line.Substring(6)), true);
            return line.StartsWith("magic ");
        });
        // The saved user record is read from the server data under the name Guest_1.
        var user = MessengerTests.User(data, "Guest_1");
        Assert.Equal((0, 9), ((int)user["freeMagicCount"], (int)user["paidMagicCount"]));
    }

    [Fact]
    public void StarterPackOpensForADayUntilBought()
    {
        Application.persistentDataPath = HostRun.NewData();
        Assert.True(StarterPackPopup.CanOpen);
        // A second read is still true, so checking does not close the window.
        Assert.True(StarterPackPopup.CanOpen);
        // A start date 25 hours back is past the day, while 23 hours back is still inside it.
        PlayerPrefs.SetString("StarterPackStartDate", DateTime.UtcNow.AddHours(-25).ToString("o"));
        Assert.False(StarterPackPopup.CanOpen);
        PlayerPrefs.SetString("StarterPackStartDate", DateTime.UtcNow.AddHours(-23).ToString("o"));
        Assert.True(StarterPackPopup.CanOpen);
        // Once the pack is bought it stays closed, whatever the start date.
        SaveManager.SetStarterPackBought(true);
        Assert.False(StarterPackPopup.CanOpen);
    }
}
