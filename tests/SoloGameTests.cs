/*
 * Tests drive the solo scene of a separate Host.dll process and read what its `show` command
 * prints. SoloHost keeps one process open so a test can choose its next command from the last
 * printout, while HostRun.Run plays a whole script in one go. Label, Rank, FittingWasteCard and
 * DealWith turn that printout into numbers, cards and fitting deals. Because every deal is
 * shuffled, tests search for a usable card by drawing, or for a usable deal by starting new games,
 * before they assert.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The classic solo Klondike scene (`solo`): score, moves, time, undo, new game and restart with their ads, three-card draw, settings.
public class SoloGameTests
{
    // The solo scene played line by line, so that a test picks its next move from what `show` printed.
    sealed class SoloHost : IDisposable
    {
        /// <summary>
        /// The child process, owned by SoloHost: Play writes commands to its standard input and
        /// reads its standard output line by line, and Dispose closes it.
        /// </summary>
        readonly Process process;

        public SoloHost(string data, string extra = "")
        {
            var host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
            // Runs `dotnet Host.dll --data <dir> solo <extra>`; redirecting both streams needs
            // UseShellExecute false, and the three-card test passes "three" as extra.
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{host}\" --data \"{data}\" solo {extra}")
                { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
        }

        // The printout of the lines, ending with a `show`.
        public string Play(string lines)
        {
            // Each "; " becomes a newline so one argument carries several commands; `end` is not a
            // command the host knows, so its error line marks where this batch's output stops.
            process.StandardInput.WriteLine(lines.Replace("; ", "\n") + "\nshow\nend");
            var output = new StringBuilder();
            string line;
            // Reading up to this batch's own marker keeps the output of one Play from spilling
            // into the next; the marker line itself is dropped, and end of stream also stops the
            // loop.
            while ((line = process.StandardOutput.ReadLine()) != null && line != "unknown command: end")
                output.AppendLine(line);
            return output.ToString();
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            // Closing standard input ends the host's input, then this waits up to 60 seconds for
            // the process to exit before disposing it.
            process.WaitForExit(60000);
            process.Dispose();
        }
    }

    /// <summary>
    /// Takes the last match, so the newest printout wins when the text holds several; "Moves: 3"
    /// gives 3, and with no match Last throws.
    /// </summary>
    static int Label(string show, string name) => int.Parse(Regex.Matches(show, name + @": (\d+)").Last().Groups[1].Value);

    /// <summary>
    /// The rank is the part after the underscore, so "2_11" gives 11.
    /// </summary>
    static int Rank(string card) => int.Parse(card.Split('_')[1]);

    /// <summary>
    /// Indexed by a card's first character read as a digit, so "1_5" belongs on PileSuitHeart; the
    /// order must follow the host's suit digits.
    /// </summary>
    static readonly string[] Suits = { "PileSuitDiamond", "PileSuitHeart", "PileSuitSpade", "PileSuitClub" };

    // The waste's card when it goes onto a suit pile (toSuit) or a table pile, else null.
    static string FittingWasteCard(string show, out bool toSuit)
    {
        // Null when the waste is empty.
        var card = HostRun.Pile(show, "Waste").LastOrDefault();
        // A card goes to its suit pile when its rank is one more than the pile's size, e.g. a rank
        // 3 onto a suit pile holding two cards.
        toSuit = card != null && Rank(card) == HostRun.Pile(show, Suits[card[0] - '0']).Length + 1;
        if (card == null || toSuit)
            return card;
        // Otherwise the card is returned if any of the seven table piles accepts it; only the card
        // comes back, and the test then just taps it.
        for (int i = 1; i <= 7; i++)
            if (PracticeMatchTests.Fits(card, HostRun.Pile(show, "PileTable" + i)))
                return card;
        return null;
    }

    [Fact]
    public void ASoloGameCountsMovesScoreAndTimeAndUndoCosts()
    {
        // Expected score: 15 for waste to suit, 5 for waste to table. Undo puts the score back to
        // 0 but still counts as a move, and the same move played again after it scores 5 less.
        using var host = new SoloHost(HostRun.NewData());
        var show = host.Play("wait 1");
        Assert.Contains("Score: 0", show);
        Assert.Contains("Moves: 0", show);
        // Time prints as minutes:seconds, and after one second of waiting the seconds still read
        // below ten.
        Assert.Matches(@"Time: 0:0\d", show);
        string card = null;
        bool toSuit = false;
        int draws = 0;
        // Draws until the waste top can be played, at most 24 times, the size of the deck after
        // the deal; each draw is checked to count as one move.
        while (card == null && draws < 24)
        {
            show = host.Play("tap deck");
            card = FittingWasteCard(show, out toSuit);
            Assert.Equal(++draws, Label(show, "Moves"));
        }
        Assert.NotNull(card);

        show = host.Play("tap " + card);
        int score = toSuit ? 15 : 5;
        Assert.Equal(score, Label(show, "Score"));
        Assert.Equal(draws + 1, Label(show, "Moves"));
        Assert.DoesNotContain(card, HostRun.Pile(show, "Waste"));

        // Undo takes the points back and counts as another move (draws + 2), and the card is on
        // top of the waste again.
        show = host.Play("click SoloGameScreenUI.Undo");
        Assert.Equal(0, Label(show, "Score"));
        Assert.Equal(draws + 2, Label(show, "Moves"));
        Assert.Equal(card, HostRun.Pile(show, "Waste").Last());

        // After 30 seconds the clock reads between 0:30 and 0:59, and the replayed move gives 10
        // for a suit move or 0 for a table move.
        show = host.Play("tap " + card + "; wait 30");
        Assert.Matches(@"Time: 0:[3-5]\d", show);
        Assert.Equal(score - 5, Label(show, "Score"));
        Assert.Equal(draws + 3, Label(show, "Moves"));
    }

    // New deals until one whose table tops hold what `wanted` finds in them (the top cards, PileTable1 first).
    static void DealWith(SoloHost host, Func<string[], bool> wanted)
    {
        // `wait 0` only makes the host print the current deal.
        var show = host.Play("wait 0");
        // Passes the top card of each of the seven table piles to `wanted`; the assertion before
        // each new deal fails the test after 50 deals instead of looping forever.
        for (int deal = 0; !wanted(Enumerable.Range(1, 7).Select(i => HostRun.Pile(show, "PileTable" + i).Last()).ToArray()); deal++)
        {
            Assert.True(deal < 50);
            show = host.Play("click SoloGameScreenUI.NewGame");
        }
    }

    [Fact]
    public void ASuitCardTappedBackOntoItsPileScoresNothing()
    {
        using var host = new SoloHost(HostRun.NewData());
        string ace = null;
        // The lambda saves the first ace (rank 1) among the tops into `ace`, which is why `ace`
        // holds it once DealWith returns.
        DealWith(host, tops => (ace = tops.FirstOrDefault(c => Rank(c) == 1)) != null);
        // Two more taps on the ace, once it sits on its suit pile, must leave both score and move
        // count as they were.
        var show = host.Play("tap " + ace);
        Assert.Contains(ace, HostRun.Pile(show, Suits[ace[0] - '0']));
        int score = Label(show, "Score"), moves = Label(show, "Moves");
        show = host.Play("tap " + ace + "; tap " + ace);
        Assert.Equal(score, Label(show, "Score"));
        Assert.Equal(moves, Label(show, "Moves"));
    }

    // A run of two dragged onto another table pile and undone stands again on its pile, the card it uncovered face down.
    [Fact]
    public void UndoAfterDraggingARunBringsBackTheWholeRun()
    {
        using var host = new SoloHost(HostRun.NewData());
        int runPile = 0, movedPile = 0, targetPile = 0;
        string[] top = null;
        DealWith(host, tops =>
        {
            top = tops;
            // Looks for three piles: movedPile's top fits on runPile's top, and runPile's top fits
            // on targetPile's top. After the first drag, runPile then ends in a two-card run that
            // can go onto targetPile, and the loop variables, captured outside the lambda, keep
            // the indices that were found.
            for (runPile = 0; runPile < 7; runPile++)
                for (movedPile = 0; movedPile < 7; movedPile++)
                    for (targetPile = 0; targetPile < 7; targetPile++)
                        if (PracticeMatchTests.Fits(tops[movedPile], new[] { tops[runPile] }) && PracticeMatchTests.Fits(tops[runPile], new[] { tops[targetPile] }))
                            return true;
            return false;
        });
        // Indices are zero-based and pile names one-based, hence the +1; `before` is runPile right
        // after the first drag.
        var before = HostRun.Pile(host.Play($"drag {top[movedPile]} PileTable{runPile + 1}"), "PileTable" + (runPile + 1));
        Assert.Equal(new[] { top[runPile], top[movedPile] }, before.TakeLast(2));
        // Dragging runPile's former top card takes the card above it along; comparing the whole
        // pile afterwards checks both run cards and the cards under them, in order.
        host.Play($"drag {top[runPile]} PileTable{targetPile + 1}");
        var show = host.Play("click SoloGameScreenUI.Undo");
        Assert.Equal(before, HostRun.Pile(show, "PileTable" + (runPile + 1)));
        Assert.Equal(top[targetPile], HostRun.Pile(show, "PileTable" + (targetPile + 1)).Last());
    }

    [Fact]
    public void RestartDealsTheSameDeckAndNewGameAnother()
    {
        // Splitting on the echoed "> show" and skipping the text before the first one leaves one
        // chunk per show, in script order.
        var shows = HostRun.Run(HostRun.NewData(), "tap deck; show; click SoloGameScreenUI.RestartGame; tap deck; show; click SoloGameScreenUI.NewGame; tap deck; show", solo: true)
            .Split("> show").Skip(1).ToArray();
        // A deal's fingerprint: the waste followed by table piles 1 to 7, card by card.
        string Deal(string show) => string.Join(" ", new[] { "Waste" }.Concat(Enumerable.Range(1, 7).Select(i => "PileTable" + i)).SelectMany(p => HostRun.Pile(show, p)));
        Assert.Equal(Deal(shows[0]), Deal(shows[1]));
        Assert.NotEqual(Deal(shows[1]), Deal(shows[2]));
        // Each chunk comes after exactly one draw since the deal started, which also shows restart
        // and new game reset the move count.
        Assert.All(shows, s => Assert.Contains("Moves: 1", s));
    }

    [Fact]
    public void EveryThirdPressShowsAnInterstitialAndEveryNinthAVideoThenTheGameStarts()
    {
        // Nine presses that alternate restart (odd n) and new game (even n), each after a draw, so
        // both buttons share one ad count.
        var input = string.Join("; ", Enumerable.Range(1, 9).Select(n => "tap deck; click SoloGameScreenUI." + (n % 2 == 0 ? "NewGame" : "RestartGame") + "; show"));
        var shows = HostRun.Run(HostRun.NewData(), input, solo: true).Split("> show").Skip(1).ToArray();
        for (int n = 1; n <= 9; n++)
        {
            // Every third press adds an ad, and the ninth adds a non-skippable video instead of an
            // interstitial. So n = 6 expects "ads shown: interstitial interstitial" and n = 9 ends
            // in non_skippable_video, while before the third press no "ads shown:" line may
            // appear.
            var ads = Enumerable.Range(1, n).Where(k => k % 3 == 0).Select(k => k % 9 == 0 ? "non_skippable_video" : "interstitial");
            var show = shows[n - 1];
            Assert.Equal(ads.Any() ? "ads shown: " + string.Join(" ", ads) : null, show.Split('\n').FirstOrDefault(l => l.StartsWith("ads shown:")));
            Assert.Contains("Moves: 0", show);
            // After the ad the game starts fresh, with no moves and a full 24-card deck.
            Assert.Equal(24, HostRun.Pile(show, "Deck").Length);
        }
    }

    [Fact]
    public void ThreeCardDrawDealsThreeAtATimeAndWhatIsLeftAtTheEnd()
    {
        using var host = new SoloHost(HostRun.NewData(), "three");
        var show = host.Play("tap deck");
        Assert.Equal(3, HostRun.Pile(show, "Waste").Length);
        Assert.Equal(21, HostRun.Pile(show, "Deck").Length);
        // Undo returns the first three cards, then seven draws must leave exactly one card in the
        // deck.
        show = host.Play("click SoloGameScreenUI.Undo" + string.Concat(Enumerable.Repeat("; tap deck", 7)));
        Assert.Single(HostRun.Pile(show, "Deck"));
        show = host.Play("tap deck");
        Assert.DoesNotContain("error:", show);
        var waste = HostRun.Pile(show, "Waste");
        // Drawing that last card must not fail, and the waste must then hold all 24 deck cards
        // once each, ignoring "##" entries.
        Assert.Equal(24, waste.Distinct().Count(c => c != "##"));
        Assert.Empty(HostRun.Pile(show, "Deck"));
    }

    [Fact]
    public void SoundSwitchedOffInSoloSettingsStaysOffOnTheNextStart()
    {
        var data = HostRun.NewData();
        // Both runs use the same data directory, so the second run sees what the first saved.
        var first = HostRun.Run(data, "click SoloGameScreenUI.OpenSettings; click SoloSettingsPopup.ChangeSound; show", solo: true);
        Assert.Contains("popup: SoloSettingsPopup [soundDisabled] [btn_SoundDisabled]", first);
        var second = HostRun.Run(data, "click SoloGameScreenUI.OpenSettings; show", solo: true);
        Assert.Contains("popup: SoloSettingsPopup [soundDisabled] [btn_SoundDisabled]", second);
    }
}
