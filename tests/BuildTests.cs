/*
 * Checks Klondike placement rules directly on pile objects, and checks the opening deal through a
 * full host run. The second test reads each table pile from the last show printout, where '##'
 * marks a face-down card.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildTests
{
    /// <summary>
    /// Adds the cards in argument order, so the last one becomes the top, and returns the same pile
    /// for chaining.
    /// </summary>
    static Pile PileWith(Pile pile, params Card[] cards)
    {
        foreach (var card in cards)
            pile.AddCard(card);
        return pile;
    }

    [Fact]
    public void KlondikeRulesPlaceCardsOnTableAndSuitPiles()
    {
        EngineLoop.Reset();
        Scene.Build(true);
        var parent = new GameObject("piles").transform;
        // With a Spade 8 on top, the asserts expect a red 7 to be accepted and both a black 7 and
        // any 6 to be refused.
        var table = PileWith(new PileTable(parent, PileType.PileTable1), new Card(Suit.Spade, (CardRank)8));
        Assert.True(CardPlaceChecker.CanPlaceCardOnTablePile(new Card(Suit.Heart, (CardRank)7), table));
        Assert.False(CardPlaceChecker.CanPlaceCardOnTablePile(new Card(Suit.Club, (CardRank)7), table));
        Assert.False(CardPlaceChecker.CanPlaceCardOnTablePile(new Card(Suit.Diamond, (CardRank)6), table));
        var empty = new PileTable(parent, PileType.PileTable2);
        Assert.True(CardPlaceChecker.CanPlaceCardOnTablePile(new Card(Suit.Club, CardRank.King), empty));
        Assert.False(CardPlaceChecker.CanPlaceCardOnTablePile(new Card(Suit.Club, (CardRank)12), empty));

        var hearts = new PileSuit(parent, PileType.PileSuitHeart);
        // An empty suit pile takes only an Ace; once the Heart Ace is in, a Heart 2 fits and a
        // Diamond 2 does not.
        Assert.False(CardPlaceChecker.CanPlaceCardOnSuitPile(new Card(Suit.Heart, (CardRank)2), hearts));
        Assert.True(CardPlaceChecker.CanPlaceCardOnSuitPile(new Card(Suit.Heart, CardRank.Ace), hearts));
        PileWith(hearts, new Card(Suit.Heart, CardRank.Ace));
        Assert.True(CardPlaceChecker.CanPlaceCardOnSuitPile(new Card(Suit.Heart, (CardRank)2), hearts));
        Assert.False(CardPlaceChecker.CanPlaceCardOnSuitPile(new Card(Suit.Diamond, (CardRank)2), hearts));
    }

    [Fact]
    public void GameScriptDealsSevenTablePilesAndTheDeck()
    {
        var show = HostRun.LastShow(HostRun.Run(HostRun.NewData(), "show", solo: true));
        for (int i = 1; i <= 7; i++)
        {
            var pile = HostRun.Pile(show, "PileTable" + i);
            // Pile i holds i cards, i-1 face down under one face up, so 1+2+…+7 = 28 are dealt and
            // 24 of the 52 stay in the Deck.
            Assert.Equal(i, pile.Length);
            Assert.All(pile.Take(i - 1), c => Assert.Equal("##", c));
            Assert.NotEqual("##", pile.Last());
        }
        Assert.Equal(24, HostRun.Pile(show, "Deck").Length);
    }
}
