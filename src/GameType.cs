public enum GameType
{
    PvP,
    PvC,
    Solo
}
