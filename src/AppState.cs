/// <summary>
/// The application's stage: at start, logging in, or in the game.
/// </summary>
public enum AppState
{
    Start,
    Login,
    InGame
}
