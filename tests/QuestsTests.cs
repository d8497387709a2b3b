/*
 * Checks quests and tournament badges in two ways: whole runs through the host, with scripted
 * clicks checked against the text of each `show`, and in-process calls on an ActiveQuestsContainer
 * built from the shipped title data. Data() gives each host test a fresh folder whose player prefs
 * already hold TutorialDone. Quests() installs a new profile in PlayerProfile's private static
 * field by reflection, and Dispose clears that field after each test, so one test's profile is
 * never seen by the next. The in-process tests set dates and values by hand and then call
 * UpdateQuests to trigger renewals and level changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Issue 7: daily and lifetime quests advance and pay out; the levels screen shows badges.
public class QuestsTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so this null reset runs
    /// after every test in the class.
    /// </summary>
    public void Dispose() => typeof(PlayerProfile).GetField("playerData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    const string TutorialDone = "{\"TutorialState\": 100, \"TutorialSeen\": 1, \"InvitationShown\": 1}";
    /// <summary>
    /// One tournament match as a command string: wait, end the game, confirm in EndGamePopup, then
    /// wait 39 seconds. It is chained three times for the fourth city's tournament.
    /// </summary>
    const string Match = "wait 16; click GameScreenUI.EndGame; click EndGamePopup.FinishGame; wait 39; ";

    static string Data()
    {
        // CreateDirectory also makes the players and player1 parents and returns their info, whose
        // FullName is where the prefs file is written.
        var data = HostRun.NewData();
        File.WriteAllText(Directory.CreateDirectory(Path.Combine(data, "players", "player1")).FullName + "/PlayerPrefs.json", TutorialDone);
        return data;
    }

    [Fact]
    public void QuestAdvancedByAPlayedTournamentIsClaimedForMagicAndKept()
    {
        // Three cities passed with the briefing's test helper; the fourth won in a tournament passes the country.
        string Pass(int city) => $"click WTCountry.CityClicked {city}; pass 3; wait 3; ";
        var data = Data();
        // After the split on "> show", shows[0] is the text before the first show, and shows[1],
        // [2] and [3] follow in order: after cities 0 and 1, the lifetime list after the
        // tournament, and the list after the claim. WorldTourTests.PassCity handles the `pass`
        // lines.
        var shows = HostRun.InProcess(data, "wait 2; click StartScreenUI.StartTournament; " + Pass(0) + Pass(1) + "show; click QuestsPopup.CloseButton; " + Pass(2)
            + "click WTCountry.CityClicked 3; click CityBriefingPopup.PlayButton; " + Match + Match + Match + "wait 4; click TournamentWonPopup.Close; wait 3; "
            + "click BalloonPopup.goButton; click WorldTourScreen.OpenQuests; click QuestsPopup.Btn_Lifetime; show; click QuestsItem.Btn_Claim; wait 3; show", WorldTourTests.PassCity).Split("> show");
        // The second city opens the quests: four daily ones and the time to their renewal.
        Assert.Equal(4, Regex.Matches(shows[1], "lbl_progress: 0/").Count);
        // The timer is matched only by shape, an hh:mm:ss value after "Time left:", because its
        // value depends on the clock.
        Assert.Matches("lbl_timer: .*Time left:.* \\d\\d:\\d\\d:\\d\\d", shows[1]);
        // The lifetime quests: the country passed is ready, the tournament counted.
        Assert.Contains("lbl_name: Pass USA\n  QuestsPopup/content/item_prefab(Clone)/lbl_progress: 1/1", shows[2]);
        Assert.Contains("lbl_name: Play 10 tournaments\n  QuestsPopup/content/item_prefab(Clone)/lbl_progress: 1/10", shows[2]);
        // Magic goes from 10 before the claim to 13 after it, so claiming the country quest paid
        // 3, and that quest moved on to the next country at 0/1.
        Assert.Contains("WorldTourScreen/magicCount: 10", shows[2]);
        Assert.Contains("WorldTourScreen/magicCount: 13", shows[3]);
        Assert.Contains("lbl_name: Pass France\n  QuestsPopup/content/item_prefab(Clone)/lbl_progress: 0/1", shows[3]);

        // A second run on the same folder reads back what the first run saved: the paid magic, the
        // next country quest and the count of 1 tournament.
        var again = HostRun.LastShow(HostRun.Run(data, "wait 2; click StartScreenUI.StartTournament; click WorldTourScreen.OpenQuests; click QuestsPopup.Btn_Lifetime; show"));
        Assert.Contains("magicCount: 13", again);
        Assert.Contains("lbl_name: Pass France", again);
        Assert.Contains("lbl_progress: 1/10", again);
    }

    [Fact]
    public void LevelsScreenShowsTheBadgeOfTheTournamentsWonAndTheNext()
    {
        var data = Data();
        string Levels(int won)
        {
            var mlab = Path.Combine(data, "mlab.json");
            // On the first call mlab.json may not exist yet and is left as it is. Later calls
            // overwrite the stored win count, matching any number of digits.
            if (File.Exists(mlab))
                File.WriteAllText(mlab, Regex.Replace(File.ReadAllText(mlab), "\"tournamentsWonCount\": \\d+", "\"tournamentsWonCount\": " + won));
            return HostRun.LastShow(HostRun.Run(data, "wait 2; click StartScreenUI.OpenLevels; show"));
        }
        // With the values shown: 0 wins gives an empty badge name with Rookie at 1 next, 17 gives
        // Pro with Expert at 30 next, and 100 gives Legend with no next badge line at all.
        var none = Levels(0);
        Assert.Contains("currentBadgeName: (0)", none);
        Assert.Contains("nextBadgeName: Rookie (1)", none);
        var pro = Levels(17);
        Assert.Contains("currentBadgeName: Pro (17)", pro);
        Assert.Contains("nextBadgeName: Expert (30)", pro);
        var legend = Levels(100);
        Assert.Contains("currentBadgeName: Legend (100)", legend);
        Assert.DoesNotContain("nextBadgeName", legend);
    }

    // A profile in process: the title data's quests and an empty quest list.
    static ActiveQuestsContainer Quests()
    {
        EngineLoop.Reset();
        // The title data is read from the test output folder, and only its Quests section is
        // parsed into PlayfabTitleData.Quests.
        var title = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFabTitleData.json")));
        PlayfabTitleData.Quests = SKJson.FromJson<PlayfabTitleDataQuestsContainer>(title["Quests"].ToString());
        var profile = new PlayerProfile.PlayerData { activeQuests = new ActiveQuestsContainer() };
        typeof(PlayerProfile).GetField("playerData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, profile);
        // The container starts empty, so this first UpdateQuests fills the daily and lifetime
        // lists from the title data.
        profile.activeQuests.UpdateQuests();
        return profile.activeQuests;
    }

    [Fact]
    public void DailyQuestsRenewFromTheQueueOnlyAfter24Hours()
    {
        var quests = Quests();
        var daily = quests.dailyQuests.Select(q => q.targetQuestId).ToList();
        // Four daily quests, each of a different type.
        Assert.Equal(4, daily.Select(id => PlayfabTitleData.Quests.GetQuest(id).type).Distinct().Count());
        // The queue is copied before any renewal, so the quests that replace the dailies can be
        // compared with it later.
        var queued = quests.dailyQuestsQueue.ToList();
        quests.dailyQuests[0].curValue = 1;
        // 23 hours is under a day: UpdateQuests keeps the same quests and their progress of 1.
        quests.lastUpdateDate = DateTime.Now.AddHours(-23);
        quests.UpdateQuests();
        Assert.Equal(daily, quests.dailyQuests.Select(q => q.targetQuestId));
        Assert.Equal(1, quests.dailyQuests[0].curValue);
        // 25 hours is over a day: the dailies are taken from the front of the saved queue, all
        // progress goes back to 0, and the date is set to today at midnight.
        quests.lastUpdateDate = DateTime.Now.AddHours(-25);
        quests.UpdateQuests();
        Assert.Equal(DateTime.Now.Date, quests.lastUpdateDate);
        Assert.Equal(queued, quests.dailyQuests.Take(queued.Count).Select(q => q.targetQuestId));
        Assert.All(quests.dailyQuests, q => Assert.Equal(0, q.curValue));
    }

    [Fact]
    public void ClaimedLifetimeQuestGivesWayToItsNextLevelAndTheCountryPassQuestToTheNextCountry()
    {
        var quests = Quests();
        for (int level = 1; level <= 3; level++)
        {
            var pass = quests.GetQuest(Quest.Type.CityPass, Quest.TimeType.Lifetime);
            Assert.Equal(("lifetime_citypass_" + level, 0, false), (pass.targetQuestId, pass.curValue, pass.IsReadyToClaim()));
            // Setting curValue to the target makes the quest ready. After the claim, UpdateQuests
            // swaps in the next level, lifetime_citypass_2 and then 3, each starting at 0.
            pass.curValue = pass.GetQuest().targetValue;
            Assert.True(pass.IsReadyToClaim());
            pass.isClaimed = true;
            quests.UpdateQuests();
        }
        // No fourth level replaces the third one, so after its claim the city pass quest stays
        // claimed.
        Assert.True(quests.GetQuest(Quest.Type.CityPass, Quest.TimeType.Lifetime).isClaimed);

        // The same object is kept across claims: UpdateQuests updates it in place, setting
        // curValue to the next country and clearing isClaimed.
        var country = quests.GetQuest(Quest.Type.CountryPass, Quest.TimeType.Lifetime);
        for (int next = 1; next < 3; next++)
        {
            Assert.False(country.IsReadyToClaim());
            // Readiness comes from WTProgress and not from curValue, so opening country `next`
            // alone makes the quest ready.
            PlayerProfile.WTProgress.OpenCountry(next);
            Assert.True(country.IsReadyToClaim());
            country.isClaimed = true;
            quests.UpdateQuests();
            Assert.Equal((next, false), (country.curValue, country.isClaimed));
        }
        // The last country is ready once all its cities are passed.
        for (int city = 0; city < 4; city++)
        {
            Assert.False(country.IsReadyToClaim());
            PlayerProfile.WTProgress.PassCity(2, city, new bool[3]);
        }
        Assert.True(country.IsReadyToClaim());
    }
}
