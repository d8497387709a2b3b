using System.Linq;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Xunit;

// Issue 12: a live match over the Photon stand-in, from the Start screen with getCanStartPvP on.
public class PhotonMatchTests
{
    // A new guest names itself, skips the rules popup and enters the practice match with PvP allowed.
    const string ToTraining = "wait 2; backend pvp on; click StartScreenUI.StartTraining; type UserInvitationPopup.input Alice; "
        + "click UserInvitationPopup.OkButton; wait 1; click TutorialPopup.CloseButton; wait 1";

    static string[] Shows(string output)
    {
        // Skip(1) drops the output before the first show, so index 0 is the first show.
        return output.Split("> show").Skip(1).ToArray();
    }

    [Fact]
    public void NoOpponentInTheRoomFallsBackToAComputerGameAfterTheWait()
    {
        // Still waiting after 7 seconds but in the game after 13, so the fallback comes between
        // the two. The join comes last, as a late player.
        var output = HostRun.Run(HostRun.NewData(), ToTraining + "; show; wait 7; show; wait 6; show; photon join");
        var shows = Shows(output);
        foreach (var waiting in shows.Take(2))
        {
            Assert.Contains("screen: TrainingScreenUI", waiting);
            Assert.Contains("photon: connected, room 1/2", waiting);
        }
        var game = shows[2];
        Assert.Contains("screen: GameScreenUI", game);
        Assert.DoesNotContain("photon: connected", game);
        Assert.DoesNotContain("photon sent", game);
        Assert.Contains("state: Play", game);
        // Table 7 holds seven cards, which shows a solo deal has been made.
        Assert.Equal(7, HostRun.Pile(game, "PileTable7").Length);
        // The room is gone: a late second player finds none to join.
        Assert.Contains("error: No open room to join", output);
    }

    [Fact]
    public void ASecondPlayerStartsAPvPGameWhoseScoredCardsReachTheOtherSide()
    {
        // The player taps the aces (those face up fly to the suits); the other side scores one, then gets all the kings.
        var input = ToTraining + "; photon join; wait 4; show; click TutorialPopup.CloseButton; tap 0_1; tap 1_1; tap 2_1; tap 3_1; show; "
            + "photon 1 [\"2_1\",2]; wait 1; show; photon 3; wait 1; show; click GameFinishedPopup.Close; show";
        var shows = Shows(HostRun.Run(HostRun.NewData(), input));
        Assert.Contains("screen: GameScreenUI", shows[0]);
        Assert.Contains("photon: connected, room 2/2", shows[0]);
        Assert.Contains("photon sent: GameStarted deck of 52", shows[0]);
        var scored = shows[1];
        var suits = new[] { "Diamond", "Heart", "Spade", "Club" }.SelectMany(s => HostRun.Pile(scored, "PileSuit" + s)).ToList();
        Assert.NotEmpty(suits);
        var sent = Regex.Matches(scored, "CardScored \\[\"(\\d_\\d+)\",\\d+\\]").Select(m => m.Groups[1].Value);
        // Both lists are sorted, so they are compared as multisets: each card on a suit pile was
        // sent exactly once.
        Assert.Equal(suits.OrderBy(c => c), sent.OrderBy(c => c));

        // The trailing space keeps "2" from matching 20-something. One scored card is worth 2
        // points.
        Assert.Matches("opponent: 2 ", shows[2]);
        Assert.Contains("popup: GameFinishedPopup", shows[3]);
        Assert.Matches("opponent: 52 ", shows[3]);
        // Leaving the finished game disconnects from Photon.
        Assert.Contains("screen: StartScreenUI", shows[4]);
        Assert.DoesNotContain("photon: connected", shows[4]);
    }

    // Issue 18: the other client opens the room first; the player joins it, sends no deck and deals the one the room's master sends.
    [Fact]
    public void APlayerJoiningTheOtherClientsRoomDealsTheDeckItSent()
    {
        // Cards are "suit_rank", with suit i % 4 and rank i / 4 + 1. For example, i = 5 gives
        // "1_2".
        var deck = Enumerable.Range(0, 52).Select(i => i % 4 + "_" + (i / 4 + 1)).ToArray();
        var shows = Shows(HostRun.Run(WorldTourTests.Data(WorldTourTests.TutorialDone), "wait 2; backend pvp on; photon host; click StartScreenUI.StartTraining; wait 4; show; photon 0 "
            + JsonConvert.SerializeObject(deck) + "; wait 1; show; tap deck; show"));
        Assert.Contains("photon: connected, room 2/2", shows[0]);
        Assert.DoesNotContain("photon sent", shows[0]);
        // Nothing is dealt until the master's deck arrives.
        Assert.Empty(HostRun.Pile(shows[0], "Deck"));
        // Dealt from the deck's end: each table pile's face-up card, then the first card turned from the deck.
        Assert.Equal(Enumerable.Range(1, 7).Select(t => deck[52 - t * (t + 1) / 2]), Enumerable.Range(1, 7).Select(t => HostRun.Pile(shows[1], "PileTable" + t).Last()));
        Assert.Equal(deck[23], HostRun.Pile(shows[2], "Waste").Single());
    }

    [Fact]
    public void FinishingEarlyPassesBothWays()
    {
        var input = ToTraining + "; photon join; wait 4; click TutorialPopup.CloseButton; photon 2; wait 1; show; "
            + "click GameScreenUI.EndGame; click EndGamePopup.FinishGame; show";
        var shows = Shows(HostRun.Run(HostRun.NewData(), input));
        // The other side finished first: the player is told and its clock runs.
        Assert.Contains("gameEndingMessage/opponentView/message", shows[0]);
        Assert.DoesNotContain("OpponentFinishedGame", shows[0]);
        // The player finishes: the other side hears of it.
        Assert.Matches("photon sent: .*; OpponentFinishedGame null", shows[1]);
    }
}
