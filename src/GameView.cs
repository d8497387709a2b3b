/*
 * The game screen: hands player and opponent info, scores, opponent cards and hints to its
 * subviews, and updates the game-ending message after each score change and when either side
 * finishes.
 */
using UnityEngine;

public class GameView : MonoBehaviour
{
    public const float hiddenDeltaY = 20f;
    public const float firstShownDeltaY = 45f;
    public const float shownDeltaY = 40f;

    [SerializeField] PlayerView playerView;
    [SerializeField] OpponentView opponentView;
    [SerializeField] HintView hintView;
    [SerializeField] GameEndingMessage gameEndingMessage;

    /// <summary>
    /// Only Won counts as winning, so Draw and every other state show as not winning.
    /// </summary>
    bool PlayerWinning
    {
        get { return SingleScript<GameScript>.I.GameResult == GameState.Won; }
    }

    public Transform PlayerPileParent(PileType type)
    {
        return playerView.pilesParents[type];
    }

    public void SetPlayerWasteThreeCardPos()
    {
        playerView.SetThreeCardWastePos();
    }

    public void InitView(UIAvatarModel playerModel, UIAvatarModel opponentModel)
    {
        Enable();
        playerView.SetInfo(playerModel);
        playerView.SetScore(0);
        opponentView.SetInfo(opponentModel);
        opponentView.Reset();
        gameEndingMessage.Initialize();
        // Removing the handler before adding it means repeated InitView calls leave exactly one
        // subscription.
        SingleScript<GameScript>.I.opponentFinishedGame -= OpponentFinishedGame;
        SingleScript<GameScript>.I.opponentFinishedGame += OpponentFinishedGame;
    }

    public void SetDeck(DeckSpritesProvider deck)
    {
        opponentView.SetDeck(deck);
        hintView.SetDeck(deck);
    }

    public void SetPlayerPoints(int points)
    {
        playerView.SetScore(points);
        // The message is refreshed after each score change, so it follows the lead.
        gameEndingMessage.ChangeMessage(PlayerWinning);
    }

    public void SetOpponentCard(string cardName, int points)
    {
        // An empty or null card name updates only the opponent's score.
        if (!string.IsNullOrEmpty(cardName))
        {
            opponentView.SetCard(cardName);
        }
        opponentView.SetScore(points);
        gameEndingMessage.ChangeMessage(PlayerWinning);
    }

    public void ResetOpponentCards()
    {
        opponentView.Reset();
    }

    public void ShowHint(HintViewModel hintModel)
    {
        hintView.InitHint(hintModel);
    }

    public void PlayerFinishedGame()
    {
        // true marks the player as the one who finished.
        gameEndingMessage.ShowMessage(true, PlayerWinning);
    }

    void OpponentFinishedGame(bool playerWins)
    {
        // Uses the winner the event reports, not GameResult.
        gameEndingMessage.ShowMessage(false, playerWins);
    }

    public void StopGameEnding()
    {
        gameEndingMessage.StopTimer();
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
