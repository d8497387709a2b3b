/// <summary>
/// Holds the one shared current AppState, which stays Start until some code assigns another.
/// </summary>
public static class ApplicationState
{
    public static AppState state = AppState.Start;
}
