/// <summary>
/// The states of a game, from waiting and playing to its outcomes.
/// </summary>
public enum GameState
{
    Waiting,
    Play,
    Paused,
    Won,
    Lost,
    Draw,
    PlayerWon,
    OpponentWon
}
