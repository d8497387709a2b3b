/*
 * Stores finished games and reports match results through CloudScript. SaveGame builds an MLabGame
 * from a SavedGame and sends it together with its deck. The Handle methods pass the game hash with
 * 1 for a win, -1 for a loss and 0 for a draw. PlayfabSavedGame rebuilds a game from
 * SaveGameReqParam, whose moves and deck arrive as strings.
 */
using System;
using System.Collections.Generic;

public static class PlayfabGamesSaver
{
    public class PlayfabSavedGame
    {
        public string gameHash;
        public string deckHash;
        public string[] deck;
        public List<Move> moves;
        public string rating;
        public bool isNullGame;

        /// <summary>
        /// The parameterless form marks an empty placeholder game through isNullGame.
        /// </summary>
        public PlayfabSavedGame()
        {
            isNullGame = true;
        }

        public PlayfabSavedGame(SaveGameReqParam param)
        {
            gameHash = param.gameHash;
            deckHash = param.deckHash;
            // The deck arrives as one semicolon-separated string; for example, "a;b" gives two
            // entries.
            deck = param.deck.Split(';');
            // Moves arrive as a JSON array string and are parsed into Move objects.
            moves = SKJson.FromJson<List<Move>>(param.moves);
            rating = param.rating;
        }
    }

    [Serializable]
    public class SaveGameReqParam
    {
        public string gameHash;
        public string deckHash;
        public string rating;
        public string ratingTier;
        public string moves;
        public string deck;
    }

    public static void SaveGame(string deckHash, string deck, SavedGame game)
    {
        // The game hash becomes the document _id, and allKings is true only when exactly 52 moves
        // were recorded.
        MLabGame mlabGame = new MLabGame
        {
            _id = game.gameHash,
            deckId = deckHash,
            moves = SKJson.ToJson(game.moves),
            magicUsedCount = game.magicUsedCount,
            allKings = game.moves.Count == 52
        };
        SingleScript<CloudScript>.I.SaveGame(mlabGame, new MLabDeck { _id = deckHash, deck = deck });
    }

    public static void HandleWin(string gameHash)
    {
        SingleScript<CloudScript>.I.HandleGameResult(gameHash, 1);
    }

    public static void HandleLoose(string gameHash)
    {
        SingleScript<CloudScript>.I.HandleGameResult(gameHash, -1);
    }

    public static void HandleDraw(string gameHash)
    {
        SingleScript<CloudScript>.I.HandleGameResult(gameHash, 0);
    }
}
