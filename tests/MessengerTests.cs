/*
 * Tests the messenger: the daily reward and friends' gifts of hints, the hints cap, Facebook
 * connect and logout, and which recipients are skipped when sending. Server state lives in the
 * data folder's mlab.json, with players under SKUsers and messages under SKMessages; the tests
 * read and edit it between host runs. One test seeds the sent-message log through SaveManager and
 * calls MessagesManager.FilterIds directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.Json;
using UnityEngine;
using Xunit;
using Msg = MessagesManager.MessageModel;

public class MessengerTests
{
    // The back end's record of a player (all players share the data folder's mlab.json).
    static JObject Users(string data) => (JObject)JObject.Parse(File.ReadAllText(Path.Combine(data, "mlab.json")))["SKUsers"];

    /// <summary>
    /// Single() fails the test when the name matches no player or more than one.
    /// </summary>
    internal static JObject User(string data, string name) => Users(data).Properties().Select(p => (JObject)p.Value).Single(u => (string)u["playerName"] == name);

    // Sets the player's hints on the server while no start runs.
    static void SetHints(string data, string name, int hints)
    {
        var all = JObject.Parse(File.ReadAllText(Path.Combine(data, "mlab.json")));
        ((JObject)all["SKUsers"]).Properties().Select(p => p.Value).Single(u => (string)u["playerName"] == name)["hintsCount"] = hints;
        // Writes the whole parsed document back, so every other field stays as it was read.
        File.WriteAllText(Path.Combine(data, "mlab.json"), all.ToString());
    }

    [Fact]
    public void DailyRewardIsCountedShownAndAcceptedIntoHintsBelowTheCap()
    {
        var data = HostRun.NewData();
        // Three shows: the start screen's message count, the list with the reward, and the screen
        // after Accept.
        var first = HostRun.Run(data, "wait 2; show; click StartScreenUI.OpenMessenger; wait 1; show; click MessengerScreenUI.Btn_Accept; show").Split("> show");
        Assert.Contains("lbl_MessagesCount: 1", first[1]);
        Assert.Contains("lbl_msg: 3 hints", first[2]);
        // A new player has the most hints there are: nothing is taken, the reward stays.
        Assert.Contains("popup: HintsOverloadPopup", first[3]);
        Assert.Contains("lbl_msg: 3 hints", first[3]);
        Assert.Equal(25, (int)User(data, "Guest_1")["hintsCount"]);

        SetHints(data, "Guest_1", 5);
        // With 5 hints, Accept takes the 3-hint reward: 5+3=8, the list empties and the start
        // screen drops its count label.
        var second = HostRun.Run(data, "wait 2; click StartScreenUI.OpenMessenger; wait 1; click MessengerScreenUI.Btn_Accept; wait 1; show; click MessengerScreenUI.Btn_Back; show").Split("> show");
        Assert.Contains("popup: none", second[1]);
        Assert.DoesNotContain("lbl_msg", second[1]);
        Assert.Contains("screen: StartScreenUI", second[2]);
        Assert.DoesNotContain("lbl_MessagesCount", second[2]);
        Assert.Equal(8, (int)User(data, "Guest_1")["hintsCount"]);
    }

    // A player's gift shows the sender's badge; an ask for hints is no gift: Accept's refreshed list leaves it out too.
    [Fact]
    public void GiftListShowsTheSendersBadgeAndNoAskAfterAccept()
    {
        var data = HostRun.NewData();
        // This run creates the only player, which the Single() below relies on.
        HostRun.Run(data, "wait 2");
        var all = JObject.Parse(File.ReadAllText(Path.Combine(data, "mlab.json")));
        var user = (JObject)((JObject)all["SKUsers"]).Properties().Single().Value;
        // The badge is set straight in the server record; the sender is the player itself, so its
        // gift should show that badge.
        user["__badge"] = (int)BadgeType.Pro;
        // Two messages from the player to itself, keyed by their counts: m7, a 7-hint Gift, and
        // m5, a 5-hint Ask.
        all["SKMessages"] = JObject.FromObject(new[] { (MessagesManager.MessageType.Gift, 7), (MessagesManager.MessageType.Ask, 5) }.ToDictionary(m => "m" + m.Item2,
            m => new { _id = "m" + m.Item2, to = (string)user["_id"], from = (string)user["_id"], messageType = m.Item1, contentType = MessagesManager.ContentType.Hints, count = m.Item2 }));
        File.WriteAllText(Path.Combine(data, "mlab.json"), all.ToString());
        bool badgeShown = false;
        var show = HostRun.LastShow(HostRun.InProcess(data, "wait 2; click StartScreenUI.OpenMessenger; wait 2; badge; click MessengerScreenUI.Btn_Accept; wait 1; show", line =>
        {
            if (line == "badge")
                badgeShown = Scene.Field<List<UnityEngine.UI.Image>>(Scene.Field<UIAvatar>(UnityEngine.Object.FindObjectOfType<MessengerItem>(), "avatar"), "badges").Single().gameObject.activeSelf;
            return line == "badge";
        }));
        Assert.True(badgeShown);
        Assert.Contains("typeLayouts_Player/lbl_msg: 7 hints", show);
        // The 5-hint Ask is missing from the list after Accept refreshes it.
        Assert.DoesNotContain("5 hints", show);
    }

    [Fact]
    public void HintsSentByAFriendReachThePlayerOncePerDayAndAreAcceptedUpToTheCap()
    {
        var data = HostRun.NewData();
        // This run connects the default Facebook account, which the later asserts read as Alex.
        HostRun.Run(data, "wait 2; click StartScreenUI.ConnectToFacebook; wait 2");
        // player2 logs in as Sam with the first account's id as a friend and sends to friends
        // twice; only one gift reaches the server.
        var sender = HostRun.Run(data, "wait 2; facebook 100000000000002 Sam 100000000000001; click StartScreenUI.ConnectToFacebook; wait 2; "
            + "click StartScreenUI.OpenMessenger; wait 1; click MessengerScreenUI.Btn_SendToFriends; wait 1; click MessengerScreenUI.Btn_SendToFriends; wait 1", "player2");
        var messages = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(data, "mlab.json")))["SKMessages"];
        var gift = (JObject)messages.Properties().Single().Value;
        Assert.Equal((string)User(data, "Alex")["_id"], (string)gift["to"]);
        Assert.Equal((string)User(data, "Sam")["_id"], (string)gift["from"]);
        Assert.Equal(10, (int)gift["count"]);

        SetHints(data, "Alex", 20);
        var shows = HostRun.Run(data, "wait 2; show; click StartScreenUI.OpenMessenger; wait 1; show; click MessengerScreenUI.Btn_Accept; wait 1; show").Split("> show");
        // Two messages: Sam's gift and the daily reward.
        Assert.Contains("lbl_MessagesCount: 2", shows[1]);
        Assert.Contains("typeLayouts_Player/lbl_msg: 10 hints", shows[2]);
        Assert.Contains("avaPrefab(Clone)/names0: Sam", shows[2]);
        Assert.Contains("typeLayouts_System/lbl_msg: 3 hints", shows[2]);
        // 20 + 10 reaches the cap: the gift is taken, the daily reward waits.
        Assert.Contains("popup: HintsOverloadPopup", shows[3]);
        Assert.DoesNotContain("10 hints", shows[3]);
        Assert.Contains("typeLayouts_System/lbl_msg: 3 hints", shows[3]);
        // 20+10=30 is stored as 25, so the daily 3 has no room left and waits.
        Assert.Equal(25, (int)User(data, "Alex")["hintsCount"]);
        // The taken gift is removed from SKMessages, and the waiting daily reward is not kept
        // there.
        Assert.Empty((JObject)JObject.Parse(File.ReadAllText(Path.Combine(data, "mlab.json")))["SKMessages"]);
    }

    [Fact]
    public void FacebookConnectTakesTheFacebookNameAndLogoutFromSettingsEndsIt()
    {
        var data = HostRun.NewData();
        // Shows settings before the Facebook connect, settings after it, and settings after
        // logging out.
        var shows = HostRun.Run(data, "wait 2; click StartScreenUI.OpenSettings; show; click SettingsPopup.ClosePopup; click StartScreenUI.ConnectToFacebook; wait 2; "
            + "click StartScreenUI.OpenMessenger; wait 1; click MessengerScreenUI.Btn_Back; click StartScreenUI.OpenSettings; show; click SettingsPopup.Btn_FBLogout; show").Split("> show");
        Assert.Contains("names0: Guest_1", shows[1]);
        Assert.DoesNotContain("[btn_fbLogout]", shows[1]);
        Assert.Contains("names0: Alex", shows[2]);
        Assert.Contains("[btn_fbLogout]", shows[2]);
        Assert.DoesNotContain("[btn_fbLogout]", shows[3]);
        var user = User(data, "Alex");
        // The saved avatar URL is built from the account's Facebook id.
        Assert.Equal("https://graph.facebook.com/100000000000001/picture?type=square&height=200&width=200", (string)user["avatarURL"]);
    }

    // The device keeps the Facebook login: a restart is still connected (Settings' logout, the player on the Friends tab).
    [Fact]
    public void FacebookPlayerIsStillConnectedAfterARestart()
    {
        var data = HostRun.NewData();
        HostRun.Run(data, "wait 2; click StartScreenUI.ConnectToFacebook; wait 2");
        var shows = HostRun.Run(data, "wait 2; click StartScreenUI.OpenSettings; show; click SettingsPopup.ClosePopup; click StartScreenUI.ShowRatingScreen; wait 1; "
            + "click LeaderboardsScreenUI.Btn_Friends; show").Split("> show");
        Assert.Contains("[btn_fbLogout]", shows[1]);
        Assert.Contains("names0: Alex", shows[2]);
    }

    [Fact]
    public void FilterIdsForgetsEarlierDaysAndSkipsWhoWasSentTheSameKindToday()
    {
        // A fresh save folder, so the sent-message log holds only the list set next.
        Application.persistentDataPath = HostRun.NewData();
        var today = DateTime.UtcNow.Date;
        // P1 was sent a Gift today, P2 a Gift yesterday and P3 an Ask today.
        SaveManager.SetSendedMessagesInfo(JsonWrapper.SerializeObject(new List<Msg>
        {
            new Msg { messageType = MessagesManager.MessageType.Gift, to = "P1", to_fbId = "F1", date = today },
            new Msg { messageType = MessagesManager.MessageType.Gift, to = "P2", to_fbId = "F2", date = today.AddDays(-1) },
            new Msg { messageType = MessagesManager.MessageType.Ask, to = "P3", to_fbId = "F3", date = today },
        }));
        // Only P1 is dropped, because it got the same kind today; P2's gift was from an earlier
        // day and P3's was an Ask.
        Assert.Equal(new[] { "P2", "P3" }, MessagesManager.FilterIds(new List<string> { "P1", "P2", "P3" }, MessagesManager.MessageType.Gift));
        // Facebook ids are matched as well: F1 is dropped and F3 kept.
        Assert.Equal(new[] { "F3" }, MessagesManager.FilterIds(new List<string> { "F1", "F3" }, MessagesManager.MessageType.Gift));
        // After FilterIds the stored log holds only P1 and P3, because entries from earlier days
        // are removed.
        Assert.Equal(new[] { "P1", "P3" }, JsonWrapper.DeserializeObject<List<Msg>>(SaveManager.GetSendedMessagesInfo()).Select(m => m.to));
        // Only today's Gift recipient, F1, is excluded.
        Assert.Equal(new[] { "F1" }, MessagesManager.GetExcludedFbIds(MessagesManager.MessageType.Gift));
    }
}
