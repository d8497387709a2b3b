/// <summary>
/// Identifies each top-level UI screen; ScreenUI registers screens under these keys.
/// </summary>
public enum ScreenType
{
    Loading,
    Start,
    WorldTour,
    Tournament,
    Training,
    Game,
    Shop,
    Leaderboards,
    Messenger,
    Levels,
    SoloGame
}
