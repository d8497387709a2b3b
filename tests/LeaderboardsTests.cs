/*
 * Tests the weekly leaderboard, the contest popup, and how names, avatars and ranks reach the
 * board. Most tests drive the host with typed lines, either as a new process through HostRun.Run
 * or in this process through Run here, where a 'score N' line calls PlayerProfile.AddScore
 * directly. The assertions read the text after each '> show'. Some tests edit the data folder's
 * saved files between runs, and others call LeaderboardsManager and PlayerProfile members
 * directly, one of them through reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class LeaderboardsTests
{
    static string Named(string name)
    {
        // Typed prefix that opens training and names the player through the invitation popup, so
        // that name is the one later read from the board.
        return "wait 2; click StartScreenUI.StartTraining; type UserInvitationPopup.input " + name + "; click UserInvitationPopup.OkButton; wait 1; ";
    }

    // A device's start in this process; at `score N` the test's own call adds to the weekly score, as only a won city does.
    static string Run(string data, string input, string player = "player1")
    {
        return HostRun.InProcess(data, input, line =>
        {
            // Substring(6) skips "score ", so "score 700" adds 700; returning true keeps the
            // session from also running the line.
            if (line.StartsWith("score "))
                PlayerProfile.AddScore(int.Parse(line.Substring(6)));
            return line.StartsWith("score ");
        }, player);
    }

    // (name, score, rank) of each entry on the shown board, top first.
    static string[] Board(string show)
    {
        // Each match yields one row's name, score and rank. Each \s+\S+ crosses to the next
        // label's path prefix, so the three labels must follow one another in this order.
        return Regex.Matches(show, @"names0: (\w+)\s+\S+scoreLabels0: (\d+)\s+\S+lbl_rank: (\d+)").Select(m => m.Groups[1] + " " + m.Groups[2] + " " + m.Groups[3]).ToArray();
    }

    [Fact]
    public void BoardListsPlayersByWeeklyScoreAndCachedBoardMovesOnlyThePlayer()
    {
        var data = HostRun.NewData();
        // Alice's run saves a weekly score of 700 in the shared data folder before Bob's run reads
        // the board.
        Run(data, Named("Alice") + "score 700; wait 1", "alice");
        var output = Run(data, Named("Bob") + "score 900; wait 1; click StartScreenUI.ShowRatingScreen; wait 1; show; "
            + "click LeaderboardsScreenUI.Btn_Back; score 100; wait 1; click StartScreenUI.ShowRatingScreen; wait 1; show", "bob");
        var shows = output.Split("> show");
        Assert.Contains("screen: LeaderboardsScreenUI", shows[1]);
        Assert.Matches(@"lbl_timeLeft: \d d \d+ h \d+ m", shows[1]);
        Assert.Equal(new[] { "Bob 900 1", "Alice 700 2" }, Board(shows[1]));
        // After Bob's extra 100 (900+100=1000), only his row changes; Alice stays at 700.
        Assert.Equal(new[] { "Bob 1000 1", "Alice 700 2" }, Board(shows[2]));

        // A fresh process for bob still shows 1000, so the added score outlived the in-process
        // run.
        var again = HostRun.LastShow(HostRun.Run(data, "wait 2; show", "bob"));
        Assert.Contains("scoreLabels0: 1000", again);
    }

    [Fact]
    public void ContestPopupShowsNextMilestoneAndOpensOnStartAfterAWeeklyReset()
    {
        var data = HostRun.NewData();
        var output = Run(data, "wait 2; score 900; wait 1; click StartScreenUI.ShowRatingScreen; wait 1; "
            + "click LeaderboardsScreenUI.Btn_ContestRules; show; click MagicContestPopup.CloseButton; click LeaderboardsScreenUI.Btn_Back; show");
        var shows = output.Split("> show");
        Assert.Contains("popup: MagicContestPopup", shows[1]);
        // Progress is shown as the score against the next milestone: 900 out of 1500.
        Assert.Contains("playerScore: 900/1500", shows[1]);
        Assert.Contains("curReward: 2", shows[1]);
        Assert.Matches(@"timeText: \dd \d+h \d+m", shows[1]);
        Assert.Contains("popup: none", shows[2]);

        var prefs = Path.Combine(data, "players", "player1", "PlayerPrefs.json");
        // Rewriting CurContestResetTime in the saved prefs to a past date makes the next start
        // treat the weekly contest as reset, so the popup opens by itself on the start screen
        // after leaving the board.
        File.WriteAllText(prefs, Regex.Replace(File.ReadAllText(prefs), "\"CurContestResetTime\": \"[^\"]*\"", "\"CurContestResetTime\": \"01/01/2001 00:00:00\""));
        var start = HostRun.LastShow(HostRun.Run(data, "wait 2; click StartScreenUI.ShowRatingScreen; wait 1; click LeaderboardsScreenUI.Btn_Back; show"));
        Assert.Contains("screen: StartScreenUI", start);
        Assert.Contains("popup: MagicContestPopup", start);
        Assert.Contains("playerScore: 900/1500", start);
    }

    [Fact]
    public void TutorialContestStepShowsTheContestTimeThenTheLevelsStep()
    {
        // Starts from saved prefs with TutorialState 80 and the invitation already shown, so
        // entering a tournament leads to the contest step of the tutorial.
        var shows = HostRun.Run(WorldTourTests.Data("{\"TutorialState\": 80, \"TutorialSeen\": 1, \"InvitationShown\": 1}"), "wait 2; click StartScreenUI.StartTournament; click StarterPackPopup.CloseButton; show; click MagicContestPopup.CloseButton; show").Split("> show");
        Assert.Matches(@"timeText: \dd \d+h \d+m", shows[1]);
        Assert.Contains("popup: TutorialPopup", shows[2]);
        Assert.Contains("[levelsView]", shows[2]);
    }

    // Each player's name and avatar reach the board: a guest's, a named player's chosen ones, a Facebook player's.
    [Fact]
    public void BoardRowsShowEachPlayersNameAndAvatar()
    {
        var data = HostRun.NewData();
        // Creates three players in one folder: a guest, Bob with avatar 3 chosen, and one
        // connected through Facebook.
        HostRun.Run(data, "wait 2", "guest");
        HostRun.Run(data, "wait 2; click StartScreenUI.StartTraining; click SelectingAvatar#3.Select; type UserInvitationPopup.input Bob; click UserInvitationPopup.OkButton; wait 1", "bob");
        HostRun.Run(data, "wait 2; click StartScreenUI.ConnectToFacebook; wait 2", "fb");
        var file = Path.Combine(data, "playfab.json");
        var state = JObject.Parse(File.ReadAllText(file));
        int score = 300;
        foreach (var player in state["Players"])
            player["Statistics"]["Weekly Score"] = score += 100;
        File.WriteAllText(file, state.ToString());
        // A fourth player, viewer, only opens the board, so its rows are the three seeded ones.
        var show = HostRun.LastShow(HostRun.Run(data, "wait 2; click StartScreenUI.ShowRatingScreen; wait 1; show", "viewer"));
        Assert.Equal(new[] { "Alex 600 1", "Bob 500 2", "Guest_1 400 3" }, Board(show));
        // The guest and the Facebook player show avatar_0, and Bob shows the avatar_3 he chose.
        Assert.Equal(new[] { "avatar_0", "avatar_3", "avatar_0" }, Regex.Matches(show, @"avaPrefab\(Clone\): avatar (\w+)").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void DuplicatedRanksMoveOnKeepingJumps()
    {
        var board = new LeaderboardsManager.Leaderboard();
        foreach (int rank in new[] { 1, 1, 1, 5, 5, 4 })
            board.Add(new LeaderboardsManager.LeaderboardEntry { rank = rank });
        // HandleDuplicatedRanks is private static, so it is reached through reflection.
        typeof(LeaderboardsManager).GetMethod("HandleDuplicatedRanks", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { board });
        // Traced: 1 stays, the next 1 becomes 2, the next becomes 3, 5 is kept because it is above
        // 3, the second 5 becomes 6, and 4 becomes 7. A rank not above the previous one is raised
        // to previous+1, and higher ranks keep their jumps.
        Assert.Equal(new[] { 1, 2, 3, 5, 6, 7 }, board.Select(a => a.rank));
    }

    [Fact]
    public void EntrySentWithoutTagsHasNoBadge()
    {
        // JSON with no badge field at all deserializes to BadgeType.None.
        Assert.Equal(BadgeType.None, PlayFab.Json.JsonWrapper.DeserializeObject<LeaderboardsManager.LeaderboardEntry>("{\"rank\": 1, \"name\": \"Bob\"}").Badge);
    }

    [Fact]
    public void WonTournamentPassingMilestonesSendsTheirMagicAsSelfGifts()
    {
        EngineLoop.Reset();
        var session = new Session();
        session.StartBackend(HostRun.NewData(), "p");
        session.StartScene(false);
        // Two frames let the scene's start run before the score is set.
        EngineLoop.Run(2);
        PlayerProfile.curTournamentPoints = 1500;
        // Puts both the tournament points and the weekly score at 1500, which passes milestones
        // that had not been reached before the TournamentWon popup.
        PlayerProfile.AddScore(1500);
        Popup.ShowPopup(PopupType.TournamentWon);
        EngineLoop.Run(10);
        var gifts = MessagesManager.LocalMessages.Where(m => !m.IsDailyReward() && m.contentType == MessagesManager.ContentType.Magic);
        // Daily rewards are filtered out; the two magic self-gifts, 1 and 2, match the passed
        // milestones, and the contest reward then moves on to 3.
        Assert.Equal(new[] { 1, 2 }, gifts.Select(m => m.count));
        Assert.Contains("contest/curReward: 3", Session.Show());
    }
}
