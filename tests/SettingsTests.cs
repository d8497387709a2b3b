/*
 * Checks settings persistence, lost connection, avatar choice and image loading, analytics
 * forwarding and mLab maintenance calls. The host tests run a command script and read the text
 * after each `show`; some run twice on one data folder to see what a restart keeps. The in-process
 * tests reset EngineLoop and set static paths or title settings, then advance time with
 * EngineLoop.Run so that coroutines and callbacks finish before the asserts. Local HTTP and mLab
 * servers are closed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Facebook.Unity;
using Firebase.Analytics;
using MLab.StandIn;
using UnityEngine;
using Xunit;

// Settings, connection loss, avatars, analytics, exit, mLab maintenance.
public class SettingsTests
{
    [Fact]
    public void SoundAndMusicTogglesSurviveARestart()
    {
        var data = HostRun.NewData();
        var first = HostRun.Run(data, "wait 2; click StartScreenUI.OpenSettings; click SettingsPopup.ChangeSound; click SettingsPopup.ChangeMusic; click SettingsPopup.CustomerCare; show");
        Assert.Contains("popup: SettingsPopup [soundDisabled] [musicDisabled] [btn_SoundDisabled] [btn_MusicDisabled]", first);
        // The mail link's body carries the URL-encoded text "User id: " followed by a 36-character
        // hex-and-dash id.
        Assert.Matches("opened: mailto:support@.*body=User%20id%3A%20[0-9a-f-]{36}%0A", first);
        // The second run only opens the settings, so both disabled flags must come from saved
        // data.
        var second = HostRun.LastShow(HostRun.Run(data, "wait 2; click StartScreenUI.OpenSettings; show"));
        Assert.Contains("popup: SettingsPopup [soundDisabled] [musicDisabled]", second);
    }

    [Fact]
    public void LostConnectionAtTheStartShowsThePopupAndOkLogsInAgain()
    {
        // With the backend off before the start, the first show has the connection popup. OK after
        // turning it back on logs in and leaves the start screen with no popup.
        var output = HostRun.Run(HostRun.NewData(), "backend off; wait 2; show; backend on; click ConnectionFailedPopup.OkButton; wait 2; show");
        Assert.Contains("popup: ConnectionFailedPopup [buttonOK]", output.Split("> show")[1]);
        Assert.Contains("screen: StartScreenUI\npopup: none", HostRun.LastShow(output));
    }

    [Fact]
    public void LostConnectionPausesAGameUntilFoundAndExitLeavesTheGame()
    {
        // The backend goes off ten seconds into the practice match and stays off for six seconds
        // before the first show.
        var output = HostRun.Run(HostRun.NewData(), "wait 2; click StartScreenUI.StartTraining; type UserInvitationPopup.input Alice; click UserInvitationPopup.OkButton; "
            + "click TutorialPopup.ContinueButton; click TutorialPopup.ContinueButton; click TutorialPopup.ContinueButton; click TutorialPopup.ContinueButton; wait 10; "
            + "backend off; wait 6; show; backend on; wait 6; click ConnectionFailedPopup.OkButton; wait 4; show; click GameScreenUI.ExitGame; click ExitConfirmationPopup.Exit; show");
        // Skip(1) drops the text before the first show, so shows[0] to shows[2] are the three
        // shows in order.
        var shows = output.Split("> show").Skip(1).ToArray();
        Assert.Contains("popup: ConnectionFailedPopup [buttonOK]", shows[0]);
        Assert.Contains("state: Paused", shows[0]);
        Assert.Contains("popup: none", shows[1]);
        // The trailing newline makes the state exactly Play at the end of its line.
        Assert.Contains("state: Play\n", shows[1]);
        Assert.Contains("screen: StartScreenUI", shows[2]);
    }

    [Fact]
    public void ExitFromTheStartScreenQuitsTheApplication()
    {
        var output = HostRun.Run(HostRun.NewData(), "wait 2; key escape; show; click ExitConfirmationPopup.Exit; show");
        Assert.Contains("popup: ExitConfirmationPopup [exitAppStuff]", output);
        // Exit quits the application, so the run stops there: the output ends with that command
        // and the second show never prints.
        Assert.EndsWith("> click ExitConfirmationPopup.Exit", output.TrimEnd());
    }

    [Fact]
    public void ChosenAvatarIndexIsShownAtTheNextStart()
    {
        var data = HostRun.NewData();
        // Avatar 3 is picked before the name is confirmed. The next run shows avatar_3 with no
        // clicks.
        HostRun.Run(data, "wait 2; click StartScreenUI.StartTraining; click SelectingAvatar#3.Select; type UserInvitationPopup.input Alice; click UserInvitationPopup.OkButton");
        var show = HostRun.LastShow(HostRun.Run(data, "wait 2; show"));
        Assert.Contains("playerPrefab(Clone): avatar avatar_3", show);
    }

    // A PNG's header: all that the Texture2D stand-in reads (its size).
    static byte[] Png(byte width, byte height) => new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, width, 0, 0, 0, height };

    /// <summary>
    /// The callbacks only set fields of the captured tuple. Half a second of engine time lets the
    /// load finish before the tuple is returned.
    /// </summary>
    static (Sprite, bool) Load(string url)
    {
        (Sprite sprite, bool failed) got = (null, false);
        ImagesLoader.I.LoadImage(url, s => got.sprite = s, () => got.failed = true);
        EngineLoop.Run(0.5f);
        return got;
    }

    [Fact]
    public void AvatarImagesComeFromTheIndexTheCacheOrTheServerElseFail()
    {
        EngineLoop.Reset();
        Scene.Build(true);
        Application.persistentDataPath = HostRun.NewData();
        // A listener on port 0 gets a free port from the system. It is stopped at once so
        // HttpListener can bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        var http = new HttpListener();
        http.Prefixes.Add(root);
        http.Start();
        new Thread(() =>
        {
            try
            {
                // Serves ava.png as a 7-by-5 header and returns 404 for any other path. http.Close
                // in the finally makes GetContext throw, which ends the loop, and the catch lets
                // the background thread finish quietly.
                for (HttpListenerContext c; (c = http.GetContext()) != null; c.Response.Close())
                    if (c.Request.Url.AbsolutePath == "/ava.png")
                        c.Response.OutputStream.Write(Png(7, 5));
                    else
                        c.Response.StatusCode = 404;
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        try
        {
            // A bare index is loaded as the named avatar sprite, without the network.
            Assert.Equal("avatar_2", Load("2").Item1.name);
            Assert.Equal(7, Load(root + "ava.png").Item1.texture.width);
            // A downloaded image is written to the cache path built from its URL.
            Assert.True(File.Exists(CachePath(root + "ava.png")));
            File.WriteAllBytes(CachePath(root + "cached.png"), Png(9, 3));
            // The server would answer 404 for cached.png, so a height of 3 shows that the file was
            // read from the cache.
            Assert.Equal(3, Load(root + "cached.png").Item1.texture.height);
            // A 404 with nothing in the cache calls the failure callback and leaves the sprite
            // null.
            Assert.Equal((null, true), Load(root + "missing.png"));
            // A {resources} url is read from the Resources alone: missing there, it fails each time, though its file name is cached.
            File.WriteAllBytes(CachePath("{resources}/gone"), Png(9, 3));
            Assert.Equal((null, true), Load("{resources}/gone"));
            Assert.Equal((null, true), Load("{resources}/gone"));
        }
        finally
        {
            http.Close();
        }
    }

    /// <summary>
    /// Convert.ToHexString gives uppercase hex, so the MD5 of the UTF-8 URL forms the file name in
    /// the Avatars folder.
    /// </summary>
    static string CachePath(string url) => Path.Combine(Application.temporaryCachePath, "Avatars", Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))) + ".png");

    [Fact]
    public void AnalyticsEventsReachFacebookAndFirebaseWithTypedParameters()
    {
        AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.FinishPractice, new Dictionary<string, object> { { "IsWin", true }, { "Stars", 2 }, { "City", "Paris" } });
        Assert.Equal("FinishPractice", FBStandIn.AppEvents.Last().Name);
        var sent = FirebaseAnalytics.LoggedEvents.Last();
        Assert.Equal("FinishPractice", sent.Name);
        // Firebase gets typed values: the bool as the string "TRUE", the int widened to long, and
        // the string unchanged.
        Assert.Equal(new object[] { "TRUE", 2L, "Paris" }, sent.Parameters.Select(p => p.Value));
    }

    [Fact]
    public void MaintenanceCallsFindAndDeleteGamesWhoseDeckIsGone()
    {
        EngineLoop.Reset();
        var dir = HostRun.NewData();
        var server = new MLabServer(Path.Combine(dir, "mlab.json"), "key");
        server.Start();
        PlayfabTitleData.Settings = new PlayfabTitleData.TitleSettings { MLabBaseUrl = server.BaseUrl, MLabDBName = "db", MLabKey = "key" };
        var cwd = Environment.CurrentDirectory;
        // The working directory is restored in finally, so later tests do not resolve paths under
        // this data folder.
        Directory.CreateDirectory(Path.Combine(dir, "D:"));
        Environment.CurrentDirectory = dir; // the calls write their lists to D:/
        try
        {
            var mlab = MLabCalls.I;
            // One deck and two games are seeded, and game2 points at a deck id that does not
            // exist.
            mlab.UpdateDocument(MLabCalls.Collection.SKDecks, "deck1", "{\"deck\":\"0_1\"}", null, null, false);
            mlab.UpdateDocument(MLabCalls.Collection.SKGames, "game1", "{\"deckId\":\"deck1\"}", null, null, false);
            mlab.UpdateDocument(MLabCalls.Collection.SKGames, "game2", "{\"deckId\":\"gone\"}", null, null, false);
            EngineLoop.Run(0.2f);

            var tools = MLabTempStuff.I;
            // Starting both at -1 makes the assert fail if a count callback never runs.
            int decks = -1, games = -1;
            tools.GetDecksCount(n => decks = n);
            tools.GetGamesCount(n => games = n);
            EngineLoop.Run(0.2f);
            // One deck and two games; these counts decide how many pages the id fetches below
            // read.
            Assert.Equal((1, 2), (decks, games));
            // The pages that the counts fill, the last one short: the one deck at once, both games.
            List<MLabDeck> deckList = null;
            List<MLabGame> all = null;
            tools.StartCoroutine(tools.GetDeckIds(decks, d => deckList = d));
            EngineLoop.Run(0.5f);
            tools.StartCoroutine(tools.GetGamesIds(games, g => all = g));
            EngineLoop.Run(0.5f);
            Assert.Equal("deck1", deckList.Single()._id);
            Assert.Equal(new[] { "game1", "game2" }, all.Select(g => g._id).Order());

            // A lookup that fails marks no game as deckless.
            List<MLabGame> orphans = null;
            // With the server unreachable the lookup fails, and the callback still gets a list, an
            // empty one.
            server.Reachable = false;
            tools.StartCoroutine(tools.GetGamesWithoutDecks(all, g => orphans = g));
            EngineLoop.Run(0.5f);
            Assert.Empty(orphans);
            server.Reachable = true;
            tools.StartCoroutine(tools.GetGamesWithoutDecks(all, g => orphans = g));
            EngineLoop.Run(0.5f);
            Assert.Equal("game2", orphans.Single()._id);

            // Only game2 is deleted, so the game count drops from 2 to 1.
            tools.StartCoroutine(tools.DeleteGames(orphans, null));
            EngineLoop.Run(0.5f);
            tools.GetGamesCount(n => games = n);
            EngineLoop.Run(0.2f);
            Assert.Equal(1, games);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            server.Stop();
        }
    }
}
