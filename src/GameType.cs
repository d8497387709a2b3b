/// <summary>
/// The mode a game is played in, one of three values.
/// </summary>
public enum GameType
{
    Solo,
    PvC,
    PvP
}
