// Stands in for the GameAnalytics SDK: the game only names its namespace (src/PlayerView.cs), so nothing is sent or kept.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
    }
}
