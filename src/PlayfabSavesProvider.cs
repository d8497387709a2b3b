/*
 * Records one game's joined deck and its hash, the moves and the magic uses, and passes a
 * qualifying game to PlayfabGamesSaver. SetDeck starts each game by resetting this state.
 */
using System;
using System.Collections.Generic;
using PrototypesForPublish.Moves;
using UnityEngine;

[Serializable]
public class PlayfabSavesProvider : SavesProvider
{
    private string gameDeckHash;
    private string gameDeck;
    private int magicUsedCount;
    private List<Move> moves = new List<Move>();

    public override void SetDeck(string[] deck)
    {
        gameDeck = String.Join(";",deck);
        gameDeckHash = Hash.GetHashString(gameDeck);
        moves = new List<Move>();
        magicUsedCount = 0;
    }

    public override void SaveMove(string cardName, float timeSinceStartGame)
    {
        moves.Add(new Move(){card = cardName, time = timeSinceStartGame});
    }

    public override void MagicUsed()
    {
        magicUsedCount++;
    }

    public override void SaveGame()
    {
        if (moves.Count == 0)
        {
            return;
        }

        // Only a game with exactly 52 moves and at most 5 magic uses is saved. For example, 52
        // moves with 6 uses saves nothing. Each save gets a fresh GUID.
        if (moves.Count == 52 && magicUsedCount <= 5)
        {
            PlayfabGamesSaver.SaveGame(gameDeckHash, gameDeck,
                new SavedGame() {moves = moves, gameHash = Guid.NewGuid().ToString(),magicUsedCount = magicUsedCount});
        }
    }
}
