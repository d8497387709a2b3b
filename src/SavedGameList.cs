/*
 * Serializable replay records: a deck and its hash hold a list of saved games, each with its own
 * hash, a list of timed card moves and a count of magic uses.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SavedGameList
{
    public string gameDeckHash;
    public string gameDeck;
    public List<SavedGame> games;
}

[Serializable]
public class SavedGame
{
    public string gameHash;
    public List<Move> moves;
    public int magicUsedCount;
}

[Serializable]
public class Move
{
    public string card;
    public float time;

    public Move()
    {

    }

    /// <summary>
    /// Copies both fields, so the new Move can change without affecting the source.
    /// </summary>
    public Move(Move move)
    {
        card = move.card;
        time = move.time;
    }
}
