using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using MLab.StandIn;
using UnityEngine;
using Xunit;

// The practice match through the host (moves picked from `show`), then its rules.
public class PracticeMatchTests
{
    static readonly string[] Tables = Enumerable.Range(1, 7).Select(i => "PileTable" + i).ToArray();
    static readonly string[] Suits = { "PileSuitDiamond", "PileSuitHeart", "PileSuitSpade", "PileSuitClub" };
    /// <summary>
    /// The digit before "_" is the suit and the part after it is the rank, so "3_13" gives suit 3
    /// and rank 13.
    /// </summary>
    static int Suit(string c) => c[0] - '0';
    static int Rank(string c) => int.Parse(c.Substring(2));
    /// <summary>
    /// Only a king goes on an empty pile, and a face-down "##" takes nothing. Otherwise the rank
    /// must be one lower and Suit / 2 must differ, so suits 0 and 1 pair against 2 and 3. For
    /// example, "2_5" fits on "0_6".
    /// </summary>
    internal static bool Fits(string c, string[] pile) => pile.Length == 0 ? Rank(c) == 13 : pile[^1] != "##" && Rank(pile[^1]) == Rank(c) + 1 && Suit(pile[^1]) / 2 != Suit(c) / 2;
    static string Line(string show, string start) => show.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(start));
    static int Count(string show, params string[] piles) => piles.Sum(s => HostRun.Pile(show, s).Length);

    // A top card to its suit, a run that uncovers a card, the waste to the table, else the deck.
    static string NextMove(string show)
    {
        var p = Tables.Concat(Suits).Append("Waste").ToDictionary(n => n, n => HostRun.Pile(show, n));
        foreach (var n in Tables.Prepend("Waste").Where(n => p[n].Length > 0 && p[n][^1] != "##"))
            if (Rank(p[n][^1]) == p[Suits[Suit(p[n][^1])]].Length + 1)
                return $"drag {p[n][^1]} {Suits[Suit(p[n][^1])]}";
        foreach (var n in Tables)
        {
            int i = Array.FindIndex(p[n], c => c != "##");
            // A pile with no face-up card has nothing to move. A king already at a pile's bottom
            // is skipped, since moving it to another empty pile gains nothing and could repeat
            // forever.
            var to = i < 0 || i == 0 && Rank(p[n][0]) == 13 ? null : Tables.FirstOrDefault(m => Fits(p[n][i], p[m]));
            if (to != null)
                return $"drag {p[n][i]} {to}";
        }
        var waste = p["Waste"].LastOrDefault();
        var onTable = waste == null ? null : Tables.FirstOrDefault(m => Fits(waste, p[m]));
        return onTable != null ? $"drag {waste} {onTable}" : "tap deck";
    }

    // A new player: the name, the base rules, the countdown, the aces (the magnet sends them up), the hint step closed by the hint button, which shows a hint.
    static string FirstMatch(HostRun.Live host)
    {
        host.Do("wait 2; click StartScreenUI.StartTraining; type UserInvitationPopup.input ALICE; click UserInvitationPopup.OkButton");
        Assert.Contains("[acesView]", host.Do(string.Concat(Enumerable.Repeat("click TutorialPopup.ContinueButton; ", 4)) + "wait 9; show"));
        return host.Do("click TutorialPopup.CloseButton; wait 2; click GameScreenUI.hintButton; show");
    }

    [Fact]
    public void PracticeMatchIsPlayedWithTapAndDragToTheFinishedPopup()
    {
        using var host = new HostRun.Live(HostRun.NewData());
        var show = FirstMatch(host);
        // Two aces at 2 points each gives 4.
        Assert.Contains("points: 4  opponent: ", show);   // two aces, 2 points each: the opponent had neither
        // taps counts deck taps in a row and resets on any other move. Sixty in a row means no
        // move is left.
        for (int taps = 0; show.Contains("state: Play"); show = host.Do("wait 0.3; show"))
        {
            var move = NextMove(show);
            taps = move == "tap deck" ? taps + 1 : 0;
            Assert.True(taps < 60, "no move left:\n" + show);
            host.Do(move);
        }
        show = host.Do("wait 5; show");
        Assert.Contains("[won] [wonTraining]", show);
        // 52 cards × 2 points + 50 for all kings = 154.
        Assert.Contains("points: 154  opponent: ", show);   // 52 cards, 2 points each, and 50 for all of them
        Assert.Contains("GameFinishedPopup/playerAllKingsPointsText: 50", show);
        // The repeating opponent scores only cards the player had scored: 1 point each.
        Assert.Contains("GameFinishedPopup/opponentTotalPointsText: " + Line(show, "GameFinishedPopup/opponentPointsText:").Split(' ')[1], show);
    }

    [Fact]
    public void HintUndoDeckMagicAndShopWorkInTheMatch()
    {
        using var host = new HostRun.Live(HostRun.NewData());
        var before = FirstMatch(host);
        Assert.Contains("popup: none", before);
        var hint = Line(before, "hint:").Split(' ');
        var from = Tables.First(t => HostRun.Pile(before, t).Contains(hint[1]));
        // In the hint line, the second word is the card and the last word is its target pile.
        Assert.Equal(hint[1], HostRun.Pile(host.Do($"drag {hint[1]} {hint[^1]}; show"), hint[^1]).Last());
        Assert.Equal(HostRun.Pile(before, from), HostRun.Pile(host.Do("click GameScreenUI.Undo; wait 1; show"), from));   // the uncovered card face down again
        Assert.Equal(1, Count(host.Do("tap deck; show"), "Waste"));
        // After the undo the deck holds its 24 cards again (52 minus the 28 dealt).
        Assert.Equal(24, Count(host.Do("click GameScreenUI.Undo; wait 1; show"), "Deck"));
        int wasted = Count(host.Do(string.Join("; ", Enumerable.Repeat("tap deck", 24)) + "; show"), "Waste");
        // This tap finds the deck empty.
        var show = host.Do("tap deck; wait 2; show");   // the empty deck: the waste turns back, face down
        Assert.Equal(Enumerable.Repeat("##", wasted), HostRun.Pile(show, "Deck"));

        // Magic sends a card that a suit needs there; with none left the Shop opens, and Back returns to the match.
        int suited = Count(show, Suits);
        show = host.Do("click GameScreenUI.Magic; wait 1; show");
        // One magic used leaves 9. The nine below use them all, so the tenth click opens the Shop.
        Assert.True(show.Contains("GameScreenUI/magicCount: 9") && Count(show, Suits) > suited);
        host.Do(string.Join("; ", Enumerable.Repeat("click GameScreenUI.Magic; wait 1", 9)));
        Assert.Contains("screen: ShopScreenUI", host.Do("click GameScreenUI.Magic; show"));
        Assert.Contains("state: Play", host.Do("click ShopScreenUI.Btn_Back; show"));
        Assert.Contains("screen: StartScreenUI", host.Do("click GameScreenUI.ExitGame; click ExitConfirmationPopup.Exit; show"));
    }

    // A restart (the test's own call: no button calls it) deals again from no points, whatever either side had scored.
    [Fact]
    public void ARestartedMatchStartsFromNoPoints()
    {
        var shows = HostRun.InProcess(WorldTourTests.Data(WorldTourTests.TutorialDone), "wait 2; click StartScreenUI.StartTraining; wait 8; opponent scores; show; restart; show", line =>
        {
            if (line == "opponent scores")
                PhotonEventsReceiver.OnEvent((byte)NetworkEventType.CardScored, new object[] { "0_1", 5 }, 0);
            if (line == "restart")
                SingleScript<GameScript>.I.RestartGame();
            return line == "opponent scores" || line == "restart";
        }).Split("> show");
        Assert.Contains("opponent: 5 ", shows[1]);
        Assert.Contains("points: 0  opponent: 0  state: Play", shows[2]);
    }

    [Fact]
    public void EloMovesRatingsByTheExpectedScore()
    {
        // At equal ratings, a win adds 16, a loss takes 16 and a draw changes nothing.
        Assert.Equal(new[] { 1016, 984, 1000 }, new[] { 1, -1, 0 }.Select(r => ELOCounter.CountELO(1000, 1000, r).rating));
        Assert.Equal(1208, ELOCounter.CountELO(1200, 1000, 1).rating);   // the favourite gains less
        Assert.Equal(new[] { 0, 7, 14 }, new[] { 100, 1000, 5000 }.Select(ELO.RatingToTier));
    }

    // Through PhotonEventsReceiver: a card with the opponent's points (2 each if the player hadn't it), finished, all kings.
    [Fact]
    public void ComputerOpponentsScoreOnTheirTimeline()
    {
        EngineLoop.Reset();
        Scene.Build(true);
        var events = new List<string>();   // in place of the scene's receivers: a solo scene has no duel view
        PhotonEventsReceiver.cardScoredAction = c => events.Add(string.Join(" ", (object[])c));
        PhotonEventsReceiver.opponentFinishedGameAction = c => events.Add("finished");
        PhotonEventsReceiver.allKingsGotAction = c => events.Add("all kings");
        new RepeaterOpponent().FinishGame();
        var settings = PlayfabTitleData.Settings;
        PlayfabTitleData.Settings = new PlayfabTitleData.TitleSettings();   // MaxLoseInARow 0: the balancer keeps the speed
        // Move i is timed at i, so Update(60) passes the last move (at 51) and every card is
        // scored.
        new WrittenGameOpponent(Enumerable.Range(0, 52).Select(i => new Move { card = i % 4 + "_" + (i / 4 + 1), time = i }).ToList(), "game").Update(60);
        PlayfabTitleData.Settings = settings;
        // Events are: finished, then 52 cards, then all kings. Skipping 52 keeps the last card,
        // worth 52 × 2 = 104, and all kings.
        Assert.Equal(new[] { "finished", "3_13 104", "all kings" }, events.Take(1).Concat(events.Skip(52)));
    }

    // Saved to SKDecks/SKGames only with 52 cards scored and at most 5 magics, counted for that deal alone.
    [Fact]
    public void OnlyAFullGameWithFewMagicsIsSaved()
    {
        var mlab = new MLabServer(Path.Combine(HostRun.NewData(), "mlab.json"), "key");
        mlab.Start();
        var settings = PlayfabTitleData.Settings;
        PlayfabTitleData.Settings = new PlayfabTitleData.TitleSettings { MLabBaseUrl = mlab.BaseUrl, MLabDBName = "db", MLabKey = "key", MaxSavedGamesPerDeck = 5 };
        EngineLoop.Reset();
        new GameObject("cloud").AddComponent<CloudScript>();
        var saves = new PlayfabSavesProvider();
        // "a" has 51 cards, so it is not full. "b" uses 6 magics, over 5. Only "c" qualifies.
        foreach (var (deal, scored, magics) in new[] { ("a", 51, 0), ("b", 52, 6), ("c", 52, 0) })
        {
            saves.SetDeck(new[] { deal });
            Enumerable.Range(0, scored).ToList().ForEach(i => saves.SaveMove("0_1", i));
            Enumerable.Range(0, magics).ToList().ForEach(i => saves.MagicUsed());
            saves.SaveGame();
        }
        EngineLoop.Run(1);
        // Restored before the asserts, so a failed assert does not leave them changed.
        PlayfabTitleData.Settings = settings;
        var decks = JArray.Parse(new HttpClient().GetStringAsync(mlab.BaseUrl + "db/collections/SKDecks?apiKey=key").Result);
        mlab.Stop();
        Assert.Equal(new[] { Hash.GetHashString("c") }, decks.Select(d => (string)d["_id"]));
    }
}
