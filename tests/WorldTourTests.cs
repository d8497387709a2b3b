/*
 * World tour tests that play real matches through HostRun.Live with a simple automatic Klondike
 * player. NextMove picks one move from a printout, and PlayMatch repeats it until the match is
 * won, interrupted by a popup or out of moves and magic. Data seeds player1's PlayerPrefs before
 * the first start, and PassCity handles the `pass` script line for HostRun.InProcess through
 * reflection. The last test works on PlayerProfile's static data directly and clears it
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

// Issue 6: the world tour, tournaments of three matches, stars, the next country.
public class WorldTourTests
{
    static readonly string[] Suits = { "PileSuitDiamond", "PileSuitHeart", "PileSuitSpade", "PileSuitClub" };
    /// <summary>
    /// "##" gets rank -9, so a hidden card never fits anywhere; otherwise the rank starts at the
    /// third character, so "2_11" gives 11.
    /// </summary>
    static int Rank(string c) => c == "##" ? -9 : int.Parse(c.Substring(2));

    // A plain Klondike player reading `show`: to the suits, a run that uncovers a card, the waste to the table, the deck; null when stuck.
    static string NextMove(string show, ref int draws)
    {
        // Maps each pile name to its cards in the order Deck, Waste, four suit piles, then seven
        // table piles, so skipping six keys leaves the table piles.
        var p = new[] { "Deck", "Waste" }.Concat(Suits).Concat(Enumerable.Range(1, 7).Select(i => "PileTable" + i)).ToDictionary(n => n, n => HostRun.Pile(show, n).ToList());
        var tables = p.Keys.Skip(6).ToList();
        // An empty pile takes only a king (13). Otherwise the card must be one rank lower than the
        // top card, with suit digits 0–1 on one side and 2–3 on the other, e.g. "2_6" onto "0_7".
        bool Fits(string c, string pile) => p[pile].Count == 0 ? Rank(c) == 13 : Rank(p[pile].Last()) == Rank(c) + 1 && p[pile].Last()[0] < '2' != c[0] < '2';
        // First choice: any face-up table top, or the waste top, that can go onto its suit pile.
        foreach (var c in tables.Append("Waste").Where(t => p[t].Count > 0).Select(t => p[t].Last()).Where(c => c != "##"))
            if (Rank(c) == p[Suits[c[0] - '0']].Count + 1)
                return $"drag {c} {Suits[c[0] - '0']}";
        foreach (var t in tables.Where(t => p[t].Any(c => c != "##")))
        {
            int hidden = p[t].Count(c => c == "##");
            // Next, the lowest face-up card of a table pile moves with everything above it.
            // `hidden` is that card's index, and a card already at the bottom of its pile is not
            // moved onto an empty pile.
            foreach (var u in tables.Where(u => u != t && Fits(p[t][hidden], u) && (hidden > 0 || p[u].Count > 0)))
                return $"drag {p[t][hidden]} {u}";
        }
        foreach (var u in tables.Where(u => p["Waste"].Count > 0 && Fits(p["Waste"].Last(), u)))
            return $"drag {p["Waste"].Last()} {u}";
        // Counts draws in a row. Once they pass deck + waste + 1, a full pass through the deck has
        // found nothing, so the move is null; with 10 in the deck and 5 in the waste, 17 draws are
        // allowed.
        return draws++ <= p["Deck"].Count + p["Waste"].Count + 1 ? "tap deck" : null;
    }

    // One match: true for all four kings (magic when stuck); with no magic left it ends the match ahead on points.
    static bool PlayMatch(HostRun.Live host)
    {
        int draws = 0;
        var show = host.Do("show");
        // Waits up to 30 seconds for the match to reach the Play state.
        for (int i = 0; i < 30 && !show.Contains("state: Play"); i++)
            show = host.Do("wait 1; show");
        // At most 500 moves, and the loop stops as soon as a popup opens or the state leaves Play.
        for (int n = 0; n < 500 && show.Contains("popup: none") && show.Contains("state: Play"); n++)
        {
            var move = NextMove(show, ref draws);
            // Any move other than a draw resets the draw count.
            draws = move == "tap deck" ? draws : 0;
            // Stuck with no magic left: the test ends the match itself, waits 31 seconds and
            // reports it as not won.
            if (move == null && show.Contains("magicCount: 0"))
            {
                host.Do("click GameScreenUI.EndGame; click EndGamePopup.FinishGame; wait 31");
                return false;
            }
            // Stuck with magic left: uses magic instead.
            show = host.Do((move ?? "click GameScreenUI.Magic") + "; show");
        }
        return show.Contains("state: Won");
    }

    // `pass <stars>`: the test's own in-process call of the briefing's cheat (no button calls it), passing its city with that many stars.
    internal static bool PassCity(string line)
    {
        // Calls the non-public PassCity method on the popup that is open, so that popup must be a
        // CityBriefingPopup.
        if (line.StartsWith("pass "))
            typeof(CityBriefingPopup).GetMethod("PassCity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Popup.CurrentPopup, new object[] { int.Parse(line.Substring(5)) });
        // Tells the caller whether the line was a `pass` line.
        return line.StartsWith("pass ");
    }

    internal static string Data(string prefs)
    {
        var data = HostRun.NewData();
        // Writes the given JSON as player1's PlayerPrefs in a fresh data directory.
        File.WriteAllText(Directory.CreateDirectory(Path.Combine(data, "players", "player1")).FullName + "/PlayerPrefs.json", prefs);
        return data;
    }

    internal const string TutorialDone = "{\"TutorialState\": 100, \"TutorialSeen\": 1, \"InvitationShown\": 1}";

    [Fact]
    public void TournamentWonStarsTheCityForEachAllKingsMatchAndOpensTheNext()
    {
        // A new player (two tournaments won in a row on this device) goes from the first practice to New York.
        var data = Data("{\"TournamentsWonInRow\": 2}");
        int stars = 0;
        string won, map;
        using (var host = new HostRun.Live(data))
        {
            // Gets the new player through naming, the tutorial popups and one training match
            // before the world tour map is used.
            host.Do("wait 2; click StartScreenUI.StartTournament; type UserInvitationPopup.input Ann; click UserInvitationPopup.OkButton; click TutorialPopup.CloseButton; wait 8; "
                + "click TutorialPopup.CloseButton; wait 2; click GameScreenUI.hintButton; click GameScreenUI.EndGame; click EndGamePopup.FinishGame; wait 31; click GameFinishedPopup.PlayAnotherTraining");
            var briefing = host.Do("click WTCountry.CityClicked 0; show");
            Assert.Contains("cityDesc: The city that never sleeps", briefing);
            Assert.Contains("TournamentScreenUI/cityName: New York", host.Do("click CityBriefingPopup.PlayButton; click TutorialPopup.ContinueButton; click TutorialPopup.ContinueButton; show"));
            for (int stage = 0; stage < 3; stage++)
            {
                // Three stages, and each match won with all kings adds one star to the city.
                stars += PlayMatch(host) ? 1 : 0;
                host.Do("wait 10; click TutorialPopup.CloseButton");
            }
            won = host.Do("wait 8; show");
            map = host.Do("click TournamentWonPopup.Close; click RateAppPopup.StarClicked 2; click RateAppPopup.RateButton; wait 6; show");
            // The won tournament's screen is left behind: an outage keeps the map.
            Assert.Contains("screen: WorldTourScreen", host.Do("backend off; wait 6; show"));
        }
        // Singleline lets `.*` cross lines from the popup's header to its points.
        var points = Regex.Match(won, "popup: TournamentWonPopup.*curPoints: (\\d+)", RegexOptions.Singleline).Groups[1].Value;
        Assert.Contains($"playerScore: {points}/", won);
        Assert.Contains("opened: mailto:support@", map);
        Assert.True(stars > 0);
        Assert.Contains($"city New York: open, stars {stars}", map);
        Assert.Contains("city Chicago: open", map);
        // Winning lifts the tournament lock without spending a free unlock.
        Assert.Contains("\"freeTournamentUnlocks\": 10", File.ReadAllText(Path.Combine(data, "mlab.json")));

        // A fresh start on the same data shows that the points, the badge progress and the city
        // stars were saved.
        var again = HostRun.Run(data, "wait 2; show; click StartScreenUI.StartTournament; show").Split("> show");
        Assert.Contains($"scoreLabels0: {points}", again[1]);
        Assert.Contains("nextBadgeName: Amateur (5)", again[1]);
        Assert.Contains($"city New York: open, stars {stars}", again[2]);
        Assert.Contains("city Chicago: open, stars 0", again[2]);
    }

    [Fact]
    public void LostMatchEndsTheTournamentAndLocksItUntilAFreeUnlock()
    {
        // The other side of a live quarter-final gets all the kings.
        var shows = HostRun.Run(Data(TutorialDone), "wait 2; backend pvp on; click StartScreenUI.StartTournament; click WTCountry.CityClicked 0; click CityBriefingPopup.PlayButton; "
            + "wait 3; photon join; wait 16; photon 3; wait 1; show; click GameFinishedPopup.OkButtonPressed; show; click LostWaitPopup.CloseButton; click WTCountry.CityClicked 0; show; "
            + "click LostWaitPopup.PlayClick; show").Split("> show");
        Assert.Contains("[lost]", shows[1]);
        Assert.Contains("popup: LostWaitPopup [lostStuff] [freeStuff]", shows[2]);
        Assert.Contains("stoppedText: You stopped at stage 1", shows[2]);
        Assert.Matches("unlockTimer/text: 00:0[78]:", shows[2]);
        Assert.Contains("free_text: 10 free unlocks", shows[2]);
        Assert.Contains("popup: LostWaitPopup [waitStuff] [freeStuff]", shows[3]);
        Assert.Contains("popup: CityBriefingPopup", shows[4]);
    }

    [Fact]
    public void BalloonOpensTheNextCountryWhenItsStarsAreReachedAndTheCountryIsPassed()
    {
        // The briefing's test helper passes a city with some stars.
        string Pass(int city, int stars) => $"click WTCountry.CityClicked {city}; pass {stars}; wait 3; click QuestsPopup.CloseButton; ";
        // Cities 0–2 get 2 stars each and city 3 gets 1, so 7 of the 8 needed, and `go` must not
        // move on. Passing city 3 again with 2 adds one new star, which makes 8/8, and `go` then
        // opens the next country.
        var shows = HostRun.InProcess(Data(TutorialDone), "wait 2; click StartScreenUI.StartTournament; " + Pass(0, 2) + Pass(1, 2) + Pass(2, 2) + Pass(3, 1)
            + "show; click BalloonPopup.goButton; show; click BalloonPopup.CloseButton; " + Pass(3, 2) + "show; click BalloonPopup.goButton; show", PassCity).Split("> show");
        Assert.All(shows.Skip(1).Take(2), show => Assert.Contains("BalloonPopup/stars: 7/8", show));
        Assert.Contains("BalloonPopup/stars: 8/8", shows[3]);
        Assert.Contains("countryName: France", shows[4]);
        Assert.Contains("city Paris: open, stars 0\n  city Lyon: locked", shows[4]);
    }

    [Fact]
    public void PassCityCountsOnlyNewStarsKeepsTheOldOnesAndOpensTheNextCity()
    {
        // Sets the static profile data to a fresh PlayerData so that WTProgress starts empty; the
        // finally block sets it back to null.
        var profile = typeof(PlayerProfile).GetField("playerData", BindingFlags.NonPublic | BindingFlags.Static);
        profile.SetValue(null, new PlayerProfile.PlayerData());
        try
        {
            var wt = PlayerProfile.WTProgress;
            // PassCity returns the indices of newly won stars, here 0 and 2. It opens the next
            // city but not the one after it, then gives {1} for the one missing star and nothing
            // when all three are held already.
            Assert.Equal(new[] { 0, 2 }, wt.PassCity(0, 0, new[] { true, false, true }));
            Assert.True(wt.GetCityOpened(0, 1) && !wt.GetCityOpened(0, 2));
            Assert.Equal(new[] { 1 }, wt.PassCity(0, 0, new[] { false, true, false }));
            Assert.Empty(wt.PassCity(0, 0, new[] { true, true, true }));
            Assert.Equal((WTCityProgressState)30, wt.GetCountryProgress(0).GetCityProgress(0)); // passed, three stars
            Assert.False(wt.GetCountryPassed(0));
            // Cities 1–3 are passed, and only city 3 earns a star, so the total is 3 + 1 = 4.
            for (int city = 1; city < 4; city++)
                wt.PassCity(0, city, new[] { city == 3, false, false });
            Assert.True(wt.GetCountryPassed(0));
            Assert.Equal(4, wt.StarCount);
            wt.OpenCountry(1);
            // Opening country 1 makes it the last opened country, but its second city stays
            // locked.
            Assert.True(wt.GetLastOpenedCountryNum() == 1 && !wt.GetCityOpened(1, 1));
        }
        finally
        {
            profile.SetValue(null, null);
        }
    }
}
